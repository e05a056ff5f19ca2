/*
 * Reacts to a window key event by handing clipboard text to the software-update view, and holds
 * small helpers run during startup or after options change. The helpers connect the main MSR
 * interface and, in some configurations, an MSRMini; open the heart-rate manager; show or close a
 * hydraulic debug window; and connect an MCU5 or remote treadmill. Connection failures become
 * ErrorManagement entries rather than exceptions. A successful MCU5 or remote connection resets
 * error E160 and registers the device with UDPBroadcast. Mcu5Connection.selectedName and
 * RemoteConnection.ipToConnect must be set before their Connect is called.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MCU_VI.GUI;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Service;

namespace MCU_VI
{

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Acts only while the GUI is in the SoftwareUpdate state, so key events in any other state
        /// are ignored. Any clipboard failure is swallowed, so a failed read changes nothing in the
        /// view.
        /// </summary>
        private async void GUI_Lumo_KeyDown(object sender, WindowTouchMouseEventArgs e)
        {
            if (GuiState.TheInstance.CurrentState == global::MCU_VI.GUI.State.SoftwareUpdate)
            {
                try
                {
                    var dataPackageView = Windows.ApplicationModel.DataTransfer.Clipboard.GetContent();
                    // Only plain text is forwarded; clipboard content in any other format is
                    // ignored.
                    if (dataPackageView.AvailableFormats.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.Text))
                    {
                        var text = await dataPackageView.GetTextAsync();
                        MySoftwareUpdateView.ClipboardData(text);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        [Serializable]
        private sealed partial class BackgroundTasks
        {
            #pragma warning disable CS1998
            /// <summary>
            /// Tries the main MSR connection with empty host and port strings and TLS on. If it
            /// fails, E153 is added unless it is already active, without a second report for a
            /// long-lasting error.
            /// </summary>
            internal async Task ConnectMsrAsync()
            #pragma warning restore CS1998
            {
                string resultString;
                if(!MSRInterface.GetInstance.TryConnect("", "", out resultString, useTLS: true))
                {
                    ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive(reportTwiceOnLongTermError: false);
                }

                // The MSRMini connection is attempted only in the UT configuration, not on the
                // MCU5 touch panel PC, and only when the main interface is the simulation.
                if (
                        OptionsManagement.GetInstance.IsUT && 
                        !OptionsManagement.GetInstance.IsMCU5TouchPanelPC)
                {
                    if(MSRInterface.GetInstance is global::MCU_VI.Logic.Control.MSR.Simulation.MSRSimulation)
                    {
                        try
                        {
                            // Runs the blocking TryConnect on the thread pool and awaits it. A
                            // failed connect adds E153_MSRMini with a 2.5 auto-reset. Exceptions
                            // from the attempt are discarded.
                            await Task.Run(() =>
                            {
                                string resultString2;
                                if (!MSRMini.GetInstance.TryConnect("", "", out resultString2, false))
                                { 
                                    ErrorManagement.GetInstance.AddError(
                                        ErrorManagement.RunningMachineError.E153_MSRMini, shortText: "", autoReset: 2.5, hideOnButton: true);
                                }
                            });

                        }
                        catch (Exception)
                        {
                            
                        }
                        
                    }
                    
                }
            }

            #pragma warning disable CS1998
            /// <summary>
            /// Contains no await, so Open runs synchronously before the returned task completes.
            /// Any exception from Open is swallowed.
            /// </summary>
            internal async Task OpenHeartRateAsync()
            #pragma warning restore CS1998
            {
                try
                {
                    HeartRateManager.Instance.Open();
                }
                catch (Exception)
                {
                }
            }
        }

        private sealed class HydraulicSimulationWindow
        {
            public Window w;
            public global::MCU_VI.Logic.Service.Hydraulic.HydraulicDebugView v;

            /// <summary>
            /// Meant as a handler for an options-imported event. An elevator-type option value of
            /// 16 builds and shows a topmost 450 by 600 debug window. Any other value closes a
            /// window opened earlier, if there is one.
            /// </summary>
            internal void OnOptionsImported(object o, EventArgs e)
            {
                if (OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_ElevatorType_123) == 16)
                {
                    this.w = new Window();
                    this.v = new global::MCU_VI.Logic.Service.Hydraulic.HydraulicDebugView();
                    this.v.Init();
                    this.w.Content = this.v;
                    this.w.Width = 450.0;
                    this.w.Height = 600.0;
                    this.w.Title = "Hydraulik Simulation";
                    this.w.Topmost = true;
                    this.w.Show();
                    // Ties the debug window's lifetime to the main window, so it does not stay
                    // open after the application window closes.
                    System.Windows.Application.Current.MainWindow.Closing += (s1, e1) => w.Close();
                }
                else if (this.w != null)
                {
                    try
                    {
                        this.w.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private sealed class Mcu5Connection
        {

            internal void Connect()
            {
                string errorText;
                // Passes null as the first argument and selectedName as the second. On success,
                // the device is announced under the "TreadmillMCU5" label with the MCU5 serial
                // text and firmware version.
                if (global::MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.TryConnect(null, this.selectedName, true, out errorText))
                {
                    ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error);
                    string firmwareDetails;
                    string firmwareVersion = global::MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.GetFirmwareVersion(out firmwareDetails);
                    UDPBroadcast.Instance.AddUDPDevice(new UDPBroadcast.UDPDevice(this.selectedName, false, "TreadmillMCU5", global::MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.CurrentSerialText, firmwareVersion, "", UDPBroadcast.GetModelName(global::MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.CurrentSerialText), UDPBroadcast.UDPDevice.Type.None, false));
                }
                else
                {
                    // A failed connection raises E160 with the PC6 auto-reset time and hides it on
                    // a button press.
                    ErrorManagement.GetInstance.AddError(
                        ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error,
                        shortText: null,
                        autoReset: ErrorManagement.AutoResetTimePC6_E160,
                        hideOnButton: true);
                }
            }

            public string selectedName;
        }

        private sealed class RemoteConnection
        {
            internal void Connect()
            {
                string errorText;
                // The stored TLS flag picks the port: true gives "10015" and false gives "10005".
                var useTLS = OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.pc6_Intern_LastConnectionWasTLS_158);
                var result = MSRRemote.Instance.TryConnect(ipToConnect, useTLS ? "10015" : "10005", out errorText, useTLS);

                if (result)
                {
                    ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error);
                    string fwString;
                    MSRRemote.Instance.GetFirmwareVersion(out fwString);
                    // The announced serial comes from the Basic_SerialNumber option, while the
                    // model name is derived from the MCU5 instance's serial text. The device is
                    // marked with the TLS flag used for the connection.
                    UDPBroadcast.Instance.AddUDPDevice(new UDPBroadcast.UDPDevice(this.ipToConnect, false, "Treadmill", ((global::MCU_VI.Logic.Service.OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(global::MCU_VI.Logic.Service.OptionString))).Value, fwString, "", UDPBroadcast.GetModelName(global::MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.CurrentSerialText), UDPBroadcast.UDPDevice.Type.None, useTLS));
                }
                else
                {
                    ErrorManagement.GetInstance.AddError(
                        ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error,
                        shortText: null,
                        autoReset: ErrorManagement.AutoResetTimePC6_E160,
                        hideOnButton: true);
                }
            }

            /// <summary>
            /// Serves both as the connection target and as the identifier of the announced UDP
            /// device.
            /// </summary>
            public string ipToConnect;
        }
    }
}
