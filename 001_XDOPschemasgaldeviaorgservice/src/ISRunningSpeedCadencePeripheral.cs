/*
 * Declares the peripheral side: it enables the service, publishes features and location, and
 * pushes raw measurement bytes.
 */
using CodeGenerator;

namespace XDOP.schemas_galdevia_org.service
{
    public interface ISRunningSpeedCadencePeripheral : IServiceObjectBLE
    {
		XDOP.schemas_galdevia_org.service.connectEventCallbackDelegate connectEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.disconnectEventCallbackDelegate disconnectEventCallback { get; set; }
		XDOP.schemas_galdevia_org.service.controlPointWriteEventCallbackDelegateSpeedCadence controlPointWriteEventCallback { get; set; }
		void setEnabled(bool Enable);
		void sendMeasurement(byte[] Data);
		void setFeatures(ushort Features);
		void setSensorLocation(byte Location);
		/// <summary>
		/// Takes an Id and opcode of the types that controlPointWriteEventCallback delivers, plus a
		/// result code.
		/// </summary>
		void sendControlPointResponse(uint Id, byte Opcode, byte ResultCode);
    }
}
