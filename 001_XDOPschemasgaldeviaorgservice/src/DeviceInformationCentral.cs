/*
 * Wraps an XDOP.Level2.IService whose type identifier is
 * urn:schemas-galdevia-org:service:DeviceInformationCentral at major version 1 or higher, and
 * turns typed calls into named actions on it. The constructor validates the identifier, keeps the
 * service, and then registers a dispatcher. That dispatcher routes incoming ConnectEvent and
 * DisconnectEvent callbacks to delegates the caller assigns through two properties. Each read
 * method packs the Id into an input dictionary and invokes the action of the same name. It then
 * copies the Data entry of the output dictionary into the caller's ref variable, and throws if
 * that entry is absent. Assign the delegates before events arrive, because an event with no
 * delegate set throws.
 */
using System;
using System.Collections.Generic;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Level2;
namespace XDOP.schemas_galdevia_org.service
{
    /// <summary><para>geteneratedbytool</para><para>Service object for service type &quot;urn:schemas-galdevia-org:service:DeviceInformationCentral:1&quot;.</para><para>Created for device: DeviceInformation Version : 1.1</para><para>Possible actions:</para><para>-- readManufacturerName(uint Id, out string Data)</para><para>-- readModelNumber(uint Id, out string Data)</para><para>-- readSerialNumber(uint Id, out string Data)</para><para>-- readHardwareRevision(uint Id, out string Data)</para><para>-- readFirmwareRevision(uint Id, out string Data)</para><para>-- readSoftwareRevision(uint Id, out string Data)</para><para>-- readSystemId(uint Id, out byte[] Data)</para><para>-- readPnpId(uint Id, out byte[] Data)</para></summary>
    public class DeviceInformationCentral : ISDeviceInformationCentral, CodeGenerator.IServiceObjectBLE
    {
        /// <summary>
        /// The service that every member delegates to. The constructor assigns it only after the
        /// identifier passes validation.
        /// </summary>
        private XDOP.Level2.IService MyService;
        /// <summary>
        /// Handlers invoked by MyXDOPServiceCallbackMethod. Both start as null until they are set
        /// through the public properties.
        /// </summary>
        private connectEventCallbackDelegate MyconnectEventCallback;
        private disconnectEventCallbackDelegate MydisconnectEventCallback;
        /// <summary>
        /// A static constant that names version 1. ServiceType instead reports the wrapped
        /// service's own identifier, which may carry a higher version such as :2.
        /// </summary>
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:DeviceInformationCentral:1"; } }
        public string ServiceType { get { return MyService.ServiceTypeIdentifier; } }
        public string ServiceId { get { return MyService.Id; } }
        /// <summary>
        /// Compares only the part before the last colon, so the version is ignored. For example,
        /// passing ...:DeviceInformationCentral:5 gives the prefix ...:DeviceInformationCentral,
        /// and this returns true for a service at version 1.
        /// </summary>
        public bool IsServiceOfType(string serviceType)
        {
            // An empty string returns false. A null argument throws NullReferenceException from
            // the Length access.
            if (serviceType.Length < 1)
                return false;
            int PosOfColon;
            PosOfColon = serviceType.LastIndexOf(":");
            if (PosOfColon < 0)
                return false;
            string StringWithoutVersion = serviceType.Substring(0, PosOfColon);
            return MyService.ServiceTypeIdentifier.StartsWith(StringWithoutVersion);
        }
        /// <summary>
        /// Loading is delegated to the wrapped service. The null guard throws with a descriptive
        /// message instead of a bare dereference failure.
        /// </summary>
        public void LoadService()
        {
            if (MyService == null)
                throw new System.NullReferenceException("You must first connect to a device!");
            MyService.LoadService();
        }
        public bool ServiceLoaded
        {
            get
            {
                if (MyService == null)
                    throw new System.NullReferenceException("You must first connect to a device!");
                return MyService.ServiceLoaded;
            }
        }
        /// <summary>
        /// Fixed at 1.1 regardless of the version the connected service reports.
        /// </summary>
        public int MajorVersion { get { return 1; } }
        public int MinorVersion { get { return 1; } }
        /// <summary>
        /// Assigning null here makes the next ConnectEvent throw NoCallbackRegisteredException
        /// instead of being ignored.
        /// </summary>
        public connectEventCallbackDelegate connectEventCallback
        {
            get { return MyconnectEventCallback; }
            set { MyconnectEventCallback = value; }
        }
        public disconnectEventCallbackDelegate disconnectEventCallback
        {
            get { return MydisconnectEventCallback; }
            set { MydisconnectEventCallback = value; }
        }
        private void AddServiceCallbackMethod()
        {
            // Registers the dispatcher below with the service. It needs MyService already set,
            // which is why the constructor calls it last.
            MyService.SetCallbackMethod(new ICallbackMethod(MyXDOPServiceCallbackMethod));
        }
        /// <summary>
        /// Routes a service callback by its name. Arguments arrive as a name-to-object dictionary.
        /// </summary>
        private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, object> argumentsIn, out Dictionary<string, object> argumentsOut)
        {
            // Always returned empty, so none of these callbacks reports values back to the
            // service.
            argumentsOut = new Dictionary<string, object>();
            if (callbackName.Equals("ConnectEvent"))
            {
                if (connectEventCallback != null)
                {
                    // The unboxing casts require the exact boxed types: Err must be a byte,
                    // Address a string and Id a UInt32. A boxed int for Id throws
                    // InvalidCastException, and a missing key throws KeyNotFoundException.
                    connectEventCallback((System.Byte)argumentsIn["Err"], (System.String)argumentsIn["Address"], (System.UInt32)argumentsIn["Id"]);
                }
                else
                {
                    throw new NoCallbackRegisteredException("Callback not found!");
                }
                return;
            }
            if (callbackName.Equals("DisconnectEvent"))
            {
                if (disconnectEventCallback != null)
                {
                    disconnectEventCallback((System.UInt32)argumentsIn["Id"], (System.UInt32)argumentsIn["Reason"]);
                }
                else
                {
                    throw new NoCallbackRegisteredException("Callback not found!");
                }
                return;
            }
            // Any name other than the two events, compared case-sensitively, ends here with a
            // plain Exception.
            throw new System.Exception("Callback not found!");
        }
        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        private object LockSubscribedToServiceEvents = new object();
        /// <summary>
        /// Holds the latest value per variable name, written by XDOPServiceCallback.
        /// </summary>
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        public DeviceInformationCentral(IService service)
        {
            int MajorVersion = 1;
            // The text before the last colon must equal the type name exactly. An identifier with
            // no colon makes Substring throw ArgumentOutOfRangeException before this test runs.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:DeviceInformationCentral"))
            {
                throw new XDOPException("1062");
            }
            int ServiceVersion;
            // The text after the last colon must parse as an Int32. For example, :3 gives 3, while
            // :1.1 or an empty suffix fails and throws.
            if (!Int32.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out ServiceVersion))
            {
                throw new XDOPException("1062");
            }
            // Versions below 1, such as :0 or :-2, are rejected; any higher version is accepted.
            if (MajorVersion > ServiceVersion)
            {
                throw new XDOPException("1062");
            }
            MyService = service;
            // Runs only after MyService is assigned, because registration calls a method on it.
            AddServiceCallbackMethod();
        }
        /// <summary>
        /// Stores a variable value reported for this service and ignores reports about other
        /// services.
        /// </summary>
        private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, object value)
        {
            if (!service.Equals(MyService))
                return;
            // Removing first lets Add succeed when the name is already present, so the newest
            // value replaces the old one.
            if (MyVariableValues.ContainsKey(varName))
            {
                MyVariableValues.Remove(varName);
            }
            MyVariableValues.Add(varName, value);
        }
        /// <summary>
        /// Sends Id under the key Id and expects the service to fill argumentsOut with Data. Data
        /// is passed by ref and is overwritten only when the key is present, so on any exception
        /// the caller's variable keeps its previous value.
        /// </summary>
        public void readManufacturerName(UInt32 Id, ref System.String Data)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Id", Id);
            MyService.InvokeAction("readManufacturerName", argumentsIn, ref argumentsOut);
            // A missing Data entry throws an Exception that names the action. A present entry that
            // is not a string throws InvalidCastException, while a null entry is assigned as null.
            if (!argumentsOut.ContainsKey("Data"))
                throw new Exception("An out argument couldn't be mapped, action was: readManufacturerName, Argument: Data");
            else Data = (System.String)argumentsOut["Data"];
        }
        public void readModelNumber(UInt32 Id, ref System.String Data)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Id", Id);
            MyService.InvokeAction("readModelNumber", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Data"))
                throw new Exception("An out argument couldn't be mapped, action was: readModelNumber, Argument: Data");
            else Data = (System.String)argumentsOut["Data"];
        }
        public void readSerialNumber(UInt32 Id, ref System.String Data)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Id", Id);
            MyService.InvokeAction("readSerialNumber", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Data"))
                throw new Exception("An out argument couldn't be mapped, action was: readSerialNumber, Argument: Data");
            else Data = (System.String)argumentsOut["Data"];
        }
        public void readHardwareRevision(UInt32 Id, ref System.String Data)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Id", Id);
            MyService.InvokeAction("readHardwareRevision", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Data"))
                throw new Exception("An out argument couldn't be mapped, action was: readHardwareRevision, Argument: Data");
            else Data = (System.String)argumentsOut["Data"];
        }
        public void readFirmwareRevision(UInt32 Id, ref System.String Data)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Id", Id);
            MyService.InvokeAction("readFirmwareRevision", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Data"))
                throw new Exception("An out argument couldn't be mapped, action was: readFirmwareRevision, Argument: Data");
            else Data = (System.String)argumentsOut["Data"];
        }
        public void readSoftwareRevision(UInt32 Id, ref System.String Data)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Id", Id);
            MyService.InvokeAction("readSoftwareRevision", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Data"))
                throw new Exception("An out argument couldn't be mapped, action was: readSoftwareRevision, Argument: Data");
            else Data = (System.String)argumentsOut["Data"];
        }
        /// <summary>
        /// Follows the same exchange as the string reads, but Data is cast to a byte array. The
        /// cast hands the caller the reference the service returned and makes no copy of its own.
        /// </summary>
        public void readSystemId(UInt32 Id, ref System.Byte[] Data)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Id", Id);
            MyService.InvokeAction("readSystemId", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Data"))
                throw new Exception("An out argument couldn't be mapped, action was: readSystemId, Argument: Data");
            else Data = (System.Byte[])argumentsOut["Data"];
        }
        public void readPnpId(UInt32 Id, ref System.Byte[] Data)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Id", Id);
            MyService.InvokeAction("readPnpId", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Data"))
                throw new Exception("An out argument couldn't be mapped, action was: readPnpId, Argument: Data");
            else Data = (System.Byte[])argumentsOut["Data"];
        }
    }
}
