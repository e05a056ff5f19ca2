/*
 * Contract for one service and the callback delegate it accepts. A service exposes its id, type
 * identifier, device and parsed ServiceDescription. Callers can load it, invoke actions, query and
 * update variables, and register per-variable event callbacks. The delegate passes the service id,
 * type and callback name with string-keyed inputs, and returns outputs through an out dictionary.
 */
using System.Collections.Generic;
using XDOP.Core.Description;

namespace XDOP.Level2
{
    public delegate void ICallbackMethod(
            string serviceId, 
            string serviceType, 
            string callbackName, 
            Dictionary<string, object> argumentsIn, 
            out Dictionary<string, object> argumentsOut);

    public interface IService
    {
        string Id { get; }
        string ServiceTypeIdentifier { get; }
        bool ServiceLoaded { get; }
        IDevice Device { get; }
        ServiceDescription ServiceDescription { get; }
        void AddEventCallback(IServiceCallback callback, string variableName);
        void RemoveEventCallback(IServiceCallback callback, string variableName);
        void SetCallbackMethod(ICallbackMethod method);
        void LoadService();
        /// <summary>
        /// Inputs and outputs are dictionaries keyed by string, and outputs come back through the
        /// ref dictionary.
        /// </summary>
        void InvokeAction(string bstrActionName, Dictionary<string, object> argumentsIn, ref Dictionary<string, object> argumentsOut);
        object QueryVariable(string bstrVariableName);
        void UpdateVariable(string bstrVariableName, object newValue);
    }
}
