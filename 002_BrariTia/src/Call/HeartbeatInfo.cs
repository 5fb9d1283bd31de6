namespace BrariTia.Call
{
    /// <summary>
    /// Holds heartbeat content and whether a reply came back.
    /// </summary>
    public class HeartbeatInfo
    {
        public string content { get; set; } = string.Empty;
        public bool isreturn { get; set; } // 是否返回
    }
}
