namespace XDOP.Core.Exception
{
    /// <summary>
    /// Error codes carried by XDOPException; values are fixed numbers, not ordinal.
    /// </summary>
    public enum ErrorCodeEnum
    {
        DescriptionParsingError = 700,

        DetectedTransportError = 950,
        MessageStringError = 951,


        InternalError = 955,

        WrongMessageType = 966,
        WrongIndex = 967,
        DeviceError = 968,

        /// <summary>a device's answer to an invalid profile or parameter</summary>
        ERROR_DOP_INVALID_PROFILE_123 = 123,

        Unknown = 444
    }
}
