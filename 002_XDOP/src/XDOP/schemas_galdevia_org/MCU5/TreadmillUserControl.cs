namespace XDOP.schemas_galdevia_org.service
{
    using XDOP.Level2;

    public delegate void OnChangeTreadmillUserControlControlStatus(byte newValue);

    /// <summary>
    /// The controls a user has at the terminal (service 3 of the MCU5 treadmill).
    /// </summary>
    public interface ISTreadmillUserControl : CodeGenerator.IServiceObjectV4
    {
        /// <summary>
        /// Raised when the device reports a new control status (the ControlStatus variable).
        /// </summary>
        event OnChangeTreadmillUserControlControlStatus ControlStatusChanged;

        void HoldSpeed();

        void DecGrade();

        void HoldGrade();

        void Stop();
    }

    public class TreadmillUserControl : ServiceObjectBase, ISTreadmillUserControl
    {
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:TreadmillUserControl:1"; } }

        public TreadmillUserControl(IService service) : base(service, CodeGeneratorServiceType) { }

        public event OnChangeTreadmillUserControlControlStatus ControlStatusChanged { add { AddHandler("ControlStatus", value); } remove { RemoveHandler("ControlStatus", value); } }

        public void HoldSpeed()
        {
            Invoke("HoldSpeed");
        }

        public void DecGrade()
        {
            Invoke("DecGrade");
        }

        public void HoldGrade()
        {
            Invoke("HoldGrade");
        }

        public void Stop()
        {
            Invoke("Stop");
        }
    }
}
