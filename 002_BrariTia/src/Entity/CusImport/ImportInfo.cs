/*
 * Holds the working state of one customer import. It keeps row-indexed JObject dictionaries for
 * the real and shown data, a string-to-int lookup, error and log file names, running and stop
 * flags, field mapping tables, the import settings, its log record and a HandleDataInfo bundle.
 * HandleDataInfo groups a string map, customer and link column lists built from DBTableInfo, and
 * per-field ListDvInfo entries that each hold a DataTable. Every collection property of ImportInfo
 * and HandleDataInfo starts non-null on construction.
 */
using BrariTia.Entity.CusImport;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;

namespace BrariTia.Entity.CusImport
{
    /// <summary>
    /// 客户导入实体类 
    /// </summary>
    public class ImportInfo
    {
        /// <summary>
        /// Creates the three dictionaries empty. Because they are keyed by value, calling Add with
        /// a key that is already present throws.
        /// </summary>
        public ImportInfo()
        {
            ImportList = new Dictionary<int, JObject>();

            ShowImportList = new Dictionary<int, JObject>();

            listItemDic = new Dictionary<string, int>();
        }

        /// <summary>
        /// 实际的数据对象
        /// </summary>
        public Dictionary<int, JObject> ImportList { get; set; }

        public Dictionary<int, JObject> ShowImportList { get; set; }

        public Dictionary<string, int> listItemDic { get; set; }

        public string ImportError { get; set; } = string.Empty;

        public string ImportLogFileName { get; set; } = string.Empty;

        /// <summary>
        /// Plain boolean flags, and both start false.
        /// </summary>
        public bool IsRunning { get; set; }

        public bool IsStop { get; set; }

        //临时存放字段对应的实体类
        public DataTable relationFieldDt { get; set; } = new DataTable();

        //临时存放字段对应的实体类2
        public List<ImportRelationInfo> relationFieldList { get; set; } = new List<ImportRelationInfo>();


        /// <summary>
        /// 导入到自定义分拣中的参数
        /// </summary>
        public ImportCustomersInfo importCustomersInfo { get; set; } = new ImportCustomersInfo();
        public ImportLogInfo model { get; set; } = new ImportLogInfo();

        public HandleDataInfo handleData { get; set; } = new HandleDataInfo();
    }

    public class HandleDataInfo
    {
        public Dictionary<string, string> dic { get; set; } = new Dictionary<string, string>();

        public List<DBTableInfo> cuslist { get; set; } = new List<DBTableInfo>();

        public List<DBTableInfo> linklist { get; set; } = new List<DBTableInfo>();

        public List<ListDvInfo> list { get; set; } = new List<ListDvInfo>();
    }

    public class ListDvInfo
    {
        public string fieldName { get; set; } = string.Empty;

        public int tableid { get; set; } = 0;

        /// <summary>
        /// This defaults to null, unlike the other members; isedit defaults to true and tableid to
        /// 0.
        /// </summary>
        public DataTable dt { get; set; }

        public bool isedit { get; set; } = true;
    }

    /// <summary>
    /// 数据表对象实体类
    /// </summary>
    public class DBTableInfo
    {
        /// <summary>
        /// 字段名称
        /// </summary>
        public string ColumnName { get; set; } = string.Empty;

        /// <summary>
        /// 字段类型
        /// </summary>
        public string ColumnType { get; set; } = string.Empty;

        public int MaxLength { get; set; }
    }
}
