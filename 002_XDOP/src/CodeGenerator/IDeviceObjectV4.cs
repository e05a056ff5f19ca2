/*
 * Declares the contract for a typed device wrapper. It can connect through a transport with
 * protocol options or wrap an already found device. Once connected it loads the device, looks up
 * service objects by id, and is released through Disconnect or DisposeDevice.
 */
namespace CodeGenerator
{
    using System.Collections.Generic;
    using XDOP.Core;
    using XDOP.Core.Exception;
    using XDOP.Level2;
    using XDOP.Transport;

    public interface IDeviceObjectV4
    {
        void Connect(ITransport transportObject, ProtocolOptions protocolParameter);

        void Connect(IDevice device);

        void LoadDevice();

        bool DeviceLoaded
        {
            get;
        }

        void Disconnect();

        IDevice XDOPDevice
        {
            get;
        }

        IServiceObjectV4 this[string serviceId]
        {
            get;
        }

        ICollection<IServiceObjectV4> Services
        {
            get;
        }

        ConnectionStatus ConnectionStatus
        {
            get;
        }

        ITransport GetTransportObject();


        ProtocolOptions GetProtocolParameter();

        string DeviceType
        {
            get;
        }


        void DisposeDevice();
    }
}
