/*
 * Describes one profile step driven by a heart-rate band. It holds a start power and a minimum and
 * maximum heart rate, next to the interval, phase and manual-start flag set on the base step. The
 * constructor refuses a band whose minimum exceeds its maximum and marks the step type as heart
 * rate. Copy and Scale each return a new step built with a new interval, and Scale also multiplies
 * the interval value by its time factor.
 */
namespace MCU_VI.Logic.Control.Bicycle
{
    using BaseUnits;
    using System;

    /// <summary>
    /// Defines a single heart rate controlled step for BE
    /// </summary>
    internal class BEProfileStepHeartRate : BasicProfileStep
    {
        private PowerValue MyStartPowerValue;
        private UInt32 MyMinHeartRate;
        private UInt32 MyMaxHeartRate;

        /// <summary>
        /// Power when step it to be started
        /// </summary>
        public PowerValue StartPowerValue
        {
            get
            {
                return this.MyStartPowerValue;
            }

            set
            {
                this.MyStartPowerValue = value;
            }
        }


        public UInt32 MinHeartRate
        {
            get
            {
                return this.MyMinHeartRate;
            }

            set
            {
                this.MyMinHeartRate = value;
            }
        }


        public UInt32 MaxHeartRate
        {
            get
            {
                return this.MyMaxHeartRate;
            }

            set
            {
                this.MyMaxHeartRate = value;
            }
        }


        public BEProfileStepHeartRate(IntervalType interval, PhaseEnum phase, bool startManual,
            PowerValue startPowerValue,
            UInt32 minHeartRate, UInt32 maxHeartRate)
        {
            // Equal bounds pass this check and give a one-value band; both bounds are unsigned, so
            // neither can be negative.
            if (minHeartRate > maxHeartRate)
            {
                throw new System.Exception("Max heart rate must be higher than min heart rate");
            }

            this.Interval = interval;
            this.StepTypeEnum = StepType.HeartRate;
            this.Phase = phase;
            this.StartManual = startManual;
            this.MyStartPowerValue = startPowerValue;

            this.MyMinHeartRate = minHeartRate;
            this.MyMaxHeartRate = maxHeartRate;
        }

        public override BasicProfileStep Copy()
        {
            // Rebuilds the interval and the start power from their values rather than reusing
            // those objects, and keeps a null start power null.
            return new BEProfileStepHeartRate(new IntervalType(this.Interval.Type, this.Interval.Value), this.Phase,
                this.StartManual,
                this.StartPowerValue == null ? null : new PowerValue(this.StartPowerValue.Value), this.MinHeartRate, this.MaxHeartRate);
        }

        public override BasicProfileStep Scale(double time, double speed, double elevation)
        {
            // Only the interval value scales, truncated by the int cast: 45 × 0.5 = 22.5 becomes
            // 22. The speed and elevation factors and the heart-rate bounds leave the new step
            // unchanged.
            return new BEProfileStepHeartRate(new IntervalType(this.Interval.Type, (int)(this.Interval.Value * time)),
                this.Phase, this.StartManual, this.StartPowerValue == null ? null : this.StartPowerValue.Copy(), this.MinHeartRate, this.MaxHeartRate);
        }
    }
}
