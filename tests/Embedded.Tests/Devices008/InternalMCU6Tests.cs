using System.Linq;
using Embedded.Tests.Xdop;
using XDOP.Core;
using XDOP.quasano_com.device;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.Devices008
{
    public class InternalMCU6Tests
    {
        private const string ServiceEntry = "0:X_ServiceIndex=0\r\n1:serviceType=urn:schemas-galdevia-org:service:InternalControl:1\r\n2:serviceId=urn:schemas-galdevia-org:serviceId:Control\r\n";

        /// <summary>
        /// InternalMCU6_1 finds the MCU6-MSR device over loopback and drives it through its
        /// InternalControl service: SetSpeed (action 0), GetTotalUpTime (action 1) and the Time reset.
        /// </summary>
        [Fact]
        public void ConnectFindsTheMSRAndControlCallsReachIt()
        {
            TCPTransport client;
            using (DescribedDevice device = DescribedDevice.Start("urn:schemas-galdevia-org:device:MCU6-MSR:1", " " + ServiceEntry.Replace("\r\n", "\r\n ").TrimEnd(' '),
                new[] { ServiceEntry + "4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n" +
                    " 0:X_ActionIndex=0\r\n 1:name=SetSpeed\r\n 2:argumentList=\r\n" +
                    "  0:X_ArgumentIndex=0\r\n  1:name=speed\r\n  2:direction=in\r\n  5:dataType=r4\r\n" +
                    "  0:X_ArgumentIndex=1\r\n  1:name=acceleration\r\n  2:direction=in\r\n  5:dataType=r4\r\n" +
                    " 0:X_ActionIndex=1\r\n 1:name=GetTotalUpTime\r\n 2:argumentList=\r\n" +
                    "  0:X_ArgumentIndex=0\r\n  1:name=totalUpTime\r\n  2:direction=out\r\n  5:dataType=ui4\r\n" +
                    "7:variableList=\r\n 0:X_VariableIndex=0\r\n 1:name=Time\r\n 2:dataType=i4\r\n 4:flags=\r\n" +
                    " 0:X_VariableIndex=1\r\n 1:name=RealElevation\r\n 2:dataType=i4\r\n 4:flags=\r\n" +
                    " 0:X_VariableIndex=2\r\n 1:name=HeartRateBeat\r\n 2:dataType=ui4\r\n 4:flags=\r\n" },
                out client))
            {
                string speed = null;
                device.OnAction = (service, action, inArgs, outArgs) =>
                {
                    if (action == 0)
                        speed = string.Join(" ", inArgs.Select(a => a.Index + "=" + a.Value.GetValueAsString));
                    else
                        outArgs.Add(new XDOP.Level1.Level1Argument(0, "1234"u8.ToArray()));
                };
                InternalMCU6_1 msr = new InternalMCU6_1();
                msr.Connect(client, new ProtocolOptions());
                ISInternalControl control = (ISInternalControl)msr.Services.Single(s => s.ServiceType == InternalControl.CodeGeneratorServiceType);

                control.SetSpeed(1.5f, 0.25f);
                Assert.Equal("0=1.50 1=0.25", speed);

                uint totalUpTime = 0;
                control.GetTotalUpTime(ref totalUpTime);
                Assert.Equal(1234u, totalUpTime);

                // Read with the types their change events pass (int and uint).
                device.Values[1] = "120";
                device.Values[2] = "60";
                Assert.Equal(120u, control.RealElevation);
                Assert.Equal((ushort)60, control.HeartRateBeat);

                control.Time = 0;
                Assert.Equal("0", device.Values[0]);
                msr.Disconnect();
            }
        }
    }
}
