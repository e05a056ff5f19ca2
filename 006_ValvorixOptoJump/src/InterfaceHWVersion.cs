namespace Valvorix.OptoJump
{
    /// <summary>
    /// Interface hardware version
    /// </summary>
    public enum InterfaceHWVersion : int
    {
        /// <summary>
        /// Underlying values are 0 and 1, not the version numbers the names show.
        /// </summary>
        V1_0 = 0x00,
        V2_0 = 0x01,
    }
}
