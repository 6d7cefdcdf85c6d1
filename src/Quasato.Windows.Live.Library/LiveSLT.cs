using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace Quasato.Windows.Live.SSO
{
    /// <summary>
    /// Client of the Windows Live credential service. It asks the service for a short lived token
    /// (SLT) for a sign-in name, with the site's certificate as the client certificate, and builds
    /// the sign-in URLs that carry a fresh SLT to a Live service.
    /// </summary>
    public class LiveSLT
    {
        private const String DefaultServiceURL = "https://api.login.live.com/pksecure/PPSACredentialPK.srf";
        private const String SignInURL = "https://login.live.com/ppsecure/post.srf?wa=wsignin1.0&rpsnv=10&ct={0}&rver=5.5.4177.0&wp={1}&lc=1033&wreply={2}&slt={3}";
        // {0} site ID, {1} sign-in name, {2} login seconds
        private const String RequestTemplate =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
            "<soap:Header><WSSecurityHeader xmlns=\"http://schemas.microsoft.com/Passport/SoapServices/CredentialServiceAPI/V1\">" +
            "<version>eshHeader25</version><ppSoapHeader25><![CDATA[" +
            "<s:ppSoapHeader xmlns:s=\"http://schemas.microsoft.com/Passport/SoapServices/SoapHeader\" version=\"1.0\">" +
            "<s:lcid>1033</s:lcid><s:sitetoken><t:siteheader xmlns:t=\"http://schemas.microsoft.com/Passport/SiteToken\" id=\"{0}\"/></s:sitetoken>" +
            "</s:ppSoapHeader>]]></ppSoapHeader25></WSSecurityHeader></soap:Header>" +
            "<soap:Body><GetSLT xmlns=\"http://schemas.microsoft.com/Passport/SoapServices/CredentialServiceAPI/V1\">" +
            "<PassIDIn><pit>PASSID_SIGNINNAME</pit><bstrID>{1}</bstrID></PassIDIn><LoginSeconds>{2}</LoginSeconds>" +
            "</GetSLT></soap:Body></soap:Envelope>";

        private X509Certificate2 _certificate;
        private String _siteid;
        private String _webproxy;
        private Int32 _logintimeout;
        private String _exceptioncode;
        private String _exceptionmessage;
        private String _innerexceptioncode;
        private String _innerexceptionmessage;

        #region Properties
        /// <summary>
        /// The SOAP fault code, or the transport status, of the last failed GetSLT.
        /// </summary>
        public String ExceptionCode
        {
            get { return _exceptioncode; }
        }

        public String ExceptionMessage
        {
            get { return _exceptionmessage; }
        }

        /// <summary>
        /// The code in the fault's detail, or the type of the transport error's cause.
        /// </summary>
        public String InnerExceptionCode
        {
            get { return _innerexceptioncode; }
        }

        public String InnerExceptionMessage
        {
            get { return _innerexceptionmessage; }
        }
        #endregion

        /// <summary>
        /// Loads the certificate with its key from the local computer's personal store.
        /// </summary>
        public LiveSLT(string certificatethumbprint, string siteid, string webproxy, int logintimeout)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, certificatethumbprint, false);
            store.Close();
            if (found.Count == 0)
                throw new ApplicationException("No certificate with thumbprint " + certificatethumbprint + " in the local computer's personal store.");
            _certificate = found[0];
            _siteid = siteid;
            _webproxy = webproxy;
            _logintimeout = logintimeout;
        }

        /// <summary>
        /// Loads the certificate with its key from a PKCS#12 (.pfx) file.
        /// </summary>
        public LiveSLT(string certificatefile, string certificatepassword, string siteid, string webproxy, int logintimeout)
        {
            _certificate = new X509Certificate2(certificatefile, certificatepassword);
            _siteid = siteid;
            _webproxy = webproxy;
            _logintimeout = logintimeout;
        }

        /// <summary>
        /// Asks the credential service (appSetting CredentialServiceURL, else its published
        /// address) for an SLT. On a SOAP fault or a transport error the Exception properties are
        /// filled and the error is thrown on.
        /// </summary>
        public string GetSLT(string windowsliveid)
        {
            string serviceurl = ConfigurationManager.AppSettings["CredentialServiceURL"];
            if (String.IsNullOrEmpty(serviceurl)) serviceurl = DefaultServiceURL;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceurl);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"#GetSLT\"");
            request.ClientCertificates.Add(_certificate);
            if (!String.IsNullOrEmpty(_webproxy)) request.Proxy = new WebProxy(_webproxy);
            byte[] body = Encoding.UTF8.GetBytes(String.Format(RequestTemplate, SecurityElement.Escape(_siteid),
                SecurityElement.Escape(windowsliveid), _logintimeout));
            try
            {
                using (Stream requeststream = request.GetRequestStream())
                    requeststream.Write(body, 0, body.Length);
                using (WebResponse response = request.GetResponse())
                {
                    string slt = ReadElement(LoadXml(response), "SLT");
                    if (slt == null) throw new ApplicationException("The credential service returned no SLT.");
                    return slt;
                }
            }
            catch (WebException ex)
            {
                XmlDocument fault = null;
                try { if (ex.Response != null) fault = LoadXml(ex.Response); }
                catch (XmlException) { }
                if (fault != null && ReadElement(fault, "faultcode") != null)
                {
                    _exceptioncode = ReadElement(fault, "faultcode");
                    _exceptionmessage = ReadElement(fault, "faultstring");
                    _innerexceptioncode = ReadElement(fault, "code");
                    _innerexceptionmessage = ReadElement(fault, "text");
                }
                else
                {
                    _exceptioncode = ex.Status.ToString();
                    _exceptionmessage = ex.Message;
                    if (ex.InnerException != null)
                    {
                        _innerexceptioncode = ex.InnerException.GetType().Name;
                        _innerexceptionmessage = ex.InnerException.Message;
                    }
                }
                throw;
            }
        }

        public string GetEmailRedirectLocation(string windowsliveid)
        {
            return GetRedirectLocation(windowsliveid, "http://mail.live.com/", "MBI_SSL");
        }

        public string GetSkyDriveRedirectLocation(string windowsliveid)
        {
            return GetRedirectLocation(windowsliveid, "http://skydrive.live.com/", "MBI");
        }

        public string GetCalendarRedirectLocation(string windowsliveid)
        {
            return GetRedirectLocation(windowsliveid, "http://calendar.live.com/", "MBI");
        }

        public string GetPhotoRedirectLocation(string windowsliveid)
        {
            return GetRedirectLocation(windowsliveid, "http://photos.live.com/", "MBI");
        }

        /// <summary>
        /// The sign-in URL that carries a fresh SLT to the given service address.
        /// </summary>
        private string GetRedirectLocation(string windowsliveid, string serviceaddress, string policy)
        {
            string slt = GetSLT(windowsliveid);
            long ct = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return String.Format(SignInURL, ct, policy, Uri.EscapeDataString(serviceaddress), Uri.EscapeDataString(slt));
        }

        private static XmlDocument LoadXml(WebResponse response)
        {
            XmlDocument document = new XmlDocument();
            using (Stream responsestream = response.GetResponseStream())
                document.Load(responsestream);
            return document;
        }

        /// <summary>
        /// The text of the first element with this local name, in any namespace; null when none.
        /// </summary>
        private static string ReadElement(XmlDocument document, string localname)
        {
            XmlNodeList nodes = document.GetElementsByTagName(localname, "*");
            return nodes.Count > 0 ? nodes[0].InnerText : null;
        }
    }
}
