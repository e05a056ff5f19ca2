/*
 * Enumerable device collection with a count and lookup by UDN string.
 */
using System.Collections.Generic;

namespace XDOP.Level2
{
    public interface IDevices : IEnumerable<IDevice>
    {
        IDevice this[string deviceUDN] { get; }
        int Count { get; }
    }
}
