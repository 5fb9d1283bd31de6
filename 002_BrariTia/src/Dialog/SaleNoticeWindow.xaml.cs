/*
 * Shows a sale notice inside a WebView2 control. The constructor keeps the message text and delay.
 * When the web view loads, it is set up with a SaleNoticeManage object for this window. The
 * message is then POSTed, form-encoded, to a server page, with the delay passed in the query
 * string. Closing the window disposes the web view.
 */
using BrariTia.Base;
using BrariTia.DialogManage;
using Microsoft.Web.WebView2.Core;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BrariTia.Dialog
{
    public partial class SaleNoticeWindow : System.Windows.Window
    {
        private string _msgContent = string.Empty;
        private int _delaySeconds;
        public SaleNoticeWindow(string msgContent, int delaySeconds)
        {
            _msgContent = msgContent;
            _delaySeconds = delaySeconds;
            this.InitializeComponent();
            // Loads the window icon from an image in the application's resources.
            Icon = Icon = BitmapFrame.Create(new Uri("pack://application:,,,/images/app-icon128.png", UriKind.RelativeOrAbsolute));
        }

        private async void SaleNoticeWebView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SaleNoticeManage saleNotice = new SaleNoticeManage(this);
            // This is awaited so that CoreWebView2 is used below only after setup has finished.
            await WebViewHelper.InitWebView(SaleNoticeWebView, "winformBrower", saleNotice);

            MemoryStream Postdata = new MemoryStream();
            StreamWriter writer = new StreamWriter(Postdata);
            writer.Write("msgContent=" + System.Web.HttpUtility.UrlEncode(this._msgContent));
            writer.Flush();
            // Rewinds the stream so the request body is read from its start; otherwise the POST
            // would send nothing.
            Postdata.Position = 0;
            CoreWebView2WebResourceRequest request = SaleNoticeWebView.CoreWebView2.Environment.CreateWebResourceRequest(
                                 string.Format("{0}/app/NewClient/SaleNoticePop.aspx?delaySeconds={1}", Constant.WebUrl, this._delaySeconds),
                                 "POST",
                                 Postdata,
                                 "Content-Type: application/x-www-form-urlencoded");

            // Registered before navigating so the script runs in the page document as it is
            // created.
            await SaleNoticeWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(Constant.INIT_JS);
            SaleNoticeWebView.CoreWebView2.NavigateWithWebResourceRequest(request);
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaleNoticeWebView.Dispose();
        }
    }
}
