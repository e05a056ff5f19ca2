namespace XDOP.schemas_galdevia_org.device
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using XDOP.Core;
    using XDOP.Level2;
    using XDOP.schemas_galdevia_org.service;
    using XDOP.Transport;

    /// <summary>
    /// Typed view of the MCU5 treadmill device object.
    /// </summary>
    public interface IDMCU5Treadmill
    {
        /// <summary>
        /// Finds the treadmill on the transport and builds a service object for each service it
        /// has a wrapper for.
        /// </summary>
        void Connect(ITransport transportObject, ProtocolOptions protocolParameter);

        ICollection<CodeGenerator.IServiceObjectV4> Services { get; }

        ConnectionStatus ConnectionStatus { get; }

        ITransport GetTransportObject();

        void DisposeDevice();
    }

    /// <summary>
    /// Device object for an MCU5 treadmill controller. It wraps one IDevice and keeps one service
    /// object per recognised service, keyed by ServiceId.
    /// </summary>
    public class MCU5Treadmill : IDMCU5Treadmill
    {
        // The wrapper of each service, by the part of its id after "serviceId:"; the device's
        // other services (logger, profile editor, blood pressure bridge) get none.
        private static readonly Dictionary<string, Func<IService, CodeGenerator.IServiceObjectV4>> ServiceObjectFactories =
            new Dictionary<string, Func<IService, CodeGenerator.IServiceObjectV4>>
            {
                { "GeneralConfig", service => new TreadmillGeneralConfig(service) },
                { "Terminal", service => new TerminalLCD6x4Panel(service) },
                { "Measures", service => new TreadmillMeasures(service) },
                { "UserControl", service => new TreadmillUserControl(service) },
                { "DirectControl", service => new TreadmillDirectControl(service) },
                { "Options", service => new TreadmillOptions(service) },
                { "MCU5FlashUpdate", service => new MCU5FlashUpdate(service) },
            };

        private IDevice MyXDOPDevice;
        private Dictionary<string, CodeGenerator.IServiceObjectV4> MyServiceObjects = new Dictionary<string, CodeGenerator.IServiceObjectV4>();

        public static string ClassDeviceType
        {
            get { return "urn:schemas-galdevia-org:device:MCU5Treadmill:1"; }
        }

        /// <summary>
        /// Connects to the first MCU5 treadmill on the transport; throws when there is none.
        /// </summary>
        public void Connect(ITransport transportObject, ProtocolOptions protocolParameter)
        {
            List<ITransport> transports = new List<ITransport>();
            transports.Add(transportObject);
            IEnumerator<IDevice> found = DeviceFinder.GetInstance.FindByType(new Uri(ClassDeviceType), transports, protocolParameter).GetEnumerator();
            if (!found.MoveNext())
            {
                throw new Exception("No MCU5 device found");
            }
            MyXDOPDevice = found.Current;
            foreach (IService service in MyXDOPDevice.Services)
            {
                int pos = service.Id.IndexOf("serviceId:");
                Func<IService, CodeGenerator.IServiceObjectV4> factory;
                if (pos >= 0 && ServiceObjectFactories.TryGetValue(service.Id.Substring(pos + "serviceId:".Length), out factory))
                {
                    MyServiceObjects.Add(service.Id, factory(service));
                }
            }
        }

        /// <summary>
        /// A snapshot copy, so a later connect does not change a list already handed out.
        /// </summary>
        public ICollection<CodeGenerator.IServiceObjectV4> Services
        {
            get { return new ReadOnlyCollection<CodeGenerator.IServiceObjectV4>(new List<CodeGenerator.IServiceObjectV4>(MyServiceObjects.Values)); }
        }

        public ConnectionStatus ConnectionStatus
        {
            get
            {
                if (MyXDOPDevice == null)
                {
                    throw new Exception("You must first connect to the device");
                }
                return MyXDOPDevice.CurrentConnectionStatus;
            }
        }

        /// <summary>
        /// Null while no device is connected.
        /// </summary>
        public ITransport GetTransportObject()
        {
            return MyXDOPDevice == null ? null : MyXDOPDevice.GetTransportObject;
        }

        /// <summary>
        /// Releases the device's transport; the service objects stay, and reach a disposed device.
        /// </summary>
        public void DisposeDevice()
        {
            if (MyXDOPDevice != null)
            {
                MyXDOPDevice.Dispose();
            }
        }
    }
}
