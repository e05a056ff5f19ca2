/*
 * Scan result callback type carrying address, short name and name.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void scanResultResponseCallbackDelegate(string Address, string ShortName, string Name);
}
