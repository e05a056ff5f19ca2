/*
 * Buffers PLC values for an external logging target and drains them from polling loops into
 * abstract send methods that subclasses implement. Each enqueued value is kept twice: as the
 * newest value for its variable name in a dictionary guarded by tagLock, and in arrival order in a
 * list bounded by MaxBufferSize. ProcessPendingValues snapshots the dictionary every 20 ms and
 * hands it to SendValues when auto-save is on and something changed. RunWorkerLoop calls
 * SendPeriodic about every 30 seconds and passes the ordered list to SendEntries when batching is
 * on. Both loops run until StopRunning or Dispose clears IsRunning, and errors go through RaiseLog
 * to handlers added with AddHandler.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Threading;

namespace PLCcom.ExternalLogging
{
    /// <summary>
    /// Internal class to be used from external connector
    /// </summary>
    public abstract class LoggingConnector : IDisposable
    {
        /// <summary>
        /// Signature of the handlers combined into LogHand; each one receives every entry passed to
        /// RaiseLog.
        /// </summary>
        internal delegate void LogHandler(LogEntry entry);

        internal string Description;
        internal bool PeriodicFlushEnabled;
        internal bool BatchingEnabled;
        internal bool AutoSaveEnabled;
        internal string ConnectorName;
        internal bool IsRunning;
        internal Thread ProcessingThread;
        internal Thread FlushThread;
        /// <summary>
        /// Set by both enqueue methods under tagLock and cleared by ProcessPendingValues when it
        /// takes a snapshot, so a snapshot is sent only if a value arrived since the previous one.
        /// </summary>
        internal bool HasPendingChanges;
        private LogHandler LogHand;

        internal int LastSentIndex = -1;
        internal int LastWrittenIndex = -1;
        /// <summary>
        /// Every enqueued value in arrival order, appended under BufferLock and drained by
        /// SendEntries through RunWorkerLoop.
        /// </summary>
        internal List<Value> PendingEntries = new List<Value>();
        internal object BufferLock = new object();
        /// <summary>
        /// Guards PendingValues and HasPendingChanges together, so the flag and the dictionary
        /// contents always change as one step.
        /// </summary>
        private object tagLock = new object();

        internal Guid Id = Guid.NewGuid();
        /// <summary>
        /// MinValue makes the first 30-second check in RunWorkerLoop pass at once, so SendPeriodic
        /// runs on the first pass when enabled.
        /// </summary>
        internal DateTime LastHeartbeat = DateTime.MinValue;
        /// <summary>
        /// The limit is checked before adding, so single adds can bring the list to MaxBufferSize +
        /// 1: with 100000 entries the next value is still added, and the one after that is
        /// rejected.
        /// </summary>
        internal int MaxBufferSize = 100000;
        /// <summary>
        /// Newest value per variable name; a later value for the same name overwrites the earlier
        /// one.
        /// </summary>
        internal Dictionary<string, Value> PendingValues = new Dictionary<string, Value>();

        /// <summary>
        /// Constructor
        /// </summary>
        protected LoggingConnector()
        {
        }

        internal void EnqueueValue(Value val)
        {
            lock (tagLock)
            {
                HasPendingChanges = true;
                if (PendingValues.ContainsKey(val.getVarName()))
                {
                    PendingValues[val.getVarName()] = val;
                }
                else
                {
                    PendingValues.Add(val.getVarName(), val);
                }
            }

            lock (BufferLock)
                try
                {

                    // When the limit is exceeded, the value is dropped from the ordered buffer
                    // only; it has already been stored in PendingValues above.
                    if (PendingEntries.Count > MaxBufferSize)
                    {
                        RaiseLog(new LogEntry(DateTime.Now, ConnectorName, "Value buffer in " + GetType().Name + " exceeds its limit. The data will be lost. Now the buffer is " + ConnectorName, eLogLevel.Error));
                    }
                    else
                    {
                        PendingEntries.Add(val);
                    }
                    return;
                }
                catch (Exception exc)
                {
                    RaiseLog(new LogEntry(DateTime.Now, ConnectorName, exc.Message, eLogLevel.Error));
                    return;
                }
        }

        /// <summary>
        /// The buffer limit is checked once for the whole list, so the batch is added or rejected
        /// as a unit. For example, 99990 entries plus a 50-value batch gives 100040.
        /// </summary>
        internal void EnqueueValues(List<Value> vals)
        {
            foreach (Value val in vals)
            {
                lock (tagLock)
                {
                    HasPendingChanges = true;
                    if (PendingValues.ContainsKey(val.getVarName()))
                    {
                        PendingValues[val.getVarName()] = val;
                    }
                    else
                    {
                        PendingValues.Add(val.getVarName(), val);
                    }
                }
            }
            lock (BufferLock)
                try
                {

                    if (PendingEntries.Count > MaxBufferSize)
                    {
                        RaiseLog(new LogEntry(DateTime.Now, ConnectorName, "Value buffer in " + GetType().Name + " exceeds its limit. The data will be lost. Now the buffer is " + ConnectorName, eLogLevel.Error));
                    }
                    else
                    {
                        PendingEntries.AddRange(vals);
                    }
                    return;
                }
                catch (Exception exc)
                {
                    RaiseLog(new LogEntry(DateTime.Now, ConnectorName, exc.Message, eLogLevel.Error));
                    return;
                }
        }

        internal void StopRunning()
        {
            IsRunning = false;
        }

        internal int GetMaxBufferSize()
        {
            return MaxBufferSize;
        }

        internal void SetMaxBufferSize(int value)
        {
            MaxBufferSize = value;
        }

        internal bool GetBatching()
        {
            return BatchingEnabled;
        }

        internal void SetBatching(bool val)
        {
            BatchingEnabled = val;
        }

        internal bool GetAutoSave()
        {
            return AutoSaveEnabled;
        }

        internal void SetAutoSave(bool val)
        {
            AutoSaveEnabled = val;
        }

        /// <summary>
        /// Gets the connector name, i.e. a human handle for a connector
        /// </summary>
        /// <returns>Returns the name</returns>
        public string GetConnectorName()
        {
            return ConnectorName;
        }

        /// <summary>
        /// Gets the connector guid
        /// </summary>
        /// <returns>Returns the guid</returns>
        public Guid GetGuid()
        {
            return Id;
        }

        internal void ProcessPendingValues()
        {
            while (IsRunning)
            {
                try
                {
                    Dictionary<string, Value> vals = null;
                    bool Wdata = false;
                    lock (tagLock)
                    {
                        if (PendingValues.Count > 0)
                        {
                            // Reading and clearing the flag in one locked step ensures that each
                            // set of changes triggers at most one send.
                            Wdata = HasPendingChanges;
                            HasPendingChanges = false;

                            // The copy lets SendValues run outside the lock while other threads
                            // keep enqueuing.
                            vals = new Dictionary<string, Value>(PendingValues);
                            // Only a DataBaseConnector empties the dictionary. Other connectors
                            // keep the last value of every variable and resend the full set
                            // whenever any change arrives.
                            if (this is DataBaseConnector)
                            {
                                PendingValues.Clear();
                            }
                        }
                    }

                    // The change flag has already been cleared above, so changes seen while
                    // auto-save is off are not sent later unless a new value arrives.
                    if (AutoSaveEnabled && Wdata && vals != null && vals.Count > 0)
                    {
                        SendValues(vals);
                    }
                    if (IsRunning == true)
                    {
                        Thread.Sleep(20);
                    }

                }
                catch (Exception exc)
                {
                    RaiseLog(new LogEntry(DateTime.Now, ConnectorName, exc.Message, eLogLevel.Error));
                }
            }
        }

        /// <summary>
        /// The outer loop restarts the inner polling loop after an exception has been logged, so
        /// one failed send does not end the worker.
        /// </summary>
        internal void RunWorkerLoop()
        {
            while (IsRunning)
            {
                try
                {
                    while (IsRunning)
                    {
                        // LastHeartbeat is reset even when periodic flushing is off, so
                        // SendPeriodic never fires more often than every 30 seconds.
                        if (DateTime.Now.Subtract(LastHeartbeat).TotalSeconds > 30)
                        {
                            if (PeriodicFlushEnabled)
                            {
                                SendPeriodic();
                            }
                            LastHeartbeat = DateTime.Now;
                        }
                        if (IsRunning == true && BatchingEnabled == true && PendingEntries.Count > 0)
                        {
                            // The live list is passed, not a copy, so any entries SendEntries
                            // leaves in it are passed again on the next pass 20 ms later.
                            SendEntries(PendingEntries);
                        }
                        if (IsRunning == true)
                        {
                            Thread.Sleep(20);
                        }
                    }
                }
                catch (Exception exc)
                {
                    RaiseLog(new LogEntry(DateTime.Now, ConnectorName, exc.Message, eLogLevel.Error));
                }
            }
        }

        /// <summary>
        /// Combines the handler into LogHand without a lock. The compare-exchange is retried
        /// whenever another thread changed LogHand between the read and the write.
        /// </summary>
        internal void AddHandler(LogHandler mess)
        {
            LogHandler previousHandler;
            LogHandler newEventHandler;

            do
            {
                previousHandler = LogHand;
                newEventHandler = (LogHandler)Delegate.Combine(previousHandler, mess);
            } while (!Object.ReferenceEquals(Interlocked.CompareExchange<LogHandler>(ref LogHand, newEventHandler, previousHandler), previousHandler));
        }

        /// <summary>
        /// Same retry scheme as AddHandler, removing the handler instead of adding it.
        /// </summary>
        internal void RemoveHandler(LogHandler mess)
        {
            LogHandler previousHandler;
            LogHandler newEventHandler;

            do
            {
                previousHandler = LogHand;
                newEventHandler = (LogHandler)Delegate.Remove(previousHandler, mess);
            } while (!Object.ReferenceEquals(Interlocked.CompareExchange<LogHandler>(ref LogHand, newEventHandler, previousHandler), previousHandler));
        }

        /// <summary>
        /// Does nothing when no handler is registered. Handlers run synchronously on the calling
        /// thread, which is often one of the two loops.
        /// </summary>
        internal void RaiseLog(LogEntry e)
        {
            if (LogHand != null)
            {
                LogHand(e);
            }
        }

        /// <summary>
        /// Override ToString
        /// </summary>
        /// <returns>Returns a dump of important internals</returns>
        public override string ToString()
        {
            StringBuilder Ret = new StringBuilder();
            Ret.Append(GetType().ToString());
            Ret.Append("@");
            Ret.Append(ConnectorName);
            return string.Format(CultureInfo.InvariantCulture, Ret.ToString());
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Clearing IsRunning makes both loops exit after their current pass. Only the ordered
            // buffer is emptied; PendingValues is kept.
            StopRunning();
            PendingEntries.Clear();
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~LoggingConnector()
        {
            // The finalizer runs the same shutdown, so loops stop even if Dispose is never called.
            Dispose();
        }

        /// <summary>
        /// Forwards buffered log entries to an external log store.
        /// </summary>
        /// <param name="vals">Buffered log entries.</param>
        internal abstract void SendEntries(List<Value> vals);
        /// <summary>
        /// Called periodically while the connector is running
        /// </summary>
        internal abstract void SendPeriodic();
        /// <summary>
        /// Forwards the latest values per variable to the external connector
        /// </summary>
        /// <param name="vals">Latest values per variable</param>
        internal abstract void SendValues(Dictionary<string, Value> vals);
        /// <summary>
        /// Initializes the external connector
        /// </summary>
        internal abstract void Initialize();
    }
}
