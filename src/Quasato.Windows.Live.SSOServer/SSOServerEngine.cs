/*
 * Answers the service contract's two operations by building a LiveSLT from appSettings on every
 * call and delegating to it. GetSLT returns that object's token string, and GetRedirectionURL
 * picks one of four redirect lookups. Both methods use the same construction rule: the
 * certificate-file constructor when CertificateFile is set, the thumbprint constructor otherwise.
 * Both also handle failure the same way, writing an error to the event log and returning an empty
 * string instead of throwing to the caller.
 */
using System;
using System.ServiceModel;
using Quasato.Windows.Live.Library;
using System.Diagnostics;
using Quasato.Windows.Live.SSO;
using System.Configuration;

namespace Quasato.Windows.Live.SSOServer
{
    /// <summary>
    /// Single instance mode lets ServiceManager host one pre-built object, and every client call
    /// goes to that instance; the class keeps no fields of its own, so nothing is carried between
    /// calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SSOServerEngine : ISSOServerEngine
    {
        /// <summary>
        /// Returns what LiveSLT.GetSLT gives for the id, or an empty string if parsing the
        /// configuration, constructing LiveSLT or the lookup fails.
        /// </summary>
        public string GetSLT(string windowsliveid)
        {
            LiveSLT lt = null;
            try
            {
                // AppSettings yields null for a missing key, and null is not equal to
                // string.Empty, so only a key that is present with an empty value selects the
                // thumbprint constructor.
                if (ConfigurationManager.AppSettings["CertificateFile"] != string.Empty)
                {
                    // LoginTimeOut must parse as an integer; a missing or non-numeric value makes
                    // int.Parse throw before lt is assigned, and the catch then runs with lt still
                    // null.
                    lt = new LiveSLT(ConfigurationManager.AppSettings["CertificateFile"],
                        ConfigurationManager.AppSettings["CertificatePassword"],
                        ConfigurationManager.AppSettings["SiteID"],
                        ConfigurationManager.AppSettings["WebProxy"],
                        int.Parse(ConfigurationManager.AppSettings["LoginTimeOut"]));
                }
                else
                {
                    lt = new LiveSLT(ConfigurationManager.AppSettings["CertificateThumbPrint"],
                        ConfigurationManager.AppSettings["SiteID"],
                        ConfigurationManager.AppSettings["WebProxy"],
                        int.Parse(ConfigurationManager.AppSettings["LoginTimeOut"]));
                }
                return lt.GetSLT(windowsliveid);
            }
            catch (Exception ex)
            {
                // When lt exists, its own exception and inner exception fields are logged instead
                // of ex; otherwise the failure came from configuration or construction, and ex is
                // logged in full.
                if (lt != null) EventLog.WriteEntry("Windows Live SSO Server", "An error occurred attempt to grab an SLT for user: " + windowsliveid +
                    ". The error returned was: " + Environment.NewLine + lt.ExceptionCode + ": " + lt.ExceptionMessage + Environment.NewLine + lt.InnerExceptionCode +
                    ": " + lt.InnerExceptionMessage, EventLogEntryType.Error);
                else EventLog.WriteEntry("Windows Live SSO Server", "An error occurred attempt to grab an SLT for user: " + windowsliveid +
                    ". The error returned was: " + Environment.NewLine + ex.ToString(), EventLogEntryType.Error);
                // The caller learns of the failure only through this empty string; the details go
                // to the event log.
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds LiveSLT exactly as GetSLT does, then maps the requested service to the matching
        /// redirect lookup; returns an empty string on any failure.
        /// </summary>
        public string GetRedirectionURL(string windowsliveid, LiveServiceTypes desiredservice)
        {
            LiveSLT lt = null;
            try
            {
                
                if (ConfigurationManager.AppSettings["CertificateFile"] != string.Empty)
                {
                    lt = new LiveSLT(ConfigurationManager.AppSettings["CertificateFile"],
                             ConfigurationManager.AppSettings["CertificatePassword"],
                             ConfigurationManager.AppSettings["SiteID"],
                             ConfigurationManager.AppSettings["WebProxy"],
                             int.Parse(ConfigurationManager.AppSettings["LoginTimeOut"]));
                }
                else
                {
                    lt = new LiveSLT(ConfigurationManager.AppSettings["CertificateThumbPrint"],
                        ConfigurationManager.AppSettings["SiteID"],
                        ConfigurationManager.AppSettings["WebProxy"],
                        int.Parse(ConfigurationManager.AppSettings["LoginTimeOut"]));
                }

                if (lt == null) throw new ApplicationException("No valid SLT returned from service.");

                // Only Email, SkyDrive, Calendar and PhotoGallery are mapped; any other value
                // throws into the catch below.
                switch (desiredservice)
                {
                    case LiveServiceTypes.Email:
                        return lt.GetEmailRedirectLocation(windowsliveid);
                    case LiveServiceTypes.SkyDrive:
                        return lt.GetSkyDriveRedirectLocation(windowsliveid);
                    case LiveServiceTypes.Calendar:
                        return lt.GetCalendarRedirectLocation(windowsliveid);
                    case LiveServiceTypes.PhotoGallery:
                        return lt.GetPhotoRedirectLocation(windowsliveid);
                    default:
                        throw new ApplicationException("No valid service specified.");
                }
            }
            catch (Exception ex)
            {
                // Follows the same logging rule as GetSLT: if lt was built, its exception fields
                // are written, otherwise ex.
                if (lt != null) EventLog.WriteEntry("Windows Live SSO Server", "An error occurred attempt to grab an SLT for user: " + windowsliveid +
                    ". The error returned was: " + Environment.NewLine + lt.ExceptionCode + ": " + lt.ExceptionMessage + Environment.NewLine + lt.InnerExceptionCode +
                    ": " + lt.InnerExceptionMessage, EventLogEntryType.Error);
                else EventLog.WriteEntry("Windows Live SSO Server", "An error occurred attempt to grab an SLT for user: " + windowsliveid +
                    ". The error returned was: " + Environment.NewLine + ex.ToString(), EventLogEntryType.Error);
                return string.Empty;
            }
        }
    }
}
