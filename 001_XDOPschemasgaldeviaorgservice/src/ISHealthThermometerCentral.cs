using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISHealthThermometerCentral : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegate connectEventCallback { set; get; }
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		temperatureMeasurementEventCallbackDelegate temperatureMeasurementEventCallback { set; get; }
		intermediateTempEventCallbackDelegate intermediateTempEventCallback { set; get; }
		/// <summary>
		/// Enable or disable Temperature Measurement indications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableTemperatureMeasurementIndicate(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Enable or disable Intermediate Temperature notifications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableIntermediateTempNotify(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Read attribute value
		/// This operation can only be completed if the connection is bonded
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Temperature type
		/// </param>
		void readTemperatureType(UInt32 Id, ref Byte Data);
		/// <summary>
		/// Read attribute value
		/// This operation can only be completed if the connection is bonded
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Measurement Interval
		/// </param>
		void readMeasurementInterval(UInt32 Id, ref UInt16 Data);
	}
}
