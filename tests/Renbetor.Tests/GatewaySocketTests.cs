using melmeRex;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace Renbetor.Tests
{
    /// <summary>melmeRex.Kehu51Socket, the main client's gateway socket.</summary>
    [Collection("gateway")]
    public class GatewaySocketTests
    {
        private static JsonElement Read(Socket peer)
        {
            byte[] buffer = new byte[1024];
            peer.ReceiveTimeout = 10000;
            int len = peer.Receive(buffer);
            return JsonDocument.Parse(Encoding.UTF8.GetString(buffer, 0, len)).RootElement;
        }

        private static (Kehu51Socket, BlockingCollection<Kehu51SocketMsgInfo>, ManualResetEventSlim) Client(Kehu51SocketDevice device, int userid, string ip, int port)
        {
            Kehu51Socket socket = new Kehu51Socket(device, userid) { _socketIP = ip, _socketPort = port };
            BlockingCollection<Kehu51SocketMsgInfo> received = new BlockingCollection<Kehu51SocketMsgInfo>();
            ManualResetEventSlim conned = new ManualResetEventSlim();
            socket.OnConned += () => conned.Set();
            socket.OnReceiveMsg += msg => received.Add(msg);
            socket.Conn();
            return (socket, received, conned);
        }

        [Fact]
        public void Handshake_receive_and_both_send_forms_follow_the_gateway_protocol()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var (socket, received, conned) = Client(Kehu51SocketDevice.PcClient, 7, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using Socket peer = listener.AcceptSocket();

            peer.Send(Encoding.UTF8.GetBytes("{\"issysmsg\":true,\"msgtype\":\"1\"}"));
            JsonElement identity = Read(peer);
            Assert.True(identity.GetProperty("issysmsg").GetBoolean());
            Assert.Equal("2", identity.GetProperty("msgtype").GetString());
            Assert.Equal(20, identity.GetProperty("fromdevice").GetInt32());
            Assert.Equal(7, identity.GetProperty("fromuserid").GetInt32());
            Assert.False(conned.IsSet);
            peer.Send(Encoding.UTF8.GetBytes("{\"issysmsg\":true,\"msgtype\":\"3\"}"));
            Assert.True(conned.Wait(5000));

            peer.Send(Encoding.UTF8.GetBytes("{\"issysmsg\":false,\"fromdevice\":103,\"todevice\":20,\"fromuserid\":0,\"touserid\":0,\"msgtype\":\"13081\",\"msg\":\"{\\\"status\\\":-1}\"}"));
            Kehu51SocketMsgInfo msg = TestSetup.Take(received);
            Assert.Equal(103, msg.fromdevice);
            Assert.Equal("13081", msg.msgtype);
            Assert.Equal("{\"status\":-1}", msg.msg);

            socket.SendMsg("9000", "{\"AppName\":\"更新\"}", Kehu51SocketDevice.Update);
            JsonElement sent = Read(peer);
            Assert.False(sent.GetProperty("issysmsg").GetBoolean());
            Assert.Equal(20, sent.GetProperty("fromdevice").GetInt32());
            Assert.Equal(103, sent.GetProperty("todevice").GetInt32());
            Assert.Equal(7, sent.GetProperty("fromuserid").GetInt32());
            Assert.Equal(0, sent.GetProperty("touserid").GetInt32());
            Assert.Equal("9000", sent.GetProperty("msgtype").GetString());
            Assert.Equal("{\"AppName\":\"更新\"}", sent.GetProperty("msg").GetString());

            socket.SendMsg(new Kehu51SocketMsgInfo { fromdevice = 40, fromuserid = 99, todevice = 105, touserid = 3, msgtype = "start", msg = "pid" });
            sent = Read(peer);
            Assert.Equal(20, sent.GetProperty("fromdevice").GetInt32());
            Assert.Equal(7, sent.GetProperty("fromuserid").GetInt32());
            Assert.Equal(105, sent.GetProperty("todevice").GetInt32());
            Assert.Equal(3, sent.GetProperty("touserid").GetInt32());
            Assert.Equal("start", sent.GetProperty("msgtype").GetString());
        }

        [Fact]
        public void Messages_are_cut_from_the_stream_a_closed_gateway_is_reconnected_and_a_missing_one_drops_the_send()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var (socket, received, _) = Client(Kehu51SocketDevice.PcClient, 7, "127.0.0.1", port);
            using (Socket peer = listener.AcceptSocket())
            {
                static string Data(string msg) => "{\"issysmsg\":false,\"fromdevice\":103,\"todevice\":20,\"msgtype\":\"1\",\"msg\":\"" + msg + "\"}";
                // Two messages in one write, then one longer than the receive buffer in two writes.
                peer.Send(Encoding.UTF8.GetBytes(Data("a{\\\"}") + Data("b")));
                byte[] big = Encoding.UTF8.GetBytes(Data(new string('x', 3000)));
                peer.Send(big, 0, 1500, SocketFlags.None);
                Thread.Sleep(200);
                peer.Send(big, 1500, big.Length - 1500, SocketFlags.None);
                Assert.Equal("a{\"}", TestSetup.Take(received).msg);
                Assert.Equal("b", TestSetup.Take(received).msg);
                Assert.Equal(3000, TestSetup.Take(received).msg.Length);
                peer.Shutdown(SocketShutdown.Both);
            }
            // The gateway closed the connection: the client connects again.
            var again = listener.AcceptSocketAsync();
            Assert.True(again.Wait(15000));
            again.Result.Dispose();
            listener.Stop();

            // No gateway listening: a send reports the failure and returns, dropping its message.
            Kehu51Socket lonely = new Kehu51Socket(Kehu51SocketDevice.PcClient) { _socketIP = "127.0.0.1", _socketPort = port };
            BlockingCollection<string> errors = new BlockingCollection<string>();
            lonely.OnError += msg => errors.Add(msg);
            Assert.True(System.Threading.Tasks.Task.Run(() => lonely.SendMsg("1", "{}", Kehu51SocketDevice.Update)).Wait(10000));
            Assert.StartsWith("连接服务器失败", TestSetup.Take(errors));
        }

        [Fact]
        public void The_gateway_stand_in_routes_by_device_and_user()
        {
            var (pc, pcReceived, pcConned) = Client(Kehu51SocketDevice.PcClient, 5, "127.0.0.1", 15156);
            var (recorder, recorderReceived, recorderConned) = Client(Kehu51SocketDevice.RecordVoice, 0, "127.0.0.1", 15156);
            Assert.True(pcConned.Wait(5000));
            Assert.True(recorderConned.Wait(5000));

            pc.SendMsg("start", "{\"pid\":\"m-1\"}", Kehu51SocketDevice.RecordVoice);
            Kehu51SocketMsgInfo msg = TestSetup.Take(recorderReceived);
            Assert.Equal(20, msg.fromdevice);
            Assert.Equal(5, msg.fromuserid);
            Assert.Equal(105, msg.todevice);
            Assert.Equal("start", msg.msgtype);
            Assert.Equal("{\"pid\":\"m-1\"}", msg.msg);

            recorder.SendMsg(new Kehu51SocketMsgInfo { todevice = 20, touserid = 5, msgtype = "stop", msg = "{\"pid\":\"m-1\"}" });
            msg = TestSetup.Take(pcReceived);
            Assert.Equal(105, msg.fromdevice);
            Assert.Equal("stop", msg.msgtype);

            // Another user, and a device nobody holds: neither reaches anyone.
            recorder.SendMsg("stop", "{}", Kehu51SocketDevice.PcClient, 6);
            pc.SendMsg("1", "{}", Kehu51SocketDevice.Mail);
            Assert.False(pcReceived.TryTake(out _, 1000));
            Assert.False(recorderReceived.TryTake(out _, 100));
        }
    }
}
