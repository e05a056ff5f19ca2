namespace MCU_VI.Logic.Control.Bicycle
{
    using BaseUnits;

    /// <summary>
    /// A single heartrate control phase
    /// </summary>
    public class BEHeartRateControlPhase : Basic.HeartRateControlPhase
    {
        /// <summary>
        /// Power adjustment for this phase. The base class holds the heart-rate difference and the
        /// control delay.
        /// </summary>
        public PowerValue PowerChange;

        /// <summary>
        /// Create a single heartrate control phase
        /// </summary>
        /// <param name="heartRateDifference">Changed difference to heartrate (e.g. +- 5)</param>
        /// <param name="powerChange">Change power (in eg mW)</param>
        /// <param name="controlDelay">Delay before next control, minimum 5s</param>
        public BEHeartRateControlPhase(int heartRateDifference, PowerValue powerChange, int controlDelay)
            : base(heartRateDifference, controlDelay)
        {
            // The caller's PowerValue reference is stored as given, without being copied.
            this.PowerChange = powerChange;
        }
    }
}
