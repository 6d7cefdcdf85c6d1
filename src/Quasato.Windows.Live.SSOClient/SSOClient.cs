/*
 * Gets a sign-in token (SLT) and service redirection URLs for a Windows Live ID in one of two
 * ways. It either calls a remote SSO server over WCF net.tcp or builds a LiveSLT locally from a
 * certificate. The constructor used fixes the mode in _accesstype: the username/password
 * constructor selects Server, and both certificate constructors select Client. In Server mode,
 * GetSLT and GetRedirectionURL each open a new SSOServerClient with Windows credentials, make one
 * request and close it. In Client mode they each build a new LiveSLT. SSOServerClient is a thin
 * proxy that forwards both operations to the WCF channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Quasato.Windows.Live.Library;
using Quasato.Windows.Live.SSO;

namespace Quasato.Windows.Live.SSOClient
{
    public class SSOClient: ISSOServerEngine
    {
        private String _servername;
        private Int32 _port;
        private String _username;
        private String _password;
        /// <summary>
        /// Replaced by a new proxy on every OpenClient call, so it is only meaningful between
        /// OpenClient and CloseClient.
        /// </summary>
        private SSOServerClient _client;
        private Int32 _siteid;
        private String _webproxy;
        private Int32 _logintimeout;
        private String _certificatefile;
        private String _certificatepassword;
        private String _certificatethumbprint;
        /// <summary>
        /// Set only by the constructors, so changing properties afterwards never switches between
        /// the remote-server and local-certificate paths.
        /// </summary>
        private SSOAuthenticationMethods _accesstype;

        #region Properties
        public String ServerName
        {
            get { return _servername; }
            set { _servername = value; }
        }

        public Int32 Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public String Username
        {
            get { return _username; }
            set { _username = value; }
        }

        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public Int32 SiteID
        {
            get { return _siteid; }
            set { _siteid = value; }
        }

        public String WebProxy
        {
            get { return _webproxy; }
            set { _webproxy = value; }
        }

        public Int32 LoginTimeout
        {
            get { return _logintimeout; }
            set { _logintimeout = value; }
        }

        public String CertificateFile
        {
            get { return _certificatefile; }
            set { _certificatefile = value; }
        }

        public String CertificatePassword
        {
            get { return _certificatepassword; }
            set { _certificatepassword = value; }
        }

        public String CertificateThumbprint
        {
            get { return _certificatethumbprint; }
            set { _certificatethumbprint = value; }
        }
        #endregion

        public SSOClient(string servername, Int32 port, string username, string password)
        {
            _servername = servername;
            _port = port;
            _username = username;
            _password = password;
            // Server mode leaves the certificate and site fields unset; OpenClient reads only
            // server, port, username and password.
            _accesstype = SSOAuthenticationMethods.Server;
        }

        public SSOClient(Int32 siteid, string webproxy, Int32 logintimeout, string certificatefile, string certificatepassword)
        {
            _siteid = siteid;
            _webproxy = webproxy;
            _logintimeout = logintimeout;
            _certificatefile = certificatefile;
            _certificatepassword = certificatepassword;
            // The certificate-file constructor blanks the thumbprint, so a LiveSLT is built from
            // the file and its password.
            _certificatethumbprint = String.Empty;
            _accesstype = SSOAuthenticationMethods.Client;
        }

        public SSOClient(Int32 siteid, string webproxy, Int32 logintimeout, string certificatethumbprint)
        {
            _siteid = siteid;
            _webproxy = webproxy;
            _logintimeout = logintimeout;
            // An empty certificate file is the marker both request methods test to choose the
            // thumbprint overload of LiveSLT.
            _certificatefile = String.Empty;
            _certificatepassword = String.Empty;
            _certificatethumbprint = certificatethumbprint;
            _accesstype = SSOAuthenticationMethods.Client;
        }

        private void OpenClient()
        {
            String uri = "net.tcp://" + _servername + ":" + _port.ToString() + "/SSOServer";
            NetTcpBinding newbinding = new NetTcpBinding();
            // Message size, string length and depth limits are raised to Int32.MaxValue, and the
            // send, receive and close timeouts are all set to 60 minutes.
            newbinding.MaxReceivedMessageSize = Int32.MaxValue;
            newbinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            newbinding.ReaderQuotas.MaxDepth = Int32.MaxValue;
            newbinding.ReceiveTimeout = new TimeSpan(0, 60, 0);
            newbinding.SendTimeout = new TimeSpan(0, 60, 0);
            newbinding.CloseTimeout = new TimeSpan(0, 60, 0);
            _client = new SSOServerClient(newbinding, new System.ServiceModel.EndpointAddress(uri));
            String domain = String.Empty;
            String username = String.Empty;
            if (_username.Contains("\\"))
            {
                domain = _username.Split('\\')[0];
                username = _username.Split('\\')[1];
            }
            else
            {
                // Without a domain prefix, the local machine name is used as the domain, which
                // treats the account as local.
                domain = Environment.MachineName;
                username = _username;
            }
            _client.ClientCredentials.Windows.ClientCredential.Domain = domain;
            _client.ClientCredentials.Windows.ClientCredential.UserName = username;
            _client.ClientCredentials.Windows.ClientCredential.Password = _password;
            // Lets the server impersonate the supplied Windows account when it handles the
            // request.
            _client.ClientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
            _client.Open();
        }

        private void CloseClient()
        {
            _client.Close();
        }

        public String GetSLT(String windowsliveid)
        {
            if (_accesstype == SSOAuthenticationMethods.Server)
            {
                // The channel is opened, used for exactly one call and closed, so no connection is
                // held between requests.
                OpenClient();
                String returnvalue = _client.GetSLT(windowsliveid);
                CloseClient();
                return returnvalue;
            }
            else
            {
                LiveSLT slt = null;
                // Tested with == against String.Empty. A certificate file only counts as absent
                // when it is exactly empty, as the thumbprint constructor sets it.
                if (_certificatefile == String.Empty)
                    slt = new LiveSLT(_certificatethumbprint, _siteid.ToString(), _webproxy, _logintimeout);
                else
                    slt = new LiveSLT(_certificatefile, _certificatepassword, _siteid.ToString(), _webproxy, _logintimeout);
                return slt.GetSLT(windowsliveid);
            }
        }

        public String GetRedirectionURL(String windowsliveid, LiveServiceTypes desiredservice)
        {
            // Same open, call and close sequence as GetSLT, with the service choice passed through
            // to the server unchanged.
            if (_accesstype == SSOAuthenticationMethods.Server)
            {
                OpenClient();
                String returnvalue =  _client.GetRedirectionURL(windowsliveid, desiredservice);
                CloseClient();
                return returnvalue;
            }
            else
            {
                LiveSLT slt = null;
                if (_certificatefile == String.Empty)
                    slt = new LiveSLT(_certificatethumbprint, _siteid.ToString(), _webproxy, _logintimeout);
                else
                    slt = new LiveSLT(_certificatefile, _certificatepassword, _siteid.ToString(), _webproxy, _logintimeout);
                // Maps each known service to its LiveSLT redirect method; any other enum value
                // falls through to the mail location below.
                switch (desiredservice)
                {
                    case LiveServiceTypes.Mail:
                        return slt.GetEmailRedirectLocation(windowsliveid);
                    case LiveServiceTypes.SkyDrive:
                        return slt.GetSkyDriveRedirectLocation(windowsliveid);
                    case LiveServiceTypes.Calendar:
                        return slt.GetCalendarRedirectLocation(windowsliveid);
                    case LiveServiceTypes.Photo:
                        return slt.GetPhotoRedirectLocation(windowsliveid);
                }
                return slt.GetEmailRedirectLocation(windowsliveid);
            }
        }
    }

    /// <summary>
    /// WCF proxy whose two methods pass straight through to the channel that ClientBase creates
    /// from the given binding and endpoint.
    /// </summary>
    class SSOServerClient : ClientBase<ISSOServerEngine>, ISSOServerEngine
    {
        public SSOServerClient(Binding binding, EndpointAddress endpoint)
            : base(binding, endpoint)
        {
        }

        #region ISSOServerEngine Members

        public string GetSLT(string windowsliveid)
        {
            return Channel.GetSLT(windowsliveid);
        }

        public string GetRedirectionURL(string windowsliveid, LiveServiceTypes desiredservice)
        {
            return Channel.GetRedirectionURL(windowsliveid, desiredservice);
        }

        #endregion
    }
}
