/*
 * Holds user, company, role and server identifiers together with display options such as menu
 * tips, the default page and simple-menu mode.
 */
namespace BrariTia.Entity
{
    public class EntityFromPCClient
    {
        /// <summary>
        /// The nullable ints start at 0, not null, so a fresh instance reads 0. userIdSec,
        /// companyIdSec and roleIdSec start empty and are kept apart from the numeric ids.
        /// </summary>
        public int? userId { get; set; } = 0;
        public string userIdSec { get; set; } = string.Empty;
        public int? serverId { get; set; } = 0;
        public int? isElectric { get; set; } = 0;
        public int? companyId { get; set; } = 0;
        public string companyIdSec { get; set; } = string.Empty;
        public string roleIdSec { get; set; } = string.Empty;
        public string mobile { get; set; } = string.Empty;
        public int? teamCreateManID { get; set; } = 0;//团队负责人ID，用于团队成员视角切换
        public int? showRepeat { get; set; } = 0;
        public bool isLocalDiskPay { get; set; } = false;//是否本地专线，充值不显示线上支付渠道

        /// <summary>
        /// 上下班状态
        /// </summary>
        public int userStateCode { get; set; } = 0;

        public int menuTips { get; set; } = 0;//客户端左侧菜单消息显示1点2数量0不显示
        public string defaultPage { get; set; } = string.Empty;//默认打开页面  影响主菜单、无权限页面转移，拨打差异化电话
        /// <summary>
        /// 极简菜单
        /// </summary>
        public bool isSimpleMenu { get; set; } = false;
    }

}
