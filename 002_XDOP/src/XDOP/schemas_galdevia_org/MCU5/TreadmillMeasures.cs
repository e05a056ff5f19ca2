namespace XDOP.schemas_galdevia_org.service
{
    using XDOP.Level2;

    public delegate void OnChangeTreadmillMeasuresHeartRate(byte newValue);

    /// <summary>
    /// Measured values of the treadmill (service 2 of the MCU5 treadmill); the program uses the
    /// heart rate.
    /// </summary>
    public interface ISTreadmillMeasures : CodeGenerator.IServiceObjectV4
    {
        byte HeartRate { get; }
        event OnChangeTreadmillMeasuresHeartRate HeartRateChanged;

        /// <summary>
        /// Selects the measures the device reports as events, one bit each.
        /// </summary>
        void SetEventMask(byte[] eventMask);

        /// <summary>
        /// Hands the device a heart rate measured elsewhere.
        /// </summary>
        void SetHeartRate(byte heartRate);
    }

    public class TreadmillMeasures : ServiceObjectBase, ISTreadmillMeasures
    {
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:TreadmillMeasures:1"; } }

        public TreadmillMeasures(IService service) : base(service, CodeGeneratorServiceType) { }

        public byte HeartRate { get { return (byte)Query("HeartRate"); } }
        public event OnChangeTreadmillMeasuresHeartRate HeartRateChanged { add { AddHandler("HeartRate", value); } remove { RemoveHandler("HeartRate", value); } }

        public void SetEventMask(byte[] eventMask)
        {
            Invoke("SetEventMask", "eventMask", eventMask);
        }

        public void SetHeartRate(byte heartRate)
        {
            Invoke("SetHeartRate", "heartRate", heartRate);
        }
    }
}
