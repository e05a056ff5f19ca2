using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Core.Messages;
using XDOP.Device;
using XDOP.Level1;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.Xdop
{
    /// <summary>
    /// A small XDOP device for the tests: one service holding a counter "Total" with an action
    /// "Add" that refuses negative amounts with device error 123.
    /// </summary>
    internal class CounterDevice : DeviceCore
    {
        public const string DeviceType = "urn:schemas-galdevia-org:device:CounterDevice:1";
        public const string ServiceId = "urn:schemas-galdevia-org:serviceId:Counter";
        private const string ServiceType = "urn:schemas-galdevia-org:service:Counter:1";

        public int Total;

        public CounterDevice(ITransport transport) : base(transport) { }

        /// <summary>
        /// Accepts one loopback client and starts a device on it; gives the client transport, set
        /// up for TLS when a client certificate is given. Null when the client couldn't connect.
        /// </summary>
        public static CounterDevice StartOnLoopback(out TCPTransport client, X509Certificate2 clientCert = null, X509Certificate2 rootCert = null)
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
                CounterDevice device = new CounterDevice(server);
                Assert.True(device.Start(new ProtocolOptions()));
                return device;
            }
            finally
            {
                listener.Stop();
            }
        }

        public void ChangeTotal(int total)
        {
            Total = total;
            SendEventMessageToClient(0, 0, new List<UpdatedVariable> {
                new UpdatedVariable(new Level1Argument(0, Encoding.UTF8.GetBytes(total.ToString()))) });
        }

        protected override void ProcessActionMessage(int actionindex, int serviceindex, List<Level1Argument> inargs, ref List<Level1Argument> outArgs)
        {
            int amount = int.Parse(inargs[0].Value.GetValueAsString);
            if (amount < 0)
                throw new XDOPDeviceException(new XDOPErrorCode(123, "negative amount"));
            Total += amount;
            outArgs.Add(new Level1Argument(1, Encoding.UTF8.GetBytes(Total.ToString())));
        }

        protected override void ProcessQueryMessage(int varIndex, int serviceindex, ref string result)
        {
            result = Total.ToString();
        }

        protected override void ProcessUpdateVariableMessage(int varIndex, int serviceindex, XDOPValue newValue)
        {
            Total = int.Parse(newValue.GetValueAsString);
        }

        protected override string GetRootDescription()
        {
            return "0:descriptionType=simple\r\n1:majorVersion=1\r\n2:minorVersion=0\r\n4:rootDevice=\r\n" +
                " 0:X_DeviceIndex=0\r\n 1:deviceType=" + DeviceType + "\r\n 2:UDN=UDN:counter-1\r\n";
        }

        protected override string GetDeviceDescriptionString()
        {
            return "0:X_DeviceIndex=0\r\n1:deviceType=" + DeviceType + "\r\n2:UDN=UDN:counter-1\r\n" +
                "3:friendlyName=Counter\r\n4:manufacturer=Tests\r\n6:modelName=Counter\r\n12:serviceList=\r\n" +
                " 0:X_ServiceIndex=0\r\n 1:serviceType=" + ServiceType + "\r\n 2:serviceId=" + ServiceId + "\r\n";
        }

        protected override string GetServiceDescriptionString(int Serviceindex)
        {
            return "0:X_ServiceIndex=0\r\n1:serviceType=" + ServiceType + "\r\n2:serviceId=" + ServiceId + "\r\n" +
                "4:majorVersion=1\r\n5:minorVersion=0\r\n6:actionList=\r\n" +
                " 0:X_ActionIndex=0\r\n 1:name=Add\r\n 2:argumentList=\r\n" +
                "  0:X_ArgumentIndex=0\r\n  1:name=Amount\r\n  2:direction=in\r\n  5:dataType=i4\r\n" +
                "  0:X_ArgumentIndex=1\r\n  1:name=Total\r\n  2:direction=out\r\n  4:relatedVariable=Total\r\n" +
                "7:variableList=\r\n 0:X_VariableIndex=0\r\n 1:name=Total\r\n 2:dataType=i4\r\n 4:flags=\r\n";
        }

        protected override int GetDeviceCount() { return 1; }

        protected override int GetServiceCount(int deviceIndex) { return 1; }
    }
}
