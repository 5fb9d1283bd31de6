/*
 * Message type numbers exchanged through the gateway. Each member's number is the msgtype sent
 * over the wire, so the values must not change. The three enums use separate ranges (gateway 9000
 * and 11001–13102, operations 11101–11104, call messages 11201), so no number means two things
 * across them.
 */
namespace BrariTia.ClientEnum
{
    /// <summary>
    /// 经网关收发的消息类型（数字即 msgtype，不可更改）；更新通知与更新服务（ZenreVik）相同
    /// </summary>
    public enum GateWayMsgTypeEnum
    {
        //蓝牙服务
        BTCall = 11001,
        BTEndCall = 11002,
        BTCallSwitchVoiceSource = 11003,
        BTCallAndroidMsg = 11004,
        BTCallerName = 11005,
        BTCallInNew = 11006,
        /// <summary>
        /// Call states are 11010–11015, connection states 11020–11022, and device events start at
        /// 11023.
        /// </summary>
        BTCallSate = 11010,
        BTCallSate_Connecting = 11011,
        BTCallSate_Connect = 11012,
        BTCallSate_End = 11013,
        BTCallSate_AudioConnect = 11014,
        BTCallSate_AudioDisConnect = 11015,
        BTConnectState0 = 11020,
        BTConnectState1 = 11021,
        BTConnectState2 = 11022,
        BTDevConnected = 11023,
        BTDevDisConnect = 11024,
        BTHardDevPullOut = 11025,
        BTSocket_DisConn = 11026,
        BTRestart = 11027,
        BTShowConnectWin = 11028,
        TryConnectBT = 11029,
        AskConnectPhoneNumResponce = 11030,
        ScanBTDevSucuess = 11031,
        ScanBTDevOver = 11032,
        BindBTMsg = 11033,
        BindBTSucess = 11034,
        //SIP
        SIP_SocketConn = 12001,
        /// <summary>
        /// SIP and extension messages mirror each other: in both groups the last digit 1–5 stands
        /// for socket, call-out, connect, hang-up and error.
        /// </summary>
        SIP_CallOut = 12002,
        SIP_CallConn = 12003,
        SIP_CallHangup = 12004,
        SIP_ErrorMsg = 12005,
        //内线分机
        WorkPhone_SocketConn = 12101,
        WorkPhone_CallOut = 12102,
        WorkPhone_CallConn = 12103,
        WorkPhone_CallHangup = 12104,
        WorkPhone_ErrorMsg = 12105,
        //通话录音
        RecordVoice_Start = 12201,
        RecordVoice_Stop = 12202,
        //通知
        DriverStepInfo = 13001,
        Notice_Info_Blank = 13010,
        Notice_Info_Success = 13011,
        Notice_Info_Error = 13012,
        Notice_Info_WithInfo = 13013,
        Notice_Info_IKnow = 13014,
        Notice_Info_Confirm = 13015,
        Notice_Info_ConfirmCancle = 13016,
        Notice_NewCallIn = 13020,
        Notice_CallOut = 13021,
        Notice_Connect = 13022,
        Notice_hangup = 13023,
        //更新服务
        CheckUpdate = 9000,
        /// <summary>
        /// Update messages are split: CheckUpdate is 9000, while the rest are in 13081–13102.
        /// </summary>
        BTUpdateOver = 13081,
        Notice_Downloading = 13099,
        Notice_DownloadProcess = 13100,
        Notice_DownloadSucess = 13101,
        Notice_DownloadError = 13102,
    }

    /// <summary>
    /// 发给蓝牙服务的操作（数字即 msgtype）
    /// </summary>
    public enum BTOperateEnum
    {
        /// <summary>
        /// Operations sent to the Bluetooth service start at 11101, above the highest Bluetooth
        /// gateway message, 11034.
        /// </summary>
        AskConnectPhone = 11101,
        ScanBT = 11102,
        BindBTDev = 11103,
        DisBindBTDev = 11104,
    }

    /// <summary>
    /// 发给蓝牙服务的通话消息（数字即 msgtype）
    /// </summary>
    public enum BTCallMsgEnum
    {
        hangup = 11201,
    }
}
