/*
 * Implements a byte-oriented serial command protocol that lets an external device start, stop and
 * steer the treadmill and read back its speed and elevation. Incoming bytes arrive either through
 * a SerialPort DataReceived event or through a polling task on an internal RS232 transport. They
 * are appended to the shared MyData buffer, where Process answers each command byte and removes it
 * together with any ASCII digit parameters. SetPort must run before StartInterface, which opens
 * the link, and Stop closes it again. Command 160 arms a 4-second failsafe timer that Process
 * restarts while commands keep coming; if it expires, external control is revoked and failsafe
 * handling runs.
 */
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using XDOP.Core;
using XDOP.Transport;

namespace MCU_VI.Logic.Communication.Protocols.External
{
    /// <summary>
    /// One instance serves one physical link; its Id is the key under which ProtocolManagement
    /// records whether this link currently holds external control.
    /// </summary>
    internal class TMX425 : ProtocolBase
    {
        /// <summary>
        /// Shared counter across all instances; each constructor takes the current value as its Id
        /// and increments it, so the first instance gets 60000, the next 60001.
        /// </summary>
        public static int IdCount = 60000;
        /// <summary>
        /// Fixed start speed and acceleration. The start commands check them against the configured
        /// limits, and every speed command (163) and the reset command (171) move with startAccel.
        /// </summary>
        private SpeedValue startSpeed = new SpeedValue(0.5, SpeedValue.UnitType.kmh);
        private AccelerationValue startAccel = new AccelerationValue(0.10000000149011612, AccelerationValue.AccelerationUnitEnum.Exact);
        /// <summary>
        /// Timestamps of declined control requests, oldest first, because entries are only ever
        /// appended at the current time.
        /// </summary>
        private List<DateTime> MyLastRequestControlDecline = new List<DateTime>();
        /// <summary>
        /// Receive buffer shared by the serial event handler, the transport polling task and
        /// Process; parsing always starts at index 0, and handled bytes are removed from the front.
        /// </summary>
        private List<byte> MyData = new List<byte>();
        private SerialPort MySerialPort1;
        private ITransport MyX900Transport;
        private int MyId;
        private bool MyIsRunning;
        /// <summary>
        /// Together with TimerIsRunning this decides whether Process restarts the failsafe timer:
        /// both must be true. Command 160 sets both, 161 sets only TimerIsRunning, and 170 clears
        /// both.
        /// </summary>
        private bool MyFailsafeTimerIsRunning;

        public bool IsKmH;
        /// <summary>
        /// When true, SendAcks echoes every consumed command back to the sender; command 172
        /// toggles it and it starts false.
        /// </summary>
        private bool SendOptionalAcks;
        /// <summary>
        /// Holds the transport polling task while it runs; StartInterface starts a new loop only
        /// while this is null, and the loop clears it when it ends.
        /// </summary>
        private Task MyX900Read;
        private System.Threading.Timer MyFailsafeTimer;
        public int Id { get => this.MyId; }
        public bool IsRunning { get => this.MyIsRunning; }
        /// <summary>
        /// Reports which protocol variant this instance acts as, based on IsKmH, which also selects
        /// the unit used for speed parameters and speed replies.
        /// </summary>
        public ProtocolManagement.AvailableExternalProtocols ExternalProtocol
        {
            get
            {
                if (!this.IsKmH)
                    return ProtocolManagement.AvailableExternalProtocols.TMX425_mph;
                return ProtocolManagement.AvailableExternalProtocols.TMX425_kmh;
            }
        }
        public event EventHandler<ExternalControlReqeuestEventArgs> ExternalControlRequested;
        private bool TimerIsRunning;

        /// <summary>
        /// Before returning, drops entries older than 60 seconds from the front, so the list then
        /// holds only declines from the last minute. The caller gets the live list, not a copy.
        /// </summary>
        public List<DateTime> LastRequestControlDecline
        {
            get
            {
                // Stops at the first entry that is still recent, which is correct only because
                // entries are stored in chronological order.
                while (this.MyLastRequestControlDecline.Count > 0)
                {
                    if (DateTime.Now.Subtract(MyLastRequestControlDecline.First()).TotalSeconds > 60.0)
                        this.MyLastRequestControlDecline.RemoveAt(0);
                    else
                        break;
                }
                return this.MyLastRequestControlDecline;
            }
        }

        /// <summary>
        /// Applies the same 60-second pruning as the getter and then records the current time, so
        /// the list stays bounded to roughly one minute of history.
        /// </summary>
        public void AddRequestControlDecline()
        {
            while (this.MyLastRequestControlDecline.Count > 0)
            {
                if (DateTime.Now.Subtract(MyLastRequestControlDecline.First()).TotalSeconds > 60.0)
                    this.MyLastRequestControlDecline.RemoveAt(0);
                else
                    break;
            }
            this.MyLastRequestControlDecline.Add(DateTime.Now);
        }

        /// <summary>
        /// At most one of the two links is set by SetPort, so the bytes go out through whichever
        /// one is active.
        /// </summary>
        public void SendBytes(byte[] bytes)
        {
            if (this.MyX900Transport != null)
                this.MyX900Transport.Send(bytes);
            if (this.MySerialPort1 != null)
                this.MySerialPort1.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Picks the link type from the port name, creates the failsafe timer disarmed (no due time
        /// given), and assigns the next Id.
        /// </summary>
        public TMX425(string port)
        {
            SetPort(port);
            MyFailsafeTimer = new System.Threading.Timer(MyResetTimerCallback);
            MyFailsafeTimerIsRunning = false;

            this.MyId = IdCount++;
        }
        /// <summary>
        /// Runs on a thread-pool thread when the failsafe timer expires. It only acts if this link
        /// still holds control and the debug interface is off, in which case it revokes control,
        /// blocks perturbations and asks BasicControl to run its failsafe handling for this
        /// protocol.
        /// </summary>
        private void MyResetTimerCallback(Object o)
        {
            if (!ProtocolManagement.Instance.IsDEBUG_Interface && ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "External control caused fail safe timeout. ID: " + Id.ToString());
                ProtocolManagement.Instance.SetExternalControlAllowed(Id, RequestControlState.NotAllowed, true);
                Perturbation.Instance.SetPerturbationState(Perturbation.PerturbationStateEnum.NotAllowed, Id, false);
                Control.BasicControl.GetInstance.HandleFailsafe(ProtocolManagement.Instance.GetProtocolDescription(Id));
            }
            // Cleared so that Process stops restarting the timer until a start command arms it
            // again.
            TimerIsRunning   = false ;
        }

        /// <summary>
        /// Opens whichever link SetPort selected and marks the instance running; for the internal
        /// transport it also launches the polling loop that feeds Process. It returns true whenever
        /// it does not throw, including when the link was already open.
        /// </summary>
        public async Task<bool> StartInterface(ProtocolOptions protocolParameter)
        {
            if (this.MySerialPort1 == null && this.MyX900Transport == null)
                throw new Exception("no port selected");

            // An already-open transport returns early only if it is also running; an open but
            // stopped transport falls through so that MyIsRunning is set and the read loop can be
            // restarted.
            if (this.MyX900Transport != null && this.MyX900Transport.IsOpen())
            {
                if (this.MyIsRunning) return true;
            }
            else if (this.MyX900Transport != null)
            {
                this.MyX900Transport.Open();
            }
            else
            {
                // A serial port that is already open returns without touching MyIsRunning, because
                // its DataReceived handler is already feeding Process.
                if (this.MySerialPort1 != null && this.MySerialPort1.IsOpen)
                    return true;
                this.MySerialPort1.Open();
            }
            this.MyIsRunning = true;
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "x900 start");
            // The null check on MyX900Read keeps a second polling loop from starting while one is
            // still active.
            if (this.MyX900Transport != null && this.MyX900Read == null)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "x900 open while");
                // The loop runs until Stop clears MyIsRunning or the transport is removed, polling
                // roughly every 50 ms while no data is waiting.
                this.MyX900Read = new Task(async () =>
                {
                    try
                    {
                        while (this.MyX900Transport != null && this.IsRunning)
                        {
                            // Receive is called inside the lock so the append to MyData does not
                            // interleave with removals done under the same lock in SendAcks.
                            lock (this.MyData)
                            {
                                var tmp = this.MyX900Transport.Receive();
                                if (tmp != null && tmp.Length > 0)
                                    this.MyData.AddRange(tmp);
                            }
                            // While bytes are buffered the loop calls Process again without
                            // waiting. Process returns with bytes left only when a parameter is
                            // incomplete, so the loop keeps polling until the rest arrives.
                            if (this.MyData.Count > 0)
                            {
                                this.Process();
                            }
                            else
                                await Task.Delay(50);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from Receive or Process ends the loop and closes the link
                        // through Stop; a later StartInterface is needed to resume.
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "x900 exeption: " + e.Message);
                        this.Stop();
                    }
                    finally
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "x900 stop finally");
                        // Cleared in finally so that StartInterface can start a fresh loop after a
                        // normal or failed exit.
                        this.MyX900Read = null;
                    }
                });
                this.MyX900Read.Start();
            }
            return true;
        }

        /// <summary>
        /// Names equal to InternalX900 or containing "X900" or "RS232" use the internal transport;
        /// any other name is opened as an OS serial port. Both run at 4800 baud, and the unused
        /// link is set to null so SendBytes and StartInterface see only one.
        /// </summary>
        public void SetPort(string port)
        {
            if (port == ProtocolManagement.InternalX900
                || port.Contains("X900")
                || port.Contains("RS232"))
            {
                this.MyX900Transport = new RS232InternalTransport(4800);
                this.MySerialPort1 = null;
                return;
            }

            // Only the OS serial port uses the DataReceived event; the internal transport is
            // polled by the task created in StartInterface.
            this.MyX900Transport = null;
            this.MySerialPort1 = new SerialPort(port, 4800);
            this.MySerialPort1.DataReceived += this.MyPort_DataReceived;
        }

        private void MyPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads exactly the bytes available at this moment; a command split across two events
            // stays in MyData until the next event completes it.
            int bytesToRead = this.MySerialPort1.BytesToRead;
            byte[] buffer = new byte[bytesToRead];
            this.MySerialPort1.Read(buffer, 0, bytesToRead);

            lock (this.MyData)
                this.MyData.AddRange(buffer);

            // Called on the serial port's event thread, so Process runs there for serial links.
            this.Process();
        }

        /// <summary>
        /// Parses length ASCII digits starting at MyData[start] into a decimal integer. It returns
        /// false with toShort set when the buffer ends before all digits are present, and false
        /// with toShort clear on the first non-digit byte. Example: MyData = {163, '0', '1'}, start
        /// 1, length 4 fails at i = 2 because 3 - 1 - 2 = 0, so toShort is true.
        /// </summary>
        private bool helper_getDigits(int start, int length, out int result, out bool toShort)
        {
            toShort = false;
            result = 0;
            for (int i = 0; i < length; i++)
            {
                if ((this.MyData.Count - start - i) <= 0)
                {
                    toShort = true;
                    return false;
                }

                byte b = this.MyData[start + i];
                // Bytes 48 to 57 are the ASCII characters '0' to '9'; each accepted digit shifts
                // the result one decimal place, so "0123" yields 123.
                if (b >= 48 && b <= 57)
                {
                    result *= 10;
                    result += b - 48;
                }
                else return false;
            }
            return true;
        }

        /// <summary>
        /// Consumes the first len bytes of MyData. If optional acks are on, those bytes are echoed
        /// back first; the removal happens either way.
        /// </summary>
        private void SendAcks(int len) //sends the received bytes as the ack
        { 
            lock (this.MyData)
            {
                if (this.SendOptionalAcks)
                {
                    if (this.MyData.Count != len)
                        this.SendBytes(MyData.Take(len).ToArray());
                    else
                        this.SendBytes(this.MyData.ToArray());
                }
                // RemoveRange throws if len exceeds the buffer. In Process that exception is
                // caught and the whole buffer is cleared.
                this.MyData.RemoveRange(0, len);
            }
        }

        /// <summary>
        /// Each loop pass reads the command byte at MyData[0], sends a reply that is usually the
        /// command byte plus 16 (error 191 or byte 190 on rejection), and consumes the command with
        /// its parameters via SendAcks. A parameter that is still incomplete makes Process return
        /// with the bytes kept, so parsing resumes when more data arrives.
        /// </summary>
        private void Process()
        {
            //send error: 191 
            //get mode: 192
            //get speed: 193
            //get elevation: 194
            //get target speed: 195
            //get target elevation: 196
            while (this.MyData.Count > 0)
            {
                int digits = 0;
                bool tooShort = false;
                // The command is taken from the front of the buffer, and each case removes exactly
                // the bytes it used, so the next pass starts at the next command.
                byte command = this.MyData[0];

                // While the timer is armed by command 160, every command handled pushes the
                // 4-second deadline back, so the failsafe fires only after 4 seconds without any
                // command.
                if (this.TimerIsRunning && this.MyFailsafeTimerIsRunning)
                {
                    this.MyFailsafeTimer.Change(4000, 0);
                    this.MyFailsafeTimerIsRunning = true;

                }


                // Any exception while handling a command, such as a failing control call, empties
                // the buffer, which also ends the loop.
                try
                {
                    switch (command)
                    {
                        // Start with failsafe. It refuses with 191 when the start speed is outside
                        // MinSpeed..MaxSpeed, the start acceleration is above the maximum or not
                        // positive, or the error manager reports that the treadmill cannot run.
                        // Otherwise it grants control to this Id, arms the one-shot 4-second
                        // failsafe, starts external control and replies 176.
                        case 160:
                            if (this.startSpeed > OptionsManagement.GetInstance.MaxSpeed
                                || this.startSpeed < OptionsManagement.GetInstance.MinSpeed
                                || this.startAccel > OptionsManagement.GetInstance.MaxAcceleration
                                || this.startAccel.GetValue(AccelerationValue.AccelerationUnitEnum.Exact) <= 0.0
                                || !ErrorManagement.GetInstance.RMCanSafelyRun(false, true))
                            {
                                this.SendBytes(new byte[1] { 191 });
                            }
                            else
                            {
                                // Control must be granted before ExternalControl is called, since
                                // the failsafe callback and later commands check
                                // Get_ControlAllowed for this Id.
                                ProtocolManagement.Instance.SetExternalControlAllowed(this.Id, RequestControlState.Allowed, true);
                                this.TimerIsRunning   = true;
                                this.MyFailsafeTimerIsRunning = true;
                                this.MyFailsafeTimer.Change(4000, -1);
                                BasicControl.GetInstance.ExternalControl(this.Id, ExternalControlCommand.Start);
                                this.SendBytes(new byte[1] { 176 });
                            }
                            this.SendAcks(1);
                            continue;
                        // Same checks and start sequence as 160, but the failsafe timer is
                        // disarmed, so control held through this command does not time out; the
                        // reply is 177.
                        case 161:
                            if (this.startSpeed > OptionsManagement.GetInstance.MaxSpeed
                                || this.startSpeed < OptionsManagement.GetInstance.MinSpeed
                                || this.startAccel > OptionsManagement.GetInstance.MaxAcceleration
                                || this.startAccel.GetValue(AccelerationValue.AccelerationUnitEnum.Exact) <= 0.0
                                || !ErrorManagement.GetInstance.RMCanSafelyRun(false, true))
                            {
                                this.SendBytes(new byte[1] { 191 });
                            }
                            else if (!ErrorManagement.GetInstance.RMCanSafelyRun(false, true))
                            { 
                                this.SendBytes(new byte[1] { 191 });
                            }
                            else
                            {
                                ProtocolManagement.Instance.SetExternalControlAllowed(this.Id, RequestControlState.Allowed, true);
                                this.TimerIsRunning   = true;
                                this.MyFailsafeTimer.Change(-1, -1);
                                this.MyFailsafeTimerIsRunning = false;
                                BasicControl.GetInstance.ExternalControl(this.Id, ExternalControlCommand.Start);
                                this.SendBytes(new byte[1] { 177 });
                            }
                            this.SendAcks(1);
                            continue;
                        // Stop: grants control first if this Id does not hold it, so the stop
                        // request goes through even without a prior start, then replies 178.
                        case 162:
                            if (!ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                                ProtocolManagement.Instance.SetExternalControlAllowed(this.Id, RequestControlState.Allowed, true);
                            RMControl.GetInstance.ExternalControl(this.Id, ExternalControlCommand.Stop, new object[] { null });
                            this.SendBytes(new byte[1] { 178 });
                            this.SendAcks(1);
                            continue;
                        // Set speed: expects four ASCII digits in tenths of the active unit.
                        // Example: {163, '0', '1', '2', '3'} gives 123, so 12.3 km/h when IsKmH is
                        // set, otherwise 12.3 mph.
                        case 163:
                            if (!this.helper_getDigits(1, 4, out digits, out tooShort))
                            {
                                // Waits for the missing digits: the command byte stays at the
                                // front of MyData and the next Process call parses it again.
                                if (tooShort)
                                    return;
                                // A non-digit parameter gets byte 190 and then the entire buffer
                                // is discarded, because the code cannot tell where the next
                                // command begins.
                                this.SendBytes(new byte[1] { 190 });
                                this.SendAcks(this.MyData.Count);
                                lock (this.MyData)
                                    this.MyData.Clear();
                            }
                            else if (!ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                            {
                                this.SendBytes(new byte[1] { 191 });
                                this.SendAcks(5);
                            }
                            else
                            {
                                // Speed commands are accepted only while this Id holds control,
                                // and only within MinSpeed..MaxSpeed; any rejection still consumes
                                // all five bytes.
                                SpeedValue speedValue = new SpeedValue(digits / 10.0, this.IsKmH ? SpeedValue.UnitType.kmh : SpeedValue.UnitType.mph);
                                if (speedValue > OptionsManagement.GetInstance.MaxSpeed
                                    || speedValue < OptionsManagement.GetInstance.MinSpeed
                                    || this.startAccel > OptionsManagement.GetInstance.MaxAcceleration
                                    || this.startAccel.GetValue(AccelerationValue.AccelerationUnitEnum.Exact) <= 0.0)
                                {
                                    this.SendBytes(new byte[1] { 190 });
                                    this.SendAcks(5);
                                }
                                else
                                {
                                    RMControl.GetInstance.ExternalControl(this.Id, ExternalControlCommand.SetSpeed, speedValue, startAccel);
                                    this.SendBytes(new byte[1] { 179 });
                                    this.SendAcks(5);
                                }
                            }
                            continue;
                        // Set elevation: four ASCII digits in tenths of a percent, applied only
                        // while this Id holds control and only in 0.5 % steps.
                        case 164:
                            if (!this.helper_getDigits(1, 4, out digits, out tooShort))
                            {
                                if (tooShort)
                                    return;
                                this.SendBytes(new byte[1] { 190 });
                                this.SendAcks(this.MyData.Count);
                                lock (this.MyData)
                                    this.MyData.Clear();
                            }
                            else if (!ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                            {
                                this.SendBytes(new byte[1] { 191 });
                                this.SendAcks(5);
                            }
                            else
                            {
                                ElevationValue elevationValue = new ElevationValue(digits / 10.0, ElevationValue.ElevationUnitEnum.Percent);
                                // Takes the tenths digit of the elevation's Value using decimal
                                // arithmetic. For a Value of 12.5 the fraction 0.5 times 10 gives
                                // 5, which is accepted; for 12.3 it gives 3, which is answered
                                // with 190.
                                switch ((int)((Decimal.One * (Decimal)elevationValue.Value % Decimal.One) * 10M))
                                {
                                    case 0:
                                    case 5:
                                        MSRInterface.GetInstance.SetElevation(elevationValue);
                                        this.SendBytes(new byte[1] { 180 });
                                        this.SendAcks(5);
                                        continue;
                                    default:
                                        this.SendBytes(new byte[1] { 190 });
                                        this.SendAcks(5);
                                        continue;
                                }
                            }
                            continue;
                        // Commands 165, 166, 167 and 169 only check that their 4 or 2 parameter
                        // bytes are digits, reply with 181, 182, 183 or 185, or 191 on a
                        // non-digit, and consume the command with its digits; the value is not
                        // used.
                        case 165:
                            if (!this.helper_getDigits(1, 4, out digits, out tooShort))
                            {
                                if (tooShort)
                                    return;
                                this.SendBytes(new byte[1] { 191 });
                            }
                            else
                                this.SendBytes(new byte[1] { 181 });
                            this.SendAcks(5);
                            continue;
                        case 166:
                            if (!this.helper_getDigits(1, 2, out digits, out tooShort))
                            {
                                if (tooShort)
                                    return;
                                this.SendBytes(new byte[1] { 191 });
                            }
                            else
                                this.SendBytes(new byte[1] { 182 });
                            this.SendAcks(3);
                            continue;
                        case 167:
                            if (!this.helper_getDigits(1, 2, out digits, out tooShort))
                            {
                                if (tooShort)
                                    return;
                                this.SendBytes(new byte[1] { 191 });
                            }
                            else
                                this.SendBytes(new byte[1] { 183 });
                            this.SendAcks(3);
                            continue;
                        // Answered with 184 with no other effect.
                        case 168:
                            this.SendBytes(new byte[1] { 184 });
                            this.SendAcks(1);
                            continue;
                        case 169:
                            if (!this.helper_getDigits(1, 4, out digits, out tooShort))
                            {
                                if (tooShort)
                                    return;
                                this.SendBytes(new byte[1] { 191 });
                            }
                            else
                                this.SendBytes(new byte[1] { 185 });
                            this.SendAcks(5);
                            continue;
                        // Release: revokes control for this Id, disarms the failsafe and stops the
                        // running profile, then replies 186.
                        case 170:
                            ProtocolManagement.Instance.SetExternalControlAllowed(this.Id, RequestControlState.NotAllowed, true);
                            this.TimerIsRunning   = false;
                            this.MyFailsafeTimer.Change(-1, -1);
                            this.MyFailsafeTimerIsRunning = false;
                            RMControl.GetInstance.StopProfile(true, new float?(), true);
                            this.SendBytes(new byte[1] { 186 });
                            this.SendAcks(1);
                            continue;
                        // Only acts while a profile is running and this Id holds control;
                        // otherwise it replies 191.
                        case 171:
                            if (RMControl.GetInstance.CurrentProfileState == ProfileState.Running)
                            {
                                if (!ProtocolManagement.Instance.Get_ControlAllowed(this.Id))
                                {
                                    this.SendBytes(new byte[1] { 191 });
                                    this.SendAcks(1);
                                    continue;
                                }
                                else if (this.startSpeed > OptionsManagement.GetInstance.MaxSpeed 
                                        || this.startSpeed < OptionsManagement.GetInstance.MinSpeed 
                                        || this.startAccel > OptionsManagement.GetInstance.MaxAcceleration 
                                        || this.startAccel.GetValue(AccelerationValue.AccelerationUnitEnum.Exact) <= 0.0)
                                {
                                    // If the start speed or acceleration falls outside the
                                    // configured limits, the profile is stopped instead of slowed,
                                    // and elevation still goes to the minimum.
                                    RMControl.GetInstance.StopProfile(false, new float?(), false);
                                    MSRInterface.GetInstance.SetElevation(OptionsManagement.GetInstance.MinElevation);
                                }
                                else
                                {
                                    // Otherwise the belt is brought to the start speed with the
                                    // start acceleration and the elevation to its minimum, and the
                                    // reply is 187.
                                    MSRInterface.GetInstance.SetSpeed(this.startSpeed, this.startAccel);
                                    MSRInterface.GetInstance.SetElevation(OptionsManagement.GetInstance.MinElevation);
                                }
                                this.SendBytes(new byte[1] { 187 });
                                this.SendAcks(1);
                            }
                            else
                            {
                                this.SendBytes(new byte[1] { 191 });
                                this.SendAcks(1);
                                continue;
                            }
                            continue;
                        // Toggles echoing of consumed commands for all following commands; the
                        // reply 188 itself is sent regardless of the new setting.
                        case 172:
                            this.SendOptionalAcks = !this.SendOptionalAcks;
                            this.SendBytes(new byte[1] { 188 });
                            this.SendAcks(1);
                            continue;
                        case 192:
                            // Mode reply as ASCII: '1' when no profile is running, '2' when a
                            // profile runs and this Id holds control, '3' when one runs under
                            // other control.
                            byte mode = 49;
                            if (RMControl.GetInstance.CurrentProfileState == ProfileState.Running)
                                mode = ProtocolManagement.Instance.Get_ControlAllowed(this.Id) ? (byte)50 : (byte)51;
                            this.SendBytes(new byte[2] { 208, mode });
                            this.SendAcks(1);
                            continue;
                        case 193:
                            // Replies with the prefix byte and four ASCII digits in tenths of the
                            // active unit. Example: an actual speed of 5.4 gives 54, formatted
                            // "0054", sent as 209, '0', '0', '5', '4'.
                            string actualSpeed = (MSRInterface.GetInstance.ActualSpeed.GetValue(this.IsKmH ? SpeedValue.UnitType.kmh : SpeedValue.UnitType.mph) * 10.0).ToString("0000");
                            this.SendBytes(new byte[5] { 209, (byte)actualSpeed[0], (byte)actualSpeed[1], (byte)actualSpeed[2], (byte)actualSpeed[3] });
                            this.SendAcks(1);
                            continue;
                        case 194:
                            // The elevation in percent is scaled to tenths and rounded to the
                            // nearest 0.5 before being formatted as a whole number with at least
                            // four digits. Example: 3.2 % gives 32, divided by 0.5 gives 64,
                            // rounded stays 64, times 0.5 gives 32, sent as "0032".
                            string actualElevation = (Math.Round(MSRInterface.GetInstance.ActualElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent) * 10.0 / 0.5) * 0.5).ToString("0000");
                            this.SendBytes(new byte[5] { 210, (byte)actualElevation[0], (byte)actualElevation[1], (byte)actualElevation[2], (byte)actualElevation[3] });
                            this.SendAcks(1);
                            continue;
                        case 195:
                            string targetSpeed = (MSRInterface.GetInstance.TargetSpeed.GetValue(this.IsKmH ? SpeedValue.UnitType.kmh : SpeedValue.UnitType.mph) * 10.0).ToString("0000");
                            this.SendBytes(new byte[5] { 211, (byte)targetSpeed[0], (byte)targetSpeed[1], (byte)targetSpeed[2], (byte)targetSpeed[3] });
                            this.SendAcks(1);
                            continue;
                        case 196:
                            string targetElevation = (Math.Round(MSRInterface.GetInstance.TargetElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent) * 10.0 / 0.5) * 0.5).ToString("0000");
                            this.SendBytes(new byte[5] { 212, (byte)targetElevation[0], (byte)targetElevation[1], (byte)targetElevation[2], (byte)targetElevation[3] });
                            this.SendAcks(1);
                            continue;
                        // Commands 197 to 205 reply with the command byte plus 16 followed by four
                        // zero bytes and have no other effect.
                        case 197:
                            this.SendBytes(new byte[5] { 213, 0, 0, 0, 0 });
                            this.SendAcks(1);
                            continue;
                        case 198:
                            this.SendBytes(new byte[5] { 214, 0, 0, 0, 0 });
                            this.SendAcks(1);
                            continue;
                        case 199:
                            this.SendBytes(new byte[5] { 215, 0, 0, 0, 0 });
                            this.SendAcks(1);
                            continue;
                        case 200:
                            this.SendBytes(new byte[5] { 216, 0, 0, 0, 0 });
                            this.SendAcks(1);
                            continue;
                        case 201:
                            this.SendBytes(new byte[5] { 217, 0, 0, 0, 0 });
                            this.SendAcks(1);
                            continue;
                        case 202:
                            this.SendBytes(new byte[5] { 218, 0, 0, 0, 0 });
                            this.SendAcks(1);
                            continue;
                        case 203:
                            this.SendBytes(new byte[5] { 219, 0, 0, 0, 0 });
                            this.SendAcks(1);
                            continue;
                        case 204:
                            this.SendBytes(new byte[5] { 220, 0, 0, 0, 0 });
                            this.SendAcks(1);
                            continue;
                        case 205:
                            this.SendBytes(new byte[5] { 221, 0, 0, 0, 0 });
                            this.SendAcks(1);
                            continue;
                        // Tab, line feed, carriage return and space between commands are dropped
                        // without any reply or echo.
                        case 9:
                        case 10:
                        case 13:
                        case 32:
                            lock (this.MyData)
                                this.MyData.RemoveRange(0, 1);
                            continue;
                        // Any other byte gets error 191 and is dropped alone, so parsing continues
                        // with the following byte.
                        default:
                            this.SendBytes(new byte[1] { 191 });
                            this.SendAcks(1);
                            continue;
                    }
                }
                catch (Exception)
                {
                    // The buffer is cleared because after a failure the code cannot tell how many
                    // bytes the failed command used.
                    lock (this.MyData)
                        this.MyData.Clear();
                }
            }
        }

        /// <summary>
        /// Clearing MyIsRunning ends the transport polling loop at its next check; the close calls
        /// then release the link, and any exception from closing is ignored.
        /// </summary>
        public void Stop()
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "x900 stop");
            this.MyIsRunning = false;
            // Both links are checked, but SetPort leaves only one of them set.
            try
            {
                if (this.MySerialPort1 != null)
                    this.MySerialPort1.Close();

                if (this.MyX900Transport != null)
                    this.MyX900Transport.Close();
            }
            catch (Exception)
            {
            }
        } 
    }
}
