using System;

namespace XDOP.Level1
{
    /// <summary>
    /// A subscribed variable of a service changed its value.
    /// </summary>
    public class VariableChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The id the core gave the transport, so changes from several transports can be told
        /// apart.
        /// </summary>
        public int TransportID { get; private set; }
        public int ServiceIndex { get; private set; }
        public int VarIndex { get; private set; }
        public XDOPValue VarValue { get; private set; }

        public VariableChangedEventArgs(int transportID, int serviceIndex, int varIndex, XDOPValue varValue)
        {
            TransportID = transportID;
            ServiceIndex = serviceIndex;
            VarIndex = varIndex;
            VarValue = varValue;
        }
    }
}
