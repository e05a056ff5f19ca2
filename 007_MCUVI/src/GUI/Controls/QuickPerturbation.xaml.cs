/*
 * Provides a touch-driven panel for setting a quick perturbation's duration, frequency, speed
 * increment and intensity, and for starting or stopping it. The constructor subscribes to the
 * perturbation's running-state event, to language and speed-unit changes, and to a once-per-second
 * clock tick. While a perturbation runs, the tick updates a progress bar and the remaining time,
 * and the running-state handler swaps the sliders for that readout. The field CurrentSpeedUnit
 * records which unit the increment slider is shown in, so a unit change can convert the slider
 * value. Reset shows a purchase overlay unless the perturbation upgrade is installed, and Release
 * ignores presses while that overlay is visible.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MCU_VI.Logic.Service.Update;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common.ValueConverter;
using System.Windows.Media;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.BaseUnits;
using System.Windows.Input;
using static MCU_VI.Logic.Service.Upgrades;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for QuickPerturbation.xaml
    /// </summary>
    public partial class QuickPerturbation : UserControl, IGuiDialog
    {
        /// <summary>
        /// Holds the unit that sInkrement.Value is currently expressed in;
        /// GetInstance_SpeedUnitChanged reads it as the source unit before overwriting it.
        /// </summary>
        SpeedValue.UnitType CurrentSpeedUnit;
        public QuickPerturbation()
        {
            InitializeComponent();


            // link all events to that are required
            Perturbation.Instance.IsRunningChanged += Instance_IsRunningChanged;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            DisplayOptionsManagement.GetInstance.SpeedUnitChanged += GetInstance_SpeedUnitChanged;


            ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;

            // Captured after the handlers are attached, so the first unit change converts from the
            // unit shown at construction.
            CurrentSpeedUnit = DisplayOptionsManagement.GetInstance.CurrentSpeedUnit;

            // Fills all labels once at construction, since the language event only fires on later
            // changes.
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        private void GetInstance_SecondTimer(object sender, ClockGenerator.EventArgsCallback e)
        {
            if (Perturbation.Instance.IsRunning())
            {
                // The tick is marshalled onto the UI thread with a blocking Invoke before any
                // control is touched.
                Dispatcher.Invoke(() =>
                {
                    // update perturb status...
                    int totalProfileTime = Perturbation.Instance.QuickProfileTotalTime;

                    // A zero total would divide by zero below, so the readout shows "n/a" instead.
                    if (totalProfileTime == 0)
                    {
                        pbDurationLeft.Value = 0;
                        tDurationLeft.Text = "n/a";
                        Minutes.Text = "";
                        return;
                    }

                    // Example: a 60000 ms profile started 15000 ms ago gives timeLeft 45000,
                    // percent 75, a bar value of 25, and 45 seconds passed to the formatters.
                    int timeLeft = totalProfileTime - (int)DateTime.Now.Subtract(Perturbation.Instance.StartOfLastProfile).TotalMilliseconds;

                    double percent = ((double)timeLeft / totalProfileTime) * 100;
                    
                    pbDurationLeft.Value = 100 - percent;     
                    tDurationLeft.Text = TimeValueConverter.FormatTime((int)(timeLeft / 1000.0));
                    Minutes.Text = TimeValueConverter.GetUnitStringForTime((uint)(timeLeft / 1000.0));
                } );
            }
        }

        private void GetInstance_SpeedUnitChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                double speed = sInkrement.Value;
               
                SpeedUnit.Text = SpeedValue.GetCurrentUnitString();
                
                // The slider range is 1 to 8 km/h expressed in the new unit, truncated to whole
                // numbers.
                sInkrement.Minimum = (int)SpeedValue.GetValue(1, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                sInkrement.Maximum = (int)SpeedValue.GetValue(8, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);

                // Converts from the old unit stored in CurrentSpeedUnit, which is why that field
                // is only updated on the next line; swapping the two would convert from the new
                // unit to itself.
                sInkrement.Value = Math.Round(SpeedValue.GetValue(speed, CurrentSpeedUnit, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit),1);

                CurrentSpeedUnit = DisplayOptionsManagement.GetInstance.CurrentSpeedUnit;
            } );
        }

        private void Instance_IsRunningChanged(bool isRunning)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // While running, the duration slider is replaced by the remaining-time text and
                // progress bar, and all four sliders are disabled so settings cannot change
                // mid-profile.
                tDurationValue.Visibility = sDuration.Visibility = isRunning ? Visibility.Collapsed : Visibility.Visible;
                tDurationLeft.Visibility = pbDurationLeft.Visibility = isRunning ? Visibility.Visible : Visibility.Collapsed;
                sDuration.IsEnabled = sFrequence.IsEnabled = sInkrement.IsEnabled = sIntensity.IsEnabled = !isRunning;

                tDuration.Text = Perturbation.Instance.IsRunning() ? GuiHelper.GetString("DurationLeft") : GuiHelper.GetString("Duration");
                tStartStop.Text = GuiHelper.GetString(isRunning ? "EndPerturbation" : "Start");
                bStartStop.Background = ((Brush)Application.Current.Resources[isRunning ? "BorderRed" : "BorderGreen"]);

                if (!isRunning)
                {
                    // The timer overwrites Minutes with a unit string for the remaining time, so
                    // the label is restored when the run ends.
                    Minutes.Text = GuiHelper.GetString("Minutes");
                }

            } );
        }

        public bool DoGUIBack()
        {
            throw new NotSupportedException();
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            throw new NotSupportedException();
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            BuyFirst.SetTitle(GuiHelper.GetString("Upgrade_" + AvailablePackage.Perturbation.ToString() + "_Header"));

            tDuration.Text = Perturbation.Instance.IsRunning() ? GuiHelper.GetString("DurationLeft") : GuiHelper.GetString("Duration");
            tFrequency.Text = GuiHelper.GetString("Frequency");
            tIncrement.Text = GuiHelper.GetString("Increment");
            tIntensity.Text = GuiHelper.GetString("Intensity");
            Minutes.Text = GuiHelper.GetString("Minutes");
            SpeedUnit.Text = SpeedValue.GetCurrentUnitString();
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            throw new NotSupportedException();
        }

        public void Press(System.Windows.Point p)
        {
        }
         
        public void Release(System.Windows.Point p)
        {
            // While the purchase overlay is shown, no start or stop is triggered.
            if (BuyFirst.IsVisible)
            {
                return;
            }

            if (GuiHelper.IsPointInControl(p, bStartStop, false))
            {
                if(Perturbation.Instance.IsRunning())
                {
                    Perturbation.Instance.Stop(true);
                }
                else
                {
                    // The increment is converted from the displayed unit back to km/h and
                    // truncated to an int; all slider values are truncated the same way, and -99
                    // is passed as the second argument to StartProfile.
                    Perturbation.Instance.StartProfile(Perturbation.Instance.CreateQuickProfile(MSRInterface.GetInstance.ActualSpeed.Copy(), (int)sDuration.Value, (int)sFrequence.Value, (int)SpeedValue.GetValue(sInkrement.Value, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, SpeedValue.UnitType.kmh), (int) sIntensity.Value), -99);
                }
            }
        }

        public void Reset()
        {
            Dispatcher.InvokeAsync(() =>
            {
                // The overlay is collapsed only when the Perturbation upgrade reports it is
                // installed; otherwise it stays visible and blocks Release.
                if(Upgrades.Instance.AvailableUpgrades[AvailablePackage.Perturbation].IsInstalled())
                {
                    BuyFirst.Visibility = Visibility.Collapsed;
                }
                else
                {
                    BuyFirst.Visibility = Visibility.Visible;
                }
            } , System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}
