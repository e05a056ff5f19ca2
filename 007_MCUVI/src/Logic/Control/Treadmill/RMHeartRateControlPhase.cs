/*
 * Adds public speed and elevation change values to the heart-rate difference and control delay
 * that the constructor passes to the base HeartRateControlPhase.
 */
using MCU_VI.Logic.Control.Basic;

namespace MCU_VI.Logic.Control.Treadmill
{
    public class RMHeartRateControlPhase : HeartRateControlPhase
    {
        public float SpeedChange;
        public float ElevationChange;

        public RMHeartRateControlPhase(int heartRateDifference, float speedChange, float elevationChange, int controlDelay) : base(heartRateDifference, controlDelay)
        {
            this.SpeedChange = speedChange;
            this.ElevationChange = elevationChange;
        }
    }
}
