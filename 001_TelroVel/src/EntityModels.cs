using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace TelroVel
{
    /// <summary>
    /// A general reply wrapper: a status flag, an error message and a loosely typed payload.
    /// </summary>
    public class ResponseUrlInfo
    {
        /// <summary>
        /// 当前状态 
        /// </summary>
        public bool st { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string errormsg { get; set; } = string.Empty;
        /// <summary>
        /// 实体
        /// </summary>
        public object data { get; set; } = new object();
    }

    /// <summary>
    /// The reply shape for creating a login QR code: the image data and the token used to poll its
    /// state.
    /// </summary>
    public class QrCreateInfo
    {
        public string imageData { get; set; } = string.Empty;

        public string token { get; set; } = string.Empty;
    }

    /// <summary>
    /// The reply shape for polling a QR code: whether it has timed out and whether it has been
    /// scanned.
    /// </summary>
    public class QrCheckInfo
    {
        public bool istimeout { get; set; }

        public bool isscan { get; set; }
    }

    /// <summary>
    /// The version choice offered after login, with a flag saying whether a version was already
    /// picked.
    /// </summary>
    public class VersionSelectInfo
    {
        // 是否选择过版本
        public int isChooseVersion { get; set; }

        public int noVersionValue { get; set; }

        public List<VersionInfo> versionList { get; set; } = new List<VersionInfo>();
    }

    public class VersionInfo
    {
        public int versionid { get; set; }

        public string title { get; set; } = string.Empty;

        public string remark { get; set; } = string.Empty;
    }

    /// <summary>
    /// IsSuccess uses the relation-state codes listed below, including -1 for a company that does
    /// not exist.
    /// </summary>
    public class JoinCheckInfo
    {
        //  0 待加入 1 已审核 2 审核不通过或者停用 9 被禁用 -1 不存在此公司（返回到主页）
        public int IsSuccess { get; set; }

        public string TipsText { get; set; } = string.Empty;
    }

    /// <summary>
    /// The reply when binding a user account. It carries the linked user and the account id it
    /// replaces.
    /// </summary>
    public class CheckBindUserAccountInfo
    {
        public int IsSuccess { get; set; }

        public string TipsText { get; set; } = string.Empty;

        public CenterUsersInfo userModel { get; set; } = new CenterUsersInfo();

        public int olduseraccountid { get; set; }
    }

    /// <summary>
    /// The minimum that locates a user: the user, the company and the server holding the data.
    /// </summary>
    public class CenterUsersInfo
    {
        public int UserID { get; set; }

        public int CompanyID { get; set; }

        public int ServerID { get; set; }
    }

    /// <summary>
    /// The full login reply. Every reference member starts non-null, so a reply that omits a
    /// section still leaves usable empty defaults.
    /// </summary>
    public class LoginReturnInfo
    {
        /// <summary>
        /// A long, while the user and company ids elsewhere are int.
        /// </summary>
        public long UserAccountID { get; set; }

        /// <summary>
        /// 0登录 1注册 2确认个人
        /// </summary>
        public int GotoType { get; set; }

        /// <summary>
        /// The two-letter members are kept exactly as the service names them, because JSON mapping
        /// matches the property name.
        /// </summary>
        public string us { get; set; } = string.Empty;

        public List<UserCompanyInfo> CompanyList { get; set; } = new List<UserCompanyInfo>();

        public UserLoginEntity teamdata { get; set; } = new UserLoginEntity();

        public string ms { get; set; } = string.Empty;

        public string mst { get; set; } = string.Empty;

        public string ErrorMsg { get; set; } = string.Empty;

        public string token { get; set; } = string.Empty;

        /// <summary>
        /// Used for personal accounts in place of teamdata.
        /// </summary>
        public UserLoginEntity_Person teamdata_person { get; set; } = new UserLoginEntity_Person();

        /// <summary>
        /// The service endpoints to use after login.
        /// </summary>
        public DomainInfo domain { get; set; } = new DomainInfo();
    }

    public class UserCompanyInfo
    {
        /// <summary>
        /// 用户帐户ID
        ///</summary>
        public long UserAccountID { get; set; }

        /// <summary>
        /// 公司ID
        ///</summary>
        public int CompanyID { get; set; }

        /// <summary>
        /// 用户ID
        ///</summary>
        public int UserID { get; set; }

        public bool IsNewLogin { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// 关系状态 0 待加入 1 已审核 2 审核不通过或者停用 9 被禁用 -1 不存在此公司（返回到主页）
        /// </summary>
        public int RelationState { get; set; }

        /// <summary>
        /// 账户状态(0)， Normal(1) Stop- (2) 签约中(3) 创建中(4) 免费(5) 购买版本(6) 推广账户_试用30天(7) 推广账户_转阿里(8) 购买申请已过期(9) 公司已被禁用(10) 创建主营店铺(11) 设置分权系统(12) 系统维护(13) 提交状态(14) 注册状态 注册(520250) 注销(520251) 未获取到数据(520253)        /// </summary>
        public int AccountStatus { get; set; }

        /// <summary>
        /// 最后登录时间
        ///</summary>
        public DateTime LastLoginTime { get; set; } = DateTime.Now;

        public int ServerID { get; set; }

        /// <summary>
        /// 用户所有公司列表
        /// </summary>
        public string cids { get; set; } = string.Empty;

        /// <summary>
        /// 用户所有用户列表
        /// </summary>
        public string uids { get; set; } = string.Empty;

        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; } = string.Empty;

        /// <summary>
        /// 公司logo路径
        /// </summary>
        public string LogoUrl { get; set; } = string.Empty;

        /// <summary>
        /// 显示信息
        /// </summary>
        public string ShowText { get; set; } = string.Empty;

        /// <summary>
        /// 消息
        /// </summary>
        public string Info { get; set; } = string.Empty;

        /// <summary>
        /// 是否可以修改
        /// </summary>
        public bool ShowEdit { get; set; }

        /// <summary>
        /// 是否可以退出公司
        /// </summary>
        public bool ShowLogOut { get; set; }

        /// <summary>
        /// 种类
        /// </summary>
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// 是否个人账户
        /// </summary>
        public bool IsPersonal { get; set; }

        /// <summary>
        /// 创建公司时间
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.Now;
    }

    public class DomainInfo
    {
        public string webapi_p { get; set; } = string.Empty;

        public string webapi_e { get; set; } = string.Empty;

        public string invoiceapi { get; set; } = string.Empty;

        public string shop { get; set; } = string.Empty;
    }

    /// <summary>
    /// The team-login profile. Many show members are ints used as switches rather than bools.
    /// </summary>
    public class UserLoginEntity
    {
        public int userid { get; set; }

        /// <summary>
        /// 部门ID
        ///</summary>
        public int teamid { get; set; }

        /// <summary>
        /// 公司ID
        ///</summary>
        public int companyid { get; set; }

        /// <summary>
        /// 分组ID
        ///</summary>
        public int groupid { get; set; }

        /// <summary>
        /// 允许电销
        ///</summary>
        public int iselectricsale { get; set; }

        /// <summary>
        /// 所属角色ID
        ///</summary>
        public int roleid { get; set; }

        /// <summary>
        /// 是否测试人员
        ///</summary>
        public int istest { get; set; }

        /// <summary>
        /// 移动端验证
        ///</summary>
        public int mobilephoneverified { get; set; }

        /// <summary>
        /// 创建团队的用户ID
        ///</summary>
        public int teamcreateuserid { get; set; }

        /// <summary>
        /// 用户类型
        ///</summary>
        public int usertype { get; set; }

        /// <summary>
        /// 版本ID
        ///</summary>
        public int versionid { get; set; }

        /// <summary>
        /// 商品信息
        ///</summary>
        public int showproduct { get; set; }

        /// <summary>
        /// 退单页面
        ///</summary>
        public int showbackfunds { get; set; }

        /// <summary>
        /// 客户信息
        ///</summary>
        public int showfollow { get; set; }

        /// <summary>
        /// 继续跟进
        ///</summary>
        public int shownextcusmenu { get; set; }

        /// <summary>
        /// 坐席信息:1 只允许查看自已的客户
        ///</summary>
        public int showcustomers { get; set; }

        /// <summary>
        /// 退单权限
        ///</summary>
        public int showbackfundsrole { get; set; }

        /// <summary>
        /// 成交记录
        ///</summary>
        public int showdeal { get; set; }

        /// <summary>
        /// 中奖老客户
        ///</summary>
        public int showodds { get; set; }

        /// <summary>
        /// 投诉菜单
        ///</summary>
        public int showcomplaints { get; set; }

        /// <summary>
        /// 用户绩效
        ///</summary>
        public int showfees { get; set; }

        public int showcare { get; set; }

        /// <summary>
        /// 显示数据统计
        ///</summary>
        public int showreport { get; set; }

        /// <summary>
        /// 会员到期时间
        ///</summary>
        public string vipenddate { get; set; } = string.Empty;

        /// <summary>
        /// 用户接口加密KEY
        ///</summary>
        public string userkey { get; set; } = string.Empty;

        /// <summary>
        /// 区域ID
        ///</summary>
        public string serverid { get; set; } = "18";

        /// <summary>
        /// vip ID
        ///</summary>
        public int vipversionid { get; set; }

        /// <summary>
        /// 用户头像 
        ///</summary>
        public string userface { get; set; } = string.Empty;

        /// <summary>
        /// 应用服务
        ///</summary>
        public object applist { get; set; }

        /// <summary>
        /// 展示呼叫流程
        ///</summary>
        public bool showcallpipeline { get; set; }

        /// <summary>
        /// 展示重复查询
        ///</summary>
        public bool showrepeatquery { get; set; }

        public bool IsUserMobilePhoneLogin { get; set; }

        public bool IsShowTrade { get; set; }

        /// <summary>
        /// TradeList and ModuleList have no initializer, so they are null when the reply omits
        /// them.
        /// </summary>
        public List<object> TradeList { get; set; }

        public List<object> ModuleList { get; set; }

        /// <summary>
        /// 即将到期提醒
        ///</summary>
        public string expiretips { get; set; } = string.Empty;

        /// <summary>
        /// 区域URL
        ///</summary>
        public string serverurl { get; set; } = string.Empty;

        /// <summary>
        /// 新加密 用户ID
        /// </summary>
        public string useridsec { get; set; } = string.Empty;

        /// <summary>
        /// 新加密 公司ID
        /// </summary>
        public string companyidsec { get; set; } = string.Empty;

        /// <summary>
        /// 新加密 服务器ID
        /// </summary>
        public string serveridsec { get; set; } = string.Empty;

        /// <summary>
        /// 新加密 分组ID
        /// </summary>
        public string groupidsec { get; set; } = string.Empty;

        /// <summary>
        /// 新加密 角色ID
        /// </summary>
        public string roleidsec { get; set; } = string.Empty;

        /// <summary>
        /// 公司名称
        ///</summary>
        public string CompanyName { get; set; } = "未知公司";

        /// <summary>
        /// 公司创建时间
        ///</summary>
        public DateTime CompanyCreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 暂时不明
        ///</summary>
        public string redirect { get; set; } = string.Empty;

        /// <summary>
        /// 暂时不明
        ///</summary>
        public string registfrom { get; set; } = string.Empty;

        /// <summary>
        /// 工作台卡片
        ///</summary>
        public List<object> WorkBenchCardList { get; set; } = new List<object>();

        /// <summary>
        /// Sip IP
        ///</summary>
        public string sip_ip { get; set; } = string.Empty;

        /// <summary>
        /// Sip 账户
        ///</summary>
        public string sip_username { get; set; } = string.Empty;

        /// <summary>
        /// Sip 密码
        ///</summary>
        public string sip_pwd { get; set; } = string.Empty;

        /// <summary>
        /// 命令中心 电话匹配规则
        /// </summary>
        public List<int> CallIndexTypeList { get; set; } = new List<int>();

        /// <summary>
        /// 命令中心开关  
        /// </summary>
        public int callPipie { get; set; }


        /// <summary>
        /// 所在分组
        ///</summary>
        public string groupname { get; set; } = string.Empty;

        /// <summary>
        /// 角色名称
        ///</summary>
        public string rolename { get; set; } = string.Empty;

        /// <summary>
        /// 用户名
        ///</summary>

        public string username { get; set; } = string.Empty;

        /// <summary>
        /// 用户姓名
        ///</summary>
        public string realname { get; set; } = string.Empty;

        /// <summary>
        /// 邮箱
        ///</summary>
        public string email { get; set; } = string.Empty;

        /// <summary>
        /// 手机号
        ///</summary>
        public string mobilephone { get; set; } = string.Empty;

        /// <summary>
        /// Token
        /// </summary>
        public string token { get; set; } = string.Empty;
    }

    /// <summary>
    /// The personal-account login profile. Unlike the team profile, its serverid here is an int.
    /// </summary>
    public class UserLoginEntity_Person
    {
        public int userid { get; set; }
        public int serverid { get; set; }
        public bool isbuyer { get; set; }
        public string token { get; set; } = string.Empty;

        public string mobilephone { get; set; } = string.Empty;
    }
}
