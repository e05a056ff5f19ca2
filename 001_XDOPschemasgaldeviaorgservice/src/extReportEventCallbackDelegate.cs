/*
 * Callback type carrying Id, ext index byte and payload bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void extReportEventCallbackDelegate(uint Id, byte ExtIdx, byte[] Data);
}
