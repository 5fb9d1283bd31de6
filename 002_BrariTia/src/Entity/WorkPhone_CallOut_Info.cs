/*
 * Work-phone call-out data: pid, followid, a connected flag, the mobile phone and message text,
 * with strings empty by default.
 */
namespace BrariTia.Entity
{
    public class WorkPhone_CallOut_Info
    {
        public int pid { get; set; }

        public int followid { get; set; }

        public bool isCallConn { get; set; }

        public string mobilephone { get; set; } = string.Empty;

        public string calloutmsg { get; set; } = string.Empty;
    }
}
