/*
 * Tests the updater end to end: file hashing, copying a staged update over an install folder, the
 * standalone self-updater process, the update service's socket framing and its check, download,
 * verify and install cycle against a loopback HTTP API. The service, its HTTP stub and a
 * main-client socket are built once, lazily, and shared by every service test here and by
 * SubProgramTests. The shared "gateway" collection keeps those tests from running in parallel over
 * the single socket and message queue. CheckUpdate drives one request and asserts the exact
 * sequence of replies.
 */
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
            // The expected value is the MD5 of "abc" written as lower-case hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ZenreVik.Utils.GetMD5(file));
            // A missing file yields an empty string rather than an exception.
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
            // This "old" file sits where CopyDirectory writes TelroVel.dll, so the "new" content
            // proves an overwrite.
            File.WriteAllText(folder + "\\TelroVel.dll", "old");

            int count = 0;
            bool hasupdate = false;
            // Only hasupdate is checked; it must turn true once a file is copied.
            ZenreVik.Utils.CopyDirectory(ex, folder, ref count, ref hasupdate);
            ZenreVik.Utils.DeleteFolder(staged);

            Assert.Equal("new", File.ReadAllText(folder + "\\TelroVel.dll"));
            Assert.Equal("png", File.ReadAllText(folder + "\\images\\a.png"));
            Assert.True(hasupdate);
            // The ZenreVik subfolder of the staged tree is skipped, so the updater never
            // overwrites its own folder.
            Assert.False(Directory.Exists(folder + "\\ZenreVik"));
            Assert.False(Directory.Exists(staged));

            // ZenreVik.exe <version> applies it the same way; a copy that fails keeps it for the next start.
            var window = (ZenreVik.MainWindow)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ZenreVik.MainWindow));
            // The window is created without running its constructor, so no UI is built; only the
            // private path field that Init reads is set.
            typeof(ZenreVik.MainWindow).GetField("path", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(window, folder);
            var apply = typeof(ZenreVik.MainWindow).GetMethod("Init", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Directory.CreateDirectory(folder + "\\UpdateTemp\\13\\ex");
            Directory.CreateDirectory(folder + "\\UpdateTemp\\13\\"); // what Init deletes, as named off Windows
            // The "/" puts the file inside the folder made on the line above it, which is the ex
            // folder as Init names it.
            File.WriteAllText(folder + "\\UpdateTemp\\13\\ex" + "/Renbetor_Main.dll", "newer");
            // A folder with the target file's name makes the copy fail.
            Directory.CreateDirectory(folder + "\\Renbetor_Main.dll");
            apply.Invoke(window, new object[] { "13" });
            // After the failed copy, Init leaves the staged folder in place.
            Assert.True(Directory.Exists(folder + "\\UpdateTemp\\13\\"));
            Directory.Delete(folder + "\\Renbetor_Main.dll");
            // With the blocking folder gone, the same call now copies the file and deletes the
            // staged folder.
            apply.Invoke(window, new object[] { "13" });
            Assert.Equal("newer", File.ReadAllText(folder + "\\Renbetor_Main.dll"));
            Assert.False(Directory.Exists(folder + "\\UpdateTemp\\13\\"));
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
            // update.ini holds one value per line: source folder, target folder, program to start,
            // and "show".
            File.WriteAllLines(Path.Combine(folder, "update.ini"), new[] { source, target, program, "show" });

            using (Process process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(folder, "ZenreVik_Update.dll") + "\"") { UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
            }
            // The target path is joined with '\', as the self-updater joins it.
            Assert.Equal("new", File.ReadAllText(target + "\\ZenreVik.dll"));
            // The program is started without being awaited, so this polls up to 50 times at 100
            // ms, about 5 seconds, for its marker file.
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
                // leaveOpen is true and the archive is disposed before ToArray, so the central
                // directory is written and the stream is still readable.
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry("BTDriver.dll").Open()))
                    writer.Write("driver v2");
                zip = stream.ToArray();
            }
            string md5File = Path.Combine(TestSetup.NewFolder("zip"), "a.zip");
            File.WriteAllBytes(md5File, zip);
            // The MD5 comes from GetMD5 itself, so it matches the value the service computes when
            // it checks the download.
            string md5 = ZenreVik.Utils.GetMD5(md5File);

            // api is declared before it is assigned so the handler can capture it and put its own
            // address in the Url it returns.
            string api = null;
            api = TestSetup.StartHttp((request, body) =>
            {
                string app = request.QueryString["appname"];
                // BTDriver is offered version 2 with the right MD5, SipDriver with an MD5 that
                // cannot match, and every other app gets Update 0.
                return request.Url.AbsolutePath == "/update.zip" ? zip : Encoding.UTF8.GetBytes(
                    app == "BTDriver" ? "{\"Update\":1,\"AppName\":\"BTDriver\",\"Url\":\"" + api + "/update.zip\",\"MD5\":\"" + md5 + "\",\"Version\":2}"
                    : app == "SipDriver" ? "{\"Update\":1,\"AppName\":\"SipDriver\",\"Url\":\"" + api + "/update.zip\",\"MD5\":\"0123\",\"Version\":2}"
                    : "{\"Update\":0}");
            });
            // The service sends its update queries to this loopback listener.
            ZenreVik.Constant.CenterApi = api;

            Kehu51Socket client = new Kehu51Socket(Kehu51SocketDevice.PcClient) { _socketIP = "127.0.0.1" };
            BlockingCollection<Kehu51SocketMsgInfo> received = new BlockingCollection<Kehu51SocketMsgInfo>();
            ManualResetEventSlim conned = new ManualResetEventSlim();
            client.OnConned += () => conned.Set();
            client.OnReceiveMsg += msg => received.Add(msg);
            client.Conn();
            // Setup fails if the client has not connected within 5 seconds.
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
            // Backslashes in the install path are doubled so the JSON string stays valid. The
            // request always says version 1, below the version 2 offered.
            manage.CheckUpdate("{\"AppName\":\"" + app + "\",\"Version\":1,\"MainPath\":\"" + install.Replace("\\", "\\\\") + "\",\"MessageID\":\"m-" + app + "\"}");
            foreach (string msgtype in expected)
            {
                Kehu51SocketMsgInfo msg = TestSetup.Take(received);
                Assert.Equal(msgtype, msg.msgtype);
                // The 13081 reply carries {"status":-1}; every other reply carries the MessageID
                // back as uuid. For "Assistant", one 13081 is the whole expected exchange.
                Assert.Equal(msgtype == "13081" ? "{\"status\":-1}" : "{\"uuid\":\"m-" + app + "\"}", msg.msg);
            }
            // No further message may arrive within 300 ms, so extra replies fail the test.
            Assert.False(received.TryTake(out _, 300));
            return install;
        }

        [Fact]
        public void The_service_socket_cuts_messages_from_the_stream_and_reconnects_after_a_close()
        {
            // Port 0 lets the OS pick a free port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var socket = new ZenreVik.Kehu51Socket(ZenreVik.Kehu51SocketDevice.Update);
            // The gateway address and port are private fields, so they are set by reflection
            // before Conn.
            typeof(ZenreVik.Kehu51Socket).GetField("_socketIP", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(socket, "127.0.0.1");
            typeof(ZenreVik.Kehu51Socket).GetField("_socketPort", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(socket, ((IPEndPoint)listener.LocalEndpoint).Port);
            BlockingCollection<string> received = new BlockingCollection<string>();
            socket.OnReceiveMsg += msg => received.Add(msg.msg);
            socket.Conn();
            using (Socket peer = listener.AcceptSocket())
            {
                // Two JSON objects arrive in a single send, the second with a 2000-character msg,
                // so the socket must split the stream at object boundaries.
                peer.Send(Encoding.UTF8.GetBytes("{\"msgtype\":\"9000\",\"msg\":\"{\\\"a\\\":1}\"}{\"msgtype\":\"9000\",\"msg\":\"" + new string('x', 2000) + "\"}"));
                Assert.Equal("{\"a\":1}", TestSetup.Take(received));
                Assert.Equal(2000, TestSetup.Take(received).Length);
                peer.Shutdown(SocketShutdown.Both);
            }
            // After the peer shuts down, the socket must connect again within 15 seconds.
            var again = listener.AcceptSocketAsync();
            Assert.True(again.Wait(15000));
            again.Result.Dispose();
            listener.Stop();

            // No gateway listening: a send returns, dropping its message.
            var lonely = new ZenreVik.Kehu51Socket(ZenreVik.Kehu51SocketDevice.Update);
            typeof(ZenreVik.Kehu51Socket).GetField("_socketIP", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(lonely, "127.0.0.1");
            typeof(ZenreVik.Kehu51Socket).GetField("_socketPort", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(lonely, ((IPEndPoint)listener.LocalEndpoint).Port);
            // The listener is stopped, so this send has nothing to reach; it must still return
            // within 10 seconds.
            Assert.True(System.Threading.Tasks.Task.Run(() => lonely.SendMsg("13081", "{}", ZenreVik.Kehu51SocketDevice.PcClient)).Wait(10000));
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
            // The fake BTDriver.exe only touches a marker file, which shows whether the service
            // started the program.
            TestSetup.MakeExecutable(install + "\\BTDriver.exe", "touch '" + started + "'");
            // A copy that fails (a folder stands where a file goes) starts the program again and is reported as an error.
            Directory.CreateDirectory(install + "\\BTDriver.dll");
            // On failure the replies are 13099, then 13102, then 13081.
            CheckUpdate("BTDriver", "13099", "13102", "13081");
            // The program is started again even though the copy failed.
            Assert.True(File.Exists(started));
            File.Delete(started);
            Directory.Delete(install + "\\BTDriver.dll");
            // With the blocking folder removed, the success path replies 13101 in place of 13102.
            CheckUpdate("BTDriver", "13099", "13101", "13081");
            Assert.Equal("driver v2", File.ReadAllText(install + "\\BTDriver.dll"));
            Assert.True(File.Exists(started));
            // The staged folder for version 2 is removed after a successful install.
            Assert.False(Directory.Exists(Path.Combine(ZenreVik.Constant.MainPath, "UpdateTemp", "BTDriver", "2")));
        }

        [Fact]
        public void A_download_with_the_wrong_MD5_is_deleted_and_reported_as_an_error()
        {
            // The offered MD5 never matches the download, so the exchange takes the error path.
            CheckUpdate("SipDriver", "13099", "13102", "13081");
            Assert.False(Directory.Exists(Path.Combine(ZenreVik.Constant.MainPath, "UpdateTemp", "SipDriver", "2")));
        }
    }
}

namespace Renbetor.Tests
{
    /// <summary>
    /// The same collection as UpdaterTests keeps this test from running alongside them on the
    /// shared socket.
    /// </summary>
    [Collection("gateway")]
    public class SubProgramTests
    {
        /// <summary>The main client asks the update service, through the gateway, for a missing helper program.</summary>
        [Fact]
        public void The_main_client_asks_the_update_service_for_a_missing_helper_program()
        {
            var window = (BrariTia.MainWindow)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(BrariTia.MainWindow));
            // The shared service client is used so the service's answer lands in ServiceReceived.
            window.kehu51Socket = UpdaterTests.ServiceClient;
            BrariTia.Helper.UpdateHelper.InitiSubProgram(window, "sip", "renbetor_sip", 0, false);

            // The HTTP stub answers Update 0 for renbetor_sip, so the only reply is 13081.
            Kehu51SocketMsgInfo answer = TestSetup.Take(UpdaterTests.ServiceReceived);
            Assert.Equal("13081", answer.msgtype);
            // Single also checks that the service recorded exactly one request for this app.
            ZenreVik.UpdateInfo asked = UpdaterTests.ServiceManage.updateList.Single(x => x.AppName == "renbetor_sip");
            // The helper's folder is the sip subfolder of the test's base directory, and its own
            // process name is listed to be killed.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sip"), asked.MainPath);
            Assert.Equal(new[] { "renbetor_sip" }, asked.KillProcess);
        }
    }
}
