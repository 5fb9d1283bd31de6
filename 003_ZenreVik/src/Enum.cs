/*
 * Message type codes carried as msgtype strings over the gateway socket; of these, only
 * CheckUpdate is acted on when received.
 */
using System;

namespace ZenreVik
{
    public class Enum
    {
        public enum UpdateMessageType
        {
            CheckUpdate=9000,
            Notice_Downloading= 13099,
            Notice_DownloadProcess=13100,
            Notice_DownloadSucess = 13101,
            Notice_DownloadError = 13102,
            BTUpdateOver=13081
        }
    }
}
