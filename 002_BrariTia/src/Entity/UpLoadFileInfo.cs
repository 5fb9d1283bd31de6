/*
 * Tracks one transfer entry, either an upload or a download, for a list view. The file details are
 * set once. Status, resume position, speed, progress and error text each raise a change
 * notification when assigned, so the view can refresh as the transfer advances. The resume
 * position is stored twice, as text in ExSize and as a number in ExSizeLong. Nothing in this class
 * keeps the two in step, and ExSizeLong does not notify.
 */
using System;
using System.ComponentModel;
using BrariTia.ClientEnum;

namespace BrariTia.Entity
{
    public class UpLoadFileInfo : INotifyPropertyChanged
    {
        //ID
        public int ID { get; set; }
        //类型
        public string FileType { get; set; } = string.Empty;
        //名称
        public string FileName { get; set; } = string.Empty;
        //大小
        public string FileSize { get; set; } = string.Empty;

        /// <summary>
        /// Holds the enum's zero value until a status is assigned.
        /// </summary>
        private FileStatus _FileStatus;
        //状态
        public FileStatus FileStatus
        {
            get
            {
                return _FileStatus;
            }
            set
            {
                _FileStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileStatus"));
            }
        }

        private string _ExSize = string.Empty;
        //续传位置
        public string ExSize
        {
            get
            {
                return _ExSize;
            }
            set
            {
                _ExSize = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ExSize"));
            }
        }

        private string _Speed = string.Empty;
        //速度
        public string Speed
        {
            get
            {
                return _Speed;
            }
            set
            {
                _Speed = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Speed"));
            }
        }

        /// <summary>
        /// No range is enforced here; any assigned value is stored and reported as it is.
        /// </summary>
        private decimal _Percent;
        //进度
        public decimal Percent
        {
            get
            {
                return _Percent;
            }
            set
            {
                _Percent = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Percent"));
            }
        }

        //续传位置
        public long ExSizeLong { get; set; }

        /// <summary>
        /// Only the properties with backing fields raise this event. The time field, taken from the
        /// current clock once at construction, and CreateTime, which starts at a fixed value, never
        /// raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        //添加时间
        public DateTime time { get; set; } = DateTime.Now;

        private string _ErrorMsg = string.Empty;
        //错误信息
        public string ErrorMsg
        {
            get
            {
                return _ErrorMsg;
            }
            set
            {
                _ErrorMsg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ErrorMsg"));
            }
        }

        //1上传  2下载
        public int UpOrDown { get; set; }

        //下载后的路径片段
        public string TimeLine { get; set; } = string.Empty;

        //下载本地后的时间线
        public int ShowTimeLine { get; set; }

        //分享网盘，创建时间
        public DateTime CreateTime { get; set; } = new DateTime(1900, 1, 1);
    }
}
