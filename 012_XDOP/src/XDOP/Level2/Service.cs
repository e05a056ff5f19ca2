/*
 * Wraps one service of a device. It loads the service description, from the description cache or
 * else from the core, into lookup tables of state variables and actions keyed by name. It then
 * turns name-based calls into index-based calls on the core singleton, each carrying the transport
 * identifier and service index, which also define equality and hash. Event callbacks are kept per
 * variable index: the first one added subscribes the service for all its variables, and change
 * events are converted to typed values for the callbacks of that variable. Calls from the device
 * reach a user-supplied callback method through one registered handler, and Services is a
 * read-only collection of these services keyed by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Level1;
using XDOP.Core.Description;

namespace XDOP.Level2
{
    public class Service : IService
    {
        /// <summary>
        /// Maps a variable index to the callbacks registered for it; the dictionary itself is the
        /// lock object for every read and write of the subscriptions.
        /// </summary>
        private Dictionary<int, List<IServiceCallback>> Subscriptions;
        /// <summary>
        /// Together with MyServiceIndex, identifies this service in every core call and in Equals
        /// and GetHashCode.
        /// </summary>
        private int MyTransportIdentifier;
        private int MyServiceIndex;
        private string MyId;
        private string MyServiceTypeIdentifier;
        private XDOP.Core.Description.ServiceDescription MyXDOPServiceDescription;
        private Dictionary<string, ServiceAction> MyActions;
        private Dictionary<string, XDOP.Core.Description.Variable> MyStateVariables;
        private bool MyServiceLoaded;
        private XDOP.Core.Core core;
        private IDevice MyDevice;

        public bool ServiceLoaded { get { return  MyServiceLoaded; } }

        /// <summary>
        /// Guards the check of ServiceLoaded and the description fetch in LoadService.
        /// </summary>
        private object lockLoad = new Object();

        /// <summary>
        /// Service type and id are first taken from the device's service entry; LoadService later
        /// replaces the type with the one in the description. A description passed in is used as
        /// is; with null, LoadService fetches one. Either way the tables are loaded before the
        /// constructor returns.
        /// </summary>
        internal Service(IDevice device, XDOP.Core.Description.Service serviceInfo, int transportIdentifier, int serviceIndex,  XDOP.Core.Description.ServiceDescription serviceDescription)
        {
            core = XDOP.Core.Core.GetInstance;
            MyTransportIdentifier = transportIdentifier;
            MyDevice = device;
            MyXDOPServiceDescription = serviceDescription;
            MyServiceIndex = serviceIndex;

            Subscriptions = new Dictionary<int, List<IServiceCallback>>();
            MyActions = new Dictionary<string, ServiceAction>();
            MyStateVariables = new Dictionary<string, Variable>();

            MyServiceTypeIdentifier = serviceInfo.ServiceType;

            MyId = serviceInfo.ServiceId;
            if (MyXDOPServiceDescription != null)
            {
                LoadService();
                MyServiceLoaded = true;
            }
            else
                LoadService();
        }

        /// <summary>
        /// Fills the variable and action tables from the description, fetching the description
        /// first if none is set. ServiceLoaded is checked inside the lock, so a call after a
        /// completed load returns at once. Duplicate variable names, duplicate argument indices
        /// within one action and duplicate action names each raise XDOPException.
        /// </summary>
        public void LoadService()
        {
            lock (lockLoad)
            {
                if (ServiceLoaded)
                    return;
                if (MyXDOPServiceDescription == null)
                {
                    // The description cache is asked first, by service index and device type; only
                    // if it returns null is the description requested from the core for this
                    // transport and service.
                    MyXDOPServiceDescription = (ServiceDescription)XDOP.Core.Description.DescriptionCache.GetInstance.GetDescription(MyServiceIndex, XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription, MyDevice.Type);
                    if (MyXDOPServiceDescription == null)
                        MyXDOPServiceDescription = (ServiceDescription)core.GetDescription(MyTransportIdentifier, MyServiceIndex, XDOP.Core.Description.Description.DescriptionTypes.ServiceDescription);
                }
            }
            MyServiceTypeIdentifier = MyXDOPServiceDescription.ServiceType;
            List<Variable> varsList = MyXDOPServiceDescription.variableList;
            foreach (Variable var in varsList)
            {
                if (MyStateVariables.ContainsKey(var.Name))
                {
                    XDOPException ex = new XDOPException("variables already contains variable with name: " + var.Name + ", Service: " + MyServiceTypeIdentifier);
                    throw ex;
                }
                // Stores a new Variable built from the description's fields rather than the
                // description's own object.
                MyStateVariables.Add(var.Name, new Variable(var.VariableIndex, var.Name, var.DataType, var.Flags));
            }

            List<XDOP.Core.Description.Action> actionsList = MyXDOPServiceDescription.ActionList;
            foreach(XDOP.Core.Description.Action action in actionsList)
            {
                ServiceAction serviceAction = new ServiceAction(action.Name, action.ActionIndex);
                List<Argument> argumentsList = action.ArgumentList;
                // Arguments are keyed by index so they can be re-emitted in ascending index order;
                // indices 2, 0, 1 become 0, 1, 2 in InArgs and OutArgs. InvokeAction builds the
                // call and reads the results in this order.
                Dictionary<int, Argument> argdict = new Dictionary<int, Argument>();
                foreach(Argument arg in argumentsList)
                {
                    if(argdict.ContainsKey(arg.ArgumentIndex))
                    {
                        XDOPException ex = new XDOPException("Arguments already contains argument with same index: " + arg.ArgumentIndex + ", name: " + arg.Name + ", action: " + action.Name + ", service: " + ServiceTypeIdentifier);
                        throw ex;
                    }
                    argdict.Add(arg.ArgumentIndex, arg);
                }
                List<int> keyList = new List<int>(argdict.Keys);
                keyList.Sort();
                foreach(int argIndex in keyList)
                {
                    Argument currentArgument = argdict[argIndex];
                    Level2Argument arg = null;

                    if (arg == null)
                        arg = new Level2Argument(currentArgument.Name, currentArgument.ArgumentIndex, null, currentArgument.DataType);
                    // Any direction other than In is treated as an out argument.
                    if (currentArgument.Direction == Argument.DirectionEnum.In)
                    {
                        serviceAction.InArgs.Add(arg);
                    }
                    else
                    {
                        serviceAction.OutArgs.Add(arg);
                    }
                }
                if(MyActions.ContainsKey(serviceAction.Name))
                {
                    XDOPException ex = new XDOPException("Actions already contains action with same name: "+ serviceAction.Name + ", service: " + ServiceTypeIdentifier);
                    throw ex;
                }
                MyActions.Add(serviceAction.Name, serviceAction);
            }
            MyServiceLoaded = true;
        }

       public string Id
        {
            get
            {
                return MyId;
            }
        }

        public string ServiceTypeIdentifier
        {
            get
            {
                return  MyServiceTypeIdentifier;
            }
        }

        /// <summary>
        /// Drops the callback from the named variable's list under the subscriptions lock and
        /// removes the list once it is empty. The index array passed to the core lists every state
        /// variable, the same set AddEventCallback subscribes with.
        /// </summary>
        public void RemoveEventCallback(IServiceCallback callback, string variableName)
        {
            Variable variable = null;
            lock (Subscriptions)
            {
                int[] variableIndices = new int[ServiceDescription.variableList.Count];
                int i = 0;

                foreach (Variable var in MyStateVariables.Values)
                {
                    variableIndices[i++] = var.VariableIndex;
                    if (var.Name == variableName)
                    {
                        variable = var;
                    }
                }

                if (Subscriptions.ContainsKey(variable.VariableIndex))
                {
                    if (Subscriptions[variable.VariableIndex].Contains(callback))
                        Subscriptions[variable.VariableIndex].Remove(callback);
                    if (Subscriptions[variable.VariableIndex].Count == 0)
                        Subscriptions.Remove(variable.VariableIndex);
                }
                // The device subscription is dropped only when no variable has an entry at all; an
                // emptied callback list removes its entry.
                if (Subscriptions.Count == 0)
                {
                    XDOP.Core.Core.GetInstance.UnSubscribeFromEvents(MyTransportIdentifier, MyServiceIndex, variableIndices, new EventHandler<VariableChangedEventArgs>(EventCallbackXDOP));
                }
            }
        }

        /// <summary>
        /// Registers a callback for one variable by name and throws InvalidArgumentException if the
        /// description has no such variable. It subscribes with the core only when the
        /// subscriptions were empty, and then for all variable indices at once, so later callbacks
        /// on any variable reuse that one subscription.
        /// </summary>
        public void AddEventCallback(IServiceCallback callback, string variableName)
        {
            if (!ServiceLoaded)
                LoadService();
            bool variableCollectionexists = true;
            bool subscribe = false;
            // -1 marks that no variable name matched.
            int varindex = -1;
            int[] variableIndices = new int[ServiceDescription.variableList.Count];
            int i = 0;

            foreach (Variable var in ServiceDescription.variableList)
            {
                variableIndices[i++] = var.VariableIndex;
                if (var.Name == variableName)
                {
                    varindex = var.VariableIndex;
                }
            }
            if (varindex == -1)
                throw new InvalidArgumentException("Variable not found");

            lock (Subscriptions)
            {
                if (!Subscriptions.ContainsKey(varindex))
                {
                    variableCollectionexists = false;
                    // Decided while the lock is held and before the new entry is added, so only
                    // the call that finds the dictionary empty subscribes.
                    subscribe = Subscriptions.Count == 0;
                    Subscriptions.Add(varindex, new List<IServiceCallback>());
                }
            }
            lock (Subscriptions)
            {
                // The callback is added before subscribing, so it is already in place if an event
                // arrives during the subscription call.
                Subscriptions[varindex].Add(callback);
            }
            try
            {
                lock (Subscriptions)
                {
                    if (subscribe)
                        XDOP.Core.Core.GetInstance.SubscribeToEvents(MyTransportIdentifier, MyServiceIndex, variableIndices, new EventHandler<VariableChangedEventArgs>(EventCallbackXDOP));
                }
            }
            catch (Exception)
            {
                // If subscribing fails, an entry this call created is removed again, along with
                // the callback just added, before the exception is rethrown. An entry that existed
                // before is left in place.
                if (!variableCollectionexists)
                {
                    lock (Subscriptions)
                    {
                        Subscriptions.Remove(varindex);
                    }
                }
                throw;
            }

        }

        /// <summary>
        /// Checks the named in arguments against the action's declaration and converts each to
        /// bytes in ascending index order. It then invokes the action on the core and converts the
        /// returned byte values, by the out arguments' declared types, into argumentsOut. The
        /// caller's dictionary must not already hold an out argument's name, since Dictionary.Add
        /// throws on a duplicate key.
        /// </summary>
        public void InvokeAction(string bstrActionName, Dictionary<string, object> argumentsIn, ref Dictionary<string, object> argumentsOut)
        {
            if (!ServiceLoaded)
                LoadService();
            if (!MyActions.ContainsKey(bstrActionName))
                throw new XDOPException("Action not found, was: '" + bstrActionName + "'");
            ServiceAction currentAction = MyActions[bstrActionName];

            List<Level1Argument> argumentsInList = new List<Level1Argument>();

            // The count must match exactly, so together with the name check below every declared
            // in argument is present and no extra one is.
            if (currentAction.InArgs.Count != argumentsIn.Count)
                throw new XDOPException("Invalid in args count expected: "+ currentAction.InArgs.Count + ", but was: "+ argumentsIn.Count);
            foreach (Level2Argument arg in currentAction.InArgs)
            {
                if (!argumentsIn.ContainsKey(arg.Name))
                    throw new XDOPException("inarg not found: name: '" + arg.Name + "'");
                // The value is stored on a per-call copy of the argument, so concurrent calls of
                // one action do not write the same object.
                Level2Argument callArg = new Level2Argument(arg.Name, arg.Index, argumentsIn[arg.Name], arg.DataType);
                Level1Argument larg = new Level1Argument(arg.Index, callArg.GetByteValue());
                argumentsInList.Add(larg);
            }
            List<Level1Argument> argumentsOutList = XDOP.Core.Core.GetInstance.InvokeAction(MyTransportIdentifier, MyServiceIndex, currentAction.Index, argumentsInList);

            // Create Dictionary
            if(currentAction.OutArgs.Count != argumentsOutList.Count)
            {
                throw new XDOPException("Outargs expected: " + currentAction.OutArgs.Count + ", Received: "+ argumentsOutList.Count);
            }

            List<Level2Argument> outargs = currentAction.OutArgs;
            foreach(Level2Argument arg in outargs)
            {
                // The position in the returned list is the out argument's index minus the number
                // of in arguments. With two in arguments (indices 0 and 1), an out argument of
                // index 2 reads entry 0 and index 3 reads entry 1; an index that lands past the
                // end throws.
                if(arg.Index-argumentsIn.Count >= argumentsOutList.Count)
                {
                    throw new XDOPException("Argument Indices wrong");
                }
                argumentsOut.Add(arg.Name,XDOP.Core.DataType.ValueFromByteArray(arg.DataType, argumentsOutList[arg.Index - argumentsInList.Count].Value.RawValue));
            }
        }

        /// <summary>
        /// Converts the value to bytes by the variable's declared data type and writes it through
        /// the core. An unknown name throws XDOPException carrying just the name, and a negative
        /// index throws one with an empty message.
        /// </summary>
        public void UpdateVariable(string bstrVariableName, object newValue)
        {
            if (!ServiceLoaded)
                LoadService();
            if (!MyStateVariables.ContainsKey(bstrVariableName))
            {
                throw new XDOPException(bstrVariableName);
            }
            Variable var = MyStateVariables[bstrVariableName];
            if (var.VariableIndex < 0)
                throw new XDOPException("");
            XDOPValue value = new XDOPValue(XDOP.Core.DataType.ByteArrayFromValue(var.DataType, newValue));
            XDOP.Core.Core.GetInstance.UpdateVariable(MyTransportIdentifier, MyServiceIndex, var.VariableIndex, value);
        }

        /// <summary>
        /// Reads the current bytes from the core and converts them by the variable's declared type;
        /// unknown names throw as in UpdateVariable.
        /// </summary>
        public object QueryVariable(string bstrVariableName)
        {
            if (!ServiceLoaded)
                LoadService();
            if (!MyStateVariables.ContainsKey(bstrVariableName))
            {
                throw new XDOPException(bstrVariableName);
            }
            Variable var = MyStateVariables[bstrVariableName];
            if (var.VariableIndex < 0)
                throw new XDOPException("variable index must be >= 0");
            XDOPValue value = XDOP.Core.Core.GetInstance.QueryVariable(MyTransportIdentifier, MyServiceIndex, var.VariableIndex);
            return XDOP.Core.DataType.ValueFromByteArray(var.DataType, value.RawValue);
        }

        /// <summary>
        /// Handles change events from the core: it finds the state variable by index and ignores
        /// events for unknown indices or indices without callbacks. The callback list is copied
        /// under the lock and invoked outside it, so the list can change while callbacks run
        /// without disturbing the iteration.
        /// </summary>
        private void EventCallbackXDOP(Object sender, VariableChangedEventArgs e)
        {
            XDOP.Core.Description.Variable var = null;
            foreach (XDOP.Core.Description.Variable var_ in MyStateVariables.Values)
            {
                if (var_.VariableIndex == e.VarIndex)
                {
                    var = var_;
                    break;
                }
            }
            if (var == null)
                return; // nicht gefunden

            List<IServiceCallback> failedCallbacks = null;
            List<IServiceCallback> allCallbacks = null;

            lock (Subscriptions)
            {
                foreach (int i in Subscriptions.Keys)
                {
                    if (i == e.VarIndex)
                    {
                        allCallbacks = new List<IServiceCallback>(Subscriptions[i]);
                    }
                }
            }
            if (allCallbacks == null)
                return;

            foreach(IServiceCallback callback in allCallbacks){
                try
                {
                    // A trial conversion: if the value cannot be converted (format, cast, XDOP or
                    // invalid-argument errors), that callback is skipped, and any other exception
                    // propagates out of the handler. The conversion is repeated for each callback.
                    XDOP.Core.DataType.ValueFromByteArray(var.DataType, e.VarValue.RawValue);
                }
                catch (Exception ex)
                {
                    if (ex is System.FormatException || ex is System.InvalidCastException || ex is XDOPException || ex is Core.Exception.InvalidArgumentException)
                    {
                        continue;
                    }
                    else
                        throw;
                }
                    try
                {
                    // A callback that throws TargetInvocationException is collected and removed
                    // from this variable's list after the loop; other exceptions from a callback
                    // propagate and stop the remaining callbacks.
                    callback(this, var.Name, XDOP.Core.DataType.ValueFromByteArray(var.DataType, e.VarValue.RawValue));
                }
                catch (System.Reflection.TargetInvocationException)
                {
                    if (failedCallbacks == null)
                        failedCallbacks = new List<IServiceCallback>();
                    failedCallbacks.Add(callback);
                }
            }
            if (failedCallbacks != null)
            {
                foreach (IServiceCallback failedCallback in failedCallbacks)
                {
                    lock (Subscriptions)
                    {
                        if (Subscriptions.ContainsKey(e.VarIndex))
                            Subscriptions[e.VarIndex].Remove(failedCallback);
                    }
                }
                failedCallbacks.Clear();
                failedCallbacks = null;
            }
        }

        /// <summary>
        /// Two services are equal when both transport identifier and service index match;
        /// GetHashCode combines the same two fields.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is Service))
                return false;
            Service service = ((Service)obj);
            return service.MyTransportIdentifier == MyTransportIdentifier && service.MyServiceIndex == MyServiceIndex;
        }

        public XDOP.Core.Description.ServiceDescription ServiceDescription
        {
            get
            {
                return MyXDOPServiceDescription;
            }
        }

        public override int GetHashCode()
        {
            // Transport 2 and service index 5 give 205. Equal services always get equal hashes,
            // since both methods use only these two fields.
            return (MyTransportIdentifier * 100 + MyServiceIndex);
        }

        public IDevice Device
        {
            get
            {
                return MyDevice;
            }
        }

        private bool CallbackSet = false;
        private ICallbackMethod MyCallbackMethod = null;

        /// <summary>
        /// Registers ServiceCallbackMethod with the core only on the first call; later calls just
        /// replace the user method it forwards to.
        /// </summary>
        public void SetCallbackMethod(ICallbackMethod method)
        {
            if (!this.CallbackSet)
            {
                CallbackSet = true;
                XDOP.Core.Core.GetInstance.AddCallbackMethod(MyTransportIdentifier, MyServiceIndex, ServiceCallbackMethod);
            }
            MyCallbackMethod = method;
        }

        /// <summary>
        /// Handles calls the device makes into this service. For each callback description whose
        /// index matches, it converts the incoming byte arguments to values and calls the user
        /// method. It then converts the named out values returned back to bytes tagged with their
        /// argument indices.
        /// </summary>
        public void ServiceCallbackMethod(int serviceIndex, int callbackIndex, List<Level1Argument> args, out List<Level1Argument> outArgs)
        {
            outArgs = new List<Level1Argument>();
            foreach (XDOP.Core.Description.Action action in MyXDOPServiceDescription.CallbackList)
            {
                if (action.ActionIndex == callbackIndex)
                {
                    Dictionary<string, object> inargs = new Dictionary<string, object>();
                    Dictionary<string, object> outargs = new Dictionary<string, object>();
                    int counter = 0;
                    // Incoming arguments are matched by position, not index: the nth received
                    // argument takes the name and type of the nth entry in the callback's
                    // ArgumentList. With a declared list (a, b), the first received value is
                    // stored as a.
                    foreach (Level1Argument arg in args)
                    {
                        XDOP.Core.Description.Argument arg_ = action.ArgumentList[counter];
                        counter++;
                        XDOP.Core.DataType datatype = arg_.DataType;
                        inargs.Add(arg_.Name, XDOP.Core.DataType.ValueFromByteArray(datatype, arg.Value.RawValue));
                    }
                    if (MyCallbackMethod != null)
                        MyCallbackMethod(MyId, MyXDOPServiceDescription.ServiceType, action.Name, inargs, out outargs);
                    // Every declared Out argument must have a value under its name in the returned
                    // dictionary, since the indexer throws on a missing key.
                    foreach (XDOP.Core.Description.Argument arg in action.ArgumentList)
                    {
                        if (arg.Direction == XDOP.Core.Description.Argument.DirectionEnum.Out)
                        {
                            XDOP.Core.DataType datatype = arg.DataType;
                            outArgs.Add(new Level1Argument(arg.ArgumentIndex, XDOP.Core.DataType.ByteArrayFromValue(datatype, outargs[arg.Name])));

                        }
                    }
                }
            }
        }

        public void UnsetCallbackMethod(ICallbackMethod method)
        {
            // Removing a callback method is not supported; every call throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Read-only view of services keyed by service id; the dictionary passed in is stored as given.
    /// </summary>
    internal class Services : IServices, System.Collections.IEnumerable
    {
        private Dictionary<string, Service> ServiceList;

        internal Services(Dictionary<string, Service> services)
        {
            ServiceList = services;
        }

        public IService this[string bstrServiceId]
        {
            get
            {
                // Any lookup failure, including an unknown id, is turned into an XDOPException
                // with an empty message.
                try
                {
                    return ServiceList[bstrServiceId];
                }
                catch (Exception)
                {
                    throw new XDOPException("");
                }
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the Service values, not the id keys.
            return (System.Collections.IEnumerator)ServiceList.Values.GetEnumerator();
        }

        public int Count { get { return ServiceList.Count; } }
    }
}
