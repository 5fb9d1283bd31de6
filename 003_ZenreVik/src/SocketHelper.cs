/*
 * A singleton that creates the updater's gateway socket once for a Manage. It registers as the
 * Update device, forwards CheckUpdate messages to Manage.CheckUpdate, and then connects.
 */
using System;

namespace ZenreVik
{
    public class SocketHelper
    {
        private static SocketHelper _instance;
        private Manage manage = null;

        private SocketHelper(Manage _manage)
        {
           manage = _manage;
        }

        /// <summary>
        /// The first caller's Manage is kept; later calls return the same instance and ignore their
        /// argument.
        /// </summary>
        public static SocketHelper getInstance(Manage _manage)
        {
            if (_instance == null)
            {
                _instance = new SocketHelper(_manage);
            }
            return _instance;
        }

        public void iniKehu51Socket()
        {
            if (manage.kehu51Socket == null)
            {//初始化一次
                manage.kehu51Socket = new Kehu51Socket(Kehu51SocketDevice.Update);
                manage.kehu51Socket.OnConned += () =>
                {
                };
                manage.kehu51Socket.OnReceiveMsg += (msgObj) =>
                {
                    // A msgtype that is not numeric parses as 0 and is ignored like any other
                    // unknown type.
                    int.TryParse(msgObj.msgtype, out int msgType);
                    switch (msgType)
                    {
                        case (int)ZenreVik.Enum.UpdateMessageType.CheckUpdate:
                            {
                                manage.CheckUpdate(msgObj.msg,true);
                            }
                            break;
                    }
                };
                manage.kehu51Socket.OnError += (msg) =>
                {
                };
                // Handlers are attached before Conn, so messages from the first connection already
                // reach them; this call can block until the gateway connects.
                manage.kehu51Socket.Conn();
            }
        }
    }
}
