
/*
 * Passes one BasicProfileStep to handlers of step events.
 */
namespace MCU_VI.Logic.Control
{
    public class ProfileStepEventArgs : System.EventArgs
    {
        public BasicProfileStep Step;

        public ProfileStepEventArgs(BasicProfileStep step)
        {
            Step = step;
        }
    }
}
