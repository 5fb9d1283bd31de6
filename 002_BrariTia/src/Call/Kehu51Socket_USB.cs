/*
 * Keeps a TCP link to a phone over USB by having adb forward local port 15151 to device port 15152
 * and then connecting to 127.0.0.1. A one-second connection timer sets up the forward and the
 * socket, then starts a receive thread. A heartbeat timer sends a timestamped heartbeat each
 * second. From how recently a reply came back, it picks USB or push-server mode and raises
 * OnConnChange when the mode flips. The receive thread strips heartbeat replies, which refresh a
 * shared static timestamp, and passes every other message to OnReceive; the timers and that
 * timestamp are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BrariTia.Call
{
    public class Kehu51Socket_USB
    {
        public delegate void _OnReceive(string msg);
        public event _OnReceive OnReceive;

        /// <summary>
        /// PC-side end of the adb forward; the next field is the device-side end.
        /// </summary>
        public static int _port_pc = 15151;
        public static int _port_mobile = 15152;

        private Socket _client;

        private SocketConnType _socketConnType;

        /// <summary>
        /// A reply no older than this many seconds keeps USB mode, so at one heartbeat per second
        /// about two missed replies switch to push-server mode.
        /// </summary>
        public static int heartbeatTimeOut = 2;// 心跳超时 2秒
        public static int heartbeatInterval = 1;// 心跳间隔 每秒一次

        public static Timer connTimer = null;// 连接定时器
        public static Timer heartbeatTimer = null;// 心跳定时器
        private Thread receiveThread = null;// 接收数据线程

        /// <summary>
        /// Cleared by Conn and set once a heartbeat reply falls within the timeout; it stays true
        /// if the link later drops.
        /// </summary>
        public static bool isHasConn = false;// 是否连接过手机

        public delegate void _OnConnChange(bool isconn);
        public event _OnConnChange OnConnChange;

        /// <summary>
        /// Starts far in the past, so the first mode check picks push-server until a real reply
        /// arrives.
        /// </summary>
        private static DateTime lastHeartbeatTime = DateTime.Parse("1900-01-01");

        private MainWindow mainWindow = null;
        /// <summary>
        /// Re-entry guards: a timer callback returns at once if the previous one is still running,
        /// which can happen because SocketConn sleeps a second and waits on adb.
        /// </summary>
        private bool isConnRun = false;
        private bool isHeartbeatRun = false;

        // 未发送的消息
        private List<UsbMsgInfo> noSendMsgList = new List<UsbMsgInfo>();

        public Kehu51Socket_USB(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            // Connects right away only if adb already lists a device; otherwise USBDevice calls
            // Conn when devices change.
            if (IsMobileConnUsb())
            {
                Conn();
            }
            if (heartbeatTimer == null)
            {
                // Created only once across all instances because the field is static. DisConn
                // disposes it and Conn makes it again.
                heartbeatTimer = new Timer(Heartbeat, null, 2000, heartbeatInterval * 1000);
            }
        }

        public void Conn()
        {
            // Creates only the timers that are missing, so repeated calls while connected start
            // nothing new.
            isHasConn = false;
            if (connTimer == null)
            {
                connTimer = new Timer(SocketConn, null, 0, 1000);
            }
            if (heartbeatTimer == null)
            {
                heartbeatTimer = new Timer(Heartbeat, null, 2000, heartbeatInterval * 1000);
            }
        }

        public void DisConn()
        {
            if (_client != null)
            {
                _client.Close();
                _client.Dispose();
                _client = null;
            }
            if (receiveThread != null)
            {
                // Dropping the reference does not stop the thread; its loop ends once it finds
                // _client null.
                receiveThread = null;
            }
            if (connTimer != null)
            {
                connTimer.Dispose();
                connTimer = null;
            }

            if (heartbeatTimer != null)
            {
                heartbeatTimer.Dispose();
                heartbeatTimer = null;
            }
        }

        private void SocketConn(object obj)
        {
            if (isConnRun)
            {
                return;
            }
            isConnRun = true;
            try
            {
                // adb forward --list prints one line per forward, so a missing "tcp:15151
                // tcp:15152" entry means the forward has to be made.
                if (IsMobileConnUsb())
                {
                    // 判断端口是否设置好
                    if (!adbHelper.RunAdbCommand("forward --list", true, false).Contains($"tcp:{_port_pc} tcp:{_port_mobile}"))
                    {// 没有端口则设置一个
                        adbHelper.RunAdbCommand($"forward tcp:{_port_pc} tcp:{_port_mobile}", true, false);
                    }

                    // Gives adb a second before the list is read again to confirm the forward
                    // exists.
                    Thread.Sleep(1000);
                    // 判断端口是否设置好
                    if (adbHelper.RunAdbCommand("forward --list", true, false).Contains($"tcp:{_port_pc} tcp:{_port_mobile}"))
                    {
                        if ((_client == null || !_client.Connected))
                        {
                            _client?.Close();
                            _client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            _client.Connect(new IPEndPoint(IPAddress.Parse("127.0.0.1"), _port_pc));
                            // None matches neither mode, so the next heartbeat always raises
                            // OnConnChange for the new socket.
                            _socketConnType = SocketConnType.None;
                        }
                    } 
                    // Only one receive thread per socket; Receive clears receiveThread on exit so
                    // a later tick can start another.
                    if (_client != null && receiveThread == null)
                    {
                        receiveThread = new Thread(Receive);
                        receiveThread.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any failure above, such as a missing forward or a refused connect, was swallowed;
            // the next timer tick tries again.
            isConnRun = false;
        }

        // 当前传送的心跳
        private string curHeartbeatContent = string.Empty;

        private void Heartbeat(object obj)
        {
            if(isHeartbeatRun)
            {
                return;
            }
            isHeartbeatRun = true;
            try
            {
                // The mode is decided before sending, from replies to earlier heartbeats.
                ChangeSocketConnType();
                if (_client != null)
                {
                    // The payload is whole seconds since the Unix epoch, taken from the local
                    // clock.
                    curHeartbeatContent = $"{Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds)}";
                    _client.Send(Encoding.UTF8.GetBytes("heartbeat:" + curHeartbeatContent));
                }
            }
            catch (Exception)
            {
            }
            isHeartbeatRun = false;
        }

        /// <summary>
        /// 是否是心跳返回
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool IsHeartbeatReturn(string msg)
        {
            // Any message starting with "heartbeat:" counts as a reply, whatever follows; it is
            // not compared with curHeartbeatContent.
            if(msg.StartsWith("heartbeat:"))
            {
                lastHeartbeatTime = DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 发信息
        /// </summary>
        /// <param name="msg"></param>
        public void Send(string msg)
        {
            // With no connected socket the message is dropped silently; nothing is queued.
            if (_client != null && _client.Connected)
            {
                _client.Send(Encoding.UTF8.GetBytes(msg));
            }
        }

        /// <summary>
        /// 收到信息
        /// </summary>
        private void Receive()
        {
            while (true)
            {
                try
                {
                    if (_client != null && _client.Connected)
                    {
                        // The bytes from each Receive call are decoded as one message of at most
                        // 1024 bytes.
                        byte[] result = new byte[1024];
                        int receiveLength = _client.Receive(result);
                        if (receiveLength == 0)
                        {
                            // 0 字节：手机端已关闭连接（拔出或手机应用未监听）。关闭后本循环结束，由连接定时器重连
                            _client.Close();
                            continue;
                        }
                        string msg = Encoding.UTF8.GetString(result, 0, receiveLength);
                        if (!IsHeartbeatReturn(msg))
                        {
                            OnReceive?.Invoke(msg);
                        }
                    }
                    else
                    {
                        // The socket is gone or disconnected, so the slot is cleared for
                        // SocketConn to start a fresh thread, and the loop ends.
                        if (receiveThread != null)
                            receiveThread = null;
                        break;
                    }
                }
                catch (Exception)
                {
                    // Errors such as a socket closed mid-read pause two seconds and loop, where
                    // the state check decides whether to exit.
                    Thread.Sleep(2000);
                }
            }
        }
        
        public bool IsMobileConnUsb()
        {
            // adb devices prints a header, then one line per device with its state; after the
            // header is removed, a device in the "device" state makes this true.
            if(adbHelper.RunAdbCommand("devices", true, false).Replace("List of devices attached","").Contains("device"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // 切换socket 通讯方式
        private void ChangeSocketConnType()
        {
            SocketConnType needType;
            // Example: a reply 1.5 s ago gives 1.5 ≤ 2, so USB; a reply 3 s ago gives push-server.
            if ((DateTime.Now - lastHeartbeatTime).TotalSeconds <= heartbeatTimeOut)
            {
                isHasConn = true;
                needType = SocketConnType.USB;
            }
            else
            {
                needType = SocketConnType.Pushserver;
            }

            // The event fires only on a change of mode, not on every heartbeat.
            if (needType != _socketConnType)
            {
                _socketConnType = needType;
                OnConnChange?.Invoke(_socketConnType == SocketConnType.USB);
            }
        }
    }
}
