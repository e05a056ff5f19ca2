/*
 * Declares the contract for an HBS-E2 device wrapper. It connects either over a transport with
 * protocol options or to an existing Level2 device. It loads and disconnects that device, and it
 * reaches the device's services by id or as a collection.
 */
using System.Collections.Generic;

namespace CodeGenerator {
	public interface IDeviceObjectHBSE2 {
		void Connect(XDOP.Transport.ITransport transportObject, XDOP.Core.ProtocolOptions protocolParameter);
		void Connect(XDOP.Level2.IDevice device);
		void LoadDevice();
		bool DeviceLoaded { get; }
		void Disconnect();
		XDOP.Level2.IDevice XDOPDevice { get; }
		IServiceObjectHBSE2 this[ string serviceId ] { get; }
		System.Collections.Generic.ICollection<IServiceObjectHBSE2> Services { get; }
		XDOP.Core.ConnectionStatus ConnectionStatus { get; }
		XDOP.Transport.ITransport GetTransportObject();
		XDOP.Core.ProtocolOptions GetProtocolParameter();
		string DeviceType { get; }
		void DisposeDevice();
	}
}
