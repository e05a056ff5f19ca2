/*
 * A WPF control that shows a base speed value and an offset the user changes in steps of 0.1 by
 * holding a down or an up button. Press picks the button under the point, applies one step at once
 * and starts a repeating timer. Each tick speeds up the repeat rate and clamps value plus offset
 * to speed limits from the options service, with different limits for each running direction.
 * Release stops the timer. Property changes are raised on the UI thread for bindings, along with
 * the control's own change events, and the unit label is rebuilt when the language or speed unit
 * changes.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Логика взаимодействия для BaseSpeedAndOffset.xaml
    /// </summary>
    public partial class BaseSpeedAndOffset : UserControl, IGuiDialog , INotifyPropertyChanged
    {
        /// <summary>
        /// Repeats the step while a button is held. Press starts it, Release stops it, and the tick
        /// handler shortens its interval.
        /// </summary>
        DispatcherTimer MyScaleTimer = new DispatcherTimer();
        /// <summary>
        /// Repeat period in milliseconds. Press resets it to 200, and the tick handler lowers it to
        /// 150, 100 and then 75.
        /// </summary>
        int ScaleInterval = 200;
        double MyCurrentValue = 100;
        double MyCurrentOffset;

        /// <summary>
        /// Press sets these flags and Release clears them; the tick handler reads them to choose
        /// the step direction.
        /// </summary>
        bool isDown = false;
        bool isUp = false;
        /// <summary>
        /// Ticks since the last Press, including the immediate tick that Press makes itself. It
        /// drives the acceleration.
        /// </summary>
        int CountCurrentScale = 0;

        /// <summary>
        /// Holds the new value or offset passed to the constructor in a private field.
        /// </summary>
        public class EventArgsScale : EventArgs
        {
            double CurrentScale;

            public EventArgsScale(double scale)
            {
                this.CurrentScale = scale;
            }
        }

        public event EventHandler<EventArgsScale> CurrentValueChanged;

        public event EventHandler<EventArgsScale> CurrentOffsetChanged;

        public BaseSpeedAndOffset()
        {
            InitializeComponent();

            // In the designer the constructor stops here, so the timer and the singleton
            // subscriptions are never set up.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) 
                return;
            
            MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
            MyScaleTimer.Tick += MyScaleTimer_Tick;

            // Both events go to the same handler because the label combines the unit string with
            // localized text.
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.SpeedUnitChanged += HandleLanguageChanged;

            // Called once so the label is filled before either event fires.
            HandleLanguageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Обработчик смены языка
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Аргументы события</param>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Unit.Text = SpeedValue.GetCurrentUnitString() + " " + GuiHelper.GetString("PerMeter");
        }

        public double CurrentValue
        {
            get
            {
                return MyCurrentValue;
            }
            set
            {
                // Assigning the current value again raises neither PropertyChanged nor
                // CurrentValueChanged.
                if (MyCurrentValue != value)
                {
                    MyCurrentValue = value;
                    this.OnPropertyChanged("CurrentValue");
                    if (CurrentValueChanged != null)
                       CurrentValueChanged(this, new EventArgsScale(value));
                }
            }
        }
        
        public double CurrentOffset
        {
            get
            {
                return MyCurrentOffset;
            }
            set
            {
                if (MyCurrentOffset != value)
                {
                    MyCurrentOffset = value;
                    this.OnPropertyChanged("CurrentOffset");
                    // CurrentOffsetString is computed from the offset, so bindings to it are
                    // notified as well.
                    this.OnPropertyChanged("CurrentOffsetString");
                    if (CurrentOffsetChanged != null)
                        CurrentOffsetChanged(this, new EventArgsScale(value));
                }
            }
        }

        /// <summary>
        /// Выставляет значение смещения, с отправкой или без события об этом
        /// </summary>
        /// <param name="offset">Значение смещения</param>
        /// <param name="sendEvents">Флаг отправки сообщенийы</param>
        public void SetCurrentOffset(double offset, bool sendEvents)
        {
            // With sendEvents false, CurrentOffsetChanged is not raised but bindings still update.
            // There is no equality check on this path, so notifications are sent even when the
            // offset is unchanged.
            if (sendEvents)
            {
                CurrentOffset = offset;
            }
            else
            {
                MyCurrentOffset = offset;
                this.OnPropertyChanged("CurrentOffset");
                this.OnPropertyChanged("CurrentOffsetString");
            }            
        }

        /// <summary>
        /// Строка смещения для отображения
        /// </summary>
        public string CurrentOffsetString
        {
            get
            {
                // For example, -2.5 gives "- 2.5" and 0 gives "+ 0.0". N1 uses the current
                // culture, so separators can vary.
                return (MyCurrentOffset < 0 ? "-" : "+") + " " + Math.Abs(MyCurrentOffset).ToString("N1");
            }
        }

        /// <summary>
        /// This text stays until the next language or unit change, or until Reset.
        /// </summary>
        public void SetUnitText(string text)
        {
            Unit.Text = text;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string prop)
        {
            // On the UI thread the event is raised at once. From any other thread it is queued on
            // the dispatcher, so the setter returns before the bindings update.
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
            else
            {
                Action action = delegate ()
                {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(prop));
                };

                this.Dispatcher.InvokeAsync(action, DispatcherPriority.Normal);
            }
        }

        public void Press(Point p)
        {
            // ScaleDown is hit-tested before ScaleUp, so when a point hits both, only ScaleDown
            // counts.
            if (GuiHelper.IsPointInControl(p, this.ScaleDown, true))
            {
                isDown = true;

                ScaleInterval = 200;
                CountCurrentScale = 0;
                MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);

                MyScaleTimer.Start();
            }
            else if (GuiHelper.IsPointInControl(p, this.ScaleUp, true))
            {
                isUp = true;

                ScaleInterval = 200;
                MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
                CountCurrentScale = 0;

                MyScaleTimer.Start();
           }
            // The immediate tick means a short tap still moves the offset by 0.1. If the point
            // hits neither button, this call only advances the counter.
            MyScaleTimer_Tick(this, null);
        }

        public void Release(Point p)
        {
            // The point is ignored, so any release stops the repeat.
            isDown = isUp = false;
            MyScaleTimer.Stop();
        }

        public void Reset()
        {
            // Unlike HandleLanguageChanged, this sets only the unit string, without the localized
            // suffix.
            Unit.Text = Logic.BaseUnits.SpeedValue.GetUnitString(Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
        }


        /// <summary>
        /// Worked timing: Press makes tick 1, and the timer then fires ticks 2 to 5 at 200 ms
        /// intervals. After tick 5 the interval becomes 150 ms, after tick 10 it becomes 100 ms,
        /// and after tick 20 it stays at 75 ms.
        /// </summary>
        void MyScaleTimer_Tick(object sender, object e)
        {
            CountCurrentScale++;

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

            if (isDown)
            {
                // Each assignment goes through the setter, so one tick can raise
                // CurrentOffsetChanged several times. Example: with value 0.05 and offset 0, the
                // step gives -0.1, the sum -0.05 is negative, and the offset returns to 0.
                CurrentOffset = CurrentOffset - 0.1;
                if (MyCurrentValue + CurrentOffset < 0)
                    CurrentOffset = CurrentOffset + 0.1;
                if (Logic.Service.OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    // When running forward, value plus offset is clamped to MinSpeed..MaxSpeed.
                    // Example: with MaxSpeed 80 and value 100, an offset of -0.1 becomes -20.
                    if (CurrentValue + CurrentOffset > Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit())
                        CurrentOffset = Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit() - CurrentValue;
                    if (CurrentValue + CurrentOffset < Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                       CurrentOffset = Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit() - CurrentValue;
                }
                else
                {
                    // When running in reverse, value plus offset is kept between MinSpeed and 0.
                    if (CurrentValue + CurrentOffset < Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                        CurrentOffset = Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit() - CurrentValue;
                    if (CurrentValue + CurrentOffset > 0)
                        CurrentOffset = 0;
                }
            }
            if (isUp)
            {
                // This mirrors the down step: the increment is undone if the sum would exceed
                // MaxSpeed, and then the same direction clamps apply.
                CurrentOffset = CurrentOffset + 0.1;
                if (MyCurrentValue + CurrentOffset > Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit()) 
                    CurrentOffset = CurrentOffset - 0.1;
                if (Logic.Service.OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    if (CurrentValue + CurrentOffset > Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit())
                        CurrentOffset = Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit() - CurrentValue;
                    if (CurrentValue + CurrentOffset < Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                        CurrentOffset = Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit() - CurrentValue;
                }
                else
                {
                    if (CurrentValue + CurrentOffset < Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                        CurrentOffset = Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit() - CurrentValue;
                    if (CurrentValue + CurrentOffset > 0)
                        CurrentOffset = 0;
                }
            }
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {

        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
