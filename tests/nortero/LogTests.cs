/*
 * Tests the static Log front end with a FileLogger that writes into a temporary folder of its own
 * for each test. WriteAndRead installs the logger in the shared Log singleton, runs the writes,
 * disposes the logger and reads the dated file it wrote. Dispose then puts a NullLogger back, so
 * later tests don't write to a closed logger. The checks cover the entry format, the dumps of
 * exceptions and objects, level filtering, whole lines under concurrent writes, the removal of old
 * dated files and the null guard on Logger.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using nortero.Diagnostics;
using nortero.IO;
using Xunit;

namespace TwoDnsClient.Tests.nortero
{
    public class LogTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = AppFolders.CreateTemporaryDirectory();

        public void Dispose()
        {
            Log.GetInstance().Logger = new NullLogger();
        }

        private string[] WriteAndRead(FileLogger logger, Action write)
        {
            Log.GetInstance().Logger = logger;
            write();
            // The logger is disposed before reading, so it has finished with the file.
            logger.Dispose();
            return File.ReadAllLines(logger.GetCurrentFilename);
        }

        [Fact]
        public void WritesEntriesAndDumpsToDatedFile()
        {
            FileLogger logger = new FileLogger(Path.Combine(dir, "test.log"));
            string[] lines = WriteAndRead(logger, () =>
            {
                Log.Warn("Modul", "Text");
                Log.Error("Modul", "Fehler", new InvalidOperationException("kaputt"));
                Log.Info("Modul", "Objekt", (object)42);
            });
            // The base name test.log becomes test_ followed by today's date in yyyy-MM-dd form.
            Assert.Equal(Path.Combine(dir, "test_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"), logger.GetCurrentFilename);
            // An entry line holds a star, the date and time, a number, the level in brackets, the
            // module in angle brackets and the text.
            Assert.Matches(@"^\* \d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d \d+ \[Warn\] <Modul> Text$", lines[0]);
            Assert.EndsWith("[Error] <Modul> Fehler", lines[1]);
            // Exception details follow the entry on lines that start with a plus sign.
            Assert.StartsWith("+ System.InvalidOperationException: kaputt", lines[2]);
            // An object argument is dumped after the entry as a header naming its type, followed
            // by its value.
            Assert.Equal(new[] { "+ Dump of: [Int32]", "+ 42" }, lines.Skip(lines.Length - 2));
        }

        [Fact]
        public void DropsEntriesBelowLogLevel()
        {
            FileLogger logger = new FileLogger(Path.Combine(dir, "test.log"));
            string[] lines = WriteAndRead(logger, () =>
            {
                Log.Debug("Modul", "Debug");
                Log.Info("Modul", "Info");
                // Raising the level part way through drops Warn, which ranks below Error. Info was
                // written before the change, and the default level already drops Debug.
                logger.LogLevel = LogLevel.Error;
                Log.Warn("Modul", "Warn");
                Log.Error("Modul", "Error");
            });
            Assert.Equal(new[] { "Info", "Error" }, lines.Select(l => l.Split(' ').Last()));
        }

        [Fact]
        public void ConcurrentWritesStayWhole()
        {
            FileLogger logger = new FileLogger(Path.Combine(dir, "test.log"));
            // 2000 parallel writes must give exactly 2000 lines, each matching the full entry
            // pattern, so no entries are merged or split.
            string[] lines = WriteAndRead(logger, () => Parallel.For(0, 2000, i => Log.Info("Modul", "Eintrag " + i)));
            Assert.Equal(2000, lines.Length);
            Assert.All(lines, l => Assert.Matches(@"^\* .* \[Info\] <Modul> Eintrag \d+$", l));
        }

        [Fact]
        public void KeepsNewestLogs()
        {
            // Three older dated files exist before the logger starts.
            foreach (string day in new[] { "2020-01-01", "2020-01-02", "2020-01-03" })
                File.WriteAllText(Path.Combine(dir, "test_" + day + ".log"), "");
            // The 2 limits the kept logs to two files, today's file and the newest old one
            // (2020-01-03), so the two older files are deleted.
            FileLogger logger = new FileLogger(Path.Combine(dir, "test.log"), 2);
            WriteAndRead(logger, () => Log.Info("Modul", "Text"));
            Assert.Equal(new[] { "test_2020-01-03.log", Path.GetFileName(logger.GetCurrentFilename) },
                Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void StartsWithNullLoggerAndRefusesNull()
        {
            // A fresh Log is built through its non-public constructor, so the shared instance
            // stays untouched.
            Log log = (Log)Activator.CreateInstance(typeof(Log), true);
            Assert.IsType<NullLogger>(log.Logger);
            // Setting Logger to null throws, so Log is never left without a logger.
            Assert.Throws<ArgumentNullException>(() => log.Logger = null);
        }
    }
}
