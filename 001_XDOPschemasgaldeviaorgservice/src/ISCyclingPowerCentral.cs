using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISCyclingPowerCentral : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegate connectEventCallback { set; get; }
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		measurementEventCallbackDelegate measurementEventCallback { set; get; }
		vectorEventCallbackDelegate vectorEventCallback { set; get; }
		controlPointEventCallbackDelegate controlPointEventCallback { set; get; }
		featureEventCallbackDelegate featureEventCallback { set; get; }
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
		/// Enable or disable measurement presence in advertisement
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableMeasurementBroadcast(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Enable or disable vector notifications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableVectorNotify(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Enable or disable feature indications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableFeatureIndicate(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Enable or disable control point indications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableControlPointIndicate(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Read attribute value
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Feature">
		/// [-] Feature flags
		/// </param>
		void readFeature(UInt32 Id, ref UInt32 Feature);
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
		/// <summary>
		/// Set crank length
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="CrankLengthHalfMm">
		/// [-] Crank length in 2 mm resolution
		/// </param>
		void setCrankLength(UInt32 Id, UInt16 CrankLengthHalfMm);
		/// <summary>
		/// Request crank length
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void requestCrankLength(UInt32 Id);
		/// <summary>
		/// Set chain length
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="ChainLengthHalfMm">
		/// [-] Chain length in 2 mm resolution
		/// </param>
		void setChainLength(UInt32 Id, UInt16 ChainLengthHalfMm);
		/// <summary>
		/// Request chain length
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void requestChainLength(UInt32 Id);
		/// <summary>
		/// Set chain weight
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="ChainWeightQuarterGram">
		/// [-] Chain weight in quarter gram resolution
		/// </param>
		void setChainWeight(UInt32 Id, UInt16 ChainWeightQuarterGram);
		/// <summary>
		/// Request chain weight
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void requestChainWeight(UInt32 Id);
		/// <summary>
		/// Set span length
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="SpanLengthHalfMm">
		/// [-] Span length in 2 mm resolution
		/// </param>
		void setSpanLength(UInt32 Id, UInt16 SpanLengthHalfMm);
		/// <summary>
		/// Request span length
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void requestSpanLength(UInt32 Id);
		/// <summary>
		/// Start offset compensation
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void startOffsetCompensation(UInt32 Id);
		/// <summary>
		/// Mask measurement content
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Mask">
		/// [-] Content mask
		/// </param>
		void maskMeasurementContent(UInt32 Id, UInt16 Mask);
		/// <summary>
		/// Request sampling rate
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void requestSamplingRate(UInt32 Id);
		/// <summary>
		/// Request factory calibration date
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void requestFactoryCalibrationDate(UInt32 Id);
		/// <summary>
		/// Start enhanced offset compensation
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void startEnhancedOffsetCompensation(UInt32 Id);
	}
}
