/*
 * Wraps an XDOP.Level2.IService whose type identifier is
 * urn:schemas-galdevia-org:service:DeviceInformationPeripheral at major version 1 or higher, and
 * turns typed setter calls into named actions on it. The constructor checks the identifier's name
 * and version before keeping the service. Unlike the Central wrapper, it registers no callback
 * dispatcher, so it exposes no events. Each setter packs one argument into an input dictionary and
 * invokes the action of the same name, ignoring whatever the service puts in the output
 * dictionary.
 */
using System;
using System.Collections.Generic;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Level2;
namespace XDOP.schemas_galdevia_org.service
{
    /// <summary><para>geteneratedbytool</para><para>Service object for service type &quot;urn:schemas-galdevia-org:service:DeviceInformationPeripheral:1&quot;.</para><para>Created for device: DeviceInformation Version : 1.1</para><para>Possible actions:</para><para>-- setManufacturerName(string Value)</para><para>-- setModelNumber(string Value)</para><para>-- setSerialNumber(string Value)</para><para>-- setHardwareRevision(string Value)</para><para>-- setFirmwareRevision(string Value)</para><para>-- setSoftwareRevision(string Value)</para><para>-- setSystemId(Byte[] Data)</para></summary>
    public class DeviceInformationPeripheral : ISDeviceInformationPeripheral, CodeGenerator.IServiceObjectBLE
    {
        /// <summary>
        /// The service used for every call. It is assigned only after the constructor's checks
        /// pass.
        /// </summary>
        private XDOP.Level2.IService MyService;
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:DeviceInformationPeripheral:1"; } }
        public string ServiceType { get { return MyService.ServiceTypeIdentifier; } }
        public string ServiceId { get { return MyService.Id; } }
        /// <summary>
        /// Matches on the part before the last colon, so any version of the given type name
        /// matches. Empty input or input without a colon returns false.
        /// </summary>
        public bool IsServiceOfType(string serviceType)
        {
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
        /// Delegates loading to the wrapped service. The guard throws with a message when no
        /// service is held.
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
        /// Fixed at 1.1 whatever version the service reports.
        /// </summary>
        public int MajorVersion { get { return 1; } }
        public int MinorVersion { get { return 1; } }
        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        private object LockSubscribedToServiceEvents = new object();
        /// <summary>
        /// Holds the latest value per variable name, filled by XDOPServiceCallback.
        /// </summary>
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        public DeviceInformationPeripheral(IService service)
        {
            int MajorVersion = 1;
            // Requires an exact match on the text before the last colon. With no colon, Substring
            // throws ArgumentOutOfRangeException.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:DeviceInformationPeripheral"))
            {
                throw new XDOPException("1062");
            }
            int ServiceVersion;
            // The suffix must parse as an Int32 and be at least 1. For example, :4 is accepted,
            // while :0 and :1.0 are rejected with XDOPException.
            if (!Int32.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out ServiceVersion))
            {
                throw new XDOPException("1062");
            }
            if (MajorVersion > ServiceVersion)
            {
                throw new XDOPException("1062");
            }
            MyService = service;
        }
        /// <summary>
        /// Ignores reports for other services and replaces any stored value under the same name. It
        /// removes first so that Add cannot hit a duplicate key.
        /// </summary>
        private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, object value)
        {
            if (!service.Equals(MyService))
                return;
            if (MyVariableValues.ContainsKey(varName))
            {
                MyVariableValues.Remove(varName);
            }
            MyVariableValues.Add(varName, value);
        }
        /// <summary>
        /// Sends Value under the key Value. argumentsOut is created but never inspected, so nothing
        /// the service returns reaches the caller.
        /// </summary>
        public void setManufacturerName(System.String Value)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Value", Value);
            MyService.InvokeAction("setManufacturerName", argumentsIn, ref argumentsOut);
        }
        public void setModelNumber(System.String Value)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Value", Value);
            MyService.InvokeAction("setModelNumber", argumentsIn, ref argumentsOut);
        }
        public void setSerialNumber(System.String Value)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Value", Value);
            MyService.InvokeAction("setSerialNumber", argumentsIn, ref argumentsOut);
        }
        public void setHardwareRevision(System.String Value)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Value", Value);
            MyService.InvokeAction("setHardwareRevision", argumentsIn, ref argumentsOut);
        }
        public void setFirmwareRevision(System.String Value)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Value", Value);
            MyService.InvokeAction("setFirmwareRevision", argumentsIn, ref argumentsOut);
        }
        public void setSoftwareRevision(System.String Value)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Value", Value);
            MyService.InvokeAction("setSoftwareRevision", argumentsIn, ref argumentsOut);
        }
        /// <summary>
        /// Unlike the string setters, the array is sent under the key Data rather than Value. The
        /// array reference itself goes into the dictionary without a copy.
        /// </summary>
        public void setSystemId(System.Byte[] Data)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Data", Data);
            MyService.InvokeAction("setSystemId", argumentsIn, ref argumentsOut);
        }
    }
}
