/*
 * Carries the settings for importing customer records: the owner user and group, the public sea,
 * flow and sale-stage ids, the auto-assign and global-change switches, duplicate handling and the
 * people to assign records to. AssignPeopleInfo describes one such person, with defaults for
 * ordering and counts. Both are plain settable data with no behaviour, and flags such as IsCusFlow
 * and IsAutoAssign are stored as int, not bool.
 */
using System.Collections.Generic;
using System.ComponentModel;
using BrariTia.ClientEnum;

namespace BrariTia.Entity.CusImport
{
    public class ImportCustomersInfo
    {
        /// <summary>
        /// 1=客户   2=学员
        /// </summary>
        public int CusType { get; set; }

        /// <summary>
        /// cususerid
        /// </summary>
        public int CusUserID { get; set; }

        /// <summary>
        /// cususername
        /// </summary>
        public string CusUserName { get; set; } = string.Empty;

        /// <summary>
        /// cusgroupid
        /// </summary>
        public int CusGroupID { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CusRealName { get; set; } = string.Empty;

        public string CreateIP { get; set; } = string.Empty;

        /// <summary>
        /// 公海ID
        /// </summary>
        public int PublicSeaID { get; set; }

        public int IsCusFlow { get; set; }

        public int CusFlowID { get; set; }

        public int UserType { get; set; }

        public int SaleFlowID { get; set; }

        public int SaleFlowStageID { get; set; }

        public int IsAutoAssign { get; set; }

        public int AutoAssignID { get; set; }

        /// <summary>
        /// 数据重复时 选择时跳过还是覆盖
        /// </summary>
        [Description("数据重复时 选择时跳过还是覆盖")]
        public int repeatMode { get; set; } = 1;
        /// <summary>
        /// 如果是覆盖，那么就选择重复的字段
        /// </summary>
        [Description("如果是覆盖，那么就选择重复的字段")]
        public string repeatField { get; set; } = string.Empty;

        public int IsGlobalChange { get; set; }

        public int GlobalChangeRuleID { get; set; }

        /// <summary>
        /// This is a public field, not a property, so reflection over properties alone will not see
        /// it. It starts as an empty list.
        /// </summary>
        public List<AssignPeopleInfo> CusUserList = new List<AssignPeopleInfo>();
    }

    public class AssignPeopleInfo
    {
        public int UserId { get; set; }

        public string UserName { get; set; } = string.Empty;

        public string IconUrl { get; set; } = string.Empty;

        /// <summary>
        /// A new entry starts with OrderNo 1000, Count 1 and TotalCount 0.
        /// </summary>
        public int OrderNo { get; set; } = 1000;

        public int Count { get; set; } = 1;

        public int TotalCount { get; set; } = 0;

        public List<int> IndexIdList { get; set; } = new List<int>();

        /// <summary>
        /// This value is stored separately from IndexIdList, and nothing here keeps it equal to
        /// IndexIdList.Count.
        /// </summary>
        public int IndexIdListCount { get; set; }
    }
}
