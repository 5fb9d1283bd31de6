/*
 * Describes one displayable form field: whether it is shown, whether it is required, its field
 * name, label, data type, sort order and a list of parameter values. A string value is held in
 * FieldValue and a nullable date in FieldValue2. These two are the only members that raise change
 * notifications, so the others do not update a bound view after they change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrariTia.Entity
{
    public class ShowFieldInfo : INotifyPropertyChanged
    {
        //是否显示
        public Boolean IsShow { get; set; }
        //是否必填
        public Boolean IsMust { get; set; }
        //字段名
        public String FieldName { get; set; } = string.Empty;
        //名称
        public String Text { get; set; } = string.Empty;
        //数据类型
        public String DataType { get; set; } = string.Empty;
        //排序
        public Int32 Sort { get; set; }
        //显示值
        public String ShowValue { get; set; } = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        private string _FieldValue = "";
        //值
        public String FieldValue
        {
            get { return _FieldValue; }
            set
            {
                _FieldValue = value;
                // The event is raised only when something has subscribed to it.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FieldValue"));
                }
            }
        }

        /// <summary>
        /// Left null until it is set, so an unset date can be told apart from any real date.
        /// </summary>
        private DateTime? _FieldValue2;
        //值
        public DateTime? FieldValue2
        {
            get { return _FieldValue2; }
            set
            {
                _FieldValue2 = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FieldValue2"));
                }
            }
        }

        //参数
        public List<ParameterValue> ParameterData { get; set; } = new List<ParameterValue>();

    }
}
