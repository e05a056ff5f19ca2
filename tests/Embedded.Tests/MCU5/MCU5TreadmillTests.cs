using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Embedded.Tests.Xdop;
using XDOP.Core;
using XDOP.Level1;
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
        /// <summary>
        /// The measures (2), direct control (4) and flash update (9) services under the indices and
        /// descriptions the program's texts give them.
        /// </summary>
        private const string Measures = "0:=2\r\n1:=urn:schemas-galdevia-org:service:TreadmillMeasures:1\r\n2:=urn:schemas-galdevia-org:serviceId:Measures\r\n3:=uuid:01a81afd-1f3a-4027-8b86-83f871daa1cf\r\n4:=1\r\n5:=2\r\n6:=\r\n 0:=0\r\n 1:=SetEventMask\r\n 2:=\r\n  0:=0\r\n  1:=eventMask\r\n  2:=in\r\n  5:=bin.hex\r\n 0:=1\r\n 1:=ResetTime\r\n 0:=2\r\n 1:=SetTime\r\n 2:=\r\n  0:=0\r\n  1:=hrs\r\n  2:=in\r\n  5:=ui1\r\n  0:=1\r\n  1:=min\r\n  2:=in\r\n  5:=ui1\r\n  0:=2\r\n  1:=sec\r\n  2:=in\r\n  5:=ui1\r\n 0:=3\r\n 1:=ResetDistance\r\n 0:=4\r\n 1:=SetDistance\r\n 2:=\r\n  0:=0\r\n  1:=distance\r\n  2:=in\r\n  5:=r4\r\n 0:=5\r\n 1:=ResetEnergy\r\n 0:=6\r\n 1:=SetHeartRate\r\n 2:=\r\n  0:=0\r\n  1:=heartRate\r\n  2:=in\r\n  5:=ui1\r\n7:=\r\n 0:=0\r\n 1:=Time\r\n 2:=ui4\r\n 4:=QE\r\n 0:=1\r\n 1:=Distance\r\n 2:=r4\r\n 4:=QE\r\n 0:=2\r\n 1:=Speed\r\n 2:=r4\r\n 4:=QE\r\n 0:=3\r\n 1:=Grade\r\n 2:=r4\r\n 4:=QE\r\n 0:=4\r\n 1:=HeartRate\r\n 2:=ui1\r\n 4:=QE\r\n 0:=5\r\n 1:=Power\r\n 2:=r4\r\n 4:=QE\r\n 0:=6\r\n 1:=Energy\r\n 2:=r4\r\n 4:=QE\r\n 0:=7\r\n 1:=MET\r\n 2:=r4\r\n 4:=QE\r\n";
        /// <summary>
        /// Key 0 of each description holds its service index: 4 here, 9 for FlashUpdate. It must
        /// equal its key in the services dictionary built in Link.
        /// </summary>
        private const string DirectControl = "0:=4\r\n1:=urn:schemas-galdevia-org:service:TreadmillDirectControl:1\r\n2:=urn:schemas-galdevia-org:serviceId:DirectControl\r\n3:=uuid:c77a05c3-54cf-4dba-af5b-d3de1cb39720\r\n4:=1\r\n5:=1\r\n6:=\r\n 0:=0\r\n 1:=GetDriveStatus\r\n 2:=\r\n  0:=0\r\n  1:=driveStatus\r\n  2:=out\r\n  4:=DriveStatus\r\n  0:=1\r\n  1:=actualSpeed\r\n  2:=out\r\n  4:=ActualSpeed\r\n  0:=2\r\n  1:=finalSpeed\r\n  2:=out\r\n  4:=FinalSpeed\r\n  0:=3\r\n  1:=acceleration\r\n  2:=out\r\n  4:=Acceleration\r\n 0:=1\r\n 1:=GetElevatorStatus\r\n 2:=\r\n  0:=0\r\n  1:=elevatorStatus\r\n  2:=out\r\n  4:=ElevatorStatus\r\n  0:=1\r\n  1:=actualGrade\r\n  2:=out\r\n  4:=ActualGrade\r\n  0:=2\r\n  1:=finalGrade\r\n  2:=out\r\n  4:=FinalGrade\r\n 0:=2\r\n 1:=SetDriveSpeed\r\n 2:=\r\n  0:=0\r\n  1:=speed\r\n  2:=in\r\n  4:=FinalSpeed\r\n  0:=1\r\n  1:=accelIndex\r\n  2:=in\r\n  5:=ui1\r\n  0:=2\r\n  1:=acceleration\r\n  2:=in\r\n  4:=Acceleration\r\n 0:=3\r\n 1:=SetElevatorGrade\r\n 2:=\r\n  0:=0\r\n  1:=grade\r\n  2:=in\r\n  4:=FinalGrade\r\n 0:=4\r\n 1:=GetDriveSpeedRange\r\n 2:=\r\n  0:=0\r\n  1:=minSpeed\r\n  2:=out\r\n  5:=r4\r\n  0:=1\r\n  1:=maxSpeed\r\n  2:=out\r\n  5:=r4\r\n 0:=5\r\n 1:=GetDriveAccelDecelRange\r\n 2:=\r\n  0:=0\r\n  1:=minIndex\r\n  2:=out\r\n  5:=ui1\r\n  0:=1\r\n  1:=maxIndex\r\n  2:=out\r\n  5:=ui1\r\n  0:=2\r\n  1:=minValue\r\n  2:=out\r\n  5:=r4\r\n  0:=3\r\n  1:=maxValue\r\n  2:=out\r\n  5:=r4\r\n 0:=6\r\n 1:=GetElevatorGradeRange\r\n 2:=\r\n  0:=0\r\n  1:=minGrade\r\n  2:=out\r\n  5:=r4\r\n  0:=1\r\n  1:=maxGrade\r\n  2:=out\r\n  5:=r4\r\n7:=\r\n 0:=0\r\n 1:=Acceleration\r\n 2:=r4\r\n 4:=QE\r\n 0:=1\r\n 1:=ActualGrade\r\n 2:=r4\r\n 4:=QE\r\n 0:=2\r\n 1:=ActualSpeed\r\n 2:=r4\r\n 4:=QE\r\n 0:=3\r\n 1:=DriveStatus\r\n 2:=ui1\r\n 4:=QE\r\n 0:=4\r\n 1:=ElevatorStatus\r\n 2:=ui1\r\n 4:=QE\r\n 0:=5\r\n 1:=FinalGrade\r\n 2:=r4\r\n 4:=QE\r\n 0:=6\r\n 1:=FinalSpeed\r\n 2:=r4\r\n 4:=QE\r\n";
        private const string FlashUpdate = "0:=9\r\n1:=urn:schemas-galdevia-org:service:MCU5FlashUpdate:1\r\n2:=urn:schemas-galdevia-org:serviceId:MCU5FlashUpdate\r\n3:=uuid:3a50dbfe-3377-11dc-8314-0800200c9a66\r\n4:=1\r\n5:=1\r\n6:=\r\n 0:=0\r\n 1:=GetFirmwareVersion\r\n 2:=\r\n  0:=0\r\n  1:=version\r\n  2:=out\r\n  5:=string\r\n 0:=1\r\n 1:=GetDefaultType\r\n 2:=\r\n  0:=0\r\n  1:=type\r\n  2:=out\r\n  5:=ui1\r\n  0:=1\r\n  1:=subType\r\n  2:=out\r\n  5:=ui1\r\n 0:=2\r\n 1:=ShowUpdateScreen\r\n 0:=3\r\n 1:=WriteBuffer\r\n 2:=\r\n  0:=0\r\n  1:=page128Idx\r\n  2:=in\r\n  5:=ui2\r\n  0:=1\r\n  1:=packet\r\n  2:=in\r\n  5:=bin.base64\r\n  0:=2\r\n  1:=key1\r\n  2:=in\r\n  5:=ui1\r\n  0:=3\r\n  1:=key2\r\n  2:=in\r\n  5:=ui1\r\n  0:=4\r\n  1:=error\r\n  2:=out\r\n  5:=ui1\r\n 0:=4\r\n 1:=ReadBuffer\r\n 2:=\r\n  0:=0\r\n  1:=page128Idx\r\n  2:=in\r\n  5:=ui2\r\n  0:=1\r\n  1:=key1\r\n  2:=in\r\n  5:=ui1\r\n  0:=2\r\n  1:=key2\r\n  2:=in\r\n  5:=ui1\r\n  0:=3\r\n  1:=packet\r\n  2:=out\r\n  5:=bin.base64\r\n 0:=5\r\n 1:=StartUpdate\r\n 2:=\r\n  0:=0\r\n  1:=key1\r\n  2:=in\r\n  5:=ui1\r\n  0:=1\r\n  1:=key2\r\n  2:=in\r\n  5:=ui1\r\n 0:=6\r\n 1:=SoftReset\r\n7:=\r\n 0:=0\r\n 1:=UpdatePageCountdown\r\n 2:=ui2\r\n 3:=0\r\n 4:=QE\r\n";

        /// <summary>
        /// Served device and connected wrapper, built once per test class. DriveSpeedArgs and Pages
        /// therefore carry over from one test to the next.
        /// </summary>
        public class Link : IDisposable
        {
            internal DescribedDevice Device;
            public MCU5Treadmill Treadmill = new MCU5Treadmill();
            /// <summary>
            /// The in arguments of the last SetDriveSpeed, as sent, and the flash pages written.
            /// </summary>
            public List<string> DriveSpeedArgs;
            /// <summary>
            /// Keyed by page index. Writing the same index again replaces the stored page.
            /// </summary>
            public Dictionary<ushort, byte[]> Pages = new Dictionary<ushort, byte[]>();

            public Link()
            {
                // The keys must equal the index each description carries under its key 0.
                Dictionary<int, string> services = new Dictionary<int, string> { { 2, Measures }, { 4, DirectControl }, { 9, FlashUpdate } };
                // Keys 0 to 3 of each service, one level down.
                string serviceList = string.Concat(services.Values.Select(d => " " + string.Join("\r\n ", d.Split("\r\n"), 0, 4) + "\r\n"));
                TCPTransport client;
                // The device type comes from MCU5Treadmill.ClassDeviceType, so the wrapper accepts
                // the device. The service list is appended as the last part of the device
                // description.
                Device = DescribedDevice.Start("0:=simple\r\n1:=1\r\n2:=0\r\n4:=\r\n 0:=0\r\n 1:=" + MCU5Treadmill.ClassDeviceType + "\r\n 2:=uuid:f1daec20-583c-11db-b0de-010026020182\r\n",
                    "0:=0\r\n1:=" + MCU5Treadmill.ClassDeviceType + "\r\n2:=uuid:f1daec20-583c-11db-b0de-010026020182\r\n3:=Running machine\r\n4:=Tests\r\n5:=\r\n6:=\r\n7:=\r\n8:=\r\n9:=\r\n10:=\r\n11:=\r\n12:=\r\n" + serviceList,
                    services, out client);
                Device.OnAction = (service, action, inArgs, outArgs) =>
                {
                    // In service 4, action 2 is SetDriveSpeed and action 4 is GetDriveSpeedRange,
                    // which always answers -5.00 and 25.00.
                    if (service == 4 && action == 2)
                        DriveSpeedArgs = inArgs.ConvertAll(a => a.Index + "=" + a.Value.GetValueAsString);
                    else if (service == 4 && action == 4)
                        outArgs.AddRange(new[] { new Level1Argument(0, "-5.00"u8.ToArray()), new Level1Argument(1, "25.00"u8.ToArray()) });
                    else if (service == 9 && action == 3)
                    {
                        // WriteBuffer takes the page index in argument 0 and the base64 packet in
                        // argument 1; key1 and key2 are not looked at. ReadBuffer answers out
                        // argument 3 with the stored page, re-encoded as base64.
                        Pages[ushort.Parse(inArgs[0].Value.GetValueAsString)] = Convert.FromBase64String(inArgs[1].Value.GetValueAsString);
                        outArgs.Add(new Level1Argument(4, "0"u8.ToArray()));
                    }
                    else if (service == 9 && action == 4)
                        outArgs.Add(new Level1Argument(3, Encoding.ASCII.GetBytes(Convert.ToBase64String(Pages[ushort.Parse(inArgs[0].Value.GetValueAsString)]))));
                };
                // Connect comes last so OnAction is already in place for any call the wrapper
                // makes.
                Treadmill.Connect(client, new ProtocolOptions());
            }

            public T Service<T>(string serviceType)
            {
                return (T)Treadmill.Services.Single(s => s.ServiceType == serviceType);
            }

            /// <summary>
            /// The wrapper goes first, so it is not left on a link whose served end has stopped.
            /// </summary>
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
        public void ConnectWrapsEachServiceOfTheTreadmill()
        {
            Assert.Equal(ConnectionStatus.ConnectionStatusFlag.Connected, link.Treadmill.ConnectionStatus.Status);
            // Ordered by name, so the check does not depend on the order of Services.
            Assert.Equal(new[] { typeof(MCU5FlashUpdate), typeof(TreadmillDirectControl), typeof(TreadmillMeasures) },
                link.Treadmill.Services.Select(s => s.GetType()).OrderBy(t => t.Name));
            Assert.Equal("urn:schemas-galdevia-org:serviceId:DirectControl", link.Service<ISTreadmillDirectControl>(TreadmillDirectControl.CodeGeneratorServiceType).ServiceId);
        }

        [Fact]
        public void DriveSpeedReachesTheDeviceAndItsSpeedRangeComesBack()
        {
            ISTreadmillDirectControl directControl = link.Service<ISTreadmillDirectControl>(TreadmillDirectControl.CodeGeneratorServiceType);
            directControl.SetDriveSpeed(2.5f, 0, 0.75f);
            // The ui1 accelIndex 0 goes out as "0". The floats go out with two decimals.
            Assert.Equal(new[] { "0=2.50", "1=0", "2=0.75" }, link.DriveSpeedArgs);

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
            // Service 2, variable 4 is HeartRate (ui1).
            link.Device.SendEvent(2, 4, "72");
            Assert.True(arrived.Wait(5000));
            Assert.Equal(72, received);

            byte late = 0;
            OnChangeTreadmillMeasuresHeartRate second = value => late = value;
            // The late handler is given the stored 72 during the add, with no event sent.
            measures.HeartRateChanged += second;
            Assert.Equal(72, late);
            // Both handlers are removed because the fixture is shared. Otherwise heart rate events
            // in other tests would still reach them.
            measures.HeartRateChanged -= first;
            measures.HeartRateChanged -= second;
        }

        [Fact]
        public void FlashPageWrittenIsReadBack()
        {
            ISMCU5FlashUpdate update = link.Service<ISMCU5FlashUpdate>(MCU5FlashUpdate.CodeGeneratorServiceType);
            // The page is 129 bytes, not a round 128. Each byte is i * 7 cut to eight bits: for
            // example, i = 40 gives 280, stored as 24.
            byte[] page = Enumerable.Range(0, 129).Select(i => (byte)(i * 7)).ToArray();
            // Error starts at 9, so the check for 0 shows the device's answer was written back.
            byte error = 9;
            update.WriteBuffer(6, page, 17, 42, ref error);
            Assert.Equal(0, error);
            Assert.Equal(page, link.Pages[6]);

            byte[] read = new byte[0];
            // The device picks the page by index alone. The keys 17 and 42 are only passed along.
            update.ReadBuffer(6, 17, 42, ref read);
            Assert.Equal(page, read);
        }
    }
}
