/*
 * Keeps one process-wide set of treadmill perturbation profiles keyed by byte index. On first
 * access to Instance it loads them from the user data folder, or creates defaults, and pads the
 * set up to MaxProfiles. A dedicated thread runs one profile at a time, sending each step's speed
 * straight to MSRInterface and then waiting out the step's interval. Permission is tracked per
 * client id in two maps, one for perturbation and one for high acceleration, which move between
 * NotAllowed, RequestPending and Allowed; the matching device option is switched on when an id
 * becomes Allowed and off when no id is Allowed any more. Running flags per id live in MyRuns
 * under LockRun, so starts are refused while any id is running, and Stop clears the flags and then
 * waits for the worker thread to end. Whenever the main profile starts running, the signs of the
 * stored speeds are made to match the running direction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Service;
using XDOP;
using Logger = MCU_VI.Logic.Service.Logger;
using XDOP.Core.Exception;

namespace MCU_VI.Logic.Control.Treadmill.HighPerformance
{
    /// <summary>
    /// Singleton reached only through Instance, because the constructor is private.
    /// </summary>
    public class Perturbation
    {
        /// <summary>
        /// Raised asynchronously through BeginInvoke, so handlers run off the caller's thread and
        /// may see later changes to the profile set.
        /// </summary>
        public event EventHandler ProfilesChanged;

        /// <summary>
        /// Replaces whatever is stored at ProfileIndex. The old profile is deleted from disc and
        /// removed before the new one is added, because Dictionary.Add would throw on an existing
        /// key. The event is raised only when createEvent is true, so bulk loading can suppress it
        /// and fire once at the end.
        /// </summary>
        public void SetProfile(BasicProfile b, byte ProfileIndex, bool createEvent)
        {
            lock (MyProfiles)
            {
                if (MyProfiles.ContainsKey(ProfileIndex))
                {
                    MyProfiles[ProfileIndex].DeleteFromDisc();
                    MyProfiles.Remove(ProfileIndex);
                }
                MyProfiles.Add(ProfileIndex, b);
            }
            if (createEvent)
            {
                ProfilesChanged?.BeginInvoke(this, new EventArgs(), null, null);
            }
        }
        
        public void FireProfilesChanged()
        {
            ProfilesChanged?.BeginInvoke(this, new EventArgs(), null, null);
        }

        /// <summary>
        /// Profile the worker thread is running. StartProfile sets it and the worker's finally
        /// block resets it to null, so null means that no thread-driven profile is active.
        /// </summary>
        private BasicProfile MyProfile;

        /// <summary>
        /// Worker thread. It is non-null from StartProfile until the worker's finally block clears
        /// it under LockRun, and Stop polls it to know when the worker has ended.
        /// </summary>
        private Thread DoThread;

        /// <summary>
        /// Shared generator for random step speeds and variable step intervals in ProfileControl.
        /// </summary>
        private Random rnd = new Random();

        /// <summary>
        /// Profiles by index. The dictionary itself is the lock object for every profile lookup and
        /// change.
        /// </summary>
        private Dictionary<byte, BasicProfile> MyProfiles = new Dictionary<byte, BasicProfile>();

        /// <summary>
        /// Counts declined requests from the last 60 seconds. It first prunes old entries from the
        /// front, which works because entries are only ever appended with DateTime.Now and so stay
        /// in time order. Example: entries 90 s, 30 s and 5 s old leave 2 after the first one is
        /// removed.
        /// </summary>
        public int RequestPerturbationDeclineCount
        {
            get
            {
                while (MyLastRequestPerturbationDecline.Count > 0)
                {
                    if (DateTime.Now.Subtract(MyLastRequestPerturbationDecline.First()).TotalSeconds > 60)
                    {
                        MyLastRequestPerturbationDecline.RemoveAt(0);
                        continue;
                    }
                    break;
                }
                return MyLastRequestPerturbationDecline.Count;
            }
        }

        /// <summary>
        /// Prunes in the same way as the count property before appending the current time, so the
        /// list holds only entries from the last 60 seconds plus the new one.
        /// </summary>
        public void AddRequestPerturbationDecline()
        {
            while (MyLastRequestPerturbationDecline.Count > 0)
            {
                if (DateTime.Now.Subtract(MyLastRequestPerturbationDecline.First()).TotalSeconds > 60)
                {
                    MyLastRequestPerturbationDecline.RemoveAt(0);
                    continue;
                }
                break;
            }
            MyLastRequestPerturbationDecline.Add(DateTime.Now);
        }

        /// <summary>
        /// Times of declined requests, oldest first.
        /// </summary>
        private List<DateTime> MyLastRequestPerturbationDecline = new List<DateTime>();

        /// <summary>
        /// Subfolder of the user data folder that holds saved profile files.
        /// </summary>
        private string PerturbationProfileDirectory = "Perturbation";

        /// <summary>
        /// Returns an empty string, not null, when no profile is stored at the index.
        /// </summary>
        public string GetProfileAsString(byte ProfileIndex)
        {
            lock (MyProfiles)
            {
                if (MyProfiles.ContainsKey(ProfileIndex))
                {
                    return MyProfiles[ProfileIndex].GetProfileAsString(true);
                }
                return "";
            }
        }

        /// <summary>
        /// Returns null when the index is not present.
        /// </summary>
        public BasicProfile GetProfile(byte ProfileIndex)
        {
            lock (MyProfiles)
            {
                if (MyProfiles.ContainsKey(ProfileIndex))
                {
                    return MyProfiles[ProfileIndex];
                }
                return null;
            }
        }

        public bool HasProfileIndex(byte index)
        {
            lock (MyProfiles)
            {
                return MyProfiles.ContainsKey(index);
            }
        }

        /// <summary>
        /// Copies the byte keys into ints and sorts them ascending, so callers get a stable order
        /// whatever the dictionary's enumeration order is.
        /// </summary>
        public List<int> GetProfileList()
        {
            List<int> List = new List<int>();
            lock (MyProfiles)
            {
                foreach (byte k in MyProfiles.Keys)
                {
                    int x = k;
                    List.Add(x);
                }
                List.Sort();
            }
            return List;
        }

        /// <summary>
        /// Starts the first profile in dictionary enumeration order whose shortcut equals the key,
        /// under the internal id. It holds the MyProfiles lock while StartProfile runs, and a
        /// refused start is ignored.
        /// </summary>
        public void StartProfileWithShortCut(Key shortcut)
        {
            lock (MyProfiles)
            {
                foreach (BasicProfile p in MyProfiles.Values)
                {
                    if (p.PerturbationShortCut != null && p.PerturbationShortCut == shortcut)
                    {
                        StartProfile(p, InternalPerturbationIndex);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Throws when the index is unknown; otherwise it delegates to the overload that does all
        /// permission and running checks.
        /// </summary>
        public bool StartProfile(byte ProfileIndex, int ID = InternalPerturbationIndex)
        {
            if (!MyProfiles.ContainsKey(ProfileIndex))
            {
                throw new Exception("no profile with given Index");
            }
            return StartProfile(MyProfiles[ProfileIndex], ID);
        }

        /// <summary>
        /// Marks a run for an id without starting a worker thread, so the profile itself is driven
        /// elsewhere. Any id other than -1 must be Allowed, and nothing may be running yet. The
        /// flag is later cleared through SetIsRunning or Stop.
        /// </summary>
        public void StartExternalProfile(int id)
        {
            lock (LockRun)
            {
                // The indexer is used directly, so an id with no stored state throws
                // KeyNotFoundException instead of being treated as NotAllowed.
                if (id != -1 && MyPerturbationState[id] != PerturbationStateEnum.Allowed)
                {
                    throw new XDOPDeviceException(100, "Perturbation not allowed");
                }
                if (IsRunning())
                {
                    throw new XDOPDeviceException(100, "Perturbation already running");
                }
                SetIsRunning(id, true);
            }
        }

        /// <summary>
        /// Event fired if a peturbation state has changed
        /// </summary>
        public event EventHandler<PerturbationStateEventArgs> PerturbationStateChanged;

        /// <summary>
        /// Event fired if a high acceleration state has changed
        /// </summary>
        public event EventHandler<PerturbationStateEventArgs> HighAccelerationStateChanged;

        /// <summary>
        /// Id for runs started locally, such as shortcuts and the default StartProfile argument; it
        /// is also the key of the local permission state.
        /// </summary>
        public const int InternalPerturbationIndex = -99;
        /// <summary>
        /// Running-flag id that Stop clears explicitly for externally driven perturbation.
        /// </summary>
        public const int IDExternalPerturbation = -77;
        /// <summary>
        /// Running-flag id of the main terminal. Clearing it while a run is active triggers Stop in
        /// SetIsRunning.
        /// </summary>
        public const int PerturbationRunningMainTerminal = -33;

        /// <summary>
        /// Lazily created singleton, guarded by LockMe.
        /// </summary>
        private static Perturbation TheInstance = null;
        private static object LockMe = new object();

        /// <summary>
        /// Number of indices 0 to MaxProfiles - 1 that initProfiles fills with placeholder profiles
        /// when no file provided them.
        /// </summary>
        public static int MaxProfiles = 40;

        /// <summary>
        /// initProfiles runs inside the LockMe lock, so a concurrent first caller waits until all
        /// profiles are loaded instead of seeing an empty set.
        /// </summary>
        public static Perturbation Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new Perturbation();
                        TheInstance.initProfiles();
                    }
                }
                return TheInstance;
            }
        }

        /// <summary>
        /// delegate for IsRunningChanged. will fire if it no perturbation profile is running anymore
        /// </summary>
        public delegate void RunChangedDelegate(bool isRunning);

        /// <summary>
        /// fires, when starting or stopping a perturbation profile
        /// </summary>
        public event RunChangedDelegate IsRunningChanged;

        /// <summary>
        /// Running flag per id. A run is active when any value is true, so a stale true under any
        /// id blocks every new start.
        /// </summary>
        private Dictionary<int, bool> MyRuns = new Dictionary<int, bool>();

        /// <summary>
        /// Guards MyRuns, DoThread and MyProfile as they change together around starting and
        /// stopping.
        /// </summary>
        private object LockRun = new object();

        /// <summary>
        /// Perturbation permission per id. Keys are client ids, plus InternalPerturbationIndex for
        /// the local terminal.
        /// </summary>
        private Dictionary<int, PerturbationStateEnum> MyPerturbationState = new Dictionary<int, PerturbationStateEnum>();

        /// <summary>
        /// High acceleration permission per id, kept in parallel with MyPerturbationState.
        /// </summary>
        private Dictionary<int, PerturbationStateEnum> MyHighAccelerationState = new Dictionary<int, PerturbationStateEnum>();

        /// <summary>
        /// Hooks the current RMControl instance by calling the change handler by hand with a null
        /// old instance, because the event fires only on later changes. It then puts the internal
        /// id into both state maps as NotAllowed, which also switches off the device options when
        /// no id is Allowed.
        /// </summary>
        private Perturbation()
        {
            RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
            RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(null, RMControl.GetInstance));
            SetPerturbationState(PerturbationStateEnum.NotAllowed, InternalPerturbationIndex, false);
            SetHighAccelerationState(PerturbationStateEnum.NotAllowed, InternalPerturbationIndex, false);
        }
        
        /// <summary>
        /// Moves the profile state subscription from the old RMControl instance to the new one, so
        /// pause and run notifications always come from the active instance. NewInstance is used
        /// without a null check.
        /// </summary>
        private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
                e.OldInstance.CurrentProfileStateChanged -= GetInstance_CurrentProfileStateChanged;
            e.NewInstance.CurrentProfileStateChanged += GetInstance_CurrentProfileStateChanged;
        }

        /// <summary>
        /// Reads MyProfiles without taking its lock, unlike the other profile accessors.
        /// </summary>
        public bool IsShortCutTaken(Key key)
        {
            foreach (BasicProfile p in MyProfiles.Values)
            {
                if (p.PerturbationShortCut == key) return true;
            }
            return false;
        }

        /// <summary>
        /// creates Profilcs with Perturbation with random distribution of the time for the change and of the profile value
        /// </summary>
        /// <param name="baseline">target speed</param>
        /// <param name="duration_minutes">total running time in minutes</param>
        /// <param name="frequency_min">how often perturbation should be per minute, in average</param>
        /// <param name="increment_km_h">how large the perturbation should be</param>
        /// <param name="intensity_ms">either perturation will be immediate (higher) or the longer the intensity (the smaller) to slow down the treadmill</param>
        /// <returns></returns>
        internal BasicProfile CreateQuickProfile(SpeedValue baseline, int duration_minutes, int frequency_min, double increment_km_h, int intensity_ms)
        {
            // Builds alternating pairs of steps until the summed time reaches duration_minutes.
            // Each pair is a wait at the baseline speed, using the Time interval type, which
            // ProfileControl counts in seconds, followed by a short step of intensity_ms
            // milliseconds at a randomly raised or lowered speed.
            Random r = new Random();
            Dictionary<string, string> Names = new Dictionary<string, string>();
            Dictionary<string, string> Descriptions = new Dictionary<string, string>();
            ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();

            Names.Add("de", "Quick Perturbation");
            Names.Add("en", "Quick Perturbation");

            Descriptions.Add("de", "??");
            Descriptions.Add("en", "??");

            int elabsedmilliseconds = 0;
            // Integer arithmetic gives a wait of about 60/frequency_min seconds, plus or minus
            // half. Example: frequency_min 4 gives 15, half is 7, so waits run from 8 to 22
            // seconds. A frequency_min of zero throws DivideByZeroException.
            int min_wait_ms = 60 / frequency_min - 60 / frequency_min / 2;
            int max_wait = 60 / frequency_min + 60 / frequency_min / 2;
            // The size of a perturbation ranges from half of increment_km_h up to increment_km_h.
            // Example: 1.0 km/h gives 0.5 to 1.0.
            double min_increment = increment_km_h - increment_km_h / 2d;
            double max_increment = increment_km_h;
            double baseValue = baseline.GetValue(SpeedValue.UnitType.kmh);
            // Loop control counts milliseconds, so the wait in seconds is multiplied by 1000
            // before it is added below.
            while (elabsedmilliseconds < duration_minutes * 60000)
            {
                // Random.Next excludes its upper bound, so the +1 makes max_wait reachable.
                int wait_time_ms = r.Next(min_wait_ms, max_wait + 1);
                // Works in hundredths of km/h. Example: the bounds 50 and 100 give 50 to 99, that
                // is 0.50 to 0.99 km/h, because the upper bound is exclusive.
                double increment = r.Next((int)(min_increment * 100), (int)(max_increment * 100));
                double value = baseValue * 100d;
                // A coin flip picks faster or slower. Example: a baseline of 5 km/h (500) with an
                // increment of 73 gives 427 or 573, that is 4.27 or 5.73 km/h.
                value += r.Next(0, 2) == 1 ? increment : increment * -1;
                // Keeps the perturbed speed from crossing zero into the opposite running
                // direction: negative values become 0 when running forward, and positive values
                // become 0 when running backward.
                if (OptionsManagement.GetInstance.RunningDirectionIsForward && value < 0)
                    value = 0;
                if (!OptionsManagement.GetInstance.RunningDirectionIsForward && value > 0)
                    value = 0;
                SpeedValue speed = new SpeedValue(value / 100d, SpeedValue.UnitType.kmh);
                // Wait step that holds the baseline speed for wait_time_ms, a value that counts
                // seconds under the Time interval type.
                steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time, wait_time_ms), BasicProfileStep.PhaseEnum.Main, false, baseline, new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                // Perturbation step at the randomized speed, lasting intensity_ms milliseconds.
                steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, intensity_ms), BasicProfileStep.PhaseEnum.Main, false, speed, new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                elabsedmilliseconds += wait_time_ms * 1000;
                elabsedmilliseconds += intensity_ms;
            }
            // The summed milliseconds are handed to the profile, and QuickProfileTotalTime later
            // reads them back as TotalMs.
            return new PerturbationProfile(Names, Descriptions, steps, "Sample Vendor", "2023", BasicProfile.SpecialProfile.Perturbation, -1, null, true, false, elabsedmilliseconds);
        }

        /// <summary>
        /// saves a perturbation profile to the user data folder
        /// </summary>
        public void SetAndSaveProfile(byte index, BasicProfile p, string name)
        {
            // Creates the profile folder on demand so the save below has a target directory.
            if (!System.IO.Directory.Exists(System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, PerturbationProfileDirectory)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, PerturbationProfileDirectory));
            }
            // The index is written into the profile before saving, so initProfiles can register
            // the loaded file under the same index.
            p.PerturbationIndex = index;
            SetProfile(p, index, true);
            // The file name is escaped here, so callers pass a display name that may contain
            // characters not valid in file names.
            p.Save(System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, PerturbationProfileDirectory, CommonFunctions.EscapeFileName(name, false)), true, true);
        }

        /// <summary>
        /// loads the perturbation profiles
        /// </summary>
        private void initProfiles()
        {
            // A bicycle ergometer gets no perturbation profiles at all: the dictionary stays empty
            // and no event is raised.
            if (OptionsManagement.IsBicycleErgometer)
            {
                return;
            }
            // load all from Harddisk
            string path = System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, PerturbationProfileDirectory);
            if (System.IO.Directory.Exists(path))
            {
                foreach (var f in System.IO.Directory.GetFiles(path))
                {
                    try
                    {
                        // Each file in the folder is tried as a profile. Files whose stored index
                        // is -1 are loaded but not registered, and a later file with the same
                        // index replaces an earlier one through SetProfile.
                        BasicProfile p = BasicProfile.Load(f);
                        if (p != null)
                        {
                            p.FileLocation = f;
                            if (p.PerturbationIndex != -1)
                            {
                                SetProfile(p, (byte)p.PerturbationIndex, false);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Unreadable files are skipped so that one bad file does not stop the rest
                        // from loading.
                        continue;
                    }
                }
            }
            // no profiles there, create some
            lock (MyProfiles)
            {
                // Defaults are created only when no file supplied any profile. They are stored at
                // indices 0 to 4 and saved, so later starts load them from disc.
                if (MyProfiles.Count == 0)
                {
                    // nullprofil
                    ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();
                    // Single 300 ms step at 0 km/h, a sudden stop.
                    steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                    Dictionary<string, string> names = new Dictionary<string, string>();
                    names.Add(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.en), "trip - sudden slow");
                    names.Add(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.de), "stolpern - plötzlich langsam");
                    MyProfiles.Add(0, new BasicProfile(names, new Dictionary<string, string>(), steps, "MCU6", "", BasicProfile.SpecialProfile.None, 0, null, true, false));
                    // SetAndSaveProfile re-registers the same object through SetProfile and writes
                    // it to disc. The nested lock on MyProfiles is allowed because Monitor locks
                    // are re-entrant on the same thread.
                    SetAndSaveProfile(0, MyProfiles[0], "0 - " + names[DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.en)] + ".xml");

                    steps = new ObservableCollection<BasicProfileStep>();
                    // Single 300 ms step at 8 km/h, a sudden speed-up.
                    steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(8, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                    names = new Dictionary<string, string>();
                    names.Add(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.en), "slip - sudden fast");
                    names.Add(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.de), "ausrutschen - plötzlich schnell");
                    MyProfiles.Add(1, new BasicProfile(names, new Dictionary<string, string>(), steps, "MCU6", "", BasicProfile.SpecialProfile.None, 1, null, true, false));
                    SetAndSaveProfile(1, MyProfiles[1], "1 - " + names[DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.en)] + ".xml");

                    steps = new ObservableCollection<BasicProfileStep>();
                    steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 30000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                    // 30 s at 4 km/h, then 20 rounds of a random 5 to 15 s at 4 km/h followed by
                    // 200 ms at 3 km/h, then 30 s at 4 km/h again.
                    for (int i = 0; i < 20; i++)
                    {
                        steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms_variable, 0, 5000, 15000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                        steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 200), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                    }
                    steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 30000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                    names = new Dictionary<string, string>();
                    names.Add(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.en), "profile 1: 4 vs 3 kmh");
                    names.Add(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.de), "Profil 1: 4 vs 3 kmh");
                    MyProfiles.Add(2, new BasicProfile(names, new Dictionary<string, string>(), steps, "MCU6", "", BasicProfile.SpecialProfile.None, 2, null, true, false));
                    SetAndSaveProfile(2, MyProfiles[2], "2 - " + CommonFunctions.EscapeFileName(names[DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.en)] + ".xml", false));

                    steps = new ObservableCollection<BasicProfileStep>();
                    steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 30000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                    // Each of the 10 rounds has a dip to 3 km/h and a rise to 5 km/h, each 200 ms
                    // long and each after a random 5 to 15 s at 4 km/h.
                    for (int i = 0; i < 10; i++)
                    {
                        steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms_variable, 0, 5000, 15000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                        steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 200), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                        steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms_variable, 0, 5000, 15000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                        steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 200), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(5, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                    }
                    steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 30000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                    names = new Dictionary<string, string>();
                    names.Add(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.en), "profile 2: 4 vs 3-5 kmh");
                    names.Add(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.de), "Profile 2: 4 vs 3-5 kmh");
                    MyProfiles.Add(3, new BasicProfile(names, new Dictionary<string, string>(), steps, "MCU6", "", BasicProfile.SpecialProfile.None, 3, null, true, false));
                    SetAndSaveProfile(3, MyProfiles[3], "3 - " + CommonFunctions.EscapeFileName(names[DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.en)] + ".xml", false));

                    steps = new ObservableCollection<BasicProfileStep>();
                    steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 30000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                    for (int i = 0; i < 20; i++)
                    {
                        steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms_variable, 0, 5000, 15000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                        // This step has no fixed speed, only a min and max, so ProfileControl
                        // draws a random speed between 3 and 5 km/h and a random length between
                        // 200 and 400 ms on each pass.
                        steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms_variable, 0, 200, 400), BasicProfileStep.PhaseEnum.Main, false, null, new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), new SpeedValue(3, SpeedValue.UnitType.kmh), new SpeedValue(5, SpeedValue.UnitType.kmh)));
                    }
                    steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 30000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));
                    names = new Dictionary<string, string>();
                    names.Add(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.en), "profile 3: 4 vs 3-5 kmh random");
                    names.Add(DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.de), "Profil 3: 4 vs 3-5 kmh Zufall");
                    MyProfiles.Add(4, new BasicProfile(names, new Dictionary<string, string>(), steps, "MCU6", "", BasicProfile.SpecialProfile.None, 4, null, true, false));
                    SetAndSaveProfile(4, MyProfiles[4], "4 - " + CommonFunctions.EscapeFileName(names[DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.Language.en)] + ".xml", false));
                }

                // Every free index below MaxProfiles gets a nameless placeholder: one 300 ms step
                // at 0.5 in the current display speed unit. Placeholders are kept in memory only
                // and are not saved.
                for (byte i = 0; i < MaxProfiles; i++)
                {
                    if (!MyProfiles.ContainsKey(i))
                    {
                        ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();
                        steps.Add(new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 300), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0.5, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact), null, null));

                        MyProfiles.Add(i, new BasicProfile(new Dictionary<string, string>(), new Dictionary<string, string>(), steps, "MCU6", "", BasicProfile.SpecialProfile.None, i, null, true, false));
                    }
                }
            }
            // Defaults and files hold forward speeds, so with backward running the signs are
            // flipped before any use.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                SetRunningDirection();
            }
            // Raised once after loading, because the SetProfile calls during loading did not raise
            // the event.
            ProfilesChanged?.BeginInvoke(this, new EventArgs(), null, null);
        }
        
        /// <summary>
        /// An id with no entry counts as not running.
        /// </summary>
        private bool GetIsRunning(int id)
        {
            lock (LockRun)
            {
                if (!MyRuns.ContainsKey(id))
                {
                    return false;
                }
                return MyRuns[id];
            }
        }
        
        /// <summary>
        /// Private twin of IsRunning: true when any id has its flag set.
        /// </summary>
        private bool GetIsRunning()
        {
            lock (LockRun)
            {
                foreach (bool val in MyRuns.Values)
                {
                    if (val)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false only when a start is requested while any id is already running; stopping
        /// always returns true. The event fires only when the flag of this id actually changed, and
        /// it runs outside the lock with the overall running state.
        /// </summary>
        public bool SetIsRunning(int id, bool run)
        {
            bool wasChanged = false;
            lock (LockRun)
            {
                bool wasRunning = IsRunning();
                if (run && wasRunning)
                {
                    return false;
                }
                // Stop waits for the worker thread, whose finally block needs LockRun. Running
                // Stop on a separate task lets this method release the lock first, so the worker
                // can finish.
                if (id == PerturbationRunningMainTerminal && !run && wasRunning)
                {
                    Task.Run(() => Stop());
                }
                // A first entry for an id counts as a change even when run is false.
                if (!MyRuns.ContainsKey(id))
                {
                    wasChanged = true;
                    MyRuns.Add(id, run);
                }
                else if (MyRuns[id] != run)
                {
                    MyRuns[id] = run;
                    wasChanged = true;
                }
            }
            if (wasChanged)
                IsRunningChanged.Invoke(GetIsRunning());
            return true;
        }

        public bool IsRunning()
        {
            lock (LockRun)
            {
                foreach (bool val in MyRuns.Values)
                {
                    if (val)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Target speed captured at start, capped to the perturbation limit, and restored when a
        /// run ends while the main profile is running.
        /// </summary>
        private SpeedValue MyLastSpeedValue;

        private void GetInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            // When the main profile finishes or pauses (a finished profile pauses), the device option
            // is turned off and every permission is withdrawn. Through id -1, that also stops any
            // running perturbation.
            if (e.NewState == ProfileState.Paused)
            {
                SetFIPerturbation(false);
                Instance.SetPerturbationState(PerturbationStateEnum.NotAllowed, -1, false);
                Instance.SetHighAccelerationState(PerturbationStateEnum.NotAllowed, -1, false);
            }
            if (e.NewState == ProfileState.Running)
            {
                SetRunningDirection();
            }
        }
        
        /// <summary>
        /// Makes every stored speed, min speed and max speed of each perturbation step point in the
        /// current running direction. Forward turns negatives positive, backward turns positives
        /// negative, and zero stays as it is. Example: 3 km/h becomes -3 when running backward.
        /// Values are changed in place and not saved.
        /// </summary>
        public void SetRunningDirection()
        {
            lock (MyProfiles)
            {
                bool runningDirectionIsForward = OptionsManagement.GetInstance.RunningDirectionIsForward;
                foreach (BasicProfile p in MyProfiles.Values)
                {
                    foreach (BasicProfileStep s in p.ProfileSteps)
                    {
                        if (s is ProfileStepPerturbation)
                        {
                            ProfileStepPerturbation pt = (ProfileStepPerturbation)s;
                            if (pt.SpeedValue != null && runningDirectionIsForward && pt.SpeedValue.Value < 0)
                            {
                                pt.SpeedValue.SetValue(pt.SpeedValue.Value * -1);
                            }
                            else if (pt.SpeedValue != null && !runningDirectionIsForward && pt.SpeedValue.Value > 0)
                            {
                                pt.SpeedValue.SetValue(pt.SpeedValue.Value * -1);
                            }
                            if (pt.MinSpeedValue != null && runningDirectionIsForward && pt.MinSpeedValue.Value < 0)
                            {
                                pt.MinSpeedValue.SetValue(pt.MinSpeedValue.Value * -1);
                            }
                            else if (pt.MinSpeedValue != null && !runningDirectionIsForward && pt.MinSpeedValue.Value > 0)
                            {
                                pt.MinSpeedValue.SetValue(pt.MinSpeedValue.Value * -1);
                            }
                            if (pt.MaxSpeedValue != null && runningDirectionIsForward && pt.MaxSpeedValue.Value < 0)
                            {
                                pt.MaxSpeedValue.SetValue(pt.MaxSpeedValue.Value * -1);
                            }
                            else if (pt.MaxSpeedValue != null && !runningDirectionIsForward && pt.MaxSpeedValue.Value > 0)
                            {
                                pt.MaxSpeedValue.SetValue(pt.MaxSpeedValue.Value * -1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when any id is Allowed. It locks on this, not on LockRun.
        /// </summary>
        public bool IsPerturbationEnabled
        {
            get
            {
                lock (this)
                {
                    foreach (int id in MyPerturbationState.Keys)
                    {
                        if (MyPerturbationState[id] == PerturbationStateEnum.Allowed)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Same rule as IsPerturbationEnabled, applied to the high acceleration map.
        /// </summary>
        public bool IsHighAccelerationEnabled
        {
            get
            {
                lock (this)
                {
                    foreach (int id in MyHighAccelerationState.Keys)
                    {
                        if (MyHighAccelerationState[id] == PerturbationStateEnum.Allowed)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends the device option as "1" or "0". Unlike the high acceleration option, failures are
        /// not caught here.
        /// </summary>
        public void SetFIPerturbation(bool enabled)
        {
            MSRInterface.GetInstance.SetMSROption("EnablePerturbation", enabled ? "1" : "0");
        }

        public void SetFIHighAcceleration(bool enabled)
        {
            try
            {
                MSRInterface.GetInstance.SetMSROption("EnableHighAcceleration", enabled ? "1" : "0");
            }
            catch
            {
                // not implemented in old devces
            }
        }

        /// <summary>
        /// Ids without an entry read as NotAllowed. This differs from the methods that use the
        /// indexer directly, which throw for such ids.
        /// </summary>
        public PerturbationStateEnum GetPerturbationState(int id = InternalPerturbationIndex)
        {
            if (MyPerturbationState.ContainsKey(id))
            {
                return MyPerturbationState[id];
            }
            return PerturbationStateEnum.NotAllowed;
        }

        public PerturbationStateEnum GetHighAccelerationState(int id = InternalPerturbationIndex)
        {
            if (MyHighAccelerationState.ContainsKey(id))
            {
                return MyHighAccelerationState[id];
            }
            return PerturbationStateEnum.NotAllowed;
        }

        /// <summary>
        /// On a para-control setup with a remote MSR interface, the change is forwarded to the
        /// remote side and no local state changes, unless it came from the remote side (fromPC6),
        /// which stops the forwarding from looping.
        /// </summary>
        public void SetHighAccelerationState(PerturbationStateEnum newState, int id = InternalPerturbationIndex, bool fromPC6 = false)
        {
            if (OptionsManagement.GetInstance.IsParaControl(false) && MSRInterface.GetInstance is MSRRemote && !fromPC6)
            {
                MSRRemote.Instance.SetHighAccelerationState(newState);
                return;
            }
            PerturbationStateEnum oldSate = PerturbationStateEnum.NotAllowed;
            // Id -1, or a NotAllowed for the internal id, sets every stored id to newState at
            // once. The internal id is added if missing, and the branch ends with Stop(false), so
            // any running perturbation stops without restoring the previous speed.
            if (id == -1 || (id == InternalPerturbationIndex && newState == PerturbationStateEnum.NotAllowed))
            {
                // clients disconnected drop all states
                List<int> allKeys = new List<int>();
                foreach (int k in MyHighAccelerationState.Keys)
                {
                    allKeys.Add(k);
                }
                foreach (int k in allKeys)
                {
                    MyHighAccelerationState[k] = newState;
                }
                if (id == InternalPerturbationIndex && !MyHighAccelerationState.ContainsKey(id))
                {
                    MyHighAccelerationState.Add(id, newState);
                }
                else if (id == InternalPerturbationIndex && MyHighAccelerationState.ContainsKey(id))
                {
                    oldSate = MyHighAccelerationState[id];
                }
                HighAccelerationStateChanged?.Invoke(this, new PerturbationStateEventArgs(oldSate, newState));
                Stop(false);
            }
            else
            {
                // Per-id update: the previous value is kept as the old state for the event and for
                // the decline check below.
                if (!MyHighAccelerationState.ContainsKey(id))
                {
                    MyHighAccelerationState.Add(id, newState);
                }
                else
                {
                    oldSate = MyHighAccelerationState[id];
                    MyHighAccelerationState[id] = newState;
                }
                HighAccelerationStateChanged?.Invoke(this, new PerturbationStateEventArgs(oldSate, newState));
            }
            // Counts a decline only when the state really changes into NotAllowed from a state
            // other than Allowed. Example: RequestPending to NotAllowed counts; Allowed to
            // NotAllowed does not, and neither does an id with no previous entry.
            if (oldSate != newState && oldSate != PerturbationStateEnum.Allowed && newState == PerturbationStateEnum.NotAllowed)
            {
                AddRequestPerturbationDecline();
            }
            // Granting switches the device option on, and for a client id also grants external
            // control through ProtocolManagement.
            if (newState == PerturbationStateEnum.Allowed)
            {
                SetFIHighAcceleration(true);
                if (id != InternalPerturbationIndex)
                {
                    ProtocolManagement.Instance.SetExternalControlAllowed(id, RequestControlState.Allowed, false);
                }
            }
            else
            {
                // Any other state switches the device option off only when no id is still Allowed,
                // so one client's withdrawal leaves another client's grant in effect.
                bool found = false;
                foreach (int k in MyHighAccelerationState.Keys)
                {
                    if (MyHighAccelerationState[k] == PerturbationStateEnum.Allowed)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    SetFIHighAcceleration(false);
                }
            }
        }

        /// <summary>
        /// Same flow as SetHighAccelerationState, applied to the perturbation map, its event and
        /// the EnablePerturbation device option.
        /// </summary>
        public void SetPerturbationState(PerturbationStateEnum newState, int id = InternalPerturbationIndex, bool fromPC6 = false)
        {
            if (OptionsManagement.GetInstance.IsParaControl(false) && MSRInterface.GetInstance is MSRRemote && !fromPC6)
            {
                MSRRemote.Instance.SetPerturbationState(newState);
                return;
            }
            PerturbationStateEnum oldSate = PerturbationStateEnum.NotAllowed;
            // Broadcast branch: sets every id to newState, raises the event, then calls
            // Stop(false) so no restore speed is applied.
            if (id == -1 || (id == InternalPerturbationIndex && newState == PerturbationStateEnum.NotAllowed))
            {
                // clients disconnected drop all states
                List<int> allKeys = new List<int>();
                foreach (int k in MyPerturbationState.Keys)
                {
                    allKeys.Add(k);
                }
                foreach (int k in allKeys)
                {
                    MyPerturbationState[k] = newState;
                }
                if (id == InternalPerturbationIndex && !MyPerturbationState.ContainsKey(id))
                {
                    MyPerturbationState.Add(id, newState);
                }
                else if (id == InternalPerturbationIndex && MyPerturbationState.ContainsKey(id))
                {
                    oldSate = MyPerturbationState[id];
                }
                PerturbationStateChanged?.Invoke(this, new PerturbationStateEventArgs(oldSate, newState));
                Stop(false);
            }
            else
            {
                if (!MyPerturbationState.ContainsKey(id))
                {
                    MyPerturbationState.Add(id, newState);
                }
                else
                {
                    oldSate = MyPerturbationState[id];
                    MyPerturbationState[id] = newState;
                }
                PerturbationStateChanged?.Invoke(this, new PerturbationStateEventArgs(oldSate, newState));
            }
            // Decline counting follows the same rule as for high acceleration.
            if (oldSate != newState && oldSate != PerturbationStateEnum.Allowed && newState == PerturbationStateEnum.NotAllowed)
            {
                AddRequestPerturbationDecline();
            }
            if (newState == PerturbationStateEnum.Allowed)
            {
                SetFIPerturbation(true);
                if (id != InternalPerturbationIndex)
                {
                    ProtocolManagement.Instance.SetExternalControlAllowed(id, RequestControlState.Allowed, false);
                }
            }
            else
            {
                bool found = false;
                foreach (int k in MyPerturbationState.Keys)
                {
                    if (MyPerturbationState[k] == PerturbationStateEnum.Allowed)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    SetFIPerturbation(false);
                }
            }
        }

        /// <summary>
        /// Clears the running flags, then waits for the worker thread outside the lock, because the
        /// worker's finally block needs LockRun. setInitSpeedPossible false stops the worker from
        /// restoring the previous speed when it exits.
        /// </summary>
        public void Stop(bool setInitSpeedPossible = true)
        {
            lock (LockRun)
            {
                SetInitSpeedAtEndPossible = setInitSpeedPossible;
                if (IsRunning())
                {
                    // The internal flag is cleared only when a worker thread exists; flags of
                    // other ids stay set here.
                    if (DoThread != null)
                        SetIsRunning(InternalPerturbationIndex, false);
                    if (GetIsRunning(IDExternalPerturbation))
                    {
                        SetIsRunning(IDExternalPerturbation, false);
                    }
                    // With a remote interface, the remote run is also stopped. Failures are
                    // ignored so that local stopping still completes.
                    if (MSRInterface.GetInstance is MSRRemote)
                    {
                        try
                        {
                            ((MSRRemote)MSRInterface.GetInstance).StopRemotePerturbation();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // Polls every 200 ms. After about 1 s (5 polls) the worker is aborted, which lands it
            // in its ThreadAbortException handler.
            int timeout = 0;
            while (DoThread != null)
            {
                Thread.Sleep(200);
                timeout++;
                if (timeout == 5)
                {
                    try
                    {
                        if (DoThread != null)
                            DoThread.Abort();
                        break;
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            // Waits about another second after the abort. If the thread still has not cleared
            // DoThread, an error is recorded and DoThread is set to null, which allows new starts.
            timeout = 0;
            while (DoThread != null)
            {
                Thread.Sleep(200);
                timeout++;
                if (timeout == 5)
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E156_SessionGeneralError, "Perturbation could not be aborted", -1);
                    DoThread = null;
                    return;
                }
            }
        }

        public bool CheckIfProfileCanBeRun(BasicProfile profile)
        {
            bool Res = true;
            foreach (BasicProfileStep ProfileStep in profile.ProfileSteps)
            {
            }
            return Res;
        }

        /// <summary>
        /// Set by Stop and reset to true by StartProfile; the worker reads it at the end of a run
        /// to decide whether to restore the previous speed.
        /// </summary>
        private bool SetInitSpeedAtEndPossible = true;
        /// <summary>
        /// Time at which the worker began its last profile; it stays at DateTime.MinValue until the
        /// first run.
        /// </summary>
        public DateTime StartOfLastProfile = DateTime.MinValue;
        /// <summary>
        /// Public switch that also gates restoring the previous speed at the end of a run.
        /// </summary>
        public bool SetLastSpeedValueAtEnd = true;
        
        /// <summary>
        /// Worker thread body; id arrives boxed as object through Thread.Start. Each step sets its
        /// speed at once and then waits out the rest of its interval. The loop ends early when the
        /// flag of this id is cleared or, for ids other than -1, when the permission is no longer
        /// Allowed.
        /// </summary>
        private void ProfileControl(object id)
        {
            try
            {
                StartOfLastProfile = DateTime.Now;
                for (int i = 0; i < MyProfile.ProfileSteps.Count; i++)
                {
                    // Checked before each step, so a cleared flag or a withdrawn permission takes
                    // effect at the next step boundary.
                    if (!GetIsRunning((int)id) || ((int)id != -1 && GetPerturbationState((int)id) != PerturbationStateEnum.Allowed))
                    {
                        break;
                    }
                    IntervalType interval = null;
                    SpeedValue speed = null;
                    AccelerationValue acceleration = null;
                    if (MyProfile.ProfileSteps[i] is ProfileStepPerturbation)
                    {
                        ProfileStepPerturbation pert = (ProfileStepPerturbation)MyProfile.ProfileSteps[i];
                        interval = pert.Interval;
                        // With both bounds set, a random speed is drawn in hundredths of km/h. Min
                        // and Max make the draw work for negative (backward) bounds as well.
                        // Example: 3 and 5 give 300 to 499, that is 3.00 to 4.99 km/h; -3 and -5
                        // give -500 to -301.
                        if (pert.MinSpeedValue != null && pert.MaxSpeedValue != null)
                        {
                            int newSpeed = (int)(pert.MinSpeedValue.GetValue(SpeedValue.UnitType.kmh) * 100d);
                            int maxSpeed = (int)(pert.MaxSpeedValue.GetValue(SpeedValue.UnitType.kmh) * 100d);
                            speed = new SpeedValue(Math.Round(rnd.Next(Math.Min(newSpeed, maxSpeed), Math.Max(newSpeed, maxSpeed)) / 100d, 2), SpeedValue.UnitType.kmh);
                        }
                        else
                        {
                            speed = pert.SpeedValue;
                        }
                        acceleration = pert.AccelerationSpeedValue;
                    }
                    else if (MyProfile.ProfileSteps[i] is RMProfileStepStandard)
                    {
                        // Special profile, just use the acc. ramp
                        RMProfileStepStandard stepping = (RMProfileStepStandard)MyProfile.ProfileSteps[i];
                        interval = stepping.Interval;
                        speed = stepping.SpeedValue;
                        acceleration = stepping.AccelerationSpeedValue;
                    }
                    Stopwatch sw = Stopwatch.StartNew();
                    // The upper limit is option 155 capped at MaxSpeed. The lower limit is the
                    // larger of MinSpeed and minus option 155. Example: an option of 10 and a
                    // MaxSpeed of 8 give an upper limit of 8; a MinSpeed of -20 gives a lower
                    // limit of -10.
                    SpeedValue limitMax = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedPerturbation_155);
                    if (limitMax > OptionsManagement.GetInstance.MaxSpeed)
                    {
                        limitMax = OptionsManagement.GetInstance.MaxSpeed;
                    }
                    SpeedValue limitMin = OptionsManagement.GetInstance.MinSpeed;
                    double limitMinBackwards = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedPerturbation_155).GetValue(SpeedValue.UnitType.kmh) * -1;
                    if (limitMinBackwards > limitMin.GetValue(SpeedValue.UnitType.kmh))
                    {
                        limitMin = new SpeedValue(limitMinBackwards, SpeedValue.UnitType.kmh);
                    }
                    // Clamps the step speed into the limits, using copies so the stored limit
                    // objects are not shared with later changes.
                    if (speed > limitMax)
                    {
                        speed = limitMax.Copy();
                    }
                    if (speed < limitMin)
                    {
                        speed = limitMin.Copy();
                    }
                    // The stopwatch above measures how long this call takes, and that time is
                    // subtracted from the step's interval below.
                    MSRInterface.GetInstance.SetSpeedImmediatly(speed, acceleration);
                    long duration = sw.ElapsedTicks;
                    double remainingDurationSeconds = 0;
                    // Time counts seconds and Time_ms counts milliseconds. Example: Time_ms 300
                    // with a 20 ms set call leaves 0.28 s to wait.
                    switch (interval.Type)
                    {
                        case IntervalType.TypeEnum.Time:
                            remainingDurationSeconds = interval.Value - (duration / (double)Stopwatch.Frequency);
                            break;
                        case IntervalType.TypeEnum.Time_ms:
                            remainingDurationSeconds = (interval.Value / 1000d) - (duration / (double)Stopwatch.Frequency);
                            break;
                        case IntervalType.TypeEnum.Time_ms_variable:
                            // The length is drawn anew on each pass; the upper bound is exclusive,
                            // so 5000 to 15000 yields 5.000 to 14.999 s.
                            remainingDurationSeconds = (rnd.Next(interval.MinValue.Value, interval.MaxValue.Value) / 1000d) - (duration / (double)Stopwatch.Frequency);
                            break;
                    }
                    // No wait happens when setting the speed took longer than the interval. After
                    // waiting, the stop and permission checks are repeated so the loop ends
                    // without starting another step.
                    if (remainingDurationSeconds > 0)
                    {
                        NOP(remainingDurationSeconds);
                        if (!GetIsRunning((int)id) || ((int)id != -1 && GetPerturbationState((int)id) != PerturbationStateEnum.Allowed))
                        {
                            break;
                        }
                    }
                }
                // After a normal end, the previous target speed is restored, but only while the
                // main profile is running and neither switch blocks it.
                if (MyLastSpeedValue != null && SetLastSpeedValueAtEnd && SetInitSpeedAtEndPossible && RMControl.GetInstance.CurrentProfileState == ProfileState.Running)
                {
                    // abort and start FreeRun with prev speed
                    MSRInterface.GetInstance.SetSpeedImmediatly(MyLastSpeedValue, new AccelerationValue(99f));
                }
            }
            catch (ThreadAbortException)
            {
                // Reached when Stop aborts the thread. The same restore is attempted, and its
                // failures are swallowed so the finally block still runs.
                try
                {
                    if (MyLastSpeedValue != null && SetLastSpeedValueAtEnd && SetInitSpeedAtEndPossible && RMControl.GetInstance.CurrentProfileState == ProfileState.Running)
                    {
                        // abort and start FreeRun with prev speed
                        MSRInterface.GetInstance.SetSpeedImmediatly(MyLastSpeedValue, new AccelerationValue(99f));
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error perturbation: " + ex.Message);
            }
            finally
            {
                // Clears the worker state under LockRun on every exit path, so Stop's wait loop
                // sees DoThread become null and a new start becomes possible.
                lock (LockRun)
                {
                    DoThread = null;
                    SetIsRunning((int)id, false);
                    MyProfile = null;
                }
            }
        }

        /// <summary>
        /// Waits in a hybrid way: it sleeps 550 ms at a time while more than 1 s of the original
        /// duration remains, then spins on the stopwatch for accuracy. Example: for 3 s it sleeps
        /// at about 0, 550, 1100 and 1650 ms, then spins until 3000 ms. It returns early when no id
        /// is running.
        /// </summary>
        private void NOP(double durationSeconds)
        {
            // Converts the duration into stopwatch ticks, so the spin compares ticks rather than
            // milliseconds.
            double dreiecksErgebnis = Math.Round(durationSeconds * Stopwatch.Frequency);
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedTicks < dreiecksErgebnis)
            {
                if (!IsRunning())
                {
                    return;
                }
                if ((durationSeconds * 1000) - (sw.ElapsedMilliseconds) > 1000)
                    Thread.Sleep(550);
            }
        }

        /// <summary>
        /// Carries the client id for PerturbationRequested and HighAccelerationRequested.
        /// </summary>
        public class PerturbationRequestEventArgs : EventArgs
        {
            public int ID;

            public PerturbationRequestEventArgs(int id)
            {
                ID = id;
            }
        }

        /// <summary>
        /// Permission states, from no permission through a pending request to granted.
        /// </summary>
        public enum PerturbationStateEnum
        {
            NotAllowed = 0,
            RequestPending = 1,
            Allowed = 2
        }

        /// <summary>
        /// Old and new state for the state-changed events. In the broadcast branch of the setters,
        /// the old state reflects only the internal id.
        /// </summary>
        public class PerturbationStateEventArgs
        {
            public PerturbationStateEnum OldState;
            public PerturbationStateEnum NewState;

            public PerturbationStateEventArgs(PerturbationStateEnum old, PerturbationStateEnum newState)
            {
                OldState = old;
                NewState = newState;
            }
        }

        /// <summary>
        /// Event fired to request a perturbation state
        /// </summary>
        public event EventHandler<PerturbationRequestEventArgs> PerturbationRequested;

        /// <summary>
        /// Raised by RequestHighAcceleration for ids that are not yet Allowed, so the receiver can
        /// answer through EnableHighAcceleration or DisableHighAcceleration.
        /// </summary>
        public event EventHandler<PerturbationRequestEventArgs> HighAccelerationRequested;

        /// <summary>
        /// Puts an id into RequestPending and raises PerturbationRequested, unless the id is
        /// already Allowed. The id must already have an entry, since the indexer is used.
        /// </summary>
        public void RequestPerturbation(int id)
        {
            lock (LockRun)
            {
                if (MyPerturbationState[id] != PerturbationStateEnum.Allowed)
                {
                    SetPerturbationState(PerturbationStateEnum.RequestPending, id, false);
                    PerturbationRequested?.Invoke(this, new PerturbationRequestEventArgs(id));
                }
            }
        }

        /// <summary>
        /// Same pattern as RequestPerturbation, applied to the high acceleration map and event.
        /// </summary>
        public void RequestHighAcceleration(int id)
        {
            lock (LockRun)
            {
                if (MyHighAccelerationState[id] != PerturbationStateEnum.Allowed)
                {
                    SetHighAccelerationState(PerturbationStateEnum.RequestPending, id, false);
                    HighAccelerationRequested?.Invoke(this, new PerturbationRequestEventArgs(id));
                }
            }
        }

        /// <summary>
        /// Grants only a pending request, so calling it for an id that never asked, or that was
        /// already refused, changes nothing.
        /// </summary>
        public void EnablePerturbation(int id)
        {
            lock (LockRun)
            {
                if (MyPerturbationState[id] == PerturbationStateEnum.RequestPending)
                {
                    SetPerturbationState(PerturbationStateEnum.Allowed, id, false);
                }
            }
        }

        /// <summary>
        /// Sets NotAllowed without taking LockRun. For id -1 or the internal id this takes the
        /// broadcast path and stops any running perturbation.
        /// </summary>
        public void DisablePertrubation(int id)
        {
            SetPerturbationState(PerturbationStateEnum.NotAllowed, id, false);
        }

        /// <summary>
        /// Grants high acceleration only from RequestPending, mirroring EnablePerturbation.
        /// </summary>
        public void EnableHighAcceleration(int id)
        {
            lock (LockRun)
            {
                if (MyHighAccelerationState[id] == PerturbationStateEnum.RequestPending)
                {
                    SetHighAccelerationState(PerturbationStateEnum.Allowed, id, false);
                }
            }
        }

        /// <summary>
        /// Withdraws high acceleration for the id under LockRun. For id -1 or the internal id every
        /// id is withdrawn.
        /// </summary>
        public void DisableHighAcceleration(int id)
        {
            lock (LockRun)
            {
                SetHighAccelerationState(PerturbationStateEnum.NotAllowed, id, false);
            }
        }

        /// <summary>
        /// Returns 0 when idle or when the running profile is not a PerturbationProfile; otherwise
        /// it returns the total milliseconds stored by CreateQuickProfile.
        /// </summary>
        public int QuickProfileTotalTime
        {
            get
            {
                if (MyProfile == null) return 0;
                if (!(MyProfile is PerturbationProfile)) return 0;
                try
                {
                    return ((PerturbationProfile)MyProfile).TotalMs;
                }
                catch (Exception)
                {
                }
                return 0;
            }
        }

        /// <summary>
        /// Compares by reference with the stored profile. The index must exist, since the indexer
        /// is used.
        /// </summary>
        public bool IsRunningProfile(byte index)
        {
            if (MyProfile == null) return false;
            return MyProfile == MyProfiles[index];
        }

        /// <summary>
        /// Starts profile p on a new worker thread under the given id. It returns false, without
        /// throwing, when the id is not Allowed (id -1 skips this check), when any run is active,
        /// when a worker still exists, or when a remote start is refused.
        /// </summary>
        public bool StartProfile(BasicProfile p, int id)
        {
            lock (LockRun)
            {
                // Resets the restore switch that an earlier Stop(false) may have cleared.
                SetInitSpeedAtEndPossible = true;
                if (id != -1 && MyPerturbationState[id] != PerturbationStateEnum.Allowed)
                {
                    return false;
                }
                if (IsRunning())
                {
                    return false;
                }
                if (DoThread != null)
                {
                    return false;
                }
                // Remembers the current target speed, capped to MaxSpeedWithPerturbationLimit, so
                // the worker can return to it when the run ends.
                MyLastSpeedValue = MSRInterface.GetInstance.TargetSpeed;
                if (MyLastSpeedValue > OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit)
                {
                    MyLastSpeedValue = OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.Copy();
                }
                // With a remote interface, the remote side must agree first; a refusal aborts the
                // start before any local state is set.
                if (MSRInterface.GetInstance is MSRRemote)
                {
                    if (!MSRRemote.Instance.PerturbationService_StartOwnProfile())
                    {
                        return false;
                    }
                }
                // MyProfile and DoThread are set before the running flag. If SetIsRunning refuses,
                // they stay set without a started thread.
                MyProfile = p;
                DoThread = new Thread(ProfileControl);
                DoThread.Name = "PerturbationThread";
                // The flag is set before the thread starts, so the worker's first check sees its
                // id as running.
                if (!SetIsRunning(id, true))
                {
                    return false;
                }
                DoThread.Start(id);
                return true;
            }
        }
    }
}
