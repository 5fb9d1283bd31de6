namespace BrariTia.Call
{
    /// <summary>
    /// Socket连接方式
    /// </summary>
    public enum SocketConnType
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 推送服务器
        /// </summary>
        Pushserver = 1,
        /// <summary>
        /// USB数据线
        /// </summary>
        USB = 2,
    }
}
