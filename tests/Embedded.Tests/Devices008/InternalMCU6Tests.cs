using System.Linq;
using Embedded.Tests.Devices002;
using XDOP.Core;
using XDOP.quasano_com.device;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.Devices008
{
    [Collection(LoopbackCollection.Name)]
    public class InternalMCU6Tests
    {
        /// <summary>
        /// InternalMCU6_1 finds the MCU6-MSR device over loopback and drives it through its
        /// InternalControl service.
        /// </summary>
        [Fact]
        public void ConnectFindsTheMSRAndControlCallsReachIt()
        {
            TCPTransport client;
            using (MSRDevice device = Loopback.Start(transport => new MSRDevice(transport), out client))
            {
                InternalMCU6_1 msr = new InternalMCU6_1();
                msr.Connect(client, new ProtocolOptions());
                ISInternalControl control = (ISInternalControl)msr.Services.Single(s => s.ServiceType == InternalControl.CodeGeneratorServiceType);

                control.SetSpeed(1.5f, 0.25f);
                Assert.Equal(1.5f, device.Speed);
                Assert.Equal(0.25f, device.Acceleration);

                device.TotalUpTime = 1234;
                uint totalUpTime = 0;
                control.GetTotalUpTime(ref totalUpTime);
                Assert.Equal(1234u, totalUpTime);
                msr.Disconnect();
            }
        }
    }
}
