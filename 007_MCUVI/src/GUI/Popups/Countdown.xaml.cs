/*
 * Shows a countdown popup before a profile change, such as a new step, a start, a new speed, power
 * or elevation, a cooldown or the profile end, together with the target values of what comes next
 * and Freeze, Abort and OK buttons. SetCountdown, or SetValuesToShow (which first builds a
 * LogicCountdown from a profile step), makes a countdown current, fills the displays and can start
 * counting. Ticks come from the shared ClockGenerator second event when the countdown type offers
 * OK, and from a private one-second Timer otherwise; both run DoActTime on the dispatcher. Expiry,
 * OK and Abort end the countdown through CountdownDone, while Freeze keeps it open, and presses on
 * remote setups make a round trip through MSRRemote and the static ButtonPressed event.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Service;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;

namespace MCU_VI.GUI.Popups
{
    public sealed partial class Countdown : UserControl, IGuiDialog, IDisposable
    {
        /// <summary>
        /// Raised with true only from DoAbortPress, and with false on expiry, on OK, or when a
        /// countdown with zero seconds is set.
        /// </summary>
        internal event EventHandler<CountDownDoneEventArgs> CountdownDone;
        /// <summary>
        /// Raised only when OK on a frozen profile moves on to the next step; in that path
        /// CountdownDone is not raised.
        /// </summary>
        internal event EventHandler HideCountdown;
        /// <summary>
        /// Gates DoActTime and the second-timer handler. It is cleared on expiry, OK, abort and
        /// Reset, but not on freeze.
        /// </summary>
        internal bool IsRunning = false;
        /// <summary>
        /// Created disabled in the constructor, because -1 means Timeout.Infinite. Change(1000,
        /// 1000) arms it and Change(-1, -1) stops it again.
        /// </summary>
        Timer MyTimer;
        /// <summary>
        /// Reused on each call of SetValuesToShow and handed to SetCountdown, so after that call it
        /// is also MyCountdown.
        /// </summary>
        private LogicCountdown CDValuesToShow = new LogicCountdown();
        internal bool IsCoolDownCountdown = false; //if true, cooldown was started. In this case there is no possibility to skip the cooldown by pressing "OK"
        /// <summary>
        /// When true, the ClockGenerator second event drives the ticks and MyTimer stays off.
        /// SetCountdown sets it from the type's showOk, and freeze clears it.
        /// </summary>
        private bool DoCountdownInSync = false;

        public Countdown()
        {   
            InitializeComponent();
            // The countdown event is static and the other three sources are singletons. Dispose
            // below releases only the timer.
            LogicCountdown.ButtonPressed += LogicCountdown_ButtonPressed;  
            ClockGenerator.GetInstance.SecondTimer += ClockGenerator_SecondTimer;
            GuiState.TheInstance.GuiStateChanged += GuiState_GuiStateChanged;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Applies the current language once, so all texts are filled before the first change
            // event arrives.
            HandleLanguageChanged(this, new EventArgs());
            MyTimer = new Timer(TimerCallback, null, -1, -1);
        }
        /// <summary>
        /// The countdown on screen. It stays null until the first SetCountdown call, and DoActTime
        /// and the button handlers dereference it.
        /// </summary>
        internal LogicCountdown MyCountdown = null;
        /// <summary>
        /// Receives presses that came back from the remote path. The ID check drops presses meant
        /// for other countdowns. Code 0 means freeze, 1 means abort and any other value means OK,
        /// matching the codes that Release and ExternalKeysChanged send.
        /// </summary>
        private void LogicCountdown_ButtonPressed(object sender, CountdownButtonPressedEventArgs e)
        {
            if (MyCountdown!= null && MyCountdown.ID == e.ID)
            {
                // The event may arrive off the UI thread, so the action is queued on the
                // dispatcher and not awaited.
                this.Dispatcher.InvokeAsync(() =>
                {
                    if (e.Button == 0)
                    { 
                        DoFreezePress();
                    }
                    else if (e.Button == 1)
                    {
                        DoAbortPress();
                    }
                    else
                    {
                        DoOKPress();
                    }
                }, DispatcherPriority.Normal);
            }
        }
        /// <summary>
        /// Reloads all localized texts. The first header is grey with the forward text, or red with
        /// the reverse text when the running direction is not forward. A bicycle ergometer labels
        /// the value row as target power rather than new speed.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            CountdownProfileEnds.Text = GuiHelper.GetString("CountdownProfileEnds");
            if (OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                CountdownHeaderText1.Foreground = (SolidColorBrush)this.Resources["bGrey"];
                CountdownHeaderText1.Text = GuiHelper.GetString("CountdownHeaderText1");
            }
            else
            {
                CountdownHeaderText1.Foreground = (SolidColorBrush)this.Resources["bRed"];
                CountdownHeaderText1.Text = GuiHelper.GetString("CountdownHeaderText1Reverse");
            }
            CountdownHeaderText2.Text = GuiHelper.GetString("CountdownHeaderText2");
            Abortext.Text = GuiHelper.GetString("Abort");
            if (OptionsManagement.IsBicycleErgometer)
            {
                NewSpeedHeader.Text = GuiHelper.GetString("TargetPower");
            }
            else
            {
                NewSpeedHeader.Text = GuiHelper.GetString("NewSpeed");
            }
            NewAccelerationHeader.Text = GuiHelper.GetString("Acceleration");
            NewElevationHeader.Text = GuiHelper.GetString("NewElevation");
            FreezeText.Text = GuiHelper.GetString("Freeze");
            OkText.Text = GuiHelper.GetString("OKSkipCountdown");
        }
        private void GuiState_GuiStateChanged(object sender, GuiStateChangedEventArgs e)
        {
            // An emergency stop only stops counting through Reset and raises no event, so
            // listeners are not told the countdown ended.
            if (e.NewState == State.EmergencyStop)
            {
                Reset();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once a second while MyTimer is armed. It queues DoActTime
        /// on the UI thread and blocks until it has run. A cancelled operation is ignored.
        /// </summary>
        private void TimerCallback(object o)
        {
            try
            {
                this.Dispatcher.InvokeAsync(DoActTime, DispatcherPriority.Normal).Wait();
            }
            catch (TaskCanceledException)
            {
                //do nothing
            }
        }
        /// <summary>
        /// Only in sync mode: a countdown that uses MyTimer ignores this shared second, so a tick
        /// is never counted twice.
        /// </summary>
        private void ClockGenerator_SecondTimer(object sender, EventArgs e)
        {
            if (IsRunning && DoCountdownInSync)
            {
                this.Dispatcher.InvokeAsync(DoActTime, DispatcherPriority.Normal).Wait();
            }
        }
        /// <summary>
        /// One tick takes one second off, beeps and calls SetLastInteraction. Starting from 3, the
        /// display shows 2, then 1; on the tick that reaches 0 the timer stops,
        /// CountdownDone(false) fires and "0" is never written.
        /// </summary>
        private void DoActTime()
        {
            if(IsRunning)
            { 
                MyCountdown.CountdownSecs--;
                Sounds.Instance.Beep(false);
                GuiState.TheInstance.SetLastInteraction(false);
                if(MyCountdown.CountdownSecs ==0)
                {
                    IsRunning = false;
                    MyTimer.Change(-1,-1);
                    if (CountdownDone!=null)
                    {
                        CountdownDone(this, new CountDownDoneEventArgs(false));
                    }
                }
                else
                {
                    CountdownSecs.Text = MyCountdown.CountdownSecs.ToString();
                }
            }
        }
        /// <summary>
        /// Builds the countdown for the next profile step, or for the profile end when step is
        /// null. stepIndex is zero-based, so index 2 reads as step 3. It passes start = false to
        /// SetCountdown, so this only displays the countdown. A step type that is neither treadmill
        /// nor bicycle standard returns with nothing changed.
        /// </summary>
        public void SetValuesToShow(int seconds, BasicProfileStep step, int stepIndex, bool beep)
        {
            if (CDValuesToShow == null)
            {
                CDValuesToShow = new LogicCountdown();
            }
            bool showOk = false;
            bool freeze = false;
            bool abort = false;
            // Seconds are visible by default. For a step on a frozen profile they are hidden and
            // Freeze is not offered, since the profile is already frozen.
            CountdownSecs.Visibility = CountdownUnit.Visibility = Visibility.Visible;
            if (step != null)
            {
                // OK and Freeze are offered only for a real step; the profile-end countdown gets
                // neither, and Abort is never offered here.
                showOk = freeze = true;
                if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen || BasicControl.GetInstance.CurrentProfileState == ProfileState.FrozenNullSpeed)
                {
                    CountdownSecs.Visibility = CountdownUnit.Visibility = Visibility.Collapsed;
                    freeze = false;
                }

            }
            Abort.Visibility = Visibility.Collapsed;
            if (step == null)
            {
                // HoldHandRails End makes SetCountdown show the profile-ends text, but on
                // treadmills only.
                CDValuesToShow.SetValues(LogicCountdown.CountdownType.NewStepIn, false, 4, null, GuiHelper.GetString("ProfileEndsIn"), seconds, "s", null, null, null, null, null, null, "", showOk, abort, freeze, true, LogicCountdown.HoldHandRailsEnum.End);
            }
            else if (step is RMProfileStepStandard)
            {
                RMProfileStepStandard cstep = (RMProfileStepStandard)step;
                CDValuesToShow.SetValues(LogicCountdown.CountdownType.NewStepIn, false, 4, null, GuiHelper.GetString("ProfileStepNr") + " " + (stepIndex + 1) + " " + GuiHelper.GetString("ComesIn"), seconds, "s", cstep.SpeedValue, cstep.AccelerationSpeedValue, cstep.ElevationValue, null, null, null, "", showOk, abort, freeze, true, LogicCountdown.HoldHandRailsEnum.None);
            }
            else if (step is BEProfileStepStandard)
            {
                BEProfileStepStandard cstep = (BEProfileStepStandard)step;
                PowerValue pow = null;
                double? torq = null;
                int? gearOrRev = null;
                string gearOrRevUnit = "";
                // Each later match overwrites the earlier ones. The value comes from IsoRev first,
                // then Gear, then Level, and the unit from the last non-null field. Example: Level
                // 5 with IsoRev 60 gives 60 and "RPM".
                if(cstep.PowerValue != null)
                {
                    pow = cstep.PowerValue.Copy();
                    gearOrRevUnit = PowerValue.GetUnitString(PowerValue.PowerUnitEnum.W);
                }
                if (cstep.TorqueValue != null)
                {
                    torq = cstep.TorqueValue;
                    gearOrRevUnit = "Nm";
                }
                if (cstep.Level != null)
                {
                    gearOrRev = cstep.Level;
                    gearOrRevUnit = "Level";
                }
                if (cstep.Gear != null)
                {
                    gearOrRev = (int?)cstep.Gear;
                    gearOrRevUnit = "";
                }
                if (cstep.IsoRev != null)
                {
                    gearOrRev = cstep.IsoRev;
                    gearOrRevUnit = "RPM";
                }
                CDValuesToShow.SetValues(LogicCountdown.CountdownType.NewStepIn, false, 4, null, GuiHelper.GetString("ProfileStepNr") + " " + (stepIndex + 1) + " " + GuiHelper.GetString("ComesIn"), seconds, "s", null, null, null, pow, torq, gearOrRev, gearOrRevUnit, showOk, abort, freeze, true, LogicCountdown.HoldHandRailsEnum.None);
            }
            else
            {
                return;
            }
            SetCountdown(CDValuesToShow, false);
            // The extra beep is optional here; DoActTime beeps on every tick anyway.
            if(beep)
            {
                Sounds.Instance.Beep(false);
            }
        }

        /// <summary>
        /// Treadmill layout. A null speed, acceleration or elevation collapses its row. The seconds
        /// argument only decides whether the count is visible; the text shown comes from
        /// MyCountdown.
        /// </summary>
        private void SetDisplays(int seconds, SpeedValue speed, AccelerationValue acceleration, ElevationValue elevation, bool showSecs)
        {
            if (seconds == 0)
            {
                CountdownSecs.Visibility = CountdownUnit.Visibility = Visibility.Collapsed;
            }
            else
            {
                CountdownSecs.Visibility = CountdownUnit.Visibility = showSecs ? Visibility.Visible : Visibility.Collapsed;
                CountdownSecs.Text = MyCountdown.CountdownSecs.ToString();
            }
            if (speed == null)
            {
                NewSpeed.Visibility = Visibility.Collapsed;
            }
            else
            {
                NewSpeed.Visibility = Visibility.Visible;
                NewSpeedValue.Text = speed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, OptionsManagement.GetInstance.DecimalsSpeed);
                NewSpeedUnit.Text = SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
            if (acceleration == null)
            {
                NewAcceleration.Visibility = Visibility.Collapsed;
            }
            else
            {
                NewAcceleration.Visibility = Visibility.Visible;
                // Acceleration is shown with one decimal in the Exact unit and as a whole number
                // in any other unit.
                if (DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit == AccelerationValue.AccelerationUnitEnum.Exact)
                {
                    NewAccelerationValue.Text = acceleration.GetValueString(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit, 1);
                }
                else
                {
                    NewAccelerationValue.Text = acceleration.GetValueString(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit, 0);
                }
                NewAccelerationUnit.Text = AccelerationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit);
            }
            if (elevation == null)
            {
                NewElevation.Visibility = Visibility.Collapsed;
            }
            else
            {
                NewElevation.Visibility = Visibility.Visible;
                NewElevationValue.Text = elevation.GetValueString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit, OptionsManagement.GetInstance.DecimalsElevation);
                NewElevationUnit.Text = ElevationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
            }
        }

        /// <summary>
        /// Makes the countdown current. With zero seconds it raises CountdownDone(false) and
        /// returns before anything is shown. Counting starts only when start is true and the
        /// countdown is not remote; remote countdowns are displayed but counted elsewhere.
        /// </summary>
        public void SetCountdown(LogicCountdown countdown, bool start = true)
        {
            MyCountdown = countdown;
            if (countdown.CountdownSecs == 0)
            {
                if (CountdownDone != null)
                {
                    CountdownDone(this, new CountDownDoneEventArgs(false));
                }
                return;
            }
            // The hand-rail hint is for treadmills only: End shows the profile-ends text, Start
            // the profile-starts text, and any other value hides it.
            if (!OptionsManagement.IsBicycleErgometer && countdown.HoldHandRails == LogicCountdown.HoldHandRailsEnum.End)
            {
                CountdownProfileEnds.Text = GuiHelper.GetString("CountdownProfileEnds");
                CountdownProfileEnds.Visibility = Visibility.Visible;
            }
            else if (!OptionsManagement.IsBicycleErgometer && countdown.HoldHandRails == LogicCountdown.HoldHandRailsEnum.Start)
            {
                CountdownProfileEnds.Text = GuiHelper.GetString("CountdownProfileStarts");
                CountdownProfileEnds.Visibility = Visibility.Visible;
            }
            else
            {
                CountdownProfileEnds.Visibility = Visibility.Collapsed;
            }
            // Button visibility follows the countdown's own flags, not the showOk local below,
            // which only chooses the tick source.
            Abort.Visibility = countdown.ShowAbort ? Visibility.Visible : Visibility.Collapsed;
            Freeze.Visibility = countdown.ShowFreeze ? Visibility.Visible : Visibility.Collapsed;
            Ok.Visibility = countdown.ShowOk ? Visibility.Visible : Visibility.Collapsed;
            if (countdown.Header1 == null || countdown.Header1 == "")
            {
                if (OptionsManagement.IsBicycleErgometer || OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    CountdownHeaderText1.Text = GuiHelper.GetString("CountdownHeaderText1");
                }
                else
                {
                    CountdownHeaderText1.Text = GuiHelper.GetString("CountdownHeaderText1Reverse");
                }
            }

            // Set to true for NewSpeed, NewPower, CooldownIn and NewStepIn, and left false for
            // NewElevation and StartIn, so those two types count with MyTimer.
            bool showOk = false;
            // Grey with the forward text for bicycles or forward running, and red with the reverse
            // text otherwise.
            if (OptionsManagement.IsBicycleErgometer || OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                CountdownHeaderText1.Foreground = (SolidColorBrush)this.Resources["bGrey"];
                CountdownHeaderText1.Text = GuiHelper.GetString("CountdownHeaderText1");
            }
            else
            {
                CountdownHeaderText1.Foreground = (SolidColorBrush)this.Resources["bRed"];
                CountdownHeaderText1.Text = GuiHelper.GetString("CountdownHeaderText1Reverse");
            }
            // An empty or null Header2 falls back to the StartIn text.
            if (MyCountdown.Header2 == null || MyCountdown.Header2 == "")
            {
                CountdownHeaderText2.Text = GuiHelper.GetString("StartIn");
            }
            else
            {
                CountdownHeaderText2.Text = MyCountdown.Header2;
            }
            switch (MyCountdown.MyCountdownType)
            {
                case LogicCountdown.CountdownType.NewSpeed:
                    showOk = true;
                    SetDisplays(MyCountdown.CountdownSecs, MyCountdown.Speed, MyCountdown.Accel, MyCountdown.Elevation, countdown.ShowSeconds);
                    break;
                case LogicCountdown.CountdownType.NewPower:
                    showOk = true;
                    SetDisplays(MyCountdown.CountdownSecs, MyCountdown.PowerValue, null, null, null, null);
                    break;
                case LogicCountdown.CountdownType.CooldownIn:
                    showOk = true;
                    SetDisplays(MyCountdown.CountdownSecs, MyCountdown.Speed, MyCountdown.Accel, MyCountdown.Elevation, countdown.ShowSeconds);
                    break;
                case LogicCountdown.CountdownType.NewElevation:
                    SetDisplays(MyCountdown.CountdownSecs, MyCountdown.Speed, MyCountdown.Accel, MyCountdown.Elevation, countdown.ShowSeconds);
                    break;
                case LogicCountdown.CountdownType.NewStepIn:
                    showOk = true;
                    if(OptionsManagement.IsBicycleErgometer)
                    {
                        // A bicycle step passes gear from GearOrRevValue with level and rev as
                        // null, so the display shows power, or else torque, or else the gear. The
                        // explicit byte cast keeps only the low 8 bits, so 300 would show as 44.
                        SetDisplays(MyCountdown.CountdownSecs, MyCountdown.PowerValue, MyCountdown.TorqueValue, null, MyCountdown.GearOrRevValue == null ? (byte?)null : (byte)MyCountdown.GearOrRevValue, null);
                    }
                    else
                    {
                        SetDisplays(MyCountdown.CountdownSecs, MyCountdown.Speed, MyCountdown.Accel, MyCountdown.Elevation, countdown.ShowSeconds);
                    }
                    break;
                case LogicCountdown.CountdownType.StartIn:
                    if (MyCountdown.PowerValue != null)
                    {
                        // The same GearOrRevValue goes in as both gear and rev. The overload
                        // checks rev first, so whenever that value is set the row shows it in RPM,
                        // and the power is not shown.
                        SetDisplays(MyCountdown.CountdownSecs, new PowerValue(MyCountdown.PowerValue.Value), MyCountdown.TorqueValue, null, MyCountdown.GearOrRevValue == null ? (byte?)null : (byte)MyCountdown.GearOrRevValue, MyCountdown.GearOrRevValue);
                    }
                    else
                    {
                        SetDisplays(MyCountdown.CountdownSecs, MyCountdown.Speed, MyCountdown.Accel, MyCountdown.Elevation, countdown.ShowSeconds);
                    }
                    break;
            }

            if (countdown.CountdownSecs == 0)
            {
                if (CountdownDone != null)
                {
                    CountdownDone(this, new CountDownDoneEventArgs(false));
                }
                return;
            }
            // In sync mode nothing more is needed, because the next ClockGenerator second ticks
            // once IsRunning is true. Otherwise the private timer's first tick comes one second
            // after this call.
            if (!countdown.IsRemote && start)
            {
                DoCountdownInSync = showOk;
                if (showOk)
                {
                    IsRunning = true;
                }
                else
                {
                    IsRunning = true;
                    MyTimer.Change(1000, 1000);
                }
            }            
        }
        /// <summary>
        /// Bicycle layout with a single value in the speed row, in priority rev, power, torque,
        /// level, gear. The header is retitled to match. If every value is null, the row keeps its
        /// previous state, while acceleration and elevation are always hidden.
        /// </summary>
        private void SetDisplays(int seconds, PowerValue power, double? torque, int? level, byte? gear, int? rev)
        {
            if (seconds == 0)
            {
                CountdownSecs.Visibility = CountdownUnit.Visibility = Visibility.Collapsed;
            }
            else
            {
                CountdownSecs.Visibility = CountdownUnit.Visibility = Visibility.Visible;
                CountdownSecs.Text = MyCountdown.CountdownSecs.ToString();
            }
            if (rev != null)
            {
                NewSpeedHeader.Text = "";
                NewSpeed.Visibility = Visibility.Visible;
                NewSpeedValue.Text = rev.Value.ToString();
                NewSpeedUnit.Text = "RPM";
            }
            else if (power != null)
            {
                NewSpeedHeader.Text = GuiHelper.GetString("TargetPower");
                NewSpeed.Visibility = Visibility.Visible;
                NewSpeedValue.Text = power.GetValueString(PowerValue.PowerUnitEnum.W, OptionsManagement.GetInstance.DecimalsSpeed);
                NewSpeedUnit.Text = PowerValue.GetUnitString(PowerValue.PowerUnitEnum.W);
            }
            else if (torque != null)
            {
                NewSpeedHeader.Text = GuiHelper.GetString("TargetTorque");
                NewSpeed.Visibility = Visibility.Visible;
                // Rounded to DecimalsSpeed and formatted with the same count of decimals; 12.345
                // with one decimal gives 12.3, with the culture's separator.
                NewSpeedValue.Text = Math.Round(torque.Value, OptionsManagement.GetInstance.DecimalsSpeed).ToString("N" + OptionsManagement.GetInstance.DecimalsSpeed);
                NewSpeedUnit.Text = "Nm";
            }
            else if (level != null)
            {
                NewSpeedHeader.Text = GuiHelper.GetString("TargetPower");
                NewSpeed.Visibility = Visibility.Visible;
                NewSpeedValue.Text = level.Value.ToString();
                NewSpeedUnit.Text = "Level";
            }
            else if (gear != null)
            {
                NewSpeedHeader.Text = GuiHelper.GetString("Gear");
                NewSpeed.Visibility = Visibility.Visible;
                NewSpeedValue.Text = gear.Value.ToString();
                NewSpeedUnit.Text = "";
            }
            NewAcceleration.Visibility = Visibility.Collapsed;
            NewElevation.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Pressing does nothing; all actions happen on release.
        /// </summary>
        public void Press(Point p)
        {
        }

        /// <summary>
        /// Hit-tests only visible buttons, in the order Freeze, Abort, OK, and the first match
        /// wins. On remote-control setups the press goes to MSRRemote with code 0, 1 or 2, and the
        /// action runs when it returns through LogicCountdown_ButtonPressed; otherwise it runs
        /// locally at once.
        /// </summary>
        public void Release(Point p)
        {
            if (Freeze.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, Freeze, false))
            {
                if (BasicControl.GetInstance is Logic.Control.Treadmill.RMRemote ||
                    RMControl.GetInstance is BERemoteControl)
                {
                    MSRRemote.Instance.CountDownButtonPressed(MyCountdown.ID, 0);                 
                }
                else
                {
                    DoFreezePress();
                }
            }
            else if (Abort.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, Abort, false))
            {
                if (BasicControl.GetInstance is Logic.Control.Treadmill.RMRemote ||
                    RMControl.GetInstance is BERemoteControl)
                {
                    MSRRemote.Instance.CountDownButtonPressed(MyCountdown.ID, 1);
                }
                else
                {
                    DoAbortPress();
                }
            }
            else if (Ok.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, Ok, false))
            {
                if (BasicControl.GetInstance is Logic.Control.Treadmill.RMRemote ||
                    RMControl.GetInstance is BERemoteControl)
                {
                     MSRRemote.Instance.CountDownButtonPressed(MyCountdown.ID, 2);
                }
                else
                {
                    DoOKPress();
                }
            }
        }

        /// <summary>
        /// The OK path for the button and the remote event; the external Start key calls
        /// DoOkPressed directly.
        /// </summary>
        private void DoOKPress()
        {
            MyCountdown.Done();
            DoOkPressed();
        }
        /// <summary>
        /// Both tick sources stop: clearing IsRunning silences the second event and the timer is
        /// disabled. Listeners get CountdownDone(true).
        /// </summary>
        private void DoAbortPress()
        {
            IsRunning = false;
            MyTimer.Change(-1, -1);
            MyCountdown.Done();
            if (CountdownDone != null)
            {
                CountdownDone(this, new CountDownDoneEventArgs(true));
            }
        }
        /// <summary>
        /// Freezes the profile and stops ticking, but leaves IsRunning set, so the external keys
        /// still work while frozen. The changed header and flags are pushed with SendChanges, and
        /// OK is relabelled Start so that the next OK resumes.
        /// </summary>
        private void DoFreezePress()
        {
            BasicControl.GetInstance.FreezeProfile(false);
            DoCountdownInSync = false;
            MyTimer.Change(-1, -1);
            CountdownHeaderText2.Text = GuiHelper.GetString("StepFreezed");
            MyCountdown.Header2 = GuiHelper.GetString("StepFreezed");
            MyCountdown.ShowFreeze = false;
            MyCountdown.CountdownUnit = "";
            MyCountdown.ShowSeconds = false;
            MyCountdown.SendChanges();
            CountdownSecs.Visibility = CountdownUnit.Visibility = Visibility.Collapsed; //Hide Countdown
            Freeze.Visibility = Visibility.Collapsed; //Remove Freeze-Button
            OkText.Text = GuiHelper.GetString("Start");
        }
        /// <summary>
        /// On a frozen profile outside cooldown, with type StartIn, NewStepIn or CooldownIn, OK
        /// moves to the next step and hides the popup without CountdownDone. In any other frozen
        /// case the profile is unfrozen first. Then the countdown is marked done and
        /// CountdownDone(false) is raised.
        /// </summary>
        private void DoOkPressed()
        {
            IsRunning = false;
            MyTimer.Change(-1, -1);
            if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen || BasicControl.GetInstance.CurrentProfileState == ProfileState.FrozenNullSpeed)
            {
                if (!IsCoolDownCountdown)
                {
                    if (MyCountdown.MyCountdownType == LogicCountdown.CountdownType.StartIn || MyCountdown.MyCountdownType == LogicCountdown.CountdownType.NewStepIn || MyCountdown.MyCountdownType == LogicCountdown.CountdownType.CooldownIn) //if Countdown was started by starting a frozen profile -> start it
                    {
                        BasicControl.GetInstance.MoveToNextStep();
                        MyCountdown.Done();
                        if (HideCountdown != null)
                        {
                            HideCountdown(this, new EventArgs());
                        }
                        return;
                    }
                }
            }
            if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen || BasicControl.GetInstance.CurrentProfileState == ProfileState.FrozenNullSpeed)
            {
                RMControl.GetInstance.UnFreezeProfile(false);
            }
            MyCountdown.Done();
            if (CountdownDone != null)
            {
                CountdownDone(this, new CountDownDoneEventArgs(false));
            }
        }

        /// <summary>
        /// Stops counting and restores the first header; MyCountdown is kept and no event is
        /// raised.
        /// </summary>
        public void Reset()
        {
            IsRunning = false;
            MyTimer.Change(-1, -1);
            if (OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                CountdownHeaderText1.Foreground = (SolidColorBrush)this.Resources["bGrey"];
                CountdownHeaderText1.Text = GuiHelper.GetString("CountdownHeaderText1");
            }
            else
            {
                CountdownHeaderText1.Foreground = (SolidColorBrush)this.Resources["bRed"];
                CountdownHeaderText1.Text = GuiHelper.GetString("CountdownHeaderText1Reverse");
            }
        }
        /// <summary>
        /// Ignored unless a countdown is running or the current one is remote. A Stop release
        /// aborts and a Start release confirms, each only if its button is visible. With para
        /// control the key is forwarded to MSRRemote, and the result arrives through ButtonPressed.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            if (!IsRunning && (MyCountdown == null || !MyCountdown.IsRemote))
            {
                return;
            }
            foreach (KeyboardKeyChangedEventArgs.KeyEvent ev in er.ChangedKeys)
            {
                if (ev.Key == KeyboardKey.Stop && ev.IsDown == false && Abort.Visibility == Visibility.Visible)
                {
                    if (OptionsManagement.GetInstance.IsParaControl(false))
                    {
                        MSRRemote.Instance.CountDownButtonPressed(MyCountdown.ID, 1);
                    }
                    else
                    {
                        DoAbortPress();
                        // Stops at a local abort, so a Start in the same batch is not handled
                        // after the countdown has ended.
                        break;
                    }
                }
                if (ev.Key == KeyboardKey.Start && ev.IsDown == false && Ok.Visibility == Visibility.Visible)
                {
                    if (OptionsManagement.GetInstance.IsParaControl(true))
                    {
                        MSRRemote.Instance.CountDownButtonPressed(MyCountdown.ID, 2);
                    }
                    else
                    {
                        DoOkPressed();
                    }
                }
            }
        }

        /// <summary>
        /// Releases only the timer; the event subscriptions made in the constructor remain.
        /// </summary>
        public void Dispose()
        {
            if(MyTimer!= null)
            {
                MyTimer.Dispose();
            }
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            //Do nothing
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
