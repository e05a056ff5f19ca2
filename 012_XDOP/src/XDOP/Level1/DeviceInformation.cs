/*
 * Holds a device type and a unique device identifier given at construction and exposes both
 * read-only; no code here changes them afterwards.
 */
using System;

namespace XDOP.Level1
{
    public class DeviceInformation : IDeviceInformation
    {
        private string MyUDN;
        private string MyDeviceType;

        public DeviceInformation(String deviceType, String udn)
        {
            MyDeviceType = deviceType;
            MyUDN = udn;
        }

        public String DeviceType
        {
            get
            {
                return MyDeviceType;
            }
        }

        public String UDN
        {
            get
            {
                return MyUDN;
            }
        }
    }
}
