/*
 * Drives a bicycle load unit over a serial XDOP connection through one shared instance. TryConnect
 * opens the device on PortToConnect and finds its basic-control service. It copies the device's
 * actual and target readings into local properties that raise events, then starts a background
 * worker. SetPower, SetTorque and SetRev update the local target and control mode at once and
 * queue an action, which the worker DoThings later sends to the device; any failure there is
 * logged and raises error E154. The Inc and Dec methods start a 300 ms timer that steps a target
 * on each tick through those same Set methods until HoldLoad stops it. The static DoSearch probes
 * serial ports one by one and adds each matching device to the UDP broadcast list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XDOP;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Level2;
using XDOP.schemas_galdevia_org.device;
using XDOP.schemas_galdevia_org.service;
using MCU_VI.Logic.BaseUnits;
using System.Threading;
using MCU_VI.Logic.Service;
using XDOP.Transport;
using System.Management;
using System.IO.Ports;
using CodeGenerator;

namespace MCU_VI.Logic.Control.Bicycle
{
    /// <summary>
    /// Single-instance controller: the private constructor means instances come only from the
    /// Instance getter, and every caller shares the device, queue, timer and targets held here.
    /// </summary>
    class coscomv4HBS : IHBSInterface, IDisposable
    {

        #region Statics
        /// <summary>
        /// Created lazily by the Instance getter on first access and then reused for the life of
        /// the process.
        /// </summary>
        private static coscomv4HBS MyInstance = null;
        private static IHBSInterface TheInterface = null;
        private static object LockMe = new object();
        /// <summary>
        /// Get the Instance to talk to the HillClimbSimulator
        /// </summary>		
        public static coscomv4HBS Instance
        {
            get
            {
                // The first access creates the instance, which also creates the stopped change
                // timer; later accesses return that same object.
                if (MyInstance == null)
                {
                    MyInstance = new coscomv4HBS();
                }
                return MyInstance;
            }
        }
        #endregion

        #region Atributes
        #region Device related attributes

        /// <summary>
        /// The Serial paramter for HBS connection
        /// </summary>
        public string PortName = "COM5";
        /// <summary>
        /// Set by TryConnect to the device's basic-control service. Null means offline for
        /// IsOnline, and DoThings drops dequeued actions while it is null. It is cleared on
        /// disconnect, on a failed connect and in DisposeDevice.
        /// </summary>
        private ISBasicControlService MyBasicControl = null;
        private IDMCU6Treadmill_1 MyMyDevice = null;
        /// <summary>
        /// Plain wrapper around MyMyDevice with no extra logic; TryConnect swaps the value under
        /// lock(this) when it tears down or creates a device.
        /// </summary>
        private IDMCU6Treadmill_1 MyDevice
        {
            get
            {
                return MyMyDevice;
            }
            set
            {
                MyMyDevice = value;
            }
        }
        /// <summary>
        /// The end character for communication to HBS
        /// </summary>
        public string EndCharacter = "\r";
        /// <summary>
        /// Stop flag for the DoThings loop. It is set true before a device is disposed and reset to
        /// false by StartDoThings. The loop checks it once per pass, so the worker ends after its
        /// current action or after at most a 100 ms wait.
        /// </summary>
        private bool Abort = false;
        /// <summary>
        /// Makes TryConnect subscribe to MSRInterface.ConnectionChanged only on its first call, so
        /// repeated connect attempts do not attach the reconnect handler more than once.
        /// </summary>
        private bool FirstConnect = true;
        /// <summary>
        /// Port name that TryConnect actually opens; PortName, which GetConnectionParameter
        /// reports, is a separate field and is not updated from this one.
        /// </summary>
        public string PortToConnect = "";
        public ISInternalControl TryConnectService;
        private bool InvalidHBSVersionFound = false;

        /// <summary>
        /// Reported by GetCurrentHBSMode together with LastModeParam; the Set methods change
        /// MyCurrentControlMode, not these two fields.
        /// </summary>
        private HBSControlMode CurrentMode = HBSControlMode.Power;
        private ushort LastModeParam = 0;
        /// <summary>
        /// The timer callback changes this object's Value in place, so the stored reference stays
        /// the same while its value moves.
        /// </summary>
        private PowerValue MyTargetPower = new PowerValue(0);
        private PowerValue MyActualPower = new PowerValue(0);
        private PowerValue MyControlPowerSet = new PowerValue(0);
        private double MyControlTorqueSet = 0;
        private double MyTargetTorque = 0;
        private double MyActualTorque = 0;
        private double MyTargetRPM = 0;
        private double MyActualRPM = 0;


        /// <summary>
        /// Current control mode as chosen by the last Set call. It is guarded by LockControlMode,
        /// and MyControlModeChanged is set on each real change of mode.
        /// </summary>
        private HBSControlMode MyCurrentControlMode = HBSControlMode.Power;
        private bool MyControlModeChanged = false;
        private object LockControlMode = new object();


        /// <summary>
        /// One queued device command. Parameter[0] holds a PowerValue for SETPOWER and a double for
        /// SETTORQUE and SETREV, which matches the casts in DoThings.
        /// </summary>
        public struct XDOPAction
        {
            public XDOPActionEnum Action;
            public object[] Parameter;

            public XDOPAction(XDOPActionEnum action, object[] parameter)
            {
                Action = action;
                Parameter = parameter;
            }
        }
        /// <summary>
        /// The running DoThings worker. TryConnect and DisposeDevice set Abort and then wait up to
        /// 2 s for it before dropping the service.
        /// </summary>
        private Task MyDoThingsTask;

        /// <summary>
        /// Pending commands for the worker. The queue object is also the monitor: producers Pulse
        /// it under its lock, and DoThings waits on it when it is empty.
        /// </summary>
        private Queue<XDOPAction> MyActions = new Queue<XDOPAction>();
        #endregion

        #region TimerManagement
        /// <summary>
        /// Created stopped in the constructor; the Inc and Dec methods start it with a 300 ms due
        /// time and period, and HoldLoad stops it again.
        /// </summary>
        private System.Threading.Timer ChangeTimer;
        private object LockChangeTimer = new object();
        /// <summary>
        /// Selects which target ChangeTimerMethod steps and in which direction; None makes a tick
        /// do nothing.
        /// </summary>
        enum TimerValueEnum
        {
            None=0,DownPower,UpPower,DownTorque,UpTorque,DownRPM,UpRPM
        }
        /// <summary>
        /// Read and written only under LockChangeTimer, so a tick and a button method never see a
        /// half-made change.
        /// </summary>
        private TimerValueEnum CurrentTimerSetting = TimerValueEnum.None;

        #endregion
        #endregion

        #region Startup
        private coscomv4HBS()
        {
            // Due time and period are both Infinite, so no callback fires until a button method
            // calls Change.
            ChangeTimer = new System.Threading.Timer(ChangeTimerMethod, null, Timeout.Infinite, Timeout.Infinite);
        }

        #endregion

        #region Interfaces
        #region IHBS


            #region Event Handling
        /// <summary>
        /// Event handler of the Connection Changed
        /// </summary>
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        /// <summary>
        /// Event handler of the Target Power Changed
        /// </summary>
        public event EventHandler<PowerValueEventArgs> TargetPowerChanged;

        /// <summary>
        /// Event handler of the Actual Power Changed
        /// </summary>
        public event EventHandler<PowerValueEventArgs> ActualPowerChanged;

        /// <summary>
        /// Event handler of the Target Torque Changed
        /// </summary>
        public event EventHandler<double> TargetTorqueChanged;

        /// <summary>
        /// Event handler of the Actual Torque Changed
        /// </summary>
        public event EventHandler<double> ActualTorqueChanged;

        /// <summary>
        /// Event handler of the Target RRPM Changed
        /// </summary>
        public event EventHandler<double> TargetRPMChanged;

        /// <summary>
        /// Event handler of the Actual RPM Changed
        /// </summary>
        public event EventHandler<double> ActualRPMChanged;

        /// <summary>
        /// The Current Control Mode changed
        /// </summary>
        public event EventHandler<ControlModeChangedEventArgs> CurrentControlModeChanged;
        public event EventHandler InvalidHBSVersion;

        #endregion


        #region Getter and Setter

        /// <summary>
        /// Get/Set the Target Power
        /// Sending TargetPowerChanged event, when set.
        /// </summary>
        public PowerValue TargetPower
        {
            get
            {
                return MyTargetPower;
            }
            set
            {
                // The event fires on every assignment, even when the value is unchanged. Changing
                // TargetPower.Value in place does not go through this setter and so raises no
                // event.
                MyTargetPower = value;
                if (TargetPowerChanged != null)
                {
                    TargetPowerChanged(this, new PowerValueEventArgs(MyTargetPower));
                }
            }
        }


        /// <summary>
        /// Get/Set the Actual Power
        /// Sending ActualPowerChanged event, when set.
        /// </summary>
        public PowerValue ActualPower
        {
            get
            {
                return MyActualPower;
            }
            set
            {
                // Raised on each assignment; MyBasicControl_ActualPowerChanged assigns a new
                // PowerValue here for every device update.
                MyActualPower = value;
                if (ActualPowerChanged != null)
                {
                    ActualPowerChanged(this, new PowerValueEventArgs(MyActualPower));
                }
            }
        }

        /// <summary>
        /// Get / Set the Target Torque
        /// Sending TargetTorqueChanged event when set.
        /// </summary>
        public double TargetTorque
        {
            get
            {
                return MyTargetTorque;
            }
            set
            {
                // Also set from the device's TargetTorqueChanged notification, so subscribers see
                // both local changes and changes reported by the device.
                MyTargetTorque = value;
                if (TargetTorqueChanged != null)
                {
                    TargetTorqueChanged(this, MyTargetTorque);
                }
            }
        }

        /// <summary>
        /// Get/ Set the Actual Torque
        /// Sending ActualTorqueChanged event when set.
        /// </summary>
        public double ActualTorque
        {
            get
            {
                return MyActualTorque;
            }
            set
            {
                MyActualTorque = value;
                if (ActualTorqueChanged != null)
                {
                    ActualTorqueChanged(this, MyActualTorque);
                }
            }
        }

        /// <summary>
        /// Get/Set the Target RPM
        /// Sending TargetRPMChanged event when set.
        /// </summary>
        public double TargetRPM
        {
            get
            {
                return MyTargetRPM;
            }
            set
            {
                // Assigned both when SetRev queues a command and again by DoSetRev after the
                // device accepts it, so subscribers can see the same value twice.
                MyTargetRPM = value;
                if (TargetRPMChanged != null)
                {
                    TargetRPMChanged(this, MyTargetRPM);
                }
            }
        }

        /// <summary>
        /// Get/Set the Actual RPM
        /// Sending ActualRPMChanged event when set.
        /// </summary>
        public double ActualRPM
        {
            get
            {
                return MyActualRPM;
            }
            set
            {
                // Assigned from the device's cadence notifications through
                // MyBasicControl_ActualCadenceChanged.
                MyActualRPM = value;
                if (ActualRPMChanged != null)
                {
                    ActualRPMChanged(this, MyActualRPM);
                }
            }
        }

        /// <summary>
        /// Get/Set the Current Control Mode
        /// Sending CurrentControlModeChanged event when set.
        /// </summary>
        public HBSControlMode CurrentControlMode
        {
            get
            {
                return MyCurrentControlMode;
            }
            set
            {
                // The compare and the store happen under the lock, and a value equal to the
                // current one returns early without an event. For example, two SetTorque calls in
                // a row raise CurrentControlModeChanged only once. The event is raised after the
                // lock is released, so subscriber code never runs while LockControlMode is held.
                lock (LockControlMode)
                {
                    if (MyCurrentControlMode == value)
                    {
                        return;
                    }
                    MyCurrentControlMode = value;
                    MyControlModeChanged = true;
                }
                if (CurrentControlModeChanged != null)
                {
                    CurrentControlModeChanged(this, new ControlModeChangedEventArgs(MyCurrentControlMode));
                }
            }
        }

        /// <summary>
        /// Returns the values of CurrentMode and LastModeParam through out parameters; it reads
        /// nothing from the device.
        /// </summary>
        public void GetCurrentHBSMode(out HBSControlMode currentMode, out ushort param)
        {
            currentMode = CurrentMode;
            param = LastModeParam;
        }

        /// <summary>
        /// The serial port name of the HBS connection
        /// </summary>
        public string GetConnectionParameter
        {
            get
            {
                return PortName;
            }
        }

        #endregion

        /// <summary>
        /// Return the IsOnline Status
        /// </summary>
        public bool IsOnline
        {
            get
            {
                // Only checks whether a service reference is held; it does not ask the device
                // whether the link is still alive.
                return MyBasicControl != null;
            }
        }

        public void TargetLoadControl()
        {
        }
        #endregion
        #endregion
        #region Methods

        #region Remote Controll
        /// <summary>
        /// Increment Power while Button is pressed
        /// </summary>
        public void IncPower()
        {
            // The setting and the timer restart happen under the same lock as the tick, so a tick
            // never sees a new direction with the old schedule. The first step comes 300 ms after
            // the press, not at once; holding the button for about 1 s gives three ticks, or +15.
            lock(LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.UpPower;
                this.ChangeTimer.Change(300, 300);
            }
        }

        /// <summary>
        /// Decrement Power while Button is pressed
        /// </summary>
        public void DecPower()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.DownPower;
                this.ChangeTimer.Change(300, 300);
            }
        }
        /// <summary>
        /// Increment Torque while Button is pressed
        /// </summary>
        public void IncTorque()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.UpTorque;
                this.ChangeTimer.Change(300, 300);
            }
        }

        /// <summary>
        /// Decrement Torque while Button is pressed
        /// </summary>
        public void DecTorque()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.DownTorque;
                this.ChangeTimer.Change(300, 300);
            }
        }


        /// <summary>
        /// Increment RPM while Button is pressed
        /// </summary>
        public void IncRPM()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.UpRPM;
                this.ChangeTimer.Change(300, 300);
            }
        }

        /// <summary>
        /// Decrement RPM while Button is pressed
        /// </summary>
        public void DecRPM()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.DownRPM;
                this.ChangeTimer.Change(300, 300);
            }
        }

        /// <summary>
        /// Hold the current Load if the Button is released
        /// </summary>
        public void HoldLoad()
        {
            // Stops further ticks. A callback that was already dispatched and gets the lock after
            // this sees None and changes nothing.
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.None;
                this.ChangeTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// This Method is calling every 300 ms from the timer
        /// if a button is pressed. It increments or decrements 
        /// the target value of the pressed button.
        /// </summary>
        /// <param name="o"></param>
        private void ChangeTimerMethod(object o)
        {
            // Only one branch can match, because CurrentTimerSetting holds a single value. Each
            // matching tick goes through a Set method, so every tick queues one device command and
            // raises the target and mode events.
            lock (LockChangeTimer)
            {
                if (CurrentTimerSetting == TimerValueEnum.DownPower)
                {
                    // Steps down by 5 with a floor of 0: 12 becomes 7, then 2, and then 0 because
                    // 2 is not above 5.
                    if (TargetPower.Value > 5)
                    {
                        TargetPower.Value -= 5;
                    }
                    else
                    {
                        TargetPower.Value = 0;
                    }
                    SetPower(TargetPower);
                }
                if (CurrentTimerSetting == TimerValueEnum.UpPower)
                {
                    // Steps up by 5 toward 500: 495 becomes 500, and at 500 the else branch keeps
                    // it at 500.
                    if (TargetPower.Value < 500)
                    {
                        TargetPower.Value += 5;
                    }
                    else
                    {
                        TargetPower.Value = 500;
                    }

                    SetPower(TargetPower);
                }
                if (CurrentTimerSetting == TimerValueEnum.DownTorque)
                {
                    // Steps down by 0.5 with a floor of 0: 0.8 becomes 0.3, and the next tick sets
                    // 0.
                    if (TargetTorque > 0.5)
                    {
                        TargetTorque -= 0.5;
                    }
                    else
                    {
                        TargetTorque = 0;
                    }
                    SetTorque(TargetTorque);
                }
                if (CurrentTimerSetting == TimerValueEnum.UpTorque)
                {
                    // The limit comes from OptionsManagement.MaxTorque. With a maximum of 40, 39.4
                    // becomes 39.9, then 39.9 is not below 39.5, so it is set to exactly 40.
                    if (TargetTorque < (OptionsManagement.GetInstance.MaxTorque - 0.5))
                    {
                        TargetTorque += 0.5;
                    }
                    else
                    {
                        TargetTorque = OptionsManagement.GetInstance.MaxTorque;
                    }

                    SetTorque(TargetTorque);
                }
                if (CurrentTimerSetting == TimerValueEnum.DownRPM)
                {
                    // Steps down by 1 with a floor of 2: 3 becomes 2, and 2 stays 2 because 2 is
                    // not above 2.
                    if (TargetRPM > 2)
                    {
                        TargetRPM -= 1;
                    }
                    else
                    {
                        TargetRPM = 2;
                    }
                    SetRev(TargetRPM);
                }
                if (CurrentTimerSetting == TimerValueEnum.UpRPM)
                {
                    // Steps up by 1 to at most 140: 139 becomes 140, and further ticks keep it at
                    // 140.
                    if (TargetRPM < 140)
                    {
                        TargetRPM += 1;
                    }
                    else
                    {
                        TargetRPM = 140;
                    }
                    SetRev(TargetRPM);
                }
            }
        }
        #endregion

        #region Speical Operations
        public void Reset()
        {
        }
        public void UpdateInit()
        {
        }


        #endregion

        #region Connection Management
        /// <summary>
        /// Re-entry guard for TryConnect; a call made while another attempt runs returns false at
        /// once instead of waiting.
        /// </summary>
        private bool InTryConnect = false;
        /// <summary>
        /// Try to connect to the HBS via the serial port
        /// </summary>
        /// <returns>True if connected - otherwise false</returns>
        public bool TryConnect()
        {
            lock (this)
            {
                // Hooks the reconnect handler GetInstance_ConnectionChanged to MSRInterface once,
                // before the first connect attempt.
                if (FirstConnect)
                {
                    FirstConnect = false;
                    MSRInterface.GetInstance.ConnectionChanged += GetInstance_ConnectionChanged;
                }
            }
            XDOP.Core.Description.DescriptionCache.GetInstance.UseCache = true;
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "TRY REAL HBS");

            lock (this)
            {
                // The check and the set happen together under lock(this), so only one caller can
                // pass; every exit path below resets the flag to false.
                if (InTryConnect)
                {
                    return false;
                }
                InTryConnect = true;
            }

            try
            {
                try
                {
                    bool wasConnected = false;
                    lock (this)
                    {
                        // Any existing device is torn down first: Abort tells the worker to stop,
                        // and the old device object is disposed and dropped under the lock.
                        if (MyDevice != null)
                        {
                            Abort = true;
                            MyDevice.DisposeDevice();
                            MyDevice = null;
                            wasConnected = true;
                        }
                    }
                    // The 200 ms pause happens only when an old device was disposed; a first
                    // connect skips it.
                    if (wasConnected)
                    {
                        Thread.Sleep(200);
                    }
                    
                    if (MyDoThingsTask != null)
                    {
                        try
                        {
                            // Waits at most 2 s for the old worker. A timeout or a task exception
                            // is ignored, and the connect goes on either way.
                            MyDoThingsTask.Wait(2000);
                        }
                        catch(Exception)
                        {

                        }
                    }
                    MyBasicControl = null;

                    // Subscribers get a disconnected event before every new attempt, even when a
                    // live connection is being replaced.
                    if (ConnectionChanged != null)
                    {
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                    }
                }
                catch (Exception)
                {

                }
            
                lock(this)
                {
                    // A new device object is made for every attempt; an earlier one was disposed
                    // above or never existed.
                    MyDevice = new MCU6Treadmill_1();
                }
                
                bool isConnected = false;

                ProtocolOptions defaultOptions = new ProtocolOptions();
                // Only the first transport returned for PortToConnect at 115200 baud is used,
                // because the loop breaks after it. An empty list leaves isConnected false, and an
                // exception from Connect goes to the outer catch.
                foreach (ITransport XDOPCom in SerialTransport.getIXDOPComs(new SerialTransportParameter(PortToConnect, 115200u)))
                {
                    MyDevice.Connect(XDOPCom, defaultOptions);
                    isConnected = true;
                    break;
                }

                if (!isConnected)
                {
                    // With no transport found, the device is dropped, disconnect is reported and
                    // the guard is released before returning false.
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no hbs found 1");
                    lock (this)
                    {
                        MyDevice = null;
                    }
                    if (ConnectionChanged != null)
                    {
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                    }
                    InTryConnect = false;
                    return false;
                }

                // Keeps the service whose type matches the basic-control service type; if several
                // match, the last one in the list is kept.
                foreach (IServiceObjectV4 s in MyDevice.Services)
                {
                    if (s.ServiceType == BasicControlService.CodeGeneratorServiceType)
                    {
                        MyBasicControl = (XDOP.schemas_galdevia_org.service.ISBasicControlService)s;
                    }
                }
                // Each subscription is followed by a direct call with the current value, so the
                // local properties start in step with the device instead of waiting for its first
                // change event.
                MyBasicControl.ActualCadenceChanged += MyBasicControl_ActualCadenceChanged;
                MyBasicControl_ActualCadenceChanged(MyBasicControl.ActualCadence);

                MyBasicControl.TargetPowerChanged += MyBasicControl_TargetPowerChanged;
                MyBasicControl_TargetPowerChanged(MyBasicControl.TargetPower);


                MyBasicControl.ActualTorqueChanged += MyBasicControl_ActualTorqueChanged;
                MyBasicControl_ActualTorqueChanged(MyBasicControl.ActualTorque);

                MyBasicControl.TargetTorqueChanged += MyBasicControl_TargetTorqueChanged;
                MyBasicControl_TargetTorqueChanged(MyBasicControl.TargetTorque);

                MyBasicControl.ActualPowerChanged += MyBasicControl_ActualPowerChanged;
                MyBasicControl_ActualPowerChanged(MyBasicControl.ActualPower);

                // Control is requested and the event mask is set before StartDoThings. Commands
                // queued earlier, even while offline, stay in MyActions and are sent once the new
                // worker starts.
                MyBasicControl.RequestControl("");
                MyBasicControl.SetEventMask("1011010101100111000011");
                StartDoThings();
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "start do things");

                if (ConnectionChanged != null)
                {
                    // Connected is reported only after the worker has started, so a subscriber
                    // that calls a Set method right away has its command picked up.
                    ConnectionChanged(this, new ConnectionChangedEventArgs(true));
                }
            }
            catch (Exception E)
            {
                // Failure path for any exception during the attempt. It disposes the device and
                // ignores errors while doing so, clears the device and the service, reports
                // disconnect, releases the guard and returns false.
                try
                {
                    lock (this)
                    {
                        if (this.MyControlPowerSet != null)
                        {
                            MyDevice.DisposeDevice();
                        }
                    }
                }
                catch (Exception Ei)
                {

                }
                lock(this)
                {
                    MyDevice = null;
                    MyBasicControl = null;
                }
                if (ConnectionChanged != null)
                {
                    ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                }
                InTryConnect = false;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no hbs END");
                return false;
            }
            InTryConnect = false;
            // A successful connect clears E154. After that, GetInstance_ConnectionChanged will not
            // start another reconnect until E154 is raised again by a failed device call.
            if (ErrorManagement.GetInstance.IsErrorActive(ErrorManagement.RunningMachineError.E154))
            {
                ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E154);
            }
            return true;
        }

        private void MyBasicControl_ActualPowerChanged(int newValue)
        {
            // The device reports power as an int; it is wrapped in a new PowerValue so the stored
            // reference changes on every update.
            ActualPower = new PowerValue(newValue);
            if (ActualPowerChanged != null)
            {
                ActualPowerChanged(this, new PowerValueEventArgs(ActualPower));
            }
        }

        private void MyBasicControl_TargetTorqueChanged(double newValue)
        {
            // Goes through the property setter, so TargetTorqueChanged fires for changes made on
            // the device side.
            TargetTorque = newValue;
        }

        private void MyBasicControl_ActualTorqueChanged(double newValue)
        {
            // Goes through the property setter, which raises ActualTorqueChanged.
            ActualTorque = newValue;
        }

        private void MyBasicControl_TargetPowerChanged(int newValue)
        {
        }

        private void MyBasicControl_ActualCadenceChanged(int newValue)
        {
            // The device reports cadence as an int, which is stored as the double ActualRPM.
            ActualRPM = newValue;
            if (ActualRPMChanged != null)
            {
                ActualRPMChanged(this, ActualRPM);
            }
        }

        private void GetInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // Reacts only to a connected event and only while E154 is active. TryConnect runs on
            // the thread pool so this handler returns at once, and InTryConnect turns an
            // overlapping attempt into an immediate false.
            if(e.IsConnected)
            {
                if(ErrorManagement.GetInstance.IsErrorActive(ErrorManagement.RunningMachineError.E154))
                {
                    Task.Run(() =>
                    {
                        TryConnect();
                    });
                }
            }
        }


        /// <summary>
        /// Probes one port for a device of the given type and returns a UDPDevice for it, or null.
        /// The body awaits nothing, so it runs to completion on the caller's thread and returns an
        /// already finished task. It returns null on cancel, on no device, on no basic-control
        /// service, on a Variant other than 4 and on any exception.
        /// </summary>
        internal static async Task<MSR.Remote.UDPBroadcast.UDPDevice> SearchPort(string port, System.Threading.CancellationToken tk)
        {
            MSR.Remote.UDPBroadcast.UDPDevice found = null;
            List<ITransport> transports = new List<ITransport>();

            if (tk.IsCancellationRequested)
            {
                return found;
            }
            transports.Clear();
            try
            {
                // Takes element 0 of the transport list at 115200 baud; an empty list throws, and
                // the outer catch turns that into a null result.
                transports.Add(SerialTransport.getIXDOPComs(new SerialTransportParameter(port, 115200u))[0]);
                IDevices devices = DeviceFinder.GetInstance.FindByType(new System.Uri("urn:schemas-galdevia-org:device:MCU6Treadmill:1"), transports, new ProtocolOptions());
                // Checked again after FindByType, so a cancel during the device lookup still
                // disposes any devices found and closes the transport before returning.
                if (tk.IsCancellationRequested)
                {
                    try
                    {
                        foreach (IDevice device in devices)
                        {
                            device.Dispose();
                        }
                        if (transports.Count > 0)
                            transports[0].Close();
                    }
                    catch (Exception)
                    {

                    }
                    return found;
                }

                // Only the first device found is queried; the Dictionary R receives the action's
                // output values.
                if (devices != null && devices.Count > 0)
                {
                    Dictionary<string, object> R = new Dictionary<string, object>();
                    IDevice dev = devices.First();
                    try
                    {
                        string FirmwareVersion = "";
                        IService usedservice = null;
                        foreach (XDOP.Level2.Service s in dev.Services)
                        {
                            if (s.ServiceTypeIdentifier == BasicControlService.CodeGeneratorServiceType)
                            {
                                usedservice = s;
                            }
                        }
                        // A device without the basic-control service is disposed and skipped, and
                        // null is returned.
                        if(usedservice == null)
                        {
                            dev.Dispose();
                            transports[0].Close();
                            return found;
                        }
                        usedservice.InvokeAction("GetDeviceInformation", new Dictionary<string, object>(), ref R);
                        // Reads FirmwareVersion, SerialNumber and Variant from R. A missing key or
                        // a value of the wrong type throws into the inner catch, which disposes
                        // the device and leaves the result null.
                        FirmwareVersion = (string)R["FirmwareVersion"];

                        string sn = (string)R["SerialNumber"];
                        // Only Variant 4 produces a result. Its connection string is the port name
                        // followed by " 115200", for example "COM7 115200". Devices with any other
                        // variant are still disposed and closed below.
                        if((int)R["Variant"] == 4)
                        found = new MSR.Remote.UDPBroadcast.UDPDevice(port + " 115200", false, "coscom Bicycle", sn, FirmwareVersion,
                                "",
                                 "-", MSR.Remote.UDPBroadcast.UDPDevice.Type.CoscomV4_Bicycle, false);
                        dev.Dispose();
                        transports[0].Close();
                    }
                    catch (Exception)
                    {
                        try
                        {
                            if (dev != null)
                            {
                                dev.Dispose();
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            catch (Exception EX)
            {

            }
            finally
            {
                // Runs on every path and closes each transport, including one that was already
                // closed above.
                foreach (ITransport trans in transports)
                {
                    trans.Close();
                }
            }
            return found;
        }

        /// <summary>
        /// Holds one token source per port currently being probed; each is added just before its
        /// probe and removed by RemoveSearch after it. Access goes through LockSearch.
        /// </summary>
        private static List<System.Threading.CancellationTokenSource> cancellationTokens = new List<System.Threading.CancellationTokenSource>();

        /// <summary>
        /// Removes the given source from the list under LockSearch; a source that is not in the
        /// list is ignored, and any exception is swallowed.
        /// </summary>
        private static void RemoveSearch(System.Threading.CancellationTokenSource tk)
        {
            lock (LockSearch)
            {
                try
                {
                    if (cancellationTokens.Contains(tk))
                    {
                        cancellationTokens.Remove(tk);
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        public static object LockSearch = new object();
        public static bool IsSearching = false;
        /// <summary>
        /// Skips ports in use by other adapters, then probes the remaining ports one after another,
        /// each with its own cancellation token, and adds every device found to the UDP broadcast
        /// list. IsSearching makes a call that arrives during a search return at once.
        /// </summary>
        public static async Task DoSearch()
        {
            if (IsSearching)
            {
                return;
            }



            IsSearching = true;
            lock (LockSearch)
            {
                // Any sources left over from an earlier search are dropped before new ones are
                // added.
                cancellationTokens.Clear();
            }
            // These lookups collect the names of ports already held by the NFC reader, the NRF
            // adapter and both BLED112 instances, so the loop below can skip them.
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();
            string twn4port = MCU_VI.Logic.Communication.NFC.TWN4Basic.GetTWNPortName(0);
            string NRF_Port = MCU_VI.Logic.HeartRate.NRF.NRF_BLE_API.GetPort();
            SerialPort BLEport = MCU_VI.Logic.HeartRate.BLED112.BLED112_API.GetPort(MCU_VI.Logic.HeartRate.BLED112.BLED112_API.InstanceType.Sensor);
            SerialPort BLEportFTMS = MCU_VI.Logic.HeartRate.BLED112.BLED112_API.GetPort(MCU_VI.Logic.HeartRate.BLED112.BLED112_API.InstanceType.FTMSMaster);


            // Bluetooth ports are skipped, as are ports used by the NFC reader, the NRF adapter
            // and both BLED112 instances. These are matched by exact port name.
            foreach (string port in ports)
            {
                if (NativeMethods.IsBluetoothPort(port))
                {
                    continue;
                }
                if (twn4port != null && twn4port != "")
                {
                    if (port == twn4port)
                    {
                        continue;
                    }
                }
                if (NRF_Port != null && NRF_Port != "")
                {
                    if (port == NRF_Port)
                    {
                        continue;
                    }
                }

                if (BLEport != null && BLEport.PortName != "")
                {
                    string BPort = BLEport.PortName;
                    if (BPort != null && port == BPort)
                    {
                        continue;
                    }

                }
                if (BLEportFTMS != null && BLEportFTMS.PortName != "")
                {
                    string BPortFTMS = BLEportFTMS.PortName;
                    if (BPortFTMS != null && port == BPortFTMS)
                    {
                        continue;
                    }
                }

                // A new source is made for each port and registered under LockSearch, so it is in
                // the shared list while that port is probed.
                System.Threading.CancellationTokenSource tk = new System.Threading.CancellationTokenSource();
                lock (LockSearch)
                {
                    cancellationTokens.Add(tk);
                }
                // SearchPort finishes before the next port is tried, so ports are probed one at a
                // time, never in parallel.
                MSR.Remote.UDPBroadcast.UDPDevice found = await SearchPort(port, tk.Token);
                if (found != null)
                {
                    MSR.Remote.UDPBroadcast.Instance.AddUDPDevice(found);
                }
                RemoveSearch(tk);
            }
            // Cleared once every port has been handled, which lets a later DoSearch call run.
            IsSearching = false;
        }
        public bool IncompatibelHBSVersion 
        {
            get
            {
                // Returns the value held in InvalidHBSVersionFound.
                return InvalidHBSVersionFound;
            }
        }

        #endregion
        #region Control

        /// <summary>
        /// Action of XDOP Things
        /// </summary>
        public enum XDOPActionEnum
        {
            /// <summary>
            /// Each value maps to one Do method in DoThings: SETPOWER to DoSetPower, SETTORQUE to
            /// DoSetTorque, SETREV to DoSetRev.
            /// </summary>
            SETPOWER,
            SETTORQUE,
            SETREV
        }

        /// <summary>
        /// Set the Power Goal
        /// </summary>
        /// <param name="target">The Target Power with unit</param>
        public void SetPower(PowerValue target)
        {
            // The local target and mode change at once, with their events, while the device call
            // happens later on the worker. Pulse wakes a waiting DoThings before its 100 ms
            // timeout, and the method returns without waiting for the device.
            TargetPower = target;
            CurrentControlMode = HBSControlMode.Power;
            lock (MyActions)
            {
                MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETPOWER, new object[] { target }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Set the Torque Goal
        /// </summary>
        /// <param name="torque">The Torque</param>
        public void SetTorque(double torque)
        {
            // Same flow as SetPower: the local torque and the Torque mode change now, and the
            // device command is queued for the worker.
            TargetTorque = torque;
            CurrentControlMode = HBSControlMode.Torque;
            lock (MyActions)
            {
                MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETTORQUE, new object[] { torque }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Do Set Power
        /// </summary>
        /// <param name="watts"></param>
        public void DoSetPower(PowerValue watts)
        {
            // Runs on the worker thread. Power is converted to watts and cut to an int, so 152.7 W
            // is sent as 152. Both error branches log and raise E154 without rethrowing, so the
            // worker loop keeps going.
            try
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set Power: " + watts.GetValue(PowerValue.PowerUnitEnum.W).ToString("N2") + " W");
                this.MyBasicControl.SetPower((int)watts.GetValue(PowerValue.PowerUnitEnum.W));
            }
            catch (XDOPException xdope)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Power (" + xdope.Message + ") failed: " + xdope.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
            catch(Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Power (" + e.Message + ") failed: " + e.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
        }

        /// <summary>
        /// Do Set Torque
        /// </summary>
        /// <param name="torque"></param>
        public void DoSetTorque(double torque)
        {
            // Runs on the worker thread and passes the torque to the device as a double,
            // unchanged. Errors are logged and raise E154 without being rethrown.
            try
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set Torque: " + torque.ToString("N2") + " Nm");
                this.MyBasicControl.SetTorque(torque);
            }
            catch (XDOPException xdope)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Torque (" + xdope.Message + ") failed: " + xdope.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Torque (" + e.Message + ") failed: " + e.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
        }


        /// <summary>
        /// Reset the failsafe of the device
        /// </summary>
        public void ResetFailafe()
        {
            // Does nothing while offline. Any exception from the device call raises E154 with an
            // empty detail string.
            try
            {
                if (MyBasicControl != null)
                {
                    this.MyBasicControl.ResetFailsafe();
                }
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "");
            }
        }

        /// <summary>
        /// Set the Rev Goal
        /// </summary>
        /// <param name="rev"></param>
        public void SetRev(double rev)
        {
            // Unlike SetPower, the target and the mode are updated inside the MyActions lock, so
            // TargetRPMChanged and CurrentControlModeChanged handlers run while the queue lock is
            // held.
            lock (MyActions)
            {
                TargetRPM = rev;
                CurrentControlMode = HBSControlMode.Iso;
                MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETREV, new object[] { rev }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Do Set Rev
        /// </summary>
        /// <param name="rev"></param>
        private void DoSetRev(double rev)
        {
            // Cadence is cut to an int, so 85.9 rpm is sent as 85. TargetRPM is assigned again
            // only after the call succeeds, which raises TargetRPMChanged a second time.
            try
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set Rev: " + rev.ToString() + " rpm");
                this.MyBasicControl.SetCadence((int)rev);
                TargetRPM = rev;
            }
            catch (XDOPException xdope)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Rev (" + xdope.Message + ") failed: " + xdope.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Rev (" + e.Message + ") failed: " + e.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
        }
        #endregion
        #region Miscellaneous


        /// <summary>
        /// Read the Firmware Version
        /// </summary>
        /// <returns>The Firmware version</returns>
        public string GetFirmwareVersion()
        {
            // GetDeviceInformation fills four values by ref, and only the firmware string is
            // returned. On any exception, E154 is raised and an empty string is returned.
            try
            {
                string FriendlyName = "";
                byte R_FirmwareVersionMajor = 0;
                string R_SerialNumber = "";
                string R_FirmwareVersion = "";
                this.MyBasicControl.GetDeviceInformation(ref FriendlyName, ref R_FirmwareVersionMajor, ref R_SerialNumber, ref R_FirmwareVersion);
                return R_FirmwareVersion;
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "");
            }
            return "";
        }
        /// <summary>
        /// Update data to socket
        /// </summary>
        /// <param name="update"></param>
        public void UpdateData(byte[] update)
        {

        }

        /// <summary>
        /// Finish the UpdateProcess
        /// </summary>
        public void UpdateEnd()
        {

        }

        /// <summary>
        /// Disconnect the device and stop the XDOP worker
        /// </summary>
        public void DisposeDevice()
        {
            // Abort is set first so the worker stops taking actions. The device is disposed and
            // disconnect is reported only when one exists, then the method waits up to 2 s for the
            // worker and drops the service.
            Abort = true;
            if (MyDevice != null)
            {
                MyDevice.DisposeDevice();
                MyDevice = null;
                if (ConnectionChanged != null)
                {
                    ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                }
            }
            if (MyDoThingsTask != null)
            {
                try
                {
                    MyDoThingsTask.Wait(2000);
                }
                catch (Exception)
                {

                }
            }
            MyBasicControl = null;
        }

        /// <summary>
        /// Dispose the HBS Control
        /// </summary>
        public void Dispose()
        {
            // Only the change timer is released here; closing the device connection is done by
            // DisposeDevice.
            if (ChangeTimer != null)
            {
                try
                {
                    this.ChangeTimer.Dispose();
                }
                catch (Exception Ex)
                {
                    
                }
            }
        }

        internal void Beep()
        {
            // Does nothing while offline. The value 100 is passed to the device's Beep as a byte,
            // and any failure raises E154.
            if (MyBasicControl != null)
            {
                try
                {
                    this.MyBasicControl.Beep((byte)100);
                }
                catch (Exception Ed)
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "");
                }
            }
        }
        #endregion
        #endregion
        #region XDOPThings
        /// <summary>
        /// Start The XDOP ThingsDo
        /// </summary>
        private void StartDoThings()
        {
            // Abort is reset before the task starts, or a flag left from an earlier teardown would
            // end the new loop at once. The new task replaces the reference that TryConnect and
            // DisposeDevice wait on.
            Abort = false;
            MyDoThingsTask = Task.Run(() =>
            {
                DoThings();
            });
        }

        /// <summary>
        /// This method performs all Things of the XDOP api
        /// calls.
        /// </summary>
        private void DoThings()
        {
            // Consumer side of MyActions. Each pass takes at most one action under the lock. When
            // the queue is empty it waits up to 100 ms or until a Pulse, then checks Abort again.
            while (!Abort)
            {
                XDOPAction Action = new XDOPAction();
                bool doPart = false;
                lock (MyActions)
                {
                    
                    if (MyActions.Count > 0)
                    {
                        Action = MyActions.Dequeue();
                        doPart = true;
                    }
                    else
                    {
                        Monitor.Wait(MyActions, 100);
                    }
                }
                // The device call happens outside the queue lock, so Set callers are not blocked
                // during serial I/O. An action dequeued while MyBasicControl is null is dropped,
                // not put back.
                if (doPart)
                {
                    if (MyBasicControl != null)
                    {
                        try
                        {
                            switch (Action.Action)
                            {
                                case XDOPActionEnum.SETPOWER:
                                    DoSetPower((PowerValue)Action.Parameter[0]);
                                    break;
                                case XDOPActionEnum.SETTORQUE:
                                    DoSetTorque((double)Action.Parameter[0]);
                                    break;
                                case XDOPActionEnum.SETREV:
                                    DoSetRev((double)Action.Parameter[0]);
                                    break;

                            }
                        }
                        catch (Exception E)
                        {
                            // Catches exceptions the Do methods do not handle themselves, such as
                            // a failed parameter cast, so one bad action does not end the worker
                            // loop.
                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error Do Things: " + E.Message);
                            ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
