namespace BrariTia.Entity
{
    /// <summary>
    /// 设置项 实体类
    /// </summary>
    public class SettingInfo
    {
        /// <summary>
        /// 开机自动启动
        /// </summary>
        public bool AutoStart { get; set; }

        /// <summary>
        /// 剪切板监听 
        /// </summary>
        public bool ClipboardCallOpen { get; set; } = true;

        /// <summary>
        /// 是否监听剪切板里面的数字查询客户
        /// </summary>
        public bool ClipboardCallSearchOpen { get; set; } = true;

        /// <summary>
        /// 标签页样式 0 多标签页  1大侧边栏   2大顶部
        /// </summary>
        public int TabMode { get; set; }
    }
}
