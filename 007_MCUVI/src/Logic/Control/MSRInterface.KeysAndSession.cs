/*
 * Bridges the device's internal control service to the rest of the program and runs the device
 * session and the queued device actions. Key bitmasks from the service, or from InjectKeys, are
 * merged with the remote control's key state, compared with the last stored state, and published
 * through KeyChanged. Property setters store speed, elevation, brightness and elevation system
 * state, then raise the matching events; the elevation system state also drives the referenced
 * flag and error E121. The session moves through Unknown, Stopped and InSession via
 * DoStartSession, DoContinueSession and DoStopSession, and leaving InSession raises
 * SessionInterrupt. DoActionCommunication is a worker loop that takes actions from the shared
 * MyActions list under its lock and sends each one to the matching Do method.
 */
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication.Protocols.External;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static CodeGenerator.IDeviceObjectMSR;
using static MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice;
using static XDOP.schemas_galdevia_org.service.ISInternalControl;

namespace MCU_VI.Logic.Control {
    public partial class MSRInterface : IMSRInterface {

        /// <summary>
        /// Ignored while the hydraulic option is on. The timestamp is written before the property
        /// is set, because ActualElevationGradeChanged handlers run inside the setter and will
        /// already see the new time.
        /// </summary>
        private void MyInternalControlService_ActualElevationChanged(float newValue) {
            if (OptionsManagement.GetInstance.UseHydraulic) return;
            this.LastActualElevationIncrements.TimeStamp = System.DateTime.Now;
            ActualElevationGrade = new BaseUnits.ElevationValue(newValue, BaseUnits.ElevationValue.ElevationUnitEnum.Percent);
        }

        /// <summary>
        /// Reads the current elevation from the service and republishes it as a percent value. It
        /// does nothing when there is no service, and if the read throws, the exception is
        /// swallowed and the previous grade is kept.
        /// </summary>
        public void GetActualElevationGrade() {
            try {
                if (MyInternalControlService != null) {
                    ActualElevationGrade = new ElevationValue(MyInternalControlService.ActualElevation, ElevationValue.ElevationUnitEnum.Percent);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Injected keys go through the same handler as device keys. They replace LatestMSRKeyState
        /// and are still ORed with the remote control state.
        /// </summary>
        public void InjectKeys(uint keys) {
            this.MyInternalControlService_KeyStateChanged(keys);
        }

        /// <summary>
        /// The stored device state is the raw value, but key events come from the OR of the device
        /// and remote masks, so a key held on either source counts as pressed. Example: newValue 4
        /// and remote 32 give a combined 36, so Stop and Start both read as pressed.
        /// </summary>
        private void MyInternalControlService_KeyStateChanged(uint newValue) {
            LatestMSRKeyState = newValue;

            var combinedKeys = RemoteControl.CurrentKeyState | newValue;

            MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "Keys changed: " + newValue.ToString() + ", Remote state: " +
                RemoteControl.CurrentKeyState.ToString() + ", combined: " + combinedKeys.ToString());

            // Holds only the keys whose pressed state differs from the state stored by the
            // previous call.
            var MyKeyEvent = new List<KeyboardKeyChangedEventArgs.KeyEvent>();

            // Bit mapping: 1 SpeedMinus, 2 SpeedPlus, 4 Stop, 8 ElevationDown, 16 ElevationUp, 32
            // Start, 64 Pause, 128 Menu, 256 CoolDown. All other bits are ignored.
            var MyStopState = (combinedKeys & 4u) == 4u;
            bool MyStartState = (combinedKeys & 32u) == 32u;
            bool MySpeedMinusState = (combinedKeys & 1u) == 1u;
            bool MySpeedPlusState = (combinedKeys & 2u) == 2u;
            bool MyElevationDownState = (combinedKeys & 8u) == 8u;
            bool MyElevationUpState = (combinedKeys & 16u) == 16u;
            var MyMenuState = (combinedKeys & 128u) == 128u;
            var MyPauseState = (combinedKeys & 64u) == 64u;
            bool MyCoolDownState = (combinedKeys & 256u) == 256u;

            // Changed keys are added in a fixed order (Pause, Menu, CoolDown, Stop, Start,
            // SpeedMinus, SpeedPlus, ElevationDown, ElevationUp), whatever order the bits changed
            // in.
            if (MyCurrentState[KeyboardKey.Pause] != MyPauseState) {
                MyKeyEvent.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Pause, MyPauseState));
            }
            if (MyCurrentState[KeyboardKey.Menu] != MyMenuState) {
                MyKeyEvent.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Menu, MyMenuState));
            }
            if (MyCurrentState[KeyboardKey.CoolDown] != MyCoolDownState) {
                MyKeyEvent.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.CoolDown, MyCoolDownState));
            }
            if (MyCurrentState[KeyboardKey.Stop] != MyStopState) {
                MyKeyEvent.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Stop, MyStopState));
            }
            if (MyCurrentState[KeyboardKey.Start] != MyStartState) {
                MyKeyEvent.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Start, MyStartState));
            }
            if (MyCurrentState[KeyboardKey.SpeedMinus] != MySpeedMinusState) {
                MyKeyEvent.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.SpeedMinus, MySpeedMinusState));
            }
            if (MyCurrentState[KeyboardKey.SpeedPlus] != MySpeedPlusState) {
                MyKeyEvent.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.SpeedPlus, MySpeedPlusState));
            }
            if (MyCurrentState[KeyboardKey.ElevationDown] != MyElevationDownState) {
                MyKeyEvent.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.ElevationDown, MyElevationDownState));
            }
            if (MyCurrentState[KeyboardKey.ElevationUp] != MyElevationUpState) {
                MyKeyEvent.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.ElevationUp, MyElevationUpState));
            }

            // The new state is stored only after every comparison is done, so the next call diffs
            // against this combined mask.
            MyCurrentState[KeyboardKey.Stop] = MyStopState;
            MyCurrentState[KeyboardKey.Start] = MyStartState;
            MyCurrentState[KeyboardKey.SpeedMinus] = MySpeedMinusState;
            MyCurrentState[KeyboardKey.SpeedPlus] = MySpeedPlusState;
            MyCurrentState[KeyboardKey.ElevationDown] = MyElevationDownState;
            MyCurrentState[KeyboardKey.ElevationUp] = MyElevationUpState;
            MyCurrentState[KeyboardKey.Menu] = MyMenuState;
            MyCurrentState[KeyboardKey.Pause] = MyPauseState;
            MyCurrentState[KeyboardKey.CoolDown] = MyCoolDownState;

            // Raised on every call, even when the event list is empty, for example when the same
            // mask arrives twice.
            if (KeyChanged != null) {
                KeyChanged(this, new KeyboardKeyChangedEventArgs(MyKeyEvent));
            }
        }

        public event EventHandler<KeyboardKeyChangedEventArgs> KeyChanged;
        public event EventHandler<SpeedValueEventArgs> ActualSpeedChanged;
        public event EventHandler<SpeedValueEventArgs> DisplayMeasuredSpeedChanged;
        public event EventHandler<SpeedValueEventArgs> MeasuredSpeed1Changed;
        public event EventHandler<NewTargetEventArgs> NewTarget;
        public event EventHandler<DisplayBrightnessEventArgs> DisplayBrightnessChanged;

        /// <summary>
        /// The value is stored only when a service exists and has taken it; otherwise the setter
        /// has no effect and the getter keeps returning the old value. This setter does not raise
        /// DisplayBrightnessChanged.
        /// </summary>
        public byte DisplayBrightness {
            get { return MyDisplayBrightness; }
            set {
                if (MyInternalControlService != null) {
                    MyInternalControlService.DisplayBrightness = value;
                    MyDisplayBrightness = value;
                }
            }
        }

        /// <summary>
        /// The event is raised on every assignment, including one with an unchanged value.
        /// </summary>
        public SpeedValue ActualSpeed {
            get { return MyActualSpeed; }
            set {
                MyActualSpeed = value;
                if (ActualSpeedChanged != null) {
                    ActualSpeedChanged(this, new SpeedValueEventArgs(MyActualSpeed));
                }
            }
        }

        public SpeedValue DisplayMeasuredSpeed {
            get { return MyDisplayMeasuredSpeed; }
            set {
                MyDisplayMeasuredSpeed = value;
                if (DisplayMeasuredSpeedChanged != null) {
                    DisplayMeasuredSpeedChanged(this, new SpeedValueEventArgs(MyDisplayMeasuredSpeed));
                }
            }
        }

        public event EventHandler<SpeedValueEventArgs> TargetSpeedChanged;

        /// <summary>
        /// Logs the new target in km/h with two decimals, then notifies listeners. Like the other
        /// setters, it raises the event even when the value is unchanged.
        /// </summary>
        public SpeedValue TargetSpeed {
            get { return MyTargetSpeed; }
            set {
                MyTargetSpeed = value;
                MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "New target speed: " + value.GetValueString(BaseUnits.SpeedValue.UnitType.kmh, 2) + " km/h");
                if (TargetSpeedChanged != null) {
                    TargetSpeedChanged(this, new SpeedValueEventArgs(MyTargetSpeed));
                }
            }
        }

        /// <summary>
        /// Every assignment recomputes ElevationSystemIsReferenced (true only for Referenced),
        /// raises ElevationSystemStateChanged, and then either adds or resets error E121.
        /// </summary>
        public ElevationSystemState CurrentElevationSystemState {
            get { return MyCurrentElevationSystemState; }
            set {
                MyCurrentElevationSystemState = value;
                if (MyCurrentElevationSystemState == ElevationSystemState.Referenced) {
                    MyElevationSystemIsReferenced = true;
                }
                else {
                    MyElevationSystemIsReferenced = false;
                }
                if (ElevationSystemStateChanged != null) {
                    ElevationSystemStateChanged(this, new ElevationSystemStateChangedEventArgs(value));
                }
                // Only the Error state adds E121. The total elevation time is logged on a
                // background task so the setter does not wait for the device query, which means
                // that log line can appear after AddError. If the query throws, nothing is logged.
                if (value == ElevationSystemState.Error) {
                    uint totalElevationTime = 0;
                    Task.Run(() => {
                        try {
                            GetInstance.GetTotalElevationTime(ref totalElevationTime);
                            Logger.Instance.Log(Logger.LogLevel.LongTerm, "About to add E121. Total elevation time so far: " + TimeValueConverter.FormatTime((int) totalElevationTime) + " " + TimeValueConverter.GetUnitStringForTime(totalElevationTime));
                        }
                        catch (Exception) {
                        }
                    });
                    Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E121_ElevationIncrement, null, 25);
                }
                else {
                    // Any state other than Error clears E121, so a later Referenced or other state
                    // removes a pending elevation increment error.
                    Service.ErrorManagement.GetInstance.ResetErrorOrServiceNote(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E121_ElevationIncrement);
                }
            }
        }

        public event EventHandler<ElevationValueEventArgs> ActualElevationGradeChanged;

        public ElevationValue ActualElevationGrade {
            get { return MyActualElevationGrade; }
            set {
                MyActualElevationGrade = value;
                if (ActualElevationGradeChanged != null) {
                    ActualElevationGradeChanged(this, new ElevationValueEventArgs(MyActualElevationGrade));
                }
            }
        }

        public event EventHandler<ElevationValueEventArgs> TargetElevationChanged;
        public event EventHandler<ElevationSystemStateChangedEventArgs> ElevationSystemStateChanged;
        public event EventHandler<QuickStopsEventArgs> EmergencyStopChanged;
        public event EventHandler<ShutdownEventArgs> Shutdown;
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        public event EventHandler InvalidMSRVersion;
        public event EventHandler InvalidFiVersion;
        public event EventHandler FiUpdateAvailable;
        public event EventHandler<LogStringEventArgs> NewLogString;
        public event EventHandler<AccelerationEventArgs> AccelerationChanged;
        public event EventHandler SystemErrorsChanged;
        public event EventHandler FiErrorChanged;
        public static event EventHandler InstanceCreated;
        public event EventHandler<PowerStateEventArgs> PowerStateChanged;
        public event EventHandler<StepEventArgs> StepChanged;

        /// <summary>
        /// The getter returns the elevation held by LastElevationValueSet. The event carries that
        /// stored value read back after Set, not the raw value passed in.
        /// </summary>
        public ElevationValue TargetElevation {
            get {
                return LastElevationValueSet.Elevation;
            }
            set {
                LastElevationValueSet.Set(value);
                MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "New target elevation: " + value.GetValueString(BaseUnits.ElevationValue.ElevationUnitEnum.Percent, 2) + " %");
                if (TargetElevationChanged != null) {
                    TargetElevationChanged(this, new ElevationValueEventArgs(LastElevationValueSet.Elevation));
                }
            }
        }

        public bool ElevationSystemIsReferenced {
            get { return MyElevationSystemIsReferenced; }
        }


        /// <summary>
        /// SessionInterrupt fires only on a change from InSession to a different state, and before
        /// the field is written, so handlers still see InSession. Example: InSession to Unknown
        /// fires it, while Stopped to Unknown and InSession to InSession do not.
        /// </summary>
        private SessionStateEnum PrivateCurrentSessionState {
            get { return MyCurrentSessionState; }
            set {
                if (value != SessionStateEnum.InSession && this.MyCurrentSessionState == SessionStateEnum.InSession) {
                    if (this.SessionInterrupt != null) {
                        this.SessionInterrupt(this, new EventArgs());
                    }
                }
                MyCurrentSessionState = value;
            }
        }

        public event EventHandler FIStateChanged;

        /// <summary>
        /// Read-only to callers; the state changes only through the session methods in this class.
        /// </summary>
        public SessionStateEnum CurrentSessionState {
            get {
                return PrivateCurrentSessionState;
            }
        }

        /// <summary>
        /// Reports false when no service is connected.
        /// </summary>
        public bool IsShutdown {
            get {
                return MyInternalControlService != null ? MyInternalControlService.Shutdown : false;
            }
        }

        public bool IncompatibelMSRVersion {
            get {
                return InvalidMSRVersionFound;
            }
            set {
                InvalidMSRVersionFound = value;
            }
        }

        /// <summary>
        /// Runs the feedback line call directly on the caller's thread, unlike the SETFEEDBACKLINES
        /// action, which runs on the worker thread.
        /// </summary>
        public void SetFeedBackLines(bool line1High, bool line2High) {
            DoSetFeedBackLines(line1High, line2High);
        }

        public bool IncompatibelFiVersion {
            get {
                return InvalidFiVersionFound;
            }
            set {
                InvalidFiVersionFound = value;
            }
        }

        public QuickStopsAndEStop CurrentQuickStopAndEStop {
            get {
                return MyNewQuickStopsAndEStop;
            }
        }

        /// <summary>
        /// Works only while InSession; in any other state it just logs. How a failure is handled
        /// depends on the exception type, and most failures also change the session state, so the
        /// next DoStartSession may be allowed again.
        /// </summary>
        public void DoContinueSession() {
            if (PrivateCurrentSessionState == SessionStateEnum.InSession) {
                try {
                    if (MyInternalControlService != null) {
                        DateTime start = DateTime.Now;
                        ushort MyErrorCode = 0;
                        MyInternalControlService.ContinueSession(ref MyErrorCode);
                        DateTime end = DateTime.Now;
                        // The measured time includes the full service round trip. Calls slower
                        // than 500 ms are logged together with the current profile time.
                        if (end.Subtract(start).TotalMilliseconds > 500) {
                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Continue session (" + RMControl.GetInstance.CurrentProfileTime.ToString() + " s profile time) took to long: " + end.Subtract(start).TotalMilliseconds.ToString() + " ms");
                        }
                    }
                }
                catch (XDOP.Core.Exception.XDOPDeviceException MyDeviceError) {
                    // A device error response leaves the session state unchanged. Errors E155 and
                    // E153 are added only when the machine is not a bicycle ergometer.
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Session error response: " + MyDeviceError.ErrorCode.Code.ToString() + " " + MyDeviceError.ErrorCode.Description);
                    if (!OptionsManagement.IsBicycleErgometer) {
                        ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E155_SessionErrorResponse, null, -1.0);
                        ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153, null, 2.5);
                    }
                }
                catch (XDOP.Core.Exception.DeviceErrorException MyErrorCode) {
                    // Device error code 123 ends the session as Stopped instead of Unknown and
                    // always adds E155, whether or not the worker is aborting.
                    if (MyErrorCode.DeviceErrorCode == 123) {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Continue session failed with 123: " + MyErrorCode.DeviceErrorCode.ToString() + ", " + MyErrorCode.ErrorCode.Description);
                        PrivateCurrentSessionState = SessionStateEnum.Stopped;
                        ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E155_SessionErrorResponse, null, -1.0);
                    }
                    else {
                        // While aborting, logging and error entries are skipped, but the state
                        // still drops to Unknown.
                        if (!Abort) {
                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Continue session failed: " + MyErrorCode.DeviceErrorCode.ToString() + ", " + MyErrorCode.ErrorCode.Description);
                            if (!OptionsManagement.IsBicycleErgometer) {
                                ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E156_SessionGeneralError, null, 10.0);
                                ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153, null, 2.5);
                            }
                        }
                        PrivateCurrentSessionState = SessionStateEnum.Unknown;
                    }
                }
                catch (Exception MyError) {
                    // Any other failure also drops the state to Unknown, which raises
                    // SessionInterrupt when the session was InSession.
                    if (!Abort) {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Continue session failed: " + MyError.Message);
                        if (!OptionsManagement.IsBicycleErgometer) {
                            ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153, null, 2.5);
                        }
                    }
                    PrivateCurrentSessionState = SessionStateEnum.Unknown;
                }
            }
            else {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Continue session without session running!");
            }
        }

        /// <summary>
        /// Builds the broadcast description of this device from its current transport. A TCP
        /// transport supplies its address and a serial transport its port; the second argument
        /// tells whether the internal control service exists. Returns null when there is no device,
        /// when the transport is neither type, or when any step throws.
        /// </summary>
        public MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice GetUDPDevice() {
            try {
                if (MyMSRDevice == null) return null;
                var isLTOption = MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(
                    MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156, typeof(MCU_VI.Logic.Service.OptionBool)) as MCU_VI.Logic.Service.OptionBool;

                // The LT option decides which firmware version is reported: option 602 when it is
                // set, otherwise CurrentFirmwareVersion. The model name is derived from the serial
                // number option.
                var transport = MyMSRDevice.GetTransportObject();

                if (transport is XDOP.Transport.TCPTransport) {
                    var tcpTransport = transport as XDOP.Transport.TCPTransport;
                    return new MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice(
                        tcpTransport.GetParameter.Address,
                        MyInternalControlService != null,
                        "Treadmill",
                        MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_SerialNumber_103).ValueToString(),
                        isLTOption.Value ? MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.pc6_Basic_SoftwareVersionMSR_602).ValueToString() : CurrentFirmwareVersion,
                        "",
                        MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.GetModelName(MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_SerialNumber_103).ValueToString()),
                        MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice.Type.None,
                        isLTOption.Value);
                }
                if (transport is XDOP.Transport.SerialTransport) {
                    var serialTransport = transport as XDOP.Transport.SerialTransport;

                    return new MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice(
                        serialTransport.Parameter.Port,
                        this.MyInternalControlService != null,
                        "Treadmill",
                        MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_SerialNumber_103).ValueToString(),
                        isLTOption.Value ? MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.pc6_Basic_SoftwareVersionMSR_602).ValueToString() : CurrentFirmwareVersion,
                        "",
                        MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.GetModelName(MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_SerialNumber_103).ValueToString()),
                        MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice.Type.None,
                        isLTOption.Value);
                }
                return null;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Starts only from Unknown or Stopped; calls made while InSession are ignored without
        /// logging.
        /// </summary>
        public void DoStartSession() {
            if (PrivateCurrentSessionState == SessionStateEnum.Unknown || PrivateCurrentSessionState == SessionStateEnum.Stopped) {
                try {
                    if (MyInternalControlService != null) {
                        // The state becomes InSession as soon as StartSession returns, with no
                        // confirmation from the device.
                        MyInternalControlService.StartSession();

                        //there seems to be no confirmation for RM after StartSession.
                        PrivateCurrentSessionState = SessionStateEnum.InSession;

                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start session");
                    }
                    else {
                        // Without a service, the state is set to Unknown and no error is recorded.
                        PrivateCurrentSessionState = SessionStateEnum.Unknown;
                    }
                }
                catch (XDOP.Core.Exception.DeviceErrorException MyError) {
                    // Device error code 124 keeps the current state, so a retry is still allowed
                    // from there. Every other device code resets the state to Unknown; both paths
                    // add E156.
                    if (MyError.DeviceErrorCode == 124) {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Start session failed: " + MyError.Message);
                        ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E156_SessionGeneralError, null, 10.0);
                    }
                    else {
                        PrivateCurrentSessionState = SessionStateEnum.Unknown;
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Start session failed: " + MyError.Message);
                        ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E156_SessionGeneralError, null, 10.0);
                    }
                }
                catch (Exception MyError) {
                    // Non-device failures add E153 instead of E156 and reset the state to Unknown.
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Start session failed: " + MyError.Message);
                    ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153, null, 2.5);
                    PrivateCurrentSessionState = SessionStateEnum.Unknown;
                }
            }
        }

        /// <summary>
        /// Has no state check, so it sends StopSession even when no session is running.
        /// </summary>
        public void DoStopSession() {
            if (MyInternalControlService != null) {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Stop session");
                try {
                    // On success the state drops to Unknown, which raises SessionInterrupt if a
                    // session was running. On failure the state is left unchanged and E153 is
                    // recorded.
                    MyInternalControlService.StopSession();

                    //there seems to be no confirmation for RM after StopStop.
                    PrivateCurrentSessionState = SessionStateEnum.Unknown;
                }
                catch (Exception MyError) {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Stop session failed: " + MyError.Message);
                    ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153, null, 2.5);
                }
            }
        }

        /// <summary>
        /// The success line is logged even when there is no service and nothing was sent. Only
        /// XDOPException is caught here; any other exception propagates, and in the worker loop it
        /// ends up in the general catch that records E153.
        /// </summary>
        public void DoSetMSROption(string name, string value) {
            try {
                if (MyInternalControlService != null) {
                    MyInternalControlService.SetOptionParameter(name, value);
                }
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Set MSR-Option (" + name + "): " + value);
            }
            catch (XDOP.Core.Exception.XDOPException) {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set MSR-Option (" + name + ": " + value + ") failed");
                ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153, null, 2.5);
            }
        }

        /// <summary>
        /// Stop flag for the worker loop. After it is set, the loop exits once the current action
        /// finishes or within the 100 ms wait.
        /// </summary>
        private bool Abort {
            get {
                return MyAbort;
            }
            set {
                MyAbort = value;
            }
        }

        /// <summary>
        /// Single consumer of MyActions: actions run one at a time, in the order they were queued,
        /// on the thread running this loop.
        /// </summary>
        private void DoActionCommunication() {
            while (!Abort) {
                // The struct gets definite default values; they are dispatched only when an item
                // was actually taken from the list.
                XDOPAction MyNextAction;
                MyNextAction.Action = XDOPActionEnum.STOPBELT;
                MyNextAction.Parameter = null;
                bool MyWorkToDo = false;
                // CountActions and CountSetElevationinActionsQueue are updated inside the lock, so
                // they stay consistent with the list contents. Example: three queued actions, the
                // first one SETELEVATION, leave CountActions at 2 and lower the elevation counter
                // by one.
                lock (MyActions) {
                    CountActions = MyActions.Count;
                    if (CountActions > 0) {
                        MyNextAction = MyActions[0];
                        MyActions.RemoveAt(0);
                        CountActions--;
                        if (MyNextAction.Action == XDOPActionEnum.SETELEVATION) {
                            CountSetElevationinActionsQueue--;
                        }
                        MyWorkToDo = true; ;
                    }
                    else {
                        // Releases the lock while waiting, then wakes on a pulse or after 100 ms,
                        // so Abort is checked again regularly even when nothing is queued.
                        Monitor.Wait(MyActions, 100);
                    }
                }
                // The action runs outside the lock, so other threads can keep queueing while the
                // device call is in progress.
                if (MyWorkToDo) {
                    // Without a service, dequeued actions are dropped without running.
                    if (MyInternalControlService != null) {
                        try {
                            if (MyMSRDevice != null) {
                                // A missing or lost connection disposes the device before the
                                // action runs. The action itself is still dispatched afterwards.
                                if (MyMSRDevice.ConnectionStatus == null ||
                                    MyMSRDevice.ConnectionStatus.Status == XDOP.Core.ConnectionStatus.ConnectionStatusFlag.ConnectionLost) {
                                    DisposeDevice(false, false);
                                }
                            }
                            // Each action casts its Parameter entries to the types shown. A wrong
                            // type or a missing entry throws, and the catch below handles it.
                            // STOPBELT expects a nullable float as its first entry.
                            switch (MyNextAction.Action) {
                                case XDOPActionEnum.RESETQUICKSTOPFROZEN:
                                    DoResetQuickStopFrozen();
                                    break;

                                case XDOPActionEnum.SETFEEDBACKLINES:
                                    DoSetFeedBackLines((bool)MyNextAction.Parameter[0], (bool)MyNextAction.Parameter[1]);
                                    break;

                                case XDOPActionEnum.ABORTELEVATIONREFERENCE:
                                    DoAbortElevationReference();
                                    break;

                                case XDOPActionEnum.BEEP:
                                    DoBeep((int)MyNextAction.Parameter[0]);
                                    break;

                                case XDOPActionEnum.CONTINUESESSION:
                                    DoContinueSession();
                                    break;

                                case XDOPActionEnum.DECREMENTELEVATION:
                                    DoDecrementElevation((BaseUnits.ElevationSpeed)MyNextAction.Parameter[0]);
                                    break;

                                case XDOPActionEnum.DECREMENTSPEED:
                                    DoDecrementSpeed((BaseUnits.AccelerationValue)MyNextAction.Parameter[0]);
                                    break;

                                case XDOPActionEnum.HOLDELEVATION:
                                    DoHoldElevation();
                                    break;

                                case XDOPActionEnum.HOLDSPEED:
                                    DoHoldSpeed();
                                    break;

                                case XDOPActionEnum.INCREMENTELEVATION:
                                    DoIncrementElevation((BaseUnits.ElevationSpeed)MyNextAction.Parameter[0]);
                                    break;

                                case XDOPActionEnum.INCREMENTSPEED:
                                    DoIncrementSpeed((BaseUnits.AccelerationValue)MyNextAction.Parameter[0]);
                                    break;

                                case XDOPActionEnum.SETELEVATION:
                                    DoSetElevation((BaseUnits.ElevationValue)MyNextAction.Parameter[0], (BaseUnits.ElevationSpeed)MyNextAction.Parameter[1]);
                                    break;

                                case XDOPActionEnum.SETELEVATIONRAW:
                                    DoSetElevationRAW((uint)MyNextAction.Parameter[0]);
                                    break;

                                case XDOPActionEnum.SETMSROPTION:
                                    DoSetMSROption((string)MyNextAction.Parameter[0], (string)MyNextAction.Parameter[1]);
                                    break;

                                case XDOPActionEnum.SETSPEED:
                                    DoSetSpeed((MCU_VI.Logic.BaseUnits.SpeedValue)MyNextAction.Parameter[0],
                                               (MCU_VI.Logic.BaseUnits.AccelerationValue)MyNextAction.Parameter[1]);
                                    break;

                                case XDOPActionEnum.STARTELEVATIONREFERENCE:
                                    DoStartElevationReference();
                                    break;

                                case XDOPActionEnum.STARTSESSION:
                                    DoStartSession();
                                    break;

                                case XDOPActionEnum.STOPBELT:
                                    DoStopBelt(false, (float?)MyNextAction.Parameter[0]);
                                    break;

                                case XDOPActionEnum.STOPSESSION:
                                    DoStopSession();
                                    break;
                            }
                        }
                        catch (Exception MyEX) {
                            // A failed action is logged and records E153 unless the loop is
                            // aborting, and the loop then moves on to the next queued action.
                            if (!Abort) {
                                Logger.Instance.Log(Logger.LogLevel.LongTermError, "Error Do Things: " + MyEX.Message);
                                ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153, null, 2.5);
                            }
                        }
                    }
                }
            }
        }
    }
}
