/*
 * Adapts a generic IService of the HeartrateCentral type, version 1 or later, into typed action
 * methods and typed event delegates. The constructor checks the identifier and registers one
 * dispatcher with the service. Incoming events arrive as a name and an argument dictionary, which
 * the dispatcher unboxes into the delegate assigned for that name. Action methods build a
 * dictionary of named arguments and call InvokeAction, and readBodySensorLocation then reads its
 * named result back.
 */
using CodeGenerator;
using System;
using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level2;

namespace XDOP.schemas_galdevia_org.service
{
    public class HeartrateCentral : ISHeartrateCentral, IServiceObjectBLE
    {
        /// <summary>
        /// Set only by the constructor once the identifier has passed validation. All forwarding
        /// members below rely on it.
        /// </summary>
        private IService MyService;
        private connectEventCallbackDelegate MyconnectEventCallback;
        private disconnectEventCallbackDelegate MydisconnectEventCallback;
        private measurementEventCallbackDelegateHeartRate MymeasurementEventCallback;

        public static string CodeGeneratorServiceType
        {
            get
            {
                // Constant identifier at version 1. Instances may wrap a service with any version
                // of 1 or higher, so compare ServiceType rather than this value when the actual
                // version matters.
                return "urn:schemas-galdevia-org:service:HeartrateCentral:1";
            }
        }

        public string ServiceType
        {
            get
            {
                return this.MyService.ServiceTypeIdentifier;
            }
        }

        public string ServiceId
        {
            get
            {
                return this.MyService.Id;
            }
        }

        public bool IsServiceOfType(string serviceType)
        {
            // Drops everything from the last colon onward and prefix-matches the rest against this
            // service's identifier. "urn:schemas-galdevia-org:service:HeartrateCentral:9"
            // therefore matches a version 1 instance. Empty input, or input without a colon, gives
            // false.
            if (serviceType.Length < 1)
                return false;
            int num = serviceType.LastIndexOf(":");
            if (num < 0)
                return false;
            string str = serviceType.Substring(0, num);
            return this.MyService.ServiceTypeIdentifier.StartsWith(str);
        }

        public void LoadService()
        {
            // Delegates loading to the wrapped service, which also reports ServiceLoaded.
            if (this.MyService == null)
                throw new NullReferenceException("You must first connect to a device!");
            this.MyService.LoadService();
        }

        public bool ServiceLoaded
        {
            get
            {
                if (this.MyService == null)
                    throw new NullReferenceException("You must first connect to a device!");
                return this.MyService.ServiceLoaded;
            }
        }

        public int MajorVersion
        {
            get
            {
                return 1;
            }
        }

        public int MinorVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// These properties are read each time an event arrives. Assigning null disables the
        /// handler, and the matching event then throws NoCallbackRegisteredException.
        /// </summary>
        public connectEventCallbackDelegate ConnectEventCallback
        {
            get
            {
                return this.MyconnectEventCallback;
            }
            set
            {
                this.MyconnectEventCallback = value;
            }
        }

        public disconnectEventCallbackDelegate DisconnectEventCallback
        {
            get
            {
                return this.MydisconnectEventCallback;
            }
            set
            {
                this.MydisconnectEventCallback = value;
            }
        }

        public measurementEventCallbackDelegateHeartRate MeasurementEventCallback
        {
            get
            {
                return this.MymeasurementEventCallback;
            }
            set
            {
                this.MymeasurementEventCallback = value;
            }
        }

        private void AddServiceCallbackMethod()
        {
            // Must run after MyService is set, since it calls into it. The constructor calls it as
            // its last step.
            this.MyService.SetCallbackMethod(new ICallbackMethod(this.MyXDOPServiceCallbackMethod));
        }

        private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, object> argumentsIn, out Dictionary<string, object> argumentsOut)
        {
            // Set on entry so every normal return has assigned the out parameter. It is always
            // returned empty.
            argumentsOut = new Dictionary<string, object>();
            // Exact, case-sensitive name matching. Known names without a handler throw
            // NoCallbackRegisteredException, and any other name throws a plain Exception.
            if (callbackName.Equals("ConnectEvent"))
            {
                if (this.ConnectEventCallback != null)
                {
                    // Unboxing requires each value to be boxed as exactly the cast type: Err as
                    // byte, Address as string, Id as uint. A missing key throws
                    // KeyNotFoundException.
                    this.ConnectEventCallback((byte)argumentsIn["Err"], (string)argumentsIn["Address"], (uint)argumentsIn["Id"]);
                }
                else
                {
                    throw new NoCallbackRegisteredException("Callback not found!");
                }
            }
            else if (callbackName.Equals("DisconnectEvent"))
            {
                if (this.DisconnectEventCallback != null)
                {
                    this.DisconnectEventCallback((uint)argumentsIn["Id"], (uint)argumentsIn["Reason"]);
                }
                else
                {
                    throw new NoCallbackRegisteredException("Callback not found!");
                }
            }
            else
            {
                // The last branch doubles as the guard for names that matched nothing above.
                if (!callbackName.Equals("MeasurementEvent"))
                    throw new Exception("Callback not found!");
                if (this.MeasurementEventCallback != null)
                {
                    // Passes seven arguments in a fixed order. EnergyExpended is forwarded whether
                    // or not EnergyExpendedValid is true, and RRIntervals is a raw byte array that
                    // is not split according to RRCount, so interpreting both is left to the
                    // handler.
                    this.MeasurementEventCallback((uint)argumentsIn["Id"], (ushort)argumentsIn["HeartRate"], (byte)argumentsIn["SensorContact"], (bool)argumentsIn["EnergyExpendedValid"], (ushort)argumentsIn["EnergyExpended"], (byte)argumentsIn["RRCount"], (byte[])argumentsIn["RRIntervals"]);
                }
                else
                {
                    throw new NoCallbackRegisteredException("Callback not found!");
                }
            }
        }

        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        private object LockSubscribedToServiceEvents = new object();
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();

        public HeartrateCentral(IService service)
        {
            // Takes the identifier up to its last colon and requires an exact match with the
            // HeartrateCentral prefix. The remainder must parse as an integer of at least 1, so
            // ":1" and ":4" pass while ":0" or a non-numeric suffix throws XDOPException.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:HeartrateCentral"))
                throw new XDOPException("1062");
            int result;
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out result))
                throw new XDOPException("1062");
            if (1 > result)
                throw new XDOPException("1062");
            this.MyService = service;
            // Runs only after validation succeeds and MyService is assigned, so a rejected service
            // is never wired to this object.
            this.AddServiceCallbackMethod();
        }

        private void XDOPServiceCallback(IService service, string varName, object value)
        {
            if (!service.Equals(this.MyService))
                return;
            if (this.MyVariableValues.ContainsKey(varName))
                this.MyVariableValues.Remove(varName);
            this.MyVariableValues.Add(varName, value);
        }

        public void enableMeasurementNotify(uint Id, bool Enable)
        {
            // Arguments are boxed as uint and bool under their action names. The output dictionary
            // is ignored because this action returns nothing here.
            var input = new Dictionary<string, object>();
            var output = new Dictionary<string, object>();
            input.Add("Id", Id);
            input.Add("Enable", Enable);
            this.MyService.InvokeAction("enableMeasurementNotify", input, ref output);
        }

        public void readBodySensorLocation(uint Id, ref byte Location)
        {
            var input = new Dictionary<string, object>();
            var output = new Dictionary<string, object>();
            input.Add("Id", Id);
            this.MyService.InvokeAction("readBodySensorLocation", input, ref output);
            // If the service omits Location, this throws with the action and argument names.
            // Otherwise the value must be boxed as exactly byte, and it overwrites the caller's
            // ref variable.
            if (!output.ContainsKey("Location"))
                throw new Exception("An out argument couldn't be mapped, action was: readBodySensorLocation, Argument: Location");
            Location = (byte)output["Location"];
        }

        public void resetEnergyExpended(uint Id)
        {
            // Sends only the Id and ignores the output dictionary.
            var input = new Dictionary<string, object>();
            var output = new Dictionary<string, object>();
            input.Add("Id", Id);
            this.MyService.InvokeAction("resetEnergyExpended", input, ref output);
        }
    }
}
