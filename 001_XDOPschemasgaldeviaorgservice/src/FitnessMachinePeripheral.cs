/*
 * Wraps an IService whose type identifier names the FitnessMachinePeripheral service, turning
 * typed method calls into named InvokeAction requests and named incoming callbacks into typed
 * delegate calls. The constructor validates the identifier, stores the service and only then
 * registers MyXDOPServiceCallbackMethod with it, so a service that fails validation never delivers
 * events to this object. Going out, each public action method packs its parameters into a new
 * dictionary under fixed key names and calls InvokeAction with the action name; none of them reads
 * what comes back. Coming in, the service passes a callback name and an argument dictionary, and
 * the dispatcher unboxes the arguments into the delegate the caller assigned to the matching
 * property.
 */
namespace XDOP.schemas_galdevia_org.service
{
    using XDOP.Core.Exception;
    using XDOP.Level2;
    using System.Collections.Generic;
    using System;
	using CodeGenerator;

    /// <summary>
    /// Code Generator Service interface
    /// urn:schemas-galdevia-org:service:FitnessMachinePeripheral:1
    /// </summary>
    public class FitnessMachinePeripheral
        : ISFitnessMachinePeripheral
		, IServiceObjectBLE
    {
        /// <summary>
        /// Set only by the constructor, after validation. LoadService and ServiceLoaded check it
        /// for null; every other member and action method dereferences it directly.
        /// </summary>
        private IService MyService;

        /// <summary>
        /// Static, so it can be read before any instance exists. The constructor does not read it;
        /// it compares its own literal against the part of the identifier before the last colon.
        /// </summary>
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:FitnessMachinePeripheral:1"; } }
        public string ServiceType { get { return MyService.ServiceTypeIdentifier; } }
        public string ServiceId { get { return MyService.Id; } }

        /// <summary>
        /// Drops everything from the last colon onward and tests whether this service's identifier
        /// starts with what is left, so the version suffix is ignored. For example,
        /// urn:schemas-galdevia-org:service:FitnessMachinePeripheral:2 leaves
        /// urn:schemas-galdevia-org:service:FitnessMachinePeripheral, which matches an identifier
        /// ending in :1. Because this is a prefix test, any shorter remainder that the identifier
        /// begins with also returns true.
        /// </summary>
        public bool IsServiceOfType(string serviceType)
        {
            // An empty string returns false. A null argument is not guarded and throws
            // NullReferenceException when Length is read.
            if (serviceType.Length < 1)
            {
                return false;
            }
            int LastColon = serviceType.LastIndexOf(":");
            // A string with no colon has no version part to strip, so it is rejected rather than
            // compared whole.
            if (LastColon < 0)
            {
                return false;
            }
            string Remainder = serviceType.Substring(0, LastColon);
            return MyService.ServiceTypeIdentifier.StartsWith(Remainder);
        }

        /// <summary>
        /// Throws before delegating when no service is attached. What loading involves is left to
        /// the IService implementation.
        /// </summary>
        public void LoadService()
        {
			if (MyService == null)
            {
                throw new System.NullReferenceException("You must first connect to a device!");
            }
			MyService.LoadService();
        }

        /// <summary>
        /// Uses the same guard as LoadService, so with no service attached this property throws
        /// instead of returning false.
        /// </summary>
        public bool ServiceLoaded
        {

            get
            {
                if (MyService == null)
                {
                    throw new System.NullReferenceException("You must first connect to a device!");
                }
                return MyService.ServiceLoaded;
            }
        }

        public int MajorVersion { get { return 1; } }
        public int MinorVersion { get { return 1; } }

        /// <summary>
        /// Each setter replaces the stored delegate instead of combining with it, so only the last
        /// handler assigned is called. Assigning null makes the next matching event throw
        /// NoCallbackRegisteredException from the dispatcher.
        /// </summary>
        public connectEventCallbackDelegate connectEventCallback { get { return MyconnectEventCallback; } set { MyconnectEventCallback = value; } }
        public disconnectEventCallbackDelegate disconnectEventCallback { get { return MydisconnectEventCallback; } set { MydisconnectEventCallback = value; } }
        public controlPointWriteEventCallbackDelegateSpeedCadence controlPointWriteEventCallback { get { return MycontrolPointWriteEventCallback; } set { MycontrolPointWriteEventCallback = value; } }


        private connectEventCallbackDelegate MyconnectEventCallback;
        private disconnectEventCallbackDelegate MydisconnectEventCallback;
        private controlPointWriteEventCallbackDelegateSpeedCadence MycontrolPointWriteEventCallback;
        /// <summary>
        /// Needs MyService to be set already, which is why the constructor calls it last.
        /// </summary>
        private void AddServiceCallbackMethod()
        {
            MyService.SetCallbackMethod(MyXDOPServiceCallbackMethod);
        }

        /// <summary>
        /// Called by the service for every incoming event. The name is compared exactly and
        /// case-sensitively. A known name with no handler assigned throws
        /// NoCallbackRegisteredException, and an unknown name throws a plain Exception. The casts
        /// are unboxing conversions, so each value must be boxed as exactly the declared type: an
        /// int stored under Err throws InvalidCastException. A missing key throws
        /// KeyNotFoundException.
        /// </summary>
        private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, object> argumentsIn, out Dictionary<string, object> argumentsOut)
        {
            // Assigned before any branch so every normal return satisfies the out parameter; no
            // branch adds anything to it.
            argumentsOut = new Dictionary<string, object>();

            if (callbackName.Equals("ConnectEvent"))
            {
                if (connectEventCallback != null)
                {
                    // The keys Err, Address and Id feed the delegate's three parameters in that
                    // order.
                    connectEventCallback((byte)argumentsIn["Err"], (string)argumentsIn["Address"], (uint)argumentsIn["Id"]);
                    return;
                }

                throw new NoCallbackRegisteredException("Callback not found!");
            }

            if (callbackName.Equals("DisconnectEvent"))
            {
                if (disconnectEventCallback != null)
                {
                    disconnectEventCallback((uint)argumentsIn["Id"], (uint)argumentsIn["Reason"]);
                    return;
                }

                throw new NoCallbackRegisteredException("Callback not found!");
            }

            if (callbackName.Equals("ControlPointWriteEvent"))
            {
                if (controlPointWriteEventCallback != null)
                {
                    // The cast does not copy the array, so the handler gets the same Param array
                    // reference that was stored in the dictionary.
                    controlPointWriteEventCallback((uint)argumentsIn["Id"], (byte)argumentsIn["Opcode"], (byte[])argumentsIn["Param"]);
                    return;
                }

                throw new NoCallbackRegisteredException("Callback not found!");
            }

            // Reached only when callbackName matches none of the three names. Unlike the branches
            // above, it throws the base Exception type.
            throw new Exception("Callback not found!");
        }

        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        private Object LockSubscribedToServiceEvents = new Object();


        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();

        /// <summary>
        /// Create a Service
        /// </summary>
        public FitnessMachinePeripheral(IService service)
        {
            // First see if this is really a service of what we think it is.
            int MajorVersion = 1;
            // The part before the last colon must equal the FitnessMachinePeripheral type exactly.
            // An identifier with no colon makes LastIndexOf return -1, and Substring then throws
            // ArgumentOutOfRangeException before this comparison runs.
            string MajorVersionString = service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":"));
            if (!MajorVersionString.Equals("urn:schemas-galdevia-org:service:FitnessMachinePeripheral"))
            {
                throw new XDOPException("1062");
            }
            int ServicesMinorVersion;
            // The text after the last colon must parse as an int, so a suffix like 1a is rejected
            // here.
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out ServicesMinorVersion))
            {
                throw new XDOPException("1062");
            }
            // Compares the local constant 1 with the parsed trailing number and rejects anything
            // smaller: a suffix of 0 or -3 throws, while 1 or 7 passes.
            if (MajorVersion > ServicesMinorVersion)
            {
                throw new XDOPException("1062");
            }

            // Stored only after all three checks pass, so a rejected service is never kept and
            // never receives this object's callback.
            MyService = service;
            AddServiceCallbackMethod();
        }

        private void XDOPServiceCallback(IService service, string varName, object value)
        {
            if (!service.Equals(MyService))
            {
                return;
            }
            if (MyVariableValues.ContainsKey(varName))
            {
                MyVariableValues.Remove(varName);
            }
            MyVariableValues.Add(varName, value);
        }

        /// <summary>
        /// Each action builds a fresh argument dictionary; its key names and the action name are
        /// the contract with the service. ArgumentsOut exists only because InvokeAction takes it by
        /// ref, and its contents are ignored afterwards.
        /// </summary>
        public void setEnabled(bool Enable)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Enable", Enable);
			MyService.InvokeAction("setEnabled", ArgumentsIn, ref ArgumentsOut);
        }

        public void setFeatures(byte[] Features)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Features", Features);
			MyService.InvokeAction("setFeatures", ArgumentsIn, ref ArgumentsOut);
        }

        public void setMachineType(byte Type)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Type", Type);
			MyService.InvokeAction("setMachineType", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// Uses the same key names, Id and Opcode, that the ControlPointWriteEvent branch reads, so
        /// values received there can be passed straight back with a result code.
        /// </summary>
        public void sendControlPointResponse(uint Id, byte Opcode, byte ResultCode)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("Opcode", Opcode);
			ArgumentsIn.Add("ResultCode", ResultCode);
			MyService.InvokeAction("sendControlPointResponse", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// The array is handed over as a reference under Data, with no length or content checks.
        /// The data methods from here to sendMachineStatus differ only in action name, except
        /// sendTrainingStatus.
        /// </summary>
        public void sendTreadmillData(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("sendTreadmillData", ArgumentsIn, ref ArgumentsOut);
        }

        public void sendCrossTrainerData(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("sendCrossTrainerData", ArgumentsIn, ref ArgumentsOut);
        }

        public void sendStepClimberData(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("sendStepClimberData", ArgumentsIn, ref ArgumentsOut);
        }

        public void sendStairClimberData(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("sendStairClimberData", ArgumentsIn, ref ArgumentsOut);
        }

        public void sendRowerData(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("sendRowerData", ArgumentsIn, ref ArgumentsOut);
        }

        public void sendIndoorBikeData(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("sendIndoorBikeData", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// Like the send methods, the range goes as raw bytes under Data; no encoding or validation
        /// is applied here.
        /// </summary>
        public void setSupportedSpeedRange(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("setSupportedSpeedRange", ArgumentsIn, ref ArgumentsOut);
        }

        public void setSupportedInclinationRange(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("setSupportedInclinationRange", ArgumentsIn, ref ArgumentsOut);
        }

        public void setSupportedResistanceLevel(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("setSupportedResistanceLevel", ArgumentsIn, ref ArgumentsOut);
        }

        public void setSupportedHeartRateRange(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("setSupportedHeartRateRange", ArgumentsIn, ref ArgumentsOut);
        }

        public void setSupportedPowerRange(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("setSupportedPowerRange", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// The only data action that sends a byte under Status alongside the Data array.
        /// </summary>
        public void sendTrainingStatus(byte Status, byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Status", Status);
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("sendTrainingStatus", ArgumentsIn, ref ArgumentsOut);
        }

        public void sendMachineStatus(byte[] Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Data", Data);
			MyService.InvokeAction("sendMachineStatus", ArgumentsIn, ref ArgumentsOut);
        }

    }
}
