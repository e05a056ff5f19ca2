/*
 * Exposes a bicycle HBS unit that is controlled remotely through a parameter-control service, and
 * provides a byte transport for the XDOP protocol over an internal control service. HBSRemote is a
 * lazily created singleton: SetParaControlService caches the service's target values, subscribes
 * to its change events and starts a background loop, and ClearService detaches the handlers and
 * marks the unit offline. Queries and commands are forwarded to the attached service when one is
 * set; most return defaults or do nothing while offline. Service events update cached targets and
 * are re-raised as IHBSInterface events with this object as sender. HBSTransport buffers received
 * bytes and hands them out in one batch per Receive call.
 */
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XDOP.schemas_galdevia_org.service;

namespace MCU_VI.Logic.Control.Bicycle
{
    /// <summary>
    /// HBSRemote transprts the commands via CoscomService to the PC6
    /// Befehle werden an den CoscomService weitergereicht
    /// </summary>
    class HBSRemote : IHBSInterface
    {
        /// <summary>
        /// Single shared instance, created on first access to GetInstance and kept for the life of
        /// the process.
        /// </summary>
        private static HBSRemote Instance = null;
        private static object LockGetInstance = new object();
        public static HBSRemote GetInstance
        {
            get
            {
                // The lock makes concurrent first callers share one instance; the null check
                // inside it means the constructor runs at most once.
                lock (LockGetInstance)
                {
                    if (Instance == null)
                        Instance = new HBSRemote();
                }

                return Instance;
            }
        }
        private HBSRemote()
        {

        }

        /// <summary>
        /// Detaches the handlers added in SetParaControlService and drops the service, after which
        /// IsOnline and TryConnect return false.
        /// </summary>
        public void ClearService()
        {
            try
            {
                if (MyParaControl != null)
                {
                    // Removal works with new delegate instances because delegates compare equal
                    // when they have the same target and method.
                    MyParaControl.HBS_ActualPowerChanged -= new OnChangeMCU6coscomV4ParaControlServiceHBS_ActualPower(Service_HBS_ActualPowerChanged);
                    MyParaControl.HBS_ActualRPMChanged -= new OnChangeMCU6coscomV4ParaControlServiceHBS_ActualRPM(Service_HBS_ActualRPMChanged);
                    MyParaControl.HBS_ActualTorqueChanged -= new OnChangeMCU6coscomV4ParaControlServiceHBS_ActualTorque(Service_HBS_ActualTorqueChanged);
                    MyParaControl.HBS_CurrentControlModeChanged -= new OnChangeMCU6coscomV4ParaControlServiceHBS_CurrentControlMode(Service_HBS_CurrentControlModeChanged);

                    MyParaControl.HBS_IncompatibleHBSVersionChanged -= new OnChangeMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion(Service_HBS_IncompatibleHBSVersionChanged);
                    MyParaControl.HBS_TargetPowerChanged -= new OnChangeMCU6coscomV4ParaControlServiceHBS_TargetPower(Service_HBS_TargetPowerChanged);
                    MyParaControl.HBS_TargetRPMChanged -= new OnChangeMCU6coscomV4ParaControlServiceHBS_TargetRPM(Service_HBS_TargetRPMChanged);
                    MyParaControl.HBS_TargetTorqueChanged -= new OnChangeMCU6coscomV4ParaControlServiceHBS_TargetTorque(Service_HBS_TargetTorqueChanged);



                }
            }
            catch (Exception)
            {

            }

            // Runs even if an unsubscribe threw, so the unit always ends up offline.
            MyParaControl = null;
        }

        /// <summary>
        /// The service must not be null, since its targets are read before anything is stored.
        /// Handlers on a previously set service stay attached here, so ClearService has to run
        /// first when switching services.
        /// </summary>
        public void SetParaControlService(XDOP.schemas_galdevia_org.service.IMCU6coscomV4ParaControlService service, string serial)
        {
            MySerial = serial;
            // Targets are read once here and then kept current only by the Target*Changed
            // handlers.
            MyTargetTorque = service.HBS_TargetTorque;
            MyTargetPower = new PowerValue(service.HBS_TargetPower);
            MyTargetRPM = service.HBS_TargetRPM;
            // The service is stored before the handlers are attached, so an event arriving right
            // away finds it already set.
            MyParaControl = service;

            service.HBS_ActualPowerChanged += new OnChangeMCU6coscomV4ParaControlServiceHBS_ActualPower(Service_HBS_ActualPowerChanged);
            service.HBS_ActualRPMChanged += new OnChangeMCU6coscomV4ParaControlServiceHBS_ActualRPM(Service_HBS_ActualRPMChanged);
            service.HBS_ActualTorqueChanged += new OnChangeMCU6coscomV4ParaControlServiceHBS_ActualTorque(Service_HBS_ActualTorqueChanged);
            service.HBS_CurrentControlModeChanged += new OnChangeMCU6coscomV4ParaControlServiceHBS_CurrentControlMode(Service_HBS_CurrentControlModeChanged);



            service.HBS_IncompatibleHBSVersionChanged += new OnChangeMCU6coscomV4ParaControlServiceHBS_IncompatibleHBSVersion(Service_HBS_IncompatibleHBSVersionChanged);
            service.HBS_TargetPowerChanged += new OnChangeMCU6coscomV4ParaControlServiceHBS_TargetPower(Service_HBS_TargetPowerChanged);
            service.HBS_TargetRPMChanged += new OnChangeMCU6coscomV4ParaControlServiceHBS_TargetRPM(Service_HBS_TargetRPMChanged);
            service.HBS_TargetTorqueChanged += new OnChangeMCU6coscomV4ParaControlServiceHBS_TargetTorque(Service_HBS_TargetTorqueChanged);


            // Restarts the background loop, waiting up to 2 s for any earlier loop first.
            StartDoThings();
        }

        /// <summary>
        /// Stops the loop without waiting and keeps its task in MyStoppedTask, so a later
        /// StartDoThings can still wait on it. The service and its handlers stay attached.
        /// </summary>
        public void Dispose()
        {
            Abort = true;
            MyStoppedTask = MyDoThingsTask;
            MyDoThingsTask = null;
        }

        /// <summary>
        /// Signals a previous loop to stop, gives it up to 2 s to finish and ignores any fault it
        /// ended with. Abort is then reset so the new loop runs.
        /// </summary>
        private void StartDoThings()
        {
            // Takes the running loop, or else the one Dispose stopped, so that it can be waited on
            // either way.
            Task previousTask = MyDoThingsTask ?? MyStoppedTask;
            // The old loop sees Abort at its next check, which is at most about 100 ms later while
            // the queue is empty.
            Abort = true;
            if (previousTask != null)
            {
                try
                {
                    // A loop still busy after 2 s is left running and the new one starts anyway.
                    previousTask.Wait(2000);
                }
                catch (Exception)
                {

                }
            }
            MyStoppedTask = null;
            Abort = false;
            MyDoThingsTask = Task.Run(() => { DoActionCommunication(); });
        }
        /// <summary>
        /// Shared stop flag. It is read by the loop task and written by StartDoThings and Dispose.
        /// </summary>
        bool Abort = false;
        Task MyDoThingsTask;
        Task MyStoppedTask;

        /// <summary>
        /// describes the possible action
        /// </summary>
        public enum XDOPActionEnum
        {
            NONE,
        }
        /// <summary>
        /// A queued request: the action kind plus its arguments, which may be null.
        /// </summary>
        public struct XDOPAction
        {
            public XDOPActionEnum Action;

            public XDOPAction(XDOPActionEnum action, object[] parameter)
            {
                Action = action;
                Parameter = parameter;
            }

            public object[] Parameter;
        }

        /// <summary>
        /// FIFO queue of pending actions. It also serves as the monitor the loop waits on, and
        /// every access locks on it.
        /// </summary>
        List<XDOPAction> MyActions = new List<XDOPAction>();

        double MyTargetTorque;
        PowerValue MyTargetPower = new PowerValue(0);
        double MyTargetRPM;

        string MySerial = "";

        /// <summary>
        /// Takes queued actions one at a time from the front of MyActions until Abort is set.
        /// </summary>
        private void DoActionCommunication()
        {
            while (!Abort)
            {
                XDOPAction Action = new XDOPAction(XDOPActionEnum.NONE, null);
                bool ActionFound = false;

                lock (MyActions)
                {
                    if (MyActions.Count > 0)
                    {
                        // The first element is taken and removed inside the same lock, so each
                        // action is handled once.
                        Action = MyActions[0];
                        MyActions.RemoveAt(0);
                        ActionFound = true;
                    }
                    else
                        System.Threading.Monitor.Wait(MyActions, 100);
                }
                // Nothing happens with a dequeued action while no service is attached.
                if (ActionFound && MyParaControl != null)
                {
                    try
                    {
                    }
                    catch (Exception ex)
                    {
                        // Errors raised during shutdown are not reported, so stopping the loop
                        // does not produce an E160 connection error.
                        if (!Abort)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error Do Things: " + ex.Message);
                            ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160);
                        }

                    }
                }
            }
        }

        IMCU6coscomV4ParaControlService MyParaControl;

        // Service von CoscomService ByDefinition
        private void Service_HBS_TargetTorqueChanged(double newValue)
        {
            // Updates the cache first, so subscribers that read TargetTorque inside the event see
            // the new value.
            MyTargetTorque = newValue;
            if (TargetTorqueChanged != null)
                TargetTorqueChanged(this, newValue);
        }
        private void Service_HBS_TargetRPMChanged(ushort rpm)
        {
            // The ushort from the service is widened to double for storage and for the event.
            MyTargetRPM = rpm;
            if (TargetRPMChanged != null)
                TargetRPMChanged(this, rpm);
        }
        private void Service_HBS_TargetPowerChanged(double newValue)
        {
            // Wraps the raw service value in a new PowerValue, which is both cached and sent to
            // subscribers.
            MyTargetPower = new PowerValue(newValue);
            if (TargetPowerChanged != null)
                TargetPowerChanged(this, new PowerValueEventArgs(MyTargetPower));
        }

        private void Service_HBS_IncompatibleHBSVersionChanged(bool newvalue)
        {

        }

        private void Service_HBS_CurrentControlModeChanged(byte mode)
        {
            // The raw byte is cast straight to HBSControlMode without a range check, so a byte
            // with no matching member is passed on as that numeric value.
            if (CurrentControlModeChanged != null)
                CurrentControlModeChanged(this, new ControlModeChangedEventArgs((HBSControlMode)mode));
        }
        /// <summary>
        /// Actual values are not cached; subscribers get the value and the getters read it from the
        /// service again.
        /// </summary>
        private void Service_HBS_ActualTorqueChanged(double torque)
        {
            if (ActualTorqueChanged != null)
                ActualTorqueChanged(this, torque);
        }
        private void Service_HBS_ActualRPMChanged(ushort rpm)
        {
            if (ActualRPMChanged != null)
                ActualRPMChanged(this, rpm);
        }
        private void Service_HBS_ActualPowerChanged(double power)
        {
            if (ActualPowerChanged != null)
                ActualPowerChanged(this, new PowerValueEventArgs(new PowerValue(power)));
        }
        /// <summary>
        /// Online simply means a service is attached. No contact with the remote side is made.
        /// </summary>
        public bool IsOnline
        {
            get { return MyParaControl != null; }
        }


        public bool IncompatibelHBSVersion
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        /// <summary>
        /// Read live from the service. While offline, or when the read fails, it returns Current,
        /// and a failure also records E160 with the text "HBS error".
        /// </summary>
        public HBSControlMode CurrentControlMode
        {
            get
            {
                try
                {
                    if (MyParaControl != null)
                        return (HBSControlMode)MyParaControl.HBS_CurrentControlMode;
                }
                catch
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "HBS error");
                }

                return HBSControlMode.Current;
            }
            set
            {
                try
                {
                    // The mode is sent as its byte value, the reverse of the cast used by the
                    // getter.
                    if (MyParaControl != null)
                        MyParaControl.HBS_CurrentControlMode = (byte)value;

                }
                catch
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "HBS error");
                }

            }
        }

        /// <summary>
        /// Wraps the service's raw power in a PowerValue. It returns zero while offline or after a
        /// failed read, which also records E160.
        /// </summary>
        public PowerValue ActualPower
        {
            get
            {
                try
                {
                    if (MyParaControl != null)
                        return new PowerValue(MyParaControl.HBS_ActualPower);
                }
                catch
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "HBS error");
                }

                return new PowerValue(0);
            }
            set
            {

            }
        }

        public double ActualRPM
        {
            get
            {
                try
                {
                    // The ushort RPM is widened to double. It returns 0 while offline or on error.
                    if (MyParaControl != null)
                        return MyParaControl.HBS_ActualRPM;
                }
                catch
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "HBS error");
                }

                return 0;
            }
            set
            {

            }
        }

        public double ActualTorque
        {
            get
            {
                try
                {
                    if (MyParaControl != null)
                        return MyParaControl.HBS_ActualTorque;
                }
                catch
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "HBS error");
                }

                return 0;
            }
            set
            {

            }
        }

        /// <summary>
        /// Returns the cached value, set in SetParaControlService and updated by the
        /// TargetPowerChanged handler, without asking the service.
        /// </summary>
        public PowerValue TargetPower
        {
            get
            {
                return MyTargetPower;
            }
            set
            {
            }
        }

        public double TargetRPM
        {
            get
            {
                return MyTargetRPM;
            }
            set
            {
            }
        }

        public double TargetTorque
        {
            get
            {
                return MyTargetTorque;
            }
            set
            {
            }
        }

        public event EventHandler InvalidHBSVersion;
        public event EventHandler<ControlModeChangedEventArgs> CurrentControlModeChanged;
        public event EventHandler<PowerValueEventArgs> ActualPowerChanged;
        public event EventHandler<double> ActualRPMChanged;
        public event EventHandler<double> ActualTorqueChanged;
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        public event EventHandler<PowerValueEventArgs> TargetPowerChanged;
        public event EventHandler<double> TargetRPMChanged;
        public event EventHandler<double> TargetTorqueChanged;

        /// <summary>
        /// Step commands forward to the service and swallow any failure, so callers get no feedback
        /// when a step is not applied.
        /// </summary>
        public void DecPower()
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_DecPower();

            }
            catch (Exception)
            {

            }
        }

        public void DecRPM()
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_DecRPM();

            }
            catch (Exception)
            {

            }
        }

        public void DecTorque()
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_DecTorque();

            }
            catch (Exception)
            {

            }
        }

        public void DisposeDevice()
        {
        }

        /// <summary>
        /// While offline the out values stay 0 and mode 0 is cast to HBSControlMode. On an
        /// exception both fall back to Current and 0.
        /// </summary>
        public void GetCurrentHBSMode(out HBSControlMode currentMode, out ushort param)
        {

            try
            {
                byte mode = 0;
                // param is set before the call so that it is assigned on every path through the
                // try block.
                param = 0;

                if (MyParaControl != null)
                    MyParaControl.HBS_GetCurrentHBSMode(out mode, out param);

                currentMode = (HBSControlMode)mode;

            }
            catch (Exception)
            {
                currentMode = HBSControlMode.Current;
                param = 0;
            }
        }

        /// <summary>
        /// Returns an empty string both when offline and when the call fails, so callers cannot
        /// tell the two apart.
        /// </summary>
        public string GetFirmwareVersion()
        {
            try
            {
                if (MyParaControl != null)
                    return MyParaControl.HBS_GetFirmwareVersion();
            }
            catch (Exception)
            {

            }
            return "";
        }

        public void HoldLoad()
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_HoldLoad();
            }
            catch (Exception)
            {

            }
        }

        public void IncPower()
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_IncPower();

            }
            catch (Exception)
            {

            }
        }

        public void IncRPM()
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_IncRPM();
            }
            catch (Exception)
            {

            }
        }

        public void IncTorque()
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_IncTorque();

            }
            catch (Exception)
            {

            }
        }

        public void Reset()
        {
        }

        /// <summary>
        /// The service takes the power as a plain number, so the target is converted to watts
        /// first.
        /// </summary>
        public void SetPower(PowerValue target)
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_SetPower(target.GetValue(PowerValue.PowerUnitEnum.W));

            }
            catch (Exception)
            {

            }
        }

        public void SetRev(double rev)
        {
            try
            {
                // The cast to short drops the fraction, so 1500.9 is sent as 1500.
                if (MyParaControl != null)
                    MyParaControl.HBS_SetRev((short)rev);

            }
            catch (Exception)
            {

            }
        }

        public void SetTorque(double torque)
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_SetTorque(torque);
            }
            catch (Exception)
            {

            }
        }

        public void TargetLoadControl()
        {

        }

        public string GetConnectionParameter
        {
            get
            {
                if (MyParaControl == null)
                    return "";
                return MySerial;
            }
        }

        public bool TryConnect()
        {
            return MyParaControl != null;
        }

        /// <summary>
        /// A failed chunk is rethrown, so the caller stops the firmware transfer and reports it.
        /// </summary>
        public void UpdateData(byte[] update)
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_UpdateData(update);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Like UpdateData, failures are rethrown to the caller.
        /// </summary>
        public void UpdateEnd()
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_UpdateEnd();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Failures are rethrown so that the caller can stop before sending any data.
        /// </summary>
        public void UpdateInit()
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_UpdateInit();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the step commands, a failure here records E160 with the PC6 auto-reset time
        /// instead of being silently ignored.
        /// </summary>
        internal void SetGear(byte gear)
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.HBS_SetGear(gear);
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160);
            }
        }

        /// <summary>
        /// A failure records the same auto-resetting E160 error as SetGear.
        /// </summary>
        internal void StopProfile()
        {
            try
            {
                if (MyParaControl != null)
                    MyParaControl.StopProfile();

            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160);
            }
        }
    }

    /// <summary>
    /// Transport-Layer for XDOP protocol for HBS for remote control with PC6
    /// </summary>
    class HBSTransport : XDOP.Transport.ITransport
    {
        /// <summary>
        /// Internal service that both supplies received HBS bytes through HBSRXChanged and sends
        /// outgoing messages.
        /// </summary>
        private ISInternalControl MyInternalService;

        public event EventHandler TransportClosed;

        public event EventHandler<XDOP.Transport.TransportMessageEventArgs> NewMessage;

        /// <summary>
        /// The handler is attached at construction, so bytes that arrive before the first Receive
        /// are kept in RxBuffer.
        /// </summary>
        public HBSTransport(ISInternalControl internalService)
        {
            MyInternalService = internalService;
            internalService.HBSRXChanged += new OnChangeInternalControlHBSRX(InternalService_HBSRXChanged);
        }

        XDOP.Core.DataType dt = new XDOP.Core.DataType(XDOP.Core.SimpleType.dt_binhex);

        /// <summary>
        /// Appends the bytes and pulses the buffer's monitor, which wakes a Receive blocked in
        /// Monitor.Wait.
        /// </summary>
        private void InternalService_HBSRXChanged(byte[] newValue)
        {
            lock (RxBuffer)
            {
                RxBuffer.AddRange(newValue);
                System.Threading.Monitor.Pulse(RxBuffer);
            }
        }

        public void Close()
        {
        }

        public bool IsOpen()
        {
            // Reports open whenever an internal service was given, and Open always succeeds, so
            // the transport never fails to open.
            return MyInternalService != null;
        }

        public bool Open()
        {
            return true;
        }

        /// <summary>
        /// Accumulates incoming bytes between Receive calls and also serves as the monitor shared
        /// with the RX handler.
        /// </summary>
        List<byte> RxBuffer = new List<byte>();

        /// <summary>
        /// Hands over everything buffered as one array, so message boundaries are lost. If the RX
        /// handler adds 3 and then 5 bytes before a call, one 8-byte array is returned.
        /// </summary>
        public byte[] Receive()
        {
            lock (RxBuffer)
            {
                if (RxBuffer.Count > 0)
                {
                    byte[] rdata = RxBuffer.ToArray();
                    RxBuffer.Clear();
                    return rdata;
                }
                else
                    System.Threading.Monitor.Wait(RxBuffer, 300);

                if (RxBuffer.Count > 0)
                {
                    byte[] rdata = RxBuffer.ToArray();
                    RxBuffer.Clear();
                    return rdata;
                }

                // An empty array, not null, means nothing arrived within the wait.
                return new byte[0];
            }
        }

        /// <summary>
        /// Messages are dropped silently when no internal service is set.
        /// </summary>
        public void Send(byte[] message)
        {
            if (MyInternalService != null)
                MyInternalService.SendHBS(message);
        }
    }

    /// <summary>
    /// Carries the mode reported by a control-mode change, taken from the raw service byte.
    /// </summary>
    public class ControlModeChangedEventArgs : EventArgs
    {
        public HBSControlMode NewMode;

        public ControlModeChangedEventArgs(HBSControlMode mode)
        {
            NewMode = mode;
        }
    }
}
