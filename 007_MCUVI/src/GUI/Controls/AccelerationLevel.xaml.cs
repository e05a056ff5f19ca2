/*
 * Shows one to seven selectable level blocks with a marker block over the current one, plus Turtle
 * and Rabbit buttons that step the level down or up; in elevation mode the readout is an elevation
 * speed instead. Presses are hit-tested against the block offsets and the two buttons, and every
 * change goes through SetAcceleration, which skips hidden blocks and clamps to 1..7. Levels above
 * 4 are only applied once accepted: until then a request event is raised, and
 * AcceptHighAccleration applies the pending level. Option changes set how many blocks are visible,
 * and Reset returns to the standard level.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using Point = System.Windows.Point;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaktionslogik für AccelerationLevel.xaml
    /// </summary>
    public sealed partial class AccelerationLevel : IGuiDialog
    {
        /// <summary>
        /// Carries the 1-based level that was set or requested.
        /// </summary>
        public delegate void AccelerationLevelChangedDelegate(object sender, int newLevel);
        /// <summary>
        /// Raised after the current level has been applied and the readout updated.
        /// </summary>
        public event AccelerationLevelChangedDelegate AccelerationChanged;
        /// <summary>
        /// Raised instead of applying a level above 4 while high levels are not yet accepted; the
        /// level is held in MyCurrentHighAccelerationLevelToBeSet.
        /// </summary>
        public event AccelerationLevelChangedDelegate NewHighAccelerationLevelRequested;
        /// <summary>
        /// Left offsets in pixels of the seven blocks, indexed by level minus one, so level 5 puts
        /// the marker at margin 336. They also serve as hit-test offsets from Turtle's origin in
        /// Press.
        /// </summary>
        private List<int> MyBlockPositions = new List<int>() { 127, 179, 231, 283, 336, 388, 440 };
        /// <summary>
        /// 1-based current level, 2 at start, so the first SetAcceleration needs no acceptance.
        /// </summary>
        private int MyCurrentAccelerationIndex = 2;
        /// <summary>
        /// Pending high level, and 1 when nothing is pending.
        /// </summary>
        private int MyCurrentHighAccelerationLevelToBeSet = 1;

        /// <summary>
        /// While false, levels above 4 raise a request instead of being applied.
        /// </summary>
        private bool HighAccelerationLevelAccepted;
        
        public void AcceptHighAccleration()
        {
            // The flag stays set until a non-elevation Reset, so later high levels apply directly.
            HighAccelerationLevelAccepted = true;
            // If nothing was pending, this applies level 1.
            MyCurrentAccelerationIndex = MyCurrentHighAccelerationLevelToBeSet;
            MyCurrentHighAccelerationLevelToBeSet = 1;
            ActualAccelerationBlock.Margin = new Thickness(MyBlockPositions[MyCurrentAccelerationIndex - 1], 45, 0, 0);
            if (IsElevationMode)
            {
                ActualAcceleration.Text = ElevationSpeed.GetElevationSpeed(MyCurrentAccelerationIndex).ToString("N3", DisplayOptionsManagement.GetInstance.CurrentNumberIfo);
            }
            else
            {
                ActualAcceleration.Text = AccelerationValue.GetValueString((double)MyCurrentAccelerationIndex, AccelerationValue.AccelerationUnitEnum.Level, AccelerationValue.AccelerationUnitEnum.Exact, 2);
            }
            if (AccelerationChanged != null) AccelerationChanged(this, MyCurrentAccelerationIndex);
        }

        public int CurrentAccelerationIndex { get { return MyCurrentAccelerationIndex; } }
        public int CurrentHighAccelerationLevelToBeSet { get { return MyCurrentHighAccelerationLevelToBeSet; } }

        public AccelerationLevel()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) { return; }

            // The handler ignores its arguments, so null is passed. Visibility must be set before
            // SetAcceleration, because that method refuses hidden blocks.
            AccelerationLevel_ValueChanged(this, null); // Setting the number of displayed levels
            SetAcceleration(MyCurrentAccelerationIndex);
            // Either option changing can change the maximum level, so both update the visible
            // block count.
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxAccelerationLevel_246, typeof(OptionInt)).ValueChanged += AccelerationLevel_ValueChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxAcceleration_143, typeof(OptionInt)).ValueChanged += AccelerationLevel_ValueChanged;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Nothing shown here clears this flag.
        /// </summary>
        private bool IsElevationMode;

        public void SetElevationMode()
        {
            IsElevationMode = true;
            ActualAccelerationBlock.Background = (ImageBrush)Resources["SelectedElevationSpeed"];
            HandleLanguageChanged(this, new EventArgs());
            // Shows all seven blocks, since elevation mode fixes the maximum at 7.
            AccelerationLevel_ValueChanged(this, null);
        }

        private void AccelerationLevel_ValueChanged(object sender, EventArgs e)
        {
            // Option events may arrive off the UI thread, so the call is queued on the dispatcher
            // and re-enters this method there.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { AccelerationLevel_ValueChanged(sender, e); });
                return;
            }

            int MaxValue = 1;
            if (IsElevationMode)
            {
                MaxValue = 7;
            }
            else
            {
                // The device maximum in level units, truncated to int.
                MaxValue = (int)OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
            }
            // Block n is shown only when MaxValue is at least n; a maximum of 4 shows blocks 1 to
            // 4 and collapses 5 to 7.
            AccelerationBlock1.Visibility = MaxValue > 0 ? Visibility.Visible : Visibility.Collapsed;
            AccelerationBlock2.Visibility = MaxValue > 1 ? Visibility.Visible : Visibility.Collapsed;
            AccelerationBlock3.Visibility = MaxValue > 2 ? Visibility.Visible : Visibility.Collapsed;
            AccelerationBlock4.Visibility = MaxValue > 3 ? Visibility.Visible : Visibility.Collapsed;
            AccelerationBlock5.Visibility = MaxValue > 4 ? Visibility.Visible : Visibility.Collapsed;
            AccelerationBlock6.Visibility = MaxValue > 5 ? Visibility.Visible : Visibility.Collapsed;
            AccelerationBlock7.Visibility = MaxValue > 6 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Keyboard key changes are ignored by this dialog.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
           
        }
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            AccelerationNewSpeed.Text = IsElevationMode ?
                GuiHelper.GetString("ElevationSpeed") :
                GuiHelper.GetString("AccelerationNewSpeed");

            // Reapplies the current level so the readout is formatted again with the current
            // number settings; this also raises AccelerationChanged again.
            SetAcceleration(MyCurrentAccelerationIndex);

            if (IsElevationMode)
            {
                // Outside elevation mode the unit text is left unchanged.
                Unit.Text = "°/s";
            }
        }

        public void Press(Point p)
        {
            // Turtle's top-left corner, converted into main window coordinates and divided by the
            // scale factor, is the origin that the block offsets are measured from.
            Point pt0 = new Point(0, 0);
            Point pt1 = Turtle.TranslatePoint(pt0, Application.Current.MainWindow);
            pt1.X = pt1.X / GuiHelper.ScaleFactor;
            pt1.Y = pt1.Y / GuiHelper.ScaleFactor;

            for (int i = 0; i < MyBlockPositions.Count; i++)
            {
                // Each block is tested with the marker block's size. With the origin at X 100,
                // block 3 spans X from 331 to 331 plus that width.
                if (p.X > MyBlockPositions[i] + pt1.X && p.X < MyBlockPositions[i] + pt1.X + ActualAccelerationBlock.Width &&
                    p.Y > pt1.Y && p.Y < pt1.Y + ActualAccelerationBlock.Height)
                {
                    SetAcceleration(i + 1);
                }
            }
            // Turtle steps one level down and Rabbit one level up. Going from 4 to 5 does nothing
            // when block 5 is hidden.
            if (GuiHelper.IsPointInControl(p, Turtle, true))
            {
                SetAcceleration(MyCurrentAccelerationIndex - 1);
            }
            else if (GuiHelper.IsPointInControl(p, Rabbit, true))
            {
                SetAcceleration(MyCurrentAccelerationIndex + 1);
            }
        }

        internal void SetAcceleration(int index)
        {
            // A request for a hidden block is dropped with no event. This check runs before the
            // clamp below.
            if (index == 1 && AccelerationBlock1.Visibility == Visibility.Collapsed) { return; }
            if (index == 2 && AccelerationBlock2.Visibility == Visibility.Collapsed) { return; }
            if (index == 3 && AccelerationBlock3.Visibility == Visibility.Collapsed) { return; }
            if (index == 4 && AccelerationBlock4.Visibility == Visibility.Collapsed) { return; }
            if (index == 5 && AccelerationBlock5.Visibility == Visibility.Collapsed) { return; }
            if (index == 6 && AccelerationBlock6.Visibility == Visibility.Collapsed) { return; }
            if (index == 7 && AccelerationBlock7.Visibility == Visibility.Collapsed) { return; }

            // Clamps to the range 1..7 so that the index into MyBlockPositions stays valid.
            if (index > 7)
            {
                index = 7;
            }
            if (index < 1)
            {
                index = 1;
            }
            // The current level is left unchanged here. Only the pending level is stored, until
            // AcceptHighAccleration is called.
            if (index > 4 && !HighAccelerationLevelAccepted)
            {
                MyCurrentHighAccelerationLevelToBeSet = index;
                if (NewHighAccelerationLevelRequested != null) NewHighAccelerationLevelRequested(this, MyCurrentHighAccelerationLevelToBeSet);
            }
            else
            {
                MyCurrentAccelerationIndex = index;
                // The top margin of 45 keeps the marker on the block row.
                ActualAccelerationBlock.Margin = new Thickness(MyBlockPositions[MyCurrentAccelerationIndex - 1], 45, 0, 0);
                if (IsElevationMode)
                {
                    ActualAcceleration.Text = ElevationSpeed.GetElevationSpeed(MyCurrentAccelerationIndex).ToString("N3", DisplayOptionsManagement.GetInstance.CurrentNumberIfo);
                }
                else
                {
                    ActualAcceleration.Text = AccelerationValue.GetValueString((double)MyCurrentAccelerationIndex, AccelerationValue.AccelerationUnitEnum.Level, AccelerationValue.AccelerationUnitEnum.Exact, 2);
                }
                if (AccelerationChanged != null) AccelerationChanged(this, MyCurrentAccelerationIndex);
            }
        }
        /// <summary>
        /// Release does nothing here; all selection happens on Press.
        /// </summary>
        public void Release(Point p)
        {}

        public void Reset()
        {
            // Elevation mode resets to level 3 and then accepts high levels, so later levels above
            // 4 apply without a request.
            if (IsElevationMode)
            {
                SetAcceleration(3);
                HighAccelerationLevelAccepted = true;
                return;
            }

            // Outside elevation mode, high levels need acceptance again.
            HighAccelerationLevelAccepted = false;
            int maxDeviceValue = (int)OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
            // The standard level option is capped at the device maximum, so a standard of 6 with a
            // maximum of 4 gives 4. A result above 4 goes through the request path.
            int tmpValue = (int)((OptionAcceleration)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248, typeof(OptionAcceleration))).Value.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
            if (tmpValue > maxDeviceValue)
            {
                tmpValue = maxDeviceValue;
            }
            SetAcceleration(tmpValue);
        }

        /// <summary>
        /// Keyboard input is ignored.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        /// <summary>
        /// Returns false and does nothing else.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
