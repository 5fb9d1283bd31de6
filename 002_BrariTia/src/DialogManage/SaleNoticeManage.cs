/*
 * Methods the sale-notice page can call through its host object: close its window or open a link
 * in the browser.
 */
using System.Runtime.InteropServices;
using BrariTia.Dialog;

namespace BrariTia.DialogManage
{
    /// <summary>
    /// 销售通知页面（winformBrower）调用客户端
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SaleNoticeManage
    {
        private SaleNoticeWindow window;

        public SaleNoticeManage(SaleNoticeWindow _window)
        {
            window = _window;
        }

        public void Close()
        {
            // Close is marshalled onto the window's thread, whatever thread the page call arrives
            // on.
            window.Dispatcher.Invoke(window.Close);
        }

        public void OpenInBrowers(string url)
        {
            PubManage.OpenInBrowers(url);
        }
    }
}
