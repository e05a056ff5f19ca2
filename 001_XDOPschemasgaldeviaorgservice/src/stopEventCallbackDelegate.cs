/*
 * Callback type carrying only a single Reason byte.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void stopEventCallbackDelegate(byte Reason);
}
