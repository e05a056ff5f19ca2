using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISDeviceInformationCentral : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegate connectEventCallback { set; get; }
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Manufacturer name
		/// </param>
		void readManufacturerName(UInt32 Id, ref string Data);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Model number
		/// </param>
		void readModelNumber(UInt32 Id, ref string Data);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Serial number
		/// </param>
		void readSerialNumber(UInt32 Id, ref string Data);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Hardware revision
		/// </param>
		void readHardwareRevision(UInt32 Id, ref string Data);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Firmware revision
		/// </param>
		void readFirmwareRevision(UInt32 Id, ref string Data);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Software revision
		/// </param>
		void readSoftwareRevision(UInt32 Id, ref string Data);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] System ID char
		/// </param>
		void readSystemId(UInt32 Id, ref Byte[] Data);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Pnp ID char
		/// </param>
		void readPnpId(UInt32 Id, ref Byte[] Data);
	}
}
