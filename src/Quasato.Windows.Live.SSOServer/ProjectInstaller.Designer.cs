namespace Quasato.Windows.Live.SSOServer
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SSOProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.SSOServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // SSOProcessInstaller
            // 
            this.SSOProcessInstaller.Account = System.ServiceProcess.ServiceAccount.NetworkService;
            this.SSOProcessInstaller.Password = null;
            this.SSOProcessInstaller.Username = null;
            // 
            // SSOServiceInstaller
            // 
            this.SSOServiceInstaller.Description = "This service provides a middle tier authentication mechanism for connecting to Microsoft\'s Single Sign On Service for Live@EDU.";
            this.SSOServiceInstaller.DisplayName = "Windows Live SSO Server";
            this.SSOServiceInstaller.ServiceName = "Windows Live Single Sign On Server";
            this.SSOServiceInstaller.ServicesDependedOn = new string[]
                                                              {
                                                                  "NetTcpPortSharing"
                                                              };
            this.SSOServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[]
                                         {
                                             this.SSOProcessInstaller,
                                             this.SSOServiceInstaller
                                         });
        }

        #endregion

        private System.ServiceProcess.ServiceProcessInstaller SSOProcessInstaller;
        private System.ServiceProcess.ServiceInstaller SSOServiceInstaller;
    }
}
