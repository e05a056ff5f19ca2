using CodeGenerator;
using log4net.Core;
using MCU_VI.GUI;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Service;
using static MCU_VI.Logic.Communication.Protocols.coscomv4_Service_DeviceImplementation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using XDOP;
using XDOP.Core;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;

namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Interface to the MSR. Convert the MSR's weakly typed functions to strongly typed variables.
    /// </summary>
    public partial class MSRInterface : IMSRInterface
    {
        /// <summary>
        /// Returns true only when a transport connected, the control and firmware update services
        /// exist and the firmware and FI checks passed. Every failure path clears InTryConnect and
        /// ConnectWasGood under the lock. errorMessage holds a GUI string describing the failure.
        /// </summary>
        public bool TryConnect(string ip, string port, out string errorMessage, bool useTLS)
        {
            errorMessage = "";
            lock (this)
            {
                // Already connected and online: nothing is reconnected and errorMessage stays
                // empty.
                if (ConnectWasGood && IsOnline)
                {
                    return true;
                }
                // Only one attempt runs at a time, and a second caller gets false with
                // "AlreadyConnecting". InTryConnect is not cleared here, so a hung attempt keeps
                // blocking. After 2 minutes the hang is logged once and the timestamp restarts, so
                // the log repeats at most every 2 minutes.
                if (InTryConnect)
                {
                    if ((DateTime.Now - LastTryConnectStart).TotalMinutes > 2)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Try connect hangs? " + (DateTime.Now - LastTryConnectStart).TotalMinutes.ToString("N2"));
                        LastTryConnectStart = DateTime.Now;
                    }
                    errorMessage = GuiHelper.GetString("AlreadyConnecting");
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "already in e153 reset: " + (DateTime.Now - LastTryConnectStart).TotalSeconds + " s");
                    return false;
                }
                // These are set before leaving the lock so no other caller can start a parallel
                // attempt.
                LastTryConnectStart = DateTime.Now;
                ConnectWasGood = false;
                InTryConnect = true;
            }
            try
            {
                // Cleanup failures are swallowed so a new connection is still attempted.
                try
                {
                    bool restartCommunicationThread = false;
                    lock (this)
                    {
                        //dispose the old device if existing
                        if (MyMSRDevice != null)
                        {
                            // Abort tells running worker threads to stop. The hydraulic thread
                            // gets up to 2 s to end and is dropped either way.
                            Abort = true;
                            if (MyMSRDevice.ConnectionStatus != null)
                            {
                                // Unsubscribed before disposing so status changes of the old
                                // device no longer reach this object.
                                MyMSRDevice.ConnectionStatus.ConnectionStatusFlagChanged -= ConnectionStatus_ConnectionStatusFlagChanged;
                            }
                            MyMSRDevice.DisposeDevice();
                            MyMSRDevice = null;
                            restartCommunicationThread = true; //restart, because it crashed in case the MSR was dead, not sure why.
                        }

                        if (HydraulicThread != null)
                        {
                            Abort = true;
                            HydraulicThread.Join(2000);
                            HydraulicThread = null;
                        }
                    }
                    if (restartCommunicationThread)
                    {
                        // The pause happens only when an old device was disposed.
                        Thread.Sleep(200);
                    }
                    DisposeDevice(false, false);
                }
                catch (Exception)
                {
                }
                // Abort is cleared only after old threads were told to stop, so threads started
                // later in this attempt run.
                LatestMSRKeyState = 0;
                Abort = false;
                ITransport t = null;
                List<ITransport> CoSeMDevices;
                lock (this)
                {
                    MyMSRDevice = new XDOP.quasano_com.device.InternalMCU6_1();
                }
                // Version flags are reset on every attempt before the checks below set them again.
                InvalidMSRVersionFound = false;
                IsVersion0065or0068 = false;
                InvalidFiVersionFound = false;
                //get the communication port
                if (OptionsManagement.GetInstance.IsParaControl(false) && OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156))
                {
                    //serial or TCP connection
                    ip = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(OptionString))).Value;
                    // The option value "port baud" with a space selects serial, e.g. "COM3 115200"
                    // -> ["COM3", "115200"]. The second token goes through uint.Parse, and a
                    // failure there ends the attempt in the outer catch. A value without a space
                    // is a TCP host, and the port is always 10006. The ip and port arguments are
                    // overwritten in this branch and unused in the other.
                    string[] ipp = ip.Split(new string[] { " " }, StringSplitOptions.None);
                    if (ipp.Length > 1)
                    {
                        CoSeMDevices = SerialTransport.getIXDOPComs(new SerialTransportParameter(ipp[0], uint.Parse(ipp[1])));
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "msr open on:" + ipp[0] + ", " + ipp[1]);
                    }
                    else
                    {
                        port = "10006";
                        CoSeMDevices = new List<ITransport>();
                        TCPTransport tcpTransport = new TCPTransport(new TCPTransportParameter(ip, port));
                        CoSeMDevices.Add(tcpTransport);
                        // TLS 1.2 is set process-wide whether or not useTLS is true.
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                        if (useTLS)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "msr open tls:" + (Security.Instance.clientCert != null) + ", " + (Security.Instance.rootCert != null));
                            tcpTransport.SetTLS(Security.Instance.clientCert, Security.Instance.rootCert);
                        }
                    }
                }
                else
                {
                    //Normal connection
                    ushort vendorId = 0x00DD; //CoSeM
                    ushort productID = 0x04D8; //Evaluation Board
                    // Serial ports are filtered by vendor and product ID.
                    CoSeMDevices = SerialTransport.getIXDOPComs(new SerialTransportParameter("COM11", 6844515), vendorId, productID);
                }

                // No port found: report disconnected and clear the flags.
                if (CoSeMDevices.Count == 0)
                {
                    //no port found
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "No MSR Port found for connecting");
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "No MSR Port found for connecting");
                    lock (this)
                    {
                        MyMSRDevice = null;
                        Abort = true;
                    }
                    if (ConnectionChanged != null)
                    {
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                    }
                    lock (this)
                    {
                        InTryConnect = false;
                        errorMessage = GuiHelper.GetString("PortNotFound");
                        ConnectWasGood = false;
                        return false;
                    }
                }

                //try to connect
                foreach (ITransport trans in CoSeMDevices)
                {
                    try
                    {
                        t = trans;
                        ProtocolOptions popt = new ProtocolOptions();
                        // The first attempt in the process gets a 10 s message timeout and later
                        // attempts get 2 s. IsFirstTry is cleared before Connect, so a failed
                        // first attempt still uses up the long timeout.
                        popt.MessageTimeout = ((IsFirstTry) ? 10000 : 2000);
                        IsFirstTry = false;
                        popt.ServiceDescriptionMessageTimeout = 12000;
                        popt.ChecksumIsMandatory = true;
                        // A transport id still registered from a previous attempt is disposed
                        // first, and errors there are ignored.
                        int trtransportId = Core.GetInstance.GetTransportId(t);
                        if (trtransportId != -1)
                        {
                            try
                            {
                                Core.GetInstance.DisposeTransportID(trtransportId);
                                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "msr connect: dispose old id");
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // After a Connect that throws, MyMSRDevice is null, so the remaining
                        // transports skip Connect and the check below reports failure. On success
                        // the loop stops at the first transport that connected.
                        if (MyMSRDevice != null)
                        {
                            MyMSRDevice.Connect(t, popt);
                            break;
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Instance.Log(Logger.LogLevel.LongTerm, "try connect error: " + exc.Message + exc.StackTrace);
                        errorMessage = GuiHelper.GetString("ErrorConnecting");
                        try
                        {
                            if (t != null)
                            {
                                t.Close(); //maybe not?... not sure
                            }
                        }
                        catch (Exception)
                        {
                        }
                        MyMSRDevice = null;
                    }
                }
                // Connection failed on every transport.
                if (MyMSRDevice == null)
                {
                    //no connection possible
                    MyMSRDevice = null;
                    Abort = true;
                    if (ConnectionChanged != null)
                    {
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                    }
                    //Is needed! (kills mcu5.exe...):
                    lock (this)
                    {
                        InTryConnect = false;
                        ConnectWasGood = false;
                        return false;
                    }
                }


                MyDiagService = null;
                foreach (IServiceObjectMSR so in MyMSRDevice.Services)
                {
                    if (so.ServiceType == InternalControl.CodeGeneratorServiceType)
                    {
                        //Only one Instance
                        MyInternalControlService = (ISInternalControl)so;
                    }
                    else if (so.ServiceType == Diagnose.CodeGeneratorServiceType)
                    {
                        //Only one Instance
                        MyDiagService = (ISDiagnose)so;
                    }
                    else if (so.ServiceType.Substring(0, so.ServiceType.Length - 1)
                            == FirmwareUpdate.CodeGeneratorServiceType.Substring(0,
                                    FirmwareUpdate.CodeGeneratorServiceType.Length - 1))
                    {
                        //More than one Instance!
                        //Only the Instance with the hightest version number is recognized in this service object!
                        int serviceTypeNumber = int.Parse(FirmwareUpdate.CodeGeneratorServiceType.Substring(FirmwareUpdate.CodeGeneratorServiceType.Length - 1));
                        int serviceVersionNumber = int.Parse(so.ServiceType.Substring(so.ServiceType.Length - 1));
                        if (serviceVersionNumber == 1 || serviceVersionNumber == serviceTypeNumber)
                        {
                            MyFirmwareUpdateService = (ISFirmwareUpdate)so;
                        }
                    }
                }

                // Control and firmware update services are required. The diagnose service is
                // optional and checked for null wherever it is used.
                if ((MyInternalControlService == null) || (MyFirmwareUpdateService == null))
                {
                    try
                    {
                        lock (this)
                        {
                            Logger.Instance.Log(Logger.LogLevel.LongTerm, "MSR no services: " + MyMSRDevice.Services.Count +
                                "not found: " + (MyInternalControlService == null) + ", " + (MyFirmwareUpdateService == null));
                            if (MyMSRDevice != null)
                            {
                                MyMSRDevice.DisposeDevice();
                            }
                            errorMessage = GuiHelper.GetString("ServicesNotFound");
                            Abort = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    lock (this)
                    {
                        MyMSRDevice = null;
                    }
                    lock (this)
                    {
                        InTryConnect = false;
                        ConnectWasGood = false;
                        return false;
                    }
                }
                MyInternalControlService.ShutdownChanged += MyInternalControlService_ShutdownChanged;

                MyFirmwareUpdateService.GetFirmwareVersion(ref CurrentFirmwareVersion);

                if (MyDiagService != null)
                {
                    MyDiagService.PBchargeStateChanged += MyDiagService_PBchargeStateChanged;
                    MyDiagService.PBconnectedChanged += MyDiagService_PBconnectedChanged;
                }
                ((OptionString)OptionsManagement.GetInstance.GetOption(
                    OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002, typeof(OptionString))).Value = CurrentFirmwareVersion;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "MSR version found: " + CurrentFirmwareVersion);
                if (MyDiagService != null)
                {
                    try
                    {
                        // Logging diagnose status is best effort.
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "MSR status: display: " + MyDiagService.DPconnected + ", fram: " + MyDiagService.FRAMconnected + ", power board: " + MyDiagService.PBconnected);
                    }
                    catch (Exception)
                    {

                    }
                }

                // Firmware ending in 0065 or 0068 is rejected. The GUI switches to software update
                // and the oil interval is only logged.
                if (CurrentFirmwareVersion.EndsWith("0065") || CurrentFirmwareVersion.EndsWith("0068"))
                {
                    //may run on 1.2n only!!!
                    InvalidMSRVersionFound = true;
                    errorMessage = GuiHelper.GetString("InvalidMSR");
                    IsVersion0065or0068 = true;
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_MSRV, GuiHelper.GetString("UpdateNewMSRText"));
                    try
                    {
                        string restOfOil = "";
                        MyInternalControlService.GetOptionParameter("OilInterval", ref restOfOil);
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm,
                            "Info version 0065 or 0068, oil was: " + restOfOil);
                    }
                    catch (Exception)
                    {
                    }

                    if (InvalidMSRVersion != null)
                    {
                        InvalidMSRVersion(this, new EventArgs());
                    }
                    lock (this)
                    {
                        InTryConnect = false;
                        GuiState.TheInstance.CurrentState = State.SoftwareUpdate;
                        ConnectWasGood = false;
                        return false;
                    }


                }

                // Para control has no separate software version, so "n/a" is stored.
                if (OptionsManagement.GetInstance.IsParaControl(true))
                {
                    //old para control is removed so no newer msr boards can be developed
                    ((OptionString)OptionsManagement.GetInstance.GetOption(
                        OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001, typeof(OptionString))).Value = "n/a";
                }
                //Version check:
                string updateTargetVersionString = "";
                string install = "";
                string msiUrl = "";
                string exeUrl = "";
                byte state = 1;
                string unpackCMD;
                int opMode = OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_Operation_Mode_997);
                // Operation modes 3 and 4 skip the firmware version check entirely.
                if (opMode != 3 && opMode != 4)
                {
                    //happens in Bicycle program as well.
                    if (Service.Update.Update.Instance.CheckForUpdate(null, out install, out msiUrl, out exeUrl, true, out unpackCMD, out state, out updateTargetVersionString) ||
                        CurrentFirmwareVersion.StartsWith("1"))
                    {
                        // The installed firmware must equal the expected install version unless it
                        // starts with "99.". Firmware starting with "1" is checked even when
                        // CheckForUpdate returns false, and an empty install string then rejects
                        // it.
                        if (!install.Equals(CurrentFirmwareVersion) && !CurrentFirmwareVersion.StartsWith("99."))
                        {
                            //version too old...
                            InvalidMSRVersionFound = true;
                            if (CurrentFirmwareVersion.StartsWith("1"))
                            {
                                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_MSRV, "Old MSR Version: " + CurrentFirmwareVersion + ", update to newest version");
                            }
                            else
                            {
                                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_MSRV, "Invalid MSR Version: " + CurrentFirmwareVersion + " but expected: " + install);
                            }

                            if (InvalidMSRVersion != null)
                            {
                                InvalidMSRVersion(this, new EventArgs());
                            }
                            errorMessage = GuiHelper.GetString("InvalidMSR");
                            lock (this)
                            {
                                InTryConnect = false;
                                ConnectWasGood = false;
                                return false;
                            }
                        }
                    }
                }

                if (CurrentFirmwareVersion.StartsWith("2."))
                {
                    try
                    {
                        //Check that device type is projection so during communication error no sign 
                        //of projection is shown.
                        string dt = "";
                        // Device type -1 is set to 0 on the board, with a 1 s wait. The option is
                        // then synced from the value read before that write.
                        MyInternalControlService.GetOptionParameter("DeviceType", ref dt);
                        if (dt == "-1")
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set dev type to treadmill");
                            MyInternalControlService.SetOptionParameter("DeviceType", 0.ToString());
                            Thread.Sleep(1000);
                        }
                        if (int.TryParse(dt, out int v))
                        {
                            if (OptionsManagement.GetInstance.GetDeviceTypeOption() != v)
                            {
                                OptionsManagement.GetInstance.SetDeviceTypeOption(v);
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        string restOfOil = "";
                        MyInternalControlService.GetOptionParameter("OilInterval", ref restOfOil);
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm,
                            "Info for Update, oil was: " + restOfOil);
                        // An oil interval equal to uint.MaxValue or int.MaxValue marks a fresh
                        // board. The flag set here skips the elevation type and statistics reads
                        // below, locks perturbation and triggers SetMSROptionsafterUpdateToNewMSR
                        // at the end.
                        if (restOfOil.Equals("4294967295") || restOfOil.Equals("2147483647"))
                        {
                            //fresh msr.
                            //CAUTION THIS HAS TO BE DONE AFTER IVOKING THE OPTIONS!
                            //see Update.cs & Update()
                            try
                            {
                                string freshDeviceType = "";
                                GetMSROption("DeviceType", out freshDeviceType, false);
                                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "device type at fresh: " + freshDeviceType);
                                if (freshDeviceType == "-1")
                                {
                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set dev type to treadmill");
                                    MyInternalControlService.SetOptionParameter("DeviceType", 0.ToString());
                                    Thread.Sleep(1000);
                                }
                            }
                            catch (Exception)
                            {
                            }
                            Logger.Instance.Log(Logger.LogLevel.LongTerm,
                                "Fresh MSR found! Setting MSR Options first!");
                            MCU_VI.Logic.Service.Update.Update.FirstAppStartAfterUpdateToNewMSR = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                bool IsIE3 = false;
                // Only for a non-fresh board. "16" marks IE3, and the elevation type option index
                // comes from int.Parse, so a non-numeric value aborts the attempt in the outer
                // catch.
                if (!Service.Update.Update.FirstAppStartAfterUpdateToNewMSR) //newer versions use optionsmanagement reset
                {
                    string tempOption = "";
                    MyInternalControlService.GetOptionParameter("ElevationSystemType", ref tempOption);
                    IsIE3 = tempOption == "16";
                    if (IsIE3)
                    {
                        CurrentElevationSystemState = ElevationSystemState.Referenced;
                    }
                    ((OptionSelection)OptionsManagement.GetInstance.GetOption(
                        OptionsManagement.AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection))).SelectedIndex = int.Parse(tempOption);

                    if (IsIE3)
                    {
                        // A failed hydraulic open adds E166 but does not stop the connection.
                        if (!Service.Hydraulic.HydraulicCommunication.Instance.Open
                                (((OptionString)OptionsManagement.GetInstance.GetOption(
                                  OptionsManagement.AvailableOptions.RM_Hydraulic_IP_174, typeof(OptionString))).Value))
                        {
                            //Connection error, would crash later so inform user
                            errorMessage = GuiHelper.GetString("HydraulicNotReachable");
                            ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error, "");
                        }
                        else
                        {
                            lock (this)
                            {
                                HydraulicThread = new Thread(ReadHydraulicValuesThread);
                                HydraulicThread.Name = "Hydraulic read thread";
                                HydraulicThread.Start();
                                // Monitor.Wait releases the lock for up to 5.5 s and returns early
                                // only if this object is pulsed. The hydraulic thread can
                                // therefore take the lock meanwhile, and hydraulic values are read
                                // before the display starts.
                                Monitor.Wait(this, 5500);
                                //wait so the hydraulic is read before the display is started.. 
                            }
                            ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error);
                        }
                    }
                }

                //subscribe disconnect event
                MyMSRDevice.ConnectionStatus.ConnectionStatusFlagChanged += ConnectionStatus_ConnectionStatusFlagChanged;
                PrivateCurrentSessionState = SessionStateEnum.Unknown;
                MyInternalControlService.StopSession();
                // Each handler is subscribed first and then called once with the current value.
                // This initialises state without waiting for a change, and a change between the
                // read and the subscription is not lost.
                MyInternalControlService.KeyStateChanged += MyInternalControlService_KeyStateChanged;
                MyInternalControlService.ActualElevationChanged += MyInternalControlService_ActualElevationChanged;
                MyInternalControlService.SpeedLogChanged += MyInternalControlService_SpeedLogChanged;
                MyInternalControlService.MotorBrakeCountDownChanged += MyInternalControlService_MotorBrakeCountDownChanged;
                MyInternalControlService.TargetElevationChanged += MyInternalControlService_TargetElevationChanged;
                MyInternalControlService.TargetSpeedChanged += MyInternalControlService_TargetSpeedChanged;
                MyInternalControlService.ActualSpeedChanged += MyInternalControlService_ActualSpeedChanged;
                MyInternalControlService.DisplayMeasuredSpeedChanged += MyInternalControlService_DisplayMeasuredSpeedChanged;
                MyInternalControlService.RealElevationChanged += MyInternalControlService_RealElevationChanged;
                MyInternalControlService.DisplayBrightnessChanged += MyInternalControlService_DisplayBrightnessChanged;
                // IE3 uses hydraulic state, already set to Referenced, instead of the board's
                // elevation reference events.
                if (!IsIE3)
                {
                    MyInternalControlService.ElevationReferenceStateChanged += MyInternalControlService_ElevationReferenceStateChanged;
                    MyInternalControlService_ElevationReferenceStateChanged(MyInternalControlService.ElevationReferenceState);
                }
                MyInternalControlService.EmergencyStopChanged += MyInternalControlService_EmergencyStopChanged;
                MyInternalControlService.HeartRateChanged += MyInternalControlService_HeartRateChanged;
                MyInternalControlService.HeartRateBeatChanged += MyInternalControlService_HeartRateBeatChanged;
                MyInternalControlService_EmergencyStopChanged(MyInternalControlService.EmergencyStop);
                MyInternalControlService.QuickStopChanged += MyInternalControlService_QuickStopChanged;
                MyInternalControlService_QuickStopChanged(MyInternalControlService.QuickStop);
                MyInternalControlService.QuickStopFrozenChanged += MyInternalControlService_QuickStopFrozenChanged;
                MyInternalControlService.StepChanged += MyInternalControlService_StepChanged;
                MyInternalControlService.QuickStopFrozen = false;
                // The log reader thread runs only when DIP switch 1 is off.
                if (!CurrentQuickStopAndEStop.DIPSW1)
                {
                    //DIP 1-1: Suppressing the log for minimizing MCU RAM 'overhead'
                    ThreadLog = new Thread(GetLogMessages);
                    ThreadLog.Start();
                }
                MyInternalControlService.LogStringChanged += MyInternalControlService_LogStringChanged;

                if (!Service.OptionsManagement.IsBicycleErgometer)
                {
                    try
                    {
                        // Reading FiError throws on older firmware. That sets
                        // InvalidFiVersionFound, which skips FI polling and makes this attempt
                        // return false below.
                        MyInternalControlService.FiErrorChanged += MyInternalControlService_FiErrorChanged;
                        MyInternalControlService_FiErrorChanged(MyInternalControlService.FiError);
                    }
                    catch (Exception)
                    {
                        Logger.Instance.Log(Logger.LogLevel.LongTermError, "FI error cannot be read, fw to old: ");
                        InvalidFiVersionFound = true;
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_FIV, "FI Version action not available.");
                    }
                }
                MyInternalControlService.Height = (float)DisplayOptionsManagement.GetInstance.CurrentUserData.BodyHeight;
                MyInternalControlService.Weight = (float)DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg);
                MyInternalControlService.SystemErrorsChanged += MyInternalControlService_SystemErrorsChanged;
                MyInternalControlService_SystemErrorsChanged(MyInternalControlService.SystemErrors);
                MyInternalControlService.ElevatorStatusChanged += MyInternalControlService_ElevatorStatusChanged;
                MyInternalControlService_ElevatorStatusChanged(MyInternalControlService.ElevatorStatus);
                MyInternalControlService.FiStateChanged += MyInternalControlService_FiStateChanged;
                MyInternalControlService.EnergyConsumptionChanged += MyInternalControlService_EnergyConsumptionChanged;
                MyInternalControlService_EnergyConsumptionChanged(MyInternalControlService.EnergyConsumption);
                MyInternalControlService.DistanceChanged += MyInternalControlService_DistanceChanged;
                MyInternalControlService_DistanceChanged(MyInternalControlService.Distance);
                MyInternalControlService.HeightChanged += MyInternalControlService_HeightChanged;
                MyInternalControlService_HeightChanged(MyInternalControlService.Height);
                try
                {
                    MyInternalControlService.WeightChanged += MyInternalControlService_WeightChanged;
                    MyInternalControlService_WeightChanged(MyInternalControlService.Weight);
                }
                catch (Exception)
                {
                }
                MyInternalControlService.ControlStatusChanged += MyInternalControlService_ControlStatusChanged;
                ControlStatus = (ControlStateEnum)MyInternalControlService.ControlStatus;
                // A session already running on the board marks the profile as running.
                if (ControlStatus == ControlStateEnum.Run)
                {
                    RMControl.GetInstance.CurrentProfileState = ProfileState.Running;
                }

                MyInternalControlService.ActualPowerChanged += MyInternalControlService_ActualPowerChanged;
                MyInternalControlService_ActualPowerChanged(MyInternalControlService.ActualPower);
                MyInternalControlService.METChanged += MyInternalControlService_METChanged;
                MyInternalControlService_METChanged(MyInternalControlService.MET);
                MyInternalControlService_FiStateChanged(MyInternalControlService.FiState);
                MyDisplayBrightness = MyInternalControlService.DisplayBrightness;

                MyInternalControlService.PowerStateChanged += MyInternalControlService_PowerStateChanged;
                MyInternalControlService.RRIntervalChanged += MyInternalControlService_RRIntervalChanged;
                if (IsIE3)
                {
                    // Both feedback lines are true when the hydraulic feedback value is unknown
                    // (null) or true, and false only when it is false.
                    MyInternalControlService.SetFeedBackLines(!Service.Hydraulic.HydraulicCommunication.Instance.FeedBackLine.HasValue ||
                                                               Service.Hydraulic.HydraulicCommunication.Instance.FeedBackLine.Value,
                                                              !Service.Hydraulic.HydraulicCommunication.Instance.FeedBackLine.HasValue ||
                                                               Service.Hydraulic.HydraulicCommunication.Instance.FeedBackLine.Value);
                }
                MyInternalControlService.StartSession();
                MyInternalControlService.StopSession();

                try
                {
                    // Statistics are read only for a non-fresh board. val2 is reused, and each
                    // getter overwrites it. An exception skips the remaining reads, and distance
                    // is stored only when isKm is true.
                    if (!Service.Update.Update.FirstAppStartAfterUpdateToNewMSR)
                    {
                        //read msr statistics
                        uint val2 = 0;
                        GetTotalRunTime(ref val2);
                        ((OptionMSR)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110)).SetValue((double)val2, true);
                        GetTotalUpTime(ref val2);
                        ((OptionMSR)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111)).SetValue((double)val2, true);
                        GetTotalElevationTime(ref val2);
                        ((OptionMSR)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112)).SetValue((double)val2, true);
                        GetTotalDistance(ref val2, out bool isKm);
                        if (isKm)
                        {
                            ((OptionMSR)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114)).SetValue(new DistanceValue(val2, DistanceValue.DistanceUnitEnum.m), true);
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Simulation is 1 in mode 2 and 0 otherwise. Mode 3 leaves it unchanged.
                if (OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_Operation_Mode_997) != 3)
                {
                    DoSetMSROption("Simulation", OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_Operation_Mode_997) == 2 ? 1.ToString() : 0.ToString());
                }
                //sleep is needed to distinguish no version and fake normal version
                ushort fiVersion = 0;
                int tries = 0;
                int tries2 = 0;
                ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiBausteinVersion_160, typeof(OptionString))).Value = N_A_String;

                // Bicycles and a board whose FI error could not be read skip the FI version poll.
                if (!InvalidFiVersionFound && OptionsManagement.DeviceType != OptionsManagement.DeviceTypeEnum.Bicycle)
                {
                    // Polls the FI version, where 0 and 0xffff both mean "no version yet". Each
                    // failed read sleeps 100 ms and counts towards the limit of 75 only while
                    // neither quick stop nor emergency stop is active, so the wait is about 7.5 s.
                    // While either stop stays active the loop does not give up until a version is
                    // read.
                    while ((fiVersion == 0 || fiVersion == 0xffff) && (tries2 < 75 || MyInternalQuickStopsAndEStop.QS || MyInternalQuickStopsAndEStop.EStop))
                    {
                        tries++;
                        // Every 25th pass re-runs the emergency stop and quick stop handlers with
                        // freshly read values, so the loop condition can see a stop that was
                        // released.
                        if (tries % 25 == 0)
                        {
                            //Strange MSR... 
                            MyInternalControlService_EmergencyStopChanged(MyInternalControlService.EmergencyStop);
                            MyInternalControlService_QuickStopChanged(MyInternalControlService.QuickStop);
                        }
                        MyInternalControlService.GetFiVersion(ref fiVersion);
                        if ((fiVersion == 0 || fiVersion == 0xffff))
                        {
                            Thread.Sleep(100);
                            ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiBausteinVersion_160, typeof(OptionString))).Value = N_A_String;
                            if (!MyInternalQuickStopsAndEStop.QS && !MyInternalQuickStopsAndEStop.EStop)
                            {
                                tries2++;
                            }
                        }
                        else
                        {
                            //Fi version got!
                            ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiBausteinVersion_160, typeof(OptionString))).Value = (fiVersion / 100) + " index " + (fiVersion - (fiVersion - fiVersion % 100)).ToString("00");
                            CurrentFiVersion = fiVersion.ToString();
                        }
                    }
                    int fiVersionComparison = 62;

#if LEGACY_VERSION // another version's device type Coupling, which this version's DeviceTypeEnum lacks
                    if (OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_DeviceType_987) == (int)OptionsManagement.DeviceTypeEnum.Coupling)
                    {
                        fiVersionComparison = 53;
                    }
#endif

                    // The check uses fiVersion / 10 in integer division, e.g. 623 -> 62 passes and
                    // 6213 -> 621 fails. If polling gave up, 0 -> 0 and 0xffff -> 6553 both fail.
                    // Operation mode 2 skips the check.
                    if (fiVersion / 10 != fiVersionComparison && OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_Operation_Mode_997) != 2)
                    {
                        //51 erwartet, aber 64 bekommen, messwert falsch: targetstrom 0
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Invalid FI Version: " + fiVersion + " but expected: " + fiVersionComparison + "x");
                        InvalidFiVersionFound = true;
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_FIV, "(Version: " + fiVersion + " <-> " + fiVersionComparison + "x)");
                    }
                    else
                    {
                        ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E153_FIV);
                    }
                }

                //dp19200yz index
                string FiVDP = "";
                try
                {
                    MyInternalControlService.GetOptionParameter("FiVDP", ref FiVDP);
                    // "ffff" or fewer than 3 characters means unknown. Otherwise the text becomes
                    // "V" + first char + "." + second char + "IE" + rest, e.g. "123" -> "V1.2IE3".
                    if (FiVDP.Equals("ffff") || FiVDP.Length < 3)
                    {
                        FiVDP = N_A_String;
                        ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiVersion_159, typeof(OptionString))).Value = N_A_String;
                    }
                    else
                    {
                        ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiVersion_159, typeof(OptionString))).Value = "V" + FiVDP[0] + "." + FiVDP[1] + "IE" + FiVDP.Substring(2);
                    }
                }
                catch (Exception)
                {
                }
                string deviceType = "";

                try
                {
                    // FuType is read only when the option accepts this firmware. Otherwise an
                    // empty type is stored.
                    if (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiType_161).CheckMSRVersion())
                    {
                        MyInternalControlService.GetOptionParameter("FuType", ref deviceType);
                    }
                }
                catch (Exception)
                {
                }

                ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiType_161)).Value = deviceType;

                StartDoThings();
                if (!OptionsManagement.GetInstance.UseHydraulic)
                {
                    // Enum.Parse maps the board state by name and throws if ElevationSystemState
                    // has no member with that name.
                    CurrentElevationSystemState = (ElevationSystemState)Enum.Parse(typeof(ElevationSystemState), MyInternalControlService.ElevationReferenceState.ToString());
                }

                DateTime now = DateTime.Now.ToUniversalTime();
                // The board gets UTC time with a two-digit year (year % 100).
                GetInstance.SetSystemDateTime((byte)(now.Year % 100), (byte)now.Month, (byte)now.Day, (byte)now.Hour,
                    (byte)now.Minute, (byte)now.Second);
                GetInstance.SetFiPassThrough(false);

                // A fresh board gets perturbation locked both in the option and on the board
                // (value 0).
                if (Service.Update.Update.FirstAppStartAfterUpdateToNewMSR)
                {
                    //it happens at setoptions
                    ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209)).Value = true;
                    try
                    {
                        Logger.Instance.Log(Logger.LogLevel.LongTerm, "Lock perturbation after fresh MSR (e. g. update from 1.x or 2.x)");
                        MyInternalControlService.SetOptionParameter("Perturbation", 0.ToString());
                    }
                    catch (Exception)
                    {
                        Logger.Instance.Log(Logger.LogLevel.LongTerm, "Lock perturbation after fresh MSR (e. g. update from 1.x or 2.x failed");
                    }
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "Lock perturbation after fresh MSR (e. g. update from 1.x or 2.x)");
                }
                // Options are saved after all values read from the board were written.
                OptionsManagement.GetInstance.Save(true);

                // The board is connected, so ConnectionChanged(true) is raised, but the method
                // still returns false. An FI update is offered only when the update check produced
                // a target version, which is skipped in modes 3 and 4, and an FI update is
                // available. Otherwise the GUI goes to software update.
                if (InvalidFiVersionFound)
                {
                    lock (this)
                    {
                        InTryConnect = false;
                        errorMessage = GuiHelper.GetString("InvalidFIVersion");
                        if (ConnectionChanged != null)
                        {
                            ConnectionChanged(this, new ConnectionChangedEventArgs(true));
                        }

                        if (updateTargetVersionString != "" && Service.Update.Update.Instance.FI_UpdateAvailable)
                        {
                            //Handle FI update first.
                            if (FiUpdateAvailable != null)
                            {
                                FiUpdateAvailable(this, new EventArgs());
                            }
                        }
                        else
                        {
                            GuiState.TheInstance.CurrentState = State.SoftwareUpdate;
                        }
                        ConnectWasGood = false;
                        return false;
                    }
                }

                // Heart rate belt failure only adds E154, and the connection still succeeds. The
                // instance type is chosen once: the simulation in debug mode 4, the internal brake otherwise.
                if (OptionsManagement.DeviceType == OptionsManagement.DeviceTypeEnum.Bicycle)
                {
                    //start connection to heart rate belt
                    if (!HBSInterface.InstanceCreated)
                    {
                        HBSInterface.SetActiveInstance((OptionsManagement.GetInstance.GetOptionSelectionValue(
                              OptionsManagement.AvailableOptions.Basic_Operation_Mode_997) == 4) ? HBSInterface.InstanceType.Simulation : HBSInterface.InstanceType.Internal);
                    }
                    if (HBSInterface.Instance is HBSInterface)
                    {
                        ((HBSInterface)HBSInterface.Instance).TryConnectService = MyInternalControlService;
                    }

                    if (!HBSInterface.Instance.TryConnect())
                    {
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154);
                    }
                }
            }
            catch (Exception exc)
            {
                try
                {
                    lock (this)
                    {
                        if (MyMSRDevice != null)
                        {
                            MyMSRDevice.DisposeDevice();
                        }
                        Abort = true;
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error connect: " + exc.Message + exc.StackTrace);
                }
                catch (Exception)
                {
                }
                lock (this)
                {
                    MyMSRDevice = null;
                }
                try
                {
                    if (ConnectionChanged != null)
                    {
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                    }
                }
                catch
                {
                }

                lock (this)
                {
                    InTryConnect = false;
                    ConnectWasGood = false;
                    return false;
                }
            }

            // Called only on the success path, after options were saved.
            SetMSROptionsafterUpdateToNewMSR();
            lock (this)
            {
                // The flags are cleared and the event raised under the lock, before ConnectWasGood
                // becomes true.
                InTryConnect = false;
                if (ConnectionChanged != null)
                {
                    ConnectionChanged(this, new ConnectionChangedEventArgs(true));
                }
                ConnectWasGood = true;
                return true;
            }
        }
    }
}
