namespace Valvorix.OptoJump
{
    /// <summary>
    /// Defines a range of LED emissions in the filter.
    /// </summary>
    public struct LedFilterRange
    {
        /// <summary>
        /// Starting LED number (partecipating)
        /// </summary>
        public int StartLED;
        
        /// <summary>
        /// Ending LED number (partecipating)
        /// </summary>
        public int EndLED;
    }

}
