using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace BrariTia
{
    /// <summary>
    /// 快速登录（Quick.dll）时的启动画面：同 CheckWindow 检查 WebView2 运行时，再打开主窗口
    /// </summary>
    public partial class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }

        private async void WebView2_Loaded(object sender, RoutedEventArgs e)
        {
            bool install = false;
            try
            {
                await this.WebView.EnsureCoreWebView2Async();
                install = !String.IsNullOrEmpty(WebView.CoreWebView2.Environment.BrowserVersionString);
            }
            catch (Exception)
            {
                install = false;
            }

            if (!install)
            {
                using (Process p = Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MicrosoftEdgeWebview2Setup.exe")))
                {
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                    {
                        return;
                    }
                }
            }
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            WebView.Dispose();
            this.Close();
        }
    }
}
