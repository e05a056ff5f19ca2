namespace MCU_VI.GUI.Controls
{
    using GUI.Common;
    using Logic.Control;
    using Logic.Control.MSR.MCU5;
    using Logic.Communication;
    using Logic.Communication.Protocols.TrainingsServer;
    using Logic.Service;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// This Statusbar shows the actual running time, Serial number and Software Version
    /// </summary>
    public sealed partial class StatusBar : IGuiDialog
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public StatusBar()
        {
            InitializeComponent();
            this.bExternalSettings.HideCount();
            // Login and open-state changes go to the same handler because the indicator depends on
            // both flags; the direct call that follows sets the initial indicator.
            TrainingsServerManagement.GetInstance.LoggInChanged += new EventHandler(this.Instance_NewRFID);
            TrainingsServerManagement.GetInstance.IsOpenChanged += new EventHandler(this.Instance_NewRFID);
            this.Instance_NewRFID(this, EventArgs.Empty);
            GuiState.TheInstance.GuiStateChanged += new EventHandler<GuiStateChangedEventArgs>(TheInstance_GuiStateChanged);
            // Fills time and date now instead of leaving them blank until the first SecondTimer
            // tick.
            this.DoActTimeAndSerial();
            ClockGenerator.GetInstance.SecondTimer += new EventHandler<ClockGenerator.EventArgsCallback>(GetInstance_SecondTimer);
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString)).ValueChanged += new EventHandler(this.StatusBar_ValueChanged);
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString)).ValueChanged += new EventHandler(this.StatusBar_ValueChanged);
            // Outside the XAML designer, the version text and the external-settings animation are
            // set from the current state right away; in design mode these calls are skipped.
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                this.StatusBar_ValueChanged(this, new EventArgs());
                ProtocolManagement.Instance.ControlStateChanged += new EventHandler(ProtocolManagement_ControlStateChanged);
                this.ProtocolManagement_ControlStateChanged(this, new EventArgs());
            }

            // The patient label stays empty until CurrentUserData raises Changed.
            PatientInfo.Text = "";

            MSRInterface.ActiveInstanceChanged += new EventHandler<MSRInterface.EventArgsInstanceChanged>(MSRInterface_ActiveInstanceChanged);
            // The first call passes a null old instance, so the removal branch is skipped and the
            // connection handler is attached to the instance that is active now.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));

            // The MCU5 connection and firmware events are wired only when the ParaControl option
            // is set; both paths end in SetTexts.
            if (OptionsManagement.GetInstance.IsParaControl())
            {
                MSRMCU5.Instance.ConnectionChanged += new EventHandler<ConnectionChangedEventArgs>(this.Instance_ConnectionChanged);
                MSRMCU5.Instance.DeviceFirmwareVersionChanged += new EventHandler(this.Instance_DeviceFirmwareVersionChanged);
            }
            DisplayOptionsManagement.GetInstance.CurrentUserData.Changed += CurrentUserData_Changed;
        }



        private void CurrentUserData_Changed(object sender, EventArgs e)
        {
            this.Dispatcher.InvokeAsync(
                delegate
                {
                    // Builds "ID - Name", adding the separator only when both parts are non-empty.
                    // For example, ID "17" and name "B" give "17 - B", while ID "17" and an empty
                    // name give "17".
                    PatientInfo.Text = DisplayOptionsManagement.GetInstance.CurrentUserData.ExtendedRemoteID + ((DisplayOptionsManagement.GetInstance.CurrentUserData.ExtendedRemoteID.Length == 0 || DisplayOptionsManagement.GetInstance.CurrentUserData.ExtendedRemoteName.Length == 0) ? "" : " - ") + DisplayOptionsManagement.GetInstance.CurrentUserData.ExtendedRemoteName;
                }
                , DispatcherPriority.Normal);
        }

        /// <summary>
        /// When an old instance exists, one subscription of this handler is first removed from the
        /// new instance and then one is added. A new instance that was already subscribed therefore
        /// still ends up with a single subscription from this control. Delegate removal matches on
        /// target and method, so a freshly created delegate works for the removal.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.NewInstance.ConnectionChanged -= new EventHandler<ConnectionChangedEventArgs>(NewInstance_ConnectionChanged);
            }
            e.NewInstance.ConnectionChanged += new EventHandler<ConnectionChangedEventArgs>(NewInstance_ConnectionChanged);
        }

        private void NewInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // A connection change on the active MSR instance re-runs SetTexts on the UI thread at
            // default priority.
            this.Dispatcher.InvokeAsync(
                delegate
                {
                    this.SetTexts();
                });
        }

        private void TheInstance_GuiStateChanged(object sender, GuiStateChangedEventArgs e)
        {
            // Only ParaControl mode touches the external-settings button; otherwise its visibility
            // is never changed here.
            if (OptionsManagement.GetInstance.IsParaControl())
            {
                this.Dispatcher.InvokeAsync(
                    delegate
                    {
                        // The button is collapsed in the Run and Summary states and shown in all
                        // others.
                        this.bExternalSettings.Visibility = e.NewState == State.Run || e.NewState == State.Summary ? Visibility.Collapsed : Visibility.Visible;
                        // IsVisible also requires every ancestor to be visible and rendered, so a
                        // button set to Visible inside a hidden parent takes the stop branch.
                        if (!bExternalSettings.IsVisible)
                        {
                            ((System.Windows.Media.Animation.Storyboard)this.Resources["ExtAnimation"]).Stop((System.Windows.FrameworkElement)this.MyExtBorder);
                        }
                        else
                        {
                            // When the button becomes visible, the handler re-checks whether any
                            // active external interface should restart the animation.
                            this.ProtocolManagement_ControlStateChanged(this, EventArgs.Empty);
                        }
                    });
            }
        }

        private void Instance_DeviceFirmwareVersionChanged(object sender, EventArgs e)
        {
            // UpdateStatusBar forwards to StatusBar_ValueChanged, which queues SetTexts; SetTexts
            // reads the online state itself.
            this.UpdateStatusBar(MSRMCU5.Instance.IsOnline);
        }

        private void UpdateStatusBar(bool isConnected)
        {
            this.StatusBar_ValueChanged(this, EventArgs.Empty);
        }

        private async void ProtocolManagement_ControlStateChanged(object sender, EventArgs e)
        {
            this.Dispatcher.InvokeAsync(
                    delegate
                    {
                        int active, passive;
                        ProtocolManagement.Instance.GetActivePassiveExternalInterfaces(out active, out passive);
                        // The animation runs only when at least one external interface is active
                        // and the button is visible. Begin is called with isControllable true,
                        // because a WPF storyboard started without it cannot be halted later by
                        // Stop.
                        if (active > 0 && this.bExternalSettings.IsVisible)
                        {
                            ((System.Windows.Media.Animation.Storyboard)this.Resources["ExtAnimation"]).Begin((System.Windows.FrameworkElement)this.MyExtBorder, true);
                        }
                        else
                        {
                            ((System.Windows.Media.Animation.Storyboard)this.Resources["ExtAnimation"]).Stop((System.Windows.FrameworkElement)this.MyExtBorder);
                        }
                    }
                    , DispatcherPriority.Normal);
        }

        private void Instance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            this.UpdateStatusBar(e.IsConnected);
        }


        /// <summary>
        /// Raised when the serial number or model name option changes, and also called directly;
        /// each call queues one SetTexts.
        /// </summary>
        private void StatusBar_ValueChanged(object sender, EventArgs e)
        {
            this.Dispatcher.InvokeAsync(
                 delegate
                 {
                     this.SetTexts();
                 }
                , DispatcherPriority.Normal);
        }

        private void SetTexts()
        {
            if (MSRInterface.GetInstance is MSRMCU5 && MSRInterface.GetInstance.IsOnline)
            {
                string serial = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value;
                if (serial.Length < 2)
                {
                    SerialAndFW.Text = GuiHelper.GetString("Copyright", Logic.Service.DisplayOptionsManagement.Language.en) + " " + DateTime.Now.ToString("yyyy") + " Contoso | " + OptionsManagement.SoftwareVersion;
                }
                else
                {
                    SerialAndFW.Text = GuiHelper.GetString("Copyright", Logic.Service.DisplayOptionsManagement.Language.en) + " " + DateTime.Now.ToString("yyyy") + " Contoso | fw. " + Logic.Control.MSR.MCU5.MSRMCU5.Instance.DeviceFWVersion + " | sn. " + serial + " | sw. " + OptionsManagement.SoftwareVersion;
                }
            }
            else if (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT && !MSRInterface.GetInstance.IsOnline)
            {
                SerialAndFW.Text = GuiHelper.GetString("Copyright", Logic.Service.DisplayOptionsManagement.Language.en) + " " + DateTime.Now.ToString("yyyy") + " Contoso | " + OptionsManagement.SoftwareVersion;
            }
            else
            {              
                // This branch reads the serial through ValueToString instead of casting to
                // OptionString as the MCU5 branch does.
                string serial = OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString)).ValueToString();
                if (serial.Length < 2)
                {
                    SerialAndFW.Text = GuiHelper.GetString("Copyright", Logic.Service.DisplayOptionsManagement.Language.en) + " " + DateTime.Now.ToString("yyyy") + " Contoso | " + OptionsManagement.SoftwareVersion;
                }
                else
                {
                    SerialAndFW.Text = GuiHelper.GetString("Copyright", Logic.Service.DisplayOptionsManagement.Language.en) + " " + DateTime.Now.ToString("yyyy") + " Contoso | " + OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString)).ValueToString() + " sn. " + serial + " sw. " + OptionsManagement.SoftwareVersion;
                }                
            }
        }

        /// <summary>
        /// The RFID login or open state has been updated.
        /// Display this state to the user.
        /// </summary>
        /// <param name="sender">Who 've sent it</param>
        /// <param name="e"><see cref="EventArgs"/></param>
        private void Instance_NewRFID(object sender, EventArgs e)
        {
            // Maps the two flags to four looks. Open and logged in shows the RFIDOn image with the
            // ID; open only shows RFIDBasic without an ID; logged in only shows RFIDLocked with
            // the ID; neither collapses the border and clears the brush. Wait blocks the calling
            // thread until the dispatcher has run the update.
            this.Dispatcher.InvokeAsync(
                    delegate
                    {
                        if (TrainingsServerManagement.GetInstance.IsOpen && TrainingsServerManagement.GetInstance.IsLoggedIn)
                        {
                            RFIDBorder.Visibility = Visibility.Visible;
                            RFIDStatus.Background = (System.Windows.Media.ImageBrush)this.Resources["RFIDOn"];
                            RFID_ID.Text = "RFID: " + TrainingsServerManagement.GetInstance.ID;
                        }
                        else if (TrainingsServerManagement.GetInstance.IsOpen)
                        {
                            RFIDBorder.Visibility = Visibility.Visible;
                            RFIDStatus.Background = (System.Windows.Media.ImageBrush)this.Resources["RFIDBasic"];
                            RFID_ID.Text = "";
                        }
                        else if (TrainingsServerManagement.GetInstance.IsLoggedIn)
                        {
                            RFIDBorder.Visibility = Visibility.Visible;
                            RFIDStatus.Background = (System.Windows.Media.ImageBrush)this.Resources["RFIDLocked"];
                            RFID_ID.Text = "RFID: " + TrainingsServerManagement.GetInstance.ID;
                        }
                        else
                        {
                            RFIDBorder.Visibility = Visibility.Collapsed;
                            RFIDStatus.Background = null;
                            RFID_ID.Text = "";
                        }
                    }
                    , DispatcherPriority.Normal).Wait();
        }

        /// <summary>
        /// A new log string has been logged and should be displayed.
        /// </summary>
        /// <param name="sender">Who 've sent it</param>
        /// <param name="e"><see cref="LogStringEventArgs"/></param>
        private void GetInstance_NewLogString(object sender, LogStringEventArgs e)
        {
            // Wait blocks the raising thread until the text has been set on the UI thread.
            this.Dispatcher.InvokeAsync(
                    delegate
                    {
                        this.LogText.Text = e.LogString;
                    }
                    , DispatcherPriority.Normal).Wait();
        }

        /// <summary>
        /// Actual trainings time has been changed.
        /// </summary>
        /// <param name="sender">Who 've sent it</param>
        /// <param name="e"><see cref="EventArgs"/></param>
        private void GetInstance_SecondTimer(object sender, EventArgs e)
        {
            // Any exception thrown while queuing or waiting is swallowed, so a failed tick leaves
            // the previous time shown and the next tick tries again.
            try
            {
                this.Dispatcher.InvokeAsync(
                    this.DoActTimeAndSerial
                    , DispatcherPriority.Normal).Wait();
            }
            catch (Exception)
            {
                // Do nothing.
            }

        }


        /// <summary>
        /// Perform act time and serial number actions.
        /// </summary>
        private void DoActTimeAndSerial()
        {
            // The time follows the culture's long time pattern. The date is escaped so a literal
            // slash is used even under a culture whose date separator is a dot, giving dd/MM/yyyy.
            this.TimeText.Text = DateTime.Now.ToString(DisplayOptionsManagement.MyCurrentCulture.DateTimeFormat.LongTimePattern, DisplayOptionsManagement.MyCurrentCulture);
            this.DateText.Text = DateTime.Now.ToString(@"dd\/MM\/yyyy");
        }

        /// <summary>
        /// A touch has been made
        /// </summary>
        /// <param name="p">Point on canvas.</param>
        public void Press(Point p)
        {
        }

        /// <summary>
        /// A touch has been released
        /// </summary>
        /// <param name="p">Point on canvas.</param>
        public void Release(Point p)
        {
            // Touch acts on release only, since Press is empty. The point must lie inside the
            // button, the button must be Visible and its InitDone must be set before the GUI state
            // switches to ExternalProtocolSettings.
            if (GuiHelper.IsPointInControl(p, this.bExternalSettings, false) && this.bExternalSettings.Visibility == Visibility.Visible && bExternalSettings.InitDone)
            {
                GuiState.TheInstance.CurrentState = State.ExternalProtocolSettings;
            }
        }

        /// <summary>
        /// Reset dialog to initial state.
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>
        /// The back button has been pressed.
        /// </summary>
        /// <returns>True if the event is handled and should not be forwarded,
        /// false if the event should be handled from other dialogs.</returns>
        public bool DoGUIBack()
        {
            // The status bar never consumes the back action, so it is always left to other
            // dialogs.
            return false;
        }

        /// <summary>
        /// The keyboard has been pressed.
        /// </summary>
        /// <param name="key">The pressed key.</param>
        /// <param name="isDown">Pressed true, released false.</param>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        /// <summary>
        /// Event called when an key state has changed.
        /// </summary>
        /// <param name="er">Which key is going down/up</param>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Call when an language has changed.
        /// </summary>
        /// <param name="sender">Who send it.</param>
        /// <param name="e">Event params</param>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
        }
    }
}
