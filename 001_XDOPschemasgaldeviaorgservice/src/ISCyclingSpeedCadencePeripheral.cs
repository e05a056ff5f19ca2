using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISCyclingSpeedCadencePeripheral : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegate connectEventCallback { set; get; }
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		controlPointWriteEventCallbackDelegateSpeedCadence controlPointWriteEventCallback { set; get; }
		/// <summary>
		/// Enable or disable the service
		/// </summary>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void setEnabled(Boolean Enable);
		/// <summary>
		/// Send speed and candence measurement
		/// </summary>
		/// <param name="Data">
		/// [-] Speed and candence measurement
		/// </param>
		void sendMeasurement(Byte[] Data);
		/// <summary>
		/// Set feature flags
		/// </summary>
		/// <param name="Features">
		/// [-] Feature flags
		/// </param>
		void setFeatures(UInt16 Features);
		/// <summary>
		/// Set sensor location (body location or shoe)
		/// </summary>
		/// <param name="Location">
		/// [-] Sensor location
		/// </param>
		void setSensorLocation(Byte Location);
		/// <summary>
		/// Send control point response indication
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Opcode">
		/// [-] OpCode of Control Point response
		/// </param>
		/// <param name="ResultCode">
		/// [-] Code of Control Point response
		/// </param>
		void sendControlPointResponse(UInt32 Id, Byte Opcode, Byte ResultCode);
	}
}
