namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// One bit per key, so keys combine: SpeedPlus | Start gives 34.
    /// </summary>
    public enum KeyboardKey
    {
        SpeedMinus = 1,
        SpeedPlus = 2,
        Stop = 4,
        ElevationDown = 8,
        ElevationUp = 16,
        Start = 32,
        Pause = 64,
        Menu = 128,
        CoolDown = 256
    }
}

namespace MCU_VI.Logic.Control.MSR
{
    /// <summary>
    /// Bit positions of the keys in the key state the MSR board and the remote keypad report, in
    /// the order of KeyboardKey; the ElevatorRef bit carries the CoolDown key.
    /// </summary>
    public enum MsrRemoteStateBits
    {
        SpeedDown = 0,
        SpeedUp = 1,
        Stop = 2,
        ElevatorDown = 3,
        ElevatorUp = 4,
        Start = 5,
        Pause = 6,
        Menu = 7,
        ElevatorRef = 8
    }
}
