/*
 * Carries the parameters of an xls import request: sheet number, owner user id, public sea, flow
 * and sale-stage ids, customer type, file name, field mapping, duplicate handling and the people
 * to assign. Most names match ImportCustomersInfo in camelCase, but cususerid here is a string
 * while CusUserID there is an int.
 */
using BrariTia.Base;
using BrariTia.ClientEnum;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrariTia.Entity.CusImport
{
    /// <summary>
    /// xls excel导入的参数
    /// </summary>
    public class ImportResonseInfo
    {
        public int sheetno { get; set; }
        /// <summary>
        /// cususerid
        /// </summary>
        public string cususerid { get; set; } = string.Empty;

        /// <summary>
        /// 公海ID
        /// </summary>
        public int publicSeaId { get; set; }

        public int isCusFlow { get; set; }

        public int cusFlowID { get; set; }

        public int userType { get; set; }

        /// <summary>
        /// 1=客户   2=学员
        /// </summary>
        public int custype { get; set; }

        public string importType { get; set; } = string.Empty;

        public string filename { get; set; } = string.Empty;

        public string relation { get; set; } = string.Empty;

        public int totalCount { get; set; }

        public int saleFlowID { get; set; }

        public int saleFlowStageID { get; set; }

        /// <summary>
        /// 导入列表是否是在新窗口打开
        /// </summary>
        public bool newwinform { get; set; }

        /// <summary>
        /// Each new instance computes its default by applying ConType.ToInt32 to
        /// CustomersSrcEnum.QyWeChartImport.
        /// </summary>
        public int customersSrc { get; set; } = ConType.ToInt32(CustomersSrcEnum.QyWeChartImport);

        /// <summary>
        /// 数据重复时 选择跳过还是覆盖
        /// </summary>
        [Description("数据重复时 选择时跳过还是覆盖")]
        public int repeatMode { get; set; } = 1;

        /// <summary>
        /// 如果是覆盖，那么就选择重复的字段
        /// </summary>
        [Description("如果是覆盖，那么就选择重复的字段")]
        public string repeatField { get; set; } = string.Empty;

        public string groupGuid { get; set; } = string.Empty;

        /// <summary>
        /// A public field that starts as an empty list; reflection over properties alone will not
        /// see it.
        /// </summary>
        public List<AssignPeopleInfo> CusUserList = new List<AssignPeopleInfo>();
    }
}
