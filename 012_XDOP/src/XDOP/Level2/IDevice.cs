/*
 * Contract for one device: its services, type, connection status, protocol options and transport.
 * It also covers explicit loading of its description, connection reset, disposal and a loaded
 * flag.
 */
using XDOP.Core;
using XDOP.Transport;

namespace XDOP.Level2
{
    public interface IDevice
    {
        IServices Services { get; }
        string Type { get; }
        void Dispose();
        ConnectionStatus CurrentConnectionStatus { get; }
        ProtocolOptions GetProtocolParameter { get; }
        ITransport GetTransportObject { get; }
        void ResetConnection();

        /// <summary>
        ///     Loads the device description from the device.
        /// </summary>
        void LoadDevice();

        bool DeviceLoaded { get; }
    }
}
