/*
 * Tracks one file transfer: an int upOrDown direction, the type, target, status, name and path,
 * sizes, counts, upload parameters, error text, creation time, md5, MIME type and URL.
 */
using System;

namespace BrariTia.Entity
{
    public class FilesInfo
    {
        public int id { get; set; }
        public int upOrDown { get; set; }
        public FileType fileType { get; set; }
        public UploadTargetEnum uploadTarget { get; set; }
        public BrariTia.ClientEnum.FileStatus fileStatus { get; set; }
        public string fileName { get; set; } = string.Empty;
        public string filePath { get; set; } = string.Empty;
        /// <summary>
        /// fileSize and exSize are long, so sizes past the int limit of about 2 GB still fit;
        /// totalCount and count stay int.
        /// </summary>
        public long fileSize { get; set; }
        public long exSize { get; set; }
        public int totalCount { get; set; }
        public int count { get; set; }
        public string uploadParam { get; set; } = string.Empty;
        public string errormsg { get; set; } = string.Empty;
        public DateTime createtime { get; set; } = Convert.ToDateTime("1900-1-1");

        public string md5 { get; set; } = string.Empty;
        public string mineType { get; set; } = string.Empty;
        public string url { get; set; } = string.Empty;
    }

}
