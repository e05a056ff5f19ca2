/*
 * Callback type delivering a uint Id with raw pressure bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void intermediateCuffPressureEventCallbackDelegate(uint Id, byte[] Data);
}
