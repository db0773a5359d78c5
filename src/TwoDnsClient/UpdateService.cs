/*
 * Runs as a Windows service that, on a timer, asks DnsUpdater for the public IP address and
 * registers it at the update URL when it differs from the last address registered. OnStart
 * installs a file logger, reads the ini settings through ReadSettings (which builds the DnsUpdater
 * from the configured URLs) and starts a timer that calls UpdateCycle at once and then every
 * Interval seconds. UpdateCycle reads hostname and credentials from the shared config on each run
 * and remembers the registered address, so an unchanged address costs only the lookup.
 * ReadSettings must run before UpdateCycle, because the cycle uses the config and updater that
 * ReadSettings sets; the tests call both directly without starting the service.
 */
using System.Net;
using System.ServiceProcess;
using System.Threading;
using nortero.Diagnostics;
using nortero.IO;

namespace TwoDnsClient
{
    /// <summary>
    /// The service: looks up the public IP address and registers it whenever it changes.
    /// </summary>
    class UpdateService : ServiceBase
    {
        private const string Module = "UpdateService";

        private ConfigFile config;              // settings from the ini file
        private DnsUpdater updater;
        /// <summary>
        /// Stays null until a registration succeeds, so the first valid address never equals it and
        /// gets registered; a rejected or failed registration leaves it unchanged, so the next
        /// cycle sends the address again.
        /// </summary>
        private IPAddress registeredAddress;    // last address registered with success
        private Timer timer;

        public UpdateService()
        {
            ServiceName = Globals.ServiceName;
        }

        static void Main()
        {
            ServiceBase.Run(new UpdateService());
        }

        protected override void OnStart(string[] args)
        {
            // Set first so the start message and every later entry go to the log file.
            Log.GetInstance().Logger = new FileLogger(Globals.LogFilename);
            ReadSettings(Globals.ConfigFilename);
            Log.Info(Module, string.Format("Dienst gestartet, Version {0}", Globals.Version));

            // Interval is in seconds and falls back to 300 when the ini has no usable value; the
            // timer wants milliseconds, so 300 becomes 300000.
            int interval = config.GetInt("Interval", 300);
            // Due time 0 runs the first cycle at once on a pool thread; the timer is kept in a
            // field so OnStop can dispose it.
            timer = new Timer(state => UpdateCycle(), null, 0, interval * 1000);
        }

        protected override void OnStop()
        {
            timer.Dispose();
            Log.Info(Module, "Dienst beendet");
        }

        internal void ReadSettings(string filename)
        {
            config = new ConfigFile(filename);
            updater = new DnsUpdater(config.GetString("IpLookupUrl", DnsUpdater.DefaultIpLookupUrl),
                config.GetString("UpdateUrl", DnsUpdater.DefaultUpdateUrl));
        }

        /// <summary>
        /// One cycle: looks up the address and registers it if it is new. Failures are logged, and
        /// the next cycle tries again.
        /// </summary>
        internal void UpdateCycle()
        {
            try
            {
                IPAddress address = updater.GetPublicIPAddress();
                // The lookup gives IPAddress.None for a reply without a plain address (see the
                // tests), so nothing is registered this cycle.
                if (address.Equals(IPAddress.None))
                {
                    Log.Warn(Module, "Keine öffentliche IP-Adresse erhalten");
                    return;
                }
                Log.Info(Module, string.Format("Öffentliche IP-Adresse: {0}", address));
                if (address.Equals(registeredAddress))
                    return;

                string hostname = config.GetString("Hostname");
                // False means the server answered but did not accept the address (a nochg reply in
                // the tests); it is only logged, and the address is not remembered. Errors arrive
                // as UpdateException instead.
                if (updater.UpdateIpAddress(hostname, config.GetString("Username"), config.GetString("Password"), address))
                {
                    registeredAddress = address;
                    Log.Info(Module, string.Format("IP-Adresse {0} für {1} registriert", address, hostname));
                }
                else
                    Log.Warn(Module, string.Format("Registrierung von {0} für {1} abgelehnt", address, hostname));
            }
            catch (DnsUpdater.UpdateException e)
            {
                // Only UpdateException is caught; since registeredAddress is unchanged, the next
                // timer tick tries the same registration again.
                Log.Error(Module, e.Message);
            }
        }
    }
}
