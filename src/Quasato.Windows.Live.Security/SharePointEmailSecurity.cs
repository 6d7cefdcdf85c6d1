/*
 * Returns the current SharePoint user's email whenever credentials is an SPContext, ignoring its
 * value, the configuration and the domain; otherwise returns an empty string.
 */
using Microsoft.SharePoint;

namespace Quasato.Windows.Live.Security
{
    public class SharePointEmailSecurity : ISecurityProvider
    {
        public string GetWindowsLiveID(object credentials, string configuration, string windowslivedomain)
        {
            if (credentials != null && credentials is SPContext)
            {
                return SPContext.Current.Web.CurrentUser.Email;
            }
            else
                return string.Empty;
        }
    }
}
