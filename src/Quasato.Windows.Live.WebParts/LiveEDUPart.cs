using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.SharePoint;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using Quasato.Windows.Live;
using Quasato.Windows.Live.Library;
using Quasato.Windows.Live.SSOClient;
using Quasato.Windows.Live.Security;

namespace Quasato.Windows.Live.WebParts {
    /// <summary>
    /// The designer replaces {0} with the tag prefix registered for this assembly when the part is
    /// dropped from a toolbox.
    /// </summary>
    [ToolboxData("<{0}:LiveEDUPart runat=server></{0}:LiveEDUPart>")]

    public class LiveEDUPart : WebPart {

        #region Storage Variables
        /// <summary>
        /// Every field here backs a personalisable property, but LoadGlobalSettings runs at the
        /// start of each OnLoad and overwrites any field whose key is present in appSettings, so a
        /// valid web.config value wins over what an editor set for that request.
        /// </summary>
        private string _ssoserver;
        private int _ssoserverport;
        private string _ssoserveruser;
        private string _ssoserveruserpassword;

        /// <summary>
        /// Used only when AccessType is Direct; GetClient passes these to the SSOClient together
        /// with the site ID, proxy and timeout.
        /// </summary>
        private int _siteid;
        private string _proxyserver;
        private int _logintimeout;
        private string _certificatefile;
        private string _certificatepassword;
        private string _certificatethumbprint;

        /// <summary>
        /// AccountStore picks the lookup in GetLiveAccount: SharePoint is honoured only when an
        /// SPContext is usable; every other value, and SharePoint without a context, goes to the
        /// directory lookup.
        /// </summary>
        private AccountStoreTypes _accountstore;
        private string _activedirectorydomain;
        private string _activedirectoryproperty;
        private string _activedirectoryuser;
        private string _activedirectorypassword;

        /// <summary>
        /// GetClient tests only for Direct; any other value connects through the SSO server fields.
        /// </summary>
        private SSOAuthenticationMethods _accesstype;

        private string _liveedudomain;
        private string _liveeduimageurl;

        private bool _displaymaillogin = true;
        private string _mailimageurl;
        private bool _displayskydrivelogin = true;
        private string _skydriveimageurl;
        private bool _displaycalendarlogin;
        private string _calendarimageurl;
        private bool _displayphotologin;
        private string _photoimageurl;
        #endregion

        #region SSO Server Properties
        /// <summary>
        /// The four settings in this group are read only when AccessType is not Direct.
        /// </summary>
        [Category("Windows Live@EDU SSO Server")]
        [Personalizable(true)]
        [Description("If using the middle tier SSO Server for Windows Live Authentication, this is the name of the server.")]
        [WebBrowsable(true)]
        public string SSOServer {
            get { return _ssoserver; }
            set { _ssoserver = value; }
        }

        /// <summary>
        /// A web.config SSOServerPort that does not parse as an int stores 0 here.
        /// </summary>
        [Category("Windows Live@EDU SSO Server")]
        [Personalizable(true)]
        [Description("If using the middle tier SSO Server for Windows Live Authentication, this is the port number the SSO Service is running on.")]
        [WebBrowsable(true)]
        public int SSOServerPort {
            get { return _ssoserverport; }
            set { _ssoserverport = value; }
        }

        [Category("Windows Live@EDU SSO Server")]
        [Personalizable(true)]
        [Description("If using the middle tier SSO Server for Windows Live Authentication, this is the full domain and username to use to access\r\n            the middle tier Single Sign On Server.")]
        [WebBrowsable(true)]
        public string SSOServerUser {
            get { return _ssoserveruser; }
            set { _ssoserveruser = value; }
        }
        [Category("Windows Live@EDU SSO Server")]
        [Personalizable(true)]
        [Description("If using the middle tier SSO Server for Windows Live Authentication, this is the password relating to the user used to access\r\n            the middle tier Single Sign On Server.")]
        [WebBrowsable(true)]
        public string SSOServerPassword {
            get { return _ssoserveruserpassword; }
            set { _ssoserveruserpassword = value; }
        }
        #endregion

        #region Direct Connection Properties
        /// <summary>
        /// The settings in this group are read only when AccessType is Direct.
        /// </summary>
        [Category("Windows Live@EDU Direct Connection")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, this is the Site ID supplied by Live@EDU's Ed-Desk.")]
        [WebBrowsable(true)]
        public int SiteID {
            get { return _siteid; }
            set { _siteid = value; }
        }

        [Category("Windows Live@EDU Direct Connection")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, this is the proxy server (if required) used to connect to the internet.")]
        [WebBrowsable(true)]
        public string ProxyServer {
            get { return _proxyserver; }
            set { _proxyserver = value; }
        }

        /// <summary>
        /// Seconds, per the description, passed unchanged into the direct SSOClient; a web.config
        /// value that does not parse as an int stores 0.
        /// </summary>
        [Category("Windows Live@EDU Direct Connection")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, this is time (in seconds) that issued Short Lived Tokens are valid for.")]
        [WebBrowsable(true)]
        public int LoginTimeout {
            get { return _logintimeout; }
            set { _logintimeout = value; }
        }

        /// <summary>
        /// When this is neither null nor empty, GetClient loads the certificate from this file with
        /// CertificatePassword and CertificateThumbprint is not read.
        /// </summary>
        [Category("Windows Live@EDU Direct Connection")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, and you have the Live@EDU Ed-Desk issued SSL certificate stored on the web server's\r\n            hard disk, this is the full path and name of the Private Key Exchange (PFX) file.")]
        [WebBrowsable(true)]
        public string CertificateFile {
            get { return _certificatefile; }
            set { _certificatefile = value; }
        }

        [Category("Windows Live@EDU Direct Connection")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, and you have the Live@EDU Ed-Desk issued SSL certificate stored on the web server's\r\n            hard disk, this is the password to access the certificate.")]
        [WebBrowsable(true)]
        public string CertificatePassword {
            get { return _certificatepassword; }
            set { _certificatepassword = value; }
        }

        /// <summary>
        /// Read only when CertificateFile is null or empty.
        /// </summary>
        [Category("Windows Live@EDU Direct Connection")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, and you have the Live@EDU Ed-Desk issued SSL certificate stored in the Personal \r\n            Store of the Local Computer's Certificate collection, this is the Thumb Print of the certificate.")]
        [WebBrowsable(true)]
        public string CertificateThumbprint {
            get { return _certificatethumbprint; }
            set { _certificatethumbprint = value; }
        }
        #endregion

        #region Security Properties
        [Category("Windows Live@EDU Security")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, this is the details of how to look up the users e-mail\r\n            address to pass through to the service.")]
        [WebBrowsable(true)]
        public AccountStoreTypes AccountStore {
            get { return _accountstore; }
            set { _accountstore = value; }
        }

        /// <summary>
        /// Domain and property are always sent to the directory lookup, as DOMAIN=...;PROPERTY=...
        /// </summary>
        [Category("Windows Live@EDU Security")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, and using Active Directory to look up the users\r\n        e-mail address, this is the name of the domain the users are authenticated against.")]
        [WebBrowsable(true)]
        public string ActiveDirectoryDomain {
            get { return _activedirectorydomain; }
            set { _activedirectorydomain = value; }
        }

        [Category("Windows Live@EDU Security")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, and using Active Directory to look up the users\r\n         e-mail address, this is the name of the property in Active Directory containing the e-mail address.")]
        [WebBrowsable(true)]
        public string ActiveDirectoryProperty {
            get { return _activedirectoryproperty; }
            set { _activedirectoryproperty = value; }
        }

        /// <summary>
        /// User and password are appended to the lookup string unless either one is an empty
        /// string.
        /// </summary>
        [Category("Windows Live@EDU Security")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, and using Active Directory to look up the users\r\n        e-mail address, this is the user with enough permissions to look up Active Directory.")]
        [WebBrowsable(true)]
        public string ActiveDirectoryUser {
            get { return _activedirectoryuser; }
            set { _activedirectoryuser = value; }
        }

        [Category("Windows Live@EDU Security")]
        [Personalizable(true)]
        [Description("If connecting directly to the Microsoft Credential Service, and using Active Directory to look up the users\r\n        e-mail address, this is the password of the user with enough permissions to look up Active Directory.")]
        [WebBrowsable(true)]
        public string ActiveDirectoryPassword {
            get { return _activedirectorypassword; }
            set { _activedirectorypassword = value; }
        }
        #endregion

        #region SSO Properties
        [Category("Windows Live@EDU Single Sign On (SSO)")]
        [Personalizable(true)]
        [Description("The method used for authenticating against Windows Live for SSO, which can either be direct\r\n            to the Microsoft Credential Server or via the middle tier SSO Server")]
        [WebBrowsable(true)]
        public SSOAuthenticationMethods AccessType {
            get { return _accesstype; }
            set { _accesstype = value; }
        }
        #endregion

        #region Appearance
        /// <summary>
        /// Passed as the last argument to both the SharePoint and the directory lookup.
        /// </summary>
        [Category("Windows Live@EDU Appearance")]
        [Personalizable(true)]
        [Description("This is the domain suffix for Live@EDU e-mails (e.g. mail.institute.edu.au).")]
        [WebBrowsable(true)]
        public string LiveEDUDomain {
            get { return _liveedudomain; }
            set { _liveedudomain = value; }
        }

        /// <summary>
        /// Assigned to the top image as given; that image opens the same mail URL as the Mail
        /// button, not a separate one.
        /// </summary>
        [Category("Windows Live@EDU Appearance")]
        [Personalizable(true)]
        [Description("This is the URL to the image to display as the main Live@EDU Login button.")]
        [WebBrowsable(true)]
        public string LiveEDUImageURL {
            get { return _liveeduimageurl; }
            set { _liveeduimageurl = value; }
        }

        [Category("Windows Live@EDU Appearance")]
        [Personalizable(true)]
        [Description("Whether to display the login button for direct E-mail access.")]
        [WebBrowsable(true)]
        public bool DisplayMailLogin {
            get { return _displaymaillogin; }
            set { _displaymaillogin = value; }
        }

        [Category("Windows Live@EDU Appearance")]
        [Personalizable(true)]
        [Description("This is the URL to the image to display as the Mail login button.")]
        [WebBrowsable(true)]
        public string MailImageURL {
            get { return _mailimageurl; }
            set { _mailimageurl = value; }
        }

        [Category("Windows Live@EDU Appearance")]
        [Personalizable(true)]
        [Description("Whether to display the login button for direct SkyDrive access.")]
        [WebBrowsable(true)]
        public bool DisplaySkyDriveLogin {
            get { return _displayskydrivelogin; }
            set { _displayskydrivelogin = value; }
        }

        [Category("Windows Live@EDU Appearance")]
        [Personalizable(true)]
        [Description("This is the URL to the image to display as the SkyDrive login button.")]
        [WebBrowsable(true)]
        public string SkyDriveImageURL {
            get { return _skydriveimageurl; }
            set { _skydriveimageurl = value; }
        }

        [Category("Windows Live@EDU Appearance")]
        [Personalizable(true)]
        [Description("Whether to display the login button for direct Calendar access.")]
        [WebBrowsable(true)]
        public bool DisplayCalendarLogin {
            get { return _displaycalendarlogin; }
            set { _displaycalendarlogin = value; }
        }

        [Category("Windows Live@EDU Appearance")]
        [Personalizable(true)]
        [Description("This is the URL to the image to display as the Calendar login button.")]
        [WebBrowsable(true)]
        public string CalendarImageURL {
            get { return _calendarimageurl; }
            set { _calendarimageurl = value; }
        }

        [Category("Windows Live@EDU Appearance")]
        [Personalizable(true)]
        [Description("Whether to display the login button for direct Photo access.")]
        [WebBrowsable(true)]
        public bool DisplayPhotoLogin {
            get { return _displayphotologin; }
            set { _displayphotologin = value; }
        }

        [Category("Windows Live@EDU Appearance")]
        [Personalizable(true)]
        [Description("This is the URL to the image to display as the Photo login button.")]
        [WebBrowsable(true)]
        public string PhotoImageURL {
            get { return _photoimageurl; }
            set { _photoimageurl = value; }
        }
        #endregion

        /// <summary>
        /// Everything, including the calls to the directory and the SSO service, runs on every
        /// request in OnLoad; nothing is kept between requests.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);

            try {
                // Load the settings from web.config
                LoadGlobalSettings();
                // Create a client to the Single Sign On Server
                Quasato.Windows.Live.SSOClient.SSOClient Client = GetClient();
                // get AO login
                string LiveAccount = GetLiveAccount();
                // Get the URL from the Server for WL E-mail
                string WLEmailURL = Client.GetRedirectionURL(LiveAccount, LiveServiceTypes.Mail);
                // Get the URL from the Server for WL SkyDrive
                string WLSkyDriveURL = Client.GetRedirectionURL(LiveAccount, LiveServiceTypes.SkyDrive);
                // If the e-mail URL is empty set a default (don't use the login URL as it may have a CSID that will expire in an hour)
                if (WLEmailURL == string.Empty) WLEmailURL = "http://mail.live.com";
                // If the skydrive URL is empty set a default (don't use the login URL as it may have a CSID that will expire in an hour)
                if (WLSkyDriveURL == string.Empty) WLSkyDriveURL = "http://skydrive.live.com";
                // Lets display a table of logins
                // Create the container
                HtmlTable Container = new HtmlTable();
                // Create a NEW row
                HtmlTableRow NewRow = new HtmlTableRow();
                // Create a cell for the top LiveEDU logo and login button
                HtmlTableCell OffsetCell = new HtmlTableCell();
                // Create a NEW row
                HtmlTableRow NewRow2 = new HtmlTableRow();
                // Create a cell for the login button on the Windows Live Mail side
                HtmlTableCell CellOne = new HtmlTableCell();
                // Create a cell for the login button on the Windows Live Skydrive side
                HtmlTableCell CellTwo = new HtmlTableCell();
                // Create a new Row
                HtmlTableRow NewRow3 = new HtmlTableRow();
                // Create cells for any status messages (like errors)
                HtmlTableCell CellThree = new HtmlTableCell();
                // Create an Image Control for the LiveEDU logo
                Image MyEDUImage = new Image();
                // Create an Image for the Mail Login
                Image MyMailImage = new Image();
                // Create an Image for the SkyDrive Login 
                Image MySkyDriveImage = new Image();
                // Create a label for the account name
                Label MyLabel = new Label();
                // Set the widths of the container table    
                Container.Width = "95%";
                // Align the container to the center    
                Container.Align = "Center";
                // Align the container to the center
                Container.Attributes.Add("style", "text-align: center");
                // Set the widths of the OffsetCell    
                OffsetCell.Width = "100%";
                // Set the OffsetCell to span two columns    
                OffsetCell.ColSpan = 2;
                // Align the OffsetCell to the Center    
                OffsetCell.Align = "Center";
                // Alight the OffsetCell to the Center Verticall
                OffsetCell.VAlign = "Center";
                // Set the widths of the CellOne    
                CellOne.Width = "50%";
                // Align the CellOne to the center    
                CellOne.Align = "Center";
                // Alight the CellOne to the Center Verticall
                CellOne.VAlign = "Center";
                // Align the CellOne to the center
                CellOne.Attributes.Add("style", "text-align: center");
                // Set the widths of the CellTwo    
                CellTwo.Width = "50%";
                // Align the CellTwo to the center    
                CellTwo.Align = "Center";
                // Alight the CellTwo to the Center Verticall
                CellTwo.VAlign = "Center";
                // Align the CellTwo to the center
                CellTwo.Attributes.Add("style", "text-align: center");
                // Set the widths of the CellThree    
                CellThree.Width = "100%";
                // Set the CellThree to span two columns    
                CellThree.ColSpan = 2;
                // Align the CellThree to the center    
                CellThree.Align = "Center";
                // Alight the CellThree to the Center Verticall
                CellThree.VAlign = "Center";
                // Align the CellThree to the center
                CellThree.Attributes.Add("style", "text-align: center");
                // Set the Image URL for the MyEDUImage control    
                MyEDUImage.ImageUrl = _liveeduimageurl;
                // Set the Image URL for the MyMailImage control    
                MyMailImage.ImageUrl = _mailimageurl;
                // Set the Image URL for the MySkyDriveImage control    
                MySkyDriveImage.ImageUrl = _skydriveimageurl;
                // Split the LiveAccount 
                string[] components = LiveAccount.Split('@');
                // we have got two components - its an AO account
                if (components.Length == 2) {
                    // Label Text is the username part
                    MyLabel.Text = "<b>" + components[0] + "</b>@<br>" + components[1];
                }
                // Else - its not an AO account (although this should never happen)
                else {
                    // Label Text is whole thing
                    MyLabel.Text = components[0];
                }
                // Add the onClick event handler for the top tier WL login
                MyEDUImage.Attributes.Add("onclick", "javascript:window.open('" + WLEmailURL + "');");
                // Add a tooltip
                MyEDUImage.ToolTip = "Click here to open Windows Live";
                // Add the onMouseOver event
                MyEDUImage.Attributes.Add("onmouseover", "this.style.cursor='hand';");
                // Add the onMouseOut event
                MyEDUImage.Attributes.Add("onmouseout", "this.style.cursor='default';");
                // Add the onClick event handler for the bottom left WL login
                MyMailImage.Attributes.Add("onclick", "javascript:window.open('" + WLEmailURL + "');");
                // Add a tooltip
                MyMailImage.ToolTip = "Click here to open Windows Live E-mail";
                // Add the onMouseOver event
                MyMailImage.Attributes.Add("onmouseover", "this.style.cursor='hand';");
                // Add the onMouseOut event
                MyMailImage.Attributes.Add("onmouseout", "this.style.cursor='default';");
                // Add the onClick event handler for the bottom right WL login
                MySkyDriveImage.Attributes.Add("onclick", "javascript:window.open('" + WLSkyDriveURL + "');");
                // Add a tooltip
                MySkyDriveImage.ToolTip = "Click here to open Windows Live SkyDrive";
                // Add the onMouseOver event
                MySkyDriveImage.Attributes.Add("onmouseover", "this.style.cursor='hand';");
                // Add the onMouseOut event
                MySkyDriveImage.Attributes.Add("onmouseout", "this.style.cursor='default';");
                // Add the top image control to the OffsetCell
                OffsetCell.Controls.Add(MyEDUImage);
                // Add the Mail image control to CellOne
                if (_displaymaillogin) CellOne.Controls.Add(MyMailImage);
                // Add the SkyDrive image control to the CellTwo
                if (_displayskydrivelogin) CellTwo.Controls.Add(MySkyDriveImage);
                // Add the label to CellThree
                CellThree.Controls.Add(MyLabel);
                // Add the offset cell to the new row
                NewRow.Cells.Add(OffsetCell);
                // Add the left cell to the second new row
                NewRow2.Cells.Add(CellOne);
                // Add the right cell to the second new row
                NewRow2.Cells.Add(CellTwo);
                // Add the cell three to the third new row
                NewRow3.Cells.Add(CellThree);
                // Add the first new row to the container
                Container.Rows.Add(NewRow);
                // Add the next new row to the container
                Container.Rows.Add(NewRow2);
                // Add the bottom row to the container
                Container.Rows.Add(NewRow3);
                // Create container div
                Literal DisplayOne = new Literal();
                // Set the div
                DisplayOne.Text = "<div style=\"border:2px solid #ccc; padding:5px; margin-bottom:5px; \">";
                // Create container div end
                Literal DisplayTwo = new Literal();
                // Set the div
                DisplayTwo.Text = "</div>";
                // Finally we display the table to the user
                this.Controls.Add(DisplayOne);
                // Order matters: the two Literals emit the opening and closing div tags, so the
                // table must be added between them to render inside the bordered box.
                this.Controls.Add(Container);
                this.Controls.Add(DisplayTwo);
            }
            // Ignore any errors
            catch {
            }
        }

        /// <summary>
        /// Each key is applied only if present; an absent key leaves whatever value the field
        /// already holds. Enum keys must match a member name exactly, with case, because Contains
        /// uses the default string comparer. A mismatch, a number or a comma list is ignored and
        /// the previous value kept, which also keeps Enum.Parse from throwing.
        /// </summary>
        private void LoadGlobalSettings() {
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "SSOServer")) {
                // Set the setting
                this._ssoserver = ConfigurationManager.AppSettings["SSOServer"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "SSOServerPort")) {
                // Set the setting
                int SSOServerPort = 11000;
                // Parse the integer
                int.TryParse(ConfigurationManager.AppSettings["SSOServerPort"], out SSOServerPort);
                // int.TryParse sets the out value to 0 when it fails, so an empty, non-numeric or
                // out-of-range port stores 0. Surrounding white space is accepted.
                this._ssoserverport = SSOServerPort;
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "SSOServerUser")) {
                // Set the setting
                this._ssoserveruser = ConfigurationManager.AppSettings["SSOServerUser"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "SSOServerPassword")) {
                // Set the setting
                this._ssoserveruserpassword = ConfigurationManager.AppSettings["SSOServerPassword"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "SiteID")) {
                // Set the setting
                int SiteID = 0;
                // Parse the integer
                int.TryParse(ConfigurationManager.AppSettings["SiteID"], out SiteID);
                // Same rule: a SiteID that fails to parse stores 0.
                this._siteid = SiteID;
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "ProxyServer")) {
                // Set the setting
                this._proxyserver = ConfigurationManager.AppSettings["ProxyServer"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "LoginTimeout")) {
                // Set the setting
                int LoginTimeout = 1;
                // Parse the integer
                int.TryParse(ConfigurationManager.AppSettings["LoginTimeout"], out LoginTimeout);
                // Same rule: a LoginTimeout that fails to parse stores 0.
                this._logintimeout = LoginTimeout;
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "CertificateFile")) {
                // Set the setting
                this._certificatefile = ConfigurationManager.AppSettings["CertificateFile"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "CertificatePassword")) {
                // Set the setting
                this._certificatepassword = ConfigurationManager.AppSettings["CertificatePassword"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "CertificateThumbprint")) {
                // Set the setting
                this._certificatethumbprint = ConfigurationManager.AppSettings["CertificateThumbprint"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "AccountStore")) {
                // Check for a valid enum
                if (System.Linq.Enumerable.Contains(System.Enum.GetNames(typeof(AccountStoreTypes)), ConfigurationManager.AppSettings["AccountStore"])) {
                    // Set the setting
                    this._accountstore = (AccountStoreTypes)System.Enum.Parse(typeof(AccountStoreTypes), ConfigurationManager.AppSettings["AccountStore"]);
                }
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "ActiveDirectoryDomain")) {
                // Set the setting
                this._activedirectorydomain = ConfigurationManager.AppSettings["ActiveDirectoryDomain"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "ActiveDirectoryProperty")) {
                // Set the setting
                this._activedirectoryproperty = ConfigurationManager.AppSettings["ActiveDirectoryProperty"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "ActiveDirectoryUser")) {
                // Set the setting
                this._activedirectoryuser = System.Configuration.ConfigurationManager.AppSettings["ActiveDirectoryUser"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "ActiveDirectoryPassword")) {
                // Set the setting
                this._activedirectorypassword = System.Configuration.ConfigurationManager.AppSettings["ActiveDirectoryPassword"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "AccessType")) {
                // Check for a valid enum
                if (System.Linq.Enumerable.Contains(System.Enum.GetNames(typeof(SSOAuthenticationMethods)), ConfigurationManager.AppSettings["AccessType"])) {
                    // Set the setting
                    this._accesstype = (SSOAuthenticationMethods)System.Enum.Parse(typeof(SSOAuthenticationMethods), ConfigurationManager.AppSettings["AccessType"]);
                }
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "LiveEDUDomain")) {
                // Set the setting
                this._liveedudomain = ConfigurationManager.AppSettings["LiveEDUDomain"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "LiveEDUImageURL")) {
                // Set the setting
                this._liveeduimageurl = ConfigurationManager.AppSettings["LiveEDUImageURL"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "DisplayMailLogin")) {
                // Set the setting
                bool DisplayMailLogin = true;
                // Parse the boolean
                bool.TryParse(ConfigurationManager.AppSettings["DisplayMailLogin"], out DisplayMailLogin);
                // bool.TryParse accepts only "True" or "False" in any letter case, with
                // surrounding white space; anything else, such as "1" or "yes", stores false.
                this._displaymaillogin = DisplayMailLogin;
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "MailImageURL")) {
                // Set the setting
                this._mailimageurl = ConfigurationManager.AppSettings["MailImageURL"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "DisplaySkyDriveLogin")) {
                // Set the setting
                bool DisplaySkyDriveLogin = true;
                // Parse the boolean
                bool.TryParse(ConfigurationManager.AppSettings["DisplaySkyDriveLogin"], out DisplaySkyDriveLogin);
                // Same parsing rule: any value other than true or false stores false.
                this._displayskydrivelogin = DisplaySkyDriveLogin;
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "SkyDriveImageURL")) {
                // Set the setting
                this._skydriveimageurl = ConfigurationManager.AppSettings["SkyDriveImageURL"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "DisplayCalendarLogin")) {
                // Set the setting
                bool DisplayCalendarLogin = true;
                // Parse the boolean
                bool.TryParse(ConfigurationManager.AppSettings["DisplayCalendarLogin"], out DisplayCalendarLogin);
                // Same parsing rule: any value other than true or false stores false.
                this._displaycalendarlogin = DisplayCalendarLogin;
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "CalendarImageURL")) {
                // Set the setting
                this._calendarimageurl = ConfigurationManager.AppSettings["CalendarImageURL"];
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "DisplayPhotoLogin")) {
                // Set the setting
                bool DisplayPhotoLogin = true;
                // Parse the boolean
                bool.TryParse(ConfigurationManager.AppSettings["DisplayPhotoLogin"], out DisplayPhotoLogin);
                // Same parsing rule: any value other than true or false stores false.
                this._displayphotologin = DisplayPhotoLogin;
            }
            // Check for the setting
            if (System.Linq.Enumerable.Contains(ConfigurationManager.AppSettings.AllKeys, "PhotoImageURL")) {
                // Set the setting
                this._photoimageurl = ConfigurationManager.AppSettings["PhotoImageURL"];
            }
        }

        /// <summary>
        /// Resolves the account in two steps. The login name comes from SharePoint's current user
        /// when SPContext.Current can supply it, else from the ASP.NET identity; if that also
        /// throws, the exception reaches OnLoad and the part shows nothing. The SharePoint store is
        /// used only when the first step succeeded; otherwise the directory is asked with the login
        /// name, which under SharePoint is its own login name rather than a bare user name. With
        /// domain SCHOOL, property mail, user svc and password pw the lookup string is
        /// "DOMAIN=SCHOOL;PROPERTY=mail;USER=svc;PASSWORD=pw". Without user and password it stops
        /// after PROPERTY. Values are joined as they stand, without escaping.
        /// </summary>
        private string GetLiveAccount() {
            // Set a default starting point
            bool SharePointAccess = true;
            // Set the login name
            string LoginName = string.Empty;
            // Try to get access to the SharePoint Context
            try {
                // Attempt to get the current user
                LoginName = SPContext.Current.Web.CurrentUser.LoginName;
            }
            // SharePoint context not available
            catch {
                // Flag the error
                SharePointAccess = false;
                // Grab the ASP.NET context user instead
                LoginName = System.Web.HttpContext.Current.User.Identity.Name;
            }
            // ACCESS TYPE - SHAREPOINT
            if (SharePointAccess && this._accountstore == AccountStoreTypes.SharePoint) {
                // Create a new instance to SharePoint Email Security providers
                SharePointEmailSecurity SharePoint = new SharePointEmailSecurity();
                // Grab the Windows Live ID from the Security Provider
                return SharePoint.GetWindowsLiveID(SPContext.Current, string.Empty, _liveedudomain);
            }
            // ACCESS TYPE - ACTIVE DIRECTORY
            else {
                // Create a new instance of the Active Directory Email Security Provider
                ActiveDirectoryEmailSecurity ADES = new ActiveDirectoryEmailSecurity();
                // Check if Active Directory account is being impersonated
                if (string.IsNullOrEmpty(_activedirectoryuser) || string.IsNullOrEmpty(_activedirectorypassword)) {
                    // Grab the Windows Live ID from the Security Provider
                    return ADES.GetWindowsLiveID(LoginName, "DOMAIN=" + _activedirectorydomain + ";PROPERTY=" + _activedirectoryproperty, _liveedudomain);
                }
                // It will be impersonated   
                else {
                    // Grab the Windows Live ID from the Security Provider  
                    return ADES.GetWindowsLiveID(LoginName, "DOMAIN=" + _activedirectorydomain + ";PROPERTY=" + _activedirectoryproperty + ";USER=" + _activedirectoryuser + ";PASSWORD=" + _activedirectorypassword, _liveedudomain);
                }
            }
        }

        /// <summary>
        /// Picks how the SSOClient authenticates. Direct goes to the credential service with the
        /// site ID, proxy and timeout. It uses the certificate file when one is configured and
        /// otherwise the thumbprint. Any other AccessType goes to the SSO server by name, port and
        /// credentials.
        /// </summary>
        private Quasato.Windows.Live.SSOClient.SSOClient GetClient() {
            // Access type is DIRECT
            if (_accesstype == SSOAuthenticationMethods.Direct) {
                // Check if certificate file has not been set
                if (_certificatefile == null || _certificatefile == string.Empty) {
                    // Create a new connection the the MS Credential Center via an SSL Certificate
                    return new Quasato.Windows.Live.SSOClient.SSOClient(_siteid, _proxyserver, _logintimeout, _certificatethumbprint);
                }
                else {
                    // Create a new connection the the MS Credential Center via an SSL Certificate from a file
                    return new Quasato.Windows.Live.SSOClient.SSOClient(_siteid, _proxyserver, _logintimeout, _certificatefile, _certificatepassword);
                }
            }
            // Access type is to the Quasato.Windows.Live.SSOServer
            else {
                // Connect to the web service
                return new Quasato.Windows.Live.SSOClient.SSOClient(_ssoserver, _ssoserverport, _ssoserveruser, _ssoserveruserpassword);
            }
        }
    }
}
