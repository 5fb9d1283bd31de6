/*
 * Decides at start-up, before any window opens, whether this process should end instead. The
 * constructor wires the Startup handler and three unhandled-exception handlers. App_Startup then
 * checks three things in order, and on any hit it calls Environment.Exit(0): another copy of this
 * process or a running Renbetor_Main, a newer version waiting under UpdateTemp, and a stored
 * auto-login token. All three exception handlers only append to log.txt through Utils.WriteLog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace TelroVel
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += new StartupEventHandler(App_Startup);
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += new EventHandler<System.Threading.Tasks.UnobservedTaskExceptionEventArgs>(TaskScheduler_UnobservedTaskException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // 0)已启动主程序 退出去
                Process[] processes = Process.GetProcessesByName("TelroVel");
                // The list includes the current process, so more than one entry means another copy
                // is already running.
                if (processes.Length > 1)
                {
                    MessageBox.Show("已有一个程序实例运行");
                    Environment.Exit(0);
                }
                // Any Renbetor_Main process blocks this start as well, even when no other copy of
                // this process runs.
                processes = Process.GetProcessesByName("Renbetor_Main");
                if (processes.Length > 0)
                {
                    MessageBox.Show("已有一个程序实例运行");
                    Environment.Exit(0);
                }

                // 1) 更新目录中 是否有新版本
                int verid;
                // verid is the name of a numbered UpdateTemp subfolder that is higher than the
                // current version, and ZenreVik.exe receives it as its only argument.
                if(Utils.IsUpdate(out verid) && verid > 0)
                {
                    Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenreVik.exe"), verid.ToString());
                    Environment.Exit(0);
                }

                // 2)登录状态 快速登录
                if (Utils.IsAutoLogin() && string.IsNullOrEmpty(Utils.GetLoginToken()) == false)
                {
                    // Only the presence of this empty Quick.dll file is written here. The
                    // one-second pause comes before Renbetor_Main is launched.
                    File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Quick.dll"), string.Empty);
                    System.Threading.Thread.Sleep(1000);
                    Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Renbetor_Main.exe"));
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                // A failure is only shown to the user. Nothing exits afterwards, so start-up
                // carries on normally.
                MessageBox.Show(string.Format("{0}\n\n{1}", ex.Message, ex.StackTrace));
            }
        }

        // 摘要:
        //     当前线程上存在未经处理的异常时发生。
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps it from ending the application, so it is only
            // logged.
            e.Handled = true;
            Utils.WriteLog(e.Exception.ToString());
        }

        // 摘要:
        //     当某个异常未被捕获时发生。
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Utils.WriteLog(ex.ToString());
            }
            else
            {
                // ExceptionObject need not be an Exception, so its own ToString is logged instead.
                Utils.WriteLog(e.ExceptionObject.ToString());
            }
        }

        // 摘要:
        //     当未观察到异常的 System.Threading.Tasks.Task 被垃圾回收时发生。
        private void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            // The exception is marked observed before it is logged.
            e.SetObserved();
            Utils.WriteLog(e.Exception.ToString());
        }
    }
}
