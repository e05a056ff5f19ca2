/*
 * The training modes a profile can run in, and the run states of a profile, from stopped through
 * paused to two frozen variants.
 */
namespace MCU_VI.Logic.Control
{
    public enum ProfileMode
    {
        Quickstart = 0,
        PowerBE = 1,
        TorqueBE = 2,
        Profile = 3,
        Cardio = 4,
        Extern = 5,
        Test = 6,
        Idle = 7
    }

    public enum ProfileState
    {
        Stopped = 0,
        Running = 1,
        Paused = 2,
        Frozen = 3,
        FrozenNullSpeed = 4
    }
}
