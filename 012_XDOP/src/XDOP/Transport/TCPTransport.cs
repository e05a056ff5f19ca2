using System;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using XDOP.Core.Exception;

namespace XDOP.Transport
{
    /// <summary>
    /// Client side of a TCP link; address and port come from TCPTransportParameter.
    /// </summary>
    public class TCPTransport : ITransport, IDisposable
    {
        public event EventHandler TransportClosed;

        public event EventHandler<TransportMessageEventArgs> NewMessage;

        private TCPTransportParameter MyParameter;
        TcpClient MyClient = null;

        private bool MyUseTLS = false;
        private X509Certificate2 MyClientCertificate = null;
        private X509Certificate2 MyRootCertificate = null;
        /// <summary>
        /// The TLS stream over the client while TLS is used, else null.
        /// </summary>
        private SslStream MySslStream = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public TCPTransport(TCPTransportParameter parameter)
        {
            this.MyParameter = parameter;
        }

        /// <summary>
        /// Gets the <see cref="TCPTransportParameter"/> object 
        /// </summary>
        public TCPTransportParameter GetParameter
        {
            get { return MyParameter; }
        }

        /// <summary>
        /// Makes the next Open talk TLS 1.2, showing the client certificate (if any) and trusting
        /// a server certificate that chains up to the root certificate.
        /// </summary>
        public void SetTLS(X509Certificate2 clientCert, X509Certificate2 rootCert)
        {
            MyUseTLS = true;
            MyClientCertificate = clientCert;
            MyRootCertificate = rootCert;
        }

        /// <summary>
        /// Accepts a certificate that chains up to the root certificate; without a root the system
        /// store decides.
        /// </summary>
        internal static bool ValidateCertificate(X509Certificate certificate, SslPolicyErrors errors, X509Certificate2 root)
        {
            if (root == null)
                return errors == SslPolicyErrors.None;
            if (certificate == null)
                return false;
            using (X509Chain chain = new X509Chain())
            {
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(root);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(new X509Certificate2(certificate));
            }
        }

        /// <summary>
        /// Close the connection
        /// </summary>
        public void Close()
        {
            // Closing twice is a no-op, and TransportClosed is raised only when a client was
            // actually closed.
            if (MyClient == null)
                return;
            try
            {
                if (MySslStream != null)
                    MySslStream.Dispose();
                MyClient.Close();
            }
            catch (Exception) { }

            MyClient = null;
            MySslStream = null;

            if (TransportClosed != null)
                TransportClosed(this, new EventArgs());
        }

        /// <summary>
        /// Checks if the connection is open
        /// </summary>
        /// <returns>true if the connection is open, false otherwise</returns>
        public bool IsOpen()
        {
            if (MyParameter == null)
                return false;
            if (MyClient == null)
                return false;

            // Connected reflects the last socket operation, so a peer that dropped may still read
            // as open until a read or write fails.
            return MyClient.Connected;
        }

        /// <summary>
        /// Opens the connection
        /// </summary>
        /// <returns>true if the connection opened successfully, false otherwise</returns>
        public bool Open()
        {
            try
            {
                // The port string is parsed here; a non-numeric port or a failed connect both
                // return false, with the exception discarded.
                MyClient = new TcpClient(MyParameter.Address, int.Parse(MyParameter.Port));
                if (MyUseTLS)
                {
                    MySslStream = new SslStream(MyClient.GetStream(), false,
                        (sender, certificate, chain, errors) => ValidateCertificate(certificate, errors, MyRootCertificate));
                    X509CertificateCollection certificates = new X509CertificateCollection();
                    if (MyClientCertificate != null)
                        certificates.Add(MyClientCertificate);
                    MySslStream.AuthenticateAsClient(MyParameter.Address, certificates, SslProtocols.Tls12, false);
                }
            }
            catch (Exception)
            {
                if (MyClient != null)
                    MyClient.Close();
                MyClient = null;
                MySslStream = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Receive method
        /// </summary>
        /// <returns>receives byte array from device</returns>
        public byte[] Receive()
        {
            if (!IsOpen())
                return new byte[0];

            if (MyClient == null)
                return new byte[0];

            if (MySslStream != null)
            {
                // Available counts encrypted bytes, so the TLS stream is read as it delivers.
                byte[] buffer = new byte[4096];
                int read = MySslStream.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                    throw new ConnectionException("Connection closed by the device");
                return Received(buffer.Take(read).ToArray());
            }

            int available = MyClient.Available;

            // das ist notwendig da Available nicht in allen network interfaces sauber funktioniert!
            if (available == 0)
            {
                int x = MyClient.GetStream().ReadByte();
                // The read blocks until data comes, so -1 is the end of the stream: the device
                // closed the link, and the receiver reports it as aborted.
                if (x == -1)
                {
                    throw new ConnectionException("Connection closed by the device");
                }
               
                return Received(new byte[]{(byte)x});
            }

            byte[] data = new byte[available];

            // Socket.Receive may return fewer bytes than Available reported, so the result is
            // trimmed below.
            int numberOfReadBytes = MyClient.Client.Receive(data);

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
        /// Send method
        /// </summary>
        /// <param name="message">XDOP message</param>
        public void Send(byte[] message)
        {
            // A null client makes IsOpen false, so the null check after it is never reached.
            if (!IsOpen())
                throw new XDOP.Core.Exception.ConnectionException("Connection must first be opened");
            if (MyClient == null)
                return;

            try
            {
                if (MySslStream != null)
                {
                    MySslStream.Write(message);
                    MySslStream.Flush();
                }
                else
                    MyClient.Client.Send(message);
            }
            catch (Exception e)
            {
                throw new XDOP.Core.Exception.ConnectionException("Send failed", e);
            }
            if (NewMessage != null)
                NewMessage(this, new TransportMessageEventArgs(message, true));
        }

        /// <summary>
        /// Dispose instance
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// class to setup tcp connection parameter
    /// </summary>
    public class TCPTransportParameter
    {
        /// <summary>
        /// The port is kept as a string and parsed only when TCPTransport opens.
        /// </summary>
        private string MyPort;
        private string MyAddress;

        private bool MyIsConnectionOpen = false;

        /// <summary>
        /// gets if the connection is open
        /// </summary>
        public bool IsConnectionOpen
        {
            get { return MyIsConnectionOpen; }
            internal set { MyIsConnectionOpen = value; }
        }
        /// <summary>
        /// Gets or sets the address
        /// Setting is only allowed if connection is closed
        /// </summary>
        public string Address
        {
            get { return MyAddress; }
            set
            {
                // The guard applies in the constructor too, since it assigns through these
                // setters.
                if (MyIsConnectionOpen)
                    throw new XDOP.Core.Exception.InvalidArgumentException("Setting is only allowed if connection is closed");
                MyAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets the port
        /// Setting is only allowed if connection is closed
        /// </summary>
        public string Port
        {
            get { return MyPort; }
            set
            {
                if (MyIsConnectionOpen)
                    throw new XDOP.Core.Exception.InvalidArgumentException("Setting is only allowed if connection is closed");
                MyPort = value;
            }
        }

        /// <summary>
        /// creates a TCP connection parameter
        /// </summary>
        /// <param name="address">IP address</param>
        /// <param name="port">port</param>
        public TCPTransportParameter(string address, string port)
        {
            this.Address = address;
            this.Port = port;
        }

        /// <summary>
        /// Compares this instance of TCPTransportParameter to another instance
        /// </summary>
        /// <param name="obj">the object to compare with</param>
        /// <returns>true if address and port instances are equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!obj.GetType().Equals(this.GetType()))
                return false;

            TCPTransportParameter transportObject = (TCPTransportParameter)obj;
            // Null Address or Port throws here instead of returning false.
            if (transportObject.Address.Equals(this.Address) && transportObject.Port.Equals(this.Port))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Gets the hashcode of the attributes Address and Port
        /// </summary>
        /// <returns>hashcode of Address and Port</returns>
        public override int GetHashCode()
        {
            // Sum of the two hashes; it may overflow, which wraps in the default unchecked
            // context. Swapped address and port values hash the same, which is allowed.
            return Convert.ToInt32(Address.GetHashCode()) + Port.GetHashCode();
        }

        /// <summary>
        /// Gets the string of this address infomation
        /// </summary>
        /// <returns>Port and Address of this connection option</returns>
        public override string ToString()
        {
            return "IPAddress: " + this.Address.ToString() + ", port: " + MyPort.ToString();
        }
    }
}
