/*
 * Wraps a caller-supplied collection of device information and offers enumeration, a count and a
 * lookup by device type. The collection is stored as given, so later changes to it show through.
 */
using System.Collections.Generic;

namespace XDOP.Level1
{
    public class DevicesInformation : IDevicesInformation
    {
        private ICollection<IDeviceInformation> MyDevices;
        public IEnumerator<IDeviceInformation> GetEnumerator()
        {
            return MyDevices.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return MyDevices.Count;
            }
        }

        public DevicesInformation(ICollection<IDeviceInformation> devices)
        {
            MyDevices = devices;
        }

        /// <summary>
        /// True if at least one device has exactly this device type, compared with ordinal,
        /// case-sensitive string equality. An empty collection gives false.
        /// </summary>
        public bool this[string devicetype]
        {
            get
            {
                foreach (IDeviceInformation dev in MyDevices)
                {
                    if(dev.DeviceType == devicetype)
                        return true;
                }
                return false;
            }
        }
    }
}
