using System;
using PLCcom.ExternalLogging;
using System.Text;

namespace PLCcom.PLCComDataServer
{
    /// <summary>
    /// Server class for communication via PPI to Siemens S7-200.
    /// </summary>
    public class PLCComDataServer_PPI : PLCComDataServer
    {
        /// <summary>
        /// Constructor for PPI/MPI-Server in order to communicate with Siemens S7-200 PLCs.
        /// </summary>
        /// <param name="ServerName">Name for this server.</param>
        /// <param name="SerialPort">Serial port for the PPI adapter.</param>
        /// <param name="BUS_ADDRESS_LOCAL">Own address in the bus.</param>
        /// <param name="BUS_ADDRESS_PLC">Address of the PLC in the bus.</param>
        /// <param name="Baudrate">Transfer rate.</param>
        /// <param name="PLCType">Type of the used PLC.</param>
        /// <param name="CycleDelayMilliSeconds">Delay between two request cycles in milliseconds.</param>
        public PLCComDataServer_PPI(String ServerName, String SerialPort, int BUS_ADDRESS_LOCAL, int BUS_ADDRESS_PLC, eBaudrate Baudrate, ePLCType PLCType, int CycleDelayMilliSeconds)
            : base()
        {
            // This replaces the random default name. The cycle delay is taken as given and is not
            // checked for a positive value.
            serverName = ServerName;
            cycleDelayMilliseconds = CycleDelayMilliSeconds;
            device = new PPI_Device(SerialPort, BUS_ADDRESS_LOCAL, BUS_ADDRESS_PLC, Baudrate, PLCType);
            // The device's connection state changes are relayed as this server's event, with the
            // server as sender.
            device.OnConnectionStateChange += EventConnectionStateChange;
            displayName = ResourceStrings.GetString(411900104);
        }
        /// <summary>
        /// Constructor for PPI/MPI-Server in order to communicate with Siemens S7-200 PLCs.
        /// </summary>
        /// <param name="ServerName">Name for this server.</param>
        /// <param name="Device">PPI_device object containing the PPI initialization parameters.</param>
        /// <param name="CycleDelayMilliSeconds">Delay between two request cycles in milliseconds.</param>
        public PLCComDataServer_PPI(String ServerName, PPI_Device Device, int CycleDelayMilliSeconds)
            : base()
        {
            serverName = ServerName;
            cycleDelayMilliseconds = CycleDelayMilliSeconds;
            // The device passed in is owned from here on: Dispose disconnects and disposes it.
            device = Device;
            device.OnConnectionStateChange += EventConnectionStateChange;
            displayName = ResourceStrings.GetString(411900104);
        }
        private void EventConnectionStateChange(object sender, eConnectionState state)
        {
            SendConnectionStateChange(state);
        }

        public override string GetParameterString()
        {
            StringBuilder sb = new StringBuilder();
            // Only the device's parameters appear here; ToString prefixes them with displayName.
            sb.Append(device.GetDeviceParameterString());
            return (sb.ToString());
        }
    }
}
