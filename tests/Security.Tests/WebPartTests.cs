/*
 * Renders the web part by running the example host under mono with a query string, then searches
 * the HTML for sign-in links, the displayed account and which buttons appear. The ServerService
 * fixture is shared by the whole class and keeps the SSO server service up, which the
 * AccessType=Server cases rely on. The user value is a domain login with its backslash
 * percent-encoded as %5C.
 */
using System.IO;
using Xunit;

namespace Quasato.Windows.Live.Tests
{
    /// <summary>
    /// LiveEDUPart on the example page, rendered by the example host as the README runs it.
    /// Server access goes through the SSO server running as a service.
    /// </summary>
    public class WebPartTests : IClassFixture<ServerService>
    {
        /// <summary>
        /// The quotes keep the whole query, ampersands included, as one argument to Host.exe;
        /// example defaults to the repository's example folder, and a copy can be passed instead.
        /// </summary>
        static string Render(string query, string example = null)
        {
            return Harness.Run("mono", Path.Combine(example ?? Path.Combine(Harness.Root, "example"), "bin", "Host.exe") + " \"" + query + "\"");
        }

        static void AssertSignInLinks(string html, string windowsliveid)
        {
            Assert.Contains("wreply=http%3A%2F%2Fmail.live.com%2F", html);
            Assert.Contains("wreply=http%3A%2F%2Fskydrive.live.com%2F", html);
            // Splitting on "window.open(" gives one piece per link after the first piece; only
            // pieces holding slt= are checked for the expected account.
            foreach (string link in html.Split(new[] { "window.open(" }, System.StringSplitOptions.None))
                if (link.Contains("slt=")) Harness.AssertIssued(link, windowsliveid);
        }

        [Fact]
        public void DirectAccessLinksADirectoryUser()
        {
            string html = Render("user=QUASATO%5Calice");
            AssertSignInLinks(html, Harness.Alice);
            // The account appears with its local part in bold and a line break after the @.
            Assert.Contains("<span><b>alice</b>@<br>live.quasato.test</span>", html);
        }

        [Fact]
        public void ServerAccessLinksADirectoryUser()
        {
            string html = Render("user=QUASATO%5Calice&AccessType=Server");
            AssertSignInLinks(html, Harness.Alice);
        }

        [Fact]
        public void SharePointSiteUsersEmailIsTheAccount()
        {
            string html = Render("user=QUASATO%5Ccarol&email=carol.site@live.quasato.test");
            // The expected account is the address from the email parameter, not a directory value.
            AssertSignInLinks(html, "carol.site@live.quasato.test");
            Assert.Contains("<span><b>carol.site</b>@<br>live.quasato.test</span>", html);
        }

        [Fact]
        public void AUserWithoutLiveIDGetsTheDefaultLinks()
        {
            // carol has no Live ID in the directory, so each link falls back to the plain service
            // address; &#39; is the HTML-encoded single quote.
            string html = Render("user=QUASATO%5Ccarol&AccessType=Server");
            Assert.Contains("window.open(&#39;http://mail.live.com&#39;)", html);
            Assert.Contains("window.open(&#39;http://skydrive.live.com&#39;)", html);
        }

        [Fact]
        public void DisplayMailLoginFalseInWebConfigHidesTheMailButton()
        {
            // The temporary copy has a GUID in its name, so the edited web.config never touches
            // the shared example folder or another run's copy.
            string example = Path.Combine(Path.GetTempPath(), "quasato-example-" + System.Guid.NewGuid().ToString("N"));
            Harness.Run("cp", "-r " + Path.Combine(Harness.Root, "example") + " " + example);
            string config = Path.Combine(example, "web.config");
            // The key is inserted right after the opening appSettings tag, so the test depends on
            // web.config containing that exact tag.
            File.WriteAllText(config, File.ReadAllText(config).Replace("<appSettings>", "<appSettings><add key=\"DisplayMailLogin\" value=\"false\" />"));
            string html = Render("user=QUASATO%5Calice", example);
            Assert.DoesNotContain("images/mail.png", html);
            Assert.Contains("src=\"images/skydrive.png\"", html);
        }

        [Fact]
        public void AWebConfigKeyOverridesTheTagAttribute()
        {
            // The unmodified example must render images/mail.png and must contain tag-mail.png
            // nowhere.
            string html = Render("user=QUASATO%5Calice");
            Assert.Contains("src=\"images/mail.png\"", html);
            Assert.DoesNotContain("tag-mail.png", html);
        }
    }
}
