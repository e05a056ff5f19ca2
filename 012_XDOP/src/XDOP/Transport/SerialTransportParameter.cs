using System.IO.Ports;
using XDOP.Core.Exception;

namespace XDOP.Transport
{
    /// <summary>
    /// Provides the parameter object for setting up serial transport objects
    /// </summary>
    public class SerialTransportParameter
    {
        /// <summary>
        /// Each member's value is the buffer size in bytes; unknown is zero.
        /// </summary>
        public enum EnumBufferSize
        {
            unknown=0,
            s4096=4096,
            s8192=8192,
            s16384=16384,
        }

        private string MyPort;
        private uint MyBaudrate;
        private ushort myDataBits;
        private bool myRtsEnabled = true;
        private bool myDtrEnabled = true;

        /// <summary>
        /// Only the constructor taking a buffer size changes this, so every other constructor
        /// leaves it at 4096.
        /// </summary>
        private EnumBufferSize MyBufferSize = EnumBufferSize.s4096;

        public EnumBufferSize BufferSize
        {
            get { return MyBufferSize; }
            set { MyBufferSize = value; }
        }

        public ushort DataBits
        {
            get { return myDataBits; }
            set { myDataBits = value; }
        }

        /// <summary>
        /// Gets or sets whether Ready to Send is used
        /// </summary>
        public bool RtsEnabled
        {
            get { return myRtsEnabled; }
            set { myRtsEnabled = value; }
        }

        /// <summary>
        /// Gets or sets whether Data Terminal Ready is used
        /// </summary>
        public bool DtrEnabled
        {
            get { return myDtrEnabled; }
            set { myDtrEnabled = value; }
        }
        /// <summary>
        /// Gets or sets the port
        /// </summary>
        public string Port
        {
            get { return MyPort; }
            set
            {
                MyPort = value;
            }
        }

        /// <summary>
        /// Gets or sets the baudrate
        /// </summary>
        public uint Baudrate
        {
            get { return MyBaudrate; }
            set
            {
                MyBaudrate = value;
            }
        }

        /// <summary>
        /// Port starts as an empty string rather than null, so GetHashCode and ToString work before
        /// a port is set.
        /// </summary>
        public SerialTransportParameter(uint baudrate)
        {
            MyPort = "";
            MyBaudrate = baudrate;
            myDataBits = 8;
        }

        /// <summary>
        /// Creates a parameter set
        /// </summary>
        /// <param name="port">port</param>
        /// <param name="baudrate">baudrate</param>
        /// <param name="buffersize">buffersize</param>
        public SerialTransportParameter(string port, uint baudrate, EnumBufferSize buffersize)
        {
            MyPort = port;
            BufferSize = buffersize;
            MyBaudrate = baudrate;
            myDataBits = 8;
        }

        /// <summary>
        /// Creates a parameter set
        /// </summary>
        /// <param name="port">port</param>
        /// <param name="baudrate">baudrate</param>
        public SerialTransportParameter(string port, uint baudrate)
        {
            MyPort = port;
            MyBaudrate = baudrate;
            myDataBits = 8;
        }

        /// <summary>
        /// Creates a parameter set
        /// </summary>
        /// <param name="port">port</param>
        /// <param name="baudrate">baudrate</param>
        /// <param name="rtsEnabled">use Ready to Send</param>
        /// <param name="dtrEnabled">use Data Terminal Ready</param>
        public SerialTransportParameter(string port, uint baudrate, bool rtsEnabled, bool dtrEnabled)
        {
            MyPort = port;
            myRtsEnabled = rtsEnabled;
            myDtrEnabled = dtrEnabled;
            MyBaudrate = baudrate;
            myDataBits = 8;
        }

        /// <summary>
        /// Creates a parameter set
        /// </summary>
        /// <param name="port">port</param>
        /// <param name="baudrate">baudrate</param>
        /// <param name="dataBits">length data bits per byte (5 - 8)</param>
        public SerialTransportParameter(string port, uint baudrate, ushort dataBits)
        {
            MyPort = port;
            MyBaudrate = baudrate;
            myDataBits = dataBits;
        }

        /// <summary>
        /// Compares this instance of SerialTransportParameter to another instance
        /// </summary>
        /// <param name="obj">the object to compare with</param>
        /// <returns>true if port, baudrate and data bits are equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            // Equality needs the exact same runtime type, so an instance of a derived type never
            // equals a base instance.
            if (obj == null)
                return false;
            if (!obj.GetType().Equals(this.GetType()))
                return false;

            SerialTransportParameter Object = (SerialTransportParameter)obj;
            // Buffer size is left out, so two sets that differ only in buffer size count as equal.
            if (MyPort == Object.MyPort && this.Baudrate== Object.Baudrate  && this.DataBits == Object.DataBits)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Gets the hashcode of the port
        /// </summary>
        /// <returns>hashcode of the port</returns>
        public override int GetHashCode()
        {
            // Hashing the port alone stays consistent with Equals, because equal objects always
            // have the same port; a null port throws here.
            return MyPort.GetHashCode();
        }

        /// <summary>
        /// Gets the string of this parameter set
        /// </summary>
        /// <returns>Port, baudrate and data bits of this connection option</returns>
        public override string ToString()
        {
            return "Port: " + MyPort + ", baudrate: "+Baudrate.ToString() + ", databits: "+DataBits.ToString();
        }
    }
}
