/*
 * Runs bicycle-ergometer workouts: it starts, pauses, resumes and stops profiles, moves between
 * their steps, and sends the load for each step (level, power, cadence, torque or gear) to the
 * brake through HBSInterface. A caller drives the workout by calling DoProfileControl repeatedly;
 * each call works out how many whole seconds have passed since StartOfRun, adds distance, energy
 * and MET, runs heart-rate control, and changes step when a step's time or distance is used up.
 * All run state is kept in one CurrentWorkoutInfo object, which the step, pause and stop methods
 * reset in fixed orders. Events from ErrorManagement, MSRInterface and the active HBSInterface can
 * stop the profile or auto-start a quick start. External commands enter through ExternalControl,
 * which checks session, lock, error and permission state before applying power, torque or cadence.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MCU_VI.GUI;
using MCU_VI.GUI.Screens;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Service;
using XDOP.Core.Exception;

namespace MCU_VI.Logic.Control;

/// <summary>
/// Shared by GetInstance as the single local controller, and also reachable through the IBEControl
/// and IDControl interfaces.
/// </summary>
public class BEControl : BasicControl, IBEControl, IDControl
{
	/// <summary>
	/// Latch for the auto-start-on-pedalling feature: set when a quick start is triggered and
	/// cleared only when RPM drops back to exactly 0, so one pedalling period starts at most one
	/// profile.
	/// </summary>
	private bool WaitingForNullRPM;

	/// <summary>
	/// Cached result of GetInstance; once set it is returned on every later call, whichever branch
	/// created it.
	/// </summary>
	private static IBEControl Instance = null;

	private static object LockGetInstance = new object();

	/// <summary>
	/// Local controller kept apart from Instance so that both para-control selections that use a
	/// local controller share the same object.
	/// </summary>
	private static BEControl MyBEControl = null;

	private static BERemoteControl MyBERemoteControl = null;

	/// <summary>
	/// Holds every counter of the run (times, distance, energy, step index, profile, state); the
	/// reset blocks in the constructor, StartProfile and StopProfile all write into this one
	/// object.
	/// </summary>
	private CurrentWorkoutInfo MyCurrentWorkoutInfo = new CurrentWorkoutInfo();

	private bool MyIsActive;

	private bool MyIsInCoolDown;

	private uint MyMaxHeartRateSetting;

	private bool MyMaxHeartRateActive;

	/// <summary>
	/// Maps the levels 1 to 15 to a torque value for SetTorqueLevel; it is filled in the
	/// constructor, and any other key makes the dictionary indexer throw KeyNotFoundException.
	/// </summary>
	private Dictionary<int, double> LevelTorque = new Dictionary<int, double>();

	/// <summary>
	/// Roll-out in centimetres per crank revolution, indexed by gear 0 to 21; a gear of 22 or more
	/// makes the array access in GetSpeedQuickStart or GetTorqueForQuickStart throw
	/// IndexOutOfRangeException.
	/// </summary>
	private int[] cmPerRev = new int[22]
	{
		100, 150, 200, 240, 280, 320, 360, 400, 450, 500,
		550, 600, 640, 680, 720, 760, 800, 840, 880, 920,
		960, 1000
	};

	/// <summary>
	/// Divisor of the squared speed term in the quick-start resistance model used by
	/// GetTorqueForQuickStart.
	/// </summary>
	private double cWind = 190.0;

	/// <summary>
	/// Constant term added to the resistance in GetTorqueForQuickStart, so that resistance stays
	/// above zero even at low speed.
	/// </summary>
	private double cRoll = 70.0;

	/// <summary>
	/// Phases for heart rate above the band, ordered from the largest difference to the smallest;
	/// DoProfileControl takes the first entry whose threshold the difference exceeds.
	/// </summary>
	internal static List<BEHeartRateControlPhase> HeartRateControlPhasesToHigh = new List<BEHeartRateControlPhase>();

	/// <summary>
	/// Phases for heart rate below the band, ordered from the most negative difference to zero;
	/// DoProfileControl takes the first entry whose threshold is above the difference.
	/// </summary>
	internal static List<BEHeartRateControlPhase> HeartRateControlPhasesToLow = new List<BEHeartRateControlPhase>();

	/// <summary>
	/// Per-run heart-rate control counters: the delay counted in ticks while out of range and the
	/// number of ticks with no heart rate. StartProfile resets the delay.
	/// </summary>
	private HeartRateControlSettings CurrentHeartRateControlSettings = new HeartRateControlSettings(0, 0);

	private HeartRateControlSettings CurrentMaxHeartRateControlSettings = new HeartRateControlSettings(0, 0);

	/// <summary>
	/// Snapshot of the brake mode and raw set value taken when pausing, so that ResumeProfile can
	/// restore the same load.
	/// </summary>
	private LastHBSModeSettings LastHBSSettings;

	public override event EventHandler<HandleFailsafeEventArgs> ExtFailsafeOccured;

	/// <summary>
	/// Returns 0 when there is no workout info or no distance yet, so callers get a number even
	/// before any run.
	/// </summary>
	public double GetCurrentDistance
	{
		get
		{
			if (MyCurrentWorkoutInfo == null || MyCurrentWorkoutInfo.CurrentDistance == null)
			{
				return 0.0;
			}
			return MyCurrentWorkoutInfo.CurrentDistance.Value;
		}
	}

	public event EventHandler<IntEventArgs> TargetTorqueLevelChanged;

	public event EventHandler<IntEventArgs> TargetGearChanged;

	/// <summary>
	/// Pauses with the load set to zero before raising ExtFailsafeOccured, so subscribers see the
	/// brake already unloaded.
	/// </summary>
	public override void HandleFailsafe(string source)
	{
		PauseProfile(unsetLoad: true);
		this.ExtFailsafeOccured?.Invoke(this, new HandleFailsafeEventArgs(source));
	}

	/// <summary>
	/// Sends the torque for the level from LevelTorque, e.g. level 4 sends 5.5; then tells
	/// listeners the new level. A level outside 1 to 15 throws before the event is raised.
	/// </summary>
	public void SetTorqueLevel(int level)
	{
		HBSInterface.Instance.SetTorque(LevelTorque[level]);
		if (this.TargetTorqueLevelChanged != null)
		{
			this.TargetTorqueLevelChanged(this, new IntEventArgs(level));
		}
	}

	/// <summary>
	/// Sends a torque worked out from the current cadence and gear, then stores the gear so that
	/// DoProfileControl can keep correcting the torque each second for quick-start steps.
	/// </summary>
	public void SetGear(byte gear)
	{
		HBSInterface.Instance.SetTorque(GetTorqueForQuickStart(gear));
		CurrentWorkoutInfo.BE_CurrentGear = gear;
		if (this.TargetGearChanged != null)
		{
			this.TargetGearChanged(this, new IntEventArgs(gear));
		}
	}

	/// <summary>
	/// Fills the two shared phase tables once; the lock and the count check keep a second run of
	/// this code from adding duplicate entries.
	/// </summary>
	static BEControl()
	{
		lock (HeartRateControlPhasesToHigh)
		{
			if (HeartRateControlPhasesToHigh.Count == 0)
			{
				// A difference below -50 (heart rate far under the band) adds 10 W after 20 ticks,
				// while smaller shortfalls add less and wait longer.
				HeartRateControlPhasesToLow.Add(new BEHeartRateControlPhase(-50, new PowerValue(10.0), 20));
				HeartRateControlPhasesToLow.Add(new BEHeartRateControlPhase(-30, new PowerValue(8.0), 20));
				HeartRateControlPhasesToLow.Add(new BEHeartRateControlPhase(-15, new PowerValue(6.0), 25));
				HeartRateControlPhasesToLow.Add(new BEHeartRateControlPhase(-5, new PowerValue(4.0), 25));
				HeartRateControlPhasesToLow.Add(new BEHeartRateControlPhase(0, new PowerValue(2.0), 25));
				// A difference above 50 takes 20 W off after 7 ticks, so being far above the band
				// gets the largest and fastest reduction.
				HeartRateControlPhasesToHigh.Add(new BEHeartRateControlPhase(50, new PowerValue(-20.0), 7));
				HeartRateControlPhasesToHigh.Add(new BEHeartRateControlPhase(30, new PowerValue(-15.0), 8));
				HeartRateControlPhasesToHigh.Add(new BEHeartRateControlPhase(15, new PowerValue(-10.0), 10));
				HeartRateControlPhasesToHigh.Add(new BEHeartRateControlPhase(5, new PowerValue(-8.0), 12));
				HeartRateControlPhasesToHigh.Add(new BEHeartRateControlPhase(0, new PowerValue(-3.0), 12));
			}
		}
	}

	/// <summary>
	/// Private so that instances come only from GetInstance. Sets the time and distance counters to
	/// -1 ("unknown"), zero distance, energy and power, builds the level table, and subscribes to
	/// error and interface events.
	/// </summary>
	private BEControl()
	{
		MyCurrentWorkoutInfo.TimeLeftInProfile = MyCurrentWorkoutInfo.TimeToNextProfileStep = -1;
		MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1.0;
		MyCurrentWorkoutInfo.StartOfCurrentProfile = null;
		MyCurrentWorkoutInfo.StartOfRun = null;
		MyCurrentWorkoutInfo.ProfileIsFinished = false;
		MyCurrentWorkoutInfo.SetProfile(null);
		MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
		MyCurrentWorkoutInfo.CurrentLadderSteps = 0;
		MyCurrentWorkoutInfo.CurrentAltitudeDifference = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
		MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(0.0);
		SetCurrentPower(new PowerValue(0.0));
		LevelTorque.Add(1, 1.5);
		LevelTorque.Add(2, 2.0);
		LevelTorque.Add(3, 2.5);
		LevelTorque.Add(4, 5.5);
		LevelTorque.Add(5, 7.5);
		LevelTorque.Add(6, 10.0);
		LevelTorque.Add(7, 12.5);
		LevelTorque.Add(8, 15.0);
		LevelTorque.Add(9, 20.0);
		LevelTorque.Add(10, 25.0);
		LevelTorque.Add(11, 30.0);
		LevelTorque.Add(12, 35.0);
		LevelTorque.Add(13, 40.0);
		LevelTorque.Add(14, 45.0);
		LevelTorque.Add(15, 50.0);
		ErrorManagement.GetInstance.CurrentErrorsChanged += ErrorManagement_CurrentErrorsChanged;
		MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
		// Calls the handler once with the current MSR instance so the session-interrupt handler is
		// attached at once, not only after the next instance change.
		MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
		HBSInterface.ActiveInstanceChanged += HBSInterface_ActiveInstanceChanged;
		// The HBS handler is run here only when an instance already exists, because it subscribes
		// to e.NewInstance.
		if (HBSInterface.InstanceCreated)
		{
			HBSInterface_ActiveInstanceChanged(this, new HBSInterface.EventArgsInstanceChanged(null, HBSInterface.Instance));
		}
	}

	/// <summary>
	/// Moves the RPM subscription from the old brake interface instance to the new one, so only the
	/// active brake drives auto-start and no handler is left attached twice.
	/// </summary>
	private void HBSInterface_ActiveInstanceChanged(object sender, HBSInterface.EventArgsInstanceChanged e)
	{
		if (e.OldInstance != null)
		{
			e.OldInstance.ActualRPMChanged -= NewInstance_ActualRPMChanged;
		}
		e.NewInstance.ActualRPMChanged += NewInstance_ActualRPMChanged;
	}

	/// <summary>
	/// Starts a bicycle quick start when pedalling begins and the RM controller is stopped, if the
	/// start-with-RPM option is on. Zero RPM clears the latch first, so a later pedalling period
	/// can start again.
	/// </summary>
	private void NewInstance_ActualRPMChanged(object sender, double e)
	{
		if (e == 0.0)
		{
			WaitingForNullRPM = false;
		}
		if (OptionsManagement.IsBicycleErgometer && e > 0.0 && RMControl.GetInstance.CurrentProfileState == ProfileState.Stopped && !WaitingForNullRPM && OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.BE_StartWithRPM_261))
		{
			WaitingForNullRPM = true;
			// Sets the latch before starting so that more RPM events during the same pedalling
			// period do not start the profile again.
			RMControl.GetInstance.StartProfile(BasicProfile.QuickStartProfileBicycle, ProfileMode.Quickstart, 0, doAutomaticPositionControl: false);
		}
	}

	/// <summary>
	/// Same hand-over as the HBS handler: detaches SessionInterrupt from the old MSR instance and
	/// attaches it to the new one.
	/// </summary>
	private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
	{
		if (e.OldInstance != null)
		{
			e.OldInstance.SessionInterrupt -= MSRInterface_SessionInterrupt;
		}
		e.NewInstance.SessionInterrupt += MSRInterface_SessionInterrupt;
	}

	/// <summary>
	/// Stops the profile on a session interrupt only while this controller is active and the device
	/// is not configured as a bicycle ergometer.
	/// </summary>
	private void MSRInterface_SessionInterrupt(object sender, EventArgs e)
	{
		if (IsActive && !OptionsManagement.IsBicycleErgometer)
		{
			StopProfile(false, null);
		}
	}

	/// <summary>
	/// Stops a running, paused or frozen profile as soon as a current error (an MCU5 error code or
	/// any entry in CurrentErrors) appears while this controller is active.
	/// </summary>
	private void ErrorManagement_CurrentErrorsChanged(object sender, EventArgs e)
	{
		if (IsActive && ((int)ErrorManagement.GetInstance.CurrentErrorMCU5 != 0 || ErrorManagement.GetInstance.CurrentErrors.Count > 0) && CurrentProfileState != ProfileState.Stopped)
		{
			StopProfile(false, null);
		}
	}

	/// <summary>
	/// Picks the controller once under a lock. In para-control mode, a last-connection selection of
	/// 4 or 5 uses the shared local controller and any other selection uses BERemoteControl;
	/// outside para-control a new local controller is created.
	/// </summary>
	public static IBEControl GetInstance
	{
		get
		{
			lock (LockGetInstance)
			{
				if (Instance == null)
				{
					if (OptionsManagement.GetInstance.IsParaControl())
					{
						if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection))).SelectedIndex == 4)
						{
							if (MyBEControl == null)
							{
								MyBEControl = new BEControl();
							}
							Instance = MyBEControl;
						}
						else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection))).SelectedIndex == 5)
						{
							if (MyBEControl == null)
							{
								MyBEControl = new BEControl();
							}
							Instance = MyBEControl;
						}
						else
						{
							Instance = BERemoteControl.GetInstance;
						}
					}
					else
					{
						Instance = new BEControl();
					}
				}
			}
			return Instance;
		}
	}

	public override EnergyValue CurrentEnergyConsumption => MyCurrentWorkoutInfo.EnergyConsumption;

	public override double CurrentMET => MyCurrentWorkoutInfo.MET;

	public override bool IsActive => MyIsActive;

	public override void SetActive(bool active)
	{
		MyIsActive = active;
	}

	public override PowerValue CurrentPower => MyCurrentWorkoutInfo.Power;

	/// <summary>
	/// Replaces the power and raises PowerChanged only when the watt value differs (or nothing was
	/// set yet), so repeated equal values cause no event.
	/// </summary>
	private void SetCurrentPower(PowerValue p)
	{
		if (MyCurrentWorkoutInfo.Power == null || MyCurrentWorkoutInfo.Power.GetValue(PowerValue.PowerUnitEnum.W) != p.GetValue(PowerValue.PowerUnitEnum.W))
		{
			MyCurrentWorkoutInfo.Power = p;
			if (this.PowerChanged != null)
			{
				this.PowerChanged(this, new EventArgs());
			}
		}
	}

	public override int CurrentTimeinMainSteps => 0;

	public override BasicProfile CurrentProfile => MyCurrentWorkoutInfo.CurrentProfile;

	public override bool CurrentProfileIsFinished => MyCurrentWorkoutInfo.ProfileIsFinished;

	/// <summary>
	/// Marks the state Running before calling StartProfile, which sends StartProfile down its
	/// online-change branch: step index and step start are reset, but the run's time, distance and
	/// energy counters are kept.
	/// </summary>
	public override void SwitchToExternalProfile(BasicProfile profile, ProfileMode mode)
	{
		CurrentProfileState = ProfileState.Running;
		StartProfile(profile, mode, 0, doAutomaticPositionControl: false);
	}

	public override event EventHandler<ProfileStateChangedEventArgs> CurrentProfileStateChanged;

	/// <summary>
	/// The setter raises CurrentProfileStateChanged only on a real change, passing old and new
	/// state; writing the same state is silent.
	/// </summary>
	public override ProfileState CurrentProfileState
	{
		get
		{
			return MyCurrentWorkoutInfo.CurrentProfileState;
		}
		set
		{
			if (value != MyCurrentWorkoutInfo.CurrentProfileState)
			{
				ProfileState currentProfileState = MyCurrentWorkoutInfo.CurrentProfileState;
				MyCurrentWorkoutInfo.CurrentProfileState = value;
				this.CurrentProfileStateChanged?.Invoke(this, new ProfileStateChangedEventArgs(currentProfileState, MyCurrentWorkoutInfo.CurrentProfileState));
			}
		}
	}

	public override int CurrentProfileStepIndex => MyCurrentWorkoutInfo.CurrentProfileStepIndex;

	public override event EventHandler ExternalControlCommandOccured;

	/// <summary>
	/// Sends the current step's load to the brake again; this does nothing while the profile is
	/// stopped.
	/// </summary>
	public void ResetValuesForCurrentStep()
	{
		SetValuesForCurrentStep();
	}

	/// <summary>
	/// True only when the current step is a standard bicycle step in level mode; false with no
	/// profile, no step, or any other step type.
	/// </summary>
	public bool CurrentProfileStepIsErgoLevel
	{
		get
		{
			if (CurrentProfile == null || CurrentProfileStep == null)
			{
				return false;
			}
			if (CurrentProfileStep is BEProfileStepStandard bEProfileStepStandard && bEProfileStepStandard.StepMode == BEProfileStepStandard.StepControlMode.Level)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Returns null instead of throwing when there is no profile or the stored index is past the
	/// last step.
	/// </summary>
	public override BasicProfileStep CurrentProfileStep
	{
		get
		{
			if (CurrentProfile == null || CurrentProfile.ProfileSteps.Count <= CurrentProfileStepIndex)
			{
				return null;
			}
			return CurrentProfile.ProfileSteps[CurrentProfileStepIndex];
		}
	}

	public override int CurrentProfileTime => MyCurrentWorkoutInfo.CurrentProfileTime;

	public override int CurrentProfileTimeInThisRun => MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun;

	/// <summary>
	/// Builds run time in tenths of a second: whole counted seconds times 10, plus the fraction of
	/// wall time since StartOfRun not yet counted. Example: 30 counted seconds, 30.4 s elapsed and
	/// 30 seconds since the main menu give 304, then 10 is taken off, giving 294.
	/// </summary>
	public override int CurrentProfileTimeInThisRun1_10s
	{
		get
		{
			if (MyCurrentWorkoutInfo == null)
			{
				return 0;
			}
			// With no run start yet there is no wall clock to add, so only the counted seconds are
			// scaled.
			if (!MyCurrentWorkoutInfo.StartOfRun.HasValue)
			{
				return MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun * 10;
			}
			double totalSeconds = DateTime.Now.Subtract(MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
			int tenthSeconds = (int)((double)(MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun * 10) + (totalSeconds - (double)MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu) * 10.0);
			if (tenthSeconds > 10)
			{
				tenthSeconds -= 10;
			}
			return tenthSeconds;
		}
	}

	public override DistanceValue CurrentWorkoutAltitudeDifference => throw new NotSupportedException();

	public override DistanceValue CurrentWorkoutDistance => MyCurrentWorkoutInfo.CurrentDistance;

	public override double CurrentWorkoutMET => MyCurrentWorkoutInfo.MET;

	public override double DistanceToNextProfileStep => MyCurrentWorkoutInfo.DistanceToNextProfileStep;

	/// <summary>
	/// Returns -1 while the distance to the next step is -1 ("unknown", i.e. time-based steps);
	/// otherwise adds the distance of the remaining steps.
	/// </summary>
	public override double DistanceLeftInProfile
	{
		get
		{
			if (MyCurrentWorkoutInfo.DistanceToNextProfileStep == -1.0)
			{
				return -1.0;
			}
			return MyCurrentWorkoutInfo.DistanceToNextProfileStep + MyCurrentWorkoutInfo.DistanceLeftInRemainingProfileSteps;
		}
	}

	/// <summary>
	/// The setter always raises IsInCoolDownChanged, even when the value does not change.
	/// </summary>
	public override bool IsInCoolDown
	{
		get
		{
			return MyIsInCoolDown;
		}
		set
		{
			MyIsInCoolDown = value;
			if (this.IsInCoolDownChanged != null)
			{
				this.IsInCoolDownChanged(this, new EventArgs());
			}
		}
	}

	public override event EventHandler IsInCoolDownChanged;

	public override uint MaxHeartRateSetting => MyMaxHeartRateSetting;

	public override bool MaxHeartRateActive => MyMaxHeartRateActive;

	public override int TimeToNextProfileStep => MyCurrentWorkoutInfo.TimeToNextProfileStep;

	public override int TimeProfileLeft => MyCurrentWorkoutInfo.TimeLeftInProfile;

	/// <summary>
	/// Always 0; values written are dropped.
	/// </summary>
	public override int CurrentLadderSteps
	{
		get
		{
			return 0;
		}
		set
		{
		}
	}

	public override double StartDistanceOfCurrentStep => 0.0;

	public override double StartAltitudeOfCurrentStep => MyCurrentWorkoutInfo.StartAltitudeOfCurrentStep;

	public override double StartEnergyConsumptionOfCurrentStep => MyCurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep;

	public override CurrentWorkoutInfo CurrentWorkoutInfo => MyCurrentWorkoutInfo;

	public override event EventHandler MaxHeartRateSettingChanged;

	public override event EventHandler ProfileStepChanged;

	public override event EventHandler<SkippedSecondsEventArgs> SecondsSkipped;

	public override event EventHandler<ProfileStepWillChangedEventArgs> StepWillBeChanged;

	public override event EventHandler<ProfileStepEventArgs> ShowStartNextStep;

	public override event EventHandler PowerChanged;

	public override event EventHandler<StartProfileInEventArgs> StartProfileIn;

	public override event EventHandler<RMControl.EventArgsNewTarget> NewTargetValueCountdown;

	public override event EventHandler CoolDownRequested;

	public override event EventHandler<RMControl.EventArgsShowAndStartCountdown> ShowCountdownAndStart;

	/// <summary>
	/// Refuses with false only when asked to switch and there is no active session or there are
	/// current errors. When asked to switch, it first moves the GUI to Run; the external profile is
	/// then started only if the GUI is in Run.
	/// </summary>
	public override bool AllowExternalModeAndSwitchToExternalProfileIfAlreadyRunning(bool switchIfNotRun)
	{
		if (switchIfNotRun && MSRInterface.GetInstance.CurrentSessionState != SessionStateEnum.InSession)
		{
			return false;
		}
		if (switchIfNotRun && ErrorManagement.GetInstance.CurrentErrors.Count > 0)
		{
			return false;
		}
		if (switchIfNotRun && GuiState.TheInstance.CurrentState != State.Run)
		{
			Run.GetChart().RestoreVisualState();
			GuiState.TheInstance.CurrentState = State.Run;
		}
		if (GuiState.TheInstance.CurrentState == State.Run)
		{
			BasicControl.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.ExternalProfileBicycle : BasicProfile.ExternalProfileTreadmill, ProfileMode.Extern, 0, doAutomaticPositionControl: false);
		}
		// Returns true even when switchIfNotRun is false and the GUI is not in Run, in which case
		// nothing is started.
		return true;
	}

	public override void FireCoolDownRequested()
	{
		if (this.CoolDownRequested != null)
		{
			this.CoolDownRequested(this, new EventArgs());
		}
	}

	public override void FiretNewTargetValueCountdown(string type, string value, byte secondsToShow)
	{
		if (this.NewTargetValueCountdown != null)
		{
			this.NewTargetValueCountdown(this, new RMControl.EventArgsNewTarget(type, value, secondsToShow));
		}
	}

	/// <summary>
	/// Checks, in order: session, device lock, current errors and control permission for this id,
	/// each failing with its own device error code. Then it switches to the external profile if
	/// needed, resumes a paused profile, and runs the command. Returns true whenever no exception
	/// is thrown.
	/// </summary>
	public override bool ExternalControl(int id, ExternalControlCommand command, object[] parameter)
	{
		Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External command " + command, "Logic/Control/Bicycle/BEControl.cs");
		if (MSRInterface.GetInstance.CurrentSessionState != SessionStateEnum.InSession)
		{
			throw new XDOPDeviceException(new XDOPErrorCode(111u, "internal connection error"));
		}
		if (GuiState.TheInstance.CurrentState == State.TreadmillLocked)
		{
			throw new XDOPDeviceException(new XDOPErrorCode(133u, "device is locked"));
		}
		if (ErrorManagement.GetInstance.CurrentErrors.Count > 0)
		{
			throw new XDOPDeviceException(new XDOPErrorCode(112u, "prevented by existing errors"));
		}
		if (!ProtocolManagement.Instance.Get_ControlAllowed(id))
		{
			// Logs the first parameter if any; parameter[0] is read here without a length check,
			// so an empty array throws.
			Logger.Instance.Log(Logger.LogLevel.LongTermError, "External control without allowance: " + command + ", " + ((parameter != null) ? parameter[0].ToString() : ""), "Logic/Control/Bicycle/BEControl.cs");
			throw new XDOPDeviceException(new XDOPErrorCode(133u, "Control not allowed"));
		}
		// A client that is not para-control gets the external profile started before its command,
		// unless the mode is already Extern.
		if (CurrentMode != ProfileMode.Extern && !ProtocolManagement.Instance.Is_ParaControl(id))
		{
			BasicControl.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.ExternalProfileBicycle : BasicProfile.ExternalProfileTreadmill, ProfileMode.Extern, 0, doAutomaticPositionControl: false);
		}
		bool isParaControl = ProtocolManagement.Instance.Is_ParaControl(id);
		// A paused profile is resumed for every command except a Stop from a para-control client,
		// so a para-control Stop does not briefly reload the brake first.
		if (CurrentProfileState == ProfileState.Paused && (!isParaControl || command != ExternalControlCommand.Stop))
		{
			Run.GetChart().RestoreVisualState();
			ResumeProfile();
		}
		// Only a client that is not para-control forces the workout mode to Extern; para-control
		// clients keep the mode of the running profile.
		if (!isParaControl)
		{
			CurrentWorkoutInfo.SetMode(ProfileMode.Extern);
		}
		switch (command)
		{
		case ExternalControlCommand.Start:
			Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External Start", "Logic/Control/Bicycle/BEControl.cs");
			BasicControl.GetInstance.AllowExternalModeAndSwitchToExternalProfileIfAlreadyRunning(true);
			if (GuiState.TheInstance.CurrentState != State.Run)
			{
				GuiState.TheInstance.CurrentState = State.Run;
			}
			break;
		case ExternalControlCommand.Stop:
			Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External Stop ", "Logic/Control/Bicycle/BEControl.cs");
			BasicControl.GetInstance.StopProfile(true, null, false);
			break;
		case ExternalControlCommand.SetPower:
			// parameter[0] must be a boxed int; any other boxed type makes the unboxing cast throw
			// InvalidCastException. Accepted range is 0 to MaxPower in watts.
			if (OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W) < (int)parameter[0])
			{
				throw new XDOPDeviceException(new XDOPErrorCode(123u, "power out of bounds"));
			}
			if ((int)parameter[0] < 0)
			{
				throw new XDOPDeviceException(new XDOPErrorCode(123u, "power out of bounds"));
			}
			HBSInterface.Instance.SetPower(new PowerValue((int)parameter[0]));
			if (GuiState.TheInstance.CurrentState != State.Run)
			{
				GuiState.TheInstance.CurrentState = State.Run;
			}
			break;
		case ExternalControlCommand.SetTorque:
			// Here parameter[0] must be a boxed double, accepted from 0.0 to MaxTorque inclusive.
			if (OptionsManagement.GetInstance.MaxTorque < (double)parameter[0])
			{
				throw new XDOPDeviceException(new XDOPErrorCode(123u, "torque out of bounds"));
			}
			if ((double)parameter[0] < 0.0)
			{
				throw new XDOPDeviceException(new XDOPErrorCode(123u, "torque out of bounds"));
			}
			HBSInterface.Instance.SetTorque((double)parameter[0]);
			if (GuiState.TheInstance.CurrentState != State.Run)
			{
				GuiState.TheInstance.CurrentState = State.Run;
			}
			break;
		case ExternalControlCommand.SetRev:
			// Cadence must be a boxed int from 0 to 180 inclusive.
			if (180 < (int)parameter[0])
			{
				throw new XDOPDeviceException(new XDOPErrorCode(123u, "cadence out of bounds"));
			}
			if ((int)parameter[0] < 0)
			{
				throw new XDOPDeviceException(new XDOPErrorCode(123u, "cadence out of bounds"));
			}
			HBSInterface.Instance.SetRev((int)parameter[0]);
			if (GuiState.TheInstance.CurrentState != State.Run)
			{
				GuiState.TheInstance.CurrentState = State.Run;
			}
			break;
		default:
			Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Unhandled external command " + command, "Logic/Control/Bicycle/BEControl.cs");
			break;
		}
		// Raised for every command that reaches this point, including unhandled ones that were
		// only logged.
		if (this.ExternalControlCommandOccured != null)
		{
			this.ExternalControlCommandOccured(this, new EventArgs());
		}
		return true;
	}

	/// <summary>
	/// Only changes the state; the stopBelt argument is not used, and the brake load stays as it
	/// is.
	/// </summary>
	public override void FreezeProfile(bool stopBelt)
	{
		CurrentProfileState = ProfileState.Frozen;
	}

	/// <summary>
	/// On the last step this ends the profile (finished flag plus pause with unloaded brake)
	/// instead of moving. Otherwise it moves to the next step, sends its load, makes sure the state
	/// is Running and marks where the new step starts in time and distance.
	/// </summary>
	public override void MoveToNextStep()
	{
		if (MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps.Count - 1 <= MyCurrentWorkoutInfo.CurrentProfileStepIndex)
		{
			MyCurrentWorkoutInfo.ProfileIsFinished = true;
			PauseProfile(unsetLoad: true);
			return;
		}
		MyCurrentWorkoutInfo.CurrentProfileStepIndex++;
		// SecondsSkipped is raised only when the new step is a standard treadmill-type step.
		if (MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex] is RMProfileStepStandard)
		{
			if (this.SecondsSkipped != null)
			{
				this.SecondsSkipped(this, new SkippedSecondsEventArgs());
			}
		}
		SetValuesForCurrentStep();
		if (CurrentProfileState != ProfileState.Running)
		{
			CurrentProfileState = ProfileState.Running;
		}
		MyCurrentWorkoutInfo.StartSecondOfCurrentStep = MyCurrentWorkoutInfo.CurrentProfileTime;
		SetStartDistanceOfStepWhenStepChanging();
		if (this.ProfileStepChanged != null)
		{
			this.ProfileStepChanged(this, new EventArgs());
		}
	}

	/// <summary>
	/// When the step before the current one was distance-based and the index is above 1, the start
	/// distance grows by that step's planned length, e.g. 2000 m plus a 500 m step gives 2500 m. In
	/// every other case the actual distance covered so far is used.
	/// </summary>
	private void SetStartDistanceOfStepWhenStepChanging()
	{
		if (MyCurrentWorkoutInfo.CurrentProfileStepIndex > 1 && MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex - 1].Interval.Type == IntervalType.TypeEnum.Distance)
		{
			MyCurrentWorkoutInfo.StartDistanceOfCurrentStep += MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex - 1].Interval.Value;
		}
		else
		{
			MyCurrentWorkoutInfo.StartDistanceOfCurrentStep = MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m);
		}
	}

	/// <summary>
	/// Does nothing on the first step. Otherwise it steps back, raises SecondsSkipped for certain
	/// standard-step patterns, then sends the load and resets step start time and distance the same
	/// way as MoveToNextStep.
	/// </summary>
	public override void MoveToPreviousStep()
	{
		if (MyCurrentWorkoutInfo.CurrentProfileStepIndex == 0)
		{
			return;
		}
		MyCurrentWorkoutInfo.CurrentProfileStepIndex--;
		// The first check runs only when the new index is 0; the else-if reads index - 1, which
		// exists there because the index is then at least 1.
		if (MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex] is RMProfileStepStandard && MyCurrentWorkoutInfo.CurrentProfileStepIndex == 0)
		{
			if (this.SecondsSkipped != null)
			{
				this.SecondsSkipped(this, new SkippedSecondsEventArgs());
			}
		}
		else if (MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex] is RMProfileStepStandard && MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex - 1] is RMProfileStepStandard && this.SecondsSkipped != null)
		{
			this.SecondsSkipped(this, new SkippedSecondsEventArgs());
		}
		SetValuesForCurrentStep();
		if (CurrentProfileState != ProfileState.Running)
		{
			CurrentProfileState = ProfileState.Running;
		}
		MyCurrentWorkoutInfo.StartSecondOfCurrentStep = MyCurrentWorkoutInfo.CurrentProfileTime;
		SetStartDistanceOfStepWhenStepChanging();
		if (this.ProfileStepChanged != null)
		{
			this.ProfileStepChanged(this, new EventArgs());
		}
	}

	/// <summary>
	/// Sends the current step's load, checking under the same lock that StopProfile takes so that
	/// no load is sent once the profile is stopped. For a standard step, the first setting present
	/// wins: level, then cadence (with optional power), then power, then torque, then gear. The
	/// standard step's load is skipped while the max-heart-rate limit is active.
	/// </summary>
	private void SetValuesForCurrentStep()
	{
		lock (this)
		{
			if (CurrentProfileState == ProfileState.Stopped)
			{
				return;
			}
		}
		BasicProfileStep basicProfileStep = MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex];
		if (basicProfileStep is BEProfileStepStandard bEProfileStepStandard && !MaxHeartRateActive)
		{
			if (bEProfileStepStandard.Level.HasValue)
			{
				SetTorqueLevel(bEProfileStepStandard.Level.Value);
			}
			else if (bEProfileStepStandard.IsoRev.HasValue)
			{
				if (bEProfileStepStandard.PowerValue != null)
				{
					HBSInterface.Instance.SetPower(bEProfileStepStandard.PowerValue);
				}
				HBSInterface.Instance.SetRev(bEProfileStepStandard.IsoRev.Value);
			}
			else if (bEProfileStepStandard.PowerValue != null)
			{
				HBSInterface.Instance.SetPower(bEProfileStepStandard.PowerValue);
			}
			else if (bEProfileStepStandard.TorqueValue.HasValue)
			{
				HBSInterface.Instance.SetTorque(bEProfileStepStandard.TorqueValue.Value);
			}
			else if (bEProfileStepStandard.Gear.HasValue)
			{
				SetGear(bEProfileStepStandard.Gear.Value);
			}
		}
		// A heart-rate step sends its starting power; later power changes come from the heart-rate
		// control in DoProfileControl.
		if (basicProfileStep is BEProfileStepHeartRate bEProfileStepHeartRate && bEProfileStepHeartRate.StartPowerValue != null)
		{
			HBSInterface.Instance.SetPower(bEProfileStepHeartRate.StartPowerValue);
		}
	}

	/// <summary>
	/// Returns null unless the current profile is the quick start. Speed comes from gear roll-out
	/// and cadence: gear 9 (500 cm) at 60 RPM gives 500 cm/s, so 18 km/h, and stores 5 m/s for the
	/// distance count.
	/// </summary>
	public SpeedValue GetSpeedQuickStart()
	{
		if (BasicControl.GetInstance.CurrentProfile == null || BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.QuickStart)
		{
			return null;
		}
		double aCurrent = HBSInterface.Instance.ActualRPM;
		// Zero cadence also zeroes the stored speed, so the distance count in DoProfileControl
		// adds nothing that second.
		if (aCurrent == 0.0)
		{
			CurrentWorkoutInfo.BE_CurrentSpeed_ms = 0.0;
			return null;
		}
		double cmPerRevolution = this.cmPerRev[CurrentWorkoutInfo.BE_CurrentGear];
		long cmPerSecond = (long)(cmPerRevolution * aCurrent / 60.0);
		double speedKmh = (double)cmPerSecond * 36.0 / 1000.0;
		CurrentWorkoutInfo.BE_CurrentSpeed_ms = speedKmh / 3.6;
		return new SpeedValue(speedKmh, SpeedValue.UnitType.kmh);
	}

	/// <summary>
	/// Torque from a speed-based resistance model. Gear 9 at 60 RPM: 500 cm/s, speed 180 (km/h
	/// times ten, integer division), resistance 180*180/190 + 70 ≈ 240.5, power ≈ 43.3, torque ≈
	/// 954.9*43.3/6000 ≈ 6.9. Returns 0 at zero cadence, so a standing bike gets no load.
	/// </summary>
	private double GetTorqueForQuickStart(byte gear)
	{
		double aCurrent = HBSInterface.Instance.ActualRPM;
		if (aCurrent == 0.0)
		{
			return 0.0;
		}
		double cmPerRevolution = this.cmPerRev[gear];
		long cmPerSecond = (long)(cmPerRevolution * aCurrent / 60.0);
		double speed = (double)(cmPerSecond * 36 / 100);
		double resistance = speed * speed / cWind + cRoll;
		double power = resistance * speed / 1000.0;
		return 954.9 * power / (aCurrent * 100.0);
	}

	/// <summary>
	/// Only a running or frozen profile records the PWC result and saves the brake mode for resume.
	/// Recording always stops, and with unsetLoad the brake is set to 0 W and external-control
	/// permission is cleared, even if nothing was running.
	/// </summary>
	public override void PauseProfile(bool unsetLoad)
	{
		if (CurrentProfileState == ProfileState.Running || CurrentProfileState == ProfileState.Frozen || CurrentProfileState == ProfileState.FrozenNullSpeed)
		{
			// Pausing an unfinished PWC test decides which steps count for the result, based on
			// how far into the current step the pause came.
			if (OptionsManagement.IsBicycleErgometer && CurrentProfile == BEStandardProfiles.Instance.PWCTest.MyProfile && !BEStandardProfiles.Instance.PWCTest.IsFinished)
			{
				if (CurrentProfileStepIndex < 1)
				{
					BEStandardProfiles.Instance.PWCTest.IsFinished = false;
				}
				else
				{
					int secondsInStep = MyCurrentWorkoutInfo.CurrentProfileTime - MyCurrentWorkoutInfo.StartSecondOfCurrentStep;
					// Compares the time left in the step with half the length of step 0. Example
					// with 120 s steps: after 40 s, 80 left > 60, so the partial step is dropped
					// and results roll back one step; after 80 s, 40 left, so the current step's
					// power and a 5-sample average heart rate are recorded.
					if ((double)((BEProfileStepStandard)MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[0]).Interval.Value - (double)secondsInStep > (double)((BEProfileStepStandard)MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[0]).Interval.Value / 2.0)
					{
						// Step 1 paused early leaves no full earlier step to use, so the test is
						// marked not finished.
						if (CurrentProfileStepIndex < 2)
						{
							BEStandardProfiles.Instance.PWCTest.IsFinished = false;
						}
						else
						{
							// Discards the record of the unfinished step by moving the previous
							// and pre-previous values forward into the last and previous slots.
							BEStandardProfiles.Instance.PWCTest.LastPower = BEStandardProfiles.Instance.PWCTest.PreviousPower;
							BEStandardProfiles.Instance.PWCTest.PreviousPower = BEStandardProfiles.Instance.PWCTest.PrePreviousPower;
							BEStandardProfiles.Instance.PWCTest.HRlastStep = BEStandardProfiles.Instance.PWCTest.HRPrevStep;
							BEStandardProfiles.Instance.PWCTest.HRPrevStep = BEStandardProfiles.Instance.PWCTest.HRPrevPrevStep;
							BEStandardProfiles.Instance.PWCTest.IsFinished = true;
						}
					}
					else
					{
						BEStandardProfiles.Instance.PWCTest.PreviousPower = BEStandardProfiles.Instance.PWCTest.LastPower;
						BEStandardProfiles.Instance.PWCTest.LastPower = ((BEProfileStepStandard)MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex]).PowerValue.Copy();
						BEStandardProfiles.Instance.PWCTest.HRPrevStep = BEStandardProfiles.Instance.PWCTest.HRlastStep;
						BEStandardProfiles.Instance.PWCTest.HRlastStep = WorkoutRecording.GetInstance.GetAverageHR(5);
						BEStandardProfiles.Instance.PWCTest.IsFinished = true;
					}
				}
			}
			CurrentProfileState = ProfileState.Paused;
			// The saved mode and raw value let ResumeProfile restore the load: cadence as is,
			// power divided by 10 and torque by 100.
			HBSInterface.Instance.GetCurrentHBSMode(out var mode, out var actLevel);
			LastHBSSettings.Mode = mode;
			LastHBSSettings.Value = actLevel;
		}
		WorkoutRecording.GetInstance.StopRecording();
		if (unsetLoad)
		{
			HBSInterface.Instance.SetPower(new PowerValue(0.0));
			ProtocolManagement.Instance.ClearActiveExternalControlAllowed();
		}
	}

	/// <summary>
	/// Like PauseProfile without the PWC handling, except that the brake is always set to 0 W,
	/// elevation is held, and external-control permission is left as it is.
	/// </summary>
	public override void QuickStop()
	{
		if (CurrentProfileState == ProfileState.Running || CurrentProfileState == ProfileState.Frozen || CurrentProfileState == ProfileState.FrozenNullSpeed)
		{
			CurrentProfileState = ProfileState.Paused;
			HBSInterface.Instance.GetCurrentHBSMode(out var mode, out var actLevel);
			LastHBSSettings.Mode = mode;
			LastHBSSettings.Value = actLevel;
		}
		WorkoutRecording.GetInstance.StopRecording();
		HBSInterface.Instance.SetPower(new PowerValue(0.0));
		MSRInterface.GetInstance.HoldElevation();
	}

	/// <summary>
	/// Starts cool-down from now. If the profile has its own cool-down step, the controller jumps
	/// to that step and sends its load. Otherwise it stays on the current step, switches to power
	/// mode and sends cooldownPower for the option's cool-down time.
	/// </summary>
	public void StartCoolDown(PowerValue cooldownPower)
	{
		IsInCoolDown = true;
		CurrentProfileState = ProfileState.Running;
		MyCurrentWorkoutInfo.StartSecondOfCurrentStep = MyCurrentWorkoutInfo.CurrentProfileTime;
		SetStartDistanceOfStepWhenStepChanging();
		if (CurrentProfile.GetCooldownStep != null)
		{
			MyCurrentWorkoutInfo.CurrentProfileStepIndex = CurrentProfile.GetCooldownStepIndex;
			if (MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex] is BEProfileStepStandard coolDownStep)
			{
				if (this.SecondsSkipped != null)
				{
					this.SecondsSkipped(this, new SkippedSecondsEventArgs());
				}
				// Right after the step start was set to now, the elapsed part is 0, so both
				// counters equal the cool-down step's full length.
				MyCurrentWorkoutInfo.TimeLeftInProfile = MyCurrentWorkoutInfo.TimeToNextProfileStep = coolDownStep.Interval.Value - (MyCurrentWorkoutInfo.CurrentProfileTime - MyCurrentWorkoutInfo.StartSecondOfCurrentStep);
				MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1.0;
			}
			SetValuesForCurrentStep();
			// Step start time and distance are set again after the load is sent, so the step is
			// timed from this point.
			MyCurrentWorkoutInfo.StartSecondOfCurrentStep = MyCurrentWorkoutInfo.CurrentProfileTime;
			SetStartDistanceOfStepWhenStepChanging();
			if (this.ProfileStepChanged != null)
			{
				this.ProfileStepChanged(this, new EventArgs());
			}
		}
		else
		{
			// In this branch GetCooldownStep is null; a cool-down step index of 0 or more still
			// supplies the length, otherwise the option value is used.
			int coolDownInterval = OptionsManagement.GetInstance.CoolDownInterval;
			int coolDownStepIndex = CurrentProfile.GetCooldownStepIndex;
			if (coolDownStepIndex >= 0)
			{
				coolDownInterval = CurrentProfile.ProfileSteps[coolDownStepIndex].Interval.Value;
			}
			// Example: a 180 s cool-down that starts when CurrentProfileTime is 600 and the step
			// start is 600 gives 180 s left; DoProfileControl then counts it down.
			MyCurrentWorkoutInfo.TimeLeftInProfile = MyCurrentWorkoutInfo.TimeToNextProfileStep = coolDownInterval - (MyCurrentWorkoutInfo.CurrentProfileTime - MyCurrentWorkoutInfo.StartSecondOfCurrentStep);
			MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1.0;
			MyCurrentWorkoutInfo.SetMode(ProfileMode.PowerBE);
			HBSInterface.Instance.SetPower(cooldownPower);
			if (this.ProfileStepChanged != null)
			{
				this.ProfileStepChanged(this, new EventArgs());
			}
		}
	}

	public override void ResetCounterValues()
	{
		ResetAltitude();
		ResetTime();
		ResetDistance();
		ResetEnergyConsumption();
	}

	/// <summary>
	/// Resumes only when there are no current errors and the state is Paused. It restores the load
	/// saved at pause (power in tenths of a watt, e.g. 1500 becomes 150 W; torque in hundredths,
	/// e.g. 550 becomes 5.5), then sets Running.
	/// </summary>
	public override void ResumeProfile()
	{
		if (ErrorManagement.GetInstance.CurrentErrors.Count <= 0 && CurrentProfileState == ProfileState.Paused)
		{
			switch (LastHBSSettings.Mode)
			{
			case HBSControlMode.Iso:
				HBSInterface.Instance.SetRev(LastHBSSettings.Value);
				break;
			case HBSControlMode.Power:
				HBSInterface.Instance.SetPower(new PowerValue((double)LastHBSSettings.Value / 10.0));
				break;
			case HBSControlMode.Torque:
				HBSInterface.Instance.SetTorque((double)LastHBSSettings.Value / 100.0);
				break;
			}
			CurrentProfileState = ProfileState.Running;
			// A profile that finished is not continued: a new quick start is begun instead, so
			// pedalling after the end keeps recording under a fresh profile.
			if (MyCurrentWorkoutInfo.ProfileIsFinished)
			{
				StartProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill, ProfileMode.Quickstart, 0, doAutomaticPositionControl: false);
			}
			WorkoutRecording.GetInstance.StartRecording();
		}
	}

	public override void SetMaxHeartRate(uint heartRate, bool active)
	{
		MyMaxHeartRateSetting = heartRate;
		MyMaxHeartRateActive = active;
		if (this.MaxHeartRateSettingChanged != null)
		{
			this.MaxHeartRateSettingChanged(this, new EventArgs());
		}
	}

	/// <summary>
	/// Returns false outside a session (except in para-control), when the error manager says
	/// running is unsafe, or when there are current errors. A positive countdown only raises
	/// StartProfileIn and returns true without starting anything.
	/// </summary>
	public override bool StartProfile(BasicProfile profile, ProfileMode mode, byte countdownSecs, bool doAutomaticPositionControl = false)
	{
		if (!OptionsManagement.GetInstance.IsParaControl() && MSRInterface.GetInstance.CurrentSessionState != SessionStateEnum.InSession)
		{
			return false;
		}
		if (!ErrorManagement.GetInstance.RMCanSafelyRun(false, false))
		{
			return false;
		}
		if (ErrorManagement.GetInstance.CurrentErrors.Count > 0)
		{
			return false;
		}
		if (countdownSecs > 0)
		{
			this.StartProfileIn?.Invoke(this, new StartProfileInEventArgs(profile, mode, countdownSecs, doAutomaticPositionControl));
			return true;
		}
		// Clears cool-down and the heart-rate control delay so that state left from the last run
		// does not carry over.
		IsInCoolDown = false;
		MyCurrentWorkoutInfo.SetMode(mode);
		CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0;
		// Run-level time counters are reset only when starting from Stopped; resuming from a pause
		// into a new profile keeps the run time.
		if (CurrentProfileState == ProfileState.Stopped)
		{
			MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun = 0;
			MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu = 0;
			MyCurrentWorkoutInfo.StartOfRun = null;
		}
		// A start from any state other than Running resets all profile and step counters, energy,
		// distance and altitude.
		if (CurrentProfileState != ProfileState.Running)
		{
			MyCurrentWorkoutInfo.CurrentTimeinMainSteps = 0;
			MyCurrentWorkoutInfo.CurrentProfileTime = 0;
			MyCurrentWorkoutInfo.CurrentProfileStepIndex = 0;
			MyCurrentWorkoutInfo.ProfileIsFinished = false;
			MyCurrentWorkoutInfo.StartSecondOfCurrentStep = 0;
			MyCurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep = MyCurrentWorkoutInfo.EnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kcal);
			MyCurrentWorkoutInfo.StartAltitudeOfCurrentStep = 0.0;
			MyCurrentWorkoutInfo.StartDistanceOfCurrentStep = 0.0;
			MyCurrentWorkoutInfo.CurrentAltitudeDifference = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
			MyCurrentWorkoutInfo.CurrentAltitude = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
			CurrentWorkoutInfo.StartMode = profile.DefaultName;
			MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
			MyCurrentWorkoutInfo.CurrentLadderSteps = 0;
			MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(0.0, EnergyValue.EnergyUnitEnum.kj);
		}
		else
		{
			// Online change while Running: only the step index, step start and finished flag are
			// reset, so the run's time, distance and energy keep counting.
			Logger.Instance.Log(Logger.LogLevel.LongTerm, "Online profile change", "Logic/Control/Bicycle/BEControl.cs");
			MyCurrentWorkoutInfo.CurrentProfileStepIndex = 0;
			MyCurrentWorkoutInfo.StartSecondOfCurrentStep = MyCurrentWorkoutInfo.CurrentProfileTime;
			SetStartDistanceOfStepWhenStepChanging();
			MyCurrentWorkoutInfo.ProfileIsFinished = false;
			MyCurrentWorkoutInfo.StartOfCurrentProfile = null;
		}
		string profileName = "";
		// Only the German name is logged; a profile without it logs an empty name.
		if (profile.Name.ContainsKey("de"))
		{
			profileName = profile.Name["de"];
		}
		Logger.Instance.Log(Logger.LogLevel.LongTerm, "Starting profile with mode (" + profileName + ") " + mode, "Logic/Control/Bicycle/BEControl.cs");
		// Distance profiles start from zero distance even during an online change, because their
		// steps end on distance covered.
		if (profile.IsDistanceProfile)
		{
			MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
		}
		MyCurrentWorkoutInfo.SetProfile(profile);
		MyCurrentWorkoutInfo.TimeToNextProfileStep = -1;
		MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1.0;
		MyCurrentWorkoutInfo.CalcTimeLeftInProfile();
		// The setter raises no event when the state is already Running, so the change event is
		// raised here directly with profileChanged set.
		if (CurrentProfileState == ProfileState.Running)
		{
			this.CurrentProfileStateChanged?.Invoke(this, new ProfileStateChangedEventArgs(MyCurrentWorkoutInfo.CurrentProfileState, MyCurrentWorkoutInfo.CurrentProfileState, profileChanged: true));
		}
		else
		{
			CurrentProfileState = ProfileState.Running;
		}
		WorkoutRecording.GetInstance.Reset();
		WorkoutRecording.GetInstance.StartRecording();
		return true;
	}

	/// <summary>
	/// Clears external permission, then under the same lock as SetValuesForCurrentStep sets Stopped
	/// and zeroes the power, so no step load can be sent after this. Then it saves and resets
	/// recording and zeroes every counter here and in MSRInterface. The two float parameters are
	/// not used.
	/// </summary>
	public override void StopProfile(bool doSetNullPercent, float? accel_ms, bool forceNullPercent = false)
	{
		ProtocolManagement.Instance.ClearActiveExternalControlAllowed();
		lock (this)
		{
			CurrentProfileState = ProfileState.Stopped;
			HBSInterface.Instance.SetPower(new PowerValue(0.0));
		}
		SetMaxHeartRate(0u, active: false);
		MyCurrentWorkoutInfo.StartOfRun = null;
		MyCurrentWorkoutInfo.StartOfCurrentProfile = null;
		MyCurrentWorkoutInfo.SetProfile(null);
		IsInCoolDown = false;
		WorkoutRecording.GetInstance.StopRecording();
		WorkoutRecording.GetInstance.SaveRecords();
		WorkoutRecording.GetInstance.Reset();
		MyCurrentWorkoutInfo.SetMode(ProfileMode.Idle);
		MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun = 0;
		MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu = 0;
		MyCurrentWorkoutInfo.StartOfRun = null;
		MyCurrentWorkoutInfo.CurrentProfileTime = 0;
		MyCurrentWorkoutInfo.CurrentTimeinMainSteps = 0;
		MyCurrentWorkoutInfo.CurrentProfileStepIndex = 0;
		MyCurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep = 0.0;
		MyCurrentWorkoutInfo.StartAltitudeOfCurrentStep = 0.0;
		MyCurrentWorkoutInfo.ProfileIsFinished = false;
		MyCurrentWorkoutInfo.StartSecondOfCurrentStep = 0;
		SetCurrentPower(new PowerValue(0.0));
		MyCurrentWorkoutInfo.StartDistanceOfCurrentStep = 0.0;
		MyCurrentWorkoutInfo.CurrentAltitudeDifference = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
		MSRInterface.GetInstance.Height = 0.0;
		MyCurrentWorkoutInfo.CurrentAltitude = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
		MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
		MSRInterface.GetInstance.Distance = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
		MyCurrentWorkoutInfo.CurrentLadderSteps = 0;
		MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(0.0, EnergyValue.EnergyUnitEnum.kj);
		MSRInterface.GetInstance.CurrentEnergyConsumption = new EnergyValue(0.0);
		MyCurrentWorkoutInfo.MET = 0.0;
		// When the option is on, weight and sex go back to their defaults; the selection index
		// maps 0 to Male, 1 to Female and any other value to Diverse.
		if (((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ResetWeightAndSexAfterRun_207, typeof(OptionBool))).Value)
		{
			DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = new WeightValue(((OptionDouble)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DefaultWeight_205, typeof(OptionDouble))).Value);
			int selectedIndex = ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DefaultSex_206, typeof(OptionSelection))).SelectedIndex;
			DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex = ((selectedIndex != 0) ? ((selectedIndex != 1) ? DisplayOptionsManagement.UserData.Sex.Diverse : DisplayOptionsManagement.UserData.Sex.Female) : DisplayOptionsManagement.UserData.Sex.Male);
			if (!OptionsManagement.GetInstance.IsParaControl(false))
			{
				DisplayOptionsManagement.GetInstance.CurrentUserData.FireChanged();
			}
		}
	}

	/// <summary>
	/// Leaves any state other than Frozen or FrozenNullSpeed as it is; continueWithLastSpeed is not
	/// used.
	/// </summary>
	public override void UnFreezeProfile(bool continueWithLastSpeed)
	{
		if (CurrentProfileState == ProfileState.Frozen || CurrentProfileState == ProfileState.FrozenNullSpeed)
		{
			CurrentProfileState = ProfileState.Running;
		}
	}

	/// <summary>
	/// Advances the workout by whole seconds of wall time since StartOfRun and returns how far wall
	/// time is ahead of the counted seconds. Each call counts at most one second, so a caller that
	/// falls behind catches up over later calls. It returns 1.0 when stopped, without a profile, or
	/// paused.
	/// </summary>
	public override double DoProfileControl()
	{
		// Marker value meaning the elapsed time has not been worked out yet in this call.
		double result = -999999.0;
		if (CurrentProfileState == ProfileState.Frozen || CurrentProfileState == ProfileState.FrozenNullSpeed)
		{
			result = DateTime.Now.Subtract(MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
			if (result > (double)MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu)
			{
				MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun++;
				MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu++;
				if (MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex].Phase == BasicProfileStep.PhaseEnum.Main)
				{
					MyCurrentWorkoutInfo.CurrentTimeinMainSteps++;
				}
			}
		}
		if (MyCurrentWorkoutInfo.CurrentProfile == null || CurrentProfileState == ProfileState.Stopped)
		{
			return 1.0;
		}
		// While paused, each call pushes StartOfRun one second later, so paused time does not turn
		// into counted seconds if calls come one second apart.
		if (CurrentProfileState == ProfileState.Paused)
		{
			if (!MyCurrentWorkoutInfo.StartOfRun.HasValue)
			{
				return 1.0;
			}
			MyCurrentWorkoutInfo.StartOfRun = MyCurrentWorkoutInfo.StartOfRun.Value.AddSeconds(1.0);
			MyCurrentWorkoutInfo.CalcTimeLeftInProfile();
			return 1.0;
		}
		if (!MyCurrentWorkoutInfo.StartOfRun.HasValue)
		{
			// The first running call sets the run start 2 s in the past, so elapsed time is
			// already above the counted seconds and the first second is counted at once.
			MyCurrentWorkoutInfo.StartOfRun = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, 2, 0));
			MyCurrentWorkoutInfo.StartMode = CurrentProfile.DefaultName;
		}
		if (result == -999999.0)
		{
			result = DateTime.Now.Subtract(MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
		}
		if (!MyCurrentWorkoutInfo.StartOfCurrentProfile.HasValue)
		{
			// The first call for a new profile also sends the first step's load, since
			// StartProfile itself sends none.
			MyCurrentWorkoutInfo.StartOfCurrentProfile = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, 2, 0));
			SetValuesForCurrentStep();
		}
		// One tick is processed only when elapsed wall time is past the seconds counted since the
		// main menu.
		if (result > (double)MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu)
		{
			if (CurrentProfileState != ProfileState.Frozen || CurrentProfileState == ProfileState.FrozenNullSpeed)
			{
				MyCurrentWorkoutInfo.CurrentProfileTime++;
				if (MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex].Phase == BasicProfileStep.PhaseEnum.Main)
				{
					MyCurrentWorkoutInfo.CurrentTimeinMainSteps++;
				}
				MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun++;
				MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu++;
			}
			// In quick start, distance is the gear-based speed in m/s, added once per tick, so it
			// is metres covered that second.
			if (CurrentMode == ProfileMode.Quickstart)
			{
				GetSpeedQuickStart();
				MyCurrentWorkoutInfo.CurrentDistance.Value += CurrentWorkoutInfo.BE_CurrentSpeed_ms;
			}
			else
			{
				// Outside quick start, speed comes from measured power: cube root of watts over
				// (factor times 0.33), in km/h, divided by 3.6. Example: 150 W with factor 0.035
				// gives 150/0.01155 ≈ 12987, cube root ≈ 23.5 km/h, so about 6.5 m added.
				CurrentWorkoutInfo.BE_CurrentSpeed_ms = Math.Pow(HBSInterface.GetInstance.ActualPower.GetValue(PowerValue.PowerUnitEnum.W) / (GetElevationFactor() * 0.33), 1.0 / 3.0) / 3.6;
				MyCurrentWorkoutInfo.CurrentDistance.Value += CurrentWorkoutInfo.BE_CurrentSpeed_ms;
			}
			double efficiency = ((OptionDouble)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.BE_Efficiency_252, typeof(OptionDouble))).Value;
			// Adds one second of work divided by efficiency: 150 W at 25 % adds 150/1000/0.25 =
			// 0.6 kJ per tick.
			MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(MyCurrentWorkoutInfo.EnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kj) + HBSInterface.Instance.ActualPower.GetValue(PowerValue.PowerUnitEnum.W) / 1000.0 / (efficiency / 100.0), EnergyValue.EnergyUnitEnum.kj);
			// Product of actual watts, 4.2267/80 and body weight in kg; at 150 W and 75 kg this
			// gives about 594.4.
			MyCurrentWorkoutInfo.MET = HBSInterface.Instance.ActualPower.GetValue(PowerValue.PowerUnitEnum.W) * 4.2267 / 80.0 * DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg);
			// A frozen profile counts energy and distance but does no step timing or step changes.
			if (CurrentProfileState == ProfileState.Frozen || CurrentProfileState == ProfileState.FrozenNullSpeed)
			{
				MyCurrentWorkoutInfo.CalcTimeLeftInProfile();
				return DateTime.Now.Subtract(MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds - (double)MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu;
			}
			BasicProfileStep basicProfileStep = MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex];
			// Quick-start steps have their torque worked out again every tick from current cadence
			// and gear, so the load follows the rider's cadence; skipped during cool-down.
			if (basicProfileStep is BEProfileStepStandard && ((BEProfileStepStandard)basicProfileStep).StepMode == BEProfileStepStandard.StepControlMode.QuickStart && !GetInstance.IsInCoolDown)
			{
				HBSInterface.Instance.SetTorque(GetTorqueForQuickStart(CurrentWorkoutInfo.BE_CurrentGear));
			}
			if (IsInCoolDown)
			{
				int coolDownInterval = OptionsManagement.GetInstance.CoolDownInterval;
				int getCooldownStepIndex = CurrentProfile.GetCooldownStepIndex;
				if (getCooldownStepIndex >= 0)
				{
					coolDownInterval = CurrentProfile.ProfileSteps[getCooldownStepIndex].Interval.Value;
				}
				// Counts the cool-down down from the time the step started; the distance counter
				// is set to -1 since cool-down is timed.
				MyCurrentWorkoutInfo.TimeLeftInProfile = MyCurrentWorkoutInfo.TimeToNextProfileStep = coolDownInterval - (MyCurrentWorkoutInfo.CurrentProfileTime - MyCurrentWorkoutInfo.StartSecondOfCurrentStep);
				MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1.0;
				// Warns listeners once the remaining time is at or below the countdown option; the
				// null next step marks the end of the profile.
				if (MyCurrentWorkoutInfo.TimeToNextProfileStep <= OptionsManagement.GetInstance.GetIntOptionValue(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138) && this.StepWillBeChanged != null)
				{
					this.StepWillBeChanged(this, new ProfileStepWillChangedEventArgs(null, MyCurrentWorkoutInfo.TimeToNextProfileStep, 0));
				}
				// When the cool-down time is used up, the profile is marked finished and paused
				// with the brake unloaded.
				if (MyCurrentWorkoutInfo.CurrentProfileTime - MyCurrentWorkoutInfo.StartSecondOfCurrentStep >= coolDownInterval)
				{
					MyCurrentWorkoutInfo.ProfileIsFinished = true;
					PauseProfile(unsetLoad: true);
					return DateTime.Now.Subtract(MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds - (double)MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu;
				}
			}
			else
			{
				BasicProfileStep currentStep = MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex];
				if (currentStep is BEProfileStepHeartRate heartRateStep)
				{
					// A heart rate of 0 counts as missing: after 30 missing ticks power is cut to
					// 50 W if it was higher, and after 60 the profile pauses with the brake
					// unloaded and the count starts again.
					if (HeartRateManager.Instance.CurrentHeartRate.Value == 0)
					{
						CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0;
						CurrentHeartRateControlSettings.CountMissingHeartRate++;
						if (CurrentHeartRateControlSettings.CountMissingHeartRate == 30 && HBSInterface.Instance.ActualPower.GetValue(PowerValue.PowerUnitEnum.W) > 50.0)
						{
							HBSInterface.Instance.SetPower(new PowerValue(50.0));
						}
						if (CurrentHeartRateControlSettings.CountMissingHeartRate == 60)
						{
							PauseProfile(unsetLoad: true);
							CurrentHeartRateControlSettings.CountMissingHeartRate = 0;
						}
					}
					else if (HBSInterface.Instance.ActualRPM == 0.0)
					{
						CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0;
					}
					else if (HeartRateManager.Instance.CurrentHeartRate.Value < heartRateStep.MinHeartRate || HeartRateManager.Instance.CurrentHeartRate.Value > heartRateStep.MaxHeartRate)
					{
						CurrentHeartRateControlSettings.CurrentHeartRateControlDelay++;
					}
					else
					{
						CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0;
					}
					if (HeartRateManager.Instance.CurrentHeartRate.Value > 0)
					{
						CurrentHeartRateControlSettings.CountMissingHeartRate = 0;
					}
					// The delay is above 0 only on a tick where the heart rate was outside the
					// band, so the difference is never 0 here and one of the two tables' last
					// entries (threshold 0) always matches.
					if (CurrentHeartRateControlSettings.CurrentHeartRateControlDelay > 0)
					{
						// The difference is measured to the nearest band edge: above the band it
						// is heart rate minus max, below it heart rate minus min. Example: band
						// 120 to 140 and heart rate 160 gives +20, which selects the +15 phase
						// (-10 W after more than 10 ticks); heart rate 100 gives -20, which
						// selects the -15 phase (+6 W after more than 25 ticks).
						int heartRateDifference = (HeartRateManager.Instance.CurrentHeartRate.Value >= heartRateStep.MinHeartRate) ? ((int)(HeartRateManager.Instance.CurrentHeartRate.Value - heartRateStep.MaxHeartRate)) : ((int)(HeartRateManager.Instance.CurrentHeartRate.Value - heartRateStep.MinHeartRate));
						BEHeartRateControlPhase controlPhase = null;
						bool phaseFound = false;
						if (heartRateDifference > 0)
						{
							foreach (BEHeartRateControlPhase phase in HeartRateControlPhasesToHigh)
							{
								if (heartRateDifference > phase.HeartRateDifference)
								{
									controlPhase = phase;
									phaseFound = true;
									break;
								}
							}
						}
						else
						{
							foreach (BEHeartRateControlPhase phase in HeartRateControlPhasesToLow)
							{
								if (heartRateDifference < phase.HeartRateDifference)
								{
									controlPhase = phase;
									phaseFound = true;
									break;
								}
							}
						}
						if (!phaseFound)
						{
							throw new Exception("Control phase for heart rate control not found!");
						}
						// Power changes only after the phase's delay is exceeded, and then the
						// delay starts again, so changes come at most once per delay period.
						if (CurrentHeartRateControlSettings.CurrentHeartRateControlDelay > controlPhase.ControlDelay)
						{
							// The change is applied to the brake's target power, not the measured
							// power, and the result is kept between 0 W and the configured
							// maximum.
							double newPower = HBSInterface.Instance.TargetPower.GetValue(PowerValue.PowerUnitEnum.W);
							newPower += controlPhase.PowerChange.GetValue(PowerValue.PowerUnitEnum.W);
							if (newPower > OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W))
							{
								newPower = OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W);
							}
							if (newPower < 0.0)
							{
								newPower = 0.0;
							}
							try
							{
								HBSInterface.Instance.SetPower(new PowerValue(newPower));
								CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0;
							}
							catch (Exception)
							{
								StopProfile(false, null);
								return DateTime.Now.Subtract(MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds - (double)MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu;
							}
						}
					}
				}
				else
				{
					// Non-heart-rate steps keep the delay at 0, so moving into a heart-rate step
					// starts with no delay.
					CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0;
				}
				bool stepIsOver = false;
				BasicProfileStep nextStep = null;
				if (MyCurrentWorkoutInfo.CurrentProfileStepIndex < MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps.Count - 1)
				{
					nextStep = MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1];
				}
				// When the next step must be started by hand, the current step never ends on its
				// own: the countdown stops at 0 (or the distance is reached) and ShowStartNextStep
				// asks for the manual start, which is then raised on every later tick until the
				// step changes.
				if (nextStep != null && nextStep.StartManual)
				{
					switch (currentStep.Interval.Type)
					{
					case IntervalType.TypeEnum.Time:
					{
						int timeToNextProfileStep = currentStep.Interval.Value - (MyCurrentWorkoutInfo.CurrentProfileTime - MyCurrentWorkoutInfo.StartSecondOfCurrentStep);
						MyCurrentWorkoutInfo.TimeToNextProfileStep = ((timeToNextProfileStep >= 0) ? timeToNextProfileStep : 0);
						MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1.0;
						if (MyCurrentWorkoutInfo.TimeToNextProfileStep == 0 && this.ShowStartNextStep != null)
						{
							this.ShowStartNextStep(this, new ProfileStepEventArgs(nextStep));
						}
						break;
					}
					case IntervalType.TypeEnum.Distance:
						MyCurrentWorkoutInfo.TimeToNextProfileStep = -1;
						MyCurrentWorkoutInfo.DistanceToNextProfileStep = currentStep.Interval.Value - (MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - MyCurrentWorkoutInfo.StartDistanceOfCurrentStep);
						if (MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - MyCurrentWorkoutInfo.StartDistanceOfCurrentStep >= (double)currentStep.Interval.Value && this.ShowStartNextStep != null)
						{
							this.ShowStartNextStep(this, new ProfileStepEventArgs(nextStep));
						}
						break;
					}
				}
				else
				{
					switch (currentStep.Interval.Type)
					{
					case IntervalType.TypeEnum.Time:
						// The time left can go below the countdown option several ticks in a row,
						// so StepWillBeChanged is raised on each of those ticks; on the last step
						// a null next step with index 0 is passed.
						MyCurrentWorkoutInfo.TimeToNextProfileStep = currentStep.Interval.Value - (MyCurrentWorkoutInfo.CurrentProfileTime - MyCurrentWorkoutInfo.StartSecondOfCurrentStep);
						MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1.0;
						if (MyCurrentWorkoutInfo.TimeToNextProfileStep <= ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value && this.StepWillBeChanged != null)
						{
							if (MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps.Count > MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1)
							{
								this.StepWillBeChanged(this, new ProfileStepWillChangedEventArgs(MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1], MyCurrentWorkoutInfo.TimeToNextProfileStep, MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1));
							}
							else
							{
								this.StepWillBeChanged(this, new ProfileStepWillChangedEventArgs(null, MyCurrentWorkoutInfo.TimeToNextProfileStep, 0));
							}
						}
						if (MyCurrentWorkoutInfo.CurrentProfileTime - MyCurrentWorkoutInfo.StartSecondOfCurrentStep >= currentStep.Interval.Value)
						{
							stepIsOver = true;
						}
						break;
					case IntervalType.TypeEnum.Distance:
						MyCurrentWorkoutInfo.TimeToNextProfileStep = -1;
						MyCurrentWorkoutInfo.DistanceToNextProfileStep = currentStep.Interval.Value - (MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - MyCurrentWorkoutInfo.StartDistanceOfCurrentStep);
						if (MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - MyCurrentWorkoutInfo.StartDistanceOfCurrentStep >= (double)currentStep.Interval.Value)
						{
							stepIsOver = true;
						}
						break;
					}
				}
				if (stepIsOver)
				{
					// At the end of each PWC step, the power and heart-rate history moves one step
					// back and the current step's power and 15-sample average heart rate are
					// stored. An average above the abort heart rate ends the test and pauses with
					// the brake unloaded.
					bool pwcTestAborted = false;
					if (OptionsManagement.IsBicycleErgometer && CurrentProfile == BEStandardProfiles.Instance.PWCTest.MyProfile)
					{
						BEStandardProfiles.Instance.PWCTest.PrePreviousPower = BEStandardProfiles.Instance.PWCTest.PreviousPower;
						BEStandardProfiles.Instance.PWCTest.PreviousPower = BEStandardProfiles.Instance.PWCTest.LastPower;
						BEStandardProfiles.Instance.PWCTest.LastPower = ((BEProfileStepStandard)MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex]).PowerValue.Copy();
						BEStandardProfiles.Instance.PWCTest.HRPrevPrevStep = BEStandardProfiles.Instance.PWCTest.HRPrevStep;
						BEStandardProfiles.Instance.PWCTest.HRPrevStep = BEStandardProfiles.Instance.PWCTest.HRlastStep;
						BEStandardProfiles.Instance.PWCTest.HRlastStep = WorkoutRecording.GetInstance.GetAverageHR(15);
						if (WorkoutRecording.GetInstance.GetAverageHR(15) > BEStandardProfiles.Instance.PWCTest.AbortHR)
						{
							BEStandardProfiles.Instance.PWCTest.IsFinished = true;
							PauseProfile(unsetLoad: true);
							pwcTestAborted = true;
						}
					}
					if (!pwcTestAborted)
					{
						// The last step ends the profile; any other step adds a record if needed
						// and moves to the next step.
						if (MyCurrentWorkoutInfo.CurrentProfileStepIndex >= MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps.Count - 1)
						{
							MyCurrentWorkoutInfo.ProfileIsFinished = true;
							PauseProfile(unsetLoad: true);
						}
						else
						{
							WorkoutRecording.GetInstance.AddRecordIfNotDoneYet();
							MyCurrentWorkoutInfo.CurrentProfileStepIndex++;
							SetValuesForCurrentStep();
							MyCurrentWorkoutInfo.StartSecondOfCurrentStep = MyCurrentWorkoutInfo.CurrentProfileTime;
							// The next step starts at the actual distance covered, not the planned
							// one as in SetStartDistanceOfStepWhenStepChanging, so overshoot on
							// distance steps is not carried into the next step.
							MyCurrentWorkoutInfo.StartDistanceOfCurrentStep = MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m);
							if (this.ProfileStepChanged != null)
							{
								this.ProfileStepChanged(this, new EventArgs());
							}
						}
					}
				}
				// Runs after any step change so the total time left reflects the new index.
				MyCurrentWorkoutInfo.CalcTimeLeftInProfile();
			}
		}
		return DateTime.Now.Subtract(MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds - (double)MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu;
	}

	/// <summary>
	/// Maps the option -5 to 5 onto 0.01 to 0.06 in steps of 0.005; any other value gives the
	/// default 0.035, the same as option 0.
	/// </summary>
	private double GetElevationFactor()
	{
		int optionIntValue = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.BE_ElevationFactor_258);
		if (optionIntValue == -5)
		{
			return 0.01;
		}
		if (optionIntValue == -4)
		{
			return 0.015;
		}
		if (optionIntValue == -3)
		{
			return 0.02;
		}
		if (optionIntValue == -2)
		{
			return 0.025;
		}
		if (optionIntValue == -1)
		{
			return 0.03;
		}
		if (optionIntValue == 0)
		{
			return 0.035;
		}
		if (optionIntValue == 1)
		{
			return 0.04;
		}
		if (optionIntValue == 2)
		{
			return 0.045;
		}
		if (optionIntValue == 3)
		{
			return 0.05;
		}
		if (optionIntValue == 4)
		{
			return 0.055;
		}
		if (optionIntValue == 5)
		{
			return 0.06;
		}
		return 0.035;
	}

	/// <summary>
	/// Reset is a full stop with no special acceleration or zero-percent handling.
	/// </summary>
	public override void Reset()
	{
		StopProfile(false, null);
	}

	/// <summary>
	/// Does nothing; bicycle cool-down uses the overload taking a PowerValue.
	/// </summary>
	public override void StartCoolDown(SpeedValue coolDownSpeed)
	{
	}

	public override void StartReferenceElevation(bool simulationDelay)
	{
		throw new NotSupportedException();
	}

	public override void ResetDistance()
	{
		MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
	}

	public override void ResetEnergyConsumption()
	{
		MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(0.0);
	}

	/// <summary>
	/// Clears the profile, run and main-step time counters, but not the time since the main menu,
	/// which DoProfileControl compares against elapsed wall time.
	/// </summary>
	public override void ResetTime()
	{
		MyCurrentWorkoutInfo.CurrentProfileTime = 0;
		MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun = 0;
		MyCurrentWorkoutInfo.CurrentTimeinMainSteps = 0;
	}

	public override void ResetAltitude()
	{
		MyCurrentWorkoutInfo.CurrentAltitudeDifference = new DistanceValue(0.0, DistanceValue.DistanceUnitEnum.m);
	}

	/// <summary>
	/// Holds the brake mode and its raw set value as HBSInterface.GetCurrentHBSMode reports them;
	/// ResumeProfile scales Value by mode.
	/// </summary>
	private struct LastHBSModeSettings
	{
		public HBSControlMode Mode;

		public ushort Value;
	}
}
