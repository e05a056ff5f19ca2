namespace Valvorix.OptoJump
{
    /// <summary>
    /// Bar resolution.
    /// </summary>
    public enum OJResolution : int
    {
        /// <summary>
        /// 32LEDs per bar
        /// </summary>
        RES_32 = 0,
        /// <summary>
        /// 96LEDs per bar
        /// </summary>
        RES_96 = 1,
    }
}
