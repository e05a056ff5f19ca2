namespace CodeGenerator
{
    /// <summary>
    /// Members every MCU5 treadmill service object keeps; the device's Services hands them out
    /// under this type, and the callers cast each one to its typed IS* interface.
    /// </summary>
    public interface IServiceObject
    {
        /// <summary>
        /// Version of the service interface the wrapper is written for.
        /// </summary>
        int MajorVersion { get; }

        int MinorVersion { get; }

        /// <summary>
        /// The type reported by the device, e.g. "urn:schemas-galdevia-org:service:TreadmillMeasures:1".
        /// </summary>
        string ServiceType { get; }

        string ServiceId { get; }

        void LoadService();

        bool ServiceLoaded { get; }

        /// <summary>
        /// True when the service is of the given type in any version.
        /// </summary>
        bool IsServiceOfType(string serviceType);
    }
}
