/*
 * Exposes the perturbation and high-acceleration treadmill modes as a remote service. It fills in
 * the abstract actions and getters of the base class by delegating to the shared Perturbation
 * singleton, always passing this client's ID. Client profile numbers 0 to 19 are stored in the
 * singleton's slots 20 to 39. The constructor ties three Perturbation events to the base class's
 * Update_ methods, so state changes go out to the client unless the perturbation lock option is
 * set. Request and control actions check license options, conflicts with the profile running on
 * RMControl, the decline count and the mode state, in that order, before they act.
 */
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Service;
using System;
using System.Threading.Tasks;
using XDOP.Core.Exception;

namespace MCU_VI.Logic.Communication.Protocols
{
    public class Perturbation_Service_DeviceImplementation : Perturbation_Service_IDevice
    {
      public Perturbation_Service_DeviceImplementation()
        {
            // Each instance adds its own handlers to the singleton's events, so every constructed
            // service pushes its own updates.
            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.IsRunningChanged += Instance_IsRunningChanged;
            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.PerturbationStateChanged += Instance_PerturbationStateChanged;
            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.HighAccelerationStateChanged += Instance_HighAccelerationStateChanged;

        }

        /// <summary>
        /// The event arguments are not used; the state is read again for this.ID, so the value sent
        /// is the one for this client.
        /// </summary>
        private void Instance_HighAccelerationStateChanged(object sender, Control.Treadmill.HighPerformance.Perturbation.PerturbationStateEventArgs e)
        {
            // This uses the same perturbation lock option (209) as the other two handlers; while
            // it is set, no update reaches the client.
            if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209))
            {
                // The state enum is cast to byte because the base class sends it as a dt_ui1
                // variable.
                Update_PerturbationService_HighAccelerationState((byte)Control.Treadmill.HighPerformance.Perturbation.Instance.GetHighAccelerationState(this.ID));
            }
        }

        private void Instance_PerturbationStateChanged(object sender, MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.PerturbationStateEventArgs e)
        {
            if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209))
            {
                Update_PerturbationService_PerturbationState((byte)MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.GetPerturbationState(this.ID));
            }
        }

        private void Instance_IsRunningChanged(bool isRunning)
        {
            if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209))
            {

                Update_PerturbationService_ProfileRunning(isRunning);
            }
        }

        /// <summary>
        /// The getters fill the ref parameters that ProcessQueryMessage in the base class formats
        /// into query answers.
        /// </summary>
        public override void PerturbationService_Get_ProfileRunning(ref bool isRunning)
        {
            isRunning = MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.IsRunning();
        }

        public override void PerturbationService_Get_PerturbationState(ref byte perturbationState)
        {
            perturbationState = (Byte)MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.GetPerturbationState(this.ID);         
        }

        public override void PerturbationService_Get_HighAccelerationState(ref byte perturbationState)
        {
            perturbationState = (Byte)MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.GetHighAccelerationState(this.ID);
        }

        public override void PerturbationService_SetProfile(byte ProfileIndex, string Profile)
        {
            // ProfileIndex is a byte, so only the upper bound needs checking and 0 to 19 pass.
            if (ProfileIndex > 19) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "profile index to high. max: " + MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.MaxProfiles));

            Control.BasicProfile newProfile = null;

            // Any exception from LoadFromText becomes error 123 "Invalid profile", so the client
            // never sees the parse details.
            try
            {
                newProfile = MCU_VI.Logic.Control.BasicProfile.LoadFromText(Profile, true, true, false);
            }
            catch(Exception)
            {
                throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "Invalid profile"));
            }
            if (newProfile == null) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "Invalid profile"));
            // Exactly 100 steps is still accepted; 101 or more is rejected.
            if(newProfile.ProfileSteps.Count > 100) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "profile has to many steps: 100"));

            // Client index 5 is saved in slot 25. The stored name is the current time, formatted
            // as "yyyy-MM-dd mm-ss", followed directly by the profile's DefaultName with no
            // separator.
            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.SetAndSaveProfile((Byte)(ProfileIndex + 20), newProfile, DateTime.Now.ToString("yyyy-MM-dd mm-ss") + newProfile.DefaultName);
        }

        public override void PerturbationService_DisableMode()
        {
            // Both modes are switched off for this ID, whichever of them was active.
            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.DisablePertrubation(ID);
            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.DisableHighAcceleration(ID);
        }

        public override void PerturbationService_RequestPerturbation()
        {
            // Checks run in this order: license first (code 133), then a conflicting
            // high-acceleration profile (133), then the decline count (123).
            if(OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209))
            {
                throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(133, "no license"));

            }
            // This only blocks when a high-acceleration profile is loaded and its state is not
            // Stopped; a loaded but stopped one lets the request through.
            if ((RMControl.GetInstance.CurrentProfileState != Logic.Control.ProfileState.Stopped)
                    && (RMControl.GetInstance.CurrentProfile != null)
                    && (RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator == MCU_VI.Logic.Control.BasicProfile.SpecialProfile.HighAcceleration))
            {
                throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(133, "high acceleration mode already running"));

            }
            // Decline counts of 0 or 1 pass; from 2 on, every request is refused until the
            // singleton's count changes.
            if (Control.Treadmill.HighPerformance.Perturbation.Instance.RequestPerturbationDeclineCount > 1) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "request to often declined"));

            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.RequestPerturbation(ID);
        }

        public override void PerturbationService_RequestHighAcceleration()
        {
            if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_HighAcceleration_Locked_210))
            {
                throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(133, "no license"));

            }
            // Unlike the perturbation request, this check ignores CurrentProfileState, so a loaded
            // perturbation profile blocks even when it is stopped.
            if ((RMControl.GetInstance.CurrentProfile != null)
                    && (RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator == MCU_VI.Logic.Control.BasicProfile.SpecialProfile.Perturbation))
            {
                throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(133, "perturbation mode already running"));

            }
            if (Control.Treadmill.HighPerformance.Perturbation.Instance.RequestPerturbationDeclineCount > 1) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "request to often declined"));

            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.RequestHighAcceleration(ID);
        }

        public override void PerturbationService_GetProfile(byte ProfileIndex, ref string Profile)
        {
            // The same 0 to 19 to slot 20 to 39 mapping as SetProfile; any failure while reading
            // the slot becomes error 123.
            if (ProfileIndex > 19) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "profile index to high. max: 19"));
            try
            {
              Profile = MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.GetProfileAsString((Byte)(ProfileIndex + 20));
            }
            catch (Exception)
            {
                throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "error at perturbation profile"));
            }
        }

        public override void PerturbationService_SetSpeed(double Speed, double Acceleration)
        {
            // Direct speed control is only accepted while the high-acceleration state for this ID
            // is Allowed.
            if(Perturbation.Instance.GetHighAccelerationState(ID) != Perturbation.PerturbationStateEnum.Allowed) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(133, "Control not allowed"));
           
            // Speed is taken in m/s and both bounds are inclusive: with a maximum of 3.0, a speed
            // of 3.0 passes and 3.01 is rejected. Acceleration is not range checked here.
            if (Speed > OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms)) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(133, "speed out of allowed range"));
            if (Speed < OptionsManagement.GetInstance.MinSpeedWithPerturbationLimit.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms)) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(133, "speed out of allowed range"));

            // The acceleration value is wrapped with the Exact unit and applied together with the
            // speed right away.
            Logic.Control.MSRInterface.GetInstance.SetSpeedImmediatly(new Logic.BaseUnits.SpeedValue(Speed, Logic.BaseUnits.SpeedValue.UnitType.ms), new Logic.BaseUnits.AccelerationValue( Acceleration, Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact));
        }

        public override void PerturbationService_StartProfile(short ProfileIndex)
        {
            // Checks run in order: mode state, decline count, index range, then whether the slot
            // holds a profile.
            if (Control.Treadmill.HighPerformance.Perturbation.Instance.GetPerturbationState(ID) != Perturbation.PerturbationStateEnum.Allowed) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(133, "Control not allowed"));
            if (Control.Treadmill.HighPerformance.Perturbation.Instance.RequestPerturbationDeclineCount > 1) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "request to often declined"));
            if (ProfileIndex > 19) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "profile index to high. max: 19"));
            // ProfileIndex is a signed short, so negative values from the wire are possible and
            // are rejected here.
            if (ProfileIndex < 0) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "profile index to low. min: 0"));

            if(!Control.Treadmill.HighPerformance.Perturbation.Instance.HasProfileIndex((Byte)(ProfileIndex + 20))) throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(123, "Profile with given index is not valid"));

            try
            {
                // A false return means the singleton refused to start, and the client gets code
                // 100. The exception filter lets this and any other XDOPDeviceException pass
                // unchanged and wraps every other exception as code 111.
                if (!Control.Treadmill.HighPerformance.Perturbation.Instance.StartProfile((Byte)(ProfileIndex + 20), ID))
                {
                    throw new XDOP.Core.Exception.XDOPDeviceException(100, "Perturbation already running");
                }
            }
            catch (Exception e) when (!(e is XDOPDeviceException))
            {
                throw new XDOPDeviceException(new XDOP.Core.Exception.XDOPErrorCode(111, "internal error occured"));
            }
        }

        public override void PerturbationService_StopProfile()
        {
            // Stop runs on a thread-pool task, so the action returns to the client at once, before
            // stopping has finished.
            Task.Run(() => Control.Treadmill.HighPerformance.Perturbation.Instance.Stop(true));
        }
    }
}
