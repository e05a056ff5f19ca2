using XDOP.schemas_syneza_de.service;

namespace HBS_E1
{
    /// <summary>
    /// ServiceObject interface with properties and methods present at all services
    /// </summary>
    public interface IServiceObject
    {
        /// <summary>
        /// *The major-version is equal to the interface declaration of the service.*
///
    /// </summary>
        
        int MajorVersion { get; }
        
        /// <summary>
        /// *The minor-version of the interface declaration.*
///
    /// </summary>
        
        int MinorVersion { get; }
        
        /// <summary>
        /// *Returns the type of the service.*
///
    /// </summary>
        
        string ServiceType { get; }
        
        /// <summary>
        /// *The service identifier specifies the instance of a service of a given type*
///
    /// </summary>
        
        string ServiceId { get; }
        
        /// <summary>
        /// *Loads the service description (only used when lazy loading is activated).*
///Minor protocol optimization can be done when the LoadService()-Method is not directly invoked: it is possible to parse the service list first and create all classes with the LoadOnDemand-greedy flag. This is an option for the future, all current generated applications will call the LoadService()-method directly after retrieving the service list.
///
    /// </summary>
        
        void LoadService();
        
        /// <summary>
        /// *Returns the load status.*
///Returns ''true'' if the service was loaded, ''false'' otherwise.
///
    /// </summary>
        
        bool ServiceLoaded { get; }
        
        /// <summary>
        /// *Returns true if the given service type is of type of this service, has the same or lower version according to rules!*
///
        /// </summary>
        ///
        /// <param name="serviceType">
        /// Destination service type.
///
    /// </param>
        ///
        /// <returns>
        /// *returns ''true'' if serviceType has a compatible version.*
///
    /// </returns>
        
        bool IsServiceOfType(string serviceType);
    }
}
