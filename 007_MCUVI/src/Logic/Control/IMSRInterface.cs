namespace MCU_VI.Logic.Control
{
    using System;

    using MCU_VI.Logic.BaseUnits;
    using static MCU_VI.Logic.Communication.Protocols.coscomv4_Service_DeviceImplementation;

    using XDOP.schemas_galdevia_org.service;

    /// <summary>
    /// Contract for the drive and lift controller. Most change events have a matching getter, so a
    /// late subscriber can read the getter for the current value instead of waiting for the next
    /// event.
    /// </summary>
    public interface IMSRInterface
    {
        event System.EventHandler<ControlAllowedStateEventArgs> ControlAllowedStateChanged;
        ControlAllowedState ControlAllowedState { get; } // no event needed for state Refused

        void SimulateKeyRelease(KeyboardKey key);

        void SimulateKeyPress(KeyboardKey key);

        /// <summary>
        /// FIStateChanged carries plain EventArgs, so handlers re-read CurrentFIState. FU_STATE_OFF
        /// is 0 and so the default.
        /// </summary>
        FIState CurrentFIState { get; }
        event EventHandler FIStateChanged;

        string GetConnectionParameter { get; }

        bool IsOnline { get; }

        bool ElevationSystemIsReferenced { get; }

        MotorBrakeState MotorBrake { get; }

        event System.EventHandler<NewTargetEventArgs> NewTarget;

        event System.EventHandler<DisplayBrightnessEventArgs> DisplayBrightnessChanged;

        event System.EventHandler<PowerStateEventArgs> PowerStateChanged;

        event System.EventHandler<SpeedValueEventArgs> ActualSpeedChanged;

        event System.EventHandler<SpeedValueEventArgs> DisplayMeasuredSpeedChanged;

        event System.EventHandler<MotorBrakeEventArgs> MotorBrakeChanged;

        event System.EventHandler<ElevationValueEventArgs> TargetElevationChanged;
        event System.EventHandler<ElevationValueEventArgs> ActualElevationGradeChanged;

        event System.EventHandler<SpeedValueEventArgs> TargetSpeedChanged;

        event System.EventHandler<ElevationSystemStateChangedEventArgs> ElevationSystemStateChanged;

        event System.EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        event System.EventHandler<QuickStopsEventArgs> EmergencyStopChanged;

        event System.EventHandler<ShutdownEventArgs> Shutdown;

        event System.EventHandler<KeyboardKeyChangedEventArgs> KeyChanged;

        /// <summary>
        /// Both version events carry no data. The settable IncompatibelMSRVersion and
        /// IncompatibelFiVersion flags below hold the state.
        /// </summary>
        event System.EventHandler InvalidMSRVersion;
        event System.EventHandler InvalidFiVersion;

        event System.EventHandler<LogStringEventArgs> NewLogString;

        event System.EventHandler<AccelerationEventArgs> AccelerationChanged;

        event System.EventHandler SystemErrorsChanged;

        event System.EventHandler FiErrorChanged;

        event System.EventHandler<StepEventArgs> StepChanged;

        event System.EventHandler<ElevatorStateEventArgs> ElevatorStateChanged;

        void InjectKeys(uint keys);


        event System.EventHandler SessionInterrupt;

        bool IncompatibelMSRVersion { get; set; }

        bool IncompatibelFiVersion { get; set; }

        /// <summary>
        /// Extern Get Firmware updates
        /// </summary>
        ISFirmwareUpdate FirmwareUpdateService { get; }

        /// <summary>
        /// Raw position in increments, the same unit SetElevationRAW takes. The grade view of the
        /// elevation is ActualElevationGrade.
        /// </summary>
        uint ActualElevationIncrements { get; }

        SessionStateEnum CurrentSessionState { get; }

        SystemState CurrentDriveState { get; }

        SystemState CurrentElevationState { get; }

        ElevationValue ActualElevationGrade { get; }

        SpeedValue ActualSpeed { get; }

        void SetActive(bool active);


        ControlStateEnum ControlStatus { get; }

        PowerStateEventArgs.StateEnum CurrentPowerState { get; }
        AccelerationValue AccelerationSpeedValue { get; }

        SpeedValue DisplayMeasuredSpeed { get; }
        ElevationValue TargetElevation { get; }

        SpeedValue TargetSpeed { get; }

        ElevationSystemState CurrentElevationSystemState { get; }

        bool WaitingForBeltStop { get; }

        // GUI stuff
        uint CurrentSystemErrorFlags { get; }

        short CurrentFiErrors { get; set; }

        /// <summary>
        /// A byte, so the type limits brightness to 0..255.
        /// </summary>
        byte DisplayBrightness { get; set; }

        void Restart(bool restart);

        QuickStopsAndEStop CurrentQuickStopAndEStop { get; }

        EnergyValue CurrentEnergyConsumption { get; set; }

        double MET { get; set; }

        DistanceValue Distance { get; set; }

        int Time { get; set; }

        WeightValue Weight { get; set; }

        double Height { get; set; }

        ElevatorStateEnum ElevatorState { get; set; }

        void SetMSROption(string name, string value);

        /// <summary>
        /// raiseE153Error defaults to true, so passing false is the only way to read an option
        /// without that error being raised.
        /// </summary>
        void GetMSROption(string name, out string value, bool raiseE153Error = true);

        /// <summary>
        /// Sets the speed to null due error.
        /// for good MSR or MCU_5 treadmill it is a simulation
        /// </summary>
        void SetSpeedToNullDueError();

        /// <summary>
        /// Sets the fi pass through.
        /// </summary>
        /// <param name="activatePassThrough">if set to <c>true</c> [activate pass through].</param>
        bool SetFiPassThrough(bool activatePassThrough);

        /// <summary>
        /// Sends and receives.
        /// </summary>
        /// <param name="FiDataIn">The fi data in.</param>
        /// <param name="FiDataOut">The fi data out.</param>
        /// <returns></returns>
        bool SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut);

        /// <summary>
        /// Sets the feed back lines.
        /// </summary>
        /// <param name="line1High">if set to <c>true</c> [line1 high].</param>
        /// <param name="line2High">if set to <c>true</c> [line2 high].</param>
        void SetFeedBackLines(bool line1High, bool line2High);

        /// <summary>
        /// Makes the acceleration bigger.
        /// </summary>
        void IncreaseAcceleration();

        /// <summary>
        /// Sets the elevation raw.
        /// </summary>
        /// <param name="targetIncrements">The target increments.</param>
        void SetElevationRAW(uint targetIncrements);

        /// <summary>
        /// Sets the actual elevation grade.
        /// </summary>
        /// <param name="target">The target position in grad.</param>
        /// <param name="speed">The rise grad per second.</param>
        void SetElevation(ElevationValue target, ElevationSpeed speed = null);
        /// <summary>
        /// Sets the speed.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="acceleration">The acceleration m/s^2.</param>
        void SetSpeed(SpeedValue target, AccelerationValue acceleration);

        /// <summary>
        /// These three setters share the (target, acceleration) signature, so only the method name
        /// selects the behaviour.
        /// </summary>
        void SetSpeedPerturbation(SpeedValue target, AccelerationValue acceleration);

        void SetSpeedImmediatly(SpeedValue target, AccelerationValue acceleration);
        /// <summary>
        /// Increments the speed.
        /// </summary>
        /// <param name="acceleration">The acceleration.</param>
        void IncrementSpeed(AccelerationValue acceleration);
        /// <summary>
        /// Decrements the speed.
        /// </summary>
        /// <param name="acceleration">The acceleration.</param>
        void DecrementSpeed(AccelerationValue acceleration);

        void HoldSpeed();

        /// <summary>
        /// accel_ms is nullable, as in StopProfile, so a caller can stop the belt without giving a
        /// value.
        /// </summary>
        void StopBelt(float? accel_ms = null);

        void Beep(int s_1_100, bool force);
        bool FiIsInPassThrough { get; }

        /// <summary>
        /// checkDevicelocked is chosen per call, while DeviceWakeUpCheckLock is a stored setting.
        /// </summary>
        void WakeUp(bool checkDevicelocked = true);
        bool DeviceWakeUpCheckLock { get; set; }

        void ContinueSession();


        void StartSession();
        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <returns></returns>
        string GetFirmwareVersion(out string sw);

        string GetFiVersion();

        void StopSession();
        /// <summary>
        /// Aborts the connect process
        /// </summary>
        void AbortConnect();

        /// <summary>
        /// Trys to connect.
        /// </summary>
        /// <param name="ip">The ip.</param>
        /// <param name="port">The port.</param>
        /// <param name="error">The error.</param>
        /// <returns></returns>
        bool TryConnect(string ip, string port, out string error, bool useTLS = false);

        /// <summary>
        /// Resets the system errors.
        /// </summary>
        /// <param name="errorFlags"></param>
        /// <param name="newFlags">new</param>
        /// <returns></returns>
        bool ResetSystemErrors(uint errorFlags,out uint newFlags);

        void IncrementElevation(ElevationSpeed elevationSpeed);
        /// <summary>
        /// horizontal ele
        /// </summary>
        void DecrementElevation(ElevationSpeed elevationSpeed);

        void HoldElevation();

        void DisposeDevice(bool freeDevice, bool addE160 = false);

        void StartElevationReference();

        void AbortElevationReference();

        void GetActualElevationGrade();

        /// <summary>
        /// Every field is a byte, so the year must be passed in a form that fits 0..255, not as a
        /// four-digit year.
        /// </summary>
        bool SetSystemDateTime(byte year, byte month, byte day, byte hour, byte minute, byte second);

        /// <summary>
        /// The Get counters take ref, so the caller must assign the variable before the call. The
        /// matching Set methods report success as bool.
        /// </summary>
        void GetTotalElevationTime(ref uint totalElevationtime);

        bool SetTotalElevationTime(uint totalElevationtime);

        void GetTotalUpTime(ref uint totalUpTime);

        void GetTotalRunTime(ref uint totalRuntime);

        void GetTotalDistance(ref uint totalDistance, out bool wasOnline);

        bool SetTotalUpTime(uint totalUpTime);

        //functions to drive/move the elevation
        void ElevationUp();
        void ElevationDown();

        bool SetTotalRunTime(uint totalRunTime);

        bool SetTotalDistance(uint totalDistance);

        /// <summary>
        /// Raw bytes; the interface fixes neither their length nor their layout.
        /// </summary>
        void SetNewHydraulicPC6Values(byte[] newValues);
    }
}
