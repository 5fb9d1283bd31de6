/*
 * Connects over TCP to a local gateway process, starting that process first if no process of its
 * name is running. It then reads JSON messages on a background thread and writes them as UTF-8
 * JSON. The constructors start the gateway and wait, but only Conn connects; OnConned fires later,
 * once the gateway sends its success system message. Every connect goes through Init under
 * _connLock, which replaces _clientSocket and _buffer and starts one receive thread for the new
 * socket. A failed receive or connect calls ReturnError, which keeps reconnecting with random
 * waits.
 */
using LitJson;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace melmeRex
{
    public class Kehu51Socket
    {
        /// <summary>
        /// Stays 0 when the one-argument constructor is used, and is stamped as fromuserid on every
        /// outgoing message.
        /// </summary>
        private int _userID = 0;
        private Kehu51SocketDevice _kehu51SocketDevice;
        public string _socketIP;
        /// <summary>
        /// Init reads both fields at each connect, so a change made before Conn or a reconnect
        /// takes effect there.
        /// </summary>
        public int _socketPort = 15156;

        /// <summary>
        /// Each Init swaps this field; the send methods and ReturnError read it without taking
        /// _connLock.
        /// </summary>
        public Socket _clientSocket = null;
        /// <summary>
        /// A fresh 1024-byte buffer per connection, which the receive thread for that connection
        /// keeps as its own.
        /// </summary>
        private byte[] _buffer = null;
        private readonly object _connLock = new object();

        /// <summary>
        /// OnConned and OnReceiveMsg are raised on the receive thread; OnError is raised on the
        /// receive thread, on Conn's caller or on a sender's thread.
        /// </summary>
        public delegate void _OnConned();

        public delegate void _OnError(string msg);

        public delegate void _OnReceiveMsg(Kehu51SocketMsgInfo msgObj);

        public event _OnConned OnConned;

        public event _OnReceiveMsg OnReceiveMsg;

        public event _OnError OnError;

        public Kehu51Socket(Kehu51SocketDevice kehu51SocketDevice)
        {
            InitParam(kehu51SocketDevice);
        }

        public Kehu51Socket(Kehu51SocketDevice kehu51SocketDevice, int userid)
        {
            InitParam(kehu51SocketDevice, userid);
        }

        /// <summary>
        /// The address is resolved once, here. The one-second sleep gives a gateway that was just
        /// started time before anything connects, so each constructor blocks for at least a second.
        /// </summary>
        private void InitParam(Kehu51SocketDevice kehu51SocketDevice, int userid = 0)
        {
            _socketIP = GetLocalIP();
            _userID = userid;
            _kehu51SocketDevice = kehu51SocketDevice;
            InitGateWay();
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Blocks until a connect succeeds, because a failure leads into ReturnError's retry loop
        /// on this same thread.
        /// </summary>
        public void Conn()
        {
            Init();
        }

        /// <summary>
        /// 启动路由进程
        /// </summary>
        private void InitGateWay()
        {
            // True until a running gateway process is found.
            bool startGateWay = true;
            // ProcessName has no ".exe" extension, and lowering it makes the name match regardless
            // of case.
            Process[] proc = Process.GetProcesses();
            foreach (Process process in proc)
            {
                if (process.ProcessName.ToLower() == "renbetor_gateway")
                {
                    startGateWay = false;
                    break;
                }
            }

            if (startGateWay)
            {
                ProcessStartInfo psInfo = new ProcessStartInfo();
                psInfo.UseShellExecute = true;
                psInfo.FileName = $"{AppDomain.CurrentDomain.BaseDirectory}\\gateway\\renbetor_gateway.exe";
                psInfo.WindowStyle = ProcessWindowStyle.Hidden;
                psInfo.CreateNoWindow = true;
                // Disposing only releases the Process handle; the started gateway keeps running.
                using (Process.Start(psInfo))
                {
                }
            }
        }

        private void Init(bool retry = true)
        {
            string error = null;
            // A send and the reconnect after an error may get here at once: one connects, the
            // other then finds the socket connected.
            lock (_connLock)
            {
                // Calls made while the socket is connected do nothing, so Conn, the sends and the
                // retry loop can all call this freely.
                if (_clientSocket != null && _clientSocket.Connected)
                    return;
                _clientSocket?.Close();
                _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _buffer = new byte[1024];

                IPAddress ip = IPAddress.Parse(_socketIP);
                IPEndPoint endpoint = new IPEndPoint(ip, _socketPort);
                try
                {
                    _clientSocket.Connect(endpoint);
                }
                catch (Exception ex)
                {
                    error = $"连接服务器失败：{ex.Message}";
                }

                // The receiver is a background thread, so it does not keep the application alive
                // on exit.
                if (error == null)
                {
                    Thread thread = new Thread(ReceiveMsg);
                    thread.IsBackground = true;
                    thread.Start();
                    return;
                }
            }

            // With retry, ReturnError tries again until connected; a send only reports the failure
            // and its message is dropped.
            if (retry)
                ReturnError(error);
            else
                OnError?.Invoke(error);
        }

        private void ReceiveMsg()
        {
            // This thread keeps to the socket it was started for, even once a reconnect has
            // replaced it.
            Socket socket = _clientSocket;
            byte[] buffer = _buffer;
            // Messages have no framing: bytes are gathered until each JSON object closes.
            MessageSplitter splitter = new MessageSplitter();
            while (true)
            {
                bool isError = false;
                string ex_msg = string.Empty;
                try
                {
                    // Blocks until bytes arrive or the connection closes; a read may hold part of
                    // a message or several messages.
                    int len = socket.Receive(buffer);
                    // Receive returns 0 when the peer closes.
                    if (len == 0)
                        throw new SocketException((int)SocketError.ConnectionReset);
                    // The splitter can yield none, one or several complete JSON strings from a
                    // single read.
                    foreach (string json in splitter.Add(buffer, len))
                        HandleReceiveMsg(json);
                }
                catch (Exception ex)
                {
                    isError = true;
                    ex_msg = ex.Message;
                }

                if (isError)
                {
                    // ReturnError may reconnect and start a new receive thread; this thread then
                    // returns and ends. Shutdown throws on a reset connection, which is closed
                    // all the same.
                    try
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                    }
                    ReturnError($"接收消息异常：{ex_msg}");
                    return;
                }
            }
        }

        /// <summary>
        /// A parse or cast failure in this method is thrown into ReceiveMsg's try, where it is
        /// treated like a receive failure and leads to a reconnect.
        /// </summary>
        private void HandleReceiveMsg(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return;

            Kehu51SocketMsgInfo msgObj = JsonMapper.ToObject<Kehu51SocketMsgInfo>(msg);
            if (msgObj.issysmsg)
            {
                // msgtype carries the enum's number as text: "1" (WhoAreYou) is answered with
                // MyIdentityInfo, and "3" raises OnConned. Other numbers are ignored, and
                // non-numeric text throws.
                switch ((MsgType)int.Parse(msgObj.msgtype))
                {
                    case MsgType.WhoAreYou:
                        SendMsg_Sys(MsgType.MyIdentityInfo);
                        break;
                    case MsgType.GatewayConnSuccess:
                        OnConned?.Invoke();
                        break;
                }
            }
            else
            {
                OnReceiveMsg?.Invoke(msgObj);
            }
        }

        /// <summary>
        /// When the socket is down, this ensures the gateway is running, waits a second and makes
        /// one connect attempt. Devices are sent as their enum numbers, so PcClient goes out as 20.
        /// </summary>
        public void SendMsg(string msgType, string msg, Kehu51SocketDevice toKehu51SocketDevice, int toUserID = 0)
        {
            if (_clientSocket == null || !_clientSocket.Connected)
            {
                InitGateWay();
                Thread.Sleep(1000);
                Init(false);
            }

            if (_clientSocket != null && _clientSocket.Connected)
            {
                Kehu51SocketMsgInfo info = new Kehu51SocketMsgInfo
                {
                    issysmsg = false,
                    fromuserid = _userID,
                    fromdevice = Convert.ToInt32(_kehu51SocketDevice),
                    touserid = toUserID,
                    todevice = Convert.ToInt32(toKehu51SocketDevice),
                    msgtype = msgType,
                    msg = msg
                };
                string json = JsonMapper.ToJson(info);
                byte[] data = Encoding.UTF8.GetBytes(json);
                _clientSocket.Send(data);
            }
        }

        /// <summary>
        /// The caller's object is changed in place: only the sender fields are overwritten, and the
        /// target, type, text and guid go out as given.
        /// </summary>
        public void SendMsg(Kehu51SocketMsgInfo info)
        {
            if (_clientSocket == null || !_clientSocket.Connected)
            {
                InitGateWay();
                Thread.Sleep(1000);
                Init(false);
            }

            if (_clientSocket != null && _clientSocket.Connected)
            {
                info.fromuserid = _userID;
                info.fromdevice = Convert.ToInt32(_kehu51SocketDevice);
                string json = JsonMapper.ToJson(info);
                byte[] data = Encoding.UTF8.GetBytes(json);
                _clientSocket.Send(data);
            }
        }

        /// <summary>
        /// Sends only on a connected socket and never reconnects. The type is written as a decimal
        /// string, so MyIdentityInfo is sent as "2", while touserid and todevice stay 0.
        /// </summary>
        private void SendMsg_Sys(MsgType msgType, string msg = "")
        {
            if (_clientSocket != null && _clientSocket.Connected)
            {
                Kehu51SocketMsgInfo info = new Kehu51SocketMsgInfo
                {
                    issysmsg = true,
                    fromuserid = _userID,
                    fromdevice = Convert.ToInt32(_kehu51SocketDevice),
                    msgtype = $"{Convert.ToInt32(msgType)}",
                    msg = msg
                };

                string json = JsonMapper.ToJson(info);
                byte[] data = Encoding.UTF8.GetBytes(json);
                _clientSocket.Send(data);
            }
        }

        /// <summary>
        /// Raises OnError once for the failure that brought it here, then loops; each further
        /// failed attempt is reported by Init itself.
        /// </summary>
        private void ReturnError(string msg)
        {
            OnError?.Invoke(msg);

            // Reconnects while the socket reports disconnected; the wait of 3 to 7 whole seconds
            // staggers retries, which repeat on the calling thread until a connect succeeds (here
            // or in a send).
            while (!_clientSocket.Connected)
            {
                Thread.Sleep(new Random().Next(3, 8) * 1000);
                try
                {
                    InitGateWay();
                    Thread.Sleep(1000);
                    Init(false);
                }
                catch (Exception ex)
                {
                    // Exceptions that Init does not catch, such as a bad address, are reported
                    // here, and the loop goes on.
                    OnError?.Invoke(ex.Message);
                }
            }
        }

        private string GetLocalIP(string port = "")
        {
            string ip = "127.0.0.1";
            try
            {
                string hostName = Dns.GetHostName();
                IPHostEntry ipEntry = Dns.GetHostEntry(hostName);
                for (int i = 0; i < ipEntry.AddressList.Length; i++)
                {
                    if (ipEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        ip = ipEntry.AddressList[i].ToString();
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.IsNullOrEmpty(port) ? ip : $"{ip}:{port}";
        }
    }
}
