/*
 * Drives the run screen: a chart, three changeable value displays, a swipeable right-hand panel
 * and a Popups layer whose last child is the topmost popup. Events from the control logic may
 * arrive on other threads, so most handlers hand themselves to the Dispatcher before touching UI
 * elements. Countdown popups for a new target, a new profile step and the cooldown are added or
 * removed as the countdowns change. When a countdown finishes, its value is sent to the active
 * device controller, or to the remote interface when that is the active MSRInterface. Press,
 * Release and KeyboardInput route input to the topmost popup first, then to overlays and panels,
 * and last to the chart and the changeable displays. The constructor has to call
 * HandleLanguageChanged, because that method is the only place that subscribes the parameter
 * selector's SelectionDone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Recording;
using MCU_VI.GUI.Popups;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;
using System.Windows.Markup;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.Protocols.ExtendedRemote;
using Control = MCU_VI.Logic.Control;

namespace MCU_VI.GUI.Screens
{
    /// <summary>
    /// Interaktionslogik für Run.xaml
    /// </summary>
    public sealed partial class Run : UserControl, IGuiDialog, IDisposable
    {
        /// <summary>
        /// Raised with this control as the sender whenever the service view asks for a new target
        /// elevation.
        /// </summary>
        public event EventHandler ShowEnterRAWElevation;
        /// <summary>
        /// Re-raises the service view's debug events to the hosting window. StartCooldown also
        /// raises it directly to show a message in external mode.
        /// </summary>
        public event EventHandler<ServiceDebugView.DebugEventArgs> ShowDebugPopup;

        /// <summary>
        /// The direction handed to MyEllipses.SwipeControl by DoControlSwipe. The DoSwipe field
        /// keeps a pending value, and Release carries it out.
        /// </summary>
        public enum SwipeAction
        {
            None,
            SwipeLeft,
            SwipeRight
        }

        /// <summary>
        /// Pairs the one shared numeric input popup with the ChangeableDisplay that opened it. The
        /// apply and abort handlers read Display to learn which parameter the entered value belongs
        /// to.
        /// </summary>
        private struct InputNewTargetValue
        {
            public InputNewValueBase MyInputNewDoubleValue;
            public ChangeableDisplay Display;
            public InputNewTargetValue(InputNewValueBase inputNewDoubleValue, ChangeableDisplay display)
            {
                MyInputNewDoubleValue = inputNewDoubleValue;
                Display = display;
            }
        }

        /// <summary>
        /// Exposes the XAML grid that hosts the chart, so other screens can reach the chart's
        /// container.
        /// </summary>
        public Grid GetChartGrid()
        {
            return GridChart;
        }

        /// <summary>
        /// The chart is a static field, so every caller, including GetChart().LoadOverlay in the
        /// overlay handler, works on one shared instance.
        /// </summary>
        public static Chart GetChart()
        {
            return MyChart;
        }

        public static Poincare GetPoincare()
        {
            return MyPoincare;
        }

        /// <summary>
        /// The left, middle and right displays are built in the constructor from persisted
        /// settings. HandleLanguageChanged removes and re-adds them to MyChangeStack.
        /// </summary>
        ChangeableDisplay ChangeableLeft;

        ChangeableDisplay ChangeableMiddle;
        ChangeableDisplay ChangeableRight;

        /// <summary>
        /// This one selector popup serves all three displays. currentSelectParameter records which
        /// display opened it, and the selection is applied to that display.
        /// </summary>
        private SelectParameter MySelectParameter = new SelectParameter();

        private static Chart MyChart = new Chart();

        private static Poincare MyPoincare = new Poincare();

        /// <summary>
        /// The popup that counts down to the next profile step. LogicCountdown_CountdownChanged and
        /// RMControl_StepWillBeChanged both add it to Popups and remove it again.
        /// </summary>
        private Countdown MyCountDownNewStep = new Countdown();
        /// <summary>
        /// Shared by the speed, torque, RPM, gear and power countdowns.
        /// MyCountDownSetSpeed_CountdownDone reads its MyCountdown to decide what to apply.
        /// </summary>
        private Countdown MyCountDownSetTarget = new Countdown();
        /// <summary>
        /// The cooldown countdown popup, marked in the constructor as a cooldown countdown.
        /// StartCooldown fills it, and MyCountDownCoolDown_CountdownDone acts on its result.
        /// </summary>
        private Countdown MyCountDownCoolDown = new Countdown();

        private ProfileButtons MyProfileButtons = new ProfileButtons();
        /// <summary>
        /// Display starts as null. Changeable_ShowSetNewTargetParameter sets it before the input
        /// popup can be shown, and the apply and abort handlers depend on that order.
        /// </summary>
        private InputNewTargetValue MyInputNewTargetParameter = new InputNewTargetValue(new InputNewValueBase(), null);
        private InputNewSpeed MyInputNewPreset = new InputNewSpeed();

        private PerturbationView MyPerturbation = new PerturbationView();
        private Cognitive MyCognitive = new Cognitive();
        private Borg MyBorg = new Borg();
        private Borghorizontal MyBorgHorizontal = new Borghorizontal();
        private PositionControlSettings MyPositionControlSettings = new PositionControlSettings();
        private SpeedPresets MySpeedPresets = new SpeedPresets();
        private Metronom MyMetronom = new Metronom();
        private PositionControlVisiualisation MyPositionControl = new PositionControlVisiualisation();
        private CursorInfo MyCurserInfo = new CursorInfo();
        /// <summary>
        /// Set when the parameter selector opens during a press. The Release of that same touch is
        /// then swallowed, so it cannot hit the popup that has just appeared. The next Press clears
        /// the flag.
        /// </summary>
        private bool awaitReleaseAfterShowSelectNewParameter = false;
        private ChangeableDisplay currentSelectParameter;
        private PerturbationWarning MyPerturbationWarning = new PerturbationWarning();
        private InputNewValueBase MyEnterLockPinCode = new InputNewValueBase();
        /// <summary>
        /// Release reads this pending swipe action, runs it through DoControlSwipe and resets it to
        /// None.
        /// </summary>
        private SwipeAction DoSwipe = SwipeAction.None;
        /// <summary>
        /// Backing field of the StartPoint property. Release resets it to the origin after every
        /// touch.
        /// </summary>
        private Point MyStartPoint = new Point(0, 0);

        /// <summary>
        /// Wires the shared popups, logic singletons and the three displays. The order matters: the
        /// ChangeableDisplays must exist before HandleLanguageChanged re-stacks them and subscribes
        /// the selector.
        /// </summary>
        public Run()
        {
            InitializeComponent();
            // The overlay can change from any thread, so the handler only queues the chart reload
            // onto the Dispatcher.
            Overlay.Instance.OverlayChanged += new EventHandler(Instance_OverlayChanged);
            MyPositionControl.ShowSettings += new EventHandler(MyPositionControl_ShowSettings);
            MySpeedPresets.EditPreset += new EventHandler<SpeedPresets.EventArgsEditPresets>(MySpeedPresets_EditPreset);

            MyBorg.ShowRatingScale += new EventHandler<Borg.RatingScaleEventArgs>(MyBorg_ShowBorg);
            MyBorgHorizontal.Done += new EventHandler(MyBorgHorizontal_Done);
            // The horizontal Borg scale is placed at a fixed offset near the top left of MyGrid,
            // where MyBorg_ShowBorg adds it.
            MyBorgHorizontal.Margin = new Thickness(24, 82, 0, 0);
            MyBorgHorizontal.HorizontalAlignment = HorizontalAlignment.Left;
            MyBorgHorizontal.VerticalAlignment = VerticalAlignment.Top;

            MyPositionControlSettings.VerticalAlignment = VerticalAlignment.Top;
            MyPositionControlSettings.HorizontalAlignment = HorizontalAlignment.Left;
            MyPositionControlSettings.Done += new EventHandler(MyPositionControlSettings_Done);
            MyCognitive.ChangeSize += new EventHandler(MyStroop_ChangeSize);
            MyExtRemotePopup.Hide += MyExtRemotePopup_Hide;
            MyPerturbation.RequestPerturbation += new EventHandler(MyPerturbation_RequestPerturbation);
            MyPerturbationWarning.Margin = new Thickness(24, 90, 0, 0);
            MyEnterLockPinCode.Apply += new EventHandler<EventArgs>(MyEnterLockPinCode_Apply);
            MyEnterLockPinCode.AbortInput += new EventHandler<EventArgs>(MyEnterLockPinCode_AbortInput);
            // The same pin popup is reconfigured in MyPerturbationWarning_Accepted before every
            // use. This call only switches on its fall-prevention mode once.
            MyEnterLockPinCode.SetFallPreventionVisible();

            ProtocolManagement.Instance.ExternalProtocolCreated += new ProtocolManagement.ExternalProtocolCreatedDelegate(ProtocolManagement_ExternalProtocolCreated1);

            // Applies the current perturbation enablement right away, so the right stack starts
            // with either the perturbation view or the Poincare plot.
            SetPerturbationVisibility(Perturbation.Instance.IsPerturbationEnabled);
            LogicCountdown.CountdownChanged += new EventHandler<LogicCountdown.CountdownInfoEventArgs>(LogicCountdown_CountdownChanged);
            // Calls the option handler once so the service view's visibility matches the stored
            // option before any change event fires.
            ViewDebugService_ValueChanged(this, null);
            ServiceView.ShowDebugPopup += new EventHandler<ServiceDebugView.DebugEventArgs>(ServiceView_ShowDebugPopup);
            ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ServiceView_986, typeof(OptionBool))).ValueChanged += new EventHandler(ViewDebugService_ValueChanged);

            // Lets the numeric input popup switch over to the parameter selector, using the same
            // handler that the displays use.
            MyInputNewTargetParameter.MyInputNewDoubleValue.ChangeParameterEvent += new EventHandler(Changeable_ShowSelectNewParameter);
            MyInputNewPreset.Apply += new EventHandler<EventArgs>(MyInputNewPreset_Apply);
            MyInputNewPreset.AbortInput += new EventHandler<EventArgs>(MyInputNewPreset_AbortInput);
            MyStartNextStep.Done += MyStartNextStep_Done;
            MyPerturbationWarning.AbortPerturbation += MyPerturbationWarning_AbortPerturbation;
            MyPerturbationWarning.Accepted += MyPerturbationWarning_Accepted;
            // Marks this instance as the cooldown countdown. The two other countdown popups keep
            // the default.
            MyCountDownCoolDown.IsCoolDownCountdown = true;
            MySpeedPresets.SpeedPresetClicked += new EventHandler<SpeedPresets.EventArgsSpeedPresets>(MySpeedPresets_SpeedPresetClicked);
            // Each display starts with the parameter that DisplayOptionsManagement has kept for
            // its position.
            ChangeableLeft = new ChangeableDisplay(ChangeableDisplay.Position.Left, DisplayOptionsManagement.GetInstance.ChangeDisplayLeftParameter);
            MyChangeStack.Children.Add(ChangeableLeft);
            ChangeableMiddle = new ChangeableDisplay(ChangeableDisplay.Position.Middle, DisplayOptionsManagement.GetInstance.ChangeDisplayMiddleParameter);
            // Only the middle display gets side margins, which space the three displays apart in
            // MyChangeStack.
            ChangeableMiddle.Margin = new Thickness(11, 0, 11, 0);
            MyChangeStack.Children.Add(ChangeableMiddle);
            ChangeableRight = new ChangeableDisplay(ChangeableDisplay.Position.Right, DisplayOptionsManagement.GetInstance.ChangeDisplayRightParameter);
            MyChangeStack.Children.Add(ChangeableRight);

            ChangeableLeft.ShowSelectNewParameter += new EventHandler<EventArgs>(Changeable_ShowSelectNewParameter);
            ChangeableMiddle.ShowSelectNewParameter += new EventHandler<EventArgs>(Changeable_ShowSelectNewParameter);
            ChangeableRight.ShowSelectNewParameter += new EventHandler<EventArgs>(Changeable_ShowSelectNewParameter);


            ChangeableLeft.ShowSetNewTargetParameter += new EventHandler<EventArgs>(Changeable_ShowSetNewTargetParameter);
            ChangeableMiddle.ShowSetNewTargetParameter += new EventHandler<EventArgs>(Changeable_ShowSetNewTargetParameter);
            ChangeableRight.ShowSetNewTargetParameter += new EventHandler<EventArgs>(Changeable_ShowSetNewTargetParameter);

            MyChart.HorizontalAlignment = HorizontalAlignment.Left;
            MyChart.VerticalAlignment = VerticalAlignment.Top;
            // 393 by 393 is the small right-panel size. MyStroop_ChangeSize and Reset bring the
            // cognitive view back to the same size.
            MyPoincare.Width = 393;
            MyPoincare.Height = 393;

            MyPerturbation.Width = 393;
            MyPerturbation.Height = 393;
            MyCognitive.Width = 393;
            MyCognitive.Height = 393;
            // Starts on the first swipe page. BasicControl_CurrentProfileStateChanged later
            // rebuilds the page list and sets the index again.
            MyEllipses.SetActiveIndex(0);
            MyEllipses.Swipe += new EventHandler<SwipeEllipses.EventArgsSwipe>(MyEllipses_Swipe);
            // Inserting at index 0 puts the chart first among GridChart's children, so WPF draws
            // any later children of that grid above it.
            GridChart.Children.Insert(0, MyChart);
            RMControl.ActiveInstanceChanged += new EventHandler<RMControl.EventArgsInstanceChanged>(RMControl_ActiveInstanceChanged);
            // Passes the current instance as both the old and the new instance. With the default
            // event implementation, removing a handler that is not attached does nothing, so this
            // subscribes each handler exactly once.
            RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(RMControl.GetInstance, RMControl.GetInstance));
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(HandleLanguageChanged);
            // Runs the language rebuild once. It re-adds the displays, subscribes SelectionDone
            // and replays the current profile state.
            HandleLanguageChanged(this, new EventArgs());
            MyInputNewTargetParameter.MyInputNewDoubleValue.Apply += MyInputNewDoubleValue_Apply;
            MyInputNewTargetParameter.MyInputNewDoubleValue.AbortInput += MyInputNewDoubleValue_AbortInput;
            MyCountDownSetTarget.CountdownDone += new EventHandler<CountDownDoneEventArgs>(MyCountDownSetSpeed_CountdownDone);
            MyCountDownCoolDown.CountdownDone += new EventHandler<CountDownDoneEventArgs>(MyCountDownCoolDown_CountdownDone);
            // Forwarded outward through ShowEnterRAWElevation, since this screen does not handle
            // elevation entry itself.
            ServiceView.ShowNewTargetElevation += ServiceView_ShowNewTargetElevation;

            //Load states
            SetPoincareVisible();
        }

        /// <summary>
        /// Copies the persisted parameter of each position back onto its display.
        /// </summary>
        private void DisplayOptionsManagement_Loaded(object sender, EventArgs e)
        {
            ChangeableLeft.CurrentParameter = DisplayOptionsManagement.GetInstance.ChangeDisplayLeftParameter;
            ChangeableRight.CurrentParameter = DisplayOptionsManagement.GetInstance.ChangeDisplayRightParameter;
            ChangeableMiddle.CurrentParameter = DisplayOptionsManagement.GetInstance.ChangeDisplayMiddleParameter;
        }

        #region Overlay
        /// <summary>
        /// Queued asynchronously, so the overlay event's thread never waits for the UI.
        /// </summary>
        private void Instance_OverlayChanged(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                GetChart().LoadOverlay();
            });
        }
        #endregion

        #region Position Control

        /// <summary>
        /// Removes the settings overlay first, then reapplies the zones to the visual display, and
        /// then persists the position-control settings.
        /// </summary>
        private void MyPositionControlSettings_Done(object sender, EventArgs e)
        {
            MyGrid.Children.Remove(MyPositionControlSettings);
            MyPositionControl.SetZones();
            Control.Treadmill.PositionControl.PositionControl.Instance.Save();
        }

        /// <summary>
        /// Resets the settings panel before adding it to MyGrid, where Press and Release look for
        /// it.
        /// </summary>
        private void MyPositionControl_ShowSettings(object sender, EventArgs e)
        {
            MyPositionControlSettings.Reset();
            MyGrid.Children.Add(MyPositionControlSettings);
        }
        #endregion

        #region Speed Presets
        /// <summary>
        /// Closes the preset editor and leaves the preset unchanged.
        /// </summary>
        private void MyInputNewPreset_AbortInput(object sender, EventArgs e)
        {
            Popups.Children.Remove(MyInputNewPreset);
        }

        /// <summary>
        /// The preset to edit travels in the popup's Tag, which MySpeedPresets_EditPreset sets. The
        /// entered speed and the acceleration index, stored as a level, are written into it before
        /// the preset list is redrawn and saved.
        /// </summary>
        private void MyInputNewPreset_Apply(object sender, EventArgs e)
        {
            Popups.Children.Remove(MyInputNewPreset);
            SpeedPresets.LoadPreset MyPreset = (SpeedPresets.LoadPreset)((InputNewSpeed)sender).Tag;
            MyPreset.Speed = MyInputNewPreset.NewSpeed;
            MyPreset.Acceleration = new AccelerationValue(MyInputNewPreset.CurrentAccelerationIndex, AccelerationValue.AccelerationUnitEnum.Level);

            MySpeedPresets.UpdateGUI();
            MySpeedPresets.Save();
        }

        /// <summary>
        /// Limits the entry to the configured speed range and attaches the preset being edited
        /// before the editor is shown.
        /// </summary>
        private void MySpeedPresets_EditPreset(object sender, SpeedPresets.EventArgsEditPresets e)
        {
            MyInputNewPreset.SetMode(InputNewValueBase.Mode.Speed);
            MyInputNewPreset.SetRange(OptionsManagement.GetInstance.MinSpeed, OptionsManagement.GetInstance.MaxSpeed);
            MyInputNewPreset.Tag = e.Preset;
            Popups.Children.Add(MyInputNewPreset);
        }

        #endregion

        /// <summary>
        /// The horizontal Borg scale closes itself, and this handler only takes it out of MyGrid.
        /// </summary>
        private void MyBorgHorizontal_Done(object sender, EventArgs e)
        {
            MyGrid.Children.Remove(MyBorgHorizontal);
        }

        /// <summary>
        /// Adds the full Borg rating scale to MyGrid in the mode that the Borg panel asked for.
        /// </summary>
        private void MyBorg_ShowBorg(object sender, Borg.RatingScaleEventArgs e)
        {
            MyBorgHorizontal.SetMode(e.ScaleToShow);
            MyGrid.Children.Add(MyBorgHorizontal);
        }

        /// <summary>
        /// Toggles the cognitive view between its small form, 393 by 393 inside StackRight, and its
        /// large form, 1260 by 417 inside MyGrid.
        /// </summary>
        private void MyStroop_ChangeSize(object sender, EventArgs e)
        {
            if (StackRight.Children.Contains(MyCognitive))
            {
                StackRight.Children.Remove(MyCognitive);
                MyCognitive.HorizontalAlignment = HorizontalAlignment.Left;
                MyCognitive.VerticalAlignment = VerticalAlignment.Top;
                MyCognitive.Height = 417;
                MyCognitive.Margin = new Thickness(10, 80, 0, 0);
                MyCognitive.Width = 1260;
                MyCognitive.SetSize(true);
                // Finds the position of Popups in MyGrid so that the enlarged view can be inserted
                // just below it and popups stay on top. With children [A, B, Popups], the loop
                // stops at 2 and the view goes in at index 2. If Popups is missing, index equals
                // Count and Insert appends.
                int index = 0;
                try
                {
                    for (int i = 0; i < MyGrid.Children.Count; i++)
                    {
                        if (MyGrid.Children[i] == Popups)
                            break;
                        index++;
                    }
                }
                catch (Exception)
                {
                }

                // When Popups is the first child, index stays 0 and the view is appended at the
                // end instead. It then lies above Popups.
                if (index == 0)
                    MyGrid.Children.Add(MyCognitive);
                else
                    MyGrid.Children.Insert(index, MyCognitive);
            }
            else
            {
                // Shrinking reverses the move, putting the view back into StackRight and restoring
                // the small size and centered alignment.
                MyGrid.Children.Remove(MyCognitive);
                StackRight.Children.Add(MyCognitive);
                MyCognitive.HorizontalAlignment = HorizontalAlignment.Center;
                MyCognitive.VerticalAlignment = VerticalAlignment.Center;
                MyCognitive.Margin = new Thickness(0, 0, 0, 0);
                MyCognitive.Width = 393;
                MyCognitive.SetSize(false);
                MyCognitive.Height = 393;
            }
        }

        /// <summary>
        /// Moves this screen's subscriptions from the outgoing control instance to the incoming
        /// one, so events from a replaced controller no longer reach the UI.
        /// </summary>
        private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
        {
            // CoolDownRequested is only used when IsParaControl is false, so it is detached under
            // the same condition under which it is attached below.
            if (!OptionsManagement.GetInstance.IsParaControl())
            {
                e.OldInstance.CoolDownRequested
                -= new EventHandler(GetInstance_CoolDownRequested);
            }

            e.OldInstance.IsInCoolDownChanged -= new EventHandler(RMControl_IsInCoolDownChanged);
            e.OldInstance.StepWillBeChanged -= RMControl_StepWillBeChanged;
            e.OldInstance.CurrentProfileStateChanged -= new EventHandler<ProfileStateChangedEventArgs>(BasicControl_CurrentProfileStateChanged);
            e.OldInstance.ProfileStepChanged -= new EventHandler(RMControl_ProfileStepChanged);
            e.OldInstance.ShowStartNextStep -= BasicControl_ShowStartNextStep;

            e.OldInstance.ShowCountdownAndStart -= GetInstance_ShowCountdownAndStart;


            // Attaches the new instance's events. Handlers fired from control threads dispatch
            // themselves to the UI thread.
            e.NewInstance.ShowStartNextStep += new EventHandler<ProfileStepEventArgs>(BasicControl_ShowStartNextStep);
            e.NewInstance.ShowCountdownAndStart += GetInstance_ShowCountdownAndStart;
            e.NewInstance.IsInCoolDownChanged += new EventHandler(RMControl_IsInCoolDownChanged);
            e.NewInstance.StepWillBeChanged += RMControl_StepWillBeChanged;
            e.NewInstance.CurrentProfileStateChanged += new EventHandler<ProfileStateChangedEventArgs>(BasicControl_CurrentProfileStateChanged);
            e.NewInstance.ProfileStepChanged += new EventHandler(RMControl_ProfileStepChanged);

            if (!OptionsManagement.GetInstance.IsParaControl())
            {
                e.NewInstance.CoolDownRequested
                += new EventHandler(GetInstance_CoolDownRequested);
            }


        }

        /// <summary>
        /// Only coscomv4_Service_DeviceImplementation protocols are handled. For these, the text
        /// and image requests of their extended remote are routed into the popup.
        /// </summary>
        private void ProtocolManagement_ExternalProtocolCreated1(object sender, ExternalProtocolCreatedEventArgs protocol)
        {
            if (protocol.Protocol is Logic.Communication.Protocols.coscomv4_Service_DeviceImplementation)
            {
                ((Logic.Communication.Protocols.coscomv4_Service_DeviceImplementation)protocol.Protocol).MyExtendedRemote.ShowUserMessageChanged += MyExtendedRemote_ShowUserMessageChanged;
                ((Logic.Communication.Protocols.coscomv4_Service_DeviceImplementation)protocol.Protocol).MyExtendedRemote.ShowUserImageChanged += MyExtendedRemote_ShowUserImageChanged;
            }
        }

        /// <summary>
        /// Shows the remote's image with the requested duration, converted to uint. It is not a
        /// too-slow message, so it is suppressed while the too-slow popup is shown.
        /// </summary>
        private void MyExtendedRemote_ShowUserImageChanged(object sender, ExtendedRemote_Service_IDevice.ShowUserMessageEventArgs e)
        {
            SetExtendedRemotePopup(e.ExtSourceName, e.NewImageSource, (uint)e.SecondsToShow, false);
        }

        /// <summary>
        /// Shows an image popup only while the GUI is in the Run state. When the too-slow popup is
        /// up, only another too-slow message may replace it.
        /// </summary>
        public void SetExtendedRemotePopup(string extSourceName, System.Windows.Media.ImageSource source, uint secsToShow, bool ToSlowMessage = false)
        {
            if (GuiState.TheInstance.CurrentState == State.Run)
            {
                if (ClockGenerator.GetInstance.ShowToSlowPopup && !ToSlowMessage)
                    return;
                // Called from a worker thread, it re-enters itself synchronously through
                // Dispatcher.Invoke and returns, so the body runs once, on the UI thread, after
                // the checks are repeated there.
                if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                {
                    Dispatcher.Invoke(() => { SetExtendedRemotePopup(extSourceName, source, secsToShow, ToSlowMessage); });
                    return;
                }

                MyExtRemotePopup.SetExtendedRemotePopup(extSourceName, source, secsToShow, ToSlowMessage);
                MyExtRemotePopup.Visibility = Visibility.Visible;

            }
        }



        /// <summary>
        /// Text overload with the same rules as the image overload: Run state only, too-slow
        /// priority, and a synchronous hop to the UI thread.
        /// </summary>
        public void SetExtendedRemotePopup(string extSourceName, string text, uint secsToShow, bool ToSlowMessage = false)
        {
            if (GuiState.TheInstance.CurrentState == State.Run)
            {
                if (ClockGenerator.GetInstance.ShowToSlowPopup && !ToSlowMessage)
                    return;
                if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                {
                    Dispatcher.Invoke(() => { SetExtendedRemotePopup(extSourceName, text, secsToShow, ToSlowMessage); });
                    return;
                }

                MyExtRemotePopup.SetExtendedRemotePopup(extSourceName, text, secsToShow, ToSlowMessage);
                MyExtRemotePopup.Visibility = Visibility.Visible;

            }
        }


        private void MyExtendedRemote_ShowUserMessageChanged(object sender, ExtendedRemote_Service_IDevice.ShowUserMessageEventArgs e)
        {
            SetExtendedRemotePopup(e.ExtSourceName, e.Message, (byte)e.SecondsToShow, false);
        }

        /// <summary>
        /// The popup's Hide may come from its own timer thread, so the visibility change is queued
        /// onto the Dispatcher.
        /// </summary>
        private void MyExtRemotePopup_Hide(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                MyExtRemotePopup.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Applies a tapped preset. With the remote interface active, the target goes out as text
        /// and no local countdown runs. Otherwise the normal speed or power countdown starts.
        /// </summary>
        private void MySpeedPresets_SpeedPresetClicked(object sender, SpeedPresets.EventArgsSpeedPresets e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    MySpeedPresets_SpeedPresetClicked(sender, e);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            if (e.Type == SpeedPresets.LoadPreset.PresetType.Speed)
            {
                if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
                {
                    // The remote speed text is the speed in m/s with four decimals, a tab, the
                    // acceleration level with no decimals, a tab and "Level". For 2.5 m/s at level
                    // 3 it carries 2.5000, 3 and Level. The skip-countdown option goes along as a
                    // byte.
                    Control.MSR.Remote.MSRRemote.Instance.SetNewTarget("Speed", e.SpeedToSet.GetValue(SpeedValue.UnitType.ms).ToString("N4", GuiHelper.ifo) + "\t" + e.Acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level).ToString("N0") + "\tLevel", (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value);
                    return;
                }
                ShowNewTargetSpeedCountdown(e.SpeedToSet, e.Acceleration);
            }
            else if (e.Type == SpeedPresets.LoadPreset.PresetType.Power)
            {
                if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
                {
                    // The remote power text is the watt value with four decimals, in GuiHelper.ifo
                    // formatting, sent together with the skip-countdown seconds.
                    Control.MSR.Remote.MSRRemote.Instance.SetNewTarget("Power", e.PowerValueToSet.GetValue(PowerValue.PowerUnitEnum.W).ToString("N4", GuiHelper.ifo), (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value);
                    return;
                }
                ShowNewTargetCountdown(e.PowerValueToSet);
            }
        }


        /// <summary>
        /// After the warning is accepted, the pin popup is set up as a password entry whose header
        /// depends on the high-acceleration mode. The warning is then swapped for the pin popup,
        /// which becomes the topmost popup.
        /// </summary>
        private void MyPerturbationWarning_Accepted(object sender, EventArgs e)
        {
            MyEnterLockPinCode.HeaderString = GuiHelper.GetString(MyPerturbationWarning.isHighAccelMode ? "HighAccelerationPin" : "PerturbationPin");
            MyEnterLockPinCode.ResetInput();
            MyEnterLockPinCode.UnitString = "";
            MyEnterLockPinCode.ExpectedPassword = new string[] { OptionsManagement.PerturbationPin };
            MyEnterLockPinCode.CustomPWMode = PersonalisationSettings.CustomPWEnum.Pertrubation;
            MyEnterLockPinCode.IsPassword = true;
            MyEnterLockPinCode.MinValue = 0;
            // The range allows pins of up to seven digits.
            MyEnterLockPinCode.MaxValue = 9999999;
            Popups.Children.Remove(MyPerturbationWarning);
            Popups.Children.Add(MyEnterLockPinCode);
        }

        /// <summary>
        /// Aborting the warning only closes it, and the perturbation state stays as it was.
        /// </summary>
        private void MyPerturbationWarning_AbortPerturbation(object sender, EventArgs e)
        {
            Popups.Children.Remove(MyPerturbationWarning);
        }

        private void ServiceView_ShowDebugPopup(object sender, ServiceDebugView.DebugEventArgs e)
        {
            ShowDebugPopup?.Invoke(sender, e);
        }

        /// <summary>
        /// The warning goes to the top of Popups, so Press and Release give it priority while it is
        /// the last child.
        /// </summary>
        private void MyPerturbation_RequestPerturbation(object sender, EventArgs e)
        {
            Popups.Children.Add(MyPerturbationWarning);
        }

        /// <summary>
        /// Guarded removal, since the popup may already have been cleared, for example when a
        /// stopped profile empties Popups.
        /// </summary>
        private void MyEnterLockPinCode_AbortInput(object sender, EventArgs e)
        {
            if (Popups.Children.Contains(MyEnterLockPinCode))
            {
                Popups.Children.Remove(MyEnterLockPinCode);
            }
        }

        /// <summary>
        /// Closes the pin popup first in every case. Perturbation is unlocked only when the entry
        /// equals the configured pin or a personal password for the perturbation role. A wrong pin
        /// just closes the popup.
        /// </summary>
        private void MyEnterLockPinCode_Apply(object sender, EventArgs e)
        {
            if (Popups.Children.Contains(MyEnterLockPinCode))
            {
                Popups.Children.Remove(MyEnterLockPinCode);
            }
            if (MyEnterLockPinCode.CurrentValueString == OptionsManagement.PerturbationPin || PersonalisationSettings.CheckPersonalPassword(PersonalisationSettings.CustomPWEnum.Pertrubation, MyEnterLockPinCode.CurrentValueString))
            {
                MyPerturbation.SetPerturbationState(true);
            }
        }

        private void MyEllipses_Swipe(object sender, SwipeEllipses.EventArgsSwipe e)
        {
            DoControlSwipe(e.Action);
        }

        /// <summary>
        /// Advances the swipe page in MyEllipses and then rebuilds the right stack for the page it
        /// now shows.
        /// </summary>
        private void DoControlSwipe(SwipeAction action)
        {
            MyEllipses.SwipeControl(action);
            SetEllipses();
        }

        /// <summary>
        /// Rebuilds StackRight with the single control for the current swipe page. It may be called
        /// from any thread, so it reposts itself to the UI thread.
        /// </summary>
        private void SetEllipses()
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    SetEllipses();
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            // Clearing also removes the Poincare or perturbation view that SetPoincareVisible or
            // SetPerturbationVisibility inserted, so the swipe page decides what is visible.
            StackRight.Children.Clear();
            UIElement MyElement = null;

            SwipeEllipses.AvailableSwipes ActualSwipe = MyEllipses.GetCurrentAction();
            switch (ActualSwipe)
            {
                case SwipeEllipses.AvailableSwipes.ProfileControl:
                    MyElement = MyProfileButtons;
                    break;
                // Some pages reset or start their control when they are shown. The metronome and
                // the speed presets reset, the cursor is enabled and the cognitive test starts.
                case SwipeEllipses.AvailableSwipes.Metronom:
                    MyElement = MyMetronom;
                    MyMetronom.Reset();
                    break;
                case SwipeEllipses.AvailableSwipes.Cursor:
                    MyElement = MyCurserInfo;
                    MyCurserInfo.CursorEnabled = true;
                    break;
                case SwipeEllipses.AvailableSwipes.Poincare:
                    MyElement = MyPoincare;
                    break;
                case SwipeEllipses.AvailableSwipes.SpeedPresets:
                    MyElement = MySpeedPresets;
                    MySpeedPresets.Reset();
                    break;
                // Both perturbation pages share one view, and SetQuickPerturbationMode switches it
                // between the full and the quick layout.
                case SwipeEllipses.AvailableSwipes.Perturbation:
                    MyPerturbation.SetQuickPerturbationMode(false);
                    MyElement = MyPerturbation;
                    break;
                case SwipeEllipses.AvailableSwipes.SpeedControl:
                    MyElement = MyPositionControl;
                    MyPositionControl.SetZones();
                    break;
                case SwipeEllipses.AvailableSwipes.PerturbationQuick:
                    MyPerturbation.SetQuickPerturbationMode(true);
                    MyElement = MyPerturbation;
                    break;
                case SwipeEllipses.AvailableSwipes.Stroop:
                    MyElement = MyCognitive;
                    MyCognitive.Start();
                    break;
                case SwipeEllipses.AvailableSwipes.Borg:
                    MyElement = MyBorg;
                    break;
                default:
                    break;
            }
            // Stops the cognitive test whenever another page, or no page, is shown, so it only
            // runs while visible.
            if (MyElement != MyCognitive)
            {
                MyCognitive.Stop();
            }

            if (MyElement != null)
                StackRight.Children.Insert(0, MyElement);

            // Leaving the cursor page switches the chart cursor off again.
            if (MyEllipses.GetCurrentAction() != SwipeEllipses.AvailableSwipes.Cursor && MyCurserInfo.CursorEnabled)
                MyCurserInfo.CursorEnabled = false;
        }

        /// <summary>
        /// Starts the speed countdown using the standard acceleration level from the options
        /// instead of an acceleration carried by the event.
        /// </summary>
        private void GetInstance_ShowCountdownAndStart(object sender, RMControl.EventArgsShowAndStartCountdown e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { GetInstance_ShowCountdownAndStart(sender, e); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            ShowNewTargetSpeedCountdown(e.SpeedToSet, ((OptionAcceleration)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248, typeof(OptionAcceleration))).Value);
        }

        /// <summary>
        /// Always queued asynchronously, even on the UI thread, so the requesting control code
        /// returns before StartCooldown changes the profile state.
        /// </summary>
        private void GetInstance_CoolDownRequested(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(delegate
                {
                    StartCooldown();
                }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Mirrors logic countdowns into popups. Zero seconds removes the popup, a positive value
        /// adds it if missing and otherwise updates it. Example for NewSpeed: 3 adds the popup, 2
        /// updates it and 0 removes it. Only the NewStepIn, NewSpeed and CooldownIn types are
        /// mapped here.
        /// </summary>
        private void LogicCountdown_CountdownChanged(object sender, LogicCountdown.CountdownInfoEventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                LogicCountdown tempCount = e.ActCountdown;
                if (tempCount.MyCountdownType == LogicCountdown.CountdownType.NewStepIn)
                {
                    if (e.ActCountdown.CountdownSecs == 0 && Popups.Children.Contains(MyCountDownNewStep))
                    {
                        Popups.Children.Remove(MyCountDownNewStep);
                    }
                    else if (e.ActCountdown.CountdownSecs > 0 && !Popups.Children.Contains(MyCountDownNewStep))
                    {
                        MyCountDownNewStep.SetCountdown(e.ActCountdown, false);
                        Popups.Children.Add(MyCountDownNewStep);
                    }
                    else if (e.ActCountdown.CountdownSecs > 0)
                    {
                        MyCountDownNewStep.SetCountdown(e.ActCountdown, false);
                    }
                }
                if (tempCount.MyCountdownType == LogicCountdown.CountdownType.NewSpeed)
                {
                    if (e.ActCountdown.CountdownSecs == 0 && Popups.Children.Contains(MyCountDownSetTarget))
                    {
                        Popups.Children.Remove(MyCountDownSetTarget);
                    }
                    else if (e.ActCountdown.CountdownSecs > 0 && !Popups.Children.Contains(MyCountDownSetTarget))
                    {
                        MyCountDownSetTarget.SetCountdown(e.ActCountdown, false);
                        Popups.Children.Add(MyCountDownSetTarget);
                    }
                    else if (e.ActCountdown.CountdownSecs > 0)
                    {
                        MyCountDownSetTarget.SetCountdown(e.ActCountdown, false);
                    }
                }

                if (tempCount.MyCountdownType == LogicCountdown.CountdownType.CooldownIn)
                {
                    if (e.ActCountdown.CountdownSecs == 0 && Popups.Children.Contains(MyCountDownCoolDown))
                    {
                        Popups.Children.Remove(MyCountDownCoolDown);
                    }
                    else if (e.ActCountdown.CountdownSecs > 0 && !Popups.Children.Contains(MyCountDownCoolDown))
                    {
                        MyCountDownCoolDown.SetCountdown(e.ActCountdown, false);
                        Popups.Children.Add(MyCountDownCoolDown);
                    }
                    else if (e.ActCountdown.CountdownSecs > 0)
                    {
                        MyCountDownCoolDown.SetCountdown(e.ActCountdown, false);
                    }
                }

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Forwards the request with this control as the sender rather than the service view.
        /// </summary>
        private void ServiceView_ShowNewTargetElevation(object sender, EventArgs e)
        {
            ShowEnterRAWElevation?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a switched-off service view takes no layout space.
        /// </summary>
        private void ViewDebugService_ValueChanged(object sender, EventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { ViewDebugService_ValueChanged(sender, e); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            ServiceView.Visibility = ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ServiceView_986, typeof(OptionBool))).Value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Assigns the step only when it differs, so an unchanged step is not set again, and then
        /// shows the start-next-step banner.
        /// </summary>
        private void BasicControl_ShowStartNextStep(object sender, ProfileStepEventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { BasicControl_ShowStartNextStep(sender, e); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            if (MyStartNextStep.NextStep != e.Step)
                MyStartNextStep.NextStep = e.Step;
            MyStartNextStep.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The banner hides itself when done. RMControl_ProfileStepChanged also hides and resets it
        /// on every step change.
        /// </summary>
        private void MyStartNextStep_Done(object sender, EventArgs e)
        {
            MyStartNextStep.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// smallChart is fixed to true, so the branch always runs. It puts the Poincare plot at the
        /// top of StackRight if it is not there yet and narrows the chart and the next-step banner
        /// to the small size.
        /// </summary>
        public void SetPoincareVisible()
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { SetPoincareVisible(); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            bool smallChart = true;

            if (smallChart)
            {
                if (!StackRight.Children.Contains(MyPoincare))
                    StackRight.Children.Insert(0, MyPoincare);

                MyChart.Width = Chart.ChartSmallSize;
                MyStartNextStep.Width = Chart.ChartSmallSize;
            }
            MyChart.SetSize(smallChart);
        }

        /// <summary>
        /// With visible set, the perturbation view replaces the Poincare plot at the top of
        /// StackRight and receives hit tests. Without it, the view is removed and stops receiving
        /// hits, and SetPoincareVisible restores the plot.
        /// </summary>
        public void SetPerturbationVisibility(bool visible)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { SetPerturbationVisibility(visible); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            if (visible)
            {
                if (!StackRight.Children.Contains(MyPerturbation))
                {
                    StackRight.Children.Insert(0, MyPerturbation);
                    MyPerturbation.IsHitTestVisible = true;
                }

                MyChart.Width = Chart.ChartSmallSize;
                MyStartNextStep.Width = Chart.ChartSmallSize;
                MyChart.SetSize(visible);
                if (StackRight.Children.Contains(MyPoincare))
                    StackRight.Children.Remove(MyPoincare);
            }
            else
            {
                if (StackRight.Children.Contains(MyPerturbation))
                {
                    StackRight.Children.Remove(MyPerturbation);
                    MyPerturbation.IsHitTestVisible = false;
                }
                SetPoincareVisible();
            }
        }

        /// <summary>
        /// The profile buttons are only usable in a plain Profile-mode run: not in cooldown, and
        /// not for perturbation, BikeIso, the PWC test, distance or Fitkids profiles.
        /// BasicControl_CurrentProfileStateChanged repeats the same condition, and the two must
        /// stay in step.
        /// </summary>
        private void RMControl_IsInCoolDownChanged(object sender, EventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                // The reposted call passes nulls because the handler reads only the controller
                // state, not its arguments.
                Dispatcher.InvokeAsync(() => { RMControl_IsInCoolDownChanged(null, null); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            if (BasicControl.GetInstance.CurrentProfile != null && BasicControl.GetInstance.CurrentMode == ProfileMode.Profile && !BasicControl.GetInstance.IsInCoolDown && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.Perturbation && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.BikeIso && BasicControl.GetInstance.CurrentProfile != Control.Bicycle.BEStandardProfiles.Instance.PWCTest.MyProfile && !BasicControl.GetInstance.CurrentProfile.IsDistanceProfile && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.Fitkids)
            {
                MyProfileButtons.SetPossible(true);
                RMControl_ProfileStepChanged(this, new EventArgs());
            }
            else
            {
                MyProfileButtons.SetPossible(false);
            }
        }

        /// <summary>
        /// Every step change hides and resets the start-next-step banner. A standard step with
        /// position control switches the panel to the speed-control page.
        /// </summary>
        private void RMControl_ProfileStepChanged(object sender, EventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { RMControl_ProfileStepChanged(null, null); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            MyStartNextStep.Visibility = Visibility.Hidden;
            MyStartNextStep.Reset();

            if (RMControl.GetInstance.CurrentProfileStep != null && RMControl.GetInstance.CurrentProfileStep is RMProfileStepStandard)
            {
                if (((RMProfileStepStandard)RMControl.GetInstance.CurrentProfileStep).UsePositionControl)
                {
                    MyEllipses.SetSwipeControl(SwipeEllipses.AvailableSwipes.SpeedControl);
                    SetEllipses();
                }
            }

        }

        /// <summary>
        /// Removes the cooldown popup. In remote mode nothing else happens here, because the remote
        /// cooldown was started directly in StartCooldown.
        /// </summary>
        private void MyCountDownCoolDown_CountdownDone(object sender, CountDownDoneEventArgs e)
        {
            if (Popups.Children.Contains(MyCountDownCoolDown))
            {
                Popups.Children.Remove(MyCountDownCoolDown);
            }

            if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
                return;

            if (!e.Abort)
            {
                // Locks the controller instance so that the state check and the cooldown start are
                // not interleaved with other code that locks the same object.
                lock (BasicControl.GetInstance)
                {
                    if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Running
                            || BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen || BasicControl.GetInstance.CurrentProfileState == ProfileState.FrozenNullSpeed)
                    {
                        // A countdown carrying a power value comes from the bicycle path of
                        // StartCooldown, so the cooldown goes to BEControl. Otherwise it uses the
                        // countdown's speed with RMControl.
                        if (MyCountDownCoolDown.MyCountdown.PowerValue != null)
                        {
                            Control.BEControl.GetInstance.StartCoolDown(new PowerValue(MyCountDownCoolDown.MyCountdown.PowerValue.Value));
                        }
                        else
                        {
                            Control.RMControl.GetInstance.StartCoolDown(MyCountDownCoolDown.MyCountdown.Speed);
                        }
                    }
                }
            }
            else
            {
                // An aborted cooldown undoes the freeze that StartCooldown applied, unless no
                // profile mode is active.
                if (BasicControl.GetInstance.CurrentMode != default(ProfileMode))
                {
                    BasicControl.GetInstance.UnFreezeProfile(false);
                }
            }
        }

        /// <summary>
        /// Applies a finished target countdown locally. Remote mode returns early, because those
        /// targets were already sent as text.
        /// </summary>
        private void MyCountDownSetSpeed_CountdownDone(object sender, CountDownDoneEventArgs e)
        {

            if (Popups.Children.Contains(MyCountDownSetTarget))
            {
                Popups.Children.Remove(MyCountDownSetTarget);
            }

            if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
                return;

            if (!e.Abort)
            {
                lock (BasicControl.GetInstance)
                {
                    // A frozen profile is unfrozen first, so the Running check below can apply the
                    // target if unfreezing leaves the profile in that state.
                    if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen || BasicControl.GetInstance.CurrentProfileState == ProfileState.FrozenNullSpeed)
                    {
                        Control.RMControl.GetInstance.UnFreezeProfile(false);
                    }

                    if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Running)
                    {
                        // A speed wins whenever one is set, whatever the countdown type. Power,
                        // torque, RPM and gear apply only when the value and the matching
                        // countdown type agree.
                        if (MyCountDownSetTarget.MyCountdown.Speed != null)
                        {
                            Control.MSRInterface.GetInstance.SetSpeed(MyCountDownSetTarget.MyCountdown.Speed, MyCountDownSetTarget.MyCountdown.Accel);
                        }
                        else if (MyCountDownSetTarget.MyCountdown.PowerValue != null && MyCountDownSetTarget.MyCountdown.MyCountdownType == LogicCountdown.CountdownType.NewPower)
                        {
                            Control.Bicycle.HBSInterface.Instance.SetPower(new PowerValue(MyCountDownSetTarget.MyCountdown.PowerValue.Value));
                        }
                        else if (MyCountDownSetTarget.MyCountdown.TorqueValue != null && MyCountDownSetTarget.MyCountdown.MyCountdownType == LogicCountdown.CountdownType.NewTorque)
                        {
                            Control.Bicycle.HBSInterface.Instance.SetTorque((double)MyCountDownSetTarget.MyCountdown.TorqueValue);
                        }
                        else if (MyCountDownSetTarget.MyCountdown.GearOrRevValue != null && MyCountDownSetTarget.MyCountdown.MyCountdownType == LogicCountdown.CountdownType.NewRPM)
                        {
                            Control.Bicycle.HBSInterface.Instance.SetRev((int)MyCountDownSetTarget.MyCountdown.GearOrRevValue);
                        }
                        else if (MyCountDownSetTarget.MyCountdown.GearOrRevValue != null && MyCountDownSetTarget.MyCountdown.MyCountdownType == LogicCountdown.CountdownType.NewGear)
                        {
                            // The gear is also stored as the quick-start start gear before it is
                            // sent to the bicycle controller.
                            BasicProfile.SetStartGearQuickStart((byte)MyCountDownSetTarget.MyCountdown.GearOrRevValue);
                            Control.BEControl.GetInstance.SetGear((byte)MyCountDownSetTarget.MyCountdown.GearOrRevValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a NewSpeed countdown whose length is the skip-countdown option. The popup is
        /// added only when that option is above zero. With zero seconds only SetCountdown runs and
        /// no popup appears.
        /// </summary>
        internal void ShowNewTargetSpeedCountdown(SpeedValue speed, AccelerationValue acceleration)
        {
            MyCountDownSetTarget.Reset();

            LogicCountdown takeIn = new LogicCountdown(LogicCountdown.CountdownType.NewSpeed,
                false,
                1,
                null,
                GuiHelper.GetString("NewSpeedIn"),
                ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value,
                "s",
                speed, acceleration);
            MyCountDownSetTarget.SetCountdown(takeIn, true);
            if (((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value > 0 && !Popups.Children.Contains(MyCountDownSetTarget))
                Popups.Children.Add(MyCountDownSetTarget);
        }

        /// <summary>
        /// Torque version of the target countdown. The torque goes into the optional argument that
        /// MyCountDownSetSpeed_CountdownDone reads as TorqueValue.
        /// </summary>
        internal void ShowNewTargetTorqueCountdown(double torque)
        {
            MyCountDownSetTarget.Reset();

            LogicCountdown takeIn = new LogicCountdown(LogicCountdown.CountdownType.NewTorque,
                false,
                4,
                null,
                GuiHelper.GetString("NewTorqueIn"),
                ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value,
                "s",
                null, null, null, null, torque);
            MyCountDownSetTarget.SetCountdown(takeIn, true);
            if (((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value > 0 && !Popups.Children.Contains(MyCountDownSetTarget))
                Popups.Children.Add(MyCountDownSetTarget);
        }

        /// <summary>
        /// RPM version. The value travels as GearOrRevValue and is applied only when the countdown
        /// type is NewRPM.
        /// </summary>
        internal void ShowNewRPMCountdown(int rpm)
        {
            MyCountDownSetTarget.Reset();

            LogicCountdown takeIn = new LogicCountdown(LogicCountdown.CountdownType.NewRPM,
                false,
                4,
                null,
                GuiHelper.GetString("NewRPMIn"),
                ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value,
                "s",
                null, null, null, null, null, rpm);
            MyCountDownSetTarget.SetCountdown(takeIn, true);
            if (((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value > 0 && !Popups.Children.Contains(MyCountDownSetTarget))
                Popups.Children.Add(MyCountDownSetTarget);
        }

        /// <summary>
        /// The gear countdown is always created with zero seconds and no popup, so the gear change
        /// is not delayed by the skip-countdown option.
        /// </summary>
        internal void ShowNewTargetGearCountdown(byte gear)
        {
            MyCountDownSetTarget.Reset();

            LogicCountdown takeIn = new LogicCountdown(LogicCountdown.CountdownType.NewGear,
                false,
                4,
                null,
                GuiHelper.GetString("NewGearIn"),
                0,
                "s",
                null, null, null, null, null, gear);
            MyCountDownSetTarget.SetCountdown(takeIn, true);
        }

        /// <summary>
        /// Power countdown, with the skip-countdown seconds narrowed to byte and watts shown as the
        /// unit.
        /// </summary>
        internal void ShowNewTargetCountdown(PowerValue power)
        {
            MyCountDownSetTarget.Reset();

            LogicCountdown takeIn = new LogicCountdown(LogicCountdown.CountdownType.NewPower,
                false,
                4,
                null,
                GuiHelper.GetString("NewPowerIn"),
                (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, "s", null, null, null, power, null, null, PowerValue.GetUnitString(PowerValue.PowerUnitEnum.W));
            MyCountDownSetTarget.SetCountdown(takeIn, true);
            if (((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value > 0 && !Popups.Children.Contains(MyCountDownSetTarget))
                Popups.Children.Add(MyCountDownSetTarget);
        }

        /// <summary>
        /// Closes the numeric input. For a goal parameter the display falls back to the plain
        /// value, for example TimeGoal back to Time. In remote mode the remote is told to switch
        /// back instead of the local display being changed.
        /// </summary>
        private void MyInputNewDoubleValue_AbortInput(object sender, EventArgs e)
        {
            Popups.Children.Remove(MyInputNewTargetParameter.MyInputNewDoubleValue);
            switch (MyInputNewTargetParameter.Display.CurrentParameter)
            {
                case ChangeableDisplay.ChangeableDisplayParameter.Time:
                    break;
                case ChangeableDisplay.ChangeableDisplayParameter.TimeGoal:
                    if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
                    {
                        Control.MSR.Remote.MSRRemote.Instance.SetRMGoal(MyInputNewTargetParameter.Display.GetPC6SwitchParameter(ChangeableDisplay.ChangeableDisplayParameter.Time));
                    }
                    else
                    {
                        MyInputNewTargetParameter.Display.CurrentParameter = ChangeableDisplay.ChangeableDisplayParameter.Time;
                    }
                    break;
                case ChangeableDisplay.ChangeableDisplayParameter.Distance:
                    break;
                case ChangeableDisplay.ChangeableDisplayParameter.DistanceGoal:
                    if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
                    {
                        Control.MSR.Remote.MSRRemote.Instance.SetRMGoal(MyInputNewTargetParameter.Display.GetPC6SwitchParameter(ChangeableDisplay.ChangeableDisplayParameter.Distance));
                    }
                    else
                    {
                        MyInputNewTargetParameter.Display.CurrentParameter = ChangeableDisplay.ChangeableDisplayParameter.Distance;
                    }
                    break;
                case ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumption:
                    break;
                case ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumptionGoal:
                    if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
                    {
                        Control.MSR.Remote.MSRRemote.Instance.SetRMGoal(MyInputNewTargetParameter.Display.GetPC6SwitchParameter(ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumption));
                    }
                    else
                    {
                        MyInputNewTargetParameter.Display.CurrentParameter = ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumption;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns the entered number into a goal measured from the current running total of time,
        /// distance or energy. A goal already running on the display is stopped first, so only one
        /// goal is active per display.
        /// </summary>
        private void MyInputNewDoubleValue_Apply(object sender, EventArgs e)
        {
            Logger.Instance.Log(Logger.LogLevel.Internal, "Entered new target value: " + MyInputNewTargetParameter.Display.CurrentParameter.ToString());
            RMParameterGoal goal = null;
            Popups.Children.Remove(MyInputNewTargetParameter.MyInputNewDoubleValue);

            if ((MyInputNewTargetParameter.Display.CurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.TimeGoal) || (MyInputNewTargetParameter.Display.CurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.DistanceGoal) || (MyInputNewTargetParameter.Display.CurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumptionGoal))
            {
                MyInputNewTargetParameter.Display.StopCurrentGoal();
            }

            switch (MyInputNewTargetParameter.Display.CurrentParameter)
            {
                case ChangeableDisplay.ChangeableDisplayParameter.Time:
                case ChangeableDisplay.ChangeableDisplayParameter.TimeGoal:
                    // The time value is truncated to whole units before it is compared with the
                    // current profile time.
                    goal = new RMParameterGoal((int)MyInputNewTargetParameter.MyInputNewDoubleValue.CurrentValue.Value, BasicControl.GetInstance.CurrentProfileTime);
                    if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
                    {
                        Control.MSR.Remote.MSRRemote.Instance.SetRMGoal(MyInputNewTargetParameter.Display.GetPC6SwitchParameter(ChangeableDisplay.ChangeableDisplayParameter.TimeGoal, goal));
                    }

                    break;
                case ChangeableDisplay.ChangeableDisplayParameter.Distance:
                case ChangeableDisplay.ChangeableDisplayParameter.DistanceGoal:
                    goal = new RMParameterGoal(new DistanceValue(MyInputNewTargetParameter.MyInputNewDoubleValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit), BasicControl.GetInstance.CurrentWorkoutDistance);
                    if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
                    {
                        Control.MSR.Remote.MSRRemote.Instance.SetRMGoal(MyInputNewTargetParameter.Display.GetPC6SwitchParameter(ChangeableDisplay.ChangeableDisplayParameter.DistanceGoal, goal));
                    }
                    break;
                // A gear entry is not a goal. It sets the gear directly and returns before the
                // goal wiring below.
                case ChangeableDisplay.ChangeableDisplayParameter.Gear:
                    {
                        Control.BEControl.GetInstance.SetGear((byte)MyInputNewTargetParameter.MyInputNewDoubleValue.CurrentValue.Value);
                        return;
                    }
                case ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumption:
                case ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumptionGoal:
                    goal = new RMParameterGoal(new EnergyValue(MyInputNewTargetParameter.MyInputNewDoubleValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit), BasicControl.GetInstance.CurrentEnergyConsumption);
                    if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
                    {
                        Control.MSR.Remote.MSRRemote.Instance.SetRMGoal(MyInputNewTargetParameter.Display.GetPC6SwitchParameter(ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumptionGoal, goal));
                    }
                    break;
                default:
                    break;
            }
            // Locally the display counts the goal down, and reaching it pauses the profile through
            // Goal_GoalReached. Remotely the remote evaluates the goal that was sent above.
            if (!(Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote))
            {
                goal.GoalReached += Goal_GoalReached;
                MyInputNewTargetParameter.Display.SetCountdown(goal);
            }
        }

        /// <summary>
        /// Reaching any goal entered on a display pauses the running profile.
        /// </summary>
        private void Goal_GoalReached(object sender, EventArgs e)
        {
            BasicControl.GetInstance.PauseProfile();
        }

        /// <summary>
        /// Records which display was tapped and sets up the shared numeric input for its parameter.
        /// Goal parameters and the remaining step time hide the option of switching parameters from
        /// inside the popup.
        /// </summary>
        private void Changeable_ShowSetNewTargetParameter(object sender, EventArgs e)
        {
            MyInputNewTargetParameter.Display = ((ChangeableDisplay)sender);
            switch (MyInputNewTargetParameter.Display.CurrentParameter)
            {
                case ChangeableDisplay.ChangeableDisplayParameter.TimeGoal:
                case ChangeableDisplay.ChangeableDisplayParameter.DistanceGoal:
                case ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumptionGoal:
                case ChangeableDisplay.ChangeableDisplayParameter.TimeLeftProfileStep:
                    MyInputNewTargetParameter.MyInputNewDoubleValue.SetChangeDisplayParameterVisible(false, MyInputNewTargetParameter.Display);
                    break;
                default:
                    MyInputNewTargetParameter.MyInputNewDoubleValue.SetChangeDisplayParameterVisible(true, MyInputNewTargetParameter.Display);
                    break;
            }

            if (((ChangeableDisplay)sender).CurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.Distance || ((ChangeableDisplay)sender).CurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.DistanceGoal)
            {
                // A bicycle ergometer in an active profile mode cannot take a distance goal, so
                // the tap opens the parameter selector instead.
                if (!OptionsManagement.IsBicycleErgometer || (RMControl.GetInstance.CurrentMode == default(ProfileMode)))
                {
                    MyInputNewTargetParameter.MyInputNewDoubleValue.SetTimeMode(false);
                    MyInputNewTargetParameter.MyInputNewDoubleValue.HeaderString = GuiHelper.GetString("NewDistanzGoal");
                    MyInputNewTargetParameter.MyInputNewDoubleValue.UnitString = DistanceValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
                    MyInputNewTargetParameter.MyInputNewDoubleValue.Reset();
                    MyInputNewTargetParameter.MyInputNewDoubleValue.MinValue = 0;
                    // The upper bound is 50 km in the current distance unit, rounded to two
                    // decimals, for example about 31.07 when the unit is miles.
                    MyInputNewTargetParameter.MyInputNewDoubleValue.MaxValue = Math.Round(DistanceValue.GetValue(50, DistanceValue.DistanceUnitEnum.km, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit), 2);
                    Popups.Children.Add(MyInputNewTargetParameter.MyInputNewDoubleValue);
                }
                else
                {
                    Changeable_ShowSelectNewParameter((ChangeableDisplay)sender, EventArgs.Empty);
                }

            }
            if (((ChangeableDisplay)sender).CurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.Time || ((ChangeableDisplay)sender).CurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.TimeGoal)
            {
                MyInputNewTargetParameter.MyInputNewDoubleValue.SetTimeMode(true);
                MyInputNewTargetParameter.MyInputNewDoubleValue.HeaderString = GuiHelper.GetString("NewTimeGoal");
                MyInputNewTargetParameter.MyInputNewDoubleValue.UnitString = "mm:ss";
                MyInputNewTargetParameter.MyInputNewDoubleValue.Reset();
                MyInputNewTargetParameter.MyInputNewDoubleValue.MinValue = 1;
                // Time is entered as mm:ss, and 5999 is 99:59, the largest value that format can
                // show.
                MyInputNewTargetParameter.MyInputNewDoubleValue.MaxValue = 5999;
                Popups.Children.Add(MyInputNewTargetParameter.MyInputNewDoubleValue);
            }
            if (((ChangeableDisplay)sender).CurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumption || ((ChangeableDisplay)sender).CurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumptionGoal)
            {
                MyInputNewTargetParameter.MyInputNewDoubleValue.SetTimeMode(false);
                MyInputNewTargetParameter.MyInputNewDoubleValue.HeaderString = GuiHelper.GetString("NewEnergyGoal");
                MyInputNewTargetParameter.MyInputNewDoubleValue.UnitString = EnergyValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit);
                MyInputNewTargetParameter.MyInputNewDoubleValue.Reset();
                MyInputNewTargetParameter.MyInputNewDoubleValue.DecimalDigits = 1;
                MyInputNewTargetParameter.MyInputNewDoubleValue.MinValue = 1;
                // The upper bound is 3000 kcal in the current energy unit, about 12552 when the
                // unit is kJ.
                MyInputNewTargetParameter.MyInputNewDoubleValue.MaxValue = Math.Round(EnergyValue.GetValue(3000, EnergyValue.EnergyUnitEnum.kcal, DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit), 2);
                Popups.Children.Add(MyInputNewTargetParameter.MyInputNewDoubleValue);
            }
            if (((ChangeableDisplay)sender).CurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.Gear)
            {
                MyInputNewTargetParameter.MyInputNewDoubleValue.SetTimeMode(false);
                MyInputNewTargetParameter.MyInputNewDoubleValue.HeaderString = GuiHelper.GetString("NewGear");
                MyInputNewTargetParameter.MyInputNewDoubleValue.UnitString = "";
                MyInputNewTargetParameter.MyInputNewDoubleValue.Reset();
                MyInputNewTargetParameter.MyInputNewDoubleValue.DecimalDigits = 0;
                MyInputNewTargetParameter.MyInputNewDoubleValue.MinValue = 1;
                // Gears range from 1 to 21, entered as whole numbers.
                MyInputNewTargetParameter.MyInputNewDoubleValue.MaxValue = 21;
                Popups.Children.Add(MyInputNewTargetParameter.MyInputNewDoubleValue);
            }

        }

        /// <summary>
        /// Reacts to profile start, stop and profile changes. A stop resets the chart view and
        /// optionally the default displays and clears all popups. A start or a profile change
        /// rebuilds the swipe pages.
        /// </summary>
        private void BasicControl_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { BasicControl_CurrentProfileStateChanged(sender, e); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            if (e.NewState == Control.ProfileState.Stopped)
            {
                GetChart().RestoreVisualState();

                // When the keep-default option is on, a stop brings the three displays back to
                // Time, Distance and EnergyConsumption.
                if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_ChangeableDisplayKeepDefault_199))
                {
                    ChangeableLeft.CurrentParameter = ChangeableDisplay.ChangeableDisplayParameter.Time;
                    ChangeableMiddle.CurrentParameter = ChangeableDisplay.ChangeableDisplayParameter.Distance;
                    ChangeableRight.CurrentParameter = ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumption;
                }
            }


            MyProfileButtons.SetPauseText();
            if ((e.OldState == Control.ProfileState.Stopped && e.NewState == Control.ProfileState.Running) || e.ProfileChanged)
            {
                // The order of this list is the page order. On a treadmill with a perturbation
                // profile, SpeedPresets comes first and Perturbation second, which is why index 1
                // is chosen below.
                List<SwipeEllipses.AvailableSwipes> swipes = new List<SwipeEllipses.AvailableSwipes>();
                if (!OptionsManagement.IsBicycleErgometer || BasicControl.GetInstance.CurrentMode == ProfileMode.PowerBE)
                {
                    swipes.Add(SwipeEllipses.AvailableSwipes.SpeedPresets);
                }

                //PerturbationView reset
                bool startWithPerturbationView = false;
                // Perturbation pages exist only for a non-bicycle perturbation profile while
                // perturbation is not locked. Starting such a profile also enables perturbation
                // without the pin.
                if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209) && BasicControl.GetInstance.CurrentProfile != null && !OptionsManagement.IsBicycleErgometer && RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation)
                {
                    swipes.Add(SwipeEllipses.AvailableSwipes.Perturbation);
                    swipes.Add(SwipeEllipses.AvailableSwipes.PerturbationQuick);
                    MyPerturbation.SetPerturbationState(true);
                    startWithPerturbationView = true;
                }

                swipes.Add(SwipeEllipses.AvailableSwipes.Stroop);
                swipes.Add(SwipeEllipses.AvailableSwipes.Borg);

                if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790) && !OptionsManagement.IsBicycleErgometer)
                {
                    swipes.Add(SwipeEllipses.AvailableSwipes.SpeedControl);
                }
                swipes.Add(SwipeEllipses.AvailableSwipes.Metronom);
                // Profile control is offered only for multi-step profiles that are not QuickStart,
                // Cardio or distance profiles.
                if (BasicControl.GetInstance.CurrentProfile != null && RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.QuickStart && !RMControl.GetInstance.CurrentProfile.IsDistanceProfile && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.Cardio && BasicControl.GetInstance.CurrentProfile.ProfileSteps.Count > 1)
                {
                    swipes.Add(SwipeEllipses.AvailableSwipes.ProfileControl);
                }
                swipes.Add(SwipeEllipses.AvailableSwipes.Poincare);
                swipes.Add(SwipeEllipses.AvailableSwipes.Cursor);

                MyEllipses.SetCountEllipses(swipes.Count, swipes);

                MyEllipses.SetActiveIndex(startWithPerturbationView ? 1 : 0);

                SetEllipses();

                // A bicycle quick start shows the gear in the middle display, so it can be tapped
                // to change gear.
                if (OptionsManagement.IsBicycleErgometer && BasicControl.GetInstance.CurrentProfile != null && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.QuickStart)
                {
                    ChangeableMiddle.CurrentParameter = ChangeableDisplay.ChangeableDisplayParameter.Gear;
                }
            }

            if (BasicControl.GetInstance.CurrentProfile != null && BasicControl.GetInstance.CurrentMode == ProfileMode.Profile && !BasicControl.GetInstance.IsInCoolDown && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.Perturbation && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.BikeIso && BasicControl.GetInstance.CurrentProfile != Control.Bicycle.BEStandardProfiles.Instance.PWCTest.MyProfile && !BasicControl.GetInstance.CurrentProfile.IsDistanceProfile && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.Fitkids)
            {
                MyProfileButtons.SetPossible(true);
                RMControl_ProfileStepChanged(this, new EventArgs());
            }
            else
            {
                MyProfileButtons.SetPossible(false);
            }

            // Clearing happens last, so any popup added by the steps above is also removed when
            // the profile stops.
            if (e.NewState == Control.ProfileState.Stopped)
                Popups.Children.Clear();
        }

        /// <summary>
        /// Mirrors the upcoming-step countdown. Zero seconds removes the popup, and a positive
        /// value adds it if missing, except for heart-rate steps, which only get their values
        /// updated.
        /// </summary>
        private void RMControl_StepWillBeChanged(object sender, ProfileStepWillChangedEventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { RMControl_StepWillBeChanged(null, e); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            if (e.Seconds == 0 && Popups.Children.Contains(MyCountDownNewStep))
            {
                Popups.Children.Remove(MyCountDownNewStep);
                // Values are still pushed after removal, so the popup holds the final step data if
                // it is shown again.
                MyCountDownNewStep.SetValuesToShow(e.Seconds, e.NewStep, e.StepIndex, true);
            }
            else if (e.Seconds > 0 && !Popups.Children.Contains(MyCountDownNewStep))
            {
                MyCountDownNewStep.SetValuesToShow(e.Seconds, e.NewStep, e.StepIndex, true);
                if (!(e.NewStep is RMProfileStepHeartRate) && !(e.NewStep is Control.Bicycle.BEProfileStepHeartRate))
                    Popups.Children.Add(MyCountDownNewStep);
            }
            else
            {
                MyCountDownNewStep.SetValuesToShow(e.Seconds, e.NewStep, e.StepIndex, true);
            }


        }

        /// <summary>
        /// Three paths. Remote mode sends a clamped cooldown speed straight to RMControl. External
        /// mode refuses with a message. Locally, pending countdowns are cleared, the profile is
        /// frozen and a cooldown countdown is started.
        /// </summary>
        public void StartCooldown()
        {
            SpeedValue tempSpeed;
            if (Control.MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
            {
                tempSpeed = OptionsManagement.GetInstance.CoolDownSpeed.Copy();
                // Clamps the cooldown speed to the limit in the running direction. Forward it may
                // not exceed MaxSpeed, backward it may not fall below MinSpeed.
                if (OptionsManagement.GetInstance.RunningDirectionIsForward && tempSpeed > OptionsManagement.GetInstance.MaxSpeed)
                {
                    tempSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();
                }
                if (!OptionsManagement.GetInstance.RunningDirectionIsForward && tempSpeed < OptionsManagement.GetInstance.MinSpeed)
                {
                    tempSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();
                }

                RMControl.GetInstance.StartCoolDown(tempSpeed);
            }

            else if (RMControl.GetInstance.CurrentMode == ProfileMode.Extern)
            {
                ShowDebugPopup(this, new ServiceDebugView.DebugEventArgs(GuiHelper.GetString("NoCooldownInExternalMode")));
                return;
            }
            else
            {

                if (Popups.Children.Contains(MyCountDownSetTarget))
                {
                    Popups.Children.Remove(MyCountDownSetTarget);
                }

                if (Popups.Children.Contains(MyCountDownNewStep))
                {
                    Popups.Children.Remove(MyCountDownNewStep);
                }

                // A running new-step countdown is finished before the resets, so it does not
                // change the step during the cooldown.
                if(MyCountDownNewStep.MyCountdown != null)
                {
                    MyCountDownNewStep.MyCountdown.Done();
                }


                MyCountDownSetTarget.Reset();
                MyCountDownNewStep.Reset();
                MyCountDownCoolDown.Reset();

                // Freezing holds the profile during the cooldown countdown. The done handler
                // either starts the cooldown or unfreezes the profile on abort.
                if (BasicControl.GetInstance.CurrentMode != default(ProfileMode))
                {
                    BasicControl.GetInstance.FreezeProfile(false);
                }

                if (OptionsManagement.IsTreadmill || OptionsManagement.IsLadderErgometer)
                {
                    // A profile with its own cooldown step uses that step's speed, acceleration
                    // and elevation. The cast assumes it is a standard treadmill step.
                    BasicProfileStep stepAssigned = BasicControl.GetInstance.CurrentProfile.GetCooldownStep;

                    if (stepAssigned == null)
                    {
                        tempSpeed = OptionsManagement.GetInstance.CoolDownSpeed.Copy();
                        // For backward running a positive cooldown speed is negated and then
                        // clamped to the allowed range.
                        if (!OptionsManagement.GetInstance.RunningDirectionIsForward && tempSpeed.Value > 0)
                        {
                            tempSpeed.SetValue(tempSpeed.Value * -1);
                            if (tempSpeed.GetValueForCurrentUnit() < OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                            {
                                tempSpeed = OptionsManagement.GetInstance.MinSpeed;
                            }
                            if (tempSpeed.GetValueForCurrentUnit() > OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit())
                            {
                                tempSpeed = OptionsManagement.GetInstance.MaxSpeed;
                            }
                        }
                        // If the belt is already at or below the cooldown speed in the running
                        // direction, the cooldown uses 70% of the actual speed, so it still slows
                        // down. Example: 4 km/h actual with a 5 km/h option gives 2.8 km/h.
                        if ((OptionsManagement.GetInstance.RunningDirectionIsForward && Control.MSRInterface.GetInstance.ActualSpeed.GetValueForCurrentUnit() <= tempSpeed.GetValueForCurrentUnit()) || (!OptionsManagement.GetInstance.RunningDirectionIsForward && Control.MSRInterface.GetInstance.ActualSpeed.GetValueForCurrentUnit() >= tempSpeed.GetValueForCurrentUnit()))
                        {
                            tempSpeed = new SpeedValue(Control.MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.kmh) * 0.7, SpeedValue.UnitType.kmh);
                            if (OptionsManagement.GetInstance.RunningDirectionIsForward && tempSpeed > OptionsManagement.GetInstance.MaxSpeed)
                            {
                                tempSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();
                            }
                            if (!OptionsManagement.GetInstance.RunningDirectionIsForward && tempSpeed < OptionsManagement.GetInstance.MinSpeed)
                            {
                                tempSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();
                            }
                        }

                        LogicCountdown startInCount = new LogicCountdown(LogicCountdown.CountdownType.CooldownIn,
                                false,
                                6,
                                null,
                                "Cool Down in...",
                                0,
                                "s",
                                tempSpeed, ((OptionAcceleration)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248, typeof(OptionAcceleration))).Value,
                                null, null, null, null, null, false);
                        MyCountDownCoolDown.SetCountdown(startInCount, true);
                    }
                    else
                    {
                        RMProfileStepStandard step = (RMProfileStepStandard)stepAssigned;
                        LogicCountdown startInCount = new LogicCountdown(LogicCountdown.CountdownType.CooldownIn,
                                false,
                                6,
                                null,
                                "Cool Down in...",
                                0,
                                "s",
                                step.SpeedValue, step.AccelerationSpeedValue, step.ElevationValue,
                                null, null, null, null, false);
                        MyCountDownCoolDown.SetCountdown(startInCount, true);
                    }
                }
                else
                {
                    // For bicycle-type devices the cooldown power is the option value. If the
                    // actual power is lower, it becomes 70% of the actual power, for example 80 W
                    // actual with a 100 W option gives 56 W.
                    PowerValue temp = OptionsManagement.GetInstance.BECoolDownPower.Copy();
                    if (Control.Bicycle.HBSInterface.Instance.ActualPower < temp)
                    {
                        temp.SetValue(Control.Bicycle.HBSInterface.Instance.ActualPower.GetValue(PowerValue.PowerUnitEnum.W) * 0.7, PowerValue.PowerUnitEnum.W);
                    }
                    LogicCountdown startInCount = new LogicCountdown(LogicCountdown.CountdownType.CooldownIn,
                        false,
                        6,
                        null,
                        "Cool Down in...",
                        0,
                        "s",
                        null, null, null, temp, null, null, "W", false);
                    MyCountDownCoolDown.SetCountdown(startInCount, true);
                }
            }
        }

        /// <summary>
        /// Applies the choice only on OK, and only to the display that opened the selector. The
        /// perturbation view takes hits again either way.
        /// </summary>
        private void MySelectParameter_SelectionDone(object sender, SelectParameterEventArgs e)
        {
            if (e.Ok)
            {
                currentSelectParameter.CurrentParameter = e.NewParameter;
            }
            Popups.Children.Remove(MySelectParameter);
            if (MyPerturbation != null)
            {
                MyPerturbation.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Closes any open numeric input, because the selector replaces it, remembers the sender
        /// and blocks until DoShowSelectNewParameter has run on the Dispatcher.
        /// </summary>
        private void Changeable_ShowSelectNewParameter(object sender, EventArgs e)
        {
            if (Popups.Children.Contains(MyInputNewTargetParameter.MyInputNewDoubleValue))
                Popups.Children.Remove(MyInputNewTargetParameter.MyInputNewDoubleValue);

            currentSelectParameter = (ChangeableDisplay)sender;
            Dispatcher.InvokeAsync(DoShowSelectNewParameter, System.Windows.Threading.DispatcherPriority.Normal).Wait();
        }

        /// <summary>
        /// Opens the selector on the display's current parameter and blocks hits to the
        /// perturbation view while it is shown. It also arms the flag that swallows the Release of
        /// the current touch.
        /// </summary>
        private void DoShowSelectNewParameter()
        {
            MySelectParameter.Init(currentSelectParameter.CurrentParameter);
            if (MyPerturbation != null)
            {
                MyPerturbation.IsHitTestVisible = false;
            }
            Popups.Children.Add(MySelectParameter);
            awaitReleaseAfterShowSelectNewParameter = true;
        }

        /// <summary>
        /// Handles hardware keys. Releasing Pause freezes the profile unless it is already frozen
        /// at zero speed. Releasing Start unfreezes it, with the flag matching the kind of freeze.
        /// Releasing Stop goes to a visible countdown. Pressing Stop pauses the profile at once.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            foreach (var changedKey in er.ChangedKeys)
            {
                if (!changedKey.IsDown)
                {
                    // With the cooldown popup open, Start is forwarded to it. The same key can
                    // still unfreeze the profile in the branches below.
                    if (changedKey.Key == KeyboardKey.Start && Popups.Children.Contains(MyCountDownCoolDown))
                    {
                        MyCountDownCoolDown.ExternalKeysChanged(er);
                    }
                    if (changedKey.Key == KeyboardKey.Pause)
                    {
                        if (BasicControl.GetInstance.CurrentProfileState != ProfileState.FrozenNullSpeed)
                        {
                            BasicControl.GetInstance.FreezeProfile(true);
                        }
                    }
                    else if (changedKey.Key == KeyboardKey.Start && BasicControl.GetInstance.CurrentProfileState == ProfileState.FrozenNullSpeed)
                    {
                        BasicControl.GetInstance.UnFreezeProfile(true);
                    }
                    else if (changedKey.Key == KeyboardKey.Start && BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen)
                    {
                        BasicControl.GetInstance.UnFreezeProfile(false);
                    }
                    else if (changedKey.Key == KeyboardKey.Stop)
                    {
                        if (MyCountDownCoolDown.Visibility == Visibility.Visible)
                        {
                            MyCountDownCoolDown.ExternalKeysChanged(er);
                        }
                        if (MyCountDownSetTarget.Visibility == Visibility.Visible)
                        {
                            MyCountDownSetTarget.ExternalKeysChanged(er);
                        }
                    }
                }
                else
                {
                    if (changedKey.Key == KeyboardKey.Stop)
                    {
                        BasicControl.GetInstance.PauseProfile();
                    }
                }
            }


        }

        /// <summary>
        /// Gives a touch press to the topmost fitting target. The preset editor comes first
        /// whenever it is open, then the last popup in Popups, then grid overlays, the remote
        /// popup, the ellipses, the right-panel controls and the chart. The changeable displays are
        /// checked afterwards as well.
        /// </summary>
        public void Press(Point p)
        {
            if (MyCountDownCoolDown.IsVisible || MyCountDownSetTarget.IsVisible || MyCountDownNewStep.IsVisible || Popups.Children.Count > 0)
            {
                if (Popups.Children.Contains(MyInputNewPreset))
                {
                    if (GuiHelper.IsPointInControl(p, MyInputNewPreset))
                    {
                        MyInputNewPreset.Press(p);
                        return;
                    }
                }
            }

            // A new press means the release that opened the selector has passed, so the swallow
            // flag is dropped.
            if (awaitReleaseAfterShowSelectNewParameter)
            {
                awaitReleaseAfterShowSelectNewParameter = false;
            }

            // LastOrDefault is the topmost popup. A popup only gets the press when it is on top
            // and under the point, so covered popups ignore touches.
            if (Popups.Children.LastOrDefault() == MyPerturbationWarning && GuiHelper.IsPointInControl(p, MyPerturbationWarning))
            {
                MyPerturbationWarning.Press(p);
                return;
            }

            else if (Popups.Children.LastOrDefault() == MyEnterLockPinCode && GuiHelper.IsPointInControl(p, MyEnterLockPinCode))
            {
                MyEnterLockPinCode.Press(p);
                return;
            }

            else if (Popups.Children.LastOrDefault() == MyCountDownCoolDown && GuiHelper.IsPointInControl(p, MyCountDownCoolDown))
            {
                MyCountDownCoolDown.Press(p);
                return;
            }

            else if (Popups.Children.LastOrDefault() == MyCountDownSetTarget && GuiHelper.IsPointInControl(p, MyCountDownSetTarget))
            {
                MyCountDownSetTarget.Press(p);
                return;
            }
            else if (Popups.Children.LastOrDefault() == MyInputNewTargetParameter.MyInputNewDoubleValue && GuiHelper.IsPointInControl(p, MyInputNewTargetParameter.MyInputNewDoubleValue))
            {
                MyInputNewTargetParameter.MyInputNewDoubleValue.Press(p);
                return;
            }
            else if (Popups.Children.LastOrDefault() == MySelectParameter && GuiHelper.IsPointInControl(p, MySelectParameter))
            {
                MySelectParameter.Press(p);
                return;
            }
            else if (Popups.Children.LastOrDefault() == MyCountDownNewStep && GuiHelper.IsPointInControl(p, MyCountDownNewStep))
            {
                MyCountDownNewStep.Press(p);
                return;
            }
            else if (MyGrid.Children.Contains(MyBorgHorizontal) && GuiHelper.IsPointInControl(p, MyBorgHorizontal))
            {
                MyBorgHorizontal.Press(p);
                return;
            }
            else if (MyGrid.Children.Contains(MyPositionControlSettings) && GuiHelper.IsPointInControl(p, MyPositionControlSettings))
            {
                MyPositionControlSettings.Press(p);
                return;
            }
            else if (MyExtRemotePopup.Visibility == Visibility && GuiHelper.IsPointInControl(p, MyExtRemotePopup))
            {
                MyExtRemotePopup.Press(p);
                return;
            }
            else if (GuiHelper.IsPointInControl(p, MyEllipses))
            {
                MyEllipses.Press(p);
                return;
            }
            else if ((StackRight.Children.Contains(MyPerturbation)) && GuiHelper.IsPointInControl(p, MyPerturbation))
            {
                MyPerturbation.Press(p);
                return;
            }
            else if ((MyGrid.Children.Contains(MyCognitive) || StackRight.Children.Contains(MyCognitive)) && GuiHelper.IsPointInControl(p, MyCognitive))
            {
                MyCognitive.Press(p);
                return;
            }
            else if (StackRight.Children.Contains(MyPositionControl) && GuiHelper.IsPointInControl(p, MyPositionControl))
            {
                MyPositionControl.Press(p);
                return;
            }
            else if (StackRight.Children.Contains(MyBorg) && GuiHelper.IsPointInControl(p, MyBorg))
            {
                MyBorg.Press(p);
                return;
            }
            else if (StackRight.Children.Contains(MyCurserInfo) && GuiHelper.IsPointInControl(p, MyCurserInfo))
            {
                MyCurserInfo.Press(p);
                return;
            }
            else if (GuiHelper.IsPointInControl(p, MyChart))
            {
                MyChart.Press(p);
            }

            // The displays receive their own origin in this control's coordinates rather than the
            // touch point. They are reached unless an earlier branch returned, and the chart
            // branch does not return.
            var pRelative = ChangeableLeft.TransformToVisual(this).Transform(new Point(0, 0));
            if (GuiHelper.IsPointInControl(p, ChangeableLeft))
            {
                ChangeableLeft.Press(pRelative);
            }

            pRelative = ChangeableMiddle.TransformToVisual(this).Transform(new Point(0, 0));
            if (GuiHelper.IsPointInControl(p, ChangeableMiddle))
            {
                ChangeableMiddle.Press(pRelative);
            }

            pRelative = ChangeableRight.TransformToVisual(this).Transform(new Point(0, 0));
            if (GuiHelper.IsPointInControl(p, ChangeableRight))
            {
                ChangeableRight.Press(pRelative);
            }
        }

        /// <summary>
        /// Finishes a touch. A pending swipe takes the whole release, and so does the release of
        /// the touch that opened the selector. After that the service view, the next-step banner,
        /// or the chain of popups and panels is tried, and the displays and profile buttons are
        /// tested last.
        /// </summary>
        public void Release(Point p)
        {
            if (DoSwipe != SwipeAction.None)
            {
                DoControlSwipe(DoSwipe);
                DoSwipe = SwipeAction.None;
                StartPoint = new Point(0, 0);
                return;
            }

            StartPoint = new Point(0, 0);

            if (awaitReleaseAfterShowSelectNewParameter)
            {
                awaitReleaseAfterShowSelectNewParameter = false;
                return;
            }
            else if (ServiceView.IsVisible && GuiHelper.IsPointInControl(p, ServiceView))
            {
                ServiceView.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, MyStartNextStep) && MyStartNextStep.Visibility == Visibility.Visible)
            {
                MyStartNextStep.Release(p);
            }
            else
            {
                // The preset editor gets the release before any other popup, as it does in Press.
                if (Popups.Children.Contains(MyInputNewPreset))
                {
                    if (GuiHelper.IsPointInControl(p, MyInputNewPreset))
                    {
                        MyInputNewPreset.Release(p);
                        return;
                    }
                }
                if (MyGrid.Children.Contains(MyBorgHorizontal) && GuiHelper.IsPointInControl(p, MyBorgHorizontal))
                {
                    MyBorgHorizontal.Release(p);
                    return;
                }
                else if (GuiHelper.IsPointInControl(p, MyStartNextStep) && MyStartNextStep.Visibility == Visibility.Visible)
                {
                    MyStartNextStep.Release(p);
                }
                else if (Popups.Children.LastOrDefault() == MyEnterLockPinCode && GuiHelper.IsPointInControl(p, MyEnterLockPinCode))
                {
                    MyEnterLockPinCode.Release(p);
                    return;
                }
                else if (Popups.Children.LastOrDefault() == MyPerturbationWarning && GuiHelper.IsPointInControl(p, MyPerturbationWarning))
                {
                    MyPerturbationWarning.Release(p);
                    return;
                }
                else if (Popups.Children.LastOrDefault() == MyCountDownCoolDown && GuiHelper.IsPointInControl(p, MyCountDownCoolDown))
                {
                    MyCountDownCoolDown.Release(p);
                    return;
                }
                else if (Popups.Children.LastOrDefault() == MyCountDownSetTarget && GuiHelper.IsPointInControl(p, MyCountDownSetTarget))
                {
                    MyCountDownSetTarget.Release(p);
                    return;
                }
                else if (Popups.Children.LastOrDefault() == MyInputNewTargetParameter.MyInputNewDoubleValue && GuiHelper.IsPointInControl(p, MyInputNewTargetParameter.MyInputNewDoubleValue))
                {
                    MyInputNewTargetParameter.MyInputNewDoubleValue.Release(p);
                    return;
                }
                else if (Popups.Children.LastOrDefault() == MySelectParameter && GuiHelper.IsPointInControl(p, MySelectParameter))
                {
                    MySelectParameter.Release(p);
                    return;
                }
                else if (Popups.Children.LastOrDefault() == MyCountDownNewStep && GuiHelper.IsPointInControl(p, MyCountDownNewStep))
                {
                    MyCountDownNewStep.Release(p);
                    return;
                }
                else if (MyExtRemotePopup.Visibility == Visibility && GuiHelper.IsPointInControl(p, MyExtRemotePopup))
                {
                    MyExtRemotePopup.Release(p);
                    return;
                }
                else if (MyGrid.Children.Contains(MyPositionControlSettings) && GuiHelper.IsPointInControl(p, MyPositionControlSettings))
                {
                    MyPositionControlSettings.Release(p);
                    return;
                }
                else if (StackRight.Children.Contains(MyPositionControl) && GuiHelper.IsPointInControl(p, MyPositionControl))
                {
                    MyPositionControl.Release(p);
                    return;
                }
                else if ((MyGrid.Children.Contains(MyCognitive) || StackRight.Children.Contains(MyCognitive)) && GuiHelper.IsPointInControl(p, MyCognitive))
                {
                    MyCognitive.Release(p);
                    return;
                }
                else if (StackRight.Children.Contains(MyBorg) && GuiHelper.IsPointInControl(p, MyBorg))
                {
                    MyBorg.Release(p);
                    return;
                }
                else if (GuiHelper.IsPointInControl(p, MyEllipses) && MyEllipses.Visibility == Visibility.Visible)
                {
                    MyEllipses.Release(p);
                    return;
                }
                else if (StackRight.Children.Contains(MyPerturbation) && GuiHelper.IsPointInControl(p, MyPerturbation))
                {
                    MyPerturbation.Release(p);
                    return;
                }
                else if (StackRight.Children.Contains(MySpeedPresets) && GuiHelper.IsPointInControl(p, MySpeedPresets))
                {
                    MySpeedPresets.Release(p);
                    return;
                }
                else if (StackRight.Children.Contains(MyCurserInfo) && GuiHelper.IsPointInControl(p, MyCurserInfo))
                {
                    MyCurserInfo.Release(p);
                    return;
                }
                else if (GuiHelper.IsPointInControl(p, MyChart))
                {
                    MyChart.Release(p);
                }
            }
            // As in Press, each display gets its own origin in this control's coordinates and
            // decides from that how to handle the release.
            var pRelative = ChangeableLeft.TransformToVisual(this).Transform(new Point(0, 0));
            if (GuiHelper.IsPointInControl(p, ChangeableLeft))
            {
                ChangeableLeft.Release(pRelative);
            }

            pRelative = ChangeableMiddle.TransformToVisual(this).Transform(new Point(0, 0));
            if (GuiHelper.IsPointInControl(p, ChangeableMiddle))
            {
                ChangeableMiddle.Release(pRelative);
            }

            pRelative = ChangeableRight.TransformToVisual(this).Transform(new Point(0, 0));
            if (GuiHelper.IsPointInControl(p, ChangeableRight))
            {
                ChangeableRight.Release(pRelative);
            }

            // The profile buttons are only tried when visible. SetEllipses decides whether they
            // sit in the right stack.
            if (MyProfileButtons.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, MyProfileButtons))
            {
                MyProfileButtons.Release(p);
            }
        }

        /// <summary>
        /// Rebuilds the language-dependent parts. The chart, the Poincare plot and the displays are
        /// detached and re-added, display handlers are re-attached, the left parameter is restored
        /// and the current profile state is replayed.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.MyChangeStack.Children.Clear();

            if (GridChart.Children.Contains(MyChart))
                GridChart.Children.Remove(MyChart);


            bool poincareAdded = false;
            if (StackRight.Children.Contains(MyPoincare))
            {
                StackRight.Children.Remove(MyPoincare);
                poincareAdded = true;
            }

            // Keeps the left display's parameter so it can be set again after the displays are
            // re-stacked.
            var valueToRestore = ChangeableLeft.CurrentParameter;

            // Removing before re-adding keeps a single subscription per display across repeated
            // language changes.
            ChangeableLeft.ShowSelectNewParameter -= new EventHandler<EventArgs>(Changeable_ShowSelectNewParameter);
            ChangeableMiddle.ShowSelectNewParameter -= new EventHandler<EventArgs>(Changeable_ShowSelectNewParameter);
            ChangeableRight.ShowSelectNewParameter -= new EventHandler<EventArgs>(Changeable_ShowSelectNewParameter);

            ChangeableLeft.ShowSetNewTargetParameter -= new EventHandler<EventArgs>(Changeable_ShowSetNewTargetParameter);
            ChangeableMiddle.ShowSetNewTargetParameter -= new EventHandler<EventArgs>(Changeable_ShowSetNewTargetParameter);
            ChangeableRight.ShowSetNewTargetParameter -= new EventHandler<EventArgs>(Changeable_ShowSetNewTargetParameter);

            // _contentLoaded is the generated flag that guards InitializeComponent. Clearing it
            // lets the XAML load again on a later InitializeComponent call.
            _contentLoaded = false;
            MyCountDownNewStep.HideCountdown += new EventHandler(MyCountDownNewStep_HideCountdown);
            // The chart goes back only if it has no parent. It was removed above, so this
            // re-inserts it at the bottom of GridChart.
            if (MyChart.Parent == null)
                GridChart.Children.Insert(0, MyChart);
            if (poincareAdded)
                StackRight.Children.Insert(0, MyPoincare);

            MyChangeStack.Children.Add(ChangeableLeft);
            MyChangeStack.Children.Add(ChangeableMiddle);
            MyChangeStack.Children.Add(ChangeableRight);

            ChangeableLeft.ShowSelectNewParameter += new EventHandler<EventArgs>(Changeable_ShowSelectNewParameter);
            ChangeableMiddle.ShowSelectNewParameter += new EventHandler<EventArgs>(Changeable_ShowSelectNewParameter);
            ChangeableRight.ShowSelectNewParameter += new EventHandler<EventArgs>(Changeable_ShowSelectNewParameter);


            ChangeableLeft.ShowSetNewTargetParameter += new EventHandler<EventArgs>(Changeable_ShowSetNewTargetParameter);
            ChangeableMiddle.ShowSetNewTargetParameter += new EventHandler<EventArgs>(Changeable_ShowSetNewTargetParameter);
            ChangeableRight.ShowSetNewTargetParameter += new EventHandler<EventArgs>(Changeable_ShowSetNewTargetParameter);


            MySelectParameter.SelectionDone += new EventHandler<SelectParameterEventArgs>(MySelectParameter_SelectionDone);
            ChangeableLeft.CurrentParameter = valueToRestore;
            // Replays the current state with the old and new state equal and ProfileChanged false.
            // The swipe pages are therefore not rebuilt, but a stopped profile still resets the
            // chart and clears the popups.
            BasicControl_CurrentProfileStateChanged(this, new ProfileStateChangedEventArgs(BasicControl.GetInstance.CurrentProfileState, BasicControl.GetInstance.CurrentProfileState, false));
            MyProfileButtons.SetPauseText();
        }

        /// <summary>
        /// The new-step popup asks to hide itself, and it is removed if it is still in Popups.
        /// </summary>
        private void MyCountDownNewStep_HideCountdown(object sender, EventArgs e)
        {
            if (Popups.Children.Contains(MyCountDownNewStep))
                Popups.Children.Remove(MyCountDownNewStep);
        }

        public void Reset()
        {
            Reset(true);
        }

        /// <summary>
        /// Returns the screen toward its idle layout. It always shrinks the cognitive view and
        /// refreshes the step state. With complete set, it also clears the chart, the displays, the
        /// popups, the position settings and the Poincare plot.
        /// </summary>
        public void Reset(bool complete)
        {
            // Reposts itself from other threads, so callers may reset the screen from control
            // code.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { Reset(complete); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            if (MyGrid.Children.Contains(MyCognitive))
            {
                MyGrid.Children.Remove(MyCognitive);
                StackRight.Children.Add(MyCognitive);
                MyCognitive.HorizontalAlignment = HorizontalAlignment.Center;
                MyCognitive.VerticalAlignment = VerticalAlignment.Center;
                MyCognitive.Margin = new Thickness(0, 0, 0, 0);
                MyCognitive.Width = 393;
                MyCognitive.SetSize(false);
                MyCognitive.Height = 393;
            }

            // Hides and resets the next-step banner even when the reset is not complete.
            RMControl_ProfileStepChanged(this, new EventArgs());
            if (complete)
            {
                MyStartNextStep.Visibility = Visibility.Hidden;
                MyStartNextStep.Reset();
                MyChart.Reset();

                ChangeableLeft.Reset();
                ChangeableMiddle.Reset();
                ChangeableRight.Reset();
                if (MyGrid.Children.Contains(MyPositionControlSettings))
                    MyGrid.Children.Remove(MyPositionControlSettings);
                Popups.Children.Clear();

                MyPoincare.Reset();
            }
        }

        /// <summary>
        /// Disposes only the countdown popups and the three displays. The other child controls are
        /// not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (MyCountDownNewStep != null)
            {
                MyCountDownNewStep.Dispose();
            }
            if (MyCountDownSetTarget != null)
            {
                MyCountDownSetTarget.Dispose();
            }
            if (MyCountDownCoolDown != null)
            {
                MyCountDownCoolDown.Dispose();
            }
            if (ChangeableLeft != null)
            {
                ChangeableLeft.Dispose();
            }
            if (ChangeableMiddle != null)
            {
                ChangeableMiddle.Dispose();
            }
            if (ChangeableRight != null)
            {
                ChangeableRight.Dispose();
            }
        }

        /// <summary>
        /// Keyboard keys go to the pin popup when it is on top. The numeric input takes them when
        /// it is on top, or otherwise the perturbation view if perturbation is allowed. Left and
        /// right arrows also move the chart cursor while the cursor page is shown.
        /// </summary>
        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
            if (Popups.Children.Count > 0 && Popups.Children[Popups.Children.Count - 1] == MyEnterLockPinCode)
            {
                MyEnterLockPinCode.KeyboardInput(key);
            }

            if (Popups.Children.Count > 0 && Popups.Children[Popups.Children.Count - 1] == MyInputNewTargetParameter.MyInputNewDoubleValue)
            {
                MyInputNewTargetParameter.MyInputNewDoubleValue.KeyboardInput(key);
            }
            else if (Perturbation.Instance.GetPerturbationState() == Perturbation.PerturbationStateEnum.Allowed)
            {
                MyPerturbation.KeyboardInput(key);
            }

            if (StackRight.Children.Contains(MyCurserInfo))
            {
                if (key == System.Windows.Input.Key.Right || key == System.Windows.Input.Key.Left)
                    MyCurserInfo.KeyboardInput(key);
            }


        }

        /// <summary>
        /// Moves the chart cursor while the mouse is over the chart and disables it as soon as the
        /// mouse leaves.
        /// </summary>
        public void MouseForCursor(Point p)
        {
            if (GuiHelper.IsPointInControl(p, MyChart))
            {
                MyChart.CursorMove(p);
                return;
            }

            MyChart.DisableCursor();

        }

        /// <summary>
        /// Returns false, so a back request does not leave the run screen through this dialog.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }

        /// <summary>
        /// The touch start point. Release resets it to the origin after each touch.
        /// </summary>
        private Point StartPoint
        {
            get
            {
                return MyStartPoint;
            }
            set
            {
                MyStartPoint = value;
            }
        }
    }
}
