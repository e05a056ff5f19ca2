namespace BrareRa
{
    public class IndoorBikeDataRecord : ExerciseRecord
    {
        /// <summary>
        /// Speed at the time of measurement.
        /// Unit: km/h
        /// Min: 0
        /// Max 300
        /// Resolution 1/1000
        /// </summary>
        public float instantaneousSpeed;
        /// <summary>
        /// Running average of speed since the start of the session.
        /// Unit: km/h
        /// Min: 0
        /// Max 300
        /// Resolution 1/1000
        /// </summary>
        public float averageSpeed;
        /// <summary>
        /// Cadence, unit: rpm, resolution 1/2, minimium: 0, maximum 250.
        /// </summary>
        public float instantaneousCadence;
        /// <summary>
        /// As a float it can hold half-rpm values such as 72.5 exactly.
        /// </summary>
        public float averageCadence;
        /// <summary>
        /// In meters
        /// </summary>
        public uint totalDistance;
        /// <summary>
        /// Unlike the float level on the cross trainer, this short holds only whole resistance
        /// levels.
        /// </summary>
        public short resistanceLevel;
        /// <summary>
        /// In watts
        /// </summary>
        public short instantaneousPower;
        public short averagePower;
    }
}
