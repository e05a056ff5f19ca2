/*
 * Declares the Diagnose service contract: thirteen read-only state values and a Status query and
 * event-mask setter. Each state value has a Changed event whose delegate carries the new value in
 * the same type as the property.
 */
using CodeGenerator;
using XDOP.schemas_galdevia_org.service;
namespace XDOP.schemas_galdevia_org.service
{
    /// <summary>
    /// Each delegate takes only the new value, so handlers get no sender and no previous value.
    /// </summary>
    public delegate void OnChangeDiagnosePBconnected(byte newValue);
    public delegate void OnChangeDiagnosePBvin(float newValue);
    public delegate void OnChangeDiagnosePBVcap(float newValue);
    public delegate void OnChangeDiagnosePBVcap1(float newValue);
    public delegate void OnChangeDiagnosePBVcap2(float newValue);
    public delegate void OnChangeDiagnosePBVcap3(float newValue);
    public delegate void OnChangeDiagnosePBVcap4(float newValue);
    public delegate void OnChangeDiagnosePBIchargemA(float newValue);
    public delegate void OnChangeDiagnosePBchargeState(ushort newValue);
    public delegate void OnChangeDiagnosePBrevision(byte newValue);
    public delegate void OnChangeDiagnosePBVcapTarget(float newValue);
    public delegate void OnChangeDiagnoseDPconnected(byte newValue);
    public delegate void OnChangeDiagnoseFRAMconnected(byte newValue);
    /// <summary>
    /// Interface for service Diagnose
    /// </summary>
    public interface ISDiagnose: IServiceObjectMSR
    {
        #region State variables
        /// <summary>
        /// None of these properties has a setter; new values reach subscribers through the paired
        /// events.
        /// </summary>
        byte PBconnected { get; }
        event OnChangeDiagnosePBconnected PBconnectedChanged;
        float PBvin { get; }
        event OnChangeDiagnosePBvin PBvinChanged;
        float PBVcap { get; }
        event OnChangeDiagnosePBVcap PBVcapChanged;
        float PBVcap1 { get; }
        event OnChangeDiagnosePBVcap1 PBVcap1Changed;
        float PBVcap2 { get; }
        event OnChangeDiagnosePBVcap2 PBVcap2Changed;
        float PBVcap3 { get; }
        event OnChangeDiagnosePBVcap3 PBVcap3Changed;
        float PBVcap4 { get; }
        event OnChangeDiagnosePBVcap4 PBVcap4Changed;
        float PBIchargemA { get; }
        event OnChangeDiagnosePBIchargemA PBIchargemAChanged;
        ushort PBchargeState { get; }
        event OnChangeDiagnosePBchargeState PBchargeStateChanged;
        byte PBrevision { get; }
        event OnChangeDiagnosePBrevision PBrevisionChanged;
        float PBVcapTarget { get; }
        event OnChangeDiagnosePBVcapTarget PBVcapTargetChanged;
        byte DPconnected { get; }
        event OnChangeDiagnoseDPconnected DPconnectedChanged;
        byte FRAMconnected { get; }
        event OnChangeDiagnoseFRAMconnected FRAMconnectedChanged;

        #endregion
        #region Client side functions
        /// <summary>
        /// Returns its text through the ref parameter, so the caller must pass an assigned string
        /// variable, and that variable's contents may be replaced.
        /// </summary>
        void Status(ref string Status);
        
        void SetEventMask(string EventMask);
        #endregion
    }
}
