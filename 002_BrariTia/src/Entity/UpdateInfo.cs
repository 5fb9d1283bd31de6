/*
 * Describes an update: the app name, an int version, test and local flags, the main path, process
 * names and a message id. KillProcess starts null.
 */
using System.Collections.Generic;

namespace BrariTia.Entity
{
    public class UpdateInfo
    {
        public string AppName { get; set; } = string.Empty;

        public int Version { get; set; }

        public int Test { get; set; }

        public string MainPath { get; set; } = string.Empty;

        public List<string> KillProcess { get; set; }

        public int IsLocal { get; set; }

        public string MessageID { get; set; } = string.Empty;
    }
}
