namespace CodeGenerator
{
    using System;
    using System.Linq;
    using XDOP.Core;
    using XDOP.Core.Exception;
    using XDOP.Level2;
    using XDOP.Transport;

    /// <summary>
    /// The service interface which contains all method calls that all
    /// services objects need to implement. It's also the central class for the generic service interface access which
    /// doesn't depend on a prior service code generation.
    /// </summary>
    public interface IServiceObjectV4
    {
        //--------------------------------------------------------------------------
        // Service related Information, request before LoadService call
        //--------------------------------------------------------------------------

        /// <summary>
        /// The major version number of the service interface
        /// If no service connection was established it's -1
        /// </summary>
        Int32 MajorVersion
        {
            get;
        }

        /// <summary>
        /// The minor version number of the service interface
        /// If no service connection was established it's -1
        /// </summary>
        Int32 MinorVersion
        {
            get;
        }

        /// <summary>
        /// The service type
        /// </summary>
        String ServiceType
        {
            get;
        }

        /// <summary>
        /// The id of the service instance. This string is
        /// constructed from the target uri, service type and required event mask.
        /// </summary>
        String ServiceId
        {
            get;
        }


        //--------------------------------------------------------------------
        //
        //		METHODS
        //
        //--------------------------------------------------------------------

        /// <summary>
        /// Prior to any service information request this function needs to be called.
        /// Otherwise the service object has default values only (e.g. event mask without
        /// any values) This function loads all information from the remote host and builds
        /// the corresponding object structure. The advantage is that this function could be
        /// called before event callback is enabled via setting the event mask to a non default
        /// value.
        /// </summary>
        void LoadService();

        /// <summary>
        /// New function which checks the service loaded status.
        /// It will return true if the description information has been loaded with the LoadService function.
        /// </summary>
        bool ServiceLoaded
        {
            get;
        }

        /// <summary>
        /// Tells whether this service object is of the given service type.
        /// </summary>
        bool IsServiceOfType(string serviceType);
    }
}
