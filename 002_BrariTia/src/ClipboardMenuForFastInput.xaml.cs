/*
 * A topmost popup window with no taskbar entry that works alongside the main window. It tracks
 * whether the pointer is over it and gives its Label buttons a hover colour scheme. One button
 * hides the popup and brings the main window forward. The constructor keeps the MainWindow
 * reference that SetMainWindowTop later shows, restores and activates.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrariTia
{
    /// <summary>
    /// ClipboardMenuForFastInput.xaml 的交互逻辑
    /// </summary>
    public partial class ClipboardMenuForFastInput : Window
    {
        /// <summary>
        /// True while the pointer is over this window. The enter and leave handlers set and clear
        /// it, and the hide button also clears it.
        /// </summary>
        public bool mouseIn;
        public bool isNeedSearch = true;   //指示是否需要联动检索
        public MainWindow mainWindow;
        /// <summary>
        /// Staying out of the taskbar and on top lets the popup float over other windows.
        /// </summary>
        public ClipboardMenuForFastInput(MainWindow mainWindowInput)
        {
            InitializeComponent();

            this.ShowInTaskbar = false;
            this.Topmost = true;
            mainWindow = mainWindowInput;

            InitSetting();
        }
        public void InitSetting()
        {
        }


        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseIn = true;
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseIn = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {


        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            // The flag is cleared before hiding so it does not stay true once the window is no
            // longer shown.
            mouseIn = false;
            this.Hide();
            SetMainWindowTop();
        }

        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //跳转至官网
            PubManage.OpenInBrowers("https://www.crm-vendor.example/");
        }
        /// <summary>
        /// Runs in this order: a hidden main window is made visible, a minimized one is restored,
        /// and then it is activated, so activation acts on a shown, normal-sized window.
        /// </summary>
        private void SetMainWindowTop()
        {
            if (this.mainWindow.Visibility == System.Windows.Visibility.Hidden)
            {
                this.mainWindow.Visibility = System.Windows.Visibility.Visible;
            }
            if (this.mainWindow.WindowState == WindowState.Minimized)
            {
                SystemCommands.RestoreWindow(this.mainWindow);
            }
            this.mainWindow.Activate();
        }
        /// <summary>
        /// Enabled labels get a light-blue background (#ecf5ff), blue text (#409eff) and a hand
        /// cursor. Disabled labels keep their colours and only get a No cursor. This handler fires
        /// on every move, and each call builds new brushes.
        /// </summary>
        private void Btn_MouseMove(object sender, MouseEventArgs e)
        {
            var item = sender as System.Windows.Controls.Label;
            if (item.IsEnabled)
            {
                item.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#ecf5ff"));
                item.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#409eff"));
                item.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else
            {
                item.Cursor = System.Windows.Input.Cursors.No;
            }
        }

        /// <summary>
        /// This resets the same white background and grey text (#606266) that Btn_Loaded sets, so
        /// leaving a label returns it to its starting look.
        /// </summary>
        private void Btn_MouseLeave(object sender, MouseEventArgs e)
        {
            var item = sender as System.Windows.Controls.Label;
            if (item.IsEnabled)
            {
                item.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#fff"));
                item.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#606266"));
                item.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else
            {
                item.Cursor = System.Windows.Input.Cursors.No;
            }
        }

        /// <summary>
        /// Sets each label's starting colours to match what Btn_MouseLeave restores.
        /// </summary>
        private void Btn_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Label).Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#fff"));
            (sender as System.Windows.Controls.Label).Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#606266"));
    }
    }
}
