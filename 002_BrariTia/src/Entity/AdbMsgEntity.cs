namespace BrariTia.Entity
{
    /// <summary>
    /// 与手机、蓝牙服务和页面交换的通话消息（Oid、Type、Msg 见 PushServerMsgInfo）
    /// </summary>
    public class AdbMsgEntity : PushServerMsgInfo
    {
        /// <summary>
        /// 拨号方式（CallOutMode 的数字）
        /// </summary>
        public string TelphoneDialingMode { get; set; } = string.Empty;

        public bool isShowNotConnectionReuslt { get; set; }
    }
}
