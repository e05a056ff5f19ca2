/*
 * Defines the control modes and the contract for an HBS load unit. Each actual and target value
 * (power, RPM, torque) and the control mode has a read-write property paired with a change event.
 * Connection state is reported through IsOnline and ConnectionChanged. Setters, increment and
 * decrement calls and HoldLoad adjust the load, while TryConnect and DisposeDevice bracket the
 * device's lifetime. UpdateInit, UpdateData with a byte array, and UpdateEnd form a three-step
 * update sequence.
 */
using MCU_VI.Logic.BaseUnits;

namespace MCU_VI.Logic.Control.Bicycle
{
    public enum HBSControlMode
    {
        Current = 0,
        Power = 1,
        Torque = 2,
        Iso = 3
    }

    interface IHBSInterface
    {
        string GetConnectionParameter { get; }

        bool IsOnline { get; }

        event System.EventHandler InvalidHBSVersion;

        bool IncompatibelHBSVersion { get; }

        HBSControlMode CurrentControlMode { get; set; }

        PowerValue ActualPower { get; set; }

        double ActualRPM { get; set; }

        double ActualTorque { get; set; }

        PowerValue TargetPower { get; set; }

        double TargetRPM { get; set; }

        double TargetTorque { get; set; }

        string GetFirmwareVersion();

        /// <summary>
        /// Returns the mode together with a ushort parameter through out arguments, whereas the
        /// CurrentControlMode property carries the mode alone.
        /// </summary>
        void GetCurrentHBSMode(out HBSControlMode currentMode, out ushort param);

        void UpdateInit();

        void TargetLoadControl();

        event System.EventHandler<ControlModeChangedEventArgs> CurrentControlModeChanged;
        event System.EventHandler<PowerValueEventArgs> ActualPowerChanged;
        event System.EventHandler<double> ActualRPMChanged;
        event System.EventHandler<double> ActualTorqueChanged;
        event System.EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        event System.EventHandler<PowerValueEventArgs> TargetPowerChanged;
        event System.EventHandler<double> TargetRPMChanged;
        event System.EventHandler<double> TargetTorqueChanged;

        void UpdateData(byte[] update);
        void Reset();
        void UpdateEnd();
        void DecPower();
        void DisposeDevice();
        void HoldLoad();
        void IncPower();
        void SetPower(PowerValue target);
        void SetTorque(double torque);
        void SetRev(double rev);
        bool TryConnect();
        void IncTorque();
        void DecTorque();
        void IncRPM();
        void DecRPM();
    }
}
