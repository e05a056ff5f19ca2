/*
 * Drives the top ribbon of the WPF screen. It follows GUI state, profile state, errors and service
 * notes, heart-rate availability, the running-direction option, perturbation status and the owner
 * logo, and shows or hides its buttons, header icon and header text to match. The constructor
 * subscribes to the singletons of those areas and then calls each handler once, so the ribbon
 * starts in step with the current state. Handlers that may be raised off the UI thread re-post
 * themselves to the dispatcher before touching controls, and most paths end in
 * GuiState_GuiStateChanged, ActModeIconAndString or ActView, which share the visibility rules.
 * Touch points arrive through Release and CheckCameraClick and Menu keys through
 * ExternalKeysChanged; these hit-test visible controls and raise this control's events for the
 * host.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Screens.ProfileSelection;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
	/// <summary>
	/// Interaction logic for Ribbon.xaml
	/// </summary>
	public sealed partial class Ribbon : UserControl,IGuiDialog
	{
		/// <summary>
		/// Set by Expand. While it is false, UpdateRemoteControlIcon records the remote state
		/// without touching bRemote, and HandleLanguageChanged skips re-running Expand.
		/// </summary>
		private bool IsExpanded;
		/// <summary>
		/// Result of the last protocol scan in UpdateRemoteControlIcon, read again by Expand so
		/// bRemote can be shown later without scanning again.
		/// </summary>
		private bool RemoteControlActive;

		/// <summary>
		/// Kept as one instance because Release compares ScreenHeaderIcon.Background with this
		/// exact reference to tell an empty header icon from a mode icon; a newly created
		/// transparent brush would not match.
		/// </summary>
		private Brush MyTransparentBrush = new SolidColorBrush(Colors.Transparent);
		/// <summary>
		/// Foreground of the perturbation attention text when a perturbation may be ended or a
		/// perturbation profile is running; black is used otherwise.
		/// </summary>
		private Brush EndBrush = new SolidColorBrush(Color.FromArgb(255, 234, 99, 29));
		/// <summary>
		/// Mode-area background behind the back-to-run link on non-run screens; the light variant
		/// below is used on the Run screen itself.
		/// </summary>
		private Brush ModeBackground = new SolidColorBrush(Color.FromArgb(255, 203, 206, 208));
		private Brush ModeBackgroundLight = new SolidColorBrush(Color.FromArgb(255, 224, 227, 230));

		/// <summary>
		/// Each event is raised only from Release, CheckCameraClick or ExternalKeysChanged after a
		/// hit-test or key filter, leaving the reaction to subscribers.
		/// </summary>
		public event EventHandler ShowSettings;
		public event EventHandler ShowRunningDirectionChange;
		public event EventHandler ShowEnterWeight;
		public event EventHandler ShowErrors;
		public event EventHandler ShowExternalSettings;
		public event EventHandler ShowService;
		public event EventHandler ShowHelp;
		public event EventHandler GoBackToRun;
		public event EventHandler ShowHRSelection;
		public event EventHandler ModeClicked;
		public event EventHandler CameraClicked;
		public event EventHandler IDClicked;
		public event EventHandler GoBack;
		/// <summary>
		/// Each subscription is followed by a direct call with made-up arguments where the initial
		/// look depends on current state, so start-up and later changes go through the same handler
		/// code.
		/// </summary>
		public Ribbon()
		{
			InitializeComponent();

			// Make Direction Buttons available or not
			OptionsManagement.GetInstance.RunningDirectionChanged += (GetInstance_RunningDirectionChanged);
			// On a bicycle ergometer the direction button is collapsed here, and each later rule
			// that sets its visibility checks IsBicycleErgometer or the safety-message state
			// first.
			if (OptionsManagement.IsBicycleErgometer)
			{
				bRunningDirection.Visibility = Visibility.Collapsed;
			}

			// Make ScreenHeader Icon Transparent
			ScreenHeaderIcon.Background = MyTransparentBrush;

			// What to do if GUI State Changes
			GuiState.TheInstance.GuiStateChanged += new EventHandler<GuiStateChangedEventArgs>(GuiState_GuiStateChanged);

			//What to do if Error or Notes from service changes
			ErrorManagement.GetInstance.CurrentErrorsChanged += new EventHandler<EventArgs>(ErrorManagement_CurrentErrorsChanged);
			ErrorManagement.GetInstance.CurrentServiceNotesChanged += new EventHandler<EventArgs>(ErrorManagement_CurrentErrorsChanged);
			RMControl.ActiveInstanceChanged += new EventHandler<RMControl.EventArgsInstanceChanged>(RMControl_ActiveInstanceChanged);
			// A null old instance makes the handler only subscribe to the current controller,
			// since it unsubscribes only when OldInstance is set.
			RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(null, RMControl.GetInstance));

			// Handle Language Changes
			DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(HandleLanguageChanged);

			// External Keyboard changed
			MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
			// Old and new are the same instance here; removing a handler that was never added does
			// nothing, so this ends with exactly one subscription to ElevationSystemStateChanged.
			MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));

			//Update the language, so the texts can be translated
			HandleLanguageChanged(this, new EventArgs());

			// Back button visibility also depends on how many popups are open, so it is recomputed
			// whenever that count changes.
			MainWindow.PopupCountChanged += new EventHandler(MainWindow_PopupCountChanged);

			//Reset Ribbon
			Reset();
			// Once loaded the ribbon expands, which runs ActView and shows the settings and remote
			// icons.
			this.Loaded += Ribbon_Loaded;
			StackIcons.SizeChanged += StackIcons_SizeChanged;

			// When available changed, act
			HeartRateManager.Instance.HeartRateAvailibilityChanged += Instance_HeartRateAvailibilityChanged;
			// Called once so bSelectHR starts with the enabled or disabled image that matches
			// current availability.
			Instance_HeartRateAvailibilityChanged(this, new EventArgs());

			((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockRunningDirectionChange_150, typeof(OptionBool))).ValueChanged += LockRunningDirection_ValueChanged;
			// Syncs the direction images, direction text and direction button to the lock option
			// at start-up.
			LockRunningDirection_ValueChanged(this, new EventArgs());


			//Own Logo
			if (System.IO.File.Exists(PersonalisationSettings.PathOwnerLogo))
			{
				// Only tried when the logo file exists; otherwise Logo keeps its initial source.
				try
				{
					BitmapImage bitmap = new BitmapImage();
					bitmap.BeginInit();
					// OnLoad reads the whole image during EndInit, so the bitmap no longer needs
					// the stream afterwards, and Freeze makes it immutable so it can be used
					// across threads.
					bitmap.CacheOption = BitmapCacheOption.OnLoad;
					bitmap.StreamSource = PersonalisationSettings.GetOwnerLogoStream;
					bitmap.EndInit();
					bitmap.Freeze();
					Logo.Source = bitmap;
					this.UpdateLayout();
				}
				catch (Exception)
				{
					// An unreadable logo leaves the logo with its previous image.
				}
			}
			//Register for changes
			PersonalisationSettings.LogoChanged += new EventHandler(Personalisation_LogoChanged);
			// Both handlers check the calling thread and re-post to the dispatcher themselves.
			PersonalisationSettings.ClearLogo += new EventHandler(Personalisation_ClearLogo);

			// React on opening the editor
			SelectProfile.EditorVisibleChanged += SelectProfile_EditorVisibleChanged;

			// perturbation: respond to changes about activation
			Perturbation.Instance.IsRunningChanged += Instance_IsRunningChanged;
			// High-acceleration changes share the perturbation handler, which reads both states on
			// every call anyway.
			Perturbation.Instance.PerturbationStateChanged += Instance_PerturbationStateChanged;
			Perturbation.Instance.HighAccelerationStateChanged += Instance_PerturbationStateChanged;
		}

		/// <summary>
		/// Sets the attention text: if either perturbation or high acceleration is Allowed, it
		/// shows the matching end text in EndBrush with the attention icon, otherwise the start
		/// text in black with the icon hidden. The HighAcceleration special profile selects the
		/// high-acceleration wording. The event arguments are not read; the states are queried
		/// inside the dispatched action, so it shows the state current when it runs.
		/// </summary>
		private void Instance_PerturbationStateChanged(object sender, Perturbation.PerturbationStateEventArgs e)
		{
			Dispatcher.InvokeAsync(() =>
			{
				var isHigh = RMControl.GetInstance.CurrentProfile != null && RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.HighAcceleration;
				if (Perturbation.Instance.GetPerturbationState() == Perturbation.PerturbationStateEnum.Allowed || Perturbation.Instance.GetHighAccelerationState() == Perturbation.PerturbationStateEnum.Allowed)
				{
					AttentionPerturbation.Text = GuiHelper.GetString(isHigh ? "EndHighAccelerationAttention" : "EndPerturbationAttention");
					AttentionPerturbation.Foreground = EndBrush;
					AttentionIcon.Visibility = Visibility.Visible;
				}
				else
				{
					AttentionPerturbation.Text = GuiHelper.GetString(isHigh ? "StartAccelerationAttention" : "StartPerturbationAttention");
					AttentionPerturbation.Foreground = Brushes.Black;
					AttentionIcon.Visibility = Visibility.Hidden;
				}
			});
		}

		/// <summary>
		/// While a perturbation profile runs, shows the running text; otherwise falls back to the
		/// same allowed/start choice as the state handler, without changing the attention icon.
		/// isHigh is read on the calling thread before dispatching. HandleLanguageChanged and
		/// ActModeIconAndString also call it to refresh the text.
		/// </summary>
		private void Instance_IsRunningChanged(bool isRunning)
		{
			var isHigh = RMControl.GetInstance.CurrentProfile != null && RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.HighAcceleration;
			Dispatcher.InvokeAsync(() =>
			{
				if (isRunning)
				{
					AttentionPerturbation.Text = GuiHelper.GetString("PerturbationProfileRunning");
					AttentionPerturbation.Foreground = EndBrush;
				}
				else
				{
					if (Perturbation.Instance.GetPerturbationState() == Perturbation.PerturbationStateEnum.Allowed || Perturbation.Instance.GetHighAccelerationState() == Perturbation.PerturbationStateEnum.Allowed)
					{
						AttentionPerturbation.Text = GuiHelper.GetString(isHigh ? "EndHighAccelerationAttention" : "EndPerturbationAttention");
						AttentionPerturbation.Foreground = EndBrush;
					}
					else
					{
						AttentionPerturbation.Text = GuiHelper.GetString(isHigh ? "StartAccelerationAttention" : "StartPerturbationAttention");
						AttentionPerturbation.Foreground = Brushes.Black;
					}
				}
			});
		}

		/// <summary>
		/// Moves the three profile subscriptions from the replaced controller to the new one, so
		/// the ribbon follows only the active instance; NewInstance is expected to be set.
		/// </summary>
		private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
		{
			if (e.OldInstance != null)
			{
				e.OldInstance.CurrentProfileStateChanged -= RMControl_CurrentProfileStateChanged;
				e.OldInstance.ProfileStepChanged -= GetInstance_ProfileStepChanged;
				e.OldInstance.IsInCoolDownChanged -= GetInstance_IsInCoolDownChanged;
			}
			e.NewInstance.CurrentProfileStateChanged += RMControl_CurrentProfileStateChanged;
			e.NewInstance.ProfileStepChanged += GetInstance_ProfileStepChanged;
			e.NewInstance.IsInCoolDownChanged += GetInstance_IsInCoolDownChanged;
		}


		/// <summary>
		/// Moves the elevation-state subscription to the new interface. OldInstance is unsubscribed
		/// directly, so callers pass an instance for it; the constructor passes the current one as
		/// both old and new.
		/// </summary>
		private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
		{
			e.OldInstance.ElevationSystemStateChanged -= MSRInterface_ElevationSystemStateChanged;

			e.NewInstance.ElevationSystemStateChanged += MSRInterface_ElevationSystemStateChanged;
		}

		/// <summary>
		/// On Run the back button collapses once the last popup closes. With a popup open on Run
		/// the first test passes, since Run is not in its exclusion list, so the button is visible;
		/// MainMenu shows it only while a popup is open. Hidden rather than Collapsed keeps its
		/// layout slot in the other excluded states.
		/// </summary>
		private void MainWindow_PopupCountChanged(object sender, EventArgs e)
		{
			if (GuiState.TheInstance.CurrentState == State.Run && MainWindow.PopupCount() == 0)
			{
				ButtonBack.Visibility = Visibility.Collapsed;
			}
			else
			{
				ButtonBack.Visibility = GuiState.TheInstance.CurrentState != State.TreadmillLocked
										&& GuiState.TheInstance.CurrentState != State.EmergencyStop
										&& GuiState.TheInstance.CurrentState != State.MainMenu
										&& GuiState.TheInstance.CurrentState != State.InitialSafetyMessages
				? Visibility.Visible
				: (GuiState.TheInstance.CurrentState == State.MainMenu && MainWindow.PopupCount() > 0 && GuiState.TheInstance.CurrentState != State.EmergencyStop)
					? Visibility.Visible
					: Visibility.Hidden;
			}
		}

		/// <summary>
		/// Same direction rule as in GuiState_GuiStateChanged: collapsed on bicycle ergometers,
		/// while the profile state is anything but Stopped, or while the profile editor is open on
		/// the profile selection screen; otherwise the lock option decides.
		/// </summary>
		private void SelectProfile_EditorVisibleChanged(object sender, EventArgs e)
		{
			if (OptionsManagement.IsBicycleErgometer
				|| BasicControl.GetInstance.CurrentProfileState != ProfileState.Stopped
				|| (GuiState.TheInstance.CurrentState == State.ProfileSelection && SelectProfile.EditorVisible))
			{
				bRunningDirection.Visibility = Visibility.Collapsed;
			}
			else
			{
				bRunningDirection.Visibility =
					((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockRunningDirectionChange_150, typeof(OptionBool))).Value
						? Visibility.Collapsed
						: Visibility.Visible;
			}
		}


		/// <summary>
		/// Declared async void so the re-posted call can be awaited; on the dispatcher thread it
		/// puts back the built-in logo from the application resources.
		/// </summary>
		private async void Personalisation_ClearLogo(object sender, EventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				await Dispatcher.InvokeAsync(() => this.Personalisation_ClearLogo(sender, e), System.Windows.Threading.DispatcherPriority.Normal);
			}
			else
			{
				Logo.Source = new BitmapImage(new Uri(@"pack://application:,,,/Files/quasano_logo small.jpg"));
			}
		}

		/// <summary>
		/// Reloads the owner logo when the settings change; a null path restores the built-in logo
		/// instead.
		/// </summary>
		private void Personalisation_LogoChanged(object sender, EventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(() => this.Personalisation_LogoChanged(sender, e), System.Windows.Threading.DispatcherPriority.Normal);
			}
			else
			{
				if (PersonalisationSettings.PathOwnerLogo == null)
				{
					Logo.Source = new BitmapImage(new Uri(@"pack://application:,,,/Files/quasano_logo small.jpg"));
				}
				else
				{
					try
					{
						BitmapImage bitmap = new BitmapImage();
						bitmap.BeginInit();
						bitmap.CacheOption = BitmapCacheOption.OnLoad;
						bitmap.StreamSource = PersonalisationSettings.GetOwnerLogoStream;
						bitmap.EndInit();
						bitmap.Freeze();
						Logo.Source = bitmap;
						this.UpdateLayout();
					}
					catch (Exception)
					{
						// A logo that fails to load is deleted, so the File.Exists check in the
						// constructor skips it at the next start; Logo keeps its current image and
						// any error from the delete is ignored.
						try
						{
							System.IO.File.Delete(PersonalisationSettings.PathOwnerLogo);
						}
						catch (Exception) { }
					}
				}
			}
		}

		/// <summary>
		/// Cool-down changes may come from another thread, so the header refresh is posted to the
		/// dispatcher in that case.
		/// </summary>
		private void GetInstance_IsInCoolDownChanged(object sender, EventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(ActModeIconAndString, System.Windows.Threading.DispatcherPriority.Normal);
			}
			else
			{
				ActModeIconAndString();
			}
		}

		private void GetInstance_ProfileStepChanged(object sender, EventArgs e)
		{
			// Step changes refresh the header only while cooling down; in other phases they leave
			// the ribbon as it is.
			if (BasicControl.GetInstance.IsInCoolDown)
			{
				ActModeIconAndString();
			}
		}

		/// <summary>
		/// Re-posts itself when needed, then refreshes the direction images and text and, except on
		/// bicycle ergometers, collapses the direction button while the lock option is true.
		/// </summary>
		private void LockRunningDirection_ValueChanged(object sender, EventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(() => this.LockRunningDirection_ValueChanged(sender, e), System.Windows.Threading.DispatcherPriority.Normal);
			}
			else
			{
				GetInstance_RunningDirectionChanged(this, new EventArgs());
				if (!OptionsManagement.IsBicycleErgometer)
				{
					// Making Direction Button available or not...
					bRunningDirection.Visibility = ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockRunningDirectionChange_150, typeof(OptionBool))).Value ? Visibility.Collapsed : Visibility.Visible;
				}
			}
		}

		private void GetInstance_RunningDirectionChanged(object sender, EventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(() => this.GetInstance_RunningDirectionChanged(sender, e), System.Windows.Threading.DispatcherPriority.Normal);
			}
			else
			{
				// Each arrow takes an active or inactive brush from the control's resources:
				// forward uses RDFWA with RDBWI, backward uses RDFWI with RDBWA.
				rbImageForward.Background = (ImageBrush)Resources[OptionsManagement.GetInstance.RunningDirectionIsForward ? "RDFWA" : "RDFWI"];
				rbImageBackward.Background = (ImageBrush)Resources[OptionsManagement.GetInstance.RunningDirectionIsForward ? "RDBWI" : "RDBWA"];
				rbTextDirection.Text = OptionsManagement.GetInstance.RunningDirectionIsForward ? GuiHelper.GetString("ForwardCharacter") : GuiHelper.GetString("BackwardCharacter");
			}
		}

		private void Instance_HeartRateAvailibilityChanged(object sender, EventArgs e)
		{
			// Switch Heart Selection on and off
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(() => this.Instance_HeartRateAvailibilityChanged(sender, e), System.Windows.Threading.DispatcherPriority.Normal);
			}
			else
			{
				// The heart-rate button stays visible either way; Release tells enabled from
				// disabled by comparing this background with the SelectHREnabled resource.
				bSelectHR.Background = HeartRateManager.Instance.IsHeartRateFunctionAvailable ? (ImageBrush)Resources["SelectHREnabled"] : (ImageBrush)Resources["SelectHRDisabled"];
			}
		}

		private void StackIcons_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Caps the header width by what GridRight leaves; for example, with GridRight 300 wide
			// the cap is 1280 - 300 - 30 - 79 - 100 = 771. The event arguments are not read, so
			// HandleLanguageChanged can pass null.
			ScreenHeader.MaxWidth = 1280 - GridRight.ActualWidth - 30 - 79 - 100;
		}

		/// <summary>
		/// Elevation-system changes only trigger a rebuild of the button set through ActView on the
		/// dispatcher thread.
		/// </summary>
		private void MSRInterface_ElevationSystemStateChanged(object sender, ElevationSystemStateChangedEventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(() => this.ActView(), System.Windows.Threading.DispatcherPriority.Normal);
			}
			else
			{
				ActView();
			}
		}

		private void Ribbon_Loaded(object sender, RoutedEventArgs e)
		{
			Expand();
		}

		/// <summary>
		/// Scans the RS232 interface settings for the first one whose protocol type is exactly
		/// RemoteKeyboardImplementation (a subclass would not match) and takes its IsActive; the
		/// scan stops at that first match even when it is inactive. The flag is always stored for
		/// Expand, while the icon itself changes only when the ribbon is expanded.
		/// </summary>
		public void UpdateRemoteControlIcon()
		{
			// Look for remote control protocol
			RemoteControlActive = false;
			foreach (InterfaceSettings s in ProtocolManagement.Instance.GetCurrentRS232InterfaceSettings)
			{
				if (s.CurrentProtocol != null && s.CurrentProtocol.GetType().Equals(typeof(RemoteKeyboardImplementation)))
				{
					if (s.IsActive)
					{
						RemoteControlActive = true;
					}
					break;
				}
			}

			//Update GUI
			Dispatcher.InvokeAsync(() =>
			{
				//Only visible when expanded
				if (IsExpanded)
				{
					bRemote.Visibility = RemoteControlActive ? Visibility.Visible : Visibility.Collapsed;
				}
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}

		/// <summary>
		/// Refreshes every language-dependent text by replaying the GUI state handler with
		/// State.Unset as the old state; only NewState is read there, so the header, back text and
		/// visibilities are rewritten for the current screen. It then resizes the header, refreshes
		/// the perturbation text and re-runs Expand when expanded.
		/// </summary>
		public void HandleLanguageChanged(object sender, EventArgs e)
		{
			BackText.Text = GuiHelper.GetString("BackButton");
			Warnings2.Text = GuiHelper.GetString("Warnings2");
			DisplayOptionsManagement.GetInstance.WeightUnitChanged += new EventHandler<EventArgs>(DisplayOptions_WeightUnitChanged);
			//Update GuiStateBecause some texts might have changed
			this.GuiState_GuiStateChanged(this, new GuiStateChangedEventArgs(State.Unset, GuiState.TheInstance.CurrentState));
			rbTextDirection.Text = OptionsManagement.GetInstance.RunningDirectionIsForward ? GuiHelper.GetString("ForwardCharacter") : GuiHelper.GetString("BackwardCharacter");

			//Weight
			LabelWeightUnit.Text = WeightValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);

			//Sizing
			StackIcons_SizeChanged(this, null);
			// Re-reads the run state so the attention text appears in the new language.
			Instance_IsRunningChanged(Perturbation.Instance.IsRunning());
			if (IsExpanded)
			{
				Expand();
			}
		}

		private void DisplayOptions_WeightUnitChanged(object sender, EventArgs e)
		{
			LabelWeightUnit.Text = WeightValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
		}
		/// <summary>
		/// Re-posts with null sender and arguments, which the method does not read; on the UI
		/// thread it applies the profile-dependent parts and then rebuilds the button set.
		/// </summary>
		private void RMControl_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(() => RMControl_CurrentProfileStateChanged(null, null), System.Windows.Threading.DispatcherPriority.Normal);
			}
			else
			{
				DoProfileStateChanged();
				ActView();
			}
		}

		/// <summary>
		/// Applies what depends on profile state: a finished profile clears the header icon, mode
		/// background, back text and perturbation info; the external settings grid is collapsed on
		/// every call; the direction button follows the usual rule. The mode icon is redrawn only
		/// on the Run, Summary and EmergencyStop screens.
		/// </summary>
		private void DoProfileStateChanged()
		{
			//React on change
			if (BasicControl.GetInstance.CurrentProfileIsFinished)
			{
				//Finished profile
				ScreenHeaderIcon.Background = MyTransparentBrush;
				BorderMode.Background = null;
				BackText.Visibility = Visibility.Collapsed;
				BackText.Width = 49;
				PerturbationInfo.Visibility = Visibility.Collapsed;
			}

			bExternalSettingsGrid.Visibility = Visibility.Collapsed;
			// Direction button only available if standing by
			if (BasicControl.GetInstance.CurrentProfileState != ProfileState.Stopped 
				|| OptionsManagement.IsBicycleErgometer)
			{
				bRunningDirection.Visibility = Visibility.Collapsed;
			}
			else
			{
				// Making Direction Button available or not...
				bRunningDirection.Visibility = ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockRunningDirectionChange_150, typeof(OptionBool))).Value ? Visibility.Collapsed : Visibility.Visible;
			}

			//Check if we need to update the mode icon
			if (GuiState.TheInstance.CurrentState == State.Run
				|| GuiState.TheInstance.CurrentState == State.Summary
				|| GuiState.TheInstance.CurrentState == State.EmergencyStop)
			{
				// Off the dispatcher thread on these screens the method is re-posted and returns
				// before the icon update.
				if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
				{
					Dispatcher.InvokeAsync(() => DoProfileStateChanged(), System.Windows.Threading.DispatcherPriority.Normal);
					return;
				}
			}

			//Change icon of ribbon
			if (GuiState.TheInstance.CurrentState == State.Run
				|| GuiState.TheInstance.CurrentState == State.Summary
				|| GuiState.TheInstance.CurrentState == State.EmergencyStop)
			{
				ActModeIconAndString();
			}

		}

		private void ErrorManagement_CurrentErrorsChanged(object sender, EventArgs e)
		{
			// Error and service-note changes both land here; ActView rebuilds the codes on the UI
			// thread.
			this.Dispatcher.InvokeAsync(ActView, System.Windows.Threading.DispatcherPriority.Normal);
		}

		private void GuiState_InteractionTimedout(object sender, EventArgs e)
		{
			this.Dispatcher.InvokeAsync(Reduce, System.Windows.Threading.DispatcherPriority.Normal);
		}
		/// <summary>
		/// Central refresh on a screen change: back and home buttons, the back-to-run header, the
		/// direction button, the per-screen header icon and text, and last ActView.
		/// </summary>
		private void GuiState_GuiStateChanged(object sender, GuiStateChangedEventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(() => GuiState_GuiStateChanged(sender, e), System.Windows.Threading.DispatcherPriority.Normal);
				return;
			}

			// Back is hidden on Run, EmergencyStop, TreadmillLocked, MainMenu and
			// InitialSafetyMessages, except MainMenu with a popup open: MainMenu with one popup
			// gives Visible, MainMenu with none gives Hidden.
			ButtonBack.Visibility = e.NewState != State.Run
									&& e.NewState != State.EmergencyStop
									&& e.NewState != State.TreadmillLocked
									&& e.NewState != State.MainMenu
									&& e.NewState != State.InitialSafetyMessages
				? Visibility.Visible
				: e.NewState == State.MainMenu && MainWindow.PopupCount() > 0 && e.NewState != State.EmergencyStop
					? Visibility.Visible
					: Visibility.Hidden;
			// Home is hidden only on the initial safety messages and during an emergency stop.
			ButtonHome.Visibility = e.NewState != State.InitialSafetyMessages && e.NewState != State.EmergencyStop ? Visibility.Visible : Visibility.Hidden;

			//During run: show back to run
			if (e.NewState != State.QuickSettings
				&& e.NewState != State.EmergencyStop
				&& e.NewState != State.Shutdown
				&& e.NewState != State.Run
				&& e.NewState != State.Summary
				&& BasicControl.GetInstance.CurrentProfileState != ProfileState.Stopped
				&& !BasicControl.GetInstance.CurrentProfileIsFinished)
			{
				BorderMode.Background = ModeBackground;
				ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushBackToRun"];
				// The wider BackText holds the joined back-to-mode text; the width of 49 is
				// restored wherever the link is dropped.
				BackText.Width = 220;
				BackText.Text = GuiHelper.GetString("BackButton") + " " + GuiHelper.GetString("to") + " " + RMControl.GetInstance.CurrentModeString;
				BackText.Visibility = Visibility.Visible;
				ScreenHeader.Text = "";
				return;
			}
			else
			{
				// Hide icon and back button
				BorderMode.Background = e.NewState == State.Run ? ModeBackgroundLight : null;
				BackText.Visibility = Visibility.Collapsed;
				BackText.Width = 49;
			}
			// Show or hide Notes
			if (!GuiState.TheInstance.InitialSafetyMessageAccepted)
			{
				// initla screen: hide
				bRunningDirection.Visibility = Visibility.Collapsed;

				//Open remote settings if accidentally enabled
				bExpand.Visibility = Visibility.Collapsed;
				bRemote.Visibility = Visibility.Collapsed;
				bSettings.Visibility = Visibility.Visible;

				bHelp.Visibility = bSelectHR.Visibility = EnterWeight.Visibility = LabelWeightUnit.Visibility = bWeight.Visibility = Visibility.Collapsed;
			}
			else
			if (OptionsManagement.IsBicycleErgometer
				|| BasicControl.GetInstance.CurrentProfileState != ProfileState.Stopped
				|| (e.NewState == State.ProfileSelection && SelectProfile.EditorVisible))
			{
				// Making Direction Button available or not...
				bRunningDirection.Visibility = Visibility.Collapsed;
			}
			else
			{
				// Making Direction Button available or not...
				bRunningDirection.Visibility = ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockRunningDirectionChange_150, typeof(OptionBool))).Value ? Visibility.Collapsed : Visibility.Visible;
			}


			// Handle by screen
			switch (e.NewState)
			{
				// Only the settings button stays usable on the initial safety screen, with an
				// empty header.
				case State.InitialSafetyMessages:
					{
						bExpand.Visibility = Visibility.Collapsed;
						bRemote.Visibility = Visibility.Collapsed;
						bSettings.Visibility = Visibility.Visible;

						bHelp.Visibility = bSelectHR.Visibility = EnterWeight.Visibility = LabelWeightUnit.Visibility = bWeight.Visibility = Visibility.Collapsed;
						ScreenHeader.Text = "";
						ScreenHeaderIcon.Background = MyTransparentBrush;
					}
					break;
				case State.MainMenu:
					{
						ScreenHeader.Text = "";
						ScreenHeaderIcon.Background = MyTransparentBrush;
					}
					break;
				case State.FTMSSettings:
					{
						// This header text is a literal, so a language change leaves it as is.
						ScreenHeader.Text = "FTMS";
						ScreenHeaderIcon.Background = MyTransparentBrush;
					}
					break;
				case State.Run:
					{
						//Header handled by method wich determines the mode icon
						ActModeIconAndString();
					}
					break;

				case State.CardioSelection:
					{
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushCardio"];
						ScreenHeader.Text = GuiHelper.GetString("CardioHeader");
					}
					break;
				case State.ExternalProtocolSettings:
					{
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushExternalProtocolSettings"];
						ScreenHeader.Text = GuiHelper.GetString("ExternalProtocolSettings");
					}
					break;
				case State.ProfileSelection:
					{
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushProfile"];
						ScreenHeader.Text = GuiHelper.GetString("ProfileSelection");
					}
					break;
				case State.QuickSettings:
					{
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushSettings"];
						ScreenHeader.Text = GuiHelper.GetString("Settings");
					}
					break;
				case State.ServiceView:
					{
						ScreenHeader.Text = GuiHelper.GetString("ServiceQuickSetting");
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushSettings"];
					}
					break;
				case State.WIFISettings:
					{
						ScreenHeader.Text = GuiHelper.GetString("WifiSettings");
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushOptions"];
					}
					break;
				case State.SoftwareUpdate:
					{
						ScreenHeader.Text = GuiHelper.GetString("SoftwareUpdate");
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushUpdate"];
					}
					break;
				case State.ShutdownPopup:
					{
						ScreenHeader.Text = GuiHelper.GetString("Shutdown");
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushOptions"];
					}
					break;
				case State.Personalisation:
					{
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushOptions"];
						ScreenHeader.Text = GuiHelper.GetString("Personalisation");
					}
					break;
				case State.HydraulicOptions:
					{
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushOptions"];
						ScreenHeader.Text = GuiHelper.GetString("HydraulicOptions");
					}
					break;
				case State.MCU5Options:
					{
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushOptions"];
						ScreenHeader.Text = GuiHelper.GetString("MCU5Options");
					}
					break;
				case State.SelectSelfChecks:
					{
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushOptions"];
						ScreenHeader.Text = GuiHelper.GetString("SelectSelfCheck");
					}
					break;
				case State.Options:
					{
						ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushOptions"];
						ScreenHeader.Text = GuiHelper.GetString("Options");
					}
					break;
				case State.Summary:
					{
						// Summary shows the quick-start icon for the machine type rather than a
						// mode icon.
						if (OptionsManagement.IsBicycleErgometer)
						{
							ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushQuickStartBE"];
						}
						else
						{
							ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushQuickStart"];
						}
						ScreenHeader.Text = GuiHelper.GetString("Summary");
					}
					break;
				// Screens without a case keep the header icon and text of the previous screen.
				default:
					break;
			}
			// ActView runs last, so its emergency-stop and safety-message rules override the
			// visibilities set above.
			ActView();
		}

		/// <summary>
		/// Updates the header from the running mode, then the perturbation info, which is set on
		/// any screen.
		/// </summary>
		private void ActModeIconAndString()
		{
			if (GuiState.TheInstance.CurrentState == State.Run)
			{

				//Header
				ScreenHeaderIcon.Background = MyTransparentBrush;
				// Cool-down takes precedence with a fixed icon and an untranslated text, and the
				// return skips the perturbation info update below.
				if (BasicControl.GetInstance.IsInCoolDown)
				{
					// always show cool down
					ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushCoolDown"];
					ScreenHeader.Text = "Cool down";
					return;
				}
				else
				{
					// Modes without a case keep the transparent icon set above, though the mode
					// string is still shown.
					switch (BasicControl.GetInstance.CurrentMode)
					{
						case ProfileMode.Quickstart:
							if (OptionsManagement.IsBicycleErgometer)
							{
								ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushQuickStartBE"];
							}
							else
							{
								ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushQuickStart"];
							}
							break;
						case ProfileMode.PowerBE:
							ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushPower"];
							break;
						case ProfileMode.TorqueBE:
							ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushTorque"];
							break;
						case ProfileMode.Profile:
							ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushProfile"];
							break;
						case ProfileMode.Cardio:
							ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushCardio"];
							break;
						case ProfileMode.Extern:
							ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushExtern"];
							break;
						case ProfileMode.Test:
							ScreenHeaderIcon.Background = (ImageBrush)Resources["BrushTest"];
							break;
					}
					ScreenHeader.Text = BasicControl.GetInstance.CurrentModeString;
					//If profile, add name
					if (BasicControl.GetInstance.CurrentProfile != null
						&& (BasicControl.GetInstance.CurrentMode == ProfileMode.Profile
						|| BasicControl.GetInstance.CurrentMode == ProfileMode.Test)
						)
					{
						// The profile name is looked up by the code of the current language; if
						// the profile has no name for it, nothing is appended after the space.
						string tecode = DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.GetInstance.CurrentLanguage);
						ScreenHeader.Text += " " + (BasicControl.GetInstance.CurrentProfile.Name.ContainsKey(tecode) ? BasicControl.GetInstance.CurrentProfile.Name[tecode] : "");
					}
				}
			}

			// Perturbation info is shown only while a Perturbation or HighAcceleration profile is
			// in the Running state.
			if (BasicControl.GetInstance.CurrentProfile != null
				&& (BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation
					|| BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.HighAcceleration)
				&& BasicControl.GetInstance.CurrentProfileState == ProfileState.Running)
			{
				PerturbationInfo.Visibility = Visibility.Visible;
				Instance_IsRunningChanged(Perturbation.Instance.IsRunning());
			}
			else
			{
				PerturbationInfo.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Only Menu key releases count; presses are ignored. A release switches to Run when a
		/// profile is running on another screen, or raises ModeClicked when already on Run.
		/// </summary>
		public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
		{
			//Filter upon current state
			if (GuiState.TheInstance.CurrentState == State.EmergencyStop 
				|| GuiState.TheInstance.ActivePopup == Popup.SelectHRSource		// selectHR: escape only leaves HRSelection but doesn't lead to Run
				)
			{
				return;
			}
				
			foreach (var change in er.ChangedKeys)
			{
				if (change.Key == KeyboardKey.Menu)
				{
					//Treat up as a down
					if (change.IsDown == false)
					{
						if (GuiState.TheInstance.CurrentState != State.Run
						    && BasicControl.GetInstance.CurrentProfileState == ProfileState.Running)
						{
							GuiState.TheInstance.CurrentState = State.Run;
						}
						else if (GuiState.TheInstance.CurrentState == State.Run
						         && ModeClicked != null)
						{
							ModeClicked(this, new EventArgs());
						}
					}
				}
			}
		}

		public void Press(Point p)
		{
		}

		/// <summary>
		/// Hit-tests only the camera button; returns true whenever the point is on it and it is
		/// visible, even if CameraClicked has no subscriber.
		/// </summary>
		public bool CheckCameraClick(Point p)
		{
			if (GuiHelper.IsPointInControl(p, bCamera) && bCamera.Visibility == Visibility.Visible)
			{
				if (CameraClicked != null)
				{
					CameraClicked(this, new EventArgs());
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Handles a touch release by hit-testing controls in a fixed order, and the first visible
		/// match wins: home, back, then the direction button or settings, then the rest. Because
		/// most checks are else-if branches, a match whose event has no subscriber ends the search
		/// without doing anything.
		/// </summary>
		public void Release(Point p)
		{
			//HomeButton
			if (GuiHelper.IsPointInControl(p, ButtonHome) && ButtonHome.Visibility == Visibility.Visible)
			{
				//Safelock
				if (MainWindow.GoingHomeDisabled())
				{
					return;
				}

				if (GuiState.TheInstance.CurrentState == State.EmergencyStop)
				{
					return;
				}
				// Support for leaving summary
				if (GuiState.TheInstance.CurrentState == State.Summary)
				{
					// On Summary, Home restores the chart view and stops the profile without
					// setting a new GUI state here.
					Screens.Run.GetChart().RestoreVisualState();
					//End RMControl
					BasicControl.GetInstance.StopProfile();
					return;
				}

				if (GuiState.TheInstance.CurrentState == State.Options)
				{
					GuiState.TheInstance.CurrentState = State.MainMenu;
				}
				else
				{
					GuiState.TheInstance.CurrentState = State.MainMenu;
				}

				return;
			}

			//BackButton
			if (GuiHelper.IsPointInControl(p, ButtonBack) && ButtonBack.Visibility == Visibility.Visible)
			{
				//Safelock handled by screen
				if (GuiState.TheInstance.CurrentState == State.EmergencyStop)
				{
					return;
				}
				GoBack?.Invoke(this, EventArgs.Empty);
				return;
			}

			// Change Running Direction
			if (GuiHelper.IsPointInControl(p, bRunningDirection) && bRunningDirection.Visibility == Visibility.Visible)
			{
				if (ShowRunningDirectionChange != null)
				{
					ShowRunningDirectionChange(this, new EventArgs());
					return;
				}
			}

			//Settings
			else if (GuiHelper.IsPointInControl(p, bSettings) && bSettings.Visibility == Visibility.Visible)
			{
				if (ShowSettings != null)
				{
					ShowSettings(this, new EventArgs());
					return;
				}
			}
			else
			{
				//Take Snapshot
				if (GuiHelper.IsPointInControl(p, bCamera) && bCamera.Visibility == Visibility.Visible)
				{
					CameraClicked?.Invoke(this, new EventArgs());
					return;
				}

				//ID
				if (GuiHelper.IsPointInControl(p, bID) && bID.Visibility == Visibility.Visible)
				{
					IDClicked?.Invoke(this, new EventArgs());
					return;
				}

				//HR selection
				if (GuiHelper.IsPointInControl(p, bSelectHR) && bSelectHR.Visibility == Visibility.Visible)
				{
					// Heart-rate availability is read back from the button background, which
					// Instance_HeartRateAvailibilityChanged sets from the same two resources.
					if ((ImageBrush)bSelectHR.Background == (ImageBrush)Resources["SelectHREnabled"])
					{
						if (ShowHRSelection != null)
						{
							ShowHRSelection(this, new EventArgs());
							return;
						}
					}
					else
					{
						// Without heart rate, a popup message explains why, with a different text
						// when the interface is the simulation.
						MainWindow.AddPopupMessage(GuiHelper.GetString(MSRInterface.GetInstance is MSRSimulation ? "NoDigitalHRonSimulator" : "HRNotAvailableInsertUSB"), 4, false, false);
						return;
					}
				}
				//Weight
				else if ((GuiHelper.IsPointInControl(p, bWeight) && bWeight.Visibility == Visibility.Visible
					|| (GuiHelper.IsPointInControl(p, EnterWeight) && EnterWeight.Visibility == Visibility.Visible)))
				{
					if (ShowEnterWeight != null)
					{
						ShowEnterWeight(this, new EventArgs());
						return;
					}
				}

				//Errors
				else if (GuiHelper.IsPointInControl(p, bErrorsNotes) && bErrorsNotes.Visibility == Visibility.Visible)
				{
					if (ShowErrors != null)
					{
						ShowErrors(this, new EventArgs());
						return;
					}
				}
				else if (GuiHelper.IsPointInControl(p, bErrors) && bErrors.Visibility == Visibility.Visible)
				{
					if (ShowErrors != null)
					{
						ShowErrors(this, new EventArgs());
						return;
					}
				}
				else if (GuiHelper.IsPointInControl(p, ErrorCodes) && ErrorCodes.Text.Length > 0)
				{
					if (ShowErrors != null)
					{
						ShowErrors(this, new EventArgs());
						return;
					}
				}
				//Service
				else if (GuiHelper.IsPointInControl(p, ServiceCodes) && ServiceCodes.Text.Length > 0)
				{
					if (ShowService != null)
					{
						ShowService.Invoke(this, new EventArgs());
						return;
					}

				}

				//Help
				else if (GuiHelper.IsPointInControl(p, bHelp) && bHelp.Visibility == Visibility.Visible)
				{
					if (ShowHelp != null)
					{
						ShowHelp(this, new EventArgs());
						return;
					}
				}

				//External Settings
				else if (GuiHelper.IsPointInControl(p, bExternalSettings) && bExternalSettings.Visibility == Visibility.Visible && bExternalSettings.InitDone)
				{
					if (ShowExternalSettings != null)
					{
						ShowExternalSettings(this, new EventArgs());
						return;
					}
				}
				else if (GuiHelper.IsPointInControl(p, bRemote) && bRemote.Visibility == Visibility.Visible)
				{
					if (ShowExternalSettings != null)
					{
						ShowExternalSettings(this, new EventArgs());
						return;
					}
				}
				//Service touch
				else if (GuiHelper.IsPointInControl(p, bService) && bService.Visibility == Visibility.Visible)
				{
					if (ShowService != null)
					{
						ShowService(this, new EventArgs());
						return;
					}
				}
				//Back to run
				else if (GuiHelper.IsPointInControl(p, StackHome) && ScreenHeaderIcon.Visibility == Visibility.Visible && BackText.Visibility == Visibility.Visible)
				{
					if (GoBackToRun != null)
					{
						GoBackToRun(this, new EventArgs());
						return;
					}
				}
				//Switch to mode control
				else if (GuiHelper.IsPointInControl(p, StackHome) && ScreenHeaderIcon.Visibility == Visibility.Visible && ScreenHeaderIcon.Background != MyTransparentBrush && ModeClicked != null)
				{
					ModeClicked(this, new EventArgs());
					return;
				}
			}
		}

		public void Reset()
		{
		}

		private void Expand()
		{
			// Marks the ribbon expanded, rebuilds the button set, then shows the remote icon from
			// the last cached scan; settings stays visible after ActView.
			IsExpanded = true;	
			ActView();																// Elements needed for Selection

			//Only remote icon available if remote mode if available
			bRemote.Visibility = RemoteControlActive ? Visibility.Visible : Visibility.Collapsed;
			bSettings.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Sets the button set for the current situation and rebuilds the error and service-note
		/// codes. An emergency stop hides all optional buttons; before the safety messages are
		/// accepted only settings is shown; otherwise help and weight are hidden while a profile is
		/// Running, Frozen or FrozenNullSpeed, and heart rate and settings are shown.
		/// </summary>
		private void ActView()
		{
			if (GuiState.TheInstance.CurrentState == State.EmergencyStop)
			{
				bRemote.Visibility =
					bSettings.Visibility =
					bHelp.Visibility = bSelectHR.Visibility = EnterWeight.Visibility = LabelWeightUnit.Visibility = bWeight.Visibility =
						Visibility.Collapsed;
			}
			else
			if (GuiState.TheInstance.CurrentState == State.InitialSafetyMessages
				|| !GuiState.TheInstance.InitialSafetyMessageAccepted)
			{
				//Open remote settings if accidentally enabled
				bRemote.Visibility = Visibility.Collapsed;
				bSettings.Visibility = Visibility.Visible;

				bHelp.Visibility = bSelectHR.Visibility = EnterWeight.Visibility = LabelWeightUnit.Visibility = bWeight.Visibility = Visibility.Collapsed;
			}
			else
			{
				//If series is running
				if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Running
				|| BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen
				|| BasicControl.GetInstance.CurrentProfileState == ProfileState.FrozenNullSpeed)
				{
					bHelp.Visibility = EnterWeight.Visibility = LabelWeightUnit.Visibility = bWeight.Visibility = Visibility.Collapsed;
				}
				else
				{
					bHelp.Visibility = LabelWeightUnit.Visibility = bWeight.Visibility = Visibility.Visible;
				}
				bSelectHR.Visibility = Visibility.Visible;
				bSettings.Visibility = Visibility.Visible;
			}

			//Errors
			int nerrors = ErrorManagement.GetInstance.CurrentErrors.Count;
			// The MCU5 error adds one to the count, so a lone MCU5 fault with an empty error list
			// still shows the error codes.
			if (ErrorManagement.GetInstance.CurrentErrorMCU5 != ErrorManagement.RunningMachineErrorMCU5.None)
			{
				nerrors++;	// count also mcu5 error
			}
			int nnotes = ErrorManagement.GetInstance.CurrentServiceNotes.Count;
			if (nerrors > 0)
			{
				ErrorCodes.Visibility = Visibility.Visible;
				bErrors.Margin = new Thickness(38, 0, 30, 0);
				EnterWeight.Visibility = Visibility.Collapsed;

				// Codes are the first four characters of each error name, or three for the MCU5
				// error, joined by ", ". The last separator is trimmed and anything past ten
				// characters is cut with "...": two codes ABCD and EFGH give "ABCD, EFGH" (exactly
				// ten, kept), a third gives "ABCD, EFGH...".
				string sError = "";
				lock (ErrorManagement.GetInstance.CurrentErrors)
				{
					foreach (ErrorManagement.RunningMachineError el in ErrorManagement.GetInstance.CurrentErrors)
					{
						sError += el.ToString().Substring(0, 4) + ", ";
					}
				}
				if (ErrorManagement.GetInstance.CurrentErrorMCU5 != ErrorManagement.RunningMachineErrorMCU5.None)
				{
					sError += ErrorManagement.GetInstance.CurrentErrorMCU5.ToString().Substring(0, 3) + ", ";
				}
				if (sError.Length > 0)
				{
					sError = sError.Substring(0, sError.Length - 2);
					if (sError.Length > 10)
					{
						sError = sError.Substring(0, 10) + "...";
					}
					ErrorCodes.Text = sError;
				}
			}
			else
			{
				ErrorCodes.Visibility = Visibility.Collapsed;

				ErrorCodes.Text = "";
				bErrors.Visibility = Visibility.Collapsed;
			}
			
			// Look for notes
			if (nerrors > 0 && nnotes > 0)
			{
				bErrorsNotes.Visibility = Visibility.Visible;
				bService.Visibility = Visibility.Collapsed;
				bErrors.Visibility = Visibility.Collapsed;
			}
			else
			{
				bErrorsNotes.Visibility = Visibility.Collapsed;
				// The service icon and the service codes stay hidden on the Run screen.
				bService.Visibility = nnotes > 0 && GuiState.TheInstance.CurrentState != State.Run ? Visibility.Visible : Visibility.Collapsed;
				bErrors.Visibility = nerrors > 0 ? Visibility.Visible : Visibility.Collapsed;
			}

			// Look for notes
			ServiceCodes.Visibility = nnotes > 0 && GuiState.TheInstance.CurrentState != State.Run ? Visibility.Visible : Visibility.Collapsed;
			if (nnotes > 0)
			{
				string sNotes = "";
				// Notes, like errors, hide the enter-weight prompt; their codes use the same
				// four-character, ten-character-limit format as the error codes.
				EnterWeight.Visibility = Visibility.Collapsed;

				lock (ErrorManagement.GetInstance.CurrentErrors)
				{
					foreach (ErrorManagement.RunningMachineError el in ErrorManagement.GetInstance.CurrentServiceNotes)
					{
						sNotes += el.ToString().Substring(0, 4) + ", ";
						
					}
				}
				if (sNotes.Length > 0)
				{
					sNotes = sNotes.Substring(0, sNotes.Length - 2);
					if (sNotes.Length > 10)
					{
						sNotes = sNotes.Substring(0, 10) + "...";
					}
					ServiceCodes.Text = sNotes;
				}
			}
			else
			{
				// Without notes both the service icon and its codes are cleared, so a later
				// Release finds no service text to hit.
				bService.Visibility = Visibility.Collapsed;
				ServiceCodes.Text = "";
			}

		}


		private void Reduce()
		{
		}

		public void KeyboardInput(Key key, bool isDown = true)
		{
		}

		public bool DoGUIBack()
		{
			return false;  // delegate home operation to main window!
		}
	}
}
