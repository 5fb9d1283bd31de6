namespace BrariTia.ClientEnum
{
    /// <summary>
    /// 电话状态
    /// </summary>
    public enum CallStatus
    {
        /// <summary>
        /// Values are spaced apart, leaving room between stages; zero means no call state yet.
        /// </summary>
        None = 0,
        /// <summary>
        /// 等待接通：新的通话记录即此状态
        /// </summary>
        Waiting = None,
        /// <summary>
        /// 通话接通
        /// </summary>
        CallConn = 1,
        /// <summary>
        /// 通话结束
        /// </summary>
        CallEnd = 10,
        /// <summary>
        /// 上传完成
        /// </summary>
        RecordUpload = 20,
        /// <summary>
        /// 录音文件上传完成
        /// </summary>
        RecordFileUpload =30
    }
}
