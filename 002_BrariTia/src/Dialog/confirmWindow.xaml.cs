using System.Windows;

namespace BrariTia.Dialog
{
    /// <summary>
    /// ConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        /// <summary>
        /// 显示的提示信息
        /// </summary>
        private string msg = string.Empty;

        /// <summary>
        /// The message is only held here. It is copied into the TextBlock in Window_Loaded, after
        /// the template exists.
        /// </summary>
        public ConfirmWindow(string _msg)
        {
            this.InitializeComponent();
            msg = _msg;
        }

        /// <summary>
        /// 确认，DialogResult为true
        /// </summary>
        /// <param name="sender">ss</param>
        /// <param name="e">e</param>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, so the Close call only
            // matters otherwise. Setting it on a non-modal window throws.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// 取消，DialogResult为false
        /// </summary>
        /// <param name="sender">ss</param>
        /// <param name="e">e</param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// 窗口加载，显示提示信息
        /// </summary>
        /// <param name="sender">ss</param>
        /// <param name="e">e</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once on load. Changing msg afterwards does not update the text.
            Message.Text = msg;
        }
    }
}
