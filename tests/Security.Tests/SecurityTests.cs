using Microsoft.SharePoint;
using Quasato.Windows.Live.Security;
using Xunit;

namespace Quasato.Windows.Live.Tests
{
    /// <summary>
    /// The Windows Live ID lookups, called as the web part calls them, against the test directory
    /// (stubs/directory/users.ldif on 127.0.0.1:3890).
    /// </summary>
    public class SecurityTests
    {
        const string Directory = "DOMAIN=127.0.0.1:3890;PROPERTY=mail,otherMailbox";

        static string Lookup(string login, string configuration)
        {
            return new ActiveDirectoryEmailSecurity().GetWindowsLiveID(login, configuration, Harness.LiveDomain);
        }

        [Fact]
        public void DirectoryLookupBindsAsTheServiceUser()
        {
            // alice's Live ID is only in the second listed attribute.
            Assert.Equal(Harness.Alice, Lookup("QUASATO\\alice", Directory + ";USER=svc;PASSWORD=svcpass"));
        }

        [Fact]
        public void DirectoryLookupWithoutServiceUserTakesTheFirstListedAttribute()
        {
            // bob has Live IDs in both attributes.
            Assert.Equal("bob@live.quasato.test", Lookup("QUASATO\\bob", Directory));
            Assert.Equal("robert@live.quasato.test", Lookup("bob", "DOMAIN=127.0.0.1:3890;PROPERTY=otherMailbox,mail"));
        }

        [Theory]
        [InlineData("QUASATO\\carol", Directory)]
        [InlineData("QUASATO\\nobody", Directory)]
        [InlineData("QUASATO\\alice", Directory + ";USER=svc;PASSWORD=wrong")]
        [InlineData("QUASATO\\alice", "DOMAIN=127.0.0.1:1;PROPERTY=mail,otherMailbox")]
        [InlineData("QUASATO\\alice", "DOMAIN=127.0.0.1:3890")]
        public void DirectoryLookupGivesEmptyText(string login, string configuration)
        {
            // No Live ID, an unknown user, a wrong password, an unreachable server, one segment.
            Assert.Equal(string.Empty, Lookup(login, configuration));
        }

        [Fact]
        public void SharePointLookupReadsTheCurrentUsersEmail()
        {
            SharePointEmailSecurity sharepoint = new SharePointEmailSecurity();
            SPContext.Current = new SPContext { Web = new SPWeb { CurrentUser = new SPUser { LoginName = "QUASATO\\carol", Email = "carol@live.quasato.test" } } };
            try
            {
                Assert.Equal("carol@live.quasato.test", sharepoint.GetWindowsLiveID(SPContext.Current, string.Empty, Harness.LiveDomain));
                Assert.Equal(string.Empty, sharepoint.GetWindowsLiveID("QUASATO\\carol", string.Empty, Harness.LiveDomain));
            }
            finally
            {
                SPContext.Current = null;
            }
        }
    }
}
