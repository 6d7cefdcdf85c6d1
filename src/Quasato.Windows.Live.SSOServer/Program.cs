/*
 * Chooses how the process runs from its command-line arguments. Each argument is matched in turn
 * against help, install, uninstall and console options. When no argument matches, or there are
 * none, the SSOServer type is handed to the Windows service runtime. Install and uninstall wrap
 * ProjectInstaller in a TransactedInstaller, fix the service name and point the installers at this
 * executable. Console mode calls ServiceManager.StartService, prints any errors it collected,
 * waits for Escape and then calls ServiceManager.StopService.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Collections;
using System.Configuration;

namespace Quasato.Windows.Live.SSOServer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                // Set by any recognised argument; it stays false only if every argument fails all
                // four substring tests (for example "/x"), and the process then falls through to
                // running as a service.
                bool handledreq = false;
                // Arguments are handled in order and independently, so "/install /console"
                // installs the service and then runs it in console mode in the same process.
                foreach (string arg in args)
                {
                    // Matching is by substring and this test has no slash, so "help", "/help" and
                    // "--help" all print this text; for each argument, the first branch that
                    // matches wins.
                    if (arg.Contains("help"))
                    {
                        Console.WriteLine("Quasato Institute SSO Server Service - Console Mode Help");
                        Console.WriteLine("This application can be installed / uninstalled / run in console mode by doing the following:");
                        Console.WriteLine("/install");
                        Console.WriteLine(">> This will install the service.");
                        Console.WriteLine("/uninstall");
                        Console.WriteLine(">> This will uninstall an existing service.");
                        Console.WriteLine("/console");
                        Console.WriteLine(">> This will run the service in console mode.");
                        Console.WriteLine("/help");
                        Console.WriteLine(">> This will show the help commands (this output).");
                        handledreq = true;
                    }
                    else if (arg.Contains("/install"))
                    {
                        // The transacted wrapper rolls back every child installer if any one of
                        // them fails during Install.
                        System.Configuration.Install.TransactedInstaller myInstaller = new TransactedInstaller();
                        // Index 1 of ProjectInstaller's installer collection is cast to
                        // ServiceInstaller, so that position must hold one or the cast throws; the
                        // name set here must equal the one used by the uninstall branch, because
                        // uninstalling finds the service by ServiceName.
                        ProjectInstaller mi = new ProjectInstaller();
                        ((System.ServiceProcess.ServiceInstaller)mi.Installers[1]).ServiceName = "Windows Live SSO Server";
                        ((System.ServiceProcess.ServiceInstaller)mi.Installers[1]).DisplayName = "Windows Live SSO Server";
                        myInstaller.Installers.Add(mi);
                        // The service installers read the assemblypath context parameter to learn
                        // which executable to register, so it is set to this assembly's own
                        // location.
                        string cp = string.Format("/assemblypath={0}", System.Reflection.Assembly.GetExecutingAssembly().Location);
                        string[] args2 = { cp };
                        System.Configuration.Install.InstallContext context = new InstallContext("", args2);
                        myInstaller.Context = context;
                        // A fresh state dictionary is passed because Install records into it what
                        // a rollback needs.
                        myInstaller.Install(new Hashtable());
                        handledreq = true;
                    }
                    else if (arg.Contains("/uninstall"))
                    {
                        // Built the same way as for install so that the same service name is
                        // removed; "/uninstall" does not contain "/install", because its slash is
                        // followed by 'u', so it never reaches the install branch.
                        System.Configuration.Install.TransactedInstaller myInstaller = new TransactedInstaller();
                        ProjectInstaller mi = new ProjectInstaller();
                        ((System.ServiceProcess.ServiceInstaller)mi.Installers[1]).ServiceName = "Windows Live SSO Server";
                        ((System.ServiceProcess.ServiceInstaller)mi.Installers[1]).DisplayName = "Windows Live SSO Server";
                        myInstaller.Installers.Add(mi);
                        string cp = string.Format("/assemblypath={0}", System.Reflection.Assembly.GetExecutingAssembly().Location);
                        string[] args2 = { cp };
                        System.Configuration.Install.InstallContext context = new InstallContext("", args2);
                        myInstaller.Context = context;
                        // No saved state is passed; the service to remove is identified by the
                        // name set above.
                        myInstaller.Uninstall(null);
                        handledreq = true;
                    }
                    else if (arg.Contains("/console"))
                    {
                        System.Console.WriteLine("SSO Server Service starting in console mode...");
                        System.Console.WriteLine("------------------------------------------------------------------------");
                        System.Console.WriteLine("The service is being provided on the following port:");
                        System.Console.WriteLine("net.tcp://" + ConfigurationManager.AppSettings["Server"] + ":" + ConfigurationManager.AppSettings["Port"] + "/SSOServer");
                        // Marked as handled before starting, so after Escape the code does not
                        // also hand the service to ServiceBase.Run.
                        handledreq = true;

                        // StartService reports failures as a list of messages instead of throwing;
                        // an empty list means the host opened.
                        List<string> starterrors = ServiceManager.StartService();
                        if (starterrors.Count > 0)
                        {
                            Console.WriteLine("------------------------------------------------------------------------");
                            Console.WriteLine("Some errors occured while trying to start the service. They were: ");
                            foreach (string err in starterrors) Console.WriteLine(err);
                            Console.WriteLine("Press the ESCAPE key to exit.");
                        }
                        else
                        {
                            Console.WriteLine("------------------------------------------------------------------------");
                            Console.WriteLine("The service is now operational. To close the service, press the ESCAPE key.");
                        }
                        // Blocks on key presses, echoing each one, until Escape is pressed; this
                        // wait happens even when starting failed.
                        while (Console.ReadKey().Key != ConsoleKey.Escape)
                        { }

                        // StopService closes the host only when it is opened or opening, so after
                        // a failed start it does nothing.
                        ServiceManager.StopService();

                    }
                }
                // Reached after all arguments are processed; the service runs only when none of
                // them matched a branch above.
                if (!handledreq)
                {
                    ServiceBase[] ServicesToRun;
                    ServicesToRun = new ServiceBase[] { new SSOServer() };
                    // ServiceBase.Run blocks until the service stops.
                    ServiceBase.Run(ServicesToRun); 
                }
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { new SSOServer() };
                ServiceBase.Run(ServicesToRun); 
            }
        }
    }
}
