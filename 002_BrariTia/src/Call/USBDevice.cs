/*
 * Hooks the main window's message loop to react to Windows device-change notifications. When the
 * device tree changes, it starts a one-second timer that runs the window's UsbInitMobileServer. It
 * also makes sure the USB socket helper exists and reconnects it, and it starts
 * InstallBTDeviceHelper's auto-run on a background task if that is not already running.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace BrariTia.Call
{
    public class USBDevice
    {
        private MainWindow _mainWindow;
        public static Timer timer;

        #region Api
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000; //已插入设备
        public const int DBT_CONFIGCHANGECANCELED = 0x0019;
        public const int DBT_CONFIGCHANGED = 0x0018;
        public const int DBT_CUSTOMEVENT = 0x8006;
        public const int DBT_DEVICEQUERYREMOVE = 0x8001;
        public const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVICEREMOVEPENDING = 0x8003;
        public const int DBT_DEVICETYPESPECIFIC = 0x8005;
        public const int DBT_DEVNODES_CHANGED = 0x0007;
        public const int DBT_QUERYCHANGECONFIG = 0x0017;
        public const int DBT_USERDEFINED = 0xFFFF;

        public const uint GENERIC_READ = 0x80000000;
        public const int GENERIC_WRITE = 0x40000000;
        public const int FILE_SHARE_READ = 0x1;
        public const int FILE_SHARE_WRITE = 0x2;

        public const int IOCTL_STORAGE_EJECT_MEDIA = 0x2d4808;
        #endregion

        /// <summary>
        /// Must be called once the window has an HWND; before that, FromVisual returns no
        /// HwndSource and no hook is added.
        /// </summary>
        public void InitializeHook(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            HwndSource source = PresentationSource.FromVisual(mainWindow) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                int wParamInt = wParam.ToInt32();
                // This notification comes for any device added or removed, not only phones, so
                // each step below guards against repeats.
                if (wParamInt == DBT_DEVNODES_CHANGED)
                {
                    // The static timer lives until adbHelper.IsMobileOnLine sees a device and
                    // disposes it.
                    if (timer == null)
                    {
                        timer = new Timer(_mainWindow.UsbInitMobileServer, null, 0, 1000);
                    }

                    if (_mainWindow.kehu51SocketUSB == null)
                    {
                        _mainWindow.kehu51SocketUSB = new Kehu51Socket_USB(_mainWindow);
                    }
                    _mainWindow.kehu51SocketUSB.Conn();

                    if (!Helper.InstallBTDeviceHelper.getInstance(_mainWindow).isAutoRunning())
                    {
                        new System.Threading.Tasks.Task(() =>
                         {
                             Helper.InstallBTDeviceHelper.getInstance(_mainWindow).AutoRun(true);
                         }).Start();
                    }
                }
            }
            // handled is left false, so the window still processes the message normally.
            return IntPtr.Zero;
        }
    }
}
