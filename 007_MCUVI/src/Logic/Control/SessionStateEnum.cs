/*
 * Session states, and whether a system value is at its target, increasing or decreasing.
 */
namespace MCU_VI.Logic.Control
{
    public enum SessionStateEnum
    {
        Unknown = 0,
        InSession = 1,
        Stopped = 2
    }

    public enum SystemStateEnum
    {
        TargetValue = 0,
        Incrementing = 1,
        Decrementing = 2
    }
}
