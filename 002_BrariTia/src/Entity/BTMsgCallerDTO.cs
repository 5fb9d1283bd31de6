namespace BrariTia.Entity
{
    /// <summary>
    /// No property has an initializer, so strings start as null and ints as 0. An id of 0 therefore
    /// cannot be told apart from one that was never set.
    /// </summary>
    public class BTMsgCallerDTO
    {
        ///<summary>
        ///是否来电
        ///</summary>
        public bool isComingCall { get; set; }

        ///<summary>
        ///客户ID
        ///</summary>
        public int pid { get; set; }

        ///<summary>
        ///记录ID
        ///</summary>
        public int followid { get; set; }

        ///<summary>
        ///客户ID
        ///</summary>
        public int cusid { get; set; }

        ///<summary>
        ///拨打的电话
        ///</summary>
        public string tel { get; set; }

        ///<summary>
        ///拨打的电话
        ///</summary>
        public string telshow { get; set; }

        ///<summary>
        ///拨打的电话的归属地
        ///</summary>
        public string mobileaddress { get; set; }

        ///<summary>
        ///客户名称
        ///</summary>
        public string cusname { get; set; }

        ///<summary>
        ///联系人ID
        ///</summary>
        public int linkmanid { get; set; }

        ///<summary>
        ///联系人名称
        ///</summary>
        public string linkmanname { get; set; }

        /// <summary>
        /// 外呼任务ID
        /// </summary>
        public int taskid { get; set; }

        /// <summary>
        /// 任务节点
        /// </summary>
        public int tasknodeid { get; set; }

        /// <summary>
        /// 跟进索引类型
        /// </summary>
        public int indextype { get; set; }

        ///<summary>
        ///SIM卡索引
        ///</summary>
        public int simIndex { get; set; }

        ///<summary>
        ///问卷token
        ///</summary>
        public string questionnairetoken { get; set; }

        /// <summary>
        /// 关联的未接来电的跟进记录ID，为记录ID不是pid
        /// </summary>
        public int misscallpid { get; set; }

        /// <summary>
        /// 拨打类型：8人工呼出，9自动外呼；当客户端呼出时默认传8，因为看所有外呼任务都是别人的
        /// </summary>
        public int callType { get; set; }

        /// <summary>
        /// 被系统录音播放的电话
        /// </summary>
        public string callee { get; set; }

        /// <summary>
        /// 系统获取的通话记录的开始时间
        /// </summary>
        public string callStart { get; set; }

        /// <summary>
        /// 系统获取的通话记录的结束时间
        /// </summary>
        public string callEnd { get; set; }

        /// <summary>
        /// 系统获取的通话记录的时长
        /// </summary>
        public int callTime { get; set; }

        /// <summary>
        /// 客户端获取的本地的录音地址
        /// </summary>
        public string filepath { get; set; }

        /// <summary>
        /// 拨号模式：呼叫转移=1，直拨=2，回拨=3，蓝牙=4
        /// </summary>
        public int telphoneDialingMode { get; set; }

        /// <summary>
        /// 蓝牙同步时，被蓝牙拨打的手机
        /// </summary>
        public int isMobileCall { get; set; }
    }
}
