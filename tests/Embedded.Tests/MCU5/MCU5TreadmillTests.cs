using System;
using System.Linq;
using System.Threading;
using XDOP.Core;
using XDOP.schemas_galdevia_org.device;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.MCU5
{
    /// <summary>
    /// The MCU5 treadmill wrappers against a test treadmill on the XDOP core, over loopback TCP,
    /// reached the way the program's MCU5 control reaches them: connect, pick the services by
    /// type, cast them to their interfaces.
    /// </summary>
    public class MCU5TreadmillTests : IClassFixture<MCU5TreadmillTests.Link>
    {
        public class Link : IDisposable
        {
            internal MCU5TestDevice Device;
            public MCU5Treadmill Treadmill = new MCU5Treadmill();

            public Link()
            {
                TCPTransport client;
                Device = MCU5TestDevice.StartOnLoopback(MCU5Treadmill.ClassDeviceType, out client);
                Treadmill.Connect(client, new ProtocolOptions());
            }

            public T Service<T>(string serviceType)
            {
                return (T)Treadmill.Services.Single(s => s.ServiceType == serviceType);
            }

            public void Dispose()
            {
                Treadmill.DisposeDevice();
                Device.Dispose();
            }
        }

        private readonly Link link;

        public MCU5TreadmillTests(Link link)
        {
            this.link = link;
        }

        [Fact]
        public void ConnectWrapsEachServiceOfTheTreadmillAndOnlyFindsATreadmill()
        {
            Assert.Equal(ConnectionStatus.ConnectionStatusFlag.Connected, link.Treadmill.ConnectionStatus.Status);
            Assert.Equal(new[] { typeof(MCU5FlashUpdate), typeof(TreadmillDirectControl), typeof(TreadmillMeasures) },
                link.Treadmill.Services.Select(s => s.GetType()).OrderBy(t => t.Name));
            Assert.Equal("urn:schemas-galdevia-org:serviceId:DirectControl", link.Service<ISTreadmillDirectControl>(TreadmillDirectControl.CodeGeneratorServiceType).ServiceId);

            TCPTransport other;
            using (MCU5TestDevice device = MCU5TestDevice.StartOnLoopback("urn:schemas-galdevia-org:device:MCU6Treadmill:1", out other))
            {
                Exception e = Assert.Throws<Exception>(() => new MCU5Treadmill().Connect(other, new ProtocolOptions()));
                Assert.Equal("No MCU5 device found", e.Message);
            }
        }

        [Fact]
        public void DriveSpeedReachesTheDeviceAndItsSpeedRangeComesBack()
        {
            ISTreadmillDirectControl directControl = link.Service<ISTreadmillDirectControl>(TreadmillDirectControl.CodeGeneratorServiceType);
            directControl.SetDriveSpeed(2.5f, 0, 0.75f);
            Assert.Equal(new[] { "0=2.50", "1=0", "2=0.75" }, link.Device.DriveSpeedArgs);

            float min = 0, max = 0;
            directControl.GetDriveSpeedRange(ref min, ref max);
            Assert.Equal(-5f, min);
            Assert.Equal(25f, max);
        }

        [Fact]
        public void HeartRateEventsReachTheHandlersAndALaterHandlerGetsTheLastValue()
        {
            ISTreadmillMeasures measures = link.Service<ISTreadmillMeasures>(TreadmillMeasures.CodeGeneratorServiceType);
            byte received = 0;
            ManualResetEventSlim arrived = new ManualResetEventSlim();
            OnChangeTreadmillMeasuresHeartRate first = value => { received = value; arrived.Set(); };
            measures.HeartRateChanged += first;
            link.Device.ChangeHeartRate(72);
            Assert.True(arrived.Wait(5000));
            Assert.Equal(72, received);

            byte late = 0;
            OnChangeTreadmillMeasuresHeartRate second = value => late = value;
            measures.HeartRateChanged += second;
            Assert.Equal(72, late);
            measures.HeartRateChanged -= first;
            measures.HeartRateChanged -= second;
        }

        [Fact]
        public void FlashPageWrittenIsReadBack()
        {
            ISMCU5FlashUpdate update = link.Service<ISMCU5FlashUpdate>(MCU5FlashUpdate.CodeGeneratorServiceType);
            byte[] page = Enumerable.Range(0, 129).Select(i => (byte)(i * 7)).ToArray();
            byte error = 9;
            update.WriteBuffer(6, page, 17, 42, ref error);
            Assert.Equal(0, error);
            Assert.Equal(page, link.Device.Pages[6]);

            byte[] read = new byte[0];
            update.ReadBuffer(6, 17, 42, ref read);
            Assert.Equal(page, read);
        }
    }
}
