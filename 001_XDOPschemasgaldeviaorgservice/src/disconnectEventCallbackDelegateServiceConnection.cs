/*
 * Disconnect callback type keyed by address string rather than Id.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void disconnectEventCallbackDelegateServiceConnection(string Address, uint Reason);
}
