/*
 * Declares the central-side calls for a running speed and cadence service over BLE. Raw
 * measurement and control point bytes arrive through callbacks taking a uint Id.
 */
using CodeGenerator;

namespace XDOP.schemas_galdevia_org.service
{
    public interface ISRunningSpeedCadenceCentral : IServiceObjectBLE
    {
		XDOP.schemas_galdevia_org.service.connectEventCallbackDelegate connectEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.disconnectEventCallbackDelegate disconnectEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.measurementEventCallbackDelegate measurementEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.sensorControlPointEventCallbackDelegate sensorControlPointEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.featuresChangedEventCallbackDelegateRunning featureChangedEventCallback { get; set; }
		void enableMeasurementNotify(uint Id, bool Enable);
		/// <summary>
		/// Reads the same ushort that featureChangedEventCallback reports as SupportedFeatures.
		/// </summary>
		void readFeature(uint Id, ref ushort Data);
		void readSensorLocation(uint Id, ref byte Data);
		/// <summary>
		/// Sends raw bytes. The sensorControlPointEventCallback signature carries raw bytes back.
		/// </summary>
		void writeSensorControlPoint(uint Id, byte[] Data);
		void enableSensorControlPointIndicate(uint Id, bool Enable);
		void enableFeatureIndicate(uint Id, bool Enable);
    }
}
