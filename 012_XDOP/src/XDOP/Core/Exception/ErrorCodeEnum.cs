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

        Unknown = 444
    }
}
