/*
 * Registers the service with Windows at install time. RunInstaller(true) lets installation tools
 * find this class, and InitializeComponent builds a process installer and a service installer and
 * adds both to Installers.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace UpdaterService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The process runs as LocalSystem, which takes no user name or password; ServiceName must
        /// match the name UpdaterService sets in its own InitializeComponent.
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;
            serviceInstaller.Description = "Служба занимается поддержкой системы контроля версий плагина";
            serviceInstaller.DisplayName = "VeldatixUpdaterService";
            serviceInstaller.ServiceName = "VeldatixUpdaterService";
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            Installers.AddRange(new Installer[] { serviceInstaller , serviceProcessInstaller });
        }
    }
}
