/*
 * Custom entry point that decides, before any window exists, whether to hand off to another
 * executable and exit, or to show MainWindow. First, command-line arguments are saved to files
 * beside the executable, and when Renbetor_Main is already running, "showmain" is written to the
 * link-arguments file and this process exits. Next, in order, it enforces a single instance, and
 * then deals with a running Renbetor_Main: it exits again unless the OpenLogin.dll marker exists,
 * in which case it kills that process. After that it starts ZenreVik.exe for a pending update, or
 * starts Renbetor_Main for auto-login. Only when none of these apply does it run MainWindow under
 * handlers that log exceptions.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TelroVel
{
    class MainApp
    {
        /// <summary>
        /// 激活窗口 切换到最前端
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        /// <param name="fAltTab">如果为true，则将窗口作为选项卡序列切换窗口的指定窗口还原如果最小化。 如果为假，则窗口被置于前景，并分配键盘焦点。</param>
        [DllImport("user32.dll", EntryPoint = "SwitchToThisWindow", CharSet = CharSet.Auto)]
        public static extern bool SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        /// <summary>
        /// 相对主静态方法,可以区别启动
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // GB2312 (Utils.GetOperatingSystem) needs the code-page encodings on .NET
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            try
            {
                #region 外部调用的参数分析

                // 不等于null 不等于empty
                if (args.Length == 1 && args[0] != "")
                {
                    // 将链接 写入文件 然后经软件打开
                    File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constant.LINK_ARGUMENTS), args[0]);
                    // A single non-empty argument is always saved first. This instance exits only
                    // if Renbetor_Main is already running to pick it up. Otherwise start-up
                    // continues and the saved link waits for the main client started later.
                    if (Process.GetProcessesByName("Renbetor_Main").Length > 0)
                    {
                        Environment.Exit(0);
                    }
                }
                // With two arguments the first one picks the target: "link" appends to LINK_APP
                // and "upload" appends to UPLOAD_FILE. Any other word is ignored and start-up
                // continues. Argument counts other than one or two are ignored entirely.
                if (args.Length == 2)
                {
                    switch (args[0])
                    {
                        case "link":
                            // 将链接 写入文件 然后经软件打开
                            Utils.WriteFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constant.LINK_APP), args[1] + "\r\n");
                            if (Process.GetProcessesByName("Renbetor_Main").Length > 0)
                            {
                                // 标记显示
                                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constant.LINK_ARGUMENTS), "showmain");
                                Environment.Exit(0);
                            }
                            // When Renbetor_Main is not running, the entry stays queued and the
                            // normal start-up below continues.
                            break;
                        case "upload":
                            // 将链接 写入文件 然后经软件打开
                            Utils.WriteFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constant.UPLOAD_FILE), args[1] + "\r\n");
                            if (Process.GetProcessesByName("Renbetor_Main").Length > 0)
                            {
                                // 标记显示
                                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constant.LINK_ARGUMENTS), "showmain");
                                Environment.Exit(0);
                            }
                            break;
                    }
                }

                #endregion

                // 1) 已启动主程序 退出去
                Process[] processes = Process.GetProcessesByName("TelroVel");
                // The list includes this process, so a count above one means another copy is
                // running.
                if (processes.Length > 1)
                {
                    MessageBox.Show("已有一个程序实例运行");
                    Environment.Exit(0);
                }
                processes = Process.GetProcessesByName("Renbetor_Main");
                if (processes.Length > 0)
                {
                    string openLoginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpenLogin.dll");
                    // Without the OpenLogin.dll marker, the running client is left alone and this
                    // process exits after writing "showmain". With the marker, the client is
                    // killed and the marker deleted, so the marker takes effect only once and the
                    // login flow below continues.
                    if (File.Exists(openLoginPath) == false)
                    {
                        // 主程序在 而登录指令不在 通知返回主程序
                        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constant.LINK_ARGUMENTS), "showmain");
                        Environment.Exit(0);
                    }
                    else
                    {
                        // Only the first process found is killed, and Kill does not wait for it to
                        // end.
                        processes[0].Kill();
                        File.Delete(openLoginPath);
                    }
                }

                // 2) 软件更新操作处理
                int verid;
                // verid names a numbered UpdateTemp subfolder above the current version, and it is
                // passed to ZenreVik.exe as its only argument.
                if (Utils.IsUpdate(out verid) && verid > 0)
                {
                    Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenreVik.exe"), verid.ToString());
                    Environment.Exit(0);
                }

                // 3)登录状态 快速登录
                if (Utils.IsAutoLogin() && string.IsNullOrEmpty(Utils.GetLoginToken()) == false)
                {
                    // An empty Quick.dll is created before the launch, with a one-second pause
                    // between the two steps.
                    File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Quick.dll"), string.Empty);
                    System.Threading.Thread.Sleep(1000);
                    Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Renbetor_Main.exe"));
                    Environment.Exit(0);
                }

                // 4)启动登录界面
                Application app = new Application();
                app.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
                System.Threading.Tasks.TaskScheduler.UnobservedTaskException += new EventHandler<System.Threading.Tasks.UnobservedTaskExceptionEventArgs>(TaskScheduler_UnobservedTaskException);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                MainWindow mainWindow = new MainWindow();
                app.Run(mainWindow);
            }
            catch (Exception ex)
            {
                // A failure in the checks above is logged, Main returns, and the process ends
                // without showing a window.
                Utils.WriteLog(string.Format("{0}\n\n{1}", ex.Message, ex.StackTrace));
            }
        }

        // 摘要:
        //     当前线程上存在未经处理的异常时发生。
        private static void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher error from ending the
            // application; it is only logged.
            e.Handled = true;
            Utils.WriteLog(e.Exception.ToString());
        }

        // 摘要:
        //     当未观察到异常的 System.Threading.Tasks.Task 被垃圾回收时发生。
        private static void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            // The exception is marked observed, then logged.
            e.SetObserved();
            Utils.WriteLog(e.Exception.ToString());
        }

        // 摘要:
        //     当某个异常未被捕获时发生。
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may be some other object, so that object's ToString is logged
            // instead.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Utils.WriteLog(ex.ToString());
            }
            else
            {
                Utils.WriteLog(e.ExceptionObject.ToString());
            }
        }
    }
}
