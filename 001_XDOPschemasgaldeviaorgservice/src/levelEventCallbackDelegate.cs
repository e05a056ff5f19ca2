/*
 * Callback type reporting a uint Id and one Level byte.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void levelEventCallbackDelegate(uint Id, byte Level);
}
