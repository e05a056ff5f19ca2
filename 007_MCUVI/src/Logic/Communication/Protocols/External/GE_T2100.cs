/*
 * Speaks a single-character serial command protocol with an external controller, over either a
 * serial port or an internal RS232 transport chosen by SetPort. Incoming bytes, from the
 * DataReceived handler or from the read loop that StartInterface starts, are appended to the
 * shared MyData buffer. Process consumes that buffer one character at a time, turning commands
 * into speed, elevation, start and stop calls and replying through SendString. A B or F command
 * grants external control and arms a 4-second failsafe timer that each later byte re-arms; if it
 * expires, control is revoked and a failsafe is raised. Stop ends the read loop and closes the
 * link.
 */
using MCU_VI.Logic.BaseUnits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading.Tasks;

using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Service;
using XDOP.Core;

using TheTransport = XDOP.Transport;

namespace MCU_VI.Logic.Communication.Protocols.External
{
    class GE_T2100 : ProtocolBase
    {
        /// <summary>
        /// Shared counter for IDs from 50000 upward; each constructor takes the current value and
        /// then increments it, so the first instance gets 50000 and the second 50001.
        /// </summary>
        public static int IdCount = 50000;

        public GE_T2100(string port)
        {
            // SetPort runs first so the link is fixed before anything else; the timer is created
            // with no due time and stays idle until a B or F command arms it.
            SetPort(port);

            MyId = IdCount++;
            MyFailsafeTimer = new System.Threading.Timer(MyResetTimerCallback);
        }

        public int Id { get { return MyId; } }

        /// <summary>
        /// Timestamps of declined control requests, oldest first, since entries are only ever
        /// appended with the current time.
        /// </summary>
        List<DateTime> MyLastRequestControlDecline = new List<DateTime>();

        /// <summary>
        /// Drops entries older than 60 seconds from the front, stopping at the first newer one,
        /// then returns the live list itself. Example: entries 90 s, 30 s and 5 s old leave two, so
        /// Count gives the declines within the last minute.
        /// </summary>
        public List<DateTime> LastRequestControlDecline
        {
            get
            {
                while (MyLastRequestControlDecline.Count > 0)
                {
                    if (DateTime.Now.Subtract(MyLastRequestControlDecline.First()).TotalSeconds > 60)
                    {
                        MyLastRequestControlDecline.RemoveAt(0);
                    }
                    else
                        break;
                }
                return MyLastRequestControlDecline;
            }
        }


        /// <summary>
        /// Prunes the same way as the getter before appending, so stale entries don't pile up even
        /// if the getter is never read.
        /// </summary>
        public void AddRequestControlDecline()
        {
            while (MyLastRequestControlDecline.Count > 0)
            {
                if (DateTime.Now.Subtract(MyLastRequestControlDecline.First()).TotalSeconds > 60)
                {
                    MyLastRequestControlDecline.RemoveAt(0);
                }
                else
                    break;
            }
            MyLastRequestControlDecline.Add(DateTime.Now);
        }

        SerialPort MyPort;
        int MyId;
        /// <summary>
        /// Receive buffer shared by the serial event handler, the transport read loop and Process;
        /// Process removes what it handles and leaves trailing bytes for the next call.
        /// </summary>
        List<byte> MyData = new List<byte>();

        bool MyIsRunning = false;
        public bool IsRunning { get { return MyIsRunning; } }
        public ProtocolManagement.AvailableExternalProtocols ExternalProtocol { get { return ProtocolManagement.AvailableExternalProtocols.TM2100; } }



        BaseUnits.SpeedValue.UnitType CurrentUnit = BaseUnits.SpeedValue.UnitType.kmh;
        /// <summary>
        /// Acceleration passed with every S set-speed command.
        /// </summary>
        BaseUnits.AccelerationValue CurrentAccel = new BaseUnits.AccelerationValue(2, BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
        /// <summary>
        /// Toggled by O; it starts false, so the bs and estop acknowledgements stay off until the
        /// first O arrives.
        /// </summary>
        bool SendOptionalAcks;

        System.Threading.Timer MyFailsafeTimer;
        /// <summary>
        /// Set by a B or F start and cleared only when the failsafe callback runs; while it is set,
        /// each received byte pushes the 4-second deadline back.
        /// </summary>
        bool TimerIsRunning = false;

        /// <summary>
        /// Port names equal to the internal X900 name, or containing X900 or RS232, select the
        /// internal transport; any other name is opened as a serial port, both at 9600 baud.
        /// Exactly one of MyPort and MyX900Transport is non-null afterwards, which StartInterface
        /// and SendString rely on.
        /// </summary>
        public void SetPort(string port)
        {
            if (port == ProtocolManagement.InternalX900 || port.Contains("X900") || port.Contains("RS232"))
            {
                MyX900Transport = new RS232InternalTransport(9600);
                MyPort = null;
            }
            else
            {
                MyX900Transport = null;
                MyPort = new SerialPort(port, 9600);
                MyPort.DataReceived += MyPort_DataReceived;
            }
        }

        /// <summary>
        /// Reads every byte available when the event fires, appends it to MyData and runs Process
        /// at once, on the serial port's event thread.
        /// </summary>
        private void MyPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var count = MyPort.BytesToRead;
            var newData = new byte[count];
            MyPort.Read(newData, 0, count);

            MyData.AddRange(newData);
            Process();
        }

        /// <summary>
        /// Fires 4 seconds after the last received byte once a session runs. Unless the debug
        /// interface is active or control is no longer held, it revokes external control, disallows
        /// perturbation and high acceleration for this ID and hands the failsafe to BasicControl.
        /// TimerIsRunning is cleared in every case, so only a new B or F arms the timer again.
        /// </summary>
        private void MyResetTimerCallback(object o)
        {
            if (!ProtocolManagement.Instance.IsDEBUG_Interface && ProtocolManagement.Instance.Get_ControlAllowed(Id))
            {
                Logger.Instance.Log(Logger.LogLevel.LongTerm, $"GE_T2100: External control caused fail safe timeout. ID: {Id}");
                ProtocolManagement.Instance.SetExternalControlAllowed(Id, RequestControlState.NotAllowed, true);
                Perturbation.Instance.SetPerturbationState(Perturbation.PerturbationStateEnum.NotAllowed, Id, false);
                Perturbation.Instance.SetHighAccelerationState(Perturbation.PerturbationStateEnum.NotAllowed, Id, false);
                BasicControl.GetInstance.HandleFailsafe(ProtocolManagement.Instance.GetProtocolDescription(Id));
            }
            TimerIsRunning = false;
        }

        /// <summary>
        /// Handles the first buffered byte as a command, removes it, and goes on only while a
        /// carriage return (13) is still buffered. Example: "S0500\r" sets the speed, then the
        /// digits, which have no case, and the CR are removed one by one, leaving the buffer empty.
        /// Bytes after the last CR stay queued, although the first byte of each call is handled
        /// even when no CR is present.
        /// </summary>
        private void Process()
        {
            int i = 0;
            while (i > -1 && i < MyData.Count)
            {
                char cmd = Convert.ToChar(MyData[i]);

                if (TimerIsRunning)
                {
                    // Any incoming byte counts as a heartbeat: a due time of 4000 ms with period 0
                    // makes the timer fire once, 4 seconds after the latest byte.
                    MyFailsafeTimer.Change(4000, 0);
                }

                try
                {
                    switch (cmd)
                    {
                        case 'A':
                            CurrentUnit = BaseUnits.SpeedValue.UnitType.mph;
                            break;
                        case 'B':
                        case 'F':
                            // B and F start a session only if the error manager reports the device
                            // can run; unlike most other commands, they don't require control to
                            // be held already.
                            if (ErrorManagement.GetInstance.RMCanSafelyRun(false, false))
                            {
                                ProtocolManagement.Instance.SetExternalControlAllowed(Id, RequestControlState.Allowed, true);
                                TimerIsRunning = true;
                                MyFailsafeTimer.Change(4000, 0);

                                BasicControl.GetInstance.ExternalControl(Id, ExternalControlCommand.Start, null);
                                if (RMControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
                                {
                                    // A stopped profile gets a quick start at 0 km/h with
                                    // acceleration level 2; a profile that is neither stopped nor
                                    // running is resumed instead, and a running one is left as it
                                    // is.
                                    BasicProfile.SetStartSpeedQuickStart(new BaseUnits.SpeedValue(0, BaseUnits.SpeedValue.UnitType.kmh), new BaseUnits.AccelerationValue(2, BaseUnits.AccelerationValue.AccelerationUnitEnum.Level));
                                    RMControl.GetInstance.StartProfile(BasicProfile.QuickStartProfileTreadmill, ProfileMode.Quickstart, 0, false);
                                }
                                else if (RMControl.GetInstance.CurrentProfileState != ProfileState.Running)
                                {
                                    RMControl.GetInstance.ResumeProfile();
                                }
                                if (SendOptionalAcks)
                                {
                                    SendString("bs\r");
                                }
                            }
                            break;
                        case 'C':
                            // Fixed identification reply, sent without any control check, like the
                            // C, T, V, P and ? replies.
                            SendString("T21D\r");
                            break;
                        case 'D':
                            if (ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                            {
                                // The first D on an unreferenced elevation system starts
                                // referencing instead of lowering; only once it is referenced does
                                // D step elevation down by 0.1.
                                if (!MSRInterface.GetInstance.ElevationSystemIsReferenced)
                                {
                                    MSRInterface.GetInstance.StartElevationReference();
                                }
                                else
                                    RMControl.GetInstance.ExternalControl(Id, ExternalControlCommand.DecreaseElevationBy0_1, null);
                            }
                            break;
                        case 'E':
                            if (ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                            {
                                // The third argument is max speed in m/s divided by 5, against 27
                                // for N: with 6.0 m/s, E passes 1.2 and N about 0.22. On a
                                // treadmill the elevation is also set to 0.
                                RMControl.GetInstance.ExternalControl(Id, ExternalControlCommand.Stop, (float)(OptionsManagement.GetInstance.MaxSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms) / 5.0));

                                if (OptionsManagement.DeviceType == OptionsManagement.DeviceTypeEnum.Treadmill)
                                    MSRInterface.GetInstance.SetElevation(new BaseUnits.ElevationValue(0), null);
                                if (SendOptionalAcks)
                                {
                                    SendString("estop");
                                }
                            }
                            break;
                        case 'G':
                            {
                                if (ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                                {
                                    int h;
                                    // Reads the four ASCII digits after G as hundredths of a
                                    // percent, so "0250" gives 2.50 %. If they don't parse, the
                                    // command is ignored, and the digits are later consumed as
                                    // bytes without a case.
                                    if (MyData.Count >= i + 4 && int.TryParse(Encoding.UTF8.GetString(MyData.ToArray(), i + 1, 4), out h))
                                        RMControl.GetInstance.ExternalControl(Id, ExternalControlCommand.SetElevation, new BaseUnits.ElevationValue(h / 100.0, BaseUnits.ElevationValue.ElevationUnitEnum.Percent), null);
                                }
                                break;
                            }
                        case 'I':
                            if (ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                            {
                                // Steps speed up by 0.1 in whichever unit A or K last selected.
                                RMControl.GetInstance.ExternalControl(Id, CurrentUnit == BaseUnits.SpeedValue.UnitType.kmh ? ExternalControlCommand.IncreaseSpeedBy0_1_kmh : ExternalControlCommand.IncreaseSpeedBy0_1_mph, null);
                            }
                            break;
                        case 'J':
                            // Fixed status line of zero fields, followed by the unit letter (A for
                            // mph, K for km/h) and a CR.
                            SendString("T000 MT000 Rs0000 S0000 Rg0000 G0000 Ag0000 S0000 ");
                            if (CurrentUnit == BaseUnits.SpeedValue.UnitType.mph)
                                SendString("A\r");
                            else
                                SendString("K\r");
                            break;
                        case 'K':
                            CurrentUnit = BaseUnits.SpeedValue.UnitType.kmh;
                            break;
                        case 'L':
                            if (ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                            {
                                RMControl.GetInstance.ExternalControl(Id, CurrentUnit == BaseUnits.SpeedValue.UnitType.kmh ? ExternalControlCommand.DecreaseSpeedBy0_1_kmh : ExternalControlCommand.DecreaseSpeedBy0_1_mph, null);
                            }
                            break;
                        case 'N':
                            if (ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                            {
                                // Same as E, but with max speed in m/s divided by 27 and no
                                // acknowledgement.
                                RMControl.GetInstance.ExternalControl(Id, ExternalControlCommand.Stop, (float)(OptionsManagement.GetInstance.MaxSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms) / 27.0));
                                if (OptionsManagement.DeviceType == OptionsManagement.DeviceTypeEnum.Treadmill)
                                    MSRInterface.GetInstance.SetElevation(new BaseUnits.ElevationValue(0), null);
                            }
                            break;
                        case 'O':
                            SendOptionalAcks = !SendOptionalAcks;
                            break;
                        case 'P':
                            SendString("MH0000 MS0000 BH0000 BS0000 EH0000 ES0000 AR000 DR000 LV000 OV000 EE0000\r");
                            break;
                        case 'S':
                            {
                                if (ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                                {
                                    int h;
                                    // The four digits after S are hundredths of the current unit:
                                    // "0525" in km/h sets 5.25 km/h, applied with CurrentAccel.
                                    if (MyData.Count >= i + 4 && int.TryParse(Encoding.UTF8.GetString(MyData.ToArray(), i + 1, 4), out h))
                                        RMControl.GetInstance.ExternalControl(Id, ExternalControlCommand.SetSpeed, new BaseUnits.SpeedValue(h / 100.0, CurrentUnit), CurrentAccel);
                                }
                                break;
                            }

                        case 'T':
                            SendString("K6\r");
                            break;
                        case 'U':
                            if (ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                            {
                                // Unlike D, this makes no referencing check before stepping up.
                                RMControl.GetInstance.ExternalControl(Id, ExternalControlCommand.IncreaseElevationBy0_1);
                            }
                            break;
                        case 'V':
                            SendString("V008A\r");
                            break;
                        case 'W':
                            // Builds the status reply from live values, with speed in the current
                            // unit and grade each times 100 as four digits. For example, 5.25 km/h
                            // becomes S0525 and 3 % becomes G0300, while 9999 marks an
                            // unreferenced elevation system. The unit letter closes the reply.
                            SendString("S");
                            SendString((MSRInterface.GetInstance.ActualSpeed.GetValue(this.CurrentUnit) * 100).ToString("0000"));
                            SendString("\rG");
                            if (MSRInterface.GetInstance.ElevationSystemIsReferenced)
                                SendString((MSRInterface.GetInstance.ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent) * 100).ToString("0000"));
                            else
                                SendString("9999");
                            SendString(CurrentUnit == BaseUnits.SpeedValue.UnitType.mph ? "\rA\r" : "\rK\r");
                            break;


                        case '?':
                            SendString("T2100\r");
                            break;
                        // These characters are accepted and ignored, exactly like any character
                        // without a case.
                        case 'X':
                            break;
                        case 'Y':
                            break;
                        case 'Z':
                            break;
                        case '[':
                            break;
                        case '\\':
                            break;
                        case ']':
                            break;
                        case '^':
                            break;
                        case '_':
                            break;
                        case '`':
                            break;
                        case 'a':
                            break;
                        case 'b':
                            break;
                        case 'c':
                            break;
                        case 'd':
                            break;
                        case 'e':
                            break;
                        case 'f':
                            break;
                        case 'g':
                            break;
                        case 'h':
                            break;
                        case 'i':
                            break;
                        case 'j':
                            break;
                        case 'k':
                            break;
                        case 'l':
                            break;
                        case 'm':
                            break;
                        case 'n':
                            break;
                        case 'o':
                            break;
                        case 'p':
                            break;
                        case 'q':
                            break;
                        case 'r':
                            break;
                        case 's':
                            break;
                        case 't':
                            break;
                    }
                }
                catch (XDOP.Core.Exception.XDOPDeviceException)
                {
                }
                catch (Exception e)
                {
                }
                // Runs even after a caught exception, so a failing command is still dropped and
                // can't block the buffer.
                MyData.RemoveRange(0, i + 1);
                // Restarts at the front of the buffer if any CR remains; otherwise the loop ends
                // and the remaining bytes wait for more data.
                i = MyData.IndexOf(13) > -1 ? 0 : -1;
            }
        }

        public event EventHandler<ExternalControlReqeuestEventArgs> ExternalControlRequested;
        TheTransport.ITransport MyX900Transport;
        Task MyX900Read = null;

        /// <summary>
        /// Throws when SetPort set neither link. An already open serial port, or an open transport
        /// that is already running, returns true without restarting anything; otherwise the link is
        /// opened and MyIsRunning is set.
        /// </summary>
        public async Task<bool> StartInterface(ProtocolOptions protocolParameter)
        {
            if ((MyPort == null) && (MyX900Transport == null))
                throw new Exception("no port selected");

            if (MyX900Transport != null)
            {
                if (MyX900Transport.IsOpen())
                {
                    if (MyIsRunning)
                        return true;
                }
                else
                    MyX900Transport.Open();
            }
            else
            {
                if ((MyPort != null) && (MyPort.IsOpen))
                    return true;

                MyPort.Open();
            }

            MyIsRunning = true;
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "x900 start");
            // The read loop starts only for the transport and only when none exists; it clears
            // MyX900Read in finally, so a call after Stop can start a fresh loop.
            if ((MyX900Transport != null) && (MyX900Read == null))
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "x900 open while");
                MyX900Read = new Task(async () =>
                {
                    try
                    {
                        // Polls the transport while running, receiving and appending under a lock
                        // on MyData; when nothing is buffered it waits 50 ms before polling again.
                        // Stop ends the loop by clearing MyIsRunning.
                        while ((MyX900Transport != null) && (IsRunning))
                        {
                            lock (MyData)
                            {
                                byte[] newData = MyX900Transport.Receive();
                                if ((newData != null) && (newData.Length > 0))
                                    MyData.AddRange(newData);
                            }
                            if (MyData.Count > 0)
                            {
                                Process();
                            }
                            else
                                await Task.Delay(50);
                        }
                    }
                    catch (Exception e)
                    {
                        // A transport error stops the whole interface and closes the link.
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, $"x900 exeption: {e.Message}");
                        Stop();
                    }
                    finally
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "x900 stop finally");
                        MyX900Read = null;
                    }
                });
                MyX900Read.Start();
            }
            return true;
        }

        /// <summary>
        /// The transport gets ASCII bytes and the serial port writes the string directly; both
        /// branches are checked, but SetPort leaves only one link set.
        /// </summary>
        public void SendString(String toSend)
        {
            if (MyX900Transport != null)
            {
                MyX900Transport.Send(Encoding.ASCII.GetBytes(toSend));
            }

            if (MyPort != null)
            {
                MyPort.Write(toSend);
            }
        }

        /// <summary>
        /// MyIsRunning is cleared first so the read loop leaves on its next check; close errors are
        /// swallowed so Stop can always be called.
        /// </summary>
        public void Stop()
        {
            MyIsRunning = false;
            try
            {
                if (MyPort != null)
                    MyPort.Close();
                if (MyX900Transport != null)
                    MyX900Transport.Close();
            }
            catch (Exception e)
            {
            }
        }

    }
}
