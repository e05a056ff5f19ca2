/*
 * Declares what every service wrapper exposes: its version numbers, its type and id strings, an
 * explicit load step with a loaded flag, and a check against a type string.
 */
namespace CodeGenerator
{
    /// <summary>
    /// Base interface for a service object
    /// </summary>
    public interface IServiceObjectMSR
    {
        #region Public methods and properties
        
        int MajorVersion { get; }
        
        int MinorVersion { get; }
        
        string ServiceType { get; }
        
        string ServiceId { get; }
        
        void LoadService();
        
        bool ServiceLoaded { get; }
        
        bool IsServiceOfType(string serviceType);
        #endregion
    }
}
