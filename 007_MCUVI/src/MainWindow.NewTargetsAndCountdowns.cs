/*
 * Takes the target values entered in the MyInputNewSpeed popup and runs quick-start and start
 * countdowns, along with the GUI state changes that follow profile events. When MSRInterface is
 * the remote variant, confirmed values are sent straight to the remote controllers. Otherwise they
 * go through countdown popups, and the profile only starts once the countdown reports done.
 * CurrentSelectedProfileToStart is the shared state: the apply handler and
 * DoShowQuickStartCountDown fill it before a countdown starts, and MyCountdown_CountdownDone reads
 * it to start the profile. Clicks on parameter displays reset the popup and set its mode and range
 * before it is shown, so Apply always sees a mode set for that use.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using Logger = MCU_VI.Logic.Service.Logger;
using BaseUnits = MCU_VI.Logic.BaseUnits;
using Bicycle = MCU_VI.Logic.Control.Bicycle;
using Treadmill = MCU_VI.Logic.Control.Treadmill;

using log4net;
using System.Windows.Threading;
using MCU_VI.GUI;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using System.Threading.Tasks.Dataflow;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Screens;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.GUI.Screens.ProfileSelection;

namespace MCU_VI
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Runs when the user confirms the popup. The popup is removed first, so every path below
		/// runs with it already closed. Each mode branch acts only when the value for that mode
		/// (speed, power, torque, RPM or gear) is non-null. A confirmation with no value does
		/// nothing beyond closing the popup.
		/// </summary>
		private void MyInputNewSpeed_Apply(object sender, EventArgs e)
		{
			RemovePopup(MyInputNewSpeed);
			// Remote branch: values are sent to the remote controllers at once instead of going
			// through local countdowns, and this branch always returns at its end.
			if (MSRInterface.GetInstance is Logic.Control.MSR.Remote.MSRRemote)
			{
				if (MyInputNewSpeed.NewSpeed != null)
				{
					// A non-null speed entered in Quickstart mode, or from the main menu in any
					// mode, becomes the quick-start start speed. The remote treadmill controller
					// then starts the bicycle or treadmill quick-start profile at once, with the
					// skip-countdown option value cast to byte as the countdown argument.
					if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Quickstart) || (GuiState.TheInstance.CurrentState == State.MainMenu))
					{
						Logger.Instance.Log(Logger.LogLevel.LongTerm, "Set new target speed: " + MyInputNewSpeed.NewSpeed.GetValueString(BaseUnits.SpeedValue.UnitType.kmh, 2) + " km/h");
						BasicProfile.SetStartSpeedQuickStart(MyInputNewSpeed.NewSpeed, new BaseUnits.AccelerationValue(MyInputNewSpeed.CurrentAccelerationIndex, BaseUnits.AccelerationValue.AccelerationUnitEnum.Level));
						Treadmill.RMRemote.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill, ProfileMode.Quickstart, (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, false);
						ShowQuickStartCountDown();
						return;
					}
				}
				// This point is reached with a non-null speed only in Speed mode outside the main
				// menu, because the Quickstart and main-menu cases have already returned.
				if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Quickstart) || (MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Speed))
				{
					if (MyInputNewSpeed.NewSpeed != null)
					{
						Logger.Instance.Log(Logger.LogLevel.LongTerm, "Set new target speed: " + MyInputNewSpeed.NewSpeed.GetValueString(BaseUnits.SpeedValue.UnitType.kmh, 2) + " km/h");
						if (MSRInterface.GetInstance is Logic.Control.MSR.Remote.MSRRemote)
						{
							// The target goes out as one tab-separated text: the speed in m/s
							// formatted N4 with GuiHelper.ifo, then the acceleration index, then
							// the word Level.
							Logic.Control.MSR.Remote.MSRRemote.Instance.SetNewTarget("Speed", MyInputNewSpeed.NewSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms).ToString("N4", GuiHelper.ifo) + "\t" + MyInputNewSpeed.CurrentAccelerationIndex.ToString() + "\t" + "Level", (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value);
						}
						else
						{
							MSRInterface.GetInstance.SetSpeed(MyInputNewSpeed.NewSpeed, new BaseUnits.AccelerationValue(MyInputNewSpeed.CurrentAccelerationIndex, BaseUnits.AccelerationValue.AccelerationUnitEnum.Level));
						}
						return;
					}
				}
				// Only one of the following branches runs, chosen by the popup mode. Each branch
				// is skipped if its value is null.
				if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Power) && (MyInputNewSpeed.NewPower != null))
				{
					try
					{
						Bicycle.HBSInterface.Instance.SetPower(MyInputNewSpeed.NewPower);
					}
					catch (Exception)
					{
					}
				}
				else if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.StartPower) && (MyInputNewSpeed.NewPower != null))
				{
					try
					{
						// The shared power profile is stored as the profile to start, with a copy
						// of the entered power in its first step.
						CurrentSelectedProfileToStart.TheProfileToStart = BasicProfile.PowerProfile;
						CurrentSelectedProfileToStart.AutoPositionControl = false;
						((BEProfileStepStandard)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0]).PowerValue = MyInputNewSpeed.NewPower.Copy();
						Logic.Control.BEControl.GetInstance.StartProfile(BasicProfile.PowerProfile, ProfileMode.PowerBE, (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, false);
					}
					catch (Exception)
					{
					}
				}
				else if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.StartTorque) && (MyInputNewSpeed.NewTorque != null))
				{
					try
					{
						CurrentSelectedProfileToStart.TheProfileToStart = BasicProfile.TorqueProfile;
						CurrentSelectedProfileToStart.AutoPositionControl = false;
						((BEProfileStepStandard)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0]).TorqueValue = MyInputNewSpeed.NewTorque;
						Logic.Control.BEControl.GetInstance.StartProfile(CurrentSelectedProfileToStart.TheProfileToStart, ProfileMode.TorqueBE, (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, false);
					}
					catch (Exception)
					{
					}
				}
				else if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.RPM) && (MyInputNewSpeed.NewRPM != null))
				{
					try
					{
						// During an ISO bike profile the revolutions go to the bicycle interface.
						// Otherwise only the RPM target shown in the workout info is changed.
						if (BasicControl.GetInstance.CurrentProfile != null && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.BikeIso)
						{
							Bicycle.HBSInterface.Instance.SetRev((int)MyInputNewSpeed.NewRPM);
						}
						else
						{
							BasicControl.GetInstance.CurrentWorkoutInfo.RPMDisplayTarget = (int)MyInputNewSpeed.NewRPM;
						}
					}
					catch (Exception)
					{
					}
				}
				else if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Torque) && (MyInputNewSpeed.NewTorque != null))
				{
					try
					{
						Bicycle.HBSInterface.Instance.SetTorque((double)MyInputNewSpeed.NewTorque);
					}
					catch (Exception)
					{
					}
				}
				else if (((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.StartGear) || (MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Gear)) && (MyInputNewSpeed.NewGear != null))
				{
					try
					{
						// StartGear stores the gear in the bicycle quick-start profile and starts
						// it right away. Gear only changes the gear during the current run.
						if (MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.StartGear)
						{
							BasicProfile.SetStartGearQuickStart((byte)MyInputNewSpeed.NewGear);
							CurrentSelectedProfileToStart.TheProfileToStart = BasicProfile.QuickStartProfileBicycle;
							CurrentSelectedProfileToStart.AutoPositionControl = false;

							BEControl.GetInstance.StartProfile(CurrentSelectedProfileToStart.TheProfileToStart, ProfileMode.Quickstart, (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, false);
						}

						else
						{
							BEControl.GetInstance.SetGear((byte)MyInputNewSpeed.NewGear);
						}
					}
					catch (Exception)
					{
					}
				}
				// The local code below never runs while the remote interface is active.
				return;
			}

			// Local quick start: only the start speed is stored here. The profile itself is
			// started later by MyCountdown_CountdownDone, once the countdown finishes without
			// being aborted.
			if (MyInputNewSpeed.NewSpeed != null)
			{
				if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Quickstart) || (GuiState.TheInstance.CurrentState == State.MainMenu))
				{
					Logger.Instance.Log(Logger.LogLevel.LongTerm, "Set new target speed: " + MyInputNewSpeed.NewSpeed.GetValueString(BaseUnits.SpeedValue.UnitType.kmh, 2) + " km/h");
					BasicProfile.SetStartSpeedQuickStart(MyInputNewSpeed.NewSpeed, new BaseUnits.AccelerationValue(MyInputNewSpeed.CurrentAccelerationIndex, BaseUnits.AccelerationValue.AccelerationUnitEnum.Level));
					ShowQuickStartCountDown();
					return;
				}
			}
			if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Quickstart) || (MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Speed))
			{
				if (MyInputNewSpeed.NewSpeed != null)
				{
					Logger.Instance.Log(Logger.LogLevel.LongTerm, "Set new target speed: " + MyInputNewSpeed.NewSpeed.GetValueString(BaseUnits.SpeedValue.UnitType.kmh, 2) + " km/h");
					// During a run, a speed change is not applied at once. The run screen first
					// shows a countdown for the new speed and acceleration.
					MyRun.ShowNewTargetSpeedCountdown(MyInputNewSpeed.NewSpeed, new BaseUnits.AccelerationValue(MyInputNewSpeed.CurrentAccelerationIndex, BaseUnits.AccelerationValue.AccelerationUnitEnum.Level));
					return;
				}
			}
			if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Power) && (MyInputNewSpeed.NewPower != null))
			{
				MyRun.ShowNewTargetCountdown(MyInputNewSpeed.NewPower);
			}
			else if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.StartPower) && (MyInputNewSpeed.NewPower != null))
			{
				// The power or torque profile is prepared the same way as on the remote path.
				// ShowPowerStartCountDown is told whether it is power (true) or torque (false).
				CurrentSelectedProfileToStart.TheProfileToStart = BasicProfile.PowerProfile;
				CurrentSelectedProfileToStart.AutoPositionControl = false;
				((BEProfileStepStandard)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0]).PowerValue = MyInputNewSpeed.NewPower.Copy();
				ShowPowerStartCountDown(true);
			}
			else if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.StartTorque) && (MyInputNewSpeed.NewTorque != null))
			{
				CurrentSelectedProfileToStart.TheProfileToStart = BasicProfile.TorqueProfile;
				CurrentSelectedProfileToStart.AutoPositionControl = false;
				((BEProfileStepStandard)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0]).TorqueValue = MyInputNewSpeed.NewTorque;
				ShowPowerStartCountDown(false);
			}
			else if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.RPM) && (MyInputNewSpeed.NewRPM != null))
			{
				MyRun.ShowNewRPMCountdown(((int)MyInputNewSpeed.NewRPM));
			}
			else if ((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Torque) && (MyInputNewSpeed.NewTorque != null))
			{
				MyRun.ShowNewTargetTorqueCountdown(((double)MyInputNewSpeed.NewTorque));
			}
			else if (((MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.StartGear) || (MyInputNewSpeed.CurrentMode == GUI.Popups.InputNewValueBase.Mode.Gear)) && (MyInputNewSpeed.NewGear != null))
			{
				// From the main menu a gear starts a quick start at that gear. In other states the
				// run screen shows a countdown to the new gear.
				if (GuiState.TheInstance.CurrentState == State.MainMenu)
				{
					byte g = (byte)MyInputNewSpeed.NewGear;
					BasicProfile.SetStartGearQuickStart(g);
					ShowQuickStartCountDown();
				}
				else
				{
					MyRun.ShowNewTargetGearCountdown(((byte)MyInputNewSpeed.NewGear));
				}
			}
		}

		/// <summary>
		/// Chooses the popup for the clicked parameter. Elevation opens in any state. Other
		/// parameters open only in Run or MainMenu, and clicks in any other state are ignored.
		/// </summary>
		private void ParameterDisplay_ShowNewParameterTarget(object sender, ParameterDisplayClickEventArgs e)
		{
			
			if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.Elevation)
			{
				MyInputNewElevation.Reset();
				AddPopup(MyInputNewElevation);
			}
			else if (GuiState.TheInstance.CurrentState == State.Run)
			{
				if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.Speed)
				{
					MyInputNewSpeed.Reset();
					// If the current step is a heart-rate step with a maximum speed, that maximum
					// replaces the configured maximum as the upper bound. The Speed case calls no
					// SetMode, so the mode is whatever Reset leaves.
					BasicProfileStep rmps = RMControl.GetInstance.CurrentProfileStep;
					if (rmps != null && rmps is RMProfileStepHeartRate && ((RMProfileStepHeartRate)rmps).MaxSpeedValue != null)
					{
						MyInputNewSpeed.SetRange(OptionsManagement.GetInstance.MinSpeed, ((RMProfileStepHeartRate)rmps).MaxSpeedValue);
					}
					else
					{
						MyInputNewSpeed.SetRange(OptionsManagement.GetInstance.MinSpeed, OptionsManagement.GetInstance.MaxSpeed);
					}
					AddPopup(MyInputNewSpeed);
				}
				else if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.ErgoPower)
				{
					MyInputNewSpeed.Reset();
					MyInputNewSpeed.SetMode(GUI.Popups.InputNewValueBase.Mode.Power);
					MyInputNewSpeed.SetRange(new PowerValue(0), OptionsManagement.GetInstance.MaxPower);
					AddPopup(MyInputNewSpeed);
				}
				else if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.ErgoTorque)
				{
					MyInputNewSpeed.Reset();
					MyInputNewSpeed.SetMode(GUI.Popups.InputNewValueBase.Mode.Torque);
					MyInputNewSpeed.SetRange(0, OptionsManagement.GetInstance.MaxTorque);
					AddPopup(MyInputNewSpeed);
				}
				else if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.ErgoRPM)
				{
					MyInputNewSpeed.Reset();
					MyInputNewSpeed.SetMode(GUI.Popups.InputNewValueBase.Mode.RPM);
					// RPM targets are limited to 0 through 200, and gears on the two lines that
					// follow to 1 through 21.
					MyInputNewSpeed.SetRange(0, 200);
					AddPopup(MyInputNewSpeed);
				}
				else if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.Gear)
				{
					MyInputNewSpeed.Reset();
					MyInputNewSpeed.SetMode(GUI.Popups.InputNewValueBase.Mode.Gear);
					MyInputNewSpeed.SetRange(1, 21);
					AddPopup(MyInputNewSpeed);
				}
				else if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.HeartRate)
				{
					MyEnterHeartRate.Reset();
					AddPopup(MyEnterHeartRate);
				}
			}
			else if (GuiState.TheInstance.CurrentState == State.MainMenu)
			{
				// These are separate if statements, but each compares the same parameter to a
				// different value, so at most one runs per click.
				if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.ErgoRPM)
				{
					// The RPM display in the main menu opens profile selection with the ISO
					// parameters, not an input popup.
					GuiState.TheInstance.CurrentState = State.ProfileSelection;
					MySelectProfile.SetIsoParameters();
				}
				if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.HeartRate)
				{
					MyMainMenu_Cardio_Clicked(this, new EventArgs());
				}
				if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.MainMenuSpeed)
				{
					MyInputNewSpeed.Reset();
					// Quickstart mode is what makes Apply turn the entered speed into a quick
					// start instead of a run-time target.
					MyInputNewSpeed.SetMode(GUI.Popups.InputNewValueBase.Mode.Quickstart);
					MyInputNewSpeed.SetRange(OptionsManagement.GetInstance.MinSpeed, OptionsManagement.GetInstance.MaxSpeed);
					AddPopup(MyInputNewSpeed);
				}
				if (e.Parameter == GUI.Controls.ParameterDisplay.ParameterEnum.MainMenuErgoLevel)
				{
					MyInputNewSpeed.Reset();
					MyInputNewSpeed.SetMode(GUI.Popups.InputNewValueBase.Mode.StartGear);
					MyInputNewSpeed.SetRange(1, 21);
					AddPopup(MyInputNewSpeed);
				}
			}
		}

		private void MySettings_Done(object sender, EventArgs e)
		{
			GuiState.TheInstance.GoBack();
		}

		private void MyRibbon_ShowSettings(object sender, EventArgs e)
		{
			GuiState.TheInstance.CurrentState = State.QuickSettings;
		}

		private void RMControl_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				DoProfileStateChanged(e);
			}
			else
			{
				Dispatcher.InvokeAsync(new Action(() => { DoProfileStateChanged(e); }), DispatcherPriority.Normal);
			}
		}

		private void DoProfileStateChanged(ProfileStateChangedEventArgs e)
		{
			// While an emergency stop is shown, profile state changes never move the GUI to
			// another screen.
			if (GuiState.TheInstance.CurrentState != State.EmergencyStop)
			{
				if (e.NewState == ProfileState.Paused)
				{
					// A paused profile moves the GUI to the summary screen. The check stops it
					// from setting the summary state again when it is already there.
					if (GuiState.TheInstance.CurrentState != State.Summary)
					{
						GuiState.TheInstance.CurrentState = State.Summary;
					}
				}
				else if (e.NewState == ProfileState.Stopped)
				{
					// A stop returns to the main menu, except while the external protocol settings
					// screen is open, which stays.
					if (GuiState.TheInstance.CurrentState != State.ExternalProtocolSettings)
					{
						GuiState.TheInstance.CurrentState = State.MainMenu;
					}
				}
				else if (e.NewState == ProfileState.Running)
				{
					// Running switches to the run screen only when starting from Paused or
					// Stopped, or when IsParaControl(false) is true. Other transitions into
					// Running leave the screen as it is.
					if (OptionsManagement.GetInstance.IsParaControl(false) || (e.OldState == ProfileState.Paused) || (e.OldState == ProfileState.Stopped))
					{
						GuiState.TheInstance.CurrentState = State.Run;
					}
				}
			}
		}

		private void MyCountdown_CountdownDone(object sender, GUI.Popups.CountDownDoneEventArgs e)
		{
			RemovePopup(MyCountdownStartProfile);

			if ((BasicControl.GetInstance is Logic.Control.Treadmill.RMRemote) || (RMControl.GetInstance is Logic.Control.Bicycle.BERemoteControl))
			{
				return;	// Should never be called in Remote context
			}

			// An aborted countdown goes back to the main menu and no profile is started.
			if (e.Abort)
			{
				GuiState.TheInstance.CurrentState = State.MainMenu;
			}
			else
			{
				// The run screen is reset only when no profile is active, so resuming after a
				// pause keeps its data.
				if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
				{
					MyRun.Reset();
				}
				GuiState.TheInstance.CurrentState = State.Run;
				// Starts the profile and mode that were stored before the countdown, passing 0 as
				// the countdown argument because the countdown has already run.
				BasicControl.GetInstance.StartProfile(CurrentSelectedProfileToStart.TheProfileToStart, CurrentSelectedProfileToStart.Mode, 0, CurrentSelectedProfileToStart.AutoPositionControl);
			}
		}

		private void MyMainMenu_QuickStart_Clicked(object sender, EventArgs e)
		{
			// On a treadmill, the quick-start profile takes a copy of the standard acceleration
			// level option before the countdown is built.
			if (OptionsManagement.IsTreadmill)
			{
				var CustomAcceleration = ((OptionAcceleration)OptionsManagement.GetInstance.OptionsOwner[OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248]).Value;
				BasicProfile.SetStartAccelQuickStart(CustomAcceleration.Copy());
			}
			ShowQuickStartCountDown();

		}

		private void ShowQuickStartCountDown()
		{
			// The countdown is not shown if the run check fails, if a countdown is already
			// running, or if the belt is still coming to a stop.
			if (!ErrorManagement.GetInstance.RMCanSafelyRun(true, false))
			{
				return;
			}

			if (MyCountdownStartProfile.IsRunning)
			{
				return;
			}

			if (MSRInterface.GetInstance.WaitingForBeltStop)
			{
				return;
			}

			DoShowQuickStartCountDown();
		}

		private void ShowPowerStartCountDown(bool power)
		{
			// Same guards as the quick-start path, except for the belt-stop check.
			if (!ErrorManagement.GetInstance.RMCanSafelyRun(true, false))
			{
				return;
			}

			if (MyCountdownStartProfile.IsRunning)
			{
				return;
			}

			DoShowPowerStartCountDown(power);
		}

		private void DoShowQuickStartCountDown()
		{
			// The first two guards are repeated here so this method keeps them even when it is not
			// reached through ShowQuickStartCountDown.
			if (!ErrorManagement.GetInstance.RMCanSafelyRun(true, false))
			{
				return;
			}

			if (MyCountdownStartProfile.IsRunning)
			{
				return;
			}

			// Remote controllers start the quick-start profile at once with a countdown argument
			// of 0, and no countdown popup is shown.
			if ((RMControl.GetInstance is Logic.Control.Treadmill.RMRemote) || (RMControl.GetInstance is Logic.Control.Bicycle.BERemoteControl))
			{
				RMControl.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill, ProfileMode.Quickstart, 0, false);
				return;
			}

			// Stores the profile and mode that MyCountdown_CountdownDone will start.
			CurrentSelectedProfileToStart.TheProfileToStart = OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill;
			CurrentSelectedProfileToStart.Mode = ProfileMode.Quickstart;

			LogicCountdown lc;
			// The treadmill countdown also carries the speed, acceleration and elevation of the
			// first step of the quick-start profile. The bicycle countdown gets only the common
			// arguments.
			if (OptionsManagement.IsTreadmill)
			{
				RMProfileStepStandard prps = (RMProfileStepStandard)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0];
				lc = new LogicCountdown(
						LogicCountdown.CountdownType.StartIn,
						false,
						6,
						"", "",
						((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, "s",
						prps.SpeedValue,
						prps.AccelerationSpeedValue,
						prps.ElevationValue);
			}
			else
			{
				BEProfileStepStandard pps = (BEProfileStepStandard)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0];
				lc = new LogicCountdown(
						LogicCountdown.CountdownType.StartIn,
						false,
						6,
						"", "",
						((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, "s");
			}
			// The countdown is always configured. Its popup is added only when the skip-countdown
			// option is greater than 0.
			MyCountdownStartProfile.SetCountdown(lc, true);
			if (((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value > 0)
			{
				AddPopup(MyCountdownStartProfile);
			}	

		}
	}
}
