namespace XDOP.schemas_galdevia_org.service
{
    using System.Collections.Generic;
    using XDOP.Level2;

    public delegate void OnChangeTreadmillDirectControlActualSpeed(float newValue);
    public delegate void OnChangeTreadmillDirectControlFinalSpeed(float newValue);
    public delegate void OnChangeTreadmillDirectControlActualGrade(float newValue);
    public delegate void OnChangeTreadmillDirectControlFinalGrade(float newValue);
    public delegate void OnChangeTreadmillDirectControlElevatorStatus(byte newValue);

    /// <summary>
    /// Direct control of the belt drive and the elevator (service 4 of the MCU5 treadmill).
    /// Speeds are in m/s, grades in percent.
    /// </summary>
    public interface ISTreadmillDirectControl : CodeGenerator.IServiceObjectV4
    {
        /// <summary>
        /// Each get runs a new Query and nothing is cached, so ActualSpeed and FinalSpeed read back
        /// to back come from separate requests.
        /// </summary>
        float ActualSpeed { get; }
        event OnChangeTreadmillDirectControlActualSpeed ActualSpeedChanged;
        float FinalSpeed { get; }
        event OnChangeTreadmillDirectControlFinalSpeed FinalSpeedChanged;
        float ActualGrade { get; }
        event OnChangeTreadmillDirectControlActualGrade ActualGradeChanged;
        float FinalGrade { get; }
        event OnChangeTreadmillDirectControlFinalGrade FinalGradeChanged;
        byte ElevatorStatus { get; }
        event OnChangeTreadmillDirectControlElevatorStatus ElevatorStatusChanged;

        /// <summary>
        /// Runs the belt to speed, with the acceleration either as an index or as a value.
        /// </summary>
        void SetDriveSpeed(float speed, byte accelIndex, float acceleration);

        /// <summary>
        /// Grade is in percent: 5 means a 5 m rise over 100 m horizontal.
        /// </summary>
        void SetElevatorGrade(float grade);

        /// <summary>
        /// A negative minimum speed means the belt can run in reverse.
        /// </summary>
        void GetDriveSpeedRange(ref float minSpeed, ref float maxSpeed);

        /// <summary>
        /// Gives bounds for both forms of SetDriveSpeed's acceleration: indexes minIndex to
        /// maxIndex, values minValue to maxValue.
        /// </summary>
        void GetDriveAccelDecelRange(ref byte minIndex, ref byte maxIndex, ref float minValue, ref float maxValue);
    }

    public class TreadmillDirectControl : ServiceObjectBase, ISTreadmillDirectControl
    {
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:TreadmillDirectControl:1"; } }

        public TreadmillDirectControl(IService service) : base(service, CodeGeneratorServiceType) { }

        /// <summary>
        /// The unboxing cast needs a boxed float. A boxed double throws InvalidCastException, and
        /// null throws NullReferenceException.
        /// </summary>
        public float ActualSpeed { get { return (float)Query("ActualSpeed"); } }
        public event OnChangeTreadmillDirectControlActualSpeed ActualSpeedChanged { add { AddHandler("ActualSpeed", value); } remove { RemoveHandler("ActualSpeed", value); } }
        public float FinalSpeed { get { return (float)Query("FinalSpeed"); } }
        public event OnChangeTreadmillDirectControlFinalSpeed FinalSpeedChanged { add { AddHandler("FinalSpeed", value); } remove { RemoveHandler("FinalSpeed", value); } }
        public float ActualGrade { get { return (float)Query("ActualGrade"); } }
        public event OnChangeTreadmillDirectControlActualGrade ActualGradeChanged { add { AddHandler("ActualGrade", value); } remove { RemoveHandler("ActualGrade", value); } }
        public float FinalGrade { get { return (float)Query("FinalGrade"); } }
        public event OnChangeTreadmillDirectControlFinalGrade FinalGradeChanged { add { AddHandler("FinalGrade", value); } remove { RemoveHandler("FinalGrade", value); } }
        public byte ElevatorStatus { get { return (byte)Query("ElevatorStatus"); } }
        public event OnChangeTreadmillDirectControlElevatorStatus ElevatorStatusChanged { add { AddHandler("ElevatorStatus", value); } remove { RemoveHandler("ElevatorStatus", value); } }

        public void SetDriveSpeed(float speed, byte accelIndex, float acceleration)
        {
            // Speed is in m/s, so 10 km/h is 10 / 3.6 ≈ 2.78. Both accelIndex and acceleration are
            // always sent.
            Invoke("SetDriveSpeed", "speed", speed, "accelIndex", accelIndex, "acceleration", acceleration);
        }

        public void SetElevatorGrade(float grade)
        {
            Invoke("SetElevatorGrade", "grade", grade);
        }

        public void GetDriveSpeedRange(ref float minSpeed, ref float maxSpeed)
        {
            Dictionary<string, object> outArgs = Invoke("GetDriveSpeedRange");
            // minSpeed is set before maxSpeed is cast, so a failure on maxSpeed leaves minSpeed
            // changed.
            minSpeed = (float)outArgs["minSpeed"];
            maxSpeed = (float)outArgs["maxSpeed"];
        }

        public void GetDriveAccelDecelRange(ref byte minIndex, ref byte maxIndex, ref float minValue, ref float maxValue)
        {
            // Outputs are assigned in order. A missing key throws KeyNotFoundException without
            // naming the action, and the outputs before it stay written.
            Dictionary<string, object> outArgs = Invoke("GetDriveAccelDecelRange");
            minIndex = (byte)outArgs["minIndex"];
            maxIndex = (byte)outArgs["maxIndex"];
            minValue = (float)outArgs["minValue"];
            maxValue = (float)outArgs["maxValue"];
        }
    }
}
