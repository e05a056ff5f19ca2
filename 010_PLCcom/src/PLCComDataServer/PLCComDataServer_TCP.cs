using System;
using PLCcom.ExternalLogging;
using System.Text;

namespace PLCcom.PLCComDataServer
{
    /// <summary>
    /// server class for all TCP based clients. This also includes Ethernet solutions from Siemens.
    /// </summary>
    public class PLCComDataServer_TCP : PLCComDataServer
    {
        /// <summary>
        /// Constructor for connecting a PLC via TCP.
        /// </summary>
        /// <param name="ServerName">Name for this server.</param>
        /// <param name="IpAddress">IP address of the PLC.</param>
        /// <param name="Rack">Rack of the CPU.</param>
        /// <param name="Slot">Slot of the CPU.</param>
        /// <param name="PLCType">Type of the PLC.</param>
        /// <param name="CycleDelayMilliSeconds">Delay between two request cycles in ms.</param>
        public PLCComDataServer_TCP(String ServerName, String IpAddress, int Rack, int Slot, ePLCType PLCType, int CycleDelayMilliSeconds)
            : base()
        {
            // This replaces the random default name. The cycle delay is taken as given and is not
            // checked for a positive value.
            serverName = ServerName;
            cycleDelayMilliseconds = CycleDelayMilliSeconds;
            device = new TCP_ISO_Device(IpAddress, Rack, Slot, PLCType);
            // The device's connection state changes are relayed as this server's event, with the
            // server as sender.
            device.OnConnectionStateChange += EventConnectionStateChange;
            displayName = ResourceStrings.GetString(411900147);
        }
        /// <summary>
        /// Constructor for connecting a PLC via TCP with explicit ports.
        /// </summary>
        /// <param name="ServerName">The name for this server.</param>
        /// <param name="IpAddress">IP address of the PLC.</param>
        /// <param name="Rack">Rack of the CPU.</param>
        /// <param name="Slot">Slot of the CPU.</param>
        /// <param name="PLCType">Type of the PLC.</param>
        /// <param name="TCP_Port_PLC">Listening or connection port of the PLC.</param>
        /// <param name="TCP_Port_Local">Port of the local PC.</param>
        /// <param name="CycleDelayMilliSeconds">Delay between two request cycles in ms.</param>
        public PLCComDataServer_TCP(String ServerName, String IpAddress, int Rack, int Slot, ePLCType PLCType, int TCP_Port_PLC, int TCP_Port_Local, int CycleDelayMilliSeconds)
            : base()
        {
            serverName = ServerName;
            cycleDelayMilliseconds = CycleDelayMilliSeconds;
            // Same as the constructor above, except that the PLC and local TCP ports are passed
            // explicitly to the device.
            device = new TCP_ISO_Device(IpAddress, Rack, Slot, PLCType, TCP_Port_PLC, TCP_Port_Local);
            device.OnConnectionStateChange += EventConnectionStateChange;
            displayName = ResourceStrings.GetString(411900147);
        }
        /// <summary>
        /// Constructor for connection a PLC via TCP.
        /// </summary>
        /// <param name="ServerName">Name for the PLC server. You can define any arbitrary string.</param>
        /// <param name="Device">tcp_device object containing the initialization parameters.</param>
        /// <param name="CycleDelayMilliSeconds">Delay between two request cycles in ms.</param>
        public PLCComDataServer_TCP(String ServerName, TCP_ISO_Device Device, int CycleDelayMilliSeconds)
            : base()
        {
            serverName = ServerName;
            cycleDelayMilliseconds = CycleDelayMilliSeconds;
            // The device passed in is owned from here on: Dispose disconnects and disposes it, so
            // it should not be shared with another server.
            device = Device;
            device.OnConnectionStateChange += EventConnectionStateChange;
            displayName = ResourceStrings.GetString(411900147);
        }
        private void EventConnectionStateChange(object sender, eConnectionState state)
        {
            SendConnectionStateChange(state);
        }

        public override String GetParameterString()
        {
            StringBuilder sb = new StringBuilder();
            // Only the device's parameters appear here; ToString prefixes them with displayName.
            sb.Append(device.GetDeviceParameterString());
            return (sb.ToString());
        }
    }
}
