/*
 * Declares the central-side calls for a remote HID service over BLE. Every method returns void, so
 * reads hand their results back through ref parameters. Events come in through four settable
 * callback properties: connect, disconnect, input report and ext report. Reports are picked by a
 * byte ReportIdx and ext entries by an ExtIdx. Each call also takes a uint Id, the same type the
 * connect and disconnect callbacks carry.
 */
using CodeGenerator;

namespace XDOP.schemas_galdevia_org.service
{
    public interface ISHidCentral : IServiceObjectBLE
    {
		XDOP.schemas_galdevia_org.service.connectEventCallbackDelegate connectEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.disconnectEventCallbackDelegate disconnectEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.inputReportEventCallbackDelegate inputReportEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.extReportEventCallbackDelegate extReportEventCallback { get; set; }
		/// <summary>
		/// Matches the inputReportEventCallback signature, which reports the same ReportIdx along
		/// with the payload bytes.
		/// </summary>
		void enableInputReportNotify(uint Id, byte ReportIdx, bool Enable);
		void readReportMap(uint Id, ref byte[] Data);
		void readHidInformation(uint Id, ref ushort BcdHid, ref byte CountryCode, ref byte Flags);
		void writeControlPointSuspend(uint Id);
		void writeControlPointExitSuspend(uint Id);
		void writeOutputReport(uint Id, byte ReportIdx, byte[] Data);
		void readProtocolMode(uint Id, ref byte Mode);
		void writeProtocolMode(uint Id, byte Mode);
		void readInputReport(uint Id, byte ReportIdx, ref byte[] Data);
		void writeInputReport(uint Id, byte ReportIdx, byte[] Data);
		void readOutputReport(uint Id, byte ReportIdx, ref byte[] Data);
		void readFeatureReport(uint Id, byte ReportIdx, ref byte[] Data);
		void writeFeatureReport(uint Id, byte ReportIdx, byte[] Data);
		/// <summary>
		/// Fills five ref outputs for one ExtIdx: UUID, report id, report type and the Resolved
		/// flag.
		/// </summary>
		void getExtReportInfo(uint Id, byte ExtIdx, ref ushort ExtUuid, ref byte ReportId, ref byte ReportType, ref bool Resolved);
		void enableExtInputReportNotify(uint Id, byte ExtIdx, bool Enable);
		void readExtReport(uint Id, byte ExtIdx, ref byte[] Data);
    }
}
