/*
 * Connects managed code to one native device interface. Each command method makes one Module1 call
 * with the static m_telriZoBridge cast to B2bInterface*, so all instances share that native
 * target. Incoming events are empty virtual onHandle methods that a subclass overrides to receive
 * data. feedExerciseRecord is the only command that checks state: it forwards a record only when
 * m_machineType is treadmill and the record is a TreadmillExerciseRecord. Dispose(true) hands
 * cleanup to ReleaseNativeInterface.
 */
namespace BrareRa
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using Microsoft.Win32.SafeHandles;


	public partial class TelriZo : IDisposable
	{
		/// <summary>
		/// This field belongs to each instance, unlike the bridge, and feedExerciseRecord forwards
		/// records only while it equals FitnessMachineType.treadmill.
		/// </summary>
		private FitnessMachineType m_machineType;
		/// <summary>
		/// Static, so every TelriZo instance sends its commands through one shared native bridge.
		/// Each command casts it to B2bInterface*.
		/// </summary>
		private unsafe static TelriZoBridge* m_telriZoBridge;


		/// <summary>
		/// Every onHandle method is an empty virtual hook, so the base class ignores each event and
		/// a subclass overrides only the ones it needs.
		/// </summary>
		public virtual void onHandleConnectionReady()
		{ 
		}


		public virtual void onHandleConnectionTimeout()
		{ 
		}


		public virtual void onHandleExerciseStarted(FeaturesActivationStatus _activationStatus)
		{ 
		}


		/// <summary>
		/// Ten capability flags arrive in one call; the U1 attribute marshals each one as a
		/// one-byte boolean.
		/// </summary>
		public virtual void onHandleSupportedFeatures([MarshalAs(UnmanagedType.U1)] bool _chrSupported, [MarshalAs(UnmanagedType.U1)] bool _chrAnalogSignalSupported, [MarshalAs(UnmanagedType.U1)] bool _re07LegacyHrSupported, [MarshalAs(UnmanagedType.U1)] bool _renridorMathOwnCalSupported, [MarshalAs(UnmanagedType.U1)] bool _renridorMathEnergyPointerSupported, [MarshalAs(UnmanagedType.U1)] bool _renridorMathRunningIndexSupported, [MarshalAs(UnmanagedType.U1)] bool _renridorMathTrainingBenefitSupported, [MarshalAs(UnmanagedType.U1)] bool _wirelessCodeSupported, [MarshalAs(UnmanagedType.U1)] bool _firmwareUpdateSupported, [MarshalAs(UnmanagedType.U1)] bool _bleSupported)
		{ 
		}


		public virtual void onHandleHardwareRevision(string _productErpNumber, string _pcbErpNumber)
		{ 
		}


		public virtual void onHandleFirmwareRevision(string _firmwareRevisionNumber)
		{ 
		}


		public virtual void onHandleProductionLot(string _productionLot)
		{ 
		}


		public virtual void onHandleRe07Configuration(Re07Range _unlockedRange, Re07Range _lockedRange, Re07FilterSettings _filterType)
		{ 
		}


		public virtual void onHandleChrConfiguration(ChrConfigurationFlag _chrConfigurationFlag)
		{ 
		}


		public virtual void onHandleErrorFromBoard(ResponseCode _responseCode, OperationCode _opCode)
		{ 
		}


		public virtual void onHandleWirelessCode(WirelessCodeType _codeType, byte _code)
		{ 
		}


		public virtual void onHandleUserSettings(UserData _userData)
		{ 
		}


		public virtual void onHandleContactHr(UInt16 _chr, UInt16 _chrFast, [MarshalAs(UnmanagedType.U1)] bool _isLeftHandPresent, [MarshalAs(UnmanagedType.U1)] bool _isRightHandPresent)
		{ 
		}


		public virtual void onHandle5kHr(UInt16 _5kHr, UInt16 _5kHrFast)
		{ 
		}


		/// <summary>
		/// RR intervals arrive as a list of UInt16 values, so one event can carry several
		/// intervals.
		/// </summary>
		public virtual void onHandle5kRr(List<UInt16> _rrInterval)
		{ 
		}


		public virtual void onHandleOwnCal(UInt16 _ownCal)
		{ 
		}


		public virtual void onHandleEnergyPointer(byte _energyPointer, EnergyPointerTypeOfDetermination _typeOfDetermination)
		{ 
		}


		public virtual void onHandleRunningIndex(byte _runningIndex, RunningPerformanceLevel _performanceLevel)
		{ 
		}


		public virtual void onHandleTrainingBenefit(byte _trainingBenefit)
		{ 
		}


		public virtual void onHandleStress(float _relaxationIndex, float _coherence, float _resonantBreathing, float _practitionerResonantBreathing, float _rmssd)
		{ 
		}


		public virtual void onHandleFirmwareUpdate(FirmwareUpdateStatus _firmwareUpdateStatus)
		{ 
		}


		public virtual void onHandleBleStackReady()
		{ 
		}


		public virtual void onHandleBleAdvertisers(List<sbyte> _rssiList, List<string> _nameList, List<BrareRa.BlePeerAddress> _addressList)
		{ 
		}


		public virtual void onHandleBleRenridorAdvertisement(sbyte _rssi, string _deviceName, BrareRa.BlePeerAddress _peerAddress, byte _wirelessCode, UInt16 _hrFast, UInt16 _hrNormal)
		{ 
		}


		public virtual void onHandleBleManufacturerSpecificAdvertisement(UInt16 _companyId, sbyte _rssi, string _deviceName, BrareRa.BlePeerAddress _peerAddress, List<byte> _manufacturerSpecificRawData)
		{ 
		}


		/// <summary>
		/// The matched, connection and disconnection hooks each carry the BlePeerAddress involved;
		/// the last two add a status or reason code.
		/// </summary>
		public virtual void onHandleBleAutoPairingMatched(BrareRa.BlePeerAddress _peerAddress)
		{ 
		}


		public virtual void onHandleBleConnection(BrareRa.BlePeerAddress _peerAddress, BleResponseCode _status)
		{ 
		}


		public virtual void onHandleBleDisconnection(BrareRa.BlePeerAddress _peerAddress, BleGapErrorCode _reason)
		{ 
		}


		public virtual void onHandleBleOwnName(string _deviceName)
		{ 
		}


		public virtual void onHandleBleOwnAddress(BrareRa.BleOwnAddress _ownAddress)
		{ 
		}


		/// <summary>
		/// The GATT client hooks are one Ready hook per service name (Hrs, Psd, Bas, Uds, Dis,
		/// Ftms) plus value hooks, and each takes the peer address as its first argument.
		/// </summary>
		public virtual void onHandleBleGattClientServiceAvailable(BrareRa.BlePeerAddress _peerAddress, string _uuid)
		{ 
		}


		public virtual void onHandleBleGattClientHrsReady(BrareRa.BlePeerAddress _peerAddress)
		{ 
		}


		public virtual void onHandleBleGattClientHrsHr(BrareRa.BlePeerAddress _peerAddress, UInt16 _bleHr)
		{ 
		}


		public virtual void onHandleBleGattClientHrsEnergyExpended(BrareRa.BlePeerAddress _peerAddress, UInt16 _energyExpended)
		{ 
		}


		public virtual void onHandleBleGattClientHrsRr(BrareRa.BlePeerAddress _peerAddress, List<UInt16> _rrInterval)
		{ 
		}


		public virtual void onHandleBleGattClientPsdReady(BrareRa.BlePeerAddress _peerAddress)
		{ 
		}


		public virtual void onHandleBleGattClientPsdPp(BrareRa.BlePeerAddress _peerAddress, UInt16 _ppInterval)
		{ 
		}


		public virtual void onHandleBleGattClientBasReady(BrareRa.BlePeerAddress _peerAddress)
		{ 
		}


		public virtual void onHandleBleGattClientBasBatteryLevel(BrareRa.BlePeerAddress _peerAddress, byte _batteryLevel)
		{ 
		}


		public virtual void onHandleBleGattClientUdsReady(BrareRa.BlePeerAddress _peerAddress)
		{ 
		}


		/// <summary>
		/// UDS control-point results pair a response value with the peer; only registration also
		/// carries the new user index.
		/// </summary>
		public virtual void onHandleBleGattClientUdsRegisterNewUser(BrareRa.BlePeerAddress _peerAddress, UserControlPointResponseValue _responseValue, byte _userIndex)
		{ 
		}


		public virtual void onHandleBleGattClientUdsConsent(BrareRa.BlePeerAddress _peerAddress, UserControlPointResponseValue _responseValue)
		{ 
		}


		public virtual void onHandleBleGattClientUdsDeleteUserData(BrareRa.BlePeerAddress _peerAddress, UserControlPointResponseValue _responseValue)
		{ 
		}


		/// <summary>
		/// Read and write completions hand over a managed UserData, which is IDisposable and wraps
		/// its own native block.
		/// </summary>
		public virtual void onHandleBleGattClientUdsUserDataReadCompleted(BrareRa.BlePeerAddress _peerAddress, UserData _userData)
		{ 
		}


		public virtual void onHandleBleGattClientUdsUserDataWriteCompleted(BrareRa.BlePeerAddress _peerAddress, UserData _userData)
		{ 
		}


		public virtual void onHandleBleGattClientDisReady(BrareRa.BlePeerAddress _peerAddress)
		{ 
		}


		public virtual void onHandleBleGattClientFtmsReady(BrareRa.BlePeerAddress _peerAddress)
		{ 
		}


		/// <summary>
		/// Precondition for this and every command below: the static bridge must already be set,
		/// because the pointer is passed to Module1 unchecked.
		/// </summary>
		public unsafe void initCommunication()
		{
			Module1.StartInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void resetDevice()
		{
			Module1.StopInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void requestSupportedFeatures()
		{
			Module1.ResetInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void requestUserSettings()
		{
			Module1.EnableInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void resetUserSettings()
		{
			Module1.DisposeInterface((B2bInterface*)m_telriZoBridge);
		}


		/// <summary>
		/// The U1 attribute marshals the result as a one-byte boolean.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool isUserSettingsValid()
		{
			// Writes a trace line to standard output on every call, before the native query runs.
			Console.WriteLine("TelriZo Wrapper - isUserSettingsValid()");
			return Module1.IsInterfaceActive((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void requestHardwareRevision()
		{
			Module1.PauseInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void requestFirmwareRevision()
		{
			Module1.ResumeInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void requestProductionLot()
		{
			Module1.ConnectInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void requestRe07Configuration()
		{
			Module1.DisconnectInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void requestChrConfiguration()
		{
			Module1.ScanInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void enableNotifications()
		{
			Module1.StopScan((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void disableNotifications()
		{
			Module1.ClearInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void enableChrHoldOn()
		{
			Module1.RefreshInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void disableChrHoldOn()
		{
			Module1.FlushInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void stopExercise()
		{
			Module1.ValidateInterface((B2bInterface*)m_telriZoBridge);
		}


		/// <summary>
		/// Returns GetInterfaceState's byte as is, with no scaling or range check in this wrapper,
		/// so a native 200 comes back as 200.
		/// </summary>
		public unsafe byte getStressCalculationProgress()
		{
			return Module1.GetInterfaceState((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void resetStressCalculation()
		{
			Module1.ReadInterfaceData((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void startFirmwareUpdate()
		{
			Module1.ClearInterfaceStress((B2bInterface*)m_telriZoBridge);
		}


		/// <summary>
		/// Forwards nothing unless both conditions hold, and never throws for a rejected record: a
		/// null or plain ExerciseRecord fails the as-cast, and any record is ignored when
		/// m_machineType is not treadmill.
		/// </summary>
		public unsafe void feedExerciseRecord(BrareRa.ExerciseRecord _exerciseRecord)
		{
			if (this.m_machineType == FitnessMachineType.treadmill)
			{
				BrareRa.TreadmillExerciseRecord treadmillRecord = _exerciseRecord as BrareRa.TreadmillExerciseRecord;
				if (treadmillRecord != null)
				{
					// If the record was already disposed, its field is null, so getRecord returns
					// null and that null is sent on; dispose the record only after this call.
					global::TreadmillExerciseRecord* nativeRecord = treadmillRecord.getRecord();
					Module1.SetInterfaceExercise((B2bInterface*)m_telriZoBridge, (global::ExerciseRecord*)nativeRecord);
				}
			}
		}


		/// <summary>
		/// Auto-pairing is switched by two separate calls, ResetPeer here and ReloadPeer in
		/// disableAutoPairing, not by one call with a flag.
		/// </summary>
		public unsafe void enableAutoPairing()
		{
			Module1.ResetPeer((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void disableAutoPairing()
		{
			Module1.ReloadPeer((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void requestBleOwnName()
		{
			Module1.OpenInterface((B2bInterface*)m_telriZoBridge);
		}


		public unsafe void requestBleOwnAddress()
		{
			Module1.CloseInterface((B2bInterface*)m_telriZoBridge);
		}


		/// <summary>
		/// Only an explicit Dispose releases anything; with a false flag the native interface is
		/// left untouched.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseNativeInterface();
			}
		}


		/// <summary>
		/// Runs the release path and tells the GC that no finalization is needed for this object.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
