/*
 * Callback type passing a uint Id with raw response bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void sensorControlPointEventCallbackDelegate(uint Id, byte[] Data);
}
