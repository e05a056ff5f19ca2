using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Core.Messages;
using XDOP.Level2;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.Xdop
{
    /// <summary>
    /// A counter device on DeviceCore and a client finding it through the Level 2 DeviceFinder,
    /// over loopback TCP.
    /// </summary>
    public class ClientDeviceTests : IClassFixture<ClientDeviceTests.Link>
    {
        public class Link : IDisposable
        {
            internal CounterDevice Device;
            public IDevice Client;
            public IService Counter;

            public Link()
            {
                TCPTransport transport;
                Device = CounterDevice.StartOnLoopback(out transport);
                IDevices found = DeviceFinder.GetInstance.FindByType(new Uri(CounterDevice.DeviceType), new List<ITransport> { transport }, new ProtocolOptions());
                Client = found.Single();
                Counter = Client.Services[CounterDevice.ServiceId];
            }

            public void Dispose()
            {
                Client.Dispose();
                Device.Dispose();
            }
        }

        private readonly Link link;

        public ClientDeviceTests(Link link)
        {
            this.link = link;
        }

        [Fact]
        public void FindByTypeLoadsTheDeviceAndOnlyMatchesItsType()
        {
            Assert.Equal(CounterDevice.DeviceType, link.Client.Type);
            Assert.Equal(ConnectionStatus.ConnectionStatusFlag.Connected, link.Client.CurrentConnectionStatus.Status);
            Assert.Equal("Add", link.Counter.ServiceDescription.ActionList.Single().Name);

            TCPTransport other;
            using (CounterDevice device = CounterDevice.StartOnLoopback(out other))
            {
                IDevices none = DeviceFinder.GetInstance.FindByType(new Uri("urn:schemas-galdevia-org:device:Other:1"), new List<ITransport> { other }, new ProtocolOptions());
                Assert.Equal(0, none.Count);
                Assert.Equal(-1, XDOP.Core.Core.GetInstance.GetTransportId(other));
            }
        }

        [Fact]
        public void ActionsQueriesAndUpdatesReachTheDevice()
        {
            link.Counter.UpdateVariable("Total", 5);
            Assert.Equal(5, link.Device.Total);

            Dictionary<string, object> result = new Dictionary<string, object>();
            link.Counter.InvokeAction("Add", new Dictionary<string, object> { { "Amount", 3 } }, ref result);
            Assert.Equal(8, result["Total"]);
            Assert.Equal(8, link.Counter.QueryVariable("Total"));
        }

        [Fact]
        public void DeviceErrorBecomesDeviceErrorException()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            DeviceErrorException e = Assert.Throws<DeviceErrorException>(() =>
                link.Counter.InvokeAction("Add", new Dictionary<string, object> { { "Amount", -1 } }, ref result));
            Assert.Equal(123, e.DeviceErrorCode);
            Assert.Equal("negative amount", e.ErrorCode.Description);
        }

        [Fact]
        public void SubscribedVariableChangesArriveAsEvents()
        {
            object received = null;
            ManualResetEventSlim arrived = new ManualResetEventSlim();
            IServiceCallback callback = (service, name, value) => { received = value; arrived.Set(); };

            link.Device.ChangeTotal(41);
            Assert.False(arrived.Wait(300));

            link.Counter.AddEventCallback(callback, "Total");
            link.Device.ChangeTotal(42);
            Assert.True(arrived.Wait(5000));
            Assert.Equal(42, received);
            link.Counter.RemoveEventCallback(callback, "Total");
        }

        [Fact]
        public void ChecksumGuardsEveryFrame()
        {
            byte[] frame = Encoding.ASCII.GetBytes("*A1*Z");
            Assert.True(Message.AddChecksum(ref frame));
            Assert.Equal("*A1*Y0:9C*Z", Encoding.ASCII.GetString(frame));
            string error = "";
            Assert.True(Message.CheckChecksum(ref frame, ref error, true, -1));
            Assert.Equal("*A1*Z", Encoding.ASCII.GetString(frame));
            byte[] corrupted = Encoding.ASCII.GetBytes("*A2*Y0:9C*Z");
            Assert.False(Message.CheckChecksum(ref corrupted, ref error, true, -1));
        }

        private static X509Certificate2 Certificate(string name, X509Certificate2 issuer)
        {
            ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            CertificateRequest request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256);
            DateTimeOffset now = DateTimeOffset.UtcNow;
            if (issuer == null)
            {
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                return request.CreateSelfSigned(now.AddDays(-2), now.AddDays(2));
            }
            return request.Create(issuer, now.AddDays(-1), now.AddDays(1), Guid.NewGuid().ToByteArray()).CopyWithPrivateKey(key);
        }

        [Fact]
        public void TlsLinkWorksWithCertificatesOfTheRootOnly()
        {
            X509Certificate2 root = Certificate("Test Root", null);
            TCPServerTransport.SetCertificate(Certificate("Device", root), root);
            try
            {
                TCPTransport transport;
                using (CounterDevice device = CounterDevice.StartOnLoopback(out transport, Certificate("Client", root), root))
                {
                    IDevice client = DeviceFinder.GetInstance.FindByType(new Uri(CounterDevice.DeviceType), new List<ITransport> { transport }, new ProtocolOptions()).Single();
                    device.Total = 7;
                    Assert.Equal(7, client.Services[CounterDevice.ServiceId].QueryVariable("Total"));
                    client.Dispose();
                }
                X509Certificate2 foreignRoot = Certificate("Foreign Root", null);
                Assert.Null(CounterDevice.StartOnLoopback(out transport, Certificate("Client", foreignRoot), foreignRoot));
            }
            finally
            {
                TCPServerTransport.SetCertificate(null, null);
            }
        }
    }
}
