using System;
using System.Collections.Generic;

namespace XDOP.schemas_galdevia_org.service
{
    /// <summary>
    /// Service object of the BasicControl service: actions by name, attributes queried from the
    /// device, and change events that subscribe to the device while they have handlers.
    /// </summary>
    public class BasicControlService : ServiceObjectBase, ISBasicControlService
    {
        public static String CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:BasicControl:1"; } }

        /// <summary>
        /// Accepts BasicControl of major version 1 or later, else throws XDOPException 1062.
        /// </summary>
        public BasicControlService(XDOP.Level2.IService service) : base(service, CodeGeneratorServiceType) { }

        /// <summary>
        /// Every out read goes through here, so a missing argument throws with the action and
        /// argument names, not a bare KeyNotFoundException.
        /// </summary>
        private static object Out(Dictionary<String, object> outVariables, String action, String argument)
        {
            if (!outVariables.ContainsKey(argument))
                throw new System.Exception("An out argument couldn't be mapped, action was: " + action + ", Argument: " + argument);
            return outVariables[argument];
        }

        /// <summary>
        /// The device sends the variant as a 32 bit number; it is handed on as a byte.
        /// </summary>
        public void GetDeviceInformation(ref string DeviceType, ref Byte Variant, ref string SerialNumber, ref string FirmwareVersion)
        {
            Dictionary<String, object> outVariables = Invoke("GetDeviceInformation");
            DeviceType = (String)Out(outVariables, "GetDeviceInformation", "DeviceType");
            // Convert.ToByte takes any numeric box (an int 3 gives 3) but throws OverflowException
            // above 255 or below 0. DeviceType is already written by then.
            Variant = Convert.ToByte(Out(outVariables, "GetDeviceInformation", "Variant"));
            SerialNumber = (String)Out(outVariables, "GetDeviceInformation", "SerialNumber");
            FirmwareVersion = (String)Out(outVariables, "GetDeviceInformation", "FirmwareVersion");
        }

        /// <summary>
        /// Shared by the three range actions. min is written before max is read, so a missing max
        /// leaves min changed. Both must be boxed doubles; a boxed float throws
        /// InvalidCastException.
        /// </summary>
        private void GetRange(String action, String minName, String maxName, ref double min, ref double max)
        {
            Dictionary<String, object> outVariables = Invoke(action);
            min = (Double)Out(outVariables, action, minName);
            max = (Double)Out(outVariables, action, maxName);
        }

        /// <summary>
        /// EventMask is a string here, unlike the byte array of the MCU5 measures service.
        /// </summary>
        public void SetEventMask(string EventMask) { Invoke("SetEventMask", "EventMask", EventMask); }
        public void RequestControl(string Message) { Invoke("RequestControl", "Message", Message); }
        public void ResetFailsafe() { Invoke("ResetFailsafe"); }
        /// <summary>
        /// The speed and acceleration bounds from GetSpeedRange and GetAccelDecelRange are not
        /// checked before sending.
        /// </summary>
        public void SetSpeed(double Speed, double Acceleration) { Invoke("SetSpeed", "Speed", Speed, "Acceleration", Acceleration); }
        public void GetSpeedRange(ref double MinimalSpeed, ref double MaximalSpeed) { GetRange("GetSpeedRange", "MinimalSpeed", "MaximalSpeed", ref MinimalSpeed, ref MaximalSpeed); }
        public void GetAccelDecelRange(ref double MinAcceleration, ref double MaxAcceleration) { GetRange("GetAccelDecelRange", "MinAcceleration", "MaxAcceleration", ref MinAcceleration, ref MaxAcceleration); }
        public void HoldSpeed() { Invoke("HoldSpeed"); }
        public void SetElevation(double Elevation) { Invoke("SetElevation", "Elevation", Elevation); }
        public void GetElevationRange(ref double MinimalElevation, ref double MaximalElevation) { GetRange("GetElevationRange", "MinimalElevation", "MaximalElevation", ref MinimalElevation, ref MaximalElevation); }
        public void HoldElevation() { Invoke("HoldElevation"); }
        /// <summary>
        /// Power and Cadence go as ints, Torque and the elevations as doubles, each under the
        /// argument name the device expects.
        /// </summary>
        public void SetPower(int Power) { Invoke("SetPower", "Power", Power); }
        public void Start() { Invoke("Start"); }
        public void Stop() { Invoke("Stop"); }
        public void SetPersonData(char Gender, int Age, int Height, double Weight) { Invoke("SetPersonData", "Gender", Gender, "Age", Age, "Height", Height, "Weight", Weight); }

        public void GetPersonData(ref char Gender, ref int Age, ref int Height, ref double Weight)
        {
            // The casts need exact boxed types: a Gender sent as a string or an int throws
            // InvalidCastException.
            Dictionary<String, object> outVariables = Invoke("GetPersonData");
            Gender = (Char)Out(outVariables, "GetPersonData", "Gender");
            Age = (Int32)Out(outVariables, "GetPersonData", "Age");
            Height = (Int32)Out(outVariables, "GetPersonData", "Height");
            Weight = (Double)Out(outVariables, "GetPersonData", "Weight");
        }

        public void ResetCounterValues() { Invoke("ResetCounterValues"); }
        public void SetTorque(double Torque) { Invoke("SetTorque", "Torque", Torque); }
        public void SetCadence(int Cadence) { Invoke("SetCadence", "Cadence", Cadence); }
        public void SetElevationWithSpeed(double Elevation, double ElevationSpeed) { Invoke("SetElevationWithSpeed", "Elevation", Elevation, "ElevationSpeed", ElevationSpeed); }
        /// <summary>
        /// Duration is a byte, so at most 255.
        /// </summary>
        public void Beep(Byte Duration) { Invoke("Beep", "Duration", Duration); }

        // Attributes read the device on every access; their events follow the device's changes.
        public Byte ControlStatus { get { return (Byte)Query("ControlStatus"); } }
        /// <summary>
        /// Each event's string must equal its attribute's name, and add and remove must use the
        /// same string, or a handler cannot be removed.
        /// </summary>
        public event OnChangeBasicRemoteServiceControlStatus ControlStatusChanged { add { AddHandler("ControlStatus", value); } remove { RemoveHandler("ControlStatus", value); } }
        public Byte ControlAllowed { get { return (Byte)Query("ControlAllowed"); } }
        public event OnChangeBasicRemoteServiceControlAllowed ControlAllowedChanged { add { AddHandler("ControlAllowed", value); } remove { RemoveHandler("ControlAllowed", value); } }
        public Double ActualSpeed { get { return (Double)Query("ActualSpeed"); } }
        public event OnChangeBasicRemoteServiceActualSpeed ActualSpeedChanged { add { AddHandler("ActualSpeed", value); } remove { RemoveHandler("ActualSpeed", value); } }
        public Double TargetSpeed { get { return (Double)Query("TargetSpeed"); } }
        public event OnChangeBasicRemoteServiceTargetSpeed TargetSpeedChanged { add { AddHandler("TargetSpeed", value); } remove { RemoveHandler("TargetSpeed", value); } }
        public Double ActualElevation { get { return (Double)Query("ActualElevation"); } }
        public event OnChangeBasicRemoteServiceActualElevation ActualElevationChanged { add { AddHandler("ActualElevation", value); } remove { RemoveHandler("ActualElevation", value); } }
        public Double TargetElevation { get { return (Double)Query("TargetElevation"); } }
        public event OnChangeBasicRemoteServiceTargetElevation TargetElevationChanged { add { AddHandler("TargetElevation", value); } remove { RemoveHandler("TargetElevation", value); } }
        /// <summary>
        /// Power, time, cadence and step height are Int32, and heart rate and RR interval are
        /// UInt32. Query must box exactly these types or the cast throws.
        /// </summary>
        public Int32 ActualPower { get { return (Int32)Query("ActualPower"); } }
        public event OnChangeBasicRemoteServiceActualPower ActualPowerChanged { add { AddHandler("ActualPower", value); } remove { RemoveHandler("ActualPower", value); } }
        public Int32 TargetPower { get { return (Int32)Query("TargetPower"); } }
        public event OnChangeBasicRemoteServiceTargetPower TargetPowerChanged { add { AddHandler("TargetPower", value); } remove { RemoveHandler("TargetPower", value); } }
        public Double EnergyConsumption { get { return (Double)Query("EnergyConsumption"); } }
        public event OnChangeBasicRemoteServiceEnergyConsumption EnergyConsumptionChanged { add { AddHandler("EnergyConsumption", value); } remove { RemoveHandler("EnergyConsumption", value); } }
        public Double MET { get { return (Double)Query("MET"); } }
        public event OnChangeBasicRemoteServiceMET METChanged { add { AddHandler("MET", value); } remove { RemoveHandler("MET", value); } }
        public Int32 Time { get { return (Int32)Query("Time"); } }
        public event OnChangeBasicRemoteServiceTime TimeChanged { add { AddHandler("Time", value); } remove { RemoveHandler("Time", value); } }
        public Double Distance { get { return (Double)Query("Distance"); } }
        public event OnChangeBasicRemoteServiceDistance DistanceChanged { add { AddHandler("Distance", value); } remove { RemoveHandler("Distance", value); } }
        public Int32 ActualCadence { get { return (Int32)Query("ActualCadence"); } }
        public event OnChangeBasicRemoteServiceActualCadence ActualCadenceChanged { add { AddHandler("ActualCadence", value); } remove { RemoveHandler("ActualCadence", value); } }
        public Double Height { get { return (Double)Query("Height"); } }
        public event OnChangeBasicRemoteServiceHeight HeightChanged { add { AddHandler("Height", value); } remove { RemoveHandler("Height", value); } }
        /// <summary>
        /// HeartRate here is a UInt32, unlike the byte of the MCU5 measures service.
        /// </summary>
        public UInt32 HeartRate { get { return (UInt32)Query("HeartRate"); } }
        public event OnChangeBasicRemoteServiceHeartRate HeartRateChanged { add { AddHandler("HeartRate", value); } remove { RemoveHandler("HeartRate", value); } }
        public UInt32 RRInterval { get { return (UInt32)Query("RRInterval"); } }
        public event OnChangeBasicRemoteServiceRRInterval RRIntervalChanged { add { AddHandler("RRInterval", value); } remove { RemoveHandler("RRInterval", value); } }
        /// <summary>
        /// Errors comes as one string; a null from Query stays null rather than throwing.
        /// </summary>
        public String Errors { get { return (String)Query("Errors"); } }
        public event OnChangeBasicRemoteServiceErrors ErrorsChanged { add { AddHandler("Errors", value); } remove { RemoveHandler("Errors", value); } }
        public Double ActualTorque { get { return (Double)Query("ActualTorque"); } }
        public event OnChangeBasicRemoteServiceActualTorque ActualTorqueChanged { add { AddHandler("ActualTorque", value); } remove { RemoveHandler("ActualTorque", value); } }
        public Double TargetTorque { get { return (Double)Query("TargetTorque"); } }
        public event OnChangeBasicRemoteServiceTargetTorque TargetTorqueChanged { add { AddHandler("TargetTorque", value); } remove { RemoveHandler("TargetTorque", value); } }
        public Int32 StepHeight { get { return (Int32)Query("StepHeight"); } }
        public event OnChangeBasicRemoteServiceStepHeight StepHeightChanged { add { AddHandler("StepHeight", value); } remove { RemoveHandler("StepHeight", value); } }
        public Int32 TargetCadence { get { return (Int32)Query("TargetCadence"); } }
        public event OnChangeBasicRemoteServiceTargetCadence TargetCadenceChanged { add { AddHandler("TargetCadence", value); } remove { RemoveHandler("TargetCadence", value); } }
    }
}
