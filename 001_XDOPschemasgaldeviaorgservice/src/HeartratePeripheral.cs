/*
 * Wraps a generic IService of the HeartratePeripheral type, version 1 or later, in typed methods
 * that push settings and measurements to the service, plus typed delegates for the events it
 * raises. Construction validates the identifier and hooks a dispatcher into the service. That
 * dispatcher turns each named event and its argument dictionary into a call on the matching
 * delegate. Outgoing methods pack their parameters under fixed key names and call InvokeAction,
 * ignoring the output dictionary because none of these actions return values here.
 */
using CodeGenerator;
using System;
using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level2;

namespace XDOP.schemas_galdevia_org.service
{
    public class HeartratePeripheral : ISHeartratePeripheral, IServiceObjectBLE
    {
        /// <summary>
        /// Assigned once, by the constructor, after the type check. The members below forward to
        /// it.
        /// </summary>
        private IService MyService;
        private connectEventCallbackDelegate MyconnectEventCallback;
        private disconnectEventCallbackDelegate MydisconnectEventCallback;
        private controlPointWriteEventCallbackDelegate MycontrolPointWriteEventCallback;

        public static string CodeGeneratorServiceType
        {
            get
            {
                // Version 1 form of the identifier. The constructor also accepts higher versions,
                // so an instance's ServiceType may end in a larger number.
                return "urn:schemas-galdevia-org:service:HeartratePeripheral:1";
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
            // Compares only the part before the last colon, as a prefix of this service's
            // identifier. A version 2 query therefore matches a version 1 instance. Returns false
            // for empty input or input without a colon.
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
            // Forwards to the wrapped service, which performs the load and tracks ServiceLoaded.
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
        /// The dispatcher reads these delegate properties at event time. A handler can be swapped
        /// at any point, and null makes the matching event throw.
        /// </summary>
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

        public controlPointWriteEventCallbackDelegate controlPointWriteEventCallback
        {
            get
            {
                return this.MycontrolPointWriteEventCallback;
            }
            set
            {
                this.MycontrolPointWriteEventCallback = value;
            }
        }

        private void AddServiceCallbackMethod()
        {
            // Registers the dispatcher with the service. It depends on MyService already being
            // set, so the constructor calls it after the assignment.
            this.MyService.SetCallbackMethod(new ICallbackMethod(this.MyXDOPServiceCallbackMethod));
        }

        private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, object> argumentsIn, out Dictionary<string, object> argumentsOut)
        {
            // Assigned up front so each returning path has set the out parameter. It is never
            // filled.
            argumentsOut = new Dictionary<string, object>();
            // Case-sensitive exact match on the event name. A missing handler throws
            // NoCallbackRegisteredException, while an unrecognised name throws a plain Exception.
            if (callbackName.Equals("ConnectEvent"))
            {
                if (this.connectEventCallback != null)
                {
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
            else
            {
                // Every name that failed the earlier tests falls through to this check, which
                // rejects it.
                if (!callbackName.Equals("ControlPointWriteEvent"))
                    throw new Exception("Callback not found!");
                if (this.controlPointWriteEventCallback != null)
                {
                    // Id must be boxed as uint and Value as byte for the unboxing casts to
                    // succeed. A missing key throws KeyNotFoundException.
                    this.controlPointWriteEventCallback((uint)argumentsIn["Id"], (byte)argumentsIn["Value"]);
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

        public HeartratePeripheral(IService service)
        {
            // Checks that the text before the last colon is exactly the HeartratePeripheral
            // prefix, then that the text after it parses to an integer of at least 1. For example,
            // ":3" is accepted, while ":0" or ":a" throws XDOPException.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:HeartratePeripheral"))
                throw new XDOPException("1062");
            int result;
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out result))
                throw new XDOPException("1062");
            if (1 > result)
                throw new XDOPException("1062");
            this.MyService = service;
            // Reached only when all checks pass, so the service is stored and wired up together.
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

        public void setEnabled(bool Enable)
        {
            var input = new Dictionary<string, object>();
            var output = new Dictionary<string, object>();
            // Sends only the Enable flag, with no Id, and ignores the output dictionary.
            input.Add("Enable", Enable);
            this.MyService.InvokeAction("setEnabled", input, ref output);
        }

        public void sendMeasurement(ushort HrValue, byte SensorContact, bool EnergyExpendedValid, ushort EnergyExpended, byte RrCount, byte[] RrIntervals)
        {
            var input = new Dictionary<string, object>();
            var output = new Dictionary<string, object>();
            // Each parameter is boxed as its declared type under its own key. RrCount and
            // RrIntervals are passed through as given and are not compared with each other here.
            input.Add("HrValue", HrValue);
            input.Add("SensorContact", SensorContact);
            input.Add("EnergyExpendedValid", EnergyExpendedValid);
            input.Add("EnergyExpended", EnergyExpended);
            input.Add("RrCount", RrCount);
            input.Add("RrIntervals", RrIntervals);
            this.MyService.InvokeAction("sendMeasurement", input, ref output);
        }

        public void setBodySensorLocation(byte Location)
        {
            var input = new Dictionary<string, object>();
            var output = new Dictionary<string, object>();
            // Location is boxed as a byte. The output dictionary is ignored.
            input.Add("Location", Location);
            this.MyService.InvokeAction("setBodySensorLocation", input, ref output);
        }
    }
}
