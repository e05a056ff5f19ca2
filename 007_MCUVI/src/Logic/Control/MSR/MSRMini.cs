using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Threading;
using MCU_VI.Logic.Communication.Protocols.External;




namespace MCU_VI.Logic.Control.MSR
{
    /// <summary>
    /// The constructor is private, so instances come only from GetInstance; in debug builds that
    /// are not UT, GetInstance returns a simulation object instead of this class, so callers that
    /// need MSRMini-specific members must check the runtime type.
    /// </summary>
    public class MSRMini : IMSRInterface
    {
        /// <summary>
        /// Device object created at the start of each TryConnect; it is null whenever no connection
        /// exists, and IsOnline, CurrentTransportID, GetConnectionParameter and the teardown paths
        /// all test it for null before use.
        /// </summary>
        private XDOP.quasano_com.device.IDInternalMCU6_1 MyMSRDevice ;
        /// <summary>
        /// Filled in TryConnect from the device's service list and set back to null when the device
        /// is disposed; every method that talks to the device checks this field first and either
        /// skips the call or reports failure when it is null.
        /// </summary>
        public XDOP.schemas_galdevia_org.service.ISInternalControl MyInternalControlService;
        /// <summary>
        /// Chosen in TryConnect by comparing service type strings without their last character and
        /// then checking that character as a version digit; a connection attempt that finds no such
        /// service is abandoned.
        /// </summary>
        private XDOP.schemas_galdevia_org.service.ISFirmwareUpdate MyFirmwareUpdateService;


        /// <summary>
        /// Holds the value last given to AccelerationSpeedValue; storing it sends nothing to the
        /// device.
        /// </summary>
        private BaseUnits.AccelerationValue MyLatestAccelerationValue;

        private bool MyFiIsInPassThrough = false;
        public event EventHandler<AccelerationEventArgs> AccelerationChanged;
        public event EventHandler SessionInterrupt;
        public event EventHandler<StepEventArgs> StepChanged;
        /// <summary>
        /// Last raw key bitmask reported by the device or passed to InjectKeys; it is reset to 0 on
        /// each successful connect and reused by the remote-control handler, which redecodes it
        /// together with the new remote state.
        /// </summary>
        private uint LatestMSRKeyState = 0;

        /// <summary>
        /// Guard against overlapping connects: while it is true IsOnline reports false and a second
        /// TryConnect returns "AlreadyConnecting"; every other exit from TryConnect sets it back to
        /// false.
        /// </summary>
        private bool InTryConnect = false;
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged; 

        /// <summary>
        /// FIFO queue shared by the producers (StopSession, SetMSROption, Beep) and the worker
        /// loop; the list itself is also the monitor object for Wait and Pulse, so every access
        /// must lock it.
        /// </summary>
        private List<MSRInterface.XDOPAction> MyActions = new List<MSRInterface.XDOPAction>();

        /// <summary>
        /// Mirrors the device's QuickStopFrozen flag; it is written by the change handler, which
        /// only gets attached when the firmware's last version component is 44 or more.
        /// </summary>
        public bool CurrentQuickStopFrozen = false;
        public event EventHandler<ShutdownEventArgs> Shutdown;
        /// <summary>
        /// Starts at 0 and is only read back through MotorBrake; no device value is copied into it
        /// by this class.
        /// </summary>
        private MotorBrakeState MotorBrakeSeconds = new MotorBrakeState(0);
        public MotorBrakeState MotorBrake
        {
            get
            {
                return MotorBrakeSeconds;
            }
        }
        public event EventHandler<MotorBrakeEventArgs> MotorBrakeChanged;

        /// <summary>
        /// Task running DoActionCommunication; StartDoThings, the connection-loss handler and
        /// DisposeDevice each wait up to 2000 ms for it, after Abort has been set, before going on.
        /// </summary>
        private System.Threading.Tasks.Task MyDoThingsTask;
        /// <summary>
        /// Filled by the firmware-update service during TryConnect and read by the version checks
        /// and GetFirmwareVersion; it stays empty until the first successful read.
        /// </summary>
        private string CurrentFirmwareVersion = "";
        /// <summary>
        /// The very first transport attempt in the process gets a 10000 ms message timeout; the
        /// flag is cleared right after that attempt, whether or not it succeeds, so every later
        /// attempt gets 2000 ms.
        /// </summary>
        private bool IsFirstTry = true;
        /// <summary>
        /// Stop flag for the worker loop, checked at least once per 100 ms wait; while it is set,
        /// DoContinueSession and the worker's catch block suppress their error reports.
        /// </summary>
        private bool Abort;
        /// <summary>
        /// DisposeDevice joins this thread for up to 500 ms and then aborts it if it is still
        /// alive.
        /// </summary>
        private System.Threading.Thread MyReadThread;

        /// <summary>
        /// True only when no connect is in progress and the service, the device, its status object
        /// and a connected status are all present; any exception while reading these yields false
        /// instead of propagating.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                try
                {
                    if (InTryConnect)
                        return false;
                    return MyInternalControlService != null && MyMSRDevice != null && MyMSRDevice.ConnectionStatus != null && MyMSRDevice.ConnectionStatus.Status == XDOP.Core.ConnectionStatus.ConnectionStatusFlag.XDOP_CONNECTED && !InTryConnect;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Last decoded pressed state for each of the nine keys, used to report only changes; Init
        /// seeds every key, and the key handler's indexer would throw KeyNotFoundException for a
        /// key missing here.
        /// </summary>
        private Dictionary<KeyboardKey, bool> MyCurrentState = new Dictionary<KeyboardKey, bool>();

        public event EventHandler<ControlAllowedStateEventArgs> ControlAllowedStateChanged; 

        /// <summary>
        /// Reports NotAllowed whatever the connection state, and ControlAllowedStateChanged is not
        /// raised anywhere in this class.
        /// </summary>
        public ControlAllowedState ControlAllowedState
        {
            get
            {
                return ControlAllowedState.NotAllowed;
            }
        }

        public void IncreaseAcceleration()
        {
            
        }

        /// <summary>
        /// Stores the value and raises AccelerationChanged on every set, even when the new value
        /// equals the old one; the device is not contacted.
        /// </summary>
        public BaseUnits.AccelerationValue AccelerationSpeedValue
        {
            get
            {
                return MyLatestAccelerationValue;
            }
            set
            {
                MyLatestAccelerationValue = value;
               
                if (AccelerationChanged != null)
                    AccelerationChanged.Invoke(this, new AccelerationEventArgs(value));
            }
        }

        public void SetNewHydraulicPC6Values(byte[] newValues)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tells whether GetInstance has already created the instance, without creating one.
        /// </summary>
        public static bool GetInstanceExists
        {
            get
            {
                return MSRMini.TheInstance != null;
            }
        }

        /// <summary>
        /// Typed as the interface because it may hold either a new MSRMini or the simulation
        /// instance.
        /// </summary>
        private static IMSRInterface TheInstance = null;
        /// <summary>
        /// Separate lock object so the static creation path does not lock on a type or on a public
        /// instance.
        /// </summary>
        private static Object LockGetInstance = new object();

        public static IMSRInterface GetInstance
        {
            get
            {
                // Holding the lock around the null check and the assignment ensures that
                // concurrent first calls create only one instance.
                lock (LockGetInstance)
                {
                    if (MSRMini.TheInstance == null)
                    {
                        // The choice is made once, at first access; a later change of
                        // IsDebugVersion or IsUT does not switch implementations, because the
                        // stored instance is returned from then on.
                        if (Service.OptionsManagement.GetInstance.IsDebugVersion && !Service.OptionsManagement.GetInstance.IsUT)
                            MSRMini.TheInstance = Control.MSR.Simulation.MSRSimulation.Instance;
                        else
                            MSRMini.TheInstance = new MSRMini();
                    }
                }
                return MSRMini.TheInstance;
            }
        }

        public void SimulateKeyRelease(KeyboardKey key)
        {
            
        }

        public void SimulateKeyPress(KeyboardKey key)
        {
          
        }


        public bool FiIsInPassThrough
        {
            get
            {
                return MyFiIsInPassThrough;
            }
        }

        /// <summary>
        /// Init must run before the key handler can fire, since it seeds MyCurrentState; the
        /// subscriptions that follow are to static events, so they keep this instance reachable for
        /// the life of the process.
        /// </summary>
        private MSRMini()
        {
            Init();
            Service.OptionsManagement.GetInstance.OptionsInitialized += new EventHandler(GetInstance_OptionsInitialized);
            GUI.Common.GuiHelper.AppIsClosing += new EventHandler(GuiHelper_AppIsClosing);
            RemoteControl.KeyStateChanged += new EventHandler<RemoteControl.KeyStateChangeEventArgs>(RemoteControl_KeyStateChanged);
        }

        /// <summary>
        /// Remote key events are filtered by comparing e.NewState with the last remote state seen,
        /// so a repeated identical state does nothing; on a real change the decoder runs again with
        /// the device's last bitmask, because that decoder itself ORs in
        /// RemoteControl.CurrentKeyState. Offline changes are remembered here but not decoded.
        /// </summary>
        private void RemoteControl_KeyStateChanged(object sender, RemoteControl.KeyStateChangeEventArgs e)
        {
            if (this.LastRemoteKeyStateGot != e.NewState)
            {
                this.LastRemoteKeyStateGot = e.NewState;
                if (IsOnline)
                    MyInternalControlService_KeyStateChanged(this.LatestMSRKeyState);
            }
        }

        /// <summary>
        /// Starts at 9999999 so that the first remote state counts as a change unless it is exactly
        /// that value.
        /// </summary>
        uint LastRemoteKeyStateGot = 9999999;

        /// <summary>
        /// Hooks the AutoStart option's ValueChanged only once the options manager reports it is
        /// initialized; each OptionsInitialized event adds the handler again.
        /// </summary>
        void GetInstance_OptionsInitialized(object sender, EventArgs e)
        {
            Service.OptionsManagement.GetInstance.GetOption(Service.OptionsManagement.AvailableOptions.Basic_AutoStart_984).ValueChanged += new EventHandler(MSRMini_ValueChanged);
        }

        /// <summary>
        /// When online, pushes the AutoStart option to the unit through the action queue as "1" or
        /// "0", inverted when InvertMSROptionValue is set: Value true with inversion sends "0".
        /// Offline changes are not sent here; TryConnect compares the values again on the next
        /// connect. A failing cast or lookup is swallowed.
        /// </summary>
        void MSRMini_ValueChanged(object sender, EventArgs e)
        {
            if (IsOnline)
            {
                try
                {
                    var opt = Service.OptionsManagement.GetInstance.GetOption(Service.OptionsManagement.AvailableOptions.Basic_AutoStart_984);
                    this.SetMSROption("AutoStart", (opt.InvertMSROptionValue ? !((Service.OptionBool)opt).Value : ((Service.OptionBool)opt).Value) ? "1" : "0");
                }
                catch (Exception)
                {

                }
            }
        }




        /// <summary>
        /// The status handler is detached first, so disposing the device here does not run
        /// ConnectionStatus_ConnectionStatusFlagChanged and add its E153_MSRMini error during
        /// application close; DisposeDevice is then called without the E160 error.
        /// </summary>
        void GuiHelper_AppIsClosing(object sender, EventArgs e)
        {
            try
            {
                if (this.MyMSRDevice != null)
                {
                    this.MyMSRDevice.ConnectionStatus.ConnectionStatusFlagChanged -= new EventHandler<XDOP.Core.ConnectionStatusFlagChangedEventArgs>(ConnectionStatus_ConnectionStatusFlagChanged);
                }
                DisposeDevice(true,false);
            }
            catch (Exception)
            {
                
            }
            
        }
   

        public void SetActive(bool active)
        {

        }



        /// <summary>
        /// Returns at once inside the WPF designer, leaving the key dictionary empty; outside it,
        /// seeds the key states and registers the cached device descriptions.
        /// </summary>
        private void Init()
        {
            if (DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
                return;


            // All nine keys start released, so the first key report lists only keys that are
            // actually pressed. Dictionary.Add throws on a duplicate key, so Init must run once
            // per instance; only the constructor calls it.
            MyCurrentState.Add(KeyboardKey.CoolDown, false);
            MyCurrentState.Add(KeyboardKey.ElevationDown, false);
            MyCurrentState.Add(KeyboardKey.ElevationUp, false);
            MyCurrentState.Add(KeyboardKey.Menu, false);
            MyCurrentState.Add(KeyboardKey.Pause, false);
            MyCurrentState.Add(KeyboardKey.SpeedMinus, false);
            MyCurrentState.Add(KeyboardKey.SpeedPlus, false);
            MyCurrentState.Add(KeyboardKey.Start, false);
            MyCurrentState.Add(KeyboardKey.Stop, false);

            // Switches the shared description cache on before the four descriptions below are
            // added to it.
            XDOP.Core.Description.DescriptionCache.GetInstance.UseCache = true;
            // These register the root and the three service descriptions, indexed 0 to 2, in the
            // XDOP description cache.
            XDOP.Core.Description.DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.RootDescription, 0, StaticMSRTexts.DeviceType, StaticMSRTexts.RootDescriptionText);
            XDOP.Core.Description.DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 0, StaticMSRTexts.DeviceType, StaticMSRTexts.ServiceDescriptionTextBasicControlService);
            XDOP.Core.Description.DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 1, StaticMSRTexts.DeviceType, StaticMSRTexts.ServiceDescriptionTextUpdateService);
            XDOP.Core.Description.DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 2, StaticMSRTexts.DeviceType, StaticMSRTexts.ServiceDescriptionTextDiagService);
        }


        /// <summary>
        /// Always 0 for this unit.
        /// </summary>
        public uint ActualElevationIncrements
        {
            get { return 0; }
        }

        /// <summary>
        /// Casts the transport to SerialTransport, the transport kind TryConnect opens, and returns
        /// its port name; returns an empty string when there is no device or no transport object.
        /// </summary>
        public string CurrentTransportID
        {
            get 
            {
                if (MyMSRDevice == null || MyMSRDevice.GetTransportObject()==null)
                    return "";
                return ((XDOP.Transport.SerialTransport)MyMSRDevice.GetTransportObject()).Parameter.Port;
            }
        }

        public void AbortConnect()
        {
            
        }

        /// <summary>
        /// Returns true only after a transport connected, both services were found, the firmware
        /// was accepted, the notifications were subscribed and the worker was started. errorMessage
        /// is filled only for an overlapping call or a rejected firmware version; every other
        /// failure returns false with an empty message.
        /// </summary>
        public bool TryConnect(string ip, string port, out string errorMessage, bool useTLS = false)
        {
            errorMessage = "";

            // Locking makes the test-and-set of InTryConnect atomic, so two threads cannot both
            // pass into the connect path.
            lock (this)
            {
                if (InTryConnect)
                {
                    errorMessage = GUI.Common.GuiHelper.GetString("AlreadyConnecting");
                    return false;
                }
                else
                {
                    InTryConnect = true;
                }
            }
            try
            {
                try
                {
                    // Any earlier device is torn down in a fixed order: Abort stops its worker,
                    // the status handler is detached so disposal does not trigger the
                    // connection-loss handler, then the device is disposed and cleared.
                    bool deviceDisposed = false;
                    lock (this)
                    {
                        if (this.MyMSRDevice != null)
                        {
                            this.Abort = true;
                            this.MyMSRDevice.ConnectionStatus.ConnectionStatusFlagChanged -= new EventHandler<XDOP.Core.ConnectionStatusFlagChangedEventArgs>(ConnectionStatus_ConnectionStatusFlagChanged);
                            this.MyMSRDevice.DisposeDevice();
                            this.MyMSRDevice = null;
                            deviceDisposed = true;
                        }
                    }
                    // The 200 ms pause happens only when an old device was actually disposed.
                    if (deviceDisposed)
                        System.Threading.Thread.Sleep(200);
                    // MyMSRDevice is already null at this point, so DisposeDevice skips its
                    // ConnectionChanged, E160 and session-reset branch; here it only sets Abort,
                    // stops the read thread and waits up to 2 s for the old worker.
                    DisposeDevice(false,true);
                }
                catch (Exception)
                {
                    
                }

                // Clears any earlier version verdict, so IncompatibelMSRVersion reflects only this
                // attempt.
                InvalidMSRVersionFound = false;

                Abort = false;
                XDOP.Transport.ITransport TransportObject = null;

                // The new device object exists before any transport is found; when no transport is
                // returned it is cleared again below.
                lock (this)
                    MyMSRDevice = new XDOP.quasano_com.device.InternalMCU6_1();

                ushort connectionPort = 221;
                ushort updatePort = 1240;
                // getIXDOPComs receives fixed serial parameters and the two port numbers above and
                // returns the candidate transports; an empty list ends the attempt at once with
                // ConnectionChanged(false).
                List<XDOP.Transport.ITransport> ItlController = XDOP.Transport.SerialTransport.getIXDOPComs(new XDOP.Transport.SerialTransportParameter("COM11",460800), connectionPort, updatePort, "");
                if (ItlController.Count == 0)
                {
                    lock (this)
                    {
                        this.MyMSRDevice = null;
                        this.Abort = true;
                    }
                    if (ConnectionChanged != null)
                        ConnectionChanged.Invoke(this, new ConnectionChangedEventArgs(false));

                    InTryConnect = false;
                    return false;
                }

                // Transports are tried in list order and the loop stops after the first Connect
                // that does not throw; a failed transport is closed before the next one is tried.
                // If every transport fails, the steps below still run against the unconnected
                // device object.
                foreach (var Transport in ItlController)
                {
                    try
                    {
                        TransportObject = Transport;
                        XDOP.Core.ProtocolOptions XDOPOptions = new XDOP.Core.ProtocolOptions();
                        // First transport attempt in the process: 10000 ms; any later one: 2000
                        // ms, as IsFirstTry is cleared on the next line.
                        XDOPOptions.MessageTimeout = (IsFirstTry) ? 10000 : 2000;
                        IsFirstTry = false;
                        XDOPOptions.ServiceDescriptionMessageTimeout = 12000;
                        XDOPOptions.ChecksumIsMandatory = true;
                        
                        // A transport already registered with the protocol core, where
                        // GetTransportId returns something other than -1, has that registration
                        // disposed first so Connect starts from a fresh one; a failure there is
                        // ignored.
                        if (XDOP.Core.Core.GetInstance.GetTransportId(TransportObject) != -1)
                        {
                            try
                            {
                                XDOP.Core.Core.GetInstance.DisposeTransportID(XDOP.Core.Core.GetInstance.GetTransportId(TransportObject));
                            }
                            catch (Exception)
                            { }
                        }
                        if (this.MyMSRDevice != null)
                        {
                            MyMSRDevice.Connect(TransportObject, XDOPOptions);
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            if (TransportObject != null)
                                TransportObject.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Attached only after the transport loop; the detaching code elsewhere uses a new
                // delegate of the same method, which removes this one because delegates compare by
                // target and method.
                MyMSRDevice.ConnectionStatus.ConnectionStatusFlagChanged += new EventHandler<XDOP.Core.ConnectionStatusFlagChangedEventArgs>(ConnectionStatus_ConnectionStatusFlagChanged);

                // When several services match, the last matching one in the list is kept.
                foreach (var C in MyMSRDevice.Services)
                {
                    if (C.ServiceType == XDOP.schemas_galdevia_org.service.InternalControl.CodeGeneratorServiceType)
                        MyInternalControlService = C as XDOP.schemas_galdevia_org.service.ISInternalControl;
                    // Compares service type strings without their last character, then reads that
                    // last character as a version digit. Example: if the expected type ends in
                    // "3", a device service with the same prefix ending in "1" or "3" is accepted
                    // and one ending in "2" is not. A non-digit last character makes Int32.Parse
                    // throw, which the outer catch turns into a failed connect.
                    var type_1 = C.ServiceType.Substring(0, C.ServiceType.Length - 1);
                    var type_sw = XDOP.schemas_galdevia_org.service.FirmwareUpdate.CodeGeneratorServiceType.Substring(0, XDOP.schemas_galdevia_org.service.FirmwareUpdate.CodeGeneratorServiceType.Length - 1);
                    if (type_1 == type_sw)
                    {
                        var service_version_working = Int32.Parse(XDOP.schemas_galdevia_org.service.FirmwareUpdate.CodeGeneratorServiceType.Substring(XDOP.schemas_galdevia_org.service.FirmwareUpdate.CodeGeneratorServiceType.Length - 1));
                        var service_version_dev = Int32.Parse(C.ServiceType.Substring(C.ServiceType.Length - 1));
                        if (service_version_dev == 1 || service_version_dev == service_version_working)
                            MyFirmwareUpdateService = C as XDOP.schemas_galdevia_org.service.ISFirmwareUpdate;
                    }
                }
                // Both services are required; without either, the device is disposed and cleared
                // and false is returned without raising ConnectionChanged.
                if (MyInternalControlService == null || MyFirmwareUpdateService == null)
                {
                    try
                    {
                        lock (this)
                        {
                            if (MyMSRDevice != null)
                            {
                                MyMSRDevice.DisposeDevice();
                            }
                            this.Abort = true;
                        }
                    }
                    catch (Exception)
                    {

                    }
                    lock (this)
                    {
                        MyMSRDevice = null;
                    }
                    InTryConnect = false;
                    return false;
                }
                // Attached before the version checks, so the rejected-firmware return below leaves
                // the device connected with this handler and the status handler still attached,
                // and a later shutdown notification still reaches Shutdown.
                MyInternalControlService.ShutdownChanged += new XDOP.schemas_galdevia_org.service.OnChangeInternalControlEmergencyOff(MyInternalControlService_ShutdownChanged);

                
                // The version string read here is also stored in the
                // pc6_Basic_SoftwareVersionMSR_602 option.
                MyFirmwareUpdateService.GetFirmwareVersion(ref CurrentFirmwareVersion);

                ((Service.OptionString)Service.OptionsManagement.GetInstance.GetOption(Service.OptionsManagement.AvailableOptions.pc6_Basic_SoftwareVersionMSR_602, typeof(Service.OptionString))).Value = CurrentFirmwareVersion;

                // A version ending in either of these two suffixes rejects the connection.
                // E153_MSRV, the InvalidMSRVersion event and the switch to the SoftwareUpdate GUI
                // state all happen only when that error is not already active, so repeated
                // attempts do not repeat them; the worker is not started on this path.
                if (CurrentFirmwareVersion.EndsWith("0065") || CurrentFirmwareVersion.EndsWith("0068"))
                {
                    this.InvalidMSRVersionFound = true;
                    errorMessage = GUI.Common.GuiHelper.GetString("InvalidMSR");
                    bool showUpdate = false;
                    if (!Service.ErrorManagement.GetInstance.CurrentErrors.Contains(Service.ErrorManagement.RunningMachineError.E153_MSRV))
                    {
                        showUpdate = true;
                        Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153_MSRV, GUI.Common.GuiHelper.GetString("UpdateNewMSRText"), -1, true, "");
                        if (this.InvalidMSRVersion != null)
                            this.InvalidMSRVersion(this, new EventArgs());
                    }
                    InTryConnect = false;
                    if (showUpdate && GUI.GuiState.TheInstance.CurrentState != GUI.State.SoftwareUpdate)
                        GUI.GuiState.TheInstance.CurrentState = GUI.State.SoftwareUpdate;
                    return false;
                }
                // Clears the stored key bits so bits from a previous connection are not combined
                // with new remote states.
                LatestMSRKeyState = 0;

                string latestMsrVersion = "";
                string latestPwrBrdVersion = "";
                string latestFiVersion = "";
                Byte latestPcKWppVersion = 1;
                string hardwareviolationreason;
                string latestAdditionalVersion;

                // A different expected version from CheckForUpdate only flags the unit and adds
                // E153_MSRV; the connection still goes on, unlike the rejection above. Versions
                // starting with "99." skip this comparison. Example: current "1.2.40" and expected
                // "1.2.44" give the flag, the error and InvalidMSRVersion, then the connect
                // continues.
                if (Service.Update.Update.Instance.CheckForUpdate(null, out latestMsrVersion, out latestPwrBrdVersion, out latestFiVersion, true, out hardwareviolationreason, out latestPcKWppVersion, out latestAdditionalVersion) 
                       && !latestMsrVersion.Equals(CurrentFirmwareVersion)
                       && !this.CurrentFirmwareVersion.StartsWith("99."))
                {
                    this.InvalidMSRVersionFound = true;
                    Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153_MSRV, "Invalid MSR mini Version: " + CurrentFirmwareVersion + " but expected: " + latestMsrVersion, -1, true, "");
                    if (this.InvalidMSRVersion != null)
                        this.InvalidMSRVersion(this, new EventArgs());
                }

                // Resets the session view before telling the unit to stop any session; the setter
                // raises SessionInterrupt if the previous state was InSession.
                PrivateCurrentSessionState = SessionStateEnum.Unknown;
                MyInternalControlService.StopSession();
                // Each handler is attached before the current value is read and passed to it, so a
                // change arriving between the two is still seen; the cached e-stop, quick-stop,
                // brightness and error values then match the unit from the start.
                MyInternalControlService.KeyStateChanged +=new XDOP.schemas_galdevia_org.service.OnChangeInternalControlKeyState(MyInternalControlService_KeyStateChanged);
                MyInternalControlService.EmergencyStopChanged += new XDOP.schemas_galdevia_org.service.OnChangeInternalControlEmergencyStop(MyInternalControlService_EmergencyStopChanged);
                MyInternalControlService_EmergencyStopChanged(MyInternalControlService.EmergencyStop);
                MyInternalControlService.QuickStopChanged += new XDOP.schemas_galdevia_org.service.OnChangeInternalControlQuickStop(MyInternalControlService_QuickStopChanged);
                MyInternalControlService_QuickStopChanged(MyInternalControlService.QuickStop);
                MyInternalControlService.DisplayBrightnessChanged += new XDOP.schemas_galdevia_org.service.OnChangeInternalControlDisplayBrightness(MyInternalControlService_DisplayBrightnessChanged);
                MyDisplayBrightness = MyInternalControlService.DisplayBrightness;
                MyInternalControlService.PowerStateChanged += new XDOP.schemas_galdevia_org.service.OnChangeInternalControlPowerState(MyInternalControlService_PowerStateChanged);
                MyInternalControlService.HeartRateBeatChanged += new XDOP.schemas_galdevia_org.service.OnChangeInternalControlHeartRateBeat(MyInternalControlService_HeartRateBeatChanged);
                MyInternalControlService.SystemErrorsChanged += new XDOP.schemas_galdevia_org.service.OnChangeInternalControlSystemErrors(MyInternalControlService_SystemErrorsChanged);
                MyInternalControlService_SystemErrorsChanged(MyInternalControlService.SystemErrors);

                try
                {
                    // Reads the number after the last dot of the firmware version: "1.2.45" gives
                    // 45, so the frozen handler is attached and the flag cleared on the unit;
                    // "1.2.40" gives 40 and nothing happens. A version with no numeric tail
                    // throws, and the catch leaves the handler unattached.
                    if (Int32.Parse(this.CurrentFirmwareVersion.Substring(this.CurrentFirmwareVersion.LastIndexOf(".") + 1)) >= 44)
                   {
                        MyInternalControlService.QuickStopFrozenChanged += new XDOP.schemas_galdevia_org.service.OnChangeInternalControlQuickStopFrozen(MyInternalControlService_QuickStopFrozenChanged);
                        MyInternalControlService.QuickStopFrozen = false;
                    }
                }
                catch (Exception)
                {

                }
                

                // The worker must run before the date and option calls below, since SetMSROption
                // only queues its write.
                StartDoThings();
                DateTime now = DateTime.Now;
                now = now.ToUniversalTime();
                // Sent as UTC through MSRInterface.GetInstance, with the year reduced modulo 100
                // so only its last two digits are sent; a false result is not checked.
                MSRInterface.GetInstance.SetSystemDateTime((byte)(now.Year % 100), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second);
                try
                {
                    var autoStart = Service.OptionsManagement.GetInstance.GetOption(Service.OptionsManagement.AvailableOptions.Basic_AutoStart_984);
                    string msrAutoStart = "0";
                    // Reads the unit's AutoStart value without raising E153. The check queues a
                    // write when the unit says "0" and the option is true, when it says "1" and
                    // the option is false, or when it returns anything else while the option is
                    // true. The comparison uses the option value as stored, while the value
                    // written applies InvertMSROptionValue.
                    this.GetMSROption("AutoStart", out msrAutoStart,false);
                    if ((msrAutoStart == "0" && ((Service.OptionBool)autoStart).Value) || ((msrAutoStart == "1") == !((Service.OptionBool)autoStart).Value))
                        this.SetMSROption("AutoStart", (autoStart.InvertMSROptionValue ? !((Service.OptionBool)autoStart).Value : ((Service.OptionBool)autoStart).Value) ? "1" : "0");
                }
                catch (Exception)
                {
                    
                }
            }
            catch (Exception)
            {
                // Any exception in the connect path ends here: the device is disposed and cleared,
                // Abort is set, ConnectionChanged(false) is raised and false is returned with an
                // empty message.
                try
                {
                    lock (this)
                    {
                        if (MyMSRDevice != null)
                        {
                            MyMSRDevice.DisposeDevice();
                        }
                        this.Abort = true;
                    }
                }
                catch (Exception)
                {

                }
                lock (this)
                {
                    MyMSRDevice = null;
                }
                if (ConnectionChanged != null)
                    ConnectionChanged.Invoke(this, new ConnectionChangedEventArgs(false));
                InTryConnect = false;
                return false;
            }

            // InTryConnect is cleared before ConnectionChanged(true), so handlers reading IsOnline
            // already see the connection.
            InTryConnect = false;
            if (ConnectionChanged != null)
                ConnectionChanged.Invoke(this, new ConnectionChangedEventArgs(true));
            return true;
        }

        /// <summary>
        /// Stores the flag word and raises SystemErrorsChanged without arguments; listeners read
        /// the value back from CurrentSystemErrorFlags.
        /// </summary>
        private void MyInternalControlService_SystemErrorsChanged(uint newValue)
        {
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "system errors changed: " + newValue.ToString(), Service.DebugInformation.GetCurrentClassAndMemberName());
            MyCurrentSystemErrorFlags = newValue;

            if (SystemErrorsChanged != null)
                SystemErrorsChanged.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Beats are forwarded only when ParaControl and UT are both set and the active
        /// MSRInterface instance is an MSRMCU5; the value keeps its low 16 bits and is halved, so
        /// 0x12345678 becomes 0x5678 = 22136 and then 11068.
        /// </summary>
        private void MyInternalControlService_HeartRateBeatChanged(uint newValue)
        {
            if (Service.OptionsManagement.GetInstance.IsParaControl() && Service.OptionsManagement.GetInstance.IsUT && MSRInterface.GetInstance is Control.MSR.MCU5.MSRMCU5)
            {
                newValue &= 0xFFFF;
                newValue /= 2;
                HeartRate.FiveKHzHeartRate.AddHeartBeat((UInt16)(newValue));
            }
        }

        /// <summary>
        /// The raw value is cast straight to the enum without a range check, stored, and then
        /// raised in PowerStateChanged.
        /// </summary>
        private void MyInternalControlService_PowerStateChanged(uint newValue)
        {
            MyCurrentPowerState = (PowerStateEventArgs.StateEnum)newValue;
            if (PowerStateChanged != null)
            {
                PowerStateChanged.Invoke(this, new PowerStateEventArgs((PowerStateEventArgs.StateEnum)newValue));
            }
        }

        /// <summary>
        /// Reports Booting until the unit sends its first power state.
        /// </summary>
        private PowerStateEventArgs.StateEnum MyCurrentPowerState = PowerStateEventArgs.StateEnum.Booting;

        

        /// <summary>
        /// Only the EStop flag is changed; the quick-stop flags keep their last decoded values, and
        /// the whole set is raised through EmergencyStopChanged.
        /// </summary>
        private void MyInternalControlService_EmergencyStopChanged(bool newValue)
        {
            Service.Logger.Instance.Log(Service.Logger.LogLevel.LongTerm, "Mini, e stop changed: " + newValue.ToString(), Service.DebugInformation.GetCurrentClassAndMemberName());
            this.MyInternalQuickStopsAndEStop.EStop = newValue;
            if (EmergencyStopChanged != null)
                EmergencyStopChanged.Invoke(this, new QuickStopsEventArgs(this.MyInternalQuickStopsAndEStop));
        }

        /// <summary>
        /// 100 until TryConnect reads the unit's value; later updated by the unit's notification or
        /// by a successful DisplayBrightness set.
        /// </summary>
        private byte MyDisplayBrightness = 100;
        /// <summary>
        /// The event arguments carry both the previous cached value and the new one, so the cache
        /// is updated only after they are built.
        /// </summary>
        private void MyInternalControlService_DisplayBrightnessChanged(byte newValue)
        {
            DisplayBrightnessEventArgs e = new DisplayBrightnessEventArgs(this.MyDisplayBrightness, newValue);
            this.MyDisplayBrightness = newValue;
            if (DisplayBrightnessChanged != null)
                DisplayBrightnessChanged.Invoke(this, e);
        }

        /// <summary>
        /// All seven flags start false until TryConnect reads the unit's e-stop and quick-stop
        /// values.
        /// </summary>
        QuickStopsAndEStop MyInternalQuickStopsAndEStop = new QuickStopsAndEStop(false, false, false, false, false, false, false);

        /// <summary>
        /// Bits 1 to 3 become QS1 to QS3, QS is their OR, and bits 4 to 6 become the three DIP
        /// switches; bits 0 and 7 are ignored and EStop is untouched. Example: 0x2A sets bits 1, 3
        /// and 5, giving QS1, QS3, QS and DIPSW2 true. The result is raised through
        /// EmergencyStopChanged, the same event the e-stop handler uses.
        /// </summary>
        internal void MyInternalControlService_QuickStopChanged(byte newValue)
        {
            Service.Logger.Instance.Log(Service.Logger.LogLevel.LongTerm, "Mini Quick stops changed: " + newValue.ToString(), Service.DebugInformation.GetCurrentClassAndMemberName());
            this.MyInternalQuickStopsAndEStop.QS1 = ((newValue & (1 << 1)) == (1 << 1));
            this.MyInternalQuickStopsAndEStop.QS2 = ((newValue & (1 << 2)) == (1 << 2));
            this.MyInternalQuickStopsAndEStop.QS3 = ((newValue & (1 << 3)) == (1 << 3));
            this.MyInternalQuickStopsAndEStop.QS = this.MyInternalQuickStopsAndEStop.QS1 || this.MyInternalQuickStopsAndEStop.QS2 || this.MyInternalQuickStopsAndEStop.QS3;
            
            this.MyInternalQuickStopsAndEStop.DIPSW1 = ((newValue & (1 << 4)) == (1 << 4));
            this.MyInternalQuickStopsAndEStop.DIPSW2 = ((newValue & (1 << 5)) == (1 << 5));
            this.MyInternalQuickStopsAndEStop.DIPSW3 = ((newValue & (1 << 6)) == (1 << 6));

            if (EmergencyStopChanged != null)
                    EmergencyStopChanged.Invoke(this, new QuickStopsEventArgs(this.MyInternalQuickStopsAndEStop));

        }

        /// <summary>
        /// A true value is cleared on the unit 500 ms later by a thread-pool task; a false value
        /// only updates the field.
        /// </summary>
        private void MyInternalControlService_QuickStopFrozenChanged(bool newValue)
        {
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "QuickStopFrozen: " + newValue.ToString(), Service.DebugInformation.GetCurrentClassAndMemberName());
            CurrentQuickStopFrozen = newValue;
            if (newValue)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(500);
                    DoResetQuickStopFrozen();
                });
            }
        }

        /// <summary>
        /// Writes false to the unit's QuickStopFrozen when the service still exists; a protocol
        /// exception is logged and adds E153 with the 2.5 argument.
        /// </summary>
        private void DoResetQuickStopFrozen()
        {
            try
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Try set QuickstopFrozen ", Service.DebugInformation.GetCurrentClassAndMemberName());
                if (MyInternalControlService != null)
                {
                    this.MyInternalControlService.QuickStopFrozen = false;
                }
            }
            catch (XDOP.Core.Exception.XDOPException ex)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Reset QuickStopFrozen failed", Service.DebugInformation.GetCurrentClassAndMemberName());
                Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
            }
        }

        /// <summary>
        /// Any status other than connected counts as loss: Abort is set before the wait below so
        /// the worker loop can leave, the session becomes Unknown (raising SessionInterrupt if it
        /// was InSession), ConnectionChanged(false) is raised, the device and service are cleared,
        /// and E153_MSRMini is added.
        /// </summary>
        private void ConnectionStatus_ConnectionStatusFlagChanged(object sender, XDOP.Core.ConnectionStatusFlagChangedEventArgs e)
        {
            if (e.NewStatus != XDOP.Core.ConnectionStatus.ConnectionStatusFlag.XDOP_CONNECTED)
            {
                Abort = true;
                PrivateCurrentSessionState = SessionStateEnum.Unknown;
                if (ConnectionChanged != null)
                    ConnectionChanged.Invoke(this, new ConnectionChangedEventArgs(false));
                if (this.MyMSRDevice != null)
                {
                    try
                    {
                        this.MyMSRDevice.DisposeDevice();
                    }
                    catch (Exception)
                    {

                    }
                    this.MyMSRDevice = null;
                    this.MyInternalControlService = null;
                }
                if (this.MyDoThingsTask != null)
                {
                    try
                    {
                        // Waits at most 2000 ms; the worker leaves within one 100 ms wait once
                        // Abort is set, unless it is inside a device call.
                        this.MyDoThingsTask.Wait(2000);
                    }
                    catch (Exception)
                    {

                    }
                }
                
                Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153_MSRMini, "", 2.5, true, "");
            }
        }

        /// <summary>
        /// Waits up to 2 s for any earlier worker before clearing Abort, because clearing it while
        /// that loop still runs would keep it going.
        /// </summary>
        private void StartDoThings()
        {
            if (MyDoThingsTask != null)
            {
                try
                {
                    this.MyDoThingsTask.Wait(2000);
                }
                catch (Exception)
                {
                    
                }
            }

            Abort = false;
            this.MyDoThingsTask = Task.Run(new Action(this.DoActionCommunication));
        }

        /// <summary>
        /// Only a true value raises Shutdown, passing RestartRequested, which Restart sets before
        /// it asks the unit to shut down.
        /// </summary>
        private void MyInternalControlService_ShutdownChanged(bool newValue)
        {
            if (newValue)
            {
                if (Shutdown != null)
                    Shutdown(this, new ShutdownEventArgs(RestartRequested,false));
            }
        }

        public void SetFeedBackLines(bool line1High, bool line2High) 
        {
            
        }

        /// <summary>
        /// Feeds the bitmask through the same decoder as device notifications, so it also replaces
        /// LatestMSRKeyState and is merged with the remote state.
        /// </summary>
        public void InjectKeys(uint keys)
        {
            MyInternalControlService_KeyStateChanged(keys);
        }

        public void ElevationUp()
        {
            
        }

        public void ElevationDown()
        {
            
        }

        /// <summary>
        /// The device and remote bitmasks are ORed before decoding, so a key held on either source
        /// counts as pressed, and releasing it on one source reports no release while the other
        /// still holds it. CoolDown is read from the ElevatorRef bit.
        /// </summary>
        private void MyInternalControlService_KeyStateChanged(uint newValue)
        {
            LatestMSRKeyState = newValue;
            var combinedKeys = (RemoteControl.CurrentKeyState | newValue);
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Keys changed: " + newValue.ToString() + ", Remote state: " + RemoteControl.CurrentKeyState.ToString() + ", combined: " + combinedKeys.ToString(), Service.DebugInformation.GetCurrentClassAndMemberName());
            List<KeyboardKeyChangedEventArgs.KeyEvent> keys = new List<KeyboardKeyChangedEventArgs.KeyEvent>();

            var Stop = ((combinedKeys & (1 << (int)MsrRemoteStateBits.Stop)) == (1 << (int)MsrRemoteStateBits.Stop));
            var Start = ((combinedKeys & (1 << (int)MsrRemoteStateBits.Start)) == (1 << (int)MsrRemoteStateBits.Start));
            var SpeedMinus = ((combinedKeys & (1 << (int)MsrRemoteStateBits.SpeedDown)) == (1 << (int)MsrRemoteStateBits.SpeedDown));
            var SpeedPlus = ((combinedKeys & (1 << (int)MsrRemoteStateBits.SpeedUp)) == (1 << (int)MsrRemoteStateBits.SpeedUp));
            var ElevationDown = ((combinedKeys & (1 << (int)MsrRemoteStateBits.ElevatorDown)) == (1 << (int)MsrRemoteStateBits.ElevatorDown));
            var ElevationUp = ((combinedKeys & (1 << (int)MsrRemoteStateBits.ElevatorUp)) == (1 << (int)MsrRemoteStateBits.ElevatorUp));
            var Menu = ((combinedKeys & (1 << (int)MsrRemoteStateBits.Menu)) == (1 << (int)MsrRemoteStateBits.Menu));
            var Pause = ((combinedKeys & (1 << (int)MsrRemoteStateBits.Pause)) == (1 << (int)MsrRemoteStateBits.Pause));
            var CoolDown = ((combinedKeys & (1 << (int)MsrRemoteStateBits.ElevatorRef)) == (1 << (int)MsrRemoteStateBits.ElevatorRef));



            // Changes are collected in a fixed order: Pause, Menu, CoolDown, Stop, Start,
            // SpeedMinus, SpeedPlus, ElevationDown, ElevationUp. Example: from all released, a
            // mask with only the Start bit yields one KeyEvent(Start, true); a following 0 yields
            // KeyEvent(Start, false).
            if (MyCurrentState[KeyboardKey.Pause] != Pause)
                keys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Pause, Pause));
            if (MyCurrentState[KeyboardKey.Menu] != Menu)
                keys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Menu, Menu));
            if (MyCurrentState[KeyboardKey.CoolDown] != CoolDown)
                keys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.CoolDown, CoolDown));

            if (MyCurrentState[KeyboardKey.Stop] != Stop)
                keys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Stop, Stop));
            if (MyCurrentState[KeyboardKey.Start] != Start)
                keys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Start, Start));
            if (MyCurrentState[KeyboardKey.SpeedMinus] != SpeedMinus)
                keys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.SpeedMinus, SpeedMinus));
            if (MyCurrentState[KeyboardKey.SpeedPlus] != SpeedPlus)
                keys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.SpeedPlus, SpeedPlus));
            if (MyCurrentState[KeyboardKey.ElevationDown] != ElevationDown)
                keys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.ElevationDown, ElevationDown));
            if (MyCurrentState[KeyboardKey.ElevationUp] != ElevationUp)
                keys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.ElevationUp, ElevationUp));
            // The new states are stored only after all comparisons, so each key is compared with
            // the previous call's value.
            MyCurrentState[KeyboardKey.Stop] = Stop;
            MyCurrentState[KeyboardKey.Start] = Start;
            MyCurrentState[KeyboardKey.SpeedMinus] = SpeedMinus;
            MyCurrentState[KeyboardKey.SpeedPlus] = SpeedPlus;
            MyCurrentState[KeyboardKey.ElevationDown] = ElevationDown;
            MyCurrentState[KeyboardKey.ElevationUp] = ElevationUp;
            MyCurrentState[KeyboardKey.Menu] = Menu;
            MyCurrentState[KeyboardKey.Pause] = Pause;
            MyCurrentState[KeyboardKey.CoolDown] = CoolDown;

          
            // KeyChanged is raised on every call, including with an empty list when no key
            // changed.
            if (this.KeyChanged != null)
                KeyChanged.Invoke(this, new KeyboardKeyChangedEventArgs(keys));

            
        }

        #region dummy MSR implementation
        public event EventHandler<KeyboardKeyChangedEventArgs> KeyChanged;
        public event EventHandler<NewTargetEventArgs> NewTarget;
        public event EventHandler<DisplayBrightnessEventArgs> DisplayBrightnessChanged;
        public event EventHandler<PowerStateEventArgs> PowerStateChanged;
        public event EventHandler<SpeedValueEventArgs> ActualSpeedChanged;
        public event EventHandler<ElevationValueEventArgs> TargetElevationChanged;
        public event EventHandler<ElevationValueEventArgs> ActualElevationGradeChanged;
        public event EventHandler<SpeedValueEventArgs> TargetSpeedChanged;
        public event EventHandler<ElevationSystemStateChangedEventArgs> ElevationSystemStateChanged;
        public event EventHandler<QuickStopsEventArgs> EmergencyStopChanged;
        public event EventHandler InvalidMSRVersion;
        public event EventHandler InvalidFiVersion;
        public event EventHandler<LogStringEventArgs> NewLogString;
        public event EventHandler SystemErrorsChanged;
        public event EventHandler FiErrorChanged;
        public event EventHandler FIStateChanged;
        public event EventHandler<SpeedValueEventArgs> DisplayMeasuredSpeedChanged;


        /// <summary>
        /// Backing field for the session state; only the private setter below writes it.
        /// </summary>
        private SessionStateEnum MyCurrentSessionState = SessionStateEnum.Unknown;
        /// <summary>
        /// Every state change goes through this setter, which raises SessionInterrupt only when
        /// leaving InSession: InSession to Unknown or Stopped raises it, Stopped to Unknown does
        /// not, and InSession to InSession does not.
        /// </summary>
        private SessionStateEnum PrivateCurrentSessionState
        {
            get
            {
                return MyCurrentSessionState;
            }
            set
            {
                if (value != SessionStateEnum.InSession && MyCurrentSessionState == SessionStateEnum.InSession)
                {
                    if (SessionInterrupt != null)
                        SessionInterrupt(this, new EventArgs());
                }
                MyCurrentSessionState = value;
            }
        }

        /// <summary>
        /// Read-only outside the class; only the session methods, TryConnect and the disconnect
        /// paths change the state.
        /// </summary>
        public SessionStateEnum CurrentSessionState
        {
            get
            {
                return PrivateCurrentSessionState;
            }
        }


        public bool ElevationSystemIsReferenced
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Set by either version check in TryConnect and cleared at the start of each TryConnect;
        /// IncompatibelMSRVersion exposes it for reading and writing.
        /// </summary>
        private bool InvalidMSRVersionFound = false;

        public bool IncompatibelMSRVersion
        {
            get
            {
                return InvalidMSRVersionFound;
            }
            set
            {
                InvalidMSRVersionFound = value;
            }
        }

        public bool IncompatibelFiVersion
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The service chosen in TryConnect; it is not cleared when the device is disposed.
        /// </summary>
        public XDOP.schemas_galdevia_org.service.ISFirmwareUpdate FirmwareUpdateService
        {
            get 
            {
                return MyFirmwareUpdateService;
            }
        }

        public SystemState CurrentDriveState
        {
            get { throw new NotImplementedException(); }
        }

        public SystemState CurrentElevationState
        {
            get { throw new NotImplementedException(); }
        }

        public BaseUnits.ElevationValue ActualElevationGrade
        {
            get { throw new NotImplementedException(); }
        }

        public BaseUnits.SpeedValue ActualSpeed
        {
            get { throw new NotImplementedException(); }
        }

        public PowerStateEventArgs.StateEnum CurrentPowerState
        {
            get { return this.MyCurrentPowerState; }
        }

        public BaseUnits.ElevationValue TargetElevation
        {
            get { throw new NotImplementedException(); }
        }

        public BaseUnits.SpeedValue TargetSpeed
        {
            get { throw new NotImplementedException(); }
        }

        public ElevationSystemState CurrentElevationSystemState
        {
            get { return ElevationSystemState.Referenced; }
        }

        /// <summary>
        /// Answers false for bicycle ergometer configurations.
        /// </summary>
        public bool WaitingForBeltStop
        {
            get 
            {
                if (Service.OptionsManagement.IsBicycleErgometer)
                    return false;
                throw new NotImplementedException(); 
            }
        }

        /// <summary>
        /// Last flag word from the unit, copied in TryConnect and by the system-error notification.
        /// </summary>
        private uint MyCurrentSystemErrorFlags = 0;

        public uint CurrentSystemErrorFlags
        {
            get { return MyCurrentSystemErrorFlags; }
        }

        public short CurrentFiErrors
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The setter writes to the unit first and updates the cache only when that write succeeds;
        /// with no service, or on an exception, the cached value stays as it was.
        /// DisplayBrightnessChanged is raised only by the unit's notification, not by this setter.
        /// </summary>
        public byte DisplayBrightness
        {
            get
            {
                return MyDisplayBrightness;
            }
            set
            {
                if (this.MyInternalControlService != null)
                {
                    try
                    {
                        this.MyInternalControlService.DisplayBrightness = value;
                        this.MyDisplayBrightness = value;
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
        }

        /// <summary>
        /// Returns the object that the e-stop and quick-stop handlers update in place.
        /// </summary>
        public QuickStopsAndEStop CurrentQuickStopAndEStop
        {
            get { return MyInternalQuickStopsAndEStop; }
        }

        /// <summary>
        /// Runs on the caller's thread and only while InSession; otherwise it just logs. A call
        /// taking over 500 ms is logged. Device error 123 moves the state to Stopped and adds E155.
        /// Other device errors and general exceptions set Unknown, and unless Abort is set they log
        /// and, for non-bicycle configurations, add E156 and/or E153. A protocol device exception
        /// adds E155 and E153 for non-bicycle configurations and leaves the state unchanged.
        /// </summary>
        public void DoContinueSession()
        {
            if (this.PrivateCurrentSessionState == SessionStateEnum.InSession)
            {
                try
                {
                    if (MyInternalControlService != null)
                    {
                        DateTime before = DateTime.Now;
                        UInt16 syncTime = 0;
                        MyInternalControlService.ContinueSession(ref syncTime);
                        DateTime after = DateTime.Now;
                        if (after.Subtract(before).TotalMilliseconds > 500)
                            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Continue session took to long: " + after.Subtract(before).TotalMilliseconds + " ms", Service.DebugInformation.GetCurrentClassAndMemberName());

                    }

                    
                }
                catch (XDOP.Core.Exception.XDOPDeviceException ex)
                {
                    if (!Service.OptionsManagement.IsBicycleErgometer)
                    {
                        Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E155_SessionErrorResponse, null, -1, true, "");
                        Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                    }
                }
                catch (XDOP.Core.Exception.DeviceErrorException ex)
                {
                    if (ex.DeviceErrorCode == 123)
                    {
                        Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Continue session failed with 123: " + ex.DeviceErrorCode.ToString() + ", " + ex.ErrorCode.Description, Service.DebugInformation.GetCurrentClassAndMemberName());
                        this.PrivateCurrentSessionState = SessionStateEnum.Stopped;
                        Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E155_SessionErrorResponse, null, -1, true, "");
                    }
                    else
                    {
                        if (!Abort)
                        {
                            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Continue session failed: " + ex.DeviceErrorCode.ToString() + ", " + ex.ErrorCode.Description, Service.DebugInformation.GetCurrentClassAndMemberName());
                            if (!Service.OptionsManagement.IsBicycleErgometer)
                            {
                                Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E156_SessionGeneralError, null, 10, true, "");
                                Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                            }
                        }
                        this.PrivateCurrentSessionState = SessionStateEnum.Unknown;
                    }
                }
                catch (Exception ex)
                {
                    if (!Abort)
                    {
                        Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Continue session failed: " + ex.Message, Service.DebugInformation.GetCurrentClassAndMemberName());
                        if (!Service.OptionsManagement.IsBicycleErgometer)
                        {
                            Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                        }
                    }
                    this.PrivateCurrentSessionState = SessionStateEnum.Unknown;
                }
            }
            else
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Continue session without session running!", Service.DebugInformation.GetCurrentClassAndMemberName());
        }

        /// <summary>
        /// Acts only from Unknown or Stopped, so a call while InSession does nothing; without a
        /// service the state stays Unknown. Device error 124 is logged and leaves the state as it
        /// was; any other device error sets Unknown, and a general exception also adds E153.
        /// </summary>
        public void DoStartSession()
        {
            if (this.PrivateCurrentSessionState == SessionStateEnum.Unknown || this.PrivateCurrentSessionState == SessionStateEnum.Stopped)
            {
                try
                {
                    if (this.MyInternalControlService != null)
                    {
                        MyInternalControlService.StartSession();

                        this.PrivateCurrentSessionState = SessionStateEnum.InSession;
                        Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Start session", Service.DebugInformation.GetCurrentClassAndMemberName());
                    }
                    else
                        this.PrivateCurrentSessionState = SessionStateEnum.Unknown;
                }
                catch (XDOP.Core.Exception.DeviceErrorException ex)
                {
                    if (ex.DeviceErrorCode == 124)
                    {
                        Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Start session failed: " + ex.Message, Service.DebugInformation.GetCurrentClassAndMemberName());
                        return;
                    }
                    this.PrivateCurrentSessionState = SessionStateEnum.Unknown;
                    Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Start session failed: " + ex.Message, Service.DebugInformation.GetCurrentClassAndMemberName());
                }
                catch (Exception ex)
                {
                    Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Start session failed: " + ex.Message, Service.DebugInformation.GetCurrentClassAndMemberName());
                    Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                    this.PrivateCurrentSessionState = SessionStateEnum.Unknown;
                }
            }
        }

        /// <summary>
        /// Runs on the worker through the STOPSESSION action; the state becomes Unknown only when
        /// the unit accepts the stop, while a failure logs, adds E153 and keeps the current state.
        /// </summary>
        public void DoStopSession()
        {
            if (this.MyInternalControlService != null)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Stop session", Service.DebugInformation.GetCurrentClassAndMemberName());
                try
                {
                    MyInternalControlService.StopSession();
                    this.PrivateCurrentSessionState = SessionStateEnum.Unknown;
                }
                catch (Exception ex)
                {
                    Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Stop session failed: " + ex.Message, Service.DebugInformation.GetCurrentClassAndMemberName());
                    Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                }
            }
        }

        /// <summary>
        /// Runs on the worker for queued SETMSROPTION actions; without a service no call is made,
        /// but the log line is still written. Only protocol exceptions are caught and turned into
        /// E153.
        /// </summary>
        public void DoSetMSROption(string name, string value)
        {
            try
            {
                if (this.MyInternalControlService != null)
                    this.MyInternalControlService.SetOptionParameter(name, value);
                Service.Logger.Instance.Log(Service.Logger.LogLevel.LongTerm, "Set MSR-Option (" + name + "): " + value, Service.DebugInformation.GetCurrentClassAndMemberName());
            }
            catch (XDOP.Core.Exception.XDOPException ex)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Set MSR-Option (" + name + ": " + value + ") failed", Service.DebugInformation.GetCurrentClassAndMemberName());
                Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
            }
        }

        /// <summary>
        /// Set by Restart and not cleared in this class; it is passed to every later Shutdown
        /// event.
        /// </summary>
        bool RestartRequested = false;

        /// <summary>
        /// Each pass either takes the oldest queued action or waits up to 100 ms for a Pulse, so
        /// Abort is checked at least every 100 ms. The STOPBELT value is only a placeholder, never
        /// run, since gotAction stays false with it. Actions taken while no service exists are
        /// dropped.
        /// </summary>
        private void DoActionCommunication()
        {
            while (!Abort)
            {
                MSRInterface.XDOPAction action = new MSRInterface.XDOPAction(MSRInterface.XDOPActionEnum.STOPBELT, null);
                bool gotAction = false;
                lock (this.MyActions)
                {
                    if (MyActions.Count > 0)
                    {
                        action = MyActions[0];
                        this.MyActions.RemoveAt(0);
                        gotAction = true;
                    }
                    else
                    {
                        System.Threading.Monitor.Wait(this.MyActions, 100);
                    }
                }
                if (gotAction && this.MyInternalControlService != null)
                {
                    try
                    {
                        
                        if (MyMSRDevice != null)
                        {
                            // A disconnected or missing status triggers DisposeDevice, which sets
                            // Abort so the loop ends after this action; that call waits up to 2000
                            // ms on this same worker task before returning.
                            if (MyMSRDevice.ConnectionStatus == null || MyMSRDevice.ConnectionStatus.Status == XDOP.Core.ConnectionStatus.ConnectionStatusFlag.XDOP_DISCONNECTED)
                            {
                                this.DisposeDevice(false, false);
                            }
                        }

                        // Only these five action kinds are run; any other kind, including
                        // STOPBELT, passes through without effect.
                        switch (action.Action)
                        {
                            case MSRInterface.XDOPActionEnum.BEEP:
                                this.DoBeep((int)action.Parameter[0]);
                                break;
                            case MSRInterface.XDOPActionEnum.CONTINUESESSION:
                                this.DoContinueSession();
                                break;
                            case MSRInterface.XDOPActionEnum.STARTSESSION:
                                this.DoStartSession();
                                break;
                            case MSRInterface.XDOPActionEnum.STOPSESSION:
                                this.DoStopSession();
                                break;
                            case MSRInterface.XDOPActionEnum.SETMSROPTION:
                                this.DoSetMSROption((string)action.Parameter[0], (string)action.Parameter[1]);
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors raised while Abort is set are dropped silently; otherwise they
                        // are logged and add E153.
                        if (!this.Abort)
                        {
                            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Error Do Things: " + ex.Message, Service.DebugInformation.GetCurrentClassAndMemberName());
                            Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The argument is reduced modulo 255 before the cast, so 300 gives 45 and 255 gives 0.
        /// Every exception, protocol or not, is logged and adds E153; with no service the call
        /// fails and lands in the general catch.
        /// </summary>
        public void DoBeep(int s1_100)
        {
            Byte sim = (Byte)(s1_100 % 255);

            try
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Beep " + sim.ToString(), Service.DebugInformation.GetCurrentClassAndMemberName());
                this.MyInternalControlService.Beep(sim);
            }
            catch (XDOP.Core.Exception.XDOPException ex)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Beep (" + ex.Message + ") failed: " + ex.Message, Service.DebugInformation.GetCurrentClassAndMemberName());
                Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
            }
            catch (Exception ex)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Beep (" + ex.Message + ") failed: " + ex.Message, Service.DebugInformation.GetCurrentClassAndMemberName());
                Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
            }
        }

        /// <summary>
        /// If the unit already reports disconnected, a stop-session action is queued first. Then
        /// Abort is set, the read thread is joined for up to 500 ms and aborted, and, when a device
        /// exists, it is disposed, the service cleared, ConnectionChanged(false) raised, E160 added
        /// when addE160 is true, and the session set to Unknown. The worker is waited for last; all
        /// exceptions are swallowed.
        /// </summary>
        public void DisposeDevice(bool isShutdown, bool addE160)
        {
            try
            {
                if (this.MyMSRDevice != null && this.MyMSRDevice.ConnectionStatus.Status == XDOP.Core.ConnectionStatus.ConnectionStatusFlag.XDOP_DISCONNECTED)
                    this.StopSession();
                Abort = true;

                try
                {
                    if (MyReadThread != null && MyReadThread.IsAlive)
                    {
                        MyReadThread.Join(500);
                        MyReadThread.Abort();
                        MyReadThread = null;
                    }
                }
                catch (Exception)
                {
                    
                }


                if (this.MyMSRDevice != null)
                {
                    this.MyMSRDevice.DisposeDevice();
                    this.MyMSRDevice = null;
                    this.MyInternalControlService = null;
                    if (ConnectionChanged != null)
                        ConnectionChanged.Invoke(this, new ConnectionChangedEventArgs(false));
                    if (addE160)
                        Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", -1, true, "");
                    this.PrivateCurrentSessionState = SessionStateEnum.Unknown;
                }
                if (this.MyDoThingsTask != null)
                {
                    try
                    {
                        this.MyDoThingsTask.Wait(2000);
                    }
                    catch (Exception)
                    {

                    }
                }

                
            }
            catch (Exception)
            {
                
            }
        }   

        public void SetSpeedToNullDueError()
        {
            
        }

        /// <summary>
        /// Runs the continue on the caller's thread rather than through the CONTINUESESSION action.
        /// </summary>
        public void ContinueSession()
        {
            this.DoContinueSession();
        }

        /// <summary>
        /// Serial transports give "port baudrate", TCP transports give the address, and anything
        /// else, or no device, gives an empty string.
        /// </summary>
        public string GetConnectionParameter
        {
            get
            {
                if (MyMSRDevice == null)
                    return "";
                XDOP.Transport.ITransport to = MyMSRDevice.GetTransportObject();
                if (to is XDOP.Transport.SerialTransport)
                {
                    return ((XDOP.Transport.SerialTransport)MyMSRDevice.GetTransportObject()).Parameter.Port + " " + ((XDOP.Transport.SerialTransport)MyMSRDevice.GetTransportObject()).Parameter.Baudrate.ToString();
                }
                else if (to is XDOP.Transport.TCPTransport)
                {
                    return ((XDOP.Transport.TCPTransport)MyMSRDevice.GetTransportObject()).GetParameter.Address.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// Starts the session on the caller's thread; only StopSession goes through the action
        /// queue.
        /// </summary>
        public void StartSession()
        {
            DoStartSession();
        }

        /// <summary>
        /// Queues the stop and pulses the worker, so it returns before the unit has been told; the
        /// worker runs DoStopSession.
        /// </summary>
        public void StopSession()
        {
            lock (MyActions)
            {
                this.MyActions.Add(new MSRInterface.XDOPAction(MSRInterface.XDOPActionEnum.STOPSESSION, null));
                System.Threading.Monitor.Pulse(this.MyActions);
            }
            
        }

        /// <summary>
        /// Returns false when there is no service or when the call throws, the latter also adding
        /// E153; true only after the unit accepted the values.
        /// </summary>
        public bool SetSystemDateTime(byte year, byte month, byte day, byte hour, byte minute, byte second)
        {
            if (this.MyInternalControlService == null)
                return false;
            try
            {
                MyInternalControlService.SetSystemDateTime(year, month, day, hour, minute, second);
                return true;
            }
            catch (Exception ex)
            {
                Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
            }
            return false;
        }

        /// <summary>
        /// Sets RestartRequested before anything else, so the Shutdown event that later follows a
        /// shutdown notification from the unit carries true. Without a service, a debug build
        /// closes the WPF application and other builds start the OS shutdown command with zero
        /// delay, whatever the restart argument is; all exceptions are swallowed.
        /// </summary>
        public void Restart(bool restart)
        {
            RestartRequested = true;
            Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "shutting down : " + restart + " icservice: " + (this.MyInternalControlService != null), Service.DebugInformation.GetCurrentClassAndMemberName());
            try
            {
                if (this.MyInternalControlService != null)
                {
                    Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "Sending MSRMini to restart " + restart.ToString(), Service.DebugInformation.GetCurrentClassAndMemberName());
                    this.MyInternalControlService.RequestShutdown(restart);
                }
                else
                {
                    if (Service.OptionsManagement.GetInstance.IsDebugVersion)
                    {
                        System.Windows.Application.Current.Shutdown(0);
                    }
                    else
                    {
                        System.Diagnostics.Process.Start("shutdown","/s /t 0");
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Queues the name and value as a two-element parameter array that DoSetMSROption reads
        /// back by position, then pulses the worker.
        /// </summary>
        public void SetMSROption(string name, string value)
        {
            lock (MyActions)
            {
                this.MyActions.Add(new MSRInterface.XDOPAction(MSRInterface.XDOPActionEnum.SETMSROPTION, new object[] {name,value}));
                System.Threading.Monitor.Pulse(this.MyActions);
            }
        }

        public bool SetFiPassThrough(bool activatePassThrough)
        {
            throw new NotImplementedException();
        }

        public bool SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut)
        {
            throw new NotImplementedException();
        }

        public void SetElevationRAW(uint targetIncrements)
        {
            throw new NotImplementedException();
        }

        public void SetElevation(Logic.BaseUnits.ElevationValue target, Logic.BaseUnits.ElevationSpeed speed)
        {
            throw new NotImplementedException();
        }

        public void SetSpeed(Logic.BaseUnits.SpeedValue target, Logic.BaseUnits.AccelerationValue acceleration)
        {
            throw new NotImplementedException();
        }

        public void SetSpeedPerturbation(Logic.BaseUnits.SpeedValue target, Logic.BaseUnits.AccelerationValue acceleration)
        {
            throw new NotImplementedException();
        }

        public void SetSpeedImmediatly(Logic.BaseUnits.SpeedValue target, Logic.BaseUnits.AccelerationValue acceleration)
        {
            throw new NotImplementedException();
        }

        public void IncrementSpeed(Logic.BaseUnits.AccelerationValue acceleration)
        {
            throw new NotImplementedException();
        }

        public void DecrementSpeed(Logic.BaseUnits.AccelerationValue acceleration)
        {
            throw new NotImplementedException();
        }

        public void HoldSpeed()
        {
            throw new NotImplementedException();
        }

        public void StopBelt(float? accel_ms)
        {
           
        }

        /// <summary>
        /// Unless force is set, the beep is dropped when the Basic_Beep_208 option is off;
        /// otherwise the duration is queued as a boxed int, which DoBeep unboxes with a cast.
        /// </summary>
        public void Beep(int ms, bool force)
        {
            if (!force && !((Service.OptionBool)Service.OptionsManagement.GetInstance.GetOption(Service.OptionsManagement.AvailableOptions.Basic_Beep_208, typeof(Service.OptionBool))).Value)
                return;
            lock (MyActions)
            {
                MyActions.Add(new MSRInterface.XDOPAction(MSRInterface.XDOPActionEnum.BEEP, new object[] { ms }));
                System.Threading.Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Always reports true; the setter ignores the value.
        /// </summary>
        public bool DeviceWakeUpCheckLock
        {
            get
            {
                return true;
            }
            set
            {
                
            }
        }

        public FIState CurrentFIState
        {
            get { throw new NotImplementedException(); }
        }

        public BaseUnits.SpeedValue DisplayMeasuredSpeed
        {
            get { throw new NotImplementedException(); }
        }

        public BaseUnits.EnergyValue CurrentEnergyConsumption
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public double MET
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public BaseUnits.DistanceValue Distance
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public int Time
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public BaseUnits.WeightValue Weight
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public double Height
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Communication.Protocols.coscomv4_Service_DeviceImplementation.ControlStateEnum ControlStatus
        {
            get { throw new NotImplementedException(); }
        }


        public event EventHandler<ElevatorStateEventArgs> ElevatorStateChanged;
        /// <summary>
        /// Always reports STOPPED; the setter ignores the value, and ElevatorStateChanged is not
        /// raised in this class.
        /// </summary>
        public ElevatorStateEnum ElevatorState
        {
            get
            {
                return ElevatorStateEnum.STOPPED;
            }
            set { }
        }
        #endregion

        public void WakeUp(bool checkDevicelocked)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the firmware string cached during TryConnect, empty before the first successful
        /// read, and gives the application's own software version through sw.
        /// </summary>
        public string GetFirmwareVersion(out string sw)
        {
            sw = Service.OptionsManagement.SoftwareVersion;
            return CurrentFirmwareVersion;
        }


        public string GetFiVersion()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// value starts empty and stays empty when there is no service. Protocol exceptions are
        /// logged and add E153 unless raiseE153Error is false, as in TryConnect's AutoStart check;
        /// other exceptions reach the caller.
        /// </summary>
        public void GetMSROption(string name, out string value, bool raiseE153Error = true)
        {
            value = "";
            try
            {
                if (this.MyInternalControlService != null)
                    this.MyInternalControlService.GetOptionParameter(name, ref value);
                Service.Logger.Instance.Log(Service.Logger.LogLevel.LongTerm, "Get MSR-Option Mini (" + name + "): " + value, Service.DebugInformation.GetCurrentClassAndMemberName());
            }
            catch (XDOP.Core.Exception.XDOPException ex)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Get MSR-Option Mini (" + name + ": " + value + ") failed", Service.DebugInformation.GetCurrentClassAndMemberName());
                if(raiseE153Error)
                    Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
            }
        }

        public bool ResetSystemErrors(uint errorFlags, out uint newFlags)
        {
            throw new NotImplementedException();
        }

        public void IncrementElevation(Logic.BaseUnits.ElevationSpeed elevationSpeed)
        {
            throw new NotImplementedException();
        }

        public void DecrementElevation(Logic.BaseUnits.ElevationSpeed elevationSpeed)
        {
            throw new NotImplementedException();
        }

        public void HoldElevation()
        {
            throw new NotImplementedException();
        }

        public void StartElevationReference()
        {
            throw new NotImplementedException();
        }

        public void AbortElevationReference()
        {
            throw new NotImplementedException();
        }

        public void GetActualElevationGrade()
        {
            
        }


        /// <summary>
        /// Always reports 0 elapsed elevation time.
        /// </summary>
        public void GetTotalElevationTime(ref uint totalElevationtime)
        {
            totalElevationtime = 0;
        }

        public bool SetTotalElevationTime(uint totalElevationtime)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports 0 without a service; otherwise the unit fills the value, and a device exception
        /// reaches the caller here, whereas the two getters below catch it.
        /// </summary>
        public void GetTotalUpTime(ref uint totalUpTime)
        {
            if (this.MyInternalControlService == null)
            {
                totalUpTime = 0;
                return;
            }
            this.MyInternalControlService.GetTotalUpTime(ref totalUpTime);
        }

        /// <summary>
        /// Reports 0 without a service; a failed call is logged and adds E153, and the value is
        /// then whatever the device call left in it.
        /// </summary>
        public void GetTotalRunTime(ref uint totalRuntime)
        {
            if (this.MyInternalControlService == null)
            {
                totalRuntime = 0;
                return;
            }
            try
            {
                this.MyInternalControlService.GetTotalRunTime(ref totalRuntime);
            }
            catch (Exception ex)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "GetTotalRunTime (" + ex.Message + ") failed.", Service.DebugInformation.GetCurrentClassAndMemberName());
                Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
            }
        }

        /// <summary>
        /// wasOnline is true only when the unit answered; it stays false both without a service,
        /// where the distance is set to 0, and when the call throws, which is logged and adds E153.
        /// </summary>
        public void GetTotalDistance(ref uint totalDistance, out bool wasOnline)
        {
            wasOnline = false;
            if (this.MyInternalControlService == null) 
            { 
                totalDistance = 0; 
                return; 
            }
            try
            {
                this.MyInternalControlService.GetTotalDistance(ref totalDistance);
                wasOnline = true;
            }
            catch (Exception ex)
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "GetTotalDistance (" + ex.Message + ") failed.", Service.DebugInformation.GetCurrentClassAndMemberName());
                Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
            }
        }

        public bool SetTotalUpTime(uint totalUpTime)
        {
            throw new NotImplementedException();
        }

        public bool SetTotalRunTime(uint totalRunTime)
        {
            throw new NotImplementedException();
        }

        public bool SetTotalDistance(uint totalDistance)
        {
            throw new NotImplementedException();
        }
        #region initial stuff

        internal void Create()
        {

        }

        #endregion
    }
}
