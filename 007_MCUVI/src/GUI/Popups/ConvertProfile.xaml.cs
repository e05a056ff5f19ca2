/*
 * Turns the current workout recording into a profile, previews it as a chart and saves it to a
 * file. Touches arrive through Press and Release, and Release dispatches by hit-testing the
 * buttons. A mode button calls ShowProfile, which converts the recording, stores the result in
 * MyProfile and ConvertMode, and computes the pixel scales passed to the chart. The save button
 * either opens a save-file dialog or shows the MyEnterFileName entry, whose Apply event saves
 * MyProfile and fills the Done panel. The host learns the outcome through the Converted and
 * AbortConvert events.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Service;
using System;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Popups
{
	/// <summary>
	/// Interaction logic for ConvertProfile.xaml
	/// </summary>
	public sealed partial class ConvertProfile : UserControl, IGuiDialog
	{
		#region Private Fields

		/// <summary>
		/// Set by ShowProfile and read by the apply step only for its log message.
		/// </summary>
		private WorkoutRecording.ShowProfileMode ConvertMode;
		/// <summary>
		/// Holds the last conversion result; stays null until ShowProfile gets a profile back, and
		/// saving does nothing while it is null.
		/// </summary>
		private BasicProfile MyProfile;
		/// <summary>
		/// Border for the mode buttons that are not selected; the selected one gets the editor's
		/// active border brush.
		/// </summary>
		System.Windows.Media.SolidColorBrush BrushInactive = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 218, 225, 230));

		#endregion Private Fields

		#region Public Constructors

		public ConvertProfile()
		{
			InitializeComponent();
			MyEnterFileName.Apply += MyEnterFileName_Apply;
			MyEnterFileName.AbortInput += MyEnterFileName_AbortInput;
			DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
			
			// Called once here so the texts and the default file name are filled before the first
			// language change.
			HandleLanguageChanged(this, new EventArgs());
		}

		#endregion Public Constructors
		#region Public Events

		public event EventHandler Converted;
		public event EventHandler AbortConvert;
		#endregion Public Events
		#region Private Methods

		/// <summary>
		/// Closes the file name entry without saving, so the mode buttons and save button are
		/// usable again.
		/// </summary>
		private void MyEnterFileName_AbortInput(object sender, EventArgs e)
		{
			MyEnterFileName.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Shows the Done panel with the wait text and all its buttons hidden first; each exit path
		/// then shows either Ok alone or Retry and Abort together. If no profile was converted it
		/// returns with only the wait text shown.
		/// </summary>
		private void MyEnterFileName_Apply(object sender, EventArgs e)
		{
			Result.Text = GuiHelper.GetString("PleaseWait");
			MyEnterFileName.Visibility = Visibility.Hidden;
			bcAbort.Visibility = bcRetry.Visibility = Visibility.Hidden;
			bcOk.Visibility = Visibility.Hidden;
			Done.Visibility = Visibility.Visible;

			if (MyProfile == null)
			{
				return;
			}
			try
			{
				// In window control mode the name comes from a save-file dialog and is saved as a
				// computer file; otherwise it is saved to the selected USB stick.
				bool ComputerFile = OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window;

				if (!ComputerFile)
				{
					var currentStick = CommonFunctions.SelectedUSBStick;
					if (currentStick == null)
					{
						bcAbort.Visibility = bcRetry.Visibility = Visibility.Visible;
						bcOk.Visibility = Visibility.Hidden;
						Result.Text = GuiHelper.GetString("NoUSB");
						return;
					}
					// Saving onto the internal user profile directory is refused once the user
					// profile limit is reached, with Retry and Abort offered.
					if (currentStick.FullName == Logic.Control.Basic.ProfileManagement.UserProfileDirectoryPath && Logic.Control.Basic.ProfileManagement.Instance.UserProfileLimitReached)
					{
						
						bcAbort.Visibility = bcRetry.Visibility = Visibility.Visible;
						bcOk.Visibility = Visibility.Hidden;
						Result.Text = GuiHelper.GetString("UserProfileLimitReached");
						return;
					}
				}

				// A false result and any exception below are both reported as a failed conversion;
				// Retry reruns this method with the same file name.
				if (!MyProfile.Save(MyEnterFileName.CurrentValueString, ComputerFile))
				{
					bcAbort.Visibility = bcRetry.Visibility = Visibility.Visible;
					bcOk.Visibility = Visibility.Hidden;
					Result.Text = GuiHelper.GetString("ConvertFailed");
					return;
				}
				Logger.Instance.Log(Logger.LogLevel.LongTerm, "Convert and saved workout to profile " + ConvertMode.ToString());
				Result.Text = GuiHelper.GetString("ConvertSuccess");
				bcAbort.Visibility = bcRetry.Visibility = Visibility.Hidden;
				bcOk.Visibility = Visibility.Visible;

			}
			catch (Exception )
			{
				bcAbort.Visibility = bcRetry.Visibility = Visibility.Visible;
				bcOk.Visibility = Visibility.Hidden;
				Result.Text = GuiHelper.GetString("ConvertFailed");
			}
		}

		

		private void MyScale_CurrentValueChanged(object sender, EventArgs e)
		{
		}

		#endregion Private Methods
		#region Public Methods
		public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
		{
		}
		/// <summary>
		/// The default file name is rebuilt here because it ends with the localized word for
		/// profile. It is built from the current time as yyyyMMdd_HH-mm, a fixed tag, the device
		/// type word, the model name, the serial number and that word in lower case, with ".xml" as
		/// the extension.
		/// </summary>
		public void HandleLanguageChanged(object sender, EventArgs e)
		{
			MyEnterFileName.SetValues(GuiHelper.GetString("PleaseInsertFileName"), DateTime.Now.ToString("yyyyMMdd_HH-mm") + "_quasano_" + (OptionsManagement.IsTreadmill? "treadmill_": OptionsManagement.IsBicycleErgometer ? "bicycle_" :"ladder_") + OptionsManagement.GetInstance.GetOption<OptionString>(OptionsManagement.AvailableOptions.Basic_ModelName_101).Value + "_" + OptionsManagement.GetInstance.GetOption<OptionString>(OptionsManagement.AvailableOptions.Basic_SerialNumber_103).Value + "_" + GuiHelper.GetString("Profile").ToLower(), ".xml");
			Retry.Text = GuiHelper.GetString("Retry");
			Abort1.Text = Abort.Text = GuiHelper.GetString("Abort"); ;
			Convert.Text = GuiHelper.GetString("Save");
			NoOfSteps.Text = GuiHelper.GetString("NumberOfSteps");

			DistanceProfileText.Text = GuiHelper.GetString("DistanceProfile");
			TimeProfileText.Text = GuiHelper.GetString("TimeProfile");

			PowerProfileText.Text = GuiHelper.GetString("PowerProfile");
			TorqueProfileText.Text = GuiHelper.GetString("TorqueProfile");
		}

		/// <summary>
		/// Only the file name entry reacts to presses; every other action happens on release.
		/// </summary>
		public void Press(Point p)
		{
			if (MyEnterFileName.Visibility == Visibility.Visible)
			{
				MyEnterFileName.Press(p);
				return;
			}
		}

		/// <summary>
		/// Checks run in priority order. An open file name entry takes every release. The Done
		/// panel buttons count only while that panel is visible, and the mode buttons count only
		/// while they are visible.
		/// </summary>
		public void Release(Point p)
		{
			if (MyEnterFileName.Visibility == Visibility.Visible)
			{
				MyEnterFileName.Release(p);
				return;
			}
			if (GuiHelper.IsPointInControl(p, bcRetry) && Done.Visibility == Visibility.Visible)
			{
				// Retries the save with the file name already entered.
				MyEnterFileName_Apply(this, new EventArgs());
				return;
			}
			if (GuiHelper.IsPointInControl(p, bcAbort) && Done.Visibility == Visibility.Visible)
			{
				AbortConvert(this, new EventArgs());
				return;
			}
			// Because the remaining checks are else branches, a release on Ok while the panel is
			// shown never reaches the mode, abort or save buttons, even with no Converted handler
			// attached.
			if (GuiHelper.IsPointInControl(p, bcOk) && Done.Visibility == Visibility.Visible)
			{
				if (Converted != null)
				{
					Converted(this, new EventArgs());
					return;
				}
			}
			else if (GuiHelper.IsPointInControl(p, bTimeProfile) && bTimeProfile.Visibility == Visibility.Visible)
			{
				ShowProfile(WorkoutRecording.ShowProfileMode.Time);
				return;
			}
			else if (GuiHelper.IsPointInControl(p, bDistanceProfilie) && bDistanceProfilie.Visibility == Visibility.Visible)
			{
				ShowProfile(WorkoutRecording.ShowProfileMode.Distance);
				return;
			}
			else if (GuiHelper.IsPointInControl(p, bBEPowerProfile) && bBEPowerProfile.Visibility == Visibility.Visible)
			{
				ShowProfile(WorkoutRecording.ShowProfileMode.Power);
				return;
			}
			else if (GuiHelper.IsPointInControl(p, bBETorqueProfile) && bBETorqueProfile.Visibility == Visibility.Visible)
			{
				ShowProfile(WorkoutRecording.ShowProfileMode.Torque);
				return;
			}
			else if (GuiHelper.IsPointInControl(p, bAbort))
			{
				if (AbortConvert != null)
				{
					AbortConvert(this, new EventArgs());
					return;
				}
			}
			else if (GuiHelper.IsPointInControl(p, bConvert))
			{
				if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
				{
					// A null result means the dialog was cancelled, and then nothing happens. This
					// default name carries only the date, serial number and profile word.
					string filename = GuiHelper.SelectSaveFile("xml files (*.xml)|*.xml", DateTime.Now.ToString("yyyyMMdd") + "_" + OptionsManagement.GetInstance.GetOption<OptionString>(OptionsManagement.AvailableOptions.Basic_SerialNumber_103).Value + "_"+ GuiHelper.GetString("Profile").ToLower());
					if (filename != null)
					{
						MyEnterFileName.CurrentValueString = filename;
						MyEnterFileName_Apply(this, new EventArgs());
						return;

					}

				}
				else
				{
					// The default name is regenerated so its timestamp is the current time; saving
					// starts when the entry raises Apply.
					MyEnterFileName.SetValues(GuiHelper.GetString("PleaseInsertFileName"), DateTime.Now.ToString("yyyyMMdd_HH-mm") + "_quasano_" + (OptionsManagement.IsTreadmill? "treadmill_": OptionsManagement.IsBicycleErgometer ? "bicycle_" :"ladder_") + OptionsManagement.GetInstance.GetOption<OptionString>(OptionsManagement.AvailableOptions.Basic_ModelName_101).Value + "_" + OptionsManagement.GetInstance.GetOption<OptionString>(OptionsManagement.AvailableOptions.Basic_SerialNumber_103).Value + "_" + GuiHelper.GetString("Profile").ToLower(), ".xml");
					MyEnterFileName.Visibility = Visibility.Visible;
					return;
				}
			}
		}

		/// <summary>
		/// Only the bicycle ergometer swaps the time and distance buttons for power and torque; for
		/// other devices the button visibility is left as it was.
		/// </summary>
		public void Reset()
		{
			if (OptionsManagement.IsBicycleErgometer)
			{
				bTimeProfile.Visibility= bDistanceProfilie.Visibility = System.Windows.Visibility.Hidden;
				bBETorqueProfile.Visibility = bBEPowerProfile.Visibility = System.Windows.Visibility.Visible;
			}

			Done.Visibility = System.Windows.Visibility.Hidden;
			MyEnterFileName.Reset();
			MyEnterFileName.AllowInternUserProfile = true;
			MyEnterFileName.SetValues(GuiHelper.GetString("PleaseInsertFileName"), DateTime.Now.ToString("yyyyMMdd_HH-mm") + "_quasano_" + (OptionsManagement.IsTreadmill ? "treadmill_" : OptionsManagement.IsBicycleErgometer ? "bicycle_" : "ladder_") + OptionsManagement.GetInstance.GetOption<OptionString>(OptionsManagement.AvailableOptions.Basic_ModelName_101).Value + "_" + OptionsManagement.GetInstance.GetOption<OptionString>(OptionsManagement.AvailableOptions.Basic_SerialNumber_103).Value + "_" + GuiHelper.GetString("Profile").ToLower(), ".xml");
		}

		/// <summary>
		/// visualHeight is the chart length in pixels along the time or distance axis;
		/// maxheightPlus is the full bar height in pixels.
		/// </summary>
		internal void ShowProfile(WorkoutRecording.ShowProfileMode mode)
		{
			int visualHeight = 695;
			bTimeProfile.BorderBrush = (mode == WorkoutRecording.ShowProfileMode.Time) ? Screens.ProfileSelection.Editor.StepParameterModel.ActiveBorderBrush : BrushInactive;
			bDistanceProfilie.BorderBrush = (mode == WorkoutRecording.ShowProfileMode.Distance) ? Screens.ProfileSelection.Editor.StepParameterModel.ActiveBorderBrush : BrushInactive;
			bBETorqueProfile.BorderBrush = (mode == WorkoutRecording.ShowProfileMode.Torque) ? Screens.ProfileSelection.Editor.StepParameterModel.ActiveBorderBrush : BrushInactive;
			bBEPowerProfile.BorderBrush = (mode == WorkoutRecording.ShowProfileMode.Power) ? Screens.ProfileSelection.Editor.StepParameterModel.ActiveBorderBrush : BrushInactive;

			ConvertMode = mode;
			int maxheightPlus = 203;
			int minHeight = 5;
			int barBorder = 5;
			var MaxSpeedValue = OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.kmh);
			var MinSpeedValue = OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.kmh);
			var MaxElevationValue = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
			var MinElevationValue = OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
			double maxheight = 0;


			// Finds the height of the zero line by removing the share taken by negative values.
			// Taking the values as doubles, speeds 0 to 20 km/h and elevations -5 to 15 percent
			// give 188 / ((20 - (-5)) / 2) = 15.04, so maxheight = 203 - 2.5 * 15.04 - 5 = 160.4.
			maxheight = maxheightPlus - Math.Abs(Math.Min(MinSpeedValue, MinElevationValue) / 2) * Math.Abs(((maxheightPlus - minHeight - barBorder - 5) / (((Math.Max(MaxSpeedValue, MaxElevationValue) - Math.Min(MinSpeedValue, MinElevationValue)) / 2)))) - 5;
			// Pixels per km/h above zero; in the example 160.4 / 20 = 8.02.
			double speedScaleHeight = Math.Abs(maxheight / MaxSpeedValue);
			double speedremain = 0;
			// The zero check avoids a division by zero when nothing goes below zero; the scale for
			// negative values then stays 0.
			if (MinSpeedValue != 0)
			{
				speedremain = Math.Abs((maxheightPlus - maxheight) / MinSpeedValue);
			}
			double distanceScaleHeight = Math.Abs(maxheight / MaxElevationValue);
			double distanceremain = 0;
			if (MinElevationValue != 0)
			{
				// Pixels per percent below zero; in the example (203 - 5 - 160.4) / 5 = 7.52.
				distanceremain = Math.Abs((maxheightPlus - 5 - maxheight) / MinElevationValue);
			}
			// Treadmill and ladder charts use the zero line, truncated to whole pixels, as their
			// base height; the bicycle keeps the full 203.
			if (!OptionsManagement.IsBicycleErgometer)
				maxheightPlus = (int)maxheight;
			Header.Text = GuiHelper.GetString("CreateProfile").Replace(Environment.NewLine, " "); ;
			double BEScaleHeight = 1;
            if (OptionsManagement.IsBicycleErgometer)
            {

				if (mode == WorkoutRecording.ShowProfileMode.Power)
                {
					// Pixels per watt over the usable height, for example 193 / 400 = 0.4825 for a
					// 400 W maximum.
					BEScaleHeight = Math.Abs((maxheightPlus - minHeight - barBorder) / (OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W)));
                }
                else
                {
					BEScaleHeight = Math.Abs((maxheightPlus - minHeight - barBorder) / (OptionsManagement.GetInstance.MaxTorque));
				}
            }

			
			double ProfileTimeScale = 1;
            
			// On a null result the method returns after the borders and ConvertMode were already
			// updated, with MyProfile null.
			MyProfile = WorkoutRecording.GetInstance.ConvertCurrentWorkoutToProfile(ConvertMode);
			if (MyProfile == null) return;
			NumberOfSteps.Text = MyProfile.ProfileSteps.Count.ToString();

            
            // A time length takes precedence over a distance length. For example 1390 s gives 695
            // / 1390 = 0.5 pixels per second, and the middle label reads 695 s. With neither
            // length set the scale stays 1.
            if (MyProfile.TimeLength != null)
            {
				ProfileTimeScale = ((double)visualHeight) / MyProfile.TimeLength.Value;
				Scale1.Text = "00:00";
				uint ss = (uint)(MyProfile.TimeLength.Value / (double)2);
				Scale2.Text = TimeValueConverter.FormatTime(ss);
				Scale3.Text = TimeValueConverter.FormatTime((uint)(MyProfile.TimeLength.Value));

			}
			
			else if (MyProfile.DistanceLength != null)
            {
				ProfileTimeScale = ((double)visualHeight) / (double)(MyProfile.DistanceLength.Value);

				Scale1.Text = "0 m";
				// The middle label is half the distance, truncated to whole metres.
				uint ss = (uint)(MyProfile.DistanceLength.Value / 2);
				Scale2.Text = ss.ToString() + " m";
				Scale3.Text = (MyProfile.DistanceLength.Value).ToString() + " m";
			}
			Controls.Chart.SetProfile(MyProfile, LineSpeed, LineElevation, LineDistanceAltitude, maxheightPlus, ProfileTimeScale, speedScaleHeight, speedremain, distanceScaleHeight, distanceremain, BEScaleHeight);

			// Distance mode reads DistanceLength and every other mode reads TimeLength, so the
			// converted profile must carry the matching length.
			ResultProfileTimeDistanceValue.Text = ConvertMode == WorkoutRecording.ShowProfileMode.Distance ? DistanceValue.GetValueString( MyProfile.DistanceLength.Value, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310)) + " " + DistanceValue.GetCurrentUnitString() : TimeValueConverter.FormatTime((int)MyProfile.TimeLength.Value) + " " + TimeValueConverter.GetUnitStringForTime((uint)MyProfile.TimeLength.Value);
			ResultProfileTimeDistance.Text= ConvertMode == WorkoutRecording.ShowProfileMode.Distance ? GuiHelper.GetString("TotalDistance"): GuiHelper.GetString("TotalTime");
		}

		#endregion Public Methods
		#region Internal Methods

		/// <summary>
		/// Keys are only used while the file name entry is open.
		/// </summary>
		internal void KeyboardInput(Key key)
		{
			if (MyEnterFileName.Visibility == Visibility.Visible)
			{
				MyEnterFileName.KeyboardInput(key);
				return;
			}
		}
		void IGuiDialog.KeyboardInput(Key key, bool isDown) { }
		
		#endregion Internal Methods
		/// <summary>
		/// Returns true when back closed the file name entry, and false to let the caller handle
		/// back itself.
		/// </summary>
		public bool DoGUIBack()
		{
			if (MyEnterFileName.Visibility == Visibility.Visible)
			{
				MyEnterFileName.Visibility = Visibility.Hidden;
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Carries one flag, set at construction, telling handlers whether the countdown ended by
	/// abort.
	/// </summary>
	internal class CountDownDoneEventArgs : EventArgs
	{
		public bool Abort;

		public CountDownDoneEventArgs(bool abort)
		{
			Abort = abort;
		}
	}
}
