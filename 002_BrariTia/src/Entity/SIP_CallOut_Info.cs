/*
 * Carries a SIP call-out: followid, pid, a connected flag, the server ip, user name and password,
 * the mobile phone and a message. The strings default to empty.
 */
namespace BrariTia.Entity
{
    public class SIP_CallOut_Info
    {
        public int followid { get; set; }

        public int pid { get; set; }

        public bool isCallConn { get; set; }

        public string server_ip { get; set; } = string.Empty;

        public string server_username { get; set; } = string.Empty;

        public string server_pwd { get; set; } = string.Empty;

        public string mobilephone { get; set; } = string.Empty;

        public string calloutmsg { get; set; } = string.Empty;
    }
}
