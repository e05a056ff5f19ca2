using System;
using System.Collections.Generic;
using TORVIMEX.Core;
using TORVIMEX.Transport;

namespace TORVIMEX.Level2
{
    /// <summary>
    /// Level-2 search returning devices that match a type URI.
    /// </summary>
    public interface IDeviceFinder
    {
        IDevices FindByType(Uri typeUri, IEnumerable<ITransport> xdopcoms, ProtocolOptions protocolParameter);
    }
}
