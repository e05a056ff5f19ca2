using System;
using System.Text;

namespace PLCcom
{
    /// <summary>
    /// Result of one read: the raw bytes in Buffer and, through GetValues, the values typed by the
    /// request's data type (big-endian, as the controller stores them).
    /// </summary>
    public class ReadDataResult : OperationResult
    {
        private byte[] m_buffer;
        private eRegion m_region;
        private int m_Db;
        private int m_startoffset;
        private eDataType m_dataType;
        private int m_size;
        private object m_tag;
        private Guid m_guid;
        private string m_itemkey;
        private Encoding m_Encoding = Encoding.Default;

        /// <summary>
        /// Copies the addressing from the request; a null request leaves the defaults.
        /// </summary>
        internal ReadDataResult(ReadDataRequest RR)
        {
            if (RR == null)
                return;
            m_region = RR.Region;
            m_Db = RR.DB;
            m_startoffset = RR.StartAddress;
            m_dataType = RR.DataType;
            m_size = RR.Size;
            m_tag = RR.Tag;
            m_guid = RR.GetRequestGuid();
            m_itemkey = RR.Itemkey;
            m_Encoding = RR.GetDefaultEncoding();
        }

        public Guid GetRequestGuid()
        {
            return m_guid;
        }

        public eRegion Region
        { get { return m_region; } }

        public int DB
        { get { return m_Db; } }

        public int StartAddress
        { get { return m_startoffset; } }

        public eDataType DataType
        { get { return m_dataType; } }

        public object Tag
        { get { return m_tag; } }

        public string Itemkey
        { get { return m_itemkey; } }

        internal void SetItemKey(string itemkey)
        {
            m_itemkey = itemkey;
        }

        /// <summary>
        /// The bytes read; null until a read filled them.
        /// </summary>
        public Array Buffer
        { get { return m_buffer; } }

        internal void amk(byte[] buffer)
        {
            // Stored as given, without a copy.
            m_buffer = buffer;
        }

        /// <summary>
        /// The values as an array typed by DataType; empty while Buffer is null.
        /// </summary>
        public Array GetValues()
        {
            // Except for BIT, the number of values comes from the buffer length, not from Size.
            // Spare bytes at the end are dropped, so 5 bytes give 2 INT values.
            byte[] b = m_buffer ?? new byte[0];
            switch (m_dataType)
            {
                case eDataType.BIT:
                    {
                        // Never more bits than the buffer holds: Size 10 over 2 bytes gives 10
                        // values.
                        bool[] values = new bool[Math.Min(m_size, b.Length * 8)];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = (b[i / 8] >> (i % 8) & 1) == 1;
                        return values;
                    }
                case eDataType.BCD8:
                    {
                        byte[] values = new byte[b.Length];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = (byte)Bcd(b, i, 1);
                        return values;
                    }
                case eDataType.INT:
                    {
                        short[] values = new short[b.Length / 2];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = (short)ByteReader.ReadWordBigEndian(b, i * 2);
                        return values;
                    }
                case eDataType.WORD:
                    {
                        ushort[] values = new ushort[b.Length / 2];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = ByteReader.ReadWordBigEndian(b, i * 2);
                        return values;
                    }
                case eDataType.DINT:
                    {
                        int[] values = new int[b.Length / 4];
                        // ReadDWord takes the offset first, while ReadWordBigEndian takes the
                        // buffer first.
                        for (int i = 0; i < values.Length; i++)
                            values[i] = (int)ByteReader.ReadDWord(i * 4, b);
                        return values;
                    }
                case eDataType.DWORD:
                    {
                        uint[] values = new uint[b.Length / 4];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = ByteReader.ReadDWord(i * 4, b);
                        return values;
                    }
                case eDataType.REAL:
                    {
                        float[] values = new float[b.Length / 4];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = BitConverter.Int32BitsToSingle((int)ByteReader.ReadDWord(i * 4, b));
                        return values;
                    }
                case eDataType.BCD16:
                    {
                        short[] values = new short[b.Length / 2];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = (short)Bcd(b, i * 2, 2);
                        // Four digits reach at most 9999, which fits a short; eight digits (BCD32)
                        // fit an int, and sixteen fit a long.
                        return values;
                    }
                case eDataType.BCD32:
                    {
                        int[] values = new int[b.Length / 4];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = (int)Bcd(b, i * 4, 4);
                        return values;
                    }
                case eDataType.BCD64:
                    {
                        long[] values = new long[b.Length / 8];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = Bcd(b, i * 8, 8);
                        return values;
                    }
                case eDataType.DATE_AND_TIME:
                    {
                        // BCD year (90..99 the 1990s, 00..89 the 2000s), month, day, hour, minute,
                        // second, then three digits of milliseconds and the weekday nibble.
                        DateTime[] values = new DateTime[b.Length / 8];
                        for (int i = 0; i < values.Length; i++)
                        {
                            // Milliseconds: bytes 0x12 0x34 at o + 6 give 12 * 10 + 3 = 123; the
                            // low nibble, the weekday, is dropped.
                            int o = i * 8;
                            int year = (int)Bcd(b, o, 1);
                            // A month or day of 0, or any field out of range, makes the DateTime
                            // constructor throw ArgumentOutOfRangeException.
                            values[i] = new DateTime(year < 90 ? 2000 + year : 1900 + year, (int)Bcd(b, o + 1, 1), (int)Bcd(b, o + 2, 1),
                                (int)Bcd(b, o + 3, 1), (int)Bcd(b, o + 4, 1), (int)Bcd(b, o + 5, 1), (int)Bcd(b, o + 6, 1) * 10 + (b[o + 7] >> 4));
                        }
                        return values;
                    }
                case eDataType.DATETIME:
                    {
                        // DTL: year as a word, month, day, weekday, hour, minute, second, then the
                        // nanoseconds as a double word.
                        DateTime[] values = new DateTime[b.Length / 12];
                        for (int i = 0; i < values.Length; i++)
                        {
                            int o = i * 12;
                            // Byte o + 4, the weekday, is skipped. Nanoseconds / 100 are ticks, so
                            // 500,000,000 ns add 5,000,000 ticks, half a second.
                            values[i] = new DateTime(ByteReader.ReadWordBigEndian(b, o), b[o + 2], b[o + 3], b[o + 5], b[o + 6], b[o + 7])
                                .AddTicks(ByteReader.ReadDWord(o + 8, b) / 100);
                        }
                        return values;
                    }
                case eDataType.S5TIME:
                    {
                        // Time base in bits 4 and 5 of the first byte (10 ms, 100 ms, 1 s, 10 s),
                        // then three BCD digits.
                        TimeSpan[] values = new TimeSpan[b.Length / 2];
                        for (int i = 0; i < values.Length; i++)
                        {
                            // The low nibble of the first byte is the hundreds digit. 0x21 0x23
                            // gives a 1 s base and a count of 123, so 123 s; bits 6 and 7 are
                            // masked off.
                            long count = (b[i * 2] & 0x0F) * 100 + Bcd(b, i * 2 + 1, 1);
                            values[i] = TimeSpan.FromMilliseconds(count * new int[] { 10, 100, 1000, 10000 }[b[i * 2] >> 4 & 3]);
                        }
                        return values;
                    }
                case eDataType.TIME:
                case eDataType.TIME_OF_DAY:
                    {
                        // Milliseconds: signed for TIME, since midnight for TIME_OF_DAY.
                        TimeSpan[] values = new TimeSpan[b.Length / 4];
                        for (int i = 0; i < values.Length; i++)
                        {
                            uint ms = ByteReader.ReadDWord(i * 4, b);
                            // The cast makes TIME signed, so 0xFFFFFFFF is -1 ms; TIME_OF_DAY
                            // stays unsigned.
                            values[i] = TimeSpan.FromMilliseconds(m_dataType == eDataType.TIME ? (int)ms : (double)ms);
                        }
                        return values;
                    }
                case eDataType.DATE:
                    {
                        // Days since 1990-01-01.
                        DateTime[] values = new DateTime[b.Length / 2];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = new DateTime(1990, 1, 1).AddDays(ByteReader.ReadWordBigEndian(b, i * 2));
                        return values;
                    }
                case eDataType.STRING:
                    // Decodes the whole buffer, including any trailing zero bytes.
                    return new string[] { m_Encoding.GetString(b) };
                case eDataType.S7_STRING:
                    // Maximum length, actual length, then the characters.
                    return new string[] { b.Length < 2 ? string.Empty : m_Encoding.GetString(b, 2, Math.Min(b[1], b.Length - 2)) };
                default:
                    // A copy, so changing the returned array leaves Buffer untouched.
                    return (byte[])b.Clone();
            }
        }

        /// <summary>
        /// Reads count bytes of packed BCD digits, high nibble first.
        /// </summary>
        private static long Bcd(byte[] b, int offset, int count)
        {
            long value = 0;
            for (int i = offset; i < offset + count; i++)
                value = value * 100 + (b[i] >> 4) * 10 + (b[i] & 0x0F);
            return value;
        }
    }

    /// <summary>
    /// Identification of the connected controller.
    /// </summary>
    public class BasicInfoResult : OperationResult
    {
        /// <summary>
        /// Stays empty unless DeviceInfo got the 0xFF return code.
        /// </summary>
        private string orderCode = string.Empty;

        /// <summary>
        /// The controller's order number (MLFB).
        /// </summary>
        public string OrderCode
        { get { return orderCode; } }

        internal void SetOrderCode(string value)
        {
            orderCode = value;
        }
    }
}
