using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using XDOP.Core;
using XDOP.Core.Messages;
using XDOP.Device;
using XDOP.Level1;
using XDOP.Transport;
using Xunit;

namespace Embedded.Tests.MCU5
{
    /// <summary>
    /// An MCU5 treadmill for the tests, on the XDOP core's DeviceCore: it serves the treadmill's
    /// measures (2), direct control (4) and flash update (9) services under the indices and
    /// descriptions the program's texts give them, keeps the drive speed it is sent and the flash
    /// pages written to it, and reports heart rates as events.
    /// </summary>
    internal class MCU5TestDevice : DeviceCore
    {
        private const string Measures = "0:=2\r\n1:=urn:schemas-galdevia-org:service:TreadmillMeasures:1\r\n2:=urn:schemas-galdevia-org:serviceId:Measures\r\n3:=uuid:01a81afd-1f3a-4027-8b86-83f871daa1cf\r\n4:=1\r\n5:=2\r\n6:=\r\n 0:=0\r\n 1:=SetEventMask\r\n 2:=\r\n  0:=0\r\n  1:=eventMask\r\n  2:=in\r\n  5:=bin.hex\r\n 0:=1\r\n 1:=ResetTime\r\n 0:=2\r\n 1:=SetTime\r\n 2:=\r\n  0:=0\r\n  1:=hrs\r\n  2:=in\r\n  5:=ui1\r\n  0:=1\r\n  1:=min\r\n  2:=in\r\n  5:=ui1\r\n  0:=2\r\n  1:=sec\r\n  2:=in\r\n  5:=ui1\r\n 0:=3\r\n 1:=ResetDistance\r\n 0:=4\r\n 1:=SetDistance\r\n 2:=\r\n  0:=0\r\n  1:=distance\r\n  2:=in\r\n  5:=r4\r\n 0:=5\r\n 1:=ResetEnergy\r\n 0:=6\r\n 1:=SetHeartRate\r\n 2:=\r\n  0:=0\r\n  1:=heartRate\r\n  2:=in\r\n  5:=ui1\r\n7:=\r\n 0:=0\r\n 1:=Time\r\n 2:=ui4\r\n 4:=QE\r\n 0:=1\r\n 1:=Distance\r\n 2:=r4\r\n 4:=QE\r\n 0:=2\r\n 1:=Speed\r\n 2:=r4\r\n 4:=QE\r\n 0:=3\r\n 1:=Grade\r\n 2:=r4\r\n 4:=QE\r\n 0:=4\r\n 1:=HeartRate\r\n 2:=ui1\r\n 4:=QE\r\n 0:=5\r\n 1:=Power\r\n 2:=r4\r\n 4:=QE\r\n 0:=6\r\n 1:=Energy\r\n 2:=r4\r\n 4:=QE\r\n 0:=7\r\n 1:=MET\r\n 2:=r4\r\n 4:=QE\r\n";
        private const string DirectControl = "0:=4\r\n1:=urn:schemas-galdevia-org:service:TreadmillDirectControl:1\r\n2:=urn:schemas-galdevia-org:serviceId:DirectControl\r\n3:=uuid:c77a05c3-54cf-4dba-af5b-d3de1cb39720\r\n4:=1\r\n5:=1\r\n6:=\r\n 0:=0\r\n 1:=GetDriveStatus\r\n 2:=\r\n  0:=0\r\n  1:=driveStatus\r\n  2:=out\r\n  4:=DriveStatus\r\n  0:=1\r\n  1:=actualSpeed\r\n  2:=out\r\n  4:=ActualSpeed\r\n  0:=2\r\n  1:=finalSpeed\r\n  2:=out\r\n  4:=FinalSpeed\r\n  0:=3\r\n  1:=acceleration\r\n  2:=out\r\n  4:=Acceleration\r\n 0:=1\r\n 1:=GetElevatorStatus\r\n 2:=\r\n  0:=0\r\n  1:=elevatorStatus\r\n  2:=out\r\n  4:=ElevatorStatus\r\n  0:=1\r\n  1:=actualGrade\r\n  2:=out\r\n  4:=ActualGrade\r\n  0:=2\r\n  1:=finalGrade\r\n  2:=out\r\n  4:=FinalGrade\r\n 0:=2\r\n 1:=SetDriveSpeed\r\n 2:=\r\n  0:=0\r\n  1:=speed\r\n  2:=in\r\n  4:=FinalSpeed\r\n  0:=1\r\n  1:=accelIndex\r\n  2:=in\r\n  5:=ui1\r\n  0:=2\r\n  1:=acceleration\r\n  2:=in\r\n  4:=Acceleration\r\n 0:=3\r\n 1:=SetElevatorGrade\r\n 2:=\r\n  0:=0\r\n  1:=grade\r\n  2:=in\r\n  4:=FinalGrade\r\n 0:=4\r\n 1:=GetDriveSpeedRange\r\n 2:=\r\n  0:=0\r\n  1:=minSpeed\r\n  2:=out\r\n  5:=r4\r\n  0:=1\r\n  1:=maxSpeed\r\n  2:=out\r\n  5:=r4\r\n 0:=5\r\n 1:=GetDriveAccelDecelRange\r\n 2:=\r\n  0:=0\r\n  1:=minIndex\r\n  2:=out\r\n  5:=ui1\r\n  0:=1\r\n  1:=maxIndex\r\n  2:=out\r\n  5:=ui1\r\n  0:=2\r\n  1:=minValue\r\n  2:=out\r\n  5:=r4\r\n  0:=3\r\n  1:=maxValue\r\n  2:=out\r\n  5:=r4\r\n 0:=6\r\n 1:=GetElevatorGradeRange\r\n 2:=\r\n  0:=0\r\n  1:=minGrade\r\n  2:=out\r\n  5:=r4\r\n  0:=1\r\n  1:=maxGrade\r\n  2:=out\r\n  5:=r4\r\n7:=\r\n 0:=0\r\n 1:=Acceleration\r\n 2:=r4\r\n 4:=QE\r\n 0:=1\r\n 1:=ActualGrade\r\n 2:=r4\r\n 4:=QE\r\n 0:=2\r\n 1:=ActualSpeed\r\n 2:=r4\r\n 4:=QE\r\n 0:=3\r\n 1:=DriveStatus\r\n 2:=ui1\r\n 4:=QE\r\n 0:=4\r\n 1:=ElevatorStatus\r\n 2:=ui1\r\n 4:=QE\r\n 0:=5\r\n 1:=FinalGrade\r\n 2:=r4\r\n 4:=QE\r\n 0:=6\r\n 1:=FinalSpeed\r\n 2:=r4\r\n 4:=QE\r\n";
        private const string FlashUpdate = "0:=9\r\n1:=urn:schemas-galdevia-org:service:MCU5FlashUpdate:1\r\n2:=urn:schemas-galdevia-org:serviceId:MCU5FlashUpdate\r\n3:=uuid:3a50dbfe-3377-11dc-8314-0800200c9a66\r\n4:=1\r\n5:=1\r\n6:=\r\n 0:=0\r\n 1:=GetFirmwareVersion\r\n 2:=\r\n  0:=0\r\n  1:=version\r\n  2:=out\r\n  5:=string\r\n 0:=1\r\n 1:=GetDefaultType\r\n 2:=\r\n  0:=0\r\n  1:=type\r\n  2:=out\r\n  5:=ui1\r\n  0:=1\r\n  1:=subType\r\n  2:=out\r\n  5:=ui1\r\n 0:=2\r\n 1:=ShowUpdateScreen\r\n 0:=3\r\n 1:=WriteBuffer\r\n 2:=\r\n  0:=0\r\n  1:=page128Idx\r\n  2:=in\r\n  5:=ui2\r\n  0:=1\r\n  1:=packet\r\n  2:=in\r\n  5:=bin.base64\r\n  0:=2\r\n  1:=key1\r\n  2:=in\r\n  5:=ui1\r\n  0:=3\r\n  1:=key2\r\n  2:=in\r\n  5:=ui1\r\n  0:=4\r\n  1:=error\r\n  2:=out\r\n  5:=ui1\r\n 0:=4\r\n 1:=ReadBuffer\r\n 2:=\r\n  0:=0\r\n  1:=page128Idx\r\n  2:=in\r\n  5:=ui2\r\n  0:=1\r\n  1:=key1\r\n  2:=in\r\n  5:=ui1\r\n  0:=2\r\n  1:=key2\r\n  2:=in\r\n  5:=ui1\r\n  0:=3\r\n  1:=packet\r\n  2:=out\r\n  5:=bin.base64\r\n 0:=5\r\n 1:=StartUpdate\r\n 2:=\r\n  0:=0\r\n  1:=key1\r\n  2:=in\r\n  5:=ui1\r\n  0:=1\r\n  1:=key2\r\n  2:=in\r\n  5:=ui1\r\n 0:=6\r\n 1:=SoftReset\r\n7:=\r\n 0:=0\r\n 1:=UpdatePageCountdown\r\n 2:=ui2\r\n 3:=0\r\n 4:=QE\r\n";
        private static readonly Dictionary<int, string> ServiceDescriptions = new Dictionary<int, string> { { 2, Measures }, { 4, DirectControl }, { 9, FlashUpdate } };

        private readonly string MyDeviceType;

        /// <summary>
        /// The in arguments of the last SetDriveSpeed, as sent.
        /// </summary>
        public List<string> DriveSpeedArgs;
        public Dictionary<ushort, byte[]> Pages = new Dictionary<ushort, byte[]>();

        private MCU5TestDevice(ITransport transport, string deviceType) : base(transport)
        {
            MyDeviceType = deviceType;
        }

        /// <summary>
        /// Accepts one loopback client and starts a device of the type on it; gives the client
        /// transport.
        /// </summary>
        public static MCU5TestDevice StartOnLoopback(string deviceType, out TCPTransport client)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                client = new TCPTransport(new TCPTransportParameter("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString()));
                Assert.True(client.Open());
                MCU5TestDevice device = new MCU5TestDevice(TCPServerTransport.StartAcceptNewConnection(listener, 5000), deviceType);
                Assert.True(device.Start(new ProtocolOptions()));
                return device;
            }
            finally
            {
                listener.Stop();
            }
        }

        public void ChangeHeartRate(byte heartRate)
        {
            SendEventMessageToClient(2, 0, new List<UpdatedVariable> {
                new UpdatedVariable(new Level1Argument(4, Encoding.UTF8.GetBytes(heartRate.ToString()))) });
        }

        protected override void ProcessActionMessage(int actionindex, int serviceindex, List<Level1Argument> inargs, ref List<Level1Argument> outArgs)
        {
            switch (serviceindex * 100 + actionindex)
            {
                case 402:
                    DriveSpeedArgs = inargs.ConvertAll(a => a.Index + "=" + a.Value.GetValueAsString);
                    break;
                case 404:
                    outArgs.Add(new Level1Argument(0, Encoding.UTF8.GetBytes("-5.00")));
                    outArgs.Add(new Level1Argument(1, Encoding.UTF8.GetBytes("25.00")));
                    break;
                case 903:
                    Pages[ushort.Parse(inargs[0].Value.GetValueAsString)] = Convert.FromBase64String(inargs[1].Value.GetValueAsString);
                    outArgs.Add(new Level1Argument(4, Encoding.UTF8.GetBytes("0")));
                    break;
                case 904:
                    outArgs.Add(new Level1Argument(3, Encoding.ASCII.GetBytes(Convert.ToBase64String(Pages[ushort.Parse(inargs[0].Value.GetValueAsString)]))));
                    break;
                default:
                    throw new NotSupportedException("action " + actionindex + " of service " + serviceindex);
            }
        }

        protected override void ProcessQueryMessage(int varIndex, int serviceindex, ref string result)
        {
            throw new NotSupportedException();
        }

        protected override void ProcessUpdateVariableMessage(int varIndex, int serviceindex, XDOPValue newValue)
        {
            throw new NotSupportedException();
        }

        protected override string GetRootDescription()
        {
            return "0:=simple\r\n1:=1\r\n2:=0\r\n4:=\r\n 0:=0\r\n 1:=" + MyDeviceType + "\r\n 2:=uuid:f1daec20-583c-11db-b0de-010026020182\r\n";
        }

        protected override string GetDeviceDescriptionString()
        {
            string services = "";
            foreach (string description in ServiceDescriptions.Values)
            {
                // Keys 0 to 3 of each service, one level down.
                services += " " + string.Join("\r\n ", description.Split("\r\n"), 0, 4) + "\r\n";
            }
            return "0:=0\r\n1:=" + MyDeviceType + "\r\n2:=uuid:f1daec20-583c-11db-b0de-010026020182\r\n3:=Running machine\r\n4:=Tests\r\n5:=\r\n6:=\r\n7:=\r\n8:=\r\n9:=\r\n10:=\r\n11:=\r\n12:=\r\n" + services;
        }

        protected override string GetServiceDescriptionString(int Serviceindex)
        {
            return ServiceDescriptions[Serviceindex];
        }

        protected override int GetDeviceCount() { return 1; }

        protected override int GetServiceCount(int deviceIndex) { return ServiceDescriptions.Count; }
    }
}
