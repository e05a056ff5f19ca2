namespace MCU_VI.Logic.Control.Bicycle
{
    using BaseUnits;
    using System;

    /// <summary>
    /// Defines a single standard step for BE
    /// </summary>
    public class BEProfileStepStandard : BasicProfileStep
    {
        /// <summary>
        /// Mode to control the step on
        /// (e.g. via power controlled watt or by power controlled torque)
        /// </summary>
        public StepControlMode StepMode;
        public double? TorqueValue;
        public int? Level;

        /// <summary>
        /// Holds the power value, this could either be W or the initial W value for Power controlled torque
        /// </summary>
        public PowerValue PowerValue;
        public int? IsoRev;
        public byte? Gear;

        /// <summary>
        /// Step mode to control the profile
        /// </summary>
        public enum StepControlMode
        {
            Level,
            Torque,
            Power,
            Iso,
            QuickStart

        }
        public BEProfileStepStandard(IntervalType interval, PhaseEnum phase, PowerValue power, double? torque = null, int? level = null, int? isoRev = null, bool startManual = false, StepControlMode mode = StepControlMode.Power, byte? gear = null)
        {
            this.StepMode = mode;
            this.Interval = interval;
            // Every instance is typed Standard, whatever StepMode is set to.
            this.StepTypeEnum = StepType.Standard;
            this.Phase = phase;
            this.StartManual = startManual;
            this.PowerValue = power;
            this.Level = level;
            this.TorqueValue = torque;
            this.IsoRev = isoRev;
            this.Gear = gear;
        }

        public override BasicProfileStep Copy()
        {
            // The nullable torque, level, isoRev and gear are value types and are copied directly.
            // PowerValue is copied through Copy, and null stays null.
            return new BEProfileStepStandard(new IntervalType(this.Interval.Type, this.Interval.Value), this.Phase, this.PowerValue != null? this.PowerValue.Copy() : null, this.TorqueValue, this.Level, this.IsoRev,
                this.StartManual, this.StepMode, this.Gear);
        }

        public override BasicProfileStep Scale(double time, double speed, double elevation)
        {
            // Only the duration changes. For example 90 * 1.5 = 135, while 45 * 0.3 = 13.5
            // truncates to 13. Power, torque, level and gear stay unscaled.
            return new BEProfileStepStandard(new IntervalType(this.Interval.Type, (int)(this.Interval.Value * time)), this.Phase,
                this.PowerValue != null ? this.PowerValue.Copy() : null, this.TorqueValue, this.Level, this.IsoRev, this.StartManual, this.StepMode, this.Gear);
        }
    }
}
