using HBS_E1;

namespace XDOP.schemas_syneza_de.service
{
    ///<summary>
    ///
///
    ///interface for service with serviceType "SHBSSetup"
    ///
///
    ///1.0
    ///</summary>
    public interface ISHBSSetup : IServiceObject
    {
    /// <summary>
    /// reboots the device in 10 seconds if power is disconnected now. If power is still connected, just restarts.
///
        /// </summary>

        void Reset();
        
        /// <summary>
        /// prepares the device to accept the write-flash-pages sequence. Call EnterFlashUpdateMode() on the control service before calling this method!!
///
        /// </summary>
        
        void EnterFlashUpdateMode();
        
        /// <summary>
        /// writes one flash sub page of 32bytes into flash.
///
        /// </summary>
        ///
        /// <param name="subpage">
        /// selects the flash area; valid range: 0..1799
///
    /// </param>
        ///
        /// <param name="data">
        /// new data
///
    /// </param>
        
        void WriteFlash(uint subpage, byte[] data);
        
        /// <summary>
        /// get pid values of controller.
///
        /// </summary>
        ///
        /// <param name="scale">
        /// scales the controller value. its not a factor. its a divider intended to get proper pid controller values as floating point values. a typical value would be 1/10000. you should divide the output of the controller algorithem with this value.
///
    /// </param>
        ///
        /// <param name="pValue">
        /// This defines the proportional value of the controller
///
    /// </param>
        ///
        /// <param name="iValue">
        /// This defines the integral value of the controller
///
    /// </param>
        ///
        /// <param name="dValue">
        /// This defines the derivative value of the controller
///
    /// </param>
        
        void GetIsoPID(ref float scale, ref float pValue, ref float iValue, ref float dValue);
        
        /// <summary>
        /// set pid values of controller.
///
        /// </summary>
        ///
        /// <param name="scale">
        /// scales the controller value. its not a factor. its a divider intended to get proper pid controller values as floating point values. a typical value would be 1/10000. you should divide the output of the controller algorithem with this value.
///
    /// </param>
        ///
        /// <param name="pValue">
        /// This defines the proportional value of the controller
///
    /// </param>
        ///
        /// <param name="iValue">
        /// This defines the integral value of the controller
///
    /// </param>
        ///
        /// <param name="dValue">
        /// This defines the derivative value of the controller
///
    /// </param>
        
        void SetIsoPID(float scale, float pValue, float iValue, float dValue);
        
        /// <summary>
        /// set offset to calibration table (imu)
///
        /// </summary>
        
        void SetBaseFrictionOffset(short offset);
        
        /// <summary>
        /// get offset to calibration table (imu)
///
        /// </summary>
        
        short GetBaseFrictionOffset(ref short offset);
        
        /// <summary>
        /// flash version info
///
        /// </summary>
        
        void GetVersion(ref string ID, ref string version, ref string build);
        
        /// <summary>
        /// Serial Number
///
        /// </summary>
        
        uint GetSN(ref uint num);
        
        /// <summary>
        /// Serial Number
///
        /// </summary>
        
        void SetSN(uint num);
        
        /// <summary>
        /// correction value for field activation force adjustment
///
        /// </summary>
        
        ushort GetFieldAdj(ref ushort factor);
        
        /// <summary>
        /// correction value for field activation force adjustment
///
        /// </summary>
        
        void SetFieldAdj(ushort factor);
        
        /// <summary>
        /// sets the torque the rpm can drop for the device to detect slipping. typically about 25..35 percent of the torque. torque-threshold in Newton-Centimeter : 8bit value * 2..16Ncm to get areas 16..255Ncm
///
        /// </summary>
        
        void SetSlip(byte _value, ushort torque);
        
        /// <summary>
        /// returns the values for SetSlip
///
        /// </summary>
        
        void GetSlip(ref byte _value, ref ushort torque);
        
        /// <summary>
        /// parameter for speed signal calculations in the device, read from mechanical construction. Even if values are provided, the Jog Wheel has to be calibrated first to achieve exact measurement results.
///
        /// </summary>
        
        ushort GetTmRatio(ref ushort ratio);
        
        /// <summary>
        /// parameter for speed signal calculations in the device, read from mechanical construction. Even if values are provided, the Jog Wheel has to be calibrated first to achieve exact measurement results.
///
        /// </summary>
        
        void SetTmRatio(ushort ratio);
        
        /// <summary>
        /// calibration data handling. after changing calibration data call Reset()!!
///
        /// </summary>
        
        void SetCalTable(byte index);
        
        /// <summary>
        /// calibration data handling. after changing calibration data call Reset()!!
///
        /// </summary>
        
        void GetCalTable(ref byte index);
        
        /// <summary>
        /// calibration data handling. after changing calibration data call Reset()!!
///
        /// </summary>
        
        void WriteCal(byte idx, byte[] data);
        
        /// <summary>
        /// calibration data handling. after changing calibration data call Reset()!!
///
        /// </summary>
        
        void ReadCal(byte idx, ref byte[] data);
    }
}
