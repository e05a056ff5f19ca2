/*
 * Treadmill profile steps: each has an interval, a phase and a manual-start flag, and comes in two
 * forms, a heart-rate step bounded by speed, elevation and heart-rate limits, and a standard step
 * with a set speed and elevation. Each form has Copy, which rebuilds every unit value as a new
 * object, and Scale, which builds a new step with the interval, speeds and elevations multiplied
 * by the given factors. Only the standard step clamps its scaled values, to the limits held by the
 * OptionsManagement singleton. Replacing Interval raises StepChanged, but changing other fields,
 * or editing the IntervalType in place, raises nothing.
 */
using System;

namespace MCU_VI.Logic.Control {
    /// <summary>
    /// Mutable holder for how long a step runs. MinValue and MaxValue stay null unless given. Copy
    /// keeps them, but Scale in both subclasses passes only Type and Value, so scaled steps lose
    /// them.
    /// </summary>
    public class IntervalType {
        public enum TypeEnum { Time, Distance, Time_ms, Time_ms_variable };

        public TypeEnum Type;
        public int Value;
        public int? MinValue;
        public int? MaxValue;

        public IntervalType(TypeEnum type, int value, int? min = null, int? max = null) {
            Type = type;
            Value = value;
            MinValue = min;
            MaxValue = max;
        }
    }

    public abstract class BasicProfileStep {

        public enum PhaseEnum { Warmup, Main, Cooldown }
        public enum StepType { Standard, HeartRate, Perturbation }
        /// <summary>
        /// Raised only by the Interval setter. The constructors assign Interval before anyone can
        /// subscribe, so the ?. call skips it there and construction raises nothing.
        /// </summary>
        public event EventHandler StepChanged;

        private IntervalType MyInterval;
        public IntervalType Interval {
            get { return MyInterval; }
            set {
                MyInterval = value;
                // Fires on every assignment, even when the same object is assigned again, but not
                // when fields inside the current IntervalType are changed.
                StepChanged?.Invoke(this, new EventArgs());
            }
        }

        public StepType StepTypeEnum;
        public PhaseEnum Phase;
        public bool StartManual;

        public abstract BasicProfileStep Copy();

        /// <summary>
        /// The factors multiply the current values. For example, time 1.5 on an interval Value of
        /// 600 gives 900. The int cast truncates, so 0.5 on a Value of 5 gives 2.
        /// </summary>
        public abstract BasicProfileStep Scale(double time, double speed, double elevation);

    }

    public class RMProfileStepHeartRate : BasicProfileStep {

        private BaseUnits.SpeedValue MyMaxSpeedValue;
        public BaseUnits.SpeedValue MaxSpeedValue {
            get { return MyMaxSpeedValue; }
            set { MyMaxSpeedValue = value; }
        }
        private BaseUnits.SpeedValue MyStartSpeedValue;
        public BaseUnits.SpeedValue StartSpeedValue {
            get { return MyStartSpeedValue; }
            set { MyStartSpeedValue = value; }
        }
        private BaseUnits.AccelerationValue MyStartSpeedAcceleration;
        public BaseUnits.AccelerationValue StartSpeedAcceleration {
            get { return MyStartSpeedAcceleration; }
            set { MyStartSpeedAcceleration = value; }
        }
        private BaseUnits.ElevationValue MyMinElevationValue;
        public BaseUnits.ElevationValue MinElevationValue {
            get { return MyMinElevationValue; }
            set { MyMinElevationValue = value; }
        }
        private uint MyMinHeartRate;
        public uint MinHeartRate {
            get { return MyMinHeartRate; }
            set { MyMinHeartRate = value; }
        }
        private uint MyMaxHeartRate;
        public uint MaxHeartRate {
            get { return MyMaxHeartRate; }
            set { MyMaxHeartRate = value; }
        }
        public RMProfileStepHeartRate(IntervalType interval, PhaseEnum phase, bool startManual, BaseUnits.SpeedValue maxSpeedValue, BaseUnits.SpeedValue startSpeedValue, BaseUnits.AccelerationValue startSpeedAcceleration, BaseUnits.ElevationValue minElevationValue, uint minHeartRate, uint maxHeartRate) {
            // Runs before any field is set, so a bad pair leaves no half-built object. Equal min
            // and max pass.
            if (minHeartRate > maxHeartRate) throw new Exception("Max heart rate must be higher than min heart rate");
            MyStartSpeedAcceleration = startSpeedAcceleration;
            Interval = interval;
            StepTypeEnum = StepType.HeartRate;
            Phase = phase;
            StartManual = startManual;
            MyMaxSpeedValue = maxSpeedValue;
            MyMinElevationValue = minElevationValue;
            MyStartSpeedValue = startSpeedValue;
            MyMinHeartRate = minHeartRate;
            MyMaxHeartRate = maxHeartRate;
        }

        public override BasicProfileStep Copy() {
            // Each non-null unit value is rebuilt from its Value and unit, so changing them on the
            // copy does not reach this step, and null stays null. The interval's bounds are
            // carried over, and the heart rates are plain uints copied as they are.
            return new RMProfileStepHeartRate(new IntervalType(Interval.Type, Interval.Value, Interval.MinValue, Interval.MaxValue), Phase, StartManual,
                MaxSpeedValue == null ? null : new BaseUnits.SpeedValue(MaxSpeedValue.Value, MaxSpeedValue.Unit),
                StartSpeedValue == null ? null : new BaseUnits.SpeedValue(StartSpeedValue.Value, StartSpeedValue.Unit),
                StartSpeedAcceleration == null ? null : new BaseUnits.AccelerationValue(StartSpeedAcceleration.Value, StartSpeedAcceleration.AccelerationType),
                MinElevationValue == null ? null : new BaseUnits.ElevationValue(MinElevationValue.Value, MinElevationValue.ElevationUnit),
                MinHeartRate, MaxHeartRate);
        }

        /// <summary>
        /// The speed factor scales both the max and the start speed, and the elevation factor
        /// scales the min elevation. Acceleration and the heart-rate bounds are copied unchanged.
        /// Unlike the standard step, nothing is clamped. For example, speed 1.2 on a start speed of
        /// 5 gives 6, whatever the configured maximum is.
        /// </summary>
        public override BasicProfileStep Scale(double time, double speed, double elevation) {
            return new RMProfileStepHeartRate(new IntervalType(Interval.Type, (int)(Interval.Value * time)), Phase, StartManual,
                MaxSpeedValue == null ? null : new BaseUnits.SpeedValue(MaxSpeedValue.Value * speed, MaxSpeedValue.Unit),
                StartSpeedValue == null ? null : new BaseUnits.SpeedValue(StartSpeedValue.Value * speed, StartSpeedValue.Unit),
                StartSpeedAcceleration == null ? null : new BaseUnits.AccelerationValue(StartSpeedAcceleration.Value, StartSpeedAcceleration.AccelerationType),
                MinElevationValue == null ? null : new BaseUnits.ElevationValue(MinElevationValue.Value * elevation, MinElevationValue.ElevationUnit),
                MinHeartRate, MaxHeartRate);
        }

    }


    public class RMProfileStepStandard : BasicProfileStep {
        private BaseUnits.SpeedValue MySpeedValue;
        public BaseUnits.SpeedValue SpeedValue {
            get { return MySpeedValue; }
            set { MySpeedValue = value; }
        }
        private BaseUnits.ElevationValue MyElevationValue;
        public BaseUnits.ElevationValue ElevationValue {
            get { return MyElevationValue; }
            set { MyElevationValue = value; }
        }
        /// <summary>
        /// Not read here, only carried through Copy and Scale.
        /// </summary>
        public bool UsePositionControl;
        private BaseUnits.AccelerationValue MyAccelerationSpeedValue;
        public BaseUnits.AccelerationValue AccelerationSpeedValue {
            get { return MyAccelerationSpeedValue; }
            set { MyAccelerationSpeedValue = value; }
        }
        private BaseUnits.ElevationSpeed MyAccelerationElevationValue;
        public BaseUnits.ElevationSpeed ElevationSpeed {
            get { return MyAccelerationElevationValue; }
            set { MyAccelerationElevationValue = value; }
        }

        /// <summary>
        /// accelerationElevationValue ends up in the ElevationSpeed property. It and
        /// usePositionControl are optional, so callers may omit them.
        /// </summary>
        public RMProfileStepStandard(IntervalType interval, PhaseEnum phase, bool startManual, BaseUnits.SpeedValue speedValue, BaseUnits.ElevationValue elevationValue, BaseUnits.AccelerationValue accelerationSpeedValue, BaseUnits.ElevationSpeed accelerationElevationValue = null, bool usePositionControl = false) {
            ElevationSpeed = accelerationElevationValue;
            Interval = interval;
            StepTypeEnum = StepType.Standard;
            Phase = phase;
            StartManual = startManual;
            SpeedValue = speedValue;
            AccelerationSpeedValue = accelerationSpeedValue;
            ElevationValue = elevationValue;
            UsePositionControl = usePositionControl;
        }

        public override BasicProfileStep Copy() {
            // Rebuilds each non-null value, and ElevationSpeed is rebuilt from SpeedinGpS alone.
            // The interval bounds and UsePositionControl are kept.
            return new RMProfileStepStandard(new IntervalType(Interval.Type, Interval.Value, Interval.MinValue, Interval.MaxValue), Phase, StartManual,
                SpeedValue == null ? null : new BaseUnits.SpeedValue(SpeedValue.Value, SpeedValue.Unit),
                ElevationValue == null ? null : new BaseUnits.ElevationValue(ElevationValue.Value, ElevationValue.ElevationUnit),
                AccelerationSpeedValue == null ? null : new BaseUnits.AccelerationValue(AccelerationSpeedValue.Value, AccelerationSpeedValue.AccelerationType),
                ElevationSpeed == null ? null : new BaseUnits.ElevationSpeed(ElevationSpeed.SpeedinGpS),
                UsePositionControl
                );
        }

        /// <summary>
        /// A null SpeedValue or ElevationValue stays null and is not clamped. Only values that are
        /// present get scaled and checked.
        /// </summary>
        public override BasicProfileStep Scale(double time, double speed, double elevation) {
            BaseUnits.SpeedValue scaledSpeed = null;
            if (SpeedValue != null) {
                scaledSpeed = new BaseUnits.SpeedValue(SpeedValue.Value * speed, SpeedValue.Unit);
                // Both sides are compared in the current unit. A value out of range is replaced by
                // a copy of the option object, so the step never shares it with OptionsManagement.
                // For example, with a maximum of 20, a speed of 15 scaled by 1.5 gives 22.5 and
                // becomes the maximum. The minimum check runs second, so it wins if the configured
                // minimum exceeds the maximum.
                if (scaledSpeed.GetValueForCurrentUnit() > Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit()) scaledSpeed = Service.OptionsManagement.GetInstance.MaxSpeed.Copy();
                if (scaledSpeed.GetValueForCurrentUnit() < Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit()) scaledSpeed = Service.OptionsManagement.GetInstance.MinSpeed.Copy();
            }
            BaseUnits.ElevationValue scaledElevation = null;
            if (ElevationValue != null) {
                scaledElevation = new BaseUnits.ElevationValue(ElevationValue.Value * elevation, ElevationValue.ElevationUnit);
                // Same clamping as for speed, using MaxElevation and then MinElevation, so the
                // minimum again takes precedence when the two conflict.
                if (scaledElevation.GetValueForCurrentUnit() > Service.OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit()) scaledElevation = Service.OptionsManagement.GetInstance.MaxElevation.Copy();
                if (scaledElevation.GetValueForCurrentUnit() < Service.OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit()) scaledElevation = Service.OptionsManagement.GetInstance.MinElevation.Copy();
            }
            // Only the interval Value is scaled, and its bounds are dropped. Acceleration and
            // elevation speed are copied unscaled, and UsePositionControl is kept as it is.
            return new RMProfileStepStandard(new IntervalType(Interval.Type, (int)(Interval.Value * time)), Phase, StartManual,
                scaledSpeed,
                scaledElevation,
                AccelerationSpeedValue == null ? null : new BaseUnits.AccelerationValue(AccelerationSpeedValue.Value, AccelerationSpeedValue.AccelerationType),
                ElevationSpeed == null ? null : new BaseUnits.ElevationSpeed(ElevationSpeed.SpeedinGpS),
                UsePositionControl
                );
        }

    }
}
