using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using XDOP.Core;
using XDOP.Core.Messages;
using XDOP.Device;
using XDOP.Level1;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.Devices
{
    /// <summary>
    /// The XDOP core and the TLS setting of its server transport are process-wide, so these tests
    /// run on their own, after the parallel ones.
    /// </summary>
    [CollectionDefinition("XDOP devices", DisableParallelization = true)]
    public class XdopDevicesCollection { }

    /// <summary>
    /// A test device on DeviceCore serving the description texts it is given, over loopback TCP.
    /// Actions go to OnAction, queries read Values; events and device callbacks are sent on demand.
    /// </summary>
    internal class DescribedDevice : DeviceCore
    {
        private readonly string Root;
        private readonly string DeviceText;
        private readonly string[] ServiceTexts;
        public Action<int, int, List<Level1Argument>, List<Level1Argument>> OnAction = (s, a, i, o) => { };
        public Dictionary<int, string> Values = new Dictionary<int, string>();

        private DescribedDevice(ITransport transport, string deviceType, string deviceText, string[] serviceTexts) : base(transport)
        {
            Root = "0:descriptionType=simple\r\n1:majorVersion=1\r\n2:minorVersion=0\r\n4:rootDevice=\r\n" +
                " 0:X_DeviceIndex=0\r\n 1:deviceType=" + deviceType + "\r\n 2:UDN=uuid:test-1\r\n";
            DeviceText = "0:X_DeviceIndex=0\r\n1:deviceType=" + deviceType + "\r\n2:UDN=uuid:test-1\r\n" +
                "3:friendlyName=Test\r\n4:manufacturer=Tests\r\n6:modelName=Test\r\n12:serviceList=\r\n" + deviceText;
            ServiceTexts = serviceTexts;
        }

        /// <summary>
        /// Starts the device on one loopback connection and gives the client end of it.
        /// </summary>
        public static DescribedDevice Start(string deviceType, string deviceText, string[] serviceTexts, out ITransport client)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                TCPTransport transport = new TCPTransport(new TCPTransportParameter("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString()));
                Task<bool> open = Task.Run(transport.Open);
                DescribedDevice device = new DescribedDevice(TCPServerTransport.StartAcceptNewConnection(listener, 5000), deviceType, deviceText, serviceTexts);
                Assert.True(open.Result);
                Assert.True(device.Start(new ProtocolOptions()));
                client = transport;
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

        protected override int GetServiceCount(int deviceIndex) { return ServiceTexts.Length; }
    }
}
