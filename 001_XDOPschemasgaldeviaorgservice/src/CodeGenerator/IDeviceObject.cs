namespace CodeGenerator
{
    using System;
    using System.Collections.Generic;
    using XDOP.Core;
    using XDOP.Transport;
    using XDOP.Level2;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface IDeviceObject
	{
		/// <summary>
		/// Connect this instance to next level transport
		/// </summary>
		/// <param name="transportObject"> XDOP Transport object (e.g. Http, TCP)</param>
		/// <param name="protocolParameter"> XDOP Protocol Parameters </param>
		void Connect(ITransport transportObject, ProtocolOptions protocolParameter);

		/// <summary>
		/// Connect this instance to XDOP Device object.
		/// </summary>
		/// <param name="device"> XDOP Device Object (Level 2) </param>
		void Connect(IDevice device);

		/// <summary>
		/// This method will block till the XDOP device is loaded.
		/// The XDOP Client tries to connect to device and load the services
		/// </summary>
		void LoadDevice();

		/// <summary>
		/// This variable will true if the device is loaded 
		/// </summary>
		Boolean DeviceLoaded { get; }

		/// <summary>
		/// This method will close the all connections and clean the memory 
		/// </summary>
		void Disconnect();

		/// <summary>
		/// Returns the Device Object (XDOP Level 2)
		/// </summary>
		XDOP.Level2.IDevice XDOPDevice { get; }

		/// <summary>
		/// Gets the service object of the device.
		/// This service will not contain any information of device 
		/// (Service is not loaded at the moment and must be loaded before used)
		/// </summary>
		/// <param name="serviceId"> XDOP Service Identifier </param>
		/// <returns>XDOP Service</returns>
		IServiceObjectBLE this[string serviceId] { get; }

		/// <summary>
		/// Gets all registered services of the device
		/// This services will not contain any information of device 
		/// (Service is not loaded at the moment and must be loaded before used)
		/// </summary>
		ICollection<IServiceObjectBLE> Services { get; }

		/// <summary>
		/// Gets the status if the device is connected with the service or not
		/// </summary>
		ConnectionStatus ConnectionStatus { get; }

		/// <summary>
		/// Get all transport parameters from this instance
		/// </summary>
		/// <returns> XDOP Transport object </returns>
		ITransport GetTransportObject();

		/// <summary>
		/// Get all protocol options from this instance
		/// </summary>
		/// <returns> Protocol Option object</returns>
		ProtocolOptions GetProtocolParameter();

		/// <summary>
		/// Returns the device type of this device instance.
		/// </summary>
		String DeviceType { get; }

		/// <summary>
		/// This method will dispose the device and close all connections.
		/// </summary>
		void DisposeDevice();
	}
}
