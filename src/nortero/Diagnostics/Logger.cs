/*
 * Base for log sinks: it holds the minimum level, Info by default, and leaves writing a record to
 * each subclass.
 */
namespace nortero.Diagnostics
{
    public abstract class Logger
    {
        private LogLevel logLevel;

        protected Logger()
        {
            logLevel = LogLevel.Info;
        }

        public LogLevel LogLevel
        {
            get { return logLevel; }
            set { logLevel = value; }
        }

        public abstract void Write(LogLevel level, string module, string message, string data);
    }
}
