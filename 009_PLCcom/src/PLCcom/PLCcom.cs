/*
 * Declares the library's enums for data types, communication modes, memory regions, PLC models,
 * optimization, block types, logging, baud rates and performance, together with three public
 * types. WriteDataResult takes its address fields, tag, guid and encoding from a WriteDataRequest
 * when it is built; the written data buffer is attached afterwards through an internal setter.
 * WritePLCBlockRequest wraps a raw MC7 block buffer and parses it into an MC7BlockInfo. Its first
 * constructor also writes the requested block type and number into bytes 5 to 7 of the caller's
 * array. The authentication class keeps a serial and a user name in internal static fields and
 * gets its licence message from the ByteReader singleton.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Globalization;
namespace PLCcom
{
    public enum eDataType // Enthält die von dieser Library unterstützen Datentypen
    {
        /// <summary>
        /// The codes run without gaps from 0x00 to 0x13, so each member has its own code.
        /// </summary>
        BIT = 0x00,//System.Boolean
        BYTE = 1,  //System.Byte
        INT = 2,   //System.Int16
        DINT = 3,  //System.Int32
        WORD = 4,  //System.UInt16
        DWORD = 5, //System.UInt32
        REAL = 6,  //System.Single
        RAWDATA = 7,  //System.Byte[]
        BCD8 = 8,  //System.Byte
        BCD16 = 9, //System.Int16
        BCD32 = 0x0A, //System.Int32
        BCD64 = 0x0B,
        DATETIME = 0x0C, //System.DateTime Datatype DTL
        S5TIME = 0x0D,   //System.TimeSpan Datatype S5TIME 0514_C34B(h) entspricht 2:46,5(h)
        STRING = 0x0E, //System.String
        S7_STRING = 0x0F, //System.String
        TIME = 0x10,  //System.UInt32
        TIME_OF_DAY = 0x11,  //System.UInt32
        DATE_AND_TIME = 0x12, // Datatype date and time BCD  6 byte
        DATE = 0x13  //System.UInt16  Datum im Format 2 Byte, 06.09.2001 = 2459
    }
    public enum eTypeOfCommunication
    {
        TCP = 0,
        MPI = 1,
        PPI = 2
    }
    public enum eOperationOrder // Diese Enum wird genutzt, um beim ausgleichen der unterschiedlichen Serials-Schnittstellenbaudraten wird bei von der PLCcomKlasse  die ReadWrite- oder WriteRead- Methode zu wählen
    {
        READ_BEVOR_WRITE,
        WRITE_BEVOR_READ
    }
    public enum eRegion
    {
        DataBlock,
        Instance_DataBlock,
        Flags_Markers,
        Input,
        Output,
        Timer,
        Counter,
        Peripheral_IO,
        S7_200_SystemInfo,
        S7_200_System_Flags_Markers
    }
    public enum eConnectionState
    {
        undefiniend,
        closing,
        closed,
        connecting,
        connected 
    }
    public enum ePLCType
    {                
        S7_300_400_compatibel,           
        S7_200_compatibel,
        S7_1200_compatibel,
        S7_1500_compatibel,
        WinAC_RTX_2010_compatibel,
        Logo0BA7_compatibel,
        Logo0BA8_compatibel,
        Logo0BA0_compatibel,
        Other
    }
    public enum eWriteOptimizationMode
    {
        NONE,
        CROSS_AREAS
    }
    public enum eReadOptimizationMode
    {
        NONE,
        AUTO,
        CROSS_AREAS,
        COMBINE_AREAS,
    }
    public enum eSpeed
    {
        Speed9k,
        Speed19k,
        Speed187k,
        Speed500k,
        Speed1500k,
        Speed45k,
        Speed93k
    }
    public enum eBlockType
    {
        /// <summary>
        /// The named block types are the character codes of '8' and 'A' to 'F'.
        /// WritePLCBlockRequest relies on this when it turns a type back into a single hex digit.
        /// </summary>
        undefiniend = -1,
        AllBlocks = -99,
        OB = 0x38, //56
        DB = 0x41, //65
        SDB = 0x42, //66
        FC = 0x43, //67
        SFC = 0x44,//68
        FB = 0x45, //69
        SFB = 0x46, //70
    }
    public enum eLogLevel
    {
        Information,
        Error,
        Trace,
        Debug,
        Warn
    }
    public enum eBaudrate
    {
        /// <summary>
        /// Each value equals the bit rate it names, so casting a member to int gives the rate
        /// itself.
        /// </summary>
        b9600 = 9600,
        b19200 = 19200,
        b38400 = 38400,
        b57600 = 57600,
        b115200 = 115200
    }
    public enum ePerformance
    {
        STANDARD = 5,
        FAST = 3,
        HIGHPERFORMANCE = 1
    }
    public class WriteDataResult : OperationResult
    {
        private Array m_buffer;
        private eRegion m_region;
        private int m_Db;
        private int m_startoffset;
        private byte m_bit;
        private object m_tag;
        private bool m_BitModeFlag;
        private Guid m_guid;
        /// <summary>
        /// This stays Encoding.Default only when the guid-only constructor is used; the request
        /// constructor replaces it with the request's encoding.
        /// </summary>
        private Encoding m_Encoding = Encoding.Default;
        /// <summary>
        /// Only the guid is set here. Region, DB, offset and bit keep their defaults (DataBlock, 0,
        /// 0, 0), and the tag and buffer stay null.
        /// </summary>
        internal WriteDataResult(Guid guid)
        {
            m_guid = guid;
        }
        internal WriteDataResult(WriteDataRequest WR)
        {
            m_region = WR.Region;
            m_Db = WR.DB;
            m_startoffset = WR.StartAddress;
            m_bit = WR.Bit;
            m_tag = WR.Tag;
            // Stores whether the request addressed a single bit, so ToString knows whether to
            // print the bit.
            m_BitModeFlag = WR.IsBitMode();
            m_guid = WR.GetRequestGuid();
            m_Encoding = WR.GetDefaultEncoding();
        }
        public Guid GetRequestGuid()
        {
            return m_guid;
        }
        public System.Text.Encoding GetDefaultEncoding()
        {
            return m_Encoding;
        }
        public eRegion GetRegion()
        {
            return m_region;
        }
        public int GetDB()
        {
            return m_Db;
           
        }
        public int GetStartAddress()
        {
            return m_startoffset;
        }
        public byte GetBit()
        {
            return m_bit;
        }
        public object GetTag()
        {
            return m_tag;
        }
        /// <summary>
        /// Returns null until SetWriteDataBuffer has been called.
        /// </summary>
        public Array GetWriteDataBuffer()
        {
            return m_buffer;
            
        }
        internal void SetWriteDataBuffer(Array Data)
        {
            m_buffer = Data;

        }
        /// <summary>
        /// For a DataBlock result with DB 5, offset 10 and bit 3 in bit mode, the text after the
        /// quality reads " -&gt; DataBlock DB: 5  Offset: 10.3". Other regions leave out the DB
        /// part.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Quality:");
            sb.Append(this.Quality.ToString());
            sb.Append(" -> ");
            sb.Append(this.m_region.ToString());

            if (this.m_region.Equals(eRegion.DataBlock))
            {
                sb.Append(" DB: ");
                sb.Append(this.m_Db.ToString());
            }

            sb.Append("  Offset: ");
            sb.Append(this.m_startoffset.ToString());
            if(m_BitModeFlag)
            {
                sb.Append('.');
                sb.Append(m_bit.ToString());
            }

            return string.Format(System.Globalization.CultureInfo.InvariantCulture, sb.ToString());
        }
    }
    public class WritePLCBlockRequest
    {
        private eBlockType m_RequestedBlockType = eBlockType.undefiniend;
        private int m_blocknumber = -1;
        private Byte[] m_Buffer;
        private MC7BlockInfo m_PLCBlock;
        /// <summary>
        /// The caller's array is changed in place and must hold at least 8 bytes, or the header
        /// writes throw IndexOutOfRangeException.
        /// </summary>
        public WritePLCBlockRequest(Byte[] buffer, eBlockType RequestedBlockType, int BlockNumber)
        {
            m_Buffer = buffer;
            m_PLCBlock = new MC7BlockInfo(buffer);
            m_blocknumber = BlockNumber;
            m_RequestedBlockType = RequestedBlockType;

            // The block type is cast to its character and parsed as one hex digit. For example, DB
            // = 0x41 gives 'A', so 10 is stored. The values undefiniend (-1) and AllBlocks (-99)
            // do not form a hex digit, so byte.Parse throws FormatException.
            buffer[5] = byte.Parse(((char)m_RequestedBlockType).ToString(), NumberStyles.HexNumber);
            // The block number is split high byte first. For example, 300 gives buffer[6] = 1 and
            // buffer[7] = 44. Numbers above 65535 lose their upper bits because the byte cast is
            // unchecked.
            buffer[6] = (byte)(m_blocknumber / 256);
            buffer[7] = (byte)(m_blocknumber % 256);
        }
        public WritePLCBlockRequest(byte[] buffer)
        {
            this.m_Buffer = buffer;
            m_PLCBlock = new MC7BlockInfo(buffer);
            // Unlike the other constructor, this one takes the type and number from the parsed
            // header and leaves the buffer as it is.
            this.m_blocknumber = this.m_PLCBlock.Header.BlockNumber;
            this.m_RequestedBlockType = this.m_PLCBlock.Header.BlockType;
        }
        public eBlockType RequestedBlockType
        { 
            get
            {
                return  m_RequestedBlockType;
            }
            private set
            { 
                m_RequestedBlockType = value;
            }
        }
        public int Blocknumber
        { 
            get
            {
                return this.m_blocknumber;
            }
            private set
            {
                this.m_blocknumber = value;
            }
        }
        public byte[] Buffer
        {
            get
            {
                return this.m_Buffer;
            }
            private set
            {
                this.m_Buffer = value;
                // BlockInfo is parsed again whenever the buffer is replaced, so both stay in step.
                this.m_PLCBlock = new MC7BlockInfo(this.Buffer);
            }
        }
        public MC7BlockInfo BlockInfo
        {
            get
            {
                return this.m_PLCBlock;
            }
            private set
            {
                this.m_PLCBlock = value;
            }
        }
    }
    /// <summary>
    /// The properties are write-only, and their values live in static fields shared by the whole
    /// process. The last value assigned wins.
    /// </summary>
    public static class authentication
    {
        /// <summary>
        /// Both fields are empty strings until Serial or User is assigned.
        /// </summary>
        internal static string SerialKey = string.Empty;
        internal static string UserName = string.Empty;
  
        public static string Serial
        {
            set
            {
                authentication.SerialKey = value;
            }
        }
        public static string User
        {
            set
            {
                authentication.UserName = value;
            }
        }
        public static string LicenceMessage
        {
            get
            {
                // The text is produced by the ByteReader singleton each time it is read; nothing
                // is cached here.
                return ByteReader.Instance.GetLicenceMessage();
            }

        }
    }
    namespace ExternalLogging
    {
        public enum eDBType // Enthält die Database-Handler nützlichen Daten
        {
            other = 0,
            Oracle ,
            MSSQL,
            MySQL ,
            Firebird,
            SQLite ,
            Postgres,
            OleDB ,
            ODBC ,
        }
        public enum eEncryptionMode
        {
            ON,
            OFF
        }
        public enum eImageOutputFormat // Hört auf gewünschtes File-Format für die Funktoion OutputMemoryDatabase
        {
            dat ,
            xml
        }    
    }
    
}
