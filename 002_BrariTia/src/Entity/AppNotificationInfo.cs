/*
 * Plain data holder for one app notification, with a numeric duration and message id plus string
 * fields for message, type, message type, content and chat flag; every string starts empty rather
 * than null.
 */
namespace BrariTia.Entity
{
    public class AppNotificationInfo
    {
        /// <summary> 
        /// 消息未读数量
        /// </summary>
        public int duration { get; set; }
        public string message { get; set; } = string.Empty;
        /// <summary>
        /// 各个方法的处理区分
        /// </summary>
        public string type { get; set; } = string.Empty;
        /// <summary>
        /// 消息类的\APP通知\客户提醒\客户标记星\聊天标记
        /// </summary>
        public string msgtype { get; set; } = string.Empty;
        public string content { get; set; } = string.Empty;
        public long msgid { get; set; }
        public string chatflag { get; set; } = string.Empty;
    }
}
