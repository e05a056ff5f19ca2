using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISGlucoseCentral : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegate connectEventCallback { set; get; }
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		measurementEventCallbackDelegate measurementEventCallback { set; get; }
		measurementContextEventCallbackDelegate measurementContextEventCallback { set; get; }
		racpEventCallbackDelegate racpEventCallback { set; get; }
		featureEventCallbackDelegate featureEventCallback { set; get; }
		/// <summary>
		/// Enable or disable glucose measurement notification
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableMeasurementNotify(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Enable or disable glucose measurement context indication
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableMeasurementContextNotify(UInt32 Id, Boolean Enable);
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
		/// Read glucose feature
		/// Reads the glucose feature from client
		/// This method can only complete if the connection is bonded.
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Data">
		/// [-] Glucose feature
		/// </param>
		void readFeature(UInt32 Id, ref UInt16 Data);
		/// <summary>
		/// Send get all records operation
		/// Invokes the RACP "Report all stored records" procedure 
		/// This method will aways complete with success response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void racpReportAllRecords(UInt32 Id);
		/// <summary>
		/// Send get records above sequence number operation
		/// Invokes the RACP "Report stored records" procedure
		/// This method will aways complete with success response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="SeqNum">
		/// [-] Sequence number of the first record
		/// </param>
		void racpReportRecordsAbove(UInt32 Id, UInt16 SeqNum);
		/// <summary>
		/// Send get records below sequence number operation
		/// Invokes the RACP "Report stored records" procedure
		/// This method will aways complete with success response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="SeqNum">
		/// [-] Sequence number of the last record
		/// </param>
		void racpReportRecordsBelow(UInt32 Id, UInt16 SeqNum);
		/// <summary>
		/// Send get records in given range operation
		/// Invokes the RACP "Report stored records" procedure
		/// This method will aways complete with success response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="SeqNumMin">
		/// [-] Lower sequence number
		/// </param>
		/// <param name="SeqNumMax">
		/// [-] Higher sequence number
		/// </param>
		void racpReportRecordsInRange(UInt32 Id, UInt16 SeqNumMin, UInt16 SeqNumMax);
		/// <summary>
		/// Send report first record operation
		/// Invokes the RACP "Report stored records" procedure
		/// This method will aways complete with success response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void racpReportFirstRecord(UInt32 Id);
		/// <summary>
		/// Send report last record operation
		/// Invokes the RACP "Report stored records" procedure
		/// This method will aways complete with success response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void racpReportLastRecord(UInt32 Id);
		/// <summary>
		/// Send delete all records opertation
		/// Invokes the RACP "Delete stored records" procedure
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void racpDeleteAllRecords(UInt32 Id);
		/// <summary>
		/// Send delete records above sequence number operation
		/// Invokes the RACP "Delete stored records" procedure
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="SeqNum">
		/// [-] Sequence number of the first record
		/// </param>
		void racpDeleteRecordsAbove(UInt32 Id, UInt16 SeqNum);
		/// <summary>
		/// Send delete records below sequence number operation
		/// Invokes the RACP "Delete stored records" procedure
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="SeqNum">
		/// [-] Sequence number of the last record
		/// </param>
		void racpDeleteRecordsBelow(UInt32 Id, UInt16 SeqNum);
		/// <summary>
		/// Send delete records in given range operation
		/// Invokes the RACP "Delete stored records" procedure
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="SeqNumMin">
		/// [-] Lower sequence number
		/// </param>
		/// <param name="SeqNumMax">
		/// [-] Higher sequence number
		/// </param>
		void racpDeleteRecordsInRange(UInt32 Id, UInt16 SeqNumMin, UInt16 SeqNumMax);
		/// <summary>
		/// Send abort operation
		/// This will send an abort opcode to the server through RACP. The server is expected to cancel the last procedure requested from client.
		/// If no operation is pending the server will respond with error code 0x05 "No records found" or 0x06 "Abort unsuccessful".
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void racpAbortOperation(UInt32 Id);
		/// <summary>
		/// Send get all records operation to get the number of stored records as response
		/// Sends the RACP "Report number of stored records" procedure. This method will aways complete with success response.
		/// An feedback event is send containing the number of stored records.
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		void racpReportNumRecordsAll(UInt32 Id);
		/// <summary>
		/// Send get all records operation above sequence number to get the number of stored records as response
		/// Invokes the RACP "Report number of stored records" procedure
		/// This method will aways complete with success response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="SeqNum">
		/// [-] Sequence number of the first record
		/// </param>
		void racpReportNumRecordsAbove(UInt32 Id, UInt16 SeqNum);
		/// <summary>
		/// Send get all records operation below sequence number to get the number of stored records as response
		/// Invokes the RACP "Report number of stored records" procedure
		/// This method will aways complete with success response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="SeqNum">
		/// [-] Sequence number of the last record
		/// </param>
		void racpReportNumRecordsBelow(UInt32 Id, UInt16 SeqNum);
		/// <summary>
		/// Send get all records operation in range to get the number of stored records as response
		/// Invokes the RACP "Report number of stored records" procedure
		/// This method will aways complete with success response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="SeqNumMin">
		/// [-] Lower sequence number
		/// </param>
		/// <param name="SeqNumMax">
		/// [-] Higher sequence number
		/// </param>
		void racpReportNumRecordsInRange(UInt32 Id, UInt16 SeqNumMin, UInt16 SeqNumMax);
	}
}
