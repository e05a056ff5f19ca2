using System.Text;

namespace XDOP.Level1
{
    /// <summary>
    /// A value as it travels in a frame: the raw bytes between its markers.
    /// </summary>
    public class XDOPValue
    {
        private byte[] MyRawValue;

        public XDOPValue(byte[] rawValue)
        {
            MyRawValue = rawValue ?? new byte[0];
        }

        public byte[] RawValue
        {
            get { return MyRawValue; }
        }

        /// <summary>
        /// The raw bytes read as UTF-8 text.
        /// </summary>
        public string GetValueAsString
        {
            get { return Encoding.UTF8.GetString(MyRawValue); }
        }

        public byte[] GetValueAsBinaryData()
        {
            return MyRawValue;
        }
    }
}
