using nortero.IO;

namespace TwoDnsClient
{
    class Globals
    {
        public Globals()
        { }

        /// <summary>
        /// Version string exposed to the rest of the client.
        /// </summary>
        public static string Version = "2016.5";
        /// <summary>
        /// Service name used when the client registers and runs as a Windows service.
        /// </summary>
        public static string ServiceName = "TwoDnsClient";
        public static string ServiceDisplayName = "TwoDns Update Client";
        /// <summary>
        /// Log file and ini file in the service's folder under CommonApplicationData.
        /// </summary>
        public static string LogFilename = AppFolders.GetAppFolder(ServiceName, ServiceName + ".log");
        public static string ConfigFilename = AppFolders.GetAppFolder(ServiceName, ServiceName + ".ini");
    }
}
