namespace TORVIMEX.Core
{
    /// <summary>
    /// Phases of a device session.
    /// </summary>
    public enum TORVIMEXPhase
    {
        Init,
        Communication
    }
}
