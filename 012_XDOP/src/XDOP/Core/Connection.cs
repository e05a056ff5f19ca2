using System.Collections;
using System.Collections.Generic;
using XDOP.Core.Helper;
using XDOP.Level1;
using XDOP.Transport;

namespace XDOP.Core
{
    /// <summary>
    /// Everything the core keeps for one transport id: the transport, its options and status, the
    /// receiver and, on the client side, the event thread with its queue and subscriptions.
    /// </summary>
    internal class Connection
    {
        internal ITransport Transport;
        internal ProtocolOptions Options;
        internal ConnectionStatus Status = new ConnectionStatus();
        internal Receiver Receiver;
        internal EventThread EventThread;

        /// <summary>
        /// Event messages waiting for the event thread; lock and Pulse it when adding.
        /// </summary>
        internal Queue EventMessages = new Queue();

        /// <summary>
        /// Latest value of each evented variable, by service index and variable index.
        /// </summary>
        internal Dictionary<int, Dictionary<int, XDOPValue>> CurrentEventedVariableValues = new Dictionary<int, Dictionary<int, XDOPValue>>();

        internal List<Subscription> Subscriptions = new List<Subscription>();

        /// <summary>
        /// Handlers for device callbacks, by service index.
        /// </summary>
        internal Dictionary<int, ServiceCallbackMethod> CallbackMethods = new Dictionary<int, ServiceCallbackMethod>();

        /// <summary>
        /// Only one request at a time waits for its response on a connection.
        /// </summary>
        internal object RequestLock = new object();

        /// <summary>
        /// Device type read from the device description, the key of the description cache.
        /// </summary>
        internal string DeviceType;

        internal Connection(ITransport transport, ProtocolOptions options)
        {
            Transport = transport;
            Options = options ?? new ProtocolOptions();
        }
    }
}
