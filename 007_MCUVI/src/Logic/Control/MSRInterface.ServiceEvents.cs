using log4net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MCU_VI.GUI;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Service;
using XDOP.Core.Exception;
using XDOP.schemas_galdevia_org.service;

using static MCU_VI.Logic.Service.OptionsManagement;
using static MCU_VI.Logic.Communication.Protocols.coscomv4_Service_DeviceImplementation;
using static MCU_VI.Logic.Communication.Protocols.coscomv4_IDevice;
using MCU_VI.Logic.Service.Update;
using MCU_VI.GUI.Common;
using System.IO;

namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Connects to the msr like the motor, the elevator and the display
    /// </summary>
    public partial class MSRInterface : IMSRInterface
    {       
        private void MyDiagService_PBconnectedChanged(byte newValue)
        {
           
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "PB connection: " + newValue.ToString());
        }

        private void MyDiagService_PBchargeStateChanged(ushort newValue)
        {           
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "BPCharge: " + newValue.ToString());
        }



        #region addopts at start


        /// <summary>
        /// sets the options to the new msr
        /// </summary>
        public void SetMSROptionsafterUpdateToNewMSR()
        {
            try
            {
                // Runs only on the first app start after an update to the new controller. A
                // DeviceErrorException is logged, and any other exception is swallowed by the
                // outer catch.
                if (MCU_VI.Logic.Service.Update.Update.FirstAppStartAfterUpdateToNewMSR == true)
                {
                    try
                    {
                        List<AvailableOptions> OptionsToImport = new List<AvailableOptions>();
                        OptionsToImport.Add(AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110);
                        OptionsToImport.Add(AvailableOptions.RM_MSR_TotallUpNUC_111);
                        OptionsToImport.Add(AvailableOptions.RM_MSR_TotalElevationTime_112);
                        OptionsToImport.Add(AvailableOptions.RM_MSR_TotalDistance_114);

                        // Imports only these four counters from the internal options file in the
                        // user data folder. The result is only logged.
                        bool ImportSucessfull = OptionsManagement.GetInstance.ImportSomeOptions(new FileInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, OptionsManagement.InternalFileName)), OptionsToImport);
                        Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Result of import counters after first update: " + ImportSucessfull.ToString());

                    }
                    catch (DeviceErrorException dee)
                    {
                        Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "import counters after first update failed: " + dee.Message + ", " + dee.DeviceErrorCode.ToString());
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region event processing

        private void MyInternalControlService_METChanged(float newValue)
        {
            RMControl.GetInstance.CurrentWorkoutInfo.MET = newValue;
        }

        private void MyInternalControlService_ActualPowerChanged(int newValue)
        {
            RMControl.GetInstance.CurrentWorkoutInfo.Power = new PowerValue(newValue);
        }

        /// <summary>
        /// The board reports its control status in the coding of ControlStateEnum.
        /// </summary>
        public ControlStateEnum ControlStatus { get; private set; } = ControlStateEnum.Stop;

        /// <summary>
        /// The MET the board last reported, kept in the current workout.
        /// </summary>
        public double MET
        {
            get { return RMControl.GetInstance.CurrentWorkoutInfo.MET; }
            set { RMControl.GetInstance.CurrentWorkoutInfo.MET = value; }
        }

        private void MyInternalControlService_ControlStatusChanged(byte newValue)
        {
            ControlStatus = (ControlStateEnum)newValue;
            // A Run report starts the quick-start profile in Extern mode unless a profile is
            // already running. IsBicycleErgometer picks the bicycle or treadmill profile.
            if ((ControlStatus == ControlStateEnum.Run) && (RMControl.GetInstance.CurrentProfileState != ProfileState.Running))
            {
                BasicControl.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill, ProfileMode.Extern, 0, false);
            }
        }

        private void MyInternalControlService_TimeChanged(int newValue)
        {

        }

        private void MyInternalControlService_WeightChanged(float newValue)
        {
            // Rounded to one decimal and stored in kg.
            DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = new WeightValue(Math.Round(newValue, 1), WeightValue.WeightUnitEnum.kg);
        }

        private void MyInternalControlService_HeightChanged(float newValue)
        {
            RMControl.GetInstance.CurrentWorkoutInfo.CurrentAltitudeDifference = new DistanceValue(newValue);
        }

        private void MyInternalControlService_DistanceChanged(float newValue)
        {
            RMControl.GetInstance.CurrentWorkoutInfo.CurrentDistance = new DistanceValue(newValue);
        }

        private void MyInternalControlService_EnergyConsumptionChanged(float newValue)
        {
            RMControl.GetInstance.CurrentWorkoutInfo.EnergyConsumption = new EnergyValue(newValue, EnergyValue.EnergyUnitEnum.kj);
        }

        private void MyInternalControlService_DisplayMeasuredSpeedChanged(float newValue)
        {
            // A repeat of the shown value, at ifo's NumberDecimalDigits, is dropped. Zero is
            // always stored, so a stop is always passed on. Example: with 2 digits, 1.234 after
            // 1.231 is skipped.
            if (newValue != 0 && Math.Round(DisplayMeasuredSpeed.GetValue(SpeedValue.UnitType.ms), ifo.NumberFormat.NumberDecimalDigits) == Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))
            {
                return;
            }

            DisplayMeasuredSpeed = new SpeedValue(newValue, SpeedValue.UnitType.ms);         
        }

        /// <summary>
        /// returns the motor brake state
        /// </summary>
        public MotorBrakeState MotorBrake {
            get
            {
                return MotorBrakeSeconds;
            }
           }
            
        private void MyInternalControlService_MotorBrakeCountDownChanged(uint newValue)
        {
            MotorBrakeSeconds.SetState(newValue);
            if (MotorBrakeChanged != null)
            {
                MotorBrakeChanged.Invoke(this, new MotorBrakeEventArgs(MotorBrakeSeconds));
            }
        }

        private void MyInternalControlService_SpeedLogChanged(bool newValue)
        {
            if (SpeedLogChanged != null)
            {
                SpeedLogChanged.Invoke(this, new SpeedLogEventArgs(newValue));
            }
        }

        private void MyInternalControlService_StepChanged(uint newValue)
        {
            if (OptionsManagement.GetInstance.GetOptionBoolValue(AvailableOptions.RM_StepDetectionOn_164) == false)
            {
                return;
            }
            int elevatortype = OptionsManagement.GetInstance.GetOptionSelectionValue(AvailableOptions.RM_ElevatorType_123);
#if LEGACY_VERSION // another version's elevation systems J5, which this version's option 123 lacks
            //no step detection allowed for these elevator types
            if (elevatortype == (int)OptionsManagement.ElevatorTypeSelValue.J5hydr || elevatortype == (int)OptionsManagement.ElevatorTypeSelValue.J5linear)
            {
                return;
            }
#endif
            // Only the lower 24 bits are the step counter. The full raw value still goes into
            // StepEventArgs.
            uint countervalue = newValue & 0x0FFFFFF;
            // Computed in double and truncated by the int cast. Example: RM_SpeedIncrements_149 =
            // 200 and a counter of 500 give 1000 / 200 * 500 = 2500.
            int mps = (int)(1000d / OptionsManagement.GetInstance.GetOptionIntValue(AvailableOptions.RM_SpeedIncrements_149) * countervalue);
            if (StepChanged != null)
            {
                StepChanged.Invoke(this, new StepEventArgs(newValue, mps));
            }
        }

        private void MyInternalControlService_FiStateChanged(byte newValue)
        {
            CurrentFIState = (FIState)newValue;
        }

        private void MyInternalControlService_HeartRateBeatChanged(uint newValue)
        {
            // Keeps the lower 16 bits and halves them so the value fits UInt16. Example:
            // 0x000307D0 becomes 0x07D0 = 2000, then 1000.
            newValue = newValue & 0xFFFF;
            newValue /= 2;
            FiveKHzHeartRate.AddHeartBeat((UInt16)newValue);
        }

        /// <summary>
        /// Bring quick stop frozen state back to false
        /// </summary>
        public void ResetQuickStopFrozen()
        {
            // Pulse wakes one thread waiting on MyActions. It must be called while the lock is
            // held, or Monitor throws SynchronizationLockException.
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.RESETQUICKSTOPFROZEN));
                Monitor.Pulse(MyActions);
            }
        }

        private void MyInternalControlService_QuickStopFrozenChanged(bool newValue)
        {
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "QuickStopFrozen: " + newValue.ToString());
            CurrentQuickStopFrozen = newValue;
            if (newValue == true)
            {
                // Not awaited. The reset is queued on a pool thread 500 ms after the frozen state
                // is reported.
                Task.Run(async () =>
                {
                    await Task.Delay(500);
                    ResetQuickStopFrozen();
                });
            }
        }

        private void MyInternalControlService_FiErrorChanged(Int16 newValue)
        {
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Fi error changed: " + newValue.ToString());
            MyCurrentFiErrors = newValue; 
            if (FiErrorChanged != null)
            {
                FiErrorChanged.Invoke(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// returns the current elevator state
        /// </summary>
        public ElevatorStateEnum ElevatorState { 
            get
            {
                return MyElevatorState;
            }
           set
            {     
              // Raised only on a real change, so repeated reports cause no event.
              if (MyElevatorState != value)
                {
                    MyElevatorState = value;
                    ElevatorStateChanged?.Invoke(this, new ElevatorStateEventArgs(MyElevatorState));
                }
            }
        }

        private void MyInternalControlService_ElevatorStatusChanged(byte newValue)
        {
            //do not handle the event on hydraulic elevator
            if (OptionsManagement.GetInstance.UseHydraulic)
            {
                return;
            }

          // Reached only without a hydraulic elevator. The byte is cast straight to
          // ElevatorStateEnum.
          ElevatorState = (ElevatorStateEnum)newValue;
        }

        /// <summary>
        /// returns the actual shaft increment
        /// </summary>
        public uint ActualElevationIncrements { get { return MyActualElevationIncrements; } }

        private void MyInternalControlService_RealElevationChanged(int newValue)
        {
            //do not handle the event on hydraulic elevator
            if (OptionsManagement.GetInstance.UseHydraulic)
            {
                return;
            }
            // Reached only without a hydraulic elevator. The int is cast unchecked to uint.
            MyActualElevationIncrements = (uint)newValue;
        }

        private void MyInternalControlService_RRIntervalChanged(uint newValue)
        {
            // The RR interval is cast to UInt16 and paired with the current heart rate of
            // FiveKHzSender.
            HeartRateManager.Instance.SetFiveKHzHeartRate(new SingleHeartRate(HeartRateManager.Instance.FiveKHzSender.CurrentHeartRate.Value, new List<UInt16>() { (UInt16)newValue }, true, null));
        }

        /// <summary>
        /// returns the current power state
        /// </summary>
        public PowerStateEventArgs.StateEnum CurrentPowerState
        {
            get
            {
                return MyCurrentPowerState;
            }
        }
        private void MyInternalControlService_PowerStateChanged(uint newValue)
        {
            // Cast through int to reach the enum. A value with no member passes through unchanged.
            MyCurrentPowerState = (PowerStateEventArgs.StateEnum)(int)newValue; 
            if (CurrentPowerState == PowerStateEventArgs.StateEnum.ShutDownElevator)
            {
                // ShutDownElevator disposes the device and shows the shutdown popup only on
                // ParaControl. The event below is raised in every case.
                if (OptionsManagement.GetInstance.IsParaControl() == true)
                {
                    //switch to off 
                    DisposeDevice(true, true);
                    MainWindow.AddPopupMessage(GUI.Common.GuiHelper.GetString("LTisShuttingDown"), 5);
                }
            }

            if (CurrentPowerState == PowerStateEventArgs.StateEnum.ShuttingDownNUC)
            {
                //this can happen if the main switch wad turned off while in battery mode. This should not happen
                if (GUI.GuiState.TheInstance.CurrentState != GUI.State.Shutdown)
                {
                    Service.Logger.Instance.Log(Service.Logger.LogLevel.LongTerm, "Unexpected no 24V. Maybe Main switch was turned off?");
                }
            }

            if (PowerStateChanged != null)
            {
                PowerStateChanged.Invoke(this, new PowerStateEventArgs((PowerStateEventArgs.StateEnum)(int)newValue));
            }
        }

        public Int16 CurrentFiErrors
        {
            get
            {
                return MyCurrentFiErrors;
            }
            set
            {
                // Setter always throws.
                System.Exception _Exception = new Exception("Not implemented. only in simulation");
                throw _Exception;
            }
        }

        public bool DeviceWakeUpCheckLock
        {
            get
            {
                return MyDeviceWakeUpCheckLock;
            }
            set
            {
                MyDeviceWakeUpCheckLock = value;
            }
        }

        public void WakeUp(bool checkDevicelocked)
        {
            // The flag is stored even when there is no service. The wake-up is sent regardless of
            // the flag's value.
            DeviceWakeUpCheckLock = checkDevicelocked;
            //always do a wakeup
            if(MyInternalControlService != null)
                MyInternalControlService.WakeUp();
        }

        /// <summary>
        /// finds the errors in the status follow to the description of MCU board
        /// </summary>
        public uint CurrentSystemErrorFlags { get { return MyCurrentSystemErrorFlags; } }
        private void MyInternalControlService_SystemErrorsChanged(uint newValue)
        {
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "system errors changed: " + newValue.ToString());
            MyCurrentSystemErrorFlags = newValue;
            if (SystemErrorsChanged != null)
            {
                SystemErrorsChanged.Invoke(this, new System.EventArgs());
            }
        }

        private void MyInternalControlService_DisplayBrightnessChanged(byte newValue)
        {
            // Built before MyDisplayBrightness is overwritten, so the args carry both the old and
            // the new brightness.
            DisplayBrightnessEventArgs _EventArgs = new DisplayBrightnessEventArgs(MyDisplayBrightness, newValue);
            MyDisplayBrightness = newValue;            
            if (DisplayBrightnessChanged != null)
            {
                DisplayBrightnessChanged.Invoke(this, _EventArgs);
            }
        }

        private void MyInternalControlService_LogStringChanged(string newValue)
        {
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Log string: " + newValue);
            if(NewLogString != null)
            {
                NewLogString(this, new LogStringEventArgs(newValue));
            }
        }

        /// <summary>
        /// is called after the connection to the mcu_5 client bord is changed
        /// </summary>
        /// <param name="sender">the sender of of the change</param>
        /// <param name="e">the event args of the change</param>
        private void ConnectionStatus_ConnectionStatusFlagChanged(object sender, XDOP.Core.ConnectionStatusFlagChangedEventArgs e)
        {
            // Any flag other than None is handled as a lost connection. Abort ends the elevation
            // wait loop started in StartDoThings.
            if (e.NewStatus != XDOP.Core.ConnectionStatus.ConnectionStatusFlag.None)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "msr connection status error: " + e.NewStatus.ToString());
                Abort = true;
                // InTryConnect stays true while the device is disposed. The finally block clears
                // it and ConnectWasGood whether or not disposal throws.
                lock (this)
                {
                    InTryConnect = true;
                    ConnectWasGood = false;
                }
                try
                {
                    Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "msr connection status error 0");
                    // Nothing is disposed or reported when there is no device or once app closing
                    // was fired.
                    if (MyMSRDevice != null && !GUI.Common.GuiHelper.AppIsClosingWasFired) //don't restart anything after app closing was fired
                    {
                        DisposeDevice(true, false);

                        // ParaControl reports E160 with its own auto-reset time. Other machines
                        // report E153 with 2.5.
                        if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsParaControl())
                        {
                            Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, null, Service.ErrorManagement.AutoResetTimePC6_E160);
                        }
                        else
                        {                            
                            Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153, null, 2.5);
                        }
                    }
                
                }
                catch (Exception ex)
                {
                    Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "msr connection status error exception " + ex.Message + ex.StackTrace);
                }
                finally
                {
                    lock (this)
                    {
                        InTryConnect = false;
                        ConnectWasGood = false;
                    }
                }
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "msr connection status done");

            }
        }
        #endregion


        private void StartDoThings()
        {
            // Waits up to 2 s for the previous task. An exception from a faulted task is ignored,
            // and a task still running after the wait is left as is.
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
            // Actions are cleared inside the new task, before DoActionCommunication starts, so
            // requests queued for the previous connection are dropped.
            MyDoThingsTask = Task.Run(() =>
            {
                lock (MyActions)
                {
                    MyActions.Clear();
                }
                DoActionCommunication();
            });

            // Watches for a pending set-elevation request. It checks once a second, or sooner when
            // LockObjectSetElevationWaitMessage is pulsed, and ends on the first pass after Abort
            // turns true.
            Task.Run(async () =>
            {
                while (Abort == false)
                {
                    lock (LockObjectSetElevationWaitMessage)
                    {
                        if (SetElevationActionToWait.Action == XDOPActionEnum.NONE)
                        {                           
                            Monitor.Wait(LockObjectSetElevationWaitMessage, 1000);//wait a second
                            continue;
                        }
                    }
                    //there is already a waiting thread. For safety, wait some more and see if it is still active;
                    //this is done to garantuee sending the desired value
                    
                    await Task.Delay(600);
                    // Reached 600 ms after a waiting request was seen. The request is checked
                    // again under the lock and re-queued only if it is still waiting, so the last
                    // requested elevation and speed do get sent.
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

        private void MyInternalControlService_ShutdownChanged(bool newValue)
        {
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Shut down changed: " + newValue.ToString());
            if (newValue == true)
            {
                if (Shutdown != null)
                {
                    Shutdown(this, new ShutdownEventArgs(RestartRequested, false));
                }
            }
        }
      
        private void MyInternalControlService_HeartRateChanged(uint newValue)
        {
        }

        /// <summary>
        /// Reading this property refreshes the private copy without raising EmergencyStopChanged.
        /// Every handler that builds QuickStopsEventArgs from it therefore sends the current
        /// internal state.
        /// </summary>
        private QuickStopsAndEStop MyNewQuickStopsAndEStop
        {
            get
            {
                ActQuickStopAndEStop(false);
                return MyPrivateQuickStopsAndEStop;
            }
        }

        public void ActQuickStopAndEStop(bool fireEvent)
        {
            MyPrivateQuickStopsAndEStop.DIPSW1 = MyInternalQuickStopsAndEStop.DIPSW1;
            MyPrivateQuickStopsAndEStop.DIPSW2 = MyInternalQuickStopsAndEStop.DIPSW2;
            MyPrivateQuickStopsAndEStop.DIPSW3 = MyInternalQuickStopsAndEStop.DIPSW3;
            MyPrivateQuickStopsAndEStop.EStop = MyInternalQuickStopsAndEStop.EStop;
            MyPrivateQuickStopsAndEStop.QS1 = MyInternalQuickStopsAndEStop.QS1;
            MyPrivateQuickStopsAndEStop.QS2 = MyInternalQuickStopsAndEStop.QS2;
            MyPrivateQuickStopsAndEStop.QS3 = MyInternalQuickStopsAndEStop.QS3;
            MyPrivateQuickStopsAndEStop.QS = MyInternalQuickStopsAndEStop.QS;
            // Only the private copy is passed by ref, after all fields are copied from the
            // internal state.
            Communication.ProtocolManagement.Instance.ActQuickStopSettings(ref MyPrivateQuickStopsAndEStop);
            if (fireEvent)
            {
                EmergencyStopChanged.Invoke(this, new QuickStopsEventArgs(MyPrivateQuickStopsAndEStop));
            }
        }

        private void MyInternalControlService_EmergencyStopChanged(bool newValue)
        {
#if LEGACY_VERSION // another version's device type CosmosApex, which this version's option 987 lacks
            if (OptionsManagement.GetInstance.GetDeviceTypeOption() == (int)OptionsManagement.DeviceTypeOptions.CosmosApex)
            //no emergency switch on apex
            {
                return;
            }
#endif
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "emergency stop changed: " + newValue.ToString());

            // Runs before EStop is overwritten, so it compares against the previous value. Errors
            // are reset only when an active e-stop is released while no quick stop is active.
            if (newValue == false && MyInternalQuickStopsAndEStop.QS == false && MyInternalQuickStopsAndEStop.EStop == true)
            {
                TryResetEStopErrors();
            }
            MyInternalQuickStopsAndEStop.EStop = newValue;
            // Logged long term when the e-stop is pressed, or when DIPSW3 is set and QS3 is
            // active. QS3 counts only together with DIPSW3.
            if (newValue == true || (MyInternalQuickStopsAndEStop.DIPSW3 == true ? (MyInternalQuickStopsAndEStop.QS3 == true ? true : false) : false)) //if eStop pressed or qs3 is activated / qs3 depends on dipsw3
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.LongTerm, "Internal Emergency Stop value changed: " + newValue.ToString() + ", dipsw3: " + MyInternalQuickStopsAndEStop.DIPSW3.ToString() + ", QS3: " + MyInternalQuickStopsAndEStop.QS3.ToString());
            }
            if (EmergencyStopChanged != null)
            {
                EmergencyStopChanged(this, new QuickStopsEventArgs(MyNewQuickStopsAndEStop));
            }
        }

        internal void SetEStop(bool setactive)
        {
            MyInternalQuickStopsAndEStop.EStop = setactive;
            Service.Logger.Instance.Log(Service.Logger.LogLevel.LongTerm, "stop from hydraulic is set " + setactive.ToString());
            if (EmergencyStopChanged != null)
            {
                EmergencyStopChanged(this, new QuickStopsEventArgs(MyNewQuickStopsAndEStop));
            }
        }
      
        /// <summary>
        /// starts moving th eshaft to the upper limit with options speed
        /// </summary>
        public void ElevationUp()
        {
            // Ignored outside a session. An XDOPException is logged and reported as E153 with 2.5.
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;
            try
            {
                MyInternalControlService.ElevationUp();
            }
            catch (XDOPException xe)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "elevation up failed: " + xe.Message);

                Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153, null, 2.5);
            }
        }

        /// <summary>
        /// Starts moving the shaft to the lower limit with options speed
        /// </summary>
        public void ElevationDown()
        {
            // Same rules as ElevationUp.
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;
            try
            {
                MyInternalControlService.ElevationDown();
            }
            catch (XDOPException xe)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "elevation down failed: " + xe.Message);
                Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153, null, 2.5);
            }
            
        }

        private void TryResetEStopErrors()
        {
            bool success;
            uint newflags;
            // 0x30 asks to clear flags 0x10 and 0x20. If the reset fails, errors are raised again
            // for the flags still set in newflags: 0x10 gives E151, 0x20 E152, 0x40 E158 and 0x80
            // E159.
            uint oldflags = 0x30;
            success = ResetSystemErrors(oldflags, out newflags);
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Try reset errors after e-Stop or qs: success: " + success.ToString() + " flags:" + oldflags.ToString() + ", new flags: " + newflags.ToString());
            //bring back errors that other components have to fix
            if (success == false)
            {
                if ((newflags & (0x10)) == 0x10)
                {
                    Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E151_FU_Error);
                }
                if ((newflags & (0x20)) == 0x20)
                {
                    Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E152_FU_Error);
                }
                if ((newflags & (0x40)) == 0x40)
                {
                    Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E158_Fi_FeedbackLine_1_Error);
                }
                if ((newflags & (0x80)) == 0x80)
                {
                    Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E159_Fi_FeedbackLine_2_Error);
                }
            }
        }


        private void MyInternalControlService_QuickStopChanged(byte newValue)
        {
            Service.Logger.Instance.Log(Service.Logger.LogLevel.LongTerm, "Quick stops changed: " + newValue.ToString());
            // Zero means no quick stop and no DIP switch bit is set. The reset is tried before the
            // new bits are stored.
            if (newValue == 0)
            {
                TryResetEStopErrors();
            }
            
            // Bit map: 0x02 QS1, 0x04 QS2, 0x08 QS3, 0x10 DIPSW1, 0x20 DIPSW2, 0x40 DIPSW3. Bits
            // 0x01 and 0x80 are not read. Example: 0x48 sets QS3 and DIPSW3, so QS becomes true.
            MyInternalQuickStopsAndEStop.QS1 = ((newValue & 0x02) == 0x02);
            MyInternalQuickStopsAndEStop.QS2 = ((newValue & 0x04) == 0x04);
            MyInternalQuickStopsAndEStop.QS3 = ((newValue & 0x08) == 0x08);
            MyInternalQuickStopsAndEStop.QS = MyInternalQuickStopsAndEStop.QS1 || MyInternalQuickStopsAndEStop.QS2 || MyInternalQuickStopsAndEStop.QS3;
            MyInternalQuickStopsAndEStop.DIPSW1 = ((newValue & 0x10) == 0x10);
            MyInternalQuickStopsAndEStop.DIPSW2 = ((newValue & 0x20) == 0x20);
            MyInternalQuickStopsAndEStop.DIPSW3 = ((newValue & 0x40) == 0x40);

            // With DIPSW3 set, the e-stop handler runs with the unchanged EStop value, so QS3 gets
            // the e-stop logging. Its error reset does not fire on this path, because it needs the
            // value to change from true to false. On the CosmosApex device type that handler
            // returns at once and no event is raised.
            if (MyInternalQuickStopsAndEStop.DIPSW3 == true)
            {
                MyInternalControlService_EmergencyStopChanged(MyInternalQuickStopsAndEStop.EStop);   
            }
            else
            {
                if (EmergencyStopChanged != null)
                {
                    EmergencyStopChanged(this, new QuickStopsEventArgs(MyNewQuickStopsAndEStop));
                }
            }
        }

        private void MyInternalControlService_ElevationReferenceStateChanged(byte newValue)
        {
            // Enum.Parse of the byte's digits always succeeds. It yields the number even when
            // ElevationSystemState has no member for it.
            CurrentElevationSystemState = (ElevationSystemState)Enum.Parse(typeof(ElevationSystemState), newValue.ToString());
        }

        private void MyInternalControlService_ActualSpeedChanged(float newValue)
        {
            // Pace is steady when actual equals target at 2 decimals. DateTime.MinValue marks it
            // as not steady. The target handler compares at 3 decimals.
            if (Math.Round(TargetSpeed.GetValue(SpeedValue.UnitType.ms), 2) == Math.Round(newValue, 2))
            {
                LastSteadyPace = DateTime.Now;
            }
            else
            {
                LastSteadyPace = DateTime.MinValue;
            }
            // Same repeat rule as for the display speed, with zero always stored.
            if (newValue != 0 && Math.Round(ActualSpeed.GetValue(SpeedValue.UnitType.ms), ifo.NumberFormat.NumberDecimalDigits) == Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))
            {
                return;
            }
            ActualSpeed = new SpeedValue(newValue, SpeedValue.UnitType.ms);
        }

        private void MyInternalControlService_TargetSpeedChanged(float newValue)
        {
            if (Math.Round(ActualSpeed.GetValue(SpeedValue.UnitType.ms), 3) == Math.Round(newValue, 3))
            {
                LastSteadyPace = DateTime.Now;
            }
            else
            {
                LastSteadyPace = DateTime.MinValue;
            }
            // Stored rounded to 4 decimals.
            TargetSpeed = new SpeedValue(Math.Round(newValue, 4), SpeedValue.UnitType.ms);
        }

        private void MyInternalControlService_TargetElevationChanged(float newValue)
        {
            //do not handle the event on hydraulic elevator
            if (OptionsManagement.GetInstance.UseHydraulic)
            {
                return;
            }
            // Exact compare in percent against the last value set from this side. A report equal
            // to that value leaves TargetElevation unchanged.
            if (newValue != LastElevationValueSet.Elevation.GetValue(ElevationValue.ElevationUnitEnum.Percent))
            {
                TargetElevation = new ElevationValue((double)newValue, ElevationValue.ElevationUnitEnum.Percent);
            }
        }
    }
}
