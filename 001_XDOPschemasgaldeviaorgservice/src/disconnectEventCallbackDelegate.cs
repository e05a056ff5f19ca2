/*
 * Callback type reporting a uint Id and uint Reason.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void disconnectEventCallbackDelegate(uint Id, uint Reason);
}
