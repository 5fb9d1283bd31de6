/*
 * Hosts a chat web page in a WebView2 control and lets the window dock against the top or right
 * edge of its screen. When the window loses focus while flush with one of those edges, it slides
 * almost out of view. Mouse entry or activation slides it back. The `hide` and `StateChange` flags
 * tell the location handler to stop clamping while these slides or window-state changes move the
 * window. The close button only hides the window, so the page and its chat state stay alive until
 * the window is actually closed.
 */
using HandyControl.Data;
using BrariTia.Base;
using BrariTia.Entity;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace BrariTia
{
    /// <summary>
    /// ImWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImWindow : Window
    {
        public MainWindow mainWindow;
        /// <summary>
        /// ChatFlag, ChatName and AddDiscuss are read only when the WebView loads, so they must be
        /// set before the window's WebView2 raises Loaded.
        /// </summary>
        public string ChatFlag = string.Empty;
        public string ChatName = string.Empty;
        public bool AddDiscuss;
        public ImWindow(MainWindow _mainWindow)
        {
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/images/im-icon.ico", UriKind.RelativeOrAbsolute));
            mainWindow = _mainWindow;
            InitializeComponent();
            // The window handle exists only from SourceInitialized on, so the taskbar application
            // id is set here; it gives this window its own taskbar group under the "ImWindow" id.
            this.SourceInitialized += (s, e) =>
            {
                Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance
    .SetApplicationIdForSpecificWindow(new WindowInteropHelper(this).Handle, "ImWindow");
            };
        }

        private async void ImWebView2_Loaded(object sender, RoutedEventArgs e)
        {
            if (ImWebView2.CoreWebView2 == null)
            {
                await WebViewHelper.InitWebView(ImWebView2, "winformBrower", new ScriptCallbackManager(this.Name, "im_webview"));
            }
            // The page always gets the user's uids; with AddDiscuss it also gets chatflag
            // unencoded and chatname URL-encoded, so a ChatName of "a b" is sent as "a+b".
            string uri = Constant.WebUrl + "/app/ImWindow.aspx?uids=" + mainWindow.userIdSec;
            if (AddDiscuss)
            {
                uri = uri + "&addDiscuss=true&chatflag=" + ChatFlag + "&chatname=" + HttpUtility.UrlEncode(ChatName);
            }
            ImWebView2.Source = new Uri(uri);
        }

        /// <summary>
        /// Runs script without waiting for a result, initializing the WebView first if needed; any
        /// failure is swallowed, so callers get no sign that the script did not run.
        /// </summary>
        public async void execJs(string jsFun)
        {
            try
            {
                if (ImWebView2.CoreWebView2 == null)
                {
                    await WebViewHelper.InitWebView(ImWebView2, "winformBrower", new ScriptCallbackManager(this.Name, "im_webview"));
                }
                await ImWebView2.CoreWebView2.ExecuteScriptAsync(jsFun);
            }
            catch
            {

            }
        }

        public async System.Threading.Tasks.Task<string> execJsResult(string jsFun)
        {
            string json;
            try
            {
                if (ImWebView2.CoreWebView2 == null)
                {
                    await WebViewHelper.InitWebView(ImWebView2, "winformBrower", new ScriptCallbackManager(this.Name, "im_webview"));
                }
                // ExecuteScriptAsync returns the script's result as JSON text. An empty string is
                // returned only when initialization or execution threw.
                json = await ImWebView2.CoreWebView2.ExecuteScriptAsync(jsFun);
            }
            catch
            {
                json = string.Empty;
            }
            return json;
        }

        /// <summary>
        /// Pushes the window back so its right side does not pass the right edge of its screen's
        /// working area. With an area from 0 to 1920 and a 902-wide window, Left is capped at 1018.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            // Skipped while docked away or during a min/max/restore, since the dock slide places
            // the window past the right edge on purpose and would otherwise be pulled straight
            // back.
            if (!hide && !StateChange)
            {
                var rect = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
                if (Left + Width > rect.Right)
                {
                    Left = rect.Right - Width;
                }
            }
        }

        private void Im_Window_Closed(object sender, EventArgs e)
        {
            ImWebView2.Dispose();
            // Drops ShowWindow.ImWindow so it no longer refers to this closed window.
            ShowWindow.ImWindow = null;
        }

        private bool hide = false;
        private bool StateChange = false;
        public void HideChatWindow()
        {
            // Narrows the window to 300 and fades the close glyph to a light grey; ShowChatWindow
            // restores the full 902 width and a darker grey.
            this.Width = 300;
            CloseWindow.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f4f4f4"));
        }
        public void ShowChatWindow()
        {
            this.Width = 902;
            CloseWindow.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
        }


        private void Im_Window_Deactivated(object sender, EventArgs e)
        {
            var rect = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
            // Docking applies only when the window is exactly flush with the top of the working
            // area, or, in the next branch, when Left equals the area width minus the window
            // width.
            if (Top == rect.Y)
            {
                hide = true;
                // A zero caption height removes the WindowChrome drag area while only the thin
                // strip is showing.
                windowChrome.CaptionHeight = 0;
                var anim = new System.Windows.Media.Animation.DoubleAnimation
                {
                    To = rect.Top - Height + 10,
                    Duration = TimeSpan.FromSeconds(0.2),
                    FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop
                };
                anim.Completed += (s, e1) =>
                {
                    // FillBehavior.Stop releases the animated value when the animation ends, so
                    // the final position is set here to keep it; the WebView is then hidden.
                    Top = rect.Top - Height + 10;
                    ImWebView2.Visibility = Visibility.Hidden;
                };
                this.BeginAnimation(TopProperty, anim);
            }
            else if (Left == rect.Width - Width)
            {
                hide = true;
                windowChrome.CaptionHeight = 0;
                var anim = new System.Windows.Media.Animation.DoubleAnimation
                {
                    To = rect.Width - 10,
                    Duration = TimeSpan.FromSeconds(0.2),
                    FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop
                };
                anim.Completed += (s, e1) =>
                {
                    Left = rect.Width - 10;
                    ImWebView2.Visibility = Visibility.Hidden;
                };
                this.BeginAnimation(LeftProperty, anim);
            }
        }

        private void Border_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ShowFromAside(true);
        }

        /// <summary>
        /// Reverses the dock slide for whichever edge the window is tucked behind. `active` is
        /// false when called from Activated, because the window is already active there.
        /// </summary>
        private void ShowFromAside(bool active)
        {
            var rect = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
            if (Top < rect.Y)
            {
                ImWebView2.Visibility = Visibility.Visible;
                var anim = new System.Windows.Media.Animation.DoubleAnimation
                {
                    To = rect.Top,
                    Duration = TimeSpan.FromSeconds(0.2),
                    FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop
                };
                anim.Completed += (s, e1) =>
                {
                    Top = rect.Top;
                    windowChrome.CaptionHeight = 50;
                    if (active)
                        this.Activate();
                    hide = false;
                };
                this.BeginAnimation(TopProperty, anim);
            }
            else if (Left > rect.Width - Width)
            {
                // A window wider than the working area is left where it is.
                if (this.Width > rect.Width)
                {
                    return;
                }
                ImWebView2.Visibility = Visibility.Visible;
                var anim = new System.Windows.Media.Animation.DoubleAnimation
                {
                    To = rect.Width - Width,
                    Duration = TimeSpan.FromSeconds(0.2),
                    FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop
                };
                anim.Completed += (s, e1) =>
                {
                    Left = rect.Width - Width;
                    // The caption height of 50 restores the drag area. `hide` is cleared only
                    // after the slide ends, so location clamping stays off during the animation.
                    windowChrome.CaptionHeight = 50;
                    if (active)
                        this.Activate();
                    hide = false;
                };
                this.BeginAnimation(LeftProperty, anim);
            }
        }

        public void CloseWindow_Click(object sender, RoutedEventArgs e)
        {
            // Clears the page's current chat, then hides rather than closes, so the WebView and
            // its page are kept.
            execJs($"topParentVue.$refs.imObj.clearCurChatInfo()");
            this.Hide();
        }
        public void ShowImWindow()
        {
            // Restores a minimized window first, since Activate and Show alone leave it minimized.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            this.Activate();
            this.Show();
        }

        private void Im_Window_Activated(object sender, EventArgs e)
        {
            ShowFromAside(false);
        }

        private void MinWindow_Click(object sender, RoutedEventArgs e)
        {
            // Each state button sets StateChange before changing WindowState;
            // Im_Window_StateChanged clears it once the change has happened.
            StateChange = true;
            WindowState = WindowState.Minimized;
        }

        private void RestoreWindow_Click(object sender, RoutedEventArgs e)
        {
            StateChange = true;
            WindowState = WindowState.Normal;

        }
        private void MaxWindow_Click(object sender, RoutedEventArgs e)
        {
            StateChange = true;
            WindowState = WindowState.Maximized;

        }
        private void Im_Window_StateChanged(object sender, EventArgs e)
        {
            // Swaps the maximize and restore buttons; a minimized state leaves them as they were.
            if (this.WindowState == WindowState.Maximized)
            {
                MaxWindow.Visibility = Visibility.Hidden;
                RestoreWindow.Visibility = Visibility.Visible;
            }
            else if (WindowState == WindowState.Normal)
            {
                MaxWindow.Visibility = Visibility.Visible;
                RestoreWindow.Visibility = Visibility.Hidden;
            }

            StateChange = false;
        }

        private void CreateLink_Click(object sender, RoutedEventArgs e)
        {
            // Asks ScriptCallbackManager to create a link named "消息" with the im-desk icon and the
            // "im" argument.
            ScriptCallbackManager.CreateLink(new LinkParaInfo
            {
                LinkName = "消息",
                LinkIcon = "im-desk.ico",
                LinkArguments = "im"
            });
        }
    }
}
