/*
 * Callback type passing a uint Id and raw measurement bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void measurementEventCallbackDelegate(uint Id, byte[] Data);
}
