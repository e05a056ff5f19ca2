namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Interface to the MSR
    /// </summary>
    public partial class MSRInterface : IMSRInterface
    {
        /// <summary>
        /// Commands that can be sent to the MSR. No member has an explicit value, so each takes its
        /// declaration index: ABORTELEVATIONREFERENCE is 0 and NONE is 19. NONE is therefore not
        /// the default; an unassigned field or default(XDOPActionEnum) reads as
        /// ABORTELEVATIONREFERENCE. Inserting, removing or reordering a member shifts the numbers
        /// of every member after it, so anything that casts or stores these values must change with
        /// it.
        /// </summary>
        public enum XDOPActionEnum
        {
            /// <summary>
            /// Abort elevation reference
            /// </summary>
            ABORTELEVATIONREFERENCE,

            /// <summary>
            /// Beep
            /// </summary>
            BEEP,

            /// <summary>
            /// Continue session
            /// </summary>
            CONTINUESESSION,

            /// <summary>
            /// Decrement elevation
            /// </summary>
            DECREMENTELEVATION,

            /// <summary>
            /// Decrement speed
            /// </summary>
            DECREMENTSPEED,

            /// <summary>
            /// Hold elevation
            /// </summary>
            HOLDELEVATION,

            /// <summary>
            /// Hold speed
            /// </summary>
            HOLDSPEED,

            /// <summary>
            /// Set feedback lines
            /// </summary>
            SETFEEDBACKLINES,

            /// <summary>
            /// Increment elevation
            /// </summary>
            INCREMENTELEVATION,

            /// <summary>
            /// Increment speed
            /// </summary>
            INCREMENTSPEED,

            /// <summary>
            /// Set elevation
            /// </summary>
            SETELEVATION,

            /// <summary>
            /// Set elevation raw
            /// </summary>
            SETELEVATIONRAW,

            /// <summary>
            /// Set MSR option
            /// </summary>
            SETMSROPTION,

            /// <summary>
            /// Set speed
            /// </summary>
            SETSPEED,

            /// <summary>
            /// Start elevation reference
            /// </summary>
            STARTELEVATIONREFERENCE,

            /// <summary>
            /// Start session
            /// </summary>
            STARTSESSION,

            /// <summary>
            /// Stop belt
            /// </summary>
            STOPBELT,

            /// <summary>
            /// Stop session
            /// </summary>
            STOPSESSION,
            /// <summary>
            /// Reset quick stop - frozen
            /// </summary>
            RESETQUICKSTOPFROZEN,

            /// <summary>
            /// No action
            /// </summary>
            NONE,
        }
    }
}
