/*
 * Non-generic service collection with a count and lookup by service id string.
 */
using System.Collections;

namespace XDOP.Level2
{
    public interface IServices : IEnumerable
    {
        IService this[string bstrServiceId] { get; }
        new IEnumerator GetEnumerator();
        int Count { get; }
    }
}
