/*
 * Turns a device type URI into a set of connected device objects. FindByType asks the lower-level
 * finder for the transport IDs that answer to the type. For each one it fetches the device
 * description, from the cache first and then from the device, and keeps it only if its type
 * matches the URI before the last colon. Each kept device is wrapped in a Device keyed by its UDN.
 * Building a Device resets the link once, builds its services and checks them against the
 * description, then marks the connection Connected. The finder, the collection and each device
 * reach the transport only through the shared Core singleton, by transport ID.
 */
using System;
using System.Collections.Generic;
using XDOP.Core;
using XDOP.Transport;
using XDOP.Core.Exception;

namespace XDOP.Level2
{
    /// <summary>
    /// Used to locate devices in the network
    /// </summary>
    public class DeviceFinder : IDeviceFinder
    {
        #region Constructor/Destructor

        /// <summary>
        /// Private, so GetInstance is the only way to get the shared instance.
        /// </summary>
        private DeviceFinder()
        { }

        /// <summary>
        /// Gets the Instance
        /// </summary>
        public static DeviceFinder GetInstance
        {
            get
            {
                // The lock makes the null check and the creation one step, so two threads calling
                // at once get the same object.
                lock (LockMe)
                {
                    if (TheInstance == null)
                        TheInstance = new DeviceFinder();
                    return TheInstance;
                }
            }
        }
        #endregion

        #region IDeviceFinder Member

        public IDevices FindByType(Uri typeUri, IEnumerable<ITransport> xdopcoms, ProtocolOptions protocolParameter)
        {
            // Keyed by UDN, so a second transport reporting the same UDN makes Add throw; the
            // catch below then disposes that transport ID and keeps the first entry.
            System.Collections.Generic.Dictionary<string, Device> Dict = new System.Collections.Generic.Dictionary<string, Device>();
            //  typeUri.AbsoluteUri ist vom Typ "xdop:1234"

            int[] Devices = XDOP.Level1.DeviceFinder.GetInstance.FindByType(xdopcoms, typeUri.AbsoluteUri, protocolParameter);
          
            XDOP.Core.Core Core = XDOP.Core.Core.GetInstance;
            
            foreach (int deviceTransportID in Devices)
            {
                try
                {
                    // The cache is asked with the type URI string and index 0; only on a miss is
                    // the description read from the device over its transport.
                    XDOP.Core.Description.DeviceDescription MyDeviceDescription = (XDOP.Core.Description.DeviceDescription)XDOP.Core.Description.DescriptionCache.GetInstance.GetDescription(0, XDOP.Core.Description.Description.DescriptionTypes.DeviceDescription, typeUri.AbsoluteUri.ToString());

                    if (MyDeviceDescription == null)
                        MyDeviceDescription = (XDOP.Core.Description.DeviceDescription)Core.GetDescription(deviceTransportID, 0, XDOP.Core.Description.Description.DescriptionTypes.DeviceDescription);

                    // xdop:1234 = typeUri
                    // xdop:42   = Description

                    if (MyDeviceDescription.DeviceType.Substring(0, MyDeviceDescription.DeviceType.LastIndexOf(":")).Equals(typeUri.AbsoluteUri.Substring(0, typeUri.AbsoluteUri.LastIndexOf(":"))))
                    {
                        // no tool type should be
                        // xdop:12345

                        int toolTypeInt;
                        // Reached only when both strings agree before their last colon, e.g.
                        // "xdop:1234" and "xdop:42" both give "xdop"; a string without a colon
                        // makes Substring(0, -1) throw, which lands in the catch. The text after
                        // the last colon must then parse as an int.
                        if (!int.TryParse(typeUri.AbsoluteUri.Substring(typeUri.AbsoluteUri.LastIndexOf(":") + 1), out toolTypeInt))
                        {
                            // This exception does not leave the method: the catch below swallows
                            // it and disposes this transport ID.
                            throw new XDOP.Core.Exception.XDOPException("Type mismatch: '" + typeUri + "'");
                        }

                        int deviceTypeInt;
                        // The same numeric check for the description's own type; its message still
                        // quotes the requested URI.
                        if (!int.TryParse(MyDeviceDescription.DeviceType.Substring(MyDeviceDescription.DeviceType.LastIndexOf(":") + 1), out deviceTypeInt))
                        {
                            throw new XDOP.Core.Exception.XDOPException("Type mismatch: '" + typeUri + "'");
                        }

                        // The Device constructor may reset the connection and query the device;
                        // any failure there, or a duplicate UDN, goes to the catch.
                        Dict.Add(MyDeviceDescription.UDN, new Device(deviceTransportID, typeUri.AbsoluteUri));
                    }
                    else
                    {
                        // A prefix mismatch skips the device without disposing its transport ID,
                        // unlike the failure path.
                        continue;
                    }
                }
                catch (Exception x)
                {
                    // Every failure ends here, including a null description that surfaces as a
                    // NullReferenceException. The transport is freed, the exception is dropped and
                    // the search goes on with the next ID.
                    if (deviceTransportID != -1)
                    {
                        Core.DisposeTransportID(deviceTransportID);
                    }
                }
            }
            // When nothing matched, the result is an empty collection, never null.
            return new Devices(Dict);
        }
        #endregion

        #region private
        private static DeviceFinder TheInstance = null;
        private static object LockMe = new object();
        #endregion
    }

    internal class Devices : IDevices
    {
        Dictionary<string, Device> MyDevices;
        internal Devices(Dictionary<string, Device> devices)
        {
            this.MyDevices = devices;
        }

        #region IDevices Member

        public IDevice this[string deviceUDN]
        {
            get
            {
                // An unknown UDN raises KeyNotFoundException, which is turned into an
                // XDOPException whose message is the UDN.
                try { return MyDevices[deviceUDN]; }

                catch (Exception e)
                { throw new XDOP.Core.Exception.XDOPException(deviceUDN); }
            }
        }
        #endregion

        #region IEnumerable<IDevice> Members


        /// <summary>
        /// Returns an enumerator over a copied list of the values, so the caller walks a snapshot.
        /// </summary>
        public System.Collections.Generic.IEnumerator<IDevice> GetEnumerator()
        {
            List<IDevice> ll = new List<IDevice>();

            foreach (IDevice D in MyDevices.Values)
                ll.Add(D);

            return ll.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            List<IDevice> ll = new List<IDevice>();

            foreach (IDevice D in MyDevices.Values)
                ll.Add(D);

            return ll.GetEnumerator();
        }

        #endregion
        public int Count
        {
            get { return MyDevices.Count; }
        }
    }

    /// <summary>
    /// used to identify and create a device object
    /// </summary>
    internal class Device : IDevice
    {
        private int MyTransportID;
        private IServices MyServiceList;
        internal Core.Description.DeviceDescription MyDeviceDescription;

        public Core.ConnectionStatus CurrentConnectionStatus
        {
            // Read from Core on every access rather than stored, so it reflects the transport ID's
            // current state.
            get { return XDOP.Core.Core.GetInstance.GetConnectionStatus(MyTransportID); }
        }

        internal Device(int transportIdentifier, string deviceType)
        {
            XDOP.Core.Core Core = XDOP.Core.Core.GetInstance;
            // in rare cases the device fails to recognize us
            // to prevent this a reset all is performed
            // but only at the first connection
            if (!Core.GetConnectionStatus(transportIdentifier).InitialConnectionResetDone)
            {
                // The flag is set before the reset, so a reset that throws is not retried when
                // another Device is built for the same transport ID.
                Core.GetConnectionStatus(transportIdentifier).InitialConnectionResetDone = true;
                Core.ResetConnection(transportIdentifier);
            }

            this.MyTransportID = transportIdentifier;

            //for now we do not support to update a device description

            // read device description
            if (MyDeviceDescription == null)
            {
                // MyDeviceDescription is never set before this point, so the lookup always runs:
                // the cache by type string first, then the device.
                MyDeviceDescription = (XDOP.Core.Description.DeviceDescription)XDOP.Core.Description.DescriptionCache.GetInstance.GetDescription(0, XDOP.Core.Description.Description.DescriptionTypes.DeviceDescription, deviceType);

                if (MyDeviceDescription == null)
                    MyDeviceDescription = (XDOP.Core.Description.DeviceDescription)Core.GetDescription(transportIdentifier, 0, XDOP.Core.Description.Description.DescriptionTypes.DeviceDescription);
            }

            // read service description and intiate service objects
            Dictionary<string, Service> Dict = new Dictionary<string, Service>();
            foreach (XDOP.Core.Description.Service service in MyDeviceDescription.ServiceList)
            {
                XDOP.Core.Description.ServiceDescription serviceDescription = null;
                // No service description is passed in. The checks below compare the Service's
                // reported type and id with the device description's entry and abort construction
                // on a mismatch.
                Service S = new Service(this, service, MyTransportID, service.ServiceIndex, serviceDescription);
                if (!S.ServiceTypeIdentifier.Equals(service.ServiceType))
                    throw new XDOP.Core.Exception.XDOPException(XDOP.Core.Exception.ErrorCodeEnum.DescriptionParsingError, "expected: " + service.ServiceType + ", was: " + S.ServiceTypeIdentifier);
                if (!S.Id.Equals(service.ServiceId))
                    throw new XDOP.Core.Exception.XDOPException(XDOP.Core.Exception.ErrorCodeEnum.DescriptionParsingError, "expected: " + service.ServiceId + ", was: " + S.Id);
                // Keyed by ServiceId; a duplicate id throws an ArgumentException out of the
                // constructor.
                Dict.Add(service.ServiceId, S);
            }
            MyServiceList = new Services(Dict);

            // set connection as MyTransportID valid and connected
            XDOP.Core.ConnectionStatus cs = XDOP.Core.Core.GetInstance.GetConnectionStatus(MyTransportID);
            // Reached only when every service passed its checks, so a device whose construction
            // failed is not marked Connected here.
            cs.Status = XDOP.Core.ConnectionStatus.ConnectionStatusFlag.Connected;
        }

        public IServices Services
        {
            get { return MyServiceList; }
        }

        #region IObject Members

        public string Type
        {
            get { return MyDeviceDescription.DeviceType; }
        }

        #endregion
        #region IDisposable Member

        public void Dispose()
        {
            // Releases the transport through Core by its ID; the services built in the constructor
            // were given the same ID.
            XDOP.Core.Core.GetInstance.DisposeTransportID(MyTransportID);
        }
        #endregion

        public Core.ProtocolOptions GetProtocolParameter
        {
            get { return XDOP.Core.Core.GetInstance.GetProtocolParameter(MyTransportID); }
        }

        public Transport.ITransport GetTransportObject
        {
            get { return XDOP.Core.Core.GetInstance.GetTransportObject(MyTransportID); }
        }

        /// <summary>
        /// Sends a reset to the device.
        /// </summary>
        public void ResetConnection()
        {
            XDOP.Core.Core.GetInstance.ResetConnection(MyTransportID);
        }

        public void LoadDevice()
        {
            foreach (Service S in MyServiceList)
            {
                // Loads only the services that are not yet loaded, so a repeated call skips the
                // finished ones.
                if (!S.ServiceLoaded)
                    S.LoadService();
            }
        }

        public bool DeviceLoaded
        {
            get
            {
                foreach (Service S in MyServiceList)
                {
                    if (!S.ServiceLoaded)
                        return false;
                }
                // Also true when the service list is empty.
                return true;
            }
        }
    }
}
