/*
 * A push message with an int Type, an Oid and the text Msg.
 */
namespace BrariTia.Entity
{
    public class PushServerMsgInfo
    {
        public int Type { get; set; }
        public int Oid { get; set; }
        public string Msg { get; set; } = string.Empty;
    }
}
