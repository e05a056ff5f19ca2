using System;
using System.IO;
using System.IO.Ports;

namespace PLCcom
{
    /// <summary>
    /// S7 controller over an MPI PC adapter on a serial port. The adapter telegrams are sent in
    /// the STX / DLE / ETX procedure with a block check; each answer is acknowledged with the
    /// frame builder's acknowledgement telegram. The adapter's own bus set-up is not written.
    /// </summary>
    public class MPI_Device : PLCcomDevice
    {
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        private const byte DLE = 0x10;

        private string serialPortName;
        private int localAddress;
        private int plcAddress;
        private eBaudrate baudrate;
        private eSpeed speed;
        private SerialPort port;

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
            port = OpenSerialPort(serialPortName, baudrate, timeoutMilliseconds);
        }

        internal override byte[] Exchange(byte[] frame, int length)
        {
            Send(frame, length);
            byte[] telegram = Receive();
            frameBuilder.BuildSetupRequest();
            Send(frameBuilder.GetBuffer(), frameBuilder.GetFrameLength());
            return telegram;
        }

        internal override void CloseTransport()
        {
            if (port != null)
                port.Close();
            port = null;
        }

        private void Send(byte[] frame, int length)
        {
            port.Write(new byte[] { STX }, 0, 1);
            Expect(DLE);
            MemoryStream block = new MemoryStream();
            for (int i = 0; i < length; i++)
            {
                block.WriteByte(frame[i]);
                if (frame[i] == DLE)
                    block.WriteByte(DLE);
            }
            block.WriteByte(DLE);
            block.WriteByte(ETX);
            byte[] bytes = block.ToArray();
            byte bcc = 0;
            foreach (byte b in bytes)
                bcc ^= b;
            port.Write(bytes, 0, bytes.Length);
            port.Write(new byte[] { bcc }, 0, 1);
            Expect(DLE);
        }

        private byte[] Receive()
        {
            Expect(STX);
            port.Write(new byte[] { DLE }, 0, 1);
            byte[] telegram = new byte[ByteReader.fa];
            int count = 0;
            while (true)
            {
                int b = port.ReadByte();
                if (b == DLE)
                {
                    b = port.ReadByte();
                    if (b == ETX)
                        break;
                }
                telegram[count++] = (byte)b;
            }
            port.ReadByte();
            port.Write(new byte[] { DLE }, 0, 1);
            return telegram;
        }

        private void Expect(byte value)
        {
            int b = port.ReadByte();
            if (b != value)
                throw new IOException("unexpected byte " + b + " from the MPI adapter");
        }
    }

    /// <summary>
    /// S7-200 controller over PPI on a serial port: each request goes out in a variable-length
    /// frame (SD2), is acknowledged with E5 and its answer is polled for.
    /// </summary>
    public class PPI_Device : PLCcomDevice
    {
        private string serialPortName;
        private int localAddress;
        private int plcAddress;
        private eBaudrate baudrate;
        private SerialPort port;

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
            port = OpenSerialPort(serialPortName, baudrate, timeoutMilliseconds);
        }

        /// <summary>
        /// The answer keeps its SD2 start (68 LE LE 68), so the S7 header sits at 7 as the parser
        /// expects.
        /// </summary>
        internal override byte[] Exchange(byte[] frame, int length)
        {
            byte[] request = new byte[length + 6];
            request[0] = 0x68;
            request[1] = (byte)length;
            request[2] = (byte)length;
            request[3] = 0x68;
            Array.Copy(frame, 0, request, 4, length);
            request[length + 4] = Checksum(request, 4, length);
            request[length + 5] = 0x16;
            port.Write(request, 0, request.Length);
            if (port.ReadByte() != 0xE5)
                throw new IOException("request not acknowledged");
            byte[] poll = { 0x10, (byte)plcAddress, (byte)localAddress, 0x5C, 0, 0x16 };
            poll[4] = Checksum(poll, 1, 3);
            port.Write(poll, 0, poll.Length);
            byte[] telegram = new byte[ByteReader.fa];
            while ((telegram[0] = (byte)port.ReadByte()) != 0x68)
            {
            }
            for (int i = 1; i < 4; i++)
                telegram[i] = (byte)port.ReadByte();
            for (int i = 4; i < telegram[1] + 6; i++)
                telegram[i] = (byte)port.ReadByte();
            return telegram;
        }

        internal override void CloseTransport()
        {
            if (port != null)
                port.Close();
            port = null;
        }

        private static byte Checksum(byte[] bytes, int offset, int count)
        {
            int sum = 0;
            for (int i = offset; i < offset + count; i++)
                sum += bytes[i];
            return (byte)sum;
        }
    }
}
