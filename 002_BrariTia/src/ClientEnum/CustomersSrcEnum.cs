/*
 * Lists where a customer record came from, and gives each value a Description attribute that
 * System.ComponentModel readers can turn into a display label.
 */
using System.ComponentModel;

namespace BrariTia.ClientEnum
{
    /// <summary>
    /// 客户来源枚举
    /// </summary>
    public enum CustomersSrcEnum
    {
        [Description("电脑网页录入")]
        WebPage = 0,
        [Description("Excel导入")]
        ExcelImport = 1,
        [Description("外部表单手动转入")]
        WebForm = 2,
        [Description("外部表单自动转入")]
        WebFormAuto = 3,
        [Description("开放API录入")]
        OpenAPI = 4,
        [Description("线索转客户")]
        LeadConvert = 5,
        [Description("电脑客户端录入")]
        ClientPage = 6,
        [Description("客户报备转客户")]
        CustomerReportConvert=7,
        [Description("企业微信导入")]
        QyWeChartImport=8,

        /// <summary>
        /// Mobile and later sources start a second block at 200, so the values 9 to 199 are left
        /// unused between the two ranges.
        /// </summary>
        [Description("苹果手机录入")]
        IphoneAdd = 200,
        [Description("安卓手机录入")]
        AndroidAdd = 201,
        [Description("手机通讯录导入")]
        MobileImport = 202,
        [Description("商城自助下单")]
        ShoppingMallOnlineOrder = 203,
        [Description("活动转客户")]
        Activity = 204,
        [Description("电子名片转客户")]
        ECard = 205,
        [Description("外部工单转客户")]
        OuterFeedback = 206,
        [Description("名片表单转客户")]
        ECardForm = 207,

        /// <summary>
        /// Per their descriptions, these two sources cover customers created while an order is
        /// imported or entered through the API, not by direct customer entry.
        /// </summary>
        [Description("导入订单新增客户")]
        ImportDealAdd = 208,
        [Description("开放API录入订单新增客户")]
        OpenAPIDealAdd = 209,
    }
}
