/*
 * Integration tests that run the updater service against a real local HTTP server and check what
 * it leaves in the log, the registry and the file system. Each test instance picks a free loopback
 * port and writes PluginConfig.xml pointing the service at that port. It serves files from a fresh
 * temporary folder through a background loop. Tests stage files with ServeFile and drive the
 * service through the nested TestService. They then read only the log text written since the
 * instance was created. Dispose stops the service and the listener and deletes the temporary
 * folder.
 */
using Core.Registry;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace UpdaterService.Tests
{
    public class UpdaterServiceTests : IDisposable
    {
        private static readonly string _rootFolderPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Matches where Logger writes: the Logs folder under the base directory, with the file
        /// named after the logger.
        /// </summary>
        private static readonly string _logPath = Path.Combine(_rootFolderPath, "Logs", "UpdaterService.log");

        /// <summary>
        /// Unique for each test instance, so files served in one test never show up in another.
        /// </summary>
        private readonly string _serverFolderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Length of the shared log before this test runs. ReadLog starts from this offset, so
        /// earlier output is ignored.
        /// </summary>
        private readonly long _logStart = File.Exists(_logPath) ? new FileInfo(_logPath).Length : 0;
        private readonly TestService _service = new TestService();

        public UpdaterServiceTests()
        {
            Directory.CreateDirectory(Path.Combine(_serverFolderPath, "PluginUpdaterService"));
            // Port 0 lets the OS choose a free port. The TCP listener is stopped right after
            // reading the port, so HttpListener can bind it.
            var tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            var server = $"http://127.0.0.1:{((IPEndPoint)tcpListener.LocalEndpoint).Port}/";
            tcpListener.Stop();
            // ConfigLoader reads PluginConfig.xml from this same base directory, which points the
            // service at the local server. The trailing slash is needed because WebHelper appends
            // its folder by plain concatenation.
            File.WriteAllText(Path.Combine(_rootFolderPath, "PluginConfig.xml"), $"<PluginConfig><UpdateServer>{server}</UpdateServer></PluginConfig>");
            _listener.Prefixes.Add(server);
            _listener.Start();
            // Fire-and-forget request loop that runs while the listener is listening.
            Task.Run(Serve);
        }

        /// <summary>
        /// The served version equals the one already in the registry, so nothing should be
        /// installed. The service must still log starting and stopping and record its own version.
        /// </summary>
        [Fact]
        public void StartsAndStopsWhenTheServedVersionIsInstalled()
        {
            ServeFile("version", "1.2.3");
            Registry.Current.WriteRegistryValue("PluginUpdaterServiceVersion", "1.2.3");

            _service.StartService();

            Assert.Contains("INFO Starting...", ReadLog());
            Assert.DoesNotContain("installing", ReadLog());
            Assert.Equal("1.0.0.40543", Registry.Current.ReadRegistryValue("UpdaterServiceVersion", null));
            _service.StopService();
            // EndsWith requires the stop message to be the last thing logged, including the line
            // break Logger appends.
            Assert.EndsWith("INFO Stoping..." + Environment.NewLine, ReadLog());
        }

        /// <summary>
        /// With the listener stopped, the version request fails. The test expects an ERROR line and
        /// expects UpdaterServiceVersion to read back as an empty string rather than missing.
        /// </summary>
        [Fact]
        public void StartFailsWhenTheUpdateServerIsDown()
        {
            _listener.Stop();

            _service.StartService();

            Assert.Contains(" ERROR ", ReadLog());
            Assert.Equal(string.Empty, Registry.Current.ReadRegistryValue("UpdaterServiceVersion", null));
        }

        [Fact]
        public void InstallsANewVersion()
        {
            // Ticks make the version unique on each run, so it differs from any version an earlier
            // run left in the registry.
            var version = $"2.0.{DateTime.Now.Ticks}";
            // The trailing newline checks that the version is trimmed before use, as
            // GetLastServiceVersion does.
            ServeFile("version", version + Environment.NewLine);
            ServeFile("PluginUpdaterService.exe", "new exe");
            // The package holds one entry at the archive root and one in a subfolder, so the
            // assertions below cover nested extraction.
            using (var archive = ZipFile.Open(Path.Combine(_serverFolderPath, "PluginUpdaterService", "PluginUpdaterServicePackages.zip"), ZipArchiveMode.Create))
                foreach (var name in new[] { "Plugin.dll", "lib/Plugin.dll" })
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        writer.Write("new dll");
            // Creating the lib subfolder also creates PluginUpdater. Parent gives that folder,
            // which holds the old files to be replaced.
            var folderPath = Directory.CreateDirectory(Path.Combine(_rootFolderPath, "PluginUpdater", "lib")).Parent.FullName;
            File.WriteAllText(Path.Combine(folderPath, "Plugin.dll"), "old dll");
            File.WriteAllText(Path.Combine(folderPath, "lib", "Plugin.dll"), "old dll");

            _service.StartService();

            Assert.Contains($"WARN PluginUpdaterService version {version} installing", ReadLog());
            Assert.Contains($"WARN PluginUpdaterService version {version} installed", ReadLog());
            Assert.Equal("new exe", File.ReadAllText(Path.Combine(folderPath, "PluginUpdaterService.exe")));
            Assert.Equal("new dll", File.ReadAllText(Path.Combine(folderPath, "Plugin.dll")));
            Assert.Equal("new dll", File.ReadAllText(Path.Combine(folderPath, "lib", "Plugin.dll")));
        }

        /// <summary>
        /// A single space trims to an empty version, which the service must report as not found.
        /// </summary>
        [Fact]
        public void WarnsWhenNoVersionIsServed()
        {
            ServeFile("version", " ");

            _service.StartService();

            Assert.Contains("WARN Service's new version is not found", ReadLog());
        }

        /// <summary>
        /// Plugin message logs are staged under the temporary server folder. They are moved into
        /// place in one step after the service starts, so the files for both plugins appear at
        /// once.
        /// </summary>
        [Fact]
        public void RelaysNewPluginMessagesOldestFirst()
        {
            ServeFile("version", string.Empty);
            var configFolderPath = Directory.CreateDirectory(Path.Combine(_serverFolderPath, "config")).FullName;
            // The test relies on ApplicationData resolving from XDG_CONFIG_HOME, as it does on
            // Unix runtimes, so the iiko plugin search looks under this folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configFolderPath);

            _service.StartService();

            var now = DateTime.Now;
            // Plugin A's lines are one and three seconds ahead, and plugin B's new line is two
            // seconds ahead. Relaying oldest first must therefore interleave the files as A, B, A.
            WriteMessages("A", Line(now.AddSeconds(1), "Table 4 paid", "Ann", "Info"), Line(now.AddSeconds(3), "Bill printed", "Ann", "Info"));
            // B also holds a line from an hour ago, which must not be relayed, and a line that
            // does not match the message format.
            WriteMessages("B", Line(now.AddHours(-1), "Old message", "Bob", "Info"), "not a message", Line(now.AddSeconds(2), "Table 7 ordered", "Max", "Warning"));
            Directory.Move(Path.Combine(_serverFolderPath, "iiko"), Path.Combine(configFolderPath, "iiko"));

            var log = ReadLog();
            // Polls up to 100 times at 100 ms, about ten seconds in all, until the newest message
            // appears.
            for (var i = 0; i < 100 && !log.Contains("Bill printed"); i++, log = ReadLog())
                Thread.Sleep(100);

            // Each IndexOf must be non-negative and in order: Table 4 paid, then Table 7 ordered,
            // then Bill printed. A missing line gives -1 and fails the range check.
            var second = log.IndexOf("INFO [Warning] Max: Table 7 ordered");
            Assert.InRange(log.IndexOf("INFO [Info] Ann: Table 4 paid"), 0, second);
            Assert.InRange(second, 0, log.IndexOf("INFO [Info] Ann: Bill printed"));
            Assert.DoesNotContain("Old message", log);
        }

        public void Dispose()
        {
            _service.StopService();
            _listener.Close();
            Directory.Delete(_serverFolderPath, true);
        }

        /// <summary>
        /// Builds a line in Logger's timestamp layout carrying the Message, Sender, Type and time
        /// fields. ReceiveTime and ExpireTime use the default DateTime format.
        /// </summary>
        private static string Line(DateTime time, string text, string sender, string type)
            => $"{time:yyyy-MM-dd HH:mm:ss,fff} INFO Message: {text}, Sender: {sender}, Type: {type}, ReceiveTime: {time}, ExpireTime: {time}";

        /// <summary>
        /// Writes one messages.log in the plugin's folder under the staged iiko tree, overwriting
        /// any earlier content.
        /// </summary>
        private void WriteMessages(string plugin, params string[] lines)
        {
            var logsFolderPath = Directory.CreateDirectory(Path.Combine(_serverFolderPath, "iiko", "CashServer", "Plugins", plugin, "Logs")).FullName;
            File.WriteAllLines(Path.Combine(logsFolderPath, "messages.log"), lines);
        }

        /// <summary>
        /// Files land under the PluginUpdaterService subfolder, matching the URL paths WebHelper
        /// builds.
        /// </summary>
        private void ServeFile(string name, string content)
            => File.WriteAllText(Path.Combine(_serverFolderPath, "PluginUpdaterService", name), content);

        private string ReadLog()
        {
            // ReadWrite sharing lets the test read the log while the logger may still be appending
            // to it.
            using (var stream = new FileStream(_logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = _logStart;
                return new StreamReader(stream).ReadToEnd();
            }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // The absolute path starts with a slash, so /PluginUpdaterService/version maps
                // onto the matching file in the temporary folder.
                var path = _serverFolderPath + context.Request.Url.AbsolutePath;

                // Unknown paths get 404, which makes WebClient downloads throw in the service.
                if (File.Exists(path))
                    using (var file = File.OpenRead(path))
                        file.CopyTo(context.Response.OutputStream);
                else
                    context.Response.StatusCode = 404;

                // Closing the response sends it to the client and ends the exchange.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Exposes OnStart and OnStop so the tests can call them directly, with an empty argument
        /// list for start.
        /// </summary>
        private class TestService : UpdaterService
        {
            public void StartService() => OnStart(new string[0]);

            public void StopService() => OnStop();
        }
    }
}
