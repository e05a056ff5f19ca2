/*
 * Shows one hydraulic option as a row with its name, three-digit number and a value drawn as text,
 * a coloured status bullet or a push button. SetOption binds a HydraulicOption, subscribes to its
 * ValueChanged event and draws it. Later changes are redrawn through SetOptionValue and are sent
 * to the UI thread when they are raised on another thread. Reset detaches that subscription, so
 * call it before binding a different option; otherwise the earlier option keeps redrawing this
 * row. Taps on the row and on the change control are passed to the owner as ShowInfoRequested and
 * ChangeValueRequested.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MCU_VI.GUI.Controls
{
	/// <summary>
	/// Interaktionslogik für HydraulicLine.xaml
	/// </summary>
	public partial class HydraulicLine : UserControl, IGuiDialog
	{
		public HydraulicLine()
		{
			InitializeComponent();
			// Subscribes to language changes, then applies the texts once right away so the labels
			// are filled before the first switch.
			DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
			OptionValue.TextTrimming = TextTrimming.CharacterEllipsis;
			OptionName.TextTrimming = TextTrimming.CharacterEllipsis;
			HandleLanguageChanged(this, new EventArgs());
		}

		public HydraulicOption MyOption;

		#region IGuiDialog

		public void HandleLanguageChanged(object sender, EventArgs e)
		{
			ChangeValueText.Text = GuiHelper.GetString("ChangeValue");
			PressButtonText.Text = GuiHelper.GetString("Set");
		}

		public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er) { }

		public void Press(Point p) { }

		#endregion

		public void SetOption(HydraulicOption option)
		{
			MyOption = option;
			MyOption.ValueChanged += MyOption_ValueChanged;
			// Falls back to an empty name when the option has no entry for the current language.
			OptionName.Text = option.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? option.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
			SetOptionValue(option);
			// Pads the option number to three digits, e.g. 7 becomes "007".
			OptionNumber.Text = ((int)option.Number).ToString("000");
			// Read-only options cannot be edited and button options act through PressButton, so
			// both hide the change control.
			ChangeValue.Visibility = option.ReadOnly || option.IsButton ? Visibility.Collapsed : Visibility.Visible;
		}

		private void MyOption_ValueChanged(object sender, EventArgs e)
		{
			if (MyOption == null) return;
			// ValueChanged may be raised off the UI thread. The queued lambda checks MyOption
			// again because Reset may clear it before the call runs.
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(() => { if (MyOption != null) SetOptionValue(MyOption); }, DispatcherPriority.Normal);
			}
			else
			{
				SetOptionValue(MyOption);
			}
		}

		/// <summary>
		/// Display precedence is button first, then red/green bullet, then yes/no text, then a
		/// numeric value with its unit.
		/// </summary>
		private void SetOptionValue(HydraulicOption option)
		{
			string unit = "";
			if (option.OptionalUnitString != null)
			{
				// A unit starting with "@" is a resource key, e.g. "@Key" shows the translated
				// text for "Key"; any other unit is shown as it stands.
				if (option.OptionalUnitString.StartsWith("@"))
				{
					unit = GuiHelper.GetString(option.OptionalUnitString.Substring(1));
				}
				else
				{
					unit = option.OptionalUnitString;
				}
			}
			PressButton.Visibility = option.IsButton ? Visibility.Visible : Visibility.Collapsed;
			if (option.IsButton)
			{
				RedGreen.Visibility = Visibility.Hidden;
				OptionValue.Text = "";
				// The button shows the set image only while the value equals ButtonActiveValue.
				if (option.Value == option.ButtonActiveValue)
				{
					PressButton.Background = (ImageBrush)Resources["ButtonSetOption"];
				}
				else
				{
					PressButton.Background = (ImageBrush)Resources["PassiveOption"];
				}
			}
			else
			if (option.ShowRedGreen)
			{
				RedGreen.Visibility = Visibility.Visible;
				// Options that can fail are coloured by their fail state: grey, then warning
				// orange, then red, or green when not failed. Other options are compared with
				// GoodValueRedGreen.
				if (option.CanFail && option.IsInFail)
				{
					if (option.IsGreyRedGreenLED)
					{
						RedGreen.Background = (ImageBrush)Resources["GreyBullet"];
					}
					else if (option.IsWarning)
					{
						RedGreen.Background = (ImageBrush)Resources["OrangeBullet"];
					}
					else {
						RedGreen.Background = (ImageBrush)Resources["RedBullet"];
					}
				}
				else
				if (option.CanFail && !option.IsInFail)
				{
					RedGreen.Background = (ImageBrush)Resources["GreenBullet"];
				}
				else
				if (option.Value != option.GoodValueRedGreen)
				{
					RedGreen.Background = (ImageBrush)Resources["GreyBullet"];
				}
				else
				if (option.Value == option.GoodValueRedGreen)
				{
					RedGreen.Background = (ImageBrush)Resources["GreenBullet"];
				}
				OptionValue.Text = "";
			}
			else
			{
				if (option.IsBoolValue)
				{
					OptionValue.Text = option.BoolValue ? option.YesValue : option.NoValue;
					RedGreen.Visibility = Visibility.Hidden;
				}
				else
				{
					if (option.Factor.HasValue)
					{
						// A factor scales the raw value for display, e.g. value 12 with factor 2
						// shows 24 followed by the unit.
						OptionValue.Text = option.Value * option.Factor + " " + unit;
					}
					else
					{
						OptionValue.Text = option.Value.ToString() + " " + unit;
					}
					RedGreen.Visibility = Visibility.Hidden;
				}
			}
		}

		/// <summary>
		/// A release anywhere on the row asks the owner to show information about this option.
		/// </summary>
		public void Release(Point p)
		{
			if (ShowInfoRequested != null)
			{
				ShowInfoRequested(this, new EventArgs());
			}
		}

		public void Reset()
		{
			if (MyOption != null)
			{
				MyOption.ValueChanged -= MyOption_ValueChanged;
			}
			MyOption = null;
		}

		private void ChangeValue_Click(object sender, RoutedEventArgs e)
		{
			// Asks the owner to open a value editor for MyOption.
			ChangeValueRequested(this, new EventArgs());
		}

		private void ChangeValue_PointerPressed(object sender, TouchEventArgs e)
		{
		}

		private void UserControl_PointerReleased(object sender, TouchEventArgs e)
		{
			if (ShowInfoRequested != null)
			{
				ShowInfoRequested(this, new EventArgs());
			}
		}

		public event EventHandler ChangeValueRequested;
		public event EventHandler ShowInfoRequested;

		/// <summary>
		/// Pressing writes ButtonActiveValue at once. Marking the preview event handled keeps the
		/// press from reaching the row's own handlers.
		/// </summary>
		private void PressButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			PressButton.Background = (ImageBrush)Resources["ActiveOption"];
			MyOption.SetNewValue(MyOption.ButtonActiveValue);
			e.Handled = true;
		}

		/// <summary>
		/// Releasing writes ButtonPassiveValue, so the option holds the active value only while the
		/// button is held.
		/// </summary>
		private void PressButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			PressButton.Background = (ImageBrush)Resources["PassiveOption"];
			MyOption.SetNewValue(MyOption.ButtonPassiveValue);
			e.Handled = true;
		}

		/// <summary>
		/// Touch input mirrors the mouse handlers, so both kinds of input drive the button the same
		/// way.
		/// </summary>
		private void PressButton_PreviewTouchDown(object sender, TouchEventArgs e)
		{
			PressButton.Background = (ImageBrush)Resources["ActiveOption"];
			MyOption.SetNewValue(MyOption.ButtonActiveValue);
			e.Handled = true;
		}

		private void PressButton_PreviewTouchUp(object sender, TouchEventArgs e)
		{
			PressButton.Background = (ImageBrush)Resources["PassiveOption"];
			MyOption.SetNewValue(MyOption.ButtonPassiveValue);
			e.Handled = true;
		}

		public void KeyboardInput(Key key, bool isDown = true)
		{
		}

		public bool DoGUIBack()
		{
			return false;
		}
	}
}
