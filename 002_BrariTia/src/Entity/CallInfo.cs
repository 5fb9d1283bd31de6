/*
 * Models the customer and linkman data tied to a phone number. CallInfo holds customer and linkman
 * ids and names, the number, a table id and text, and the list of CallTypeInfo dial options.
 * CallCenterInfo carries only that list and a flag. CallInfoNew adds the full customer profile,
 * where most times appear twice: once as a nullable DateTime and once as a matching _Text string.
 */
using System;
using System.Collections.Generic;

namespace BrariTia.Entity
{
    public class CallInfo
    {
        public bool IsFirst { get; set; } = false;
        public bool IsSecondMain { get; set; } = false;//该次要号码是次要号码	

        /// <summary>
        /// CusID, LinkManID and TableID are nullable but start at 0, so a new instance reads 0.
        /// They become null only when null is assigned, so code reading them must handle both
        /// cases.
        /// </summary>
        public int? CusID { get; set; } = 0;
        public string CusName { get; set; } = string.Empty;
        public int? LinkManID { get; set; } = 0;
        public string LinkManName { get; set; } = string.Empty;
        public string LinkManSecondName { get; set; } = string.Empty;
        public string TelNum { get; set; } = string.Empty;

        public int? TableID { get; set; } = 0;
        public string TableText { get; set; } = string.Empty;
        public string CusNameWithLinkMan { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty list, so a new instance can be iterated or appended to without a null
        /// check.
        /// </summary>
        public List<CallTypeInfo> CallTypeInfoList { get; set; } = new List<CallTypeInfo>();
    }

    public class CallCenterInfo
    {
        public bool IsElectricSale { get; set; }
        public List<CallTypeInfo> CallTypeInfoList { get; set; } = new List<CallTypeInfo>();
    }

    /// <summary>
    /// One dialing option with its display colors and SIM index. Its strings have no initializer
    /// and stay null until set, unlike those of CallInfo.
    /// </summary>
    public class CallTypeInfo
    {
        public int Type { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string BackgroundColor { get; set; }
        public string BorderColor { get; set; }
        public int SimIndex { get; set; }
    }

    /// <summary>
    /// The added strings and nullable values have no defaults and stay null until set. Each
    /// DateTime? and its _Text partner are independent properties: nothing here derives one from
    /// the other, so both must be filled.
    /// </summary>
    public class CallInfoNew:CallInfo
    {
        public string Email { get; set; }
        public string WorkPhone { get; set; }
        public string CusIntro { get; set; }
        public string sex_Text { get; set; }
        public string WorkName { get; set; }
        public string WorkAddress { get; set; }
        public string CityID_Text { get; set; }
        public string StateID_Text { get; set; }
        public string MaturityID_Text { get; set; }
        public string IndustryID_Text { get; set; }
        public string ClassID_Text { get; set; }
        public string LevelID_Text { get; set; }
        public string SourceID_Text { get; set; }
        public string CreateTime_Text { get; set; }
        public DateTime? CreateTime { get; set; }
        public string UserName { get; set; }
        public DateTime? LastFollowTime { get; set; }
        public string LastFollowTime_Text { get; set; }
        public string LastFollowContent { get; set; }
        public DateTime? FirstFollowTime { get; set; }
        public string FirstFollowTime_Text { get; set; }
        public string FirstFollowUserID { get; set; }
        public string FirstFollowUserShowName { get; set; }
        public DateTime? FirstDealTime { get; set; }
        public string FirstDealTime_Text { get; set; }
        /// <summary>
        /// OrderNo and Src are plain ints that default to 0, whereas the counts and amounts below
        /// are nullable and default to null.
        /// </summary>
        public int OrderNo { get; set; }
        public int Src { get; set; }
        public string Src_Text { get; set; }
        public DateTime? NextFollowTime { get; set; }
        public string NextFollowTime_Text { get; set; }
        public string CreateUserID_Text { get; set; }
        public DateTime? LastUpdateTime { get; set; }
        public string LastUpdateTime_Text { get; set; }
        public DateTime? GetTime { get; set; }
        public string GetTime_Text { get; set; }
        public DateTime? ShareTime { get; set; }
        public string ShareTime_Text { get; set; }
        public string OldUserID_Text { get; set; }
        public DateTime? ChangeUserTime { get; set; }
        public string ChangeUserTime_Text { get; set; }
        public string ChangeManUserID_Text { get; set; }
        public int? FollowCount { get; set; }
        public int? DealCount { get; set; }
        public DateTime? LastDealTime { get; set; }
        public string LastDealTime_Text { get; set; }
        public int? FirstDealDuration { get; set; }
        public DateTime? DealEndDate { get; set; }
        public string DealEndDate_Text { get; set; }
        public int? DealProductCount { get; set; }
        public int? DealAmount { get; set; }
        public string CreateShowUserName { get; set; }
        public int? LinkManCount { get; set; }
        public string LastFollowUserShowName { get; set; }

    }
}
