namespace XDOP.schemas_galdevia_org.service
{
    using System.Collections.Generic;
    using XDOP.Level2;

    /// <summary>
    /// Firmware, serial number, fail safe, lock and error state of the controller (service 0 of
    /// the MCU5 treadmill).
    /// </summary>
    public interface ISTreadmillGeneralConfig : CodeGenerator.IServiceObjectV4
    {
        /// <summary>
        /// The three flags are always sent together; none can be changed on its own through this
        /// call.
        /// </summary>
        void SetProtocolParams(bool processChecksum, bool appendCRLF, bool outputDescNames);

        void GetFirmwareVersion(ref string version);

        /// <summary>
        /// Gives the previous timeout; the device stops the belt when it hears nothing for the
        /// timeout.
        /// </summary>
        void SetFailSafeTimeout(byte newTimeout, ref byte oldTimeout);

        void GetSerialNumber(ref char code1, ref char code2, ref char code3, ref uint num8);

        /// <summary>
        /// key1 is a random byte, key2 the check byte built from it and the serial number.
        /// </summary>
        void SetSerialNumber(char code1, char code2, char code3, uint num8, byte key1, byte key2);

        void GetLockMask(ref byte[] mask);

        void GetErrors(ref byte controlError, ref byte driveError, ref byte elevatorError);
    }

    public class TreadmillGeneralConfig : ServiceObjectBase, ISTreadmillGeneralConfig
    {
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:TreadmillGeneralConfig:1"; } }

        public TreadmillGeneralConfig(IService service) : base(service, CodeGeneratorServiceType) { }

        public void SetProtocolParams(bool processChecksum, bool appendCRLF, bool outputDescNames)
        {
            Invoke("SetProtocolParams", "processChecksum", processChecksum, "appendCRLF", appendCRLF, "outputDescNames", outputDescNames);
        }

        public void GetFirmwareVersion(ref string version)
        {
            version = (string)Invoke("GetFirmwareVersion")["version"];
        }

        public void SetFailSafeTimeout(byte newTimeout, ref byte oldTimeout)
        {
            // Passing the returned oldTimeout back as newTimeout restores the previous setting.
            oldTimeout = (byte)Invoke("SetFailSafeTimeout", "newTimeout", newTimeout)["oldTimeout"];
        }

        public void GetSerialNumber(ref char code1, ref char code2, ref char code3, ref uint num8)
        {
            // Each cast needs the exact boxed type, char or uint. Outputs are assigned in order,
            // so a failing cast leaves the earlier ones changed.
            Dictionary<string, object> outArgs = Invoke("GetSerialNumber");
            code1 = (char)outArgs["code1"];
            code2 = (char)outArgs["code2"];
            code3 = (char)outArgs["code3"];
            num8 = (uint)outArgs["num8"];
        }

        public void SetSerialNumber(char code1, char code2, char code3, uint num8, byte key1, byte key2)
        {
            Invoke("SetSerialNumber", "code1", code1, "code2", code2, "code3", code3, "num8", num8, "key1", key1, "key2", key2);
        }

        public void GetLockMask(ref byte[] mask)
        {
            // mask is replaced by the device's array; a null value gives null rather than an
            // exception.
            mask = (byte[])Invoke("GetLockMask")["mask"];
        }

        public void GetErrors(ref byte controlError, ref byte driveError, ref byte elevatorError)
        {
            // Unboxing null or a non-byte value throws, and any error bytes assigned before it
            // stay written.
            Dictionary<string, object> outArgs = Invoke("GetErrors");
            controlError = (byte)outArgs["controlError"];
            driveError = (byte)outArgs["driveError"];
            elevatorError = (byte)outArgs["elevatorError"];
        }
    }
}
