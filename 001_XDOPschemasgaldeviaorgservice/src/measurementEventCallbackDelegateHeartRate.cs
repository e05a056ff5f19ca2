/*
 * Callback type with parsed fields. RRCount accompanies the RRIntervals byte array.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void measurementEventCallbackDelegateHeartRate(uint Id, ushort HeartRate, byte SensorContact, bool EnergyExpendedValid, ushort EnergyExpended, byte RRCount, byte[] RRIntervals);
}
