/*
 * A window with two modes chosen by argument count. With no arguments it hides itself and builds
 * Manage on a background thread, acting as the resident update service. With arguments, args[0]
 * names a version folder: staged files under UpdateTemp\<version>\ex are copied over the working
 * directory and the staging folder is deleted. A progress bar then animates, the executable named
 * by the OldExe app setting is started, and this process exits.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ZenreVik
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This is the current working directory, not the executable folder; every copy and launch
        /// path in client mode is built from it.
        /// </summary>
        string path = Environment.CurrentDirectory;
        Manage manage = null;
        public MainWindow(string[] args)
        {
            InitializeComponent();
            if (args.Length == 0)
                InitCommon();
            else
                InitForClient(args);
        }
        /// <summary>
        /// 无参数启动：更新服务（socket），窗口不显示；Manage 的连接会一直等到网关应答，不占用窗口线程
        /// </summary>
        private void InitCommon()
        {
            this.ShowInTaskbar = false;
            this.WindowState = WindowState.Minimized;
            this.Loaded += (s, e) => this.Hide();
            // Manage's constructor can block until the gateway connects, so it is built off the UI
            // thread; manage is assigned only after that returns.
            var t = new Thread(() => { manage = new Manage(this); });
            t.IsBackground = true;
            t.Start();
        }
        private void InitForClient(string[] args)
        {
            this.Title = "客户无忧";
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/images/bitbug_favicon2.ico", UriKind.RelativeOrAbsolute));

            if (args.Length != 0)
            {
                string version = args[0];
                Init(version);
            }
            // Purely visual: 101 steps of about 5 ms each, so roughly half a second, with each
            // value queued to the UI thread by BeginInvoke.
            var t = new Thread(() =>
            {
                for (int i = 0; i <= 100; i++)
                {
                    // A per-iteration copy, so each queued delegate sets its own step rather than
                    // the loop variable's final value.
                    int value = i;
                    // The actual update of the UI element must be run on it's owning
                    // dispatcher through an delegate.
                    this.progress.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        this.progress.Value = value;
                    }));

                    // Sleep to allow UI to update and to show updating in a more
                    // dramatic way!
                    Thread.Sleep(5);
                }
                // The launch path is relative to the working directory; Environment.Exit ends the
                // whole process even though this thread is not a background thread.
                Process.Start(path + "\\" + ConfigurationManager.AppSettings["OldExe"] + ".exe");
                //关闭自己
                Environment.Exit(0);
            }
            );

            t.Start();
        }

        /// <summary>
        /// Any exception from copying or deleting is swallowed, so the progress bar and relaunch
        /// still happen.
        /// </summary>
        private void Init(string version)
        {
            try
            {
                var expath = path + "\\UpdateTemp\\" + version + "\\ex";
                if (Directory.Exists(expath))
                {
                    int count = 0;
                    CopyDirectory(expath, path, ref count);
                }
                //复制失败时保留更新，下次启动再装
                DeleteFolder(path + "\\UpdateTemp\\" + version + "\\");
            }
            catch
            {
            }
        }

        /// <summary>
        /// A recursive copy that overwrites existing files. count numbers the directories visited,
        /// and copying stops after 501 of them (calls that see count 0 through 500), so any further
        /// folders are silently skipped.
        /// </summary>
        public void CopyDirectory(string sourceDirPath, string saveDirPath, ref int count)
        {
            if (count > 500)
                return;
            count = count + 1;
            if (!Directory.Exists(saveDirPath))
            {
                Directory.CreateDirectory(saveDirPath);
            }
            string[] files = Directory.GetFiles(sourceDirPath);
            foreach (string file in files)
            {
                string targetFilePath = saveDirPath + "\\" + Path.GetFileName(file);
                File.Copy(file, targetFilePath, true);
            }
            string[] dirs = Directory.GetDirectories(sourceDirPath);
            foreach (string dir in dirs)
            {
                CopyDirectory(dir, saveDirPath + "\\" + Path.GetFileName(dir), ref count);
            }
        }
        /// <summary>
        /// Deletes files first and then subfolders depth-first, because Directory.Delete without
        /// recursion fails on a folder that is not empty; a missing path is a no-op.
        /// </summary>
        public void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                foreach (string d in Directory.GetFiles(path))
                {
                    File.Delete(d);
                }
                foreach (string d in Directory.GetDirectories(path))
                {
                    DeleteFolder(d);
                }
                Directory.Delete(path);
            }
        }
    }
}
