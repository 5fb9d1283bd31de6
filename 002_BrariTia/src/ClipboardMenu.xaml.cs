/*
 * A small topmost menu for a copied phone number: one item dials the number through the main page,
 * and the other only brings the main window up.
 */
using System.Windows;
using System.Windows.Input;
using BrariTia.ClientEnum;

namespace BrariTia
{
    /// <summary>
    /// 复制号码后的菜单：拨打、打开主界面（同 ClipboardMenuForFastInput）
    /// </summary>
    public partial class ClipboardMenu : Window
    {
        /// <summary>
        /// Tracks whether the pointer is over the menu; both items clear it before hiding.
        /// </summary>
        public bool mouseIn;
        public MainWindow mainWindow;

        public ClipboardMenu(MainWindow mainWindowInput)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.Topmost = true;
            mainWindow = mainWindowInput;
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseIn = true;
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseIn = false;
        }

        private void Call_Click(object sender, MouseButtonEventArgs e)
        {
            mouseIn = false;
            this.Hide();
            mainWindow.ShowMain();
            // The number goes through JSON serialization, so it lands in the script as a quoted
            // literal and quotes inside it can't end the argument.
            mainWindow.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.callPhone(" + Newtonsoft.Json.JsonConvert.SerializeObject(phoneNumber.Content) + ")");
        }

        private void ShowMain_Click(object sender, MouseButtonEventArgs e)
        {
            mouseIn = false;
            this.Hide();
            mainWindow.ShowMain();
        }
    }
}
