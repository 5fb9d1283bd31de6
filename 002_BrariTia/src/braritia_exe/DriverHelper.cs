using System;
using System.Management;

namespace braritia_exe
{
    public class DriverHelper
    {
        /// <summary>
        /// 蓝牙适配器（USB）在设备中的序号，没有时返回 -1；isInstall 表示驱动是否已装好
        /// </summary>
        public static int getDeviceIndex(ref bool isInstall)
        {
            int index = -1;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select DeviceID, ConfigManagerErrorCode from Win32_PnPEntity where PNPClass = 'Bluetooth'"))
                {
                    int i = 0;
                    foreach (ManagementObject device in searcher.Get())
                    {
                        if (Convert.ToString(device["DeviceID"]).StartsWith("USB\\", StringComparison.OrdinalIgnoreCase))
                        {
                            index = i;
                            isInstall = Convert.ToInt32(device["ConfigManagerErrorCode"]) == 0;
                            break;
                        }
                        i++;
                    }
                }
            }
            catch (Exception)
            {
            }
            return index;
        }
    }
}
