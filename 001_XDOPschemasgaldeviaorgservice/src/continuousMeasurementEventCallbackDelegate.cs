/*
 * Callback type with float readings, a status word and a device sensor status. Bool flags are
 * paired with the optional values.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void continuousMeasurementEventCallbackDelegate(uint Id, float SpO2, float PR, float SpO2Fast, float PRFast, float SpO2Slow, float PRSlow, bool HasFast, bool HasSlow, ushort MeasurementStatus, bool HasMeasurementStatus, uint DeviceSensorStatus, bool HasDeviceSensorStatus, float PulseAmplitudeIndex, bool HasPulseAmplitudeIndex);
}
