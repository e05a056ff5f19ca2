using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISCyclingSpeedCadenceCentral : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegate connectEventCallback { set; get; }
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		measurementEventCallbackDelegate measurementEventCallback { set; get; }
		sensorControlPointEventCallbackDelegate sensorControlPointEventCallback { set; get; }
		/// <summary>
		/// Enable or disable measurement notifications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableMeasurementNotify(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Enable or disable sensor control point indications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableSensorControlPointIndicate(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Feature">
		/// [-] Feature flags
		/// </param>
		void readFeature(UInt32 Id, ref UInt16 Feature);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Location">
		/// [-] Sensor location
		/// </param>
		void readSensorLocation(UInt32 Id, ref Byte Location);
		/// <summary>
		/// Set cumulative value
		/// Request server to update its cumulative wheel revolution value.
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="WheelRevolutions">
		/// [-] Wheel revolution among ride
		/// </param>
		void setCumulativeValue(UInt32 Id, UInt32 WheelRevolutions);
		/// <summary>
		/// Start sensor calibration
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void startSensorCalibration(UInt32 Id);
		/// <summary>
		/// Update sensor location
		/// This operation can only be completed if the connection is bonded
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Location">
		/// [-] Sensor location
		/// </param>
		void updateSensorLocation(UInt32 Id, Byte Location);
		/// <summary>
		/// Request supported sensor locations
		/// This operation can only be completed if the connection is bonded.
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void requestSupportedSensorLocations(UInt32 Id);
	}
}
