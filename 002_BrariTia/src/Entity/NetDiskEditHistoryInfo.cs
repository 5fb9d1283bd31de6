/*
 * Describes one edit record of a stored file: who made the edit, for which company, when, with
 * what remark, and the file's MD5 afterwards. Only FileMD5 and IsSelect notify listeners when they
 * are set. The other members are plain auto-properties, so a bound view will not pick up later
 * changes to them.
 */
using System.ComponentModel;

namespace BrariTia.Entity
{
    public class NetDiskEditHistoryInfo : INotifyPropertyChanged
    {
        //记录ID
        public int EID { get; set; }
        //文件ID
        public int FID { get; set; }
        /// <summary>
        /// Starts empty rather than null, so a bound display shows blank text until a hash is
        /// assigned.
        /// </summary>
        private string _FileMD5 = string.Empty;
        //文件内容更新后,文件的MD5
        public string FileMD5
        {
            get
            {
                return _FileMD5;
            }
            set
            {
                _FileMD5 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileMD5"));
            }
        }
        //编辑用户ID
        public int UserID { get; set; }
        //公司ID
        public int CompanyID { get; set; }
        //编辑备注
        public string Remark { get; set; } = string.Empty;
        //编辑用户名称
        public string UserName { get; set; } = string.Empty;
        //文件编辑时间
        public string CreateTime { get; set; } = string.Empty;
        //文件编辑时间
        public string ShowCreateTime { get; set; } = string.Empty;

        private bool _IsSelect;
        /// <summary>
        /// 选中
        /// </summary>
        public bool IsSelect
        {
            get
            {
                return _IsSelect;
            }
            set
            {
                _IsSelect = value;
                // Notifies on each set, including when the same value is assigned again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelect"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
