/*
 * Shows an in-app notification with a type string ("danger", "warning" or "success" from the three
 * shortcuts) and a duration that defaults to 3000. ShowMessage runs synchronously on the main
 * window's dispatcher, so it can be called from any thread. It reuses one AppNotification held in
 * ShowWindow.AppNotification: the notification is created on first use, and after that it is given
 * the new info and Init() before each fading Notification.Show.
 */
using HandyControl.Controls;
using HandyControl.Data;
using BrariTia.Base;
using BrariTia.Dialog;
using BrariTia.Entity;

namespace BrariTia.Helper
{
    public class MessageHelper
    {
        public static void ShowErrorInfo(string message, int duration = 3000)
        {
            ShowInfo("danger", message, duration);
        }
        public static void ShowWarningInfo(string message, int duration = 3000)
        {
            ShowInfo("warning", message, duration);
        }
        public static void ShowSuccessInfo(string message, int duration = 3000)
        {
            ShowInfo("success", message, duration);
        }

        public static void ShowInfo(string type, string message, int duration = 3000)
        {
            AppNotificationInfo appInfo = new AppNotificationInfo
            {

                message = message,
                type = type,
                duration = duration
            };
            ShowMessage(appInfo);
        }

        public static void ShowMessage(AppNotificationInfo appInfo)
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(delegate ()
            {
                if (ShowWindow.AppNotification == null)
                {
                    ShowWindow.AppNotification = new AppNotification(appInfo);
                }
                else
                {
                    ShowWindow.AppNotification.info = appInfo;
                    ShowWindow.AppNotification.Init();
                }
                Notification.Show(ShowWindow.AppNotification, ShowAnimation.Fade, true);
            }
          );
        }
    }
}
