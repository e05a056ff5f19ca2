/*
 * Shows a touch-driven settings panel for the display language, the display units of speed,
 * distance, acceleration, elevation, energy and weight, and the decimal digits of speed, distance
 * and elevation, plus two sliders and buttons for service and safety notes. The constructor fills
 * every combo box from the current settings before it hooks up SelectionChanged, so filling the
 * lists writes nothing back. Unit choices go to properties of the DisplayOptionsManagement
 * singleton and are saved only on OK or back, while decimal-digit choices go to OptionsManagement
 * options and are saved at once. Option ValueChanged events and profile state changes are pushed
 * back into the controls on the dispatcher thread. Input arrives as points through Press and
 * Release, which hit-test the controls themselves.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using static MCU_VI.Logic.Control.Sounds;
using MCU_VI.Logic.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;

namespace MCU_VI.GUI.Screens
{
    /// <summary>
    /// Interaction logic for QuickSettings.xaml
    /// </summary>
    public sealed partial class QuickSettings : UserControl, IGuiDialog
    {
        /// <summary>
        /// A single shared "0.001" item with Tag 3, created once in InitComboBoxes;
        /// CbUnitDistance_SelectionChanged adds it to and removes it from the distance
        /// decimal-digit list, and Contains and Remove can find it there only because it is the
        /// same instance.
        /// </summary>
        private ComboBoxItem KM3Digits;
        /// <summary>
        /// Raised from Release after OK has saved the display options; ShowSafetyNotes and
        /// ShowService are raised from Release too, each checked for subscribers first.
        /// </summary>
        public event EventHandler<EventArgs> Done;
        public event EventHandler ShowSafetyNotes;
        public event EventHandler ShowService;

        /// <summary>
        /// The order of steps matters: the sliders and visibility come first, then the
        /// profile-state subscription, then the lists are filled before their handlers and change
        /// subscriptions are attached.
        /// </summary>
        public QuickSettings()
        {
            this.InitializeComponent();

            // The same setup method serves both sliders, with true for the loudness slider and
            // false for the brightness slider, both on VolumeEnum.General.
            Loudness.SetToLoudnessSlider(true, VolumeEnum.General);
            MyBrightnessSlider.SetToLoudnessSlider(false, VolumeEnum.General);

            // Brightness label and slider are hidden when IsParaControl(false) is true and IsUT is
            // false.
            if (OptionsManagement.GetInstance.IsParaControl(false) && !OptionsManagement.GetInstance.IsUT)
            {
                BrightnessQuickSetting.Visibility = MyBrightnessSlider.Visibility = Visibility.Collapsed;
            }

            // Following the active instance keeps the Service button tied to whichever RMControl
            // instance is current.
            RMControl.ActiveInstanceChanged += this.RMControl_ActiveInstanceChanged;

            // Calling the handler with the current instance as both old and new removes a handler
            // that was never added, which C# treats as a no-op, then adds it once. The Service
            // button itself is not updated until the first state change arrives.
            this.RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(RMControl.GetInstance, RMControl.GetInstance));

            // The unit lists are built once here, while the language list is rebuilt on every
            // LanguageChanged, so only the language handler is subscribed to that event.
            this.InitComboBoxes();
            this.HandleLanguageChanged(this, new EventArgs());
            DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;

            // On a bicycle ergometer the elevation label and both elevation combo boxes are
            // hidden.
            if (OptionsManagement.IsBicycleErgometer)
            {
                this.ElevationQuickSetting.Visibility = this.cbUnitElevationDecimalDigits.Visibility = this.cbUnitElevation.Visibility = Visibility.Collapsed;
            }

            // These subscriptions make the digit combo boxes follow option changes made elsewhere;
            // the handlers can run on any thread.
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306).ValueChanged += SpeedDecimaldigits_ValueChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308).ValueChanged += ElevationDecimaldigits_ValueChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310).ValueChanged += DistanceDecimaldigits_ValueChanged;
        }

        /// <summary>
        /// Detaching from the old instance before attaching to the new one keeps exactly one
        /// subscription when the active instance changes.
        /// </summary>
        private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
        {
            e.OldInstance.CurrentProfileStateChanged -= this.RMControl_CurrentProfileStateChanged;
            e.NewInstance.CurrentProfileStateChanged += this.RMControl_CurrentProfileStateChanged;
        }

        private void SpeedDecimaldigits_ValueChanged(object sender, EventArgs e)
        {
            // WPF controls may only be touched on their dispatcher thread, so a call from another
            // thread is re-posted there and returns. The option value is used directly as an
            // index, which works because the items sit at indexes 0, 1 and 2 with matching tags.
            // Setting SelectedIndex raises SelectionChanged, which writes the same value back and
            // saves it.
            if (this.Dispatcher.Thread != Thread.CurrentThread) { this.Dispatcher.InvokeAsync(() => { this.SpeedDecimaldigits_ValueChanged(sender, e); }); return; }
            cbUnitSpeedDecimalDigits.SelectedIndex = (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306) as OptionInt).Value;
        }

        private void ElevationDecimaldigits_ValueChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread) { this.Dispatcher.InvokeAsync(() => { this.ElevationDecimaldigits_ValueChanged(sender, e); }); return; }
            cbUnitElevationDecimalDigits.SelectedIndex = (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308) as OptionInt).Value;
        }

        private void DistanceDecimaldigits_ValueChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread) { this.Dispatcher.InvokeAsync(() => { this.DistanceDecimaldigits_ValueChanged(sender, e); }); return; }
            // Value 3 maps to index 3, the KM3Digits item, which is in the list only while the
            // distance unit is km or miles.
            cbUnitDistanceDecimalDigits.SelectedIndex = (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310) as OptionInt).Value;
        }

        /// <summary>
        /// Each item carries its value in Tag and its display text in Content. Each item is
        /// pre-selected by comparing Tag with the current setting, and each SelectionChanged
        /// handler is attached only after its list is filled.
        /// </summary>
        private void InitComboBoxes()
        {
            KM3Digits = new ComboBoxItem();
            KM3Digits.Content = "0.001";
            KM3Digits.Tag = 3;

            ComboBoxItem item = new ComboBoxItem();
            item.Content = SpeedValue.GetUnitString(SpeedValue.UnitType.kmh);
            item.Tag = SpeedValue.UnitType.kmh;
            // Tag holds a boxed enum, so Equals matches only when the current unit has the same
            // enum type and value.
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            this.cbUnitSpeed.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = SpeedValue.GetUnitString(SpeedValue.UnitType.ms);
            item.Tag = SpeedValue.UnitType.ms;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            this.cbUnitSpeed.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = SpeedValue.GetUnitString(SpeedValue.UnitType.mph);
            item.Tag = SpeedValue.UnitType.mph;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            this.cbUnitSpeed.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = SpeedValue.GetUnitString(SpeedValue.UnitType.mmin);
            item.Tag = SpeedValue.UnitType.mmin;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            this.cbUnitSpeed.Items.Add(item);

            cbUnitSpeed.SelectionChanged += this.CbUnitSpeed_SelectionChanged;

            item = new ComboBoxItem();
            item.Content = "0";
            item.Tag = 0;
            // The digit items are added in the order of their tags (0, 1, 2), which the
            // ValueChanged handlers rely on when they set SelectedIndex from the option value.
            item.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306) == 0);
            this.cbUnitSpeedDecimalDigits.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "0.1";
            item.Tag = 1;
            item.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306) == 1);
            this.cbUnitSpeedDecimalDigits.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "0.01";
            item.Tag = 2;
            item.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306) == 2);
            this.cbUnitSpeedDecimalDigits.Items.Add(item);

            cbUnitSpeedDecimalDigits.SelectionChanged += this.CbUnitSpeedDecimalDigits_SelectionChanged;

            item = new ComboBoxItem();
            item.Content = AccelerationValue.GetUnitString(AccelerationValue.AccelerationUnitEnum.Exact);
            item.Tag = AccelerationValue.AccelerationUnitEnum.Exact;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit);
            this.cbUnitAcceleration.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = AccelerationValue.GetUnitString(AccelerationValue.AccelerationUnitEnum.Level);
            item.Tag = AccelerationValue.AccelerationUnitEnum.Level;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit);
            this.cbUnitAcceleration.Items.Add(item);

            cbUnitAcceleration.SelectionChanged += this.CbUnitAcceleration_SelectionChanged;

            item = new ComboBoxItem();
            item.Content = DistanceValue.GetUnitString(DistanceValue.DistanceUnitEnum.km);
            item.Tag = DistanceValue.DistanceUnitEnum.km;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
            this.cbUnitDistance.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = DistanceValue.GetUnitString(DistanceValue.DistanceUnitEnum.m);
            item.Tag = DistanceValue.DistanceUnitEnum.m;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
            this.cbUnitDistance.Items.Add(item);


            // The distance-unit list so far holds km and m; miles is appended further down, which
            // still gives the order km, m, miles.
            item = new ComboBoxItem();
            item.Content = "0";
            item.Tag = 0;
            item.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310) == 0);
            this.cbUnitDistanceDecimalDigits.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "0.1";
            item.Tag = 1;
            item.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310) == 1);
            this.cbUnitDistanceDecimalDigits.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "0.01";
            item.Tag = 2;
            item.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310) == 2);
            this.cbUnitDistanceDecimalDigits.Items.Add(item);

            // Placing KM3Digits fourth gives it index 3, equal to its Tag, so index and option
            // value stay aligned. For example, with km and an option value of 3, the list holds 0,
            // 0.1, 0.01 and 0.001, and 0.001 is selected.
            if (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.km || DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.miles)
            {
                cbUnitDistanceDecimalDigits.Items.Add(KM3Digits);
                KM3Digits.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310) == 3);
            }

            cbUnitDistanceDecimalDigits.SelectionChanged += this.CbUnitDistanceDecimalDigits_SelectionChanged;

            // Miles is added to the distance-unit list after the digit handler is hooked; only the
            // distance-unit list's own handler matters here, and that is attached just after.
            item = new ComboBoxItem();
            item.Content = DistanceValue.GetUnitString(DistanceValue.DistanceUnitEnum.miles);
            item.Tag = DistanceValue.DistanceUnitEnum.miles;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
            this.cbUnitDistance.Items.Add(item);

            cbUnitDistance.SelectionChanged += this.CbUnitDistance_SelectionChanged;

            // Elevation offers grade and Percent; these controls may already be collapsed by the
            // ergometer check in the constructor.
            item = new ComboBoxItem();
            item.Content = ElevationValue.GetUnitString(ElevationValue.ElevationUnitEnum.grade);
            item.Tag = ElevationValue.ElevationUnitEnum.grade;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
            this.cbUnitElevation.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = ElevationValue.GetUnitString(ElevationValue.ElevationUnitEnum.Percent);
            item.Tag = ElevationValue.ElevationUnitEnum.Percent;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
            this.cbUnitElevation.Items.Add(item);


            cbUnitElevation.SelectionChanged += this.CbUnitElevation_SelectionChanged;

            item = new ComboBoxItem();
            item.Content = "0";
            item.Tag = 0;
            item.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308) == 0);
            this.cbUnitElevationDecimalDigits.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "0.1";
            item.Tag = 1;
            item.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308) == 1);
            this.cbUnitElevationDecimalDigits.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "0.01";
            item.Tag = 2;
            item.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308) == 2);
            this.cbUnitElevationDecimalDigits.Items.Add(item);

            cbUnitElevationDecimalDigits.SelectionChanged += this.CbUnitElevationDecimalDigits_SelectionChanged;

            item = new ComboBoxItem();
            item.Content = EnergyValue.GetUnitString(EnergyValue.EnergyUnitEnum.kcal);
            item.Tag = EnergyValue.EnergyUnitEnum.kcal;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit);
            this.cbUnitEnergyConsumption.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = EnergyValue.GetUnitString(EnergyValue.EnergyUnitEnum.kj);
            item.Tag = EnergyValue.EnergyUnitEnum.kj;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit);
            this.cbUnitEnergyConsumption.Items.Add(item);

            cbUnitEnergyConsumption.SelectionChanged += this.CbUnitEnergyConsumption_SelectionChanged;

            item = new ComboBoxItem();
            item.Content = WeightValue.GetUnitString(WeightValue.WeightUnitEnum.kg);
            item.Tag = WeightValue.WeightUnitEnum.kg;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
            this.cbWeight.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = WeightValue.GetUnitString(WeightValue.WeightUnitEnum.lbs);
            item.Tag = WeightValue.WeightUnitEnum.lbs;
            item.IsSelected = item.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
            this.cbWeight.Items.Add(item);

            cbWeight.SelectionChanged += this.CbWeight_SelectionChanged;
        }

        /// <summary>
        /// AddedItems is empty when a selection is cleared rather than changed, so only a newly
        /// chosen item is acted on. Its Tag, 0 to 3, is written to the option, and
        /// OptionsManagement is saved at once, unlike the unit handlers.
        /// </summary>
        private void CbUnitElevationDecimalDigits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308) as OptionInt).Value = (int)((ComboBoxItem)e.AddedItems[0]).Tag;
                OptionsManagement.GetInstance.Save(false);
            }
        }

        /// <summary>
        /// Selecting KM3Digits writes 3 here, and the forced switch to index 2 in
        /// CbUnitDistance_SelectionChanged writes 2 through this same path.
        /// </summary>
        private void CbUnitDistanceDecimalDigits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310) as OptionInt).Value = (int)((ComboBoxItem)e.AddedItems[0]).Tag;
                OptionsManagement.GetInstance.Save(false);
            }
        }

        private void CbUnitSpeedDecimalDigits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306) as OptionInt).Value = (int)((ComboBoxItem)e.AddedItems[0]).Tag;
                OptionsManagement.GetInstance.Save(false);
            }
        }

        /// <summary>
        /// Weight, like the other unit choices, is only set on DisplayOptionsManagement here and
        /// persisted when OK or back calls Save.
        /// </summary>
        private void CbWeight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DisplayOptionsManagement.GetInstance.CurrentWeightUnit = (WeightValue.WeightUnitEnum)((ComboBoxItem)e.AddedItems[0]).Tag;
            }
        }

        /// <summary>
        /// Re-reads every label from GuiHelper.GetString and rebuilds the language list. The
        /// language handler is detached for the whole rebuild, because clearing the items and
        /// setting IsSelected raise SelectionChanged, which would otherwise write CurrentLanguage
        /// back during the rebuild.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            tOK.Text = GuiHelper.GetString("OK");
            cbLanguages.SelectionChanged -= CbLanguages_SelectionChanged;
            MyLanguage.Text = GuiHelper.GetString("Language");
            Units.Text = GuiHelper.GetString("Units");
            SpeedQuickSetting.Text = GuiHelper.GetString("SpeedQuickSetting");
            DistanceQuickSetting.Text = GuiHelper.GetString("DistanceQuickSetting");
            WeightQuickSetting.Text = GuiHelper.GetString("WeightQuickSetting");
            ElevationQuickSetting.Text = GuiHelper.GetString("ElevationQuickSetting");
            EnergyQuickSetting.Text = GuiHelper.GetString("EnergyQuickSetting");
            SoundVolumeQuickSetting.Text = GuiHelper.GetString("SoundVolumeQuickSetting");
            SafetyNotesQuickSetting.Text = GuiHelper.GetString("SafetyNotesQuickSetting");
            ServiceQuickSetting.Text = GuiHelper.GetString("ServiceQuickSetting");
            ServiceQuickSettingSub.Text = GuiHelper.GetString("ServiceQuickSettingSub");
            AccelerationQuickSetting.Text = GuiHelper.GetString("AccelerationQuickSetting");
            BrightnessQuickSetting.Text = GuiHelper.GetString("DisplayBrightness");
            // One item is created for each Language enum value, named after it and tagged with it.
            // Its flag brush comes from the resource named "<value>Flag", and its caption is
            // always looked up in English.
            cbLanguages.Items.Clear();
            foreach (DisplayOptionsManagement.Language l in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
            {
                ComboBoxItem itm = new ComboBoxItem();
                itm.Name = l.ToString();
                itm.VerticalAlignment = VerticalAlignment.Center;

                StackPanel panel = new StackPanel();
                panel.VerticalAlignment = VerticalAlignment.Center;
                panel.Orientation = Orientation.Horizontal;
                TextBlock img = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
                img.Background = (ImageBrush)this.Resources[l.ToString() + "Flag"];
                img.Width = 40;
                img.Margin = new Thickness(0, 0, 10, 0);
                panel.Children.Add(img);
                TextBlock txt = new TextBlock();
                txt.VerticalAlignment = VerticalAlignment.Center;
                // The no value is looked up under the key "no1" rather than its own name.
                if (l == DisplayOptionsManagement.Language.no)
                {
                    txt.Text = GuiHelper.GetString("no1", DisplayOptionsManagement.Language.en);
                }
                else
                {
                    txt.Text = GuiHelper.GetString(l.ToString(), DisplayOptionsManagement.Language.en);
                }
                panel.Children.Add(txt);
                itm.Content = panel;
                itm.Tag = l;
                // Selects the entry equal to the current language; the handler attached afterwards
                // reacts only to later user choices.
                itm.IsSelected = itm.Tag.Equals(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                cbLanguages.Items.Add(itm);
            }

            cbLanguages.SelectionChanged += CbLanguages_SelectionChanged;
        }

        /// <summary>
        /// A call from another thread is re-posted to the dispatcher at Normal priority, with a
        /// null sender. Stopped enables the Service button with the "Active" brush, hides the
        /// subtitle and uses font size 35. Any other state disables it with "InActive", shows the
        /// subtitle and uses size 25. Because Release checks Service.IsEnabled, ShowService can be
        /// raised only while the profile is stopped.
        /// </summary>
        private void RMControl_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread) { this.Dispatcher.InvokeAsync(() => { this.RMControl_CurrentProfileStateChanged(null, e); }, System.Windows.Threading.DispatcherPriority.Normal); return; }

            if (e.NewState == ProfileState.Stopped)
            {
                this.Service.IsEnabled = true;
                this.Service.Background = (ImageBrush)this.Resources["Active"];
                this.ServiceQuickSettingSub.Visibility = Visibility.Collapsed;
                this.ServiceQuickSetting.FontSize = 35;
            }
            else
            {
                this.Service.IsEnabled = false;
                this.Service.Background = (ImageBrush)this.Resources["InActive"];
                this.ServiceQuickSettingSub.Visibility = Visibility.Visible;
                this.ServiceQuickSetting.FontSize = 25;
            }
        }

        /// <summary>
        /// Acceleration unit is set only in memory; it is saved later by Release or DoGUIBack.
        /// </summary>
        private void CbUnitAcceleration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit = (AccelerationValue.AccelerationUnitEnum)((ComboBoxItem)e.AddedItems[0]).Tag;
            }
        }

        /// <summary>
        /// Besides storing the unit, this keeps the 0.001 digit choice available only for km and
        /// miles.
        /// </summary>
        private void CbUnitDistance_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DisplayOptionsManagement.GetInstance.CurrentDistanceUnit = (DistanceValue.DistanceUnitEnum)((ComboBoxItem)e.AddedItems[0]).Tag;

                if (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.km || DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.miles)
                {
                    // Contains prevents adding the shared KM3Digits item twice when switching from
                    // km to miles, and IsSelected is then reapplied from the stored option value.
                    if(!cbUnitDistanceDecimalDigits.Items.Contains(KM3Digits))
                        cbUnitDistanceDecimalDigits.Items.Add(KM3Digits);
                    
                    KM3Digits.IsSelected = (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310) == 3);
                }
                else
                {
                    if (cbUnitDistanceDecimalDigits.Items.Contains(KM3Digits))
                    {
                        // If 0.001 was selected, the selection is first moved off it so the option
                        // does not keep 3 after the item is gone. With four items, Count - 2 gives
                        // index 2, the "0.01" item, and its handler stores 2 and saves.
                        if (KM3Digits.IsSelected)
                            cbUnitDistanceDecimalDigits.SelectedIndex = cbUnitDistanceDecimalDigits.Items.Count - 2;    //Preselect 0.01 or 0,01 respictively

                        // Removal happens after the reselection, so the item being removed is no
                        // longer the selected one.
                        cbUnitDistanceDecimalDigits.Items.Remove(KM3Digits);
                    }
                }
            }
        }

        /// <summary>
        /// Energy unit is set only in memory and saved later by Release or DoGUIBack.
        /// </summary>
        private void CbUnitEnergyConsumption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit = (EnergyValue.EnergyUnitEnum)((ComboBoxItem)e.AddedItems[0]).Tag;
            }
        }

        private void CbUnitElevation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DisplayOptionsManagement.GetInstance.CurrentElevationUnit = (ElevationValue.ElevationUnitEnum)((ComboBoxItem)e.AddedItems[0]).Tag;
            }
        }

        private void CbUnitSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DisplayOptionsManagement.GetInstance.CurrentSpeedUnit = (SpeedValue.UnitType)((ComboBoxItem)e.AddedItems[0]).Tag;
            }
        }

        /// <summary>
        /// Assigning CurrentLanguage may raise LanguageChanged, which calls HandleLanguageChanged;
        /// that method detaches this handler while it rebuilds the list.
        /// </summary>
        private void CbLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DisplayOptionsManagement.GetInstance.CurrentLanguage = (DisplayOptionsManagement.Language)((ComboBoxItem)e.AddedItems[0]).Tag;
            }
        }

        /// <summary>
        /// Reacts only to key releases: releasing Stop while the profile is running pauses it.
        /// Presses and all other keys are ignored.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            foreach (KeyboardKeyChangedEventArgs.KeyEvent ke in er.ChangedKeys)
            {
                if (!ke.IsDown)
                {
                    if (ke.Key == KeyboardKey.Stop && BasicControl.GetInstance.CurrentProfileState == ProfileState.Running)
                    {
                        BasicControl.GetInstance.PauseProfile(true);
                    }
                }
            }
        }

        /// <summary>
        /// Hit-tests the combo boxes in a fixed order and opens the drop-down of the first one
        /// under the point; the weight box also takes focus. When any drop-down opens, the shared
        /// hover element is hidden under GuiHelper.HoverElementLock.
        /// </summary>
        public void Press(Point p)
        {
            bool isDroppeddown = false;

            if (GuiHelper.IsPointInControl(p, cbWeight))
            {
                cbWeight.Focus();
                cbWeight.IsDropDownOpen = true;
                isDroppeddown = true;
            }
            else if (GuiHelper.IsPointInControl(p, cbLanguages))
            {
                this.cbLanguages.IsDropDownOpen = true;
                isDroppeddown = true;
            }
            else if (GuiHelper.IsPointInControl(p, cbUnitAcceleration))
            {
                this.cbUnitAcceleration.IsDropDownOpen = true;
                isDroppeddown = true;
            }
            else if (GuiHelper.IsPointInControl(p, cbUnitDistance))
            {
                this.cbUnitDistance.IsDropDownOpen = true;
                isDroppeddown = true;
            }
            else if (GuiHelper.IsPointInControl(p, cbUnitElevation))
            {
                this.cbUnitElevation.IsDropDownOpen = true;
                isDroppeddown = true;
            }
            else if (GuiHelper.IsPointInControl(p, cbUnitEnergyConsumption))
            {
                this.cbUnitEnergyConsumption.IsDropDownOpen = true;
                isDroppeddown = true;
            }
            else if (GuiHelper.IsPointInControl(p, cbUnitSpeed))
            {
                this.cbUnitSpeed.IsDropDownOpen = true;
                isDroppeddown = true;
            }
            else if (GuiHelper.IsPointInControl(p, cbUnitSpeedDecimalDigits))
            {
                this.cbUnitSpeedDecimalDigits.IsDropDownOpen = true;
                isDroppeddown = true;
            }
            else if (GuiHelper.IsPointInControl(p, cbUnitElevationDecimalDigits))
            {
                this.cbUnitElevationDecimalDigits.IsDropDownOpen = true;
                isDroppeddown = true;
            }
            else if (GuiHelper.IsPointInControl(p, cbUnitDistanceDecimalDigits))
            {
                this.cbUnitDistanceDecimalDigits.IsDropDownOpen = true;
                isDroppeddown = true;
            }

            if (isDroppeddown)
            {
                lock (GuiHelper.HoverElementLock)
                {
                    GuiHelper.HoverElement.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Acts on release rather than press, and at most one branch runs per release, in the order
        /// OK, Service, SafetyNotes. OK counts only while visible; it saves the display options
        /// before raising Done, so subscribers see them saved. Service counts only while enabled.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, Ok) && Ok.Visibility == Visibility.Visible)
            {
                DisplayOptionsManagement.GetInstance.Save();

                if (this.Done != null)
                {
                    this.Done(this, new EventArgs());
                }
            }
            else if (GuiHelper.IsPointInControl(p, Service) && Service.IsEnabled)
            {
                if (this.ShowService != null)
                {
                    this.ShowService(this, new EventArgs());
                }
            }
            else if (GuiHelper.IsPointInControl(p, SafetyNotes))
            {
                if (this.ShowSafetyNotes != null)
                {
                    this.ShowSafetyNotes(this, new EventArgs());
                }
            }
        }

        public void Reset()
        {
        }

        internal void KeyboardInput(Key key)
        {
        }

        void IGuiDialog.KeyboardInput(Key key, bool isDown)
        {
        }

        /// <summary>
        /// Persists the display options just as OK does, but does not raise Done and returns false.
        /// </summary>
        public bool DoGUIBack()
        {
            DisplayOptionsManagement.GetInstance.Save();
            return false;
        }
    }
}
