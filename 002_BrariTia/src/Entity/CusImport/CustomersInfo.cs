using BrariTia.Base;

namespace BrariTia.Entity.CusImport
{
    /// <summary>
    /// 导入客户/学生 时
    /// </summary>
    public class CustomersInfo
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public int CusID { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CusName { get; set; } = string.Empty;
    }
}
