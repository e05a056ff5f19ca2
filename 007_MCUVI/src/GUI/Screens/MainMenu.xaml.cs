/*
 * Turns touch releases and the Start key into menu events for quick start, profile selection,
 * cardio, power and torque. The constructor subscribes to language, lock-option, service-key and
 * device-connection events, then calls each handler once so the screen starts in the current
 * state. SetDeviceType lays out five buttons for a bicycle ergometer or three otherwise, and
 * LockOption_ValueChanged then greys out and disables each button whose lock option is set.
 * Handlers that can fire off the UI thread post their work to the dispatcher before touching
 * controls.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;

using MCU_VI.GUI.Common;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Control;

namespace MCU_VI.GUI.Screens
{
    /// <summary>
    /// Interaction logic for MainMenu.xaml
    /// </summary>
    public sealed partial class MainMenu : UserControl, IGuiDialog
    {
        #region Events

        /// <summary>
        /// Raised by Release when the touch lands on an enabled button; QuickStart_Clicked is also
        /// raised by ExternalKeysChanged. Each raise first checks for null, so an event with no
        /// subscriber is skipped.
        /// </summary>
        public event EventHandler QuickStart_Clicked;
        public event EventHandler SelectProfile_Clicked;
        public event EventHandler Cardio_Clicked;
        public event EventHandler Power_Clicked;
        public event EventHandler Torque_Clicked;

        #endregion

        #region Constructor

        public MainMenu()
        {
            InitializeComponent();

            // The handler is also called directly right after subscribing, so the labels get their
            // text before the first language change.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());

            // All four RM lock options share one handler that re-reads every option, so it does
            // not matter which option fired.
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockCardio_203, typeof(OptionBool)).ValueChanged += new EventHandler(LockOption_ValueChanged);
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockQuickstart_204, typeof(OptionBool)).ValueChanged += new EventHandler(LockOption_ValueChanged);
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockTests_202, typeof(OptionBool)).ValueChanged += new EventHandler(LockOption_ValueChanged);
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockProfiles_201, typeof(OptionBool)).ValueChanged += new EventHandler(LockOption_ValueChanged);

            // Applies the current lock state once, before any option has changed.
            LockOption_ValueChanged(this, new EventArgs());

            
            // Static event; the handler shows or hides the safety switch grid from the service key
            // state.
            Logic.Service.Hydraulic.HydraulicManagement.ServiceKeyChanged += new EventHandler(HydraulicManagement_ServiceKeyChanged);

            Logic.Control.MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // A synthetic change with a null old instance makes the handler only subscribe to the
            // current instance; the handler dereferences NewInstance, so GetInstance must be
            // non-null here.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
            
            // Both branches subscribe to instance changes, but the handler is called at once only
            // when an instance exists, because it dereferences NewInstance.
            if (Logic.Control.Bicycle.HBSInterface.InstanceCreated)
            {
                Logic.Control.Bicycle.HBSInterface.ActiveInstanceChanged += HBSInterface_ActiveInstanceChanged;
                HBSInterface_ActiveInstanceChanged(this, new Logic.Control.Bicycle.HBSInterface.EventArgsInstanceChanged(null, Logic.Control.Bicycle.HBSInterface.GetInstance));
            }
            else
            {
                Logic.Control.Bicycle.HBSInterface.ActiveInstanceChanged += HBSInterface_ActiveInstanceChanged;
            }            

            // Runs after the lock handling, so in ergometer mode the power and torque lock options
            // get subscribed here.
            SetDeviceType();
        }

        /// <summary>
        /// Moves the connection subscription from the old instance to the new one, so only the
        /// active HBS instance reaches NewInstance_ConnectionChanged; MSR instances feed the same
        /// handler.
        /// </summary>
        private void HBSInterface_ActiveInstanceChanged(object sender, Logic.Control.Bicycle.HBSInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
                e.OldInstance.ConnectionChanged -= NewInstance_ConnectionChanged;
            e.NewInstance.ConnectionChanged += NewInstance_ConnectionChanged;
        }

        private void HydraulicManagement_ServiceKeyChanged(object sender, EventArgs e)
        {
            // BeginInvoke because the static event may fire off the UI thread; ServiceKeyActive is
            // read when the queued action runs, not when the event fired.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                GridBeastSafetySwitch.Visibility = Logic.Service.Hydraulic.HydraulicManagement.Instance.ServiceKeyActive ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
                e.OldInstance.ConnectionChanged -= NewInstance_ConnectionChanged;
            e.NewInstance.ConnectionChanged += NewInstance_ConnectionChanged;
        }

        private void NewInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // Connection changes re-run the layout only when IsParaControl is true; otherwise they
            // are ignored.
            if (OptionsManagement.GetInstance.IsParaControl())
            {
                Dispatcher.InvokeAsync(new System.Action(() =>
                {
                    SetDeviceType();
                }));                
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Positions and sizes every button, label and the quick start border for the current
        /// device type. In the ergometer branch five 200-wide buttons sit at left margins 0, 215,
        /// 429, 640 and 854, so the last one ends at 854 + 200 = 1054, the grid width. Each label
        /// sits about 113 to 115 units right of its button's margin.
        /// </summary>
        private void SetDeviceType()
        {
            if (OptionsManagement.IsBicycleErgometer)
            {
                // These two subscriptions hook the power and torque locks into the same handler as
                // the RM locks.
                OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.BE_LockPower_256, typeof(OptionBool)).ValueChanged += new EventHandler(LockOption_ValueChanged);
                OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.BE_LockTorque_257, typeof(OptionBool)).ValueChanged += new EventHandler(LockOption_ValueChanged);

                MainGrid.Background = (ImageBrush)this.Resources["Torqualizer"];
                MainGrid.Width = 1054;
                MainGrid.Height = 199;
                MainGrid.Margin = new Thickness(0, 284, 0, 0);
                // A chained assignment that gives all five buttons the same width of 200.
                bTorque.Width = bProfile.Width = bQuickstart.Width = bCardio.Width = bPower.Width = 200;
                bTorque.Margin = new Thickness(0, 0, 0, 0);
                bProfile.Margin = new Thickness(215, 0, 0, 0);
                bQuickstart.Margin = new Thickness(429, 0, 0, 0);
                bCardio.Margin = new Thickness(640, 0, 0, 0);
                bPower.Margin = new Thickness(854, 0, 0, 0);
                bTorque.Visibility = bPower.Visibility = Visibility.Visible;
                tTorque.Visibility = tPower.Visibility = Visibility.Visible;

                tTorque.Margin = new Thickness(113, 440, 0, 0);
                tTorque.Width = 199;
                tTorque.FontSize = 30;

                tProfile.Margin = new Thickness(328, 440, 0, 0);
                tProfile.Width = 200;
                tProfile.FontSize = 30;

                // The quick start label sits below the manual label in the same column (top 458
                // against 425), with a smaller font.
                tQuickStart.Margin = new Thickness(542, 458, 0, 0);
                tQuickStart.Width = 200;
                tQuickStart.FontSize = 20;

                tManual.Margin = new Thickness(542, 425, 0, 0);
                tManual.Width = 200;
                tManual.FontSize = 30;


                // The border uses the same left margin and width as bQuickstart, so it covers the
                // quick start column.
                BorderQuickstart.Margin = new Thickness(429, 0, 0, 0);
                BorderQuickstart.Width = 200;
                BorderQuickstart.Height = 200;
                BorderQuickstart.HorizontalAlignment = HorizontalAlignment.Left;

                tCardio.Margin = new Thickness(755, 440, 0, 0);
                tCardio.Width = 200;
                tCardio.FontSize = 30;

                tPower.Margin = new Thickness(968, 440, 0, 0);
                tPower.Width = 200;
                tPower.FontSize = 30;
            }
            else
            {
                // The three-button layout puts columns at 0, 315 and 628 in a 910-wide grid; the
                // labels sit 185 to 187 units to the right of these.
                MainGrid.Background = (ImageBrush)this.Resources["MainMenu"];
                MainGrid.Width = 910;
                MainGrid.Height = 273;
                MainGrid.Margin = new Thickness(0, 232, 0, 0);

                // Width 0 removes bPower's space, since Hidden alone still reserves layout space;
                // bTorque is hidden but keeps its width.
                bPower.Width = 0;
                bPower.Visibility = Visibility.Hidden;

                bProfile.Margin = new Thickness(0, 0, 0, 0);
                bQuickstart.Margin = new Thickness(315, 0, 0, 0);
                bCardio.Margin = new Thickness(628, 0, 0, 0);
                bTorque.Visibility = bPower.Visibility = Visibility.Hidden;
                tTorque.Visibility = tPower.Visibility = Visibility.Hidden;

                tProfile.Margin = new Thickness(185, 405, 0, 0);
                tProfile.Width = 280;
                tProfile.FontSize = 44;

                tQuickStart.Margin = new Thickness(501, 455, 0, 0);
                tQuickStart.Width = 280;
                tQuickStart.FontSize = 22;

                tManual.Margin = new Thickness(501, 405, 0, 0);
                tManual.Width = 280;
                tManual.FontSize = 40;


                BorderQuickstart.Margin = new Thickness(315, 0, 0, 0);
                BorderQuickstart.Width = 280;
                BorderQuickstart.Height = 273;
                BorderQuickstart.HorizontalAlignment = HorizontalAlignment.Left;

                tCardio.Margin = new Thickness(815, 405, 0, 0);
                tCardio.Width = 280;
                tCardio.FontSize = 44;
            }
        }

        /// <summary>
        /// Called from several threads: off the UI thread it re-posts itself with the same
        /// arguments and returns, and on the UI thread it re-reads every lock option and sets each
        /// button's look and IsEnabled. Release checks IsEnabled, so a locked button stops raising
        /// its event.
        /// </summary>
        private void LockOption_ValueChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(new System.Action(() =>
                    {
                        LockOption_ValueChanged(sender, e);
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            // Power and torque locks are applied only in ergometer mode, matching the layout where
            // those buttons are visible.
            if (OptionsManagement.IsBicycleErgometer)
            {
                if ((OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.BE_LockPower_256, typeof(OptionBool)) as OptionBool).Value)
                {
                    bPower.Background = (ImageBrush)this.Resources["InactivePower"];
                    // Alpha 80 of 255 dims the white text to about 31 percent opacity, marking the
                    // button as locked.
                    bPower.Foreground = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255));
                    bPower.IsEnabled = false;
                }
                else
                {
                    bPower.Background = new SolidColorBrush(Colors.Transparent);
                    bPower.Foreground = new SolidColorBrush(Colors.White);
                    bPower.IsEnabled = true;
                }
                if ((OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.BE_LockTorque_257, typeof(OptionBool)) as OptionBool).Value)
                {
                    bTorque.Background = (ImageBrush)this.Resources["InactivePower"];
                    bTorque.Foreground = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255));
                    bTorque.IsEnabled = false;
                }
                else
                {
                    bTorque.Background = new SolidColorBrush(Colors.Transparent);
                    bTorque.Foreground = new SolidColorBrush(Colors.White);
                    bTorque.IsEnabled = true;
                }
            }
            // For cardio the dimmed colour goes on the tCardio label rather than the button
            // foreground.
            if ((OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockCardio_203, typeof(OptionBool)) as OptionBool).Value)
            {
                bCardio.Background = (ImageBrush)this.Resources["InactiveCardio"];
                tCardio.Foreground = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255));
                bCardio.IsEnabled = false;
            }
            else
            {
                bCardio.Background = new SolidColorBrush(Colors.Transparent);
                tCardio.Foreground = new SolidColorBrush(Colors.White);
                bCardio.IsEnabled = true;
            }
            // Quick start uses grey text in both states, a lighter grey when locked and a darker
            // grey when unlocked, rather than white.
            if ((OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockQuickstart_204, typeof(OptionBool)) as OptionBool).Value)
            {
                bQuickstart.Background = (ImageBrush)this.Resources["InactiveQuickstart"];
                tQuickStart.Foreground = new SolidColorBrush(Color.FromArgb(255, 198, 211, 220));
                bQuickstart.IsEnabled = false;
            }
            else
            {
                bQuickstart.Background = new SolidColorBrush(Colors.Transparent);
                tQuickStart.Foreground = new SolidColorBrush(Color.FromArgb(255, 126, 127, 129));
                bQuickstart.IsEnabled = true;
            }
            // The profile button is disabled only when both the tests lock and the profiles lock
            // are true; for example, tests locked with profiles unlocked leaves it enabled.
            bool active = (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockTests_202, typeof(OptionBool)) as OptionBool).Value;
            bool locked = (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockProfiles_201, typeof(OptionBool)) as OptionBool).Value;
            if (active && locked)
            {
                bProfile.Background = (ImageBrush)this.Resources["InactiveProfile"];
                tProfile.Foreground = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255));
                bProfile.IsEnabled = false;
            }
            else
            {
                bProfile.Background = new SolidColorBrush(Colors.Transparent);
                tProfile.Foreground = new SolidColorBrush(Colors.White);
                bProfile.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sets every label from GuiHelper.GetString; Warning and HeartRateWarning share one
        /// string, and the heart rate text uses a bicycle version in ergometer mode. It touches
        /// controls directly, without going through the dispatcher.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            tProfile.Text = GuiHelper.GetString("ProfileAndTest");
            tQuickStart.Text = GuiHelper.GetString("Quickstart");
            tCardio.Text = GuiHelper.GetString("Cardio");
            Warning.Text = HeartRateWarning.Text = GuiHelper.GetString("HeartRateWarning");
            HeartRateWarningText.Text = OptionsManagement.IsBicycleErgometer ? GuiHelper.GetString("HeartRateWarningTextBicycle") : GuiHelper.GetString("HeartRateWarningText");
            ServiceKeyWarningText.Text = GuiHelper.GetString("ServiceKeyWarning");
            tPower.Text = GuiHelper.GetString("Power");
            tTorque.Text = GuiHelper.GetString("Torque");
            tReadSafety.Text = GuiHelper.GetString("PleaseReadSafety");
            tManual.Text = GuiHelper.GetString("Manual");
        }

        /// <summary>
        /// Acts only while the GUI state is MainMenu and only on key releases; each Start release
        /// in the batch raises QuickStart_Clicked once, so two releases in one batch raise it
        /// twice.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            if (GuiState.TheInstance.CurrentState == State.MainMenu)
            {
                foreach (KeyboardKeyChangedEventArgs.KeyEvent ke in er.ChangedKeys)
                {
                    if (!ke.IsDown)
                    {
                        if (ke.Key == KeyboardKey.Start)
                        {
                            if (QuickStart_Clicked != null)
                                QuickStart_Clicked(this, new EventArgs());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same dispatcher re-posting as LockOption_ValueChanged; Collapsed removes the
        /// border from layout.
        /// </summary>
        public void SetQuickstartBorderVisible(bool visible)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(new System.Action(() =>
                    {
                        SetQuickstartBorderVisible(visible);
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            BorderQuickstart.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        #endregion

        #region Controlls

        /// <summary>
        /// Touch presses do nothing; all actions happen in Release.
        /// </summary>
        public void Press(Point p)
        {

        }
        /// <summary>
        /// Raised when a release hits bShowSafety, but only while the cardio button is enabled.
        /// </summary>
        public event EventHandler ShowSafetyNotes;

        /// <summary>
        /// The safety check is separate from the chain below, so one release can raise both
        /// ShowSafetyNotes and a button event. In the chain the first hit wins, in the order
        /// cardio, profile, quick start, power, torque. Power and torque also need IsVisible,
        /// because a hidden bTorque keeps its width and could still match the point.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, bShowSafety))
            {
                if (bCardio.IsEnabled && ShowSafetyNotes != null)
                    ShowSafetyNotes(this, new EventArgs());
            }

            if (GuiHelper.IsPointInControl(p, bCardio) && bCardio.IsEnabled)
            {
                if (Cardio_Clicked != null)
                    Cardio_Clicked(this, new EventArgs());
            }
            else if (GuiHelper.IsPointInControl(p, bProfile) && bProfile.IsEnabled)
            {
                if (SelectProfile_Clicked != null)
                    SelectProfile_Clicked(this, new EventArgs());
            }
            else if (GuiHelper.IsPointInControl(p, bQuickstart) && bQuickstart.IsEnabled)
            {
                if (QuickStart_Clicked != null)
                    QuickStart_Clicked(this, new EventArgs());
            }
            else if (GuiHelper.IsPointInControl(p, bPower) && bPower.IsVisible && bPower.IsEnabled)
            {
                if (Power_Clicked != null)
                    Power_Clicked(this, new EventArgs());
            }
            else if (GuiHelper.IsPointInControl(p, bTorque) && bTorque.IsVisible && bTorque.IsEnabled)
            {
                if (Torque_Clicked != null)
                    Torque_Clicked(this, new EventArgs());
            }
        }

        /// <summary>
        /// Does nothing; the menu's state comes from options and events.
        /// </summary>
        public void Reset()
        {

        }

        #endregion
        /// <summary>
        /// Keyboard input through the dialog interface is ignored; the Start key arrives through
        /// ExternalKeysChanged.
        /// </summary>
        void IGuiDialog.KeyboardInput(Key key, bool isDown)
        {
        }

        internal void KeyboardInput(Key key)
        {

        }



        /// <summary>
        /// Always returns false and changes nothing.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }

       
    }
}
