/*
 * A transport that can also turn a serial break condition on or off.
 */
namespace Valvorix.OptoJump.Transport
{
    public interface ISerialTransport : ITransport
    {
        void SerialBreak(bool state);
    }
}
