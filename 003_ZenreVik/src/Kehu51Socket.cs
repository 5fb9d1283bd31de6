/*
 * Client for a local gateway process over TCP. Construction starts the gateway executable if no
 * process with that name is running, then waits one second. Conn opens the socket and starts a
 * background receive thread. Incoming JSON becomes Kehu51SocketMsgInfo: system messages drive the
 * handshake, where WhoAreYou is answered with identity info and GatewayConnSuccess raises
 * OnConned, and all other messages go to OnReceiveMsg. A failed connect or receive raises OnError
 * and then loops until a reconnect succeeds, while SendMsg makes only one reconnect attempt and
 * drops the message if it fails.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZenreVik
{
    public class Kehu51Socket
    {
        public delegate void _OnConned();
        public event _OnConned OnConned;//已经连接上gateway

        public delegate void _OnReceiveMsg(Kehu51SocketMsgInfo msgObj);
        public event _OnReceiveMsg OnReceiveMsg;//收到消息

        public delegate void _OnError(string msg);
        public event _OnError OnError;//发生错误异常

        int _userID;//当前userid
        Kehu51SocketDevice _kehu51SocketDevice;//当前设备类型
        string _socketIP;//sockedip
        /// <summary>
        /// Fixed gateway port; the address comes from GetLocalIP, so the gateway is reached on this
        /// machine's own first IPv4 address.
        /// </summary>
        int _socketPort = 15156;//socketport
        /// <summary>
        /// Replaced on every Init; the receive loop, SendMsg and ReturnError all read whatever
        /// socket this currently holds.
        /// </summary>
        public Socket _clientSocket = null;
        /// <summary>
        /// A fresh 1024-byte buffer is made per connection, so one Receive call returns at most
        /// 1024 bytes.
        /// </summary>
        private byte[] _buffer = null;
        public Kehu51Socket(Kehu51SocketDevice kehu51SocketDevice)
        {
            InitParam(kehu51SocketDevice, 0);
        }
        public Kehu51Socket(Kehu51SocketDevice kehu51SocketDevice,int userid)
        {
            InitParam(kehu51SocketDevice, userid);
        }
        /// <summary>
        /// Both constructors end here and block the caller for at least one second after the
        /// gateway check, giving a just-started gateway a moment before Conn is called.
        /// </summary>
        private void InitParam(Kehu51SocketDevice kehu51SocketDevice, int userid)
        {
            _socketIP = GetLocalIP();
            _userID = userid;
            _kehu51SocketDevice = kehu51SocketDevice;
            InitGateWay();
            Thread.Sleep(1000);
        }
        /// <summary>
        /// Connects with retry on: if the first connect fails, this call does not return until
        /// ReturnError's loop has connected.
        /// </summary>
        public void Conn()
        {
            Init();
        }
        /// <summary>
        /// Looks for a running process named renbetor_gateway, compared in lower case, and starts
        /// the gateway from the gateway folder under Constant.PrePath only if none is found; the
        /// handle is disposed at once while the process keeps running.
        /// </summary>
        private void InitGateWay()
        {
            bool startGateWay = true;
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                if (process.ProcessName.ToLower() == "renbetor_gateway")
                {
                    startGateWay = false;
                    break;
                }
            }
            if (startGateWay)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = Constant.PrePath + "\\gateway\\renbetor_gateway.exe",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };
                using (Process.Start(startInfo)) { }
            }
           
        }

        /// <summary>
        /// Closes any previous socket, connects a new one, and on success starts one receive thread
        /// for that connection. retry picks the failure path: true enters ReturnError's reconnect
        /// loop, false only raises OnError, which is the mode SendMsg and ReturnError use so the
        /// loop never nests.
        /// </summary>
        private void Init(bool retry = true)
        {

            _clientSocket?.Close();
            _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _buffer = new byte[1024];
            // 将获取到的字符串转换成IP地址
            IPAddress ip = IPAddress.Parse(_socketIP);
            IPEndPoint endPoint = new IPEndPoint(ip, _socketPort);
            try
            {
                _clientSocket.Connect(endPoint);
            }
            catch (Exception e)
            {
                // 重试时 ReturnError 一直重连到连上为止；发送时只报告失败，消息丢弃
                if (retry)
                    ReturnError("连接服务器失败：" + e.Message);
                else if (OnError != null)
                    OnError("连接服务器失败：" + e.Message);
                return;
            }
            // A background thread, so it does not keep the process alive.
            Thread t = new Thread(ReceiveMsg);
            t.IsBackground = true;
            t.Start();
        }
        /// <summary>
        /// Runs on its own thread for one connection. Any failure, including a zero-length read,
        /// shuts the socket down and calls ReturnError on this thread; that call reconnects and
        /// starts a new receive thread before this one returns.
        /// </summary>
        private void ReceiveMsg()
        {
            //消息没有分隔：收到的字节攒到每个 JSON 对象闭合为止
            melmeRex.MessageSplitter splitter = new melmeRex.MessageSplitter();
            while (true)
            {
                try
                {
                    int length = _clientSocket.Receive(_buffer);
                    //对方关闭连接时返回 0
                    if (length == 0)
                        throw new SocketException((int)SocketError.ConnectionReset);
                    // Only the first length bytes come from this read, so the count is passed with
                    // the buffer; each string returned goes to HandleReceiveMsg.
                    foreach (string msg in splitter.Add(_buffer, length))
                        HandleReceiveMsg(msg);
                }
                catch (Exception e)
                {
                    //连接已重置时 Shutdown 会抛出，连接照样关闭
                    try
                    {
                        _clientSocket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                    }
                    ReturnError("接收消息异常：" + e.Message);
                    return;
                }
            }
        }
        /// <summary>
        /// Runs on the receive thread, so OnConned and OnReceiveMsg handlers run there too. Text
        /// that is not valid JSON, or a system msgtype that is not an integer, throws into the
        /// receive loop's catch and is handled like a lost connection.
        /// </summary>
        private void HandleReceiveMsg(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return;
            Kehu51SocketMsgInfo kehu51SocketMsgInfo = JsonConvert.DeserializeObject<Kehu51SocketMsgInfo>(msg);
            if (kehu51SocketMsgInfo.issysmsg)
            {
                // A system msgtype is the decimal string of a MsgType value, for example "1" is
                // WhoAreYou; values not listed fall to default and are ignored.
                switch ((MsgType)int.Parse(kehu51SocketMsgInfo.msgtype))
                {
                    case MsgType.WhoAreYou:
                        //我是谁
                        SendMsg_Sys(MsgType.MyIdentityInfo);
                        break;
                    case MsgType.GatewayConnSuccess:
                        //gateway已经持有
                        if (OnConned != null)//通知页面注册已经成功
                            OnConned();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                //返回消息
                if (OnReceiveMsg != null)
                    OnReceiveMsg(kehu51SocketMsgInfo);
            }
        }
        /// <summary>
        /// Sends one UTF-8 JSON message with no length prefix or delimiter, passing msgType through
        /// as a string. If not connected, it starts the gateway when needed, waits one second and
        /// makes a single connect attempt without the retry loop; if that attempt fails, the
        /// message is not sent.
        /// </summary>
        public void SendMsg(string msgType, string msg,Kehu51SocketDevice toKehu51SocketDevice, int toUserID = 0)
        {
            if (_clientSocket == null || !_clientSocket.Connected){
                InitGateWay();
                Thread.Sleep(1000);
                Init(false);
            }
            if (_clientSocket != null && _clientSocket.Connected)
            {
                _clientSocket.Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Kehu51SocketMsgInfo
                { 
                    issysmsg = false,
                    fromuserid = _userID,
                    fromdevice = Convert.ToInt32(_kehu51SocketDevice),
                    touserid=toUserID,
                    todevice = Convert.ToInt32(toKehu51SocketDevice),
                    msgtype = msgType,
                    msg = msg
                })));
            }
        }
        /// <summary>
        /// Handshake replies only: there is no reconnect attempt, nothing is sent while
        /// disconnected, and touserid and todevice stay 0.
        /// </summary>
        private void SendMsg_Sys(MsgType msgType, string msg = "")
        {
            if (_clientSocket != null && _clientSocket.Connected)
            {
                _clientSocket.Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Kehu51SocketMsgInfo
                {
                    issysmsg = true,
                    fromuserid = _userID,
                    fromdevice = Convert.ToInt32(_kehu51SocketDevice),
                    msgtype = $"{Convert.ToInt32(msgType)}",
                    msg = msg
                })));
            }
        }
        #region 其他方法
        /// <summary>
        /// Raises OnError once, then blocks the calling thread until _clientSocket reports
        /// connected; each attempt restarts the gateway if needed and connects with retry off.
        /// </summary>
        private void ReturnError(string msg)
        {
            if (OnError != null)
                OnError(msg);
            //断开时一直重连，直到连上为止（循环，不递归）
            while (!_clientSocket.Connected)
            {
                // Random.Next(3, 8) returns 3 to 7, so each wait is 3000 to 7000 ms.
                Thread.Sleep(new Random().Next(3, 8) * 1000);
                try
                {
                    InitGateWay();
                    Thread.Sleep(1000);
                    Init(false);
                }
                catch (Exception e)
                {
                    if (OnError != null)
                        OnError(e.Message);
                }
            }
        }
        private string GetLocalIP(string port = "")
        {
            string result = "127.0.0.1";
            try
            {
                string hostName = Dns.GetHostName(); //得到主机名
                IPHostEntry ipEntry = Dns.GetHostEntry(hostName);
                for (int i = 0; i < ipEntry.AddressList.Length; i++)
                {
                    //从IP地址列表中筛选出IPv4类型的IP地址
                    //AddressFamily.InterNetwork表示此IP为IPv4,
                    //AddressFamily.InterNetworkV6表示此地址为IPv6类型
                    if (ipEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        result = ipEntry.AddressList[i].ToString();
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(port))
                return result;
            else
                return result + ":" + port;
        }
        #endregion
    }

    //消息实体
    public class Kehu51SocketMsgInfo
    {
        /// <summary>
        /// true marks gateway handshake traffic handled inside Kehu51Socket; false is passed to
        /// OnReceiveMsg.
        /// </summary>
        public bool issysmsg { get; set; }= false;
        /// <summary>
        /// Device fields hold Kehu51SocketDevice values as plain ints.
        /// </summary>
        public int fromdevice { get; set; } = 0;
        public int todevice { get; set; } = 0;
        public int fromuserid { get; set; } = 0;
        public int touserid { get; set; } = 0;
        /// <summary>
        /// A string: system messages carry a MsgType code here, and other messages carry an
        /// application code such as an UpdateMessageType value.
        /// </summary>
        public string msgtype { get; set; } = string.Empty;
        public string msg { get; set; } = string.Empty;
    }
    /// <summary>
    /// Sent as ints in fromdevice and todevice; this updater registers as Update and addresses its
    /// notices to PcClient.
    /// </summary>
    public enum Kehu51SocketDevice
    {
        /// <summary>
        /// 未定义 
        /// </summary>
        None=0,
        /// <summary>
        /// 网关 
        /// </summary>
        GateWay=10,
        /// <summary>
        /// PC客户端
        /// </summary>
        PcClient = 20,
        /// <summary>
        /// PC网页端
        /// </summary>
        PcWeb = 30,
        /// <summary>
        /// Android端
        /// </summary>
        Android=40,
        /// <summary>
        /// IOS端
        /// </summary>
        Iphone=50,
        /// <summary>
        /// sip服务 
        /// </summary>
        Sip=101,
        /// <summary>
        /// 蓝牙通讯 
        /// </summary>
        Bluetooth=102,
        /// <summary>
        /// 更新服务 
        /// </summary>
        Update=103,
        /// <summary>
        /// 私有服务 
        /// </summary>
        PrivateServer=104,
        /// <summary>
        /// 录音服务 
        /// </summary>
        RecordVoice=105
    }
    /// <summary>
    /// Handshake codes for system messages: the gateway asks WhoAreYou, the client answers
    /// MyIdentityInfo, and GatewayConnSuccess confirms the link.
    /// </summary>
    public enum MsgType
    {
        /// <summary>
        /// 未定义
        /// </summary>
        None = 0,
        /// <summary>
        /// 网关发起我是谁
        /// </summary>
        WhoAreYou = 1,
        /// <summary>
        /// 客户端发送我的身份信息
        /// </summary>
        MyIdentityInfo = 2,
        /// <summary>
        /// 网关已经持有
        /// </summary>
        GatewayConnSuccess = 3,
    }
}
