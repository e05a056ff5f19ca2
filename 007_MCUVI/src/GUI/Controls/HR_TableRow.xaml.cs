/*
 * A WPF row control that shows one heart-rate sender, either a digital sender or the analog 5 kHz
 * sender, with its ID, current pulse, battery bars, connection state and signal strength.
 * SetSender or ActSender binds a HeartRateSender and subscribes to its events. Those events can
 * arrive on other threads, so each handler queues its UI work on the Dispatcher. Setting
 * IsSelected either starts a connection through GetServiceMethod or, for the 5 kHz row,
 * disconnects whatever sender is connected. The Fix radio writes options 213 and 214, and changes
 * to option 214 come back through SelectHeartRateLine_ValueChanged to update that radio. An
 * optional timer polls RSSI once a sender is set, and DisposeSender stops it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.HeartRate.BLED112;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction-Logic for SelectHeartRateLine.xaml
    /// </summary>
    public sealed partial class SelectHeartRateLine : UserControl, IGuiDialog
    {
        /// <summary>
        /// Is this line showing the analog 5KHz sender.
        /// </summary>
        public bool IsFivekHzInstance;

        /// <summary>
        /// Backing field of IsSelected. The setter compares against it, so setting the same value
        /// again does nothing and starts no second connection.
        /// </summary>
        private bool MyIsSelected;

        public SelectHeartRateLine()
        {
            InitializeComponent();

            // An empty ConnectText is the condition GetServiceMethod checks before it starts a
            // connection. Sender_IsConnectedChanged puts text here while a connection is pending.
            ConnectText.Text = "";

            // The handler is run once right away so the texts are in the current language.
            // MySender is still null at this point, so ID shows the analog 5 kHz label and the
            // queued connection update does nothing.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());

            GetService.Visibility = Visibility.Visible;

            // Every change of option 214, the fixed sender ID string, re-checks whether this row
            // is the fixed sender. The handler moves itself to the UI thread if needed.
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214,
                typeof(OptionString)).ValueChanged += SelectHeartRateLine_ValueChanged;

            // The RSSI timer exists only when ParaControlType is Off. Built with only a callback,
            // it does not fire until SetSender gives it a due time.
            if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Off)
            {
                RSSIUpdateTimer = new Timer(UpdateRSSI);
            }
        }

        /// <summary>
        /// Set the sender.
        /// </summary>
        /// <param name="sender">Device that should get showed.</param>
        public void SetSender(HeartRateSender sender)
        {
            // MySender must be set before the handlers are subscribed and called below, because
            // they read it and skip their work while it is null.
            MySender = sender;

            if (RSSIUpdateTimer != null)
            {
                // The first RSSI poll runs 5000 ms after the sender is set, then one runs every
                // 2500 ms. Calling SetSender again restarts this schedule.
                RSSIUpdateTimer.Change(5000, 2500);
            }

            // These four subscriptions are how later changes reach the row. ActSender removes and
            // re-adds the same four handlers.
            sender.HeartRateChanged += Sender_HeartRateChanged;
            sender.IsConnectedChanged += Sender_IsConnectedChanged;
            sender.BatteryStateChanged += Sender_BatteryStateChanged;
            sender.AdvertisingHRChanged += Sender_AdvertisingHRChanged;

            // The handlers are called by hand so the row shows the sender's connection, battery
            // and pulse at once, without waiting for the first event.
            Sender_IsConnectedChanged(this, new EventArgs());
            Sender_BatteryStateChanged(this, new EventArgs());
            Sender_HeartRateChanged(this, new HeartRateEventArgs(sender.CurrentHeartRate));

            // The 5 kHz sender keeps the label set by SetFiveKHz. Only digital senders get
            // "digital / " followed by their display name.
            if (!sender.Equals(HeartRateManager.Instance.FiveKHzSender))
            {
                ID.Text = "digital / " + sender.DisplayName;

                // This sets the value at once, while the handler call above changes
                // CurrentHeartRate only through the dispatcher queue. The queued update then
                // writes the same number.
                CurrentHeartRate = sender.CurrentHeartRate.Value;
                CurrentHRValue.Text = sender.CurrentHeartRate.Value.ToString();
                // Minutes and seconds show "-" for digital senders. SetFiveKHz hides these fields
                // instead.
                Min.Text = "-";
                Sec.Text = "-";
            }

            // The fixed-ID radio is checked now that MySender is set. Before this, the handler
            // returns early because MySender is null.
            SelectHeartRateLine_ValueChanged(this, new EventArgs());
        }

        /// <summary>
        /// Change the selected status of the element.
        /// </summary>
        public bool IsSelected
        {
            get => MyIsSelected;

            set
            {
                if (MyIsSelected == value)
                {
                    return;
                }

                MyIsSelected = value;

                // try to disconnect first, since FT10 tends to stop sending heart rate data otherwise.
                if (value && !IsFivekHzInstance &&
                    MySender.ConnectionState == HeartRateSender.ConnectionStateEnum.WaitingForDisconnect)
                {
                    // The loop polls up to four times with 100 ms sleeps, about 0.4 s at most, and
                    // stops early once the state leaves WaitingForDisconnect. The setter sleeps on
                    // the calling thread, so a UI caller blocks for that time.
                    for (var i = 0; MySender.ConnectionState == HeartRateSender.ConnectionStateEnum.WaitingForDisconnect &&
                                    i < 4*1; i++) // wait a max time 0.4s
                    {
                        Thread.Sleep(100);
                    }
                }

                if (value && IsFivekHzInstance)
                {
                    // Selecting the 5 kHz row disconnects any connected sender on a background
                    // task. With ParaControl active and a remote MSR interface the request goes
                    // through MSRRemote; otherwise it goes through the local HeartRateManager.
                    Task.Run(async () =>
                    {
                        if (OptionsManagement.GetInstance.IsParaControl(true) &&
                            MSRInterface.GetInstance is MSRRemote)
                        {
                            MSRRemote.Instance.DisconnectMaybeConnected();
                        }
                        else
                        {
                            HeartRateManager.Instance.DisconnectMaybeConnected();
                        }
                    });
                }

                // A connection is started only when the sender is fully Disconnected. Pending
                // states are left alone so a request already underway is not repeated.
                if (value && !IsFivekHzInstance)
                {
                    // Check if we are connected to this device
                    // more likely: was there another request triggered
                    if (MySender.ConnectionState == HeartRateSender.ConnectionStateEnum.Disconnected)
                    {
                        GetServiceMethod();
                    }
                }

                // IsSelected already returns the new value here, because MyIsSelected was assigned
                // above.
                MainGrid.Background = (ImageBrush) Resources[IsSelected ? "RadioLineActive" : "RadioLine"];
            }
        }

        /// <summary>
        /// This handler takes no action. Connecting starts through the IsSelected setter instead.
        /// </summary>
        private void GetService_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void GetServiceMethod()
        {
            // A non-empty ConnectText marks a pending or waiting connection and blocks a second
            // request. When this method is reached from the IsSelected setter, the flag is already
            // true, so the setter is not entered again.
            if (ConnectText.Text == "")
            {
                if (!IsSelected)
                {
                    IsSelected = true;
                }

                // In remote mode the request goes to MSRRemote with the sender's address.
                // Otherwise the local connection runs on a thread-pool task so the UI thread does
                // not wait for it.
                if (OptionsManagement.GetInstance.IsParaControl(true) && MSRInterface.GetInstance is MSRRemote)
                {
                    MSRRemote.Instance.ConnectDisconnectHeartRateSender(MySender.Address);
                }
                else
                {
                    Task.Run(async () => { HeartRateManager.Instance.ConnectToSender(MySender.Address); });
                }
            }
        }

        public event EventHandler Pressed;

        private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Pressed is raised on every mouse-up inside the row. The preview event fires on this
            // control before any child element handles the click.
            Pressed?.Invoke(this, new EventArgs());
        }


        public bool DoGUIBack()
        {
            return false;
        }

        private void Fix_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking Fix toggles the setting. If this row is already the fixed sender and option
            // 213 is in fixed-ID mode, option 213 goes back to automatic heart rate. Otherwise
            // option 213 switches to fixed ID and this row is marked as the fixed sender.
            if (IsSelectedFixedSenderID &&
                ((OptionSelection) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions
                    .Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex == OptionsManagement.HR_213_FIXEDID)
            {
                IsSelectedFixedSenderID = false;
                ((OptionSelection) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions
                        .Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection)))
                    .SelectedIndex = OptionsManagement.HR_213_AUTO_HR;
            }
            else
            {
                ((OptionSelection) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions
                        .Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection)))
                    .SelectedIndex = OptionsManagement.HR_213_FIXEDID;
                IsSelectedFixedSenderID = true;
            }

            ((OptionString) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions
                .Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value = IsSelectedFixedSenderID ? MySender.DisplayName : "";

            // Option 214 was written just above: for example, a sender named "X" stores "X" when
            // marked, or an empty string when cleared. The options are then saved.
            OptionsManagement.GetInstance.Save(false);
        }

        /// <summary>
        /// The last pulse shown. Handlers compare new values against it to skip updates that change
        /// nothing. It is uint, so AdvertisingHR is cast when stored.
        /// </summary>
        private uint CurrentHeartRate;

        /// <summary>
        /// The timer is null unless ParaControlType was Off at construction. Every use of it checks
        /// for null.
        /// </summary>
        private Timer RSSIUpdateTimer;

        private bool MyIsSelectedFixedSenderID;

        /// <summary>
        /// Reflects the current IsSelectedFixedSenderID state
        /// </summary>
        public bool IsSelectedFixedSenderID
        {
            get => MyIsSelectedFixedSenderID;

            set
            {
                // The setter only stores the flag and swaps the radio image. The option values are
                // written by Fix_PreviewMouseUp, not here.
                MyIsSelectedFixedSenderID = value;

                if (value)
                {
                    Fix.Background = (ImageBrush) Resources["SelectedRadio"];
                }
                else
                {
                    Fix.Background = (ImageBrush) Resources["UnselectedRadio"];
                }
            }
        }

        /// <summary>
        /// This is the timer callback, so it runs off the UI thread. MySender is read once into a
        /// local so that DisposeSender setting it to null in between cannot break the check.
        /// </summary>
        private void UpdateRSSI(object o)
        {
            //only check connected sensors
            var currentSender = MySender;
            if (currentSender != null && currentSender.ConnectionState == HeartRateSender.ConnectionStateEnum.Connected)
            {
                //this returns -1 if sender has disconnected.
                var rssi = BLED112_API.Instance(BLED112_API.InstanceType.Sensor).GetRSSI(currentSender.connectionHandle);
                // Readings of -1 and 127 are not stored. Only other values reach AddRSSI.
                if (rssi != -1 && rssi != 127)
                {
                    currentSender.AddRSSI((sbyte) rssi, true);
                }
            }


            // The UI part runs on every tick, even when the sender is not connected, and shows the
            // last stored RSSI. Levels: -44 and above gives 100, down to -64 gives 75, down to -74
            // gives 50, down to -100 gives 25, and anything lower gives 0. For example, -70 fails
            // the first two tests and passes -74, so it shows RSSI_50.
            Dispatcher.InvokeAsync(() =>
            {
                if (MySender != null)
                {
                    var RSSI = MySender.RSSI;

                    RSSILevel.Visibility = Visibility.Visible;
                    //which level has it?
                    if (RSSI >= -44)
                    {
                        RSSILevel.Background = (ImageBrush) Resources["RSSI_100"];
                    }
                    else if (RSSI < -44 && RSSI >= -64)
                        RSSILevel.Background = (ImageBrush) Resources["RSSI_75"];
                    else if (RSSI < -64 && RSSI >= -74)
                        RSSILevel.Background = (ImageBrush) Resources["RSSI_50"];
                    else if (RSSI < -74 && RSSI >= -100)
                        RSSILevel.Background = (ImageBrush) Resources["RSSI_25"];
                    else
                        RSSILevel.Background = (ImageBrush) Resources["RSSI_0"];
                }
            });
        }

        private void SelectHeartRateLine_ValueChanged(object sender, EventArgs e)
        {
            // The handler re-queues itself on the UI thread when raised elsewhere, because setting
            // IsSelectedFixedSenderID changes Fix.Background.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                //forward to the corret context
                Dispatcher.InvokeAsync(() => { SelectHeartRateLine_ValueChanged(sender, e); });
            }
            else
            {
                // The fixed-ID option applies only to digital senders, so rows with no sender and
                // the 5 kHz row are skipped.
                if (MySender == null || MySender.Equals(HeartRateManager.Instance.FiveKHzSender))
                {
                    return;
                }

                var fixedSenderID = ((OptionString) OptionsManagement.GetInstance.GetOption(
                    OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value;

                // The match is a substring test. A fixed ID of "AB12" matches a display name of
                // "HRM AB12". An empty ID never matches, so clearing option 214 clears the radio
                // on every digital row.
                if (((OptionSelection) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions
                        .Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex == OptionsManagement.HR_213_FIXEDID &&
                    fixedSenderID != "" &&
                    MySender.DisplayName.Contains(fixedSenderID))
                {
                    IsSelectedFixedSenderID = true;
                }
                else
                {
                    IsSelectedFixedSenderID = false;
                }
            }
        }

        /// <summary>
        /// Address of the shown sender, or null if no sender is set.
        /// </summary>
        internal string SenderID => MySender == null ? null : MySender.Address;

        /// <summary>
        /// The bound sender is read by the dispatcher callbacks. DisposeSender sets it to null, and
        /// those callbacks check for null before using it.
        /// </summary>
        internal HeartRateSender MySender;

        /// <summary>
        /// sets the sender for this instance but do not change its lifetime responsipility.
        /// The callee is responsible for the sender will be alive unless
        /// this SelectHeartRateLine instance is deleted.
        /// </summary>
        /// <param name="sender">The sender to set to this GUI object.</param>
        public void ActSender(HeartRateSender sender)
        {
            MySender = sender;
            // Removing the handlers first keeps a repeated ActSender call from adding each handler
            // twice. The catch ignores any failure while removing them.
            try // we might have subscribed to the sender
            {
                sender.HeartRateChanged -= Sender_HeartRateChanged;
                sender.IsConnectedChanged -= Sender_IsConnectedChanged;
                sender.BatteryStateChanged -= Sender_BatteryStateChanged;
                sender.AdvertisingHRChanged -= Sender_AdvertisingHRChanged;
            }
            catch (Exception)
            {
            }

            sender.HeartRateChanged += Sender_HeartRateChanged;
            sender.IsConnectedChanged += Sender_IsConnectedChanged;
            sender.BatteryStateChanged += Sender_BatteryStateChanged;
            sender.AdvertisingHRChanged += Sender_AdvertisingHRChanged;


            // Only the ID is refreshed here. Unlike SetSender, the pulse, battery, connection
            // state and RSSI timer are left as they are.
            if (!sender.Equals(HeartRateManager.Instance.FiveKHzSender))
            {
                ID.Text = "digital / " + sender.DisplayName;
            }
        }

        /// <summary>
        ///     Disposes the sender if this control is the owner of the Sender, otherwise do nothing.
        ///     Application Logic must implement that Sender object are not longer used afterwards.
        /// </summary>
        public void DisposeSender()
        {
            try
            {
                // Only the HeartRateChanged handler is removed. The other handlers still check
                // MySender and do nothing once it is null.
                if (MySender != null)
                {
                    MySender.HeartRateChanged -= Sender_HeartRateChanged;
                    MySender = null;
                }

                if (RSSIUpdateTimer != null)
                {
                    // The timer is stopped before it is disposed, so no further RSSI poll is
                    // started.
                    RSSIUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    RSSIUpdateTimer.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Sender_HeartRateChanged(object sender, HeartRateEventArgs e)
        {
            //sometimes recognized as changed non-deterministic
            if (CurrentHeartRate != e.NewHeartRate.Value)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    CurrentHRValue.Text = e.NewHeartRate.Value.ToString();
                    CurrentHeartRate = e.NewHeartRate.Value;
                });
            }
        }

        private void Sender_AdvertisingHRChanged(object sender, EventArgs e)
        {
            // The advertised heart rate is shown without comparing against CurrentHeartRate, so
            // every AdvertisingHRChanged event rewrites the display.
            Dispatcher.InvokeAsync(() =>
            {
                if (MySender != null)
                {
                    CurrentHRValue.Text = MySender.AdvertisingHR.ToString();
                    CurrentHeartRate = (uint) MySender.AdvertisingHR;
                }
            });
        }

        private void Sender_BatteryStateChanged(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (MySender != null)
                {
                    // A BatteryLevel of -1 hides the whole battery display.
                    if (MySender.BatteryLevel == -1)
                    {
                        BatteryGrid.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // The range 0 to 100 is split into six steps of about 16.67. Bar 1 is
                        // always shown, and bar n+1 appears from n steps up. A level of 40 passes
                        // 16.67 and 33.33 but not 50, so bars 1 to 3 are shown.
                        var deltaLevel = 100.0/6d;
                        BatteryLevel1.Visibility = Visibility.Visible;
                        BatteryLevel2.Visibility =
                            MySender.BatteryLevel >= 1*deltaLevel ? Visibility.Visible : Visibility.Collapsed;
                        BatteryLevel3.Visibility =
                            MySender.BatteryLevel >= 2*deltaLevel ? Visibility.Visible : Visibility.Collapsed;
                        BatteryLevel4.Visibility =
                            MySender.BatteryLevel >= 3*deltaLevel ? Visibility.Visible : Visibility.Collapsed;
                        BatteryLevel5.Visibility =
                            MySender.BatteryLevel >= 4*deltaLevel ? Visibility.Visible : Visibility.Collapsed;
                        BatteryLevel6.Visibility =
                            MySender.BatteryLevel >= 5*deltaLevel ? Visibility.Visible : Visibility.Collapsed;

                        BatteryGrid.Visibility = Visibility.Visible;
                    }
                }
            });
        }

        private void Sender_IsConnectedChanged(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (MySender != null)
                {
                    var state = MySender.ConnectionState;

                    // Any state other than Disconnected and Connected shows the pending text and
                    // hides the pulse. A non-empty ConnectText also makes GetServiceMethod refuse
                    // a new request.
                    if (state != HeartRateSender.ConnectionStateEnum.Disconnected &&
                        state != HeartRateSender.ConnectionStateEnum.Connected)
                    {
                        ConnectText.Text = GuiHelper.GetString("BLEConnectPending");
                        StackBPMValue.Visibility = Visibility.Collapsed;
                        GetService.Visibility = ConnectText.Visibility = Visibility.Visible;
                    }
                    else if (state == HeartRateSender.ConnectionStateEnum.Connected)
                    {
                        StackBPMValue.Visibility = Visibility.Visible;
                        GetService.Visibility = ConnectText.Visibility = Visibility.Collapsed;
                    }
                    else if (state == HeartRateSender.ConnectionStateEnum.WaitingForDisconnect)
                    {
                        StackBPMValue.Visibility = Visibility.Collapsed;
                        ConnectText.Text = GuiHelper.GetString("BLEWaitingforDisconnect");
                        GetService.Visibility = ConnectText.Visibility = Visibility.Visible;
                        BatteryGrid.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // The Disconnected state clears ConnectText, which lets GetServiceMethod
                        // start a connection again.
                        StackBPMValue.Visibility = Visibility.Collapsed;
                        BatteryGrid.Visibility = Visibility.Collapsed;
                        ConnectText.Text = "";
                        GetService.Visibility = ConnectText.Visibility = Visibility.Visible;
                        // Renridor senders keep the pulse visible while disconnected.
                        if (MySender.Company == HeartRateSender.CompanyRenridor)
                        {
                            StackBPMValue.Visibility = Visibility.Visible;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Sets the instance to 5KHz values. It is only displayed and not connectable.
        /// </summary>
        internal void SetFiveKHz()
        {
            // The flag is set first, because IsSelected uses it to choose the disconnect path
            // instead of connecting.
            IsFivekHzInstance = true;

            // HeartRateManagerChanged is a static event. Calling the handler with old instance
            // null and new instance ActiveInstance hooks the current manager's 5 kHz sender right
            // away.
            HeartRateManager.HeartRateManagerChanged += HeartRateManager_HeartRateManagerChanged;
            HeartRateManager_HeartRateManagerChanged(this,
                new HeartRateManagerChangedEventArgs(null, HeartRateManager.ActiveInstance));

            CurrentHeartRate = 0;
            CurrentHRValue.Text = "0";
            // The timing fields, the Fix radio and the connect controls are hidden. This row only
            // displays the pulse and cannot be connected.
            Min.Visibility = Sec.Visibility = MinUnit.Visibility = SecUnit.Visibility = Visibility.Collapsed;
            StackBPMValue.Visibility = Visibility.Visible;
            ID.Text = GuiHelper.GetString("analog5khz");
            Fix.Visibility = Visibility.Collapsed;
            GetService.Visibility = ConnectText.Visibility = Visibility.Collapsed;
        }

        private void HeartRateManager_HeartRateManagerChanged(object sender, HeartRateManagerChangedEventArgs e)
        {
            // The 5 kHz subscription moves from the old manager instance to the new one, so only
            // one manager feeds this row at a time.
            if (e.OldInstance != null)
            {
                e.OldInstance.FiveKHzSender.HeartRateChanged -= HeartRate_5KhzHeartRateChanged;
            }

            if (e.NewInstance != null)
            {
                e.NewInstance.FiveKHzSender.HeartRateChanged += HeartRate_5KhzHeartRateChanged;
            }
        }

        private void HeartRate_5KhzHeartRateChanged(object sender, HeartRateEventArgs e)
        {
            //sometimes recognized as changed non-deterministic
            if (CurrentHeartRate != e.NewHeartRate.Value && e.NewHeartRate.IsFiveKHz)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    CurrentHRValue.Text = e.NewHeartRate.Value.ToString();
                    CurrentHeartRate = e.NewHeartRate.Value;
                });
            }
        }

        /// <summary>
        /// Press, Release, Reset, ExternalKeysChanged and KeyboardInput take no action for this
        /// row. Its input comes only through the mouse-up handlers.
        /// </summary>
        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
        }

        public void Reset()
        {
        }

        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // The connection text is rebuilt through the dispatcher, and the ID is set directly.
            // With no sender, or with the 5 kHz sender, the analog label is used.
            Sender_IsConnectedChanged(sender, e);
            if (MySender != null && !MySender.Equals(HeartRateManager.Instance.FiveKHzSender))
            {
                ID.Text = "digital / " + MySender.DisplayName;
            }
            else
            {
                ID.Text = GuiHelper.GetString("analog5khz");
            }
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }
    }
}
