/*
 * Wraps an XDOP.Level2.IService whose type identifier is
 * urn:schemas-galdevia-org:service:FirmwareUpdate at major version 1 or higher, and exposes
 * firmware update actions as typed methods. The constructor validates the identifier before
 * keeping the service and registers no callbacks. Each method builds an input dictionary from its
 * parameters and invokes the action of the same name. For actions with results, it copies named
 * entries of the output dictionary into the caller's ref variables and throws when one is missing.
 * No order between begin, chunk, commit, abort and reboot is enforced here; each call goes
 * straight to the service.
 */
using System;
using System.Collections.Generic;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Level2;
namespace XDOP.schemas_galdevia_org.service
{
    /// <summary><para>geteneratedbytool</para><para>Service object for service type &quot;urn:schemas-galdevia-org:service:FirmwareUpdate:1&quot;.</para><para>Created for device: FirmwareUpdateNRF Version : 1.1</para><para>Possible actions:</para><para>-- fwBegin(uint TotalSize, out uint Status)</para><para>-- fwChunk(uint Offset, byte[] Data, out uint Progress)</para><para>-- fwCommit(bool StageTest, out uint Status)</para><para>-- fwAbort()</para><para>-- fwGetVersions(out uint Major, out uint Minor, out uint Patch)</para><para>-- fwReboot()</para></summary>
    public class FirmwareUpdateNRF : ISFirmwareUpdateNRF, CodeGenerator.IServiceObjectBLE
    {
        /// <summary>
        /// The service used for every action, set once by the constructor after validation.
        /// </summary>
        private XDOP.Level2.IService MyService;
        /// <summary>
        /// The accepted type name is FirmwareUpdate, not the class name. A service identified as
        /// ...:FirmwareUpdateNRF:1 therefore fails construction.
        /// </summary>
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:FirmwareUpdate:1"; } }
        public string ServiceType { get { return MyService.ServiceTypeIdentifier; } }
        public string ServiceId { get { return MyService.Id; } }
        /// <summary>
        /// Ignores the version after the last colon and tests whether the wrapped identifier starts
        /// with the rest. Empty input or input without a colon returns false.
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
        /// Fixed at 1.1, independent of the service's reported version.
        /// </summary>
        public int MajorVersion { get { return 1; } }
        public int MinorVersion { get { return 1; } }
        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        private object LockSubscribedToServiceEvents = new object();
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        /// <summary>
        /// Rejects the service with XDOPException unless two conditions hold. The text before the
        /// last colon must equal the FirmwareUpdate type, and the suffix must parse as an Int32 of
        /// at least 1. For example, :1 and :7 pass, while :0 and :beta fail.
        /// </summary>
        public FirmwareUpdateNRF(IService service)
        {
            int MajorVersion = 1;
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:FirmwareUpdate"))
            {
                throw new XDOPException("1062");
            }
            int ServiceVersion;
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
        /// Keeps the latest value per variable name for this service only. The remove-then-add
        /// order avoids a duplicate-key exception.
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
        /// Sends TotalSize under its own name. Status must come back as a boxed UInt32; otherwise
        /// an Exception or InvalidCastException is thrown and the caller's Status stays unchanged.
        /// </summary>
        public void fwBegin(UInt32 TotalSize, ref System.UInt32 Status)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("TotalSize", TotalSize);
            MyService.InvokeAction("fwBegin", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Status"))
                throw new Exception("An out argument couldn't be mapped, action was: fwBegin, Argument: Status");
            else Status = (System.UInt32)argumentsOut["Status"];
        }
        /// <summary>
        /// Sends Offset and the Data array together in one action. Progress is read back under the
        /// same rules as Status in fwBegin.
        /// </summary>
        public void fwChunk(UInt32 Offset, System.Byte[] Data, ref System.UInt32 Progress)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("Offset", Offset);
            argumentsIn.Add("Data", Data);
            MyService.InvokeAction("fwChunk", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Progress"))
                throw new Exception("An out argument couldn't be mapped, action was: fwChunk, Argument: Progress");
            else Progress = (System.UInt32)argumentsOut["Progress"];
        }
        /// <summary>
        /// Passes StageTest as a boxed bool. Status is returned as in fwBegin.
        /// </summary>
        public void fwCommit(bool StageTest, ref System.UInt32 Status)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            argumentsIn.Add("StageTest", StageTest);
            MyService.InvokeAction("fwCommit", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Status"))
                throw new Exception("An out argument couldn't be mapped, action was: fwCommit, Argument: Status");
            else Status = (System.UInt32)argumentsOut["Status"];
        }
        /// <summary>
        /// Sends an empty argument dictionary and reads nothing back.
        /// </summary>
        public void fwAbort()
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            MyService.InvokeAction("fwAbort", argumentsIn, ref argumentsOut);
        }
        /// <summary>
        /// Reads the three results in the order Major, Minor, Patch and assigns each as soon as it
        /// is found. If Minor is missing, the caller already has the new Major, while Minor and
        /// Patch keep their old values.
        /// </summary>
        public void fwGetVersions(ref System.UInt32 Major, ref System.UInt32 Minor, ref System.UInt32 Patch)
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            MyService.InvokeAction("fwGetVersions", argumentsIn, ref argumentsOut);
            if (!argumentsOut.ContainsKey("Major"))
                throw new Exception("An out argument couldn't be mapped, action was: fwGetVersions, Argument: Major");
            else Major = (System.UInt32)argumentsOut["Major"];
            if (!argumentsOut.ContainsKey("Minor"))
                throw new Exception("An out argument couldn't be mapped, action was: fwGetVersions, Argument: Minor");
            else Minor = (System.UInt32)argumentsOut["Minor"];
            if (!argumentsOut.ContainsKey("Patch"))
                throw new Exception("An out argument couldn't be mapped, action was: fwGetVersions, Argument: Patch");
            else Patch = (System.UInt32)argumentsOut["Patch"];
        }
        /// <summary>
        /// Like fwAbort, sends no arguments and ignores any output.
        /// </summary>
        public void fwReboot()
        {
            var argumentsIn = new Dictionary<string, object>();
            var argumentsOut = new Dictionary<string, object>();
            MyService.InvokeAction("fwReboot", argumentsIn, ref argumentsOut);
        }
    }
}
