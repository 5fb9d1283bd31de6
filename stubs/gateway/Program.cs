// Stand-in for the gateway program (gateway\renbetor_gateway.exe), which is not part of these
// sources. It only routes: every client is asked who it is (WhoAreYou), names its connection
// with its identity reply (device and user), is told GatewayConnSuccess, and every data message
// is passed on to the connections whose device (and user, where touserid is not 0) it names.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using melmeRex;

namespace RenbetorGateway
{
    public class Program
    {
        public const int Port = 15156;

        private static readonly List<Connection> connections = new List<Connection>();

        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            while (true)
            {
                Connection conn = new Connection(listener.AcceptSocket());
                new Thread(() => Serve(conn)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(Connection conn)
        {
            try
            {
                conn.Send("{\"issysmsg\":true,\"msgtype\":\"1\"}");
                byte[] buffer = new byte[4096];
                MessageSplitter splitter = new MessageSplitter();
                int len;
                while ((len = conn.Socket.Receive(buffer)) > 0)
                {
                    foreach (string json in splitter.Add(buffer, len))
                    {
                        Handle(conn, json);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (connections)
            {
                connections.Remove(conn);
            }
            conn.Socket.Close();
        }

        private static void Handle(Connection conn, string json)
        {
            JsonElement msg;
            try
            {
                msg = JsonDocument.Parse(json).RootElement;
            }
            catch (JsonException)
            {
                return;
            }
            if (msg.TryGetProperty("issysmsg", out JsonElement sys) && sys.ValueKind == JsonValueKind.True)
            {
                if (Field(msg, "msgtype") == "2")
                {
                    conn.Device = int.Parse(Field(msg, "fromdevice"));
                    conn.UserID = int.Parse(Field(msg, "fromuserid"));
                    lock (connections)
                    {
                        connections.Add(conn);
                    }
                    conn.Send("{\"issysmsg\":true,\"msgtype\":\"3\"}");
                }
                return;
            }
            int toDevice = int.Parse(Field(msg, "todevice"));
            int toUserID = int.Parse(Field(msg, "touserid"));
            List<Connection> targets;
            lock (connections)
            {
                targets = connections.FindAll(c => c.Device == toDevice && (toUserID == 0 || c.UserID == toUserID));
            }
            foreach (Connection target in targets)
            {
                try
                {
                    target.Send(json);
                }
                catch (Exception)
                {
                }
            }
        }

        private static string Field(JsonElement msg, string name)
        {
            if (!msg.TryGetProperty(name, out JsonElement value))
                return "0";
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        private class Connection
        {
            public Socket Socket;
            public int Device = -1;
            public int UserID;

            public Connection(Socket socket)
            {
                Socket = socket;
                Socket.NoDelay = true;
            }

            /// <summary>
            /// One write per message, one at a time, so that messages from two senders don't mix.
            /// </summary>
            public void Send(string json)
            {
                lock (this)
                {
                    Socket.Send(Encoding.UTF8.GetBytes(json));
                }
            }
        }
    }
}
