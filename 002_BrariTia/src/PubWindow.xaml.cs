/*
 * Shows a web page in a dialog window and sends the page's result back to whoever opened it. The
 * constructor applies the DialogParaInfo settings, gives the window a unique Name and registers it
 * in ShowWindow.PubWindows. The page's ScriptCallbackManager is built with that Name, so its
 * dialog calls find this window by that key. On load the WebView is set up once and opened by GET
 * or by form POST. CallBackResult sends the result on by callback kind, and Window_Closed
 * unregisters the window and runs the cancel script when no result was sent.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows;
using BrariTia.Base;
using BrariTia.ClientEnum;
using BrariTia.Entity;
using BrariTia.Entity.CusImport;
using BrariTia.Entity.Export;
using Newtonsoft.Json;

namespace BrariTia
{
    /// <summary>
    /// 网页对话框（ScriptCallbackManager.OpenDialog 打开），导入、导出在此页面中进行
    /// </summary>
    public partial class PubWindow : Window
    {
        /// <summary>
        /// Copied from para.ID in the constructor.
        /// </summary>
        public string ID = string.Empty;
        public ImportInfo importInfo = new ImportInfo();
        public ExportInfo exportInfo = new ExportInfo();
        public DialogParaInfo para;
        public CallBack callBack;
        /// <summary>
        /// 打开它的窗口（结果返回给它）
        /// </summary>
        public string parentWindowName;
        /// <summary>
        /// Set by CallBackResult; Window_Closed reads it to decide whether the cancel script runs.
        /// </summary>
        private bool returned;

        public PubWindow(DialogParaInfo _para, CallBack _callBack, string _parentWindowName)
        {
            InitializeComponent();
            para = _para;
            callBack = _callBack;
            parentWindowName = _parentWindowName;
            ID = para.ID;
            // The "N" GUID format is 32 hex digits with no hyphens, so the Name stays a valid
            // identifier and is unique among open dialogs.
            Name = "PubWindow_" + Guid.NewGuid().ToString("N");
            Title = para.Title;
            // A width or height of zero or less keeps the size from the XAML.
            if (para.Width > 0)
                Width = para.Width;
            if (para.Height > 0)
                Height = para.Height;
            if (para.IsHideTitle)
                WindowStyle = WindowStyle.None;
            // Window_Closed removes it again, so the list holds only open dialogs.
            ShowWindow.PubWindows.Add(this);
        }

        private async void PubWebView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example when the control is re-added to the
            // visual tree; this guard keeps the WebView from being set up twice.
            if (PubWebView.CoreWebView2 != null)
                return;
            await WebViewHelper.InitWebView(PubWebView, "winformBrower", new ScriptCallbackManager(Name, "pub_webview"));
            // Added before any navigation, so the script runs in every document this view loads.
            await PubWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(Constant.INIT_JS);
            if (!string.IsNullOrEmpty(para.OnLoadJs))
            {
                // The handler stays attached, so OnLoadJs runs after every completed navigation,
                // not just the first one.
                PubWebView.CoreWebView2.NavigationCompleted += async (s, args) => await PubWebView.CoreWebView2.ExecuteScriptAsync(para.OnLoadJs);
            }
            if (para.IsPost)
            {
                // 以表单 POST 打开：PostKey=PostValue
                byte[] body = Encoding.UTF8.GetBytes(Uri.EscapeDataString(para.PostKey) + "=" + Uri.EscapeDataString(para.PostValue));
                PubWebView.CoreWebView2.NavigateWithWebResourceRequest(PubWebView.CoreWebView2.Environment.CreateWebResourceRequest(GetUrl(para.URL), "POST", new MemoryStream(body), "Content-Type: application/x-www-form-urlencoded"));
            }
            else
            {
                PubWebView.CoreWebView2.Navigate(GetUrl(para.URL));
            }
        }

        /// <summary>
        /// 相对地址接在网页地址后
        /// </summary>
        public static string GetUrl(string url)
        {
            return Uri.IsWellFormedUriString(url, UriKind.Absolute) ? url : Constant.WebUrl + url;
        }

        /// <summary>
        /// async void, so failures are logged here because no caller could catch them; the call
        /// does nothing before the WebView exists.
        /// </summary>
        public async void execJs(string js)
        {
            try
            {
                if (PubWebView.CoreWebView2 != null)
                    await PubWebView.CoreWebView2.ExecuteScriptAsync(js);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// 页面返回结果：选择范围交给模板编辑窗口，其余交给调用方的回调或主页面
        /// </summary>
        public void CallBackResult(string data)
        {
            // Set first, so a Close that follows the result does not run the cancel script.
            returned = true;
            switch (callBack)
            {
                case CallBack.AfterServicePaperTemplateEditSelectViewRangeTarget:
                    // Finds the template edit window that opened this dialog by name; if that
                    // window is gone, the result is dropped.
                    ShowWindow.AfterServicePaperTemplateEditWindows.FirstOrDefault(x => x.Name == parentWindowName)?.viewTargetRangeAddCallBack(this, data);
                    break;
                case CallBack.AfterServicePaperTemplateEditSelectEditRangeTarget:
                    ShowWindow.AfterServicePaperTemplateEditWindows.FirstOrDefault(x => x.Name == parentWindowName)?.editTargetRangeAddCallBack(this, data);
                    break;
                default:
                    // A ClientCallBack delegate takes precedence; otherwise the main page gets the
                    // numeric callback code and the data as a JSON string literal.
                    if (para.ClientCallBack != null)
                        para.ClientCallBack(data, this);
                    else
                        ShowWindow.MainWindow.execJs(ExecJsWindow.MainWindow, string.Format("top.window.topParentVue.dialogCallBack({0}, {1})", (int)callBack, JsonConvert.SerializeObject(data)));
                    break;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ShowWindow.PubWindows.Remove(this);
            // Runs only when the window closes without a result, for example from the title bar or
            // through CloseDialog.
            if (!returned && !string.IsNullOrEmpty(para.cancelFunc))
            {
                ShowWindow.MainWindow.execJs(ExecJsWindow.MainWindow, para.cancelFunc);
            }
            PubWebView.Dispose();
        }
    }
}
