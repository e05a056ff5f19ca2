using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace MCU_VI.Logic.Control.MSR.Remote
{
    /// <summary>
    /// Listens on the discovery port for the announcement a device sends (the HPCdevice reply of
    /// UDPBroadcast) from any address. Close ends a pending receive.
    /// </summary>
    internal class UDPReceiver
    {
        private const int PORT = 10006;

        private readonly UdpClient Client = new UdpClient();

        public UDPReceiver()
        {
            // UDPBroadcast keeps its own sockets on the same port.
            Client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Client.Client.Bind(new IPEndPoint(IPAddress.Any, PORT));
        }

        /// <summary>
        /// Completes with the first datagram that is a device announcement; discovery requests and
        /// other datagrams are skipped. Faults when the receiver is closed.
        /// </summary>
        public async Task<UDPBroadcast.UDPDevice> ReceiveMessageFromAnyIP()
        {
            while (true)
            {
                UdpReceiveResult received = await Client.ReceiveAsync();
                UDPBroadcast.UDPDevice device = ParseAnnouncement(Encoding.UTF8.GetString(received.Buffer), received.RemoteEndPoint.Address.ToString());
                if (device != null)
                {
                    return device;
                }
            }
        }

        /// <summary>
        /// Reads connection, device, serial, firmware, friendly and the optional tls element. As in
        /// UDPBroadcast, an internal device counts as secure from firmware build 135 on. Returns
        /// null for text that is not such an announcement.
        /// </summary>
        private static UDPBroadcast.UDPDevice ParseAnnouncement(string text, string ip)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;
                settings.DtdProcessing = DtdProcessing.Prohibit;
                using (var stringReader = new System.IO.StringReader(text))
                using (var xReader = XmlReader.Create(stringReader, settings))
                {
                    xDoc.Load(xReader);
                }
                bool isInternal = xDoc.SelectSingleNode("/*/connection").InnerText.ToLower().Contains("internal");
                string firmware = xDoc.SelectSingleNode("/*/firmware").InnerText;
                string serial = xDoc.SelectSingleNode("/*/serial").InnerText;
                XmlNode tlsNode = xDoc.SelectSingleNode("/*/tls");
                bool tls = tlsNode != null && bool.Parse(tlsNode.InnerText);
                if (isInternal)
                {
                    int build;
                    tls = int.TryParse(firmware.Substring(firmware.LastIndexOf(".") + 1), out build) && build > 134;
                }
                return new UDPBroadcast.UDPDevice(ip, isInternal, xDoc.SelectSingleNode("/*/device").InnerText, serial, firmware,
                    xDoc.SelectSingleNode("/*/friendly").InnerText, UDPBroadcast.GetModelName(serial), UDPBroadcast.UDPDevice.Type.None, tls);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Close()
        {
            Client.Close();
        }
    }
}
