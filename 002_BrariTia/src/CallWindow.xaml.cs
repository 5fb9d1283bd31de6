/*
 * Code-behind for a draggable call window that hosts a WebView2 page, loaded from Constant.WebUrl
 * with the main window's userIdSec in the query. Script calls go through execJs and execJsResult,
 * which first initialize the WebView2 when it has no core yet and swallow any failure. The close
 * button only hides the window; the real Closed event disposes the WebView2 and clears
 * ShowWindow.CallWindow. Width is animated between 462 and 1420, and every size change clamps and
 * centers the window in the screen's work area, scaling pixels by DPI ratios read on load.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using winform = System.Windows.Forms;
using Microsoft.Web.WebView2.Wpf;
using BrariTia.Base;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Drawing;

namespace BrariTia
{
    /// <summary>
    /// CallWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CallWindow
    {
        /// <summary>
        /// Read when the page loads, to build the query string.
        /// </summary>
        public MainWindow mainWindow;
        public CallWindow(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/images/app-icon.ico", UriKind.RelativeOrAbsolute));
            this.InitializeComponent();
        }
        private async void CallWebView2_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            WebView2 obj = (sender as WebView2);
            // Initialization runs only when the control has no core yet, but the URL is assigned
            // on every Loaded event, so each one navigates again.
            if (obj.CoreWebView2 == null)
            {
                await WebViewHelper.InitWebView(this.CallWebView2, "winformBrower", new ScriptCallbackManager(this.Name, "call_webview"));
            }
            string url = Constant.WebUrl + "/app/CallWindow.aspx?uids="+ mainWindow.userIdSec;
            CallWebView2.Source =new Uri(url);
        }
        /// <summary>
        /// Async void, so callers cannot await completion, and any exception, including one from
        /// initialization, is discarded by the empty catch.
        /// </summary>
        public async void execJs(string jsFun)
        {
            try
            {
                if (CallWebView2.CoreWebView2 == null)
                {
                    await WebViewHelper.InitWebView(this.CallWebView2, "winformBrower", new ScriptCallbackManager(this.Name, "call_webview"));
                }
                await CallWebView2.CoreWebView2.ExecuteScriptAsync(jsFun);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Yields the script result as the JSON text ExecuteScriptAsync returns, or an empty string
        /// if initialization or the script throws.
        /// </summary>
        public async Task<string> execJsResult(string jsFun)
        {
            string res;
            try
            {
                if (CallWebView2.CoreWebView2 == null)
                {
                    await WebViewHelper.InitWebView(this.CallWebView2, "winformBrower", new ScriptCallbackManager(this.Name, "call_webview"));
                }
                res = await CallWebView2.CoreWebView2.ExecuteScriptAsync(jsFun);
            }
            catch (Exception)
            {
                res = string.Empty;
            }
            return res;
        }
        private void Label_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Drags only while the left button is down and the right one is up; DragMove needs the
            // left button pressed.
            if (e.LeftButton== System.Windows.Input.MouseButtonState.Pressed && e.RightButton== System.Windows.Input.MouseButtonState.Released)
            {
                this.DragMove();
            }
        }
        public void CloseWindow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hides instead of closing, so the WebView2 and its page stay alive for reuse.
            Visibility = System.Windows.Visibility.Hidden;
        }
        private void Call_Window_Closed(object sender, EventArgs e)
        {
            CallWebView2.Dispose();
            // Drops the static reference to this window once its WebView2 is disposed.
            ShowWindow.CallWindow = null;
        }
        public void ExpandCallWindow()
        {
            // Any width above 500 counts as already expanded, so repeated calls do nothing.
            if (Width > 500) return;
            // FillBehavior.Stop discards the animated value at the end, so the Completed handler
            // writes 1420 as the local value to keep the final width.
            DoubleAnimation showAnim = new DoubleAnimation
            {
                To = 1420,
                Duration = TimeSpan.FromSeconds(0.2),
                FillBehavior = FillBehavior.Stop
            };
            showAnim.Completed += (s, e1) =>
            {
                Width = 1420;
            };
            BeginAnimation(Window.WidthProperty, showAnim);

            // Shifts Left so the right edge stays within the work area; Width is read as it stands
            // when the animation begins, not at its target.
            Rectangle rectangle = winform.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
            if (Left+Width> rectangle.Width)
            {
                Left = rectangle.Width - Width;
            }
        }

        public void CollapseCallWindow()
        {
            // Any width of 462 or less counts as already collapsed.
            if (Width <= 462) return;
            DoubleAnimation showAnim = new DoubleAnimation
            {
                To = 462,
                Duration = TimeSpan.FromSeconds(0.2),
                FillBehavior = FillBehavior.Stop
            };
            // Same as expanding: the animated value is dropped at the end, so 462 is written as
            // the lasting width.
            showAnim.Completed += (s, e1) =>
            {
                Width = 462;
            };
            BeginAnimation(Window.WidthProperty, showAnim);

            Rectangle rectangle = winform.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
            if (Left + Width > rectangle.Width)
            {
                Left = rectangle.Width - Width;
            }
        }

        private void MinWindow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            execJs("MinCall()");
        }
        /// <summary>
        /// Device pixels per WPF unit, 1.0 until the window loads; at 150% display scaling both
        /// become 1.5.
        /// </summary>
        private double RatioX = 1.0;
        private double RatioY = 1.0;
        private void Call_Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Rectangle rectangle = winform.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                // M11 and M22 are the horizontal and vertical scale factors of the device
                // transform.
                RatioX = source.CompositionTarget.TransformToDevice.M11;
                RatioY = source.CompositionTarget.TransformToDevice.M22;
            }
        }

        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            Rectangle rectangle = winform.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
            // Example: a 1080-pixel-high work area at ratio 1.5 is 720 units; a window taller than
            // 670 is set to 670 and placed 25 units below the top, otherwise it is centered
            // vertically.
            if (rectangle.Height/RatioY-50 < Height)
            {
                Top = rectangle.Top / RatioY+25;
                Height = rectangle.Height / RatioY - 50;
            }
            else
            {
                this.Top = rectangle.Height / 2 / RatioY - this.Height / 2+rectangle.Top/RatioY;
            }

            // Same rule horizontally; the return skips centering because Left is already set.
            // Setting Width raises this handler again, which then centers to the same position.
            if (rectangle.Width / RatioX - 50 < this.Width)
            {
                Left = rectangle.Left / RatioX + 25;
                Width = rectangle.Width / RatioX - 50;
                return;
            }
            this.Left = rectangle.Width / 2 / RatioX - this.Width / 2+rectangle.Left/RatioX;
        }
    }
}
