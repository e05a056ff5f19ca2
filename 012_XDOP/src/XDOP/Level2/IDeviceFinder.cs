/*
 * Finds devices of a type given as a Uri, over the given transports with protocol options.
 */
using System;
using System.Collections.Generic;
using XDOP.Core;
using XDOP.Transport;

namespace XDOP.Level2
{
    public interface IDeviceFinder
    {
        IDevices FindByType(Uri typeUri, IEnumerable<ITransport> xdopcoms, ProtocolOptions protocolParameter);
    }
}
