/*
 * Checks on load whether the WebView2 runtime works by initializing this window's WebView and
 * reading its browser version. If that fails, it runs the bundled setup program from the app
 * folder and waits for it. The main window opens only when the runtime works or setup exits with
 * code 0, and then this window closes.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace BrariTia
{
    public partial class CheckWindow : Window
    {
        public CheckWindow()
        {
            InitializeComponent();
        }

        private async void WebView2_Loaded(object sender, RoutedEventArgs e)
        {
            // This stays false if initialization throws, so any failure leads to the installer.
            bool install = false;
            try
            {
                await this.WebView.EnsureCoreWebView2Async();
                if (!String.IsNullOrEmpty(WebView.CoreWebView2.Environment.BrowserVersionString))
                    install = true;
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
                    // On a nonzero exit code nothing opens and this window stays up.
                    if (p.ExitCode == 0)
                    {
                        OpenMainWindow();
                    }
                }
            }
            else
            {
                OpenMainWindow();
            }
        }

        private void OpenMainWindow()
        {
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            // This frees the WebView, which was only used for the check, before the window closes.
            WebView.Dispose();
            this.Close();
        }
    }
}
