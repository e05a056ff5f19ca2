using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Embedded.Tests.Xdop;
using XDOP.Core;
using XDOP.Level1;
using XDOP.Transport;
using XDOP.schemas_galdevia_org.device;
using XDOP.schemas_galdevia_org.service;
using Xunit;

namespace Embedded.Tests.Devices
{
    /// <summary>
    /// The BLE gateway HPC_NRFBLE_1 found over XDOP: its Connection service sends a connect request
    /// and hands the gateway's ConnectEvent callback to the registered delegate.
    /// </summary>
    public class HPC_NRFBLE_1Tests
    {
        private const string Type = "urn:schemas-galdevia-org:service:Connection:1";
        private const string Id = "urn:schemas-galdevia-org:serviceId:Connection";

        /// <summary>
        /// Serves the gateway's device type with one Connection service. Its connect action is
        /// index 0 and takes a string Address. Its ConnectEvent callback is index 0 and carries Err
        /// (ui1), then Address. SendCallback below relies on these indices and this argument order.
        /// </summary>
        private static DescribedDevice StartGateway(out TCPTransport client)
        {
            return DescribedDevice.Start(HPC_NRFBLE_1.ClassDeviceType,
                " 0:X_ServiceIndex=0\r\n 1:serviceType=" + Type + "\r\n 2:serviceId=" + Id + "\r\n",
                new[] { "0:X_ServiceIndex=0\r\n1:serviceType=" + Type + "\r\n2:serviceId=" + Id + "\r\n4:majorVersion=1\r\n5:minorVersion=1\r\n" +
                    "6:actionList=\r\n 0:X_ActionIndex=0\r\n 1:name=connect\r\n 2:argumentList=\r\n" +
                    "  0:X_ArgumentIndex=0\r\n  1:name=Address\r\n  2:direction=in\r\n  5:dataType=string\r\n" +
                    "7:variableList=\r\n8:callbackList=\r\n 0:X_CallbackIndex=0\r\n 1:name=ConnectEvent\r\n 2:argumentList=\r\n" +
                    "  0:X_ArgumentIndex=0\r\n  1:name=Err\r\n  2:direction=in\r\n  5:dataType=ui1\r\n" +
                    "  0:X_ArgumentIndex=1\r\n  1:name=Address\r\n  2:direction=in\r\n  5:dataType=string\r\n" },
                out client);
        }

        [Fact]
        public void ConnectionServiceCallsTheGatewayAndReceivesItsConnectEvent()
        {
            TCPTransport transport;
            using (DescribedDevice gateway = StartGateway(out transport))
            {
                HPC_NRFBLE_1 device = new HPC_NRFBLE_1();
                device.Connect(transport, new ProtocolOptions());
                try
                {
                    device.LoadDevice();
                    ISConnection connection = (ISConnection)device.Services.Single(s => s.IsServiceOfType(Connection.CodeGeneratorServiceType));
                    // The test expects the indexer to return the same Connection service even for
                    // a service id that differs from the one served.
                    Assert.Same(connection, device["urn:other:serviceId:Connection"]);

                    string requested = null;
                    gateway.OnAction = (service, action, inArgs, outArgs) => requested = inArgs[0].Value.GetValueAsString;
                    connection.connect("C0:FF:EE:00:00:01");
                    Assert.Equal("C0:FF:EE:00:00:01", requested);

                    string address = null;
                    // Err starts at 99, so the later check for 0 can only pass if the callback
                    // wrote it.
                    byte err = 99;
                    ManualResetEventSlim arrived = new ManualResetEventSlim();
                    connection.connectEventCallback = (e, a) => { err = e; address = a; arrived.Set(); };
                    // This is service 0, callback 0, with arguments in description order: Err as
                    // "0", then Address.
                    gateway.SendCallback(0, 0, "0", "C0:FF:EE:00:00:01");
                    // The callback arrives on the transport's thread, so the test waits for it,
                    // bounded to 5 s.
                    Assert.True(arrived.Wait(5000));
                    Assert.Equal(0, err);
                    Assert.Equal("C0:FF:EE:00:00:01", address);
                }
                finally
                {
                    // Disconnecting in finally lets the client go before the using block disposes
                    // the gateway, even when an assert fails.
                    device.Disconnect();
                }
            }
        }
    }
}
