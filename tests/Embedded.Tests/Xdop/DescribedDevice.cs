using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using XDOP.Core;
using XDOP.Core.Messages;
using XDOP.Device;
using XDOP.Level1;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.Xdop
{
    /// <summary>
    /// The test device of all XDOP tests: a device on DeviceCore serving the description texts it
    /// is given, over loopback TCP. Actions go to OnAction, queries and updates to Values (keyed
    /// service index * 100 + variable index); events and device callbacks are sent on demand.
    /// </summary>
    internal class DescribedDevice : DeviceCore
    {
        private readonly string Root;
        private readonly string DeviceText;
        private readonly Dictionary<int, string> ServiceTexts;
        public Action<int, int, List<Level1Argument>, List<Level1Argument>> OnAction = (s, a, i, o) => { };
        public Dictionary<int, string> Values = new Dictionary<int, string>();

        private DescribedDevice(ITransport transport, string root, string deviceText, Dictionary<int, string> serviceTexts) : base(transport)
        {
            Root = root;
            DeviceText = deviceText;
            ServiceTexts = serviceTexts;
        }

        /// <summary>
        /// Starts a device of the type whose device description lists the services of serviceList
        /// and whose service descriptions are serviceTexts, in the order of their indices 0, 1, ...
        /// </summary>
        public static DescribedDevice Start(string deviceType, string serviceList, string[] serviceTexts, out TCPTransport client,
            X509Certificate2 clientCert = null, X509Certificate2 rootCert = null)
        {
            return Start("0:descriptionType=simple\r\n1:majorVersion=1\r\n2:minorVersion=0\r\n4:rootDevice=\r\n" +
                    " 0:X_DeviceIndex=0\r\n 1:deviceType=" + deviceType + "\r\n 2:UDN=uuid:test-1\r\n",
                "0:X_DeviceIndex=0\r\n1:deviceType=" + deviceType + "\r\n2:UDN=uuid:test-1\r\n" +
                    "3:friendlyName=Test\r\n4:manufacturer=Tests\r\n6:modelName=Test\r\n12:serviceList=\r\n" + serviceList,
                serviceTexts.Select((text, index) => (text, index)).ToDictionary(s => s.index, s => s.text), out client, clientCert, rootCert);
        }

        /// <summary>
        /// Accepts one loopback client and starts the device on it; gives the client transport, set
        /// up for TLS when a client certificate is given. Null when the client couldn't connect.
        /// </summary>
        public static DescribedDevice Start(string root, string deviceText, Dictionary<int, string> serviceTexts, out TCPTransport client,
            X509Certificate2 clientCert = null, X509Certificate2 rootCert = null)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                client = new TCPTransport(new TCPTransportParameter("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString()));
                if (clientCert != null)
                    client.SetTLS(clientCert, rootCert);
                // With TLS both ends take part in the handshake, so the client opens meanwhile.
                Task<bool> open = Task.Run(client.Open);
                TCPServerTransport server = TCPServerTransport.StartAcceptNewConnection(listener, 5000);
                if (!open.Result)
                    return null;
                DescribedDevice device = new DescribedDevice(server, root, deviceText, serviceTexts);
                Assert.True(device.Start(new ProtocolOptions()));
                return device;
            }
            finally
            {
                listener.Stop();
            }
        }

        public void SendEvent(int serviceIndex, int variableIndex, string value)
        {
            SendEventMessageToClient(serviceIndex, 0, new List<UpdatedVariable> {
                new UpdatedVariable(new Level1Argument(variableIndex, Encoding.UTF8.GetBytes(value))) });
        }

        /// <summary>
        /// Sends a callback request "*C&lt;callback&gt;s&lt;service&gt;*I0:..*Z" with its checksum to the client.
        /// </summary>
        public void SendCallback(int serviceIndex, int callbackIndex, params string[] args)
        {
            StringBuilder frame = new StringBuilder("*C" + callbackIndex + "s" + serviceIndex);
            for (int i = 0; i < args.Length; i++)
                frame.Append("*I" + i + ":" + args[i]);
            byte[] bytes = Encoding.UTF8.GetBytes(frame + "*Z");
            Message.AddChecksum(ref bytes);
            TransportParameter.Send(bytes);
        }

        protected override void ProcessActionMessage(int actionindex, int serviceindex, List<Level1Argument> inargs, ref List<Level1Argument> outArgs)
        {
            OnAction(serviceindex, actionindex, inargs, outArgs);
        }

        protected override void ProcessQueryMessage(int varIndex, int serviceindex, ref string result)
        {
            result = Values[serviceindex * 100 + varIndex];
        }

        protected override void ProcessUpdateVariableMessage(int varIndex, int serviceindex, XDOPValue newValue)
        {
            Values[serviceindex * 100 + varIndex] = newValue.GetValueAsString;
        }

        protected override string GetRootDescription() { return Root; }

        protected override string GetDeviceDescriptionString() { return DeviceText; }

        protected override string GetServiceDescriptionString(int Serviceindex) { return ServiceTexts[Serviceindex]; }

        protected override int GetDeviceCount() { return 1; }

        protected override int GetServiceCount(int deviceIndex) { return ServiceTexts.Count; }
    }
}
