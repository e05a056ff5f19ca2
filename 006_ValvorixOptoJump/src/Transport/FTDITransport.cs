/*
 * Wraps an FTDI USB device, through the FTD2XX_NET library, as a byte transport. Open opens the
 * device by serial number, routes the driver's receive-character notification to an auto-reset
 * event and starts a background reader thread. That thread waits on the exit and receive events,
 * reads every available byte on each receive signal and raises DataReceived on the reader thread.
 * Write, SerialBreak, Flush, IsOpen and the reader's driver calls share ftdiLock. Close signals
 * the exit event, joins the reader outside the lock and then closes the device, and Dispose and
 * the finalizer reach Close through a once-only guard.
 */
using FTD2XX_NET;
using System;
using System.Threading;

namespace Valvorix.OptoJump.Transport
{
    public class FTDITransport : ITransport, IDisposable
    {
        /// <summary>
        /// Driver handle; null means closed, and every public operation checks it under ftdiLock.
        /// </summary>
        protected FTDI ftdi;
        /// <summary>
        /// Reader started by Open; Close clears it under the lock so that only the first Close
        /// joins it.
        /// </summary>
        private Thread threadReader;
        /// <summary>
        /// Makes Dispose(bool) run Close at most once.
        /// </summary>
        private bool disposed;

        #region Properties
        public string FTDISerialNumber { get; private set; }
        public bool IsOpen { get { lock (ftdiLock) { return ftdi != null; } } }
        #endregion

        #region Constructors
        public FTDITransport(string ftdiSerialNumber)
        {
            this.FTDISerialNumber = ftdiSerialNumber;
        }

        /// <summary>
        /// Keeps only the serial number from an enumerated entry, as LookupDevice supplies; the
        /// device is opened later by Open.
        /// </summary>
        public FTDITransport(FTDI.FT_DEVICE_INFO_NODE devInfo)
        {
            FTDISerialNumber = devInfo.SerialNumber;
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Returns an unopened transport for the first enumerated device whose IDs match, or null
        /// if enumeration fails or nothing matches; note that pid comes before vid.
        /// </summary>
        public static FTDITransport LookupDevice(ushort pid, ushort vid)
        {
            FTDI dev = new FTDI();

            // Get devices
            uint devCount = 0;
            if (dev.GetNumberOfDevices(ref devCount) != FTDI.FT_STATUS.FT_OK)
            {
                return null;
            }

            FTDI.FT_DEVICE_INFO_NODE[] devs = new FTDI.FT_DEVICE_INFO_NODE[devCount];
            if (dev.GetDeviceList(devs) != FTDI.FT_STATUS.FT_OK)
            {
                return null;
            }

            // Scan device
            foreach (FTDI.FT_DEVICE_INFO_NODE deviceNode in devs)
            {
                // ID packs the vendor ID in the high 16 bits and the product ID in the low 16, so
                // 0x12345678 gives VID 0x1234 and PID 0x5678.
                ushort deviceVID = (ushort)(deviceNode.ID >> 16);
                ushort devicePID = (ushort)(deviceNode.ID & 0xFFFF);
                if ((deviceVID == vid) && (devicePID == pid))
                {
                    return new FTDITransport(deviceNode);
                }
            }

            return null;
        }
        #endregion

        #region Disposer
        ~FTDITransport()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The explicit and finalizer paths do the same work: the first call sets disposed and
        /// closes, and any later call returns at once.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;

            Close();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs on the just-opened device, before notifications and the reader are set up; an
        /// exception here closes the device through Open's catch.
        /// </summary>
        protected virtual void InitFTDI(FTDI instance)
        {
            // Do nothing for default subclasses
        }

        /// <summary>
        /// Throws if already open; on any failure the transport is left closed.
        /// </summary>
        public void Open()
        {
            lock (ftdiLock)
            {
                if (ftdi != null)
                {
                    throw new Exception("Already open");
                }
                // Assigned before the open succeeds, so the catch below must reset it to keep
                // IsOpen false.
                this.ftdi = new FTDI();

                try
                {
                    FTDI.FT_STATUS status;

                    // Open by serial number
                    status = ftdi.OpenBySerialNumber(FTDISerialNumber);
                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        throw new Exception("Can't open FTDI device \"" + FTDISerialNumber + "\", status " + status.ToString());
                    }

                    // Run in any case
                    InitFTDI(ftdi);

                    // Set Events
                    this.ftdi.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR, this.ftdiRXEvent);

                    // New exit event
                    this.threadExitEvent = new ManualResetEvent(false);

                    // Run data reader thread
                    this.threadReader = new Thread(this.ReadingDataThread);
                    // A new exit event and a new thread are created on each Open, so the transport
                    // can be reopened after Close.
                    this.threadReader.Name = "FTDITransport";
                    this.threadReader.Start();
                }
                catch
                {
                    // Any failure, including one from InitFTDI or the thread start, closes the
                    // handle and rethrows the original exception.
                    this.ftdi.Close();
                    this.ftdi = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// Does nothing when the transport is not open, so it can be called repeatedly.
        /// </summary>
        public void Close()
        {
            Thread reader;
            lock (ftdiLock)
            {
                if ((ftdi == null) || (this.threadReader == null))
                {
                    return;
                }

                // Exit working thread
                this.threadExitEvent.Set();
                // Taking the thread out under the lock makes a concurrent second Close see null
                // and return.
                reader = this.threadReader;
                this.threadReader = null;
            }

            // Joined outside the lock, since the reader may need ftdiLock or may be the caller
            if (reader != Thread.CurrentThread)
            {
                // When Close runs inside a DataReceived handler, the reader is the current thread;
                // it is not joined and it ends its loop once the handler returns, because the exit
                // event is already set.
                reader.Join();
            }

            lock (ftdiLock)
            {
                // The lock was released during the join, so the state is checked again before the
                // port is closed.
                if (ftdi == null)
                {
                    return;
                }

                // Shutdown port
                this.ftdi.Close();
                this.ftdi = null;
            }
        }
        #endregion

        #region Reading thread
        private void ReadingDataThread()
        {
            WaitHandle[] waitHandles = new WaitHandle[] {
                threadExitEvent, // waitHandles[0] -> stop
                this.ftdiRXEvent }; // waitHandles[1] -> ready to read

            int waitResult;
            do
            {
                // WaitAny returns the lowest signalled index, so a pending stop wins over pending
                // data, and unread bytes are left unread.
                waitResult = WaitHandle.WaitAny(waitHandles);
                if (waitResult == 1)
                {
                    // RX Events
                    byte[] data;
                    if (ReadInternal(out data) > 0)
                    {
                        // Handlers run on the reader thread, so a slow handler delays the next
                        // read.
                        EventHandler<TransportDataReceivedEventArgs> handler = DataReceived;
                        if (handler != null)
                        {
                            handler(this, new TransportDataReceivedEventArgs(data));
                        }
                    }
                }
            }
            while (waitResult != 0);
        }
        #endregion

        /// <summary>
        /// When bytesToRead is 0, it asks the driver how many bytes are waiting and reads exactly
        /// that many: for 5 waiting bytes it reads into a 5-byte array and returns 5. It returns 0
        /// when closed or on a driver error.
        /// </summary>
        private uint ReadInternal(out byte[] data, uint bytesToRead = 0)
        {
            uint readBytes = 0;
            data = new byte[0];

            // Not open
            if (this.ftdi == null)
            {
                return 0;
            }

            // Read some
            if (bytesToRead == 0)
            {
                lock (ftdiLock)
                {
                    if (this.ftdi.GetRxBytesAvailable(ref bytesToRead) != FTDI.FT_STATUS.FT_OK)
                    {
                        return 0;
                    }
                }
            }

            data = new byte[bytesToRead];

            lock (ftdiLock)
            {
                if (this.ftdi.Read(data, bytesToRead, ref readBytes) != FTDI.FT_STATUS.FT_OK)
                {
                    return 0;
                }
            }

            return readBytes;
        }

        /// <summary>
        /// Returns the count reported by the driver, or 0 on a driver error; throws when the
        /// transport is closed.
        /// </summary>
        public UInt32 Write(byte[] data)
        {
            lock (ftdiLock)
            {
                if (ftdi == null)
                {
                    throw new Exception("Transport not open");
                }
                uint bytesWritten = 0;
                return ftdi.Write(data, data.Length, ref bytesWritten) != FTDI.FT_STATUS.FT_OK ? 0 : bytesWritten;
            }
        }

        public void SerialBreak(bool state)
        {
            lock (ftdiLock)
            {
                if (ftdi == null)
                {
                    throw new Exception("Transport not open");
                }
                ftdi.SetBreak(state);
            }
        }

        public void Flush()
        {
            lock (ftdiLock)
            {
                if (ftdi == null)
                {
                    throw new Exception("Transport not open");
                }
                // Discards both the receive and the transmit buffers.
                ftdi.Purge((FTDI.FT_PURGE.FT_PURGE_RX | FTDI.FT_PURGE.FT_PURGE_TX));
            }
        }

        /// <summary>
        /// Returns an empty string when the transport is closed or the query fails.
        /// </summary>
        public String GetDeviceName()
        {
            string description;
            if ((ftdi == null) || (ftdi.GetDescription(out description) != FTDI.FT_STATUS.FT_OK))
            {
                return String.Empty;
            }

            return description;
        }

        /// <summary>
        /// The empty default delegate keeps the event non-null before any subscriber is added.
        /// </summary>
        public event EventHandler<TransportDataReceivedEventArgs> DataReceived = delegate { };

        /// <summary>
        /// Protected so that subclasses can serialize their own device calls with this class's
        /// calls.
        /// </summary>
        protected object ftdiLock = new object();
        /// <summary>
        /// Signalled by the driver when data arrives; an auto reset lets each wake consume one
        /// signal, and each wake drains all the bytes available.
        /// </summary>
        private AutoResetEvent ftdiRXEvent = new AutoResetEvent(false);
        /// <summary>
        /// Replaced on each Open and set by Close to stop the reader.
        /// </summary>
        private ManualResetEvent threadExitEvent = new ManualResetEvent(false);
    }
}
