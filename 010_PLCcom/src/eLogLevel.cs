namespace PLCcom
{
    /// <summary>
    /// Dieses Enumerator steht für das LogLevel zur Verfügung. 
    /// </summary>
    public enum eLogLevel
    {
        /// <summary>
        /// Trace-Meldung
        /// </summary>
        Trace,
        /// <summary>
        /// Debug-Meldung
        /// </summary>
        Debug,
        /// <summary>
        /// Warnungs-Meldung
        /// </summary>
        Warn,
        /// <summary>
        /// Fehlermeldung
        /// </summary>
        Error
    }
}
