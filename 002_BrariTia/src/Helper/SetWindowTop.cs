/*
 * Brings a WPF window to the front by briefly joining its input handling to the thread of the
 * current foreground window, so that Activate can take focus from another application.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace BrariTia.Helper
{
    public class SetWindowTop
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

        [DllImport("user32.dll")]
        static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        public static void SetWindowToForegroundWithAttachThreadInput(Window window)
        {
            var windowHelper = new WindowInteropHelper(window);
            // foreThreadId holds the thread of the given window and appThreadId that of the
            // current foreground window; input stays attached only around Show and Activate.
            uint foreThreadId = GetWindowThreadProcessId(windowHelper.Handle, IntPtr.Zero);
            uint appThreadId = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            AttachThreadInput(appThreadId, foreThreadId, true);

            window.Show();
            window.Activate();

            AttachThreadInput(appThreadId, foreThreadId, false);

            // Turning Topmost on and then off raises the window to the top of the z-order without
            // leaving it pinned above others.
            window.Topmost = true;
            window.Topmost = false;
        }
    }
}
