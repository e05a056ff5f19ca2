namespace XDOP.schemas_galdevia_org.service
{
    using System.Collections.Generic;
    using XDOP.Level2;

    public delegate void OnChangeMCU5FlashUpdateUpdatePageCountdown(ushort newValue);

    /// <summary>
    /// Flash update of the controller's firmware (service 9 of the MCU5 treadmill): pages of 128
    /// bytes are written and read back through a buffer, each call keyed by a random byte and the
    /// key built from it.
    /// </summary>
    public interface ISMCU5FlashUpdate : CodeGenerator.IServiceObjectV4
    {
        /// <summary>
        /// The pages still to be programmed once the update is started.
        /// </summary>
        event OnChangeMCU5FlashUpdateUpdatePageCountdown UpdatePageCountdownChanged;

        void GetFirmwareVersion(ref string version);

        void GetDefaultType(ref byte type, ref byte subType);

        void ShowUpdateScreen();

        /// <summary>
        /// Writes the packet (a page and its check byte) to the buffer page; error is 0 when done.
        /// </summary>
        void WriteBuffer(ushort page128Idx, byte[] packet, byte key1, byte key2, ref byte error);

        void ReadBuffer(ushort page128Idx, byte key1, byte key2, ref byte[] packet);

        /// <summary>
        /// Programs the buffer into the flash.
        /// </summary>
        void StartUpdate(byte key1, byte key2);

        void SoftReset();
    }

    public class MCU5FlashUpdate : ServiceObjectBase, ISMCU5FlashUpdate
    {
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:MCU5FlashUpdate:1"; } }

        public MCU5FlashUpdate(IService service) : base(service, CodeGeneratorServiceType) { }

        public event OnChangeMCU5FlashUpdateUpdatePageCountdown UpdatePageCountdownChanged { add { AddHandler("UpdatePageCountdown", value); } remove { RemoveHandler("UpdatePageCountdown", value); } }

        public void GetFirmwareVersion(ref string version)
        {
            version = (string)Invoke("GetFirmwareVersion")["version"];
        }

        public void GetDefaultType(ref byte type, ref byte subType)
        {
            Dictionary<string, object> outArgs = Invoke("GetDefaultType");
            type = (byte)outArgs["type"];
            subType = (byte)outArgs["subType"];
        }

        public void ShowUpdateScreen()
        {
            Invoke("ShowUpdateScreen");
        }

        public void WriteBuffer(ushort page128Idx, byte[] packet, byte key1, byte key2, ref byte error)
        {
            error = (byte)Invoke("WriteBuffer", "page128Idx", page128Idx, "packet", packet, "key1", key1, "key2", key2)["error"];
        }

        public void ReadBuffer(ushort page128Idx, byte key1, byte key2, ref byte[] packet)
        {
            packet = (byte[])Invoke("ReadBuffer", "page128Idx", page128Idx, "key1", key1, "key2", key2)["packet"];
        }

        public void StartUpdate(byte key1, byte key2)
        {
            Invoke("StartUpdate", "key1", key1, "key2", key2);
        }

        public void SoftReset()
        {
            Invoke("SoftReset");
        }
    }
}
