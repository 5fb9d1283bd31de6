/*
 * Data shapes exchanged as JSON. UpdateInfo arrives inside CheckUpdate socket messages, and Manage
 * keeps one per AppName. CheckUpdateResponse is parsed from the update server's reply.
 */
using System;
using System.Collections.Generic;

namespace ZenreVik
{
    public class Entity
    {
    }
    public class UpdateInfo
    {
        public string AppName { get; set; } = string.Empty;
        public int Version { get; set; } = 0;
        public int Test { get; set; } = 0;
        public string MainPath { get; set; } = string.Empty;
        public string MessageID { get; set; } = string.Empty;
        public int IsLocal { get; set; } = 0;

        /// <summary>
        /// Names of the processes that Manage.Update closes and kills before copying files.
        /// </summary>
        public List<string> KillProcess { get; set; } = new List<string>();
    }
    public class CheckUpdateResponse
    {
        /// <summary>
        /// Manage downloads only when this equals 1.
        /// </summary>
        public int Update { get; set; }
        public string AppName { get; set; }
        public string Url { get; set; }
        public string MD5 { get; set; }
        public int Version { get; set; }
    }
}
