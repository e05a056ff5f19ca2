/*
 * Holds a training profile as an ordered, observable list of steps with per-language names and
 * descriptions. It also provides shared, prebuilt profiles for quick start, external control,
 * bicycle power/torque/isokinetic modes and perturbation use. The constructor wires change
 * notifications from the step list and from each step into UnsavedChanges, which raises
 * SaveStateChanged asynchronously. GetProfileAsString and AddStepString turn a profile into an XML
 * string, which Save writes to disk or sends on. LoadFromText parses that XML back, and Load wraps
 * it with file reading and name filling. Query properties derive totals, maxima and profile kinds
 * from the steps, and GetProfileLine turns speeds into a polyline; static state includes a locked
 * ID counter and lazily built singletons guarded by LockObject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.Treadmill;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Service;

namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Instances sort by display name through CompareTo, falling back to the file location when the
    /// other profile has no name.
    /// </summary>
    public class BasicProfile : IComparable
    {
        /// <summary>
        /// Shared quick-start profiles, created by InitQuickstart from the static constructor; on
        /// later InitQuickstart runs the treadmill and bicycle objects keep their identity and only
        /// get new step lists.
        /// </summary>
        public static BasicProfile QuickStartProfileTreadmill;
        /// <summary>
        /// Treadmill quick start with no speed and elevation speed 0; InitQuickstart creates it
        /// only when it is missing and does not refresh its steps.
        /// </summary>
        public static BasicProfile QuickStartProfileTreadmillWithoutSpeed;
        public static BasicProfile QuickStartProfileBicycle;

        // External profile to use from coscom
        public static object LockObject = new object();
        /// <summary>
        /// Single-step profiles without a name; InitQuickstart creates them when missing and reuses
        /// an existing ExternalProfileBicycle by swapping its steps.
        /// </summary>
        public static BasicProfile ExternalProfileBicycle = null;
        public static BasicProfile ExternalProfileTreadmill = null;

        // Prescaled power profile
        public static BasicProfile PowerProfile;

        // Prescaled torque profile
        public static BasicProfile TorqueProfile;

        // Prescaled iso profile
        public static BasicProfile RPMProfile;

        /// <summary>
        /// Marks a built-in kind of profile; its numeric value is written to the XML header as
        /// Special and cast back on load.
        /// </summary>
        public SpecialProfile SpecialProfileIndicator;

        /// <summary>
        /// Steps in run order. The constructor subscribes to the collection it receives and to
        /// every step in it, so edits made through that collection set UnsavedChanges.
        /// </summary>
        public ObservableCollection<BasicProfileStep> ProfileSteps;
        /// <summary>
        /// Description text keyed by language code; LoadFromText lower-cases the codes it reads
        /// from XML.
        /// </summary>
        public Dictionary<string, string> Description;
        public string Creator;
        public string CreationDate;
        /// <summary>
        /// Display names keyed by language code such as "de" or "en"; DefaultName picks the entry
        /// for the current UI language.
        /// </summary>
        public Dictionary<string, string> Name;
        /// <summary>
        /// Taken from the shared counter during construction, or 0 in para-control mode;
        /// Copy(keepId) and LoadFromText overwrite it after construction.
        /// </summary>
        public uint ID;

        /// <summary>
        /// Backing field for PerturbationShortCut; it is serialized only when PerturbationIndex is
        /// set.
        /// </summary>
        private Key? MyPerturbationShortCut;

        /// <summary>
        /// Runs InitQuickstart before the type is first used, so the quick-start and external
        /// profiles exist before any caller reads them.
        /// </summary>
        static BasicProfile()
        {
            InitQuickstart();
        }

        /// <summary>
        /// Favorite flag, written as TagFavorite only when true; setting it does not touch
        /// UnsavedChanges.
        /// </summary>
        public bool IsFavorite
        {
            get { return MyIsFavorite; }
            set { MyIsFavorite = value; }
        }
        /// <summary>
        /// Built on first access under LockObject and cached afterwards, so the machine type seen
        /// at that moment fixes the step type for the rest of the run.
        /// </summary>
        public static BasicProfile HighAccelerationProfile
        {
            get
            {
                lock (LockObject)
                {
                    if (MyHighAccelerationProfile == null)
                    {
                        ObservableCollection<BasicProfileStep> perturbationSteps = new ObservableCollection<BasicProfileStep>();

                        // Bicycle ergometers get an endless quick-start step with gear 6 (gear is
                        // the last constructor argument), while treadmills get a single 300 ms
                        // perturbation step.
                        if (OptionsManagement.IsBicycleErgometer)
                        {
                            perturbationSteps.Add(new BEProfileStepStandard(
                                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                                BasicProfileStep.PhaseEnum.Main,
                                null,
                                null,
                                null,
                                null,
                                false,
                                BEProfileStepStandard.StepControlMode.QuickStart,
                                6));
                        }
                        else
                        {
                            perturbationSteps.Add(new ProfileStepPerturbation(
                                new IntervalType(IntervalType.TypeEnum.Time_ms, 300),
                                BasicProfileStep.PhaseEnum.Main));
                        }

                        // Names and descriptions exist only for the listed languages; DefaultName
                        // falls back to the first enumerated entry for any other language.
                        Dictionary<string, string> name
                                   = new Dictionary<string, string>() {
                            {"de", "Beschleunigungsmodus"},
                            {"en", "High acceleration mode"},
                            {"no","Postural modus"}
                    };
                        Dictionary<string, string> description
                                  = new Dictionary<string, string>() {
                            {"en", "HighAcceleration mode\r\n\r\nApplication environment for sudden, partly unexpected and rapid speed changes. This mode allows special speed pattern, in order to simulate slips and trips, as well as uncertain walking pattern.\r\n\r\nSpecific pattern will be predefined in the profile editor - perturbation mode and linked with a shortcut number and button.\r\n\r\n- start perturbation mode here\r\n- select speed baseline (e.g. 4 km / h). If\r\n  desired tick - after profile, back to baseline\r\n- select one of the predefined perturbation\r\n  profiles from the right window\r\n\r\nCaution! It is mandatory to use a fall - prevention system with harness in the perturbation mode!"},
                            {"de", "HighAcceleration\r\n\r\nAnwendung für plötzliche, teilweise unerwartete und schnelle Geschwindigkeitsänderungen. Dieser Modus ermöglicht spezielle Geschwindigkeitsmuster, um Ausrutschen und Stolpern sowie unsichere Gangmuster zu simulieren.\r\n\r\nDas spezielle Muster wird im Profileditor - Perturbationsmodus vordefiniert und mit einer Tastenkombination und einer Schaltfläche verknüpft.\r\n\r\n- Perturbationsmodus hier starten\r\n- Basisgeschwindigkeit einstellen\r\n  (z.B. 4 km/h). Falls gewünscht, Haken\r\n  setzen - nach Profil zurück zur\r\n  Basisgeschwindigkeit\r\n- eines der vordefinierten Störungsprofile aus\r\n  dem rechten Fenster auswählen\r\n\r\nAchtung! Es ist zwingend erforderlich, im Perturbationsmodus ein Sicherheitssystem mit Brustgurt zu verwenden!" }

                    };

                        // The HighAcceleration indicator separates this profile from
                        // PerturbationProfile, which is built from the same steps.
                        MyHighAccelerationProfile = new BasicProfile(name, description, perturbationSteps, "", "", SpecialProfile.HighAcceleration);
                        // The favorite state is looked up from ProfileManagement right after
                        // creation because the constructor defaults it to false.
                        MyHighAccelerationProfile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(MyHighAccelerationProfile);
                    }
                }
                return MyHighAccelerationProfile;
            }
        }
        /// <summary>
        /// Built the same way as HighAccelerationProfile, cached in its own field and marked
        /// SpecialProfile.Perturbation.
        /// </summary>
        public static BasicProfile PerturbationProfile
        {
            get
            {
                lock (LockObject)
                {
                    if (MyPerturbationProfile == null)
                    {
                        ObservableCollection<BasicProfileStep> perturbationSteps = new ObservableCollection<BasicProfileStep>();

                        if (OptionsManagement.IsBicycleErgometer)
                        {
                            perturbationSteps.Add(new BEProfileStepStandard(
                                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                                BasicProfileStep.PhaseEnum.Main,
                                null,
                                null,
                                null,
                                null,
                                false,
                                BEProfileStepStandard.StepControlMode.QuickStart,
                                6));
                        }
                        else
                        {
                            perturbationSteps.Add(new ProfileStepPerturbation(
                                new IntervalType(IntervalType.TypeEnum.Time_ms, 300),
                                BasicProfileStep.PhaseEnum.Main));
                        }

                        Dictionary<string, string> name
                                   = new Dictionary<string, string>() {
                            {"de", "Perturbationsmodus"},
                            {"en", "perturbation mode"},
                            {"no","Postural modus"}
                    };
                        Dictionary<string, string> description
                                  = new Dictionary<string, string>() {
                            {"en", "perturbation mode\r\n\r\nApplication environment for sudden, partly unexpected and rapid speed changes. This mode allows special speed pattern, in order to simulate slips and trips, as well as uncertain walking pattern.\r\n\r\nSpecific pattern will be predefined in the profile editor - perturbation mode and linked with a shortcut number and button.\r\n\r\n- start perturbation mode here\r\n- select speed baseline (e.g. 4 km / h). If\r\n  desired tick - after profile, back to baseline\r\n- select one of the predefined perturbation\r\n  profiles from the right window\r\n\r\nCaution! It is mandatory to use a fall - prevention system with harness in the perturbation mode!"},
                            {"de", "Perturbationsmodus\r\n\r\nAnwendung für plötzliche, teilweise unerwartete und schnelle Geschwindigkeitsänderungen. Dieser Modus ermöglicht spezielle Geschwindigkeitsmuster, um Ausrutschen und Stolpern sowie unsichere Gangmuster zu simulieren.\r\n\r\nDas spezielle Muster wird im Profileditor - Perturbationsmodus vordefiniert und mit einer Tastenkombination und einer Schaltfläche verknüpft.\r\n\r\n- Perturbationsmodus hier starten\r\n- Basisgeschwindigkeit einstellen\r\n  (z.B. 4 km/h). Falls gewünscht, Haken\r\n  setzen - nach Profil zurück zur\r\n  Basisgeschwindigkeit\r\n- eines der vordefinierten Störungsprofile aus\r\n  dem rechten Fenster auswählen\r\n\r\nAchtung! Es ist zwingend erforderlich, im Perturbationsmodus ein Sicherheitssystem mit Brustgurt zu verwenden!" }
                    };

                        MyPerturbationProfile = new BasicProfile(name, description, perturbationSteps, "", "", SpecialProfile.Perturbation);
                        MyPerturbationProfile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(MyPerturbationProfile);
                    }
                }
                return MyPerturbationProfile;
            }
        }
        /// <summary>
        /// Variant of PerturbationProfile with gear 1 for bicycles and only English and German
        /// names; its favorite state is not looked up.
        /// </summary>
        public static BasicProfile PerturbationDummyProfile
        {
            get
            {
                lock (LockObject)
                {
                    if (MyPerturbationDummyProfile == null)
                    {

                        ObservableCollection<BasicProfileStep> perturbationDummySteps = new ObservableCollection<BasicProfileStep>();

                        if (OptionsManagement.IsBicycleErgometer)
                        {
                            perturbationDummySteps.Add(new BEProfileStepStandard(
                                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                                BasicProfileStep.PhaseEnum.Main,
                                null,
                                null,
                                null,
                                null,
                                false,
                                BEProfileStepStandard.StepControlMode.QuickStart,
                                1));
                        }
                        else
                        {
                            perturbationDummySteps.Add(new ProfileStepPerturbation(
                                 new IntervalType(IntervalType.TypeEnum.Time_ms, 300),
                                 BasicProfileStep.PhaseEnum.Main));
                        }

                        Dictionary<string, string> name
                                   = new Dictionary<string, string>() {
                            {"de", "perturbationsprofil"},
                            {"en", "perturbation profile"}
                    };
                        Dictionary<string, string> description
                                  = new Dictionary<string, string>() {
                            {"en", "perturbation mode\r\n\r\nApplication environment for sudden, partly unexpected and rapid speed changes. This mode allows special speed pattern, in order to simulate slips and trips, as well as uncertain walking pattern.\r\n\r\nSpecific pattern will be predefined in the profile editor - perturbation mode and linked with a shortcut number and button.\r\n\r\n- start perturbation mode here\r\n- select speed baseline (e.g. 4 km / h). If\r\n  desired tick - after profile, back to baseline\r\n- select one of the predefined perturbation\r\n  profiles from the right window\r\n\r\nCaution! It is mandatory to use a fall - prevention system with harness in the perturbation mode!"},
                            {"de", "Perturbationsmodus\r\n\r\nAnwendung für plötzliche, teilweise unerwartete und schnelle Geschwindigkeitsänderungen. Dieser Modus ermöglicht spezielle Geschwindigkeitsmuster, um Ausrutschen und Stolpern sowie unsichere Gangmuster zu simulieren.\r\n\r\nDas spezielle Muster wird im Profileditor - Perturbationsmodus vordefiniert und mit einer Tastenkombination und einer Schaltfläche verknüpft.\r\n\r\n- Perturbationsmodus hier starten\r\n- Basisgeschwindigkeit einstellen\r\n  (z.B. 4 km/h). Falls gewünscht, Haken\r\n  setzen - nach Profil zurück zur\r\n  Basisgeschwindigkeit\r\n- eines der vordefinierten Störungsprofile aus\r\n  dem rechten Fenster auswählen\r\n\r\nAchtung! Es ist zwingend erforderlich, im Perturbationsmodus ein Sicherheitssystem mit Brustgurt zu verwenden!" }
                    };

                        // This profile carries the same SpecialProfile.Perturbation indicator as
                        // PerturbationProfile, so the two can only be told apart by reference.
                        MyPerturbationDummyProfile = new BasicProfile(name, description, perturbationDummySteps, "", "", SpecialProfile.Perturbation);
                    }
                }
                return MyPerturbationDummyProfile;
            }
        }
        /// <summary>
        /// Setting the shortcut marks the profile as changed, including the set done inside the
        /// constructor, which the constructor clears again at its end.
        /// </summary>
        public Key? PerturbationShortCut
        {
            get { return MyPerturbationShortCut; }
            set
            {
                MyPerturbationShortCut = value;
                UnsavedChanges = true;
            }
        }

        // Internal ID of the profile
        private static uint IDCount = 0;
        /// <summary>
        /// Guards IDCount for both GetNextID and the private constructor, so outside para-control
        /// mode concurrent profile creation cannot hand out one number twice.
        /// </summary>
        private static object LockMe = new object();
        /// <summary>
        /// Returns the current counter and then increments it, e.g. with IDCount 5 the caller gets
        /// 5 and the next call gets 6. In para-control mode it returns 0 and leaves the counter
        /// unchanged.
        /// </summary>
        public static uint GetNextID()
        {

            lock (LockMe)
            {
                // in Tandem mode, _only_ ID 0 is allowed
                if (OptionsManagement.GetInstance.IsParaControl())
                    return 0;
                return IDCount++;
            }
        }

        // Internal variable for training management
        public int InternalID = -1;
        /// <summary>
        /// -1 means the profile has no perturbation index; only other values are written to the
        /// header, together with the shortcut.
        /// </summary>
        public int PerturbationIndex = -1;

        /// <summary>
        /// Records which running direction the speed signs currently match;
        /// ScaleAccordingToRunningDirection updates it after flipping the signs.
        /// </summary>
        public bool CurrentRunningDirectionIsForward = true;

        /// <summary>
        /// Path of the backing file, set by Load and by Save's internal branch and read by
        /// DeleteFromDisc and CompareTo.
        /// </summary>
        public string FileLocation = "";

        /// <summary>
        /// Every public constructor chains here, so each new profile, including copies and the
        /// intermediate profiles built while loading, consumes one number from the counter.
        /// </summary>
        private BasicProfile()
        {
            lock (LockMe)
            {
                // in Tandem mode, _only_ ID 0 is allowed
                if (OptionsManagement.GetInstance.IsParaControl())
                    ID = 0;
                else
                    ID = IDCount++;
            }
        }

        /// <summary>
        /// True when at least one standard treadmill step asks for position control; a null step
        /// list gives false.
        /// </summary>
        public bool HasPositionControlSteps
        {
            get
            {
                if (ProfileSteps == null)
                {
                    return false;
                }
                foreach (BasicProfileStep s in ProfileSteps)
                {
                    if (s is RMProfileStepStandard)
                    {
                        if (((RMProfileStepStandard)s).UsePositionControl)
                            return true;
                    }
                }
                return false;
            }
        }

        // Flips every speed value in profile
        public void ScaleAccordingToRunningDirection()
        {
            foreach (BasicProfileStep s in ProfileSteps)
            {
                if (s is RMProfileStepStandard)
                {
                    if (((RMProfileStepStandard)s).SpeedValue != null)
                    {
                        ((RMProfileStepStandard)s).SpeedValue.SetValue(
                            ((RMProfileStepStandard)s).SpeedValue.Value * -1);
                    }
                }
                if (s is RMProfileStepHeartRate)
                {
                    if (((RMProfileStepHeartRate)s).StartSpeedValue != null)
                    {
                        ((RMProfileStepHeartRate)s).StartSpeedValue.SetValue(
                            ((RMProfileStepHeartRate)s).StartSpeedValue.Value * -1);
                    }
                    if (((RMProfileStepHeartRate)s).MaxSpeedValue != null)
                    {
                        ((RMProfileStepHeartRate)s).MaxSpeedValue.SetValue(
                            ((RMProfileStepHeartRate)s).MaxSpeedValue.Value * -1);
                    }
                }
                if (s is ProfileStepPerturbation)
                {
                    if (((ProfileStepPerturbation)s).SpeedValue != null)
                    {
                        ((ProfileStepPerturbation)s).SpeedValue.SetValue(
                            ((ProfileStepPerturbation)s).SpeedValue.Value * -1);
                    }
                }
            }
            // The profile is then tagged with the global direction, whatever it was tagged with
            // before the flip.
            CurrentRunningDirectionIsForward = OptionsManagement.GetInstance.RunningDirectionIsForward;
        }


        /// <summary>
        /// Raised only when UnsavedChanges actually changes value.
        /// </summary>
        public event EventHandler SaveStateChanged;
        private bool MyIsFavorite;
        private static BasicProfile MyPerturbationProfile = null;
        private static BasicProfile MyHighAccelerationProfile = null;
        private static BasicProfile MyPerturbationDummyProfile = null;
        /// <summary>
        /// Dirty flag; it should only be written through UnsavedChanges so that the event logic
        /// runs.
        /// </summary>
        private bool MyUnsavedChanges;
        public bool UnsavedChanges
        {
            get
            {
                return MyUnsavedChanges;
            }
            set
            {
                // Setting the same value again returns early, so subscribers get one notification
                // per transition.
                if (MyUnsavedChanges == value)
                {
                    return;
                }
                MyUnsavedChanges = value;
                if (SaveStateChanged != null)
                {
                    // BeginInvoke runs the handlers asynchronously on a thread-pool thread without
                    // waiting, so handlers must marshal to the UI thread themselves and may run
                    // after later state changes.
                    SaveStateChanged.BeginInvoke(this, new EventArgs(), null, null);
                }

            }
        }

        /// <summary>
        /// Builds or refreshes the quick-start and external profiles. The treadmill quick-start
        /// step takes a copy of the configured start speed, acceleration level 2 and elevation
        /// speed 0, so editing the step does not alter the option value. Existing treadmill and
        /// bicycle quick-start objects keep their identity and only get new step lists, so
        /// references held elsewhere stay valid.
        /// </summary>
        public static void InitQuickstart()
        {

            ObservableCollection<BasicProfileStep> quickStartStepsTreadmill = new ObservableCollection<BasicProfileStep>();
            ObservableCollection<BasicProfileStep> quickStartStepsBicycle = new ObservableCollection<BasicProfileStep>();

            quickStartStepsBicycle.Add(new BEProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                BasicProfileStep.PhaseEnum.Main,
                null,
                null,
                null,
                null,
                false,
                BEProfileStepStandard.StepControlMode.QuickStart,
                6));

            quickStartStepsTreadmill.Add(new RMProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                BasicProfileStep.PhaseEnum.Main,
                false,
                ((OptionSpeed)OptionsManagement.GetInstance.OptionsOwner[OptionsManagement.AvailableOptions.RM_StartSpeedQuickStart_242]).Value.Copy(),
                null,
                new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level),
                new ElevationSpeed(0),
                false));

            // The single "de" entry holds the same key that DefaultName returns for the
            // quick-start profiles.
            Dictionary<string, string> name
                       = new Dictionary<string, string>() {
                {"de", "quick_start_manual"}
                };


            // main profiles
            if (QuickStartProfileTreadmillWithoutSpeed == null)
            {

                ObservableCollection<BasicProfileStep> quickStartStepsTreadmillWithoutSpeed = new ObservableCollection<BasicProfileStep>();
                quickStartStepsTreadmillWithoutSpeed.Add(new RMProfileStepStandard(
                    new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                    BasicProfileStep.PhaseEnum.Main,
                    false,
                    null,
                    null,
                    null,
                    new ElevationSpeed(0),
                    false));
                QuickStartProfileTreadmillWithoutSpeed = new BasicProfile(name, null, quickStartStepsTreadmillWithoutSpeed, "", "", SpecialProfile.QuickStart);
            }

            if (QuickStartProfileTreadmill == null)
            {
                QuickStartProfileTreadmill = new BasicProfile(name, null, quickStartStepsTreadmill, "", "", SpecialProfile.QuickStart);
            }
            else
            {
                QuickStartProfileTreadmill.ProfileSteps = quickStartStepsTreadmill;
            }

            if (QuickStartProfileBicycle == null)
            {
                QuickStartProfileBicycle = new BasicProfile(name, null, quickStartStepsBicycle, "", "", SpecialProfile.QuickStart);
            }
            else
            {
                QuickStartProfileBicycle.ProfileSteps = quickStartStepsBicycle;
            }


            // external profile
            quickStartStepsTreadmill = new ObservableCollection<BasicProfileStep>();
            // Fresh collections are created so the external profiles do not share step lists with
            // the quick-start profiles.
            quickStartStepsBicycle = new ObservableCollection<BasicProfileStep>();

            // The external steps carry no target values: the bicycle step runs in Power mode
            // without a gear, and the treadmill step has neither speed nor elevation.
            quickStartStepsBicycle.Add(new BEProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                BasicProfileStep.PhaseEnum.Main,
                null,
                null,
                null,
                null,
                false,
                BEProfileStepStandard.StepControlMode.Power));

            quickStartStepsTreadmill.Add(new RMProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                BasicProfileStep.PhaseEnum.Main,
                false,
                null,
                null,
                null,
                null,
                false));

            // External profiles get no name, so the constructor gives them empty dictionaries and
            // DefaultName returns an empty string.
            if (ExternalProfileBicycle == null)
            {
                ExternalProfileBicycle = new BasicProfile(null, null, quickStartStepsBicycle, "", "", SpecialProfile.None);
            }
            else
            {
                ExternalProfileBicycle.ProfileSteps = quickStartStepsBicycle;
            }

            if (ExternalProfileTreadmill == null)
            {
                ExternalProfileTreadmill = new BasicProfile(null, null, quickStartStepsTreadmill, "", "", SpecialProfile.None);
            }
            else
            {
                CreateBikeProfiles();
            }

        }

        /// <summary>
        /// Rebuilds the three prescaled bicycle profiles, each a single endless time step.
        /// PowerProfile and TorqueProfile are replaced by new objects on every call, while an
        /// existing RPMProfile keeps its identity and only gets new steps.
        /// </summary>
        internal static void CreateBikeProfiles()
        {
            ObservableCollection<BasicProfileStep> bikeSteps = new ObservableCollection<BasicProfileStep>();
            // Arguments follow the BEProfileStepStandard order used in LoadFromText: power,
            // torque, level, isoRev, startManual, mode, gear; here only the power slot is filled,
            // with 50.
            bikeSteps.Add(new BEProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                BasicProfileStep.PhaseEnum.Main,
                new PowerValue(50),
                null,
                null,
                null,
                false,
                BEProfileStepStandard.StepControlMode.Power));

            Dictionary<string, string> name
                       = new Dictionary<string, string>() {
                {"de", "Leistungsprofil"},
                {"en", "Power profile"}
                };
            PowerProfile = new BasicProfile(name, null, bikeSteps, "", "", SpecialProfile.BikePower);

            bikeSteps = new ObservableCollection<BasicProfileStep>();
            // Torque 5 goes into the torque slot, with control mode Torque.
            bikeSteps.Add(new BEProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                BasicProfileStep.PhaseEnum.Main,
                null,
                5d,
                null,
                null,
                false,
                BEProfileStepStandard.StepControlMode.Torque));

            name = new Dictionary<string, string>() {
                {"de", "Drehmomentprofil"},
                {"en", "Torque profile"}
                };
            TorqueProfile = new BasicProfile(name, null, bikeSteps, "", "", SpecialProfile.BikeTorque);

            bikeSteps = new ObservableCollection<BasicProfileStep>();
            // IsoRev 80 goes into the isoRev slot; SetIsoRPM later overwrites it in step 0.
            bikeSteps.Add(new BEProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue),
                BasicProfileStep.PhaseEnum.Main,
                null,
                null,
                null,
                80,
                false,
                BEProfileStepStandard.StepControlMode.Iso));

            name = new Dictionary<string, string>() {
                {"de", "Isokinetik"},
                {"en", "Isokinetic"}
                };
            Dictionary<string, string> description
                       = new Dictionary<string, string>() {
                {"de", "Isokinetisches Trainig. Es wird eine Drehzahl vorgegeben. Der Widerstand wird so geregelt, dass die Drehzahl gehalten werden kann."},
                {"en", "Isokinetic training. A target revolution is set. The load will be changed in order to hold the set revolution."}
                };

            if (RPMProfile == null)
            {
                RPMProfile = new BasicProfile(name, description, bikeSteps, "", "", SpecialProfile.BikeIso);
            }
            else
            {
                RPMProfile.ProfileSteps = bikeSteps;
            }
        }

        /// <summary>
        /// Raised with false after each quick-start setter below and with true at the end of a
        /// reset.
        /// </summary>
        public static event EventHandler<EventArgsQuickStartSpeed> StartSpeedQuickStartChanged;
        /// <summary>
        /// Clamps the requested speed into the configured range before storing it in the first step
        /// of the treadmill quick-start profile. Max is checked before Min, and both compare in the
        /// current display unit, e.g. with a maximum of 20 a request of 25 is replaced by a copy of
        /// the maximum. Step 0 must be an RMProfileStepStandard, as InitQuickstart creates it.
        /// </summary>
        internal static void SetStartSpeedQuickStart(SpeedValue newStartSpeed, AccelerationValue newAcceleration)
        {
            if (newStartSpeed.GetValueForCurrentUnit() > OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit())
            {
                newStartSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();
            }
            if (newStartSpeed.GetValueForCurrentUnit() < OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
            {
                newStartSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();
            }

            ((RMProfileStepStandard)QuickStartProfileTreadmill.ProfileSteps[0]).SpeedValue = newStartSpeed;
            ((RMProfileStepStandard)QuickStartProfileTreadmill.ProfileSteps[0]).AccelerationSpeedValue = newAcceleration;
            if (StartSpeedQuickStartChanged != null)
                StartSpeedQuickStartChanged(null, new EventArgsQuickStartSpeed(false));
        }
        /// <summary>
        /// Changes only the acceleration of the quick-start treadmill step and leaves its speed as
        /// it is.
        /// </summary>
        internal static void SetStartAccelQuickStart(AccelerationValue newAcceleration)
        {
            ((RMProfileStepStandard)QuickStartProfileTreadmill.ProfileSteps[0]).AccelerationSpeedValue = newAcceleration;
            if (StartSpeedQuickStartChanged != null)
                StartSpeedQuickStartChanged(null, new EventArgsQuickStartSpeed(false));
        }
        /// <summary>
        /// Sets the gear of the bicycle quick-start step; step 0 must be a BEProfileStepStandard
        /// for the cast to succeed.
        /// </summary>
        internal static void SetStartGearQuickStart(byte newGear)
        {
            ((BEProfileStepStandard)QuickStartProfileBicycle.ProfileSteps[0]).Gear = newGear;
            if (StartSpeedQuickStartChanged != null)
                StartSpeedQuickStartChanged(null, new EventArgsQuickStartSpeed(false));
        }
        /// <summary>
        /// Writes the isokinetic target into step 0 of RPMProfile without raising
        /// StartSpeedQuickStartChanged; RPMProfile must already exist, which requires that
        /// CreateBikeProfiles has run.
        /// </summary>
        internal static void SetIsoRPM(int newRPM)
        {
            ((BEProfileStepStandard)RPMProfile.ProfileSteps[0]).IsoRev = newRPM;
        }
        /// <summary>
        /// Restores the defaults: gear 6 on a bicycle, otherwise the configured start speed with
        /// acceleration level 2, negated when running backwards, e.g. a configured 3 becomes -3.
        /// The setter already raises the event with false, so listeners then get a second
        /// notification with true.
        /// </summary>
        internal static void ResetStartSpeedQuickStart()
        {
            if (OptionsManagement.IsBicycleErgometer)
                SetStartGearQuickStart(6);
            else if (OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                SetStartSpeedQuickStart(((OptionSpeed)OptionsManagement.GetInstance.OptionsOwner[OptionsManagement.AvailableOptions.RM_StartSpeedQuickStart_242]).Value.Copy(),
                  new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level));
            }
            else
            {
                // The option value is copied first so that negating it does not change the stored
                // setting.
                SpeedValue newStartSpeed = ((OptionSpeed)OptionsManagement.GetInstance.OptionsOwner[OptionsManagement.AvailableOptions.RM_StartSpeedQuickStart_242]).Value.Copy();
                newStartSpeed.SetValue(newStartSpeed.Value * -1);
                SetStartSpeedQuickStart(newStartSpeed, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level));
            }
            if (StartSpeedQuickStartChanged != null)
                StartSpeedQuickStartChanged(null, new EventArgsQuickStartSpeed(true));
        }

        /// <summary>
        /// Display name: the quick-start treadmill and bicycle profiles return their fixed key;
        /// others return the entry for the current UI language, else whichever entry the dictionary
        /// enumerates first, else an empty string.
        /// </summary>
        public string DefaultName
        {
            get
            {
                if (this == QuickStartProfileTreadmill || this == QuickStartProfileBicycle)
                {
                    return "quick_start_manual";
                }
                if (Name == null || Name.Count == 0)
                {
                    return "";
                }
                if (Name.ContainsKey(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.GetInstance.CurrentLanguage)))
                {
                    return Name[DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.GetInstance.CurrentLanguage)];
                }
                // The loop returns on its first entry and only serves to pick any available name.
                foreach (string key in Name.Keys)
                {
                    return Name[key];
                }
                return "";
            }
        }

        // Profile step with a specific distance (e.g. height profile)
        public double GetDistanceProfileAltitudeDifference(out BasicProfileStep stepAtDistance, int? distance, out double distanceCovered)
        {
            // Walks the steps in order, adding each step length to distanceCovered and, for
            // positive grades, grade/100 times the length to the result, e.g. a 1000 step at 5 %
            // adds 50. When distanceCovered first exceeds distance (strictly), that step goes to
            // stepAtDistance and the climb returned includes the whole step. For example, with
            // distance 1200 and steps 1000 and 500, the second step is returned once 1500 is
            // reached.
            stepAtDistance = null;
            double result = 0d;
            double myElevation = 0d;
            distanceCovered = 0;
            foreach (BasicProfileStep bic in ProfileSteps)
            {
                if (bic.GetType() == typeof(RMProfileStepStandard))
                {
                    RMProfileStepStandard RMProfileStepStandard = (RMProfileStepStandard)bic;
                    // A standard treadmill step that is not distance based, or any standard
                    // bicycle step, ends the walk with 0; other step types are skipped.
                    if (RMProfileStepStandard.Interval.Type != IntervalType.TypeEnum.Distance)
                    {
                        return 0d;
                    }
                    if (RMProfileStepStandard.ElevationValue != null)
                    {
                        myElevation = RMProfileStepStandard.ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                    }
                    distanceCovered = distanceCovered + RMProfileStepStandard.Interval.Value;
                    // Downhill grades are not added, so the result only ever grows and gives the
                    // total ascent rather than a net height difference.
                    if (myElevation > 0)
                    {
                        result = result + myElevation / 100d * (double)RMProfileStepStandard.Interval.Value;
                    }
                    if (distance != null && distanceCovered > (double)distance)
                    {
                        stepAtDistance = RMProfileStepStandard;
                        return result;
                    }
                }
                else
                {
                    if (bic.GetType() == typeof(BEProfileStepStandard))
                    {
                        return 0d;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Null steps throw, while null name or description become empty dictionaries. Handlers are
        /// attached to every step and to the collection here. UnsavedChanges is reset last because
        /// setting PerturbationShortCut above marks the profile as changed.
        /// </summary>
        public BasicProfile(Dictionary<string, string> name, Dictionary<string, string> description, ObservableCollection<BasicProfileStep> steps, string creator, string creationDate, BasicProfile.SpecialProfile specialProfile = BasicProfile.SpecialProfile.None, int perturbationIndex = -1, Key? perturbationShortCut = null, bool isOriginalForwardDirection = true, bool isFavorite = false) : this()
        {
            this.CurrentRunningDirectionIsForward = isOriginalForwardDirection;
            this.PerturbationShortCut = perturbationShortCut;
            this.PerturbationIndex = perturbationIndex;
            this.SpecialProfileIndicator = specialProfile;
            this.IsFavorite = isFavorite;

            if (name == null)
            {
                name = new Dictionary<string, string>();
            }
            if (description == null)
            {
                description = new Dictionary<string, string>();
            }
            if (steps == null)
            {
                throw new Exception("profile must have steps!");
            }
            ProfileSteps = steps;
            foreach (BasicProfileStep current in ProfileSteps)
            {
                current.StepChanged += new EventHandler(this.ProfileStep_StepChanged);
            }
            Name = name;
            Description = description;
            CreationDate = creationDate;
            Creator = creator;
            if (IsDistanceProfile)
            {
            }
            ProfileSteps.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.ProfileSteps_CollectionChanged);
            UnsavedChanges = false;
        }
        /// <summary>
        /// Keeps StepChanged subscriptions in line with the collection for added, removed and
        /// replaced steps. Any collection action, including moves, marks the profile as changed.
        /// </summary>
        private void ProfileSteps_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (BasicProfileStep current in e.NewItems)
                {
                    current.StepChanged += new EventHandler(this.ProfileStep_StepChanged);
                }
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (BasicProfileStep current in e.OldItems)
                {
                    current.StepChanged -= new EventHandler(this.ProfileStep_StepChanged);
                }
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach (BasicProfileStep current in e.NewItems)
                {
                    current.StepChanged += new EventHandler(this.ProfileStep_StepChanged);
                }
                foreach (BasicProfileStep current in e.OldItems)
                {
                    current.StepChanged -= new EventHandler(this.ProfileStep_StepChanged);
                }
            }
            UnsavedChanges = true;
        }
        /// <summary>
        /// Any change reported by a step marks the whole profile as changed.
        /// </summary>
        private void ProfileStep_StepChanged(object sender, EventArgs e)
        {
            UnsavedChanges = true;
        }


        /// <summary>
        /// True when no step is time based (seconds, milliseconds or variable milliseconds); an
        /// empty step list counts as a distance profile.
        /// </summary>
        public bool IsDistanceProfile
        {
            get
            {
                foreach (BasicProfileStep bic in ProfileSteps)
                {
                    if (bic.Interval.Type == IntervalType.TypeEnum.Time || bic.Interval.Type == IntervalType.TypeEnum.Time_ms || bic.Interval.Type == IntervalType.TypeEnum.Time_ms_variable)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// True when no step is distance based, so steps in seconds and milliseconds can be mixed;
        /// an empty list is both a time profile and a distance profile.
        /// </summary>
        public bool IsTimeProfile
        {
            get
            {
                foreach (BasicProfileStep bic in ProfileSteps)
                {
                    if (bic.Interval.Type == IntervalType.TypeEnum.Distance)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// True only when every step is a standard bicycle step with a power value; any other step
        /// makes it false, and an empty list yields true.
        /// </summary>
        public bool IsPowerProfile
        {
            get
            {
                foreach (BasicProfileStep bic in ProfileSteps)
                {
                    if (bic is BEProfileStepStandard)
                    {
                        if (((BEProfileStepStandard)bic).PowerValue == null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Same rule as IsPowerProfile, but checking for a torque value.
        /// </summary>
        public bool IsTorqueProfile
        {
            get
            {
                foreach (BasicProfileStep bic in ProfileSteps)
                {
                    if (bic is BEProfileStepStandard)
                    {
                        if (!((BEProfileStepStandard)bic).TorqueValue.HasValue)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Total duration in seconds, or null as soon as a distance step is met. Millisecond steps
        /// are divided by 1000, and variable steps use their minimum when it is set, e.g. 60 s plus
        /// 300 ms plus a variable step with minimum 1500 gives 61.8.
        /// </summary>
        public double? TimeLength
        {
            get
            {
                double result = 0;
                foreach (BasicProfileStep bic in ProfileSteps)
                {
                    switch (bic.Interval.Type)
                    {
                        case IntervalType.TypeEnum.Time:
                            result += (double)bic.Interval.Value;
                            break;
                        case IntervalType.TypeEnum.Time_ms:
                            result += (double)bic.Interval.Value / 1000;
                            break;
                        case IntervalType.TypeEnum.Time_ms_variable:
                            // A variable step counts with its shortest possible length, or with
                            // Value when no minimum is set.
                            result += ((!bic.Interval.MinValue.HasValue) ? ((double)bic.Interval.Value / 1000) : ((double)bic.Interval.MinValue.Value / 1000));
                            break;
                        case IntervalType.TypeEnum.Distance:
                            return null;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Sum of the distance steps, or null when any step counts in whole seconds. Millisecond
        /// steps neither add length nor force null, e.g. distance steps of 400 and 600 with a 300
        /// ms step give 1000.
        /// </summary>
        public int? DistanceLength
        {
            get
            {
                int result = 0;
                foreach (BasicProfileStep bic in ProfileSteps)
                {
                    if (bic.Interval.Type == IntervalType.TypeEnum.Distance)
                    {
                        result += bic.Interval.Value;
                    }
                    if (bic.Interval.Type == IntervalType.TypeEnum.Time)
                    {
                        return null;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Peak speed in m/s over perturbation and standard treadmill steps. Forward running keeps
        /// the largest value and backward running the most negative one, both starting from 0, e.g.
        /// speeds -1 and -2.5 while running backwards give -2.5. Any heart-rate step or standard
        /// bicycle step makes the result null.
        /// </summary>
        public SpeedValue MaxSpeed
        {
            get
            {
                double result = 0;
                foreach (BasicProfileStep bic in ProfileSteps)
                {
                    if (bic is RMProfileStepHeartRate)
                    {
                        return null;
                    }
                    else
                    {
                        if (bic is BEProfileStepHeartRate || bic is BEProfileStepStandard)
                        {
                            return null;
                        }
                        else
                        {
                            if (bic is ProfileStepPerturbation)
                            {
                                if (((ProfileStepPerturbation)bic).SpeedValue != null)
                                {
                                    if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                                    {
                                        if (((ProfileStepPerturbation)bic).SpeedValue.GetValue(SpeedValue.UnitType.ms) > result)
                                        {
                                            result = ((ProfileStepPerturbation)bic).SpeedValue.GetValue(SpeedValue.UnitType.ms);
                                        }
                                    }
                                    else
                                    {
                                        if (((ProfileStepPerturbation)bic).SpeedValue.GetValue(SpeedValue.UnitType.ms) < result)
                                        {
                                            result = ((ProfileStepPerturbation)bic).SpeedValue.GetValue(SpeedValue.UnitType.ms);
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // A non-perturbation step flagged Standard is cast to
                                // RMProfileStepStandard, so another class carrying that flag would
                                // make the cast throw.
                                if (bic.StepTypeEnum == BasicProfileStep.StepType.Standard)
                                {
                                    if (((RMProfileStepStandard)bic).SpeedValue != null)
                                    {
                                        if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                                        {
                                            if (((RMProfileStepStandard)bic).SpeedValue.GetValue(SpeedValue.UnitType.ms) > result)
                                            {
                                                result = ((RMProfileStepStandard)bic).SpeedValue.GetValue(SpeedValue.UnitType.ms);
                                            }
                                        }
                                        else
                                        {
                                            if (((RMProfileStepStandard)bic).SpeedValue.GetValue(SpeedValue.UnitType.ms) < result)
                                            {
                                                result = ((RMProfileStepStandard)bic).SpeedValue.GetValue(SpeedValue.UnitType.ms);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                return new SpeedValue(result, SpeedValue.UnitType.ms);
            }
        }
        /// <summary>
        /// Highest grade in percent over standard treadmill steps, starting from 0 so that only
        /// negative grades give 0; heart-rate or bicycle steps make the result null.
        /// </summary>
        public ElevationValue MaxElevation
        {
            get
            {
                double result = 0;
                foreach (BasicProfileStep bic in ProfileSteps)
                {
                    if (bic is RMProfileStepHeartRate)
                    {
                        return null;
                    }
                    else
                    {
                        if (bic is BEProfileStepStandard || bic is BEProfileStepHeartRate)
                        {
                            return null;
                        }
                        else
                        {
                            if (!(bic is ProfileStepPerturbation) && bic.StepTypeEnum == BasicProfileStep.StepType.Standard && ((RMProfileStepStandard)bic).ElevationValue != null && ((RMProfileStepStandard)bic).ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent) > result)
                            {
                                result = ((RMProfileStepStandard)bic).ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                            }
                        }
                    }
                }

                OptionElevation myMaxElevation
                                = (OptionElevation)
                                (OptionsManagement.GetInstance.GetOption(
                                  OptionsManagement.AvailableOptions.RM_MaxElevation_222,
                                  typeof(OptionElevation)
                                  )
                                 );
                return new ElevationValue(result, ElevationValue.ElevationUnitEnum.Percent);
            }
        }

        /// <summary>
        /// Shifts bicycle steps by diffLevel. In QuickStart mode each set gear moves and stays
        /// within 1..21, e.g. gear 20 plus 3 gives 21 and gear 2 minus 4 gives 1. In Power mode
        /// each set level moves and stays within 1..15, and other modes change nothing. The foreach
        /// casts every step to BEProfileStepStandard, so a profile containing any other step type
        /// throws InvalidCastException.
        /// </summary>
        public void ScaleProfile(int diffLevel, BEProfileStepStandard.StepControlMode m)
        {
            if (m == BEProfileStepStandard.StepControlMode.QuickStart)
            {
                foreach (BEProfileStepStandard ps in ProfileSteps)
                {
                    if (ps.Gear != null)
                    {
                        int? myLevel = ps.Gear + diffLevel;
                        if (myLevel < 1)
                        {
                            myLevel = 1;
                        }
                        if (myLevel > 21)
                        {
                            myLevel = 21;
                        }
                        ps.Gear = (byte?)myLevel;
                    }
                }
                return;
            }
            if (m == BEProfileStepStandard.StepControlMode.Power)
            {
                foreach (BEProfileStepStandard ps in ProfileSteps)
                {
                    int? myLevel = ps.Level;
                    if (myLevel.HasValue)
                    {
                        myLevel = myLevel + diffLevel;
                        if (myLevel < 1)
                        {
                            myLevel = 1;
                        }
                        if (myLevel > 15)
                        {
                            myLevel = 15;
                        }
                        ps.Level = myLevel;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new profile from each step's own Copy and from new name and description
        /// dictionaries, so adding or removing entries on the copy leaves this profile's
        /// collections alone. The copy's creation date is now, it keeps FileLocation, and it gets a
        /// fresh ID unless keepId is true. Running direction and favorite are not passed, so they
        /// take the constructor defaults of forward and not favorite.
        /// </summary>
        public BasicProfile Copy(bool keepId = false)
        {
            Dictionary<string, string> name = new Dictionary<string, string>();
            Dictionary<string, string> description = new Dictionary<string, string>(); ;
            ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();
            foreach (BasicProfileStep bic in ProfileSteps)
            {
                steps.Add(bic.Copy());
            }
            foreach (string key in Name.Keys)
            {
                name.Add((string)key.Clone(), (string)Name[key].Clone());
            }
            foreach (string key in Description.Keys)
            {
                description.Add((string)key.Clone(), (string)Description[key].Clone());
            }
            BasicProfile bp = new BasicProfile(
                name,
                description,
                steps,
                Creator,
                DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"),
                this.SpecialProfileIndicator,
                PerturbationIndex,
                PerturbationShortCut);
            bp.FileLocation = FileLocation;
            if (keepId) bp.ID = ID;
            return bp;
        }

        /// <summary>
        /// Builds a new profile whose standard treadmill and perturbation steps come from each
        /// step's Scale with the given factors; all other steps are copied. Unlike Copy it keeps
        /// CreationDate, running direction and favorite, but it still draws a new ID through the
        /// constructor, so callers that need the old ID, such as LoadFromText, set it afterwards.
        /// </summary>
        public BasicProfile ScaleProfile(double time, double speed, double elevation)
        {
            Dictionary<string, string> name = new Dictionary<string, string>();
            Dictionary<string, string> description = new Dictionary<string, string>(); ;
            ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();

            foreach (string key in Name.Keys)
            {
                name.Add((string)key.Clone(), (string)Name[key].Clone());
            }
            foreach (string key in Description.Keys)
            {
                description.Add((string)key.Clone(), (string)Description[key].Clone());
            }

            foreach (BasicProfileStep bic in ProfileSteps)
            {
                if (bic is RMProfileStepStandard)
                {
                    steps.Add(bic.Scale(time, speed, elevation));
                }
                else
                {
                    if (bic is ProfileStepPerturbation)
                    {
                        steps.Add(bic.Scale(time, speed, elevation));
                    }

                    else
                    {
                        steps.Add(bic.Copy());
                    }
                }
            }
            return new BasicProfile(
                name,
                description,
                steps,
                Creator,
                CreationDate,
                this.SpecialProfileIndicator,
                PerturbationIndex,
                PerturbationShortCut,
                CurrentRunningDirectionIsForward,
                IsFavorite);
        }

        /// <summary>
        /// Index of the first cooldown step, or -1 when there is none.
        /// </summary>
        public int GetCooldownStepIndex
        {
            get
            {
                for (int i = 0; i < ProfileSteps.Count; i++)
                {
                    if (ProfileSteps[i].Phase == BasicProfileStep.PhaseEnum.Cooldown)
                    {
                        return i;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// First cooldown step, or null; this is the step at the index that GetCooldownStepIndex
        /// returns.
        /// </summary>
        public BasicProfileStep GetCooldownStep
        {
            get
            {
                foreach (BasicProfileStep bic in ProfileSteps)
                {
                    if (bic.Phase == BasicProfileStep.PhaseEnum.Cooldown)
                    {
                        return bic;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Fills the polyline with a stepped speed curve. For each step it adds a point at the
        /// previous x and the step's height, then one at the step's end x; x is the accumulated
        /// time in milliseconds times the width per millisecond, and y grows downwards from the
        /// zero line. With height 100 and a minimum speed of 0, zero is 95; with a maximum of 5 m/s
        /// each m/s is 19 px, so 2 m/s is drawn at y 57.
        /// </summary>
        public void GetProfileLine(Polyline line, int width, int height)
        {
            line.Points.Clear();
            double widthLength;
            double stepHeightPositiv;
            double stepHeightNegativ;

            double maxSpeed = OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms);
            double minSpeed = OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms);
            double zero = 0;
            // The baseline sits 5 px above the bottom, raised by the share of the drawing height
            // that half of the negative speed range takes; with a minimum speed of 0 the raise is
            // 0.
            if (OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                zero = height -
                    (Math.Abs(minSpeed / 2) * Math.Abs((height - 5) /
                    Math.Abs((maxSpeed - minSpeed) / 2))) - 5;
            }
            else
            {
                zero = height -
                    (Math.Abs(minSpeed / 2) * Math.Abs((height - 5) /
                    Math.Abs((maxSpeed - minSpeed) / 2))) - 5;
            }
            // Pixels per m/s above and below the baseline; stepHeightNegativ keeps the sign of
            // minSpeed.
            stepHeightPositiv = Math.Abs(zero / maxSpeed);
            stepHeightNegativ = Math.Abs(height - zero) / minSpeed;
            if (stepHeightPositiv == double.NaN || double.IsInfinity(stepHeightPositiv))
            {
                stepHeightPositiv = stepHeightNegativ * -1;
            }
            if (stepHeightNegativ == double.NaN || double.IsInfinity(stepHeightNegativ))
            {
                stepHeightNegativ = stepHeightPositiv * -1;
            }

            int sumDistance = 0;

            // For a 300 px width and a 60 s profile, one millisecond is 0.005 px, so a 60 s step
            // ends at x 300. Without a time length, as with distance steps, or with an infinite
            // ratio from a zero length, one millisecond is one pixel.
            widthLength = 1;
            if (TimeLength != null)
            {
                widthLength = width / ((double)TimeLength * 1000);
            }
            if (Double.IsInfinity(widthLength)) widthLength = 1;


            foreach (BasicProfileStep bic in ProfileSteps)
            {
                // Distance steps add no width, so their segments collapse into vertical jumps.
                switch (bic.Interval.Type)
                {
                    case IntervalType.TypeEnum.Time:
                        sumDistance += bic.Interval.Value * 1000;
                        break;
                    case IntervalType.TypeEnum.Time_ms:
                        sumDistance += bic.Interval.Value;
                        break;
                    case IntervalType.TypeEnum.Time_ms_variable:
                        // A variable step advances x by its minimum, or by nothing when no minimum
                        // is set.
                        sumDistance += bic.Interval.MinValue.HasValue ? bic.Interval.MinValue.Value : 0;
                        break;
                    case IntervalType.TypeEnum.Distance:
                        break;
                }

                double heightOfStep = 0;

                if (bic is RMProfileStepStandard)
                {
                    RMProfileStepStandard RMProfileStepStandard = (RMProfileStepStandard)bic;
                    if (RMProfileStepStandard.SpeedValue != null)
                    {
                        heightOfStep = RMProfileStepStandard.SpeedValue.GetValue(SpeedValue.UnitType.ms);
                        // Speeds below the configured minimum are drawn at the minimum.
                        if (RMProfileStepStandard.SpeedValue < OptionsManagement.GetInstance.MinSpeed)
                        {
                            heightOfStep = OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms);
                        }
                    }
                }
                else
                {
                    // Perturbation steps without a fixed speed are drawn at their minimum speed;
                    // steps of other types stay at height 0.
                    if (bic is ProfileStepPerturbation)
                    {
                        ProfileStepPerturbation profileStepPerturbation = (ProfileStepPerturbation)bic;
                        if (profileStepPerturbation.SpeedValue != null)
                        {
                            heightOfStep = profileStepPerturbation.SpeedValue.GetValue(SpeedValue.UnitType.ms);
                            if (profileStepPerturbation.SpeedValue < OptionsManagement.GetInstance.MinSpeed)
                            {
                                heightOfStep = OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms);
                            }
                        }
                        else if (profileStepPerturbation.MinSpeedValue != null)
                        {
                            heightOfStep = profileStepPerturbation.MinSpeedValue.GetValue(SpeedValue.UnitType.ms);
                            if (profileStepPerturbation.MinSpeedValue < OptionsManagement.GetInstance.MinSpeed)
                            {
                                heightOfStep = OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms);
                            }
                        }

                    }

                }
                // line in the middle or below
                double yShiftJustNevativ;

                // Backward running mirrors the offset around the baseline.
                if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    yShiftJustNevativ = zero - heightOfStep * ((heightOfStep >= 0) ? stepHeightPositiv : stepHeightNegativ);
                }
                else
                {
                    yShiftJustNevativ = zero + heightOfStep * ((heightOfStep >= 0) ? stepHeightPositiv : stepHeightNegativ);
                }
                // A NaN offset, e.g. from a zero speed range, is drawn at the top edge, and points
                // above the top are clamped to 0 below.
                if (double.IsNaN(yShiftJustNevativ)) yShiftJustNevativ = 0;



                // The first point starts at x 0; later points repeat the last x to form the
                // vertical edge of the step.
                if (line.Points.Count == 0)
                {
                    line.Points.Add(new Point(0,
                      (yShiftJustNevativ < 0) ? 0 : yShiftJustNevativ));
                }
                else
                {
                    line.Points.Add(new Point(line.Points[line.Points.Count - 1].X,
                      (yShiftJustNevativ < 0) ? 0 : yShiftJustNevativ));
                }
                line.Points.Add(new Point(sumDistance * widthLength,
                 (yShiftJustNevativ < 0) ? 0 : yShiftJustNevativ));



            }
        }

        /// <summary>
        /// Serializes without the ID and returns false when serialization failed, which shows as an
        /// empty string. In the internal branch, unless overwrite is set, underscores are put
        /// before the file name until the name is free, e.g. "a.xml" becomes "_a.xml" and then
        /// "__a.xml"; write errors there propagate to the caller. The other branch catches every
        /// error and returns false.
        /// </summary>
        public bool Save(string path, bool intern, bool overwrite = false)
        {
            string content = GetProfileAsString(false);
            if (content == "")
            {
                return false;
            }
            if (intern)
            {
                if (!overwrite)
                {
                    while (File.Exists(path))
                    {
                        FileInfo fi = new FileInfo(path);
                        path = System.IO.Path.Combine(fi.DirectoryName, "_" + fi.Name);
                    }
                }

                File.WriteAllText(path, content);
                FileLocation = path;
                if (path == ProfileManagement.UserProfileDirectoryPath)
                {
                    ProfileManagement.Instance.AddUserProfile(path, out bool temp);
                }

                UnsavedChanges = false;
                return true;
            }
            else
            {

                DirectoryInfo di;
                // In window para-control mode the directory comes from path. The profile, with its
                // ID, is also sent to the main terminal when overwriting over a remote interface;
                // a popup appears when that send fails or when this case does not apply. In other
                // modes the selected USB stick is used.
                if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                {
                    // Add open profile to MSR >>START
                    if (overwrite && MSRInterface.GetInstance is MSRRemote)
                    {
                        if (!MSRRemote.Instance.AddUserProfileToMainTerminal(GetProfileAsString(true)))
                        {
                            GuiHelper.SetPopup(GuiHelper.GetString("AddUserProfileError"), 5);
                        }
                    }
                    else
                    {
                        GuiHelper.SetPopup(GuiHelper.GetString("AddUserProfileError"), 5);
                    }
                    //Add open profile to MSR >>END

                    di = new FileInfo(path).Directory;
                }
                else
                {
                    di = CommonFunctions.SelectedUSBStick;
                }

                try
                {
                    // path is joined under the directory, and Path.Combine returns path unchanged
                    // when it is rooted; underscores are put before the whole path string until no
                    // file exists.
                    while (File.Exists(System.IO.Path.Combine(di.FullName, path)))
                    {
                        path = "_" + path;
                    }

                    File.WriteAllText(System.IO.Path.Combine(di.FullName, path), content);
                    // Files written into the user profile directory are registered with
                    // ProfileManagement; FileLocation is not updated in this branch.
                    if (di.FullName == ProfileManagement.UserProfileDirectoryPath)
                    {
                        bool isNew;
                        ProfileManagement.Instance.AddUserProfile((System.IO.Path.Combine(di.FullName, path)), out isNew);
                    }

                    UnsavedChanges = false;
                    return true;
                }
                catch (Exception exc)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Writes the profile as indented XML: a Profile root holding a Header of metadata and a
        /// ProfileSteps list. Thread cultures are switched to en-US so numbers use a dot decimal
        /// point, and the finally block restores them. On any exception the builder is cleared and
        /// the result is an empty string, which Save treats as a failure.
        /// </summary>
        internal string GetProfileAsString(bool addID = true)
        {
            CultureInfo curLang = System.Threading.Thread.CurrentThread.CurrentUICulture;
            CultureInfo curCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            StringBuilder m_StringBuilder = new StringBuilder();
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();

                settings.Indent = true;

                settings.Encoding = System.Text.Encoding.UTF8;



                // An XmlWriter over a StringBuilder declares utf-16 in the XML declaration
                // whatever Encoding says; the final Replace changes that text to utf-8 to match
                // files written from this string.
                XmlWriter xmlwr = XmlWriter.Create(m_StringBuilder, settings);
                xmlwr.WriteStartDocument();
                xmlwr.WriteStartElement("Profile");

                xmlwr.WriteStartElement("Header");
                xmlwr.WriteStartElement("CreationDate");
                // A null creation date is replaced with today's long date in en-US form.
                xmlwr.WriteValue((CreationDate == null) ? DateTime.Now.ToLongDateString() : CreationDate);
                xmlwr.WriteEndElement();
                // Favorite is written only when true; LoadFromText treats a missing tag as false.
                if (IsFavorite)
                {
                    xmlwr.WriteStartElement("TagFavorite");
                    xmlwr.WriteValue(IsFavorite);
                    xmlwr.WriteEndElement(); //TagFavorite
                }

                xmlwr.WriteStartElement("Creator");
                xmlwr.WriteValue((Creator != null) ? Creator : "Contoso GUI SW");
                xmlwr.WriteEndElement();

                // The device type comes from the machine option, not from the steps; LoadFromText
                // uses it to choose bicycle or treadmill standard steps and to refuse treadmill
                // files on a bicycle.
                xmlwr.WriteStartElement("DeviceType");
                if (OptionsManagement.IsBicycleErgometer)
                    xmlwr.WriteValue("Torqualizer");
                else
                    xmlwr.WriteValue("Treadmill");
                xmlwr.WriteEndElement();

                if (Name != null)
                {
                    foreach (string key in Name.Keys)
                    {

                        xmlwr.WriteStartElement("Name");
                        xmlwr.WriteAttributeString("Language", key);
                        xmlwr.WriteValue(Name[key]);
                        xmlwr.WriteEndElement();
                    }
                }

                if (Description != null)
                {
                    foreach (string key in Description.Keys)
                    {

                        xmlwr.WriteStartElement("ShortDescription");
                        xmlwr.WriteAttributeString("Language", key);
                        xmlwr.WriteValue(Description[key]);
                        xmlwr.WriteEndElement();
                    }
                }

                // Written when the global running direction is backward, matching the signs of the
                // stored speeds; LoadFromText flips the speeds when the file's direction differs
                // from the current one.
                if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    xmlwr.WriteStartElement("NegativeRunningDirection");
                    xmlwr.WriteValue(true);
                    xmlwr.WriteEndElement();
                }
                xmlwr.WriteStartElement("Special");
                // The enum is stored as its number, so the values of SpecialProfile must stay
                // stable.
                xmlwr.WriteValue((uint)SpecialProfileIndicator);
                xmlwr.WriteEndElement();

                // Save passes false here, while sending to the main terminal uses true so the ID
                // is included.
                if (addID)
                {
                    xmlwr.WriteStartElement("ID");
                    xmlwr.WriteValue(ID);
                    xmlwr.WriteEndElement();
                }

                // The shortcut is written only together with a PerturbationIndex, so a shortcut on
                // a profile without an index is not saved.
                if (PerturbationIndex != -1)
                {
                    xmlwr.WriteStartElement("PerturbationIndex");
                    xmlwr.WriteValue((uint)PerturbationIndex);
                    xmlwr.WriteEndElement();
                    if (PerturbationShortCut != null)
                    {
                        xmlwr.WriteStartElement("PerturbationShortCut");
                        xmlwr.WriteValue(PerturbationShortCut.ToString());
                        xmlwr.WriteEndElement();
                    }
                }

                xmlwr.WriteEndElement(); //Header


                xmlwr.WriteStartElement("ProfileSteps");

                // AddStepString opens the Step element but leaves it open, so this loop closes it;
                // both places must change together.
                foreach (BasicProfileStep bic in ProfileSteps)
                {
                    // Add step
                    AddStepString(xmlwr, bic);
                    xmlwr.WriteEndElement(); //Step
                }
                xmlwr.WriteEndElement(); //ProfileSteps
                xmlwr.WriteEndElement(); //Profile
                xmlwr.WriteEndDocument();
                xmlwr.Flush(); //create file

            }
            catch (Exception exc)
            {
                m_StringBuilder.Clear();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = curLang;
                System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
            }

            return m_StringBuilder.ToString().Replace(@"utf-16", @"utf-8");
        }
        /// <summary>
        /// Writes one Step element with Phase, StepType and StartManual attributes and an Interval
        /// child. Type-specific values follow in m/s, percent or W with three decimals, e.g. 1.5
        /// becomes "1.500". The Step element is left open for the caller to close.
        /// </summary>
        private static void AddStepString(XmlWriter xmlwr, BasicProfileStep step)
        {
            xmlwr.WriteStartElement("Step");
            xmlwr.WriteAttributeString("Phase", step.Phase.ToString());
            xmlwr.WriteAttributeString("StepType", step.StepTypeEnum.ToString());
            xmlwr.WriteAttributeString("StartManual", step.StartManual.ToString());
            xmlwr.WriteStartElement("Interval");
            xmlwr.WriteAttributeString("Type", step.Interval.Type.ToString());
            // Min and Max attributes appear only when set, and LoadFromText reads them back as
            // optional.
            if (step.Interval.MinValue.HasValue)
            {
                xmlwr.WriteAttributeString("Min", step.Interval.MinValue.ToString());
            }
            if (step.Interval.MaxValue.HasValue)
            {
                xmlwr.WriteAttributeString("Max", step.Interval.MaxValue.ToString());
            }
            xmlwr.WriteValue(step.Interval.Value);
            xmlwr.WriteEndElement(); //Interval  

            if (step is ProfileStepPerturbation)
            {
                ProfileStepPerturbation ps = (ProfileStepPerturbation)step;
                // If either limit exists, both elements are written, with the missing one copied
                // from the other, e.g. only a minimum of 0.5 gives min 0.500 and max 0.500. A
                // fixed SpeedValue is written only when neither limit exists.
                if (ps.MinSpeedValue != null || ps.MaxSpeedValue != null)
                {
                    xmlwr.WriteStartElement("MinSpeedValue");
                    xmlwr.WriteValue(((ps.MinSpeedValue != null) ? ps.MinSpeedValue.GetValue(SpeedValue.UnitType.ms).ToString("N3") : ps.MaxSpeedValue.GetValue(SpeedValue.UnitType.ms).ToString("N3")));
                    xmlwr.WriteEndElement();
                    xmlwr.WriteStartElement("MaxSpeedValue");
                    xmlwr.WriteValue(((ps.MaxSpeedValue != null) ? ps.MaxSpeedValue.GetValue(SpeedValue.UnitType.ms).ToString("N3") : ps.MinSpeedValue.GetValue(SpeedValue.UnitType.ms).ToString("N3")));
                    xmlwr.WriteEndElement();
                }
                else
                {


                    if (ps.SpeedValue != null)
                    {
                        xmlwr.WriteStartElement("SpeedValue");
                        xmlwr.WriteValue(ps.SpeedValue.GetValue(SpeedValue.UnitType.ms).ToString("N3"));
                        xmlwr.WriteEndElement();
                    }
                }

                if (ps.AccelerationSpeedValue != null)
                {
                    xmlwr.WriteStartElement("AccelerationValue");
                    xmlwr.WriteAttributeString("Type", ps.AccelerationSpeedValue.AccelerationType.ToString());
                    xmlwr.WriteValue(ps.AccelerationSpeedValue.Value.ToString("N3"));
                    xmlwr.WriteEndElement();
                }
            }


            if (step is RMProfileStepStandard)
            {
                RMProfileStepStandard ps = (RMProfileStepStandard)step;
                // Position control and acceleration are written only together with a speed, and
                // the elevation speed only together with an elevation.
                if (ps.SpeedValue != null)
                {
                    xmlwr.WriteStartElement("UsePositionControl");
                    xmlwr.WriteValue(ps.UsePositionControl);
                    xmlwr.WriteEndElement();

                    xmlwr.WriteStartElement("SpeedValue");
                    xmlwr.WriteValue(ps.SpeedValue.GetValue(SpeedValue.UnitType.ms).ToString("N3"));
                    xmlwr.WriteEndElement();

                    if (ps.AccelerationSpeedValue != null)
                    {
                        xmlwr.WriteStartElement("AccelerationValue");
                        xmlwr.WriteAttributeString("Type", ps.AccelerationSpeedValue.AccelerationType.ToString());
                        xmlwr.WriteValue(ps.AccelerationSpeedValue.Value.ToString("N3"));
                        xmlwr.WriteEndElement();
                    }
                }
                if (ps.ElevationValue != null)
                {
                    xmlwr.WriteStartElement("ElevationValue");
                    xmlwr.WriteValue(ps.ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString("N3"));
                    xmlwr.WriteEndElement();

                    if (ps.ElevationSpeed != null)
                    {
                        xmlwr.WriteStartElement("AccelerationElevationValue");
                        xmlwr.WriteValue(ps.ElevationSpeed.SpeedinGpS.ToString("N3"));
                        xmlwr.WriteEndElement();
                    }
                }
            }
            // The control mode is always written for bicycle steps; LoadFromText falls back to
            // Power when it is missing.
            if (step is BEProfileStepStandard)
            {
                BEProfileStepStandard ps = (BEProfileStepStandard)step;
                xmlwr.WriteStartElement("ControlMode");
                xmlwr.WriteValue(ps.StepMode.ToString());
                xmlwr.WriteEndElement();
                if (ps.PowerValue != null)
                {
                    xmlwr.WriteStartElement("PowerValue");
                    xmlwr.WriteValue(ps.PowerValue.GetValue(PowerValue.PowerUnitEnum.W).ToString("N3"));
                    xmlwr.WriteEndElement();
                }
                if (ps.Gear != null)
                {
                    xmlwr.WriteStartElement("Gear");
                    xmlwr.WriteValue((int)ps.Gear);
                    xmlwr.WriteEndElement();
                }
                if (ps.IsoRev != null)
                {
                    xmlwr.WriteStartElement("IsoRev");
                    xmlwr.WriteValue((ps.IsoRev).Value.ToString(""));
                    xmlwr.WriteEndElement();
                }
                if (ps.Level != null)
                {
                    xmlwr.WriteStartElement("Level");
                    xmlwr.WriteValue((ps.Level).Value.ToString(""));
                    xmlwr.WriteEndElement();
                }
                if (ps.TorqueValue != null)
                {
                    xmlwr.WriteStartElement("TorqueValue");
                    xmlwr.WriteValue(((double)ps.TorqueValue).ToString("N3"));
                    xmlwr.WriteEndElement();
                }

            }
            
                // Both heart rates are always written, even when 0, because 0 is a valid value on
                // load.
                if (step is RMProfileStepHeartRate)
                {
                    RMProfileStepHeartRate ps = (RMProfileStepHeartRate)step;
                    if (ps.MaxSpeedValue != null)
                    {
                        xmlwr.WriteStartElement("MaxSpeedValue");
                        xmlwr.WriteValue(ps.MaxSpeedValue.GetValue(SpeedValue.UnitType.ms).ToString("N3"));
                        xmlwr.WriteEndElement();
                    }
                    if (ps.StartSpeedValue != null)
                    {
                        xmlwr.WriteStartElement("StartSpeedValue");
                        xmlwr.WriteValue(ps.StartSpeedValue.GetValue(SpeedValue.UnitType.ms).ToString("N3"));
                        xmlwr.WriteEndElement();
                    }
                    if (ps.StartSpeedAcceleration != null)
                    {
                        xmlwr.WriteStartElement("StartSpeedAccelerationValue");
                        xmlwr.WriteAttributeString("Type", ps.StartSpeedAcceleration.AccelerationType.ToString());
                        xmlwr.WriteValue(ps.StartSpeedAcceleration.Value.ToString("N3"));
                        xmlwr.WriteEndElement();
                    }
                    if (ps.MinElevationValue != null)
                    {
                        xmlwr.WriteStartElement("MinElevationValue");
                        xmlwr.WriteValue(ps.MinElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString("N3"));
                        xmlwr.WriteEndElement();
                    }
                    xmlwr.WriteStartElement("MinHeartRate");
                    xmlwr.WriteValue(ps.MinHeartRate);
                    xmlwr.WriteEndElement();
                    xmlwr.WriteStartElement("MaxHeartRate");
                    xmlwr.WriteValue(ps.MaxHeartRate);
                    xmlwr.WriteEndElement();
                }
                else
                {
                if (step is BEProfileStepHeartRate)
                {
                    BEProfileStepHeartRate ps = (BEProfileStepHeartRate)step;
                    if (ps.StartPowerValue != null)
                    {
                        xmlwr.WriteStartElement("StartPowerValue");
                        xmlwr.WriteValue(ps.StartPowerValue.GetValue(PowerValue.PowerUnitEnum.W).ToString("N3"));
                        xmlwr.WriteEndElement();
                    }
                    xmlwr.WriteStartElement("MinHeartRate");
                    xmlwr.WriteValue(ps.MinHeartRate);
                    xmlwr.WriteEndElement();
                    xmlwr.WriteStartElement("MaxHeartRate");
                    xmlwr.WriteValue(ps.MaxHeartRate);
                    xmlwr.WriteEndElement();
                }
            }
        }
        /// <summary>
        /// Loads a file, always drawing a new ID. Every language without a name, or with an empty
        /// one, gets the file name minus its last four characters, e.g. "Hill.xml" gives "Hill".
        /// Returns null when LoadFromText refuses the content; parse errors propagate.
        /// </summary>
        public static BasicProfile Load(string path)
        {
            BasicProfile retVal = LoadFromText(File.ReadAllText(path), false, true, true);
            if (retVal == null)
            {
                return null;
            }
            FileInfo fi = new FileInfo(path);

            // missing names
            foreach (DisplayOptionsManagement.Language l in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
            {
                // The check runs for every value of DisplayOptionsManagement.Language, so after
                // loading each language has a non-empty name.
                if (!retVal.Name.ContainsKey(DisplayOptionsManagement.GetLanguageCode(l)))
                {
                    retVal.Name.Add(DisplayOptionsManagement.GetLanguageCode(l), fi.Name.Substring(0, fi.Name.Length - 4));
                }
                if (retVal.Name[DisplayOptionsManagement.GetLanguageCode(l)].Length == 0)
                {
                    retVal.Name[DisplayOptionsManagement.GetLanguageCode(l)] = fi.Name.Substring(0, fi.Name.Length - 4);
                }
            }

            retVal.FileLocation = path;
            return retVal;
        }
        /// <summary>
        /// Parses profile XML into a new profile. With allowOnlyStepFragments false, a missing
        /// CreationDate or a step lacking Phase, StepType or StartManual returns null; with true
        /// those fall back to now, Main, Standard and false. Malformed numbers, enums or required
        /// attributes throw.
        /// </summary>
        public static BasicProfile LoadFromText(string text, bool allowOnlyStepFragments, bool loadID, bool takeNextID = false)
        {
            ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();
            string creator = "";
            // RFC1123 date, used when the header has none and fragments are allowed.
            string creationDate = DateTime.Now.ToString("R");
            string deviceType = "";
            bool isFavorite = false;
            SpecialProfile specialProfile = SpecialProfile.None;
            bool negativeRunningDirection = false;
            uint ID = 0;
            int perturbationIndex = -1;
            Key? perturbationShortCut = null;
            Dictionary<string, string> name = new Dictionary<string, string>();
            Dictionary<string, string> description = new Dictionary<string, string>();

            CultureInfo curLang = System.Threading.Thread.CurrentThread.CurrentUICulture;
            CultureInfo curCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The en-US culture makes float.Parse read dots; comma decimals are also converted to
            // dots before each parse.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                using (StringReader textReader = new StringReader(text))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // With no resolver and DTDs prohibited, a document that contains a DTD makes
                    // Load throw instead of fetching anything.
                    settings.XmlResolver = null;
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    using (var reader = XmlReader.Create(textReader, settings))
                    {
                        xmlDoc.Load(reader);
                    }
                }

                // GetElementsByTagName searches the whole tree, so each header value comes from
                // the first matching element anywhere in the document.
                XmlNodeList xnl = xmlDoc.DocumentElement.GetElementsByTagName("DeviceType");
                if (xnl.Count > 0)
                {
                    deviceType = xnl[0].InnerText;
                }
                else
                {
                    // A file without a device type is treated as a treadmill profile.
                    deviceType = "Treadmill";
                }

                // A treadmill profile on a bicycle ergometer returns null; the finally block still
                // restores the cultures.
                if (deviceType == "Treadmill" && OptionsManagement.IsBicycleErgometer)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = curLang;
                    System.Threading.Thread.CurrentThread.CurrentCulture = curLang;
                    return null;
                }

                xnl = xmlDoc.DocumentElement.GetElementsByTagName("CreationDate");

                if (xnl.Count > 0)
                {
                    creationDate = xnl[0].InnerText;
                }
                else
                {
                    if (!allowOnlyStepFragments)
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = curLang;
                        System.Threading.Thread.CurrentThread.CurrentCulture = curLang;
                        return null;
                    }
                }

                if (xmlDoc.DocumentElement.GetElementsByTagName("Creator").Count > 0)
                {
                    creator = xmlDoc.DocumentElement.GetElementsByTagName("Creator")[0].InnerText;
                }
                if (xmlDoc.DocumentElement.GetElementsByTagName("TagFavorite").Count > 0)
                {
                    isFavorite = bool.Parse(xmlDoc.DocumentElement.GetElementsByTagName("TagFavorite")[0].InnerText);
                }

                // The file's ID is used only when the element is present, loadID is true and
                // takeNextID is false. Otherwise a new ID is drawn when loadID is true, and with
                // loadID false the ID stays 0. Load passes takeNextID true, so loaded files never
                // keep their stored ID.
                if (xmlDoc.DocumentElement.GetElementsByTagName("ID").Count > 0 && !takeNextID)
                {
                    if (loadID)
                    {
                        ID = uint.Parse(xmlDoc.DocumentElement.GetElementsByTagName("ID")[0].InnerText);
                    }
                }
                else
                {
                    if (loadID)
                    {
                        ID = GetNextID();
                    }
                }

                if (xmlDoc.DocumentElement.GetElementsByTagName("Special").Count > 0)
                {
                    // Cast from the stored number; an unknown number still converts without an
                    // error.
                    specialProfile = (SpecialProfile)int.Parse(xmlDoc.DocumentElement.GetElementsByTagName("Special")[0].InnerText);
                }
                if (xmlDoc.DocumentElement.GetElementsByTagName("NegativeRunningDirection").Count > 0)
                {
                    negativeRunningDirection = bool.Parse(xmlDoc.DocumentElement.GetElementsByTagName("NegativeRunningDirection")[0].InnerText);
                }
                if (xmlDoc.DocumentElement.GetElementsByTagName("PerturbationIndex").Count > 0)
                {
                    perturbationIndex = int.Parse(xmlDoc.DocumentElement.GetElementsByTagName("PerturbationIndex")[0].InnerText);
                }
                if (xmlDoc.DocumentElement.GetElementsByTagName("PerturbationShortCut").Count > 0)
                {
                    perturbationShortCut = (Key)Enum.Parse(typeof(Key), xmlDoc.DocumentElement.GetElementsByTagName("PerturbationShortCut")[0].InnerText);
                }


                foreach (XmlNode xn in xmlDoc.DocumentElement.GetElementsByTagName("Name"))
                {

                    // Language codes are lower-cased; a repeated language throws because
                    // Dictionary.Add rejects duplicate keys.
                    name.Add(xn.Attributes["Language"].Value.ToLower(), xn.InnerText);
                }
                foreach (XmlNode xn in xmlDoc.DocumentElement.GetElementsByTagName("ShortDescription"))
                {
                    description.Add(xn.Attributes["Language"].Value.ToLower(), xn.InnerText);
                }

                foreach (XmlNode xn in xmlDoc.DocumentElement.GetElementsByTagName("Step"))
                {
                    BasicProfileStep currBS = null;
                    // Defaults used when a step has no Interval child: a time step of length 0.
                    IntervalType intervalType = new IntervalType(IntervalType.TypeEnum.Time, 0);
                    BasicProfileStep.StepType type = BasicProfileStep.StepType.Standard;
                    BasicProfileStep.PhaseEnum phase = BasicProfileStep.PhaseEnum.Main;

                    if (xn.Attributes["Phase"] != null)
                    {
                        phase = (BasicProfileStep.PhaseEnum)Enum.Parse(typeof(BasicProfileStep.PhaseEnum), xn.Attributes["Phase"].Value);
                    }
                    else
                    {
                        if (!allowOnlyStepFragments)
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = curLang;
                            System.Threading.Thread.CurrentThread.CurrentCulture = curLang;
                            return null;
                        }
                    }

                    if (xn.Attributes["StepType"] != null)
                    {
                        type = (BasicProfileStep.StepType)Enum.Parse(typeof(BasicProfileStep.StepType), xn.Attributes["StepType"].Value);
                    }
                    else
                    {
                        if (!allowOnlyStepFragments)
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = curLang;
                            System.Threading.Thread.CurrentThread.CurrentCulture = curLang;
                            return null;
                        }
                    }

                    bool startManual = false;

                    if (xn.Attributes["StartManual"] != null)
                    {
                        startManual = bool.Parse(xn.Attributes["StartManual"].Value);
                    }
                    else
                    {
                        if (!allowOnlyStepFragments)
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = curLang;
                            System.Threading.Thread.CurrentThread.CurrentCulture = curLang;
                            return null;
                        }
                    }

                    foreach (XmlNode xn2 in xn.ChildNodes)
                    {
                        if (xn2.Name.Equals("Interval"))
                        {
                            int? intervalMin = null;
                            if (xn2.Attributes["Min"] != null) intervalMin = int.Parse(xn2.Attributes["Min"].Value);
                            int? intervalMax = null;
                            if (xn2.Attributes["Max"] != null) intervalMax = int.Parse(xn2.Attributes["Max"].Value);

                            int val = int.Parse(xn2.InnerText);
                            // Negative lengths are clamped to 0.
                            if (val < 0) val = 0;

                            intervalType = new IntervalType(
                                (IntervalType.TypeEnum)Enum.Parse(typeof(IntervalType.TypeEnum), xn2.Attributes["Type"].Value),
                                val, intervalMin, intervalMax
                                );
                        }
                    }

                    SpeedValue speedValue = null;
                    SpeedValue minSpeedValue = null;
                    SpeedValue maxSpeedValue = null;
                    bool usePositionControl = false;
                    ElevationValue elevationValue = null;
                    AccelerationValue accelerationSpeedValue = null;
                    ElevationSpeed elevationSpeed = null;
                    PowerValue powerValue = null;
                    switch (type)
                    {
                        // Perturbation steps exist only on treadmills, so on a bicycle ergometer
                        // the whole profile returns null.
                        case BasicProfileStep.StepType.Perturbation:
                            if (OptionsManagement.IsBicycleErgometer)
                            {
                                System.Threading.Thread.CurrentThread.CurrentUICulture = curLang;
                                System.Threading.Thread.CurrentThread.CurrentCulture = curLang;
                                return null;
                            }

                            foreach (XmlNode xn2 in xn.ChildNodes)
                            {
                                if (xn2.Name.Equals("SpeedValue"))
                                {
                                    float val = float.Parse(xn2.InnerText.Replace(",", "."));
                                    // Speeds are flipped when the file's direction differs from
                                    // the machine's, e.g. a file saved backward with -1.5 and
                                    // loaded while running forward gives 1.5.
                                    if ((negativeRunningDirection && OptionsManagement.GetInstance.RunningDirectionIsForward) || (!negativeRunningDirection && !OptionsManagement.GetInstance.RunningDirectionIsForward))
                                    {
                                        val *= -1;
                                    }
                                    speedValue = new SpeedValue(val, SpeedValue.UnitType.ms);
                                }
                                else
                                {
                                    if (xn2.Name.Equals("MinSpeedValue"))
                                    {
                                        float val = float.Parse(xn2.InnerText.Replace(",", "."));
                                        if ((negativeRunningDirection && OptionsManagement.GetInstance.RunningDirectionIsForward) || (!negativeRunningDirection && !OptionsManagement.GetInstance.RunningDirectionIsForward))
                                        {
                                            val *= -1;
                                        }
                                        minSpeedValue = new SpeedValue(val, SpeedValue.UnitType.ms);
                                    }
                                    else
                                    {
                                        if (xn2.Name.Equals("MaxSpeedValue"))
                                        {
                                            float val = float.Parse(xn2.InnerText.Replace(",", "."));
                                            if ((negativeRunningDirection && OptionsManagement.GetInstance.RunningDirectionIsForward) || (!negativeRunningDirection && !OptionsManagement.GetInstance.RunningDirectionIsForward))
                                            {
                                                val *= -1;
                                            }
                                            maxSpeedValue = new SpeedValue(val, SpeedValue.UnitType.ms);
                                        }
                                        else
                                        {
                                            if (xn2.Name.Equals("AccelerationValue"))
                                            {
                                                accelerationSpeedValue = new AccelerationValue(float.Parse(xn2.InnerText.Replace(",", ".")),
                                               (AccelerationValue.AccelerationUnitEnum)Enum.Parse(typeof(AccelerationValue.AccelerationUnitEnum), xn2.Attributes["Type"].Value));
                                            }
                                            else
                                            {
                                                if (xn2.Name.Equals("ElevationValue"))
                                                {
                                                    elevationValue = new ElevationValue(float.Parse(xn2.InnerText.Replace(",", ".")), ElevationValue.ElevationUnitEnum.Percent);
                                                }
                                                else
                                                {
                                                    if (xn2.Name.Equals("AccelerationElevationValue"))
                                                    {
                                                        elevationSpeed = new ElevationSpeed(float.Parse(xn2.InnerText.Replace(",", ".")));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // A fixed speed needs an acceleration, otherwise an exception is
                            // thrown; minimum and maximum speeds alone do not.
                            if (speedValue != null)
                            {
                                if (accelerationSpeedValue == null)
                                {
                                    throw new Exception("Profile step defines speed value but no acceleration");
                                }
                            }

                            currBS = new ProfileStepPerturbation(
                                    intervalType,
                                    phase,
                                    startManual,
                                    speedValue,
                                    accelerationSpeedValue,
                                    minSpeedValue,
                                    maxSpeedValue
                            );
                            break;
                        case BasicProfileStep.StepType.Standard:
                            // Here the file's device type, not the machine option, chooses between
                            // bicycle and treadmill standard steps.
                            if (deviceType == "Torqualizer")
                            {
                                double? torqueValue = null;
                                int? isoRev = null;
                                int? level = null;
                                byte? gear = null;
                                // Power is the control mode when ControlMode is missing.
                                BEProfileStepStandard.StepControlMode m = BEProfileStepStandard.StepControlMode.Power;
                                foreach (XmlNode xn2 in xn.ChildNodes)
                                {
                                    if (xn2.Name.Equals("ControlMode"))
                                    {
                                        m = (BEProfileStepStandard.StepControlMode)Enum.Parse(typeof(BEProfileStepStandard.StepControlMode), xn2.InnerText);
                                    }
                                    if (xn2.Name.Equals("PowerValue"))
                                    {
                                        powerValue = new PowerValue(double.Parse(xn2.InnerText.Replace(",", ".")));
                                    }
                                    if (xn2.Name.Equals("Gear"))
                                    {
                                        gear = byte.Parse(xn2.InnerText);
                                    }
                                    if (xn2.Name.Equals("IsoRev"))
                                    {
                                        isoRev = int.Parse(xn2.InnerText);
                                    }
                                    if (xn2.Name.Equals("Level"))
                                    {
                                        level = int.Parse(xn2.InnerText);
                                    }
                                    if (xn2.Name.Equals("TorqueValue"))
                                    {
                                        torqueValue = double.Parse(xn2.InnerText.Replace(",", "."));
                                    }
                                }
                                currBS = new BEProfileStepStandard(
                                    intervalType,
                                    phase,
                                    powerValue,
                                    torqueValue,
                                    level,
                                    isoRev,
                                    startManual,
                                    m,
                                    gear
                                );
                            }
                            else
                            {
                                foreach (XmlNode xn2 in xn.ChildNodes)
                                {
                                    if (xn2.Name.Equals("UsePositionControl"))
                                    {
                                        usePositionControl = bool.Parse(xn2.InnerText);
                                    }
                                    if (xn2.Name.Equals("SpeedValue"))
                                    {
                                        float val = float.Parse(xn2.InnerText.Replace(",", "."));
                                        if ((negativeRunningDirection && OptionsManagement.GetInstance.RunningDirectionIsForward) || (!negativeRunningDirection && !OptionsManagement.GetInstance.RunningDirectionIsForward))
                                        {
                                            val *= -1;
                                        }
                                        speedValue = new SpeedValue(val, SpeedValue.UnitType.ms);
                                    }
                                    else
                                    {
                                        if (xn2.Name.Equals("AccelerationValue"))
                                        {
                                            accelerationSpeedValue = new AccelerationValue(float.Parse(xn2.InnerText.Replace(",", ".")),
                                           (AccelerationValue.AccelerationUnitEnum)Enum.Parse(typeof(AccelerationValue.AccelerationUnitEnum), xn2.Attributes["Type"].Value));
                                        }
                                        else
                                        {
                                            if (xn2.Name.Equals("ElevationValue"))
                                            {
                                                elevationValue = new ElevationValue(float.Parse(xn2.InnerText.Replace(",", ".")), ElevationValue.ElevationUnitEnum.Percent);
                                            }
                                            else
                                            {
                                                if (xn2.Name.Equals("AccelerationElevationValue"))
                                                {
                                                    elevationSpeed = new ElevationSpeed(float.Parse(xn2.InnerText.Replace(",", ".")));
                                                }
                                            }
                                        }
                                    }
                                }

                                if (speedValue != null)
                                {
                                    if (accelerationSpeedValue == null)
                                    {
                                        throw new Exception("Profile step defines speed value but no acceleration");
                                    }
                                }

                                currBS = new RMProfileStepStandard(
                                    intervalType,
                                    phase,
                                    startManual,
                                    speedValue,
                                    elevationValue,
                                    accelerationSpeedValue,
                                    elevationSpeed,
                                    usePositionControl
                                );
                            }
                            break;
                        // Heart-rate values are collected for both machines; the machine option,
                        // not the file's device type, decides which step class is built, and the
                        // values that class does not take are dropped.
                        case BasicProfileStep.StepType.HeartRate:

                            SpeedValue heartRateMaxSpeedValue = null;
                            SpeedValue heartRateSpeedValue = null;
                            AccelerationValue heartRateAccelerationSpeedValue = null;
                            ElevationValue heartRateElevationValue = null;
                            // Heart rates default to 0 when their elements are missing.
                            uint minHeartRate = 0;
                            uint maxHeartRate = 0;

                            foreach (XmlNode xn2 in xn.ChildNodes)
                            {
                                if (xn2.Name.Equals("StartPowerValue"))
                                {
                                    powerValue = new PowerValue(double.Parse(xn2.InnerText.Replace(",", ".")));
                                }
                                if (xn2.Name.Equals("MaxSpeedValue"))
                                {
                                    float val = float.Parse(xn2.InnerText.Replace(",", "."));
                                    if ((negativeRunningDirection && OptionsManagement.GetInstance.RunningDirectionIsForward) || (!negativeRunningDirection && !OptionsManagement.GetInstance.RunningDirectionIsForward))
                                    {
                                        val *= -1;
                                    }
                                    heartRateMaxSpeedValue = new SpeedValue(val, SpeedValue.UnitType.ms);
                                }
                                if (xn2.Name.Equals("StartSpeedValue"))
                                {
                                    float val = float.Parse(xn2.InnerText.Replace(",", "."));
                                    if ((negativeRunningDirection && OptionsManagement.GetInstance.RunningDirectionIsForward) || (!negativeRunningDirection && !OptionsManagement.GetInstance.RunningDirectionIsForward))
                                    {
                                        val *= -1;
                                    }
                                    heartRateSpeedValue = new SpeedValue(val, SpeedValue.UnitType.ms);
                                }
                                if (xn2.Name.Equals("MinElevationValue"))
                                {
                                    heartRateElevationValue = new ElevationValue(float.Parse(xn2.InnerText.Replace(",", ".")), ElevationValue.ElevationUnitEnum.Percent);
                                }
                                if (xn2.Name.Equals("StartSpeedAccelerationValue"))
                                {
                                    heartRateAccelerationSpeedValue = new AccelerationValue(float.Parse(xn2.InnerText.Replace(",", ".")),
                                   (AccelerationValue.AccelerationUnitEnum)Enum.Parse(typeof(AccelerationValue.AccelerationUnitEnum), xn2.Attributes["Type"].Value));
                                }
                                else
                                {
                                    if (xn2.Name.Equals("MinHeartRate"))
                                    {
                                        minHeartRate = uint.Parse(xn2.InnerText);
                                    }
                                    if (xn2.Name.Equals("MaxHeartRate"))
                                    {
                                        maxHeartRate = uint.Parse(xn2.InnerText);
                                    }
                                }
                            }

                            if (OptionsManagement.IsBicycleErgometer)
                            {
                                currBS = new BEProfileStepHeartRate(
                              intervalType,
                              phase,
                              startManual,
                              powerValue,
                              minHeartRate,
                              maxHeartRate // 0 can also be a valid heart rate!
                              );
                            }
                            else
                            {
                                currBS = new RMProfileStepHeartRate(
                                    intervalType,
                                    phase,
                                    startManual,
                                    heartRateMaxSpeedValue,
                                    heartRateSpeedValue,
                                    heartRateAccelerationSpeedValue,
                                    heartRateElevationValue,
                                    minHeartRate,
                                    maxHeartRate  // 0 can also be a valid heart rate!
                                    );
                            }
                            break;
                    }
                    steps.Add(currBS);
                }
            }
            catch (Exception)
            {
                // Exceptions reach the caller unchanged, after the finally block has restored the
                // cultures.
                throw;
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = curLang;
                System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
            }

            // A document without any Step element throws, although the constructor itself would
            // accept an empty list.
            if (steps.Count == 0)
            {
                throw new Exception("Profile defines no steps");
            }



            // Built with the current direction flag because the speed signs were already adjusted
            // while parsing.
            BasicProfile retVal = new BasicProfile(
                name,
                description,
                steps,
                creator,
                creationDate,
                specialProfile,
                perturbationIndex,
                perturbationShortCut,
                   OptionsManagement.GetInstance.RunningDirectionIsForward,
                isFavorite
                );

            // Rebuilding through ScaleProfile with factors 1 gives a new instance whose
            // constructor draws another ID, so the parsed or drawn ID is set back afterwards.
            retVal = retVal.ScaleProfile(1, 1, 1);
            retVal.ID = ID;
            return retVal;
        }
        /// <summary>
        /// Deletes the backing file if it exists; any IO error is swallowed and the profile object
        /// remains.
        /// </summary>
        internal void DeleteFromDisc()
        {
            try
            {
                if (FileLocation != null && File.Exists(FileLocation))
                {
                    File.Delete(FileLocation);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Orders profiles by DefaultName with culture-sensitive string comparison, or by
        /// FileLocation when the other profile has no name. A null or non-profile argument gives
        /// -1, so this profile sorts first.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return -1;
            if (!(obj is BasicProfile)) return -1;

            if (((BasicProfile)obj).DefaultName == null || ((BasicProfile)obj).DefaultName == "") // XMCD Konsole
            {
                return this.FileLocation.CompareTo(((BasicProfile)obj).FileLocation); // XMCD Konsole
            }

            // if the DefaultName is available --> compare
            return DefaultName.CompareTo(((BasicProfile)obj).DefaultName);
        }
        /// <summary>
        /// These numbers are stored in the Special header element and read back by casting, so
        /// existing values must not be renumbered.
        /// </summary>
        public enum SpecialProfile
        {
            None = 0,
            UKK = 1,
            Conconi = 2,// is not used
            Graded = 3,// is not used
            Gardner = 4,
            Naughton = 5,
            ElleStadA = 6,
            ElleStadB = 7,// is not used
            Cooper = 8,
            Balke = 9,
            Fitkids = 10,// is not used
            Ramp = 11,
            QuickStart = 12,
            Cardio = 13,
            Perturbation = 14,
            HighAcceleration = 15,
            BikeTorque = 16,
            BikePower = 17,
            BikeIso = 18,
            Bruce = 19,
            modifiedBruce = 20,
            ChesterTreadmillWalkTest = 21, //verwendung siehe TrainingControlTreadmillState
        }


    }

}
