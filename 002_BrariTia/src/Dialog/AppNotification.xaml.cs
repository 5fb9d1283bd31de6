/*
 * A notification bar: Init sets the text and picks an icon and colour by type, then starts a timer
 * that closes the hosting window when it fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using BrariTia.Entity;

namespace BrariTia.Dialog
{
    /// <summary>
    /// 消息提示（MessageHelper 显示）：类型 success、warning、danger，duration 毫秒后关闭
    /// </summary>
    public partial class AppNotification : Border
    {
        public AppNotificationInfo info;
        private DispatcherTimer timer;

        public AppNotification(AppNotificationInfo _info)
        {
            InitializeComponent();
            info = _info;
            Init();
        }

        public void Init()
        {
            MessageText.Text = info.message;
            switch (info.type)
            {
                case "success":
                    TypeText.Text = "✔";
                    TypeText.Foreground = new SolidColorBrush(Color.FromRgb(0x67, 0xC2, 0x3A));
                    break;
                case "warning":
                    TypeText.Text = "!";
                    TypeText.Foreground = new SolidColorBrush(Color.FromRgb(0xE6, 0xA2, 0x3C));
                    break;
                // Covers "danger" and any other or missing type.
                default:
                    TypeText.Text = "✖";
                    TypeText.Foreground = new SolidColorBrush(Color.FromRgb(0xF5, 0x6C, 0x6C));
                    break;
            }
            // Init may run again on the same control; the old timer is stopped so only the newest
            // duration applies.
            timer?.Stop();
            // A zero or negative duration means 3000 ms.
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(info.duration > 0 ? info.duration : 3000) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                // Closes whatever window hosts this border; nothing happens if it isn't in one.
                Window.GetWindow(this)?.Close();
            };
            timer.Start();
        }
    }
}
