/*
 * Drives an MCU5 treadmill controller over XDOP as the single IMSRInterface instance. TryConnect
 * opens the serial or internal transport, binds seven services, checks the firmware version,
 * copies device limits into the options and starts the workers; DisposeDevice and the
 * connection-status handler tear them down. Public speed, elevation, key and beep calls only
 * append to the MyActions queue, and one worker, DoActionCommunication, runs them in order. Small
 * elevation changes are first held 600 ms in a one-slot debounce. A status thread, a failsafe
 * thread and a hydraulic reader poll the device until the shared Abort flag stops them, and an
 * active E160 counts as offline. Static members search serial ports for devices.
 */
using log4net;
using MCU_VI.GUI;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.Logic.Communication.Protocols.External;
using static MCU_VI.Logic.Communication.Protocols.coscomv4_Service_DeviceImplementation;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Service;
using static MCU_VI.Logic.Service.ErrorManagement;
using MCU_VI.Logic.Service.Hydraulic;
using MCU_VI.Logic.Service.Update;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using XDOP;
using XDOP.Core;
using XDOP.Core.Description;
using XDOP.Core.Exception;
using XDOP.Level2;
using XDOP.schemas_galdevia_org.device;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.HeartRate.BLED112;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.HeartRate.NRF;

namespace MCU_VI.Logic.Control.MSR.MCU5
{
    public class MSRMCU5 : IMSRInterface
    {
        #region Static Things

        /// <summary>
        /// Created lazily by Instance under LockMe. Because the constructor is private there is
        /// only one object, so its handlers on MSRMini, RemoteControl and GuiHelper and its
        /// heart-rate loop exist once per process.
        /// </summary>
        private static MSRMCU5 TheInstance = null;
        private static object LockMe = new Object();
        public static int CountMCU5ProtokollErrors = 0;

        /// <summary>
        /// Registers the device description and services 0 to 9 under the treadmill URN. With
        /// DescriptionCache.UseCache set in TryConnect and in the search, XDOP can then use these instead
        /// of reading them from the device.
        /// </summary>
        static MSRMCU5()
        {
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.DeviceDescription, 0, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.DeviceDescription);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 0, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.S0);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 1, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.S1);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 2, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.S2);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 3, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.S3);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 4, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.S4);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 5, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.S5);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 6, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.S6);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 7, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.S7);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 8, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.S8);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 9, "urn:schemas-galdevia-org:device:MCU5Treadmill:1", StaticMSRMCU5Texts.S9);
        }

        public static MSRMCU5 Instance
        {
            get
            {
                // Taking the lock on every read keeps two first callers from both running the
                // constructor, which would register every event handler and start the heart-rate
                // loop twice.
                lock (LockMe)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new MSRMCU5();
                    }
                }
                return TheInstance;
            }
        }

        /// <summary>
        /// Setzt den Istwert des Geschwindigkeitspaneel und die Zielgeschwindigkeit auf 0
        /// </summary>
        public void SetSpeedToNullDueError()
        {
            // Only the cached fields change: no TargetSpeedChanged or ActualSpeedChanged is raised
            // and nothing is sent to the device. Readers of TargetSpeed and ActualSpeed see 0
            // until the next device speed event overwrites them.
            MyTargetSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
            MyActualSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
        }

        #endregion

        #region Public Properties and Functions

        #region Constructor

        private MSRMCU5()
        {
            // InjectKeys, SimulateKeyPress and SimulateKeyRelease index this dictionary directly,
            // so every key they test must be added here; a key left out would make them throw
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
            // These subscriptions stay for the whole process and fire whether or not a device is
            // connected, which is why the handlers guard themselves with IsOnline or with a check
            // of MSRInterface.GetInstance.
            MSRMini.GetInstance.EmergencyStopChanged += GetInstance_EmergencyStopChanged;
            RemoteControl.KeyStateChanged += RemoteControl_KeyStateChanged;
            GuiHelper.AppIsClosing += GuiHelper_AppIsClosing;
            // Acceleration starts at level 2 until a speed command records another one;
            // IncreaseAcceleration counts up from whatever value is stored here.
            MyLatestAccelerationValue = new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level);
            // Heart-rate forwarding loop that runs for the whole process. DoSendMCU5HR returns at
            // once after a new value and otherwise waits 250 ms. Any exception, for example from a
            // dropped link, pauses the loop for 1 s instead of ending it. Only AppClosed, set by
            // GuiHelper.AppIsClosing, stops it.
            Task.Run(async () =>
            {
                while (!AppClosed)
                {
                    try
                    {
                        await DoSendMCU5HR();
                    }
                    catch (Exception)
                    {
                        await Task.Delay(1000);
                    }
                }
            });
        }

        private void GuiHelper_AppIsClosing(object sender, EventArgs e)
        {
            AppClosed = true;
        }

        private void RemoteControl_KeyStateChanged(object sender, RemoteControl.KeyStateChangeEventArgs e)
        {
            // Acts only when the remote key state differs from the last one seen;
            // LastRemoteKeyStateGot starts at 99999 so that the first real state passes this test.
            if (LastRemoteKeyStateGot != e.NewState)
            {
                LastRemoteKeyStateGot = e.NewState;
                // Keys are injected only while this class is the active MSRInterface. InjectKeys
                // receives the terminal bits from LatestKeyState and merges the remote bits itself
                // from RemoteControl.CurrentKeyState.
                if (MSRInterface.GetInstance is MSRMCU5)
                {
                    InjectKeys(LatestKeyState);
                }
            }
        }

        #endregion

        #region Device FW Version

        public string MyDeviceFWVersion = "";
        public event EventHandler DeviceFirmwareVersionChanged;
        public string DeviceFWVersion
        {
            get
            {
                return MyDeviceFWVersion;
            }
            // DeviceFirmwareVersionChanged is raised on every assignment, even when the text is
            // unchanged; TryConnect assigns the version read from the device on each connection.
            set
            {
                MyDeviceFWVersion = value;
                if (DeviceFirmwareVersionChanged != null)
                {
                    DeviceFirmwareVersionChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Termination
        /// <summary>
        /// Set once by GuiHelper_AppIsClosing; only the heart-rate loop started in the constructor
        /// reads it.
        /// </summary>
        private bool AppClosed = false;

        private bool InitDone = false;
        /// <summary>
        /// Called after read of option file
        /// </summary>
        public void Init()
        {
            // The lock and InitDone make repeated calls harmless: the HeartRateManager handler is
            // added only once, so each heart rate is handled once. Instance_HeartRateChanged
            // stores values only while IsOnline, so Init may run before any connection.
            lock (this)
            {
                if (!InitDone)
                {
                    HeartRateManager.Instance.HeartRateChanged += Instance_HeartRateChanged;
                    InitDone = true;
                }

            }
        }

        public void SetActive(bool active)
        {

        }
        #endregion

        #region Lock

        public event EventHandler LockRemoved;
        public void SetMCU5LockState(bool locked, bool temporary = false)
        {
            // Runs on a thread-pool task and returns at once; callers learn of an unlock only
            // through LockRemoved, and every exception inside is swallowed.
            Task.Run(async () =>
            {
                try
                {
                    // A temporary unlock holds three terminal keys down together for 4 s and then
                    // releases them, instead of changing the stored lock option.
                    if (temporary && !locked)
                    {
                        MyTerminal.KeyDown('+');
                        MyTerminal.KeyDown('-');
                        MyTerminal.KeyDown('E');
                        await Task.Delay(4000);
                        MyTerminal.KeyUp('+');
                        MyTerminal.KeyUp('-');
                        MyTerminal.KeyUp('E');
                        LockRemoved?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                    // A lasting change writes option 'U' 40 through setOption, 0 to lock and 1 to
                    // unlock. LockSetLockState serializes this write with the failsafe thread's
                    // lock-mask check, so the GUI lock state is not re-evaluated in the middle of
                    // a change.
                    lock (LockSetLockState)
                    {
                        int temp;
                        setOption('U', 40, locked ? 0 : 1, out temp);
                        if (!locked)
                        {
                            LockRemoved?.Invoke(this, EventArgs.Empty);
                        }
                        return;
                    }
                }
                catch (Exception)
                {

                }
            });
        }


        private object LockSetLockState = new Object();
        #endregion

        #region Motorbrake
        private MotorBrakeState MotorBrakeSeconds = new MotorBrakeState(0);
        public MotorBrakeState MotorBrake
        {
            get
            {
                return MotorBrakeSeconds;
            }
        }

        public event EventHandler<MotorBrakeEventArgs> MotorBrakeChanged;
        #endregion

        #region QuickStopAndEStop
        private QuickStopsAndEStop MyPrivateQuickStopsAndEStop = new QuickStopsAndEStop(false, false, false, false, false, false, false);

        private void GetInstance_EmergencyStopChanged(object sender, QuickStopsEventArgs e)
        {
            // The MSRMini flags are copied into the one private object field by field, so the
            // object passed on in EmergencyStopChanged is always the same instance.
            try
            {
                MyPrivateQuickStopsAndEStop.DIPSW1 = e.NewValue.DIPSW1;
                MyPrivateQuickStopsAndEStop.DIPSW2 = e.NewValue.DIPSW2;
                MyPrivateQuickStopsAndEStop.DIPSW3 = e.NewValue.DIPSW3;
                MyPrivateQuickStopsAndEStop.EStop = e.NewValue.EStop;
                MyPrivateQuickStopsAndEStop.QS = e.NewValue.QS;
                MyPrivateQuickStopsAndEStop.QS1 = e.NewValue.QS1;
                MyPrivateQuickStopsAndEStop.QS2 = e.NewValue.QS2;
                MyPrivateQuickStopsAndEStop.QS3 = e.NewValue.QS3;

                // An emergency stop acts in every state; a quick stop acts only while IsOnline.
                // PauseProfile runs immediately, while stopping the belt, holding the elevation
                // and pressing terminal key 'F' are queued for the action worker. 'F' stays
                // pressed while a stop is active and is released once both clear while online.
                if (e.NewValue.EStop || (e.NewValue.QS && IsOnline))
                {
                    RMControl.GetInstance.PauseProfile(true);
                    StopBelt();
                    HoldElevation();
                    ChangeTerminalKey('F', true);
                }
                else if (IsOnline)
                {
                    ChangeTerminalKey('F', false);
                }
                EmergencyStopChanged?.Invoke(this, new QuickStopsEventArgs(MyPrivateQuickStopsAndEStop));
            }
            catch (Exception)
            {
                // Any failure here, including one from PauseProfile, is recorded as E160, which
                // also makes IsOnline false until that error is reset.
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }


        #endregion

        #region Keys

        /// <summary>
        /// Enqueue pattern shared by every public command. The action is added and Pulse is called
        /// under the same lock, which wakes DoActionCommunication from its 100 ms Monitor.Wait at
        /// once instead of on the next timeout.
        /// </summary>
        private void ChangeTerminalKey(char key, bool press)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.KEYCHANGE, new object[] { key, press }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Runs on the action worker. A failed key call, including one on a null MyTerminal,
        /// becomes E160.
        /// </summary>
        private void DoChangeTerminalKey(char key, bool press)
        {
            try
            {
                if (press)
                {
                    MyTerminal.KeyDown(key);
                }
                else
                {
                    MyTerminal.KeyUp(key);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
            }

        }

        public bool FiIsInPassThrough { get { return false; } }

        /// <summary>
        /// LatestMCU5HR is written by device heart-rate events, by the HeartRateManager handler and
        /// by the failsafe poll. LatestSendMCU5HR remembers what DoSendMCU5HR last handled, so only
        /// changes are forwarded.
        /// </summary>
        private byte LatestMCU5HR = 0;
        private byte LatestSendMCU5HR = 0;

        async Task DoSendMCU5HR()
        {
            // The value is marked as handled even when offline or when MyMeasures is null, so a
            // value seen while disconnected is sent only if it changes again. Example: the rate
            // goes from 80 to 81 while online, giving one SetHeartRate(81); the next call finds no
            // change and waits 250 ms.
            if (LatestMCU5HR != LatestSendMCU5HR)
            {
                LatestSendMCU5HR = LatestMCU5HR;
                if (IsOnline && MyMeasures != null)
                {
                    MyMeasures.SetHeartRate(LatestMCU5HR);
                }
            }
            else
            {
                await Task.Delay(250);
            }
        }

        private uint LastRemoteKeyStateGot = 99999;

        private void Instance_HeartRateChanged(object sender, HeartRateEventArgs e)
        {
            try
            {
                // Rates from HeartRateManager are taken only while a device is online. The byte
                // cast keeps only the low byte, so only values from 0 to 255 arrive unchanged.
                if (IsOnline && MyMeasures != null && LatestMCU5HR != e.NewHeartRate.Value)
                {
                    LatestMCU5HR = (byte)e.NewHeartRate.Value;
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region Some other Properties

        public FIState CurrentFIState
        {
            get
            {
                return FIState.FU_STATE_ON;
            }
        }

        #endregion

        #region Connected and Connect functions

        public bool IsOnline
        {
            get
            {
                // True only with a device and the direct-control service bound and no active E160.
                // Every communication failure in this class adds E160, so a single failed call
                // makes the device count as offline until E160 is reset, for example by TryConnect
                // with reset_E160.
                return MyDevice != null && MyDirectControl != null && !ErrorManagement.GetInstance.CurrentErrors.Contains(RunningMachineError.E160_PC6_NoConnection_Error);
            }
        }

        #endregion

        #region Elevation Referencing

        public bool ElevationSystemIsReferenced
        {
            get { return MyElevationSystemState == ElevationSystemState.Referenced; }
        }

        #endregion

        #region Version Compatibilty
        public bool IncompatibelMSRVersion
        {
            get
            {
                return false;
            }
            set
            {

            }
        }
        public bool IncompatibelFiVersion
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        /// <summary>
        /// Returns the instance of the firmware update service
        /// </summary>
        public ISFirmwareUpdate FirmwareUpdateService
        {
            get { return null; }
        }
        #endregion

        #region Session Management

        public SessionStateEnum CurrentSessionState
        {
            // The PC side has no session handling for this device: the state always reads
            // InSession, and StartSession and StopSession throw NotSupportedException.
            get
            {
                return SessionStateEnum.InSession;
            }
        }

        public void StartSession()
        {
            throw new NotSupportedException();
        }

        public void StopSession()
        {
            throw new NotSupportedException();
        }

        public void HoldElevation()
        {
            // Queued like the other commands. When it runs, DoHoldElevation also empties the
            // elevation debounce slot, so a pending small change is not applied after the hold.
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.HOLDELEVATION, null));
                Monitor.Pulse(MyActions);
            }
        }


        public void ContinueSession()
        {
        }
        #endregion

        #region Current Device Speed
        /// <summary>
        /// Each object is created once and changed only through SetState, never replaced, so a
        /// caller holding CurrentDriveState or CurrentElevationState sees later changes.
        /// </summary>
        private SystemState SystemStateSpeed = new SystemState(SystemStateEnum.TargetValue);
        private SystemState SystemStateElevation = new SystemState(SystemStateEnum.TargetValue);

        /// <summary>
        /// Speed denotation
        /// </summary>
        public SystemState CurrentDriveState
        {
            get { return SystemStateSpeed; }
        }

        /// <summary>
        /// Elevation denotation
        /// </summary>
        public SystemState CurrentElevationState
        {
            get { return SystemStateElevation; }
        }
        #endregion

        #region Current Device Grade
        /// <summary>
        /// Grade denotation
        /// </summary>
        private ElevationValue ActualElevation = new ElevationValue(0);
        /// <summary>
        /// Returns or sets the current device grade
        /// </summary>
        public ElevationValue ActualElevationGrade
        {
            get { return ActualElevation; }
            set
            {
                // ActualElevationGradeChanged fires on every assignment, changed or not; the
                // hydraulic reader assigns a value every 600 ms.
                ActualElevation = value;
                if (ActualElevationGradeChanged != null)
                {
                    ActualElevationGradeChanged(this, new ElevationValueEventArgs(ActualElevation));
                }
            }
        }
        #endregion

        #region Current Device Speed
        /// <summary>
        /// Speed denotation
        /// </summary>
        private SpeedValue MyActualSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
        /// <summary>
        /// Returns the current device speed
        /// </summary>
        public SpeedValue ActualSpeed
        {
            get { return MyActualSpeed; }
        }

        public SpeedValue DisplayMeasuredSpeed
        {
            // Returns the same device-reported speed as ActualSpeed.
            get { return MyActualSpeed; }
        }
        #endregion

        #region Current Power Status
        /// <summary>
        /// Power denotation
        /// </summary>
        public PowerStateEventArgs.StateEnum CurrentPowerState
        {
            get
            {
                return PowerStateEventArgs.StateEnum.AllOn;
            }
        }

        #endregion

        #region Acceleration Speed

        private AccelerationValue MyLatestAccelerationValue;

        /// <summary>
        /// Returns the current acceleration value for avtual SpeedValueChanges
        /// </summary>
        /// <returns></returns>
        public AccelerationValue AccelerationSpeedValue
        {
            get
            {
                return MyLatestAccelerationValue;
            }
            set
            {
                // AccelerationChanged fires on every assignment. Writers in this class take
                // LockLatestAccelerationValue around it, so IncreaseAcceleration's
                // read-modify-write does not interleave with the worker's speed commands.
                MyLatestAccelerationValue = value;
                if (AccelerationChanged != null)
                {
                    AccelerationChanged(this, new AccelerationEventArgs(value));
                }
            }
        }

        private object LockLatestAccelerationValue = new object();




        #endregion

        #region Set and Return Target Elevation

        /// <summary>
        /// Backing store for TargetElevation. DoSetElevation and the hydraulic paths read the grade
        /// from here rather than from their own argument.
        /// </summary>
        private MSRInterface.LastElevationStruct LastElevationValueSet = new MSRInterface.LastElevationStruct(0, new ElevationValue(0));

        private bool IsFirstTargetElevationSet = true;

        /// <summary>
        /// Returns the elevation value to which the device was last set
        /// </summary>
        public ElevationValue TargetElevation
        {
            get
            {
                return LastElevationValueSet.Elevation;
            }
            set
            {
                // This setter only records and announces the value; nothing is sent to the device.
                // SetElevation, AddSetElevationToActions and the device's FinalGrade event all
                // write through here, so TargetElevationChanged fires for both requested and
                // reported targets.
                LastElevationValueSet.Set(value);
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "New target elevation: " + value.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + " %");
                if (TargetElevationChanged != null)
                {
                    TargetElevationChanged(this, new ElevationValueEventArgs(LastElevationValueSet.Elevation));
                }
            }
        }


        #endregion

        #region Returns the current target speed

        /// <summary>
        /// Returns the speed to which the device was last set
        /// </summary>
        private SpeedValue MyTargetSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
        public SpeedValue TargetSpeed
        {
            get { return MyTargetSpeed; }
        }

        #endregion

        #region Return Elevation System State

        /// <summary>
        /// Elevation referencing state
        /// </summary>
        private ElevationSystemState MyElevationSystemState;

        public ElevationSystemState CurrentElevationSystemState
        {
            get
            {
                return MyElevationSystemState;
            }
            set
            {
                MyElevationSystemState = value;
                if (ElevationSystemStateChanged != null)
                {
                    ElevationSystemStateChanged(this, new ElevationSystemStateChangedEventArgs(value));
                }
            }
        }



        #endregion

        #region Set an Return the track speed

        #region Do Speed and Minilabel

        private void DoSetSpeed(SpeedValue target, AccelerationValue acceleration)
        {
            try
            {
                // Runs on the action worker. The target goes out in m/s, with 0 as second argument
                // and the exact acceleration. The acceleration is recorded first, so
                // AccelerationSpeedValue matches what the device was given. TargetSpeed itself
                // changes only when the device reports FinalSpeed. Any exception becomes E160.
                if (MyDirectControl != null)
                {
                    lock (LockLatestAccelerationValue)
                    {
                        AccelerationSpeedValue = acceleration;
                    }
                    MyDirectControl.SetDriveSpeed((float)target.GetValue(SpeedValue.UnitType.ms), 0, (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact));
                    CurrentDriveState.SetState(SystemStateEnum.TargetValue);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }

        #endregion

        /// <summary>
        /// Returns true if the device is about to stop
        /// </summary>
        private bool MyWaitingForBeltStop = false;
        public bool WaitingForBeltStop
        {
            get
            {
                // Reading this property clears the flag once ActualSpeed.Value is exactly 0, so
                // the flag set by DoStopBelt lasts until the device reports standstill. While it
                // is true, SetSpeed, SetSpeedPerturbation, IncrementSpeed and DecrementSpeed
                // return without queuing anything. DoStopBelt sets it only when the actual speed
                // is positive.
                if (ActualSpeed.Value == 0)
                {
                    MyWaitingForBeltStop = false;
                }
                return MyWaitingForBeltStop;
            }
        }
        #endregion

        #region Return current device errors

        /// <summary>
        /// Returns the current device errors
        /// </summary>
        private RunningMachineErrorMCU5 MyCurrentSystemErrorFlags = RunningMachineErrorMCU5.None;
        public uint CurrentSystemErrorFlags
        {
            get
            {
                return (uint)MyCurrentSystemErrorFlags;
            }
        }

        #endregion

        #region Return current finance errors

        public short CurrentFiErrors { get { return 0; } set { } }

        #endregion

        #region Display Brightness
        private byte MyDisplayBrightness = 100;
        public byte DisplayBrightness
        {
            get { return MyDisplayBrightness; }
            set { MyDisplayBrightness = value; }
        }
        #endregion

        #region Quick Stops And EStop
        private QuickStopsAndEStop qs = new QuickStopsAndEStop(false, false, false, false, false, false, false);
        public QuickStopsAndEStop CurrentQuickStopAndEStop
        {
            get
            {
                // Reflects only the emergency stop derived from the user-control status in
                // MyUserControl_ControlStatusChanged; the MSRMini flags are kept separately in
                // MyPrivateQuickStopsAndEStop.
                return qs;
            }
        }


        #endregion

        #region Device Wake Up Check
        private bool MyDeviceLockSate = false;
        public bool DeviceWakeUpCheckLock
        {
            get { return MyDeviceLockSate; }
            set { MyDeviceLockSate = value; }
        }

        public void WakeUp(bool checkDevicelocked)
        {
            // Only stores the flag; nothing is sent to the device.
            MyDeviceLockSate = checkDevicelocked;
        }
        #endregion

        #endregion

        #region XDOP Things

        #region Actions
        #region XDOPAactions

        /// <summary>
        /// Entry of the MyActions queue. DoActionCommunication casts Parameter back by position, so
        /// the order each enqueue method builds must match its cast there: SETSPEED takes
        /// SpeedValue then AccelerationValue, SETELEVATION takes ElevationValue then
        /// ElevationSpeed, and KEYCHANGE takes char then bool.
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
        /// DoActionCommunication handles thirteen of these values; any other action that reaches
        /// the queue is removed without effect. NONE also marks the debounce slot
        /// SetElevationActionToWait as empty.
        /// </summary>
        public enum XDOPActionEnum
        {
            KEYCHANGE, ABORTELEVATIONREFERENCE, BEEP, CONTINUESESSION, DECREMENTELEVATION, DECREMENTSPEED, HOLDELEVATION,
            HOLDSPEED, INCREMENTELEVATION, INCREMENTSPEED, SETELEVATION, SETELEVATIONRAW, SETMSROPTION, SETSPEED,
            STARTELEVATIONREFERENCE, STARTSESSION, STOPBELT, STOPSESSION, NONE, RESETCOUNTERVALUES, RESETVALUE, STARTCOOLDOWN, UPDATE_START,
            SETNEWTARGET, SETRMGOAL, UPDATE_TRANSFERUPDATEFILE, FREEZEPROFILE, QUICKSTOP, PAUSEPROFILE, UNFREEZEPROFILE,
            MOVETONEXTSTEP, MOVETOPREVIOUSSTEP, RESUMEPROFILE, CONNECTDISCONNECTBLE, SETUSERDATA, RESETMANUFACTURER, SETMANUFACTURER,
            INCREMENTACCEL, 
        }

        /// <summary>
        /// One-slot holder for a small elevation change waiting to be queued. SetElevation fills
        /// it, AddSetElevationToActions and DoHoldElevation empty it, and the wait task started in
        /// StartDoThings reads it.
        /// </summary>
        private XDOPAction SetElevationActionToWait = new XDOPAction(XDOPActionEnum.NONE, null);

        private object LockObjectSetElevationWaitMessage = new object(); 

        #endregion

        private struct DateTimeAndError
        {
            public DateTime Date;
            public RunningMachineErrorMCU5 Error;
            public DateTimeAndError(DateTime time, RunningMachineErrorMCU5 error)
            {
                Date = time;
                Error = error;
            }
        }

        /// <summary>
        /// Device error codes that setOption copies into its errorCode output and that
        /// GetMCU5Options checks; any other device code leaves errorCode at 0.
        /// </summary>
        public const int XRERR_NO_CUR_COM_PROTOCOL_CHANGE = 833;
        public const int XRERR_OUT_OF_RANGE = 826;
        public const int XRERR_NOT_IN_SELECT_MODE = 800;

        /// <summary>
        /// FIFO command queue guarded by its own monitor: producers append and Pulse, and
        /// DoActionCommunication removes from the front. TryConnect empties it before each
        /// connection so commands meant for an earlier device are not replayed.
        /// </summary>
        List<XDOPAction> MyActions = new List<XDOPAction>();
        #endregion

        #region Abort Run Dir Change
        /// <summary>
        /// ChangeRunningDirection checks this on every 500 ms poll; setting it to true from another
        /// thread ends that wait with false. Nothing in this class resets it.
        /// </summary>
        public bool AbortRDChange = false;
        #endregion

        #region Abort Term All


        /// <summary>
        /// Shared stop flag for the status thread, the action worker, the elevation debounce task
        /// and the hydraulic reader. StartDoThings and the hydraulic start in TryConnect clear it;
        /// DisposeDevice, TryConnect's cleanup and a lost connection set it.
        /// </summary>
        private bool Abort = false;

        /// <summary>
        /// Task running DoActionCommunication. StartDoThings and the connection-status handler wait
        /// up to 2 s for it to end.
        /// </summary>
        private System.Threading.Tasks.Task MyDoThingsTask;
        #endregion

        #region Abbort Connect

        public void AbortConnect()
        {
        }

        /// <summary>
        /// Set while TryConnect runs so a second concurrent call returns false at once.
        /// </summary>
        private bool InTryConnect = false;
        #endregion

        #region Devices and Services
        /// <summary>
        /// These fields are set together in TryConnect from the device's service list, and a device
        /// lacking any of the seven is refused. Most methods test only MyDirectControl, MyOptions
        /// or the field they use for null before calling.
        /// </summary>
        internal IDMCU5Treadmill MyDevice;
        private ISTreadmillDirectControl MyDirectControl;
        internal ISTreadmillGeneralConfig MyGeneralConfig;
        private ISTreadmillUserControl MyUserControl;
        internal ISMCU5FlashUpdate MyUpdate;
        internal ISTerminalLCD6x4Panel MyTerminal;

        private ISTreadmillMeasures MyMeasures;
        private ISTreadmillOptions MyOptions;

        #endregion

        public static byte getKey2(int key1)
        {
            // The second key for ReadBuffer is the first one XOR 87; for key1 = 200 the result is
            // 200 ^ 87 = 159. GetErrorLog draws key1 at random for each read, and setOption
            // applies the same XOR to its checksum.
            return (byte)((byte)key1 ^ 87);
        }

        /// <summary>
        /// Count of SETELEVATION entries in MyActions, kept in step under the MyActions lock.
        /// AddSetElevationToActions increments it and decrements it for each removal, and
        /// DoActionCommunication decrements it on dequeue. At 0, AddSetElevationToActions skips
        /// scanning the queue.
        /// </summary>
        private int CountSetElevationinActionsQueue = 0;

        #endregion

        #region Error Log

        public bool GetErrorLog(out string logs)
        {
            // Reads the device's error log through the options and flash-update services and
            // returns one text line per entry. Without MyOptions it returns false. If any read or
            // any date construction throws, it also returns false and logs stays empty. Equal
            // start and end indices mean an empty log and return true.
            logs = "";
            List<DateTimeAndError> errors = new List<DateTimeAndError>();
            int startIndex = 0;
            int endIndex = 0;
            int min = 0;
            int max = 0;
            if (MyOptions == null)
            {
                return false;
            }
            try
            {
                startIndex = 0;
                endIndex = 0;
                min = 0;
                max = 0;

                // 'E' 1 and 'E' 2 give the start and end index of the stored entries; min and max
                // are required by the call and are not used here.
                MyOptions.GetOption('E', 1, ref startIndex, ref min, ref max);
                MyOptions.GetOption('E', 2, ref endIndex, ref min, ref max);


                if (startIndex == endIndex)
                {
                    return true;
                }

                Random rd = new Random();
                // When end is at or after start, indices start to end − 1 are read; when end lies
                // before start, reading runs on to 254. Each index is read at byte offset index ×
                // 2, so start 10 and end 13 read offsets 20, 22 and 24.
                for (int index = startIndex; index < (endIndex >= startIndex ? endIndex : byte.MaxValue); index++)
                {
                    byte[] read = new byte[1];

                    byte key1 = (byte)rd.Next(0, 256);
                    // ReadBuffer replaces the buffer through ref. Bytes 0 to 5 are taken as year
                    // since 2000, month, day, hour, minute and second, and byte 7 as the error
                    // code. An impossible date makes DateTime throw, which ends the whole read
                    // with false.
                    MyUpdate.ReadBuffer((ushort)(index * 2), key1, getKey2(key1), ref read);
                    errors.Add(new DateTimeAndError(new DateTime(2000 + read[0], read[1], read[2], read[3], read[4], read[5]), (RunningMachineErrorMCU5)read[7]));
                }

                // With start after end and end not 255, a second pass reads every second index
                // from 128 up to and including start.
                if (startIndex > endIndex && endIndex != byte.MaxValue)
                {
                    for (int index = 128; index <= startIndex; index += 2)
                    {
                        byte[] read = new byte[1];
                        byte key1 = (byte)rd.Next(0, 256);

                        MyUpdate.ReadBuffer((ushort)(index * 2), key1, getKey2(key1), ref read);
                        errors.Add(new DateTimeAndError(new DateTime(2000 + read[0], read[1], read[2], read[3], read[4], read[5]), (RunningMachineErrorMCU5)read[7]));
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Code 0 prints the localized ErrorReset text without a number. Any other code prints
            // E plus at least two digits, followed by the localized header text when
            // AvailableHeaderTextsMCU5 has one for the current language. Example: code 7 gives the
            // timestamp, then ": E07 " and its text.
            foreach (DateTimeAndError tuple in errors)
            {
                int errorno = (int)tuple.Error;
                string error = "";
                if (errorno == 0)
                {
                    error = GuiHelper.GetString("ErrorReset");
                }
                else if (ErrorManagement.AvailableHeaderTextsMCU5.ContainsKey(errorno) && ErrorManagement.AvailableHeaderTextsMCU5[errorno].ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage))
                {
                    error = ErrorManagement.AvailableHeaderTextsMCU5[errorno][DisplayOptionsManagement.GetInstance.CurrentLanguage];
                }
                logs += tuple.Date.ToString("yyyy-MM-dd HH:mm:ss") + ": " + (errorno == 0 ? "" : "E" + errorno.ToString("00") + " ") + error + Environment.NewLine;
            }
            return true;
        }
        #endregion

        public bool TryConnect(string ip, string port, out string errorMessage, bool useTLS)
        {
            // In this interface overload ip and useTLS have no effect, port is used only in log
            // text, and E160 is not reset. The serial port actually opened comes from option
            // Basic_SerialPort_MCU5_157.
            return TryConnect(ip, port, false, out errorMessage);
        }

        #region Try Connect
        public bool TryConnect(string ip, string port, bool reset_E160, out string errorMessage)
        {
            // Connects to the MCU5 and returns true only when the device is fully set up; on
            // false, errorMessage holds a localized reason where one is known. The call blocks
            // through device disposal, a 1 s wait after Connect, up to 5.5 s for the hydraulic
            // link and the start of the failsafe thread. ConnectionChanged(true) is raised last,
            // after all workers run.
            LatestMCU5HR = 0;
            CurrentSerialText = "";
            errorMessage = "";
            // The cache filled by the static constructor lets XDOP take the device and service
            // descriptions from memory instead of reading them from the device.
            XDOP.Core.Description.DescriptionCache.GetInstance.UseCache = true;
            lock (this)
            {
                // Only one TryConnect may run at a time; a second concurrent call returns false
                // without touching the current connection.
                if (InTryConnect)
                {
                    return false;
                }
                InTryConnect = true;
            }
            try
            {
                #region Dispose existing device
                try
                {
                    // Tears down any previous connection. The status handler is removed first so
                    // this disposal does not run the lost-connection path. The hydraulic thread is
                    // stopped through Abort with a 2 s join, and DisposeDevice then clears the
                    // service references. Errors are ignored so a broken old link cannot block a
                    // new one.
                    bool MustWait = false;
                    lock (this)
                    {
                        if (MyDevice != null)
                        {
                            Abort = true;
                            MyDevice.ConnectionStatus.ConnectionStatusFlagChanged -= ConnectionStatus_ConnectionStatusFlagChanged;
                            try
                            {
                                DoDisposeMCU5WithWait(4000);
                            }
                            catch (Exception)
                            {
                            }
                            MyDevice = null;
                            MustWait = true;
                        }
                        if (HydraulicThread != null)
                        {
                            Abort = true;
                            HydraulicThread.Join(2000);
                            HydraulicThread = null;
                        }
                    }
                    if (MustWait)
                    {
                        Thread.Sleep(200);
                    }
                    DisposeDevice(false, false);
                }
                catch (Exception)
                {
                }
                #endregion
                #region Clear Actions
                lock (MyActions)
                {
                    // Commands queued for the previous device are dropped so they are not sent to
                    // the new one.
                    MyActions.Clear();
                }
                #endregion
                #region Reset Key Values
                LatestKeyState = 0;
                #endregion
                #region Set some values
                // The port comes from the selected entry of option Basic_SerialPort_MCU5_157 in
                // the current language, split on spaces. "COM3 9600" gives port COM3 at 9600 baud,
                // and a text with one word uses 115200. A selection index missing from the
                // option's values ends with PortNotFound and ConnectionChanged(false).
                int selectedIndex = OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157);
                string[] SplittedPort;
                if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157)).AvailableValues.ContainsKey(selectedIndex))
                {
                    SplittedPort = ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157)).AvailableValues[selectedIndex][DisplayOptionsManagement.GetInstance.CurrentLanguage].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    if (ConnectionChanged != null)
                    {
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                    }
                    errorMessage = GuiHelper.GetString("PortNotFound");
                    InTryConnect = false;
                    return false;
                }
                #endregion
                ITransport CurrentTransport = null;

                lock (this)
                {
                    // From here on a device object exists, so every failure path below disposes it
                    // and sets MyDevice back to null.
                    MyDevice = new MCU5Treadmill();
                }

                string cport = SplittedPort[0];
                int baudrate = 115200;
                if (SplittedPort.Length > 1)
                {
                    // int.Parse throws on a non-numeric second word; the outer catch then turns
                    // that into a failed connection.
                    baudrate = int.Parse(SplittedPort[1]);
                }

                List<ITransport> AvailableTransportObjects = new List<ITransport>();

                // ProtocolManagement.InternalX900 selects the built-in RS-232 transport instead of
                // a named serial port; StartSearchDevices adds the same name to the ports it
                // searches.
                if (cport.Equals(ProtocolManagement.InternalX900))
                {
                    ITransport internalTransportObject = new RS232InternalTransport(baudrate);
                    AvailableTransportObjects.Add(internalTransportObject);
                }
                else
                {
                    SerialTransport iop = new SerialTransport(new SerialTransportParameter(cport, (uint)baudrate));
                    AvailableTransportObjects.Add(iop);
                }

                if (AvailableTransportObjects.Count == 0)
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "No MSR Port found for connecting");
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "No MSR Port found for connecting");
                    lock (this)
                    {
                        MyDevice = null;
                    }
                    if (ConnectionChanged != null)
                    {
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                    }
                    errorMessage = GuiHelper.GetString("PortNotFound");
                    InTryConnect = false;
                    return false;
                }
                #region Connect MCU5
                foreach (ITransport obj in AvailableTransportObjects)
                {
                    try
                    {
                        CurrentTransport = obj;
                        // Checksums are mandatory and default indices are not sent. Messages time
                        // out after 2 s, except service descriptions, which get 15 s.
                        ProtocolOptions ProtocolParameter = new ProtocolOptions { SendDefaultIndices = false, ChecksumIsMandatory = true, MessageTimeout = 2000, ServiceDescriptionMessageTimeout = 15000 };
                        int tid = XDOP.Core.Core.GetInstance.GetTransportId(CurrentTransport);
                        // If XDOP still holds this transport from an earlier connection, its id is
                        // disposed first so Connect can open it again; errors from that disposal
                        // are ignored.
                        if (tid != -1)
                        {
                            try
                            {
                                XDOP.Core.Core.GetInstance.DisposeTransportID(tid);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if (MyDevice != null)
                        {
                            MyDevice.Connect(CurrentTransport, ProtocolParameter);
                            System.Threading.Thread.Sleep(1000);/// Sleep, necessary! Do not delete! 
                        }
                    }
                    catch (Exception eee)
                    {
                        // A failed Connect is logged with the port argument and baud rate, its
                        // message is kept for the caller and the transport is closed.
                        Logger.Instance.Log(Logger.LogLevel.LongTerm, "try connect error: port: " + port + " baud: " + baudrate + " " + eee.Message + ", " + eee.StackTrace);
                        errorMessage = GuiHelper.GetString("Error") + ": " + eee.Message;
                        try
                        {
                            if (CurrentTransport != null)
                            {
                                CurrentTransport.Close();
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                if (MyDevice == null)
                {
                    InTryConnect = false;
                    return false;
                }
                // The status handler is attached only now, so later link drops reach
                // ConnectionStatus_ConnectionStatusFlagChanged.
                MyDevice.ConnectionStatus.ConnectionStatusFlagChanged += ConnectionStatus_ConnectionStatusFlagChanged;
                // Each service is matched by its type identifier; all seven are required below.
                foreach (CodeGenerator.IServiceObjectV4 sobj in MyDevice.Services)
                {
                    if (sobj.ServiceType == XDOP.schemas_galdevia_org.service.TreadmillDirectControl.CodeGeneratorServiceType)
                    {
                        MyDirectControl = (ISTreadmillDirectControl)sobj;
                    }
                    else if (sobj.ServiceType == XDOP.schemas_galdevia_org.service.TreadmillGeneralConfig.CodeGeneratorServiceType)
                    {
                        MyGeneralConfig = (ISTreadmillGeneralConfig)sobj;
                    }
                    else if (sobj.ServiceType == XDOP.schemas_galdevia_org.service.MCU5FlashUpdate.CodeGeneratorServiceType)
                    {
                        MyUpdate = (ISMCU5FlashUpdate)sobj;
                    }
                    else if (sobj.ServiceType == XDOP.schemas_galdevia_org.service.TreadmillUserControl.CodeGeneratorServiceType)
                    {
                        MyUserControl = (ISTreadmillUserControl)sobj;
                    }
                    else if (sobj.ServiceType == XDOP.schemas_galdevia_org.service.TreadmillMeasures.CodeGeneratorServiceType)
                    {
                        MyMeasures = (ISTreadmillMeasures)sobj;
                    }
                    else if (sobj.ServiceType == XDOP.schemas_galdevia_org.service.TerminalLCD6x4Panel.CodeGeneratorServiceType)
                    {
                        MyTerminal = (ISTerminalLCD6x4Panel)sobj;
                    }
                    else if (sobj.ServiceType == XDOP.schemas_galdevia_org.service.TreadmillOptions.CodeGeneratorServiceType)
                    {
                        MyOptions = (ISTreadmillOptions)sobj;
                    }
                }
                #endregion
                #region Disconnect from non existing Services
                // A device that lacks any required service is disposed and refused, without an
                // errorMessage and without a ConnectionChanged event.
                if (MyDirectControl == null || MyOptions == null
                    || MyMeasures == null || MyGeneralConfig == null
                    || MyUpdate == null || MyUserControl == null
                    || MyTerminal == null)
                {
                    lock (this)
                    {

                        try
                        {
                            if (MyDevice != null)
                            {
                                DoDisposeMCU5WithWait(4000);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        MyDevice = null;
                    }
                    InTryConnect = false;
                    return false;
                }
                #endregion
                #region Check Version
                bool connectOK = false;
                string sw = "";
                // The version text is read as major.minor.rest. It is refused when it has fewer
                // than two dots, when major < 1 or when minor < 9: "1.8.4" is refused, while
                // "1.9.0" and "1.12.3" are accepted. connectOK true here means refused. A
                // non-numeric major or minor throws and fails the connection through the outer
                // catch.
                MyGeneralConfig.GetFirmwareVersion(ref sw);
                DeviceFWVersion = sw;
                int first = DeviceFWVersion.IndexOf('.');
                if (first == -1)
                {
                    connectOK = true;
                }
                else
                {
                    int second = DeviceFWVersion.IndexOf('.', first + 1);
                    if (second == -1)
                    {
                        connectOK = true;
                    }
                    else
                    {
                        int v1 = Int32.Parse(DeviceFWVersion.Substring(0, first));
                        int v2 = Int32.Parse(DeviceFWVersion.Substring(first + 1, second - first - 1));
                        if (v1 < 1 || v2 < 9)
                        {
                            connectOK = true;
                        }
                    }
                }
                // A refused version disposes the device and returns with the InvalidMSR message.
                if (connectOK)
                {
                    lock (this)
                    {
                        try
                        {
                            if (MyDevice != null)
                            {
                                DoDisposeMCU5WithWait(4000);
                            }
                            errorMessage = GuiHelper.GetString("InvalidMSR");
                        }
                        catch (Exception)
                        {

                        }
                        MyDevice = null;
                    }
                    InTryConnect = false;
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error connecting MCU5 because of wrong version: " + DeviceFWVersion);
                    return false;
                }
                #endregion

                ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002)).Value = DeviceFWVersion;
                // After the device version is stored in option Basic_SoftwareVersionMSR_002, the
                // option file is imported again; the import result is only logged, not checked.
                string logs = OptionsManagement.GetInstance.ImportOptions(new System.IO.FileInfo(OptionsManagement.GetInstance.OptionFileLocation), true, true, true, false, false, false, out bool result);
                Logger.Instance.Log(Logger.LogLevel.Internal, "Done Importing Options for MCU5 connection. Result: " + logs);


                // Device limits and the model name are copied into the options before
                // SetProtocolParams and SetToManufacturer run. GetMCU5Options stops the belt and
                // retries by itself when the device is not in select mode.
                GetMCU5Options(0);

                // These are the same protocol settings that SearchPort sends by name:
                // processChecksum on, appendCRLF and outputDescNames off.
                MyGeneralConfig.SetProtocolParams(true, false, false);

                OptionsManagement.GetInstance.SetToManufacturer();
                IsFirstTargetElevationSet = true;
                #region Current serial number
                char c1 = ' ', c2 = ' ', c3 = ' ';
                uint num8 = 0;
                MyGeneralConfig.GetSerialNumber(ref c1, ref c2, ref c3, ref num8);
                // A device that returns three zero characters gets '0' for each, so the serial
                // number begins with "000"; ActSerial builds the final text.
                if (c1 == 0 && c2 == 0 && c3 == 0)
                {
                    char dummy = '0';
                    c3 = dummy;
                    c2 = dummy;
                    c1 = dummy;
                }
                ActSerial(c1, c2, c3, num8);
                #endregion

                #region HB and Geschwindigkeitsrichtungswechsel
                // Outside UT mode the device pushes heart-rate events, with the one-byte event
                // mask passed as is. In UT mode no MCU5 heart rate reaches HeartRateManager.
                if (!OptionsManagement.GetInstance.IsUT)
                {
                    MyMeasures.HeartRateChanged += MyMeasures_HeartRateChanged;
                    MyMeasures.SetEventMask(new byte[] { 0x10 });
                }
                float minSpeed = 0f, maxSpeed = 0f;
                MyDirectControl.GetDriveSpeedRange(ref minSpeed, ref maxSpeed);

                // A negative minimum drive speed sets the direction to reverse. The failsafe
                // thread later keeps this in step through IsRunningDirectionForward, which tests
                // the maximum instead.
                if (minSpeed < 0)
                {
                    OptionsManagement.GetInstance.RunningDirectionIsForward = false;
                }
                else
                {
                    OptionsManagement.GetInstance.RunningDirectionIsForward = true;
                }
                #endregion

                #region IO Eventhandler
                // Each device event is subscribed and its handler then called once with the
                // current value, so the cached speed, elevation and elevator state are right
                // before the first change arrives. The elevator status handler sets its field
                // without raising ElevatorStateChanged.
                MyTerminal.KeyStateChanged += MyTerminal_KeyStateChanged;

                MyDirectControl.ActualGradeChanged += MyBasicRemote_ActualElevationChanged;
                MyBasicRemote_ActualElevationChanged(MyDirectControl.ActualGrade);

                MyDirectControl.FinalGradeChanged += MyBasicRemote_TargetElevationChanged;
                MyBasicRemote_TargetElevationChanged(MyDirectControl.FinalGrade);

                MyDirectControl.ActualSpeedChanged += MyBasicRemote_ActualSpeedChanged;
                MyBasicRemote_ActualSpeedChanged(MyDirectControl.ActualSpeed);

                MyDirectControl.FinalSpeedChanged += MyBasicRemote_TargetSpeedChanged;
                MyDirectControl.ElevatorStatusChanged += MyDirectControl_ElevatorStatusChanged;
                MyDirectControl_ElevatorStatusChanged(MyDirectControl.ElevatorStatus);
                MyBasicRemote_TargetSpeedChanged(MyDirectControl.FinalSpeed);
                MyUserControl.ControlStatusChanged += MyUserControl_ControlStatusChanged;

                MyTerminal.BuzzerTimeChanged += MyTerminal_BuzzerTimeChanged;
                #endregion

                // A non-zero Basic_MCU5_Connection_IsBeast_175 sets the device type option to 3
                // and sends elevation through HydraulicCommunication instead of the MCU5 elevator.
                int hydra = OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175);
                OptionsManagement.GetInstance.SetDeviceTypeOption(hydra != 0 ? 3 : 0);

                if (hydra != 0)
                {
                    // When the hydraulic link opens, the reader thread starts while this object's
                    // monitor is held. Monitor.Wait releases it and returns when
                    // ReadHydraulicValuesThread pulses after its first good read, or after 5.5 s;
                    // E166 is reset either way. If the link does not open, E166 is raised with -1
                    // as reset time and the connection continues.
                    if (HydraulicCommunication.Instance.Open(((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_Hydraulic_IP_174)).Value))
                    {
                        lock (this)
                        {
                            Abort = false;

                            HydraulicThread = new Thread(ReadHydraulicValuesThread);
                            HydraulicThread.Name = ("Hydraulic read thread");
                            HydraulicThread.Start();

                            Monitor.Wait(this, 5500);
                        }
                        ErrorManagement.GetInstance.ResetErrorOrServiceNote(RunningMachineError.E166_HydraulicConnection_Error);
                    }
                    else
                    {
                        errorMessage = GuiHelper.GetString("HydraulicNotReachable");
                        ErrorManagement.GetInstance.AddError(RunningMachineError.E166_HydraulicConnection_Error, "", -1, true, "");
                    }
                }
                byte[] lockmask = new byte[0];

                // GetLockMask replaces the empty array through ref. The device counts as locked
                // when the low four bits of the first byte are all set: 0x1F is locked, 0x0E is
                // not. An empty reply makes lockmask[0] throw and fails the connection.
                MyGeneralConfig.GetLockMask(ref lockmask);
                if ((lockmask[0] & 0x0F) == 0x0F && GuiState.TheInstance.CurrentState != State.TreadmillLocked)
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "Device locked through MCU5 at connect");
                    GuiState.TheInstance.CurrentState = State.TreadmillLocked;
                }

                // The workers start before the stop check, so the commands queued next are run
                // right away by the new action worker.
                StartDoThings();
                // Applies an emergency or quick stop that was already active before connecting.
                // Unlike GetInstance_EmergencyStopChanged, a quick stop counts here without the
                // online check and the profile is not paused.
                if (MyPrivateQuickStopsAndEStop.EStop || MyPrivateQuickStopsAndEStop.QS)
                {
                    StopBelt();
                    HoldElevation();
                    ChangeTerminalKey('F', true);
                }
                else if (IsOnline)
                {
                    ChangeTerminalKey('F', false);
                }

                #region Failsafe
                bool firstResetDone = false;
                // Failsafe thread at above-normal priority that runs until MyDevice becomes null.
                // Its first statement sets firstResetDone, and TryConnect polls that flag every
                // 100 ms, so TryConnect does not return before the thread runs.
                new Thread(() =>
                {
                    try
                    {
                        firstResetDone = true;
                        DateTime Latest = DateTime.MinValue;
                        byte[] lockmask2 = new byte[0];
                        int HRCounter = 0;
                        while (MyDevice != null)
                        {
                            // While offline the thread idles in 1 s steps. Online, each pass aims
                            // at 500 ms: the time the work took is subtracted from the sleep, and
                            // a pass longer than 650 ms is logged.
                            if (!IsOnline)
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                            else
                            {
                                bool RDIsChanged = false;
                                bool ResetM5Failsafeserviced = false;
                                ProfileState ps = RMControl.GetInstance.CurrentProfileState;
                                Latest = DateTime.Now;
                                // The device failsafe timeout is refreshed, with 10 passed as is,
                                // only while a PDF has been created or a profile is running or
                                // frozen, and not during a firmware update.
                                if (Print.Instance.PDFCreated || ps == ProfileState.Running || ps == ProfileState.Frozen)
                                {
                                    if (MCU5Update.Instance.UpdateRunning)
                                    {
                                        System.Threading.Thread.Sleep(500);
                                        continue;
                                    }
                                    HRCounter++;
                                    if (MyDevice == null)
                                    {
                                        break;
                                    }
                                    byte failsafereset = 0;
                                    MyGeneralConfig.SetFailSafeTimeout(10, ref failsafereset);
                                    // HRCounter spreads the work over passes. Three of every four
                                    // passes compare the running direction with the device and
                                    // save the options on a thread-pool task when it changed.
                                    // Every fourth pass rereads the lock mask under
                                    // LockSetLockState and moves the GUI into TreadmillLocked, or
                                    // raises UnlockDevice when the lock is gone.
                                    if (HRCounter >= 4)
                                    {
                                        HRCounter = 0;
                                        lock (LockSetLockState)
                                        {
                                            ResetM5Failsafeserviced = true;
                                            MyGeneralConfig.GetLockMask(ref lockmask2);
                                            if ((lockmask2[0] & 0x0F) == 0x0F && GuiState.TheInstance.CurrentState != State.TreadmillLocked)
                                            {
                                                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Device locked through MCU5");
                                                GuiState.TheInstance.CurrentState = State.TreadmillLocked;
                                            }
                                            if ((lockmask2[0] & 0x0F) != 0x0F && GuiState.TheInstance.CurrentState == State.TreadmillLocked)
                                            {
                                                UnlockDevice?.Invoke(this, new EventArgs());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bool IsForward = IsRunningDirectionForward();
                                        if (IsForward != OptionsManagement.GetInstance.RunningDirectionIsForward)
                                        {
                                            RDIsChanged = true;
                                            OptionsManagement.GetInstance.RunningDirectionIsForward = IsForward;
                                            Task.Run(() =>
                                            {
                                                OptionsManagement.GetInstance.Save(true);
                                            });
                                        }
                                    }
                                }
                                // When the device has pushed no heart rate for more than 5 s, the
                                // rate is polled from MyMeasures instead, and a failed read stores
                                // 0. The value goes to LatestMCU5HR for DoSendMCU5HR and, outside
                                // UT mode, to HeartRateManager.
                                if (DateTime.Now.Subtract(LastMCU5HRSetTime).TotalSeconds > 5 && MyMeasures != null)
                                {
                                    if (!MCU5Update.Instance.UpdateRunning)
                                    {
                                        try
                                        {
                                            LatestMCU5HR = MyMeasures.HeartRate;
                                            if (!OptionsManagement.GetInstance.IsUT)
                                            {
                                                HeartRateManager.Instance.SetFiveKHzHeartRate(new SingleHeartRate(LatestMCU5HR, null, true));
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            LatestMCU5HR = 0;
                                            if (!OptionsManagement.GetInstance.IsUT)
                                            {
                                                HeartRateManager.Instance.SetFiveKHzHeartRate(new SingleHeartRate(LatestMCU5HR, null, true));
                                            }
                                        }
                                    }
                                }
                                double Sleep = 500 - DateTime.Now.Subtract(Latest).TotalMilliseconds;

                                if (Sleep > 0)
                                {
                                    System.Threading.Thread.Sleep((int)Sleep);
                                }
                                double Middle = DateTime.Now.Subtract(Latest).TotalMilliseconds;
                                if (Middle > 500 + 150)
                                {
                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Failsafe slept to long: " + Middle + ", sleep time: " + Sleep + ", running dir: " + RDIsChanged + ", lockmask: " + ResetM5Failsafeserviced);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception ends this thread, and the failsafe timeout is then no
                        // longer refreshed until the next TryConnect starts a new one.
                        firstResetDone = true;
                    }
                }){ Priority = ThreadPriority.AboveNormal }.Start();
                while (!firstResetDone)
                {
                    System.Threading.Thread.Sleep(100);
                }
                #endregion
                // E160 is reset only when reset_E160 is true; otherwise IsOnline stays false while
                // an earlier E160 is still active.
                if (reset_E160)
                {
                    ErrorManagement.GetInstance.ResetErrorOrServiceNote(RunningMachineError.E160_PC6_NoConnection_Error);
                }
                if (ConnectionChanged != null)
                {
                    ConnectionChanged(this, new ConnectionChangedEventArgs(true));
                }
            }
            catch (Exception eee)
            {
                // Any exception during setup disposes the device, logs the error and reports
                // ConnectionChanged(false).
                lock (this)
                {
                    try
                    {

                        if (MyDevice != null)
                        {
                            DoDisposeMCU5WithWait(4000);
                        }
                        MyDevice = null;
                    }
                    catch (Exception)
                    {
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error connect: " + eee.Message + eee.StackTrace);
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
        #endregion

        #region ElevatorState

        public event EventHandler<ElevatorStateEventArgs> ElevatorStateChanged;

        private ElevatorStateEnum MyElevatorState;
        public ElevatorStateEnum ElevatorState
        {
            get
            {
                return MyElevatorState;
            }
            set
            {
                // ElevatorStateChanged fires only on a real change.
                // MyDirectControl_ElevatorStatusChanged writes the field directly, so device
                // reports do not raise it; the hydraulic reader goes through this setter.
                if (MyElevatorState != value)
                {
                    MyElevatorState = value;
                    ElevatorStateChanged?.Invoke(this, new ElevatorStateEventArgs(MyElevatorState));
                }
            }
        }

        private void MyDirectControl_ElevatorStatusChanged(byte newValue)
        {
            MyElevatorState = (ElevatorStateEnum)newValue;
        }
        #endregion

        #region SerialNumber
        #region Serial Number
        internal string CurrentSerialText = "";
        public void ActSerial(char c1, char c2, char c3, UInt32 num8)
        {
            // Builds the display serial number and stores it in option Basic_SerialNumber_103;
            // num8 is padded to eight digits. With c1 '3' the digits are split 2-2-rest behind a
            // fixed prefix: for 12345678 with c2 = c3 = '0' this gives prefix + "12va34-5678", and
            // other c2/c3 insert "-" + c2 + c3 before "va". Any other c1 gives c1 c2 c3 + digits,
            // e.g. "ABC00000042".
            string nums = num8.ToString("00000000");
            if (c1 == '3')
            {
                if (c2 == '0' && c3 == '0')
                {
                    CurrentSerialText = "cos300" + nums.Substring(0, 2) + "va" + nums.Substring(2, 2) + "-" + nums.Substring(4);
                }
                else
                {
                    CurrentSerialText = "cos300" + nums.Substring(0, 2) + "-" + c2 + c3 + "va" + nums.Substring(2, 2) + "-" + nums.Substring(4);
                }
            }
            else
            {
                CurrentSerialText = c1 + "" + c2 + c3 + num8.ToString("00000000");
            }
            ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103)).Value = CurrentSerialText;
        }
        #endregion
        #endregion

        #region InitSensorList

        /// <summary>
        /// Time of the last heart rate pushed by the device; the failsafe thread polls only after 5
        /// s without one.
        /// </summary>
        private DateTime LastMCU5HRSetTime = DateTime.MinValue;

        /// <summary>
        /// Terminal keys in the bit layout InjectKeys decodes; TryConnect resets it to 0.
        /// </summary>
        private uint LatestKeyState = 0;
        private ControlAllowedState MyControlAllowedState;

        private void MyTerminal_KeyStateChanged(byte[] newValue)
        {
            int newInt = 0;
            // Only the first byte is used. Terminal bits become InjectKeys bits: 1→Stop 0x04,
            // 2→Start 0x20, 4→ElevationUp 0x10, 8→ElevationDown 0x08, 16→SpeedPlus 0x02,
            // 32→SpeedMinus 0x01; raw 0x05 gives 0x14 (Stop and ElevationUp). The value is only
            // stored; within this class, KeyChanged follows when RemoteControl_KeyStateChanged
            // calls InjectKeys.
            uint val = (uint)newValue[0];

            newInt |= (val & 1) == 1 ? 0x04 : 0;
            newInt |= (val & 2) == 2 ? 0x20 : 0;
            newInt |= (val & 4) == 4 ? 0x10 : 0;
            newInt |= (val & 8) == 8 ? 0x08 : 0;
            newInt |= (val & 16) == 16 ? 0x02 : 0;
            newInt |= (val & 32) == 32 ? 0x01 : 0;
            LatestKeyState = (uint)newInt;
        }

        private void MyMeasures_HeartRateChanged(byte newValue)
        {
            // A pushed heart rate is stored for DoSendMCU5HR and time-stamped so the failsafe poll
            // stays idle. Outside UT mode it is also passed to HeartRateManager.
            try
            {
                LatestMCU5HR = newValue;
                LastMCU5HRSetTime = DateTime.Now;

                if (!OptionsManagement.GetInstance.IsUT)
                {
                    HeartRateManager.Instance.SetFiveKHzHeartRate(new SingleHeartRate(newValue, null, true));
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region Control Allowed
        public event EventHandler<ControlAllowedStateEventArgs> ControlAllowedStateChanged;

        public ControlAllowedState ControlAllowedState
        {
            get
            {
                return MyControlAllowedState;
            }
            set
            {
                // ControlAllowedStateChanged fires on every assignment.
                MyControlAllowedState = value;
                ControlAllowedStateChanged?.Invoke(this, new ControlAllowedStateEventArgs(MyControlAllowedState));
            }
        }
        #endregion

        #region Baudrate

        public bool IsBaud9600
        {
            get
            {
                // Returns false without a device or for a transport that is not a SerialTransport,
                // because the null access or the cast throws and is caught.
                try
                {
                    return ((SerialTransport)MyDevice.GetTransportObject()).Parameter.Baudrate == 9600;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Acceleration in m/s² used by SetSpeedImmediatly; it is 0.1 until GetMCU5Options sets it
        /// to the device's maximum.
        /// </summary>
        private float PerturbationAcceleration_mss = 0.1f;

        internal void GetMCU5Options(int recursiveCount = 0)
        {
            // Copies device limits into the option store. If the device rejects a read with
            // XRERR_NOT_IN_SELECT_MODE, the belt is stopped and the read retried; recursiveCount 0
            // to 4 allows five attempts before it gives up silently. Other device errors end it
            // without a message, and any other exception raises E160. Values copied before a
            // failure stay applied.
            if (recursiveCount > 4)
            {
                return;
            }
            int value = 0;
            int min = 0;
            int max = 0;
            try
            {
                // Option 'A' 5 holds the forward speed limit in units where 360 equals 1 m/s, that
                // is km/h × 100: 2500 becomes 2500 / 360 ≈ 6.94 m/s = 25 km/h. The same value
                // feeds all three max-speed options, and 'A' 4 feeds the reverse limit the same
                // way.
                MyOptions.GetOption('A', 5, ref value, ref min, ref max);
                ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxFUSpeed_144)).Value = new SpeedValue(value / 360.0, SpeedValue.UnitType.ms);
                ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_142)).Value = new SpeedValue(value / 360.0, SpeedValue.UnitType.ms);
                ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_244)).Value = new SpeedValue(value / 360.0, SpeedValue.UnitType.ms);

                MyOptions.GetOption('A', 4, ref value, ref min, ref max);
                ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140)).Value = new SpeedValue(value / 360.0, SpeedValue.UnitType.ms);

                // The elevator type becomes one of two selection indices: 0 when the device
                // reports 0, and 98 for any other value.
                MyOptions.GetOption('A', 89, ref value, ref min, ref max);
                ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123)).SelectedIndex = value == 0 ? 0 : 98;

                // 'A' 7 sets the elevation option's value and also its allowed minimum and
                // maximum, all taken as percent.
                MyOptions.GetOption('A', 7, ref value, ref min, ref max);
                ((OptionElevation)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222)).MinValue = new ElevationValue(min, ElevationValue.ElevationUnitEnum.Percent);
                ((OptionElevation)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222)).MaxValue = new ElevationValue(max, ElevationValue.ElevationUnitEnum.Percent);
                ((OptionElevation)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222)).Value = new ElevationValue(value, ElevationValue.ElevationUnitEnum.Percent);

                float minAccel = 0f, maxAccel = 0f;
                byte minNorm = 0, maxNorm = 0;

                // The maximum acceleration of the drive range becomes the perturbation
                // acceleration and, converted to a whole level, both max-acceleration options.
                MyDirectControl.GetDriveAccelDecelRange(ref minNorm, ref maxNorm, ref minAccel, ref maxAccel);
                PerturbationAcceleration_mss = maxAccel;
                ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxAcceleration_143)).Value = (int)new AccelerationValue(maxAccel).GetValue(AccelerationValue.AccelerationUnitEnum.Level);
                ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxAccelerationLevel_246)).Value = (int)new AccelerationValue(maxAccel).GetValue(AccelerationValue.AccelerationUnitEnum.Level);

                // Model code to label. Apart from 1, every listed code equals the first label
                // number × 256 plus the second; for example 1303 = 5 × 256 + 23 gives label 5.23.
                // A code not listed leaves the model name empty.
                MyOptions.GetOption('A', 3, ref value, ref min, ref max);

                string str = "";
                if (value == 1)
                {
                    str = "user-defined";
                }
                else if (value == 257)
                {
                    str = "1.1  mercury 4.0";
                }
                else if (value == 258)
                {
                    str = "1.2  mercury 4.0";
                }
                else if (value == 259)
                {
                    str = "1.3  mercury 4.0";
                }
                else if (value == 260)
                {
                    str = "1.4  mercury 4.0";
                }
                else if (value == 261)
                {
                    str = "1.5  mercury 4.0";
                }
                else if (value == 262)
                {
                    str = "1.6  mercury 4.0";
                }
                else if (value == 263)
                {
                    str = "1.7  mercury 4.0";
                }
                else if (value == 264)
                {
                    str = "1.8  mercury 4.0";
                }
                else if (value == 513)
                {
                    str = "2.1  stratos 4.0";
                }
                else if (value == 514)
                {
                    str = "2.2  stratos 4.0";
                }
                else if (value == 515)
                {
                    str = "2.3  stratos 4.0";
                }
                else if (value == 516)
                {
                    str = "2.4  stratos 4.0";
                }
                else if (value == 769)
                {
                    str = "3.1  venus 4.0";
                }
                else if (value == 770)
                {
                    str = "3.2  venus 4.0";
                }
                else if (value == 771)
                {
                    str = "3.3  venus 4.0";
                }
                else if (value == 772)
                {
                    str = "3.4  venus 4.0";
                }
                else if (value == 773)
                {
                    str = "3.5  venus 4.0";
                }
                else if (value == 774)
                {
                    str = "3.6  venus 4.0";
                }
                else if (value == 1025)
                {
                    str = "4.1  saturn 4.0";
                }
                else if (value == 1026)
                {
                    str = "4.2  saturn 4.0";
                }
                else if (value == 1027)
                {
                    str = "4.3  saturn 4.0";
                }
                else if (value == 1028)
                {
                    str = "4.4  saturn 4.0";
                }
                else if (value == 1029)
                {
                    str = "4.5  saturn 4.0";
                }
                else if (value == 1030)
                {
                    str = "4.6  saturn 4.0";
                }
                else if (value == 1031)
                {
                    str = "4.7  saturn 4.0";
                }
                else if (value == 1032)
                {
                    str = "4.8  saturn 4.0";
                }
                else if (value == 1033)
                {
                    str = "4.9  saturn 4.0";
                }
                else if (value == 1034)
                {
                    str = "4.10  saturn 4.0";
                }
                else if (value == 1281)
                {
                    str = "5.1  quasar 4.0";
                }
                else if (value == 1282)
                {
                    str = "5.2  quasar 4.0";
                }
                else if (value == 1283)
                {
                    str = "5.3  quasar 4.0";
                }
                else if (value == 1284)
                {
                    str = "5.4  quasar 4.0";
                }
                else if (value == 1285)
                {
                    str = "5.5  quasar 4.0";
                }
                else if (value == 1286)
                {
                    str = "5.6  quasar 4.0";
                }
                else if (value == 1287)
                {
                    str = "5.7  quasar 4.0";
                }
                else if (value == 1288)
                {
                    str = "5.8  quasar 4.0";
                }
                else if (value == 1289)
                {
                    str = "5.9  quasar 4.0";
                }
                else if (value == 1290)
                {
                    str = "5.10  quasar 4.0";
                }
                else if (value == 1291)
                {
                    str = "5.11  quasar 4.0";
                }
                else if (value == 1292)
                {
                    str = "5.12  quasar 4.0";
                }
                else if (value == 1303)
                {
                    str = "5.23  quasar 4.0 -10/+15 %";
                }
                else if (value == 1537)
                {
                    str = "6.1  stellar 4.0";
                }
                else if (value == 1538)
                {
                    str = "6.2  stellar 4.0";
                }
                else if (value == 1539)
                {
                    str = "6.3  stellar 4.0";
                }
                else if (value == 1540)
                {
                    str = "6.4  stellar 4.0";
                }
                else if (value == 1541)
                {
                    str = "6.5  stellar 4.0";
                }
                else if (value == 1542)
                {
                    str = "6.6  stellar 4.0";
                }
                else if (value == 1793)
                {
                    str = "7.1  pulsar 4.0";
                }
                else if (value == 1794)
                {
                    str = "7.2  pulsar 4.0";
                }
                else if (value == 2049)
                {
                    str = "8.1  pluto";
                }
                else if (value == 2050)
                {
                    str = "8.2  pluto";
                }
                else if (value == 2051)
                {
                    str = "8.3  pluto";
                }
                else if (value == 2052)
                {
                    str = "8.4  pluto";
                }



                ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101)).Value = str;
            }
            catch (XDOPDeviceException eee)
            {
                // Device not in select mode: the belt is stopped through MyUserControl.Stop and
                // the whole read is repeated with a higher count.
                if (eee.ErrorCode.Code == XRERR_NOT_IN_SELECT_MODE)
                {
                    MyUserControl.Stop();
                    GetMCU5Options(recursiveCount + 1);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }

        public uint ActualElevationIncrements
        {
            get
            {
                return 0;
            }
        }

        public EnergyValue CurrentEnergyConsumption
        {
            get
            {
                // Energy, distance, time, weight and height are not device values: they read and
                // write the current workout info in RMControl or the current user data, with
                // Height as altitude difference in metres.
                return RMControl.GetInstance.CurrentWorkoutInfo.EnergyConsumption;
            }
            set
            {
                RMControl.GetInstance.CurrentWorkoutInfo.EnergyConsumption = value;
            }
        }

        public double MET
        {
            get
            {
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public DistanceValue Distance
        {
            get
            {
                return RMControl.GetInstance.CurrentWorkoutInfo.CurrentDistance;
            }

            set
            {
                RMControl.GetInstance.CurrentWorkoutInfo.CurrentDistance = value;
            }
        }

        public int Time
        {
            get
            {
                return RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTime;
            }

            set
            {
                RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTime = value;
            }
        }

        public WeightValue Weight
        {
            get
            {
                return DisplayOptionsManagement.GetInstance.CurrentUserData.Weight;
            }

            set
            {
                DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = value;
            }
        }

        public double Height
        {
            get
            {
                return RMControl.GetInstance.CurrentWorkoutInfo.CurrentAltitudeDifference.GetValue(DistanceValue.DistanceUnitEnum.m);
            }

            set
            {
                RMControl.GetInstance.CurrentWorkoutInfo.CurrentAltitudeDifference = new DistanceValue((float)value);
            }
        }

        public ControlStateEnum ControlStatus
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        private void MyTerminal_BuzzerTimeChanged(byte newValue)
        {
            // Any positive buzzer time from the device plays the PC beep.
            if (newValue > 0)
            {
                Sounds.Instance.Beep(true);
            }
        }
        /// <summary>
        /// Previous user-control status; it is needed because a quick start happens only on a
        /// change to 1 from 0 or 9.
        /// </summary>
        byte LastControlStatus = 0;
        private void MyUserControl_ControlStatusChanged(byte newValue)
        {
            // Status 0 pauses a running profile. Status 1 coming from 0 or 9 starts a quick-start
            // profile, in its bicycle or treadmill-without-speed form, if the profile is stopped
            // or paused.
            if (newValue == 0 && RMControl.GetInstance.CurrentProfileState == ProfileState.Running)
            {
                RMControl.GetInstance.PauseProfile(true);
            }
            else if (newValue == 1)
            {
                if (LastControlStatus == 0 || LastControlStatus == 9)
                {
                    if (RMControl.GetInstance.CurrentProfileState == ProfileState.Stopped || RMControl.GetInstance.CurrentProfileState == ProfileState.Paused)
                    {
                        RMControl.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmillWithoutSpeed, ProfileMode.Quickstart, 0, false);
                    }
                }
            }
            // Status 9 sets the E-stop flag in qs once, pauses the profile, queues stop belt and
            // hold elevation and raises EmergencyStopChanged. Any other status clears the flag and
            // raises the event again. For 9 → 1 the quick start is requested before the flag is
            // cleared.
            if (newValue == 9)
            {
                if (!qs.EStop)
                {
                    qs.EStop = true;
                    RMControl.GetInstance.PauseProfile(true);
                    StopBelt();
                    HoldElevation();
                    EmergencyStopChanged?.Invoke(this, new QuickStopsEventArgs(qs));
                }
            }
            else if (qs.EStop)
            {
                qs.EStop = false;
                EmergencyStopChanged?.Invoke(this, new QuickStopsEventArgs(qs));
            }
            LastControlStatus = newValue;
        }

        public void UserControl_Stop()
        {
            try
            {
                // Sends the stop directly on the caller's thread, not through the queue. Only
                // XDOPException is caught and turned into E160; other exceptions reach the caller.
                if (MyUserControl != null)
                {
                    MyUserControl.Stop();
                }
            }
            catch (XDOP.Core.Exception.XDOPException eee)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "user control stop failed: " + eee.Message);
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }

        /// <summary>
        /// Stops the belt with the stop command of the user control service.
        /// </summary>
        public void DoStopBelt(bool quickstop, float? accel_ms)
        {
            try
            {
                // The belt-stop wait starts only for a positive speed. TargetSpeed is set to 0
                // locally without raising TargetSpeedChanged, and the device's FinalSpeed event
                // reports its own value later. Exceptions other than XDOPException, such as one
                // from a null MyUserControl, go to the caller, which is DoActionCommunication when
                // the stop comes from the queue.
                if (ActualSpeed.Value > 0)
                {
                    MyWaitingForBeltStop = true;
                }
                MyUserControl.Stop();
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Stop belt MCU5 with Stop action");
                MyTargetSpeed = new SpeedValue(0, SpeedValue.UnitType.ms);
                CurrentDriveState.SetState(SystemStateEnum.TargetValue);
            }
            catch (XDOP.Core.Exception.XDOPException eee)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Stop belt failed: " + eee.Message);
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }


        #region Events
        #region Important Operations
        public event EventHandler FIStateChanged;

        public event EventHandler<NewTargetEventArgs> NewTarget;

        public event EventHandler<DisplayBrightnessEventArgs> DisplayBrightnessChanged;
        #endregion

        #region Power
        public event EventHandler<PowerStateEventArgs> PowerStateChanged;
        #endregion


        #region Device Wut
        public event EventHandler UnlockDevice;
        #endregion

        #region Device Output Change
        /// <summary>
        /// Not to be raised by MMSR-Controlcode before measured device value is known
        /// </summary>
        public event EventHandler<SpeedValueEventArgs> DisplayMeasuredSpeedChanged;

        public event EventHandler<ElevationValueEventArgs> TargetElevationChanged;

        public event EventHandler<ElevationValueEventArgs> ActualElevationGradeChanged;

        public event EventHandler<SpeedValueEventArgs> ActualSpeedChanged;

        public event EventHandler<SpeedValueEventArgs> TargetSpeedChanged;
        #endregion

        #region Elevation System State
        public event EventHandler<ElevationSystemStateChangedEventArgs> ElevationSystemStateChanged;
        #endregion

        #region ConnectionChange

        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        #endregion
        #region Important Operations
        #region Emergency Stop
        public event EventHandler<QuickStopsEventArgs> EmergencyStopChanged;
        #endregion
        #endregion
        #region Shutdown
        public event EventHandler<ShutdownEventArgs> Shutdown;
        #endregion
        #region Transmit Finance Data

        public event EventHandler<KeyboardKeyChangedEventArgs> KeyChanged;
        #endregion
        #region Others

        public event EventHandler InvalidMSRVersion;

        public event EventHandler InvalidFiVersion;

        public event EventHandler<LogStringEventArgs> NewLogString;

        public event EventHandler<AccelerationEventArgs> AccelerationChanged;

        public event EventHandler SystemErrorsChanged;

        public event EventHandler FiErrorChanged;

        public event EventHandler<StepEventArgs> StepChanged;

        public event EventHandler SessionInterrupt;

        #endregion

        #endregion

        #region Thread Functions only

        public void AbortElevationReference()
        {
            // Queued like every command; DoAbortElevationReference holds the grade and marks the
            // elevation system as Error.
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.ABORTELEVATIONREFERENCE, new object[] { }));
                Monitor.Pulse(MyActions);
            }
        }

        public void Beep(int ms, bool force)
        {
            // Queued; DoBeep sends the length to the terminal as a single byte.
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.BEEP, new object[] { ms }));
                Monitor.Pulse(MyActions);
            }
        }

        public void DecrementElevation(ElevationSpeed elevationSpeed)
        {
            // Queued; DoDecrementElevation drives toward MinElevation rather than by a fixed step.
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.DECREMENTELEVATION, new object[] { elevationSpeed }));
                Monitor.Pulse(MyActions);
            }
        }

        public string GetConnectionParameter
        {
            get
            {
                // Returns "port baud" for a serial link, the same form TryConnect splits, the
                // address for TCP, and an empty string without a device or for other transports.
                if (MyDevice == null)
                {
                    return "";
                }
                ITransport t = MyDevice.GetTransportObject();
                if (t is SerialTransport)
                {
                    return ((SerialTransport)t).Parameter.Port + " " + ((SerialTransport)t).Parameter.Baudrate;
                }
                if (t is TCPTransport)
                {
                    return ((TCPTransport)t).GetParameter.Address.ToString();
                }
                return "";
            }
        }

        public void DisposeDevice(bool isShutdown, bool addE160)
        {
            // Abort is set first so the workers wind down; the device is then disposed with a 4 s
            // limit and the service references are cleared.
            Abort = true;
            try
            {
                bool MustWait = false;
                lock (this)
                {
                    if (MyDevice != null)
                    {
                        try
                        {
                            CurrentSerialText = "";
                            // The status handler is removed before disposal and then called once
                            // by hand with Released, so ConnectionChanged(false) is raised from
                            // its background task. Because Abort is already set, that handler adds
                            // no E160 of its own.
                            MyDevice.ConnectionStatus.ConnectionStatusFlagChanged -= ConnectionStatus_ConnectionStatusFlagChanged;
                            DoDisposeMCU5WithWait(4000);
                            ConnectionStatus_ConnectionStatusFlagChanged(null, new ConnectionStatusFlagChangedEventArgs(ConnectionStatus.ConnectionStatusFlag.Released));
                        }
                        catch (Exception)
                        {
                        }
                        MyDevice = null;
                        MyOptions = null;
                        MyDirectControl = null;
                        MyGeneralConfig = null;
                        MyTerminal = null;
                        MyUserControl = null;
                        MyMeasures = null;

                        MustWait = true;
                    }
                }
                // addE160 adds E160 with -1 as reset time, unlike the AutoResetTimePC6_E160 used
                // by other failures.
                if (addE160)
                {
                    ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", -1, true, "");
                }
                if (MustWait)
                {
                    Thread.Sleep(200);
                }
            }
            catch (Exception)
            {
            }
        }

        public void GetActualElevationGrade()
        {
            try
            {
                if (MyDirectControl != null)
                {
                    // Refreshes the cached actual elevation from the device without raising
                    // ActualElevationGradeChanged.
                    ActualElevation = new ElevationValue(MyDirectControl.ActualGrade);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }

        }


        public string GetFirmwareVersion(out string sw)
        {
            // sw receives this program's version; the return value is the device version from the
            // flash-update service, or "n/a" when that service is not bound.
            sw = OptionsManagement.SoftwareVersion;
            string hw = "n/a";
            if (MyUpdate != null)
            {
                MyUpdate.GetFirmwareVersion(ref hw);
            }
            return hw;
        }

        /// <summary>
        /// Returns the version of the device firmware
        /// </summary>
        /// <returns>Version</returns>
        public string GetFiVersion()
        {
            return "";
        }


        public void GetTotalDistance(ref uint totalDistance, out bool wasOnline)
        {
            totalDistance = 0;
            int temp = 0;
            int min = 0;
            int max = 0;
            wasOnline = false;
            // Counter option 'A' 92 is read only while online and with the belt below 0.1 km/h.
            // Otherwise, or on a device error, the result is 0 and wasOnline stays false; other
            // exceptions reach the caller. Run time ('A' 94) and up time ('A' 93) follow the same
            // rule, and the matching setters write the same option numbers.
            if (MyOptions != null && IsOnline && ActualSpeed.GetValue(SpeedValue.UnitType.kmh) < 0.1)
            {
                try
                {
                    MyOptions.GetOption('A', 92, ref temp, ref min, ref max);
                    totalDistance = (uint)temp;
                    wasOnline = true;
                    return;
                }
                catch (XDOPDeviceException)
                {
                }
            }
        }

        public void GetTotalElevationTime(ref uint totalElevationtime)
        {
            totalElevationtime = 0;
        }

        public void GetTotalRunTime(ref uint totalRuntime)
        {
            totalRuntime = 0;
            int temp = 0;
            int min = 0;
            int max = 0;
            if (MyOptions != null && IsOnline && ActualSpeed.GetValue(SpeedValue.UnitType.kmh) < 0.1)
            {
                try
                {
                    MyOptions.GetOption('A', 94, ref temp, ref min, ref max);
                    totalRuntime = (uint)temp;
                    return;
                }
                catch (XDOPDeviceException)
                {
                }
            }
        }

        public void GetTotalUpTime(ref uint totalUpTime)
        {
            totalUpTime = 0;

            int temp = 0;
            int min = 0;
            int max = 0;
            if (MyOptions != null && IsOnline && ActualSpeed.GetValue(SpeedValue.UnitType.kmh) < 0.1)
            {
                try
                {
                    MyOptions.GetOption('A', 93, ref temp, ref min, ref max);
                    totalUpTime = (uint)temp;
                    return;
                }
                catch (XDOPDeviceException)
                {
                }
            }
        }



        public void IncrementSpeed(AccelerationValue acceleration)
        {

            // Ignored while waiting for the belt to stop; an acceleration above MaxAcceleration is
            // cut down to it before queuing.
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
        public void DoHoldSpeed()
        {
            try
            {
                // Sends HoldSpeed through the user-control service and marks the drive as at
                // target; any exception becomes E160.
                if (MyDirectControl != null)
                {
                    MyUserControl.HoldSpeed();
                    CurrentDriveState.SetState(SystemStateEnum.TargetValue);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }

        public void DoIncrementSpeed(AccelerationValue acceleration)
        {
            try
            {
                // Incrementing gives the device the limit itself as its target: MaxSpeed when
                // running forward, 0 when in reverse, at the given acceleration. Stopping part-way
                // therefore needs HoldSpeed or a new speed command. DoDecrementSpeed does the same
                // toward 0 forward and toward MinSpeed in reverse.
                if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    float fVelocity = (float)OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms);
                    float fAcceleration = (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact);
                    lock (LockLatestAccelerationValue)
                    {
                        AccelerationSpeedValue = new AccelerationValue(fAcceleration);
                    }
                    MyDirectControl.SetDriveSpeed(fVelocity, 0, fAcceleration);

                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Increment speed (forward): " + fVelocity + " m/s, acceleration: " + fAcceleration + " m/s²");
                    CurrentDriveState.SetState(SystemStateEnum.Incrementing);
                }
                else
                {
                    float fAcceleration = (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact);
                    lock (LockLatestAccelerationValue)
                    {
                        AccelerationSpeedValue = new AccelerationValue(fAcceleration);
                    }
                    MyDirectControl.SetDriveSpeed(0, 0, fAcceleration);
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Increment speed (reverse: 0 m/s, acceleration: " + fAcceleration + " m/s²");
                    CurrentDriveState.SetState(SystemStateEnum.Incrementing);
                }
            }
            catch (Exception)
            {

                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }

        public void DoDecrementSpeed(AccelerationValue acceleration)
        {
            try
            {
                // Unlike DoIncrementSpeed, only XDOPException is caught here. Other exceptions
                // reach DoActionCommunication, which adds E160 unless Abort is set.
                if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    float fAcceleration = (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact);
                    MyDirectControl.SetDriveSpeed(0, 0, fAcceleration);
                    lock (LockLatestAccelerationValue)
                    {
                        AccelerationSpeedValue = new AccelerationValue(fAcceleration);
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Decrement speed (forward): 0 m/s, acceleration: " + fAcceleration.ToString("N2") + " m/s²");
                    CurrentDriveState.SetState(SystemStateEnum.Decrementing);
                }
                else
                {
                    float fVelocity = (float)OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms);
                    float fAcceleration = (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact);
                    MyDirectControl.SetDriveSpeed(fVelocity, 0, fAcceleration);
                    lock (LockLatestAccelerationValue)
                    {
                        AccelerationSpeedValue = new AccelerationValue(fAcceleration);
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Increment speed (forward): " + fVelocity + " m/s, acceleration: " + fAcceleration.ToString("N2") + " m/s²");
                    CurrentDriveState.SetState(SystemStateEnum.Decrementing);
                }
            }
            catch (XDOP.Core.Exception.XDOPException aaa)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Decrement speed failed: " + aaa.Message);
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }
        public void DoHoldElevation()
        {

            try
            {
                // The debounce slot is emptied first, so a pending small elevation change is not
                // queued after the hold.
                SetElevationActionToWait = new XDOPAction(XDOPActionEnum.NONE, null);
                // Hydraulic or IsBeast setups take the grade that HoldGrade returns as the new
                // target. Otherwise the user-control service holds the grade.
                if (OptionsManagement.GetInstance.UseHydraulic || OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175) != 0)
                {
                    TargetElevation = new ElevationValue(HydraulicCommunication.Instance.HoldGrade(), ElevationValue.ElevationUnitEnum.grade);
                    CurrentElevationState.SetState(SystemStateEnum.TargetValue);
                }
                else if (MyUserControl != null)
                {
                    MyUserControl.HoldGrade();
                    CurrentElevationState.SetState(SystemStateEnum.TargetValue);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }

        public void DecrementSpeed(AccelerationValue acceleration)
        {
            // Same guards as IncrementSpeed: ignored while the belt is stopping, and the
            // acceleration is capped at MaxAcceleration.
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

        public void HoldSpeed()
        {
            // FIFO queue: a hold runs only after the speed commands already waiting ahead of it.
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.HOLDSPEED, null));
                Monitor.Pulse(MyActions);
            }
        }
        public void IncreaseAcceleration()
        {
            // Works only during a running profile. The level is raised by one while it stays below
            // both 7 and the MaxAcceleration level; a value in another unit is first converted to
            // a level and truncated. Level 3 with max level 5 becomes 4, and level 5 stays 5.
            // TargetSpeed is then sent again with the resulting acceleration, even if it did not
            // change.
            if (RMControl.GetInstance.CurrentProfileState != ProfileState.Running)
            {
                return;
            }
            lock (LockLatestAccelerationValue)
            {
                if (AccelerationSpeedValue != null)
                {
                    if (AccelerationSpeedValue.AccelerationType == AccelerationValue.AccelerationUnitEnum.Level)
                    {
                        if (AccelerationSpeedValue.Value < 7)
                        {
                            if (AccelerationSpeedValue.Value < OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level))
                            {
                                AccelerationSpeedValue = new AccelerationValue(AccelerationSpeedValue.Value + 1, AccelerationValue.AccelerationUnitEnum.Level);
                            }
                        }
                    }
                    else
                    {
                        if (AccelerationSpeedValue.GetValue(AccelerationValue.AccelerationUnitEnum.Level) < OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level))
                        {
                            int currLevel = (int)AccelerationSpeedValue.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
                            if (currLevel < 7)
                            {
                                AccelerationSpeedValue = new AccelerationValue(currLevel + 1, AccelerationValue.AccelerationUnitEnum.Level);
                            }

                        }
                    }
                }
            }
            SetSpeed(TargetSpeed, AccelerationSpeedValue);
        }
        public void IncrementElevation(ElevationSpeed elevationSpeed)
        {
            // Queued; DoIncrementElevation drives toward the maximum elevation rather than by a
            // fixed step.
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.INCREMENTELEVATION, new object[] { elevationSpeed }));
                Monitor.Pulse(MyActions);
            }
        }

        public void ElevationUp()
        {
            try
            {
                // Runs on the caller's thread, not through the queue, and raises the elevation by
                // pressing and releasing terminal key 'U'. ElevationDown instead calls DecGrade on
                // the user-control service.
                if (MyTerminal != null)
                {
                    MyTerminal.KeyDown('U');
                    MyTerminal.KeyUp('U');
                    CurrentElevationState.SetState(SystemStateEnum.Incrementing);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }
        public void ElevationDown()
        {
            try
            {
                if (MyUserControl != null)
                {
                    MyUserControl.DecGrade();
                    CurrentElevationState.SetState(SystemStateEnum.Decrementing);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }


        public void InjectKeys(uint keys)
        {
            // Keys from the terminal (argument) and the remote control are combined by bitwise OR,
            // so a key counts as pressed when either source holds it. The bits are 0x01
            // SpeedMinus, 0x02 SpeedPlus, 0x04 Stop, 0x08 ElevationDown, 0x10 ElevationUp, 0x20
            // Start, 0x40 Pause, 0x80 Menu and 0x100 CoolDown.
            uint gbit1 = keys;
            uint gbit2 = RemoteControl.CurrentKeyState;
            uint gbit3 = gbit2 | gbit1;

            List<KeyboardKeyChangedEventArgs.KeyEvent> changedKeys = new List<KeyboardKeyChangedEventArgs.KeyEvent>();
            bool Stop = (gbit3 & 0x04) == 0x04;
            bool Start = (gbit3 & 0x20) == 0x20;
            bool SpeedMinus = (gbit3 & 0x01) == 0x01;
            bool SpeedPlus = (gbit3 & 0x02) == 0x02;
            bool ElevationDown = (gbit3 & 0x08) == 0x08;
            bool ElevationUp = (gbit3 & 0x10) == 0x10;
            bool Pause = (gbit3 & 0x40) == 0x40;
            bool Menu = (gbit3 & 0x80) == 0x80;
            bool CoolDown = (gbit3 & 0x100) == 0x100;

            // Only keys whose state differs from MyKeys are reported, all in one KeyChanged event:
            // 0x22 with nothing pressed before reports Start and SpeedPlus as pressed.
            if (MyKeys[KeyboardKey.Pause] != Pause)
            {
                changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Pause, Pause));
            }
            if (MyKeys[KeyboardKey.Menu] != Menu)
            {
                changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Menu, Menu));
            }
            if (MyKeys[KeyboardKey.CoolDown] != CoolDown)
            {
                changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.CoolDown, CoolDown));
            }
            if (MyKeys[KeyboardKey.Stop] != Stop)
            {
                changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Stop, Stop));
            }
            if (MyKeys[KeyboardKey.Start] != Start)
            {
                changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Start, Start));
            }
            if (MyKeys[KeyboardKey.SpeedMinus] != SpeedMinus)
            {
                changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.SpeedMinus, SpeedMinus));
            }
            if (MyKeys[KeyboardKey.SpeedPlus] != SpeedPlus)
            {
                changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.SpeedPlus, SpeedPlus));
            }
            if (MyKeys[KeyboardKey.ElevationDown] != ElevationDown)
            {
                changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.ElevationDown, ElevationDown));
            }
            if (MyKeys[KeyboardKey.ElevationUp] != ElevationUp)
            {
                changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.ElevationUp, ElevationUp));
            }
            MyKeys[KeyboardKey.Stop] = Stop;
            MyKeys[KeyboardKey.Start] = Start;
            MyKeys[KeyboardKey.SpeedMinus] = SpeedMinus;
            MyKeys[KeyboardKey.SpeedPlus] = SpeedPlus;
            MyKeys[KeyboardKey.ElevationDown] = ElevationDown;
            MyKeys[KeyboardKey.ElevationUp] = ElevationUp;
            MyKeys[KeyboardKey.Menu] = Menu;
            MyKeys[KeyboardKey.Pause] = Pause;
            MyKeys[KeyboardKey.CoolDown] = CoolDown;

            if (KeyChanged != null && changedKeys.Count > 0)
            {
                KeyChanged(this, new KeyboardKeyChangedEventArgs(changedKeys));
            }
        }

        /// <summary>
        /// Last reported state of each key. SimulateKeyPress and SimulateKeyRelease change it too,
        /// so a simulated press is reported as released by the next InjectKeys whose bits lack that
        /// key.
        /// </summary>
        private Dictionary<KeyboardKey, bool> MyKeys = new Dictionary<KeyboardKey, bool>();



        public bool ResetSystemErrors(uint errorFlags, out uint newFlags)
        {
            // Both resets are always attempted, setting 'A' 1 and 'U' 1 to 0. newFlags becomes 0
            // only when both succeed; otherwise the flags passed in are returned. The status
            // thread's next poll reloads the real flags from the device.
            int errorNo = 0;
            bool ret1 = setOption('A', 1, 0, out errorNo);
            bool ret2 = setOption('U', 1, 0, out errorNo);
            if (ret2 && ret1)
            {
                newFlags = 0;
            }
            else
            {
                newFlags = errorFlags;
            }
            return ret1 && ret2;
        }

        public void Restart(bool restart)
        {
        }

        public bool SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut)
        {
            return false;
        }

        public void SetElevation(ElevationValue target, ElevationSpeed speed)
        {

            // The target is checked before anything is queued: above MaxElevation or below
            // MinElevation it throws ArgumentOutOfRangeException. A null or zero speed becomes
            // ElevationSpeed(1).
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

            if (speed == null)
            {
                speed = new ElevationSpeed(1);
            }
            if (speed.SpeedinGpS == 0)
            {
                speed = new ElevationSpeed(1);
            }

            // A target within 0.1 of the current target, after rounding the difference to one
            // decimal, is not queued at once. It replaces the debounce slot and wakes the wait
            // task, which queues it 600 ms later unless a larger change or DoHoldElevation empties
            // the slot first. From target 5.0, a request for 5.1 is deferred and one for 6.0 is
            // queued now. TargetElevation changes immediately either way.
            if (Math.Abs(Math.Round(TargetElevation.GetValueForCurrentUnit() - target.GetValueForCurrentUnit(), 1)) <= 0.1)
            {
                lock (LockObjectSetElevationWaitMessage)
                {
                    TargetElevation = target;
                    SetElevationActionToWait = new XDOPAction(XDOPActionEnum.SETELEVATION, new object[] { target, speed });
                    Monitor.Pulse(LockObjectSetElevationWaitMessage);
                }
            }
            else
            {
                AddSetElevationToActions(target, speed);
            }
        }

        private void AddSetElevationToActions(ElevationValue target, ElevationSpeed speed)
        {
            // Keeps at most one SETELEVATION in the queue. It empties the debounce slot and
            // removes every queued SETELEVATION, stepping the index back after each removal so the
            // shifted entry is checked and stopping once the count reaches 0. Then it appends the
            // new one. Older elevation targets are dropped; other commands keep their order.
            lock (LockObjectSetElevationWaitMessage)
            {
                SetElevationActionToWait = new XDOPAction(XDOPActionEnum.NONE, null);
            }
            lock (MyActions)
            {
                if (CountSetElevationinActionsQueue > 0)
                {
                    for (int index = 0; index < MyActions.Count; index++)
                    {
                        if (MyActions[index].Action == XDOPActionEnum.SETELEVATION)
                        {
                            MyActions.RemoveAt(index);
                            CountSetElevationinActionsQueue--;
                            if (CountSetElevationinActionsQueue == 0)
                            {
                                break;
                            }
                            else
                            {
                                index--;
                            }
                        }
                    }
                }
                TargetElevation = target;
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETELEVATION, new object[] { target, speed }));
                CountSetElevationinActionsQueue++;
                Monitor.Pulse(MyActions);
            }
        }

        public void DoSetElevation(ElevationValue target, ElevationSpeed speed)
        {
            try
            {
                // Hydraulic or IsBeast setups send the latest TargetElevation in grade, rather
                // than the dequeued target, with the requested speed, and raise NewTarget. With
                // the MCU5 elevator, the dequeued target goes to the device in percent. The
                // elevation state is set to target even when neither path ran.
                if (OptionsManagement.GetInstance.UseHydraulic || OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175)!=0)
                {
                    HydraulicCommunication.Instance.SetGrade(LastElevationValueSet.Elevation.GetValue(ElevationValue.ElevationUnitEnum.grade), speed.SpeedinGpS);
                    NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, target, speed));
                }
                else if (MyDirectControl != null)
                {
                    MyDirectControl.SetElevatorGrade((float)target.GetValue(ElevationValue.ElevationUnitEnum.Percent));
                    CurrentElevationState.SetState(SystemStateEnum.TargetValue);
                }
                CurrentElevationState.SetState(SystemStateEnum.TargetValue);
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }
        public void SetElevationRAW(uint targetIncrements)
        {
        }



        public void SetFeedBackLines(bool line1High, bool line2High)
        {

        }


        public bool SetFiPassThrough(bool activatePassThrough)
        {
            return false;
        }



        /// <summary>
        /// Returns the size of an MSR-Options list
        /// </summary>
        /// <param name="optionLevel">Level</param>
        /// <param name="no">List</param>
        /// <param name="size">Size to return</param>
        /// <returns>Worked well</returns>
        public bool GetOptionListSize(char optionLevel, byte no, ref byte size)
        {
            try
            {
                if (MyOptions == null)
                {
                    return false;
                }
                MyOptions.GetListSize(optionLevel, no, ref size);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the value of an entry in an MSR-Options list
        /// </summary>
        /// <param name="optionLevel">Level</param>
        /// <param name="no">List</param>
        /// <param name="index">Index of entry</param>
        /// <param name="ivalue">Value of entry</param>
        /// <returns>Worked well</returns>
        public bool GetOptionListEntry(char optionLevel, byte no, byte index, ref int ivalue)
        {
            try
            {
                if (MyOptions == null)
                {
                    return false;
                }
                MyOptions.GetListEntry(optionLevel, no, index, ref ivalue);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the version of the MSR-Options
        /// </summary>
        /// <param name="version">Version of MSR-Option</param>
        /// <returns>Worked well</returns>
        public bool GetOptionVersion(ref string version)
        {
            try
            {

                if (MyOptions == null)
                {
                    return false;
                }
                MyOptions.GetVersion(ref version);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the value of an MSRInterface.MSROption from the MSR
        /// </summary>
        /// <param name="optionLevel">Level of option</param>
        /// <param name="optionNumber">Option to return</param>
        /// <param name="optionValue">Value to return</param>
        /// <param name="minValue">Minimum value allowed for optionNumber</param>
        /// <param name="maxValue">Maximum value allowed for optionNumber</param>
        /// <returns>Worked well</returns>
        public bool GetOption(char optionLevel, byte optionNumber, ref int optionValue, ref int minValue, ref int maxValue)
        {
            try
            {
                if (MyOptions == null)
                {
                    return false;
                }
                MyOptions.GetOption(optionLevel, optionNumber, ref optionValue, ref minValue, ref maxValue);
                return true;
            }
            catch (XDOPDeviceException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the value of an MSRInterface.MSROption on MSR
        /// </summary>
        /// <param name="optionLevel">Level of option</param>
        /// <param name="optionNumber">Option to set</param>
        /// <param name="optionValue">Value to set</param>
        /// <returns>Worked well</returns>
        public bool setOption(char optionLevel, byte optionNumber, int optionValue, out int errorCode)
        {
            errorCode = 0;
            try
            {
                if (MyOptions == null)
                {
                    return false;
                }
                // Every write carries a random byte and a checksum: (level + number + value) mod
                // 256, plus the random byte in byte arithmetic, then XOR 87. For 'U' (85), 40 and
                // 1 with random 200 this gives 126 + 200 = 326 → 70, and 70 ^ 87 = 17.
                int rnd = new Random().Next(0, 256);
                byte chk = (byte)(((((0 + optionLevel) + optionNumber) + optionValue)) % 256);
                chk += (byte)rnd;
                chk ^= (byte)87;
                MyOptions.SetOption(optionLevel, optionNumber, optionValue, (byte)rnd, chk);
                return true;
            }
            catch (XDOPDeviceException eee3)
            {
                // Device error codes 833, 826 and 800 are passed back in errorCode; every other
                // failure returns false with errorCode 0.
                if (eee3.ErrorCode.Code == XRERR_NO_CUR_COM_PROTOCOL_CHANGE)
                {
                    errorCode = XRERR_NO_CUR_COM_PROTOCOL_CHANGE;
                }
                if (eee3.ErrorCode.Code == XRERR_OUT_OF_RANGE)
                {
                    errorCode = XRERR_OUT_OF_RANGE;
                }
                if (eee3.ErrorCode.Code == XRERR_NOT_IN_SELECT_MODE)
                {
                    errorCode = XRERR_NOT_IN_SELECT_MODE;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void GetMSROption(string name, out string value, bool raiseE153Error = true)
        {
            value = "";
        }

        public void SetMSROption(string name, string value)
        {

        }

        public void SetNewHydraulicPC6Values(byte[] newValues)
        {
        }



        public void SetSpeedPerturbation(SpeedValue target, AccelerationValue acceleration)
        {
            // Same range checks as SetSpeed, but the acceleration is queued without the
            // MaxAcceleration cap.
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
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETSPEED, new object[] { target, acceleration }));
                Monitor.Pulse(MyActions);
            }
        }

        public void SetSpeed(SpeedValue target, AccelerationValue acceleration)
        {
            // Ignored while the belt is stopping. Forward, the target must lie between 0 and
            // MaxSpeed; in reverse, between MinSpeed and 0. Anything else is logged and throws
            // ArgumentOutOfRangeException. With MinSpeed at −5 km/h in reverse, −3 is accepted and
            // +1 rejected. An acceleration above MaxAcceleration is cut down to it before queuing.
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

            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETSPEED, new object[] { target, acceleration }));
                Monitor.Pulse(MyActions);
            }

        }

        public void SetSpeedImmediatly(SpeedValue target, AccelerationValue acceleration)
        {
            try
            {
                // Bypasses the queue, the range checks and the belt-stop wait, and sends the
                // target on the caller's thread, ramping at PerturbationAcceleration_mss.
                if (MyDirectControl != null)
                {
                    MyDirectControl.SetDriveSpeed((float)target.GetValue(SpeedValue.UnitType.ms), 0, PerturbationAcceleration_mss);
                    CurrentDriveState.SetState(SystemStateEnum.TargetValue);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }

        public bool SetSystemDateTime(byte year, byte month, byte day, byte hour, byte minute, byte second)
        {

            return true;
        }

        /// <summary>
        /// Sets the total distance on MSR
        /// </summary>
        /// <param name="totalDistance">Distance</param>
        /// <returns>Worked well</returns>
        public bool SetTotalDistance(uint totalDistance)
        {
            if (MyOptions == null)
            {
                return false;
            }
            int error = 0;
            try
            {
                // setOption catches its own exceptions, so failures show up here as a false
                // return.
                return setOption('A', 92, (int)totalDistance, out error);
            }
            catch (Exception eee3)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "SetTotalDistance (" + eee3.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
            return false;
        }

        public bool SetTotalElevationTime(uint totalElevationtime)
        {

            return true;
        }

        /// <summary>
        /// Sets the total runtime on MSR
        /// </summary>
        /// <param name="totalRunTime">Runtime</param>
        /// <returns>Worked well</returns>
        public bool SetTotalRunTime(uint totalRunTime)
        {
            if (MyOptions == null)
            {
                return false;
            }
            int error = 0;
            try
            {
                return setOption('A', 94, (int)totalRunTime, out error);
            }
            catch (Exception eee3)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "SetTotalRuntime (" + eee3.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
            return false;
        }

        /// <summary>
        /// Sets the total uptime on MSR
        /// </summary>
        /// <param name="totalUpTime">Uptime</param>
        /// <returns>Worked well</returns>
        public bool SetTotalUpTime(uint totalUpTime)
        {
            if (MyOptions == null)
            {
                return false;
            }
            int error = 0;
            try
            {
                return setOption('A', 93, (int)totalUpTime, out error);
            }
            catch (Exception eee3)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "SetTotalUpTime (" + eee3.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
            return false;
        }

        public void SimulateKeyPress(KeyboardKey key)
        {
            List<KeyboardKeyChangedEventArgs.KeyEvent> changedKeys = new List<KeyboardKeyChangedEventArgs.KeyEvent>();
            // A press is reported only when the key is not already down in MyKeys, and
            // SimulateKeyRelease works the other way round. A key missing from MyKeys throws
            // KeyNotFoundException.
            if (MyKeys[key])
            {
                return;
            }
            MyKeys[key] = true;
            changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(key, true));

            if (KeyChanged != null)
            {
                KeyChanged(this, new KeyboardKeyChangedEventArgs(changedKeys));
            }
        }

        public void SimulateKeyRelease(KeyboardKey key)
        {
            List<KeyboardKeyChangedEventArgs.KeyEvent> changedKeys = new List<KeyboardKeyChangedEventArgs.KeyEvent>();
            if (!MyKeys[key])
            {
                return;
            }
            MyKeys[key] = false;
            changedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(key, false));

            if (KeyChanged != null)
            {
                KeyChanged(this, new KeyboardKeyChangedEventArgs(changedKeys));
            }
        }

        public void StopBelt(float? accel_ms = null)
        {
            // Queued like other commands, so the stop runs after any commands already waiting
            // ahead of it; the emergency-stop handlers use this same path.
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.STOPBELT, new object[] { accel_ms }));
                Monitor.Pulse(MyActions);
            }
        }


        #region Elevation Reference and Running Direction
        public void StartElevationReference()
        {
            // Queued only when not yet referenced; DoStartElevationReference checks the state
            // again when it runs.
            if (CurrentElevationSystemState != ElevationSystemState.Referenced)
            {
                lock (MyActions)
                {
                    MyActions.Add(new XDOPAction(XDOPActionEnum.STARTELEVATIONREFERENCE, new object[] { }));
                    Monitor.Pulse(MyActions);
                }
            }
        }
        public bool IsRunningDirectionForward()
        {
            // Forward means the device allows a positive maximum speed; without a direct-control
            // service the answer is forward. Device errors reach the caller, and in the failsafe
            // thread such an error ends that thread.
            if (MyDirectControl == null)
            {
                return true;
            }
            float min = 0, max = 0;
            MyDirectControl.GetDriveSpeedRange(ref min, ref max);
            return max > 0;
        }

        public bool ChangeRunningDirection(bool forward)
        {
            // Does not switch the direction itself. It blocks the caller and polls the device
            // range every 500 ms until the range allows the requested direction (max > 0 forward,
            // min < 0 reverse) or AbortRDChange is set, and returns false only in the latter case.
            if (MyDirectControl == null)
            {
                return false;
            }
            float min = 0, max = 0;
            MyDirectControl.GetDriveSpeedRange(ref min, ref max);
            while (!AbortRDChange && (forward ? max <= 0 : min >= 0))
            {
                System.Threading.Thread.Sleep(500);
                MyDirectControl.GetDriveSpeedRange(ref min, ref max);
            }
            if (AbortRDChange)
            {
                return false;
            }
            return true;
        }



        #endregion

        #endregion

        #region Private Actions of Things

        private void DoBeep(int ms)
        {
            try
            {
                if (MyTerminal != null)
                {
                    // The duration goes out as one byte, so only 0 to 255 pass unchanged; 300
                    // arrives as 44.
                    MyTerminal.Beep((byte)ms);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }



        private void DoAbortElevationReference()
        {
            try
            {
                // Holds the grade where it is and marks the elevation system as Error, which
                // raises ElevationSystemStateChanged.
                if (MyUserControl != null)
                {
                    MyUserControl.HoldGrade();
                    CurrentElevationState.SetState(SystemStateEnum.TargetValue);
                    CurrentElevationSystemState = ElevationSystemState.Error;
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }

        public void DoDecrementElevation(ElevationSpeed elevationSpeed)
        {
            try
            {
                // A null speed falls back to option RM_DefaultElevationSpeed_221.
                if (elevationSpeed == null)
                {
                    elevationSpeed = new ElevationSpeed(OptionsManagement.GetInstance.GetOptionDoubleValue(OptionsManagement.AvailableOptions.RM_DefaultElevationSpeed_221));
                }

                CurrentElevationState.SetState(SystemStateEnum.Decrementing);
                // TargetElevation is set to MinElevation before SetElevation(MinElevation), so in
                // the hydraulic case the difference is 0. The request then goes through the
                // debounce slot and reaches DoSetElevation about 600 ms later, while NewTarget is
                // raised right away.
                TargetElevation = OptionsManagement.GetInstance.MinElevation;
                if (OptionsManagement.GetInstance.UseHydraulic || OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175) != 0)
                {
                    SetElevation(OptionsManagement.GetInstance.MinElevation, elevationSpeed);
                    NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, OptionsManagement.GetInstance.MinElevation, null));
                }
                else if (MyDirectControl != null)
                {
                    MyDirectControl.SetElevatorGrade((float)OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent));
                    CurrentElevationState.SetState(SystemStateEnum.Decrementing);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }

        public void DoIncrementElevation(ElevationSpeed elevationSpeed)
        {
            try
            {
                // Mirror of DoDecrementElevation toward the maximum. The target written first
                // comes from option RM_MaxElevation_222, while the command uses OptionsManagement
                // MaxElevation. A null speed is passed on, and SetElevation then uses
                // ElevationSpeed(1).
                CurrentElevationState.SetState(SystemStateEnum.Incrementing);
                TargetElevation = ((OptionElevation)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222)).Value;
                if (OptionsManagement.GetInstance.UseHydraulic || OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175) != 0)
                {
                    SetElevation(OptionsManagement.GetInstance.MaxElevation, elevationSpeed);
                    NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, OptionsManagement.GetInstance.MaxElevation, null));
                }
                else if (MyDirectControl != null)
                {
                    MyDirectControl.SetElevatorGrade((float)OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent));
                    CurrentElevationState.SetState(SystemStateEnum.Incrementing);
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }

        private void DoStartElevationReference()
        {
            try
            {
                // Referencing drives the elevator to grade 0 and marks the state Referencing; the
                // device's elevation events switch it to Referenced once the actual value reaches
                // 0.
                if (CurrentElevationSystemState != ElevationSystemState.Referenced)
                {
                    if (MyDirectControl != null)
                    {
                        MyDirectControl.SetElevatorGrade(0);
                        CurrentElevationState.SetState(SystemStateEnum.Decrementing);
                        CurrentElevationSystemState = ElevationSystemState.Referencing;
                    }
                }
                else if (CurrentElevationSystemState != ElevationSystemState.Referenced)
                {
                    CurrentElevationSystemState = ElevationSystemState.Referenced;
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true, "");
            }
        }
        #endregion

        #region Functions on Thread
        private void DoActionCommunication()
        {
            // The single consumer of MyActions. Each turn takes the oldest entry under the lock,
            // or waits up to 100 ms for a Pulse, so Abort is noticed within that time. Commands
            // run outside the lock, so producers are not blocked by device calls. Without a
            // direct-control service a dequeued command is dropped.
            while (!Abort)
            {
                bool isNew = false;
                XDOPAction action = new XDOPAction(XDOPActionEnum.STOPBELT, null);
                lock (MyActions)
                {
                    if (MyActions.Count > 0)
                    {
                        action = MyActions[0];
                        MyActions.RemoveAt(0);
                        if (action.Action == XDOPActionEnum.SETELEVATION)
                        {
                            CountSetElevationinActionsQueue--;
                        }
                        isNew = true;
                    }
                    else
                    {
                        Monitor.Wait(MyActions, 100);
                    }
                }
                if (isNew && MyDirectControl != null)
                {
                    #region Functions on trhead
                    try
                    {
                        if (MyDevice != null)
                        {
                            // A connection reported as Aborted, or one without a status object, is
                            // disposed before the command runs. The command then finds its service
                            // null or fails, and because DisposeDevice has set Abort, such a
                            // failure is not logged.
                            if (MyDevice.ConnectionStatus == null || MyDevice.ConnectionStatus.Status == ConnectionStatus.ConnectionStatusFlag.Aborted)
                            {
                                DisposeDevice(false, false);
                            }

                        }
                        switch (action.Action)
                        {
                            case XDOPActionEnum.KEYCHANGE:
                                DoChangeTerminalKey((char)action.Parameter[0], (bool)action.Parameter[1]);
                                break;
                            case XDOPActionEnum.ABORTELEVATIONREFERENCE:
                                DoAbortElevationReference();
                                break;
                            case XDOPActionEnum.BEEP:
                                DoBeep((int)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.DECREMENTELEVATION:
                                DoDecrementElevation((ElevationSpeed)action.Parameter[0]);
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
                            case XDOPActionEnum.INCREMENTSPEED:
                                DoIncrementSpeed((AccelerationValue)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.SETELEVATION:
                                DoSetElevation((ElevationValue)action.Parameter[0], (ElevationSpeed)action.Parameter[1]);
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
                        }
                    }
                    catch (Exception eee)
                    {
                        // Failures while shutting down are ignored; otherwise they are logged and
                        // recorded as E160.
                        if (!Abort)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error Do Things: " + eee.Message);
                            ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
                        }
                    }
                    #endregion
                }
            }
        }

        private void StartDoThings()
        {
            #region Dispose

            // Waits up to 2 s for the previous action worker before starting the status thread,
            // the action worker and the elevation debounce task; all three end when Abort is set.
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
            #endregion
            #region Execution Thread
            Abort = false;
            #endregion
            Thread MyStatusThread = new System.Threading.Thread(() =>
            {
                byte errorMask = 0;
                byte temp = 0;
                byte sys = 0;
                try
                {
                    while (!Abort)
                    {
                        // Every 2 s, minus the time the work took, and not during a firmware
                        // update, the device error mask is read along with a system byte and a
                        // temperature byte. Fixed values are ORed into the mask for each set bit
                        // of the other two bytes. The whole byte is compared with the stored
                        // flags, and SystemErrorsChanged fires only on a change.
                        DateTime latest = DateTime.Now;
                        if (!MCU5Update.Instance.UpdateRunning)
                        {
                            MyGeneralConfig.GetErrors(ref errorMask, ref sys, ref temp);
                            if ((sys & 0x1) == 0x1)///M5 Timeout
                            {
                                errorMask = (byte)(errorMask | 30);
                            }
                            if ((sys & 0x2) == 0x2)///Temperatur
                            {
                                errorMask = (byte)(errorMask | 50);
                            }
                            if ((temp & 0x1) == 0x1)
                            {
                                errorMask = (byte)(errorMask | 21);
                            }
                            if ((temp & 0x2) == 0x2)
                            {
                                errorMask = (byte)(errorMask | 20);
                            }

                            if (errorMask != (byte)MyCurrentSystemErrorFlags)
                            {
                                try
                                {
                                    MyCurrentSystemErrorFlags = (RunningMachineErrorMCU5)errorMask;
                                }
                                catch (Exception)
                                {
                                    Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Unknown MCU5 error: " + errorMask);
                                    ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", -1, true, "");
                                    DoDisposeMCU5WithWait(4000);
                                }



                                if (SystemErrorsChanged != null)
                                {
                                    SystemErrorsChanged(this, new EventArgs());
                                }
                            }
                        }
                        double sleepTime = 2000 - DateTime.Now.Subtract(latest).TotalMilliseconds;
                        if (sleepTime > 0)
                        {
                            Thread.Sleep((int)sleepTime);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception ends the status thread, disposes the device and sets MyDevice
                    // to null, which also ends the failsafe thread's loop.
                    try
                    {
                        lock (this)
                        {

                            if (MyDevice != null)
                            {
                                DoDisposeMCU5WithWait(4000);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    MyDevice = null;
                }
            });
            MyStatusThread.Start();

            MyDoThingsTask = Task.Run(() =>
            {
                DoActionCommunication();
            });

            // Debounce task for small elevation changes. While the slot is empty it waits on
            // LockObjectSetElevationWaitMessage, woken by SetElevation or after 1 s to recheck
            // Abort. Once the slot is filled it waits 600 ms outside the lock, so further requests
            // can replace the content, then queues whatever is still in the slot.
            Task.Run(async () =>
            {
                while (!Abort)
                {
                    lock (LockObjectSetElevationWaitMessage)
                    {
                        if (SetElevationActionToWait.Action == XDOPActionEnum.NONE)
                        {
                            Monitor.Wait(LockObjectSetElevationWaitMessage, 1000);
                            continue;
                        }
                    }
                    await Task.Delay(600);
                    lock (LockObjectSetElevationWaitMessage)
                    {
                        if (SetElevationActionToWait.Action != XDOPActionEnum.NONE)
                        {
                            AddSetElevationToActions((ElevationValue)SetElevationActionToWait.Parameter[0], (ElevationSpeed)SetElevationActionToWait.Parameter[1]);
                        }
                    }
                }
            });
        }

        #endregion


        private void ConnectionStatus_ConnectionStatusFlagChanged(object sender, ConnectionStatusFlagChangedEventArgs e)
        {
            ConnectionStatus.ConnectionStatusFlag newValue = e.NewStatus;
            // Any status other than Connected tears the connection down on a thread-pool task, so
            // the XDOP thread raising the event is not blocked by disposal.
            if (newValue != ConnectionStatus.ConnectionStatusFlag.Connected)
            {
                Task.Run(() =>
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "MCU5 connection state changed: " + newValue.ToString());
                    // Only the first report while running adds E160. Then Abort stops the workers,
                    // ConnectionChanged(false) is raised, the device is disposed with a 4 s limit,
                    // the services are cleared and the action worker gets 2 s to end.
                    if (!Abort)
                    {
                        Abort = true;
                        ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true, "");
                    }
                    Abort = true;
                    if (ConnectionChanged != null)
                    {
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                    }
                    if (MyDevice != null)
                    {
                        try
                        {
                            DoDisposeMCU5WithWait(4000);
                        }
                        catch (Exception)
                        {
                        }
                        MyDevice = null;
                        MyDirectControl = null;
                        MyGeneralConfig = null;
                        MyUpdate = null;
                        MyUserControl = null;
                        MyTerminal = null;
                        MyOptions = null;
                        MyMeasures = null;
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
                });
            }
        }

        #region Events
        private void MyBasicRemote_TargetSpeedChanged(float newValue)
        {
            // The device's final speed in m/s becomes TargetSpeed. NewTarget carries it with the
            // current acceleration, followed by TargetSpeedChanged.
            MyTargetSpeed = new SpeedValue(newValue, SpeedValue.UnitType.ms);
            NewTarget?.Invoke(this, new NewTargetEventArgs(MyTargetSpeed, AccelerationSpeedValue, null, null));
            if (TargetSpeedChanged != null)
            {
                TargetSpeedChanged(this, new SpeedValueEventArgs(MyTargetSpeed));
            }
        }

        private void MyBasicRemote_ActualSpeedChanged(float newValue)
        {
            // The device's actual speed in m/s; WaitingForBeltStop tests this value for 0.
            MyActualSpeed = new SpeedValue(newValue, SpeedValue.UnitType.ms);
            if (ActualSpeedChanged != null)
            {
                ActualSpeedChanged(this, new SpeedValueEventArgs(MyActualSpeed));
            }
        }

        private void MyBasicRemote_TargetElevationChanged(float newValue)
        {
            // A reported target of 100 or more is not stored as a target; it only marks the
            // elevator Unreferenced, unless it is already Referenced.
            if (newValue >= 100f)
            {
                if (CurrentElevationSystemState != ElevationSystemState.Referenced)
                {
                    CurrentElevationSystemState = ElevationSystemState.Unreferenced;
                }
            }
            else
            {
                // A target of 0 while the actual value is 100 starts Referencing. The target is
                // then stored and announced, and hydraulic or IsBeast setups forward it in grade
                // at the default elevation speed.
                if (newValue == 0f && ActualElevation.Value == 100 && CurrentElevationSystemState != ElevationSystemState.Referencing)
                {
                    CurrentElevationSystemState = ElevationSystemState.Referencing;
                }
                TargetElevation = new ElevationValue(newValue);
                NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, TargetElevation, null));

                if (OptionsManagement.GetInstance.UseHydraulic || OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175) != 0)
                {
                    HydraulicCommunication.Instance.SetGrade(LastElevationValueSet.Elevation.GetValue(ElevationValue.ElevationUnitEnum.grade), OptionsManagement.GetInstance.GetOptionDoubleValue(OptionsManagement.AvailableOptions.RM_DefaultElevationSpeed_221));
                }
            }

        }



        /// <summary>
        /// Reader thread of the hydraulic link. The thread sets this field to null itself on exit,
        /// and TryConnect joins it before reconnecting.
        /// </summary>
        private Thread HydraulicThread;

        private void ReadHydraulicValuesThread()
        {
            // Every 600 ms it reads state and actual and target grade from the hydraulic
            // controller, marks the elevation system Referenced, publishes ElevatorState and
            // ActualElevationGrade and sends a keep-alive. Any read, keep-alive or other failure
            // raises E153 and E166, closes the link and ends the thread, which does not restart by
            // itself.
            bool FirstDone = true;
            try
            {
                FirstDone = true;
                int lastKeys = 0;
                ElevatorStateEnum estate;
                double Velocity, elevation, elevationTarget;
                while (!Abort)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(600);
                        if (!HydraulicCommunication.Instance.GetData(out estate, out elevation, out elevationTarget, out Velocity, out lastKeys))
                        {
                            ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive(true);
                            ErrorManagement.GetInstance.AddError(RunningMachineError.E166_HydraulicConnection_Error, "", -1, true, "");
                            HydraulicCommunication.Instance.Close();
                            lock (this)
                            {
                                HydraulicThread = null;
                            }
                            return;
                        }
                        // The first good read pulses this object's monitor, which releases
                        // TryConnect from its 5.5 s wait.
                        if (FirstDone)
                        {
                            FirstDone = false;
                            lock (this)
                            {
                                Monitor.Pulse(this);
                            }
                        }
                        if (CurrentElevationSystemState != ElevationSystemState.Referenced)
                        {
                            CurrentElevationSystemState = ElevationSystemState.Referenced;
                        }
                    }
                    catch (Exception eee)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic error " + eee.Message + eee.StackTrace);
                        HydraulicCommunication.Instance.Close();
                        lock (this)
                        {
                            HydraulicThread = null;
                        }
                        ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive(true);
                        ErrorManagement.GetInstance.AddError(RunningMachineError.E166_HydraulicConnection_Error, "", -1, true, "");
                        return;
                    }
                    ElevatorState = estate;
                    ActualElevationGrade = new ElevationValue(elevation, ElevationValue.ElevationUnitEnum.grade);
                    if (HydraulicManagement.Instance.ServiceKeyActive)
                    {
                        // With the service key active, the controller's own target wins when it
                        // differs from the stored one by more than 1 grade after rounding to three
                        // decimals. Stored 5.000 and reported 6.5 differ by 1.5, so
                        // TargetElevation becomes 6.5; 5.8 would be ignored.
                        if (Math.Abs(Math.Round(elevationTarget, 3) - Math.Round(LastElevationValueSet.Elevation.GetValue(ElevationValue.ElevationUnitEnum.grade), 3)) > 1)
                        {
                            TargetElevation = new ElevationValue(elevationTarget, ElevationValue.ElevationUnitEnum.grade);
                        }
                    }
                    try
                    {
                        HydraulicCommunication.Instance.SetKeepAlive();
                    }
                    catch (Exception eee)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic error 1 " + eee.Message + eee.StackTrace);
                        ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive(true);
                        ErrorManagement.GetInstance.AddError(RunningMachineError.E166_HydraulicConnection_Error, "", -1, true, "");
                        HydraulicCommunication.Instance.Close();
                        lock (this)
                        {
                            HydraulicThread = null;
                        }
                        return;
                    }
                }
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic read end");
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception eee)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic error 2" + eee.Message + eee.StackTrace);
                ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive(true);
                ErrorManagement.GetInstance.AddError(RunningMachineError.E166_HydraulicConnection_Error, "", -1, true, "");
                HydraulicCommunication.Instance.Close();
                lock (this)
                {
                    HydraulicThread = null;
                }
                return;
            }
            lock (this)
            {
                HydraulicThread = null;
            }
        }

        private void MyBasicRemote_ActualElevationChanged(float newValue)
        {
            // An actual value of 100 while the target is 0 marks Referencing, and an actual value
            // of 0 marks Referenced. ActualElevationGradeChanged fires on every report, changed or
            // not.
            ActualElevation = new ElevationValue(newValue);
            if (newValue == 100 && TargetElevation.Value == 0 && CurrentElevationSystemState != ElevationSystemState.Referencing)
            {
                CurrentElevationSystemState = ElevationSystemState.Referencing;
            }
            else if (newValue == 0 && CurrentElevationSystemState != ElevationSystemState.Referenced)
            {
                CurrentElevationSystemState = ElevationSystemState.Referenced;
            }
            if (ActualElevationGradeChanged != null)
            {
                ActualElevationGradeChanged(this, new ElevationValueEventArgs(ActualElevation));
            }
        }

        #endregion

        #region Douhleton Safetyness

        public bool DoDisposeMCU5WithWait(int timeout)
        {
            // Runs the device's DisposeDevice on a task and waits at most timeout ms, so a hung
            // device does not hold callers that keep this object's lock. Returns false on timeout
            // or when disposal threw. Cancelling the token after the task has started does not
            // stop it, so a hung disposal keeps running in the background.
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            Task task = Task.Factory.StartNew(() =>
            {
                if (MyDevice != null)
                {
                    MyDevice.DisposeDevice();
                }
            }, cancellationTokenSource.Token);
            if (Task.WaitAny(new Task[] { task }, TimeSpan.FromMilliseconds(timeout)) < 0)
            {
                cancellationTokenSource.Cancel();
                return false;
            }
            else if(task.Exception != null)
            {
                cancellationTokenSource.Cancel();
                return false;
            }
            return true;
        }
        #endregion



        public static event EventHandler IsSearchingChanged;
        private static bool MyIsSearching = false;
        public static bool IsSearching
        {
            get
            {
                return MyIsSearching;
            }
            set
            {
                // IsSearchingChanged fires on every assignment, with a null sender.
                MyIsSearching = value;
                IsSearchingChanged?.Invoke(null, new EventArgs());
            }
        }

        public static object LockSearch = new object();

        static List<CancellationTokenSource> cancellationTokens = new System.Collections.Generic.List<System.Threading.CancellationTokenSource>();
        public static void StopSearch()
        {
            // Cancels every registered search token if a search is running, and always sets
            // IsSearching to false.
            if (IsSearching)
            {
                lock (LockSearch)
                {
                    foreach (CancellationTokenSource ctk in cancellationTokens)
                    {
                        try
                        {
                            ctk.Cancel();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            IsSearching = false;
        }

        private static void RemoveSearch(CancellationTokenSource tk)
        {
            // Removes a finished port search; the last removal sets IsSearching to false.
            lock (LockSearch)
            {
                try
                {
                    if (cancellationTokens.Contains(tk))
                    {
                        cancellationTokens.Remove(tk);
                    }
                }
                catch (Exception)
                {
                }
                if (cancellationTokens.Count == 0)
                {
                    IsSearching = false;
                }
            }
        }
        public static async Task StartSearchDevices()
        {
            // Returns at once when a search is already running. Ports used by TWN4Basic,
            // NRF_BLE_API and BLED112_API, and Bluetooth ports, are skipped. The internal RS-232
            // name is added unless IsNUC1. Ports are searched one after another, each with its own
            // token, first as MCU5 and then through MSRInterface.SearchPort, and found devices go
            // to UDPBroadcast. All exceptions are swallowed.
            if (IsSearching)
            {
                return;
            }
            IsSearching = true;
            lock (LockSearch)
            {
                cancellationTokens.Clear();
            }
            #region Search Device
            try
            {
                XDOP.Core.Description.DescriptionCache.GetInstance.UseCache = true;
                string[] ports = System.IO.Ports.SerialPort.GetPortNames();

                string twn4Port = TWN4Basic.GetTWNPortName();
                System.IO.Ports.SerialPort portBLE = BLED112_API.GetPort(BLED112_API.InstanceType.Sensor);
                System.IO.Ports.SerialPort portBLEFTMS = BLED112_API.GetPort(BLED112_API.InstanceType.FTMSMaster);
                if (!OptionsManagement.GetInstance.IsNUC1)
                {
                    List<string> portsNuc = new List<string>(ports);
                    portsNuc.Add(ProtocolManagement.InternalX900);
                    ports = portsNuc.ToArray();
                }
                bool searchDone = false;
                string portNRF = NRF_BLE_API.GetPort();
                foreach (string port in ports)
                {
                    if (NativeMethods.IsBluetoothPort(port))
                    {
                        continue;
                    }

                    if (twn4Port != null && twn4Port != "" && port == twn4Port)
                    {
                        continue;
                    }
                    if (portNRF != null && portNRF != "" && port == portNRF)
                    {
                        continue;
                    }
                    if (portBLE != null && portBLE.PortName != "" && portBLE.PortName != null && port == portBLE.PortName)
                    {
                        continue;
                    }

                    if (portBLEFTMS != null && portBLEFTMS.PortName != "" && portBLEFTMS.PortName != null && port == portBLEFTMS.PortName)
                    {
                        continue;
                    }
                    searchDone = true;
                    CancellationTokenSource tk = new CancellationTokenSource();
                    lock (LockSearch)
                    {
                        cancellationTokens.Add(tk);
                    }

                    await Task.Run(async () =>
                    {

                        UDPBroadcast.UDPDevice ud = await SearchPort(port, tk.Token);
                        if (ud != null)
                        {
                            UDPBroadcast.Instance.AddUDPDevice(ud);
                        }
                        else
                        {
                            ud = await MSRInterface.SearchPort(port, tk.Token);
                            if (ud != null)
                            {
                                UDPBroadcast.Instance.AddUDPDevice(ud);
                            }
                        }
                        RemoveSearch(tk);
                    }, tk.Token);
                }
                // With no usable port the search still shows as running for 3 s before StopSearch
                // ends it.
                if (ports.Length == 0 || !searchDone)
                {
                    await Task.Delay(3000);
                    StopSearch();
                }

            }
            catch (Exception)
            {
            }
            #endregion
        }
        internal static async Task<UDPBroadcast.UDPDevice> SearchPort(string port, CancellationToken tk)
        {
            // Tries 115200 baud first, then 9600, on a fresh transport each time. A device whose
            // general-config service answers SetProtocolParams, GetFirmwareVersion and
            // GetSerialNumber is returned as a UDPDevice named "port baud", the form TryConnect
            // splits, after disposing the device and closing the transport. Returns null on
            // cancellation or when neither rate finds a device.
            UDPBroadcast.UDPDevice retVal = null;
            List<ITransport> transports = new List<ITransport>();
            bool Found = false;
            for (int i = 0; i < 2; i++)
            {
                if (tk.IsCancellationRequested)
                {
                    return retVal;
                }
                if (Found)
                {
                    continue;
                }
                transports.Clear();
                try
                {
                    if (port == ProtocolManagement.InternalX900)
                    {
                        transports.Add(new Communication.Protocols.RS232InternalTransport(i == 0 ? 115200 : 9600));
                    }
                    else
                    {
                        transports.Add(SerialTransport.getIXDOPComs(new SerialTransportParameter(port, (uint)(i == 0 ? 115200 : 9600))).ToArray()[0]);
                    }
                    IDevices Device = DeviceFinder.GetInstance.FindByType(new Uri("urn:schemas-galdevia-org:device:MCU5Treadmill:1"), transports, new ProtocolOptions());
                    if (tk.IsCancellationRequested)
                    {
                        try
                        {
                            foreach (IDevice DeviceObj in Device)
                            {
                                DeviceObj.Dispose();
                            }
                            transports[0].Close();
                        }
                        catch (Exception)
                        {

                        }
                        return retVal;
                    }
                    if (Device != null)
                    {
                        if (Device.Count > 0)
                        {
                            Dictionary<string, object> Output = new Dictionary<string, object>();
                            IDevice MyAvailableDevice = Device.First();
                            try
                            {
                                string sw = "";
                                IService service = null;
                                foreach (XDOP.Level2.Service service2 in MyAvailableDevice.Services)
                                {
                                    if (service2.ServiceTypeIdentifier == XDOP.schemas_galdevia_org.service.TreadmillGeneralConfig.CodeGeneratorServiceType)
                                    {
                                        service = service2;
                                        break;
                                    }
                                }
                                if (service == null)
                                {
                                    MyAvailableDevice.Dispose();
                                    transports[0].Close();
                                    continue;
                                }

                                Dictionary<string, object> Arguments = new Dictionary<string, object>();
                                Arguments.Add("processChecksum", true);
                                Arguments.Add("appendCRLF", false);
                                Arguments.Add("outputDescNames", false);
                                Output.Clear();
                                service.InvokeAction("SetProtocolParams", Arguments, ref Output);
                                service.InvokeAction("GetFirmwareVersion", new Dictionary<string, object>(), ref Output);
                                sw = ((string)Output["version"]);


                                // The version is parsed only as a check: a non-numeric major or
                                // minor throws, and the catch below moves on to the next baud
                                // rate.
                                int first = sw.IndexOf('.');
                                if (first != -1)
                                {
                                    int second = sw.IndexOf('.', first + 1);
                                    if (second != -1)
                                    {
                                        Int32.Parse(sw.Substring(0, first));
                                        Int32.Parse(sw.Substring(first + 1, second - first - 1));
                                    }
                                }
                                char c1 = ' ', c2 = ' ', c3 = ' ';
                                uint num8 = 0;
                                Arguments.Clear();
                                Output.Clear();
                                service.InvokeAction("GetSerialNumber", Arguments, ref Output);

                                // The outputs are unboxed with exact types, so a reply holding
                                // other types throws and this baud rate is skipped.
                                c1 = (char)Output["code1"];
                                c2 = (char)Output["code2"];
                                c3 = (char)Output["code3"];
                                num8 = (uint)Output["num8"];

                                string MyCurrentSerialText = "";
                                // Same serial number format as ActSerial.
                                string Nums = num8.ToString("00000000");
                                if (c1 == '3')
                                {
                                    if (c2 == '0' && c3 == '0')
                                    {
                                        MyCurrentSerialText = "cos300" + Nums.Substring(0, 2) + "va" + Nums.Substring(2, 2) + "-" + Nums.Substring(4);
                                    }
                                    else
                                    {
                                        MyCurrentSerialText = "cos300" + Nums.Substring(0, 2) + "-" + c2 + c3 + "va" + Nums.Substring(2, 2) + "-" + Nums.Substring(4);
                                    }
                                }
                                else
                                {
                                    MyCurrentSerialText = c1 + "" + c2 + c3 + num8.ToString("00000000");
                                }
                                retVal = new UDPBroadcast.UDPDevice(port + " " + (i == 0 ? "115200" : "9600"), false, "TreadmillMCU5", MyCurrentSerialText, sw, "", UDPBroadcast.GetModelName(MyCurrentSerialText));
                                Found = true;
                                MyAvailableDevice.Dispose();
                                transports[0].Close();
                                return retVal;
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    if (MyAvailableDevice != null)
                                    {
                                        MyAvailableDevice.Dispose();
                                    }
                                    transports[0].Close();
                                }
                                catch (Exception)
                                {

                                }
                                continue;
                            }
                        }
                    }
                    transports[0].Close();
                }
                catch (Exception)
                {
                    try
                    {
                        transports[0].Close();
                    }
                    catch (Exception)
                    {

                    }
                    continue;
                }
            }
            return retVal;
        }
    }
}
