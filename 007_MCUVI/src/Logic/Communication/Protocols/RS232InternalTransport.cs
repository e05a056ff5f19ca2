/*
 * Implements an XDOP transport over the RS232 channel of the controller's internal control
 * service. It follows the active MSRInterface instance and its connection events, and attaches a
 * receive handler to the internal service of the online MSRInterface or MSRMini, or to the
 * simulation's event. Received bytes gather in RxBuffer. Receive drains the whole buffer, waiting
 * up to 100 ms on the buffer's monitor, and Send splits large messages into pieces of at most 127
 * bytes. After a connection that was up is reported down, the transport closes for good, raises
 * TransportClosed and wakes any waiting reader.
 */
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;

namespace MCU_VI.Logic.Communication.Protocols
{
    class RS232InternalTransport : ITransport
    {
        ISInternalControl MyInternalService;

        /// <summary>
        /// Shared by all instances. GetNextID returns the current value and then increments it, so
        /// the first transport gets ID 0.
        /// </summary>
        static UInt32 IDCount = 0;

        static UInt32 GetNextID()
        {
            return IDCount++;
        }

        public event EventHandler TransportClosed;

        /// <summary>
        /// Set only when a connected notification is seen. It keeps the initial "not connected"
        /// notification from closing the transport.
        /// </summary>
        private bool wasConnected;

        /// <summary>
        /// Once set, it is never cleared. Handlers then ignore events and Send throws.
        /// </summary>
        bool isClosed;

        public UInt32 ID = GetNextID();

        public int Baudrate = 19200;
        /// <summary>
        /// Serves both as the receive queue and as the monitor object that Receive waits on and the
        /// handlers pulse.
        /// </summary>
        List<Byte> RxBuffer = new List<byte>();
        // Event that signalizes availability of new data
        public event EventHandler<TransportMessageEventArgs> NewMessage;


        public RS232InternalTransport()
        {
            // The handler is subscribed and then called once with no old instance, so the
            // transport attaches to whatever instance is active now.
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));

            // Only this constructor also follows MSRMini connection changes; the baud-rate
            // constructor does not.
            if(OptionsManagement.GetInstance.IsUT && MSRMini.GetInstanceExists)
            {
                MSRMini.GetInstance.ConnectionChanged += NewInstance_ConnectionChanged;
            }
        }
        public RS232InternalTransport(int baudrate)
        {
            Baudrate = baudrate;
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
        }

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.ConnectionChanged -= NewInstance_ConnectionChanged;
            }
            // When none of the three conditions holds, the transport does not subscribe to the new
            // instance and does not try to attach.
            if (!(e.NewInstance is MSRInterface) && 
                !(e.NewInstance is Control.MSR.MCU5.MSRMCU5) && 
                !MSRMini.GetInstance.IsOnline) return;
            if (e.NewInstance != null)
                e.NewInstance.ConnectionChanged += NewInstance_ConnectionChanged;
            // Sends a synthetic "disconnected" notification. Before any connection it just runs
            // the attach logic; if wasConnected is already true, it closes the transport.
            NewInstance_ConnectionChanged(this, new ConnectionChangedEventArgs(false));
        }


        private void NewInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (isClosed) return;

            // Closing happens only on a disconnect after a real connection, and only once because
            // of the isClosed check above.
            if (!e.IsConnected && wasConnected)
            {
                isClosed = true;
                try
                {
                    if (MyInternalService != null)
                    {
                        MyInternalService.RS232RXChanged -= new OnChangeInternalControlRS232RX(InternalService_RS232RXChanged);
                    }

                }
                catch { }
                MyInternalService = null;
                // Copying the handler first avoids a race with unsubscription between the null
                // check and the call.
                var closedHandler = TransportClosed;
                if (closedHandler != null) closedHandler(this, EventArgs.Empty);
                lock (RxBuffer)
                {
                    RxBuffer.Clear();
                    // Wakes a Receive blocked in Wait, which then finds the buffer empty and
                    // returns an empty array.
                    System.Threading.Monitor.Pulse(RxBuffer);
                }                
                return; 
            }


             // With a service already attached, a connected event keeps it. Any other event
             // detaches it, and the next notification attaches again.
             if (MyInternalService != null)
            {
                if ((e.IsConnected) && (MyInternalService != null)) return;
                try
                {
                    if (MyInternalService != null)
                    {
                        MyInternalService.RS232RXChanged -= new OnChangeInternalControlRS232RX(InternalService_RS232RXChanged);
                    }

                }
                catch { }
                MyInternalService = null;
                return; 
            } 

            if (e.IsConnected)
            {
                wasConnected = true;

            }             
            try
            {
                if(MyInternalService != null)
                { 
                    MyInternalService.RS232RXChanged -= new OnChangeInternalControlRS232RX(InternalService_RS232RXChanged);
                }
            }
                catch{ }

            // The preferred source is the online MSRInterface, then the online MSRMini, then the
            // simulation's receive event.
            if((MSRInterface.GetInstance is MSRInterface) && MSRInterface.GetInstance.IsOnline )
            { 
                try
                {
                    MyInternalService = (MSRInterface.GetInstance as MSRInterface).MyInternalControlService;
                    try
                    {
                        // Removing the handler before adding it prevents a double subscription,
                        // which would append every received block twice.
                        MyInternalService.RS232RXChanged -= new OnChangeInternalControlRS232RX(InternalService_RS232RXChanged);
                        MyInternalService.RS232RXChanged += new OnChangeInternalControlRS232RX(InternalService_RS232RXChanged);
                    }
                    catch (Exception)
                    {
                    }
                   

                    try
                    {
                        // The port is set to Baudrate with 8 data bits, 1 stop bit and no parity;
                        // an error here is ignored and the service stays attached.
                        MyInternalService.SetRS232Parameter((uint)(Baudrate), 8, 1, "none");
                    }
                    catch { }
                    
                }
                catch (Exception)
                {
                    // A failure while getting the service leaves none attached, so IsOpen reports
                    // false.
                    MyInternalService = null;
                }
            }
            else
            {
                if (MSRMini.GetInstanceExists && (MSRMini.GetInstance.IsOnline))
                {
                    MyInternalService = (MSRMini.GetInstance as MSRMini).MyInternalControlService;
                    try
                    {
                        MyInternalService.RS232RXChanged -= new OnChangeInternalControlRS232RX(InternalService_RS232RXChanged);
                        MyInternalService.RS232RXChanged += new OnChangeInternalControlRS232RX(InternalService_RS232RXChanged);
                    }
                    catch (Exception)
                    {
                    }
                    MyInternalService.SetRS232Parameter((uint)(Baudrate), 8, 1, "none");

                }
                else if (MSRInterface.GetInstance is MSRSimulation)
                {
                    (MSRInterface.GetInstance as MSRSimulation).RS232RXChanged -= RS232InternalTransport_RS232RXChanged;
                    (MSRInterface.GetInstance as MSRSimulation).RS232RXChanged += RS232InternalTransport_RS232RXChanged;

                }
            }

        }

        private void RS232InternalTransport_RS232RXChanged(object sender, MSRSimulation.ByteArrayEventArgs e)
        {
            if (isClosed) return;
            try
            {
                Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "X900 got: " + e.Data.Length.ToString() + ", " + e.Data[0].ToString("X2"), "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Communication\\Protocols\\RS232InternalTransport.cs");

            }
            catch (Exception) { }
            // The same buffering as the internal-service handler: append under the lock, then
            // pulse one waiting reader.
            lock (RxBuffer)
            {
                RxBuffer.AddRange(e.Data);
                System.Threading.Monitor.Pulse(RxBuffer);

            }
        }

        private void InternalService_RS232RXChanged(byte[] newValue)
        {

            lock (RxBuffer)
            {
                RxBuffer.AddRange(newValue);
                System.Threading.Monitor.Pulse(RxBuffer);

            }
        }

        /// <summary>
        /// Only marks the transport closed and detaches the internal-service handler. It does not
        /// raise TransportClosed or clear MyInternalService.
        /// </summary>
        public void Close()
        {
            isClosed = true;
            try
            {
                if (MyInternalService != null)
                {
                    MyInternalService.RS232RXChanged -= new OnChangeInternalControlRS232RX(InternalService_RS232RXChanged);
                }

            }
            catch { }
        }

        public bool IsOpen()
        {
            return (MyInternalService != null);
        }

        /// <summary>
        /// There is nothing to open; attaching is driven entirely by the connection events.
        /// </summary>
        public bool Open()
        {
            return true;
        }


        // Read next message from transport, regardless of availability.
        public byte[] Receive()
        {

            // Returns all buffered bytes at once, regardless of message boundaries. If the buffer
            // is empty, it waits up to 100 ms for a pulse, then returns what arrived or an empty
            // array.
            lock (RxBuffer)
            {
                if(RxBuffer.Count > 0)
                {
                    byte[] ret = RxBuffer.ToArray();
                    RxBuffer.Clear();
                    return ret;
                }
                System.Threading.Monitor.Wait(RxBuffer, 100);
                if (RxBuffer.Count > 0)
                {
                    byte[] ret = RxBuffer.ToArray();
                    RxBuffer.Clear();
                    return ret;
                }
            }
            {
                return new byte[0];
            }
        }

        public string ConnectionType
        {
            get
            {
                return "RS232 Internal";
            }
        }

        public string Parameter
        {
            get
            {
                return "RS232";
            }
        }

        // Write message to transport
        public void Send(Byte[] message)
        {
            // Send throws after the transport has closed.
            if (isClosed)
            {
                throw new Exception("is closed");
            }
            // With no internal service attached, the message is dropped without an error; the
            // simulation path has no send path here.
            if (MyInternalService != null)
            {
                // Messages up to 127 bytes go in one call. A 300-byte message goes as 127, 127 and
                // 46 bytes, with a 10 ms pause after each piece.
                if (message.Length < 128)
                {
                    MyInternalService.SendRS232(message);
                }
                else
                {
                    int i = 0; // bereits gelesen

                    do
                    {
                        int len = (message.Length - i) > 127 ? 127 : (message.Length - i);
                        byte[] clip = new byte[len];

                        Array.Copy(message, i, clip, 0, len);
                        i += len;

                        MyInternalService.SendRS232(clip);
                        // The pause blocks the calling thread, so a large message takes about 10
                        // ms per piece to send.
                        System.Threading.Thread.Sleep(10);
                    }
                    while (i != message.Length);
                }
            }

        }

        public bool IsDataAvailable()
        {
            // Locking gives a consistent read of Count while handlers may be appending on other
            // threads.
            lock (RxBuffer)
            {

                return RxBuffer.Count > 0;
            }
        }
    }
}
