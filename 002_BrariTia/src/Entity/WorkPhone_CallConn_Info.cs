/*
 * Carries only the pid of a work-phone call connection.
 */
namespace BrariTia.Entity
{
    public class WorkPhone_CallConn_Info
    {
        public int pid { get; set; }
    }
}
