namespace nortero.Diagnostics
{
    /// <summary>
    /// Schweregrad eines Logeintrags, aufsteigend geordnet.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }
}
