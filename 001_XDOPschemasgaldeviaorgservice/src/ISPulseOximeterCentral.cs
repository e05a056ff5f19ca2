/*
 * Declares the central-side calls for a pulse oximeter service over BLE. Measurements, features
 * and racp replies come in through settable callback properties. The racp calls come as report,
 * delete and count groups, each with all, above, below and in-range forms that take ushort
 * sequence numbers. These calls return nothing. The racpEventCallback signature carries the
 * response and request opcodes, a response code and NumRecords.
 */
using CodeGenerator;

namespace XDOP.schemas_galdevia_org.service
{
    public interface ISPulseOximeterCentral : IServiceObjectBLE
    {
		XDOP.schemas_galdevia_org.service.connectEventCallbackDelegate connectEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.disconnectEventCallbackDelegate disconnectEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.continuousMeasurementEventCallbackDelegate continuousMeasurementEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.spotCheckMeasurementEventCallbackDelegate spotCheckMeasurementEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.racpEventCallbackDelegatePulseOxi racpEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.featuresChangedEventCallbackDelegate featuresChangedEventCallback { get; set; }
		void enableContinuousMeasurementNotify(uint Id, bool Enable);
		void enableSpotCheckMeasurementIndicate(uint Id, bool Enable);
		void enableRacpIndicate(uint Id, bool Enable);
		void enableFeaturesIndicate(uint Id, bool Enable);
		/// <summary>
		/// Fills the same three values, with the same types, that featuresChangedEventCallback
		/// delivers.
		/// </summary>
		void readFeatures(uint Id, ref ushort SupportedFeatures, ref ushort MeasurementStatusSupport, ref uint DeviceAndSensorStatusSupport);
		void racpReportAllRecords(uint Id);
		void racpReportRecordsAbove(uint Id, ushort SeqNum);
		void racpReportRecordsBelow(uint Id, ushort SeqNum);
		/// <summary>
		/// SeqNumMin and SeqNumMax give the two ends of the range as ushort sequence numbers.
		/// </summary>
		void racpReportRecordsInRange(uint Id, ushort SeqNumMin, ushort SeqNumMax);
		void racpReportFirstRecord(uint Id);
		void racpReportLastRecord(uint Id);
		void racpDeleteAllRecords(uint Id);
		void racpDeleteRecordsAbove(uint Id, ushort SeqNum);
		void racpDeleteRecordsBelow(uint Id, ushort SeqNum);
		void racpDeleteRecordsInRange(uint Id, ushort SeqNumMin, ushort SeqNumMax);
		void racpAbortOperation(uint Id);
		void racpReportNumRecordsAll(uint Id);
		void racpReportNumRecordsAbove(uint Id, ushort SeqNum);
		void racpReportNumRecordsBelow(uint Id, ushort SeqNum);
		void racpReportNumRecordsInRange(uint Id, ushort SeqNumMin, ushort SeqNumMax);
    }
}
