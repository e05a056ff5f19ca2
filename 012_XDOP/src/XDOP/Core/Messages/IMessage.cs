namespace XDOP.Core.Messages
{
    /// <summary>
    /// A protocol message that can be turned into bytes for sending.
    /// </summary>
    public interface IMessage
    {
        byte[] GetBytes(bool sendDefaultIndices);
    }
    /// <summary>
    /// Each member's value is the ASCII code of its letter, so a byte can be cast to this enum
    /// directly.
    /// </summary>
    public enum KnownUpperChars
    {
        None = 0,
        A = 65, // (0x00000041) 
        C = 67, // (0x00000043) 
        D = 68, // (0x00000044) 
        E = 69, // (0x00000045) 
        F = 70, // (0x00000046) 
        I = 73, // (0x00000049) 
        O = 79, // (0x0000004f) 
        Q = 81, // (0x00000051) 
        R = 82, // (0x00000052) 
        S = 83, // (0x00000053) 
        U = 85, // (0x00000055) 
        X = 88, // (0x00000058) 
        Z = 90, // (0x0000005a) 
    }
}
