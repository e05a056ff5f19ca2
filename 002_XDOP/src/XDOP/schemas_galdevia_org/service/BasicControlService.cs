using System;
using System.Collections.Generic;
using CodeGenerator;

namespace XDOP.schemas_galdevia_org.service
{
    /// <summary>
    /// Service object of the BasicControl service: actions by name, attributes queried from the
    /// device, and change events that subscribe to the device while they have handlers.
    /// </summary>
    public class BasicControlService : ISBasicControlService, IServiceObjectV4
    {
        private XDOP.Level2.IService MyService;
        public static String CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:BasicControl:1"; } }
        public String ServiceType { get { return MyService.ServiceTypeIdentifier; } }
        public String ServiceId { get { return MyService.Id; } }

        /// <summary>
        /// Compares the type name without its version, so any version of BasicControl matches.
        /// </summary>
        public bool IsServiceOfType(String serviceType)
        {
            int index = serviceType.LastIndexOf(":");
            if (index < 0)
                return false;
            return MyService.ServiceTypeIdentifier.StartsWith(serviceType.Substring(0, index));
        }

        public void LoadService()
        {
            MyService.LoadService();
        }

        public bool ServiceLoaded { get { return MyService.ServiceLoaded; } }
        public int MajorVersion { get { return (1); } }
        public int MinorVersion { get { return (1); } }

        /// <summary>
        /// Handlers per variable name; a name is subscribed at the device while it has handlers.
        /// </summary>
        private Dictionary<String, Delegate> EventStorage = new Dictionary<String, Delegate>();
        private object LockSubscribedToServiceEvents = new object();
        private Dictionary<String, object> MyVariableValues = new Dictionary<String, object>();

        /// <summary>
        /// Accepts BasicControl of major version 1 or later, else throws XDOPException 1062.
        /// </summary>
        public BasicControlService(XDOP.Level2.IService service)
        {
            int MajorServiceVersion;
            int index = service.ServiceTypeIdentifier.LastIndexOf(":");
            if (index < 0 || !service.ServiceTypeIdentifier.Substring(0, index).Equals("urn:schemas-galdevia-org:service:BasicControl"))
                throw new XDOP.Core.Exception.XDOPException("1062");
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(index + 1), out MajorServiceVersion) || MajorServiceVersion < 1)
                throw new XDOP.Core.Exception.XDOPException("1062");
            MyService = service;
        }

        /// <summary>
        /// Caches the new value and raises the event of the variable with it.
        /// </summary>
        private void XDOPServiceCallback(XDOP.Level2.IService service, String varName, object value)
        {
            Delegate handlers;
            if (!service.Equals(MyService)) return;
            lock (LockSubscribedToServiceEvents)
            {
                MyVariableValues[varName] = value;
                EventStorage.TryGetValue(varName, out handlers);
            }
            if (handlers != null)
                Raise(handlers, value);
        }

        /// <summary>
        /// Calls the handlers; an exception of a handler reaches the caller as it was thrown.
        /// </summary>
        private static void Raise(Delegate handlers, object value)
        {
            try
            {
                handlers.DynamicInvoke(value);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>
        /// The first handler subscribes at the device; later ones get the cached value at once.
        /// </summary>
        private void AddHandler(String varName, Delegate handler)
        {
            lock (LockSubscribedToServiceEvents)
            {
                Delegate handlers;
                EventStorage.TryGetValue(varName, out handlers);
                if (handlers == null)
                    MyService.AddEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), varName);
                else if (MyVariableValues.ContainsKey(varName))
                    Raise(handler, MyVariableValues[varName]);
                EventStorage[varName] = Delegate.Combine(handlers, handler);
            }
        }

        /// <summary>
        /// The device subscription is dropped with the last handler.
        /// </summary>
        private void RemoveHandler(String varName, Delegate handler)
        {
            lock (LockSubscribedToServiceEvents)
            {
                Delegate handlers;
                if (!EventStorage.TryGetValue(varName, out handlers) || handlers == null)
                    return;
                EventStorage[varName] = Delegate.Remove(handlers, handler);
                if (EventStorage[varName] == null)
                    MyService.RemoveEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), varName);
            }
        }

        /// <summary>
        /// Invokes an action with its in arguments given as name, value pairs and returns its out
        /// arguments by name.
        /// </summary>
        private Dictionary<String, object> Invoke(String action, params object[] nameValuePairs)
        {
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            for (int i = 0; i < nameValuePairs.Length; i += 2)
                inVariables.Add((String)nameValuePairs[i], nameValuePairs[i + 1]);
            MyService.InvokeAction(action, inVariables, ref outVariables);
            return outVariables;
        }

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
            Variant = Convert.ToByte(Out(outVariables, "GetDeviceInformation", "Variant"));
            SerialNumber = (String)Out(outVariables, "GetDeviceInformation", "SerialNumber");
            FirmwareVersion = (String)Out(outVariables, "GetDeviceInformation", "FirmwareVersion");
        }

        private void GetRange(String action, String minName, String maxName, ref double min, ref double max)
        {
            Dictionary<String, object> outVariables = Invoke(action);
            min = (Double)Out(outVariables, action, minName);
            max = (Double)Out(outVariables, action, maxName);
        }

        public void SetEventMask(string EventMask) { Invoke("SetEventMask", "EventMask", EventMask); }
        public void RequestControl(string Message) { Invoke("RequestControl", "Message", Message); }
        public void ResetFailsafe() { Invoke("ResetFailsafe"); }
        public void SetSpeed(double Speed, double Acceleration) { Invoke("SetSpeed", "Speed", Speed, "Acceleration", Acceleration); }
        public void GetSpeedRange(ref double MinimalSpeed, ref double MaximalSpeed) { GetRange("GetSpeedRange", "MinimalSpeed", "MaximalSpeed", ref MinimalSpeed, ref MaximalSpeed); }
        public void GetAccelDecelRange(ref double MinAcceleration, ref double MaxAcceleration) { GetRange("GetAccelDecelRange", "MinAcceleration", "MaxAcceleration", ref MinAcceleration, ref MaxAcceleration); }
        public void HoldSpeed() { Invoke("HoldSpeed"); }
        public void SetElevation(double Elevation) { Invoke("SetElevation", "Elevation", Elevation); }
        public void GetElevationRange(ref double MinimalElevation, ref double MaximalElevation) { GetRange("GetElevationRange", "MinimalElevation", "MaximalElevation", ref MinimalElevation, ref MaximalElevation); }
        public void HoldElevation() { Invoke("HoldElevation"); }
        public void SetPower(int Power) { Invoke("SetPower", "Power", Power); }
        public void Start() { Invoke("Start"); }
        public void Stop() { Invoke("Stop"); }
        public void SetPersonData(char Gender, int Age, int Height, double Weight) { Invoke("SetPersonData", "Gender", Gender, "Age", Age, "Height", Height, "Weight", Weight); }

        public void GetPersonData(ref char Gender, ref int Age, ref int Height, ref double Weight)
        {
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
        public void Beep(Byte Duration) { Invoke("Beep", "Duration", Duration); }

        // Attributes read the device on every access; their events follow the device's changes.
        public Byte ControlStatus { get { return (Byte)MyService.QueryVariable("ControlStatus"); } }
        public event OnChangeBasicRemoteServiceControlStatus ControlStatusChanged { add { AddHandler("ControlStatus", value); } remove { RemoveHandler("ControlStatus", value); } }
        public Byte ControlAllowed { get { return (Byte)MyService.QueryVariable("ControlAllowed"); } }
        public event OnChangeBasicRemoteServiceControlAllowed ControlAllowedChanged { add { AddHandler("ControlAllowed", value); } remove { RemoveHandler("ControlAllowed", value); } }
        public Double ActualSpeed { get { return (Double)MyService.QueryVariable("ActualSpeed"); } }
        public event OnChangeBasicRemoteServiceActualSpeed ActualSpeedChanged { add { AddHandler("ActualSpeed", value); } remove { RemoveHandler("ActualSpeed", value); } }
        public Double TargetSpeed { get { return (Double)MyService.QueryVariable("TargetSpeed"); } }
        public event OnChangeBasicRemoteServiceTargetSpeed TargetSpeedChanged { add { AddHandler("TargetSpeed", value); } remove { RemoveHandler("TargetSpeed", value); } }
        public Double ActualElevation { get { return (Double)MyService.QueryVariable("ActualElevation"); } }
        public event OnChangeBasicRemoteServiceActualElevation ActualElevationChanged { add { AddHandler("ActualElevation", value); } remove { RemoveHandler("ActualElevation", value); } }
        public Double TargetElevation { get { return (Double)MyService.QueryVariable("TargetElevation"); } }
        public event OnChangeBasicRemoteServiceTargetElevation TargetElevationChanged { add { AddHandler("TargetElevation", value); } remove { RemoveHandler("TargetElevation", value); } }
        public Int32 ActualPower { get { return (Int32)MyService.QueryVariable("ActualPower"); } }
        public event OnChangeBasicRemoteServiceActualPower ActualPowerChanged { add { AddHandler("ActualPower", value); } remove { RemoveHandler("ActualPower", value); } }
        public Int32 TargetPower { get { return (Int32)MyService.QueryVariable("TargetPower"); } }
        public event OnChangeBasicRemoteServiceTargetPower TargetPowerChanged { add { AddHandler("TargetPower", value); } remove { RemoveHandler("TargetPower", value); } }
        public Double EnergyConsumption { get { return (Double)MyService.QueryVariable("EnergyConsumption"); } }
        public event OnChangeBasicRemoteServiceEnergyConsumption EnergyConsumptionChanged { add { AddHandler("EnergyConsumption", value); } remove { RemoveHandler("EnergyConsumption", value); } }
        public Double MET { get { return (Double)MyService.QueryVariable("MET"); } }
        public event OnChangeBasicRemoteServiceMET METChanged { add { AddHandler("MET", value); } remove { RemoveHandler("MET", value); } }
        public Int32 Time { get { return (Int32)MyService.QueryVariable("Time"); } }
        public event OnChangeBasicRemoteServiceTime TimeChanged { add { AddHandler("Time", value); } remove { RemoveHandler("Time", value); } }
        public Double Distance { get { return (Double)MyService.QueryVariable("Distance"); } }
        public event OnChangeBasicRemoteServiceDistance DistanceChanged { add { AddHandler("Distance", value); } remove { RemoveHandler("Distance", value); } }
        public Int32 ActualCadence { get { return (Int32)MyService.QueryVariable("ActualCadence"); } }
        public event OnChangeBasicRemoteServiceActualCadence ActualCadenceChanged { add { AddHandler("ActualCadence", value); } remove { RemoveHandler("ActualCadence", value); } }
        public Double Height { get { return (Double)MyService.QueryVariable("Height"); } }
        public event OnChangeBasicRemoteServiceHeight HeightChanged { add { AddHandler("Height", value); } remove { RemoveHandler("Height", value); } }
        public UInt32 HeartRate { get { return (UInt32)MyService.QueryVariable("HeartRate"); } }
        public event OnChangeBasicRemoteServiceHeartRate HeartRateChanged { add { AddHandler("HeartRate", value); } remove { RemoveHandler("HeartRate", value); } }
        public UInt32 RRInterval { get { return (UInt32)MyService.QueryVariable("RRInterval"); } }
        public event OnChangeBasicRemoteServiceRRInterval RRIntervalChanged { add { AddHandler("RRInterval", value); } remove { RemoveHandler("RRInterval", value); } }
        public String Errors { get { return (String)MyService.QueryVariable("Errors"); } }
        public event OnChangeBasicRemoteServiceErrors ErrorsChanged { add { AddHandler("Errors", value); } remove { RemoveHandler("Errors", value); } }
        public Double ActualTorque { get { return (Double)MyService.QueryVariable("ActualTorque"); } }
        public event OnChangeBasicRemoteServiceActualTorque ActualTorqueChanged { add { AddHandler("ActualTorque", value); } remove { RemoveHandler("ActualTorque", value); } }
        public Double TargetTorque { get { return (Double)MyService.QueryVariable("TargetTorque"); } }
        public event OnChangeBasicRemoteServiceTargetTorque TargetTorqueChanged { add { AddHandler("TargetTorque", value); } remove { RemoveHandler("TargetTorque", value); } }
        public Int32 StepHeight { get { return (Int32)MyService.QueryVariable("StepHeight"); } }
        public event OnChangeBasicRemoteServiceStepHeight StepHeightChanged { add { AddHandler("StepHeight", value); } remove { RemoveHandler("StepHeight", value); } }
        public Int32 TargetCadence { get { return (Int32)MyService.QueryVariable("TargetCadence"); } }
        public event OnChangeBasicRemoteServiceTargetCadence TargetCadenceChanged { add { AddHandler("TargetCadence", value); } remove { RemoveHandler("TargetCadence", value); } }
    }
}
