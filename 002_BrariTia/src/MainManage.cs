namespace BrariTia
{
    /// <summary>
    /// 主窗口的文件任务：页面下载与待上传的文件进入上传下载列表
    /// </summary>
    public class MainManage
    {
        private MainWindow mainWindow;

        public MainManage(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
        }

        /// <summary>
        /// 页面下载的进度（百分比）与文件大小
        /// </summary>
        public void AddDownLoad(string filePath, long percent, long totalBytes)
        {
            FileUpDownHelper.getInstance(mainWindow).AddDownLoad(filePath, percent, totalBytes);
        }

        /// <summary>
        /// 登录程序交来的文件（右键菜单、选择文件）；toPhone 为“在手机上打开”
        /// </summary>
        public void AddUpload(string filePath, bool toPhone)
        {
            FileUpDownHelper.getInstance(mainWindow).AddUpload(filePath, toPhone);
        }
    }
}
