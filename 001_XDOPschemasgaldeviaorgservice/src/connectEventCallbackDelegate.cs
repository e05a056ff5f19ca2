/*
 * Callback type reporting an error byte, address string and uint Id.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void connectEventCallbackDelegate(byte Err, string Address, uint Id);
}
