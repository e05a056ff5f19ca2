using System.Collections.Generic;
using TORVIMEX.Core;
using TORVIMEX.Transport;

namespace TORVIMEX.Level1
{
    /// <summary>
    /// Level-1 search over one or more transports.
    /// </summary>
    public interface IFind
    {
        IDevicesInformation FindAllDevices(IEnumerable<ITransport> xdopcoms, ProtocolOptions protocolParameter);
        int[] FindByType(IEnumerable<ITransport> xdopcoms, string torvimexType, ProtocolOptions protocolParameter);
    }
}
