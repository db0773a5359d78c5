/*
 * Drives UpdateService.UpdateCycle directly against a TestServer. The ini file is written to a
 * fresh temporary folder so that ReadSettings points the service at the local server. The tests
 * check that only a changed address is registered, and that a failed registration is logged and
 * retried on the next cycle.
 */
using System.IO;
using nortero.Diagnostics;
using nortero.IO;
using Xunit;

namespace TwoDnsClient.Tests
{
    public class UpdateServiceTests
    {
        private static UpdateService CreateService(TestServer server, string dir)
        {
            string ini = Path.Combine(dir, "TwoDnsClient.ini");
            // The keys match those UpdateService reads; both URLs point at the test server's
            // lookup and update paths.
            File.WriteAllText(ini, "Hostname = host.example\nUsername = user\nPassword = secret\n"
                + "IpLookupUrl = " + server.Url + "ip\nUpdateUrl = " + server.Url + "update\n");
            UpdateService service = new UpdateService();
            service.ReadSettings(ini);
            return service;
        }

        [Fact]
        public void CycleRegistersOnlyChangedAddress()
        {
            using (TestServer server = new TestServer())
            {
                UpdateService service = CreateService(server, AppFolders.CreateTemporaryDirectory());
                // The first cycle registers .5, the second sees the same address and sends
                // nothing, and the third sees .6 and registers it, so Updates holds exactly two
                // entries.
                service.UpdateCycle();
                service.UpdateCycle();
                server.IpReply = "{\"IP\": \"203.0.113.6\"}";
                service.UpdateCycle();
                Assert.Equal(new[] { "user ?hostname=host.example&ip=203.0.113.5", "user ?hostname=host.example&ip=203.0.113.6" },
                    server.Updates);
            }
        }

        [Fact]
        public void FailureIsLoggedAndNextCycleTriesAgain()
        {
            string dir = AppFolders.CreateTemporaryDirectory();
            FileLogger logger = new FileLogger(Path.Combine(dir, "test.log"));
            Log.GetInstance().Logger = logger;
            using (TestServer server = new TestServer())
            {
                UpdateService service = CreateService(server, dir);
                // A nohost reply makes the update throw, so registeredAddress stays null and the
                // second cycle sends the same address again.
                server.UpdateReply = "nohost";
                service.UpdateCycle();
                server.UpdateReply = "good 203.0.113.5";
                service.UpdateCycle();
                Assert.Equal(2, server.Updates.Count);
            }
            // The global logger is replaced before Dispose so no later entry reaches the closed
            // logger; the file is read only after Dispose.
            Log.GetInstance().Logger = new NullLogger();
            logger.Dispose();
            Assert.Contains("[Error] <UpdateService> Hostname unbekannt", File.ReadAllText(logger.GetCurrentFilename));
        }
    }
}
