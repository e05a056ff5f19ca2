/*
 * Builds the fixed ladder training profiles on demand: each call to GetProfile creates new name
 * and description dictionaries and a new step collection, fills them for the requested profile and
 * wraps them in a BasicProfile. Names and descriptions are keyed by the language codes "de" and
 * "en". Every step is an RMProfileStepStandard with a time interval, a speed in the mmin unit and
 * an acceleration of level 2, so the profiles differ only in step durations, phases and speeds.
 * Nothing is cached, so a caller may change a returned profile without affecting later calls.
 */
namespace MCU_VI.Logic.Control.Ladder
{
    using BaseUnits;
    using Control;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Predefined standard profiles to use on LadderType
    /// </summary>
    internal class LadderStandardProfiles
    {
        /// <summary>
        /// Private so no instance can be created; the profiles are reached only through the static
        /// GetProfile.
        /// </summary>
        private LadderStandardProfiles()
        {
        }

        /// <summary>
        /// Each member needs its own case in GetProfile; a member with no case makes GetProfile
        /// return null instead of throwing.
        /// </summary>
        public enum AvailableProfiles { Profile1, Profile2, Profile3 }

        /// <summary>
        /// Get a predefined profile
        /// </summary>
        /// <param name="profile">Profile to return</param>
        /// <returns>A copy of the requested profile</returns>
        public static BasicProfile GetProfile(AvailableProfiles profile)
        {
            // Stays null unless a case assigns it, which also covers an out-of-range value such as
            // (AvailableProfiles)5 cast from an integer.
            BasicProfile R = null;

            //Def: Name
            Dictionary<string, string> Name = new Dictionary<string, string>();

            //Def: Description
            Dictionary<string, string> Description = new Dictionary<string, string>();

            //Def: Steps
            ObservableCollection<BasicProfileStep> Steps = new ObservableCollection<BasicProfileStep>();

            // Each case adds to the three locals declared above and then builds the profile from
            // them. They are created fresh on every call, so no case sees another's entries, and
            // Dictionary.Add cannot meet a duplicate key as long as each case adds "de" and "en"
            // once.
            switch (profile)
            {
                //==============================================================================
                case AvailableProfiles.Profile1:
                    //Set Name
                    Name.Add("de", "Profil 1");
                    // The English entry sits beside the German one under its own key, so a lookup
                    // for any other language code finds nothing in this dictionary.
                    Name.Add("en", "Profile 1");

                    //Set Description
                    Description.Add("de", "??");
                    // Descriptions use the same two language keys as the names, so both
                    // dictionaries cover the same languages.
                    Description.Add("en", "??");

                    //Set Steps
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 240), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(6.5, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Profile 1 alternates short faster steps with longer recovery steps. After a
                    // 240 warmup at 6.5, six pairs of 30 at 9 and 180 at 6.5 follow, totalling 240
                    // + 6 × 210 = 1500 in the interval's time unit.
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Every step passes null in the same two argument positions and false in both
                    // boolean positions; only the duration, phase and speed change from step to
                    // step.
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.5, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.5, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.5, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.5, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.5, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // The last pair ends on a 180 recovery step at 6.5, so the profile finishes at
                    // its warmup speed.
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.5, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));



                    // ObservableCollection keeps insertion order, so the order of the Add calls
                    // above is the order of the steps in the profile. The two trailing strings are
                    // the same in every case.
                    R = new BasicProfile(Name, Description, Steps, "Meridian Labs", "2017");
                    //==============================================================================
                    break;

                // Profile 2 uses longer work and recovery steps: a 300 warmup at 7.2, then four
                // pairs of 180 at 9 and 120 at 7.2, totalling 300 + 4 × 300 = 1500, the same total
                // as Profile 1.
                case AvailableProfiles.Profile2:
                    //Definiotion
                    Name.Add("de", "Profil 2");
                    Name.Add("en", "Profile 2");



                    //Dfa
                    Description.Add("de", "??");
                    Description.Add("en", "??");



                    //Steps
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 300), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(7.2, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // The work speed of 9 matches Profile 1, while the recovery speed of 7.2 is
                    // this profile's warmup speed.
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(7.2, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(7.2, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(7.2, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // As in Profile 1, the final step returns to the warmup speed.
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(7.2, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // Built with the same trailing arguments as the other cases, so only the names
                    // and steps set in this case change the result.
                    R = new BasicProfile(Name, Description, Steps, "Meridian Labs", "2017");
                    break;
                //==============================================================================

                case AvailableProfiles.Profile3:
                    //Definiotion
                    Name.Add("de", "Profil 3");
                    Name.Add("en", "Profile 3");



                    //Dfa
                    Description.Add("de", "??");
                    Description.Add("en", "??");



                    //Steps
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 240), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(10.1, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // Profile 3 raises the peak speed and lowers it again. After a 240 warmup at
                    // 10.1, a 120 step at 11.5 is followed by 60 peaks at 13, 14.4, 13, 11.5 and
                    // 11.5, each separated by a recovery step at 10.1.
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11.5, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10.1, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // From here on the peaks last 60, half as long as the first peak, while each
                    // recovery step stays at 120.
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(13, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10.1, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // At 14.4 this is the highest speed in any of the three profiles, and it marks
                    // the top of the rise before the peaks step back down.
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(14.4, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10.1, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(13, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10.1, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // The rise and fall are not symmetric: after 13 the peaks drop to 11.5 and
                    // repeat that value instead of passing through 13 again.
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11.5, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10.1, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11.5, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // The closing 240 step at 10.1 is still marked Main, not a separate phase. It
                    // brings the total to 240 + 240 + 4 × 180 + 300 = 1500, matching the other two
                    // profiles.
                    Steps.Add(new RMProfileStepStandard(new Control.IntervalType(Control.IntervalType.TypeEnum.Time, 240), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10.1, SpeedValue.UnitType.mmin), null, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // Assigned just before break, so R is non-null for every member of
                    // AvailableProfiles.
                    R = new BasicProfile(Name, Description, Steps, "Meridian Labs", "2017");
                    break;
                    //==============================================================================
            }

            // Returns the newly built profile, or null when no case matched the requested value.
            return R;
        }


    }
}
