/*
 * Keeps one static list of load presets, shared by every instance, fills it from an XML file in
 * the user data folder when the type is first used, and shows it as a set of buttons.
 * UpdatePresets fits the list to the machine: a bicycle ergometer keeps only power presets,
 * otherwise only speed presets, whose sign, acceleration and top speed follow the running
 * direction and option limits. It then calls UpdateGUI to rebuild the buttons. The buttons take no
 * mouse input; Release maps a touch point onto them and raises SpeedPresetClicked or, in edit mode
 * toggled by the Settings control, EditPreset. Save writes the list back in the format LoadPresets
 * reads.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using static MCU_VI.GUI.Controls.SpeedPresets;

namespace MCU_VI.GUI.Controls
{
    public partial class SpeedPresets : UserControl, IGuiDialog
    {
        #region Events
        /// <summary>
        /// Raised when a preset button is released outside edit mode; speed presets are only sent
        /// if their speed is in the allowed range.
        /// </summary>
        public event EventHandler<EventArgsSpeedPresets> SpeedPresetClicked;

        /// <summary>
        /// Carries either a speed with acceleration or a power, chosen by Type; the fields of the
        /// other kind stay null, so handlers must check Type first.
        /// </summary>
        public class EventArgsSpeedPresets : EventArgs
        {
            public LoadPreset.PresetType Type;
            public AccelerationValue Acceleration;
            public SpeedValue SpeedToSet;
            public PowerValue PowerValueToSet;

            public EventArgsSpeedPresets(SpeedValue speed, AccelerationValue acceleration)
            {
                Acceleration = acceleration;
                SpeedToSet = speed;
                Type = LoadPreset.PresetType.Speed;
            }

            public EventArgsSpeedPresets(PowerValue power)
            {
                PowerValueToSet = power;
                Type = LoadPreset.PresetType.Power;
            }
        }

        /// <summary>
        /// Raised in edit mode with the preset object from the shared list itself, so changes made
        /// by a handler show up in later redraws and saves.
        /// </summary>
        public event EventHandler<EventArgsEditPresets> EditPreset;

        public class EventArgsEditPresets : EventArgs
        {
            public LoadPreset Preset;

            public EventArgsEditPresets(LoadPreset preset)
            {
                this.Preset = preset;
            }
        }


        #endregion


        /// <summary>
        /// Static, so all instances and the static LoadPresets and Save work on the same list;
        /// UpdatePresets and UpdateGUI lock on it while reading or changing it.
        /// </summary>
        private static List<LoadPreset> MyLoadPresets = new List<LoadPreset>();

        /// <summary>
        /// Toggled by touching the Settings control and cleared by Reset; it picks the header text,
        /// the button style and which event Release raises.
        /// </summary>
        private bool IsInEditMode;

        public SpeedPresets()
        {
            this.InitializeComponent();

            // Changes to running direction, forward maximum speeds, reverse maximum speed and
            // maximum acceleration all rebuild the presets, because each can flip the sign or
            // clamp speed and acceleration.
            OptionsManagement.GetInstance.RunningDirectionChanged += GetInstance_RunningDirectionChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed)).ValueChanged += GetInstance_RunningDirectionChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_244, typeof(OptionSpeed)).ValueChanged += GetInstance_RunningDirectionChanged;

            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140, typeof(OptionSpeed)).ValueChanged += (object sender, EventArgs e) => { UpdatePresets(); };
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxAcceleration_143, typeof(OptionInt)).ValueChanged += GetInstance_RunningDirectionChanged;

            UpdatePresets();

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());

            // A change of speed unit only needs a redraw, since presets keep their values and are
            // shown in the current unit.
            DisplayOptionsManagement.GetInstance.SpeedUnitChanged += GetInstance_SpeedUnitChanged;
        }

        private void GetInstance_SpeedUnitChanged(object sender, EventArgs e)
        {
            UpdateGUI();
        }

        private void GetInstance_RunningDirectionChanged(object sender, EventArgs e)
        {
            UpdatePresets();
        }

        /// <summary>
        /// Runs once per process before the first instance, so the file is read only once and later
        /// instances see the list already reshaped by earlier ones.
        /// </summary>
        static SpeedPresets()
        {
            LoadPresets();
        }

        /// <summary>
        /// Reshapes the shared list to the current machine and option limits, then redraws; the
        /// list is changed in place, so its effects carry over to every instance and to Save.
        /// </summary>
        private void UpdatePresets()
        {
            lock (MyLoadPresets)
            {
                // On an ergometer all speed presets are dropped; if no power preset is left, six
                // defaults are added: 50, 100, 150, 200, 250 and 300 W.
                if (OptionsManagement.IsBicycleErgometer)
                {
                    int amountOfPowerPresets = 0;

                    for (int i = 0; i < MyLoadPresets.Count; i++)
                    {
                        if (MyLoadPresets[i].Type == LoadPreset.PresetType.Speed)
                        {
                            MyLoadPresets.Remove(MyLoadPresets[i]);
                            // Steps back so the element that moved into the removed slot is
                            // checked as well.
                            i--;
                        }

                        if (MyLoadPresets[i].Type == LoadPreset.PresetType.Power)
                        {
                            amountOfPowerPresets++;
                        }
                    }

                    if (amountOfPowerPresets == 0)
                    {
                        for (int i = 50; i <= 300; i += 50)
                        {
                            MyLoadPresets.Add(new LoadPreset(new PowerValue(i, PowerValue.PowerUnitEnum.W)));
                        }
                    }
                }
                else
                {
                    bool IsForward = OptionsManagement.GetInstance.RunningDirectionIsForward;

                    for (int i = 0; i < MyLoadPresets.Count; i++)
                    {
                        if (MyLoadPresets[i].Type == LoadPreset.PresetType.Power)
                        {
                            MyLoadPresets.Remove(MyLoadPresets[i]);
                            i--;
                        }
                    }

                    //adding speed preset
                    if (MyLoadPresets.Count < 6)
                    {
                        int val = 4;

                        if (MyLoadPresets.Count > 0)
                        {
                            val = (int)Math.Round(Math.Abs(MyLoadPresets.Last().Speed.GetValue(SpeedValue.UnitType.kmh)));
                            val += 2;
                        }

                        // New presets use acceleration level 4, or a copy of the maximum
                        // acceleration when that maximum is lower than level 4.
                        AccelerationValue accel = new AccelerationValue(4, AccelerationValue.AccelerationUnitEnum.Level);
                        if (OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level) < 4)
                        {
                            accel = OptionsManagement.GetInstance.MaxAcceleration.Copy();
                        }

                        while (val <= 14)
                        {
                            // Stops at the first step beyond the forward maximum or, in reverse,
                            // below the minimum speed, so later larger steps are not added either.
                            if (IsForward && val > OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.kmh) ||
                                !IsForward && val * -1 < OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.kmh))
                            {
                                break;
                            }

                            MyLoadPresets.Add(new LoadPreset(new SpeedValue(IsForward ? val : val * -1, SpeedValue.UnitType.kmh), accel));

                            val += 2;
                        }
                    }

                    // Existing speed presets are adjusted, not rebuilt: the sign is flipped to
                    // match the running direction, acceleration is cut to the maximum, and a
                    // forward speed above MaxSpeed is replaced by a copy of MaxSpeed. Reverse
                    // speeds below MinSpeed are left as they are and hidden by UpdateGUI.
                    foreach (LoadPreset preset in MyLoadPresets)
                    {
                        if (preset.Type == LoadPreset.PresetType.Speed)
                        {
                            if (preset.Speed.GetValueForCurrentUnit() > 0 && !IsForward)
                            {
                                preset.Speed.SetValue(preset.Speed.Value * -1);
                            }
                            else if (preset.Speed.GetValueForCurrentUnit() < 0 && IsForward)
                            {
                                preset.Speed.SetValue(preset.Speed.Value * -1);
                            }
                            if (preset.Acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level) > OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level))
                            {
                                preset.Acceleration = OptionsManagement.GetInstance.MaxAcceleration.Copy();
                            }

                            if (IsForward && preset.Speed.GetValue(SpeedValue.UnitType.kmh) > OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.kmh))
                            {
                                preset.Speed = OptionsManagement.GetInstance.MaxSpeed.Copy();
                            }
                        }
                    }
                }
            }

            // Called outside the lock; UpdateGUI takes it again, possibly later on the dispatcher
            // thread.
            UpdateGUI();
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        #region Language Management
        /// <summary>
        /// UpdateGUI below sets the header again, then choosing the power or speed text for the
        /// machine type.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString(IsInEditMode ? "SpeedShortcutsEditHeader" : "SpeedShortcutsHeader");

            UpdateGUI();
        }
        #endregion

        #region Display Management

        /// <summary>
        /// Rebuilds every button from the shared list. Calls from other threads are queued on the
        /// dispatcher thread and return at once, so the redraw happens after the caller goes on.
        /// </summary>
        public void UpdateGUI()
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(delegate { UpdateGUI(); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            WrapButtons.Children.Clear();

            Header.Text = GuiHelper.GetString(IsInEditMode ?
                (OptionsManagement.IsBicycleErgometer ? "PowerShortcutsEditHeader" : "SpeedShortcutsEditHeader") :
                (OptionsManagement.IsBicycleErgometer ? "PowerShortcutsHeader" : "SpeedShortcutsHeader"));

            lock (MyLoadPresets)
            {
                foreach (LoadPreset preset in MyLoadPresets)
                {
                    // Reverse speed presets slower than MinSpeed get no button, since
                    // UpdatePresets does not clamp them.
                    if (preset.Type == LoadPreset.PresetType.Speed && !OptionsManagement.GetInstance.RunningDirectionIsForward && preset.Speed.GetValue(SpeedValue.UnitType.kmh) < OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.kmh))
                        continue;

                    // Button width shared by the button, its text panel and the text blocks, which
                    // get 5 less so long values end in an ellipsis.
                    int width = 155;
                    Button b = new Button();

                    var t = new TextBlock();

                    if (preset.Type == LoadPreset.PresetType.Speed)
                    {
                        t.Text = preset.Speed.GetValueStringForCurrentUnit(1) + " " + SpeedValue.GetCurrentUnitString();
                    }
                    else
                    {
                        t.Text = preset.Power.GetValueStringForCurrentUnit(1) + " " + PowerValue.GetCurrentUnitString();
                    }

                    t.TextTrimming = TextTrimming.CharacterEllipsis;
                    t.MaxWidth = width - 5;
                    t.HorizontalAlignment = HorizontalAlignment.Center;
                    t.FontFamily = new FontFamily("Arial");
                    t.FontStretch = FontStretches.Condensed;
                    t.FontSize = 30;
                    t.VerticalAlignment = VerticalAlignment.Center;
                    t.Margin = new Thickness(0, 0, 0, 4);

                    StackPanel spText = new StackPanel();
                    spText.HorizontalAlignment = HorizontalAlignment.Center;
                    spText.VerticalAlignment = VerticalAlignment.Center;
                    spText.Width = width;

                    spText.Children.Add(t);

                    // Speed buttons show a second line with the acceleration level as a whole
                    // number; power buttons have only the value line.
                    if (preset.Type == LoadPreset.PresetType.Speed)
                    {
                        t = new TextBlock();
                        t.TextWrapping = TextWrapping.Wrap;
                        t.Text = GuiHelper.GetString("AccelerationLevel") + ": "
                            + Environment.NewLine
                            + preset.Acceleration.GetValueString(AccelerationValue.AccelerationUnitEnum.Level, 0);
                        t.MaxWidth = width - 5;
                        t.HorizontalAlignment = HorizontalAlignment.Center;
                        t.FontFamily = new FontFamily("Arial");
                        t.FontStretch = FontStretches.Condensed;
                        t.FontSize = 18;
                        t.TextAlignment = TextAlignment.Center;
                        t.VerticalAlignment = VerticalAlignment.Center;
                        t.Margin = new Thickness(0, 0, 0, 0);

                        spText.Children.Add(t);
                    }

                    b.Margin = new Thickness(10);
                    b.Content = spText;
                    b.Width = width;
                    b.Foreground = Brushes.White;

                    if (IsInEditMode)
                    {
                        b.Style = (Style)this.Resources["FlatEdit"];
                    }
                    else
                    {
                        b.Style = (Style)App.Current.Resources["Flat"];
                    }

                    b.Height = 85;
                    // Hit testing is off, so the button never takes mouse or touch input itself;
                    // Release finds the button under the point and acts on it.
                    b.IsHitTestVisible = false;
                    WrapButtons.Children.Add(b);
                    // The preset object, not a copy, is stored on the button for Release,
                    // B_PreviewMouseUp and EditPreset to read.
                    b.Tag = preset;
                }
            }
        }

        #endregion

        #region GUI Interaction

        /// <summary>
        /// Called from Release with the button under the touch point. The preset's acceleration is
        /// replaced by a copy of the maximum if it is larger, and a speed outside the allowed range
        /// raises no event at all, while a power preset is always sent.
        /// </summary>
        private void B_PreviewMouseUp(object sender, RoutedEventArgs e)
        {
            LoadPreset preset = (LoadPreset)((Button)sender).Tag;

            if (preset.Type == LoadPreset.PresetType.Speed)
            {
                SpeedValue speed = ((LoadPreset)((Button)sender).Tag).Speed;

                AccelerationValue acceleration = ((LoadPreset)((Button)sender).Tag).Acceleration;
                if (acceleration > OptionsManagement.GetInstance.MaxAcceleration)
                {
                    acceleration = OptionsManagement.GetInstance.MaxAcceleration.Copy();
                }

                if (OptionsManagement.GetInstance.IsSpeedInAllowedRange(speed))
                {
                    SpeedPresetClicked?.Invoke(this, new EventArgsSpeedPresets(speed, acceleration));
                }
            }
            else if (preset.Type == LoadPreset.PresetType.Power)
            {
                PowerValue power = ((LoadPreset)((Button)sender).Tag).Power;

                SpeedPresetClicked?.Invoke(this, new EventArgsSpeedPresets(power));
            }
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        #endregion

        #region IGuiDialog Members

        public void Press(System.Windows.Point p)
        {
        }

        /// <summary>
        /// A touch on Settings toggles edit mode and redraws; a touch in the button area is routed
        /// to the button under the point.
        /// </summary>
        public void Release(System.Windows.Point p)
        {
            if (GuiHelper.IsPointInControl(p, Settings))
            {
                IsInEditMode = !IsInEditMode;
                UpdateGUI();
            }
            else if (GuiHelper.IsPointInControl(p, WrapButtons))
            {
                // The button area's origin is found in main window coordinates and divided by the
                // GUI scale factor, so it is in the same space as p. Example: origin at 200 with
                // scale 2 gives 100, so p.X 130 becomes 30 inside the area.
                Point startWrapButtonsPoint = new Point(0, 0);
                startWrapButtonsPoint = WrapButtons.TranslatePoint(startWrapButtonsPoint, Application.Current.MainWindow);
                startWrapButtonsPoint.X /= GuiHelper.ScaleFactor;
                startWrapButtonsPoint.Y /= GuiHelper.ScaleFactor;

                double translatedX = p.X - startWrapButtonsPoint.X;
                double translatedY = p.Y - startWrapButtonsPoint.Y;

                var children = WrapButtons.Children;
                for (int i = 0; i < children.Count; i++)
                {
                    Button b = (Button)WrapButtons.Children[i];

                    if (GuiHelper.IsPointInControl(new Point(translatedX, translatedY), b, false, WrapButtons))
                    {
                        // A hidden button under the point ends the search without any event.
                        if (b.Visibility != Visibility.Visible)
                        {
                            break;
                        }

                        if (!IsInEditMode)
                        {
                            B_PreviewMouseUp(b, new RoutedEventArgs());
                        }
                        else
                        {
                            EditPreset?.Invoke(this, new EventArgsEditPresets((LoadPreset)b.Tag));
                        }
                        // Only the first button that contains the point is acted on.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves edit mode and redraws, so the dialog opens again in normal mode.
        /// </summary>
        public void Reset()
        {
            IsInEditMode = false;
            UpdateGUI();
        }

        public bool DoGUIBack()
        {
            return false;
        }

        #endregion

        #region Serializing
        /// <summary>
        /// Read by LoadPresets and written by Save.
        /// </summary>
        private static string PathPresetFile
        {
            get { return Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Presets.xml"); }
        }

        /// <summary>
        /// Replaces the shared list with the presets in the file, keeping only speed presets on a
        /// treadmill and only power presets on an ergometer. A missing file leaves the list as it
        /// is. Any error is swallowed: if it comes before the list is cleared the list is
        /// unchanged, and if it comes in the loop the presets read so far are kept.
        /// </summary>
        public static void LoadPresets()
        {
            try
            {
                if (!File.Exists(PathPresetFile))
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();

                XmlReaderSettings settings = new XmlReaderSettings();
                // The file is parsed with DTD processing prohibited and no external resolver, so
                // no outside entities or references are loaded.
                settings.XmlResolver = null;
                settings.DtdProcessing = DtdProcessing.Prohibit;

                using (StringReader text = new StringReader(File.ReadAllText(PathPresetFile)))
                {
                    using (XmlReader reader = XmlReader.Create(text, settings))
                    {
                        doc.Load(reader);
                    }
                }
                MyLoadPresets.Clear();

                foreach (XmlNode presetsNode in doc.DocumentElement.GetElementsByTagName("Preset"))
                {
                    double accelVal = double.Parse(presetsNode.Attributes["AccelValue"].InnerXml, Option.SerializeCulture);

                    LoadPreset.PresetType type = LoadPreset.PresetType.Speed;

                    // A preset without a Type attribute is read as a speed preset.
                    if (presetsNode.Attributes["Type"] != null)
                    {
                        type = (LoadPreset.PresetType)Enum.Parse(typeof(LoadPreset.PresetType), presetsNode.Attributes["Type"].InnerXml);
                    }

                    if (type == LoadPreset.PresetType.Speed && !OptionsManagement.IsBicycleErgometer)
                    {
                        AccelerationValue accel = new AccelerationValue(accelVal, (AccelerationValue.AccelerationUnitEnum)Enum.Parse(typeof(AccelerationValue.AccelerationUnitEnum), presetsNode.Attributes["AccelType"].InnerXml));
                        // The speed is read in the unit named by SpeedUnit, and the text of the
                        // element holds the number.
                        MyLoadPresets.Add(new LoadPreset(new SpeedValue(double.Parse(presetsNode.InnerText, Option.SerializeCulture), (SpeedValue.UnitType)Enum.Parse(typeof(SpeedValue.UnitType), presetsNode.Attributes["SpeedUnit"].InnerXml)), accel));
                    }
                    else if (type == LoadPreset.PresetType.Power && OptionsManagement.IsBicycleErgometer)
                    {
                        MyLoadPresets.Add(new LoadPreset(new PowerValue(double.Parse(presetsNode.InnerText, Option.SerializeCulture))));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the shared list as XML: a Presets root with Version 2 and one Preset per entry.
        /// Speeds are always stored in km/h and powers in W with six decimals in the serialize
        /// culture; power entries get AccelValue 0 and no AccelType or SpeedUnit.
        /// </summary>
        internal void Save()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Async = false;
            settings.Indent = true;

            StringBuilder sb = new StringBuilder();
            settings.Encoding = Encoding.UTF8;

            using (var tr = XmlWriter.Create(sb, settings))
            {
                tr.WriteStartDocument();
                tr.WriteStartElement("Presets");
                tr.WriteAttributeString("Version", "2");

                foreach (LoadPreset preset in MyLoadPresets)
                {
                    tr.WriteStartElement("Preset");
                    tr.WriteAttributeString("Type", preset.Type.ToString());
                    tr.WriteAttributeString("AccelValue", preset.Type == LoadPreset.PresetType.Speed ? preset.Acceleration.Value.ToString("N6", Option.SerializeCulture) : 0d.ToString("N6", Option.SerializeCulture));
                    if (preset.Type == LoadPreset.PresetType.Speed)
                    {
                        tr.WriteAttributeString("AccelType", preset.Acceleration.AccelerationType.ToString());
                        tr.WriteAttributeString("SpeedUnit", SpeedValue.UnitType.kmh.ToString());
                        tr.WriteValue(preset.Speed.GetValue(SpeedValue.UnitType.kmh).ToString("N6", Option.SerializeCulture));
                    }
                    else
                    {
                        tr.WriteValue(preset.Power.GetValue(PowerValue.PowerUnitEnum.W).ToString("N6", Option.SerializeCulture));
                    }
                    tr.WriteEndElement();
                }

                tr.WriteEndElement();
                tr.WriteEndDocument();
            }

            // An XmlWriter over a StringBuilder declares utf-16, so the declaration is changed to
            // utf-8 to match the encoding the file is written with.
            File.WriteAllText(PathPresetFile, sb.ToString().Replace("utf-16", "utf-8"), Encoding.UTF8);
        }

        #endregion

        /// <summary>
        /// One shortcut entry: a speed preset sets Speed and Acceleration and leaves Power null, a
        /// power preset sets only Power.
        /// </summary>
        public class LoadPreset
        {
            public enum PresetType
            {
                Speed,
                Power
            }

            public PresetType Type;

            public PowerValue Power;

            public SpeedValue Speed;
            public AccelerationValue Acceleration;

            public LoadPreset(SpeedValue speed, AccelerationValue level)
            {
                this.Speed = speed;
                this.Acceleration = level;

                this.Power = null;
                Type = PresetType.Speed;
            }

            public LoadPreset(PowerValue power)
            {
                this.Power = power;

                this.Acceleration = null;
                this.Speed = null;
                Type = PresetType.Power;
            }
        }
    }
}
