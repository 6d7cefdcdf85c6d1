using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Xunit;
using Client = Quasato.Windows.Live.SSOClient.SSOClient;

namespace Quasato.Windows.Live.Tests
{
    /// <summary>
    /// The SSO server's exe run from its starts: /help, /console, as a service, /install and
    /// /uninstall. The running servers are copies with their own port and settings.
    /// </summary>
    public class ProgramTests
    {
        const string UnknownThumbprint = "00112233445566778899AABBCCDDEEFF00112233";

        /// <summary>
        /// Ends what is left of a server copy's processes when a test fails half way.
        /// </summary>
        static void Kill(string exe)
        {
            using (Process pkill = Harness.Start("pkill", "-KILL -f " + exe)) pkill.WaitForExit();
        }

        [Fact]
        public void HelpPrintsTheUsage()
        {
            string output = Harness.Run("mono", Harness.ServerExe + " /help");
            Assert.Contains("Quasato Institute SSO Server Service - Console Mode Help", output);
            Assert.Contains("/install\n>> This will install the service.", output);
            Assert.Contains("/console\n>> This will run the service in console mode.", output);
        }

        [Fact]
        public void ConsoleModeServesUntilEscape()
        {
            // With no certificate file the server looks the thumbprint up in the machine's store.
            string exe = Harness.ServerCopy("Port", "11001", "CertificateFile", string.Empty, "CertificateThumbPrint", UnknownThumbprint);
            // script gives the server a terminal, which Console.ReadKey needs.
            using (Process server = Harness.Start("script", "-qec \"mono " + exe + " /console\" /dev/null"))
            try
            {
                string line;
                while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("net.tcp://")) { }
                Assert.Equal("net.tcp://localhost:11001/SSOServer", line.Trim());
                Assert.Equal(string.Empty, Harness.GetSLTWhenUp(11001));
                Assert.Contains("No certificate with thumbprint " + UnknownThumbprint, Harness.LastEventLogEntry());
                // Mono sets the terminal up when ReadKey first runs and may drop a key sent before.
                for (int press = 0; press < 10 && !server.HasExited; press++)
                {
                    server.StandardInput.BaseStream.Write(new byte[] { 27 }, 0, 1);
                    server.StandardInput.BaseStream.Flush();
                    server.WaitForExit(2000);
                }
                Assert.True(server.WaitForExit(20000), "Escape did not stop the server");
            }
            finally
            {
                Kill(exe);
            }
        }

        [Fact]
        public void ServiceOpensTheHostOnStartAndClosesItOnStop()
        {
            string exe = Harness.ServerCopy("Port", "11002", "CertificateFile", "/nonexistent/client.pfx");
            using (Process service = Harness.Start("mono-service", "--debug -l:" + exe + ".lock " + exe))
            try
            {
                Assert.Equal(string.Empty, Harness.GetSLTWhenUp(11002));
                Assert.Contains("/nonexistent/client.pfx", Harness.LastEventLogEntry());
                Harness.Run("kill", "-TERM " + service.Id);
                Assert.True(service.WaitForExit(20000), "the service did not stop");
            }
            finally
            {
                Kill(exe);
            }
            Assert.Throws<SocketException>(() => new Client("localhost", 11002, "QUASATO\\svc", "svcpass").GetSLT(Harness.Alice));
        }

        [Fact]
        public void AServiceWhoseHostCannotOpenDoesNotKeepRunning()
        {
            string exe = Harness.ServerCopy("Port", "11003");
            TcpListener taken = new TcpListener(System.Net.IPAddress.Any, 11003);
            taken.Start();
            using (Process service = Harness.Start("mono-service", "--debug -l:" + exe + ".lock " + exe))
            try
            {
                Assert.True(service.WaitForExit(20000), "the service runs without its host");
                Assert.NotEqual(0, service.ExitCode);
            }
            finally
            {
                taken.Stop();
                Kill(exe);
            }
        }

        [Fact]
        public void InstallAndUninstallRunTheInstallers()
        {
            Assert.DoesNotContain("Exception", Harness.Run("mono", Harness.ServerExe + " /install"));
            Assert.DoesNotContain("Exception", Harness.Run("mono", Harness.ServerExe + " /uninstall"));
        }
    }
}
