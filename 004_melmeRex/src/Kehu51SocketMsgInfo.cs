namespace melmeRex
{
    /// <summary>
    /// socket消息包装类
    /// </summary>
    public class Kehu51SocketMsgInfo
    {
        /// <summary>
        /// 系统消息
        /// </summary>
        public bool issysmsg { get; set; } = false;

        /// <summary>
        /// 来源终端
        /// </summary>
        public int fromdevice { get; set; } = 0;

        /// <summary>
        /// 目标终端
        /// </summary>
        public int todevice { get; set; } = 0;

        /// <summary>
        /// 来源用户ID
        /// </summary>
        public int fromuserid { get; set; } = 0;

        /// <summary>
        /// 目标用户ID
        /// </summary>
        public int touserid { get; set; } = 0;

        /// <summary>
        /// 消息类型
        /// </summary>
        public string msgtype { get; set; } = string.Empty;

        /// <summary>
        /// 消息
        /// </summary>
        public string msg { get; set; } = string.Empty;

        /// <summary>
        /// 唯一客户端ID(前端无需传，已做过去重处理)
        /// </summary>
        public string guid { get; set; } = string.Empty;
    }

    /// <summary>
    /// Values are sent as plain integers in fromdevice and todevice, so existing numbers must not
    /// change.
    /// </summary>
    public enum Kehu51SocketDevice
    {
        None = 0,//无
        GateWay = 10,//路由
        PcClient = 20,//PC桌面客户端
        PcWeb = 30,//PCWeb
        Android = 40,//Android
        Iphone = 50,//Iphone
        Sip = 101,//Sip
        Bluetooth = 102,//蓝牙服务
        Update = 103,//更新升级服务
        PrivateServer = 104,//私有云服务器
        RecordVoice = 105,//通话录音
        WorkPhone = 106,//内线分机
        Assistant = 107,//销售助理
        Mail = 108,//邮件
    }

    /// <summary>
    /// Sent as the decimal string of the value in msgtype of system messages; the numbers must
    /// match what the gateway uses.
    /// </summary>
    public enum MsgType
    {
        None = 0,//无
        /// <summary>
        /// Answered automatically with MyIdentityInfo.
        /// </summary>
        WhoAreYou = 1,//系统问终端：请提供身份信息
        MyIdentityInfo = 2,//终端回答系统：请查收身份信息（设备，版本等信息）
        /// <summary>
        /// Raises OnConned; the connection counts as ready only after this, not after the TCP
        /// connect.
        /// </summary>
        GatewayConnSuccess = 3,//系统回复连接成功
    }
}
