using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BrariTia.ClientEnum;
using BrariTia.Entity;
using melmeRex;
using Newtonsoft.Json;

namespace BrariTia.Helper
{
    /// <summary>
    /// 经更新服务（ZenreVik，无参数启动）获取缺少的子程序
    /// </summary>
    public class UpdateHelper
    {
        /// <summary>
        /// 更新服务所在目录
        /// </summary>
        public static string ServicePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenreVik", "ZenreVik.exe");

        /// <summary>
        /// 确保更新服务在运行，再经网关（不占调用线程）发送 CheckUpdate（9000）；isBT 时用蓝牙通知的消息 ID
        /// </summary>
        public static void InitiSubProgram(MainWindow windowObj, string subDir, string appName, int version, bool isBT)
        {
            bool started = false;
            if (Process.GetProcessesByName("ZenreVik").Length == 0 && File.Exists(ServicePath))
            {
                started = true;
                Process.Start(new ProcessStartInfo
                {
                    FileName = ServicePath,
                    WorkingDirectory = Path.GetDirectoryName(ServicePath),
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                });
            }
            UpdateInfo info = new UpdateInfo
            {
                AppName = appName,
                Version = version,
                MainPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, subDir),
                MessageID = isBT ? NoticeWindowHelper.BTMsgID : Guid.NewGuid().ToString(),
                KillProcess = new List<string> { appName },
                IsLocal = TelroVel.Constant.IsLocal ? 1 : 0
            };
            Task.Run(() =>
            {
                // 刚启动的更新服务一秒多后才在网关报上身份，网关不转发给未连接的设备
                if (started)
                {
                    Thread.Sleep(5000);
                }
                windowObj.kehu51Socket?.SendMsg(((int)GateWayMsgTypeEnum.CheckUpdate).ToString(), JsonConvert.SerializeObject(info), Kehu51SocketDevice.Update, 0);
            });
        }

    }
}
