/*
 * Connects a remote XDOP client to a device implementation for service index 50. Subclasses supply
 * the abstract getters, setters and commands; the concrete methods here decode incoming messages
 * and encode outgoing ones. ProcessActionMessage maps an action index to one abstract call: it
 * checks the argument count, decodes each Level1Argument by its Index into the declared
 * SimpleType, and appends any results to outArgs. ProcessUpdateVariableMessage applies client
 * writes to a few variable indices, some of them on background tasks, and ProcessQueryMessage
 * answers reads by calling the matching getter and formatting the value with a fixed en-US
 * culture. The Update_ methods go the other way and push one changed variable at a time through
 * SendEvent, and all three paths share one index numbering: index 18, for example, is read,
 * written and pushed as the summary-timeout flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using static MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation;
using MCU_VI.Logic.HeartRate;
using System.Diagnostics;

using System.Globalization;
using XDOP.Core.Exception;
using XDOP.Core.Messages;
using XDOP.Level1;
using XDOP.Level2;
using XDOP.Core;

namespace MCU_VI.Logic.Communication.Protocols.Remote
{
	/// <summary>
	/// Abstract so that each device variant supplies the behaviour while reusing the message
	/// plumbing below. A concrete subclass must override every abstract member, because the
	/// dispatchers call them directly without checking whether an implementation does anything.
	/// </summary>
	public abstract class coscomParaControl_Service_IDevice	{

		public MCU_VI.Logic.Control.QuickStopsAndEStop PC6QuickStopAndEStoppValues;

		/// <summary>
		/// Reached through action 0. The profile index arrives decoded as an unsigned byte (0 to
		/// 255) and the profile text is passed exactly as received; if no argument carries Index 0
		/// or Index 1, the corresponding default of 0 or the empty string is passed instead.
		/// </summary>
		public abstract void coscomParaControl_SetProfile(byte ProfileIndex, string Profile);
		/// <summary>
		/// Getters in this ref style are called from ProcessQueryMessage with a local preset to a
		/// default (empty string, false or 0). The value left in the ref parameter after the call
		/// is what gets serialised, so an implementation that never assigns it reports that default
		/// to the client.
		/// </summary>
		public abstract void coscomParaControl__Get_WorkoutInfo(ref string WorkoutInfo);
		public abstract void coscomParaControl_Get_PerturbationState(ref byte state);
		/// <summary>
		/// Receives the raw byte written to variable 27, with no range check in this class.
		/// Outgoing pushes on the same index instead cast a PerturbationStateEnum to byte, so
		/// implementations should interpret the byte with the same enum.
		/// </summary>
		public abstract void coscomParaControl_Set_PerturbationState(byte state);
		/// <summary>
		/// Receives the string written to variable 35. Queries on the same index go through
		/// coscomParaControl_Get_PositionControlSetting, and
		/// Update_coscomParaControl_PositionControlSettings pushes changes on it.
		/// </summary>
		public abstract void coscomParaControl_Set_PositionControlSetting(string setting);
		public abstract void coscomParaControl_Get_Options(ref string options);
		public abstract void coscomParaControl_Get_FactoryOptions(ref string options);
		public abstract void coscomParaControl_Get_NFCAvailable(ref bool available);
		public abstract void coscomParaControl_Get_CurrentRFID(ref string rfid);
		public abstract void coscomParaControl_Get_MeasuredSpeed1(ref double speed);
		public abstract void coscomParaControl_Get_DisplayMeasuredSpeed(ref double speed);
		public abstract void coscomParaControl_Get_PositionControlPosition(ref double position);
		public abstract void coscomParaControl_Get_HBS_IncompatibleHBSVersion(ref bool incompatible);
		public abstract void coscomParaControl_Get_HBS_CurrentControlMode(ref byte mode);
		public abstract void coscomParaControl_Get_HBS_ActualPower(ref double power);
		public abstract void coscomParaControl_Get_HBS_ActualRPM(ref ushort rpm);
		public abstract void coscomParaControl_Get_HBS_ActualTorque(ref double torque);
		public abstract void coscomParaControl_Get_HBS_TargetPower(ref double power);
		public abstract void coscomParaControl_Get_HBS_TargetRPM(ref ushort rpm);
		public abstract void coscomParaControl_Get_HBS_TargetTorque(ref double torque);
		public abstract void coscomParaControl_Get_ElevatorState(ref byte state);
		public abstract void coscomParaControl_Get_HRSearchActive(ref bool active);
		/// <summary>
		/// Receives writes to variable 47. The same flag is read through
		/// coscomParaControl_Get_HRSearchActive and pushed with
		/// Update_coscomParaControl_HRSearchActive.
		/// </summary>
		public abstract void coscomParaControl_Set_HRSearchActive(bool active);
		public abstract void coscomParaControl_Get_PositionControlSetting(ref string setting);
		public abstract void coscomParaControl_Get_MotorBrake(ref uint brake);
		public abstract void coscomParaControl_Get_CurrentHRSenderAddress(ref string address);
		public abstract void coscomParaControl_Get_CurrentDriveState(ref string state);
		public abstract void GetSWFWVersion(out string SWVersion, out string FWVersion);
		public abstract void coscomParaControl_IncreaseAcceleration();
		public abstract void coscomParaControl_Get_CurrentElevationState(ref string state);
		public abstract void coscomParaControl_Get_ElevationSystemState(ref byte state);
		public abstract void coscomParaControl_Get_HeartRateAvailable(ref bool available);
		public abstract void coscomParaControl_Get_Errors(ref string errors);
		public abstract void coscomParaControl_Get_PowerState(ref byte state);
		public abstract void coscomParaControl_Get_FiState(ref byte state);
		public abstract void coscomParaControl_Get_PDFCreated(ref string pdfCreated);
		public abstract void coscomParaControl_Get_NewHeartRateValue(ref string newHR);
		public abstract void coscomParaControl_Get_SummaryTimeoutRunning(ref bool isRunning);
		/// <summary>
		/// Invoked when variable 18 is written. The local SummaryTimeoutRunningChanged event and an
		/// echo to clients follow it, but only if this call returns normally.
		/// </summary>
		public abstract void coscomParaControl_Set_SummaryTimeoutRunning(bool isRunning);
		/// <summary>
		/// Invoked when variable 21 is written, before Update_coscomParaControl_DeviceLocked echoes
		/// the applied value back to clients.
		/// </summary>
		public abstract void coscomParaControl_Set_DeviceLocked(bool deviceLocked);
		/// <summary>
		/// Receives the string written to variable 23. Nothing is pushed back afterwards, and no
		/// query branch answers index 23.
		/// </summary>
		public abstract void coscomParaControl_Set_QuickStops(string quickstops);
		public abstract void coscomParaControl_Get_EAndQuickStops(ref string eAndQuickStops);
		public abstract void coscomParaControl_Get_HeartRateSenders(ref string sender);
		public abstract void coscomParaControl_Get_DeviceLocked(ref bool locked);
		/// <summary>
		/// Fed by action 55. Time arrives as an unsigned 32-bit value, while scale and value are
		/// single unsigned bytes and so are limited to 0 to 255.
		/// </summary>
		public abstract void coscomParaControl_AddRatingScaleValue(uint time, byte scale, byte value);
		public abstract void coscomParaControl_MoveToNextStep();
		public abstract void coscomParaControl_WakeUp();
		public abstract void coscomParaControl_FilePrepare(byte fileType);
		public abstract void coscomParaControl_ResetValue(byte valueToReset);
		public abstract void coscomParaControl_CountdownButtonPressed(uint id, byte button);
		/// <summary>
		/// Action 13 passes a signed 32-bit key; action 34 calls coscomParaControl_GetChallenge and
		/// returns its signed 32-bit challenge, and action 53 calls
		/// coscomParaControl_EndLegalization with no arguments.
		/// </summary>
		public abstract void coscomParaControl_LegalizeParaControl(int key1);
		public abstract void coscomParaControl_EndLegalization();
		public abstract void coscomParaControl_GetChallenge(bool isTerminal, out int challenge);
		public abstract void coscomParaControl_SetTotalUpTime(uint totalUpTime);
		public abstract void coscomParaControl_SetTotalRunTime(uint totalRunTime);
		public abstract void coscomParaControl_SetTotalDistance(uint totalDistance);
		public abstract void coscomParaControl_SetTotalElevationTime(uint totalElevatorTime);
		public abstract void coscomParaControl_StartElevationReference();
		public abstract void coscomParaControl_AbortElevationReference();
		public abstract void coscomParaControl_ElevationUp();
		public abstract void coscomParaControl_ElevationDown();
		/// <summary>
		/// Action 24 reads all four totals in one call and returns them at output indices 0 to 3,
		/// in the order distance, elevation time, run time, up time.
		/// </summary>
		public abstract void coscomParaControl_GetTotalTimes(ref uint distance, ref uint elevationTime, ref uint runTime, ref uint upTime);
		/// <summary>
		/// Action 73 reads a single total selected by a byte; the ref value starts at 0 and is
		/// returned as an unsigned 32-bit value at output index 0.
		/// </summary>
		public abstract void coscomParaControl_GetOneTotalTime(byte parameterToGet, ref uint parameterValue);
		/// <summary>
		/// Action 74 starts success at false, so an implementation that never sets it reports
		/// failure to the client.
		/// </summary>
		public abstract void coscomParaControl_AddUserProfile(string profile, ref bool success);
		public abstract void SetPositionControl(byte Setting, byte ValueToSet);
		public abstract void coscomParaControl_DeleteUserProfile(uint ID);
		public abstract void coscomParaControl_GetUserProfile(ref string profile);
		public abstract void coscomParaControl_MoveToPreviousStep();
		public abstract void coscomParaControl_ConnectDisconnectToBLESender(string address);
		/// <summary>
		/// Action 17 calls this with the decoded binary payload, a state byte and a file-type byte.
		/// After it returns, the dispatcher may also clear an owner personalisation setting,
		/// depending on those two bytes.
		/// </summary>
		public abstract void coscomParaControl_Update_TransferUpdateFile(byte[] data, byte state, byte fileEnum);
		/// <summary>
		/// Action 41 returns the data at output index 1 and the state at output index 2; C#
		/// requires both out values to be assigned.
		/// </summary>
		public abstract void coscomParaControl_GetFile(byte fileEnum, out byte[] data, out byte state);
		public abstract void coscomParaControl_GetAllRecords(out string records);
		public abstract void coscomParaControl_ParaControlReady(bool ready);
		public abstract void coscomParaControl_ResetServiceIntervalls(bool oil, bool time);
		public abstract void coscomParaControl_StartUpdateFI(string updateData);
		public abstract void coscomParaControl_SetManufacturer();
		public abstract void coscomParaControl_ResetManufacturer();
		/// <summary>
		/// Action 51 passes the decoded flag and returns ok as a boolean at output index 0.
		/// </summary>
		public abstract void SetPerturbationRunState(bool profileIsRunning, out bool ok);
		public abstract void coscomParaControl_RFIDChanged(string newRFID);
		public abstract void coscomParaControl_ChangeSpeed(bool increase, double accel);
		/// <summary>
		/// The HBS_ members are reached through actions 56 to 72. The setters receive values
		/// already decoded from their wire types: power and torque as doubles, rev as a signed
		/// 16-bit value widened to int, and gear as a byte.
		/// </summary>
		public abstract string HBS_GetFirmwareVersion();
		public abstract void HBS_GetCurrentHBSMode(out byte currentMode, out ushort param);
		public abstract void HBS_UpdateInit();
		public abstract void HBS_UpdateData(byte[] update);
		public abstract void HBS_Reset();
		public abstract void HBS_UpdateEnd();
		public abstract void HBS_DecPower();
		public abstract void HBS_HoldLoad();
		public abstract void HBS_IncPower();
		public abstract void HBS_SetPower(double target);
		public abstract void HBS_SetTorque(double torque);
		public abstract void HBS_SetRev(int rev);
		public abstract void HBS_IncTorque();
		public abstract void HBS_SetGear(byte gear);
		public abstract void HBS_DecTorque();
		public abstract void HBS_IncRPM();
		public abstract void HBS_DecRPM();
		public abstract void coscomParaControl_InitBleDisconnect();
		public abstract void coscomParaControl_Update_Start();
		public abstract void coscomParaControl_Update_Abort();
		/// <summary>
		/// Action 32 decodes the number as an unsigned 16-bit value that widens implicitly into
		/// this uint, so only 0 to 65535 can arrive through that path; value is a signed 32-bit
		/// integer.
		/// </summary>
		public abstract void coscomParaControl_SetHydraulicOption(uint no, int value);
		/// <summary>
		/// Action 15 forwards the requested length and returns State, Data and RemainingData at
		/// output indices 0, 1 and 2 respectively.
		/// </summary>
		public abstract void coscomParaControl_FileGet(uint Len, out byte State, out byte[] Data, out uint RemainingData);
		/// <summary>
		/// Action 16 passes errorFlags as an unsigned 32-bit value and iserror as a boolean, then
		/// returns success as the only output.
		/// </summary>
		public abstract void coscomParaControl_TryResetSystemErrors(uint errorFlags, bool iserror, out bool success);
		public abstract void coscomParaControl_SetFiPassThrough(bool activatePassThrough);
		/// <summary>
		/// Action 48 passes FiDataOut as an empty array. Whatever array the implementation leaves
		/// in the ref parameter, including that untouched empty one, is returned with dt_binbase64
		/// at output index 0.
		/// </summary>
		public abstract void coscomParaControl_SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut);
		/// <summary>
		/// Action 33 passes the mode string and returns the produced profile string at output index
		/// 0.
		/// </summary>
		public abstract void coscomParaControl_ConvertProfile(string mode, out string profile);
		public abstract void coscomParaControl_StartCooldown();
		public abstract void coscomParaControl_QuickStop();
		public abstract void coscomParaControl_FreezeProfile(bool stopBelt);
		public abstract void coscomParaControl_UnFreezeProfile(bool continueWithLastSpeed);
		public abstract void coscomParaControl_Restart(bool restart);
		public abstract void coscomParaControl_ResumeProfile();
		/// <summary>
		/// Action 11 decodes type from argument index 0 and value from index 1, both as strings,
		/// plus seconds as a byte, so seconds is limited to 0 to 255.
		/// </summary>
		public abstract void coscomParaControl_SetNewTarget(string type, string value, byte seconds);
		public abstract void coscomParaControl_StopProfile();
		public abstract void coscomParaControl_PauseProfile();
		public abstract void coscomParaControl_GetErrorLogs(out string logs);
		public abstract void coscomParaControl_SetRMGoal(string goalSetting);
		/// <summary>
		/// Action 1 passes four arguments: profile index and countdown seconds as bytes, mode as
		/// text, and the automatic position control flag as a boolean.
		/// </summary>
		public abstract void coscomParaControl_StartProfile(byte ProfileIndex, byte countdownSecs, string mode, bool doAutomaticPositionControl);
		/// <summary>
		/// Being internal abstract, this member can only be overridden inside this assembly, so
		/// every concrete subclass must live in the same assembly. ProcessQueryMessage uses it for
		/// variable 22.
		/// </summary>
		internal abstract void coscomParaControl_Get_UKKResult(ref string result);
		
		/// <summary>
		/// Every Update_ method raises this with a one-element list. When no handler is attached,
		/// the null-conditional call does nothing and the update is dropped, not queued.
		/// </summary>
		public event SendEventMessageToClientDelegate SendEvent;
		/// <summary>
		/// In C# only the declaring class can raise an event, so this fires solely through
		/// FireParaControlReadyChanged.
		/// </summary>
		public event EventHandler<ParaControlReadyEventArgs> ParaControlReadyChanged;

		/// <summary>
		/// Raised after a write to variable 18 has been applied by the implementation, and before
		/// the value is echoed to clients.
		/// </summary>
		public event EventHandler<SummaryTimeoutRunningEventArgs> SummaryTimeoutRunningChanged;
		public event EventHandler<MCU_VI.Logic.Control.QuickStopsEventArgs> PC6QuickStopAndEStoppValuesChanged;

		/// <summary>
		/// Public wrapper that lets subclasses and owners raise ParaControlReadyChanged, since they
		/// cannot invoke the base-class event themselves. Handlers run synchronously on the
		/// caller's thread.
		/// </summary>
		public void FireParaControlReadyChanged(bool isReady)
		{
			ParaControlReadyChanged?.Invoke(this, new ParaControlReadyEventArgs(isReady));
		}

		/// <summary>
		/// Pushes variable 0 as a string, following the pattern every Update_ method shares. The
		/// value is encoded with DataType.ByteArrayFromValue using the declared SimpleType and
		/// wrapped as a Level1Argument carrying the variable index. That argument goes into a
		/// one-element UpdatedVariable list, and SendEvent is raised for service 50, device 0, with
		/// Force true and ReseteventIndex false.
		/// </summary>
		public void Update_coscomParaControl_WorkoutInfo(string newValue)
		{
                         
			// Index 0 here matches the index ProcessQueryMessage answers with
			// coscomParaControl__Get_WorkoutInfo, so a push and a read describe the same variable.
			Level1Argument arg1 = new Level1Argument(0, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Variable 6 carries the EAndQuickStops text and is answered on query by
		/// coscomParaControl_Get_EAndQuickStops. Client writes of quick-stop text arrive on
		/// variable 23 instead.
		/// </summary>
		public void Update_coscomParaControl_EAndQuickStops(string newValue)
		{
			Level1Argument arg1 = new Level1Argument(6, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}

		/// <summary>
		/// Index 44 is push-only in this class: ProcessQueryMessage throws for it and
		/// ProcessUpdateVariableMessage ignores it.
		/// </summary>
		public void Update_coscomParaControl_ProfileAdded(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(44, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}

		/// <summary>
		/// Sends raw bytes using the dt_binbase64 type rather than a string. Index 15 has no query
		/// branch, so clients learn the hydraulic options only through this push.
		/// </summary>
		public void Update_coscomParaControl_HydraulicOptions(byte[] newValue)
		{
			Level1Argument arg1 = new Level1Argument(15, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_binbase64), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 3 is push-only: a query on it ends in the "index not suitable for get" error.
		/// </summary>
		public void Update_coscomParaControl_CountdownInfo(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(3, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 2 is also writable. A client write on it is imported into OptionsManagement on a
		/// background task, while queries read it through coscomParaControl_Get_Options.
		/// </summary>
		public void Update_coscomParaControl_Options(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(2, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}

		/// <summary>
		/// Booleans travel as dt_boolean. Index 28 is also answered on query through
		/// coscomParaControl_Get_NFCAvailable.
		/// </summary>
		public void Update_coscomParaControl_NFCAvailable(bool available)
		{
                        
			Level1Argument arg1 = new Level1Argument(28, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_boolean), available));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}

		/// <summary>
		/// Pushes index 29 with the RFID text unchanged. Action 49 is the inbound route for RFID
		/// changes and calls coscomParaControl_RFIDChanged.
		/// </summary>
		public void Update_coscomParaControl_CurrentRFID(string rfid)
		{

			Level1Argument arg1 = new Level1Argument(29, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), rfid));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}

		/// <summary>
		/// Index 25 carries an unsigned 32-bit value and has no query branch, so clients only ever
		/// receive it as a push.
		/// </summary>
		public void Update_coscomParaControl_Beep(UInt32 newValue)
		{

			Level1Argument arg1 = new Level1Argument(25, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui4), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 20 pairs with coscomParaControl_Get_FactoryOptions on query; unlike index 2, a
		/// client write to it has no effect here.
		/// </summary>
		public void Update_coscomParaControl_FactoryOptions(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(20, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// ProcessUpdateVariableMessage calls this right after a write to index 21, so the writer
		/// and every other listener see the applied value; because it is public, it can also report
		/// changes made locally.
		/// </summary>
		public void Update_coscomParaControl_DeviceLocked(bool newValue)
		{

			Level1Argument arg1 = new Level1Argument(21, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_boolean), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Used both for local changes and as the echo after a client writes index 18. Queries on
		/// the same index default to true if the getter leaves the value unset.
		/// </summary>
		public void Update_coscomParaControl_SummaryTimeoutRunning(bool newValue)
		{

			Level1Argument arg1 = new Level1Argument(18, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_boolean), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 31 is sent as dt_ui4, so the brake value spans 0 to 4294967295 and matches the
		/// uint used by coscomParaControl_Get_MotorBrake.
		/// </summary>
		public void Update_coscomParaControl_MotorBrake(UInt32 newValue)
		{

			Level1Argument arg1 = new Level1Argument(31, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui4), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Doubles go out as dt_r8. Measured speed 1 uses index 30, while the display speed below
		/// uses index 32.
		/// </summary>
		public void Update_coscomParaControl_MeasuredSpeed1(double newValue)
		{

			Level1Argument arg1 = new Level1Argument(30, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 32 is read back on query through coscomParaControl_Get_DisplayMeasuredSpeed, with
		/// the number formatted under en-US.
		/// </summary>
		public void Update_coscomParaControl_DisplayMeasuredSpeed(double newValue)
		{

			Level1Argument arg1 = new Level1Argument(32, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 9 carries the new heart rate as text rather than as a number, matching the string
		/// returned by coscomParaControl_Get_NewHeartRateValue.
		/// </summary>
		public void Update_coscomParaControl_NewHeartRateValue(string newValue)
		{
                        
			Level1Argument arg1 = new Level1Argument(9, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 7 lists heart-rate senders as one string; a query on index 7 fills the same kind
		/// of string through coscomParaControl_Get_HeartRateSenders.
		/// </summary>
		public void Update_coscomParaControl_HeartRateSenders(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(7, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 8, boolean; queries on it start from false before calling the getter.
		/// </summary>
		public void Update_coscomParaControl_HeartRateAvailable(bool newValue)
		{

			Level1Argument arg1 = new Level1Argument(8, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_boolean), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 4 carries the error text; a query on it returns whatever
		/// coscomParaControl_Get_Errors writes into the empty string it receives.
		/// </summary>
		public void Update_coscomParaControl_Errors(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(4, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 10 is also writable: a client write hands the text to
		/// HeartRateManager.Instance.SetSourceAsString on a background task, without an echo from
		/// this class.
		/// </summary>
		public void Update_coscomParaControl_CurrentHRSenderAddress(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(10, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}

		/// <summary>
		/// Position on index 34 is a double sent as dt_r8 and formatted with a period decimal
		/// separator when queried.
		/// </summary>
		public void Update_coscomParaControl_PositionControlPosition(double newValue)
		{

			Level1Argument arg1 = new Level1Argument(34, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}

		/// <summary>
		/// Index 35 is the writable counterpart of this push: writes reach
		/// coscomParaControl_Set_PositionControlSetting and are not echoed automatically.
		/// </summary>
		public void Update_coscomParaControl_PositionControlSettings(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(35, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		/// <summary>
		/// The HBS pushes use indices 36 to 43. Flags go as dt_boolean, the mode as dt_ui1, power
		/// and torque as dt_r8, and RPM as dt_ui2, so RPM values are bounded to 0 to 65535 by the
		/// UInt16 parameter.
		/// </summary>
		public void Update_coscomParaControl_HBS_IncompatibleHBSVersion(bool newValue)
		{

			Level1Argument arg1 = new Level1Argument(36, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_boolean), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		/// <summary>
		/// Index 47 is also written by clients; that write only calls
		/// coscomParaControl_Set_HRSearchActive, so an echo depends on the implementation calling
		/// this method.
		/// </summary>
		public void Update_coscomParaControl_HRSearchActive(bool newValue)
		{

			Level1Argument arg1 = new Level1Argument(47, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_boolean), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		/// <summary>
		/// Mode byte on index 37; the matching query preset is 0 before
		/// coscomParaControl_Get_HBS_CurrentControlMode runs.
		/// </summary>
		public void Update_coscomParaControl_HBS_CurrentControlMode(byte newValue)
		{

			Level1Argument arg1 = new Level1Argument(37, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		public void Update_coscomParaControl_HBS_ActualPower(double newValue)
		{

			Level1Argument arg1 = new Level1Argument(38, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		/// <summary>
		/// RPM values are encoded as dt_ui2, so a value such as 1200 fits, while anything above
		/// 65535 cannot be represented by the parameter at all.
		/// </summary>
		public void Update_coscomParaControl_HBS_ActualRPM(UInt16 newValue)
		{

			Level1Argument arg1 = new Level1Argument(39, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui2), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		public void Update_coscomParaControl_HBS_ActualTorque(double newValue)
		{

			Level1Argument arg1 = new Level1Argument(40, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		public void Update_coscomParaControl_HBS_TargetPower(double newValue)
		{

			Level1Argument arg1 = new Level1Argument(41, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		public void Update_coscomParaControl_HBS_TargetRPM(UInt16 newValue)
		{

			Level1Argument arg1 = new Level1Argument(42, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui2), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		public void Update_coscomParaControl_HBS_TargetTorque(double newValue)
		{

			Level1Argument arg1 = new Level1Argument(43, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_r8), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		/// <summary>
		/// Index 11 is answered on query by coscomParaControl_Get_CurrentDriveState, so this push
		/// and that getter report the same variable under different member names.
		/// </summary>
		public void Update_coscomParaControl_CurrentSystemState(string newState)
		{

			Level1Argument arg1 = new Level1Argument(11, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newState));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}

		/// <summary>
		/// Index 12, elevation state as text, read back through
		/// coscomParaControl_Get_CurrentElevationState.
		/// </summary>
		public void Update_coscomParaControl_CurrentElevationState(string newState)
		{

			Level1Argument arg1 = new Level1Argument(12, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newState));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}

		/// <summary>
		/// Index 13 carries a byte state, unlike index 12, which carries text.
		/// </summary>
		public void Update_coscomParaControl_ElevationSystemState(byte newState)
		{

			Level1Argument arg1 = new Level1Argument(13, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), newState));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 45 is the elevator state byte; ProcessQueryMessage answers it through
		/// coscomParaControl_Get_ElevatorState.
		/// </summary>
		public void Update_coscomParaControl_ElevatorState(byte newState)
		{

			Level1Argument arg1 = new Level1Argument(45, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), newState));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 14 power state byte; no write branch exists for it, so clients can only read it or
		/// receive pushes.
		/// </summary>
		public void Update_coscomParaControl_PowerState(byte newState)
		{
                        
			Level1Argument arg1 = new Level1Argument(14, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), newState));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 24 byte, queryable through coscomParaControl_Get_FiState.
		/// </summary>
		public void Update_coscomParaControl_FiState(byte newState)
		{

			Level1Argument arg1 = new Level1Argument(24, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), newState));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 19 user data is push-only here; both query and write ignore or reject it.
		/// </summary>
		public void Update_coscomParaControl_UserData(string newData)
		{

			Level1Argument arg1 = new Level1Argument(19, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newData));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 5 update progress is sent as text and cannot be queried.
		/// </summary>
		public void Update_coscomParaControl_UpdateProgress(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(5, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 1 workout record is push-only; the queryable workout information lives on index 0
		/// instead.
		/// </summary>
		public void Update_coscomParaControl_WorkoutRecord(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(1, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 33 rating-scale text is push-only; values come in through action 55 as separate
		/// numbers.
		/// </summary>
		public void Update_coscomParaControl_RatingScaleValue(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(33, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 16 is push-only and carries display text as a plain string.
		/// </summary>
		public void Update_coscomParaControl_ChangeableDisplay(string newValue)
		{

			Level1Argument arg1 = new Level1Argument(16, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), newValue));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 22 is also answered on query through the internal coscomParaControl_Get_UKKResult.
		/// </summary>
		public void Update_coscomParaControl_UKKResult(string ukkResult)
		{

			Level1Argument arg1 = new Level1Argument(22, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), ukkResult));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Index 17 carries the restart flag as a boolean and has no query branch; action 23 is the
		/// inbound command that passes a similar flag to coscomParaControl_Restart.
		/// </summary>
		public void Update_coscomParaControl_Shutdown(bool restart)
		{

			Level1Argument arg1 = new Level1Argument(17, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_boolean), restart));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}

		/// <summary>
		/// Index 26 string, readable on query through coscomParaControl_Get_PDFCreated.
		/// </summary>
		public void Update_coscomParaControl_PDFCreated(string created)
		{

			Level1Argument arg1 = new Level1Argument(26, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_string), created));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));
		}
		/// <summary>
		/// Casts the enum to byte before encoding it as dt_ui1. In the default unchecked context,
		/// an underlying value above 255 would be truncated to its low byte.
		/// </summary>
		public void Update_coscomParaControl_PerturbationState(PerturbationStateEnum newState)
		{

			Level1Argument arg1 = new Level1Argument(27, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), (byte)newState));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}
		/// <summary>
		/// Uses the same PerturbationStateEnum but publishes it on index 46, which has no query or
		/// write branch in this class.
		/// </summary>
		public void Update_coscomParaControl_HighAccelerationState(PerturbationStateEnum newState)
		{

			Level1Argument arg1 = new Level1Argument(46, DataType.ByteArrayFromValue(new DataType(SimpleType.dt_ui1), (byte)newState));
			UpdatedVariable upd1 = new UpdatedVariable(arg1);
			List<UpdatedVariable> lupd = new List<UpdatedVariable>();
			lupd.Add(upd1);
			SendEvent?.Invoke(this, new EventMessageEventArgs(50, 0, lupd, true, false));

		}

		/// <summary>
		/// Handles only serviceindex 50 and ignores any other service without error, leaving
		/// outArgs untouched. Each branch first insists on an exact argument count, then decodes
		/// arguments by their Index field rather than their list position, so a client may send
		/// them in any order. An index that is absent keeps its local default, and when two
		/// arguments share an index the later one wins.
		/// </summary>
		public void ProcessActionMessage_coscomParaControlDevice(int actionindex, int serviceindex, List<Level1Argument> inargs, ref List<Level1Argument> outArgs)
		{
			// Any failure other than an XDOPDeviceException is logged and replaced by error 0x6f.
			// This includes a decoded value that Convert.ChangeType cannot convert, an exception
			// from an implementation, and a null outArgs list.
			try
			{
				if (serviceindex == 50)	{
					if (actionindex == 0)	{
						// 0x7b is the same code as the decimal 123 used in some other branches;
						// every count mismatch reports that code with the text "invalid parameter
						// count".
						if (inargs.Count != 2){
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						byte ProfileIndex = 0;
						string Profile = "";
						foreach (Level1Argument arg in inargs){
							if (arg.Index == 0)
							{
								// Decoding takes two steps. ValueFromByteArray interprets the raw
								// bytes according to the stated SimpleType, then
								// Convert.ChangeType and the cast force the result to the CLR
								// type, which throws if the decoded object cannot be converted.
								ProfileIndex = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
							if (arg.Index == 1)
							{
								Profile = (string)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue), typeof(string));
							}
						}
						coscomParaControl_SetProfile(ProfileIndex, Profile);
						// Actions 0 and 1 return at once. The other branches fall through the
						// remaining checks, none of which can match the same actionindex, so the
						// result is the same.
						return;
					}
					if (actionindex == 1)
					{
						if (inargs.Count != 4)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
						}
						byte ProfileIndex = 0;
						byte countdownSecs = 0;
						string mode = "";
						bool doAutomaticPositionControl = false;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								ProfileIndex = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
							if (arg.Index == 1)
							{
								countdownSecs = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
							if (arg.Index == 2)
							{
								mode = (string)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue), typeof(string));
							}
							if (arg.Index == 3)
							{
								// A boolean decoded from dt_boolean and converted again with
								// Convert.ChangeType stays the same value; the extra conversion
								// only matters if the decoder returns a different CLR type.
								doAutomaticPositionControl = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
						}
						coscomParaControl_StartProfile(ProfileIndex, countdownSecs, mode, doAutomaticPositionControl);
						return;
					}
					if (actionindex == 2)
					{
						// Parameterless commands still reject any argument, so a client sending an
						// extra value gets error 0x7b instead of a silent call.
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_MoveToNextStep();
					}
					if (actionindex == 3)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_MoveToPreviousStep();
					}
					if (actionindex == 4)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_StartCooldown();
					}
					if (actionindex == 5)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_QuickStop();
					}
					if (actionindex == 6) {
						if (inargs.Count != 1) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						// A count of one does not guarantee that the argument has Index 0. If it
						// does not, stopBelt keeps false and FreezeProfile receives false.
						bool stopBelt = false;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								stopBelt = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
						}
						coscomParaControl_FreezeProfile(stopBelt);
					}
					if (actionindex == 7)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						// Same rule as the freeze branch: continueWithLastSpeed defaults to false
						// when the only argument carries another index.
						bool continueWithLastSpeed = false;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								continueWithLastSpeed = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
						}
						coscomParaControl_UnFreezeProfile(continueWithLastSpeed);
					}
					if (actionindex == 8)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_ResumeProfile();
					}
					if (actionindex == 9)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_StopProfile();
					}
					if (actionindex == 10) {
						if (inargs.Count != 0) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_PauseProfile();
					}
					if (actionindex == 11) {
						if (inargs.Count != 3) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						// Argument 0 is the type and argument 1 the value, even though the locals
						// are declared in the opposite order; the call keeps the
						// type-value-seconds order.
						string value = "";
						string type = "";
						byte seconds = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								type = (string)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue), typeof(string));
							}
							if (arg.Index == 1)
							{
								value = (string)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue), typeof(string));
							}
							if (arg.Index == 2)
							{
								seconds = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
						}
						coscomParaControl_SetNewTarget(type, value, seconds);
					}
					if (actionindex == 12)
					{
						if (inargs.Count != 2)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						uint id = 0;
						byte button = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// The countdown id is an unsigned 32-bit value and the button a
								// single byte, passed together to
								// coscomParaControl_CountdownButtonPressed.
								id = (uint)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui4), arg.Value.RawValue), typeof(uint));
							}
							if (arg.Index == 1)
							{
								button = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
						}
						coscomParaControl_CountdownButtonPressed(id, button);
					}
					if (actionindex == 13)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						int key1 = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// key1 is decoded as a signed 32-bit integer, so negative keys
								// reach coscomParaControl_LegalizeParaControl unchanged.
								key1 = (int)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_i4), arg.Value.RawValue), typeof(int));
							}
						}
						coscomParaControl_LegalizeParaControl(key1);
					}
					if (actionindex == 14)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						byte fileType = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// The file type byte goes straight to
								// coscomParaControl_FilePrepare with no range check here.
								fileType = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
						}
						coscomParaControl_FilePrepare(fileType);
					}
					if (actionindex == 15)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						uint Len = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// Len is an unsigned 32-bit length request, passed unchanged to
								// coscomParaControl_FileGet.
								Len = (uint)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui4), arg.Value.RawValue), typeof(uint));
							}
						}
						// Each out value is encoded in the nested block under a Level2Argument
						// built with the same index it is stored under in its Level1Argument, so
						// position 0 is State, 1 is Data and 2 is RemainingData.
						coscomParaControl_FileGet(Len, out byte State, out byte[] Data, out uint RemainingData);
						{
							var lvl2arg = new Level2Argument("", 0, State, new DataType(SimpleType.dt_ui1));
							outArgs.Add(new Level1Argument(0, lvl2arg.GetByteValue()));
							lvl2arg = new Level2Argument("", 1, Data, new DataType(SimpleType.dt_binbase64));
							outArgs.Add(new Level1Argument(1, lvl2arg.GetByteValue()));
							lvl2arg = new Level2Argument("", 2, RemainingData, new DataType(SimpleType.dt_ui4));
							outArgs.Add(new Level1Argument(2, lvl2arg.GetByteValue()));
						}
					}
					if (actionindex == 16) {
						if (inargs.Count != 2) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
                                                // flags travels as dt_ui4 and iserror as dt_boolean;
                                                // both default to zero and false if their indices
                                                // are absent.
                                                uint flags = 0;
                                                bool iserror = false;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								flags = (uint)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui4), arg.Value.RawValue), typeof(uint));
							}
							if (arg.Index == 1)
							{
								iserror = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
						}
                                                // success is the only output and goes back at index
                                                // 0 as a boolean.
                                                coscomParaControl_TryResetSystemErrors(flags, iserror, out bool success);
                                                {
                                                    var lvl2arg = new Level2Argument("", 0, success, new DataType(SimpleType.dt_boolean));
                                                    outArgs.Add(new Level1Argument(0, lvl2arg.GetByteValue()));
                                                }
					}
					if (actionindex == 17)
					{
						if (inargs.Count != 3)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						byte UpdateState = 0;
						// rawbyte starts as an empty array, so if no argument has Index 0 the
						// implementation receives zero bytes rather than null.
						byte[] rawbyte = new byte[0];
						byte UpdateFileType = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								rawbyte = (byte[])Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_binbase64), arg.Value.RawValue), typeof(byte[]));
							}
							if (arg.Index == 1)
							{
								UpdateState = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
							if (arg.Index == 2)
							{
								UpdateFileType = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
						}
						coscomParaControl_Update_TransferUpdateFile(rawbyte, UpdateState, UpdateFileType);
						// Runs only after the transfer call has returned without throwing. State 2
						// with file type 1 calls PersonalisationSettings.SetOwnerLogo(false),
						// state 2 with file type 3 calls SetOwnerScreenSaver(false), and any other
						// pair leaves personalisation untouched.
						if (UpdateState == 2 && UpdateFileType == 1)
						{
                            PersonalisationSettings.SetOwnerLogo(false);
						}
						if (UpdateState == 2 && UpdateFileType == 3)
						{
                            PersonalisationSettings.SetOwnerScreenSaver(false);
                            
                        }
					}
					if (actionindex == 18)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_Update_Start();
					}
					if (actionindex == 19)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						byte valueToReset = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// The byte selecting what to reset is passed as is; its meaning is
								// up to coscomParaControl_ResetValue.
								valueToReset = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
						}
						coscomParaControl_ResetValue(valueToReset);
					}
					if (actionindex == 20)
					{
						if (inargs.Count != 2)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
                                                bool oil = false;
                                                bool time = false;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// oil comes from argument index 0 and time from index 1, matching
								// the parameter order of coscomParaControl_ResetServiceIntervalls.
								oil = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
							if (arg.Index == 1)
							{
								time = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
						}
						coscomParaControl_ResetServiceIntervalls(oil, time);
					}
					if (actionindex == 21)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_Update_Abort();
					}
					if (actionindex == 22)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						string address = "";
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// The address string is forwarded unchanged to
								// coscomParaControl_ConnectDisconnectToBLESender.
								address = (string)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue), typeof(string));
							}
						}
						coscomParaControl_ConnectDisconnectToBLESender(address);
					}
					if (actionindex == 23) {
						if (inargs.Count != 1) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						// The true default only reaches coscomParaControl_Restart when the single
						// argument carries an index other than 0.
						bool restart = true;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								restart = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
						}
						coscomParaControl_Restart(restart);
					}
					if (actionindex == 24)
					{
                                                // The four totals are declared before the count
                                                // check and passed by ref, so each starts at 0, and
                                                // any total the implementation leaves alone is
                                                // reported as 0.
                                                uint drivenDistance = 0;
                                                uint elevatedTime = 0;
                                                uint runTime = 0;
                                                uint upTime = 0;
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
                                                coscomParaControl_GetTotalTimes(ref drivenDistance, ref elevatedTime, ref runTime, ref upTime);
                                                // Outputs are appended in index order 0 to 3, each
                                                // as dt_ui4, matching the parameter order of
                                                // coscomParaControl_GetTotalTimes.
                                                Level2Argument lvl2Arg = new Level2Argument("", 0, drivenDistance, new DataType(SimpleType.dt_ui4));
	        				outArgs.Add(new Level1Argument(0, lvl2Arg.GetByteValue()));
	        				lvl2Arg = new Level2Argument("", 1, elevatedTime, new DataType(SimpleType.dt_ui4));
	        				outArgs.Add(new Level1Argument(1, lvl2Arg.GetByteValue()));
	        				lvl2Arg = new Level2Argument("", 2, runTime, new DataType(SimpleType.dt_ui4));
	        				outArgs.Add(new Level1Argument(2, lvl2Arg.GetByteValue()));
	        				lvl2Arg = new Level2Argument("", 3, upTime, new DataType(SimpleType.dt_ui4));
	        				outArgs.Add(new Level1Argument(3, lvl2Arg.GetByteValue()));
					}
					if (actionindex == 25) {
						if (inargs.Count != 1) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						uint totalUpTime = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// Actions 25 to 28 each set one total from a single dt_ui4
								// argument, mirroring the four values action 24 reads.
								totalUpTime = (uint)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui4), arg.Value.RawValue), typeof(uint));
							}
						}
						coscomParaControl_SetTotalUpTime(totalUpTime);
					}
					if (actionindex == 26)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						uint totalRunTime = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								totalRunTime = (uint)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui4), arg.Value.RawValue), typeof(uint));
							}
						}
						coscomParaControl_SetTotalRunTime(totalRunTime);
					}
					if (actionindex == 27)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						uint totalDistance = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								totalDistance = (uint)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui4), arg.Value.RawValue), typeof(uint));
							}
						}
						coscomParaControl_SetTotalDistance(totalDistance);
					}
					if (actionindex == 28)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						uint totalElevatorTime = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// The elevation-time setter follows the same pattern; a missing
								// Index 0 sets the total to 0.
								totalElevatorTime = (uint)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui4), arg.Value.RawValue), typeof(uint));
							}
						}
						coscomParaControl_SetTotalElevationTime(totalElevatorTime);
					}
					if (actionindex == 29)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_StartElevationReference();
					}
					if (actionindex == 30)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_AbortElevationReference();
					}
					if (actionindex == 31)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_WakeUp();
					}
					if (actionindex == 32)
					{
						if (inargs.Count != 2)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						// No is decoded as an unsigned 16-bit value and widened to the uint
						// parameter, while Value is signed 32-bit. For example, No 3 and Value -5
						// arrive as 3u and -5.
						ushort No = 0;
						int Value = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								No = (ushort)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui2), arg.Value.RawValue), typeof(ushort));
							}
							if (arg.Index == 1)
							{
								Value = (int)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_i4), arg.Value.RawValue), typeof(int));
							}
						}
						coscomParaControl_SetHydraulicOption(No, Value);
					}
					if (actionindex == 33)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						string mode = "";
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								mode = (string)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue), typeof(string));
							}
						}
						// The converted profile string is the only output, stored at index 0.
						coscomParaControl_ConvertProfile(mode, out string profile);
						{
							var lvl2arg = new Level2Argument("", 0, profile, new DataType(SimpleType.dt_string));
							outArgs.Add(new Level1Argument(0, lvl2arg.GetByteValue()));
						}
					}
					if (actionindex == 34)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}

						bool isTerminal = false;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								isTerminal = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
						}
						// The challenge is returned as dt_i4 at index 0, so negative challenges
						// survive the encoding.
						coscomParaControl_GetChallenge(isTerminal, out int challenge);
						{
							var lvl2arg = new Level2Argument("", 0, challenge, new DataType(SimpleType.dt_i4));
							outArgs.Add(new Level1Argument(0, lvl2arg.GetByteValue()));
						}
					}
					if (actionindex == 35)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						string goalSetting = "";
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								goalSetting = (string)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue), typeof(string));
							}
						}
						coscomParaControl_SetRMGoal(goalSetting);
					}
					if (actionindex == 36)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						string param = "";
						string version = "";
						// Goes to the MSRInterface singleton instead of an abstract member. The
						// out value param is placed at output index 0 and the returned version at
						// index 1.
						version = MCU_VI.Logic.Control.MSRInterface.GetInstance.GetFirmwareVersion(out param);
						Level2Argument lvl2Arg = new Level2Argument("", 0, param, new DataType(SimpleType.dt_string));
                                                outArgs.Add(new Level1Argument(0, lvl2Arg.GetByteValue()));
                                                lvl2Arg = new Level2Argument("", 1, version, new DataType(SimpleType.dt_string));
                                                outArgs.Add(new Level1Argument(1, lvl2Arg.GetByteValue()));
					}
					if (actionindex == 37)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						string update = "";
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								update = (string)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue), typeof(string));
							}
						}
						// The update string is handed to coscomParaControl_StartUpdateFI without
						// decoding beyond dt_string.
						coscomParaControl_StartUpdateFI(update);
					}
					if (actionindex == 38)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_SetManufacturer();
					}
					if (actionindex == 39)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_ResetManufacturer();
					}
					if (actionindex == 40)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_IncreaseAcceleration();
					}
					if (actionindex == 41) {
						if (inargs.Count != 1) {
							throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
						}
						byte state = 0;
						// state and rawbyte are replaced by the out values of
						// coscomParaControl_GetFile, which C# requires the implementation to
						// assign.
						byte[] rawbyte = new byte[0];
						byte fileEnum = 0;
						foreach (Level1Argument arg in inargs)
						{
                            if (arg.Index == 0)
                            {
                                fileEnum = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
                            }
                        }
						coscomParaControl_GetFile(fileEnum, out rawbyte, out state);
                        {
                            // Only indices 1 and 2 are filled: the data as dt_binbase64 at 1 and
                            // the state as dt_ui1 at 2; nothing is written at index 0.
                            var lvl2arg = new Level2Argument("", 1, rawbyte, new DataType(SimpleType.dt_binbase64));
                            outArgs.Add(new Level1Argument(1, lvl2arg.GetByteValue()));
                            lvl2arg = new Level2Argument("", 2, state, new DataType(SimpleType.dt_ui1));
                            outArgs.Add(new Level1Argument(2, lvl2arg.GetByteValue()));
						}
					}
					if (actionindex == 42)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						// The records string is returned as the only output at index 0.
						coscomParaControl_GetAllRecords(out string records);
						Level2Argument lvl2Arg = new Level2Argument("", 0, records, new DataType(SimpleType.dt_string));
                                                outArgs.Add(new Level1Argument(0, lvl2Arg.GetByteValue()));
					}
					if (actionindex == 43)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						bool ready = true;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// coscomParaControl_ParaControlReady receives this flag;
								// ParaControlReadyChanged is raised only if something calls
								// FireParaControlReadyChanged.
								ready = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
						}
						coscomParaControl_ParaControlReady(ready);
					}
					if (actionindex == 44)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_ElevationUp();
					}
					if (actionindex == 45)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_ElevationDown();
					}
					if (actionindex == 46)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						// Error logs come back as one string at output index 0.
						coscomParaControl_GetErrorLogs(out string logs);
						Level2Argument lvl2Arg = new Level2Argument("", 0, logs, new DataType(SimpleType.dt_string));
                                                outArgs.Add(new Level1Argument(0, lvl2Arg.GetByteValue()));
					}
					if (actionindex == 47)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						bool activatePassThrough = true;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// Switches pass-through on or off; the true default applies only
								// when the single argument lacks Index 0.
								activatePassThrough = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
						}
						coscomParaControl_SetFiPassThrough(activatePassThrough);
					}
					if (actionindex == 48)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(123, "invalid parameter count"));
						}
						byte[] FiDataIn = new byte[0];
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// The input bytes are decoded from dt_binbase64 and start as an
								// empty array if no argument has Index 0.
								FiDataIn = (byte[])Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_binbase64), arg.Value.RawValue), typeof(byte[]));
							}
						}
						byte [] FiDataOut = new byte[0];
						coscomParaControl_SendAndReceiveFiData(FiDataIn, ref FiDataOut);
						{
							var lvl2arg = new Level2Argument("", 0, FiDataOut, new DataType(SimpleType.dt_binbase64));
							outArgs.Add(new Level1Argument(0, lvl2arg.GetByteValue()));
						}
					}
					if (actionindex == 49)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						string newRFID = "";
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								newRFID = (string)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue), typeof(string));
							}
						}
						coscomParaControl_RFIDChanged(newRFID);
					}
					if (actionindex == 50)
					{
						if (inargs.Count != 2)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						bool increase = false;
						// accel is decoded as a double. The starting value of 0.1 survives only if
						// neither argument carries Index 1.
						double accel = 0.1;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								increase = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
							if (arg.Index == 1)
							{
								accel = (double)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), arg.Value.RawValue), typeof(double));
							}
						}
						coscomParaControl_ChangeSpeed(increase, accel);
					}
					if (actionindex == 51)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						bool profileIsRunning = false;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								profileIsRunning = (bool)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), arg.Value.RawValue), typeof(bool));
							}
						}
                                                SetPerturbationRunState(profileIsRunning, out bool ok);
                                                {
                                                    // ok is whatever
                                                    // coscomParaControl_SetPerturbationRunState leaves
                                                    // in its out parameter, returned as dt_boolean.
                                                    var lvl2arg = new Level2Argument("", 0, ok, new DataType(SimpleType.dt_boolean));
                                                    outArgs.Add(new Level1Argument(0, lvl2arg.GetByteValue()));
                                                }
					}
					if (actionindex == 52)
					{
                                                if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
                                                // Reads the software version from the
                                                // Basic_SoftwareVersion_001 option and casts the
                                                // returned object to OptionString. Any other option
                                                // type throws InvalidCastException, which surfaces
                                                // as error 0x6f.
                                                var SWVersion = new Level2Argument("version", 0, ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001, typeof(OptionString))).Value, new DataType(SimpleType.dt_string));
	        				outArgs.Add(new Level1Argument(0, SWVersion.GetByteValue()));
					}
					if (actionindex == 53)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_EndLegalization();
					}
					if (actionindex == 54)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						coscomParaControl_InitBleDisconnect();
					}
					if (actionindex == 55)
					{
						if (inargs.Count != 3)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						uint time = 0;
						byte scale = 0;
						byte value = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// Three arguments: time as dt_ui4 at index 0, scale at index 1 and
								// value at index 2, both dt_ui1.
								time = (uint)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui4), arg.Value.RawValue), typeof(uint));
							}
							if (arg.Index == 1)
							{
								scale = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
							if (arg.Index == 2)
							{
								value = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
							}
						}
						coscomParaControl_AddRatingScaleValue(time, scale, value);
					}
					if (actionindex == 56)
					{
                                                if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
                                                // The HBS firmware version string is returned under
                                                // the argument name "version" at output index 0.
                                                var SWVersion = new Level2Argument("version", 0, HBS_GetFirmwareVersion(), new DataType(SimpleType.dt_string));
	        				outArgs.Add(new Level1Argument(0, SWVersion.GetByteValue()));

					}
					if (actionindex == 57)
					{
                                                byte currentMode;
                                                ushort param;
                                                if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
                                                // Both values come from out parameters: currentMode
                                                // as dt_ui1 at index 0 and param as dt_ui2 at index
                                                // 1.
                                                HBS_GetCurrentHBSMode(out currentMode, out param);
                                                var l2arg = new Level2Argument("currentMode", 0, currentMode, new DataType(SimpleType.dt_ui1));
	        				outArgs.Add(new Level1Argument(0, l2arg.GetByteValue()));
                                                l2arg = new Level2Argument("param", 1, param, new DataType(SimpleType.dt_ui2));
	        				outArgs.Add(new Level1Argument(1, l2arg.GetByteValue()));

					}
					if (actionindex == 58)
					{
						if (inargs.Count != 0)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						HBS_UpdateInit();
					}
					if (actionindex == 59)
					{
						if (inargs.Count != 1)
						{
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						byte[] update = new byte[0];
						foreach (Level1Argument arg in inargs)
						{
                            if (arg.Index == 0)
                            {
                                // The update chunk is decoded from dt_binbase64; actions 58, 59
                                // and 61 call HBS_UpdateInit, HBS_UpdateData and HBS_UpdateEnd,
                                // each as a separate message.
                                update = (byte[])Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_binbase64), arg.Value.RawValue), typeof(byte[]));
                            }
                        }
						HBS_UpdateData(update);
					}
					if (actionindex == 60) {
						if (inargs.Count != 0) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						HBS_Reset();
					}
					if (actionindex == 61) {
						if (inargs.Count != 0) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						HBS_UpdateEnd();
					}
					if (actionindex == 62) {
						if (inargs.Count != 0) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						HBS_DecPower();
					}
					if (actionindex == 63) {
						if (inargs.Count != 0) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						HBS_HoldLoad();
					}
					if (actionindex == 64) {
						if (inargs.Count != 0) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						HBS_IncPower();
					}
					if (actionindex == 65) {
						if (inargs.Count != 1) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
                                                double target = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// Target power arrives as dt_r8 and is passed as a double without
								// range checks.
								target = (double)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), arg.Value.RawValue), typeof(double));
							}
						}
						HBS_SetPower(target);
					}
					if (actionindex == 66) {
						if (inargs.Count != 1) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
                                                double torque = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// Torque follows the same double decoding as power, with 0 as the
								// default.
								torque = (double)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_r8), arg.Value.RawValue), typeof(double));
							}
						}
						HBS_SetTorque(torque);
					}
					if (actionindex == 67)
					{
						if (inargs.Count != 1) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
                                                int rev = 0;
						foreach (Level1Argument arg in inargs)
						{
							if (arg.Index == 0)
							{
								// rev travels as a signed 16-bit value and widens to int, so it
								// spans -32768 to 32767 even though HBS_SetRev accepts any int.
								rev = (short)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_i2), arg.Value.RawValue), typeof(short));
							}
						}
						HBS_SetRev(rev);
                    }
                    if (actionindex == 68) {
						if (inargs.Count != 0) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						HBS_IncTorque();
                    }
                    if (actionindex == 69) {
						if (inargs.Count != 0) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						HBS_DecTorque();
                    }
                    if (actionindex == 70) {
						if (inargs.Count != 0) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						HBS_IncRPM();
                    }
                    if (actionindex == 71) {
						if (inargs.Count != 0) {
							throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
						}
						HBS_DecRPM();
                    }
                    if (actionindex == 72)
                    {
                        if (inargs.Count != 1) {
                            throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
                        }
                        byte gear = 0;
                        foreach (Level1Argument arg in inargs)
                        {
                            if (arg.Index == 0)
                            {
                                // The gear is a single byte, 0 to 255, passed to HBS_SetGear
                                // unchanged.
                                gear = (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
                            }
                        }
                        HBS_SetGear(gear);
                    }
                    if (actionindex == 73)
			        {
                        if (inargs.Count != 1) {
                            throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
                        }
                        byte parameterToGet = 0;
                        uint parameterValue = 0;
                        foreach (Level1Argument arg in inargs){
                            if (arg.Index == 0){
                                // The selector byte picks which total
                                // coscomParaControl_GetOneTotalTime returns; parameterValue starts
                                // at 0.
                                parameterToGet =  (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
                            }
                        }
                        coscomParaControl_GetOneTotalTime(parameterToGet, ref parameterValue);
                        {
                            Level2Argument lvl2Arg = new Level2Argument("parameterValue", 0, parameterValue, new DataType(SimpleType.dt_ui4));
                            outArgs.Add(new Level1Argument(0, lvl2Arg.GetByteValue()));
                        }
                    }
                    if (actionindex == 74)
			        {
                        if (inargs.Count != 1) {
                            throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
                        }
                        string profile = "";
                        bool success = false;
                        foreach (Level1Argument arg in inargs){
                            if (arg.Index == 0){
                                // The profile text goes to coscomParaControl_AddUserProfile, whose
                                // ref success flag is then returned under the name "success".
                                profile =  (string)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), arg.Value.RawValue), typeof(string));
                            }
                        }
                        coscomParaControl_AddUserProfile(profile, ref success);
                        {
                            Level2Argument lvl2Arg = new Level2Argument("success", 0, success, new DataType(SimpleType.dt_boolean));
                            outArgs.Add(new Level1Argument(0, lvl2Arg.GetByteValue()));
                        }
                    }
                    if (actionindex == 75)
			        {
                        if (inargs.Count != 0) {
                            throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
                        }
                        string profile = "";
                        // The profile starts as an empty string, so an implementation that leaves
                        // it unset returns empty text.
                        coscomParaControl_GetUserProfile(ref profile);
                        {
                            Level2Argument lvl2Arg = new Level2Argument("profile", 0, profile, new DataType(SimpleType.dt_string));
                            outArgs.Add(new Level1Argument(0, lvl2Arg.GetByteValue()));
                        }
                    }
                    if (actionindex == 76)
			        {
                        if (inargs.Count != 1) {
                            throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
                        }
                        uint ID = 0;
                        foreach (Level1Argument arg in inargs){
                            if (arg.Index == 0){
                                // The profile ID is an unsigned 32-bit value; an ID of 0 is used
                                // when the argument lacks Index 0.
                                ID =  (uint)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui4), arg.Value.RawValue), typeof(uint));
                            }
                        }
                        coscomParaControl_DeleteUserProfile(ID);
                    }
                    if (actionindex == 77)
			        {
                        if (inargs.Count != 2) {
                            throw new XDOPDeviceException(new XDOPErrorCode(0x7b, "invalid parameter count"));
                        }
                        byte setting = 0;
                        byte valueToSet = 0;
                        foreach (Level1Argument arg in inargs){
                            if (arg.Index == 0){
                                // setting comes from index 0 and valueToSet from index 1, both as
                                // bytes, and they are passed in that order to SetPositionControl.
                                setting =  (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
                            }
                            if (arg.Index == 1){
                                valueToSet =  (byte)Convert.ChangeType(DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), arg.Value.RawValue), typeof(byte));
                            }
                        }
                        SetPositionControl(setting, valueToSet);
                    }
                }
			}
			catch (XDOPDeviceException)
			{
				// Rethrown as is, so that specific codes such as 0x7b reach the caller unchanged
				// instead of being folded into the generic one.
				throw;
			}
			catch (Exception exc)
			{
				// The message and stack trace are logged at ShortTerm level; the client only sees
				// code 0x6f with an empty description.
				Logger.Instance.Log(Logger.LogLevel.ShortTerm, "error process action: " + exc.Message + exc.StackTrace);

				throw new XDOPDeviceException(new XDOPErrorCode(0x6f, ""));

			}
		}

		/// <summary>
		/// Fixed en-US culture passed to ValueToString when ProcessQueryMessage formats a reply, so
		/// the text follows en-US conventions such as a period decimal separator rather than the
		/// machine's regional settings.
		/// </summary>
		private CultureInfo ifo = new CultureInfo("en-us");

		/// <summary>
		/// Applies client writes. Unlike the other two dispatchers it ignores serviceindex, and
		/// indices without a branch are dropped silently. Every branch swallows its own exceptions,
		/// so a malformed value produces no error for the client.
		/// </summary>
		public void ProcessUpdateVariableMessage(int varIndex, int serviceindex, XDOPValue newValue)
		{
			if(varIndex == 2)
			{ 
			// The options import runs on a thread-pool task, so this method returns before the
			// import, save and notification happen, and failures inside the task are discarded.
			Task.Run(() =>
			{
				try
				{
						    bool affectsOutsideDbOptions;
						    // The order is ImportOptions, then Save(false), then
						    // FireOptionsChangedFromPC6 with the flag the import reported, so
						    // listeners are notified only after the save call has returned.
						    OptionsManagement.GetInstance.ImportOptions((string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), newValue.RawValue), true, true, false, false, false, false, out affectsOutsideDbOptions);
						    OptionsManagement.GetInstance.Save(false);
						    OptionsManagement.GetInstance.FireOptionsChangedFromPC6(affectsOutsideDbOptions);

				}
				catch (Exception)
				{

				}
			});
			}
			if(varIndex == 10)
			{ 
                        // The heart-rate source is also set on a background task. The lambda is
                        // marked async but awaits nothing, so its body runs synchronously on the
                        // pool thread.
                        Task.Run(async () => {
				try
				{
					HeartRateManager.Instance.SetSourceAsString((string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), newValue.RawValue));
				}
				catch (Exception)
				{

				}
			});
			}
			if(varIndex == 18)
			{ 
			try
			{
				// Applied synchronously in three steps: the implementation first, then the local
				// SummaryTimeoutRunningChanged event, then a push of the same value to clients. If
				// the cast or the setter throws, neither the event nor the push happens.
				bool summaryTimeoutRunning = (bool)DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), newValue.RawValue);
                coscomParaControl_Set_SummaryTimeoutRunning(summaryTimeoutRunning);
				SummaryTimeoutRunningChanged?.Invoke(this, new SummaryTimeoutRunningEventArgs(summaryTimeoutRunning));
				Update_coscomParaControl_SummaryTimeoutRunning(summaryTimeoutRunning);
			}
			catch (Exception)
				{
					
				}
			}
			if(varIndex == 21)
			{ 
			try
			{
					// The lock state is applied and echoed on index 21, but no local event is
					// raised for it.
					bool deviceLocked = (bool)DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), newValue.RawValue);
                    coscomParaControl_Set_DeviceLocked(deviceLocked);
					Update_coscomParaControl_DeviceLocked(deviceLocked);
			}
			catch (Exception)
				{
					
				}
			}
			if(varIndex == 23)
			{ 
			try
			{
					// Quick-stop text written to index 23 is passed on without any echo or event.
					string quickstops = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), newValue.RawValue);
					coscomParaControl_Set_QuickStops(quickstops);
			}
			catch (Exception)
				{
					
				}
			}
			if(varIndex == 27)
			{ 
			try
			{
					// The state byte is forwarded without an echo; pushes for index 27 come from
					// Update_coscomParaControl_PerturbationState instead.
					byte state = (byte)DataType.ValueFromByteArray(new DataType(SimpleType.dt_ui1), newValue.RawValue);
                    coscomParaControl_Set_PerturbationState(state);
			}
			catch (Exception)
				{
					
				}
			}
			if(varIndex == 35)
			{ 
			try
			{
					// Position control settings written on index 35 are forwarded without an echo.
					string setting = (string)DataType.ValueFromByteArray(new DataType(SimpleType.dt_string), newValue.RawValue);
					coscomParaControl_Set_PositionControlSetting(setting);
			}
			catch (Exception)
				{
					
				}
			}
			if(varIndex == 47)
			{ 
			try
			{
					// HR search writes on index 47 go only to the abstract setter.
					bool active = (bool)DataType.ValueFromByteArray(new DataType(SimpleType.dt_boolean), newValue.RawValue);
					coscomParaControl_Set_HRSearchActive(active);
			}
			catch (Exception)
				{
					
				}
			}
		}
		/// <summary>
		/// Answers reads for service 50 by index. Each branch starts from a default local, lets the
		/// getter fill it by ref, wraps it in a Level2Argument of the variable's type and stores
		/// its en-US text in result. For another service, result is left unchanged.
		/// </summary>
		public void ProcessQueryMessage(int varIndex, int serviceindex, ref string result)
		{
			if(serviceindex == 50)
			{
			if(varIndex == 0)
			{
				string WorkoutInfo = "";
				coscomParaControl__Get_WorkoutInfo(ref WorkoutInfo);
				Level2Argument l2arg = new Level2Argument("", 0, WorkoutInfo, new DataType(SimpleType.dt_string));
				// The Level2Argument name is empty in every branch; only the value's text form is
				// returned in result.
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 2)
			{
				string options = "";
				coscomParaControl_Get_Options(ref options);
				Level2Argument l2arg = new Level2Argument("", 2, options, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 4)
			{
				string errors = "";
				coscomParaControl_Get_Errors(ref errors);
				Level2Argument l2arg = new Level2Argument("", 4, errors, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 6)
			{
				string eAndQuickStops = "";
				coscomParaControl_Get_EAndQuickStops(ref eAndQuickStops);
				Level2Argument l2arg = new Level2Argument("", 6, eAndQuickStops, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 7)
			{
				string sender = "";
				coscomParaControl_Get_HeartRateSenders(ref sender);
				Level2Argument l2arg = new Level2Argument("", 7, sender, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 8)
			{
				bool available = false;
				coscomParaControl_Get_HeartRateAvailable(ref available);
				Level2Argument l2arg = new Level2Argument("", 8, available, new DataType(SimpleType.dt_boolean));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 9)
			{
				string newHR = "";
				coscomParaControl_Get_NewHeartRateValue(ref newHR);
				Level2Argument l2arg = new Level2Argument("", 9, newHR, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 10)
			{
				string address = "";
				coscomParaControl_Get_CurrentHRSenderAddress(ref address);
				Level2Argument l2arg = new Level2Argument("", 10, address, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 11)
			{
				string state = "";
				coscomParaControl_Get_CurrentDriveState(ref state);
				Level2Argument l2arg = new Level2Argument("", 11, state, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if (varIndex == 12)
			{
				string state = "";
				coscomParaControl_Get_CurrentElevationState(ref state);
				Level2Argument l2arg = new Level2Argument("", 12, state, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 13)
			{
				byte state = 0;
				coscomParaControl_Get_ElevationSystemState(ref state);
				Level2Argument l2arg = new Level2Argument("", 13, state, new DataType(SimpleType.dt_ui1));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 14)
			{
				byte state = 0;
				coscomParaControl_Get_PowerState(ref state);
				Level2Argument l2arg = new Level2Argument("", 14, state, new DataType(SimpleType.dt_ui1));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 18)
			{
				// The summary-timeout flag is the one default that starts as true, so a getter
				// that leaves it untouched reports running.
				bool isRunning = true;
				coscomParaControl_Get_SummaryTimeoutRunning(ref isRunning);
				Level2Argument l2arg = new Level2Argument("", 18, isRunning, new DataType(SimpleType.dt_boolean));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 20)
			{
				string options = "";
				coscomParaControl_Get_FactoryOptions(ref options);
				Level2Argument l2arg = new Level2Argument("", 20, options, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 21)
			{
				bool locked = false;
				coscomParaControl_Get_DeviceLocked(ref locked);
				Level2Argument l2arg = new Level2Argument("", 21, locked, new DataType(SimpleType.dt_boolean));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 22)
			{
				string result1 = "";
				// The UKK result comes from the internal getter; the local is named result1
				// because result is already the ref parameter.
				coscomParaControl_Get_UKKResult(ref result1);
				Level2Argument l2arg = new Level2Argument("", 22, result1, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 24)
			{
				byte state = 0;
				coscomParaControl_Get_FiState(ref state);
				Level2Argument l2arg = new Level2Argument("", 24, state, new DataType(SimpleType.dt_ui1));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 26)
			{
				string pdfCreated = "";
				coscomParaControl_Get_PDFCreated(ref pdfCreated);
				Level2Argument l2arg = new Level2Argument("", 26, pdfCreated, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 27)
			{
				byte state = 0;
				coscomParaControl_Get_PerturbationState(ref state);
				Level2Argument l2arg = new Level2Argument("", 27, state, new DataType(SimpleType.dt_ui1));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 28)
			{
				bool available = false;
				coscomParaControl_Get_NFCAvailable(ref available);
				Level2Argument l2arg = new Level2Argument("", 28, available, new DataType(SimpleType.dt_boolean));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 29)
			{
				string rfid = "";
				coscomParaControl_Get_CurrentRFID(ref rfid);
				Level2Argument l2arg = new Level2Argument("", 29, rfid, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 30)
			{
				double speed = 0;
				coscomParaControl_Get_MeasuredSpeed1(ref speed);
				// Example: a getter that sets speed to 2.75 yields the en-US text for 2.75 rather
				// than a form with a decimal comma.
				Level2Argument l2arg = new Level2Argument("", 30, speed, new DataType(SimpleType.dt_r8));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 31)
			{
				uint brake = 0;
				coscomParaControl_Get_MotorBrake(ref brake);
				// The brake value is formatted from a uint, so it can exceed the range of a signed
				// 32-bit integer.
				Level2Argument l2arg = new Level2Argument("", 31, brake, new DataType(SimpleType.dt_ui4));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 32)
			{
				double speed = 0;
				coscomParaControl_Get_DisplayMeasuredSpeed(ref speed);
				Level2Argument l2arg = new Level2Argument("", 32, speed, new DataType(SimpleType.dt_r8));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 34)
			{
				double position = 0;
				coscomParaControl_Get_PositionControlPosition(ref position);
				Level2Argument l2arg = new Level2Argument("", 34, position, new DataType(SimpleType.dt_r8));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 35)
			{
				string setting = "";
				coscomParaControl_Get_PositionControlSetting(ref setting);
				Level2Argument l2arg = new Level2Argument("", 35, setting, new DataType(SimpleType.dt_string));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 36)
			{
				bool incompatible = false;
				coscomParaControl_Get_HBS_IncompatibleHBSVersion(ref incompatible);
				Level2Argument l2arg = new Level2Argument("", 36, incompatible, new DataType(SimpleType.dt_boolean));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 37)
			{
				byte mode = 0;
				coscomParaControl_Get_HBS_CurrentControlMode(ref mode);
				Level2Argument l2arg = new Level2Argument("", 37, mode, new DataType(SimpleType.dt_ui1));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 38)
			{
				double power = 0;
				coscomParaControl_Get_HBS_ActualPower(ref power);
				Level2Argument l2arg = new Level2Argument("", 38, power, new DataType(SimpleType.dt_r8));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 39)
			{
				ushort rpm = 0;
				coscomParaControl_Get_HBS_ActualRPM(ref rpm);
				// RPM values are formatted from a ushort, so they are never negative.
				Level2Argument l2arg = new Level2Argument("", 39, rpm, new DataType(SimpleType.dt_ui2));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 40)
			{
				double torque = 0;
				coscomParaControl_Get_HBS_ActualTorque(ref torque);
				Level2Argument l2arg = new Level2Argument("", 40, torque, new DataType(SimpleType.dt_r8));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 41)
			{
				double power = 0;
				coscomParaControl_Get_HBS_TargetPower(ref power);
				Level2Argument l2arg = new Level2Argument("", 41, power, new DataType(SimpleType.dt_r8));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 42)
			{
				ushort rpm = 0;
				coscomParaControl_Get_HBS_TargetRPM(ref rpm);
				Level2Argument l2arg = new Level2Argument("", 42, rpm, new DataType(SimpleType.dt_ui2));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 43)
			{
				double torque = 0;
				coscomParaControl_Get_HBS_TargetTorque(ref torque);
				Level2Argument l2arg = new Level2Argument("", 43, torque, new DataType(SimpleType.dt_r8));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if (varIndex == 45)
			{
				byte state = 0;
				coscomParaControl_Get_ElevatorState(ref state);
				Level2Argument l2arg = new Level2Argument("", 45, state, new DataType(SimpleType.dt_ui1));
				result = l2arg.ValueToString(ifo);
				return;
			}
			if(varIndex == 47)
			{
				bool active = false;
				coscomParaControl_Get_HRSearchActive(ref active);
				Level2Argument l2arg = new Level2Argument("", 46, active, new DataType(SimpleType.dt_boolean));
				result = l2arg.ValueToString(ifo);
				return;
			}
				// Reached only for service 50 when no branch above has returned, for example for
				// indices 1, 3, 5, 15, 16, 17, 19, 23, 25, 33, 44 or 46. The exception is not
				// caught here and goes to the caller.
				throw new XDOPDeviceException(new XDOPErrorCode(123, "index not suitable for get"));
			}
		}
		/// <summary>
		/// Carries one outgoing variable update. Every Update_ method fills it with ServiceIndex
		/// 50, Deviceindex 0, Force true and ReseteventIndex false, and a list holding a single
		/// UpdatedVariable.
		/// </summary>
		public class EventMessageEventArgs : EventArgs
		{
			public int ServiceIndex;
			public int Deviceindex;
			/// <summary>
			/// The constructor stores the list reference without copying it, so a subscriber that
			/// keeps it would see later changes to that instance; each Update_ method creates a
			/// fresh list.
			/// </summary>
			public List<UpdatedVariable> UpdatedVariables;
			public bool Force;
			public bool ReseteventIndex;

			public EventMessageEventArgs(int serviceIndex, int deviceindex, List<UpdatedVariable> updatedVariables, bool force, bool reseteventIndex)
			{
				ServiceIndex = serviceIndex;
				Deviceindex = deviceindex;
				UpdatedVariables = updatedVariables;
				Force = force;
				ReseteventIndex = reseteventIndex;
			}
		}

		/// <summary>
		/// Payload for ParaControlReadyChanged, holding only the readiness flag given to
		/// FireParaControlReadyChanged.
		/// </summary>
		public class ParaControlReadyEventArgs : EventArgs
		{
			public bool IsReady;

			public ParaControlReadyEventArgs(bool isReady)
			{
				IsReady = isReady;
			}
		}
		/// <summary>
		/// Signature that SendEvent handlers must match; the Update_ methods pass the device
		/// instance as sender.
		/// </summary>
		public delegate void SendEventMessageToClientDelegate(object sender, EventMessageEventArgs e);
	}
}
