/*
 * Shows one option as a comparison row with its name, number, new value and old value. The name
 * and number come from the old option, and the new value is coloured when its text differs from
 * the old one. SetHeaderTexts turns the same row into a column header with translated captions and
 * a grey background. SetOptionValue picks a format first by option number for special cases, then
 * by option type. Unknown types are logged and raised as error E153. The IGuiDialog members do
 * nothing here.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Controls
{
	/// <summary>
	/// Interaction logic for LicenseOptionLine.xaml
	/// </summary>
	public partial class LicenseOptionLine : UserControl, IGuiDialog
	{
		public LicenseOptionLine()
		{
			this.InitializeComponent();
			OptionValue.TextTrimming = TextTrimming.CharacterEllipsis;
			OptionName.TextTrimming = TextTrimming.CharacterEllipsis;
		}

		#region IGuiDialog

		public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
		{
		}

		public void HandleLanguageChanged(object sender, EventArgs e)
		{
		}

		public void KeyboardInput(Key key, bool isDown = true)
		{
		}

		public void Press(Point p)
		{
		}

		public void Release(Point p)
		{
		}

		public void Reset()
		{
		}

		#endregion

		public void SetOption(Option option, Option oldOption)
		{
			OptionName.Text = oldOption.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? oldOption.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
			SetOptionValue(OptionValue, option);
			SetOptionValue(OptionOldValue, oldOption);
			// Compares the string forms, so values that display the same count as unchanged and
			// stay black.
			if (option.ValueToString() != oldOption.ValueToString())
			{
				OptionValue.Foreground = GuiHelper.BrushSpeed;
			}
			else
			{
				OptionValue.Foreground = Brushes.Black;
			}
			// Pads the number to three digits, e.g. 42 becomes "042".
			OptionNumber.Text = ((int)oldOption.OptionNumber).ToString("000");
		}

		public void SetHeaderTexts()
		{
			OptionValue.Text = GuiHelper.GetString("NewValue");
			OptionOldValue.Text = GuiHelper.GetString("OldValue");
			OptionName.Text = GuiHelper.GetString("OptionName");
			OptionNumber.Text = "No.";
			// Semi-transparent grey with alpha 170 of 255, marking the header row apart from the
			// data rows.
			MainGrid.Background = new SolidColorBrush(Color.FromArgb(170, 127,127,127));
		}

		private void SetOptionValue(TextBlock tbToSet, Option option)
		{
			// A null option leaves the target text block as it was.
			if (option == null) return;
			string unit = "";
			if (option.OptionalUnitString != null) {
				if (option.OptionalUnitString.StartsWith("@"))
				{
					unit = GuiHelper.GetString(option.OptionalUnitString.Substring(1));
				}
				else
				{
					unit = option.OptionalUnitString;
				}
			}

			// These totals show only their own string form, with no unit, and return early.
			if (option.OptionNumber == OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114 ||
				option.OptionNumber == OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112 ||
				option.OptionNumber == OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110 ||
				option.OptionNumber == OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111)
			{
				tbToSet.Text = option.ValueToString();
				return;
			}
			// The option-number checks come before the type checks, so these options and the
			// default weight get their own format even when their type has a generic branch.
			if (option.OptionNumber == OptionsManagement.AvailableOptions.Basic_MSR_DisplayBrightness_312 ||
				option.OptionNumber == OptionsManagement.AvailableOptions.Basic_DipSwitch1_132 ||
				option.OptionNumber == OptionsManagement.AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612 ||
				option.OptionNumber == OptionsManagement.AvailableOptions.Basic_DipSwitch2_133 ||
				option.OptionNumber == OptionsManagement.AvailableOptions.Basic_DipSwitch3_134 ||
				option.OptionNumber == OptionsManagement.AvailableOptions.Basic_SystemTime_300)
			{
				tbToSet.Text = option.ValueToString() + " " + unit;
				if (option.OptionNumber == OptionsManagement.AvailableOptions.Basic_SystemTime_300)
				{
					// The system time text is shown with a font size of 33.
					tbToSet.FontSize = 33;
				}
			}
			else if (option.OptionNumber == OptionsManagement.AvailableOptions.Basic_DefaultWeight_205)
			{
				// The default weight is converted from kg to the current weight unit and formatted
				// with the option's decimal places, e.g. DecimalPlaces 1 gives format "N1".
				tbToSet.Text = WeightValue.GetValue(((OptionDouble)option).Value, WeightValue.WeightUnitEnum.kg, DisplayOptionsManagement.GetInstance.CurrentWeightUnit).ToString("N" + ((OptionDouble)option).DecimalPlaces.ToString()) + " " + WeightValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
			}
			else if (option is OptionString)
			{
				// String values are shown in lower case.
				tbToSet.Text = ((OptionString)option).Value.ToLower() + " " + unit;
			}
			else if (option is OptionInt)
			{
				tbToSet.Text = ((OptionInt)option).Value.ToString() + " " + unit;
			}
			else if (option is OptionDouble)
			{
				// Uses the N format with the option's decimal places, e.g. 2 gives "N2". The unit
				// follows the number directly.
				tbToSet.Text = ((OptionDouble)option).Value.ToString("N" + ((OptionDouble)option).DecimalPlaces.ToString()) + unit;
			}
			else if (option is OptionTime)
			{
				// Time values are formatted by TimeValueConverter, which also picks the unit from
				// the value cast to uint.
				tbToSet.Text = TimeValueConverter.FormatTime(((OptionTime)option).Value) + " " + TimeValueConverter.GetUnitStringForTime((uint)((OptionTime)option).Value);
			}
			else if (option is OptionSpeed)
			{
				tbToSet.Text = ((OptionSpeed)option).Value.GetValueStringForCurrentUnit(((OptionSpeed)option).CountDecimalDigits) + " " + SpeedValue.GetCurrentUnitString();
			}
			else if (option is OptionAcceleration)
			{
				// Acceleration always shows one decimal in the current acceleration unit.
				tbToSet.Text = ((OptionAcceleration)option).Value.GetValueStringForCurrentUnit(1) + " " + AccelerationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit);
			}
			else if (option is OptionElevation)
			{
				// Elevation uses the global elevation decimals setting rather than a per-option
				// one.
				tbToSet.Text = ((OptionElevation)option).Value.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) + " " + ElevationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
			}
			else if (option is OptionBool)
			{
				tbToSet.Text = ((OptionBool)option).ValueToString();
			}
			else if (option is OptionSelection)
			{
				// Shows the label of the selected index in the current language. If either the
				// index or the language is missing, the text is empty.
				tbToSet.Text = ((OptionSelection)option).AvailableValues.ContainsKey(((OptionSelection)option).SelectedIndex) ? ((OptionSelection)option).AvailableValues[((OptionSelection)option).SelectedIndex].ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? ((OptionSelection)option).AvailableValues[((OptionSelection)option).SelectedIndex][DisplayOptionsManagement.GetInstance.CurrentLanguage] : "" : "";
			}
			else
			{
				// Any other option type is logged and reported as error E153_Option, and the text
				// is left unchanged.
				Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Unknown option value: " + option.GetType().ToString());
				ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_Option);
			}
		}

		public bool DoGUIBack()
		{
			return false;
		}
	}
}
