/*
 * Tracks heart-rate senders through a BLE device driver and chooses which one feeds the
 * application's heart rate. Init starts background loops, and they run until the app-closing event
 * sets Abort: one calls Open every 10 s, one restarts scanning at most once a minute while DoScan
 * is on, one connects the address held in AddressToConnect, and one drops senders that have
 * stopped advertising. Driver callbacks fill MyDevicesInRange by address, update each sender's
 * connection state, and route measurement and battery notifications through id-to-address maps.
 * When the active MSR instance is MSRRemote, the sender list, the current address and the readings
 * arrive from the remote side as strings and events instead. MyDevicesInRange is guarded by
 * locking the dictionary itself, and lockRestartDiscovering serialises scan restarts with the
 * DoScan setter.
 */
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Service;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.HeartRate;
using System.Linq;
using System.Management;
using XDOP.Core;
using System.Windows;

namespace MCU_VI.Logic.HeartRate.NRF
{
    internal partial class NRF_BLE_API : IHeartRate
    {
        #region Singleton
        /// <summary>
        /// The single instance is created on first access; the getter takes MyLock so that two
        /// threads asking at once still get the same object.
        /// </summary>
        private static NRF_BLE_API MyInstance = null;
        private static object MyLock = new object();
        public static NRF_BLE_API GetInstance
        {
            get
            {
                lock (MyLock)
                {
                    if (MyInstance == null)
                    {
                        MyInstance = new NRF_BLE_API();
                    }
                    return MyInstance;
                }
            }
        }
        #endregion

        /// <summary>
        /// Handle to the opened device and its service interfaces. Close sets all of them to null
        /// together except MyDevInfo, and most operations check MyDevice or MyConnectionService for
        /// null before using them.
        /// </summary>
        XDOP.schemas_galdevia_org.device.IDHPC_NRFBLE_1 MyDevice;
        
        XDOP.schemas_galdevia_org.service.ISConnection MyConnectionService;
        XDOP.schemas_galdevia_org.service.ISHeartrateCentral MyHRCentral;
        XDOP.schemas_galdevia_org.service.ISFirmwareUpdateNRF MyUpdate;
        XDOP.schemas_galdevia_org.service.ISBatteryCentral MyBattery;
        XDOP.schemas_galdevia_org.service.ISDeviceInformationCentral MyDevInfo;
        XDOP.schemas_galdevia_org.service.ISScan MyScan;

        /// <summary>
        /// Firmware version of the connected device. Update compares it byte by byte with bytes 20,
        /// 21 and 22 of a firmware image.
        /// </summary>
        uint NRFMajor = 0;
        uint NRFminor = 0;
        uint NRFpatch = 0;
        /// <summary>
        /// InitDone stops Init from running twice. IsInUpdate blocks scanning, connecting and
        /// disconnecting while firmware is written. Abort ends every background loop.
        /// RemoteBLEDAvailable is what IsHeartRateFunctionAvailable reports when the MSR is remote.
        /// </summary>
        private bool InitDone = false;
        private bool IsInUpdate = false;
        private bool Abort = false;
        private bool RemoteBLEDAvailable = false;

        /// <summary>
        /// The sender whose readings CurrentHeartRate returns and HeartRateChanged reports. It is
        /// either MyFiveKHz or an entry of MyDevicesInRange.
        /// </summary>
        private HeartRateSender MyCurrentSource;
        /// <summary>
        /// Fixed sender with a null address and the display name "5 KHz", created as Connected.
        /// SetSource falls back to it when given null, and readings with an empty peer address are
        /// fed into it.
        /// </summary>
        private HeartRateSender MyFiveKHz = new HeartRateSender(null, "5 KHz", new SingleHeartRate(0, null, true, null), HeartRateSender.ConnectionStateEnum.Connected, 100, 0, null, 0, true, 0, "");

        private bool IsInOpen = false;
        /// <summary>
        /// Time of the last scan start or the last disconnect. The scan loop in Init starts a new
        /// scan only when more than 60 s have passed since this time.
        /// </summary>
        private DateTime LastDiscoveryMessage = DateTime.MinValue;
        private object lockRestartDiscovering = new object();

        private bool MyDoScan = true;
        /// <summary>
        /// Only a change from false to true starts discovery and raises DoScanChanged; assigning
        /// true while already true does nothing. Every assignment of false calls stopScan, even if
        /// scanning was already off.
        /// </summary>
        public bool DoScan
        {
            get { return MyDoScan; }
            set
            {
                bool wasScanning = MyDoScan;
                MyDoScan = value;
                if (MyDoScan && !wasScanning)
                {
                    lock (lockRestartDiscovering)
                    {
                        try
                        {
                            // When the MSR is remote, the scan request is forwarded to it instead
                            // of being sent to the local scanner.
                            if (MSRInterface.GetInstance is MSRRemote)
                            {

                                ((MSRRemote)MSRInterface.GetInstance).Update_DoHRScan(value);
                            }
                            else
                            {
                                StartDiscover();
                            }
                        }
                        catch
                        {
                            Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "error starting ble discover");
                        }
                    }
                    if (DoScanChanged != null)
                    {
                        DoScanChanged(this, EventArgs.Empty);
                    }
                }
                // A DeviceErrorException from stopScan is ignored. Any other failure closes the
                // device, and the loop started in Init then calls Open again on its next pass.
                if (!MyDoScan)
                {
                    try
                    {
                        if (MyScan != null)
                        {
                            MyScan.stopScan();
                        }
                    }
                    catch (XDOP.Core.Exception.DeviceErrorException)
                    {

                    }
                    catch (Exception ex)
                    {
                        Close();
                    }
                }

            }
        }

        /// <summary>
        /// Setting Abort makes each loop started by Init and CreateTasks leave at its next check of
        /// the flag.
        /// </summary>
        private void GuiHelper_AppIsClosing(object sender, EventArgs e)
        {
            Abort = true;
        }

        /// <summary>
        /// Private because instances come only from GetInstance, so the closing handler is
        /// subscribed once.
        /// </summary>
        private NRF_BLE_API()
        {
            GuiHelper.AppIsClosing += GuiHelper_AppIsClosing;
        }
        /// <summary>
        /// Writes a firmware image to the device when its version bytes differ from the running
        /// version. It stops scanning, sends fwBegin with the total length, sends the image in
        /// 256-byte chunks tagged with their offset, commits and reboots. A 600-byte image is sent
        /// as chunks at 0 (256 bytes), 256 (256 bytes) and 512 (88 bytes). Any exception, including
        /// one from an image shorter than 23 bytes, is swallowed, and IsInUpdate is always cleared.
        /// </summary>
        public void Update(byte[] data)
        {
            if (data == null)
            {
                return;
            }
            try
            {
                // IsInUpdate is set before anything else, so StartDiscover, the connect loop and
                // DisconnectSender all stand aside while the image is written.
                IsInUpdate = true;
                DoScan = false;

                uint fileMajor = data[20];
                uint fileMinor = data[21];
                uint filePatch = data[22];
                bool doUpdate = false;
                // Any difference at all, including a file that is older than the device firmware,
                // leads to an update.
                if (NRFMajor != fileMajor || NRFminor != fileMinor || filePatch != NRFpatch)
                {
                    doUpdate = true;
                }
                Logger.Instance.Log(Service.Logger.LogLevel.LongTerm, "NRF BLE current Firmware: " + NRFMajor.ToString() + "." + NRFminor.ToString() + "." + NRFpatch.ToString() + ", file: " + fileMajor + "." + fileMinor + "." + filePatch + ", update will be done: " + doUpdate);
                if (!doUpdate)
                {
                    return;
                }

                uint status = 0;
                MyUpdate.fwBegin((uint)data.Length, ref status);

                uint chunk = 256;
                uint offset = 0;

                for (uint i = 0; i < data.Length; i += chunk)
                {
                    // The last chunk holds whatever is left, so every byte is sent exactly once.
                    int size = (int)Math.Min(chunk, data.Length - i);
                    byte[] next = new byte[size];
                    Array.Copy(data, i, next, 0, size);

                    MyUpdate.fwChunk(i, next, ref offset);
                }


                MyUpdate.fwCommit(false, ref status);
                MyUpdate.fwReboot();
            }
            catch
            {
            }
            finally
            {
                IsInUpdate = false;
            }
        }

        /// <summary>
        /// Starts a scan only when the device and its scan service are open and no firmware update
        /// is running. A DeviceErrorException is ignored, and any other failure closes the device.
        /// </summary>
        private void StartDiscover()
        {
            try
            {
                if (MyDevice != null && MyScan != null && !IsInUpdate)
                {
                    MyScan.startScan(false, 0, true);
                }
            }
            catch (XDOP.Core.Exception.DeviceErrorException)
            {
            }
            catch
            {
                Close();
            }
        }

        /// <summary>
        /// This is the same object every time, so SetSource and SetNewHeartRateSenders can compare
        /// against it to detect the 5 KHz source.
        /// </summary>
        public HeartRateSender FiveKHzSender
        {
            get { return MyFiveKHz; }
        }
        /// <summary>
        /// With a remote MSR, the answer is the flag last set by SetHeartRateAvailable. With a
        /// local one, it is true only while the device and its connection service are open.
        /// </summary>
        public bool IsHeartRateFunctionAvailable
        {
            get {
                if (MSRInterface.GetInstance is MSRRemote)
                {
                    return RemoteBLEDAvailable;
                }
                return MyDevice != null && MyConnectionService != null;
            }
        }

        #region HeartRate

        /// <summary>
        /// Known senders keyed by BLE address. Every reader and writer here locks this dictionary
        /// object itself. That includes the driver callbacks, the background loops and the remote
        /// updates.
        /// </summary>
        public Dictionary<String, HeartRateSender> MyDevicesInRange = new Dictionary<string, HeartRateSender>();
        /// <summary>
        /// Monitor object that is pulsed on every connection-level disconnect callback, waking one
        /// thread waiting on it.
        /// </summary>
        private object WaitDisconnectedObject = new Object();

        /// <summary>
        /// With no source, or a source without a reading, the getter returns a fresh zero reading
        /// created with the flag true. The setter discards whatever is assigned.
        /// </summary>
        public SingleHeartRate CurrentHeartRate
        {
            get
            {
                if (MyCurrentSource == null || MyCurrentSource.CurrentHeartRate == null)
                {
                    return new SingleHeartRate(0, null, true);
                }
                return MyCurrentSource.CurrentHeartRate;
            }
            set
            {
            }
        }

        public event EventHandler<HeartRateEventArgs> HeartRateChanged;
        public event EventHandler DevicesChanged;
        public event EventHandler<AvailableChangedEventArgs> HeartRateAvailibilityChanged;
        public event EventHandler CurrentSenderChanged;
        public event EventHandler DoScanChanged;

        /// <summary>
        /// Runs once per process; later calls return at once. A Task built around an async lambda
        /// finishes at its first await, so nothing here waits for the loops, and they run until
        /// Abort is set.
        /// </summary>
        public void Init()
        {
            if (InitDone)
            {
                return;
            }
            InitDone = true;
            Task t = new Task(
                async () =>
                {
                    while (!Abort)
                    {
                        try
                        {
                            Open();
                        }
                        catch
                        {
                        }
                        // Open is retried every 10 s whether it succeeded or failed.
                        await Task.Delay(10000);
                    }
                    Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "NRF BLE TASK CLOSE");
                });
            t.Start();

            Task scanTask = new Task(
                async () =>
                {
                    while (!Abort)
                    {
                        try
                        {
                            if (MyDevice != null)
                            {
                                if (DoScan)
                                {
                                    lock (lockRestartDiscovering)
                                    {
                                        // DoScan is checked again inside the lock because the
                                        // setter may have turned it off meanwhile. For example, a
                                        // scan started at t=0 s is next restarted by the first 400
                                        // ms tick after t=60 s, and a disconnect at t=30 s moves
                                        // that restart to after t=90 s.
                                        if (DateTime.Now.Subtract(LastDiscoveryMessage).TotalSeconds > 60)
                                        {
                                            if (DoScan)
                                            {
                                                LastDiscoveryMessage = DateTime.Now;
                                                StartDiscover();
                                            }
                                        }
                                    }
                                }
                                await Task.Delay(400);
                            }
                            else
                            {
                                await Task.Delay(400);
                            }
                        }
                        catch
                        {
                            await Task.Delay(400);
                        }
                    }
                });
            scanTask.Start();
            // In para-control mode the handler is subscribed and also called once with the current
            // MSR instance as the new one. This attaches the remote events at once, without
            // waiting for a change.
            if (OptionsManagement.GetInstance.IsParaControl(false))
            {
                MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
                MSRInterface_ActiveInstanceChanged(null, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
            }

            CreateTasks();
        }

        /// <summary>
        /// Moves the NewPC6HR and CurrentHRSenderAddressChanged subscriptions from the old remote
        /// instance to the new one, so readings arrive from only one remote. Availability listeners
        /// are notified on every switch.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null && e.OldInstance is MSRRemote && (MSRRemote)e.OldInstance != null)
            {
                ((MSRRemote)e.OldInstance).NewPC6HR -= Instance_NewPC6HR;
                ((MSRRemote)e.OldInstance).CurrentHRSenderAddressChanged -= Instance_CurrentHRSenderAddressChanged;
            }
            if (e.NewInstance is MSRRemote && (MSRRemote)e.NewInstance != null)
            {
                ((MSRRemote)e.NewInstance).NewPC6HR += Instance_NewPC6HR;
                ((MSRRemote)e.NewInstance).CurrentHRSenderAddressChanged += Instance_CurrentHRSenderAddressChanged;
            }
            if (HeartRateAvailibilityChanged != null)
            {
                HeartRateAvailibilityChanged(this, new AvailableChangedEventArgs(false));
            }
        }

        /// <summary>
        /// Maps connection ids from the heart-rate and battery services to sender addresses. An
        /// entry is added on a successful connect and removed on a failed connect or a disconnect,
        /// and measurement and battery events are routed through these maps.
        /// </summary>
        private Dictionary<uint, String> HRCentralMapping = new Dictionary<uint, string>();
        private Dictionary<uint, String> BatteryCentralMapping = new Dictionary<uint, string>();

        /// <summary>
        /// When the device is plugged in, all links are disconnected, the code pauses 300 ms, and
        /// then the device is rebooted before Close runs. Every error is swallowed, because the
        /// application is shutting down.
        /// </summary>
        public void ApplicationClosing()
        {
            try
            {
                if (MyConnectionService != null && MyUpdate != null) //only if device is plugged
                {
                    MyConnectionService.disconnectAll();
                    Thread.Sleep(300);
                    MyUpdate.fwReboot();
                }
                Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Toggles a sender on the thread pool. A Connected sender is disconnected without
        /// restarting the scan. A Disconnected or Pending one only becomes the connect target.
        /// Addresses not in MyDevicesInRange are ignored.
        /// </summary>
        public void ChangeSenderState(string address)
        {
            Task.Run(
                async () =>
                {

                    lock (MyDevicesInRange)
                    {
                        if (MyDevicesInRange.ContainsKey(address))
                        {
                            if (MyDevicesInRange[address].ConnectionState == HeartRateSender.ConnectionStateEnum.Connected)
                            {
                                DisconnectSender(address, false);
                                return;
                            }
                            else
                            {
                                ConnectToSender(address);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Does not connect by itself. It records the address, and the connect loop in CreateTasks
        /// acts on it within about a second. It is ignored in para-control mode with a remote MSR,
        /// where the remote does the connecting.
        /// </summary>
        public async Task ConnectToSender(string address)
        {
            if (OptionsManagement.GetInstance.IsParaControl(true) && MSRInterface.GetInstance is MSRRemote)
            {
                return;
            }
            AddressToConnect = address;
        }
        /// <summary>
        /// Clearing the target makes the AddressToConnect setter disconnect the previous target.
        /// The caller then waits a further second.
        /// </summary>
        public async Task DisconnectMaybeConnected()
        {
            AddressToConnect = "";
            InitDisconnect();
            await Task.Delay(1000);
        }

        private string MyAddressToConnect = "";
        /// <summary>
        /// Changing a non-empty target to a different value first disconnects the old address
        /// without restarting the scan. DisconnectSender clears the field when it matches the old
        /// address, and the setter then stores the new value. Setting the same value, or setting a
        /// value while the target is empty, only stores it.
        /// </summary>
        public string AddressToConnect
        {
            get
            {
                return MyAddressToConnect;
            }
            set
            {
                if (MyAddressToConnect != "" && MyAddressToConnect != value)
                {
                    DisconnectSender(MyAddressToConnect, false);
                }
                MyAddressToConnect = value;
            }
        }

        /// <summary>
        /// Starts the connect loop and the stale-sender clear loop on the thread pool. Both stop
        /// once Abort is set.
        /// </summary>
        private void CreateTasks()
        {
            Task ConnectTask = Task.Run(async () =>
            {

                while (!Abort)
                {
                    try
                    {
                        if (AddressToConnect != "" && !IsInUpdate)
                        {
                            bool IsInConnect = false;
                            lock (MyDevicesInRange)
                            {
                                // A connect is sent only for a known sender that is Disconnected.
                                // Marking it Pending keeps the next pass from connecting it again.
                                // connectEventCallbackDelegateServiceConnection later resolves
                                // Pending, and otherwise the clear loop drops a Pending sender
                                // after 45 s without advertising. Scanning is switched off before
                                // the connect request.
                                if (MyDevicesInRange.ContainsKey(AddressToConnect) && MyDevicesInRange[AddressToConnect].ConnectionState == HeartRateSender.ConnectionStateEnum.Disconnected && MyConnectionService != null)
                                {
                                    DoScan = false;
                                    MyDevicesInRange[AddressToConnect].ConnectStart = DateTime.Now;
                                    MyDevicesInRange[AddressToConnect].ConnectionState = HeartRateSender.ConnectionStateEnum.Pending;
                                    MyDevicesInRange[AddressToConnect].TestDisconnectSend = false;
                                    MyConnectionService.connect(MyDevicesInRange[AddressToConnect].Address);
                                }
                            }
                            if (IsInConnect)
                            {
                                await Task.Delay(5000);
                            }
                        }
                        await Task.Delay(1000);
                    }
                    catch (Exception ex)
                    {
                        await Task.Delay(1000);
                    }
                }
            });
            // Every second, this loop drops Disconnected senders that have been silent for more
            // than 10 s and Pending senders silent for more than 45 s. A Connected sender is never
            // dropped. For example, a Disconnected sender last heard 11 s ago is removed.
            // DevicesChanged is raised after the lock is released, and only if something was
            // removed.
            Task ClearTask = Task.Run(async () =>
            {
                try
                {

                    List<string> ToRemove = new List<string>();
                    while (!Abort)
                    {
                        lock (MyDevicesInRange)
                        {
                            ToRemove.Clear();
                            foreach (HeartRateSender sender in MyDevicesInRange.Values)
                            {
                                if (DateTime.Now.Subtract(sender.LastAdvertisingPacket).TotalSeconds > 10 && sender.ConnectionState == HeartRateSender.ConnectionStateEnum.Disconnected ||
                                    DateTime.Now.Subtract(sender.LastAdvertisingPacket).TotalSeconds > 45 && sender.ConnectionState == HeartRateSender.ConnectionStateEnum.Pending)
                                {
                                    ToRemove.Add(sender.Address);
                                }
                            }
                            foreach (string address in ToRemove)
                            {
                                MyDevicesInRange.Remove(address);
                            }
                        }
                        if (ToRemove.Count > 0)
                        {
                            if (DevicesChanged != null)
                            {
                                DevicesChanged(this, new EventArgs());
                            }
                        }
                        await Task.Delay(1000);
                    }
                }
                catch (Exception ex)
                {
                }
            });
        }

        /// <summary>
        /// Applies the current-sender address announced by the remote, but only while this class is
        /// the active heart-rate instance. updatePC6 is false, so the address is not sent back to
        /// the remote.
        /// </summary>
        private void Instance_CurrentHRSenderAddressChanged(object sender, MSRRemote.HRSenderAddressChanged e)
        {
            if (HeartRateManager.ActiveInstance is NRF_BLE_API)
            {
                SetSourceAsString(e.Address);
            }
        }

        /// <summary>
        /// A remote reading goes to the current source when its peer address matches the source's
        /// address, or when the source has a null address (the 5 KHz sender) and the reading's peer
        /// address is empty. Readings with an empty peer address also update the 5 KHz value
        /// through HeartRateManager.
        /// </summary>
        private void Instance_NewPC6HR(SingleHeartRate s)
        {
            if (HeartRateManager.ActiveInstance is NRF_BLE_API)
            {
                if (MyCurrentSource != null)
                {
                    if (MyCurrentSource.Address == s.BlePeerAddress || (MyCurrentSource.Address == null && s.BlePeerAddress == ""))
                    {
                        MyCurrentSource.SetHeartRate(s);
                        HeartRateManager.Instance.FireHeartRateChanged(s);
                    }
                }
                if (s.BlePeerAddress == "")
                {
                    HeartRateManager.Instance.SetFiveKHzHeartRate(new SingleHeartRate(s.Value, null, true, null));
                }
            }
        }

        /// <summary>
        /// Handles a connection-level disconnect. It wakes any waiter, gives the matching sender a
        /// zero reading (raising HeartRateChanged if that sender is current), sets its
        /// connectionHandle to 0xFF and marks it Disconnected. Its LastAdvertisingPacket is set to
        /// now, which gives it 10 s in the clear loop before removal. LastDiscoveryMessage is also
        /// set to now, which delays the next scan restart by 60 s.
        /// </summary>
        public void MydisconnectEventCallbackDelegateServiceConnection(string Address, uint Reason)
        {
            lock (WaitDisconnectedObject)
            {
                Monitor.Pulse(WaitDisconnectedObject);
            }
            lock (MyDevicesInRange)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "BLE NRF disconnect:" + Address + ", reason: " + Reason);
                foreach (HeartRateSender sender in MyDevicesInRange.Values)
                {
                    if (sender.Address == Address)
                    {
                        sender.SetHeartRate(new SingleHeartRate(0, new List<UInt16>(), false, sender.Address));
                        if (MyCurrentSource == sender)
                        {
                            if (HeartRateChanged != null)
                            {
                                HeartRateChanged(this, new HeartRateEventArgs(sender.CurrentHeartRate));
                            }
                        }

                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "BLE disconnect: " + (sender.DisplayName != null ? sender.DisplayName : "-"));
                        sender.LastAdvertisingPacket = DateTime.Now;
                        sender.connectionHandle = 0xFF;
                        sender.ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                        break;
                    }
                }

                lock (lockRestartDiscovering)
                {
                    LastDiscoveryMessage = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Handles a scan result. A new address is added as a Disconnected sender under its
        /// advertised name, and a known one gets its name and last-seen time refreshed. The sender
        /// then becomes the source when three things hold: option 213 selects the fixed-id mode,
        /// and either the option 214 text contains the sender's name or the current source's name
        /// contains it, and there is no other pending connect target. For example, option text
        /// "ABC-42" matches a sender named "ABC-42".
        /// </summary>
        public void MyscanResultAdvResponseCallbackDelegate(string Address, string ShortName, string Name, byte[] Data)
        {
            bool ChangePC6Sender = false;
            lock (MyDevicesInRange)
            {
                if (!MyDevicesInRange.ContainsKey(Address))
                {
                    ChangePC6Sender = true;
                    MyDevicesInRange.Add(Address, new HeartRateSender(Address, Name, new SingleHeartRate(0, null, false, null), HeartRateSender.ConnectionStateEnum.Disconnected, -1, 0, new byte[] { }, 0, true, 0, ""));
                    if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex == OptionsManagement.HR_213_FIXEDID && ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value != "")
                    {
                        if (((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value.Contains(MyDevicesInRange[Address].DisplayName) ||
                            (MyCurrentSource != null && MyCurrentSource.DisplayName.Contains(MyDevicesInRange[Address].DisplayName)))
                        {
                            if (AddressToConnect == "" || Address == AddressToConnect)
                            {
                                // SetSource runs on the thread pool, so it waits for this callback
                                // to release the dictionary lock instead of running inside the
                                // scan callback.
                                Task.Run(new Action(() =>
                                {
                                    SetSource(MyDevicesInRange[Address], true);
                                }));
                            }
                        }
                    }
                }
                else
                {

                    ChangePC6Sender = false;
                    String DisplayName = Name;
                    if (MyDevicesInRange[Address].DisplayName != DisplayName)
                    {
                        ChangePC6Sender = true;
                        MyDevicesInRange[Address].DisplayName = DisplayName;
                    }
                    MyDevicesInRange[Address].LastAdvertisingPacket = DateTime.Now;
                    if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex == OptionsManagement.HR_213_FIXEDID && ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value != "")
                    {
                        if (((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value.Contains(MyDevicesInRange[Address].DisplayName) || (MyCurrentSource != null && MyCurrentSource.DisplayName.Contains(MyDevicesInRange[Address].DisplayName)))
                        {
                            if (AddressToConnect == "" || Address == AddressToConnect)
                            {
                                Task.Run(new Action(() =>
                                {
                                    SetSource(MyDevicesInRange[Address], true);
                                }));
                            }
                        }
                    }
                }
                // DevicesChanged is raised only when a sender was added or renamed, not on every
                // advertisement.
                if (ChangePC6Sender)
                {
                    if (DevicesChanged != null)
                    {
                        DevicesChanged(this, new EventArgs());
                    }
                }
            }
        }
        /// <summary>
        /// A scan response without advertising data goes through the same path, with an empty data
        /// array.
        /// </summary>
        public void MyscanResultResponseCallbackDelegate(string Address, string ShortName, string Name)
        {
            MyscanResultAdvResponseCallbackDelegate(Address, ShortName, Name, new byte[] { });
        }

        /// <summary>
        /// RR intervals arrive as little-endian byte pairs in units of 1/1024 s, as defined by the
        /// BLE Heart Rate Service, and are converted to rounded milliseconds. The bytes 0x00 and
        /// 0x04 give 1024, which becomes 1000 ms. The bytes 0x20 and 0x03 give 800, and 800 / 1.024
        /// + 0.5 = 781.75, which becomes 781 ms. The service id is mapped to an address, and
        /// HeartRateChanged fires only when that sender is the current source.
        /// </summary>
        public void MyMeasurementEventCallbackDelegateHeartRate(UInt32 Id, UInt16 HeartRate, byte SensorContact, bool EnergyExpendedValid, UInt16 EnergyExpended, byte RRCount, byte[] RRIntervals)
        {
            List<ushort> NewValues = new List<ushort>();
            if (RRIntervals != null)
            {
                for (int i = 0; i < RRIntervals.Length; i += 2)
                {
                    NewValues.Add((ushort)(((((double)RRIntervals[i] + ((double)RRIntervals[i + 1] * 256))) / 1.024) + 0.5));
                }
            }
            if (MyDevicesInRange.Keys.Contains(HRCentralMapping[Id]))
            {
                MyDevicesInRange[HRCentralMapping[Id]].SetHeartRate(new SingleHeartRate(HeartRate, NewValues, false, HRCentralMapping[Id]));
                if (MyCurrentSource == MyDevicesInRange[HRCentralMapping[Id]])
                {
                    if (HeartRateChanged != null)
                    {
                        HeartRateChanged(this, new HeartRateEventArgs(MyCurrentSource.CurrentHeartRate));
                    }
                }
            }
        }
        /// <summary>
        /// Stores the battery level on the mapped sender. When that sender is current,
        /// HeartRateChanged is raised with its unchanged reading so listeners refresh.
        /// </summary>
        void levelEventCallbackDelegate(UInt32 Id, byte Level)
        {
            if (MyDevicesInRange.Keys.Contains(BatteryCentralMapping[Id]))
            {
                MyDevicesInRange[BatteryCentralMapping[Id]].BatteryLevel = (sbyte)Level;
                if (MyCurrentSource == MyDevicesInRange[BatteryCentralMapping[Id]])
                {
                    if (HeartRateChanged != null)
                    {
                        HeartRateChanged(this, new HeartRateEventArgs(MyCurrentSource.CurrentHeartRate));
                    }
                }
            }
        }

        /// <summary>
        /// Result of a connect request. Every sender still Pending is reset to Disconnected, and
        /// then the addressed sender becomes Connected when Err is 0. Scanning is turned back on
        /// afterwards, whatever the outcome.
        /// </summary>
        public void connectEventCallbackDelegateServiceConnection(byte Err, string Address)
        {
            lock (MyDevicesInRange)
            {
                foreach (HeartRateSender sender in MyDevicesInRange.Values)
                {
                    if (sender.ConnectionState.ToString().Contains("Pending"))
                    {
                        sender.ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                    }
                }

                if (MyDevicesInRange.ContainsKey(Address))
                {
                    MyDevicesInRange[Address].ConnectionState = Err == 0 ? HeartRateSender.ConnectionStateEnum.Connected : HeartRateSender.ConnectionStateEnum.Disconnected;
                }
            }
            DoScan = true;
        }

        /// <summary>
        /// The address must already be a key of MyDevicesInRange, because the indexer throws
        /// otherwise. On success the id is mapped to the address and measurement notifications are
        /// enabled on the thread pool. On failure any stale mapping for the id is removed.
        /// </summary>
        void HRConnect(byte Err, string Address, UInt32 Id)
        {
            MyDevicesInRange[Address].ConnectionState = Err == 0 ? HeartRateSender.ConnectionStateEnum.Connected : HeartRateSender.ConnectionStateEnum.Disconnected;
            if (Err == 0 && !HRCentralMapping.ContainsKey(Id))
            {
                HRCentralMapping.Add(Id, Address);
            }
            if (Err != 0 && HRCentralMapping.ContainsKey(Id))
            {
                HRCentralMapping.Remove(Id);
            }
            if (Err == 0)
            {
                Task.Run(new Action(() =>
                {
                    MyHRCentral.enableMeasurementNotify(Id, true);
                }));
               
            }
        }
        /// <summary>
        /// Marks the mapped sender Disconnected, gives it a zero reading and removes the id
        /// mapping. Errors are swallowed.
        /// </summary>
        void HRDisconnect(UInt32 ID, UInt32 Reason)
        {
            lock (MyDevicesInRange)
            {
                try
                {
                    if (HRCentralMapping.ContainsKey(ID))
                    {
                        if (MyDevicesInRange.ContainsKey(HRCentralMapping[ID]))
                        {
                            MyDevicesInRange[HRCentralMapping[ID]].ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                            MyDevicesInRange[HRCentralMapping[ID]].SetHeartRate(new SingleHeartRate(0, new List<UInt16>(), false, MyDevicesInRange[HRCentralMapping[ID]].Address));
                        }
                        HRCentralMapping.Remove(ID);
                    }
                }
                catch
                {
                }
            }
        }
        
        void MyDevInfodisconnectEventCallbackDelegate(UInt32 Id, UInt32 Reason)
        {
        }
        void DevInfoconnectEventCallbackDelegate(byte Err, string Address, UInt32 Id)
        {
        }
        /// <summary>
        /// Same as HRDisconnect for the battery service, except that the sender's heart-rate
        /// reading is left unchanged.
        /// </summary>
        void BatteryDisconnect(UInt32 ID, UInt32 Reason)
        {
            lock (MyDevicesInRange)
            {
                try
                {
                    if (BatteryCentralMapping.ContainsKey(ID))
                    {
                        if (MyDevicesInRange.ContainsKey(BatteryCentralMapping[ID]))
                        {
                            MyDevicesInRange[BatteryCentralMapping[ID]].ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                        }
                        BatteryCentralMapping.Remove(ID);
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Follows the same pattern as HRConnect, but enables battery-level notifications instead.
        /// </summary>
        void BatteryConnect(byte Err, string Address, UInt32 Id)
        {
            MyDevicesInRange[Address].ConnectionState = Err == 0 ? HeartRateSender.ConnectionStateEnum.Connected : HeartRateSender.ConnectionStateEnum.Disconnected;
            if (Err == 0 && !BatteryCentralMapping.ContainsKey(Id))
            {
                BatteryCentralMapping.Add(Id, Address);
            }
            if (Err != 0 && BatteryCentralMapping.ContainsKey(Id))
            {
                BatteryCentralMapping.Remove(Id);
            }
            if (Err == 0)
            {
                Task.Run(new Action(() =>
                {
                    MyBattery.enableLevelNotify(Id, true);
                }));
            }
        }

        public void FireHeartRateChanged(SingleHeartRate newHR)
        {
            if (HeartRateChanged != null)
            {
                HeartRateChanged(this, new HeartRateEventArgs(newHR));
            }
        }

        /// <summary>
        /// Builds the text sent to the remote. The first line is "5KHZ;" with the 5 KHz value,
        /// followed by one line per sender, and every line ends with "---" plus a newline, for
        /// example "5KHZ;72---\r\n". SetNewHeartRateSenders splits on "---\r\n", which matches
        /// Environment.NewLine on Windows.
        /// </summary>
        public string getParaControlDevices()
        {
            string AllDevs = "5KHZ;" + MyFiveKHz.CurrentHeartRate.Value + "---" + System.Environment.NewLine;
            lock (MyDevicesInRange)
            {
                foreach (HeartRateSender sender in MyDevicesInRange.Values)
                {
                    AllDevs += sender.GetParaControlString() + "---" + System.Environment.NewLine;
                }
            }
            return AllDevs;
        }

        public HeartRateSender GetSource()
        {
            return MyCurrentSource;
        }

        public void InitDisconnect()
        {
        }

        /// <summary>
        /// Returns the serial port of the open device when it uses a serial transport. Otherwise it
        /// returns the first COM port found for the given vendor and product ids, formatted as four
        /// hex digits ("10E6", "2301"), or null if there is none.
        /// </summary>
        public static string GetPort()
        {
            if (GetInstance.MyDevice != null && GetInstance.MyConnectionService != null)
            {
                try
                {
                    XDOP.Transport.ITransport Trans = GetInstance.MyDevice.GetTransportObject();
                    if (Trans != null && Trans is XDOP.Transport.SerialTransport)
                    {
                        return ((XDOP.Transport.SerialTransport)Trans).Parameter.Port;
                    }
                }
                catch
                {
                }
            }
            ushort vendorId = 0x10E6;
            ushort productId = 0x2301;
            List<string> ComPortNames = MSRInterface.ComPortNames(vendorId.ToString("X4"), productId.ToString("X4"));
            if (ComPortNames != null && ComPortNames.Count > 0)
            {
                return ComPortNames[0];
            }

            return null;
        }

        /// <summary>
        /// Disposes the device and clears every service handle, even when disposal throws, so the
        /// null checks elsewhere treat the device as gone. The finally block then zeroes the
        /// current reading and tells listeners that the heart rate is zero and unavailable.
        /// </summary>
        public void Close()
        {
            try
            {

                if (MyDevice != null)
                {
                    try
                    {

                        MyDevice.DisposeDevice();
                        MyDevice = null;
                        MyScan = null;
                        MyBattery = null;
                        MyUpdate = null;
                        MyConnectionService = null;
                        MyHRCentral = null;
                    }
                    catch
                    {
                        MyDevice = null;
                        MyScan = null;
                        MyBattery = null;
                        MyUpdate = null;
                        MyConnectionService = null;
                        MyHRCentral = null;
                    }
                }
            }
            finally
            {
                lock (MyDevicesInRange)
                {
                    foreach (HeartRateSender sender in MyDevicesInRange.Values)
                    {
                        try
                        {
                            if (MyCurrentSource != null)
                            {
                                MyCurrentSource.SetHeartRate(new SingleHeartRate(0, null, false, ""));
                            }
                        }
                        catch
                        {
                        }
                    }
                    if (HeartRateChanged != null)
                    {
                        HeartRateChanged(this, new HeartRateEventArgs(new SingleHeartRate(0, null, false, "")));
                    }
                    if (HeartRateAvailibilityChanged != null)
                    {
                        HeartRateAvailibilityChanged(this, new AvailableChangedEventArgs(false));
                    }
                }
            }
        }


        /// <summary>
        /// Stores the new 5 KHz value, but raises HeartRateChanged only while the 5 KHz sender is
        /// the current source.
        /// </summary>
        public void SetFiveKHzHeartRate(SingleHeartRate newHR)
        {
            MyFiveKHz.SetHeartRate(newHR);
            if (MyCurrentSource != null)
            {
                if (MyCurrentSource == MyFiveKHz)
                {
                    HeartRateChanged(this, new HeartRateEventArgs(MyFiveKHz.CurrentHeartRate));
                }
            }
        }
        /// <summary>
        /// Used in remote mode, where IsHeartRateFunctionAvailable returns this flag.
        /// </summary>
        public void SetHeartRateAvailable(bool available)
        {
            RemoteBLEDAvailable = available;
            if (HeartRateAvailibilityChanged != null)
            {
                HeartRateAvailibilityChanged(this, new AvailableChangedEventArgs(false));
            }
        }

        /// <summary>
        /// Replaces the sender list with the text from the remote, for example
        /// "5KHZ;0---\r\nA---\r\nB---\r\n". Known addresses are updated in place, so references
        /// such as MyCurrentSource stay valid, and new ones are added. Any address that is missing
        /// from the text is removed, and DevicesChanged is always raised.
        /// </summary>
        public void SetNewHeartRateSenders(string senders)
        {
            Dictionary<string, HeartRateSender> AllDevsReadedFromPC6 = new Dictionary<string, HeartRateSender>();
            lock (MyDevicesInRange)
            {
                string[] Splits = senders.Split(new string[] { "---\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string SenderSplit in Splits)
                {
                    HeartRateSender NewSender;
                    if (SenderSplit.StartsWith("5KHZ"))
                    {
                        // The "5KHZ" value is applied only while the 5 KHz sender is not the
                        // current source. Otherwise the entry is skipped, because the second check
                        // also excludes it.
                        if (MyCurrentSource == null || !MyCurrentSource.Equals(FiveKHzSender))
                        {
                            string[] _5KHZSplit = SenderSplit.Split(';');
                            SetFiveKHzHeartRate(new SingleHeartRate(UInt16.Parse(_5KHZSplit[1]), null, true));
                            continue;
                        }
                    }
                    if (!SenderSplit.StartsWith("5KHZ"))
                    {
                        NewSender = (HeartRateSender.FromParaControlString(SenderSplit));
                        AllDevsReadedFromPC6.Add(NewSender.Address, NewSender);
                        if (MyDevicesInRange.ContainsKey(NewSender.Address))
                        {
                            MyDevicesInRange[NewSender.Address].SetNewValues(NewSender);
                        }
                        else
                        {
                            MyDevicesInRange.Add(NewSender.Address, NewSender);
                        }
                    }
                }
                //Remove disappeard Devs
                List<HeartRateSender> ToRemove = new List<HeartRateSender>();
                foreach (HeartRateSender Sender in MyDevicesInRange.Values)
                {
                    if (!AllDevsReadedFromPC6.ContainsKey(Sender.Address))
                    {
                        ToRemove.Add(Sender);
                    }
                }
                foreach (HeartRateSender Removable in ToRemove)
                {
                    MyDevicesInRange.Remove(Removable.Address);
                }
                if (DevicesChanged != null)
                {
                    DevicesChanged(this, new EventArgs());
                }
            }
        }


        /// <summary>
        /// Switches the current source. First, a different current real sender is disconnected and
        /// scanning restarts. If the new sender is Disconnected and para control is off, it becomes
        /// the connect target. With a local MSR, every other sender that is not Disconnected is
        /// disconnected. When updatePC6 is set in para-control mode, the new address, or an empty
        /// one for null or 5 KHz, is sent to the remote. Finally the source is assigned (null means
        /// 5 KHz) and CurrentSenderChanged is raised.
        /// </summary>
        public void SetSource(HeartRateSender sender, bool updatePC6)
        {
            if (MyCurrentSource != null && !MyCurrentSource.Equals(FiveKHzSender))
            {
                if (sender == null || sender.Equals(FiveKHzSender) || !MyCurrentSource.Address.Equals(sender.Address))
                {
                    try
                    {
                        if (MyCurrentSource != null && !MyCurrentSource.Equals(FiveKHzSender))
                        {
                            DisconnectSender(MyCurrentSource.Address, true);
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                }
            }
            if (sender != null && sender.ConnectionState == HeartRateSender.ConnectionStateEnum.Disconnected)
            {
                try
                {
                    if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Off)
                    {
                        sender.TestDisconnectSend = false;
                        // This only records the address, so it is not awaited; the connect loop
                        // does the connecting.
                        ConnectToSender(sender.Address);
                    }
                }
                catch (Exception ex)
                {

                }
            }

            lock (MyDevicesInRange)
            {
                foreach (HeartRateSender HrSender in MyDevicesInRange.Values)
                {
                    if (HrSender.ConnectionState != HeartRateSender.ConnectionStateEnum.Disconnected && HrSender.Address != null)
                    {
                        if (sender == null || sender == FiveKHzSender || sender.Address != HrSender.Address)
                        {
                            try
                            {
                                if (!(MSRInterface.GetInstance is MSRRemote))
                                {
                                    DisconnectSender(HrSender.Address, false);
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
            }

            if (OptionsManagement.GetInstance.IsParaControl(true) && updatePC6)
            {
                if (sender == null)
                {
                    MSRRemote.Instance.Update_CurrentHRSenderAddress("");
                }
                else
                {
                    MSRRemote.Instance.Update_CurrentHRSenderAddress(sender.Address == null ? "" : sender.Address);
                }
            }


            if (sender == null)
            {
                MyCurrentSource = MyFiveKHz;
                if (HeartRateChanged != null)
                {
                    HeartRateChanged(this, new HeartRateEventArgs(MyFiveKHz.CurrentHeartRate));
                }
            }
            else
            {
                MyCurrentSource = sender;
            }
            if (CurrentSenderChanged != null)
            {
                CurrentSenderChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Does nothing while firmware is being written. When the disconnect call throws, the
        /// sender is marked Disconnected and given a zero reading locally. When restartScan is
        /// true, scanning is turned on even if no connection service is open.
        /// </summary>
        public void DisconnectSender(string address, bool restartScan)
        {
            if (IsInUpdate)
            {
                return;
            }
            if (MyConnectionService != null)
            {
                try
                {
                    if (address == AddressToConnect) //allready disconnected... so no connection to Sender Backup for PC6
                    {
                        // The field is written directly because the AddressToConnect setter would
                        // call DisconnectSender again for the old address. Clearing the target
                        // keeps the connect loop from reconnecting the sender.
                        MyAddressToConnect = "";
                    }
                    MyConnectionService.disconnect(address);
                }
                catch
                {
                    //Disconnect does not work when we are not connected, so we fake the state here...
                    lock (MyDevicesInRange)
                    {
                        if (MyDevicesInRange.ContainsKey(address))
                        {
                            MyDevicesInRange[address].ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                            MyDevicesInRange[address].SetHeartRate(new SingleHeartRate(0, new List<UInt16>(), false, address));
                        }
                    }
                }
            }
            if (restartScan)
            {
                DoScan = true;
            }
        }



        /// <summary>
        /// An empty address selects the 5 KHz source, and an unknown address is ignored. updatePC6
        /// is false because the address came from the remote.
        /// </summary>
        public void SetSourceAsString(string senderAddress)
        {
            lock (MyDevicesInRange)
            {
                if (senderAddress == "")
                {
                    SetSource(null, false);
                    return;
                }
                if (MyDevicesInRange.ContainsKey(senderAddress))
                {
                    SetSource(MyDevicesInRange[senderAddress], false);
                }
            }
        }

        /// <summary>
        /// Returns a new dictionary holding only senders that have a heart-rate service, so callers
        /// can change it without touching MyDevicesInRange. The sender objects themselves are
        /// shared.
        /// </summary>
        public Dictionary<string, HeartRateSender> DevicesInRange
        {
            get
            {
                Dictionary<string, HeartRateSender> distinct = new Dictionary<string, HeartRateSender>();
                lock (MyDevicesInRange)
                {
                    foreach (String ad in MyDevicesInRange.Keys)
                    {
                        if (MyDevicesInRange[ad].HasHRService)
                            distinct.Add(ad, MyDevicesInRange[ad]);
                    }
                }
                return distinct;
            }
        }

        #endregion //#region HeartRate
    }
}
