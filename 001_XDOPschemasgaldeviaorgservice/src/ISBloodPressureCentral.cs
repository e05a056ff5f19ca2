using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISBloodPressureCentral : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegate connectEventCallback { set; get; }
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		bloodPressureMeasurementEventCallbackDelegate bloodPressureMeasurementEventCallback { set; get; }
		intermediateCuffPressureEventCallbackDelegate intermediateCuffPressureEventCallback { set; get; }
		bloodPressureFeatureEventCallbackDelegate bloodPressureFeatureEventCallback { set; get; }
		/// <summary>
		/// Enable or disable blood pressure measurement indications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableBloodPressureMeasurementIndicate(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Enable or disable intermediate cuff pressure notify
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableIntermediateCuffPressureNotify(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Blood pressure feature
		/// </param>
		void readBloodPressureFeature(UInt32 Id, ref UInt16 Data);
		/// <summary>
		/// Enable or disable blood pressure feature indications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableBloodPressureFeatureIndicate(UInt32 Id, Boolean Enable);
	}
}
