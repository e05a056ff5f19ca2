/*
 * A small numeric input whose value steps down or up by 0.1 while a press on one of two scale
 * buttons is held. A DispatcherTimer repeats the step, faster the longer the press lasts. Press
 * starts the timer and applies one step at once; Release stops it. Every change goes through
 * CurrentValue, which shades the text grid when a good range is set and the value leaves it,
 * raises PropertyChanged on the UI thread, and raises CurrentValueChanged. The unit label follows
 * language and speed-unit changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MCU_VI.GUI.Controls
{
    public partial class InputSmall : UserControl, IGuiDialog, INotifyPropertyChanged
    {
        public InputSmall()
        {
            InitializeComponent();
            // In design mode the constructor returns right after InitializeComponent, so the timer
            // and the service singletons are never touched.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }

            MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
            MyScaleTimer.Tick += MyScaleTimer_Tick;

            // Both events use the same handler because the label joins the speed unit string with
            // a translated text, and either part can change.
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.SpeedUnitChanged += HandleLanguageChanged;
            // Called once here so the label is filled before any event arrives.
            HandleLanguageChanged(this, new EventArgs());
        }

        #region members
        bool isDown = false;
        bool isUp = false;
        /// <summary>
        /// Milliseconds between repeated steps; it starts at 200 and the tick lowers it as a press
        /// goes on.
        /// </summary>
        int ScaleInterval = 200;
        /// <summary>
        /// Counts the steps taken since the last Press, including the one Press runs directly.
        /// </summary>
        int CountCurrentScale = 0;
        private DispatcherTimer MyScaleTimer = new DispatcherTimer();
        private double MyCurrentValue = 100;
        /// <summary>
        /// A value of -1 means no good range; only MinGood is checked for it.
        /// </summary>
        private double MinGood = -1;
        private double MaxGood = -1;
        /// <summary>
        /// Alpha 0x77 makes the red shading semi-transparent over the value text.
        /// </summary>
        Brush BadBrush = new SolidColorBrush(Color.FromArgb(0x77, 0xFF, 0x00, 0x00));

        /// <summary>
        /// When true, every step is clamped to the configured speed limits. When false, the only
        /// limit is that stepping down never goes below zero.
        /// </summary>
        public bool IsSpeed = true;
        public event EventHandler<EventArgsScale> CurrentValueChanged;

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Unit.Text = MCU_VI.Logic.BaseUnits.SpeedValue.GetCurrentUnitString() + " " + MCU_VI.GUI.Common.GuiHelper.GetString("PerMeter");
        }

        /// <summary>
        /// Re-checks the shading for the current value straight away. Passing -1 as min switches
        /// the check off but leaves whatever background is already shown.
        /// </summary>
        public void SetMinMaxGood(double min, double max)
        {
            MinGood = min;
            MaxGood = max;
            if (MinGood != -1)
            {
                if (CurrentValue >= MinGood && CurrentValue <= MaxGood)
                {
                    TextGrid.Background = null;
                }
                else
                {
                    TextGrid.Background = BadBrush;
                }
            }
        }

        #endregion members

        public double CurrentValue
        {
            get
            {
                return MyCurrentValue;
            }
            set
            {
                // The range is inclusive. For example, with min 2 and max 5, the value 5 clears
                // the shading and 5.1 sets it.
                MyCurrentValue = value;
                if (MinGood != -1)
                {
                    if (value >= MinGood && value <= MaxGood)
                    {
                        TextGrid.Background = null;
                    }
                    else
                    {
                        TextGrid.Background = BadBrush;
                    }
                }
                // Notifications follow the store and shading, so handlers read the new value.
                OnPropertyChanged("CurrentValue");
                if (CurrentValueChanged != null)
                {
                    // Raise the event
                    CurrentValueChanged(this, new EventArgsScale(value));
                }
            }
        }


        public void SetUnitText(string text)
        {
            Unit.Text = text;
        }


        public void ExternalKeysChanged(MCU_VI.Logic.Control.KeyboardKeyChangedEventArgs er)
        {

        }


        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string prop)
        {
            // On the UI thread the event is raised synchronously; from any other thread it is
            // queued through InvokeAsync so handlers still run on the UI thread.
            if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(prop));
                }
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(prop));
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// ScaleDown is tested before ScaleUp. A point inside neither leaves the flags and the
        /// timer unchanged.
        /// </summary>
        public void Press(System.Windows.Point p)
        {
            if (GUI.Common.GuiHelper.IsPointInControl(p, ScaleDown, true))
            {
                isDown = true;
                ScaleInterval = 200;
                CountCurrentScale = 0;
                MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
                MyScaleTimer.Start();
            }
            else if (GUI.Common.GuiHelper.IsPointInControl(p, ScaleUp, true))
            {
                isUp = true;
                ScaleInterval = 200;
                MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
                CountCurrentScale = 0;
                MyScaleTimer.Start();
            }
            // This immediate step makes a short tap change the value once before the first 200 ms
            // tick. It also runs when the point hit neither button; it then only bumps the
            // counter.
            MyScaleTimer_Tick(this, null);
        }

        /// <summary>
        /// Clears both directions whatever the point, so the next tick cannot step.
        /// </summary>
        public void Release(System.Windows.Point p)
        {
            isDown = isUp = false;
            MyScaleTimer.Stop();
        }

        /// <summary>
        /// Unlike HandleLanguageChanged, this sets only the speed unit string, without the
        /// translated suffix.
        /// </summary>
        public void Reset()
        {
            Unit.Text = MCU_VI.Logic.BaseUnits.SpeedValue.GetUnitString(MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
        }
        
        public void SetTextSizes(int sizeHeader, int sizeUnit, int margin)
        {
            ValueText.FontSize = sizeHeader;
            Unit.FontSize = sizeUnit;
            // Only the left margin is variable; the bottom is fixed at 3.
            this.TextGrid.Margin = new Thickness(margin, 0, 0, 3);
        }

        /// <summary>
        /// Acceleration: the 5th, 10th and 20th steps shorten the interval to 150, 100 and 75 ms.
        /// Step 1 is the direct call from Press, so the timer runs at 200 ms for steps 2 to 4.
        /// </summary>
        private void MyScaleTimer_Tick(object sender, object e)
        {
            CountCurrentScale += 1;
            if (CountCurrentScale == 5)
            {
                ScaleInterval = 150;
                MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
            }
            else if (CountCurrentScale == 10)
            {
                ScaleInterval = 100;
                MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
            }
            else if (CountCurrentScale == 20)
            {
                ScaleInterval = 75;
                MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
            }


            // In forward direction the value is clamped to MinSpeed..MaxSpeed. In reverse it is
            // clamped to MinSpeed..0, so MinSpeed acts as the lower bound of the reverse range.
            if (isDown)
            {
                // Each assignment raises the change events, so a clamped step notifies twice. For
                // example, 0.05 steps to -0.05 and is then set to 0.
                CurrentValue -= 0.1;
                // Zero is the floor unless the value is a speed and the direction is reverse.
                if (CurrentValue < 0 && (!IsSpeed || MCU_VI.Logic.Service.OptionsManagement.GetInstance.RunningDirectionIsForward))
                {
                    CurrentValue = 0;
                }
                if (IsSpeed)
                {
                    if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.RunningDirectionIsForward)
                    {
                        if (CurrentValue > MCU_VI.Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit())
                        {
                            CurrentValue = MCU_VI.Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit();
                        }
                        if (CurrentValue < MCU_VI.Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                        {
                            CurrentValue = MCU_VI.Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();
                        }
                    }
                    else
                    {
                        if (CurrentValue < MCU_VI.Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                        {
                            CurrentValue = MCU_VI.Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();
                        }
                        if (CurrentValue > 0)
                        {
                            CurrentValue = 0;
                        }
                    }
                }
            }
            // Stepping up uses the same clamps as stepping down, but it has no zero floor.
            if (isUp)
            {
                CurrentValue += 0.1;

                if (IsSpeed)
                {
                    if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.RunningDirectionIsForward)
                    {
                        if (CurrentValue > MCU_VI.Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit())
                        {
                            CurrentValue = MCU_VI.Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit();
                        }
                        if (CurrentValue < MCU_VI.Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                        {
                            CurrentValue = MCU_VI.Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();
                            return;
                        }
                    }
                    else
                    {
                        if (CurrentValue < MCU_VI.Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                        {
                            CurrentValue = MCU_VI.Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();
                        }
                        if (CurrentValue > 0)
                        {
                            CurrentValue = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carries the value just assigned to CurrentValue, kept in a private field.
        /// </summary>
        public class EventArgsScale : EventArgs
        {
            double CurrentScale;

            public EventArgsScale(double scale)
            {
                CurrentScale = scale;
            }
        }

        /// <summary>
        /// Key input from the dialog interface is ignored by this control.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            return;
        }
        /// <summary>
        /// Returning false leaves back navigation unhandled by this control.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
