/*
 * A touch-driven popup that wraps a numeric entry base control (MyBase) and an acceleration
 * selector, so the user can enter a new target for whichever mode is active: speed, quickstart,
 * elevation, power, torque, RPM, gear or a start value. The typed number stays in MyBase, and the
 * New* properties read it back, returning null unless the current mode matches. SetMode and
 * language changes both run HandleLanguageChanged, which sets the header, the base mode and the
 * acceleration control's visibility for each mode. Press and release calls go first to the
 * high-acceleration confirmation overlay when it is shown, then to the acceleration control, then
 * to MyBase. A once-per-second timer locks the OK button shortly before a running profile advances
 * and applies the quickstart lock option.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaktionslogik für InputNewSpeed.xaml
    /// </summary>
    public sealed partial class InputNewSpeed : UserControl, IGuiDialog
    {
        /// <summary>
        /// Speed limits kept so that a later speed unit change can recompute MyBase's bounds in the
        /// new unit; set by the SpeedValue overload of SetRange.
        /// </summary>
        private SpeedValue MyMinSpeed;
        private SpeedValue MyMaxSpeed;
        private PowerValue MyMinPower;
        private PowerValue MyMaxPower;

        /// <summary>
        /// Re-raised from MyBase.Apply with this control as sender, so handlers can then read the
        /// New* properties.
        /// </summary>
        public event EventHandler<EventArgs> Apply;

        public event EventHandler<EventArgs> AbortInput;

        public SpeedValue NewSpeed
        {
            get
            {
                // The entered number is taken as being in the speed unit currently displayed.
                if (MyBase.CurrentValue == null || (MyBase.CurrentInputMode != InputNewValueBase.Mode.Speed && MyBase.CurrentInputMode != InputNewValueBase.Mode.Quickstart))
                    return null;
                return new SpeedValue(MyBase.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
        }

        public ElevationValue NewElevation
        {
            get
            {
                if (MyBase.CurrentValue == null || (MyBase.CurrentInputMode != InputNewValueBase.Mode.Elevation && MyBase.CurrentInputMode != InputNewValueBase.Mode.Speed && MyBase.CurrentInputMode != InputNewValueBase.Mode.Quickstart))
                    return null;
                // If the entry matches the configured minimum elevation at MyBase.DecimalDigits, a
                // copy of that minimum is returned, so the exact stored value is used rather than
                // its rounded display. With 1 digit and a minimum of 0.333, an entry of 0.3 rounds
                // to 0.3 on both sides, and the copy is returned.
                if (Math.Round(MyBase.CurrentValue.Value, MyBase.DecimalDigits) == Math.Round(OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit(), MyBase.DecimalDigits))
                    return OptionsManagement.GetInstance.MinElevation.Copy();
                else
                    return new ElevationValue(MyBase.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
            }
        }

        public PowerValue NewPower
        {
            get
            {
                if (MyBase.CurrentValue == null || (MyBase.CurrentInputMode != InputNewValueBase.Mode.Power && MyBase.CurrentInputMode != InputNewValueBase.Mode.StartPower))
                    return null;
                // The entered number is taken as being in the power unit currently displayed.
                return new PowerValue(MyBase.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentPowerUnit);
            }
        }

        public double? NewTorque
        {
            get
            {
                // Torque is returned as a bare number with no unit, and CurrentValue is passed
                // through as it is.
                if (MyBase.CurrentInputMode != InputNewValueBase.Mode.Torque &&
                   MyBase.CurrentInputMode != InputNewValueBase.Mode.StartTorque)
                    return null;
                return MyBase.CurrentValue;
            }
        }

        public int? NewRPM
        {
            get
            {
                if (MyBase.CurrentInputMode != InputNewValueBase.Mode.RPM)
                    return null;
                // The int cast truncates toward zero, so an entry of 1500.9 gives 1500.
                return (int)MyBase.CurrentValue.Value;
            }
        }

        public byte? NewGear
        {
            get
            {
                if (MyBase.CurrentValue == null || (MyBase.CurrentInputMode != InputNewValueBase.Mode.Gear && MyBase.CurrentInputMode != InputNewValueBase.Mode.StartGear && MyBase.CurrentInputMode != InputNewValueBase.Mode.Quickstart))
                    return null;
                // The byte cast truncates, so an entry of 3.7 gives gear 3.
                return (byte)MyBase.CurrentValue.Value;
            }
        }

        public int CurrentAccelerationIndex
        {
            get { return MyAccelerationControl.CurrentAccelerationIndex; }
        }

        // proxy object
        public string UnitString
        {
            get { return MyBase.UnitString; }
            set { MyBase.UnitString = value; }
        }

        #region init

        public InputNewSpeed()
        {
            InitializeComponent();

            // Level requests from the acceleration control may open the confirmation overlay
            // instead of applying at once.
            MyAccelerationControl.NewHighAccelerationLevelRequested += MyAccelerationControl_AccelerationChanged;
            MyBase.AbortInput += MyBase_AbortInput;
            MyBase.Apply += MyBase_Apply;

            DisplayOptionsManagement.GetInstance.SpeedUnitChanged += DisplayOptionsManagement_SpeedUnitChanged;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;

            // Applies the texts and per-mode layout once at construction, for whatever mode MyBase
            // starts in.
            HandleLanguageChanged(this, new EventArgs());

            Common.ClockGenerator.GetInstance.SecondTimer += ClockGenerator_SecondTimer;
        }

        ///<summary>
        /// Opens Popup for accepting High Acceleration, if level greater than 4
        /// </summary>
        private void MyAccelerationControl_AccelerationChanged(Object sender, int newLevel)
        {
            // In elevation mode no confirmation is asked. Otherwise level 5 and above only shows
            // the overlay, and the level is committed later when bHighAccelOk is released.
            if (CurrentMode == InputNewValueBase.Mode.Elevation)
                return;
            if (newLevel > 4)
            {
                PopupHighAcceleration.Visibility = Visibility.Visible;
            }
        }

        private void ClockGenerator_SecondTimer(object sender, EventArgs e)
        {
            // The shared timer may fire on another thread. The handler re-queues itself on the
            // Dispatcher and returns, so the checks below run on the UI thread.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => ClockGenerator_SecondTimer(sender, e), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            // OK is disabled during the last 10 seconds before the next profile step, with -1
            // excluded. For example, 7 seconds remaining shows the "NextStepIn" text followed by
            // "7 s".
            if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Running && BasicControl.GetInstance.TimeToNextProfileStep != -1 && BasicControl.GetInstance.TimeToNextProfileStep <= 10)
            {
                MyBase.SetOkEnabled(false, GuiHelper.GetString("NextStepIn") + " " + BasicControl.GetInstance.TimeToNextProfileStep + " s");
            }
            else
            {
                bool isQSP = MyBase.CurrentInputMode == InputNewValueBase.Mode.Quickstart;
                bool isLocked = OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_LockQuickstart_204);
                // Outside quickstart, OK is enabled with an empty message. In quickstart it is
                // enabled only when the lock option is off, and the message is either the Locked
                // or the EnterQuickStartSpeed text.
                MyBase.SetOkEnabled(isQSP ? !isLocked : true, isQSP ? (isLocked ? GuiHelper.GetString("Locked") : GuiHelper.GetString("EnterQuickStartSpeed")) : "");
            }
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // update texts
            HighLevelText.Text = GuiHelper.GetString("AcceptHighAcceleration");
            OkText.Text = GuiHelper.GetString("Accept");
            Abortext.Text = GuiHelper.GetString("Abort");

            // Each branch sets the header, re-applies the same mode to MyBase and sets the
            // acceleration control's visibility. Speed and quickstart show it, elevation decides
            // by configuration, and all other modes use Hidden, which keeps its layout space.
            if (MyBase.CurrentInputMode == InputNewValueBase.Mode.Quickstart)
            {
                MyBase.HeaderString = GuiHelper.GetString("EnterQuickStartSpeed");
                MyBase.SetMode(InputNewValueBase.Mode.Quickstart);
                MyAccelerationControl.Visibility = Visibility.Visible; ;
            }
            else if (MyBase.CurrentInputMode == InputNewValueBase.Mode.Elevation)
            {
                MyAccelerationControl.SetElevationMode();
                MyBase.HeaderString = GuiHelper.GetString("EnterNewElevation");
                // Elevation switches the acceleration control to elevation mode instead of calling
                // MyBase.SetMode. The control is shown only with hydraulics, or with an MSRMCU5
                // interface whose option value is nonzero; otherwise it is Collapsed and takes no
                // space.
                MyAccelerationControl.Visibility = OptionsManagement.GetInstance.UseHydraulic || ((MSRInterface.GetInstance is Logic.Control.MSR.MCU5.MSRMCU5) && OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175) != 0) ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (MyBase.CurrentInputMode == InputNewValueBase.Mode.Speed)
            {
                MyBase.HeaderString = GuiHelper.GetString("EnterNewSpeed");
                MyBase.SetMode(InputNewValueBase.Mode.Speed);
                MyAccelerationControl.Visibility = Visibility.Visible; ;
            }
            else if (MyBase.CurrentInputMode == InputNewValueBase.Mode.Power)
            {
                MyBase.HeaderString = GuiHelper.GetString("EnterNewTarget");
                MyBase.SetMode(InputNewValueBase.Mode.Power);
                MyAccelerationControl.Visibility = Visibility.Hidden;
            }
            else if (MyBase.CurrentInputMode == InputNewValueBase.Mode.Gear)
            {
                MyBase.HeaderString = GuiHelper.GetString("EnterNewTarget");
                MyBase.SetMode(InputNewValueBase.Mode.Gear);
                MyAccelerationControl.Visibility = Visibility.Hidden;
            }
            else if (MyBase.CurrentInputMode == InputNewValueBase.Mode.StartGear)
            {
                MyBase.HeaderString = GuiHelper.GetString("EnterStartGear");
                MyBase.SetMode(InputNewValueBase.Mode.StartGear);
                MyAccelerationControl.Visibility = Visibility.Hidden;
            }
            else if (MyBase.CurrentInputMode == InputNewValueBase.Mode.Torque)
            {
                MyBase.HeaderString = GuiHelper.GetString("EnterNewTarget");
                MyBase.SetMode(InputNewValueBase.Mode.Torque);
                MyAccelerationControl.Visibility = Visibility.Hidden;
            }
            else if (MyBase.CurrentInputMode == InputNewValueBase.Mode.StartPower)
            {
                MyBase.HeaderString = GuiHelper.GetString("EnterStartPower");
                MyBase.SetMode(InputNewValueBase.Mode.StartPower);
                MyAccelerationControl.Visibility = Visibility.Hidden;
            }
            else if (MyBase.CurrentInputMode == InputNewValueBase.Mode.RPM)
            {
                MyBase.HeaderString = GuiHelper.GetString("EnterNewTarget");
                MyBase.SetMode(InputNewValueBase.Mode.RPM);
                MyAccelerationControl.Visibility = Visibility.Hidden;
            }
            else if (MyBase.CurrentInputMode == InputNewValueBase.Mode.StartTorque)
            {
                MyBase.HeaderString = GuiHelper.GetString("EnterStartTorque");
                MyBase.SetMode(InputNewValueBase.Mode.StartTorque);
                MyAccelerationControl.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only speed and quickstart bounds are rescaled, and only those limits already stored by
        /// SetRange, each rounded to 2 decimals.
        /// </summary>
        private void DisplayOptionsManagement_SpeedUnitChanged(object sender, EventArgs e)
        {
            if (MyBase.CurrentInputMode == InputNewValueBase.Mode.Speed || MyBase.CurrentInputMode == InputNewValueBase.Mode.Quickstart)
            {
                if (MyMinSpeed != null)
                    MyBase.MinValue = Math.Round(MyMinSpeed.GetValueForCurrentUnit(), 2);
                if (MyMaxSpeed != null)
                    MyBase.MaxValue = Math.Round(MyMaxSpeed.GetValueForCurrentUnit(), 2);
            }
        }

        /// <summary>
        /// Both values are dereferenced directly and must be non-null; bounds are rounded to 2
        /// decimals in the current unit, so 12.3456 becomes 12.35.
        /// </summary>
        internal void SetRange(PowerValue min, PowerValue max)
        {
            MyMinPower = min;
            MyMaxPower = max;
            MyBase.MinValue = Math.Round(min.GetValueForCurrentUnit(), 2);
            MyBase.MaxValue = Math.Round(max.GetValueForCurrentUnit(), 2);
        }

        /// <summary>
        /// Raw bounds are set with no unit conversion or rounding, and nothing is stored for later
        /// rescaling.
        /// </summary>
        internal void SetRange(double min, double max)
        {
            MyBase.MinValue = min;
            MyBase.MaxValue = max;
        }

        internal double GetMinValue()
        {
            return MyBase.MinValue;
        }

        /// <summary>
        /// Both values must be non-null; storing them lets
        /// DisplayOptionsManagement_SpeedUnitChanged recompute these bounds when the unit changes.
        /// </summary>
        internal void SetRange(SpeedValue min, SpeedValue max)
        {
            MyMinSpeed = min;
            MyMaxSpeed = max;
            MyBase.MinValue = Math.Round(min.GetValueForCurrentUnit(), 2);
            MyBase.MaxValue = Math.Round(max.GetValueForCurrentUnit(), 2);
        }

        /// <summary>
        /// Forwards the base control's Apply with this control as sender.
        /// </summary>
        private void MyBase_Apply(object sender, EventArgs e)
        {
            if (Apply != null)
                Apply(this, new EventArgs());
        }

        /// <summary>
        /// Forwards the base control's abort with this control as sender.
        /// </summary>
        private void MyBase_AbortInput(object sender, EventArgs e)
        {
            if (AbortInput != null)
                AbortInput(this, new EventArgs());
        }

        // handles touch_Input msgs
        public void Press(Point p)
        {
            // While the overlay is shown, presses are ignored; its buttons act only on release.
            if (PopupHighAcceleration.IsVisible)
                return;
            if (GuiHelper.IsPointInControl(p, MyAccelerationControl))
            {
                if (MyAccelerationControl.Visibility == Visibility.Visible)
                    MyAccelerationControl.Press(p);
            }
            // MyBase receives every press that gets past the overlay, including those that landed
            // on the acceleration control.
            MyBase.Press(p);
        }

        // handles touch_release msgs
        public void Release(Point p)
        {
            // A release on OK commits the high level and hides the overlay, Abort only hides it,
            // and a release elsewhere does nothing; in each case input goes no further.
            if (PopupHighAcceleration.IsVisible)
            {
                if (GuiHelper.IsPointInControl(p, bHighAccelOk))
                {
                    MyAccelerationControl.AcceptHighAccleration();
                    PopupHighAcceleration.Visibility = Visibility.Hidden;
                }
                else if (GuiHelper.IsPointInControl(p, bHighAccelAbort))
                    PopupHighAcceleration.Visibility = Visibility.Hidden;
                return;
            }
            if (GuiHelper.IsPointInControl(p, MyAccelerationControl))
            {
                if (MyAccelerationControl.Visibility == Visibility.Visible)
                    MyAccelerationControl.Release(p);
            }
            MyBase.Release(p);
        }

        /// <summary>
        /// Mode falls back to Speed unless it is Elevation, and SetMode also reruns
        /// HandleLanguageChanged, so header and visibility match the mode again.
        /// </summary>
        public void Reset()
        {
            MyBase.Reset();
            PopupHighAcceleration.Visibility = Visibility.Hidden;
            if (CurrentMode != InputNewValueBase.Mode.Elevation)
                SetMode(InputNewValueBase.Mode.Speed);
            MyAccelerationControl.Reset();
        }

        public void SetMode(InputNewValueBase.Mode mode)
        {
            MyBase.SetMode(mode);
            // Refreshes the header, texts and acceleration control visibility for the new mode.
            HandleLanguageChanged(this, new EventArgs());
        }

        public InputNewValueBase.Mode CurrentMode
        {
            get
            {
                return MyBase.CurrentInputMode;
            }
        }

        #endregion init

        #region actions

        /// <summary>
        /// External key changes are ignored by this popup.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
            // The isDown argument is not forwarded; MyBase is always called with true.
            MyBase.KeyboardInput(key, true);
        }

        public bool DoGUIBack()
        {
            // Always returns false.
            return false;
        }
        #endregion actions
    }
}
