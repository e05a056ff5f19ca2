/*
 * Lets the user pick a training device found by network broadcast and serial searches, then
 * connect to it or disconnect from it. The list is bound to the broadcast singleton's device
 * collection. Press and Release turn touch timings into short taps and long holds on the connect,
 * search and IP header controls. DoConnectClick either disconnects the device already in use or
 * checks its firmware and hands over to StartConnecting. StartConnecting switches the active
 * machine, heart-rate and control interfaces on a worker task, saves the options and reports the
 * result in a popup. Events from the interfaces, the heart-rate dongle and a one-second clock keep
 * the labels, the FTMS tile and the popup current, marshalled onto the dispatcher.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Popups;
using MCU_VI.Logic;
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.HeartRate.BLED112;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Update;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using XDOP.Core.Description;
using XDOP.Transport;
using Action = System.Action;
using static MCU_VI.GUI.Common.ClockGenerator;
using static MCU_VI.Logic.Service.OptionsManagement;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic for SelectPC6Device.xaml
    /// </summary>
    public partial class SelectPC6Device : UserControl, IGuiDialog
    {


        /// <summary>
        /// Is fired when the user clicks the Done Button.
        /// </summary>
        public event EventHandler Done;
        public event EventHandler Restart;

        /// <summary>
        /// Set when a search starts and cleared by the one-second timer once every search has
        /// ended, so the "Searching" label is reset only once per search.
        /// </summary>
        private bool NeedSearchEndReset = false;
        /// <summary>
        /// Set by the popup's Abort button on the UI thread and polled by StartConnecting and its
        /// worker task between steps; a poll that sees it ends the connect before the next step.
        /// </summary>
        private bool AbortConnect = false;
        /// <summary>
        /// Time of the last double-click connect. Release ignores any release within 800 ms of it,
        /// so the same touch does not also act on the popup that the connect has just opened.
        /// </summary>
        private DateTime DoubleClickEvent = DateTime.MinValue;
        /// <summary>
        /// These three hold the Press times for the IP header, connect and search controls. Release
        /// subtracts them from the current time to tell a tap from a long hold, and MinValue means
        /// no press was recorded.
        /// </summary>
        private DateTime ConnectAccordingToOptionClick = DateTime.MinValue;
        private DateTime ConnectClick = DateTime.MinValue;
        private DateTime SearchClick = DateTime.MinValue;
        /// <summary>
        /// True from the start of StartConnecting until its worker task has ended. It decides
        /// whether the popup button aborts or closes, gates control-state popup updates and blocks
        /// repeated connects from taps and double-clicks.
        /// </summary>
        private bool IsInConnecting = false;
        /// <summary>
        /// Written by the background task in DoSearch and read by the timer, StartNewSearch and
        /// Reset.
        /// </summary>
        private bool SearchIsInProgess;


        public SelectPC6Device()
        {
            InitializeComponent();

            // Subscribing to the shared collection lets the list's visibility and automatic
            // selection follow every change made to it.
            UDPBroadcast.Instance.UDPDevices.CollectionChanged += UDPDevices_CollectionChanged;
            // The binding reads the collection from the broadcast singleton, which is the same
            // instance the handler above listens to.
            ResultsListView.SetBinding(ListView.ItemsSourceProperty, new Binding("UDPDevices") { Source = Logic.Control.MSR.Remote.UDPBroadcast.Instance });
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Calling the handlers once with empty arguments sets up the texts, interface
            // subscriptions and FTMS tile before any event arrives.
            HandleLanguageChanged(this, EventArgs.Empty);
            MSRMCU5.IsSearchingChanged += MSRMCU5_IsSearchingChanged;
            ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;

            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // Passing null as the old instance makes the handler only subscribe, attaching to
            // whichever interface is active at construction.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged( null, MSRInterface.GetInstance));
            BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).HeartRateAvailibilityChanged += FTMSSettings_HeartRateAvailibilityChanged;
            BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).FTMSConnectionCountChanged += ExternalProtocolSettings_FTMSConnectionCountChanged;
            // The FTMS lock option shares the availability handler, so changing the option
            // restyles the tile the same way a change of the dongle's heart-rate availability
            // does.
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateFTMSLocked_215, typeof(OptionBool)).ValueChanged += FTMSSettings_HeartRateAvailibilityChanged;
            FTMSSettings_HeartRateAvailibilityChanged(this, new EventArgs());
        }

        private void ExternalProtocolSettings_FTMSConnectionCountChanged(object sender, EventArgs e)
        {
            // A change in the connection count only affects the tile's colour, which
            // DoSetHRAVailable derives, so the full tile refresh is reused.
            FTMSSettings_HeartRateAvailibilityChanged(sender, e);
        }

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            // Moves the control and connection subscriptions from the old machine interface to the
            // new one, so this panel reacts only to the active instance. NewInstance is used
            // without a null check and must be set.
            if (e.OldInstance != null)
            {
                e.OldInstance.ControlAllowedStateChanged -= NewInstance_ControlAllowedStateChanged;
                e.OldInstance.ConnectionChanged -= NewInstance_ConnectionChanged;
            }
            e.NewInstance.ControlAllowedStateChanged += NewInstance_ControlAllowedStateChanged;
            e.NewInstance.ConnectionChanged += NewInstance_ConnectionChanged;

        }

        private void NewInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // A connection change can alter the FTMS tile and whether the selected row means
            // connect or disconnect. Calling the selection handler with null arguments reruns its
            // button and label update on the dispatcher.
            FTMSSettings_HeartRateAvailibilityChanged(sender, e);
            Dispatcher.InvokeAsync(() => { ResultsListView_SelectionChanged(this, null); });
        }

        private void NewInstance_ControlAllowedStateChanged(object sender, ControlAllowedStateEventArgs e)
        {
            // Control-state updates are shown only while a connect is running; otherwise the popup
            // is left as it is. Allowed turns the button into OK, while Pending and NotAllowed
            // keep an Abort button with their own message.
            if (IsInConnecting)
            {
                Dispatcher.InvokeAsync(() => {
                    switch (e.State)
                    {
                        case ControlAllowedState.Allowed:
                            ConnectPopupText.Text = GuiHelper.GetString("ControlAllowed");
                            ConnectPopupButtonText.Text = GuiHelper.GetString("OK");
                            ConnectPopupButton.Background = GuiHelper.BrushSpeed;
                            break;
                        case ControlAllowedState.Pending:
                            ConnectPopupText.Text = GuiHelper.GetString("PendingRequestControl");
                            ConnectPopupButtonText.Text = GuiHelper.GetString("Abort");
                            ConnectPopupButton.Background = GuiHelper.BrushAbort;
                            break;
                        case ControlAllowedState.NotAllowed:
                            ConnectPopupText.Text = GuiHelper.GetString("RequestControlDeclineOrTimeOut");
                            ConnectPopupButtonText.Text = GuiHelper.GetString("Abort");
                            ConnectPopupButton.Background = GuiHelper.BrushAbort;
                            break;
                        default:
                            break;
                    }
                });
            }
        }

        private void FTMSSettings_HeartRateAvailibilityChanged(object sender, EventArgs e)
        {
            // Reads the availability on the calling thread and queues only the UI update. On the
            // UI thread itself it applies the value directly, without queueing.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                var ishrf = BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).IsHeartRateFunctionAvailable;
                Dispatcher.InvokeAsync(() => { DoSetHRAVailable(ishrf); }, DispatcherPriority.Normal);
            }
            else
            {
                DoSetHRAVailable(BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).IsHeartRateFunctionAvailable);
            }
        }

        private void DoSetHRAVailable(bool ishrfunctionAvailable)
        {
            // Chooses one of three looks for the tile. If the function is unavailable, it gets the
            // locked brush and a 2-pixel border.
            if (!ishrfunctionAvailable)
            {
                FTMS.BorderThickness = new Thickness(2);
                FTMS.Background = GuiHelper.BrushLockedElement;
            }
            else
            {
                // If the function is available but locked by the option, the tile looks the same
                // as unavailable and the version text is also cleared. Release compares the tile
                // background with the locked brush to decide whether the tile opens the FTMS
                // settings.
                if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_HeartRateFTMSLocked_215))
                {
                    FTMS.BorderThickness = new Thickness(2);
                    FTMS.Background = GuiHelper.BrushLockedElement;
                    FTMSVersion_Text.Text = "";
                }
                else
                {
                    FTMS.BorderThickness = new Thickness(0);

                    // With at least one FTMS connection, for example a count of 1, the tile uses
                    // BrushSpeed; at 0 it uses the inactive brush.
                    FTMS.Background = BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster)!=null && BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).GetFTMSConnectionCount > 0 ? GuiHelper.BrushSpeed : GuiHelper.BrushInactiveElement;
                    
                    FTMSVersion_Text.Text = "V " + BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).DongleFWVersion;
                }
            }
        }


        private void GetInstance_SecondTimer(object sender, EventArgsCallback e)
        {
            // Runs every second from the shared clock and acts once per search. It waits until the
            // panel is visible and attached, all four search flags are clear and the last
            // broadcast is more than 5 seconds old. For example, with a broadcast at t=0 and
            // searches ending at t=2, the first tick after t=5 resets the label and, if no device
            // was found, shows the search status.
            if (NeedSearchEndReset)
            {
                if (IsVisible && Parent != null)
                {
                    if (SearchIsInProgess == false && ErgolineHBS.IsSearching == false && coscomv4HBS.IsSearching == false && MSRMCU5.IsSearching == false)
                    {
                        if ((DateTime.Now.Subtract(UDPBroadcast.Instance.LastSend).TotalSeconds > 5))
                        {
                            NeedSearchEndReset = false;
                            Dispatcher.InvokeAsync(delegate
                            {
                                SearchAgainText.Text = GuiHelper.GetString("Search");
                                if (UDPBroadcast.Instance.UDPDevices.Count == 0) SearchStatus.Visibility = Visibility.Visible;
                            });
                        }
                    }
                }
            }
        }
        private void MSRMCU5_IsSearchingChanged(object sender, EventArgs e)
        {
            // Only the start of an MCU5 search is handled here; its end is picked up by the
            // one-second timer. A starting search also resets the popup to its waiting state with
            // an Abort button.
            this.Dispatcher.InvokeAsync(delegate
            {
                if (MSRMCU5.IsSearching)
                {
                    SearchAgainText.Text = GuiHelper.GetString("Searching");
                    ConnectPopupText.Text = GuiHelper.GetString("PleaseWait");
                    ConnectErrorText.Text = "";
                    ConnectPopupButtonText.Text = GuiHelper.GetString("Abort");
                    ConnectPopupButton.Background = GuiHelper.BrushAbort;
                    SearchStatus.Visibility = Visibility.Collapsed;
                }
            });
        }

        private void UDPDevices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                // When nothing is selected, a newly added device whose IP equals the online
                // connection parameter is selected, so the row of the active connection is
                // highlighted. With several matches in one change, the last one stays selected.
                if (ResultsListView.SelectedItem == null && e.NewItems != null)
                {
                    foreach (UDPBroadcast.UDPDevice c in e.NewItems)
                    {
                        var rownIP = c.IP;
                        if (MSRInterface.GetInstance.IsOnline == true && MSRInterface.GetInstance.GetConnectionParameter == rownIP)
                        {
                            ResultsListView.SelectedItem = c;
                        }
                    }
                }

                // The list is hidden when empty. Otherwise it is shown and the search status is
                // hidden; the timer shows the status again only while the list is empty.
                if (UDPBroadcast.Instance.UDPDevices.Count == 0)
                {
                    ResultsListView.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ResultsListView.Visibility = Visibility.Visible;
                    SearchStatus.Visibility = Visibility.Collapsed;
                }
            });
        }

        private void MyOptions_PointerPressed(object sender, TouchEventArgs e)
        {
            // Leaves the touch event unhandled so routing continues to other handlers.
            e.Handled = false;
        }
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on a row connects at once, but only when the connect button is not
            // LightGray, which marks an empty selection, and no connect is running. The stored
            // time lets Release skip the release that follows, and marking the event handled stops
            // further routing.
            if (bConnect.Background != Brushes.LightGray)
            {
                if (IsInConnecting == false)
                {
                    DoConnectClick(null);
                    DoubleClickEvent = System.DateTime.Now;

                }
            }
            e.Handled = true;
        }

        private void ResultsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is read at once, while the update is queued on the dispatcher.
            // NewInstance_ConnectionChanged also calls this handler with null arguments, so it
            // must not use its parameters.
            var selectedNetwork = ResultsListView.SelectedItem as UDPBroadcast.UDPDevice;
            Dispatcher.InvokeAsync(delegate
            {
                if (selectedNetwork != null)
                {
                    bConnect.Background = GuiHelper.BrushSpeed;
                }
                else
                {
                    bConnect.Background = Brushes.LightGray;
                }
                SetConnectText();
            });
            
        }

        /// <summary>
        /// Declared async void, so callers do not wait and failures surface only through the catch
        /// below. A null ip means the list selection is used. Otherwise a new device record is
        /// built for that address, and isInternal stays false. The dispatcher Invoke is
        /// synchronous, so dev and comName are set before the checks that follow.
        /// </summary>
        public async void StartConnecting(string ip)
        {
            try
            {
                bool success = false;
                this.AbortConnect = false;
                UDPBroadcast.UDPDevice dev = null;
                IsInConnecting = true;
                string comName = "";
                bool isInternal = false;

                this.Dispatcher.Invoke((Action)(() =>
                {
                    gridPopup.Visibility = ConnectPopup.Visibility = Visibility.Visible;

                    ConnectPopupButton.Background = GuiHelper.BrushAbort;
                    ConnectPopupButtonText.Text = GuiHelper.GetString("Abort");
                    ConnectErrorText.Text = "";
                    ConnectPopupText.Text = GuiHelper.GetString("PleaseWait");
                    if (ip != null)
                    {
                        comName = ip;
                        dev = new UDPBroadcast.UDPDevice(ip, false, "MCU6", "", "", "", "-", UDPBroadcast.UDPDevice.Type.None, false);
                        IsInConnecting = true;
                        // This return only leaves the lambda; the connect continues below.
                        return;
                    }
                    else
                    {
                        // Reading SelectedValue needs a selection, which DoConnectClick checks
                        // before calling with a null ip.
                        dev = (UDPBroadcast.UDPDevice)ResultsListView.SelectedValue;
                        comName = ((UDPBroadcast.UDPDevice)(ResultsListView.SelectedValue)).IP;
                        isInternal = ((UDPBroadcast.UDPDevice)(ResultsListView.SelectedValue)).ConnectionInternal;
                    }
                }));

                // Connecting to the device that is already online only stops any MCU5 search and
                // reports success.
                if (MSRInterface.GetInstance.IsOnline == true && MSRInterface.GetInstance.GetConnectionParameter == comName)
                {
                    IsInConnecting = false;
                    MSRMCU5.StopSearch();
                    ConnectPopupText.Text = GuiHelper.GetString("BLEConnected");
                    ConnectErrorText.Text = "";
                    ConnectPopupButtonText.Text = "OK";
                    ConnectPopupButton.Background = GuiHelper.BrushSpeed;
                    return;
                }

                // An abort pressed while the popup was being prepared stops the connect before any
                // device is torn down.
                if (this.AbortConnect == true)
                {
                    IsInConnecting = false;
                    return;
                }

                string error = "";
                await Task.Run(async () =>
                {
                    try
                    {
                        // Errors while disposing the old device are swallowed, so they do not stop
                        // the switch to the new one.
                        MSRInterface.GetInstance.DisposeDevice(true, false);
                    }
                    catch (Exception)
                    {
                    }
                    MSRMCU5.StopSearch();

                    if (this.AbortConnect == true)
                    {
                        IsInConnecting = false;
                        return;
                    }
                    // Refreshes the serial port option before the MCU5 branch looks up comName in
                    // its entries.
                    OptionsManagement.GetInstance.ActSerialPorts_157();

                    // When leaving the simulator for another device, options are imported again
                    // from the options file.
                    if (MSRInterface.GetInstance is MSRSimulation && dev != UDPBroadcast.SimuDevice)
                    {
                        try
                        {
                            bool b;
                            OptionsManagement.GetInstance.ImportOptions(new FileInfo(OptionsManagement.GetInstance.OptionFileLocation), true, true, true, false, false, false, out b);
                        }
                        catch (Exception) { }
                    }

                    // Each branch sets the active interfaces for the device kind and records it in
                    // the last-connection option: 0 internal MSR, 1 remote MSR, 2 MCU5 treadmill,
                    // 3 simulator, 4 coscomv4 bicycle, 5 ergoline bicycle.
                    if (dev.isCoscomV4 == UDPBroadcast.UDPDevice.Type.CoscomV4_Bicycle)
                    {
                        // The port is the text before the first space of the IP field; for
                        // example, "COM3 bike" gives "COM3". A value with no space is used whole.
                        coscomv4HBS.Instance.PortToConnect = dev.IP.Split(' ')[0];
                        HBSInterface.SetActiveInstance(HBSInterface.InstanceType.coscomv4);
                        ((OptionSelection)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection)))).SelectedIndex = 4;
                        RMControl.SetActiveInstance(RMControl.InstanceType.BEControl);
                        OptionsManagement.GetInstance.SetDeviceTypeOption(1);
                    }
                    else if (dev.isCoscomV4 == UDPBroadcast.UDPDevice.Type.Ergoline_Bicycle)
                    {
                        ErgolineHBS.Instance.PortName = dev.IP;
                        HBSInterface.SetActiveInstance(HBSInterface.InstanceType.ergoline);
                        ((OptionSelection)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection)))).SelectedIndex = 5;
                        RMControl.SetActiveInstance(RMControl.InstanceType.BEControl);
                        OptionsManagement.GetInstance.SetDeviceTypeOption(1);
                    }
                    else if (dev.Device == "TreadmillMCU5")
                    {
                        MSRInterface.SetActiveInstance(MSRInterface.InstanceType.MSRMCU5);
                        RMControl.SetActiveInstance(RMControl.InstanceType.RMcontrol);
                        ((OptionSelection)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection)))).SelectedIndex = 2;
                        ((OptionBool)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156, typeof(OptionBool)))).Value = false;

                        // Selects the serial port entry whose English text equals comName. If none
                        // matches, the previous selection stays.
                        foreach (int porti in ((OptionSelection)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection)))).AvailableValues.Keys)
                        {
                            if (((OptionSelection)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection)))).AvailableValues[porti][DisplayOptionsManagement.Language.en] == comName)
                            {
                                ((OptionSelection)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection)))).SelectedIndex = porti;
                                break;
                            }
                        }
                    }
                    else if (dev == UDPBroadcast.SimuDevice)
                    {
                        ErrorManagement.GetInstance.ClearErrorMCU5();
                        OptionsManagement.GetInstance.SetDeviceTypeOption(0);
                        MSRInterface.SetActiveInstance(MSRInterface.InstanceType.Simulation);
                        RMControl.SetActiveInstance(RMControl.InstanceType.RMcontrol);
                        ((OptionSelection)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection)))).SelectedIndex = 3;
                    }
                    else
                    {
                        ErrorManagement.GetInstance.ClearErrorMCU5();
                        // Internal network devices use the MSR and RMcontrol instances, other
                        // network devices the remote pair. Both store the TLS flag, the address
                        // and the internal flag for the connect.
                        if (dev.ConnectionInternal)
                        {
                            MSRInterface.SetActiveInstance(MSRInterface.InstanceType.MSR);
                            RMControl.SetActiveInstance(RMControl.InstanceType.RMcontrol);
                            ((OptionSelection)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection)))).SelectedIndex = 0;
                            ((OptionBool)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_LastConnectionWasTLS_158))).Value = dev.TLS_Enalbed;
                        }
                        else
                        {
                            MSRInterface.SetActiveInstance(MSRInterface.InstanceType.MSRRemote);
                            RMControl.SetActiveInstance(RMControl.InstanceType.RemoteControl);
                            ((OptionSelection)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection)))).SelectedIndex = 1;
                            ((OptionBool)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_LastConnectionWasTLS_158))).Value = dev.TLS_Enalbed;
                        }
                        ((OptionString)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(OptionString)))).Value = comName;
                        ((OptionBool)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156, typeof(OptionBool)))).Value = isInternal;
                    }
                    // The abort is checked before and after the save, so an abort that arrives
                    // during the save still stops the connect attempt.
                    if (this.AbortConnect == true)
                    {
                        IsInConnecting = false;
                        return;
                    }
                    await OptionsManagement.GetInstance.Save(true);

                    if (this.AbortConnect == true)
                    {
                        IsInConnecting = false;
                        return;
                    }

                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "PC6 will do connnect. is searching: "+SearchIsInProgess);
                    // While error E160 is active, the outcome comes from TryResetError; otherwise
                    // TryConnect is called with the device's TLS flag. Any success clears E160.
                    if (ErrorManagement.GetInstance.IsErrorActive(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error) == true)
                    {
                        ErrorManagement.GetInstance.TryResetError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, true, out success, out error);
                    }
                    else
                    {
                        success = MSRInterface.GetInstance.TryConnect("", "", out error, dev.TLS_Enalbed);
                    }
                    if (success)
                    {
                        ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error);
                    }
                });
                // Cleared after the task however it ended, including the early returns on abort.
                IsInConnecting = false;
                // The result is shown on the dispatcher. The error detail appears in brackets only
                // when it is non-empty, so "timeout" is shown as "(timeout)".
                this.Dispatcher.Invoke((Action)(() =>
                {
                    SetConnectText();
                    if (success)
                    {
                        ConnectPopupText.Text = GuiHelper.GetString("BLEConnected");
                        ConnectErrorText.Text = "";
                        ConnectPopupButtonText.Text = "OK";
                        ConnectPopupButton.Background = GuiHelper.BrushSpeed;
                    }
                    else
                    {
                        ConnectPopupButton.Background = GuiHelper.BrushSpeed;
                        ConnectPopupButtonText.Text = "Ok";

                        ConnectPopupText.Text = GuiHelper.GetString("Error");
                        if (error != "")
                        {
                            ConnectErrorText.Text = "(" + error + ")";
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                // Any exception in the steps above ends the connect and shows its message as the
                // error detail.
                IsInConnecting = false;
                ConnectPopupButton.Background = GuiHelper.BrushSpeed;
                ConnectPopupButtonText.Text = "Ok";
                ConnectPopupText.Text = GuiHelper.GetString("Error");
                ConnectErrorText.Text = "(" + ex.Message + ")";
            }
        }



        public void Press(Point p)
        {
            // Press only records when each control was touched; all decisions are made in Release.
            if (GuiHelper.IsPointInControl(p, bConnect))
            {
                ConnectClick = DateTime.Now;
            }
            if (GuiHelper.IsPointInControl(p, bSearchAgain))
            {
                SearchClick = DateTime.Now;
            }
            if (GuiHelper.IsPointInControl(p, IPAddressHeader))
            {
                ConnectAccordingToOptionClick = DateTime.Now;
            }
        }

        public void Release(Point p)
        {
            // Within 800 ms of a double-click connect the release is dropped. After that window
            // the mark is cleared, so it suppresses at most one gesture.
            if (DoubleClickEvent != DateTime.MinValue)
            {
                if (DateTime.Now.Subtract(DoubleClickEvent).TotalMilliseconds < 800)
                {
                    return;
                }
            }
            DoubleClickEvent = DateTime.MinValue;

            // While the popup is shown, only its button reacts, and panel controls underneath are
            // ignored.
            if (ConnectPopup.IsVisible == true)
            {
                if (GuiHelper.IsPointInControl(p, ConnectPopupButton))
                {
                    // During a connect the button aborts: it hides the popup, sets the flag polled
                    // by the worker task and asks the interface to abort. Otherwise it closes the
                    // popup and raises Done only if the MSR or HBS interface is online.
                    if (IsInConnecting == true)
                    {
                        gridPopup.Visibility = ConnectPopup.Visibility = Visibility.Collapsed;
                        this.AbortConnect = true;
                        MSRInterface.GetInstance.AbortConnect();

                    }
                    else
                    {
                        gridPopup.Visibility = ConnectPopup.Visibility = Visibility.Collapsed;

                        if (MSRInterface.GetInstance.IsOnline == true)
                        {
                            Done?.Invoke(this, new EventArgs());
                        }
                        else if (HBSInterface.GetInstance.IsOnline)
                            Done?.Invoke(this, new EventArgs());
                    }
                }

            }
            else
            {
                var result = VisualTreeHelper.HitTest(this, p);

                // A hold over 10 seconds connects to the first word of the stored ParaControl
                // address, if that word is longer than 2 characters, after trimming a trailing
                // comma. A shorter hold starts a new search. A release with no recorded press also
                // exceeds 10 seconds, but because SearchClick is MinValue it does nothing.
                if (GuiHelper.IsPointInControl(p, bSearchAgain))
                {
                    if ((DateTime.Now.Subtract(SearchClick).TotalSeconds > 10))
                    {
                        if(SearchClick!=DateTime.MinValue)
                        {
                            var lastip = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(OptionString))).Value.Split(' ')[0];
                          
                            if (lastip.Length > 2)
                            {
                                // Trims one trailing comma, so "abc," becomes "abc".
                                if (lastip.EndsWith(",")) lastip = lastip.Substring(0, lastip.Length - 1);
                                DoConnectClick(lastip);
                            }
                            SearchClick = DateTime.MinValue;
                        }
                        SearchClick = DateTime.MinValue;
                        return;
                    }
                    else
                    {
                        StartNewSearch();
                    }
                }
                // A hold over 5 seconds connects to the first word of the Basic_IPAddress_153
                // option; a tap connects to the selection unless a connect is running. A release
                // without a recorded press counts as a long hold, but with ConnectClick at
                // MinValue it only returns.
                if (GuiHelper.IsPointInControl(p, bConnect))
                {
                    if ((DateTime.Now.Subtract(ConnectClick).TotalSeconds > 5))
                    {
                        if (ConnectClick != DateTime.MinValue)
                        {
                            var lastip = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_153, typeof(OptionString))).Value.Split(' ')[0];
                            if (lastip.EndsWith(",")) lastip = lastip.Substring(0, lastip.Length - 1);

                            DoConnectClick(lastip);
                        }
                        else
                            ConnectClick = DateTime.MinValue;
                        return;
                    }
                    else
                    {
                        if (IsInConnecting == false)
                        {
                            DoConnectClick(null);
                        }

                    }
                }
                if (GuiHelper.IsPointInControl(p, IPAddressHeader))
                {
                    // Same pattern as the connect button, but a long hold uses the stored
                    // ParaControl address.
                    if ((DateTime.Now.Subtract(ConnectAccordingToOptionClick).TotalSeconds > 5))
                    {
                        if (ConnectAccordingToOptionClick != DateTime.MinValue)
                        {


                            var lastip = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(OptionString))).Value.Split(' ')[0];
                            if (lastip.EndsWith(",")) lastip = lastip.Substring(0, lastip.Length - 1);
                            DoConnectClick(lastip);
                        }
                        else
                            ConnectAccordingToOptionClick = DateTime.MinValue;
                        return;
                    }
                    else
                    {
                        if (IsInConnecting == false)
                        {
                            DoConnectClick(null);
                        }

                    }

                }
                ConnectAccordingToOptionClick = DateTime.MinValue;
                // The tile opens the FTMS settings only when DoSetHRAVailable has not given it the
                // locked brush.
                if (GuiHelper.IsPointInControl(p, FTMS) && FTMS.Background != GuiHelper.BrushLockedElement)
                {
                    GuiState.TheInstance.CurrentState = State.FTMSSettings;
                }
            }
        }

        private void DoConnectClick(string ip)
        {
            // Needs either a selected device or an explicit address. If the target is the current
            // MSR or HBS connection, this disconnects instead of connecting. Otherwise, a list
            // device whose firmware is not marked good gets an explanatory popup and no connect.
            // The simulator and explicit addresses skip that check, because dev stays null for an
            // explicit address.
            if (ResultsListView.SelectedItem is UDPBroadcast.UDPDevice || (ip != null))
            {
                // Resets the popup to its plain layout. The wrong-terminal-version case below adds
                // a 230-pixel margin for the QR panel and narrows the text to 950.
                StackQR.Visibility = Visibility.Collapsed;
                StackText.Margin = new Thickness(0);
                ConnectPopupText.MaxWidth = 1100;
                string targetip;
                UDPBroadcast.UDPDevice dev = null;

                if (ip == null)
                {
                    dev = ResultsListView.SelectedItem as UDPBroadcast.UDPDevice;
                    targetip = ((UDPBroadcast.UDPDevice)(ResultsListView.SelectedValue)).IP;
                }
                else
                    targetip = ip;

               if (MSRInterface.GetInstance.IsOnline == true && MSRInterface.GetInstance.GetConnectionParameter == targetip)
                {
                    MSRInterface.GetInstance.DisposeDevice(true, true);

                    // After a deliberate disconnect, error E160 is raised to mark that no machine
                    // connection exists.
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", -1, true, "");
                    SetConnectText();

                }
                else if (HBSInterface.GetInstance.IsOnline && HBSInterface.GetInstance.GetConnectionParameter == targetip)
                {
                    HBSInterface.GetInstance.DisposeDevice();
                    SetConnectText();

                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", -1, true, "");
                }
                else 
                {
                    if (dev == null || dev != UDPBroadcast.SimuDevice)
                    {
                        // The firmware verdict is carried as a brush, and any value other than
                        // BrushGoodFirmware blocks the connect.
                        if (dev != null && dev.FirmwareGood != UDPBroadcast.UDPDevice.BrushGoodFirmware)
                        {
                            if (dev.IsMCU5)
                            {
                                ConnectPopupText.Text = GuiHelper.GetString("ToOldMCU5Version");
                            }
                            else
                            {
                                ConnectPopupText.Text = GuiHelper.GetString("WrongTerminalSoftwareVersion");
                                StackQR.Visibility = Visibility;
                                StackText.Margin = new Thickness(230, 0, 0, 0);
                                ConnectPopupText.MaxWidth = 950;
                            }
                            ConnectPopupButtonText.Text = GuiHelper.GetString("OK");
                            ConnectPopupButton.Background = GuiHelper.BrushSpeed;
                            gridPopup.Visibility = ConnectPopup.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // Drops an existing MSR connection first; StartConnecting disposes the
                            // device again on its worker task.
                            if (MSRInterface.GetInstance.IsOnline == true) MSRInterface.GetInstance.DisposeDevice(true, true);
                            StartConnecting(ip);
                        }
                    }
                    else
                    {
                        if (MSRInterface.GetInstance.IsOnline == true) MSRInterface.GetInstance.DisposeDevice(true, true);
                        StartConnecting(ip);
                    }
                }
            }
        }

        private void UpdateOnly_UpdateProgress(object sender, UpdateProgressEventArgs e)
        {
            // Blocks the reporting thread until the dispatcher has shown the percentage; for
            // example, 42 is shown with ": 42%" after the localized label.
            this.Dispatcher.Invoke((Action)(() =>
            {
                ConnectPopupText.Text = GuiHelper.GetString("DataTransferState") + ": " + e.Percent + "%";
            }));
        }

        public void Reset()
        {
            // Starts a fresh search and returns the popup and buttons to their idle state. The
            // connect button becomes Gray with a selection and LightGray without one, which
            // HandleDoubleClick treats as disabled.
            if (SearchIsInProgess == false)
            {
                SearchAgainText.Text = GuiHelper.GetString("Search");
            }
            else
            {
                SearchAgainText.Text = GuiHelper.GetString("Searching");
            }
            StartNewSearch();

            gridPopup.Visibility = ConnectPopup.Visibility = Visibility.Collapsed;

            ConnectPopupText.Text = GuiHelper.GetString("PleaseWait");
            ConnectErrorText.Text = "";


            ConnectPopupButtonText.Text = GuiHelper.GetString("Abort");
            ConnectPopupButton.Background = GuiHelper.BrushAbort;
            var device = ResultsListView.SelectedItem as UDPBroadcast.UDPDevice;
            bConnect.Background = device == null ? Brushes.LightGray : Brushes.Gray;
            SetConnectText();
            // Shows the address stored in the Basic_IPAddress_153 option, which a long hold on the
            // connect button uses.
            IPAddress.Text = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_153, typeof(OptionString))).Value;
        }

        private void SetConnectText()
        {
            // Chooses the connect label from the selection. A row matching the current HBS or MSR
            // connection gives the disconnect text, and the simulator's connection parameter gives
            // the simulator text. Any other row, or no selection, gives the connect text. It reads
            // the list, so it runs on the UI thread.
            if (ResultsListView.SelectedValue == null)
            {
                Connect_Text.Text = GuiHelper.GetString("ConnectToSelected");
            }
            else
            {
                var ip = ((UDPBroadcast.UDPDevice)(ResultsListView.SelectedValue)).IP;
                if (HBSInterface.GetInstance.IsOnline && HBSInterface.GetInstance.GetConnectionParameter == ip)
                {
                    Connect_Text.Text = GuiHelper.GetString("DisconnectCurrentDevice");
                }
                else if (MSRInterface.GetInstance.IsOnline == true && MSRInterface.GetInstance.GetConnectionParameter == ip)
                {
                    Connect_Text.Text = GuiHelper.GetString("DisconnectCurrentDevice");
                }
                else if (ip == MSRSimulation.SimuConnectionParameter)
                {
                    Connect_Text.Text = GuiHelper.GetString("UseSimulator");
                }
                else
                {
                    Connect_Text.Text = GuiHelper.GetString("ConnectToSelected");
                }
            }
        }

        private void StartNewSearch()
        {
            // The E160 auto-reset time is cleared on every call, even when the search is refused
            // below.
            ErrorManagement.GetInstance.DeleteAutoResetE160Time();

            bool preventsearch = false;
            // The search is refused while the remote MSR is connecting or an MCU5, coscomv4,
            // ergoline or own search is running. The first matching cause is logged, and a popup
            // with the value 2 is shown.
            if (MSRRemote.Instance.InConnecting)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Tried to start pc6 search while MSR Remote is already connecting");
                preventsearch = true;
            }
            else if (MSRMCU5.IsSearching)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Tried to start pc6 search while MSR MCU5 is already searching");
                preventsearch = true;
            }
            else if (coscomv4HBS.IsSearching)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Tried to start pc6 search while HBS coscom v4 is already searching");
                preventsearch = true;
            }
            else if (ErgolineHBS.IsSearching)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Tried to start pc6 search while HBS ergoline already searching");
                preventsearch = true;
            }
            else if (SearchIsInProgess)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Tried to start pc6 search while already searching");
                preventsearch = true;
            }
            if (preventsearch)
            {
                GuiHelper.SetPopup(GuiHelper.GetString("AlreadySearching"), 2);
            }
            else
            {

                // Arms the one-shot label reset that the one-second timer performs once this
                // search has ended.
                NeedSearchEndReset = true;
                SearchAgainText.Text = GuiHelper.GetString("Searching");

                SearchStatus.Visibility = Visibility.Collapsed;

                // Clears the device list before the broadcast, so only devices found by this
                // search fill it.
                UDPBroadcast.Instance.Reset();

                // DoSearch returns at once, so the broadcast is sent while the serial searches run
                // in the background.
                DoSearch();
                UDPBroadcast.Instance.SendPC6Broadcast();
            }
        }

        #region IGuiDialog
        /// <summary>
        /// Forwards Keyboard input.
        /// </summary>
        /// <param name="key">The key that was pressed or released.</param>
        /// <param name="isDown">True on KeyDown, false on KeyUp.</param>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }
        #endregion

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }


        #region OtherFunction
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // The constructor also calls this once to set the initial texts.
            SetConnectText();

            AvailableDevices.Text = GuiHelper.GetString("AvailableDevices");
            IPAddressHeader.Text = GuiHelper.GetString("OwnIPAddress");
            TerminalIP1.Text = GuiHelper.GetString("TerminalIP1");
            TerminalIP2.Text = GuiHelper.GetString("TerminalIP2");
            FTMS_Text.Text = GuiHelper.GetString("FTMSSettingsHeader");
        }

        /// <summary>
        /// Skips Bluetooth ports, the TWN4 port and both BLED112 ports, matched by exact port
        /// name.
        /// </summary>
        private void SearchAllSerial()
        {
            DescriptionCache.GetInstance.UseCache = true;
            string[] portnames = SerialPort.GetPortNames();

            string TWNPort = TWN4Basic.GetTWNPortName(0);
            SerialPort BLE112SPsensor = BLED112_API.GetPort(BLED112_API.InstanceType.Sensor);
            SerialPort BLE112SPFTMSMaster = BLED112_API.GetPort(BLED112_API.InstanceType.FTMSMaster);

            List<ITransport> comlist_serial = SerialTransport.getIXDOPComs(new SerialTransportParameter(19200));

            foreach (string port in portnames)
            {
                if (NativeMethods.IsBluetoothPort(port))
                    continue;
                if (TWNPort != null && TWNPort != "")
                {
                    if (port == TWNPort)
                    {
                        continue;
                    }
                }
                if (BLE112SPsensor != null && BLE112SPsensor.PortName != "")
                {
                    if (BLE112SPsensor != null)
                    {
                        var w = BLE112SPsensor.PortName;
                        if (w != null)
                        {
                            if (port == w)
                            {
                                continue;
                            }
                        }
                    }
                }
                if (BLE112SPFTMSMaster != null && BLE112SPFTMSMaster.PortName != "")
                {
                    if (BLE112SPFTMSMaster != null)
                    {
                        var r = BLE112SPFTMSMaster.PortName;
                        if (r != null)
                        {
                            if (port == r)
                            {
                                continue;
                            }
                        }
                    }
                }
            }
        }

        #region connection


        internal void DoSearch()
        {
            // Runs the MCU5, coscomv4 and ergoline searches one after another on a worker task and
            // returns at once. SearchIsInProgess is true while they run, and the one-second timer
            // picks up their end.
            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Start PC6 Search");

            Task.Run(async () =>
            {
                SearchIsInProgess = true;
                await MSRMCU5.StartSearchDevices();
                await coscomv4HBS.DoSearch();
                await ErgolineHBS.DoSearch();
                  SearchIsInProgess = false;
                  Logger.Instance.Log(Logger.LogLevel.ShortTermError, "PC6 Search done");

            });

        }
        #endregion
        #endregion

        #region IGuiDialog Members

        public bool DoGUIBack()
        {
            // Returns false for every call.
            return false;
        }

        #endregion
    }
}
