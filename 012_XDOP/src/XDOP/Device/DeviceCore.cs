using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Core.Messages;
using XDOP.Core.Messages.Requests;
using XDOP.Core.Messages.Responses;
using XDOP.Level1;
using XDOP.Transport;

namespace XDOP.Device
{
    /// <summary>
    /// Device (server) side of the protocol. Start registers the transport with the core in device
    /// mode; a worker thread then answers each request through the Process*/Get* members of the
    /// derived class. An XDOPDeviceException thrown there goes back to the client as an error
    /// response with its code. Events reach the client through SendEventMessageToClient.
    /// </summary>
    public abstract class DeviceCore : IDisposable
    {
        private ITransport MyTransport;
        /// <summary>
        /// Stays -1 until Start has registered the transport with the core.
        /// </summary>
        private int MyTransportId = -1;
        private Thread MyWorker;
        /// <summary>
        /// Volatile because the worker loop reads it without a lock and must see Stop's write.
        /// </summary>
        private volatile bool MyAbort;
        /// <summary>
        /// Volatile because SendEventMessageToClient and IsRunning read it outside MyStartLock.
        /// </summary>
        private volatile bool MyIsRunning;
        private object MyStartLock = new object();
        /// <summary>
        /// Its own monitor also guards MyEventIndex. Start clears it, so subscriptions never carry
        /// over into a new session.
        /// </summary>
        private HashSet<int> MySubscribedServices = new HashSet<int>();
        /// <summary>
        /// Always between 0 and 9; see SendEventMessageToClient.
        /// </summary>
        private int MyEventIndex = 0;

        protected DeviceCore(ITransport transport)
        {
            MyTransport = transport;
        }

        public ITransport TransportParameter
        {
            get { return MyTransport; }
        }

        public bool IsRunning
        {
            get { return MyIsRunning; }
        }

        #region members of the device

        protected abstract void ProcessActionMessage(int actionindex, int serviceindex, List<Level1Argument> inargs, ref List<Level1Argument> outArgs);
        protected abstract void ProcessQueryMessage(int varIndex, int serviceindex, ref string result);
        protected abstract void ProcessUpdateVariableMessage(int varIndex, int serviceindex, XDOPValue newValue);
        protected abstract string GetRootDescription();
        protected abstract string GetDeviceDescriptionString();
        protected abstract string GetServiceDescriptionString(int Serviceindex);
        protected abstract int GetDeviceCount();
        protected abstract int GetServiceCount(int deviceIndex);

        #endregion

        /// <summary>
        /// Opens the transport and starts answering requests. False if it couldn't be started.
        /// </summary>
        public bool Start(ProtocolOptions protocolParameter)
        {
            lock (MyStartLock)
            {
                // A second Start while running does nothing and returns true. The new
                // protocolParameter is ignored.
                if (MyIsRunning)
                    return true;
                try
                {
                    // If registering throws, nothing else is set up and IsRunning stays false.
                    MyTransportId = XDOP.Core.Core.GetInstance.AddTransport(MyTransport, protocolParameter, false);
                }
                catch (System.Exception e)
                {
                    XDOP.Core.Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Error, "device couldn't start on " + MyTransport + ": " + e.Message);
                    return false;
                }
                // Subscribed before the worker starts, so an abort of the link at any point stops
                // the device.
                XDOP.Core.Core.GetInstance.GetConnectionStatus(MyTransportId).ConnectionStatusFlagChanged += ConnectionStatusFlagChanged;
                lock (MySubscribedServices)
                {
                    MySubscribedServices.Clear();
                }
                // Must be cleared before the worker starts, or the new loop would exit at once
                // after an earlier Stop.
                MyAbort = false;
                MyIsRunning = true;
                MyWorker = new Thread(ProcessRequests);
                // A background thread, so the worker doesn't keep the process alive.
                MyWorker.IsBackground = true;
                MyWorker.Start();
                return true;
            }
        }

        /// <summary>
        /// Stops answering and closes the transport; stopintended is false when the link broke.
        /// </summary>
        public virtual void Stop(bool stopintended)
        {
            lock (MyStartLock)
            {
                // Stopping a device that isn't running does nothing, so Dispose after Stop returns
                // at once.
                if (!MyIsRunning)
                    return;
                // Cleared first so SendEventMessageToClient sends nothing while the transport is
                // being released.
                MyIsRunning = false;
                MyAbort = true;
                if (!stopintended)
                    XDOP.Core.Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Warning, "device on " + MyTransport + " stopped, the link broke");
                XDOP.Core.Core.GetInstance.DisposeTransportID(MyTransportId);
                // Never joined from the worker itself, which would wait for its own end. The join
                // waits at most 1000 ms, and the worker wakes at least every 500 ms to check
                // MyAbort.
                if (MyWorker != null && MyWorker != Thread.CurrentThread)
                    MyWorker.Join(1000);
            }
        }

        public virtual void Dispose()
        {
            Stop(true);
        }

        /// <summary>
        /// Only Aborted stops the device; other status changes are ignored.
        /// </summary>
        private void ConnectionStatusFlagChanged(object sender, ConnectionStatusFlagChangedEventArgs e)
        {
            // Stopped on another thread: this one is the receiver's, which the stop waits for.
            if (e.NewStatus == ConnectionStatus.ConnectionStatusFlag.Aborted)
                System.Threading.Tasks.Task.Run(() => Stop(false));
        }

        /// <summary>
        /// Sends the variables as an event of the service, if the client subscribed to it or force
        /// is set. resetEventIndex starts the running event index at 0 again.
        /// </summary>
        protected void SendEventMessageToClient(int serviceIndex, int deviceIndex, List<UpdatedVariable> updatedVariables, bool force = false, bool resetEventIndex = false)
        {
            // Nothing is sent before Start or after Stop.
            if (!MyIsRunning)
                return;
            lock (MySubscribedServices)
            {
                // force sends even for a service the client never subscribed to.
                if (!force && !MySubscribedServices.Contains(serviceIndex))
                    return;
                if (resetEventIndex)
                    MyEventIndex = 0;
                // The message takes the index before the increment. The first event after a reset
                // has index 0, the tenth has 9, and the eleventh has 0 again.
                EventMessage message = new EventMessage(updatedVariables, serviceIndex, MyEventIndex);
                // A single digit carries the index.
                MyEventIndex = (MyEventIndex + 1) % 10;
                // Sent while the lock is held, so events from several threads leave in index
                // order.
                XDOP.Core.Core.GetInstance.SendXDOPMessageFromDeviceToClient(MyTransportId, message);
            }
        }

        private void ProcessRequests()
        {
            Receiver receiver;
            try
            {
                // Without a receiver for the id, the worker ends without answering any request.
                receiver = XDOP.Core.Core.GetInstance.GetReceiver(MyTransportId);
            }
            catch (System.Exception)
            {
                return;
            }
            while (!MyAbort)
            {
                IMessage request = null;
                // One request is taken per pass. The wait gives up the lock and ends after at most
                // 500 ms, so MyAbort is checked at least that often.
                lock (receiver.SyncObjectMessageReceive)
                {
                    if (receiver.CurrentMessageRequests.Count > 0)
                        request = receiver.CurrentMessageRequests.Dequeue();
                    else
                        Monitor.Wait(receiver.SyncObjectMessageReceive, 500);
                }
                if (request == null)
                    continue;
                // Answered outside the lock so the receiver can queue further requests while a
                // handler runs.
                IMessage response = Answer(request);
                if (response == null)
                    continue;
                // A failed send is only logged, and the loop goes on with the next request.
                try
                {
                    XDOP.Core.Core.GetInstance.SendXDOPMessageFromDeviceToClient(MyTransportId, response);
                }
                catch (System.Exception e)
                {
                    XDOP.Core.Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Warning, "device couldn't answer: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The response to one request, or null for messages that get none (a rejected request
        /// was already answered by the receiver).
        /// </summary>
        private IMessage Answer(IMessage request)
        {
            // These fill an error response and are set before each handler runs, so an exception
            // reports the request it came from. Description requests use 'D' with index 0, 1 or 2
            // for root, device and service.
            int serviceIndex = 0;
            char mainChar = 'D';
            int mainIndex = 0;
            try
            {
                if (request is RootDescriptionRequestMessage)
                    return new RootDescriptionResponseMessage(Encoding.UTF8.GetBytes(GetRootDescription()));
                if (request is DeviceDescriptionRequestMessage)
                {
                    mainIndex = 1;
                    return new DeviceDescriptionResponseMessage(Encoding.UTF8.GetBytes(GetDeviceDescriptionString()));
                }
                if (request is ServiceDescriptionRequestMessage)
                {
                    mainIndex = 2;
                    serviceIndex = ((ServiceDescriptionRequestMessage)request).ServiceIndex;
                    return new ServiceDescriptionResponseMessage(Encoding.UTF8.GetBytes(GetServiceDescriptionString(serviceIndex)), serviceIndex);
                }
                if (request is ActionRequestMessage)
                {
                    ActionRequestMessage action = (ActionRequestMessage)request;
                    serviceIndex = action.ServiceIndex;
                    mainChar = 'A';
                    mainIndex = action.ActionIndex;
                    List<Level1Argument> outArgs = new List<Level1Argument>();
                    // The handler fills outArgs; an action that adds nothing answers with an empty
                    // list.
                    ProcessActionMessage(action.ActionIndex, action.ServiceIndex, action.InArgs, ref outArgs);
                    return new ActionResponseMessage(action.ServiceIndex, action.ActionIndex, outArgs);
                }
                if (request is QueryRequestMessage)
                {
                    QueryRequestMessage query = (QueryRequestMessage)request;
                    serviceIndex = query.ServiceIndex;
                    mainChar = 'Q';
                    mainIndex = query.VariableIndex;
                    string result = "";
                    ProcessQueryMessage(query.VariableIndex, query.ServiceIndex, ref result);
                    // A null result from the handler becomes an empty value.
                    return new QueryResponseMessage(query.VariableIndex, new XDOPValue(Encoding.UTF8.GetBytes(result ?? "")), query.ServiceIndex);
                }
                if (request is UpdateRequestMessage)
                {
                    UpdateRequestMessage update = (UpdateRequestMessage)request;
                    serviceIndex = update.ServiceIndex;
                    mainChar = 'U';
                    mainIndex = update.VariableIndex;
                    ProcessUpdateVariableMessage(update.VariableIndex, update.ServiceIndex, update.VariableWert);
                    return new UpdateResponseMessage(update.ServiceIndex, update.VariableIndex);
                }
                if (request is SubscribeRequestMessage)
                {
                    serviceIndex = ((SubscribeRequestMessage)request).ServiceIndex;
                    lock (MySubscribedServices)
                    {
                        // Subscribing twice is the same as subscribing once, and both requests get
                        // a response.
                        MySubscribedServices.Add(serviceIndex);
                    }
                    return new SubscribeResponseMessage(serviceIndex);
                }
                if (request is UnsubscribeRequestMessage)
                {
                    serviceIndex = ((UnsubscribeRequestMessage)request).ServiceIndex;
                    lock (MySubscribedServices)
                    {
                        // Unsubscribing a service that isn't subscribed still gets a response.
                        MySubscribedServices.Remove(serviceIndex);
                    }
                    return new UnsubscribeResponseMessage(serviceIndex);
                }
                if (request is ResetRequestMessage)
                {
                    lock (MySubscribedServices)
                    {
                        MySubscribedServices.Clear();
                        // A Reset also restarts the event index, so the next event has index 0.
                        MyEventIndex = 0;
                    }
                    return new ResetResponseMessage();
                }
                return null;
            }
            catch (XDOPDeviceException e)
            {
                // Device errors carry their own code and description.
                return new ErrorResponseMessage(serviceIndex, e.ErrorCode.Code.ToString(), e.ErrorCode.Description, mainChar, mainIndex);
            }
            catch (System.Exception e)
            {
                // Any other exception is reported as InternalError with the exception's message.
                return new ErrorResponseMessage(serviceIndex, ((uint)ErrorCodeEnum.InternalError).ToString(), e.Message, mainChar, mainIndex);
            }
        }
    }
}
