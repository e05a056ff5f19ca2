/*
 * Wraps one device of type urn:schemas-galdevia-org:device:MCU6-MSR:1 together with the service
 * wrappers built for it. Either Connect overload stores the device in MyXDOPDevice and fills
 * MyServiceObjects, keyed by each wrapper's ServiceId. The indexer and Services read that map,
 * while the status, type and load members pass straight through to the stored device and throw
 * while none is stored. Disconnect disposes the device and empties both fields so that a new
 * Connect can follow; DisposeDevice disposes the device but keeps both fields.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace XDOP.quasano_com.device {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using CodeGenerator;
    using XDOP.Core;
    using XDOP.Core.Exception;
    using XDOP.Transport;
    using XDOP.Level2;

    /// <summary>
    /// Typed view of the InternalMCU6 device object.
    /// </summary>
    public interface IDInternalMCU6_1 : IDeviceObjectMSR
    {
    }

    public class InternalMCU6_1 : XDOP.quasano_com.device.IDInternalMCU6_1  , IDeviceObjectMSR
    {
        /// <summary>
        /// Null until a Connect overload runs, and null again after Disconnect; the guards below
        /// test it to tell whether a device is connected.
        /// </summary>
        private IDevice MyXDOPDevice;

        /// <summary>
        /// Connect only adds to this map, so entries stay until Disconnect clears them, and a
        /// repeated id makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, IServiceObjectMSR> MyServiceObjects = new Dictionary<string, IServiceObjectMSR>();

      
        
        public ITransport GetTransportObject()
        {
            if (MyXDOPDevice != null) {
                return MyXDOPDevice.GetTransportObject;
            } else {
                return null;
            }
        }
        
        public ConnectionStatus ConnectionStatus
        {
            get
            {
                // Throws a plain Exception here, while LoadDevice and DeviceLoaded throw
                // NullReferenceException for the same missing device.
                if (MyXDOPDevice == null) {
                    throw new Exception("You must first connect to the device");
                }
                return MyXDOPDevice.CurrentConnectionStatus;
            }
        }
        
        public IDevice XDOPDevice
        {
            get
            {
                return MyXDOPDevice;
            }
        }
        public IServiceObjectMSR this[string serviceId]
        {
            get
            {
                // An exact key match is tried first; a null serviceId makes ContainsKey throw
                // ArgumentNullException.
                if (MyServiceObjects.ContainsKey(serviceId)) {
                    return MyServiceObjects[serviceId];
                }
                int index = serviceId.IndexOf("serviceId:");
                // A name without "serviceId:" can only match exactly, so it fails here.
                if (index == -1) {
                    throw new XDOPException("service '" + serviceId + "' not found");
                }
                // Only the part from "serviceId:" onward is compared. For example,
                // "x:serviceId:Control" yields "serviceId:Control", which matches a stored
                // "urn:schemas-galdevia-org:serviceId:Control".
                string id = serviceId.Substring(index);
                // Returns the first wrapper, in dictionary order, whose suffix matches; wrappers
                // whose id lacks the marker are skipped.
                foreach (IServiceObjectMSR so in MyServiceObjects.Values) {
                    int soIndex = so.ServiceId.IndexOf("serviceId:");
                    if ((soIndex != -1) && so.ServiceId.Substring(soIndex).Equals(id)) {
                        return so;
                    }
                }
                throw new XDOPException("service '" + serviceId + "' not found");
            }
        }
        
        public ICollection<IServiceObjectMSR> Services
        {
            get
            {
                // Copies the values into a new list before wrapping it read-only, so the result is
                // a snapshot that later Connect or Disconnect calls do not change.
                IList<IServiceObjectMSR> list = new List<IServiceObjectMSR>();
                foreach (IServiceObjectMSR so in MyServiceObjects.Values) {
                    list.Add(so);
                }
                return new ReadOnlyCollection<IServiceObjectMSR>(list);
            }
        }
        
        public void LoadDevice()
        {
            if (MyXDOPDevice == null) {
                throw new System.NullReferenceException("You must first connect to a device!");
            }
            MyXDOPDevice.LoadDevice();
        }
        
        public bool DeviceLoaded
        {
            get
            {
                if (MyXDOPDevice == null) {
                    throw new System.NullReferenceException("You must first connect to a device!");
                }
                return MyXDOPDevice.DeviceLoaded;
            }
        }
        /// <summary>
        /// Static so the type string can be read without an instance. Connect(ITransport, ...)
        /// searches for this type.
        /// </summary>
        public static string ClassDeviceType
        {
            get
            {
                return "urn:schemas-galdevia-org:device:MCU6-MSR:1";
            }
        }
        
        public string DeviceType
        {
            get
            {
                if (MyXDOPDevice == null) {
                    throw new Exception("You must first connect to the device");
                }
                return MyXDOPDevice.Type;
            }
        }
        
        public XDOP.Core.ProtocolOptions GetProtocolParameter() 
        {
            // Unlike the members around it, nothing here guards against a null device, so this
            // call needs a prior Connect.
            return MyXDOPDevice.GetProtocolParameter;
        }
        
        public void Connect(ITransport transportObject, ProtocolOptions protocolParameter)
        {
            // Searches only the given transport, wrapped as a one-element list; the URN literal
            // must stay equal to ClassDeviceType.
            DeviceFinder DFinder = DeviceFinder.GetInstance;
            List<ITransport> tl = new List<ITransport>();
            tl.Add(transportObject);
            IEnumerator<IDevice> IDli = DFinder.FindByType(new Uri("urn:schemas-galdevia-org:device:MCU6-MSR:1"), tl, protocolParameter).GetEnumerator();
            // Only the first device found is used and any further matches are ignored; an empty
            // result throws.
            if (!IDli.MoveNext()) {
                throw new Exception("No device found");
            }
            MyXDOPDevice = IDli.Current;
            if (MyXDOPDevice == null)
            {
                string c = "";
                throw new Exception("No device found: " + c);
            }
            // Chooses the wrapper by how each service Id ends: "Control", "Diagnose" or
            // "FirmwareUpdate". Services with any other ending get no wrapper.
            foreach (IService so in MyXDOPDevice.Services)
            {
                IServiceObjectMSR mySO = null;
                if (so.Id.EndsWith("Control"))
                {
                    // A type identifier without any ':' aborts the whole connect, leaving the
                    // device stored and any wrappers already added in the map.
                    if (so.ServiceTypeIdentifier.LastIndexOf(":") < 0)
                    {
                        throw new System.Exception("service type string is incorrect");
                    }
                    if (mySO == null)
                    {
                        mySO = new XDOP.schemas_galdevia_org.service.InternalControl(so);
                    }
                }
                if (so.Id.EndsWith("Diagnose"))
                {
                    if (so.ServiceTypeIdentifier.LastIndexOf(":") < 0)
                    {
                        throw new System.Exception("service type string is incorrect");
                    }
                    if (mySO == null)
                    {
                        mySO = new XDOP.schemas_galdevia_org.service.Diagnose(so);
                    }
                }
                if (so.Id.EndsWith("FirmwareUpdate"))
                {
                    if (so.ServiceTypeIdentifier.LastIndexOf(":") < 0)
                    {
                        throw new System.Exception("service type string is incorrect");
                    }
                    if (mySO == null)
                    {
                        mySO = new XDOP.schemas_galdevia_org.service.FirmwareUpdate(so);
                    }
                }
                if (mySO != null)
                {
                    // Keyed by the wrapper's own ServiceId, not by so.Id.
                    MyServiceObjects.Add(mySO.ServiceId, mySO);
                }
            }
        }
        

        
        public void Disconnect()
        {
            // Clearing the map afterwards lets a later Connect add the same ids again without Add
            // throwing.
            if (MyXDOPDevice != null) {
                MyXDOPDevice.Dispose();
            }
            MyXDOPDevice = null;
            MyServiceObjects.Clear();
        }
        
        private bool MyLazyLoading;
        
        public bool LazyLoading
        {
            get
            {
                return MyLazyLoading;
            }
            set
            {
                // The flag is frozen once a device is stored; Disconnect nulls the device and so
                // makes it settable again.
                if (MyXDOPDevice != null)
                {
                    throw new System.Exception("Lazy loading can only be set before connecting to a device");
                }
                MyLazyLoading = value;
            }
        }
        
        private void init()
        {
        }
        
        public InternalMCU6_1()
        {
            init();
        }
        
        /// <summary>
        /// Wraps an already found device. Here the Ids must equal the Control or FirmwareUpdate
        /// service id exactly, and Diagnose is never wrapped.
        /// </summary>
        public void Connect(IDevice device)
        {
            // Stored before the checks below, so the device stays stored even when this method
            // throws for a missing service.
            MyXDOPDevice = device;
            foreach (IService so in MyXDOPDevice.Services)
            {
                IServiceObjectMSR mySO = null;
                if (so.Id == "urn:schemas-galdevia-org:serviceId:Control")
                {
                    mySO = new XDOP.schemas_galdevia_org.service.InternalControl(so);
                }
                if (so.Id == "urn:schemas-galdevia-org:serviceId:FirmwareUpdate")
                {
                    mySO = new XDOP.schemas_galdevia_org.service.FirmwareUpdate(so);
                }
                if (mySO != null)
                {
                    MyServiceObjects.Add(mySO.ServiceId, mySO);
                }
            }
            // Both Control and FirmwareUpdate must be present under these exact keys; because the
            // map is keyed by each wrapper's ServiceId, a wrapper reporting a different id also
            // fails here.
            if (!MyServiceObjects.ContainsKey("urn:schemas-galdevia-org:serviceId:Control"))
            {
                throw new Exception("service id not found: device: 'urn:schemas-galdevia-org:device:MCU6-MSR:1' service: 'Control'");
            }
            if (!MyServiceObjects.ContainsKey("urn:schemas-galdevia-org:serviceId:FirmwareUpdate"))
            {
                throw new Exception("service id not found: device: 'urn:schemas-galdevia-org:device:MCU6-MSR:1' service: 'FirmwareUpdate'");
            }
        }
        
        public void DisposeDevice()
        {
            // Unlike Disconnect, keeps MyXDOPDevice and the service map, so the guarded members
            // still pass their null checks and then call the disposed device.
            if (MyXDOPDevice != null)
            {
                MyXDOPDevice.Dispose();
            }
        }
    }
}
