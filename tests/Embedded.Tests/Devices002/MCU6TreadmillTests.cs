using System;
using System.Linq;
using System.Threading;
using CodeGenerator;
using XDOP.Core;
using XDOP.schemas_galdevia_org.device;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.Devices002
{
    /// <summary>
    /// MCU6Treadmill_1 connected over loopback to a treadmill that serves the MCU6 V4
    /// descriptions, as the main program does.
    /// </summary>
    [Collection(LoopbackCollection.Name)]
    public class MCU6TreadmillTests : IDisposable
    {
        private readonly MCU6Treadmill_1 treadmill = new MCU6Treadmill_1();
        private readonly TreadmillDevice device;

        public MCU6TreadmillTests()
        {
            TCPTransport client;
            device = Loopback.Start(transport => new TreadmillDevice(transport), out client);
            treadmill.Connect(client, new ProtocolOptions());
        }

        public void Dispose()
        {
            treadmill.Disconnect();
            device.Dispose();
        }

        private T Service<T>(string serviceType)
        {
            return (T)treadmill.Services.Single(s => s.ServiceType == serviceType);
        }

        [Fact]
        public void ConnectWrapsTheFourServicesAndBasicControlDrivesTheBelt()
        {
            Assert.Equal(4, treadmill.Services.Count);
            Assert.IsType<PerturbationService>(treadmill["urn:schemas-galdevia-org:serviceId:Perturbation"]);
            ISBasicControlService basic = Service<ISBasicControlService>(BasicControlService.CodeGeneratorServiceType);

            basic.SetSpeed(2.5, 0.75);
            Assert.Equal(2.5, device.Speed);
            Assert.Equal(0.75, device.Acceleration);

            double received = 0;
            ManualResetEventSlim arrived = new ManualResetEventSlim();
            OnChangeBasicRemoteServiceActualSpeed handler = speed => { received = speed; arrived.Set(); };
            basic.ActualSpeedChanged += handler;
            device.ChangeActualSpeed(1.25);
            Assert.True(arrived.Wait(5000));
            Assert.Equal(1.25, received);
            basic.ActualSpeedChanged -= handler;
        }

        [Fact]
        public void ParaControlActionReturnsItsOutArgument()
        {
            IMCU6coscomV4ParaControlService paraControl = Service<IMCU6coscomV4ParaControlService>(MCU6coscomV4ParaControlService.CodeGeneratorServiceType);
            int challenge;
            paraControl.GetChallenge(true, out challenge);
            Assert.Equal(4711, challenge);
        }
    }
}
