/*
 * Formats raw bytes from Bluetooth Low Energy data as uppercase hexadecimal text, either as a
 * colon-separated address or as one plain string.
 */
namespace MCU_VI.Logic.HeartRate.BLED112
{
    public class CommonBLE
    {
        /// <summary>
        /// Reads the six bytes at start through start+5 and writes them in reverse order. For bytes
        /// 01 02 03 04 05 06 at start 0 the result is "06:05:04:03:02:01". If the array has fewer
        /// than start+6 bytes, an IndexOutOfRangeException is thrown.
        /// </summary>
        public static string Sender_Address_String(byte[] db_addr, byte start)
        {
            return db_addr[5 + start].ToString("X2") + ":" + db_addr[4 + start].ToString("X2") + ":" + db_addr[3 + start].ToString("X2") + ":" + db_addr[2 + start].ToString("X2") + ":" + db_addr[1 + start].ToString("X2") + ":" + db_addr[start].ToString("X2");
        }
        /// <summary>
        /// Each byte becomes two hex digits with no separator. {0x0A, 0xFF} gives "0AFF", or "FF0A"
        /// when reverse is true. An empty array gives "", and a null array throws a
        /// NullReferenceException.
        /// </summary>
        public static string GetString(byte[] bb, bool reverse)
        {
            string RetVal = "";
            if (reverse)
            {
                for (int i = bb.Length - 1; i >= 0; i--)
                {
                    RetVal += bb[i].ToString("X2");
                }
            }
            else
            {
                foreach (byte b in bb)
                {
                    RetVal += b.ToString("X2");
                }
            }
            return RetVal;
        }
    }
}
