/*
 * Describes an office file being handled: preview info, company id, sender name, file paths, an
 * address and an edit history list.
 */
using System.Collections.Generic;

namespace BrariTia.Entity
{
    class OfficeEntity
    {
    }

    public class OfficeFileInfo
    {
        public ImageOrFilePreviewInfo fileinfo { get; set; }

        public int companyid { get; set; }

        public string fromusername { get; set; } = string.Empty;

        /// <summary>
        /// Unlike the other strings here, file, tempfile and xpsfile have no initializer, so they
        /// stay null until set.
        /// </summary>
        public string file { get; set; }
        public string ip { get; set; } = string.Empty;
        public string tempfile { get; set; }
        public string xpsfile { get; set; }
        public List<NetDiskEditHistoryInfo> history { get; set; } = new List<NetDiskEditHistoryInfo>();
    }

}
