/*
 * Carries only the pid of a SIP call connection.
 */
namespace BrariTia.Entity
{
    public class SIP_CallConn_Info
    {
        public int pid { get; set; }
    }
}
