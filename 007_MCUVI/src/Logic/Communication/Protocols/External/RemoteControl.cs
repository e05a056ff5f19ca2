/*
 * Finds a USB serial device by searching the Windows registry, opens its port and runs a
 * request/reply protocol plus an event stream over it, shared through the single Instance. A
 * background ReadTask collects incoming bytes into frames and passes each to DoMessage. DoMessage
 * either hands a reply to a caller blocked in SendAndReceive, using Monitor.Wait and Pulse on
 * LockSendAndReceive, or turns an event into a static key-state update. A one-shot failsafe timer
 * is pushed back on every received frame and raises Failsafe when frames stop arriving.
 * StartConnecting retries TryConnect every ten seconds until the GUI closes, and Close tears the
 * port, timer and reader down.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Core.Messages;
using XDOP.Core.Messages.Requests;
using XDOP.Core.Messages.Responses;
using Microsoft.Win32;
using MCU_VI.GUI.Common;
using System.Text.RegularExpressions;

namespace MCU_VI.Logic.Communication.Protocols.External
{
    /// <summary>
    /// Synchronized Serial connection class
    /// </summary>
    /// <remarks>
    /// Handles Messages and it's replies automatically.
    /// Synchronized
    /// </remarks>
    internal class RemoteControl
    {
        /// <summary>
        /// One-shot timer whose due time is reset on every received frame, so it only fires when
        /// the device goes quiet.
        /// </summary>
        System.Threading.Timer MyFailsafeTimer;

        #region Connection fields and methods for connecting as well as resolving com port name

        SerialPort MySerialPort;
        /// <summary>
        /// Polled by ReadTask on each pass; Close sets it so the reader returns, and TryConnect
        /// clears it before starting a new reader.
        /// </summary>
        bool AbortThread;
        bool GUIClosed = false;
        /// <summary>
        /// Written by DoMessage on the reader thread and read by SendAndReceive while both hold
        /// LockSendAndReceive; SendAndReceive clears it before each write so a stale reply is not
        /// taken for the new one.
        /// </summary>
        IMessage CurrentResponseMessage;

        /// <summary>
        /// Returns true only when comName appears as a value under the SERIALCOMM device map key; a
        /// null name or a missing key gives false.
        /// </summary>
        static bool IsDeviceConnected(string comName)
        {
            if (comName == null)
            {
                return false;
            }

            RegistryKey oReg;

            oReg = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");

            if (oReg != null)
            {
                foreach (string sName in oReg.GetValueNames())
                {
                    string value = (string)oReg.GetValue(sName);
                    if (comName.Equals(value))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Searches the USB enumeration key for subkeys whose names start with "VID_" plus vid, any
        /// one character, then "PID_" plus pid, ignoring case. For each instance under a match, it
        /// reads PortName from "Device Parameters" and keeps the name if IsDeviceConnected finds
        /// it. With vid "04D8" and pid "00DE", the pattern "^VID_04D8.PID_00DE" matches
        /// "VID_04D8&amp;PID_00DE".
        /// </summary>
        static List<string> ComPortNames(string vid, string pid, string expectedLocationPath)
        {
            Regex regex = new Regex("^VID_" + vid + ".PID_" + pid, RegexOptions.IgnoreCase);
            List<string> baudSerialNumbers = new List<string>();

            RegistryKey rk1 = Registry.LocalMachine;
            RegistryKey rk2 = rk1.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB");

            if (rk2 != null)
                foreach (string s3 in rk2.GetSubKeyNames())
                {
                    // An exception inside one matching subkey, such as a missing "Device
                    // Parameters" key, drops the rest of that subkey and moves on to the next one.
                    try
                    {
                        if (!regex.Match(s3).Success)
                            continue;

                        RegistryKey rk3 = rk2.OpenSubKey(s3);

                        if (rk3 == null)
                            continue;

                        foreach (string s4 in rk3.GetSubKeyNames())
                        {
                            RegistryKey rk4 = rk3.OpenSubKey(s4).OpenSubKey("Device Parameters");

                            if (IsDeviceConnected((string)rk4.GetValue("PortName")))
                            {
                                baudSerialNumbers.Add((string)rk4.GetValue("PortName"));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }

            return baudSerialNumbers;
        }

        #endregion

        #region abstract members

        /// <summary>
        /// Locks on this, so the check waits while Receive, TryConnect, Close or a write hold that
        /// lock.
        /// </summary>
        private bool IsOpen
        {
            get
            {
                lock (this)
                {
                    if (this.MySerialPort != null && this.MySerialPort.IsOpen)
                        return true;

                    return false;
                }
            }
        }

        ushort pid = 0xDE;
        ushort vid = 0x04D8;

        #endregion

        /// <summary>
        /// Serializes whole request/reply exchanges and is the monitor that DoMessage pulses when a
        /// reply frame arrives.
        /// </summary>
        object LockSendAndReceive = new object();
        /// <summary>
        /// Keeps Receive to one caller at a time; it is separate from the lock on this, which
        /// Receive gives up while waiting.
        /// </summary>
        object lockReceive = new object();


        /// <summary>
        /// Private so that the only way to get an object is Instance; it also ties shutdown to the
        /// GUI closing event.
        /// </summary>
        private RemoteControl()
        {
            GuiHelper.AppIsClosing += GuiHelper_AppIsClosing;
        }

        /// <summary>
        /// Setting GUIClosed ends the StartConnecting loop, and Close then stops the reader and
        /// frees the port.
        /// </summary>
        private void GuiHelper_AppIsClosing(object sender, EventArgs e)
        {
            GUIClosed = true;
            Close();
        }

        static RemoteControl MyInstance = null;
        static object Lock = new object();

        /// <summary>
        /// Created lazily under Lock, so concurrent first calls still get one shared object.
        /// </summary>
        public static RemoteControl Instance
        {
            get
            {
                lock (Lock)
                    if (MyInstance == null)
                        MyInstance = new RemoteControl();

                return MyInstance;
            }
        }

        /// <summary>
        /// Attempts to find the emergency key serial port and connects to it.
        /// </summary>
        public bool TryConnect()
        {
            // Only the first port found is opened; the loop body returns true after it, and false
            // comes back only when no port matched. An exception from Open goes to the caller.
            lock (this)
            {
                List<string> strings = new List<string>();

                try
                {
                    // Formats the numbers as four hex digits, so 0x04D8 becomes "04D8" and 0xDE
                    // becomes "00DE".
                    foreach (var item in ComPortNames(vid.ToString("X4"), pid.ToString("X4"), ""))
                    {
                        strings.Add(item);
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                foreach (var port in strings.ToArray())
                {
                    MySerialPort = new SerialPort(port);

                    if (MySerialPort == null)
                        return false;

                    MySerialPort.BaudRate = 115200;
                    MySerialPort.Handshake = Handshake.None;
                    MySerialPort.StopBits = StopBits.One;
                    MySerialPort.Parity = Parity.None;
                    MySerialPort.DtrEnable = true;
                    MySerialPort.RtsEnable = true;
                    MySerialPort.WriteTimeout = 1000;
                    MySerialPort.ReadTimeout = 1000;

                    MySerialPort.Open();
                    // Drops bytes that were queued before the reader started, so framing begins on
                    // fresh data.
                    MySerialPort.DiscardInBuffer();
                    AbortThread = false;

                    // The reader has to be running before the request below is sent, or the reply
                    // frame would never reach DoMessage.
                    var myTask = new Task(() => { ReadTask(); });
                    myTask.Start();

                    // Runs on the thread pool so that TryConnect returns without waiting up to 30
                    // seconds for SendAndReceive.
                    Task.Run(() =>
                    {
                        var response = SendAndReceive(ActionRequestMessage.makeMessage(Encoding.UTF8.GetBytes(GetDeviceInformation)));

                        if (response is ActionResponseMessage)
                        {
                            var serialNumber = ((ActionResponseMessage)response).OutArgs[0].Value.GetValueAsString;
                            var hardwareRevision = ((ActionResponseMessage)response).OutArgs[1].Value.GetValueAsString;
                            var firmwareVersion = ((ActionResponseMessage)response).OutArgs[2].Value.GetValueAsString;
                            var bootloaderVersion = ((ActionResponseMessage)response).OutArgs[3].Value.GetValueAsString;
                        }
                    });

                    //Failsafe Timer
                    if (MyFailsafeTimer != null)
                    {
                        MyFailsafeTimer.Dispose();
                        MyFailsafeTimer = null;
                    }
                    // First deadline is 5500 ms after connecting; a period of 0 makes the callback
                    // fire once rather than repeat.
                    MyFailsafeTimer = new System.Threading.Timer(TimerDue, null, 5500, 0);

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so Failsafe handlers are called there and not on the GUI
        /// thread.
        /// </summary>
        private void TimerDue(object o)
        {
            Failsafe?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Idempotent: the timer and the port are each released only when present, and both fields
        /// are set to null afterwards.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                AbortThread = true;

                if (MyFailsafeTimer != null)
                {
                    try
                    {
                        MyFailsafeTimer.Dispose();
                        MyFailsafeTimer = null;
                    }
                    catch (Exception e)
                    {
                    }
                }

                if (MySerialPort != null)
                {
                    try
                    {
                        MySerialPort.Close();
                    }
                    catch (Exception e)
                    {
                    }

                    MySerialPort = null;
                }
            }
        }

        public event EventHandler Failsafe;

        /// <summary>
        /// Static, so its value lasts across reconnects and is shared by every user of the class.
        /// </summary>
        public static UInt32 CurrentKeyState = 0;

        public class KeyStateChangeEventArgs : EventArgs
        {
            public UInt32 NewState;

            public KeyStateChangeEventArgs(UInt32 newState)
            {
                this.NewState = newState;
            }
        }

        public static event EventHandler<KeyStateChangeEventArgs> KeyStateChanged;

        /// <summary>
        /// Loops until AbortThread is set or an exception occurs. When no complete frame is
        /// buffered, it appends the result of Receive and loops again. When a frame is found, it
        /// resets the failsafe deadline and dispatches the frame. Any exception, including one from
        /// a port that another method set to null, ends the loop through Close.
        /// </summary>
        private async void ReadTask()
        {
            try
            {
                var byteBuffer = new List<byte>();

                while (true)
                {
                    //schnell beenden wenn die Verbindung terminiert wird
                    if (AbortThread)
                        return;

                    byte[] temMessage = null;

                    // try to find message in buffer
                    var index = byteBuffer.IndexOf(0x2a);
                    // A frame ends at a 0x2A byte followed by 0x5A; a 0x2A in the last position
                    // stops the search until more bytes arrive.
                    while (index >= 0 && index != byteBuffer.Count - 1)
                    {
                        if (byteBuffer[index + 1] == 0x5a)
                        {
                            //Message found, nicht vergessen um das ETX erweitern
                            var start = byteBuffer.IndexOf(0x2A);
                            // The frame runs from the first 0x2A in the buffer through the 0x5A.
                            // Example: buffer [01 2A 41 2A 5A 07] gives index 3 and start 1, so
                            // the frame is [2A 41 2A 5A] with length 3-1+2 = 4.
                            temMessage = byteBuffer.GetRange(start, index - start + 2).ToArray();
                            // Removes everything up to the 0x5A, including bytes before the start;
                            // in the example only [07] is left.
                            byteBuffer.RemoveRange(0, index + 2);
                            break;
                        }

                        index = byteBuffer.IndexOf(0x2a, index + 1);
                    }

                    if (temMessage == null)
                    {
                        //schnell beenden wenns die Verbindung verloren hat
                        if (AbortThread)
                            return;

                        byte[] rcv;

                        if (MySerialPort.IsOpen)
                            rcv = Receive();
                        else
                        {
                            //Port noch nicht offen -> kurz warten
                            await Task.Delay(50);
                            continue;
                        }

                        //Wenn nichts empfangen wurde gleich weitermachen
                        if (rcv.Length == 0)
                            continue;

                        if (rcv.Length > 0)
                        {
                            byteBuffer.AddRange(rcv);
                            continue;
                        }
                    }

                    // Each frame moves the failsafe deadline to 2500 ms from now, so Failsafe
                    // fires only after 2.5 s without a frame.
                    MyFailsafeTimer.Change(2500, 0);

                    DoMessage(temMessage);
                }
            }
            catch (Exception ex)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Reply frames are handed to SendAndReceive. For events from service 0, each updated
        /// variable with index 0 is parsed as an unsigned integer into CurrentKeyState, and
        /// KeyStateChanged is raised on the calling thread, which is the reader thread when called
        /// from ReadTask.
        /// </summary>
        public void DoMessage(byte[] message)
        {
            var Message = MessageFactory.createResponseMessage(message, 0);

            if (Message is ActionResponseMessage || Message is ErrorResponseMessage || Message is QueryResponseMessage)
            {
                lock (LockSendAndReceive)
                {
                    CurrentResponseMessage = Message;
                    // Wakes the SendAndReceive caller waiting on this monitor; with no caller
                    // waiting, the reply stays in CurrentResponseMessage until the next send
                    // clears it.
                    Monitor.Pulse(LockSendAndReceive);
                }
            }

            if (Message is EventMessage && ((EventMessage)Message).ServiceIndex == 0)
            {
                foreach (var item in ((EventMessage)Message).UpdatedVariables)
                {
                    if (item.NewValue.Index == 0)
                    {
                        CurrentKeyState = UInt32.Parse(item.NewValue.Value.GetValueAsString);
                        KeyStateChanged?.Invoke(this, new KeyStateChangeEventArgs(CurrentKeyState));
                    }
                }
            }
        }

        /// <summary>
        /// Blocks for at most about 300 ms (15 rounds of 20 ms) when nothing is buffered, and
        /// returns an empty array if nothing arrives. Otherwise it reads the bytes available at
        /// that moment.
        /// </summary>
        public byte[] Receive()
        {
            try
            {
                lock (lockReceive)
                {
                    //ports sind nicht offen
                    if (this.MySerialPort == null)
                        throw new Exception("Connection must first be opened");

                    var length = this.MySerialPort.BytesToRead;

                    lock (this)
                    {
                        if (length == 0)
                        {
                            int round = 0;
                            do
                            {
                                {
                                    round++;
                                    length = this.MySerialPort.BytesToRead;

                                    //Warten auf nachzulieferndes
                                    if (length == 0)
                                        Monitor.Wait(this, 20);
                                }
                            }
                            while (length == 0 && round < 15);
                        }

                        if (length == 0)
                            return new byte[] { };

                        var buffer = new byte[length];

                        // Read can return fewer bytes than requested, so a shorter copy holding
                        // only the bytes received is returned.
                        int result = this.MySerialPort.Read(buffer, 0, length);
                        if (result == length)
                            return buffer;

                        var trucatedBuffer = new byte[result];
                        Array.Copy(buffer, 0, trucatedBuffer, 0, result);
                        return trucatedBuffer;
                    }
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Only one exchange runs at a time; a caller that cannot get the lock within 3 s gets a
        /// ConnectionException. Monitor.Wait releases LockSendAndReceive so that DoMessage can
        /// store the reply and pulse. An error reply is logged and thrown as DeviceErrorException,
        /// and the reply type and index must match the request type.
        /// </summary>
        private IMessage SendAndReceive(IMessage message)
        {
            if (message == null)
                throw new InvalidArgumentException("message was null");

            IMessage result;

            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(LockSendAndReceive, 3000, ref lockTaken);

                if (!lockTaken)
                    throw new ConnectionException("sending timeout occurred!");

                if (!this.IsOpen)
                    throw new ConnectionException("Connection aborted");

                try
                {
                    var buffer = message.GetBytes(true);
                    // The checksum is appended to the serialized bytes before the write, and the
                    // port gets the final buffer.
                    Message.AddChecksum(ref buffer);
                    this.CurrentResponseMessage = null;

                    lock (this)
                    {
                        this.MySerialPort.Write(buffer, 0, buffer.Length);
                    }
                }
                catch (Exception e)
                {
                    // A failed write drops the port, so IsOpen becomes false and StartConnecting
                    // reconnects on its next pass.
                    try
                    {
                        this.MySerialPort.Close();
                        this.MySerialPort = null;
                    }
                    catch (Exception e2)
                    { }

                    throw new ConnectionException("Couldn't send Message", e);
                }

                // Waits up to 30 s; a pulse can also come without CurrentResponseMessage being
                // set, which the second null check covers.
                var gotReply = Monitor.Wait(LockSendAndReceive, 30 * 1000);
                //nothing back received
                if (this.CurrentResponseMessage == null && !gotReply)
                {
                    try
                    {
                        this.MySerialPort.Close();
                        this.MySerialPort = null;
                    }
                    catch (Exception e2)
                    { }
                    throw new ConnectionException("Couldn't get reply");
                }
                if (this.CurrentResponseMessage == null)
                    throw new ConnectionException(ConnectionException.ErrorCodes.ConnectionTimeoutOccured, "No response received!");

                result = this.CurrentResponseMessage;
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(LockSendAndReceive);
            }

            //Check Error Response
            if (result.GetType().Name == "ErrorResponseMessage")
            {
                Core.GetInstance.FireLogMessage(LogEventArgs.eLevel.Error, "Device send error response: " + ((ErrorResponseMessage)result).ErrorCode + ", " + ((ErrorResponseMessage)result).ErrorText);
                throw new DeviceErrorException(int.Parse(((ErrorResponseMessage)result).ErrorCode), ErrorCodeEnum.DeviceError, "Device send error response: " + ((ErrorResponseMessage)result).ErrorCode + ", " + ((ErrorResponseMessage)result).ErrorText);
            }
            //Check Message Type
            switch (message.GetType().Name)
            {
                case "ActionRequestMessage":
                    if (!(result is ActionResponseMessage))
                        throw new XDOPException(ErrorCodeEnum.WrongMessageType, "reply was: " + result.GetType().ToString());
                    if (((ActionResponseMessage)result).ActionIndex != ((ActionRequestMessage)message).ActionIndex)
                        throw new XDOPException("Action index from reply doesn't match to request");
                    break;
                case "QueryRequestMessage":
                    if (!(result is QueryResponseMessage))
                        throw new XDOPException(ErrorCodeEnum.WrongMessageType, "reply was: " + result.GetType().ToString());
                    if (((QueryResponseMessage)result).VariableIndex != ((QueryRequestMessage)message).VariableIndex)
                        throw new XDOPException(ErrorCodeEnum.WrongIndex);
                    break;
                case "RootDescriptionRequestMessage":
                    if (!(result is RootDescriptionRequestMessage))
                        throw new XDOPException(ErrorCodeEnum.WrongMessageType, "reply was: " + result.GetType().ToString());
                    break;
                default:
                    throw new XDOPException(ErrorCodeEnum.WrongMessageType, "");
            }

            return result;
        }



        /// <summary>
        /// Fire-and-forget loop: every 10 s it calls TryConnect when the port is not open, ignoring
        /// any exception, and stops once GUIClosed is set.
        /// </summary>
        internal void StartConnecting()
        {
            Task.Run(async () =>
            {
                while (!GUIClosed)
                {
                    if (!IsOpen)
                    {
                        try
                        {
                            TryConnect();
                        }
                        catch
                        {
                        }
                    }

                    await Task.Delay(10 * 1000);
                }
            });
        }


        /// <summary>
        /// Request payload, UTF-8 encoded into the ActionRequestMessage that TryConnect sends right
        /// after opening the port.
        /// </summary>
        static string GetDeviceInformation = "*A0s0*Y0:3E*Z";


    }
}
