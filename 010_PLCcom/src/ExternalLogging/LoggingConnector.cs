using System;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PLCcom.ExternalLogging
{
    /// <summary>
    /// Base for logging targets. Subclasses supply Initialize, WriteBatch, Flush and WriteLatest.
    /// The two Run loops poll every 20 ms until Stop clears isRunning.
    /// </summary>
    public abstract class LoggingConnector : IDisposable
    {
        internal int firstIndex = -1;
        internal int lastIndex = -1;
        internal string description;
        internal bool writeOnInterval;
        internal bool batchMode;
        internal bool writeOnUpdate;
        internal string connectorName;
        internal List<Value> pendingValues = new List<Value>();
        internal object queueLock = new object();
        private object latestLock = new object();
        internal Guid connectorId = Guid.NewGuid();
        internal bool isRunning;
        internal Thread producerThread;
        internal Thread consumerThread;
        internal DateTime lastWriteTime = DateTime.MinValue;
        internal int maxQueueSize = 100000;
        internal bool hasPendingChanges = false;
        /// <summary>
        /// Holds only the newest Value per variable name, while pendingValues keeps every Value in
        /// arrival order.
        /// </summary>
        internal Dictionary<string, Value> latestValues = new Dictionary<string, Value>();

        /// <summary>
        /// Updates the newest-value map first, then the queue. The two locks are taken one after
        /// the other, never nested. A null variable name throws at the dictionary, before the queue
        /// is reached.
        /// </summary>
        internal void Enqueue(Value e)
        {
            lock (latestLock)
            {
                hasPendingChanges = true;
                if (latestValues.ContainsKey(e.getVarName()))
                    latestValues[e.getVarName()] = e;
                else
                    latestValues.Add(e.getVarName(), e);
            }
            lock (queueLock)
            {
                try
                {
                    // Once the queue holds more than maxQueueSize items, the value is only logged
                    // and left out of the queue. It is still kept in latestValues above.
                    if (pendingValues.Count > maxQueueSize)
                        RaiseLog(new LogEntry(DateTime.Now, connectorName, "Queue overload > " + GetType().Name + ".varLogQueue.Count > " + connectorName + ".maxVarLogQueueSize", eLogLevel.Error));
                    else
                        pendingValues.Add(e);
                }
                catch (Exception ex)
                {
                    RaiseLog(new LogEntry(DateTime.Now, connectorName, ex.Message, eLogLevel.Error));
                }
            }
        }

        internal void EnqueueRange(List<Value> e)
        {
            foreach (var curItem in e)
            {
                lock (latestLock)
                {
                    hasPendingChanges = true;
                    if (latestValues.ContainsKey(curItem.getVarName()))
                        latestValues[curItem.getVarName()] = curItem;
                    else
                        latestValues.Add(curItem.getVarName(), curItem);
                }
            }
            lock (queueLock)
            {
                try
                {
                    // The limit is checked against the count before adding, and the whole list is
                    // added or left out as one.
                    if (pendingValues.Count > maxQueueSize)
                        RaiseLog(new LogEntry(DateTime.Now, connectorName, "Queue overload > " + GetType().Name + ".varLogQueue.Count > " + connectorName + ".maxVarLogQueueSize", eLogLevel.Error));
                    else
                        pendingValues.AddRange(e);
                }
                catch (Exception ex)
                {
                    RaiseLog(new LogEntry(DateTime.Now, connectorName, ex.Message, eLogLevel.Error));
                }
            }
        }

        /// <summary>
        /// Only clears the flag. Each loop leaves after its current write and at most one 20 ms
        /// sleep. The threads are not joined here.
        /// </summary>
        internal void Stop()
        {
            isRunning = false;
        }

        internal int GetMaxQueueSize()
        {
            return maxQueueSize;
        }

        internal void SetMaxQueueSize(int e)
        {
            maxQueueSize = e;
        }

        internal bool IsBatchMode()
        {
            return batchMode;
        }

        internal void SetBatchMode(bool e)
        {
            batchMode = e;
        }

        internal bool GetWriteOnUpdate()
        {
            return writeOnUpdate;
        }

        internal void SetWriteOnUpdate(bool e)
        {
            writeOnUpdate = e;
        }

        public string GetConnectorName()
        {
            return connectorName;
        }

        public Guid GetGuid()
        {
            return connectorId;
        }

        /// <summary>
        /// The outer loop restarts the inner one after an exception is logged, so a failing write
        /// does not end the thread.
        /// </summary>
        internal void RunLatestWriter()
        {
            while (isRunning)
            {
                try
                {
                    while (isRunning)
                    {
                        System.Collections.Generic.Dictionary<string, Value> exList = null;
                        bool restate = false;
                        lock (latestLock)
                        {
                            if (latestValues.Count > 0)
                            {
                                restate = hasPendingChanges;
                                // Cleared even when writeOnUpdate is off, so changes made while it
                                // is off do not cause a write later.
                                hasPendingChanges = false;
                                // The copy lets WriteLatest run outside the lock. Only a
                                // DataBaseConnector empties the map. Other connectors keep every
                                // known name and rewrite them all whenever any one changes.
                                exList = new Dictionary<string, Value>(latestValues);
                                if (this is DataBaseConnector)
                                    latestValues.Clear();
                            }
                        }
                        if (writeOnUpdate & restate)
                        {
                            if ((exList != null) && (exList.Count > 0))
                            {
                                WriteLatest(exList);
                            }
                        }

                        if (isRunning)
                            System.Threading.Thread.Sleep(20);
                    }
                }
                catch (Exception ex)
                {
                    RaiseLog(new LogEntry(DateTime.Now, connectorName, ex.Message, eLogLevel.Error));
                }
            }
        }


        internal void RunBatchWriter()
        {
            while (isRunning)
            {
                try
                {

                    while (isRunning)
                    {
                        // lastWriteTime starts at DateTime.MinValue, so the first pass already
                        // counts as due. The timer is reset every 30 seconds whether or not
                        // writeOnInterval is set.
                        if (System.DateTime.Now.Subtract(lastWriteTime).TotalSeconds > 30)
                        {
                            if (writeOnInterval)
                                Flush();
                            lastWriteTime = System.DateTime.Now;
                        }
                        if (isRunning)
                        {
                            if (batchMode)
                                if (pendingValues.Count > 0)
                                {
                                    // WriteBatch receives the live pendingValues list, not a copy.
                                    WriteBatch(pendingValues);
                                }
                        }
                        if (isRunning)
                            System.Threading.Thread.Sleep(20);
                    }
                }
                catch (Exception ex)
                {
                    RaiseLog(new LogEntry(DateTime.Now, connectorName, ex.Message, eLogLevel.Error));
                }
            }
        }

        internal abstract void Initialize();

        internal abstract void WriteBatch(List<Value> Items);

        internal abstract void Flush();

        internal abstract void WriteLatest(Dictionary<string, Value> Items);

        #region "Event-Handling"

        #region "Logging-Event"

        internal delegate void LogEntryHandler(LogEntry e);

        private LogEntryHandler logHandler;

        /// <summary>
        /// Lock-free add: the swap is retried until no other thread has changed logHandler between
        /// the read and the exchange.
        /// </summary>
        internal void AddLogHandler(LogEntryHandler e)
        {
            LogEntryHandler _d = logHandler;
            LogEntryHandler _prev;
            do
            {
                _prev = _d;
                var DelComb = (LogEntryHandler)System.Delegate.Combine(_prev, e);
                _d = System.Threading.Interlocked.CompareExchange(ref logHandler, DelComb, _prev);
            }
            while (_d != _prev);
        }

        internal void RemoveLogHandler(LogEntryHandler e)
        {
            LogEntryHandler _d = logHandler;
            LogEntryHandler _prev;
            do
            {
                _prev = _d;
                var DelComb = (LogEntryHandler)System.Delegate.Remove(_prev, e);
                _d = System.Threading.Interlocked.CompareExchange(ref logHandler, DelComb, _prev);
            }
            while (_d != _prev);
        }

        /// <summary>
        /// Handlers run on the calling thread, which may be one of the writer loops.
        /// </summary>
        internal void RaiseLog(LogEntry e)
        {
            if (logHandler != null)
                logHandler(e);
        }

        #endregion

        #endregion

        /// <summary>
        /// Stops the loops and empties the queue. latestValues is left as it is. This also runs
        /// from the finalizer.
        /// </summary>
        public void Dispose()
        {
            Stop();
            pendingValues.Clear();
        }

        ~LoggingConnector()
        {
            Dispose();
        }

        public override string ToString()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.Append(GetType().ToString());
            messageBuilder.Append("  ");
            messageBuilder.Append(connectorName);
            return string.Format(CultureInfo.InvariantCulture, messageBuilder.ToString());
        }
    }
}
