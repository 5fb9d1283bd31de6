namespace BrariTia.ClientEnum
{
    /// <summary>
    /// Numeric codes for the messages exchanged by the transfer channel. The values are set
    /// explicitly, so existing members must never be renumbered or reused.
    /// </summary>
    public class WebRtcMessageType
    {
        /// <summary>
        /// Values run from 1 to 24 with no gaps. New members take the next free number after 24.
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// 上传开始
            /// </summary>
            UploadStart = 1,
            /// <summary>
            /// 上传分片合并
            /// </summary>
            UploadMerge = 2,
            /// <summary>
            /// 上传结束
            /// </summary>
            UploadOver = 3,
            /// <summary>
            /// 下载
            /// </summary>
            DownLoad = 4,
            /// <summary>
            /// 下载开始
            /// </summary>
            DownLoadStart = 5,
            /// <summary>
            /// 下载分片合并
            /// </summary>
            DownLoadMerge = 6,
            /// <summary>
            /// 分片结束
            /// </summary>
            ChunkOver = 7,
            /// <summary>
            /// 获取文件下载Url
            /// </summary>
            GetFileUrl = 8,
            /// <summary>
            /// 发送文件下载Url
            /// </summary>
            SendFileUrl = 9,
            /// <summary>
            /// 获取磁盘信息
            /// </summary>
            GetDiskInfo = 10,
            /// <summary>
            /// 发送磁盘信息
            /// </summary>
            SendDiskInfo = 11,

            /// <summary>
            /// 获取客户端基本信息
            /// </summary>
            GetClientBaseInfo = 12,
            /// <summary>
            /// Codes 13 and up carry short trailing comments instead of summary blocks. Their
            /// numbers follow on from 12 without a gap.
            /// </summary>
            GetFileInfo = 13,
            GetLogDate = 14, // 获取日志文件时间
            GetLog = 15,
            GetFolderInfo = 16, // 获取文件夹内各级信息
            SaveClientBaseInfo = 17, // 保存客户端基本信息
            NoFound = 18, // 文件不存在
            Close = 19,

            SaveAutoDownLoad = 20, // 设置本机是否为自动下载
            DeleteFile = 21, // 删除文件
            GetDeleteDate = 22, // 获取删除文件时间
            GetDeleteFile = 23, // 获取删除文件
            DownLoadDeleteFile = 24 // 下载删除文件
        }
    }
}
