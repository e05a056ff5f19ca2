/*
 * Parses a root description message into a RootDescription holding the description type, the
 * version strings, an optional maximum request length and one root device. FromString strips a
 * single leading line break, then checks each line's level, index and optional comment name in a
 * fixed order, and reads the device from three level 1 lines under the rootDevice header. Lines
 * after the device's UDN are never read. Failures come out as XDOPException.
 */
using System;

namespace XDOP.Core.Description
{
    public class RootDescription : Description
    {
        /// <summary>
        /// A read-only value holding one device entry: its numeric index, type and UDN, set only by
        /// the constructor.
        /// </summary>
        public struct Device
        {
            private int MyDeviceIndex;
            private string MyDeviceType;
            private string MyUDN;


            public int DeviceIndex
            {
                get
                {
                    return MyDeviceIndex;
                }
            }

            public string DeviceType
            {
                get
                {
                    return MyDeviceType;
                }
            }

            public string UDN
            {
                get
                {
                    return MyUDN;
                }
            }

            public Device(int x_DeviceIndex, String deviceType, string udn)
            {
                this.MyDeviceType = deviceType;
                this.MyDeviceIndex = x_DeviceIndex;
                this.MyUDN = udn;
            }
        }

        /// <summary>
        /// Kept as strings exactly as parsed. MyMaxRequestLength is "" when its optional line is
        /// absent.
        /// </summary>
        private string MyMaxRequestLength;
        private string MyDescriptionType;
        private string MyMajorVersion;
        private string MyMinorVersion;
        private System.Collections.Generic.List<Device> MydeviceList;
        /// <summary>
        /// Holds the caller's message exactly as passed, including any leading line break that
        /// FromString removed before parsing.
        /// </summary>
        public string OriginalMessage;

        public string MaxRequestLength
        {
            get
            {
                return MyMaxRequestLength;
            }
        }        

        public string DescriptionType
        {
            get
            {
                return MyDescriptionType;
            }
        }

        public string MajorVersion
        {
            get
            {
                return MyMajorVersion;
            }
        }

        public string MinorVersion
        {
            get
            {
                return MyMinorVersion;
            }
        }

        /// <summary>
        /// When the object is built by FromString, this list holds exactly one device.
        /// </summary>
        public System.Collections.Generic.List<Device> DeviceList
        {
            get
            {
                return MydeviceList;
            }
        }
       
        
        /// <summary>
        /// Required level 0 lines are indices 0, 1, 2 and 4, with index 3 optional. The rootDevice
        /// header at index 4 is followed by level 1 lines at indices 0, 1 and 2. A missing comment
        /// name is accepted, but a different name throws.
        /// </summary>
        public static Description FromString(string rmessage)
        {
            string message=rmessage;
            try
            {
                Description.DescriptionLine line;
                // Removes one leading "\r\n", or else one leading "\n" or "\r", using ordinal
                // comparison so that culture rules do not affect the match.
                if (message.StartsWith("\r\n", StringComparison.Ordinal))
                    message = message.Substring(2);
                else if (message.StartsWith("\n", StringComparison.Ordinal) || message.StartsWith("\r", StringComparison.Ordinal))
                    message = message.Substring(1);
                System.IO.StringReader reader = new System.IO.StringReader(message);
                var descriptionType = "";
                var majorVersion = "";
                var minorVersion = "";
                var maxRequestLength = "";
                var deviceIndex = "-1";
                var deviceType = "";
                var udn = "";
                System.Collections.Generic.List<Device> devices = new System.Collections.Generic.List<Device>();
                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 0 || line.Index != 0)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "descriptionType")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'descriptionType' but was '" + line.Comment + "'");
                descriptionType = line.Value;

                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 0 || line.Index != 1)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "majorVersion")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'majorVersion' but was '" + line.Comment + "'");
                majorVersion = line.Value;
                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 0 || line.Index != 2)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "minorVersion")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'minorVersion' but was '" + line.Comment + "'");
                minorVersion = line.Value;

                //Optional line
                line = new DescriptionLine(reader.ReadLine());
                // If index 3 is present, its value becomes maxRequestLength and the next line is
                // read. Otherwise the current line is kept and must be index 4.
                if (line.Level == 0  && line.Index==3)
                {
                    if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "maxRequestLength")
                        throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'maxRequestLength' but was '" + line.Comment + "'");
                    maxRequestLength = line.Value;
                    line = new DescriptionLine(reader.ReadLine());
                }
                if (line.Level != 0 || line.Index != 4)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "rootDevice")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'rootDevice' but was '" + line.Comment + "'");
                // The header line must have no value; only its three child lines carry data.
                if (!String.IsNullOrEmpty(line.Value))
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "deviceList item mustn't have a value");
                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 1 || line.Index != 0)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "X_DeviceIndex")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'X_DeviceIndex' but was '" + line.Comment + "'");
                deviceIndex = line.Value;

                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 1 || line.Index != 1)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "deviceType")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'deviceType' but was '" + line.Comment + "'");
                deviceType = line.Value;

                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 1 || line.Index != 2)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "UDN")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'UDN' but was '" + line.Comment + "'");
                udn = line.Value;


                // Int32.Parse throws on a non-numeric or out-of-range index, and the catch below
                // wraps that exception.
                Device device = new Device(Int32.Parse(deviceIndex), deviceType, udn);
                devices.Add(device);
                // Anything after the UDN line is ignored, so a message can yield only one device.
                // The untouched rmessage is stored, not the stripped copy.
                return new RootDescription(descriptionType, majorVersion, minorVersion, maxRequestLength,devices,rmessage);
            }
            catch(System.Exception ex)
            {
                // XDOPExceptions pass through unchanged. Other exceptions are wrapped with an
                // empty message string, and the caught exception is handed to the XDOPException
                // constructor.
                if (ex is Exception.XDOPException)
                    throw;
                else
                    throw new Exception.XDOPException("", ex);
            
            }
        }

        private RootDescription(string descriptionType,string majorVersion,string minorversion,string maxRequestLength,System.Collections.Generic.List<Device> devices,string message)
        {
            OriginalMessage = message;
            MyDescriptionType = descriptionType;
            MyMajorVersion = majorVersion;
            MyMinorVersion = minorversion;
            MyMaxRequestLength = maxRequestLength;
            MydeviceList = devices;
        }
    }
}
