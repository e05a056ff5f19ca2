using XDOP.Level1;

namespace XDOP.Core.Messages
{
    /// <summary>
    /// One variable of an event message: its index and new value.
    /// </summary>
    public class UpdatedVariable
    {
        public Level1Argument NewValue { get; private set; }

        public UpdatedVariable(Level1Argument newValue)
        {
            NewValue = newValue;
        }
    }
}
