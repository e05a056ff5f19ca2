using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace PLCcom
{
    /// <summary>
    /// S7 controller over ISO-on-TCP (RFC 1006): TPKT and COTP around the S7 telegrams.
    /// </summary>
    public class TCP_ISO_Device : PLCcomDevice
    {
        private string ipAddress;
        private int rack;
        private int slot;
        private int plcPort;
        private int localPort;
        private TcpClient client;
        private NetworkStream stream;

        public TCP_ISO_Device(string IpAddress, int Rack, int Slot, ePLCType PLCType)
            : this(IpAddress, Rack, Slot, PLCType, 102, 0)
        {
        }

        /// <summary>
        /// TCP_Port_Local 0 lets the system choose the local port.
        /// </summary>
        public TCP_ISO_Device(string IpAddress, int Rack, int Slot, ePLCType PLCType, int TCP_Port_PLC, int TCP_Port_Local)
            : base(eTypeOfCommunication.TCP, PLCType)
        {
            ipAddress = IpAddress;
            rack = Rack;
            slot = Slot;
            plcPort = TCP_Port_PLC;
            localPort = TCP_Port_Local;
        }

        public override string GetDeviceParameterString()
        {
            return "IP: " + ipAddress + ":" + plcPort + " Rack: " + rack + " Slot: " + slot + " PLCType: " + plcType;
        }

        /// <summary>
        /// Connects the socket and asks for an ISO connection to the CPU at rack and slot.
        /// </summary>
        internal override void OpenTransport()
        {
            client = localPort > 0 ? new TcpClient(new IPEndPoint(IPAddress.Any, localPort)) : new TcpClient();
            client.ReceiveTimeout = timeoutMilliseconds;
            client.SendTimeout = timeoutMilliseconds;
            if (!client.ConnectAsync(ipAddress, plcPort).Wait(timeoutMilliseconds))
                throw new TimeoutException();
            stream = client.GetStream();
            // Connection request: TPDU size 1024, local TSAP 01 00, remote TSAP of a PG connection
            // to rack and slot.
            byte[] request = { 3, 0, 0, 22, 17, 0xE0, 0, 0, 0, 1, 0, 0xC0, 1, 0x0A, 0xC1, 2, 1, 0, 0xC2, 2, 1, (byte)(rack * 32 + slot) };
            stream.Write(request, 0, request.Length);
            if (Receive()[5] != 0xD0)
                throw new IOException("ISO connection refused");
        }

        internal override byte[] Exchange(byte[] frame, int length)
        {
            stream.Write(frame, 0, length);
            return Receive();
        }

        internal override void CloseTransport()
        {
            if (stream != null)
                stream.Dispose();
            if (client != null)
                client.Close();
            stream = null;
            client = null;
        }

        /// <summary>
        /// Reads one TPKT.
        /// </summary>
        private byte[] Receive()
        {
            byte[] telegram = new byte[ByteReader.TelegramBufferSize];
            stream.ReadExactly(telegram, 0, 4);
            int length = ByteReader.ReadWordBigEndian(telegram, 2);
            if (length < 7 || length > telegram.Length)
                throw new IOException("invalid TPKT length " + length);
            stream.ReadExactly(telegram, 4, length - 4);
            return telegram;
        }
    }
}
