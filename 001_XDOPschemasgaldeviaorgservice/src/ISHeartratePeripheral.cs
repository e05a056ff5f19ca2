namespace XDOP.schemas_galdevia_org.service
{
    using System;
    
    
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISHeartratePeripheral : CodeGenerator.IServiceObjectBLE
	{
		
		connectEventCallbackDelegate connectEventCallback { set; get; }
		
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		
		controlPointWriteEventCallbackDelegate controlPointWriteEventCallback { set; get; }
		
		/// <summary>
		/// Enable or disable the service
		/// </summary>
		/// <param name="Enable">
		/// [-] Enabled
		/// </param>
		void setEnabled(Boolean Enable);
		
		/// <summary>
		/// Send heart rate measurement
		/// </summary>
		/// <param name="HrValue">
		/// [-] Heart rate value
		/// </param>
		/// <param name="SensorContact">
		/// [-] Sensor contact flag
		/// </param>
		/// <param name="EnergyExpendedValid">
		/// [-] Energy expended field valid flag
		/// </param>
		/// <param name="EnergyExpended">
		/// [-] Energy expended value
		/// </param>
		/// <param name="RrCount">
		/// [-] RR-Interval fields count
		/// </param>
		/// <param name="RrIntervals">
		/// [-] RR-Interval fields
		/// </param>
		void sendMeasurement(UInt16 HrValue, Byte SensorContact, Boolean EnergyExpendedValid, UInt16 EnergyExpended, Byte RrCount, Byte[] RrIntervals);
		
		/// <summary>
		/// Set body sensor location (body location)
		/// </summary>
		/// <param name="Location">
		/// [-] Sensor body location
		/// </param>
		void setBodySensorLocation(Byte Location);
	}
}
