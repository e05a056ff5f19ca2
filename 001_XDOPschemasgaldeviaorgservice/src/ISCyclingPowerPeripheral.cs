using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISCyclingPowerPeripheral : CodeGenerator.IServiceObjectBLE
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
		/// Send cycling power measurement
		/// </summary>
		/// <param name="Data">
		/// [-] Cycling power measurement
		/// </param>
		void sendMeasurement(Byte[] Data);
		/// <summary>
		/// Set feature flags
		/// </summary>
		/// <param name="Features">
		/// [-] Feature flags
		/// </param>
		void setFeatures(UInt32 Features);
		/// <summary>
		/// Send feature indication
		/// </summary>
		/// <param name="Features">
		/// [-] Feature flags
		/// </param>
		void sendFeatureIndication(UInt32 Features);
		/// <summary>
		/// Set sensor location
		/// </summary>
		/// <param name="Location">
		/// [-] Sensor location
		/// </param>
		void setSensorLocation(Byte Location);
		/// <summary>
		/// Send control point indication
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
		/// <param name="ResponseData">
		/// [-] Optional response data
		/// </param>
		void sendControlPointResponse(UInt32 Id, Byte Opcode, Byte ResultCode, Byte[] ResponseData);
	}
}
