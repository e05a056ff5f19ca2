/*
 * Edits the treadmill position-control settings on two vertical belt drawings. One drawing has
 * nine zones, each with an acceleration level. The other has three parts for fixed mode, with
 * front and rear accelerations and speed differences. DoReset reads the stored distances from the
 * PositionControl singleton, converts centimetres to pixels and lays out every zone grid and
 * boundary marker. The mouse handlers then let the user drag a marker, which resizes the two zones
 * on either side of that boundary. Zone accelerations are written to the singleton as soon as a
 * combo box selection changes; distances, fixed-mode values and speed differences are written when
 * Release hits the Done button, which then raises Done.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MCU_VI.GUI.Common;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.Treadmill.PositionControl;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for PositionControlSettings.xaml
    /// </summary>
    public partial class PositionControlSettings : UserControl, IGuiDialog
    {
        /// <summary>
        /// Marker grid being dragged, or null when no drag is active. While it is null, mouse moves
        /// only refresh the distance labels.
        /// </summary>
        Grid ControlToMove;

        /// <summary>
        /// Raised after the Done button is released, once every setting has been stored and
        /// ApplyFixedSettingsChanges has run.
        /// </summary>
        public event EventHandler Done;

        /// <summary>
        /// Zone combo boxes indexed like PositionControl.Instance.Zones. Slot 4 holds null because
        /// the fifth zone has no acceleration box. InitComboBoxes skips that slot and uses it to
        /// switch to negative labels for every zone after it.
        /// </summary>
        List<ComboBox> comboBox = new List<ComboBox>();
        /// <summary>
        /// Zone grids in belt order, so index i matches Zones[i]. Release reads their pixel heights
        /// to turn them back into distances.
        /// </summary>
        List<Grid> Zgrids = new List<Grid>();

        /// <summary>
        /// Pixel height of the belt drawing, which starts at y = 22 and ends at MaxHeight + 22.
        /// Inside this class this field hides the inherited FrameworkElement.MaxHeight, so every
        /// use here reads 401.
        /// </summary>
        int MaxHeight = 401;

        public PositionControlSettings()
        {
            InitializeComponent();
            // The comboBox list is still empty at this point, so this call fills only the two
            // fixed-mode boxes. The zone boxes get their items when DoReset calls InitComboBoxes
            // again.
            InitComboBoxes();
            comboBox.Add(cZ1);
            comboBox.Add(cZ2);
            comboBox.Add(cZ3);
            comboBox.Add(cZ4);
            comboBox.Add(null);
            comboBox.Add(cZ6);
            comboBox.Add(cZ7);
            comboBox.Add(cZ8);
            comboBox.Add(cZ9);

            Zgrids.Add(Z1);
            Zgrids.Add(Z2);
            Zgrids.Add(Z3);
            Zgrids.Add(Z4);
            Zgrids.Add(Z5);
            Zgrids.Add(Z6);
            Zgrids.Add(Z7);
            Zgrids.Add(Z8);
            Zgrids.Add(Z9);


            // Called once right away so the texts are set before any language change arrives.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, EventArgs.Empty);
            DisplayOptionsManagement.GetInstance.SpeedUnitChanged += GetInstance_SpeedUnitChanged;
        }

        /// <summary>
        /// Reloads both speed differences from the stored settings, shown in the newly chosen unit.
        /// Values edited but not yet saved with Done are replaced.
        /// </summary>
        void GetInstance_SpeedUnitChanged(object sender, EventArgs e)
        {
            FrontSpeedDiff.CurrentValue = PositionControl.Instance.SettingsModeFixed.SpeedDiffPerMeterFront.GetValueForCurrentUnit();
            RearSpeedDiff.CurrentValue = PositionControl.Instance.SettingsModeFixed.SpeedDiffPerMeterRear.GetValueForCurrentUnit();
        }

        /// <summary>
        /// Fills each zone box and both fixed-mode boxes with levels from 0 up to the maximum
        /// acceleration level. It preselects the stored level, or level 0 when none is stored. Tag
        /// holds the positive level; only the shown text turns negative.
        /// </summary>
        void InitComboBoxes()
        {
            bool allowNegative = false;

            for (int i = 0; i < comboBox.Count; i ++)
            {
                // The null slot stands for the fifth zone. It gets no items, and every box after
                // it shows negative levels.
                if (comboBox[i] == null)
                {
                    allowNegative = true;
                    continue;
                }

                comboBox[i].Items.Clear();
                for (int j = 0; j <= OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level); j++)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Name = "pos" + j.ToString();
                    // j - j * 2 equals -j, so an item with Tag 3 is shown as "-3".
                    item.Content = allowNegative ? (j - (j * 2)).ToString() : j.ToString();
                    item.Tag = j;
                    // A null acceleration is treated as level 0.
                    if (PositionControl.Instance.Zones[i].Acceleration == null)
                    {
                        if (j == 0)
                        {
                            item.IsSelected = true;
                        }
                    }                    
                    else if (j == PositionControl.Instance.Zones[i].Acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level))
                    {
                        item.IsSelected = true;
                    }
                    comboBox[i].Items.Add(item);
                }
            }


            cZ1fixed.Items.Clear();
            cZ3fixed.Items.Clear();

            allowNegative = false;

            // Pass 0 fills the front box cZ1fixed with positive labels; pass 1 fills the rear box
            // cZ3fixed with negative ones.
            for (int i = 0; i < 2; i ++)
            {
                if (i == 1) allowNegative = true;
                for (int j = 0; j <= OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level); j++)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = allowNegative ? (j - (j * 2)).ToString() : j.ToString();
                    item.Tag = j;
                    if (((i == 0) ? PositionControl.Instance.SettingsModeFixed.AccelerationFront : PositionControl.Instance.SettingsModeFixed.AccelerationRear) == null)
                    {
                        if (j == 0)
                        {
                            item.IsSelected = true;
                        }
                    }
                    else if (j == ((i == 0) ? PositionControl.Instance.SettingsModeFixed.AccelerationFront.GetValue(AccelerationValue.AccelerationUnitEnum.Level) : PositionControl.Instance.SettingsModeFixed.AccelerationRear.GetValue(AccelerationValue.AccelerationUnitEnum.Level)))
                    {
                        item.IsSelected = true;
                    }

                    switch (i)
                    {
                        case 0:
                            cZ1fixed.Items.Add(item);
                            break;
                        case 1:
                            cZ3fixed.Items.Add(item);
                            break;
                    }
                }
            }
        } 

        #region IGuiDialog implementation

        /// <summary>
        /// Returns false unconditionally.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }

        public void ExternalKeysChanged(MCU_VI.Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("PositionControlSettings");
            HeaderAccelMode.Text = GuiHelper.GetString("PositionAccelMode");
            HeaderFixedMode.Text = GuiHelper.GetString("PositionFixedMode");
            tDone.Text = GuiHelper.GetString("Done");
        }

        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
        }

        /// <summary>
        /// The two checks are independent, so a point inside both controls is passed to both.
        /// </summary>
        public void Press(System.Windows.Point p)
        {
            if (GuiHelper.IsPointInControl(p, FrontSpeedDiff))
            {
                FrontSpeedDiff.Press(p);
            }
            if (GuiHelper.IsPointInControl(p, RearSpeedDiff))
            {
                RearSpeedDiff.Press(p);
            }
        }

        /// <summary>
        /// Any release ends a marker drag first. The point then goes to the first of the two speed
        /// controls or the Done button that contains it.
        /// </summary>
        public void Release(System.Windows.Point p)
        {
            ControlToMove = null;
            if (GuiHelper.IsPointInControl(p, FrontSpeedDiff))
            {
                FrontSpeedDiff.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, RearSpeedDiff))
            {
                RearSpeedDiff.Release(p);
            }            
            else if (GuiHelper.IsPointInControl(p, bDone))
            {
                // save settings
                double PixelHeightIn_CM = MaxHeight / (double)PositionControl.Instance.MaxLen_CM;
                // The factor above is pixels per centimetre. Distances are cumulative: a zone's
                // end is its own height in cm plus the previous zone's stored end, truncated to
                // int. Example: MaxLen_CM 802 gives 0.5 px/cm, so Z1 at 50 px ends at 100 cm and
                // Z2 at 25 px ends at 50 + 100 = 150 cm.
                for (int i = 0; i < Zgrids.Count; i ++)
                {                    
                    PositionControl.Instance.Zones[i].MaxDistance_CM = (int)(Zgrids[i].Height / PixelHeightIn_CM + ((i > 0) ? PositionControl.Instance.Zones[i - 1].MaxDistance_CM : 0));
                }
                
                // The fixed drawing stores two boundaries. Begin is Z1fixed's height in cm, and
                // end adds Z2fixed's height to begin. Z3fixed runs to the belt end and is not
                // stored.
                PositionControl.Instance.SettingsModeFixed.BeginDistanceDead_cm = (int)(Z1fixed.Height / PixelHeightIn_CM);
                PositionControl.Instance.SettingsModeFixed.EndDistanceDead_cm = (int)(Z2fixed.Height / PixelHeightIn_CM) + PositionControl.Instance.SettingsModeFixed.BeginDistanceDead_cm;

                // Speed differences are stored together with the unit currently shown, so the
                // number and its unit stay matched.
                PositionControl.Instance.SettingsModeFixed.SpeedDiffPerMeterFront = new Logic.BaseUnits.SpeedValue(FrontSpeedDiff.CurrentValue, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                PositionControl.Instance.SettingsModeFixed.SpeedDiffPerMeterRear = new Logic.BaseUnits.SpeedValue(RearSpeedDiff.CurrentValue, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                // Levels come from the selected item's Tag, which is positive even for the rear
                // box's negative labels. Zone accelerations are not set here because
                // cZX_SelectionChanged has already written them.
                PositionControl.Instance.SettingsModeFixed.AccelerationRear = new Logic.BaseUnits.AccelerationValue((int)(cZ3fixed.SelectedItem as ComboBoxItem).Tag, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
                PositionControl.Instance.SettingsModeFixed.AccelerationFront = new Logic.BaseUnits.AccelerationValue((int)(cZ1fixed.SelectedItem as ComboBoxItem).Tag, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
                // Apply runs after every fixed value is set, and Done is raised last, after Apply.
                PositionControl.Instance.ApplyFixedSettingsChanges();
                if (Done != null) Done(this, EventArgs.Empty);
            }
        }

        public void Reset()
        {
            DoReset(true);
        }
        
        /// <summary>
        /// Rebuilds the combo boxes and lays out both drawings from the stored settings. first
        /// marks the outer call: on an exception the settings are reset to defaults and the layout
        /// is retried once with first false. A second failure is only logged.
        /// </summary>
        void DoReset(bool first)
        {
            InitComboBoxes();
            // calc height for each zone
            if (PositionControl.Instance.MaxLen_CM == 0) return;
            // The return above keeps the cm-to-pixel factor from dividing by a zero belt length.
            // The combo boxes are still filled in that case.
            try
            {
                // Pixels per centimetre. For example, MaxLen_CM 401 gives 1.0, so a zone ending at
                // 100 cm puts its boundary 100 px below the belt top.
                double PixelHeightIn_CM = MaxHeight / (double)PositionControl.Instance.MaxLen_CM;
                Z1.Height = PositionControl.Instance.Zones[0].MaxDistance_CM * PixelHeightIn_CM;
                // Each marker's top sits 15 px above its zone's bottom edge, the same offset the
                // drag handler uses. At 1 px/cm with the belt top at 22, a zone ending at 100 cm
                // puts B1 at 107.
                B1.Margin = new Thickness(0, Z1.Margin.Top + Z1.Height - 15, 0, 0);

                Z2.Margin = new Thickness(63, 22 + PositionControl.Instance.Zones[0].MaxDistance_CM * PixelHeightIn_CM, 54, 0);
                // Each middle zone starts where the previous one ends. Its height is the gap
                // between two cumulative distances: ends of 100 cm and 250 cm give 150 px at 1
                // px/cm.
                Z2.Height = (PositionControl.Instance.Zones[1].MaxDistance_CM - PositionControl.Instance.Zones[0].MaxDistance_CM) * PixelHeightIn_CM;
                B2.Margin = new Thickness(0, Z2.Margin.Top + Z2.Height - 15, 0, 0);

                Z3.Margin = new Thickness(63, Z2.Margin.Top + Z2.Height, 54, 0);
                Z3.Height = (PositionControl.Instance.Zones[2].MaxDistance_CM - PositionControl.Instance.Zones[1].MaxDistance_CM) * PixelHeightIn_CM;
                B3.Margin = new Thickness(0, Z3.Margin.Top + Z3.Height - 15, 0, 0);

                Z4.Margin = new Thickness(63, Z3.Margin.Top + Z3.Height, 54, 0);
                Z4.Height = (PositionControl.Instance.Zones[3].MaxDistance_CM - PositionControl.Instance.Zones[2].MaxDistance_CM) * PixelHeightIn_CM;
                B4.Margin = new Thickness(0, Z4.Margin.Top + Z4.Height - 15, 0, 0);

                Z5.Margin = new Thickness(63, Z4.Margin.Top + Z4.Height, 54, 0);
                Z5.Height = (PositionControl.Instance.Zones[4].MaxDistance_CM - PositionControl.Instance.Zones[3].MaxDistance_CM) * PixelHeightIn_CM;
                B5.Margin = new Thickness(0, Z5.Margin.Top + Z5.Height - 15, 0, 0);

                Z6.Margin = new Thickness(63, Z5.Margin.Top + Z5.Height, 54, 0);
                Z6.Height = (PositionControl.Instance.Zones[5].MaxDistance_CM - PositionControl.Instance.Zones[4].MaxDistance_CM) * PixelHeightIn_CM;
                B6.Margin = new Thickness(0, Z6.Margin.Top + Z6.Height - 15, 0, 0);

                Z7.Margin = new Thickness(63, Z6.Margin.Top + Z6.Height, 54, 0);
                Z7.Height = (PositionControl.Instance.Zones[6].MaxDistance_CM - PositionControl.Instance.Zones[5].MaxDistance_CM) * PixelHeightIn_CM;
                B7.Margin = new Thickness(0, Z7.Margin.Top + Z7.Height - 15, 0, 0);

                Z8.Margin = new Thickness(63, Z7.Margin.Top + Z7.Height, 54, 0);
                Z8.Height = (PositionControl.Instance.Zones[7].MaxDistance_CM - PositionControl.Instance.Zones[6].MaxDistance_CM) * PixelHeightIn_CM;
                B8.Margin = new Thickness(0, Z8.Margin.Top + Z8.Height - 15, 0, 0);

                Z9.Margin = new Thickness(63, Z8.Margin.Top + Z8.Height, 54, 0);
                // The last zone takes whatever is left down to the belt bottom. It is floored at 0
                // when the stored distances run past the belt.
                double tmp = MaxHeight + 22 - Z9.Margin.Top;
                if (tmp < 0) tmp = 0;
                Z9.Height = tmp;
                B9.Margin = new Thickness(0, Z9.Margin.Top + Z9.Height - 15, 0, 0);

                // The labels are computed from the grids just laid out, so this call must follow
                // the zone layout.
                SetLabelTexts();
                
                    // Fixed mode: Z1fixed spans from 0 to the begin distance, Z2fixed from begin
                    // to end, and Z3fixed from end to the full belt length.
                    Z1fixed.Height = PositionControl.Instance.SettingsModeFixed.BeginDistanceDead_cm * PixelHeightIn_CM;
                    B1fixed.Margin = new Thickness(0, Z1fixed.Margin.Top + Z1fixed.Height - 15, 0, 0);
                    Z2fixed.Margin = new Thickness(63, 22 + PositionControl.Instance.SettingsModeFixed.BeginDistanceDead_cm * PixelHeightIn_CM, 54, 0);
                    Z2fixed.Height = (PositionControl.Instance.SettingsModeFixed.EndDistanceDead_cm - PositionControl.Instance.SettingsModeFixed.BeginDistanceDead_cm) * PixelHeightIn_CM;
                    B2fixed.Margin = new Thickness(0, Z2fixed.Margin.Top + Z2fixed.Height - 15, 0, 0);
                    Z3fixed.Margin = new Thickness(63, Z2fixed.Margin.Top + Z2fixed.Height, 54, 0);
                    Z3fixed.Height = (PositionControl.Instance.MaxLen_CM - PositionControl.Instance.SettingsModeFixed.EndDistanceDead_cm) * PixelHeightIn_CM ;
                    FrontSpeedDiff.CurrentValue = PositionControl.Instance.SettingsModeFixed.SpeedDiffPerMeterFront.GetValueForCurrentUnit();
                    RearSpeedDiff.CurrentValue = PositionControl.Instance.SettingsModeFixed.SpeedDiffPerMeterRear.GetValueForCurrentUnit();
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "error setting position control settings: " + ex.Message + ", reset to default");
                if (first)
                {
                    PositionControl.Instance.ResetValuesToDefault();
                    DoReset(false);
                }
            }
        }
        #endregion

        /// <summary>
        /// Starts a drag by storing the marker that belongs to the pressed handle. Handles exist
        /// for the eight zone boundaries and the two fixed-mode boundaries. The event is marked
        /// handled for any sender.
        /// </summary>
        private void UserControl_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender == eB1)
            {
                ControlToMove = B1;
            }
            else if (sender == eB2)
            {
                ControlToMove = B2;
            }
            else if (sender == eB3)
            {
                ControlToMove = B3;
            }
            else if (sender == eB4)
            {
                ControlToMove = B4;
            }
            else if (sender == eB5)
            {
                ControlToMove = B5;
            }
            else if (sender == eB6)
            {
                ControlToMove = B6;
            }
            else if (sender == eB7)
            {
                ControlToMove = B7;
            }
            else if (sender == eB8)
            {
                ControlToMove = B8;
            }

            else if (sender == eB1fixed)
            {
                ControlToMove = B1fixed;
            }
            else if (sender == eB2fixed)
            {
                ControlToMove = B2fixed;
            }

            e.Handled = true;
        }
        
        /// <summary>
        /// move marker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Clamps the pointer so a boundary cannot pass its neighbours, then moves the marker
            // and resizes only the zones directly above and below it.
            if (ControlToMove == null)
            {
                SetLabelTexts();
                e.Handled = true;
                return;
            }
            
            // contrain limits
            Point p = e.GetPosition(BeltGrid);
                        
            if (ControlToMove == B1)
            {
                // B1's floor is the belt top, which is Z1's top of 22.
                if (p.Y < Z1.Margin.Top) p.Y = Z1.Margin.Top;
                // Each marker is held between the top of the zone above it and the bottom of the
                // zone below it. For example, B3 with Z3 starting at 150 and Z4 ending at 260
                // stays within 150 to 260.
                if (p.Y > Z2.Margin.Top + Z2.Height) p.Y = Z2.Margin.Top + Z2.Height;
            }
            else if (ControlToMove == B2)
            {
                if (p.Y < Z2.Margin.Top) p.Y = Z2.Margin.Top;
                if (p.Y > Z3.Margin.Top + Z3.Height) p.Y = Z3.Margin.Top + Z3.Height;
            }
            else if (ControlToMove == B3)
            {
                if (p.Y < Z3.Margin.Top) p.Y = Z3.Margin.Top;
                if (p.Y > Z4.Margin.Top + Z4.Height) p.Y = Z4.Margin.Top + Z4.Height;
            }
            else if (ControlToMove == B4)
            {
                if (p.Y < Z4.Margin.Top) p.Y = Z4.Margin.Top;
                if (p.Y > Z5.Margin.Top + Z5.Height) p.Y = Z5.Margin.Top + Z5.Height;
            }
            else if (ControlToMove == B5)
            {
                if (p.Y < Z5.Margin.Top) p.Y = Z5.Margin.Top;
                if (p.Y > Z6.Margin.Top + Z6.Height) p.Y = Z6.Margin.Top + Z6.Height;
            }
            else if (ControlToMove == B6)
            {
                if (p.Y < Z6.Margin.Top) p.Y = Z6.Margin.Top;
                if (p.Y > Z7.Margin.Top + Z7.Height) p.Y = Z7.Margin.Top + Z7.Height;
            }
            else if (ControlToMove == B7)
            {
                if (p.Y < Z7.Margin.Top) p.Y = Z7.Margin.Top;
                if (p.Y > Z8.Margin.Top + Z8.Height) p.Y = Z8.Margin.Top + Z8.Height;
            }
            else if (ControlToMove == B8)
            {
                if (p.Y < Z8.Margin.Top) p.Y = Z8.Margin.Top;
                // The last boundary of each drawing may go down to the belt bottom, MaxHeight +
                // 22.
                if (p.Y > MaxHeight + 22) p.Y = MaxHeight + 22;
            }
            else if (ControlToMove == B1fixed)
            {
                // Fixed-mode markers belong to their own grid, so the point is measured again
                // against BeltGridFixed.
                p = e.GetPosition(BeltGridFixed);
                if (p.Y < Z1fixed.Margin.Top) p.Y = Z1fixed.Margin.Top;
                if (p.Y > Z2fixed.Margin.Top + Z2fixed.Height) p.Y = Z2fixed.Margin.Top + Z2fixed.Height;
            }
            else if (ControlToMove == B2fixed)
            {
                p = e.GetPosition(BeltGridFixed);
                if (p.Y < Z2fixed.Margin.Top) p.Y = Z2fixed.Margin.Top;
                if (p.Y > MaxHeight + 22) p.Y = MaxHeight + 22;
            }


            // The marker's top goes 15 px above the pointer, matching the offset DoReset uses.
            ControlToMove.Margin = new Thickness(0, p.Y - 15, 0, 0);

            if (ControlToMove == B1)
            {
                // Z1 spans from the belt top at 22 to the pointer, floored at 0. Z2 then starts at
                // the pointer and keeps its old bottom, which is Z3's top.
                Z1.Height = (p.Y - 22 < 0) ? 0 : p.Y - 22;
                Z2.Margin = new Thickness(63, p.Y, 54, 0);
                Z2.Height = Z3.Margin.Top - p.Y;
            }
            if (ControlToMove == B2)
            {
                // Example: B2 dropped at 200, with Z2 starting at 150 and Z4 starting at 260,
                // makes Z2 50 px tall and Z3 start at 200 with 60 px.
                Z2.Height = p.Y - Z2.Margin.Top;
                Z3.Margin = new Thickness(63, p.Y, 54, 0);
                Z3.Height = Z4.Margin.Top - p.Y;
            }
            if (ControlToMove == B3)
            {
                Z3.Height = p.Y - Z3.Margin.Top;
                Z4.Margin = new Thickness(63, p.Y, 54, 0);
                Z4.Height = Z5.Margin.Top - p.Y;
            }
            if (ControlToMove == B4)
            {
                Z4.Height = p.Y - Z4.Margin.Top;
                Z5.Margin = new Thickness(63, p.Y, 54, 0);
                Z5.Height = Z6.Margin.Top - p.Y;
            }
            if (ControlToMove == B5)
            {
                Z5.Height = p.Y - Z5.Margin.Top;
                Z6.Margin = new Thickness(63, p.Y, 54, 0);
                Z6.Height = Z7.Margin.Top - p.Y;
            }
            if (ControlToMove == B6)
            {
                Z6.Height = p.Y - Z6.Margin.Top;
                Z7.Margin = new Thickness(63, p.Y, 54, 0);
                Z7.Height = Z8.Margin.Top - p.Y;
            }
            if (ControlToMove == B7)
            {
                Z7.Height = p.Y - Z7.Margin.Top;
                Z8.Margin = new Thickness(63, p.Y, 54, 0);
                Z8.Height = Z9.Margin.Top - p.Y;
            }
            if (ControlToMove == B8)
            {
                Z8.Height = p.Y - Z8.Margin.Top;
                Z9.Margin = new Thickness(63, p.Y, 54, 0);
                // Z9 always ends at the belt bottom, so its height is what remains below the
                // pointer.
                Z9.Height = MaxHeight + 22 - p.Y;
            }

            if (ControlToMove == B1fixed)
            {
                // Z1fixed's top is read from its own margin rather than the constant 22, and its
                // height is floored at 0.
                Z1fixed.Height = (p.Y - Z1fixed.Margin.Top < 0) ? 0 : p.Y - Z1fixed.Margin.Top;
                Z2fixed.Margin = new Thickness(63, p.Y, 54, 0);
                Z2fixed.Height = Z3fixed.Margin.Top - p.Y;
            }
            if (ControlToMove == B2fixed)
            {
                Z2fixed.Height = p.Y - Z2fixed.Margin.Top;
                Z3fixed.Margin = new Thickness(63, p.Y, 54, 0);
                Z3fixed.Height = MaxHeight + 22 - p.Y;
            }
            SetLabelTexts();
            e.Handled = true;
        }

        /// <summary>
        /// Writes each boundary's cumulative distance in cm. Here the ratio is centimetres per
        /// pixel, the inverse of the factor in DoReset and Release. A zone bottom at y 122 on an
        /// 802 cm belt shows (122 - 22) * 2 = 200 cm. "N0" rounds to whole numbers with the
        /// culture's group separator. _End shows MaxLen_CM directly.
        /// </summary>
        void SetLabelTexts()
        {
            double PixelHeightIn_CM = PositionControl.Instance.MaxLen_CM / (double)MaxHeight;
            Z1_End.Text = (PixelHeightIn_CM * (Z1.Margin.Top + Z1.Height - 22)).ToString("N0") + " cm";
            Z2_End.Text = (PixelHeightIn_CM * (Z2.Margin.Top + Z2.Height - 22)).ToString("N0") + " cm";
            Z3_End.Text = (PixelHeightIn_CM * (Z3.Margin.Top + Z3.Height - 22)).ToString("N0") + " cm";
            Z4_End.Text = (PixelHeightIn_CM * (Z4.Margin.Top + Z4.Height - 22)).ToString("N0") + " cm";
            Z5_End.Text = (PixelHeightIn_CM * (Z5.Margin.Top + Z5.Height - 22)).ToString("N0") + " cm";
            Z6_End.Text = (PixelHeightIn_CM * (Z6.Margin.Top + Z6.Height - 22)).ToString("N0") + " cm";
            Z7_End.Text = (PixelHeightIn_CM * (Z7.Margin.Top + Z7.Height - 22)).ToString("N0") + " cm";
            Z8_End.Text = (PixelHeightIn_CM * (Z8.Margin.Top + Z8.Height - 22)).ToString("N0") + " cm";
            _End.Text = PositionControl.Instance.MaxLen_CM.ToString("N0") + " cm";
            Z1_Endfixed.Text = (PixelHeightIn_CM * (Z1fixed.Margin.Top + Z1fixed.Height - 22)).ToString("N0") + " cm";
            Z2_Endfixed.Text = (PixelHeightIn_CM * (Z2fixed.Margin.Top + Z2fixed.Height - 22)).ToString("N0") + " cm";
        }

        private void UserControl_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Ends the drag but leaves the event unhandled so it keeps routing to other handlers.
            ControlToMove = null;
            e.Handled = false;
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the control ends a drag, so later moves no longer drag a marker.
            ControlToMove = null;
            e.Handled = true;
        }

        private void UserControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Stores a zone's new acceleration immediately and recolours its grid. Tag is the positive
        /// level, so boxes with negative labels still store a positive level. Level 0 is stored as
        /// null, which InitComboBoxes reads back as level 0. No branch exists for a fifth zone, so
        /// Zones[4] is never changed here.
        /// </summary>
        private void cZX_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events that add no newly selected item leave the settings and colours unchanged.
            if (e.AddedItems == null || e.AddedItems.Count == 0) return;
            int acc = (int)(e.AddedItems[0] as ComboBoxItem).Tag;
            
            if (sender == cZ1)
            {                
                Z1.Background = PositionControlVisiualisation.GetBrush(acc);
                PositionControl.Instance.Zones[0].Acceleration = (acc == 0) ? null : new Logic.BaseUnits.AccelerationValue(acc, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
            }
            else if (sender == cZ2)
            {
                Z2.Background = PositionControlVisiualisation.GetBrush(acc);
                PositionControl.Instance.Zones[1].Acceleration = (acc == 0) ? null : new Logic.BaseUnits.AccelerationValue(acc, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
            }
            else if (sender == cZ3)
            {
                Z3.Background = PositionControlVisiualisation.GetBrush(acc);
                PositionControl.Instance.Zones[2].Acceleration = (acc == 0) ? null : new Logic.BaseUnits.AccelerationValue(acc, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
            }
            else if (sender == cZ4)
            {
                Z4.Background = PositionControlVisiualisation.GetBrush(acc);
                PositionControl.Instance.Zones[3].Acceleration = (acc == 0) ? null : new Logic.BaseUnits.AccelerationValue(acc, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
            }
            else if (sender == cZ6)
            {
                Z6.Background = PositionControlVisiualisation.GetBrush(acc);
                PositionControl.Instance.Zones[5].Acceleration = (acc == 0) ? null : new Logic.BaseUnits.AccelerationValue(acc, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
            }
            else if (sender == cZ7)
            {
                Z7.Background = PositionControlVisiualisation.GetBrush(acc);
                PositionControl.Instance.Zones[6].Acceleration = (acc == 0) ? null : new Logic.BaseUnits.AccelerationValue(acc, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
            }
            else if (sender == cZ8)
            {
                Z8.Background = PositionControlVisiualisation.GetBrush(acc);
                PositionControl.Instance.Zones[7].Acceleration = (acc == 0) ? null : new Logic.BaseUnits.AccelerationValue(acc, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
            }
            else if (sender == cZ9)
            {
                Z9.Background = PositionControlVisiualisation.GetBrush(acc);
                PositionControl.Instance.Zones[8].Acceleration = (acc == 0) ? null : new Logic.BaseUnits.AccelerationValue(acc, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
            }

        }
    }
}
