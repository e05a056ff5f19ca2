/*
 * Callback type giving Id, a float Temperature and a Unit byte.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void intermediateTempEventCallbackDelegate(uint Id, float Temperature, byte Unit);
}
