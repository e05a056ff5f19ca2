/*
 * Finds other terminals on the local network over UDP broadcast, answers their discovery requests,
 * and keeps a list of the devices it finds for the UI to bind to. When the singleton is first
 * built, it binds one UDP socket to each IPv4 address of every Ethernet or Wi-Fi adapter that is
 * up, all on one port, and it binds again when the network addresses change. Init starts a
 * background loop that polls those sockets. The loop answers each discovery request with an XML
 * description of this terminal and turns every other datagram into a device entry through
 * ParseDeviceReply. SendPC6Broadcast clears the list, keeping only the connected device and the
 * simulator, and broadcasts the request; the replies reach the list only while Init's loop is
 * running. UDPReceiver runs a separate one-off search on a socket of its own, and UDPDevice holds
 * one entry with its localized labels, icons and firmware checks.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;

namespace MCU_VI.Logic.Control.MSR.Remote
{
    public class UDPBroadcast
    {

        /// <summary>
        /// Maps a serial number, with its last "-" part cut off, to a display name. GetModelName
        /// looks here only after the second table has no entry for that key.
        /// </summary>
        private static Dictionary<string, string> MCU6ModelNames = new Dictionary<string, string>() { 

            { "cos30003-01va01", "quasar® sport"},
            { "cos30003-01va02", "quasar® med"},
            { "cos30003-01va03", "quasar® lt sport"},
            { "cos30003-01va04", "quasar® lt med"},
            { "cos30003-01va05", "stellar® sport"},
            { "cos30003-01va06", "stellar® med"},
            { "cos30003-01va07", "quasar® sport OEM"},
            { "cos30003-01va08", "quasar® med OEM"},
            { "cos30004-01va01", "pulsar® sport"},
            { "cos30004-01va02", "pulsar® med"},
            { "cos30004-01va03", "pulsar® lt sport"},
            { "cos30004-01va04", "pulsar® lt med"},
            { "cos30004-01va05", "stellar® 190/65 sport"},
            { "cos30004-01va06", "stellar® 190/65 med"},
            { "cos30004-01va07", "pulsar® sport OEM"},
            { "cos30004-01va08", "pulsar® med OEM"}
        };

        /// <summary>
        /// Checked first by GetModelName. Most keys follow the same pattern as the first table, and
        /// a few have no "-01" part, such as "cos30003va17".
        /// </summary>
        private static Dictionary<string, string> MCU5ModelNames = new Dictionary<string, string>() { 
                { "cos30026-01va02", "pluto® med"},
                { "cos30027-01va14", "pluto® ef med"},
                { "cos30000-02va10", "stratos® med"},
                { "cos30027-01va16", "pluto® lt med OEM"},
                { "cos30027-01va02", "pluto® lt med"},
                { "cos30000-02va02", "mercury® med"},
                { "cos30026-01va14", "pluto® med OEM"},
                { "cos30000-02va12", "mercury® med OEM"},
                { "cos30026-01va04", "pluto® | JALVINIA T150 DE LC MED"},
                { "cos30027-01va04", "pluto® | JALVINIA T150 E LC MED"},
                { "cos30000-02va04", "mercury® | JALVINIA T150 DE MED"},
                { "cos30027-01va10", "pluto® | motion sprint 600 PL med"},
                { "cos30026-01va10", "pluto® | PhysTread med"},
                { "cos30026-01va06", "pluto® | PHYSIORUN Trainer"},
                { "cos30026-01va08", "pluto® | Kardiomed LC"},
                { "cos30000-02va08", "mercury® | obdelin Kardiomed Mill S"},
                { "cos30027-01va12", "pluto® | kardiomed 521"},
                { "cos30027-01va06", "pluto® | NORDEREL MTM-1400 MED"},
                { "cos30000-02va06", "mercury® | NORDEREL MTM-1500 med"},
                { "cos30026-01va11", "pluto® | LE100CE"},
                { "cos30026-01va12", "pluto® | LE200CE"},
                { "cos30001-01va02", "locomotion® 150/50 DE med"},
                { "cos30003va17", "stellar® lt med"},
                { "cos30003va19", "quasar® lt med"},
                { "cos30004va01", "pulsar® lt"},
                { "cos30024va01", "locomotion® 190/65 E med"},
                { "cos30003va18", "stellar® med"},
                { "cos30003va20", "quasar® med"},
                { "cos30004va03", "pulsar®"},
                { "cos30024va03", "locomotion® 190/65 DE med"},
                { "cos30003va11", "JALVINIA T170 DE MED"},
                { "cos30003va12", "JALVINIA T170 DE sportmed"},
                { "cos30003va01", "LE 250CE 170/65"},
                { "cos30003va03", "LE 500CE 170/65"},
                { "cos30003va02", "LE 300CE 170/65"},
                { "cos30003va26", "quasar® med 3p"},
                { "cos30004va02", "pulsar® lt 3p"},
                { "cos30004va04", "pulsar® 3p"},
                { "cos30024va02", "locomotion® 190/65 3p E med"},
                { "cos30024va04", "locomotion® 190/65 3p DE med"},
                { "cos30003va25", "JALVINIA T170 DE 3p sportmed"},
                { "cos30005-01va05", "venus® 200/75"},
                { "cos30006-01va05", "venus® 200/100"},
                { "cos30007-01va05", "saturn® 250/75"},
                { "cos30008-01va05", "saturn® 250/100"},
                { "cos30010-01va05", "saturn® 300/75"},
                { "cos30005-01va06", "venus® 200/75r"},
                { "cos30006-01va06", "venus® 200/100r"},
                { "cos30007-01va06", "saturn® 250/75r"},
                { "cos30008-01va06", "saturn® 250/100r"},
                { "cos30009-01va03", "saturn® 250/125r"},
                { "cos30010-01va06", "saturn® 300/75r"},
                { "cos30011-01va05", "saturn® 300/100"},
                { "cos30011-01va06", "saturn® 300/100r"},
                { "cos30012-01va03", "saturn® 300/125r"},
                { "cos30006-01va03", "JALVINIA T200 M"},
                { "cos30005-01va03", "JALVINIA T200 S"},
                { "cos30008-01va04", "JALVINIA T250 MR"},
                { "cos30005-01va01", "LE 580CE 200/75"},
                { "cos30006-01va01", "LE 590CE 200/100"},
                { "cos30007-01va01", "LE 600CE 250/75"},
                { "cos30008-01va01", "LE 650CE 250/100"},
                { "cos30010-01va01", "LE 690CE 300/75"},
                { "cos30011-01va01", "LE 700CE 300/100"},
                { "cos30005-01va02", "LE 580CE 200/75 R"},
                { "cos30006-01va02", "LE 590CE 200/100 R"},
                { "cos30007-01va02", "LE 600CE 250/75 R"},
                { "cos30008-01va02", "LE 650CE 250/100 R"},
                { "cos30009-01va01", "LE 680CE 250/125 R"},
                { "cos30010-01va02", "LE 690CE 300/75 R"},
                { "cos30011-01va02", "LE 700CE 300/100 R"},
                { "cos30012-01va01", "LE 720CE 300/125 R"},
                { "cos30027-01va01", "pluto® lt"},
                { "cos30027-01va03", "pluto® | JALVINIA T150 E LC"},
                { "cos30027-01va05", "pluto® | NORDEREL MTM-1400"},
                { "cos30027-01va07", "pluto® | LE100CE"},
                { "cos30027-01va09", "pluto® | motion sprint 600 PL"},
                { "cos30027-01va11", "pluto® | kardiosport 521"},
                { "cos30027-01va13", "pluto® ef"},
                { "cos30027-01va15", "pluto® lt OEM"},
                { "cos30027-01va17", "pluto® | motion sprint 900 PL"},
                { "cos30027-01va19", "pluto® | kardiosport 540"},
                { "cos30027-01va21", "pluto® ef 900"},
                { "cos30026-01va01", "pluto®"},
                { "cos30026-01va03", "pluto® | JALVINIA T150 DE LC"},
                { "cos30026-01va05", "pluto® | PHYSIORUN Sport"},
                { "cos30026-01va07", "pluto® | Kardiosport LC"},
                { "cos30026-01va09", "pluto® | PhysTread sport"},
                { "cos30026-01va13", "pluto® OEM"},
                { "cos30000-02va01", "mercury®"},
                { "cos30000-02va03", "mercury® | JALVINIA T150 DE"},
                { "cos30000-02va05", "mercury® | NORDEREL MTM-1500"},
                { "cos30000-02va07", "mercury® | obdelin Kardiosport Mill S"},
                { "cos30000-02va09", "stratos®"},
                { "cos30000-02va11", "mercury® OEM"},
            
            
            };

        /// <summary>
        /// Cuts the serial at its last '-' and looks the rest up, first in the MCU5 table and then
        /// in the MCU6 table. For example, "cos30003va17-999" becomes "cos30003va17", which is
        /// found in the MCU5 table. A serial with no '-' gives "", as does a key found in neither
        /// table. A null serial throws.
        /// </summary>
        internal static string GetModelName(string DevicesSerial_simu)
        {
            int Index = DevicesSerial_simu.LastIndexOf("-");
            if (Index == -1)
            {
                return "";
            }
            // Everything from the last '-' onward is dropped, so "cos30003-01va01-12345" becomes
            // "cos30003-01va01".
            DevicesSerial_simu = DevicesSerial_simu.Substring(0, Index);

            string Ret = "";
            if (MCU5ModelNames.ContainsKey(DevicesSerial_simu))
            {
                Ret = MCU5ModelNames[DevicesSerial_simu];
            }
            else if (MCU6ModelNames.ContainsKey(DevicesSerial_simu))
            {
                Ret = MCU6ModelNames[DevicesSerial_simu];
            }

            return Ret;
        }



        /// <summary>
        /// Creates the singleton lazily under Lockme, which means the first access binds the
        /// sockets and subscribes to network changes. Every get takes the lock, so two threads that
        /// arrive together cannot both build an instance.
        /// </summary>
        public static UDPBroadcast Instance { 
            get 
            {
                lock (Lockme)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new UDPBroadcast();
                    }
                }
                return TheInstance; 
            } 
        }



        /// <summary>
        /// Private so that Instance is the only way to get an object. The sockets are bound here,
        /// before Init or SendPC6Broadcast checks udpClient for null.
        /// </summary>
        private UDPBroadcast()
        {
            ActInterfaces();
            // From here on, every address change runs ActInterfaces again, which adds sockets for
            // new addresses and keeps the existing ones.
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        }

        /// <summary>
        /// Binds a UdpClient on PORT to each IPv4 unicast address of every qualifying adapter that
        /// has no socket yet. Adapters that are down, that are neither Ethernet nor Wi-Fi, or that
        /// lack IPv4 are skipped.
        /// </summary>
        private void ActInterfaces()
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if ((nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                        nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) &&
                        nic.OperationalStatus != OperationalStatus.Down &&
                        nic.Supports(NetworkInterfaceComponent.IPv4))
                    {

                        //maybe this IP already has a udp client
                        bool ExistsAlready = false;
                        IPInterfaceProperties prop = nic.GetIPProperties();
                        // If any existing socket is bound to any address of this adapter, the
                        // whole adapter is skipped, including addresses it gained later.
                        foreach (UdpClient udpC in udpClient)
                        {
                            foreach (UnicastIPAddressInformation ii in prop.UnicastAddresses)
                            {
                                // Addresses are compared as text, so the same IP given by two
                                // address objects still matches.
                                if (((IPEndPoint)udpC.Client.LocalEndPoint).Address.ToString().Equals(ii.Address.ToString()))
                                {
                                    ExistsAlready = true;
                                    break;
                                }
                            }
                            if (ExistsAlready)
                            {
                                break;
                            }
                        }
                        if (!ExistsAlready)
                        {
                            // Each address has its own try, so an address that fails to bind, for
                            // example because the port is already in use there, does not stop the
                            // other addresses.
                            foreach (UnicastIPAddressInformation uni in prop.UnicastAddresses)
                            {
                                //IPv4 address of device
                                try
                                {
                                    if (uni.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                    {
                                        // The socket is bound to the adapter's own address rather
                                        // than to any address, so each one receives broadcasts
                                        // arriving on its interface, and a reply sent through it
                                        // leaves from that address.
                                        IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(uni.Address.ToString()), PORT);
                                        UdpClient cli = new UdpClient();
                                        cli.Client.Bind(endpoint);
                                        udpClient.Add(cli);
                                    }
                                }
                                catch (System.Exception)
                                {

                                }
                            }
                        }
                    }
                }
            }
            catch(System.Exception ee)
            {
                MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "udp: " + ee.Message + ee.StackTrace);
                // A null list is what Init and SendPC6Broadcast check for: after a failure in the
                // enumeration above, neither of them does anything.
                udpClient = null;
            }
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // Also called on re-enumeration after an address change; sockets already present are
            // matched by address and not bound twice.
            ActInterfaces();
        }

        /// <summary>
        /// Shared by the receive loop, the broadcast sender and ActInterfaces; every socket in it
        /// is bound to one local IPv4 address on PORT.
        /// </summary>
        private List<System.Net.Sockets.UdpClient> udpClient = new List<UdpClient>();

        private static UDPBroadcast TheInstance = null;
        private static object Lockme = new object();

        /// <summary>
        /// Sockets listen on this port, broadcasts are sent to it, and UDPReceiver sends its
        /// request to it as well.
        /// </summary>
        private static int PORT = 10006;


        /// <summary>
        /// Set by Stop and read by the loop in Init. The loop checks it once per pass, so it ends
        /// after the current pass, which lasts up to about 500 ms when the sockets are idle.
        /// </summary>
        private bool Abort = false;

        /// <summary>
        /// The simulator entry that ClearDevices puts back after each clear. Its firmware is this
        /// program's own SoftwareVersion, so FirmwareGood shows the good brush and UpdateAvailable
        /// gives false. With TLS set to true, it shows the shield icon.
        /// </summary>
        public static UDPDevice SimuDevice = new UDPDevice(MSRSimulation.SimuConnectionParameter, false,
            "Simulation", "123456", MCU_VI.Logic.Service.OptionsManagement.SoftwareVersion, "Simulator", "SIMULATOR", UDPDevice.Type.None, true);


        /// <summary>
        /// The list that the UI binds to. This class adds to it through the WPF dispatcher and
        /// locks on the collection object itself.
        /// </summary>
        private ObservableCollection<UDPDevice> MyUDPDevices = new ObservableCollection<UDPDevice>();
        public ObservableCollection<UDPDevice> UDPDevices
        {
            get
            {
                return MyUDPDevices;
            }
            set
            {
                MyUDPDevices = value;
            }
        }


        /// <summary>
        /// Starts the background receive loop. It does nothing if socket setup failed. It also
        /// subscribes to language changes and calls the handler once at once, so the simulator
        /// entry gets localized names before it is first shown.
        /// </summary>
        public void Init()
        {
            if (udpClient == null)
            {
                return;
            }

            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += GetInstance_LanguageChanged;
            GetInstance_LanguageChanged(this, EventArgs.Empty);

            // The loop runs on a thread-pool thread. Any exception in a pass, such as a malformed
            // reply that ParseDeviceReply rejects, is caught below and the loop goes on with the
            // next pass.
            Task.Run(async () =>
            {
                // Receive fills this endpoint with the sender of each datagram, and the discovery
                // answer is sent back to it.
                IPEndPoint from = new IPEndPoint(0,0);
                while (!Abort)
                {
                    try
                    {
                        bool SomethingReceived = false;
                        foreach (System.Net.Sockets.UdpClient udpClient in udpClient)
                        {

                            // Polling Available keeps Receive from blocking on an idle socket, so
                            // one loop can serve all the sockets in turn.
                            if (udpClient.Available > 0)
                            {
                                SomethingReceived = true;
                                byte[] receivedByteArray = udpClient.Receive(ref from);
                                // The datagram is read first and only then dropped while option
                                // 152 is set, so locked terminals still empty their socket
                                // buffers.
                                if (!((MCU_VI.Logic.Service.OptionBool)MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_LockRemoteTerminal_152)).Value)
                                {
                                    string receivedXMLAsString = Encoding.UTF8.GetString(receivedByteArray);
                                    // A discovery request is answered unless this terminal is
                                    // under para control while the current MSRInterface instance
                                    // is an MSRRemote, that is, while it is itself working as a
                                    // remote client.
                                    if (receivedXMLAsString.StartsWith("galnera discovery service"))
                                    {
                                        //a client tries to connect
                                        if (!MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsParaControl() || !(MSRInterface.GetInstance is MSRRemote))
                                        {
                                            int deviceTypeOption = MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetDeviceTypeOption();

                                            // The element names match the ones ParseDeviceReply
                                            // reads. Because connection is always "External", a
                                            // peer that parses this answer treats the terminal as
                                            // external and takes the TLS flag from the tls
                                            // element. A device type option of 2 gives Ladder, 1
                                            // gives Bicycle, and any other value, including 0,
                                            // gives Treadmill.
                                            string Answer =
                                                "<HPCdevice>\r\n" +
                                                "<connection>External</connection>\r\n" +
                                                "<device>" + (
                                                    deviceTypeOption == 2 ? "Ladder" : //ladder
                                                    (deviceTypeOption == 1 ? "Bicycle" : //bicycle
                                                    "Treadmill")) +  //treadmill

                                                "</device>\r\n" +
                                                "<serial>" + ((MCU_VI.Logic.Service.OptionString)MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_SerialNumber_103)).Value + "</serial>\r\n" +
                                                "<firmware>" + ((MCU_VI.Logic.Service.OptionString)MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001)).Value + "</firmware>\r\n" +
                                                "<friendly>" + ((MCU_VI.Logic.Service.OptionString)MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_FriendlyName_981)).Value + "</friendly>\r\n" +
                                                "<tls>" + (MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOptionBoolValue(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_Remote_TLS_505) ? "true" : "false") + "</tls>\r\n" +
                                                "</HPCdevice>\r\n";
                                            byte[] send_buffer = Encoding.UTF8.GetBytes(Answer);
                                            // The answer leaves through the same socket the
                                            // request came in on, so it goes out from the address
                                            // on that interface.
                                            udpClient.Send(send_buffer, send_buffer.Length, from);
                                        }
                                    }
                                    else
                                    {
                                        // Any datagram that is not a request is treated as a
                                        // reply. If the text is not XML, or an element is missing,
                                        // an exception is thrown here and the catch of the loop
                                        // drops the datagram.
                                        UDPDevice irt = ParseDeviceReply(receivedXMLAsString, from.Address);
                                        if (!((MCU_VI.Logic.Service.OptionString)MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(
                                                MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.Basic_IPAddress_153)).Value.Contains(irt.IP))
                                        {
                                            //ist ipaddress != der eigenen (manchmal bleibt das im UDP erhalten, wenn man vom externen nach internen umschaltet)
                                            bool Exists = false;
                                            // This check runs on the loop thread and avoids
                                            // queuing dispatcher work for devices the list already
                                            // holds.
                                            lock (UDPDevices)
                                            {
                                                foreach (UDPDevice devC in UDPDevices)
                                                {
                                                    if (devC.IP.Equals(irt.IP))
                                                    {
                                                        Exists = true;
                                                        break;
                                                    }
                                                }

                                                if (!Exists)
                                                {
                                                    // ObservableCollection changes that the WPF UI is
                                                    // bound to must happen on the dispatcher thread, so
                                                    // the add is queued there.
                                                    Application.Current.Dispatcher.InvokeAsync(() =>
                                                    {

                                                        // The check is repeated on the UI thread because
                                                        // another queued add for the same IP may have run
                                                        // between the first check and this callback.
                                                        bool ExistsInternal = false;
                                                        lock (UDPDevices)
                                                        {
                                                            foreach (UDPDevice devC in UDPDevices)
                                                            {
                                                                if (devC.IP.Equals(irt.IP))
                                                                {
                                                                    ExistsInternal = true;
                                                                    break;
                                                                }
                                                            }
                                                            if (!ExistsInternal)
                                                            {
                                                                UDPDevices.Add(irt);
                                                            }
                                                        }
                                                    }, DispatcherPriority.Normal);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The loop sleeps only when no socket had data, so a steady stream of
                        // datagrams is read without any pause between passes.
                        if (!SomethingReceived)
                        {
                            await Task.Delay(500);
                        }
                    }
                    catch(Exception)
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Builds the device that a discovery reply in XML describes; from is the sender.
        /// </summary>
        internal static UDPDevice ParseDeviceReply(string receivedXMLAsString, IPAddress from)
        {
            XmlDocument xDoc = new XmlDocument();
            var settings = new XmlReaderSettings();
            // A document that contains a DTD throws instead of
            // loading, and no external resource is fetched. The caller's
            // catch then drops the datagram.
            settings.XmlResolver = null;
            settings.DtdProcessing = DtdProcessing.Prohibit;
            using (var stringReader = new System.IO.StringReader(receivedXMLAsString))
            {
                using (var xReader = XmlReader.Create(stringReader, settings))
                {
                    xDoc.Load(xReader);
                }
            }

            bool TLS_Enabled = false;
            XmlNode TLS_Node = xDoc.SelectSingleNode("/*/tls");
            if (TLS_Node != null)
            {
                // Boolean.Parse accepts "true" or "false" in any letter case, with surrounding
                // white space. Any other text throws and drops the datagram.
                TLS_Enabled = Boolean.Parse(TLS_Node.InnerText);
            }

            // A reply with no connection, firmware, device, serial or
            // friendly element throws here or below, and the caller's
            // catch drops the whole datagram.
            bool IsInternal = xDoc.SelectSingleNode("/*/connection").InnerText.ToLower().Contains("internal");


            // The connection test above is a case-insensitive substring test, so "Internal" counts
            // as internal and "External" does not.
            string Firmware = xDoc.SelectSingleNode("/*/firmware").InnerText;

            int FWR_Build = 0;
            try
            {
                if (Firmware != "n/a")
                {
                    // The build number is the text after the last '.'. For example, "2.0.135"
                    // gives 135. A firmware with no '.' is parsed whole, and text that is not a
                    // number leaves the build number at 0.
                    FWR_Build = int.Parse(Firmware.Substring(Firmware.LastIndexOf(".") + 1));
                }
            }
            catch { }

            // For internal devices the TLS flag comes from the build number alone and any tls
            // element is ignored. For example, build 135 gives true and build 134 gives false.
            // External devices use the tls element, which defaults to false when it is missing.
            return new UDPDevice(from.ToString(), IsInternal,
                xDoc.SelectSingleNode("/*/device").InnerText,
                xDoc.SelectSingleNode("/*/serial").InnerText,
                Firmware,
                xDoc.SelectSingleNode("/*/friendly").InnerText,

                GetModelName(xDoc.SelectSingleNode("/*/serial").InnerText), UDPDevice.Type.None, IsInternal ? FWR_Build > 134 : TLS_Enabled);
        }

        /// <summary>
        /// Gives the simulator entry names in the current language. The entry is built with other
        /// names, so they change only once this handler has run, which Init does right away.
        /// </summary>
        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            if( SimuDevice != null)
            {
                SimuDevice.UpdateSimuNames();
            }
        }

        /// <summary>
        /// On the UI thread, skips the device when an entry already has the same IP, has a serial
        /// that the new serial starts with, and has the same DeviceTypeText. For example, an
        /// existing serial "123" blocks a new "12345".
        /// </summary>
        public void AddUDPDevice(UDPDevice dev)
        {
            lock (UDPDevices)
            {
                // The check and the add run later, on the dispatcher, in the same order as the
                // other queued adds.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    foreach (UDPDevice devC in UDPDevices)
                    {
                        if ((dev.IP == devC.IP && (dev.Serial.StartsWith(devC.Serial)) && dev.DeviceTypeText == devC.DeviceTypeText))
                        {
                            return;
                        }
                    }
                    UDPDevices.Add(dev);
                }, DispatcherPriority.Normal);
            }

        }

        public void Stop()
        {
            Abort = true;
        }

        /// <summary>
        /// Adds without any duplicate check, through the dispatcher like the other adds.
        /// </summary>
        public void AddMCU5DeviceToList(UDPDevice d)
        {
            lock (UDPDevices)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    UDPDevices.Add(d);
                }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Starts a new search. The list is cleared first, so only the replies to this broadcast,
        /// plus the entries that ClearDevices keeps, end up in it. The replies are collected by
        /// Init's loop, not here.
        /// </summary>
        public void SendPC6Broadcast()
        {
            if(udpClient == null)
            {
                return;
            }
            ClearDevices();
            // Init's loop recognizes this text by its start, so terminals answer it and do not
            // parse it as a reply.
            Byte[] sendBytes = Encoding.UTF8.GetBytes("galnera discovery service\r\n");
            try
            {
                // Each send has its own catch, so a failed send does not skip the remaining sockets.
                foreach (var udpClient in udpClient)
                {
                    try
                    {
                        // The limited broadcast address reaches only the local segment of the
                        // interface each socket is bound to.
                        udpClient.Send(sendBytes, sendBytes.Length, "255.255.255.255", PORT);
                    }
                    catch (System.Exception ee)
                    {
                        MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "udp: " + ee.Message + ee.StackTrace);
                    }
                }
            }
            catch(System.Exception)
            {

            }

            // Set even when every send failed, because it only records when a broadcast was last
            // attempted.
            LastSend = DateTime.Now;
        }

        public DateTime LastSend = DateTime.MinValue;

        /// <summary>
        /// Removes every entry, except that while MSRInterface is online the entry whose IP equals
        /// the current connection parameter stays. It then makes sure the simulator entry is
        /// present. For example, [A, B, C] while connected to B gives [B, simulator].
        /// </summary>
        private void ClearDevices()
        {
            lock (UDPDevices)
            {
                for (int u = 0; u < UDPDevices.Count; u++)
                {
                    if (!MSRInterface.GetInstance.IsOnline ||
                        (!UDPDevices[u].IP.Equals(MSRInterface.GetInstance.GetConnectionParameter)))
                    {
                        //if we are not connected, clear complete list
                        UDPDevices.RemoveAt(u);
                        // Stepping back after RemoveAt means the entry that moved into slot u is
                        // checked too, not skipped.
                        u--;
                    }
                }
                // Contains compares references here, so only the SimuDevice object itself counts
                // as present.
                if (!UDPDevices.Contains(SimuDevice))
                {
                    UDPDevices.Add(SimuDevice);
                }
            }
        }

        /// <summary>
        /// Same effect as the clearing step of SendPC6Broadcast, but without sending a broadcast.
        /// </summary>
        internal void Reset()
        {
            ClearDevices();
        }

        /// <summary>
        /// A one-off search: broadcasts the discovery request from a socket of its own and waits
        /// for the first device reply, which it returns. As in the receive loop of Init, replies
        /// are ignored while remote access is locked (option 152), and so is this terminal's own
        /// reply (its address in option 153).
        /// </summary>
        internal class UDPReceiver
        {
            /// <summary>
            /// Port 0 makes the operating system pick a free port. That keeps this socket apart
            /// from the ones bound to PORT, and the answers from Init's loop come back to it
            /// because they are sent to the sender's endpoint.
            /// </summary>
            private readonly UdpClient Client = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };

            /// <summary>
            /// Has no timeout. It ends when a reply from another terminal arrives, or faults when
            /// ParseDeviceReply throws on a malformed reply, since nothing here catches the
            /// exception. Closing the client makes the pending ReceiveAsync fail.
            /// </summary>
            public async Task<UDPDevice> ReceiveMessageFromAnyIP()
            {
                byte[] request = Encoding.UTF8.GetBytes("galnera discovery service\r\n");
                await Client.SendAsync(request, request.Length, new IPEndPoint(IPAddress.Broadcast, PORT));
                while (true)
                {
                    UdpReceiveResult received = await Client.ReceiveAsync();
                    string text = Encoding.UTF8.GetString(received.Buffer);
                    // Discovery requests are skipped because this socket can receive broadcasts;
                    // only replies are parsed.
                    if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_LockRemoteTerminal_152) ||
                        text.StartsWith("galnera discovery service"))
                    {
                        continue;
                    }
                    UDPDevice device = ParseDeviceReply(text, received.RemoteEndPoint.Address);
                    // The terminal's own answer, recognized by its address in option 153, does not
                    // end the search; the loop keeps waiting.
                    if (!((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_153)).Value.Contains(device.IP))
                    {
                        return device;
                    }
                }
            }

            public void Close()
            {
                Client.Close();
            }
        }

        /// <summary>
        /// One discovered terminal, a serial-port or internal link, or the simulator. Its data is
        /// fixed at construction, apart from the names that UpdateSimuNames resets. The getters
        /// produce the localized labels, icons and firmware brushes that the UI binds to.
        /// </summary>
        public class UDPDevice
        {
            /// <summary>
            /// The brush that FirmwareGood returns for acceptable firmware. It is static, so
            /// changing it affects every entry.
            /// </summary>
            static public Brush BrushGoodFirmware = Brushes.Black;

            /// <summary>
            /// Stored in MyIsCoscomV4. Any value other than None makes UpdateAvailable give false
            /// and FirmwareGood give the good brush.
            /// </summary>
            public enum Type { None, CoscomV4_Treadmill, CoscomV4_Bicycle, Ergoline_Bicycle }


            /// <summary>
            /// Builds a new BitmapImage on every get. It chooses the shield icon when TLS_Enalbed
            /// is true and the open icon when it is false.
            /// </summary>
            public System.Windows.Media.Imaging.BitmapImage SecurityImage
            {
                get
                {
                    BitmapImage logo = new BitmapImage();
                    logo.BeginInit();
                    if (TLS_Enalbed)
                    {
                        logo.UriSource = new Uri("pack://application:,,,/MCU_VI;Component/Assets/Icons/Shield.png");
                    }
                    else
                    {
                        logo.UriSource = new Uri("pack://application:,,,/MCU_VI;Component/Assets/Icons/NoShield.png");
                    }
                    logo.EndInit();
                    return logo;
                }
            }


            /// <summary>
            /// Chooses the icon from the device string, ignoring letter case. The simulator check
            /// comes first and is then compared with the other names. Treadmill, treadmillmcu5 and
            /// ladder share one image, and any device text containing "bicycle" or "bicylce" gets
            /// the second image.
            /// </summary>
            public System.Windows.Media.Imaging.BitmapImage DeviceImage
            {
                get
                {
                    BitmapImage logo = new BitmapImage();
                    logo.BeginInit();
                    if (MyDevice.ToLower() == GuiHelper.GetString("Simulator").ToLower())
                    {
                        logo.UriSource = new Uri("pack://application:,,,/MCU_VI;Component/Assets/Terminal.ico");
                    }


                    if (MyDevice.ToLower() == "treadmill")
                    {
                        logo.UriSource = new Uri("pack://application:,,,/MCU_VI;Component/Assets/mills/20200630_cos30003-01_quasano_quasar_treadmill_MCU6_handrail_standard_iso_sizeXS.png");
                    }
                    else if (MyDevice.ToLower() == "treadmillmcu5")
                    {
                        logo.UriSource = new Uri("pack://application:,,,/MCU_VI;Component/Assets/mills/20200630_cos30003-01_quasano_quasar_treadmill_MCU6_handrail_standard_iso_sizeXS.png");
                    }
                    else if (MyDevice.ToLower() == "ladder")
                    {
                        logo.UriSource = new Uri("pack://application:,,,/MCU_VI;Component/Assets/mills/20200630_cos30003-01_quasano_quasar_treadmill_MCU6_handrail_standard_iso_sizeXS.png");
                    }
                    else if (MyDevice.ToLower() == "bicycle" || MyDevice.ToLower() == "bicylce" || MyDevice.ToLower().Contains("bicycle") || MyDevice.ToLower().Contains("bicylce"))
                    {
                        logo.UriSource = new Uri("pack://application:,,,/MCU_VI;Component/Assets/mills/20221108_cos30021_quasano_torqualizer_XS.png");
                    }
                    logo.EndInit();
                    return logo;
                }
            }


            private bool MyTLS_Enabled = false;
            /// <summary>
            /// Always overwritten by the constructor; the parameter defaults to "-".
            /// </summary>
            private string MyModelName = "Quasartest";
            private bool MyConnectionInternal;
            private string MyDevice;
            private string MySerial;
            private string MyFirmware;
            private string MyIp;
            private string MyFriendlyName;

            /// <summary>
            /// Stores the values as given. ParseDeviceReply passes the IP as text and the model
            /// name found by GetModelName, while other callers may pass a COM port or an internal
            /// link name as ip.
            /// </summary>
            public UDPDevice(string ip, bool isInternal, 
                string device, string serial, string firmware, 
                string friendlyName, string ModelName = "-", Type isCoscomV4 = Type.None,
                bool TLS_Enabled = false)
            {
                MyTLS_Enabled = TLS_Enabled;
                MyModelName = ModelName;
                MyConnectionInternal = isInternal;
                MyIsCoscomV4 = isCoscomV4;
                MyDevice = device;
                MySerial = serial;
                MyFirmware = firmware;
                MyIp = ip;
                MyFriendlyName = friendlyName;
            }

            /// <summary>
            /// Both the device and the friendly name become the localized "Simulator" text, which
            /// DeviceImage compares against when choosing the terminal icon.
            /// </summary>
            public void UpdateSimuNames()
            {
                MyDevice = GuiHelper.GetString("Simulator");
                MyFriendlyName = GuiHelper.GetString("Simulator");
            }

            public string FriendlyName
            {
                get
                {
                    // An empty friendly name is shown as "-" so the field is never blank.
                    return MyFriendlyName == "" ? "-" : MyFriendlyName;
                }
            }

            public bool TLS_Enalbed
            {
                get
                {
                    return MyTLS_Enabled;
                }
            }
            public string FriendlyNameText
            {
                get
                {
                    return  GuiHelper.GetString("FriendlyName");
                }
            }

            /// <summary>
            /// Case-insensitive match on the device string "treadmillmcu5", the same value that
            /// DeviceImage, UpdateAvailable and FirmwareGood test for.
            /// </summary>
            public bool IsMCU5
            {
                get
                {
                    return MyDevice.ToLower().Equals("treadmillmcu5");
                }
            }

            public UDPDevice.Type isCoscomV4
            {
                get
                {
                    return MyIsCoscomV4;
                }
            }

            public string ModelName
            {
                get
                {
                    return MyModelName == "" ? "" : MyModelName;
                }
            }

            /// <summary>
            /// This is never true for devices of a non-None type, MCU5 devices, internal devices,
            /// or a firmware string identical to ours. Otherwise the first three dot-separated
            /// fields are compared one at a time, and the first field that differs decides: true if
            /// ours is lower than the other device's, false if higher. For example, ours "1.2.3."
            /// against "1.3.0." gives true at the second field, and "2.0.0." against "1.5.0."
            /// false at the first. A field is only compared if a '.' follows it, so "1.2.3"
            /// against "1.2.4" gives false. A non-numeric field makes int.Parse throw from this
            /// getter.
            /// </summary>
            public bool UpdateAvailable
            {
                get
                {
                    if(isCoscomV4 != Type.None)
                    {
                        return false;
                    }

                    if(MyDevice.ToLower() == "treadmillmcu5")
                    {
                        return false;
                    }

                    if (ConnectionInternal)
                    {
                        //not for internal
                        return false;
                    }

                    string ourVersion = MCU_VI.Logic.Service.OptionsManagement.SoftwareVersion;
                    string otherDeviceVersion = MyFirmware;

                    if (ourVersion.Equals(otherDeviceVersion))
                    {
                        return false;
                    }

                    int index1 = ourVersion.IndexOf(".");
                    int index2 = otherDeviceVersion.IndexOf(".");
                    if (index1 == -1 || index2 == -1)
                    {
                        return false;
                    }

                    if (int.Parse(ourVersion.Substring(0, index1)) < int.Parse(otherDeviceVersion.Substring(0, index2)))
                    {
                        return true;
                    }
                    if (int.Parse(ourVersion.Substring(0, index1)) > int.Parse(otherDeviceVersion.Substring(0, index2)))
                    {
                        return false;
                    }

                    // Substring(index1 + 1, index1a - index1 - 1) is the text between the first
                    // and second '.', so for "1.2.3." it gives "2"; the third field is cut out the
                    // same way below.
                    int index1a = ourVersion.IndexOf(".", index1 + 1);
                    int index2a = otherDeviceVersion.IndexOf(".", index2 + 1);

                    if (index1a == -1 || index2a == -1)
                    {
                        return false;
                    }

                    if (int.Parse(ourVersion.Substring(index1 + 1, index1a - index1 - 1)) < int.Parse(otherDeviceVersion.Substring(index2 + 1, index2a - index2 - 1)))
                    {
                        return true;
                    }
                    if (int.Parse(ourVersion.Substring(index1 + 1, index1a - index1 - 1)) > int.Parse(otherDeviceVersion.Substring(index2 + 1, index2a - index2 - 1)))
                    {
                        return false;
                    }

                    int index1b = ourVersion.IndexOf(".", index1a + 1);
                    int index2b = otherDeviceVersion.IndexOf(".", index2a + 1);
                    if (index1b == -1 || index2b == -1)
                    {
                        return false;
                    }


                    if (int.Parse(ourVersion.Substring(index1a + 1, index1b - index1a - 1)) < int.Parse(otherDeviceVersion.Substring(index2a + 1, index2b - index2a - 1)))
                    {
                        return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Brush for the firmware text. Entries of a non-None type are always good. MCU5
            /// entries need at least two '.' and a major part of at least 1 and a minor part of at
            /// least 9, so "1.10.2" is good and "1.8.5" is red. Internal entries need firmware
            /// starting with "02" or "2". All other entries must match this program's
            /// SoftwareVersion exactly.
            /// </summary>
            public System.Windows.Media.Brush FirmwareGood
            {
                get
                {
                    if (isCoscomV4 != Type.None)
                    {
                        return BrushGoodFirmware;
                    }

                    if (MyDevice.ToLower() == "treadmillmcu5")
                    {
                        bool error = false;
                        int index1 = Firmware.IndexOf('.');
                        if (index1 == -1)
                        {
                            error = true;
                        }
                        else
                        {
                            int index2 = Firmware.IndexOf('.', index1 + 1);
                            if (index2 == -1)
                            {
                                error = true;
                            }
                            else
                            {
                                // Only the first two fields are read. Text that is not a number
                                // throws from this getter.
                                int high = int.Parse(Firmware.Substring(0, index1));
                                int mid = int.Parse(Firmware.Substring(index1 + 1, index2 - index1 - 1));

                                if (high<1 || mid < 9)
                                {
                                    error = true;
                                }
                            }
                        }

                        if (error)
                        {
                            return Brushes.Red;
                        }
                        else
                        {
                            return BrushGoodFirmware;
                        }
                    }

                    if (ConnectionInternal)
                    {
                        if (MyFirmware.StartsWith("02") || MyFirmware.StartsWith("2"))
                        {
                            return BrushGoodFirmware;
                        }
                        return System.Windows.Media.Brushes.Red;
                    }

                    // Any difference at all, older or newer, shows red for external devices.
                    // UpdateAvailable is the getter that tells the direction.
                    if (!MCU_VI.Logic.Service.OptionsManagement.SoftwareVersion.Equals(MyFirmware))
                    {
                        return System.Windows.Media.Brushes.Red;
                    }
                    return BrushGoodFirmware;
                }
            }

            public string FirmwareText
            {
                get
                {
                    return GuiHelper.GetString("Firmware");
                }
            }

            /// <summary>
            /// Public backing field of isCoscomV4, set by the constructor.
            /// </summary>
            public Type MyIsCoscomV4;

            /// <summary>
            /// Label for the address field: a serial-port label when the address starts with "COM",
            /// an internal RS232 label when it starts with the InternalX900 prefix, and an IP label
            /// otherwise.
            /// </summary>
            public string IPText
            {
                get
                {
                    if (MyIp.StartsWith("COM"))
                    {
                        return GuiHelper.GetString("SerialPort");
                    }

                    if(MyIp.StartsWith(Logic.Communication.ProtocolManagement.InternalX900))
                    {
                        // If the internal label lookup throws, the code falls through to the
                        // generic IP address label.
                        try
                        {
                            return GuiHelper.GetString("InternalRS232");
                        }
                        catch
                        {

                        }
                    }

                    return GuiHelper.GetString("IPAddress");
                }
            }

            public string DeviceTypeText
            {
                get
                {
                    return GuiHelper.GetString("DeviceType");
                }
            }

            public string ModelNameText
            {
                get
                {
                    return GuiHelper.GetString("ModelName");
                }
            }

            public string SerialText
            {
                get
                {
                    return GuiHelper.GetString("SerialNumber");
                }
            }
            /// <summary>
            /// Maps the device string, ignoring letter case, to a display text that adds "MCU6" or
            /// "MCU5" to the localized treadmill word. Any string not listed gives "unknown".
            /// </summary>
            public string DeviceText
            {
                get
                {
                    if (MyDevice.ToLower() == "treadmill")
                    {
                        return "MCU6 " + GuiHelper.GetString("Treadmill");
                    }

                    if (MyDevice.ToLower() == "ladder")
                    {
                        return GuiHelper.GetString("Ladder");
                    }

                    if (MyDevice.ToLower() == "treadmillmcu5")
                    {
                        return "MCU5 " + GuiHelper.GetString("Treadmill");
                    }

                    if (MyDevice.ToLower() == "bicycle")
                    {
                        return GuiHelper.GetString("Bicycle");
                    }

                    return "unknown";
                }
            }
            public string RestartText
            {
                get
                {
                    return GuiHelper.GetString("RestartNecessary");
                }
            }
            /// <summary>
            /// Visible when this entry's connection kind, internal or external, does not match how
            /// the current MSRInterface instance is connected, so switching to it needs a restart.
            /// </summary>
            public Visibility RestartRequired
            {
                get
                {
                    if ((ConnectionInternal && MSRInterface.GetInstance is MSRInterface) ||  //internal X900 only when hpc is internal
                        (!ConnectionInternal && MSRInterface.GetInstance is MSRRemote))   //external x900 only when hpc is external
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }

                }
            }
            /// <summary>
            /// Visible only for internal connections.
            /// </summary>
            public Visibility IsLT
            {
                get
                {
                    if (!ConnectionInternal)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }

            /// <summary>
            /// Holds an IPv4 address as text for network entries. AddUDPDevice, ClearDevices and
            /// Init's loop compare entries by this string.
            /// </summary>
            public string IP
            {
                get
                {
                    return MyIp;
                }
            }

            public bool ConnectionInternal
            {
                get
                {
                    return MyConnectionInternal;
                }
            }
            public string Device
            {
                get
                {
                    return MyDevice;
                }
            }
            public string Serial
            {
                get
                {
                    return MySerial;
                }
            }
            public string Firmware
            {
                get
                {
                    return MyFirmware;
                }
            }


        }
    }

}
