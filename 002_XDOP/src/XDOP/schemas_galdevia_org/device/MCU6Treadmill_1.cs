/*
 * Wraps one discovered XDOP treadmill device and keeps a map from service id to typed service
 * objects. The transport overload of Connect asks the device finder for the MCU6 type, falls back
 * to the MCU5 type, and keeps the first device returned. Each device service is then wrapped
 * according to the ending of its id, and the connection is rolled back unless a BasicControl
 * service was seen. The IDevice overload wraps a device the caller already has and requires four
 * exact service ids. Most other members pass through to the held device and throw while none is
 * connected. Disconnect disposes the device and empties the map under a lock on the instance.
 */
namespace XDOP.schemas_galdevia_org.device
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using jalveFen;
    using XDOP.Core.Description;
    using XDOP.Core.Exception;
    using XDOP.Level2;
    using XDOP.schemas_galdevia_org.service;
    using XDOP.Transport;

    /// <summary>
    /// Typed view of the MCU6 treadmill device object.
    /// </summary>
    public interface IDMCU6Treadmill_1 : CodeGenerator.IDeviceObjectV4
    {
    }

    public class MCU6Treadmill_1 : IDMCU6Treadmill_1, CodeGenerator.IDeviceObjectV4
    {
        // Dictionary service id to service objectde
        private Dictionary<String, CodeGenerator.IServiceObjectV4> MyServiceObjects = new Dictionary<string, CodeGenerator.IServiceObjectV4>();


        /// <summary>
        /// contains the referece to the XDOP device.
        /// </summary>
        private IDevice MyXDOPDevice;


        /// <summary>
        /// returns the referece to the XDOP device.
        /// </summary>
        public IDevice XDOPDevice
        {
            // Returns null before any Connect call and after Disconnect or a failed transport
            // Connect.
            get
            {
                return MyXDOPDevice;
            }
        }


        /// <summary>
        /// returns the service object for the given service id
        /// </summary>
        public CodeGenerator.IServiceObjectV4 this[string serviceId]

        {
            get
            {
                // An exact key match is tried first, so a full id such as
                // "urn:schemas-galdevia-org:serviceId:BasicControl" returns without scanning the
                // map.
                if (MyServiceObjects.ContainsKey(serviceId) == true)
                {
                    return (MyServiceObjects[serviceId]);
                }

                // if we have serviceid with version prefix and just a standard serviceid with no version check now that part

                int pos = serviceId.IndexOf("serviceId:");

                // Ids without the "serviceId:" marker can only match exactly, so reaching here
                // means the service is unknown.
                if(pos == -1)
                {
                    throw new XDOPException("service '" + serviceId + "' not found");
                }
                // Keeps the id from the marker onward. For example
                // "urn:x:v2:serviceId:BasicControl" becomes "serviceId:BasicControl".
                string serviceIdNoVersion = serviceId.Substring(pos);
                
                foreach(CodeGenerator.IServiceObjectV4 service in MyServiceObjects.Values)
                {
                    int newPos = service.ServiceId.IndexOf("serviceId:");
                    // Stored ids are cut the same way, so
                    // "urn:schemas-galdevia-org:serviceId:BasicControl" matches the example above.
                    // Stored ids without the marker are skipped. The first match in dictionary
                    // enumeration order is returned.
                    if (  newPos != -1 && service.ServiceId.Substring(newPos).Equals(serviceIdNoVersion) == true)
                    {
                        return service;
                    }
                }

                throw new XDOPException("service '" + serviceId + "' not found");

            }
        }

        /// <summary>
        /// returns the references to all device services.
        /// </summary>
        public ICollection<CodeGenerator.IServiceObjectV4> Services
        {

            get
            {

                // The values are copied into a new list and wrapped read-only, so callers cannot
                // change the map and later Connect or Disconnect calls do not show up in a
                // collection already handed out.
                IList<CodeGenerator.IServiceObjectV4> list = new List<CodeGenerator.IServiceObjectV4>();
                foreach (CodeGenerator.IServiceObjectV4 serviceObject in this.MyServiceObjects.Values)
                {
                    list.Add(serviceObject);
                }
                return (new ReadOnlyCollection<CodeGenerator.IServiceObjectV4>(list));

            }

        }

        public void LoadDevice() {

            // Throws NullReferenceException explicitly, while DeviceType and ConnectionStatus
            // throw a plain Exception for the same case.
            if (MyXDOPDevice == null)
            {
                throw new NullReferenceException("You must first connect to a device!");
            }

            MyXDOPDevice.LoadDevice();
        }

        public bool DeviceLoaded {

            get {
                if (MyXDOPDevice == null)
                {
                    throw new NullReferenceException("You must first connect to a device!");
                }

                return MyXDOPDevice.DeviceLoaded;
            }
        }

        /// <summary>
        /// The device type
        /// </summary>
        public string DeviceType
        {

            get
            {

                if (MyXDOPDevice == null)
                {
                    throw new Exception("You must first connect to the device");
                }

                return (MyXDOPDevice.Type);

            }

        }


        /// <summary>
        /// Returns the underlying transport layer.
        /// </summary>
        public ITransport GetTransportObject()
        {
            // Unlike the other pass-through members, this returns null instead of throwing when
            // not connected.
            if (MyXDOPDevice != null)
            {
                return MyXDOPDevice.GetTransportObject;

            }

            return null;
        }

        /// <summary>
        /// This function returns the connection status info object.
        /// </summary>
        public Core.ConnectionStatus ConnectionStatus

        {

            get
            {

                if (MyXDOPDevice == null)
                {
                    throw new Exception("You must first connect to the device");
                }

                return (MyXDOPDevice.CurrentConnectionStatus);

            }

        }

        public Core.ProtocolOptions GetProtocolParameter()
        {
            return this.MyXDOPDevice.GetProtocolParameter;
        }


        /// <summary>
        /// Establish the logical connection to the device and setup all service objects.
        /// </summary>
        public void Connect(ITransport transportObject, Core.ProtocolOptions protocolParameter)
        {
            IDeviceFinder deviceFinder = DeviceFinder.GetInstance;

            // The search covers only the single transport passed in.
            List<ITransport> transportList = new List<ITransport>();
            bool hasBasicService = false;
            transportList.Add(transportObject);
            
            // either MCU5 or MCU6 device object
            var xdopDeviceObjectList = deviceFinder.FindByType(new Uri("urn:schemas-galdevia-org:device:MCU6Treadmill:1"), transportList, protocolParameter).GetEnumerator();
            // MoveNext returning false means the finder returned nothing for the MCU6 type, so the
            // MCU5 type is tried with the same transport and options.
            if (xdopDeviceObjectList.MoveNext() == false)
            {
                xdopDeviceObjectList = deviceFinder.FindByType(new Uri("urn:schemas-galdevia-org:device:MCU5Treadmill:1"), transportList, protocolParameter).GetEnumerator();
                if (xdopDeviceObjectList.MoveNext() == false)
                {
                    throw new Exception("No MCU5 or MCU6 device found");
                }
            }

            // Assignment shares the lock taken by Disconnect. Only the first device the finder
            // yields is kept, even if more were returned.
            lock (this)
            {
                this.MyXDOPDevice = xdopDeviceObjectList.Current;
            }

            // still necessary
            if (MyXDOPDevice == null)
            {
                string notFound = "";

                throw (new Exception("No device found: " + notFound));
            }

            // Services are added with Dictionary.Add, so a second Connect without Disconnect, or
            // two services with the same ServiceId, throws on the duplicate key. Services whose id
            // ends in none of the handled suffixes are left unwrapped.
            foreach (IService service in MyXDOPDevice.Services)
            {
                CodeGenerator.IServiceObjectV4 newService = null;

                // watch out implicit constructors needed !
                if (service.Id.EndsWith("BasicControl"))
                {
                    // A service type identifier without ':' aborts Connect here. The device stays
                    // assigned and services wrapped so far stay in the map.
                    int pos = service.ServiceTypeIdentifier.LastIndexOf(":");
                    if (pos < 0)
                    {
                        throw new Exception("service type string is incorrect");
                    }

                    if (newService == null)
                    {
                        newService = new BasicControlService(service);
                    }
                    // Only a BasicControl service decides whether the connection is kept. The
                    // other service kinds are optional in this overload.
                    hasBasicService = true;
                }
                if (service.Id.EndsWith("ExtendedRemote"))
                {
                    int pos = service.ServiceTypeIdentifier.LastIndexOf(":");
                    if (pos < 0)
                    {
                        throw new Exception("service type string is incorrect");
                    }

                    if (newService == null)
                    {
                        newService = new ExtendedRemoteService(service);
                    }
                }
                // Ids ending in "HighAcceleration" get the same wrapper as "Perturbation".
                if (service.Id.EndsWith("Perturbation") || service.Id.EndsWith("HighAcceleration"))
                {
                    int pos = service.ServiceTypeIdentifier.LastIndexOf(":");
                    if (pos < 0)
                    {
                        throw new Exception("service type string is incorrect");
                    }

                    if (newService == null)
                    {
                        newService = new PerturbationService(service);
                    }
                }
                if (service.Id.EndsWith("ParaControl"))
                {
                    int pos = service.ServiceTypeIdentifier.LastIndexOf(":");
                    if (pos < 0)
                    {
                        throw new Exception("service type string is incorrect");
                    }

                    if (newService == null)
                    {
                        newService = new MCU6coscomV4ParaControlService(service);
                    }
                }

                // we have found a service!
                if (newService != null)
                {
                    // add service object to our list of objects
                    MyServiceObjects.Add(newService.ServiceId, newService);
                }
            }

            // Rolls back the connection. Any exception from Dispose is swallowed, so the reference
            // is still cleared and the failure reported below is the missing BasicControl service.
            if (hasBasicService == false)
            {
                // release XDOP device, the currently connected ones are useless then.!
                try
                {
                    if (MyXDOPDevice != null)
                    {
                        this.MyXDOPDevice.Dispose();
                    }
                    this.MyXDOPDevice = null;
                }
                catch (Exception)
                {

                }
                // Service objects already added to the map are removed as well.
                this.MyServiceObjects.Clear();
                throw new Exception("No device found: Basic service not available");
            }

        }

        /// <summary>
        ///	This function releases all server objects and devices objects and de-registers events.
        /// </summary>
        public void Disconnect()
        {

            // Locking on the instance keeps this from interleaving with the device assignment in
            // the transport Connect.
            lock (this)
            {
                if (this.MyXDOPDevice != null)
                {
                    this.MyXDOPDevice.Dispose();
                }

                this.MyXDOPDevice = null;
                // After clearing, the indexer throws for every id and Services returns an empty
                // collection until the next Connect.
                this.MyServiceObjects.Clear();
            }

        }

        /// <summary>
        /// The description texts are initialised before any Connect call can use the instance.
        /// </summary>
        public MCU6Treadmill_1()
        {
            StaticElvoliaV4Texts.InitDescriptions(true);
        }

        /// <summary>
        /// Sets up all service objects for an already found XDOP device.
        /// </summary>
        public void Connect(IDevice device)
        {

            // Unlike the transport overload, this one does no device search and takes no lock.
            this.MyXDOPDevice = device;

            // The finder is not used here. Unlike the transport overload, ids ending in
            // "HighAcceleration" are not wrapped and the service type identifier is not checked
            // for ':'.
            foreach (IService service in MyXDOPDevice.Services)
            {
                CodeGenerator.IServiceObjectV4 newService = null;
                if (service.Id.EndsWith("BasicControl"))
                {
                    { newService = new BasicControlService(service); }

                }
                if (service.Id.EndsWith("ExtendedRemote"))
                {
                    { newService = new ExtendedRemoteService(service); }

                }
                if (service.Id.EndsWith("Perturbation"))
                {
                    { newService = new PerturbationService(service); }

                }
                if (service.Id.EndsWith("ParaControl"))
                {
                    { newService = new MCU6coscomV4ParaControlService(service); }

                }

                // we have found a service!
                if (newService != null)
                {
                    // add service object to our list of objects
                    MyServiceObjects.Add(newService.ServiceId, newService);
                }
            }

            // All four services must be present under these exact ids; on failure the device
            // stays assigned and wrapped services stay in the map.
            if (!this.MyServiceObjects.ContainsKey("urn:schemas-galdevia-org:serviceId:BasicControl"))
            {
                throw new Exception("service id not found: device: 'urn:schemas-galdevia-org:device:MCU6Treadmill:1' service: 'BasicControl'");
            }
            if (!this.MyServiceObjects.ContainsKey("urn:schemas-galdevia-org:serviceId:ExtendedRemote"))
            {
                throw new Exception("service id not found: device: 'urn:schemas-galdevia-org:device:MCU6Treadmill:1' service: 'ExtendedRemote'");
            }
            if (!this.MyServiceObjects.ContainsKey("urn:schemas-galdevia-org:serviceId:Perturbation"))
            {
                throw new Exception("service id not found: device: 'urn:schemas-galdevia-org:device:MCU6Treadmill:1' service: 'Perturbation'");
            }
            if (!this.MyServiceObjects.ContainsKey("urn:schemas-galdevia-org:serviceId:ParaControl"))
            {
                throw new Exception("service id not found: device: 'urn:schemas-galdevia-org:device:MCU6Treadmill:1' service: 'ParaControl'");
            }

        }

        /// <summary>
        /// Only the device is disposed. The reference and the service map are kept, and no lock is
        /// taken. Disconnect also clears both.
        /// </summary>
        public void DisposeDevice()
        {
            if (this.MyXDOPDevice != null)
            {
                MyXDOPDevice.Dispose();
            }

        }
    }
}
