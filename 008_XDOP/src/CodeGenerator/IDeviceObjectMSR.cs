/*
 * Declares the contract for a typed device wrapper. It connects either through a transport with
 * protocol options or by adopting a device that already exists. Once connected, it loads the
 * device, reports its status and type, and gives access to its service wrappers by id or as a
 * collection until it disconnects or disposes.
 */
using System.Collections.Generic;
using XDOP.Core;
using XDOP.Level2;
using XDOP.Transport;
namespace CodeGenerator
{
    /// <summary>
    /// Base interface for a device object
    /// </summary>
    public interface IDeviceObjectMSR
    {
        #region Public methods and properties
        void Connect(ITransport transportObject, ProtocolOptions protocolParameter);
        void Connect(IDevice device);
        void LoadDevice();
        bool DeviceLoaded { get; }
        void Disconnect();
        
        IDevice XDOPDevice {get;}
        
        IServiceObjectMSR this[string serviceId] { get; }

        ICollection<IServiceObjectMSR> Services { get; }

        
        
        
        ConnectionStatus ConnectionStatus { get; }
        
        ITransport GetTransportObject();
        
        ProtocolOptions GetProtocolParameter();
        
        string DeviceType { get; }
        
        void DisposeDevice();
        #endregion
    }
}
