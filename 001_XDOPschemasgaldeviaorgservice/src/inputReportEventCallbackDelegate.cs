/*
 * Callback type passing Id, report index and report payload bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void inputReportEventCallbackDelegate(uint Id, byte ReportIdx, byte[] Data);
}
