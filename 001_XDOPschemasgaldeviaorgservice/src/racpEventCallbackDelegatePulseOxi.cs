/*
 * Callback type with two opcodes, a response code and NumRecords.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void racpEventCallbackDelegatePulseOxi(uint Id, byte ResponseOpcode, byte RequestOpcode, byte ResponseCode, ushort NumRecords);
}
