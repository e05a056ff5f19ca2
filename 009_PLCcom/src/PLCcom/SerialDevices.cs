using System;

namespace PLCcom
{
    /// <summary>
    /// S7 controller over an MPI PC adapter on a serial port. Only its construction is written,
    /// as far as PLCComDataServer_MPI uses it: no job of the program talks MPI, and the adapter's
    /// line procedure is not written, so a connect ends with BAD_CANNOT_CONNECT_TO_PLC.
    /// </summary>
    public class MPI_Device : PLCcomDevice
    {
        private string serialPortName;
        private int localAddress;
        private int plcAddress;
        private eBaudrate baudrate;
        private eSpeed speed;

        public MPI_Device(string SerialPort, int BUS_ADDRESS_LOCAL, int BUS_ADDRESS_PLC, eBaudrate Baudrate, eSpeed Speed, ePLCType PLCType)
            : base(eTypeOfCommunication.MPI, PLCType)
        {
            serialPortName = SerialPort;
            localAddress = BUS_ADDRESS_LOCAL;
            plcAddress = BUS_ADDRESS_PLC;
            baudrate = Baudrate;
            speed = Speed;
            frameBuilder.SetBusAddress((byte)BUS_ADDRESS_PLC);
            frameBuilder.SetStationAddress((byte)BUS_ADDRESS_LOCAL);
        }

        public override string GetDeviceParameterString()
        {
            return "Port: " + serialPortName + " MPI local: " + localAddress + " MPI PLC: " + plcAddress + " Baudrate: " + baudrate + " Speed: " + speed + " PLCType: " + plcType;
        }

        internal override void OpenTransport()
        {
            throw new NotSupportedException("MPI adapter procedure not available");
        }

        internal override byte[] Exchange(byte[] frame, int length)
        {
            throw new NotSupportedException("MPI adapter procedure not available");
        }

        internal override void CloseTransport()
        {
        }
    }

    /// <summary>
    /// S7-200 controller over PPI on a serial port. Only its construction is written, as far as
    /// PLCComDataServer_PPI uses it: no job of the program talks PPI, and the PPI line procedure
    /// is not written, so a connect ends with BAD_CANNOT_CONNECT_TO_PLC.
    /// </summary>
    public class PPI_Device : PLCcomDevice
    {
        private string serialPortName;
        private int localAddress;
        private int plcAddress;
        private eBaudrate baudrate;

        public PPI_Device(string SerialPort, int BUS_ADDRESS_LOCAL, int BUS_ADDRESS_PLC, eBaudrate Baudrate, ePLCType PLCType)
            : base(eTypeOfCommunication.PPI, PLCType)
        {
            serialPortName = SerialPort;
            localAddress = BUS_ADDRESS_LOCAL;
            plcAddress = BUS_ADDRESS_PLC;
            baudrate = Baudrate;
            frameBuilder.SetSourceAddress(BUS_ADDRESS_LOCAL);
            frameBuilder.SetDestinationAddress(BUS_ADDRESS_PLC);
        }

        public override string GetDeviceParameterString()
        {
            return "Port: " + serialPortName + " PPI local: " + localAddress + " PPI PLC: " + plcAddress + " Baudrate: " + baudrate + " PLCType: " + plcType;
        }

        internal override void OpenTransport()
        {
            throw new NotSupportedException("PPI line procedure not available");
        }

        internal override byte[] Exchange(byte[] frame, int length)
        {
            throw new NotSupportedException("PPI line procedure not available");
        }

        internal override void CloseTransport()
        {
        }
    }
}
