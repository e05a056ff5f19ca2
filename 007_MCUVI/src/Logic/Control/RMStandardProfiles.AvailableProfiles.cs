
/*
 * Declares, inside the partial RMStandardProfiles class, a nested enum that gives each
 * preconfigured RM profile a fixed numeric identifier.
 */
namespace MCU_VI.Logic.Control
{
    public partial class RMStandardProfiles
    {
        /// <summary>
        /// Aufzählung aller vorkonfigurierten RM-Profile. Es werden fixe Zahlen verwendet, da diese Dokumentiert wurden und dort referenziert werden sollen.
        /// </summary>
        public enum AvailableProfiles
        {
            /// <summary>
            /// Zero is also the enum's default, so an unassigned AvailableProfiles field reads as
            /// EnduranceIntervalBeginner.
            /// </summary>
            EnduranceIntervalBeginner = 0,
            EnduranceIntervalStandard = 1,
            ProgressiveInterval = 2,
            /// <summary>
            /// The three WithElevation members repeat the order of values 0 to 2, each three
            /// higher.
            /// </summary>
            EnduranceIntervalBeginnerWithElevation = 3,
            EnduranceIntervalStandardWithElevation = 4,
            ProgressiveIntervalWithElevation = 5,
            HochfellnLauf = 6,
            PerturbationProfile = 7,
            HighAccelerationProfile = 8,
            Interval600m = 9,
            Interval500m = 10,
            Interval400m = 11,
            Interval300_600mPyramid = 12,
            Interval300_600m = 13,
            Interval300m = 14,
            WalkingProtocol = 15,
            ProfileVO02_10k = 16,
            ProfileVO02_11k = 17,
            ProfileVO02_12k = 18,
            ProfileVO02_14k = 19,
            /// <summary>
            /// The values run from 0 to 20 with no gaps, 21 members in all, so a new member
            /// appended here would take 21.
            /// </summary>
            ProfileSuperBalke = 20,

        }
    }
}
