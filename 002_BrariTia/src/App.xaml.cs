/*
 * Sets up the WPF application at startup: it registers code-page encodings, routes unhandled
 * exceptions from the UI dispatcher, unobserved tasks and the app domain to the log, and adds two
 * per-user Explorer context-menu verbs for all files. On startup a marker file next to the
 * executable, when present, makes the first window a loading window and is then deleted, so that
 * window shows only once per marker.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Principal;

namespace BrariTia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // gb2312（导入日志、模板编辑）需要代码页编码
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // Handlers are attached in the constructor so they are in place before Startup fires
            // and before any window or task can throw.
            Startup += App_Startup;
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Exit += App_Exit;
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                SetRightLinkMenu();
                SetRightUploadMenu();
                // Resets the preview role to the empty state (id 0, no name) on each launch.
                BrariTia.Base.Constant.PreviewRoleID = 0;
                BrariTia.Base.Constant.PreviewRoleName = "";
                string loadingFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Quick.dll");
                // The file is a one-shot flag: its presence redirects the first window, and
                // deleting it means later launches use the default window.
                if (System.IO.File.Exists(loadingFile))
                {
                    // Setting StartupUri inside the Startup handler still chooses the first
                    // window, because WPF opens StartupUri only after Startup handlers have run.
                    StartupUri = new Uri("LoadingWindow.xaml", UriKind.RelativeOrAbsolute);
                    File.Delete(loadingFile);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex.Message}\n\n{ex.StackTrace}");
            }
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running instead of terminating;
            // the error is only logged.
            e.Handled = true;
            BrariTia.Base.Utils.WriteLog(e.Exception.ToString());
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and need not be an Exception, so the fallback
            // logs its ToString.
            var err = e.ExceptionObject as Exception;
            if (err != null)
            {
                BrariTia.Base.Utils.WriteLog(err.ToString());
            }
            else
            {
                BrariTia.Base.Utils.WriteLog(e.ExceptionObject.ToString());
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // SetObserved stops the faulted task's exception from being escalated by the runtime;
            // it is logged instead.
            e.SetObserved();
            BrariTia.Base.Utils.WriteLog(e.Exception.ToString());
        }

        private void SetRightLinkMenu()
        {
            try
            {
                // Verbs under HKCU\Software\Classes\*\shell apply to every file type for the
                // current user only, so no elevation is needed.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\*", true);
                if (key != null)
                {
                    string[] keys = key.GetSubKeyNames();
                    if (!keys.ToList().Contains("shell"))
                    {
                        key.CreateSubKey("shell");
                        key.SetValue("", "");
                    }
                }
                key = key.OpenSubKey("shell", true);
                if (key != null)
                {
                    string[] keys = key.GetSubKeyNames();
                    // An existing entry is left as is, so repeated launches do not rewrite it and
                    // its icon and command paths are not refreshed.
                    if (!keys.ToList().Contains("renbetor-link"))
                    {
                        var linkKey = key.CreateSubKey("renbetor-link");
                        linkKey.SetValue("", "在手机上打开");
                        linkKey.SetValue("Icon", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images\\bitbug_favicon2.ico"));
                        var commandKey = linkKey.CreateSubKey("command");
                        // Explorer replaces %1 with the clicked file's path, so the executable
                        // receives the mode argument "link" followed by that path.
                        commandKey.SetValue("", $"\"{System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelroVel.exe")}\" \"link\" \"%1\"");
                    }
                }
                
            }
            catch (Exception)
            {
                // Any registry failure is logged and swallowed, so startup continues without the
                // menu entry.
                BrariTia.Base.Utils.WriteLog("不支持设置右键菜单");
            }
        }

        /// <summary>
        /// Mirrors SetRightLinkMenu with a separate verb whose command passes "upload" instead of
        /// "link"; both share the same shell key and icon.
        /// </summary>
        private void SetRightUploadMenu()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\*", true);
                if (key != null)
                {
                    string[] keys = key.GetSubKeyNames();
                    if (!keys.ToList().Contains("shell"))
                    {
                        key.CreateSubKey("shell");
                        key.SetValue("", "");
                    }
                }
                key = key.OpenSubKey("shell", true);
                if (key != null)
                {
                    string[] keys = key.GetSubKeyNames();
                    if (!keys.ToList().Contains("renbetor-upload"))
                    {
                        var linkKey = key.CreateSubKey("renbetor-upload");
                        linkKey.SetValue("", "上传到客户无忧");
                        linkKey.SetValue("Icon", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images\\bitbug_favicon2.ico"));
                        var commandKey = linkKey.CreateSubKey("command");
                        commandKey.SetValue("", $"\"{System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelroVel.exe")}\" \"upload\" \"%1\"");
                    }
                }

            }
            catch (Exception)
            {
                BrariTia.Base.Utils.WriteLog("不支持设置右键菜单");
            }
        }
    }
}
