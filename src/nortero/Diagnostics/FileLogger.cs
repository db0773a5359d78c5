using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;

namespace nortero.Diagnostics
{
    /// <summary>
    /// Writes to one file per day, named base_yyyy-MM-dd.ext next to the configured name, and keeps
    /// at most maxLogs matching files.
    /// </summary>
    public class FileLogger : Logger, IDisposable
    {
        private int maxLogs;                    // Maximum anzahl Logs
        private TextWriter logWriter;           // der eigentliche Log-Writer
        private string currentLogFilename;      // der diesmalige Logfilename
        private string logFilename;             // Logfilename, geneut für ein einzelner Tag
        private DateTime logOpened;

        /// <summary>
        /// Konstruktor mit 10 Logs Vorhalt.
        /// </summary>
        /// <param name="filename"></param>
        public FileLogger(string filename)
            : this(filename, 10)
        {}

        /// <summary>
        /// Konstruktor des Loggers.
        /// </summary>
        /// <param name="filename">Logfile-Name, jedes Logfile endet mit dem Datum des Start-Tags</param>
        /// <param name="maxLogs">Maximale Anzahl vorzuhaltender Tage</param>
        public FileLogger(string filename, int maxLogs) 
        {
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentNullException("filename");
            // Values below 1 are raised to 1, so the current day's file is never pruned away.
            if (maxLogs < 1)
                maxLogs = 1;
            this.maxLogs = maxLogs;

            logFilename = filename;
            Open();
        }

        /// <summary>
        /// Clean-Up
        /// </summary>
        /// <remarks>Bewirkt das Beenden der Logdatei</remarks>
        public void Dispose()
        {
            Close();
        }

        public static string GetFilenameWithExeDir(string logFilename)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), logFilename);
        }

        /// <summary>
        /// Öffnet den Logger
        /// </summary>
        private void Open()
        {
            string dir = Path.GetDirectoryName(logFilename);
            string filename = Path.GetFileNameWithoutExtension(logFilename);
            string ext = Path.GetExtension(logFilename);
            logOpened = DateTime.Now;
            string dateStr = logOpened.ToString("yyyy-MM-dd");
            if (string.IsNullOrEmpty(dir))
                dir = ".";

            // The separator is appended so the format string below can join the directory and the
            // file name directly.
            dir = dir + Path.DirectorySeparatorChar; 

            currentLogFilename = string.Format("{0}{1}_{2}{3}", dir, filename, dateStr, ext);

            CreatePathIfNotExist(dir);
            FileMode fm = FileMode.Append;
            // Append continues an existing file for the same day. FileShare.ReadWrite lets other
            // processes read the log while it is open.
            if (!File.Exists(currentLogFilename))
                fm = FileMode.Create;

            FileStream fs = new FileStream(currentLogFilename, fm, FileAccess.Write, FileShare.ReadWrite);
            logWriter = new StreamWriter(fs, Encoding.UTF8);
        }

        public string GetCurrentFilename
        {
            get { return currentLogFilename; }
        }

        private void CreatePathIfNotExist(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Schließt den Logger
        /// </summary>
        private void Close()
        {
            if (logWriter != null)
            {
                logWriter.Flush();
                logWriter.Close();
                logWriter = null;
            }
        }

        /// <summary>
        /// checkt oder jetzt ein neuer Tag ist, denn dann muss natürlich eine neue
        /// Logdatei angelegt/geöffnet werden
        /// </summary>
        private void CheckNewDay()
        {
            // Only the day of the year is compared, so the same day in a different year does not
            // trigger a rollover.
            if (logOpened.DayOfYear != DateTime.Now.DayOfYear)
                Close();

            string dir = Path.GetDirectoryName(logFilename);
            if (string.IsNullOrEmpty(dir))
                dir = ".";

            CreatePathIfNotExist(dir);
            // Pruning runs on every Write, not only when the day changes.
            string[] dirFiles = Directory.GetFiles(dir);

            if (dirFiles.Length > 0)
            {
                string filename = Path.GetFileNameWithoutExtension(logFilename);
                string ext = Path.GetExtension(logFilename);

                List<string> files = new List<string>();
                foreach (string d in dirFiles)
                {
                    string f = Path.GetFileName(d);
                    string e = Path.GetExtension(d);
                    // Only files named like the current one, base_yyyy-MM-dd.ext, count toward
                    // the limit; other files that merely share the base name are left alone.
                    if (f.StartsWith(filename + "_") && e == ext && f.Length == Path.GetFileName(currentLogFilename).Length)
                        files.Add(d);
                }
                if (files.Count > maxLogs)
                {
                    // The yyyy-MM-dd suffix sorts chronologically, so removing the last maxLogs
                    // entries keeps the newest. For example, with 12 files and maxLogs 10, the 2
                    // oldest are deleted.
                    files.Sort();
                    files.RemoveRange(files.Count - maxLogs, maxLogs);
                    foreach (string x in files)
                    {
                        try 
                        { 
                            // A file that is locked by another process is skipped and retried on a
                            // later Write.
                            File.Delete(x); 
                        }
                        catch (IOException) 
                        { }
                    }
                }
            }

            // Reopens only after a day change has closed the writer, which starts the new day's
            // file.
            if (logWriter == null)
                Open();
        }

        /// <summary>
        /// Schreibt einen Logeintrag
        /// </summary>
        /// <param name="level">Log-Level dieses Eintrags</param>
        /// <param name="module">Name des Logeintragenden Moduls</param>
        /// <param name="message">Logtext bzw. Beschreibung</param>
        /// <param name="data">Optionale zu logende Daten</param>
        public override void Write(LogLevel level, string module, string message, string data)
        {
            if (level < LogLevel)
                return;         // Eintrag unterhalb des eingestellten Log-Levels

            CheckNewDay();      // check für neuen Tag

            if (logWriter != null)
            {
                string timestamp = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                // The process id is included so that entries from several processes writing to the
                // same file can be told apart.
                logWriter.WriteLine(string.Format("* {0} {1} [{2}] <{3}> {4}", 
                    timestamp, 
                    Process.GetCurrentProcess().Id, 
                    level.ToString(),
                    module, 
                    message));
                if (!string.IsNullOrEmpty(data))
                {
                    StringReader sr = new StringReader(data);
                    string l;
                    while ((l = sr.ReadLine()) != null)
                        logWriter.WriteLine("+ " + l);
                }
                // Flushes after every entry so that a crash loses nothing already logged.
                logWriter.Flush();
            }
        }
    }
}
