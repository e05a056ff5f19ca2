/*
 * Connects the application's treadmill-control interfaces to a remote unit over XDOP on TCP,
 * optionally with TLS, and mirrors that unit's state locally. Callers do not talk to the device
 * directly: most commands are added to the shared MyActions list under its lock and pulsed, and
 * one background loop, DoActionCommunication, takes them in order and runs the matching Do* method
 * against the remote services. TryConnect builds the session: it connects, checks the software
 * version, answers the challenge, waits for control to be granted, subscribes to the services'
 * change events and seeds each with its current value, then starts the worker loop and a thread
 * that resets the failsafe about every 500 ms. Incoming service events become local events or
 * calls into other singletons. Elevation targets close to the current one are held back and
 * debounced for 600 ms, and a failed remote call usually raises error E160.
 */
using CodeGenerator;
using MCU_VI.GUI;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication.Protocols.Remote;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Control.Treadmill.PositionControl;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
using MCU_VI.Logic.Service.Update;
using MCU_VI.Logic.Tests;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using XDOP;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.schemas_galdevia_org.device;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;
using static MCU_VI.Logic.Service.ErrorManagement;
using Rectangle = System.Drawing.Rectangle;

namespace MCU_VI.Logic.Control.MSR.Remote
{
    /// <summary>
    /// One lazily created instance implements both control interfaces. Many of the interface
    /// members are fixed values or empty bodies, because the remote unit does that work itself.
    /// </summary>
    public class MSRRemote : IMSRInterface, IMSRPerturbation
    {
        

        #region fields

        /// <summary>
        /// Returns the same MotorBrakeState object each time. MyParaControl_MotorBrakeChanged
        /// updates it in place with SetState, so a caller holding the reference sees later values
        /// without subscribing.
        /// </summary>
        public MotorBrakeState MotorBrake { get => MotorBrakeSeconds; }

        public event EventHandler<MotorBrakeEventArgs> MotorBrakeChanged;

        /// <summary>
        /// Starts at 0 and is never replaced, only updated through SetState. MotorBrakeChanged
        /// always carries this same instance.
        /// </summary>
        MotorBrakeState MotorBrakeSeconds = new MotorBrakeState(0);
        public event EventHandler<StepEventArgs> StepChanged;

        /// <summary>
        /// Holds the remote device for the current session, or null when there is none. TryConnect
        /// replaces it. DisposeDevice, the connection-status handler and the control-revoked
        /// handler null it, and IsOnline checks it.
        /// </summary>
        IDMCU6Treadmill_1 MyDevice;

        public event EventHandler TreadmillWillShutdown;

        /// <summary>
        /// Found by ServiceType while scanning MyDevice.Services in TryConnect.
        /// DoActionCommunication dispatches queued actions only while this is non-null; otherwise
        /// each dequeued action is dropped without running.
        /// </summary>
        ISBasicControlService MyBasicRemote;
        /// <summary>
        /// Holds the perturbation profile service. TryConnect fails unless this service is found.
        /// The connection-status handler does not clear it on connection loss, and DisposeDevice
        /// does not clear it either.
        /// </summary>
        ISPerturbationService MyPertubation;
        
        #endregion

        /// <summary>
        /// Most remote calls go through this service, and most members check it for null first so
        /// that they do nothing while disconnected. DisposeDevice, the connection-status handler
        /// and the setup in TryConnect clear or replace it.
        /// </summary>
        IMCU6coscomV4ParaControlService MyParaControl;

        /// <summary>
        /// Set back to true on every connect. SetNewHydraulicPC6Values then adopts the first target
        /// grade it receives unconditionally. After that first frame, it only takes a new target
        /// that differs by more than 1 grade.
        /// </summary>
        bool IsFirstTargetElevationSet = true;

        /// <summary>
        /// Counts the SETELEVATION entries that are still in MyActions. AddSetElevationToActions
        /// increments it, and the dequeue and the purge loop decrement it. Change it only while
        /// holding the MyActions lock, so that it stays equal to the real count.
        /// </summary>
        int CountSetElevationinActionsQueue = 0;

        #region singleton

        /// <summary>
        /// Created on first access of Instance. Creating it runs the private constructor, which
        /// hooks several global events, so event forwarding starts only once something reads
        /// Instance.
        /// </summary>
        static MSRRemote TheInstance = null;
        static object LockMe = new object();
        public static MSRRemote Instance
        {
            get
            {
                // Checking and creating inside the lock means two threads racing on first access
                // cannot build two instances. Two instances would subscribe every constructor
                // handler twice.
                lock (LockMe)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new MSRRemote();
                    }
                }
                return TheInstance;
            }
        }

        #endregion

        public void SetActive(bool active)
        {
        }

        /// <summary>
        /// Adds the state to the queue as a byte without pulsing, so the worker takes it when its
        /// 100 ms wait ends or when some other enqueue pulses it. The enqueue order is kept
        /// relative to other actions.
        /// </summary>
        public void SetPerturbationState(Perturbation.PerturbationStateEnum state)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETPERTURBATIONSTATE, new object[] { (byte)state }));
            }
        }

        /// <summary>
        /// Queued the same way as SetPerturbationState and also not pulsed, so the action can wait
        /// up to one 100 ms idle period before it is sent.
        /// </summary>
        public void SetHighAccelerationState(Perturbation.PerturbationStateEnum state)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETHIGHACCELERATIONSTATE, new object[] { (byte)state }));
            }
        }

        /// <summary>
        /// Takes a raw hydraulic frame and decodes it with HydraulicCommunication.GetData into
        /// elevator state, actual grade, target grade and two extra values, of which only the
        /// grades are used here. A frame that fails to decode raises E153 if it is not already
        /// active, plus E166, and changes nothing. A decoded frame marks the elevation system
        /// referenced and stores the actual grade without raising ActualElevationGradeChanged.
        /// </summary>
        public void SetNewHydraulicPC6Values(byte[] newValues)
        {
            try
            {
                double actualGrade, targetGrade, additionalValue;
                int additionalInt = 0;
                ElevatorStateEnum elevatorState;
                // GetData returning false counts as a connection fault, just like an exception.
                // Both paths add the same two errors.
                if (!HydraulicCommunication.Instance.GetData(out elevatorState, out actualGrade, out targetGrade, out additionalValue, out additionalInt, newValues))
                {
                    ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive(true);
                    ErrorManagement.GetInstance.AddError(RunningMachineError.E166_HydraulicConnection_Error, "", -1, true);
                    return;
                }
                // Assigning the property raises ElevationSystemStateChanged even when the value is
                // unchanged. The guard stops an event on every frame.
                if (CurrentElevationSystemState != ElevationSystemState.Referenced)
                {
                    CurrentElevationSystemState = ElevationSystemState.Referenced;
                }
                ActualElevation = new ElevationValue(actualGrade, ElevationValue.ElevationUnitEnum.grade);
                // Both grades are rounded to 3 decimals before they are compared. For example, a
                // stored target of 5.000 with an incoming 5.800 gives a difference of 0.8 and is
                // ignored, while an incoming 6.200 gives 1.2, replaces the target and raises
                // TargetElevationChanged through the property setter.
                if (IsFirstTargetElevationSet || Math.Abs(Math.Round(targetGrade, 3) - Math.Round(LastElevationValueSet.Elevation.GetValue(ElevationValue.ElevationUnitEnum.grade), 3)) > 1)
                {
                    IsFirstTargetElevationSet = false;
                    TargetElevation = new ElevationValue(targetGrade, ElevationValue.ElevationUnitEnum.grade);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure is logged with its stack trace and raises the same errors as a
                // bad frame. A ThreadAbortException is caught above it and dropped silently.
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic error 2" + ex.Message + ex.StackTrace);
                ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive(true);
                ErrorManagement.GetInstance.AddError(RunningMachineError.E166_HydraulicConnection_Error, "", -1, true);
            }
        }

        #region constructor

        /// <summary>
        /// resets counters and some inits
        /// </summary>
        private MSRRemote()
        {
            // All nine keys start as released. InjectKeys and the Simulate methods read
            // MyKeys[key] directly, so any key used there must be added here, or the lookup throws
            // KeyNotFoundException.
            MyKeys.Add(KeyboardKey.CoolDown, false);
            MyKeys.Add(KeyboardKey.ElevationDown, false);
            MyKeys.Add(KeyboardKey.ElevationUp, false);
            MyKeys.Add(KeyboardKey.Menu, false);
            MyKeys.Add(KeyboardKey.Pause, false);
            MyKeys.Add(KeyboardKey.SpeedMinus, false);
            MyKeys.Add(KeyboardKey.SpeedPlus, false);
            MyKeys.Add(KeyboardKey.Start, false);
            MyKeys.Add(KeyboardKey.Stop, false);

            // The singleton constructor runs only once, so each of these handlers is attached a
            // single time. They forward local changes such as saved options, GUI lock state, RFID,
            // stop switches and position-control warnings to the remote unit while a session
            // exists.
            OptionsManagement.GetInstance.OptionsSaved += GetInstance_OptionsSaved;
            GuiState.TheInstance.GuiStateChanged += TheInstance_GuiStateChanged;
            Communication.NFC.NFC.Instance.NewRFID += Instance_NewRFID;
            MSRMini.GetInstance.EmergencyStopChanged += GetInstance_EmergencyStopChanged;
            OptionsManagement.GetInstance.OptionsInitialized += GetInstance_OptionsInitialized;
            PositionControl.Instance.InitWarningDoneChanged+= Instance_InitWarningDoneChanged;
        }

        /// <summary>
        /// Forwards only when the event asks for it through PC6SendEvent. It sends setting 3 with
        /// value 1 when the init warning is done and 0 when it is not, through SetPostionControl,
        /// which swallows errors.
        /// </summary>
        private void Instance_InitWarningDoneChanged(object sender, PositionControl.EventArgsInitWarning e)
        {
            if (e.PC6SendEvent)
            {
                SetPostionControl(3, (byte)(PositionControl.Instance.InitWarningDone ? 1 : 0));
            }
        }
        /// <summary>
        /// The PositionControl events are hooked only after options are initialized. All four state
        /// events share one handler, which sends the full settings string.
        /// </summary>
        private void GetInstance_OptionsInitialized(object sender, EventArgs e)
        {
            PositionControl.Instance.SprintChanged += Instance_SprintChanged;
            PositionControl.Instance.ModeChanged += Instance_SprintChanged;
            PositionControl.Instance.StateChanged += Instance_SprintChanged;
            PositionControl.Instance.SprintAllowedChanged += Instance_SprintChanged;
            PositionControl.Instance.UpdateCoscom += Instance_UpdateCoscom;
        }

        /// <summary>
        /// Sends the settings as two lines: SettingsString, then the fixed-mode values from
        /// ToCoscom. MyParaControl_PositionControlSettingsChanged splits the reverse direction on
        /// the same newline, so changing the separator breaks both directions.
        /// </summary>
        private void Instance_UpdateCoscom(object sender, EventArgs e)
        {
            if (MyParaControl != null)
            {
                MyParaControl.PositionControlSettings = PositionControl.Instance.SettingsString + System.Environment.NewLine +
                    PositionControl.Instance.SettingsModeFixed.ToCoscom();
            }
        }

        /// <summary>
        /// Sends the same two-line payload as Instance_UpdateCoscom, but only when this side is the
        /// position-control master. Exceptions are swallowed, so a send that fails during a
        /// disconnect stays silent.
        /// </summary>
        private void Instance_SprintChanged(object sender, EventArgs e)
        {
            try
            {
                if (PositionControl.Instance.IsMaster)
                {
                    if (MyParaControl != null)
                    {
                        MyParaControl.PositionControlSettings = PositionControl.Instance.SettingsString + System.Environment.NewLine +
                            PositionControl.Instance.SettingsModeFixed.ToCoscom();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hooked on the first TryConnect only. When the local perturbation stops running, it tells
        /// the remote to stop its perturbation run. Starting a run is handled by
        /// PerturbationService_StartOwnProfile instead. A device exception raises E160 with the
        /// usual auto-reset time.
        /// </summary>
        private void Instance_IsRunningChanged(bool isRunning)
        {

            try
            {
                if (MyPertubation != null && MyParaControl != null)
                {
                    if (!isRunning)
                    {
                        bool res;
                        MyParaControl.SetPerturbationRunState(false, out res);
                    }
                }
            }
            catch (XDOPDeviceException)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Passes each new local RFID read to the remote. Errors are ignored, so a read during a
        /// disconnect is lost without raising an error.
        /// </summary>
        private void Instance_NewRFID(object sender, Communication.NFC.RFIDChangedEventArgs e)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.RFIDChanged(e.ID);
                }
            }
            catch (Exception)
            {
            }
        }

        public uint ActualElevationIncrements { get { return 0; } }

        /// <summary>
        /// Stop-switch changes from MSRMini go two ways: into the simulation when it is the active
        /// MSRInterface, and to the remote as the string from GetStateAsString. Any exception on
        /// either path raises E160.
        /// </summary>
        private void GetInstance_EmergencyStopChanged(object sender, QuickStopsEventArgs e)
        {
            try
            {
                if (MSRInterface.GetInstance is MSRSimulation)
                {
                    MSRSimulation s = (MSRSimulation)MSRInterface.GetInstance;
                    s.SetQuickStopActive(e.NewValue.QS1, e.NewValue.QS2, e.NewValue.QS3, e.NewValue.DIPSW1, e.NewValue.DIPSW2, e.NewValue.DIPSW3);
                    s.SetEmergencyStop(e.NewValue.EStop);
                }
                if (MyParaControl != null)
                {
                    MyParaControl.QuickStops = e.NewValue.GetStateAsString();
                }

            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// This needs an open session: MyParaControl is called without a null check and is null
        /// whenever no device is connected.
        /// </summary>
        public void ElevationUp()
        {
            MyParaControl.ElevationUp();
        }

        /// <summary>
        /// Has the same precondition as ElevationUp, because MyParaControl is called directly.
        /// </summary>
        public void ElevationDown()
        {
            MyParaControl.ElevationDown();
        }

        /// <summary>
        /// Only changes into or out of TreadmillLocked are forwarded. For example, Locked to Locked
        /// sends nothing, Idle to Locked sends true and Locked to Idle sends false, so the remote
        /// flag follows the GUI's lock state.
        /// </summary>
        private void TheInstance_GuiStateChanged(object sender, GuiStateChangedEventArgs e)
        {
            try
            {
                if (e.NewState == State.TreadmillLocked)
                {
                    if (e.OldState != State.TreadmillLocked)
                    {
                        if (MyParaControl != null)
                        {
                            MyParaControl.DeviceLocked = true;
                        }
                    }
                }
                if (e.NewState != State.TreadmillLocked)
                {
                    if (e.OldState == State.TreadmillLocked)
                    {
                        if (MyParaControl != null)
                        {
                            MyParaControl.DeviceLocked = false;
                        }
                    }
                }

            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// This needs an open session, because MyParaControl is called without a null check.
        /// </summary>
        internal void ResetServiceIntervalls(bool oil, bool time)
        {
            MyParaControl.ResetServiceIntervalls(oil, time);
        }

        /// <summary>
        /// Runs on the thread pool, so whoever saved the options is not blocked by the remote call.
        /// The export is sent only when this instance is configured as a para control
        /// (IsParaControl(false)), and a failure raises E160.
        /// </summary>
        private void GetInstance_OptionsSaved(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                if (OptionsManagement.GetInstance.IsParaControl(false))
                {
                    if (MyParaControl != null)
                    {
                        try
                        {
                            MyParaControl.Options = OptionsManagement.GetInstance.GetExportOptionsAsString(true);
                        }
                        catch (Exception ex)
                        {
                            ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                        }
                    }
                }
            });
        }


        #endregion





        public static string DeviceTypeV4 = "urn:schemas-galdevia-org:device:MCU6Treadmill:1";


        #region static constructors

        /// <summary>
        /// The runtime runs this once before the first instance is built, so Init always runs
        /// before the singleton constructor.
        /// </summary>
        static MSRRemote()
        {
            Init();
        }

        private static void Init()
        {
            DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }
        #endregion

        #region events

        
        /// <summary>
        /// The remote reports speed in m/s. TryConnect also calls this directly with the current
        /// value, so the local target speed and its event are seeded before any change arrives.
        /// </summary>
        private void MyBasicRemote_TargetSpeedChanged(double newValue)
        {
            MyTargetSpeed = new SpeedValue(newValue, SpeedValue.UnitType.ms);
            if (TargetSpeedChanged != null)
            {
                TargetSpeedChanged(this, new SpeedValueEventArgs(MyTargetSpeed));
            }
        }

        private void MyBasicRemote_ActualSpeedChanged(double newValue)
        {
            MyActualSpeed = new SpeedValue(newValue, SpeedValue.UnitType.ms);
            if (ActualSpeedChanged != null)
            {
                ActualSpeedChanged(this, new SpeedValueEventArgs(MyActualSpeed));
            }
        }

        /// <summary>
        /// Goes through the TargetElevation setter, which stores the value in
        /// LastElevationValueSet, logs it in percent and raises TargetElevationChanged. No extra
        /// event is needed here.
        /// </summary>
        private void MyBasicRemote_TargetElevationChanged(double newValue)
        {
            TargetElevation = new ElevationValue(newValue);
        }

        /// <summary>
        /// Stores the remote's actual elevation and raises ActualElevationGradeChanged. TryConnect
        /// calls this once with the current value to seed the display.
        /// </summary>
        private void MyBasicRemote_ActualElevationChanged(double newValue)
        {
            ActualElevation = new ElevationValue(newValue);
            if (ActualElevationGradeChanged != null)
            {
                ActualElevationGradeChanged(this, new ElevationValueEventArgs(ActualElevation));
            }
        }
        #endregion

        #region PROPERTIES & GETTER FUNCTIONS

        // /// <summary>
        // /// True if device is online
        // /// </summary>
        public bool IsOnline
        {
            // All three conditions must hold. An active E160, which most failing calls add,
            // reports offline even while the device and service objects still exist, until that
            // error is cleared or auto-resets.
            get
            {
                return MyDevice != null && MyParaControl != null && !MCU_VI.Logic.Service.ErrorManagement.GetInstance.CurrentErrors.Contains(RunningMachineError.E160_PC6_NoConnection_Error);
            }
        }

        // /// <summary>
        // /// True if elevation is referenced
        // /// </summary>

        public bool ElevationSystemIsReferenced { get => true; }

        /// <summary>
        /// Kept only as flags. Nothing in this class sets them apart from callers using the
        /// setters.
        /// </summary>
        public bool IncompatibelMSRVersion { get => MyIncompatibelMSRVersion; set => MyIncompatibelMSRVersion = value; }
        public bool IncompatibelFiVersion { get => MyIncompatibelFiVersion; set => MyIncompatibelFiVersion = value; }

        /// <summary>
        /// Firmware updates go through the Update_* members and MyParaControl, so no update service
        /// object is exposed.
        /// </summary>
        public ISFirmwareUpdate FirmwareUpdateService { get { return null; } }

        public SessionStateEnum CurrentSessionState
        {
            get
            {
                // Always reports InSession, so StartSession and StopSession have nothing to
                // change.
                return SessionStateEnum.InSession;
            }
        }

        /// <summary>
        /// Returns the live SystemState object. MyParaControl_CurrentDriveStateValueChanged and the
        /// increment and decrement speed handlers update it in place.
        /// </summary>
        public SystemState CurrentDriveState { get => SystemStateSpeed; }

        public SystemState CurrentElevationState { get => SystemStateElevation; }

        public ElevationValue ActualElevationGrade { get => ActualElevation; }

        public SpeedValue ActualSpeed { get => MyActualSpeed; }

        /// <summary>
        /// Backs TargetElevation and starts at 0. SetNewHydraulicPC6Values compares incoming target
        /// grades against it.
        /// </summary>
        MSRInterface.LastElevationStruct LastElevationValueSet = new MSRInterface.LastElevationStruct(0, new ElevationValue(0));
        public ElevationValue TargetElevation
        {
            // Returns the last target that was requested or reported. This is not necessarily what
            // the device has reached.
            get { return LastElevationValueSet.Elevation; }
            set
            {

                // Assigning only records, logs and notifies; nothing is sent to the device.
                // Sending happens through a SETELEVATION action, and AddSetElevationToActions and
                // SetElevation assign this property before that action runs.
                LastElevationValueSet.Set(value);

                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "New target elevation: " + value.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + " %");
                if (TargetElevationChanged != null)
                {
                    TargetElevationChanged(this, new ElevationValueEventArgs(LastElevationValueSet.Elevation));
                }
            }
        }
        public SpeedValue TargetSpeed { get => MyTargetSpeed; }

        ElevationSystemState MyElevationSystemState;
        /// <summary>
        /// Every assignment raises ElevationSystemStateChanged, including one that repeats the
        /// current value. Callers that set it often, such as the hydraulic frame handler, guard the
        /// assignment themselves.
        /// </summary>
        public ElevationSystemState CurrentElevationSystemState
        {
            get { return MyElevationSystemState; }
            set
            {
                MyElevationSystemState = value;
                if (ElevationSystemStateChanged != null)
                {
                    ElevationSystemStateChanged(this, new ElevationSystemStateChangedEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Always false, so the early returns in SetSpeed, IncrementSpeed and DecrementSpeed never
        /// run.
        /// </summary>
        public bool WaitingForBeltStop { get { return false; } }


        public uint CurrentSystemErrorFlags { get { return 0; } }

        public short CurrentFiErrors { get { return 0; } set { } }

        /// <summary>
        /// Kept locally only. The setter neither sends the value to the remote nor raises
        /// DisplayBrightnessChanged.
        /// </summary>
        byte MyDisplayBrightness = 100;
        public byte DisplayBrightness { get { return MyDisplayBrightness; } set { MyDisplayBrightness = value; } }

        /// <summary>
        /// A single shared snapshot of the quick stops and the E-stop, starting with all seven
        /// flags false. MyParaControl_EAndQuickStopsChanged updates it in place from the remote's
        /// string, and EmergencyStopChanged hands out this same object.
        /// </summary>
        QuickStopsAndEStop qs = new QuickStopsAndEStop(false, false, false, false, false, false, false);
        public QuickStopsAndEStop CurrentQuickStopAndEStop { get { return qs; } }


        public PowerStateEventArgs.StateEnum CurrentPowerState
        {
            // Always reports AllOn. The remote's real power state reaches listeners only through
            // PowerStateChanged.
            get { return PowerStateEventArgs.StateEnum.AllOn; }

        }

        /// <summary>
        /// success starts as false and is set only by the remote call. With no session the method
        /// returns false and raises no error. When the call throws, it stays false and E160 is
        /// raised.
        /// </summary>
        internal void TryResetSystemErrors(uint error, bool isError, out bool success)
        {
            success = false;
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.TryResetSystemErrors(error, isError, out success);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        #endregion

        public event EventHandler<DisplayBrightnessEventArgs> DisplayBrightnessChanged; 
        public event EventHandler<PowerStateEventArgs> PowerStateChanged;


        public event EventHandler<SpeedValueEventArgs> ActualSpeedChanged;
        public event EventHandler<ElevationValueEventArgs> TargetElevationChanged;
        public event EventHandler<ElevationValueEventArgs> ActualElevationGradeChanged;
        public event EventHandler<SpeedValueEventArgs> TargetSpeedChanged;

        public event EventHandler<ElevationSystemStateChangedEventArgs> ElevationSystemStateChanged;
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        public event EventHandler<QuickStopsEventArgs> EmergencyStopChanged;
        public event EventHandler<ShutdownEventArgs> Shutdown;
        public event EventHandler<KeyboardKeyChangedEventArgs> KeyChanged;


        public event EventHandler InvalidMSRVersion;
        public event EventHandler InvalidFiVersion;

        /// <summary>
        /// Carries one string. TryConnect fills it with the second output of GetSWFWVersion, the
        /// slot that GetSWFWVersions names fw.
        /// </summary>
        public class InvalidPC6UTVersionEventArgs:EventArgs
        {
            public string FwUT;
            public InvalidPC6UTVersionEventArgs(string fwUT)
            {
                FwUT = fwUT;
            }
        }
        public event EventHandler<InvalidPC6UTVersionEventArgs> InvalidSWVersion;

        /// <summary>
        /// Unlike most wrappers, this raises E160 and then rethrows, so a file-transfer caller can
        /// stop its sequence. With no session it does nothing, and the caller cannot tell that
        /// apart from success.
        /// </summary>
        internal void file_PrepareFile(coscomParaControl_Service_DeviceImplementation.FileTypeEnum fileType)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.File_PrepareFile((byte)fileType);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                throw;
            }
        }

        // PERTURBAITONS


        public event EventHandler<AccelerationEventArgs> AccelerationChanged;
        AccelerationValue MyLatestAccelerationValue = new AccelerationValue(0f);
        /// <summary>
        /// Every assignment raises AccelerationChanged, even when the value is unchanged.
        /// </summary>
        public AccelerationValue AccelerationSpeedValue
        {
            get { return MyLatestAccelerationValue; }
            set { MyLatestAccelerationValue = value; AccelerationChanged?.Invoke(this, new AccelerationEventArgs(value)); }
        }

        /// <summary>
        /// Queues the request and pulses the worker. The handler, DoIncrementAcceleration, sends it
        /// only while MyParaControl is set.
        /// </summary>
        public void IncreaseAcceleration()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.INCREMENTACCEL, new object[] { }));
                Monitor.Pulse(MyActions);
            }

        }
        /// <summary>
        /// Runs on the worker loop. It logs only after the remote call returns, so a failed call
        /// leaves E160 and no log line.
        /// </summary>
        private void DoIncrementAcceleration()
        {
            try
            {
                if (MyParaControl != null)
                {

                    MyParaControl.IncreaseAcceleration();
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Increment acceleration");
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public event EventHandler<LogStringEventArgs> NewLogString;
        public event EventHandler SystemErrorsChanged;

        /// <summary>
        /// Fetches one chunk of a file that was prepared with file_PrepareFile. state, data and
        /// remainingLen pass in both directions, so the caller keeps calling until the remote
        /// reports it is done. A failure raises E160 and rethrows; with no session the ref values
        /// are left as they were.
        /// </summary>
        internal void File_Get(uint len, ref byte state, ref byte[] data, ref uint remainingLen)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.File_Get(len, ref state, ref data, ref remainingLen);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                throw;
            }
        }

        public event EventHandler FiErrorChanged;

        /// <summary>
        /// When there is no session or the call fails, the method returns state 2 with an empty
        /// array. The logo loops in TryConnect stop on state 2, so a loop of this shape ends
        /// instead of spinning on failure, but then it writes whatever it has gathered.
        /// </summary>
        public void GetFile(byte fileEnum, out byte[] data, out byte state)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.GetFile(fileEnum, out data, out state);
                }
                else
                {
                    state = 2;
                    data = new byte[] { };
                }
            }
            catch (Exception)
            {
                state = 2;
                data = new byte[] { };
            }
        }

        /// <summary>
        /// Returns an empty string both with no session and on failure. A failure raises E153 if it
        /// is not already active, not E160 like the other wrappers.
        /// </summary>
        public string GetErrorHistory()
        {
            if (MyParaControl == null)
            {
                return "";
            }
            try
            {
                string res = "";
                MyParaControl.GetErrorLogs(ref res);
                return res;
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
            }
            return "";
        }

        public event EventHandler SessionInterrupt;
        public event EventHandler WorkoutInfoChanged;
        public event EventHandler<WorkoutRecordEventArgs> NewWorkoutRecord;
        public event EventHandler<CountDownInfoEventArgs> NewCountDownInfo;

        /// <summary>
        /// Queued with a null parameter array. The dispatch case for this action never reads
        /// Parameter, so null is safe here but not for actions whose case indexes the array.
        /// </summary>
        public void AbortElevationReference()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.ABORTELEVATIONREFERENCE, null));
                Monitor.Pulse(MyActions);
            }

        }

        /// <summary>
        /// The duration is boxed as int. DoActionCommunication unboxes it as int, and DoBeep then
        /// casts it to byte, which in the default unchecked context keeps the low 8 bits: 300 ms
        /// becomes 44 ms. Only values from 0 to 255 arrive as given. The force flag is not sent.
        /// </summary>
        public void Beep(int ms, bool force)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.BEEP, new object[] { ms }));
                Monitor.Pulse(MyActions);
            }

        }
        /// <summary>
        /// Runs on the worker loop. The guard on MyBasicRemote matches the worker's own dispatch
        /// check, so it only matters if the service is cleared between dequeue and call.
        /// </summary>
        private void DoBeep(int ms)
        {
            try
            {
                if (MyBasicRemote != null)
                {
                    MyBasicRemote.Beep((byte)ms);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public void ContinueSession()
        {
        }
        /// <summary>
        /// Resets the remote failsafe once. The background thread that TryConnect starts resets it
        /// every 500 ms anyway while control is allowed.
        /// </summary>
        public void DoContinueSession()
        {
            try
            {
                if (MyBasicRemote != null)
                {
                    MyBasicRemote.ResetFailsafe();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Runs when a RESETMANUFACTURER action is dequeued. A failure raises E160.
        /// </summary>
        public void DoResetManufacturer()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.ResetManufacturer();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// The mirror of DoResetManufacturer for SETMANUFACTURER actions.
        /// </summary>
        public void DoSetManufacturer()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.SetManufacturer();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }



        /// <summary>
        /// ElevationSystemIsReferenced is fixed at true, so this method never throws and always
        /// queues. Its handler ignores the speed argument and drives towards the configured maximum
        /// elevation.
        /// </summary>
        public void IncrementElevation(ElevationSpeed elevationSpeed)
        {
            if (!ElevationSystemIsReferenced)
            {
                throw new ArgumentException("elevation system not referenced yet");
            }
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.INCREMENTELEVATION, new object[] { elevationSpeed }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Like IncrementElevation, this always queues, because the reference check cannot fail.
        /// The speed argument is carried along but not used by DoDecrementElevation.
        /// </summary>
        public void DecrementElevation(ElevationSpeed elevationSpeed)
        {
            if (!ElevationSystemIsReferenced)
            {
                throw new ArgumentException("elevation system not referenced yet");
            }
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.DECREMENTELEVATION, new object[] { elevationSpeed }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Queued with null parameters. DoHoldElevation stops the movement that
        /// DoIncrementElevation or DoDecrementElevation started and marks the elevation state
        /// TargetValue.
        /// </summary>
        public void HoldElevation()
        {
            if (!ElevationSystemIsReferenced)
            {
                return;
            }
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.HOLDELEVATION, null));
                Monitor.Pulse(MyActions);
            }
        }
        /// <summary>
        /// Lowering is done as a set-elevation to the configured minimum in percent, so the belt
        /// keeps moving until a HOLDELEVATION or a new target arrives. The local elevation state is
        /// set to Decrementing only after the remote call returns.
        /// </summary>
        public void DoDecrementElevation(ElevationSpeed elevationSpeed)
        {
            try
            {
                if (MyBasicRemote != null)
                {
                    MyBasicRemote.SetElevation(OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent));
                    CurrentElevationState.SetState(SystemStateEnum.Decrementing);
                }

            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Only XDOPException is caught here. If MyParaControl is null, the NullReferenceException
        /// reaches the catch in DoActionCommunication, which logs "Error Do Things" and raises E160
        /// unless Abort is set. The drive state changes only after the call succeeds.
        /// </summary>
        public void DoDecrementSpeed(AccelerationValue acceleration)
        {
            try
            {
                float a = (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact);
                MyParaControl.ChangeSpeed(false, a);
                CurrentDriveState.SetState(SystemStateEnum.Decrementing);
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Decrement speed: acceleration: " + a.ToString("N2") + " m/s²");
                
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Decrement speed failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Sets Abort first, so the worker loop and the elevation debounce task leave their loops.
        /// Under lock(this) it clears the HBS service, tries to end the legalization, stop the belt
        /// and stop the RM profile, unhooks the two device handlers, disposes the device and nulls
        /// MyDevice and MyParaControl. MyBasicRemote and MyPertubation keep their references. With
        /// addE160 the error is added without an auto-reset time, and when a device was disposed
        /// the method sleeps 200 ms before returning.
        /// </summary>
        public void DisposeDevice(bool freeDevice, bool addE160)
        {
            Abort = true;
            try
            {
                bool well = false;
                lock (this)
                {

                    HBSRemote.GetInstance.ClearService();
                    if (MyDevice != null)
                    {
                        if (MyParaControl != null)
                        {
                            try
                            {
                                // Ending the legalization, stopping the belt and stopping the
                                // profile share one try, so if the first call fails the other two
                                // are skipped. All errors here are ignored, because the link may
                                // already be down.
                                MyParaControl.EndLegalization();
                                MyBasicRemote.Stop();
                                RMControl.GetInstance.StopProfile(false);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if (MyDevice.ConnectionStatus != null)
                        {
                            MyDevice.ConnectionStatus.ConnectionStatusFlagChanged -= ConnectionStatus_ConnectionStatusFlagChanged;
                        }
                        try
                        {
                            if (MyBasicRemote != null)
                            {
                                MyBasicRemote.ControlAllowedChanged -= MyBasicRemote_ControlAllowedChanged;
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        // Disposal happens even when the stop commands above failed. MyParaControl
                        // is nulled with MyDevice, so the wrappers guarded on it become no-ops
                        // after this point.
                        MyDevice.DisposeDevice();
                        MyDevice = null;
                        MyParaControl = null;
                        well = true;
                    }
                    // Runs whether or not a device existed, so the local profile is stopped even
                    // when DisposeDevice is called with no session.
                    RMControl.GetInstance.StopProfile(false);

                }
                if (addE160)
                {
                    ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, addToLog: true);
                }
                if (well)
                {
                    // The pause happens only when a device was actually disposed, and outside the
                    // lock, so other callers waiting on lock(this) are not held up by it.
                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// For a serial transport it returns "port baudrate", for TCP the address, and an empty
        /// string with no device or an unknown transport type. The port and baud rate are read from
        /// the same transport parameter object.
        /// </summary>
        public string GetConnectionParameter
        {
            get
            {
                if (MyDevice == null)
                {
                    return "";
                }
                ITransport trans = MyDevice.GetTransportObject();
                if (trans is SerialTransport)
                {
                    return ((SerialTransport)MyDevice.GetTransportObject()).Parameter.Port + " " + ((SerialTransport)MyDevice.GetTransportObject()).Parameter.Baudrate.ToString();
                }
                if (trans is TCPTransport)
                {
                    return ((TCPTransport)MyDevice.GetTransportObject()).GetParameter.Address.ToString();
                }
                if (trans is TCPTransport)
                {
                    return ((TCPTransport)MyDevice.GetTransportObject()).GetParameter.Address.ToString();
                }
                if (trans is SerialTransport)
                {
                    return ((SerialTransport)MyDevice.GetTransportObject()).Parameter.Port + " " + ((SerialTransport)MyDevice.GetTransportObject()).Parameter.Baudrate.ToString();
                }
                return "";
            }
        }
        /// <summary>
        /// Reads the remote's current actual elevation and stores it without raising
        /// ActualElevationGradeChanged. Listeners see the value only through the property.
        /// </summary>
        public void GetActualElevationGrade()
        {
            try
            {
                if (MyBasicRemote != null)
                {
                    ActualElevation = new ElevationValue(MyBasicRemote.ActualElevation);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }


        public void SetFeedBackLines(bool line1High, bool line2High)
        {

        }

        /// <summary>
        /// Returns the second output of GetSWFWVersion and gives the first output through sw. With
        /// no session both are "n/a". Unlike GetSWFWVersions, exceptions are not caught here.
        /// </summary>
        public string GetFirmwareVersion(out string sw)
        {
            sw = "n/a";
            string msrfw = "n/a";
            if (MyParaControl != null)
            {

                MyParaControl.GetSWFWVersion(out sw, out msrfw);
            }
            return msrfw;

        }
        /// <summary>
        /// Both outputs start as empty strings. A failed remote call is swallowed, so the caller
        /// cannot tell a failed read from a remote that reported empty versions.
        /// </summary>
        public void GetSWFWVersions(out string sw, out string fw)
        {

            sw = "";
            fw = "";

            if (MyParaControl != null)
            {
                try
                {
                    MyParaControl.GetSWFWVersion(out sw, out fw);
                }
                catch (Exception)
                {
                }

            }
        }


        public string GetFiVersion()
        {

            return "";
        }
        /// <summary>
        /// The four counter getters share GetOneTotalTime and differ only in the selector: 0 here,
        /// then 1, 2 and 3 in the three methods below. wasOnline is true only when the remote call
        /// returned. Otherwise totalDistance keeps the value the caller passed in.
        /// </summary>
        public void GetTotalDistance(ref uint totalDistance, out bool wasOnline)
        {
            wasOnline = false;

            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.GetOneTotalTime(0, out totalDistance);
                    wasOnline = true;
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);

            }

        }
        /// <summary>
        /// Selector 1 of GetOneTotalTime. With no session the ref value is left unchanged and no
        /// error is raised.
        /// </summary>
        public void GetTotalElevationTime(ref uint totalElevationtime)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.GetOneTotalTime(1, out totalElevationtime);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        /// <summary>
        /// Selector 2 of GetOneTotalTime. A failure raises E160 and leaves totalRuntime as the
        /// caller passed it.
        /// </summary>
        public void GetTotalRunTime(ref uint totalRuntime)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.GetOneTotalTime(2, out totalRuntime);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        /// <summary>
        /// Selector 3 of GetOneTotalTime, with the same null and failure behaviour as the three
        /// getters above.
        /// </summary>
        public void GetTotalUpTime(ref uint totalUpTime)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.GetOneTotalTime(3, out totalUpTime);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        /// <summary>
        /// Marks the elevation state TargetValue only after the remote accepts the hold, so a
        /// failed call leaves the state at Incrementing or Decrementing.
        /// </summary>
        public void DoHoldElevation()
        {
            try
            {
                if (MyBasicRemote != null)
                {
                    MyBasicRemote.HoldElevation();
                    CurrentElevationState.SetState(SystemStateEnum.TargetValue);
                }

            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Queued without a pulse, so it waits for the worker's next 100 ms timeout or for another
        /// enqueue. The index is cast to byte, and in the default unchecked context an index of 260
        /// becomes 4. The array order (index, countdown, mode, automatic flag) must match the
        /// STARTPOFILE case in DoActionCommunication.
        /// </summary>
        internal void StartProfile(int profileIndex, byte countdownInsec, string mode, bool doAutomaticPositionControl = false)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.STARTPOFILE, new object[] { (byte)profileIndex, countdownInsec, mode, doAutomaticPositionControl }));
            }
        }
        /// <summary>
        /// Also queued without a pulse. The parameter order (byte index, profile text) must match
        /// the SETPROFILE case.
        /// </summary>
        internal void SetProfile(int profileIndex, string profile)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETPROFILE, new object[] { (byte)profileIndex, profile }));
            }
        }

        /// <summary>
        /// The address is passed through unchanged. The handler does not check MyParaControl for
        /// null, and its general catch turns that case into E160.
        /// </summary>
        internal void ConnectDisconnectHeartRateSender(string address)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.CONNECTDISCONNECTBLE, new object[] { address }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Queued with an empty parameter array and pulsed. The dispatch case reads no parameters.
        /// </summary>
        internal void DisconnectMaybeConnected()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.BLEINITDISCONNECT, new object[] { }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// The flag is boxed as bool, and the DOHRSCAN case unboxes it as bool before DoDoHrScan
        /// writes HRSearchActive.
        /// </summary>
        internal void Update_DoHRScan(bool doScan)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.DOHRSCAN, new object[] { doScan }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// This needs an open session: MyParaControl is called directly, and when it is null the
        /// resulting exception is caught and reported as E160.
        /// </summary>
        private void DoConnectDisconnectHeartRateSener(string address)
        {
            try
            {
                MyParaControl.ConnectDisconnectToBLESender(address);
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Sends the hold only. Unlike the increment and decrement handlers it does not touch
        /// CurrentDriveState, which gets its next value from the remote's drive-state event.
        /// </summary>
        public void DoHoldSpeed()
        {
            try
            {
                if (MyBasicRemote != null)
                {
                    MyBasicRemote.HoldSpeed();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Raising is done as a set-elevation to the configured maximum in percent. The given speed
        /// is not used, and the movement continues until a hold or a new target arrives.
        /// </summary>
        public void DoIncrementElevation(ElevationSpeed elevationSpeed)
        {
            try
            {
                if (MyBasicRemote != null)
                {
                    MyBasicRemote.SetElevation(OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent));
                    CurrentElevationState.SetState(SystemStateEnum.Incrementing);
                }

            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }



        /// <summary>
        /// The stopBelt flag is boxed as bool and unboxed in the FREEZEPROFILE case.
        /// </summary>
        internal void FreezeProfile(bool stopBelt)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.FREEZEPROFILE, new object[] { stopBelt }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Runs on the worker loop. With no session the freeze is dropped without an error.
        /// </summary>
        private void DoFreezeProfile(bool stopBelt)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.FreezeProfile(stopBelt);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Queued with null parameters and pulsed. DoQuickStop calls the remote quick stop only
        /// while MyParaControl is set.
        /// </summary>
        internal void QuickStop()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.QUICKSTOP, null));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Runs on the worker loop, so it waits behind any actions that were queued earlier. Other
        /// actions still ahead of it in the queue run first.
        /// </summary>
        private void DoQuickStop()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.QuickStop();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Queued with null parameters. The PAUSEPROFILE case reads none.
        /// </summary>
        internal void PauseProfile()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.PAUSEPROFILE, null));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// A failure raises E160 with the usual auto-reset time.
        /// </summary>
        private void DoPauseProfile()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.PauseProfile();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }




        /// <summary>
        /// The flag is boxed as bool and unboxed in the UNFREEZEPROFILE case.
        /// </summary>
        internal void UnFreezeProfile(bool continueWithLastSpeed)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.UNFREEZEPROFILE, new object[] { continueWithLastSpeed }));
                Monitor.Pulse(MyActions);
            }
        }
        /// <summary>
        /// With no session nothing is sent, and no error is raised.
        /// </summary>
        private void DoUnFreezeProfile(bool continueWithLastSpeed)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.UnFreezeProfile(continueWithLastSpeed);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Unlike DoDecrementSpeed this catches every exception, so a null MyParaControl raises
        /// E160 here instead of in the worker loop's catch. The speed is logged before the drive
        /// state is set to Incrementing.
        /// </summary>
        public void DoIncrementSpeed(AccelerationValue acceleration)
        {
            try
            {
                float a = (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact);
                MyParaControl.ChangeSpeed(true, a);
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Increment speed: acceleration: " + a.ToString() + " m/s²");
                CurrentDriveState.SetState(SystemStateEnum.Incrementing);
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Queued with null parameters and pulsed. The MOVETOPREVIOUSSTEP case reads none.
        /// </summary>
        internal void MoveToPreviousStep()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.MOVETOPREVIOUSSTEP, null));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Forwards the step change to the remote profile. With no session it does nothing.
        /// </summary>
        private void DoMoveToPreviouseStep()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.MoveToPreviousStep();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Queued with null parameters and pulsed. The MOVETONEXTSTEP case reads none.
        /// </summary>
        internal void MoveToNextStep()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.MOVETONEXTSTEP, null));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// The mirror of DoMoveToPreviouseStep.
        /// </summary>
        private void DoMoveToNextStep()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.MoveToNextStep();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Decodes the key bitmask: 1 is speed minus, 2 speed plus, 4 stop, 8 elevation down, 16
        /// elevation up, 32 start, 64 pause, 128 menu and 256 cooldown. Only keys whose state
        /// differs from MyKeys produce an event. For example, keys = 36 with nothing held yields
        /// stop and start presses in one KeyChanged call, and the same mask sent again yields
        /// nothing.
        /// </summary>
        public void InjectKeys(uint keys)
        {
            List<KeyboardKeyChangedEventArgs.KeyEvent> keyEvents = new List<KeyboardKeyChangedEventArgs.KeyEvent>();

            bool stop = (keys & 4) == 4;
            bool start = (keys & 32) == 32;
            bool speedMinus = (keys & 1) == 1;
            bool speedPlus = (keys & 2) == 2;
            bool eleDown = (keys & 8) == 8;
            bool eleUp = (keys & 16) == 16;
            bool menu = (keys & 128) == 128;
            bool pause = (keys & 64) == 64;
            bool cooldown = (keys & 256) == 256;


            // The order of these comparisons sets the order of the events in the list: pause,
            // menu, cooldown, stop, start, speed minus, speed plus, elevation down, elevation up.
            if (MyKeys[KeyboardKey.Pause] != pause)
            {
                keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Pause, pause));
            }
            if (MyKeys[KeyboardKey.Menu] != menu)
            {
                keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Menu, menu));
            }
            if (MyKeys[KeyboardKey.CoolDown] != cooldown)
            {
                keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.CoolDown, cooldown));
            }
            if (MyKeys[KeyboardKey.Stop] != stop)
            {
                keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Stop, stop));
            }
            if (MyKeys[KeyboardKey.Start] != start)
            {
                keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Start, start));
            }
            if (MyKeys[KeyboardKey.SpeedMinus] != speedMinus)
            {
                keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.SpeedMinus, speedMinus));
            }
            if (MyKeys[KeyboardKey.SpeedPlus] != speedPlus)
            {
                keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.SpeedPlus, speedPlus));
            }
            if (MyKeys[KeyboardKey.ElevationDown] != eleDown)
            {
                keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.ElevationDown, eleDown));
            }
            if (MyKeys[KeyboardKey.ElevationUp] != eleUp)
            {
                keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.ElevationUp, eleUp));
            }

            // The stored states are updated only after every comparison above, so each comparison
            // sees the state from the previous call.
            MyKeys[KeyboardKey.Stop] = stop;
            MyKeys[KeyboardKey.Start] = start;
            MyKeys[KeyboardKey.SpeedMinus] = speedMinus;
            MyKeys[KeyboardKey.SpeedPlus] = speedPlus;
            MyKeys[KeyboardKey.ElevationDown] = eleDown;
            MyKeys[KeyboardKey.ElevationUp] = eleUp;
            MyKeys[KeyboardKey.Menu] = menu;
            MyKeys[KeyboardKey.Pause] = pause;
            MyKeys[KeyboardKey.CoolDown] = cooldown;


            // At most one KeyChanged is raised per call, carrying every change. A mask that
            // changes nothing raises no event.
            if (KeyChanged != null && keyEvents.Count > 0)
            {
                KeyChanged(this, new KeyboardKeyChangedEventArgs(keyEvents));
            }
        }

        /// <summary>
        /// Queued with null parameters and pulsed. The RESUMEPROFILE case reads none.
        /// </summary>
        internal void ResumeProfile()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.RESUMEPROFILE, null));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Forwards the resume to the remote. With no session nothing happens and no error is
        /// raised.
        /// </summary>
        private void DoResumeProfile()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.ResumeProfile();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Ignored when the key is already held, so repeated presses without a release raise only
        /// one event. The key must be one of the nine seeded in the constructor.
        /// </summary>
        public void SimulateKeyPress(KeyboardKey key)
        {

            List<KeyboardKeyChangedEventArgs.KeyEvent> keyEvents = new List<KeyboardKeyChangedEventArgs.KeyEvent>();

            if (MyKeys[key])
            {
                return;
            }

            MyKeys[key] = true;
            keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(key, true));


            if (KeyChanged != null)
            {
                KeyChanged(this, new KeyboardKeyChangedEventArgs(keyEvents));
            }
        }
        /// <summary>
        /// Ignored when the key is already up, which matches SimulateKeyPress so that presses and
        /// releases stay paired.
        /// </summary>
        public void SimulateKeyRelease(KeyboardKey key)
        {

            List<KeyboardKeyChangedEventArgs.KeyEvent> keyEvents = new List<KeyboardKeyChangedEventArgs.KeyEvent>();

            if (!MyKeys[key])
            {
                return;
            }

            MyKeys[key] = false;
            keyEvents.Add(new KeyboardKeyChangedEventArgs.KeyEvent(key, false));

            if (KeyChanged != null)
            {
                KeyChanged(this, new KeyboardKeyChangedEventArgs(keyEvents));
            }
        }

        public bool ResetSystemErrors(uint errorFlags, out uint newFlags)
        {


            // Always throws. The remote unit handles resetting system errors through
            // TryResetSystemErrors instead.
            throw new NotImplementedException("MSR Remote does not need this method");
        }

        /// <summary>
        /// Returns true once the action is queued. The outcome of the remote call is never reported
        /// back to the caller.
        /// </summary>
        public bool ResetCounterValues()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.RESETCOUNTERVALUES, new object[] { }));
                Monitor.Pulse(MyActions);
            }
            return true;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and bypasses the queue. A service passed in is
        /// used instead of MyParaControl, so a transfer can run over a connection other than the
        /// main session.
        /// </summary>
        internal void Update_TransferUpdateFile(byte[] partToSend, byte v, byte fileType, IMCU6coscomV4ParaControlService myParaControl = null)
        {
            DoUpdate_TransferUpdateFile(partToSend, v, fileType, myParaControl);
        }

        /// <summary>
        /// A null service argument falls back to the current session, and if both are null nothing
        /// is sent. A failure raises E160, which is why the queued UPDATE_TRANSFERUPDATEFILE case
        /// passes null.
        /// </summary>
        private void DoUpdate_TransferUpdateFile(byte[] partToSend, byte v, byte fileType, IMCU6coscomV4ParaControlService myParaControl)
        {
            try
            {
                if (myParaControl == null)
                {
                    myParaControl = MyParaControl;
                }
                if (myParaControl != null)
                {
                    myParaControl.Update_TransferUpdateFile(partToSend, v, fileType);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Returns true as soon as the action is queued. The byte is unboxed as byte in the
        /// RESETVALUE case.
        /// </summary>
        public bool ResetValue(byte valueToReset)
        {

            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.RESETVALUE, new object[] { valueToReset }));
                Monitor.Pulse(MyActions);
            }
            return true;
        }


        /// <summary>
        /// First asks the remote to restart, ignoring failures. Then, only when this instance is a
        /// para control in UT mode, it passes the request to MSRMini if MSRMini is online and
        /// raises Shutdown. In any other mode only the remote is told.
        /// </summary>
        public void Restart(bool restart)
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Restart requested: " + restart.ToString());

            if (MyParaControl != null)
            {
                try
                {
                    MyParaControl.Restart(restart);
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Send CP6 restart: " + restart.ToString());
                }
                catch (Exception)
                {
                }
            }

            if (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT)
            {
                try
                {
                    if (MSRMini.GetInstance.IsOnline)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "send MSRMini restart: " + restart.ToString());

                        MSRMini.GetInstance.Restart(restart);
                    }
                    else
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "MSR Mini not online to send restart: " + restart.ToString());
                    }
                }
                catch (Exception)
                {
                }
                if (Shutdown != null)
                {
                    Shutdown(this, new ShutdownEventArgs(restart));
                }
            }
        }

        /// <summary>
        /// Targets outside the configured minimum and maximum are logged and thrown as out of
        /// range. Before the elevation system is referenced the call is silently dropped. A null or
        /// zero speed becomes ElevationSpeed(1). Targets close to the current target are debounced,
        /// and the rest are queued at once.
        /// </summary>
        public void SetElevation(ElevationValue target, ElevationSpeed speed)
        {
            if (target > OptionsManagement.GetInstance.MaxElevation)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Elevation was out of max. range " + target.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + " %");
                throw new ArgumentOutOfRangeException("Elevation value out of range!");
            }
            if (target < OptionsManagement.GetInstance.MinElevation)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Elevation was out of min. range " + target.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + " %");
                throw new ArgumentOutOfRangeException("Elevation value out of range!");
            }
            if (CurrentElevationSystemState != ElevationSystemState.Referenced)
            {
                return;
            }
            if (speed == null)
            {
                speed = new ElevationSpeed(1);
            }
            if (speed.SpeedinGpS == 0)
            {
                speed = new ElevationSpeed(1);
            }
            // The difference is rounded to one decimal, in each value's current unit. With a
            // current target of 5.0, a request of 5.1 gives 0.1 and is held back, while 5.5 gives
            // 0.5 and is queued straight away.
            if (Math.Abs(Math.Round(TargetElevation.GetValueForCurrentUnit() - target.GetValueForCurrentUnit(), 1)) <= 0.1)
            {

                // TargetElevation is updated at once, so the display follows without delay. The
                // command waits in SetElevationActionToWait, and the pulse wakes the debounce task
                // that StartDoThings started, which sends the latest held target about 600 ms
                // later.
                lock (LockObjectSetElevationWaitMessage)
                {
                    TargetElevation = target;
                    SetElevationActionToWait = new XDOPAction(XDOPActionEnum.SETELEVATION, new object[] { target, speed });
                    Monitor.Pulse(LockObjectSetElevationWaitMessage);
                }
            }
            else
            {
                // A larger jump is queued immediately. AddSetElevationToActions first removes any
                // queued or held set-elevation, so only this newest target gets sent.
                AddSetElevationToActions(target, speed);
            }
        }

        /// <summary>
        /// Runs synchronously rather than through the queue, so it can overtake queued actions. Any
        /// failure raises E160.
        /// </summary>
        internal void CountDownButtonPressed(uint iD, byte v)
        {
            try
            {

                if (MyBasicRemote != null)
                {
                    MyParaControl.CountDownButtonPressed(iD, v);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Sends the target in percent together with the speed's SpeedinGpS value. On failure it
        /// raises E160 and sets the connection status to Offline, and the next dispatch in
        /// DoActionCommunication sees Offline and calls DisposeDevice.
        /// </summary>
        public void DoSetElevation(ElevationValue target, ElevationSpeed speed)
        {
            try
            {

                if (MyBasicRemote != null)
                {
                    MyBasicRemote.SetElevationWithSpeed(target.GetValue(ElevationValue.ElevationUnitEnum.Percent), speed.SpeedinGpS);
                    CurrentElevationState.SetState(SystemStateEnum.TargetValue);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                MyDevice.ConnectionStatus.Status = ConnectionStatus.ConnectionStatusFlag.Offline;
            }
        }

        /// <summary>
        /// Queued with an empty parameter array and pulsed. DoSetManufacturer does the remote call.
        /// </summary>
        public void SettoManufacturer()
        {

            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETMANUFACTURER, new object[] { }));
                Monitor.Pulse(MyActions);
            }
        }
        /// <summary>
        /// Queued with an empty parameter array and pulsed. DoResetManufacturer does the remote
        /// call.
        /// </summary>
        public void ResettoManufacturer()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.RESETMANUFACTURER, new object[] { }));
                Monitor.Pulse(MyActions);
            }
        }

        public void SetElevationRAW(uint targetIncrements)
        {

        }



        /// <summary>
        /// Returns true when the remote call returned, and false with no session or on any
        /// exception. No error is raised in either case.
        /// </summary>
        public bool StartUpdateFI(string data)
        {
            if (MyParaControl == null)
            {
                return false;
            }
            try
            {
                MyParaControl.StartUpdateFI(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Changes only after the remote accepts the switch, so a failed call leaves the previous
        /// pass-through state in place.
        /// </summary>
        bool MyFiIsInPassThrough = false;
        public bool FiIsInPassThrough { get { return MyFiIsInPassThrough; } }
        /// <summary>
        /// Returns false with no session or on a failed call, and then leaves FiIsInPassThrough
        /// unchanged.
        /// </summary>
        public bool SetFiPassThrough(bool activatePassThrough)
        {
            if (MyParaControl == null)
            {
                return false;
            }
            try
            {
                MyParaControl.SetFiPassThrough(activatePassThrough);
                MyFiIsInPassThrough = activatePassThrough;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Runs synchronously, outside the action queue. FiDataOut is filled by the remote call,
        /// and the method returns false with no session or on any exception.
        /// </summary>
        public bool SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut)
        {
            if (MyParaControl == null)
            {
                return false;
            }
            try
            {
                MyParaControl.SendAndReceiveFiData(FiDataIn, ref FiDataOut);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Always returns an empty value. Options travel as whole strings through
        /// MyParaControl.Options instead of one name at a time.
        /// </summary>
        public void GetMSROption(string name, out string value,bool raiseE153Error=true)
        {
            value = "";
        }

        public void SetMSROption(string name, string value)
        {

        }

        #region synced by locking
        /// <summary>
        /// Perturbation speed changes use exactly the same checks and queue as SetSpeed.
        /// </summary>
        public void SetSpeedPerturbation(SpeedValue target, AccelerationValue acceleration)
        {
            SetSpeed(target, acceleration);
        }
        /// <summary>
        /// The allowed range depends on the running direction. Forward allows 0 to MaxSpeed, and
        /// reverse allows MinSpeed to 0, so reverse speeds are negative. A value outside the range
        /// is logged and thrown. An acceleration above MaxAcceleration is replaced by
        /// MaxAcceleration.Copy(), so a request of 3 with a maximum of 2 is sent with 2.
        /// </summary>
        public void SetSpeed(SpeedValue target, AccelerationValue acceleration)
        {
            if (WaitingForBeltStop)
            {
                return;
            }
            if (OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                if (target > OptionsManagement.GetInstance.MaxSpeed)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of max range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");
                    throw new ArgumentOutOfRangeException("Speed value out of range!");
                }
                if (target.GetValue(SpeedValue.UnitType.kmh) < 0)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of min range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");
                    throw new ArgumentOutOfRangeException("Speed value out of range!");
                }
            }
            else
            {
                if (target < OptionsManagement.GetInstance.MinSpeed)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of max range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");
                    throw new ArgumentOutOfRangeException("Speed value out of range!");
                }
                if (target.GetValue(SpeedValue.UnitType.kmh) > 0)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of min range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");
                    throw new ArgumentOutOfRangeException("Speed value out of range!");
                }
            }
            if (acceleration > OptionsManagement.GetInstance.MaxAcceleration)
            {
                acceleration = OptionsManagement.GetInstance.MaxAcceleration.Copy();
            }
            // The target and the acceleration are stored in that order. The SETSPEED case casts
            // Parameter[0] to SpeedValue and Parameter[1] to AccelerationValue.
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETSPEED, new object[] { target, acceleration }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// The acceleration is capped like in SetSpeed. DoIncrementSpeed converts it to float in
        /// the Exact unit before sending.
        /// </summary>
        public void IncrementSpeed(AccelerationValue acceleration)
        {
            if (WaitingForBeltStop)
            {
                return;
            }
            if (acceleration > OptionsManagement.GetInstance.MaxAcceleration)
            {
                acceleration = OptionsManagement.GetInstance.MaxAcceleration.Copy();
            }
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.INCREMENTSPEED, new object[] { acceleration }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// The acceleration is capped like in SetSpeed. DoDecrementSpeed handles only
        /// XDOPException, so other failures surface in the worker loop's catch.
        /// </summary>
        public void DecrementSpeed(AccelerationValue acceleration)
        {
            if (WaitingForBeltStop)
            {
                return;
            }
            if (acceleration > OptionsManagement.GetInstance.MaxAcceleration)
            {
                acceleration = OptionsManagement.GetInstance.MaxAcceleration.Copy();
            }
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.DECREMENTSPEED, new object[] { acceleration }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Queued with null parameters. The HOLDSPEED case calls DoHoldSpeed, which reads none.
        /// </summary>
        public void HoldSpeed()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.HOLDSPEED, null));
                Monitor.Pulse(MyActions);
            }
        }
        /// <summary>
        /// Sends the target in m/s and the acceleration in the Exact unit. On failure it raises
        /// E160 and marks the connection Offline, so the worker loop disposes the device before its
        /// next dispatch.
        /// </summary>
        private void DoSetSpeed(SpeedValue target, AccelerationValue acceleration)
        {
            try
            {
                if (MyBasicRemote != null)
                {
                    MyBasicRemote.SetSpeed(target.GetValue(SpeedValue.UnitType.ms), acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact));
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                MyDevice.ConnectionStatus.Status = ConnectionStatus.ConnectionStatusFlag.Offline;
            }
        }

        /// <summary>
        /// Sends directly on the caller's thread, skipping the range check, the acceleration cap
        /// and the queue. Exceptions reach the caller, and with no session nothing happens.
        /// </summary>
        public void SetSpeedImmediatly(SpeedValue target, AccelerationValue acceleration)
        {
            if (MyBasicRemote != null)
            {
                MyBasicRemote.SetSpeed(target.GetValue(SpeedValue.UnitType.ms), acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact));
            }
        }

        /// <summary>
        /// Reports success without contacting the device.
        /// </summary>
        public bool SetSystemDateTime(byte year, byte month, byte day, byte hour, byte minute, byte second)
        {

            return true;
        }

        /// <summary>
        /// Returns true also when there is no session and nothing was written. It returns false
        /// only when the remote call throws, which also raises E160.
        /// </summary>
        public bool SetTotalDistance(uint totalDistance)
        {

            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.SetTotalDistance(totalDistance);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                return false;

            }
            return true;
        }

        /// <summary>
        /// Same contract as SetTotalDistance: true unless the remote call throws.
        /// </summary>
        public bool SetTotalElevationTime(uint totalElevationtime)
        {

            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.SetTotalElevationTime(totalElevationtime);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same contract as SetTotalDistance: true unless the remote call throws.
        /// </summary>
        public bool SetTotalRunTime(uint totalRunTime)
        {

            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.SetTotalRunTime(totalRunTime);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same contract as SetTotalDistance: true unless the remote call throws.
        /// </summary>
        public bool SetTotalUpTime(uint totalUpTime)
        {



            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.SetTotalUpTime(totalUpTime);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Queued and pulsed. DoStartElevationReference treats remote error code 605 as already
        /// referenced and sets the state to Referenced.
        /// </summary>
        public void StartElevationReference()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.STARTELEVATIONREFERENCE, null));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Queued and pulsed. DoStartCoolDown sends the request only while MyParaControl is set.
        /// </summary>
        public void StartCooldown()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.STARTCOOLDOWN, null));
                Monitor.Pulse(MyActions);
            }

        }

        public void StartSession()
        {
        }

        /// <summary>
        /// Ignores the quickstop flag and the acceleration and sends a plain stop. Here
        /// MyBasicRemote is called without a null check, but the worker checks it just before it
        /// dispatches.
        /// </summary>
        private void DoStopBelt(bool quickstop, float? accel_ms)
        {
            MyBasicRemote.Stop();
        }


        /// <summary>
        /// A null acceleration is boxed as null, and the STOPBELT case unboxes it back as float?,
        /// so null arrives unchanged at DoStopBelt.
        /// </summary>
        public void StopBelt(float? accel_ms)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.STOPBELT, new object[] { accel_ms }));
                Monitor.Pulse(MyActions);
            }
        }

        public void StopSession()
        {

        }


        /// <summary>
        /// One queued command, a value type holding the action kind and an untyped argument array.
        /// Each enqueuer and its case in DoActionCommunication must agree on the positions and
        /// exact types. For example, SETELEVATION is always [ElevationValue target, ElevationSpeed
        /// speed].
        /// </summary>
        public struct XDOPAction
        {
            public XDOPActionEnum Action;
            public object[] Parameter;

            public XDOPAction(XDOPActionEnum action, object[] parameter)
            {
                Action = action;
                Parameter = parameter;
            }
        }
        /// <summary>
        /// Each queued command kind. NONE marks the empty debounce slot and is never queued.
        /// SETELEVATIONRAW, SETMSROPTION, STARTSESSION and STOPSESSION have no case in
        /// DoActionCommunication, so if queued they would be dequeued and dropped.
        /// </summary>
        public enum XDOPActionEnum
        {
            ABORTELEVATIONREFERENCE,
            BEEP,
            CONTINUESESSION,
            DECREMENTELEVATION,
            DECREMENTSPEED,
            HOLDELEVATION,
            HOLDSPEED,
            INCREMENTELEVATION,
            INCREMENTSPEED,
            SETELEVATION,
            SETELEVATIONRAW,
            SETMSROPTION,
            SETSPEED,
            STARTELEVATIONREFERENCE,
            STARTSESSION,
            STOPBELT,
            STOPSESSION,
            NONE,
            RESETCOUNTERVALUES,
            SETPERTURBATIONSTATE,
            SETHIGHACCELERATIONSTATE,
            RESETVALUE,
            STARTCOOLDOWN,
            UPDATE_START,
            SETNEWTARGET,
            SETRMGOAL,
            UPDATE_TRANSFERUPDATEFILE,
            FREEZEPROFILE,
            QUICKSTOP,
            PAUSEPROFILE,
            UNFREEZEPROFILE,
            MOVETONEXTSTEP,
            MOVETOPREVIOUSSTEP,
            RESUMEPROFILE,
            CONNECTDISCONNECTBLE,
            SETUSERDATA,
            RESETMANUFACTURER,
            SETMANUFACTURER,
            INCREMENTACCEL,
            STARTPOFILE,
            SETPROFILE,
            BLEINITDISCONNECT,
            DOHRSCAN
        }



        /// <summary>
        /// A FIFO command queue shared by every caller thread and the worker. The list is also the
        /// monitor for Wait and Pulse, so every access, including CountSetElevationinActionsQueue,
        /// must happen inside lock(MyActions).
        /// </summary>
        List<XDOPAction> MyActions = new List<XDOPAction>();

        /// <summary>
        /// The last known state of each of the nine keys, used to turn key masks and simulated
        /// presses into change events.
        /// </summary>
        Dictionary<KeyboardKey, bool> MyKeys = new Dictionary<KeyboardKey, bool>();

        /// <summary>
        /// Target, actual and display-measured speeds are replaced, never changed in place, when
        /// the remote reports new values. SetSpeedToNullDueError resets them to zero without
        /// raising events.
        /// </summary>
        SpeedValue MyTargetSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
        SpeedValue MyMeasuredSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
        SpeedValue MyActualSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
        SpeedValue MyDisplayMeasuredSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);

        /// <summary>
        /// Written by the remote's actual-elevation events, by hydraulic frames and by
        /// GetActualElevationGrade. Only the remote event raises ActualElevationGradeChanged.
        /// </summary>
        ElevationValue ActualElevation = new ElevationValue(0);

        /// <summary>
        /// Drive and elevation state objects that live for the whole session and are updated in
        /// place, both from remote state strings and locally by the Do* handlers.
        /// </summary>
        SystemState SystemStateSpeed = new SystemState(SystemStateEnum.TargetValue);
        SystemState SystemStateElevation = new SystemState(SystemStateEnum.TargetValue);




        #endregion
        #region private methods

        /// <summary>
        /// The single consumer of MyActions. It takes the oldest action under the lock and runs it
        /// outside the lock, so slow remote calls do not block callers that are enqueuing. It stops
        /// once Abort is true. The placeholder STOPBELT value is never dispatched, because
        /// hasAction guards the switch.
        /// </summary>
        private void DoActionCommunication()
        {
            while (!Abort)
            {
                XDOPAction action = new XDOPAction(XDOPActionEnum.STOPBELT, null);
                bool hasAction = false;
                lock (MyActions)
                {
                    if (MyActions.Count > 0)
                    {
                        action = MyActions[0];
                        MyActions.RemoveAt(0);
                        // Keeps the set-elevation count in step with the queue. Without this
                        // decrement, AddSetElevationToActions would search for entries that are no
                        // longer there.
                        if (action.Action == XDOPActionEnum.SETELEVATION)
                        {
                            CountSetElevationinActionsQueue--;
                        }
                        hasAction = true;
                    }
                    else
                    {
                        // Wait releases the lock until a Pulse or 100 ms passes. The timeout lets
                        // the loop see Abort and pick up actions that were queued without a pulse.
                        Monitor.Wait(MyActions, 100);
                    }
                }
                // An action taken while MyBasicRemote is null has already been removed from the
                // queue and is dropped here without running.
                if (hasAction && MyBasicRemote != null)
                {
                    try
                    {
                        if (MyDevice != null)
                        {
                            // A missing or Offline connection disposes the device before this
                            // action runs. DisposeDevice sets Abort, so the loop ends after this
                            // iteration, and this action then mostly finds MyParaControl null and
                            // does nothing.
                            if (MyDevice.ConnectionStatus == null || MyDevice.ConnectionStatus.Status == ConnectionStatus.ConnectionStatusFlag.Offline)
                            {
                                DisposeDevice(false, true);
                            }
                        }
                        switch (action.Action)
                        {
                            case XDOPActionEnum.SETUSERDATA:
                                DoSetUserData((DisplayOptionsManagement.UserData)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.ABORTELEVATIONREFERENCE:
                                DoAbortElevationReference();
                                break;
                            case XDOPActionEnum.BEEP:
                                DoBeep((int)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.RESETMANUFACTURER:
                                DoResetManufacturer();
                                break;
                            case XDOPActionEnum.SETPERTURBATIONSTATE:
                                // Applied inline as a property write. With no session the state
                                // change is dropped.
                                if (MyParaControl != null)
                                {
                                    MyParaControl.PerturbationState = (byte)action.Parameter[0];
                                }
                                break;
                            case XDOPActionEnum.SETHIGHACCELERATIONSTATE:
                                if (MyParaControl != null)
                                {
                                    MyParaControl.HighAccelerationState = (byte)action.Parameter[0];
                                }
                                break;
                            case XDOPActionEnum.SETMANUFACTURER:
                                DoSetManufacturer();
                                break;
                            case XDOPActionEnum.BLEINITDISCONNECT:
                                DoInitDisconnectBLE();
                                break;
                            case XDOPActionEnum.DOHRSCAN:
                                DoDoHrScan((bool)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.CONTINUESESSION:
                                DoContinueSession();
                                break;
                            case XDOPActionEnum.UPDATE_TRANSFERUPDATEFILE:
                                // Passing null makes the transfer use MyParaControl, the current
                                // session's service.
                                DoUpdate_TransferUpdateFile((byte[])action.Parameter[0], (byte)action.Parameter[1], (byte)action.Parameter[2], null);
                                break;
                            case XDOPActionEnum.RESETCOUNTERVALUES:
                                DoResetCounterValues();
                                break;
                            case XDOPActionEnum.RESETVALUE:
                                DoResetValue((byte)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.DECREMENTELEVATION:
                                DoDecrementElevation((ElevationSpeed)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.SETNEWTARGET:
                                DoSetNewTarget((string)action.Parameter[0], (string)action.Parameter[1], (byte)action.Parameter[2]);
                                break;
                            case XDOPActionEnum.DECREMENTSPEED:
                                DoDecrementSpeed((AccelerationValue)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.HOLDELEVATION:
                                DoHoldElevation();
                                break;
                            case XDOPActionEnum.HOLDSPEED:
                                DoHoldSpeed();
                                break;
                            case XDOPActionEnum.INCREMENTELEVATION:
                                DoIncrementElevation((ElevationSpeed)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.INCREMENTACCEL:
                                DoIncrementAcceleration();
                                break;
                            case XDOPActionEnum.INCREMENTSPEED:
                                DoIncrementSpeed((AccelerationValue)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.SETELEVATION:
                                DoSetElevation((ElevationValue)action.Parameter[0], (ElevationSpeed)action.Parameter[1]);
                                break;
                            case XDOPActionEnum.SETRMGOAL:
                                DoSetRMGoal((string)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.SETSPEED:
                                DoSetSpeed((SpeedValue)action.Parameter[0], (AccelerationValue)action.Parameter[1]);
                                break;
                            case XDOPActionEnum.STARTELEVATIONREFERENCE:
                                DoStartElevationReference();
                                break;
                            case XDOPActionEnum.STOPBELT:
                                DoStopBelt(false, (float?)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.UPDATE_START:
                                // The boolean result of the update start is discarded here;
                                // failures show only as E160.
                                DoUpdateStart(null);
                                break;
                            case XDOPActionEnum.STARTCOOLDOWN:
                                DoStartCoolDown();
                                break;
                            // Handled inline with its own try, so a failure raises E160 with the
                            // auto-reset time, and the worker-level catch and its "Error Do
                            // Things" log are not reached.
                            case XDOPActionEnum.STARTPOFILE:
                                try
                                {
                                    if (MyParaControl != null)
                                    {
                                        MyParaControl.StartProfile((byte)action.Parameter[0], (byte)action.Parameter[1], (string)action.Parameter[2], (bool)action.Parameter[3]);
                                    }
                                }
                                catch (Exception)
                                {
                                    ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                                }
                                break;
                            case XDOPActionEnum.SETPROFILE:
                                try
                                {
                                    if (MyParaControl != null)
                                    {
                                        MyParaControl.SetProfile((byte)action.Parameter[0], (string)action.Parameter[1]);
                                    }
                                }
                                catch (Exception)
                                {
                                    ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                                }
                                break;
                            case XDOPActionEnum.QUICKSTOP:
                                DoQuickStop();
                                break;
                            case XDOPActionEnum.PAUSEPROFILE:
                                DoPauseProfile();
                                break;
                            case XDOPActionEnum.FREEZEPROFILE:
                                DoFreezeProfile((bool)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.CONNECTDISCONNECTBLE:
                                DoConnectDisconnectHeartRateSener((string)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.UNFREEZEPROFILE:
                                DoUnFreezeProfile((bool)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.RESUMEPROFILE:
                                DoResumeProfile();
                                break;
                            case XDOPActionEnum.MOVETONEXTSTEP:
                                DoMoveToNextStep();
                                break;
                            case XDOPActionEnum.MOVETOPREVIOUSSTEP:
                                DoMoveToPreviouseStep();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // After Abort, exceptions from a connection that is being torn down are
                        // expected and are neither logged nor turned into E160.
                        if (!Abort)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error Do Things: " + ex.Message);
                            ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the remote heart-rate search flag. With no session the change is dropped.
        /// </summary>
        private void DoDoHrScan(bool doScan)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.HRSearchActive = doScan;
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// A failure raises E160. With no session nothing happens.
        /// </summary>
        private void DoInitDisconnectBLE()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.InitBleDisconnect();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// The user data object is queued as is and converted only when DoSetUserData runs on the
        /// worker.
        /// </summary>
        internal void SetUserData(DisplayOptionsManagement.UserData data)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETUSERDATA, new object[] { data }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// The sex is sent as 'M', 'F', or 'D' for any other value, along with age, height and the
        /// weight in kg. Remote error 605 is only logged. Other XDOP errors raise E153, passing 2.5
        /// where other calls pass AutoResetTimePC6_E160. Non-XDOP exceptions reach the worker
        /// loop's catch.
        /// </summary>
        private void DoSetUserData(DisplayOptionsManagement.UserData userData)
        {
            try
            {
                char sex = userData.CurrentSex == DisplayOptionsManagement.UserData.Sex.Male ? 'M' : userData.CurrentSex == DisplayOptionsManagement.UserData.Sex.Female ? 'F' : 'D';
                MyBasicRemote.SetPersonData(sex, userData.Age, userData.BodyHeight, userData.Weight.GetValue(WeightValue.WeightUnitEnum.kg));
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set user data");
            }
            catch (XDOPException ex)
            {
                if (ex.ErrorCode.Code == 605)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set user data error 605: " + ex.Message);
                }
                else
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set user data failed: " + ex.Message);
                    ErrorManagement.GetInstance.AddError(RunningMachineError.E153, null, 2.5, true);
                }
            }
        }

        /// <summary>
        /// The code 605 branch sets the elevation system state to Referenced, so SetElevation stops
        /// dropping targets. Other XDOP errors raise E153, and a null MyParaControl ends up in the
        /// worker loop's catch.
        /// </summary>
        public void DoStartElevationReference()
        {
            try
            {
                MyParaControl.StartElevationReference();
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start elevation reference");

            }
            catch (XDOPException ex)
            {
                if (ex.ErrorCode.Code == 605)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Elevation system already referenced: " + ex.Message);
                    CurrentElevationSystemState = ElevationSystemState.Referenced;
                }
                else
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Start elevation reference failed: " + ex.Message);
                    ErrorManagement.GetInstance.AddError(RunningMachineError.E153, null, 2.5, true);
                }
            }
        }

        /// <summary>
        /// Logs before calling, so the log shows the attempt even when the call fails. Only
        /// XDOPException becomes E153, and other exceptions go to the worker loop.
        /// </summary>
        public void DoAbortElevationReference()
        {
            try
            {
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Abort elevation reference");
                MyParaControl.AbortElevationReference();
            }
            catch (XDOPException)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Abort elevation reference failed");
                ErrorManagement.GetInstance.AddError(RunningMachineError.E153, null, 2.5, true);
            }
        }

        /// <summary>
        /// Returns true only when a service was available and Update_Start returned. It returns
        /// false when there is no service, or when the call throws, which also raises E160. A
        /// service passed in takes priority over MyParaControl.
        /// </summary>
        private bool DoUpdateStart(IMCU6coscomV4ParaControlService myParaControl = null)
        {
            try
            {
                if (myParaControl == null)
                {
                    myParaControl = MyParaControl;
                }
                if (myParaControl != null)
                {
                    myParaControl.Update_Start();
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
            return false;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. UpdateOnlyRemote uses it with its own
        /// short-lived service, so no session needs to be open.
        /// </summary>
        internal bool Update_Start(IMCU6coscomV4ParaControlService myParaControl = null)
        {
            return DoUpdateStart(myParaControl);
        }
        /// <summary>
        /// A failure raises E160. With no session nothing is sent.
        /// </summary>
        internal void Update_Abort()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.Update_Abort();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Clears one remote value selected by the byte, with the same null and failure handling as
        /// the other wrappers.
        /// </summary>
        private void DoResetValue(byte v)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.ResetValue(v);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Sends the cooldown start. A failure raises E160.
        /// </summary>
        private void DoStartCoolDown()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.StartCooldown();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Guarded on MyParaControl but sends the reset through MyBasicRemote; both are set
        /// together in TryConnect.
        /// </summary>
        private void DoResetCounterValues()
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyBasicRemote.ResetCounterValues();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// The shared stop flag for the worker loop and the debounce task. DisposeDevice,
        /// connection loss and control revocation set it. Only StartDoThings clears it.
        /// </summary>
        bool Abort = false;
        /// <summary>
        /// Tracks only the worker loop task. The debounce task started next to it is not stored.
        /// </summary>
        Task MyDoThingsTask = null;
        /// <summary>
        /// Waits up to 2 s for the previous worker to finish before clearing Abort. A worker that
        /// is still running when Abort is cleared would keep consuming the queue next to the new
        /// one.
        /// </summary>
        private void StartDoThings()
        {
            if (MyDoThingsTask != null)
            {
                try
                {
                    MyDoThingsTask.Wait(2000);
                }
                catch (Exception)
                {
                }
            }
            Abort = false;
            MyDoThingsTask = Task.Run(() =>
            {
                DoActionCommunication();
            });
            // The debounce task. It sleeps while the held slot is NONE. When a target is held, it
            // waits 600 ms and then sends whatever is held at that moment. For example, with the
            // current target at 5.0, requests for 5.1 and then 5.2 within that window send only
            // 5.2.
            Task.Run(async () =>
            {
                while (!Abort)
                {
                    lock (LockObjectSetElevationWaitMessage)
                    {
                        if (SetElevationActionToWait.Action == XDOPActionEnum.NONE)
                        {
                            // The 1 s timeout lets the task notice Abort while nothing is held. A
                            // Pulse from SetElevation wakes it sooner.
                            Monitor.Wait(LockObjectSetElevationWaitMessage, 1000);
                            continue;
                        }
                    }
                    // The delay runs outside the lock, so newer requests can replace the held
                    // action during the 600 ms.
                    await Task.Delay(600);

                    lock (LockObjectSetElevationWaitMessage)
                    {
                        // The slot is checked again because AddSetElevationToActions may have
                        // cleared it during the delay, when a larger jump was queued directly.
                        if (SetElevationActionToWait.Action != XDOPActionEnum.NONE)
                        {
                            AddSetElevationToActions((ElevationValue)SetElevationActionToWait.Parameter[0], (ElevationSpeed)SetElevationActionToWait.Parameter[1]);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Guards SetElevationActionToWait and acts as the debounce task's monitor. When both locks
        /// are needed, this one is taken before MyActions.
        /// </summary>
        object LockObjectSetElevationWaitMessage = new object();
        /// <summary>
        /// Leaves at most one SETELEVATION in the queue, the newest one. The held slot is cleared,
        /// every queued SETELEVATION is removed, and the new one is appended. For example,
        /// [SETSPEED, SETELEVATION 3, BEEP, SETELEVATION 4] with a count of 2 becomes [SETSPEED,
        /// BEEP, SETELEVATION 6] with a count of 1, so the elevation now runs after the beep.
        /// </summary>
        private void AddSetElevationToActions(ElevationValue target, ElevationSpeed speed)
        {
            // The debounce task calls this method while already holding this lock. Monitors are
            // reentrant, so the nested lock does not block.
            lock (LockObjectSetElevationWaitMessage)
            {
                SetElevationActionToWait = new XDOPAction(XDOPActionEnum.NONE, null);
            }
            lock (MyActions)
            {
                // The count lets the scan stop as soon as every queued set-elevation is gone,
                // instead of walking the rest of the list.
                if (CountSetElevationinActionsQueue > 0)
                {
                    for (int i = 0; i < MyActions.Count; i++)
                    {
                        if (MyActions[i].Action == XDOPActionEnum.SETELEVATION)
                        {
                            MyActions.RemoveAt(i);
                            CountSetElevationinActionsQueue--;
                            if (CountSetElevationinActionsQueue == 0)
                            {
                                break;
                            }
                            // RemoveAt shifts the later entries down by one, so the index steps
                            // back to check the entry that moved into slot i.
                            i--;
                        }
                    }
                }
                TargetElevation = target;
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETELEVATION, new object[] { target, speed }));
                CountSetElevationinActionsQueue++;
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Holds the set-elevation that is waiting for debounce. NONE means nothing is held.
        /// </summary>
        private XDOPAction SetElevationActionToWait = new XDOPAction(XDOPActionEnum.NONE, null);
        /// <summary>
        /// Any state other than Online counts as lost. It sets Abort, clears the HBS service for a
        /// bicycle ergometer para control, and raises E160, which auto-resets only if control was
        /// allowed or the unit is UT (-1 otherwise). It then raises ConnectionChanged(false),
        /// disposes the device, nulls all three service references except the perturbation one, and
        /// waits up to 2 s for the worker.
        /// </summary>
        private void ConnectionStatus_ConnectionStatusFlagChanged(object sender, ConnectionStatusFlagChangedEventArgs e)
        {

            if (e.NewStatus != ConnectionStatus.ConnectionStatusFlag.Online)
            {
                Abort = true;
                if (OptionsManagement.IsBicycleErgometer && OptionsManagement.GetInstance.IsParaControl())
                {
                    HBSRemote.GetInstance.ClearService();
                }
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ControlAllowedState == Control.ControlAllowedState.Allowed || OptionsManagement.GetInstance.IsUT ? ErrorManagement.AutoResetTimePC6_E160 : -1, true);
                if (ConnectionChanged != null)
                {
                    ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                }
                if (MyDevice != null)
                {
                    try
                    {
                        MyDevice.DisposeDevice();
                    }
                    catch (Exception ex)
                    {

                    }
                    MyDevice = null;
                    MyBasicRemote = null;
                    MyParaControl = null;
                }
                if (MyDoThingsTask != null)
                {
                    try
                    {
                        MyDoThingsTask.Wait(2000);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The remote string carries a flag and a progress value. The progress is parsed from the
        /// third character on, and a leading "1" means the PDF is created. For example, "1;75"
        /// gives progress 75 and created = true. A failed parse raises E160, like a failed remote
        /// read.
        /// </summary>
        public void SetPDFCreated()
        {
            try
            {
                if (MyParaControl != null)
                {
                    string pdfCreatedState = MyParaControl.PDFCreated;
                    Print.Instance.SetPrintProgress(byte.Parse(pdfCreatedState.Substring(2)));
                    Print.Instance.PDFCreated = pdfCreatedState.StartsWith("1");
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Set under lock(this) by TryConnect and UpdateOnlyRemote to refuse overlapping connect
        /// attempts. MyBasicRemote_ControlAllowedChanged also reads it, so a control refusal that
        /// arrives during setup does not tear the session down.
        /// </summary>
        bool InTryConnect { get => MyInTryConnect; set => MyInTryConnect = value; }
        bool MyInTryConnect = false;

        /// <summary>
        /// Set by AbortConnect and polled in the 240-step control wait loops. TryConnect resets it
        /// at its start. UpdateOnlyRemote does not reset it, so an earlier abort also ends the
        /// update's wait at once.
        /// </summary>
        bool MyAbortConnect = false;
        internal bool InConnecting { get => InTryConnect; }


        public void AbortConnect() { MyAbortConnect = true; }

        public void SetSpeedToNullDueError()
        {
            MyMeasuredSpeed = new SpeedValue(0, SpeedValue.UnitType.ms);
            MyTargetSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
            MyActualSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
        }


        /// <summary>
        /// Opens a separate, short-lived connection to the given address only to push GUIFile.upd
        /// from the application folder and start the update on the remote. It needs the basic
        /// control service, the para control service and granted control. The finally block always
        /// disconnects and disposes that device and clears InTryConnect.
        /// </summary>
        internal bool UpdateOnlyRemote(string ip, EventHandler<UpdateProgressEventArgs> progEvent = null, bool useTLS = true)
        {
            lock (this)
            {
                if (InTryConnect)
                {
                    return false;
                }
                InTryConnect = true;
            }
            string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GUIFile.upd");
            byte[] bytesOfFile = File.ReadAllBytes(FilePath);

            ITransport trans = null;
            // This local MyDevice hides the field, so the update connection never replaces or
            // disposes the main session's device. Every later use of MyDevice in this method
            // refers to the local.
            MCU6Treadmill_1 MyDevice = new MCU6Treadmill_1();
            try
            {
                // Here the port follows the Basic_Remote_TLS_505 option, 10015 when it is set and
                // 10005 otherwise, while useTLS decides only whether certificates are applied.
                // TryConnect chooses the port from useTLS instead.
                TCPTransportParameter para = new TCPTransportParameter(ip, OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_Remote_TLS_505) ? "10015" : "10005");
                TCPTransport transRemote = new TCPTransport(para);
                if (useTLS)
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so this also limits
                    // every later ServicePointManager-based connection in the process to TLS 1.2.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    transRemote.SetTLS(Security.Instance.clientCert, Security.Instance.rootCert);
                }
                try
                {
                    trans = transRemote;

                    ProtocolOptions opt = new ProtocolOptions();
                    opt.MessageTimeout = 2000;
                    opt.ServiceDescriptionMessageTimeout = 2000;
                    opt.ChecksumIsMandatory = true;
                    // If Core already has an id for this transport, that id is disposed before
                    // connecting, and errors while disposing are ignored.
                    int id = Core.GetInstance.GetTransportId(trans);
                    if (id != -1)
                    {
                        try
                        {
                            Core.GetInstance.DisposeTransportID(id);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    // After Connect the method waits a fixed 1 s before reading Services.
                    MyDevice.Connect(trans, opt);
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "try connect error: " + para.ToString() + ", " + e.Message + ": " + e.StackTrace);
                    try
                    {
                        if (trans != null)
                        {
                            trans.Close();
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    lock (this)
                    {
                        InTryConnect = false;
                    }
                    return false;
                }
                // The finally block unhooks this again. Until then, a drop of the update
                // connection runs the main session's connection-lost handler.
                MyDevice.ConnectionStatus.ConnectionStatusFlagChanged += ConnectionStatus_ConnectionStatusFlagChanged;

                ISBasicControlService BasicRemote = null;
                IMCU6coscomV4ParaControlService ParaControl = null;
                // Services are matched by ServiceType. If a type appears twice, the last match
                // wins.
                foreach (IServiceObjectV4 o in MyDevice.Services)
                {
                    if (o.ServiceType == BasicControlService.CodeGeneratorServiceType)
                    {
                        BasicRemote = (ISBasicControlService)o;
                    }
                    if (o.ServiceType == MCU6coscomV4ParaControlService.CodeGeneratorServiceType)
                    {
                        ParaControl = (IMCU6coscomV4ParaControlService)o;
                    }
                }
                if (BasicRemote == null || ParaControl == null)
                {
                    try
                    {
                        lock (this)
                        {
                            if (MyDevice != null)
                            {
                                MyDevice.DisposeDevice();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    lock (this)
                    {
                        MyDevice = null;
                    }
                    lock (this)
                    {
                        InTryConnect = false;
                    }
                    return false;
                }
                string rServerResponse = "";
                string transportInfo = "";
                string serialNumber = "";
                byte deviceType = 0;
                string SWversion = "";


                // Resets the first-target flag for the main session as well, even though this
                // connection is temporary.
                IsFirstTargetElevationSet = true;

                BasicRemote.GetDeviceInformation(ref rServerResponse, ref deviceType, ref transportInfo, ref serialNumber);
                ParaControl.GetSWFWVersion(out SWversion, out serialNumber);

                Control.ControlAllowedState updateControlState = Control.ControlAllowedState.NotAllowed;
                // The lambda writes a local that the wait loop below reads. It is never unhooked,
                // but the device is disposed in finally.
                BasicRemote.ControlAllowedChanged += (newValue) => { updateControlState = (Control.ControlAllowedState)newValue; };
                int para1 = 0;
                int para2 = 0;

                ParaControl.GetChallenge(OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Remote, out para1);

                BasicRemote.SetEventMask("111111");

                // Adds the numeric code of every character of transportInfo. For example, "AB"
                // adds 65 + 66 = 131.
                for (int i = 0; i < transportInfo.ToCharArray().Length; i++)
                {
                    para2 = para2 + transportInfo.ToCharArray()[i];
                }

                // Continuing the example with a challenge of 30: the Remote type gives 131 +
                // 2585324 + 30 / 3 = 2585465 (integer division), and the other type gives 131 +
                // 4587324 + 30. Int addition is unchecked by default and wraps on overflow.
                if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Remote)
                {
                    para2 = para2 + 2585324;
                    para2 = para2 + (para1 / 3);
                }
                else
                {
                    para2 = para2 + 4587324;
                    para2 = para2 + para1;
                }
                // Int32.GetHashCode returns the value itself, so para2 is sent unchanged.
                para2 = para2.GetHashCode();
                ParaControl.LegalizeParaControl(para2);
                // Pending is set before RequestControl so that a fast reply setting Allowed or
                // NotAllowed is not overwritten afterwards.
                lock (this)
                {
                    updateControlState = Control.ControlAllowedState.Pending;
                    BasicRemote.RequestControl("");
                }
                // Waits up to 240 × 250 ms = 60 s for Allowed or NotAllowed, resetting the
                // failsafe on every step because no failsafe thread runs for this connection. An
                // abort request counts as NotAllowed.
                int l = 0;
                while (l < 240)
                {
                    l++;
                    Thread.Sleep(250);
                    try
                    {
                        BasicRemote.ResetFailsafe();
                    }
                    catch (Exception)
                    {
                    }
                    if (updateControlState == Control.ControlAllowedState.Allowed || updateControlState == Control.ControlAllowedState.NotAllowed)
                    {
                        break;
                    }
                    if (MyAbortConnect)
                    {
                        updateControlState = Control.ControlAllowedState.NotAllowed;
                        break;
                    }
                }
                if (updateControlState != Control.ControlAllowedState.Allowed)
                {
                    try
                    {
                        lock (this)
                        {
                            if (MyDevice != null)
                            {
                                MyDevice.DisposeDevice();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    lock (this)
                    {
                        MyDevice = null;
                    }
                    lock (this)
                    {
                        InTryConnect = false;
                    }
                    return false;
                }


                // The transfer uses the temporary ParaControl, not MyParaControl, so the main
                // session is left alone. The result of Update_Start is not checked before
                // returning true.
                MCU_VI.Logic.Service.Update.Update.Instance.TransferUpdateFile(bytesOfFile, false, ParaControl, progEvent);

                Update_Start(ParaControl);
            }
            catch (Exception ex)
            {
                // Any failure after the transport is set up returns false. The finally block still
                // disconnects and disposes the temporary device.
                return false;
            }
            finally
            {
                try
                {
                    if (MyDevice != null)
                    {
                        if (MyDevice.ConnectionStatus != null)
                        {
                            MyDevice.ConnectionStatus.ConnectionStatusFlagChanged -= ConnectionStatus_ConnectionStatusFlagChanged;
                        }
                        MyDevice.Disconnect();
                        MyDevice.DisposeDevice();
                        MyDevice = null;
                    }
                }
                catch (Exception)
                {
                }
                lock (this)
                {
                    InTryConnect = false;
                }
            }
            lock (this)
            {
                InTryConnect = false;
            }

            return true;
        }






        /// <summary>
        /// Builds the main session step by step: it tears down any old device, connects, binds the
        /// three services, checks the version, answers the challenge, waits for control, mirrors
        /// every remote value and downloads the logos. It then starts the workers and the failsafe
        /// thread. Any failed step disposes the device, clears InTryConnect and returns false, with
        /// errorMessage set on some of those paths. The ip and port arguments are not read; the
        /// address comes from an option.
        /// </summary>
        public bool TryConnect(string ip, string port, out string errorMessage, bool useTLS)
        {
            errorMessage = "";
            MyAbortConnect = false;


            // Hooks the perturbation run-state handler on the first call only, so repeated
            // connects do not subscribe it again.
            if(FirstConnect)
            {
                FirstConnect = false;
                Perturbation.Instance.IsRunningChanged += Instance_IsRunningChanged;
            }

            // Refuses a second attempt while one is running, with the localized
            // "AlreadyConnecting" message. InTryConnect stays set until this method returns.
            lock (this)
            {
                if (InTryConnect)
                {
                    errorMessage = GUI.Common.GuiHelper.GetString("AlreadyConnecting");
                    return false;
                }
                InTryConnect = true;
            }
            try
            {
                {
                    try
                    {
                        bool well = false;
                        lock (this)
                        {
                            // Tears down a previous device directly, and sleeps 200 ms after that.
                            // DisposeDevice then still runs: it finds no device, stops the RM
                            // profile and adds E160, so every connect attempt starts with that
                            // error raised.
                            if (MyDevice != null)
                            {
                                Abort = true;
                                MyDevice.ConnectionStatus.ConnectionStatusFlagChanged -= ConnectionStatus_ConnectionStatusFlagChanged;
                                MyDevice.DisposeDevice();
                                MyDevice = null;
                                well = true;
                            }
                        }
                        if (well)
                        {
                            Thread.Sleep(200);
                        }
                        DisposeDevice(false, true);
                        if (MyAbortConnect)
                        {
                            InTryConnect = false;
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // Commands left over from the previous session are dropped, so nothing queued
                // before the reconnect reaches the new device.
                lock (MyActions)
                {
                    {
                        MyActions.Clear();
                    }
                }

                ITransport trans = null;
                lock (this)
                {
                    MyDevice = new MCU6Treadmill_1();
                }
                // The address comes from option Basic_IPAddress_ParaControl_154. A value of "-"
                // ends the attempt with false and an empty errorMessage.
                string address = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(OptionString))).Value;
                if (address == "-")
                {
                    InTryConnect = false;
                    return false;
                }
                
                // The port follows useTLS here: 10015 with TLS and 10005 without.
                TCPTransportParameter para = new TCPTransportParameter(address, useTLS ? "10015" : "10005");
                TCPTransport transRemote = new TCPTransport(para);
                if (useTLS)
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    transRemote.SetTLS(Security.Instance.clientCert, Security.Instance.rootCert);
                }
                try
                {
                    trans = transRemote;

                    ProtocolOptions opt = new ProtocolOptions();
                    opt.MessageTimeout = 2000;
                    opt.ServiceDescriptionMessageTimeout = 2000;
                    opt.ChecksumIsMandatory = true;
                    int id = Core.GetInstance.GetTransportId(trans);
                    if (id != -1)
                    {
                        try
                        {
                            Core.GetInstance.DisposeTransportID(id);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    // MyDevice is checked again because another thread may have cleared it since
                    // it was created under the lock.
                    if (MyDevice != null)
                    {
                        MyDevice.Connect(trans, opt);
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "try connect error: " + para.ToString() + ", " + e.Message + ": " + e.StackTrace);
                    errorMessage = GUI.Common.GuiHelper.GetString("Error") + ": " + e.Message;
                    try
                    {
                        if (trans != null)
                        {
                            trans.Close();
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    InTryConnect = false;
                    return false;
                }
                MyDevice.ConnectionStatus.ConnectionStatusFlagChanged += ConnectionStatus_ConnectionStatusFlagChanged;

                // Rating-scale points from an earlier session are cleared before the new session's
                // values arrive.
                Recording.RatingScale.ClearPoints();

                foreach (IServiceObjectV4 o in MyDevice.Services)
                {
                    if (o.ServiceType == BasicControlService.CodeGeneratorServiceType)
                    {
                        MyBasicRemote = (ISBasicControlService)o;
                    }
                    if (o.ServiceType == PerturbationService.CodeGeneratorServiceType)
                    {
                        MyPertubation = (ISPerturbationService)o;
                    }
                    if (o.ServiceType == MCU6coscomV4ParaControlService.CodeGeneratorServiceType)
                    {
                        MyParaControl = (IMCU6coscomV4ParaControlService)o;
                    }
                }
                // All three services are required. Without any one of them the device is disposed
                // and the attempt fails with an empty errorMessage.
                if (MyBasicRemote == null || MyParaControl == null || MyPertubation == null)
                {
                    try
                    {
                        lock (this)
                        {
                            if (MyDevice != null)
                            {
                                MyDevice.DisposeDevice();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    lock (this)
                    {
                        MyDevice = null;
                    }
                    InTryConnect = false;
                    return false;
                }
                string rServerResponse = "";
                string transportInfo = "";
                string serialNumber = "";
                byte deviceType = 0;
                string SWversion = "";


                // The first hydraulic frame of this session sets the target grade unconditionally.
                IsFirstTargetElevationSet = true;

                // The device type and transport info read here decide the legalization value,
                // which values are mirrored below and the device-type option.
                MyBasicRemote.GetDeviceInformation(ref rServerResponse, ref deviceType, ref transportInfo, ref serialNumber);
                MyParaControl.GetSWFWVersion(out SWversion, out serialNumber);

                // The handler is attached before RequestControl so that the reply is not missed.
                // MyControlAllowedState is written directly, without raising
                // ControlAllowedStateChanged.
                MyBasicRemote.ControlAllowedChanged += MyBasicRemote_ControlAllowedChanged;
                MyControlAllowedState = Control.ControlAllowedState.NotAllowed;
                if(OptionsManagement.GetInstance.IsParaControl(true))
                {
                    ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001, typeof(OptionString))).Value = SWversion;
                }
                int para1 = 0;
                int para2 = 0;

                // The remote software version must match OptionsManagement.SoftwareVersion
                // exactly. On a mismatch the device is disposed, errorMessage is set to InvalidMSR
                // and InvalidSWVersion is raised with the second output of GetSWFWVersion.
                if (!OptionsManagement.SoftwareVersion.Equals(SWversion))
                {
                    try
                    {
                        lock (this)
                        {
                            if (MyDevice != null)
                            {
                                MyDevice.DisposeDevice();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    lock (this)
                    {
                        MyDevice = null;
                    }

                    errorMessage = GUI.Common.GuiHelper.GetString("InvalidMSR");
                    InTryConnect = false;
                    if (InvalidSWVersion != null)
                    {
                        InvalidSWVersion(this, new InvalidPC6UTVersionEventArgs(serialNumber));
                    }

                   
                    return false;
                }
                // Computes the same challenge answer as UpdateOnlyRemote; the arithmetic must stay
                // identical in both places.
                MyParaControl.GetChallenge(OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Remote, out para1);

                MyBasicRemote.SetEventMask("111111");

                for (int i = 0; i < transportInfo.ToCharArray().Length; i++)
                {
                    para2 = para2 + transportInfo.ToCharArray()[i];
                }

                if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Remote)
                {
                    para2 = para2 + 2585324;
                    para2 = para2 + (para1 / 3);
                }
                else
                {
                    para2 = para2 + 4587324;
                    para2 = para2 + para1;
                }
                para2 = para2.GetHashCode();
                MyParaControl.LegalizeParaControl(para2);
                // Pending is set before the request, as in UpdateOnlyRemote. Because InTryConnect
                // is still true, a refusal here only updates the state and does not dispose the
                // device.
                lock (this)
                {
                    ControlAllowedState = Control.ControlAllowedState.Pending;
                    MyBasicRemote.RequestControl("");
                }
                // Waits up to 60 s with 250 ms steps. Unlike UpdateOnlyRemote it does not reset
                // the failsafe while waiting.
                int l = 0;
                while (l < 240)
                {
                    l++;
                    Thread.Sleep(250);
                    if (ControlAllowedState == Control.ControlAllowedState.Allowed || ControlAllowedState == Control.ControlAllowedState.NotAllowed)
                    {
                        break;
                    }
                    if (MyAbortConnect)
                    {

                        ControlAllowedState = Control.ControlAllowedState.NotAllowed;
                        break;
                    }
                }
                DateTime StartFailsafeCounter = DateTime.Now;
                // Any state other than Allowed, including Pending after the timeout, disposes the
                // device and fails with an empty errorMessage.
                if (ControlAllowedState != Control.ControlAllowedState.Allowed)
                {
                    try
                    {
                        lock (this)
                        {
                            if (MyDevice != null)
                            {
                                MyDevice.DisposeDevice();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    lock (this)
                    {
                        MyDevice = null;
                    }
                    InTryConnect = false;
                    return false;
                }

                // The remote is told it is not ready while the subscriptions below are set up. It
                // is told it is ready only after the failsafe thread is running.
                MyParaControl.ParaControlReady(false);
                
                // From here on each value follows one pattern: hook the change event, then call
                // the handler with the current value so that local state is seeded before any
                // change arrives.
                MyParaControl.NewHeartRateValueChanged += MyParaControl_NewHeartRateValueChanged;
                NewPC6HR?.Invoke(HeartRate.SingleHeartRate.FromParaControlString(MyParaControl.NewHeartRateValue));
               
                // A DeviceErrorException with code 999 ends the block without failing the
                // connection. The remaining lines of that block are then skipped, for example the
                // target-elevation hook when reading ActualElevation fails.
                try
                {
                    if (deviceType != 4)
                    {
                        MyBasicRemote.ActualElevationChanged += MyBasicRemote_ActualElevationChanged;
                        MyBasicRemote_ActualElevationChanged(MyBasicRemote.ActualElevation);
                        MyBasicRemote.TargetElevationChanged += MyBasicRemote_TargetElevationChanged;
                        MyBasicRemote_TargetElevationChanged(MyBasicRemote.TargetElevation);
                    }
                }
                catch (DeviceErrorException ex)  when (ex.DeviceErrorCode== 999)
                {                    
                }

                // Actual speed changes are hooked for every device type, but for type 4 no current
                // value is seeded.
                MyBasicRemote.ActualSpeedChanged += MyBasicRemote_ActualSpeedChanged;

                try
                {
                    if (deviceType != 4)
                    {
                        MyBasicRemote_ActualSpeedChanged(MyBasicRemote.ActualSpeed);
                        MyParaControl.DisplayMeasuredSpeedChanged += MyParaControl_DisplayMeasuredSpeedChanged;
                        MyParaControl_DisplayMeasuredSpeedChanged(MyParaControl.DisplayMeasuredSpeed);
                    }
                    // The motor brake is mirrored for every device type, including type 4.
                    MyParaControl.MotorBrakeChanged += MyParaControl_MotorBrakeChanged;
                    MyParaControl_MotorBrakeChanged(MyParaControl.MotorBrake);
                    if (deviceType != 4)
                    {
                        MyBasicRemote.TargetSpeedChanged += MyBasicRemote_TargetSpeedChanged;
                        MyBasicRemote_TargetSpeedChanged(MyBasicRemote.TargetSpeed);

                        MyParaControl.FiStateValueChanged += MyParaControlService_FiStateChanged;
                        MyParaControlService_FiStateChanged(MyParaControl.FiState);
                        MyParaControl.CurrentElevationStateValueChanged += MyParaControl_CurrentElevationStateValueChanged;
                        MyParaControl_CurrentElevationStateValueChanged(MyParaControl.CurrentElevationState);
                        MyParaControl.CurrentDriveStateValueChanged += MyParaControl_CurrentDriveStateValueChanged;
                        MyParaControl_CurrentDriveStateValueChanged(MyParaControl.CurrentDriveState);
                    }
                }
                catch (DeviceErrorException ex) when (ex.DeviceErrorCode==999)
                {
                }

                // Workout info is seeded. Workout records and option changes are only hooked, so
                // values that exist before the connect are not replayed here.
                MyParaControl.WorkoutInfoChanged += MyParaControl_WorkoutInfoChanged;
                MyParaControl_WorkoutInfoChanged(MyParaControl.WorkoutInfo);

                MyParaControl.WorkoutRecordChanged += MyParaControl_WorkoutRecordChanged;
                MyParaControl.OptionsChanged += MyParaControl_OptionsChanged;

                // Factory options are imported on a pool thread by the handler, so this seeding
                // call does not wait for the import.
                MyParaControl.FactoryOptionsChanged += MyParaControl_FactoryOptionsChanged;
                MyParaControl_FactoryOptionsChanged(MyParaControl.FactoryOptions);

                MyParaControl.HeartRateAvailableChanged += MyParaControl_HeartRateAvailableChanged;
                MyParaControl_HeartRateAvailableChanged(MyParaControl.HeartRateAvailable);
                MyParaControl.HeartRateSendersChanged += MyParaControl_HeartRateSendersChanged;
                MyParaControl_HeartRateSendersChanged(MyParaControl.HeartRateSenders);

                MyParaControl.BeepValueChanged += MyParaControl_BeepValueChanged;
                MyParaControl.PowerStateValueChanged += MyParaControl_PowerStateValueChanged;
                MyParaControl_PowerStateValueChanged(MyParaControl.PowerState);
                MyParaControl.ElevatorStateChanged += MyParaControl_ElevatorStateChanged;
                MyParaControl_ElevatorStateChanged(MyParaControl.ElevatorState);
               
                try
                {
                    // Only the hook is attempted. No current hydraulic value is seeded, and code
                    // 999 is tolerated.
                    MyParaControl.HydraulicOptionsValueChanged += MyParaControl_HydraulicOptionsValueChanged;
                }
                catch (DeviceErrorException ex)when (ex.DeviceErrorCode == 999)
                {

                }

                MyParaControl.ChangeableDisplayValueChanged += MyParaControl_ChangeableDisplayValueChanged;

                MyParaControl.ShutdownValueChanged += MyParaControl_ShutdownValueChanged;

                MyParaControl.SummaryTimeoutRunningChanged += MyParaControl_SummaryTimeoutRunningChanged;
                MyParaControl_SummaryTimeoutRunningChanged(MyParaControl.SummaryTimeoutRunning);

                // Both perturbation state events are hooked, but only the perturbation state is
                // seeded; the high-acceleration state stays as it is until its first change.
                MyParaControl.PerturbationStateValueChanged += MyParaControl_PerturbationStateValueChanged;
                MyParaControl.HighAccelerationStateValueChanged += MyParaControl_HighAccelerationStateValueChanged;
                MyParaControl_PerturbationStateValueChanged(MyParaControl.PerturbationState);

                MyParaControl.NFCAvailableValueChanged += MyParaControl_NFCAvailableValueChanged;
                MyParaControl_NFCAvailableValueChanged(MyParaControl.NFCAvailable);

                MyParaControl.CurrentRFIDValueChanged += MyParaControl_CurrentRFIDValueChanged;
                MyParaControl_CurrentRFIDValueChanged(MyParaControl.CurrentRFID);


                MyPertubation.ProfileRunningChanged += MyPertubation_ProfileRunningChanged;
                MyPertubation_ProfileRunningChanged(MyPertubation.ProfileRunning);


                MyParaControl.RatingScaleValueChanged += MyParaControl_RatingScaleValueChanged;


                

                // Imports the remote's options as a whole. The boolean flags pass straight through
                // to ImportOptions.
                OptionsManagement.GetInstance.ImportOptions(MyParaControl.Options, true, true, false, false, false, true, out _, null);


                string records;
                MyParaControl.GetAllRecords(out records);
                // Maps the remote device type to the option value: type 4 becomes 1, type 1
                // becomes 2, and any other type keeps 3 if the option is already 3, otherwise 0.
                // For example, type 0 with the option at 3 stays 3.
                OptionsManagement.GetInstance.SetDeviceTypeOption(deviceType == 4 ? 1 : deviceType == 1 ? 2 : OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_DeviceType_987) == 3 ? 3 : 0);
                Recording.WorkoutRecording.GetInstance.AddRecordsFromTerminal(records);

                MyParaControl.CountdownInfoChanged += MyParaControl_CountdownInfoChanged;

                MyParaControl.ErrorsChanged += MyParaControl_ErrorsChanged;
                MyParaControl_ErrorsChanged(MyParaControl.Errors);

                MyParaControl.CurrentHRSenderAddressChanged += MyParaControl_CurrentHRSenderAddressChanged;
                MyParaControl_CurrentHRSenderAddressChanged(MyParaControl.CurrentHRSenderAddress);

                MyParaControl.UKKResultChanged += MyParaControl_UKKResultChanged;
                MyParaControl_UKKResultChanged(MyParaControl.UKKResult);

                // The elevation system state is mirrored from the remote only for device type 0.
                // For other types it changes through SetNewHydraulicPC6Values or the reference
                // handler.
                if (deviceType == 0)
                {

                    MyParaControl.ElevationSystemStateValueChanged += MyParaControl_ElevationSystemStateValueChanged;
                    MyParaControl_ElevationSystemStateValueChanged(MyParaControl.ElevationSystemState);
                }

                MyParaControl.UpdateProgressChanged += MyParaControl_UpdateProgressChanged;

                

                MyParaControl.UserDataChanged += MyParaControl_UserDataChanged;


                MyParaControl.DeviceLockedValueChanged += MyParaControl_DeviceLockedValueChanged;
                MyParaControl_DeviceLockedValueChanged(MyParaControl.DeviceLocked);


                MyParaControl.PDFCreatedValueChanged += MyParaControl_PDFCreatedValueChanged;
                MyParaControl_PDFCreatedValueChanged(MyParaControl.PDFCreated);

                // Any failure while mirroring position control is ignored, so a unit without it
                // still connects.
                try
                {
                    MyParaControl.PositionControlPositionChanged += MyParaControl_PositionControlPositionChanged;
                    MyParaControl_PositionControlPositionChanged(MyParaControl.PositionControlPosition);
                    MyParaControl.PositionControlSettingsChanged += MyParaControl_PositionControlSettingsChanged;
                    MyParaControl_PositionControlSettingsChanged(MyParaControl.PositionControlSettings);
                }
                catch (Exception)
                {
                }

               
                // setting owner logo
                byte logoState = 1;
                // The owner logo arrives in chunks. Each GetFile call appends its data, including
                // the data from the final call that returns state 2. State 9 or an exception stops
                // the loop. Only a loop that ended with state 2 writes the file; otherwise the
                // owner logo is cleared.
                List<byte> logo = new List<byte>();
                if (!Directory.Exists(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation")))
                {
                    Directory.CreateDirectory(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation"));
                }
                try
                {
                    while (logoState != 2)
                    {
                        MyParaControl.GetFile((byte)coscomParaControl_Service_DeviceImplementation.FileTypeEnum.OWNERLOGO, out byte[] data, out logoState);
                        if (logoState == 9)
                        {
                            break;
                        }
                        logo.AddRange(data);
                    }
                }
                catch (Exception)
                {

                }
                if (logoState == 2)
                {
                    File.WriteAllBytes(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.OwnerLogoFileName), logo.ToArray());
                    PersonalisationSettings.SetOwnerLogo(false);
                }
                else
                {
                    PersonalisationSettings.ClearOwnerLogo();
                }

                // The report logo uses the same chunk loop, and on success it only writes the
                // file, without the SetOwner call that the owner logo gets.
                logoState = 1;
                List<byte> ReportLogo = new List<byte>();
                try
                {
                    while (logoState != 2)
                    {
                        MyParaControl.GetFile((byte)coscomParaControl_Service_DeviceImplementation.FileTypeEnum.OWNERREPORTLOGO, out byte[] data, out logoState);
                        if (logoState == 9)
                        {
                            break;
                        }
                        ReportLogo.AddRange(data);
                    }
                }
                catch (Exception)
                {

                }
                if (logoState == 2)
                {
                    File.WriteAllBytes(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.ReportLogoFileName), ReportLogo.ToArray());
                }
                else
                {
                    PersonalisationSettings.ClearOwnerReportLogo();
                }


               // The screensaver is downloaded only for the Remote para-control type. For other
               // types the existing local screensaver is left unchanged.
               if(OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Remote)
               {
                    // setting owner screensaver
                    logoState = 1;
                    List<byte> saver = new List<byte>();
                    try
                    {
                        while (logoState != 2)
                        {
                            MyParaControl.GetFile((byte)coscomParaControl_Service_DeviceImplementation.FileTypeEnum.OWNERSCREENSAVER, out byte[] data, out logoState);
                            if (logoState == 9)
                            {
                                break;
                            }
                            saver.AddRange(data);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    if (logoState == 2)
                    {
                        File.WriteAllBytes(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.OwnerScreensaverFileName), saver.ToArray());
                        PersonalisationSettings.SetOwnerScreenSaver(false);
                    }
                    else
                    {
                        PersonalisationSettings.ClearOwnerScreenSaver();
                    }
               }
                

               
                // For device type 4, the HBS side is handed the para control service and the
                // transport info.
                if (deviceType == 4)
                {
                    HBSRemote.GetInstance.SetParaControlService(MyParaControl, transportInfo);
                }
                // The worker and debounce tasks start only now, so commands queued during setup
                // wait until this point.
                StartDoThings();

                if(MSRMini.GetInstance.IsOnline)
                {
                    // MSR Mini connected before... send eStop and Quickstop to device
                    MyParaControl.QuickStops = MSRMini.GetInstance.CurrentQuickStopAndEStop.GetStateAsString();
                }
                // The hook is attached after the MSRMini state has been pushed, so the seeding
                // call reflects the remote's state after that push.
                MyParaControl.EAndQuickStopsChanged += MyParaControl_EAndQuickStopsChanged;
                MyParaControl_EAndQuickStopsChanged(MyParaControl.EAndQuickStops);


                // Loads the full profile list first and hooks ProfileAdded afterwards, so profiles
                // announced later update the list that was just loaded.
                GetUserProfiles();
                MyParaControl.ProfileAdded += MyParaControl_ProfileAdded;
                bool firstResetDone = false;

              

                // Resets the failsafe about every 500 ms while control is allowed. For example, a
                // 120 ms call is followed by a 380 ms sleep. A cycle longer than 650 ms is logged.
                // The loop has no exit, so it ends only when an exception occurs, such as
                // MyBasicRemote being set to null.
                Thread t = new Thread(() =>
                {
                    try
                    {
                        // Set as soon as the thread starts, before the first reset, so the wait
                        // below only confirms that the thread is running.
                        firstResetDone = true;

                        long lastMS = (long)DateTime.Now.Subtract(StartFailsafeCounter).TotalMilliseconds;
                        DateTime s = DateTime.MinValue;

                        while (true)
                        {
                            s = DateTime.Now;
                            if (ControlAllowedState == Control.ControlAllowedState.Allowed)
                            {
                                MyBasicRemote.ResetFailsafe();
                            }
                            double muss = 500 - DateTime.Now.Subtract(s).TotalMilliseconds;
                            if (muss > 0)
                            {
                                Thread.Sleep((int)muss);
                            }
                            double dif = DateTime.Now.Subtract(s).TotalMilliseconds;
                            if (dif > 650)
                            {
                                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Failsafe slept to long: " + dif.ToString() + ", sleep time: " + muss + ", control state: " + ControlAllowedState);
                            }


                        }
                    }
                    catch (Exception)
                    {
                        firstResetDone = true;
                    }
                })
                { Priority = ThreadPriority.AboveNormal };
                t.Start();
                // Blocks the connecting thread in 100 ms steps until the failsafe thread has
                // started.
                while (!firstResetDone)
                {

                    Thread.Sleep(100);
                }
                // Readiness is signalled to the remote first, then ConnectionChanged(true) tells
                // local listeners that the session is up.
                MyParaControl.ParaControlReady(true);
                if (ConnectionChanged != null)
                {
                    ConnectionChanged(this, new ConnectionChangedEventArgs(true));
                }
            }
            catch (Exception e)
            {
                // Any failure during setup disposes the device, sets errorMessage and logs it,
                // nulls MyDevice and raises ConnectionChanged(false). The service references are
                // not cleared here.
                try
                {
                    lock (this)
                    {
                        if (MyDevice != null)
                        {
                            MyDevice.DisposeDevice();
                        }
                    }
                    errorMessage = GUI.Common.GuiHelper.GetString("Error") + ": " + e.Message;
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error connect: " + e.Message + e.StackTrace);
                }
                catch (Exception ex)
                {
                }
                lock (this)
                {
                    MyDevice = null;
                }
                if (ConnectionChanged != null)
                {
                    ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                }
                InTryConnect = false;
                return false;
            }
            InTryConnect = false;
            return true;
        }

        /// <summary>
        /// Maps the remote byte: 2 is Allowed, 1 is RequestPending, and any other value is
        /// NotAllowed. The -99 and true arguments are passed through as they stand.
        /// </summary>
        private void MyParaControl_HighAccelerationStateValueChanged(byte state)
        {
            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.PerturbationStateEnum enumState;
            if (state == 2)
            {
                enumState = MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.PerturbationStateEnum.Allowed;
            }
            else if (state == 1)
            {
                enumState = MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.PerturbationStateEnum.RequestPending;
            }
            else
            {
                enumState = MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.PerturbationStateEnum.NotAllowed;
            }
            Perturbation.Instance.SetHighAccelerationState(enumState, -99, true);
        }

        /// <summary>
        /// Casts the byte straight to ElevatorStateEnum. Exceptions thrown by subscribers are
        /// swallowed so that they do not reach the service's event thread.
        /// </summary>
        private void MyParaControl_ElevatorStateChanged(byte newvalue)
        {
            try
            {
                ElevatorStateChanged?.Invoke(this, new ElevatorStateEventArgs((ElevatorStateEnum)newvalue));
            }
            catch (Exception)
            {
            }
        }

        public event EventHandler<ElevatorStateEventArgs> ElevatorStateChanged;

        /// <summary>
        /// Adds a profile the remote announced. A profile with the same ID replaces the existing
        /// one by removing it and adding the new one at the end, so the list order changes. Empty
        /// strings and parse errors are ignored.
        /// </summary>
        private void MyParaControl_ProfileAdded(string profile)
        {
            try
            {
                if (profile != "")
                {
                    BasicProfile newProfile = BasicProfile.LoadFromText(profile, false, true);
                    BasicProfile found = null;
                    foreach (BasicProfile p in ProfileManagement.Instance.AvailableUserProfilesMainTerminal)
                    {
                        if (p.ID == newProfile.ID)
                        {
                            found = p;
                            break;
                        }
                    }
                    if (found != null)
                    {
                        ProfileManagement.Instance.AvailableUserProfilesMainTerminal.Remove(found);
                    }
                    ProfileManagement.Instance.AvailableUserProfilesMainTerminal.Add(newProfile);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// This needs an open session, because MyParaControl is called without a null check. The
        /// result is the remote's success flag.
        /// </summary>
        public bool AddUserProfileToMainTerminal(string profile)
        {
            bool b;
            MyParaControl.AddUserProfile(profile, out b);
            return b;
        }

        /// <summary>
        /// Deletes on the remote only. The local list is not changed here, and errors are ignored.
        /// </summary>
        public void DeleteUserProfileOnMainTerminal(uint id)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.DeleteUserProfile(id);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds the list by calling GetUserProfile until it returns an empty string. profile is
        /// cleared before each call, so no session or an exception also yields "" and ends the loop
        /// instead of repeating the last profile.
        /// </summary>
        private void GetUserProfiles()
        {
            ProfileManagement.Instance.AvailableUserProfilesMainTerminal.Clear();
            string profile = "";
            do
            {

                try
                {
                    profile = "";
                    if (MyParaControl != null)
                    {
                        MyParaControl.GetUserProfile(out profile);
                        if (profile != "")
                        {
                            ProfileManagement.Instance.AvailableUserProfilesMainTerminal.Add(BasicProfile.LoadFromText(profile, false, true));
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            while (profile != "");
        }
        private void MyParaControl_PositionControlSettingsChanged(string newValue)
        {
            var split = newValue.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            MCU_VI.Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsString = split[0];
            MCU_VI.Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.ApplyCosom(split[1]);
            if (split.Length > 2)
            {
                PositionControl.Instance.SetInitWarning(split[2] == "1", false);
            }
        }
        /// <summary>
        /// Passes the remote position straight to PositionControl.
        /// </summary>
        private void MyParaControl_PositionControlPositionChanged(double newValue)
        {
            PositionControl.Instance.SetPosition(newValue);
        }
        /// <summary>
        /// Expects three ';'-separated integers. Field 1 is cast to the Scale enum, and fields 0
        /// and 2 are passed as the other two RatingValue constructor arguments. Missing fields or
        /// non-numbers throw.
        /// </summary>
        private void MyParaControl_RatingScaleValueChanged(string newvalue)
        {
            string[] split = newvalue.Split(new[] { ';' });
            Recording.RatingScale.Instance.AddPC6Point(new Recording.RatingValue((Recording.RatingScale.Scale)int.Parse(split[1]), int.Parse(split[0]), int.Parse(split[2])), false);
        }
        public event EventHandler<SpeedValueEventArgs> DisplayMeasuredSpeedChanged;
        /// <summary>
        /// The remote reports m/s. The value is stored and then raised as
        /// DisplayMeasuredSpeedChanged.
        /// </summary>
        private void MyParaControl_DisplayMeasuredSpeedChanged(double newValue)
        {
            MyDisplayMeasuredSpeed = new SpeedValue(newValue, SpeedValue.UnitType.ms);
            if (DisplayMeasuredSpeedChanged != null)
            {
                DisplayMeasuredSpeedChanged(this, new SpeedValueEventArgs(MyDisplayMeasuredSpeed));
            }
        }
        /// <summary>
        /// Passes the remote perturbation profile's running flag to Perturbation with the -33
        /// argument as it stands.
        /// </summary>
        private void MyPertubation_ProfileRunningChanged(bool newValue)
        {
            Perturbation.Instance.SetIsRunning(-33, newValue);

        }


        /// <summary>
        /// Updates the shared MotorBrakeSeconds object in place and raises MotorBrakeChanged with
        /// that same object.
        /// </summary>
        private void MyParaControl_MotorBrakeChanged(uint newValue)
        {
            MotorBrakeSeconds.SetState(newValue);
            if (MotorBrakeChanged != null)
            {
                MotorBrakeChanged(this, new MotorBrakeEventArgs(MotorBrakeSeconds));
            }
        }


        /// <summary>
        /// An RFID read on the remote becomes the training server's external ID.
        /// </summary>
        private void MyParaControl_CurrentRFIDValueChanged(string rfid)
        {
            Communication.Protocols.TrainingsServer.TrainingsServerManagement.GetInstance.SetNewExternalID(rfid);
        }

        /// <summary>
        /// The local NFC reader's IsOpen follows the remote's availability flag.
        /// </summary>
        private void MyParaControl_NFCAvailableValueChanged(bool available)
        {
            Communication.NFC.NFC.Instance.IsOpen = available;
        }

        /// <summary>
        /// Uses the same byte mapping as the high-acceleration handler: 2 is Allowed, 1 is
        /// RequestPending, and anything else is NotAllowed.
        /// </summary>
        private void MyParaControl_PerturbationStateValueChanged(byte state)
        {
            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.PerturbationStateEnum enumState;
            if(state==2)
            {
                enumState = Perturbation.PerturbationStateEnum.Allowed;
            }
            else if(state==1)
            {
                enumState = Perturbation.PerturbationStateEnum.RequestPending;
            }
            else
            {
                enumState = Perturbation.PerturbationStateEnum.NotAllowed;
            }
            Perturbation.Instance.SetPerturbationState(enumState, -99, true);
        }

        /// <summary>
        /// Parses the same format as SetPDFCreated: progress from the third character on, and
        /// created when the string starts with "1".
        /// </summary>
        private void MyParaControl_PDFCreatedValueChanged(string created)
        {
            Print.Instance.SetPrintProgress(byte.Parse(created.Substring(2)));
            Print.Instance.PDFCreated = created.StartsWith("1");
        }

        /// <summary>
        /// A value of 0 is ignored. Any other value plays a local beep of that many milliseconds.
        /// </summary>
        private void MyParaControl_BeepValueChanged(uint ms)
        {
            if (ms != 0)
            {
                Sounds.Instance.Beep((int)ms, true, false);
            }
        }

        /// <summary>
        /// Passes the remote's result string to the UKK test for parsing.
        /// </summary>
        private void MyParaControl_UKKResultChanged(string uKKResult)
        {
            Test_UKK.GetInstance.FromPC6String(uKKResult);
        }

        /// <summary>
        /// Mirrors the remote's lock flag. It is public and writable, so the remote event is the
        /// value's source only if nothing else writes to it.
        /// </summary>
        public bool DeviceLocked = false;

        public event EventHandler DeviceLockedChanged;
        private void MyParaControl_DeviceLockedValueChanged(bool locked)
        {
            DeviceLocked = locked;
            DeviceLockedChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The import runs on a pool thread, so the service's event thread does not wait for it.
        /// When several changes arrive close together, their imports may overlap.
        /// </summary>
        private void MyParaControl_FactoryOptionsChanged(string newValue)
        {

            Task.Run(() =>
            {
                OptionsManagement.GetInstance.ImportOptions(newValue, true, true, false, true, false, true, out bool _, null);
            });


        }


        /// <summary>
        /// The byte is cast straight to FIState. The property setter logs it and raises
        /// FIStateChanged.
        /// </summary>
        private void MyParaControlService_FiStateChanged(byte newValue)
        {
            CurrentFIState = (FIState)newValue;
        }


        /// <summary>
        /// The remote's user data string replaces the current local user data.
        /// </summary>
        private void MyParaControl_UserDataChanged(string userData)
        {
            DisplayOptionsManagement.GetInstance.CurrentUserData.SetFromXDOP(userData);
        }

        /// <summary>
        /// Only the change to not running triggers the local Summary screen's
        /// SetTimeouttimerDisabled call. A change to running is ignored.
        /// </summary>
        private void MyParaControl_SummaryTimeoutRunningChanged(bool isRunning)
        {
            if (!isRunning)
            {
                // CP6 summary timeout is no longer running. Restart local timer
                MCU_VI.GUI.Screens.Summary.Summary.Instance.SetTimeouttimerDisabled();
            }
        }

        /// <summary>
        /// Writes the flag directly, so it needs a session. Any failure is swallowed without
        /// raising an error.
        /// </summary>
        public void Update_SummaryTimeoutDisabledChanged()
        {
            // PCCP6 disabled the reset chute timeout
            try
            {
                MyParaControl.SummaryTimeoutRunning = false;
            }
            catch (Exception)
            {
            }
        }

        public event EventHandler<ControlAllowedStateEventArgs> ControlAllowedStateChanged;


        /// <summary>
        /// Every assignment raises ControlAllowedStateChanged, including repeats of the same value.
        /// </summary>
        public Control.ControlAllowedState ControlAllowedState
        {
            get
            {
                return MyControlAllowedState;
            }
            set
            {
                MyControlAllowedState = value;
                if (ControlAllowedStateChanged != null)
                {
                    ControlAllowedStateChanged(this, new ControlAllowedStateEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Mirrors the remote's control state. A value of 2 outside a connect attempt raises E160,
        /// sets Abort and disposes the device. MyBasicRemote and MyParaControl are left set, and
        /// IsOnline turns false because MyDevice is now null.
        /// </summary>
        private void MyBasicRemote_ControlAllowedChanged(byte newValue)
        {
            lock (this)
            {
                ControlAllowedState = (Control.ControlAllowedState)newValue;
            }
            if (newValue == 2)
            {
                // control by remote was canceled from device (usually by pressing the stop button)               

                if (InTryConnect)
                {
                    // trying to connect or getting control -> do nothing
                    return;
                }

                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true);

                lock (this)
                {
                    if (MyDevice != null)
                    {
                        Abort = true;
                        MyDevice.ConnectionStatus.ConnectionStatusFlagChanged -= ConnectionStatus_ConnectionStatusFlagChanged;
                        MyDevice.DisposeDevice();
                        MyDevice = null;
                    }
                }
            }
        }

        private bool MyIncompatibelMSRVersion;
        private bool MyIncompatibelFiVersion;
        /// <summary>
        /// Starts as NotAllowed, so the failsafe thread does nothing until control is granted.
        /// </summary>
        Control.ControlAllowedState MyControlAllowedState = Control.ControlAllowedState.NotAllowed;
        public string PortToConnect = "COM33";
        /// <summary>
        /// Ensures that TryConnect hooks Perturbation.IsRunningChanged only once per process.
        /// </summary>
        private bool FirstConnect = true;

        /// <summary>
        /// For a para control in UT mode it restarts MSRMini, ignoring errors, and raises Shutdown
        /// with the restart flag. In every other mode it only raises TreadmillWillShutdown.
        /// </summary>
        private void MyParaControl_ShutdownValueChanged(bool restart)
        {
            if (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT)
            {
                try
                {
                    MSRMini.GetInstance.Restart(restart);
                }
                catch (Exception)
                {
                }
                if (Shutdown != null)
                {
                    Shutdown(this, new ShutdownEventArgs(restart));
                }
            }
            else
            {
                TreadmillWillShutdown?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The first ';' field selects the display: 0 for left, 1 for middle, 2 for right. The
        /// whole string, including that field, is passed on, and other indexes are ignored.
        /// </summary>
        private void MyParaControl_ChangeableDisplayValueChanged(string newValue)
        {
            string[] split = newValue.Split(new[] { ';' });
            int display = int.Parse(split[0]);
            if (display == 0)
            {
                GUI.Controls.ChangeableDisplay.Left.SetPC6Sync(newValue);
            }
            if (display == 1)
            {
                GUI.Controls.ChangeableDisplay.Middle.SetPC6Sync(newValue);
            }
            if (display == 2)
            {
                GUI.Controls.ChangeableDisplay.Right.SetPC6Sync(newValue);
            }

        }
        /// <summary>
        /// The raw hydraulic option bytes are passed to HydraulicManagement unchanged.
        /// </summary>
        private void MyParaControl_HydraulicOptionsValueChanged(byte[] newValue)
        {
            HydraulicManagement.Instance.SetPC6Sync(newValue);
        }


        /// <summary>
        /// Casts the byte straight to PowerStateEventArgs.StateEnum. CurrentPowerState still
        /// reports AllOn.
        /// </summary>
        private void MyParaControl_PowerStateValueChanged(byte state)
        {
            if (PowerStateChanged != null)
            {
                PowerStateChanged(this, new PowerStateEventArgs((PowerStateEventArgs.StateEnum)state));
            }
        }

        /// <summary>
        /// Assigning the property raises ElevationSystemStateChanged each time the remote reports.
        /// </summary>
        private void MyParaControl_ElevationSystemStateValueChanged(byte state)
        {
            CurrentElevationSystemState = (ElevationSystemState)state;
        }

        /// <summary>
        /// The shared elevation state object parses the remote's string in place.
        /// </summary>
        private void MyParaControl_CurrentElevationStateValueChanged(string newValue)
        {
            SystemStateElevation.UpdateSystemStateForPC6(newValue);
        }

        /// <summary>
        /// The shared drive state object parses the remote's string in place.
        /// </summary>
        private void MyParaControl_CurrentDriveStateValueChanged(string newValue)
        {
            SystemStateSpeed.UpdateSystemStateForPC6(newValue);
        }

        public event EventHandler<HRSenderAddressChanged> CurrentHRSenderAddressChanged;
        /// <summary>
        /// Carries the address string from the remote unchanged.
        /// </summary>
        public class HRSenderAddressChanged:EventArgs
        {            
            public string Address;
            public HRSenderAddressChanged(string address)
            {
                Address = address;
            }

        }

        public event EventHandler<NewTargetEventArgs> NewTarget;
        private void MyParaControl_CurrentHRSenderAddressChanged(string newValue)
        {
            CurrentHRSenderAddressChanged?.Invoke(this, new HRSenderAddressChanged(newValue));
        }

        /// <summary>
        /// Delegate for heart-rate samples decoded from the remote's string.
        /// </summary>
        public delegate void NewHR(HeartRate.SingleHeartRate s);
        public event NewHR NewPC6HR;
        /// <summary>
        /// Decodes each heart-rate string and raises NewPC6HR. TryConnect invokes the event once
        /// directly with the current value.
        /// </summary>
        private void MyParaControl_NewHeartRateValueChanged(string newValue)
        {
            NewPC6HR?.Invoke(HeartRate.SingleHeartRate.FromParaControlString(newValue));
        }
        public event EventHandler FIStateChanged;
        private void MyParaControl_HeartRateSendersChanged(string newValue)
        {
            HeartRate.HeartRateManager.Instance.SetNewHeartRateSenders(newValue);
        }



        private void MyParaControl_HeartRateAvailableChanged(bool noOfBytes)
        {
            HeartRate.HeartRateManager.Instance.SetHeartRateAvailable(noOfBytes);
        }

        /// <summary>
        /// Sends one setting and value pair. With no session, or on failure, nothing happens and no
        /// error is raised.
        /// </summary>
        public void SetPostionControl(byte setting, byte value)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.SetPositionControl(setting, value);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes the address to the remote directly. A failure raises E160.
        /// </summary>
        public void Update_CurrentHRSenderAddress(string address)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.CurrentHRSenderAddress = address;
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Updates the shared qs object and raises EmergencyStopChanged only when
        /// SetStateFromString returns true, passing that same qs instance each time.
        /// </summary>
        private void MyParaControl_EAndQuickStopsChanged(string newValue)
        {
            if (qs.SetStateFromString(newValue))
            {
                EmergencyStopChanged?.Invoke(this, new QuickStopsEventArgs(qs));
            }
        }

        public event OnChangeMCU6coscomV4ParaControlServiceUpdate UpdateProgressChanged;

        /// <summary>
        /// Passes the remote's progress string through unchanged.
        /// </summary>
        private void MyParaControl_UpdateProgressChanged(string noOfBytes)
        {
            UpdateProgressChanged?.Invoke(noOfBytes);
        }

        /// <summary>
        /// The remote's error list string replaces the local error state through
        /// SetErrorsFromString.
        /// </summary>
        private void MyParaControl_ErrorsChanged(string newValue)
        {
            ErrorManagement.GetInstance.SetErrorsFromString(newValue);
        }



        public event EventHandler<MessageEventArgs> ShowPopupMessageChanged;

        /// <summary>
        /// One marker value means the personalisation changed and only triggers a reload popup. Any
        /// other value is imported as options on a pool thread, and then FireOptionsChangedFromPC6
        /// reports whether anything changed.
        /// </summary>
        private void MyParaControl_OptionsChanged(string newValue)
        {
            if (newValue == PersonalisationSettings.PC6PersonalisationChanged)
            {
                ShowPopupMessageChanged?.Invoke(this, new MessageEventArgs(GUI.Common.GuiHelper.GetString("PersonalisationChangedReload")));
            }
            else
            {
                Task.Run(() =>
                {
                    bool changed;
                    OptionsManagement.GetInstance.ImportOptions(newValue, true, true, true, false, false, true, out changed, null);
                    OptionsManagement.GetInstance.FireOptionsChangedFromPC6(changed);
                });
            }
        }
        /// <summary>
        /// Passes the remote's countdown string to NewCountDownInfo subscribers unchanged.
        /// </summary>
        private void MyParaControl_CountdownInfoChanged(string newValue)
        {
            NewCountDownInfo?.Invoke(this, new CountDownInfoEventArgs(newValue));
        }

        /// <summary>
        /// Each record string from the remote is raised as NewWorkoutRecord without parsing.
        /// </summary>
        private void MyParaControl_WorkoutRecordChanged(string newValue)
        {
            NewWorkoutRecord?.Invoke(this, new WorkoutRecordEventArgs(newValue));

        }

        /// <summary>
        /// Stores the latest info string before raising the event, so handlers can read
        /// CurrentWorkoutInfo.
        /// </summary>
        private void MyParaControl_WorkoutInfoChanged(string newValue)
        {
            CurrentWorkoutInfo = newValue;
            WorkoutInfoChanged?.Invoke(this, new EventArgs());
        }


        public string CurrentWorkoutInfo = "";






        /// <summary>
        /// Keeps the parsed profile in b for the next PerturbationService_StartProfile call.
        /// MyPertubation is used without a null check, so this needs a session.
        /// </summary>
        public void PerturbationService_SetProfile(byte ProfileIndex, string Profile)
        {
            b = BasicProfile.LoadFromText(Profile, false, true);
            MyPertubation.SetProfile(ProfileIndex, Profile);
        }
        BasicProfile b = null;
        /// <summary>
        /// Hands b, the profile from the last SetProfile call, to the workout info before starting.
        /// If no profile was set, b is still null at this point.
        /// </summary>
        public void PerturbationService_StartProfile(short ProfileIndex)
        {
            try
            {
                if (MyPertubation != null)
                {
                    BasicControl.GetInstance.CurrentWorkoutInfo.SetProfile(b);
                    MyPertubation.StartProfile(ProfileIndex);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }

        }
        /// <summary>
        /// Stops the remote perturbation profile. A failure raises E160.
        /// </summary>
        public void StopRemotePerturbation()
        {
            try
            {
                if (MyPertubation != null)
                {
                    MyPertubation.StopProfile();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }

        }

        /// <summary>
        /// Returns the remote's ok flag. It returns false with no session or on an
        /// XDOPDeviceException, and other exceptions reach the caller.
        /// </summary>
        public bool PerturbationService_StartOwnProfile()
        {

            try
            {
                bool ok = false;
                if (MyParaControl != null)
                {
                    MyParaControl.SetPerturbationRunState(true, out ok);
                    return ok;
                }

            }
            catch (XDOPDeviceException ex)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// The parameter order (type, value, countdown) must match the SETNEWTARGET case, which
        /// unboxes the countdown as byte.
        /// </summary>
        internal void SetNewTarget(string type, string value, byte countdownSeconds)
        {

            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETNEWTARGET, new object[] { type, value, countdownSeconds }));
                Monitor.Pulse(MyActions);
            }
        }
        /// <summary>
        /// A failure raises E160 and does not retry.
        /// </summary>
        private void DoSetNewTarget(string type, string value, byte countdownSeconds)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.SetNewTarget(type, value, countdownSeconds);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// The goal string is queued unchanged and sent by DoSetRMGoal on the worker.
        /// </summary>
        public void SetRMGoal(string goal)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETRMGOAL, new object[] { goal }));
                Monitor.Pulse(MyActions);
            }
        }
        /// <summary>
        /// Public, but meant to run on the worker through the SETRMGOAL case.
        /// </summary>
        public void DoSetRMGoal(string goal)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.SetRMGoal(goal);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Setzt eine Hydraulik-option mit der Optionsnummer auf den angegebenen wert.
        /// </summary>
        public void SetHydraulicOption(UInt16 no, Int32 value)
        {
            // Runs synchronously, outside the queue. A failure raises E160.
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.SetHydraulicOption(no, value);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Time is cast to uint, and scale and point to byte. MyParaControl_RatingScaleValueChanged
        /// reads the reverse direction as a ';' string.
        /// </summary>
        public void AddRatingScaleVale(Logic.Recording.RatingValue v)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.AddRatingScaleValue((uint)v.Time, (byte)v.Scale, (byte)v.Point);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        /// <summary>
        /// The mode is sent by its enum name. The result is empty with no session or on failure,
        /// and a failure also raises E160.
        /// </summary>
        public string ConvertProfile(Logic.Recording.WorkoutRecording.ShowProfileMode mode)
        {
            try
            {
                string res = "";
                if (MyParaControl != null)
                {
                    MyParaControl.ConvertProfile(mode.ToString(), ref res);
                }
                return res;
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
            return "";
        }
        /// <summary>
        /// Returns the remote's factory options string, or empty with no session or on failure.
        /// </summary>
        public string GetFactorySettings()
        {
            try
            {
                if (MyParaControl != null)
                {
                    return MyParaControl.FactoryOptions;
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
            return "";
        }

        /// <summary>
        /// Always true, and the setter is ignored.
        /// </summary>
        public bool DeviceWakeUpCheckLock { get => true; set { } }

        public FIState CurrentFIState
        {
            get
            {
                return MyFiState;
            }
            // Every assignment logs and raises FIStateChanged, including repeats.
            set
            {
                MyFiState = value;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Fi state: " + value.ToString());
                FIStateChanged?.Invoke(this, new EventArgs());
            }
        }

        private FIState MyFiState;

        public SpeedValue DisplayMeasuredSpeed => MyDisplayMeasuredSpeed;

        /// <summary>
        /// These workout values are fixed at zero, and their setters are ignored.
        /// </summary>
        public EnergyValue CurrentEnergyConsumption { get => new EnergyValue(0); set { } }

        public double MET { get => 0; set { } }

        public DistanceValue Distance { get => new DistanceValue(0); set { } }

        public int Time { get => 0; set { } }

        public WeightValue Weight { get => new WeightValue(0); set { } }

        public double Height { get => 0; set { } }

        /// <summary>
        /// Always reports Stop for the control status.
        /// </summary>
        public Communication.Protocols.coscomv4_Service_DeviceImplementation.ControlStateEnum ControlStatus { get => Communication.Protocols.coscomv4_Service_DeviceImplementation.ControlStateEnum.Stop; }

        public ElevatorStateEnum ElevatorState { get => ElevatorStateEnum.STOPPED; set { } }

        /// <summary>
        /// Wakes the remote. The checkDevicelocked flag is not used, and a failure raises E160.
        /// </summary>
        public void WakeUp(bool checkDevicelocked)
        {
            try
            {
                if (MyParaControl != null)
                {
                    MyParaControl.WakeUp();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        #endregion
    }
}
