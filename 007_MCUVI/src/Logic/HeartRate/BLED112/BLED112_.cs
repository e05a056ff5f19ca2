/*
 * Runs a serial link to a BGAPI-framed device using three foreground threads started by Start. T2
 * (ParserMethod) copies raw port bytes into the shared CurrentResponseBytes buffer. T1
 * (MyPort_DataReceived) cuts complete frames out of that buffer: Command-typed frames go to a
 * caller blocked in SendAndReceiveCommand through Monitor on LockSendAndReceive, and Event-typed
 * frames go onto the Events queue. T3 (EventThreadMethod) drains that queue into NewEventMessage.
 * Close sets the shared Abort flag that all three loops poll, then joins the threads and closes
 * the port.
 */
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace MCU_VI.Logic.HeartRate.BLED112
{
    public class BLED112_
    {
#region EventArgs

        /// <summary>
        /// Pairs a frame with the DateTime.Now taken when it was written to the port or parsed from
        /// it.
        /// </summary>
        public class EventArgsBLE : EventArgs
        {
            public BGAPIMessage MyMessage;
            public DateTime TimeStamp;

            public EventArgsBLE(BGAPIMessage message, DateTime stamp)
            {
                TimeStamp = stamp;
                MyMessage = message;
            }
        }

#endregion EventArgs

        /// <summary>
        /// Raised on the sending thread after a successful write, while LockSendAndReceive is still
        /// held.
        /// </summary>
        public event EventHandler<EventArgsBLE> MessageSend;
        /// <summary>
        /// Raised on thread T1 for every parsed frame, before the frame is routed to a waiting
        /// sender or to the event queue.
        /// </summary>
        public event EventHandler<EventArgsBLE> MessageReceived;

        private SerialPort MyPort;
        private Thread T1 = null;
        private Thread T2 = null;
        private Thread T3 = null;

        /// <summary>
        /// Holds the latest Command-typed frame. It is reset to null before each write so that a
        /// null return from SendAndReceiveCommand means no reply came.
        /// </summary>
        private BGAPIMessage CurrentResponse = null;

        /// <summary>
        /// RTS is enabled and the port is opened only if it is not already open. The threads are
        /// foreground threads, so they keep the process alive until Close sets Abort.
        /// </summary>
        public void Start(SerialPort port)
        {
            MyPort = port;
            MyPort.RtsEnable = true;
            if (!MyPort.IsOpen)
            {
                MyPort.Open();
            }

            T1 = new Thread(new ThreadStart(this.MyPort_DataReceived));
            T1.Start();

            T2 = new Thread(new ThreadStart(this.ParserMethod));
            T2.Start();

            T3 = new Thread(new ThreadStart(this.EventThreadMethod));
            T3.Start();
        }

        public bool isOpen
        {
            get
            {
                return (MyPort != null) && MyPort.IsOpen;
            }
        }

        public event NewMessageDelegate NewEventMessage;

        public delegate void NewMessageDelegate(object sender, BGAPIMessage message);
        /// <summary>
        /// Also serves as the monitor object through which T2 wakes T1 when new bytes arrive.
        /// </summary>
        private List<byte> CurrentResponseBytes = new List<byte>();
        private Queue<BGAPIMessage> Events = new Queue<BGAPIMessage>();
        /// <summary>
        /// Being static, this lock is shared by every instance, so all command writes and reply
        /// waits are serialized across instances.
        /// </summary>
        private static object LockSendAndReceive = new object();
        private bool Abort = false;

        /// <summary>
        /// The reply is whichever Command-typed frame T1 parses next; it is not matched against the
        /// request. A null return means the write failed or 8000 ms passed with no such frame. An
        /// InvalidOperationException from the write also closes the whole link.
        /// </summary>
        public BGAPIMessage SendAndReceiveCommand(BGAPIMessage message)
        {
            lock (LockSendAndReceive)
            {
                CurrentResponse = null;
                try
                {
                    MyPort.Write(message.MessageBytes, 0, message.MessageBytes.Length);

                    if(MessageSend != null)
                    {
                        MessageSend(this, new EventArgsBLE(message, DateTime.Now));
                    }
                }
                catch(System.InvalidOperationException ie)
                {
                    Close();
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error send FTMS update: " + ie.Message, "C:\\Entwicklung\\Example\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\HeartRate\\BLED112\\BLED112.cs");
                    CurrentResponse = null;
                    return null;
                }
                catch (Exception e1)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error send FTMS update: " + e1.Message, "C:\\Entwicklung\\Example\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\HeartRate\\BLED112\\BLED112.cs");
                    CurrentResponse = null;
                    return null;
                }

                // Wait releases the lock, letting T1 enter, set CurrentResponse and Pulse. The
                // lock is reacquired before the return.
                Monitor.Wait(LockSendAndReceive, 8000);
                return CurrentResponse;
            }
        }

        /// <summary>
        /// Writes without waiting for a reply, and any exception is discarded. A reply that arrives
        /// later still lands in CurrentResponse, but its Pulse wakes no one.
        /// </summary>
        public void SendCommand(BGAPIMessage message)
        {
            lock (LockSendAndReceive)
            {
                CurrentResponse = null;
                try
                {
                    MyPort.Write(message.MessageBytes, 0, message.MessageBytes.Length);

                    if (MessageSend != null)
                    {
                        MessageSend(this, new EventArgsBLE(message, DateTime.Now));
                    }
                }
                catch(Exception e1)
                {

                }
            }
        }

        /// <summary>
        /// Returns null until a whole frame is buffered. Each frame is a 4-byte header followed by
        /// a payload whose length is given by the header.
        /// </summary>
        public BGAPIMessage ParseMessages()
        {
            const int HEADER_LENGTH = 4;
            try
            {
                if (CurrentResponseBytes.Count < HEADER_LENGTH)
                {
                    return null;
                }

                // The low 3 bits of byte 0 are the high part of the length, and byte 1 is the low
                // part. For example, byte 0 = 0x01 and byte 1 = 0x02 give 1*256+2 = 258 payload
                // bytes, so 262 bytes must be buffered.
                int length = ((CurrentResponseBytes[0] & 0x07) * 256) + CurrentResponseBytes[1];

                if (CurrentResponseBytes.Count < HEADER_LENGTH + length)
                {
                    return null;
                }
                // The type is cast from the whole of byte 0, length bits included. Byte 2 is the
                // class and byte 3 is the command id.
                BGAPIMessage.MessageType type = (BGAPIMessage.MessageType)CurrentResponseBytes[0];
                BGAPIMessage.CommandIDs cmdId = ((BGAPIMessage.CommandIDs)CurrentResponseBytes[3]);
                BGAPIMessage.CommandClassID commandClassID = (BGAPIMessage.CommandClassID)CurrentResponseBytes[2];

                BGAPIMessage message;
                // An Event frame with class 0 and command System_MessageID is rebuilt as a Command
                // frame, so T1 hands it to a waiting sender as a reply instead of queuing it.
                if ((type == BGAPIMessage.MessageType.Event) && (commandClassID == (BGAPIMessage.CommandClassID)0) && (cmdId == BGAPIMessage.CommandIDs.System_MessageID))
                {
                    message = new BGAPIMessage(BGAPIMessage.MessageType.Command, (byte)(CurrentResponseBytes[0] & 0x07), CurrentResponseBytes[1], (BGAPIMessage.CommandClassID)CurrentResponseBytes[2], cmdId, CurrentResponseBytes.GetRange(HEADER_LENGTH, length).ToArray());
                }
                else
                {
                    message = new BGAPIMessage(type, (byte)(CurrentResponseBytes[0] & 0x07), CurrentResponseBytes[1], (BGAPIMessage.CommandClassID)CurrentResponseBytes[2], cmdId, CurrentResponseBytes.GetRange(HEADER_LENGTH, length).ToArray());
                }
               
                lock (CurrentResponseBytes)
                {
                    // Removes exactly the consumed frame, so the next frame starts at index 0.
                    CurrentResponseBytes.RemoveRange(0, HEADER_LENGTH + length);
                }
                return message;
            }
            catch(Exception e1)
            {
                // Any failure yields null, and T1 then waits and tries again.
                return null;
            }
        }

        /// <summary>
        /// Each Join waits at most 1000 ms, so Close can return while a thread is still blocked in
        /// a wait of up to 5 s.
        /// </summary>
        internal void Close()
        {
            Abort = true;
            try
            {
                if (T1 != null)
                {
                    T1.Join(1000);
                    T2.Join(1000);
                    T3.Join(1000);
                }
            }
            catch (Exception e1)
            {
            }
            try
            {
                MyPort.Close();
            }
            catch (Exception e1)
            {
            }
        }

        /// <summary>
        /// Produces two uppercase hex digits per byte: {0x0A, 0xFF} gives "0AFF", and an empty
        /// array gives "".
        /// </summary>
        public static string ToSBinarytring(byte[] o)
        {
            string returnValue = "";
            foreach (byte b in o)
            {
                returnValue += b.ToString("X2");
            }
            return returnValue;
        }

        /// <summary>
        /// Polls BytesToRead every 50 ms, which also lets it notice Abort between reads. Any
        /// exception while reading closes the link.
        /// </summary>
        private void ParserMethod()
        {
            try
            {
                byte[] buffer = new byte[0];
                while (!Abort)
                {
                    while (MyPort.BytesToRead == 0)
                    {
                        Thread.Sleep(50);
                        if (Abort)
                        {
                            return;
                        }
                    }
                    buffer = new byte[MyPort.BytesToRead];
                    int count = MyPort.Read(buffer, 0, buffer.Length);             
                    // Read may return fewer bytes than requested, in which case only the bytes
                    // actually read are appended.
                    if (count == buffer.Length)
                    {
                        lock (CurrentResponseBytes)
                        {
                            CurrentResponseBytes.AddRange(buffer);
                            // Wakes T1 early from its 2000 ms or 50 ms wait.
                            Monitor.Pulse(CurrentResponseBytes);
                        }
                    }
                    else
                    {
                        byte[] receive = new byte[count];
                        Array.Copy(buffer, 0, receive, 0, count);
                        lock (CurrentResponseBytes)
                        {
                            CurrentResponseBytes.AddRange(receive);
                            Monitor.Pulse(CurrentResponseBytes);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                try
                {
                    Close();
                }
                catch (Exception e2)
                {
                }
            }
        }

        /// <summary>
        /// Handles one queued event per pass. When the queue is empty it waits up to 5000 ms, so
        /// Abort is rechecked at least that often. Handlers run outside the lock, so a slow handler
        /// does not block T1 from enqueuing.
        /// </summary>
        private void EventThreadMethod()
        {
            while (Abort == false)
            {
                BGAPIMessage message = null;
                lock (Events)
                {
                    if (Events.Count > 0)
                    {
                        message = Events.Dequeue();
                    }
                    else
                    {
                        Monitor.Wait(Events, 5000);                        
                    }
                }
                if (message != null)
                {
                    if (NewEventMessage != null)
                    {
                        NewEventMessage(this, message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs as thread T1. It waits 2000 ms while even the header is incomplete, and 50 ms once
        /// a header is present but the payload is still short.
        /// </summary>
        private void MyPort_DataReceived()
        {
            while (Abort == false)
            {
                try
                {
                    BGAPIMessage message = ParseMessages();
                    if (message == null)
                    {
                        lock (CurrentResponseBytes)
                        {
                            if (CurrentResponseBytes.Count < 4)
                            {
                                Monitor.Wait(CurrentResponseBytes, 2000);
                            }
                            else
                            {
                                Monitor.Wait(CurrentResponseBytes, 50);
                            }
                        }
                    }
                    else
                    {
                        if (MessageReceived != null)
                        {
                            MessageReceived(this, new EventArgsBLE(message, DateTime.Now));
                        }
                        // Routing uses the possibly rewritten type: Command frames become the
                        // pending reply and Event frames are queued.
                        if (message.Type == BGAPIMessage.MessageType.Command)
                        {
                            lock (LockSendAndReceive)
                            {
                                CurrentResponse = message;
                                Monitor.Pulse(LockSendAndReceive);
                            }
                        }
                        else if (message.Type == BGAPIMessage.MessageType.Event)
                        {
                            lock (Events)
                            {
                                Events.Enqueue(message);
                                Monitor.Pulse(Events);
                            }
                        }
                        else
                        {
                            // A frame of any other type has already been removed from the buffer,
                            // so this exception, caught below, simply drops it.
                            throw new Exception();
                        }
                    }
                }
                catch (Exception e1)
                {
                }
            }
        }
    }
}
