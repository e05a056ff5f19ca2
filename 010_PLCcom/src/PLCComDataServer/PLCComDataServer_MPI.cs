using System;
using PLCcom.ExternalLogging;
using System.Text;

namespace PLCcom.PLCComDataServer
{
    /// <summary>
    /// Server class for communication via MPI to Siemens S7-200 or S7-300.
    /// </summary>
    public class PLCComDataServer_MPI : PLCComDataServer
    {
        /// <summary>
        /// Constructor for PPI/MPI-Server in order to communicate with Siemens PLCs via MPI.
        /// </summary>
        /// <param name="ServerName">Name for this server.</param>
        /// <param name="SerialPort">Serial port for the MPI adapter.</param>
        /// <param name="BUS_ADDRESS_LOCAL">Own address in the bus.</param>
        /// <param name="BUS_ADDRESS_PLC">Address of the PLC in the bus.</param>
        /// <param name="Baudrate">Transfer rate.</param>
        /// <param name="Speed">Bus speed.</param>
        /// <param name="PLCType">Type of the used PLC.</param>
        /// <param name="CycleDelayMilliSeconds">Delay between two request cycles in milliseconds.</param>
        public PLCComDataServer_MPI(String ServerName, String SerialPort, int BUS_ADDRESS_LOCAL, int BUS_ADDRESS_PLC, eBaudrate Baudrate, eSpeed Speed, ePLCType PLCType, int CycleDelayMilliSeconds)
            : base()
        {
            // This replaces the random default name. The cycle delay is taken as given and is not
            // checked for a positive value.
            this.ServerName = ServerName;
            CycleDelayMilliseconds = CycleDelayMilliSeconds;
            Device = new MPI_Device(SerialPort, BUS_ADDRESS_LOCAL, BUS_ADDRESS_PLC, Baudrate, Speed, PLCType);
            // The device's connection state changes are relayed as this server's event, with the
            // server as sender.
            Device.OnConnectionStateChange += EventConnectionStateChange;
            Description = ResourceStrings.GetString(411899941);
        }
        /// <summary>
        /// Constructor for PPI/MPI-Server in order to communicate with Siemens PLCs via MPI.
        /// </summary>
        /// <param name="ServerName">Name for this server.</param>
        /// <param name="Device">MPI_device object containing the MPI initialization parameters.</param>
        /// <param name="CycleDelayMilliSeconds">Delay between two request cycles in milliseconds.</param>
        public PLCComDataServer_MPI(String ServerName, MPI_Device Device, int CycleDelayMilliSeconds)
            : base()
        {
            this.ServerName = ServerName;
            CycleDelayMilliseconds = CycleDelayMilliSeconds;
            // The device passed in is owned from here on: Dispose disconnects and disposes it.
            this.Device = Device;
            this.Device.OnConnectionStateChange += EventConnectionStateChange;
            Description = ResourceStrings.GetString(411899941);
        }
        private void EventConnectionStateChange(object sender, eConnectionState state)
        {
            RaiseConnectionStateChange(state);
        }

        public override String GetParameterString()
        {
            StringBuilder sb = new StringBuilder();
            // Only the device's parameters appear here; ToString prefixes them with Description.
            sb.Append(Device.GetDeviceParameterString());
            return (sb.ToString());
        }
    }
}
