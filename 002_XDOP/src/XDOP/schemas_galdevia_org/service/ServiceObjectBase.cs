namespace XDOP.schemas_galdevia_org.service
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using XDOP.Core.Exception;
    using XDOP.Level2;

    /// <summary>
    /// Common part of the service objects written here (BasicControl and the MCU5 treadmill
    /// services): checks the service type when it is built, invokes actions and queries variables
    /// by name, and hands the variable changes the device reports to the typed events of the
    /// derived service.
    /// </summary>
    public abstract class ServiceObjectBase : CodeGenerator.IServiceObjectV4
    {
        private readonly IService MyService;
        // Handlers per variable name; a variable is subscribed at the device while it has any.
        private readonly Dictionary<string, Delegate> MyEventStorage = new Dictionary<string, Delegate>();
        // Last value reported per variable, handed to a handler that is added later.
        private readonly Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        private readonly object LockEvents = new object();

        /// <summary>
        /// The device's service type must have the name of codeServiceType and at least its
        /// version, e.g. code ":TreadmillMeasures:1" takes ":TreadmillMeasures:1" or ":2" but not
        /// another name; otherwise error 1062 is thrown.
        /// </summary>
        protected ServiceObjectBase(IService service, string codeServiceType)
        {
            string type = service.ServiceTypeIdentifier;
            int pos = type.LastIndexOf(":");
            int codePos = codeServiceType.LastIndexOf(":");
            int serviceVersion;
            if (pos < 0 || !type.Substring(0, pos).Equals(codeServiceType.Substring(0, codePos))
                || !int.TryParse(type.Substring(pos + 1), out serviceVersion)
                || serviceVersion < int.Parse(codeServiceType.Substring(codePos + 1)))
            {
                throw new XDOPException("1062");
            }
            MyService = service;
        }

        public int MajorVersion { get { return 1; } }

        public int MinorVersion { get { return 1; } }

        public string ServiceType { get { return MyService.ServiceTypeIdentifier; } }

        public string ServiceId { get { return MyService.Id; } }

        public void LoadService()
        {
            MyService.LoadService();
        }

        public bool ServiceLoaded { get { return MyService.ServiceLoaded; } }

        public bool IsServiceOfType(string serviceType)
        {
            int pos = serviceType.LastIndexOf(":");
            return pos >= 0 && MyService.ServiceTypeIdentifier.StartsWith(serviceType.Substring(0, pos));
        }

        /// <summary>
        /// Invokes the action with the in arguments given as name, value, name, value, ...; each
        /// value boxed as the type of its description (e.g. float for r4, byte for ui1). Returns
        /// the out arguments by name.
        /// </summary>
        protected Dictionary<string, object> Invoke(string actionName, params object[] namesAndValues)
        {
            Dictionary<string, object> inArgs = new Dictionary<string, object>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                inArgs.Add((string)namesAndValues[i], namesAndValues[i + 1]);
            }
            Dictionary<string, object> outArgs = new Dictionary<string, object>();
            MyService.InvokeAction(actionName, inArgs, ref outArgs);
            return outArgs;
        }

        /// <summary>
        /// Reads the variable from the device, not from the last reported value.
        /// </summary>
        protected object Query(string variableName)
        {
            return MyService.QueryVariable(variableName);
        }

        /// <summary>
        /// The first handler of a variable subscribes it at the device; a later one is handed the
        /// last reported value at once.
        /// </summary>
        protected void AddHandler(string variableName, Delegate handler)
        {
            lock (LockEvents)
            {
                Delegate stored;
                MyEventStorage.TryGetValue(variableName, out stored);
                if (stored == null)
                {
                    MyService.AddEventCallback(XDOPServiceCallback, variableName);
                }
                else if (MyVariableValues.ContainsKey(variableName))
                {
                    Raise(handler, MyVariableValues[variableName]);
                }
                MyEventStorage[variableName] = Delegate.Combine(stored, handler);
            }
        }

        /// <summary>
        /// The last handler of a variable removed ends its subscription at the device.
        /// </summary>
        protected void RemoveHandler(string variableName, Delegate handler)
        {
            lock (LockEvents)
            {
                Delegate stored;
                if (!MyEventStorage.TryGetValue(variableName, out stored) || stored == null)
                {
                    return;
                }
                stored = Delegate.Remove(stored, handler);
                MyEventStorage[variableName] = stored;
                if (stored == null)
                {
                    MyService.RemoveEventCallback(XDOPServiceCallback, variableName);
                }
            }
        }

        private void XDOPServiceCallback(IService service, string varName, object value)
        {
            if (!service.Equals(MyService))
            {
                return;
            }
            Delegate handlers;
            lock (LockEvents)
            {
                MyVariableValues[varName] = value;
                MyEventStorage.TryGetValue(varName, out handlers);
            }
            if (handlers != null)
            {
                Raise(handlers, value);
            }
        }

        /// <summary>
        /// Calls the handlers with the value; an exception of a handler comes out as itself.
        /// </summary>
        private static void Raise(Delegate handlers, object value)
        {
            try
            {
                handlers.DynamicInvoke(value);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
