/*
 * Callback type carrying a uint Id and a raw byte payload.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void bloodPressureFeatureEventCallbackDelegate(uint Id, byte[] Data);
}
