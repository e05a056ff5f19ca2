/*
 * Searches the given transports with protocol options, returning information on all devices found,
 * or an int array for one type.
 */
using System.Collections.Generic;
using XDOP.Core;
using XDOP.Transport;

namespace XDOP.Level1
{
    public interface IFind
    {
        IDevicesInformation FindAllDevices(IEnumerable<ITransport> xdopcoms, ProtocolOptions protocolParameter);
        int[] FindByType(IEnumerable<ITransport> xdopcoms, string xdopType, ProtocolOptions protocolParameter);
    }
}
