using System.Collections.Generic;
using MCU_VI.Logic.Communication;

namespace MCU_VI.Logic.Communication.Protocols
{
    /// <summary>
    /// Interface for all external interfaces / protocols
    /// </summary>
    public interface ProtocolBase
    {
       /// <summary>
       /// Gets the id of the interface
       /// </summary>
        int Id
        {
            // Read-only here, so callers cannot reassign it.
            get;
        }
        /// <summary>
        /// event to seal with a external control request
        /// </summary>
        event System.EventHandler<ExternalControlReqeuestEventArgs> ExternalControlRequested;
        /// <summary>
        /// Tell the interface that the last control requrest was declined.
        /// External devices expectthis even if its not the answer to the requests
        /// </summary>
        void AddRequestControlDecline();
        /// <summary>
        /// the date time of the last request declines.
        /// </summary>
        List<System.DateTime> LastRequestControlDecline
        {
            // This is a List rather than a single time, so several declines can be held and
            // callers can read each one.
            get;
        }

        /// <summary>
        /// true if running
        /// </summary>
        bool IsRunning
        {
            // Read-only, and StartInterface and Stop are the members here that change it.
            // StartInterface reports its own success through its Task<bool>.
            get;
        }
        /// <summary>
        /// Start the External Control Interface , External Control is possible after this started. 
        /// This should be follow 'DriveManagement.AllowExternalControl()' founction
        /// </summary>
        /// <returns></returns>
        System.Threading.Tasks.Task<bool> StartInterface(XDOP.Core.ProtocolOptions protocolParameter);

        /// <summary>
        /// stop the External Control Interface
        /// </summary>
        void Stop();


        /// <summary>
        /// retrun which interface this is
        /// </summary>
        ProtocolManagement.AvailableExternalProtocols ExternalProtocol { get; }
    }
}
