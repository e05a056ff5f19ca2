/*
 * Read-only view of one device's type string and UDN.
 */
namespace XDOP.Level1
{
    public interface IDeviceInformation
    {
        string DeviceType { get; }
        string UDN { get; }
    }
}
