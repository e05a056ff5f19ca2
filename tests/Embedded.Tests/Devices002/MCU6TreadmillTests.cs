using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Embedded.Tests.Xdop;
using jalveFen;
using XDOP.Core;
using XDOP.schemas_galdevia_org.device;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.Devices002
{
    /// <summary>
    /// MCU6Treadmill_1 connected over loopback to a treadmill that serves the MCU6 V4
    /// descriptions, as the main program does, and numbers its actions and variables as the
    /// program's device side does: SetSpeed (service 0, action 4), GetChallenge (service 50,
    /// action 34), ActualSpeed (service 0, variable 2).
    /// </summary>
    public class MCU6TreadmillTests
    {
        [Fact]
        public void ConnectWrapsTheFourServicesAndTheirActionsAndEventsReachTheBelt()
        {
            TCPTransport client;
            // The keys are the service indices 0, 1, 10 and 50. The OnAction checks below and
            // SendEvent must use these same numbers.
            using (DescribedDevice device = DescribedDevice.Start(StaticElvoliaV4Texts.RootDescription, StaticElvoliaV4Texts.DeviceDescription,
                new Dictionary<int, string> {
                    { 0, StaticElvoliaV4Texts.BasicControlServiceDescription }, { 1, StaticElvoliaV4Texts.ExtendedRemoteServiceDescription },
                    { 10, StaticElvoliaV4Texts.PerturbationServiceDescription }, { 50, StaticElvoliaV4Texts.ParaControlServiceDescription } },
                out client))
            {
                string speed = null;
                // Records SetSpeed's in arguments as "index=value" pairs, in the order they
                // arrive.
                device.OnAction = (service, action, inArgs, outArgs) =>
                {
                    if (service == 0 && action == 4)
                        speed = string.Join(" ", inArgs.Select(a => a.Index + "=" + a.Value.GetValueAsString));
                    // GetChallenge gets an answer only when its first argument arrives as "1", so
                    // the call must send true as "1". The answer is out argument 0, "4711".
                    if (service == 50 && action == 34 && inArgs[0].Value.GetValueAsString == "1")
                        outArgs.Add(new XDOP.Level1.Level1Argument(0, "4711"u8.ToArray()));
                };
                MCU6Treadmill_1 treadmill = new MCU6Treadmill_1();
                treadmill.Connect(client, new ProtocolOptions());
                try
                {
                    Assert.Equal(4, treadmill.Services.Count);
                    Assert.IsType<PerturbationService>(treadmill["urn:schemas-galdevia-org:serviceId:Perturbation"]);
                    ISBasicControlService basic = (ISBasicControlService)treadmill.Services.Single(s => s.ServiceType == BasicControlService.CodeGeneratorServiceType);

                    basic.SetSpeed(2.5, 0.75);
                    // The doubles go out with two decimals: 2.5 becomes "2.50".
                    Assert.Equal("0=2.50 1=0.75", speed);

                    double received = 0;
                    ManualResetEventSlim arrived = new ManualResetEventSlim();
                    OnChangeBasicRemoteServiceActualSpeed handler = value => { received = value; arrived.Set(); };
                    basic.ActualSpeedChanged += handler;
                    device.SendEvent(0, 2, "1.25");
                    Assert.True(arrived.Wait(5000));
                    Assert.Equal(1.25, received);
                    // The handler is removed so later events cannot touch the locals of this
                    // block.
                    basic.ActualSpeedChanged -= handler;

                    IMCU6coscomV4ParaControlService paraControl = (IMCU6coscomV4ParaControlService)treadmill.Services.Single(s => s.ServiceType == MCU6coscomV4ParaControlService.CodeGeneratorServiceType);
                    int challenge;
                    paraControl.GetChallenge(true, out challenge);
                    Assert.Equal(4711, challenge);

                    // Beep (service 50, variable 25, ui4): a handler added after a pushed value
                    // gets that value at once.
                    ManualResetEventSlim beeped = new ManualResetEventSlim();
                    // The first handler only signals. The Wait below makes sure the value 300 has
                    // been stored before the second handler is added.
                    paraControl.BeepValueChanged += ms => beeped.Set();
                    device.SendEvent(50, 25, "300");
                    Assert.True(beeped.Wait(5000));
                    uint replayed = 0;
                    // This handler is added after the event. The wrapper hands it the stored 300
                    // during the add, so the check that follows needs no wait.
                    paraControl.BeepValueChanged += ms => replayed = ms;
                    Assert.Equal(300u, replayed);
                }
                finally
                {
                    // Runs in finally, so the client disconnects before the served device is
                    // disposed.
                    treadmill.Disconnect();
                }
            }
        }
    }
}
