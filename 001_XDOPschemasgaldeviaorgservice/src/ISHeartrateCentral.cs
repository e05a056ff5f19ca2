namespace XDOP.schemas_galdevia_org.service
{
    using System;
    
    
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISHeartrateCentral : CodeGenerator.IServiceObjectBLE
	{
		
		connectEventCallbackDelegate ConnectEventCallback { set; get; }
		
		disconnectEventCallbackDelegate DisconnectEventCallback { set; get; }
		
		measurementEventCallbackDelegateHeartRate MeasurementEventCallback { set; get; }
		
		/// <summary>
		/// Enable or disable heart rate measurement notification
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Enable notifications
		/// </param>
		void enableMeasurementNotify(UInt32 Id, Boolean Enable);
		
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Location">
		/// [-] Body sensor location
		/// </param>
		void readBodySensorLocation(UInt32 Id, ref Byte Location);
		
		/// <summary>
		/// Reset the "energy expended" field.
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void resetEnergyExpended(UInt32 Id);
	}
}
