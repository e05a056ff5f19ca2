/*
 * Implements the device side of an XDOP remote protocol on top of DeviceCore. Incoming actions and
 * queries are dispatched by service index: 50, 1 and 10 go to the ParaControl, extended remote and
 * perturbation adapters, and 0 is decoded here and passed to abstract BasicRemoteService_* members
 * that a subclass implements; updates are routed only for 50 and 1. Each incoming message first
 * calls DoHandleResetFailsafe(false). Adapter events pass through a queue that a thread started in
 * the constructor drains, while Update_BasicRemoteService_* methods send one variable directly,
 * throttling ActualSpeed and ActualElevation with timers that StartParaControlService creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using XDOP.Device;
using XDOP.Core.Messages;
using XDOP.Core.Description;
using XDOP.Core;
using XDOP.Level1;
using MCU_VI.Logic.Communication.Protocols.Remote;
using XDOP.Transport;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.GUI.Common;
using XDOP.Core.Exception;

namespace MCU_VI.Logic.Communication.Protocols
{
    /// <summary>
    /// Subclasses supply the BasicRemoteService_* handlers, failsafe handling, Id, the
    /// request-control bookkeeping and the start and stop entry points. This base decodes and
    /// encodes the XDOP arguments around those handlers and reports every failure as an
    /// XDOPDeviceException carrying an ErrorCodes value.
    /// </summary>
    public abstract class coscomv4_IDevice : DeviceCore, ProtocolBase
    {
        /// <summary>
        /// The three service adapters are created with the instance, and all of their SendEvent
        /// events feed MySendService_SendEvent. MyParaControl is not readonly because
        /// RecreateParaControlService swaps it for a fresh instance.
        /// </summary>
        private Perturbation_Service_IDevice MyPerturbation = new Perturbation_Service_DeviceImplementation();
        private coscomParaControl_Service_DeviceImplementation MyParaControl = new coscomParaControl_Service_DeviceImplementation();
        /// <summary>
        /// Internal, so other code in the assembly can reach the extended remote adapter. Its ID
        /// and transport are set only by SetID.
        /// </summary>
        internal ExtendedRemote.ExtendedRemote_Service_DeviceImplementation MyExtendedRemote = new ExtendedRemote.ExtendedRemote_Service_DeviceImplementation();

        /// <summary>
        /// Stop streaming of events, if a speed/elevation value is not yet
        /// sent and the streaming is stopping. To prevent any 0 events remain
        /// in the control software.
        /// </summary>
        private object LockLastSpeedValueChanged = new object();
        /// <summary>
        /// The speed throttle state below is read and written only under LockLastSpeedValueChanged.
        /// LastActualSpeedValue holds the newest value seen, whether or not it was sent. The
        /// timestamp is the time of the last real send, and it starts at DateTime.MinValue, so the
        /// very first update is always sent at once.
        /// </summary>
        private double LastActualSpeedValue = 0;
        private DateTime LastActualSpeedValueTimeStamp = DateTime.MinValue;
        /// <summary>
        /// False means a throttled value is waiting for timerSendSpeedEvents. The timer callback
        /// sends only while this flag is still false, so a value that has already gone out is never
        /// sent twice.
        /// </summary>
        private bool LastActualSpeedValueSent = false;
        /// <summary>
        /// The elevation fields follow the same scheme as the speed fields, under their own lock,
        /// so speed and elevation updates never block each other.
        /// </summary>
        private object LockLastElevationValueChanged = new object();
        private double LastActualElevationValue = 0;
        private DateTime LastActualElevationValueTimeStamp = DateTime.MinValue;
        private bool LastActualElevationValueSent = false;
        /// <summary>
        /// Both timers are created disabled in StartParaControlService and are disposed and set to
        /// null in Stop. While a timer is null, throttled values are only stored and no deferred
        /// send is scheduled.
        /// </summary>
        private System.Threading.Timer timerSendSpeedEvents;
        private System.Threading.Timer timerSendElevationEvents;
        /// <summary>
        /// This thread is the single consumer of EventsToSend and is started at the end of the
        /// constructor. It is a foreground thread by default and runs until Abort becomes true.
        /// </summary>
        private System.Threading.Thread Thread_SendEvent;
        /// <summary>
        /// Stop flag for the send thread. It is public, and within this class only the
        /// application-closing handler sets it; Stop(bool) does not.
        /// </summary>
        public bool Abort = false;

        /// <summary>
        /// Called with false at the start of every incoming update, action and query message,
        /// before any routing. A message that is later rejected as an unknown index has therefore
        /// already triggered it.
        /// </summary>
        public abstract void DoHandleResetFailsafe(bool isResetAction);
        public abstract List<DateTime> LastRequestControlDecline { get; }

        public abstract void AddRequestControlDecline();
        public abstract int Id { get; }
        public abstract ProtocolManagement.AvailableExternalProtocols ExternalProtocol { get; }


        private static int countEvents = 0;
        /// <summary>
        /// Static, so it is shared by every instance. The constructor sets NumberDecimalDigits to 4
        /// on it, and that value is the digit count every r8 update is rounded to (3.14159 becomes
        /// 3.1416). It is also the culture passed to ValueToString for query results, which gives a
        /// '.' decimal separator.
        /// </summary>
        internal static System.Globalization.CultureInfo ifo = new System.Globalization.CultureInfo("en-us");
        /// <summary>
        /// Explicit implementation that forwards ProtocolBase.IsRunning to DeviceCore's IsRunning,
        /// so both views of the object report the same state.
        /// </summary>
        bool ProtocolBase.IsRunning
        {
            get
            {
                return base.IsRunning;
            }
        }

        /// <summary>
        /// Numeric codes carried in XDOPErrorCode. This class raises only two of them:
        /// InternalError for any non-XDOP exception during an action or query, and InvalidParameter
        /// for a wrong argument count or an unknown index.
        /// </summary>
        public enum ErrorCodes : int
        {
            InternalError = 111,
            PreventedByExistingError = 112,
            NotSupported = 999,
            NotAllowed = 133,
            ElevationSystemNotReferenced = 134,
            InvalidParameter = 123,
        }

        /// <summary>
        /// Pass-through to the current ParaControl adapter. After RecreateParaControlService it
        /// reads from the new instance.
        /// </summary>
        public QuickStopsAndEStop PC6QuickStopsAndEStop
        {
            get
            {
                return MyParaControl.PC6QuickStopAndEStoppValues;
            }

        }

        /// <summary>
        /// Wires every handler before the send thread starts: the application-closing handler, the
        /// transport's message event, and the adapters' send, status and init events. The same
        /// transport object is handed to DeviceCore through base(param).
        /// </summary>
        public coscomv4_IDevice(ITransport param)
            : base(param)
        {
            // AppIsClosing is the only path in this class that sets Abort and so ends the send
            // thread. Because the event is static, the subscription keeps this instance reachable.
            GuiHelper.AppIsClosing += new System.EventHandler(GuiHelper_AppIsClosing);
            param.NewMessage += new EventHandler<TransportMessageEventArgs>(Transport_NewMessage);
            //"Am Device sind AT mit hoeheren Genauigkeiten (4 Ziffern) gefordert."
            ifo.NumberFormat.NumberDecimalDigits = 4;
            // Perturbation, extended remote and ParaControl events all go through
            // MySendService_SendEvent and hence through the one queue. They therefore reach the
            // client in the order they were raised.
            MyPerturbation.SendEvent += new Perturbation_Service_IDevice.SendEventMessageToClientDelegate(MySendService_SendEvent);
            MyExtendedRemote.SendEvent += new ExtendedRemote.ExtendedRemote_Service_IDevice.SendEventMessageToClientDelegate(MySendService_SendEvent);
            MyExtendedRemote.ShowUserMessageChanged += new EventHandler<ExtendedRemote.ExtendedRemote_Service_IDevice.ShowUserMessageEventArgs>(MyExtendedRemote_ShowUserMessageChanged);
            MyParaControl.SendEvent += new coscomParaControl_Service_IDevice.SendEventMessageToClientDelegate(MySendService_SendEvent);
            MyParaControl.ParaControlReadyChanged += new EventHandler<coscomParaControl_Service_IDevice.ParaControlReadyEventArgs>(MyParaControl_ParaControlReadyChanged);
            // Init events bypass the queue. MyExtendedRemote_SendInitEvent sends them on the
            // thread that raised the event.
            MyExtendedRemote.SendInitEvent += new EventHandler<ExtendedRemote.ExtendedRemote_Service_DeviceImplementation.EventArgsInitVariables>(MyExtendedRemote_SendInitEvent);
            // Started last, so every handler that can enqueue is already attached when the
            // consumer begins waiting.
            Thread_SendEvent = new Thread(new ThreadStart(SendEventsThreadMethod));
            Thread_SendEvent.Start();
        }

        private void MyExtendedRemote_SendInitEvent(object sender, ExtendedRemote.ExtendedRemote_Service_DeviceImplementation.EventArgsInitVariables e)
        {
            // Sent directly as service 1, device 0, with true for both trailing flags instead of
            // going through EventsToSend. It can therefore go out ahead of events that are still
            // waiting in the queue.
            SendEventMessageToClient(1, 0, e.UpdatedVariables, true, true);
        }

        private void MyExtendedRemote_ShowUserMessageChanged(object sender, ExtendedRemote.ExtendedRemote_Service_IDevice.ShowUserMessageEventArgs e)
        {
        }

        private void GuiHelper_AppIsClosing(object sender, EventArgs e)
        {
            // Only sets the flag. The send thread notices it on its next loop pass, which an empty
            // queue delays by at most about 500 ms.
            Abort = true;
        }

        private void MyParaControl_ParaControlReadyChanged(object sender, coscomParaControl_Service_IDevice.ParaControlReadyEventArgs e)
        {
            // Stores the adapter's readiness together with the local time it changed.
            // RecreateParaControlService later resets this pair to true and DateTime.MinValue.
            ParaControlIsReady = e.IsReady;
            ParaControlIsReadySet = DateTime.Now;
        }

        /// <summary>
        /// Starts the Paracontrol Service.
        /// </summary>
        public void StartParaControlService()
        {
            // The Timer(callback) constructor gives no due time, so neither timer fires until a
            // throttle path in an Update_* method arms it with Change(300, -1).
            timerSendSpeedEvents = new System.Threading.Timer(TimerCallbackActualSpeed);
            timerSendElevationEvents = new System.Threading.Timer(TimerCallbackActualElevation);
            MyParaControl.StartService();
        }


        /// <summary>
        /// Stops the device.
        /// </summary>
        /// <param name="stopintended">If true, this is an intended stop, not a crash.</param>
        public override void Stop(bool stopintended)
        {
            // Any exception from base.Stop is swallowed so that the adapter abort and the timer
            // disposal still run. The outer catch swallows everything else, so Stop(bool) never
            // throws.
            try
            {
                try
                {
                    base.Stop(stopintended);
                }
                catch
                {
                }
                // Signals the ParaControl adapter to stop. The send thread here keeps running,
                // because Abort is left unchanged.
                MyParaControl.Abort = true;
                // The timers are set to null after disposal so that the throttle paths in the
                // ActualSpeed and ActualElevation updates skip Change. A later
                // StartParaControlService creates new timers.
                if (timerSendElevationEvents != null)
                {
                    timerSendElevationEvents.Dispose();
                    timerSendElevationEvents = null;
                }
                if (timerSendSpeedEvents != null)
                {
                    timerSendSpeedEvents.Dispose();
                    timerSendSpeedEvents = null;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Replaces the ParaControl adapter with a new one and hooks its SendEvent and ready events
        /// to the same handlers the constructor uses. It then resets the ready flag to true with a
        /// MinValue timestamp and drops every event still queued, including events from the other
        /// two adapters.
        /// </summary>
        public void RecreateParaControlService()
        {
            MyParaControl = new coscomParaControl_Service_DeviceImplementation();
            MyParaControl.SendEvent += new coscomParaControl_Service_IDevice.SendEventMessageToClientDelegate(MySendService_SendEvent);
            MyParaControl.ParaControlReadyChanged += new EventHandler<coscomParaControl_Service_IDevice.ParaControlReadyEventArgs>(MyParaControl_ParaControlReadyChanged);
            ParaControlIsReady = true;
            ParaControlIsReadySet = DateTime.MinValue;
            // Locks on the queue itself, which is the same monitor the send thread waits on, so
            // the clear cannot interleave with a dequeue.
            lock (EventsToSend)
            {
                EventsToSend.Clear();
            }
        }


        /// <summary>
        /// True for any LegalizedState other than NotLegalized, and false while there is no
        /// adapter.
        /// </summary>
        public bool IsLegalized
        {
            get
            {
                return MyParaControl == null ? false : MyParaControl.IsLegalized != coscomParaControl_Service_DeviceImplementation.LegalizedState.NotLegalized;
            }
            // The assigned value is not read. Any assignment, true or false, sets the adapter's
            // state to NotLegalized, and a null adapter makes it a no-op.
            set
            {
                if (MyParaControl == null)
                    return;
                MyParaControl.IsLegalized = coscomParaControl_Service_DeviceImplementation.LegalizedState.NotLegalized;
            }

        }

        /// <summary>
        /// True only in the ParaControlRemoteTerminal state. ProcessActionMessage passes this same
        /// test to BasicRemoteService_RequestControl.
        /// </summary>
        public bool isParaControlRemoteTerminal
        {
            get
            {
                return MyParaControl == null ? false : MyParaControl.IsLegalized == coscomParaControl_Service_DeviceImplementation.LegalizedState.ParaControlRemoteTerminal;
            }
        }

        public bool isParaControlWindowMode
        {
            get
            {
                return MyParaControl == null ? false : MyParaControl.IsLegalized == coscomParaControl_Service_DeviceImplementation.LegalizedState.ParaControlWindowMode;
            }
        }

        /// <summary>
        /// Gives all three adapters the same ID and gives the extended remote adapter its
        /// transport. It then resets both the perturbation and the high-acceleration state for that
        /// ID to NotAllowed in the shared Perturbation instance. It acts on the current
        /// MyParaControl only, so an adapter created later by RecreateParaControlService does not
        /// receive the ID from this call.
        /// </summary>
        public void SetID(int i, ITransport trans)
        {
            MyParaControl.ID = i;
            MyPerturbation.ID = i;
            MyExtendedRemote.ID = i;
            MyExtendedRemote.MyTransport = trans;
            Perturbation.Instance.SetPerturbationState(Perturbation.PerturbationStateEnum.NotAllowed, i, false);
            Perturbation.Instance.SetHighAccelerationState(Perturbation.PerturbationStateEnum.NotAllowed, i, false);

        }

        /// <summary>
        /// Written by the adapter's ready event and by RecreateParaControlService. Internal, so
        /// other code in the assembly can read the readiness and the time it was set.
        /// </summary>
        internal bool ParaControlIsReady = true;
        internal DateTime ParaControlIsReadySet = DateTime.MinValue;
        #region Events_to_Send
        /// <summary>
        /// FIFO of adapter events, guarded by its own monitor. Producers enqueue and Pulse under
        /// the lock, the consumer dequeues or Waits under the lock, and RecreateParaControlService
        /// clears it under the lock.
        /// </summary>
        private Queue<coscomParaControl_Service_IDevice.EventMessageEventArgs> EventsToSend = new Queue<coscomParaControl_Service_IDevice.EventMessageEventArgs>();
        /// <summary>
        /// Takes one event per pass and sends it outside the lock, so adapters can keep enqueueing
        /// during a slow send. With a single consumer, queue order is send order.
        /// </summary>
        private void SendEventsThreadMethod()
        {
            while (!Abort)
            {
                coscomParaControl_Service_IDevice.EventMessageEventArgs ev = null;
                lock (EventsToSend)
                {
                    if (EventsToSend.Count > 0)
                    {
                        ev = EventsToSend.Dequeue();
                    }
                    else
                    {
                        // Wait releases the lock and sleeps until a Pulse arrives or 500 ms pass;
                        // continue then re-checks Abort and the queue. Without the timeout, an
                        // idle queue would never let the thread see Abort.
                        Monitor.Wait(EventsToSend, 500);
                        continue;
                    }
                }
                if (ev != null)
                {
                    // Forwards the event's service index, device index, variables and both flags
                    // unchanged to DeviceCore's sender.
                    SendEventMessageToClient(ev.ServiceIndex, ev.Deviceindex, ev.UpdatedVariables, ev.Force, ev.ReseteventIndex);
                }
            }
        }

        /// <summary>
        /// Entry point for every adapter SendEvent. Service 50 events are dropped while the current
        /// ParaControl adapter reports NotLegalized; every other event is queued and the send
        /// thread is woken.
        /// </summary>
        private void MySendService_SendEvent(object sender, coscomParaControl_Service_IDevice.EventMessageEventArgs e)
        {
            if (e.ServiceIndex == 50 && MyParaControl.IsLegalized == coscomParaControl_Service_DeviceImplementation.LegalizedState.NotLegalized)
            {
                return;
            }
            lock (EventsToSend)
            {
                EventsToSend.Enqueue(e);
                // Pulse wakes the send thread if it is inside Monitor.Wait, so the event goes out
                // without waiting for the 500 ms timeout.
                Monitor.Pulse(EventsToSend);
            }
        }
        #endregion
        #region ReceiveEvents


        private void Transport_NewMessage(object sender, TransportMessageEventArgs e)
        {
        }
        #endregion

        #region Messages_with_Service_Adapters

        /// <summary>
        /// Only services 50 and 1 accept variable updates. Any other service index is ignored
        /// without an error, unlike actions and queries, which throw on an unknown service.
        /// </summary>
        protected override void ProcessUpdateVariableMessage(int varIndex, int serviceindex, XDOPValue newValue)
        {
            //Before any message is accepted, the failsafe timer has to be reset.
            DoHandleResetFailsafe(false);

            if (serviceindex == 50)
            {
                MyParaControl.ProcessUpdateVariableMessage(varIndex, serviceindex, newValue);

            }
            if (serviceindex == 1)
            {
                MyExtendedRemote.ProcessUpdateVariableMessage(varIndex, serviceindex, newValue);

            }
        }

        /// <summary>
        /// Dispatches first by service index, then by action index. The adapters handle services
        /// 50, 1 and 10 and fill outArgs themselves, while service 0 is decoded here. Errors always
        /// leave as XDOPDeviceException: one that is already of that type passes through unchanged,
        /// and any other exception becomes InternalError with an empty message.
        /// </summary>
        protected override void ProcessActionMessage(int actionindex, int serviceindex, List<XDOP.Level1.Level1Argument> inargs, ref List<XDOP.Level1.Level1Argument> outArgs)
        {
            //Before any message is accepted, the failsafe timer has to be reset.
            DoHandleResetFailsafe(false);

            try
            {

                if (serviceindex == 50)
                {
                    MyParaControl.ProcessActionMessage_coscomParaControlDevice(actionindex, serviceindex, inargs, ref outArgs);

                    return;
                }

                if (serviceindex == 1)
                {
                    MyExtendedRemote.ProcessActionMessage_ExtendedRemote(actionindex, serviceindex, inargs, ref outArgs);
                    return;
                }
                // The perturbation adapter receives actions and queries only;
                // ProcessUpdateVariableMessage has no branch for service 10.
                if (serviceindex == 10)
                {
                    MyPerturbation.ProcessActionMessage_Perturbation(actionindex, serviceindex, inargs, ref outArgs);

                    return;
                }

                //#112 Beginn

                if (serviceindex == 0)
                {
                    //Service: BasicRemoteService,
                    if (actionindex == 0)
                    {
                        //Method: GetDeviceInformation
                        if (inargs.Count != 0)
                        {
                            // Every service 0 action first checks the exact argument count and
                            // rejects a mismatch with InvalidParameter before the subclass is
                            // called.
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        // The out values start empty or zero, and the subclass fills them by
                        // reference. Whatever it leaves untouched is sent as it is.
                        string arg0 = "";
                        string arg2 = "";
                        string arg3 = "";
                        uint arg1 = default(uint);

                        BasicRemoteService_GetDeviceInformation(ref arg0, ref arg1, ref arg2, ref arg3);

                        XDOP.Level2.Level2Argument outarg0 = new XDOP.Level2.Level2Argument(@"", 0, arg0, new DataType(SimpleType.dt_string));
                        // Outputs are appended in argument order 0 to 3, each encoded with the
                        // XDOP type written beside it: string, ui4, string, string.
                        outArgs.Add(new XDOP.Level1.Level1Argument(0, outarg0.GetByteValue()));

                        XDOP.Level2.Level2Argument outarg1 = new XDOP.Level2.Level2Argument(@"", 1, arg1, new DataType(SimpleType.dt_ui4));
                        outArgs.Add(new XDOP.Level1.Level1Argument(1, outarg1.GetByteValue()));

                        XDOP.Level2.Level2Argument outarg2 = new XDOP.Level2.Level2Argument(@"", 2, arg2, new DataType(SimpleType.dt_string));
                        outArgs.Add(new XDOP.Level1.Level1Argument(2, outarg2.GetByteValue()));

                        XDOP.Level2.Level2Argument outarg3 = new XDOP.Level2.Level2Argument(@"", 3, arg3, new DataType(SimpleType.dt_string));
                        outArgs.Add(new XDOP.Level1.Level1Argument(3, outarg3.GetByteValue()));

                        return;
                    }
                    if (actionindex == 1)
                    {
                        //Method: SetEventMask
                        if (inargs.Count != 1)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        string arg0 = "";

                        // The count check does not look at indexes. Arguments are matched by their
                        // Index, and an index missing from inargs leaves its variable at the
                        // initial value.
                        foreach (XDOP.Level1.Level1Argument a in inargs)
                        {
                            if (a.Index == 0)
                            {
                                arg0 = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), a.Value.RawValue);
                            }
                        }

                        BasicRemoteService_SetEventMask(arg0);

                        return;
                    }
                    if (actionindex == 2)
                    {
                        //Method: RequestControl
                        if (inargs.Count != 1)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        string arg0 = "";

                        foreach (XDOP.Level1.Level1Argument a in inargs)
                        {
                            if (a.Index == 0)
                            {
                                arg0 = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), a.Value.RawValue);
                            }
                        }

                        // Besides the message text, the subclass learns whether the ParaControl
                        // adapter is in remote-terminal mode. A null adapter counts as not being
                        // in that mode.
                        BasicRemoteService_RequestControl(arg0, MyParaControl == null ? false : MyParaControl.IsLegalized == coscomParaControl_Service_DeviceImplementation.LegalizedState.ParaControlRemoteTerminal);

                        return;
                    }
                    if (actionindex == 3)
                    {
                        //Method: ResetFailsafe
                        if (inargs.Count != 0)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        // Explicit ResetFailsafe action. DoHandleResetFailsafe(false) has already
                        // run for this same message before control gets here.
                        BasicRemoteService_ResetFailsafe();

                        return;
                    }
                    if (actionindex == 4)
                    {
                        //Method: SetSpeed
                        if (inargs.Count != 2)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        // Speed and acceleration arrive as r8 at indexes 0 and 1. For inargs
                        // holding Index 1 = 0.5 followed by Index 0 = 2.5, the subclass receives
                        // SetSpeed(2.5, 0.5), because list order does not matter.
                        double arg0 = default(double);
                        double arg1 = default(double);

                        foreach (XDOP.Level1.Level1Argument a in inargs)
                        {
                            if (a.Index == 0)
                            {
                                arg0 = (double)DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), a.Value.RawValue);
                            }
                            if (a.Index == 1)
                            {
                                arg1 = (double)DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), a.Value.RawValue);
                            }
                        }

                        BasicRemoteService_SetSpeed(arg0, arg1);

                        return;
                    }
                    if (actionindex == 5)
                    {
                        //Method: GetSpeedRange
                        if (inargs.Count != 0)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        double arg0 = default(double);
                        double arg1 = default(double);

                        // The minimum and maximum come back by reference and are returned as two
                        // r8 out arguments, with the minimum first at index 0.
                        BasicRemoteService_GetSpeedRange(ref arg0, ref arg1);

                        XDOP.Level2.Level2Argument outarg0 = new XDOP.Level2.Level2Argument(@"", 0, arg0, new DataType(SimpleType.dt_r8));
                        outArgs.Add(new XDOP.Level1.Level1Argument(0, outarg0.GetByteValue()));

                        XDOP.Level2.Level2Argument outarg1 = new XDOP.Level2.Level2Argument(@"", 1, arg1, new DataType(SimpleType.dt_r8));
                        outArgs.Add(new XDOP.Level1.Level1Argument(1, outarg1.GetByteValue()));

                        return;
                    }
                    if (actionindex == 6)
                    {
                        //Method: GetAccelDecelRange
                        if (inargs.Count != 0)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        double arg0 = default(double);
                        double arg1 = default(double);

                        BasicRemoteService_GetAccelDecelRange(ref arg0, ref arg1);

                        XDOP.Level2.Level2Argument outarg0 = new XDOP.Level2.Level2Argument(@"", 0, arg0, new DataType(SimpleType.dt_r8));
                        outArgs.Add(new XDOP.Level1.Level1Argument(0, outarg0.GetByteValue()));

                        XDOP.Level2.Level2Argument outarg1 = new XDOP.Level2.Level2Argument(@"", 1, arg1, new DataType(SimpleType.dt_r8));
                        outArgs.Add(new XDOP.Level1.Level1Argument(1, outarg1.GetByteValue()));

                        return;
                    }
                    if (actionindex == 7)
                    {
                        //Method: HoldSpeed
                        if (inargs.Count != 0)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        BasicRemoteService_HoldSpeed();

                        return;
                    }
                    if (actionindex == 8)
                    {
                        //Method: SetElevation
                        if (inargs.Count != 1)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        double arg0 = default(double);

                        foreach (XDOP.Level1.Level1Argument a in inargs)
                        {
                            if (a.Index == 0)
                            {
                                arg0 = (double)DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), a.Value.RawValue);
                            }
                        }

                        // A single r8 elevation at index 0 is handed on unchanged; any range check
                        // is left to the subclass.
                        BasicRemoteService_SetElevation(arg0);

                        return;
                    }
                    if (actionindex == 9)
                    {
                        //Method: GetElevationRange
                        if (inargs.Count != 0)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        double arg0 = default(double);
                        double arg1 = default(double);

                        BasicRemoteService_GetElevationRange(ref arg0, ref arg1);

                        XDOP.Level2.Level2Argument outarg0 = new XDOP.Level2.Level2Argument(@"", 0, arg0, new DataType(SimpleType.dt_r8));
                        outArgs.Add(new XDOP.Level1.Level1Argument(0, outarg0.GetByteValue()));

                        XDOP.Level2.Level2Argument outarg1 = new XDOP.Level2.Level2Argument(@"", 1, arg1, new DataType(SimpleType.dt_r8));
                        outArgs.Add(new XDOP.Level1.Level1Argument(1, outarg1.GetByteValue()));

                        return;
                    }
                    if (actionindex == 10)
                    {
                        //Method: HoldElevation
                        if (inargs.Count != 0)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        BasicRemoteService_HoldElevation();

                        return;
                    }
                    if (actionindex == 11)
                    {
                        //Method: SetPower
                        if (inargs.Count != 1)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        int arg0 = default(int);

                        foreach (XDOP.Level1.Level1Argument a in inargs)
                        {
                            if (a.Index == 0)
                            {
                                // The description types Power as i4, the int it is held in.
                                arg0 = (int)DataType.ValueFromByteArray(new DataType(SimpleType.dt_i4), a.Value.RawValue);
                            }
                        }

                        BasicRemoteService_SetPower(arg0);

                        return;
                    }
                    if (actionindex == 12)
                    {
                        //Method: Start
                        if (inargs.Count != 0)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        BasicRemoteService_Start();

                        return;
                    }
                    if (actionindex == 13)
                    {
                        //Method: Stop
                        if (inargs.Count != 0)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        BasicRemoteService_Stop();

                        return;
                    }
                    if (actionindex == 14)
                    {
                        //Method: SetPersonData
                        if (inargs.Count != 4)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        // Gender starts at 'A' rather than the default char, so that is the value
                        // the subclass sees if no argument carries Index 0.
                        char arg0 = 'A';
                        int arg1 = default(int);
                        int arg2 = default(int);
                        double arg3 = default(double);

                        foreach (XDOP.Level1.Level1Argument a in inargs)
                        {
                            if (a.Index == 0)
                            {
                                arg0 = (char)DataType.ValueFromByteArray(new DataType(SimpleType.dt_char), a.Value.RawValue);
                            }
                            if (a.Index == 1)
                            {
                                arg1 = (int)DataType.ValueFromByteArray(new DataType(SimpleType.dt_i4), a.Value.RawValue);
                            }
                            if (a.Index == 2)
                            {
                                arg2 = (int)DataType.ValueFromByteArray(new DataType(SimpleType.dt_i4), a.Value.RawValue);
                            }
                            if (a.Index == 3)
                            {
                                arg3 = (double)DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), a.Value.RawValue);
                            }

                        }

                        // Argument order is gender (char), age and height (i4), then weight (r8).
                        // GetPersonData returns the same four types in the same order.
                        BasicRemoteService_SetPersonData(arg0, arg1, arg2, arg3);

                        return;
                    }
                    if (actionindex == 15)
                    {
                        //Method: ResetCounterValues
                        if (inargs.Count != 0)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        BasicRemoteService_ResetCounterValues();

                        return;
                    }
                    if (actionindex == 16)
                    {
                        //Method: SetTorque
                        if (inargs.Count != 1)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        double arg0 = default(double);

                        foreach (XDOP.Level1.Level1Argument a in inargs)
                        {
                            if (a.Index == 0)
                            {
                                arg0 = (double)DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), a.Value.RawValue);
                            }
                        }

                        BasicRemoteService_SetTorque(arg0);

                        return;
                    }
                    if (actionindex == 17)
                    {
                        //Method: SetCadence
                        if (inargs.Count != 1)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        int arg0 = default(int);

                        foreach (XDOP.Level1.Level1Argument a in inargs)
                        {
                            if (a.Index == 0)
                            {
                                arg0 = (int)DataType.ValueFromByteArray(new DataType(SimpleType.dt_i4), a.Value.RawValue);
                            }
                        }

                        BasicRemoteService_SetCadence(arg0);

                        return;
                    }
                    if (actionindex == 18)
                    {
                        //Method: SetElevationWithSpeed
                        if (inargs.Count != 2)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        double arg0 = default(double);
                        double arg1 = default(double);

                        foreach (XDOP.Level1.Level1Argument a in inargs)
                        {
                            if (a.Index == 0)
                            {
                                arg0 = (double)DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), a.Value.RawValue);
                            }
                            if (a.Index == 1)
                            {
                                arg1 = (double)DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), a.Value.RawValue);
                            }
                        }

                        // Elevation and elevation speed are both r8 values matched by index, as in
                        // SetSpeed. For Index 0 = 5.0 and Index 1 = 0.2, the subclass receives
                        // SetElevationWithSpeed(5.0, 0.2).
                        BasicRemoteService_SetElevationWithSpeed(arg0, arg1);

                        return;
                    }
                    if (actionindex == 19)
                    {
                        //Method: Beep
                        if (inargs.Count != 1)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        byte arg0 = default(byte);

                        foreach (XDOP.Level1.Level1Argument a in inargs)
                        {
                            if (a.Index == 0)
                            {
                                // The duration is decoded as ui1 into a byte, so it ranges from 0
                                // to 255.
                                arg0 = (byte)DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), a.Value.RawValue);
                            }
                        }

                        BasicRemoteService_Beep(arg0);

                        return;
                    }
                    if (actionindex == 20)
                    {
                        //Method: GetPersonData
                        if (inargs.Count != 0)
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "invalid parameter count"));
                        }
                        char arg0 = default(char);
                        int arg1 = default(int);
                        int arg2 = default(int);
                        double arg3 = default(double);

                        BasicRemoteService_GetPersonData(ref arg0, ref arg1, ref arg2, ref arg3);

                        // The four person values go out at indexes 0 to 3 with the types char, i4,
                        // i4 and r8.
                        XDOP.Level2.Level2Argument outarg0 = new XDOP.Level2.Level2Argument(@"", 0, arg0, new DataType(SimpleType.dt_char));
                        outArgs.Add(new XDOP.Level1.Level1Argument(0, outarg0.GetByteValue()));

                        XDOP.Level2.Level2Argument outarg1 = new XDOP.Level2.Level2Argument(@"", 1, arg1, new DataType(SimpleType.dt_i4));
                        outArgs.Add(new XDOP.Level1.Level1Argument(1, outarg1.GetByteValue()));

                        XDOP.Level2.Level2Argument outarg2 = new XDOP.Level2.Level2Argument(@"", 2, arg2, new DataType(SimpleType.dt_i4));
                        outArgs.Add(new XDOP.Level1.Level1Argument(2, outarg2.GetByteValue()));

                        XDOP.Level2.Level2Argument outarg3 = new XDOP.Level2.Level2Argument(@"", 3, arg3, new DataType(SimpleType.dt_r8));
                        outArgs.Add(new XDOP.Level1.Level1Argument(3, outarg3.GetByteValue()));

                        return;
                    }
                    // An action index outside 0 to 20 in service 0 is reported as
                    // InvalidParameter. The throw that follows does the same for any service other
                    // than 0, 1, 10 and 50.
                    throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "unknown index"));
                }
                throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "unknown index"));
                //#112 Ende

            }
            catch (XDOPDeviceException)
            {
                // Rethrown as it is, so the specific code and text chosen above reach the client
                // instead of being replaced by InternalError.
                throw;
            }
            catch (Exception)
            {
                // Any other failure, such as a cast failure while decoding an argument or an
                // exception from a subclass handler, is reported as InternalError with an empty
                // message.
                throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InternalError, ""));
            }
        }

        /// <summary>
        /// Returns the current value of one variable as text in result. Services 10, 1 and 50 are
        /// handled by the adapters. For service 0 the value is read from the subclass, wrapped in a
        /// Level2Argument of the matching XDOP type, and formatted with the shared en-us culture.
        /// </summary>
        protected override void ProcessQueryMessage(int varIndex, int serviceindex, ref string result)
        {
            //Before any message is accepted, the failsafe timer has to be reset.
            DoHandleResetFailsafe(false);

            try
            {
                if (serviceindex == 10)
                {
                    MyPerturbation.ProcessQueryMessage(varIndex, serviceindex, ref result);
                    return;
                }
                if (serviceindex == 1)
                {
                    MyExtendedRemote.ProcessQueryMessage(varIndex, serviceindex, ref result);
                    return;
                }
                if (serviceindex == 50)
                {
                    MyParaControl.ProcessQueryMessage(varIndex, serviceindex, ref result);

                    return;
                }
                //#112 Begin
                if (serviceindex == 0)
                {
                    //Service: BasicRemoteService,


                    if (varIndex == 0)
                    {
                        // Each query starts from a zeroed local. The subclass getter overwrites it
                        // by reference, and the value is then formatted with ifo.
                        byte outValue = default(byte);

                        BasicRemoteService_Get_ControlStatus(ref outValue);


                        XDOP.Level2.Level2Argument outvalue0 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_ui1));
                        result = outvalue0.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 1)
                    {
                        byte outValue = default(byte);

                        BasicRemoteService_Get_ControlAllowed(ref outValue);


                        XDOP.Level2.Level2Argument outvalue1 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_ui1));
                        result = outvalue1.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 2)
                    {
                        double outValue = default(double);

                        BasicRemoteService_Get_ActualSpeed(ref outValue);


                        XDOP.Level2.Level2Argument outvalue2 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_r8));
                        // Formatting with ifo gives '.' as the decimal separator whatever the
                        // machine culture is, so a speed of 1.5 is returned as "1.5".
                        result = outvalue2.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 3)
                    {
                        double outValue = default(double);

                        BasicRemoteService_Get_TargetSpeed(ref outValue);


                        XDOP.Level2.Level2Argument outvalue3 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_r8));
                        result = outvalue3.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 4)
                    {
                        double outValue = default(double);

                        BasicRemoteService_Get_ActualElevation(ref outValue);


                        XDOP.Level2.Level2Argument outvalue4 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_r8));
                        result = outvalue4.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 5)
                    {
                        double outValue = default(double);

                        BasicRemoteService_Get_TargetElevation(ref outValue);


                        XDOP.Level2.Level2Argument outvalue5 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_r8));
                        result = outvalue5.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 6)
                    {
                        int outValue = default(int);

                        BasicRemoteService_Get_ActualPower(ref outValue);


                        XDOP.Level2.Level2Argument outvalue6 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_i4));
                        result = outvalue6.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 7)
                    {
                        int outValue = default(int);

                        BasicRemoteService_Get_TargetPower(ref outValue);


                        XDOP.Level2.Level2Argument outvalue7 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_i4));
                        result = outvalue7.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 8)
                    {
                        double outValue = default(double);

                        BasicRemoteService_Get_EnergyConsumption(ref outValue);


                        XDOP.Level2.Level2Argument outvalue8 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_r8));
                        result = outvalue8.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 9)
                    {
                        double outValue = default(double);

                        BasicRemoteService_Get_MET(ref outValue);


                        XDOP.Level2.Level2Argument outvalue9 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_r8));
                        result = outvalue9.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 10)
                    {
                        int outValue = default(int);

                        BasicRemoteService_Get_Time(ref outValue);


                        XDOP.Level2.Level2Argument outvalue10 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_i4));
                        result = outvalue10.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 11)
                    {
                        double outValue = default(double);

                        BasicRemoteService_Get_Distance(ref outValue);


                        XDOP.Level2.Level2Argument outvalue11 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_r8));
                        result = outvalue11.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 12)
                    {
                        int outValue = default(int);

                        BasicRemoteService_Get_ActualCadence(ref outValue);


                        XDOP.Level2.Level2Argument outvalue12 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_i4));
                        result = outvalue12.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 13)
                    {
                        double outValue = default(double);

                        BasicRemoteService_Get_Height(ref outValue);


                        XDOP.Level2.Level2Argument outvalue13 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_r8));
                        result = outvalue13.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 14)
                    {
                        uint outValue = default(uint);

                        BasicRemoteService_Get_HeartRate(ref outValue);


                        XDOP.Level2.Level2Argument outvalue14 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_ui4));
                        result = outvalue14.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 15)
                    {
                        uint outValue = default(uint);

                        BasicRemoteService_Get_RRInterval(ref outValue);


                        XDOP.Level2.Level2Argument outvalue15 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_ui4));
                        result = outvalue15.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 16)
                    {
                        string outValue = "";

                        BasicRemoteService_Get_Errors(ref outValue);


                        XDOP.Level2.Level2Argument outvalue16 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_string));
                        result = outvalue16.ValueToString(ifo);

                        return;
                    }
                    // Variable index 17 has no branch, so a query for it falls through to unknown
                    // index. The numbering resumes at 18 for ActualTorque.
                    if (varIndex == 18)
                    {
                        double outValue = default(double);

                        BasicRemoteService_Get_ActualTorque(ref outValue);


                        XDOP.Level2.Level2Argument outvalue17 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_r8));
                        result = outvalue17.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 19)
                    {
                        double outValue = default(double);

                        BasicRemoteService_Get_TargetTorque(ref outValue);


                        XDOP.Level2.Level2Argument outvalue18 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_r8));
                        result = outvalue18.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 20)
                    {
                        int outValue = default(int);

                        BasicRemoteService_Get_StepHeight(ref outValue);


                        XDOP.Level2.Level2Argument outvalue19 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_i4));
                        result = outvalue19.ValueToString(ifo);

                        return;
                    }
                    if (varIndex == 21)
                    {
                        int outValue = default(int);

                        BasicRemoteService_Get_TargetCadence(ref outValue);


                        XDOP.Level2.Level2Argument outvalue20 = new XDOP.Level2.Level2Argument(@"", 0, outValue, new DataType(SimpleType.dt_i4));
                        result = outvalue20.ValueToString(ifo);

                        return;
                    }

                    // Unknown variable index within service 0. The throw after it covers an
                    // unknown service index.
                    throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "unknown index"));
                }
                throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InvalidParameter, "unknown index"));
                //#112 End
            }
            catch (XDOPDeviceException)
            {
                throw;
            }
            catch (Exception)
            {
                // Non-XDOP failures in a subclass getter or during formatting are mapped to
                // InternalError with an empty message, as they are for actions.
                throw new XDOPDeviceException(new XDOPErrorCode((uint)ErrorCodes.InternalError, ""));
            }
        }

        /// <summary>
        /// Pushes ControlStatus (variable 0, ui1) to the client as a one-element service 0 event.
        /// It is sent directly on the caller's thread, with no queue and no throttling.
        /// </summary>
        public void Update_BasicRemoteService_ControlStatus(byte newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(0, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        /// <summary>
        /// Same as ControlStatus, for ControlAllowed at variable index 1.
        /// </summary>
        public void Update_BasicRemoteService_ControlAllowed(byte newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(1, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }


        /// <summary>
        /// Deferred send for a throttled speed value, running on a thread-pool thread. It holds the
        /// speed lock while Update_BasicRemoteService_ActualSpeed takes the same lock again, which
        /// Monitor allows on the same thread. The timer fires at least 300 ms after the last send,
        /// so that call passes the 250 ms check and sends.
        /// </summary>
        private void TimerCallbackActualSpeed(object o)
        {
            lock (LockLastSpeedValueChanged)
            {
                if (!LastActualSpeedValueSent)
                {
                    Update_BasicRemoteService_ActualSpeed(LastActualSpeedValue);
                }
            }
        }
        /// <summary>
        /// Throttles speed events to roughly one per 250 ms. Within 250 ms of the last send, the
        /// value is stored as pending and the one-shot timer is re-armed for 300 ms; otherwise the
        /// value is sent and the timer disarmed. Example: after a send at T, 1.2 at T+100 and 1.3
        /// at T+200 are held, moving the timer to T+500. Then 1.4 at T+300 is sent at once and
        /// cancels the timer.
        /// </summary>
        public void Update_BasicRemoteService_ActualSpeed(double newValue)
        {
            DateTime now = DateTime.Now;
            lock (LockLastSpeedValueChanged)
            {
                if (now.Subtract(LastActualSpeedValueTimeStamp).TotalMilliseconds < 250)
                {
                    // A drop to zero from a non-zero stored value skips the throttle and is sent
                    // immediately. Repeated zeros are throttled like any other value.
                    if (!(newValue == 0 && LastActualSpeedValue != 0))
                    {

                        LastActualSpeedValue = newValue;
                        LastActualSpeedValueSent = false;
                        if (timerSendSpeedEvents != null)
                        {
                            // Each held value pushes the deadline back by 300 ms, and only the
                            // newest held value is sent when the timer fires.
                            timerSendSpeedEvents.Change(300, -1);
                        }
                        return;
                    }
                }
            }
            //#112 Begin /
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(2, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))));

            // The value is rounded to the digit count set on ifo (4) before r8 encoding, while the
            // stored LastActualSpeedValue keeps the unrounded value.
            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);

            // The timestamp is taken after the send, so the 250 ms window counts from the moment
            // sending finished. Change(-1, -1) disarms the timer because nothing is pending any
            // more.
            lock (LockLastSpeedValueChanged)
            {
                LastActualSpeedValue = newValue;
                LastActualSpeedValueTimeStamp = DateTime.Now;
                LastActualSpeedValueSent = true;
                if (timerSendSpeedEvents != null)
                {
                    timerSendSpeedEvents.Change(-1, -1);
                }
            }

            //#112 End
        }
        /// <summary>
        /// Real8 updates are rounded to 4 decimals before encoding. Integer updates go out
        /// unchanged.
        /// </summary>
        public void Update_BasicRemoteService_TargetSpeed(double newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(3, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        /// <summary>
        /// Elevation counterpart of TimerCallbackActualSpeed, using the elevation lock and fields.
        /// </summary>
        private void TimerCallbackActualElevation(object o)
        {
            lock (LockLastElevationValueChanged)
            {
                if (!LastActualElevationValueSent)
                {
                    Update_BasicRemoteService_ActualElevation(LastActualElevationValue);
                }
            }
        }
        /// <summary>
        /// Applies the same throttling as ActualSpeed to ActualElevation, sent as variable 4. A
        /// zero after a non-zero value goes out at once, and other values arriving within 250 ms of
        /// the last send wait for the 300 ms timer.
        /// </summary>
        public void Update_BasicRemoteService_ActualElevation(double newValue)
        {
            DateTime now = DateTime.Now;
            lock (LockLastElevationValueChanged)
            {
                if (now.Subtract(LastActualElevationValueTimeStamp).TotalMilliseconds < 250)
                {
                    if (!(newValue == 0 && LastActualElevationValue != 0))
                    {

                        LastActualElevationValue = newValue;
                        LastActualElevationValueSent = false;
                        if (timerSendElevationEvents != null)
                        {
                            timerSendElevationEvents.Change(300, -1);
                        }
                        return;
                    }
                }
            }
            //#112 Begin /
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(4, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);

            lock (LockLastElevationValueChanged)
            {
                LastActualElevationValue = newValue;
                LastActualElevationValueTimeStamp = DateTime.Now;
                LastActualElevationValueSent = true;
                if (timerSendElevationEvents != null)
                {
                    timerSendElevationEvents.Change(-1, -1);
                }
            }

            //#112 End
        }
        /// <summary>
        /// Unthrottled, like every Update_* method except ActualSpeed and ActualElevation. The
        /// value is rounded to four decimals and sent as variable 5.
        /// </summary>
        public void Update_BasicRemoteService_TargetElevation(double newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(5, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        /// <summary>
        /// Sent as i4, the type the description gives ActualPower.
        /// </summary>
        public void Update_BasicRemoteService_ActualPower(int newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(6, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        public void Update_BasicRemoteService_TargetPower(int newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(7, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        /// <summary>
        /// Rounded to four decimals first, so 12.345678 is encoded as 12.3457 at variable index 8.
        /// </summary>
        public void Update_BasicRemoteService_EnergyConsumption(double newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(8, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        public void Update_BasicRemoteService_MET(double newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(9, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        /// <summary>
        /// Time is an int sent unchanged as i4 at variable index 10.
        /// </summary>
        public void Update_BasicRemoteService_Time(int newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(10, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        public void Update_BasicRemoteService_Distance(double newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(11, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        /// <summary>
        /// Sent as variable 12, the same index the query side serves through
        /// BasicRemoteService_Get_ActualCadence.
        /// </summary>
        public void Update_BasicRemoteService_Cadence(int newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(12, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        public void Update_BasicRemoteService_Height(double newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(13, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        /// <summary>
        /// Sent as ui4 at variable 14, matching the uint that the query side returns for HeartRate.
        /// </summary>
        public void Update_BasicRemoteService_HeartRate(uint newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(14, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui4), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        public void Update_BasicRemoteService_RRInterval(uint newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(15, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui4), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        /// <summary>
        /// The error text goes out unchanged as a single dt_string value at variable index 16.
        /// </summary>
        public void Update_BasicRemoteService_Errors(string newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(16, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        public void Update_BasicRemoteService_ActualTorque(double newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(18, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        public void Update_BasicRemoteService_TargetTorque(double newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(19, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(newValue, ifo.NumberFormat.NumberDecimalDigits))));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        /// <summary>
        /// TargetCadence uses index 21 and StepHeight index 20, matching the query branches for
        /// those indexes.
        /// </summary>
        public void Update_BasicRemoteService_TargetCadence(int newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(21, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }
        public void Update_BasicRemoteService_StepHeight(int newValue)
        {
            //#112 Begin
            XDOP.Core.Messages.UpdatedVariable up = new UpdatedVariable(new XDOP.Level1.Level1Argument(20, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), newValue)));

            List<XDOP.Core.Messages.UpdatedVariable> ups = new List<UpdatedVariable>();
            ups.Add(up);

            SendEventMessageToClient(0, 0, ups);
            //#112 End
        }


        #endregion
        #region Service_abstracts
        /// <summary>
        /// Subclass hooks for the service 0 actions. Before calling them, ProcessActionMessage has
        /// already checked the argument count and decoded each value; the Get* actions fill their
        /// ref parameters, which start zeroed or empty.
        /// </summary>
        public abstract void BasicRemoteService_GetDeviceInformation(ref string DeviceType, ref UInt32 Variant, ref string SerialNumber, ref string FirmwareVersion);
        public abstract void BasicRemoteService_SetEventMask(string EventMask);
        public abstract void BasicRemoteService_RequestControl(string Message, bool isParaControlTerminalMode);
        public abstract void BasicRemoteService_ResetFailsafe();
        public abstract void BasicRemoteService_SetSpeed(Double Speed, Double Acceleration);
        public abstract void BasicRemoteService_GetSpeedRange(ref Double MinimalSpeed, ref Double MaximalSpeed);
        public abstract void BasicRemoteService_GetAccelDecelRange(ref Double MinAcceleration, ref Double MaxAcceleration);
        public abstract void BasicRemoteService_HoldSpeed();
        public abstract void BasicRemoteService_SetElevation(Double Elevation);
        public abstract void BasicRemoteService_GetElevationRange(ref Double MinimalElevation, ref Double MaximalElevation);
        public abstract void BasicRemoteService_HoldElevation();
        public abstract void BasicRemoteService_SetPower(int Power);
        public abstract void BasicRemoteService_Start();
        public abstract void BasicRemoteService_Stop();
        public abstract void BasicRemoteService_SetPersonData(char Gender, int Age, int Height, Double Weight);
        public abstract void BasicRemoteService_GetPersonData(ref char Gender, ref int Age, ref int Height, ref Double Weight);
        public abstract void BasicRemoteService_ResetCounterValues();
        public abstract void BasicRemoteService_SetTorque(Double Torque);
        public abstract void BasicRemoteService_SetCadence(int Cadence);
        public abstract void BasicRemoteService_SetElevationWithSpeed(Double Elevation, Double ElevationSpeed);
        public abstract void BasicRemoteService_Beep(byte Duration);

        /// <summary>
        /// Getters for the service 0 variables, one per query index. Each writes its value into the
        /// ref parameter, which starts at its type's default.
        /// </summary>
        public abstract void BasicRemoteService_Get_ControlStatus(ref Byte ControlStatus);
        public abstract void BasicRemoteService_Get_ControlAllowed(ref Byte ControlAllowed);
        public abstract void BasicRemoteService_Get_ActualSpeed(ref Double ActualSpeed);
        public abstract void BasicRemoteService_Get_TargetSpeed(ref Double TargetSpeed);
        public abstract void BasicRemoteService_Get_ActualElevation(ref Double ActualElevation);
        public abstract void BasicRemoteService_Get_TargetElevation(ref Double TargetElevation);
        public abstract void BasicRemoteService_Get_ActualPower(ref int ActualPower);
        public abstract void BasicRemoteService_Get_TargetPower(ref int TargetPower);
        public abstract void BasicRemoteService_Get_EnergyConsumption(ref Double EnergyConsumption);
        public abstract void BasicRemoteService_Get_MET(ref Double MET);
        public abstract void BasicRemoteService_Get_Time(ref int Time);
        public abstract void BasicRemoteService_Get_Distance(ref Double Distance);
        public abstract void BasicRemoteService_Get_ActualCadence(ref int Cadence);
        public abstract void BasicRemoteService_Get_TargetCadence(ref int Cadence);
        public abstract void BasicRemoteService_Get_Height(ref Double Height);
        public abstract void BasicRemoteService_Get_HeartRate(ref UInt32 HeartRate);
        public abstract void BasicRemoteService_Get_RRInterval(ref UInt32 RRInterval);
        public abstract void BasicRemoteService_Get_Errors(ref string Errors);
        public abstract void BasicRemoteService_Get_ActualTorque(ref Double ActualTorque);
        public abstract void BasicRemoteService_Get_TargetTorque(ref Double TargetTorque);
        public abstract void BasicRemoteService_Get_StepHeight(ref int StepHeight);

        //#112 End

        #endregion

        #region Descriptions
        protected override string GetServiceDescriptionString(int Serviceindex)
        {
            // All three descriptions come from the shared DescriptionCache, keyed by the same
            // device type URN, and only the service description varies with the index. The
            // returned object is cast to the expected description type, so a different type would
            // throw InvalidCastException.
            return ((ServiceDescription)DescriptionCache.GetInstance.GetDescription(Serviceindex, Description.DescriptionTypes.ServiceDescription, "urn:schemas-galdevia-org:device:MCU6Treadmill:1")).OriginalMessage;
        }

        protected override string GetDeviceDescriptionString()
        {
            // The device and root descriptions are both requested with index 0.
            return ((DeviceDescription)DescriptionCache.GetInstance.GetDescription(0, Description.DescriptionTypes.DeviceDescription, "urn:schemas-galdevia-org:device:MCU6Treadmill:1")).OriginalMessage;
        }

        protected override string GetRootDescription()
        {
            return ((RootDescription)DescriptionCache.GetInstance.GetDescription(0, Description.DescriptionTypes.RootDescription, "urn:schemas-galdevia-org:device:MCU6Treadmill:1")).OriginalMessage;
        }

        #endregion

        /// <summary>
        /// This base class neither raises nor subscribes to this event; implementing it is left to
        /// the subclass.
        /// </summary>
        public abstract event EventHandler<ExternalControlReqeuestEventArgs> ExternalControlRequested;

        public abstract Task<bool> StartInterface(XDOP.Core.ProtocolOptions protocolParameter);

        /// <summary>
        /// Parameterless Stop declared for subclasses, separate from the Stop(bool) override above
        /// that disposes the timers.
        /// </summary>
        public abstract void Stop();
    }

}
