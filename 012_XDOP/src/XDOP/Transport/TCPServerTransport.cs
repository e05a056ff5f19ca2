using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using XDOP.Core.Exception;
using System.Threading;

namespace XDOP.Transport
{
    /// <summary>
    /// Serves one client at a time. When the link drops it discards the client and starts a
    /// background accept for the next one.
    /// </summary>
    public class TCPServerTransport : ITransport
    {
        /// <summary>
        /// Gets the IpAddress of the connected client in terms of IP-Addresses
        /// </summary>
        /// <returns>Client's IPAddress or null if currently there is no client</returns>
        public System.Net.IPAddress getClienIP()
        {
            // Locked so that the client cannot be set to null by acceptnewOne or Close between the
            // check and the read.
            lock (this)
            {
                if (this.MyClient == null)
                    return null;
                else
                    return ((IPEndPoint)MyClient.Client.RemoteEndPoint).Address;
            }
        }

        /// <summary>
        /// Gets a connection and returns if any connection is received within a defined time.
        /// </summary>
        /// <param name="listener">listener which is waiting for connections</param>
        /// <param name="ms">time in milli seconds</param>
        /// <returns>TCPServerConnection or null </returns>
        public static TCPServerTransport StartAcceptNewConnection(TcpListener listener, int ms)
        {
            try
            {
                DateTime thattime = System.DateTime.Now;

                // Polls Pending every 100 ms so the wait ends after about ms milliseconds instead
                // of blocking in AcceptTcpClient.
                while (System.DateTime.Now.Subtract(thattime).TotalMilliseconds < ms)
                {
                    if (listener.Pending())
                    {
                        TcpClient c = listener.AcceptTcpClient();
                        TCPServerTransport TCPServerConnection = new TCPServerTransport(c);
                        return TCPServerConnection;
                    }

                    System.Threading.Thread.Sleep(100);
                }

                return null;
            }
            catch (System.Exception)
            {
                // Any failure, for example an unstarted listener, reads as "no connection" and
                // gives null.
                return null;
            }
        }
       
        /// <summary>
        /// Received a message
        /// </summary>
        public event EventHandler<TransportMessageEventArgs> NewMessage;

        private IPAddress MyAdress = null; //only used if no tcp clients are given
        private TcpListener MyListener = null; //only used if no tcp clients are given
        private TcpClient MyClient = null;
        private Stream MyStream = null;

        /// <summary>
        /// Certificate shown to clients accepted from now on; with it they talk TLS 1.2.
        /// </summary>
        private static X509Certificate2 ServerCertificate = null;
        /// <summary>
        /// Root a client certificate has to chain up to.
        /// </summary>
        private static X509Certificate2 RootCertificate = null;

        /// <summary>
        /// Clients accepted from now on talk TLS 1.2 with the server certificate and must show a
        /// certificate that chains up to the root certificate.
        /// </summary>
        public static void SetCertificate(X509Certificate2 serverCert, X509Certificate2 rootCert)
        {
            ServerCertificate = serverCert;
            RootCertificate = rootCert;
        }

        /// <summary>
        /// The stream of an accepted client, wrapped in TLS while a server certificate is set.
        /// </summary>
        private static Stream OpenStream(TcpClient client)
        {
            X509Certificate2 certificate = ServerCertificate;
            X509Certificate2 root = RootCertificate;
            if (certificate == null)
                return client.GetStream();
            SslStream ssl = new SslStream(client.GetStream(), false,
                (sender, clientCertificate, chain, errors) => TCPTransport.ValidateCertificate(clientCertificate, errors, root));
            ssl.AuthenticateAsServer(certificate, true, SslProtocols.Tls12, false);
            return ssl;
        }
        int MyPort;

        private bool isOpen = false;

        
        private bool abortAccept = false;

        /// <summary>
        /// Creates a new <see cref="TCPServerTransport"/> object
        /// </summary>
        /// <param name="client">TCPclient</param>
        public TCPServerTransport(TcpClient client)
        {
            MyListener = null;
            MyClient = client;
            MyStream = OpenStream(client);
            MyClient = client;
            isOpen = true;
        }

        /// <summary>
        /// Creates a new <see cref="TCPServerTransport"/> object
        /// </summary>
        /// <param name="a">IPAddress to listen to</param>
         /// <param name="port">Port to listen to</param>
        public TCPServerTransport(IPAddress a, int port)
        {
            MyAdress = a;
            MyPort = port;
        }

        public string ConnectionType
        {
            get { return "TCP"; }
        }

        /// <summary>
        /// Sends a message to the connected client
        /// </summary>
        /// <param name="UTF8_Message"></param>
        public void Send(byte[] UTF8_Message)
        {
            // The client goes to null between a drop and the next accept, so sending in that gap
            // throws.
            if (MyClient == null || MyStream == null)
                throw (new System.Exception("Serial Port is not open"));

            try
            {
                MyStream.Write(UTF8_Message, 0, UTF8_Message.Length);
                MyStream.Flush();
                if (NewMessage != null)
                    NewMessage(this, new TransportMessageEventArgs(UTF8_Message, true));
            }
            catch(System.ObjectDisposedException)
            {
                // Send failures are not rethrown. The caller only learns of them through
                // TransportClosed, and a new accept starts.
                if(TransportClosed!=null)
                    TransportClosed(this, new EventArgs());

                acceptnewOne();
               
            }
            catch (System.IO.IOException)
            {
                if (TransportClosed != null)
                    TransportClosed(this, new EventArgs());

                acceptnewOne();
              
            }
            catch (Exception)
            {
                if (TransportClosed != null)
                    TransportClosed(this, new EventArgs());

                acceptnewOne();
            }
        }

        
        /// <summary>
        /// Receives data from the connected client
        /// </summary>
        /// <returns></returns>
        public byte[] Receive()
        {

            if (MyClient == null)
            {
                throw new XDOP.Core.Exception.ConnectionException("Connection must first be opened");
            }

            // A dropped client gives an empty array and a new accept, not an exception.
            if (!MyClient.Connected)
            {
                acceptnewOne();
                return new byte[0];
            }

            if (!IsOpen())
                throw new XDOP.Core.Exception.ConnectionException("Connection must first be opened");

            Byte[] data = null;
         


            int numberOfReadBytes = 0;



            try
            {
                int available = MyClient.Available;
                // nach http://msdn.microsoft.com/de-de/library/system.net.sockets.tcpclient.available.aspx
                // wird "Available" nicht richtig supported
                if (available == 0)
                {
                    int b = MyStream.ReadByte();

                    // -1 means the peer closed the stream.
                    if (b == -1)
                    {
                        acceptnewOne();
                        return new byte[0];
                    }

                    return Received(new byte[] { (byte)b });
                }
                data = new Byte[available];
                numberOfReadBytes = MyStream.Read(data, 0, data.Length);
       
                if (numberOfReadBytes == 0)
                {
                    return new byte[0];
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                if (TransportClosed != null)
                    TransportClosed(this, new EventArgs());

                acceptnewOne();
                return new byte[0];
            }
            catch (System.ObjectDisposedException)
            {
                if (TransportClosed != null)
                    TransportClosed(this, new EventArgs());

                acceptnewOne();
                return new byte[0];
            }


            catch(System.IO.IOException)
            {
                if (TransportClosed != null)
                    TransportClosed(this, new EventArgs());

                acceptnewOne();
                return new byte[0];
            }
            

            // Verhindern, dass ein zu langes array empfangen wird
            if (data.Length != numberOfReadBytes)
            {
                byte[] tempData = new byte[numberOfReadBytes];
                Array.Copy(data, 0, tempData, 0, numberOfReadBytes);
                return Received(tempData);
            }

            return Received(data);
        }

        /// <summary>
        /// Reports received bytes through NewMessage, as the serial transport does.
        /// </summary>
        private byte[] Received(byte[] data)
        {
            if (NewMessage != null && data.Length > 0)
                NewMessage(this, new TransportMessageEventArgs(data, false));
            return data;
        }

        /// <summary>
        /// Starts listening for clients
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            try
            {
                if (IsOpen())
                    return true;
                // isOpen is set before the address check, so a false return still leaves IsOpen
                // true.
                isOpen = true;
                abortAccept = false;

                if (this.MyAdress == null)
                    return false;

                // Open returns at once; the first client is accepted on a background thread, and
                // Receive throws until one arrives.
                MyListener = new TcpListener(MyAdress, MyPort);
                MyListener.Start();
                Thread acceptThread = new System.Threading.Thread(AcceptClient);
                acceptThread.Start();

            }
            catch (System.InvalidCastException e)
            {
                throw new XDOP.Core.Exception.InvalidArgumentException("expected TCPConnectionParameter", e);
            }
            catch (System.ArgumentNullException e)
            {
                throw new XDOP.Core.Exception.InvalidArgumentException("Address parameter is null", e);
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                throw new XDOP.Core.Exception.InvalidArgumentException("Port parameter is out of range", e);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new XDOP.Core.Exception.ConnectionException(XDOP.Core.Exception.ConnectionException.ErrorCodes.ObjectDisposed, e.Message);
            }
            catch (System.ObjectDisposedException e)
            {
                throw new XDOP.Core.Exception.ConnectionException(XDOP.Core.Exception.ConnectionException.ErrorCodes.ObjectDisposed, e.Message);
            }

            return true;
        }

        /// <summary>
        /// Each call starts another accept thread, so repeated failures before a client arrives can
        /// leave several threads polling the same listener.
        /// </summary>
        public void acceptnewOne()
        {
       
            try
            {
                if (MyClient != null)
                    MyClient.Close();
            }
            catch (Exception) { }
            // MyStream is cleared outside the lock, so a reader can briefly see a null client with
            // the old stream.
            lock (this)
            {
                MyClient = null;
            }
            MyStream = null;

            if (MyListener != null)
            {
                Thread acceptThread = new System.Threading.Thread(AcceptClient);
             
                acceptThread.Start();
              
            }
        }


        public event EventHandler TransportClosed;
       
        /// <summary>
        /// Polls every 300 ms until a client connects or Close sets abortAccept. Exceptions, such
        /// as those from a stopped listener, end the thread silently.
        /// </summary>
        void AcceptClient()
        {
         
             try
             {

                 bool success = false;
                 while (!success)
                 {
                     if (MyListener.Pending())
                     {
                         
                         TcpClient c = MyListener.AcceptTcpClient();
                         // The stream is set before the client, so Send's null check passes only
                         // after both are assigned.
                         MyStream = OpenStream(c);
                         MyClient = c;
                         System.Console.WriteLine("accepted!");

                         success = true;
                     }
                     else
                         System.Threading.Thread.Sleep(300);
                    
                     if (abortAccept)
                     {
                         return;
                     }
                 }
             }
             catch (Exception)
             {

             }
        }

        public bool IsOpen()
        {
            return isOpen;
        }

        public void Close()
        {
            // abortAccept is set before the listener is stopped, so accept threads leave their
            // loop instead of polling a stopped listener.
            isOpen = false;
            abortAccept = true;

            if (MyClient != null)
            {
                lock (this)
                {
                    MyClient.Close();
                    MyClient = null;
                }
            }

            if (this.MyListener != null)
                this.MyListener.Stop();
            MyListener = null;
            MyStream = null;

            if (this.TransportClosed != null)
                this.TransportClosed(this, new EventArgs());
        }

        /// <summary>
        /// Checks whether data from the client is available
        /// </summary>
        /// <returns></returns>
        public bool IsDataAvailable()
        {
            if (MyClient == null)
                return false;

            // Available can be 0 even when data is pending, so false here does not mean Receive
            // would return nothing.
            return MyClient.Available != 0;
        }
    }
}
