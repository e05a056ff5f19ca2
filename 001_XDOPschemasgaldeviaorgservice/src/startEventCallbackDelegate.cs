/*
 * Callback type with error byte, name, two UUID arrays and Complete.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void startEventCallbackDelegate(byte Err, string CompleteName, byte[] UUIDs, byte[] MissingUUIDs, bool Complete);
}
