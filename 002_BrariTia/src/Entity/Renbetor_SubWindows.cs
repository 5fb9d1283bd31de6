using System;
using BrariTia.ClientEnum;

namespace BrariTia.Entity
{
    /// <summary>
    /// Has no members. In DialogParaInfo below, strings start empty, Height and Width start at
    /// zero, and ClientCallBack stays null until assigned.
    /// </summary>
    class DialogEntity
    {

    }

    /// <summary>
    /// 创建窗口时 要传递的参数实例
    /// </summary>
    public class DialogParaInfo
    {
        /// <summary>
        /// 窗口通讯 使用GUID避免窗口重复
        /// </summary>
        public string ID { get; set; } = string.Empty;
        /// <summary>
        /// 窗口名称【标题】
        /// </summary>
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// 窗口默认URL
        /// </summary>
        public string URL { get; set; } = string.Empty;
        /// <summary>
        /// 窗口高度
        /// </summary>
        public double Height { get; set; }
        /// <summary>
        /// 窗口宽度
        /// </summary>
        public double Width { get; set; }
        /// <summary>
        /// 是否显示侧边菜单
        /// </summary>
        public bool ShowToggleSideButton { get; set; }
        /// <summary>
        /// 是否显示关闭按钮
        /// </summary>
        public bool ShowCloseButton { get; set; }
        /// <summary>
        /// 是否显示放大按钮
        /// </summary>
        public bool ShowFullScreenButton { get; set; }
        /// <summary>
        /// 回调事件
        /// </summary>
        public Action<string, PubWindow> ClientCallBack { get; set; }
        /// <summary>
        /// 取消时触发方法
        /// </summary>
        public string cancelFunc { get; set; } = string.Empty;
        /// <summary>
        /// 窗口参数 【网页端初始参数】
        /// </summary>
        public string Parameter { get; set; } = string.Empty;
        /// <summary>
        /// onload初始化方法
        /// </summary>
        public string OnLoadJs { get; set; } = string.Empty;
        /// <summary>
        /// post提交
        /// </summary>
        public bool IsPost { get; set; }
        /// <summary>
        /// post提交key
        /// </summary>
        public string PostKey { get; set; } = string.Empty;
        /// <summary>
        /// post提交value
        /// </summary>
        public string PostValue { get; set; } = string.Empty;
        /// <summary>
        /// 是否显示创建快捷方式
        /// </summary>
        public bool IsShowCreateLink { get; set; }
        /// <summary>
        /// 快捷方式名称
        /// </summary>
        public string LinkName { get; set; } = string.Empty;
        /// <summary>
        /// 快捷方式Icon
        /// </summary>
        public string LinkIcon { get; set; } = string.Empty;
        /// <summary>
        /// 快捷方式默认参数
        /// </summary>
        public string LinkArguments { get; set; } = string.Empty;
        /// <summary>
        /// 是否外部链接
        /// </summary>
        public bool IsOutUrl { get; set; }
        /// <summary>
        /// Defaults to false, like every other flag in this type.
        /// </summary>
        public bool IsHideTitle { get; set; }
    }
}
