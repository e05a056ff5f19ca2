using System;
using System.Runtime.Serialization;

namespace XDOP.Core.Exception
{
    /// <summary>
    /// DeviceErrorException combines a device specific error code with the XDOP error of XDOP.Core.Exception.ErrorCodeEnum
    /// </summary>
    [Serializable]
    public class DeviceErrorException : XDOP.Core.Exception.XDOPException
    {
        /// <summary>
        /// Zero is the code for exceptions built without a device error.
        /// </summary>
        private int deviceErrorCode = 0;
        /// <summary>
        /// device specific error code
        /// </summary>
        public Int32 DeviceErrorCode
        {
            get { return deviceErrorCode; }
            set { deviceErrorCode = value; }
        }
        /// <summary>
        /// DeviceErrorException constructor taking a device error code and an XDOP error code
        /// </summary>
        /// <param name="deviceError">Error code</param>
        /// <param name="code">XDOP error code</param>
        public DeviceErrorException(int deviceError, XDOPErrorCode code)
            : base(code)
        {
             // The device code is carried next to the XDOP error code, not in place of it.
             DeviceErrorCode = deviceError;
        }
        /// <summary>
        /// DeviceErrorException constructor providing members values with parameters inserted as arguments
        /// </summary>
        /// <param name="deviceError">Device error code</param>
        /// <param name="errorCode">DOP Error</param>
        /// <param name="description">Error Description</param>
        public DeviceErrorException(int deviceError, ErrorCodeEnum errorCode,
                                     string description)
            : base (errorCode, description)
        {
            DeviceErrorCode = deviceError;
        }

        /// <summary>
        /// simple DeviceErrorException constructor carrying just the exception string and an exception
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        public DeviceErrorException(string s, System.Exception e) : base(s, e)
        {
        }
        /// <summary>
        /// simple DeviceErrorException constructor carrying just an exception string
        /// </summary>
        /// <param name="error"></param>
        public DeviceErrorException(string error) : base(error)
        {
        }
        /// <summary>
        /// simple DeviceErrorException
        /// </summary>
        public DeviceErrorException() : base()
        {
            // Kept at zero so a default instance reports no device error.
            DeviceErrorCode = 0;
        }

        /// <summary>
        /// Only base data is written; DeviceErrorCode is not added to the serialization info, so it
        /// is not carried through serialization.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info,context);
        }
    } // End class XDOP.Core.Exception.DeviceErrorException
} // End namespace XDOP.Core.Exception
