namespace BrariTia.Model
{
    /// <summary>
    /// 主窗口的登录用户状态
    /// </summary>
    public class MainModel
    {
        /// <summary>
        /// 是否管理员（团队负责人）
        /// </summary>
        public bool Admin { get; set; }
    }
}
