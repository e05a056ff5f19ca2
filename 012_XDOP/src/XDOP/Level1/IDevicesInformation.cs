/*
 * Device information collection that can be enumerated and counted, with a bool indexer keyed by
 * device type.
 */
using System.Collections;
using System.Collections.Generic;

namespace XDOP.Level1
{
    public interface IDevicesInformation
    {
        IEnumerator<IDeviceInformation> GetEnumerator();
        int Count { get; }
        bool this[string devicetype] { get; }
    }
}
