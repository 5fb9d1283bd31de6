/*
 * Carries a call-out message: a pid, a target tel, a followid and an integer callType.
 */
namespace BrariTia.Entity
{
    public class CallOutMsgInfo
    {
        public int pid { get; set; }

        public string tel { get; set; } = string.Empty;

        public int followid { get; set; }

        public int callType { get; set; }
    }
}
