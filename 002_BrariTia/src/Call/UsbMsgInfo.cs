/*
 * One queued USB message, given a new GUID key and creation time.
 */
using System;

namespace BrariTia.Call
{
    public class UsbMsgInfo
    {
        public string key { get; set; } = Guid.NewGuid().ToString();
        public string msg { get; set; } = string.Empty;
        public DateTime CreateTime { get; set; } = DateTime.Now;
    }
}
