/*
 * Callback type carrying a uint Id and raw context bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void measurementContextEventCallbackDelegate(uint Id, byte[] Data);
}
