
namespace MCU_VI.Logic.Control
{
    public class ProfileStateChangedEventArgs : System.EventArgs
    {
        public ProfileState NewState, OldState;
        /// <summary>
        /// signalizes, if it was state or the profiel value which switched, while the state remained in running mode.
        /// </summary>
        public bool ProfileChanged;
        /// <summary>
        /// The constructor takes the old state first, while the field declaration lists NewState
        /// first. Keep callers in the constructor's order.
        /// </summary>
        public ProfileStateChangedEventArgs(ProfileState oldState, ProfileState newState, bool profileChanged = false)
        {
            ProfileChanged = profileChanged;
            NewState = newState;
            OldState = oldState;
        }
    }
}
