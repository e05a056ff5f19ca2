/*
 * Declares the InternalControl service contract: state values, most of them paired with a Changed
 * event, and client calls for speed, elevation, sessions, totals, Fi data, RS232 and HBS data, and
 * shutdown. Some state exists only as an event, and a few properties are writable while the rest
 * are read-only. Calls that return data do so through ref parameters, so callers pass assigned
 * variables. Delegate parameter types mostly match their properties, with the exceptions noted
 * below.
 */
using CodeGenerator;
using XDOP.schemas_galdevia_org.service;
namespace XDOP.schemas_galdevia_org.service
{
    /// <summary>
    /// Each delegate passes only the new value of one state variable, with no sender and no
    /// previous value.
    /// </summary>
    public delegate void OnChangeInternalControlDisplayBrightness(byte newValue);
    public delegate void OnChangeInternalControlPowerState(uint newValue);
    public delegate void OnChangeInternalControlStep(uint newValue);
    public delegate void OnChangeInternalControlActualPower(int newValue);
    public delegate void OnChangeInternalControlEnergyConsumption(float newValue);
    public delegate void OnChangeInternalControlMET(float newValue);
    public delegate void OnChangeInternalControlTime(int newValue);
    public delegate void OnChangeInternalControlDistance(float newValue);
    public delegate void OnChangeInternalControlHeight(float newValue);
    public delegate void OnChangeInternalControlWeight(float newValue);
    public delegate void OnChangeInternalControlRRInterval(uint newValue);
    public delegate void OnChangeInternalControlMeasuredSpeed1(float newValue);
    public delegate void OnChangeInternalControlActualSpeed(float newValue);
    public delegate void OnChangeInternalControlRealElevation(int newValue);
    public delegate void OnChangeInternalControlActualElevation(float newValue);
    public delegate void OnChangeInternalControlTargetSpeed(float newValue);
    public delegate void OnChangeInternalControlTargetElevation(float newValue);
    public delegate void OnChangeInternalControlSpeedLog(bool newValue);
    public delegate void OnChangeInternalControlMotorBrakeCountDown(uint newValue);
    public delegate void OnChangeInternalControlHeartRate(uint newValue);
    public delegate void OnChangeInternalControlHeartRateBeat(uint newValue);
    public delegate void OnChangeInternalControlKeyState(uint newValue);
    public delegate void OnChangeInternalControlQuickStop(byte newValue);
    /// <summary>
    /// ShutdownChanged below is declared with this delegate, so Shutdown handlers use this bool
    /// signature.
    /// </summary>
    public delegate void OnChangeInternalControlEmergencyOff(bool newValue);
    public delegate void OnChangeInternalControlEmergencyStop(bool newValue);
    public delegate void OnChangeInternalControlControlStatus(byte newValue);
    public delegate void OnChangeInternalControlDisplayMeasuredSpeed(float newValue);
    public delegate void OnChangeInternalControlElevationReferenceState(byte newValue);
    public delegate void OnChangeInternalControlElevatorStatus(byte newValue);
    public delegate void OnChangeInternalControlSystemErrors(uint newValue);
    public delegate void OnChangeInternalControlQuickStopFrozen(bool newValue);
    public delegate void OnChangeInternalControlFiState(byte newValue);
    public delegate void OnChangeInternalControlFiError(short newValue);
    /// <summary>
    /// Serves LogStringChanged, which has no matching property; GetLogString reads a message on
    /// demand.
    /// </summary>
    public delegate void OnChangeInternalControlLogString(string newValue);
    /// <summary>
    /// Data for the RS232RX and HBSRX events arrives only as byte arrays through these delegates,
    /// and no property holds it.
    /// </summary>
    public delegate void OnChangeInternalControlRS232RX(byte[] newValue);
    public delegate void OnChangeInternalControlHBSRX(byte[] newValue);
    /// <summary>
    /// Interface for service InternalControl
    /// </summary>
    public interface ISInternalControl: IServiceObjectMSR
    {
        #region State variables
        /// <summary>
        /// DisplayBrightness, SpeedLog, ActualPower, EnergyConsumption, MET, Time, Distance,
        /// Height, Weight and QuickStopFrozen have setters; every other property is get-only.
        /// </summary>
        byte DisplayBrightness { get; set; }
        event OnChangeInternalControlDisplayBrightness DisplayBrightnessChanged;
        /// <summary>
        /// PowerState, Step, RRInterval and MotorBrakeCountDown are observable only through their
        /// events; no property reads their current value.
        /// </summary>
        event OnChangeInternalControlPowerState PowerStateChanged;
        event OnChangeInternalControlStep StepChanged;
        event OnChangeInternalControlRRInterval RRIntervalChanged;
        /// <summary>
        /// GetSpeedLog returns the logged data as bytes through a ref array.
        /// </summary>
        bool SpeedLog {get; set;}
        event OnChangeInternalControlSpeedLog SpeedLogChanged;
        event OnChangeInternalControlMotorBrakeCountDown MotorBrakeCountDownChanged;
        byte ControlStatus { get; }
        event OnChangeInternalControlControlStatus ControlStatusChanged;
        /// <summary>
        /// DisplayMeasuredSpeed has both this event and a get-only property declared further down.
        /// </summary>
        event OnChangeInternalControlDisplayMeasuredSpeed DisplayMeasuredSpeedChanged;
        event OnChangeInternalControlRS232RX RS232RXChanged;
        event OnChangeInternalControlHBSRX HBSRXChanged;
        int ActualPower { get; set; }
        event OnChangeInternalControlActualPower ActualPowerChanged;
        float EnergyConsumption { get; set; }
        event OnChangeInternalControlEnergyConsumption EnergyConsumptionChanged;
        float MET { get; set; }
        event OnChangeInternalControlMET METChanged;
        int Time { get; set; }
        event OnChangeInternalControlTime TimeChanged;
        float Distance { get; set; }
        event OnChangeInternalControlDistance DistanceChanged;
        float Height { get; set; }
        event OnChangeInternalControlHeight HeightChanged;
        float Weight { get; set; }
        event OnChangeInternalControlWeight WeightChanged;
        float MeasuredSpeed1 { get; }
        event OnChangeInternalControlMeasuredSpeed1 MeasuredSpeed1Changed;
        float ActualSpeed { get; }
        event OnChangeInternalControlActualSpeed ActualSpeedChanged;
        /// <summary>
        /// The property reads as uint, while handlers of RealElevationChanged receive an int, so
        /// code comparing the two must convert.
        /// </summary>
        uint RealElevation { get; }
        event OnChangeInternalControlRealElevation RealElevationChanged;
        float TargetSpeed { get; }
        event OnChangeInternalControlTargetSpeed TargetSpeedChanged;
        float TargetElevation { get; }
        event OnChangeInternalControlTargetElevation TargetElevationChanged;
        float ActualElevation { get; }
        event OnChangeInternalControlActualElevation ActualElevationChanged;
        byte ElevatorStatus { get; }
        event OnChangeInternalControlElevatorStatus ElevatorStatusChanged;
        uint HeartRate { get; }
        event OnChangeInternalControlHeartRate HeartRateChanged;
        /// <summary>
        /// HeartRateBeat reads as ushort, but its event delegate takes a uint.
        /// </summary>
        ushort HeartRateBeat { get; }
        event OnChangeInternalControlHeartRateBeat HeartRateBeatChanged;
        event OnChangeInternalControlKeyState KeyStateChanged;
        /// <summary>
        /// The Changed event for EmergencyStop is declared further down, after ShutdownChanged.
        /// </summary>
        bool EmergencyStop { get; }
        event OnChangeInternalControlLogString LogStringChanged;
        float DisplayMeasuredSpeed { get; }
        byte QuickStop { get; }
        event OnChangeInternalControlQuickStop QuickStopChanged;
        bool Shutdown { get; }
        event OnChangeInternalControlEmergencyOff ShutdownChanged;
        event OnChangeInternalControlEmergencyStop EmergencyStopChanged;
        byte ElevationReferenceState { get; }
        event OnChangeInternalControlElevationReferenceState ElevationReferenceStateChanged;
        uint SystemErrors { get; }
        event OnChangeInternalControlSystemErrors SystemErrorsChanged;
        bool QuickStopFrozen {get; set;}
        event OnChangeInternalControlQuickStopFrozen QuickStopFrozenChanged;
        byte FiState { get; }
        event OnChangeInternalControlFiState FiStateChanged;
        short FiError { get; }
        event OnChangeInternalControlFiError FiErrorChanged;

        #endregion
        #region Client side functions
        void SetElevationIncrements(uint elevationIncrements);
        
        /// <summary>
        /// SetSpeed and Stop take an acceleration value, while SetElevation takes only the target.
        /// </summary>
        void SetSpeed(float speed, float acceleration);
        
        void SetElevation(float elevation);
        
        void HoldSpeed();
        
        void HoldElevation();
        
        void Stop(float acceleration);
        
        void Beep(byte length);
        
        void WakeUp();
        
        void StartSession();
        
        /// <summary>
        /// timeLeft comes back as a ushort through ref, so it ranges from 0 to 65535.
        /// </summary>
        void ContinueSession(ref ushort timeLeft);
        
        void StopSession();
        
        /// <summary>
        /// Option names and values travel as strings in both directions; GetOptionParameter returns
        /// the value through ref.
        /// </summary>
        void SetOptionParameter(string parameterName, string parameterValue);
        
        void GetOptionParameter(string parameterName, ref string parameterValue);
        
        void StartElevationReference();
        
        void GetLogString(ref byte level, ref string message);
        
        void AbortElevationReference();
        
        /// <summary>
        /// Takes errorFlags as a uint and returns resultFlags through ref; both use the same uint
        /// type as SystemErrors.
        /// </summary>
        void ResetSystemErrors(uint errorFlags, ref uint resultFlags);
        
        /// <summary>
        /// Every date and time field is a single byte, so each value must fit 0 to 255.
        /// </summary>
        void SetSystemDateTime(byte year, byte month, byte day, byte hour, byte minute, byte second);
        
        /// <summary>
        /// Each total (UpTime, RunTime, Distance, ElevationTime) is read through a ref uint and has
        /// a matching Set call that takes a plain uint.
        /// </summary>
        void GetTotalUpTime(ref uint totalUpTime);
        
        void GetTotalElevationTime(ref uint totalElevationTime);
        
        void SetTotalElevationTime(uint totalElevatorTime);
        
        void GetFiVersion(ref ushort version);
        
        void SetFiPassThrough(bool activatePassThrough);
        
        /// <summary>
        /// FiDataIn is passed by value, while the caller's FiDataOut array is replaced through ref.
        /// </summary>
        void SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut);
        
        void GetSpeedLog(ref byte[] logData);
        
        void ElevationUp();
        
        void ElevationDown();
        
        void SetFeedBackLines(bool line1High, bool line2High);
        
        void GetTotalRunTime(ref uint totalRuntime);
        
        void GetTotalDistance(ref uint totalDistance);
        
        void SetTotalUpTime(uint totalUpTime);
        
        /// <summary>
        /// The baud rate is a uint, word length and stop bits are bytes, and parity is a string.
        /// </summary>
        void SetRS232Parameter(uint baudrate, byte wordlength, byte stopbits, string parity);
        
        /// <summary>
        /// Outgoing data is a plain byte array; the matching incoming events are RS232RXChanged
        /// here and HBSRXChanged for SendHBS.
        /// </summary>
        void SendRS232(byte[] data);
        
        void SendHBS(byte[] data);
        
        void SetTotalRunTime(uint totalRunTime);
        
        void SetTotalDistance(uint totalDistance);
        
        void RequestShutdown(bool restart);
        #endregion
    }
}
