namespace BrareRa
{
    /// <summary>
    /// Nothing here checks the ranges given in the field comments, so whoever fills a record must
    /// keep each value inside them.
    /// </summary>
    public class CrossTrainerDataRecord : ExerciseRecord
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
        /// Total distance during active period.
        /// Unit: m
        /// </summary>
        public uint totalDistance;
        /// <summary>
        /// Steps per minute
        /// Minute: 0
        /// Maximum: 255
        /// </summary>
        public ushort stepPerMinute;
        /// <summary>
        /// This is a ushort like stepPerMinute, so it holds only whole steps per minute.
        /// </summary>
        public ushort averageStepRate;
        /// <summary>
        /// Because this is a float, whole counts stay exact only up to 16,777,216.
        /// </summary>
        public float strideCount; // Count in total pedaling revolutions since start
        /// <summary>
        /// In meters
        /// </summary>
        public ushort positiveElevationGain;
        /// <summary>
        /// In meters
        /// </summary>
        public ushort negativeElevationGain;
        /// <summary>
        /// Current inclination as per the device defined treadmill plane. 
        /// Unit: degree 
        /// Maximum: 127 
        /// Minimum: -127 
        /// Resolution: 1/127 
        /// </summary>
        public float inclination;
        /// <summary>
        /// Current ramp angle setting as per the device defined treadmill plane. 
        /// Unit: degree 
        /// Maximum: 127 
        /// Minimum: -127 
        /// Resolution: 1/127 
        /// </summary>
        public float rampAngleSetting;
        /// <summary>
        /// Resistance level
        /// Minimum: 0
        /// Maximum: 127
        /// </summary>
        public float resistanceLevel;
        /// <summary>
        /// Power generated
        /// </summary>
        public short instantaneousPower;
        /// <summary>
        /// This is signed 16-bit like instantaneousPower, so it ranges from -32768 to 32767.
        /// </summary>
        public short averagePower;
       
    }
}
