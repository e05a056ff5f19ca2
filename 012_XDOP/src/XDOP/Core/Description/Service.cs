namespace XDOP.Core.Description
{
    /// <summary>
    /// Class to hold the relevant services captured in a previous Device Class (and its Device description)
    /// </summary>
    public class Service
    {
        /// <summary>
        /// All fields are set only in the constructor and exposed read-only, so a Service does not
        /// change after construction.
        /// </summary>
        private int MyServiceIndex;
        private string MyServiceType;
        private string MyServiceId;
        private string MyUTV;
        /// <summary>
        /// generic service constructor with all relevant properties
        /// </summary>
        /// <param name="serviceIndex">device manager internal index of the service</param>
        /// <param name="serviceType">urn of the service type</param>
        /// <param name="serviceId">urn of the service id</param>
        /// <param name="utv">unique target value used in the soap comminucation</param>
        public Service(int serviceIndex, string serviceType, string serviceId, string utv)
        {
            MyServiceId = serviceId;
            MyServiceType = serviceType;
            MyServiceIndex = serviceIndex;
            MyUTV = utv;
        }
        /// <summary>
        /// DeviceManager internal service index of this service
        /// </summary>
        public int ServiceIndex
        {
            get { return MyServiceIndex; }
        }
        /// <summary>
        /// unique target value used to identify a service in direct soap communication.
        /// </summary>
        public string UTV
        {
            get { return MyUTV; }
        }
        /// <summary>
        /// urn of the service type
        /// </summary>
        public string ServiceType
        {
            get { return MyServiceType; }
        }
        /// <summary>
        /// urn of the service id
        /// </summary>
        public string ServiceId
        {
            get { return MyServiceId; }
        }
    }// End class XDOP.Core.Description.Service
} // End Namespace XDOP.Core.Description
