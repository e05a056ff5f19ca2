/*
 * Callback type delivering a uint Id and raw byte data.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void controlPointEventCallbackDelegate(uint Id, byte[] Data);
}
