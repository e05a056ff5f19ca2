using System;
using System.Net;
using System.Net.Sockets;
using XDOP.Core;
using XDOP.Device;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.Devices002
{
    /// <summary>
    /// Runs a test device on the accepting end of a loopback TCP connection.
    /// </summary>
    internal static class Loopback
    {
        /// <summary>
        /// Starts the device that create makes on the server end; gives the opened client end.
        /// </summary>
        public static T Start<T>(Func<ITransport, T> create, out TCPTransport client) where T : DeviceCore
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                client = new TCPTransport(new TCPTransportParameter("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString()));
                Assert.True(client.Open());
                T device = create(TCPServerTransport.StartAcceptNewConnection(listener, 5000));
                Assert.True(device.Start(new ProtocolOptions()));
                return device;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}

namespace Embedded.Tests.Devices002
{
    /// <summary>
    /// The device tests share the core's singletons (description cache, server certificate), so
    /// they run alone, after the parallel tests.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class LoopbackCollection
    {
        public const string Name = "Loopback devices";
    }
}
