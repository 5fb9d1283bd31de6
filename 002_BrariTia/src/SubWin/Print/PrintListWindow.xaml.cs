/*
 * Hosts the print list web page in a window that can be placed at the bottom right. The page gets
 * its own ScriptCallbackManager tied to this window's Name. Closing clears
 * ShowWindow.PrintListWindow, so the next open creates a new window.
 */
using System;
using System.Windows;
using BrariTia.Base;

namespace BrariTia.SubWin.Print
{
    /// <summary>
    /// 打印列表（页面经 GetPrintListData 取数据）
    /// </summary>
    public partial class PrintListWindow : Window
    {
        public PrintListWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 右下角
        /// </summary>
        public void SetPosition()
        {
            // Keeps a 5-unit margin from the work area. For example, a right edge of 1920 and a
            // width of 400 give Left 1515.
            this.Left = SystemParameters.WorkArea.Right - this.Width - 5;
            this.Top = SystemParameters.WorkArea.Bottom - this.Height - 5;
        }

        private async void PrintWebView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once; this keeps the view from being set up twice.
            if (PrintWebView.CoreWebView2 != null)
                return;
            await WebViewHelper.InitWebView(PrintWebView, "winformBrower", new ScriptCallbackManager(Name, "print_webview"));
            await PrintWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(Constant.INIT_JS);
            // userIdSec is appended to the query string without encoding.
            PrintWebView.CoreWebView2.Navigate(Constant.WebUrl + "/app/NewClient/PrintList.aspx?uids=" + ShowWindow.MainWindow.userIdSec);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ShowWindow.PrintListWindow = null;
            PrintWebView.Dispose();
        }
    }
}
