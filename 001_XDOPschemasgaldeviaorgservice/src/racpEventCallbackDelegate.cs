/*
 * Callback type delivering a uint Id and raw response bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void racpEventCallbackDelegate(uint Id, byte[] Data);
}
