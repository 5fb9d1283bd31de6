/*
 * Settings for one document location: online and setup flags, folder and view numbers, string
 * identifiers and a list of path segments. Clone gives a copy whose path list can change without
 * touching the original's.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrariTia.Entity
{
    public class DocPathInfo : System.ICloneable
    {
        /// <summary>
        /// 在线状态
        /// </summary>
        public bool connect { get; set; }
        /// <summary>
        /// 是否已经完成设置
        /// </summary>
        public bool isset { get; set; }
        /// <summary>
        /// folder id
        /// </summary>
        public int folderID { get; set; }
        /// <summary>
        /// 视图类型
        /// </summary>
        public int viewType { get; set; }

        /// <summary>
        /// MemberwiseClone copies every property value, and only docPath is then replaced by a new
        /// list holding the same strings; sharing the strings is enough because they cannot change.
        /// A null docPath makes Select throw ArgumentNullException.
        /// </summary>
        public object Clone()
        {
            DocPathInfo wordDoc = (DocPathInfo)MemberwiseClone();
            wordDoc.docPath = docPath.Select(x => x).ToList();
            return wordDoc;
        }

        public string type { get; set; } = string.Empty;

        public string name { get; set; } = string.Empty;

        public string key { get; set; } = string.Empty;

        public string ip { get; set; } = string.Empty;

        public string info { get; set; } = string.Empty;

        public string nodePath { get; set; } = string.Empty;
        /// <summary>
        /// 为选文件夹使用 预留 之后将会动态变化 例如：“0024\2024\01”
        /// </summary>
        public List<string> docPath { get; set; } = new List<string>();
    }
}
