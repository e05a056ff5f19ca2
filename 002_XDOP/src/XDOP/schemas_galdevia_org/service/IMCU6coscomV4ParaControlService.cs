namespace XDOP.schemas_galdevia_org.service
{
	using System;
	using System.Linq;
	using XDOP.Core;
	using XDOP.Core.Exception;
	using XDOP.Level2;
	using XDOP.Transport;
	using CodeGenerator;
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion(bool newvalue);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHRSearchActive(bool newvalue);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHBS_CurrentControlMode(byte mode);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHBS_ActualPower(double power);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHBS_ActualRPM(ushort rpm);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHBS_ActualTorque(double torque);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHBS_TargetPower(double newValue);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHBS_TargetRPM(ushort rpm);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHBS_TargetTorque(double newValue);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed(double newValue);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceCurrentRFID(string rfid);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHeartRateAvailable(bool noOfBytes);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceElevationSystemState(byte state);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceBeep(uint ms);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceChangeableDisplay(string newValue);
    
    public delegate void OnChangeMCU6coscomV4ParaControlServiceDeviceLocked(bool locked);
    
    /// <summary>
    /// Typed access to the ParaControl service: belt, elevation, heart rate, profiles, firmware
    /// files and the HBS brake unit.
    /// </summary>
    public interface IMCU6coscomV4ParaControlService: IServiceObjectV4
    {
        
        event OnChangeMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion HBS_IncompatibleHBSVersionChanged;
        
        Boolean HBS_IncompatibleHBSVersion
        {
            get;
        }
        
        event OnChangeMCU6coscomV4ParaControlServiceHRSearchActive HRSearchActiveChanged;
        
        Boolean HRSearchActive
        {
            get;
            set;
        }
        
        event OnChangeMCU6coscomV4ParaControlServiceHBS_CurrentControlMode HBS_CurrentControlModeChanged;
        
        Byte HBS_CurrentControlMode
        {
            get;
            set;
        }
        
        event OnChangeMCU6coscomV4ParaControlServiceHBS_ActualPower HBS_ActualPowerChanged;
        
        Double HBS_ActualPower
        {
            get;
        }
        
        event OnChangeMCU6coscomV4ParaControlServiceHBS_ActualRPM HBS_ActualRPMChanged;
        
        UInt16 HBS_ActualRPM
        {
            get;
        }
        
        event OnChangeMCU6coscomV4ParaControlServiceHBS_ActualTorque HBS_ActualTorqueChanged;
        
        Double HBS_ActualTorque
        {
            get;
        }
        
        event OnChangeMCU6coscomV4ParaControlServiceHBS_TargetPower HBS_TargetPowerChanged;
        
        Double HBS_TargetPower
        {
            get;
        }
        
        event OnChangeMCU6coscomV4ParaControlServiceHBS_TargetRPM HBS_TargetRPMChanged;
        
        UInt16 HBS_TargetRPM
        {
            get;
            set;
        }
        
        event OnChangeMCU6coscomV4ParaControlServiceHBS_TargetTorque HBS_TargetTorqueChanged;
        
        Double HBS_TargetTorque
        {
            get;
            set;
        }
        
        Boolean NFCAvailable
        {
            get;
        }
        
        String CurrentRFID
        {
            get;
        }
        
        String WorkoutInfo
        {
            get;
        }
        
        String Options
        {
			get;
			
			set;
        }
        
        String PDFCreated
        {
            get;
        }
        
        Byte PerturbationState
        {
			get;
			
			set;
        }
        
        Byte HighAccelerationState
        {
			get;
			
			set;
        }
        
        String UKKResult
        {
            get;
        }
        
        String QuickStops
        {
			get;
			
			set;
        }
        
        Boolean DeviceLocked
        {
			get;
			
			set;
        }
        
        String FactoryOptions
        {
            get;
        }
        
        Boolean SummaryTimeoutRunning
        {
			get;
			
			set;
        }
        
        String CurrentHRSenderAddress
        {
			get;
			
			set;
        }
        
        String CurrentDriveState
        {
            get;
        }
        
        Boolean HeartRateAvailable
        {
            get;
        }
        
        String Errors
        {
            get;
        }
        
        String EAndQuickStops
        {
            get;
        }
        
        Double MeasuredSpeed1
        {
            get;
        }
        
        Double DisplayMeasuredSpeed
        {
            get;
        }
        
        String PositionControlSettings
        {
			get;
			
			set;
        }
        
        Double PositionControlPosition
        {
            get;
        }
        
        UInt32 MotorBrake
        {
            get;
        }
        
        String CurrentElevationState
        {
            get;
        }
        
        Byte ElevatorState
        {
            get;
        }
        
        String HeartRateSenders
        {
            get;
        }
        
        Byte ElevationSystemState
        {
            get;
        }
        
        Byte PowerState
        {
            get;
        }
        
        Byte FiState
        {
            get;
        }
        
        String NewHeartRateValue
        {
            get;
        }
        
        event OnChangeMCU6coscomV4ParaControlServiceRatingScaleValue RatingScaleValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServicePositionControlPosition PositionControlPositionChanged;
        
        event OnChangeMCU6coscomV4ParaControlServicePositionControlSettings PositionControlSettingsChanged;
        
        event OnChangeMCU6coscomv4ParaControlSerivceElevatorState ElevatorStateChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceMotorBrake MotorBrakeChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceDisplayMeasuredSpeed DisplayMeasuredSpeedChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceMeasuredSpeed1 MeasuredSpeed1Changed;
        
        event OnChangeMCU6coscomV4ParaControlServiceCurrentRFID CurrentRFIDValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceNFCAvailable NFCAvailableValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutInfo WorkoutInfoChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord WorkoutRecordChanged;
        
        /// <summary>
        /// Several events below reuse the string-argument delegates declared for other events; only
        /// the argument type matters to handlers.
        /// </summary>
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord OptionsChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord FactoryOptionsChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutInfo CountdownInfoChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord ErrorsChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceUpdate UpdateProgressChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutInfo EAndQuickStopsChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceHeartRateAvailable HeartRateAvailableChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord HeartRateSendersChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord NewHeartRateValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord CurrentHRSenderAddressChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord CurrentDriveStateValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord CurrentElevationStateValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceElevationSystemState ElevationSystemStateValueChanged;
        
        /// <summary>
        /// Power and Fi state events reuse the byte delegate of the elevation system state.
        /// </summary>
        event OnChangeMCU6coscomV4ParaControlServiceElevationSystemState PowerStateValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceElevationSystemState FiStateValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceBeep BeepValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServicePDFCreated PDFCreatedValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServicePerturbationState PerturbationStateValueChanged;
        
        /// <summary>
        /// Sends the same arguments as the perturbation state event: the state and the running
        /// flag.
        /// </summary>
        event OnChangeMCU6coscomV4ParaControlServicePerturbationState HighAccelerationStateValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlService_ProfileAdded ProfileAdded;
        
        event OnChangeMCU6coscomV4ParaControlServiceHydraulicOptions HydraulicOptionsValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceChangeableDisplay ChangeableDisplayValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceShutdown ShutdownValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceDeviceLocked DeviceLockedValueChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceUKKResult UKKResultChanged;
        
        /// <summary>
        /// the summary of results is displayed by device, value indicates if summary has already been confirmed and can be deleted
        /// </summary>
        event OnChangeMCU6coscomV4ParaControlServiceSummaryTimeoutRunning SummaryTimeoutRunningChanged;
        
        event OnChangeMCU6coscomV4ParaControlServiceUserData UserDataChanged;
        
        /// <summary>
        /// This functions sets the values of one of the defined profiles. Notice: Indexes are 0-based!
        /// </summary>
        /// <param name="ProfileIndex">profile id</param>
        /// <param name="Profile">Format: (&lt;time ms&gt; &lt;speed&gt; &lt;accel&gt; &lt;elevation&gt;)+</param>
        void SetProfile(Byte ProfileIndex, String Profile);
        
        /// <summary>
        /// Adds the value of a rating scale
        /// </summary>
        /// <param name="time">Time since start of profile</param>
        /// <param name="scale">0: Borg, 1: Fatigue, 2: UKK, 3: Utrecht</param>
        /// <param name="value">Value defined by scale</param>
        void AddRatingScaleValue(UInt32 time, Byte scale, Byte value);
        
        /// <summary>
        /// Calling this resets the measured scale values (e.g. for posture control)
        /// </summary>
        /// <param name="ProfileIndex">the profile to select</param>
        /// <param name="CountdownSecs">Starts a countdown as long as this is non-zero, otherwise treated as "runNow".</param>
        /// <param name="Mode">used to set an alternate mode(WARMUP,NORMAL,COOLDOWN)</param>
        /// <param name="doAutomaticPositionControl">Values read from the position control are used for initial belt dimming. Other values are retained.</param>
        void StartProfile(Byte ProfileIndex, Byte CountdownSecs, string Mode, bool doAutomaticPositionControl);
        
        /// <summary>
        /// This function moves the service interface to the next profile steps
        /// </summary>
        void MoveToNextStep();
        
        /// <summary>
        /// This function moves the service interface to the previous profile steps
        /// </summary>
        void MoveToPreviousStep();
        
        /// <summary>
        /// Connects to or disconnects from the BLE sender with the given address.
        /// </summary>
        void ConnectDisconnectToBLESender(String address);
        
        /// <summary>
        /// Sends a command to dim the belt in on the MCU to run or stop the profile
        /// </summary>
        /// <param name="profileIsRunning">If dimming is success full this parameter is the new current state of the profile (running or not running)</param>
        /// <param name="ok">True if dimming is success full, false otherwise (Dimming is not success full if not in cooldown/normal perturbation/normal highacceleration mode)</param>
        void SetPerturbationRunState(bool profileIsRunning, out bool ok);
        
        /// <summary>
        /// Sets a new target speed, elevation or power, switches to normal mode
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="value">Value to set</param>
        /// <param name="countdownSeconds">Seconds to count down until new target value is reached</param>
        void SetNewTarget(string type, string value, Byte countdownSeconds);
        
        /// <summary>
        /// Starts cooldown
        /// </summary>
        void StartCooldown();
        
        /// <summary>
        /// Starts quick stop
        /// </summary>
        void QuickStop();
        
        /// <summary>
        /// Resets the value chosen by the given byte.
        /// </summary>
        void ResetValue(Byte valueToReset);
        
        /// <summary>
        /// Freezes the profile (pause)
        /// </summary>
        /// <param name="stopBelt">Set to true to stop the belt</param>
        void FreezeProfile(bool stopBelt);
        
        /// <summary>
        /// UnFreezes profile
        /// </summary>
        /// <param name="continueWithLastSpeed">if stop speed should be ignored (overwritten by cocontact speed for e.g. VIP Pro)</param>
        void UnFreezeProfile(bool continueWithLastSpeed);
        
        void ElevationUp();
        
        void ReadyToDisconnect();
        
        void InitBleDisconnect();
        
        void ElevationDown();
        
        /// <summary>
        /// One of "SPEED","ELEVATION","POWER"
        /// </summary>
        void ConvertProfile(string mode, ref string profile);
        
        void ResetServiceIntervalls(Boolean oil, Boolean time);
        
        void LegalizeParaControl(Int32 key1);
        
        void EndLegalization();
        
        void SetManufacturer();
        
        /// <summary>
        /// Changes the speed
        /// </summary>
        /// <param name="increaseSpeed">direction</param>
        /// <param name="acceleration">acceleration for the change</param>
        void ChangeSpeed(bool increaseSpeed, Double acceleration);
        
        void ResetManufacturer();
        
        /// <summary>
        /// Increases acceleration
        /// </summary>
        void IncreaseAcceleration();
        
        /// <summary>
        /// Returns the software and the firmware version strings.
        /// </summary>
        void GetSWFWVersion(out String SWversion, out String FWversion);
        
        /// <summary>
        /// Returns a challenge value; the flag selects whether it is for ParaControl.
        /// </summary>
        void GetChallenge(bool isParaControl, out Int32 challenge);
        
        void ResumeProfile();
        
        void StopProfile();
        
        void PauseProfile();
        
        void StartUpdateFI(string updateData);
        
        void SetRMGoal(string goalSetting);
        
        void SetHydraulicOption(ushort no, int value);
        
        /// <summary>
        /// Gets the total times (without transmitting them automatically with every event)
        /// </summary>
        void GetTotalTimes(ref UInt32 distance, ref UInt32 elevationTime, ref UInt32 runTime, ref UInt32 upTime);
        
        /// <summary>
        /// Reads the single total chosen by the byte, instead of all four as GetTotalTimes does.
        /// </summary>
        void GetOneTotalTime(Byte parameterToGet, out UInt32 parameterValue);
        
        void GetUserProfile(out String profile);
        
        void DeleteUserProfile(UInt32 ID);
        
        void SetPositionControl(Byte Setting, Byte ValueToSet);
        
        void AddUserProfile(string profile, out Boolean success);
        
        void SetTotalUpTime(UInt32 totalUpTime);
        
        void SetTotalRunTime(UInt32 totalRunTime);
        
        void GetErrorLogs(ref string logs);
        
        void SetTotalDistance(UInt32 totalDistance);
        
        void SetTotalElevationTime(UInt32 totalElevatorTime);
        
        void SetFiPassThrough(bool activatePassThrough);
        
        void RFIDChanged(string newRFID);
        
        /// <summary>
        /// Sends the given bytes and receives the reply into the ref array.
        /// </summary>
        void SendAndReceiveFiData(Byte[] FiDataIn, ref Byte[] FiDataOut);
        
        void Restart(bool restart);
        
        void StartElevationReference();
        
        void AbortElevationReference();
        
        /// <summary>
        /// Tries to clear the given error flags and reports through success whether that worked.
        /// </summary>
        void TryResetSystemErrors(uint errorFlags, bool isError, out bool success);
        
        void File_PrepareFile(Byte fileType);
        
        /// <summary>
        /// Reads a file prepared by File_PrepareFile in parts of up to len bytes; remainingLen
        /// tells how much is left.
        /// </summary>
        void File_Get(UInt32 len, ref Byte status, ref Byte[] data, ref UInt32 remainingLen);
        
        /// <summary>
        /// Sends one part of an update file; state marks the position of the part in the transfer.
        /// </summary>
        void Update_TransferUpdateFile(Byte[] data, Byte state, Byte fileEnum);
        
        void GetFile(Byte fileEnum, out Byte[] data, out Byte state);
        
        void GetAllRecords(out String records);
        
        void ParaControlReady(Boolean ready);

        /// <summary>
        /// Starts a device update; Update_Abort cancels it.
        /// </summary>
        void Update_Start();

        void Update_Abort();
        
        void WakeUp();
        
        /// <param name="id">the id of the user</param>
        /// <param name="button">the simulated button to be pressed as defined</param>
        void CountDownButtonPressed(uint id, byte button);
        
        String HBS_GetFirmwareVersion();
        
        void HBS_GetCurrentHBSMode(out Byte currentMode, out UInt16 param);
        
        /// <summary>
        /// The HBS firmware update runs as init, then data parts, then end.
        /// </summary>
        void HBS_UpdateInit();
        
        void HBS_UpdateData(Byte[] update);
        
        void HBS_Reset();
        
        void HBS_UpdateEnd();
        
        void HBS_DecPower();
        
        void HBS_DisposeDevice();
        
        void HBS_HoldLoad();
        
        void HBS_IncPower();
        
        void HBS_SetPower(double target);
        
        void HBS_SetTorque(double torque);
        
        void HBS_SetRev(short rev);
        
        void HBS_SetGear(Byte gear);
        
        void HBS_IncTorque();
        
        void HBS_DecTorque();
        
        void HBS_IncRPM();
        
        void HBS_DecRPM();
    }
}
