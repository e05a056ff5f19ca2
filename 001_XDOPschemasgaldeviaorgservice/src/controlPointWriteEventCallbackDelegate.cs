/*
 * Callback type giving a uint Id and one written byte.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void controlPointWriteEventCallbackDelegate(uint Id, byte Value);
}
