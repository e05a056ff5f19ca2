using System;
using System.Collections.Generic;
using XDOP.Core;
using XDOP.Core.Description;
using XDOP.Transport;

namespace XDOP.Level1
{
    /// <summary>
    /// Level-1 search: registers each transport with the core and reads its root description.
    /// </summary>
    public class DeviceFinder : IFind
    {
        private static DeviceFinder TheInstance = null;
        private static object LockMe = new object();

        private DeviceFinder() { }

        public static DeviceFinder GetInstance
        {
            get
            {
                lock (LockMe)
                {
                    if (TheInstance == null)
                        TheInstance = new DeviceFinder();
                    return TheInstance;
                }
            }
        }

        /// <summary>
        /// Registers the transport with the core (unless it is already) and reads its root
        /// description. Gives null when the transport can't be opened or doesn't answer; id is
        /// then -1 or the id to release. newlyAdded tells whether the id was made here.
        /// </summary>
        private static RootDescription ReadRoot(ITransport transport, ProtocolOptions protocolParameter, out int id, out bool newlyAdded)
        {
            XDOP.Core.Core core = XDOP.Core.Core.GetInstance;
            newlyAdded = false;
            id = core.GetTransportId(transport);
            try
            {
                if (id == -1)
                {
                    id = core.AddTransport(transport, protocolParameter, true);
                    newlyAdded = true;
                }
                return (RootDescription)core.GetDescription(id, 0, Description.DescriptionTypes.RootDescription);
            }
            catch (System.Exception e)
            {
                core.FireLogMessage(LogEventArgs.eLevel.Warning, "no root description from " + transport + ": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The part of a type before its version, e.g. "urn:x:device:A" of "urn:x:device:A:1".
        /// </summary>
        private static string TypeWithoutVersion(string type)
        {
            int i = type.LastIndexOf(":");
            return i < 0 ? type : type.Substring(0, i);
        }

        /// <summary>
        /// The devices the root descriptions of the transports list. Transports registered here
        /// are released again.
        /// </summary>
        public IDevicesInformation FindAllDevices(IEnumerable<ITransport> xdopcoms, ProtocolOptions protocolParameter)
        {
            List<IDeviceInformation> devices = new List<IDeviceInformation>();
            foreach (ITransport transport in xdopcoms)
            {
                int id;
                bool newlyAdded;
                RootDescription root = ReadRoot(transport, protocolParameter, out id, out newlyAdded);
                if (root != null)
                    foreach (RootDescription.Device device in root.DeviceList)
                        devices.Add(new DeviceInformation(device.DeviceType, device.UDN));
                if (newlyAdded)
                    XDOP.Core.Core.GetInstance.DisposeTransportID(id);
            }
            return new DevicesInformation(devices);
        }

        /// <summary>
        /// Transport ids of the transports whose root device has the type, any version. Transports
        /// registered here that don't match are released again.
        /// </summary>
        public int[] FindByType(IEnumerable<ITransport> xdopcoms, string xdopType, ProtocolOptions protocolParameter)
        {
            List<int> found = new List<int>();
            foreach (ITransport transport in xdopcoms)
            {
                int id;
                bool newlyAdded;
                RootDescription root = ReadRoot(transport, protocolParameter, out id, out newlyAdded);
                if (root != null && root.DeviceList.Exists(d => TypeWithoutVersion(d.DeviceType) == TypeWithoutVersion(xdopType)))
                    found.Add(id);
                else if (newlyAdded)
                    XDOP.Core.Core.GetInstance.DisposeTransportID(id);
            }
            return found.ToArray();
        }
    }
}
