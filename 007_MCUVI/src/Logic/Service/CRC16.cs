namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// CRC-16 of the Modbus RTU frames exchanged with the frequency inverter (polynomial 0xA001
    /// reflected, start value 0xFFFF, sent low byte first).
    /// </summary>
    public static class CRC16
    {
        private static ushort crc = 0xFFFF;

        /// <summary>
        /// Starts a new CRC.
        /// </summary>
        public static void crc_init()
        {
            crc = 0xFFFF;
        }

        /// <summary>
        /// Adds the bytes of a frame to the CRC and returns it. With withoutCrcBytes the last two
        /// bytes, the place the CRC is written to, are left out.
        /// </summary>
        public static ushort CalculateCRC(byte[] data, bool withoutCrcBytes)
        {
            int length = withoutCrcBytes ? data.Length - 2 : data.Length;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
