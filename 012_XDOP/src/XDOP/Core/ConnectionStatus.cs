using System;

namespace XDOP.Core
{
    /// <summary>
    /// State of one connection of the core. Setting Status to another value raises
    /// ConnectionStatusFlagChanged.
    /// </summary>
    public class ConnectionStatus
    {
        public enum ConnectionStatusFlag
        {
            /// <summary>registered, device not yet loaded</summary>
            None,
            /// <summary>device loaded and answering</summary>
            Connected,
            /// <summary>the link broke down</summary>
            Aborted,
            /// <summary>the transport id was disposed</summary>
            Released,
            Online = Connected,
            XDOP_CONNECTED = Connected,
            Offline = Aborted,
            ConnectionLost = Aborted,
            XDOP_DISCONNECTED = Aborted
        }

        public event EventHandler<ConnectionStatusFlagChangedEventArgs> ConnectionStatusFlagChanged;

        private ConnectionStatusFlag MyStatus = ConnectionStatusFlag.None;

        public ConnectionStatusFlag Status
        {
            get { return MyStatus; }
            set
            {
                ConnectionStatusFlag old = MyStatus;
                MyStatus = value;
                if (old != value && ConnectionStatusFlagChanged != null)
                    ConnectionStatusFlagChanged(this, new ConnectionStatusFlagChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Time the last complete frame arrived.
        /// </summary>
        public DateTime LastMessageReceived { get; set; }

        /// <summary>
        /// Set once the first reset of this connection was sent.
        /// </summary>
        public bool InitialConnectionResetDone { get; set; }
    }

    public class ConnectionStatusFlagChangedEventArgs : EventArgs
    {
        public ConnectionStatus.ConnectionStatusFlag NewStatus { get; private set; }

        public ConnectionStatusFlagChangedEventArgs(ConnectionStatus.ConnectionStatusFlag newStatus)
        {
            NewStatus = newStatus;
        }
    }
}
