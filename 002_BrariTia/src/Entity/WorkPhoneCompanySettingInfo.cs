/*
 * Holds one company setting, a partner id string that starts empty.
 */
namespace BrariTia.Entity
{
    /// <summary>
    /// 工作手机-公司信息
    /// </summary>
    public class WorkPhoneCompanySettingInfo
    {
        public string PartnerID { get; set; } = string.Empty;
    }
}
