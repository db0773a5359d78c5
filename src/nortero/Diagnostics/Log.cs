/*
 * Gives the process one logging entry point: the static Info, Error, Warn and Debug methods fetch
 * the singleton instance and forward to the Logger it holds. Each level has three forms: plain
 * text, an object dumped by type name and ToString, or an exception rendered with ToString. All
 * three forms end in the one locked Write. Until a Logger is assigned, the NullLogger installed by
 * the private constructor swallows every record.
 */
using System;
using System.Text;
using nortero.Patterns;

namespace nortero.Diagnostics
{
    /// <summary>
    /// Loggt Daten
    /// </summary>
    public class Log : Singleton<Log>
    {
        private Logger logger;

        private static readonly object lockObject = new object();

        /// <summary>
        /// Private, because Singleton creates the instance through a non-public constructor that it
        /// finds by reflection.
        /// </summary>
        private Log()
        {
            logger = new NullLogger();
        }

        public Logger Logger
        {
            get { return logger; }
            // Rejecting null means Write never calls into a missing logger.
            set 
            {
                if (value == null)
                    throw new ArgumentNullException("logger");
                logger = value; 
            }
        }

        /// <summary>
        /// The plain overloads pass an empty data string, which FileLogger treats as having no
        /// continuation lines.
        /// </summary>
        public static void Info(string module, string message)
        {
            GetInstance().Write(LogLevel.Info, module, message, string.Empty);
        }

        public static void Info(string module, string message, object o)
        {
            GetInstance().WriteObj(LogLevel.Info, module, message, o);
        }

        public static void Info(string module, string message, Exception e)
        {
            GetInstance().Write(LogLevel.Info, module, message, e);
        }

        public static void Error(string module, string message)
        {
            GetInstance().Write(LogLevel.Error, module, message, string.Empty);
        }

        public static void Error(string module, string message, object o)
        {
            GetInstance().WriteObj(LogLevel.Error, module, message, o);
        }

        public static void Error(string module, string message, Exception e)
        {
            GetInstance().Write(LogLevel.Error, module, message, e);
        }

        public static void Warn(string module, string message)
        {
            GetInstance().Write(LogLevel.Warn, module, message, string.Empty);
        }

        public static void Warn(string module, string message, object o)
        {
            GetInstance().WriteObj(LogLevel.Warn, module, message, o);
        }

        public static void Warn(string module, string message, Exception e)
        {
            GetInstance().Write(LogLevel.Warn, module, message, e);
        }

        public static void Debug(string module, string message)
        {
            GetInstance().Write(LogLevel.Debug, module, message, string.Empty);
        }

        public static void Debug(string module, string message, object o)
        {
            GetInstance().WriteObj(LogLevel.Debug, module, message, o);
        }

        public static void Debug(string module, string message, Exception e)
        {
            GetInstance().Write(LogLevel.Debug, module, message, e);
        }

        /// <summary>
        /// The LogLevel setting is not checked here, so every level is passed through to the
        /// logger. The lock serializes all writes, as the logger is shared by every thread.
        /// </summary>
        private void Write(LogLevel level, string module, string message, string data)
        {
            lock (lockObject)
            {
                logger.Write(level, module, message, data);
            }
        }

        /// <summary>
        /// Exception.ToString carries the type, message and stack trace, and a multi-line logger
        /// such as FileLogger writes these as continuation lines.
        /// </summary>
        private void Write(LogLevel level, string module, string message, Exception e)
        {
            this.Write(level, module, message, e.ToString());
        }

        /// <summary>
        /// The data block is two lines. For example, for the int 42 it is "Dump of: [Int32]"
        /// followed by "42".
        /// </summary>
        private void WriteObj(LogLevel level, string module, string message, object o)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Dump of: [");
            sb.Append(o.GetType().Name);
            sb.AppendLine("]");
            sb.AppendLine(o.ToString());

            this.Write(level, module, message, sb.ToString());
        }
    }
}
