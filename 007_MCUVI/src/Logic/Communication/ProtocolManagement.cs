/*
 * Keeps one shared registry of external control links: serial-port protocol drivers, coscom v4
 * device links reached over serial or TCP, and the control state granted to each link id.
 * InitInstance runs Init once. Init first builds the port table with RefreshRS232Interfaces, then
 * Load reads the XML config, registers the configured interfaces and starts them on a delayed
 * background thread. CreateParaControlServer runs a polling loop that opens a TcpListener per
 * local address and wraps each accepted connection as a device link. MyMCU6Interfaces (keyed by
 * port name or by id string) and ActiveIds (id to state) are each locked on themselves. Status,
 * close and destroy paths remove entries from both maps and fire the failsafe; Save writes the
 * port table and remote permissions back to the same file.
 */
#region

using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using XDOP.Core;
using XDOP.Transport;

#endregion

namespace MCU_VI.Logic.Communication
{
    /// <summary>
    /// Only one object exists, reached through Instance; Init is not run by construction and must
    /// be triggered once through InitInstance.
    /// </summary>
    public class ProtocolManagement
    {
        /// <summary>
        /// Created lazily by the Instance getter while LockMe is held.
        /// </summary>
        private static ProtocolManagement TheInstance = null;
        /// <summary>
        /// Guards both the lazy creation in Instance and the one-time Init in InitInstance.
        /// </summary>
        private static readonly object LockMe = new object();

        //Dictionary for multiple interfaces should also be used
        public Dictionary<string, Protocols.coscomv4_Service_DeviceImplementation> MyMCU6Interfaces = new Dictionary<string, Protocols.coscomv4_Service_DeviceImplementation>();
        /// <summary>
        /// Pseudo port name placed in the port list beside real COM names; CreateMCU6Interface maps
        /// it to RS232InternalTransport instead of a SerialTransport, and the option
        /// Basic_InternalRS232_216 hides it.
        /// </summary>
        internal static string InternalX900 = "internalX900";

        /// <summary>
        /// Dictionary que tiene key=comport y value situacion de las interfaces externas en el MCU
        /// </summary>
        private Dictionary<string, InterfaceSettings> CurrentRS232InterfaceSettings = new Dictionary<string, InterfaceSettings>(); 

        /// <summary>
        /// Returns the stored InterfaceSettings objects themselves, not copies, after refreshing
        /// them: a port with a coscom v4 link registered under the same key gets that link's
        /// IsRunning as IsActive and the link as CurrentProtocol. Every port appears once, matched
        /// or not. Only MyMCU6Interfaces is locked here; CurrentRS232InterfaceSettings is read
        /// without a lock.
        /// </summary>
        internal List<InterfaceSettings> GetCurrentRS232InterfaceSettings { get
            {
                List<InterfaceSettings> ret = new List<InterfaceSettings>();
                foreach (string key in this.CurrentRS232InterfaceSettings.Keys)
                {
                    lock (this.MyMCU6Interfaces)
                    {
                        foreach (string comPort in this.MyMCU6Interfaces.Keys)
                        {
                            //TRY IMPORT STATUS FROM EXTERNAL INTERFACE
                            if (comPort.Equals(key))
                            {
                                // Keys of MyMCU6Interfaces for serial links are the port names, so
                                // this match pairs a port entry with its serial coscom link; TCP
                                // links are keyed by id string and never match a port.
                                this.CurrentRS232InterfaceSettings[key].IsActive = this.MyMCU6Interfaces[comPort].IsRunning;
                                this.CurrentRS232InterfaceSettings[key].CurrentProtocol = this.MyMCU6Interfaces[comPort];
                            }
                        }
                    }
                    ret.Add(this.CurrentRS232InterfaceSettings[key]);
                }
                return ret; } }

        /// <summary>
        /// ORs the quick-stop and E-stop flags of every registered link into currentSettings and
        /// never clears a flag, so the caller must pass reset settings to get the current state.
        /// Example: link A reports QS2 and link B reports EStop, so EStop, QS2 and QS end up true.
        /// </summary>
        internal void ActQuickStopSettings(ref MCU_VI.Logic.Control.QuickStopsAndEStop currentSettings)
        {
            lock (this.MyMCU6Interfaces)
            {
                //PC6
                foreach (Protocols.coscomv4_Service_DeviceImplementation m_Interface in this.MyMCU6Interfaces.Values)
                {
                    if (m_Interface.PC6QuickStopsAndEStop.EStop)
                    {
                        currentSettings.EStop = true;
                    }
                    if (m_Interface.PC6QuickStopsAndEStop.QS1)
                    {
                        currentSettings.QS1 = true;
                    }
                    if (m_Interface.PC6QuickStopsAndEStop.QS2)
                    {
                        currentSettings.QS2 = true;
                    }
                    if (m_Interface.PC6QuickStopsAndEStop.QS3)
                    {
                        currentSettings.QS3 = true;
                    }
                    // QS is recomputed after each link from the accumulated QS1..QS3, so a QS flag
                    // already true on input also sets QS. With no links the loop body never runs
                    // and QS stays as passed in.
                    if (currentSettings.QS1 || currentSettings.QS2 || currentSettings.QS3)
                    {
                        currentSettings.QS = true;
                    }
                }
            }
        }

        /// <summary>
        /// incluye los interfaces ExternalRemote
        /// </summary>
        internal List<InterfaceSettings> GetCurrentParaControlInterfaceSettings
        {
            // Builds one ParaControl entry per link that has a TransportParameter, always marked
            // active and keyed by the link Id as a string. The label is the client IP for a
            // TCPServerTransport, otherwise "-", followed by the localized Terminal or Window word
            // in brackets. A serial link that is not a remote terminal, for example, gets "-
            // (Window)".
            get
            {
                List<InterfaceSettings> ret = new List<InterfaceSettings>();
                lock (this.MyMCU6Interfaces)
                {
                    foreach (var external in this.MyMCU6Interfaces.Values)
                    {
                        // Links without a TransportParameter produce no entry.
                        if (external.TransportParameter != null) 
                        { 
                            IPAddress _tmpIP = null;
                            if (external.TransportParameter is XDOP.Transport.TCPServerTransport) {
                                // getClienIP may give null, which the label below turns into "-".
                                _tmpIP = ((XDOP.Transport.TCPServerTransport)(external.TransportParameter)).getClienIP();
                            }
                           
                            ret.Add(new InterfaceSettings((_tmpIP != null ? _tmpIP.ToString() :"-") + (external.isParaControlRemoteTerminal ? (" (" + GuiHelper.GetString("Terminal") + ")"):(" (" + GuiHelper.GetString("Window") + ")")), external.Id.ToString(), InterfaceSettings.Type.ParaControl, external, true));
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Control state per link Id, locked on itself. An id missing here counts as NotAllowed in
        /// Get_ControlState and Get_ControlAllowed.
        /// </summary>
        internal Dictionary<int, RequestControlState> ActiveIds = new Dictionary<int, RequestControlState>();
        /// <summary>
        /// Baud rate for every SerialTransport built here (CreateMCU6Interface and
        /// CreateRemoteInterface), and written by Save.
        /// </summary>
        internal uint BaudRate = 19200;
        /// <summary>
        /// Combined with the user data folder in both Load and Save, so both use the same file.
        /// </summary>
        private string SettingsFileName = "configEx.xml";

        /// <summary>
        /// One listener per local IP address, keyed by the address text; filled and pruned by the
        /// server loop and emptied by DestroyPC6TCPListeners.
        /// </summary>
        private Dictionary<string, TcpListener> PC6TCPListeners = new Dictionary<string, TcpListener>();

        /// <summary>
        /// Private so Instance is the only way to create it; closing the app sets AbortTCPListener,
        /// and the server loop ends at its next check of that flag.
        /// </summary>
        private ProtocolManagement()
        {
            GuiHelper.AppIsClosing += (s, e) =>
            {
                this.AbortTCPListener = true;
            };
        }

        /// <summary>
        /// Order matters: Load only builds interfaces for XML entries whose port already exists in
        /// CurrentRS232InterfaceSettings, so the port table must be filled first. The TLS option
        /// handler is attached last.
        /// </summary>
        private void Init()
        {
            RefreshRS232Interfaces();

            Load();

            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_Remote_TLS_505).ValueChanged += this.ProtocolManagement_ValueChanged;
        }

        /// <summary>
        /// Compares the option with the TLS mode the last accept used; on a change it only raises
        /// ReCreateParaControlServer, which the server loop consumes at its next pass by stopping
        /// and dropping every listener, so new ones bind to the port for the new mode.
        /// </summary>
        private void ProtocolManagement_ValueChanged(object sender, EventArgs e)
        {
            //if TLS changed
            if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_Remote_TLS_505) != TLSisUsed) {
                ReCreateParaControlServer = true;
            }
        }

        /// <summary>
        /// Reconciles the port table with the ports present now: builds the candidate list from
        /// SerialPort.GetPortNames plus InternalX900, strips ports owned by other devices, drops
        /// table entries whose port vanished after stopping their protocol, then adds new ports as
        /// inactive entries without a protocol. Any exception is logged and ends the refresh where
        /// it happened.
        /// </summary>
        internal void RefreshRS232Interfaces()
        {
            try {
                List<string> portListAvailable = new List<string>(SerialPort.GetPortNames());
                portListAvailable.Add(ProtocolManagement.InternalX900);

                //remove twn4 from available ports
                string twnPort = NFC.TWN4Basic.GetTWNPortName(0);
                // The card reader port is removed with a single Remove, which drops only the first
                // occurrence of the name.
                if (twnPort != null && portListAvailable.Contains(twnPort)) {
                    portListAvailable.Remove(twnPort);
                }

                string _msrPortName = MCU_VI.Logic.Control.MSRInterface.GetPortName();
                if (_msrPortName != null && _msrPortName != "" && portListAvailable.Contains(_msrPortName)) {
                    portListAvailable.Remove(_msrPortName);
                }
                //remove NRF port com
                string nrfPort = MCU_VI.Logic.HeartRate.NRF.NRF_BLE_API.GetPort();
                if (nrfPort != null && nrfPort != "" && portListAvailable.Contains(nrfPort)) {
                    // This loop and the sensor loop below remove every occurrence of the name,
                    // since List.Remove drops only the first.
                    while (portListAvailable.Contains(nrfPort)) {
                        portListAvailable.Remove(nrfPort);
                    }
                }
                //remove BT special ports
                SerialPort bleSensorPort = MCU_VI.Logic.HeartRate.BLED112.BLED112_API.GetPort(MCU_VI.Logic.HeartRate.BLED112.BLED112_API.InstanceType.Sensor);
                if (bleSensorPort != null) {
                    var tmp2 = bleSensorPort.PortName;
                    if (tmp2 != null && portListAvailable.Contains(tmp2)) {
                        while (portListAvailable.Contains(tmp2)) {
                            portListAvailable.Remove(tmp2);
                        }
                    }
                }
                bleSensorPort = MCU_VI.Logic.HeartRate.BLED112.BLED112_API.GetPort(MCU_VI.Logic.HeartRate.BLED112.BLED112_API.InstanceType.FTMSMaster);
                if (bleSensorPort != null) {
                    var tmp2 = bleSensorPort.PortName;
                    if (tmp2 != null && portListAvailable.Contains(tmp2)) {
                        portListAvailable.Remove(tmp2);
                    }
                }

                // Removals are collected first and applied afterwards, because removing from a
                // Dictionary while enumerating its keys throws InvalidOperationException.
                List<string> toRemove = new List<string>();
                foreach (var port in this.CurrentRS232InterfaceSettings.Keys)
                {
                    if (!portListAvailable.Contains(port))
                    {
                        toRemove.Add(port);
                    }
                }
                foreach (string remove in toRemove)
                {
                    // A failing Stop is swallowed so the entry is still removed.
                    if (this.CurrentRS232InterfaceSettings[remove].CurrentProtocol!=null)
                    {
                        try
                        {
                            this.CurrentRS232InterfaceSettings[remove].CurrentProtocol.Stop();
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                    this.CurrentRS232InterfaceSettings.Remove(remove);
                }

                //remove internalX900 if options says missing
                if (CurrentRS232InterfaceSettings.Keys.Contains(ProtocolManagement.InternalX900) && OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_InternalRS232_216)) {
                    this.CurrentRS232InterfaceSettings.Remove(ProtocolManagement.InternalX900);
                }
               

                foreach (var port in portListAvailable)
                {
                    // Bluetooth serial ports are excluded unless IsNUC1 is set; ports already in
                    // the table keep their existing entry and settings.
                    if(OptionsManagement.GetInstance.IsNUC1 || ! NativeMethods.IsBluetoothPort(port)) {
                        if (!this.CurrentRS232InterfaceSettings.Keys.Contains(port)) {
                            // The internal port gets the localized "InternalRS232" label, while
                            // real ports use their name as both label and key.
                            if (port == ProtocolManagement.InternalX900) {
                                if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_InternalRS232_216)) {
                                    this.CurrentRS232InterfaceSettings.Add(port, new InterfaceSettings(GuiHelper.GetString("InternalRS232"), port, InterfaceSettings.Type.Serial, null, false));
                                }
                            }
                            else {
                                this.CurrentRS232InterfaceSettings.Add(port, new InterfaceSettings(port, port, InterfaceSettings.Type.Serial, null, false));
                            }
                        }
                    }
                }

            } catch (Exception e){
                // Failures are only logged; the table keeps whatever changes were applied before
                // the exception.
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error listing interfaces: " + e.Message + ", " + e.StackTrace);
            }
        }

        /// <summary>
        /// True only when a registered link with this Id reports GetParaControlLegalized; ActiveIds
        /// is not consulted.
        /// </summary>
        public bool Is_ParaControl(int id)
        {
            lock (this.MyMCU6Interfaces)
            {
                //In case some external WPF Remote Control instance exists (par control)
                foreach (var external in this.MyMCU6Interfaces.Values)
                {
                    if (external.Id == id && external.GetParaControlLegalized())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A legalized remote-terminal link is allowed regardless of ActiveIds. Otherwise the
        /// stored state must be Allowed; an unknown id gives false.
        /// </summary>
        public bool Get_ControlAllowed(int id)
        {
            lock (this.MyMCU6Interfaces)
            {
                //In case some external WPF Remote Control instance exists (par control)
                foreach (var external in this.MyMCU6Interfaces.Values)
                {
                    if (external.Id == id && external.GetParaControlLegalized() && external.isParaControlRemoteTerminal)
                    {
                        return true;
                    }
                }
            }
            lock (this.ActiveIds)
            {
                if (this.ActiveIds.ContainsKey(id))
                {
                    return (this.ActiveIds[id] == RequestControlState.Allowed);
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same precedence as Get_ControlAllowed: a legalized remote-terminal link yields
        /// Allowed, then the stored state, and an id missing from ActiveIds yields NotAllowed.
        /// </summary>
        public RequestControlState Get_ControlState(int id)
        {

            lock (this.MyMCU6Interfaces)
            {
                //In case some external WPF Remote Control instance exists (par control)
                foreach (var external in this.MyMCU6Interfaces.Values)
                {
                    if (external.Id == id && external.GetParaControlLegalized() && external.isParaControlRemoteTerminal)
                    {
                        return RequestControlState.Allowed;
                    }
                }
            }
            lock (this.ActiveIds)
            {
                if (!this.ActiveIds.ContainsKey(id))
                {
                    return RequestControlState.NotAllowed;
                }
                return this.ActiveIds[id];
            }
        }

        /// <summary>
        /// Returns the protocol/device specified by the id
        /// When its a via network connected device, your get the IP of the device
        /// When its a enlinked device your get the COM-port of the device.
        /// </summary>
        /// <param name="id">the mcu/protocol id</param>
        /// <returns></returns>
        internal string GetProtocolDescription(int id)
        {
            // Returns "" unless the id is in ActiveIds. Otherwise it finds the link with that Id
            // and returns, by transport type, the serial port name, the accepted client IP, or the
            // address of the TCP client parameter. No match, another transport type, or an
            // exception also gives "", so a null client IP, whose ToString throws, ends up as "".
            lock (this.ActiveIds)
            {
                if (this.ActiveIds.ContainsKey(id))
                {
                    try
                    {
                        foreach (var external in this.MyMCU6Interfaces.Values)
                        {
                            if (external.Id == id)
                            {
                                if (external.TransportParameter != null && external.TransportParameter is XDOP.Transport.SerialTransport)
                                {
                                    return ((XDOP.Transport.SerialTransport)(external.TransportParameter)).Parameter.Port;
                                } else if (external.TransportParameter != null && external.TransportParameter is XDOP.Transport.TCPServerTransport)
                                {
                                    return ((XDOP.Transport.TCPServerTransport)(external.TransportParameter)).getClienIP().ToString();
                                }
                                else if (external.TransportParameter != null && external.TransportParameter is XDOP.Transport.TCPTransport)
                                {
                                    return ((XDOP.Transport.TCPTransport)(external.TransportParameter)).GetParameter.Address.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Stores a new control state for an id and notifies listeners. Revoking an id that holds
        /// Allowed is refused while a link with that Id is legalized: the method returns with the
        /// state unchanged and raises no events. Example: id 3 is Allowed and its link IsLegalized,
        /// so passing NotAllowed leaves 3 Allowed. Any other revoke stops perturbation for that id
        /// before storing.
        /// </summary>
        internal void SetExternalControlAllowed(int id, RequestControlState state, bool forceIfParaControl)
        {
            lock (this.ActiveIds)
            {
                if (state == RequestControlState.NotAllowed)
                {
                    if (this.ActiveIds.ContainsKey(id) )
                    {
                        if (this.ActiveIds[id] == RequestControlState.Allowed)
                        {
                            foreach (var external in this.MyMCU6Interfaces.Values)
                            { 
                                // The MyMCU6Interfaces lock is not taken for this lookup; only
                                // ActiveIds is held.
                                if (external.Id == id && external.IsLegalized)
                                {
                                    //do not switch off control when external is in parallel   -> wait for close of interface to release the control
                                    return;
                                }
                            }
                        }
                    }
                    //set it to false for stopping perturbation without control
                    MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.SetIsRunning(id, false);
                }

                // Adds the id when unknown, so granting or requesting control works for an id
                // never seen by the status handler.
                if (this.ActiveIds.ContainsKey(id))
                {
                    this.ActiveIds[id] = state;
                }
                else
                {
                    this.ActiveIds.Add(id, state);
                }
                   
            }
            // Both events fire after the ActiveIds lock is released. The first carries the new
            // state and the id; the second carries no data.
            if (this.ExternalControlsAllowedStateChanged!=null)
            {
                this.ExternalControlsAllowedStateChanged.Invoke(this, new ControlStatusChangedEventArgs(state, true, id));
            }
            if (this.ControlStateChanged != null)
            {
                this.ControlStateChanged.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Backing store for trusted remote permissions; its indexer creates an empty list for an
        /// unknown IP.
        /// </summary>
        TrustedIPDicationary MyExtendedRemoteServiceTrustedIPs = new TrustedIPDicationary();
        /// <summary>
        /// Saves information about trusted IPs for Remote Service (ext)
        /// Key = IP to trust
        /// Value = List of ExtendedRemoteServicePermissions
        /// </summary>
        internal TrustedIPDicationary ExtendedRemoteServiceTrustedIPs
        {
            get
            {
                return MyExtendedRemoteServiceTrustedIPs;
            }
            // Replacing the whole dictionary raises no ExtendedRemoteServiceTrustedIPsChanged.
            set
            {
                MyExtendedRemoteServiceTrustedIPs = value;
            }
        }
        /// <summary>
        /// Raised after each SetUpdateExtendRemotePermissions and SetNewExtendRemotePermissions
        /// call, outside the dictionary lock.
        /// </summary>
        internal event EventHandler ExtendedRemoteServiceTrustedIPsChanged;

        /// <summary>
        /// Flattens every IP's list into one list of copies, so changing a returned FlagValue does
        /// not change the stored permissions.
        /// </summary>
        internal List<ExtendedRemoteServicePermissions> GetCurrentTrustedIps
        {
            get
            {
                List<ExtendedRemoteServicePermissions> ret = new List<ExtendedRemoteServicePermissions>();
                lock (this.ExtendedRemoteServiceTrustedIPs)
                {
                    foreach (var line in this.ExtendedRemoteServiceTrustedIPs.Values)
                    {
                        foreach (var flag in line)
                        {
                            ret.Add(flag.Copy());
                        }
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// Upserts one flag for an IP. For a new IP the list is created holding the flag itself;
        /// the scan below then matches it and keeps the same value, so no duplicate appears. For a
        /// known IP a matching Flag has only its FlagValue overwritten, keeping the stored object;
        /// otherwise the passed object is appended. Example: stored [ImageAndText=Pending] plus
        /// ImageAndText=Allowed gives [ImageAndText=Allowed]; plus PC6Window=Allowed gives two
        /// entries.
        /// </summary>
        internal void SetUpdateExtendRemotePermissions(string ip, ExtendedRemoteServicePermissions flag)
        {
            lock (this.ExtendedRemoteServiceTrustedIPs)
            {
                if (!this.ExtendedRemoteServiceTrustedIPs.ContainsKey(ip))
                {
                    this.ExtendedRemoteServiceTrustedIPs.Add(ip, new List<ExtendedRemoteServicePermissions> { flag});
                }
                bool alreadyThere = false;
                foreach (var other in this.ExtendedRemoteServiceTrustedIPs[ip])
                {
                    if (other.Flag == flag.Flag)
                    {
                        alreadyThere = true;
                        other.FlagValue = flag.FlagValue;
                        break;
                    }
                }
                if (!alreadyThere)
                {
                    this.ExtendedRemoteServiceTrustedIPs[ip].Add(flag);
                }
            }
            this.ExtendedRemoteServiceTrustedIPsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Replaces the whole list for the IP with the caller's list object itself, so later
        /// changes the caller makes to that list show up in the store. Load uses this for each
        /// Remote element.
        /// </summary>
        internal void SetNewExtendRemotePermissions(string ip, List<ExtendedRemoteServicePermissions> flags)
        {
            lock (this.ExtendedRemoteServiceTrustedIPs)
            {
                if (!this.ExtendedRemoteServiceTrustedIPs.ContainsKey(ip))
                {
                    this.ExtendedRemoteServiceTrustedIPs.Add(ip, flags);
                }
                else {
                    this.ExtendedRemoteServiceTrustedIPs[ip] = flags; 
                }
            }
            this.ExtendedRemoteServiceTrustedIPsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Revokes control for every id whose state is neither NotAllowed nor RequestPending,
        /// unless the id is a legalized para-control link. Each revoked id gets its perturbation
        /// stopped and its own state event. ControlStateChanged fires once at the end even when
        /// nothing changed, and all events fire while ActiveIds is held.
        /// </summary>
        internal void ClearActiveExternalControlAllowed()
        {
            lock (this.ActiveIds)
            {
                // Iterates over a snapshot, because assigning values through the indexer during a
                // direct enumeration of the dictionary would throw.
                var copiedIds = this.ActiveIds.ToArray();
                foreach (var id in copiedIds)
                {
                    if (this.ActiveIds[id.Key] != RequestControlState.NotAllowed && this.ActiveIds[id.Key] != RequestControlState.RequestPending)
                    {
                        // Is_ParaControl takes the MyMCU6Interfaces lock while ActiveIds is
                        // already held.
                        if (!Is_ParaControl(id.Key))
                        {
                            this.ActiveIds[id.Key] = RequestControlState.NotAllowed;
                            MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.SetIsRunning(id.Key, false);
                            if (this.ExternalControlsAllowedStateChanged != null)
                            {
                                this.ExternalControlsAllowedStateChanged.Invoke(this, new ControlStatusChangedEventArgs(this.ActiveIds[id.Key], true, id.Key));
                            }
                        }
                    }
                }
                if (this.ControlStateChanged != null)
                {
                    this.ControlStateChanged.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Reads the config file. The IsDebug element sets the debug flag. RS232ExternalInterface
        /// elements naming a current port become queued protocol objects, and ExtendedRemote/Remote
        /// elements become permissions. A missing file, nothing to start, or a caught exception
        /// sets RS232InitDone and raises LoadRS232Done at once; otherwise the background thread
        /// does so after its start loop. The thread culture is switched for parsing and restored in
        /// finally.
        /// </summary>
        private void Load()
        {
            ConsoleLogWriter.WriteLine("Lade XML-Interfaces...");

            string filename = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, SettingsFileName);
            Logger.Instance.Log(Logger.LogLevel.Internal, "External config location: " + filename);
            CultureInfo actCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            CultureInfo actUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            try
            {
                if (File.Exists(filename))
                {
                    // en-us for both cultures during parsing so text written by Save under the
                    // same culture reads back the same way.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");

                    XmlDocument olddoc = new XmlDocument();
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // With no resolver and DTDs prohibited, a file that contains a DTD raises
                    // XmlException. The outer catch handles it, so init is marked done with no
                    // interfaces started.
                    settings.XmlResolver = null;
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    using (StringReader sreader = new StringReader(System.IO.File.ReadAllText(filename)))
                    using (XmlReader reader = XmlReader.Create(sreader, settings))
                    {
                        olddoc.Load(reader);
                    }

                    XmlNodeList xmlNodeList = olddoc.DocumentElement.GetElementsByTagName("BaudRate");
                    xmlNodeList = olddoc.DocumentElement.GetElementsByTagName("IsDebug");
                    // Only the presence of IsDebug matters; its content is ignored.
                    if (xmlNodeList.Count > 0)
                    {
                        IsDEBUG_Interface = true;
                    }
                    // Elements are found anywhere in the document, including under
                    // ExternalInterfaces where Save writes them. Each element's inner text is the
                    // port name.
                    xmlNodeList = olddoc.DocumentElement.GetElementsByTagName("RS232ExternalInterface");
                    List<InterfaceSettings> toStart = new List<InterfaceSettings>();
                    // Ports held by the card reader and both BLE dongles are read once here and
                    // skipped when matching; the start thread checks the BLE ports again later.
                    string twn4Port = NFC.TWN4Basic.GetTWNPortName(0);
                    SerialPort bleSensorPort = MCU_VI.Logic.HeartRate.BLED112.BLED112_API.GetPort(MCU_VI.Logic.HeartRate.BLED112.BLED112_API.InstanceType.Sensor);
                    SerialPort bleMasterPort = MCU_VI.Logic.HeartRate.BLED112.BLED112_API.GetPort(MCU_VI.Logic.HeartRate.BLED112.BLED112_API.InstanceType.FTMSMaster);
                    string tmpBLEPort =(bleSensorPort != null) ? bleSensorPort.PortName : null;
                    string tmpBLEMasterPort =(bleMasterPort != null) ? bleMasterPort.PortName : null;


                    for (int i = 0; i < xmlNodeList.Count; i++)
                    {
                        try
                        {
                            // An element is used only when its port is a current key of the port
                            // table. Example: an entry for COM3 with protocol TM2100 queues a
                            // GE_T2100 object when COM3 exists, and is ignored when it does not.
                            foreach (string id in this.CurrentRS232InterfaceSettings.Keys)
                            {
                                if (id.Equals(xmlNodeList[i].InnerText))
                                {
                                    string port = xmlNodeList[i].InnerText;
                                    if (twn4Port!=null && port.Equals(twn4Port))
                                    {
                                        // This continue moves to the next key of the port table,
                                        // not the next XML element; keys are unique, so no other
                                        // key matches this element anyway.
                                        continue;
                                    }
                                    if (bleSensorPort != null)
                                    {
                                        if (tmpBLEPort != null && port.Equals(tmpBLEPort))
                                        {
                                            continue;
                                        }
                                    }
                                    if (bleMasterPort != null)
                                    {
                                        if (tmpBLEMasterPort != null && port.Equals(tmpBLEMasterPort))
                                        {
                                            continue;
                                        }
                                    }
                                    Protocols.ProtocolBase com = null;
                                    // A missing or unknown protocol attribute throws here; the
                                    // per-element catch skips the element. None matches no branch
                                    // below, so com stays null and nothing is queued.
                                    AvailableExternalProtocols pr = (AvailableExternalProtocols)Enum.Parse(typeof(AvailableExternalProtocols), xmlNodeList[i].Attributes["protocol"].InnerText);
                                    ConsoleLogWriter.WriteLine("Setup configured interface: " + port + " (" + pr + ")");
                                    // Both TMX425 variants use the same class; the kmh variant
                                    // only sets IsKmH.
                                    if (pr == AvailableExternalProtocols.TMX425_mph)
                                    {
                                        com = new Protocols.External.TMX425(port);
                                    }
                                    else if (pr == AvailableExternalProtocols.TMX425_kmh)
                                    {
                                        com = new Protocols.External.TMX425(port);
                                        ((Protocols.External.TMX425)com).IsKmH = true;
                                    } 
                                    else if (pr == AvailableExternalProtocols.TM2100)
                                    {
                                        com = new Protocols.External.GE_T2100(port);
                                    } else if (pr == AvailableExternalProtocols.coscom_v4)
                                    {
                                        // A coscom v4 link is registered in MyMCU6Interfaces at
                                        // once, and ExternalProtocolCreated is raised, but it is
                                        // started only by the background thread.
                                        com = CreateMCU6Interface(port);
                                    }

                                    if (com != null)
                                    {
                                        // isActive is parsed with bool.Parse and must be "True" or
                                        // "False" (any case), as Save writes it with ToString.
                                        toStart.Add(new InterfaceSettings(port, port, InterfaceSettings.Type.Serial, com, bool.Parse(xmlNodeList[i].Attributes["isActive"].InnerText)));
                                        ConsoleLogWriter.WriteLine("   --> Interface added");
                                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Found interface " + port + " to start rs232");
                                    }
                                }
                            }
                        }
                        catch (Exception){ }
                    }


                    ///////////////////////////////////////////////////////////////
                    /// TRY LOAD EXTENDED REMOTE PERMISSIONS
                    ///

                    xmlNodeList = olddoc.DocumentElement.GetElementsByTagName("ExtendedRemote");
                    xmlNodeList = xmlNodeList[0].SelectNodes("Remote");

                    for (int i = 0; i < xmlNodeList.Count; i++)
                    {

                        ConsoleLogWriter.WriteLine("Setup configured External Remote Permissions (ExtendedRemote PC6-Window).");
                        try
                        {
                            // Name and IP are required; a missing one throws a
                            // NullReferenceException that the per-element catch turns into
                            // skipping this Remote.
                            string name = xmlNodeList[i].Attributes["Name"].Value;
                            string ip = xmlNodeList[i].Attributes["IP"].Value;

                            List<ExtendedRemoteServicePermissions> flags = new List<ExtendedRemoteServicePermissions>();
                            // Every flag name of the enum is tried as an attribute, and absent
                            // ones are skipped. Example: a Remote with only PC6Window="Allowed"
                            // yields one PC6Window=Allowed entry. An unknown value text throws and
                            // drops the whole Remote.
                            foreach (var flag in Enum.GetNames(typeof(ExtendedRemoteServicePermissionsFlag)))
                            {
                                if (xmlNodeList[i].Attributes[flag] != null) { 
                                    flags.Add(new ExtendedRemoteServicePermissions(
                                        ip,
                                        name, 
                                        (ExtendedRemoteServicePermissionsFlag)Enum.Parse(typeof(ExtendedRemoteServicePermissionsFlag), flag),
                                        (ExtendedRemoteServicePermissionsFlagValue)Enum.Parse(typeof(ExtendedRemoteServicePermissionsFlagValue), xmlNodeList[i].Attributes[flag].Value)
                                        )
                                    );
                                }
                             }
                            // Goes through Instance, the same object, so each Remote replaces that
                            // IP's list and raises the changed event once.
                            ProtocolManagement.Instance.SetNewExtendRemotePermissions(ip, flags);
                        }
                        catch (Exception){ }
                    }
                    
                    if (toStart.Count > 0)
                    {
                        // Starts the queued interfaces on a separate thread: it waits 13 s,
                        // re-reads the BLE ports (they may have been claimed meanwhile), then for
                        // each setting skips device-owned ports, waits a random 2000 to 2999 ms,
                        // and starts it. coscom v4 links are started whatever their saved
                        // isActive. Other protocols replace the port table entry and start only
                        // when active and not None.
                        Thread tmp = new Thread(new ParameterizedThreadStart((object o) =>
                        {
                            List<InterfaceSettings> set = (List<InterfaceSettings>)o;
                            Random rand = new Random();
                            //Wait until all interface info are requested
                            Thread.Sleep(13000);
                            SerialPort bleSensorPort2 = MCU_VI.Logic.HeartRate.BLED112.BLED112_API.GetPort(MCU_VI.Logic.HeartRate.BLED112.BLED112_API.InstanceType.Sensor);
                            SerialPort bleMasterPort2 = MCU_VI.Logic.HeartRate.BLED112.BLED112_API.GetPort(MCU_VI.Logic.HeartRate.BLED112.BLED112_API.InstanceType.FTMSMaster);
                            string tmpBLEPort2 =(bleSensorPort2 != null) ? bleSensorPort2.PortName : null;
                            string tmpBLEMasterPort2 =(bleMasterPort2 != null) ? bleMasterPort2.PortName : null;

                            foreach (var setting in set) {
                                try {
                                    try {
                                        if (twn4Port != null && setting.Name.Equals(twn4Port)) {
                                            continue;
                                        }
                                        if (bleSensorPort2 != null) {
                                            if (tmpBLEPort2 != null && setting.Name.Equals(tmpBLEPort2)) {
                                                continue;
                                            }
                                        }
                                        if (bleMasterPort2 != null) {
                                            if (tmpBLEMasterPort2!= null && setting.Name.Equals(tmpBLEMasterPort2)) {
                                                continue;
                                            }
                                        }
                                    }
                                    catch(Exception) { }
                                    // Random.Next excludes its upper bound, so each delay is 2000
                                    // to 2999 ms and starts are spaced at least 2 s apart.
                                    Thread.Sleep(rand.Next(2000,3000));
                                    //NUC1,5 don't have a com-port, so skip it
                                    if (setting.Name.Equals(ProtocolManagement.InternalX900)) {
                                        if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_InternalRS232_216)) {
                                            //no phone option -> skip it
                                            continue;
                                        }
                                    }
                                    if (setting.CurrentProtocol.ExternalProtocol == AvailableExternalProtocols.coscom_v4)
                                    {
                                        // The port is already registered by Load, so this call
                                        // returns the existing link after setting its IsLegalized
                                        // to false, or null if the lookup throws.
                                        Protocols.coscomv4_Service_DeviceImplementation innerComPort = CreateMCU6Interface(setting.Name);
                                        if (innerComPort != null) {
                                            innerComPort.StartInterface(new ProtocolOptions());
                                        }
                                    }
                                    else
                                    {
                                        // Remove then Add swaps the bare entry made by
                                        // RefreshRS232Interfaces for the loaded one that carries
                                        // the protocol object and saved active flag.
                                        if (this.CurrentRS232InterfaceSettings.ContainsKey(setting.Name))
                                        {
                                            this.CurrentRS232InterfaceSettings.Remove(setting.Name);
                                        }
                                            this.CurrentRS232InterfaceSettings.Add(setting.Name, setting);
                                        if (setting.IsActive && setting.CurrentProtocol.ExternalProtocol != AvailableExternalProtocols.None)
                                        {
                                            setting.CurrentProtocol.StartInterface(new ProtocolOptions());
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // One failing interface is logged and the loop goes on with
                                    // the next one.
                                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error start rs232 interface on " + (setting == null ? null : setting.ToString()) + ": " + e.Message);
                                }
                            }
                            // Set only after every queued setting has been handled.
                            this.RS232InitDone = true;
                            this.LoadRS232Done?.Invoke(this, new EventArgs());
                        }));
                        tmp.Start(toStart);
                    }
                    else
                    {
                        this.RS232InitDone = true;
                        this.LoadRS232Done?.Invoke(this, new EventArgs());
                    }
                }
                else
                {
                    this.RS232InitDone = true;
                    this.LoadRS232Done?.Invoke(this, new EventArgs());
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "error starting rs232 interfaces: " + e.Message);
                this.RS232InitDone = true;
                this.LoadRS232Done?.Invoke(this, new EventArgs());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = actCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = actUICulture;
            }
        }

        /// <summary>
        /// Save all external Controls to xml
        /// </summary>
        internal void Save()
        {
            // Writes the whole config into a StringBuilder under the en-us culture, then writes it
            // to the file in one call. Layout: Root holds an optional IsDebug, BaudRate,
            // ExternalInterfaces and ExtendedRemote. ExternalInterfaces holds an ExternalInterface
            // per running coscom link and an RS232ExternalInterface per port, with com, isActive
            // and protocol attributes and the port name as text. Exceptions reach the caller after
            // the culture is restored.
            CultureInfo actCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            CultureInfo actUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                StringBuilder outputData = new StringBuilder();
                XmlWriter xmlWriter = XmlWriter.Create(outputData, settings);
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("Root");

                if (IsDEBUG_Interface)
                {
                    xmlWriter.WriteStartElement("IsDebug");
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteStartElement("BaudRate");
                xmlWriter.WriteValue(this.BaudRate);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("ExternalInterfaces");

                lock (this.MyMCU6Interfaces)
                {
                    foreach (string comPort in this.MyMCU6Interfaces.Keys)
                    {
                        // Only running links are written; stopped ones leave no ExternalInterface
                        // element.
                        if (this.MyMCU6Interfaces[comPort].IsRunning)
                        {
                            xmlWriter.WriteStartElement("ExternalInterface");
                            xmlWriter.WriteAttributeString("type", "rs232");
                            xmlWriter.WriteValue(comPort);
                            xmlWriter.WriteEndElement();
                        }
                    }
                }


                foreach (var comPort in this.CurrentRS232InterfaceSettings.Keys)
                {
                    xmlWriter.WriteStartElement("RS232ExternalInterface");
                    xmlWriter.WriteAttributeString("com", comPort);
                    xmlWriter.WriteAttributeString("isActive", this.CurrentRS232InterfaceSettings[comPort].IsActive.ToString());
                    // A port without a protocol object is saved as None, which Load maps to no
                    // object, so the port stays unconfigured after a restart.
                    xmlWriter.WriteAttributeString("protocol", this.CurrentRS232InterfaceSettings[comPort].CurrentProtocol == null ? AvailableExternalProtocols.None.ToString() :
                        this.CurrentRS232InterfaceSettings[comPort].CurrentProtocol.ExternalProtocol.ToString());
                    xmlWriter.WriteValue(comPort);
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();

                ///////////////////////////////////////
                /// SAVE EXTENDED REMOTE PERMISSIONS
                /// 

                xmlWriter.WriteStartElement("ExtendedRemote");
                lock (this.MyMCU6Interfaces)
                {
                    // Name and IP come from the first entry of each list, and empty lists produce
                    // no element. Pending flags are left out. Example: [ImageAndText=Allowed,
                    // PC6Window=Pending] is written as a Remote with only ImageAndText="Allowed",
                    // so the pending request is not kept across a restart.
                    foreach (List<ExtendedRemoteServicePermissions> flag in ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.Values)
                    {
                            if (flag.Count> 0)
                            {
                                xmlWriter.WriteStartElement("Remote");
                                xmlWriter.WriteAttributeString("Name", flag[0].Name);
                                xmlWriter.WriteAttributeString("IP", flag[0].IP);
                                foreach (var f in flag)
                                {
                                    if (f.FlagValue != ExtendedRemoteServicePermissionsFlagValue.Pending) { 
                                            xmlWriter.WriteAttributeString(f.Flag.ToString(), f.FlagValue.ToString());
                                    }
                                }
                                xmlWriter.WriteEndElement();
                            }
                    }
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
                // The file is overwritten as a whole; nothing is written if an exception occurred
                // before this point.
                File.WriteAllText(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, SettingsFileName), outputData.ToString());
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Ext. Control saved!");
            }
            catch (Exception)
            {
                // Rethrows with the original stack; the finally block still restores the caller's
                // cultures.
                throw;
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = actCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = actUICulture;
            }
        }

        /// <summary>
        /// Returns the count of active and passive external interfaces
        /// This refer to MCU active and passive state, the remote parameter control is ignored.
        /// <para>Hint: It only returns the state when ControlAllowed is set. Otherwise both are 0</para>
        /// </summary>
        /// <param name="countActive">the number of currently active external interfaces</param>
        /// <param name="countPassive">the number of currently passive external interfaces</param>
        internal void GetActivePassiveExternalInterfaces(out int countActive, out int countPassive)
        {
            // Counts every id in ActiveIds: Allowed counts as active and any other state counts as
            // passive. Example: {1: Allowed, 2: RequestPending, 3: NotAllowed} gives one active
            // and two passive. Both are 0 only when ActiveIds is empty.
            countActive = countPassive = 0;
            lock (this.ActiveIds)
            {
                foreach (int id in this.ActiveIds.Keys)
                {
                    if (this.ActiveIds[id] == RequestControlState.Allowed)
                    {
                        countActive += 1;
                    } else
                    {
                        countPassive += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a snapshot of the registry keys: port names for serial links and id strings for
        /// accepted TCP links.
        /// </summary>
        public List<string> Get_coscom_V4_Interfaces()
        {
            List<string> ret = new List<string>();
            lock (this.MyMCU6Interfaces)
            {
                foreach (string interfaceName in this.MyMCU6Interfaces.Keys)
                {
                    ret.Add(interfaceName);
                }
            }
            return ret;
        }

        /// <summary>
        /// Interface state changed (MCU5 Service)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyMCU6Interface_StatusChanged(object sender, ControlStatusChangedEventArgs e)
        {
            // Handles StatusChanged from every link. When a link reports it is not alive and its
            // id is in ActiveIds, the registry key for that Id is found, the id is removed from
            // ActiveIds, then the failsafe fires, the link stops and it is removed from the
            // registry. In every not-alive case quick stop and E-stop are then asserted on the MSR
            // instance. An alive report only adds an unknown id with its reported state.
            if (e.IsAlive == false)
            {
                lock (this.ActiveIds)
                {
                    string id = null;

                    if (this.ActiveIds.ContainsKey(e.ID))
                    {
                        lock (this.MyMCU6Interfaces)
                        {
                            foreach (string key in this.MyMCU6Interfaces.Keys)
                            {
                                if (this.MyMCU6Interfaces[key].Id == e.ID)
                                {
                                    id = key;
                                    break;
                                }
                            }
                        }

                        ConsoleLogWriter.WriteLine("!!!!!!!!!MCU5 Service death Id: " + e.ID + " id " + id);

                        lock (this.MyMCU6Interfaces)
                        {
                            if (id != null)
                            {
                                // Removed before the failsafe and Stop, so state queries made from
                                // those calls already see the id as NotAllowed.
                                this.ActiveIds.Remove(e.ID);
                                //set it to false for stopping perturbation without control
                                MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.SetIsRunning(-77, false);
                                this.MyMCU6Interfaces[id].FireFailsafeDueClosingConnection();
                                this.MyMCU6Interfaces[id].Stop();
                            }
                        }
                    }
                    // Taken out of the registry only when a key was found; an id in ActiveIds
                    // without a registered link is left in ActiveIds.
                    if (id != null)
                    {
                        lock (this.MyMCU6Interfaces)
                        {
                            this.MyMCU6Interfaces.Remove(id);
                        }
                    }
                }
                // GetInstance may be the real interface or the simulation; each gets quick stop
                // and E-stop asserted, and any other type is left alone.
                if (MCU_VI.Logic.Control.MSRInterface.GetInstance is MCU_VI.Logic.Control.MSRInterface)
                {
                   ((MCU_VI.Logic.Control.MSRInterface)MCU_VI.Logic.Control.MSRInterface.GetInstance).ActQuickStopAndEStop(true);
                }
                else if (MCU_VI.Logic.Control.MSRInterface.GetInstance is MSRSimulation)
                {
                    ((MCU_VI.Logic.Control.MSR.Simulation.MSRSimulation)MCU_VI.Logic.Control.MSRInterface.GetInstance).ActQuickStopAndEStop(true);
                }
            }
            else
            {
                lock (this.ActiveIds)
                {
                    if (!this.ActiveIds.ContainsKey(e.ID))
                    {
                        // An existing state is never overwritten here. Example: a first alive
                        // event for id 4 with RequestPending stores RequestPending, and a later
                        // alive event carrying Allowed leaves it RequestPending;
                        // SetExternalControlAllowed is what changes it.
                        this.ActiveIds.Add(e.ID, e.RequestControlState);
                    }
                }
            }
            // The link's own event args are forwarded unchanged, alive or not, followed by a
            // data-less ControlStateChanged.
            if (this.ExternalControlsAllowedStateChanged != null)
            {
                this.ExternalControlsAllowedStateChanged.Invoke(this, e);
            }
            if (this.ControlStateChanged != null)
            {
                this.ControlStateChanged.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Set by Load when an IsDebug element exists and written back by Save as an empty IsDebug
        /// element.
        /// </summary>
        internal bool IsDEBUG_Interface = false;

        /// <summary>
        /// One permission flag and its value for one remote IP. IP and Name are repeated in every
        /// entry of an IP's list, and Save takes them from the first entry.
        /// </summary>
        public class ExtendedRemoteServicePermissions
        {
            public string IP;
            public string Name;
            public ExtendedRemoteServicePermissionsFlag Flag;
            public ExtendedRemoteServicePermissionsFlagValue FlagValue;

            /// <summary>
            /// Field-by-field copy; all four fields are strings or enums, so the copy shares no
            /// mutable state with the original.
            /// </summary>
            public ExtendedRemoteServicePermissions Copy()
            {
                return new ExtendedRemoteServicePermissions(IP, Name, Flag, FlagValue);
            }

            public ExtendedRemoteServicePermissions(string ip, string name, ExtendedRemoteServicePermissionsFlag flag, ExtendedRemoteServicePermissionsFlagValue val)
            {
                this.IP = ip;
                this.Name = name;
                this.Flag = flag;
                this.FlagValue = val;
            }
        }
        /// <summary>
        /// Per-IP permission lists. Its indexer is declared with new, so it hides and does not
        /// override the base indexer: it applies only through a TrustedIPDicationary reference,
        /// while a plain Dictionary reference still throws KeyNotFoundException for unknown keys.
        /// </summary>
        public class TrustedIPDicationary : Dictionary<string, System.Collections.Generic.List<ExtendedRemoteServicePermissions>>
        {
            new public List<ExtendedRemoteServicePermissions> this[string key] {
                get
                {
                    // An unknown key gets an empty list added and returned. A failed Add is
                    // swallowed, and the second ContainsKey check decides whether to return or
                    // throw. A null key makes ContainsKey throw ArgumentNullException.
                    if (!this.ContainsKey(key))
                    {
                        try
                        {
                            List<ExtendedRemoteServicePermissions> tmp = new List<ExtendedRemoteServicePermissions>();
                            this.Add(key, tmp);
                        }
                        catch { }
                    }
                    if (this.ContainsKey(key))
                    {
                        return base[key];
                    }
                    else
                    {
                        throw new Exception("");
                    }
                }
                // The setter adds or overwrites like the base indexer.
                set
                {
                    base[key] = value;
                }
            }
        }
        /// <summary>
        /// Written to XML as attribute names and parsed back by name, so renaming a member makes
        /// stored permissions for it unreadable, while the numbers never reach the file.
        /// </summary>
        public enum ExtendedRemoteServicePermissionsFlag
        {
            ImageAndText = 1,
            PC6Window = 2
        }
        /// <summary>
        /// Pending is never saved, so a value loaded from a file written by Save is NotAllowed or
        /// Allowed.
        /// </summary>
        public enum ExtendedRemoteServicePermissionsFlagValue
        {
            NotAllowed = 0,
            Pending = 1,
            Allowed = 2
        }


        /// <summary>
        /// Member names are written to the protocol attribute and parsed back with Enum.Parse, so
        /// renaming one drops matching ports from existing config files.
        /// </summary>
        public enum AvailableExternalProtocols
        {
            None,
            coscom_v4,
            TM2100,
            TMX425_mph,
            TMX425_kmh
        }
        public delegate void ExternalProtocolCreatedDelegate(object sender, ExternalProtocolCreatedEventArgs e);

        /// <summary>
        /// Raised when CreateMCU6Interface registers a new serial link (before it is started) and
        /// when the server loop accepts a TCP connection (after it is started).
        /// </summary>
        public event ExternalProtocolCreatedDelegate ExternalProtocolCreated;

        /// <summary>
        /// Set by the TLS option handler and cleared by the server loop when it stops and drops all
        /// listeners.
        /// </summary>
        public bool ReCreateParaControlServer = false;

        /// <summary>
        /// Set on app closing and by DestroyPC6TCPListeners, and cleared by
        /// CreateParaControlServer. The loop checks it at the top of each pass, before opening a
        /// listener, and after an accept that returned nothing.
        /// </summary>
        private bool AbortTCPListener = false;

        /// <summary>
        /// Stops every listener and destroys all registered links, serial ones included, because
        /// DestroyAll clears the whole registry. The abort flag is set first, so a server loop
        /// waiting in its delay exits at its next check. Exceptions are swallowed, so the listener
        /// map may stay filled if DestroyAll is never reached.
        /// </summary>
        public void DestroyPC6TCPListeners()
        {
            try
            {
                this.AbortTCPListener = true;
                foreach (TcpListener item in PC6TCPListeners.Values)
                {
                    if (item != null) item.Stop();
                }
                this.DestroyAll();
                PC6TCPListeners.Clear();
            }
            catch (Exception)
            {
            }
        }

        //rolling ids
        private int PC6ids = 0;
        /// <summary>
        /// Records whether the latest accept attempt ran with the certificate installed; the option
        /// handler compares it to decide on re-creating listeners.
        /// </summary>
        private bool TLSisUsed = false;

        /// <summary>
        /// Creates the TCP-Server to accept connection for external Remote interfaces.
        /// It opens a task listening on port 10005 (10015 with TLS) on all local IPs.
        /// </summary>
        public void CreateParaControlServer()
        {
            // Clearing the abort flag lets a server stopped by DestroyPC6TCPListeners be started
            // again.
            AbortTCPListener = false;

            Task.Run(async () =>
            {
                try
                {
                    while (!AbortTCPListener)
                    {
                        if (ReCreateParaControlServer)
                        {
                            ReCreateParaControlServer = false;
                            foreach (TcpListener item in PC6TCPListeners.Values)
                            {
                                item.Stop();
                            }
                            PC6TCPListeners.Clear();
                        }

                        ITransport transport = null;
                        List<string> toremove = new List<string>();
                        // Fresh list of local addresses each pass, so adapters that appear or
                        // vanish are picked up within one delay period.
                        List<IPAddress> ips = CommunicationCommon.GetLocalIP().Keys.ToList();
                        //delete closed listeners
                        foreach (string listener in PC6TCPListeners.Keys)
                        {
                            bool found = false;
                            foreach (IPAddress ip in ips)
                            {
                                if (listener == ip.ToString())
                                {
                                    found = true;
                                    break;
                                }
                            }
                            // A listener whose address is gone is stopped before its key is
                            // dropped.
                            if (!found)
                            {//alte tcp-> aufräumen
                                PC6TCPListeners[listener].Stop();
                                toremove.Add(listener);
                            }
                        }
                        foreach (var rem in toremove)
                        {
                            PC6TCPListeners.Remove(rem);
                        }

                        bool anyIsBlocked = false;

                        foreach (var ip in ips)
                        {
                            // Only the IPv4 loopback text is excluded. An address whose listener
                            // failed to open is not stored, so opening is retried on the next
                            // pass.
                            if (ip.ToString() != "127.0.0.1" && !PC6TCPListeners.ContainsKey(ip.ToString()))
                            {
                                try
                                {
                                    if (AbortTCPListener)
                                    {
                                        return;
                                    }
                                    // The TLS option decides the port at creation time; existing
                                    // listeners keep their port until ReCreateParaControlServer
                                    // drops them.
                                    TcpListener listen = new TcpListener(ip, OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_Remote_TLS_505) ? 10015 : 10005);
                                    listen.Start();
                                    PC6TCPListeners.Add(ip.ToString(), listen);
                                    
                                } catch (Exception) {
                                    anyIsBlocked = true;
                                    continue;
                                }
                            }
                            //then listen for connections
                            toremove.Clear();
                            foreach (string ipaddr in PC6TCPListeners.Keys)
                            {
                                var listener = PC6TCPListeners[ipaddr];
                                try
                                {
                                    // The option is read again for every accept; with TLS on, the
                                    // server and root certificates are installed before accepting.
                                    if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_Remote_TLS_505))
                                    {
                                       XDOP.Transport.TCPServerTransport.SetCertificate(Security.Instance.serverCert, Security.Instance.rootCert);
                                       TLSisUsed = true;
                                    }
                                    else
                                    {
                                       TLSisUsed = false;
                                    }
                                    // A null result means no connection came in on this listener
                                    // during the attempt; an exception stops the listener and
                                    // drops it, and it is reopened on a later pass if its address
                                    // is still local.
                                    transport = XDOP.Transport.TCPServerTransport.StartAcceptNewConnection(listener, 1000);
                                }
                                catch (Exception)
                                {
                                    anyIsBlocked = true;
                                    try
                                    {
                                        listener.Stop();
                                    }
                                    catch (Exception) { }
                                   
                                    toremove.Add(ipaddr);
                                    continue;
                                }
                                if (transport != null)
                                {
                                    // Accepted links are keyed by their Id as a string, not by
                                    // address, so several clients on one listener get separate
                                    // entries.
                                    Protocols.coscomv4_Service_DeviceImplementation MyMCU6Interface1 = new Protocols.coscomv4_Service_DeviceImplementation(transport);
                                    MyMCU6Interface1.StatusChanged += new EventHandler<ControlStatusChangedEventArgs>(this.MyMCU6Interface_StatusChanged);
                                    lock (this.MyMCU6Interfaces)
                                    {
                                        this.MyMCU6Interfaces.Add(MyMCU6Interface1.Id.ToString(), MyMCU6Interface1);
                                    }
                                    // This handler has no await, so it runs synchronously. If the
                                    // id held control, the failsafe fires before the id leaves
                                    // ActiveIds, and the link then leaves the registry; all errors
                                    // are swallowed.
                                    transport.TransportClosed += async (sener, e) =>
                                    {
                                        try
                                        {
                                            lock (this.ActiveIds)
                                            {
                                                if (this.ActiveIds.ContainsKey(MyMCU6Interface1.Id))
                                                {
                                                    lock (this.MyMCU6Interfaces)
                                                    {
                                                        if (this.MyMCU6Interfaces.ContainsKey(MyMCU6Interface1.Id.ToString()))
                                                        {
                                                            this.MyMCU6Interfaces[MyMCU6Interface1.Id.ToString()].FireFailsafeDueClosingConnection();
                                                        }
                                                    }
                                                    this.ActiveIds.Remove(MyMCU6Interface1.Id);
                                                }
                                            }
                                            lock (this.MyMCU6Interfaces)
                                            {
                                                if (this.MyMCU6Interfaces.ContainsKey(MyMCU6Interface1.Id.ToString()))
                                                {
                                                    this.MyMCU6Interfaces.Remove(MyMCU6Interface1.Id.ToString());
                                                }
                                            }
                                        }
                                        catch (Exception) { }
                                    };
                                    // Started only after the status and close handlers and the
                                    // registry entry are in place, so a close raised during start
                                    // finds the entry to remove.
                                    MyMCU6Interface1.StartInterface(new ProtocolOptions());

                                    ConsoleLogWriter.WriteLine("!!!!!!  external para control connection at "+ipaddr+" started  !!!!!!!");
                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External para control connection started!");
                                    if (this.ExternalProtocolCreated != null)
                                    {
                                        this.ExternalProtocolCreated.Invoke(this, new ExternalProtocolCreatedEventArgs(MyMCU6Interface1));
                                    }
                                }
                                else if (AbortTCPListener)
                                {
                                    return;
                                }
                            }
                            foreach (string rem in toremove)
                            {
                                PC6TCPListeners.Remove(rem);
                            }
                        }
                        // A longer 5 s pause follows any failure or the absence of listeners, to
                        // limit retries against blocked ports.
                        if (anyIsBlocked || PC6TCPListeners.Count == 0)
                        {
                            await Task.Delay(5000);
                        }
                        else
                        {
                            await Task.Delay(2000);
                        }
                    }

                }
                catch (Exception e)
                {
                    // After an unexpected exception the loop is logged and restarted through
                    // CreateParaControlServer after 5 s, unless aborted meanwhile; the failed task
                    // then ends, so only one loop keeps running.
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "EXCEPTION: " + e.Message + e.StackTrace);
                    if (!AbortTCPListener)
                    {
                        await Task.Delay(5000);
                        if (!AbortTCPListener)
                        {
                            CreateParaControlServer();
                        }
                    }
                } });
        }

        /// <summary>
        /// Creates and registers a serial or internal coscom v4 link under the port name and
        /// returns it without starting it; callers run StartInterface. For a port already
        /// registered, IsLegalized is reset to false and the existing link is returned. An
        /// exception gives null.
        /// </summary>
        public Protocols.coscomv4_Service_DeviceImplementation CreateMCU6Interface(string comport)
        {
            XDOP.Transport.ITransport innerTransport;
            try
            {
                // The key check runs before any lock is taken.
                if (!this.MyMCU6Interfaces.ContainsKey(comport))
                {
                    if (comport == InternalX900)
                    {
                        innerTransport = new Protocols.RS232InternalTransport();
                    }
                    else {
                        innerTransport = new XDOP.Transport.SerialTransport(new SerialTransportParameter(comport, BaudRate));
                    }
                    Protocols.coscomv4_Service_DeviceImplementation MyMCU6Interface1 = new Protocols.coscomv4_Service_DeviceImplementation(innerTransport);
                    MyMCU6Interface1.StatusChanged += new EventHandler<ControlStatusChangedEventArgs>(this.MyMCU6Interface_StatusChanged);

                    // The close handler fires the failsafe if the link's Id held control, removes
                    // the Id, and then removes the entry by port name, unlike TCP links, which are
                    // removed by id string.
                    innerTransport.TransportClosed += (sener, e) =>
                    {
                        try {
                        lock (this.ActiveIds)
                        {
                            if (this.ActiveIds.ContainsKey(MyMCU6Interface1.Id))
                            {
                                lock (this.MyMCU6Interfaces)
                                {
                                    if (this.MyMCU6Interfaces.ContainsKey(MyMCU6Interface1.Id.ToString()))
                                    {
                                        this.MyMCU6Interfaces[MyMCU6Interface1.Id.ToString()].FireFailsafeDueClosingConnection();
                                    }
                                }
                                this.ActiveIds.Remove(MyMCU6Interface1.Id);
                            }
                        }
                        lock (this.MyMCU6Interfaces)
                        {
                            this.MyMCU6Interfaces.Remove(comport);
                        }
                        } catch (Exception) { }
                    };
                    lock (this.MyMCU6Interfaces)
                    {
                        this.MyMCU6Interfaces.Add(comport, MyMCU6Interface1);
                    }
                    if (this.ExternalProtocolCreated != null)
                    {
                        this.ExternalProtocolCreated.Invoke(this, new ExternalProtocolCreatedEventArgs(MyMCU6Interface1));
                    }
                }
                else
                {
                    // Re-using a registered link resets its IsLegalized.
                    this.MyMCU6Interfaces[comport].IsLegalized = false;
                }
            }
            catch (Exception)
            {
                
                return null;
            }

            // Reached after both branches; the lookup returns the link just added or the one
            // already present.
            return this.MyMCU6Interfaces[comport];
        }

        /// <summary>
        /// Tears down every registered link. With ActiveIds and then MyMCU6Interfaces locked, each
        /// link whose Id holds control gets its failsafe fired and its Id removed. All links are
        /// collected, the registry is cleared and ControlStateChanged fires, still under both
        /// locks. The inner re-locks are re-entries by the same thread and do not block. Disposal
        /// follows after the locks are released.
        /// </summary>
        public void DestroyAll()
        {
            try
            {
                List<Protocols.coscomv4_Service_DeviceImplementation> toDispose = new List<Protocols.coscomv4_Service_DeviceImplementation>();
                lock (this.ActiveIds)
                lock (this.MyMCU6Interfaces)
                {
                    // Snapshot of the keys, so the registry can change without breaking this loop.
                    foreach (string comport in this.MyMCU6Interfaces.Keys.ToArray())
                    {
                        if (this.MyMCU6Interfaces.ContainsKey(comport))
                        {
                            int id = MyMCU6Interfaces[comport].Id;
                            lock (ActiveIds)
                            {
                                if (this.ActiveIds.ContainsKey(id))
                                {
                                    lock (this.MyMCU6Interfaces)
                                    {
                                        if (this.MyMCU6Interfaces.ContainsKey(comport))
                                        {
                                            MyMCU6Interfaces[comport].FireFailsafeDueClosingConnection();
                                        }
                                    }
                                    ActiveIds.Remove(id);
                                }
                            }
                            if (this.MyMCU6Interfaces.ContainsKey(comport))
                            {
                                toDispose.Add(this.MyMCU6Interfaces[comport]);
                            }
                        }
                    }
                    this.MyMCU6Interfaces.Clear();
                    if (this.ControlStateChanged != null)
                    {
                        this.ControlStateChanged.Invoke(this, new EventArgs());
                    }
                }
                // Disposal happens after the registry is already empty; an exception anywhere is
                // swallowed and skips the remaining disposals.
                foreach (var item in toDispose)
                {
                    item.Dispose();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Tears down one link by key: fires the failsafe and removes its Id if it held control,
        /// disposes the link and removes the entry. If anything throws, the catch still removes the
        /// entry, so the key is gone afterwards.
        /// </summary>
        public void DestroyMCU6Interface(string comport)
        {
            try
            {
                lock (this.MyMCU6Interfaces)
                {
                    if (this.MyMCU6Interfaces.ContainsKey(comport))
                    {
                        lock (ActiveIds)
                        {
                            if (this.ActiveIds.ContainsKey(MyMCU6Interfaces[comport].Id))
                            {
                                lock (this.MyMCU6Interfaces)
                                {
                                    if (this.MyMCU6Interfaces.ContainsKey(comport))
                                    {
                                        MyMCU6Interfaces[comport].FireFailsafeDueClosingConnection();
                                    }
                                }
                                ActiveIds.Remove(MyMCU6Interfaces[comport].Id);
                            }
                        }
                        MyMCU6Interfaces[comport].Dispose();
                        this.MyMCU6Interfaces.Remove(comport);
                    }
                }
            }
            catch (Exception)
            {
                lock (this.MyMCU6Interfaces)
                {
                    if (this.MyMCU6Interfaces.ContainsKey(comport))
                    {
                        this.MyMCU6Interfaces.Remove(comport);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a RemoteKeyboardImplementation on a serial transport at BaudRate. It is neither
        /// registered nor started here, and a failure gives null.
        /// </summary>
        public Protocols.RemoteKeyboardImplementation CreateRemoteInterface(string comport)
        {
            try
            {
                return new Protocols.RemoteKeyboardImplementation(new SerialTransport(new SerialTransportParameter(comport, BaudRate)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Fires without data whenever control states or the link registry change.
        /// </summary>
        public event EventHandler ControlStateChanged;
        /// <summary>
        /// Carries the state and id for one link; it is also re-raised with each link's own
        /// StatusChanged args.
        /// </summary>
        public event EventHandler<ControlStatusChangedEventArgs> ExternalControlsAllowedStateChanged;

        /// <summary>
        /// Returns true if the RS232 interface is initialized
        /// </summary>
        public bool RS232InitDone = false;

        /// <summary>
        /// Fires together with RS232InitDone being set, once for each Load; when interfaces are
        /// started it fires on the background start thread, not the caller's thread.
        /// </summary>
        public event EventHandler LoadRS232Done;

        /// <summary>
        /// Creation is guarded by LockMe. Getting the instance does not run Init; that needs
        /// InitInstance.
        /// </summary>
        public static ProtocolManagement Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new ProtocolManagement();
                    }
                }
                return TheInstance;
            }
        }

        /// <summary>
        /// Makes sure Init runs only once, checked and set under LockMe.
        /// </summary>
        private bool Initialized = false;
        /// <summary>
        /// Does nothing unless Instance has already been read, because it never creates the object.
        /// Init runs while LockMe is held, and Load's call to Instance re-enters the same lock on
        /// the same thread without blocking.
        /// </summary>
        public static void InitInstance()
        {
            lock (LockMe)
            {
                if (TheInstance != null && TheInstance.Initialized == false)
                {
                    TheInstance.Initialized = true;
                    TheInstance.Init();
                }
            }
        }
        
    }
}
