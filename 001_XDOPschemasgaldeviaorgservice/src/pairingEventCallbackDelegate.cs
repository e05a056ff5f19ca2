/*
 * Callback type giving address, an event type byte and passkey.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void pairingEventCallbackDelegate(string Address, byte EventType, uint Passkey);
}
