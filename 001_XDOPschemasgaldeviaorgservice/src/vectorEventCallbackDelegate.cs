/*
 * Callback type passing a uint Id and raw vector bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void vectorEventCallbackDelegate(uint Id, byte[] Data);
}
