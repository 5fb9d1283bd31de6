/*
 * Static references to open windows, reachable from any code; FileUpDownHelper, for one, updates
 * the upload list only while UpDownListWindow is set.
 */
using System.Collections.Generic;
using BrariTia.Dialog;
using BrariTia.SubWin.Print;
using BrariTia.SubWin.Upload;

namespace BrariTia.Base
{
    /// <summary>
    /// 已打开的窗口
    /// </summary>
    public class ShowWindow
    {
        public static MainWindow MainWindow;
        /// <summary>
        /// Lists are used for window kinds that can have several instances.
        /// </summary>
        public static List<PubWindow> PubWindows = new List<PubWindow>();
        public static List<AfterServicePaperTemplateEditWindow> AfterServicePaperTemplateEditWindows = new List<AfterServicePaperTemplateEditWindow>();
        public static CallWindow CallWindow;
        public static ImWindow ImWindow;
        public static MinCall MinCall;
        public static UpDownListWindow UpDownListWindow;
        public static PrintListWindow PrintListWindow;
        public static AppNotification AppNotification;
    }
}
