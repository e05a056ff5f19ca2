namespace XDOP.Core
{
    /// <summary>
    /// One element of a Struct value.
    /// </summary>
    public class StructElement
    {
    }
}
