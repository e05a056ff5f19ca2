/*
 * Serves the remote ParaControl protocol for the device. Incoming calls read machine, heart-rate,
 * bicycle, position-control and option state or issue commands, and most of them first pass
 * CheckIsLegalized. That check needs a challenge from coscomParaControl_GetChallenge, a matching
 * key for coscomParaControl_LegalizeParaControl, and permission from ProtocolManagement for ID.
 * The constructor subscribes to events of many singletons and forwards each change to a matching
 * Update_coscomParaControl_ method. Files move in chunks through per-instance cursors:
 * FilePrepare/FileGet and GetFile send data out, while TransferUpdateFile collects incoming chunks
 * and writes them on the last one. A thread started by StartService sends workout info roughly
 * three times a second until Abort is set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using XDOP.Core;
using XDOP.Core.Exception;
using System.Threading;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Update;
using System.Xml.Serialization;
using MCU_VI.Logic.HeartRate;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.Service.Hydraulic;
using MCU_VI.Logic.Control.Treadmill.PositionControl;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Screens.Summary;
using MCU_VI.Logic.Tests;
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.Communication.Protocols.TrainingsServer;
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.GUI;
using MCU_VI.Logic.Communication.Protocols.Remote;
using MCU_VI.Logic.Control.Basic;


namespace MCU_VI.Logic.Communication.Protocols.Remote
{
    /// <summary>
    /// Holds per-client state between calls: the challenge, the legalization level, the file read
    /// cursors, the incoming file buffer and the handle of the workout info thread.
    /// </summary>
    public class coscomParaControl_Service_DeviceImplementation : coscomParaControl_Service_IDevice
    {
        /// <summary>
        /// NotLegalized makes every call guarded by CheckAuthorized or CheckIsLegalized throw. The
        /// other two values record whether the accepted challenge was requested for a terminal;
        /// coscomParaControl_LegalizeParaControl sets them.
        /// </summary>
        public enum LegalizedState
        {
            NotLegalized,
            ParaControlWindowMode,
            ParaControlRemoteTerminal
        }

        /// <summary>
        /// Attaches this instance to every event source it reports on. The handlers attached here
        /// are not removed in this class, except the machine-interface handlers that
        /// MSRInterface_ActiveInstanceChanged moves between instances.
        /// </summary>
        public coscomParaControl_Service_DeviceImplementation()
        {
            RatingScale.Instance.PointAdded += Instance_PointAdded;
            // Subscribes to instance changes before the initial call below, so that later swaps of
            // the machine interface move the handlers along.
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // Calls the swap handler once with the current instance as both old and new. Removing
            // an event handler that was never added has no effect, so this attaches the
            // machine-interface handlers exactly once.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));
            // Starts with all seven quick-stop and emergency-stop values false until
            // coscomParaControl_Set_QuickStops parses a client string into them.
            PC6QuickStopAndEStoppValues = new QuickStopsAndEStop(false, false, false, false, false, false, false);
            LogicCountdown.CountdownChanged += LogicCountdown_CountdownChanged;
            WorkoutRecording.GetInstance.NewWorkoutRecord += GetInstance_NewWorkoutRecord;
            OptionsManagement.GetInstance.OptionsSaved += GetInstance_OptionsSaved;
            OptionsManagement.GetInstance.Shutdown += GetInstance_Shutdown;
            ErrorManagement.GetInstance.CurrentErrorsChanged += GetInstance_CurrentErrorsChanged;
            ErrorManagement.GetInstance.CurrentServiceNotesChanged += GetInstance_CurrentErrorsChanged;
            Update.Instance.UpdateProgress += Update_UpdateProgress;
            HeartRateManager.Instance.CurrentSenderChanged += Instance_CurrentSenderChanged;
            HeartRateManager.Instance.DevicesChanged += Instance_DevicesChanged;
            HeartRateManager.Instance.HeartRateAvailibilityChanged += Instance_HeartRateAvailibilityChanged;
            HeartRateManager.Instance.HeartRateChanged += Instance_HeartRateChanged;
            HeartRateManager.Instance.DoScanChanged += Instance_DoScanChanged;
            ChangeableDisplay.ParameterOrGoalChanged += ChangeableDisplay_ParameterOrGoalChanged;
            GuiHelper.AppIsClosing += Current_Exit;
            // UseHydraulic is checked only once, at construction. If hydraulics are enabled later,
            // no handler is attached.
            if (OptionsManagement.GetInstance.UseHydraulic)
            {
                HydraulicCommunication.Instance.HydraulicValuesChanged += Instance_HydraulicValuesChanged;
            }
            Summary.Instance.SummaryTimeoutDisabledChanged += Instance_SummaryTimeoutDisabledChanged;
            ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;
            Service.DisplayOptionsManagement.GetInstance.CurrentUserData.Changed += CurrentUserData_Changed;
            Test_UKK.GetInstance.TestChanged += GetInstance_TestChanged;
            OptionsManagement.GetInstance.ManufacturerOptionsChanged += GetInstance_ManufacturerOptionsChanged;
            GuiState.TheInstance.GuiStateChanged += TheInstance_GuiStateChanged;
            // All five personalisation events share one handler, which sends the same options
            // value whichever of them fired.
            PersonalisationSettings.ClearLogo += PersonalisationSettings_Changed;
            PersonalisationSettings.Clearsreensaver += PersonalisationSettings_Changed;
            PersonalisationSettings.LogoChanged += PersonalisationSettings_Changed;
            PersonalisationSettings.ScreensaverChanged += PersonalisationSettings_Changed;
            PersonalisationSettings.ReportSettingsChanged += PersonalisationSettings_Changed;
            Sounds.Instance.BeepChanged += Instance_BeepChanged;
            Service.Print.Instance.PDFCreatedChanged += Instance_PDFCreatedChanged;
            Service.Print.Instance.PrintProgress += Instance_PrintProgress;
            Perturbation.Instance.PerturbationStateChanged += Instance_PerturbationStateChanged;
            Perturbation.Instance.HighAccelerationStateChanged += Instance_HighAccelerationStateChanged;
            ProfileManagement.Instance.UserProfileAdded += Instance_UserProfileAdded;
            TrainingsServerManagement.GetInstance.LoggInChanged += GetInstance_LoggInChanged;
            NFC.NFC.Instance.IsOpenChanged += Instance_IsOpenChanged;
            PositionControl.Instance.PositionChanged += Instance_PositionChanged;
            // Most position-control events share Instance_PositionSettingsChanged, which sends the
            // full settings text. Only PositionChanged, UpdateCoscom and InitWarningDoneChanged
            // have handlers of their own.
            PositionControl.Instance.SprintChanged += Instance_PositionSettingsChanged;
            PositionControl.Instance.ModeChanged += Instance_PositionSettingsChanged;
            PositionControl.Instance.OffsetOrBaseSpeedChanged += Instance_PositionSettingsChanged;
            PositionControl.Instance.UpdateCoscom += Instance_UpdateCoscom;
            PositionControl.Instance.FixedSettingsChanged += Instance_PositionSettingsChanged;
            PositionControl.Instance.StateChanged += Instance_PositionSettingsChanged;
            PositionControl.Instance.SprintAllowedChanged += Instance_PositionSettingsChanged;
            PositionControl.Instance.MaxLen_CMChanged += Instance_PositionSettingsChanged;
            PositionControl.Instance.InitWarningDoneChanged += Instance_InitWarningDoneChanged;
            // The bicycle handlers are attached only when the device is a bicycle ergometer at
            // construction time.
            if (OptionsManagement.IsBicycleErgometer)
            {
                HBSInterface.Instance.ActualPowerChanged += Instance_ActualPowerChanged;
                HBSInterface.Instance.TargetPowerChanged += Instance_TargetPowerChanged;
                HBSInterface.Instance.ActualRPMChanged += Instance_ActualRPMChanged;
                HBSInterface.Instance.ActualTorqueChanged += Instance_ActualTorqueChanged;
                HBSInterface.Instance.TargetRPMChanged += Instance_TargetRPMChanged;
                HBSInterface.Instance.TargetTorqueChanged += Instance_TargetTorqueChanged;
            }
        }

        /// <summary>
        /// Legalizes the instance of this service so that it can be used.
        /// </summary>
        /// <param name="key1">The key to use</param>
        public override void coscomParaControl_LegalizeParaControl(int key1)
        {
            // Builds the expected key from the serial number, the stored challenge and a mode
            // constant; it must equal key1 exactly. A mismatch throws and leaves IsLegalized
            // unchanged.
            int kalc = 0;
            char[] sn = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value.ToCharArray();

            // Adds each character's UTF-16 code, so serial "AB" contributes 65 + 66 = 131. Order
            // does not matter: any reordering of the same characters gives the same sum.
            foreach(char c in sn)
            {
                kalc += c;
            }

            // A terminal challenge adds only a third of the challenge, and integer division
            // truncates toward zero: 300 adds 100, -7 adds -2. The sums wrap on overflow unless
            // overflow checking is enabled for the build.
            if (CurrentChallengeIsTerminal)
            {
                kalc += 2585324;
                kalc += CurrentChallenge / 3;
            }
            else
            {
                kalc += 4587324;
                kalc += CurrentChallenge;
            }

            // Int32.GetHashCode returns the value itself, so kalc stays the same.
            kalc = kalc.GetHashCode();

            if (kalc != key1)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(ErrorCodeEnum.ERROR_DOP_INVALID_PROFILE_123, "Invalid keys"));
            }

            // The mode comes from the challenge request, not from anything sent together with the
            // key.
            if (CurrentChallengeIsTerminal)
            {
                IsLegalized = LegalizedState.ParaControlRemoteTerminal;
            }
            else
            {
                IsLegalized = LegalizedState.ParaControlWindowMode;
            }            
        }

        /// <summary>
        /// Lighter guard, used only by HBS_GetFirmwareVersion and HBS_GetCurrentHBSMode. It
        /// requires legalization but, unlike CheckIsLegalized, does not ask ProtocolManagement
        /// whether this client may control.
        /// </summary>
        private void CheckAuthorized()
        {
            if (IsLegalized == LegalizedState.NotLegalized)
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)133, "Not authorized"));
            }
        }

        public event EventHandler<ExternalControlReqeuestEventArgs> ExternalControlRequested;

        /// <summary>
        /// Identifies this client to ProtocolManagement for the control check and to BasicControl
        /// for speed commands. Nothing in this class assigns it.
        /// </summary>
        public int ID;  // device id

        /// <summary>
        /// Guard at the start of most calls. It throws error 133 when legalization never happened
        /// or was ended, and also when ProtocolManagement denies control for ID, so a legalized
        /// client can still be refused.
        /// </summary>
        private void CheckIsLegalized()
        {
            if (IsLegalized == LegalizedState.NotLegalized)
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)133, "Not authorized"));
            }
            if (!(ProtocolManagement.Instance.Get_ControlAllowed(ID)))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)133, "Control not allowed"));
            }
        }

        #region PC6 send to MCU
        /// <summary>
        /// Passes both flags unchanged to OptionsManagement, which decides what each flag resets.
        /// </summary>
        public override void coscomParaControl_ResetServiceIntervalls(bool oil, bool time)
        {
            CheckIsLegalized();
            OptionsManagement.GetInstance.ResetServiceintervalls(oil, time);
        }

        /// <summary>
        /// Forwards the new power state as its byte value. MSRInterface_ActiveInstanceChanged
        /// attaches and detaches this handler.
        /// </summary>
        private void GetInstance_PowerStateChanged(object sender, PowerStateEventArgs e)
        {
            Update_coscomParaControl_PowerState((byte)e.newState);
        }


        /// <summary>
        /// Forwards the new elevation system state as its byte value; attached like the power state
        /// handler.
        /// </summary>
        private void GetInstance_ElevationSystemStateChanged(object sender, ElevationSystemStateChangedEventArgs e)
        {
            Update_coscomParaControl_ElevationSystemState((byte)e.NewState);
        }

        /// <summary>
        /// Resets machine errors at the client's request. Three error values are reset in the
        /// background and reported as successful at once; all other values are reset directly and
        /// report the real result.
        /// </summary>
        public override void coscomParaControl_TryResetSystemErrors(uint errorFlags, bool iserror, out bool success)
        {
            string lerror = "";

            CheckIsLegalized();


            // The raw flags are compared with whole enum values, so only a request holding exactly
            // one of these three errors takes the deferred path. Any other combination of flags
            // goes through the direct reset below.
            if(((ErrorManagement.RunningMachineError)errorFlags) == ErrorManagement.RunningMachineError.E153_FIV
                || ((ErrorManagement.RunningMachineError)errorFlags) == ErrorManagement.RunningMachineError.E156_SessionGeneralError
                || ((ErrorManagement.RunningMachineError)errorFlags) == ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error)
            {
                //sometimes it takes time...
                Task.Run(async () =>
                {
                    bool s;

                    // Runs on the thread pool and its outcome is discarded, so success below is
                    // true whatever the reset later does.
                    ErrorManagement.GetInstance.TryResetError((ErrorManagement.RunningMachineError)errorFlags,
                        iserror, out s, out lerror);
                });
                success = true; 
            }
            else
            {
                //other errors are instantly checked    
                ErrorManagement.GetInstance.TryResetError((ErrorManagement.RunningMachineError)errorFlags,
                       iserror, out success, out lerror);
            }
        }


        /// <summary>
        /// FilePrepare and GetFile number their files differently: the OWNER members are the
        /// GetFile numbers of the personalisation files.
        /// </summary>
        public enum FileTypeEnum
        {
            Logs = 0,
            Workouts = 1,
            AllTime = 2,
            /// <summary>
            /// Same number as the service-file case of coscomParaControl_GetFile.
            /// </summary>
            ServicePDFs = 6,
            OWNERLOGO = 1,
            OWNERREPORTLOGO = 2,
            OWNERSCREENSAVER = 3
        }
        /// <summary>
        /// Type chosen by the last coscomParaControl_FilePrepare; coscomParaControl_FileGet
        /// branches on it.
        /// </summary>
        private FileTypeEnum MyFileType;

        /// <summary>
        /// The whole prepared file, loaded on the first FileGet after the data is ready. It is null
        /// until then and is cleared by every FilePrepare.
        /// </summary>
        private byte[] MyLogfileBytes;
        /// <summary>
        /// Read offset into MyLogfileBytes, advanced by each chunk handed out.
        /// </summary>
        private uint LogFileIndex;
        /// <summary>
        /// Must come before FileGet. It resets the buffer and offset so the transfer starts at byte
        /// 0, then asks the owning component to build the data, which FileGet polls for. Workouts
        /// and AllTime share values 1 and 2 with OWNERLOGO and OWNERREPORTLOGO, so types 1 and 2
        /// always prepare workout data here. Every other value, including 3, throws.
        /// </summary>
        public override void coscomParaControl_FilePrepare(byte fileType)
        {
            CheckIsLegalized();
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "File prepare: " + fileType, 
                "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Communication\\Protocols\\Remote\\coscomParaControl_Service_DeviceImplementation.cs");
            // The byte is cast without a range check; the if-chain below rejects any value it does
            // not list.
            MyFileType = (FileTypeEnum)fileType;

            if (MyFileType == FileTypeEnum.Logs)
            {
                MyLogfileBytes = null;
                LogFileIndex = 0;

                Logger.Instance.PrepareLogsToCopy();
            }
            else if (MyFileType == FileTypeEnum.Workouts)
            {
                MyLogfileBytes = null;
                LogFileIndex = 0;

                WorkoutRecording.GetInstance.PrepareWorkoutsToCopy();
            }
            else if (MyFileType == FileTypeEnum.AllTime)
            {
                MyLogfileBytes = null;
                LogFileIndex = 0;

                WorkoutRecording.GetInstance.PrepareAllTimeLogsToCopy();
            }
            else if (MyFileType == FileTypeEnum.ServicePDFs)
            {
                MyLogfileBytes = null;
                LogFileIndex = 0;

                // Builds the self-check data. SelfCheckManagement then exposes it through
                // TempLogFileReady and MyData, which FileGet reads.
                Service.Selfcheck.SelfCheckManagement.Instance.CreateZipFile("", true);
            }
            else
            {
                throw new InvalidArgumentException("unknown fileType");
            }
        }

        /// <summary>
        /// Hands out the prepared file in chunks of at most Len bytes and reports progress in
        /// State. 1 means still preparing, 0 a chunk with more to follow, 3 the final chunk, and 2
        /// nothing left. Trace with a 10-byte file and Len 4: offsets 0 and 4 each give 4 bytes
        /// with state 0 and remaining 6, then 2. Offset 8 gives the last 2 bytes with state 3, and
        /// the next call gives no data with state 2.
        /// </summary>
        public override void coscomParaControl_FileGet(uint Len, out byte State, out byte[] Data, out uint RemainingData)
        {
            // Default answer, kept when MyFileType matches none of the branches below.
            State = 2;
            Data = new byte[0];

            CheckIsLegalized();

            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "file get: " + MyFileType + ", " + WorkoutRecording.GetInstance.TempLogFileReady, 
                "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Communication\\Protocols\\Remote\\coscomParaControl_Service_DeviceImplementation.cs");

            // RemainingData stays 0 except with state 0, including on the final chunk.
            RemainingData = 0;

            if (MyFileType == FileTypeEnum.Logs)
            {
                if (!Logger.Instance.TempLogFileReady)
                {
                    State = 1;
                    Data = new byte[0];
                }
                else
                {
                    // Reads the file once per transfer; later calls reuse the buffer until
                    // FilePrepare clears it.
                    if (Logger.Instance.TempLogFileReady && MyLogfileBytes == null)
                    {
                        MyLogfileBytes = File.ReadAllBytes(Logger.Instance.TempLogFileLocation);
                    }

                    // The test is strict less-than. A chunk that would end exactly at the file end
                    // goes to the else branch with state 3, so 8 bytes with Len 4 give state 0 and
                    // then state 3.
                    if ((LogFileIndex + Len) < MyLogfileBytes.Length)
                    {
                        Data = new byte[Len];
                        State = 0;

                        Array.Copy(MyLogfileBytes, LogFileIndex, Data, 0, Len);
                        LogFileIndex += Len;
                        RemainingData = (uint)(MyLogfileBytes.Length - LogFileIndex);
                    }
                    else
                    {
                        // The offset can reach the file length here but never pass it, which
                        // separates the last partial chunk from the empty answer after it.
                        if (LogFileIndex < MyLogfileBytes.Length)
                        {
                            Data = new byte[MyLogfileBytes.Length - LogFileIndex];

                            Array.Copy(MyLogfileBytes, LogFileIndex, Data, 0, MyLogfileBytes.Length - LogFileIndex);
                            LogFileIndex += (uint)(MyLogfileBytes.Length - LogFileIndex);
                            State = 3;
                        }
                        else
                        {
                            Data = new byte[0];
                            State = 2;
                       }
                    }              
                }
            }
            else if (MyFileType == FileTypeEnum.ServicePDFs)
            {
                if (!Service.Selfcheck.SelfCheckManagement.Instance.TempLogFileReady)
                {
                    State = 1;
                    Data = new byte[0];
                }
                else
                {
                    if (Service.Selfcheck.SelfCheckManagement.Instance.TempLogFileReady && MyLogfileBytes == null)
                    {
                        // The self-check data comes from memory rather than a file and is copied
                        // to an array once per transfer.
                        MyLogfileBytes = Service.Selfcheck.SelfCheckManagement.Instance.MyData.ToArray();
                    }

                    if ((LogFileIndex + Len) < MyLogfileBytes.Length)
                    {
                        Data = new byte[Len];
                        State = 0;

                        Array.Copy(MyLogfileBytes, LogFileIndex, Data, 0, Len);
                        LogFileIndex += Len;
                        RemainingData = (uint)(MyLogfileBytes.Length - LogFileIndex);
                    }
                    else
                    {
                        if (LogFileIndex < MyLogfileBytes.Length)
                        {
                            Data = new byte[MyLogfileBytes.Length - LogFileIndex];

                            Array.Copy(MyLogfileBytes, LogFileIndex, Data, 0, MyLogfileBytes.Length - LogFileIndex);
                            LogFileIndex += (uint)(MyLogfileBytes.Length - LogFileIndex);
                            State = 3;
                        }
                        else
                        {
                            Data = new byte[0];
                            State = 2;
                       }
                    }              
                }
            }
            else if (MyFileType == FileTypeEnum.Workouts)
            {
                if (!WorkoutRecording.GetInstance.TempLogFileReady)
                {                    
                    State = 1;
                    Data = new byte[0];
                }
                else
                {
                    if (WorkoutRecording.GetInstance.TempLogFileReady && MyLogfileBytes == null)
                    {
                        // Workouts and AllTime read the same temporary workouts file; which
                        // content it holds depends on which prepare call ran last.
                        MyLogfileBytes = File.ReadAllBytes(WorkoutRecording.GetInstance.TempWorkoutsFileLocation);
                    }

                    if ((LogFileIndex + Len) < MyLogfileBytes.Length)
                    {
                        Data = new byte[Len];
                        State = 0;

                        Array.Copy(MyLogfileBytes, LogFileIndex, Data, 0, Len);
                        LogFileIndex += Len;
                        RemainingData = (uint)(MyLogfileBytes.Length - LogFileIndex);
                    }
                    else
                    {
                        if (LogFileIndex < MyLogfileBytes.Length)
                        {
                            Data = new byte[MyLogfileBytes.Length - LogFileIndex];

                            Array.Copy(MyLogfileBytes, LogFileIndex, Data, 0, MyLogfileBytes.Length - LogFileIndex);
                            LogFileIndex += (uint)(MyLogfileBytes.Length - LogFileIndex);
                            State = 3;
                        }
                        else
                        {
                            Data = new byte[0];
                            State = 2;
                       }
                    }              
                }
            }
            else if (MyFileType == FileTypeEnum.AllTime)
            {
                    // Uses the same readiness flag and file as the Workouts branch, with the same
                    // chunk states.
                    if (!WorkoutRecording.GetInstance.TempLogFileReady)
                    {
                        State = 1;
                        Data = new byte[0];
                    }
                    else
                    {
                        if (WorkoutRecording.GetInstance.TempLogFileReady && MyLogfileBytes == null)
                        {
                            MyLogfileBytes = File.ReadAllBytes(WorkoutRecording.GetInstance.TempWorkoutsFileLocation);
                        }
                        //check if more than this
                        if ((LogFileIndex + Len) < MyLogfileBytes.Length)
                        {
                            Data = new byte[Len];
                            State = 0;

                            Array.Copy(MyLogfileBytes, LogFileIndex, Data, 0, Len);
                            LogFileIndex += Len;
                            RemainingData = (uint)(MyLogfileBytes.Length - LogFileIndex);
                        }
                        //this must be end
                        else
                        {
                            if (LogFileIndex < MyLogfileBytes.Length)
                            {
                                Data = new byte[MyLogfileBytes.Length - LogFileIndex];

                                Array.Copy(MyLogfileBytes, LogFileIndex, Data, 0, MyLogfileBytes.Length - LogFileIndex);
                                LogFileIndex += (uint)(MyLogfileBytes.Length - LogFileIndex);
                                State = 3;
                            }
                            else
                            {
                                Data = new byte[0];
                                State = 2;
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// mode must be the exact, case-sensitive name or the numeric value of a
        /// WorkoutRecording.ShowProfileMode member. Enum.Parse throws otherwise, and that exception
        /// reaches the caller unchanged.
        /// </summary>
        public override void coscomParaControl_ConvertProfile(string mode, out string profile)
        {
            CheckIsLegalized();
            profile = WorkoutRecording.GetInstance.ConvertCurrentWorkoutToProfile((WorkoutRecording.ShowProfileMode)Enum.Parse(typeof(WorkoutRecording.ShowProfileMode), mode)).GetProfileAsString();
        }

        /// <summary>
        /// Allowed only while no profile runs. Otherwise error 133 is thrown before the machine
        /// interface is touched.
        /// </summary>
        public override void coscomParaControl_Restart(bool restart)
        {
            CheckIsLegalized();
            if (RMControl.GetInstance.CurrentProfileState != ProfileState.Stopped)
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)133, "Not in stopp mode"));
            }

            MSRInterface.GetInstance.Restart(restart);
        }

        /// <summary>
        /// Answers without any legalization check.
        /// </summary>
        public override void coscomParaControl_Get_ElevationSystemState(ref Byte state)
        {
            state = (Byte)MSRInterface.GetInstance.CurrentElevationSystemState;
        }

        /// <summary>
        /// Starts the profile set before with the given mode
        /// </summary>
        /// <param name="ProfileIndex"></param>
        /// <param name="countdownSecs"></param>
        /// <param name="mode"></param>
        /// <param name="doAutomaticPositionControl"></param>
        public override void coscomParaControl_StartProfile(byte ProfileIndex, byte countdownSecs, string mode, bool doAutomaticPositionControl)
        {
            // Two-step start: coscomParaControl_SetProfile must first have stored the parsed
            // profile in b. The profile started is always the one last stored there, whatever
            // ProfileIndex says.
            CheckIsLegalized();
            // mode must name a ProfileMode member; Enum.Parse throws on anything else.
            ProfileMode m = (ProfileMode) Enum.Parse(typeof(ProfileMode), mode);
            
            RMControl.GetInstance.StartProfile(b, m, countdownSecs, doAutomaticPositionControl);
        }




        /// <summary>
        /// Profile stored by coscomParaControl_SetProfile and read by
        /// coscomParaControl_StartProfile. A parse that throws leaves the previous value, while a
        /// null result replaces it with null.
        /// </summary>
        private BasicProfile b;

        /// <summary>
        /// sets the profile temporary as the profile which should be started
        /// </summary>
        /// <param name="ProfileIndex"></param>
        /// <param name="Profile"></param>
        public override void coscomParaControl_SetProfile(byte ProfileIndex, string Profile)
        {
            CheckIsLegalized();
            // Any parse exception is replaced by an invalid-profile error, so the client never
            // sees the parser's own message.
            try
            {
                b = BasicProfile.LoadFromText(Profile, true, true, true);
            }
            catch (Exception)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(ErrorCodeEnum.ERROR_DOP_INVALID_PROFILE_123, "Invalid profile"));
            }

            if (b == null)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(ErrorCodeEnum.ERROR_DOP_INVALID_PROFILE_123, "Invalid profile"));
            }
        }

        /// <summary>
        /// Stops the profile
        /// </summary>
        public override void coscomParaControl_StopProfile()
        {
            CheckIsLegalized();
            RMControl.GetInstance.StopProfile();
        }

        /// <summary>
        /// Call to resume a paused user profile
        /// </summary>
        public override void coscomParaControl_ResumeProfile()
        {
            CheckIsLegalized();
            RMControl.GetInstance.ResumeProfile();
        }

        /// <summary>
        /// Call to pause a user profile
        /// </summary>
        public override void coscomParaControl_PauseProfile()
        {
            CheckIsLegalized();
            RMControl.GetInstance.PauseProfile();
        }

        /// <summary>
        /// Moves to the next step of the user profile
        /// </summary>
        public override void coscomParaControl_MoveToNextStep()
        {
            CheckIsLegalized();
            RMControl.GetInstance.MoveToNextStep();
        }

        /// <summary>
        /// Moves to the previous step of the user profile
        /// </summary>
        public override void coscomParaControl_MoveToPreviousStep()
        {
            CheckIsLegalized();
            RMControl.GetInstance.MoveToPreviousStep();
        }

        /// <summary>
        /// Starts the cooldown
        /// </summary>
        public override void coscomParaControl_StartCooldown()
        {
            CheckIsLegalized();
            RMControl.GetInstance.FireCoolDownRequested();
        }

        /// <summary>
        /// Stops the machine with quick stop velocity
        /// </summary>
        public override void coscomParaControl_QuickStop()
        {
            CheckIsLegalized();
            RMControl.GetInstance.QuickStop();
        }

        /// <summary>
        /// A failure while reading the log returns an empty string instead of an error.
        /// </summary>
        public override void coscomParaControl_GetErrorLogs(out string logs)
        {
            CheckIsLegalized();
            try
            {
                logs = Logger.Instance.GetErrorLog();
            }
            catch (Exception)
            {
                logs = "";
            }
        }

        public override void coscomParaControl_SetFiPassThrough(bool activatePassThrough)
        {
            CheckIsLegalized();
            // Passthrough changes are accepted only while the profile is stopped.
            if (RMControl.GetInstance.CurrentProfileState != ProfileState.Stopped)
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)133, "Passthrough only when device is stopped"));
            }

            if (MSRInterface.GetInstance.FiIsInPassThrough)
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)133, "Passthrough already in use"));
            }

            MSRInterface.GetInstance.SetFiPassThrough(activatePassThrough);
        }

        /// <summary>
        /// Valid only after passthrough is active. The machine interface fills FiDataOut through
        /// the ref argument.
        /// </summary>
        public override void coscomParaControl_SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut)
        {
            CheckIsLegalized();
            if (!(MSRInterface.GetInstance.FiIsInPassThrough))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)133, "Passthrough not enabled"));
            }

            MSRInterface.GetInstance.SendAndReceiveFiData(FiDataIn, ref FiDataOut);
        }

        public override void coscomParaControl_FreezeProfile(bool stopProfile)
        {
            CheckIsLegalized();

            RMControl.GetInstance.FreezeProfile(stopProfile);
        }

        public override void coscomParaControl_UnFreezeProfile(bool continueWithLastSpeed)
        {
            CheckIsLegalized();
            RMControl.GetInstance.UnFreezeProfile(continueWithLastSpeed);
        }

        /// <summary>
        /// Resets a value of the device
        /// </summary>
        /// <param name="valueToReset"></param>
        public override void coscomParaControl_ResetValue(byte valueToReset)
        {
            CheckIsLegalized();

            // Codes 0 to 3 select altitude, distance, energy consumption and time. Other values do
            // nothing and raise no error.
            if (valueToReset == 0)
            {
                RMControl.GetInstance.ResetAltitude();
            }
            else if (valueToReset == 1)
            {
                RMControl.GetInstance.ResetDistance();
            }
            else if (valueToReset == 2)
            {
                RMControl.GetInstance.ResetEnergyConsumption();
            }
            else if (valueToReset == 3)
            {
                RMControl.GetInstance.ResetTime();
            }
        }

        /// <summary>
        /// Drücken der Enter-/oder Abbruchtaste ausserhalb des DOP-Dialogs
        /// </summary>       
        public override void coscomParaControl_CountdownButtonPressed(uint id, byte button)
        {
            CheckIsLegalized();

            LogicCountdown.FireButtonPressed(id, button);
        }

        /// <summary>
        /// Refuses unless the device is stopped, then validates the update text. StartUpdateFi
        /// receives none of the parsed outputs, so the parse serves as a check. On success the GUI
        /// switches to the software update screen.
        /// </summary>
        public override void coscomParaControl_StartUpdateFI(string updateData)
        {
            CheckIsLegalized();
            if (RMControl.GetInstance.CurrentProfileState != ProfileState.Stopped)
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)111, "Treadmill not in stopped mode"));
            }

            string updateVersion, updateInfo, updateContent;
            if (!ATV_FU_Update.Instance.ParseFIUpdateFileContent(updateData, out updateVersion, out updateInfo, out updateContent))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)111, "invalid Update file"));
            }

            if (!Update.Instance.StartUpdateFi(true))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)111, "Update not possible"));
            }

            GuiState.TheInstance.CurrentState = State.SoftwareUpdate;
        }
        #endregion

        #region PC6 get from MCU

        /// <summary>
        /// The firmware version is the return value of GetFirmwareVersion and the software version
        /// its out argument. No legalization check is made.
        /// </summary>
        public override void GetSWFWVersion(out string SWVersion, out string FWVersion)
        {           
            FWVersion = MSRInterface.GetInstance.GetFirmwareVersion(out SWVersion);
        }


        /// <summary>
        /// Gets the current Heart Rate Values as XMLString
        /// </summary>
        /// <param name="newHR"></param>
        public override void coscomParaControl_Get_NewHeartRateValue(ref string newHR)
        {
            // An empty string means no current heart rate. This call and the two search calls
            // below need no legalization.
            if(MCU_VI.Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate == null)
            {
                newHR = "";
            }
            else
            {
                newHR = MCU_VI.Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate.GetParaControlString();
            }
        }

        /// <summary>
        /// Toggles the Heart Rate Search
        /// </summary>
        /// <param name="active"></param>
        public override void coscomParaControl_Set_HRSearchActive(bool active)
        {
            MCU_VI.Logic.HeartRate.HeartRateManager.Instance.DoScan = active;
        }

        /// <summary>
        /// Gets the Heart Rate Search state
        /// </summary>
        /// <param name="active"></param>
        public override void coscomParaControl_Get_HRSearchActive(ref bool active)
        {
            active = HeartRateManager.Instance.DoScan;
        }

        /// <summary>
        /// Tells if a sender has signaled their availibility
        /// </summary>
        /// <param name="available"></param>
        public override void coscomParaControl_Get_HeartRateAvailable(ref bool available)
        {
            CheckIsLegalized();
            available = HeartRateManager.Instance.IsHeartRateFunctionAvailable;
        }

        /// <summary>
        /// Connects or disconnect to a new sender
        /// </summary>
        /// <param name="address"></param>
        public override void coscomParaControl_ConnectDisconnectToBLESender(string address)
        {
            CheckIsLegalized();
            HeartRateManager.Instance.ChangeSenderState(address);
        }

        /// <summary>
        /// Gets the devices list
        /// </summary>
        /// <param name="sender"></param>
        public override void coscomParaControl_Get_HeartRateSenders(ref string sender)
        {
            CheckIsLegalized();
            sender = HeartRateManager.Instance.getParaControlDevices();
        }

        /// <summary>
        /// A missing source and a source without an address both answer an empty string, the same
        /// value Instance_CurrentSenderChanged sends.
        /// </summary>
        public override void coscomParaControl_Get_CurrentHRSenderAddress(ref string address)
        {                        
            CheckIsLegalized();
            var s = HeartRateManager.Instance.GetSource();
            if(s == null)
            {
                address = "";
                return;
            }        
            if (s.Address == null)
            {
                address = "";
                return;
            }
            address = s.Address;
        }

        /// <summary>
        /// Returns at once. The disconnect runs on the thread pool, and no failure there comes back
        /// to the client.
        /// </summary>
        public override void coscomParaControl_InitBleDisconnect()
        {
            CheckIsLegalized();
            Task.Run(async () =>
            {
                HeartRateManager.Instance.DisconnectMaybeConnected();
            });
        }

        /// <summary>
        /// Gets the current drive state
        /// </summary>
        /// <param name="state"></param>
        public override void coscomParaControl_Get_CurrentDriveState(ref string state)
        {
            // Drive and elevation state strings come from the active machine interface without a
            // legalization check.
            state = MSRInterface.GetInstance.CurrentDriveState.getXDOPString();
        }

        /// <summary>
        /// Gets the current elevation state
        /// </summary>
        /// <param name="state"></param>
        public override void coscomParaControl_Get_CurrentElevationState(ref string state)
        {
            state = MSRInterface.GetInstance.CurrentElevationState.getXDOPString();
        }

        /// <summary>
        /// Gets the current elevator state
        /// </summary>
        /// <param name="state"></param>
        public override void coscomParaControl_Get_ElevatorState(ref byte state)
        {
            state = (byte)MSRInterface.GetInstance.ElevatorState;
        }

        /// <summary>
        /// Gets the Errors
        /// </summary>
        /// <param name="errors"></param>
        public override void coscomParaControl_Get_Errors(ref string errors)
        {
            // On failure the caller receives the exception message as the answer text.
            // Get_EAndQuickStops, Get_Options and Get_FactoryOptions do the same.
            CheckIsLegalized();
            try
            {
                errors = ErrorManagement.GetInstance.GetErrorsAsString();
            }
            catch (Exception e)
            {
                errors = e.Message;
            }
        }

        /// <summary>
        /// Gets the quickstops and Estop values
        /// </summary>
        /// <param name="eAndQuickStops"></param>
        public override void coscomParaControl_Get_EAndQuickStops(ref string eAndQuickStops)
        {
            CheckIsLegalized();

            try
            {
                eAndQuickStops = MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentQuickStopAndEStop.GetStateAsString();  
            }
            catch (Exception e)
            {
                eAndQuickStops = e.Message;
            }
        }

        /// <summary>
        /// Sets the quickstops and Estop values given by the remote client
        /// </summary>
        /// <param name="quickstops"></param>
        public override void coscomParaControl_Set_QuickStops(string quickstops)
        {
            // Stores the client's quick-stop and emergency-stop string, then tells the active
            // machine interface to act on it. Only the real and simulated interfaces are reached,
            // through casts. With any other implementation the values are stored and nothing is
            // triggered. Any failure, parsing included, becomes error 111.
            CheckIsLegalized();
            try
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "pc6 quickstops set: " + quickstops,
                    "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Communication\\Protocols\\Remote\\coscomParaControl_Service_DeviceImplementation.cs");
                PC6QuickStopAndEStoppValues.SetStateFromString(quickstops);
                if (MSRInterface.GetInstance is MSRInterface)
                {
                    ((MSRInterface)MSRInterface.GetInstance).ActQuickStopAndEStop(true);
                }
                else if (MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.Simulation.MSRSimulation)
                {
                    ((MCU_VI.Logic.Control.MSR.Simulation.MSRSimulation)MSRInterface.GetInstance).ActQuickStopAndEStop(true);
                }
            }
            catch (Exception)
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)111, "error setting quickstops"));
            }
        }

        /// <summary>
        /// Gets the Options
        /// </summary>
        /// <param name="options"></param>
        public override void coscomParaControl_Get_Options(ref string options)
        {
            CheckIsLegalized();
          
            try
            {
                // The second flag selects the export variant. Get_FactoryOptions and
                // GetInstance_ManufacturerOptionsChanged pass true; this call and
                // GetInstance_OptionsSaved pass false.
                options = OptionsManagement.GetInstance.GetExportOptionsAsString(true, false);
            }
            catch (Exception e)
            {
                options = e.Message;
            }
        }


        /// <summary>
        /// Gets the Display Measured Speed
        /// </summary>
        /// <param name="speed"></param>
        public override void coscomParaControl_Get_DisplayMeasuredSpeed(ref double speed)
        {
            CheckIsLegalized();
            // Reported in metres per second, rounded to four decimals, so 2.777777 becomes 2.7778.
            // GetInstance_DisplayMeasuredSpeedChanged sends the same form.
            speed = Math.Round(MSRInterface.GetInstance.DisplayMeasuredSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 4);
        }

        public override void coscomParaControl_Get_MeasuredSpeed1(ref double speed)
        {
            CheckIsLegalized();
            // Reads the same display speed as coscomParaControl_Get_DisplayMeasuredSpeed.
            speed =  Math.Round(MSRInterface.GetInstance.DisplayMeasuredSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 4); ;
        }

        public override void coscomParaControl_Get_MotorBrake(ref uint brake)
        {
            CheckIsLegalized();
            // Sends the raw brake value without conversion, as GetInstance_MotorBrakeChanged does.
            brake = MSRInterface.GetInstance.MotorBrake.Raw;
        }

        public override void coscomParaControl_Get_PerturbationState(ref byte state)
        {
            CheckIsLegalized();

            try
            {
                state = (byte)Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.GetPerturbationState(-99);
            }
            catch(Exception)
            {
                // Answers 2, the value the enum names Allowed.
                state = (byte)MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.PerturbationStateEnum.Allowed;
            }
        }

        public override void coscomParaControl_Set_PerturbationState(byte state)
        {
            CheckIsLegalized();
            try
            {
                // The byte is cast to the enum without a range check, which C# allows for
                // undefined values. Any exception from SetPerturbationState becomes a device error
                // naming the value.
                Perturbation.Instance.SetPerturbationState((Perturbation.PerturbationStateEnum)state, -99, false);
            }
            catch (Exception)
            {
                throw new XDOP.Core.Exception.XDOPDeviceException("Error setting perturbation state: " + state);
            }
        }

        public override void coscomParaControl_Get_FactoryOptions(ref string options)
        {
            CheckIsLegalized();
            try
            {
                options = OptionsManagement.GetInstance.GetExportOptionsAsString(true, true);
            }
            catch (Exception e)
            {
                options = e.Message;
            }
        }

        /// <summary>
        /// Gets the total values
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="elevationTime"></param>
        /// <param name="runTime"></param>
        /// <param name="upTime"></param>
        public override void coscomParaControl_GetTotalTimes(ref uint distance, ref uint elevationTime, ref uint runTime, ref uint upTime)
        {
            // Fills all four counters from the machine interface. A failure in any of them turns
            // the whole call into error 111.
            CheckIsLegalized();
            try
            {
                bool restART;
                MSRInterface.GetInstance.GetTotalDistance(ref distance, out restART);
                MSRInterface.GetInstance.GetTotalElevationTime(ref elevationTime);
                MSRInterface.GetInstance.GetTotalRunTime(ref runTime);
                MSRInterface.GetInstance.GetTotalUpTime(ref upTime);
            }
            catch (Exception)
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)111, "error getting values"));
            }
        }

        public override void coscomParaControl_Get_PowerState(ref byte state)
        {
            CheckIsLegalized();
            state = ((byte)MSRInterface.GetInstance.CurrentPowerState);
        }

        /// <summary>
        /// Gets the fi state
        /// </summary>
        /// <param name="state"></param>
        public override void coscomParaControl_Get_FiState(ref byte state)
        {
            CheckIsLegalized();
            state = ((byte)MSRInterface.GetInstance.CurrentFIState);
        }

        public override void coscomParaControl_WakeUp()
        {
            CheckIsLegalized();
            MSRInterface.GetInstance.WakeUp();
        }

        public override void coscomParaControl_SetTotalDistance(uint totalDistance)
        {
            CheckIsLegalized();
            // The counter is not written when the active interface is the MCU5 implementation, and
            // the call then succeeds without effect. The three setters below follow the same rule.
            if (!(MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5))
            {
                MSRInterface.GetInstance.SetTotalDistance(totalDistance);
            }
        }
        public override void coscomParaControl_SetTotalRunTime(uint totalRunTime)
        {
            CheckIsLegalized();
            if (!(MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5))
            {
                MSRInterface.GetInstance.SetTotalRunTime(totalRunTime);
            }
        }
        public override void coscomParaControl_SetTotalUpTime(uint totalUpTime)
        {
            CheckIsLegalized();
            if (!(MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5))
            {
                MSRInterface.GetInstance.SetTotalUpTime(totalUpTime);
            }
        }
        public override void coscomParaControl_SetTotalElevationTime(uint totalElevatorTime)
        {
            CheckIsLegalized();
            if (!(MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5))
            {
                MSRInterface.GetInstance.SetTotalElevationTime(totalElevatorTime);
            }
        }


        public override void coscomParaControl_SetHydraulicOption(uint no, int value)
        {
            CheckIsLegalized();
            // no indexes MyHydraulics directly, and the value goes to SetNewValue unchanged.
            HydraulicManagement.Instance.MyHydraulics[no].SetNewValue((value));
        }
        #endregion

        /// <summary>
        /// sets a new target value with count down for a specific type
        /// passes it in a given loop
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="seconds"></param>
        public override void coscomParaControl_SetNewTarget(string type, string value, byte seconds)
        {
            // Logs the request, then passes type, value and seconds as unparsed strings to
            // RMControl. The cast requires GetInstance to be an RMControl and throws
            // InvalidCastException otherwise.
            CheckIsLegalized();
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "new para control countdown: " + type + ", " + value + ", " + seconds, 
                "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Communication\\Protocols\\Remote\\coscomParaControl_Service_DeviceImplementation.cs");
            ((RMControl)RMControl.GetInstance).FiretNewTargetValueCountdown(type, value, seconds);
        }

        /// <summary>
        /// Last challenge issued by coscomParaControl_GetChallenge. Each new request overwrites it,
        /// so a key must be built from the most recent challenge.
        /// </summary>
        private int CurrentChallenge;
        /// <summary>
        /// Mode of the last challenge. It selects both the key formula and the resulting
        /// LegalizedState.
        /// </summary>
        private bool CurrentChallengeIsTerminal;

        private readonly System.Security.Cryptography.RandomNumberGenerator MyRnd = System.Security.Cryptography.RandomNumberGenerator.Create();
        /// <summary>
        /// Creates a new challenge for the legalization
        /// </summary>
        public override void coscomParaControl_GetChallenge(bool isTerminal, out int challenge)
        {
            // Needs no legalization because it is the first step. Four random bytes become any
            // int, negative ones included, which the client must turn into a key for
            // coscomParaControl_LegalizeParaControl. Asking again replaces the previous challenge.
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "new challenge: " + isTerminal,
                "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Communication\\Protocols\\Remote\\coscomParaControl_Service_DeviceImplementation.cs");
            byte[] rnd = new byte[4];
            MyRnd.GetBytes(rnd);
            CurrentChallenge = BitConverter.ToInt32(rnd, 0);

            challenge = CurrentChallenge;
            CurrentChallengeIsTerminal = isTerminal;
        }
      
        #region pc6 set from MCU to webcontrol

        public override void coscomParaControl_Get_PDFCreated(ref string pdfCreated)
        {
            // Answers "1;" or "0;" for the created flag, followed by MyPrintProgess as text; both
            // print event handlers send the same format.
            pdfCreated = (Service.Print.Instance.PDFCreated ? "1" : "0") + ";" + Service.Print.Instance.MyPrintProgess.ToString();
        }


        public override void SetPerturbationRunState(bool profileIsRunning, out bool ok)
        {
            // A start request is refused with ok false, and nothing changes, while perturbation is
            // already running. A stop request always goes through. No legalization check is made.
            ok = true;
            if (profileIsRunning == true)
            {
                if (Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.IsRunning())
                {
                    ok = false;
                    return;
                }
            }

            Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.SetIsRunning(-77, profileIsRunning);
        }

        private LegalizedState MyIsLegalized;
        /// <summary>
        /// Setting it writes the new state and the full stack trace to the short-term log, so each
        /// legalization change can be traced to its caller.
        /// </summary>
        public LegalizedState IsLegalized
        {
            get
            {
                return MyIsLegalized;
            }
            set
            {
                MyIsLegalized = value;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "set is legalized: " + value + " Stack: " + Environment.StackTrace,
                    "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Communication\\Protocols\\Remote\\coscomParaControl_Service_DeviceImplementation.cs");
            }
        }

        public override void coscomParaControl_EndLegalization()
        {
            // Drops the legalization. Every guarded call fails afterwards until a new challenge
            // and key are accepted.
            IsLegalized = LegalizedState.NotLegalized;
        }

        public override void coscomParaControl_GetOneTotalTime(byte parameterToGet, ref uint parameterValue)
        {
            // Reads stored totals from the options, not from the machine interface as
            // coscomParaControl_GetTotalTimes does. Other values of parameterToGet leave
            // parameterValue unchanged. A missing or wrongly typed option makes the as-cast yield
            // null, and the resulting exception becomes error 111.
            CheckIsLegalized();
            try
            {

                switch (parameterToGet)
                {
                    case 0:
                        // The distance option holds a DistanceValue, converted to metres before
                        // the cast to uint.
                        parameterValue = (uint)((MCU_VI.Logic.BaseUnits.DistanceValue)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114) as OptionMSR).Value).GetValue(MCU_VI.Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m);
                        break;
                    case 1:
                        parameterValue = (uint)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112) as OptionMSR).Value;
                        break;
                    case 2:
                        parameterValue = (uint)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110) as OptionMSR).Value;
                        break;
                    case 3:
                        parameterValue = (uint)(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111) as OptionMSR).Value;
                        break;
                }
            }
            catch (Exception)
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)111, "error getting values"));
            }
        }

        /// <summary>
        /// Adds a value to the borg scale calculation
        /// </summary>
        /// <param name="time"></param>
        /// <param name="scale"></param>
        /// <param name="value"></param>
        public override void coscomParaControl_AddRatingScaleValue(uint time, byte scale, byte value)
        {
            CheckIsLegalized();
            // Casts the scale byte to RatingScale.Scale and widens time and value to int before
            // adding the point.
            RatingScale.Instance.AddPC6Point(new RatingValue((RatingScale.Scale)scale, (int)time, (int)value));
        }



        /// <summary>
        /// Gets the current workout info string
        /// </summary>
        /// <param name="WorkoutInfo"></param>
        public override void coscomParaControl__Get_WorkoutInfo(ref string WorkoutInfo)
        {
            CheckIsLegalized();
            string altprof = "";
            // Calls GetInfo with true and a throwaway reference string, so the lastProfileSend
            // that DoUpdate passes on each round is left alone.
            WorkoutInfo = RMControl.GetInstance.CurrentWorkoutInfo.GetInfo(true, ref altprof);
        }

        public override void coscomParaControl_ParaControlReady(bool ready)
        {
            CheckIsLegalized();
            FireParaControlReadyChanged(ready);
        }

        /// <summary>
        /// Gets all workout records
        /// </summary>
        /// <param name="records"></param>
        public override void coscomParaControl_GetAllRecords(out string records)
        {
            CheckIsLegalized();
            records = WorkoutRecording.GetInstance.getAllRecords();
        }



        #endregion

        #region handle event of MCU

        /// <summary>
        /// Occurs when number of heart rate sender changes
        /// </summary>
        private void Instance_DevicesChanged(object sender, EventArgs e)
        {
            // Sends the full sender list on each change; GetInstance_SecondTimer also resends it
            // every two seconds.
            Update_coscomParaControl_HeartRateSenders(MCU_VI.Logic.HeartRate.HeartRateManager.Instance.getParaControlDevices());
        }

        /// <summary>
        /// Occurs when heart rate availability changes
        /// </summary>
        private void Instance_HeartRateAvailibilityChanged(object sender, AvailableChangedEventArgs e)
        {
            Update_coscomParaControl_HeartRateAvailable(MCU_VI.Logic.HeartRate.HeartRateManager.Instance.IsHeartRateFunctionAvailable);
        }

        /// <summary>
        /// Occurs when new Heart rate is available
        /// </summary>
        private void Instance_HeartRateChanged(object sender, HeartRateEventArgs e)
        {
            // Converts the new reading to the same string coscomParaControl_Get_NewHeartRateValue
            // returns.
            string s = e.NewHeartRate.GetParaControlString();
            Update_coscomParaControl_NewHeartRateValue(s);
        }

        /// <summary>
        /// Occurs when current sender changes
        /// </summary>
        private void Instance_CurrentSenderChanged(object sender, EventArgs e)
        {
            // Nested conditional: an empty string when there is no source or it has no address,
            // otherwise the address. GetSource is called up to three times.
            Update_coscomParaControl_CurrentHRSenderAddress(MCU_VI.Logic.HeartRate.HeartRateManager.Instance.GetSource() == null ? "" : MCU_VI.Logic.HeartRate.HeartRateManager.Instance.GetSource().Address == null ? "" : MCU_VI.Logic.HeartRate.HeartRateManager.Instance.GetSource().Address);
        }

        /// <summary>
        /// Occurs when a rating scale point is added
        /// </summary>
        private void Instance_PointAdded(object sender, RatingScale.EventAgsRating e)
        {
            // Format is time;scale;point with the scale as its integer value, so time 120, scale
            // value 1 and point 13 give 120;1;13.
            Update_coscomParaControl_RatingScaleValue(e.NewBorgValue.Time + ";" + (int)e.NewBorgValue.Scale + ";" + e.NewBorgValue.Point);
        }

        /// <summary>
        /// Occurs when the countdown changes
        /// </summary>
        private void LogicCountdown_CountdownChanged(object sender, EventArgs e)
        {
            // Treats the sender as the countdown, so the event must be raised by a LogicCountdown
            // instance or the cast throws.
            Update_coscomParaControl_CountdownInfo(((LogicCountdown)sender).GetXDOPString());
        }

        /// <summary>
        /// Occurs when a new workout record is available
        /// </summary>
        private void GetInstance_NewWorkoutRecord(object sender, WorkoutRecording.NewWorkoutRecordEventArgs args)
        {
            Update_coscomParaControl_WorkoutRecord(args.wr.GetParaControlString());
        }

        private void GetInstance_Shutdown(object sender, OptionsManagement.ShutdownEventArgs e)
        {
            // Passes on whether the shutdown is a restart.
            Update_coscomParaControl_Shutdown(e.Restart);
        }

        private void PersonalisationSettings_Changed(object sender, EventArgs e)
        {
            // Every personalisation change sends PersonalisationSettings.PC6PersonalisationChanged
            // through the options update.
            Update_coscomParaControl_Options(PersonalisationSettings.PC6PersonalisationChanged);
        }

        private void Instance_BeepChanged(object sender, Sounds.BeepChangedEventArgs e)
        {
            // Beep length in milliseconds, cast to uint.
            Update_coscomParaControl_Beep((uint)e.Ms);
        }

        private void Instance_PrintProgress(object sender, PrintEventArgs e)
        {
            // Same text as coscomParaControl_Get_PDFCreated, sent on both print progress and
            // PDF-created changes.
            Update_coscomParaControl_PDFCreated((Service.Print.Instance.PDFCreated ? "1" : "0") + ";" + Service.Print.Instance.MyPrintProgess.ToString());
        }

        private void Instance_PDFCreatedChanged(object sender, EventArgs e)
        {
            Update_coscomParaControl_PDFCreated((Service.Print.Instance.PDFCreated ? "1" : "0") + ";" + Service.Print.Instance.MyPrintProgess.ToString());
        }

        private void GetInstance_EmergencyStopChanged(object sender, QuickStopsEventArgs e)
        {            
            Update_coscomParaControl_EAndQuickStops(e.NewValue.GetStateAsString());
        }


        private void GetInstance_FIStateChanged(object sender, EventArgs e)
        {
            Update_coscomParaControl_FiState((byte)MSRInterface.GetInstance.CurrentFIState);
        }

        private void CurrentDriveState_CurrentSystemStateChanged(object sender, SystemStateChangedEventArgs e)
        {
            Update_coscomParaControl_CurrentSystemState(e.NewState.getXDOPString());
        }

        private void CurrentElevationState_CurrentSystemStateChanged(object sender, SystemStateChangedEventArgs e)
        {
            Update_coscomParaControl_CurrentElevationState(e.NewState.getXDOPString());
        }

        /// <summary>
        /// Moves every machine-interface handler from the old instance to the new one, so the
        /// client keeps receiving updates after the active interface changes. The removal list must
        /// mirror the addition list. A handler that is added but not removed would stay on the old
        /// instance and be attached again to the new one.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            // Detaching first matters when old and new are the same instance, as in the
            // constructor's call: the handlers then end up attached once, not twice.
            e.OldInstance.EmergencyStopChanged -= GetInstance_EmergencyStopChanged;
            e.OldInstance.PowerStateChanged -= GetInstance_PowerStateChanged;

            e.OldInstance.FIStateChanged -= GetInstance_FIStateChanged;
            e.OldInstance.CurrentDriveState.CurrentSystemStateChanged -= CurrentDriveState_CurrentSystemStateChanged;
            e.OldInstance.CurrentElevationState.CurrentSystemStateChanged -= CurrentElevationState_CurrentSystemStateChanged;
            e.OldInstance.ElevationSystemStateChanged -= GetInstance_ElevationSystemStateChanged;
            e.OldInstance.DisplayMeasuredSpeedChanged -= GetInstance_DisplayMeasuredSpeedChanged;
            e.OldInstance.MotorBrakeChanged -= GetInstance_MotorBrakeChanged;

            e.OldInstance.ElevatorStateChanged -= NewInstance_ElevatorStateChanged;

            e.NewInstance.EmergencyStopChanged += GetInstance_EmergencyStopChanged;
            e.NewInstance.PowerStateChanged += GetInstance_PowerStateChanged;


            e.NewInstance.FIStateChanged += GetInstance_FIStateChanged;
            // The drive and elevation handlers attach to the state objects the new instance holds
            // at the time of the swap.
            e.NewInstance.CurrentDriveState.CurrentSystemStateChanged += CurrentDriveState_CurrentSystemStateChanged;
            e.NewInstance.CurrentElevationState.CurrentSystemStateChanged += CurrentElevationState_CurrentSystemStateChanged;
            e.NewInstance.ElevationSystemStateChanged += GetInstance_ElevationSystemStateChanged;
            e.NewInstance.DisplayMeasuredSpeedChanged += GetInstance_DisplayMeasuredSpeedChanged;
            e.NewInstance.MotorBrakeChanged += GetInstance_MotorBrakeChanged;
            e.NewInstance.ElevatorStateChanged += NewInstance_ElevatorStateChanged;
        }

        private void NewInstance_ElevatorStateChanged(object sender, ElevatorStateEventArgs e)
        {
            Update_coscomParaControl_ElevatorState((byte)e.NewState);
        }

        private void GetInstance_DisplayMeasuredSpeedChanged(object sender, MCU_VI.Logic.Control.SpeedValueEventArgs e)
        {
            // Speed is sent in metres per second, rounded to four decimals.
            Update_coscomParaControl_DisplayMeasuredSpeed(Math.Round(e.NewValue.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 4));
        }

        private void GetInstance_MotorBrakeChanged(object sender, MotorBrakeEventArgs e)
        {
            Update_coscomParaControl_MotorBrake(e.State.Raw);   
        }

        private void GetInstance_LoggInChanged(object sender, EventArgs e)
        {
                // Sends the login ID from the training server management as the current RFID
                // value.
                Update_coscomParaControl_CurrentRFID(TrainingsServerManagement.GetInstance.ID);
        }

        private void Instance_IsOpenChanged(object sender, EventArgs e)
        {
            Update_coscomParaControl_NFCAvailable(NFC.NFC.Instance.IsOpen);
        }      

        /// <summary>
        /// raised, when a received update must be accepted
        /// </summary>
        public static event EventHandler AcceptableUpdateReceived;

        private void Instance_PerturbationStateChanged(object sender, Perturbation.PerturbationStateEventArgs e)
        {
            // Skipped while IsParaControl(false) is true. Otherwise the state is read fresh from
            // Perturbation, not taken from the event arguments.
            if(!(OptionsManagement.GetInstance.IsParaControl(false)))
            {
                Update_coscomParaControl_PerturbationState(MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.GetPerturbationState(-99));
            }            
        }

        private void Instance_HighAccelerationStateChanged(object sender, Perturbation.PerturbationStateEventArgs e)
        {
            if (!(OptionsManagement.GetInstance.IsParaControl(false)))
            {
                // Same rule for the high-acceleration state.
                Update_coscomParaControl_HighAccelerationState(MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.GetHighAccelerationState(-99));
            }
        }

        private void Instance_InitWarningDoneChanged(object sender, PositionControl.EventArgsInitWarning e)
        {
            // Builds three lines: the settings string, the fixed-mode settings in coscom form, and
            // 1 or 0 for InitWarningDone. Instance_UpdateCoscom and
            // Instance_PositionSettingsChanged build the same text.
            string s = PositionControl.Instance.SettingsString + Environment.NewLine + PositionControl.Instance.SettingsModeFixed.ToCoscom() + Environment.NewLine + (PositionControl.Instance.InitWarningDone == true ? "1" : "0");
            Update_coscomParaControl_PositionControlSettings(s);
        }

        private void Instance_UpdateCoscom(object sender, EventArgs e)
        {
            Update_coscomParaControl_PositionControlSettings(PositionControl.Instance.SettingsString + Environment.NewLine + PositionControl.Instance.SettingsModeFixed.ToCoscom() + Environment.NewLine + (PositionControl.Instance.InitWarningDone == true ? "1" : "0"));
        }

        private void Instance_UserProfileAdded(object sender, ProfileManagement.EventArgsProfileAdded e)
        {
            Update_coscomParaControl_ProfileAdded(e.Profile);
        }

        #endregion

        /// <summary>
        /// Gets the current position of the position control
        /// </summary>
        /// <param name="position"></param>
        public override void coscomParaControl_Get_PositionControlPosition(ref double position)
        {
            CheckIsLegalized();
            try
            {
                // If reading the position fails, the answer is 0 rather than an error.
                position = PositionControl.Instance.CurrentPosition;
            }
            catch (Exception)
            {
                position = 0;
            }
        }

        /// <summary>
        /// Gets the Position Control Settings as string which can be parsed using CoscomStringToSettings
        /// app should check if new profile is used, if used it should be transfered
        /// </summary>
        /// <param name="setting"></param>
        public override void coscomParaControl_Get_PositionControlSetting(ref string setting)
        {
            CheckIsLegalized();
            try
            {
                // Contains only the first two lines of the text the change handlers send. The
                // init-warning flag is left out; SetPositionControl setting 3 sets it.
                setting = PositionControl.Instance.SettingsString + Environment.NewLine + PositionControl.Instance.SettingsModeFixed.ToCoscom();
            }
            catch (Exception)
            {
                setting = "";
            }
        }

        /// <summary>
        /// sets new position control settings which were zet or updated on remote client
        /// </summary>
        /// <param name="setting"></param>
        public override void coscomParaControl_Set_PositionControlSetting(string setting)
        {
            CheckIsLegalized();
            try
            {
                // Expects two lines separated by Environment.NewLine. RemoveEmptyEntries drops
                // blank lines, so a text with an empty first line moves the fixed settings to
                // index 0. Fewer than two entries throw an IndexOutOfRangeException, reported as a
                // device error that includes the text. A third line, such as the flag the change
                // handlers send, is ignored.
                string[] settingarr = setting.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                PositionControl.Instance.SettingsString = settingarr[0];
                PositionControl.Instance.SettingsModeFixed.ApplyCosom(settingarr[1]);

            }
            catch (Exception)
            {
                throw new XDOP.Core.Exception.XDOPDeviceException("Error setting position control setting: " + setting);
            }
        }

        /// <summary>
        /// external cotrol fired speed change
        /// moved to bassiccontrol changespeed
        /// </summary>
        /// <param name="increase"></param>
        public override void coscomParaControl_ChangeSpeed(bool increase, double accel)
        {
            CheckIsLegalized();            
            // Passes ID along with the command. accel is wrapped as an AccelerationValue in its
            // Exact unit; increase chooses between the increase and decrease commands.
            BasicControl.GetInstance.ExternalControl(ID, increase == true ? ExternalControlCommand.IncreaseSpeed : ExternalControlCommand.DecreaseSpeed, new MCU_VI.Logic.BaseUnits.AccelerationValue(accel, MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact));
        }

        /// <summary>
        /// Increases the acceleration
        /// </summary>
        public override void coscomParaControl_IncreaseAcceleration()
        {
            CheckIsLegalized();
            MSRInterface.GetInstance.IncreaseAcceleration();
        }


        /// <summary>
        /// repeats last update request, uses emergency update mode
        /// </summary>
        public override void coscomParaControl_Update_Start()
        {
            CheckIsLegalized();
            // Returns immediately; the work runs on the thread pool and its errors are not
            // reported back. It reads pc6Update.zip, which
            // coscomParaControl_Update_TransferUpdateFile writes on its final chunk, so that
            // transfer must finish first.
            Task.Run(() =>
            {
                string msr, hbs, swversion, error;
                byte hwBrake;
                string fi;

                Update.Instance.CheckForUpdate(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "pc6Update.zip"), out msr, out hbs, out swversion, false, out error, out hwBrake, out fi);

                GuiState.TheInstance.CurrentState = State.SoftwareUpdate;

                // lastFileType comes from the last chunk with state 1 or 2. UpdateFileAcceptNeeded
                // hands the start to the AcceptableUpdateReceived handlers. Any other type starts
                // the HBS update on a bicycle ergometer and the MSR update otherwise.
                if (lastFileType != TransferFile.UpdateFileAcceptNeeded)
                {
                    if (OptionsManagement.IsBicycleErgometer)
                    {
                        Update.Instance.StartUpdateHBS(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "pc6Update.zip"), false);
                    }
                    else
                    {
                        Update.Instance.StartUpdateMSR(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "pc6Update.zip"), false);
                    }
                }
                else
                {
                    AcceptableUpdateReceived?.Invoke(this, EventArgs.Empty);
                }
            });
        }
        
        /// <summary>
        /// Sets a filePart 
        /// </summary>
        /// <param name="data"></param>
        public override void coscomParaControl_Update_TransferUpdateFile(byte[] data, byte state, byte fileEnum)
        {
            CheckIsLegalized();

            // Chunk protocol: state 0 starts a new file, 1 appends, 2 appends the last chunk and
            // stores the file by fileEnum, and 99 sets the name for the next SelfCheckPDF. For
            // example, chunks A (0), B (1) and C (2, Logo) write A+B+C as the owner logo. fileEnum
            // is read only in states 1 and 2, so a file takes the type of its last chunk. Other
            // states are ignored.
            switch(state)
            {
                case 0:
                    // Clears first so that leftovers from an unfinished transfer are not placed in
                    // front of the new file.
                    MyUpdateFile.Clear();
                    MyUpdateFile.AddRange(data);
                    break;
                case 1:                    
                    lastFileType = (TransferFile)fileEnum;
                    MyUpdateFile.AddRange(data);
                    break;
                case 2:
                    lastFileType = (TransferFile)fileEnum;
                    MyUpdateFile.AddRange(data);
                    
                    // The personalisation folder is created on every final chunk, whatever the
                    // file type.
                    string pers = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation");
                    if (!Directory.Exists(pers))
                    {
                        Directory.CreateDirectory(pers);
                    }
                    switch ((TransferFile)fileEnum)
                    { 
                        // Both update variants go to the same zip. They differ only in how
                        // coscomParaControl_Update_Start proceeds, through lastFileType.
                        case TransferFile.UpdateFile:
                        case TransferFile.UpdateFileAcceptNeeded:
                            File.WriteAllBytes(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "pc6Update.zip"), MyUpdateFile.ToArray());
                            break;
                        case TransferFile.Logo:
                            // Clears the current owner logo first, so an empty transfer removes
                            // the logo. SetOwnerLogo(false) runs in both cases.
                            PersonalisationSettings.ClearOwnerLogo();                                                    
                            if (MyUpdateFile.Count > 0)
                            {
                                File.WriteAllBytes(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.OwnerLogoFileName), MyUpdateFile.ToArray());
                            }
                            PersonalisationSettings.SetOwnerLogo(false);
                            break;
                        case TransferFile.ReportLogo:
                            // The report logo gets no settings call: the old file is deleted, and
                            // a nonempty transfer is written under ReportLogoFileName.
                            if (File.Exists(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.ReportLogoFileName)))
                            {
                                File.Delete(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.ReportLogoFileName));
                            }                            
                            if (MyUpdateFile.Count > 0)
                            {                                
                                File.WriteAllBytes(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.ReportLogoFileName), MyUpdateFile.ToArray());                                
                            }
                            break;
                        case TransferFile.ScreenSaver:
                            // Same pattern as the owner logo: clear, write if nonempty, then
                            // SetOwnerScreenSaver(false).
                            PersonalisationSettings.ClearOwnerScreenSaver();                            
                            if (MyUpdateFile.Count > 0)
                            {
                                File.WriteAllBytes(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.OwnerScreensaverFileName), MyUpdateFile.ToArray());
                            }
                            PersonalisationSettings.SetOwnerScreenSaver(false);
                            break;
                        case TransferFile.SelfCheckPDF:                            
                            if (MyUpdateFile.Count > 0)
                            {
                                // Without a name from state 99, the name is built from the current
                                // time, the device kind (treadmill, bicycle or ladder), the model
                                // name and the serial number.
                                if(tempFileNameTransfer == "")
                                {
                                    tempFileNameTransfer = DateTime.Now.ToString("yyyyMMdd_HH-mm") + "_quasano_" + (OptionsManagement.IsTreadmill ? "treadmill_" : (OptionsManagement.IsBicycleErgometer ? "bicycle_" : "ladder_")) +
                                        ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value + "_"  + 
                                        ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_SelfCheck.pdf";
                                }
                                // CombineInsideFolder keeps the file inside the self-check folder
                                // even when the client's name holds path parts. The name is reset
                                // after use, so the next PDF without state 99 gets a generated
                                // name. An empty transfer keeps the name for the next PDF.
                                File.WriteAllBytes(CombineInsideFolder(Service.Selfcheck.SelfCheckManagement.Instance.MainFolderPath, tempFileNameTransfer), MyUpdateFile.ToArray());
                                tempFileNameTransfer = "";
                            }
                            break;
                    }

                    // Empties the buffer after storing. A fileEnum matching no case discards the
                    // collected data here.
                    MyUpdateFile.Clear();
                    break;
                case 99:
                    // Decodes the name as UTF-8. Only a SelfCheckPDF final chunk uses it.
                    tempFileNameTransfer = Encoding.UTF8.GetString(data);
                    break;
            }
        }

        /// <summary>
        /// Returns the full path of fileName under baseFolder and throws error 111 if the resolved
        /// path lies outside it. GetFullPath resolves .. segments, and the trailing separator stops
        /// a sibling folder such as Data2 from matching base Data. For example, base Data with name
        /// ..\x.pdf resolves beside Data and is rejected. A rooted name replaces the base in
        /// Path.Combine and is rejected unless it lies inside. The comparison ignores case.
        /// </summary>
        private static string CombineInsideFolder(string baseFolder, string fileName)
        {
            // A null or empty base resolves to the current working directory.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(fullBase, fileName));
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)111, "invalid file name"));
            }
            return fullPath;
        }

        private TransferFile lastFileType; //type of last uploaded file, needed for update

        /// <summary>
        /// Bytes of the incoming file, collected across transfer chunks. It is emptied at the start
        /// of a file and after the final chunk.
        /// </summary>
        private List<byte> MyUpdateFile = new List<byte>();

        /// <summary>
        /// Name for the next self-check PDF, set by state 99 and reset after a PDF is written.
        /// Empty means a name is generated.
        /// </summary>
        private string tempFileNameTransfer = "";

        /// <summary>
        /// aborts a current update which is running
        /// </summary>
        public override void coscomParaControl_Update_Abort()
        {
            CheckIsLegalized();
            Update.Instance.AbortUpdate();
        }


        /// <summary>
        /// Numbering of the fileEnum argument of coscomParaControl_Update_TransferUpdateFile. Logo,
        /// ReportLogo and ScreenSaver use the same numbers 1 to 3 as coscomParaControl_GetFile and
        /// the OWNER members of FileTypeEnum.
        /// </summary>
        public enum TransferFile
        {
            UpdateFile = 0,
            Logo = 1,
            ReportLogo = 2,
            ScreenSaver = 3,
            SelfCheckPDF = 4,
            UpdateFileAcceptNeeded = 5
        }

        public override void coscomParaControl_Get_HBS_IncompatibleHBSVersion(ref bool incompatible)
        {
            // These bicycle-only reads check the device type before legalization, so any other
            // device gets error 955 even when not legalized. The six getters below do the same.
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            incompatible = Logic.Control.Bicycle.HBSInterface.Instance.IncompatibelHBSVersion;
        }
        public override void coscomParaControl_Get_HBS_CurrentControlMode(ref byte mode)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            mode = ((byte)Logic.Control.Bicycle.HBSInterface.Instance.CurrentControlMode);
        }
        public override void coscomParaControl_Get_HBS_ActualPower(ref double power)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            power = Logic.Control.Bicycle.HBSInterface.Instance.ActualPower.GetValue(MCU_VI.Logic.BaseUnits.PowerValue.PowerUnitEnum.W);
        }
        public override void coscomParaControl_Get_HBS_ActualRPM(ref ushort rpm)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            rpm = (ushort)Logic.Control.Bicycle.HBSInterface.Instance.ActualRPM;
        }
        public override void coscomParaControl_Get_HBS_ActualTorque(ref double torque)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            torque = Logic.Control.Bicycle.HBSInterface.Instance.ActualTorque;
        }
        public override void coscomParaControl_Get_HBS_TargetPower(ref double power)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            power = Logic.Control.Bicycle.HBSInterface.Instance.TargetPower.GetValue(MCU_VI.Logic.BaseUnits.PowerValue.PowerUnitEnum.W);
        }
        public override void coscomParaControl_Get_HBS_TargetRPM(ref ushort rpm)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            rpm = ((ushort)Logic.Control.Bicycle.HBSInterface.Instance.TargetRPM);
        }
        public override void coscomParaControl_Get_HBS_TargetTorque(ref double torque)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            torque = Logic.Control.Bicycle.HBSInterface.Instance.TargetTorque;
        }

        #region HBS
        public override string HBS_GetFirmwareVersion()
        {
            // Uses the lighter CheckAuthorized, and checks it before the device type. A failure
            // talking to the HBS is recorded as error E154 in ErrorManagement and answered with an
            // empty version instead of an exception.
            CheckAuthorized();
            if(!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            try
            {
                return Logic.Control.Bicycle.HBSInterface.Instance.GetFirmwareVersion();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
            return "";
        }
        public override void HBS_GetCurrentHBSMode(out byte currentMode, out ushort param)
        {
            CheckAuthorized();
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            // Both outputs start at 0, so currentMode stays 0 when the HBS call fails; the failure
            // adds error E154.
            currentMode = 0;
            param = 0;
            try
            {
                HBSControlMode mode;
                Logic.Control.Bicycle.HBSInterface.Instance.GetCurrentHBSMode(out mode, out param);
                currentMode = (byte)mode;
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_UpdateInit()
        {
            // Same shape as every HBS command below: device type, then legalization, then the HBS
            // call. Exceptions from the call do not reach the client; each one adds error E154 to
            // ErrorManagement.
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {
                Logic.Control.Bicycle.HBSInterface.Instance.UpdateInit();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_UpdateData(byte[] update)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {

                // The update bytes are passed on unchanged.
                Logic.Control.Bicycle.HBSInterface.Instance.UpdateData(update);
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_Reset()
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {

                Logic.Control.Bicycle.HBSInterface.Instance.Reset();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_UpdateEnd()
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {
                Logic.Control.Bicycle.HBSInterface.Instance.UpdateEnd();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_DecPower()
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {

                Logic.Control.Bicycle.HBSInterface.Instance.DecPower();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_HoldLoad()
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {

                Logic.Control.Bicycle.HBSInterface.Instance.HoldLoad();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_IncPower()
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {

                Logic.Control.Bicycle.HBSInterface.Instance.IncPower();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_SetPower(double target)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {

                // target is wrapped in a PowerValue through its single-argument constructor.
                Logic.Control.Bicycle.HBSInterface.Instance.SetPower(new MCU_VI.Logic.BaseUnits.PowerValue(target));
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_SetTorque(double torque)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {

                Logic.Control.Bicycle.HBSInterface.Instance.SetTorque(torque);
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_SetRev(int rev)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {

                Logic.Control.Bicycle.HBSInterface.Instance.SetRev(rev);
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_IncTorque()
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {

                Logic.Control.Bicycle.HBSInterface.Instance.IncTorque();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }

        public override void HBS_SetGear(byte gear)
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {
                // Gear changes go to BEControl rather than the HBS interface, with the same E154
                // handling.
                MCU_VI.Logic.Control.BEControl.GetInstance.SetGear(gear);
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }

        public override void HBS_DecTorque()
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {
                Logic.Control.Bicycle.HBSInterface.Instance.DecTorque();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_IncRPM()
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {
                Logic.Control.Bicycle.HBSInterface.Instance.IncRPM();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        public override void HBS_DecRPM()
        {
            if (!(OptionsManagement.IsBicycleErgometer))
            {
                throw new XDOPDeviceException(new XDOPErrorCode((ErrorCodeEnum)955, "wrong device type"));
            }
            CheckIsLegalized();
            try
            {
                Logic.Control.Bicycle.HBSInterface.Instance.DecRPM();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, "", -1, true, "");
            }
        }
        #endregion

        /// <summary>
        /// Initiates a an elvation reference
        /// </summary>
        public override void coscomParaControl_StartElevationReference()
        {
            CheckIsLegalized();
            MSRInterface.GetInstance.StartElevationReference();
        }

        /// <summary>
        /// Aborts the current elevation reference
        /// </summary>
        public override void coscomParaControl_AbortElevationReference()
        {
            CheckIsLegalized();
            MSRInterface.GetInstance.AbortElevationReference();
        }

        /// <summary>
        /// Elevation up
        /// </summary>
        public override void coscomParaControl_ElevationUp()
        {
            CheckIsLegalized();
            MSRInterface.GetInstance.ElevationUp();
        }

        /// <summary>
        /// Elevation down
        /// </summary>
        public override void coscomParaControl_ElevationDown()
        {
            CheckIsLegalized();
            MSRInterface.GetInstance.ElevationDown();
        }

        /// <summary>
        /// Sets a new para control goal of the running machine
        /// </summary>
        /// <param name="goalSetting"></param>
        public override void coscomParaControl_SetRMGoal(string goalSetting)
        {
            CheckIsLegalized();
            ChangeableDisplay.ChangeableDisplayParameter ch;
            RMParameterGoal gg = null;
            // Parses the goal text into a parameter, a position and a goal object, and applies all
            // three together through PC6RM_Goal.
            var temppos = ChangeableDisplay.ParsePC6SwitchParameter(goalSetting, out ch, out gg);
            ChangeableDisplay.PC6RM_Goal(ch,temppos, gg);
        }

        /// <summary>
        /// Gets the running state of the summary timeout
        /// </summary>
        /// <param name="isRunning"></param>
        public override void coscomParaControl_Get_SummaryTimeoutRunning(ref bool isRunning)
        {
            // Reports running as the negation of SummaryTimeoutIsDisabled, without a legalization
            // check.
            isRunning = !Summary.Instance.SummaryTimeoutIsDisabled;
        }

        /// <summary>
        /// sets the running state of the summary timeout
        /// </summary>
        /// <param name="isRunning"></param>
        public override void coscomParaControl_Set_SummaryTimeoutRunning(bool isRunning)
        {
            CheckIsLegalized();
            // Only disabling has an effect; a request with true is accepted and does nothing.
            if (!isRunning)
            {
                Summary.Instance.SetTimeouttimerDisabled();
            }
        }
        #region ChallengeRegion

        /// <summary>
        /// Occurs when hr search active changes
        /// </summary>
        private void Instance_DoScanChanged(object sender, EventArgs e)
        {
            Update_coscomParaControl_HRSearchActive(HeartRateManager.Instance.DoScan);
        }

        /// <summary>
        /// Occurs when hydraulic values changed
        /// </summary>
        private void Instance_HydraulicValuesChanged(object sender, Service.Hydraulic.HydraulicCommunication.HydraulicEventArgs e)
        {
            Update_coscomParaControl_HydraulicOptions(e.PC6Sync);
        }


        /// <summary>
        /// Occurs when a parameter or goalvalue is changed in GUI
        /// </summary>
        private void ChangeableDisplay_ParameterOrGoalChanged(object sender, EventArgs e)
        {
            // The sender must be the ChangeableDisplay that changed; its PC6 sync text is
            // forwarded.
            Update_coscomParaControl_ChangeableDisplay(((ChangeableDisplay)sender).GetParameterPC6Sync());
        }

        /// <summary>
        /// Occurs when the running machine position control changes
        /// </summary>
        private void Instance_PositionChanged(object sender, MCU_VI.Logic.Control.Treadmill.PositionControl.PositionControl.EventArgsPositionChanged e)
        {

            // Exceptions from sending the position are logged and dropped, so they do not
            // propagate back into PositionControl.
            try
            {
                Update_coscomParaControl_PositionControlPosition(e.Position);
            }
            catch(Exception eee)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error event handler position control pc6 device: " + eee.Message,
                    "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Communication\\Protocols\\Remote\\coscomParaControl_Service_DeviceImplementation.cs");
            }
        }      

        private void Instance_PositionSettingsChanged(object sender, EventArgs e)
        {
            string s = PositionControl.Instance.SettingsString + Environment.NewLine + PositionControl.Instance.SettingsModeFixed.ToCoscom() + Environment.NewLine + (PositionControl.Instance.InitWarningDone == true ? "1" : "0");
            Update_coscomParaControl_PositionControlSettings(s);
        }

        /// <summary>
        /// Setting selects the target: 0 state, 1 mode, 2 bicycle flag, 3 init warning. For 2 and 3
        /// only a ValueToSet of 1 means true, and other settings are ignored. Values are cast to
        /// the enums without a range check.
        /// </summary>
        public override void SetPositionControl(byte Setting, byte ValueToSet)
        {
            CheckIsLegalized();
            if (Setting == (byte)0)
            {
                // ValueToSet shall have be numeric type of enum PositionControl.State
                // the cast shall occur msr thread independent, otherwise this could then be handled as a state change
                PositionControl.Instance.SetState((PositionControl.State)ValueToSet, false, false, true);
            }
            if (Setting == (byte)1)
            {
                PositionControl.Instance.CurrentMode = (PositionControl.Mode)ValueToSet;
            }
            if (Setting == (byte)2)
            {
                PositionControl.Instance.SetIsBicycle(ValueToSet == 1, true);
            }
            if (Setting == (byte)3)
            {
                PositionControl.Instance.SetInitWarning(ValueToSet == 1, false);
            }
        }

        private void Instance_TargetTorqueChanged(object sender, double e)
        {
            if (OptionsManagement.IsBicycleErgometer)
            {
                Update_coscomParaControl_HBS_TargetTorque(e);
            }
        }
        private void Instance_TargetRPMChanged(object sender, double e)
        {
            if (OptionsManagement.IsBicycleErgometer)
            {
                // The cast to ushort truncates the RPM to a whole number, so 72.9 becomes 72.
                Update_coscomParaControl_HBS_TargetRPM((ushort)e);
            }
        }
        private void Instance_ActualTorqueChanged(object sender, double e)
        {
            if (OptionsManagement.IsBicycleErgometer)
            {
                Update_coscomParaControl_HBS_ActualTorque(e);
            }
        }
        private void Instance_ActualRPMChanged(object sender, double e)
        {
            if (OptionsManagement.IsBicycleErgometer)
            {
                Update_coscomParaControl_HBS_ActualRPM((ushort)e);
            }
        }
        private void Instance_TargetPowerChanged(object sender, Control.Bicycle.PowerValueEventArgs e)
        {
            if (OptionsManagement.IsBicycleErgometer)
            {
                // Power is sent in watts.
                Update_coscomParaControl_HBS_TargetPower(e.NewValue.GetValue(MCU_VI.Logic.BaseUnits.PowerValue.PowerUnitEnum.W));
            }
        }
        private void Instance_ActualPowerChanged(object sender, Control.Bicycle.PowerValueEventArgs e)
        {
            if (OptionsManagement.IsBicycleErgometer)
            {
                Update_coscomParaControl_HBS_ActualPower(e.NewValue.GetValue(MCU_VI.Logic.BaseUnits.PowerValue.PowerUnitEnum.W));
            }
        }

        #endregion

        #region user and id region

        /// <summary>
        /// Deletes a hu profile
        /// </summary>
        /// <param name="ID"></param>
        public override void coscomParaControl_DeleteUserProfile(uint ID)
        {
            // Deletes the first profile with a matching ID. An unknown ID and any exception are
            // both silent, so the client gets no failure signal.
            CheckIsLegalized();
            try
            {
                BasicProfile selected = null;
                foreach (BasicProfile bp in ProfileManagement.Instance.AvailableUserProfiles)
                {
                    if (bp.ID == ID)
                    {
                        selected = bp;
                        break;
                    }
                }

                if (selected != null)
                {
                    ProfileManagement.Instance.DeleteUserProfile(selected);
                }
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Adds a new profile to the profile lists, also the enw profile will be transfered to para client
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="success"></param>
        public override void coscomParaControl_AddUserProfile(string profile, ref bool success)
        {
            // A profile with ID 0 gets an ID from BasicProfile.GetNextID before saving. success is
            // the inverse of the out flag from SaveUserProfile, and only when that flag is false
            // is the profile also added to the list. Any exception, parsing included, gives
            // success false.
            CheckIsLegalized();
            try
            {
                bool b;
                BasicProfile bp = BasicProfile.LoadFromText(profile, false, true);
                if(bp.ID == 0)
                {
                    bp.ID = BasicProfile.GetNextID();
                }
                ProfileManagement.Instance.SaveUserProfile(bp, out b);
                if(!b)
                {
                    ProfileManagement.Instance.AddUserProfileToList(bp);
                }
                success = !b;
            }
            catch (Exception)
            {
                success = false;
            }
        }

        /// <summary>
        /// Cursor for coscomParaControl_GetUserProfile, shared by all calls on this instance.
        /// </summary>
        private int LastGetUserProfileIndex = 0;
        /// <summary>
        /// Time of the last GetUserProfile call; it stays MinValue until the first call.
        /// </summary>
        private DateTime LastGetUserProfile = DateTime.MinValue;

        /// <summary>
        /// Gets the user profiles one after another, an empty string marks the end
        /// </summary>
        /// <param name="profile"></param>
        public override void coscomParaControl_GetUserProfile(ref string profile)
        {
            // Returns one profile per call, then an empty string after the last, which also
            // rewinds the cursor. With three profiles, calls give profiles 0, 1 and 2, then an
            // empty string, then profile 0 again. A gap of more than 20 seconds since the previous
            // call also restarts at profile 0, so an abandoned listing does not resume midway.
            CheckIsLegalized();
            if (LastGetUserProfile != DateTime.MinValue)
            {
                if (DateTime.Now.Subtract(LastGetUserProfile).TotalSeconds > 20)
                {
                    LastGetUserProfileIndex = 0;
                }
            }
            LastGetUserProfile = DateTime.Now;

            if (LastGetUserProfileIndex >= ProfileManagement.Instance.AvailableUserProfiles.Count)
            {
                profile = "";
                LastGetUserProfileIndex = 0;
                return;
            }

            profile = ProfileManagement.Instance.AvailableUserProfiles[LastGetUserProfileIndex].GetProfileAsString(true);
            LastGetUserProfileIndex++;
        }

        /// <summary>
        /// fileEnum of the transfer in progress; -1 means none yet.
        /// </summary>
        private int LastFileEnum = -1;
        /// <summary>
        /// Kept between calls so that later calls continue the same file; state 9 below covers a
        /// null value.
        /// </summary>
        private byte[] currentTransferFile = null; //the current File which is transfered
        private uint sent = 0; //number of bytes already sent
        /// <summary>
        /// Get a file for user
        /// </summary>
        /// <param name="fileEnum"></param>
        /// <param name="data"></param>
        public override void coscomParaControl_GetFile(byte fileEnum, out byte[] data, out byte state)
        {

            // Sends a personalisation, report, workout or service file in chunks. State 0 marks
            // the first chunk, 1 a middle chunk, 2 the last chunk, and 9 no file available, which
            // includes fileEnum values outside 1 to 6.
            CheckIsLegalized();
            data = new byte[0];
            state = 0;

            // A new file is read when none is loaded, when another fileEnum is requested, or when
            // the previous file was fully sent. Requesting the same file again after its last
            // chunk therefore starts it over.
            if (currentTransferFile == null || fileEnum != LastFileEnum || sent >= currentTransferFile.Length)  //if we must create a new file 
            {
                currentTransferFile = null;
                LastFileEnum = fileEnum;
                sent = 0;
                switch (fileEnum)
                {
                    case 1:
                        // here we write the logo file to the device
                        if (File.Exists(PersonalisationSettings.PathOwnerLogo))
                        {
                            currentTransferFile = File.ReadAllBytes(PersonalisationSettings.PathOwnerLogo);
                        }
                        break;
                    case 2:
                        // here we write the report logo file to the device
                        if (File.Exists(PersonalisationSettings.PathReportLogo))
                        {
                            currentTransferFile = File.ReadAllBytes(PersonalisationSettings.PathReportLogo);
                        }
                        break;
                    case 3:
                        // here we write the screensaver file to the device
                        if (File.Exists(PersonalisationSettings.PathOwnerScreensaver))
                        {
                            currentTransferFile = File.ReadAllBytes(PersonalisationSettings.PathOwnerScreensaver);
                        }
                        break;
                    case 4:
                        // export Report
                        if (Service.Print.Instance.PDFCreated)
                        {
                            // The report is sent as the UTF-8 bytes of ResultXML, and only once a
                            // PDF has been created; case 5 has the same precondition.
                            currentTransferFile = Encoding.UTF8.GetBytes(Service.Print.Instance.ResultXML);
                        }
                        break;
                    case 5:
                        // export workout csv
                        if (Service.Print.Instance.PDFCreated)
                        {
                            currentTransferFile = Recording.WorkoutRecording.GetInstance.GetCSVBytes();
                        }
                        break;
                    case 6:
                        //export service files (PDFs)
                        if (Logic.Service.Selfcheck.SelfCheckManagement.Instance.TempLogFileReady)
                        {
                            currentTransferFile = Logic.Service.Selfcheck.SelfCheckManagement.Instance.MyData.ToArray();
                        }
                        break;
                }
            }
           //now we do the file transfer
            if (currentTransferFile != null)
            {
                // Chunks are 102400 bytes. With a 250000-byte file, the first call sends 102400
                // bytes with state 0, the second 102400 with state 1, and the third the last 45200
                // with state 2. A file of up to 102400 bytes goes in one chunk with state 2, and
                // an empty file sends nothing with state 0.
                byte[] buff = new byte[102400]; //takes value of data...
                if (sent < currentTransferFile.Length)
                {
                    if ((sent + 102400) >= currentTransferFile.Length)
                    {
                        buff = new byte[currentTransferFile.Length - sent];
                        Array.Copy(currentTransferFile, sent, buff, 0, currentTransferFile.Length - sent);
                        state = 2;
                        sent = (uint)currentTransferFile.Length;
                    }
                    else
                    {
                        Array.Copy(currentTransferFile, sent, buff, 0, 102400);
                        state = (byte)(sent == 0 ? 0 : 1);
                        sent += 102400;
                    }
                    data = buff;
                }
            }
            else
            {
                state = 9; //no file available
            }
        }

        #endregion
        /// <summary>
        /// gets the current rfid Tag
        /// </summary>
        /// <param name="rfid"></param>
        public override void coscomParaControl_Get_CurrentRFID(ref string rfid)
        {
            // The RFID and NFC calls below answer without a legalization check.
            rfid = NFC.NFC.Instance.CurrentID;
        }

        /// <summary>
        /// Sets an rfid tag given by the remote client
        /// </summary>
        /// <param name="newRFID"></param>
        public override void coscomParaControl_RFIDChanged(string newRFID)
        {
            NFC.NFC.Instance.SetExtRFID(newRFID);
        }

        /// <summary>
        /// Gets the NFC available status
        /// </summary>
        /// <param name="available"></param>
        public override void coscomParaControl_Get_NFCAvailable(ref bool available)
        {
            available = NFC.NFC.Instance.IsOpen;
        }
        #region ui
        /// <summary>
        /// Set the device locked state
        /// </summary>
        /// <param name="deviceLocked"></param>
        public override void coscomParaControl_Set_DeviceLocked(bool deviceLocked)
        {

            // Locking always switches to the locked screen. Unlocking acts only when the GUI is
            // currently locked, and any other unlock request does nothing.
            CheckIsLegalized();
            if (deviceLocked)
            {
                GuiState.TheInstance.CurrentState = State.TreadmillLocked;
                Update_coscomParaControl_DeviceLocked(true);
            }
            else if (GuiState.TheInstance.CurrentState == State.TreadmillLocked)
            {
                // here we actively want to unlock the treadmill
                if (GuiState.TheInstance.OldState == State.Unset)
                {
                    // if treadmill was not initialized now go to safety messages
                    GuiState.TheInstance.CurrentState = State.InitialSafetyMessages;
                }
                else
                {
                    // if treadmill was already initialized now go to main menu
                    GuiState.TheInstance.CurrentState = State.MainMenu;
                }
                Update_coscomParaControl_DeviceLocked(false);
            }
        }

        /// <summary>
        /// returns Device lock state
        /// </summary>
        /// <param name="locked"></param>

        public override void coscomParaControl_Get_DeviceLocked(ref bool locked)
        {
            // The lock state is derived from the current GUI state only.
            locked = GuiState.TheInstance.CurrentState == State.TreadmillLocked;
        }

        public event EventHandler UnlockDevice;

        /// <summary>
        /// Reports only transitions into or out of the locked state, whatever caused them. Changes
        /// between two other states send nothing.
        /// </summary>
        private void TheInstance_GuiStateChanged(object sender, GuiStateChangedEventArgs e)
        {
            if(e.NewState == State.TreadmillLocked && e.OldState != State.TreadmillLocked)
            {
                Update_coscomParaControl_DeviceLocked(true);
            }
            else if (e.NewState != State.TreadmillLocked && e.OldState == State.TreadmillLocked)
            {
                Update_coscomParaControl_DeviceLocked(false);
            }
        }

        private void GetInstance_ManufacturerOptionsChanged(object sender, EventArgs e)
        {
            // Sends the manufacturer variant of the options export, the same text
            // coscomParaControl_Get_FactoryOptions returns.
            Update_coscomParaControl_FactoryOptions(OptionsManagement.GetInstance.GetExportOptionsAsString(true,true));
        }

        private void GetInstance_TestChanged(object sender, EventArgs e)
        {
            // Sends the same string coscomParaControl_Get_UKKResult returns.
            Update_coscomParaControl_UKKResult(Test_UKK.GetInstance.ToPC6String());
        }

        internal override void coscomParaControl_Get_UKKResult(ref string result)
        {
            CheckIsLegalized();
            result = Test_UKK.GetInstance.ToPC6String();
        }
        #endregion

        /// <summary>
        /// Current user data changed
        /// </summary>
        private void CurrentUserData_Changed(object sender, EventArgs e)
        {
            Update_coscomParaControl_UserData(Service.DisplayOptionsManagement.GetInstance.CurrentUserData.GetXDOPString());
        }

        /// <summary>
        /// call from Timer
        /// </summary>
        private void GetInstance_SecondTimer(object sender, EventArgs e)
        {
            // Counts timer ticks and resends the heart-rate sender list on every second tick, then
            // restarts the count: ticks 1 and 2 send at 2, ticks 3 and 4 send at 4.
            CountSecondsTillLastUpdate++;

            if (CountSecondsTillLastUpdate == 2)
            {
                Update_coscomParaControl_HeartRateSenders(HeartRateManager.Instance.getParaControlDevices());
                CountSecondsTillLastUpdate = 0;
            }
        }

        /// <summary>
        /// Timeout disabled changed
        /// </summary>
        private void Instance_SummaryTimeoutDisabledChanged(object sender, EventArgs e)
        {
            Update_coscomParaControl_SummaryTimeoutRunning(!Summary.Instance.SummaryTimeoutIsDisabled);
        }
        /// <summary>
        /// Ticks since the last periodic sender update. It runs from 0 to 2, and only
        /// GetInstance_SecondTimer uses it.
        /// </summary>
        private int CountSecondsTillLastUpdate;

        /// <summary>
        /// Sets the initial safety messages back to the state before signing in
        /// </summary>
        public override void coscomParaControl_ResetManufacturer()
        {
            CheckIsLegalized();
            OptionsManagement.GetInstance.ResetToManufacturer();
        }

        /// <summary>
        /// Sets the current user option state to the manufacturer state
        /// </summary>
        public override void coscomParaControl_SetManufacturer()
        {
            CheckIsLegalized();
            OptionsManagement.GetInstance.SetToManufacturer();

        }

        #region finalization

        /// <summary>
        /// called if application is closed by alt f 4 or by close button
        /// </summary>
        private void Current_Exit(object sender, EventArgs e)
        {
            // Only sets the flag. DoUpdate sees it at its next loop test, within about 333 ms, and
            // ends the thread.
            Abort = true;
        }
        #endregion

        /// <summary>
        /// call from Timer thread on device
        /// </summary>
        public void StartService()
        {
            // Clears Abort and starts the workout info thread unless one exists. The lock pairs
            // with the one in DoUpdate that clears TaskUpdate, so a second call while the thread
            // runs starts no second thread.
            lock (this)
            {
                Abort = false;
                if (TaskUpdate == null)
                {
                    TaskUpdate = new Thread(DoUpdate);
                    TaskUpdate.Start();
                }
            }
        }

        /// <summary>
        /// Handle of the running update thread, null when none runs; both places that change it
        /// hold lock(this).
        /// </summary>
        Thread TaskUpdate;

        private delegate void VoidDelegate();

        /// <summary>
        /// GetInfo receives this by reference on every DoUpdate round and can change it, which
        /// carries state from one round to the next.
        /// </summary>
        public string lastProfileSend = "";
        
        /// <summary>
        /// called when MCU sends profile option changed
        /// </summary>
        private void GetInstance_OptionsSaved(object s, EventArgs ee)
        {
            // Builds and sends the export on the thread pool, so the code raising OptionsSaved
            // does not wait for it.
            Task.Run(() => {
                Update_coscomParaControl_Options(OptionsManagement.GetInstance.GetExportOptionsAsString(true, false));
            });
        }

        /// <summary>
        /// called when MCU sends Error or Error changed
        /// </summary>
        private void GetInstance_CurrentErrorsChanged(object s, EventArgs ee)
        {
            // Serves both the error and the service-note events, sending the full error string
            // each time.
            Update_coscomParaControl_Errors(ErrorManagement.GetInstance.GetErrorsAsString());
        }


        /// <summary>
        /// called when update progress changes
        /// </summary>
        private void Update_UpdateProgress(object s, UpdateProgressEventArgs ee)
        {
            // The text is mode;percent;loop count, with the mode as its integer value. An error
            // replaces the percent with 101, as in 1;101;0, a value above any full percentage.
            if(ee.UpdateError)
            {
                Update_coscomParaControl_UpdateProgress(((int)(ee.CurrentUpdateMode)) + ";" + 101 + ";" + ee.UpdateLoopCount);
            }
            else
            {
                Update_coscomParaControl_UpdateProgress(((int)(ee.CurrentUpdateMode)) + ";" + (int)(ee.Percent) + ";" + ee.UpdateLoopCount);
            }
        }

        /// <summary>
        /// Body of the background thread: it sends the current workout info, then sleeps 333 ms,
        /// until Abort is set. Exceptions in a round are swallowed so that one failed send does not
        /// end the thread. On exit it clears TaskUpdate under the lock, letting StartService create
        /// a new thread later.
        /// </summary>
        private void DoUpdate()
        {
            while (!Abort)
            {
                try
                {
                    String s = RMControl.GetInstance.CurrentWorkoutInfo.GetInfo(false, ref lastProfileSend);
                    Update_coscomParaControl_WorkoutInfo(s);
                }
                catch (Exception eee)
                {

                }
                Thread.Sleep(333);
            }
            lock (this)
            {

                TaskUpdate = null;
            }
        }

        /// <summary>
        /// Stop flag for DoUpdate, set by the application-exit handler and cleared by StartService.
        /// </summary>
        public bool Abort;
    }
}
