using Valvorix.OptoJump.Transport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Valvorix.OptoJump
{
    public class OptoJump
    {
        public const int HW1_0_PID = 0x6001;
        public const int HW1_0_VID = 0x403;

        public const int HW2_0_PID = 0x963;
        public const int HW2_0_VID = 0x16D0;

        private TimeSpan secondsPassed = TimeSpan.Zero;

        private enum State
        {
            IDLE,
            ACQUISITION,
            SUSPEND
        }

        private readonly ITransport _transport;
        private readonly bool _transportOwner;

        private byte[] buffer = new byte[0];
        private readonly OJProtoParser parser = new OJProtoParser();

        private OJSysConfig _systemConfig = null;
        private OJFrameHeader _lastHeader = null;

        private bool _inAcquisition = false;
        private bool _suspendAcquisition = false;

		private LedFilter ledFilter = new LedFilter();

        /// <summary>
        /// Base constructor. Initializes optojump interface with a transport instance<br/>
        /// This library acquires ownership of the transport instance, unless takeTransportOwnership is false
        /// </summary>
        /// <param name="transport"></param>
        public OptoJump(ITransport transport, bool takeTransportOwnership = true)
        {
            _transport = transport;
            _transportOwner = takeTransportOwnership;
                       
            _transport.DataReceived += _transport_DataReceived;
        }

        public bool Connect()
        {
            if (_transport == null)
                return false;

            if (_transportOwner)
            {
                if (!_transport.IsOpen)
                    _transport.Open();
            }

            return true;
        }

        public void Disconnect()
        {
            if (_transport == null || !_transportOwner)
                return;

            _transport.Close();
        }

        protected ITransport Transport { get { return _transport; } }
        public bool Connected{
            get { return _transport != null && _transport.IsOpen; }
        }
        public bool InAcquisition
        {
            get { return _inAcquisition; }
        }
        public InterfaceHWVersion InterfaceHWVersion
        {
            get;
            private set;
        }

        public OJSysConfig SystemConfig
        {
            get { return _systemConfig; }
        }

        public bool HasSystemConfig
        {
            get { return _systemConfig != null; }
        }

        public int NumBars
        {
            get { return _lastHeader == null ? 0 : _lastHeader.NumRXDevices; }
        }

        public bool BarsXAndY
        {
            get { return _lastHeader != null && _lastHeader.XYAxis; }
        }

        public bool BarResolution32
        {
            get { return _lastHeader != null && _lastHeader.RXResolution32; }
        }

        public bool BarResolution96
        {
            get { return _lastHeader != null && _lastHeader.RXResolution96; }
        }

        public bool BatterySupply
        {
            get { return _lastHeader != null && _lastHeader.SupplyFromBattery; }
        }

        public bool BatteryRecharge
        {
            get { return _lastHeader != null && _lastHeader.BatteryRecharge; }
        }

        public bool LowBattery
        {
            get { return _lastHeader != null && _lastHeader.LowBattery; }
        }

        public bool InputBlue
        {
            get { return _lastHeader != null && _lastHeader.InputBlue; }
        }

        public bool InputGreen
        {
            get { return _lastHeader != null && _lastHeader.InputGreen; }
        }

        public bool SuspendAcquisition
        {
            get { return _suspendAcquisition; }
            set { _suspendAcquisition = value; }
        }

        public Stream RawDataLog
        {
            get { return _rawDataStream; }
            set
            {
                if (_rawDataStream != null)
                {
                    _rawDataStream.Close();
                    _rawDataStream.Dispose();
                }

                _rawDataStream = value;
            }
        }
        
        public bool DebugComm
        {
            set
            {
                _debugComm = value;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        #region EVENTS
        /// <summary>
        /// Triggered when firmware acknowledges clock reset (timestamps reset)<br/>
        /// Invoked by one of the <code>StartAcquisition</code>, <code>GetSystemConfiguration</code>
        /// </summary>
        public event EventHandler<EventArgs> ClearTimeCounterAck;

        /// <summary>
        /// Invoked when response to clock reset has been received
        /// </summary>
        protected virtual void DoClearTimeCounterAck()
        {
            if (ClearTimeCounterAck != null)
                ClearTimeCounterAck(this, EventArgs.Empty);
        }

		/// <summary>
		/// Invoked when the system configuration has been updated
		/// </summary>
		public event EventHandler<EventArgs> SysConfigUpdated;

		/// <summary>
		/// Invoked when the system configuration has been updated
		/// </summary>
		protected virtual void DoSysConfigUpdated()
		{
			if (SysConfigUpdated != null)
				SysConfigUpdated(this, EventArgs.Empty);
		}

		/// <summary>
		/// Triggered when in acquisition, and a new header is detected
		/// </summary>
		public event EventHandler<EventArgs> HeaderChanged;

		/// <summary>
		/// Triggered when low battery state is detected
		/// </summary>
		public event EventHandler<EventArgs> LowBatteryChanged;

        /// <summary>
        /// Triggered when external event(s) happen
        /// </summary>
        public event ExternalEventDel ExternalEvent;

		/// <summary>
		/// Triggered when new acquisition data is received
		/// </summary>
		public event RxBarStatusDel RxBarStatus;
        public event RxBarStatusDel RxBarStatusFiltered;
        #endregion

        #region "Communication"
        private bool Send(byte[] sendCmd, bool clearRXBuffer)
		{
			// not connected or something
			if (_transport==null || !_transport.IsOpen)
				return false;

            // clear the instruments buffer?
            if (clearRXBuffer)
                _transport.Flush();

			// send bytes
			return _transport.Write(sendCmd) == (uint)sendCmd.Length;
		}

		public bool StartAcquisition()
		{
			if (_inAcquisition)
				throw new Exception("Already in acquisition");

			return Send(OJCmdFrame.GetCmdFrame(OJCmdFrame.Commands.START_ACQ), true);
		}

		public bool StopAcquisition()
		{
            // The send result is ignored, and the flag is cleared even when the command could not
            // be written.
            Send(OJCmdFrame.GetCmdFrame(OJCmdFrame.Commands.STOP_ACQ), false);
            _inAcquisition = false;
            return true;
		}

		public bool GetSystemConfiguration()
		{
			return Send(OJCmdFrame.GetCmdFrame(OJCmdFrame.Commands.GET_SYSTEM_CONF), true);
		}

		public bool PowerOffBars()
		{
			return Send(OJCmdFrame.GetCmdFrame(OJCmdFrame.Commands.POWEROFF_RXBARS), true);
		}

		public bool AuxIOPort(byte ioPort, TimeSpan syncCounter)
		{
			// Only the Milliseconds component of the TimeSpan (0 to 999) is sent; whole seconds
			// are dropped.
			return Send(OJCmdFrame.GetAuxIOFrame(ioPort, (ushort)syncCounter.Milliseconds), false);
		}

        /// <summary>
        /// Sends commands to verify communication. Clock is stopped if acquisition was in
        /// progress and the system doesn't provide a response.<br/>
        /// If acquisition is in progress, false info is returned. Detects low battery as well...
        /// </summary>
        /// <returns></returns>
        public bool TestCommunication()
        {
            // While acquiring, no command is sent so the running acquisition is not disturbed;
            // only the transport's open state is reported.
            if (_inAcquisition)
                return _transport != null && _transport.IsOpen;

            // Callers' SysConfigUpdated subscribers are set aside so the probe's own handler is
            // the only one signalled by the configuration replies it provokes.
            EventHandler<EventArgs> oldHandler = SysConfigUpdated;

            SysConfigUpdated = null;
            bool result = false;

            try
            {
                AutoResetEvent evt = new AutoResetEvent(false);
                SysConfigUpdated += (sender, e) => evt.Set();

                // Up to three GET_SYSTEM_CONF attempts, each waiting 2 s for a reply. Between
                // attempts the device is sent START_ACQ and then STOP_ACQ; no start/stop follows
                // the last attempt.
                int retry = 3;
                while (retry-- > 0)
                {
                    if (Send(OJCmdFrame.GetCmdFrame(OJCmdFrame.Commands.GET_SYSTEM_CONF), true) &&
                        evt.WaitOne(2000))
                    {
                        result = true;
                        break;
                    }

                    if (retry > 0 &&
                        Send(OJCmdFrame.GetCmdFrame(OJCmdFrame.Commands.START_ACQ), true))
                    {
                        // The wait result is ignored: the 5 s wait only gives the device time to
                        // answer before acquisition is stopped again.
                        evt.WaitOne(5000);
                        StopAcquisition();
                        Thread.Sleep(10);
                    }
                }
            }
            finally
            {
                SysConfigUpdated = oldHandler;
            }

            return result;
        }


        #endregion

        #region RECEIVING / PARSING

        /// <summary>
        /// Raw bytes are logged before any parsing, so a log replays the exact stream, odd byte
        /// included. Any exception from the log stream is swallowed so logging never stops
        /// reception.
        /// </summary>
        void _transport_DataReceived(object sender, TransportDataReceivedEventArgs e)
        {
            // Log
            if(_rawDataStream != null)
            {
                try { _rawDataStream.Write(e.Data, 0, e.Length); } catch { }
            }

            // integral package size including buffered data
            int totalLen = buffer.Length + e.Length;
           
            // only integral packages of whole words (16bit)
            if (totalLen % 2 != 0)
                totalLen--;

            // setup data block
            byte[] receivedFrame = new byte[totalLen];

            // copy previously buffered data
            Buffer.BlockCopy(buffer, 0, receivedFrame, 0, buffer.Length);
            // Only the new bytes that fit into the even total are copied; at most one byte is ever
            // left over.
            Buffer.BlockCopy(e.Data, 0, receivedFrame, buffer.Length, totalLen - buffer.Length);

            // .. and parse it
            ParseReceivedData(receivedFrame);

            // remaining data in buffer
            if (e.Length != totalLen - buffer.Length)
                buffer = new byte[] { e.Data[e.Length - 1] };
            else
                buffer = new byte[] { };
        }

        /// <summary>
        /// Parse raw data, handles protocol magic. When units of actual data (header, eof-info etc) are ready,
        /// they are also parsed accordingly.
        /// </summary>
        /// <param name="data"></param>
        private void ParseReceivedData(byte[] data)
        {
            // Big-endian words: the first byte is the high byte. Example: 0x80 then 0x81 gives
            // 0x8081.
            for (int i = 1; i < data.Length; i += 2)
            {
                // convert bytes received into word
                ushort word = (ushort)(data[i-1] << 8 | data[i]);

				// While suspended, words are discarded before the parser sees them, so a frame
				// spanning the resume point cannot complete until the next header arrives.
				if (!SuspendAcquisition && parser.AddData(word))
                    HandleParsedFrame(parser);
            }
        }

        /// <summary>
        /// Called for every frame the parser completes. A frame without both a header and an EOF
        /// word is ignored.
        /// </summary>
        private void HandleParsedFrame(OJProtoParser parser)
        {
            // incomplete?
            if (parser.Header == null || parser.EOF == null)
                return;

            bool wasLowBattery = _lastHeader != null && _lastHeader.LowBattery;

            // check for header change
            bool headerChanged = !parser.Header.Equals(_lastHeader);
            _lastHeader = parser.Header;
                       
            // Add seconds passed
            if (parser.Header.TimeCounter == 0)
                secondsPassed = secondsPassed.Add(TimeSpan.FromSeconds(1));

            // allow reaction to header
            if(headerChanged && HeaderChanged != null){
                HeaderChanged(this, EventArgs.Empty);
            }

            // Command response
            if (parser.Header.AckClearTimer)
            {
                _inAcquisition = true;
                secondsPassed = TimeSpan.Zero;
                DoClearTimeCounterAck();
            }
            else if (parser.Header.AckSysConfigFrame)
            {
                if (parser.SystemConfig != null)
                {
                    _systemConfig = parser.SystemConfig;
                    DoSysConfigUpdated();
                }
            }

            // events
            if (parser.ExternalEvents.Count > 0)
            {
                if (ExternalEvent != null)
                    ExternalEvent(this, GetTotalTime(parser.Header.TimeCounter), parser.Header, parser.ExternalEvents);
            }

            // If the firmware is in acquisition and reports the state of the RX sensor bars
            if (parser.RxBarStatus.Count > 0)
            {
                TimeSpan time = GetTotalTime(parser.Header.TimeCounter);
                if (RxBarStatus != null)
                    RxBarStatus(this, time, parser.Header, parser.RxBarStatus);
                if (RxBarStatusFiltered != null)
                {
					// The filter is called with the parser's live list and with 96 LED positions
					// per RX device whatever the resolution. Apply edits that list in place, so
					// subscribers to RxBarStatus and RxBarStatusFiltered receive the same list
					// object.
					var res = ( ledFilter == null ? parser.RxBarStatus : ledFilter.Apply(parser.RxBarStatus, parser.Header.NumRXDevices * 96) );
                    RxBarStatusFiltered(this, time, parser.Header, res);
                }
            }

            // The battery flag is compared against the previous header, so the event is raised on
            // each edge: entering and leaving low battery.
            if(LowBatteryChanged != null && wasLowBattery != parser.Header.LowBattery){
                LowBatteryChanged(this, EventArgs.Empty);
            }
             
            SRAMFillLevel = parser.EOF.SRAMFillLevel;
        }

        private TimeSpan GetTotalTime(ushort timeCounterMS)
        {
            // Example: 3 s passed with a counter of 250 gives 3250 ms.
            return TimeSpan.FromMilliseconds(secondsPassed.TotalSeconds * 1000 + timeCounterMS);
        }
        #endregion

        // debugging
        private long _avgRecvTime = 0;
        private Stream _rawDataStream = null;
        private bool _debugComm = false;

        public int LedsInterrupted { get; private set; }
        public int FramesReceived { get; private set; }
        public int FramesLost {get;private set;}
        public int SRAMFillLevel { get; private set; }
        public double AvgRecvTime { get { return FramesReceived > 0 ? ((double)_avgRecvTime)/FramesReceived : 0; } }

		/// <summary>
		/// Returns or sets the led filter, used in RxBarStatusFiltered
		/// </summary>
		public LedFilter LedFilter {
			get { return ledFilter; }
			set { ledFilter = value; }
		}

        /// <summary>
        /// Replay given file.<br/>
        /// Since the parser is a state machine, re-entrant calls for several files can be done.<br/>
        /// It means each file will have its own parser.
        /// </summary>
        /// <param name="rawDataFile"></param>
        public void ReplayFromFile(string rawDataFile)
        {
            // A fresh parser is used here so replay never disturbs the live parser's state, but
            // replayed frames still update the shared time, header and config and raise the same
            // events.
            OJProtoParser parser = new OJProtoParser();

            using (FileStream ms = new FileStream(rawDataFile, FileMode.Open))
            {
                using (BinaryReader binReader = new BinaryReader(ms))
                {
                    // Reads whole words only; a trailing odd byte in the file is ignored.
                    while (binReader.BaseStream.Position + 1 < binReader.BaseStream.Length)
                    {
                        ushort word = (ushort)(binReader.ReadByte() << 8 | binReader.ReadByte());

                        if (parser.AddData(word))
                            HandleParsedFrame(parser);
                    }
                }
            }
        }
    }
}
