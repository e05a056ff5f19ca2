using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PLCcom;
using PLCcom.PLCComDataServer;
using Xunit;

namespace Embedded.Tests.PLCcomLibrary
{
    /// <summary>
    /// With the placeholder credentials the main program passes, every job is refused; the
    /// loopback listener stands where the hydraulic PLC would be.
    /// </summary>
    public class LicenceTests
    {
        private const OperationResult.eQuality Refused = OperationResult.eQuality.BAD_OPERATION_NOT_ALLOWED_WITH_THE_CURRENT_LICENSE;

        /// <summary>
        /// xUnit creates a new instance for every test, so these credentials are set before each
        /// test runs.
        /// </summary>
        public LicenceTests()
        {
            authentication.User = "<PLCCOM_LICENSE_USER>";
            authentication.Serial = "<PLCCOM_LICENSE_SERIAL>";
        }

        [Fact]
        public void HydraulicConnectReadAndWriteAreRefused()
        {
            // Port 0 lets the system pick a free loopback port. Nothing ever accepts on it, so
            // Pending shows whether a connection attempt came in.
            TcpListener plc = new TcpListener(IPAddress.Loopback, 0);
            plc.Start();
            try
            {
                using (PLCcomDevice device = new TCP_ISO_Device("127.0.0.1", 0, 1, ePLCType.S7_1200_compatibel, ((IPEndPoint)plc.LocalEndpoint).Port, 0))
                {
                    OperationResult connect = device.Connect();
                    ReadDataResult read = device.ReadData(new ReadDataRequest(eRegion.DataBlock, 6, 0, eDataType.RAWDATA, 88));
                    WriteDataRequest request = new WriteDataRequest(eRegion.DataBlock, 6, 2);
                    request.addInt(1);
                    WriteDataResult write = device.WriteData(request);

                    Assert.Equal(Refused, connect.Quality);
                    Assert.Equal("Operation not allowed with the current license.", connect.Message);
                    Assert.Equal(Refused, read.Quality);
                    // A refused read leaves no buffer at all, not an empty one.
                    Assert.Null(read.Buffer);
                    Assert.Equal(Refused, write.Quality);
                    Assert.False(device.IsConnected);
                    // Nothing is pending, so the refused Connect never reached the network.
                    Assert.False(plc.Pending());
                }
            }
            finally
            {
                // Stopped in finally so the port is freed even when an assertion fails.
                plc.Stop();
            }
        }

        [Fact]
        public async Task DataServerRefusesItsResults()
        {
            TcpListener plc = new TcpListener(IPAddress.Loopback, 0);
            plc.Start();
            try
            {
                using (PLCComDataServer_TCP server = new PLCComDataServer_TCP("hydraulic", "127.0.0.1", 0, 1, ePLCType.S7_1200_compatibel, ((IPEndPoint)plc.LocalEndpoint).Port, 0, 20))
                {
                    TaskCompletionSource<ReadDataResult> changed = new TaskCompletionSource<ReadDataResult>();
                    // The event can fire again on later cycles. TrySetResult keeps the first
                    // result, where SetResult would throw on the second call.
                    server.OnReadDataResultChange += (sender, result) => changed.TrySetResult(result);
                    ReadDataRequest request = new ReadDataRequest(eRegion.DataBlock, 6, 0, eDataType.RAWDATA, 88);
                    server.AddReadDataRequest(request);
                    server.StartServer();

                    // The wait is bounded at five seconds, so a server that never reports fails
                    // the test instead of hanging it.
                    ReadDataResult first = await changed.Task.WaitAsync(TimeSpan.FromSeconds(5));
                    Assert.Equal(Refused, first.Quality);
                    Assert.Empty(first.GetValues());
                }
            }
            finally
            {
                plc.Stop();
            }
        }
    }
}
