/*
 * Wraps one HPC-NRFBLE device and exposes its services as typed wrapper objects, held in a
 * dictionary keyed by each wrapper's ServiceId. The transport overload of Connect takes the first
 * matching device from DeviceFinder and wraps every service whose id ends with a known name. The
 * IDevice overload wraps services by exact id and then requires every known id to be present.
 * Callers reach services through the string indexer or the Services snapshot. Disconnect disposes
 * the device and empties the map so a later Connect starts clean.
 */
namespace XDOP.schemas_galdevia_org.device {
    
    /// <summary>
    /// Declares no members of its own; it gives this device type a distinct interface on top of
    /// IDeviceObject.
    /// </summary>
    public interface IDHPC_NRFBLE_1 : CodeGenerator.IDeviceObject {
    }
    
    public class HPC_NRFBLE_1 : IDHPC_NRFBLE_1 , CodeGenerator.IDeviceObject 
{
        
        /// <summary>
        /// Filled by either Connect overload and cleared only by Disconnect. A second Connect
        /// without Disconnect calls Add with keys already present, which throws ArgumentException.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, CodeGenerator.IServiceObjectBLE> MyServiceObjects = new System.Collections.Generic.Dictionary<string, CodeGenerator.IServiceObjectBLE>();
        
        /// <summary>
        /// Set by both Connect overloads and reset to null only by Disconnect. Most members test it
        /// for null to decide whether a device is attached.
        /// </summary>
        private XDOP.Level2.IDevice MyXDOPDevice;
        
        /// <summary>
        /// Backs LazyLoading; the setter accepts changes only while no device is attached.
        /// </summary>
        private bool MyLazyLoading;
        
        private bool MyAcceptNewerVersions;
        
        private bool MyAcceptOlderVersions;
        
        /// <summary>
        /// Returns null rather than throwing when no device is attached, unlike ConnectionStatus
        /// and DeviceType.
        /// </summary>
        public XDOP.Transport.ITransport GetTransportObject() {
            if ((MyXDOPDevice != null)) {
                return MyXDOPDevice.GetTransportObject;
            }
            return null;
        }
        
        /// <summary>
        /// Throws a plain Exception when unconnected, not the NullReferenceException that
        /// LoadDevice and DeviceLoaded use.
        /// </summary>
        public XDOP.Core.ConnectionStatus ConnectionStatus {
            get {
                 if ((MyXDOPDevice == null)) {
                     throw new System.Exception("You must first connect to the device");
                 }
                 return MyXDOPDevice.CurrentConnectionStatus;
            }
        }
        
        /// <summary>
        /// Returns null when unconnected instead of throwing.
        /// </summary>
        public XDOP.Level2.IDevice XDOPDevice {
            get {
                return MyXDOPDevice;
            }
        }
        
        /// <summary>
        /// Tries the exact key first. This succeeds whenever the caller passes the ServiceId a
        /// wrapper was stored under.
        /// </summary>
        public CodeGenerator.IServiceObjectBLE this[string serviceId] {
            get {
                 if (MyServiceObjects.ContainsKey(serviceId)) {
                     return MyServiceObjects[serviceId];
                 }
                 // When the exact key misses, the tails starting at "serviceId:" are compared on
                 // both sides. For "urn:a:serviceId:Scan" the tail is "serviceId:Scan", which
                 // matches a stored "urn:b:serviceId:Scan" even though the prefixes differ. The
                 // first match in dictionary enumeration order wins.
                 int i = serviceId.IndexOf("serviceId:");
                 
                 // An id without the marker cannot be shortened, so it fails at once with the same
                 // not-found message used below.
                 if ((i == -1)) {
                     
 	                 throw new XDOP.Core.Exception.XDOPException((("service \'" 
 	                                 + (serviceId + "\' not found"))));
                 }
                 
                 string shortServiceId = serviceId.Substring(i);
                 
                 foreach (var srv in MyServiceObjects.Values) {
                     int srvIndex = srv.ServiceId.IndexOf("serviceId:");
                     if (((srvIndex != -1) && srv.ServiceId.Substring(srvIndex).Equals(shortServiceId))) {
                         return srv;
                     }
                 }
                 // Reached when the marker exists but no stored wrapper has the same tail, which
                 // includes every lookup before Connect.
                 throw new XDOP.Core.Exception.XDOPException((("service \'" 
 	                                 + (serviceId + "\' not found"))));
            }
        }
        
        /// <summary>
        /// Copies the current wrappers into a new list and wraps it read-only. The result cannot be
        /// changed and does not follow later Connect or Disconnect calls.
        /// </summary>
        public System.Collections.Generic.ICollection<CodeGenerator.IServiceObjectBLE> Services {
            get {
                 System.Collections.Generic.IList<CodeGenerator.IServiceObjectBLE> list = new System.Collections.Generic.List<CodeGenerator.IServiceObjectBLE>();
                 foreach(var serviceObject in MyServiceObjects.Values) {
                     list.Add(serviceObject);
                 }
                 return new System.Collections.ObjectModel.ReadOnlyCollection<CodeGenerator.IServiceObjectBLE>(list);
            }
        }
        
        /// <summary>
        /// Delegates to the attached device; the check replaces a bare NullReferenceException with
        /// a connect-first message.
        /// </summary>
        public void LoadDevice() {
            if ((MyXDOPDevice == null)) {
                throw new System.NullReferenceException("You must first connect to a device!");
            }
            MyXDOPDevice.LoadDevice();
        }
        
        public bool DeviceLoaded {
            get {
                if ((MyXDOPDevice == null)) {
                    throw new System.NullReferenceException("You must first connect to a device!");
                }
                return MyXDOPDevice.DeviceLoaded;
            }
        }
        
        /// <summary>
        /// Fixed URN, the same one Connect searches for. The instance DeviceType returns whatever
        /// type the attached device reports.
        /// </summary>
        public static string ClassDeviceType {
            get {
                return "urn:schemas-galdevia-org:device:HPC-NRFBLE:1";
            }
        }
        
        public string DeviceType {
            get {
                 if ((MyXDOPDevice == null)) {
                     throw new System.Exception("You must first connect to the device");
                 }
                 return MyXDOPDevice.Type;
            }
        }
        
        /// <summary>
        /// Creates an unconnected wrapper; one of the Connect overloads must run before any member
        /// that needs the device.
        /// </summary>
        public HPC_NRFBLE_1() {
            this.init();
        }
        
        /// <summary>
        /// There is no null check here, so calling this before Connect dereferences a null device
        /// and throws NullReferenceException.
        /// </summary>
        public XDOP.Core.ProtocolOptions GetProtocolParameter() {
            return MyXDOPDevice.GetProtocolParameter;
        }
        
        /// <summary>
        /// Searches only through the one given transport, wrapped in a single-element list, for
        /// devices of this type.
        /// </summary>
        public void Connect(XDOP.Transport.ITransport transportObject, XDOP.Core.ProtocolOptions protocolParameter) {
            XDOP.Level2.DeviceFinder finder = XDOP.Level2.DeviceFinder.GetInstance;
            
            System.Collections.Generic.IEnumerator<XDOP.Level2.IDevice> devices = finder.FindByType(new System.Uri("urn:schemas-galdevia-org:device:HPC-NRFBLE:1"), new System.Collections.Generic.List<XDOP.Transport.ITransport>() {transportObject}, protocolParameter).GetEnumerator();
            // MoveNext must succeed before Current is valid. False means the finder yielded
            // nothing, which throws "No device found".
            if (!devices.MoveNext()) {
                throw new System.Exception("No device found");
            }
            
            // The device is stored before its services are wrapped. An exception in the loop below
            // leaves it set and keeps the wrappers already added; Disconnect resets both.
            MyXDOPDevice = devices.Current;
            if ((MyXDOPDevice == null)) {
                string devIds = "";
                throw new System.Exception("No device found: " + (devIds + ""));
            }
            
            // Services are matched by the end of their Id, so prefixed ids such as
            // "...:serviceId:Scan" are accepted. No name in this list is a suffix of another, so
            // at most one branch matches an Id, and a service matching none is skipped. Each
            // branch first needs a colon in ServiceTypeIdentifier, then splits it at the last one.
            // For example "urn:schemas-galdevia-org:service:Scan:1" becomes
            // "urn:schemas-galdevia-org:service:Scan" and "1".
            foreach (XDOP.Level2.IService XDOPService in MyXDOPDevice.Services) {
                CodeGenerator.IServiceObjectBLE service = null;
                if (XDOPService.Id.EndsWith("FirmwareUpdate")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.FirmwareUpdateNRF(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("Scan")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.Scan(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("Connection")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.Connection(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("DeviceInformationCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.DeviceInformationCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("HeartrateCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.HeartrateCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("BatteryCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.BatteryCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("HealthThermometerCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.HealthThermometerCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("BloodPressureCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.BloodPressureCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("GlucoseCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.GlucoseCentral(XDOPService);
                    }
                }
                
                // "ContinuousGlucoseMonitoringCentral" does not end with "GlucoseCentral", so the
                // GlucoseCentral branch above never takes this service.
                if (XDOPService.Id.EndsWith("ContinuousGlucoseMonitoringCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.ContinuousGlucoseMonitoringCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("PulseOximeterCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.PulseOximeterCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("HidCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.HidCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("RunningSpeedCadenceCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.RunningSpeedCadenceCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("CyclingSpeedCadenceCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.CyclingSpeedCadenceCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("CyclingPowerCentral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.CyclingPowerCentral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("AdvertisementManager")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        // The AdvertisementManager constructor re-checks the full type URN and
                        // needs a version of at least 1. An Id ending in this name with a
                        // different type makes Connect throw XDOPException.
                        service = new XDOP.schemas_galdevia_org.service.AdvertisementManager(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("DeviceInformationPeripheral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.DeviceInformationPeripheral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("HeartratePeripheral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.HeartratePeripheral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("RunningSpeedCadencePeripheral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.RunningSpeedCadencePeripheral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("CyclingSpeedCadencePeripheral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.CyclingSpeedCadencePeripheral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("FitnessMachinePeripheral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.FitnessMachinePeripheral(XDOPService);
                    }
                }
                
                if (XDOPService.Id.EndsWith("CyclingPowerPeripheral")) {
                    int index = XDOPService.ServiceTypeIdentifier.LastIndexOf(":");
                    if ((index < 0)) {
                        throw new System.Exception("service type string is incorrect");
                    }
                    string serviceName = XDOPService.ServiceTypeIdentifier.Substring(0, index);
                    string majorVersion = XDOPService.ServiceTypeIdentifier.Substring((index + 1));
                    if ((service == null)) {
                        service = new XDOP.schemas_galdevia_org.service.CyclingPowerPeripheral(XDOPService);
                    }
                }
                
                // The key is the wrapper's ServiceId, not the loop variable. Two wrappers
                // reporting the same ServiceId make Add throw ArgumentException.
                if (service != null) {
                    MyServiceObjects.Add(service.ServiceId, service);
                }
            }
        }
        
        /// <summary>
        /// Disposes and drops the device and empties the service map, returning to the unconnected
        /// state. After this, LazyLoading can be set again and a new Connect starts with no stale
        /// entries.
        /// </summary>
        public void Disconnect() {
            if ((MyXDOPDevice != null)) {
                MyXDOPDevice.Dispose();
            }
            MyXDOPDevice = null;
            MyServiceObjects.Clear();
        }
        
        /// <summary>
        /// Rejects changes once a device is attached, so set it before calling Connect.
        /// </summary>
        public bool LazyLoading {
            get {
                return MyLazyLoading;
            }
            set {
                if ((MyXDOPDevice != null)) {
                    throw new System.Exception("Lazy loading can only be set before connecting to a device");
                }
                MyLazyLoading = value;
            }
        }
        
        /// <summary>
        /// A plain stored flag with no connection check, so unlike LazyLoading it can change at any
        /// time.
        /// </summary>
        public bool AcceptNewerVersions {
            get {
                return MyAcceptNewerVersions;
            }
            set {
                MyAcceptNewerVersions = value;
            }
        }
        
        public bool AcceptOlderVersions {
            get {
                return MyAcceptOlderVersions;
            }
            set {
                MyAcceptOlderVersions = value;
            }
        }
        
        private void init() {
            
        }
        
        /// <summary>
        /// Attaches an already found device without searching. The device must be non-null, since
        /// its Services are read at once. Ids are compared for exact equality, so a prefixed id
        /// like "...:serviceId:Scan", accepted by the transport overload, is not wrapped here.
        /// </summary>
        public void Connect(XDOP.Level2.IDevice device) {
            MyXDOPDevice = device;
            foreach (XDOP.Level2.IService XDOPService in MyXDOPDevice.Services) {
                CodeGenerator.IServiceObjectBLE service = null;
                if ((XDOPService.Id == "FirmwareUpdate")) {
                    service = new XDOP.schemas_galdevia_org.service.FirmwareUpdateNRF(XDOPService);
                }
                if ((XDOPService.Id == "Scan")) {
                    service = new XDOP.schemas_galdevia_org.service.Scan(XDOPService);
                }
                if ((XDOPService.Id == "Connection")) {
                    service = new XDOP.schemas_galdevia_org.service.Connection(XDOPService);
                }
                if ((XDOPService.Id == "DeviceInformationCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.DeviceInformationCentral(XDOPService);
                }
                if ((XDOPService.Id == "HeartrateCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.HeartrateCentral(XDOPService);
                }
                if ((XDOPService.Id == "BatteryCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.BatteryCentral(XDOPService);
                }
                if ((XDOPService.Id == "HealthThermometerCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.HealthThermometerCentral(XDOPService);
                }
                if ((XDOPService.Id == "BloodPressureCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.BloodPressureCentral(XDOPService);
                }
                if ((XDOPService.Id == "GlucoseCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.GlucoseCentral(XDOPService);
                }
                if ((XDOPService.Id == "ContinuousGlucoseMonitoringCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.ContinuousGlucoseMonitoringCentral(XDOPService);
                }
                if ((XDOPService.Id == "PulseOximeterCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.PulseOximeterCentral(XDOPService);
                }
                if ((XDOPService.Id == "HidCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.HidCentral(XDOPService);
                }
                if ((XDOPService.Id == "RunningSpeedCadenceCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.RunningSpeedCadenceCentral(XDOPService);
                }
                if ((XDOPService.Id == "CyclingSpeedCadenceCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.CyclingSpeedCadenceCentral(XDOPService);
                }
                if ((XDOPService.Id == "CyclingPowerCentral")) {
                    service = new XDOP.schemas_galdevia_org.service.CyclingPowerCentral(XDOPService);
                }
                if ((XDOPService.Id == "AdvertisementManager")) {
                    service = new XDOP.schemas_galdevia_org.service.AdvertisementManager(XDOPService);
                }
                if ((XDOPService.Id == "DeviceInformationPeripheral")) {
                    service = new XDOP.schemas_galdevia_org.service.DeviceInformationPeripheral(XDOPService);
                }
                if ((XDOPService.Id == "HeartratePeripheral")) {
                    service = new XDOP.schemas_galdevia_org.service.HeartratePeripheral(XDOPService);
                }
                if ((XDOPService.Id == "RunningSpeedCadencePeripheral")) {
                    service = new XDOP.schemas_galdevia_org.service.RunningSpeedCadencePeripheral(XDOPService);
                }
                if ((XDOPService.Id == "CyclingSpeedCadencePeripheral")) {
                    service = new XDOP.schemas_galdevia_org.service.CyclingSpeedCadencePeripheral(XDOPService);
                }
                if ((XDOPService.Id == "FitnessMachinePeripheral")) {
                    service = new XDOP.schemas_galdevia_org.service.FitnessMachinePeripheral(XDOPService);
                }
                if ((XDOPService.Id == "CyclingPowerPeripheral")) {
                    service = new XDOP.schemas_galdevia_org.service.CyclingPowerPeripheral(XDOPService);
                }
                
                // The presence checks below look up the plain names. They pass only when each
                // wrapper's ServiceId equals its service's Id, as AdvertisementManager's does by
                // returning the service's Id directly.
                if (service != null) {
                    MyServiceObjects.Add(service.ServiceId, service);
                }
            }
            // Every known id must now be present. The checks run in this fixed order, and the
            // first missing id throws with the device URN and that id in the message. The device
            // and the wrappers already added stay in place after such a throw, so call Disconnect
            // before trying again.
            if ((MyServiceObjects.ContainsKey("FirmwareUpdate") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("FirmwareUpdate" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("Scan") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("Scan" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("Connection") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("Connection" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("DeviceInformationCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("DeviceInformationCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("HeartrateCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("HeartrateCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("BatteryCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("BatteryCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("HealthThermometerCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("HealthThermometerCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("BloodPressureCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("BloodPressureCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("GlucoseCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("GlucoseCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("ContinuousGlucoseMonitoringCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("ContinuousGlucoseMonitoringCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("PulseOximeterCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("PulseOximeterCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("HidCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("HidCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("RunningSpeedCadenceCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("RunningSpeedCadenceCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("CyclingSpeedCadenceCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("CyclingSpeedCadenceCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("CyclingPowerCentral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("CyclingPowerCentral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("AdvertisementManager") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("AdvertisementManager" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("DeviceInformationPeripheral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("DeviceInformationPeripheral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("HeartratePeripheral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("HeartratePeripheral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("RunningSpeedCadencePeripheral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("RunningSpeedCadencePeripheral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("CyclingSpeedCadencePeripheral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("CyclingSpeedCadencePeripheral" + "\'")))))));
            }
            if ((MyServiceObjects.ContainsKey("FitnessMachinePeripheral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("FitnessMachinePeripheral" + "\'")))))));
            }
            // This is the last required id; reaching the end of the method means the map holds
            // every name checked above.
            if ((MyServiceObjects.ContainsKey("CyclingPowerPeripheral") == false)) {
                throw new System.Exception((("service id not found: device: \'" 
                                + ("urn:schemas-galdevia-org:device:HPC-NRFBLE:1" + (("\' service: \'" 
                                + ("CyclingPowerPeripheral" + "\'")))))));
            }

        }
        
        /// <summary>
        /// Disposes the device but keeps the reference and the service wrappers, unlike Disconnect.
        /// Members that test for a null device still treat it as attached.
        /// </summary>
        public void DisposeDevice() {
            if ((MyXDOPDevice != null)) {
                MyXDOPDevice.Dispose();
            }
        }
    }
}
