/*
 * Pairs a GateWayMsgTypeEnum value with its message text.
 */
using BrariTia.ClientEnum;

namespace BrariTia.Entity
{
    public class SocketNoSendMsgInfo
    {
        public GateWayMsgTypeEnum gateWayMsgTypeEnum { get; set; }
        public string msg { get; set; } = string.Empty;
    }
}
