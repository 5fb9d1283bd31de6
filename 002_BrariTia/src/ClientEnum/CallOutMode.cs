namespace BrariTia.ClientEnum
{
    /// <summary>
    /// Values are grouped by call style in tens, with the last digit picking the device: 0 PC, 1
    /// Android, 2 iOS.
    /// </summary>
    public enum CallOutMode
    {
        /// <summary>
        /// Zero means no outbound mode has been chosen.
        /// </summary>
        None = 0,

        /// <summary>
        /// 经典回拨-PC弹屏
        /// </summary>
        NormalCall_PC = 20,
        /// <summary>
        /// 经典回拨-Android弹屏
        /// </summary>
        NormalCall_Android = 21,
        /// <summary>
        /// 经典回拨-ios弹屏
        /// </summary>
        NormalCall_Ios = 22,
        /// <summary>
        /// 蓝牙直拨
        /// </summary>
        BluetoothCall = 50,
        /// <summary>
        /// SIP-PC弹屏
        /// </summary>
        SipCall_PC = 60,
        /// <summary>
        /// SIP-Android弹屏
        /// </summary>
        SipCall_Android = 61,
        /// <summary>
        /// SIP-ios弹屏
        /// </summary>
        SipCall_Ios = 62,


        /// <summary>
        ///  回呼-PC通知
        /// </summary>
        ReturnCall_PC = 70,
        /// <summary>
        /// 回呼-Android通知
        /// </summary>
        ReturnCall_Android = 71,
        /// <summary>
        /// 回呼-ios通知
        /// </summary>
        ReturnCall_Ios = 72,

        /// <summary>
        /// 工作电话-手机端触发
        /// </summary>
        WorkPhoneCall_PC = 80,

    }
}
