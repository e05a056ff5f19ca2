using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using XDOP.Core;
using XDOP.Core.Description;
using XDOP.Level2;
using XDOP.Transport;

namespace CodeGenerator
{
    /// <summary>
    /// 
///
///This interface provides access to a device object. To create a HBS_E1 device object, use one of the following functions:
///
///
///- :ref:`browse_HBS_E1_Devices_List`
///- :ref:`browse_HBS_E1_Devices`
///- :ref:`create_HBS_E1_DevicesObject`
///
///.. note::  ``IDeviceObject`` can be used to wrap an existing XDOP vserion 0.3 device.
///
    /// </summary>
    
    
    public interface IDeviceObject
    {
        /// <summary>
        /// *Accepts a peer with higher version.*
///As long as the version does not break the API, the peer is accepted.
///
    /// </summary>
        
        bool AcceptNewerVersions { get; set; }
        
        /// <summary>
        /// *Accepts a peer with lower version.*
///As long as the version does not break the API, the peer is accepted.
///
    /// </summary>
        
        bool AcceptOlderVersions { get; set; }
        
        /// <summary>
        /// *Lazy loading of the service descriptions.*
///As default services are only loaded on connect. When using lazy loading the services are loaded when accessed. Changing the value after a connection is established has no effect (only new-created services will be affected).
///
    /// </summary>
        
        bool LazyLoading { get; set; }
        
        /// <summary>
        /// *Connect with a device using the given Transport-Object.*
///
    /// </summary>
        
        System.Threading.Tasks.Task Connect(XDOP.Transport.ITransport transportObject, XDOP.Core.ProtocolOptions protocolParameter, XDOP.Core.Description.ClientDescription clientDescription);
        
        /// <summary>
        /// *Connect with a device using an XDOP Level 2 device object.*
///
    /// </summary>
        
        System.Threading.Tasks.Task Connect(XDOP.Level2.IDevice device);
        
        /// <summary>
        /// *Load the service list of a device that is connected with an XDOP Level 2 device object.*
///
    /// </summary>
        
        void LoadDevice();
        
        /// <summary>
        /// *Indicates if the device was loaded.*
///
    /// </summary>
        
        bool DeviceLoaded { get; }
        
        /// <summary>
        /// *Disconnects the peer.*
///There is no implicit disposal of the Transport-object. If the object is using asynchronous events, Dispose() of the Transport-object has to be called to free resources!  Please be careful, because some transport objects like TCP will 'close' the peer and temporary transport disconnects will be not possible after that.
///
    /// </summary>
        
        void Disconnect();
        
        /// <summary>
        /// *Returns the device object that is wrapped around the XDOP Level 2 device object (if given).*
///
    /// </summary>
        
        XDOP.Level2.IDevice XDOPDevice { get; }
        
        /// <summary>
        /// *Access the services of the device.*
///
    /// </summary>
        
        HBS_E1.IServiceObject this[string serviceId] { get; }
        
        /// <summary>
        /// *Returns a list of the services that are available at the device.*
///
///Each item in the list is of type IServiceObject.
///
    /// </summary>
        
        System.Collections.Generic.ICollection<HBS_E1.IServiceObject> Services { get; }
        
        /// <summary>
        /// *Returns the status of the connection.*
///
///When using a TCP-Transport, the peer is resposable to signal a disconnecting service to the XDOP-Server, because TCP itself will only 'close' but not 'disconnect'.
///
    /// </summary>
        
        XDOP.Core.ConnectionStatus ConnectionStatus { get; }
        
        /// <summary>
        /// *Returns the Transport-Object when connected.*
///
        /// </summary>
        ///
        /// <returns>
        /// Please note:  :ref:`glossary_Transport_Object`
///
    /// </returns>
        
        XDOP.Transport.ITransport GetTransportObject();
        
        /// <summary>
        /// *Returns the protocol options of the connection.*
///
        /// </summary>
        ///
        /// <returns>
        /// XDOP supports various flags to manage the protocol on low level. The options are usable on most of the APIs and are optional.
///
///
///For details,please see :ref:`implementations_protocol_options`.
///Moreover, it is also possible to read the peer's options: :ref:`access_protocol_options`.
///
    /// </returns>
        
        XDOP.Core.ProtocolOptions GetProtocolParameter();
        
        /// <summary>
        /// *device type from UPnP device description. (optional)*
///
    /// </summary>
        
        string DeviceType { get; }
        
        /// <summary>
        /// *manufacturer from UPnP device description. (optional)*
///
    /// </summary>
        
        string Manufacturer { get; }
        
        /// <summary>
        /// *manufacturer URL from UPnP device description. (optional)*
///
    /// </summary>
        
        string ManufacturerURL { get; }
        
        /// <summary>
        /// *modelName from UPnP device description. (optional)*
///
    /// </summary>
        
        string ModelName { get; }
        
        /// <summary>
        /// *modelURL from UPnP device description. (optional)*
///
    /// </summary>
        
        string ModelURL { get; }
        
        /// <summary>
        /// *serialNumber from UPnP device description. (optional)*
///
    /// </summary>
        
        string SerialNumber { get; }
        
        /// <summary>
        /// *Disposes the internal given XDOP 0.3 device.*
///Only valid when the XDOP Level 2 device object was provided to ``Connect``.
///
    /// </summary>
        
        void DisposeDevice();
    }
}
