/*
 * Maps credentials, a configuration string and a domain to an email address.
 */
namespace Quasato.Windows.Live.Security
{
    public interface ISecurityProvider
    {
        string GetWindowsLiveID(object credentials, string configuration,string windowslivedomain);
    }
}
