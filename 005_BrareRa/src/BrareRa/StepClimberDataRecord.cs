namespace BrareRa
{
    /// <summary>
    /// Every field is a ushort, so none can be negative or exceed 65535.
    /// </summary>
    public class StepClimberDataRecord : ExerciseRecord
    {
        /// <summary>
        /// Floors climbed
        /// </summary>
        public ushort floors;
        /// <summary>
        /// Total step count
        /// </summary>
        public ushort stepCount;
        /// <summary>
        /// Steps per minute
        /// </summary>
        public ushort stepPerMinute;
        /// <summary>
        /// Running average of step rate since the start of the session.
        /// </summary>
        public ushort averageStepRate;
        /// <summary>
        /// In meters
        /// </summary>
        public ushort positiveElevationGain;
    }
}
