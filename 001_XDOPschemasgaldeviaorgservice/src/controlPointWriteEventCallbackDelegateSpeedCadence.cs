/*
 * Callback type passing Id, an opcode byte and a parameter byte array.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void controlPointWriteEventCallbackDelegateSpeedCadence(uint Id, byte Opcode, byte[] Param);
}
