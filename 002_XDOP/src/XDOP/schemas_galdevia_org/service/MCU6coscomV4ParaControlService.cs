/*
 * Wraps one XDOP.Level2.IService of the ParaControlService type in typed properties, methods and
 * events. The constructor checks the service's type identifier and major version, seeds a false
 * subscribed-flag per variable name, then stores the service in MyService. Properties call
 * QueryVariable or UpdateVariable on each access. Action methods put their inputs into a
 * name-keyed dictionary, call InvokeAction and read named results back. Event accessors register
 * XDOPServiceCallback for a variable when its first handler is added and remove it after the last
 * one goes. The callback caches each reported value in MyVariableValues and raises the matching
 * event, and later subscribers get the cached value at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace XDOP.schemas_galdevia_org.service
{
    /// <summary>
    /// All state below belongs to the single service passed to the constructor. XDOPServiceCallback
    /// returns early for any service argument that is not Equal to MyService, so one instance does
    /// not mix reports from two services in its cache or its events.
    /// </summary>
    public class MCU6coscomV4ParaControlService : IMCU6coscomV4ParaControlService, CodeGenerator.IServiceObjectV4
    {
        #region XDOP Code
        /// <summary>
        /// Assigned once, as the constructor's last step, and only after the identifier and version
        /// checks pass; if a check throws, the instance is never returned to the caller. The
        /// properties, action methods and event accessors all dereference this field.
        /// </summary>
        private XDOP.Level2.IService MyService;
        /// <summary>
        /// Each event owns a lock object paired with its handler field. The add and remove
        /// accessors take this per-event lock first and LockSubscribedToServiceEvents second. The
        /// change to the handler list (+= or -=) happens under the per-event lock. Reads and writes
        /// of the two shared dictionaries happen under the shared lock.
        /// </summary>
        private object lockEventStorageMCU6coscomV4ParaControlServiceEAndQuickStops = new object();
        /// <summary>
        /// Handler list for EAndQuickStopsChanged. It is null until a handler is added and null
        /// again after the last one is removed. WorkoutInfoChanged and CountdownInfoChanged use the
        /// same delegate type, and in every case it is invoked with a single string.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutInfo EventStorageMCU6coscomV4ParaControlServiceEAndQuickStops = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceErrors = new object();
        /// <summary>
        /// Handler list for ErrorsChanged. Nine handler fields in this class use this delegate
        /// type, each for a string variable: Errors, CurrentHRSenderAddress, FactoryOptions,
        /// Options, CurrentElevationState, CurrentDriveState, NewHeartRateValue, HeartRateSenders
        /// and WorkoutRecord.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord EventStorageMCU6coscomV4ParaControlServiceErrors = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceSummaryTimeoutRunning = new object();
        /// <summary>
        /// Handler list for SummaryTimeoutRunningChanged. Both the replay in the add accessor and
        /// the callback unbox the value as bool, so the service has to report a boxed bool under
        /// this name.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceSummaryTimeoutRunning EventStorageMCU6coscomV4ParaControlServiceSummaryTimeoutRunning = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceUserData = new object();
        /// <summary>
        /// Handler list for UserDataChanged, invoked with a string. None of the properties reads
        /// UserData, so this event is the only member that exposes it.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceUserData EventStorageMCU6coscomV4ParaControlServiceUserData = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceUpdateProgress = new object();
        /// <summary>
        /// Handler list for UpdateProgressChanged. Its delegate type carries the name Update, but
        /// the field, the flag key and the cache key all use "UpdateProgress". The callback passes
        /// the reported value cast to string.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceUpdate EventStorageMCU6coscomV4ParaControlServiceUpdateProgress = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceHeartRateAvailable = new object();
        /// <summary>
        /// Handler list for HeartRateAvailableChanged, invoked with a bool. The HeartRateAvailable
        /// property reads the same variable name through QueryVariable and never through the cache
        /// this event fills.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceHeartRateAvailable EventStorageMCU6coscomV4ParaControlServiceHeartRateAvailable = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceCurrentHRSenderAddress = new object();
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord EventStorageMCU6coscomV4ParaControlServiceCurrentHRSenderAddress = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceFactoryOptions = new object();
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord EventStorageMCU6coscomV4ParaControlServiceFactoryOptions = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceOptions = new object();
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord EventStorageMCU6coscomV4ParaControlServiceOptions = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceCurrentElevationState = new object();
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord EventStorageMCU6coscomV4ParaControlServiceCurrentElevationState = null;
        private object lockEventStorageMCU6coscomV4ParaControlServicePowerState = new object();
        /// <summary>
        /// Handler list for PowerStateValueChanged. It shares the ElevationSystemState delegate
        /// type with FiState and ElevationSystemState, and all three are raised with a byte unboxed
        /// from the reported value.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceElevationSystemState EventStorageMCU6coscomV4ParaControlServicePowerState = null;
        private object lockEventStorageMCU6coscomV4ParaControlServicePDFCreated = new object();
        /// <summary>
        /// Handler list for PDFCreatedValueChanged, raised with a string both on replay and from
        /// the callback.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServicePDFCreated EventStorageMCU6coscomV4ParaControlServicePDFCreated = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceNFCAvailable = new object();
        /// <summary>
        /// Handler list for NFCAvailableValueChanged, raised with a bool. The NFCAvailable property
        /// is read-only, so a subscriber learns of a change only through this field.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceNFCAvailable EventStorageMCU6coscomV4ParaControlServiceNFCAvailable = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceCurrentRFID = new object();
        /// <summary>
        /// Handler list for CurrentRFIDValueChanged, raised with a string. The RFIDChanged action
        /// sends a value to the service on its own path and neither reads nor writes this field or
        /// the cache.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceCurrentRFID EventStorageMCU6coscomV4ParaControlServiceCurrentRFID = null;
        private object lockEventStorageMCU6coscomV4ParaControlServicePositionControlSettings = new object();
        /// <summary>
        /// Handler list for PositionControlSettingsChanged, raised with a string. The settable
        /// PositionControlSettings property writes the same variable name, but only through
        /// UpdateVariable.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServicePositionControlSettings EventStorageMCU6coscomV4ParaControlServicePositionControlSettings = null;
        private object lockEventStorageMCU6coscomV4ParaControlServicePositionControlPosition = new object();
        /// <summary>
        /// Handler list for PositionControlPositionChanged, raised with a double unboxed from the
        /// reported value.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServicePositionControlPosition EventStorageMCU6coscomV4ParaControlServicePositionControlPosition = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceMotorBrake = new object();
        /// <summary>
        /// Handler list for MotorBrakeChanged, raised with a uint. The MotorBrake property unboxes
        /// the queried value as uint too, so both paths need the service to use that exact type.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceMotorBrake EventStorageMCU6coscomV4ParaControlServiceMotorBrake = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceRatingScaleValue = new object();
        /// <summary>
        /// Handler list for RatingScaleValueChanged, raised with a string. The AddRatingScaleValue
        /// action sends time, scale and value as numbers, while this event receives text.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceRatingScaleValue EventStorageMCU6coscomV4ParaControlServiceRatingScaleValue = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceElevatorState = new object();
        /// <summary>
        /// Handler list for ElevatorStateChanged, raised with a byte both on replay and from the
        /// callback.
        /// </summary>
        private OnChangeMCU6coscomv4ParaControlSerivceElevatorState EventStorageMCU6coscomV4ParaControlServiceElevatorState = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed = new object();
        /// <summary>
        /// Handler list for DisplayMeasuredSpeedChanged, raised with a double. It is kept apart
        /// from MeasuredSpeed1, which has its own field, key and event.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed EventStorageMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceMeasuredSpeed1 = new object();
        private OnChangeMCU6coscomV4ParaControlServiceMeasuredSpeed1 EventStorageMCU6coscomV4ParaControlServiceMeasuredSpeed1 = null;
        private object lockEventStorageMCU6coscomV4ParaControlService_ProfileAdded = new object();
        /// <summary>
        /// The ProfileAdded lock above is named with an underscore
        /// (lockEventStorageMCU6coscomV4ParaControlService_ProfileAdded) and this storage field is
        /// not. The ProfileAdded accessors pair exactly these two fields.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlService_ProfileAdded EventStorageMCU6coscomV4ParaControlServiceProfileAdded = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceHighAccelerationState = new object();
        /// <summary>
        /// Handler list for HighAccelerationStateValueChanged. It uses the PerturbationState
        /// delegate type, shared with the PerturbationState field below, and both are raised with a
        /// byte.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServicePerturbationState EventStorageMCU6coscomV4ParaControlServiceHighAccelerationState = null;
        private object lockEventStorageMCU6coscomV4ParaControlServicePerturbationState = new object();
        private OnChangeMCU6coscomV4ParaControlServicePerturbationState EventStorageMCU6coscomV4ParaControlServicePerturbationState = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceBeep = new object();
        /// <summary>
        /// Handler list for BeepValueChanged, raised with a uint. No property reads Beep, so its
        /// value is visible only through this event.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceBeep EventStorageMCU6coscomV4ParaControlServiceBeep = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceFiState = new object();
        private OnChangeMCU6coscomV4ParaControlServiceElevationSystemState EventStorageMCU6coscomV4ParaControlServiceFiState = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceChangeableDisplay = new object();
        /// <summary>
        /// Handler list for ChangeableDisplayValueChanged, raised with a string. It is event-only
        /// like UserData and Beep.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceChangeableDisplay EventStorageMCU6coscomV4ParaControlServiceChangeableDisplay = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceHydraulicOptions = new object();
        /// <summary>
        /// Handler list for HydraulicOptionsValueChanged, raised with a byte[]. The cast does not
        /// copy the array, so every handler and every later replay receives the same array object
        /// held in MyVariableValues. A handler that writes into it changes what later subscribers
        /// see.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceHydraulicOptions EventStorageMCU6coscomV4ParaControlServiceHydraulicOptions = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceElevationSystemState = new object();
        private OnChangeMCU6coscomV4ParaControlServiceElevationSystemState EventStorageMCU6coscomV4ParaControlServiceElevationSystemState = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceCurrentDriveState = new object();
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord EventStorageMCU6coscomV4ParaControlServiceCurrentDriveState = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceShutdown = new object();
        /// <summary>
        /// Handler list for ShutdownValueChanged, raised with a bool; no property reads Shutdown.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceShutdown EventStorageMCU6coscomV4ParaControlServiceShutdown = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceUKKResult = new object();
        /// <summary>
        /// Handler list for UKKResultChanged, raised with a string. The read-only UKKResult
        /// property queries the same name directly.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceUKKResult EventStorageMCU6coscomV4ParaControlServiceUKKResult = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceDeviceLocked = new object();
        /// <summary>
        /// Handler list for DeviceLockedValueChanged, raised with a bool. The DeviceLocked property
        /// can also write this variable through UpdateVariable.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceDeviceLocked EventStorageMCU6coscomV4ParaControlServiceDeviceLocked = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceNewHeartRateValue = new object();
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord EventStorageMCU6coscomV4ParaControlServiceNewHeartRateValue = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceHeartRateSenders = new object();
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord EventStorageMCU6coscomV4ParaControlServiceHeartRateSenders = null;
        private object lockEventStorageMCU6coscomV4ParaControlServiceWorkRecord = new object();
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord EventStorageMCU6coscomV4ParaControlServiceWorkRecord = null;
        /// <summary>
        /// The lock names for WorkoutInfo and CountdownInfo drop the EventStorage part used by the
        /// locks above. The accessors of WorkoutInfoChanged and CountdownInfoChanged lock these two
        /// fields.
        /// </summary>
        private object lockMCU6coscomV4ParaControlServiceWorkoutInfo = new object();
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutInfo EventStorageMCU6coscomV4ParaControlServiceWorkoutInfo = null;
        private object lockMCU6coscomV4ParaControlServiceCountdownInfo = new object();
        private OnChangeMCU6coscomV4ParaControlServiceWorkoutInfo EventStorageMCU6coscomV4ParaControlServiceCountdownInfo = null;
        /// <summary>
        /// Handler fields for HRSearchActive and the HBS_ variables. Their lock objects are
        /// declared after the two dictionaries, one per field, and the actual/target value locks
        /// end in Changed like these fields.
        /// </summary>
        private OnChangeMCU6coscomV4ParaControlServiceHRSearchActive EventStorageMCU6coscomV4ParaControlServiceHRSearchActive = null;
        private OnChangeMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion EventStorageMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion = null;
        private OnChangeMCU6coscomV4ParaControlServiceHBS_CurrentControlMode EventStorageMCU6coscomV4ParaControlServiceHBS_CurrentControlMode = null;
        private OnChangeMCU6coscomV4ParaControlServiceHBS_ActualPower EventStorageMCU6coscomV4ParaControlServiceHBS_ActualPowerChanged = null;
        private OnChangeMCU6coscomV4ParaControlServiceHBS_ActualRPM EventStorageMCU6coscomV4ParaControlServiceHBS_ActualRPMChanged = null;
        private OnChangeMCU6coscomV4ParaControlServiceHBS_ActualTorque EventStorageMCU6coscomV4ParaControlServiceHBS_ActualTorqueChanged = null;
        private OnChangeMCU6coscomV4ParaControlServiceHBS_TargetPower EventStorageMCU6coscomV4ParaControlServiceHBS_TargetPowerChanged = null;
        private OnChangeMCU6coscomV4ParaControlServiceHBS_TargetRPM EventStorageMCU6coscomV4ParaControlServiceHBS_TargetRPMChanged = null;
        private OnChangeMCU6coscomV4ParaControlServiceHBS_TargetTorque EventStorageMCU6coscomV4ParaControlServiceHBS_TargetTorqueChanged = null;
        /// <summary>
        /// Maps each variable name to whether XDOPServiceCallback is currently registered for it.
        /// The accessors read it with the indexer, which throws KeyNotFoundException for an absent
        /// key, so every name an accessor uses has to be added in the constructor. A flag becomes
        /// true on the first add and false again when the last handler is removed.
        /// </summary>
        Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        /// <summary>
        /// Guards both SubscribedToServiceEvents and MyVariableValues. XDOPServiceCallback takes
        /// only this lock, and it releases it before raising any event.
        /// </summary>
        private object LockSubscribedToServiceEvents = new object();
        /// <summary>
        /// Holds the last value reported through XDOPServiceCallback for each variable name, boxed
        /// as received. Entries are replaced but never removed, so a value stays after its event
        /// loses all handlers. It is read only to replay a value to a newly added handler; the
        /// properties never read it.
        /// </summary>
        Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        /// <summary>
        /// Per-event locks for HRSearchActive and the HBS_ events. Their add and remove accessors
        /// use them exactly as the accessors above use the locks declared at the top of the class.
        /// </summary>
        private object lockMCU6coscomV4ParaControlServiceHRSearchActive = new object();
        private object lockMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion = new object();
        private object lockMCU6coscomV4ParaControlServiceHBS_CurrentControlMode = new object();
        private object lockMCU6coscomV4ParaControlServiceHBS_ActualPowerChanged = new object();
        private object lockMCU6coscomV4ParaControlServiceHBS_ActualRPMChanged = new object();
        private object lockMCU6coscomV4ParaControlServiceHBS_ActualTorqueChanged = new object();
        private object lockMCU6coscomV4ParaControlServiceHBS_TargetPowerChanged = new object();
        private object lockMCU6coscomV4ParaControlServiceHBS_TargetRPMChanged = new object();
        private object lockMCU6coscomV4ParaControlServiceHBS_TargetTorqueChanged = new object();
        #pragma warning disable 109
        /// <summary>
        /// Static URN that this wrapper is generated for, including the version suffix 1. The
        /// constructor and IsServiceOfType compare only the part before the last colon, so a
        /// service announcing a higher version is still accepted.
        /// </summary>
        public static string CodeGeneratorServiceType
        #pragma warning restore 109
        {
            get { return "urn:schemas-galdevia-org:service:ParaControlService:1"; }
        }

        //metainfo start

        public string ServiceType
        {
            // Forwards the wrapped service's own identifier, whose version suffix may differ from
            // CodeGeneratorServiceType. A service identified as ...ParaControlService:3 passes the
            // constructor checks and returns that ":3" identifier here.
            get { return MyService.ServiceTypeIdentifier; }
        }

        public string ServiceId
        {
            // Read from MyService on every access; this class keeps no copy of the id.
            get { return MyService.Id; }
        }

        /// <summary>
        /// Compares only the type URN, ignoring the version after the last colon. Passing
        /// "urn:schemas-galdevia-org:service:ParaControlService:7" matches a service of version 1.
        /// The check is a prefix test, so a shorter URN also matches.
        /// </summary>
        public bool IsServiceOfType(string serviceType)
        {
            // An empty argument returns false before LastIndexOf runs. A null argument is not
            // tested, so its Length access throws NullReferenceException.
            if (serviceType.Length < 1)
            {
                return false;
            }
            // i is the index of the last colon. An argument with no colon, such as
            // "ParaControlService", gives -1 and returns false before Substring can throw.
            int i = serviceType.LastIndexOf(":");
            if (i < 0)
            {
                return false;
            }
            // For "urn:schemas-galdevia-org:service:ParaControlService:7" this keeps
            // "urn:schemas-galdevia-org:service:ParaControlService", dropping both the colon and
            // the version.
            string toCompare = serviceType.Substring(0, i);
            // string.StartsWith(string) compares using the current culture. Passing
            // "urn:schemas-galdevia-org:service:Other:1" gives the prefix
            // "urn:schemas-galdevia-org:service:Other", which the identifier does not start with,
            // so the result is false.
            return MyService.ServiceTypeIdentifier.StartsWith(toCompare);
        }
        /// <summary>
        /// Tells the Service to start loading the ServiceDescription
        /// </summary>
        public void LoadService()
        {
            // Checked here and in ServiceLoaded, so the caller gets a NullReferenceException
            // carrying an explanatory message rather than an unlabelled one from the call below.
            if (MyService == null)
            {
                throw new NullReferenceException("You must first connect to a device!");
            }
            // This method returns nothing about the outcome. Callers read ServiceLoaded to learn
            // whether the description has been loaded.
            MyService.LoadService();
        }

        /// <summary>
        /// Is true when the ServiceDescription was loaded and the CodeGenerator could instantiate all variables and functions from the ServiceDescription
        /// </summary>
        public bool ServiceLoaded
        {
            get
            {
                if (MyService == null)
                {
                    throw new NullReferenceException("You must first connect to a device!");
                }
                // Read live from the service on each access; no loaded state is stored in this
                // class.
                return MyService.ServiceLoaded;
            }
        }

        /// <summary>
        /// Fixed at 1 and not taken from the service's identifier. The constructor compares against
        /// its own local myMajorVersion, also 1, so changing one value does not change the other.
        /// </summary>
        public int MajorVersion
        {
            get {
                return 1;
             }
        }

        /// <summary>
        /// Also fixed at 1. None of the constructor checks looks at a minor version.
        /// </summary>
        public int MinorVersion
        {
            get
            {
                return 1;
            }
        }
        //metainfo end

        // \\ Functions \\

        // serviceDescription functions
        #endregion
        public string CurrentHRSenderAddress { get { return (string)MyService.QueryVariable("CurrentHRSenderAddress"); } set { MyService.UpdateVariable("CurrentHRSenderAddress", (object)value); } }
        /// <summary>
        /// Each property calls MyService.QueryVariable on every get, and each setter calls
        /// UpdateVariable on every set. Neither uses MyVariableValues, so a get can differ from the
        /// value last raised by an event. The getter's cast has to match the boxed type exactly. A
        /// string variable returning null gives null, while a bool, byte, double or uint variable
        /// returning null throws NullReferenceException.
        /// </summary>
        public string CurrentDriveState { get { return (string)MyService.QueryVariable("CurrentDriveState"); } }
        /// <summary>
        /// Setters box the value and pass it under the same variable name the getter queries.
        /// Read-only ones such as CurrentDriveState simply have no set accessor.
        /// </summary>
        public bool HeartRateAvailable { get { return (bool)MyService.QueryVariable("HeartRateAvailable"); } set { MyService.UpdateVariable("HeartRateAvailable", (object)value); } }
        public string HeartRateSenders { get { return (string)MyService.QueryVariable("HeartRateSenders"); } }
        /// <summary>
        /// Options can be both read and written, while FactoryOptions below is read-only. Each has
        /// its own change event, and both events pass a string.
        /// </summary>
        public string Options { get { return (string)MyService.QueryVariable("Options"); } set { MyService.UpdateVariable("Options", (object)value); } }
        public string FactoryOptions { get { return (string)MyService.QueryVariable("FactoryOptions"); } }
        /// <summary>
        /// Writes a bool under "SummaryTimeoutRunning". Whether the write comes back through
        /// SummaryTimeoutRunningChanged depends on the service calling XDOPServiceCallback for it.
        /// </summary>
        public bool SummaryTimeoutRunning { get { return (bool)MyService.QueryVariable("SummaryTimeoutRunning"); } set { MyService.UpdateVariable("SummaryTimeoutRunning", (object)value); } }
        public string CurrentRFID { get { return (string)MyService.QueryVariable("CurrentRFID"); } }
        public bool NFCAvailable { get { return (bool)MyService.QueryVariable("NFCAvailable"); } }
        public string CurrentElevationState { get { return (string)MyService.QueryVariable("CurrentElevationState"); } }
        /// <summary>
        /// Unboxing to byte needs a boxed byte. A query result of (object)(byte)3 gives 3, but
        /// (object)3 as an int throws InvalidCastException even though 3 fits in a byte.
        /// </summary>
        public byte PowerState { get { return (byte)MyService.QueryVariable("PowerState"); } }
        /// <summary>
        /// Same byte unboxing rule as PowerState. FiStateValueChanged reports changes to this
        /// variable with the same type.
        /// </summary>
        public byte FiState { get { return (byte)MyService.QueryVariable("FiState"); } }
        public string NewHeartRateValue { get { return (string)MyService.QueryVariable("NewHeartRateValue"); } }
        /// <summary>
        /// Read-only byte. ElevationSystemStateValueChanged reports changes under the same name.
        /// </summary>
        public byte ElevationSystemState { get { return (byte)MyService.QueryVariable("ElevationSystemState"); } }
        /// <summary>
        /// Errors is read-only here. ErrorsChanged delivers updates, and TryResetSystemErrors is a
        /// separate action with its own arguments.
        /// </summary>
        public string Errors { get { return (string)MyService.QueryVariable("Errors"); } }
        /// <summary>
        /// EAndQuickStops and QuickStops (further down) are separate variable names. This one is
        /// read-only, and QuickStops can also be written.
        /// </summary>
        public string EAndQuickStops { get { return (string)MyService.QueryVariable("EAndQuickStops"); } }
        /// <summary>
        /// Custom add and remove accessors keep the service registration in step with the handler
        /// list. The same pattern, differing only in key, lock, field and cast, is repeated for
        /// every event below.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutInfo EAndQuickStopsChanged
        {
            #region XDOP EventSubscriptionhandling
            // Takes the per-event lock first, then the shared lock. The shared lock covers the
            // flag test, the replay and the flag update. The handler-list change after it runs
            // under the per-event lock alone.
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceEAndQuickStops) { lock (LockSubscribedToServiceEvents) {
                            // False means no callback is registered for this variable yet, either
                            // because nothing has subscribed or because the last handler was
                            // removed.
                            if (!SubscribedToServiceEvents["EAndQuickStops"])
                            {
                                // First-subscriber path, which only registers the callback. No
                                // cached value is replayed here, even if MyVariableValues still
                                // holds one from an earlier subscription, so the first handler
                                // waits for the service's next report.
                                MyService.AddEventCallback(XDOPServiceCallback, "EAndQuickStops");
                            }
                            else
                            {
                                // Until the service has reported EAndQuickStops through the
                                // callback there is no entry here, so the new handler gets no
                                // initial call.
                                if (MyVariableValues.ContainsKey("EAndQuickStops"))
                                {
                                    // The new handler is called synchronously, before it is added,
                                    // while both locks are held. If it throws, the exception
                                    // leaves the accessor and the handler is never added. A
                                    // handler that blocks here also holds up XDOPServiceCallback,
                                    // which needs the shared lock to cache values.
                                    value((string)MyVariableValues["EAndQuickStops"]);
                                }
                            }
                            // Set in both branches, so after any add the flag is true.
                            SubscribedToServiceEvents["EAndQuickStops"]=true;
                        }
                        // Appended after the shared lock is released but still under the per-event
                        // lock.
                        EventStorageMCU6coscomV4ParaControlServiceEAndQuickStops += value;
                    }
                }
            #endregion
            // Remove takes the handler out first, then decides under the shared lock whether the
            // service registration can go.
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceEAndQuickStops) {
                EventStorageMCU6coscomV4ParaControlServiceEAndQuickStops -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["EAndQuickStops"])
                    {
                        // Once -= removes the last handler, the field is null. For example, with
                        // two handlers added, removing one leaves one and keeps the callback
                        // registered; removing the second empties the list and unregisters.
                        if (EventStorageMCU6coscomV4ParaControlServiceEAndQuickStops == null || EventStorageMCU6coscomV4ParaControlServiceEAndQuickStops.GetInvocationList().Length == 0)
                        {
                            // Unregisters and clears the flag together under the shared lock, so
                            // the next add takes the first-subscriber path again.
                            MyService.RemoveEventCallback(XDOPServiceCallback, "EAndQuickStops");
                            SubscribedToServiceEvents["EAndQuickStops"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Subscribes to the Errors variable. The replay and the callback both cast the cached
        /// object to string, so a null report reaches handlers as null and does not throw.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord ErrorsChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceErrors) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["Errors"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "Errors");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("Errors"))
                                {
                                    value((string)MyVariableValues["Errors"]);
                                }
                            }
                            SubscribedToServiceEvents["Errors"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceErrors += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceErrors) {
                EventStorageMCU6coscomV4ParaControlServiceErrors -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["Errors"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceErrors == null || EventStorageMCU6coscomV4ParaControlServiceErrors.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "Errors");
                            SubscribedToServiceEvents["Errors"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Uses the key "SummaryTimeoutRunning" for the flag, the cache and the service
        /// registration. The replay unboxes as bool, so a null cached value makes this add throw
        /// NullReferenceException and the handler is not added.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceSummaryTimeoutRunning SummaryTimeoutRunningChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceSummaryTimeoutRunning) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["SummaryTimeoutRunning"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "SummaryTimeoutRunning");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("SummaryTimeoutRunning"))
                                {
                                    value((bool)MyVariableValues["SummaryTimeoutRunning"]);
                                }
                            }
                            SubscribedToServiceEvents["SummaryTimeoutRunning"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceSummaryTimeoutRunning += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceSummaryTimeoutRunning) {
                EventStorageMCU6coscomV4ParaControlServiceSummaryTimeoutRunning -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["SummaryTimeoutRunning"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceSummaryTimeoutRunning == null || EventStorageMCU6coscomV4ParaControlServiceSummaryTimeoutRunning.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "SummaryTimeoutRunning");
                            SubscribedToServiceEvents["SummaryTimeoutRunning"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// UserData has no property here, so this is its only view. Until the service reports it
        /// once, the cache has no entry and even a second subscriber gets no initial call.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceUserData UserDataChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceUserData) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["UserData"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "UserData");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("UserData"))
                                {
                                    value((string)MyVariableValues["UserData"]);
                                }
                            }
                            SubscribedToServiceEvents["UserData"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceUserData += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceUserData) {
                EventStorageMCU6coscomV4ParaControlServiceUserData -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["UserData"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceUserData == null || EventStorageMCU6coscomV4ParaControlServiceUserData.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "UserData");
                            SubscribedToServiceEvents["UserData"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Event name, flag key and cache key all use "UpdateProgress", while the delegate type is
        /// the one named Update. Handlers receive a string.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceUpdate UpdateProgressChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceUpdateProgress) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["UpdateProgress"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "UpdateProgress");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("UpdateProgress"))
                                {
                                    value((string)MyVariableValues["UpdateProgress"]);
                                }
                            }
                            SubscribedToServiceEvents["UpdateProgress"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceUpdateProgress += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceUpdateProgress) {
                EventStorageMCU6coscomV4ParaControlServiceUpdateProgress -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["UpdateProgress"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceUpdateProgress == null || EventStorageMCU6coscomV4ParaControlServiceUpdateProgress.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "UpdateProgress");
                            SubscribedToServiceEvents["UpdateProgress"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "HeartRateAvailable". Setting the HeartRateAvailable property goes through
        /// UpdateVariable and not through this cache, so whether a write produces a callback here
        /// depends on the service.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHeartRateAvailable HeartRateAvailableChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceHeartRateAvailable) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HeartRateAvailable"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HeartRateAvailable");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HeartRateAvailable"))
                                {
                                    value((bool)MyVariableValues["HeartRateAvailable"]);
                                }
                            }
                            SubscribedToServiceEvents["HeartRateAvailable"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHeartRateAvailable += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceHeartRateAvailable) {
                EventStorageMCU6coscomV4ParaControlServiceHeartRateAvailable -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HeartRateAvailable"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHeartRateAvailable == null || EventStorageMCU6coscomV4ParaControlServiceHeartRateAvailable.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HeartRateAvailable");
                            SubscribedToServiceEvents["HeartRateAvailable"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// String-valued. The settable CurrentHRSenderAddress property and
        /// ConnectDisconnectToBLESender both send addresses to the service, and this event passes
        /// on only what arrives through XDOPServiceCallback.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord CurrentHRSenderAddressChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceCurrentHRSenderAddress) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["CurrentHRSenderAddress"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "CurrentHRSenderAddress");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("CurrentHRSenderAddress"))
                                {
                                    value((string)MyVariableValues["CurrentHRSenderAddress"]);
                                }
                            }
                            SubscribedToServiceEvents["CurrentHRSenderAddress"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceCurrentHRSenderAddress += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceCurrentHRSenderAddress) {
                EventStorageMCU6coscomV4ParaControlServiceCurrentHRSenderAddress -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["CurrentHRSenderAddress"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceCurrentHRSenderAddress == null || EventStorageMCU6coscomV4ParaControlServiceCurrentHRSenderAddress.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "CurrentHRSenderAddress");
                            SubscribedToServiceEvents["CurrentHRSenderAddress"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// FactoryOptions is read-only as a property but can still be observed here. Its handlers
        /// share their delegate type with OptionsChanged and seven other string events.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord FactoryOptionsChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceFactoryOptions) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["FactoryOptions"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "FactoryOptions");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("FactoryOptions"))
                                {
                                    value((string)MyVariableValues["FactoryOptions"]);
                                }
                            }
                            SubscribedToServiceEvents["FactoryOptions"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceFactoryOptions += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceFactoryOptions) {
                EventStorageMCU6coscomV4ParaControlServiceFactoryOptions -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["FactoryOptions"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceFactoryOptions == null || EventStorageMCU6coscomV4ParaControlServiceFactoryOptions.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "FactoryOptions");
                            SubscribedToServiceEvents["FactoryOptions"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Paired with the settable Options property. Both use the key "Options", but the property
        /// never touches MyVariableValues, so a set does not update what this event replays.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord OptionsChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceOptions) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["Options"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "Options");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("Options"))
                                {
                                    value((string)MyVariableValues["Options"]);
                                }
                            }
                            SubscribedToServiceEvents["Options"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceOptions += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceOptions) {
                EventStorageMCU6coscomV4ParaControlServiceOptions -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["Options"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceOptions == null || EventStorageMCU6coscomV4ParaControlServiceOptions.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "Options");
                            SubscribedToServiceEvents["Options"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// The event name ends in ValueChanged while the key is "CurrentElevationState". The value
        /// is a string, unlike ElevationSystemState, which is a byte.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord CurrentElevationStateValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceCurrentElevationState) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["CurrentElevationState"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "CurrentElevationState");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("CurrentElevationState"))
                                {
                                    value((string)MyVariableValues["CurrentElevationState"]);
                                }
                            }
                            SubscribedToServiceEvents["CurrentElevationState"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceCurrentElevationState += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceCurrentElevationState) {
                EventStorageMCU6coscomV4ParaControlServiceCurrentElevationState -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["CurrentElevationState"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceCurrentElevationState == null || EventStorageMCU6coscomV4ParaControlServiceCurrentElevationState.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "CurrentElevationState");
                            SubscribedToServiceEvents["CurrentElevationState"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Replays and raises PowerState as a byte. A cached value boxed as int, for example
        /// (object)2, throws InvalidCastException in the replay even though 2 fits in a byte.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceElevationSystemState PowerStateValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServicePowerState) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["PowerState"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "PowerState");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("PowerState"))
                                {
                                    value((byte)MyVariableValues["PowerState"]);
                                }
                            }
                            SubscribedToServiceEvents["PowerState"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServicePowerState += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServicePowerState) {
                EventStorageMCU6coscomV4ParaControlServicePowerState -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["PowerState"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServicePowerState == null || EventStorageMCU6coscomV4ParaControlServicePowerState.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "PowerState");
                            SubscribedToServiceEvents["PowerState"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        public string PDFCreated { get { return (string)MyService.QueryVariable("PDFCreated"); } }
        public byte PerturbationState { get { return (byte)MyService.QueryVariable("PerturbationState"); } set { MyService.UpdateVariable("PerturbationState", (object)value); } }
        public byte HighAccelerationState { get { return (byte)MyService.QueryVariable("HighAccelerationState"); } set { MyService.UpdateVariable("HighAccelerationState", (object)value); } }
        /// <summary>
        /// Raised each time the callback reports PDFCreated, even when the value is the same as
        /// before, because the callback does no comparison before raising.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServicePDFCreated PDFCreatedValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServicePDFCreated) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["PDFCreated"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "PDFCreated");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("PDFCreated"))
                                {
                                    value((string)MyVariableValues["PDFCreated"]);
                                }
                            }
                            SubscribedToServiceEvents["PDFCreated"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServicePDFCreated += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServicePDFCreated) {
                EventStorageMCU6coscomV4ParaControlServicePDFCreated -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["PDFCreated"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServicePDFCreated == null || EventStorageMCU6coscomV4ParaControlServicePDFCreated.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "PDFCreated");
                            SubscribedToServiceEvents["PDFCreated"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "NFCAvailable", with the value unboxed as bool. The read-only NFCAvailable
        /// property gives the current value on demand, and this event gives it on change.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceNFCAvailable NFCAvailableValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceNFCAvailable) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["NFCAvailable"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "NFCAvailable");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("NFCAvailable"))
                                {
                                    value((bool)MyVariableValues["NFCAvailable"]);
                                }
                            }
                            SubscribedToServiceEvents["NFCAvailable"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceNFCAvailable += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceNFCAvailable) {
                EventStorageMCU6coscomV4ParaControlServiceNFCAvailable -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["NFCAvailable"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceNFCAvailable == null || EventStorageMCU6coscomV4ParaControlServiceNFCAvailable.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "NFCAvailable");
                            SubscribedToServiceEvents["NFCAvailable"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Observes CurrentRFID. RFIDChanged is a separate action that sends a new RFID to the
        /// service and does not touch this cache or these handlers.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceCurrentRFID CurrentRFIDValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceCurrentRFID) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["CurrentRFID"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "CurrentRFID");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("CurrentRFID"))
                                {
                                    value((string)MyVariableValues["CurrentRFID"]);
                                }
                            }
                            SubscribedToServiceEvents["CurrentRFID"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceCurrentRFID += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceCurrentRFID) {
                EventStorageMCU6coscomV4ParaControlServiceCurrentRFID -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["CurrentRFID"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceCurrentRFID == null || EventStorageMCU6coscomV4ParaControlServiceCurrentRFID.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "CurrentRFID");
                            SubscribedToServiceEvents["CurrentRFID"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        public byte ElevatorState { get { return (byte)MyService.QueryVariable("ElevatorState"); } }
        public double DisplayMeasuredSpeed { get { return (double)MyService.QueryVariable("DisplayMeasuredSpeed"); } }
        public string PositionControlSettings { get { return (string)MyService.QueryVariable("PositionControlSettings"); } set { MyService.UpdateVariable("PositionControlSettings", (object)value); } }
        public double PositionControlPosition { get { return (double)MyService.QueryVariable("PositionControlPosition"); } }
        public double MeasuredSpeed1 { get { return (double)MyService.QueryVariable("MeasuredSpeed1"); } }
        public uint MotorBrake { get { return (uint)MyService.QueryVariable("MotorBrake"); } }
        /// <summary>
        /// Pairs with the settable PositionControlSettings property and with SetPositionControl.
        /// Only reports arriving through XDOPServiceCallback reach these handlers.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServicePositionControlSettings PositionControlSettingsChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServicePositionControlSettings) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["PositionControlSettings"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "PositionControlSettings");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("PositionControlSettings"))
                                {
                                    value((string)MyVariableValues["PositionControlSettings"]);
                                }
                            }
                            SubscribedToServiceEvents["PositionControlSettings"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServicePositionControlSettings += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServicePositionControlSettings) {
                EventStorageMCU6coscomV4ParaControlServicePositionControlSettings -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["PositionControlSettings"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServicePositionControlSettings == null || EventStorageMCU6coscomV4ParaControlServicePositionControlSettings.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "PositionControlSettings");
                            SubscribedToServiceEvents["PositionControlSettings"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// The replay unboxes the cached object as double. A float or int boxed by the service
        /// would throw InvalidCastException here and in the callback.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServicePositionControlPosition PositionControlPositionChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServicePositionControlPosition) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["PositionControlPosition"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "PositionControlPosition");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("PositionControlPosition"))
                                {
                                    value((double)MyVariableValues["PositionControlPosition"]);
                                }
                            }
                            SubscribedToServiceEvents["PositionControlPosition"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServicePositionControlPosition += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServicePositionControlPosition) {
                EventStorageMCU6coscomV4ParaControlServicePositionControlPosition -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["PositionControlPosition"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServicePositionControlPosition == null || EventStorageMCU6coscomV4ParaControlServicePositionControlPosition.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "PositionControlPosition");
                            SubscribedToServiceEvents["PositionControlPosition"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "MotorBrake", with the value unboxed as uint. The MotorBrake property uses the
        /// same cast, so a service reporting any other numeric type breaks both paths.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceMotorBrake MotorBrakeChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceMotorBrake) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["MotorBrake"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "MotorBrake");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("MotorBrake"))
                                {
                                    value((uint)MyVariableValues["MotorBrake"]);
                                }
                            }
                            SubscribedToServiceEvents["MotorBrake"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceMotorBrake += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceMotorBrake) {
                EventStorageMCU6coscomV4ParaControlServiceMotorBrake -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["MotorBrake"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceMotorBrake == null || EventStorageMCU6coscomV4ParaControlServiceMotorBrake.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "MotorBrake");
                            SubscribedToServiceEvents["MotorBrake"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// String-valued. AddRatingScaleValue sends time, scale and value to the service, and this
        /// event carries whatever string the service reports back under "RatingScaleValue".
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceRatingScaleValue RatingScaleValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceRatingScaleValue) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["RatingScaleValue"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "RatingScaleValue");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("RatingScaleValue"))
                                {
                                    value((string)MyVariableValues["RatingScaleValue"]);
                                }
                            }
                            SubscribedToServiceEvents["RatingScaleValue"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceRatingScaleValue += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceRatingScaleValue) {
                EventStorageMCU6coscomV4ParaControlServiceRatingScaleValue -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["RatingScaleValue"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceRatingScaleValue == null || EventStorageMCU6coscomV4ParaControlServiceRatingScaleValue.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "RatingScaleValue");
                            SubscribedToServiceEvents["RatingScaleValue"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "ElevatorState" and raised with a byte. Its delegate type differs from the other
        /// byte events, so handlers written for PowerStateValueChanged cannot be attached here
        /// without a matching delegate.
        /// </summary>
        public event OnChangeMCU6coscomv4ParaControlSerivceElevatorState ElevatorStateChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceElevatorState) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["ElevatorState"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "ElevatorState");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("ElevatorState"))
                                {
                                    value((byte)MyVariableValues["ElevatorState"]);
                                }
                            }
                            SubscribedToServiceEvents["ElevatorState"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceElevatorState += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceElevatorState) {
                EventStorageMCU6coscomV4ParaControlServiceElevatorState -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["ElevatorState"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceElevatorState == null || EventStorageMCU6coscomV4ParaControlServiceElevatorState.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "ElevatorState");
                            SubscribedToServiceEvents["ElevatorState"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "DisplayMeasuredSpeed", a double. It is separate from MeasuredSpeed1Changed; each
        /// has its own flag, cache entry and registration.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed DisplayMeasuredSpeedChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["DisplayMeasuredSpeed"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "DisplayMeasuredSpeed");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("DisplayMeasuredSpeed"))
                                {
                                    value((double)MyVariableValues["DisplayMeasuredSpeed"]);
                                }
                            }
                            SubscribedToServiceEvents["DisplayMeasuredSpeed"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed) {
                EventStorageMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["DisplayMeasuredSpeed"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed == null || EventStorageMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "DisplayMeasuredSpeed");
                            SubscribedToServiceEvents["DisplayMeasuredSpeed"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "MeasuredSpeed1", a double. It follows the same first-add registration and
        /// last-remove unregistration as the events above.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceMeasuredSpeed1 MeasuredSpeed1Changed
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceMeasuredSpeed1) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["MeasuredSpeed1"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "MeasuredSpeed1");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("MeasuredSpeed1"))
                                {
                                    value((double)MyVariableValues["MeasuredSpeed1"]);
                                }
                            }
                            SubscribedToServiceEvents["MeasuredSpeed1"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceMeasuredSpeed1 += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceMeasuredSpeed1) {
                EventStorageMCU6coscomV4ParaControlServiceMeasuredSpeed1 -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["MeasuredSpeed1"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceMeasuredSpeed1 == null || EventStorageMCU6coscomV4ParaControlServiceMeasuredSpeed1.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "MeasuredSpeed1");
                            SubscribedToServiceEvents["MeasuredSpeed1"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Unlike most events here, its name has no Changed suffix, but it follows the same pattern
        /// with key "ProfileAdded" and a string value. Its lock and storage field names differ by
        /// an underscore.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlService_ProfileAdded ProfileAdded
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlService_ProfileAdded) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["ProfileAdded"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "ProfileAdded");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("ProfileAdded"))
                                {
                                    value((string)MyVariableValues["ProfileAdded"]);
                                }
                            }
                            SubscribedToServiceEvents["ProfileAdded"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceProfileAdded += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlService_ProfileAdded) {
                EventStorageMCU6coscomV4ParaControlServiceProfileAdded -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["ProfileAdded"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceProfileAdded == null || EventStorageMCU6coscomV4ParaControlServiceProfileAdded.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "ProfileAdded");
                            SubscribedToServiceEvents["ProfileAdded"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "HighAccelerationState", a byte. The HighAccelerationState property can write this
        /// variable, and IncreaseAcceleration is a separate argument-free action.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServicePerturbationState HighAccelerationStateValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceHighAccelerationState) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HighAccelerationState"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HighAccelerationState");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HighAccelerationState"))
                                {
                                    value((byte)MyVariableValues["HighAccelerationState"]);
                                }
                            }
                            SubscribedToServiceEvents["HighAccelerationState"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHighAccelerationState += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceHighAccelerationState) {
                EventStorageMCU6coscomV4ParaControlServiceHighAccelerationState -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HighAccelerationState"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHighAccelerationState == null || EventStorageMCU6coscomV4ParaControlServiceHighAccelerationState.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HighAccelerationState");
                            SubscribedToServiceEvents["HighAccelerationState"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "PerturbationState", a byte, with the same delegate type as
        /// HighAccelerationStateValueChanged. SetPerturbationRunState is an action with its own
        /// bool reply.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServicePerturbationState PerturbationStateValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServicePerturbationState) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["PerturbationState"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "PerturbationState");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("PerturbationState"))
                                {
                                    value((byte)MyVariableValues["PerturbationState"]);
                                }
                            }
                            SubscribedToServiceEvents["PerturbationState"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServicePerturbationState += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServicePerturbationState) {
                EventStorageMCU6coscomV4ParaControlServicePerturbationState -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["PerturbationState"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServicePerturbationState == null || EventStorageMCU6coscomV4ParaControlServicePerturbationState.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "PerturbationState");
                            SubscribedToServiceEvents["PerturbationState"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "Beep". Both the replay here and the callback unbox as uint, and no property reads
        /// this variable.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceBeep BeepValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceBeep) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["Beep"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "Beep");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("Beep"))
                                {
                                    value((uint)MyVariableValues["Beep"]);
                                }
                            }
                            SubscribedToServiceEvents["Beep"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceBeep += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceBeep) {
                EventStorageMCU6coscomV4ParaControlServiceBeep -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["Beep"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceBeep == null || EventStorageMCU6coscomV4ParaControlServiceBeep.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "Beep");
                            SubscribedToServiceEvents["Beep"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "FiState", a byte. It shares its delegate type with PowerStateValueChanged and
        /// ElevationSystemStateValueChanged.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceElevationSystemState FiStateValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceFiState) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["FiState"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "FiState");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("FiState"))
                                {
                                    value((byte)MyVariableValues["FiState"]);
                                }
                            }
                            SubscribedToServiceEvents["FiState"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceFiState += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceFiState) {
                EventStorageMCU6coscomV4ParaControlServiceFiState -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["FiState"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceFiState == null || EventStorageMCU6coscomV4ParaControlServiceFiState.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "FiState");
                            SubscribedToServiceEvents["FiState"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "ChangeableDisplay" and string-valued. No property reads this variable, so a
        /// subscriber that joins before the first report receives nothing until the service
        /// reports.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceChangeableDisplay ChangeableDisplayValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceChangeableDisplay) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["ChangeableDisplay"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "ChangeableDisplay");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("ChangeableDisplay"))
                                {
                                    value((string)MyVariableValues["ChangeableDisplay"]);
                                }
                            }
                            SubscribedToServiceEvents["ChangeableDisplay"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceChangeableDisplay += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceChangeableDisplay) {
                EventStorageMCU6coscomV4ParaControlServiceChangeableDisplay -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["ChangeableDisplay"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceChangeableDisplay == null || EventStorageMCU6coscomV4ParaControlServiceChangeableDisplay.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "ChangeableDisplay");
                            SubscribedToServiceEvents["ChangeableDisplay"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// The replay hands over the very byte[] held in the cache, so all handlers share one array
        /// instance. SetHydraulicOption sends individual changes as a UInt16 number and an int
        /// value instead of an array.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHydraulicOptions HydraulicOptionsValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceHydraulicOptions) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HydraulicOptions"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HydraulicOptions");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HydraulicOptions"))
                                {
                                    value((byte[])MyVariableValues["HydraulicOptions"]);
                                }
                            }
                            SubscribedToServiceEvents["HydraulicOptions"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHydraulicOptions += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceHydraulicOptions) {
                EventStorageMCU6coscomV4ParaControlServiceHydraulicOptions -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HydraulicOptions"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHydraulicOptions == null || EventStorageMCU6coscomV4ParaControlServiceHydraulicOptions.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HydraulicOptions");
                            SubscribedToServiceEvents["HydraulicOptions"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "ElevationSystemState", a byte. The read-only ElevationSystemState property
        /// queries the same name without using the cache.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceElevationSystemState ElevationSystemStateValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceElevationSystemState) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["ElevationSystemState"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "ElevationSystemState");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("ElevationSystemState"))
                                {
                                    value((byte)MyVariableValues["ElevationSystemState"]);
                                }
                            }
                            SubscribedToServiceEvents["ElevationSystemState"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceElevationSystemState += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceElevationSystemState) {
                EventStorageMCU6coscomV4ParaControlServiceElevationSystemState -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["ElevationSystemState"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceElevationSystemState == null || EventStorageMCU6coscomV4ParaControlServiceElevationSystemState.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "ElevationSystemState");
                            SubscribedToServiceEvents["ElevationSystemState"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "CurrentDriveState", a string. Its handlers use the delegate type shared with
        /// eight other string events.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord CurrentDriveStateValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceCurrentDriveState) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["CurrentDriveState"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "CurrentDriveState");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("CurrentDriveState"))
                                {
                                    value((string)MyVariableValues["CurrentDriveState"]);
                                }
                            }
                            SubscribedToServiceEvents["CurrentDriveState"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceCurrentDriveState += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceCurrentDriveState) {
                EventStorageMCU6coscomV4ParaControlServiceCurrentDriveState -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["CurrentDriveState"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceCurrentDriveState == null || EventStorageMCU6coscomV4ParaControlServiceCurrentDriveState.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "CurrentDriveState");
                            SubscribedToServiceEvents["CurrentDriveState"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "Shutdown", unboxed as bool. There is no property for it, so the replayed cached
        /// value is the only way for a late subscriber to see the current state.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceShutdown ShutdownValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceShutdown) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["Shutdown"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "Shutdown");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("Shutdown"))
                                {
                                    value((bool)MyVariableValues["Shutdown"]);
                                }
                            }
                            SubscribedToServiceEvents["Shutdown"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceShutdown += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceShutdown) {
                EventStorageMCU6coscomV4ParaControlServiceShutdown -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["Shutdown"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceShutdown == null || EventStorageMCU6coscomV4ParaControlServiceShutdown.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "Shutdown");
                            SubscribedToServiceEvents["Shutdown"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "UKKResult", a string. The read-only UKKResult property queries the same variable
        /// on demand.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceUKKResult UKKResultChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceUKKResult) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["UKKResult"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "UKKResult");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("UKKResult"))
                                {
                                    value((string)MyVariableValues["UKKResult"]);
                                }
                            }
                            SubscribedToServiceEvents["UKKResult"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceUKKResult += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceUKKResult) {
                EventStorageMCU6coscomV4ParaControlServiceUKKResult -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["UKKResult"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceUKKResult == null || EventStorageMCU6coscomV4ParaControlServiceUKKResult.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "UKKResult");
                            SubscribedToServiceEvents["UKKResult"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "DeviceLocked", a bool. The settable DeviceLocked property writes through
        /// UpdateVariable and leaves this cache unchanged.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceDeviceLocked DeviceLockedValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceDeviceLocked) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["DeviceLocked"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "DeviceLocked");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("DeviceLocked"))
                                {
                                    value((bool)MyVariableValues["DeviceLocked"]);
                                }
                            }
                            SubscribedToServiceEvents["DeviceLocked"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceDeviceLocked += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceDeviceLocked) {
                EventStorageMCU6coscomV4ParaControlServiceDeviceLocked -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["DeviceLocked"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceDeviceLocked == null || EventStorageMCU6coscomV4ParaControlServiceDeviceLocked.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "DeviceLocked");
                            SubscribedToServiceEvents["DeviceLocked"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "NewHeartRateValue" and delivered as a string, as the read-only NewHeartRateValue
        /// property also returns it.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord NewHeartRateValueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceNewHeartRateValue) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["NewHeartRateValue"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "NewHeartRateValue");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("NewHeartRateValue"))
                                {
                                    value((string)MyVariableValues["NewHeartRateValue"]);
                                }
                            }
                            SubscribedToServiceEvents["NewHeartRateValue"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceNewHeartRateValue += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceNewHeartRateValue) {
                EventStorageMCU6coscomV4ParaControlServiceNewHeartRateValue -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["NewHeartRateValue"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceNewHeartRateValue == null || EventStorageMCU6coscomV4ParaControlServiceNewHeartRateValue.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "NewHeartRateValue");
                            SubscribedToServiceEvents["NewHeartRateValue"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "HeartRateSenders", a string. HeartRateSendersChanged and the read-only property
        /// are the two ways to see it.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord HeartRateSendersChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceHeartRateSenders) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HeartRateSenders"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HeartRateSenders");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HeartRateSenders"))
                                {
                                    value((string)MyVariableValues["HeartRateSenders"]);
                                }
                            }
                            SubscribedToServiceEvents["HeartRateSenders"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHeartRateSenders += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceHeartRateSenders) {
                EventStorageMCU6coscomV4ParaControlServiceHeartRateSenders -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HeartRateSenders"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHeartRateSenders == null || EventStorageMCU6coscomV4ParaControlServiceHeartRateSenders.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HeartRateSenders");
                            SubscribedToServiceEvents["HeartRateSenders"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        public string WorkoutInfo { get { return (string)MyService.QueryVariable("WorkoutInfo"); } }
        /// <summary>
        /// The storage field and lock are named WorkRecord while the key is "WorkoutRecord"; these
        /// names all belong to this one event.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord WorkoutRecordChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockEventStorageMCU6coscomV4ParaControlServiceWorkRecord) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["WorkoutRecord"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "WorkoutRecord");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("WorkoutRecord"))
                                {
                                    value((string)MyVariableValues["WorkoutRecord"]);
                                }
                            }
                            SubscribedToServiceEvents["WorkoutRecord"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceWorkRecord += value;
                    }
                }
            #endregion
            remove { lock (lockEventStorageMCU6coscomV4ParaControlServiceWorkRecord) {
                EventStorageMCU6coscomV4ParaControlServiceWorkRecord -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["WorkoutRecord"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceWorkRecord == null || EventStorageMCU6coscomV4ParaControlServiceWorkRecord.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "WorkoutRecord");
                            SubscribedToServiceEvents["WorkoutRecord"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "WorkoutInfo", a string. Its locks are
        /// lockMCU6coscomV4ParaControlServiceWorkoutInfo and the shared lock, in that order.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutInfo WorkoutInfoChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceWorkoutInfo) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["WorkoutInfo"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "WorkoutInfo");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("WorkoutInfo"))
                                {
                                    value((string)MyVariableValues["WorkoutInfo"]);
                                }
                            }
                            SubscribedToServiceEvents["WorkoutInfo"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceWorkoutInfo += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceWorkoutInfo) {
                EventStorageMCU6coscomV4ParaControlServiceWorkoutInfo -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["WorkoutInfo"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceWorkoutInfo == null || EventStorageMCU6coscomV4ParaControlServiceWorkoutInfo.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "WorkoutInfo");
                            SubscribedToServiceEvents["WorkoutInfo"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "CountdownInfo", a string. It shares the WorkoutInfo delegate type and has no
        /// property of its own.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceWorkoutInfo CountdownInfoChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceCountdownInfo) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["CountdownInfo"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "CountdownInfo");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("CountdownInfo"))
                                {
                                    value((string)MyVariableValues["CountdownInfo"]);
                                }
                            }
                            SubscribedToServiceEvents["CountdownInfo"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceCountdownInfo += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceCountdownInfo) {
                EventStorageMCU6coscomV4ParaControlServiceCountdownInfo -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["CountdownInfo"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceCountdownInfo == null || EventStorageMCU6coscomV4ParaControlServiceCountdownInfo.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "CountdownInfo");
                            SubscribedToServiceEvents["CountdownInfo"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Settable string under "QuickStops", a name distinct from the read-only EAndQuickStops.
        /// </summary>
        public string QuickStops { get { return (string)MyService.QueryVariable("QuickStops"); } set { MyService.UpdateVariable("QuickStops", (object)value); } }
        public string UKKResult { get { return (string)MyService.QueryVariable("UKKResult"); } }
        /// <summary>
        /// Writes box the bool under "DeviceLocked"; DeviceLockedValueChanged reports the service's
        /// changes to it.
        /// </summary>
        public bool DeviceLocked { get { return (bool)MyService.QueryVariable("DeviceLocked"); } set { MyService.UpdateVariable("DeviceLocked", (object)value); } }
        public bool HBS_IncompatibleHBSVersion { get { return (bool)MyService.QueryVariable("HBS_IncompatibleHBSVersion"); } }
        public bool HRSearchActive { get { return (bool)MyService.QueryVariable("HRSearchActive"); } set { MyService.UpdateVariable("HRSearchActive", (object)value); } }
        /// <summary>
        /// Settable byte. HBS_GetCurrentHBSMode also returns a mode byte, but through an action
        /// reply instead of this variable.
        /// </summary>
        public byte HBS_CurrentControlMode { get { return (byte)MyService.QueryVariable("HBS_CurrentControlMode"); } set { MyService.UpdateVariable("HBS_CurrentControlMode", (object)value); } }
        public double HBS_ActualPower { get { return (double)MyService.QueryVariable("HBS_ActualPower"); } }
        /// <summary>
        /// Unboxed as UInt16; a boxed int from the service would throw InvalidCastException.
        /// </summary>
        public UInt16 HBS_ActualRPM { get { return (UInt16)MyService.QueryVariable("HBS_ActualRPM"); } }
        public double HBS_ActualTorque { get { return (double)MyService.QueryVariable("HBS_ActualTorque"); } }
        public double HBS_TargetPower { get { return (double)MyService.QueryVariable("HBS_TargetPower"); } }
        /// <summary>
        /// The setter boxes a ushort, while HBS_SetRev further down sends an Int16. The two paths
        /// carry different numeric types.
        /// </summary>
        public UInt16 HBS_TargetRPM { get { return (UInt16)MyService.QueryVariable("HBS_TargetRPM"); } set { MyService.UpdateVariable("HBS_TargetRPM", (object)value); } }
        /// <summary>
        /// Settable double. HBS_SetTorque sends a torque through an action instead of this
        /// variable.
        /// </summary>
        public double HBS_TargetTorque { get { return (double)MyService.QueryVariable("HBS_TargetTorque"); } set { MyService.UpdateVariable("HBS_TargetTorque", (object)value); } }
        /// <summary>
        /// Keyed "HRSearchActive", a bool. The HRSearchActive property can both read and write the
        /// same variable.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHRSearchActive HRSearchActiveChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceHRSearchActive) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HRSearchActive"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HRSearchActive");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HRSearchActive"))
                                {
                                    value((bool)MyVariableValues["HRSearchActive"]);
                                }
                            }
                            SubscribedToServiceEvents["HRSearchActive"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHRSearchActive += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceHRSearchActive) {
                EventStorageMCU6coscomV4ParaControlServiceHRSearchActive -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HRSearchActive"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHRSearchActive == null || EventStorageMCU6coscomV4ParaControlServiceHRSearchActive.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HRSearchActive");
                            SubscribedToServiceEvents["HRSearchActive"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "HBS_IncompatibleHBSVersion", a bool. The matching property is read-only.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion HBS_IncompatibleHBSVersionChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HBS_IncompatibleHBSVersion"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HBS_IncompatibleHBSVersion");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HBS_IncompatibleHBSVersion"))
                                {
                                    value((bool)MyVariableValues["HBS_IncompatibleHBSVersion"]);
                                }
                            }
                            SubscribedToServiceEvents["HBS_IncompatibleHBSVersion"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion) {
                EventStorageMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HBS_IncompatibleHBSVersion"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion == null || EventStorageMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HBS_IncompatibleHBSVersion");
                            SubscribedToServiceEvents["HBS_IncompatibleHBSVersion"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "HBS_CurrentControlMode", a byte. The property can also set it through
        /// UpdateVariable.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHBS_CurrentControlMode HBS_CurrentControlModeChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceHBS_CurrentControlMode) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HBS_CurrentControlMode"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HBS_CurrentControlMode");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HBS_CurrentControlMode"))
                                {
                                    value((byte)MyVariableValues["HBS_CurrentControlMode"]);
                                }
                            }
                            SubscribedToServiceEvents["HBS_CurrentControlMode"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHBS_CurrentControlMode += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceHBS_CurrentControlMode) {
                EventStorageMCU6coscomV4ParaControlServiceHBS_CurrentControlMode -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HBS_CurrentControlMode"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHBS_CurrentControlMode == null || EventStorageMCU6coscomV4ParaControlServiceHBS_CurrentControlMode.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HBS_CurrentControlMode");
                            SubscribedToServiceEvents["HBS_CurrentControlMode"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// The event name ends in Changed but the flag and cache key is "HBS_ActualPower", the same
        /// name the HBS_ActualPower property queries.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHBS_ActualPower HBS_ActualPowerChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceHBS_ActualPowerChanged) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HBS_ActualPower"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HBS_ActualPower");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HBS_ActualPower"))
                                {
                                    value((double)MyVariableValues["HBS_ActualPower"]);
                                }
                            }
                            SubscribedToServiceEvents["HBS_ActualPower"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHBS_ActualPowerChanged += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceHBS_ActualPowerChanged) {
                EventStorageMCU6coscomV4ParaControlServiceHBS_ActualPowerChanged -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HBS_ActualPower"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHBS_ActualPowerChanged == null || EventStorageMCU6coscomV4ParaControlServiceHBS_ActualPowerChanged.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HBS_ActualPower");
                            SubscribedToServiceEvents["HBS_ActualPower"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "HBS_ActualRPM" and unboxed as UInt16 both in the replay and in the callback.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHBS_ActualRPM HBS_ActualRPMChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceHBS_ActualRPMChanged) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HBS_ActualRPM"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HBS_ActualRPM");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HBS_ActualRPM"))
                                {
                                    value((UInt16)MyVariableValues["HBS_ActualRPM"]);
                                }
                            }
                            SubscribedToServiceEvents["HBS_ActualRPM"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHBS_ActualRPMChanged += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceHBS_ActualRPMChanged) {
                EventStorageMCU6coscomV4ParaControlServiceHBS_ActualRPMChanged -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HBS_ActualRPM"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHBS_ActualRPMChanged == null || EventStorageMCU6coscomV4ParaControlServiceHBS_ActualRPMChanged.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HBS_ActualRPM");
                            SubscribedToServiceEvents["HBS_ActualRPM"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "HBS_ActualTorque", a double. It is read-only as a property.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHBS_ActualTorque HBS_ActualTorqueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceHBS_ActualTorqueChanged) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HBS_ActualTorque"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HBS_ActualTorque");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HBS_ActualTorque"))
                                {
                                    value((double)MyVariableValues["HBS_ActualTorque"]);
                                }
                            }
                            SubscribedToServiceEvents["HBS_ActualTorque"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHBS_ActualTorqueChanged += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceHBS_ActualTorqueChanged) {
                EventStorageMCU6coscomV4ParaControlServiceHBS_ActualTorqueChanged -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HBS_ActualTorque"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHBS_ActualTorqueChanged == null || EventStorageMCU6coscomV4ParaControlServiceHBS_ActualTorqueChanged.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HBS_ActualTorque");
                            SubscribedToServiceEvents["HBS_ActualTorque"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "HBS_TargetPower", a double. HBS_SetPower, HBS_IncPower and HBS_DecPower are
        /// actions that leave this cache untouched.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHBS_TargetPower HBS_TargetPowerChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceHBS_TargetPowerChanged) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HBS_TargetPower"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HBS_TargetPower");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HBS_TargetPower"))
                                {
                                    value((double)MyVariableValues["HBS_TargetPower"]);
                                }
                            }
                            SubscribedToServiceEvents["HBS_TargetPower"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHBS_TargetPowerChanged += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceHBS_TargetPowerChanged) {
                EventStorageMCU6coscomV4ParaControlServiceHBS_TargetPowerChanged -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HBS_TargetPower"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHBS_TargetPowerChanged == null || EventStorageMCU6coscomV4ParaControlServiceHBS_TargetPowerChanged.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HBS_TargetPower");
                            SubscribedToServiceEvents["HBS_TargetPower"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "HBS_TargetRPM", unboxed as UInt16. The property setter writes the same variable
        /// with a ushort.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHBS_TargetRPM HBS_TargetRPMChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceHBS_TargetRPMChanged) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HBS_TargetRPM"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HBS_TargetRPM");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HBS_TargetRPM"))
                                {
                                    value((UInt16)MyVariableValues["HBS_TargetRPM"]);
                                }
                            }
                            SubscribedToServiceEvents["HBS_TargetRPM"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHBS_TargetRPMChanged += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceHBS_TargetRPMChanged) {
                EventStorageMCU6coscomV4ParaControlServiceHBS_TargetRPMChanged -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HBS_TargetRPM"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHBS_TargetRPMChanged == null || EventStorageMCU6coscomV4ParaControlServiceHBS_TargetRPMChanged.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HBS_TargetRPM");
                            SubscribedToServiceEvents["HBS_TargetRPM"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }
        /// <summary>
        /// Keyed "HBS_TargetTorque", a double, writable through the property and separately through
        /// HBS_SetTorque.
        /// </summary>
        public event OnChangeMCU6coscomV4ParaControlServiceHBS_TargetTorque HBS_TargetTorqueChanged
        {
            #region XDOP EventSubscriptionhandling
            add { lock (lockMCU6coscomV4ParaControlServiceHBS_TargetTorqueChanged) { lock (LockSubscribedToServiceEvents) {
                            if (!SubscribedToServiceEvents["HBS_TargetTorque"])
                            {
                                MyService.AddEventCallback(XDOPServiceCallback, "HBS_TargetTorque");
                            }
                            else
                            {
                                if (MyVariableValues.ContainsKey("HBS_TargetTorque"))
                                {
                                    value((double)MyVariableValues["HBS_TargetTorque"]);
                                }
                            }
                            SubscribedToServiceEvents["HBS_TargetTorque"]=true;
                        }
                        EventStorageMCU6coscomV4ParaControlServiceHBS_TargetTorqueChanged += value;
                    }
                }
            #endregion
            remove { lock (lockMCU6coscomV4ParaControlServiceHBS_TargetTorqueChanged) {
                EventStorageMCU6coscomV4ParaControlServiceHBS_TargetTorqueChanged -= value;
                #region XDOP EventSubscriptionhandling
                  lock (LockSubscribedToServiceEvents) {
                    if (SubscribedToServiceEvents["HBS_TargetTorque"])
                    {
                        if (EventStorageMCU6coscomV4ParaControlServiceHBS_TargetTorqueChanged == null || EventStorageMCU6coscomV4ParaControlServiceHBS_TargetTorqueChanged.GetInvocationList().Length == 0)
                        {
                            MyService.RemoveEventCallback(XDOPServiceCallback, "HBS_TargetTorque");
                            SubscribedToServiceEvents["HBS_TargetTorque"]=false;
                        }
                    }
                 }
                #endregion
            }
          }
        }

        
        /// <summary>
        /// Handed to MyService.AddEventCallback by each add accessor. It first records the value,
        /// then raises at most one event: the name tests are separate ifs, but each compares with a
        /// different literal, so only one can match. A name with no matching test is still cached.
        /// </summary>
        private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, object value)
        {
            // Uses Equals rather than a reference comparison, so the result depends on how the
            // service type defines equality. A report for another service changes neither the
            // cache nor any handler.
            if (!service.Equals(MyService))
            {
                return;
            }
            // The cache is updated under the shared lock, so it cannot interleave with an add
            // accessor's ContainsKey-then-read replay.
            lock (LockSubscribedToServiceEvents)
            {
                // Remove followed by Add overwrites any earlier value. Add alone would throw
                // ArgumentException on a second report for the same name.
                if (MyVariableValues.ContainsKey(varName))
                {
                    MyVariableValues.Remove(varName);
                }
                MyVariableValues.Add(varName, value);
            }
            // Events are raised after the lock is released, on whatever thread calls this method.
            if (varName == "HighAccelerationState")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHighAccelerationState != null)
                {
                    // The unboxing must match the reported type exactly. A mismatch throws
                    // InvalidCastException out of this callback after the value has already been
                    // cached, so a later subscriber's replay throws too.
                    EventStorageMCU6coscomV4ParaControlServiceHighAccelerationState((byte)value);
                }
            }
            if (varName == "ElevatorState")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceElevatorState != null)
                {
                    // Same byte rule as HighAccelerationState, but the handlers are of the
                    // ElevatorState delegate type.
                    EventStorageMCU6coscomV4ParaControlServiceElevatorState((byte)value);
                }
            }
            if (varName == "ProfileAdded")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceProfileAdded != null)
                {
                    // A string cast passes null through, so a null ProfileAdded report reaches
                    // handlers as null.
                    EventStorageMCU6coscomV4ParaControlServiceProfileAdded((string)value);
                }
            }
            if (varName == "HBS_IncompatibleHBSVersion")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion != null)
                {
                    // If one handler in a multicast list throws, the remaining handlers in that
                    // list are not called and the exception leaves this callback.
                    EventStorageMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion((bool)value);
                }
            }
            if (varName == "HRSearchActive")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHRSearchActive != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceHRSearchActive((bool)value);
                }
            }
            if (varName == "HBS_CurrentControlMode")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHBS_CurrentControlMode != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceHBS_CurrentControlMode((byte)value);
                }
            }
            if (varName == "HBS_ActualPower")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHBS_ActualPowerChanged != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceHBS_ActualPowerChanged((double)value);
                }
            }
            if (varName == "HBS_ActualRPM")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHBS_ActualRPMChanged != null)
                {
                    // (UInt16)value needs a boxed ushort. A report of (object)(ushort)1200 raises
                    // 1200, while (object)1200 as int throws.
                    EventStorageMCU6coscomV4ParaControlServiceHBS_ActualRPMChanged((UInt16)value);
                }
            }
            if (varName == "HBS_ActualTorque")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHBS_ActualTorqueChanged != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceHBS_ActualTorqueChanged((double)value);
                }
            }
            if (varName == "HBS_TargetPower")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHBS_TargetPowerChanged != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceHBS_TargetPowerChanged((double)value);
                }
            }
            if (varName == "HBS_TargetRPM")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHBS_TargetRPMChanged != null)
                {
                    // Same UInt16 rule as HBS_ActualRPM, applied to the target value.
                    EventStorageMCU6coscomV4ParaControlServiceHBS_TargetRPMChanged((UInt16)value);
                }
            }
            if (varName == "HBS_TargetTorque")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHBS_TargetTorqueChanged != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceHBS_TargetTorqueChanged((double)value);
                }
            }
            if (varName == "RatingScaleValue")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceRatingScaleValue != null)
                {
                    // String-valued, so this branch does not throw even when the report is null.
                    EventStorageMCU6coscomV4ParaControlServiceRatingScaleValue((string)value);
                }
            }
            if (varName == "PositionControlPosition")
            {
                if (EventStorageMCU6coscomV4ParaControlServicePositionControlPosition != null)
                {
                    // Double unboxing. A report of (object)12.5 raises 12.5, but a boxed float
                    // 12.5f would throw.
                    EventStorageMCU6coscomV4ParaControlServicePositionControlPosition((double)value);
                }
            }
            if (varName == "PositionControlSettings")
            {
                if (EventStorageMCU6coscomV4ParaControlServicePositionControlSettings != null)
                {
                    EventStorageMCU6coscomV4ParaControlServicePositionControlSettings((string)value);
                }
            }
            if (varName == "DisplayMeasuredSpeed")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed((double)value);
                }
            }
            if (varName == "MotorBrake")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceMotorBrake != null)
                {
                    // Unboxes as uint, matching the MotorBrake property and the MotorBrakeChanged
                    // replay.
                    EventStorageMCU6coscomV4ParaControlServiceMotorBrake((uint)value);
                }
            }
            if (varName == "MeasuredSpeed1")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceMeasuredSpeed1 != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceMeasuredSpeed1((double)value);
                }
            }
            if (varName == "NFCAvailable")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceNFCAvailable != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceNFCAvailable((bool)value);
                }
            }
            if (varName == "CurrentRFID")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceCurrentRFID != null)
                {
                    // String report passed straight to the handlers, as also cached for a later
                    // CurrentRFIDValueChanged subscriber.
                    EventStorageMCU6coscomV4ParaControlServiceCurrentRFID((string)value);
                }
            }
            if (varName == "PerturbationState")
            {
                if (EventStorageMCU6coscomV4ParaControlServicePerturbationState != null)
                {
                    // Byte report. It shares the delegate type with HighAccelerationState but is
                    // raised only from this branch.
                    EventStorageMCU6coscomV4ParaControlServicePerturbationState((byte)value);
                }
            }
            if (varName == "PDFCreated")
            {
                if (EventStorageMCU6coscomV4ParaControlServicePDFCreated != null)
                {
                    EventStorageMCU6coscomV4ParaControlServicePDFCreated((string)value);
                }
            }
            if (varName == "Beep")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceBeep != null)
                {
                    // The cached value is unboxed as uint here. The add accessor of
                    // BeepValueChanged unboxes the same cache entry as uint.
                    EventStorageMCU6coscomV4ParaControlServiceBeep((uint)value);
                }
            }
            if (varName == "FiState")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceFiState != null)
                {
                    // Byte report for FiState, raised through the shared ElevationSystemState
                    // delegate type.
                    EventStorageMCU6coscomV4ParaControlServiceFiState((byte)value);
                }
            }
            if (varName == "UKKResult")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceUKKResult != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceUKKResult((string)value);
                }
            }
            if (varName == "DeviceLocked")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceDeviceLocked != null)
                {
                    // Bool report. A null here throws NullReferenceException during unboxing,
                    // after the null has been cached.
                    EventStorageMCU6coscomV4ParaControlServiceDeviceLocked((bool)value);
                }
            }
            if (varName == "WorkoutInfo")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceWorkoutInfo != null)
                {
                    // The WorkoutInfo field is locked by
                    // lockMCU6coscomV4ParaControlServiceWorkoutInfo in the accessors, but read
                    // here without it.
                    EventStorageMCU6coscomV4ParaControlServiceWorkoutInfo((string)value);
                }
            }
            if (varName == "WorkoutRecord")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceWorkRecord != null)
                {
                    // The "WorkoutRecord" key maps to the field named WorkRecord.
                    EventStorageMCU6coscomV4ParaControlServiceWorkRecord((string)value);
                }
            }
            if (varName == "Options")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceOptions != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceOptions((string)value);
                }
            }
            if (varName == "FactoryOptions")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceFactoryOptions != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceFactoryOptions((string)value);
                }
            }
            if (varName == "CountdownInfo")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceCountdownInfo != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceCountdownInfo((string)value);
                }
            }
            if (varName == "Errors")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceErrors != null)
                {
                    // String report for Errors; both the replay and this branch deliver it
                    // unchanged.
                    EventStorageMCU6coscomV4ParaControlServiceErrors((string)value);
                }
            }
            if (varName == "UpdateProgress")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceUpdateProgress != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceUpdateProgress((string)value);
                }
            }
            if (varName == "EAndQuickStops")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceEAndQuickStops != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceEAndQuickStops((string)value);
                }
            }
            if (varName == "HeartRateAvailable")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHeartRateAvailable != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceHeartRateAvailable((bool)value);
                }
            }
            if (varName == "HeartRateSenders")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHeartRateSenders != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceHeartRateSenders((string)value);
                }
            }
            if (varName == "NewHeartRateValue")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceNewHeartRateValue != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceNewHeartRateValue((string)value);
                }
            }
            if (varName == "CurrentHRSenderAddress")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceCurrentHRSenderAddress != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceCurrentHRSenderAddress((string)value);
                }
            }
            if (varName == "CurrentDriveState")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceCurrentDriveState != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceCurrentDriveState((string)value);
                }
            }
            if (varName == "CurrentElevationState")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceCurrentElevationState != null)
                {
                    // Raised for "CurrentElevationState" as a string, unrelated to the byte-valued
                    // ElevationSystemState branch below.
                    EventStorageMCU6coscomV4ParaControlServiceCurrentElevationState((string)value);
                }
            }
            if (varName == "ElevationSystemState")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceElevationSystemState != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceElevationSystemState((byte)value);
                }
            }
            if (varName == "PowerState")
            {
                if (EventStorageMCU6coscomV4ParaControlServicePowerState != null)
                {
                    EventStorageMCU6coscomV4ParaControlServicePowerState((byte)value);
                }
            }
            if (varName == "HydraulicOptions")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceHydraulicOptions != null)
                {
                    // The same array object just cached is passed on, so the cache and the
                    // handlers hold one shared reference.
                    EventStorageMCU6coscomV4ParaControlServiceHydraulicOptions((byte[])value);
                }
            }
            if (varName == "ChangeableDisplay")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceChangeableDisplay != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceChangeableDisplay((string)value);
                }
            }
            if (varName == "Shutdown")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceShutdown != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceShutdown((bool)value);
                }
            }
            if (varName == "SummaryTimeoutRunning")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceSummaryTimeoutRunning != null)
                {
                    EventStorageMCU6coscomV4ParaControlServiceSummaryTimeoutRunning((bool)value);
                }
            }
            if (varName == "UserData")
            {
                if (EventStorageMCU6coscomV4ParaControlServiceUserData != null)
                {
                    // Last branch. A name that reaches this point without matching stays cached
                    // only, with no event raised.
                    EventStorageMCU6coscomV4ParaControlServiceUserData((string)value);
                }
            }
        }

        // \\ XDOP callbacks\\

        //constructor

        public MCU6coscomV4ParaControlService(XDOP.Level2.IService service)
        {
            // Seeds every flag to false before any accessor can run. The accessors index this
            // dictionary directly, so a name missing here throws KeyNotFoundException on the first
            // += or -=. Adding a new event therefore means adding its key here.
            SubscribedToServiceEvents.Add("HighAccelerationState",false);
            SubscribedToServiceEvents.Add("ElevatorState",false);
            SubscribedToServiceEvents.Add("ProfileAdded",false);
            SubscribedToServiceEvents.Add("HBS_IncompatibleHBSVersion",false);
            SubscribedToServiceEvents.Add("HRSearchActive",false);
            SubscribedToServiceEvents.Add("HBS_TargetTorque",false);
            SubscribedToServiceEvents.Add("HBS_TargetRPM",false);
            SubscribedToServiceEvents.Add("HBS_TargetPower",false);
            SubscribedToServiceEvents.Add("HBS_ActualTorque",false);
            SubscribedToServiceEvents.Add("HBS_ActualRPM",false);
            SubscribedToServiceEvents.Add("HBS_ActualPower",false);
            SubscribedToServiceEvents.Add("HBS_CurrentControlMode",false);
            SubscribedToServiceEvents.Add("PositionControlSettings",false);
            SubscribedToServiceEvents.Add("PositionControlPosition",false);
            SubscribedToServiceEvents.Add("RatingScaleValue",false);
            SubscribedToServiceEvents.Add("DisplayMeasuredSpeed",false);
            SubscribedToServiceEvents.Add("MotorBrake",false);
            SubscribedToServiceEvents.Add("MeasuredSpeed1",false);
            SubscribedToServiceEvents.Add("NFCAvailable",false);
            SubscribedToServiceEvents.Add("CurrentRFID",false);
            SubscribedToServiceEvents.Add("PerturbationState",false);
            SubscribedToServiceEvents.Add("PDFCreated",false);
            SubscribedToServiceEvents.Add("Beep",false);
            SubscribedToServiceEvents.Add("FiState",false);
            SubscribedToServiceEvents.Add("UKKResult",false);
            SubscribedToServiceEvents.Add("DeviceLocked",false);
            SubscribedToServiceEvents.Add("ProfileRunning",false);
            SubscribedToServiceEvents.Add("WorkoutInfo",false);
            SubscribedToServiceEvents.Add("WorkoutRecord",false);
            SubscribedToServiceEvents.Add("Options",false);
            SubscribedToServiceEvents.Add("CountdownInfo",false);
            SubscribedToServiceEvents.Add("Errors",false);
            SubscribedToServiceEvents.Add("UpdateProgress",false);
            SubscribedToServiceEvents.Add("EAndQuickStops",false);
            SubscribedToServiceEvents.Add("HeartRateAvailable",false);
            SubscribedToServiceEvents.Add("HeartRateSenders",false);
            SubscribedToServiceEvents.Add("NewHeartRateValue",false);
            SubscribedToServiceEvents.Add("CurrentHRSenderAddress",false);
            SubscribedToServiceEvents.Add("CurrentDriveState",false);
            SubscribedToServiceEvents.Add("CurrentElevationState",false);
            SubscribedToServiceEvents.Add("ElevationSystemState",false);
            SubscribedToServiceEvents.Add("PowerState",false);
            SubscribedToServiceEvents.Add("HydraulicOptions",false);
            SubscribedToServiceEvents.Add("ChangeableDisplay",false);
            SubscribedToServiceEvents.Add("Shutdown",false);
            SubscribedToServiceEvents.Add("SummaryTimeoutRunning",false);
            SubscribedToServiceEvents.Add("UserData",false);
            SubscribedToServiceEvents.Add("FactoryOptions",false);
            // The Code Generator will check if the ServiceDescription Identifier corresponds to the Identifier in the class
            // if this fails, a exception will be raised. 
            int myMajorVersion = 1;
            // The identifier is split at its last colon. For
            // "urn:schemas-galdevia-org:service:ParaControlService:1" the part before it must
            // equal the service URN exactly. An identifier with no colon makes LastIndexOf return
            // -1, and Substring then throws ArgumentOutOfRangeException instead of XDOPException.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:ParaControlService"))
            {
                // The same XDOPException code is used for all three failures: wrong URN,
                // unparsable version and too low a version. The code alone does not tell them
                // apart.
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            int version;
            // The text after the last colon has to parse as an int. ":1" and ":12" pass, while
            // ":1.0" and ":v1" fail and throw.
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out version))
            {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            // Accepts any version at or above myMajorVersion. ":1" and ":2" pass, and ":0" or
            // ":-1" (which int.TryParse accepts) throw.
            if (myMajorVersion > version)
            {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            // Stored only after all three checks pass; until then no member of this instance can
            // reach the service.
            MyService = service;
            
        }

        //function declaration

        public void ParaControlReady(bool ready)
        {
            // Every action method below has this shape. Values holds input arguments under the
            // names the service expects, Args is passed by ref for outputs, and InvokeAction runs
            // the named action. Both dictionaries are new on each call, so concurrent calls on one
            // instance share no argument state.
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("ready", ready);
            // No result is read back. If InvokeAction throws, the exception reaches the caller,
            // since this method catches nothing.
            MyService.InvokeAction("ParaControlReady", Values, ref Args);

        }

        /// <summary>
        /// Output-only action. Values is sent empty, and the single result is looked up under
        /// "Records", capitalised, though the C# parameter is lower-case.
        /// </summary>
        public void GetAllRecords(out string records)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("GetAllRecords", Values, ref Args);
            // The key has to be present or a plain Exception is thrown. A present key holding null
            // passes this check and yields records as null.
            if (!Args.ContainsKey("Records"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetAllRecords, Argument: Records");
            }
            records = (string)Args["Records"];
        }

        /// <summary>
        /// Sends "profileIsRunning" and reads the reply key "ok" into the out bool.
        /// </summary>
        public void SetPerturbationRunState(bool profileIsRunning, out bool ok)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("profileIsRunning", profileIsRunning);
            MyService.InvokeAction("SetPerturbationRunState", Values, ref Args);
            if (!Args.ContainsKey("ok"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: SetPerturbationRunState, Argument: ok");
            }
            // Unboxing to bool throws NullReferenceException if the service stores null under
            // "ok", and InvalidCastException if it stores another type.
            ok = (bool)Args["ok"];
        }

        /// <summary>
        /// Input key "FileEnum". Both outputs, "Data" and "State", are checked before either is
        /// assigned, so a missing key throws before any out value is set.
        /// </summary>
        public void GetFile(byte fileEnum, out byte[] data, out byte state)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("FileEnum", fileEnum);
            MyService.InvokeAction("GetFile", Values, ref Args);
            if (!Args.ContainsKey("Data"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetFile, Argument: Data");
            }
            if (!Args.ContainsKey("State"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetFile, Argument: State");
            }
            // data receives whatever array reference the service put in Args, with no copy made
            // here.
            data = (byte[])Args["Data"];
            state = (byte)Args["State"];
        }

        /// <summary>
        /// Sends the data, a state byte and a file selector under "Data", "State" and "FileEnum",
        /// the same three names GetFile reads in the other direction.
        /// </summary>
        public void Update_TransferUpdateFile(byte[] data, byte state, byte fileEnum)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("Data", data);
            Values.Add("State", state);
            Values.Add("FileEnum", fileEnum);
            MyService.InvokeAction("Update_TransferUpdateFile", Values, ref Args);

        }

        /// <summary>
        /// No arguments either way. This class enforces no order among Update_TransferUpdateFile,
        /// Update_Start and Update_Abort; each simply invokes its action.
        /// </summary>
        public void Update_Start()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("Update_Start", Values, ref Args);

        }

        /// <summary>
        /// Argument-free. Progress is not returned here; UpdateProgressChanged is the member that
        /// carries UpdateProgress values.
        /// </summary>
        public void Update_Abort()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("Update_Abort", Values, ref Args);

        }

        /// <summary>
        /// Reads two outputs, "SWversion" and "FWversion". Both are checked before either out
        /// parameter is assigned.
        /// </summary>
        public void GetSWFWVersion(out string SWversion, out string FWversion)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("GetSWFWVersion", Values, ref Args);
            if (!Args.ContainsKey("SWversion"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetSWFWVersion, Argument: SWversion");
            }
            if (!Args.ContainsKey("FWversion"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetSWFWVersion, Argument: FWversion");
            }
            SWversion = (string)Args["SWversion"];
            FWversion = (string)Args["FWversion"];
        }

        /// <summary>
        /// Sends ProfileIndex as a byte and Profile as a string, under keys spelled exactly like
        /// the parameters.
        /// </summary>
        public void SetProfile(byte ProfileIndex, string Profile)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("ProfileIndex", ProfileIndex);
            Values.Add("Profile", Profile);
            MyService.InvokeAction("SetProfile", Values, ref Args);

        }

        /// <summary>
        /// Sends time as UInt32 and scale and value as bytes, under lower-case keys "time", "scale"
        /// and "value".
        /// </summary>
        public void AddRatingScaleValue(UInt32 time, byte scale, byte value)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("time", time);
            Values.Add("scale", scale);
            Values.Add("value", value);
            MyService.InvokeAction("AddRatingScaleValue", Values, ref Args);

        }

        /// <summary>
        /// The parameter doAutomaticPositionControl is sent under "AutomaticPositionControl", and
        /// the other three keep their parameter names. Renaming a C# parameter here changes nothing
        /// on the wire, but changing a key string does.
        /// </summary>
        public void StartProfile(byte ProfileIndex, byte CountdownSecs, string Mode, bool doAutomaticPositionControl)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("ProfileIndex", ProfileIndex);
            Values.Add("CountdownSecs", CountdownSecs);
            Values.Add("Mode", Mode);
            Values.Add("AutomaticPositionControl", doAutomaticPositionControl);
            MyService.InvokeAction("StartProfile", Values, ref Args);

        }

        /// <summary>
        /// Argument-free step command. MoveToPreviousStep below is its counterpart and likewise
        /// sends nothing.
        /// </summary>
        public void MoveToNextStep()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("MoveToNextStep", Values, ref Args);

        }

        public void MoveToPreviousStep()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("MoveToPreviousStep", Values, ref Args);

        }

        /// <summary>
        /// Argument-free. AbortElevationReference below is a separate action that also sends
        /// nothing.
        /// </summary>
        public void StartElevationReference()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("StartElevationReference", Values, ref Args);

        }

        public void AbortElevationReference()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("AbortElevationReference", Values, ref Args);

        }

        /// <summary>
        /// Argument-free; nothing is read back.
        /// </summary>
        public void WakeUp()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("WakeUp", Values, ref Args);

        }

        /// <summary>
        /// Sends the byte under "ValueToReset", capitalised differently from the parameter.
        /// </summary>
        public void ResetValue(byte valueToReset)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("ValueToReset", valueToReset);
            MyService.InvokeAction("ResetValue", Values, ref Args);

        }

        /// <summary>
        /// Sends two bools under "oil" and "time"; either, both or neither may be true.
        /// </summary>
        public void ResetServiceIntervalls(bool oil, bool time)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("oil", oil);
            Values.Add("time", time);
            MyService.InvokeAction("ResetServiceIntervalls", Values, ref Args);

        }

        /// <summary>
        /// Argument-free; nothing is read back.
        /// </summary>
        public void StartCooldown()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("StartCooldown", Values, ref Args);

        }

        /// <summary>
        /// The four results are ref rather than out, but their incoming values are not sent, since
        /// Values stays empty. All four keys are checked before the first assignment, so if any key
        /// is missing the caller's variables stay exactly as passed in.
        /// </summary>
        public void GetTotalTimes(ref UInt32 distance, ref UInt32 elevationTime, ref UInt32 runTime, ref UInt32 upTime)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("GetTotalTimes", Values, ref Args);
            if (!Args.ContainsKey("distance"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetTotalTimes, Argument: distance");
            }
            if (!Args.ContainsKey("elevationTime"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetTotalTimes, Argument: elevationTime");
            }
            if (!Args.ContainsKey("runTime"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetTotalTimes, Argument: runTime");
            }
            if (!Args.ContainsKey("upTime"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetTotalTimes, Argument: upTime");
            }
            // (UInt32) needs a boxed uint. If runTime came back as a boxed int, the cast would
            // throw after distance and elevationTime had already been written to the caller's
            // variables.
            distance = (UInt32)Args["distance"];
            elevationTime = (UInt32)Args["elevationTime"];
            runTime = (UInt32)Args["runTime"];
            upTime = (UInt32)Args["upTime"];
        }

        /// <summary>
        /// Values is filled before Args is created here, the reverse of most methods. Args starts
        /// empty either way, so the order has no effect.
        /// </summary>
        public void SetTotalUpTime(UInt32 totalUpTime)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Values.Add("totalUpTime", totalUpTime);
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("SetTotalUpTime", Values, ref Args);

        }

        /// <summary>
        /// Sends a UInt16 under "no" and an int under "value". The full option set comes back as a
        /// byte[] through HydraulicOptionsValueChanged.
        /// </summary>
        public void SetHydraulicOption(UInt16 no, int value)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Values.Add("no", no);
            Values.Add("value", value);
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("SetHydraulicOption", Values, ref Args);

        }

        /// <summary>
        /// Only mode is sent. profile's incoming value is not put in Values, and on return it is
        /// replaced by the service's "profile" result.
        /// </summary>
        public void ConvertProfile(string mode, ref string profile)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Values.Add("mode", mode);
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("ConvertProfile", Values, ref Args);
            if (!Args.ContainsKey("profile"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: ConvertProfile, Argument: profile");
            }
            profile = (string)Args["profile"];
        }

        /// <summary>
        /// Sends one string under "goalSetting"; nothing is read back.
        /// </summary>
        public void SetRMGoal(string goalSetting)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Values.Add("goalSetting", goalSetting);
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("SetRMGoal", Values, ref Args);

        }

        /// <summary>
        /// Sends "totalRunTime", a different key from the "runTime" that GetTotalTimes reads.
        /// </summary>
        public void SetTotalRunTime(UInt32 totalRunTime)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Values.Add("totalRunTime", totalRunTime);
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("SetTotalRunTime", Values, ref Args);

        }

        /// <summary>
        /// Sends "totalDistance"; GetTotalTimes reads the matching value under "distance".
        /// </summary>
        public void SetTotalDistance(UInt32 totalDistance)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Values.Add("totalDistance", totalDistance);
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("SetTotalDistance", Values, ref Args);

        }

        /// <summary>
        /// The parameter and key are both spelled totalElevatorTime, while the action is
        /// SetTotalElevationTime and GetTotalTimes reads "elevationTime".
        /// </summary>
        public void SetTotalElevationTime(UInt32 totalElevatorTime)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Values.Add("totalElevatorTime", totalElevatorTime);
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("SetTotalElevationTime", Values, ref Args);

        }

        /// <summary>
        /// One action name covers both connect and disconnect. Only the address string is sent,
        /// under "address".
        /// </summary>
        public void ConnectDisconnectToBLESender(string address)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Values.Add("address", address);
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("ConnectDisconnectToBLESender", Values, ref Args);

        }

        /// <summary>
        /// Argument-free; nothing is read back.
        /// </summary>
        public void QuickStop()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("QuickStop", Values, ref Args);

        }

        /// <summary>
        /// Sends a single bool under "stopBelt". UnFreezeProfile below sends its own bool,
        /// "continueWithLastSpeed".
        /// </summary>
        public void FreezeProfile(bool stopBelt)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("stopBelt", stopBelt);
            MyService.InvokeAction("FreezeProfile", Values, ref Args);

        }

        public void UnFreezeProfile(bool continueWithLastSpeed)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("continueWithLastSpeed", continueWithLastSpeed);
            MyService.InvokeAction("UnFreezeProfile", Values, ref Args);

        }

        /// <summary>
        /// Argument-free and separate from UnFreezeProfile and PauseProfile, which invoke actions
        /// of their own names.
        /// </summary>
        public void ResumeProfile()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("ResumeProfile", Values, ref Args);

        }

        /// <summary>
        /// Argument-free; nothing is read back.
        /// </summary>
        public void StopProfile()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("StopProfile", Values, ref Args);

        }

        /// <summary>
        /// Argument-free. ResetManufacturer further down is its own action, also without arguments.
        /// </summary>
        public void SetManufacturer()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("SetManufacturer", Values, ref Args);

        }

        /// <summary>
        /// Argument-free. ElevationDown below is the separate downward action.
        /// </summary>
        public void ElevationUp()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("ElevationUp", Values, ref Args);

        }

        /// <summary>
        /// Argument-free. InitBleDisconnect further down invokes a different action.
        /// </summary>
        public void ReadyToDisconnect()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("ReadyToDisconnect", Values, ref Args);

        }

        public void ElevationDown()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("ElevationDown", Values, ref Args);

        }

        public void ResetManufacturer()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("ResetManufacturer", Values, ref Args);

        }

        /// <summary>
        /// Argument-free. HighAccelerationState is a separate variable with its own property and
        /// event.
        /// </summary>
        public void IncreaseAcceleration()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("IncreaseAcceleration", Values, ref Args);

        }

        /// <summary>
        /// Sends id as UInt32 under "ID" and button as a byte under "Button", both capitalised
        /// differently from the parameters.
        /// </summary>
        public void CountDownButtonPressed(UInt32 id, byte button)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("ID", id);
            Values.Add("Button", button);
            MyService.InvokeAction("CountDownButtonPressed", Values, ref Args);

        }

        /// <summary>
        /// Argument-free; nothing is read back.
        /// </summary>
        public void PauseProfile()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("PauseProfile", Values, ref Args);

        }

        /// <summary>
        /// Type and Value both go as strings under "Type" and "Value", so any number is sent as
        /// text. CountdownSeconds is a byte.
        /// </summary>
        public void SetNewTarget(string type, string value, byte countdownSeconds)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("Type", type);
            Values.Add("Value", value);
            Values.Add("CountdownSeconds", countdownSeconds);
            MyService.InvokeAction("SetNewTarget", Values, ref Args);

        }

        /// <summary>
        /// Argument-free; nothing is read back.
        /// </summary>
        public void EndLegalization()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("EndLegalization", Values, ref Args);

        }

        /// <summary>
        /// Argument-free; nothing is read back.
        /// </summary>
        public void InitBleDisconnect()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("InitBleDisconnect", Values, ref Args);

        }

        /// <summary>
        /// Sends one int under "key1"; nothing is read back.
        /// </summary>
        public void LegalizeParaControl(int key1)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("key1", key1);
            MyService.InvokeAction("LegalizeParaControl", Values, ref Args);

        }

        /// <summary>
        /// logs is ref, but its incoming value is not sent. It is replaced by the "logs" result
        /// once that key is confirmed present.
        /// </summary>
        public void GetErrorLogs(ref string logs)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("GetErrorLogs", Values, ref Args);
            if (!Args.ContainsKey("logs"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetErrorLogs, Argument: logs");
            }
            logs = (string)Args["logs"];
        }

        /// <summary>
        /// Sends the string under "newRFID". It does not update MyVariableValues or raise
        /// CurrentRFIDValueChanged itself.
        /// </summary>
        public void RFIDChanged(string newRFID)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("newRFID", newRFID);
            MyService.InvokeAction("RFIDChanged", Values, ref Args);

        }

        /// <summary>
        /// Sends a single bool under "activatePassThrough".
        /// </summary>
        public void SetFiPassThrough(bool activatePassThrough)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("activatePassThrough", activatePassThrough);
            MyService.InvokeAction("SetFiPassThrough", Values, ref Args);

        }

        /// <summary>
        /// Sends the direction bool under "increase" and a double under "acceleration".
        /// </summary>
        public void ChangeSpeed(bool increase, double acceleration)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("increase", increase);
            Values.Add("acceleration", acceleration);
            MyService.InvokeAction("ChangeSpeed", Values, ref Args);

        }

        /// <summary>
        /// FiDataIn is sent as an array reference under "FiDataIn". FiDataOut's incoming value is
        /// not sent and is replaced by the reply array.
        /// </summary>
        public void SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("FiDataIn", FiDataIn);
            MyService.InvokeAction("SendAndReceiveFiData", Values, ref Args);
            if (!Args.ContainsKey("FiDataOut"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: SendAndReceiveFiData, Argument: FiDataOut");
            }
            FiDataOut = (byte[])Args["FiDataOut"];
        }

        /// <summary>
        /// Sends "IsParaControl" and reads the reply "challenge" as a boxed int.
        /// </summary>
        public void GetChallenge(bool isParaControl, out int challenge)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("IsParaControl", isParaControl);
            MyService.InvokeAction("GetChallenge", Values, ref Args);
            if (!Args.ContainsKey("challenge"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: TryResetSystemErrors, Argument: challenge");
            }
            challenge = (int)Args["challenge"];
        }

        /// <summary>
        /// Sends a uint under "ErrorFlags" and a bool under "IsError", and reads "Success" into the
        /// out bool.
        /// </summary>
        public void TryResetSystemErrors(uint errorFlags, bool isError, out bool success)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("ErrorFlags", errorFlags);
            Values.Add("IsError", isError);
            MyService.InvokeAction("TryResetSystemErrors", Values, ref Args);
            if (!Args.ContainsKey("Success"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: TryResetSystemErrors, Argument: Success");
            }
            success = (bool)Args["Success"];
        }

        /// <summary>
        /// The action invoked is "FilePrepare", not the method's name, and the byte goes under
        /// "FileType".
        /// </summary>
        public void File_PrepareFile(byte fileType)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("FileType", fileType);
            MyService.InvokeAction("FilePrepare", Values, ref Args);

        }

        /// <summary>
        /// Sends one string under "updateData"; nothing is read back.
        /// </summary>
        public void StartUpdateFI(string updateData)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("updateData", updateData);
            MyService.InvokeAction("StartUpdateFI", Values, ref Args);

        }

        /// <summary>
        /// Sends one bool under "restart"; nothing is read back.
        /// </summary>
        public void Restart(bool restart)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("restart", restart);
            MyService.InvokeAction("Restart", Values, ref Args);

        }

        /// <summary>
        /// Invokes the action "FileGet" with Len. It reads Data, Status and RemainingLen, all
        /// checked before any assignment. The three results are ref parameters whose incoming
        /// values are not sent.
        /// </summary>
        public void File_Get(uint len, ref byte status, ref byte[] data, ref uint remainingLen)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("Len", len);
            MyService.InvokeAction("FileGet", Values, ref Args);
            if (!Args.ContainsKey("Data"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: FileGet, Argument: Data");
            }
            if (!Args.ContainsKey("Status"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: FileGet, Argument: Status");
            }
            if (!Args.ContainsKey("RemainingLen"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: FileGet, Argument: RemainingLen");
            }
            data = (byte[])Args["Data"];
            status = (byte)Args["Status"];
            // Unboxed as uint; the Status and Data casts before it have already assigned the
            // caller's variables if this cast throws.
            remainingLen = (uint)Args["RemainingLen"];
        }

        /// <summary>
        /// Returns the "version" result directly instead of through an out parameter; a missing key
        /// throws.
        /// </summary>
        public string HBS_GetFirmwareVersion()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("HBS_GetFirmwareVersion", Values, ref Args);
            if (!Args.ContainsKey("version"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: HBS_GetFirmwareVersion, Argument: version");
            }
            return (string)Args["version"];
        }

        public void HBS_GetCurrentHBSMode(out byte currentMode, out ushort param)
        {
            // Both out parameters get defaults first. They are overwritten only after both keys
            // are confirmed present.
            param = default(ushort);
            currentMode = default(byte);
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("HBS_GetCurrentHBSMode", Values, ref Args);
            if (!Args.ContainsKey("currentMode"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: HBS_GetCurrentHBSMode, Argument: currentMode");
            }
            if (!Args.ContainsKey("param"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: HBS_GetCurrentHBSMode, Argument: param");
            }
            currentMode = (byte)Args["currentMode"];
            // Unboxed as ushort, so a boxed int under "param" throws after currentMode has been
            // assigned.
            param = (ushort)Args["param"];
        }

        public void HBS_UpdateInit()
        {
        }

        public void HBS_UpdateData(byte[] update)
        {
        }

        public void HBS_Reset()
        {
        }

        public void HBS_UpdateEnd()
        {
        }

        /// <summary>
        /// Argument-free. HBS_IncPower and HBS_SetPower are separate actions.
        /// </summary>
        public void HBS_DecPower()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("HBS_DecPower", Values, ref Args);

        }

        public void HBS_DisposeDevice()
        {
        }

        /// <summary>
        /// Argument-free; nothing is read back.
        /// </summary>
        public void HBS_HoldLoad()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("HBS_HoldLoad", Values, ref Args);

        }

        /// <summary>
        /// Argument-free counterpart of HBS_DecPower.
        /// </summary>
        public void HBS_IncPower()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("HBS_IncPower", Values, ref Args);

        }

        /// <summary>
        /// Sends the double under "target", not under the method's "Power" wording.
        /// </summary>
        public void HBS_SetPower(double target)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("target", target);
            MyService.InvokeAction("HBS_SetPower", Values, ref Args);

        }

        /// <summary>
        /// Sends the double under "torque".
        /// </summary>
        public void HBS_SetTorque(double torque)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("torque", torque);
            MyService.InvokeAction("HBS_SetTorque", Values, ref Args);

        }

        /// <summary>
        /// Sends an Int16 under "rev", a signed type, while HBS_TargetRPM is read and written as
        /// UInt16.
        /// </summary>
        public void HBS_SetRev(Int16 rev)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("rev", rev);
            MyService.InvokeAction("HBS_SetRev", Values, ref Args);

        }

        /// <summary>
        /// Sends a byte under "gear".
        /// </summary>
        public void HBS_SetGear(byte gear)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("gear", gear);
            MyService.InvokeAction("HBS_SetGear", Values, ref Args);

        }

        /// <summary>
        /// Sends the profile string and reads "success" into the out bool. ProfileAdded is the
        /// event keyed on profile additions.
        /// </summary>
        public void AddUserProfile(string profile, out bool success)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("profile", profile);
            MyService.InvokeAction("AddUserProfile", Values, ref Args);
            if (!Args.ContainsKey("success"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: AddUserProfile, Argument: success");
            }
            success = (bool)Args["success"];
        }

        /// <summary>
        /// Sends a uint under "ID"; nothing is read back.
        /// </summary>
        public void DeleteUserProfile(uint ID)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("ID", ID);
            MyService.InvokeAction("DeleteUserProfile", Values, ref Args);

        }

        /// <summary>
        /// Sends two bytes under "Setting" and "ValueToSet". Setting the PositionControlSettings
        /// property is a separate path through UpdateVariable.
        /// </summary>
        public void SetPositionControl(byte Setting, byte ValueToSet)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("Setting", Setting);
            Values.Add("ValueToSet", ValueToSet);
            MyService.InvokeAction("SetPositionControl", Values, ref Args);

        }

        /// <summary>
        /// Output-only. "profile" is read back as a string after its presence is checked.
        /// </summary>
        public void GetUserProfile(out string profile)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("GetUserProfile", Values, ref Args);
            if (!Args.ContainsKey("profile"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetUserProfile, Argument: profile");
            }
            profile = (string)Args["profile"];
        }

        /// <summary>
        /// Sends a byte under "parameterToGet" and reads "parameterValue" as a boxed uint.
        /// GetTotalTimes returns all four totals at once.
        /// </summary>
        public void GetOneTotalTime(byte parameterToGet, out uint parameterValue)
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Values.Add("parameterToGet", parameterToGet);
            MyService.InvokeAction("GetOneTotalTime", Values, ref Args);
            if (!Args.ContainsKey("parameterValue"))
            {
                throw new Exception("An out argument couldn't be mapped, action was: GetOneTotalTime, Argument: parameterValue");
            }
            parameterValue = (uint)Args["parameterValue"];
        }

        /// <summary>
        /// Argument-free. HBS_DecTorque and HBS_SetTorque are separate actions.
        /// </summary>
        public void HBS_IncTorque()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("HBS_IncTorque", Values, ref Args);

        }

        /// <summary>
        /// Argument-free counterpart of HBS_IncTorque.
        /// </summary>
        public void HBS_DecTorque()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("HBS_DecTorque", Values, ref Args);

        }

        /// <summary>
        /// Argument-free. HBS_SetRev sends an explicit value instead.
        /// </summary>
        public void HBS_IncRPM()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("HBS_IncRPM", Values, ref Args);

        }

        /// <summary>
        /// Argument-free counterpart of HBS_IncRPM; nothing is read back.
        /// </summary>
        public void HBS_DecRPM()
        {
            Dictionary<string, object> Values = new Dictionary<string, object>();
            Dictionary<string, object> Args = new Dictionary<string, object>();
            MyService.InvokeAction("HBS_DecRPM", Values, ref Args);

        }
    }
}
