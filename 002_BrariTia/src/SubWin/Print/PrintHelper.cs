/*
 * A singleton that builds the print list page's data from PrintService for the current user and
 * company. GetPrintListData returns one page of jobs, 20 per page, together with the total and the
 * count for each status, as one anonymous object.
 */
using BrariTia.Services;

namespace BrariTia.SubWin.Print
{
    /// <summary>
    /// 打印队列（PrintService）给打印列表页面的数据
    /// </summary>
    public class PrintHelper
    {
        private static PrintHelper _instance;
        private MainWindow mainWindow;
        public const int PageSize = 20;

        private PrintHelper(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
        }

        /// <summary>
        /// Created on the first call and kept; the main window passed in later calls is ignored.
        /// </summary>
        public static PrintHelper getInstance(MainWindow _mainWindow)
        {
            if (_instance == null)
            {
                _instance = new PrintHelper(_mainWindow);
            }
            return _instance;
        }

        /// <summary>
        /// 当前用户的打印列表第 pageIndex 页及各状态的数量
        /// </summary>
        public object GetPrintListData(int pageIndex)
        {
            // A missing company or user id is passed as 0.
            int companyID = mainWindow.companyId ?? 0;
            int userID = mainWindow.userId ?? 0;
            PrintService.GetPrintCountInfo(companyID, userID, out int totalCount, out int waitingCount, out int printingCount, out int failCount, out int successCount, out int pauseCount);
            return new
            {
                list = PrintService.GetPrintList(companyID, userID, PageSize, pageIndex),
                pageIndex = pageIndex,
                totalCount = totalCount,
                waitingCount = waitingCount,
                printingCount = printingCount,
                failCount = failCount,
                successCount = successCount,
                pauseCount = pauseCount
            };
        }
    }
}
