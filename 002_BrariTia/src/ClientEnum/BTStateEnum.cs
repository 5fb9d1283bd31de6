namespace BrariTia.ClientEnum
{
    /// <summary>
    /// Bluetooth link state, ordered from uninitialised through initialised to connecting.
    /// </summary>
    public enum BTStateEnum
    {
        /// <summary>
        /// 未初始化
        /// </summary>
        UnIniti = 0,
        /// <summary>
        /// 已初始化
        /// </summary>
        Initied = 1,
        /// <summary>
        /// 连接中
        /// </summary>
        Connecting = 2
    }
}
