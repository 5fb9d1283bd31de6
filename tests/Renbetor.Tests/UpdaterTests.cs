using melmeRex;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Threading;
using Xunit;

namespace Renbetor.Tests
{
    /// <summary>003 ZenreVik, the updater. Its paths are joined with '\' as written.</summary>
    [Collection("gateway")]
    public class UpdaterTests
    {
        [Fact]
        public void GetMD5_is_the_lower_case_hex_of_the_file()
        {
            string file = Path.Combine(TestSetup.NewFolder("md5"), "a.zip");
            File.WriteAllText(file, "abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ZenreVik.Utils.GetMD5(file));
            Assert.Equal("", ZenreVik.Utils.GetMD5(file + ".missing"));
        }

        [Fact]
        public void A_staged_update_is_copied_over_the_folder_without_the_updater_and_then_removed()
        {
            string folder = TestSetup.NewFolder("apply");
            string staged = Path.Combine(folder, "UpdateTemp", "12");
            string ex = Path.Combine(staged, "ex");
            Directory.CreateDirectory(Path.Combine(ex, "images"));
            Directory.CreateDirectory(Path.Combine(ex, "ZenreVik"));
            File.WriteAllText(Path.Combine(ex, "TelroVel.dll"), "new");
            File.WriteAllText(Path.Combine(ex, "images", "a.png"), "png");
            File.WriteAllText(Path.Combine(ex, "ZenreVik", "ZenreVik.dll"), "updater");
            File.WriteAllText(folder + "\\TelroVel.dll", "old");

            int count = 0;
            bool hasupdate = false;
            ZenreVik.Utils.CopyDirectory(ex, folder, ref count, ref hasupdate);
            ZenreVik.Utils.DeleteFolder(staged);

            Assert.Equal("new", File.ReadAllText(folder + "\\TelroVel.dll"));
            Assert.Equal("png", File.ReadAllText(folder + "\\images\\a.png"));
            Assert.True(hasupdate);
            Assert.False(Directory.Exists(folder + "\\ZenreVik"));
            Assert.False(Directory.Exists(staged));
        }

        [Fact]
        public void ZenreVik_Update_copies_the_update_ini_source_over_its_target_and_starts_the_program()
        {
            string folder = TestSetup.NewFolder("selfupdate");
            foreach (string name in new[] { "ZenreVik_Update.dll", "ZenreVik_Update.runtimeconfig.json", "ZenreVik_Update.deps.json" })
                File.Copy(Path.Combine(TestSetup.OutputRoot, "ZenreVik", name), Path.Combine(folder, name));
            string source = Path.Combine(folder, "source");
            string target = Path.Combine(folder, "target");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "ZenreVik.dll"), "new");
            string started = Path.Combine(folder, "started");
            string program = Path.Combine(folder, "BrariTia.sh");
            TestSetup.MakeExecutable(program, "touch '" + started + "'");
            File.WriteAllLines(Path.Combine(folder, "update.ini"), new[] { source, target, program, "show" });

            using (Process process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(folder, "ZenreVik_Update.dll") + "\"") { UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
            }
            Assert.Equal("new", File.ReadAllText(target + "\\ZenreVik.dll"));
            for (int i = 0; i < 50 && !File.Exists(started); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(started));
        }

        /// <summary>The update service, its centre API on a loopback listener and the main client's socket.</summary>
        private static readonly Lazy<(ZenreVik.Manage, BlockingCollection<Kehu51SocketMsgInfo>, string, Kehu51Socket)> service = new Lazy<(ZenreVik.Manage, BlockingCollection<Kehu51SocketMsgInfo>, string, Kehu51Socket)>(() =>
        {
            byte[] zip;
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry("BTDriver.dll").Open()))
                    writer.Write("driver v2");
                zip = stream.ToArray();
            }
            string md5File = Path.Combine(TestSetup.NewFolder("zip"), "a.zip");
            File.WriteAllBytes(md5File, zip);
            string md5 = ZenreVik.Utils.GetMD5(md5File);

            string api = null;
            api = TestSetup.StartHttp((request, body) =>
            {
                string app = request.QueryString["appname"];
                return request.Url.AbsolutePath == "/update.zip" ? zip : Encoding.UTF8.GetBytes(
                    app == "BTDriver" ? "{\"Update\":1,\"AppName\":\"BTDriver\",\"Url\":\"" + api + "/update.zip\",\"MD5\":\"" + md5 + "\",\"Version\":2}"
                    : app == "SipDriver" ? "{\"Update\":1,\"AppName\":\"SipDriver\",\"Url\":\"" + api + "/update.zip\",\"MD5\":\"0123\",\"Version\":2}"
                    : "{\"Update\":0}");
            });
            ZenreVik.Constant.CenterApi = api;

            Kehu51Socket client = new Kehu51Socket(Kehu51SocketDevice.PcClient) { _socketIP = "127.0.0.1" };
            BlockingCollection<Kehu51SocketMsgInfo> received = new BlockingCollection<Kehu51SocketMsgInfo>();
            ManualResetEventSlim conned = new ManualResetEventSlim();
            client.OnConned += () => conned.Set();
            client.OnReceiveMsg += msg => received.Add(msg);
            client.Conn();
            Assert.True(conned.Wait(5000));
            ZenreVik.Manage manage = new ZenreVik.Manage(null);
            // Its connection is named by the identity reply that follows the connect.
            Thread.Sleep(2000);
            return (manage, received, TestSetup.NewFolder("install"), client);
        });

        internal static ZenreVik.Manage ServiceManage => service.Value.Item1;
        internal static BlockingCollection<Kehu51SocketMsgInfo> ServiceReceived => service.Value.Item2;
        internal static Kehu51Socket ServiceClient => service.Value.Item4;

        private static string CheckUpdate(string app, params string[] expected)
        {
            var (manage, received, install, _) = service.Value;
            manage.CheckUpdate("{\"AppName\":\"" + app + "\",\"Version\":1,\"MainPath\":\"" + install.Replace("\\", "\\\\") + "\",\"MessageID\":\"m-" + app + "\"}");
            foreach (string msgtype in expected)
            {
                Kehu51SocketMsgInfo msg = TestSetup.Take(received);
                Assert.Equal(msgtype, msg.msgtype);
                Assert.Equal(msgtype == "13081" ? "{\"status\":-1}" : "{\"uuid\":\"m-" + app + "\"}", msg.msg);
            }
            Assert.False(received.TryTake(out _, 300));
            return install;
        }

        [Fact]
        public void The_service_answers_no_update_with_13081_only()
        {
            CheckUpdate("Assistant", "13081");
        }

        [Fact]
        public void The_service_downloads_installs_and_starts_an_update()
        {
            string install = service.Value.Item3;
            string started = Path.Combine(install, "started");
            TestSetup.MakeExecutable(install + "\\BTDriver.exe", "touch '" + started + "'");
            CheckUpdate("BTDriver", "13099", "13101", "13081");
            Assert.Equal("driver v2", File.ReadAllText(install + "\\BTDriver.dll"));
            Assert.True(File.Exists(started));
            Assert.False(Directory.Exists(Path.Combine(ZenreVik.Constant.MainPath, "UpdateTemp", "BTDriver", "2")));
        }

        [Fact]
        public void A_download_with_the_wrong_MD5_is_deleted_and_reported_as_an_error()
        {
            CheckUpdate("SipDriver", "13099", "13102", "13081");
            Assert.False(Directory.Exists(Path.Combine(ZenreVik.Constant.MainPath, "UpdateTemp", "SipDriver", "2")));
        }
    }
}

namespace Renbetor.Tests
{
    [Collection("gateway")]
    public class SubProgramTests
    {
        /// <summary>The main client asks the update service, through the gateway, for a missing helper program.</summary>
        [Fact]
        public void The_main_client_asks_the_update_service_for_a_missing_helper_program()
        {
            var window = (BrariTia.MainWindow)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(BrariTia.MainWindow));
            window.kehu51Socket = UpdaterTests.ServiceClient;
            BrariTia.Helper.UpdateHelper.InitiSubProgram(window, "sip", "renbetor_sip", 0, false);

            Kehu51SocketMsgInfo answer = TestSetup.Take(UpdaterTests.ServiceReceived);
            Assert.Equal("13081", answer.msgtype);
            ZenreVik.UpdateInfo asked = UpdaterTests.ServiceManage.updateList.Single(x => x.AppName == "renbetor_sip");
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sip"), asked.MainPath);
            Assert.Equal(new[] { "renbetor_sip" }, asked.KillProcess);
        }
    }
}
