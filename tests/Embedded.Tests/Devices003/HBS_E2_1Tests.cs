using System;
using System.Linq;
using System.Threading;
using Embedded.Tests.Xdop;
using XDOP.Core;
using XDOP.Transport;
using XDOP.pelletec.device;
using XDOP.pelletec.service;
using Xunit;

namespace Embedded.Tests.Devices
{
    /// <summary>
    /// The HBS-E2 brake found over XDOP as the main program connects it: setup values are read,
    /// the power set point goes out and power events come back.
    /// </summary>
    public class HBS_E2_1Tests
    {
        /// <summary>
        /// One service-list entry, indented one level, with type and id under
        /// urn:schemas-syneza-de. For example, Entry(1, "HBSSetup") gives index 1 with the type
        /// ending in service:HBSSetup:1.
        /// </summary>
        private static string Entry(int index, string name)
        {
            return " 0:X_ServiceIndex=" + index + "\r\n 1:serviceType=urn:schemas-syneza-de:service:" + name + ":1\r\n 2:serviceId=urn:schemas-syneza-de:serviceId:" + name + "\r\n";
        }

        /// <summary>
        /// Args come as name/type pairs, and the argument index is the pair number i / 2. For
        /// example, "ratio", "ui2" gives argument 0 named ratio of type ui2. All arguments of one
        /// call share one direction. An odd count of args makes args[i + 1] throw.
        /// </summary>
        private static string Action(int index, string name, string direction, params string[] args)
        {
            string text = " 0:X_ActionIndex=" + index + "\r\n 1:name=" + name + "\r\n 2:argumentList=\r\n";
            for (int i = 0; i < args.Length; i += 2)
                text += "  0:X_ArgumentIndex=" + (i / 2) + "\r\n  1:name=" + args[i] + "\r\n  2:direction=" + direction + "\r\n  5:dataType=" + args[i + 1] + "\r\n";
            return text;
        }

        private static DescribedDevice StartBrake(out TCPTransport client)
        {
            // Each service description starts with its Entry un-indented. Replace drops the space
            // after each line break, and TrimStart drops the leading one, so keys 0 to 2 sit at
            // top level next to keys 4 to 7.
            return DescribedDevice.Start(HBS_E2_1.ClassDeviceType, Entry(0, "HBSControl") + Entry(1, "HBSSetup"), new[] {
                Entry(0, "HBSControl").Replace("\r\n ", "\r\n").TrimStart() + "4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n" +
                    Action(0, "SetPower", "in", "power", "ui2") +
                    "7:variableList=\r\n 0:X_VariableIndex=0\r\n 1:name=Power\r\n 2:dataType=ui2\r\n 4:flags=EQ\r\n",
                Entry(1, "HBSSetup").Replace("\r\n ", "\r\n").TrimStart() + "4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n" +
                    Action(0, "GetVersion", "out", "ID", "string", "version", "string", "build", "string") +
                    Action(1, "GetTmRatio", "out", "ratio", "ui2") + "7:variableList=\r\n" },
                out client);
        }

        /// <summary>
        /// Single throws unless exactly one service has the given type.
        /// </summary>
        private static T Find<T>(HBS_E2_1 brake, string type)
        {
            return (T)brake.Services.Single(s => s.ServiceType == type);
        }

        [Fact]
        public void ConnectReadsTheSetupSetsThePowerAndGetsPowerEvents()
        {
            TCPTransport transport;
            using (DescribedDevice device = StartBrake(out transport))
            {
                string setPoint = null;
                device.OnAction = (service, action, inArgs, outArgs) =>
                {
                    // Service 0 has only SetPower. In service 1, action 0 is GetVersion and every
                    // other action is answered as GetTmRatio.
                    if (service == 0)
                        setPoint = inArgs[0].Value.GetValueAsString;
                    else if (action == 0)
                        outArgs.AddRange(new[] { new XDOP.Level1.Level1Argument(0, "HBS-E2"u8.ToArray()),
                            new XDOP.Level1.Level1Argument(1, "2.1"u8.ToArray()), new XDOP.Level1.Level1Argument(2, "77"u8.ToArray()) });
                    else
                        outArgs.Add(new XDOP.Level1.Level1Argument(0, "1250"u8.ToArray()));
                };
                // Held as the IDHBS_E2_1 interface. Find needs the concrete HBS_E2_1, hence the
                // casts below.
                IDHBS_E2_1 brake = new HBS_E2_1();
                brake.Connect(transport, new ProtocolOptions());
                try
                {
                    Assert.Equal(ConnectionStatus.ConnectionStatusFlag.Connected, brake.ConnectionStatus.Status);
                    ISHBSSetup setup = Find<ISHBSSetup>((HBS_E2_1)brake, HBSSetup.CodeGeneratorServiceType);
                    string id = null, version = null, build = null;
                    ushort ratio = 0;
                    setup.GetVersion(ref id, ref version, ref build);
                    setup.GetTmRatio(ref ratio);
                    Assert.Equal(new[] { "HBS-E2", "2.1", "77" }, new[] { id, version, build });
                    Assert.Equal(1250, ratio);

                    ISHBSControl control = Find<ISHBSControl>((HBS_E2_1)brake, HBSControl.CodeGeneratorServiceType);
                    control.SetPower(1500);
                    Assert.Equal("1500", setPoint);

                    ushort power = 0;
                    ManualResetEventSlim arrived = new ManualResetEventSlim();
                    control.PowerChanged += value => { power = value; arrived.Set(); };
                    // Service 0, variable 0 is Power (ui2).
                    device.SendEvent(0, 0, "1490");
                    Assert.True(arrived.Wait(5000));
                    Assert.Equal(1490, power);
                }
                finally
                {
                    // Runs in finally, so the client lets go before the served brake is disposed.
                    brake.Disconnect();
                }
            }
        }
    }
}
