/*
 * Prepares the test process and gives the facts shared helpers. When the module loads, before any
 * test runs, the base directory is pointed at a temp folder for this process, and assemblies that
 * fail to load are looked up in the wpf subfolder. Facts get fresh folders under the run root,
 * loopback HTTP servers with a reply they supply, timed takes from blocking collections and shell
 * scripts. GatewayFixture starts the gateway executable once for the "gateway" collection and
 * waits until its port accepts connections.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

namespace Renbetor.Tests
{
    public static class TestSetup
    {
        /// <summary>The parts' shared output folder (bin/&lt;Configuration&gt;/).</summary>
        public static string OutputRoot => typeof(TestSetup).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "OutputRoot").Value;

        /// <summary>This run's own folder; the parts' base directory is its "\ZenreVik\" child.</summary>
        public static string RunRoot;

        /// <summary>
        /// The parts write into their base directory: the tests give them their own. It is named
        /// like the update service's folder with '\' joins, as the updater's Constant.PrePath reads it.
        /// </summary>
        [ModuleInitializer]
        public static void SetBaseDirectory()
        {
            // The process id keeps simultaneous runs apart.
            RunRoot = Path.Combine(Path.GetTempPath(), "renbetor-tests-" + Environment.ProcessId);
            string baseDirectory = RunRoot + "\\ZenreVik\\";
            Directory.CreateDirectory(baseDirectory);
            // Later reads of the base directory, by the tests and the client code alike, return
            // this folder.
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDirectory);
            string wpf = Path.Combine(Path.GetDirectoryName(typeof(TestSetup).Assembly.Location), "wpf");
            // Resolving only fires after the normal load fails, so assemblies next to the tests
            // still win; a null return lets the load fail as usual.
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                string path = Path.Combine(wpf, name.Name + ".dll");
                return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
            };
        }

        public static string NewFolder(string name)
        {
            string path = Path.Combine(RunRoot, name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A loopback HTTP server answering each request with reply(path and query, body); returns its base URL.
        /// </summary>
        public static string StartHttp(Func<HttpListenerRequest, string, byte[]> reply)
        {
            // Binding port 0 lets the OS pick a free port, which is read and then released for
            // HttpListener.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener http = new HttpListener();
            http.Prefixes.Add(url + "/");
            http.Start();
            // Requests are answered one at a time on a background thread that loops forever and
            // does not keep the process alive.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = http.GetContext();
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    context.Response.OutputStream.Write(reply(context.Request, body));
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return url;
        }

        public static T Take<T>(BlockingCollection<T> items, int milliseconds = 10000)
        {
            // Fails the fact with a message if nothing arrives within the timeout, ten seconds by
            // default.
            Assert.True(items.TryTake(out T item, milliseconds), "nothing arrived in time");
            return item;
        }

        public static void MakeExecutable(string path, string script)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            // On Unix the script needs the execute bit; Windows has no such file mode.
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }
    }

    /// <summary>Runs the gateway stand-in (stubs/gateway) from the build output.</summary>
    public class GatewayFixture : IDisposable
    {
        private readonly Process process;

        public GatewayFixture()
        {
            string exe = Path.Combine(TestSetup.OutputRoot, "gateway", OperatingSystem.IsWindows() ? "renbetor_gateway.exe" : "renbetor_gateway");
            process = Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false });
            // Tries port 15156 up to 50 times, 100 ms apart, about five seconds; the first
            // successful connection returns.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", 15156))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Kills the gateway once the collection's facts have finished.
            process.Kill();
        }
    }

    [CollectionDefinition("gateway")]
    public class GatewayCollection : ICollectionFixture<GatewayFixture>
    {
    }
}
