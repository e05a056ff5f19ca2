using System.Collections.Generic;
using XDOP.Core;
using XDOP.Core.Description;
using XDOP.Core.Exception;
using XDOP.Core.Messages;
using XDOP.Device;
using XDOP.Level1;
using XDOP.Transport;

namespace Embedded.Tests.Devices002
{
    /// <summary>
    /// A treadmill on DeviceCore numbered as the main program's device side numbers it: it serves
    /// the cached MCU6 V4 descriptions, takes SetSpeed (service 0, action 4) and GetChallenge
    /// (service 50, action 34), and sends ActualSpeed (service 0, variable 2).
    /// </summary>
    internal class TreadmillDevice : DeviceCore
    {
        private const string DeviceType = "urn:schemas-galdevia-org:device:MCU6Treadmill:1";
        private static readonly DataType Real8 = new DataType(SimpleType.dt_r8);

        public double Speed;
        public double Acceleration;

        public TreadmillDevice(ITransport transport) : base(transport) { }

        public void ChangeActualSpeed(double speed)
        {
            SendEventMessageToClient(0, 0, new List<UpdatedVariable> {
                new UpdatedVariable(new Level1Argument(2, DataType.ByteArrayFromValue(Real8, speed))) });
        }

        protected override void ProcessActionMessage(int actionindex, int serviceindex, List<Level1Argument> inargs, ref List<Level1Argument> outArgs)
        {
            if (serviceindex == 0 && actionindex == 4)
            {
                Speed = (double)DataType.ValueFromByteArray(Real8, inargs.Find(a => a.Index == 0).Value.RawValue);
                Acceleration = (double)DataType.ValueFromByteArray(Real8, inargs.Find(a => a.Index == 1).Value.RawValue);
                return;
            }
            if (serviceindex == 50 && actionindex == 34)
            {
                bool isTerminal = (bool)DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), inargs[0].Value.RawValue);
                outArgs.Add(new Level1Argument(0, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), isTerminal ? 4711 : 815)));
                return;
            }
            throw new XDOPDeviceException(new XDOPErrorCode(123, "unknown index"));
        }

        protected override void ProcessQueryMessage(int varIndex, int serviceindex, ref string result)
        {
            throw new XDOPDeviceException(new XDOPErrorCode(123, "unknown index"));
        }

        protected override void ProcessUpdateVariableMessage(int varIndex, int serviceindex, XDOPValue newValue) { }

        protected override string GetRootDescription()
        {
            return ((RootDescription)DescriptionCache.GetInstance.GetDescription(0, Description.DescriptionTypes.RootDescription, DeviceType)).OriginalMessage;
        }

        protected override string GetDeviceDescriptionString()
        {
            return ((DeviceDescription)DescriptionCache.GetInstance.GetDescription(0, Description.DescriptionTypes.DeviceDescription, DeviceType)).OriginalMessage;
        }

        protected override string GetServiceDescriptionString(int Serviceindex)
        {
            return ((ServiceDescription)DescriptionCache.GetInstance.GetDescription(Serviceindex, Description.DescriptionTypes.ServiceDescription, DeviceType)).OriginalMessage;
        }

        protected override int GetDeviceCount() { return 1; }

        protected override int GetServiceCount(int deviceIndex) { return 4; }
    }
}
