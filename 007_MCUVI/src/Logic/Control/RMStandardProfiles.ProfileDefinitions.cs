/*
 * Builds the predefined workout profiles. The single static method switches on an
 * AvailableProfiles value and, for most values, fills three things: a name dictionary from
 * localized GuiHelper strings, a description dictionary with three fixed keys, and an ordered
 * ObservableCollection of RMProfileStepStandard steps, which it then wraps in a new BasicProfile.
 * After the steps are listed, the cases read the OptionsManagement singleton. When the running
 * direction is not forward, speeds are negated and limited against the reverse speed option, and
 * several cases also lower elevations that exceed MaxElevation. Two values return objects taken
 * from static BasicProfile members instead of building one. Any value without a case yields null.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Service;
using static MCU_VI.Logic.Service.DisplayOptionsManagement;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace MCU_VI.Logic.Control{
    public partial class RMStandardProfiles{
        /// <summary>
        /// Returns the profile for the requested value, or null when the value matches no case,
        /// because returnValue is only assigned inside cases. Every call creates new step objects
        /// with new and reads the OptionsManagement options at that moment. The sign of each speed
        /// and each clamped elevation therefore reflects the options at build time. A profile built
        /// earlier is not revised by this method when those options change later.
        /// </summary>
        public static BasicProfile GetProfile(AvailableProfiles profile){
            // Stays null for any AvailableProfiles value that has no case below. The switch has no
            // default branch and throws nothing for an unknown value, so a caller must be ready to
            // receive null.
            BasicProfile returnValue = null;
            // Keyed by the ToString name of each Language value. Only languages whose lookup
            // returns non-empty text get an entry, so this dictionary can hold fewer entries than
            // the Language enum has members, or none at all.
            var name = new Dictionary<string, string>();
            // Every building case adds the same three literal keys exactly once. Dictionary.Add
            // throws ArgumentException on a repeated key, so a case that added one of these keys
            // twice would fail before any steps were created.
            var description = new Dictionary<string, string>();
            // The order of items in this collection is the order in which the profile's steps are
            // listed. The later direction and elevation passes walk this collection and change
            // properties of the step objects in place, without adding or removing items, so the
            // foreach enumeration stays valid.
            var steps = new ObservableCollection<BasicProfileStep>();
            // Every case that builds a profile follows the same sequence: names, descriptions,
            // step list, direction and elevation passes, then the BasicProfile constructor. The
            // passes must come after all steps are added, because they only reach steps already in
            // the collection.
            switch (profile){
                // Four distance-bound runs of 600 at 14.5, 15.5, 16.5 and 17.5 km/h, each followed
                // by a 90 standstill, for 2400 in total distance. If the distance is in metres and
                // time in seconds, the first run takes 600 / (14.5 / 3.6) ≈ 149 s.
                case AvailableProfiles.Interval600m:
                    // Enum.GetValues yields every declared Language value. The string id passed to
                    // GuiHelper is the same for every language, so the loop only varies in which
                    // translation comes back. GetString is called twice per language, once for the
                    // test and once for the stored value.
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        // A language whose lookup returns an empty string is skipped rather than
                        // stored, so the name dictionary only holds languages with text for this
                        // profile.
                        if (GuiHelper.GetString("pIntervall1", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall1", curLanguage));
                        }
                    }
                    // The three description entries are added even though their text is empty, so
                    // any reader that looks up these keys finds an entry instead of missing the
                    // key.
                    description.Add("de", "");
                    description.Add("en", "");
                    description.Add("cn", "");
                    // The IntervalType of kind Distance makes this step end after 600 of distance
                    // rather than after a time. All eight steps of this case carry acceleration
                    // level 3, the rest steps included, so speed changes in both directions use
                    // the same level.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 600), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(14.5, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Time-bound rest at speed 0. Its length of 90 is 0.15 per unit of the
                    // preceding 600 run. The same ratio gives 75 after 500, 60 after 400 and 45
                    // after 300 in the other distance cases, which is worth keeping if run lengths
                    // are edited.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 600), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15.5, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 600), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(16.5, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Last and fastest run of the ladder. Each run is 1 km/h faster than the one
                    // before: 14.5, 15.5, 16.5, 17.5. A fifth run following the pattern would be
                    // 18.5, and the profile ends on the rest step that follows.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 600), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(17.5, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // When the configured direction is not forward, the speeds of the built steps
                    // are stored as negative numbers. The option is checked once per call, so
                    // toggling the direction afterwards leaves the signs of an already built
                    // profile unchanged.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        // The loop variable is declared as RMProfileStepStandard, so each element
                        // of the BasicProfileStep collection is cast. Every step here is of that
                        // type. A step of another BasicProfileStep subtype added to this list
                        // would make the loop throw InvalidCastException once reverse direction is
                        // active.
                        foreach (RMProfileStepStandard profileStep in steps){
                            // SetValue changes the existing SpeedValue object in place, so 14.5
                            // becomes -14.5. The 0 rest steps stay at zero, since 0 × -1 is still
                            // zero.
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            // Once speeds are negative, a smaller number means a faster reverse
                            // speed. For example, if the RM_MaxSpeedReverse_140 option held -10
                            // km/h, the -14.5 step would compare below it and be replaced, while
                            // the -0 rest steps would be kept. The test uses the less-than
                            // operator defined for SpeedValue.
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                // The step receives the option's value through Copy() rather than
                                // the option object returned by GetOptionSpeedValue. The whole
                                // SpeedValue is replaced, so the step takes on whatever unit that
                                // value carries instead of the km/h it was built with.
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // The profile is constructed only after the direction pass, so BasicProfile
                    // receives steps that are already negated and limited. The last two string
                    // arguments are passed through unchanged.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                    // Leaves the switch. returnValue is then returned by the single return
                    // statement at the end of the method.
                    break;
                // Five distance-bound runs of 500 at 15, 16, 17, 18 and 19 km/h with a 75 rest
                // after each, for 2500 in total distance. If the distance is in metres and time in
                // seconds, 500 at 15 km/h takes 500 / (15 / 3.6) = 120 s.
                case AvailableProfiles.Interval500m:
                    // Same localisation loop as the other cases. Only the string id handed to
                    // GuiHelper.GetString distinguishes this profile's names from the others.
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall2", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall2", curLanguage));
                        }
                    }
                    description.Add("de", "");
                    description.Add("en", "");
                    description.Add("cn", "");
                    // Speeds in this case are whole km/h values, one step apart. Acceleration
                    // level 3 matches the other distance-bound interval cases.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 500), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 75), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 500), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(16, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 75), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 500), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(17, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 75), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 500), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(18, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 75), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Fifth and fastest run. The rest step that follows is the last step, so the
                    // profile ends at standstill.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 500), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(19, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 75), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Same direction pass as in the other cases. Every step here was built with a
                    // SpeedValue, so calling SetValue without a null check cannot hit a null speed
                    // in this case.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            // The negation runs before this comparison, so the limit is checked
                            // against the already reversed value. Swapping the two statements
                            // would compare positive speeds with the reverse limit and give a
                            // different outcome.
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // This case sets neither InternalID nor IsFavorite, so the returned profile
                    // keeps whatever values the BasicProfile constructor gives those members. Only
                    // the later cases assign them explicitly.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                    break;
                // Six distance-bound runs of 400 at 16 to 21 km/h with 60 rests, 2400 in total
                // distance. That is the same total as the 600 case, split into more and faster
                // runs. If the distance is in metres and time in seconds, 400 at 16 km/h takes 90
                // s.
                case AvailableProfiles.Interval400m:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall3", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall3", curLanguage));
                        }
                    }
                    description.Add("de", "");
                    description.Add("en", "");
                    description.Add("cn", "");
                    // First of the six runs. Its rest of 60 keeps the 0.15 rest-to-distance ratio
                    // used across the distance intervals (400 × 0.15 = 60).
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 400), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(16, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 400), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(17, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 400), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(18, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 400), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(19, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 400), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(20, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Sixth and fastest run at 21 km/h, the highest speed among these interval
                    // cases, shared with the pyramid and 300/600 cases.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 400), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(21, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass for the twelve steps of this case. With a reverse limit of
                    // -18 km/h, for example, the runs at -19, -20 and -21 would all be replaced by
                    // the limit value, and the slower runs and the rests would be kept.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Built once the step list is final. The method returns this object directly;
                    // it is not cached, so each call yields a new BasicProfile.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                    break;
                // Distances go 600, 500, 400, 300, 300, 400, 500, 600 with speeds 15, 17, 19, 21,
                // 21, 19, 17, 15, so shorter runs are faster and the list mirrors around the two
                // middle 300 runs. Total distance is 3600.
                case AvailableProfiles.Interval300_600mPyramid:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall4", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall4", curLanguage));
                        }
                    }
                    description.Add("de", "");
                    description.Add("en", "");
                    description.Add("cn", "");
                    // Each blank-separated group below is a run followed by its standstill. The
                    // rest length is 0.15 × the run distance: 600 gives 90 and 500 gives 75.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 600), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // Second rung of the climb, 500 at 17 km/h. Speed rises by 2 km/h for every
                    // 100 of distance removed.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 500), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(17, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 75), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 400), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(19, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // The two 300 runs at 21 km/h form the peak, each with a 45 rest. They are the
                    // only adjacent runs of equal distance in this case.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(21, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(21, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // The descent repeats the climb's steps in reverse order. Editing a rung on
                    // one side without its mirror breaks the symmetry of the pyramid.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 400), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(19, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 500), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(17, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 75), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));

                    // Final 600 run at 15 km/h, matching the first, followed by the closing 90
                    // rest.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 600), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass over all sixteen steps. Only the running steps can reach the
                    // reverse limit; the eight rest steps stay at zero.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Same construction as the other distance intervals. No InternalID or
                    // favourite flag is set in this case.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                    break;
                // Alternates four times between 600 at 15 km/h with a 90 rest and 300 at 21 km/h
                // with a 45 rest: eight runs, sixteen steps and 3600 in total distance. Long
                // steady runs and short fast ones take turns.
                case AvailableProfiles.Interval300_600m:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall5", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall5", curLanguage));
                        }
                    }
                    // The description keys are added in a different order here than in some other
                    // cases. Lookups by key do not depend on the order of the Add calls.
                    description.Add("de", "");
                    description.Add("cn", "");
                    description.Add("en", "");
                    // Long run of each pair: 600 at 15 km/h. If the distance is in metres and time
                    // in seconds, it lasts 600 / (15 / 3.6) = 144 s.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 600), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Short run of each pair: 300 at 21 km/h. Under the same reading it lasts 300
                    // / (21 / 3.6) ≈ 51 s, followed by a 45 rest.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(21, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 600), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(21, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 600), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(21, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 600), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Fourth and last short run. The rest after it ends the profile at standstill.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(21, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass as in the other cases. In reverse, the 21 km/h runs become
                    // -21 and are the first to be replaced if the reverse limit is slower than
                    // that.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                    break;
                // Eight identical runs of 300 at 20 km/h with 45 rests, 2400 in total distance. If
                // the distance is in metres and time in seconds, each run lasts 300 / (20 / 3.6) =
                // 54 s, a 54:45 ratio of running time to rest.
                case AvailableProfiles.Interval300m:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall6", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall6", curLanguage));
                        }
                    }
                    description.Add("de", "");
                    description.Add("en", "");
                    description.Add("cn", "");
                    // All eight runs use the same speed, so a reverse limit either replaces every
                    // running step or none of them.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(20, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(20, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(20, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(20, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(20, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(20, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(20, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Eighth run. The loop that follows only handles direction, since every
                    // elevation in this case is 0 and no elevation pass is applied.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(20, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 45), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Constructed from the sixteen steps above. As in the other distance
                    // intervals, no InternalID or favourite flag is set.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                    break;
                // Twelve time-bound stages of 60 with speed rising from 1.8 to 8.5 km/h, each 0.6
                // km/h faster than the last except 3.6 to 4.3 (0.7). A final 180 stage returns to
                // 1.8. Total time is 12 × 60 + 180 = 900, and no stage stands still.
                case AvailableProfiles.WalkingProtocol:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pWalkingProtocol", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pWalkingProtocol", curLanguage));
                        }
                    }
                    // Description keys start with cn here. The Add order has no effect on later
                    // lookups.
                    description.Add("cn", "");
                    description.Add("de", "");
                    description.Add("en", "");
                    // Acceleration level 1 is used throughout this case, lower than the level 3 of
                    // the distance intervals.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.4, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.6, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4.3, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4.9, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(5.5, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.1, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.7, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(7.3, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(7.9, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Top stage at 8.5 km/h, the highest speed of this case.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(8.5, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Closing stage back at the starting 1.8 km/h, three times as long as each
                    // rising stage.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass. Because no stage is at 0 here, every step is negated, and in
                    // reverse a limit slower than -8.5 replaces at least the top stage.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Walking stages end in the same construction call as the interval cases,
                    // without InternalID or favourite flag.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                    break;
                // Time-bound ramp: 120 at 8 km/h, 120 at 10, five 60 steps at 10 with elevation 2,
                // 4, 6, 8 and 10, then 60 at 11 with elevation 10, and two 120 steps at 11 with
                // elevation 11 and 12. Total time is 840. The 11k, 12k and 14k cases reuse this
                // timing and these elevations with every speed raised by 1, 2 and 4 km/h.
                case AvailableProfiles.ProfileVO02_10k:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pVo2_10k", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pVo2_10k", curLanguage));
                        }
                    }
                    description.Add("de", "");
                    description.Add("en", "");
                    description.Add("cn", "");
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(8, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // From here elevation rises by 2 per 60 step while speed stays at 10 km/h.
                    // Speed only rises again once elevation has reached 10.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10, SpeedValue.UnitType.kmh), new ElevationValue(2), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10, SpeedValue.UnitType.kmh), new ElevationValue(4), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10, SpeedValue.UnitType.kmh), new ElevationValue(6), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10, SpeedValue.UnitType.kmh), new ElevationValue(8), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // The last two steps are the longest (120 each) and the steepest (11 and 12).
                    // They are the ones the MaxElevation pass below changes when the maximum is
                    // below 12.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11, SpeedValue.UnitType.kmh), new ElevationValue(11), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11, SpeedValue.UnitType.kmh), new ElevationValue(12), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // The direction pass runs before the elevation pass. The two passes change
                    // different properties of the step, so their order does not alter the result.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Elevation limit pass. Any step above OptionsManagement MaxElevation is
                    // lowered to that maximum, and values at or below it, including 0, are left as
                    // they are. With a maximum of 10, for example, the 11 and 12 steps both become
                    // 10 and the ramp flattens for its last 240.
                    foreach (RMProfileStepStandard profileStep in steps){
                      // The null test is evaluated first, so the greater-than comparison with
                      // MaxElevation is only reached for steps that have an ElevationValue. Only
                      // an upper bound is applied; negative elevations are never raised by this
                      // test.
                      if(profileStep.ElevationValue != null && profileStep.ElevationValue > OptionsManagement.GetInstance.MaxElevation){
                        // Each lowered step receives its value via MaxElevation.Copy() rather than
                        // the MaxElevation property object itself.
                        profileStep.ElevationValue = OptionsManagement.GetInstance.MaxElevation.Copy();
                      }
                    }
                    // Built after both passes, so the profile holds speeds already adjusted for
                    // direction and elevations already limited.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                break;
                // Same timing and elevation plan as the 10k case, with speeds 9, 11 and 12 km/h in
                // place of 8, 10 and 11. The total time is again 840.
                case AvailableProfiles.ProfileVO02_11k:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pVo2_11k", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pVo2_11k", curLanguage));
                        }
                    }
                    description.Add("de", "");
                    description.Add("cn", "");
                    description.Add("en", "");
                    // Opening 120 at 9 km/h, 1 km/h above the 10k case, followed by 120 at 11.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11, SpeedValue.UnitType.kmh), new ElevationValue(2), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11, SpeedValue.UnitType.kmh), new ElevationValue(4), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11, SpeedValue.UnitType.kmh), new ElevationValue(6), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11, SpeedValue.UnitType.kmh), new ElevationValue(8), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12, SpeedValue.UnitType.kmh), new ElevationValue(11), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Final 120 at 12 km/h and elevation 12, the combination the direction and
                    // elevation passes below are most restrictive on.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12, SpeedValue.UnitType.kmh), new ElevationValue(12), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Same elevation limit as in the 10k case. The loop body only reads and writes
                    // ElevationValue, so reversed speeds are unaffected.
                    foreach (RMProfileStepStandard profileStep in steps){
                      if(profileStep.ElevationValue != null && profileStep.ElevationValue > OptionsManagement.GetInstance.MaxElevation){
                        profileStep.ElevationValue = OptionsManagement.GetInstance.MaxElevation.Copy();
                      }
                    }
                    // Returned profile for this case carries no InternalID or favourite flag, like
                    // the other cases constructed with these arguments.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                break;
                // Speeds 10, 12 and 13 km/h on the shared VO2 timing, 2 km/h above the 10k case at
                // every step.
                case AvailableProfiles.ProfileVO02_12k:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pVo2_12k", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pVo2_12k", curLanguage));
                        }
                    }
                    description.Add("cn", "");
                    description.Add("de", "");
                    description.Add("en", "");
                    // First step at 10 km/h, elevation 0. The elevation then climbs 2, 4, 6, 8, 10
                    // at a steady 12 km/h.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12, SpeedValue.UnitType.kmh), new ElevationValue(2), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12, SpeedValue.UnitType.kmh), new ElevationValue(4), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12, SpeedValue.UnitType.kmh), new ElevationValue(6), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12, SpeedValue.UnitType.kmh), new ElevationValue(8), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(13, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(13, SpeedValue.UnitType.kmh), new ElevationValue(11), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(13, SpeedValue.UnitType.kmh), new ElevationValue(12), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // In reverse direction every speed here is at least 10 km/h before negation. A
                    // reverse limit of, say, -11 would replace all steps except the first.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Elevation limit applied after the direction pass, identical in effect to the
                    // other VO2 cases.
                    foreach (RMProfileStepStandard profileStep in steps){
                      if(profileStep.ElevationValue != null && profileStep.ElevationValue > OptionsManagement.GetInstance.MaxElevation){
                        profileStep.ElevationValue = OptionsManagement.GetInstance.MaxElevation.Copy();
                      }
                    }
                    // Constructed from the ten adjusted steps.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                break;
                // Fastest VO2 variant: speeds 12, 14 and 15 km/h, 4 km/h above the 10k case, on
                // the same 840 of timing and the same elevations.
                case AvailableProfiles.ProfileVO02_14k:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pVo2_14k", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pVo2_14k", curLanguage));
                        }
                    }
                    description.Add("cn", "");
                    description.Add("de", "");
                    description.Add("en", "");
                    // Start at 12 km/h for 120, then 14 km/h while elevation climbs to 10.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(14, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(14, SpeedValue.UnitType.kmh), new ElevationValue(2), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(14, SpeedValue.UnitType.kmh), new ElevationValue(4), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(14, SpeedValue.UnitType.kmh), new ElevationValue(6), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(14, SpeedValue.UnitType.kmh), new ElevationValue(8), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(14, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Speed rises to its peak of 15 km/h only after elevation has reached 10. It
                    // stays there through the 11 and 12 steps.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15, SpeedValue.UnitType.kmh), new ElevationValue(11), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(15, SpeedValue.UnitType.kmh), new ElevationValue(12), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass. Since the lowest speed here is 12 km/h, a reverse limit
                    // slower than -12 replaces every step of this case.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // The elevation pass reads MaxElevation once per step, so every step is
                    // compared with the option's value at build time.
                    foreach (RMProfileStepStandard profileStep in steps){
                      if(profileStep.ElevationValue != null && profileStep.ElevationValue > OptionsManagement.GetInstance.MaxElevation){
                        profileStep.ElevationValue = OptionsManagement.GetInstance.MaxElevation.Copy();
                      }
                    }
                    // Constructed like the other VO2 profiles.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                break;
                // Constant 6 km/h with elevation climbing by 2 on each step. There are eight 60
                // steps from 4 to 18, then three 120 steps at 20, 22 and 24, for a total time of 8
                // × 60 + 3 × 120 = 840. Only elevation changes between steps.
                case AvailableProfiles.ProfileSuperBalke:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("SuperBalke", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("SuperBalke", curLanguage));
                        }
                    }
                    description.Add("de", "");
                    description.Add("cn", "");
                    description.Add("en", "");
                    // Starts at elevation 4 rather than 0, so even the first step is not flat.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(4), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(6), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(8), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(12), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(14), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(16), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(18), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // From elevation 20 on, steps last 120 instead of 60.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(20), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(22), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Elevation 24 is the highest in the time-bound profiles of this method.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6, SpeedValue.UnitType.kmh), new ElevationValue(24), new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass. With a single speed of 6 km/h, a reverse limit either
                    // replaces all eleven steps or none.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Because this profile reaches 24, the limit can cut it heavily. With a
                    // MaxElevation of 15, for example, the five steps from 16 to 24 would all
                    // become 15, turning the last 60 + 60 + 3 × 120 = 480 of time into one level.
                    foreach (RMProfileStepStandard profileStep in steps){
                      if(profileStep.ElevationValue != null && profileStep.ElevationValue > OptionsManagement.GetInstance.MaxElevation){
                        profileStep.ElevationValue = OptionsManagement.GetInstance.MaxElevation.Copy();
                      }
                    }
                    // Profile constructed after both passes, like the VO2 cases.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2023");
                break;
                // Returns straight out of the method without reaching the direction pass, the
                // elevation pass or the final return. The returned object comes from the static
                // BasicProfile.PerturbationProfile member rather than from a constructor call
                // here.
                case AvailableProfiles.PerturbationProfile:
                      // (int)profile stores the numeric value of the enum member as the id.
                      // Renumbering or reordering AvailableProfiles therefore changes the id
                      // written here and in every other case that sets InternalID.
                      BasicProfile.PerturbationProfile.InternalID = (int)profile;
                    return BasicProfile.PerturbationProfile;                    
                // Handled like the perturbation case: the id is taken from the enum's numeric
                // value, and the static BasicProfile.HighAccelerationProfile member is returned as
                // is, bypassing the direction and elevation handling.
                case AvailableProfiles.HighAccelerationProfile:
                      BasicProfile.HighAccelerationProfile.InternalID = (int)profile;
                    return BasicProfile.HighAccelerationProfile;
                    // A distance-bound sequence of 50 segments totalling 7551 in distance, each
                    // with its own elevation ranging from -2.758 to 38.781. Only the first segment
                    // gives a speed and an acceleration; the remaining 49 pass null for both.
                    case AvailableProfiles.HochfellnLauf:                    
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language)))
                    {
                        if (GuiHelper.GetString("pHochFelln", curLanguage) != "")
                        {
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pHochFelln", curLanguage));
                        }
                    }
                    description.Add("de", "à");
                    description.Add("en", "à");
                    description.Add("cn", "à");
                    // Only segment with a speed (0.5 km/h) and an acceleration. Here
                    // AccelerationValue is built from the value 2 alone, without the unit argument
                    // used in the other cases.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 100), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0.5, SpeedValue.UnitType.kmh), new ElevationValue(3.948), new AccelerationValue(2), null, false));
                    // Null speed and null acceleration: these segments define only distance and
                    // elevation. Within this method, the consequence is the null guard needed in
                    // the direction pass.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 182), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(5.633), null, null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 114), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(1.287), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 259), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(12.875), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 158), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(14.390), null, null, false)); 
                    // Negative elevation -2.758. The MaxElevation pass below only lowers values
                    // that exceed the maximum, so this segment keeps its negative value whatever
                    // the option holds.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 134), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(-2.758), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 127), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(9.960), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 153), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(20.236), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 139), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(16.670), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 128), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(14.253), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 109), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(0.712), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 101), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(8.196), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 185), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(9.875), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 229), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(7.412), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 206), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(13.453), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 240), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(9.137), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 184), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(23.200), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 228), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(21.557), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 107), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(15.141), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 200), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(10.197), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 146), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(11.634), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 107), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(18.638), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 102), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(8.415), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 171), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(22.482), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 139), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(16.469), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 141), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(23.670), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 124), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(22.497), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 198), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(17.500), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 143), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(9.643), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 124), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(14.556), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 175), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(17.667), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 133), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(15.828), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 128), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(11.727), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 116), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(27.611), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 114), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(7.667), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 150), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(25.067), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 155), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(17.514), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 137), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(7.180), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 158), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(20.180), null, null, false)); 
                    // Highest elevation of the list, 38.781 over 192 of distance. It is the first
                    // segment changed when MaxElevation is set lower.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 192), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(38.781), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 119), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(17.472), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 130), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(0.238), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 115), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(23.895), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 111), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(25.391), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 101), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(2.288), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 154), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(12.171), null, null, false)); 
                    // Longest segment at 360. Every other segment lies between 100 and 259.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 360), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(21.935), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 116), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(13.646), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 107), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(0.619), null, null, false)); 
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 102), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(1.047), null, null, false));
                    // Here the elevation pass runs before the direction pass, the opposite order
                    // from the VO2 and SuperBalke cases. Since one pass changes elevation and the
                    // other speed, the result is the same either way.
                    foreach (RMProfileStepStandard profileStep in steps){
                      if(profileStep.ElevationValue != null && profileStep.ElevationValue > OptionsManagement.GetInstance.MaxElevation){
                        profileStep.ElevationValue = OptionsManagement.GetInstance.MaxElevation.Copy();
                      }
                    }
                    // Direction pass for a list whose steps mostly have no speed.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            // Needed in this case only: the 49 segments after the first have no
                            // SpeedValue, and calling SetValue on them would throw
                            // NullReferenceException. Only the first segment's 0.5 becomes -0.5.
                            if(profileStep.SpeedValue != null){
                                profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                                // -0.5 is tested against the reverse limit as in the other cases.
                                // Any limit at or below -0.5 leaves the first segment's speed as
                                // it is.
                                if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                    profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                                }
                            }
                        }
                    }
                    // Constructed like the others. Unlike the cases above, this one then assigns
                    // InternalID and the favourite flag before leaving the switch.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2021");
                    // Set before GetIsFavorite runs, so that call receives a profile whose id is
                    // already the enum's numeric value.
                    returnValue.InternalID = (int)profile;
			              // ProfileManagement.Instance is asked on every call, so the flag
			              // reflects the favourite state when the profile is built. This method
			              // does not update the flag on profiles built earlier.
			              returnValue.IsFavorite = ProfileManagement.Instance.GetIsFavorite(returnValue);
					break;
                    // Speeds in this and the following endurance cases use UnitType.ms instead of
                    // kmh. The plan is a 240 Warmup step at 1.8, then six pairs of 30 at 2.5 and
                    // 180 at 1.8, for a total time of 240 + 6 × 210 = 1500.
                    case AvailableProfiles.EnduranceIntervalBeginner:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall7", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall7", curLanguage));
                        }
                    }
                    description.Add("cn", "à");
                    description.Add("de", "à");
                    description.Add("en", "à");
                    // Only the first step uses PhaseEnum.Warmup and every later step is Main, so
                    // code that distinguishes phases sees one warm-up step at the start.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 240), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Acceleration level 2 is used for the whole case, between the level 1 of the
                    // VO2 and walking cases and the level 3 of the distance intervals.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Last recovery step at 1.8. The profile ends on a 180 step rather than on an
                    // effort.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass. Because the speeds are in UnitType.ms, the comparison with
                    // the reverse option depends on how SpeedValue's less-than operator handles
                    // differing units. No elevation pass follows, and every elevation here is 0.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Constructed, then given an id and a favourite flag in the same way as the
                    // hill-run case.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2017");
                    // Same enum-derived id rule as the other cases that set InternalID.
                    returnValue.InternalID = (int)profile;
                    // Favourite state is resolved after the id is assigned, so the lookup receives
                    // a complete profile.
                    returnValue.IsFavorite = ProfileManagement.Instance.GetIsFavorite(returnValue);
                    break;
                // A 300 Warmup step at 2, then four pairs of 180 at 2.5 and 120 at 2, for a total
                // of 300 + 4 × 300 = 1500. That matches the beginner variant's length, with longer
                // efforts.
                case AvailableProfiles.EnduranceIntervalStandard:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall8", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall8", curLanguage));
                        }
                    }
                    description.Add("de", "à");
                    description.Add("en", "à");
                    description.Add("cn", "à");
                    // The warm-up speed of 2 is the same as the recovery speed of the main steps,
                    // so the first effort is the first change of speed.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 300), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(2, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass over nine steps, all with a SpeedValue, so no null guard is
                    // needed.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Constructed and then tagged with id and favourite flag.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2017");
                    returnValue.InternalID = (int)profile;
                    returnValue.IsFavorite = ProfileManagement.Instance.GetIsFavorite(returnValue);
                    break;
                    // A 240 Warmup step at 2.8, then recovery steps at 2.8 alternating with
                    // efforts at 3.2, 3.6, 4, 3.6, 3.2, 3.2, and a closing 240 at 2.8. The first
                    // effort lasts 120, the others 60, and the total is 1500.
                    case AvailableProfiles.ProgressiveInterval:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall9", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall9", curLanguage));
                        }
                    }
                    description.Add("cn", "à");
                    description.Add("de", "à");
                    description.Add("en", "à");
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 240), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // First effort, 3.2 for 120. It is the only effort step in this case longer
                    // than 60.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.6, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Peak effort at 4 for 60. The efforts after it step back down to 3.6 and 3.2.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.6, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Closing step at the recovery speed, as long as the warm-up.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 240), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass. The effort at 4 becomes -4 and is the first to be replaced
                    // when the reverse limit is slower.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Constructed and then given an id and a favourite flag.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2017");
                    returnValue.InternalID = (int)profile;
                    returnValue.IsFavorite = ProfileManagement.Instance.GetIsFavorite(returnValue);
                    break;
                // Same speeds, times and phases as the beginner endurance case. The six 30 effort
                // steps gain elevations 5, 10, 10, 10, 10, 10, while the 1.8 recovery steps stay
                // at 0.
                case AvailableProfiles.EnduranceIntervalBeginnerWithElevation:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall10", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall10", curLanguage));
                        }
                    }
                    description.Add("cn", "à");
                    description.Add("de", "à");
                    description.Add("en", "à");
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 240), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // First effort at elevation 5. Every later effort uses 10.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(5), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(10), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(10), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(10), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(10), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 30), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(10), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // This case has non-zero elevations but no MaxElevation pass, so an elevation
                    // of 10 reaches the profile unchanged even when the configured maximum is
                    // lower.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Built, then tagged with id and favourite flag like the other endurance
                    // cases.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2017");
                    returnValue.InternalID = (int)profile;
                    returnValue.IsFavorite = ProfileManagement.Instance.GetIsFavorite(returnValue);
                    break;
                    // Uses the standard endurance timing, but elevation sits on the warm-up (5)
                    // and on the slower 120 steps at 2 (10), while the faster 180 steps at 2.5
                    // stay at 0.
                    case AvailableProfiles.EnduranceIntervalStandardWithElevation:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall11", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall11", curLanguage));
                        }
                    }
                    description.Add("cn", "à");
                    description.Add("de", "à");
                    description.Add("en", "à");
                    // The only warm-up step in this method with a non-zero elevation.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 300), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(2, SpeedValue.UnitType.ms), new ElevationValue(5), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Slower step with elevation 10. Speed and elevation alternate here, so the
                    // harder part of each pair changes between speed and elevation.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2, SpeedValue.UnitType.ms), new ElevationValue(10), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2, SpeedValue.UnitType.ms), new ElevationValue(10), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2, SpeedValue.UnitType.ms), new ElevationValue(10), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2, SpeedValue.UnitType.ms), new ElevationValue(10), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass only. As in the other endurance cases, no MaxElevation limit
                    // is applied, so the elevations of 5 and 10 reach the profile as written.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Constructed, then id and favourite flag are set.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2017");
                    returnValue.InternalID = (int)profile;
                    returnValue.IsFavorite = ProfileManagement.Instance.GetIsFavorite(returnValue);
                    break;
                    // Same timing and speeds as the progressive case. The effort steps add
                    // elevations 10, 7.5, 5, 7.5, 5, 5 in order, so the fastest effort, at 4, has
                    // one of the lower elevations.
                    case AvailableProfiles.ProgressiveIntervalWithElevation:
                    foreach (MCU_VI.Logic.Service.DisplayOptionsManagement.Language curLanguage in Enum.GetValues(typeof(MCU_VI.Logic.Service.DisplayOptionsManagement.Language))){
                        if (GuiHelper.GetString("pIntervall12", curLanguage) != ""){
                            name.Add(curLanguage.ToString(), GuiHelper.GetString("pIntervall12", curLanguage));
                        }
                    }
                    description.Add("cn", "à");
                    description.Add("de", "à");
                    description.Add("en", "à");
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 240), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.ms), new ElevationValue(10), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // 7.5 is the only elevation with a fractional part among the endurance cases
                    // and is passed through as written.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.6, SpeedValue.UnitType.ms), new ElevationValue(7.5), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Peak speed of 4 paired with elevation 5.
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.ms), new ElevationValue(5), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.6, SpeedValue.UnitType.ms), new ElevationValue(7.5), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.ms), new ElevationValue(5), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.ms), new ElevationValue(5), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 240), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.8, SpeedValue.UnitType.ms), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));
                    // Direction pass. Elevations are left as written because this case has no
                    // MaxElevation pass.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward){
                        foreach (RMProfileStepStandard profileStep in steps){
                            profileStep.SpeedValue.SetValue(profileStep.SpeedValue.Value * -1);
                            if(profileStep.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)){
                                profileStep.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }
                    // Constructed from thirteen steps, then tagged with id and favourite flag
                    // before the switch ends.
                    returnValue = new BasicProfile(name, description, steps, "galnera", "2017");
                    returnValue.InternalID = (int)profile;
                    returnValue.IsFavorite = ProfileManagement.Instance.GetIsFavorite(returnValue);
                    break;

            }
            // Single exit for every constructed profile; it returns null when no case matched.
            return returnValue;
        }
    }
}
