/*
 * Plain data holder for one pushed message: two flags, text, numeric id and type, a USB-source
 * flag and token.
 */
namespace BrariTia.Entity
{
    public class PushserverInfo
    {
        public bool IsAt { get; set; }
        public bool IsWarn { get; set; }
        public string Msg { get; set; } = string.Empty;
        public int Oid { get; set; }
        public int Type { get; set; }
        public bool isFromUsb { get; set; }
        public string msgtoken { get; set; } = string.Empty;
    }
}
