/*
 * Wraps a System.IO.Ports.SerialPort as an ITransport that sends through a background queue and
 * receives by short polling. Open configures and opens the port, then starts a task that drains
 * MySends and writes each message in chunks of at most 60 bytes; Send only enqueues and pulses
 * that task. Receive waits up to about 300 ms for bytes and returns what is there, and NewMessage
 * reports both directions (flag true for sent, false for received). Close takes four locks in a
 * fixed order, stops and waits for the send task, disposes the port and raises TransportClosed.
 * Static factories build one unopened transport per matching port, found either through the
 * Windows registry by USB VID/PID or through SerialPort.GetPortNames.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;
namespace XDOP.Transport
{
    public class SerialTransport : ITransport, IDisposable
    {
        /// <summary>
        /// Null means closed: IsOpen tests only this field, which Open sets and which Close, a
        /// failing send task and sport_Disposed clear.
        /// </summary>
        private SerialPort MySerialPort = null;
        /// <summary>
        /// Monitor for the 20 ms waits in Receive; Close takes it last in its lock chain.
        /// </summary>
        private object syncObject = new object();
        private object lockReceive = new object();
        /// <summary>
        /// Held around the read in Receive and by Close and sport_Disposed, so the port field is
        /// not cleared during a read.
        /// </summary>
        private object lockCloseMethod = new object();
        /// <summary>
        /// Taken only by Close, as the first of its four locks; Send synchronizes on MySends
        /// instead.
        /// </summary>
        private object lockSend = new object();
        /// <summary>
        /// Outgoing messages in send order; the queue is also the monitor that Send pulses and the
        /// send task waits on.
        /// </summary>
        private Queue<byte[]> MySends = new Queue<byte[]>();
        private System.Threading.Tasks.Task MySendTask = null;
        /// <summary>
        /// Cleared by Open before the send task starts and set by Close; the task checks it once
        /// per loop pass, so it stops within about 50 ms when the queue is idle.
        /// </summary>
        private bool AbortSendTask = false;
        private SerialTransportParameter parameter=null;
        #region Events

        /// <summary>
        /// Raised after the port is disposed, whether by Close or by a send failure, from the
        /// thread that detected it.
        /// </summary>
        public event EventHandler TransportClosed;
        /// <summary>
        /// Raised on the send task's thread after a whole queued message is written, and on the
        /// caller's thread after Receive reads bytes.
        /// </summary>
        public event EventHandler<TransportMessageEventArgs> NewMessage;
        #endregion

        /// <summary>
        /// Read-only holder for three strings, set once by its constructor.
        /// </summary>
        private class USBDeviceInfo
		{
			public USBDeviceInfo(string deviceID, string pnpDeviceID, string description)
			{
				DeviceID = deviceID;
				PnpDeviceID = pnpDeviceID;
				Description = description;
			}
			public string DeviceID { get; private set; }
			public string PnpDeviceID { get; private set; }
			public string Description { get; private set; }
		}
        #region Constructor
        /// <summary>
        /// Only stores the parameters; no port is touched until Open.
        /// </summary>
        public SerialTransport(SerialTransportParameter parameter)
        {
            Parameter = parameter;
        }
        #endregion

        /// <summary>
        /// Two transports are equal when they have the same runtime type and their parameter
        /// objects compare equal, so two instances for the same port and settings match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            else if (!obj.GetType().Equals(GetType()))
                return false;
            else
            {
                SerialTransport sp = (SerialTransport)obj;
                return Parameter.Equals(sp.parameter);
            }
        }
        /// <summary>
        /// Hashes the parameters only, matching what Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return Parameter.GetHashCode();
        }
        /// <summary>
        /// The SERIALCOMM device map lists the serial ports that are present as value data, so a
        /// port name counts as connected only if some value equals it exactly (case-sensitive).
        /// </summary>
        private static bool IsDeviceConnected(string comName)
        {
            if (comName == null) return false;
            string descr;

            Microsoft.Win32.RegistryKey LocalMachine = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey rk1 = LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");
            if (rk1 != null)
            {
                foreach (var valueNames in rk1.GetValueNames())
                {
                    descr = (string)rk1.GetValue(valueNames);
                    if (comName.Equals(descr))
                    {
                        return true;
                    }

                }

            }
            return false;
        }

        /// <summary>
        /// Collects port names of present devices whose USB registry key matches the given VID and
        /// PID, for example vid "04D8" and pid "000A" give the pattern "^VID_04D8.PID_000A".
        /// </summary>
        private static List<string> ComPortNames(string vid, string pid, string expectedLocationPath)
        {
            // The dot matches any one character, and the pattern is anchored only at the start, so
            // keys with suffixes such as interface numbers also match.
            var pattern = string.Format("^VID_{0}.PID_{1}", vid, pid);

            var _rx = new Regex(pattern, RegexOptions.IgnoreCase);
            var comports = new List<string>();


            Microsoft.Win32.RegistryKey LocalMachine = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey rootUSB = LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB");
            if (rootUSB != null)
            {
                foreach (var vidpidSubKeyNames in rootUSB.GetSubKeyNames())
                {
                    // Any exception inside one VID/PID key skips the rest of that key's instances
                    // and moves on to the next key.
                    try
                    {
                        if (_rx.Match(vidpidSubKeyNames).Success)
                        {
                            var vidKey = rootUSB.OpenSubKey(vidpidSubKeyNames);
                            if (vidKey != null)
                            {
                                foreach (var serialSubKey in vidKey.GetSubKeyNames())
                                {
                                    var serialKey = vidKey.OpenSubKey(serialSubKey);

                                    // Each instance key holds its assigned COM name under Device
                                    // Parameters\PortName; names are added only if SERIALCOMM
                                    // lists them as present.
                                    var parametersSubkey = serialKey.OpenSubKey("Device Parameters");

                                    if (IsDeviceConnected((string)parametersSubkey.GetValue("PortName")))
                                    {
                                        comports.Add((string)parametersSubkey.GetValue("PortName"));
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
            return comports;
        }
        

        /// <summary>
        /// Formats the IDs as four uppercase hex digits (vid 1240 becomes "04D8") and wraps any
        /// registry failure in InvalidArgumentException; each returned transport copies only
        /// Baudrate, DataBits and BufferSize from parameter, and none is opened.
        /// </summary>
        public static List<ITransport> getIXDOPComs(SerialTransportParameter parameter,ushort pid,ushort vid,string expectedLocationInformation = null)
        {
            List<ITransport> result = new List<ITransport>();
            var deviceCaption = new List<String>();
            try
            {
                foreach (var port in ComPortNames(vid.ToString("X4"),pid.ToString("X4"), expectedLocationInformation))
                    deviceCaption.Add(port);
            }
            catch (Exception e)
            {
                throw new XDOP.Core.Exception.InvalidArgumentException("Error listing comports",e);
            }
            var deviceCaptionList = deviceCaption.ToArray();


            foreach (var caption in deviceCaptionList)
            {
                SerialTransportParameter commandParameter = new SerialTransportParameter(caption,
                    parameter.Baudrate, parameter.DataBits);
                commandParameter.BufferSize = parameter.BufferSize;
                var communication = new SerialTransport(commandParameter);
                result.Add(communication);
            }
            return result;
        }
        /// <summary>
        /// Lists every port from SerialPort.GetPortNames, or only the one equal to parameter.Port
        /// when Port is set; an absent port gives an empty list, and the comparison is
        /// case-sensitive.
        /// </summary>
        public static List<ITransport> getIXDOPComs(SerialTransportParameter parameter)
        {
            List<ITransport> result = new List<ITransport>();
            var deviceCaption = new List<String>();
            var sp = SerialPort.GetPortNames();
            for (int i = 0; i < sp.Length; i++)
            {
                if (parameter.Port == null || sp[i].Equals(parameter.Port))
                {
                    SerialTransportParameter commandParameter = new SerialTransportParameter(sp[i],
                        parameter.Baudrate, parameter.DataBits);
                    commandParameter.BufferSize = parameter.BufferSize;
                    var communication = new SerialTransport(commandParameter);
                    result.Add(communication);
                }
            }
            return result;
        }

        #region SerialTransport Properties
        /// <summary>
        /// Open reads these values each time it opens the port, so a change while open takes effect
        /// only at the next Open.
        /// </summary>
        public SerialTransportParameter Parameter { 
            get { return parameter; }
            set { parameter = value; }
        }
        #endregion
       
        #region ITransport Members
        /// <summary>
        /// Returns as soon as the message is queued; write failures are not reported here but
        /// surface later as TransportClosed. The array reference itself is queued, so changes to it
        /// before the task writes it change what is sent, and a null message is dequeued and
        /// dropped.
        /// </summary>
        public void Send(byte[] message)
        {
            if (!IsOpen())
                throw new Exception("Serial Port is not open");
            lock (MySends)
            {
                MySends.Enqueue(message);
                // Wakes the send task at once instead of letting it finish its 50 ms wait.
                System.Threading.Monitor.Pulse(MySends);

            }
        }
        #endregion

        /// <summary>
        /// Body of the send task started by Open; it runs until Close sets AbortSendTask or an
        /// exception ends it.
        /// </summary>
        private void ProcessSendQueue()
        {
            byte[] message = null;
            try
            {
                while (!AbortSendTask)
                {
                    
                    // The throw lands in the catch below, which ends the task and raises
                    // TransportClosed.
                    if (MySerialPort == null)
                        throw new Core.Exception.InvalidArgumentException("send comport failed, port was disposed earlier: " + (Parameter == null ? "" : Parameter.Port));
                    lock (MySends)
                    {
                        // Waits at most 50 ms so the abort flag is rechecked even when nothing is
                        // sent.
                        if (MySends.Count > 0)
                            message = MySends.Dequeue();
                        else
                            System.Threading.Monitor.Wait(MySends, 50);
                    }
                    if (message != null)
                    {

                        // Writes 60-byte chunks followed by the remainder, for example 150 bytes
                        // go out as 60, 60 and 30; each write can block up to the 1000 ms
                        // WriteTimeout set in Open.
                        int offset = 0;

                        while (offset < message.Length)
                        {
                            if (message.Length - offset > 60)
                            {
                                MySerialPort.Write(message, offset, 60);
                                offset += 60;
                            }
                            else
                            {
                                MySerialPort.Write(message, offset, message.Length - offset);
                                offset += (message.Length - offset);
                            }
                        }

                        // Raised only once every chunk is written, with the outgoing flag set.
                        if (NewMessage != null)
                            NewMessage.Invoke(this, new TransportMessageEventArgs(message, true));
                    }
                    // Cleared so an idle pass does not write the same message again.
                    message = null;
                }
            }
            catch (Exception)
            {
                // Any failure, including a write timeout, disposes and clears the port so IsOpen
                // turns false; exceptions from the event handlers are swallowed.
                try
                {
                    try
                    {
                        MySerialPort.Dispose();
                    }
                    catch (Exception) { }
                    MySerialPort = null;
                    if (TransportClosed != null)
                        TransportClosed.Invoke(this, new EventArgs());
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Receive byte Data. This method blocks for ReceiveTimeout ms.
        /// </summary>
        /// <returns></returns>
        public byte[] Receive()
        {
            // Only one Receive runs at a time, and Close waits on lockReceive for a running call
            // to finish.
            try
            {
                lock (lockReceive)
                {
                    if (MySerialPort == null)
                        throw new Core.Exception.ConnectionException("Connection must first be opened");

                    
                    // Bytes already buffered are returned at once, with no waiting.
                    int bytesToRead = MySerialPort.BytesToRead;
                    if (bytesToRead == 0)
                    {
                        lock (syncObject)
                        {
                            // Checks up to 15 times, waiting 20 ms after each empty check, so an
                            // idle port returns after about 300 ms; no code here pulses
                            // syncObject, so each wait runs its full time.
                            int i = 0;
                            do
                            {
                                i++;
                                bytesToRead = MySerialPort.BytesToRead;
                                if (bytesToRead == 0)
                                {
                                    System.Threading.Monitor.Wait(syncObject, 20);
                                }
                            } while (bytesToRead == 0 && i < 15);
                        }
                    }
                    // No data within the wait gives an empty array, not null.
                    if (bytesToRead == 0)
                        return new byte[] { };
                    lock (lockCloseMethod)
                    {
                        byte[] buffer = new byte[bytesToRead];
                        // Reads exactly the count seen above; if fewer bytes come back, they are
                        // copied into an array of exactly that length.
                        Int32 readBytes = MySerialPort.Read(buffer, 0, bytesToRead);
                        if (readBytes == bytesToRead)
                        {
                            if (NewMessage != null && readBytes > 0)
                                NewMessage.Invoke(this, new TransportMessageEventArgs(buffer, false));
                            return buffer;
                        }
                        byte[] buffer2 = new byte[readBytes];
                        Array.Copy(buffer, 0, buffer2, 0, readBytes);

                        if (NewMessage != null && readBytes > 0)
                            NewMessage.Invoke(this, new TransportMessageEventArgs(buffer2, false));

                        return buffer2;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region ITransport Members


        /// <summary>
        /// Open Connection to Serialport.
        /// </summary>
        /// <exception cref="System.UnauthorizedAccessException">Access is denied to the port. </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The property is set to an invalid value. -or- parameter is not <see cref="SerialTransportParameter"/>.</exception>
        /// <exception cref="System.ArgumentException">property is ""; the port name must begin with "COM" or port name was not valid.  </exception>
        /// <exception cref="System.IO.IOException">The port is in an invalid state.-or-Param not set (null). </exception>
        /// <exception cref="System.InvalidOperationException">The specified port is open. </exception>
        public bool Open()
        {
            
            
            // A port that is already open returns true without applying the current parameters.
            try
            {
                if (IsOpen())
                    return true;
                // Cleared before the task starts so a transport closed earlier can be reopened.
                AbortSendTask = false;
                MySerialPort = new SerialPort(parameter.Port);
                if (MySerialPort == null)
                    return false;
                MySerialPort.BaudRate =(int)parameter.Baudrate;
                MySerialPort.DataBits = (int)parameter.DataBits;
                MySerialPort.Handshake = Handshake.None;
                MySerialPort.StopBits = StopBits.One;
                MySerialPort.Parity = Parity.None;
                // Sets DTR and RTS as the parameters ask (both on by default) while no handshake
                // is in use.
                MySerialPort.DtrEnable = parameter.DtrEnabled;
                MySerialPort.RtsEnable = parameter.RtsEnabled;
                // Write timeouts end the send task; reads in Receive ask only for bytes already
                // counted.
                MySerialPort.WriteTimeout = 1000;
                MySerialPort.ReadTimeout = 1000;

                MySerialPort.Open();
                // Drops bytes received before this Open so the first Receive sees only newer data.
                MySerialPort.DiscardInBuffer();
                // Started only after the port is open, because the task treats a null port as a
                // failure.
                MySendTask = new System.Threading.Tasks.Task(ProcessSendQueue);
                MySendTask.Start();
                return true;
            }catch(Exception e) when(e is System.UnauthorizedAccessException ||e is System.ArgumentOutOfRangeException || e is System.ArgumentException || e is System.IO.IOException || e is System.InvalidOperationException)
            {
                // For the listed exception types the half-opened port is disposed and cleared
                // before the original exception is rethrown, leaving IsOpen false.
                try
                {
                    if (MySerialPort != null)
                        MySerialPort.Dispose();
                    MySerialPort = null;
                    throw;
                }
                catch (Exception e1) when (e1 is System.UnauthorizedAccessException || e1 is System.ArgumentOutOfRangeException || e1 is System.ArgumentException || e1 is System.IO.IOException || e1 is System.InvalidOperationException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Clears the port under lockCloseMethod, so it cannot happen in the middle of a read in
        /// Receive, and then calls Close.
        /// </summary>
        private void sport_Disposed(object sender, EventArgs e)
        {
            lock (lockCloseMethod)
            {
                MySerialPort= null;
            }
            Close();
        }

        /// <summary>
        /// Reflects only the field, not the port's own IsOpen state.
        /// </summary>
        public bool IsOpen()
        {
            return (MySerialPort != null);
        }
        /// <summary>
        /// Lock order is lockSend, lockReceive, lockCloseMethod, syncObject; code that takes more
        /// than one of these must keep this order.
        /// </summary>
        public void Close()
        {
            try
            {
                
                lock (lockSend)  
                {
                    lock (lockReceive)
                    {
                        lock (lockCloseMethod)
                        {
                            lock (syncObject)
                            {
                                if (IsOpen())
                                {
                                    // The send task takes none of these four locks, so waiting for
                                    // it here cannot block on them; it stops within about 50 ms,
                                    // or after its current chunk write. Messages still queued are
                                    // not removed, so a later Open sends them.
                                    AbortSendTask = true;
                                    MySendTask.Wait();
                                    if (MySerialPort != null)
                                    {
                                        try
                                        {
                                            // The listed failures are ignored so the field is
                                            // still cleared and the event still raised.
                                            MySerialPort.Dispose();
                                        }
                                        catch(Exception e) when(e is UnauthorizedAccessException || e is System.ArgumentOutOfRangeException || e is System.ArgumentException || e is System.IO.IOException || e is System.InvalidOperationException || e is System.Threading.Tasks.TaskCanceledException)
                                        {
                                            //force the close method

                                        }
                                        
                                        MySerialPort = null;
                                        // Raised while all four locks are still held.
                                        if (TransportClosed != null)
                                            TransportClosed.Invoke(this, new EventArgs());
                                    }

                                }
                            }
                        }

                    }
                }
            }catch(Exception e)
            {
                //force the close method
                MySerialPort = null;
                // Any other failure still leaves the transport closed and raises the event.
                if (TransportClosed != null)
                    TransportClosed.Invoke(this, new EventArgs());

                if (e is System.Threading.Tasks.TaskCanceledException)
                    return;
            }
           
           
        }

        #endregion

        #region Object Members
        /// <summary>
        /// Formats port and baud rate, for example "COM3, 115200".
        /// </summary>
        public override string ToString()
        {
            if (Parameter != null)
                return Parameter.Port + ", " + Parameter.Baudrate.ToString();
            else
                return "No parameter set";
        }
	#endregion
        public void Dispose()
        {
            
            Dispose(true);
       
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Close has already waited for the send task, and a task that has finished can be
                // disposed; any failure from Task.Dispose is ignored.
                Close();
                if (MySendTask != null)
                {
                    try
                    {
                        MySendTask.Dispose();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            
        }
    }
}
