/*
 * Collects age, weight, height and sex for a UKK test on a touch screen. Press and Release route
 * points to the value controls by hit-testing, and a press on the sex combo box opens its
 * drop-down. Releasing on the start button copies the values into the Test_UKK singleton,
 * converting weight to kilograms, and then raises Start; the abort button raises Abort only while
 * it is visible. Reset rebuilds the three localized sex entries and applies all defaults again. It
 * runs from the constructor, from HandleLanguageChanged and on each LanguageChanged event.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Tests;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Screens.ProfileSelection
{
	/// <summary>
	/// Interaction logic for UKKParameters.xaml
	/// </summary>
	public partial class UKKParameters : System.Windows.Controls.UserControl, IGuiDialog
	{
		public event EventHandler Abort;
		public event EventHandler Start;

		public UKKParameters ()
		{
			this.InitializeComponent();

			// Age and height get zero decimal digits once, before the first Reset, because Reset
			// sets DecimalDigits for no control here.
			this.gsAge.DecimalDigits = 0;
			this.gsHeight.DecimalDigits = 0;

			Reset();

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
			this.Reset ();

			this.tAbort.Text = GuiHelper.GetString ("Abort");
			this.Header.Text = GuiHelper.GetString ("UKKTestParameter");
			this.SexHeader.Text = GuiHelper.GetString ("Sex");
		}

		/// <summary>
		/// Each if is separate, so every control that contains the point is handled, not just the
		/// first.
		/// </summary>
		public void Press (Point p)
		{
			if (GuiHelper.IsPointInControl (p, this.gsAge)) {
				this.gsAge.Press (p);
			} if (GuiHelper.IsPointInControl (p, this.gsWeight)) {
				this.gsWeight.Press (p);
			} if (GuiHelper.IsPointInControl (p, this.cbSex)) {
				// The combo box only opens on press and takes no part in Release.
				this.cbSex.IsDropDownOpen = true;
			} if (GuiHelper.IsPointInControl (p, this.gsHeight)) {
				this.gsHeight.Press (p);
			}
		}

		public int UKKAge {
			get { 
				return (int)this.gsAge.CurrentValue;
			}
		}

		public int UKKWeight {
			get { 
				return (int)this.gsWeight.CurrentValue;
			}
		}

		public int UKKHeight {
			get {
				return (int)this.gsHeight.CurrentValue;
			}
		}

		/// <summary>
		/// Index 0 is the Male entry because Reset adds Male first, so both Female and divers give
		/// false.
		/// </summary>
		public bool UKKIsMale {
			get {
				return this.cbSex.SelectedIndex == 0;
			}
		}

		public void Release (Point p)
		{
			if (GuiHelper.IsPointInControl (p, this.gsAge)) {
				this.gsAge.Release (p);
			} else if (GuiHelper.IsPointInControl (p, this.gsWeight)) {
				this.gsWeight.Release (p);
			} else if (GuiHelper.IsPointInControl (p, this.gsHeight)) {
				this.gsHeight.Release (p);
			} else if (GuiHelper.IsPointInControl (p, this.bStart)) {
				// The casts truncate age and height, while the weight keeps its fraction and is
				// converted from the display unit to kilograms.
				Test_UKK.GetInstance.UKKAge = (int)this.gsAge.CurrentValue;
				Test_UKK.GetInstance.UKKWeightinKg = WeightValue.GetValue (this.gsWeight.CurrentValue, DisplayOptionsManagement.GetInstance.CurrentWeightUnit, WeightValue.WeightUnitEnum.kg);
				Test_UKK.GetInstance.UKKBodyHeightInCm = (int)this.gsHeight.CurrentValue;
				Test_UKK.GetInstance.UKKIsMale = this.cbSex.SelectedIndex == 0;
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
			// Clearing the selection and the items before adding lets each call rebuild the
			// entries in the current language without duplicates.
			this.cbSex.SelectedItem = null;
			this.cbSex.Items.Clear ();
			ComboBoxItem cbi = new ComboBoxItem ();
			cbi.Content = GuiHelper.GetString ("Male");
			this.cbSex.Items.Add (cbi);
			cbi = new ComboBoxItem ();
			cbi.Content = GuiHelper.GetString ("Female");
			this.cbSex.Items.Add (cbi);
			cbi = new ComboBoxItem ();
			cbi.Content = GuiHelper.GetString ("divers");
			this.cbSex.Items.Add (cbi);

			// Male maps to 0, Female to 1 and any other sex value to 2, which matches the order in
			// which the entries were just added.
			this.cbSex.SelectedIndex = DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex == DisplayOptionsManagement.UserData.Sex.Male ?
				0 : DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex == DisplayOptionsManagement.UserData.Sex.Female ? 1 : 2;
			this.gsAge.SetHeaderValue (
				false,
				GuiHelper.GetString("Age"),
				GuiHelper.GetString ("Years"),
				32,
				1,
				1,
				120);
			// The default weight comes from the current user data in the display unit, but unlike
			// PWCParameters the numbers 8 and 300 are passed as written rather than converted from
			// kilograms.
			this.gsWeight.SetHeaderValue (
				false,
				GuiHelper.GetString ("Weight"),
				WeightValue.GetCurrentUnitString (),
				DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(DisplayOptionsManagement.GetInstance.CurrentWeightUnit),
				.5,
				8,
				300);
			this.gsHeight.SetHeaderValue (
				false,
				GuiHelper.GetString ("Height"),
				"cm",
				177,
				1,
				1,
				250);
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
