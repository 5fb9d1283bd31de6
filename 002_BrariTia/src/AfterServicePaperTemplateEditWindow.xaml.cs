/*
 * Edits an after-service paper template document inside this window. It loads the template's
 * settings from a web API and keeps a working copy in a per-user local folder. That copy is opened
 * in an embedded editor: Word through COM, or WPS or Notepad as a child process re-parented into
 * the `parent` host. Loading runs Window_Loaded → Init_FileTemplate → LoadFile →
 * OpenEditView/OpenDoc, choosing between the working copy, a cached server copy and a fresh
 * download. Saving runs SaveButton_Click → SaveEditAndClose → SaveEdit_Template, which uploads the
 * file, adds history and posts settings. Closing flushes the editor, releases COM objects and
 * deletes an unchanged working copy.
 */
using BrariTia.Base;
using BrariTia.ClientEnum;
using BrariTia.Entity;
using BrariTia.Helper;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xaml.Permissions;
using MessageBox = HandyControl.Controls.MessageBox;
using Point = System.Windows.Point;

namespace BrariTia
{
    /// <summary>
    /// AfterServicePaperTemplateEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AfterServicePaperTemplateEditWindow : Window
    {
        /// <summary>
        /// 自定义屏幕比例
        /// </summary>
        private double RatioX = 1;
        /// <summary>
        /// Device pixels per WPF unit vertically, read from the composition target in
        /// Window_Loaded. These ratios convert between WPF sizes and the pixel sizes Win32 calls
        /// expect; at 150% display scaling both RatioX and RatioY are 1.5, and they stay 1 if no
        /// presentation source is found.
        /// </summary>
        private double RatioY = 1;

        #region 初始化项目相关方法
        /// <summary>
        /// 重置容器位置和宽高
        /// </summary>
        private void ReSetWindow()
        {
            // Sizes the embedded editor window to the centre grid cell. First it shifts the form1
            // host by an offset that depends on which editor is shown, then it converts the cell
            // size plus the extra width and height to device pixels for SetWindowPos. It is called
            // after the editor window is captured and after every maximize or restore.
            int widthAdd = 0;
            int heightAdd = 0;
            // The height of form2 sets how far form1 is pulled up or down; this local shadows the
            // saved window top field of the same name.
            int top = (int)form2.ActualHeight;
            if (editProcess != null)
            {
                // A Notepad editor gets a fixed 27-unit top margin and is made 15 units wider and
                // 12 units shorter than the cell.
                if (openParam.docType.ToLower() == "txt")
                {
                    form1.Margin = new Thickness(0, 27, 0, 0);
                    widthAdd = 15;
                    heightAdd = -12;
                }
                else
                {
                    // Other external editors such as WPS: with form2 30 high, the margin top is -8
                    // and heightAdd is 8, so the host moves up by 8 and grows by 8 and its bottom
                    // edge stays where it was.
                    form1.Margin = new Thickness(0, -38 + top, 0, 0);
                    heightAdd = 38 - top;
                }

            }
            else
            {
                // This branch covers no external process, that is Word through COM. With form2 30
                // high, the margin top is -2, heightAdd is 18 and the width grows by 16.
                form1.Margin = new Thickness(0, -32 + top, 0, 0);
                heightAdd = 48 - top;
                widthAdd = 16;
            }
            // Example: a centre column of 800, widthAdd 16 and RatioX 1.25 give (800 + 16) × 1.25
            // = 1020 pixels. The int cast truncates any fraction.
            var width = (int)((OutGrid.ColumnDefinitions[1].ActualWidth + widthAdd) * RatioX);
            var height = (int)((OutGrid.RowDefinitions[1].ActualHeight + heightAdd) * RatioY);

            // Runs only once an editor window has been captured. SWP_NOMOVE keeps the current
            // position, so the 0,0 passed for X and Y is ignored, and SWP_NOZORDER keeps the
            // stacking order.
            if (editWindowHwnd != IntPtr.Zero)
                SetWindowPos(editWindowHwnd, IntPtr.Zero, 0, 0, width, height, (uint)(SetWindowPosFlags.SWP_NOZORDER | SetWindowPosFlags.SWP_NOMOVE));
        }
        /// <summary>
        /// 执行子窗体
        /// </summary>
        /// <param name="hWndChild">子窗体hwnd</param>
        /// <param name="hWndNewParent">父容器hwnd</param>
        /// <returns></returns>
        [DllImport("User32.dll ", EntryPoint = "SetParent", SetLastError = true)]
        private static extern IntPtr SetParent(nint hWndChild, nint hWndNewParent);
        /// <summary>
        /// 刷新窗体大小等
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="hWndInsertAfter"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        /// <param name="uFlags"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        /// <summary>
        /// 显示或隐藏指定窗体
        /// </summary>
        /// <param name="hwnd">指定窗体hwnd</param>
        /// <param name="nCmdShow">显示/隐藏指令</param>
        /// <returns></returns>
        [DllImport("user32.dll ", EntryPoint = "ShowWindow")]
        public static extern int ShowWindow(nint hwnd, int nCmdShow);

        #endregion
        #region 调用快捷键和切换窗口焦点方法
        /// <summary>
        /// 切换窗口焦点方法
        /// </summary>
        /// <param name="hWnd">窗体句柄</param>
        /// <param name="fAltTab">是否最小化指定窗口？false：最小化false，true：回复窗口大小</param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "SwitchToThisWindow", CharSet = CharSet.Auto)]
        public static extern bool SwitchToThisWindow(nint hWnd, bool fAltTab);
        /// <summary>
        /// 按下键事件
        /// </summary>
        /// <param name="bVk">按下的键(虚拟键码)</param>
        /// <param name="bScan">为一键扫描码，在一般情况下将此参数设为0即可</param>
        /// <param name="dwFlags">此参数为下列中的任一值,為1，定义扩充键盘预设,为2键被放开</param>
        /// <param name="dwExtraInfo">和键击相关的执行指定的附加的32位数值</param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        /// <summary>
        /// The subset of Win32 SetWindowPos flag values used here; they combine with bitwise OR, so
        /// ReSetWindow passes NOZORDER | NOMOVE = 0x0006.
        /// </summary>
        [Flags]
        public enum SetWindowPosFlags : int
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOZORDER = 0x0004,
        }

        /// <summary>
        /// Virtual-key codes for Ctrl and S, which SaveKey sends as Ctrl+S to whichever window has
        /// the focus.
        /// </summary>
        public const byte vbKeyControl = 0x11;
        public const byte vbKeyS = 0x53;
        /// <summary>
        /// Handle of the embedded editor's window. Zero means none has been captured. OpenProcess
        /// polls until it becomes non-zero, and it is reset to zero after each editor close so the
        /// next OpenProcess captures the new window.
        /// </summary>
        private nint editWindowHwnd = IntPtr.Zero;
        #endregion
        #region 打开编辑文件，并保存编辑文件相关方法
        /// <summary>
        /// Reads placeholder text from the document in SaveEdit_Template and checks for an embedded
        /// signature image in GetPrintModelRequestInfo.
        /// </summary>
        private WordProcessHelper wordProcessHelper = new WordProcessHelper();
        /// <summary>
        /// Working copy "{indexID}_temp{ext}" that the editor opens. It is set to empty after a
        /// successful save or when the file is locked, and Window_Closing then skips both saving
        /// the editor and the MD5 comparison.
        /// </summary>
        private string tempFilePath = string.Empty;
        /// <summary>
        /// Copy "{indexID}{ext}" of the last version known to match the server. It is reused
        /// instead of downloading when its MD5 equals the newest history entry's MD5.
        /// </summary>
        private string cacheFilePath = string.Empty;
        /// <summary>
        /// Text file "{indexID}_md5.txt" holding the MD5 of the cache copy. Each place that needs
        /// that hash reads it here first, and only hashes the cache file, then stores the result,
        /// when this file is missing.
        /// </summary>
        private string md5FilePath = string.Empty;
        /// <summary>
        /// One client shared by every web request of this window.
        /// </summary>
        private HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Every group title and placeholder built by SetPrintParamGroupItemSource.
        /// printParamGroupList is the visible subset bound to the list box, shaped by the search
        /// box and by the expanders.
        /// </summary>
        private List<PrintParamInfo> allPrintParamGroupList = new();
        private ObservableCollection<PrintParamInfo> printParamGroupList = new ObservableCollection<PrintParamInfo>();
        /// <summary>
        /// Selected departments, users or roles as key/label pairs for view and edit permission.
        /// SaveTemplate joins them with commas.
        /// </summary>
        private ObservableCollection<TargetRangeItem> viewTargetRangeList = new ObservableCollection<TargetRangeItem>();
        private ObservableCollection<TargetRangeItem> editTargetRangeList = new ObservableCollection<TargetRangeItem>();
        /// <summary>
        /// Version history, with the first item treated as the current server version. It is
        /// replaced by AddHistory after an upload.
        /// </summary>
        private ObservableCollection<NetDiskEditHistoryInfo> historyList = new ObservableCollection<NetDiskEditHistoryInfo>();
        /// <summary>
        /// 本地文件夹路径
        /// </summary>
        /// <param name="openScene"></param>
        /// <param name="indexID"></param>
        /// <returns></returns>
        private string GetLocalFileDir(OpenScene openScene = 0, int indexID = 0)
        {
            // An OpenScene or indexID of 0 means "use the values in openParam"; 0 is not a defined
            // OpenScene member, so it works only as this default.
            if (openScene == 0)
            {
                openScene = openParam.openScene;
            }
            if (indexID == 0)
            {
                indexID = openParam.indexID;
            }
            // Builds BaseDirectory\AfterServicePaperTemplateEditTemp\{userId}\{scene name}, then
            // appends the string from Utils.GetIDPath with +, not Path.Combine. The folder is
            // created when missing, so callers can write files into it directly.
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AfterServicePaperTemplateEditTemp", mainWindow.userId.ToString(), openScene.ToString()) + Utils.GetIDPath(indexID.ToString());
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }
        /// <summary>
        /// One row of the parameter list: either a group title for a form or sub-table, or a
        /// placeholder such as "{Table-Field}". Only IsExpanded and IsEnabled raise
        /// PropertyChanged, so bound expanders and links follow them; the other properties are only
        /// set in initializers here.
        /// </summary>
        public class PrintParamInfo : INotifyPropertyChanged
        {
            /// <summary>
            /// 选项文本
            /// </summary>
            public string Text { get; set; } = string.Empty;
            /// <summary>
            /// 字段名
            /// </summary>
            public string FieldName { get; set; } = string.Empty;
            /// <summary>
            /// forms：普通表单，tables：子表
            /// </summary>
            public string Type { get; set; } = string.Empty;
            /// <summary>
            /// 表单ID
            /// </summary>
            public int TableID { get; set; } = 0;
            /// <summary>
            /// 表名
            /// </summary>
            public string TableText { get; set; } = string.Empty;
            /// <summary>
            /// 是否是表名
            /// </summary>
            public bool IsGroupTitle { get; set; } = false;
            private bool _IsExpanded = false;
            public bool IsExpanded
            {
                get => _IsExpanded;
                set
                {
                    _IsExpanded = value;
                    // The notification lets bound controls follow IsExpanded when it is changed
                    // from code, as the search filter and SetPrintParamGroupItemSource do.
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
                }
            }
            public event PropertyChangedEventHandler? PropertyChanged;
            /// <summary>
            /// Starts enabled; ShowLoading and HideLoading flip this on every item so placeholders
            /// cannot be copied while the editor is being reloaded or saved.
            /// </summary>
            private bool _isEnabled = true;
            public bool IsEnabled
            {
                get => _isEnabled;
                set
                {
                    _isEnabled = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
                }
            }
        }
        #endregion
        #region 打开编辑视图

        /// <summary>
        /// Word COM objects, used only when officeType is "office" and docType is "word". Other
        /// editors run as editProcess.
        /// </summary>
        private Microsoft.Office.Interop.Word.Application? wordApp = null;
        private Microsoft.Office.Interop.Word.Document? wordDoc = null;
        /// <summary>
        /// External editor process, Notepad or WPS. It is created in OpenEditView for "txt"
        /// documents even when officeType is "office". Being non-null also makes ReSetWindow use
        /// the external-editor offsets.
        /// </summary>
        private Process? editProcess { get; set; } = null;
        #endregion
        #region 保存编辑文件
        /// <summary>
        /// 保存；成功时提示、刷新来源页面并关闭窗口，返回是否已保存
        /// </summary>
        private async Task<bool> SaveEditAndClose()
        {
            // A null or empty id from SaveEdit means the save failed and an error was already
            // shown. The caller then reopens the editor and unlocks the button.
            var indexID = await SaveEdit();
            if (indexID == null || indexID.ToString() == "")
                return false;
            this.Dispatcher.Invoke(() =>
            {
                // Success path: show a toast, run the opener's JavaScript callback and close the
                // window. By then tempFilePath is empty, so the closing logic has nothing left to
                // flush or compare.
                callbackManager.ShowSuccessInfo("", 3000);
                RefreshParent();
                Close();
            });
            return true;
        }

        private async Task<object?> SaveEdit()
        {
            object? res = null;
            // Only the two template scenes are handled; any other value leaves res null, which
            // SaveEditAndClose treats as failure.
            switch (openParam.openScene)
            {
                case OpenScene.AddTemplate:
                case OpenScene.EditTemplate:
                    res = await SaveEdit_Template();
                    break;
            }
            return res;
        }
        private async Task<string> SaveEdit_Template()
        {
            //如果文档有更改，上传最新编辑文档
            var md5 = PubManage.GetMD5(tempFilePath);
            string? pageText;
            // Collects the placeholder strings that appear in the working copy.
            // GetPrintModelRequestInfo matches them against allPrintParamGroupList, and without
            // print settings an empty model is sent instead.
            var paramList = wordProcessHelper.GetContentParamList(tempFilePath, out pageText);
            WordProcessHelper.PrintModelRequestInfo printModel = printSettingInfo == null ? new WordProcessHelper.PrintModelRequestInfo() : GetPrintModelRequestInfo(paramList, printSettingInfo.isShortTableText);
            List<string> imageList = new List<string>();
            // The template parameters sent to the server pair the detected print model with a
            // custom-parameter list.
            WordProcessHelper.FileTemplateParamInfo templateParam = new WordProcessHelper.FileTemplateParamInfo()
            {
                printModel = printModel,
                // 编辑模板时保留已保存的自定义参数
                customParamList = openParam.openScene == OpenScene.EditTemplate ? afterServicePaperTemplateInfo.templateParam.customParamList : imageList.Select(m => new WordProcessHelper.PrintModelRequestFieldInfo()
                {
                    FieldText = m
                }).ToList()
            };
            string fids = "";
            string fileName = "";
            string ext = Path.GetExtension(tempFilePath);
            string remark = "";
            // This hash is the one sent with the upload, stored as the new cache hash and recorded
            // in history.
            var newMd5 = PubManage.GetMD5(tempFilePath);
            // The file name and remark are read on the UI thread through Dispatcher.Invoke. The
            // extension comes from the working copy, so "Repair form" becomes "Repair form.docx".
            this.Dispatcher.Invoke(() =>
            {
                fileName = FileNameText.Text.Trim() + ext;
                remark = modifyRemark.Text.Trim();
            });
            // Adding a template uploads a new cloud file, and the returned value becomes the
            // template id. A non-empty message means the upload failed, and nothing else is saved.
            if (openParam.openScene == OpenScene.AddTemplate)
            {
                fids = fileUpDownHelper.UploadCloudFilePub(tempFilePath, fileName, 0, 0, true, out string message, "", 0, 0);
                if (!string.IsNullOrEmpty(message))
                {
                    ShowMsg(message);
                    return "";
                }
            }
            else
            {
                // Editing compares the working copy's hash with the last known server hash, taken
                // from the md5 file or by hashing and caching the cache copy. Only when they
                // differ are the upload and a new history entry made, so an unchanged document
                // skips both requests. With neither file present cacheMd5 stays "", which forces
                // the upload.
                var cacheMd5 = "";
                if (File.Exists(md5FilePath))
                {
                    cacheMd5 = File.ReadAllText(md5FilePath);
                }
                else if (File.Exists(cacheFilePath))
                {
                    cacheMd5 = PubManage.GetMD5(cacheFilePath);
                    File.WriteAllText(md5FilePath, cacheMd5);
                }
                if (cacheMd5 != md5)
                {
                    //上传文件内容
                    if (!await UploadEditFile(fileName, newMd5))
                    {
                        return "";
                    }
                    // The size is sent in whole kilobytes by integer division, so 5000 bytes gives
                    // 4.
                    var fileSize = new FileInfo(tempFilePath).Length / 1024;
                    if (!await AddHistory(newMd5, fileSize, remark))
                    {
                        return "";
                    }
                }
                // An existing template keeps its id; only the file contents and the history
                // changed.
                fids = openParam.indexID.ToString();
            }
            // int.Parse requires fids to be a plain integer string, for example "1532". A
            // non-numeric value throws here, before any local file is changed.
            if (!await SaveTemplate(int.Parse(fids), fileName, templateParam))
            {
                return "";
            }
            // After an add, any cache and md5 files for this folder's id are removed. After an
            // edit, the saved working copy becomes the new cache and its hash the new md5, so a
            // later open can skip the download when the server's newest MD5 matches.
            if (openParam.openScene == OpenScene.AddTemplate)
            {
                if (File.Exists(cacheFilePath))
                {
                    File.Delete(cacheFilePath);
                }
                if (File.Exists(md5FilePath))
                {
                    File.Delete(md5FilePath);
                }
            }
            else
            {
                File.Copy(tempFilePath, cacheFilePath, true);
                File.WriteAllText(md5FilePath, newMd5);
            }
            // The working copy is deleted and the path cleared, so closing neither saves the
            // editor again nor compares hashes.
            File.Delete(tempFilePath);
            tempFilePath = "";
            return fids;
        }
        #endregion
        #region 公共方法
        /// <summary>
        /// Parameters passed in by the opener. indexID is the template id and indexText a label
        /// used in validation messages. officeType is compared with "office" and "wps", and docType
        /// with "word" and "txt". parentWindowName and saveCallBackFunc let RefreshParent run a
        /// script in the opener.
        /// </summary>
        public class OpenParam
        {
            public OpenScene openScene { get; set; }
            public int indexID { get; set; }
            public string indexText { get; set; } = string.Empty;
            public string officeType { get; set; } = string.Empty;
            public string wpsPath { get; set; } = string.Empty;
            public string parentWindowName { get; set; } = string.Empty;
            public string parentWebName { get; set; } = string.Empty;
            public string saveCallBackFunc { get; set; } = string.Empty;
            public string docType { get; set; } = string.Empty;
        }
        /// <summary>
        /// Values are 1 and 2, so 0 is free to act as the "not given" default in GetLocalFileDir.
        /// </summary>
        public enum OpenScene
        {
            AddTemplate = 1,
            EditTemplate = 2,
        }
        /// <summary>
        /// A picked department, user or role: key is its id and label its display name. Clone is a
        /// shallow MemberwiseClone, which for these two strings copies both values.
        /// </summary>
        public class TargetRangeItem : ICloneable
        {
            public object Clone()
            {
                return (TargetRangeItem)MemberwiseClone();
            }
            public string key { get; set; } = string.Empty;
            public string label { get; set; } = string.Empty;
        }
        /// <summary>
        /// Template data returned by GetTemplateInfo. The range codes pair with comma-separated id
        /// and name lists that are matched by position. An editTargetRange of -1 makes
        /// InitTargetRange clear the "add edit permission" box.
        /// </summary>
        public class AfterServicePaperTemplateInfo
        {
            public int viewTargetRange { get; set; }
            public int editTargetRange { get; set; }
            public OfficeFileInfo fileInfo { get; set; } = new OfficeFileInfo();
            public WordProcessHelper.FileTemplateParamInfo templateParam { get; set; } = new WordProcessHelper.FileTemplateParamInfo();
            public PrintSettingInfo? printSettingInfo { get; set; }
            public string viewTargetRangeIDList { get; set; } = string.Empty;
            public string viewTargetRangeNameList { get; set; } = string.Empty;
            public string editTargetRangeIDList { get; set; } = string.Empty;
            public string editTargetRangeNameList { get; set; } = string.Empty;
        }
        /// <summary>
        /// Only builds the XAML tree; openParam, mainWindow and the helpers are set by the other
        /// constructor.
        /// </summary>
        public AfterServicePaperTemplateEditWindow()
        {
            InitializeComponent();
        }
        public AfterServicePaperTemplateEditWindow(OpenParam openParam)
        {
            InitializeComponent();
            this.openParam = openParam;
            // 选择范围的结果按此名称返回本窗口
            this.Name = nameof(AfterServicePaperTemplateEditWindow) + "_" + Guid.NewGuid().ToString("N");
            // The callback manager is keyed by this.Name, so the unique name must be assigned
            // before this line for picker results to come back to this instance.
            callbackManager = new ScriptCallbackManager(this.Name, "");
            this.mainWindow = Base.ShowWindow.MainWindow!;
            // The shared upload helper is bound to the main window and used only when adding a new
            // template.
            fileUpDownHelper = FileUpDownHelper.getInstance(this.mainWindow);
        }
        #endregion


        /// <summary>
        /// Print settings from the server: form groups and sub-table groups, each with its fields.
        /// isShortTableText is copied into the print model built on save.
        /// </summary>
        public class PrintSettingInfo
        {
            public List<PrintSettingTableInfo> forms { get; set; } = new List<PrintSettingTableInfo>();
            public List<PrintSettingTableInfo> tables { get; set; } = new List<PrintSettingTableInfo>();
            public bool isShortTableText { get; set; } = true;
        }
        public class PrintSettingTableInfo
        {
            public int tableID { get; set; }
            public string tableText { get; set; } = string.Empty;
            public List<PrintFieldInfo> fields { get; set; } = new();
        }
        public class PrintFieldInfo
        {
            public string FieldName { get; set; } = string.Empty;
            public string Text { get; set; } = string.Empty;
            public string DataType { get; set; } = string.Empty;
        }
        public OpenParam? openParam;
        private MainWindow mainWindow;
        FileUpDownHelper fileUpDownHelper;
        private ScriptCallbackManager callbackManager;
        /// <summary>
        /// Guard against repeated saves. Every failure path in SaveButton_Click clears it, and on
        /// success it stays set because the window closes.
        /// </summary>
        bool isLock = false;
        AfterServicePaperTemplateInfo afterServicePaperTemplateInfo;
        PrintSettingInfo printSettingInfo;
        /// <summary>
        /// Range codes: 0 means no restriction and hides the add link; 1 is departments, 2 users
        /// and 3 roles, as used by OpenSelectRange. editTargetRange is -1 while the edit-permission
        /// box is unchecked.
        /// </summary>
        private int viewTargetRange = 0;
        private int editTargetRange = 0;
        /// <summary>
        /// Geometry saved by MaxWindow_Click and restored by RestoreWindow_Click; state is 1 while
        /// maximized by this window's own button and 0 otherwise.
        /// </summary>
        double width;//最大化前宽度
        double height;//最大化前高度
        double left;//最大化前水平起始位置
        double top;//最大化前垂直起始位置
        int state;//当前窗口状态
        /// <summary>
        /// True while Init_FileTemplate runs. The close buttons and title-bar dragging do nothing
        /// until it is cleared at the end of the task or by HandleException.
        /// </summary>
        private bool init;

        #region 事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/images/app-icon128.png"));
            var source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                // M11 and M22 of the device transform are the horizontal and vertical DPI scale
                // factors, for example 1.25 at 120 DPI.
                RatioX = source.CompositionTarget.TransformToDevice.M11;
                RatioY = source.CompositionTarget.TransformToDevice.M22;
            }
            // The working area is in device pixels and is divided by the ratios to get WPF units.
            // Example at 1.25: a 1920×1040 area gives (1920−100)/1.25 = 1456 > 1280, so the window
            // is 1456×752 at 40,40; because 1456 ≤ 1470 both side columns are narrowed to 210. At
            // 1366 wide and scale 1.0, 1266 ≤ 1280, so the window fills the working area.
            var rect = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
            if ((rect.Width - 100) / RatioX <= 1280)
            {
                this.Width = rect.Width / RatioX;
                this.Height = rect.Height / RatioY;
                this.Left = rect.X;
                this.Top = rect.Y;
                OutGrid.ColumnDefinitions[0].Width = new GridLength(210);
                OutGrid.ColumnDefinitions[2].Width = new GridLength(210);
            }
            else
            {
                this.Width = (rect.Width - 100) / RatioX;
                this.Height = (rect.Height - 100) / RatioY;
                this.Left = 50 / RatioX;
                this.Top = 50 / RatioY;
                if (this.Width <= 1470)
                {
                    OutGrid.ColumnDefinitions[0].Width = new GridLength(210);
                    OutGrid.ColumnDefinitions[2].Width = new GridLength(210);
                }
            }
            ((HwndSource)PresentationSource.FromVisual(this)).CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            // Loading is done on a thread-pool task while the overlay blocks saving. Any fault
            // reaches HandleException, which logs it, clears init and hides the overlay.
            ShowLoading();
            init = true;
            Task.Run(async () =>
            {
                switch (openParam.openScene)
                {
                    case OpenScene.AddTemplate:
                    case OpenScene.EditTemplate:
                        await Init_FileTemplate();
                        break;
                }
                HideLoading();
                init = false;
            }).ContinueWith(HandleException);
        }

        /// <summary>
        /// 窗体关闭前销毁
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, EventArgs e)
        {
            // The window is hidden first, and the editor shutdown below then runs out of sight. An
            // external editor that is still open gets Ctrl+S, a close request and a wait for exit,
            // so the working copy on disk holds the latest edits before the comparison further
            // down. Errors are swallowed so closing always continues.
            this.Hide();
            try
            {
                if (editProcess != null && !editProcess.HasExited && !string.IsNullOrEmpty(tempFilePath))
                {
                    SwitchToThisWindow(editWindowHwnd, true);
                    SaveKey();
                    Thread.Sleep(300);
                    editProcess.CloseMainWindow();
                    editProcess.WaitForExit();
                    Thread.Sleep(200);
                }
                editWindowHwnd = IntPtr.Zero;
                editProcess = null;
            }
            catch { }

            // A Word document open through COM is saved directly; the COM objects are released
            // right after.
            if (wordDoc != null && !string.IsNullOrEmpty(tempFilePath))
            {
                try
                {
                    wordDoc.Save();
                }
                catch { }
            }
            CloseOfficeDoc();
            CloseOfficeApp();
            // The window is removed from the open-window list, so Init_FileTemplate in a later
            // window no longer finds it as a duplicate.
            parent.Dispose();
            form1.Dispose();
            Base.ShowWindow.AfterServicePaperTemplateEditWindows.Remove(this);
            // The working copy is deleted only when it is identical to the version it came from.
            // Real unsaved edits stay on disk and trigger the "load unsaved document?" prompt next
            // time.
            if (!string.IsNullOrEmpty(tempFilePath) && File.Exists(tempFilePath))
            {
                string serverMd5 = "";
                // When an older history version (index above 0) is selected, it is compared with
                // that version's hash. Otherwise it is compared with the cache copy's hash.
                if (fileHistoryList.SelectedItem != null && fileHistoryList.SelectedIndex > 0)
                {
                    var md5 = ((NetDiskEditHistoryInfo)fileHistoryList.SelectedItem).FileMD5;
                    var dir = GetLocalFileDir(0, 0);
                    var ext = Path.GetExtension(tempFilePath);
                    // These locals shadow the field: they name the per-version copy
                    // "{id}_{md5}{ext}" and its hash file, as written by
                    // DownLoadServerFile_Template.
                    var md5FilePath = Path.Combine(dir, openParam.indexID.ToString() + "_" + md5 + ext);
                    var md5TempFilePath = Path.Combine(dir, openParam.indexID.ToString() + "_" + md5 + "_md5.txt");
                    if (File.Exists(md5TempFilePath))
                    {
                        serverMd5 = File.ReadAllText(md5TempFilePath);
                    }
                    else if (File.Exists(md5FilePath))
                    {
                        serverMd5 = PubManage.GetMD5(md5FilePath);
                        File.WriteAllText(md5TempFilePath, serverMd5);
                    }
                }
                else if (File.Exists(md5FilePath))
                {
                    serverMd5 = File.ReadAllText(md5FilePath);
                }
                else if (File.Exists(cacheFilePath))
                {
                    serverMd5 = PubManage.GetMD5(cacheFilePath);
                    File.WriteAllText(md5FilePath, serverMd5);
                }
                if (PubManage.GetMD5(tempFilePath) == serverMd5)
                {
                    File.Delete(tempFilePath);
                }
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseWindow_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while the initial load runs, so the window cannot close halfway through
            // setting up files and the editor.
            if (init)
                return;
            this.Close();
        }
        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinWindow_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 还原
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RestoreWindow_Click(object sender, RoutedEventArgs e)
        {
            // Puts back the geometry saved by MaxWindow_Click and resizes the embedded editor to
            // the new cell size.
            state = 0;
            this.Height = height;
            this.Width = width;
            this.Top = top;
            this.Left = left;
            ReSetWindow();
            MaxWindow.Visibility = Visibility.Visible;
            RestoreWindow.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxWindow_Click(object sender, RoutedEventArgs e)
        {
            // The current geometry is saved before filling the working area, because
            // RestoreWindow_Click reads these fields.
            height = this.Height;
            width = this.Width;
            top = this.Top;
            left = this.Left;
            state = 1;
            var rect = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
            this.Width = rect.Width / RatioX;
            this.Height = rect.Height / RatioY;
            this.Left = rect.X;
            this.Top = rect.Y;
            ReSetWindow();
            MaxWindow.Visibility = Visibility.Collapsed;
            RestoreWindow.Visibility = Visibility.Visible;
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (init)
                return;
            this.Close();
        }
        private void dragLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the title bar toggles between this window's own maximized and
            // restored states.
            if (state == 1)
            {
                RestoreWindow_Click(null, null);
                return;
            }
            MaxWindow_Click(null, null);
        }
        private void dragLabel_MouseMove(object sender, MouseEventArgs e)
        {
            if (init)
                return;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Dragging a maximized window restores it first. If the pointer is above the saved
                // top, top becomes 0 so the restored window starts at the top of the screen under
                // the pointer.
                if (this.state == 1)
                {
                    var mousePoint = Mouse.GetPosition(null);
                    if (mousePoint.Y < this.top)
                    {
                        this.top = 0;
                    }
                    RestoreWindow_Click(null, null);
                }
                // DragMove needs the left button held down, which the check above ensures.
                DragMove();
            }
        }
        //查看范围radio更改时，相应清空列表
        private void viewTargetRangeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            // The radio button's Tag holds the range code. The list is cleared because ids picked
            // for one kind, such as departments, do not apply to another.
            viewTargetRange = int.Parse(rb.Tag.ToString());
            viewTargetRangeList.Clear();
            if (viewTargetRange == 0)
            {
                addViewTargetRangeLink.Visibility = Visibility.Collapsed;
                return;
            }
            addViewTargetRangeLink.Visibility = Visibility.Visible;
        }
        //设置查看范围-添加成员
        private void viewTargetRangeAddHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The current keys are passed to the picker as comma-joined pre-selected ids, for
            // example "3,7".
            var selectedIDs = string.Join(",", viewTargetRangeList.Select(m => m.key));
            OpenSelectRange(CallBack.AfterServicePaperTemplateEditSelectViewRangeTarget, viewTargetRange, selectedIDs);
        }
        private void OpenSelectRange(CallBack callBack, int targetRange, string selectedIDs)
        {
            // Each range code maps to its own picker page and dialog size. Departments and users
            // get the ids in the query string, and roles get a JSON parameter. Any other code
            // leaves the URL empty.
            var id = "";
            var title = "";
            var url = "";
            int width = 0;
            int height = 0;
            var param = "";
            switch (targetRange)
            {
                //分组
                case 1:
                    id = "SelectGroupRange";
                    title = "选择部门";
                    url = "/app/Module/SelectGroup?multi=1&type=0&isShowAddAll=0&validPower=0&groupid=" + selectedIDs;
                    width = 600;
                    height = 600;
                    break;
                //成员
                case 2:
                    id = "SelectUserRange";
                    title = "选择人员";
                    url = "/app/Module/SelectUser?multi=1&type=0&isShowAddAll=0&roleid=0&tableid=0&userid=" + selectedIDs;
                    width = 1000;
                    height = 800;
                    break;
                //职位
                case 3:
                    id = "SelectRoleRange";
                    title = "选择职位";
                    url = "/app/module/SelectRole/SelectRole.aspx";
                    // The role picker receives {isCategory:false, idList:[{id:...}]}; "3,7"
                    // becomes [{id:"3"},{id:"7"}], and an empty string becomes [{id:""}].
                    param = JsonConvert.SerializeObject(new
                    {
                        isCategory = false,
                        idList = selectedIDs.Split(',').Select(m => new
                        {
                            id = m
                        })
                    });
                    width = 600;
                    height = 500;
                    break;
            };
            // The manager is named after this window, so the result returns here. The CallBack
            // value decides which of the two add-callback methods receives it.
            var manager = new ScriptCallbackManager(this.Name, "pub_webview");
            manager.OpenDialog(new DialogParaInfo
            {
                ID = id,
                Title = title,
                URL = url,
                Height = height,
                Width = width,
                ShowToggleSideButton = false,
                ShowCloseButton = true,
                ShowFullScreenButton = true,
                cancelFunc = "",
                Parameter = param,
                OnLoadJs = "",
                IsHideTitle = false
            }, callBack);
        }
        public void viewTargetRangeAddCallBack(PubWindow pubWindow, string param)
        {
            // The pickers return three JSON shapes: departments as an array of {key,label}, users
            // as an object whose "data" array holds {key,label}, and roles as an array of
            // {Key,Value}. Backticks are trimmed from both ends first. An unknown picker ID leaves
            // the list empty.
            if (string.IsNullOrEmpty(param))
                return;
            param = param.Trim('`');
            var selectItems = new List<TargetRangeItem>();
            switch (pubWindow.ID)
            {
                //分组
                case "SelectGroupRange":
                    selectItems = JsonConvert.DeserializeObject<List<TargetRangeItem>>(param);
                    break;
                //成员
                case "SelectUserRange":
                    selectItems = JObject.Parse(param)["data"].Select(m => m.ToObject<TargetRangeItem>()).ToList();
                    break;
                //职位
                case "SelectRoleRange":
                    selectItems = JArray.Parse(param).Select(m => new TargetRangeItem
                    {
                        key = m.Value<string>("Key")!,
                        label = m.Value<string>("Value")!
                    }).ToList();
                    break;
            }
            // The picker result replaces the whole list instead of merging into it.
            viewTargetRangeList.Clear();
            selectItems.ForEach(m => viewTargetRangeList.Add(m));
        }
        //查看范围-删除选中的
        private void viewTargetRangeItemRemove_Click(object sender, RoutedEventArgs e)
        {
            // Each row's remove button carries its bound item in Tag.
            var selectItem = (sender as Button).Tag as TargetRangeItem;
            viewTargetRangeList.Remove(selectItem);
        }
        //添加编辑权限checkbox更改时，相应开关编辑权限控件的显示
        private void addEditTargeRangeCkb_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box shows the edit-range controls. Once editTargetRangeItemsCtl is
            // bound, that is after InitTargetRange, checking also defaults to users, code 2, whose
            // radio button is at index 3. Unchecking sets -1 and clears the list. InitTargetRange
            // calls this with null arguments, which is why sender is not used.
            if (addEditTargeRangeCkb.IsChecked == true)
            {
                if (editTargetRangeItemsCtl.ItemsSource != null)
                {
                    editTargetRange = 2;
                    ((RadioButton)editTargetRangeGroup.Items[3]).IsChecked = true;
                }
                editTargetRangeGroup.Visibility = Visibility.Visible;
                editTargetRangeItemsCtl.Visibility = Visibility.Visible;
                addEditTargetRangeLink.Visibility = Visibility.Visible;
            }
            else
            {
                editTargetRange = -1;
                editTargetRangeList.Clear();
                editTargetRangeGroup.Visibility = Visibility.Collapsed;
                editTargetRangeItemsCtl.Visibility = Visibility.Collapsed;
                addEditTargetRangeLink.Visibility = Visibility.Collapsed;
            }
        }
        //编辑范围radio更改时，相应清空列表
        private void editTargetRangeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            // Tag holds the edit range code; the same rules as for the view range apply.
            editTargetRange = int.Parse(rb.Tag.ToString());
            editTargetRangeList.Clear();
            if (editTargetRange == 0)
            {
                addEditTargetRangeLink.Visibility = Visibility.Collapsed;
                return;
            }
            addEditTargetRangeLink.Visibility = Visibility.Visible;
        }
        //设置编辑范围-添加成员
        private void editTargetRangeAddHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same pickers, but with the callback that fills the edit list.
            var selectedIDs = string.Join(",", editTargetRangeList.Select(m => m.key));
            OpenSelectRange(CallBack.AfterServicePaperTemplateEditSelectEditRangeTarget, editTargetRange, selectedIDs);
        }
        public void editTargetRangeAddCallBack(PubWindow pubWindow, string param)
        {
            // Parses the same three picker result shapes as viewTargetRangeAddCallBack and
            // replaces the edit list.
            if (string.IsNullOrEmpty(param))
                return;
            param = param.Trim('`');
            var selectItems = new List<TargetRangeItem>();
            switch (pubWindow.ID)
            {
                //分组
                case "SelectGroupRange":
                    selectItems = JsonConvert.DeserializeObject<List<TargetRangeItem>>(param);
                    break;
                //成员
                case "SelectUserRange":
                    selectItems = JObject.Parse(param)["data"].Select(m => m.ToObject<TargetRangeItem>()).ToList();
                    break;
                //职位
                case "SelectRoleRange":
                    selectItems = JArray.Parse(param).Select(m => new TargetRangeItem
                    {
                        key = m.Value<string>("Key")!,
                        label = m.Value<string>("Value")!
                    }).ToList();
                    break;
            }
            editTargetRangeList.Clear();
            selectItems.ForEach(m => editTargetRangeList.Add(m));
        }
        //编辑范围-删除选中的
        private void editTargetRangeItemRemove_Click(object sender, RoutedEventArgs e)
        {
            var selectItem = (sender as Button).Tag as TargetRangeItem;
            editTargetRangeList.Remove(selectItem);
        }
        private async void PrintParamSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Nothing is filtered until SetPrintParamGroupItemSource has filled the full list.
            if (allPrintParamGroupList.Count == 0)
                return;
            // Debounce: each keystroke gets a unique tick-based key, and PrintParamSearchAsync
            // filters only if no newer key was stored during its 300 ms wait. Typing "abc" quickly
            // therefore runs one filter, for "abc".
            await PrintParamSearchAsync(DateTime.Now.Ticks.ToString());
        }
        string PrintParamSearchKey = "";
        private async Task PrintParamSearchAsync(string key)
        {
            PrintParamSearchKey = key;
            await Task.Delay(300);
            if (PrintParamSearchKey != key)
                return;
            // Matching is a case-insensitive substring test on the placeholder text. An empty
            // search restores the full list with every group expanded.
            var searchText = PrintParamSearchTextBox.Text.ToLower();
            printParamGroupList.Clear();
            if (string.IsNullOrEmpty(searchText))
            {
                foreach (var item in allPrintParamGroupList)
                {
                    if (item.IsGroupTitle)
                    {
                        item.IsExpanded = true;
                    }
                    printParamGroupList.Add(item);
                }
            }
            else
            {
                // Titles are kept in this first pass so that each can be checked below for
                // surviving children.
                var list = allPrintParamGroupList.Where(m => m.IsGroupTitle || m.Text.ToLower().IndexOf(searchText) != -1).ToList();
                foreach (var item in list)
                {
                    if (item.IsGroupTitle)
                    {
                        // A title stays only if a matching field has the same TableID. Searching
                        // "型号" keeps a group "维修产品" only when one of its fields contains that
                        // text.
                        if (list.Any(n => !n.IsGroupTitle && n.TableID == item.TableID))
                        {
                            item.IsExpanded = true;
                            printParamGroupList.Add(item);
                        }
                    }
                    else
                    {
                        printParamGroupList.Add(item);
                    }
                }
            }

            if (printParamGroupList.Count > 0)
            {
                printParamGroupEmptyText.Visibility = Visibility.Collapsed;
            }
            else
            {
                printParamGroupEmptyText.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 展开/收起参数表单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamGroupTitle_ExpandedChange(object sender, RoutedEventArgs e)
        {
            // Children are matched by TableID and TableText. Expanding inserts the children that
            // pass the current search right after the title, in list order; collapsing removes all
            // of them.
            var paramInfo = (PrintParamInfo)((Expander)sender).Tag;
            var childs = allPrintParamGroupList.Where(m => m.TableID == paramInfo.TableID && m.TableText == paramInfo.TableText && !m.IsGroupTitle).ToList();
            if (paramInfo.IsExpanded)
            {
                // Pre-increment puts the first child just after the title: with the title at 4,
                // children go to 5, 6 and so on.
                var index = printParamGroupList.IndexOf(paramInfo);
                var searchText = PrintParamSearchTextBox.Text.ToLower();
                foreach (var item in childs)
                {
                    if (string.IsNullOrEmpty(searchText) || item.Text.ToLower().IndexOf(searchText) != -1)
                        printParamGroupList.Insert(++index, item);
                }
            }
            else
            {
                foreach (var item in childs)
                {
                    printParamGroupList.Remove(item);
                }
            }
        }
        /// <summary>
        /// 复制超链接文本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CopyHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the placeholder text. The signature placeholder copies an image instead of
            // text, and GetPrintModelRequestInfo later finds that image in the document. Clipboard
            // errors are ignored, and the editor is then focused so the user can paste straight
            // away.
            var text = ((Hyperlink)sender).Tag.ToString()!;
            try
            {
                var signaturelist = allPrintParamGroupList.FirstOrDefault(m => m.FieldName.ToLower() == "1009-signaturelist");
                if (signaturelist != null && text == signaturelist.Text)
                {
                    Clipboard.SetImage(BitmapFrame.Create(new Uri("pack://application:,,,/images/signature.png")));
                }
                else
                {
                    Clipboard.SetText(text);
                }
            }
            catch { }
            if (wordApp != null)
            {
                wordApp.Activate();
            }
            if (editWindowHwnd != IntPtr.Zero)
            {
                SwitchToThisWindow(editWindowHwnd, true);
            }
        }

        private void FileNameText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The window title and the custom title bar follow the template name as it is typed.
            this.Title = FileNameText.Text.Trim();
            TitleText.Text = this.Title;
        }
        /// <summary>
        /// 切换历史版本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void fileHistoryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty when the selection is set from null during loading, so only a
            // change from one version to another reloads the document. Index 0 is the newest
            // version, which can come from the cache copy.
            if (fileHistoryList.SelectedItem != null && e.RemovedItems.Count > 0)
            {
                var md5 = ((NetDiskEditHistoryInfo)fileHistoryList.SelectedItem).FileMD5;
                await ChangeVersion(md5, fileHistoryList.SelectedIndex == 0);
            }
        }
        #endregion

        /// <summary>
        /// 保存并关闭编辑窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs before anything touches the editor; each failure shows a message and
            // releases the lock.
            if (isLock)
                return;
            isLock = true;
            string fileName = FileNameText.Text.Trim();
            if (string.IsNullOrEmpty(fileName))
            {
                ShowMsg(openParam!.indexText + "名称不能为空");
                isLock = false;
                return;
            }
            // Lists every character in the name that Windows forbids in file names; "a:b" reports
            // ":".
            var invalidChars = Path.GetInvalidFileNameChars().Where(s => fileName.IndexOf(s) != -1).ToList();
            if (invalidChars.Count > 0)
            {
                ShowMsg(openParam!.indexText + "名称不能包含特殊字符《" + string.Join("、", invalidChars) + "》");
                isLock = false;
                return;
            }
            // A chosen range with no members cannot be saved, for either view or edit.
            if (viewTargetRange > 0 && viewTargetRangeList.Count == 0)
            {
                ShowMsg("请选择可以查看此模板的成员");
                isLock = false;
                return;
            }
            if (editTargetRange > 0 && editTargetRangeList.Count == 0)
            {
                ShowMsg("请选择可以编辑此模板的成员");
                isLock = false;
                return;
            }
            //打开编辑器的情况
            if (editProcess != null && !editProcess.HasExited)
            {
                // The editor is focused and sent Ctrl+S, and the code waits, asks it to close and
                // waits for exit. This ensures the working copy on disk is complete and unlocked
                // before it is hashed and uploaded. If saving fails, the same process object is
                // started again to reopen it.
                SwitchToThisWindow(editWindowHwnd, true);
                SaveKey();
                ShowLoading();
                await Task.Delay(300);
                editProcess.CloseMainWindow();
                editProcess.WaitForExit();
                await Task.Delay(200);
                editWindowHwnd = IntPtr.Zero;
                if (!await SaveEditAndClose())
                {
                    OpenProcess();
                    HideLoading();
                    isLock = false;
                }
            }
            //未打开编辑器。word还能继续编辑，打开的是wps，则文档已经关闭
            else if (openParam!.docType.ToLower() == "word" && wordApp != null && wordDoc != null)
            {
                // With Word through COM the document is saved and closed so the file can be read
                // for upload. On failure it is reopened at 100% zoom.
                ShowLoading();
                wordDoc.Save();
                wordDoc.Close();
                wordDoc = null;
                if (!await SaveEditAndClose())
                {
                    wordDoc = wordApp.Documents.Open(tempFilePath!);
                    wordDoc.ActiveWindow.ActivePane.View.Zoom.Percentage = 100;
                    HideLoading();
                    isLock = false;
                }
            }
            //编辑器已被关闭：文档已存盘，直接保存
            else
            {
                // No editor is open, so the working copy on disk is used as it is.
                ShowLoading();
                if (!await SaveEditAndClose())
                {
                    HideLoading();
                    isLock = false;
                }
            }
        }

        /// <summary>
        /// 初始化文件
        /// </summary>
        /// <returns></returns>
        private async Task Init_FileTemplate()
        {
            Dispatcher.Invoke(() =>
            {
                // A new template has no history, custom parameters or change remark, so those
                // parts of the UI are hidden.
                if (openParam!.openScene == OpenScene.AddTemplate)
                {
                    historyTabItem.Visibility = Visibility.Collapsed;
                    customParamTabItem.Visibility = Visibility.Collapsed;
                    modifyRemark.Visibility = Visibility.Collapsed;
                }
            });
            // Both an HTTP error and a response whose st flag is false show the message and close
            // the window.
            string url = $"{Constant.Web2Url}/Api/AfterServicePaperTemplate/GetTemplateInfo.aspx?userIdSec={mainWindow.userIdSec}&templateID={openParam.indexID}";
            var res = await httpClient.GetAsync(url);
            var html = await res.Content.ReadAsStringAsync();
            if (!res.IsSuccessStatusCode)
            {
                ShowMsgAndCloseWin(html);
                return;
            }
            ResponseUrlInfo<AfterServicePaperTemplateInfo>? temp = JsonConvert.DeserializeObject<ResponseUrlInfo<AfterServicePaperTemplateInfo>>(html);
            if (!temp!.st)
            {
                ShowMsgAndCloseWin(temp.errormsg);
                return;
            }

            // If another window already edits the same scene, id and docType, that window is
            // brought forward and this one closes before any local file is touched.
            var win = Base.ShowWindow.AfterServicePaperTemplateEditWindows.FirstOrDefault(x => x != this && x.openParam!.openScene == openParam!.openScene && x.openParam!.indexID == openParam!.indexID && x.openParam!.docType == openParam!.docType);
            if (win != null)
            {
                this.Dispatcher.Invoke(() =>
                {
                    win.Show();
                    win.WindowState = WindowState.Normal;
                    win.Activate();
                    this.Close();
                });
                return;
            }
            afterServicePaperTemplateInfo = temp.data;

            // A new template defaults to "未命名模板" and ".docx". An existing one takes its name,
            // extension and history from the server's file info.
            var fileNameText = "未命名模板";
            var ext = ".docx";
            if (openParam.openScene == OpenScene.EditTemplate)
            {
                fileNameText = Path.GetFileNameWithoutExtension(afterServicePaperTemplateInfo.fileInfo.fileinfo.FileName)!;
                ext = afterServicePaperTemplateInfo.fileInfo.fileinfo.FileExt;
                historyList = new ObservableCollection<NetDiskEditHistoryInfo>(afterServicePaperTemplateInfo.fileInfo.history);
            }
            Dispatcher.Invoke(() =>
            {
                FileExt.Text = ext;
                FileNameText.Text = fileNameText;
                // InitTargetRange reads afterServicePaperTemplateInfo, so it runs only after that
                // field is assigned above.
                InitTargetRange();
                fileHistoryList.ItemsSource = historyList;
                if (historyList.Count > 0)
                {
                    // The newest version is preselected. Since nothing was selected before, this
                    // does not fire a version change.
                    fileHistoryList.SelectedItem = historyList[0];
                    historyList[0].IsSelect = true;
                }
                if (openParam.openScene == OpenScene.EditTemplate)
                {
                    if (afterServicePaperTemplateInfo.templateParam.customParamList.Count == 0)
                    {
                        customParamTabItem.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        customParamListBox.ItemsSource = afterServicePaperTemplateInfo.templateParam.customParamList;
                    }
                }
                // The search box is shown only when there are parameters to search.
                printSettingInfo = afterServicePaperTemplateInfo.printSettingInfo!;
                SetPrintParamGroupItemSource(printSettingInfo);
                if (printParamGroupList.Count > 0)
                {
                    PrintParamSearchTextBoxWraper.Visibility = Visibility.Visible;
                }
                else
                {
                    PrintParamSearchTextBoxWraper.Visibility = Visibility.Collapsed;
                    printParamGroupEmptyText.Visibility = Visibility.Collapsed;
                }
            });

            // For indexID 25 and ".docx" the paths are "25_temp.docx", "25.docx" and "25_md5.txt"
            // in the template's local folder.
            var dir = GetLocalFileDir();
            tempFilePath = Path.Combine(dir, openParam.indexID.ToString() + "_temp" + ext);
            cacheFilePath = Path.Combine(dir, openParam.indexID.ToString() + ext);
            md5FilePath = Path.Combine(dir, openParam.indexID.ToString() + "_md5.txt");
            //如果存在暂存在本地的文件，则弹框提示是否载入该文件
            if (File.Exists(tempFilePath))
            {
                // A leftover working copy holds unsaved edits from an earlier session. An
                // exclusive open tests whether another program holds it. If so, the path is
                // cleared so closing will not touch the file, and the window closes.
                FileStream? fs = null;
                try
                {
                    fs = File.Open(tempFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                }
                catch
                {
                    var errMsg = "文件被其他程序占用无法打开，" + tempFilePath;
                    tempFilePath = "";
                    ShowMsgAndCloseWin(errMsg);
                    return;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
                // The prompt runs on the UI thread. OK loads the leftover copy as it is. Cancel
                // reuses the cache copy only when its hash equals the newest history MD5, copying
                // it over the working copy; otherwise the server file is downloaded.
                await this.Dispatcher.Invoke(async () =>
                {
                    if (MessageBox.Show($"存在未保存的文档信息，是否要载入？", "确认", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        await LoadFile(false);
                    }
                    else
                    {
                        if (File.Exists(cacheFilePath))
                        {
                            string cacheFileMd5;
                            if (File.Exists(md5FilePath))
                            {
                                cacheFileMd5 = File.ReadAllText(md5FilePath);
                            }
                            else
                            {
                                cacheFileMd5 = PubManage.GetMD5(cacheFilePath);
                                File.WriteAllText(md5FilePath, cacheFileMd5);
                            }

                            var md5 = "";
                            var history = afterServicePaperTemplateInfo.fileInfo.history;
                            if (history.Count > 0 && !string.IsNullOrEmpty(history[0].FileMD5))
                            {
                                md5 = history[0].FileMD5;
                            }
                            // A cache hash "9e1f…" equal to history[0].FileMD5 "9e1f…" reuses the
                            // cache. An empty history or a missing FileMD5 leaves md5 as "" and
                            // forces a download.
                            if (cacheFileMd5 == md5 && !string.IsNullOrEmpty(md5))
                            {
                                File.Copy(cacheFilePath, tempFilePath, true);
                                await LoadFile(false);
                            }
                            else
                            {
                                await LoadFile(true);
                            }
                        }
                        else
                        {
                            await LoadFile(true);
                        }
                    }
                });
            }
            else
            {
                // With no leftover copy, the same cache-or-download choice is made without asking.
                if (File.Exists(cacheFilePath))
                {
                    string cacheFileMd5;
                    if (File.Exists(md5FilePath))
                    {
                        cacheFileMd5 = File.ReadAllText(md5FilePath);
                    }
                    else
                    {
                        cacheFileMd5 = PubManage.GetMD5(cacheFilePath);
                        File.WriteAllText(md5FilePath, cacheFileMd5);
                    }

                    var md5 = "";
                    var history = afterServicePaperTemplateInfo.fileInfo.history;
                    if (history.Count > 0 && !string.IsNullOrEmpty(history[0].FileMD5))
                    {
                        md5 = history[0].FileMD5;
                    }
                    if (cacheFileMd5 == md5 && !string.IsNullOrEmpty(md5))
                    {
                        File.Copy(cacheFilePath, tempFilePath, true);
                        await LoadFile(false);
                    }
                    else
                    {
                        await LoadFile(true);
                    }
                }
                else
                {
                    await LoadFile(true);
                }
            }
        }

        private async Task LoadFile(bool loadServerFile)
        {
            // false means the working copy is already in place and only the editor needs opening.
            if (loadServerFile)
            {
                switch (openParam!.openScene)
                {
                    // 新增模板时取模板目录下的文件
                    case OpenScene.AddTemplate:
                        // A new template starts from the bundled
                        // "TemplateFile\afterservicepaper{ext}" blank. The cache copy and its hash
                        // are seeded with it, so an untouched copy compares equal on close and is
                        // deleted.
                        string ext = Path.GetExtension(tempFilePath);
                        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TemplateFile", "afterservicepaper" + ext), tempFilePath, true);
                        var md5 = PubManage.GetMD5(tempFilePath);
                        File.WriteAllText(md5FilePath, md5);
                        File.Copy(tempFilePath, cacheFilePath, true);
                        break;
                    case OpenScene.EditTemplate:
                        // If the download fails, the message is already shown and no editor is
                        // opened.
                        if (!await DownLoadServerFile_Template(""))
                        {
                            return;
                        }
                        break;
                }

            }
            OpenEditView();

        }
        private async Task<bool> DownLoadServerFile_Template(string historyMd5)
        {
            // An empty historyMd5 fetches the current version from DownLoadUrl with "size=small"
            // turned into "size=". A non-empty historyMd5 fetches that version through the
            // DownloadByMD5 endpoint with a token and timestamp.
            var fileInfo = afterServicePaperTemplateInfo.fileInfo.fileinfo;
            if (fileInfo.IsLocal)
            {
                // Files in local private storage are refused with a message.
                ShowMsg("暂不支持编辑私有化存储的文件");
                return false;
            }
            string url = fileInfo.DownLoadUrl.Replace("size=small", "size=");
            if (!string.IsNullOrEmpty(historyMd5))
            {
                // ".../Download/x?a=1" is cut at "?" and rewritten to ".../DownloadByMD5/x".
                // filemd5, token and ts are then appended, and the same tick count goes into both
                // the token input and ts.
                url = fileInfo.DownLoadUrl.Substring(0, fileInfo.DownLoadUrl.IndexOf("?"));
                url = url.Replace("/Download/", "/DownloadByMD5/");
                long time = DateTime.Now.Ticks;
                var token = PubManage.GenerateMD5New(string.Format("y{0}an{1}gq{2}", afterServicePaperTemplateInfo.fileInfo.companyid, fileInfo.FileKey, time), true);
                url = string.Format("{0}?filemd5={1}&token={2}&ts={3}", url, historyMd5, token, time);
            }
            var res = await httpClient.GetAsync(url);
            if (!res.IsSuccessStatusCode)
            {
                ShowMsg(await res.Content.ReadAsStringAsync());
                return false;
            }
            // The response body overwrites the working copy.
            using (var fs = new FileStream(tempFilePath, FileMode.Create))
            {
                using (var stream = await res.Content.ReadAsStreamAsync())
                {
                    stream.CopyTo(fs);
                }
            }
            //当前历史记录md5为空的话，补充历史记录md5。主要是压测环境有些数据没同步过来
            //历史记录md5和本地md5文件，只要有一个不为空即可
            if (string.IsNullOrEmpty(historyMd5))
            {
                // For the current version, the server hash is saved to the md5 file and the
                // download is copied to the cache. If history[0] has no MD5, the download is
                // hashed and the hash is written back to the server with UpdateMd5. With no
                // history at all, the downloaded file's own hash is used.
                var history = afterServicePaperTemplateInfo.fileInfo.history;
                string serverMd5;
                if (history.Count > 0)
                {
                    if (string.IsNullOrEmpty(history[0].FileMD5))
                    {
                        serverMd5 = PubManage.GetMD5(tempFilePath);
                        history[0].FileMD5 = serverMd5;
                        await UpdateMd5(history[0].EID, history[0].FileMD5);
                    }
                    else
                    {
                        serverMd5 = history[0].FileMD5;
                    }
                }
                else
                {
                    serverMd5 = PubManage.GetMD5(tempFilePath);
                }
                File.WriteAllText(md5FilePath, serverMd5);
                File.Copy(tempFilePath, cacheFilePath, true);
            }
            else
            {
                // A historical version is kept as "{id}_{md5}{ext}" with its hash file, so
                // ChangeVersion can reuse it without downloading again.
                var dir = GetLocalFileDir(0, 0);
                var ext = Path.GetExtension(tempFilePath);
                var md5FilePath = Path.Combine(dir, openParam!.indexID.ToString() + "_" + historyMd5 + ext);
                var md5TempFilePath = Path.Combine(dir, openParam!.indexID.ToString() + "_" + historyMd5 + "_md5.txt");
                File.WriteAllText(md5TempFilePath, historyMd5);
                File.Copy(tempFilePath, md5FilePath, true);
            }
            return true;
        }
        private async Task<bool> UpdateMd5(int eid, string md5)
        {
            // Posts the history entry id and hash as a form. It returns false and shows the
            // message on an HTTP error or when st is false.
            var url = $"{Constant.Web2Url}/Api/ImageOrFile/UpdateHistory.aspx?uid={mainWindow.userId}";
            var postData = new StringContent($"eid={eid}&md5={md5}", Encoding.UTF8, "application/x-www-form-urlencoded"); // 根据实际服务器要求设置
            HttpResponseMessage response = await httpClient.PostAsync(url, postData);
            var html = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                ShowMsg(html);
                return false;
            }
            ResponseUrlInfo<Object>? temp = JsonConvert.DeserializeObject<ResponseUrlInfo<Object>>(html);
            if (!temp!.st)
            {
                ShowMsg(temp.errormsg);
                return false;
            }
            return true;
        }

        private void OpenEditView()
        {
            // Text documents always open in Notepad through a process, whatever officeType says.
            if (openParam.docType.ToLower() == "txt")
            {
                editProcess = new Process();
                OpenDoc();
                return;
            }

            if (openParam.officeType == "office")
            {
                // With officeType "office", only docType "word" opens an editor, through COM.
                if (openParam.docType.ToLower() == "word")
                {
                    // Under the current user's Word options key, RenderForMonitorDpi is set to 0
                    // when missing or 1; other values are left alone. If the key is absent,
                    // nothing changes.
                    var regLocalCfg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Office\16.0\Word\Options\", true);
                    if (regLocalCfg != null)
                    {
                        if (regLocalCfg.GetValue("RenderForMonitorDpi") == null)
                        {
                            regLocalCfg.SetValue("RenderForMonitorDpi", 0);
                        }
                        else if ((int)regLocalCfg.GetValue("RenderForMonitorDpi") == 1)
                        {
                            regLocalCfg.SetValue("RenderForMonitorDpi", 0);
                        }
                    }
                    // Creates the COM object with the given CLSID as a Word Application and opens
                    // the working copy at 100% zoom.
                    wordApp = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046")));
                    wordDoc = wordApp.Documents.Open(tempFilePath);
                    wordDoc.ActiveWindow.ActivePane.View.Zoom.Percentage = 100;
                    this.Dispatcher.Invoke(() =>
                    {
                        // On the UI thread, Word's window is re-parented into the host and shown
                        // with command 3 (SW_MAXIMIZE). Its state is set to normal at 0,0 and then
                        // maximized, and ReSetWindow sizes it. editProcess is null here, so
                        // ReSetWindow uses the no-process offsets.
                        editWindowHwnd = (IntPtr)wordApp.ActiveWindow.Hwnd;
                        SetParent(editWindowHwnd, parent.Handle);
                        wordApp.Visible = true;
                        ShowWindow(editWindowHwnd, 3);
                        wordApp.ActiveWindow.WindowState = Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateNormal;
                        wordApp.ActiveWindow.Left = 0;
                        wordApp.ActiveWindow.Top = 0;
                        wordApp.ActiveWindow.WindowState = Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateMaximize;
                        ReSetWindow();
                    });
                }
            }
            else
            {
                // Any other officeType, such as WPS, runs as an external process started by
                // OpenDoc.
                editProcess = new Process();
                OpenDoc();
            }
        }

        /// <summary>
        /// 刷新上级窗口数据
        /// </summary>
        private void RefreshParent()
        {
            // Calls "{saveCallBackFunc}()" in the opener's PubWindow found by ID. Nothing runs
            // when either name is empty or that window is no longer open.
            switch (openParam.openScene)
            {
                case OpenScene.AddTemplate:
                case OpenScene.EditTemplate:
                    if (!string.IsNullOrEmpty(openParam.parentWindowName) && !string.IsNullOrEmpty(openParam.saveCallBackFunc))
                    {
                        Base.ShowWindow.PubWindows.FirstOrDefault(x => x.ID == openParam.parentWindowName)?.execJs(openParam.saveCallBackFunc + "()");
                    }
                    break;
            }
        }


        private async Task<bool> SaveTemplate(int templateID, string fileName, WordProcessHelper.FileTemplateParamInfo templateParam)
        {
            // Posts the template settings as JSON. templateName drops the extension, operation is
            // "add" or "edit", and ids and labels are comma-joined in the same order, for example
            // "3,7" and "A,B", which InitTargetRange later splits by position.
            string url = Constant.Web2Url + "/Api/AfterServicePaperTemplate/SaveTemplate.aspx";
            var postData = new StringContent(JsonConvert.SerializeObject(new
            {
                userid = mainWindow.userIdSec,
                templateID,
                templateName = Path.GetFileNameWithoutExtension(fileName),
                templatePrintParam = templateParam,
                operation = openParam.openScene == OpenScene.AddTemplate ? "add" : "edit",
                viewTargetRange,
                viewTargetRangeIDList = string.Join(",", viewTargetRangeList.Select(m => m.key)),
                viewTargetRangeNameList = string.Join(",", viewTargetRangeList.Select(m => m.label)),
                editTargetRange,
                editTargetRangeIDList = string.Join(",", editTargetRangeList.Select(m => m.key)),
                editTargetRangeNameList = string.Join(",", editTargetRangeList.Select(m => m.label))
            }), Encoding.UTF8, "application/json"); // 根据实际服务器要求设置
            HttpResponseMessage response = await httpClient.PostAsync(url, postData);
            var html = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                ShowMsg(html);
                return false;
            }
            ResponseUrlInfo<Object>? temp = JsonConvert.DeserializeObject<ResponseUrlInfo<Object>>(html);
            if (!temp!.st)
            {
                ShowMsg(temp.errormsg);
                return false;
            }
            return true;
        }
        private async Task<bool> UploadEditFile(string fileName, string newMd5)
        {
            // Sends the whole working copy as multipart form data. The file key, new MD5, company
            // id and lower-case extension go with it so the server can attach the content to the
            // existing file.
            var file = File.ReadAllBytes(tempFilePath);
            var ext = Path.GetExtension(tempFilePath).ToLower();
            var formData = new MultipartFormDataContent();
            formData.Add(new ByteArrayContent(file), "file", fileName);
            formData.Add(new StringContent(afterServicePaperTemplateInfo.fileInfo.fileinfo.FileKey), "filekey");
            formData.Add(new StringContent(newMd5), "filemd5");
            formData.Add(new StringContent(afterServicePaperTemplateInfo.fileInfo.companyid.ToString()), "companyid");
            formData.Add(new StringContent(ext), "ext");
            // 定义 URL
            var url = Constant.NetDiskApi + "/FileUpload2/UploadEditFile";
            HttpResponseMessage response = await httpClient.PostAsync(url, formData);
            var html = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                ShowMsg(html);
                return false;
            }
            ResponseUrlInfo<Object>? temp = JsonConvert.DeserializeObject<ResponseUrlInfo<Object>>(html);
            if (!temp!.st)
            {
                ShowMsg(temp.errormsg);
                return false;
            }
            return true;
        }

        private async Task<bool> AddHistory(string md5, long size, string remark)
        {
            // The body and the URL-encoded remark both use gb2312. The response carries the
            // updated history list, which replaces historyList and is rebound to the list box.
            var postData = new StringContent($"fid={openParam.indexID}&md5={md5}&size={size}&remark={HttpUtility.UrlEncode(remark, System.Text.Encoding.GetEncoding("gb2312"))}", System.Text.Encoding.GetEncoding("gb2312"), "application/x-www-form-urlencoded"); // 根据实际服务器要求设置
            var url = $"{Constant.Web2Url}/Api/ImageOrFile/AddHistory.aspx?uid={mainWindow.userId}";
            HttpResponseMessage response = await httpClient.PostAsync(url, postData);
            var html = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                ShowMsg(html);
                return false;
            }
            ResponseUrlInfo<List<NetDiskEditHistoryInfo>>? temp = JsonConvert.DeserializeObject<ResponseUrlInfo<List<NetDiskEditHistoryInfo>>>(html);
            if (!temp!.st)
            {
                ShowMsg(temp.errormsg);
                return false;
            }
            historyList = new ObservableCollection<NetDiskEditHistoryInfo>(temp.data);
            fileHistoryList.ItemsSource = historyList;
            return true;
        }

        private void InitTargetRange()
        {
            // Any editTargetRange other than -1 checks the box. When it is unchecked, the handler
            // is called directly to hide the edit controls and set editTargetRange to -1.
            addEditTargeRangeCkb.IsChecked = afterServicePaperTemplateInfo.editTargetRange != -1;
            if (addEditTargeRangeCkb.IsChecked == false)
            {
                addEditTargeRangeCkb_Checked(null, null);
            }
            viewTargetRange = afterServicePaperTemplateInfo.viewTargetRange;
            int index = 0;
            // Codes map to radio positions 0→0, 1→1, 2→3 and 3→2. The radio buttons are ordered
            // differently from the codes.
            switch (viewTargetRange)
            {
                case 0:
                    index = 0;
                    break;
                case 1:
                    index = 1;
                    break;
                case 2:
                    index = 3;
                    break;
                case 3:
                    index = 2;
                    break;
            }
            ((RadioButton)viewTargetRangeGroup.Items[index]).IsChecked = true;
            // The list is filled only after the radio button is checked, because the Checked
            // handler clears it.
            if (!string.IsNullOrEmpty(afterServicePaperTemplateInfo.viewTargetRangeIDList))
            {
                var keys = afterServicePaperTemplateInfo.viewTargetRangeIDList.Split(',');
                var vals = afterServicePaperTemplateInfo.viewTargetRangeNameList.Split(',');
                // Math.Min stops uneven lists from going out of range: ids "1,2,3" with names
                // "A,B" give two items.
                var count = Math.Min(keys.Length, vals.Length);
                for (var i = 0; i < count; i++)
                {
                    viewTargetRangeList.Add(new TargetRangeItem
                    {
                        key = keys[i],
                        label = vals[i]
                    });
                }
            }
            viewTargetRangeItemsCtl.ItemsSource = viewTargetRangeList;

            editTargetRange = afterServicePaperTemplateInfo.editTargetRange;
            // -1 stays for codes outside 0–3, including -1 itself, and then no edit radio button
            // is checked.
            index = -1;
            switch (editTargetRange)
            {
                case 0:
                    index = 0;
                    break;
                case 1:
                    index = 1;
                    break;
                case 2:
                    index = 3;
                    break;
                case 3:
                    index = 2;
                    break;
            }
            if (index != -1)
            {
                ((RadioButton)editTargetRangeGroup.Items[index]).IsChecked = true;
            }
            if (!string.IsNullOrEmpty(afterServicePaperTemplateInfo.editTargetRangeIDList))
            {
                var keys = afterServicePaperTemplateInfo.editTargetRangeIDList.Split(',');
                var vals = afterServicePaperTemplateInfo.editTargetRangeNameList.Split(',');
                var count = Math.Min(keys.Length, vals.Length);
                for (var i = 0; i < count; i++)
                {
                    editTargetRangeList.Add(new TargetRangeItem
                    {
                        key = keys[i],
                        label = vals[i]
                    });
                }
            }
            editTargetRangeItemsCtl.ItemsSource = editTargetRangeList;
        }
        private void SetPrintParamGroupItemSource(PrintSettingInfo printSettingInfo)
        {
            // Builds one flat list. Each form adds a title and "{Table-Field}" entries, and forms
            // with tableID 12302 use "{Field}" with no table prefix. Only the first group overall
            // is expanded with its children visible; index runs on into the sub-tables, so with no
            // forms the first sub-table is expanded.
            allPrintParamGroupList.Clear();
            printParamGroupList.Clear();
            var index = 0;
            foreach (var item in printSettingInfo.forms)
            {
                var tableText = item.tableText;
                PrintParamInfo paramInfo = new PrintParamInfo() { Text = tableText, Type = "forms", TableID = item.tableID, TableText = tableText, IsGroupTitle = true, IsExpanded = index == 0 };
                allPrintParamGroupList.Add(paramInfo);
                printParamGroupList.Add(paramInfo);
                foreach (var field in item.fields)
                {
                    paramInfo = new PrintParamInfo() { Text = "{" + (12302 == item.tableID ? "" : tableText + "-") + field.Text + "}", FieldName = field.FieldName, Type = "forms", TableID = item.tableID, TableText = tableText };
                    allPrintParamGroupList.Add(paramInfo);
                    if (index == 0)
                    {
                        printParamGroupList.Add(paramInfo);
                    }
                }
                index++;
            }
            // When exactly one sub-table's name ends with "产品", that table's placeholders use "产品"
            // as the prefix. Tables "维修产品" and "配件" give "{产品-型号}" and "{配件-型号}".
            var isSingleProductForm = printSettingInfo.tables.Count(m => m.tableText.EndsWith("产品")) == 1;
            foreach (var item in printSettingInfo.tables)
            {
                var tableText = item.tableText;
                PrintParamInfo paramInfo = new PrintParamInfo() { Text = tableText, Type = "tables", TableID = item.tableID, TableText = tableText, IsGroupTitle = true, IsExpanded = index == 0 };
                allPrintParamGroupList.Add(paramInfo);
                printParamGroupList.Add(paramInfo);
                //添加序号占位符
                var tableName = (isSingleProductForm && tableText.EndsWith("产品")) ? "产品" : tableText;
                // Each sub-table also gets a row-number placeholder "{name-序号}" with FieldName
                // "{tableID}-RowNum".
                paramInfo = new PrintParamInfo() { Text = "{" + tableName + "-序号}", FieldName = $"{item.tableID}-RowNum", Type = "tables", TableID = item.tableID, TableText = tableText };
                allPrintParamGroupList.Add(paramInfo);
                if (index == 0)
                {
                    printParamGroupList.Add(paramInfo);
                }
                foreach (var field in item.fields)
                {
                    paramInfo = new PrintParamInfo() { Text = "{" + tableName + "-" + field.Text + "}", FieldName = field.FieldName, Type = "tables", TableID = item.tableID, TableText = tableText };
                    allPrintParamGroupList.Add(paramInfo);
                    if (index == 0)
                    {
                        printParamGroupList.Add(paramInfo);
                    }
                }
                index++;
            }
            printParamGroupListBox.ItemsSource = printParamGroupList;
        }
        private WordProcessHelper.PrintModelRequestInfo GetPrintModelRequestInfo(List<string> paramList, bool isShortTableText)
        {
            // Turns the placeholders found in the document into the print model. Form fields go
            // into Fields, and sub-table fields are grouped into one SubTables entry per TableID
            // and TableText, created on first use. Matching ignores case.
            WordProcessHelper.PrintModelRequestInfo printModel = new WordProcessHelper.PrintModelRequestInfo()
            {
                IsShortTableText = isShortTableText
            };
            Action<PrintParamInfo, string, string> addPrintModel = (item, fieldName, fieldText) =>
            {
                if (item.Type == "forms")
                {
                    printModel.Fields.Add(new WordProcessHelper.PrintModelRequestFieldInfo()
                    {
                        FieldName = fieldName,
                        FieldText = fieldText
                    });
                }
                else if (item.Type == "tables")
                {
                    var subTableModel = printModel.SubTables.FirstOrDefault(m => m.TableID == item.TableID && m.TableText == item.TableText);
                    if (subTableModel == null)
                    {
                        subTableModel = new WordProcessHelper.PrintModelSubTableInfo()
                        {
                            TableID = item.TableID,
                            TableText = item.TableText
                        };
                        printModel.SubTables.Add(subTableModel);
                    }
                    subTableModel.Fields.Add(new WordProcessHelper.PrintModelRequestFieldInfo()
                    {
                        FieldName = fieldName,
                        FieldText = fieldText
                    });
                }
            };
            foreach (var item in allPrintParamGroupList)
            {
                if (item.IsGroupTitle)
                    continue;
                //判断表单
                var text = item.Text;
                if (paramList.Contains(text, StringComparer.OrdinalIgnoreCase))
                {
                    addPrintModel(item, item.FieldName, text);
                }
                //判断大小写
                text = item.Text.TrimEnd('}') + "-大写}";
                if (paramList.Contains(text, StringComparer.OrdinalIgnoreCase))
                {
                    addPrintModel(item, item.FieldName.EndsWith("-") ? item.FieldName : item.FieldName + "__MoneyChn", text);
                }
            }
            //电子签名
            var signaturelist = allPrintParamGroupList.FirstOrDefault(m => m.FieldName.ToLower() == "1009-signaturelist");
            if (signaturelist != null)
            {
                if (!printModel.Fields.Any(m => m.FieldName == signaturelist.FieldName))
                {
                    var imageBytes = Utils.LoadEmbeddedImage("images/signature.png");
                    if (wordProcessHelper.IsExistsImage(tempFilePath, imageBytes))
                    {
                        printModel.Fields.Add(new WordProcessHelper.PrintModelRequestFieldInfo()
                        {
                            FieldName = signaturelist.FieldName,
                            FieldText = signaturelist.Text
                        });
                    }
                }
            }
            return printModel;
        }
        private async Task ChangeVersion(string md5, bool first)
        {
            // Marks only the chosen version as selected, then saves and closes the current editor
            // before overwriting the working copy.
            afterServicePaperTemplateInfo.fileInfo.history.ForEach(p => p.IsSelect = (md5 == p.FileMD5));
            ShowLoading();
            await CloseDoc();
            // The newest version reuses the cache copy when its hash matches history[0].FileMD5,
            // and is downloaded otherwise.
            if (first)
            {
                if (File.Exists(cacheFilePath))
                {
                    string serverMd5;
                    if (File.Exists(md5FilePath))
                    {
                        serverMd5 = File.ReadAllText(md5FilePath);
                    }
                    else
                    {
                        serverMd5 = PubManage.GetMD5(cacheFilePath);
                        File.WriteAllText(md5FilePath, serverMd5);
                    }

                    var md5Temp = "";
                    var history = afterServicePaperTemplateInfo.fileInfo.history;
                    if (history.Count > 0 && !string.IsNullOrEmpty(history[0].FileMD5))
                    {
                        md5Temp = history[0].FileMD5;
                    }
                    if (serverMd5 == md5Temp && !string.IsNullOrEmpty(md5Temp))
                    {
                        File.Copy(cacheFilePath, tempFilePath, true);
                    }
                    else
                    {
                        if (!await DownLoadServerFile_Template(""))
                        {
                            HideLoading();
                            return;
                        }
                    }
                }
                else
                {
                    if (!await DownLoadServerFile_Template(""))
                    {
                        HideLoading();
                        return;
                    }
                }
            }
            else
            {
                // An older version reuses its "{id}_{md5}{ext}" copy when that copy's stored or
                // computed hash equals the requested MD5. Otherwise it is downloaded by MD5. On
                // any download failure the overlay is hidden and the editor stays closed.
                var dir = GetLocalFileDir(0, 0);
                var ext = Path.GetExtension(tempFilePath);
                var md5FilePath = Path.Combine(dir, openParam.indexID.ToString() + "_" + md5 + ext);
                var md5TempFilePath = Path.Combine(dir, openParam.indexID.ToString() + "_" + md5 + "_md5.txt");
                if (File.Exists(md5FilePath))
                {
                    string serverMd5;
                    if (File.Exists(md5TempFilePath))
                    {
                        serverMd5 = File.ReadAllText(md5TempFilePath);
                    }
                    else
                    {
                        serverMd5 = PubManage.GetMD5(md5FilePath);
                        File.WriteAllText(md5TempFilePath, serverMd5);
                    }
                    if (serverMd5 == md5)
                    {
                        File.Copy(md5FilePath, tempFilePath, true);
                    }
                    else
                    {
                        if (!await DownLoadServerFile_Template(md5))
                        {
                            HideLoading();
                            return;
                        }
                    }
                }
                else
                {
                    if (!await DownLoadServerFile_Template(md5))
                    {
                        HideLoading();
                        return;
                    }
                }
            }
            // Reopens the editor on the refreshed working copy, reusing the existing process
            // object or Word application.
            OpenDoc();
            HideLoading();
        }

        /// <summary>
        /// 模拟键盘按下保存按钮
        /// </summary>
        private void SaveKey()
        {
            // The sequence is Ctrl down, S down, Ctrl up, S up, where flag 2 means key release.
            // The keys go to the foreground window, which is why callers focus the editor first.
            keybd_event(vbKeyControl, 0, 0, 0);
            keybd_event(vbKeyS, 0, 0, 0);
            keybd_event(vbKeyControl, 0, 2, 0);
            keybd_event(vbKeyS, 0, 2, 0);
        }
        private void ShowMsg(string msg)
        {
            // Marshals to the UI thread, so it can be called from the loading task or from async
            // continuations.
            this.Dispatcher.Invoke(() =>
            {
                callbackManager.ShowErrorInfo(msg, 3000);
            });
        }

        /// <summary>
        /// 错误提示并关闭窗口
        /// </summary>
        /// <param name="msg"></param>
        private void ShowMsgAndCloseWin(string msg)
        {
            this.Dispatcher.Invoke(() =>
            {
                callbackManager.ShowErrorInfo(msg, 3000);
                this.Close();
            });
        }
        /// <summary>
        /// 打开Loading
        /// </summary>
        private void ShowLoading()
        {
            // Shows the overlay, disables Save and disables every placeholder link until
            // HideLoading undoes all three.
            this.Dispatcher.Invoke(() =>
            {
                LoadingBorder.Visibility = Visibility.Visible;
                SaveButton.IsEnabled = false;
                allPrintParamGroupList.ForEach(m => m.IsEnabled = false);
            });
        }
        /// <summary>
        /// 关闭Loading
        /// </summary>
        private void HideLoading()
        {
            this.Dispatcher.Invoke(() =>
            {
                LoadingBorder.Visibility = Visibility.Collapsed;
                SaveButton.IsEnabled = true;
                allPrintParamGroupList.ForEach(m => m.IsEnabled = true);
            });
        }
        private void OpenDoc()
        {
            // Notepad opens the file with a " /n" argument, maximized, through the existing
            // editProcess object.
            var ext = Path.GetExtension(tempFilePath).ToLower();
            if (ext.ToLower() == ".txt")
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.Arguments = "\"" + tempFilePath + "\" /n";
                info.FileName = "notepad.exe";
                info.WindowStyle = ProcessWindowStyle.Maximized;
                editProcess!.StartInfo = info;
                OpenProcess();
                return;
            }

            // WPS is started from wpsPath with the file and " /n". For .doc and .docx, the
            // WPS.Doc.6 and WPS.Docx.6 open commands under HKCR get ' "/n"' appended once. The
            // IndexOf check stops a second append.
            if (openParam.officeType.ToLower() == "wps")
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.Arguments = "\"" + tempFilePath + "\" /n";
                info.FileName = openParam.wpsPath;
                RegistryKey? docKey = null;
                RegistryKey? docxKey = null;
                if (ext == ".doc" || ext == ".docx")
                {
                    docKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"WPS.Doc.6\shell\open\command", true);
                    docxKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"WPS.Docx.6\shell\open\command", true);
                }
                if (docKey != null)
                {
                    var s = docKey.GetValue("")?.ToString() ?? string.Empty;
                    if (!string.IsNullOrEmpty(s) && s.IndexOf(" \"/n\"") == -1)
                        docKey.SetValue("", s + " \"/n\"");
                }
                if (docxKey != null)
                {
                    var s = docxKey.GetValue("")?.ToString() ?? string.Empty;
                    if (!string.IsNullOrEmpty(s) && s.IndexOf(" \"/n\"") == -1)
                        docxKey.SetValue("", s + " \"/n\"");
                }
                editProcess!.StartInfo = info;
                OpenProcess();
                return;
            }

            if (ext == ".doc" || ext == ".docx")
            {
                // The Word branch opens the working copy in the Word application already running,
                // as after CloseDoc in ChangeVersion.
                wordDoc = wordApp!.Documents.Open(tempFilePath);
            }
        }
        private void OpenProcess()
        {
            Dispatcher.Invoke(() =>
            {
                // Starts the editor on the UI thread and polls MainWindowHandle every 100 ms until
                // a window appears or the process exits. The window is then re-parented into the
                // host, shown with command 3 and sized to the cell.
                editProcess!.Start();
                // 编辑器交给已有实例或未开窗口就退出时不再等待
                while (editWindowHwnd == IntPtr.Zero && !editProcess.HasExited)
                {
                    Thread.Sleep(100);
                    editWindowHwnd = editProcess.MainWindowHandle;
                }
                SetParent(editWindowHwnd, parent.Handle);
                ShowWindow(editWindowHwnd, 3);
                ReSetWindow();
            });
        }
        /// <summary>
        /// Same flush sequence as saving: an external editor gets Ctrl+S and a close request and is
        /// waited on. A Word document is saved and closed but keeps its reference until OpenDoc
        /// replaces it.
        /// </summary>
        private async Task CloseDoc()
        {
            //打开编辑器的情况
            if (editProcess != null && !editProcess.HasExited)
            {
                SwitchToThisWindow(editWindowHwnd, true);
                SaveKey();
                ShowLoading();
                await Task.Delay(300);
                editProcess.CloseMainWindow();
                editProcess.WaitForExit();
                await Task.Delay(200);
                editWindowHwnd = IntPtr.Zero;
            }
            else
            {
                var ext = Path.GetExtension(tempFilePath).ToLower();
                // 外部编辑器已退出时没有 wordDoc
                if ((ext == ".doc" || ext == ".docx") && wordDoc != null)
                {
                    wordDoc.Save();
                    wordDoc.Close();
                }
            }
        }

        private void CloseOfficeDoc()
        {
            // Each step's exceptions are ignored, so the field always ends up null. The garbage
            // collection and finalizer wait let remaining COM references go.
            if (wordDoc != null)
            {
                try
                {
                    wordDoc!.Close();
                }
                catch (Exception)
                {

                }
                finally
                {
                    try
                    {
                        Marshal.ReleaseComObject(wordDoc);
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        wordDoc = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }
            }
        }
        private void CloseOfficeApp()
        {
            // Quits Word, releases its COM object and clears the field, with the same
            // ignore-and-continue handling as CloseOfficeDoc.
            if (wordApp != null)
            {
                try
                {
                    wordApp!.Quit();
                }
                catch (Exception)
                {
                }
                finally
                {
                    try
                    {
                        Marshal.ReleaseComObject(wordApp);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        wordApp = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }
            }
        }
        /// <summary>
        /// 处理异常信息
        /// </summary>
        /// <param name="t"></param>
        private void HandleException(Task t)
        {
            // Runs as the continuation of the loading task. Only a faulted task is handled: its
            // flattened inner exception is logged, init is cleared so the window can be closed,
            // the overlay is hidden and the message is shown.
            if (t.IsFaulted)
            {
                var ex = t.Exception!.Flatten().InnerException!;
                Utils.WriteLog(ex.ToString());
                init = false;
                HideLoading();
                this.Dispatcher.Invoke(() =>
                {
                    callbackManager.ShowErrorInfo(ex.Message, 3000);
                });
            }
        }
    }
}
