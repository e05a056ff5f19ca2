using CodeGenerator;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication.Protocols.External;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;
using static MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using XDOP;
using XDOP.Core;
using XDOP.Core.Description;
using XDOP.Core.Messages;
using XDOP.quasano_com.device;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;

namespace MCU_VI.Logic.Control
{
	public partial class MSRInterface : IMSRInterface
	{
		private int CountSetElevationinActionsQueue = 0;
		private Thread ThreadLog;

		private Dictionary<KeyboardKey, bool> MyCurrentState = new Dictionary<KeyboardKey, bool>();
		private List<XDOPAction> MyActions = new List<XDOPAction>();

		/// <summary>
		/// The last elevation set starts at 0 grade. It is the reference for the service-key
		/// comparison in the poll loop.
		/// </summary>
		private LastElevationStruct LastElevationValueSet = new LastElevationStruct(0, new ElevationValue(0));

		private SystemState MyCurrentElevationState = new SystemState(SystemStateEnum.TargetValue);

		private SystemState MyCurrentDriveState = new SystemState(SystemStateEnum.TargetValue);

		public event EventHandler<SpeedLogEventArgs> SpeedLogChanged;
		public event EventHandler SessionInterrupt;
		public event EventHandler<ElevatorStateEventArgs> ElevatorStateChanged;
		public event EventHandler<HydraulicErrorsEventArgs> HydraulicErrosChanged;

		private int MyCountHydraulicErrors = 0;
		/// <summary>
		/// The event fires on every assignment, not only when the count changes.
		/// </summary>
		public int CountHydraulicErrors
		{
			get { return this.MyCountHydraulicErrors; }
			set
			{
				this.MyCountHydraulicErrors = value;
				if (HydraulicErrosChanged != null)
						HydraulicErrosChanged.Invoke(this, new HydraulicErrorsEventArgs(value));
			}
		}

		//XDOPDevice
		private IDInternalMCU6_1 MyMyMSRDevice;
		private IDInternalMCU6_1 MyMSRDevice
		{
			get { return MyMyMSRDevice; }
			set { MyMyMSRDevice = value; }
		}

		internal ISInternalControl MyInternalControlService;
		private ISDiagnose MyDiagService;
		private ISFirmwareUpdate MyFirmwareUpdateService;

		private Dictionary<KeyboardKey, bool> MyKeys = new Dictionary<KeyboardKey, bool>();

		private bool MyInTryConnect = false;
		private Thread HydraulicThread;
		internal bool ConnectWasGood = false;
		private object LockObjectSetElevationWaitMessage = new object();
		private XDOPAction SetElevationActionToWait = new XDOPAction(XDOPActionEnum.NONE, null);

		public bool CurrentQuickStopFrozen = false;

		private ElevatorStateEnum MyElevatorState;
		private uint MyActualElevationIncrements;
		private short MyCurrentFiErrors;
		private uint MyCurrentSystemErrorFlags;
		private Task MyDoThingsTask;
		/// <summary>
		/// Starts at a value that makes the first remote key state count as a change.
		/// </summary>
		private uint LastRemoteKeyStateGot = 99999;
		private bool RestartRequested = false;
		private uint LatestMSRKeyState = 0;
		private ElevationSystemState MyCurrentElevationSystemState;
		private bool MyElevationSystemIsReferenced = false;
		private SessionStateEnum MyCurrentSessionState = SessionStateEnum.Unknown;
		private string CurrentFirmwareVersion = "";
		private string CurrentFiVersion = "";
		private bool InvalidMSRVersionFound = false;
		public bool IsVersion0065or0068 = false;
		private bool InvalidFiVersionFound = false;
		private bool MyAbort = false;
		public int CountActions = 0;
		private bool MyWaitingForBeltStop = false;
		private bool IsFirstTry = true;
		private DateTime LastTryConnectStart = DateTime.MinValue;
		/// <summary>
		/// Reports offline while a connection attempt is running. The null checks run in order
		/// before ConnectionStatus is read, and any exception counts as offline.
		/// </summary>
		public bool IsOnline
		{
			get
			{
				try
				{
					return (this.MyInternalControlService != null && this.MyMSRDevice != null && this.MyMSRDevice.ConnectionStatus != null && this.MyMSRDevice.ConnectionStatus.Status == XDOP.Core.ConnectionStatus.ConnectionStatusFlag.Online && !this.InTryConnect);
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public SystemState CurrentElevationState
		{
			get { return this.MyCurrentElevationState; }
		}

		public SystemState CurrentDriveState
		{
			get { return this.MyCurrentDriveState; }
		}

		/// <summary>
		/// Makes exactly one link instance active, creating it on first use. Only the MSR and MCU5
		/// instances get Init here, and only when they are created. The previous value is read
		/// before the lock so the change event below can compare against it.
		/// </summary>
		public static void SetActiveInstance(InstanceType type)
		{
			IMSRInterface previousInstance = MyActiveInstance;
			lock (LockGetInstance)
			{
				if (type == InstanceType.MSR)
				{
					if (MSRInstance == null)
					{
						MSRInstance = new MSRInterface();
						MSRInstance.Init();
					}
					MSRInstance.SetActive(true);
					// The old active instance releases its device before it is replaced. Every
					// other known instance is then set inactive, so at most one stays active.
					if (MyActiveInstance != MSRInstance)
					{
						if (MyActiveInstance != null)
							MyActiveInstance.DisposeDevice(true, false);
						MyActiveInstance = MSRInstance;
					}
					if (MCU5Instance != null)
						MCU5Instance.SetActive(false);
					if (SimuInstance != null)
						SimuInstance.SetActive(false);
					if (MSRRemoteInstance != null)
						MSRRemoteInstance.SetActive(false);
				}
				else if (type == InstanceType.MSRRemote)
				{
					if (MSRRemoteInstance == null)
						MSRRemoteInstance = MSRRemote.Instance;
					MSRRemoteInstance.SetActive(true);
					if (MyActiveInstance != MSRRemoteInstance)
					{
						if (MyActiveInstance != null)
							MyActiveInstance.DisposeDevice(true, false);
						MyActiveInstance = MSRRemoteInstance;
					}
					if (MCU5Instance != null)
						MCU5Instance.SetActive(false);
					if (SimuInstance != null)
						SimuInstance.SetActive(false);
					if (MSRInstance != null)
						MSRInstance.SetActive(false);
				}
				else if (type == InstanceType.Simulation)
				{
					if (SimuInstance == null)
						SimuInstance = MSRSimulation.Instance;
					SimuInstance.SetActive(true);
					if (MyActiveInstance != SimuInstance)
					{
						if (MyActiveInstance != null)
							MyActiveInstance.DisposeDevice(true, false);
						MyActiveInstance = SimuInstance;
					}
					if (MSRInstance != null)
						MSRInstance.SetActive(false);
					if (MCU5Instance != null)
						MCU5Instance.SetActive(false);
					if (MSRRemoteInstance != null)
						MSRRemoteInstance.SetActive(false);
				}
				else
				{
					if (MCU5Instance == null)
					{
						MCU5Instance = MSRMCU5.Instance;
						MCU5Instance.Init();
					}
					MCU5Instance.SetActive(true);
					if (MyActiveInstance != MCU5Instance)
					{
						if (MyActiveInstance != null)
							MyActiveInstance.DisposeDevice(true, false);
						MyActiveInstance = MCU5Instance;
					}
					if (MSRInstance != null)
						MSRInstance.SetActive(false);
					if (SimuInstance != null)
						SimuInstance.SetActive(false);
					if (MSRRemoteInstance != null)
						MSRRemoteInstance.SetActive(false);
				}
			}

			// Raised after the lock is released, and only when the active instance actually
			// changed. The sender is the new instance.
			if (previousInstance != MyActiveInstance)
			{
				if (ActiveInstanceChanged != null)
					ActiveInstanceChanged(MyActiveInstance, new EventArgsInstanceChanged(previousInstance, MyActiveInstance));
			}
		}

		public static event EventHandler<EventArgsInstanceChanged> ActiveInstanceChanged;

		/// <summary>
		/// Throws InvalidOperationException until CreateInstance or SetActiveInstance has set an
		/// instance.
		/// </summary>
		public static IMSRInterface GetInstance
		{
			get
			{
				lock (LockGetInstance)
				{
					if (MyActiveInstance == null)
						throw new InvalidOperationException("Instance must be created before!");
				}
				return MyActiveInstance;
			}
		}

		/// <summary>
		/// Only the nine keys added in the constructor are valid; any other key throws
		/// KeyNotFoundException. A press of a key that is already down is ignored, so each event
		/// carries exactly one change.
		/// </summary>
		public void SimulateKeyPress(KeyboardKey key)
		{
			List<KeyboardKeyChangedEventArgs.KeyEvent> ChangedKeys = new List<KeyboardKeyChangedEventArgs.KeyEvent>();
			if (MyKeys[key])
				return;
			MyKeys[key] = true;
			ChangedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(key, true));
			if (KeyChanged != null)
				KeyChanged(this, new KeyboardKeyChangedEventArgs(ChangedKeys));
		}

		/// <summary>
		/// Mirrors SimulateKeyPress. Releasing a key that is already up raises nothing.
		/// </summary>
		public void SimulateKeyRelease(KeyboardKey key)
		{
			List<KeyboardKeyChangedEventArgs.KeyEvent> ChangedKeys = new List<KeyboardKeyChangedEventArgs.KeyEvent>();
			if (!MyKeys[key])
				return;
			MyKeys[key] = false;
			ChangedKeys.Add(new KeyboardKeyChangedEventArgs.KeyEvent(key, false));
			if (KeyChanged != null)
				KeyChanged(this, new KeyboardKeyChangedEventArgs(ChangedKeys));
		}

		internal static void SetActive()
		{
		}

        /// <summary>
        /// Does nothing to the instance if one is already active. Device type 1 always uses MSR. In
        /// pc6 mode, LT selects MSR, op688_index 2 selects MCU5 and anything else selects remote.
        /// </summary>
        internal static void CreateInstance(int seletedDeviceType, OptionsManagement.ParaControlMode mode, bool isLT, int op688_index)
		{
			lock (LockGetInstance)
			{
				if (MyActiveInstance == null)
				{
#if LEGACY_VERSION // another version's pc5 mode, which this version's ParaControlMode lacks
					if (OptionsManagement.GetInstance.IsDebugVersion && mode == OptionsManagement.ParaControlMode.pc5)
					{
						MyActiveInstance = MSRSimulation.Instance;
					}
					else
#endif
					{
						if (seletedDeviceType == 1)
						{
							if (MSRInstance == null)
								MSRInstance = new MSRInterface();
							MyActiveInstance = MSRInstance;
							((MSRInterface)MyActiveInstance).Init();
						}
						else
						{
							if (mode == OptionsManagement.ParaControlMode.pc6)
							{
								if (isLT)
								{
									if (MSRInstance == null)
										MSRInstance = new MSRInterface();
									MyActiveInstance = MSRInstance;
									((MSRInterface)MyActiveInstance).Init();
								}
								else if (op688_index == 2)
								{
									MyActiveInstance = MSRMCU5.Instance;
									MSRMCU5.Instance.Init();
								}
								else
								{
									MyActiveInstance = MSRRemote.Instance;
								}
							}
							else
							{
								// This instance is not stored in MSRInstance, so a later
								// SetActiveInstance(MSR) builds its own.
								MyActiveInstance = new MSRInterface();
								((MSRInterface)MyActiveInstance).Init();
							}
						}
					}
				}
			}

			// Set and raised on every call, even when an instance already existed.
			IsInstanceCreated = true;
			if (InstanceCreated != null)
				InstanceCreated(MyActiveInstance, new EventArgs());
		}

		#region IMSRInterface

		private MotorBrakeState MotorBrakeSeconds = new MotorBrakeState(0);
        public event EventHandler<MotorBrakeEventArgs> MotorBrakeChanged;

        #region Hydraulic Thread

        /// <summary>
        /// Polls the hydraulic lift every 600 ms until Abort is set. Any failed read, exception or
        /// keep-alive failure raises E153 (if not active) and E166, closes the link, clears
        /// HydraulicThread and ends the thread. Nothing here restarts it.
        /// </summary>
        private void ReadHydraulicValuesThread()
        {
            bool first = true;
            int Errors = 0;
            try
            {
                while (!Abort)
                {
                    ElevatorStateEnum eleState;
                    double ret_increments, ret_target, ret_speed;
                    try
                    {
                        // The sleep comes before the read, so the first sample arrives about 600
                        // ms after start.
                        Thread.Sleep(600);
                        if (!HydraulicCommunication.Instance.GetData(out eleState, out ret_increments, out ret_target, out ret_speed, out Errors))
                        {
                            ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                            ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error);
                            HydraulicCommunication.Instance.Close();
                            lock (this)
                            {
                                HydraulicThread = null;
                            }

                            return;
                        }


                        // Done once, after the first successful read. It wakes any thread blocked
                        // in Monitor.Wait on this instance, and it uses the same lock that guards
                        // HydraulicThread.
                        if (first)
                        {
                            first = false;
                            lock (this)
                            {
                                Monitor.Pulse(this);
                            }
                        }


                        // Any successful read counts as proof that the lift is referenced.
                        if (this.CurrentElevationSystemState != ElevationSystemState.Referenced)    
                        {
                            this.CurrentElevationSystemState = ElevationSystemState.Referenced;

                        }
                        
                        // Assigned every cycle, so HydraulicErrosChanged fires every 600 ms even
                        // when the count is unchanged.
                        CountHydraulicErrors = Errors;

                    }
                    catch (Exception ex)
                    {

                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic error " + ex.Message + ex.StackTrace);
                        HydraulicCommunication.Instance.Close();
                        lock (this)
                        {
                            HydraulicThread = null;
                        }
                        ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error);
                        return;
                    }

                    this.ElevatorState = eleState;
                    this.ActualElevationGrade = new ElevationValue(ret_increments, ElevationValue.ElevationUnitEnum.grade);

                    // The target is taken from the lift on the first sample only, or when the
                    // service key is active and the lift's target differs by more than 1 grade
                    // from the last value set. Both values are rounded to 3 places first. For
                    // example, last set 5.0 and lift reporting 6.5 gives a difference of 1.5, so
                    // the target is adopted; a report of 5.8 gives 0.8 and is ignored.
                    if (LastActualElevationIncrements.TimeStamp == DateTime.MinValue || ((HydraulicManagement.Instance.ServiceKeyActive && Math.Abs(Math.Round(ret_target, 3) - Math.Round(LastElevationValueSet.Elevation.GetValue(ElevationValue.ElevationUnitEnum.grade), 3)) > 1)))
                    {
                        TargetElevation = new ElevationValue(ret_target, ElevationValue.ElevationUnitEnum.grade);
                    }
                    // Stamped after the check, so only the very first sample sees MinValue.
                    LastActualElevationIncrements.TimeStamp = DateTime.Now;
                    // set a new value to realize keep alive
                    try
                    {
                        // Sent after every successful read. A failure here ends the thread the
                        // same way a failed read does.
                        HydraulicCommunication.Instance.SetKeepAlive();
                    }
                    catch (Exception exKeepAlive)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic error 1 " + exKeepAlive.Message + exKeepAlive.StackTrace);
                        ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error);
                        HydraulicCommunication.Instance.Close();
                        lock (this)
                        {
                            HydraulicThread = null;
                        }
                        return;
                    }
                }
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic read end");
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hydraulic error 2" + ex.Message + ex.StackTrace);
                ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error);
                HydraulicCommunication.Instance.Close();
                lock (this)
                {
                    HydraulicThread = null;
                }
                return;
            }

            // Reached when Abort ends the loop. On a ThreadAbortException the runtime re-raises
            // the exception at the end of its catch, so this cleanup does not run.
            lock (this)
            {
                HydraulicThread = null;
            }
        }
        #endregion

        #region Remote Control "PC6" Thread

        public void SetNewHydraulicPC6Values(byte[] values)
		{
		}

        #endregion

        public ISFirmwareUpdate FirmwareUpdateService
        {
            get { return MyFirmwareUpdateService; }
        }



        /// <summary>
        /// The cast assumes a serial transport. Any other transport throws, and that returns ""
        /// like a missing device.
        /// </summary>
        public string CurrentTransportID
        {
            get
            {
                try
                {
                    if (this.MyMSRDevice == null || this.MyMSRDevice.GetTransportObject() == null)
                        return "";

                    return ((SerialTransport)(this.MyMSRDevice.GetTransportObject())).Parameter.Port;
                }
                catch (Exception)
                {
                    return "";
                }
             
            }
        }


        #region Externals Thread


        /// <summary>
        /// Logs the first five lines of the current stack, then asks for shutdown. With a control
        /// service the device handles the request. Without one, debug builds close the application
        /// with code 0, and other builds power off the PC at once. Errors are only logged.
        /// </summary>
        public void Restart(bool restart)
        {
            RestartRequested = restart;
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "shutting down : " + restart);
            string stack = Environment.StackTrace;
            int start = 0;
            int lastIndex = 1;
            // Each pass finds the next newline, so five passes end at the fifth line break. If
            // there are fewer, IndexOf returns -1 and the whole stack is logged.
            while (lastIndex > 0 && start < 5)
            {
                lastIndex = stack.IndexOf(Environment.NewLine, lastIndex + 1);
                start++;
            }
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "stack: " + (lastIndex > 0 ? stack.Substring(0, lastIndex) : stack));
            try
            {
                if (this.MyInternalControlService != null)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "shutting down request msr: restart: " + restart);
                    MyInternalControlService.RequestShutdown(restart);
                }
                else
                {
                    if (OptionsManagement.GetInstance.IsDebugVersion)
                        Application.Current.Shutdown(0);
                    else
                        System.Diagnostics.Process.Start("shutdown", "/s /t 0");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "shutting down error: " + ex.Message);
            }
        }

        /// <summary>
        /// Transport types are tested in this order. An unknown transport or a missing device gives
        /// "".
        /// </summary>
        public string GetConnectionParameter
        {
            get
            {
                if (this.MyMSRDevice == null)
                    return "";
                if (this.MyMSRDevice.GetTransportObject() is TCPTransport)
                    return ((TCPTransport)this.MyMSRDevice.GetTransportObject()).GetParameter.Address;
                if (this.MyMSRDevice.GetTransportObject() is SerialTransport)
                    return ((SerialTransport)this.MyMSRDevice.GetTransportObject()).Parameter.Port + " " + ((SerialTransport)this.MyMSRDevice.GetTransportObject()).Parameter.Baudrate;

                var TempTransObj = this.MyMSRDevice.GetTransportObject();
                if (TempTransObj is SerialTransport)
                    return ((SerialTransport)this.MyMSRDevice.GetTransportObject()).Parameter.Port + " " + ((SerialTransport)this.MyMSRDevice.GetTransportObject()).Parameter.Baudrate;
                if (TempTransObj is TCPTransport)
                    return ((TCPTransport)this.MyMSRDevice.GetTransportObject()).GetParameter.Address.ToString();

                return "";
            }
        }

		public event EventHandler<ControlAllowedStateEventArgs> ControlAllowedStateChanged;
		public ControlAllowedState ControlAllowedState
		{
			get { return ControlAllowedState.NotAllowed; }
		}

        #endregion

        public string GetFiVersion()
        {
            return this.CurrentFiVersion;
        }


		private bool InTryConnect
		{
			get { return MyInTryConnect; }
			set	{ MyInTryConnect = value; }
		}

        #region Connect

        public void AbortConnect()
        {
       
        }

        /// <summary>
        /// Returns the first UDP announcement from any address, or null after 1500 ms. It also
        /// returns null on cancellation, because the cancelled delay counts as completed, and on a
        /// receive error. The receiver is always closed.
        /// </summary>
        internal async static Task<UDPDevice> SearchPort(string port, CancellationToken tk)
        {
            var udpServer = new UDPReceiver();
            try
            {
                var task = udpServer.ReceiveMessageFromAnyIP();
                var taskTimer = Task.Delay(1500, tk);

                await Task.WhenAny(task, taskTimer);
                if (!taskTimer.IsCompleted)
                {
                    // If the receive task faulted, Result throws AggregateException, and the catch
                    // below returns null.
                    var device = task.Result;
                    return device;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error searching device for : " + ex.Message);
                return null;
            }
            finally
            {
                udpServer.Close();
            }
            return null;
        }

        #endregion



        public void SetSpeedToNullDueError()
        {
        }
        #region IDirectControl


        /// <summary>
        /// A MinValue timestamp means no hydraulic sample has arrived yet; the poll loop tests
        /// this.
        /// </summary>
        private LastActualElevationIncrementsStruct LastActualElevationIncrements = new LastActualElevationIncrementsStruct(0xffffffff, DateTime.MinValue);
        public DateTime LastSteadyPace = DateTime.MinValue;
        private SpeedValue MyActualSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
        private SpeedValue MyDisplayMeasuredSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
        private byte MyDisplayBrightness = 100;
        private SpeedValue MyTargetSpeed = new SpeedValue(0, SpeedValue.UnitType.kmh);
        private ElevationValue MyActualElevationGrade = new ElevationValue(0);
        private PowerStateEventArgs.StateEnum MyCurrentPowerState = PowerStateEventArgs.StateEnum.Booting;

		public bool MyDeviceWakeUpCheckLock = true;
        #region Quickstop / EStop

        private QuickStopsAndEStop MyPrivateQuickStopsAndEStop = new QuickStopsAndEStop(false, false, false, false, false, false, false);
		private QuickStopsAndEStop MyInternalQuickStopsAndEStop = new QuickStopsAndEStop(false, false, false, false, false, false, false);
		private FIState MyFiState;
		private bool MyFiIsInPassThrough = false;
		private AccelerationValue MyLatestAccelerationValue;
		private object LockLatestAccelerationValue = new object();
		#endregion
		#endregion
		#endregion
		#region Constructor
		/// <summary>
		/// Private; instances come only from CreateInstance or SetActiveInstance. The subscriptions
		/// to static events keep every instance alive and reacting.
		/// </summary>
		private MSRInterface()
		{
			XDOP.Core.Core.GetInstance.InvalidMessagesChanged += (GetInstance_InvalidMessagesChanged);
			MyKeys.Add(KeyboardKey.CoolDown, false);
			MyKeys.Add(KeyboardKey.ElevationDown, false);
			MyKeys.Add(KeyboardKey.ElevationUp, false);
			MyKeys.Add(KeyboardKey.Menu, false);
			MyKeys.Add(KeyboardKey.Pause, false);
			MyKeys.Add(KeyboardKey.SpeedMinus, false);
			MyKeys.Add(KeyboardKey.SpeedPlus, false);
			MyKeys.Add(KeyboardKey.Start, false);
			MyKeys.Add(KeyboardKey.Stop, false);

			RemoteControl.KeyStateChanged += (RemoteControl_KeyStateChanged);
            DisplayOptionsManagement.GetInstance.CurrentUserData.Changed += (CurrentUserData_Changed);

        }

        // update fize or weight
        private void CurrentUserData_Changed(object sender, EventArgs e)
        {
            if (this.IsOnline)
            {
                float weightBuffer = 0f;
                try
                {
                    weightBuffer = (float)DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg);
                    this.MyInternalControlService.Height = (float)DisplayOptionsManagement.GetInstance.CurrentUserData.BodyHeight;
                    this.MyInternalControlService.Weight = weightBuffer;
                }
                catch (Exception ex)
                {
                    MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.LongTermError, "Error setting weight or height (" + weightBuffer.ToString("N2", GuiHelper.ifo) + "): " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Repeated remote states are dropped. The handler then replays the last MSR key state, not
        /// the remote state, and only while the active instance is an MSRInterface.
        /// </summary>
        private void RemoteControl_KeyStateChanged(object sender, RemoteControl.KeyStateChangeEventArgs e)
        {
            if (this.LastRemoteKeyStateGot != e.NewState)
            {
                this.LastRemoteKeyStateGot = e.NewState;
                if (GetInstance is MSRInterface)
                {
                    MyInternalControlService_KeyStateChanged(this.LatestMSRKeyState);
                }
            }
        }


        public void SetActive(bool active)
        {
        }

		#endregion
		#region Eventhandlers

		#region Debug

		/// <summary>
		/// Logs every stored invalid message, with its payload decoded as UTF-8.
		/// </summary>
		private void GetInstance_InvalidMessagesChanged(object sender, EventArgs e)
		{
			List<InvalidMessageMessage> InvalidMessages = XDOP.Core.Core.GetInstance.GetInvalidMessages();
			foreach (InvalidMessageMessage Message in InvalidMessages)
			{
				Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Invalid Message received: " + Message.ErrorDescription + ", " + Encoding.UTF8.GetString(Message.Message.ToArray()));
			}
		}
		#endregion
		#endregion

		#region Methods

        /// <summary>
        /// Must run once per instance; a second call throws ArgumentException on the duplicate
        /// keys. It returns early in the designer, so nothing is set up there.
        /// </summary>
        private void Init()
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;

            MyCurrentState.Add(KeyboardKey.CoolDown, false);
            MyCurrentState.Add(KeyboardKey.ElevationDown, false);
            MyCurrentState.Add(KeyboardKey.ElevationUp, false);
            MyCurrentState.Add(KeyboardKey.Menu, false);
            MyCurrentState.Add(KeyboardKey.Pause, false);
            MyCurrentState.Add(KeyboardKey.SpeedMinus, false);
            MyCurrentState.Add(KeyboardKey.SpeedPlus, false);
            MyCurrentState.Add(KeyboardKey.Start, false);
            MyCurrentState.Add(KeyboardKey.Stop, false);


            // Preloads the root and the three service descriptions (indexes 0 to 2) for this
            // device type into the cache.
            DescriptionCache.GetInstance.UseCache = true;
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.RootDescription, 0, StaticMSRTexts.DeviceType, StaticMSRTexts.RootDescriptionText);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 0, StaticMSRTexts.DeviceType, StaticMSRTexts.ServiceDescriptionTextBasicControlService);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 1, StaticMSRTexts.DeviceType, StaticMSRTexts.ServiceDescriptionTextUpdateService);
            DescriptionCache.GetInstance.AddDescription(XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, 2, StaticMSRTexts.DeviceType, StaticMSRTexts.ServiceDescriptionTextDiagService);
        }

        #endregion
    }
}
