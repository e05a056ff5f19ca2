/*
 * Shows one option as a touch row with its name, three-digit number, formatted value, lock and
 * hierarchy letter, a change-value button, a not-online banner and an include-in-license checkbox.
 * SetOption binds the row to either an Option or an MCU5Option and subscribes to its ValueChanged;
 * Reset detaches those handlers before the row is reused. Connection, license and value events may
 * arrive off the UI thread, so their handlers re-post themselves through the Dispatcher before
 * touching controls. Release turns a touch point into a change request, a missing-license notice
 * or an info request, raised as events for the hosting dialog.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for OptionsLine.xaml
    /// </summary>
    public sealed partial class OptionsLine : UserControl, IGuiDialog
    {
        /// <summary>
        /// Set by the MCU5 overload of SetOption; while it is non-null, Release skips the license
        /// check that dereferences MyOption.
        /// </summary>
        internal MCU_VI.Logic.Service.MCU5.MCU5Option MyMCU5Option;
        /// <summary>
        /// Set by the Option overload of SetOption and cleared by Reset; handlers return early
        /// while it is null.
        /// </summary>
        public Option MyOption;
        /// <summary>
        /// Written by EnableLicense and read by both SetOptionValue overloads to decide whether the
        /// checkbox is shown.
        /// </summary>
        bool LicenseEnabled;

        public OptionsLine()
        {
            InitializeComponent();

            Logic.Control.MSRInterface.ActiveInstanceChanged += new EventHandler<Logic.Control.MSRInterface.EventArgsInstanceChanged>(MSRInterface_ActiveInstanceChanged);
            // Calls the handler once with the current instance as both old and new, so the
            // connection handler is attached now; the removal on that same instance is a no-op, so
            // no duplicate subscription results.
            MSRInterface_ActiveInstanceChanged(this, new Logic.Control.MSRInterface.EventArgsInstanceChanged(Logic.Control.MSRInterface.GetInstance, Logic.Control.MSRInterface.GetInstance));

            Logic.Service.License.LicenseCreationPossibleChanged += new EventHandler(License_LicenseCreationPossibleChanged);
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(HandleLanguageChanged);
            OptionValue.TextTrimming = TextTrimming.CharacterEllipsis;
            OptionName.TextTrimming = TextTrimming.CharacterEllipsis;
            // Fills the localized button and banner texts once before any language change arrives.
            HandleLanguageChanged(this, new EventArgs());
        }

        void MSRInterface_ActiveInstanceChanged(object sender, Logic.Control.MSRInterface.EventArgsInstanceChanged e)
        {
            // Moves the subscription so only the active MSR interface's connection events reach
            // this row.
            e.OldInstance.ConnectionChanged -= GetInstance_ConnectionChanged;
            e.NewInstance.ConnectionChanged += GetInstance_ConnectionChanged;
            GetInstance_ConnectionChanged(this, new ConnectionChangedEventArgs(Logic.Control.MSRInterface.GetInstance.IsOnline));
        }

        /// <summary>
        /// Updates only the not-online banner, and only once an option is bound and its MSR value
        /// has been read at least once.
        /// </summary>
        private void GetInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // e may be null because SetOption calls this directly; the online state is read from
            // MSRInterface.GetInstance, never from e.
            if ((MyOption != null) && MyOption.MSROptionFirstRead)
            {
                /*
                 * Do not update the connection state for the basic friendly name.
                 */
                if ((MyOption.OptionNumber == OptionsManagement.AvailableOptions.Basic_FriendlyName_981))
                {
                    return;
                }

                // Off the UI thread the same call is queued on the Dispatcher at Normal priority
                // and this invocation returns.
                if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        GetInstance_ConnectionChanged(sender, e);
                    }, System.Windows.Threading.DispatcherPriority.Normal);

                    return;
                }

                // The banner stays hidden for the TLS option 505 in every state, and for
                // auto-start 984 when the active interface is an MSRMini; every other option shows
                // it while offline.
                if (((MyOption.OptionNumber == OptionsManagement.AvailableOptions.Basic_AutoStart_984) && (Logic.Control.MSRInterface.GetInstance is Logic.Control.MSR.MSRMini)) || (MyOption.OptionNumber == OptionsManagement.AvailableOptions.Basic_Remote_TLS_505))
                {
                    NotOnline.Visibility = Visibility.Collapsed;
                }
                else
                {
                    NotOnline.Visibility = (Logic.Control.MSRInterface.GetInstance.IsOnline) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Keeps the change button of writable license options enabled only while a license can be
        /// created.
        /// </summary>
        void License_LicenseCreationPossibleChanged(object sender, EventArgs e)
        {
            if(MyOption == null)
            {
                return;
            }

            if(MyOption.ReadOnly)
            {
                return;
            }

            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    License_LicenseCreationPossibleChanged(sender, e);
                }, System.Windows.Threading.DispatcherPriority.Normal);

                return;
            }

            if(MyOption.IsLicenseOption)
            {
                ChangeValue.Visibility = Visibility.Visible;
                ChangeValue.IsEnabled = (License.LicenseCreationPossible) ? true : false;
            }
            else
            {
                ChangeValue.IsEnabled = true;
                ChangeValue.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Refreshes only the button and banner texts; the option name and value are not
        /// re-localized here.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            ChangeValueText.Text = GuiHelper.GetString("ChangeValue");
            NotOnlineText.Text = GuiHelper.GetString("NotOnline");
        }

        /// <summary>
        /// No reaction to external keys; touches are handled in Release.
        /// </summary>
        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er)
        {}

        public void Press(Point p)
        {}

        /// <summary>
        /// Only swaps the lock image; the hierarchy letter is unchanged.
        /// </summary>
        public void PasswordIsSet()
        {
            Lock.Background = (ImageBrush)Resources["LockOpen"];
        }

        public void SetOption(Option option, bool passwordSet)
        {
            MyOption = option;
            // Each call adds another handler, so Reset must run before the row is bound again.
            MyOption.ValueChanged += new EventHandler(MyOption_ValueChanged);
            OptionName.Text = option.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
            SetOptionValue(option);
            // Free maps to "F", Owner to "O" and any other hierarchy to "M"; Free options hide
            // both the lock and the letter.
            LockText.Text = (option.Hierarchy == Logic.Service.Option.HierarchyEnum.Free) ? "F" : ((option.Hierarchy == Logic.Service.Option.HierarchyEnum.Owner) ? "O" : "M");
            Lock.Background = (passwordSet) ? (ImageBrush)Resources["LockOpen"] : (ImageBrush)Resources["LockClosed"];
            Lock.Visibility = (option.Hierarchy == Logic.Service.Option.HierarchyEnum.Free) ? Visibility.Collapsed : Visibility.Visible;
            LockText.Visibility = (option.Hierarchy == Logic.Service.Option.HierarchyEnum.Free) ? Visibility.Collapsed : Visibility.Visible;
            // Pads to three digits, e.g. option 5 shows "005" and 981 shows "981".
            OptionNumber.Text = ((int)option.OptionNumber).ToString("000");
            // License options always show the button but enable it only when a license can be
            // created; other options keep it enabled and hide it when read-only.
            if(option.IsLicenseOption)
            {
                ChangeValue.Visibility = Visibility.Visible;
                ChangeValue.IsEnabled = (License.LicenseCreationPossible) ? true : false;
            }
            else
            {
                ChangeValue.IsEnabled = true;
                ChangeValue.Visibility = (option.ReadOnly) ? Visibility.Collapsed : Visibility.Visible; ;
            }
            NotOnline.Visibility = Visibility.Collapsed;
            // Collapses the banner first and re-evaluates it; it stays collapsed until the
            // option's MSR value has been read.
            GetInstance_ConnectionChanged(this, null);
        }

        /// <summary>
        /// Binds an MCU5 option; its name uses a larger font and wraps instead of ending in an
        /// ellipsis.
        /// </summary>
        internal void SetOption(Logic.Service.MCU5.MCU5Option option, bool passwordSet)
        {
            OptionName.FontSize = 28;
            OptionName.TextWrapping = TextWrapping.Wrap;
            OptionName.TextTrimming = TextTrimming.None;
            MyMCU5Option = option;
            MyMCU5Option.ValueChanged += new EventHandler(MyMCU5Option_ValueChanged);
            // An MCU5 option without BaseOption is shown as the serial number row: fixed number
            // "010", admin letter "A", and a German or English name by current language.
            if (option.BaseOption == null)
            {
                OptionName.Text = DisplayOptionsManagement.GetInstance.CurrentLanguage == Logic.Service.DisplayOptionsManagement.Language.de ? "Seriennummer" : "Serial number";
                SetOptionValue(option);
                LockText.Text = "A";
                Lock.Background = (passwordSet) ? (ImageBrush)Resources["LockOpen"] : (ImageBrush)Resources["LockClosed"];
                OptionNumber.Text = "010";
                ChangeValue.Visibility = Visibility.Visible;
                NotOnline.Visibility = Visibility.Collapsed;
                GetInstance_ConnectionChanged(this, null);
                return;
            }
            // Without a title in the current language the name is left empty.
            OptionName.Text = option.BaseOption.Titles.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? option.BaseOption.Titles[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
            SetOptionValue(option);
            LockText.Text = option.BaseOption.isAdmin ? "A" : "U";
            // Admin options show "A" and a closed lock until the password is set; user options
            // show "U" with an open lock.
            Lock.Background = (passwordSet || !option.BaseOption.isAdmin) ? (ImageBrush)Resources["LockOpen"] : (ImageBrush)Resources["LockClosed"];
            OptionNumber.Text = option.BaseOption.OptionNumber.ToString("000");
            // The change button appears only when the base option has a setter.
            ChangeValue.Visibility = option.BaseOption.Setter ? Visibility.Visible : Visibility.Collapsed;
            NotOnline.Visibility = Visibility.Collapsed;
            // This call returns at once while MyOption is null, so the banner stays collapsed
            // unless an Option is also bound.
            GetInstance_ConnectionChanged(this, null);
        }

        /// <summary>
        /// Re-renders the MCU5 value on the UI thread whenever the bound option reports a change.
        /// </summary>
        private void MyMCU5Option_ValueChanged(object sender, EventArgs e)
        {
            if (MyMCU5Option == null)
            {
                return;
            }
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    SetOptionValue(MyMCU5Option);
                }, System.Windows.Threading.DispatcherPriority.Normal);

                return;
            }
            SetOptionValue(MyMCU5Option);
        }

        /// <summary>
        /// Re-renders the value on the UI thread whenever the bound option reports a change.
        /// </summary>
        private void MyOption_ValueChanged(object sender, EventArgs e)
        {
            if(MyOption == null)
            {
                return;
            }
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    // The lambda reads MyOption when it runs; if Reset cleared it meanwhile,
                    // SetOptionValue receives null and returns.
                    SetOptionValue(MyOption);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                
                return;
            }

            SetOptionValue(MyOption);
        }

        /// <summary>
        /// Picks a format first by option number, then by runtime type; the first matching branch
        /// sets OptionValue.Text.
        /// </summary>
        private async void SetOptionValue(Option option)
        {
            if (option == null)
            {
                return;
            }

            // The system time row never shows the license checkbox, whatever LicenseEnabled says.
            if (option.OptionNumber == OptionsManagement.AvailableOptions.Basic_SystemTime_300)
            {
                cbLicense.Visibility = Visibility.Collapsed;
            }
            else
            {
                cbLicense.Visibility = LicenseEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
            string unit = "";
            if(option.OptionalUnitString != null)
            {
                // A unit starting with "@" is a resource key, e.g. "@Foo" shows
                // GuiHelper.GetString("Foo"); other units are used literally, and a null unit
                // gives an empty one.
                if(option.OptionalUnitString.StartsWith("@"))
                {
                    unit = GuiHelper.GetString(option.OptionalUnitString.Substring(1));
                }
                else
                {
                    unit = option.OptionalUnitString;
                }
            }
            // These four totals show ValueToString alone, without the unit.
            if ((option.OptionNumber == OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114) ||
                (option.OptionNumber == OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112) ||
                (option.OptionNumber == OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110) ||
                (option.OptionNumber == OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111))
            {
                if (option is OptionMSR)
                {
                    OptionValue.Text = option.ValueToString();
                }
                else
                {
                    OptionValue.Text = option.ValueToString();
                }
            }
            else if ((option.OptionNumber == OptionsManagement.AvailableOptions.Basic_MSR_DisplayBrightness_312) ||
                (option.OptionNumber == OptionsManagement.AvailableOptions.Basic_DipSwitch1_132) ||
                (option.OptionNumber == OptionsManagement.AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612) ||
                (option.OptionNumber == OptionsManagement.AvailableOptions.Basic_DipSwitch2_133) ||
                (option.OptionNumber == OptionsManagement.AvailableOptions.Basic_DipSwitch3_134) ||
                (option.OptionNumber == OptionsManagement.AvailableOptions.Basic_SystemTime_300))
            {
                // These options use ValueToString followed by a space and the unit; system time
                // additionally gets a smaller font.
                OptionValue.Text = option.ValueToString() + " " + unit;
                if (option.OptionNumber == OptionsManagement.AvailableOptions.Basic_SystemTime_300)
                {
                    OptionValue.FontSize = 33;
                }
            }
            else if (option.OptionNumber == OptionsManagement.AvailableOptions.Basic_DefaultWeight_205)
            {
                // The default weight is stored in kg and converted to the current weight unit,
                // formatted with "N" plus the option's decimal places, e.g. 2 places gives format
                // "N2".
                OptionValue.Text = WeightValue.GetValue(((OptionDouble)option).Value, WeightValue.WeightUnitEnum.kg, DisplayOptionsManagement.GetInstance.CurrentWeightUnit).ToString("N" + ((OptionDouble)option).DecimalPlaces.ToString()) + " " + 
                    WeightValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
            }
            else if (option is OptionString)
            {
                // String values are shown in lower case.
                OptionValue.Text = ((OptionString)option).Value.ToLower() + " " + unit;
            }
            else if (option is OptionInt)
            {
                OptionValue.Text = ((OptionInt)option).Value.ToString() + " " + unit;
            }
            else if (option is OptionDouble)
            {
                OptionValue.Text = ((OptionDouble)option).Value.ToString("N" + ((OptionDouble)option).DecimalPlaces.ToString()) + unit;
            }
            else if (option is OptionTime)
            {
                // The time unit label is chosen from the value cast to uint.
                OptionValue.Text = TimeValueConverter.FormatTime(((OptionTime)option).Value) + " " + TimeValueConverter.GetUnitStringForTime((uint)((OptionTime)option).Value);
            }
            else if (option is OptionSpeed)
            {
                OptionValue.Text = ((OptionSpeed)option).Value.GetValueStringForCurrentUnit(((OptionSpeed)option).CountDecimalDigits) + " " + SpeedValue.GetCurrentUnitString();
            }
            else if (option is OptionAcceleration)
            {
                OptionValue.Text = ((OptionAcceleration)option).Value.GetValueStringForCurrentUnit(1) + " " +
                    AccelerationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit);
            }
            else if (option is OptionElevation)
            {
                // Elevation decimals come from the global OptionsManagement setting, not from the
                // option.
                OptionValue.Text = ((OptionElevation)option).Value.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) + " " +
                    ElevationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
            }
            else if (option is OptionBool)
            {
                OptionValue.Text = ((OptionBool)option).ValueToString();
            }
            else if (option is OptionSelection)
            {
                // Shows the label for SelectedIndex in the current language, falling back to
                // English; an index missing from AvailableValues gives an empty text.
                OptionValue.Text = ((OptionSelection)option).AvailableValues.ContainsKey(((OptionSelection)option).SelectedIndex) ? (((OptionSelection)option).AvailableValues[((OptionSelection)option).SelectedIndex].ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ?
                    ((OptionSelection)option).AvailableValues[((OptionSelection)option).SelectedIndex][DisplayOptionsManagement.GetInstance.CurrentLanguage] : ((OptionSelection)option).AvailableValues[((OptionSelection)option).SelectedIndex][DisplayOptionsManagement.Language.en]) : "";
            }
            else
            {
                // Any other option type is logged and raises error E153_Option, leaving the
                // previous text in place.
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Unknown option value: " + option.GetType().ToString());
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_Option);
            }
        }

        /// <summary>
        /// MCU5 values are formatted by the option itself; only the checkbox visibility is decided
        /// here.
        /// </summary>
        private void SetOptionValue(Logic.Service.MCU5.MCU5Option option)
        {
            if(option == null)
            {
                return;
            }
            cbLicense.Visibility = LicenseEnabled ? Visibility.Visible : Visibility.Collapsed;
            OptionValue.Text = option.GetValueString();
        }

        /// <summary>
        /// True only while the checkbox is visible and checked; a hidden checkbox counts as not
        /// included.
        /// </summary>
        public bool IncludeInLicense
        {
            get
            {
                if(cbLicense.Visibility == Visibility.Visible)
                {
                    return cbLicense.IsChecked.Value;
                }

                return false;
            }
        }

        public event EventHandler ChangeValueRequested;

        public event EventHandler ShowInfoRequested;

        public event EventHandler ShowMissingLicense;

        /// <summary>
        /// Toggling license mode always clears the check; system time keeps the checkbox hidden.
        /// </summary>
        public void EnableLicense(bool enable)
        {
            LicenseEnabled = enable;
            cbLicense.IsChecked = false;
            if ((MyOption != null) && MyOption.OptionNumber == OptionsManagement.AvailableOptions.Basic_SystemTime_300)
            {
                cbLicense.Visibility = Visibility.Collapsed;
            }
            else
            {
                cbLicense.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A touch on an enabled, visible button requests a change; a touch on a disabled one may
        /// report a missing license; a touch elsewhere requests info.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, ChangeValue) && ChangeValue.IsEnabled && ChangeValue.IsVisible)
            {
                // No change while the banner shows the device offline.
                if(NotOnline.Visibility == Visibility.Visible)
                {
                    return;
                }

                // Re-checks the license at touch time, since creation may have become impossible
                // after the button was enabled.
                if ((MyMCU5Option == null) && MyOption.IsLicenseOption && !License.LicenseCreationPossible)
                {
                    return;
                }

                ChangeValueRequested(this, new EventArgs());
            }
            else if (GuiHelper.IsPointInControl(p, ChangeValue) && !ChangeValue.IsEnabled && ChangeValue.IsVisible)
            {
                if(NotOnline.Visibility == Visibility.Visible)
                {
                    return;
                }

                // A disabled button of a license option without license creation raises
                // ShowMissingLicense; other disabled cases do nothing.
                if ((MyMCU5Option == null) && MyOption.IsLicenseOption && !License.LicenseCreationPossible)
                {
                    ShowMissingLicense?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }
            else if (ShowInfoRequested != null)
            {
                ShowInfoRequested(this, new EventArgs());
            }
        }

        /// <summary>
        /// Pre-checks the checkbox for writable options without changing its visibility.
        /// </summary>
        public void SetIncludeLicense()
        {
            if(MyOption == null)
            {
                return;
            }

            if(MyOption.ReadOnly)
            {
                return;
            }

            cbLicense.IsChecked = true;
        }

        /// <summary>
        /// Hides and unchecks the checkbox, detaches both value handlers and clears MyOption;
        /// MyMCU5Option keeps its reference.
        /// </summary>
        public void Reset()
        {
            cbLicense.Visibility = Visibility.Collapsed;
            cbLicense.IsChecked = false;
            if (MyOption != null)
            {
                MyOption.ValueChanged -= MyOption_ValueChanged;
            }
            if(MyMCU5Option != null)
            {
                MyMCU5Option.ValueChanged -= MyMCU5Option_ValueChanged;
            }
            MyOption = null;
        }

        public void KeyboardInput(Key key, bool isDown = true)
        { }

        /// <summary>
        /// Returns false, so the row never consumes a back action.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
