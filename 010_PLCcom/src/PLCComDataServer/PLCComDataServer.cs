using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using PLCcom.ExternalLogging;
using System.Globalization;

namespace PLCcom.PLCComDataServer
{
    /// <summary>
    /// Basis class for communication with PLC-devices. This class is generic. This means that it contains only methods for all PLC-Devices.
    /// Use PLCComDataServer_TCP or PLCComDataServer_MPI/PPI to communicate with PLCs.
    /// </summary>
    public abstract class PLCComDataServer : IDisposable
    {
        #region "private memebers"
        /// <summary>
        /// Every derived constructor sets this. The control loop, Dispose, getDeviceInfo and
        /// GetParameterString all use it directly.
        /// </summary>
        internal PLCcomDevice Device = null;
        /// <summary>
        /// Defaults to 1000 ms. Only SetCycleDelayMilliSeconds rejects values of zero or below;
        /// derived constructors assign whatever value they are given.
        /// </summary>
        internal int CycleDelayMilliseconds = 1000;
        /// <summary>
        /// Defaults to a random GUID until a constructor replaces it. It is the source name on log
        /// entries and pushed values, and the key under which connectors are registered.
        /// </summary>
        internal string ServerName = Guid.NewGuid().ToString();
        internal string Description;
        internal Guid DeviceIdentifier = Guid.NewGuid();
        //
        private bool FServerStarted = false;
        private Thread PLCComThread;

        /// <summary>
        /// The request set and the result cache are only changed under lock(this), which is also
        /// held for a whole read cycle. Adding or removing requests therefore waits until a running
        /// cycle ends.
        /// </summary>
        private ReadWriteRequestSet requestset = new ReadWriteRequestSet();
        /// <summary>
        /// Holds the last result per item key. Change detection compares against it, and
        /// GetReadDataResult answers from it.
        /// </summary>
        private Dictionary<string, ReadDataResult> _resultDictionary = new Dictionary<string, ReadDataResult>();
        /// <summary>
        /// Stays null until StartServer or AddOrReplaceLoggingConnector creates it. The connector
        /// getters return an empty array or null in that state.
        /// </summary>
        private LoggingConnectorRegistry FLoggingHub = null;
        #endregion
        #region "constructors and destructors"
        protected PLCComDataServer()
        {

        }
        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {

            // Each teardown step swallows its own exception so a failing disconnect cannot stop
            // the server from being stopped and the device from being disposed.
            try
            {
                Device.DisConnect();
            }
            catch (Exception)
            {

            }

            try
            {
                StopServer();
            }
            catch (Exception)
            {

            }

            // This is an extra pause before the device is disposed, on top of the wait inside
            // StopServer.
            Thread.Sleep(1000);

            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            GC.SuppressFinalize(this);
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~PLCComDataServer()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.

            Dispose(false);
        }

        /// <summary>
        /// Both Dispose and the finalizer call this with the same effect, because fDisposing is not
        /// checked. The disconnect and dispose are wrapped separately so a failing disconnect still
        /// lets Dispose run.
        /// </summary>
        protected virtual void Dispose(bool fDisposing)
        {
            if (Device != null)
            {
                try
                {
                    Device.DisConnect();
                }
                catch (Exception)
                {

                }
                try
                {
                    Device.Dispose();
                }
                catch (Exception)
                {

                }
            }
        }
        #endregion
        #region "events"
        public delegate void ConnectionStateChangeEventHandler(object sender, eConnectionState state);
        public event ConnectionStateChangeEventHandler OnConnectionStateChange;

        public delegate void ReadDataResultChangeEventHandler(object sender, ReadDataResult Result);
        public event ReadDataResultChangeEventHandler OnReadDataResultChange;

        public delegate void OnIncomingLogEntryDelegate(LogEntry[] Log);
        public event OnIncomingLogEntryDelegate OnIncomingLogEntry;
        #endregion
        #region "private routines"
        /// <summary>
        /// Connection state is relayed from the device's own event, with this server as the sender.
        /// </summary>
        internal void RaiseConnectionStateChange(eConnectionState state)
        {
            // Event will be null if there are no subscribers 
            if (OnConnectionStateChange != null)
            {
                OnConnectionStateChange(this, state);
            }
        }
        // This method takes the read result set and fires the event that data has been read from PLC
        internal void RaiseReadDataResultChange(ReadDataResult Result)
        {
            // Event will be null if there are no subscribers 
            if (OnReadDataResultChange != null)
            {
                // This runs on the polling thread while lock(this) is held. A slow handler delays
                // the cycle and blocks other threads that add, remove or clear requests.
                OnReadDataResultChange(this, Result);
            }
        }
        /// <summary>
        /// The logging registry also uses this as its callback, so connector log entries reach the
        /// same subscribers.
        /// </summary>
        internal void RaiseLogEntries(LogEntry[] Log)
        {
            // Event will be null if there are no subscribers 
            if (OnIncomingLogEntry != null)
            {
                OnIncomingLogEntry(Log);
            }
        }
        internal void RaiseLogEntry(LogEntry Log)
        {
            RaiseLogEntries(new LogEntry[] { Log });
        }
        /// <summary>
        /// Each cycle reads all requests and raises their log entries. A result is reported and
        /// pushed to the loggers when its key is new or its value or quality changed. The newest
        /// result is then cached. An exception is logged as an Error entry and polling continues.
        /// </summary>
        private void InternalGet()
        {
            ReadDataResult result;
            bool valueUnchanged;

            // This is the control loop. It is running in an extra thread
            using (CycleStopwatch sw = new CycleStopwatch())
            {
                while (FServerStarted)
                {

                    try
                    {
                        lock (this)
                        {
                            // The flag is checked again after taking the lock, because StopServer
                            // may have cleared it while this thread was waiting.
                            if (FServerStarted == true)
                            {
                                foreach (var item1 in Device.ReadWriteData(requestset).GetReadDataResults())
                                {
                                    var result_wdr = item1;

                                    if (BigEndianReader.Session.eGetPlatform() != StatusCodes.ConnectionStatus.WM35 && BigEndianReader.Session.eGetPlatform() != StatusCodes.ConnectionStatus.CF35)
                                    {
                                        result_wdr.AddErrorMessageIfNonExists((-11048).ToString());
                                    }

                                    if (result_wdr.Log.GetLogEntries().Count > 0)
                                    {
                                        RaiseLogEntries(result_wdr.Log.GetLogEntries().ToArray());
                                    }

                                    if (_resultDictionary.ContainsKey(result_wdr.Itemkey))
                                    {
                                        result = _resultDictionary[result_wdr.Itemkey];
                                        // This starts as false, so a data type not listed below
                                        // counts as changed on every cycle.
                                        valueUnchanged = false;
                                        // The casts assume the cached and new results hold arrays
                                        // of the same element type. If a key changes type, an
                                        // InvalidCastException is thrown, and the outer catch logs
                                        // it.
                                        switch (result_wdr.DataType)
                                        {
                                            case eDataType.BIT:
                                                valueUnchanged = (((bool[])result.GetValues()).SequenceEqual((bool[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.BYTE:
                                                valueUnchanged = ArrayComparer.ByteArrayCompare((byte[])result.GetValues(), (byte[])result_wdr.GetValues());
                                                break;
                                            case eDataType.INT:
                                                valueUnchanged = (((Int16[])result.GetValues()).SequenceEqual((Int16[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.DINT:
                                                valueUnchanged = (((Int32[])result.GetValues()).SequenceEqual((Int32[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.WORD:
                                                valueUnchanged = (((UInt16[])result.GetValues()).SequenceEqual((UInt16[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.DWORD:
                                                valueUnchanged = (((UInt32[])result.GetValues()).SequenceEqual((UInt32[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.REAL:
                                                // SequenceEqual uses float.Equals, where NaN equals
                                                // NaN, so a value that stays NaN is not reported on
                                                // every cycle.
                                                valueUnchanged = (((float[])result.GetValues()).SequenceEqual((float[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.RAWDATA:
                                                valueUnchanged = ArrayComparer.ByteArrayCompare((byte[])result.GetValues(), (byte[])result_wdr.GetValues());
                                                break;
                                            case eDataType.BCD8:
                                                valueUnchanged = ArrayComparer.ByteArrayCompare((byte[])result.GetValues(), (byte[])result_wdr.GetValues());
                                                break;
                                            case eDataType.BCD16:
                                                valueUnchanged = (((Int16[])result.GetValues()).SequenceEqual((Int16[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.BCD32:
                                                valueUnchanged = (((Int32[])result.GetValues()).SequenceEqual((Int32[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.BCD64:
                                                valueUnchanged = (((Int64[])result.GetValues()).SequenceEqual((Int64[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.DATETIME:
                                            case eDataType.DATE_AND_TIME:
                                                valueUnchanged = (((DateTime[])result.GetValues()).SequenceEqual((DateTime[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.S5TIME:
                                                valueUnchanged = (((TimeSpan[])result.GetValues()).SequenceEqual((TimeSpan[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.TIME_OF_DAY:
                                                valueUnchanged = (((TimeSpan[])result.GetValues()).SequenceEqual((TimeSpan[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.TIME:
                                                valueUnchanged = (((TimeSpan[])result.GetValues()).SequenceEqual((TimeSpan[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.DATE:
                                                valueUnchanged = (((DateTime[])result.GetValues()).SequenceEqual((DateTime[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.STRING:
                                                valueUnchanged = (((string[])result.GetValues()).SequenceEqual((string[])result_wdr.GetValues()));
                                                break;
                                            case eDataType.S7_STRING:
                                                valueUnchanged = (((string[])result.GetValues()).SequenceEqual((string[])result_wdr.GetValues()));
                                                break;
                                        }
                                        // no value or quality change means nothing to report
                                        if (!(valueUnchanged == true && result.Quality == result_wdr.Quality))
                                        {
                                            // if value or quality changes we must log the change to the external loggers
                                            RaiseReadDataResultChange(result_wdr);

                                            if (result_wdr.Log.GetLogEntries().Count > 0)
                                            {
                                                RaiseLogEntries(result_wdr.Log.GetLogEntries().ToArray());
                                            }

                                            // The values are joined with commas, using each
                                            // element's ToString in the current culture. For
                                            // example, {1, 2, 3} becomes "1,2,3".
                                            StringBuilder sb = new StringBuilder();
                                            for (int i = 0; i < result_wdr.GetValues().Length; i++)
                                            {
                                                sb.Append(result_wdr.GetValues().GetValue(i).ToString());
                                                if (i < (result_wdr.GetValues().Length - 1))
                                                {
                                                    sb.Append(',');
                                                }
                                            }
                                            // The timestamp is the local time of the push, not the
                                            // time the PLC was read.
                                            FLoggingHub.PushValue(new Value(DateTime.Now, ServerName, result_wdr.Itemkey, sb.ToString(), result_wdr.DataType.ToString(), result_wdr.Quality.ToString()));
                                        }
                                        // The cache is replaced even when nothing changed, so the
                                        // next comparison is against the latest read.
                                        _resultDictionary[result_wdr.Itemkey] = result_wdr;
                                    }
                                    else // If the key is unknown, we add it to our dictionary. It is sufficient to log when the value was added
                                    {
                                        // The first result for a key is always reported and
                                        // pushed, whatever its quality.
                                        RaiseReadDataResultChange(result_wdr);

                                        _resultDictionary.Add(result_wdr.Itemkey, result_wdr);
                                        StringBuilder sb = new StringBuilder();
                                        for (int i = 0; i < result_wdr.GetValues().Length; i++)
                                        {
                                            sb.Append(result_wdr.GetValues().GetValue(i).ToString());
                                            if (i < (result_wdr.GetValues().Length - 1))
                                            {
                                                sb.Append(',');
                                            }
                                        }
                                        FLoggingHub.PushValue(new Value(DateTime.Now, ServerName, result_wdr.Itemkey, sb.ToString(), result_wdr.DataType.ToString(), result_wdr.Quality.ToString()));

                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // One failing item ends the whole cycle, so items after it are neither
                        // compared nor cached until the next cycle.
                        RaiseLogEntry(new LogEntry(DateTime.Now, ServerName, ex.Message, eLogLevel.Error));
                    }


                    // safety net for fast cycles
                    sw.Stop();
                    if (FServerStarted == true)
                    {
                        // The thread sleeps for the rest of the cycle, but never less than 15 ms.
                        // With a delay of 1000: a 300 ms cycle sleeps 700, a 990 ms cycle sleeps
                        // 15, and a 1500 ms cycle sleeps 15.
                        Thread.Sleep(CycleDelayMilliseconds - (int)sw.ElapsedMilliseconds < 15 ? 15 : CycleDelayMilliseconds - (int)sw.ElapsedMilliseconds);
                    }
                    // The stopwatch restarts after the sleep, so the next measurement covers only
                    // the read and processing time.
                    sw.Reset();
                    sw.Start();
                }
            }
        }
        #endregion
        #region "public routines"


        /// <summary>
        /// Starts the control loop
        /// </summary>
        public void StartServer()
        {
            // A second call throws instead of starting another polling thread.
            if (FServerStarted == true)
            {
                throw new Exception(ResourceStrings.GetString(411900296));
            }
            // The hub must exist before the thread starts, because the loop pushes values to it
            // without checking for null.
            if (FLoggingHub == null)
            {
                FLoggingHub = new LoggingConnectorRegistry();
                FLoggingHub.SetLogEntriesCallback(new LoggingConnectorRegistry.LogEntriesCallback(RaiseLogEntries));
            }
            FServerStarted = true;
            // The thread is a foreground thread by default, so it keeps the process alive until
            // StopServer ends it.
            PLCComThread = new Thread(InternalGet);
            PLCComThread.Start();

        }
        public void SetReadOptimizationMode(eReadOptimizationMode value)
        {
            requestset.SetReadOptimizationMode(value);
        }
        public eReadOptimizationMode GetReadOptimizationMode()
        {
            return requestset.GetReadOptimizationMode();
        }
        /// <summary>
        /// Stops the server physically
        /// </summary>

        public void StopServer()
        {
            try
            {
                // The wait is the cycle delay plus 50 ms, so a 1000 ms delay waits 1050 ms. This
                // normally lets the loop see the cleared flag and exit on its own before Abort is
                // tried.
                FServerStarted = false;
                Thread.Sleep(Math.Abs(CycleDelayMilliseconds) + 50);
                try
                {

                    // If StartServer was never called, PLCComThread is null. The exception is
                    // swallowed and the connectors are still stopped.
                    PLCComThread.Abort();


                }
                catch (PlatformNotSupportedException)
                {

                    // expected since CE does not support Thread.Abort
                }
                catch (Exception)
                {

                }
                // stop all connectors to flush buffers
                foreach (var item1 in GetLoggingConnectors())
                {
                    var item = item1;
                    item.Stop();
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Adds a connecter to the logging hub of this server
        /// </summary>
        /// <param name="Connector">The connector that should be added to the logging pipeline</param>
        public void AddOrReplaceLoggingConnector(LoggingConnector Connector)
        {
            // The hub is created the same way as in StartServer, so connectors can be added before
            // the server starts.
            if (FLoggingHub == null)
            {
                FLoggingHub = new LoggingConnectorRegistry();
                FLoggingHub.SetLogEntriesCallback(new LoggingConnectorRegistry.LogEntriesCallback(RaiseLogEntries));
            }
            // The connector is registered under the ServerName current at the time of the call.
            FLoggingHub.AddOrReplaceConnector(ServerName, Connector);
        }
        /// <summary>
        /// Removes the connector from the logging hub, looked up by its name
        /// </summary>
        /// <param name="Connectorname">Name of the connector to be removed</param>
        public void RemoveLoggingConnector(string Connectorname)
        {
            // Before any hub exists there is nothing to remove, so this does nothing.
            if (FLoggingHub == null)
                return;
            FLoggingHub.RemoveConnector(Connectorname);
        }

        /// <summary>
        /// Gets the current status of the control loop
        /// </summary>
        /// <returns>True if the server is running, otherwise false</returns>
        public bool GetState()
        {
            return (FServerStarted);
        }

        /// <summary>
        /// Gets the name of this server
        /// </summary>
        /// <returns>Name</returns>
        public string GetServerName()
        {
            return (ServerName);
        }

        /// <summary>
        /// Sets the loop cycle delay in millisecond for the server
        /// </summary>
        /// <param name="CycleDelayMilliSecond">Time in milliseconds</param>
        public void SetCycleDelayMilliSeconds(int CycleDelayMilliSecond)
        {
            // avoid negative value
            if (CycleDelayMilliSecond > 0)
            {
                CycleDelayMilliseconds = CycleDelayMilliSecond;
            }
            else
            {
                throw new Exception(ResourceStrings.GetString(411899999));

            }

        }

        /// <summary>
        /// Gets the current loop cycle delay in millisecond
        /// </summary>
        /// <returns>Time in milliseconds</returns>
        public int GetCycleDelayMilliSeconds()
        {
            return (CycleDelayMilliseconds);
        }
        /// <summary>
        /// Gets the device info.
        /// </summary>
        /// <returns></returns>
        public BasicInfoResult getDeviceInfo()
        {
            return (Device.DeviceInfo);
        }
        /// <summary>
        /// Adds the ReadDataRequest to the requestset. The itemkey is returned from the ReadDataRequest
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddReadDataRequest(ReadDataRequest value)
        {
            // The lock keeps the request set from changing during a read cycle. The result is
            // always true.
            lock (this)
            {

                requestset.AddRequest(value);
                return true;
            }

        }

        /// <summary>
        /// Adds the ReadDataRequest to the requestset
        /// </summary>
        /// <param name="value"></param>
        /// <param name="ItemKey"></param>
        /// <returns></returns>
        [Obsolete("AddReadDataRequest(ReadDataRequest value, String ItemKey) has been deprecated. Use AddReadDataRequest(ReadDataRequest value) instead and assign the value for ItemKey manually.", true)]
        public bool AddReadDataRequest(ReadDataRequest value, string ItemKey)
        {
            lock (this)
            {
                value.Itemkey = ItemKey;
                requestset.AddRequest(value);
                return true;
            }
        }
        /// <summary>
        /// Removes a request from the request set, referenced by its key
        /// </summary>
        /// <param name="requestKey">the key of the request that should be removed</param>
        /// <returns></returns>
        public bool RemoveReadDataRequest(string requestKey)
        {
            lock (this)
            {
                bool wasRemoved = requestset.RemoveRequest(requestKey);
                if (wasRemoved)
                {
                    // The cached result is dropped too, so if the same key is added again it is
                    // reported as new.
                    _resultDictionary.Remove(requestKey);
                }

                return wasRemoved;
            }
        }
        /// <summary>
        /// Removes a requestfrom the request set, referenced by its key Guid
        /// </summary>
        /// <param name="requestKey">the Guid of the request that should be removed</param>
        /// <returns></returns>
        public bool RemoveReadDataRequest(Guid requestKey)
        {
            lock (this)
            {
                bool wasRemoved = requestset.RemoveRequest(requestKey);
                if (wasRemoved)
                {
                    // Cached results are keyed by Itemkey strings. This clears an entry only if
                    // its Itemkey equals the Guid's default ToString form, which is lowercase and
                    // hyphenated.
                    _resultDictionary.Remove(requestKey.ToString());
                }

                return wasRemoved;
            }
        }
        /// <summary>
        /// Clears the request set thus removed all elements from the list
        /// </summary>
        public void Clear()
        {
            lock (this)
            {

                requestset.ClearAllRequests();
                // Both are cleared together, so every request added afterwards is reported as new
                // on its first read.
                _resultDictionary.Clear();
            }

        }

        /// <summary>
        /// Gets all request from the ReadDataRequestSet
        /// </summary>
        /// <returns></returns>
        public ReadDataRequest[] GetReadDataRequests()
        {
            return (CopyReadDataRequests());
        }
        /// <summary>
        /// Gets a specific request identified by its guid from the read request. A copy of the request is returned, so editing it will not affect the request set
        /// </summary>
        /// <param name="requestKey">Guid of the request that should be retrieved</param>
        /// <param name="value">the request</param>
        /// <returns></returns>
        public bool TryGetReadDataRequest(Guid requestKey, out ReadDataRequest value)
        {
            return (requestset.TryGetReadDataRequests(requestKey, out value));
        }
        /// <summary>
        /// Retrieves all connectors from the server
        /// </summary>
        /// <returns></returns>
        public LoggingConnector[] GetLoggingConnectors()
        {
            if (FLoggingHub == null)
                return new LoggingConnector[0];
            return (FLoggingHub.GetLoggingConnectors());
        }
        /// <summary>
        /// Retrieves a specific connector looked up by its name
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public LoggingConnector GetLoggingConnectorPerName(string Name)
        {
            if (FLoggingHub == null)
                return null;
            return (FLoggingHub.GetLoggingConnectorPerName(Name));
        }
        internal ReadDataRequest[] CopyReadDataRequests()
        {
            // Returns a new array, so adding or removing entries in it does not change the request
            // set.
            ReadDataRequest[] result = new ReadDataRequest[requestset.GetReadDataRequests().Count];
            requestset.GetReadDataRequests().CopyTo(result, 0);
            return (result);
        }
        /// <summary>
        /// Returns the last known result to the given itemkey
        /// </summary>
        /// <param name="ItemKey"></param>
        /// <returns></returns>
        public ReadDataResult GetReadDataResult(string ItemKey)
        {
            if (_resultDictionary.ContainsKey(ItemKey))
            {
                return (_resultDictionary[ItemKey]);
            }
            // An unknown key returns a placeholder with quality BAD_OBJECT_DOES_NOT_EXIST rather
            // than null.
            ReadDataResult result = new ReadDataResult((ReadDataRequest)null);
            result.SetItemkey(ItemKey);
            result.SetQuality(OperationResult.eQuality.BAD_OBJECT_DOES_NOT_EXIST);
            return (result);
        }
        /// <summary>
        /// Returns the server as a string respresenting type, name and connection settings
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Description);
            sb.Append(ResourceStrings.GetString(411899952));
            sb.Append(GetParameterString());
            return (String.Format(CultureInfo.InvariantCulture, sb.ToString()));
        }

        /// <summary>
        /// Returns the server as a string respresenting type, name and connection settings
        /// </summary>
        /// <returns></returns>
        public abstract String GetParameterString();
        public Guid DeviceGuid
        {
            get { return DeviceIdentifier; }
        }
        /// <summary>
        /// Without this call, DeviceGuid is a random GUID for each instance.
        /// </summary>
        internal void SetDeviceIdentifier(Guid value)
        {
            DeviceIdentifier = value;
        }

        #endregion
    }
}
