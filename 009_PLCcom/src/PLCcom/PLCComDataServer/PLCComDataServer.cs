/*
 * Polls a PLC device on a background thread and reports only those read results that are new or
 * have changed. Callers fill a shared request set. StartServer then runs a loop that, under a lock
 * on the instance, hands the whole set to the device each cycle. The loop compares every returned
 * result with the last one stored for its item key, and only for new or changed items does it
 * raise OnReadDataResultChange and broadcast a text record to the registered logging connectors.
 * The request set and the result cache are shared by the public methods and the loop, all
 * serialised through lock(this). The connector registry is created lazily, and its log output is
 * routed back into OnIncomingLogEntry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using PLCcom.ExternalLogging;


namespace PLCcom.PLCComDataServer
{
    /// <summary>
    /// Abstract base that owns the polling thread, the request set, the per-item result cache and
    /// the logging registry; subclasses only have to provide GetParameterString.
    /// </summary>
    public abstract class PLCComDataServer: IDisposable
    {
      
        /// <summary>
        /// Signature for handlers that receive one result whose values or quality differ from the
        /// previously cached one for the same item key.
        /// </summary>
        public delegate void ReadDataResultChangeEventHandler(object sender, ReadDataResult Result);
        public delegate void ConnectionStateChangeEventHandler(object sender, eConnectionState e);
        
        

        /// <summary>
        /// Log entries arrive in batches: a result's whole diagnostic log is sent at once, while
        /// single entries are wrapped in a one-element array.
        /// </summary>
        public delegate void OnIncomingLogEntryDelegate(LogEntry[] e);

      
        /// <summary>
        /// Raises OnConnectionStateChange with this server as sender; with no subscribers the call
        /// does nothing.
        /// </summary>
        internal void SendConnectionStateChange(eConnectionState e)
        {
            if (OnConnectionStateChange != null)
                OnConnectionStateChange(this, e);
        }

        /// <summary>
        /// Raises OnReadDataResultChange; cyclicRoutine calls this only for first-seen items and
        /// for items whose values or quality changed.
        /// </summary>
        internal void SendReadDataResultChange(ReadDataResult e)
        {
            if (OnReadDataResultChange != null)
                OnReadDataResultChange(this, e);
        }

        /// <summary>
        /// Forwards a batch of entries to OnIncomingLogEntry; with no subscribers the batch is
        /// discarded.
        /// </summary>
        internal void SendLogEntries(LogEntry[] e)
        {
            if (OnIncomingLogEntry != null)
                OnIncomingLogEntry(e);
        }
        /// <summary>
        /// Adapter to the array-based event; it is also the handler given to the connector registry
        /// and the target for exceptions caught in the loop.
        /// </summary>
        internal void SendLogEntry(LogEntry e)
        {
            SendLogEntries(new LogEntry[] { e });
        }



        //
        // private members
        //

        internal PLCcomDevice device;

        
        /// <summary>
        /// Target period of one polling cycle, which cyclicRoutine shortens by the time spent
        /// working; StopServer also waits this long plus 50 ms.
        /// </summary>
        internal int cycleDelayMilliseconds = 1000; //Basic Value
        /// <summary>
        /// Random per instance; used as the name under which connectors are registered and as the
        /// source in broadcast values and log entries.
        /// </summary>
        internal string serverName = Guid.NewGuid().ToString();
        /// <summary>
        /// Random per instance until SetDeviceGuid replaces it.
        /// </summary>
        internal Guid deviceGuid = Guid.NewGuid();

        /// <summary>
        /// Leading part of ToString.
        /// </summary>
        internal string displayName;

        /// <summary>
        /// Run flag: set by StartServer, cleared by StopServer, checked by the loop before each
        /// pass, inside the lock and before sleeping.
        /// </summary>
        private bool enableWork;

        /// <summary>
        /// The polling thread; it stays null until the first StartServer.
        /// </summary>
        private Thread cyclicThread;

        /// <summary>
        /// Pending read/write requests; the loop passes the entire set to the device in one call
        /// per cycle.
        /// </summary>
        private ReadWriteRequestSet ReadWriteRequests = new ReadWriteRequestSet();
        /// <summary>
        /// Last result per item key; change detection compares against it, and GetReadDataResult
        /// reads from it.
        /// </summary>
        private Dictionary<string, ReadDataResult> ReadDataResultDatabase = new Dictionary<string, ReadDataResult>();

        // Observer pattern stuff
        public event ConnectionStateChangeEventHandler OnConnectionStateChange;

        public event ReadDataResultChangeEventHandler OnReadDataResultChange;
        public event OnIncomingLogEntryDelegate OnIncomingLogEntry;

        /// <summary>
        /// Registry of logging connectors; it stays null until StartServer or
        /// AddOrReplaceLoggingConnector first runs, so every reader checks for null.
        /// </summary>
        private ConnectorRegistry finished;

        //
        // Constructor
        //

        protected PLCComDataServer()
        {
        }

        //
        // Destructor
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Disconnects first, then stops the loop and waits a further second, then lets
        /// Dispose(true) disconnect again and dispose the device; each step swallows its own
        /// exceptions so the later steps still run.
        /// </summary>
        void IDisposable.Dispose()
        {
            try
            {
                device.DisConnect();
            }
            catch (Exception)
            {
            }

            // stop server
            try
            {
                this.StopServer();
            }
            catch (Exception)
            {
            }

            //Wait for finishing
            Thread.Sleep(1000);
            // Cleanup is done explicitly here, so the finalizer is suppressed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer only releases the device; it does not clear enableWork or stop the polling
        /// thread.
        /// </summary>
        ~PLCComDataServer()
        {
            Dispose(false);
        }

        /**
         * Internal dispose function
         */
        protected virtual void Dispose(bool fDisposing)
        {
            // fDisposing is not consulted; both paths disconnect and dispose the device when one
            // is set, and do nothing when it is null.
            if (device != null)
            {
                try
                {
                    device.DisConnect();
                }
                catch (Exception)
                {
                }

                try
                {
                    device.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        //
        // public members
        //

        /**
         * Starts the PLCcom Server
         */
        public void StartServer()
        {
            // A second start while running is rejected. The registry is created here only if
            // AddOrReplaceLoggingConnector has not already done so, and it is kept across
            // Stop/Start.
            if (enableWork)
            {
                throw new Exception(PLCcomSystemText.GetString((int)TextIDs.ALREADY_RUNNING));
            }else  if (this.finished == null){
				finished=new ConnectorRegistry();
				// Routes log entries produced by the registry into OnIncomingLogEntry.
				this.finished.AddLogHandler(new ConnectorRegistry.LogHandler(SendLogEntry));
			}
            // set flag
            enableWork = true;

            // create a new thread
            cyclicThread = new Thread(cyclicRoutine);

            // start thread
            cyclicThread.Start();
        }

        /**
         * Set the Method of how to optimize reading data
         */
        public void SetReadOptimizationMode(eReadOptimizationMode value)
        {
            // Delegates to the request set, which decides how reads are grouped when the device
            // processes them.
            ReadWriteRequests.SetReadOptimizationMode(value);
        }

        /**
         * Get the ReadOptimizationMode that is used
         */

        public eReadOptimizationMode GetReadOptimizationMode()
        {
            return ReadWriteRequests.GetReadOptimizationMode();
        }

        /**
         * Stops the PLCcom Server
         */
        public void StopServer()
        {
            
            // Clears the flag first so the loop exits after its current pass, then sleeps
            // |cycleDelay| + 50 ms (1050 ms with the default). The loop's own sleep never exceeds
            // cycleDelay, so a normal pass has usually finished before the abort.
            try
            {
                // set flag
                enableWork = false;

                //Wait until current datacommunication is complete
                Thread.Sleep(Math.Abs(cycleDelayMilliseconds) + 50);
                        
                //Maybe thread is not running
                try
                {
                    // Before any StartServer the thread is null; the exception that results is
                    // swallowed by the generic catch, and the connectors are still stopped below.
                    this.cyclicThread.Abort();
                }
                catch(PlatformNotSupportedException)
                {
                    //Ignore
                    //Need for mono on linux
                }
                catch (Exception)
                {
                }
                
                // Connectors are stopped on every StopServer, even when the thread was never
                // started.
                foreach(LoggingConnector con in GetLoggingConnectors())
                {
                    con.StopRunning();
                }
            }
            catch(Exception)
            {}
        }

        /**
         * Adds a LoggingConnector
         */
        public void AddOrReplaceLoggingConnector(LoggingConnector Connector)
        {
            // Same lazy initialisation as in StartServer, so connectors can be added before the
            // server starts.
            if (this.finished == null){
				finished=new ConnectorRegistry();
				this.finished.AddLogHandler(new ConnectorRegistry.LogHandler(SendLogEntry));
			}
            // The connector is stored together with this server's random name.
            this.finished.Register(serverName, Connector);
        }

        /**
         * Remove the spefied LoggingConnector
         */
        public void RemoveLoggingConnector(string Connectorname)
        {
            // With no registry yet there is nothing to remove.
            if (finished == null) return;
            finished.Unregister(Connectorname);
        }

        /**
         * Returns true if server is running
         */
        public bool GetState()
        {
            // Reflects only the flag, not whether the thread is alive: it is true from StartServer
            // until StopServer begins.
            return enableWork;
        }

        /**
         * Gets the Name of the Server
         */
        public string GetServerName()
        {
            return serverName;
        }

        /**
         * Set the minal Delay Time between 2 cycles
         */
        public void SetCycleDelayMilliSeconds(Int32 CycleDelayMilliSecond)
        {
            // Zero and negative values are rejected, so the loop's arithmetic always starts from a
            // positive period.
            if (CycleDelayMilliSecond > 0)
            {
                this.cycleDelayMilliseconds = CycleDelayMilliSecond;
            }
            else
            {
                throw new Exception(PLCcomSystemText.GetString((int)TextIDs.TIME_IS_NOT_ALLOWED_TO_BE_ZERO_OR_NEGATIVE));
            }
        }

        /**
         * Get the Delay time between 2 cycles
         */
        public Int32 GetCycleDelayMilliSeconds()
        {
            return this.cycleDelayMilliseconds;
        }
        
        /**
         * Returns Information like OrderCoode
         */
        public BasicInfoResult getDeviceInfo(){
            // Reads straight from the device with no null check.
            return device.DeviceInfo;
        }
		

        /**
         *  Add a ReadDataRequest struct to the queue
         */
        public bool AddReadDataRequest(ReadDataRequest value)
        {
           
            // Taking the lock means a request is never added while the loop is in the middle of a
            // device round-trip; the method always returns true.
            lock (this)
            {
                ReadWriteRequests.AddRequest(value);
                return true;
            }
            
        }

        /**
         * Add a ReadDataRequest struct to the queue with a key
         * The key let you easy find your request in the ReadDataResult
         * You can find your request in the result under your value
         */
        [Obsolete("AddReadDataRequest(ReadDataRequest value, String ItemKey) has been deprecated. Use AddReadDataRequest(ReadDataRequest value) instead and assign the value for ItemKey manually.", true)]
        public bool AddReadDataRequest(ReadDataRequest value, String ItemKey)
        {
            // Marked obsolete as an error, so calls do not compile; it writes the key into the
            // request before queuing it.
            lock (this)
            {
                value.Itemkey = ItemKey;
                ReadWriteRequests.AddRequest(value);
                return true;
            }
        }
        
        /**
         * Removes the ReadDataRequest struct
         */
        public bool RemoveReadDataRequest(String requestKey)
        {
            // The cached result is removed only if the request was found. The string is normalised
            // through Guid, so an upper-case key maps to the lower-case hyphenated form that
            // Guid.ToString produces.
            lock (this)
            {
                bool res = ReadWriteRequests.RemoveRequest(requestKey);
                if (res)
                {
                    ReadDataResultDatabase.Remove(new Guid(requestKey).ToString());
                }
                return res;
            }
        }
         

        /**
         * Removes the ReadDataRequest struct by Guid
         */

        public bool RemoveReadDataRequest(Guid requestKey)
        {
            lock (this)
            {
                // Same as the string overload; the cache entry is looked up by
                // requestKey.ToString().
                bool res = ReadWriteRequests.RemoveRequest(requestKey);
                if (res)
                {
                    ReadDataResultDatabase.Remove(requestKey.ToString());
                }
                return res;
            }
            
        }

        /**
         * Removes all Requests
         */

        public void Clear()
        {
            // Both collections are cleared in one locked step, so the loop never sees requests
            // without cache entries or the reverse.
            lock (this)
            {
                ReadWriteRequests.ClearAllRequests();
                ReadDataResultDatabase.Clear();
            }
            
        }

        /**
         * Returns the Reqeust Queue
         */
        public ReadDataRequest[] GetReadDataRequests()
        {

            // Returns a snapshot array rather than the live collection.
            return SafeGetReadDataRequests();
        }

        /**
         * Search for a ReadDataRequest by Guid
         */

        public bool TryGetReadDataRequest(Guid requestKey, out ReadDataRequest value)
        {
            // Delegates the lookup to the request set.
            return ReadWriteRequests.TryGetReadDataRequests(requestKey, out value);
            
        }

        /**
         * Gets the Loggingconnectors
         */

        public LoggingConnector[] GetLoggingConnectors()
        {
            // Returns an empty array rather than null while no registry exists.
            if (finished == null) return new LoggingConnector[0];
            else return finished.GetConnectors();
        }

        /**
         * Gets a special Loggingconnector
         */

        public LoggingConnector GetLoggingConnectorPerName(string Name)
        {
            // Returns null while no registry exists; otherwise the registry decides the result for
            // an unknown name.
            if (finished == null) return null;
            return finished.GetConnector(Name);
        }


        //
        // Internal methods
        //

        /**
         * Gets the Readdatarequests from the structure
         */

        internal ReadDataRequest[] SafeGetReadDataRequests()
        {
            // Copies the request collection into a fresh array so callers cannot modify the set
            // the loop works on.
            ReadDataRequest[] tempRDR = new ReadDataRequest[this.ReadWriteRequests.GetReadDataRequests().Count];
            this.ReadWriteRequests.GetReadDataRequests().CopyTo(tempRDR, 0);

            return tempRDR;
        }


        /**
         * Get the Result of an Item by ItemKey
         */
        public ReadDataResult GetReadDataResult(string ItemKey)
        {
            lock (this)
            {
                // An unknown key yields a placeholder with quality BAD_OBJECT_DOES_NOT_EXIST
                // instead of null; the placeholder is not stored in the cache.
                if (ReadDataResultDatabase.ContainsKey(ItemKey))
                {
                    return ReadDataResultDatabase[ItemKey];
                }
                else
                {
                    ReadDataResult result = new ReadDataResult((ReadDataRequest)null);
                    result.SetItemKey(ItemKey);
                    result.SetQuality(OperationResult.eQuality.BAD_OBJECT_DOES_NOT_EXIST);
                    return result;
                }
            }
        }


        //
        // private methods
        //


        /**
         * The cyclic routine which is to be run in a dedicated thread which uses the connection and handles the requests and writes back the results
         */
        private void cyclicRoutine()
        {
            // Measures each pass from the end of the previous sleep until the pass finishes, so
            // the following sleep can subtract it.
            CycleStopwatch stopwatch = new CycleStopwatch();
            try
            {

                // Thread-Schleife, die unendlich durchlaufen wird bis Thread von aussen als beendet markiert wird.
                while (enableWork)
                {
                    // The lock is held for the whole device round-trip and result processing, so
                    // Add, Remove, Clear and GetReadDataResult block until the pass ends.
                    lock (this)
                    {
                        try
                        {
                            // Check, ob die Steuervariable immer noch true ist
                            if (enableWork)
                            {
                                // One call covers every queued request; its results are then
                                // handled one by one.
                                foreach (ReadDataResult cur_rdr in device.ReadWriteData(this.ReadWriteRequests).GetReadDataResults())
                                {
									// When the validator reports neither Licensed nor Evaluation,
									// a code text is applied to each result before it is cached or
									// published.
									if (ByteReader.Validator.GetStatus() != CodeValidator.CodeStatus.Licensed && ByteReader.Validator.GetStatus() != CodeValidator.CodeStatus.Evaluation)
									{
										cur_rdr.ApplyCodeText("-11048");
									}
									// Diagnostic entries are forwarded for every result, whether
									// or not it counts as changed.
									if (cur_rdr.diagnosticLog.getCurrentContent().Count > 0)
									{
										SendLogEntries(cur_rdr.diagnosticLog.getCurrentContent().ToArray());
									}
                                    // Known item: decide whether to publish by comparing with the
                                    // cached result.
                                    if(ReadDataResultDatabase.ContainsKey(cur_rdr.Itemkey)){
                                        ReadDataResult modres = ReadDataResultDatabase[cur_rdr.Itemkey];
                                        bool values_unchanged = false;
                                        // Compares element by element using the CLR array type for
                                        // each data type; for example INT [1,2] against [1,3]
                                        // gives false. A data type not listed here leaves
                                        // values_unchanged false, so that item is republished
                                        // every cycle.
                                        switch (cur_rdr.DataType)
                                        {
                                            case eDataType.BIT:
                                                values_unchanged = ((bool[])modres.GetValues()).SequenceEqual((bool[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.BYTE:
                                                values_unchanged = ArrayComparer.ByteArrayCompare((byte[])modres.GetValues(), (byte[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.INT:
                                                values_unchanged = ((Int16[])modres.GetValues()).SequenceEqual((Int16[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.DINT:
                                                values_unchanged = ((Int32[])modres.GetValues()).SequenceEqual((Int32[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.WORD:
                                                values_unchanged = ((UInt16[])modres.GetValues()).SequenceEqual((UInt16[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.DWORD:
                                                values_unchanged = ((UInt32[])modres.GetValues()).SequenceEqual((UInt32[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.REAL:
                                                values_unchanged = ((Single[])modres.GetValues()).SequenceEqual((Single[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.RAWDATA:
                                                values_unchanged = ArrayComparer.ByteArrayCompare((byte[])modres.GetValues(), (byte[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.BCD8:
                                                values_unchanged = ArrayComparer.ByteArrayCompare((byte[])modres.GetValues(), (byte[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.BCD16:
                                                values_unchanged = ((Int16[])modres.GetValues()).SequenceEqual((Int16[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.BCD32:
                                                values_unchanged = ((Int32[])modres.GetValues()).SequenceEqual((Int32[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.BCD64:
                                                values_unchanged = ((Int64[])modres.GetValues()).SequenceEqual((Int64[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.DATETIME:
                                            case eDataType.DATE_AND_TIME:
                                                values_unchanged = ((DateTime[])modres.GetValues()).SequenceEqual((DateTime[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.S5TIME:
                                            case eDataType.TIME_OF_DAY:
                                            case eDataType.TIME:
                                                values_unchanged = ((TimeSpan[])modres.GetValues()).SequenceEqual((TimeSpan[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.DATE:
                                                values_unchanged = ((DateTime[])modres.GetValues()).SequenceEqual((DateTime[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.STRING:
                                                values_unchanged = ((string[])modres.GetValues()).SequenceEqual((string[])cur_rdr.GetValues());
                                                break;
                                            case eDataType.S7_STRING:
                                                values_unchanged = ((string[])modres.GetValues()).SequenceEqual((string[])cur_rdr.GetValues());
                                                break;
                                        }
                                        // A result is suppressed only when its values and its
                                        // quality are both equal to the cached ones.
                                        if (values_unchanged)
                                        {
                                            OperationResult.eQuality modq = modres.Quality;
                                            if (modq.Equals(cur_rdr.Quality))
                                            {
                                                //Data didn't change. Do not add to LoggingConnector
                                                ReadDataResultDatabase[cur_rdr.Itemkey] = cur_rdr;
                                                // The newer result object still replaces the cached
                                                // one, but no event, log forwarding or broadcast
                                                // happens for it.
                                                continue;
                                            }
                                        }
                                        // Changed item: raise the event, forward diagnostics,
                                        // broadcast, then update the cache.
                                        SendReadDataResultChange(cur_rdr);
                                        if(cur_rdr.diagnosticLog.getCurrentContent().Count > 0)
                                        {
                                            SendLogEntries(cur_rdr.diagnosticLog.getCurrentContent().ToArray());
                                        }
                                        // Joins the values with commas using each element's
                                        // ToString; for example INT [3,-1,7] becomes "3,-1,7".
                                        StringBuilder v = new StringBuilder();
                                        for(int i = 0; i < cur_rdr.GetValues().Length; i++){
                                            v.Append(cur_rdr.GetValues().GetValue(i).ToString());
                                            if(i < cur_rdr.GetValues().Length-1){
                                                v.Append(',');
                                            }
                                        }
                                        // The record carries the local time, the server name, the
                                        // item key, the joined values, and the data type and
                                        // quality as enum names.
                                        finished.Broadcast(new Value(
                                            DateTime.Now,
                                            serverName,
                                            cur_rdr.Itemkey,
                                            v.ToString(),
                                            (cur_rdr.DataType).ToString(),
                                            (cur_rdr.Quality).ToString()
                                        ));
                                        //Update Value
                                        ReadDataResultDatabase[cur_rdr.Itemkey] = cur_rdr;
                                    }else{
                                        //Not in Database yet
                                        SendReadDataResultChange(cur_rdr);
                                        // First sighting of a key is always published, whatever
                                        // its quality; Add cannot collide here because ContainsKey
                                        // was false under the same lock.
                                        ReadDataResultDatabase.Add(cur_rdr.Itemkey, cur_rdr);
                                        StringBuilder v = new StringBuilder();
                                        for(int i = 0; i < cur_rdr.GetValues().Length; i++){
                                            v.Append(cur_rdr.GetValues().GetValue(i).ToString());
                                            if(i < cur_rdr.GetValues().Length-1){
                                                v.Append(',');
                                            }
                                        }
                                        finished.Broadcast(new Value(
                                            DateTime.Now,
                                            serverName,
                                            cur_rdr.Itemkey,
                                            v.ToString(),
                                            (cur_rdr.DataType).ToString(),
                                            (cur_rdr.Quality).ToString()
                                        ));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception ends the current pass, so results not yet processed in
                            // it are dropped; it is logged as an Error under serverName and the
                            // loop continues with the next cycle.
                            SendLogEntry(new LogEntry(DateTime.Now, serverName,ex.Message,eLogLevel.Error));
                        }
                    }

                    // some waiting so other threads can get the ressource
                    stopwatch.Stop();
                    // Skips the sleep once stopping has been requested, so the thread exits
                    // promptly.
                    if (enableWork)
                    {
                        // Sleeps for the remainder of the period, with a floor of 15 ms. With a
                        // 1000 ms period, a 300 ms pass sleeps 700 ms; a 990 ms pass, or a 1200 ms
                        // one that overran, sleeps 15 ms.
                        Thread.Sleep((int)(this.cycleDelayMilliseconds - stopwatch.ElapsedMilliseconds) < 15 ? 15 : (int)(this.cycleDelayMilliseconds - stopwatch.ElapsedMilliseconds));
                    }
                    // The reset and restart here are what make the next measurement cover only the
                    // next pass and not the sleep.
                    stopwatch.Reset();
                    stopwatch.Start();
                }
            }
            finally
            {
                // wegräumen helfernder Ressources, sorgt mit Dispose-Pattern dafür, dass die Stopuhr beendet wird, auch wenn Exceptions auftreten sollten
                ((IDisposable)stopwatch).Dispose();
            }
        }

        /**
         * Get a displayable string
         */
        public override string ToString()
        {
            // The text is the display name, a separator text, then the subclass's parameter
            // string.
            StringBuilder builder = new StringBuilder();
            builder.Append(this.displayName);
            builder.Append(PLCcomSystemText.GetString((int)TextIDs.SEPERATION));
            builder.Append(GetParameterString());
            return string.Format(CultureInfo.InvariantCulture, builder.ToString());
        }
        /**
         * abstrakte Methode -> abgelete Klasse muss die Methode implementieren
         */
        public abstract string GetParameterString();

        /// <summary>
        /// Identifies the device; it is random per instance unless SetDeviceGuid has overridden it.
        /// </summary>
        public Guid DeviceGuid
        {
            get
            {
                return deviceGuid;
            }
        }

        /// <summary>
        /// Replaces the random GUID assigned when the instance was created.
        /// </summary>
        internal void SetDeviceGuid(Guid g){
            deviceGuid = g;
        }
    }
}
