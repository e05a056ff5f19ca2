/*
 * Callback type delivering a uint Id and raw byte data.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void specificOpsControlPointEventCallbackDelegate(uint Id, byte[] Data);
}
