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
        private const string DeviceType = "urn:schemas-galdevia-org:device:CounterDevice:1";
        private const string ServiceId = "urn:schemas-galdevia-org:serviceId:Counter";
        private const string ServiceType = "urn:schemas-galdevia-org:service:Counter:1";

        /// <summary>
        /// A device with one service holding a counter "Total" (value 0 at the start) and an action
        /// "Add" that refuses negative amounts with device error 123.
        /// </summary>
        internal static DescribedDevice StartCounter(out TCPTransport client, X509Certificate2 clientCert = null, X509Certificate2 rootCert = null)
        {
            DescribedDevice device = DescribedDevice.Start(DeviceType, " 0:X_ServiceIndex=0\r\n 1:serviceType=" + ServiceType + "\r\n 2:serviceId=" + ServiceId + "\r\n",
                new[] { "0:X_ServiceIndex=0\r\n1:serviceType=" + ServiceType + "\r\n2:serviceId=" + ServiceId + "\r\n" +
                    "4:majorVersion=1\r\n5:minorVersion=0\r\n6:actionList=\r\n" +
                    " 0:X_ActionIndex=0\r\n 1:name=Add\r\n 2:argumentList=\r\n" +
                    "  0:X_ArgumentIndex=0\r\n  1:name=Amount\r\n  2:direction=in\r\n  5:dataType=i4\r\n" +
                    "  0:X_ArgumentIndex=1\r\n  1:name=Total\r\n  2:direction=out\r\n  4:relatedVariable=Total\r\n" +
                    "7:variableList=\r\n 0:X_VariableIndex=0\r\n 1:name=Total\r\n 2:dataType=i4\r\n 4:flags=\r\n" },
                out client, clientCert, rootCert);
            if (device == null)
                return null;
            device.Values[0] = "0";
            device.OnAction = (service, action, inArgs, outArgs) =>
            {
                int amount = int.Parse(inArgs[0].Value.GetValueAsString);
                if (amount < 0)
                    throw new XDOPDeviceException(new XDOPErrorCode(123, "negative amount"));
                device.Values[0] = (int.Parse(device.Values[0]) + amount).ToString();
                outArgs.Add(new XDOP.Level1.Level1Argument(1, Encoding.UTF8.GetBytes(device.Values[0])));
            };
            return device;
        }

        private static IDevice Find(ITransport transport)
        {
            return DeviceFinder.GetInstance.FindByType(new Uri(DeviceType), new List<ITransport> { transport }, new ProtocolOptions()).Single();
        }

        public class Link : IDisposable
        {
            internal DescribedDevice Device;
            public IDevice Client;
            public IService Counter;

            public Link()
            {
                TCPTransport transport;
                Device = StartCounter(out transport);
                Client = Find(transport);
                Counter = Client.Services[ServiceId];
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
            Assert.Equal(DeviceType, link.Client.Type);
            Assert.Equal(ConnectionStatus.ConnectionStatusFlag.Connected, link.Client.CurrentConnectionStatus.Status);
            Assert.Equal("Add", link.Counter.ServiceDescription.ActionList.Single().Name);

            TCPTransport other;
            using (DescribedDevice device = StartCounter(out other))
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
            Assert.Equal("5", link.Device.Values[0]);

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
        public void DeviceThatClosesTheLinkAbortsTheConnection()
        {
            TCPTransport transport;
            DescribedDevice device = StartCounter(out transport);
            IDevice client = Find(transport);
            ManualResetEventSlim aborted = new ManualResetEventSlim();
            client.CurrentConnectionStatus.ConnectionStatusFlagChanged += (sender, e) =>
            {
                if (e.NewStatus == ConnectionStatus.ConnectionStatusFlag.Aborted)
                    aborted.Set();
            };
            device.Dispose();
            Assert.True(aborted.Wait(5000));
            client.Dispose();
        }

        [Fact]
        public void SubscribedVariableChangesArriveAsEvents()
        {
            object received = null;
            ManualResetEventSlim arrived = new ManualResetEventSlim();
            IServiceCallback callback = (service, name, value) => { received = value; arrived.Set(); };

            link.Device.SendEvent(0, 0, "41");
            Assert.False(arrived.Wait(300));

            link.Counter.AddEventCallback(callback, "Total");
            link.Device.SendEvent(0, 0, "42");
            Assert.True(arrived.Wait(5000));
            Assert.Equal(42, received);
            link.Counter.RemoveEventCallback(callback, "Total");
        }

        [Fact]
        public void EventsStillArriveAfterACallbackThrows()
        {
            TCPTransport transport;
            using (DescribedDevice device = StartCounter(out transport))
            {
                IDevice client = Find(transport);
                object received = null;
                ManualResetEventSlim arrived = new ManualResetEventSlim();
                client.Services[ServiceId].AddEventCallback((service, name, value) =>
                {
                    bool first = received == null;
                    received = value;
                    if (first)
                        throw new InvalidOperationException("callback failed");
                    arrived.Set();
                }, "Total");

                device.SendEvent(0, 0, "1");
                device.SendEvent(0, 0, "2");
                Assert.True(arrived.Wait(5000));
                Assert.Equal(2, received);
                client.Dispose();
            }
        }

        [Fact]
        public void CallbacksAreStillAnsweredAfterAHandlerThrows()
        {
            TCPTransport transport;
            using (DescribedDevice device = StartCounter(out transport))
            {
                IDevice client = Find(transport);
                int calls = 0;
                ManualResetEventSlim second = new ManualResetEventSlim();
                XDOP.Core.Core.GetInstance.AddCallbackMethod(XDOP.Core.Core.GetInstance.GetTransportId(transport), 0,
                    (int service, int callback, List<XDOP.Level1.Level1Argument> args, out List<XDOP.Level1.Level1Argument> outArgs) =>
                    {
                        outArgs = new List<XDOP.Level1.Level1Argument>();
                        if (++calls == 1)
                            throw new InvalidOperationException("handler failed");
                        second.Set();
                    });
                device.SendCallback(0, 0);
                device.SendCallback(0, 0);
                Assert.True(second.Wait(5000));
                client.Dispose();
            }
        }

        [Fact]
        public void CallbackRequestWritesWhatItReads()
        {
            string request = "*C1s0*I0:ab*I1:cd*Z";
            Assert.Equal(request, Encoding.ASCII.GetString(MessageFactory.createResponseMessage(Encoding.ASCII.GetBytes(request), -1).GetBytes(false)));
        }

        [Fact]
        public void CallbackResponseWritesWhatItReads()
        {
            string response = "*C1s0*O2:ef*Z";
            Assert.Equal(response, Encoding.ASCII.GetString(MessageFactory.createRequestMessage(Encoding.ASCII.GetBytes(response), -1).GetBytes(false)));
        }

        private class Observer : XDOP.Core.Helper.IObserver
        {
            public List<string> Seen = new List<string>();
            public void Update(string[] args, byte[] bytes) { Seen.Add(args[0]); }
        }

        [Fact]
        public void ObserversOfAllTransportsHearATransportWithItsOwnObservers()
        {
            XDOP.Core.Helper.Subject subject = new XDOP.Core.Helper.Subject();
            Observer own = new Observer(), all = new Observer();
            subject.Attach(own, 9999);
            subject.Attach(all);
            subject.Notify(new[] { "test" }, new byte[0], 9999);
            subject.Detach(own, 9999);
            subject.Detach(all);
            Assert.Contains("test", own.Seen);
            Assert.Contains("test", all.Seen);
        }

        [Fact]
        public void FloatHasAFullSystemTypeName()
        {
            Assert.Equal(typeof(string), Type.GetType(Level2Argument.GetRealSystemTypeFromString(SimpleType.dt_float)));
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
            // A leading X part is left out of the sum on both sides.
            byte[] tagged = Encoding.ASCII.GetBytes("*Xab*A1*Z");
            Assert.True(Message.AddChecksum(ref tagged));
            Assert.True(Message.CheckChecksum(ref tagged, ref error, true, -1));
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
            TCPTransport transport;
            using (DescribedDevice device = StartCounter(out transport, Certificate("Client", root), root))
            {
                IDevice client = Find(transport);
                device.Values[0] = "7";
                Assert.Equal(7, client.Services[ServiceId].QueryVariable("Total"));
                client.Dispose();
            }
            X509Certificate2 foreignRoot = Certificate("Foreign Root", null);
            TCPServerTransport.SetCertificate(Certificate("Device", root), root);
            Assert.Null(StartCounter(out transport, Certificate("Client", foreignRoot), foreignRoot));
            // The certificate served one accept only: the next link is plain.
            using (DescribedDevice plain = StartCounter(out transport))
                Assert.True(plain.IsRunning);
        }
    }
}
