/*
 * Converts values between text, byte arrays and .NET objects according to the SimpleType tag held
 * by each DataType instance. SimpleTypeFromString picks the tag from a type name in a description.
 * ValueFromString then parses a value string. ValueFromByteArray and ByteArrayFromValue move
 * values to and from wire bytes, which carry most values as UTF-8 text. Float parsing and number
 * formatting share one static en-US culture with no group separator; its decimal digit count
 * follows Common.DecimalDigitsForValues and is updated when Common raises DecimalDigitsChanged.
 * Failures in ValueFromString surface as InvalidArgumentException, while the byte-array methods
 * let parsing and casting exceptions propagate and return null for tags they do not handle.
 */
using System;
using System.Text;
using XDOP.Core.Exception;
using System.Globalization;
using System.Text.RegularExpressions;

namespace XDOP.Core
{
    /// <summary>
    /// normally provides basic type conversions, can 
    /// be extended by the enduser to provide custom 
    /// ValueFromString and ValueFromByteArray
    /// http://www.opcfoundation.org/Developer/SchemaValidator.aspx?url=http%3A%2f%2fsw.opcfoundation.org%2fschemas%2fddxml%2fv1.00
    /// 
    /// String = Base64Array !!
    /// SBYTE = System Byte Integer 8bit with sign
    /// BYTE = Byte Integer 8bit w/o sing
    /// SHORT = System Short Integer 16bit with sign
    /// USHORT = Unsigned Short Integer 16 bit w/o sign
    /// ULONG = Unsigned Long Integer 32 Bit w/o sign
    /// ??? SLONG = System Long Integer 32Bit with sign
    /// FLOAT = Floating Point Value 32Bit Floating Point Value according IEE 754
    /// DOUBLE
    /// STRING = String
    /// </summary>
    public class DataType
    {
        private SimpleType simpleDataType;

        public SimpleType SimpleDataType
        {
            get { return simpleDataType; }
            set { simpleDataType = value; }
        }
        /// <summary>
        /// Shared culture for r4/r8 parsing and for number formatting in ByteArrayFromValue; it is
        /// mutated after creation, so a change of decimal digits affects every later conversion.
        /// </summary>
        private static CultureInfo ifo;


        public static object ValueFromString(DataType dt, string newValue)
        {
            return MyValueFromString(dt, newValue, ifo);
        }

        /// <summary>
        /// Switches on dt's tag to produce a boxed value of the matching .NET type. Unsupported
        /// tags and invalid text throw InvalidArgumentException. Any other exception raised inside
        /// is wrapped in one with the original as inner exception, such as a FormatException or
        /// OverflowException from a Parse call, or the XDOPException from the hex loop.
        /// </summary>
        private static object MyValueFromString(DataType dt, string newValue, CultureInfo cultureInfo)
        {
            object ret = null;
            try
            {
                NumberStyles ns = NumberStyles.Number;
                // Only integer tags accept a 0x (hex) or 0b (binary) prefix, in either letter
                // case; other tags keep the text as given.
                if (dt.SimpleDataType == SimpleType.dt_i1 || dt.SimpleDataType == SimpleType.dt_i2 ||
                    dt.SimpleDataType == SimpleType.dt_i4 || dt.SimpleDataType == SimpleType.dt_i8 ||
                    dt.SimpleDataType == SimpleType.dt_int || dt.SimpleDataType == SimpleType.dt_ui1 ||
                    dt.SimpleDataType == SimpleType.dt_ui2 || dt.SimpleDataType == SimpleType.dt_ui8 ||
                    dt.SimpleDataType == SimpleType.dt_ui4)
                {
                    if (newValue.ToLower().StartsWith("0x"))
                    {
                        newValue = newValue.Substring(2);
                        // Example: "0x1F" becomes "1F" parsed with HexNumber, giving 31; HexNumber
                        // accepts no sign or decimal point.
                        ns = NumberStyles.HexNumber;
                    } else if (newValue.ToLower().StartsWith("0b"))
                    {
                        // The binary digits are rewritten as a decimal string and ns stays Number,
                        // so "0b101" reaches the switch as "5".
                        newValue =ConvertToBinBase(newValue.Substring(2));
                    }
                }

                switch (dt.SimpleDataType)
                {
                    case SimpleType.dt_ui1: ret = Byte.Parse(newValue,ns); break;
                    case SimpleType.dt_ui2: ret = UInt16.Parse(newValue, ns); break;
                    case SimpleType.dt_ui4: ret = UInt32.Parse(newValue, ns); break;
                    case SimpleType.dt_ui8: ret = UInt64.Parse(newValue, ns); break;
                    case SimpleType.dt_i1: ret = SByte.Parse(newValue, ns); break;
                    case SimpleType.dt_i2: ret = Int16.Parse(newValue, ns); break;
                    case SimpleType.dt_i4: ret = Int32.Parse(newValue, ns); break;
                    case SimpleType.dt_i8: ret = Int64.Parse(newValue, ns); break;
                    // dt_int is parsed as a 64-bit value, the same as dt_i8.
                    case SimpleType.dt_int: ret = Int64.Parse(newValue, ns); break;
                    // Floating tags ignore ns and parse with the supplied culture, so the decimal
                    // separator is a dot.
                    case SimpleType.dt_r4: ret = Single.Parse(newValue, cultureInfo); break;
                    case SimpleType.dt_r8: ret = Double.Parse(newValue, cultureInfo); break;
                    // dt_float, like dt_uuid, is kept as the raw string without any check.
                    case SimpleType.dt_float: ret = newValue; break;
                    // Only the first character is used; an empty string raises
                    // IndexOutOfRangeException, which the catch wraps.
                    case SimpleType.dt_char: ret = newValue[0]; break;
                    case SimpleType.dt_string: return newValue;// raw as returned
                    case SimpleType.dt_date:
                    case SimpleType.dt_dateTime:
                    case SimpleType.dt_time:
                        // Detects an offset such as +02:00 or -5:30; when one is present it is
                        // split off and stored as the TimeSpan beside the parsed date/time part.
                        Regex regex = new Regex("[-+][0-9]{1,2}:[0-9]{2}");
                        if (regex.IsMatch(newValue))
                        {
                            // The sign is located from the end: the last '+', or if there is none
                            // the last '-', which for an offset at the end of the text is the
                            // offset's own sign.
                            int index = newValue.LastIndexOf("+");
                            if(index<0) index=newValue.LastIndexOf("-");
                            int i2 = newValue.LastIndexOf(":");
                            // For "10:15:00+02:30": index is 8, i2 is 11, hour = int.Parse("+02")
                            // = 2 and min = 30, giving TimeSpan(2, 30, 0) beside
                            // DateTime.Parse("10:15:00").
                            int hour = int.Parse(newValue.Substring(index, i2 - index));
                            int min = int.Parse(newValue.Substring(newValue.Length - 2));
                            // int.Parse already gave the hour its sign, so the minutes are negated
                            // to match: "-02:30" yields TimeSpan(-2, -30, 0), not -1:30.
                            if (newValue[index] == '-') min = -min;
                            // NoCurrentDateDefault makes a time-only string parse onto the default
                            // date instead of today's date.
                            ret = new DateTimeAndTimeZone(DateTime.Parse(newValue.Substring(0, index), cultureInfo,
                            System.Globalization.DateTimeStyles.NoCurrentDateDefault), new TimeSpan(hour, min, 0));
                        }
                        else
                            ret = new DateTimeAndTimeZone(DateTime.Parse(newValue, cultureInfo,
                                System.Globalization.DateTimeStyles.NoCurrentDateDefault), new TimeSpan(0)); 
                        break;
                        
                       
                    case SimpleType.dt_boolean:
                        // Only these six exact, case-sensitive spellings are accepted; anything
                        // else throws InvalidArgumentException, which the catch rethrows
                        // unwrapped.
                        if (newValue.Equals("0")) ret = false;
                        else if (newValue.Equals("1")) ret = true;
                        else if (newValue.Equals("true")) ret = true;
                        else if (newValue.Equals("false")) ret = false;
                        else if (newValue.Equals("yes")) ret = true;
                        else if (newValue.Equals("no")) ret = false;
                        else throw new XDOP.Core.Exception.InvalidArgumentException("boolean new argValue invalid: " + newValue);
                        break;

                    case SimpleType.dt_binbase64:
                        // Decodes standard Base64 text; malformed input throws FormatException,
                        // which is wrapped.
                        ret = System.Convert.FromBase64CharArray(newValue.ToCharArray(), 0, newValue.Length);
                        break;
                    case SimpleType.dt_binhex:
                        {
                            char[] array = newValue.ToCharArray();
                            // Each hex digit yields one nibble, so n digits need (n + 1) / 2
                            // bytes.
                            byte[] baseArray = new byte[(newValue.Length + 1) / 2];
                            int len = newValue.Length;
                            int i = 0;
                            // Scanning stops at the first NUL character; bytes past that point
                            // stay zero.
                            for (i = 0; i < len && array[i] != '\0'; i++)
                            {
                                byte c = 0;
                                if (array[i] >= '0' && array[i] <= '9')
                                {
                                    c = (byte)(array[i] - '0');
                                }
                                else
                                    if (array[i] >= 'a' && array[i] <= 'f')
                                    {
                                        c = (byte)((array[i] - 'a') + 10);
                                    }
                                    else
                                        if (array[i] >= 'A' && array[i] <= 'F')
                                        {
                                            c = (byte)((array[i] - 'A') + 10);
                                        }
                                        else
                                        {
                                            throw new XDOP.Core.Exception.XDOPException("Couldn't convert string in hex: " + newValue);
                                        }

                                // Even positions set the high nibble, overwriting the byte, and
                                // odd positions OR in the low nibble; "A5F" gives {0xA5, 0xF0}, an
                                // odd final digit leaving a zero low nibble.
                                if ((i & 1) == 0)
                                {
                                    baseArray[i / 2] = (byte)(c << 4);
                                }
                                else
                                {
                                    baseArray[i / 2] = (byte)(baseArray[i / 2] | c);
                                }
                            }
                            ret = baseArray;
                            break;
                        }
                    case SimpleType.dt_uri:
                        // Goes through UriBuilder, which also accepts text without a scheme and
                        // supplies one.
                        ret = new UriBuilder(newValue).Uri;
                        break;
                    case SimpleType.dt_uuid:
                        ret = newValue;
                        break;
                    default:
                        throw new XDOP.Core.Exception.InvalidArgumentException("System type \"" + dt.SimpleDataType.ToString() + "\" not supported");
                }
                return ret;
            }
            catch (System.Exception e)
            {
                // Rethrowing keeps the boolean and unsupported-type messages from being nested
                // inside a second InvalidArgumentException.
                if (e is InvalidArgumentException) throw;

                throw new XDOP.Core.Exception.InvalidArgumentException("couldn't make argValue", e);
            }
        }

        /// <summary>
        /// Reads the text as base-2 digits from the rightmost one leftwards and returns the total
        /// as a decimal string: "1101" is 1*1 + 0*2 + 1*4 + 1*8 = 13, returned as "13". An empty
        /// string throws InvalidArgumentException; a character int.Parse cannot read throws
        /// FormatException.
        /// </summary>
        internal static string ConvertToBinBase(string decimalBase)
        {
            int ret = 0;
            char[] array = decimalBase.ToCharArray();
            if (array.Length == 0)
                throw new InvalidArgumentException("binary argValue was to short to convert to decimal base.");
            int i2 = 1;
            for (int i = array.Length - 1; i >= 0; i--)
            {
                char b = array[i];
                ret += int.Parse(b.ToString())*i2;
                i2 *= 2;
            }
            return ret.ToString();
        }

        /// <summary>
        /// Decodes wire bytes for dt's tag. Numeric tags decode the bytes as UTF-8 text and parse
        /// it; only r4 and r8 use the shared culture, while the integer parses use the current
        /// culture's defaults. Unlike ValueFromString, there is no 0x/0b handling and no exception
        /// wrapping, and tags not listed return null.
        /// </summary>
        public static object ValueFromByteArray(DataType dt, byte[] newValue)
        {
            switch (dt.SimpleDataType)
            {
                case SimpleType.dt_boolean:
                    // Compares the first byte with ASCII '0' and '1' and returns null for any
                    // other byte; an empty array throws IndexOutOfRangeException.
                    if (newValue[0] == '0') return false;
                    else if (newValue[0] == '1') return true;
                    else return null;
                case SimpleType.dt_i2:
                    return Int16.Parse(Encoding.UTF8.GetString(newValue));
                case SimpleType.dt_i4:
                    return Int32.Parse(Encoding.UTF8.GetString(newValue));
                case SimpleType.dt_char:
                    // The single byte is widened to a char, so only code points 0-255 come
                    // through.
                    return (Char)newValue[0];
                case SimpleType.dt_ui2:
                    return UInt16.Parse(Encoding.UTF8.GetString(newValue));
                case SimpleType.dt_ui4:
                    return UInt32.Parse(Encoding.UTF8.GetString(newValue));
                case SimpleType.dt_ui1:
                    return Byte.Parse(Encoding.UTF8.GetString(newValue));
                case SimpleType.dt_i1:
                    // i1 is parsed as SByte, so a negative wire value is accepted here.
                    return SByte.Parse(Encoding.UTF8.GetString(newValue));
                // dt_float stays text, matching what ValueFromString returns for it.
                case SimpleType.dt_float:
                    return Encoding.UTF8.GetString(newValue);
                case SimpleType.dt_r8:
                    return Double.Parse(Encoding.UTF8.GetString(newValue), ifo);
                case SimpleType.dt_r4:
                    return Single.Parse(Encoding.UTF8.GetString(newValue), ifo);
                case SimpleType.dt_string:
                    if (newValue.Length == 0) return "";
                    return Encoding.UTF8.GetString(newValue);
                case SimpleType.dt_binbase64:
                    {
                        // Each byte is widened to one char, which matches Base64 text because its
                        // alphabet is ASCII.
                        char[] base64Value = new char[newValue.Length];
                        Array.Copy(newValue, base64Value, base64Value.Length);
                        return Convert.FromBase64CharArray(base64Value, 0, base64Value.Length);
                    }
                case SimpleType.dt_binhex:
                    {
                        // Same nibble decoding as the string bin.hex case, reading ASCII digit
                        // bytes instead of chars.
                        byte[] array = newValue;
                        byte[] baseArray = new byte[(array.Length + 1) / 2];
                        int len = array.Length;
                        int i = 0;
                        for (i = 0; i < len && array[i] != '\0'; i++)
                        {
                            byte c = 0;
                            if (array[i] >= '0' && array[i] <= '9')
                            {
                                c = (byte)(array[i] - '0');
                            }
                            else
                                if (array[i] >= 'a' && array[i] <= 'f')
                                {
                                    c = (byte)((array[i] - 'a') + 10);
                                }
                                else
                                    if (array[i] >= 'A' && array[i] <= 'F')
                                    {
                                        c = (byte)((array[i] - 'A') + 10);
                                    }
                                    else
                                    {
                                        throw new XDOP.Core.Exception.XDOPException("Couldn't convert string in hex: " + newValue);
                                    }

                            if ((i & 1) == 0)
                            {
                                baseArray[i / 2] = (byte)(c << 4);
                            }
                            else
                            {
                                baseArray[i / 2] = (byte)(baseArray[i / 2] | c);
                            }
                        }
                        return baseArray;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Encodes a value for the wire. newValue must be boxed as the exact .NET type the tag
        /// implies, or the unboxing cast throws InvalidCastException; unlisted tags return null.
        /// </summary>
        public static byte[] ByteArrayFromValue(DataType dt, object newValue)
        {
            switch (dt.SimpleDataType)
            {
                case SimpleType.dt_boolean:
                    if ((bool)newValue) return new byte[] { (byte)'1' };
                    return new byte[] { (byte)'0' };

                case SimpleType.dt_binbase64:
                    {
                        // it is a base 64 array
                        byte[] array = (byte[])newValue;
                        // Base64 needs 4 characters per 3 input bytes, rounded up to a multiple of
                        // 4: for 5 bytes, 20 / 3 truncates to 6, then 2 is added to reach 8, the
                        // length ToBase64CharArray writes.
                        long usedLength = (long)(((double)(4*array.Length))/(double)3);
                        if (usedLength%4 != 0)
                        {
                            usedLength += 4 - usedLength%4;
                        }
                        char[] base64Value = new char[usedLength];
                        Convert.ToBase64CharArray(array, 0, array.Length, base64Value, 0);
                        byte[] bytes = new byte[base64Value.Length];
                        // Narrowing each char to a byte keeps every value because Base64 output is
                        // ASCII.
                        for (int i = 0; i < base64Value.Length; i++) bytes[i] = (byte) base64Value[i];
                        return bytes;
                    }
                case SimpleType.dt_binhex:
                    {
                        byte[] srcArray = (byte[])newValue;
                        // Each byte becomes two lowercase hex characters, high nibble first, so
                        // 0xA5 becomes "a5", the form the bin.hex decoders read back.
                        int len = srcArray.Length*2;
                        byte[] ret = new byte[len];
                        int i;
                        for (i = 0; i < len; i++)
                        {
                            byte ch = 0;

                            if ((i & 1) == 0)
                            {
                                ch = (byte)(srcArray[i/2] >> 4);
                            }
                            else
                            {
                                ch = (byte)(srcArray[i/2] & 0x0F);
                            }
                            if (ch > 9)
                            {
                                ret[i] = (byte)(ch - 10 + 'a');
                            }
                            else
                            {
                                ret[i] = (byte)(ch + '0');
                            }
                        }
                        return ret;
                    }
                case SimpleType.dt_char:
                    // Only the low 8 bits of the char are kept.
                    return new byte[] { (byte)(char)newValue };
                case SimpleType.dt_i1:
                    // The value may be boxed as sbyte or as byte for i1.
                    if (newValue is sbyte) return Encoding.UTF8.GetBytes(((sbyte)newValue).ToString(ifo));
                    return Encoding.UTF8.GetBytes(((byte)newValue).ToString(ifo));
                case SimpleType.dt_ui1:
                    return Encoding.UTF8.GetBytes(((byte)newValue).ToString(ifo));
                case SimpleType.dt_i2:
                    return Encoding.UTF8.GetBytes(((Int16)newValue).ToString(ifo));
                case SimpleType.dt_ui2:
                    return Encoding.UTF8.GetBytes(((UInt16)newValue).ToString(ifo));
                case SimpleType.dt_ui4:
                    return Encoding.UTF8.GetBytes(((UInt32)newValue).ToString(ifo));
                case SimpleType.dt_i4:
                    return Encoding.UTF8.GetBytes(((Int32)newValue).ToString(ifo));
                case SimpleType.dt_r8:
                    // The "N" format uses the culture's NumberDecimalDigits and empty group
                    // separator, so 1234.5 with 2 digits is written "1234.50".
                    return Encoding.UTF8.GetBytes(((Double)newValue).ToString("N", ifo));
                case SimpleType.dt_r4:
                case SimpleType.dt_float:
                    // float values may be boxed as Single or given as the string that
                    // ValueFromString returns for dt_float.
                    if (newValue is string) return Encoding.UTF8.GetBytes((string)newValue);
                    return Encoding.UTF8.GetBytes(((Single)newValue).ToString("N", ifo));
                case SimpleType.dt_string:
                    return Encoding.UTF8.GetBytes((String)newValue);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Runs once before the first use of any static member, so ifo is ready for every
        /// conversion; a CultureInfo created with new is writable, which lets its NumberFormat be
        /// changed here and in the handler.
        /// </summary>
        static DataType()
        {
            ifo = new System.Globalization.CultureInfo("en-us");
            ifo.NumberFormat.NumberGroupSeparator = "";
            ifo.NumberFormat.NumberDecimalDigits = Common.DecimalDigitsForValues;
            Common.DecimalDigitsChanged += new EventHandler(Common_DecimalDigitsChanged);
        }

        private static void Common_DecimalDigitsChanged(object sender, EventArgs e)
        {
            DataType.ifo.NumberFormat.NumberDecimalDigits = Common.DecimalDigitsForValues;
        }

        public DataType(SimpleType dataTypeString)
        {
            this.SimpleDataType = dataTypeString;
        }

        /// <summary>
        /// Maps a type name from a description to a SimpleType. A leading "dt_" is dropped when
        /// more text follows, so "dt_ui4" and "ui4" both give dt_ui4; matching is case-sensitive,
        /// with capitalised spellings accepted only for int, float, char and string.
        /// </summary>
        public static SimpleType SimpleTypeFromString(string dataType)
        {
            if(dataType.StartsWith("dt_") && dataType.Length>3)dataType=dataType.Substring(3);
            switch (dataType)
            {
                case "ui1": return SimpleType.dt_ui1;
                case "ui2": return SimpleType.dt_ui2;
                case "ui4": return SimpleType.dt_ui4;
                case "ui8": return SimpleType.dt_ui8;

                case "int":
                case "Int":
                    return SimpleType.dt_int;
                case "uri":
                    return SimpleType.dt_uri;
                case "i1": return SimpleType.dt_i1;
                case "i2": return SimpleType.dt_i2;
                case "i4": return SimpleType.dt_i4;
                case "i8": return SimpleType.dt_i8;
                case "r4": return SimpleType.dt_r4;
                case "r8": return SimpleType.dt_r8;
                case "float":
                case "Float":
                    return SimpleType.dt_float;

                case "char":
                case "Char":
                    return SimpleType.dt_char;
                case "date":
                    return SimpleType.dt_date;
                case "time":
                    return SimpleType.dt_time;
                case "uuid":
                    return SimpleType.dt_uuid;

                case "String":
                case "string":
                    return SimpleType.dt_string;

                case "dateTime":
                    return SimpleType.dt_dateTime;
                case "boolean":
                    return SimpleType.dt_boolean;
                case "bin.hex":
                    return SimpleType.dt_binhex;
                case "bin.base64":
                    return SimpleType.dt_binbase64;
                default:
                    // Unknown names raise XDOPException with DescriptionParsingError, quoting the
                    // name after any prefix was removed.
                    throw new XDOP.Core.Exception.XDOPException(XDOP.Core.Exception.ErrorCodeEnum.DescriptionParsingError, "data type argValue was: '" + dataType + "'");
            }
        }
    }
}
