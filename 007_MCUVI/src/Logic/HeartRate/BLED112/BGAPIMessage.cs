using System;
using System.Collections.Generic;
using System.Text;

namespace MCU_VI.Logic.HeartRate.BLED112
{
    /// <summary>
    /// One BGAPI frame of the dongle's serial protocol: a 4-byte header (message type with the
    /// high length bits, low length byte, class id, command or event id) followed by the payload.
    /// Multi-byte fields are little endian; byte arrays inside a payload carry a length byte first.
    /// </summary>
    public class BGAPIMessage
    {
        /// <summary>
        /// Byte 0 of the header with zero high length bits: 0x00 for commands and their responses,
        /// 0x80 for events.
        /// </summary>
        public enum MessageType : byte
        {
            Command = 0x00,
            Event = 0x80
        }

        public enum CommandClassID : byte
        {
            Attribute_database = 2,
            Connection = 3,
            Attribute_client = 4,
            Security_Manager = 5,
            Generic_Access_Profile = 6
        }

        /// <summary>
        /// Event ids. The same id means a different event in each class, so each member is named
        /// after one of its uses.
        /// </summary>
        public enum CommandIDs : byte
        {
            LEGapScanResponse = 0,
            LEConnectionStatus = 0,
            AttributeClient_ReadByGroupType = 1,
            AttributeClient_StartDiscovery = 2,
            AttributeClient_FindInformation = 4,
            ChracteristicDiscovery = 5,
            /// <summary>
            /// System class: the protocol error event the dongle sends instead of a response.
            /// </summary>
            System_MessageID = 6
        }

        public enum GAP_discoverable_mode : byte
        {
            gap_non_discoverable = 0,
            gap_user_data = 4
        }

        public enum GAP_connectable_mode : byte
        {
            gap_non_connectable = 0,
            gap_undirected_connectable = 2
        }

        public enum DiscoveryMode : byte
        {
            gap_discover_observation = 2
        }

        public MessageType Type;
        public CommandClassID Class;
        public CommandIDs CommandID;
        public byte[] Payload;

        public BGAPIMessage(MessageType type, byte lengthHigh, byte lengthLow, CommandClassID classID, CommandIDs commandID, byte[] payload)
        {
            Type = type;
            Class = classID;
            CommandID = commandID;
            Payload = payload ?? new byte[0];
        }

        /// <summary>
        /// Header and payload as sent on the wire; the length comes from the payload.
        /// </summary>
        public byte[] MessageBytes
        {
            get
            {
                byte[] bytes = new byte[4 + Payload.Length];
                bytes[0] = (byte)((byte)Type | ((Payload.Length >> 8) & 0x07));
                bytes[1] = (byte)(Payload.Length & 0xFF);
                bytes[2] = (byte)Class;
                bytes[3] = (byte)CommandID;
                Array.Copy(Payload, 0, bytes, 4, Payload.Length);
                return bytes;
            }
        }

        public string ToDebugString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Type).Append(' ').Append(Class).Append(" id ").Append((byte)CommandID).Append(':');
            foreach (byte b in Payload)
            {
                sb.Append(' ').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        #region command factories

        private static BGAPIMessage Command(byte classID, byte commandID, params byte[] payload)
        {
            return new BGAPIMessage(MessageType.Command, (byte)(payload.Length >> 8), (byte)payload.Length, (CommandClassID)classID, (CommandIDs)commandID, payload);
        }

        private static void AddUInt16(List<byte> list, int value)
        {
            list.Add((byte)(value & 0xFF));
            list.Add((byte)((value >> 8) & 0xFF));
        }

        private static void AddArray(List<byte> list, byte[] data)
        {
            list.Add((byte)data.Length);
            list.AddRange(data);
        }

        /// <summary>
        /// system reset, normal boot (no DFU).
        /// </summary>
        public static BGAPIMessage CreateReset()
        {
            return Command(0, 0, 0);
        }

        public static BGAPIMessage CreateGetConnections()
        {
            return Command(0, 6);
        }

        public static BGAPIMessage CreateGetInfo()
        {
            return Command(0, 8);
        }

        /// <summary>
        /// Writes a value of the local attribute database, which notifies subscribed centrals.
        /// </summary>
        public static BGAPIMessage CreateAttributeDataBaseSendUpdate(short handle, byte[] value)
        {
            List<byte> p = new List<byte>();
            AddUInt16(p, handle);
            p.Add(0); // offset
            AddArray(p, value);
            return Command(2, 0, p.ToArray());
        }

        /// <summary>
        /// Reads a local attribute from offset 0.
        /// </summary>
        public static BGAPIMessage CreateReadAttributeValue(ushort handle)
        {
            List<byte> p = new List<byte>();
            AddUInt16(p, handle);
            AddUInt16(p, 0);
            return Command(2, 1, p.ToArray());
        }

        /// <summary>
        /// Answers a user read request of a central with no attribute error.
        /// </summary>
        public static BGAPIMessage CreateAttributeDataBaseUserReadResponse(byte connection, byte[] value)
        {
            List<byte> p = new List<byte> { connection, 0 };
            AddArray(p, value);
            return Command(2, 3, p.ToArray());
        }

        public static BGAPIMessage CreateDisconnect(byte connection)
        {
            return Command(3, 0, connection);
        }

        public static BGAPIMessage CreateGetRSSI(byte connection)
        {
            return Command(3, 1, connection);
        }

        /// <summary>
        /// Reads all primary services (group type 0x2800) over the whole handle range.
        /// </summary>
        public static BGAPIMessage CreateReadByGroup(byte connection)
        {
            List<byte> p = new List<byte> { connection };
            AddUInt16(p, 0x0001);
            AddUInt16(p, 0xFFFF);
            AddArray(p, new byte[] { 0x00, 0x28 });
            return Command(4, 1, p.ToArray());
        }

        public static BGAPIMessage CreateFindInformation(byte connection, ushort start, ushort end)
        {
            List<byte> p = new List<byte> { connection };
            AddUInt16(p, start);
            AddUInt16(p, end);
            return Command(4, 3, p.ToArray());
        }

        public static BGAPIMessage CreateReadByHandl(byte connection, ushort handle)
        {
            List<byte> p = new List<byte> { connection };
            AddUInt16(p, handle);
            return Command(4, 4, p.ToArray());
        }

        /// <summary>
        /// Writes 0x0001 (notifications on) to a client characteristic configuration descriptor.
        /// </summary>
        public static BGAPIMessage CreateStartNotify(byte connection, ushort attHandle)
        {
            List<byte> p = new List<byte> { connection };
            AddUInt16(p, attHandle);
            AddArray(p, new byte[] { 0x01, 0x00 });
            return Command(4, 5, p.ToArray());
        }

        public static BGAPIMessage CreateSetBondableMode(bool bondable)
        {
            return Command(5, 1, (byte)(bondable ? 1 : 0));
        }

        public static BGAPIMessage CreateSetMode(GAP_discoverable_mode mode, GAP_connectable_mode conMode)
        {
            return Command(6, 1, (byte)mode, (byte)conMode);
        }

        public static BGAPIMessage CreateStartDiscovery(DiscoveryMode mode)
        {
            return Command(6, 2, (byte)mode);
        }

        /// <summary>
        /// Connects to a peripheral with a 50-75 ms connection interval, 1 s supervision timeout
        /// and no slave latency.
        /// </summary>
        public static BGAPIMessage CreateConnect(byte[] address, byte addressType)
        {
            List<byte> p = new List<byte>(address);
            p.Add(addressType);
            AddUInt16(p, 40);  // interval min, 1.25 ms units
            AddUInt16(p, 60);  // interval max
            AddUInt16(p, 100); // supervision timeout, 10 ms units
            AddUInt16(p, 0);   // latency
            return Command(6, 3, p.ToArray());
        }

        /// <summary>
        /// Ends the current GAP procedure, here the scan.
        /// </summary>
        public static BGAPIMessage CreateStopScanning()
        {
            return Command(6, 4);
        }

        /// <summary>
        /// Interval and window in 0.625 ms units.
        /// </summary>
        public static BGAPIMessage CreateSetScanParameters(ushort interval, ushort window, bool active)
        {
            List<byte> p = new List<byte>();
            AddUInt16(p, interval);
            AddUInt16(p, window);
            p.Add((byte)(active ? 1 : 0));
            return Command(6, 7, p.ToArray());
        }

        /// <summary>
        /// Advertising interval in 0.625 ms units; channels is a bit mask of 37, 38 and 39.
        /// </summary>
        public static BGAPIMessage CreateGAP_SetAdvParameters(uint min, uint max, byte channels)
        {
            List<byte> p = new List<byte>();
            AddUInt16(p, (int)min);
            AddUInt16(p, (int)max);
            p.Add(channels);
            return Command(6, 8, p.ToArray());
        }

        /// <summary>
        /// Sets advertising (0) or scan response (1) data. The data is passed on as given, so it
        /// carries its own length byte first.
        /// </summary>
        public static BGAPIMessage CreateGAP_SetAdvParam(byte setScanResponse, byte[] data)
        {
            List<byte> p = new List<byte> { setScanResponse };
            p.AddRange(data);
            return Command(6, 9, p.ToArray());
        }

        #endregion
    }
}
