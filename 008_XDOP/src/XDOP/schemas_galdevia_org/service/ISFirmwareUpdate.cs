/*
 * Declares the FirmwareUpdate service contract: an UpdateStatus byte with its change event, calls
 * that read firmware and hardware details through ref parameters, and a call that sends byte
 * arrays with a uint Index.
 */
using System;
using CodeGenerator;
using XDOP.schemas_galdevia_org.service;
namespace XDOP.schemas_galdevia_org.service
{
    public delegate void OnChangeFirmwareUpdateUpdateStatus(byte newValue);
    /// <summary>
    /// Interface for service FirmwareUpdate
    /// </summary>
    public interface ISFirmwareUpdate: IServiceObjectMSR
    {
        #region State variables
        byte UpdateStatus { get; }
        event OnChangeFirmwareUpdateUpdateStatus UpdateStatusChanged;
        #endregion
        #region Client side functions
        void GetFirmwareVersion(ref string FirmwareVersion);
        
        void EnterFirmwareUpdateMode();
        
        void WriteFirmwareBytes(uint Index, byte[] Bytes);
        
        /// <summary>
        /// Both values come back through ref parameters, so each caller variable must be assigned
        /// beforehand.
        /// </summary>
        void GetHardwareRevision(ref byte Hardware, ref byte Revision);
        
        void StartUpdate();
        #endregion
    }
}
