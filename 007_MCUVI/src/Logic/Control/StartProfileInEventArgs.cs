/*
 * Bundles a profile, its mode, a countdown length and an auto position control flag for starting a
 * profile.
 */
using System;

namespace MCU_VI.Logic.Control
{
    public class StartProfileInEventArgs : EventArgs
    {
        public BasicProfile Profile;
        public byte CountDownSeconds;
        public ProfileMode Mode;
        public bool AutoPositionControl;

        /// <summary>
        /// The parameter order puts mode before seconds, unlike the field order, and
        /// CountDownSeconds ranges from 0 to 255.
        /// </summary>
        public StartProfileInEventArgs(BasicProfile profile, ProfileMode mode, byte countDownSecs, bool autoPositionControl)
        {
            Profile = profile;
            CountDownSeconds = countDownSecs;
            Mode = mode;
            AutoPositionControl = autoPositionControl;
        }
    }
}
