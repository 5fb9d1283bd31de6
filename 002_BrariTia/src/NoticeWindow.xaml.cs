/*
 * Shows a notice popup hosting a WebView2 control. On load, the popup slides up from just below
 * the bottom-right corner of the work area. It stays out of the taskbar and hides instead of
 * closing, so the same instance can be shown again. The web view is set up when the control loads
 * or on the first execJs call, whichever comes first, and is then navigated to a notice page under
 * Constant.WebUrl. execJs runs script in that page and ignores any exception.
 */
using BrariTia.Base;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace BrariTia {
    /// <summary>
    /// NoticeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoticeWindow : Window {

        
        public MainWindow mainWindow;
        public NoticeWindow(MainWindow _mainWindow) {
            mainWindow = _mainWindow;
            InitializeComponent();
            this.Loaded += NoticeWindow_Loaded;
            this.ShowInTaskbar=false;
        }

        private void NoticeWindow_Loaded(object sender, RoutedEventArgs e) {
            
            this.Title = "客户无忧";
            this.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/images/bitbug_favicon2.ico", UriKind.RelativeOrAbsolute));
            this.grid1.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F8F8F8"));

            // The window starts 5 units in from the right edge and 5 below the bottom, off screen.
            // The animation then raises Top over 0.5 seconds to Bottom minus Height, leaving it
            // flush with the bottom.
            this.Left=SystemParameters.WorkArea.Right - this.Width - 5;
            this.Top=SystemParameters.WorkArea.Bottom + 5;
            var settop = new DoubleAnimation() { Duration=TimeSpan.FromSeconds(0.5), To=SystemParameters.WorkArea.Bottom- this.Height };
            this.BeginAnimation(Window.TopProperty, settop);
        }

        void LoadPage() {
            string url =Constant.WebUrl + "/App/PCClientNoticeWindow.aspx";
            NoticeWebVew2.Source = new Uri(url);
        }

        public async void execJs(string jsFun) {
            try {
                // If a script call arrives before the control's Loaded handler has set up the web
                // view, it is set up and navigated here first.
                if(NoticeWebVew2.CoreWebView2==null) {
                    await WebViewHelper.InitWebView(this.NoticeWebVew2, "winformBrower", new ScriptCallbackManager(Name, "notice_webview"));
                    LoadPage();
                }
                await NoticeWebVew2.CoreWebView2.ExecuteScriptAsync(jsFun);
            } catch(Exception) {
            }
           
        }

        /// <summary>
        /// Whenever the popup loses focus, it is set Topmost so it stays above other windows.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e) {
            ((Window)sender).Topmost = true;
        }

        protected override void OnClosing(CancelEventArgs e) {
            // The close is cancelled and the window hidden, so the window and its loaded page stay
            // alive.
            e.Cancel = true;
            this.Hide();
        }

        private async void NoticeWebVew2_Loaded(object sender, RoutedEventArgs e) {
            // Setup is skipped if execJs has already set up the web view.
            if(NoticeWebVew2.CoreWebView2==null) {
                await WebViewHelper.InitWebView(this.NoticeWebVew2, "winformBrower", new ScriptCallbackManager(Name, "notice_webview"));
                LoadPage();
            }
        }
    }
}
