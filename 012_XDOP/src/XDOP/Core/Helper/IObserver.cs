/*
 * Observer contract that receives string arguments and raw bytes on each update.
 */
namespace XDOP.Core.Helper
{
    public interface IObserver
    {
        void Update(string[] args, byte[] bytes);
    }
}
