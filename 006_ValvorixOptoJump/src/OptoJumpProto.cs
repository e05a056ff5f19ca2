/*
 * Builds command frames for the interface and decodes the 16-bit words it sends back.
 * OJProtoParser.AddData takes one word at a time. A word with bits 15 and 7 set, followed by one
 * with bit 15 clear, starts a frame and forms its header; the words after it are read as system
 * configuration and bar words or as acquisition events. A word with bit 15 set ends the frame, and
 * AddData returns true so the caller can read Header, EOF, SystemConfig and the event lists before
 * the next header replaces them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace Valvorix.OptoJump
{
    /// <summary>
    /// Each command frame is framed by 0xAA at the start and 0xAB at the end.
    /// </summary>
    public static class OJCmdFrame
    {
        public enum Commands : byte
        {
            POWEROFF_RXBARS = 0x7C,
            GET_SYSTEM_CONF = 0x7D,
            STOP_ACQ = 0x7E,
            START_ACQ = 0x7F
        }

        public static byte[] GetCmdFrame(Commands command)
        {
            return new byte[] { 0xAA, (byte)command, 0x00, 0xAB };
        }

        public static byte[] GetAuxIOFrame(byte auxPort, ushort syncCounter)
        {
            // Only the low 6 bits of auxPort and the low 10 bits of syncCounter are sent, split
            // into 3 high and 7 low bits, e.g. 300 gives bytes 2 and 44.
            return new byte[] { 0xAA, 0x7B, (byte)(auxPort & 0x3F), (byte)((syncCounter >> 7) & 0x07), (byte)((syncCounter & 0x7F)), 0xAB };
        }

        public static byte[] GetSyncStartFrame(byte frameNum, byte maxFrames)
        {
            Debug.Assert(frameNum < 8, "Invalid frame #");
            Debug.Assert(maxFrames < 8, "Invalid frame #");

            // Packs both numbers into one byte: maxFrames goes in bits 3–5 and frameNum in bits
            // 0–2, e.g. frame 2 of 5 gives (5<<3)|2 = 42.
            return new byte[] { 0xAA, 0x7A, (byte)((maxFrames & 0x7) << 3 | (frameNum & 0x7)), 0xAB };
        }
    }

    public class OJFrameEOF
    {
        private const int MASK_FRAMECOUNTER = 0x3F;
        private const int MASK_SRAM_LEVEL = 0x7F00;

        private ushort data;

        /// <summary>
        /// Frame counter is bits 0–5 and fill level bits 8–14, e.g. 0x8A05 gives counter 5 and
        /// level 10.
        /// </summary>
        public int FrameCounter { get { return data & MASK_FRAMECOUNTER; } }
        public int SRAMFillLevel { get { return (data & MASK_SRAM_LEVEL) >> 8; } }

        public static OJFrameEOF Parse(ushort data)
        {
            return new OJFrameEOF(data);
        }

        private OJFrameEOF(ushort data)
        {
            this.data = data;
        }
    }

	public class OJBarInfo
	{
        public OJResolution Resolution { get; private set; }
		public OJBarType BarType { get; private set; }
        public string Version { get; private set; }

		internal OJBarInfo(bool isResolution32, ushort version)
		{
            Resolution = isResolution32 ? OJResolution.RES_32 : OJResolution.RES_96;

			// Versions of 10000 and above mark an OPTOGAIT bar and carry the version plus 10000,
			// e.g. 10123 becomes OPTOGAIT "1.23".
			if (version < 10000)
				BarType = OJBarType.OPTOJUMP;
			else
			{
				BarType = OJBarType.OPTOGAIT;
				version -= 10000;
			}

			// Fixed en-US culture keeps the decimal point regardless of the machine's locale.
			Version = string.Format(new CultureInfo("en-US"), "{0:0.00}", version / 100.0);
		}
	}

    public class OJSysConfig
    {
        private const ushort MASK_FW_VER_PIC = 0x3fff;
        private const ushort MASK_FW_VER_LOGIC = 0x3fff;

        private const ushort MASK_NUMRX_YAXIS = 0x7f00;
        private const ushort MASK_NUMRX_XAXIS = 0x007f;

        private const ushort MASK_RX_RESOLUTION = 0x4000;
        private const ushort MASK_RX_FW_VER_LOGIC = 0x3fff;

        /// <summary>
        /// data holds three words: PIC version in word 0, logic version and interface type in word
        /// 1, bar counts per axis in word 2.
        /// </summary>
        private ushort[] data = new ushort[3];
		private List<OJBarInfo> bars = new List<OJBarInfo>();

		public string FwVersionPIC { get { return string.Format(new CultureInfo("en-US"), "{0:0.00}", (data[0] & MASK_FW_VER_PIC) / 100.0); } }
        public string FwVersionLogic { 
            get {
                int value = data[1] & MASK_FW_VER_LOGIC;

                // Same 10000 offset as in OJBarInfo; InterfaceType below reads the unreduced
                // value.
                if (value >= 10000)
                    value -= 10000;

                return string.Format(new CultureInfo("en-US"), "{0:0.00}", value / 100.0); } }
        public OJBarType InterfaceType { get { return ((data[1] & MASK_FW_VER_LOGIC) < 10000) ? OJBarType.OPTOJUMP : OJBarType.OPTOGAIT; } }

        public byte NumBarsYAxis { get { return (byte)((data[2] & MASK_NUMRX_YAXIS) >> 8); } }
        public byte NumBarsXAxis { get { return (byte)(data[2] & MASK_NUMRX_XAXIS); } }

		public List<OJBarInfo> Bars { get { return bars; } }

        public static OJSysConfig Parse(ushort[] data)
        {
            if (data.Length != 3)
                throw new Exception("Wrong data length (!=3)");

            return new OJSysConfig(data);
        }

        public void AddBar(ushort word)
        {
            // Bit 14 set means 32-LED resolution, otherwise 96; bits 0–13 carry the version.
            bars.Add(new OJBarInfo((word & MASK_RX_RESOLUTION) != 0, (ushort)(word & MASK_RX_FW_VER_LOGIC)));
        }

        /// <summary>
        /// Stores the given array itself, so the words stay those of the caller's array.
        /// </summary>
        private OJSysConfig(ushort[] data)
        {
            this.data = data;
        }
    }

    public class RxBarStatus
    {
        public bool State { get; private set; }
        public ushort Position { get; private set; }

        public RxBarStatus(bool state, ushort pos)
        {
            State = state;
            Position = pos;
        }
    }

    public class ExternalEvent
    {
    	public bool NCContact { get ; private set; }
    	public TimeSpan EventTime { get; private set; }
        public int DeviceNumber { get; private set; }

    	internal ExternalEvent(bool nc, TimeSpan eventTime, byte deviceNumber)
    	{
    		NCContact = nc;
    		EventTime = eventTime;
            DeviceNumber = deviceNumber;
    	}
    }

    public class OJProtoParser
    {
        private enum ParserState
        {
            WAIT_HEADER,
            READ_SYSCONFIG_DATA,
            READ_SYSCONFIG_RXBARS,
            READ_ACQ_EVENTS,
        };

        const ushort EXTEVT_TYPE_MASK = 0x0800;
		const ushort EXTEVT_TIME_MASK = 0x0780;
        const ushort EXTEVT_NUMBAR_MASK = 0x7F;
        
        private ParserState parserState = ParserState.WAIT_HEADER;
        /// <summary>
        /// The previous word is kept across calls because a header is detected from a pair of
        /// words; starting at 0 means the first word can never open a frame.
        /// </summary>
        private ushort lastWord = 0;
        private byte wordIndex = 0;

        private OJFrameHeader lastHeader = null;
        private OJFrameEOF lastEOF = null;
        private OJSysConfig lastSysConfig = null;

        const ushort RX_EVENT_STATE_MASK = 0x4000;
        const ushort RX_EVENT_SENSOR_MASK = 0x3FFF;

        private ushort[] wordBuffer = new ushort[3] { 0, 0, 0 };
        private List<RxBarStatus> listRxBarStatus = new List<RxBarStatus>();
        private List<ExternalEvent> listExternalEvents = new List<ExternalEvent>();

        public OJFrameHeader Header { get { return lastHeader; } }
        public bool HasHeader { get { return lastHeader != null; } }

        public OJFrameEOF EOF { get { return lastEOF; } }
        public bool HasEOF { get { return lastEOF != null; } }

        public List<RxBarStatus> RxBarStatus { get { return listRxBarStatus; } }
        public List<ExternalEvent> ExternalEvents { get { return listExternalEvents; } }

        public OJSysConfig SystemConfig { get { return lastSysConfig; } }
        public bool HasSystemConfig { get { return lastSysConfig != null; } }
        
        ////////////////////////////////////////////////////////
        
        public bool AddData(ushort word)
        {
            bool retValue = false;

            // A word with bits 15 and 7 set, followed by a word with bit 15 clear, is taken as a
            // header at any point, even in the middle of a frame.
            if ((lastWord & 0x8080) == 0x8080 && (word & 0x8000) != 0x8000)
            {
                lastHeader = null;
                lastEOF = null;
                lastSysConfig = null;
                // New lists are created instead of cleared, so lists already handed to event
                // handlers keep their contents.
                listRxBarStatus = new List<RxBarStatus>();
                listExternalEvents = new List<ExternalEvent>();
                wordIndex = 0;

                // assume new frame
                lastHeader = OJFrameHeader.Parse(new ushort[] { lastWord, word });

                // Header flag picks the body layout: configuration frames versus acquisition event
                // frames.
                parserState = lastHeader.AckSysConfigFrame ? ParserState.READ_SYSCONFIG_DATA : ParserState.READ_ACQ_EVENTS;
            }
            else if (parserState != ParserState.WAIT_HEADER)
            {
                // control messages
                if ((word & 0x8000) == 0x8000)
                {
                    // EOF word is "end of frame", detect only to make sure..
                    lastEOF = OJFrameEOF.Parse(word);
                    // After the end-of-frame word the state is WAIT_HEADER, so the switch below
                    // ignores that word.
                    parserState = ParserState.WAIT_HEADER;
                    retValue = true;
                }

                switch (parserState)
                {
                    case ParserState.READ_SYSCONFIG_DATA:
                        // The first three body words of a configuration frame fill wordBuffer;
                        // every later word until end of frame describes one bar.
                        wordBuffer[wordIndex++] = word;
                        if (wordIndex == 3)
                        {
                            wordIndex = 0;

                            lastSysConfig = OJSysConfig.Parse(wordBuffer);
                            parserState = ParserState.READ_SYSCONFIG_RXBARS;
                        }
                        break;
                    case ParserState.READ_SYSCONFIG_RXBARS:
                        // the n words after the sys-config
                        lastSysConfig.AddBar(word);
                        break;
                    case ParserState.READ_ACQ_EVENTS:
                        // ext.event
                        if ((word & 0x7000) == 0x7000)
                        {
                            // A word with bits 12–14 all set is an external event: bit 11 is the
                            // contact type, bits 7–10 a time in steps of 625 ticks (62.5 µs), and
                            // bits 0–6 the device number. For example, 0x7A85 gives true, 312.5 µs
                            // and device 5.
                            listExternalEvents.Add(new ExternalEvent((word & EXTEVT_TYPE_MASK) != 0, TimeSpan.FromTicks(((word & EXTEVT_TIME_MASK) >> 7) * 625), (byte)(word & EXTEVT_NUMBAR_MASK)));
                        }
                        else
                        {
                            // Any other word is a sensor change: bit 14 is the state and bits 0–13
                            // the LED position.
                            var bit = (word & RX_EVENT_STATE_MASK) != 0;
                            var num = word & RX_EVENT_SENSOR_MASK;

                            listRxBarStatus.Add(new RxBarStatus(bit, (ushort)num));
                        }
                        break;
                }
            }

            lastWord = word;

            return retValue;
        }
    }
}
