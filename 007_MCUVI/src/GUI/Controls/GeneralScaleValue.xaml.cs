/*
 * A WPF user control that shows a bounded value with a header and unit, and lets the user step it
 * down or up by pressing on two scale buttons. Press finds the button under the point, sets a
 * direction flag, steps once at once and starts a 200 ms timer that keeps stepping until Release
 * clears the flags and stops it. Every change goes through the CurrentValue setter, which clamps
 * to MinValue..MaxValue and then raises PropertyChanged and CurrentValueChanged. SetHeaderValue
 * sets the step, display mode, limits, value and texts in one call.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for GeneralScaleValue.xaml
    /// </summary>
    public sealed partial class GeneralScaleValue : UserControl, IGuiDialog, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after every assignment to CurrentValue, even when the clamped value equals the
        /// old one.
        /// </summary>
        public event System.EventHandler CurrentValueChanged;

        private readonly System.Windows.Threading.DispatcherTimer MyScaleTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Starts outside the default range 1..200; the getter returns it unclamped until the
        /// setter first runs.
        /// </summary>
        private double MyCurrentValue = 600;
        /// <summary>
        /// isDown and isUp are set by Press, cleared by Release and read by each timer tick.
        /// </summary>
        private bool MyIsTime = true, isDown, isUp;
        /// <summary>
        /// Public fields, so assigning them does not re-clamp the current value; only the next
        /// CurrentValue assignment applies new limits.
        /// </summary>
        public double MinValue = 1, MaxValue = 200;
        private double MyStep = 1;

        public GeneralScaleValue()
        {
            InitializeComponent();
            MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            MyScaleTimer.Tick += MyScaleTimer_Tick;

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Called once so the control starts in the same state it would reach after a language
            // change.
            HandleLanguageChanged(this, new System.EventArgs());
        }

        public void HandleLanguageChanged(object sender, System.EventArgs e)
        {
        }

        public double CurrentValue
        {
            get { return MyCurrentValue; }
            // Example with limits 1..200: assigning 250 stores 200 and assigning -5 stores 1. If
            // MinValue exceeds MaxValue, the second check runs last and the value ends at
            // MaxValue.
            set
            {
                if (value < MinValue)
                {
                    value = MinValue;
                }

                if (value > MaxValue)
                {
                    value = MaxValue;
                }

                MyCurrentValue = value;

                this.OnPropertyChanged("CurrentValue");
                if (CurrentValueChanged != null)
                {
                    this.CurrentValueChanged(this, new EventArgs());
                }
            }
        }

        public bool IsTime
        {
            get { return MyIsTime; }
            set
            {
                MyIsTime = value;

                // Replaces the text binding on each call, choosing the time or numeric converter
                // from the control's resources.
                if(value)
                {
                    Binding binding = new Binding();
                    binding.Source = this;
                    binding.Path = new PropertyPath("CurrentValue");
                    binding.Converter = (TimeValueConverter)this.Resources["MyValueConverter"];
                    ValueText.SetBinding(TextBlock.TextProperty, binding);
                }
                else
                {
                    Binding binding = new Binding();
                    binding.Source = this;
                    binding.Path = new PropertyPath("CurrentValue");
                    binding.Converter = (NumericValueConverter)this.Resources["MyNumericValueConverter"];
                    ValueText.SetBinding(TextBlock.TextProperty, binding);
                }
                
                
                this.Reset();
            }
        }

        public int DecimalDigits
        {
            // Reads and writes the shared numeric converter resource, so it affects the text only
            // while the numeric binding is active.
            get { return ((NumericValueConverter)this.Resources["MyNumericValueConverter"]).DecimalDigits; }
            set { ((NumericValueConverter)this.Resources["MyNumericValueConverter"]).DecimalDigits = value; }
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            // On the UI thread handlers run at once; from other threads the notification is queued
            // on the dispatcher and may run after the setter returns.
            if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
                }
            }
            else
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
                    }

                }, DispatcherPriority.Normal);
            }
        }

        public void Press(System.Windows.Point p)
        {
            // While the running direction is forward or MaxValue is zero or more, ScaleDown
            // decreases; only when running backward with a negative MaxValue do the two buttons
            // swap.
            if(GuiHelper.IsPointInControl(p, ScaleDown))
            {
                if (OptionsManagement.GetInstance.RunningDirectionIsForward || MaxValue >= 0)
                {
                    isDown = true;
                }
                else
                {
                    isUp = true;
                }
                
                MyScaleTimer.Start();
            }
            else if (GuiHelper.IsPointInControl(p, ScaleUp))
            {
                if (OptionsManagement.GetInstance.RunningDirectionIsForward||MaxValue>=0)
                {
                    isUp = true;
                }
                else
                {
                    isDown = true;
                }
                
                MyScaleTimer.Start();
            }

            // Gives one immediate step per press, so a short tap still changes the value once; a
            // point on neither button leaves both flags false and changes nothing.
            MyScaleTimer_Tick(this, null);
        }

        public void Release(System.Windows.Point p)
        {
            isDown = isUp = false;
            MyScaleTimer.Stop();
        }

        public void Reset()
        {
        }

        internal void SetHeaderValue(bool isTime, string header, string unit, double value, double step, double min, double max)
        {
            MyStep = step;
            this.IsTime = isTime;
            this.MinValue = min;
            this.MaxValue = max;
            // Runs after the new limits are stored, so the value is clamped against them rather
            // than the old ones.
            this.CurrentValue = value;
            this.Unit.Text = unit;
            this.Header.Text = header;

            if (IsTime)
            {
                // The time display gets a smaller left margin than the numeric display.
                ValueText.Margin = new Thickness(15,35,0,0);
            }
            else
            {
                ValueText.Margin = new Thickness(65,35,0,0);
            }
        }

        /// <summary>
        /// Example with step 1 and limits 1..200: stepping down from 1.5 gives 0.5, below the
        /// minimum, so the value becomes 1. The else-if branches pull a value that lies outside the
        /// range back to the nearest limit.
        /// </summary>
        private void MyScaleTimer_Tick(object sender, object e)
        {
            if (isDown)
            {
                if (CurrentValue - MyStep < MinValue)
                {
                    CurrentValue = MinValue;
                }
                else if (CurrentValue - MyStep > MaxValue)
                {
                    CurrentValue = MaxValue;
                }
                else
                {
                    CurrentValue -= MyStep;
                }
            }

            if (isUp)
            {
                if (CurrentValue + MyStep > MaxValue)
                {
                    CurrentValue = MaxValue;
                }
                else if (CurrentValue + MyStep < MinValue)
                {
                    CurrentValue = MinValue;
                }
                else
                {
                    CurrentValue += MyStep;
                }
            }
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public bool DoGUIBack()
        {
            // Always returns false.
            return false;
        }
    }
}
