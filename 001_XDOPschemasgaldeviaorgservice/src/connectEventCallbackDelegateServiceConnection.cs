/*
 * Connect callback type with an error byte and address, no Id.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void connectEventCallbackDelegateServiceConnection(byte Err, string Address);
}
