/*
 * Popup control shown while the program waits for a connection to a PC6 or MCU5 device. It follows
 * whichever MSRInterface instance is active and turns its connection events into a waiting or
 * success view. From that view the user can retry the E160 reset, edit the target IP or serial
 * port, search for devices, or switch the para-control mode and restart the program. Touch input
 * arrives through Press and Release, which route to whichever overlay is open before the control's
 * own buttons. The host reacts through AbortConnect and RestartDevice, and LockSave pairs an
 * options save with the OptionsSaved pulse before a restart.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Screens.OptionSettings;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Service;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MCU_VI.GUI.Popups
{
    public partial class PC6Connecting : UserControl, IGuiDialog
    {
        /// <summary>
        /// One-shot timer started by the Try-again press; when it fires in Window mode it shows
        /// bTryAgain again, so the button stays hidden for 12 s after each try.
        /// </summary>
        private System.Timers.Timer MyTimer;
        /// <summary>
        /// Device-search overlay; it is a child of MainGrid only while a search is open, and that
        /// membership is what Press, Release and Reset test to route input.
        /// </summary>
        private SelectPC6Device MySelectPC6Device;

        /// <summary>
        /// Raised to close the popup: by the Abort or Ok buttons, or by SetMode when a connection
        /// succeeds in Remote mode.
        /// </summary>
        public event EventHandler AbortConnect;

        /// <summary>
        /// Forwards the Restart event of the device-search overlay to the host.
        /// </summary>
        public event EventHandler RestartDevice;

        /// <summary>
        /// Moves the handlers from the old MSR instance to the new one, so ConnectionChanged from
        /// the replaced instance no longer reaches SetMode.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.ConnectionChanged -= new EventHandler<ConnectionChangedEventArgs>(Instance_ConnectionChanged);
            }

            // NewInstance is dereferenced without a null check, so every instance-changed event
            // must carry a new instance.
            e.NewInstance.ConnectionChanged += new EventHandler<ConnectionChangedEventArgs>(Instance_ConnectionChanged);

            if (e.OldInstance is MCU_VI.Logic.Control.MSR.Remote.MSRRemote)
            {
                (e.OldInstance as MCU_VI.Logic.Control.MSR.Remote.MSRRemote).InvalidSWVersion -= new EventHandler<MCU_VI.Logic.Control.MSR.Remote.MSRRemote.InvalidPC6UTVersionEventArgs> (PC6Connecting_InvalidSWVersion);
            }

            // The version-mismatch handler is attached only when para control is active and the
            // new instance is an MSRRemote.
            if (Logic.Service.OptionsManagement.GetInstance.IsParaControl() && e.NewInstance is MCU_VI.Logic.Control.MSR.Remote.MSRRemote)
            {
                (e.NewInstance as MCU_VI.Logic.Control.MSR.Remote.MSRRemote).InvalidSWVersion += new EventHandler<MCU_VI.Logic.Control.MSR.Remote.MSRRemote.InvalidPC6UTVersionEventArgs>(PC6Connecting_InvalidSWVersion);
            }
        }

        public PC6Connecting()
        {
            InitializeComponent();

            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // Passing the current instance as both old and new makes the handler remove and then
            // re-add the subscriptions, leaving one of each attached at startup.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));

            MySelectPC6Device = new SelectPC6Device();
            MySelectPC6Device.Restart += MySelectPC6Device_Restart;
            MySelectPC6Device.Done += MySelectPC6Device_Done;
            NewIPInput.AbortInput += NewIPInput_AbortInput;
            NewIPInput.Apply += NewIPInput_Apply;
            NewSerialPortInput.AbortChange += NewIPInput_AbortInput;
            NewSerialPortInput.Apply += NewSerialPortInput_Apply;

            MyTimer = new System.Timers.Timer();
            MyTimer.Elapsed += Mytimer_Elapsed;
            MyTimer.Interval = 12000.0;
            // With AutoReset off, each Start raises Elapsed once after 12000 ms.
            MyTimer.AutoReset = false;

            Logic.Service.OptionsManagement.GetInstance.OptionsSaved += GetInstance_OptionsSaved;
            MCU_VI.GUI.Common.ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;

            // Show the Try again button only in UT and when controlled per PC6
            if(Logic.Service.OptionsManagement.GetInstance.ParaControlType == Logic.Service.OptionsManagement.ParaControlTypeEnum.Remote && Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(Logic.Service.OptionsManagement.AvailableOptions.Basic_IsParaControl_992) == 2 && Logic.Service.OptionsManagement.GetInstance.IsUT)
            {
                bTryAgain.Visibility = Visibility.Visible;
                StackNextTry.Visibility = Visibility.Visible;
            }
            else if(Logic.Service.OptionsManagement.GetInstance.ParaControlType == Logic.Service.OptionsManagement.ParaControlTypeEnum.Remote && Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(Logic.Service.OptionsManagement.AvailableOptions.Basic_IsParaControl_992) != 2 && !Logic.Service.OptionsManagement.GetInstance.IsUT)
            {
                // Remote mode with option 992 not equal to 2 and not UT hides only the Try-again
                // button; the next-try countdown stays visible.
                bTryAgain.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Any other combination hides the countdown stack and leaves bTryAgain as the XAML
                // sets it.
                StackNextTry.Visibility = Visibility.Collapsed;
            }
            // Labels are filled before Reset so that the texts Reset sets are not cleared again
            // afterwards.
            HandleLanguageChanged(this, new EventArgs());
            this.Reset();
        }

        private void MySelectPC6Device_Restart(object sender, EventArgs e)
        {
            RestartDevice?.Invoke(this, new EventArgs());
        }

        private void MySelectPC6Device_Done(object sender, EventArgs e)
        {
            // Removing the overlay hands Press and Release back to this control's own buttons and
            // shows the target that may have been chosen.
            MainGrid.Children.Remove(MySelectPC6Device);
            SetConnectIPText();
        }

        private void NewSerialPortInput_Apply(object sender, EventArgs e)
        {
            (Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(Logic.Service.OptionSelection)) as Logic.Service.OptionSelection).SelectedIndex = this.NewSerialPortInput.SelectedIndex;
            // Save may raise OptionsSaved, which pulses LockSave; with no thread waiting, the
            // pulse has no effect.
            Logic.Service.OptionsManagement.GetInstance.Save ();
            this.SetConnectIPText();
            NewSerialPortInput.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Monitor object shared by the mode-change path in Release, which waits on it after Save,
        /// and GetInstance_OptionsSaved, which pulses it.
        /// </summary>
        private object LockSave = new object();
        private void GetInstance_OptionsSaved(object sender, EventArgs e)
        {
            lock (LockSave)
            {
                // Wakes a thread blocked in Monitor.Wait on LockSave so the restart can proceed
                // before the 5 s timeout.
                Monitor.Pulse(LockSave);
            }
        }

        void Instance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // ConnectionChanged may arrive on a non-UI thread; SetMode marshals itself to the
            // dispatcher.
            SetMode(e.IsConnected);
        }

        // Handle the case in which the PC6 and UT software are incompatible
        void PC6Connecting_InvalidSWVersion(object sender, MCU_VI.Logic.Control.MSR.Remote.MSRRemote.InvalidPC6UTVersionEventArgs e)
        {
            // Show error message
            Dispatcher.InvokeAsync(() => { this.ErrorPC6Connecting.Text = GuiHelper.GetString("InvalidPC6UTVersion") + Environment.NewLine + "(PC6: " + MCU_VI.Logic.Service.OptionsManagement.SoftwareVersion + ", UT: " + e.FwUT + ")"; }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the button change is posted to the dispatcher;
        /// outside Window mode the timer end changes nothing.
        /// </summary>
        private void Mytimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.ParaControlType == MCU_VI.Logic.Service.OptionsManagement.ParaControlTypeEnum.Window)
            {
                Dispatcher.InvokeAsync(() => 
                {
                    bTryAgain.Visibility = Visibility.Visible;
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        private void GetInstance_SecondTimer(object sender, EventArgs e)
        {
            // Called once per second; the countdown is updated only in Remote mode or when the
            // active interface is an MSRMCU5.
            if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.ParaControlType == MCU_VI.Logic.Service.OptionsManagement.ParaControlTypeEnum.Remote || MCU_VI.Logic.Control.MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    int secsToNextTry = MCU_VI.Logic.Service.ErrorManagement.GetInstance.SecsToNextAutoResetE160;
                    // A value of -1 means no automatic E160 reset is pending. It clears the error
                    // text and shows "-"; otherwise 7 is shown as "7 s".
                    if (secsToNextTry != -1)
                    {
                        NextTrySecs.Text = secsToNextTry.ToString() + " s";
                    }
                    else
                    {
                        ErrorPC6Connecting.Text = "";
                        NextTrySecs.Text = "-";
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Called from connection events and from the Try-again task, so when it is off the UI
        /// thread it re-posts itself asynchronously with the same argument.
        /// </summary>
        private void SetMode(bool success)
        {
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() => { SetMode(success); }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {

                // Show the Try again button only in UT and when controlled per PC6
                if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.ParaControlType == MCU_VI.Logic.Service.OptionsManagement.ParaControlTypeEnum.Remote && MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_IsParaControl_992) == 2 && MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsUT)
                {
                    bTryAgain.Visibility = Visibility.Visible;
                }

                StackSuccess.Visibility =  success ? Visibility.Visible : Visibility.Collapsed;
                // On failure, the mode-change button appears only when IsParaControl(true) and
                // IsUT both hold; on success it is always hidden.
                bChangeMode.Visibility = success ? Visibility.Collapsed : (MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsParaControl(true) && MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsUT) ? Visibility.Visible : Visibility.Collapsed;

                // The non-short-circuit & evaluates both operands but gives the same result as &&.
                // A successful Remote connection closes the popup at once.
                if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.ParaControlType == MCU_VI.Logic.Service.OptionsManagement.ParaControlTypeEnum.Remote & success)
                {
                    AbortConnect?.Invoke(this, new EventArgs());
                }
            }
        }

        private void NewIPInput_Apply(object sender, EventArgs e)
        {
            (Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(Logic.Service.OptionString)) as Logic.Service.OptionString).Value = this.NewIPInput.CurrentValueString;
            Logic.Service.OptionsManagement.GetInstance.Save ();
            this.SetConnectIPText();
            NewIPInput.Visibility = Visibility.Collapsed;
        }

        private void SetConnectIPText()
        {
            // Selection value 2 of option 992 means the target is the IP address of option 154;
            // any other value shows the MCU5 serial port of option 157.
            if(Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(Logic.Service.OptionsManagement.AvailableOptions.Basic_IsParaControl_992) == 2)
            {
                CurrentIPPC6.Text = (Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(Logic.Service.OptionString)) as Logic.Service.OptionString).Value;
            }
            else
            {
                CurrentIPPC6.Text = (Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(Logic.Service.OptionSelection)) as Logic.Service.OptionSelection).ValueToString();
            }
        }

        /// <summary>
        /// Shared abort handler for both editors; it hides whichever one is open.
        /// </summary>
        private void NewIPInput_AbortInput(object sender, EventArgs e)
        {
            NewIPInput.Visibility = Visibility.Collapsed;
            NewSerialPortInput.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// External keys are ignored by this popup.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            SelectUDPText.Text = GuiHelper.GetString("Select");
            ChangeNote.Text = GuiHelper.GetString("ChangePC6TerminalMode");
            AbortModusWechsel.Text = GuiHelper.GetString("Abort");
            IPAddressHeader.Text = GuiHelper.GetString("OwnIPAddress");
            Abort.Text = GuiHelper.GetString("Abort");
            ChangeText.Text = GuiHelper.GetString("Change");
            WaitingForPC6.Text = GuiHelper.GetString("WaitingForPC6");
            NextTry.Text = GuiHelper.GetString("NextTry");

            // The mode-change label names the other target: value 2 offers MCU5 and any other
            // value offers MCU6, matching the toggle in Release.
            if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(Logic.Service.OptionsManagement.AvailableOptions.Basic_IsParaControl_992) == 2)
            {
                OpNoText.Text = "OP154:";
                usingIP.Text = MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(OptionString)).OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage];
                ChangeTextMCU5.Text = GuiHelper.GetString("ChangeTo") + " MCU5";
            }
            else
            {
                OpNoText.Text = "OP157:";
                usingIP.Text = MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection)).OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage];
                ChangeTextMCU5.Text = GuiHelper.GetString("ChangeTo") + " MCU6";
            }
            TerminalIP1.Text = GuiHelper.GetString("TerminalIP1");
            TerminalIP2.Text = GuiHelper.GetString("TerminalIP2");
            TryAgainText.Text = GuiHelper.GetString("ConnectBLE");
            PC6Success.Text = GuiHelper.GetString("ConnectionEstablished");
            // Clearing the error here means a language change also removes a shown
            // version-mismatch message.
            ErrorPC6Connecting.Text = "";
        }

        /// <summary>
        /// Only the IP editor receives key presses, and only while visible; isDown is not used.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (NewIPInput.Visibility == Visibility.Visible) NewIPInput.KeyboardInput(key);
        }

        /// <summary>
        /// Press goes to the open overlay in priority order: device search, then IP editor, then
        /// serial-port editor. The control's own buttons act only on Release.
        /// </summary>
        public void Press(Point p)
        {
            if (MainGrid.Children.Contains(MySelectPC6Device))
            {
                MySelectPC6Device.Press(p);
            } else if (NewIPInput.Visibility == Visibility.Visible)
            {
                NewIPInput.Press(p);
            } else if(NewSerialPortInput.Visibility == Visibility.Visible)
            {
                NewSerialPortInput.Press(p);
            }
        }

        /// <summary>
        /// Release uses the same overlay priority, then the mode-change confirmation, and then
        /// tests the buttons in order. The first match wins, so at most one action runs per
        /// release.
        /// </summary>
        public void Release(Point p)
        {
            if (MainGrid.Children.Contains (MySelectPC6Device)) {
                MySelectPC6Device.Release (p);
            } else if (NewIPInput.Visibility == Visibility.Visible) {
                NewIPInput.Release (p);
            } else if (NewSerialPortInput.Visibility == Visibility.Visible) {
                NewSerialPortInput.Release (p);
            } else if (StackChangeMode.Visibility == Visibility.Visible)
            {
                if (GuiHelper.IsPointInControl(p, bDoChange))
                {
                    // Switching mode: on a UT with selection value 2, SelectedIndex becomes 1; in
                    // every other case it becomes 2.
                    if(Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(Logic.Service.OptionsManagement.AvailableOptions.Basic_IsParaControl_992) == 2 && Logic.Service.OptionsManagement.GetInstance.IsUT)
                    {
                        (Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IsParaControl_992, typeof(Logic.Service.OptionSelection)) as Logic.Service.OptionSelection).SelectedIndex = 1;
                    }
                    else
                    {
                        (Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IsParaControl_992, typeof(Logic.Service.OptionSelection)) as Logic.Service.OptionSelection).SelectedIndex = 2;
                    }
                    // Save runs under the lock, and Wait releases it until OptionsSaved pulses or
                    // 5000 ms pass, so the restart never blocks for longer than that.
                    lock (LockSave)
                    {
                        Logic.Service.OptionsManagement.GetInstance.Save();
                        Monitor.Wait(LockSave, 5000);
                    }
                    // Starts a new copy of the same executable and shuts this one down, so the new
                    // para-control mode takes effect on start-up.
                    Process.Start(Process.GetCurrentProcess().MainModule.FileName);
                    Application.Current.Shutdown();
                } else if (GuiHelper.IsPointInControl(p, bAbortChange))
                {
                    StackChangeMode.Visibility = Visibility.Collapsed;
                }
            } else if (GuiHelper.IsPointInControl(p, bSelectTCPIP))
            {
                // The overlay is reset and its search started before the broadcast goes out, then
                // it is added to MainGrid so the following touches route to it.
                MySelectPC6Device.Reset ();
                MySelectPC6Device.DoSearch ();
                MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.Instance.SendPC6Broadcast();
                MainGrid.Children.Add (MySelectPC6Device);
            } else if (GuiHelper.IsPointInControl(p, bAbort) && StackSuccess.Visibility == Visibility.Collapsed)
            {
                ErrorPC6Connecting.Text = "";
                AbortConnect?.Invoke(this, new EventArgs ());
            } else if(GuiHelper.IsPointInControl(p, bTryAgain) && bTryAgain.Visibility == Visibility.Visible)
            {
                ErrorPC6Connecting.Text = "";
                // Hiding the button and starting the 12 s timer prevents repeated tries until the
                // timer shows it again (Window mode only).
                bTryAgain.Visibility = Visibility.Collapsed;
                MyTimer.Start();
                Task.Run(() =>
                {
                    // The reset attempt runs off the UI thread; its manualAck result is passed to
                    // SetMode as the success flag.
                    MCU_VI.Logic.Service.ErrorManagement.GetInstance.TryResetError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, true, out bool manualAck, out string error);
                    this.SetMode(manualAck);
                });
            } else if (GuiHelper.IsPointInControl(p, Ok) && StackSuccess.Visibility == Visibility.Visible)
            {
                AbortConnect?.Invoke(this, new EventArgs());
            } else if (GuiHelper.IsPointInControl(p, bChange) && StackSuccess.Visibility == Visibility.Collapsed)
            {
                // On a UT whose selection value is not 2, the serial-port editor opens; every
                // other case edits the IP address of option 154.
                if (Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(Logic.Service.OptionsManagement.AvailableOptions.Basic_IsParaControl_992) != 2 && Logic.Service.OptionsManagement.GetInstance.IsUT)
                {
                    NewSerialPortInput.Visibility = Visibility.Visible;
                    NewSerialPortInput.SetOption(Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection)) as Logic.Service.OptionSelection);
                }
                else
                { 
                    NewIPInput.Visibility = Visibility.Visible;
                    NewIPInput.SetOption(Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(OptionString)) as Logic.Service.OptionString);
                }
            } else if(GuiHelper.IsPointInControl(p, bChangeMode) && bChangeMode.Visibility == Visibility.Visible)
            {
                StackChangeMode.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns the popup to its waiting state: closes the confirmation and the search overlay,
        /// clears the error and refreshes both address texts.
        /// </summary>
        public void Reset()
        {
            StackChangeMode.Visibility = Visibility.Collapsed;

            if (MainGrid.Children.Contains(MySelectPC6Device))
            {
                MainGrid.Children.Remove(MySelectPC6Device);
            }
            ErrorPC6Connecting.Text = "";

            // Called on the UI thread, this runs synchronously, and with false it never raises
            // AbortConnect.
            SetMode(false);
            SetConnectIPText();
            // Shows this device's own address from option 153, separate from the PC6 target
            // address of option 154.
            IPAddress.Text = (MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(Logic.Service.OptionsManagement.AvailableOptions.Basic_IPAddress_153, typeof(Logic.Service.OptionString)) as Logic.Service.OptionString).Value;
        }

        /// <summary>
        /// Returns false for every call.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
