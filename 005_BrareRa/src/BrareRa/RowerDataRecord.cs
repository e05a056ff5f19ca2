namespace BrareRa
{
    public class RowerDataRecord : ExerciseRecord
    {
        public float strokeRate; // strokes per minutes
        /// <summary>
        /// As a ushort, this holds at most 65535 strokes.
        /// </summary>
        public ushort strokeCount; //  counter value for stroke. Count in total strokes since the start of the session
        public float averageStrokeRate; //  Unit: 1/minute, Resolution: 1/2 Min: 0 Max:250
        public uint totalDistance; // meters
        /// <summary>
        /// Pace at the time of measurement.
        /// Unit: 1/60 m/s
        /// Minimum: 0
        /// Maximum: 65532
        /// Resolution: 1/60
        /// </summary>
        public ushort instantaneousPace;
        /// <summary>
        /// For instantaneousPace each unit is 1/60 m/s, so a stored 90 means 1.5 m/s.
        /// </summary>
        public ushort averagePace;
        public short instantaneousPower; // watts
        public short averagePower;
        public short resistanceLevel;
    }
}
