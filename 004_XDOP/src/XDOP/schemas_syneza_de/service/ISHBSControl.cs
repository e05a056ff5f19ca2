using HBS_E1;

namespace XDOP.schemas_syneza_de.service
{
    ///<summary>
    ///
///
    ///interface for service with serviceType "SHBSControl"
    ///
///
    ///1.0
    ///</summary>
    public interface ISHBSControl : IServiceObject
    {
    /// <summary>
    /// HBS control protocol: get current mode of hbs.
///
        /// </summary>
        ///
        /// <param name="mode">
        /// Current mode of the hbs. If this method returns an error: the value is undefined.
///
    /// </param>
        ///
        /// <param name="param">
        /// The distance in mm the motor on the advance unit must drive in 1 s to still apply the requested power. If this method returns an error: the value is undefined.
///
    /// </param>
        
        void GetMode(ref byte mode, ref ushort param);
        
        /// <summary>
        /// HBS control protocol: set the normalized torque to the motor (scale is currently 0..10000).
///
        /// </summary>
        ///
        /// <param name="torque">
        /// Normalized value with current max target torque (set by SetTorque).
///
    /// </param>
        
        void SetTorque(ushort torque);
        
        /// <summary>
        /// HBS control protocol: set the power to the motor (0..1500W)
///
        /// </summary>
        ///
        /// <param name="power">
        /// Target power for the motor.
///
    /// </param>
        
        void SetPower(ushort power);
        
        /// <summary>
        /// HBS control protocol: set the target rpm for the match (0..7000rpm)
///
        /// </summary>
        ///
        /// <param name="rev">
        /// Target rev for the motor.
///
    /// </param>
        
        void SetRev(ushort rev);
        
        /// <summary>
        /// HBS control protocol: set the current used to create a magnetic field during induction breaking and no load. Useful to adjust the "no load"-feeling.
///
        /// </summary>
        ///
        /// <param name="current">
        /// Set the current used to create a magnetic field during induction breaking and no load. Adjustable 0..2A
///
    /// </param>
        
        void SetFieldCurrent(ushort current);
        
        /// <summary>
        /// notify about new torque received from motor internal calculation.
///
    /// </summary>
        
        event OnChangeHBSControlTorque TorqueChanged;
        
        /// <summary>
        /// notify about new power received from motor internal calculation.
///
    /// </summary>
        
        event OnChangeHBSControlPower PowerChanged;
        
        /// <summary>
        /// notify about new rev received from motor internal calculation.
///
    /// </summary>
        
        event OnChangeHBSControlRev RevChanged;
        
        /// <summary>
        /// notify about new torque received from motor internal calculation.
///
    /// </summary>
        
        ushort Torque { get; }
        
        /// <summary>
        /// notify about new power received from motor internal calculation.
///
    /// </summary>
        
        ushort Power { get; }
        
        /// <summary>
        /// notify about new rev received from motor internal calculation.
///
    /// </summary>
        
        ushort Rev { get; }
    }

    /// <summary>
    /// notify about new torque received from motor internal calculation.
///
    /// </summary>
    public delegate void OnChangeHBSControlTorque(ushort newValue);
    /// <summary>
    /// notify about new power received from motor internal calculation.
///
    /// </summary>
    public delegate void OnChangeHBSControlPower(ushort newValue);
    /// <summary>
    /// notify about new rev received from motor internal calculation.
///
    /// </summary>
    public delegate void OnChangeHBSControlRev(ushort newValue);
}
