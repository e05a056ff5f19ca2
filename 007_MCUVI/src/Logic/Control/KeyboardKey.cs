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
