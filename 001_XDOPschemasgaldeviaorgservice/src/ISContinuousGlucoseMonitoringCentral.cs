using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISContinuousGlucoseMonitoringCentral : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegate connectEventCallback { set; get; }
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		measurementEventCallbackDelegate measurementEventCallback { set; get; }
		racpEventCallbackDelegate racpEventCallback { set; get; }
		specificOpsControlPointEventCallbackDelegate specificOpsControlPointEventCallback { set; get; }
		featureEventCallbackDelegate featureEventCallback { set; get; }
		/// <summary>
		/// Enable or disable CGM measurement notifications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableMeasurementNotify(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Enable or disable RACP indication
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableRacpIndicate(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Enable or disable Specific operations CP indication
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableSpecificOpsControlPointIndicate(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Read attribute value
		/// This operation can only be completed if the connection is bonded
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] CGM Feature
		/// </param>
		void readFeature(UInt32 Id, ref Byte[] Data);
		/// <summary>
		/// Read attribute value
		/// This operation can only be completed if the connection is bonded
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] CGM Status
		/// </param>
		void readStatus(UInt32 Id, ref Byte[] Data);
		/// <summary>
		/// Read attribute value
		/// This operation can only be completed if the connection is bonded
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] CGM Session Start time (fields year, time offset, type/sample location and crc from GATT service spec.)
		/// </param>
		void readSessionStartTime(UInt32 Id, ref Byte[] Data);
		/// <summary>
		/// Read attribute value
		/// This operation can only be completed if the connection is bonded
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] CGM Session running time
		/// </param>
		void readSessionRunTime(UInt32 Id, ref UInt16 Data);
		/// <summary>
		/// Write Record Access Control Point attribute value
		/// The Record Access Control Point attribute is a control point attribute to which only one write at a time is permitted per bonding. When a write is requested, the Record Access Control Point Procedure shall be executed.
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Record Access Control Point opcode and operator and opcode specific fields, see GATT service specification.
		/// </param>
		void writeRacp(UInt32 Id, Byte[] Data);
		/// <summary>
		/// Write Specific Ops Control Point attribute value
		/// The Specific Ops Control Point attribute is a control point attribute to which only one write at a time is permitted per bonding. When a write is requested, the Specific Ops Control Point Procedure shall be executed.
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Specific Opcode and operand and operator and operator-specific fields, see GATT service specification.
		/// </param>
		void writeSpecificOpsControlPoint(UInt32 Id, Byte[] Data);
		/// <summary>
		/// Enable or disable feature indication
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableFeatureIndicate(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Write the session start time to a service.
		/// This operation can only be completed if the connection is bonded
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] CGM Session start time
		/// </param>
		void writeSessionStartTime(UInt32 Id, Byte[] Data);
	}
}
