using System;
using System.Diagnostics;
using System.Text;

namespace PLCcom
{
    /// <summary>
    /// Base of the devices: the S7 jobs (set-up, read, write, identification) over the frame
    /// builder and response parser of the internals, the licence check and the auto-connect.
    /// The subclasses carry the transport. Every job is refused with the data server's licence
    /// code unless the licence status is Licensed or Evaluation.
    /// </summary>
    public abstract class PLCcomDevice : IDisposable
    {
        public delegate void ConnectionStateChangeEventHandler(object sender, eConnectionState state);

        public event ConnectionStateChangeEventHandler OnConnectionStateChange;

        private const int LicenceRefusal = -11048;
        private const int NotConnected = -11033;
        private const int CannotConnect = -11026;
        private const int Timeout = -1025;

        /// <summary>
        /// Lock around every exchange, also taken by the auto-connect monitor.
        /// </summary>
        internal object ajj = new object();
        /// <summary>
        /// Time since the last job, read by the auto-connect monitor.
        /// </summary>
        internal Stopwatch ajp = new Stopwatch();
        internal int timeoutMilliseconds = 5000;
        internal RequestFrameBuilder frameBuilder;
        internal ePLCType plcType;

        private eTypeOfCommunication communicationType;
        private ResponseParser responseParser;
        private AutoConnectMonitor autoConnectMonitor;
        private bool autoConnect = true;
        private long autoConnectIdleTimespan = 10000;
        private bool connected;

        internal PLCcomDevice(eTypeOfCommunication CommunicationType, ePLCType PLCType)
        {
            communicationType = CommunicationType;
            plcType = PLCType;
            frameBuilder = new RequestFrameBuilder(CommunicationType);
            responseParser = new ResponseParser(CommunicationType);
            autoConnectMonitor = new AutoConnectMonitor(this);
        }

        public bool IsConnected
        {
            get { return connected; }
        }

        /// <summary>
        /// With auto-connect on (the default) a job connects when needed, and the connection is
        /// closed after the idle timespan without a job.
        /// </summary>
        public bool getAutoConnectState()
        {
            return autoConnect;
        }

        public long getAutoConnectIdleTimespan()
        {
            return autoConnectIdleTimespan;
        }

        public OperationResult Connect()
        {
            OperationResult result = new OperationResult();
            int code = LicenceRefusal;
            if (CodeValidator.Allows())
            {
                lock (ajj)
                {
                    code = connected ? 0 : Open(result);
                }
            }
            result.ApplyStatusCode(code);
            return result;
        }

        public OperationResult DisConnect()
        {
            OperationResult result = new OperationResult();
            autoConnectMonitor.StopMonitor();
            lock (ajj)
            {
                Close();
            }
            result.ApplyStatusCode(0);
            return result;
        }

        public void Dispose()
        {
            DisConnect();
            autoConnectMonitor.Dispose();
        }

        public ReadDataResult ReadData(ReadDataRequest request)
        {
            ReadWriteRequestSet requestSet = new ReadWriteRequestSet();
            requestSet.AddRequest(request);
            return ReadWriteData(requestSet).GetReadDataResults()[0];
        }

        public WriteDataResult WriteData(WriteDataRequest request)
        {
            ReadWriteRequestSet requestSet = new ReadWriteRequestSet();
            requestSet.AddRequest(request);
            return ReadWriteData(requestSet).GetWriteDataResults()[0];
        }

        /// <summary>
        /// Runs the set's writes and reads in its operation order, one item per telegram.
        /// </summary>
        public ReadWriteResultSet ReadWriteData(ReadWriteRequestSet requestSet)
        {
            ReadWriteResultSet resultSet = new ReadWriteResultSet(requestSet);
            int code = LicenceRefusal;
            if (CodeValidator.Allows())
            {
                lock (ajj)
                {
                    code = Prepare(null);
                    if (code == 0)
                    {
                        if (requestSet.GetOperationOrder() == eOperationOrder.READ_BEVOR_WRITE)
                            foreach (ReadDataRequest request in requestSet.GetReadDataRequests())
                                Read(request, ref resultSet);
                        foreach (WriteDataRequest request in requestSet.GetWriteDataRequests())
                            Write(request, ref resultSet);
                        if (requestSet.GetOperationOrder() == eOperationOrder.WRITE_BEVOR_READ)
                            foreach (ReadDataRequest request in requestSet.GetReadDataRequests())
                                Read(request, ref resultSet);
                    }
                }
            }
            if (code != 0)
            {
                foreach (ReadDataResult result in resultSet.GetReadDataResults())
                    result.ApplyStatusCode(code);
                foreach (WriteDataResult result in resultSet.GetWriteDataResults())
                    result.ApplyStatusCode(code);
            }
            return resultSet;
        }

        /// <summary>
        /// Reads the controller's identification (system status list 0x0011).
        /// </summary>
        public BasicInfoResult DeviceInfo
        {
            get
            {
                BasicInfoResult result = new BasicInfoResult();
                int code = LicenceRefusal;
                if (CodeValidator.Allows())
                {
                    lock (ajj)
                    {
                        code = Prepare(result);
                        if (code == 0)
                        {
                            frameBuilder.BuildFrame(new byte[] { 0x00, 0x01, 0x12, 0x04, 0x11, 0x44, 0x01, 0x00 }, new byte[] { 0x00, 0x11, 0x00, 0x00 }, 7, false, false, false);
                            byte[] answer = Transfer(result);
                            if (answer == null)
                                return result;
                            // A user-data header is 10 bytes; the error word ends the parameters.
                            int header = communicationType == eTypeOfCommunication.MPI ? 6 : 7;
                            int data = header + 10 + ByteReader.ReadWordBigEndian(answer, header + 6);
                            code = ByteReader.ReadWordBigEndian(answer, header + 20);
                            if (code == 0)
                            {
                                code = answer[data];
                                if (code == 0xFF)
                                    result.SetOrderCode(Encoding.ASCII.GetString(answer, data + 14, 20).Trim());
                            }
                        }
                    }
                }
                result.ApplyStatusCode(code);
                return result;
            }
        }

        public abstract string GetDeviceParameterString();

        /// <summary>
        /// Closes the connection after the idle timespan (called by the auto-connect monitor).
        /// </summary>
        internal void ajw()
        {
            lock (ajj)
            {
                Close();
            }
        }

        /// <summary>
        /// Opens the transport (socket or serial port, with its own handshake).
        /// </summary>
        internal abstract void OpenTransport();

        /// <summary>
        /// Sends length bytes of frame and returns the answer, in a buffer of at least
        /// ByteReader.TelegramBufferSize bytes laid out as the response parser expects it.
        /// </summary>
        internal abstract byte[] Exchange(byte[] frame, int length);

        internal abstract void CloseTransport();

        /// <summary>
        /// Connects when needed (under ajj) and restarts the idle time; returns the status code.
        /// </summary>
        private int Prepare(OperationResult result)
        {
            int code = connected ? 0 : autoConnect ? Open(result ?? new OperationResult()) : NotConnected;
            if (code == 0 && autoConnect)
                autoConnectMonitor.StartMonitor();
            return code;
        }

        /// <summary>
        /// Opens the transport and sets up the S7 communication; returns the status code.
        /// </summary>
        private int Open(OperationResult result)
        {
            SendConnectionStateChange(eConnectionState.connecting);
            try
            {
                OpenTransport();
                frameBuilder.ResetSequenceNumber();
                frameBuilder.BuildFrame(new byte[] { 0xF0, 0x00, 0x00, 0x01, 0x00, 0x01, 0x01, 0xE0 }, null, 1, false, false, false);
                byte[] answer = Exchange(frameBuilder.GetBuffer(), frameBuilder.GetFrameLength());
                int header = communicationType == eTypeOfCommunication.MPI ? 6 : 7;
                int code = ByteReader.ReadWordBigEndian(answer, header + 10);
                if (code != 0)
                {
                    CloseTransport();
                    SendConnectionStateChange(eConnectionState.closed);
                    return code;
                }
                connected = true;
                SendConnectionStateChange(eConnectionState.connected);
                return 0;
            }
            catch (Exception ex)
            {
                result.RecordException(ex);
                CloseTransport();
                SendConnectionStateChange(eConnectionState.closed);
                return IsTimeout(ex) ? Timeout : CannotConnect;
            }
        }

        private void Close()
        {
            if (!connected)
                return;
            SendConnectionStateChange(eConnectionState.closing);
            CloseTransport();
            connected = false;
            SendConnectionStateChange(eConnectionState.closed);
        }

        /// <summary>
        /// Sends the frame builder's telegram. On a failure the connection is closed, the code is
        /// applied to result and null is returned.
        /// </summary>
        private byte[] Transfer(OperationResult result)
        {
            try
            {
                return Exchange(frameBuilder.GetBuffer(), frameBuilder.GetFrameLength());
            }
            catch (Exception ex)
            {
                result.RecordException(ex);
                result.ApplyStatusCode(IsTimeout(ex) ? Timeout : CannotConnect);
                Close();
                return null;
            }
        }

        private void Read(ReadDataRequest request, ref ReadWriteResultSet resultSet)
        {
            ReadWriteRequestSet single = new ReadWriteRequestSet();
            single.AddRequest(request);
            frameBuilder.BuildFrame(ItemParameters(0x04, request.Region, request.DB, request.StartAddress, 0, request.GetByteCount(), false), null, 1, false, false, false);
            byte[] answer = Transfer(resultSet.GetReadDataResult(request.GetRequestGuid()));
            if (answer != null)
                responseParser.ApplyReadResults(answer, single, ref resultSet);
        }

        /// <summary>
        /// Writes the bytes as one item, or each bit as one item of its own.
        /// </summary>
        private void Write(WriteDataRequest request, ref ReadWriteResultSet resultSet)
        {
            ReadWriteRequestSet single = new ReadWriteRequestSet();
            single.AddRequest(request);
            WriteDataResult result = resultSet.GetWriteDataResult(request.GetRequestGuid());
            if (request.IsBitMode())
            {
                bool[] bits = request.GetBitValues();
                result.SetWriteDataBuffer(bits);
                for (int i = 0; i < bits.Length; i++)
                {
                    frameBuilder.BuildFrame(ItemParameters(0x05, request.Region, request.DB, request.StartAddress, request.Bit + i, 1, true), new byte[] { (byte)(bits[i] ? 1 : 0) }, 1, false, true, true);
                    byte[] answer = Transfer(result);
                    if (answer == null)
                        return;
                    responseParser.ApplyWriteResults(answer, single, ref resultSet);
                    if (result.Quality != OperationResult.eQuality.GOOD)
                        return;
                }
            }
            else
            {
                byte[] data = request.GetByteValues();
                result.SetWriteDataBuffer(data);
                frameBuilder.BuildFrame(ItemParameters(0x05, request.Region, request.DB, request.StartAddress, 0, data.Length, false), data, 1, false, false, false);
                byte[] answer = Transfer(result);
                if (answer != null)
                    responseParser.ApplyWriteResults(answer, single, ref resultSet);
            }
        }

        /// <summary>
        /// Parameters of a read (0x04) or write (0x05) job with one item. A write names 0 items
        /// here, because the frame builder counts its data item in.
        /// </summary>
        private static byte[] ItemParameters(byte function, eRegion region, int db, int start, int bitOffset, int count, bool bit)
        {
            byte area;
            switch (region)
            {
                case eRegion.DataBlock: area = 0x84; break;
                case eRegion.Instance_DataBlock: area = 0x85; break;
                case eRegion.Flags_Markers: area = 0x83; break;
                case eRegion.Input: area = 0x81; break;
                case eRegion.Output: area = 0x82; break;
                case eRegion.Timer: area = 0x1D; break;
                case eRegion.Counter: area = 0x1C; break;
                case eRegion.Peripheral_IO: area = 0x80; break;
                case eRegion.S7_200_SystemInfo: area = 0x03; break;
                default: area = 0x05; break;
            }
            // Timers and counters are counted and addressed by element (2 bytes each), all other
            // areas by bit address.
            bool element = region == eRegion.Timer || region == eRegion.Counter;
            byte transport = element ? area : bit ? (byte)0x01 : (byte)0x02;
            int address = element ? start : start * 8 + bitOffset;
            if (element)
                count /= 2;
            if (region != eRegion.DataBlock && region != eRegion.Instance_DataBlock)
                db = 0;
            return new byte[] { function, (byte)(function == 0x04 ? 1 : 0), 0x12, 0x0A, 0x10, transport, (byte)(count >> 8), (byte)count,
                (byte)(db >> 8), (byte)db, area, (byte)(address >> 16), (byte)(address >> 8), (byte)address };
        }

        private static bool IsTimeout(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is TimeoutException || (e is System.Net.Sockets.SocketException && ((System.Net.Sockets.SocketException)e).SocketErrorCode == System.Net.Sockets.SocketError.TimedOut))
                    return true;
            }
            return false;
        }

        private void SendConnectionStateChange(eConnectionState state)
        {
            if (OnConnectionStateChange != null)
                OnConnectionStateChange(this, state);
        }
    }
}
