using System.ServiceModel;

namespace Quasato.Windows.Live.Library
{
    /// <summary>
    /// The contract the SSO server hosts on net.tcp://server:port/SSOServer and that SSOClient
    /// calls in server mode. Both return empty text when no token or URL can be had.
    /// </summary>
    [ServiceContract]
    public interface ISSOServerEngine
    {
        [OperationContract]
        string GetSLT(string windowsliveid);

        [OperationContract]
        string GetRedirectionURL(string windowsliveid, LiveServiceTypes desiredservice);
    }
}
