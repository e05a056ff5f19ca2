/*
 * Callback type with float readings, status fields paired with Has flags, and a ClockNotSet flag.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void spotCheckMeasurementEventCallbackDelegate(uint Id, float SpO2, float PR, ushort MeasurementStatus, bool HasMeasurementStatus, uint DeviceSensorStatus, bool HasDeviceSensorStatus, float PulseAmplitudeIndex, bool HasPulseAmplitudeIndex, bool ClockNotSet);
}
