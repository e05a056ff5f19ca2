/*
 * Wraps one discovered level-2 device as a typed device object, exposing its description fields
 * and a map of typed service wrappers keyed by service id. Either Connect overload first sets the
 * wrapped device, then walks its services and builds a control or setup wrapper for each
 * recognised id; the overload taking a device instance also insists that both services exist. Most
 * description properties forward to the wrapped device and therefore need a prior Connect.
 * Disconnect disposes the device and empties the service map so that a later Connect starts from
 * scratch, while the version flags are read during the transport-based Connect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using XDOP;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Level2;
using XDOP.Transport;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using XDOP.schemas_syneza_de.service;

namespace XDOP.schemas_syneza_de.device {
    /// <summary>
    /// Device contract extended with a snapshot list of typed services and an id-based service
    /// lookup.
    /// </summary>
    public interface IDE1 : CodeGenerator.IDevice {
        ICollection<HBS_E1.IServiceObject> Services { get; }
        HBS_E1.IServiceObject this[string serviceId] { get; }  
    }
        
    /// <summary>
    /// The wrapped device field is null before Connect and again after Disconnect; members that
    /// guard against that state throw, and the unguarded ones fail on the null reference.
    /// </summary>
    public class E1 : IDE1, CodeGenerator.IDeviceObject {

        //XDOP device
        private Level2.IDevice MyXDOPDevice = null;

        /// <summary>
        /// Returns null instead of throwing when no device is held, unlike ConnectionStatus and
        /// DeviceType.
        /// </summary>
        public XDOP.Transport.ITransport GetTransportObject() {
            if (this.MyXDOPDevice != null) return this.MyXDOPDevice.GetTransportObject;
            return null;
        }
        
        public XDOP.Core.ConnectionStatus ConnectionStatus {
            get {
                if (MyXDOPDevice == null) throw new Exception("You must first connect to the device");
                return MyXDOPDevice.CurrentConnectionStatus;
            }
        }
        
        public Level2.IDevice XDOPDevice { 
            get {
                return MyXDOPDevice; 
            }
        }

        //description
        
        public string Manufacturer { 
            // There is no connection check here or in the other plain description getters, so
            // reading them before Connect throws a NullReferenceException.
            get {
                return MyXDOPDevice.Manufacturer; 
            }
        }

        
        public string ManufacturerURL { 
            get {
                return MyXDOPDevice.ManufacturerURL; 
            }
        }

        
        public string ModelName { 
            get {
                return MyXDOPDevice.ModelName; 
            }
        }

		#region Services and Service Objects

        //service objects
		private Dictionary<string, HBS_E1.IServiceObject> MyServiceObjects = new Dictionary<string, HBS_E1.IServiceObject>();

		/// <summary>
		/// Tries the exact id first, then falls back to matching the tail that starts at
		/// "serviceId:". For example, the request "urn:a:serviceId:HBSSetup" yields the tail
		/// "serviceId:HBSSetup", which matches a stored id "urn:b:serviceId:HBSSetup" even though
		/// the prefixes differ.
		/// </summary>
		public HBS_E1.IServiceObject this[string serviceId] {
            get {
                if (MyServiceObjects.ContainsKey(serviceId)) return MyServiceObjects[serviceId];
                // second try after removing prefix
                int i = serviceId.IndexOf("serviceId:");
                // An id without the marker can only match exactly, so it fails here straight away.
                if (i == -1) throw new XDOPException("service '" + serviceId + "' not found");
                // Substring(i) keeps the marker itself, so whole "serviceId:Name" tails are
                // compared, and the first stored service in dictionary order that matches wins.
                string t = serviceId.Substring(i);
                foreach(HBS_E1.IServiceObject service in MyServiceObjects.Values) {
                    int j = service.ServiceId.IndexOf("serviceId:");
                    if (j != -1) {
                        if (service.ServiceId.Substring(j).Equals(t)) {
                            return service;
                        }
                    }
                }
                throw new XDOPException("service '" + serviceId + "' not found");
            }
		}
		
		/// <summary>
		/// Copies the current values into a new list before wrapping it, so the returned collection
		/// is a snapshot that later Connect or Disconnect calls do not change.
		/// </summary>
		public ICollection<HBS_E1.IServiceObject> Services {
            get {
                IList<HBS_E1.IServiceObject> list = new List<HBS_E1.IServiceObject>();
				foreach(HBS_E1.IServiceObject service in MyServiceObjects.Values) {
                    list.Add(service);
				}
                return new System.Collections.ObjectModel.ReadOnlyCollection<HBS_E1.IServiceObject>(list);
            }
        }
        
        public void LoadDevice() {
            if (this.MyXDOPDevice == null) throw new NullReferenceException("You must first connect to a device!");
            this.MyXDOPDevice.LoadDevice();
        }
        
        public bool DeviceLoaded {
            get {
                if (this.MyXDOPDevice == null) throw new NullReferenceException("You must first connect to a device!");
                return this.MyXDOPDevice.DeviceLoaded;
            }
        }
        
        #endregion
        
        #region IDevice members
        
        /// <summary>
        /// This same type URN is passed literally to FindByType in the transport Connect and
        /// appears in the error texts of the device-instance overload.
        /// </summary>
        public static string ClassDeviceType {
            get {
                return "urn:schemas-syneza-de:device:HBS-E1:1";
            }
        }
        
        
        public string ModelURL {
            get {
                return MyXDOPDevice.ModelURL; 
            }
        }

        
        public string SerialNumber {
            get {
                return MyXDOPDevice.SerialNumber; 
            }
        }
        
        public string DeviceType {
            get {
                if (MyXDOPDevice == null) throw new Exception("You must first connect to the device");
                return MyXDOPDevice.Type;
            }
        }
        
        public XDOP.Core.ProtocolOptions GetProtocolParameter() {
            return MyXDOPDevice.GetProtocolParameter;
        }

        /// <summary>
        /// Discovers devices of this type over the single given transport, passing along the
        /// version flags, and keeps the first result. The service map is not cleared first, and
        /// Dictionary.Add throws on an id that is already present, so Disconnect must run before
        /// connecting again.
        /// </summary>
        public async Task Connect(XDOP.Transport.ITransport transportObject, XDOP.Core.ProtocolOptions protocolParameter, XDOP.Core.Description.ClientDescription clientDescription) {
            IDeviceFinder service = DeviceFinder.GetInstance;
            
            List<XDOP.Transport.ITransport> transports = new List<XDOP.Transport.ITransport>();
            transports.Add(transportObject);
            IDevices list = await service.FindByType(new Uri("urn:schemas-syneza-de:device:HBS-E1:1"), transports, AcceptNewerVersions, AcceptOlderVersions, protocolParameter);
            
            // Only the first device found is used; any further matches are ignored.
            var enumer = ((IEnumerable<Level2.IDevice>)list).GetEnumerator();
            if (!enumer.MoveNext()) throw new Exception("No device found");            
                MyXDOPDevice = enumer.Current;
            // This second check catches a null entry returned by the finder, as distinct from an
            // empty result.
            if (MyXDOPDevice == null) {
                String l = "";
                throw new Exception("No device found: " + l);
            }

            foreach (Level2.IService service_ in MyXDOPDevice.Services) {
                HBS_E1.IServiceObject serviceObject = null;

                
                if (service_.Id == "urn:schemas-syneza-de:serviceId:HBSControl") {
                
                    // Splits the type string at its last colon, for example "a:b:HBSControl:1"
                    // into "a:b:HBSControl" and "1". Here it only rejects strings with no colon at
                    // all; the wrapper constructor does the real type and version check.
                    int i = service_.ServiceTypeIdentifier.LastIndexOf(":");
                    if (i < 0) throw new Exception("service type string is incorrect");
                    string serviceType = service_.ServiceTypeIdentifier.Substring(0, i);
                    string serviceVersion = service_.ServiceTypeIdentifier.Substring(i + 1);
                    
                    if (serviceObject == null) serviceObject = new HBSControl(service_);
                    
                }
                
                if (service_.Id == "urn:schemas-syneza-de:serviceId:HBSSetup") {
                
                    int i = service_.ServiceTypeIdentifier.LastIndexOf(":");
                    if (i < 0) throw new Exception("service type string is incorrect");
                    string serviceType = service_.ServiceTypeIdentifier.Substring(0, i);
                    string serviceVersion = service_.ServiceTypeIdentifier.Substring(i + 1);
                    
                    if (serviceObject == null) serviceObject = new HBSSetup(service_);
                    
                }
                
                // Services whose id matches neither branch leave serviceObject null and are
                // skipped. The key is the wrapper's ServiceId, which is the service's own Id.
                if (serviceObject != null) MyServiceObjects.Add(serviceObject.ServiceId, serviceObject);
            }
        }
        
        /// <summary>
        /// Works when no device is held. It always resets the field and clears the map, which is
        /// what lets Connect run again.
        /// </summary>
        public void Disconnect() {
            if (this.MyXDOPDevice != null) this.MyXDOPDevice.Dispose();
            this.MyXDOPDevice = null;
            MyServiceObjects.Clear();
        }
        
        #endregion
        
        #region settings
        
        private bool MyLazyLoading = false;
        /// <summary>
        /// lazy loading connects to services on demand, when services are accessed.
        /// </summary>
        public bool LazyLoading {
            get { return MyLazyLoading; }
            set {
                // Can be set only while no device is held, that is, before Connect or after
                // Disconnect.
                if (MyXDOPDevice != null) throw new Exception("Lazy loading can only be set before connecting to a device");
                MyLazyLoading = value;
            }
        }
        
        /// <summary>
        /// Read only by the transport-based Connect when it calls FindByType; the device-instance
        /// overload does not look at it.
        /// </summary>
        private bool MyAcceptNewerVersions = false;
        public bool AcceptNewerVersions {
            get { return MyAcceptNewerVersions; }
            set { MyAcceptNewerVersions = value; }
        }
        
        private bool MyAcceptOlderVersions = false;
        public bool AcceptOlderVersions {
            get { return MyAcceptOlderVersions; }
            set { MyAcceptOlderVersions = value; }
        }
        
        #endregion settings

        private void init() {
        }
        
        public E1() {
            init();
        }

        /// <summary>
        /// Uses an already discovered device without any discovery step, then requires both the
        /// control and setup services to be present. If either is missing, the exception leaves the
        /// device and any wrappers already added in place, so Disconnect is needed before retrying.
        /// </summary>
        public async Task Connect(XDOP.Level2.IDevice @device) {

            MyXDOPDevice = @device;
            
            foreach (Level2.IService service_ in MyXDOPDevice.Services) {
                HBS_E1.IServiceObject serviceObject = null;

                
                // Unlike the other overload, this one does not pre-split the type string; a
                // malformed type is rejected by the wrapper constructor.
                if (service_.Id == "urn:schemas-syneza-de:serviceId:HBSControl") {
                    serviceObject =  new HBSControl(service_);
                }
                
                if (service_.Id == "urn:schemas-syneza-de:serviceId:HBSSetup") {
                    serviceObject =  new HBSSetup(service_);
                }
                
                if (serviceObject != null) MyServiceObjects.Add(serviceObject.ServiceId, serviceObject);
            }
            
            if (!MyServiceObjects.ContainsKey("urn:schemas-syneza-de:serviceId:HBSControl")) {
                throw new Exception("service id not found: device: 'urn:schemas-syneza-de:device:HBS-E1:1' service: 'urn:schemas-syneza-de:serviceId:HBSControl'");
            }
            if (!MyServiceObjects.ContainsKey("urn:schemas-syneza-de:serviceId:HBSSetup")) {
                throw new Exception("service id not found: device: 'urn:schemas-syneza-de:device:HBS-E1:1' service: 'urn:schemas-syneza-de:serviceId:HBSSetup'");
            }

        }

        /// <summary>
        /// Disposes the device but keeps the field and the service map, unlike Disconnect, so the
        /// wrappers still point at the disposed device.
        /// </summary>
        public void DisposeDevice() {
            if (this.MyXDOPDevice != null) this.MyXDOPDevice.Dispose();
        }
        
    }
}
