/*
 * Event data bundling a new speed, acceleration, elevation and elevation-speed target, plus a flag
 * marking it as a hold target.
 */
using System;
using MCU_VI.Logic.BaseUnits;

namespace MCU_VI.Logic.Control
{
    public class NewTargetEventArgs : EventArgs
    {
        public SpeedValue Speed;

        public AccelerationValue Acceleration;

        public ElevationValue Elevation;

        public ElevationSpeed ElevationSpeed;

        public bool IsHoldTarget;

        public NewTargetEventArgs(SpeedValue speed, AccelerationValue accel, ElevationValue elevation, ElevationSpeed elevationSpeed, bool isHold)
        {
            Speed = speed;
            Acceleration = accel;
            Elevation = elevation;
            ElevationSpeed = elevationSpeed;
            IsHoldTarget = isHold;
        }

        /// <summary>
        /// The four-argument form chains to the full constructor with IsHoldTarget set to false, so
        /// callers that omit it get a non-hold target.
        /// </summary>
        public NewTargetEventArgs(SpeedValue speed, AccelerationValue accel, ElevationValue elevation, ElevationSpeed elevationSpeed)
            : this(speed, accel, elevation, elevationSpeed, false)
        {
        }
    }
}
