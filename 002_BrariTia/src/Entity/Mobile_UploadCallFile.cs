/*
 * Pairs a pid with a fileid, both plain ints.
 */
namespace BrariTia.Entity
{
    public class Mobile_UploadCallFile
    {
        public int pid { get; set; }
        public int fileid { get; set; }
    }
}
