/*
 * Callback type delivering a uint Id and raw feature bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void featureEventCallbackDelegate(uint Id, byte[] Data);
}
