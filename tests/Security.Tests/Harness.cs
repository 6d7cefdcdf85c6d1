using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Quasato.Windows.Live.SSOServer;
using Xunit;

// The tests share the server's port, the stand-ins' logs and the event log, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quasato.Windows.Live.Tests
{
    /// <summary>
    /// Paths, processes and logs the tests share. The stand-ins are started by test.sh.
    /// </summary>
    static class Harness
    {
        public const string LiveDomain = "live.quasato.test";
        public const string Alice = "alice@" + LiveDomain;

        public static readonly string Root = FindRoot();
        public static readonly string ServerExe = Path.Combine(Root, "src", "Quasato.Windows.Live.SSOServer", "bin", "Debug", "Quasato.Windows.Live.SSOServer.exe");
        public static readonly string EventLogFolder = Path.Combine(Path.GetTempPath(), "quasato-eventlog-" + Guid.NewGuid().ToString("N"));

        static Harness()
        {
            // Mono writes event-log entries, this process's and its children's, as files here.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogFolder);
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Security.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// GetSLT in server mode, once the server at this port answers.
        /// </summary>
        public static string GetSLTWhenUp(int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new SSOClient.SSOClient("localhost", port, "QUASATO\\svc", "svcpass").GetSLT(Alice);
                }
                catch (SocketException)
                {
                    if (attempt == 100) throw;
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Mono numbers the entries' files 1.log, 2.log and so on.
        /// </summary>
        public static string LastEventLogEntry()
        {
            return File.ReadAllText(new DirectoryInfo(Path.Combine(EventLogFolder, "Application")).GetFiles()
                .OrderBy(file => int.Parse(Path.GetFileNameWithoutExtension(file.Name))).Last().FullName);
        }

        public static Process Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            return Process.Start(info);
        }

        /// <summary>
        /// Runs a program to its end and returns what it printed.
        /// </summary>
        public static string Run(string file, string arguments)
        {
            using (Process process = Start(file, arguments))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), file + " " + arguments + " did not end");
                Assert.True(process.ExitCode == 0, output);
                return output;
            }
        }

        /// <summary>
        /// A copy of the built SSO server whose App.config has these settings changed, as an
        /// administrator would set them; returns the copy's exe.
        /// </summary>
        public static string ServerCopy(params string[] settings)
        {
            string built = Path.GetDirectoryName(ServerExe);
            string copy = Path.Combine(Path.GetTempPath(), "quasato-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(copy);
            foreach (string file in Directory.GetFiles(built)) File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            string exe = Path.Combine(copy, "Quasato.Windows.Live.SSOServer.exe");
            XmlDocument config = new XmlDocument();
            config.Load(exe + ".config");
            for (int i = 0; i < settings.Length; i += 2)
                ((XmlElement)config.SelectSingleNode("//appSettings/add[@key='" + settings[i] + "']")).SetAttribute("value", settings[i + 1]);
            config.Save(exe + ".config");
            return exe;
        }

        /// <summary>
        /// Asserts that the text carries an SLT and that the credential service stand-in issued it
        /// for this sign-in name.
        /// </summary>
        public static void AssertIssued(string text, string windowsliveid)
        {
            Match slt = Regex.Match(text, @"slt=([^&'""]+)");
            Assert.True(slt.Success, "no SLT in " + text);
            AssertTokenIssued(Uri.UnescapeDataString(slt.Groups[1].Value), windowsliveid);
        }

        public static void AssertTokenIssued(string token, string windowsliveid)
        {
            string issued = File.ReadAllText("/tmp/quasato-standins/credential-service.log");
            Assert.Contains("SLT " + token + " for " + windowsliveid + "\n", issued);
        }
    }

    /// <summary>
    /// The SSO server's net.tcp host, opened in this process as the service opens it.
    /// </summary>
    public class ServerHost : IDisposable
    {
        public ServerHost()
        {
            Assert.Empty(ServiceManager.StartService());
        }

        public void Dispose()
        {
            ServiceManager.StopService();
        }
    }

    /// <summary>
    /// The built SSO server run as a service by mono-service, as the README runs it.
    /// </summary>
    public class ServerService : IDisposable
    {
        readonly Process _service = Harness.Start("mono-service", "--debug -l:" + Harness.ServerExe + ".lock " + Harness.ServerExe);

        public ServerService()
        {
            Harness.GetSLTWhenUp(11000);
        }

        public void Dispose()
        {
            // Mono's host may hold its close for sessions that finished clients left behind; the
            // service's own stop is tested in ProgramTests.
            Harness.Run("kill", "-TERM " + _service.Id);
            if (!_service.WaitForExit(20000)) _service.Kill();
        }
    }
}
