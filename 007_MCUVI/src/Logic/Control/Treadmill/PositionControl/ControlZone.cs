/*
 * Plain mutable data holder that pairs an acceleration value with a zone kind (acceleration, dead
 * zone or deceleration), a distance limit in centimetres and a sprint-overrun flag; the
 * constructor only copies its arguments, and the flag defaults to false.
 */
using System;
using MCU_VI.Logic.BaseUnits;

namespace MCU_VI.Logic.Control.Treadmill.PositionControl
{
    internal class ControlZone
    {
        public enum ZoneType
        {
            Acceleration,
            DeadZone,
            Deceleration
        }
        public AccelerationValue Acceleration;
        public ZoneType Type;
        public int MaxDistance_CM;
        public bool IsSprintOverrunZone;

        public ControlZone(AccelerationValue accel, ZoneType type, int maxDistance, bool isSprintOverrunZone = false)
        {
            IsSprintOverrunZone = isSprintOverrunZone;
            Acceleration = accel;
            Type = type;
            MaxDistance_CM = maxDistance;
        }
    }
}
