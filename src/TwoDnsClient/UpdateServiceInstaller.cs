/*
 * Lets installutil register the process as a service that runs under the LocalSystem account. The
 * service name and display name come from Globals, so the name matches the ServiceName that
 * UpdateService sets at run time.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TwoDnsClient
{
    /// <summary>
    /// Registers the service (installutil).
    /// </summary>
    [RunInstaller(true)]
    public class UpdateServiceInstaller : Installer
    {
        public UpdateServiceInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;

            ServiceInstaller serviceInstaller = new ServiceInstaller();
            serviceInstaller.ServiceName = Globals.ServiceName;
            serviceInstaller.DisplayName = Globals.ServiceDisplayName;

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
