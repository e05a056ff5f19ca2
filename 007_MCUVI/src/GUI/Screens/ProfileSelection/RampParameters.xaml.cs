/*
 * Collects a target speed and a duration for a ramp profile on a touch screen. Press and Release
 * route points to the two value controls by hit-testing, and releasing on the start or abort
 * button raises the matching event. Reset sets headers, units and numbers from localized strings
 * and options, and picks the speed arguments by running direction. It runs from the constructor,
 * from the direct HandleLanguageChanged call and on each LanguageChanged event, so the defaults
 * are applied again each time. RampTargetSpeed wraps the shown value in the current display speed
 * unit, and RampDuration truncates it to an integer.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Screens.ProfileSelection
{
	/// <summary>
	/// Interaction logic for RampParameters.xaml
	/// </summary>
	public partial class RampParameters : System.Windows.Controls.UserControl, IGuiDialog
	{
		public event EventHandler Abort;
		public event EventHandler Start;

		public RampParameters ()
		{
			this.InitializeComponent ();

			// Reset runs here and again inside the HandleLanguageChanged call below, so the
			// controls get their defaults twice during construction.
			this.Reset ();

			DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
			HandleLanguageChanged (this, new EventArgs ());
		}

		#region IGuiDialog Members

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            return;
        }

		public void HandleLanguageChanged (object sender, EventArgs e)
		{
			Reset ();

			this.tAbort.Text = GuiHelper.GetString ("Abort");
		}

		public SpeedValue RampTargetSpeed {
			get {
				// The value is tagged with the display unit that is current when it is read, not
				// the unit in effect when it was entered.
				SpeedValue s = new SpeedValue (this.TargetSpeed.CurrentValue, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
				return s;
			}
		}

		public int RampDuration {
			get {
				return (int)this.Duration.CurrentValue;
			}
		}


		/// <summary>
		/// Unlike Release, these two checks are independent, so a point inside both controls
		/// presses both.
		/// </summary>
		public void Press (Point p)
		{
			if (GuiHelper.IsPointInControl (p, this.TargetSpeed)) {
				this.TargetSpeed.Press (p);
			} 

			if (GuiHelper.IsPointInControl (p, this.Duration)) {
				this.Duration.Press (p);
			}
		}

		public void Release (Point p)
		{
			if (GuiHelper.IsPointInControl (p, this.TargetSpeed)) {
				this.TargetSpeed.Release (p);
			} else if (GuiHelper.IsPointInControl (p, this.Duration)) {
				this.Duration.Release (p);
			} else if (GuiHelper.IsPointInControl (p, this.bStart)) {
				// Abort below needs the button to be visible, but Start is raised whether or not
				// bStart is visible.
				if (Start != null) {
					Start.Invoke (this, new EventArgs ());
				}
			} else  if (GuiHelper.IsPointInControl (p, this.bAbort)) {
				if (bAbort.IsVisible) {
					if (Abort != null) {
						Abort.Invoke (this, new EventArgs ());
					}
				}
			}
		}

		public void Reset ()
		{
			// At design time this returns before any localized string or option singleton is read.
			if (DesignerProperties.GetIsInDesignMode (new DependencyObject()))
				return;

			this.Header.Text = GuiHelper.GetString ("RampProfileHeader");
			// Reverse running mirrors the speed arguments. The default is -10 km/h converted to
			// the display unit and the second number is -0.1, and MinSpeed paired with 0 replaces
			// 0 paired with MaxSpeed.
			if (OptionsManagement.GetInstance.RunningDirectionIsForward)
			{
			    this.TargetSpeed.SetHeaderValue(
			        false,
			        GuiHelper.GetString("TargetSpeed"),
			        SpeedValue.GetCurrentUnitString(),
			        SpeedValue.GetValue(10.0, SpeedValue.UnitType.kmh,
			            DisplayOptionsManagement.GetInstance.CurrentSpeedUnit),
			        .1,
			        .0,
			        OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit());
			}
			else
			{
                this.TargetSpeed.SetHeaderValue(
                    false,
                    GuiHelper.GetString("TargetSpeed"),
                    SpeedValue.GetCurrentUnitString(),
                    SpeedValue.GetValue(-10.0, SpeedValue.UnitType.kmh, 
                        DisplayOptionsManagement.GetInstance.CurrentSpeedUnit),
                    -.1,
                    OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(),
                    .0);
            }

			// The duration numbers are the same for both running directions.
			this.Duration.SetHeaderValue (
				true,
				GuiHelper.GetString ("Duration"),
				"mm:ss",
				10,
				1,
				1,
				99);
		}

		public void KeyboardInput (System.Windows.Input.Key key, bool isDown = true)
		{
		}

		public bool DoGUIBack ()
		{
			return false;
		}


		#endregion
	}
}
