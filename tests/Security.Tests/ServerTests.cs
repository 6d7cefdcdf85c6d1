/*
 * Exercises the SSO client in two modes: server mode, where each call goes through the host on
 * port 11000 with a domain service account, and client mode, built from a certificate file or from
 * a thumbprint in the machine store. Each test checks that the returned sign-in URLs or SLTs were
 * issued for the requested account. The last test checks that a malformed ID gives empty text and
 * leaves the service fault in the event log. xUnit creates one ServerHost fixture for the whole
 * class, so every test here shares it.
 */
using System.Security.Cryptography.X509Certificates;
using Quasato.Windows.Live.Library;
using Xunit;
using Client = Quasato.Windows.Live.SSOClient.SSOClient;

namespace Quasato.Windows.Live.Tests
{
    /// <summary>
    /// The SSO server's host called by SSOClient in server mode, and SSOClient in client mode.
    /// </summary>
    public class ServerTests : IClassFixture<ServerHost>
    {
        /// <summary>
        /// A new client is built for each call, so no client state carries over between tests or
        /// loop iterations.
        /// </summary>
        static Client ServerClient()
        {
            return new Client("localhost", 11000, "QUASATO\\svc", "svcpass");
        }

        [Fact]
        public void ServerModeGetsAnSLTThroughTheHost()
        {
            Harness.AssertTokenIssued(ServerClient().GetSLT(Harness.Alice), Harness.Alice);
        }

        [Fact]
        public void ServerModeGetsTheSignInURLOfEachService()
        {
            // The two arrays run in parallel: index i pairs a service with the reply host its URL
            // must contain, so i = 1 pairs SkyDrive with the SkyDrive address.
            string[] addresses = { "mail.live.com", "skydrive.live.com", "calendar.live.com", "photos.live.com" };
            LiveServiceTypes[] services = { LiveServiceTypes.Email, LiveServiceTypes.SkyDrive, LiveServiceTypes.Calendar, LiveServiceTypes.PhotoGallery };
            for (int i = 0; i < services.Length; i++)
            {
                string url = ServerClient().GetRedirectionURL(Harness.Alice, services[i]);
                Assert.StartsWith("https://login.live.com/ppsecure/post.srf?wa=wsignin1.0", url);
                Assert.Contains("&wreply=http%3A%2F%2F" + addresses[i] + "%2F&", url);
                // Only Email, at index 0, is expected to carry the SSL policy value; the other
                // three services carry the plain one.
                Assert.Contains(i == 0 ? "&wp=MBI_SSL&" : "&wp=MBI&", url);
                Harness.AssertIssued(url, Harness.Alice);
            }
        }

        [Fact]
        public void ClientModeByCertificateFile()
        {
            // One client in client mode, loaded from a PFX file and its password, serves both a
            // redirection URL and an SLT call.
            Client client = new Client(12345, string.Empty, 300, "/etc/ssl/quasato/client.pfx", "quasato");
            Harness.AssertIssued(client.GetRedirectionURL(Harness.Alice, LiveServiceTypes.Photo), Harness.Alice);
            Harness.AssertTokenIssued(client.GetSLT(Harness.Alice), Harness.Alice);
        }

        [Fact]
        public void ClientModeByThumbprint()
        {
            // stubs/make-certs.sh put the client certificate with its key in the machine's store.
            string thumbprint = new X509Certificate2("/etc/ssl/quasato/client.crt").Thumbprint;
            // Same settings as the file case, but this passes only if the certificate and its
            // private key are found in the machine store by thumbprint.
            Client client = new Client(12345, string.Empty, 300, thumbprint);
            Harness.AssertTokenIssued(client.GetSLT(Harness.Alice), Harness.Alice);
        }

        [Fact]
        public void AMalformedIDGivesEmptyTextAndLogsTheServiceFault()
        {
            // "alice" has no @, so the call returns empty text instead of throwing; the fault
            // shows up only in the most recent event log entry.
            Assert.Equal(string.Empty, ServerClient().GetRedirectionURL("alice", LiveServiceTypes.SkyDrive));
            string entry = Harness.LastEventLogEntry();
            Assert.Contains("Source: Windows Live SSO Server", entry);
            Assert.Contains("grab an SLT for user: alice.", entry);
            Assert.Contains("soap:Client: The sign-in name is not valid.", entry);
            Assert.Contains("0x80048821: Sign-in name 'alice' is empty or has no @.", entry);
        }
    }
}
