namespace XDOP.schemas_galdevia_org.service
{
	using System;
	using System.Linq;
	using XDOP.Core;
	using XDOP.Core.Exception;
	using XDOP.Level2;
	using XDOP.Transport;
	using CodeGenerator;

	public delegate void OnChangeBasicRemoteServiceControlStatus (Byte  newValue);
	public delegate void OnChangeBasicRemoteServiceControlAllowed (Byte  newValue);
	public delegate void OnChangeBasicRemoteServiceActualSpeed (Double  newValue);
	public delegate void OnChangeBasicRemoteServiceTargetSpeed (Double  newValue);
	public delegate void OnChangeBasicRemoteServiceActualElevation (Double  newValue);
	public delegate void OnChangeBasicRemoteServiceTargetElevation (Double  newValue);
	public delegate void OnChangeBasicRemoteServiceActualPower (Int32  newValue);
	public delegate void OnChangeBasicRemoteServiceTargetPower (Int32  newValue);
	public delegate void OnChangeBasicRemoteServiceEnergyConsumption (Double  newValue);
	public delegate void OnChangeBasicRemoteServiceMET (Double  newValue);
	public delegate void OnChangeBasicRemoteServiceTime (Int32  newValue);
	public delegate void OnChangeBasicRemoteServiceDistance (Double  newValue);
	public delegate void OnChangeBasicRemoteServiceActualCadence (Int32  newValue);
	public delegate void OnChangeBasicRemoteServiceHeight (Double  newValue);
	public delegate void OnChangeBasicRemoteServiceHeartRate (UInt32  newValue);
	public delegate void OnChangeBasicRemoteServiceRRInterval (UInt32  newValue);
	public delegate void OnChangeBasicRemoteServiceErrors (string newValue);
	public delegate void OnChangeBasicRemoteServiceActualTorque (Double  newValue);
	public delegate void OnChangeBasicRemoteServiceTargetTorque (Double  newValue);
	public delegate void OnChangeBasicRemoteServiceStepHeight (Int32  newValue);
	public delegate void OnChangeBasicRemoteServiceTargetCadence (Int32  newValue);

	/// <summary>
	/// Typed access to the BasicRemote service: live speed, elevation, power, heart rate and
	/// counters, each with a matching change event.
	/// </summary>
	public interface ISBasicControlService: IServiceObjectV4
	{
		// Events, Constants, Service Functions, Attributes
		
		// Service Attributes (direct access)
        #region Service Attributes

        // Service attributes
        Byte ControlStatus { get; }
		/// <summary>
		/// Each attribute below is read only and has a change event with the same value type.
		/// </summary>
		event OnChangeBasicRemoteServiceControlStatus ControlStatusChanged;

        // Service attributes
        Byte ControlAllowed { get; }
		event OnChangeBasicRemoteServiceControlAllowed ControlAllowedChanged;

        // Service attributes
        Double ActualSpeed { get; }
		event OnChangeBasicRemoteServiceActualSpeed ActualSpeedChanged;

        // Service attributes
        Double TargetSpeed { get; }
		event OnChangeBasicRemoteServiceTargetSpeed TargetSpeedChanged;

        // Service attributes
        Double ActualElevation { get; }
		event OnChangeBasicRemoteServiceActualElevation ActualElevationChanged;

        // Service attributes
        Double TargetElevation { get; }
		event OnChangeBasicRemoteServiceTargetElevation TargetElevationChanged;

        // Service attributes
        Int32 ActualPower { get; }
		event OnChangeBasicRemoteServiceActualPower ActualPowerChanged;

        // Service attributes
        Int32 TargetPower { get; }
		event OnChangeBasicRemoteServiceTargetPower TargetPowerChanged;

        // Service attributes
        Double EnergyConsumption { get; }
		event OnChangeBasicRemoteServiceEnergyConsumption EnergyConsumptionChanged;

        // Service attributes
        Double MET { get; }
		event OnChangeBasicRemoteServiceMET METChanged;

        // Service attributes
        Int32 Time { get; }
		event OnChangeBasicRemoteServiceTime TimeChanged;

        // Service attributes
        Double Distance { get; }
		event OnChangeBasicRemoteServiceDistance DistanceChanged;

        // Service attributes
        Int32 ActualCadence { get; }
		event OnChangeBasicRemoteServiceActualCadence ActualCadenceChanged;

        // Service attributes
        Double Height { get; }
		event OnChangeBasicRemoteServiceHeight HeightChanged;

        // Service attributes
        UInt32 HeartRate { get; }
		event OnChangeBasicRemoteServiceHeartRate HeartRateChanged;

        // Service attributes
        UInt32 RRInterval { get; }
		event OnChangeBasicRemoteServiceRRInterval RRIntervalChanged;

        // Service attributes
        String Errors { get; }
		event OnChangeBasicRemoteServiceErrors ErrorsChanged;

        // Service attributes
        Double ActualTorque { get; }
		event OnChangeBasicRemoteServiceActualTorque ActualTorqueChanged;

        // Service attributes
        Double TargetTorque { get; }
		event OnChangeBasicRemoteServiceTargetTorque TargetTorqueChanged;

        // Service attributes
        Int32 StepHeight { get; }
		event OnChangeBasicRemoteServiceStepHeight StepHeightChanged;

        // Service attributes
        Int32 TargetCadence { get; }
		event OnChangeBasicRemoteServiceTargetCadence TargetCadenceChanged;
#endregion

		// Service methods
		/// <summary>
		/// The first value in the service methods list
		/// </summary>
		/// <param name="DeviceType">
		/// The device type identifier the service can run on.
		/// </param>
		/// <param name="Variant">
		/// The versions of a machine.
		/// </param>
		/// <param name="SerialNumber">
		/// The serial number of the device model.
		/// </param>
		/// <param name="FirmwareVersion">
		/// Information string which represents the firmware version and compile time.
		/// </param>
		void GetDeviceInformation(ref string DeviceType,ref Byte Variant,ref string SerialNumber,ref string FirmwareVersion);
		/// <summary>
		/// This function allows configuration of service event masks. 
		/// </summary>
		/// <param name="EventMask">
		/// string
		/// The event mask to set. It's a comma separated string. e.g. "ServiceName.EventName1, ServiceName.EventName2"
		/// </param>
		void SetEventMask(string EventMask);
		/// <summary>
		/// This function allows to request control from the device. Other connections / devices will be denied control later. Control can be freed by calling ResetFailSafe(). 
		/// </summary>
		/// <param name="Message">
		/// string
		/// Message to remove control. Format is: "External Software Name-HHMMSS-DDMMYYYYYY-ControlRequest", Date, Time of current host! The calling software needs to be registered. (software list common for all services)
		/// </param>
		void RequestControl(string Message);
		/// <summary>
		/// This function allows to remove control from the device. Fail safe is done when connection is lost from host (without prior ResetFailSafe() call).
		/// </summary>
		void ResetFailsafe();
		/// <summary>
		/// This function sets the desired speed of the device.
		/// </summary>
		/// <param name="Speed">
		/// double
		/// Speed
		/// </param>
		/// <param name="Acceleration">
		/// double
		/// Acceleration (m/s )
		/// </param>
		void SetSpeed(double Speed,double Acceleration);
		/// <summary>
		/// This function retrieves the minimum and maximum allowed user speed.
		/// </summary>
		/// <param name="MinimalSpeed">
		/// double
		/// </param>
		/// <param name="MaximalSpeed">
		/// double
		/// </param>
		void GetSpeedRange(ref double MinimalSpeed,ref double MaximalSpeed);
		/// <summary>
		/// This function retrieves the minimum and maximum allowed acceleration .
		/// </summary>
		/// <param name="MinAcceleration">
		/// double
		/// </param>
		/// <param name="MaxAcceleration">
		/// double
		/// </param>
		void GetAccelDecelRange(ref double MinAcceleration,ref double MaxAcceleration);
		/// <summary>
		/// This function shall be used to gracefully let the device hold the current speed. 
		/// </summary>
		void HoldSpeed();
		/// <summary>
		/// This function sets the desired elevation of the device.
		/// </summary>
		/// <param name="Elevation">
		/// double
		/// Elevation(in Percent)
		/// </param>
		void SetElevation(double Elevation);
		/// <summary>
		/// This function retrieves the minimum and maximum allowed user elevation.
		/// </summary>
		/// <param name="MinimalElevation">
		/// double
		/// </param>
		/// <param name="MaximalElevation">
		/// double
		/// </param>
		void GetElevationRange(ref double MinimalElevation,ref double MaximalElevation);
		/// <summary>
		/// This function shall be used to gracefully let the device hold the current running speed.
		/// </summary>
		void HoldElevation();
		/// <summary>
		/// This function sets the desired power of the device.
		/// </summary>
		/// <param name="Power">
		/// int
		/// Power
		/// </param>
		void SetPower(int Power);
		/// <summary>
		/// This function start to control the speed and elevation of the device.
		/// </summary>
		void Start();
		/// <summary>
		/// This function stops the speed and elevation control of the device.
		/// </summary>
		void Stop();
		/// <summary>
		/// This function provides the gender, age, height and weight of the user to the device. This function is only for the gym equipment.
		/// </summary>
		/// <param name="Gender">
		/// char
		/// Genter of the user. Take 'M'-male and 'W'-female.
		/// </param>
		/// <param name="Age">
		/// int
		/// </param>
		/// <param name="Height">
		/// int
		/// </param>
		/// <param name="Weight">
		/// double
		/// </param>
		void SetPersonData(char Gender,int Age,int Height,double Weight);
		/// <summary>
		/// This function gets the gender, age, height and weight of the user from the device. This function is only for the gym equipment.
		/// </summary>
		/// <param name="Gender">
		/// char
		/// </param>
		/// <param name="Age">
		/// int
		/// Age of the user
		/// </param>
		/// <param name="Height">
		/// int
		/// Height(in cm) of the user
		/// </param>
		/// <param name="Weight">
		/// double
		/// Weight(in kg) of the user
		/// </param>
		void GetPersonData(ref char Gender,ref int Age,ref int Height,ref double Weight);
		/// <summary>
		/// Reset Time, Distance, Energy, ...
		/// </summary>
		void ResetCounterValues();
		/// <summary>
		/// This function sets the desired torque of the device.
		/// </summary>
		/// <param name="Torque">
		/// double
		/// Torque(in Nm)
		/// </param>
		void SetTorque(double Torque);
		/// <summary>
		/// This function sets the desired cadence.
		/// </summary>
		/// <param name="Cadence">
		/// int
		/// Cadence(in rpm)
		/// </param>
		void SetCadence(int Cadence);
		/// <summary>
		/// This function get to set elevation, can configure speed of elevation.
		/// </summary>
		/// <param name="Elevation">
		/// double
		/// Elevation.
		/// </param>
		/// <param name="ElevationSpeed">
		/// double
		/// 0.05 to 0.5
		/// </param>
		void SetElevationWithSpeed(double Elevation,double ElevationSpeed);
		/// <summary>
		/// Beeps for the given duration.
		/// </summary>
		void Beep(Byte Duration);
    }
}
