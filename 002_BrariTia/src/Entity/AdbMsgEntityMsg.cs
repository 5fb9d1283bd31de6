/*
 * Carries pid, tel and callType as strings that start empty, never null.
 */
namespace BrariTia.Entity
{
    public class AdbMsgEntityMsg
    {
        public string pid { get; set; } = string.Empty;
        public string tel { get; set; } = string.Empty;
        public string callType { get; set; } = string.Empty;
    }   
}
