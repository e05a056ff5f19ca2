/*
 * Callback type passing a uint Id with raw measurement bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void bloodPressureMeasurementEventCallbackDelegate(uint Id, byte[] Data);
}
