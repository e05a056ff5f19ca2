/*
 * Runs the receiving side of one transport connection on two long-running tasks. The read task
 * pulls bytes from the transport and cuts complete frames ending in "*Z" out of a growing buffer.
 * It hands each frame to DoResponseMessage on the client side and to DoRequestMessage otherwise.
 * Replies are published through CurrentMessageResponse or CurrentMessageRequests under their lock
 * objects with PulseAll, so waiting senders wake up. Callback requests are queued for the second
 * task, which runs them through Core.ProcessCallback and sends back a response or error frame.
 * Start launches both tasks, Abort sets a flag both loops poll, and Join waits for them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using XDOP.Core.Exception;
using XDOP.Core.Helper;
using XDOP.Core.Messages;
using XDOP.Core.Messages.Responses;
using XDOP.Core.Messages.Requests;
using XDOP.Transport;
using System.Text;

namespace XDOP.Core
{
	public class Receiver : Subject, IDisposable
	{
		private ITransport MyTransport;
		private Task T_Receive;
		private Task T_Callback;
        private int TransportIdentifier;
		
		/// <summary>
		/// Both loops poll this flag, and it is read without a lock. Abort and a failure in
		/// ReadThread set it; Start clears it.
		/// </summary>
		private bool AbortThread = false;
		private bool MyClientSide;
        internal object SyncObjectMessageReceive;
        internal object SyncObjectMessageCallback;
        /// <summary>
        /// Holds the last reply handed to waiting code. Most replies are written under
        /// SyncObjectMessageReceive, callback responses under SyncObjectMessageCallback, and each
        /// write is followed by PulseAll on the same object.
        /// </summary>
        internal IMessage CurrentMessageResponse;
        internal Queue<IMessage> CurrentMessageRequests;

		/// <summary>
		/// When true, incoming bytes are still framed, but each complete message is discarded
		/// without dispatch and without updating LastMessageReceived.
		/// </summary>
		internal bool IgnoreResponse = false;

		public Receiver(ITransport com, int transportIdentifier, bool ClientSide)
		{
            MyClientSide = ClientSide;
            MyTransport = com;
            TransportIdentifier = transportIdentifier;
            // The task wraps an async lambda, so it is counted complete at the first await, not
            // when ReadThread ends. Join can therefore return while reading still goes on.
            // Both tasks block for the life of the connection, so they get threads of their own
            // instead of starving the thread pool.
            T_Receive = new Task(async () =>
            {
                await ReadThread();
            }, TaskCreationOptions.LongRunning);
            T_Callback = new Task(DoCallbacksThreadMethod, TaskCreationOptions.LongRunning);

            SyncObjectMessageReceive = new Object();
            SyncObjectMessageCallback = new Object();
            CurrentMessageRequests = new Queue<IMessage>();
		}

		private async Task ReadThread ()
		{
			try
			{
                var conStatus = Core.GetInstance.GetConnectionStatus(TransportIdentifier);

                if (conStatus == null)
                    throw new InvalidArgumentException("Couldn't get connection status, id " + TransportIdentifier);

                var byteBuffer = new List<byte>();
			    // Start holds this lock while starting the task and then waits on it, so the pulse
			    // can only be sent once Start is already waiting. If the connection status lookup
			    // above throws, no pulse is sent and Start's wait times out.
			    lock (this)
				{
					Monitor.Pulse(this);
				}
				while (true)
				{
					if (AbortThread) break;

				    byte[] message = null;

				    // Looks for the first '*' that is followed by 'Z'. The frame runs from the
				    // first '*' in the buffer to that 'Z', and every byte up to the 'Z' is
				    // removed, including any bytes before the first '*'. Example: buffer
				    // "ab*S1*Z*A" yields "*S1*Z" and keeps "*A" for the next pass. A '*' as the
				    // last buffered byte waits for more input.
				    int indexAsterix = byteBuffer.IndexOf((byte) '*');
				    while(indexAsterix>=0 && indexAsterix!=byteBuffer.Count - 1)
				    {
				        if (byteBuffer[indexAsterix + 1] == 'Z')
				        {
				            var indexSep = byteBuffer.IndexOf((byte) '*');
				            message = byteBuffer.GetRange(indexSep, indexAsterix - indexSep + 2).ToArray();
				            byteBuffer.RemoveRange(0, indexAsterix + 2);
				            break;
				        }
				        indexAsterix = byteBuffer.IndexOf((byte) '*', indexAsterix + 1);
				    }

				    if (message == null)
				    {
                        if (AbortThread) break;

                        byte[] bytes;
                        if (MyTransport.IsOpen())
				            bytes = MyTransport.Receive();
				        else
				        {
				            await Task.Delay(50);
                            continue;
				        }
                        if (bytes.Length == 0) continue;

                        if (bytes.Length != 0)
				        {
				            byteBuffer.AddRange(bytes);
                            Notify(new [] { "traffic", TransportIdentifier.ToString(), MyClientSide ? "read" : "send" }, bytes, TransportIdentifier);
                        }
				        continue;
				    }

                    if (IgnoreResponse) { }
					else
					{
						conStatus.LastMessageReceived = DateTime.Now;

						if (MyClientSide)
						{
				            // A false return means parsing failed while cancelling or aborting,
				            // and it ends the loop.
				            if (!DoResponseMessage(message, TransportIdentifier))
				                break;
				        }
				        else
				        {
				            if (!DoRequestMessage(message, TransportIdentifier))
				                break;
                        }
                        message = null;
                    }
                }
			}
            catch (TaskCanceledException) 
				//be silent, the task returned to Core is cancled due to reinit of receive threads
			{}
            catch (ConnectionException ce)
            {
                // A connection failure marks the connection aborted and clears both task fields.
                // After that, a later Start returns false and Join finds nothing to wait for.
                Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Long, "read failed with connection exception: " + ce.Message);

                try
                {
                    Core.GetInstance.SetConnectionAborted(TransportIdentifier, ConnectionStatus.ConnectionStatusFlag.Aborted);
                }
                catch (System.Exception){ }

                T_Receive = null;
                T_Callback = null;
                AbortThread = true;
            }
            catch (System.Exception e)
			// set the status of the connection to aborted.
			{
				Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Long, "read failed with exception: " + e.Message);

				T_Receive = null;
				T_Callback = null;
                AbortThread = true;

                try
                {
					Core.GetInstance.SetConnectionAborted(TransportIdentifier, ConnectionStatus.ConnectionStatusFlag.Aborted);
				}
                catch (System.Exception) { }								// must be catched, cause the config may be gone, leads to a config exception
			}
		}

	    /// <summary>
	    /// Parses one frame and routes it by type: callback requests go to the callback queue,
	    /// events to Core.AddEvent, and unparsable frames to the invalid-message list. Every other
	    /// message becomes CurrentMessageResponse for the waiting sender. Returns false only when
	    /// parsing fails during cancellation or abort.
	    /// </summary>
	    private bool DoResponseMessage(byte[] message, int transportIdentifier)
	    {
	        IMessage msg = null;

	        try
	        {
	            msg = MessageFactory.createResponseMessage(message, transportIdentifier);
	        }
	        catch (System.Exception e)
	        {
	            if (e is TaskCanceledException)
	                return false;
	            else
	            {
	                if (AbortThread)
	                    return false;
	                else
	                {
	                    // A frame that fails to parse becomes an InvalidMessageMessage, so it also
	                    // takes the InvalidMessageMessage branch below and is logged a second time
	                    // there.
	                    msg = XDOP.Core.Messages.InvalidMessageMessage.makeMessage(message, "Failure: " + e.Message);
	                    XDOP.Core.Core.GetInstance.FireLogMessage(XDOP.Core.LogEventArgs.eLevel.Long,
	                        "Invalid Message received: " + e.Message + ", org: " + Encoding.UTF8.GetString(message));
	                }
	            }
	        }

	        if (msg is XDOP.Core.Messages.Requests.CallbackRequestMessage)
	        {
	            lock (MyCallbackRequests)
	            {
	                MyCallbackRequests.Enqueue((XDOP.Core.Messages.Requests.CallbackRequestMessage) msg);
	                Monitor.Pulse(MyCallbackRequests);
	                return true;
	            }
	        }
	        else if (msg is XDOP.Core.Messages.EventMessage)
	        {
	            XDOP.Core.Core.GetInstance.AddEvent(TransportIdentifier, (XDOP.Core.Messages.EventMessage) msg);
	            return true;
	        }
	        else if (msg is InvalidMessageMessage)
	        {
	            XDOP.Core.Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Long,
	                "Invalid Message parsed: " + System.Text.Encoding.UTF8.GetString(message));

	            Core.GetInstance.AddInvalidMessage(((InvalidMessageMessage) msg));
	            return true;
	        }

	        lock (SyncObjectMessageReceive)
	        {
	            CurrentMessageResponse = msg;
	            Monitor.PulseAll(SyncObjectMessageReceive);
	        }
	        return true;
        }

	    /// <summary>
	    /// Used when the receiver is not on the client side. TaskCanceledException is rethrown, so
	    /// ReadThread ends quietly. Other parse failures become an InvalidMessageMessage, unless
	    /// the receiver is aborting, in which case false stops the loop.
	    /// </summary>
	    private bool DoRequestMessage(byte[] message,int transportID)
	    {
	        IMessage msg = null;
	        try
	        {
	            msg = MessageFactory.createRequestMessage(message,transportID);
	        }
            catch (TaskCanceledException)
            {
                throw;
            }
	        catch (System.Exception e)
	        {
	            if (AbortThread)
	                return false;

	            msg = InvalidMessageMessage.makeMessage(message, "Failure: " + e.Message);
	        }

	        // A rejected message is published as the current response, and waiters are pulsed. It
	        // is then forwarded through Core.SendXDOPMessageFromDeviceToClient while the lock is
	        // still held. The type checks below then run for it as well.
	        if (msg is RejectedResponseMessage)
	        {
	            lock (SyncObjectMessageReceive)
	         {
	                CurrentMessageResponse = msg;
                    Monitor.PulseAll(SyncObjectMessageReceive);
                    Core.GetInstance.SendXDOPMessageFromDeviceToClient(transportID, CurrentMessageResponse);
                }
	        }

            // Callback responses use their own lock object, so only code waiting on
            // SyncObjectMessageCallback is woken. They still overwrite the shared
            // CurrentMessageResponse.
            if (msg is CallbackResponseMessage)
            {
                lock (SyncObjectMessageCallback)
                {
                    CurrentMessageResponse = msg;
                    Monitor.PulseAll(SyncObjectMessageCallback);
                }
            }
	        else if (msg is XDOP.Core.Messages.Responses.ErrorResponseMessage)
	        {
	            lock (SyncObjectMessageReceive)
	            {
	                CurrentMessageResponse = msg;
	                Monitor.PulseAll(SyncObjectMessageReceive);
	            }
	        }
	        else
	        {
	            if (msg is InvalidMessageMessage)
	            {
	                Core.GetInstance.AddInvalidMessage(((InvalidMessageMessage) msg));
                    return true;
	            }

	            // Remaining messages are queued rather than placed in a single slot, so several
	            // requests can be taken in arrival order.
	            lock (SyncObjectMessageReceive)
	            {
	                CurrentMessageRequests.Enqueue(msg);
	                Monitor.PulseAll(SyncObjectMessageReceive);
	            }
	            return true;
	        }
	        return true;
        }

        private Queue<CallbackRequestMessage> MyCallbackRequests = new Queue<CallbackRequestMessage>();

	    /// <summary>
	    /// Runs the callback task's loop. It takes one queued request at a time, runs it, and sends
	    /// back either a callback response or an error response carrying the request's service and
	    /// callback indices. Protocol options are fetched once, when the task starts.
	    /// </summary>
	    private void DoCallbacksThreadMethod()
	    {
            var options = Core.GetInstance.GetProtocolParameter(TransportIdentifier);

            while (true)
            {
                if (AbortThread) return;

                CallbackRequestMessage callbackRequest = null;

                // The wait times out after 500 ms, so AbortThread is checked at least that often
                // even when no request arrives.
                lock (MyCallbackRequests)
	            {
	                if (MyCallbackRequests.Count > 0)
	                    callbackRequest = MyCallbackRequests.Dequeue();
	                else
	                    Monitor.Wait(MyCallbackRequests, 500);
	            }

	            if (callbackRequest == null) continue;

	            byte[] resp = null;

                try
                {
                    List<XDOP.Level1.Level1Argument> outputArgs;
                    // Exceptions map to error replies: InvalidArgumentException gives 800, no
                    // registered handler gives 602, and CallbackErrorException passes on its own
                    // code. Any other exception gives 800 too.
                    Core.GetInstance.ProcessCallback(TransportIdentifier, callbackRequest, out outputArgs);

                    var responseMessage = new CallbackResponseMessage(callbackRequest.ServiceIndex, callbackRequest.CallbackIndex, outputArgs);
                    resp = responseMessage.GetBytes(false);
                }
                catch (InvalidArgumentException)
                {//InternalError()
                    var errResp = new ErrorResponseMessage(callbackRequest.ServiceIndex,
                        "800",
                        "Implementation error", 'C', callbackRequest.CallbackIndex);

                    resp = errResp.GetBytes(false);
                }
                catch (NoCallbackRegisteredException)
                {
                    var errResp = new ErrorResponseMessage(callbackRequest.ServiceIndex,
                        "602",
                        "Not Implemented", 'C', callbackRequest.CallbackIndex);

                    resp = errResp.GetBytes(false);
                }
                catch (CallbackErrorException cbe)
                {
                    var errResp = new ErrorResponseMessage(callbackRequest.ServiceIndex, cbe.ErrorCode.ToString(), cbe.ErrorMessage, 'C', callbackRequest.CallbackIndex);
                    resp = errResp.GetBytes(false);
                }
                catch (System.Exception)
                {//InternalError()
                    var errResp = new ErrorResponseMessage(callbackRequest.ServiceIndex,
                        "800",
                        "Implementation error", 'C', callbackRequest.CallbackIndex);

                    resp = errResp.GetBytes(false);
                }

                // The checksum is added to the finished reply, after any error mapping, when this
                // transport's options or the global flag require it.
                if (options.ChecksumIsMandatory || Core.GetInstance.ChecksumIsMandatoryForceAll)
                {
                    Message.AddChecksum(ref resp);
                }

                Core.GetInstance.SendBytesToDevice(resp, TransportIdentifier);
            }
	    }

        public void Abort()
		{
			AbortThread = true;
		}

		/// <summary>
		/// Waits first for the read task and then for the callback task, polling every 100 ms. The
		/// limit covers both waits together, measured from entry, and 0 means no limit. On timeout
		/// it returns without telling the caller.
		/// </summary>
		public void Join(int milliseconds)
		{
			var start = DateTime.Now;

			if (T_Receive != null)
			{
				while (!T_Receive.IsCompleted)
				{
					Task.WaitAll(new[] { T_Receive }, 100);

					if (milliseconds != 0)
						if (DateTime.Now.Subtract(start).TotalMilliseconds > milliseconds)	return;
				}
			}

	        if (T_Callback != null)
			{
				while (!T_Callback.IsCompleted)
				{
					Task.WaitAll(new[] { T_Callback }, 100);

					if (milliseconds != 0)
						if (DateTime.Now.Subtract(start).TotalMilliseconds > milliseconds)	return;
				}
			}
		}

		/// <summary>
		/// Returns false when a task field has been cleared, as after a read failure or Dispose.
		/// Task.Start throws InvalidOperationException for a task that was already started, so each
		/// Receiver can be started only once.
		/// </summary>
		public bool Start()
		{
			if (T_Receive != null)
			{
				AbortThread = false;
				lock (this)
				{
					T_Receive.Start();
					var start = DateTime.Now;
					// Wait releases the lock, so ReadThread can enter it and pulse. With no pulse
					// within 15 s the start counts as failed; a start taking longer than 8 s is
					// only logged.
					if (!Monitor.Wait(this, 15000))
					{
						Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Short, "Receiver cannot be started? state: " + T_Receive.Status + ", iscompleted: " + T_Receive.IsCompleted + ", isfaulted: " + T_Receive.IsFaulted + ", iscanceled: " + T_Receive.IsCanceled);
						return false;
					}
					var end = DateTime.Now;
					if (end.Subtract(start).TotalSeconds > 8)
					{
						Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Short, "Receiver started slow. Duration: " + end.Subtract(start).TotalSeconds.ToString("N1") + " s" );
					}
				}
			}
			else
			{
				Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Short, "Receiver already running?");
				return false;
			}
            
            if (T_Callback != null)
            {
                AbortThread = false;
                lock (this)
                {
                    T_Callback.Start();
                }
            }
            else
            {
                Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Short, "Callback already running?");
                return false;
            }

            return true;
		}

		#region IDisposable Members

		protected virtual void Dispose(bool disposing)
		{
			if (T_Receive != null)
			{
				try{	T_Receive.Dispose();	}	catch (System.Exception){}
			}
            if (T_Callback != null)
            {
				try{	T_Callback.Dispose();}	catch (System.Exception) {}
            }
		}

		/// <summary>
		/// Task.Dispose throws InvalidOperationException for a task that has not completed. The
		/// catches swallow that, and the field then stays set. The second round disposes again and
		/// clears the fields, so Start afterwards returns false.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);

			if (T_Receive != null)
			{
				try{	T_Receive.Dispose();	T_Receive = null;}	catch (System.Exception){}
			}

            if (T_Callback != null)
            {
				try{	T_Callback.Dispose(); T_Callback = null;}	catch (System.Exception){}
            }
		    }

		#endregion
	}
}
