using System.Collections.Generic;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Device;
using XDOP.Level1;
using XDOP.Transport;

namespace Embedded.Tests.Devices008
{
    /// <summary>
    /// An MCU6-MSR controller on DeviceCore with the Control service: SetSpeed (action 0) and
    /// GetTotalUpTime (action 1).
    /// </summary>
    internal class MSRDevice : DeviceCore
    {
        private const string Type = "urn:schemas-galdevia-org:device:MCU6-MSR:1";
        private const string ServiceType = "urn:schemas-galdevia-org:service:InternalControl:1";
        private const string ServiceId = "urn:schemas-galdevia-org:serviceId:Control";

        public float Speed;
        public float Acceleration;
        public uint TotalUpTime;

        public MSRDevice(ITransport transport) : base(transport) { }

        protected override void ProcessActionMessage(int actionindex, int serviceindex, List<Level1Argument> inargs, ref List<Level1Argument> outArgs)
        {
            DataType real4 = new DataType(SimpleType.dt_r4);
            if (actionindex == 0)
            {
                Speed = (float)DataType.ValueFromByteArray(real4, inargs.Find(a => a.Index == 0).Value.RawValue);
                Acceleration = (float)DataType.ValueFromByteArray(real4, inargs.Find(a => a.Index == 1).Value.RawValue);
                return;
            }
            if (actionindex == 1)
            {
                outArgs.Add(new Level1Argument(0, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui4), TotalUpTime)));
                return;
            }
            throw new XDOPDeviceException(new XDOPErrorCode(123, "unknown index"));
        }

        protected override void ProcessQueryMessage(int varIndex, int serviceindex, ref string result) { }

        protected override void ProcessUpdateVariableMessage(int varIndex, int serviceindex, XDOPValue newValue) { }

        protected override string GetRootDescription()
        {
            return "0:descriptionType=simple\r\n1:majorVersion=1\r\n2:minorVersion=0\r\n4:rootDevice=\r\n" +
                " 0:X_DeviceIndex=0\r\n 1:deviceType=" + Type + "\r\n 2:UDN=uuid:msr-test\r\n";
        }

        protected override string GetDeviceDescriptionString()
        {
            return "0:X_DeviceIndex=0\r\n1:deviceType=" + Type + "\r\n2:UDN=uuid:msr-test\r\n3:friendlyName=MSR\r\n" +
                "4:manufacturer=Tests\r\n6:modelName=MSR\r\n12:serviceList=\r\n" +
                " 0:X_ServiceIndex=0\r\n 1:serviceType=" + ServiceType + "\r\n 2:serviceId=" + ServiceId + "\r\n";
        }

        protected override string GetServiceDescriptionString(int Serviceindex)
        {
            return "0:X_ServiceIndex=0\r\n1:serviceType=" + ServiceType + "\r\n2:serviceId=" + ServiceId + "\r\n" +
                "4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n" +
                " 0:X_ActionIndex=0\r\n 1:name=SetSpeed\r\n 2:argumentList=\r\n" +
                "  0:X_ArgumentIndex=0\r\n  1:name=speed\r\n  2:direction=in\r\n  5:dataType=r4\r\n" +
                "  0:X_ArgumentIndex=1\r\n  1:name=acceleration\r\n  2:direction=in\r\n  5:dataType=r4\r\n" +
                " 0:X_ActionIndex=1\r\n 1:name=GetTotalUpTime\r\n 2:argumentList=\r\n" +
                "  0:X_ArgumentIndex=0\r\n  1:name=totalUpTime\r\n  2:direction=out\r\n  5:dataType=ui4\r\n";
        }

        protected override int GetDeviceCount() { return 1; }

        protected override int GetServiceCount(int deviceIndex) { return 1; }
    }
}
