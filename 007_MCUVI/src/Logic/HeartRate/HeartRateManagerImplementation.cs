/*
 * Presents a single IHeartRate whose members forward to whichever back end
 * HeartRateManager.ActiveInstance currently holds, so callers keep one object while the back end
 * changes. It is a lazily created singleton; creating it subscribes to HeartRateManagerChanged and
 * then runs HeartRateManager.Init. On each change its handler moves five event subscriptions from
 * the old back end to the new one, and the matching NewInstance_ handlers re-raise those events
 * from this object with the back end's own sender and arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MCU_VI.Logic.HeartRate
{
    internal class HeartRateManagerImplementation : IHeartRate
    {
        #region Singleton
        static HeartRateManagerImplementation MyInstance = null;
        static Object LockMe = new object();

        public static HeartRateManagerImplementation Instance
        {
            get
            {
                // The lock ensures one instance; the field is assigned before Init runs, so Init's
                // change event reaches the subscription the constructor made.
                lock (LockMe)
                {
                    if (MyInstance == null)
                    {
                        MyInstance = new HeartRateManagerImplementation();
                        HeartRateManager.Init();
                    }
                }
                return MyInstance;
            }
        }

        private HeartRateManagerImplementation()
        {
            // Subscribes before wiring the current back end: if ActiveInstance is already set, the
            // direct call below hooks it and Init raises no further change; if it is still null,
            // that call does nothing and Init's change event does the hooking.
            HeartRateManager.HeartRateManagerChanged += HeartRateManager_HeartRateManagerChanged;
            HeartRateManager_HeartRateManagerChanged(this, new HeartRateManagerChangedEventArgs(null, HeartRateManager.ActiveInstance));
        }

        /// <summary>
        /// Unhooks the old back end first so a back end that becomes active again is not subscribed
        /// twice; a null on either side is skipped, as at startup.
        /// </summary>
        private void HeartRateManager_HeartRateManagerChanged(object sender, HeartRateManagerChangedEventArgs e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.DoScanChanged -= NewInstance_DoScanChanged;
                e.OldInstance.HeartRateChanged -= NewInstance_HeartRateChanged;
                e.OldInstance.DevicesChanged -= NewInstance_DevicesChanged;
                e.OldInstance.CurrentSenderChanged -= NewInstance_CurrentSenderChanged;
                e.OldInstance.HeartRateAvailibilityChanged -= NewInstance_HeartRateAvailibilityChanged;
            }
            if (e.NewInstance != null)
            {
                e.NewInstance.DoScanChanged += NewInstance_DoScanChanged;
                e.NewInstance.HeartRateChanged += NewInstance_HeartRateChanged;
                e.NewInstance.DevicesChanged += NewInstance_DevicesChanged;
                e.NewInstance.CurrentSenderChanged += NewInstance_CurrentSenderChanged;
                e.NewInstance.HeartRateAvailibilityChanged += NewInstance_HeartRateAvailibilityChanged;
            }
        }

        /// <summary>
        /// These re-raise handlers pass on the back end's sender rather than this object, and do
        /// nothing when no one listens.
        /// </summary>
        private void NewInstance_HeartRateAvailibilityChanged(object sender, AvailableChangedEventArgs e)
        {
            if (HeartRateAvailibilityChanged != null)
                HeartRateAvailibilityChanged(sender, e);
        }

        private void NewInstance_CurrentSenderChanged(object sender, EventArgs e)
        {
            if (CurrentSenderChanged != null)
                CurrentSenderChanged(sender, e);
        }

        private void NewInstance_DevicesChanged(object sender, EventArgs e)
        {
            if (DevicesChanged != null)
                DevicesChanged(sender, e);
        }

        private void NewInstance_HeartRateChanged(object sender, HeartRateEventArgs e)
        {
            if (HeartRateChanged != null)
                HeartRateChanged(sender, e);
        }

        private void NewInstance_DoScanChanged(object sender, EventArgs e)
        {
            if (DoScanChanged != null)
                DoScanChanged(sender, e);
        }

        #endregion


        public HeartRateSender FiveKHzSender
        {
            get
            {
                // Every forwarding member dereferences ActiveInstance, so a back end must be set;
                // going through HeartRateManager.Instance runs Init first.
                return HeartRateManager.ActiveInstance.FiveKHzSender;
            }
        }

        public bool IsHeartRateFunctionAvailable
        {
            get
            {
                return HeartRateManager.ActiveInstance.IsHeartRateFunctionAvailable;
            }
        }

        public SingleHeartRate CurrentHeartRate
        {
            set
            {
                HeartRateManager.ActiveInstance.CurrentHeartRate = value;
            }

            get
            {
                return HeartRateManager.ActiveInstance.CurrentHeartRate;
            }
        }

        public bool DoScan
        {
            get
            {
                return HeartRateManager.ActiveInstance.DoScan;
            }
            set
            {
                HeartRateManager.ActiveInstance.DoScan = value;
            }
        }

        public Dictionary<string, HeartRateSender> DevicesInRange
        {
            get
            {
                return HeartRateManager.ActiveInstance.DevicesInRange;
            }
        }

        /// <summary>
        /// Callers subscribe here once; the handlers above feed these from whichever back end is
        /// active, so subscriptions survive a switch.
        /// </summary>
        public event EventHandler<HeartRateEventArgs> HeartRateChanged;

        public event EventHandler DevicesChanged;

        public event EventHandler<AvailableChangedEventArgs> HeartRateAvailibilityChanged;

        public event EventHandler CurrentSenderChanged;

        public event EventHandler DoScanChanged;

        public void ApplicationClosing()
        {
            HeartRateManager.ActiveInstance.ApplicationClosing();
        }

        public void ChangeSenderState(string address)
        {
            HeartRateManager.ActiveInstance.ChangeSenderState(address);

        }

        public Task ConnectToSender(string address)
        {
            return HeartRateManager.ActiveInstance.ConnectToSender(address);
        }

        public Task DisconnectMaybeConnected()
        {
            return HeartRateManager.ActiveInstance.DisconnectMaybeConnected();
        }

        public void DisconnectSender(string address, bool restartScan)
        {
            HeartRateManager.ActiveInstance.DisconnectSender(address, restartScan);
        }

        public void FireHeartRateChanged(SingleHeartRate newHR)
        {
            HeartRateManager.ActiveInstance.FireHeartRateChanged(newHR);
        }

        public HeartRateSender GetNearestSender()
        {
            return HeartRateManager.ActiveInstance.GetNearestSender();
        }

        public string getParaControlDevices()
        {
            return HeartRateManager.ActiveInstance.getParaControlDevices();
        }

        public HeartRateSender GetSource()
        {
            return HeartRateManager.ActiveInstance.GetSource();
        }

        public void InitDisconnect()
        {
            HeartRateManager.ActiveInstance.InitDisconnect();
        }

        public Task Open()
        {
            // Unlike the other members, Open does not forward: it obtains the BLED112 sensor
            // instance and initializes the NRF singleton whichever is active, then returns an
            // already completed task.
            MCU_VI.Logic.HeartRate.BLED112.BLED112_API.Instance(MCU_VI.Logic.HeartRate.BLED112.BLED112_API.InstanceType.Sensor);
            MCU_VI.Logic.HeartRate.NRF.NRF_BLE_API.GetInstance.Init();
            return Task.FromResult(0);
        }

        public void SetFiveKHzHeartRate(SingleHeartRate newHR)
        {
            // FiveKHzHeartRate.SetHR reaches the active back end through this method.
            HeartRateManager.ActiveInstance.SetFiveKHzHeartRate(newHR);
        }

        public void SetHeartRateAvailable(bool available)
        {
            HeartRateManager.ActiveInstance.SetHeartRateAvailable(available);
        }

        public void SetNewHeartRateSenders(string senders)
        {
            HeartRateManager.ActiveInstance.SetNewHeartRateSenders(senders);
        }

        public void SetSource(HeartRateSender sender, bool updatePC6)
        {
            HeartRateManager.ActiveInstance.SetSource(sender, updatePC6);
        }

        public void SetSourceAsString(string senderAddress)
        {
            HeartRateManager.ActiveInstance.SetSourceAsString(senderAddress);
        }
    }
}
