/*
 * Entry point: creates a WPF application and runs MainWindow with the command-line arguments,
 * whose count decides the window's mode.
 */
using System;

namespace ZenreVik
{
    internal class MainApp
    {
        [STAThread]
        public static void Main(string[] args)
        {
            System.Windows.Application app = new System.Windows.Application();
            MainWindow mainWindow = new MainWindow(args);
            app.Run(mainWindow);
        }
    }
}
