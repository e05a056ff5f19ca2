/*
 * Wraps a generic IService whose type identifier names the HealthThermometerCentral service at
 * version 1 or higher, and gives it typed action methods and typed event delegates. The
 * constructor validates the identifier, stores the service and registers a dispatcher with it.
 * From then on, each event the service raises arrives as a name plus a string-keyed argument
 * dictionary, which the dispatcher unboxes and hands to whichever delegate the caller has
 * assigned. Outgoing calls run the other way: each action method packs its parameters into a
 * dictionary keyed by argument name and calls InvokeAction, and the read methods then unbox the
 * named result.
 */
using CodeGenerator;
using System;
using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level2;

namespace XDOP.schemas_galdevia_org.service
{
    public class HealthThermometerCentral : ISHealthThermometerCentral, IServiceObjectBLE
    {
        /// <summary>
        /// Assigned only in the constructor, after validation. Every property and action forwards
        /// to it, so all of them depend on construction having succeeded.
        /// </summary>
        private IService MyService;
        /// <summary>
        /// The dispatcher reads these delegate fields when an event arrives, so a handler assigned
        /// or cleared after construction takes effect on the next event. A null field means no
        /// handler, which makes that event throw.
        /// </summary>
        private connectEventCallbackDelegate MyconnectEventCallback;
        private disconnectEventCallbackDelegate MydisconnectEventCallback;
        private temperatureMeasurementEventCallbackDelegate MytemperatureMeasurementEventCallback;
        private intermediateTempEventCallbackDelegate MyintermediateTempEventCallback;

        public static string CodeGeneratorServiceType
        {
            get
            {
                // Fixed identifier ending in version 1. The constructor accepts any version of 1
                // or more, so an instance's ServiceType can differ from this value in its last
                // segment.
                return "urn:schemas-galdevia-org:service:HealthThermometerCentral:1";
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
            // Strips the last colon segment and tests whether this service's identifier starts
            // with what remains. For
            // "urn:schemas-galdevia-org:service:HealthThermometerCentral:3", the prefix without
            // ":3" matches an instance built with version 1, so the version never affects the
            // result. An empty string, or one with no colon, returns false; a null argument throws
            // on Length.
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
            // Forwards to the wrapped service, which owns both the loading and the ServiceLoaded
            // state read below.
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

        public connectEventCallbackDelegate connectEventCallback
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

        public disconnectEventCallbackDelegate disconnectEventCallback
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

        public temperatureMeasurementEventCallbackDelegate temperatureMeasurementEventCallback
        {
            get
            {
                return this.MytemperatureMeasurementEventCallback;
            }
            set
            {
                this.MytemperatureMeasurementEventCallback = value;
            }
        }

        public intermediateTempEventCallbackDelegate intermediateTempEventCallback
        {
            get
            {
                return this.MyintermediateTempEventCallback;
            }
            set
            {
                this.MyintermediateTempEventCallback = value;
            }
        }

        private void AddServiceCallbackMethod()
        {
            // Hooks the dispatcher below into the service. This must run after MyService is
            // assigned, which is why the constructor calls it last.
            this.MyService.SetCallbackMethod(new ICallbackMethod(this.MyXDOPServiceCallbackMethod));
        }

        private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, object> argumentsIn, out Dictionary<string, object> argumentsOut)
        {
            // Assigned first so that every returning path has set the out parameter. None of these
            // events writes results back, so the service always receives an empty dictionary.
            argumentsOut = new Dictionary<string, object>();
            // Names are compared exactly and case-sensitively. A known name with no assigned
            // delegate throws NoCallbackRegisteredException, while an unknown name throws a plain
            // Exception, so the two cases differ by exception type.
            if (callbackName.Equals("ConnectEvent"))
            {
                if (this.connectEventCallback != null)
                {
                    // These are unboxing casts, so each argument must be boxed as exactly that
                    // type. For example, an Id boxed as int rather than uint throws
                    // InvalidCastException, and a missing key throws KeyNotFoundException before
                    // the delegate runs.
                    this.connectEventCallback((byte)argumentsIn["Err"], (string)argumentsIn["Address"], (uint)argumentsIn["Id"]);
                }
                else
                {
                    throw new NoCallbackRegisteredException("Callback not found!");
                }
            }
            else if (callbackName.Equals("DisconnectEvent"))
            {
                if (this.disconnectEventCallback != null)
                {
                    this.disconnectEventCallback((uint)argumentsIn["Id"], (uint)argumentsIn["Reason"]);
                }
                else
                {
                    throw new NoCallbackRegisteredException("Callback not found!");
                }
            }
            else if (callbackName.Equals("TemperatureMeasurementEvent"))
            {
                if (this.temperatureMeasurementEventCallback != null)
                {
                    // Temperature is unboxed as float and Unit as byte, and both reach the handler
                    // unchanged, with no unit conversion here.
                    this.temperatureMeasurementEventCallback((uint)argumentsIn["Id"], (float)argumentsIn["Temperature"], (byte)argumentsIn["Unit"]);
                }
                else
                {
                    throw new NoCallbackRegisteredException("Callback not found!");
                }
            }
            else
            {
                // Any name not matched by the branches above lands here, so this test is what
                // rejects unknown event names.
                if (!callbackName.Equals("IntermediateTempEvent"))
                    throw new Exception("Callback not found!");
                if (this.intermediateTempEventCallback != null)
                {
                    this.intermediateTempEventCallback((uint)argumentsIn["Id"], (float)argumentsIn["Temperature"], (byte)argumentsIn["Unit"]);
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

        public HealthThermometerCentral(IService service)
        {
            // Splits the identifier at its last colon. The part before must equal the
            // HealthThermometerCentral prefix exactly, and the part after must parse as an integer
            // of at least 1. So ":2" is accepted, ":0" and ":x" throw XDOPException, and a
            // different service name throws even with a valid version.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:HealthThermometerCentral"))
                throw new XDOPException("1062");
            int result;
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out result))
                throw new XDOPException("1062");
            if (1 > result)
                throw new XDOPException("1062");
            this.MyService = service;
            // The service is stored and the dispatcher registered only after every check passes,
            // so a rejected service is never wired to this object.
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

        public void enableTemperatureMeasurementIndicate(uint Id, bool Enable)
        {
            // Keys are the action's argument names, with values boxed as uint and bool. The output
            // dictionary is never read because this action returns nothing here.
            var input = new Dictionary<string, object>();
            var output = new Dictionary<string, object>();
            input.Add("Id", Id);
            input.Add("Enable", Enable);
            this.MyService.InvokeAction("enableTemperatureMeasurementIndicate", input, ref output);
        }

        public void enableIntermediateTempNotify(uint Id, bool Enable)
        {
            var input = new Dictionary<string, object>();
            var output = new Dictionary<string, object>();
            input.Add("Id", Id);
            input.Add("Enable", Enable);
            // Same request shape as enableTemperatureMeasurementIndicate, differing only in the
            // action name passed to the service.
            this.MyService.InvokeAction("enableIntermediateTempNotify", input, ref output);
        }

        public void readTemperatureType(uint Id, ref byte Data)
        {
            var input = new Dictionary<string, object>();
            var output = new Dictionary<string, object>();
            input.Add("Id", Id);
            this.MyService.InvokeAction("readTemperatureType", input, ref output);
            // A missing result throws, naming the action and argument, rather than leaving the
            // caller's Data unchanged. If the key is present, the value must be boxed as exactly
            // byte or the cast throws.
            if (!output.ContainsKey("Data"))
                throw new Exception("An out argument couldn't be mapped, action was: readTemperatureType, Argument: Data");
            Data = (byte)output["Data"];
        }

        public void readMeasurementInterval(uint Id, ref ushort Data)
        {
            var input = new Dictionary<string, object>();
            var output = new Dictionary<string, object>();
            input.Add("Id", Id);
            this.MyService.InvokeAction("readMeasurementInterval", input, ref output);
            if (!output.ContainsKey("Data"))
                throw new Exception("An out argument couldn't be mapped, action was: readMeasurementInterval, Argument: Data");
            // Same check as readTemperatureType, but the result is unboxed as ushort, so the
            // service must box it as exactly that type.
            Data = (ushort)output["Data"];
        }
    }
}
