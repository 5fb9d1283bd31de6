/*
 * Sets up WebView2 controls. An instance tied to the main window hooks a control's core creation
 * so that each download opens the default download dialog on MainWebView and reports percentage
 * progress to MainManage.AddDownLoad, while the dialog is closed each time its open state changes.
 * The static InitWebView ensures a core exists and, once per control, registers a host object for
 * page script and trims the context menu to copy items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrariTia.Base;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrariTia
{
    public class WebViewHelper
    {
        private MainWindow _windowObj;
        public WebViewHelper(MainWindow windowObj)
        {
            this._windowObj = windowObj;
        }

        public void Init(WebView2 webView)
        {
            // Must be called before the core is created; otherwise the completion event has
            // already fired and no download handlers get attached.
            webView.CoreWebView2InitializationCompleted+= Webview_CoreWebView2InitializationCompleted;
        }

        private void Webview_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            WebView2 wv = (WebView2)sender;

            wv.CoreWebView2.DownloadStarting += new System.EventHandler<CoreWebView2DownloadStartingEventArgs>(CoreWebView2_DownloadStarting);

            wv.CoreWebView2.IsDefaultDownloadDialogOpenChanged += CoreWebView2_IsDefaultDownloadDialogOpenChanged;
        }

        private void CoreWebView2_IsDefaultDownloadDialogOpenChanged(object sender, object e)
        {
            var coreWebView2 = (sender as CoreWebView2);
            coreWebView2.CloseDefaultDownloadDialog();
        }

        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
        {
            // The dialog is opened on the main window's MainWebView, whichever control started the
            // download.
            if (!_windowObj.MainWebView.CoreWebView2.IsDefaultDownloadDialogOpen)
            {
                _windowObj.MainWebView.CoreWebView2.OpenDefaultDownloadDialog();
            }
            e.DownloadOperation.BytesReceivedChanged+= DownloadOperation_BytesReceivedChanged;
        }

        private void DownloadOperation_BytesReceivedChanged(object sender, object e)
        {
            CoreWebView2DownloadOperation doc = (CoreWebView2DownloadOperation)sender;
            // Skips reporting when no total size is known or it is zero, which also avoids
            // division by zero.
            if (!doc.TotalBytesToReceive.HasValue || doc.TotalBytesToReceive.Value == 0)
            {
                return;
            }
            Console.WriteLine(doc.ResultFilePath + (100 * doc.BytesReceived / (long)doc.TotalBytesToReceive.Value).ToString());
            // Integer percentage: 512 of 2048 bytes gives 100*512/2048 = 25; multiplying first
            // keeps small fractions from truncating to zero.
            _windowObj.MainManage.AddDownLoad(doc.ResultFilePath, 100 * doc.BytesReceived / (long)doc.TotalBytesToReceive.Value, (long)doc.TotalBytesToReceive.Value);
        }

        public static void SetMenu(WebView2 webView)
        {
            webView.CoreWebView2.ContextMenuRequested += (sender1, args) =>
            {
                IList<CoreWebView2ContextMenuItem> menuList = args.MenuItems;

                // Walking backwards keeps the indexes still to visit valid while RemoveAt shifts
                // later items; every item whose name is not "copy", ignoring case, is removed.
                for (int i = menuList.Count - 1; i >= 0; i--)
                {
                    if (menuList[i].Name.ToLower() != "copy")
                    {
                        menuList.RemoveAt(i);
                    }
                }
            };


            webView.NavigationStarting += (s, e) =>
            {
                var source = e.IsUserInitiated;
            };
        }
        /// <summary>
        /// Shared by all calls; records controls that already received the host object and menu
        /// handler so each gets them once.
        /// </summary>
        static List<WebView2> webView2s = new List<WebView2>();
        public static async Task<bool> InitWebView(WebView2 webView,string name, object rawObject)
        {

            // Whether a WebView2 folder exists beside the executable decides which of the two
            // first Ensure calls runs.
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebView2");
            if (System.IO.Directory.Exists(dir))
            {
                await webView.EnsureCoreWebView2Async(Constant.CoreWebView2Environment);
            }
            else
            {
                await webView.EnsureCoreWebView2Async();
            }
            await webView.EnsureCoreWebView2Async(Constant.CoreWebView2Environment);

            // Repeat calls for a known control only ensure the core; every path that completes
            // returns true.
            if (webView2s.Contains(webView))
                return true;
            webView2s.Add(webView);
            webView.CoreWebView2.AddHostObjectToScript(name, rawObject);
            SetMenu(webView);
            return true;
        }

    }

}
