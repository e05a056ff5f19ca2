/*
 * Callback type carrying a uint Id and a ushort SupportedFeatures.
 */
namespace XDOP.schemas_galdevia_org.service
{
	public delegate void featuresChangedEventCallbackDelegateRunning(uint Id, ushort SupportedFeatures);
}
