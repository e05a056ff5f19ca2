/*
 * Scan result callback type with address, two names and data bytes.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void scanResultAdvResponseCallbackDelegate(string Address, string ShortName, string Name, byte[] Data);
}
