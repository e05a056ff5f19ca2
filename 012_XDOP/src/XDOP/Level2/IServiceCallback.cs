/*
 * Event delegate receiving the service, a variable name and a value.
 */
namespace XDOP.Level2
{
    public delegate void IServiceCallback(IService service, string varName, object value);
}
