using System;
using System.Text;

namespace XDOP.Core
{
    /// <summary>
    /// Shared helpers for the byte frames of the protocol and the number format of values.
    /// </summary>
    public class Common
    {
        public delegate void VoidDelegate();

        /// <summary>
        /// Raised after DecimalDigitsForValues was set, so value formats can follow it.
        /// </summary>
        public static event EventHandler DecimalDigitsChanged;

        private static int MyDecimalDigitsForValues = 2;

        /// <summary>
        /// Number of decimal digits written for floating point values.
        /// </summary>
        public static int DecimalDigitsForValues
        {
            get { return MyDecimalDigitsForValues; }
            set
            {
                MyDecimalDigitsForValues = value;
                if (DecimalDigitsChanged != null) DecimalDigitsChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Position of the first occurrence of the ASCII text in the message, or -1.
        /// </summary>
        public static int GetIndex(byte[] message, string text)
        {
            return GetIndex(message, text, 0);
        }

        /// <summary>
        /// Position of the first occurrence of the ASCII text at or after start, or -1.
        /// </summary>
        public static int GetIndex(byte[] message, string text, int start)
        {
            if (message == null || string.IsNullOrEmpty(text) || start < 0) return -1;
            for (int i = start; i <= message.Length - text.Length; i++)
            {
                int j = 0;
                while (j < text.Length && message[i + j] == text[j]) j++;
                if (j == text.Length) return i;
            }
            return -1;
        }

        /// <summary>
        /// Copy of the bytes from start to the end of the message.
        /// </summary>
        public static byte[] GetSubArray(byte[] message, int start)
        {
            return GetSubArray(message, start, message.Length - start);
        }

        /// <summary>
        /// Copy of length bytes from start.
        /// </summary>
        public static byte[] GetSubArray(byte[] message, int start, int length)
        {
            byte[] ret = new byte[length];
            Array.Copy(message, start, ret, 0, length);
            return ret;
        }

        /// <summary>
        /// The bytes from start, length long, as UTF-8 text.
        /// </summary>
        public static string GetSubString(byte[] message, int start, int length)
        {
            return Encoding.UTF8.GetString(message, start, length);
        }
    }
}
