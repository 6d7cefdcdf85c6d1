/*
 * Owns the WCF host for the SSO engine. StartService reads Server and Port from appSettings, opens
 * a net.tcp ServiceHost around the lazily created engine instance and returns any start errors.
 * StopService closes that host if it is open or opening. The host sits in a static field shared by
 * both calls, so StopService acts only on a host that an earlier StartService created.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Configuration;
using Quasato.Windows.Live.Library;

namespace Quasato.Windows.Live.SSOServer
{
    public static class ServiceManager
    {
        private static SSOServerEngine _hostedservice;
        /// <summary>
        /// Created on first read and then reused until the setter replaces it, so the host is given
        /// one engine object.
        /// </summary>
        internal static SSOServerEngine HostedService
        {
            get
            {
                if (_hostedservice == null) _hostedservice = new SSOServerEngine();
                return _hostedservice;
            }
            set
            {
                _hostedservice = value;
            }
        }
        private static ServiceHost host;
        internal static List<string> StartService()
        {
            List<string> errs = new List<string>();

            string serverip = ConfigurationManager.AppSettings["Server"];
            int port = 11000;
            if (!int.TryParse(ConfigurationManager.AppSettings["Port"], out port))
                port = 11000;
 
            List<Uri> baseAddresses = new List<Uri>();
            baseAddresses.Add(new Uri("net.tcp://" + serverip + ":" + port.ToString() + "/"));

            host = new ServiceHost(HostedService, baseAddresses.ToArray());

            NetTcpBinding b = new NetTcpBinding();
            // Raises the message size and the reader depth and string quotas to Int32.MaxValue,
            // lifting the binding's default limits; the receive, send and close timeouts follow at
            // 60 minutes.
            b.MaxReceivedMessageSize = Int32.MaxValue;
            b.ReaderQuotas.MaxDepth = Int32.MaxValue;
            b.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            b.ReceiveTimeout = new TimeSpan(0, 60, 0);
            b.SendTimeout = new TimeSpan(0, 60, 0);
            b.CloseTimeout = new TimeSpan(0, 60, 0);

            host.AddServiceEndpoint(typeof(ISSOServerEngine), b, "/SSOServer");

            try
            {
                // Open failures are caught and returned as messages, so callers must check the
                // list; a host that failed to open is skipped by StopService's state check.
                host.Open();
            }
            catch (AddressAccessDeniedException adae)
            {
                errs.Add("An error occurred while trying to start the service. The error was caused by the fact that the HTTP namespace is reserved. Please see http://msdn2.microsoft.com/en-us/library/ms733768.aspx for more details.");
                errs.Add(adae.Message);
            }
            catch (Exception ex)
            {
                errs.Add("An unknown error occurred when trying to start the service. The error was: " + ex.ToString());
            }

            return errs;
        }

        internal static void StopService()
        {
            // Close the ServiceHost.
            if (host != null && (host.State == CommunicationState.Opened || host.State == CommunicationState.Opening)) 
            { host.Close(); }
        }
    }
}
