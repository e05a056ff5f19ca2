using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using XDOP.Core.Description;
using XDOP.Core.Exception;
using XDOP.Core.Helper;
using XDOP.Core.Messages;
using XDOP.Core.Messages.Requests;
using XDOP.Core.Messages.Responses;
using XDOP.Level1;
using XDOP.Transport;

namespace XDOP.Core
{
    /// <summary>
    /// The protocol engine. Each transport gets an id, a Receiver reading its frames and, on the
    /// client side, an EventThread handing events to subscribers. Requests are sent one at a time
    /// per transport and wait for their response within the ProtocolOptions time-outs; an error
    /// response becomes a DeviceErrorException.
    /// </summary>
    public class Core
    {
        private static Core MyInstance = null;
        private static object MyLock = new object();

        /// <summary>
        /// Time a reset request gets before the link is used again. Frames arriving meanwhile are
        /// dropped.
        /// </summary>
        private const int ResetWaitTime = 300;

        private TransportObjectsList MyConnections = new TransportObjectsList();
        private int MyNextTransportId = 0;
        private List<InvalidMessageMessage> MyInvalidMessages = new List<InvalidMessageMessage>();

        public static string Version
        {
            get { return typeof(Core).Assembly.GetName().Version.ToString(); }
        }

        public static Core GetInstance
        {
            get
            {
                // The instance is created lazily, and only once even with concurrent first calls.
                lock (MyLock)
                {
                    if (MyInstance == null)
                        MyInstance = new Core();
                    return MyInstance;
                }
            }
        }

        private Core() { }

        #region Events and log

        public event EventHandler<LogEventArgs> LogMessage;
        public event EventHandler InvalidMessagesChanged;

        public void FireLogMessage(LogEventArgs.eLevel level, string message)
        {
            if (LogMessage != null)
                LogMessage(this, new LogEventArgs(level, message));
        }

        public void AddInvalidMessage(InvalidMessageMessage message)
        {
            lock (MyInvalidMessages)
            {
                MyInvalidMessages.Add(message);
            }
            // Raised outside the lock, so a handler may call GetInvalidMessages.
            if (InvalidMessagesChanged != null)
                InvalidMessagesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hands over the invalid messages stored since the last call.
        /// </summary>
        public List<InvalidMessageMessage> GetInvalidMessages()
        {
            lock (MyInvalidMessages)
            {
                // Copying and clearing under one lock means no message is returned twice or lost
                // between calls.
                List<InvalidMessageMessage> ret = new List<InvalidMessageMessage>(MyInvalidMessages);
                MyInvalidMessages.Clear();
                return ret;
            }
        }

        /// <summary>
        /// Queues an event message for the event thread of the transport.
        /// </summary>
        public void AddEvent(int transportId, EventMessage message)
        {
            Connection c = FindConnection(transportId);
            // Events for an unknown or disposed id are dropped without notice.
            if (c == null)
                return;
            lock (c.EventMessages)
            {
                c.EventMessages.Enqueue(message);
                // Pulse wakes one thread waiting on the queue, so the event thread must wait on
                // this same object.
                Monitor.Pulse(c.EventMessages);
            }
        }

        public void FireEvent(int transportId, int serviceIndex, int variableIndex, XDOPValue value)
        {
        }

        #endregion

        #region Checksum switches

        /// <summary>
        /// Adds and demands checksums on every transport, whatever its options say.
        /// </summary>
        public bool ChecksumIsMandatoryForceAll { get; set; }

        /// <summary>
        /// Incoming frames without a checksum are accepted even where checksums are mandatory.
        /// </summary>
        public bool ChecksumIncomingMessagesIsOptional { get; set; }

        public bool IsCheckSumMandatroy(int transportId)
        {
            Connection c = FindConnection(transportId);
            return c != null && c.Options.ChecksumIsMandatory;
        }

        #endregion

        #region Transport ids

        private Connection FindConnection(int transportId)
        {
            lock (MyConnections)
            {
                return MyConnections.ContainsKey(transportId) ? MyConnections[transportId] : null;
            }
        }

        private Connection GetConnection(int transportId)
        {
            Connection c = FindConnection(transportId);
            if (c == null)
                throw new InvalidArgumentException("unknown transport id: " + transportId);
            return c;
        }

        /// <summary>
        /// Opens the transport if needed, registers it and starts its receiver (and, on the client
        /// side, its event thread). Returns the new transport id.
        /// </summary>
        internal int AddTransport(ITransport transport, ProtocolOptions options, bool clientSide)
        {
            // IsOpen is checked first so an open transport is not opened a second time.
            if (!transport.IsOpen() && !transport.Open())
                throw new ConnectionException("couldn't open transport " + transport);
            Connection c = new Connection(transport, options);
            int id;
            lock (MyConnections)
            {
                // Ids only count up and are never handed out twice by this instance.
                id = MyNextTransportId++;
                MyConnections.Add(id, c);
            }
            c.Receiver = new Receiver(transport, id, clientSide);
            if (clientSide)
            {
                c.EventThread = new EventThread(id, c);
                c.EventThread.Start();
            }
            if (!c.Receiver.Start())
            {
                // If the receiver fails to start, the id is removed and the transport closed
                // before the throw. The caller then holds no id.
                DisposeTransportID(id);
                throw new ConnectionException("receiver of transport " + id + " didn't start");
            }
            return id;
        }

        /// <summary>
        /// Id of a registered transport, or -1.
        /// </summary>
        public int GetTransportId(ITransport transport)
        {
            lock (MyConnections)
            {
                // The first registered transport that Equals the argument wins.
                foreach (int id in MyConnections.Keys)
                    if (MyConnections[id].Transport.Equals(transport))
                        return id;
            }
            return -1;
        }

        public List<int> GetAllTransportIds()
        {
            lock (MyConnections)
            {
                return new List<int>(MyConnections.Keys);
            }
        }

        internal Receiver GetReceiver(int transportId)
        {
            return GetConnection(transportId).Receiver;
        }

        public ITransport GetTransportObject(int transportId)
        {
            return GetConnection(transportId).Transport;
        }

        public ProtocolOptions GetProtocolParameter(int transportId)
        {
            return GetConnection(transportId).Options;
        }

        /// <summary>
        /// Status of the transport, or null for an unknown id.
        /// </summary>
        public ConnectionStatus GetConnectionStatus(int transportId)
        {
            Connection c = FindConnection(transportId);
            return c == null ? null : c.Status;
        }

        public void SetConnectionAborted(int transportId, ConnectionStatus.ConnectionStatusFlag flag)
        {
            ConnectionStatus status = GetConnectionStatus(transportId);
            if (status != null)
                status.Status = flag;
        }

        /// <summary>
        /// Stops the receiver and event thread of the transport, closes it and forgets the id. The
        /// status ends as Released.
        /// </summary>
        public void DisposeTransportID(int transportId)
        {
            Connection c;
            lock (MyConnections)
            {
                // Removing the id under the lock first makes concurrent callers see it as unknown.
                // A second dispose returns here.
                if (!MyConnections.ContainsKey(transportId))
                    return;
                c = MyConnections[transportId];
                MyConnections.Remove(transportId);
            }
            // The receiver and event thread are aborted before the transport is closed. Each join
            // waits at most 1000 ms.
            c.Receiver.Abort();
            if (c.EventThread != null)
                c.EventThread.Abort();
            try
            {
                c.Transport.Close();
            }
            catch (System.Exception) { }
            // The receiver's tasks may have ended with an error already (the id is gone).
            try
            {
                c.Receiver.Join(1000);
            }
            catch (System.Exception) { }
            c.Receiver.Dispose();
            if (c.EventThread != null)
            {
                c.EventThread.Join(1000);
                c.EventThread.Dispose();
            }
            // Set last, on a connection no longer found by id. Only holders of this
            // ConnectionStatus see Released.
            c.Status.Status = ConnectionStatus.ConnectionStatusFlag.Released;
        }

        #endregion

        #region Sending

        private void Send(Connection c, IMessage message)
        {
            byte[] bytes = message.GetBytes(c.Options.SendDefaultIndices);
            // A checksum is added when the options demand it or when ChecksumIsMandatoryForceAll
            // is set.
            if (c.Options.ChecksumIsMandatory || ChecksumIsMandatoryForceAll)
                Message.AddChecksum(ref bytes);
            c.Transport.Send(bytes);
        }

        public void SendBytesToDevice(byte[] bytes, int transportId)
        {
            GetConnection(transportId).Transport.Send(bytes);
        }

        public void SendXDOPMessageFromDeviceToClient(int transportId, IMessage message)
        {
            Send(GetConnection(transportId), message);
        }

        /// <summary>
        /// Sends the request and waits for the next response of the transport.
        /// </summary>
        private T Request<T>(int transportId, IMessage request, int timeout) where T : class, IMessage
        {
            Connection c = GetConnection(transportId);
            Receiver r = c.Receiver;
            IMessage response;
            // RequestLock keeps a second request from sending while this one waits, since the slot
            // holds only one response.
            lock (c.RequestLock)
            {
                // SyncObjectMessageReceive is held from clearing the slot through the send to
                // Wait, and Wait releases it only while waiting. A writer using the same lock can
                // therefore fill the slot only after it was cleared, so a fast response is not
                // wiped.
                lock (r.SyncObjectMessageReceive)
                {
                    r.CurrentMessageResponse = null;
                    Send(c, request);
                    DateTime end = DateTime.Now.AddMilliseconds(timeout);
                    while (r.CurrentMessageResponse == null)
                    {
                        // The time left is recomputed on each pass, because Wait may return on a
                        // pulse that left the slot empty. For example, with a 2000 ms timeout and
                        // an empty pulse after 500 ms, the next wait is about 1500 ms.
                        int left = (int)end.Subtract(DateTime.Now).TotalMilliseconds;
                        if (left <= 0 || !Monitor.Wait(r.SyncObjectMessageReceive, left))
                            break;
                    }
                    response = r.CurrentMessageResponse;
                    // The slot is emptied again so the next request can't take this response.
                    r.CurrentMessageResponse = null;
                }
            }
            // A null response here means the time ran out.
            if (response == null)
                throw new ConnectionException(ConnectionException.ErrorCodes.ConnectionTimeoutOccured,
                    "no response within " + timeout + " ms on transport " + transportId);
            if (response is ErrorResponseMessage)
            {
                ErrorResponseMessage error = (ErrorResponseMessage)response;
                int code;
                // A non-numeric error code leaves code at 0.
                int.TryParse(error.ErrorCode, out code);
                throw new DeviceErrorException(code, ErrorCodeEnum.DeviceError, error.ErrorText);
            }
            if (response is RejectedResponseMessage)
            {
                RejectedResponseMessage rejected = (RejectedResponseMessage)response;
                int code;
                int.TryParse(rejected.ErrorCode, out code);
                throw new DeviceErrorException(code, ErrorCodeEnum.DeviceError, "request rejected: " + rejected.ErrorText);
            }
            // Any other response type is reported as WrongMessageType.
            T ret = response as T;
            if (ret == null)
                throw new XDOPException(ErrorCodeEnum.WrongMessageType, "expected " + typeof(T).Name + ", but was " + response.GetType().Name);
            return ret;
        }

        /// <summary>
        /// Sends a reset to the device. Its answer is dropped.
        /// </summary>
        public void ResetConnection(int transportId)
        {
            Connection c = GetConnection(transportId);
            // Holding RequestLock keeps other requests out of the reset window. The finally block
            // restores IgnoreResponse even if the send throws.
            lock (c.RequestLock)
            {
                c.Receiver.IgnoreResponse = true;
                try
                {
                    Send(c, new ResetRequestMessage());
                    // Frames arriving during these 300 ms are dropped, including the reset's own
                    // answer.
                    Thread.Sleep(ResetWaitTime);
                }
                finally
                {
                    c.Receiver.IgnoreResponse = false;
                }
            }
        }

        #endregion

        #region Requests

        /// <summary>
        /// Reads a description from the cache or else from the device; descriptions read from the
        /// device are added to the cache while it is in use.
        /// </summary>
        public Description.Description GetDescription(int transportId, int serviceIndex, Description.Description.DescriptionTypes type)
        {
            Connection c = GetConnection(transportId);
            DescriptionCache cache = DescriptionCache.GetInstance;
            Description.Description description = cache.GetDescription(serviceIndex, type, c.DeviceType);
            if (description != null)
                return description;

            int timeout = c.Options.MessageTimeout;
            DescriptionResponseMessage response;
            if (type == Description.Description.DescriptionTypes.RootDescription)
                response = Request<RootDescriptionResponseMessage>(transportId, new RootDescriptionRequestMessage(), timeout);
            else if (type == Description.Description.DescriptionTypes.DeviceDescription)
                response = Request<DeviceDescriptionResponseMessage>(transportId, new DeviceDescriptionRequestMessage(), timeout);
            else
                response = Request<ServiceDescriptionResponseMessage>(transportId, new ServiceDescriptionRequestMessage(serviceIndex), c.Options.ServiceDescriptionMessageTimeout);

            string text = Encoding.UTF8.GetString(response.GetText());
            if (type == Description.Description.DescriptionTypes.RootDescription)
            {
                // A leading CRLF is stripped before parsing, and the stripped text is the one that
                // gets cached.
                if (text.StartsWith("\r\n"))
                    text = text.Substring(2);
                RootDescription root = (RootDescription)RootDescription.FromString(text);
                // The root description sets the device type only if none is known, taking the
                // first listed device. A device description always overwrites it.
                if (c.DeviceType == null && root.DeviceList.Count > 0)
                    c.DeviceType = root.DeviceList[0].DeviceType;
                description = root;
            }
            else if (type == Description.Description.DescriptionTypes.DeviceDescription)
            {
                DeviceDescription device = DeviceDescription.FromString(text);
                c.DeviceType = device.DeviceType;
                description = device;
            }
            else
                description = ServiceDescription.MakeDescription(text, serviceIndex);

            // The device type is part of the cache key. Without one nothing is cached, and the
            // next call asks the device again.
            if (cache.UseCache && c.DeviceType != null)
                cache.AddDescription(type, serviceIndex, c.DeviceType, text);
            return description;
        }

        public List<Level1Argument> InvokeAction(int transportId, int serviceIndex, int actionIndex, List<Level1Argument> inArgs)
        {
            ActionResponseMessage response = Request<ActionResponseMessage>(transportId,
                new ActionRequestMessage(serviceIndex, actionIndex, inArgs), GetConnection(transportId).Options.MessageTimeout);
            // The indices must match the request, so an answer for another action is not taken as
            // this one.
            if (response.ActionIndex != actionIndex || response.ServiceIndex != serviceIndex)
                throw new XDOPException(ErrorCodeEnum.WrongIndex, "response to action " + response.ActionIndex + " of service " + response.ServiceIndex);
            return response.OutArgs;
        }

        public XDOPValue QueryVariable(int transportId, int serviceIndex, int variableIndex)
        {
            QueryResponseMessage response = Request<QueryResponseMessage>(transportId,
                new QueryRequestMessage(variableIndex, serviceIndex), GetConnection(transportId).Options.MessageTimeout);
            if (response.VariableIndex != variableIndex || response.ServiceIndex != serviceIndex)
                throw new XDOPException(ErrorCodeEnum.WrongIndex, "response to variable " + response.VariableIndex + " of service " + response.ServiceIndex);
            return response.VariableValue;
        }

        public void UpdateVariable(int transportId, int serviceIndex, int variableIndex, XDOPValue value)
        {
            UpdateResponseMessage response = Request<UpdateResponseMessage>(transportId,
                new UpdateRequestMessage(variableIndex, value, serviceIndex), GetConnection(transportId).Options.MessageTimeout);
            if (response.MainIndex != variableIndex || response.ServiceIndex != serviceIndex)
                throw new XDOPException(ErrorCodeEnum.WrongIndex, "response to variable " + response.MainIndex + " of service " + response.ServiceIndex);
        }

        /// <summary>
        /// Registers the callback for the variables and subscribes to the events of the service;
        /// the device keeps one subscription per service.
        /// </summary>
        public void SubscribeToEvents(int transportId, int serviceIndex, int[] variableIndices, EventHandler<VariableChangedEventArgs> callback)
        {
            Connection c = GetConnection(transportId);
            List<Subscription> added = new List<Subscription>();
            lock (c.Subscriptions)
            {
                foreach (int variableIndex in variableIndices)
                {
                    Subscription s = new Subscription(transportId, callback, serviceIndex, variableIndex);
                    // Only subscriptions not already present are added and remembered. On failure
                    // only those are taken back, so earlier subscriptions survive.
                    if (!c.Subscriptions.Contains(s))
                    {
                        c.Subscriptions.Add(s);
                        added.Add(s);
                    }
                }
            }
            try
            {
                // The request is sent even when every subscription was already present.
                Request<SubscribeResponseMessage>(transportId, new SubscribeRequestMessage(serviceIndex, new List<int>()), c.Options.MessageTimeout);
            }
            catch (System.Exception)
            {
                lock (c.Subscriptions)
                {
                    foreach (Subscription s in added)
                        c.Subscriptions.Remove(s);
                }
                throw;
            }
        }

        /// <summary>
        /// Removes the callback from the variables; the service is unsubscribed at the device once
        /// no callback of it is left.
        /// </summary>
        public void UnSubscribeFromEvents(int transportId, int serviceIndex, int[] variableIndices, EventHandler<VariableChangedEventArgs> callback)
        {
            Connection c = GetConnection(transportId);
            bool serviceLeft = false;
            lock (c.Subscriptions)
            {
                foreach (int variableIndex in variableIndices)
                    c.Subscriptions.Remove(new Subscription(transportId, callback, serviceIndex, variableIndex));
                // A remaining subscription of the service from any callback keeps it subscribed at
                // the device.
                foreach (Subscription s in c.Subscriptions)
                    if (s.ServiceIndex == serviceIndex)
                        serviceLeft = true;
            }
            // Sent after the lock is released, so a slow device doesn't block other subscription
            // changes.
            if (!serviceLeft)
                Request<UnsubscribeResponseMessage>(transportId, new UnsubscribeRequestMessage(serviceIndex, new List<int>()), c.Options.MessageTimeout);
        }

        #endregion

        #region Callbacks from the device

        public void AddCallbackMethod(int transportId, int serviceIndex, ServiceCallbackMethod method)
        {
            Connection c = GetConnection(transportId);
            lock (c.CallbackMethods)
            {
                // A later registration replaces the earlier handler of the service.
                c.CallbackMethods[serviceIndex] = method;
            }
        }

        internal void ProcessCallback(int transportId, CallbackRequestMessage request, out List<Level1Argument> outArgs)
        {
            Connection c = GetConnection(transportId);
            ServiceCallbackMethod method;
            lock (c.CallbackMethods)
            {
                if (!c.CallbackMethods.TryGetValue(request.ServiceIndex, out method))
                    throw new NoCallbackRegisteredException("no callback registered for service " + request.ServiceIndex);
            }
            // The handler runs outside the lock, so it may register callbacks itself.
            method(request.ServiceIndex, request.CallbackIndex, request.InArgs, out outArgs);
        }

        #endregion
    }
}
