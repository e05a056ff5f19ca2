namespace XDOP.Level1
{
    /// <summary>
    /// An argument or variable addressed by its index.
    /// </summary>
    public class Level1Argument
    {
        public int Index { get; private set; }
        public XDOPValue Value { get; private set; }

        public Level1Argument(int index, XDOPValue value)
        {
            Index = index;
            Value = value;
        }

        public Level1Argument(int index, byte[] value)
            : this(index, new XDOPValue(value))
        {
        }
    }
}
