/*
 * Shows a small floating call card that mirrors one call's state and forwards the user's answer,
 * hang-up and restore actions to the script running in the call window. The constructor stores the
 * call data, the Loaded handler renders it, and SetCallType and SetCallTimeText later refresh the
 * card only for a call whose PID matches. Answering or restoring opens the call window, runs a
 * script function there, then closes this card and clears the shared ShowWindow.MinCall reference.
 */
using BrariTia.Base;
using BrariTia.Entity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrariTia.Dialog
{
    /// <summary>
    /// MinCall.xaml 的交互逻辑
    /// </summary>
    public partial class MinCall : Border
    {
        /// <summary>
        /// 游离通话框 
        /// </summary>
        public MinCall(CallCardInfo _callCardInfo)
        {
            // Stored before InitializeComponent so the data is in place when Loaded calls SetShow.
            callCardInfo = _callCardInfo;
            InitializeComponent();
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so this default is always
        /// replaced by the constructor argument.
        /// </summary>
        public CallCardInfo callCardInfo = new CallCardInfo();
        #region 弹出框
        /// <summary>
        /// 关闭窗口 用于关闭自己
        /// </summary>
        private ICommand CloseCommand = HandyControl.Interactivity.ControlCommands.CloseWindow;
        #endregion
        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
            SetShow();
        }

        /// <summary>
        /// 底部栏(外显弹窗)接收来电
        /// </summary>
        private void AnswerThePhone_Click(object sender, RoutedEventArgs e)
        {
            ShowWindow.MainWindow.scriptCallbackManager.OpenCallWindow();
            ShowWindow.CallWindow.execJs($@"AnswerThePhone();");
            // Passing nulls is fine here because the close handler ignores both arguments.
            CloseMinCall_Click(null, null);
        }

        /// <summary>
        /// 底部栏(外显弹窗)挂断
        /// </summary>
        private void HangUpThePhone_Click(object sender, RoutedEventArgs e)
        {
            ShowWindow.CallWindow.execJs($@"HangUpThePhone();");
        }

        /// <summary>
        /// 底部栏(外显弹窗)还原通话框
        /// </summary>
        private void RestoreCall_Click(object sender, RoutedEventArgs e)
        {
            ShowWindow.MainWindow.scriptCallbackManager.OpenCallWindow();
            ShowWindow.CallWindow.execJs($@"OpenCallDetail();");
            CloseMinCall_Click(null, null);
        }

        public void SetShow()
        {
            // Chooses the icon glyph by call direction, incoming or outgoing.
            TypeIcon.Text = callCardInfo.IsComingCall ? ((char)0xE703).ToString() : ((char)0xE677).ToString();
            CallInOrOut.Text = callCardInfo.IsComingCall ? "来电" : "呼出";
            // IndexType 7 takes the name from RelationModel, and any other value takes it from
            // FollowModel.
            NameText.Text = callCardInfo.IndexType == 7 ? callCardInfo.RelationModel.SupplierName : callCardInfo.FollowModel.CusName;
            if (string.IsNullOrEmpty(NameText.Text))
            {
                // An empty name with a positive CusTelListCount asks the user to pick among
                // several sources. Otherwise the card shows an unknown-customer label.
                if (callCardInfo.CusTelListCount > 0)
                {
                    NameText.Text = "找到多个来源，请点击选择！";
                }
                else
                {
                    NameText.Text = "未知客户";
                }

            }
            Tel.Text = callCardInfo.Tel;

            // Both buttons start hidden on every render, so a state change that no longer meets a
            // condition below hides that button again.
            AnswerThePhone.Visibility = Visibility.Hidden;
            HangUpThePhone.Visibility = Visibility.Hidden;
            switch (callCardInfo.CallType)
            {
                case 1:
                    CallTypeText.Text = "正在拨号...";
                    break;
                case 2:
                    CallTypeText.Text = "通话中";
                    break;
                case 3:
                    CallTypeText.Text = "尝试挂断...";
                    break;
                case 4:
                    CallTypeText.Text = "已挂断";
                    break;
                case 5:
                    CallTypeText.Text = "尝试接听...";
                    break;
                // Codes outside 1 to 5, such as 0 and -1, leave the status text empty.
                default:
                    CallTypeText.Text = "";
                    break;
            }
            if (callCardInfo.CallType == 0
                && callCardInfo.CallType != -1
                )
            {
                // Only CallType 0 shows the answer button.
                AnswerThePhone.Visibility = Visibility.Visible;
            }
            if (callCardInfo.CallType != 4
                && callCardInfo.CallType != -1
                )
            {
                // For CallType 0 the hang-up button reads as a reject; for 1, 2, 3 and 5 it reads
                // as hang-up.
                HangUpThePhone.Content = callCardInfo.CallType == 0 ? "拒绝" : "挂断";
                HangUpThePhone.Visibility = Visibility.Visible;
            }
        }
        public void SetCallType(int pid, int callType)
        {
            // A PID matching either model counts as this card's call. Any other PID is ignored.
            if (callCardInfo.FollowModel.PID == pid || callCardInfo.RelationModel.PID == pid)
            {
                callCardInfo.CallType = callType;
                SetShow();
            }
        }

        public void SetCallTimeText(int pid, string callTimeText)
        {
            if (callCardInfo.FollowModel.PID == pid || callCardInfo.RelationModel.PID == pid)
            {
                // The timer text replaces the status only during CallType 2, and the next SetShow
                // restores the status label.
                if (callCardInfo.CallType == 2)
                {
                    CallTypeText.Text = callTimeText ?? "";
                }
            }
        }

        private void CloseMinCall_Click(object sender, RoutedEventArgs e)
        {
            // The shared reference is cleared before the close command runs.
            ShowWindow.MinCall = null;
            this.CloseCommand.Execute(this.CloseMinCall.CommandParameter);
        }

        private void WrapPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            RestoreCall_Click(null, null);
        }
    }
}
