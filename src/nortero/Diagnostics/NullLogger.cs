/*
 * A Logger that discards every record; Log starts with it until another is set.
 */
namespace nortero.Diagnostics
{
    public sealed class NullLogger : Logger
    {
        public NullLogger()
        {}

        public override void Write(LogLevel level, string module, string message, string data)
        { }
    }
}
