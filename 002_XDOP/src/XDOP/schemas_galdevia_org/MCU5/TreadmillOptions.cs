namespace XDOP.schemas_galdevia_org.service
{
    using System.Collections.Generic;
    using XDOP.Level2;

    /// <summary>
    /// The controller's option table (service 5 of the MCU5 treadmill): an option is named by its
    /// level character and number.
    /// </summary>
    public interface ISTreadmillOptions : CodeGenerator.IServiceObjectV4
    {
        void GetVersion(ref string version);

        /// <summary>
        /// min and max come with each value. SetOption sends its value without checking it against
        /// them here.
        /// </summary>
        void GetOption(char level, byte number, ref int value, ref int min, ref int max);

        /// <summary>
        /// key1 is a random byte, key2 the check byte built from it and the option.
        /// </summary>
        void SetOption(char level, byte number, int value, byte key1, byte key2);

        void GetListSize(char level, byte number, ref byte size);

        /// <summary>
        /// Takes the same level and number as GetListSize, plus a byte index, so at most 256
        /// entries can be addressed.
        /// </summary>
        void GetListEntry(char level, byte number, byte index, ref int value);
    }

    public class TreadmillOptions : ServiceObjectBase, ISTreadmillOptions
    {
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:TreadmillOptions:1"; } }

        public TreadmillOptions(IService service) : base(service, CodeGeneratorServiceType) { }

        public void GetVersion(ref string version)
        {
            version = (string)Invoke("GetVersion")["version"];
        }

        public void GetOption(char level, byte number, ref int value, ref int min, ref int max)
        {
            Dictionary<string, object> outArgs = Invoke("GetOption", "level", level, "number", number);
            value = (int)outArgs["value"];
            min = (int)outArgs["min"];
            max = (int)outArgs["max"];
        }

        public void SetOption(char level, byte number, int value, byte key1, byte key2)
        {
            Invoke("SetOption", "level", level, "number", number, "value", value, "key1", key1, "key2", key2);
        }

        public void GetListSize(char level, byte number, ref byte size)
        {
            size = (byte)Invoke("GetListSize", "level", level, "number", number)["size"];
        }

        public void GetListEntry(char level, byte number, byte index, ref int value)
        {
            value = (int)Invoke("GetListEntry", "level", level, "number", number, "index", index)["value"];
        }
    }
}
