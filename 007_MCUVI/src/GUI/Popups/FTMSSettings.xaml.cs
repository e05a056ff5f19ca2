/*
 * Shows the state of the FTMS service of the BLED112 instance of type FTMSMaster and lets the user
 * start or stop it. The constructor subscribes to the availability, connection-count,
 * running-state and language events. It then runs the availability, running-state and language
 * handlers once, so the view matches the current state before any event arrives. Events may be
 * raised off the UI thread, so each handler moves its control updates onto the Dispatcher. Release
 * only starts or stops advertising; the button colour and text change only in the running-state
 * handler.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.HeartRate.BLED112;
using MCU_VI.Logic.Service;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaktionslogik für FTMSSettings.xaml
    /// </summary>
    public partial class FTMSSettings : UserControl, IGuiDialog
    {
        public FTMSSettings()
        {
            InitializeComponent();
            BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).HeartRateAvailibilityChanged += FTMSSettings_HeartRateAvailibilityChanged;
            // Applies the current availability once at construction; GoBack still happens only if
            // Parent is non-null at that moment.
            FTMSSettings_HeartRateAvailibilityChanged(this, new EventArgs());
            BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).FTMSConnectionCountChanged += FTMSSettings_FTMSConnectionCountChanged;
            BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).FTMSRunningChanged += FTMSSettings_FTMSRunningChanged;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            FTMSSettings_FTMSRunningChanged(this, new EventArgs());
            HandleLanguageChanged(null, null);
        }

        private void FTMSSettings_HeartRateAvailibilityChanged(object sender, EventArgs e)
        {
            // Events can come from a non-UI thread, so the handler re-queues itself on the
            // Dispatcher and returns; the checks below then run only on the UI thread.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { FTMSSettings_HeartRateAvailibilityChanged(sender, e); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            if (!BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).IsHeartRateFunctionAvailable)
            {
                // GoBack is called only while this control is attached to a parent, i.e. currently
                // shown; when detached the event is ignored.
                if (Parent != null)
                    GuiState.TheInstance.GoBack();
            }
            else
            {
                // Even with heart rate available, a true Basic_HeartRateFTMSLocked_215 option
                // closes the popup.
                if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_HeartRateFTMSLocked_215) && Parent != null)
                    GuiState.TheInstance.GoBack();
            }
        }

        /// <summary>
        /// Also called from the constructor with null arguments, so sender and e must stay unused;
        /// a connection count of 0 gives "FTMSDisconnected", any count above 0 gives
        /// "FTMSConnected".
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Headline1.Text = GuiHelper.GetString("FTMSSettingsHeadLine");
            Header.Text = GuiHelper.GetString("FTMSSettingsHeader");
            DeviceConnected.Text = BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).GetFTMSConnectionCount > 0 ? GuiHelper.GetString("FTMSConnected") : GuiHelper.GetString("FTMSDisconnected");
            if (BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).FTMSRunning)
                FTMSStateText.Text = GuiHelper.GetString("StopService");
            else
                FTMSStateText.Text = GuiHelper.GetString("StartService");
        }



        private void FTMSSettings_FTMSRunningChanged(object sender, EventArgs e)
        {
            // Always queued with InvokeAsync, even when already on the UI thread, so the update
            // runs after current dispatcher work; running gives the abort brush and stop text,
            // stopped gives the speed brush and start text.
            this.Dispatcher.InvokeAsync(new Action(() =>
            {
                if (BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).FTMSRunning)
                {
                    FTMSState.Background = GuiHelper.BrushAbort;
                    FTMSStateText.Text = GuiHelper.GetString("StopService");

                }
                else
                {
                    this.FTMSState.Background = GuiHelper.BrushSpeed;
                    FTMSStateText.Text = GuiHelper.GetString("StartService");
                }
            }));
        }

        private void FTMSSettings_FTMSConnectionCountChanged(object sender, EventArgs e)
        {
            this.Dispatcher.InvokeAsync(new Action(() =>
            {
                DeviceConnected.Text = BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).GetFTMSConnectionCount > 0 ? GuiHelper.GetString("FTMSConnected") : GuiHelper.GetString("FTMSDisconnected");
            }));
        }

        public void Press(Point p)
        {
        }

        /// <summary>
        /// The OK and FTMSState hit tests are independent checks, so a point inside both would go
        /// back and toggle the service.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, OK))
            {
                GuiState.TheInstance.GoBack();
            }

            if (GuiHelper.IsPointInControl(p, FTMSState))
            {
                // Start and stop run on the thread pool so the UI thread is not blocked; the
                // running flag is read when the task runs, not at the moment of the tap.
                Task.Run(()=> {
                    if (BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).FTMSRunning)
                    {
                        BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).StopFTMSAdvertising();
                    }
                    else
                    {
                        BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).StartFTMSAdvertising();
                    }
                } );
            }
        }
        public void Reset()
        {
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }

    }
}
