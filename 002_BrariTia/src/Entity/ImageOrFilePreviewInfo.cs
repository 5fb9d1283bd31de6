/*
 * Describes a file or image for preview: its key, name, extension, MIME type, size, and server,
 * download and icon URLs. It also holds a local cache path and a flag for whether that local copy
 * exists.
 */
namespace BrariTia.Entity
{
    public class ImageOrFilePreviewInfo
    {
        public int ImageOrFileID { get; set; }
        public string FileKey { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string FileExt { get; set; } = string.Empty;
        public string MimeType { get; set; } = string.Empty;//从Blob读取的类型
        public int IsImg { get; set; }
        /// <summary>
        /// FileClass has no initializer and starts null, unlike the other strings.
        /// </summary>
        public string FileClass { get; set; }
        public string Remark { get; set; } = string.Empty;
        public long FileSize { get; set; } = 0;//文件大小字节数

        public string ServerUrl { get; set; } = string.Empty;
        public string DownLoadUrl { get; set; } = string.Empty;
        public string IcoUrl { get; set; } = string.Empty;
        public string ClientKey { get; set; } = string.Empty;

        public string ClientPath { get; set; } = string.Empty;//本地缓存路径
        public bool IsLocal { get; set; } = false;//标记本地文件是否存在，如不存在从服务器下载
    }
}
