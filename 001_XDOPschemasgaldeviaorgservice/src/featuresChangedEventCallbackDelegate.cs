/*
 * Callback type with Id, two ushort fields and one uint field.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void featuresChangedEventCallbackDelegate(uint Id, ushort SupportedFeatures, ushort MeasurementStatusSupport, uint DeviceAndSensorStatusSupport);
}
