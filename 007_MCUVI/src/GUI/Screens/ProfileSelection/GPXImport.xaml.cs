/*
 * Shows a touch dialog that loads a GPX track, turns it into a profile, draws the parsed and
 * processed profiles side by side, and raises events to abort or import. Touch input reaches
 * Release, which picks a file from a USB listing (UT mode) or an OS file dialog and hands it to
 * SetFile. SetFile fills three shared profile fields and calls SetImages to draw the charts. The
 * smoothing sliders rebuild only the target profile, and mouse moves place cursors that SetCursor
 * labels with values at a distance. Reset clears the state, so Ok does nothing until a new file
 * loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Screens.ProfileSelection
    {
    /// <summary>
    /// Interaction logic for GPXImport.xaml
    /// </summary>
    public partial class GPXImport : UserControl, IGuiDialog
        {
        /// <summary>
        /// Carries the text for a ShowPopup event.
        /// </summary>
        public class EventArgsString : EventArgs
            {
            public string Message;
            public EventArgsString(string message)
                {
                Message = message;
                }
            }

        /// <summary>
        /// Raised with the localized invalid-file text whenever SetFile throws while a file is
        /// being loaded.
        /// </summary>
        public event EventHandler<EventArgsString> ShowPopup;

        /// <summary>
        /// Holds the profile as parsed from the GPX file. Null until a file loads and again after
        /// Reset.
        /// </summary>
        private BasicProfile OriginalProfile = null;
        /// <summary>
        /// Holds the profile that import uses, exposed as CurrentProfile. Ok is ignored while it is
        /// null.
        /// </summary>
        private BasicProfile NewTargetProfile = null;
        /// <summary>
        /// Holds the profile built from the parsed one by ScaleProfile. Smoothing always starts
        /// from it, so slider changes never stack on one another.
        /// </summary>
        private BasicProfile NewBaseProfile = null;

        public event EventHandler Abort;
        public event EventHandler DoImport;

        private bool MyUSBDriveFound;

        /// <summary>
        /// Set by Press and cleared by Reset and at the end of Release. The early returns in
        /// Release leave it set.
        /// </summary>
        bool IsDown = false;

        public bool DoGUIBack()
            {
            // Always returns false.
            return false;
            }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er) { }
        public void HandleLanguageChanged(object sender, EventArgs e)
            {
            USBDriveFoundText.Text = GuiHelper.GetString(USBDriveFound ? "USBDriveFound" : "NoUSBDriveFound");
            // An empty selectedFile means no file has been chosen, so the prompt is shown.
            // Otherwise selectedFile holds the full path as stored.
            tbFile.Text = selectedFile == "" ? GuiHelper.GetString("SelectFile") : selectedFile;
            }

        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true) { }

        public void Press(Point p)
            {
            IsDown = true;
            }

        public BasicProfile CurrentProfile => NewTargetProfile;

        /// <summary>
        /// Hit-tests the released point in order. While the file list is visible, the abort button
        /// or any listed file is checked first, and then the main buttons are checked with the same
        /// point.
        /// </summary>
        public void Release(Point p)
            {
            if (GPXFileSelection.IsVisible)
                {
                if (GuiHelper.IsPointInControl(p, bAbortFileSelection))
                    {
                    Abort?.Invoke(this, new EventArgs());
                    return;
                    }

                // Each Border carries its FileInfo in Tag, set by SetFilesFound. The list is
                // hidden after a tap on a file, whether or not loading succeeded.
                foreach (var item in CurrentButtons)
                    {
                    if (GuiHelper.IsPointInControl(p, item))
                        {
                        try
                            {
                            SetFile(((FileInfo)item.Tag).FullName);
                            }
                        catch (Exception)
                            {
                            // On a failed load, the settings and chart area are hidden so no
                            // half-built profile stays on screen.
                            Settings.Visibility = ProfileContainer.Visibility = Visibility.Hidden;
                            ShowPopup?.Invoke(this, new EventArgsString(GuiHelper.GetString("InvalidGPXFile")));
                            }
                        GPXFileSelection.Visibility = Visibility.Hidden;
                        }
                    }
                }

            if (GuiHelper.IsPointInControl(p, bAbort))
                {
                Abort?.Invoke(this, new EventArgs());
                return;
                }
            else if (GuiHelper.IsPointInControl(p, Ok) && CurrentProfile != null)
                {
                DoImport?.Invoke(this, new EventArgs());
                return;
                }
            else if (GuiHelper.IsPointInControl(p, btSelectFile))
                {
                // In UT mode, files are chosen from the on-screen USB listing instead of the
                // system file dialog.
                if (OptionsManagement.GetInstance.IsUT)
                    {
                    SetFilesFound();
                    }
                else
                    {
                    bool dialogResultOK;
                    // The out flag reports whether the dialog was confirmed. A file is loaded only
                    // when the dialog was confirmed and a path came back.
                    string file = GuiHelper.SelectFile(".gpx", "gpx files (*.gpx)|*.gpx", out dialogResultOK);
                    if (dialogResultOK && file != null)
                        {

                        try
                            {
                            SetFile(file);
                            }
                        catch (Exception)
                            {
                            Settings.Visibility = ProfileContainer.Visibility = Visibility.Hidden;
                            ShowPopup?.Invoke(this, new EventArgsString(GuiHelper.GetString("InvalidGPXFile")));
                            }

                        }
                    }
                }

            IsDown = false;
            }
        /// <summary>
        /// The empty string marks that no file is selected.
        /// </summary>
        string selectedFile = "";

        /// <summary>
        /// Exceptions from reading or parsing are not caught here. Both callers catch them and show
        /// the popup. selectedFile is set before parsing, so on failure it keeps the failed path
        /// while the profile fields keep their earlier values.
        /// </summary>
        private void SetFile(string file)
            {
            selectedFile = file;
            var origprofile = GPX.CreateProfile(GPX.ReadAndConvertGPX(File.ReadAllText(file)));
            tbFile.Text = new FileInfo(file).Name;              
            // Passes factor 1 for all three arguments.
            var newprofile = origprofile.ScaleProfile(1, 1, 1);
            OriginalProfile = origprofile;
            NewBaseProfile = newprofile;
            // On a bicycle ergometer the target is an unsmoothed copy. Otherwise it is smoothed
            // using the two slider values.
            if (OptionsManagement.IsBicycleErgometer)
                NewTargetProfile = NewBaseProfile.Copy();
            else
                NewTargetProfile = GPX.SmoothDistanceProfile(NewBaseProfile, SmoothSlider.Value, SmoothSliderInterval.Value);
            // SetImages reads OriginalProfile and NewTargetProfile for its step counts, so both
            // fields must be assigned before these calls.
            SetImages(origprofile, LineSpeedOriginal, LineElevationOriginal, LineDistanceAltitudeOriginal);
            SetImages(newprofile, LineSpeedNew, LineElevationNew, LineDistanceNew);
            Settings.Visibility = ProfileContainer.Visibility = Visibility.Visible;

            }

        /// <summary>
        /// Holds one Border per GPX file currently listed, for hit-testing in Release.
        /// SetFilesFound rebuilds it.
        /// </summary>
        List<Border> CurrentButtons = new List<Border>();

        /// <summary>
        /// The change event may arrive on another thread. The handler re-posts itself to the
        /// dispatcher thread because the setter writes UI text.
        /// </summary>
        private void GetInstance_USBDriveFoundChanged(object sender, EventArgs e)
            {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                {
                Dispatcher.InvokeAsync(() => GetInstance_USBDriveFoundChanged(sender, e), System.Windows.Threading.DispatcherPriority.Normal); return;
                }

            USBDriveFound = ClockGenerator.GetInstance.CountUSBPaths > 0;
            }

        /// <summary>
        /// Setting the value also refreshes the localized drive-status label.
        /// </summary>
        public bool USBDriveFound
            {
            get
                {
                return MyUSBDriveFound;
                }
            set
                {
                MyUSBDriveFound = value;
                USBDriveFoundText.Text = GuiHelper.GetString(value ? "USBDriveFound" : "NoUSBDriveFound");
                }
            }
        public GPXImport()
            {
            InitializeComponent();
            // Subscribes to the singleton clock so the USB label follows drive changes.
            ClockGenerator.GetInstance.USBDriveFoundChanged += GetInstance_USBDriveFoundChanged;
            }

        /// <summary>
        /// Clears all profiles and hides the charts. In UT mode it opens the USB file list right
        /// away.
        /// </summary>
        public void Reset()
            {
            IsDown = false;
            Settings.Visibility = ProfileContainer.Visibility = Visibility.Hidden;
            OriginalProfile = null;
            NewBaseProfile = null;
            NewTargetProfile = null;
            selectedFile = "";
            tbFile.Text = GuiHelper.GetString("SelectFile");

            if (OptionsManagement.GetInstance.IsUT)
                SetFilesFound();
            }

        /// <summary>
        /// Lists the files in each stick path, top directory only. It adds a Border button with the
        /// name for each GPX-like file and shows a "no files" text when none match.
        /// </summary>
        private void SetFilesFound()
            {
            GPXFileSelection.Visibility = Visibility.Visible;
            AvailableGPXFiles.Children.Clear();
            CurrentButtons.Clear();

            var paths = CommonFunctions.GetStickPaths();
            foreach (var path in paths.Values)
                {
                foreach (var file in path.GetFiles())
                    {
                    // The test is a case-insensitive substring match on the extension.
                    if (file.Extension.IndexOf("gpx", StringComparison.OrdinalIgnoreCase) >= 0)
                        {

                        Border b = new Border
                            {
                            Margin = new Thickness(10),
                            BorderThickness = new Thickness(1),
                            BorderBrush = Brushes.Black,
                            CornerRadius = new CornerRadius(5)
                            };
                        Label l = new Label();
                        b.Child = l;
                        // Hit tests fall through the label to its Border.
                        l.IsHitTestVisible = false;
                        b.Tag = file;
                        l.MinWidth = 300;
                        l.Height = 56;
                        l.Padding = new Thickness(15, 0, 15, 0);
                        l.Margin = new Thickness(20);
                        l.Foreground = Brushes.Black;
                        l.FontFamily = new FontFamily("Arial");
                        l.FontStretch = FontStretches.Condensed;
                        l.FontSize = 30;
                        TextBlock t = new TextBlock { MaxWidth = 800, FontFamily = new FontFamily("Arial"), FontStretch = FontStretches.Condensed, TextTrimming = System.Windows.TextTrimming.CharacterEllipsis };
                        t.Text = file.Name;
                        l.Content = t;
                        AvailableGPXFiles.Children.Add(b);
                        CurrentButtons.Add(b);
                        }
                    }
                }

            // When nothing matches, only a text is added, so CurrentButtons stays empty and only
            // abort responds.
            if (CurrentButtons.Count == 0)
                {
                TextBlock no = new TextBlock()
                    {
                    Margin = new Thickness(10),
                    MinWidth = 400,
                    MaxWidth = 500,
                    FontFamily = new FontFamily("Arial"),
                    FontSize = 30,
                    FontStretch = FontStretches.Condensed,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Text = GuiHelper.GetString("NoFilesFound")
                    };
                AvailableGPXFiles.Children.Add(no);
                }
            }

        /// <summary>
        /// Scales a profile into three polylines on a 155-pixel-high chart 495 pixels wide, with a
        /// shared zero baseline. Example: with maxspeed 20, minspeed 0 and elevation limits of ±15,
        /// the minimum is -15 and the maximum 20. That gives 140 / 17.5 = 8, so zeroheight = 155 -
        /// 7.5 × 8 - 5 = 90.
        /// </summary>
        public void SetImages(BasicProfile baseprofile, Polyline LineSpeed, Polyline LineElevation, Polyline LineDistanceAltitude)
            {
            int height = 155;
            int distanceOffset = 5;
            int elevationOffset = 5;

            double maxspeed = OptionsManagement.IsBicycleErgometer ? OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W) : OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.kmh);
            double minspeed = OptionsManagement.IsBicycleErgometer ? 0 : OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.kmh);
            double maxelevation = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
            double minelevation = OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);

            double zeroheight = 0;
            zeroheight = height - (Math.Abs(Math.Min(minspeed, minelevation) / 2) * Math.Abs((height - distanceOffset - elevationOffset - 5) / ((Math.Max(maxspeed, maxelevation) - Math.Min(minspeed, minelevation)) / 2))) - 5;

            // Gives pixels per unit above and below the baseline. In the example, speed gives 90 /
            // 20 = 4.5 upward, and elevation gives 90 / 15 = 6 upward and (150 - 90) / 15 = 4
            // downward.
            double DeltaYSpeedUp = Math.Abs(zeroheight / maxspeed);
            double DeltaYSpeedDown = Math.Abs((height - zeroheight) / minspeed);
            double DeltaYElevationUp = Math.Abs(zeroheight / maxelevation);
            double DeltaYElevationDown = Math.Abs((height - 5 - zeroheight) / minelevation);
            double DeltaYPower = Math.Abs((height - distanceOffset - elevationOffset) / OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W));

            double deltax = 1;
            if (baseprofile != null)
                {
                // Time length takes precedence over distance length. For example, a distance of
                // 9900 gives 495 / 9900 = 0.05 pixels per unit.
                if (baseprofile.TimeLength.HasValue)
                    deltax = 495.0 / baseprofile.TimeLength.Value;
                else if (baseprofile.DistanceLength.HasValue)
                    deltax = 495.0 / baseprofile.DistanceLength.Value;
                }
            // A zero length makes the division infinite, so the scale falls back to 1.
            if (Double.IsInfinity(deltax))
                deltax = 1;
            // Outside ergometer mode, the baseline replaces the full height passed to the chart.
            if (!OptionsManagement.IsBicycleErgometer)
                height = (int)zeroheight;

            double currentValue = 0;
            Controls.Chart.SetProfile(baseprofile, LineSpeed, LineElevation, LineDistanceAltitude, height, deltax, DeltaYSpeedUp, DeltaYSpeedDown, DeltaYElevationUp, DeltaYElevationDown, DeltaYPower, false, false);
            BasicProfileStep dummy;
            // Uses the fields rather than baseprofile, so the text always describes
            // OriginalProfile and NewTargetProfile. A null distance asks for the total altitude
            // difference, which is shown with no decimals.
            OriginalStepCount.Text = OriginalProfile.ProfileSteps.Count + " profile steps (" + OriginalProfile.GetDistanceProfileAltitudeDifference(out dummy, null, out currentValue).ToString("N0") + " hm)";
            NewStepCount.Text = NewTargetProfile.ProfileSteps.Count + " profile steps (" + NewTargetProfile.GetDistanceProfileAltitudeDifference(out dummy, null, out currentValue).ToString("N0") + " hm)";
            }


        /// <summary>
        /// Moves one vertical cursor on each chart to the same x position. Both are measured from
        /// the Original chart's origin. The pointer position is divided by the GUI scale factor
        /// before hit-testing, but the cursor x uses unscaled control coordinates.
        /// </summary>
        private void Border_PreviewMouseMove(object sender, MouseEventArgs e)
            {
            if (ProfileContainer.IsVisible == false)
                return;
            if (OriginalProfile == null)
                return;
            Point p = e.GetPosition(Application.Current.MainWindow);

            p.X = p.X / GuiHelper.ScaleFactor;
            p.Y = p.Y / GuiHelper.ScaleFactor;
            bool drag = false;
            var refpoint = Original.TranslatePoint(new Point(0, 0), this);
            Point canvasp = e.GetPosition(this);
            if (GuiHelper.IsPointInControl(p, Original))
                {
                LineCursorOriginal.X1 = LineCursorOriginal.X2 = canvasp.X - refpoint.X;
                LineCursorNew.X1 = LineCursorNew.X2 = canvasp.X - refpoint.X;
                drag = true;
                e.Handled = true;
                }
            else if (GuiHelper.IsPointInControl(p, New))
                {
                drag = true;
                LineCursorNew.X1 = LineCursorNew.X2 = canvasp.X - refpoint.X;
                LineCursorOriginal.X1 = LineCursorOriginal.X2 = LineCursorNew.X1;
                e.Handled = true;
                }
            if (drag)
                {
                double deltax = 1;
                // Assumes the target profile has a distance length, because .Value is read
                // directly.
                deltax = 495.0 / NewTargetProfile.DistanceLength.Value;
                if (Double.IsInfinity(deltax))
                    deltax = 1;

                // Subtracts the 5-pixel left offset and truncates. For example, x = 105 with
                // deltax 0.05 gives distance 2000. Positions left of the offset clamp to 0.
                double distance = (int)((canvasp.X - refpoint.X - 5) / deltax);
                if (distance < 0)
                    distance = 0;
                SetCursor((int)distance);
                }
            }

        /// <summary>
        /// Places the cursor labels and fills them with elevation (one decimal, percent) and
        /// altitude in metres at the given distance, for both profiles.
        /// </summary>
        private void SetCursor(int distance)
            {
            if (OriginalProfile == null)
                return;
            // Past x = 400 the labels flip to the left of the cursor so they stay inside the
            // 495-pixel chart.
            if (LineCursorNew.X1 > 400)
                {
                NewCursorInfo.Margin = new Thickness(LineCursorNew.X1 - NewCursorInfo.ActualWidth - 10, 10, 0, 0);
                OriginalCursorInfo.Margin = new Thickness(LineCursorOriginal.X1 - OriginalCursorInfo.ActualWidth - 10, 10, 0, 0);
                }
            else
                {
                NewCursorInfo.Margin = new Thickness(LineCursorNew.X1 + 10, 10, 0, 0);
                OriginalCursorInfo.Margin = new Thickness(LineCursorOriginal.X1 + 10, 10, 0, 0);
                }
            BasicProfileStep current;
            double currentValue = 0;
            NewTargetProfile.GetDistanceProfileAltitudeDifference(out current, distance, out currentValue);
            if (current != null)
                NewCursorInfo.Text = ((RMProfileStepStandard)current).ElevationValue.GetValueStringForCurrentUnit(1) + " %" + Environment.NewLine + currentValue + " m";

            OriginalProfile.GetDistanceProfileAltitudeDifference(out current, distance, out currentValue);
            if (current != null)
                OriginalCursorInfo.Text = ((RMProfileStepStandard)current).ElevationValue.GetValueStringForCurrentUnit(1) + " %" + Environment.NewLine + currentValue + " m";
            }

        /// <summary>
        /// Re-smooths from NewBaseProfile on each slider change and redraws only the new chart. It
        /// does nothing on an ergometer or before a file has loaded.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
            if (OptionsManagement.IsBicycleErgometer)
                return;

            if (NewBaseProfile != null)
                {
                NewTargetProfile = GPX.SmoothDistanceProfile(NewBaseProfile, SmoothSlider.Value, SmoothSliderInterval.Value);
                SetImages(NewTargetProfile, LineSpeedNew, LineElevationNew, LineDistanceNew);
                }
            }
        }
    }
