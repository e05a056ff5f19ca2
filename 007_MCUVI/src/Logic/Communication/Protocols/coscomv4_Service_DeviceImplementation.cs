/*
 * Serves one remote client of a device-control protocol over the given transport: it answers the
 * client's get and set calls from the machine's control singletons and pushes value changes back
 * to the client as events. The constructor subscribes handlers to speed, elevation, power,
 * cadence, torque, heart-rate, error, profile-state and control-permission events, plus a
 * one-second clock. Each handler sends an update only when its bit is set in CurrenEventMask,
 * which the client fills through SetEventMask; that call also pushes a snapshot of every selected
 * value. Granting control arms a one-shot failsafe timer that the client must keep re-arming
 * through ResetFailsafe; if it lapses, control is revoked and the machine failsafe runs. Stop
 * disposes the instance, which undoes the subscriptions Dispose names and releases the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XDOP.Transport;
using XDOP.Core;
using System.Net.Sockets;
using XDOP.Level1;
using XDOP.Core.Messages;
using XDOP.Core.Exception;

namespace MCU_VI.Logic.Communication.Protocols
{
    /// <summary>
    /// One instance exists per connected client. It implements the protocol's basic remote service,
    /// so every getter fills its ref arguments from live machine state. Device-specific calls throw
    /// XDOPDeviceException with code 999 ("Not supported") on a machine type they do not apply to.
    /// Commands that need control throw code 133 ("Control not allowed") unless ProtocolManagement
    /// reports control allowed for this Id.
    /// </summary>
    public class coscomv4_Service_DeviceImplementation : coscomv4_IDevice, IDisposable
    {
        #region IDisposable Members
        /// <summary>
        /// Sealed, so subclasses extend cleanup only through Dispose(bool). SuppressFinalize
        /// follows the standard dispose pattern once cleanup has run.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The disposing flag is not consulted: the same cleanup runs either way. The cleanup
        /// mirrors the constructor's subscriptions, so a handler added there needs a matching
        /// removal here, or the singletons keep this instance alive and keep calling into it after
        /// the connection ends.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Uses the same lock as the constructor's timer creation, the control-allowed handler
            // and DoHandleResetFailsafe. The timer therefore cannot be re-armed halfway through
            // being disposed.
            lock (this)
            {
                // The static ActiveInstanceChanged event is removed first, so no later instance
                // switch can re-attach handlers while the per-instance ones below are being
                // removed.
                Logic.Control.MSRInterface.ActiveInstanceChanged -= MSRInterface_ActiveInstanceChanged;
                // Removes the handlers from whatever MSR instance is current now;
                // SetMSREventHandlers moves them whenever the active instance changes.
                Logic.Control.MSRInterface.GetInstance.ActualSpeedChanged -= MSRInterface_ActualSpeedChanged;
                Logic.Control.MSRInterface.GetInstance.DisplayMeasuredSpeedChanged -= GetInstance_DisplayMeasuredSpeedChanged;
                Logic.Control.MSRInterface.GetInstance.TargetSpeedChanged -= MSRInterface_TargetSpeedChanged;
                Logic.Control.MSRInterface.GetInstance.ActualElevationGradeChanged -= MSRInterface_ActualElevationGradeChanged;
                Logic.Control.MSRInterface.GetInstance.TargetElevationChanged -= MSRInterface_TargetElevationChanged;
                Logic.Control.MSRInterface.GetInstance.EmergencyStopChanged -= GetInstance_EmergencyStopChanged1;
                Logic.Control.BasicControl.GetInstance.CurrentProfileStateChanged -= RMControl_CurrentProfileStateChanged;
                Logic.Control.RMControl.GetInstance.PowerChanged -= RMControl_PowerChanged;
                Logic.HeartRate.HeartRateManager.Instance.HeartRateChanged -= HeartRate_HeartRateChanged;

                // Evaluated again here, so it must give the same answer as in the constructor for
                // these removals to match the additions made there.
                if (Service.OptionsManagement.IsBicycleErgometer)
                {
                    Logic.Control.Bicycle.HBSInterface.Instance.ActualPowerChanged -= HBS_ActualPowerChanged;
                    Logic.Control.Bicycle.HBSInterface.Instance.ActualRPMChanged -= HBS_ActualRPMChanged;
                    Logic.Control.Bicycle.HBSInterface.Instance.ActualTorqueChanged -= HBS_ActualTorqueChanged;
                    Logic.Control.Bicycle.HBSInterface.Instance.TargetPowerChanged -= HBS_TargetPowerChanged;
                    Logic.Control.Bicycle.HBSInterface.Instance.TargetTorqueChanged -= HBS_TargetTorqueChanged;
                    Logic.Control.Bicycle.HBSInterface.Instance.TargetRPMChanged -= HBS_TargetRPMChanged;
                }
                // Both error events share one handler, so both have to be removed.
                Logic.Service.ErrorManagement.GetInstance.CurrentErrorsChanged -= ErrorManagement_CurrentErrorsChanged;
                Logic.Service.ErrorManagement.GetInstance.CurrentServiceNotesChanged -= ErrorManagement_CurrentErrorsChanged;
                ProtocolManagement.Instance.ExternalControlsAllowedStateChanged -= ProtocolManagement_ExternalControlsChanged;
                GUI.Common.ClockGenerator.GetInstance.SecondTimer -= ClockGenerator_SecondTimer;


                // The field is set to null after disposal because the control-allowed handler and
                // DoHandleResetFailsafe test for null before calling Change. Without that, a late
                // event would touch a disposed timer.
                if (MyFailsafeTimer != null)
                {
                    MyFailsafeTimer.Dispose();
                    MyFailsafeTimer = null;
                }
                // Dispose also stops the base transport with stopintended set to true. Stop(bool)
                // reaches this point through its own call to Dispose.
                base.Stop(true);                               
            }
        }
        #endregion
        /// <summary>
        /// The initializer is overwritten by the constructor with the next value of IdCount.
        /// </summary>
        private int MyID = 3;
        /// <summary>
        /// Shared by all instances and incremented once per construction, so ids run 0, 1, 2, … in
        /// creation order. The Id is the key that ProtocolManagement and
        /// BasicControl.ExternalControl use to tell clients apart.
        /// </summary>
        public static int IdCount = 0;

        /// <summary>
        /// Identifies this implementation to ProtocolManagement as the coscom_v4 protocol.
        /// </summary>
        public override ProtocolManagement.AvailableExternalProtocols ExternalProtocol
        {
            get { return ProtocolManagement.AvailableExternalProtocols.coscom_v4; }
        }

        public override int Id
        {
            get { return MyID; }
        }
        /// <summary>
        /// The most mask digits SetEventMask accepts. Mask bit n covers wire variable n, so 22
        /// digits reach bit 21, the highest index in CoscomVariableIndices.
        /// </summary>
        private byte VariableCount = 22;
        /// <summary>
        /// Created in the constructor without a due time. It only starts counting when Change is
        /// called with a finite due time.
        /// </summary>
        Timer MyFailsafeTimer;
        /// <summary>
        /// Becomes true on the first explicit ResetFailsafe call after control was granted. It is
        /// cleared again when control is withdrawn.
        /// </summary>
        bool FirstResetFailsafeSet = false;

        /// <summary>
        /// Variable numbers as they appear on the wire. They are used as the Level1Argument id in
        /// SendInitialVariables and as the bit position in the event mask. Number 17 has no entry,
        /// so its mask bit selects nothing here.
        /// </summary>
        private enum CoscomVariableIndices
        {
            iControlStatus = 0,
            iControlAllowed = 1,
            iActualSpeed = 2,
            iTargetSpeed = 3,
            iActualElevation = 4,
            iTargetElevation = 5,
            iActualPower = 6,
            iTargetPower = 7,
            iEnergyConsumption = 8,
            iMET = 9,
            iTime = 10,
            iDistance = 11,
            iActualCadence = 12,
            iHeight = 13,
            iHeartRate = 14,
            iRRInterval = 15,
            iErrors = 16,
            iActualTorque = 18,
            iTargetTorque = 19,
            iStepHeight = 20,
            iTargetCadene = 21
        };

        /// <summary>
        /// Mask bit for each wire variable. For example, iErrors is 1 &lt;&lt; 16 = 65536 and
        /// iTargetCadence is 1 &lt;&lt; 21 = 2097152. Handlers test (CurrenEventMask &amp; bit) ==
        /// bit.
        /// </summary>
        private enum VariableIndices
        {
            iControlStatus = 1 << (int)CoscomVariableIndices.iControlStatus,
            iControlAllowed = 1 << (int)CoscomVariableIndices.iControlAllowed,
            iActualSpeed = 1 << (int)CoscomVariableIndices.iActualSpeed,
            iTargetSpeed = 1 << (int)CoscomVariableIndices.iTargetSpeed,
            iActualElevation = 1 << (int)CoscomVariableIndices.iActualElevation,
            iTargetElevation = 1 << (int)CoscomVariableIndices.iTargetElevation,
            iActualPower = 1 << (int)CoscomVariableIndices.iActualPower,
            iTargetPower = 1 << (int)CoscomVariableIndices.iTargetPower,
            iEnergyConsumption = 1 << (int)CoscomVariableIndices.iEnergyConsumption,
            iMET = 1 << (int)CoscomVariableIndices.iMET,
            iTime = 1 << (int)CoscomVariableIndices.iTime,
            iDistance = 1 << (int)CoscomVariableIndices.iDistance,
            iActualCadence = 1 << (int)CoscomVariableIndices.iActualCadence,
            iHeight = 1 << (int)CoscomVariableIndices.iHeight,
            iHeartRate = 1 << (int)CoscomVariableIndices.iHeartRate,
            iRRInterval = 1 << (int)CoscomVariableIndices.iRRInterval,
            iErrors = 1 << (int)CoscomVariableIndices.iErrors,
            iActualTorque = 1 << (int)CoscomVariableIndices.iActualTorque,
            iTargetTorque = 1 << (int)CoscomVariableIndices.iTargetTorque,
            iStepHeight = 1 << (int)CoscomVariableIndices.iStepHeight,
            iTargetCadence = 1 << (int)CoscomVariableIndices.iTargetCadene
        };

        /// <summary>
        /// Set only by SetEventMask. It stays 0 until then, so no change events are sent before the
        /// client subscribes.
        /// </summary>
        uint CurrenEventMask = 0;

        /// <summary>
        /// Sent to the client as a byte using the declaration order: Stop = 0, EmergencyStop = 1,
        /// Run = 2, Pause = 3. Reordering these changes the wire values.
        /// </summary>
        public enum ControlStateEnum
        {
            Stop,
            EmergencyStop,
            Run,
            Pause
        }
        
        /// <summary>
        /// Backing field of CurrentControlState. Starts at Stop until SetControlState first runs
        /// from an event.
        /// </summary>
        private ControlStateEnum MyCurrentControlState = ControlStateEnum.Stop;
        
        /// <summary>
        /// Key into the shared decline history. It holds the client address for TCP server
        /// transports, the configured address for TCP client transports and the port name for
        /// serial transports; any other transport keeps the initializer.
        /// </summary>
        private string MyIP = "";
        /// <summary>
        /// Static, so declines are tracked per address across every instance and reconnection. Each
        /// list is kept in time order by AddRequestControlDecline, and entries older than 60 s are
        /// trimmed from its front.
        /// </summary>
        static Dictionary<string, List<DateTime>> MyLastRequestControlDecline = new Dictionary<string, List<DateTime>>();

        /// <summary>
        /// Registers the id with the base class, derives the key for the decline history,
        /// subscribes to the machine events and creates the failsafe timer. The timer stays idle
        /// until control is granted.
        /// </summary>
        public coscomv4_Service_DeviceImplementation(ITransport i)
            : base(i)
        {
            // Post-increment: the first instance gets 0 and leaves IdCount at 1.
            MyID = IdCount++;
            SetID(MyID, i);
            // The chain is tested in this order; the first matching transport type decides the
            // key.
            if (i is TCPServerTransport)
            {
                MyIP = ((TCPServerTransport)i).getClienIP().ToString();                
            }
            else
                if (i is TCPTransport)
                {
                    MyIP = ((TCPTransport)i).GetParameter.Address;
                }
                else
                    if (i is SerialTransport)
                    {
                        MyIP = ((SerialTransport)i).Parameter.Port;
                    }
            // The static event keeps the speed and elevation handlers attached to whichever MSR
            // instance becomes active later.
            Logic.Control.MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // Simulates a switch from no instance to the current one, so SetMSREventHandlers only
            // adds handlers. Its null check on the old instance skips the removal step.
            MSRInterface_ActiveInstanceChanged(null, new Logic.Control.MSRInterface.EventArgsInstanceChanged(null , Logic.Control.MSRInterface.GetInstance));

            // Emergency stop on the MSRMini is only watched when that instance exists at
            // construction time. It feeds SetControlState, which also checks MSRMini itself.
            if (Logic.Control.MSR.MSRMini.GetInstanceExists & Logic.Control.MSR.MSRMini.GetInstanceExists)
            {
                Logic.Control.MSR.MSRMini.GetInstance.EmergencyStopChanged += GetInstance_EmergencyStopChanged;
            }
            // BasicControl's profile-state event recomputes the reported control state.
            // RMControl's profile-state event, two lines below, revokes control when a profile
            // stops.
            Logic.Control.BasicControl.GetInstance.CurrentProfileStateChanged += RMControl_CurrentProfileStateChanged;
            Logic.Control.RMControl.GetInstance.PowerChanged += RMControl_PowerChanged;
            Logic.Control.RMControl.GetInstance.CurrentProfileStateChanged += GetInstance_CurrentProfileStateChanged;
            Logic.HeartRate.HeartRateManager.Instance.HeartRateChanged += HeartRate_HeartRateChanged;

            // HBS events exist only on bicycle ergometers. On a bicycle, actual power can arrive
            // both from RMControl.PowerChanged and from HBS_ActualPowerChanged.
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                Logic.Control.Bicycle.HBSInterface.Instance.ActualPowerChanged += HBS_ActualPowerChanged;
                Logic.Control.Bicycle.HBSInterface.Instance.ActualRPMChanged += HBS_ActualRPMChanged;
                Logic.Control.Bicycle.HBSInterface.Instance.ActualTorqueChanged += HBS_ActualTorqueChanged;
                Logic.Control.Bicycle.HBSInterface.Instance.TargetPowerChanged += HBS_TargetPowerChanged;
                Logic.Control.Bicycle.HBSInterface.Instance.TargetTorqueChanged += HBS_TargetTorqueChanged;
                Logic.Control.Bicycle.HBSInterface.Instance.TargetRPMChanged += HBS_TargetRPMChanged;
            }
            Logic.Service.ErrorManagement.GetInstance.CurrentErrorsChanged += ErrorManagement_CurrentErrorsChanged;
            Logic.Service.ErrorManagement.GetInstance.CurrentServiceNotesChanged += ErrorManagement_CurrentErrorsChanged;
            // Raised for every client, so its handler filters on its own Id.
            ProtocolManagement.Instance.ExternalControlsAllowedStateChanged += ProtocolManagement_ExternalControlsChanged;
            GUI.Common.ClockGenerator.GetInstance.SecondTimer += ClockGenerator_SecondTimer;

            // Timer(callback) starts with an infinite due time, so nothing fires until
            // ProtocolManagement_ExternalControlsChanged arms it.
            lock (this)
            {
                MyFailsafeTimer = new Timer(MyResetTimerCallback);
            }
        }

        /// <summary>
        /// Handles emergency-stop changes from the MSRMini. It only recomputes the reported control
        /// state and does not revoke control, unlike the main MSR handler.
        /// </summary>
        private void GetInstance_EmergencyStopChanged(object sender, Logic.Control.QuickStopsEventArgs e)
        {
            SetControlState();
        }
        /// <summary>
        /// Revokes this client's control when the RMControl profile changes from any other state
        /// into Stopped, for example Running to Stopped. Stopped to Stopped does nothing.
        /// </summary>
        private void GetInstance_CurrentProfileStateChanged(object sender, Logic.Control.ProfileStateChangedEventArgs e)
        {
            if (e.OldState != Logic.Control.ProfileState.Stopped & e.NewState == Logic.Control.ProfileState.Stopped)
            {
                ProtocolManagement.Instance.SetExternalControlAllowed(Id, RequestControlState.NotAllowed, false);
            }
        }
        /// <summary>
        /// Moves the six MSR subscriptions from the old active instance to the new one. The
        /// removals must name exactly the handlers added here, or events from the old instance keep
        /// arriving.
        /// </summary>
        private void SetMSREventHandlers(Logic.Control.IMSRInterface old, Logic.Control.IMSRInterface newI)
        {
            if (old != null)
            {
                old.ActualSpeedChanged -= MSRInterface_ActualSpeedChanged;
                old.DisplayMeasuredSpeedChanged -= GetInstance_DisplayMeasuredSpeedChanged;
                old.TargetSpeedChanged -= MSRInterface_TargetSpeedChanged;
                old.ActualElevationGradeChanged -= MSRInterface_ActualElevationGradeChanged;
                old.TargetElevationChanged -= MSRInterface_TargetElevationChanged;
                old.EmergencyStopChanged -= GetInstance_EmergencyStopChanged1;
            }

            newI.ActualSpeedChanged += MSRInterface_ActualSpeedChanged;
            newI.DisplayMeasuredSpeedChanged += GetInstance_DisplayMeasuredSpeedChanged;
            newI.TargetSpeedChanged += MSRInterface_TargetSpeedChanged;
            newI.ActualElevationGradeChanged += MSRInterface_ActualElevationGradeChanged;
            newI.TargetElevationChanged += MSRInterface_TargetElevationChanged;
            newI.EmergencyStopChanged += GetInstance_EmergencyStopChanged1;

        }
        /// <summary>
        /// Forwards instance switches to SetMSREventHandlers; the constructor also calls it once
        /// with a null old instance.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, Logic.Control.MSRInterface.EventArgsInstanceChanged e)
        {
            SetMSREventHandlers(e.OldInstance, e.NewInstance);
        }

        /// <summary>
        /// Sends the measured display speed only when a speed sensor is enabled and the
        /// external-interface speed-indication option is set to 1. MSRInterface_ActualSpeedChanged
        /// covers exactly the opposite case, so only one speed source feeds the actual-speed
        /// variable at a time. The value is rounded to 4 decimals in m/s.
        /// </summary>
        private void GetInstance_DisplayMeasuredSpeedChanged(object sender, Logic.Control.SpeedValueEventArgs e)
        {
            if (Service.OptionsManagement.GetInstance.GetOptionBoolValue(Service.OptionsManagement.AvailableOptions.RM_SpeedSensor_146)
                && Service.OptionsManagement.GetInstance.GetOptionSelectionValue(Service.OptionsManagement.AvailableOptions.RM_SpeedIndicationExternalInterfaces_171) == 1
                && ((CurrenEventMask & (UInt32)VariableIndices.iActualSpeed) == (UInt32)VariableIndices.iActualSpeed))
            {
                Update_BasicRemoteService_ActualSpeed(Math.Round(e.NewValue.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms), 4));
            }
        }
        /// <summary>
        /// Exposes the base-class IsLegalized flag, which also decides how DoHandleResetFailsafe
        /// re-arms the timer.
        /// </summary>
        public bool GetParaControlLegalized()
        {
            return IsLegalized;
        }
        /// <summary>
        /// Ignores the event arguments and reads RMControl's current power, rounded to whole watts;
        /// for example, 152.5 W becomes 152 under Math.Round's default to-even rule.
        /// </summary>
        private void RMControl_PowerChanged(object sender, EventArgs e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iActualPower) == (UInt32)VariableIndices.iActualPower)
            {
                Update_BasicRemoteService_ActualPower((Int32)Math.Round(Logic.Control.RMControl.GetInstance.CurrentPower.GetValue(Logic.BaseUnits.PowerValue.PowerUnitEnum.W),0));
            }
        }

        /// <summary>
        /// Sends each RR interval of the new reading as its own update, in list order, and only
        /// then the heart rate. A reading with a null or empty list sends no RR update.
        /// </summary>
        private void HeartRate_HeartRateChanged(object sender, Logic.HeartRate.HeartRateEventArgs e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iRRInterval) == (UInt32)VariableIndices.iRRInterval)
            {
                if (e.NewHeartRate.RRIntervalls != null)
                    if (e.NewHeartRate.RRIntervalls.Count > 0)
                        foreach (var v in e.NewHeartRate.RRIntervalls)
                            Update_BasicRemoteService_RRInterval(v);
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iHeartRate) == (UInt32)VariableIndices.iHeartRate)
            {
                Update_BasicRemoteService_HeartRate(e.NewHeartRate.Value);
            }
        }

        /// <summary>
        /// Sends the active errors followed by the service notes as one string. Each entry
        /// contributes the first four characters of its ToString text, separated by ';'. For
        /// example, a single error E151_FU_Error gives "E151", and two entries give "AAAA;BBBB".
        /// With nothing active, an empty string is sent.
        /// </summary>
        private void ErrorManagement_CurrentErrorsChanged(object sender, EventArgs e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iErrors) == (UInt32)VariableIndices.iErrors)
            {
                string result = "";                
                foreach (var er in Service.ErrorManagement.GetInstance.CurrentErrors)
                {
                    result += (result.Length == 0 ? "" : ";") + er.ToString().Substring(0, 4);
                }
                foreach (var er in Service.ErrorManagement.GetInstance.CurrentServiceNotes)
                {
                    result += (result.Length == 0 ? "" : ";") + er.ToString().Substring(0, 4);
                }
                Update_BasicRemoteService_Errors(result);
            }
        }

        /// <summary>
        /// The target rpm arrives as a double and is rounded to an integer cadence. The default
        /// to-even rule turns 89.5 into 90 and 88.5 into 88.
        /// </summary>
        private void HBS_TargetRPMChanged(object sender, double e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iTargetCadence) == (UInt32)VariableIndices.iTargetCadence)
            {
                Update_BasicRemoteService_TargetCadence((Int32)Math.Round(e));
            }
        }

        /// <summary>
        /// Target torque is sent unrounded, as received; the snapshot and getter round it instead.
        /// </summary>
        private void HBS_TargetTorqueChanged(object sender, double e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iTargetTorque) == (UInt32)VariableIndices.iTargetTorque)
            {
                Update_BasicRemoteService_TargetTorque(e);
            }
        }

        /// <summary>
        /// Converts the new target power to watts and rounds it to a whole number.
        /// </summary>
        private void HBS_TargetPowerChanged(object sender, Logic.Control.Bicycle.PowerValueEventArgs e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iTargetPower) == (UInt32)VariableIndices.iTargetPower)
            {
                Update_BasicRemoteService_TargetPower((Int32)Math.Round(e.NewValue.GetValue(Logic.BaseUnits.PowerValue.PowerUnitEnum.W),0));
            }
        }

        /// <summary>
        /// Actual torque is passed through unrounded, like the target torque.
        /// </summary>
        private void HBS_ActualTorqueChanged(object sender, double e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iActualTorque) == (UInt32)VariableIndices.iActualTorque)
            {
                Update_BasicRemoteService_ActualTorque(e);
            }
        }

        /// <summary>
        /// The rpm value is rounded to a whole cadence, e.g. 71.6 becomes 72.
        /// </summary>
        private void HBS_ActualRPMChanged(object sender, double e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iActualCadence) == (UInt32)VariableIndices.iActualCadence)
            {
                Update_BasicRemoteService_Cadence((Int32)Math.Round(e, 0));
            }
        }

        /// <summary>
        /// The cast truncates toward zero instead of rounding, so 152.9 W is sent as 152.
        /// RMControl_PowerChanged rounds instead.
        /// </summary>
        private void HBS_ActualPowerChanged(object sender, Logic.Control.Bicycle.PowerValueEventArgs e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iActualPower) == (UInt32)VariableIndices.iActualPower)
            {
                Update_BasicRemoteService_ActualPower((Int32)e.NewValue.GetValue(Logic.BaseUnits.PowerValue.PowerUnitEnum.W));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the one-shot failsafe timer elapses, meaning the
        /// client did not re-arm it in time. It does nothing on the debug interface or when this
        /// client no longer holds control.
        /// </summary>
        private void MyResetTimerCallback(object o)
        {
            if (!ProtocolManagement.Instance.IsDEBUG_Interface)
            {
                if (ProtocolManagement.Instance.Get_ControlAllowed(Id))
                {
                    // Seconds since the base class set ParaControlIsReadySet; this is the grace
                    // window for a client whose ParaControl side is not ready yet.
                    double pw = DateTime.Now.Subtract(ParaControlIsReadySet).TotalSeconds;
                    // While not ready and within 45 s, the timer is simply re-armed for another
                    // second. For example, at 10 s the check repeats at 11 s; once 45 s have
                    // passed, the failsafe runs even if the client never became ready.
                    if(!ParaControlIsReady & pw < 45)
                    {                      
                        MyFailsafeTimer.Change(1000, 0);
                        return;
                    }

                    Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.ShortTermError, "External control caused fail safe timeout. ID: " + Id.ToString());
                    // Control is withdrawn before the machine failsafe runs. That revocation also
                    // raises ExternalControlsAllowedStateChanged, whose handler here stops the
                    // timer and clears the reset bookkeeping.
                    ProtocolManagement.Instance.SetExternalControlAllowed(Id, RequestControlState.NotAllowed, true);
                    // Both perturbation modes are set to NotAllowed for this Id, so a lapsed
                    // client cannot leave them enabled.
                    Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.SetPerturbationState(Logic.Control.Treadmill.HighPerformance.Perturbation.PerturbationStateEnum.NotAllowed, Id, false);
                    Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.SetHighAccelerationState(Logic.Control.Treadmill.HighPerformance.Perturbation.PerturbationStateEnum.NotAllowed, Id, false);
                    // The description is read after control was revoked above;
                    // FireFailsafeDueClosingConnection reads it before revoking.
                    Logic.Control.BasicControl.GetInstance.HandleFailsafe(ProtocolManagement.Instance.GetProtocolDescription(Id));
                }
            }
        }
        /// <summary>
        /// Posses FailSafe immediately. Without timer.
        /// </summary>
        public void FireFailsafeDueClosingConnection()
        {
            // Takes the same path as the timer callback, but immediately and without the 45 s
            // readiness grace or the perturbation resets. The machine failsafe runs on a
            // thread-pool task, so the caller does not wait for it.
            if (!ProtocolManagement.Instance.IsDEBUG_Interface)
            {
                if (ProtocolManagement.Instance.Get_ControlAllowed(Id))
                {
                    Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.ShortTermError, "External control caused fail safe timeout. ID: " + Id.ToString());
                    // Read before control is revoked, and captured by the lambda, so
                    // HandleFailsafe gets the description as it was while this client still held
                    // control.
                    string ProtocolDesription = ProtocolManagement.Instance.GetProtocolDescription(Id);
                    ProtocolManagement.Instance.SetExternalControlAllowed(Id, RequestControlState.NotAllowed, true);
                    Task.Run(new Action(()=>Logic.Control.BasicControl.GetInstance.HandleFailsafe(ProtocolDesription)));                    
                }
            }
        }

        /// <summary>
        /// Polls the counters once per second. It sends a value only when it differs from the last
        /// one sent. The Last* fields start at their type's minimum, so the first tick after a bit
        /// is enabled sends the current value.
        /// </summary>
        private void ClockGenerator_SecondTimer(object sender, EventArgs e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iEnergyConsumption) == (UInt32)VariableIndices.iEnergyConsumption)
            {
                // Energy is compared unrounded in kJ, so any change at all triggers an update.
                double ec = Logic.Control.BasicControl.GetInstance.CurrentEnergyConsumption.GetValue(Logic.BaseUnits.EnergyValue.EnergyUnitEnum.kj);
                if (ec != LastEventedEnergyConsumption)
                {
                    Update_BasicRemoteService_EnergyConsumption(ec);
                    LastEventedEnergyConsumption = ec;
                }
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iMET) == (UInt32)VariableIndices.iMET)
            {
                double met = Logic.Control.BasicControl.GetInstance.CurrentMET;
                if (LastEventedMET != met)
                {
                    Update_BasicRemoteService_MET(met);
                    LastEventedMET = met;
                }
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iTime) == (UInt32)VariableIndices.iTime)
            {
                // Profile time is an integer and counts only the current run.
                int time = Logic.Control.BasicControl.GetInstance.CurrentProfileTimeInThisRun;
                if (LastEventedTime != time)
                {
                    Update_BasicRemoteService_Time(time);
                    LastEventedTime = time;
                }
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iHeight) == (UInt32)VariableIndices.iHeight)
            {
                // Altitude difference in metres. Unlike SendInitialVariables, this path does not
                // test it for null.
                double h = Logic.Control.BasicControl.GetInstance.CurrentWorkoutAltitudeDifference.GetValue(Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m);
                if (LastEventedHeight != h)
                {
                    Update_BasicRemoteService_Height(h);
                    LastEventedHeight = h;
                }
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iDistance) == (UInt32)VariableIndices.iDistance)
            {
                double d = Logic.Control.BasicControl.GetInstance.CurrentWorkoutDistance.GetValue(Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m);
                if (LastEventedDistance != d)
                {
                    Update_BasicRemoteService_Distance(d);
                    LastEventedDistance = d;
                }
            }
        }

        /// <summary>
        /// Last values sent by ClockGenerator_SecondTimer. They are not reset by SetEventMask,
        /// whose snapshot already sends the current values directly.
        /// </summary>
        private double LastEventedEnergyConsumption = double.MinValue;
        private double LastEventedMET = double.MinValue;
        private int LastEventedTime = int.MinValue;
        private double LastEventedHeight = double.MinValue;
        private double LastEventedDistance = double.MinValue;

        /// <summary>
        /// Sends the target elevation in percent, unrounded.
        /// </summary>
        private void MSRInterface_TargetElevationChanged(object sender, Logic.Control.ElevationValueEventArgs e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iTargetElevation) == (UInt32)VariableIndices.iTargetElevation)
            {
                Update_BasicRemoteService_TargetElevation(e.NewValue.GetValue(Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent));
            }
        }

        /// <summary>
        /// Sends the actual elevation grade in percent, unrounded.
        /// </summary>
        private void MSRInterface_ActualElevationGradeChanged(object sender, Logic.Control.ElevationValueEventArgs e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iActualElevation) == (UInt32)VariableIndices.iActualElevation)
            {
                Update_BasicRemoteService_ActualElevation(e.NewValue.GetValue(Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent));
            }
        }

        /// <summary>
        /// Rounds the target speed in m/s to the protocol library's DecimalDigitsForValues.
        /// </summary>
        private void MSRInterface_TargetSpeedChanged(object sender, Logic.Control.SpeedValueEventArgs e)
        {
            if ((CurrenEventMask & (UInt32)VariableIndices.iTargetSpeed) == (UInt32)VariableIndices.iTargetSpeed)
            {
                Update_BasicRemoteService_TargetSpeed(Math.Round(e.NewValue.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms),
                    XDOP.Core.Common.DecimalDigitsForValues));
            }
        }

        /// <summary>
        /// Reacts only to changes for this Id. Granting control arms the failsafe timer; any other
        /// state disarms it and resets the reset bookkeeping. In both cases the new state is pushed
        /// to the client as a byte if its mask bit is set.
        /// </summary>
        private void ProtocolManagement_ExternalControlsChanged(object sender, ControlStatusChangedEventArgs e)
        {
            if (e.ID == Id)
            {
                if (e.RequestControlState == RequestControlState.Allowed)
                {
                    lock (this)
                    {
                        Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.ShortTerm, "Activate Failsafe timer. ID: " + Id.ToString());
                        // Change(1000, 0) fires once after one second, because a period of 0
                        // disables repetition. The client has one second to call ResetFailsafe
                        // before MyResetTimerCallback runs.
                        MyFailsafeTimer.Change(IsLegalized ? 1000 : 1000, 0);
                    }
                }
                else
                {
                    if (MyFailsafeTimer != null)
                    {
                        Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.ShortTerm, "Deactivate Failsafe timer. ID: " + Id.ToString());
                        // Timeout.Infinite for both arguments stops the timer without disposing
                        // it, so a later grant can arm it again.
                        MyFailsafeTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    // Clearing these makes the next grant start over: the next reset logs "First
                    // ext. Failsafe reset" again, and a legalized client must send an explicit
                    // reset before ordinary re-arming resumes.
                    FirstResetFailsafeSet = false;
                    LastFailsafeReset = DateTime.MinValue;
                }
                if ((CurrenEventMask & (UInt32)VariableIndices.iControlAllowed) == (UInt32)VariableIndices.iControlAllowed)
                {
                    Update_BasicRemoteService_ControlAllowed((byte)e.RequestControlState);
                }
            }
        }

        /// <summary>
        /// Time of the latest failsafe reset for this grant. DateTime.MinValue means none since
        /// control was granted.
        /// </summary>
        private DateTime LastFailsafeReset = DateTime.MinValue;

        /// <summary>
        /// Re-arms the one-second failsafe timer while control is Allowed. For a client that is not
        /// legalized, every call re-arms it. For a legalized client, calls with isResetAction false
        /// only re-arm after one explicit reset has set FirstResetFailsafeSet. Example: a legalized
        /// client whose first call passes false leaves the timer running toward the failsafe. A
        /// later call with true re-arms it and lets false calls re-arm from then on.
        /// </summary>
        public override void DoHandleResetFailsafe(bool isResetAction)
        {
            // Outside an Allowed grant there is no armed timer to extend, so the call is silently
            // ignored here; BasicRemoteService_ResetFailsafe reports it as an error instead.
            if (ProtocolManagement.Instance.Get_ControlState(Id) != RequestControlState.Allowed)
                return;
            lock (this)
            {
                // '|' binds tighter than '||', so this reads !IsLegalized ||
                // (FirstResetFailsafeSet | isResetAction); both groupings give the same result.
                if (!IsLegalized || FirstResetFailsafeSet | isResetAction)
                {
                    if (MyFailsafeTimer != null)
                    {
                        MyFailsafeTimer.Change(1000, 0);
                    }
                }
                // The flag is set after the re-arm test, so the explicit reset itself re-arms
                // through isResetAction, not through the flag.
                if (isResetAction)
                {
                    FirstResetFailsafeSet = true;
                }
                if (LastFailsafeReset == DateTime.MinValue)
                {
                    Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.ShortTerm, "First ext. Failsafe reset. ID: " + Id.ToString());
                }                
                LastFailsafeReset = DateTime.Now;
            }
        }

        /// <summary>
        /// Handles emergency-stop and quick-stop changes from the active MSR instance. While the
        /// base reports the connection running, an active stop revokes this client's control. The
        /// revocation runs on a thread-pool task, and exceptions from it are only logged. The
        /// control state is recomputed either way.
        /// </summary>
        private void GetInstance_EmergencyStopChanged1(object sender, Logic.Control.QuickStopsEventArgs e)
        {
            if (e.NewValue.EStop | e.NewValue.QS)
            {
                if (IsRunning)
                {
                    Task.Run(new Action(() =>
                    {
                        try
                        {
                            ProtocolManagement.Instance.SetExternalControlAllowed(Id, RequestControlState.NotAllowed, false);
                        }
                        catch (Exception ex)
                        {
                            Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.ShortTermError, "ERRROR: " + ex.Message + ", " + ex.StackTrace);
                        }
                    }));                    
                }
            }
            SetControlState();
        }

        /// <summary>
        /// Derives the reported control state by priority. Emergency stop or quick stop on the main
        /// MSR wins, then the same on the MSRMini if it exists. After that, Running, Frozen or
        /// FrozenNullSpeed map to Run, Paused maps to Pause, and every other profile state maps to
        /// Stop. For example, a frozen profile with no stop active reports Run.
        /// </summary>
        private void SetControlState()
        {
            if (Logic.Control.MSRInterface.GetInstance.CurrentQuickStopAndEStop.EStop || Logic.Control.MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS)
            {
                CurrentControlState = ControlStateEnum.EmergencyStop;
                return;
            }
            else
            {
                if (Logic.Control.MSR.MSRMini.GetInstanceExists)
                {
                    if (Logic.Control.MSR.MSRMini.GetInstance.CurrentQuickStopAndEStop.EStop || Logic.Control.MSR.MSRMini.GetInstance.CurrentQuickStopAndEStop.QS)
                    {
                        CurrentControlState = ControlStateEnum.EmergencyStop;
                        return;
                    }
                }
            }
            if (Logic.Control.BasicControl.GetInstance.CurrentProfileState == Logic.Control.ProfileState.Running)
            {
                CurrentControlState = ControlStateEnum.Run;
                return;
            }
            else
                if (Logic.Control.BasicControl.GetInstance.CurrentProfileState == Logic.Control.ProfileState.Frozen | Logic.Control.BasicControl.GetInstance.CurrentProfileState == Logic.Control.ProfileState.FrozenNullSpeed)
                {
                    CurrentControlState = ControlStateEnum.Run;
                    return;
                }
                else
                    if (Logic.Control.BasicControl.GetInstance.CurrentProfileState == Logic.Control.ProfileState.Paused)
                    {
                        CurrentControlState = ControlStateEnum.Pause;
                        return;
                    }
                    else
                    {
                        CurrentControlState = ControlStateEnum.Stop;
                        return;
                    }
        }
        /// <summary>
        /// The setter pushes an update only on an actual change and only when the ControlStatus
        /// mask bit is set, so repeated SetControlState calls with the same outcome send nothing.
        /// </summary>
        public ControlStateEnum CurrentControlState
        {
            get { return MyCurrentControlState; }
            set
            {
                if (MyCurrentControlState == value)
                    return;
                MyCurrentControlState = value;
                if ((CurrenEventMask & (UInt32)VariableIndices.iControlStatus) == (UInt32)VariableIndices.iControlStatus)
                {
                    Update_BasicRemoteService_ControlStatus((byte)value);
                }
            }
        }
        /// <summary>
        /// Recomputes the reported control state on every BasicControl profile-state change.
        /// </summary>
        private void RMControl_CurrentProfileStateChanged(object sender, Logic.Control.ProfileStateChangedEventArgs e)
        {
            SetControlState();
        }
        /// <summary>
        /// Sends the MSR's actual speed only when the sensor-display condition used by
        /// GetInstance_DisplayMeasuredSpeedChanged is false, so the two handlers never both feed
        /// the actual-speed variable. The value is rounded to DecimalDigitsForValues.
        /// </summary>
        private void MSRInterface_ActualSpeedChanged(object sender, Logic.Control.SpeedValueEventArgs e)
        {
            if (!(Service.OptionsManagement.GetInstance.GetOptionBoolValue(Service.OptionsManagement.AvailableOptions.RM_SpeedSensor_146)
                && Service.OptionsManagement.GetInstance.GetOptionSelectionValue(Service.OptionsManagement.AvailableOptions.RM_SpeedIndicationExternalInterfaces_171) == 1)
                && ((CurrenEventMask & (UInt32)VariableIndices.iActualSpeed) == (UInt32)VariableIndices.iActualSpeed))
            {
            {
            Update_BasicRemoteService_ActualSpeed(Math.Round(e.NewValue.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms),
                XDOP.Core.Common.DecimalDigitsForValues));
            }
            }
        }

        /// <summary>
        /// Needs control. Any exception from the beep is replaced by code 111 with an empty
        /// message, so the caller loses the original details.
        /// </summary>
        public override void BasicRemoteService_Beep(byte Duration)
        {
            if (!ProtocolManagement.Instance.Get_ControlAllowed(Id))
            {
                throw new XDOPDeviceException(new XDOPErrorCode(133, "Control not allowed"));
            }
            try
            {
                Logic.Control.Sounds.Instance.Beep(Duration, false, false, false);
            }
            catch(Exception)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(111, ""));                
            }
        }
        /// <summary>
        /// Treadmill only. The minimum is fixed at 0.01, and the maximum is the configured maximum
        /// acceleration rounded to two decimals.
        /// </summary>
        public override void BasicRemoteService_GetAccelDecelRange(ref double MinAcceleration, ref double MaxAcceleration)
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    MinAcceleration = 0.01;
                    MaxAcceleration = Math.Round(Service.OptionsManagement.GetInstance.MaxAcceleration.GetValue(Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact), 2);
                    break;
                default:
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// The device-type string is the same in all three branches; only Variant tells machines
        /// apart: 4 for a bicycle ergometer, 1 for a ladder ergometer and 0 for anything else. The
        /// bicycle test comes first, so it decides if both flags were set. Serial number and
        /// firmware version come from string options.
        /// </summary>
        public override void BasicRemoteService_GetDeviceInformation(ref string DeviceType, ref uint Variant, ref string SerialNumber, ref string FirmwareVersion)
        {
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                DeviceType = "urn:schemas-galdevia-org:device:MCU6coscomV4:1";
                Variant = 4;
            }
            else
                if (Service.OptionsManagement.IsLadderErgometer)
                {
                    DeviceType = "urn:schemas-galdevia-org:device:MCU6coscomV4:1";
                    Variant = 1;
                }
                else
                {
                    DeviceType = "urn:schemas-galdevia-org:device:MCU6coscomV4:1";
                    Variant = 0;
                }
            SerialNumber = ((Service.OptionString)Service.OptionsManagement.GetInstance.GetOption(Service.OptionsManagement.AvailableOptions.Basic_SerialNumber_341, typeof(Service.OptionString))).Value;
            FirmwareVersion = ((Service.OptionString)Service.OptionsManagement.GetInstance.GetOption(Service.OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001, typeof(Service.OptionString))).Value;
        }

        /// <summary>
        /// Treadmill only. Both limits are the configured elevation range in percent, rounded to
        /// two decimals.
        /// </summary>
        public override void BasicRemoteService_GetElevationRange(ref double MinimalElevation, ref double MaximalElevation)
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    MinimalElevation = Math.Round(Service.OptionsManagement.GetInstance.MinElevation.GetValue(Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent), 2);
                    MaximalElevation = Math.Round(Service.OptionsManagement.GetInstance.MaxElevation.GetValue(Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent), 2);
                    break;
                default:
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Treadmill only. The limits cover every belt direction, in m/s rounded to three decimals;
        /// the maximum is requested with its argument set to true.
        /// </summary>
        public override void BasicRemoteService_GetSpeedRange(ref double MinimalSpeed, ref double MaximalSpeed)
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    MinimalSpeed = Math.Round(Service.OptionsManagement.GetInstance.GetMinSpeedAnyDirection().GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms), 3);
                    MaximalSpeed = Math.Round(Service.OptionsManagement.GetInstance.GetMaxSpeedAnyDirection(true).GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms), 3);
                    break;
                default:
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Treadmill only. It reads the active MSR's actual elevation grade in percent, rounded to
        /// two decimals.
        /// </summary>
        public override void BasicRemoteService_Get_ActualElevation(ref double ActualElevation)
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    ActualElevation = Math.Round(
                        Logic.Control.MSRInterface.GetInstance.ActualElevationGrade.GetValue(Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent), 2);
                    break;
                default:
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// A bicycle reports the HBS measurement and any other machine reports RMControl's computed
        /// power. Both are rounded to whole watts.
        /// </summary>
        public override void BasicRemoteService_Get_ActualPower(ref int ActualPower)
        {
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                ActualPower = (Int32)Math.Round(
                    Logic.Control.Bicycle.HBSInterface.Instance.ActualPower.GetValue(
                    Logic.BaseUnits.PowerValue.PowerUnitEnum.W),0);
            }
            else
            {
                ActualPower = (Int32)Math.Round(
                    Logic.Control.RMControl.GetInstance.CurrentPower.GetValue(
                    Logic.BaseUnits.PowerValue.PowerUnitEnum.W),0);
            }
        }

        /// <summary>
        /// Treadmill only. It picks the same source as the event handlers and the snapshot: the
        /// sensor's display speed when the sensor option is on and speed indication is set to 1,
        /// otherwise the drive's actual speed. Both are rounded to two decimals.
        /// </summary>
        public override void BasicRemoteService_Get_ActualSpeed(ref double ActualSpeed)
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    // Prüfung ob SpeedSensor vorhanden und an externen Interfaces auswählbar
                    if (Service.OptionsManagement.GetInstance.GetOptionBoolValue(Service.OptionsManagement.AvailableOptions.RM_SpeedSensor_146) &&
                        Service.OptionsManagement.GetInstance.GetOptionSelectionValue(Service.OptionsManagement.AvailableOptions.RM_SpeedIndicationExternalInterfaces_171) == 1)
                    {
                        ActualSpeed = Math.Round(Logic.Control.MSRInterface.GetInstance.DisplayMeasuredSpeed.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms), 2);
                    }
                    else
                    {
                        ActualSpeed = Math.Round(Logic.Control.MSRInterface.GetInstance.ActualSpeed.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms), 2);
                    }
                    break;
                default:
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Bicycle only. Actual torque is rounded to two decimals.
        /// </summary>
        public override void BasicRemoteService_Get_ActualTorque(ref double ActualTorque)
        {
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                ActualTorque = Math.Round(Logic.Control.Bicycle.HBSInterface.Instance.ActualTorque,2);
            }
            else
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Bicycle only. Target rpm is rounded to an integer.
        /// </summary>
        public override void BasicRemoteService_Get_TargetCadence(ref int Cadence)
        {
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                Cadence = (int)Math.Round(Logic.Control.Bicycle.HBSInterface.Instance.TargetRPM);
            }
            else
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Bicycle only. Actual rpm is rounded to an integer.
        /// </summary>
        public override void BasicRemoteService_Get_ActualCadence(ref int Cadence)
        {
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                Cadence = (int)Math.Round(Logic.Control.Bicycle.HBSInterface.Instance.ActualRPM);
            }
            else
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Returns the grant state held by ProtocolManagement for this Id, as the same byte pushed
        /// by ProtocolManagement_ExternalControlsChanged.
        /// </summary>
        public override void BasicRemoteService_Get_ControlAllowed(ref byte ControlAllowed)
        {
            ControlAllowed = (byte)ProtocolManagement.Instance.Get_ControlState(Id);
        }

        /// <summary>
        /// Returns the cached state last computed by SetControlState; it is not recomputed here.
        /// </summary>
        public override void BasicRemoteService_Get_ControlStatus(ref byte ControlStatus)
        {
            ControlStatus = (byte)CurrentControlState;
        }

        /// <summary>
        /// Treadmill only. Workout distance is returned in metres, rounded to two decimals.
        /// </summary>
        public override void BasicRemoteService_Get_Distance(ref double Distance)
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    Distance = Math.Round(Logic.Control.BasicControl.GetInstance.CurrentWorkoutDistance.GetValue(Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m), 2);
                    break;
                default:
                    // for bicycle and ladder nothing to do!
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        public override void BasicRemoteService_Get_EnergyConsumption(ref double EnergyConsumption)
        {
            EnergyConsumption = Math.Round(Logic.Control.BasicControl.GetInstance.CurrentEnergyConsumption.GetValue(Logic.BaseUnits.EnergyValue.EnergyUnitEnum.kj), 2);
        }

        /// <summary>
        /// Builds the same ';'-joined four-character codes as ErrorManagement_CurrentErrorsChanged.
        /// Here the lock on the CurrentErrors collection is held while both lists are read.
        /// </summary>
        public override void BasicRemoteService_Get_Errors(ref string Errors)
        {
            string result = "";
            lock (Service.ErrorManagement.GetInstance.CurrentErrors)
            {
                foreach (var er in Service.ErrorManagement.GetInstance.CurrentErrors)
                {
                    result += (result.Length == 0 ? "" : ";") + er.ToString().Substring(0, 4);
                }
                foreach (var er in Service.ErrorManagement.GetInstance.CurrentServiceNotes)
                {
                    result += (result.Length == 0 ? "" : ";") + er.ToString().Substring(0, 4);
                }
            }
            Errors = result;
        }

        /// <summary>
        /// Returns the heart-rate manager's current value unchanged.
        /// </summary>
        public override void BasicRemoteService_Get_HeartRate(ref uint HeartRate)
        {
            HeartRate = Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate.Value;
        }

        /// <summary>
        /// Rejected only on bicycle ergometers, so treadmills and ladder ergometers both report the
        /// altitude difference in metres.
        /// </summary>
        public override void BasicRemoteService_Get_Height(ref double Height)
        {
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
            Height = Math.Round(Logic.Control.BasicControl.GetInstance.CurrentWorkoutAltitudeDifference.GetValue(Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m), 2);
        }

        public override void BasicRemoteService_Get_MET(ref double MET)
        {
            MET = Math.Round(Logic.Control.BasicControl.GetInstance.CurrentMET, 2);
        }

        /// <summary>
        /// Returns the most recent RR interval of the current reading, or 0 when the list is null
        /// or empty.
        /// </summary>
        public override void BasicRemoteService_Get_RRInterval(ref uint RRInterval)
        {
            if (Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate.RRIntervalls != null &&
                Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate.RRIntervalls.Count > 0)
            {
                RRInterval = Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate.RRIntervalls.Last();
            }
            else
            {
                RRInterval = 0;
            }
        }

        /// <summary>
        /// Ladder only. The step-distance option is a double, and the cast drops its fractional
        /// part, so 25.8 becomes 25.
        /// </summary>
        public override void BasicRemoteService_Get_StepHeight(ref int StepHeight)
        {
            if (Service.OptionsManagement.IsLadderErgometer)
            {
                StepHeight = (int)((Service.OptionDouble)Service.OptionsManagement.GetInstance.GetOption(Service.OptionsManagement.AvailableOptions.LE_LadderStepDistance_369, typeof(Service.OptionDouble))).Value;
            }
            else
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Rejected only on bicycle ergometers. It reads the MSR target elevation in percent,
        /// rounded to two decimals.
        /// </summary>
        public override void BasicRemoteService_Get_TargetElevation(ref double TargetElevation)
        {
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
            TargetElevation = Math.Round(Logic.Control.MSRInterface.GetInstance.TargetElevation.GetValue(Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent), 2);
        }

        /// <summary>
        /// Bicycle only. Target power is rounded to whole watts.
        /// </summary>
        public override void BasicRemoteService_Get_TargetPower(ref int TargetPower)
        {
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                TargetPower = (Int32)Math.Round(
                    Logic.Control.Bicycle.HBSInterface.Instance.TargetPower.GetValue(
                    Logic.BaseUnits.PowerValue.PowerUnitEnum.W),0);
            }
            else
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Treadmill only. Target speed in m/s is rounded to two decimals.
        /// </summary>
        public override void BasicRemoteService_Get_TargetSpeed(ref double TargetSpeed)
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    TargetSpeed = Math.Round(Logic.Control.MSRInterface.GetInstance.TargetSpeed.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms), 2);
                    break;
                default:
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Bicycle only. Target torque is rounded to two decimals.
        /// </summary>
        public override void BasicRemoteService_Get_TargetTorque(ref double TargetTorque)
        {
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                TargetTorque = Math.Round(Logic.Control.Bicycle.HBSInterface.Instance.TargetTorque,2);
            }
            else
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Returns the profile time of the current run, as polled by ClockGenerator_SecondTimer.
        /// </summary>
        public override void BasicRemoteService_Get_Time(ref int Time)
        {
            Time = Logic.Control.BasicControl.GetInstance.CurrentProfileTimeInThisRun;
        }

        /// <summary>
        /// Treadmill only, and control must be held. It freezes the elevation through the MSR.
        /// </summary>
        public override void BasicRemoteService_HoldElevation()
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    if (!ProtocolManagement.Instance.Get_ControlAllowed(Id))
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(133, "Control not allowed"));
                    }
                    Logic.Control.MSRInterface.GetInstance.HoldElevation();
                    break;
                default:
                    // nothing vor bicycle and ladder to do!
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }


        /// <summary>
        /// Treadmill only, and control must be held. It freezes the speed through the MSR.
        /// </summary>
        public override void BasicRemoteService_HoldSpeed()
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    if (!ProtocolManagement.Instance.Get_ControlAllowed(Id))
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(133, "Control not allowed"));
                    }
                    Logic.Control.MSRInterface.GetInstance.HoldSpeed();
                    break;
                default:
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }





        /// <summary>
        /// Returns the declines from this client's key within the last 60 s. It first drops older
        /// entries from the front of the shared list, and the list returned is the stored one. With
        /// no entry for the key, a fresh empty list is returned and nothing is stored. Example:
        /// declines at 0 s, 30 s and 70 s queried at 75 s. The first is 75 s old and removed, the
        /// second is 45 s old and stops the loop, so two remain.
        /// </summary>
        public override List<DateTime> LastRequestControlDecline
        {
            get
            {
                if (!MyLastRequestControlDecline.ContainsKey(MyIP))
                    return new List<DateTime>();

                while (true)
                {
                    if (MyLastRequestControlDecline[MyIP].Count <= 0)
                        break;
                    if (DateTime.Now.Subtract(MyLastRequestControlDecline[MyIP].First()).TotalSeconds > 60)
                        MyLastRequestControlDecline[MyIP].RemoveAt(0);
                    else
                        break;
                }

                return MyLastRequestControlDecline[MyIP];
            }
        }
        /// <summary>
        /// Records a declined control request for this client's key. It creates the list on first
        /// use and trims entries older than 60 s before appending, so each list stays in time order
        /// with the oldest first.
        /// </summary>
        public override void AddRequestControlDecline()
        {
            if (!MyLastRequestControlDecline.ContainsKey(MyIP))
                MyLastRequestControlDecline.Add(MyIP, new List<DateTime>());

            // The list is in time order, so the loop can stop at the first entry that is still
            // recent.
            while (true)
            {
                if (MyLastRequestControlDecline[MyIP].Count <= 0)
                    break;
                if (DateTime.Now.Subtract(MyLastRequestControlDecline[MyIP].First()).TotalSeconds > 60)
                    MyLastRequestControlDecline[MyIP].RemoveAt(0);
                else
                    break;
            }

            MyLastRequestControlDecline[MyIP].Add(DateTime.Now);
        }


        /// <summary>
        /// Checks run in order: a message over 45 characters is rejected with code 123. A quick
        /// stop, an emergency stop or the E151_FU_Error error then rejects the request with code
        /// 133. In ParaControl terminal mode control is granted immediately; otherwise the request
        /// goes to ExternalControlRequested subscribers. With no subscriber the request is dropped
        /// without an answer.
        /// </summary>
        public override void BasicRemoteService_RequestControl(string Message, bool isParaControlTerminalMode)
        {
            if (Message.Length > 45)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "Message too long."));
            }
            if (Logic.Control.MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS
              | Logic.Control.MSRInterface.GetInstance.CurrentQuickStopAndEStop.EStop
              | Service.ErrorManagement.GetInstance.CurrentErrors.Contains(Service.ErrorManagement.RunningMachineError.E151_FU_Error))
            {
                throw new XDOPDeviceException(new XDOPErrorCode(133, "Control not allowed"));
            }
            if (isParaControlTerminalMode)
            {
                ProtocolManagement.Instance.SetExternalControlAllowed(Id, RequestControlState.Allowed, true);
                return;
            }
            if (ExternalControlRequested != null)
                ExternalControlRequested(this, new ExternalControlReqeuestEventArgs(this, Message));
        }
        /// <summary>
        /// Needs control; BasicControl then resets the counters.
        /// </summary>
        public override void BasicRemoteService_ResetCounterValues()
        {
            if (!ProtocolManagement.Instance.Get_ControlAllowed(Id))
            {
                throw new XDOPDeviceException(new XDOPErrorCode(133, "Control not allowed"));
            }
            Logic.Control.BasicControl.GetInstance.ResetCounterValues();
        }

        /// <summary>
        /// Unlike DoHandleResetFailsafe, which silently ignores calls without a grant, this
        /// client-facing call reports code 133. It then counts as an explicit reset, which also
        /// enables later re-arming for legalized clients.
        /// </summary>
        public override void BasicRemoteService_ResetFailsafe()
        {
            if (ProtocolManagement.Instance.Get_ControlState(Id) != RequestControlState.Allowed)
                throw new XDOPDeviceException(new XDOPErrorCode(133, "Control not allowed"));
            this.DoHandleResetFailsafe(true);
        }

        /// <summary>
        /// Bicycle only, and control must be held. The cadence is passed to BEControl as a SetRev
        /// command tagged with this Id.
        /// </summary>
        public override void BasicRemoteService_SetCadence(Int32 Cadence)
        {
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                if (!ProtocolManagement.Instance.Get_ControlAllowed(Id))
                {
                    throw new XDOPDeviceException(new XDOPErrorCode(133, "Control not allowed"));
                }
                Logic.Control.BEControl.GetInstance.ExternalControl(Id, Logic.Control.ExternalControlCommand.SetRev, new object[] { Cadence });
            }
            else
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Treadmill only. The elevation is taken in percent and sent as a SetElevation command,
        /// with null in place of an elevation speed.
        /// </summary>
        public override void BasicRemoteService_SetElevation(double Elevation)
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    Logic.Control.BasicControl.GetInstance.ExternalControl(Id, Logic.Control.ExternalControlCommand.SetElevation, new object[] { 
                                                        new Logic.BaseUnits.ElevationValue(Elevation,Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent),
                                                        null});
                    break;
                default:
                    // for bicycle and ladder nothing to do!
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Treadmill only. It sends the target elevation in percent together with the requested
        /// elevation speed.
        /// </summary>
        public override void BasicRemoteService_SetElevationWithSpeed(double Elevation, double ElevationSpeed)
        {
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    Logic.Control.BasicControl.GetInstance.ExternalControl(Id, Logic.Control.ExternalControlCommand.SetElevationWithElevationSpeed, new object[] { 
                                                        new Logic.BaseUnits.ElevationValue(Elevation,Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent),
                                                        new Logic.BaseUnits.ElevationSpeed(ElevationSpeed)
                    });
                    break;
                default:
                    // for bicycle and ladder nothing to do!
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Parses the mask as a binary string, with the rightmost digit as bit 0. For example,
        /// "101" gives 5, selecting ControlStatus and ActualSpeed, and "10000000000000000" selects
        /// Errors. It then pushes a snapshot of every selected value. Empty strings and strings
        /// over 22 digits are rejected with code 123.
        /// </summary>
        public override void BasicRemoteService_SetEventMask(String EventMask)
        {
            // check length
            if (EventMask.Length > VariableCount)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "event mask too long"));
            }
            if (EventMask == "")
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "empty mask not allowed"));
            }
            try
            {
                // Any character other than 0 or 1 throws here and is reported as a bad format. The
                // mask is assigned before the snapshot, so an exception raised while sending it
                // also reports bad format while the new mask stays in effect.
                CurrenEventMask = Convert.ToUInt32(EventMask, 2);
                SendInitialVariables();
            }
            catch (Exception)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "event mask has bad format"));
            }

        }
        /// <summary>
        /// Collects the current value of every selected variable into one event message, so a
        /// client gets a full starting state right after SetEventMask. Values are rounded to the
        /// number format's decimal digits. Elevation, speed and height go only on treadmills and
        /// ladder ergometers, target power, torque and cadence only on bicycles. Actual power comes
        /// from RMControl on treadmills and from HBS otherwise.
        /// </summary>
        private void SendInitialVariables()
        {
            List<UpdatedVariable> UpdatedVariables = new List<UpdatedVariable>();

            if ((CurrenEventMask & (UInt32)VariableIndices.iControlStatus) == (UInt32)VariableIndices.iControlStatus)
            {
                // Each entry pairs the wire variable number with its value encoded for the given
                // simple type: a byte for states, an 8-byte real for measurements, a 4-byte
                // integer for counts and power.
                UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iControlStatus,
                    DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), (byte)CurrentControlState))));
            }
            if (Service.OptionsManagement.IsTreadmill || Service.OptionsManagement.IsLadderErgometer)
            {
                if ((CurrenEventMask & (UInt32)VariableIndices.iActualElevation) == (UInt32)VariableIndices.iActualElevation)
                {
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iActualElevation,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(Logic.Control.MSRInterface.GetInstance.ActualElevationGrade.
                        GetValue(Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent), coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits)))));
                }
            }

            if (Service.OptionsManagement.IsTreadmill || Service.OptionsManagement.IsLadderErgometer)
            {
                if ((CurrenEventMask & (UInt32)VariableIndices.iActualSpeed) == (UInt32)VariableIndices.iActualSpeed)
                {
                    double s = 0;
                    // Same source choice as BasicRemoteService_Get_ActualSpeed: the sensor's
                    // display speed only when the sensor option is on and speed indication is set
                    // to 1.
                    if (Service.OptionsManagement.GetInstance.GetOptionBoolValue(Service.OptionsManagement.AvailableOptions.RM_SpeedSensor_146) &&
                        Service.OptionsManagement.GetInstance.GetOptionSelectionValue(Service.OptionsManagement.AvailableOptions.RM_SpeedIndicationExternalInterfaces_171) == 1)
                    {
                        s = Math.Round(Logic.Control.MSRInterface.GetInstance.DisplayMeasuredSpeed.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms), coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits);
                    }
                    else
                    {
                        s = Math.Round(Logic.Control.MSRInterface.GetInstance.ActualSpeed.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms), coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits);
                    }
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iActualSpeed,
                            DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), s))));
                }
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iControlAllowed) == (UInt32)VariableIndices.iControlAllowed)
            {
                UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iControlAllowed,
                    DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), (byte)ProtocolManagement.Instance.Get_ControlState(Id)))));
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iDistance) == (UInt32)VariableIndices.iDistance)
            {
                UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iDistance,
                    DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(
                        Logic.Control.BasicControl.GetInstance.CurrentWorkoutDistance.GetValue(Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m), coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits)))));
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iEnergyConsumption) == (UInt32)VariableIndices.iEnergyConsumption)
            {
                UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iEnergyConsumption,
                    DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(
                        Logic.Control.BasicControl.GetInstance.CurrentEnergyConsumption.GetValue(Logic.BaseUnits.EnergyValue.EnergyUnitEnum.kj), coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits)))));
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iErrors) == (UInt32)VariableIndices.iErrors)
            {
                string result = "";
                // The lock on the CurrentErrors collection is held while both lists are read, as
                // in BasicRemoteService_Get_Errors.
                lock (Service.ErrorManagement.GetInstance.CurrentErrors)
                {
                    foreach (var er in Service.ErrorManagement.GetInstance.CurrentErrors)
                    {
                        result += (result.Length > 0 ? ";" : "") + er.ToString().Substring(0, 4);
                    }
                    foreach (var er in Service.ErrorManagement.GetInstance.CurrentServiceNotes)
                    {
                        result += (result.Length > 0 ? ";" : "") + er.ToString().Substring(0, 4);
                    }
                }
                UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iErrors,
                    DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), result))));
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iHeartRate) == (UInt32)VariableIndices.iHeartRate)
            {
                // The heart rate is sent as a single byte, so it is cast down from the manager's
                // value.
                UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iHeartRate,
                    DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), (byte)Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate.Value))));
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iMET) == (UInt32)VariableIndices.iMET)
            {
                UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iMET,
                    DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(Logic.Control.BasicControl.GetInstance.CurrentMET, coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits)))));
            }
            if (Service.OptionsManagement.IsTreadmill || Service.OptionsManagement.IsLadderErgometer)
            {
                if ((CurrenEventMask & (UInt32)VariableIndices.iTargetElevation) == (UInt32)VariableIndices.iTargetElevation)
                {
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iTargetElevation,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(
                            Logic.Control.MSRInterface.GetInstance.TargetElevation.GetValue(Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent), coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits)))));
                }
            }
            if (Service.OptionsManagement.IsTreadmill || Service.OptionsManagement.IsLadderErgometer)
            {
                if ((CurrenEventMask & (UInt32)VariableIndices.iTargetSpeed) == (UInt32)VariableIndices.iTargetSpeed)
                {
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iTargetSpeed,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(
                            Logic.Control.MSRInterface.GetInstance.TargetSpeed.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms),
                            coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits)))));
                }
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iTime) == (UInt32)VariableIndices.iTime)
            {
                UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iTime,
                    DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4),
                        Logic.Control.BasicControl.GetInstance.CurrentProfileTimeInThisRun))));
            }
            if (Service.OptionsManagement.IsTreadmill || Service.OptionsManagement.IsLadderErgometer)
            {
                if ((CurrenEventMask & (UInt32)VariableIndices.iHeight) == (UInt32)VariableIndices.iHeight)
                {
                    // A null altitude difference is sent as 0 instead of failing the whole
                    // snapshot.
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iHeight,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(Logic.Control.BasicControl.GetInstance.CurrentWorkoutAltitudeDifference == null ?
                            0 : Logic.Control.BasicControl.GetInstance.CurrentWorkoutAltitudeDifference.GetValue(Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m),
                            coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits)))));
                }
            }
            if ((CurrenEventMask & (UInt32)VariableIndices.iActualPower) == (UInt32)VariableIndices.iActualPower)
            {
                // A treadmill reports RMControl's computed power. Ladder and bicycle machines read
                // the HBS measurement.
                if (Service.OptionsManagement.IsTreadmill)
                {
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iActualPower,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), (Int32)Math.Round(
                            Logic.Control.RMControl.GetInstance.CurrentPower.GetValue(
                            Logic.BaseUnits.PowerValue.PowerUnitEnum.W),0)))));
                }
                else
                {
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iActualPower,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), (Int32)Math.Round(
                            Logic.Control.Bicycle.HBSInterface.Instance.ActualPower.GetValue(
                            Logic.BaseUnits.PowerValue.PowerUnitEnum.W),0)))));
                }
            }
            if (Service.OptionsManagement.IsBicycleErgometer)
            {
                if ((CurrenEventMask & (UInt32)VariableIndices.iTargetPower) == (UInt32)VariableIndices.iTargetPower)
                {
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iTargetPower,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), (Int32)Math.Round(
                            Logic.Control.Bicycle.HBSInterface.Instance.TargetPower.GetValue(
                            Logic.BaseUnits.PowerValue.PowerUnitEnum.W),0)))));
                }
                if ((CurrenEventMask & (UInt32)VariableIndices.iTargetTorque) == (UInt32)VariableIndices.iTargetTorque)
                {
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iTargetTorque,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(
                            Logic.Control.Bicycle.HBSInterface.Instance.TargetTorque,coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits)))));
                }
                if ((CurrenEventMask & (UInt32)VariableIndices.iActualTorque) == (UInt32)VariableIndices.iActualTorque)
                {
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iActualTorque,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), Math.Round(
                            Logic.Control.Bicycle.HBSInterface.Instance.ActualTorque,coscomv4_IDevice.ifo.NumberFormat.NumberDecimalDigits)))));
                }
                if ((CurrenEventMask & (UInt32)VariableIndices.iActualCadence) == (UInt32)VariableIndices.iActualCadence)
                {
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iActualCadence,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), (Int32)Math.Round(
                            Logic.Control.Bicycle.HBSInterface.Instance.ActualRPM,0)))));
                }
                if ((CurrenEventMask & (UInt32)VariableIndices.iTargetCadence) == (UInt32)VariableIndices.iTargetCadence)
                {
                    // Target cadence uses the enum member spelled iTargetCadene, which carries
                    // wire number 21.
                    UpdatedVariables.Add(new UpdatedVariable(new Level1Argument((byte)CoscomVariableIndices.iTargetCadene,
                        DataType.ByteArrayFromValue(new DataType(SimpleType.dt_i4), (Int32)Math.Round(
                            Logic.Control.Bicycle.HBSInterface.Instance.TargetRPM,0)))));
                }
            }
            // With nothing selected for this machine type, no message is sent at all.
            if (UpdatedVariables.Count > 0)
            {
                // Service 0 (BasicRemoteService), device 0, sent like the extended remote
                // service's initial variables.
                SendEventMessageToClient(0, 0, UpdatedVariables, true, true);
            }
        }

        /// <summary>
        /// Needs control. Gender must be 'M', 'F' or 'D'; age must be within 1–150 and height and
        /// weight within 1–300, all inclusive. Each violation throws code 123 naming the field.
        /// Valid data replaces the current user's values, notifies listeners through FireChanged
        /// and is saved.
        /// </summary>
        public override void BasicRemoteService_SetPersonData(Char Gender, Int32 Age, Int32 Height, double Weight)
        {
            if (!ProtocolManagement.Instance.Get_ControlAllowed(Id))
            {
                throw new XDOPDeviceException(new XDOPErrorCode(133, "Control not allowed"));
            }
            switch (Gender)
            {
                case 'M': break;
                case 'F': break;
                case 'D': break;
                default:
                    throw new XDOPDeviceException(new XDOPErrorCode(123, "Gender"));
            }
            if (Age < 1 || Age > 150)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "Age"));
            }
            if (Height < 1 || Height > 300)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "Height"));
            }
            if (Weight < 1 || Weight > 300)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "Weight"));
            }
            Service.DisplayOptionsManagement.GetInstance.CurrentUserData.Age = Age;
            Service.DisplayOptionsManagement.GetInstance.CurrentUserData.BodyHeight = Height;
            Service.DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = new Logic.BaseUnits.WeightValue(Weight);
            // 'M' maps to Male and 'F' to Female; anything else that passed the switch, which is
            // only 'D', becomes Diverse.
            Service.DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex = (Gender == 'M' || Gender == 'm') ? Service.DisplayOptionsManagement.UserData.Sex.Male :
                (Gender == 'F' || Gender == 'f') ? Service.DisplayOptionsManagement.UserData.Sex.Female : Service.DisplayOptionsManagement.UserData.Sex.Diverse;
            Service.DisplayOptionsManagement.GetInstance.CurrentUserData.FireChanged();
            Service.DisplayOptionsManagement.GetInstance.Save();
        }

        /// <summary>
        /// Bicycle only. It tests DeviceType directly, not IsBicycleErgometer, and passes the watts
        /// to BasicControl as a SetPower command with no control check of its own here.
        /// </summary>
        public override void BasicRemoteService_SetPower(Int32 Power)
        {
            if (Service.OptionsManagement.DeviceType == Service.OptionsManagement.DeviceTypeEnum.Bicycle)
            {
                Logic.Control.BasicControl.GetInstance.ExternalControl(Id, Logic.Control.ExternalControlCommand.SetPower, new object[] { Power });
            }
            else
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// NaN and infinite values are rejected with code 123 before the device type is checked, so
        /// a bad value reports that error even on a machine where speed is not supported.
        /// </summary>
        public override void BasicRemoteService_SetSpeed(double Speed, double Acceleration)
        {
            if (double.IsNaN(Speed) || double.IsInfinity(Speed) || double.IsNegativeInfinity(Speed))
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "no valid speed value."));
            }
            if (double.IsNaN(Acceleration) || double.IsInfinity(Acceleration) || double.IsNegativeInfinity(Acceleration))
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "no valid acceleration value."));
            }
            Service.OptionsManagement.DeviceTypeEnum deviceType = Service.OptionsManagement.DeviceType;
            switch (deviceType)
            {
                case Service.OptionsManagement.DeviceTypeEnum.Treadmill:
                    // The speed is wrapped in m/s and the acceleration in the Exact unit used by
                    // GetAccelDecelRange. BasicControl receives this Id with the command.
                    Logic.Control.BasicControl.GetInstance.ExternalControl(Id, Logic.Control.ExternalControlCommand.SetSpeed, new object[] { 
                                                        new Logic.BaseUnits.SpeedValue(Speed,Logic.BaseUnits.SpeedValue.UnitType.ms),
                                                        new Logic.BaseUnits.AccelerationValue(Acceleration,Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact)});
                    break;
                default:
                    // for bicycle and ladder nothing to do!
                    throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Bicycle only, and control must be held. The torque is passed through unchanged.
        /// </summary>
        public override void BasicRemoteService_SetTorque(double Torque)
        {
            if (Service.OptionsManagement.DeviceType == Service.OptionsManagement.DeviceTypeEnum.Bicycle)
            {
                if (!ProtocolManagement.Instance.Get_ControlAllowed(Id))
                {
                    throw new XDOPDeviceException(new XDOPErrorCode(133, "Control not allowed"));
                }
                Logic.Control.BasicControl.GetInstance.ExternalControl(Id, Logic.Control.ExternalControlCommand.SetTorque, new object[] { Torque });
            }
            else
            {
                throw new XDOPDeviceException(new XDOPErrorCode(999, "Not supported"));
            }
        }

        /// <summary>
        /// Start sends a null argument array.
        /// </summary>
        public override void BasicRemoteService_Start()
        {
            Logic.Control.BasicControl.GetInstance.ExternalControl(Id, Logic.Control.ExternalControlCommand.Start, null);
        }

        /// <summary>
        /// Stop sends an array holding a single null element, unlike Start.
        /// </summary>
        public override void BasicRemoteService_Stop()
        {
            Logic.Control.BasicControl.GetInstance.ExternalControl(Id, Logic.Control.ExternalControlCommand.Stop, new object[] { null });
        }

        /// <summary>
        /// Starts the base protocol first. Only on success does it start the ParaControl service
        /// and announce the connection as active but without control. The result of the base start
        /// is returned to the caller.
        /// </summary>
        public override async Task<bool> StartInterface(ProtocolOptions protocolParameter)
        {
            bool b = base.Start(protocolParameter);
            if (b)
            {
                this.StartParaControlService();
                if (this.StatusChanged != null)
                    this.StatusChanged(this, new ControlStatusChangedEventArgs(RequestControlState.NotAllowed, true, this.Id));
            }
            return b;
        }

        /// <summary>
        /// Raised with NotAllowed after a successful start (active flag true) and after Stop
        /// (active flag false), each time carrying this Id.
        /// </summary>
        public event EventHandler<ControlStatusChangedEventArgs> StatusChanged;

        public event EventHandler<Logic.Control.KeyboardKeyChangedEventArgs> ExternalKeyChanged;

        public override event EventHandler<ExternalControlReqeuestEventArgs> ExternalControlRequested;

        /// <summary>
        /// The parameterless overload treats the stop as intended.
        /// </summary>
        public override void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// Stops the base protocol, then disposes this instance, which also calls base.Stop(true).
        /// It then sets Abort and announces that the connection is no longer active.
        /// </summary>
        public override void Stop(bool stopintended)
        {
            base.Stop(stopintended);
            Dispose();
            this.Abort = true;
            if (this.StatusChanged != null)
                this.StatusChanged(this, new ControlStatusChangedEventArgs(RequestControlState.NotAllowed, false, this.Id));
        }

        /// <summary>
        /// The client sees exactly one device, and GetServiceCount gives that device exactly one
        /// service, the basic remote service; SendInitialVariables addresses it as device 0,
        /// service 0.
        /// </summary>
        protected override int GetDeviceCount()
        {
            return 1;
        }

        protected override int GetServiceCount(int deviceIndex)
        {
            return 1;
        }

        /// <summary>
        /// Reads back the stored user data, with weight in kg. Male maps to 'M', Female to 'F' and
        /// any other sex to 'D', matching the letters SetPersonData accepts.
        /// </summary>
        public override void BasicRemoteService_GetPersonData(ref Char Gender, ref Int32 Age, ref Int32 Height, ref double Weight)
        {
            Age = Service.DisplayOptionsManagement.GetInstance.CurrentUserData.Age;
            Height = Service.DisplayOptionsManagement.GetInstance.CurrentUserData.BodyHeight;
            Weight = Service.DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(Logic.BaseUnits.WeightValue.WeightUnitEnum.kg);
            Gender = Service.DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex == Service.DisplayOptionsManagement.UserData.Sex.Male ? 'M' :
                Service.DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex == Service.DisplayOptionsManagement.UserData.Sex.Female ? 'F' : 'D';
        }
    }
}
