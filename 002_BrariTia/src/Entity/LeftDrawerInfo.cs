namespace BrariTia.Entity
{
    /// <summary>
    /// All strings default to empty. IsBlack has no initializer, so it starts false and a drawer
    /// entry is not treated as a black top menu unless set.
    /// </summary>
    public class LeftDrawerInfo
    {
        /// <summary>
        /// 菜单名称
        /// </summary>
        public string MenuName { get; set; } = string.Empty;

        /// <summary>
        /// 菜单编码
        /// </summary>
        public string MenuCode { get; set; } = string.Empty;

        /// <summary>
        /// 菜单图标文本
        /// </summary>
        public string IconCode { get; set; } = string.Empty;

        /// <summary>
        /// 菜单图标样式
        /// </summary>
        public string IconClass { get; set; } = string.Empty;

        /// <summary>
        /// 是否是黑色顶部菜单（卡片样式的顶部）
        /// </summary>
        public bool IsBlack { get; set; }
    }
}
