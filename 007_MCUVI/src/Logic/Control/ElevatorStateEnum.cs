namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// STOPPED comes first, so it is 0 and the default.
    /// </summary>
    public enum ElevatorStateEnum
    {
        STOPPED,         // stopped
        UP,              // moving up
        DOWN             // moving down 
    }
}
