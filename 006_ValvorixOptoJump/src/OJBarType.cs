namespace Valvorix.OptoJump
{
    /// <summary>
    /// OptoJump device type
    /// </summary>
    public enum OJBarType : int
    {
        /// <summary>
        /// Standard OptoJump
        /// </summary>
        OPTOJUMP = 0,
        /// <summary>
        /// OptoGait
        /// </summary>
        OPTOGAIT = 1,
    }
}
