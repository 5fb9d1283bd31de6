namespace BrariTia.ClientEnum
{
    /// <summary>
    /// 对话框回调错误代码
    /// </summary>
    public enum CallBack
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 快速录入设置刷新
        /// </summary>
        FastAddSettingCallBackRefresh = 1,
        /// <summary>
        /// 未读消息设置刷新
        /// </summary>
        NoReadMsgSettingCallBackRefresh = 2,
        /// <summary>
        /// 模板编辑
        /// </summary>
        ContractTemplateEdit = 3,
        /// <summary>
        /// 文档编辑-查看范围指定[目标]
        /// </summary>
        FileEditSelectViewRangeTarget=4,
        /// <summary>
        /// 文档编辑-可修改范围指定[目标]
        /// </summary>
        FileEditSelectEditRangeTarget=5,
        /// <summary>
        /// 在线支付
        /// </summary>
        OnlinePay = 6,
        /// <summary>
        /// 通用
        /// </summary>
        Common = 7,
        /// <summary>
        /// 售后工单-查看范围指定
        /// </summary>
        AfterServicePaperTemplateEditSelectViewRangeTarget = 8,
        /// <summary>
        /// 售后工单-可修改范围指定[目标]
        /// </summary>
        AfterServicePaperTemplateEditSelectEditRangeTarget = 9,
    }
}
