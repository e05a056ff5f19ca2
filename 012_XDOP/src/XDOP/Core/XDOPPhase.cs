/*
 * Enumerates two phases, Init and Communication.
 */
namespace XDOP.Core
{
    public enum XDOPPhase
    {
        Init,
        Communication
    }
}
