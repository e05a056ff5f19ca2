/*
 * Collects the settings for a PWC test on a touch screen. Five value controls get Press and
 * Release calls, routed by hit-testing the point, and the integer properties read their current
 * values back. Reset fills each control with its header text, unit and numbers from localized
 * strings and the current display options. It runs through HandleLanguageChanged at construction
 * and again on every LanguageChanged event. Releasing on the start button stores the rounded
 * weight in the current user data and then raises Start, while the abort button raises Abort only
 * while it is visible.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace MCU_VI.GUI.Screens.ProfileSelection
{
	/// <summary>
	/// Interaction logic for PWCParameters.xaml
	/// </summary>
	public partial class PWCParameters : System.Windows.Controls.UserControl, IGuiDialog
	{
		public event EventHandler Abort;
		public event EventHandler Start;

		public PWCParameters ()
		{
			this.InitializeComponent();

			// The direct call after subscribing applies the current language and the default
			// values at once, without waiting for a change.
			DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
			HandleLanguageChanged (this, new EventArgs ());
		}

		/// <summary>
		/// The cast truncates toward zero, so a current value of 120.7 gives 120; the other integer
		/// properties below work the same way.
		/// </summary>
		public int Duration {
			get {
				return (int)StepDuration.CurrentValue;
			}
		}

		public int StartPowerValue {
			get {
				return (int)StartPower.CurrentValue;
			}
		}

		public int AbortHeartRate {
			get {
				return (int)AbortHR.CurrentValue;
			}
		}

		public int StepIncrement {
			get {
				return (int)Increment.CurrentValue;
			}
		}

		#region IGuiDialog Members

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            return;
        }

		public void HandleLanguageChanged (object sender, EventArgs e)
		{
			Reset();

			this.tAbort.Text = GuiHelper.GetString ("Abort");
		}

		/// <summary>
		/// Only the first control containing the point gets the press, because the hit tests form
		/// an else-if chain; pressing a button does nothing until the release.
		/// </summary>
		public void Press (Point p)
		{
			if (GuiHelper.IsPointInControl (p, this.StepDuration)) {
				this.StepDuration.Press (p);
			} else if (GuiHelper.IsPointInControl (p, this.AbortHR)) {
				this.AbortHR.Press (p);
			} else if (GuiHelper.IsPointInControl (p, this.Increment)) {
				this.Increment.Press (p);
			} else if (GuiHelper.IsPointInControl (p, this.Weigth)) {
				this.Weigth.Press (p);
			} else if (GuiHelper.IsPointInControl (p, this.StartPower)) {
				this.StartPower.Press (p);
			}
		}

		/// <summary>
		/// Value controls are tested before the buttons, so a point inside both goes to the value
		/// control.
		/// </summary>
		public void Release (Point p)
		{
			if (GuiHelper.IsPointInControl (p, this.StepDuration)) {
				this.StepDuration.Release (p);
			} else if (GuiHelper.IsPointInControl (p, this.AbortHR)) {
				this.AbortHR.Release (p);
			} else if (GuiHelper.IsPointInControl (p, this.Increment)) {
				this.Increment.Release (p);
			} else if (GuiHelper.IsPointInControl (p, this.StartPower)) {
				this.StartPower.Release (p);
			} else if (GuiHelper.IsPointInControl (p, this.Weigth)) {
				this.Weigth.Release (p);
			} else if (GuiHelper.IsPointInControl (p, this.bStart)) {
				// The weight is rounded to whole units and kept in the display unit that is
				// currently selected, so 72.6 is stored as 73 before any Start handler runs.
				DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = new WeightValue(Math.Round(Weigth.CurrentValue, 0), DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
				if (Start != null) {
					Start.Invoke (this, new EventArgs ());
				}
			} else  if (GuiHelper.IsPointInControl (p, this.bAbort)) {
				// A release over the abort area raises nothing while the button is not visible.
				if (bAbort.IsVisible) {
					if (Abort != null) {
						Abort.Invoke (this, new EventArgs ());
					}
				}
			}
		}

		/// <summary>
		/// Every call replaces the entered values with these defaults, including on a language
		/// change. The weight starts from the current user data in the display unit, and the 300 kg
		/// figure is converted into that unit too.
		/// </summary>
		public void Reset ()
		{
			this.Header.Text = GuiHelper.GetString ("PWCTestParameter");
			this.Weigth.SetHeaderValue (
				false,
				GuiHelper.GetString ("Weight"),
				WeightValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit),
				DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue (DisplayOptionsManagement.GetInstance.CurrentWeightUnit),
				1,
				15,
				WeightValue.GetValue (300, WeightValue.WeightUnitEnum.kg, DisplayOptionsManagement.GetInstance.CurrentWeightUnit));
			this.Weigth.DecimalDigits = 0;

			this.StartPower.SetHeaderValue (
				false,
				GuiHelper.GetString ("StartPower"),
				"W",
				25,
				5,
				5,
				500);
			this.StartPower.DecimalDigits = 0;

			this.StepDuration.SetHeaderValue (
				true,
				GuiHelper.GetString ("StepDuration"),
				"mm:ss",
				120,
				5,
				15,
				300);

			this.Increment.DecimalDigits = 0;
			this.Increment.SetHeaderValue (
				false,
				GuiHelper.GetString ("Increment"),
				"W",
				25,
				5,
				5,
				100);

			this.AbortHR.DecimalDigits = 0;
			this.AbortHR.SetHeaderValue (
				false,
				GuiHelper.GetString ("TargetHR"),
				"bpm",
				130,
				20,
				130,
				170);
		}

		public void KeyboardInput (System.Windows.Input.Key key, bool isDown = true)
		{
		}

		/// <summary>
		/// Always returns false, because this dialog handles no back request itself.
		/// </summary>
		public bool DoGUIBack ()
		{
			return false;
		}


		#endregion

	}
}
