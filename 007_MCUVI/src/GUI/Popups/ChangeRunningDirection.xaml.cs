/*
 * Runs the popup that switches the treadmill between forward and backward running. Choices are
 * taken on touch release and are refused while the belt is moving; the speed handlers track this
 * through TreadmillIsStopped and show it with the WaitForHold panel. When the active interface is
 * an MSRMCU5, the change runs on a background task behind the WaitForKeySwitch panel, and the user
 * can abort it. On other interfaces the choice is stored at once. On success the direction is
 * saved to the options and Done is raised, while Reset redraws the direction icons from the stored
 * setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;
using System.Windows.Threading;
using System.Threading.Tasks;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic for ChangeRunningDirection.xaml
    /// </summary>
    public partial class ChangeRunningDirection : UserControl, IGuiDialog
    {
        #region public events
        /// <summary>
        /// Raised once a new running direction has been stored and saved; a change whose MCU5 call
        /// returns false does not raise it.
        /// </summary>
        public event EventHandler<EventArgs> Done;
        #endregion
        #region Private fields
        /// <summary>
        /// Starts false, so only an assignment of true can be the first to touch WaitForHold.
        /// </summary>
        private bool MyTreadmillIsStopped;
        /// <summary>
        /// Setting it shows WaitForHold while the treadmill moves and hides it once stopped. The
        /// panel is only touched when the value changes. A set from a non-UI thread is queued to
        /// the dispatcher, because WPF elements may only be changed on their own thread.
        /// </summary>
        private bool TreadmillIsStopped
        {
            get
            {
                return MyTreadmillIsStopped;
            }
            set
            {
                if (MyTreadmillIsStopped != value)
                {
                    MyTreadmillIsStopped = value;
                    if (this.Dispatcher.Thread != Thread.CurrentThread)
                    {
                        this.Dispatcher.InvokeAsync(() =>
                        {
                            this.WaitForHold.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                        }, DispatcherPriority.Normal);
                    }
                    else
                    {
                        this.WaitForHold.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                    }
                }
            }
        }
        #endregion
        #region Construction and Destruction
        public ChangeRunningDirection()
        {
            InitializeComponent();
            HandleLanguageChanged(this, new EventArgs());
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Set directly because the backing field starts false: while the treadmill is moving,
            // the assignment below changes nothing, so the setter would not update the panel.
            WaitForHold.Visibility = (MSRInterface.GetInstance.ActualSpeed.Value != 0 || MSRInterface.GetInstance.TargetSpeed.Value != 0) ? Visibility.Visible : Visibility.Collapsed;
            this.TreadmillIsStopped = (MSRInterface.GetInstance.ActualSpeed.Value == 0 && MSRInterface.GetInstance.TargetSpeed.Value == 0);
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // Passing the current instance as both old and new removes any earlier speed handlers
            // and then attaches them to the active interface.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));
        }
        /// <summary>
        /// Moves the speed subscriptions from the replaced interface to the new one, so the stopped
        /// state keeps following whichever interface is active.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            e.OldInstance.ActualSpeedChanged -= GetInstance_ActualSpeedChanged;
            e.OldInstance.TargetSpeedChanged -= GetInstance_TargetSpeedChanged;
            e.NewInstance.ActualSpeedChanged += GetInstance_ActualSpeedChanged;
            e.NewInstance.TargetSpeedChanged += GetInstance_TargetSpeedChanged;
        }

        /// <summary>
        /// Both speed handlers use the same test: the treadmill counts as stopped only when actual
        /// and target speed are both zero, so actual 0 with target 3 still counts as moving.
        /// </summary>
        private void GetInstance_TargetSpeedChanged(object sender, SpeedValueEventArgs e)
        {
            this.TreadmillIsStopped = (MSRInterface.GetInstance.ActualSpeed.Value == 0 && MSRInterface.GetInstance.TargetSpeed.Value == 0);
        }

        private void GetInstance_ActualSpeedChanged(object sender, SpeedValueEventArgs e)
        {
            this.TreadmillIsStopped = (MSRInterface.GetInstance.ActualSpeed.Value == 0 && MSRInterface.GetInstance.TargetSpeed.Value == 0);
        }

        #endregion
        #region Event definitions
        /// <summary>
        /// Reloads every visible label from the string table; called once at construction and again
        /// on each language change.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.HeaderText.Text = GuiHelper.GetString("RunningDirection");
            this.TForwards.Text = GuiHelper.GetString("Forward");
            this.TBackwards.Text = GuiHelper.GetString("Backwards");
            this.ChooseDirection.Text = GuiHelper.GetString("ChooseDirection");
            this.DirectionCharacterForward.Text = GuiHelper.GetString("DirectionCharacterForward");
            this.TextWaitForHold.Text = GuiHelper.GetString("TextWaitForHold");
            this.TextWaitForKeySwitch.Text = GuiHelper.GetString("TextWaitForKeySwitch");
            this.TextAbort.Text = GuiHelper.GetString("Abort");
            this.PinchPoints.Text = GuiHelper.GetString("BewarePinch");
            this.ObserveBelt.Text = GuiHelper.GetString("ObserveBelt");
            this.BeltTensionInfo.Text = GuiHelper.GetString("BeltTensionInfo");
        }
        #endregion
        #region public functions and interfaces
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }
        /// <summary>
        /// Presses are ignored; every action in this dialog fires on Release.
        /// </summary>
        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // While the belt tension info is open it captures all input: only its OK button
            // reacts, and it just closes the info.
            if (this.TensionInfoGrid.Visibility == Visibility.Visible)
            {
                if (GuiHelper.IsPointInControl(p, this.OK, false))
                {
                    this.TensionInfoGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Abort only counts while the key switch wait is visible; it sets the MCU5 abort
                // flag for the change still running on the background task.
                if (GuiHelper.IsPointInControl(p, this.AbortKeySwitchWait, false) && this.WaitForKeySwitch.Visibility == Visibility.Visible)
                {
                    MSRMCU5.Instance.AbortRDChange = true;
                    return;
                }

                if (GuiHelper.IsPointInControl(p, this.bInfo, false))
                {
                    this.TensionInfoGrid.Visibility = Visibility.Visible;
                    return;
                }

                // A direction can only be chosen while the treadmill is stopped and no key switch
                // wait is showing, which also keeps a second change from starting while one runs.
                if (GuiHelper.IsPointInControl(p, this.bForward, false) && this.WaitForHold.Visibility == Visibility.Collapsed && this.WaitForKeySwitch.Visibility == Visibility.Collapsed)
                {
                    if (MSRInterface.GetInstance is MSRMCU5)
                    {
                        // The abort flag is cleared before the change starts, so an abort left
                        // over from an earlier attempt cannot cancel this one.
                        MSRMCU5.Instance.AbortRDChange = false;
                        this.WaitForKeySwitch.Visibility = Visibility.Visible;
                        // The controller change runs on a pool thread, and its result is posted
                        // back through the dispatcher, since the panels and Done belong to the UI
                        // thread.
                        Task.Run(() => 
                        {
                            if (MSRMCU5.Instance.ChangeRunningDirection(true))
                            {
                                this.Dispatcher.InvokeAsync(() =>
                                {
                                    this.WaitForKeySwitch.Visibility = Visibility.Collapsed;
                                    // The option is stored and saved only after
                                    // ChangeRunningDirection returns true.
                                    OptionsManagement.GetInstance.RunningDirectionIsForward = true;
                                    OptionsManagement.GetInstance.Save(false);
                                    Done?.Invoke(this, new EventArgs());
                                }, DispatcherPriority.Normal);
                            }
                            else
                            {
                                // On a false result only the wait panel is hidden; the stored
                                // direction stays as it was and the dialog stays open.
                                this.Dispatcher.InvokeAsync(() =>
                                {
                                    this.WaitForKeySwitch.Visibility = Visibility.Collapsed;
                                }, DispatcherPriority.Normal);
                            }
                        });
                    }
                    else
                    {
                        // Interfaces other than MCU5 go through no controller call here, so the
                        // choice is stored and Done is raised at once on the UI thread.
                        OptionsManagement.GetInstance.RunningDirectionIsForward = true;
                        OptionsManagement.GetInstance.Save(false);
                        Done?.Invoke(this, new EventArgs());
                    }
                    return;
                }

                // Mirrors the forward branch with false as the direction.
                if (GuiHelper.IsPointInControl(p, this.bBackward, false) && this.WaitForHold.Visibility == Visibility.Collapsed && this.WaitForKeySwitch.Visibility == Visibility.Collapsed)
                {
                    if (MSRInterface.GetInstance is MSRMCU5)
                    {
                        MSRMCU5.Instance.AbortRDChange = false;
                        this.WaitForKeySwitch.Visibility = Visibility.Visible;
                        Task.Run(() => 
                        {
                            if (MSRMCU5.Instance.ChangeRunningDirection(false))
                            {
                                this.Dispatcher.InvokeAsync(() =>
                                {
                                    this.WaitForKeySwitch.Visibility = Visibility.Collapsed;
                                    OptionsManagement.GetInstance.RunningDirectionIsForward = false;
                                    OptionsManagement.GetInstance.Save(false);
                                    Done?.Invoke(this, new EventArgs());
                                }, DispatcherPriority.Normal);
                            }
                            else
                            {
                                this.Dispatcher.InvokeAsync(() =>
                                {
                                    this.WaitForKeySwitch.Visibility = Visibility.Collapsed;
                                }, DispatcherPriority.Normal);
                            }
                        });
                    }
                    else
                    {
                        OptionsManagement.GetInstance.RunningDirectionIsForward = false;
                        OptionsManagement.GetInstance.Save(false);
                        Done?.Invoke(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Returns the dialog to its opening state: tension info closed, stopped state read again
        /// from the active interface, key switch wait hidden.
        /// </summary>
        public void Reset()
        {
            this.TensionInfoGrid.Visibility = Visibility.Collapsed;
            this.TreadmillIsStopped = (MSRInterface.GetInstance.ActualSpeed.Value == 0 && MSRInterface.GetInstance.TargetSpeed.Value == 0);
            this.WaitForKeySwitch.Visibility = Visibility.Collapsed;

            // The stored direction picks the icon brushes: forward stored gives BWI on the back
            // icon and FWA on the forward icon, while backward stored gives BWA and FWI.
            if (OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                this.IconBack.Background = (ImageBrush)this.Resources["BWI"];
                this.IconForward.Background = (ImageBrush)this.Resources["FWA"];
            }
            else
            {
                this.IconBack.Background = (ImageBrush)this.Resources["BWA"];
                this.IconForward.Background = (ImageBrush)this.Resources["FWI"];
            }
        }
        #endregion
        #region private functions

        #endregion
        /// <summary>
        /// Keyboard input has no effect; both this method and the IGuiDialog version are empty.
        /// </summary>
        internal void KeyboardInput(Key key)
        {
        }

        void IGuiDialog.KeyboardInput(Key key, bool isDown)
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
