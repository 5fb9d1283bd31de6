/*
 * A notice payload with texts, an icon, a message type, a progress percentage and flags. Its id
 * defaults to a fresh GUID string for each instance, while the other strings default to null.
 */
using System;

namespace BrariTia.Entity
{
    public class NoticeDTO
    {
        public string id { get; set; } = Guid.NewGuid().ToString();

        public int messageico { get; set; }

        public string title { get; set; }

        public string subtitle { get; set; }

        public string subtitlecorner { get; set; }

        public string returnurl { get; set; }

        public int calling { get; set; }

        public int msgtype { get; set; }

        public int percentage { get; set; }

        public bool alwaysOnPhone { get; set; }
    }
}
