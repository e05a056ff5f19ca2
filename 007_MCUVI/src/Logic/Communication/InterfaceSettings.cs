/*
 * Data holders for the communication layer: InterfaceSettings records one interface's name, id,
 * kind, current protocol and active flag, and two EventArgs types carry a control-state change and
 * a newly created external protocol to subscribers. All fields are public and writable, and the
 * constructors store their arguments without checks.
 */
using MCU_VI.Logic.Communication.Protocols;
using System.Net.NetworkInformation;
using static MCU_VI.Logic.Communication.InterfaceSettings;

namespace MCU_VI.Logic.Communication
{
    class InterfaceSettings
    {
        #region Members

        /// <summary>
        /// Nested enum named Type; inside this class it hides System.Type, and the using static
        /// directive brings it into scope for the file.
        /// </summary>
        internal enum Type { Serial, ParaControl }
        public string Name;
        public string Id;
        public ProtocolBase CurrentProtocol;
        internal Type InterfaceType;
        public bool IsActive;

        #endregion

        #region Methods

        /// <summary>
        /// Stores every argument as given; a null protocol or name is accepted.
        /// </summary>
        public InterfaceSettings(string name, string id, Type type, ProtocolBase currentProtocol, bool isActive)
        {
            Id = id;
            IsActive = isActive;
            InterfaceType = type;
            CurrentProtocol = currentProtocol;
            Name = name;
        }

        #endregion
    }

    public class ControlStatusChangedEventArgs : System.EventArgs
    {
        #region Members

        public RequestControlState RequestControlState;
        public bool IsAlive;
        public int ID;

        #endregion

        #region Methods

        /// <summary>
        /// Packs the requested control state, a liveness flag and a numeric id for a control status
        /// event.
        /// </summary>
        public ControlStatusChangedEventArgs(RequestControlState state, bool isAlive, int id)
        {
            RequestControlState = state;
            IsAlive = isAlive;
            ID = id;
        }

        #endregion
    }

    public class ExternalProtocolCreatedEventArgs : System.EventArgs
    {
        #region Members

        public ProtocolBase Protocol;

        #endregion

        #region Methods

        public ExternalProtocolCreatedEventArgs(ProtocolBase protocol)
        {
            Protocol = protocol;
        }

        #endregion
    }
}
