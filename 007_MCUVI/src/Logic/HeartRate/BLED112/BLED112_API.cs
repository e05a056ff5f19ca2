/*
 * Drives a BLED112 Bluetooth LE dongle over a serial port in one of two roles. The Sensor instance
 * scans for heart rate straps, connects to the chosen one, reads its battery level and decodes its
 * heart rate values. The FTMSMaster instance advertises the machine as a fitness machine, running
 * speed and heart rate peripheral and pushes treadmill or bike data to connected centrals. Both
 * instances come from Instance, and the static SensorPort and FTMSPort fields keep them on
 * different dongles. Background tasks started by the constructor and Open retry opening the port,
 * restart discovery, drive connection attempts and prune stale devices.
 * MyTransport_NewEventMessage handles each event the transport raises and moves every connecting
 * sensor through a chain of connection states, with MyDevicesInRange serving as the shared lock
 * for the device table, the FTMS connection list and most state changes.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Management;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using System.Threading;

using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Service;
using static MCU_VI.Logic.Service.OptionsManagement;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;


namespace MCU_VI.Logic.HeartRate.BLED112
{
    /// <summary>
    /// Class that implements interface methods for the Bluegiga BLED112 dongle
    /// </summary>
    public class BLED112_API : IHeartRate
    {
        /// <summary>
        /// Guards creation of both singletons in Instance. The field is static, so the Sensor and
        /// FTMSMaster objects share this one lock.
        /// </summary>
        private static object LockMe = new object();
        /// <summary>
        /// The two singletons. Instance creates both on the first call of either type, so the
        /// sensor loops in the constructor start even when only the FTMS instance is requested.
        /// </summary>
        private static BLED112_API MyInstanceSensor = null;
        private static BLED112_API MyInstanceFTMS = null;

        /// <summary>
        /// Serial transport to the dongle. It stays null until the task started by Open finds and
        /// opens a port, and it is replaced by a new object on every successful reopen. Most
        /// command methods call it without a null check, so they assume Open has already finished.
        /// </summary>
        private BLED112_ MyTransport;

        #region defines
        /// <summary>
        /// Attribute handles in the dongle's local GATT database. The event handler compares
        /// incoming read requests against them, and SendUpdate and SendUpdateBike write their
        /// notifications to them through CreateAttributeDataBaseSendUpdate.
        /// </summary>
        public enum FTMS_Attribute_Numbers
        {
            xgatt_treadmilldata = 8,
            xgatt_fitnessmachinefeature = 11,

            xgatt_RSCMeasurement = 14,
            xgatt_RSCFeature = 17,

            xgatt_ManufacturerName = 20,
            xgatt_SerialNumber = 22,
            xgatt_ModelNumber = 24,
            xgatt_SoftwareRevision = 26,
            xgatt_FirmwareRevision = 28,
            xgatt_HardwareRevision = 30,

            xgatt_HRMeasurement = 33,
        }
        #endregion

        #region member_variables
        /// <summary>
        /// Selects the role of an instance. Sensor connects to heart rate straps as a central;
        /// FTMSMaster acts as an advertising peripheral that centrals connect to.
        /// </summary>
        public enum InstanceType { Sensor = 0, FTMSMaster };

        /// <summary>
        /// Fixed in the constructor. It decides which loops Open starts and how the event handler
        /// treats connections and disconnects.
        /// </summary>
        private InstanceType MyType;
        private EventHandler<BLED112_.EventArgsBLE> CallbackSender;
        private EventHandler<BLED112_.EventArgsBLE> CallbackReceiver;

        /// <summary>
        /// Port names claimed by each role. They are static so that GetPort, called for one role,
        /// can skip the port already held by the other. An empty string means that role has not
        /// claimed a port yet.
        /// </summary>
        private static string SensorPort = "";
        private static string FTMSPort = "";

        /// <summary>
        /// Guards CurrentFTMSMessage, CurrentHRSMessage and CurrentHRMessage between the producers
        /// SendUpdate and SendUpdateBike and the send loop in StartFTMSAdvertising.
        /// </summary>
        private object LockMessages = new object();

        /// <summary>
        /// Heart rate availability reported by SetHeartRateAvailable. IsHeartRateFunctionAvailable
        /// returns this value instead of the port state while the active MSR instance is an
        /// MSRRemote.
        /// </summary>
        private bool RemoteBLEDAvailable;

        /// <summary>
        /// One-message slots. Each holds only the latest update waiting to be sent, so a new update
        /// replaces an unsent one, and the send loop clears a slot when it takes the message out.
        /// </summary>
        private BGAPIMessage CurrentFTMSMessage = null;
        private BGAPIMessage CurrentHRSMessage = null;
        private BGAPIMessage CurrentHRMessage = null;

        /// <summary>
        /// Stop flag for every background loop of this instance. Close sets it, and the task
        /// started by Open clears it again before it searches for a port.
        /// </summary>
        private bool Abort = false;
        private bool MyDoScan;
        /// <summary>
        /// Time of the last discovery start or scan response. The constructor's loop restarts
        /// discovery once this is more than 10 seconds old, so a steady stream of scan responses
        /// keeps the current discovery running.
        /// </summary>
        private DateTime LastDiscoveryMessage = DateTime.MinValue;
        private DateTime LastGetConnectionsMessage = DateTime.MinValue;
        /// <summary>
        /// Serializes discovery restarts between the constructor's loop, the DoScan setter and the
        /// event handler.
        /// </summary>
        private object lockRestartDiscovering = new object();

        /// <summary>
        /// Task started by Open that searches for and opens the port. While it runs, further Open
        /// calls only wait; once it has completed or faulted, the next Open call closes this
        /// instance and starts over.
        /// </summary>
        private Task MainTask = null;

        private string MyDongleFirmwareVersion = "";

        /// <summary>
        /// Set through SetFTMSRunning. The send loop builds updates only while it is true, and a
        /// disconnect event re-applies advertising while it is true.
        /// </summary>
        public bool FTMSRunning = false;

        /// <summary>
        /// Counts of FTMS updates handed to the dongle and of those that got a reply.
        /// FTMSUpdateSent fires whenever the requested count reaches a multiple of 20.
        /// </summary>
        public int CountFTMSUpdatesRequested = 0;
        public int CountFTMSUpdatesSent = 0;

        public DateTime LastFTMSUddate = DateTime.MinValue;
        public DateTime LastFTMSSend = DateTime.MinValue;

        DateTime LastDiscoverStart = DateTime.MinValue;

        /// <summary>
        /// Send loop started by StartFTMSAdvertising. The loop resets this to null when it ends, so
        /// a later call can start a new one.
        /// </summary>
        Task MyFTMSTask = null;
        public int NoOfUpdateMessages = 0;

        /// <summary>
        /// Value returned when a central reads the RSC feature attribute; 0 is answered as two zero
        /// bytes.
        /// </summary>
        uint RunningSpeedAndCadenceFeatures = 0x00;


        /// <summary>
        /// Fixed sender with a null address that represents the 5 kHz heart rate input. SetSource
        /// falls back to it when given null, and SetFiveKHzHeartRate updates its value.
        /// </summary>
        HeartRateSender MyFiveKHz = new HeartRateSender(null, "5 KHz", new SingleHeartRate(0, null, true, null), HeartRateSender.ConnectionStateEnum.Connected, 100, 0, null, 0, true, 0, "");


        /// <summary>
        /// Available devices
        /// Key is Address
        /// </summary>
        public Dictionary<string, HeartRateSender> MyDevicesInRange = new Dictionary<string, HeartRateSender>();

        /// <summary>
        /// Connection handles of centrals connected to the FTMS role. Changes are made while
        /// holding the MyDevicesInRange lock, which GetFTMSConnectionCount also takes.
        /// </summary>
        public List<byte> MyFTMSDevices = new List<byte>();

        /// <summary>
        /// Diagnostic counters of scan responses and of all received events; ResetNoOf sets both
        /// back to zero.
        /// </summary>
        public uint NoOfScanResponses = 0;
        public uint NoOfEvents = 0;


        /// <summary>
        /// Monitor used to wait for a disconnect. DisconnectSender waits on it for up to 3.5
        /// seconds, and the disconnect event in the handler pulses it.
        /// </summary>
        private object WaitDisconnectedObject = new object();

        /// <summary>
        /// Address the connect loop keeps trying to reach; an empty string means there is no
        /// target. It is set through AddressToConnect, which disconnects the old target when the
        /// value changes.
        /// </summary>
        private string MyAddressToConnect = "";

        /// <summary>
        /// Sender whose heart rate is reported. It is null until SetSource first runs, after which
        /// it is either a chosen device or MyFiveKHz.
        /// </summary>
        private HeartRateSender MyCurrentSource = null;
        #endregion

        #region constructors_discovery_connection

        /// <summary>
        /// Singleton class
        /// </summary>
        /// <returns>instance</returns>
        public static BLED112_API Instance(InstanceType type)
        {
            // Both singletons are created under the lock, so concurrent first calls cannot build
            // two objects of the same role.
            lock (LockMe)
            {
                if (MyInstanceSensor == null)
                    MyInstanceSensor = new BLED112_API(InstanceType.Sensor);
                if (MyInstanceFTMS == null)
                    MyInstanceFTMS = new BLED112_API(InstanceType.FTMSMaster);
            }

            // The type only picks which of the two existing instances is returned.
            if (type == InstanceType.FTMSMaster)
                return MyInstanceFTMS;
            else
                return MyInstanceSensor;
        }

        /// <summary>
        /// Only the Sensor role starts work here: a discovery loop, an open loop and, under para
        /// control, the subscription to the MSR instance. The FTMS instance stays idle until Open
        /// is called on it.
        /// </summary>
        private BLED112_API(InstanceType type)
        {

            MyType = type;

            if (type == InstanceType.Sensor)
            {
                // Every 400 ms while a transport exists, restarts discovery when scanning is
                // wanted and neither a discovery start nor a scan response happened in the last 10
                // seconds; without a transport it polls every 2 seconds. Example: the last scan
                // response at t=0 and none after it leads to StartDiscover at roughly t=10.4 s.
                Task discoveryTask = new Task(async () =>
                {
                    while (Abort == false)
                    {
                        try
                        {
                            if (MyTransport != null)
                            {
                                if (DoScan == true)
                                {
                                    lock (lockRestartDiscovering)
                                    {
                                        if (DateTime.Now.Subtract(LastDiscoveryMessage).TotalSeconds > 10)
                                        {
                                            // DoScan is checked again inside the lock because the
                                            // setter may have turned scanning off between the
                                            // first check and taking the lock.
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
                                await Task.Delay(2000);
                            }
                        }
                        catch
                        {
                            // Any exception, such as a command sent on a closing port, only delays
                            // the next pass; the loop runs until Abort is set.
                            await Task.Delay(2000);
                        }
                    }
                    return;
                });
                discoveryTask.Start();

                // Calls Open again and again. Open returns on its own after delays when the port
                // is open or a port search is running, so this loop also reopens the dongle after
                // the port has been lost.
                Task openTask = new Task(async () =>
                {
                    while (Abort == false)
                    {
                        try
                        {
                            await Open();
                            await Task.Delay(7000);
                        }
                        catch
                        {
                            await Task.Delay(2000);
                        }
                    }
                    return;
                });
                openTask.Start();

                // Under para control this subscribes to the current MSR instance now and to each
                // later one through ActiveInstanceChanged.
                if (OptionsManagement.GetInstance.IsParaControl(false))
                {
                    MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
                    MSRInterface_ActiveInstanceChanged(null, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
                }
            }


        }

        /// <summary>
        /// Moves the heart rate subscriptions from the old MSRRemote to the new one, so only the
        /// active remote feeds this object; instances of other types get no subscription. Listeners
        /// are then told availability may have changed, because IsHeartRateFunctionAvailable
        /// depends on whether the active instance is remote.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                if (e.OldInstance is MSRRemote)
                {
                    ((MSRRemote)e.OldInstance).NewPC6HR -= Instance_NewPC6HR;
                    ((MSRRemote)e.OldInstance).CurrentHRSenderAddressChanged -= Instance_CurrentHRSenderAddressChanged;
                }
            }

            if (e.NewInstance is MSRRemote)
            {
                ((MSRRemote)e.NewInstance).NewPC6HR += Instance_NewPC6HR;
                ((MSRRemote)e.NewInstance).CurrentHRSenderAddressChanged += Instance_CurrentHRSenderAddressChanged;

            }
            HeartRateAvailibilityChanged?.Invoke(this, new AvailableChangedEventArgs(false));
        }

        private void GetInstance_NewWorkoutRecord(object sender, WorkoutRecording.NewWorkoutRecordEventArgs args)
        {

            if (FTMSRunning)
            {
            }

        }

        /// <summary>
        /// The remote chose a sender. It is applied through SetSourceAsString, which passes
        /// updatePC6 false, so the address is not sent back to the remote.
        /// </summary>
        private void Instance_CurrentHRSenderAddressChanged(object sender, MSRRemote.HRSenderAddressChanged e)
        {
            SetSourceAsString(e.Address);
        }

        /// <summary>
        /// Takes heart rate values relayed by the remote. A value goes to the current source when
        /// the addresses match, and an empty peer address stands for the 5 kHz input and matches a
        /// source with a null address. Example: a value with BlePeerAddress "" while MyFiveKHz is
        /// the source is stored on MyFiveKHz, fired through HeartRateManager and also passed on as
        /// a new 5 kHz value.
        /// </summary>
        private void Instance_NewPC6HR(SingleHeartRate s)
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

        /// <summary>
        /// Shuts this instance down: releases the current source, which sends disconnects, clears
        /// the FTMS flag, stops all loops via Abort and closes the transport. Exceptions are
        /// swallowed in two separate steps, so a failing SetSource does not prevent the transport
        /// from being closed.
        /// </summary>
        public void Close(bool showToUser)
        {
            try
            {
                SetSource(null, false);
            }
            catch (Exception)
            {
            }

            try
            {
                // Clearing MainTask lets the next Open call start a fresh port search instead of
                // waiting on the old task.
                MainTask = null;
                SetFTMSRunning(false);

                Abort = true;
                if (MyTransport != null)
                    MyTransport.Close();

                HeartRateAvailibilityChanged?.Invoke(this, new AvailableChangedEventArgs(showToUser));
            }
            catch (Exception)
            {

            }
        }

        public event EventHandler DoScanChanged;
        /// <summary>
        /// starts or stops a service discovery if requested
        /// </summary>
        public bool DoScan
        {
            // Only a change from false to true starts discovery and raises DoScanChanged. With a
            // remote MSR the request is forwarded to the remote; locally, discovery starts only if
            // the port is open. Setting false always calls StopScanning, even when scanning was
            // already off.
            set
            {
                bool oldDoScanValue = MyDoScan;
                MyDoScan = value;
                if (value == true && oldDoScanValue == false)
                {
                    // The lock keeps this start from overlapping a restart by the constructor's
                    // discovery loop or the event handler.
                    lock (lockRestartDiscovering)
                    {
                        try
                        {
                            if (MSRInterface.GetInstance is MSRRemote)
                            {
                                ((MSRRemote)MSRInterface.GetInstance).Update_DoHRScan(value);
                            }
                            else
                            {
                                if (MyTransport != null)
                                {
                                    if (MyTransport.isOpen)
                                    {
                                        StartDiscover();
                                    }
                                }
                            }
                        }
                        catch
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "error starting ble discover", _T.GetCurrentFile());
                        }
                    }
                    DoScanChanged?.Invoke(this, EventArgs.Empty);
                }
                if (value == false)
                {
                    StopScanning();
                }
            }
            get
            {
                return MyDoScan;
            }
        }
        /// <summary>
        /// Only the FTMSMaster instance subscribes to new workout records; on a Sensor instance the
        /// call does nothing.
        /// </summary>
        public void RegisterFTMSWorkoutRecords()
        {
            if (MyType == InstanceType.FTMSMaster)
            {
                WorkoutRecording.GetInstance.NewWorkoutRecord += GetInstance_NewWorkoutRecord;
            }
        }
        /// <summary>
        /// Stores the handler in a single slot, replacing any earlier one, and attaches it to the
        /// current transport if there is one. Open attaches the stored handlers to each new
        /// transport it creates, so a registration made before the port opens is still applied.
        /// </summary>
        public void AddEventHandlerSend(EventHandler<BLED112_.EventArgsBLE> m)
        {
            CallbackSender = m;
            if (MyTransport != null)
                MyTransport.MessageReceived += m;
        }
        /// <summary>
        /// Same single-slot pattern as AddEventHandlerSend, here for CallbackReceiver and the
        /// MessageSend event of the current transport.
        /// </summary>
        public void AddEventHandlerReceived(EventHandler<BLED112_.EventArgsBLE> m)
        {
            CallbackReceiver = m;
            if (MyTransport != null)
                MyTransport.MessageSend += m;
        }
        /// <summary>
        /// Returns after a delay in each case where nothing should be started (port already open,
        /// wrong MSR type under para control, port search still running), which paces callers that
        /// loop on Open. Otherwise it starts MainTask, which finds a port with GetPort, opens it,
        /// builds the transport and starts the role's loops; Open itself returns as soon as that
        /// task is started.
        /// </summary>
        public async Task Open()
        {
            if (MyTransport != null)
                if (MyTransport.isOpen)
                {
                    await Task.Delay(5000);
                    return;
                }

            // Under para control only MSRMCU5 or the base MSRInterface allow the dongle to be
            // opened here; with any other instance, such as a remote, the method waits 5 s and
            // returns.
            if (OptionsManagement.GetInstance.IsParaControl(true))
            {
                if (!(MSRInterface.GetInstance is MSRMCU5) && !(MSRInterface.GetInstance is MSRInterface))
                {
                    await Task.Delay(5000);
                    return;
                }
            }

            if (OptionsManagement.GetInstance.IsParaControl(true))
            {
                if (!(MSRInterface.GetInstance is MSRMCU5) && !(MSRInterface.GetInstance is MSRInterface))
                {
                    if (MyType == InstanceType.FTMSMaster)
                        return;
                }
            }

            bool wait = false;
            // A completed or faulted MainTask means the port was lost or the search threw; Close
            // resets the state and the new task waits 2 s before searching. A task still running
            // means a search is in progress, so this call only waits 8 s and returns.
            if (MainTask != null)
            {
                if (MainTask.IsCompleted || MainTask.IsFaulted)
                {
                    Close(false);
                    wait = true;
                }
                else
                {
                    await Task.Delay(8000);
                    return;
                }
            }

            MainTask = Task.Run(async () =>
            {
                if (wait)
                    await Task.Delay(2000);
                // Close set Abort, so it must be cleared before the search loop below or the loop
                // would return at once.
                Abort = false;

                SerialPort sp = null;

                while (sp == null)
                {
                    // While another heart rate instance is active and available, each search
                    // attempt is delayed by a further 10 s.
                    if (HeartRateManager.ActiveInstance != this && HeartRateManager.Instance.IsHeartRateFunctionAvailable == true)
                    {
                        await Task.Delay(10000);
                    }
                    // GetPort returns null when no free dongle port is found. Both that and a
                    // failed open are retried after 15 s, and Abort ends the search.
                    sp = BLED112_API.GetPort(MyType);
                    if (sp != null)
                    {
                        try
                        {
                            // The port is opened at 9600 baud, and any bytes already buffered are
                            // discarded so the transport starts on a clean stream.
                            sp.BaudRate = 9600;
                            sp.Open();
                            sp.DiscardInBuffer();
                            sp.ReadExisting();
                        }
                        catch (Exception)
                        {
                            if (Abort)
                                return;
                            sp = null;
                            await Task.Delay(15000);
                        }
                    }
                    else
                    {
                        await Task.Delay(15000);
                    }
                    if (Abort)
                        return;
                }

                if (sp != null)
                {
                    Abort = false;
                    // A new transport is built for each opened port, and the stored handlers and
                    // this object's event handler are attached to it; a subscription on an earlier
                    // transport does not carry over.
                    MyTransport = new BLED112_();

                    MyTransport.Start(sp);



                    if (CallbackReceiver != null)
                        MyTransport.MessageReceived += CallbackReceiver;
                    if (CallbackSender != null)
                        MyTransport.MessageSend += CallbackSender;
                    MyTransport.NewEventMessage += MyTransport_NewEventMessage;



                    ushort majorSoftware, minorSoftware, patchID, build, linkLayer;
                    byte bgapi, hardwareVersion;

                    string DongleFWVersion;
                    // The versions are only logged; GetInfo also stores the dongle firmware string
                    // returned by DongleFWVersion.
                    if (GetInfo(out majorSoftware, out minorSoftware, out patchID, out build, out linkLayer, out bgapi, out hardwareVersion, out DongleFWVersion))
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "BLED112 Versions (" + (this == MyInstanceSensor ? "Sensor" : "FTMS") + "): " + majorSoftware.ToString() + "." + minorSoftware.ToString() + "." + patchID.ToString() + "." + build.ToString() +
                            ", link: " + linkLayer.ToString() + ", bgapi: " + bgapi.ToString() +
                            ", hardware: " + hardwareVersion.ToString() + ", Firmware dongle: " + DongleFWVersion, _T.GetCurrentFile());
                    }

                    // The sensor role sets scan parameters and drops connection handle 0. It
                    // becomes the active heart rate instance only when the NRF instance has no
                    // heart rate function, so that instance takes priority.
                    if (MyType == InstanceType.Sensor)
                    {
                        SetScanParameter();
                        InitDisconnect();
                        LastDiscoveryMessage = DateTime.Now;
                        if (NRF.NRF_BLE_API.GetInstance.IsHeartRateFunctionAvailable == false)
                        {
                            HeartRateManager.SetActiveInstance(this);
                            HeartRateAvailibilityChanged?.Invoke(this, new AvailableChangedEventArgs(true));
                        }
                    }
                    else
                    {
                        // The FTMS role only drops connection handle 0 and reports availability;
                        // advertising starts later through StartFTMSAdvertising.
                        InitDisconnect();
                        HeartRateAvailibilityChanged?.Invoke(this, new AvailableChangedEventArgs(true));
                    }

                    // Connect loop for the sensor role: once a second, when AddressToConnect names
                    // a device in range that is Disconnected, the device is marked Pending with a
                    // fresh ConnectStart and a connect command is sent. The next steps happen in
                    // the event handler once the connection status event arrives.
                    if (MyType == InstanceType.Sensor)
                        Task.Run(async () =>
                        {
                            while (Abort == false)
                            {
                                try
                                {
                                    if (AddressToConnect != "")
                                    {
                                        bool connFaild = false;
                                        lock (MyDevicesInRange)
                                        {
                                            if (MyDevicesInRange.ContainsKey(AddressToConnect))
                                            {
                                                if (MyDevicesInRange[AddressToConnect].ConnectionState == HeartRateSender.ConnectionStateEnum.Disconnected)
                                                {
                                                    MyDevicesInRange[AddressToConnect].ConnectStart = DateTime.Now;
                                                    MyDevicesInRange[AddressToConnect].ConnectionState = HeartRateSender.ConnectionStateEnum.Pending;
                                                    MyDevicesInRange[AddressToConnect].TestDisconnectSend = false;

                                                    // The connect reply carries status in bytes 0 and 1
                                                    // and the new connection handle in byte 2. A missing
                                                    // or short reply or any non-zero status resets the
                                                    // device to Disconnected with handle 0xFF, which
                                                    // DisconnectSender treats as no connection, and
                                                    // refreshes its advertising time so the watchdog
                                                    // keeps it for another 6 s.
                                                    BGAPIMessage res = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateConnect(MyDevicesInRange[AddressToConnect].AddressBytes, MyDevicesInRange[AddressToConnect].AddressType));
                                                    bool connFailed = false;
                                                    if (res == null || res.Payload.Length < 3)
                                                        connFailed = true;
                                                    else if (res.Payload[0] != 0)
                                                        connFailed = true;
                                                    else if (res.Payload[1] != 0)
                                                        connFailed = true;
                                                    else
                                                        MyDevicesInRange[AddressToConnect].connectionHandle = res.Payload[2];

                                                    // A reply whose first two bytes are 0x09 and 0x02
                                                    // also triggers InitDisconnect and a 5 s pause
                                                    // before the next try. The device is reset too,
                                                    // because byte 0 is non-zero. Example: reply 09 02
                                                    // xx sets both connFailed and connFaild, the device
                                                    // returns to Disconnected and the loop sleeps 5 s
                                                    // and then 1 s.
                                                    if (res != null && res.Payload.Length > 2 &&
                                                           res.Payload[0] == 0x09 && res.Payload[1] == 0x02)
                                                    {
                                                        InitDisconnect();
                                                        connFaild = true;
                                                    }

                                                    if (connFailed == true)
                                                    {
                                                        MyDevicesInRange[AddressToConnect].LastAdvertisingPacket = DateTime.Now;
                                                        MyDevicesInRange[AddressToConnect].connectionHandle = 0xFF;
                                                        MyDevicesInRange[AddressToConnect].ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                                                    }

                                                }
                                            }
                                        }

                                        if (connFaild)
                                        {
                                            await Task.Delay(5000);
                                        }
                                    }

                                    await Task.Delay(1000);
                                }
                                catch (Exception)
                                {
                                    await Task.Delay(1000);
                                }
                            }
                            return;
                        });

                    // Watchdog for the sensor role, running once a second. When the serial port is
                    // found closed it clears the source and the device table, disposes the port
                    // and ends.
                    if (MyType == InstanceType.Sensor)
                        Task.Run(async () =>
                        {
                            try
                            {
                                var ToRemove = new List<string>();
                                while (Abort == false)
                                {
                                    if (!sp.IsOpen)
                                    {
                                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "BLE port was closed.", _T.GetCurrentFile());
                                        HeartRateAvailibilityChanged?.Invoke(this, new AvailableChangedEventArgs(true));
                                        if (Abort)
                                            return;

                                        try
                                        {
                                            if (MyType == InstanceType.Sensor)
                                            {
                                                SetSource(null, false);
                                                lock (MyDevicesInRange)
                                                    MyDevicesInRange.Clear();
                                                DevicesChanged?.Invoke(this, new AvailableChangedEventArgs(true));
                                            }
                                            if (sp != null)
                                            {
                                                sp.Close();
                                                sp.Dispose();
                                            }
                                            sp = null;
                                        }
                                        catch (Exception)
                                        {
                                            if (sp != null)
                                            {
                                                try
                                                {
                                                    sp.Close();
                                                    sp.Dispose();
                                                }
                                                catch { }
                                            }
                                            sp = null;
                                        }
                                        await Task.Delay(2000);
                                        // Ending this task completes MainTask, so the next Open
                                        // call from the constructor's loop sees it finished and
                                        // searches for the port again.
                                        return;
                                    }

                                    if (MyType == InstanceType.Sensor)
                                    {
                                        lock (lockRestartDiscovering)
                                        {
                                        }

                                        lock (MyDevicesInRange)
                                        {
                                            // Devices are collected first and removed after the
                                            // loop, because a Dictionary cannot be changed while
                                            // it is being enumerated.
                                            ToRemove.Clear();
                                            foreach (var d in MyDevicesInRange.Values)
                                            {
                                                // A Disconnected device with no advertising packet
                                                // for more than 6 s, or a Pending device with none
                                                // for more than 45 s, is removed. Example: last
                                                // packet 7 s ago while Disconnected means removal;
                                                // the same age while Pending keeps the device until
                                                // 45 s.
                                                bool lostConnection = DateTime.Now.Subtract(d.LastAdvertisingPacket).TotalSeconds > 6 && d.ConnectionState == HeartRateSender.ConnectionStateEnum.Disconnected;
                                                bool lostAdv = DateTime.Now.Subtract(d.LastAdvertisingPacket).TotalSeconds > 45 && d.ConnectionState == HeartRateSender.ConnectionStateEnum.Pending;

                                                if (lostConnection || lostAdv)
                                                {
                                                    ToRemove.Add(d.Address);
                                                }

                                                // A connect still in the plain Pending state between
                                                // 6 and 30 s after ConnectStart is cancelled with
                                                // DisconnectSender, which can block this loop for up
                                                // to 3.5 s. Later states such as Pending_GetServices
                                                // are not checked here.
                                                if (DateTime.Now.Subtract(d.ConnectStart).TotalSeconds > 6)
                                                {
                                                    if (DateTime.Now.Subtract(d.ConnectStart).TotalSeconds < 30 && d.ConnectionState == HeartRateSender.ConnectionStateEnum.Pending)
                                                    {
                                                        try
                                                        {
                                                            DisconnectSender(d.Address);
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                    }
                                                }
                                            }
                                            foreach (var a in ToRemove)
                                            {
                                                MyDevicesInRange.Remove(a);
                                            }
                                        }

                                        // DevicesChanged is raised only when at least one device
                                        // was removed.
                                        if (ToRemove.Count > 0)
                                            DevicesChanged?.Invoke(this, new EventArgs());
                                    }
                                    await Task.Delay(1000);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        });


                }//sp!=null

                return;
            });
        }//open

        /// <summary>
        /// Looks for USB devices with the dongle's vendor and product id under the registry's
        /// device enumeration key, reads each instance's PortName from Device Parameters and keeps
        /// only names that SerialPort currently lists. The first acceptable port is returned
        /// unopened and recorded in SensorPort or FTMSPort. Example with dongles on COM3 then COM5:
        /// the sensor takes COM3, and the FTMS call skips COM3 as the first match equal to
        /// SensorPort and takes COM5.
        /// </summary>
        public static SerialPort GetPort(InstanceType type)
        {
            // The FTMS role gets no port until the sensor role holds one, so the sensor claims its
            // port first.
            if (type == InstanceType.FTMSMaster && SensorPort == "")
                return null;

            List<List<string>> result = new List<List<string>>();
            try
            {
                // Matches subkey names beginning with VID_2458 and PID_0001 in any letter case;
                // the single character between the two parts is matched by the regex dot.
                Regex USB = new Regex(string.Format("^VID_{0}.PID_{1}", "2458", "0001"), RegexOptions.IgnoreCase);

                var listOfMatchingKeys = new List<string>();


                RegistryKey lmkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
                int CountCOMPorts = 0;

                //Checking COM Ports
                foreach (string s in lmkey.GetSubKeyNames())
                {
                    RegistryKey sskey = lmkey.OpenSubKey(s);
                    foreach (string ss in sskey.GetSubKeyNames())
                    {
                        if (USB.Match(ss).Success)
                        {
                            RegistryKey key = sskey.OpenSubKey(ss);
                            foreach (string sss in key.GetSubKeyNames())
                            {
                                RegistryKey key2 = key.OpenSubKey(sss).OpenSubKey("Device Parameters");
                                if (key2 != null)
                                {
                                    string tpn = (string)key2.GetValue("PortName");
                                    // A port recorded in the registry but not currently present,
                                    // such as an unplugged dongle, is skipped and not counted.
                                    if (SerialPort.GetPortNames().Contains(tpn) == true)
                                    {
                                        CountCOMPorts++;
                                        bool con = true;
                                        // For the FTMS role the first present dongle is skipped
                                        // when the sensor role has no port or holds that same
                                        // port; later dongles are taken.
                                        if (type == InstanceType.FTMSMaster && CountCOMPorts == 1)
                                        {
                                            if (SensorPort == "" || SensorPort == tpn)
                                                con = false;
                                        }

                                        // The sensor role skips the port that the FTMS role
                                        // already holds.
                                        if (type == InstanceType.Sensor && FTMSPort == tpn)
                                            con = false;

                                        if (con == true)
                                        {
                                            SerialPort dev = new SerialPort(tpn);
                                            if (type == InstanceType.Sensor)
                                                SensorPort = tpn;
                                            else
                                                FTMSPort = tpn;
                                            return dev;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ManagementException)
            {
                // Only ManagementException is turned into null here; any other exception
                // propagates to the caller, where it faults MainTask in Open, and the next Open
                // call restarts the search.
                return null;
            }
            return null;
        }
        #endregion

        #region disconnections_discoveries

        /// <summary>
        /// Asks the dongle to end discovery, trying at most twice until a reply shows zero in both
        /// status bytes. Exceptions, including the one thrown when no transport exists yet, are
        /// swallowed.
        /// </summary>
        public void StopScanning()
        {
            try
            {
                bool endEndPoint = false;

                int tries = 0;
                do
                {
                    var m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateStopScanning());
                    if (m != null && m.Payload[0] == 0 && m.Payload[1] == 0)
                        endEndPoint = true;
                    tries++;
                } while (endEndPoint == false && tries < 2);
            }
            catch (Exception)
            {
            }
        }


        private void GetConnections()
        {
            try
            {
                MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateGetConnections());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends a single disconnect for connection handle 0 only and ignores the reply. It runs
        /// after the port opens, in the connect loop after one specific failure reply, and from
        /// DisconnectMaybeConnected.
        /// </summary>
        public void InitDisconnect()
        {
            if (MyTransport == null)
                return;
            try
            {
                for (byte handle = 0; handle < 1; handle++)
                {
                    MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateDisconnect(handle));
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        public event EventHandler FTMSRunningChanged;
        public event EventHandler FTMSUpdateSent;
        /// <summary>
        /// true if dongle is advertising with FTMS service and dongle is connected.
        /// </summary>
        private void SetFTMSRunning(bool isRunning)
        {
            // FTMSRunningChanged fires on every call, even when the value does not change; the log
            // line is written only on a change from true to false.
            bool changed = !(FTMSRunning == isRunning);

            FTMSRunning = isRunning;
            FTMSRunningChanged?.Invoke(this, new EventArgs());

            if (isRunning == false && changed == true)
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set FTMS Running to false.", _T.GetCurrentFile());
        }
        #region StartStopAdvertising

        /// <summary>
        /// Configures the dongle as a connectable peripheral (advertising data, interval, mode) and
        /// starts the send loop if none exists, then sets FTMSRunning. Calling it again, as the
        /// disconnect event does while FTMSRunning is true, re-applies the advertising settings
        /// without starting a second loop.
        /// </summary>
        public void StartFTMSAdvertising()
        {
            SetBondableMode(true);

            SetAdvData();
            // Minimum and maximum interval are equal, so the dongle advertises at one fixed
            // interval.
            SetAdvertisingInterval(244, 244, 7);
            SetMode(BGAPIMessage.GAP_discoverable_mode.gap_user_data, BGAPIMessage.GAP_connectable_mode.gap_undirected_connectable);
            SetSecurityParameters();

            if (FTMSRunning == false && MyFTMSTask == null)
                MyFTMSTask = Task.Run(async () =>
                {
                    try
                    {
                        while (Abort == false)
                        {
                            DateTime now = DateTime.Now;
                            var diff = now.Subtract(LastFTMSSend);
                            var msSinceLastSend = diff.TotalMilliseconds;
                            // Updates are built only while FTMSRunning is true, at least 1000 ms
                            // after the last one and with the port open. Otherwise the loop sleeps
                            // the rest of the second: 400 ms after an update it waits another 600
                            // ms.
                            if (FTMSRunning == true && msSinceLastSend >= 1000 && MyTransport.isOpen == true)
                            {
                                double sp = 0;

                                // With the speed sensor option on and external speed indication
                                // set to 1, the measured display speed is reported; otherwise the
                                // actual speed is used.
                                if (OptionsManagement.GetInstance.GetOptionBoolValue(AvailableOptions.RM_SpeedSensor_146) &&
                                    OptionsManagement.GetInstance.GetOptionSelectionValue(AvailableOptions.RM_SpeedIndicationExternalInterfaces_171) == 1)
                                {
                                    sp = MSRInterface.GetInstance.DisplayMeasuredSpeed.GetValue(SpeedValue.UnitType.kmh);
                                }
                                else
                                    sp = MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.kmh);

                                // Bike ergometers take the bike path. In both paths the heart rate
                                // is read from the Sensor instance, so the FTMS role relays
                                // whatever the sensor role currently reports.
                                if (OptionsManagement.IsBicycleErgometer)
                                {
                                    SendUpdateBike(
                                        sp,//speed
                                        Recording.WorkoutRecording.GetInstance.CurrentSummValues[0].AvgSpeed.GetValue(SpeedValue.UnitType.kmh),//avg speed
                                        (int)Recording.WorkoutRecording.GetInstance.GetLastRecord.Distance.GetValue(DistanceValue.DistanceUnitEnum.m),//totdistance
                                        Recording.WorkoutRecording.GetInstance.GetLastRecord.Time,//timeelapsed
                                        null,//timeremaining
                                        null,//resistanceLevel
                                        (int)BLED112_API.Instance(BLED112_API.InstanceType.Sensor).CurrentHeartRate.Value, //currentHR
                                        Recording.WorkoutRecording.GetInstance.GetLastRecord.BE_Power.GetValue(MCU_VI.Logic.BaseUnits.PowerValue.PowerUnitEnum.W), //currentPower
                                        null,//avg power bike
                                        (int)Recording.WorkoutRecording.GetInstance.GetLastRecord.BE_RPM.Value,//current cadence
                                        null,//avg cadence bike
                                        null,//kcal
                                        null//MET
                                    );
                                }
                                else
                                {

                                    SendUpdate(
                                        sp,//speed 
                                        Recording.WorkoutRecording.GetInstance.CurrentSummValues[0].AvgSpeed.GetValue(SpeedValue.UnitType.kmh),//avg speed 
                                        (int)Recording.WorkoutRecording.GetInstance.GetLastRecord.Distance.GetValue(DistanceValue.DistanceUnitEnum.m),//totdistance
                                        Recording.WorkoutRecording.GetInstance.GetLastRecord.Time,//timeelapsed
                                        (int)BLED112_API.Instance(BLED112_API.InstanceType.Sensor).CurrentHeartRate.Value, //hr
                                        (int)Control.Basic.WorkoutSteps.Instance.GetCadence,//cadence
                                        MSRInterface.GetInstance.ActualElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent),//grade percent
                                        MSRInterface.GetInstance.ActualElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.grade),//grade degree
                                        Logic.Control.BasicControl.GetInstance.CurrentWorkoutAltitudeDifference.GetValue(DistanceValue.DistanceUnitEnum.m), //elevation 
                                        null,//pace km/m
                                        null,//avg pace
                                        (int)Recording.WorkoutRecording.GetInstance.GetLastRecord.Steps, //step count
                                        Recording.WorkoutRecording.GetInstance.GetLastRecord.EnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kcal),//kcal
                                        Recording.WorkoutRecording.GetInstance.GetLastRecord.MET);//MET
                                }
                                // LastFTMSSend marks when the update was built and queued, not
                                // when the slots were actually sent.
                                LastFTMSSend = DateTime.Now;
                            }
                            else
                            {
                                double waitTime = 1000 - msSinceLastSend;
                                if (waitTime > 0)
                                    await Task.Delay((int)waitTime);
                            }


                            BGAPIMessage msg = null;

                            // Each slot is taken and cleared under LockMessages, so a message a
                            // producer writes afterwards stays in the slot for the next pass
                            // instead of being overwritten by the clear.
                            lock (LockMessages)
                            {
                                msg = CurrentFTMSMessage;
                                CurrentFTMSMessage = null;
                            }

                            if (msg != null && MyTransport.isOpen)
                            {
                                // A null reply still counts as requested but not as sent, so the
                                // gap between the two counters shows unanswered updates.
                                var m = MyTransport.SendAndReceiveCommand(msg);
                                LastFTMSUddate = DateTime.Now;
                                CountFTMSUpdatesRequested++;
                                if (m != null)
                                    CountFTMSUpdatesSent++;
                                if (CountFTMSUpdatesRequested % 20 == 0)
                                    FTMSUpdateSent?.Invoke(this, new EventArgs());
                                await Task.Delay(150);
                            }

                            // CurrentHRSMessage holds the running speed and cadence update from
                            // SendUpdate; SendUpdateBike never fills it.
                            lock (LockMessages)
                            {
                                msg = CurrentHRSMessage;
                                CurrentHRSMessage = null;
                            }

                            if (msg != null && MyTransport.isOpen)
                            {
                                var m = MyTransport.SendAndReceiveCommand(msg);
                                LastFTMSUddate = DateTime.Now;
                                CountFTMSUpdatesRequested++;
                                if (m != null)
                                    CountFTMSUpdatesSent++;
                                if (CountFTMSUpdatesRequested % 20 == 0)
                                    FTMSUpdateSent?.Invoke(this, new EventArgs());
                                await Task.Delay(150);
                            }

                            // The heart rate slot is filled by both SendUpdate and SendUpdateBike.
                            lock (LockMessages)
                            {
                                msg = CurrentHRMessage;
                                CurrentHRMessage = null;
                            }

                            if (msg != null && MyTransport.isOpen)
                            {
                                var m = MyTransport.SendAndReceiveCommand(msg);
                                LastFTMSUddate = DateTime.Now;
                                CountFTMSUpdatesRequested++;
                                if (m != null)
                                    CountFTMSUpdatesSent++;
                                if (CountFTMSUpdatesRequested % 20 == 0)
                                    FTMSUpdateSent?.Invoke(this, new EventArgs());
                                await Task.Delay(150);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Send FTMS Update failed: " + e.Message, _T.GetCurrentFile());
                        await Task.Delay(1000);
                    }
                    // Whatever ended the loop, the running flag is cleared and the task slot
                    // freed, so StartFTMSAdvertising can start a new loop.
                    SetFTMSRunning(false);
                    MyFTMSTask = null;
                    return;
                });
            // The flag is set after the loop exists; the loop builds updates only while it stays
            // true.
            SetFTMSRunning(true);
        }

        /// <summary>
        /// Feature value answered when a central reads the fitness machine feature attribute; one
        /// constant is used for bike ergometers and another for treadmills.
        /// </summary>
        private UInt32 FTMSFeatures
        {
            get
            {
                if (OptionsManagement.IsBicycleErgometer)
                    return 0x00007686;
                return 0x00001E1D;
            }
        }



        /// <summary>
        /// Stops advertising and clears FTMSRunning, so the send loop stops building updates, then
        /// disconnects each connected central with at most two tries, counting a reply with zero in
        /// bytes 1 and 2 as done. The list is cleared afterwards whatever the replies were.
        /// </summary>
        public void StopFTMSAdvertising()
        {
            SetMode(BGAPIMessage.GAP_discoverable_mode.gap_non_discoverable, BGAPIMessage.GAP_connectable_mode.gap_non_connectable);
            SetFTMSRunning(false);


            // The MyDevicesInRange lock also guards MyFTMSDevices, matching the event handler and
            // GetFTMSConnectionCount.
            lock (MyDevicesInRange)
            {
                foreach (var cs in MyFTMSDevices)
                {
                    bool endEndPoint = false;

                    int tries = 0;
                    do
                    {
                        var m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateDisconnect(cs));

                        if (m != null && m.Payload.Length >= 3)
                            if (m.Payload[1] == 0 && m.Payload[2] == 0)
                                endEndPoint = true;
                        tries++;
                    } while (endEndPoint == false && tries < 2);
                }
                MyFTMSDevices.Clear();
                FTMSConnectionCountChanged?.Invoke(this, new EventArgs());
            }
        }
        #endregion
        /// <summary>
        /// Initialize scanning parameters
        /// This call initializes scanning parameters. 
        /// </summary>
        /// <returns>true if scan parameters were set successfully</returns>
        public bool SetScanParameter()
        {
            // Success requires zero in reply bytes 0 and 1; a missing reply gives false.
            BGAPIMessage m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateSetScanParameters(200, 200, true));

            if (m == null || m.Payload.Length < 1)
                return false;
            if (m.Payload[0] != 0)
                return false;
            if (m.Payload[1] != 0)
                return false;

            return true;

        }
        /// <summary>
        /// Read all primary services from device with a Attribution_client.ReadByGroup command
        /// </summary>
        /// <returns>false if device could not be contacted</returns>
        public bool StartGetServices(byte connectionhandle)
        {
            // Only starts the service search. Each found service arrives as an event that the
            // handler adds to the device's MyServices, and a later Attribute_client event with id
            // AttributeClient_ReadByGroupType moves the device to its next connection state. The
            // reply counts as accepted when bytes 1 and 2 are zero.
            BGAPIMessage m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateReadByGroup(connectionhandle));
            if (m == null || m.Payload.Length < 3)
                return false;
            if (m.Payload[1] != 0)
                return false;
            if (m.Payload[2] != 0)
                return false;
            return true;
        }

        public string DongleFWVersion { get { return this.MyDongleFirmwareVersion; } }

        /// <summary>
        /// This call returns information about the BGAPI server version and the local Bluetooth device address.
        /// This command can be used for verifying that the device is in correct mode, and that the serial port configuration is correct. 
        /// </summary>
        /// <param name="major">BGAPI protocol version number (major part). </param>
        /// <param name="minor">BGAPI protocol version number (minor part). </param>
        /// <param name="patch">BGAPI patch version number. </param>
        /// <param name="build">Firmware build number. </param>
        /// <param name="linklayer">Bluetooth link layer version number. </param>
        /// <param name="bgapi">BGAPI version number. </param>
        /// <param name="hardware">Hardware version. </param>
        /// <param name="DongleFWVersion">FW version of dongle</param>
        /// <returns>true if information could be read from the device</returns>
        public bool GetInfo(out ushort majorSoftware, out ushort minorSoftware, out ushort patchID, out ushort build, out ushort linkLayer, out byte bgapi, out byte hardwareVersion, out string DongleFWVersion)
        {
            // All outputs are set first, so every early false return still leaves them with
            // defined values.
            DongleFWVersion = "";
            majorSoftware = minorSoftware = patchID = build = linkLayer = 0;
            bgapi = 0;
            hardwareVersion = 0;
            BGAPIMessage m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateGetInfo());
            if (m == null || m.Payload.Length < 12)
                return false;

            majorSoftware = (ushort)(m.Payload[0] + (byte)(m.Payload[1] * 256));
            minorSoftware = (ushort)(m.Payload[2] + (byte)(m.Payload[3] * 256));
            patchID = (ushort)(m.Payload[4] + (byte)(m.Payload[5] * 256));
            build = (ushort)(m.Payload[6] + (byte)(m.Payload[7] * 256));
            linkLayer = (ushort)(m.Payload[8] + (byte)(m.Payload[9] * 256));
            bgapi = m.Payload[10];
            hardwareVersion = m.Payload[11];

            // The dongle firmware string is read from local attribute 28, the same handle as
            // xgatt_FirmwareRevision, and decoded as UTF-8 from byte 7 of the reply. A failure
            // here returns false even though the version numbers above are already filled in.
            m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateReadAttributeValue(28));
            if (m == null || m.Payload.Length < 5)
                return false;
            MyDongleFirmwareVersion = DongleFWVersion = Encoding.UTF8.GetString(m.Payload, 7, m.Payload.Length - 7);

            return true;
        }

        /// <summary>
        /// Find out what attributes a service contains with a ATTCLIENT FindInformation command
        /// </summary>
        /// <param name="connectionHandle">connection handle</param>
        /// <param name="start">starting handle of service</param>
        /// <param name="end">end handle of service</param>
        /// <returns></returns>
        public bool StartFindInformation(byte connectionhandle, ushort start, ushort end)
        {
            // Starts listing the attributes between start and end. Each one arrives as an event
            // that the handler appends to MyCharacteristics, and the step ends with the same
            // Attribute_client event that advances the connection state. Accepted when bytes 1 and
            // 2 are zero.
            BGAPIMessage m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateFindInformation(connectionhandle, start, end));
            if (m == null || m.Payload.Length < 3)
                return false;
            if (m.Payload[1] != 0)
                return false;
            if (m.Payload[2] != 0)
                return false;
            return true;
        }
        /// <summary>
        /// Read an attribute Value from the remote device with a ATTCLIENT ReadByHandle command
        /// </summary>
        /// <param name="connectionhandle">connection handle</param>
        /// <param name="handle">attribute handle</param>
        /// <returns></returns>
        public bool StartReadByHandle(byte connectionhandle, ushort handle)
        {
            // The read value comes back later as a separate attribute value event, where the
            // handler stores it as the battery level when the handle belongs to characteristic
            // 2A19.
            BGAPIMessage m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateReadByHandl(connectionhandle, handle));
            if (m == null || m.Payload.Length < 3)
                return false;
            if (m.Payload[1] != 0)
                return false;
            if (m.Payload[2] != 0)
                return false;
            return true;
        }
        #region TransmissionMode

        /// <summary>
        /// Tries at most twice; the result is true only when a reply had zero in bytes 0 and 1.
        /// </summary>
        public bool SetMode(BGAPIMessage.GAP_discoverable_mode mode, BGAPIMessage.GAP_connectable_mode conMode)
        {
            bool endEndPoint = false;

            int tries = 0;
            do
            {
                var m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateSetMode(mode, conMode));
                if (m != null && m.Payload[0] == 0 && m.Payload[1] == 0)
                    endEndPoint = true;
                tries++;
            } while (endEndPoint == false && tries < 2);

            return endEndPoint;
        }
        #endregion

        #region Discovery

        /// <summary>
        /// Start scanning for advertising packets
        /// </summary>
        /// <returns></returns>
        public bool StartDiscover()
        {
            // Discovery is always stopped first, so a running one is replaced; with DoScan off the
            // method returns false and scanning stays stopped. The timestamps are set even when
            // the start fails, so the constructor's loop waits another 10 s before retrying.
            StopScanning();
            if (DoScan == false)
                return false;

            BGAPIMessage m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateStartDiscovery(BGAPIMessage.DiscoveryMode.gap_discover_observation));
            LastDiscoverStart = DateTime.Now;
            LastDiscoveryMessage = DateTime.Now;

            if (m == null || m.Payload.Length < 2)
                return false;
            if (m.Payload[0] != 0)
                return false;
            if (m.Payload[1] != 0)
                return false;
            return true;
        }

        public void SetAdvData()
        {
            string devname = "Exfit";

            // 21 fixed bytes plus the name, so 26 for "Exfit". The first byte is the length of the
            // advertising data that follows it (the BGAPI array length). It is followed by the flags structure 02 01 06, a type 0x08 name
            // structure of length 1 + name length, a UUID list of length 7 (type plus three UUIDs)
            // and a service data structure of length 6. Any change to the name or structures must
            // keep this sum equal to the array size.
            byte[] packet = new byte[21 + devname.Length];
            int pos = 0;
            packet[pos++] = (byte)(packet.Length - 1);
            packet[pos++] = 0x02;
            packet[pos++] = 0x01;
            packet[pos++] = 0x06;
            packet[pos++] = (byte)(1 + devname.Length);
            packet[pos++] = 0x08;
            for (int i = 0; i < devname.Length; i++)
                packet[pos++] = (byte)devname[i];
            packet[pos++] = 0x07;//16-bit Service UUID - more available
            packet[pos++] = 0x02;
            packet[pos++] = 0x26;//1826 FTMS Service
            packet[pos++] = 0x18;
            packet[pos++] = 0x14;//1814 Running speed and cadence
            packet[pos++] = 0x18;
            packet[pos++] = 0x0D;//180D HR Service
            packet[pos++] = 0x18;
            packet[pos++] = 0x06;
            packet[pos++] = 0x16;
            packet[pos++] = 0x26;
            packet[pos++] = 0x18;
            packet[pos++] = 0x01;
            packet[pos++] = (byte)(OptionsManagement.IsBicycleErgometer ? 0x20 : 0x01);//xx = BIKE or TREADMILL
            packet[pos++] = 0x00;

            // Only the advertising data is sent here; interval and mode are set separately by
            // StartFTMSAdvertising.
            MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateGAP_SetAdvParam(0x01, packet));
        }

        /// <summary>
        /// This command resets the BLE112 module. 
        /// </summary>
        /// <returns>true, if dongle was sucessfully reset, else false</returns>
        public bool ResetBLED112()
        {
            // Sent without waiting for a reply, so true only means the command was handed to the
            // transport.
            MyTransport.SendCommand(BGAPIMessage.CreateReset());
            return true;
        }

        /// <summary>
        /// sets the advertising interval for discoverable and connectable advertising packets
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="channels"></param>
        /// <returns></returns>
        public bool SetAdvertisingInterval(uint min, uint max, byte channels)
        {
            // Also sent without waiting for a reply, so true does not confirm the dongle accepted
            // the interval.
            MyTransport.SendCommand(BGAPIMessage.CreateGAP_SetAdvParameters(min, max, channels));
            return true;
        }

        /// <summary>
        /// reads the signal strength of the connection in db 
        /// </summary>
        /// <param name="connectionHandle">connection handle</param>
        /// <returns>signal strength in db</returns>
        public int GetRSSI(byte connectionHandle)
        {
            // Returns -1 for no transport, a missing or short reply, an exception, or a reply byte
            // of 0 or 0x7F. Otherwise byte 1 is read as a signed value, so 0xC4 gives -60.
            try
            {
                if (MyTransport == null)
                    return -1;
                var m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateGetRSSI(connectionHandle));
                if (m == null || m.Payload.Length < 2)
                    return -1;
                if (m.Payload[1] == 0 || m.Payload[1] == 0x7F)
                    return -1;
                return (SByte)m.Payload[1];
            }
            catch (Exception)
            {
                return -1;
            }

        }

        public bool SetSecurityParameters()
        {
            return true;
        }

        public bool SetBondableMode(bool bondable)
        {
            return true;
        }

        /// <summary>
        /// Enable indications or notifications of a characteristic by writing the proper value to the client characteristic configuration. 
        /// </summary>
        /// <param name="conectionhandle">connection handle</param>
        /// <param name="atthandle">attribute handle</param>
        /// <returns>success</returns>
        public bool StartNotify(byte connectionhandle, ushort atthandle)
        {
            // Besides zero, one further value is accepted in each of bytes 1 and 2. The
            // notification values themselves arrive later as attribute value events handled in the
            // 2A37 branch of the event handler.
            BGAPIMessage m = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateStartNotify(connectionhandle, atthandle));
            if (m == null || m.Payload.Length < 3)
                return false;
            if (m.Payload[1] != 0 && m.Payload[1] != 0x81)
                return false;
            if (m.Payload[2] != 0 && m.Payload[2] != 0x01)
                return false;
            return true;
        }




        #endregion

        #region heartrate


        /// <summary>
        /// Encodes bike data as a two-byte flag word followed by the present fields in flag order,
        /// each low byte first. The heart rate byte is always written, 0 when hr is null, and flag
        /// 0x0200 is always set. Bit 0 works the other way round from the rest: it is set when
        /// speed is absent.
        /// </summary>
        public void SendUpdateBike(double? speed,//also conversion in updates now
                                    double? avgSpeed,
                                    int? totdistance,//also conversion in updates
                                    int? timeElapsed,//also conversion in updates
                                    int? timeRemaining,//also conversion in updates
                                    int? resistanceLevel,
                                    int? hr,
                                    double? power,
                                    double? avgPower,
                                    int? cadence,
                                    int? avgCadence,
                                    double? energy,
                                    double? MET)
        {
            // Example with speed, average speed, distance, elapsed time, heart rate, power and
            // cadence present: 0x0002 | 0x0004 | 0x0010 | 0x0040 | 0x0200 | 0x0800 = 0x0A56,
            // written as bytes 0x56, 0x0A.
            int fitnessMachineInstantDataField =
                (speed.HasValue ? 0 : 0x0001) |
                (avgSpeed.HasValue ? 0x0002 : 0) |
                (cadence.HasValue ? 0x0004 : 0) |
                (avgCadence.HasValue ? 0x0008 : 0) |
                (totdistance.HasValue ? 0x0010 : 0) |
                (resistanceLevel.HasValue ? 0x0020 : 0) |
                (power.HasValue ? 0x0040 : 0) |
                (avgPower.HasValue ? 0x0080 : 0) |
                (energy.HasValue ? 0x0100 : 0) |
                0x0200 |
                (MET.HasValue ? 0x0400 : 0) |
                (timeElapsed.HasValue ? 0x0800 : 0) | //timeelapsed
                (timeRemaining.HasValue ? 0x1000 : 0);//timeremaining

            List<byte> curmsg = new List<byte>();
            curmsg.Add((byte)(fitnessMachineInstantDataField % 256));
            curmsg.Add((byte)(fitnessMachineInstantDataField / 256));

            {
                if (speed.HasValue)//
                {
                    // Speed in hundredths of km/h: 10.5 becomes 1050, written as bytes 0x1A, 0x04.
                    int tempSpeed = (int)(speed.Value * 100);
                    curmsg.Add((byte)(tempSpeed % 256));
                    curmsg.Add((byte)(tempSpeed / 256));
                }
                if (avgSpeed.HasValue)//
                {
                    int temp2 = (int)(avgSpeed * 100);
                    curmsg.Add((byte)(temp2 % 256));
                    curmsg.Add((byte)(temp2 / 256));
                }
                if (cadence.HasValue)
                {
                    // Cadence in half revolutions per minute: 80 becomes 160, written as bytes
                    // 0xA0, 0x00.
                    int tempCadence = cadence.Value * 2;
                    curmsg.Add((byte)(tempCadence % 256));
                    curmsg.Add((byte)(tempCadence / 256));
                }
                if (avgCadence.HasValue)
                {
                    int tempAvgCadence = avgCadence.Value * 2;
                    curmsg.Add((byte)(tempAvgCadence % 256));
                    curmsg.Add((byte)(tempAvgCadence / 256));
                }
                if (totdistance.HasValue)
                {
                    // Distance in metres over three bytes: 1500 gives 0xDC, 0x05, 0x00.
                    curmsg.Add((byte)(totdistance % 256));
                    curmsg.Add((byte)((totdistance / 256) % 256));
                    curmsg.Add((byte)(totdistance / 65535));
                }
                if (resistanceLevel.HasValue)
                {
                    // Resistance level in tenths, one byte: level 3 becomes 30.
                    curmsg.Add((byte)(resistanceLevel * 10));
                }
                if (power.HasValue)
                {
                    curmsg.Add((byte)((power) % 256));
                    curmsg.Add((byte)((power) / 256));
                }
                if (avgPower.HasValue)
                {
                    curmsg.Add((byte)((avgPower) % 256));
                    curmsg.Add((byte)((avgPower) / 256));
                }
                if (energy.HasValue)
                {
                    curmsg.Add((byte)((energy) % 256));
                    curmsg.Add((byte)((energy) / 256));
                }
                if (hr.HasValue)
                    curmsg.Add((byte)hr.Value);
                else
                    curmsg.Add((byte)0);

                if (MET.HasValue)
                {
                    // MET in tenths, one byte: 4.5 becomes 45.
                    var temp = (int)(MET * 10);
                    curmsg.Add((byte)(temp % 256));
                }

                if (timeElapsed.HasValue)
                {
                    curmsg.Add((byte)((timeElapsed) % 256));
                    curmsg.Add((byte)((timeElapsed) / 256));
                }
                if (timeRemaining.HasValue)
                {
                    curmsg.Add((byte)((timeRemaining) % 256));
                    curmsg.Add((byte)((timeRemaining) / 256));
                }

            }

            BGAPIMessage msg;

            lock (LockMessages)
            {
            }

            // The queued message is built as a heart rate measurement: a zero flags byte and the
            // heart rate as one byte, so 72 bpm becomes 00 48. It replaces any heart rate message
            // still waiting in the slot.
            fitnessMachineInstantDataField = 0;
            curmsg.Clear();
            curmsg.Add((byte)(fitnessMachineInstantDataField % 256));
            curmsg.Add((byte)(hr.HasValue ? hr.Value : 0));

            msg = BGAPIMessage.CreateAttributeDataBaseSendUpdate(
                Convert.ToInt16(FTMS_Attribute_Numbers.xgatt_HRMeasurement),
                curmsg.ToArray()
                );

            lock (LockMessages)
            {
                CurrentHRMessage = msg;
            }


        }

        /// <summary>
        /// Builds three notifications and puts each in its slot for the send loop: treadmill data,
        /// running speed and cadence, and heart rate. Nothing is sent here, and a second call
        /// before the loop runs replaces all three.
        /// </summary>
        public void SendUpdate(double? speed,//also conversion in updates now
                                double? avgSpeed,
                                int? totdistance,//also conversion in updates
                                int? timeElapsed,//also conversion in updates
                                int? hr,
                                int? cadence,
                                double? gradePercent,
                                double? gradeDegree,
                                double? elevationGain,
                                int? pace_km_per_min,
                                int? avgpace_km_per_min,
                                int? stepCount,
                                double? energy,
                                double? MET)
        {
            // These three stay null whatever the caller passes, so their flag bits are 0 and their
            // bytes are left out.
            elevationGain = null;
            avgpace_km_per_min = null;
            energy = null;
            // With speed, average speed, distance, grade, MET and elapsed time present, bits 1, 2,
            // 3, 8, 9 and 10 give 0x070E, written as bytes 0x0E, 0x07. Bit 8, heart rate, is
            // always set and its byte always written; bit 0 is set only when speed is missing.
            int flags = (speed.HasValue ? 0 : (1 << 0)) |//default speed
                        (avgSpeed.HasValue ? (1 << 1) : 0) |//avg speed
                        (totdistance.HasValue ? (1 << 2) : 0) |//total distance
                        (gradePercent.HasValue ? (1 << 3) : 0) |//gradepercent+angle
                        (elevationGain.HasValue ? (1 << 4) : 0) |//elevation
                        (pace_km_per_min.HasValue ? (1 << 5) : 0) |//pace
                        (avgpace_km_per_min.HasValue ? (1 << 6) : 0) |//avg pace
                        (energy.HasValue ? (1 << 7) : 0) |//expendedenergy
                        (1 << 8) |//heartrate
                        (MET.HasValue ? (1 << 9) : 0) |//met
                        (timeElapsed.HasValue ? (1 << 10) : 0);//elapsedtime

            List<byte> buffer;
            {
                buffer = new List<byte>();
                buffer.Add((byte)(flags % 256));
                buffer.Add((byte)(flags / 256));
                if (speed.HasValue)//
                {
                    // Speed in hundredths of km/h, low byte first: 10.5 becomes 1050, bytes 0x1A,
                    // 0x04.
                    int temp1 = (int)(speed.Value * 100);
                    buffer.Add((byte)(temp1 % 256));
                    buffer.Add((byte)(temp1 / 256));
                }
                if (avgSpeed.HasValue)//
                {
                    int temp2 = (int)(avgSpeed * 100);
                    buffer.Add((byte)(temp2 % 256));
                    buffer.Add((byte)(temp2 / 256));
                }
                if (totdistance.HasValue)
                {
                    // Distance in metres over three bytes: 1500 gives 0xDC, 0x05, 0x00.
                    buffer.Add((byte)(totdistance % 256));
                    buffer.Add((byte)((totdistance / 256) % 256));
                    buffer.Add((byte)(totdistance / 65535));
                }
                if (gradePercent.HasValue)
                {
                    // Grade percent and angle are signed tenths, low byte first: -2.5 % becomes
                    // -25, bytes 0xE7, 0xFF. Both are written under the single grade flag, and
                    // casting a null gradeDegree to short throws, so gradeDegree has to be present
                    // whenever gradePercent is.
                    short temp = (short)(gradePercent * 10);
                    buffer.Add((byte)temp);
                    buffer.Add((byte)(temp >> 8));
                    temp = (short)(gradeDegree * 10);
                    buffer.Add((byte)temp);
                    buffer.Add((byte)(temp >> 8));
                }
                if (elevationGain.HasValue)//
                {
                    var temp = (int)(elevationGain * 10);
                    buffer.Add((byte)(temp % 256));
                    buffer.Add((byte)(temp / 256));
                }
                if (pace_km_per_min.HasValue)
                {
                    // Pace in tenths, written as a single byte.
                    var temp = pace_km_per_min.Value * 10;
                    buffer.Add((byte)(temp % 256));
                }
                if (avgpace_km_per_min.HasValue)
                {
                    var temp = avgpace_km_per_min.Value * 10;
                    buffer.Add((byte)(temp % 256));
                }
                if (energy.HasValue)
                {
                    buffer.Add((byte)((energy) % 256));
                    buffer.Add((byte)((energy) / 256));
                }
                if (hr.HasValue)
                {
                    buffer.Add((byte)hr.Value);
                }
                else
                {
                    buffer.Add((byte)(0));
                }
                if (MET.HasValue)
                {
                    var temp = (int)(MET * 10);
                    buffer.Add((byte)(temp % 256));
                }
                if (timeElapsed.HasValue)
                {
                    buffer.Add((byte)((timeElapsed) % 256));
                    buffer.Add((byte)((timeElapsed) / 256));
                }
            }

            // The treadmill data goes to the xgatt_treadmilldata handle and replaces any unsent
            // treadmill message.
            var msg = BGAPIMessage.CreateAttributeDataBaseSendUpdate(
                Convert.ToInt16(FTMS_Attribute_Numbers.xgatt_treadmilldata),
                buffer.ToArray()
                );

            lock (LockMessages)
            {
                CurrentFTMSMessage = msg;
            }

            {
                // Running speed and cadence measurement: flags byte 0x14, speed converted from
                // km/h to 1/256 m/s, and cadence as one byte. Example: 10.8 km/h is 3 m/s, times
                // 256 gives 768, bytes 0x00, 0x03. speed.Value is read without a check, so a null
                // speed throws here after the treadmill message is already queued.
                flags = 0;
                flags |= 0x0004;
                flags |= 0x0010;

                buffer.Clear();
                buffer.Add((byte)(flags % 256));
                int tempspeed = (int)(speed.Value / 3.6 * 256);
                buffer.Add((byte)(tempspeed % 256));
                buffer.Add((byte)(tempspeed / 256));
                buffer.Add((byte)(cadence.HasValue ? cadence.Value : 0));
            }
            
            var msg2 = BGAPIMessage.CreateAttributeDataBaseSendUpdate(
                Convert.ToInt16(BLED112_API.FTMS_Attribute_Numbers.xgatt_RSCMeasurement),
                buffer.ToArray()
                );

            lock (LockMessages)
            {
                CurrentHRSMessage = msg2;

            }

            {
                // Heart rate measurement in the same two-byte form as SendUpdateBike uses: a zero
                // flags byte and the rate as one byte.
                flags = 0;
                buffer.Clear();
                buffer.Add((byte)(flags % 256));
                buffer.Add((byte)(hr.HasValue ? hr.Value : 0));


            }
            var msg3 = BGAPIMessage.CreateAttributeDataBaseSendUpdate(
                Convert.ToInt16(FTMS_Attribute_Numbers.xgatt_HRMeasurement),
                buffer.ToArray()
                );

            lock (LockMessages)
            {
                CurrentHRMessage = msg3;

            }
        }


        #endregion

        #region events


        public event EventHandler<HeartRateEventArgs> HeartRateChanged;
        /// <summary>
        /// New RSSIs have been published
        /// </summary>
        public event EventHandler DevicesChanged;

        /// <summary>
        /// BLE part has come online
        /// </summary>
        public event EventHandler<AvailableChangedEventArgs> HeartRateAvailibilityChanged;

        public void ResetNoOf()
        {
            NoOfScanResponses = 0;
            NoOfEvents = 0;
        }
        /// <summary>
        /// Dispatches each transport event by type, class and command id. For the FTMS role it
        /// answers read requests and tracks connected centrals; for the sensor role it records scan
        /// responses, moves each connecting device through service and attribute discovery, reads
        /// its battery level, enables heart rate notifications and decodes heart rate values. Any
        /// exception, including a read request for an unknown handle, is logged and ends handling
        /// of that event.
        /// </summary>
        private void MyTransport_NewEventMessage(object sender, BGAPIMessage message)
        {
            NoOfEvents++;
            try
            {
                bool hasBattery = false;
                if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Connection && message.CommandID == BGAPIMessage.CommandIDs.AttributeClient_ReadByGroupType)
                {

                }
                else if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Attribute_database && message.CommandID == BGAPIMessage.CommandIDs.AttributeClient_StartDiscovery)
                {
                    var connection = message.Payload[0];
                    var result = message.Payload[1];
                    var type = message.Payload[2];//0 def,1 active scan
                }
                else if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Attribute_database && message.CommandID == BGAPIMessage.CommandIDs.AttributeClient_ReadByGroupType)//Client User Request
                {
                    // Only read requests at offset 0 are answered. Bytes 1-2 hold the attribute
                    // handle and bytes 3-4 the offset, both low byte first, and byte 0, the
                    // connection, addresses the response.
                    if (message.Payload.Length > 4 && message.Payload[3] == 0 && message.Payload[4] == 0)
                    {
                        var handle = message.Payload[1] + (message.Payload[2] * 256);
                        var blueoffset = message.Payload[3] + (message.Payload[4] * 256);
                        if (handle == (int)FTMS_Attribute_Numbers.xgatt_fitnessmachinefeature)
                        //11-read Fitness Service feature
                        {
                            // Eight-byte value; for a treadmill (0x00001E1D) it is 0x1D, 0x1E,
                            // 0x00 followed by five zero bytes.
                            byte[] newVal = { (byte)(FTMSFeatures % 256),
                                                (byte)(FTMSFeatures / 256),
                                                (byte)(FTMSFeatures / 65535),
                                                0x00, 0x00, 0x00, 0x00, 0x00 };
                            MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateAttributeDataBaseUserReadResponse(message.Payload[0], newVal));
                        }
                        else if (handle == (int)FTMS_Attribute_Numbers.xgatt_RSCFeature) //17-read RSC feature
                        {
                            byte[] newVal = { (byte)(RunningSpeedAndCadenceFeatures % 256), (byte)(RunningSpeedAndCadenceFeatures / 256) };
                            MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateAttributeDataBaseUserReadResponse(message.Payload[0], newVal));
                        }
                        else if (handle == (int)FTMS_Attribute_Numbers.xgatt_ManufacturerName)//20- Manufacturer name
                            MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateAttributeDataBaseUserReadResponse(message.Payload[0], Encoding.UTF8.GetBytes("Exfit")));
                        else if (handle == (int)FTMS_Attribute_Numbers.xgatt_SerialNumber) // 22-read serial number
                            MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateAttributeDataBaseUserReadResponse(message.Payload[0], Encoding.UTF8.GetBytes(OptionsManagement.GetInstance.GetOption(AvailableOptions.Basic_SerialNumber_103, typeof(OptionString)).ValueToString())));
                        else if (handle == (int)FTMS_Attribute_Numbers.xgatt_ModelNumber) //24-read model number
                            MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateAttributeDataBaseUserReadResponse(message.Payload[0], Encoding.UTF8.GetBytes(OptionsManagement.GetInstance.GetOption(AvailableOptions.Basic_ModelName_101, typeof(OptionString)).ValueToString())));
                        else if (handle == (int)FTMS_Attribute_Numbers.xgatt_SoftwareRevision) //26 - read software version
                            MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateAttributeDataBaseUserReadResponse(message.Payload[0], Encoding.UTF8.GetBytes(OptionsManagement.SoftwareVersion)));
                        else if (handle == (int)FTMS_Attribute_Numbers.xgatt_FirmwareRevision) //28 - read firmware version
                            MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateAttributeDataBaseUserReadResponse(message.Payload[0], Encoding.UTF8.GetBytes(OptionsManagement.GetInstance.GetOption(AvailableOptions.Basic_SoftwareVersionMSR_002, typeof(OptionString)).ValueToString())));
                        else if (handle == (int)FTMS_Attribute_Numbers.xgatt_HardwareRevision)//30 - read hardware version
                            MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateAttributeDataBaseUserReadResponse(message.Payload[0], Encoding.UTF8.GetBytes(OptionsManagement.GetInstance.GetOption(AvailableOptions.Basic_ImageVersion_004, typeof(OptionString)).ValueToString())));
                        else
                        {
                            // Any other handle throws; the outer catch logs the exception and no
                            // response is sent to the central.
                            throw new Exception("invalid handle");//Alle anderen Abfragen sind derzeit nicht verfügbar
                        }
                    }
                }
                else if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Connection && message.CommandID == BGAPIMessage.CommandIDs.AttributeClient_FindInformation)
                {
                    // This event is handled as a disconnect. The pulse comes first and wakes a
                    // DisconnectSender waiting on WaitDisconnectedObject, before the device lock
                    // is taken.
                    lock (WaitDisconnectedObject)
                    {
                        Monitor.Pulse(WaitDisconnectedObject);
                    }
                    lock (MyDevicesInRange)
                    {
                        string reason = "";
                        if (message.Payload.Length >= 3)
                        {
                            // The reason shown in the log is bytes 1 and 2 in hexadecimal; it
                            // stays empty for shorter payloads.
                            reason = message.Payload[1].ToString("X2") + ", " + message.Payload[2].ToString("X2");
                        }
                        
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "BLE" + (this == MyInstanceFTMS ? " (FTMS)" : " (Sensor)") + " disconnect on handle:" + message.Payload[0].ToString() + ", reason: " + reason, _T.GetCurrentFile());

                        if (MyType == InstanceType.Sensor)
                        {
                            bool found = false;
                            // The sensor whose handle matches gets a zero heart rate, handle 0xFF
                            // and the Disconnected state, and its advertising time is refreshed so
                            // the watchdog keeps it for 6 more seconds. When it is the current
                            // source, listeners receive the zero value at once.
                            foreach (var d in MyDevicesInRange.Values)
                            {
                                if (d.connectionHandle == message.Payload[0])
                                {
                                    d.SetHeartRate(new SingleHeartRate(0, new List<ushort>(), false, d.Address));
                                    if (MyCurrentSource == d)
                                        HeartRateChanged?.Invoke(this, new HeartRateEventArgs(d.CurrentHeartRate));
                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "BLE disconnect: " + (d.DisplayName != null ? d.DisplayName : "-"), _T.GetCurrentFile());
                                    d.LastAdvertisingPacket = DateTime.Now;
                                    d.connectionHandle = 0xFF;
                                    d.ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                                    found = true;
                                    break;
                                }
                            }
                            if (found == false)
                            {
                            }
                        }
                        else
                        {
                            // For the FTMS role the handle is removed from the connected centrals
                            // and the count change is announced.
                            if (MyFTMSDevices.Contains(message.Payload[0]))
                            {
                                MyFTMSDevices.Remove(message.Payload[0]);
                                FTMSConnectionCountChanged?.Invoke(this, new EventArgs());
                            }
                        }

                        // After a sensor disconnect, discovery gets a fresh 10 s before the next
                        // restart; after an FTMS disconnect while running, advertising is set up
                        // again so a new central can connect.
                        lock (lockRestartDiscovering)
                        {
                            if (MyType == InstanceType.Sensor)
                                LastDiscoveryMessage = DateTime.Now;
                            else if (FTMSRunning)
                            {
                                StartFTMSAdvertising();
                            }
                        }
                    }
                }
                else if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Attribute_client && message.CommandID == BGAPIMessage.CommandIDs.ChracteristicDiscovery)
                {
                    // Attribute value event: byte 0 is the connection and bytes 1-2 the attribute
                    // handle. The handle is matched against the device's discovered
                    // characteristics to decide whether the value is a heart rate or a battery
                    // reading.
                    lock (MyDevicesInRange)
                    {
                        ushort handle = (ushort)(message.Payload[1] + (byte)(message.Payload[2] * 256));
                        foreach (var d in MyDevicesInRange.Values)
                        {
                            if (d.connectionHandle == message.Payload[0])
                            {
                                lock (d.MyCharacteristics)
                                {
                                    for (int i = 0; i < d.MyCharacteristics.Count; i++)
                                    {
                                        var c = d.MyCharacteristics[i];
                                        if (c.Handle == handle && CommonBLE.GetString(c.UUID, true).ToLower() == "2a37")
                                        {//Heartrate Measurement
                                            // A heart rate value needs at least 7 bytes: byte 5
                                            // holds the measurement flags and byte 6 the first
                                            // heart rate byte.
                                            if (message.Payload==null || message.Payload.Length < 7)
                                            {
                                                string arrayLengthString = message.Payload != null ? message.Payload.Length.ToString() : "null";
                                                string arrayString = message.Payload == null ? "" : BitConverter.ToString(message.Payload);
                                                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "invalid ble hr: " + arrayLengthString + ": " + arrayString, _T.GetCurrentFile());
                                                return;
                                            }
                                            byte f = message.Payload[5];
                                            bool UINT16 = (f & 0x08) == 0x08;
                                            // Flag bit 0x01 marks a 16-bit heart rate in bytes
                                            // 6-7, which then needs an 8-byte payload; otherwise
                                            // byte 6 alone is the rate. Example: flags 0x00 and
                                            // byte 6 = 72 give 72 bpm.
                                            bool hr_16bit = (f & 0x01) == 0x01;
                                            List<ushort> rrvalues = new List<ushort>();
                                            
                                            ushort heartRate = 0;
                                            
                                            if (hr_16bit)
                                            {
                                                if (message.Payload.Length < 8)
                                                {
                                                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "invalid ble hr 16 bit: " + message.Payload.Length.ToString() + ": " + BitConverter.ToString(message.Payload), _T.GetCurrentFile());
                                                    return;
                                                }

                                                heartRate = (ushort)(message.Payload[6] + (message.Payload[7] * 256));
                                            }
                                            else
                                            {
                                                heartRate = message.Payload[6];
                                            }
                                            
                                            // With flag bit 0x10, RR intervals follow as two-byte
                                            // values up to the end, starting right after the heart
                                            // rate plus two more bytes when bit 0x08 is set.
                                            // Example: an 8-bit rate followed by bytes 0x20, 0x03
                                            // at positions 7-8 gives one RR value of 800.
                                            if ((f & 0x10) == 0x10)//rr interval
                                            {
                                                int startpos = hr_16bit ? 8 : 7;
                                                if (UINT16)
                                                    startpos += 2;
                                                while (startpos + 1 < message.Payload.Length)
                                                {
                                                    rrvalues.Add((ushort)(message.Payload[startpos] + (message.Payload[startpos + 1] * 256)));
                                                    startpos += 2;
                                                }
                                            }
                                            // The value is stored on the device in every case, but
                                            // only the current source raises HeartRateChanged.
                                            d.SetHeartRate(new SingleHeartRate(heartRate, rrvalues, false, d.Address));
                                            if (MyCurrentSource == d)
                                                HeartRateChanged?.Invoke(this, new HeartRateEventArgs(d.CurrentHeartRate));
                                            return;
                                        }
                                        else if (c.Handle == handle && CommonBLE.GetString(c.UUID, true).ToLower() == "2a19")//Battery Level
                                        {
                                            // The battery level is byte 5, the first value byte,
                                            // stored as a signed byte.
                                            byte f = message.Payload[5];
                                            d.BatteryLevel = (sbyte)f;
                                            hasBattery = true;
                                        }
                                    }//measurement
                                    // Once the battery value has arrived in state
                                    // Pending_ReadBatteryValue, notifications are enabled on the
                                    // 2902 descriptor that directly follows the 2A37
                                    // characteristic in MyCharacteristics, and the device moves to
                                    // Pending_WaitingForNotifyAck. If the request fails the device
                                    // is disconnected.
                                    if (hasBattery)
                                    {
                                        for (int i = 0; i < d.MyCharacteristics.Count; i++)
                                        {
                                            var c = d.MyCharacteristics[i];
                                            if (CommonBLE.GetString(c.UUID, true).ToLower() == "2902" && d.ConnectionState == HeartRateSender.ConnectionStateEnum.Pending_ReadBatteryValue)
                                            {
                                                for (int j = 0; j < d.MyCharacteristics.Count; j++)
                                                {
                                                    if (CommonBLE.GetString(d.MyCharacteristics[j].UUID, true).ToLower() == "2a37")
                                                    {
                                                        if (d.MyCharacteristics.Count > j + 1)
                                                        {
                                                            if (d.MyCharacteristics[j + 1].Handle == c.Handle)
                                                            {
                                                                d.ConnectionState = HeartRateSender.ConnectionStateEnum.Pending_WaitingForNotifyAck;
                                                                if (StartNotify(d.connectionHandle, c.Handle) == false)
                                                                {
                                                                    DisconnectSender(d.Address);
                                                                    return;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        return;
                                    }
                                }

                            }
                        }
                    }
                }
                else if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Attribute_client && message.CommandID == BGAPIMessage.CommandIDs.AttributeClient_ReadByGroupType)
                {
                    // Attribute_client event with id AttributeClient_ReadByGroupType: ends the
                    // current discovery step for the matching connection and moves the device to
                    // its next state. A non-zero byte 1 disconnects the device instead and leaves
                    // it Disconnected.
                    lock (MyDevicesInRange)
                    {
                        foreach (var d in MyDevicesInRange.Values)
                        {
                            if (d.connectionHandle == message.Payload[0])
                            {
                                if (message.Payload[1] != 0)
                                {
                                    d.LastAdvertisingPacket = DateTime.Now;
                                    DisconnectSender(d.Address);
                                    d.ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                                    return;
                                }

                                // State chain: Pending_GetServices, then Pending_FindInfoHR
                                // (attributes of service 180D), Pending_FindInfoBattery
                                // (attributes of service 180F), Pending_ReadBatteryValue (read of
                                // 2A19), Pending_WaitingForNotifyAck (set in the value branch
                                // above) and finally Connected. A failed start of any step
                                // disconnects the device.
                                if (d.ConnectionState == HeartRateSender.ConnectionStateEnum.Pending_FindInfoHR)
                                {
                                    d.ConnectionState = HeartRateSender.ConnectionStateEnum.Pending_FindInfoBattery;
                                    lock (d.MyServices)
                                    {
                                        foreach (var s in d.MyServices)
                                        {
                                            if (s.GetUUIDString.ToLower() == "180f")
                                            {
                                                if (!StartFindInformation(d.connectionHandle, s.StartingHandle, s.EndHandle))
                                                    DisconnectSender(d.Address);
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if (d.ConnectionState == HeartRateSender.ConnectionStateEnum.Pending_FindInfoBattery)
                                {
                                    lock (d.MyCharacteristics)
                                    {
                                        foreach (var c in d.MyCharacteristics)
                                        {
                                            if (c.UUID != null)
                                                if (CommonBLE.GetString(c.UUID, true).ToLower() == "2a19" && d.ConnectionState == HeartRateSender.ConnectionStateEnum.Pending_FindInfoBattery)
                                                {
                                                    d.ConnectionState = HeartRateSender.ConnectionStateEnum.Pending_ReadBatteryValue;
                                                    if (!StartReadByHandle(d.connectionHandle, c.Handle))
                                                        DisconnectSender(d.Address);
                                                    break;
                                                }
                                        }
                                    }
                                }
                                else if (d.ConnectionState == HeartRateSender.ConnectionStateEnum.Pending_WaitingForNotifyAck)
                                {
                                    // When the notify request completes the device is Connected,
                                    // and discovery restarts at once if DoScan is on, so other
                                    // devices keep appearing in the list.
                                    d.ConnectionState = HeartRateSender.ConnectionStateEnum.Connected;
                                    lock (lockRestartDiscovering)
                                    {
                                        LastDiscoveryMessage = DateTime.Now;
                                        if (DoScan)
                                            StartDiscover();
                                    }
                                }
                                else if (d.ConnectionState == HeartRateSender.ConnectionStateEnum.Pending_GetServices)
                                {
                                    lock (d.MyServices)
                                    {
                                        foreach (var s in d.MyServices)
                                        {
                                            // Only the heart rate service 180D starts the
                                            // attribute search; without it the device stays in
                                            // Pending_GetServices.
                                            if (s.GetUUIDString.ToLower() == "180d")
                                            {
                                                d.ConnectionState = HeartRateSender.ConnectionStateEnum.Pending_FindInfoHR;
                                                if (!StartFindInformation(d.connectionHandle, s.StartingHandle, s.EndHandle))
                                                {
                                                    DisconnectSender(d.Address);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                else if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Attribute_client && message.CommandID == BGAPIMessage.CommandIDs.AttributeClient_FindInformation)
                {
                    // Each found attribute: bytes 1-2 the handle, byte 3 the UUID length and the
                    // UUID bytes from byte 4. It is appended to MyCharacteristics in arrival
                    // order, which the notify step relies on to find the descriptor after 2A37.
                    lock (MyDevicesInRange)
                    {
                        foreach (var d in MyDevicesInRange.Values)
                        {
                            if (d.connectionHandle == message.Payload[0])
                            {
                                ushort handle = (ushort)(message.Payload[1] + (byte)(message.Payload[2] * 256));
                                byte[] uuid = new byte[message.Payload[3]];
                                if (uuid.Length != 0)
                                    Array.Copy(message.Payload, 4, uuid, 0, uuid.Length);
                                var newInfo = new HeartRateSender.CharacteristicsInfo(handle, uuid);

                                lock (d.MyCharacteristics)
                                {
                                    d.MyCharacteristics.Add(newInfo);
                                }
                                return;
                            }
                        }
                    }
                }
                else if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Attribute_client && message.CommandID == BGAPIMessage.CommandIDs.AttributeClient_StartDiscovery)
                {
                    // Each found service: bytes 1-2 the start handle, bytes 3-4 the end handle,
                    // byte 5 the UUID length and the UUID from byte 6, all handles low byte first.
                    lock (MyDevicesInRange)
                    {
                        foreach (var d in MyDevicesInRange.Values)
                        {
                            if (d.connectionHandle == message.Payload[0])
                            {
                                byte[] uuid = new byte[message.Payload[5]];
                                if (uuid.Length != 0)
                                    Array.Copy(message.Payload, 6, uuid, 0, uuid.Length);
                                var newInfo = new HeartRateSender.Services(
                                        (ushort)(message.Payload[1] + (message.Payload[2] * 256)),
                                        (ushort)(message.Payload[3] + (message.Payload[4] * 256)),
                                        uuid);

                                lock (d.MyServices)
                                {
                                    d.MyServices.Add(newInfo);
                                }

                                return;
                            }
                        }
                    }
                }
                else if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Generic_Access_Profile && message.CommandID == BGAPIMessage.CommandIDs.LEGapScanResponse)
                {//New device in range
                    // Scan response: byte 0 is the RSSI, bytes 2-7 the address, byte 8 the address
                    // type, and advertising structures begin at byte 11, each a length byte, a
                    // type byte and length-1 data bytes. Two passes run over the structures: the
                    // first looks for the heart rate service or manufacturer data, the second for
                    // the name, which adds or updates the device.
                    NoOfScanResponses++;
                    lock (lockRestartDiscovering)
                    {
                        // Any scan response counts as discovery activity and postpones the 10 s
                        // restart done by the constructor's loop.
                        LastDiscoveryMessage = DateTime.Now;
                    }
                    string addressString = CommonBLE.Sender_Address_String(message.Payload, 2);

                    int baseoffs = 10;

                    bool hasHRService = false;
                    bool newDevice = false;
                    int advertisingHR = 0;
                    // Structures are parsed only when the payload is longer than 11 bytes.
                    if (message.Payload.Length - 10 > 1)
                    {
                        int pos = 1;
                        try
                        {
                            do
                            {
                                int offs = baseoffs + pos;
                                // Both bounds checks stop parsing at a structure that would run
                                // past the end of the payload.
                                if (offs + 1 >= message.Payload.Length)
                                    break;
                                byte len = message.Payload[offs];
                                byte type = message.Payload[offs + 1];
                                if (offs + len >= message.Payload.Length)
                                    break;

                                bool UUIDComplete = false;
                                bool isRenridor = false;


                                if (type == 0x02 || type == 0x03)
                                {
                                    // A 16-bit UUID list holds (len-1)/2 UUIDs, low byte first.
                                    // Example: len 3, type 0x03, data 0D 18 gives UUID 180D, the
                                    // heart rate service.
                                    for (int i = 0; i < (len - 1) / 2; i++)
                                    {
                                        if (message.Payload[offs + 3 + i * 2] == 0x18 && message.Payload[offs + 2 + i * 2] == 0x0D)
                                        {
                                            hasHRService = true;
                                            UUIDComplete = true;
                                        }
                                    }
                                }
                                else if (type == 0xFF)//manufacturer info
                                {
                                    // A 7-byte manufacturer structure whose data starts with 6B 00
                                    // supplies advertisingHR from its sixth data byte and sets
                                    // isRenridor.
                                    if (len == 7)
                                    {
                                        if ((message.Payload[offs + 2] == 0x6B) && message.Payload[offs + 3] == 0x00)
                                        {
                                            advertisingHR = message.Payload[offs + 7];
                                            UUIDComplete = true;
                                            isRenridor = true;
                                        }
                                    }
                                }
                                else if (type == 0x04 || type == 0x05)
                                {
                                    // 32-bit lists step by 4 bytes and 128-bit lists by 16, but
                                    // only the first two bytes of each entry are compared with 0D
                                    // 18.
                                    for (int i = 0; i < (len - 1) / 4; i++)
                                    {
                                        if (message.Payload[offs + 3 + i * 4] == 0x18 && message.Payload[offs + 2 + i * 4] == 0x0D)
                                        {
                                            hasHRService = true;
                                            UUIDComplete = true;
                                        }
                                    }
                                }
                                else if (type == 0x06 || type == 0x07)
                                {
                                    for (int i = 0; i < (len - 1) / 16; i++)
                                    {
                                        if (message.Payload[offs + 3 + i * 16] == 0x18 && message.Payload[offs + 2 + i * 16] == 0x0D)
                                        {
                                            hasHRService = true;
                                            UUIDComplete = true;
                                        }
                                    }
                                }
                                // Devices already in the table get the heart rate flag and
                                // manufacturer values here; new devices are added only in the name
                                // pass below.
                                if (hasHRService && UUIDComplete)
                                {
                                    lock (MyDevicesInRange)
                                    {
                                        if (MyDevicesInRange.ContainsKey(addressString))
                                        {
                                            if (isRenridor)
                                            {
                                                MyDevicesInRange[addressString].Company = HeartRateSender.CompanyRenridor;
                                                MyDevicesInRange[addressString].AdvertisingHR = advertisingHR;
                                            }
                                            if (MyDevicesInRange[addressString].HasHRService == false && hasHRService)
                                            {
                                                newDevice = true;
                                                MyDevicesInRange[addressString].HasHRService = true;
                                            }
                                        }
                                    }
                                }

                                // pos moves past the length byte and the len bytes that follow it.
                                pos += len + 1;
                            } while (pos < message.Payload.Length - 10 - 1);
                        }
                        catch (Exception)
                        { }


                        pos = 1;
                        do
                        {
                            int offs = baseoffs + pos;
                            if (offs + 1 >= message.Payload.Length)
                                break;
                            byte len = message.Payload[offs];
                            if (offs + len >= message.Payload.Length)
                                break;
                            // A complete local name (type 0x09) adds the device or updates its
                            // name, RSSI and advertising time; responses whose byte 1 is 0x02 are
                            // ignored here. Only the first name structure is used.
                            if (len > 0 && message.Payload[offs + 1] == 0x09)//Name
                            {
                                if (message.Payload[1] == 0x02)//dongles
                                    break;

                                lock (MyDevicesInRange)
                                {
                                    if (MyDevicesInRange.ContainsKey(addressString) == false)
                                    {
                                        newDevice = true;

                                        byte[] addressBytes = new byte[6];
                                        Array.Copy(message.Payload, 2, addressBytes, 0, 6);
                                        // A new device starts Disconnected, with the RSSI from
                                        // byte 0, the address type from byte 8, the name with
                                        // trailing zero bytes trimmed and the heart rate flag from
                                        // the first pass.
                                        MyDevicesInRange.Add(addressString, new HeartRateSender(addressString, Encoding.ASCII.GetString(message.Payload, offs + 2, len - 1).Trim('\0'), new SingleHeartRate(0, null, false, null), HeartRateSender.ConnectionStateEnum.Disconnected, -1, (sbyte)message.Payload[0], addressBytes, message.Payload[8], hasHRService, 0, ""));
                                        // Because && binds before ||, the test is: option 213 set
                                        // to the fixed id and option 214 containing the device
                                        // name, or the current source's name containing it.
                                        // Example: option 214 "HR-1 strap" and device name "HR-1"
                                        // select the device. SetSource runs on a separate task, so
                                        // this handler does not wait for the connect reply.
                                        if ((OptionsManagement.GetInstance.GetOption(AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection)) as OptionSelection).SelectedIndex == OptionsManagement.HR_213_FIXEDID && (OptionsManagement.GetInstance.GetOption(AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString)) as OptionString).Value.Contains(MyDevicesInRange[addressString].DisplayName) ||
                                        (MyCurrentSource != null && MyCurrentSource.DisplayName.Contains(MyDevicesInRange[addressString].DisplayName)))
                                        {
                                            // The automatic choice is skipped while
                                            // AddressToConnect names some other device.
                                            if (AddressToConnect == "" || (addressString == AddressToConnect))
                                                Task.Run(() =>
                                                {
                                                    SetSource(MyDevicesInRange[addressString], true);
                                                });
                                        }
                                    }
                                    else
                                    {
                                        // Known device: it counts as changed only when its name or
                                        // heart rate flag changed, and a Disconnected device
                                        // matching the same name rule is selected again,
                                        // regardless of AddressToConnect.
                                        newDevice = false;
                                        string newname = Encoding.ASCII.GetString(message.Payload, offs + 2, len - 1).Trim('\0');
                                        if (MyDevicesInRange[addressString].DisplayName != newname)
                                        {
                                            newDevice = true;
                                            MyDevicesInRange[addressString].DisplayName = newname;
                                        }
                                        if (MyDevicesInRange[addressString].HasHRService == false && hasHRService)
                                        {
                                            newDevice = true;
                                            MyDevicesInRange[addressString].HasHRService = true;
                                        }
                                        MyDevicesInRange[addressString].LastAdvertisingPacket = DateTime.Now;
                                        MyDevicesInRange[addressString].AddRSSI((SByte)message.Payload[0], false);

                                        if (MyDevicesInRange[addressString].ConnectionState == HeartRateSender.ConnectionStateEnum.Disconnected)
                                            if ((OptionsManagement.GetInstance.GetOption(AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection)) as OptionSelection).SelectedIndex == OptionsManagement.HR_213_FIXEDID && (OptionsManagement.GetInstance.GetOption(AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString)) as OptionString).Value.Contains(MyDevicesInRange[addressString].DisplayName) ||
                                                (MyCurrentSource != null && MyCurrentSource.DisplayName.Contains(MyDevicesInRange[addressString].DisplayName)))
                                            {
                                                Task.Run(() =>
                                                {
                                                    SetSource(MyDevicesInRange[addressString], true);
                                                });
                                            }
                                    }
                                    break;
                                }
                            }
                            pos += len + 1;
                        } while (pos < message.Payload.Length - 10 - 1);
                    }

                    // DevicesChanged is raised when a device was added, renamed or newly found to
                    // offer heart rate.
                    if (newDevice)
                    {
                        DevicesChanged?.Invoke(this, new EventArgs());
                    }
                }
                else if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Connection && message.CommandID == BGAPIMessage.CommandIDs.LEConnectionStatus)
                {
                    // Connection status event: byte 0 is the connection handle, byte 1 holds flags
                    // with bit 0 meaning connected, and bytes 2-7 the peer address. A known device
                    // already Connected is ignored; a Pending one takes the handle and starts the
                    // service search.
                    byte[] addressBytes = new byte[6];
                    Array.Copy(message.Payload, 2, addressBytes, 0, 6);
                    var isConnectiondEstablished = addressBytes[0] == 0 &&
                                    addressBytes[1] == 0 &&
                                    addressBytes[2] == 0 &&
                                    addressBytes[3] == 0 &&
                                    addressBytes[4] == 0 &&
                                    addressBytes[5] == 0;
                    var con = message.Payload[0];
                    bool connectionFlagsIsConnected = (message.Payload[1] & 0x01) == 0x01;
                    var MyInterval = message.Payload[9] + (message.Payload[10] * 256);
                    var Timeout = message.Payload[11] + (message.Payload[12] * 256);
                    var Latency = message.Payload[13] + (message.Payload[14] * 256);
                    var MyAddress = CommonBLE.Sender_Address_String(message.Payload, 2);
                    lock (MyDevicesInRange)
                    {
                        if (MyDevicesInRange.ContainsKey(MyAddress))
                        {
                            if (MyDevicesInRange[MyAddress].ConnectionState == HeartRateSender.ConnectionStateEnum.Connected)
                                return;

                            MyDevicesInRange[MyAddress].connectionHandle = con;

                            if (MyDevicesInRange[MyAddress].ConnectionState == HeartRateSender.ConnectionStateEnum.Pending)
                            {
                                MyDevicesInRange[MyAddress].ConnectionState = HeartRateSender.ConnectionStateEnum.Pending_GetServices;

                                if (StartGetServices(con) == false)
                                    DisconnectSender(MyDevicesInRange[MyAddress].Address);
                            }
                        }
                        else
                        {
                            // Unknown peers: the sensor role drops them unless para control is
                            // set, and the FTMS role adds the handle to its centrals when
                            // connected and removes it otherwise, announcing each change.
                            if (connectionFlagsIsConnected)
                            {
                                if (MyType == InstanceType.Sensor)
                                {
                                    if (OptionsManagement.GetInstance.IsParaControl(false) == false)
                                        MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateDisconnect(con));
                                }
                                else
                                {
                                    if (MyFTMSDevices.Contains(con) == false)
                                    {
                                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "FTMS connected:" + con.ToString(), _T.GetCurrentFile());

                                        MyFTMSDevices.Add(con);
                                        FTMSConnectionCountChanged?.Invoke(this, new EventArgs());
                                    }
                                }
                            }
                            else
                            {
                                if (MyFTMSDevices.Contains(con))
                                {
                                    MyFTMSDevices.Remove(con);
                                    FTMSConnectionCountChanged?.Invoke(this, new EventArgs());
                                }
                            }
                        }
                    }
                }
                else if (message.Type == BGAPIMessage.MessageType.Event && message.Class == BGAPIMessage.CommandClassID.Connection)
                {
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error BLED112: " + e.Message + e.StackTrace, _T.GetCurrentFile());
            }



        }

        #endregion

        public event EventHandler FTMSConnectionCountChanged;
        /// <summary>
        /// Read under the MyDevicesInRange lock, which also guards MyFTMSDevices.
        /// </summary>
        public int GetFTMSConnectionCount
        {
            get
            {
                lock (MyDevicesInRange)
                {
                    return MyFTMSDevices.Count;
                }
            }
        }
        public event EventHandler CurrentSenderChanged;


        public HeartRateSender GetNearestSender()
        {
            HeartRateSender nearestsender = null;
            // Considers only devices with a heart rate service and keeps the one with the highest
            // RSSI value. Returns null when there is none.
            lock (MyDevicesInRange)
            {
                foreach (var r in MyDevicesInRange.Keys)
                {
                    if (MyDevicesInRange[r].HasHRService == true)
                    {
                        if (nearestsender == null)
                            nearestsender = MyDevicesInRange[r];
                        else
                        {
                            if (MyDevicesInRange[r].RSSI > nearestsender.RSSI)
                                nearestsender = MyDevicesInRange[r];
                        }
                    }
                }
                return nearestsender;
            }
        }

        internal void SetBondableMode()
        {
            MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateSetBondableMode(true));
        }

        public HeartRateSender FiveKHzSender
        {
            get { return MyFiveKHz; }
        }

        /// <summary>
        /// With a remote MSR the value reported through SetHeartRateAvailable is used; otherwise
        /// availability means an open transport.
        /// </summary>
        public bool IsHeartRateFunctionAvailable
        {
            get
            {
                if (MSRInterface.GetInstance is MSRRemote)
                    return RemoteBLEDAvailable;
                return MyTransport != null && MyTransport.isOpen;
            }
        }

        /// <summary>
        /// Never returns null: without a source or value, a new zero reading built like the initial
        /// 5 kHz value is returned.
        /// </summary>
        public SingleHeartRate CurrentHeartRate
        {
            get
            {
                if (MyCurrentSource == null || MyCurrentSource.CurrentHeartRate == null)
                    return new SingleHeartRate(0, null, true, null);
                return MyCurrentSource.CurrentHeartRate;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns a new dictionary holding only the devices that offer the heart rate service;
        /// later changes to MyDevicesInRange do not add or remove entries in it.
        /// </summary>
        public Dictionary<string, HeartRateSender> DevicesInRange
        {
            get
            {
                Dictionary<string, HeartRateSender> result = new Dictionary<string, HeartRateSender>();
                lock (MyDevicesInRange)
                {
                    foreach (var r in MyDevicesInRange.Keys)
                    {
                        if (MyDevicesInRange[r].HasHRService)
                            result.Add(r, MyDevicesInRange[r]);
                    }
                }
                return result;
            }
        }

        public HeartRateSender GetSource()
        {
            return MyCurrentSource;
        }

        public void ApplicationClosing()
        {
            Close(false);
        }

        /// <summary>
        /// An empty address releases the source; an address not in range leaves the source
        /// unchanged. Both run with the device lock held.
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
        /// Switches the reported sender: disconnects the previous real source when it differs,
        /// sends a connect for a Disconnected new sender, disconnects every other linked device,
        /// tells the remote when asked, stores the new source and raises CurrentSenderChanged.
        /// </summary>
        public void SetSource(HeartRateSender sender, bool updatePC6)
        {
            if (MyCurrentSource != null)
            {
                // The 5 kHz sender has no connection, so it is never disconnected, and its null
                // address is never compared.
                if (MyCurrentSource.Equals(FiveKHzSender) == false)
                {
                    if (sender == null || sender.Equals(FiveKHzSender) == true || MyCurrentSource.Address.Equals(sender.Address) == false)
                    {
                        try
                        {
                            DisconnectSender(MyCurrentSource.Address);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            if (sender != null)
            {
                if (sender.ConnectionState == HeartRateSender.ConnectionStateEnum.Disconnected)
                {
                    try
                    {
                        // A connect request is sent from here only without para control (the
                        // treadmill itself). Otherwise the sender becomes the source without a connect request
                        // from this method.
                        if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Off)
                        {
                            sender.ConnectionState = HeartRateSender.ConnectionStateEnum.Pending;
                            sender.TestDisconnectSend = false;

                            BGAPIMessage res = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateConnect(sender.AddressBytes, sender.AddressType));

                            if (res == null || res.Payload.Length < 3)
                            {
                                sender.LastAdvertisingPacket = DateTime.Now;
                                sender.connectionHandle = 0xFF;
                                sender.ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                            }
                            else if (res.Payload[0] != 0)
                            {
                                sender.LastAdvertisingPacket = DateTime.Now;
                                sender.connectionHandle = 0xFF;
                                sender.ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                            }
                            else if (res.Payload[1] != 0)
                            {
                                sender.LastAdvertisingPacket = DateTime.Now;
                                sender.connectionHandle = 0xFF;
                                sender.ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Every other device not Disconnected is disconnected, so only the chosen sender keeps
            // a link; with a remote MSR this is left to the remote. DisconnectSender may wait up
            // to 3.5 s per device.
            lock (MyDevicesInRange)
            {
                foreach (var a in MyDevicesInRange.Values)
                {
                    if (a.ConnectionState != HeartRateSender.ConnectionStateEnum.Disconnected)
                    {
                        if (a.Address != null)
                        {
                            if (sender == null || sender == FiveKHzSender || sender.Address != a.Address)
                            {
                                try
                                {
                                    if ((MSRInterface.GetInstance is MSRRemote) == false)
                                        DisconnectSender(a.Address);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            // With para control and updatePC6, the remote is told the new address, empty when
            // there is no sender or the sender has no address.
            if (OptionsManagement.GetInstance.IsParaControl(true) && updatePC6)
            {
                if (sender == null)
                    MSRRemote.Instance.Update_CurrentHRSenderAddress("");
                else
                    MSRRemote.Instance.Update_CurrentHRSenderAddress(sender.Address == null ? "" : sender.Address);
            }

            // Null falls back to MyFiveKHz, and its current value is published at once; a real
            // sender's value is published when its next reading arrives.
            if (sender == null)
            {
                MyCurrentSource = MyFiveKHz;
                HeartRateChanged?.Invoke(this, new HeartRateEventArgs(MyFiveKHz.CurrentHeartRate));
            }
            else
            {
                MyCurrentSource = sender;
            }

            CurrentSenderChanged?.Invoke(this, new EventArgs());

        }

        /// <summary>
        /// Changing the target to a different address disconnects the previous target first;
        /// setting the same value again sends nothing.
        /// </summary>
        public string AddressToConnect
        {
            set
            {
                if(MyAddressToConnect!="" && MyAddressToConnect != value)
                    DisconnectSender(MyAddressToConnect);
                MyAddressToConnect = value;
            }
            get { return MyAddressToConnect; }
        }

        /// <summary>
        /// With a remote MSR the call does nothing; otherwise it only sets the target, and the
        /// connect loop started by Open tries it within about a second.
        /// </summary>
        public async Task ConnectToSender(string address)
        {
            if (OptionsManagement.GetInstance.IsParaControl(true))
            {
                if (MSRInterface.GetInstance is MSRRemote)
                {
                    return;
                }
            }
            AddressToConnect = address;
        }

        /// <summary>
        /// Clears the target, which disconnects it, drops handle 0 and gives the dongle one second
        /// before returning.
        /// </summary>
        public async Task DisconnectMaybeConnected()
        {
            AddressToConnect = "";
            InitDisconnect();
            await Task.Delay(1000);
        }
        
        /// <summary>
        /// Skipped with a remote MSR. Sends a disconnect on the device's handle up to twice, waits
        /// up to 3.5 s for the disconnect event, then resets the device to Disconnected with handle
        /// 0xFF, empty services and characteristics and a zero heart rate, so a later connect
        /// repeats discovery from the start.
        /// </summary>
        public void DisconnectSender(string address, bool restartScan = false)
        {
            if (OptionsManagement.GetInstance.IsParaControl(true))
            {
                if (MSRInterface.GetInstance is MSRRemote)
                {
                    return;
                }
            }
            HeartRateSender sender = null;
            BGAPIMessage res = null;

            lock (MyDevicesInRange)
            {
                if (MyDevicesInRange.ContainsKey(address))
                {
                    sender = MyDevicesInRange[address];
                }
            }

            if (sender != null)
            {
                try
                {
                    bool endEndPoint = false;

                    int tries = 0;
                    do
                    {
                        // The state is WaitingForDisconnect during the attempt; a handle of 0xFF
                        // means nothing is connected, so no command is sent.
                        sender.TestDisconnectSend = true;
                        sender.ConnectionState = HeartRateSender.ConnectionStateEnum.WaitingForDisconnect;
                        if (sender.connectionHandle != 0xFF)
                            res = MyTransport.SendAndReceiveCommand(BGAPIMessage.CreateDisconnect(sender.connectionHandle));
                        else
                            endEndPoint = true;

                        // Any failed reply sets the handle to 0xFF, which also ends the loop;
                        // success needs zero in bytes 1 and 2.
                        if (res == null)
                        {
                            sender.connectionHandle = 0xFF;
                        }
                        else if (res.Payload.Length < 3)
                        {
                            sender.connectionHandle = 0xFF;
                        }
                        else if (res.Payload[1] != 0)
                        {
                            sender.connectionHandle = 0xFF;
                        }
                        else if (res.Payload[2] != 0)
                        {
                            sender.connectionHandle = 0xFF;
                        }
                        else
                            endEndPoint = true;
                        tries++;
                    } while (endEndPoint == false && tries < 2 && sender.connectionHandle != 0xFF);

                    lock (WaitDisconnectedObject)
                    {
                        // Returns early when the disconnect event pulses the object, otherwise
                        // after 3.5 s.
                        Monitor.Wait(WaitDisconnectedObject, 3500);
                    }

                    sender.LastAdvertisingPacket = DateTime.Now;
                    sender.connectionHandle = 0xFF;
                    sender.ConnectionState = HeartRateSender.ConnectionStateEnum.Disconnected;

                    lock (sender.MyCharacteristics)
                    {
                        sender.MyCharacteristics.Clear();
                    }

                    lock (sender.MyServices)
                    {
                        sender.MyServices.Clear();
                    }

                    sender.SetHeartRate(new SingleHeartRate(0, new List<ushort>(), false, address));
                }
                catch (Exception)
                {
                }
            }
        }

        public void SetFiveKHzHeartRate(SingleHeartRate newHR)
        {
            MyFiveKHz.SetHeartRate(newHR);
            
            if(MyCurrentSource!=null && MyCurrentSource == MyFiveKHz)
                HeartRateChanged.Invoke(this, new HeartRateEventArgs(MyFiveKHz.CurrentHeartRate));
        }
        /// <summary>
        /// Builds the text that SetNewHeartRateSenders parses: a "5KHZ;value" entry followed by one
        /// entry per device, each ended by "---" and a newline. Example: "5KHZ;72---" plus a
        /// newline comes first, then the device strings.
        /// </summary>
        public string getParaControlDevices()
        {
            string result = "5KHZ;" + MyFiveKHz.CurrentHeartRate.Value.ToString() + "---" + Environment.NewLine;
            lock (MyDevicesInRange)
            {
                foreach (var d in MyDevicesInRange.Values)
                {
                    result += d.GetParaControlString() + "---" + Environment.NewLine;
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the remote availability and notifies listeners with a false argument.
        /// </summary>
        public void SetHeartRateAvailable(bool available)
        {
            RemoteBLEDAvailable = available;
            HeartRateAvailibilityChanged?.Invoke(this, new AvailableChangedEventArgs(false));
        }
        /// <summary>
        /// Toggles a device on a separate task holding the device lock: a Connected device is
        /// disconnected, any other state makes it the connect target.
        /// </summary>
        public void  ChangeSenderState(string address)
        {
            Task.Run(async () => 
            {
                lock (MyDevicesInRange)
                {
                    if (MyDevicesInRange.ContainsKey(address))
                    {
                        if (MyDevicesInRange[address].ConnectionState == HeartRateSender.ConnectionStateEnum.Connected)
                        {
                            DisconnectSender(address);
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
        /// Applies a device list in the getParaControlDevices format, split on "---\r\n". The 5KHZ
        /// entry updates the 5 kHz value unless MyFiveKHz is the current source, other entries
        /// update or add devices, and devices absent from the list are removed. Example: "5KHZ;72"
        /// sets the value to 72. A repeated address makes newSenders.Add throw, ending the call
        /// with earlier entries applied.
        /// </summary>
        public void SetNewHeartRateSenders(string senders)
        {
            Dictionary<string, HeartRateSender> newSenders = new Dictionary<string, HeartRateSender>();
            
            lock (MyDevicesInRange)
            {
                string[] devices = senders.Split(new string[] { "---\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var d in devices)
                {
                    if (d.StartsWith("5KHZ"))
                        if (MyCurrentSource == null || !MyCurrentSource.Equals(FiveKHzSender))
                        {
                            string[] result = d.Split(';');
                            SetFiveKHzHeartRate(new SingleHeartRate(ushort.Parse(result[1]), null, true, null));
                        }

                    if (!d.StartsWith("5KHZ"))
                    {
                        var hrsender = HeartRateSender.FromParaControlString(d);

                        newSenders.Add(hrsender.Address, hrsender);
                        if (MyDevicesInRange.ContainsKey(hrsender.Address))
                        {
                            MyDevicesInRange[hrsender.Address].SetNewValues(hrsender);
                        }
                        else
                        {
                            MyDevicesInRange.Add(hrsender.Address, hrsender);
                        }
                    }
                }
                List<HeartRateSender> removeAfterEnumeration = new List<HeartRateSender>();
                foreach (var d in MyDevicesInRange.Values)
                {
                    if (newSenders.ContainsKey(d.Address) == false)
                    {
                        removeAfterEnumeration.Add(d);
                    }
                }
                foreach (var s in removeAfterEnumeration)
                {
                    MyDevicesInRange.Remove(s.Address);
                }
                DevicesChanged?.Invoke(this, new EventArgs());
            }
        }

        public void FireHeartRateChanged(SingleHeartRate newHR)
        {
            HeartRateChanged?.Invoke(this, new HeartRateEventArgs(newHR));
        }
    }
}
