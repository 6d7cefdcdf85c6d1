namespace Quasato.Windows.Live.SSOServer
{
    public class SSOServer : System.ServiceProcess.ServiceBase
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SSOServer()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            System.Collections.Generic.List<string> starterrors = ServiceManager.StartService();
            if (starterrors.Count > 0) throw new System.ApplicationException(string.Join(System.Environment.NewLine, starterrors.ToArray()));
        }
        protected override void OnStop()
        {
            ServiceManager.StopService();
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
            this.ServiceName = "Windows Live Single Sign On Server";
        }

        #endregion
    }
}
