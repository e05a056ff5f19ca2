using System;
using System.Collections.Generic;


namespace XDOP.Core.Description
{
    /// <summary>
    /// Class that implements the base class for the descriptioncache
    /// The class is a singleton to grant that there is only one instace that holds al known device descriptions
    /// </summary>
    public class DescriptionCache
    {
        private static DescriptionCache MyInstance = null;
        private static Object MyLock = new object();
        /// <summary>
        /// Caching is off by default, so lookups return null until UseCache is set.
        /// </summary>
        private bool MyUseCache = false;

        private Dictionary<string, Dictionary<int, ServiceDescription>> MyServiceCache =
            new Dictionary<string, Dictionary<int, ServiceDescription>>();

        private Dictionary<string, DeviceDescription> MyDeviceCache = new Dictionary<string, DeviceDescription>();
        private Dictionary<string, RootDescription> MyRootDescriptionCache = new Dictionary<string, RootDescription>();

        //singelton private constructor
        private DescriptionCache(){}
        /// <summary>
        /// Class is a singleton class, so this method gets the only one instance of the class
        /// </summary>
        /// 
        public static DescriptionCache GetInstance
        {
            get
            {
                // Creation happens under the lock so concurrent first callers get the same
                // instance.
                lock (MyLock)
                {
                    if (MyInstance==null) MyInstance = new DescriptionCache();
                }
                return MyInstance;
            }
        }
        /// <summary>
        /// Shows if the XDOP-Sdk is running with cached descriptions or if it is reading them from the device
        /// </summary>
        public bool UseCache
        {
            get { return MyUseCache; }
            set { MyUseCache = value; }
        }
        /// <summary>
        /// gets the description for a given ServiceIndex and a given type
        /// </summary>
        /// <param name="serviceIndex">Index of the connected device</param>
        /// <param name="type">Type of the Description requested</param>
        /// <param name="deviceType">GUID of the device requested</param>
        /// <returns>Returns the requested description or NULL if no matching description is stored</returns>
        public Description GetDescription(int serviceIndex,Description.DescriptionTypes type,string deviceType)
        {
            // Lookups with caching off return null so callers fall back to reading from the
            // device.
            if (!UseCache) return null;
            if (deviceType==null) return null;
            if (type == Description.DescriptionTypes.DeviceDescription)
            {
                if (MyDeviceCache.ContainsKey(deviceType))
                    return MyDeviceCache[deviceType];
            }

            if (type == Description.DescriptionTypes.ServiceDescription)
            {
                // Service descriptions are keyed by device type and then service index.
                if (MyServiceCache.ContainsKey(deviceType) && MyServiceCache[deviceType].ContainsKey(serviceIndex))
                {
                    return MyServiceCache[deviceType][serviceIndex];
                }
            }
            if (type==Description.DescriptionTypes.RootDescription)
            {
                if (MyRootDescriptionCache.ContainsKey(deviceType))
                    return MyRootDescriptionCache[deviceType];
            }
            return null;
        }
        /// <summary>
        /// Adds a description gotten from the device to the cache
        /// </summary>
        /// <param name="type">Type of the informtation supplied as content, has to be specified correctly, to get saved to the correct cache part</param>
        /// <param name="serviceIndex">The serviceIndex of the device</param>
        /// <param name="deviceType">The GUID of the device</param>
        /// <param name="content">The description that was supplied by the device</param>
        public void AddDescription(Description.DescriptionTypes type,int serviceIndex, string deviceType, string content)
        {
            // AddDescription stores even when UseCache is false, and takes no lock, so concurrent
            // adds to the dictionaries are not synchronized.
            if (type == Description.DescriptionTypes.DeviceDescription)
            {
                // The first description stored for a device type wins; later content for the same
                // key is ignored and not parsed.
                if (!MyDeviceCache.ContainsKey(deviceType))
                    MyDeviceCache.Add(deviceType, DeviceDescription.FromString(content));
            }

            if (type == Description.DescriptionTypes.ServiceDescription)
            {
                if (!MyServiceCache.ContainsKey(deviceType))
                {
                    // The inner dictionary is created on the first service added for this device
                    // type.
                    MyServiceCache.Add(deviceType, new Dictionary<int, ServiceDescription>());
                }

                if (!MyServiceCache[deviceType].ContainsKey(serviceIndex))
                    MyServiceCache[deviceType].Add(serviceIndex, (ServiceDescription)ServiceDescription.
                        MakeDescription(content, serviceIndex));
            }
            if (type == Description.DescriptionTypes.RootDescription)
            {
                if (!MyRootDescriptionCache.ContainsKey(deviceType))
                {
                    // The result is cast to RootDescription, so a parse returning another type
                    // throws InvalidCastException.
                    MyRootDescriptionCache.Add(deviceType, (RootDescription)RootDescription.FromString(content));
                }
            }
        }
    }// End class XDOP.Core.Description.DescriptionCache
}
