/*
 * Collects the data for one write into a PLC memory area. That data is a region, a data block
 * number kept only for the DataBlock region, a start address, an optional bit index, and either a
 * list of bits or a list of bytes; the add methods refuse to mix the two lists. Each add method
 * checks the same guards in turn: the buffer is not locked by an S7 string, the other buffer kind
 * is not in use, and Counter or Timer regions hold no more than four bytes. It then converts its
 * value and appends the resulting bytes. Multi-byte numbers are reversed after BitConverter, which
 * on a little-endian host puts the most significant byte first. The BCD, date and S5TIME writers
 * build each BCD byte by parsing the decimal digits of a number as hexadecimal. Internal members
 * give the rest of the assembly the collected values, the item count and the bit and lock flags,
 * and an appended S7 string blocks further data.
 */
using System;
using System.Collections;
using System.Text;
using System.Globalization;

namespace PLCcom
{

    /// <summary>
    /// A request is filled by add calls in the order the bytes should appear in PLC memory. Nothing
    /// is padded or aligned between calls, so a WORD appended after a single BYTE starts at an odd
    /// offset from the start address.
    /// </summary>
    public class WriteDataRequest
    {
        /// <summary>
        /// Lock flag, set by every addS7String overload and exposed through IsLocked and SetLocked.
        /// While it is true, setBuffer and the add methods throw InvalidOperationException. The
        /// array and string overloads first return early on null or empty input, before they reach
        /// this check.
        /// </summary>
        private bool newS7String=false;
        /// <summary>
        /// When false, the bit buffer may hold at most one bit, and both addBit overloads throw on
        /// a second one.
        /// </summary>
        private bool allowMultipleBits = false;
        /// <summary>
        /// When true, DATE_AND_TIME years outside 1990..2089 are clamped to the nearest end instead
        /// of throwing.
        /// </summary>
        private bool ignoreYear = false;
        /// <summary>
        /// Switched on by the first accepted addBit call. While it is set, setBuffer and every byte
        /// appender throw. It also decides which buffer GetItemCount counts and which form ToString
        /// prints.
        /// </summary>
        private bool containsBits = false;
        /// <summary>
        /// Memory area of the request. Counter and Timer regions limit the byte buffer to four
        /// bytes and reject bit addressing.
        /// </summary>
        private eRegion region;
        /// <summary>
        /// Kept as given only for the DataBlock region; every constructor overwrites it with 0 for
        /// any other region.
        /// </summary>
        private int db;
        private int staddress;
        /// <summary>
        /// Bit index 0..7 inside the start byte. It stays 0 when a constructor without a Bit
        /// argument is used.
        /// </summary>
        private byte bit;
        /// <summary>
        /// Untyped list of boxed values. GetByteValues converts it with ToArray(typeof(byte)), so
        /// only byte values may go in; every appender here adds bytes or byte arrays.
        /// </summary>
        private ArrayList bytebuffer = new ArrayList();
        /// <summary>
        /// Boxed bool values, read back by GetBitValues through ToArray(typeof(bool)).
        /// </summary>
        private ArrayList bitbuffer = new ArrayList();
        private object tag;
        /// <summary>
        /// Created once per instance and returned unchanged by GetRequestGuid, so two requests
        /// never share an ID even if their data is identical.
        /// </summary>
        private Guid requestGuid = Guid.NewGuid();
        /// <summary>
        /// Encoding.Default unless a constructor supplies another. It encodes strings in the
        /// overloads that take no encoding argument and serves as the fallback for the overloads
        /// that do.
        /// </summary>
        private Encoding defaultEncoding = Encoding.Default;

        /// <summary>
        /// Being private, this keeps outside code from creating a request without going through a
        /// constructor that sets region and start address.
        /// </summary>
        private WriteDataRequest()
        { }

        /// <summary>
        /// A negative DB throws before the region check. A non-DataBlock region then replaces any
        /// accepted DB with 0, so (Counter, 5, 0) stores DB 0 while (DataBlock, 5, 0) keeps 5. Bit
        /// stays 0 and the default encoding stays Encoding.Default.
        /// </summary>
        public WriteDataRequest(eRegion Region, int DB, int StartAddress)
        {
            region = Region;
            staddress = StartAddress;
            if (DB >= 0)
                db = DB;
            else
                throw new Exception("DB Wert muss positive Zahl sein");
            if (region != eRegion.DataBlock)
                db = 0;
        }
        /// <summary>
        /// Bit is validated before any field is assigned, so Bit 8 throws with nothing stored. The
        /// DB rules match the three-argument constructor: negative throws, and non-DataBlock
        /// regions get DB 0.
        /// </summary>
        public WriteDataRequest(eRegion Region, int DB, int StartAddress, byte Bit)
        {
            if (Bit < 0 || Bit > 7)
                throw new Exception("Bit muss zwischen 0 und 7 sein");
            region = Region;
            staddress = StartAddress;
            bit = Bit;
            if (DB >= 0)
                db = DB;
            else
                throw new Exception("DB Wert muss positive Zahl sein");
            if (region != eRegion.DataBlock)
                db = 0;
        }
        /// <summary>
        /// Same region and DB rules as the three-argument form. The given encoding replaces
        /// Encoding.Default for the string appenders that take no encoding and for the fallback
        /// path of the others.
        /// </summary>
        public WriteDataRequest(eRegion Region, int DB, int StartAddress, Encoding DefaultEncoding)
        {
            region = Region;
            staddress = StartAddress;
            defaultEncoding = DefaultEncoding;
            if (DB >= 0)
                db = DB;
            else
                throw new Exception("DB Wert muss positive Zahl sein");
            if (region != eRegion.DataBlock)
                db = 0;
        }
        /// <summary>
        /// Combines the bit check of the bit constructor with the encoding of the encoding
        /// constructor. The bit check runs first, then the same DB validation and region override.
        /// </summary>
        public WriteDataRequest(eRegion Region, int DB, int StartAddress, byte Bit, Encoding DefaultEncoding)
        {
            if (Bit < 0 || Bit > 7)
                throw new Exception("Bit muss zwischen 0 und 7 sein");
            region = Region;
            staddress = StartAddress;
            bit = Bit;
            defaultEncoding = DefaultEncoding;
            if (DB >= 0)
                db = DB;
            else
                throw new Exception("DB Wert muss positive Zahl sein");
            if (region != eRegion.DataBlock)
                db = 0;
        }

        /// <summary>
        /// Turning this on is allowed at any time. Turning it off throws as soon as any bit is
        /// buffered, even a single one, so it has to be switched off before the first addBit.
        /// </summary>
        public bool AllowMultipleBits
        {
            get { return allowMultipleBits; }
            set
            {
                if (value == false && bitbuffer.Count > 0)
                    throw new InvalidOperationException("To many bits in Datareques");
                allowMultipleBits = value;
            }
        }
        /// <summary>
        /// Counts in the unit of the active mode. Three buffered bits give 3; a DWORD plus a WORD
        /// in the byte buffer give 4 + 2 = 6.
        /// </summary>
        internal int GetItemCount()
        {
            if (containsBits)
                return bitbuffer.Count;
            else
                return bytebuffer.Count;
        }
        /// <summary>
        /// Returns the flag that addBit sets; it is not derived from the buffers' contents.
        /// </summary>
        internal bool IsBitMode()
        {
            return containsBits;
        }
        /// <summary>
        /// Changes only the flag. Neither buffer is cleared or converted, so later guards,
        /// GetItemCount and ToString follow the flag even if the other buffer holds the data.
        /// </summary>
        internal void SetBitMode(bool e)
        {
            containsBits = e;
        }
        /// <summary>
        /// Reports the same flag that the addS7String overloads set after appending.
        /// </summary>
        internal bool IsLocked()
        {
            return newS7String;
        }
        /// <summary>
        /// SetLocked(false) lifts the lock so appending can continue after an S7 string.
        /// SetLocked(true) blocks further data without adding anything.
        /// </summary>
        internal void SetLocked(bool e)
        {
            newS7String = e;
        }
        /// <summary>
        /// Affects only the DATE_AND_TIME appenders. With it set, a date in 1985 is written with
        /// year 1990; without it the same date throws.
        /// </summary>
        public bool ignoreYearOutOfRange
        {
            get { return ignoreYear; }
            set { ignoreYear = value; }
        }
        public eRegion Region
        { get { return region; } }
        /// <summary>
        /// DB of requested Data
        /// </summary>
        public int DB
        { get { return db; } }
        /// <summary>
        /// StartAddress of requested Data
        /// </summary>
        public int StartAddress
        { get { return staddress; } }
        /// <summary>
        /// Bit of requested Data if WriteDataRequest maps to bit
        /// </summary>
        public byte Bit
        { get { return bit; } }
        /// <summary>
        /// Carried along for the caller; nothing in this class reads or changes it.
        /// </summary>
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        /// <summary>
        /// Copies the boxed list into a new bool array, and an empty buffer gives an empty array.
        /// The field gets its list at construction and this class never reassigns it, so the null
        /// branch is not reached here.
        /// </summary>
        internal bool[] GetBitValues()
        {
            if (bitbuffer != null)
                return (bool[])bitbuffer.ToArray(typeof(bool));
            else
                return null;
        }
        /// <summary>
        /// Copies the boxed list into a new byte array in append order, which is the order the
        /// bytes are laid out from the start address.
        /// </summary>
        internal byte[] GetByteValues()
        {
            if (bytebuffer != null)
                return (byte[])bytebuffer.ToArray(typeof(byte));
            else
                return null;
        }
        /// <summary>
        /// Replaces any bytes already buffered rather than appending to them. A null or empty array
        /// throws NullReferenceException. The lock, bit-mode and Counter/Timer checks all run
        /// before anything is cleared, so a rejected call leaves the old bytes in place.
        /// </summary>
        public void setBuffer(byte[] value)
        {
            if (value == null || value.Length == 0)
                throw new NullReferenceException("Buffer darf nicht NULL sein");
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer mit Bits belegt");
            // Counter and Timer regions take at most four bytes here, the same limit the append
            // methods enforce cumulatively.
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (value.Length > 4)
                    throw new InvalidOperationException("Zu viele Daten für Typ Counter oder Timer");
            containsBits = false;
            // The list is emptied and its capacity trimmed before the new bytes are copied in.
            bytebuffer.Clear();
            bytebuffer.TrimToSize();
            bytebuffer.AddRange(value);
        }

        /// <summary>
        /// returns a unique ID which associates a WriteDataResult with this WriteDataRequest
        /// </summary>
        /// <returns>a unique ID which associates a WriteDataResult with WriteDataRequest</returns>
        public Guid GetRequestGuid()
        {
            return requestGuid;
        }

        /// <summary>
        /// returns the Default Encoding which is used
        /// </summary>
        /// <returns>current Default Encoding</returns>
        public Encoding GetDefaultEncoding()
        {
            return defaultEncoding;
        }

        /// <summary>
        /// Append a Bit to Databuffer
        /// </summary>
        /// <param name="value">bit for Databuffer</param>
        public void addBit(bool value)
        {
            // Guards run in order: lock, existing bytes, Counter/Timer region, then the single-bit
            // rule. Only when all of them pass does the request switch to bit mode and store the
            // bit.
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (bytebuffer.Count > 0)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                throw new InvalidOperationException("Counter und Timer unterstützen keine Bit Adressierung");
            // With AllowMultipleBits false, one bit already buffered is enough to reject the call.
            if (!allowMultipleBits && bitbuffer.Count > 0)
                throw new InvalidOperationException("Nur Single-Bit zulässig");
            containsBits = true;
            bitbuffer.Add(value);
        }
        /// <summary>
        /// Append an array of bits to Databuffer
        /// </summary>
        /// <param name="value">boolean array for Databuffer</param>
        public void addBit(bool[] value)
        {
            // A null or empty array returns before any guard, even on a locked request or one
            // holding bytes.
            if (value == null || value.Length == 0)
                return;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (bytebuffer.Count > 0)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                throw new InvalidOperationException("Counter und Timer unterstützen keine Bit Adressierung");
            // Bits already buffered and the new ones are counted together. With AllowMultipleBits
            // false, a one-element array passes only on an empty bit buffer, and a two-element
            // array never passes.
            if (!allowMultipleBits && bitbuffer.Count + value.Length > 1)
                throw new InvalidOperationException("Nur Single-Bit zulässig");
            containsBits = true;
            // The bits are appended in array order after any bits already present.
            foreach (bool b in value)
                bitbuffer.Add(b);
        }
        /// <summary>
        /// Append a byte to Databuffer
        /// </summary>
        /// <param name="value">byte for Databuffer</param>
        public void addByte(byte value)
        {
            // inlen is the number of bytes this call adds. The Counter/Timer guard rejects a call
            // that would push the total past four: three bytes buffered plus one more gives 4 and
            // passes, a fifth byte throws.
            int inlen = 1;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("4 Bytes Buffer im Typ Counter oder Timer voll");
            bytebuffer.Add(value);
        }
        /// <summary>
        /// Append an array of bytes to Databuffer
        /// </summary>
        /// <param name="value">byte array for Databuffer</param>
        public void addByte(byte[] value)
        {
            // The whole array is checked against the four-byte limit before anything is appended,
            // so an oversized array leaves the buffer unchanged.
            if (value == null || value.Length == 0)
                return;
            int inlen = value.Length;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            bytebuffer.AddRange(value);
        }
        /// <summary>
        /// Append a word to Databuffer
        /// </summary>
        /// <param name="value">word for Databuffer</param>
        public void addWord(ushort value)
        {
            // BitConverter yields the host byte order; on a little-endian host 0x1234 comes out as
            // 34 12, and the reverse appends 12 34.
            int inlen = 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            byte[] temp = BitConverter.GetBytes(value);
            Array.Reverse(temp);
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of words to Databuffer
        /// </summary>
        /// <param name="value">word array for Databuffer</param>
        public void addWord(ushort[] value)
        {
            if (value == null || value.Length == 0)
                return;
            // The size check covers two bytes per element for the whole array up front. Each
            // element is then reversed and appended on its own, so the words follow one another in
            // the same order as the array.
            int inlen = value.Length * 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (ushort v in value)
            {
                byte[] temp = BitConverter.GetBytes(v);
                Array.Reverse(temp);
                bytebuffer.AddRange(temp);
            }
        }
        /// <summary>
        /// Append a doubleword to Databuffer
        /// </summary>
        /// <param name="value">doubleword for Databuffer</param>
        public void addDWord(uint value)
        {
            // Four bytes per value: 0x01020304 comes from BitConverter as 04 03 02 01 on a
            // little-endian host and is appended as 01 02 03 04. On a Counter or Timer region this
            // fits only into an empty buffer.
            int inlen = 4;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            byte[] temp = BitConverter.GetBytes(value);
            Array.Reverse(temp);
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of doublewords to Databuffer
        /// </summary>
        /// <param name="value">doubleword array for Databuffer</param>
        public void addDWord(uint[] value)
        {
            if (value == null || value.Length == 0)
                return;
            // Needs four bytes per element. On a Counter or Timer region only a one-element array
            // on an empty buffer passes the size check.
            int inlen = value.Length * 4;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (uint v in value)
            {
                byte[] temp = BitConverter.GetBytes(v);
                Array.Reverse(temp);
                bytebuffer.AddRange(temp);
            }
        }
        /// <summary>
        /// Append an int to Databuffer
        /// </summary>
        /// <param name="value">int for Databuffer</param>
        public void addInt(short value)
        {
            // Negative values keep their two's-complement bit pattern, so -2 is appended as FF FE.
            int inlen = 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            byte[] temp = BitConverter.GetBytes(value);
            Array.Reverse(temp);
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of ints to Databuffer
        /// </summary>
        /// <param name="value">int array for Databuffer</param>
        public void addInt(short[] value)
        {
            if (value == null || value.Length == 0)
                return;
            // Same layout as the single overload, two bytes per element, with the whole array
            // checked against the Counter/Timer limit before the first element is written.
            int inlen = value.Length * 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (short v in value)
            {
                byte[] temp = BitConverter.GetBytes(v);
                Array.Reverse(temp);
                bytebuffer.AddRange(temp);
            }
        }
        /// <summary>
        /// Append an dint to Databuffer
        /// </summary>
        /// <param name="value">dint for Databuffer</param>
        public void addDInt(int value)
        {
            // addTIME routes through this method, so these guards also apply to TIME values. -1 is
            // appended as FF FF FF FF.
            int inlen = 4;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            byte[] temp = BitConverter.GetBytes(value);
            Array.Reverse(temp);
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of dints to Databuffer
        /// </summary>
        /// <param name="value">dint array for Databuffer</param>
        public void addDInt(int[] value)
        {
            if (value == null || value.Length == 0)
                return;
            // Four bytes per element, written in array order, each reversed on its own.
            int inlen = value.Length * 4;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (int v in value)
            {
                byte[] temp = BitConverter.GetBytes(v);
                Array.Reverse(temp);
                bytebuffer.AddRange(temp);
            }
        }

        /// <summary>
        /// Append a real to Databuffer
        /// </summary>
        /// <param name="value">real for Databuffer</param>
        public void addReal(float value)
        {
            // The four IEEE 754 single-precision bytes are reversed like an integer. 1.0f, which
            // BitConverter gives as 00 00 80 3F on a little-endian host, is appended as 3F 80 00
            // 00.
            int inlen = 4;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            byte[] temp = BitConverter.GetBytes(value);
            Array.Reverse(temp);
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of reals to Databuffer
        /// </summary>
        /// <param name="value">real array for Databuffer</param>
        public void addReal(float[] value)
        {
            if (value == null || value.Length == 0)
                return;
            // Each float is converted and reversed on its own, so the array lands as consecutive
            // four-byte values.
            int inlen = value.Length * 4;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (float v in value)
            {
                byte[] temp = BitConverter.GetBytes(v);
                Array.Reverse(temp);
                bytebuffer.AddRange(temp);
            }
        }

        /// <summary>
        /// Append a BCD8 to Databuffer
        /// </summary>
        /// <param name="value">BCD8 for Databuffer</param>
        public void addBCD8(byte value)
        {
            // The guards run first, then the range check. The decimal text of the value is parsed
            // as hexadecimal, so each decimal digit becomes one nibble: 42 becomes "42", which
            // gives 0x42.
            int inlen = 1;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            // Anything above 99 is rejected because two decimal digits fill one byte.
            if (value > 99 || value < 0)
                throw new Exception("Bereich ist zwischen -8 und 7");
            // Parsed as hex, "99" is 0x99. After widening to short, temp[0] is the low byte on a
            // little-endian host, and that byte holds the whole result.
            byte[] temp = BitConverter.GetBytes((short)byte.Parse(value.ToString(), NumberStyles.HexNumber));
            bytebuffer.Add(temp[0]);
        }
        /// <summary>
        /// Append an array of BCD8s to Databuffer
        /// </summary>
        /// <param name="value">BCD8 array for Databuffer</param>
        public void addBCD8(byte[] value)
        {
            // The combined size is checked up front, but each element's range is checked inside
            // the loop. A bad element at index 2 throws after the first two BCD bytes have already
            // been appended.
            if (value == null || value.Length == 0)
                return;
            int inlen = value.Length;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (byte v in value)
            {
                if (v > 99 || v < 0)
                    throw new Exception("Bereich ist zwischen -8 und 7");
                byte[] temp = BitConverter.GetBytes((short)byte.Parse(v.ToString(), NumberStyles.HexNumber));
                bytebuffer.Add(temp[0]);
            }
        }
        /// <summary>
        /// Append a BCD16 to Databuffer
        /// </summary>
        /// <param name="value">BCD16 for Databuffer</param>
        public void addBCD16(short value)
        {
            // 1234 becomes "1234", parsed as hex to 0x1234, which is appended as 12 34 after the
            // reverse. Values above 9999 throw because four decimal digits fill two bytes.
            int inlen = 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            if (value > 9999 || value < 0)
                throw new Exception("Bereich ist zwischen -3276 und 1267");
            byte[] temp = BitConverter.GetBytes(short.Parse(value.ToString(), NumberStyles.HexNumber));
            Array.Reverse(temp);
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of BCD16s to Databuffer
        /// </summary>
        /// <param name="value">BCD16 array for Databuffer</param>
        public void addBCD16(short[] value)
        {
            if (value == null || value.Length == 0)
                return;
            // As in the single overload, but the range check inside the loop means earlier
            // elements stay appended when a later one is out of range.
            int inlen = value.Length * 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (short v in value)
            {
                if (v > 9999 || v < 0)
                    throw new Exception("Bereich ist zwischen -3276 und 1267");
                byte[] temp = BitConverter.GetBytes(short.Parse(v.ToString(), NumberStyles.HexNumber));
                Array.Reverse(temp);
                bytebuffer.AddRange(temp);
            }
        }
        /// <summary>
        /// Append a BCD32 to Databuffer
        /// </summary>
        /// <param name="value">BCD32 for Databuffer</param>
        public void addBCD32(int value)
        {
            // Eight decimal digits fill four bytes: 12345678 becomes 0x12345678 and is appended as
            // 12 34 56 78. Values above 99999999 throw.
            int inlen = 4;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            if (value > 99999999 || value < 0)
                throw new Exception("Bereich ist zwischen -21474836 und 12676890");
            byte[] temp = BitConverter.GetBytes(int.Parse(value.ToString(), NumberStyles.HexNumber));
            Array.Reverse(temp);
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of BCD32s to Databuffer
        /// </summary>
        /// <param name="value">BCD32 array for Databuffer</param>
        public void addBCD32(int[] value)
        {
            if (value == null || value.Length == 0)
                return;
            // Four bytes per element. A range failure inside the loop leaves the elements before
            // it in the buffer.
            int inlen = value.Length * 4;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (int v in value)
            {
                if (v > 99999999 || v < 0)
                    throw new Exception("Bereich ist zwischen -21474836 und 12676890 ");
                byte[] temp = BitConverter.GetBytes(int.Parse(v.ToString(), NumberStyles.HexNumber));
                Array.Reverse(temp);
                bytebuffer.AddRange(temp);
            }
        }
        /// <summary>
        /// Append a BCD64 to Databuffer
        /// </summary>
        /// <param name="value">BCD64 for Databuffer</param>
        public void addBCD64(long value)
        {
            // inlen is 8, so on a Counter or Timer region this call exceeds the four-byte limit
            // and throws whatever the buffer holds. Up to sixteen decimal digits fit, and 1234 is
            // appended as 00 00 00 00 00 00 12 34.
            int inlen = 8;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            if (value > 9999999999999999 || value < 0)
                throw new Exception("Bereich ist zwischen -922337203685477588 und 756992036854775807");
            byte[] temp = BitConverter.GetBytes(long.Parse(value.ToString(), NumberStyles.HexNumber));
            Array.Reverse(temp);
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of BCD64s to Databuffer
        /// </summary>
        /// <param name="value">BCD64 array for Databuffer</param>
        public void addBCD64(long[] value)
        {
            if (value == null || value.Length == 0)
                return;
            // Eight bytes per element. On a Counter or Timer region even a one-element array fails
            // the size check.
            int inlen = value.Length * 8;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (long v in value)
            {
                if (v > 9999999999999999 || v < 0)
                    throw new Exception("Bereich ist zwischen 922337203685477588 und 756992036854775807 ");
                byte[] temp = BitConverter.GetBytes(long.Parse(v.ToString(), NumberStyles.HexNumber));
                Array.Reverse(temp);
                bytebuffer.AddRange(temp);
            }
        }

        /// <summary>
        /// Append a date_and_time to Databuffer
        /// </summary>
        /// <param name="value">date_and_time for Databuffer</param>
        public void addDATE_AND_TIME(DateTime value)
        {
            // Builds eight bytes: BCD year, month, day, hour, minute and second, then the first
            // two millisecond digits, then the last millisecond digit in the high nibble with the
            // weekday in the low nibble. inlen is 8, so a Counter or Timer region rejects it.
            int inlen = 8;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Buffer von Typ Counter oder Timer");

            byte[] tmp;
            byte[] temp = new byte[8];
            int year;
            year = value.Year;
            // The clamp or the range check runs on the full four-digit year before it is shortened
            // to two digits.
            if (ignoreYearOutOfRange)
            {
                if (year < 1990) year = 1990;
                else if (year > 2089) year = 2089;
            }
            else
            {
                if (year < 1990 || year > 2089)
                    throw new Exception("Jahr muss zwischen 1990 und 2089 liegen");
            }
            // Years 1990..1999 map to 90..99 and 2000..2089 to 0..89, so the two-digit year is
            // unique within the range. 1995 becomes 95, written as 0x95; 2023 becomes 23, written
            // as 0x23.
            if (year < 2000)
                year = year - 1900;
            else
                year = year - 2000;
            // Each field uses the decimal-text-as-hex step: month 12 becomes 0x12, minute 7
            // becomes 0x07.
            tmp = BitConverter.GetBytes((short)byte.Parse(year.ToString(), NumberStyles.HexNumber));
            temp[0] = tmp[0];
            int month = value.Month;
            tmp = BitConverter.GetBytes((short)byte.Parse(month.ToString(), NumberStyles.HexNumber));
            temp[1] = tmp[0];
            int day = value.Day;
            tmp = BitConverter.GetBytes((short)byte.Parse(day.ToString(), NumberStyles.HexNumber));
            temp[2] = tmp[0];
            int hour = value.Hour;
            tmp = BitConverter.GetBytes((short)byte.Parse(hour.ToString(), NumberStyles.HexNumber));
            temp[3] = tmp[0];
            int minute = value.Minute;
            tmp = BitConverter.GetBytes((short)byte.Parse(minute.ToString(), NumberStyles.HexNumber));
            temp[4] = tmp[0];
            int second = value.Second;
            tmp = BitConverter.GetBytes((short)byte.Parse(second.ToString(), NumberStyles.HexNumber));
            temp[5] = tmp[0];
            int msmore = value.Millisecond;
            // D3 pads the milliseconds to three digits so the split is at a fixed position. 45 ms
            // becomes "045", whose first two digits "04" give 0x04.
            tmp = BitConverter.GetBytes((short)byte.Parse(msmore.ToString("D3").Substring(0, 2).ToString(), NumberStyles.HexNumber));
            temp[6] = tmp[0];
            int mslow = value.Millisecond;
            // The last millisecond digit is parsed as decimal and multiplied by 16 to move it into
            // the high nibble. DayOfWeek + 1 is then added, so Sunday is 1 and Saturday 7; 123 ms
            // on a Wednesday gives 3 * 16 + 4 = 0x34.
            tmp = BitConverter.GetBytes((short)((byte)(byte.Parse(mslow.ToString("D3").Substring(2, 1).ToString()) * 8 * 2) + (byte)((int)value.DayOfWeek + 1)));
            temp[7] = tmp[0];
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of date_and_times to Databuffer
        /// </summary>
        /// <param name="value">date_and_time array for Databuffer</param>
        public void addDATE_AND_TIME(DateTime[] value)
        {
            // All 8 * n bytes are checked against the Counter/Timer limit before the loop. A year
            // outside 1990..2089 without clamping still throws inside the loop, after the earlier
            // dates were appended.
            if (value == null || value.Length == 0)
                return;
            byte[] tmp;
            byte[] temp;
            int year;
            int inlen = value.Length * 8;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Buffer von Typ Counter oder Timer");
            foreach (DateTime v in value)
            {
                // A fresh eight-byte array per element, so each date is built independently before
                // it is appended.
                temp = new byte[8];
                year = v.Year;
                if (ignoreYearOutOfRange)
                {
                    if (year < 1990) year = 1990;
                    else if (year > 2089) year = 2089;
                }
                else
                {
                    if (year < 1990 || year > 2089)
                        throw new Exception("Jahr muss zwischen 1990 und 2089 liegen");
                }
                if (year < 2000)
                    year = year - 1900;
                else
                    year = year - 2000;
                tmp = BitConverter.GetBytes((short)byte.Parse(year.ToString(), NumberStyles.HexNumber));
                temp[0] = tmp[0];
                int month = v.Month;
                tmp = BitConverter.GetBytes((short)byte.Parse(month.ToString(), NumberStyles.HexNumber));
                temp[1] = tmp[0];
                int day = v.Day;
                tmp = BitConverter.GetBytes((short)byte.Parse(day.ToString(), NumberStyles.HexNumber));
                temp[2] = tmp[0];
                int hour = v.Hour;
                tmp = BitConverter.GetBytes((short)byte.Parse(hour.ToString(), NumberStyles.HexNumber));
                temp[3] = tmp[0];
                int minute = v.Minute;
                tmp = BitConverter.GetBytes((short)byte.Parse(minute.ToString(), NumberStyles.HexNumber));
                temp[4] = tmp[0];
                int second = v.Second;
                tmp = BitConverter.GetBytes((short)byte.Parse(second.ToString(), NumberStyles.HexNumber));
                temp[5] = tmp[0];
                int msmore = v.Millisecond;
                tmp = BitConverter.GetBytes((short)byte.Parse(msmore.ToString("D3").Substring(0, 2).ToString(), NumberStyles.HexNumber));
                temp[6] = tmp[0];
                int mslow = v.Millisecond;
                tmp = BitConverter.GetBytes((short)((byte)(byte.Parse(mslow.ToString("D3").Substring(2, 1).ToString()) * 8 * 2) + (byte)((int)v.DayOfWeek + 1)));
                temp[7] = tmp[0];
                bytebuffer.AddRange(temp);
            }
        }
        /// <summary>
        /// Append an S5TIME to Databuffer
        /// </summary>
        /// <param name="value">S5TIME for Databuffer</param>
        public void addS5TIME(TimeSpan value)
        {
            // Encodes a duration as a time base plus a three-digit BCD count. Byte 0 holds base *
            // 10 plus the hundreds digit of the count, and byte 1 holds its tens and units, both
            // converted with the decimal-text-as-hex step.
            int inlen = 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            byte[] temp;
            temp = new byte[2];
            byte hs = 0;
            int res = 0;
            // The branches are tried in order. Under 10 ms, negative spans included, gives base 0
            // and count 0. 10..9990 ms counts 10 ms units with base 0. Above 9990 ms up to 99900
            // ms counts 100 ms units with base 1. Above that up to 999 s counts seconds with base
            // 2. Above 999 s up to 9990 s counts 10 s units with base 3. Anything longer gives
            // base 3 and count 0.
            if (value.TotalMilliseconds < 10)
            {
                hs = 0;
            }
            else if (value.TotalMilliseconds >= 10 && value.TotalMilliseconds <= 9990)
            {
                hs = 0;
                res = (int)value.TotalMilliseconds / 10;
            }
            else if (value.TotalMilliseconds >= 100 && value.TotalMilliseconds <= 99900)
            {
                hs = 1;
                res = (int)value.TotalMilliseconds / 100;
            }
            else if (value.TotalSeconds >= 1 && value.TotalSeconds <= 999)
            {
                hs = 2;
                res = (int)value.TotalSeconds;
            }
            else if (value.TotalSeconds >= 10 && value.TotalSeconds <= 9990)
            {
                hs = 3;
                res = (int)value.TotalSeconds / 10;
            }
            else
            {
                hs = 3;
            }
            byte[] tmp;
            // 2500 ms takes the 10 ms branch with count 250: byte 0 is 0 * 10 + 2, giving 0x02,
            // and byte 1 is 50, giving 0x50. 120 s takes the seconds branch with base 2 and count
            // 120: byte 0 is 21, giving 0x21, and byte 1 is 20, giving 0x20.
            tmp = BitConverter.GetBytes((short)byte.Parse((hs * 10 + res / 100).ToString(), NumberStyles.HexNumber));
            temp[0] = tmp[0];
            tmp = BitConverter.GetBytes((short)byte.Parse((res % 100).ToString(), NumberStyles.HexNumber));
            temp[1] = tmp[0];
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of  S5TIMEs to Databuffer
        /// </summary>
        /// <param name="value">S5TIME array for Databuffer</param>
        public void addS5TIME(TimeSpan[] value)
        {
            // Same encoding per element, with two bytes per element checked against the
            // Counter/Timer limit before the loop.
            if (value == null || value.Length == 0)
                return;
            byte hs;
            int res;
            int inlen = value.Length * 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (TimeSpan v in value)
            {
                byte[] temp;
                temp = new byte[2];
                // Base and count are reset for every element so a short span does not inherit the
                // previous element's count.
                hs = 0;
                res = 0;
                if (v.TotalMilliseconds < 10)
                {
                    hs = 0;
                }
                else if (v.TotalMilliseconds >= 10 && v.TotalMilliseconds <= 9990)
                {
                    hs = 0;
                    res = (int)v.TotalMilliseconds / 10;
                }
                else if (v.TotalMilliseconds >= 100 && v.TotalMilliseconds <= 99900)
                {
                    hs = 1;
                    res = (int)v.TotalMilliseconds / 100;
                }
                else if (v.TotalSeconds >= 1 && v.TotalSeconds <= 999)
                {
                    hs = 2;
                    res = (int)v.TotalSeconds;
                }
                else if (v.TotalSeconds >= 10 && v.TotalSeconds <= 9990)
                {
                    hs = 3;
                    res = (int)v.TotalSeconds / 10;
                }
                else
                {
                    hs = 3;
                }
                int t = hs * 10 + res / 100;
                byte[] tmp;
                tmp = BitConverter.GetBytes((short)byte.Parse(t.ToString(), NumberStyles.HexNumber));
                temp[0] = tmp[0];
                t = res % 100;
                tmp = BitConverter.GetBytes((short)byte.Parse(t.ToString(), NumberStyles.HexNumber));
                temp[1] = tmp[0];
                bytebuffer.AddRange(temp);
            }
        }
        /// <summary>
        /// Append a TIME_OF_DAY to Databuffer
        /// </summary>
        /// <param name="value">TIME_OF_DAY for Databuffer</param>
        public void addTIME_OF_DAY(TimeSpan value)
        {
            // Milliseconds since midnight as a 32-bit count, most significant byte first. The
            // remainder wraps spans of a day or more, so 25 h is stored as 1 h: 3600000 is 00 36
            // EE 80. Convert.ToUInt32 rounds the double to the nearest integer and throws
            // OverflowException for a span that rounds below zero.
            int inlen = 4;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            uint wert = Convert.ToUInt32(value.TotalMilliseconds % (24 * 60 * 60 * 1000));
            byte[] temp = new byte[4];
            // Each (byte) cast keeps the low eight bits of its quotient, so the four divisions
            // pick out bytes 3, 2, 1 and 0 of wert.
            temp[0] = (byte)(wert / (256 * 256 * 256));
            temp[1] = (byte)(wert / (256 * 256));
            temp[2] = (byte)(wert / (256));
            temp[3] = (byte)(wert);
            bytebuffer.AddRange(temp);
        }
        /// <summary>
        /// Append an array of  TIME_OF_DAYs to Databuffer
        /// </summary>
        /// <param name="value">TIME_OF_DAY array for Databuffer</param>
        public void addTIME_OF_DAY(TimeSpan[] value)
        {
            // Four bytes per element, each time of day reduced modulo one day on its own.
            if (value == null || value.Length == 0)
                return;
            int inlen = value.Length * 4;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Array paßt nicht in 4 Bytes Buffer von Typ Counter oder Timer");
            foreach (TimeSpan t in value)
            {
                uint wert = Convert.ToUInt32(t.TotalMilliseconds % (24 * 60 * 60 * 1000));
                byte[] temp = new byte[4];
                temp[0] = (byte)(wert / (256 * 256 * 256));
                temp[1] = (byte)(wert / (256 * 256));
                temp[2] = (byte)(wert / (256));
                temp[3] = (byte)(wert);
                bytebuffer.AddRange(temp);
            }
        }
        /// <summary>
        /// Append a TIME to Databuffer
        /// </summary>
        /// <param name="value">TIME for Databuffer</param>
        public void addTIME(TimeSpan value)
        {
            // The millisecond count, truncated toward zero, goes through addDInt, which applies
            // the lock, bit-mode and Counter/Timer checks. 1.5 s becomes 1500 and is appended as
            // 00 00 05 DC.
            addDInt((int)value.TotalMilliseconds);
        }
        /// <summary>
        /// Append an array of  TIMEs to Databuffer
        /// </summary>
        /// <param name="value">TIME array for Databuffer</param>
        public void addTIME(TimeSpan[] value)
        {
            // Each element goes through addDInt separately. A Counter/Timer overflow or a lock is
            // therefore detected per element, and elements already written stay appended.
            if (value == null || value.Length == 0)
                return;
            foreach (TimeSpan t in value)
                addDInt((int)t.TotalMilliseconds);
        }
        /// <summary>
        /// Append a DATE to Databuffer
        /// </summary>
        /// <param name="value">DATE for Databuffer</param>
        public void addDATE(DateTime value)
        {
            // A WORD holding whole days since 1990-01-01, with fractions truncated: 1990-01-02
            // 18:00 is 1.75 days, which gives 1. Earlier dates throw ArgumentException before
            // addWord runs its guards.
            if (value < new DateTime(1990,1,1))
                throw new ArgumentException("DATETIME muss größer als 01.01.1990");
            addWord((ushort)value.Subtract(new DateTime(1990, 1, 1)).TotalDays);
        }
        /// <summary>
        /// Append an array of  DATEs to Databuffer
        /// </summary>
        /// <param name="value">DATE array for Databuffer</param>
        public void addDATE(DateTime[] value)
        {
            // Each date is checked and written in turn, so a date before 1990 in the middle of the
            // array throws after the earlier ones were appended.
            if (value == null || value.Length == 0)
                return;
            foreach (DateTime d in value)
            {
                if (d < new DateTime(1990, 1, 1))
                    throw new ArgumentException("DATETIME muss größer als 01.01.1990");
                addWord((ushort)d.Subtract(new DateTime(1990, 1, 1)).TotalDays);
            }
        }

        /// <summary>
        /// Append a String to a Databuffer
        /// </summary>
        /// <param name="value">String for Databuffer</param>
        public void addString(string value)
        {
            // Appends the raw encoded bytes with no length header, so consecutive strings run
            // together in the buffer. Encoding happens before the guards, so the Counter/Timer
            // limit is compared with encoded bytes, not characters.
            if (value == null || value.Length == 0)
                return;
            byte[] bytes = defaultEncoding.GetBytes(value);
            int inlen = bytes.Length;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Buffer von Typ Counter oder Timer");
            bytebuffer.AddRange(bytes);
        }
        /// <summary>
        /// Append a String to a Databuffer
        /// </summary>
        /// <param name="value">String for Databuffer</param>
        /// <param name="CodePage">Encodingtype</param>
        /// <param name="FallBackToCurrentCodepage">falls ein Fehler auftritt, wird versucht, mit dem akutuellen Encoding zu encoden</param>
        public void addString(string value, int CodePage, bool FallBackToCurrentCodepage)
        {
            // Only EncoderFallbackException leads to the fallback path. Exceptions from
            // Encoding.GetEncoding for an unavailable code page are not caught here.
            if (value == null || value.Length == 0)
                return;

            byte[] bytes;
            try
            {
                bytes = Encoding.GetEncoding(CodePage).GetBytes(value);
            }
            catch (EncoderFallbackException e)
            {
                // With fallback enabled the request's own encoding is used instead; otherwise the
                // caught exception is thrown again.
                if (FallBackToCurrentCodepage)
                    bytes = defaultEncoding.GetBytes(value);
                    else
                    throw e;
            }

            // The guards run only after encoding succeeds, so a lock or bit-mode conflict is
            // reported after any encoding error.
            int inlen = bytes.Length;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Buffer von Typ Counter oder Timer");
            bytebuffer.AddRange(bytes);
        }
        /// <summary>
        /// Append a String to a Databuffer
        /// </summary>
        /// <param name="value">String for Databuffer</param>
        /// <param name="CodePageName">Encodingname</param>
        /// <param name="FallBackToCurrentCodepage">falls ein Fehler auftritt, wird versucht, mit dem akutuellen Encoding zu encoden</param>
        public void addString(string value, string CodePageName, bool FallBackToCurrentCodepage)
        {
            // Same flow as the code-page overload, but the encoding is looked up by name. An
            // unknown name throws from GetEncoding and is not caught by this handler.
            if (value == null || value.Length == 0)
                return;

            byte[] bytes;
            try
            {
                bytes = Encoding.GetEncoding(CodePageName).GetBytes(value);
            }
            catch (EncoderFallbackException e)
            {
                if (FallBackToCurrentCodepage)
                    bytes = defaultEncoding.GetBytes(value);
                else
                    throw e;
            }

            int inlen = bytes.Length;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Buffer von Typ Counter oder Timer");
            bytebuffer.AddRange(bytes);
        }
        /// <summary>
        /// Append a String to a Databuffer
        /// </summary>
        /// <param name="value">String for Databuffer</param>
        /// <param name="culture">trans codepage from cultureinfo</param>
        /// <param name="FallBackToCurrentCulture">falls ein Fehler auftritt, wird versucht, mit dem akutuellen Encoding zu encoden</param>
        public void addString(string value, CultureInfo culture, bool FallBackToCurrentCulture)
        {
            // The culture's ANSI code page selects the encoding. A null culture throws
            // NullReferenceException inside the try, which this handler does not catch.
            if (value == null || value.Length == 0)
                return;

            byte[] bytes;
            try
            {
                bytes = Encoding.GetEncoding(culture.TextInfo.ANSICodePage).GetBytes(value);
            }
            catch (EncoderFallbackException e)
            {
                    if (FallBackToCurrentCulture)
                        bytes = defaultEncoding.GetBytes(value);
                    else
                        throw e;
            }

            int inlen = bytes.Length;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Buffer von Typ Counter oder Timer");
            bytebuffer.AddRange(bytes);
        }

        /// <summary>
        /// Append a String to Databuffer to use in SFBs
        /// </summary>
        /// <param name="value">String for Databuffer</param>
        public void addS7String(string value)
        {
            // Writes a two-byte header, then the encoded bytes, then sets the lock. The string is
            // therefore the last data in the request unless SetLocked(false) lifts the lock. It
            // may follow other bytes, which are not checked here.
            if (value == null || value.Length == 0)
                return;

            byte[] bytes = defaultEncoding.GetBytes(value);
            // The two header bytes count toward the Counter/Timer limit, so even a one-byte string
            // needs three bytes.
            int inlen = bytes.Length + 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Buffer von Typ Counter oder Timer");
            // The 254 limit applies to the character count of value and runs after the
            // Counter/Timer check, before anything is appended. "AB" in a single-byte encoding
            // appends 02 02 41 42.
            if (value.Length > 254)
                throw new ArgumentException("String zu lang");
            // Both header bytes are filled from the encoded length of the string.
            bytebuffer.Add((byte)bytes.Length);
            bytebuffer.Add((byte)bytes.Length);
            bytebuffer.AddRange(bytes);
            // Setting the lock last means a rejected call leaves the request unlocked.
            newS7String = true;
        }
        /// <summary>
        /// Append a String to Databuffer to use in SFBs
        /// </summary>
        /// <param name="value">String for Databuffer</param>
        /// <param name="CodePage">Encodingtype</param>
        /// <param name="FallBackToCurrentCodepage">falls ein Fehler auftritt, wird versucht, mit dem akutuellen Encoding zu encoden</param>
        public void addS7String(string value, int CodePage, bool FallBackToCurrentCodepage)
        {
            // Same header layout and lock as the default-encoding overload. Only
            // EncoderFallbackException triggers the fallback to the request's encoding.
            if (value == null || value.Length == 0)
                return;

            byte[] bytes;
            try
            {
                bytes = Encoding.GetEncoding(CodePage).GetBytes(value);
            }
            catch (EncoderFallbackException e)
            {
                if (FallBackToCurrentCodepage)
                    bytes = defaultEncoding.GetBytes(value);
                else
                    throw e;
            }

            // The size includes the two header bytes, computed from the bytes produced by
            // whichever encoding succeeded.
            int inlen = bytes.Length + 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Buffer von Typ Counter oder Timer");
            if (value.Length > 254)
                throw new ArgumentException("String zu lang");
            bytebuffer.Add((byte)bytes.Length);
            bytebuffer.Add((byte)bytes.Length);
            bytebuffer.AddRange(bytes);
            newS7String = true;
        }
        /// <summary>
        /// Append a String to Databuffer to use in SFBs
        /// </summary>
        /// <param name="value">String for Databuffer</param>
        /// <param name="CodePageName">Encodingname</param>
        /// <param name="FallBackToCurrentCodepage">falls ein Fehler auftritt, wird versucht, mit dem akutuellen Encoding zu encoden</param>
        public void addS7String(string value, string CodePageName, bool FallBackToCurrentCodepage)
        {
            // Unlike the other string overloads, this catch takes any exception from GetEncoding
            // or GetBytes, so an unknown encoding name also falls back when
            // FallBackToCurrentCodepage is true. Otherwise the original exception is rethrown.
            if (value == null || value.Length == 0)
                return;

            byte[] bytes;
            try
            {
                bytes = Encoding.GetEncoding(CodePageName).GetBytes(value);
            }
            catch
            {
                if (FallBackToCurrentCodepage)
                    bytes = defaultEncoding.GetBytes(value);
                else
                    throw;
            }

            int inlen = bytes.Length + 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Buffer von Typ Counter oder Timer");
            if (value.Length > 254)
                throw new ArgumentException("String zu lang");
            bytebuffer.Add((byte)bytes.Length);
            bytebuffer.Add((byte)bytes.Length);
            bytebuffer.AddRange(bytes);
            newS7String = true;
        }
        /// <summary>
        /// Append a String to Databuffer to use in SFBs
        /// </summary>
        /// <param name="value">String for Databuffer</param>
        /// <param name="culture">trans codepage from cultureinfo</param>
        /// <param name="FallBackToCurrentCulture">falls ein Fehler auftritt, wird versucht, mit dem akutuellen Encoding zu encoden</param>
        public void addS7String(string value, CultureInfo culture, bool FallBackToCurrentCulture)
        {
            // The culture's ANSI code page selects the encoding, with the same header, length
            // limit and lock as the other S7 string overloads.
            if (value == null || value.Length == 0)
                return;

            byte[] bytes;
            try
            {
                bytes = Encoding.GetEncoding(culture.TextInfo.ANSICodePage).GetBytes(value);
            }
            catch (EncoderFallbackException e)
            {
                // Only an encoder fallback failure is caught; other exceptions from the lookup or
                // from a null culture propagate.
                if (FallBackToCurrentCulture)
                    bytes = defaultEncoding.GetBytes(value);
                else
                    throw e;
            }

            int inlen = bytes.Length + 2;
            if (newS7String==true)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (containsBits)
                throw new InvalidOperationException("Buffer bereits belegt");
            if (region.Equals(eRegion.Counter) || region.Equals(eRegion.Timer))
                if (bytebuffer.Count + inlen > 4)
                    throw new InvalidOperationException("Paßt nicht in 4 Buffer von Typ Counter oder Timer");
            if (value.Length > 254)
                throw new ArgumentException("String zu lang");
            bytebuffer.Add((byte)bytes.Length);
            bytebuffer.Add((byte)bytes.Length);
            bytebuffer.AddRange(bytes);
            newS7String = true;
        }

        /// <summary>
        /// Produces text such as "WriteDataRequest: requesting 6 byte(s) of type DataBlock from DB
        /// 10 from StartAddress 20". In bit mode it reports the bit count and appends ".Bit", for
        /// example "from StartAddress 20.3".
        /// </summary>
        public override string ToString()
        {
            StringBuilder stb = new StringBuilder();

            stb.Append(GetType().Name);
            stb.Append(": ");
            stb.Append("requesting ");
            // The mode flag, not the buffer contents, decides whether bits or bytes are counted.
            if (IsBitMode())
            {
                stb.Append(bitbuffer.Count.ToString());
                stb.Append(' ');
                stb.Append("bit(s)");
            }
            else
            {
                stb.Append(bytebuffer.Count.ToString());
                stb.Append(' ');
                stb.Append("byte(s)");
            }
            stb.Append(" of type ");
            stb.Append(region.ToString());
            // The DB number is printed only for the DataBlock region, matching the constructors,
            // which zero it for every other region.
            if (region.Equals(eRegion.DataBlock))
            {
                stb.Append(" from DB ");
                stb.Append(db.ToString());
            }
            stb.Append(" from StartAddress ");
            stb.Append(staddress.ToString());
            if (IsBitMode())
            {
                stb.Append(".");
                stb.Append(Bit.ToString());
            }

            return String.Format(CultureInfo.InvariantCulture, stb.ToString());
        }
    }
}
