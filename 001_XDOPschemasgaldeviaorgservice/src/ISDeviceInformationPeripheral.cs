using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISDeviceInformationPeripheral : CodeGenerator.IServiceObjectBLE
	{
		/// <summary>
		/// Set the value for characteristic Manufacturer name
		/// </summary>
		/// <param name="Value">
		/// [-] Manufacturer name
		/// </param>
		void setManufacturerName(string Value);
		/// <summary>
		/// Set the value for characteristic Model number
		/// </summary>
		/// <param name="Value">
		/// [-] Model number
		/// </param>
		void setModelNumber(string Value);
		/// <summary>
		/// Set the value for characteristic Serial number
		/// </summary>
		/// <param name="Value">
		/// [-] Serial number
		/// </param>
		void setSerialNumber(string Value);
		/// <summary>
		/// Set the value for characteristic Hardware revision
		/// </summary>
		/// <param name="Value">
		/// [-] Hardware revision
		/// </param>
		void setHardwareRevision(string Value);
		/// <summary>
		/// Set the value for characteristic Firmware revision
		/// </summary>
		/// <param name="Value">
		/// [-] Firmware revision
		/// </param>
		void setFirmwareRevision(string Value);
		/// <summary>
		/// Set the value for characteristic Software revision
		/// </summary>
		/// <param name="Value">
		/// [-] Software revision
		/// </param>
		void setSoftwareRevision(string Value);
		/// <summary>
		/// Set the value for characteristic System ID char
		/// </summary>
		/// <param name="Data">
		/// [-] System ID char
		/// </param>
		void setSystemId(Byte[] Data);
	}
}
