/*
 * Defines a treadmill profile step of type Perturbation that holds a speed, a minimum and maximum
 * speed and an acceleration, and raises StepChanged whenever any of these four is assigned. Copy
 * builds an independent step with freshly constructed interval and value objects. Scale builds a
 * new step whose interval value is multiplied by the time factor and whose speeds are multiplied
 * by the speed factor and then clamped to the perturbation speed limits from OptionsManagement.
 * Neither Copy nor Scale changes the step it is called on.
 */
using System;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;

namespace MCU_VI.Logic.Control.Treadmill.HighPerformance {
    /// <summary>
    /// Step For high performance profiles - "perturbation" profiles.
    /// </summary>
    class ProfileStepPerturbation : BasicProfileStep {
        private SpeedValue MySpeedValue;

        private SpeedValue MyMinSpeedValue;

        private SpeedValue MyMaxSpeedValue;

        private AccelerationValue MyAccelerationSpeedValue;

        /// <summary>
        /// All values are assigned through the properties, but no handler can be attached to
        /// StepChanged yet, so the event does nothing here; a null argument means the step has no
        /// such value, and Copy and Scale keep it null.
        /// </summary>
        public ProfileStepPerturbation(IntervalType interval, BasicProfileStep.PhaseEnum phase, bool startManual = false,
            SpeedValue speedValue = null, AccelerationValue accelerationSpeedValue = null, SpeedValue minSpeed = null, SpeedValue maxSpeed = null) {
            MaxSpeedValue = maxSpeed;

            MinSpeedValue = minSpeed;

            Interval = interval;
            StepTypeEnum = StepType.Perturbation;
            Phase = phase;
            StartManual = startManual;
            SpeedValue = speedValue;
            AccelerationSpeedValue = accelerationSpeedValue;
        }

        /// <summary>
        /// Fires after each assignment to SpeedValue, MinSpeedValue, MaxSpeedValue or
        /// AccelerationSpeedValue, even when the same value is assigned again; subscribers are not
        /// carried over to steps made by Copy or Scale.
        /// </summary>
        public event EventHandler StepChanged;

        #region fields

        /// <summary>
        /// Speed of the step.
        /// </summary>
        public SpeedValue SpeedValue {
            get {
                return MySpeedValue;
            }

            set {
                MySpeedValue = value;
                StepChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The minimum speed to move in during the perturbation 
        /// </summary>
        public SpeedValue MinSpeedValue {
            get {
                return MyMinSpeedValue;
            }

            set {
                MyMinSpeedValue = value;
                StepChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The maximum speed to move in during the perturbation 
        /// </summary>
        public SpeedValue MaxSpeedValue {
            get {
                return MyMaxSpeedValue;
            }

            set {
                MyMaxSpeedValue = value;
                StepChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Acceleration (slope).
        /// </summary>
        public AccelerationValue AccelerationSpeedValue {
            get {
                return MyAccelerationSpeedValue;
            }

            set {
                MyAccelerationSpeedValue = value;
                StepChanged?.Invoke(this, new EventArgs());
            }
        }
        #endregion

        /// <summary>
        /// Each non-null value is rebuilt from its Value and Unit (or AccelerationType), and the
        /// interval from its four parts, so the new step holds no reference to this step's value
        /// objects.
        /// </summary>
        public override BasicProfileStep Copy() {
            return new ProfileStepPerturbation(new IntervalType(Interval.Type, Interval.Value,Interval.MinValue,Interval.MaxValue),
                Phase, StartManual,
                SpeedValue == null ? null : new SpeedValue(SpeedValue.Value, SpeedValue.Unit),
                AccelerationSpeedValue == null ? null :
                new AccelerationValue(AccelerationSpeedValue.Value, AccelerationSpeedValue.AccelerationType),
               MinSpeedValue == null ? null : new SpeedValue(MinSpeedValue.Value, MinSpeedValue.Unit),
               MaxSpeedValue == null ? null : new SpeedValue(MaxSpeedValue.Value, MaxSpeedValue.Unit));
        }

        /// <summary>
        /// Speed factors multiply the raw Value in the value's own Unit, while the limit checks
        /// compare in the current unit; elevation is not used by this step type.
        /// </summary>
        public override BasicProfileStep Scale(double time, double speed, double elevation) {
            SpeedValue newSpeed = null;
            if (SpeedValue != null) {
                newSpeed = new SpeedValue(SpeedValue.Value * speed, SpeedValue.Unit);
                // For example, 4.0 scaled by 1.5 gives 6.0; if the maximum limit is 5.0 in the
                // current unit, the limit's Copy() replaces it. The lower bound is checked second,
                // so it wins if both checks match.
                if(newSpeed.GetValueForCurrentUnit() > OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.GetValueForCurrentUnit()) {
                    newSpeed = OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.Copy();
                }
                if (newSpeed.GetValueForCurrentUnit() < OptionsManagement.GetInstance.MinSpeedWithPerturbationLimit.GetValueForCurrentUnit()) {
                    newSpeed = OptionsManagement.GetInstance.MinSpeedWithPerturbationLimit.Copy();
                }
            }
            // The minimum and maximum speeds are clamped separately with the same limits, so with
            // a positive factor a minimum that was not above the maximum stays that way.
            SpeedValue newMinSpeed = null;
            if (MinSpeedValue != null) {
                newMinSpeed = new SpeedValue(MinSpeedValue.Value * speed, MinSpeedValue.Unit);
                if (newMinSpeed.GetValueForCurrentUnit() > OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.GetValueForCurrentUnit()) {
                    newMinSpeed = OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.Copy();
                }
                if (newMinSpeed.GetValueForCurrentUnit() < OptionsManagement.GetInstance.MinSpeedWithPerturbationLimit.GetValueForCurrentUnit()) {
                    newMinSpeed = OptionsManagement.GetInstance.MinSpeedWithPerturbationLimit.Copy();
                }
            }
            SpeedValue newMaxSpeed = null;
            if (MaxSpeedValue != null) {
                newMaxSpeed = new SpeedValue(MaxSpeedValue.Value * speed, MaxSpeedValue.Unit);
                if (newMaxSpeed.GetValueForCurrentUnit() > OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.GetValueForCurrentUnit()) {
                    newMaxSpeed = OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.Copy();
                }
                if (newMaxSpeed.GetValueForCurrentUnit() < OptionsManagement.GetInstance.MinSpeedWithPerturbationLimit.GetValueForCurrentUnit()) {
                    newMaxSpeed = OptionsManagement.GetInstance.MinSpeedWithPerturbationLimit.Copy();
                }
            }
            // Interval.Value 2500 with time 1.5 becomes 3750, and 10 with time 0.33 truncates to
            // 3; MinValue and MaxValue pass through unscaled. The acceleration object is passed as
            // is, so the new step shares it with this one.
            return new ProfileStepPerturbation(
                new IntervalType(Interval.Type, (int)(Interval.Value * time), Interval.MinValue, Interval.MaxValue),
                Phase, StartManual, newSpeed, AccelerationSpeedValue,newMinSpeed,newMaxSpeed);
        }
    }
}
