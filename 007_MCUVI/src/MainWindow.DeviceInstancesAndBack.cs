using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using log4net;
using MCU_VI.GUI;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Popups;
using MCU_VI.GUI.Screens;
using MCU_VI.GUI.Screens.Help;
using MCU_VI.GUI.Screens.OptionSettings.MCU5;
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.Control;
using static MCU_VI.Logic.Control.Basic.SpeedLog;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.Simulation;
using static MCU_VI.Logic.Control.RMControl;
using MCU_VI.Logic.Control.Treadmill;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.HeartRate.BLED112;
using MCU_VI.Logic.Service;
using System.Windows.Shapes;
using ServiceDebugView = MCU_VI.GUI.Controls.ServiceDebugView;

namespace MCU_VI

{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private void GetInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
		{

			// On the main menu distance or special power is shown, otherwise speed or power. This
			// is only set when the connection changes, so it reflects the state at that moment.
			ParameterDisplaySpeed.CurrentParameter =
				OptionsManagement.IsBicycleErgometer ? (GuiState.TheInstance.CurrentState == State.MainMenu ? ParameterDisplay.ParameterEnum.BE_SpecialPower : ParameterDisplay.ParameterEnum.BE_Power)
			: (GuiState.TheInstance.CurrentState == State.MainMenu ? ParameterDisplay.ParameterEnum.Distance : ParameterDisplay.ParameterEnum.Speed);


			ParameterDisplayElevation.CurrentParameter =
				OptionsManagement.IsBicycleErgometer ? ParameterDisplay.ParameterEnum.BE_Slope
				: OptionsManagement.IsLadderErgometer ? ParameterDisplay.ParameterEnum.LE_HighestStepHeight
				: ParameterDisplay.ParameterEnum.Incline;
		}
		private void MySelectProfile_ShowDebugPopup(object sender, ServiceDebugView.DebugEventArgs e)
		{
			SetShortPopup(e.MessageToShow, 5, false);
		}

		private void GetInstance_EmergencyStopChanged(object sender, QuickStopsEventArgs e)
		{
			if (MSRInterface.GetInstance is MSRInterface
											 || (MSRInterface.GetInstance is MSRSimulation && OptionsManagement.GetInstance.IsUT)) //if QuickstopChanged returns a MSRInterface it is MSR simulation event but simulation should be run through simulation GUI
			{
				MSRInterface_QuickStopsChanged(this, e);
			}
		}

		internal static void AddPopupMessage(string text, uint secsToShow = 5, bool ToSlowMessage = false,
			bool isUpdate = false)
		{
			// Messages are dropped while no window exists, and any exception from showing them is
			// swallowed, so callers get no feedback.
			if (MyWindow != null)
			{
				try
				{
					MyWindow.SetShortPopup(text, secsToShow, ToSlowMessage, isUpdate);
				}
				catch (Exception)
				{
				}
			}
		}

		private void FTMS_HeartRateAvailibilityChanged(object sender, Logic.HeartRate.AvailableChangedEventArgs e)
		{
			if (this.Dispatcher.Thread != Thread.CurrentThread)
			{
				this.Dispatcher.InvokeAsync(() =>
				{
					// Availability is read again inside the dispatched callback, so the popup only
					// appears if heart rate is still unavailable when the UI thread gets to it.
					if (!BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).IsHeartRateFunctionAvailable
						&& e.ShowToUser)
					{
						SetShortPopup(GuiHelper.GetString("FTMSdeceased"), 30, false);
					}

				}, System.Windows.Threading.DispatcherPriority.Normal);
				return;
			}
		}

		private void Sensor_HeartRateAvailibilityChanged(object sender, Logic.HeartRate.AvailableChangedEventArgs e)
		{
			if (this.Dispatcher.Thread != Thread.CurrentThread)
			{
				this.Dispatcher.InvokeAsync(() =>
				{
					if (!(BLED112_API.Instance(BLED112_API.InstanceType.Sensor).IsHeartRateFunctionAvailable)
						&& e.ShowToUser)
					{
						SetShortPopup(GuiHelper.GetString("HRSensorDeceased"), 30, false);
					}

				}, System.Windows.Threading.DispatcherPriority.Normal);
				return;
			}
		}

		private void MySettingsView_ShowManual(object sender, EventArgs e)
		{
			MyHelp.Reset();
			AddPopup(MyHelp);
			// The popup layer has to accept hit tests so the help popup receives touch input.
			this.Popups.IsHitTestVisible = true;
			MCU_VI.Logic.Service.Logger.Instance.Log(Logger.LogLevel.LongTerm, "Show short manual");
			MyHelp.MyFocus();
		}

		private void MyErrorHistoryPopup_Done(object sender, EventArgs e)
		{
			RemovePopup(MyErrorHistoryPopup);
		}

		private void MySettingsView_ShowErrorHistory(object sender, EventArgs e)
		{
			AddPopup(MyErrorHistoryPopup);
			MyErrorHistoryPopup.LoadErrors();
		}

		private void MyPersonalisation_Done(object sender, EventArgs e)
		{
			GuiState.TheInstance.GoBack();
		}

		/// <summary>
		/// The topmost popup gets the first chance to handle back through IGuiDialog.DoGUIBack; if
		/// it declines or isn't a dialog, it is removed. Either way true is returned, so one press
		/// affects at most one popup.
		/// </summary>
		private bool GUIGoBack()
		{
			if (MyPopups.Count > 0)
			{
				if (MyPopups.Last() is IGuiDialog
					&& ((IGuiDialog)MyPopups.Last()).DoGUIBack()) // ask the selection popup if we can go back from within the popup
				{
					return true;
				}
				else
				{
					RemovePopup(MyPopups.Last());
					return true;
				}
			}
			return false;
		}

		//hard HW Back or similar button is pressed
		private void MyRibbon_GoBack(object sender, EventArgs e)
		{

			// Back is ignored completely while the shutdown popup is up.
			if (GuiState.TheInstance.CurrentState == State.ShutdownPopup)
			{
				return;
			}
			// In Run, MainMenu and Summary any open popup consumes the press before input dialogs,
			// so the checks below only run in these states once no popup is open.
			if (GuiState.TheInstance.CurrentState == State.Run || GuiState.TheInstance.CurrentState == State.MainMenu || GuiState.TheInstance.CurrentState == State.Summary)
			{
				if (GUIGoBack())
				{ //if there is a selectionpopup, we are in the selection inside popup mode;
					return;
				}
			}

			//let the inputdialogs handle back on them own
			if (CurrentInputDialog != null)
			{
				if (CurrentInputDialog.DoGUIBack())
				{
					return;
				}
			}


			if (MyPopups.Count > 0 && MyPopups.Last() == MyHelp)
			{
				RemovePopup(MyPopups.Last());
				return;
			}

			if (MyPopups.Count > 0 && MyPopups.Last() == MySelectHeartRateSource)
			{
				RemovePopup(MyPopups.Last());
				return;
			}


			// && binds tighter than ||: the top popup is closed in CardioSelection, MainMenu or
			// Options whenever any popup is open, and in every other state only if it is the error
			// screen, external-control, error-history or installed-upgrades popup.
			if (((GuiState.TheInstance.CurrentState == State.CardioSelection)
				 || (GuiState.TheInstance.CurrentState == State.MainMenu) || (GuiState.TheInstance.CurrentState == State.Options))
				&& (MyPopups.Count > 0) //in cardioselection we can close selctionpopup 
				|| ((MyPopups.Count > 0) && (MyPopups.Last() == MyErrorScreen) || ((MyPopups.Count > 0) && (MyPopups.Last() == MyAllowExternalControl))
					|| ((MyPopups.Count > 0) && (MyPopups.Last() == MyErrorHistoryPopup) || (MyPopups.Count > 0) && (MyPopups.Last() == MyInstalledUpgrades))))
			{
				RemovePopup(MyPopups.Last());
				return;
			}

			if (GuiState.TheInstance.CurrentState == State.Summary)
			{
				// In summary-screen you must not leave this screen by pressing "back"-button of MCU Bar
				return;
			}


			GuiState.TheInstance.GoBack();



		}
		private void NFCLocked_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				// The reader is opened when the lock option is off and closed when it is on;
				// errors from either call are ignored.
				if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_NFCLocked_226))
				{
					NFC.Instance.Open();
				}
				else
				{
					NFC.Instance.Close();
				}

			}
			catch (Exception)
			{
			}
		}

		private void GetInstance_ShowElevationSystemNotReferencedErrorPopup(object sender, EventArgs e)
		{
			SetShortPopup(GuiHelper.GetString("ElevationSystemNotReferenced"), 3, false);
		}

		/// <summary>
		/// Each handler is removed from the old instance and added to the new one so every event
		/// stays subscribed exactly once; OldInstance and NewInstance are both dereferenced, so
		/// neither may be null here.
		/// </summary>
		private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
		{
			e.OldInstance.CurrentProfileStateChanged -= RMControl_CurrentProfileStateChanged;
			e.NewInstance.CurrentProfileStateChanged += RMControl_CurrentProfileStateChanged;

			e.OldInstance.ExtFailsafeOccured -= GetInstance_ExtFailsafeOccured;
			e.OldInstance.CurrentProfileStateChanged -= OldInstance_CurrentProfileStateChanged;
			e.NewInstance.ExtFailsafeOccured += GetInstance_ExtFailsafeOccured;
			e.NewInstance.CurrentProfileStateChanged += OldInstance_CurrentProfileStateChanged;

			e.OldInstance.StartProfileIn -= GetInstance_StartProfileIn;
			e.OldInstance.NewTargetValueCountdown -= GetInstance_NewTargetValueCountdown;
			e.NewInstance.StartProfileIn += GetInstance_StartProfileIn;
			e.NewInstance.NewTargetValueCountdown += GetInstance_NewTargetValueCountdown;

			// The countdown is only followed for the remote instance types. Removing before adding
			// keeps a single subscription when switching from one remote instance to another.
			if (e.OldInstance is RMRemote || e.OldInstance is BERemoteControl)
			{
				LogicCountdown.CountdownChanged -= LogicCountdown_CountdownChanged;
			}

			if (e.NewInstance is RMRemote || e.NewInstance is BERemoteControl)
			{
				LogicCountdown.CountdownChanged += LogicCountdown_CountdownChanged;
			}

		}

		private void OldInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
		{
			// When a profile stops and the heart-rate source option is set to automatic, the
			// source is reset on a pool thread without being awaited.
			if ((e.NewState == ProfileState.Stopped)
				 && ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex == OptionsManagement.HR_213_AUTO_HR)
			{
				_ = Task.Run(async () => { HeartRateManager.Instance.SetSource(null, false); });
			}
		}

		private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
		{
			if (OptionsManagement.GetInstance.IsParaControl())
			{
				if (e.OldInstance != null)
				{
					e.OldInstance.ConnectionChanged -= GetInstance_ConnectionChanged;
				}
				e.NewInstance.ConnectionChanged += GetInstance_ConnectionChanged;
			}

			if (OptionsManagement.GetInstance.IsParaControl(false) && e.OldInstance is MSRRemote)
			{
				((MSRRemote)e.OldInstance).InvalidSWVersion -= MainWindow_InvalidSWVersion;
			}
			if (OptionsManagement.GetInstance.IsParaControl(false) && e.NewInstance is MSRRemote)
			{
				((MSRRemote)e.NewInstance).InvalidSWVersion += MainWindow_InvalidSWVersion;
			}

			if (e.OldInstance is MSRInterface)
			{
				((MSRInterface)e.OldInstance).SpeedLogChanged -= MainWindow_MSRInterface_SpeedLogChanged;
				((MSRInterface)e.OldInstance).FiUpdateAvailable -= MainWindow_MSRInterface_FiUpdateAvailable;
			}
			if (e.NewInstance is MSRInterface)
			{
				((MSRInterface)e.NewInstance).SpeedLogChanged += MainWindow_MSRInterface_SpeedLogChanged;
				((MSRInterface)e.NewInstance).FiUpdateAvailable += MainWindow_MSRInterface_FiUpdateAvailable;
			}

			e.OldInstance.KeyChanged -= ExternalKeysChanged;
			e.NewInstance.KeyChanged += ExternalKeysChanged;
			e.OldInstance.MotorBrakeChanged -= NewInstance_MotorBrakeChanged;
			e.NewInstance.MotorBrakeChanged += NewInstance_MotorBrakeChanged;

			e.OldInstance.DisplayBrightnessChanged -= MSRInterface_DisplayBrightnessChanged;
			e.OldInstance.PowerStateChanged -= MSRInterface_PowerStateChanged;
			e.OldInstance.EmergencyStopChanged -= MSRInterface_QuickStopsChanged;
			e.OldInstance.Shutdown -= MSR_Shutdown;

			e.NewInstance.DisplayBrightnessChanged += MSRInterface_DisplayBrightnessChanged;
			e.NewInstance.PowerStateChanged += MSRInterface_PowerStateChanged;
			e.NewInstance.EmergencyStopChanged += MSRInterface_QuickStopsChanged;
			e.NewInstance.Shutdown += MSR_Shutdown;

			e.OldInstance.InvalidMSRVersion -= MSRInterface_InvalidMSRVersion;
			// Both version events go to the same handler, so MSR and Fi version failures show the
			// same reaction.
			e.OldInstance.InvalidFiVersion -= MSRInterface_InvalidMSRVersion;
			e.NewInstance.InvalidMSRVersion += MSRInterface_InvalidMSRVersion;
			e.NewInstance.InvalidFiVersion += MSRInterface_InvalidMSRVersion;

			if (e.OldInstance is MSRMCU5)
			{
				((MSRMCU5)e.OldInstance).UnlockDevice -= MCU5_UnlockDevice;
			}
			if (e.NewInstance is MSRMCU5)

			{
				((MSRMCU5)e.NewInstance).UnlockDevice += MCU5_UnlockDevice;
			}


			if (e.OldInstance is MSRRemote)
			{
				((MSRRemote)e.OldInstance).TreadmillWillShutdown -= MainWindow_TreadmillWillShutdown;
			}

			if (e.NewInstance is MSRRemote)
			{
				((MSRRemote)e.NewInstance).TreadmillWillShutdown += MainWindow_TreadmillWillShutdown;
			}

			//switch on ble modules internal from treadmill
			if (e.NewInstance is MSRMCU5)
			{
				_ = Task.Run(async () =>
				{
					try
					{
						await Task.Delay(3000);
						BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).Open();
					}
					catch { }

				});
			}
			else if (e.NewInstance is MSRRemote || (e.NewInstance is MSRSimulation && OptionsManagement.GetInstance.IsParaControl()))
			{
				try
				{
					BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).Close(false);
					BLED112_API.Instance(BLED112_API.InstanceType.Sensor).Close(false);
				}
				catch { }
			}
			else //simulation only
			{
				_ = Task.Run(async () =>
				{
					try
					{
						await Task.Delay(3000);
						BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).Open();
					}
					catch { }
				});
			}
		}

		private void NewInstance_MotorBrakeChanged(object sender, MotorBrakeEventArgs e)
		{

			// Only the last warning before the brake blocks produces a popup. Off the UI thread
			// the handler re-enters itself through the dispatcher so the popup is built on the UI
			// thread.
			if (e.State.IsLastBeforeBlock)
			{
				if (this.Dispatcher.Thread != Thread.CurrentThread)
				{
					this.Dispatcher.InvokeAsync(() => { NewInstance_MotorBrakeChanged(sender, e); });
					return;
				}
				else
				{
					SetShortPopup(GuiHelper.GetString("MotorBrakeWarning"), 60, false);
				}

			}
		}
		private async void Clipboard_ContentChanged(object sender, object e)
		{
			if(Clipboard.ContainsText())
			{
				string inputText = Clipboard.GetText();

#if LEGACY_VERSION // written for another version: AccountManager stands nowhere
				// Only clipboard text containing this marker is passed on; all other content is
				// ignored.
				if (inputText.Contains("ReadModuleData"))
				{
					await AccountManager.Instance.GetModuleDataFromClipboard(inputText);
				}
#endif
				
			}
		}

		private void MyMCU5OptionsSettings_ShowErrorPopup(object sender, MCU5OptionSettings.ShowErrorPopupEventArgs e)
		{
			SetShortPopup(e.errorText, 4);
		}
		private void MyServiceView_ShowMCU5Options(object sender, EventArgs e)
		{
			GuiState.TheInstance.CurrentState = State.MCU5Options;
		}

		private void MyPerturbationWarning_Accepted(object sender, EventArgs e)
		{
			if (this.Dispatcher.Thread != Thread.CurrentThread)
			{
				this.Dispatcher.InvokeAsync(() =>
				{
					MyPerturbationWarning_Accepted(sender, e);
				}, System.Windows.Threading.DispatcherPriority.Normal);
				return;
			}

			// The same pin unlocks perturbation and high-acceleration mode. MaxValue 9.999999E6 =
			// 9,999,999 admits pins of up to seven digits.
			MyEnterLockPinCode.HeaderString = GuiHelper.GetString(MyPerturbationWarning.isHighAccelMode ? "HighAccelerationPin" : "PerturbationPin");
			MyEnterLockPinCode.ResetInput();
			MyEnterLockPinCode.UnitString = "";
			MyEnterLockPinCode.ExpectedPassword = new string[] { OptionsManagement.PerturbationPin };
			MyEnterLockPinCode.CustomPWMode = Logic.PersonalisationSettings.CustomPWEnum.Pertrubation;
			MyEnterLockPinCode.IsPassword = true;
			MyEnterLockPinCode.MinValue = 0;
			MyEnterLockPinCode.MaxValue = 9.999999E6;
			// The warning is removed before the pin dialog is added, so the pin dialog is the last
			// popup and is the one that back acts on.
			RemovePopup(MyPerturbationWarning);
			AddPopup(MyEnterLockPinCode);
		}

		private void MyPerturbationWarning_AbortPerturbation(object sender, EventArgs e)
		{
			if (this.Dispatcher.Thread != Thread.CurrentThread)
			{
				this.Dispatcher.InvokeAsync(() =>
				{
					MyPerturbationWarning_AbortPerturbation(sender, e);
				}, System.Windows.Threading.DispatcherPriority.Normal);
				return;
			}

			RemovePopup(MyPerturbationWarning);
			// Aborting forbids both perturbation and high acceleration for the warning's ID,
			// whichever mode raised it.
			Perturbation.Instance.SetPerturbationState(Perturbation.PerturbationStateEnum.NotAllowed, this.MyPerturbationWarning.ID);
			Perturbation.Instance.SetHighAccelerationState(Perturbation.PerturbationStateEnum.NotAllowed, this.MyPerturbationWarning.ID);
		}

		private void GetInstance_ToSlowChanged(object sender, EventArgs e)
		{
			SetShortPopup(GuiHelper.GetString("SystemHeaveLoad"), (uint)(ClockGenerator.GetInstance.ShowToSlowPopup ? 0 : 1), true);
		}

		private void MyRun_ShowDebugPopup(object sender, ServiceDebugView.DebugEventArgs e)
		{
			SetShortPopup(e.MessageToShow, 3);
		}
		/// <summary>
		/// MCU will be unlocked
		/// Decide to what state to have a jump back to
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MCU5_UnlockDevice(object sender, EventArgs e)
		{
			if (this.Dispatcher.Thread != Thread.CurrentThread)
			{
				this.Dispatcher.InvokeAsync(() => { MCU5_UnlockDevice(sender, e); }, System.Windows.Threading.DispatcherPriority.Normal);
				return;
			}
			RemovePopup(MyLockScreen);
			MyRibbon.Visibility = Visibility.Visible;
			// OldState Unknown means no screen was shown before the lock, so the safety messages
			// come first. A paused profile left in Summary returns there; all other cases return
			// to the main menu.
			if (GuiState.TheInstance.OldState == State.Unset)
			{
				GuiState.TheInstance.CurrentState = State.InitialSafetyMessages;
			}
			else if (GuiState.TheInstance.OldState == State.Summary && RMControl.GetInstance.CurrentProfileState == ProfileState.Paused)
			{
				GuiState.TheInstance.CurrentState = State.Summary;
			}
			else
			{
				GuiState.TheInstance.CurrentState = State.MainMenu;
			}

		}



		private void Screenshot_Done(object sender, Screenshot.ScreenshotDoneEventArgs e)
		{
			if (e.ErroText != "")
			{
				SetShortPopup(e.ErroText, 2);
			}
			else
			{
				SetShortPopup(GuiHelper.GetString("ScreenshotDone") + " " + e.Path, 2);
			}

		}

		private void MyAllowPerturbation_Done(object sender, EventArgs e)
		{
			if (this.Dispatcher.Thread != Thread.CurrentThread)
			{
				this.Dispatcher.InvokeAsync(() => { MyAllowPerturbation_Done(sender, e); }, System.Windows.Threading.DispatcherPriority.Normal);
				return;
			}
			RemovePopup(MyAllowPerturbation);
		}

		private void Instance_ShowPopupMessageChanged(object sender, Logic.Control.MSR.Remote.MessageEventArgs e)
		{
			SetShortPopup(e.PopupMessageToShow, 4);
		}

		private void KeyboardSimulation_ShowMessageToUser(object sender, KeyboardSimulation.SimulationEventArgs e)
		{
			SetShortPopup(e.MessageToShow, 2);
		}

		private void MyWifiSettings_Done(object sender, EventArgs e)
		{
			GuiState.TheInstance.GoBack();
		}

		private void MyServiceView_ShowWifiSettings(object sender, EventArgs e)
		{
			GuiState.TheInstance.CurrentState = State.WIFISettings;
		}

		private void Instance_LogStateChanged(object sender, LogStateEventArgs e)
		{
			if (e.PopupMessageToShow != "")
			{
				SetShortPopup(e.PopupMessageToShow, 2);
			}
		}

		private void MainWindow_MSRInterface_FiUpdateAvailable(object sender, EventArgs e)
		{
			// This runs on the dispatcher; the await yields between 400 ms polls, so waiting for
			// the splash doesn't block the UI.
			this.Dispatcher.InvokeAsync(async () =>
			{
				while (MySplash.Visibility == Visibility.Visible)
				{
					await Task.Delay(400);
				}
				// The switch needs a known Fi version and is skipped if the update screen is
				// already active, so repeated events don't re-enter it.
				if (((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiBausteinVersion_160, typeof(OptionString))).Value != MSRInterface.N_A_String
				   && GuiState.TheInstance.CurrentState != State.SoftwareUpdate)
				{
					GuiState.TheInstance.CurrentState = State.SoftwareUpdate;
				}
			});
		}

		private void MainWindow_MSRInterface_SpeedLogChanged(object sender, SpeedLogEventArgs e)
		{

		}

		public void ShowOverandOut(string stack)
		{
			// This runs on the calling thread before the thread check, so it is called again when
			// the method re-enters on the UI thread; errors are ignored both times.
			try
			{
				MSRInterface.GetInstance.DisposeDevice(true);
			}
			catch (Exception)
			{
			}

			if (this.Dispatcher.Thread != Thread.CurrentThread)
			{
				this.Dispatcher.InvokeAsync(() => { ShowOverandOut(stack); }, System.Windows.Threading.DispatcherPriority.Normal);
				return;
			}
			else if (MainGrid != null && MyOverAndOut != null)
			{
				if (UltimateMainGrid.Children.Contains(MySplash))
				{
					UltimateMainGrid.Children.Remove(MySplash);
				}

				// All children are cleared so the error screen is the only content left in the
				// window.
				UltimateMainGrid.Children.Clear();
				MyOverAndOut.SetStackTrace(stack);
				UltimateMainGrid.Children.Add(MyOverAndOut);
			}
		}
	}
}
