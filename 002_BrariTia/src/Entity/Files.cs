/*
 * Describes one stored file and its upload record. It holds the name, type, linked id, local path
 * and creation time, then the upload status, upload time, remote path, message and target. Both
 * dates start at 1900-1-1, and the target starts as UploadTargetEnum.Cloud.
 */
using System;

namespace BrariTia.Entity
{
    public class Files
    {
        public int fileid { get; set; }
        public string fileName { get; set; } = string.Empty;

        public FileTypeEnum fileType { get; set; }

        /// <summary>
        /// 关联ID，如产品上传图片，则任务产品表的ID
        /// </summary>
        public int refid { get; set; }
        public string filePath { get; set; } = string.Empty;
        public DateTime createtime { get; set; } = Convert.ToDateTime("1900-1-1");
        #region   关联上传日志
        /// <summary>
        /// Starts at the zero value of FileStatus until an upload result is written.
        /// </summary>
        public BrariTia.ClientEnum.FileStatus uploadstatus { get; set; }

        public DateTime uploadtime { get; set; } = Convert.ToDateTime("1900-1-1");

        /// <summary>
        /// 已上传的路径URL
        /// </summary>
        public string uploadFilePath { get; set; } = string.Empty;

        /// <summary>
        /// 上传信息，如请求失败的原因
        /// </summary>
        public string uploadmsg { get; set; } = string.Empty;

        /// <summary>
        /// 上传目的地，默认阿里云
        /// </summary>
        public UploadTargetEnum uploadTarget { get; set; } = UploadTargetEnum.Cloud;
        #endregion

    }
}
