using System;
using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level2;
namespace XDOP.pelletec.service {
  ///<summary>
  /// This class implements the service HBSE2Extension, which has the service type urn:schemas-syneza-de:service:HBSE2Extension:1.
  ///</summary>
  ///<remarks>
  /// This class was generated automatically, for more information please contact your supervisor.
  ///</remarks>
  public class HBSE2Extension : ISHBSE2Extension, CodeGenerator.IServiceObjectHBSE2 {
    /// <summary>This is a private reference to the XDOP-Service.</summary>
    /// <remarks>Do not change anything on this object!</remarks>
    private XDOP.Level2.IService MyService;
    ///<summary>
    /// This string returns the service type of this object.
    ///</summary>
    public static string CodeGeneratorServiceType {
      // Fixed type string, including the version suffix ":1". It is static, so it can be read
      // without a connected service.
      get {
        return "urn:schemas-syneza-de:service:HBSE2Extension:1";
      }
    }

    ///<summary>
    /// This string returns the service type of the connected service.
    ///</summary>
    public string ServiceType {
      get {
        // Returns the connected service's own identifier. Its version suffix may be higher than
        // the ":1" reported by CodeGeneratorServiceType.
        return MyService.ServiceTypeIdentifier;
      }
    }

    ///<summary>
    /// This string returns the service id of the connected service.
    ///</summary>
    public string ServiceId {
      get {
        return MyService.Id;
      }
    }

    ///<summary>
    /// This method checks whether this object or the connected service object has the supplied service type or is of implements this service type.
    ///</summary>
    ///<param name="serviceType">This string holds the service tpye which is checked for.</param>
    ///<returns>The method returns true when the service types are matching or when the service type is a predecessor of the service type of the connected service.</returns>
    public bool IsServiceOfType(string serviceType) {
      // An empty type string never matches. A null string throws here rather than returning false.
      if(serviceType.Length < 1) {
        return false;
      }
      // Only the part before the last colon is compared, so the version is ignored. For example,
      // "urn:schemas-syneza-de:service:HBSE2Extension:5" matches a connected ":1" service, and
      // the reverse also holds.
      int LastColonPosition = serviceType.LastIndexOf(":");
      // A type string without any colon cannot be split into name and version, so it never
      // matches.
      if(LastColonPosition < 0) {
        return false;
      }
      string CompareString = serviceType.Substring(0, LastColonPosition);
      // This is a prefix test, not an equality test. A shorter name that the connected identifier
      // begins with also returns true.
      return MyService.ServiceTypeIdentifier.StartsWith(CompareString);
    }

    ///<summary>
    ///The following method loads the service
    ///</summary>
    ///<remarks>If the service is a remote service (e.g. if it's a UPnP device's service), invokeing this method will cause the service to be downloaded (the SCPD...). This step is also referred as "loading the service". Only after a service is loaded, its variables and actions are available.</remarks>
    public void LoadService() {
      // MyService is assigned only at the end of a successful constructor, so this guard fires
      // only if the field was cleared afterwards.
      if(object.ReferenceEquals(MyService, null)) {
        throw new System.NullReferenceException("You must first connect to a device!");
      }
      MyService.LoadService();
    }

    ///<summary>
    /// This property indicates whether the connected service has been already loaded (see method LoadService())
    ///</summary>
    public bool ServiceLoaded {
      get {
        if(object.ReferenceEquals(MyService, null)) {
          throw new System.NullReferenceException("You must first connect to a device!");
        }
        return MyService.ServiceLoaded;
      }
    }

    ///<summary>
    /// This property returns the major version of the used service type.
    ///</summary>
    public int MajorVersion {
      get {
        // Constant. It is not read from the connected service, even if that service reports a
        // higher major version.
        return 1;
      }
    }

    ///<summary>
    /// This property returns the minor version of the used service type.
    ///</summary>
    public int MinorVersion {
      get {
        return 1;
      }
    }

    ///<summary>
    /// This private dictionary contains the events of this service and the information if the application is subscribed to them.
    ///</summary>
    ///<remarks>
    /// If there is a subscription to an event, it is registered in XDOP. This information is necessary for locking the event handling and avoiding deadlocks.
    ///</remarks>
    private Dictionary<string,bool> SubscribedToServiceEvents = new Dictionary<string,bool>();
    ///<summary>
    /// This object is a lock object for the SubscribedToServiceEvents.
    ///</summary>
    private object LockSubscribedToServiceEvents = new object();
    ///<summary>
    /// This dictionary saves the values of all variables which were send via eventing or queried via the query method.
    ///</summary>
    private Dictionary<string,object> MyVariableValues = new Dictionary<string,object>();
    ///<summary>
    /// This lock object helps to avoid parralel asynchronous eventing execution of the same events.
    ///</summary>
    private object lockQiState = new object();

    ///<summary>
    /// This lock object helps to avoid parralel asynchronous eventing execution of the same events.
    ///</summary>
    private object lockQiCurrent = new object();

    ///<summary>
    /// This lock object helps to avoid parralel asynchronous eventing execution of the same events.
    ///</summary>
    private object lockMuxState = new object();

    ///<summary>
    /// This lock object helps to avoid parralel asynchronous eventing execution of the same events.
    ///</summary>
    private object lockUExtPS = new object();

    ///<summary>
    /// This lock object helps to avoid parralel asynchronous eventing execution of the same events.
    ///</summary>
    private object lockSOC = new object();


    ///<summary>
    /// This event is called when data for the QiState event is available.
    ///</summary>
    private OnChangeHBSE2ExtensionQiState EventStorageQiState;

    ///<summary>
    /// This event is called when data for the QiCurrent event is available.
    ///</summary>
    private OnChangeHBSE2ExtensionQiCurrent EventStorageQiCurrent;

    ///<summary>
    /// This event is called when data for the MuxState event is available.
    ///</summary>
    private OnChangeHBSE2ExtensionMuxState EventStorageMuxState;

    ///<summary>
    /// This event is called when data for the UExtPS event is available.
    ///</summary>
    private OnChangeHBSE2ExtensionUExtPS EventStorageUExtPS;

    ///<summary>
    /// This event is called when data for the SOC event is available.
    ///</summary>
    private OnChangeHBSE2ExtensionSOC EventStorageSOC;
    ///<summary>
    ///The constructor just initializes the dictionaries and checks if the connected Service has the right service type. If that's not the case a exception will occur.
    ///</summary>
    ///<param name="service">This object represents the service which can be queried for actions and variables.</param>
    public HBSE2Extension(XDOP.Level2.IService service) {
      // Every event name used by the event accessors must be present here. The add and remove
      // accessors index the dictionary directly and would throw KeyNotFoundException for a missing
      // name.
      SubscribedToServiceEvents.Add("QiState", false);
      SubscribedToServiceEvents.Add("QiCurrent", false);
      SubscribedToServiceEvents.Add("MuxState", false);
      SubscribedToServiceEvents.Add("UExtPS", false);
      SubscribedToServiceEvents.Add("SOC", false);
      // Lowest major version this wrapper accepts. Higher versions pass the check below; lower
      // ones are rejected.
      int ServiceMajorVersion = 1;
      // The text before the last colon must equal the type name exactly. If the identifier has no
      // colon, LastIndexOf returns -1 and Substring throws ArgumentOutOfRangeException instead of
      // XDOPException.
      if(!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-syneza-de:service:HBSE2Extension")) {
        throw new XDOPException("1062");
      }
      int ParsedMajorVersion = 0;
      // The text after the last colon must be a plain integer. For example, ":1" parses to 1,
      // while ":1.0" or an empty suffix fails and throws.
      if(!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out ParsedMajorVersion)) {
        throw new XDOPException("1062");
      }
      // Rejects versions below 1. For example, ":0" throws, while ":1" and ":2" are accepted.
      if(ServiceMajorVersion > ParsedMajorVersion) {
        throw new XDOPException("1062");
      }
      // Assigned last, so a rejected service never becomes connected. The dictionary entries above
      // exist either way.
      MyService = service;
    }
    ///<summary>
    ///This callback is registered in XDOP as an event callback.
    ///</summary>
    ///<remarks>Changes to these events are committed by this callback.</remarks>
    private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, object value) {
      // Check if the sender is the right service.
      if(!service.Equals(MyService)) {
        // The callback may be registered with a shared dispatcher, so values from any other
        // service object are dropped before they reach the cache.
        return;
      }
      // Remove followed by Add replaces any older value. The cache keeps only the latest value per
      // variable, which the add accessors replay to late subscribers.
      lock(LockSubscribedToServiceEvents) {
        if(MyVariableValues.ContainsKey(varName)) {
          MyVariableValues.Remove(varName);
        }
        MyVariableValues.Add(varName, value);
      }
      //check if QiState was subscribed
      if(varName.Equals("QiState") && !object.ReferenceEquals(EventStorageQiState, null)) {
        // This is an unboxing cast. The value must be boxed exactly as Byte, or it throws
        // InvalidCastException. The same applies to each Single and Byte cast below.
        EventStorageQiState((Byte)value);
      }
      //check if QiCurrent was subscribed
      if(varName.Equals("QiCurrent") && !object.ReferenceEquals(EventStorageQiCurrent, null)) {
        EventStorageQiCurrent((Single)value);
      }
      //check if MuxState was subscribed
      if(varName.Equals("MuxState") && !object.ReferenceEquals(EventStorageMuxState, null)) {
        EventStorageMuxState((Byte)value);
      }
      //check if UExtPS was subscribed
      if(varName.Equals("UExtPS") && !object.ReferenceEquals(EventStorageUExtPS, null)) {
        EventStorageUExtPS((Single)value);
      }
      //check if SOC was subscribed
      if(varName.Equals("SOC") && !object.ReferenceEquals(EventStorageSOC, null)) {
        EventStorageSOC((Byte)value);
      }
    }

    ///<summary>
    /// This method invokes the action RJ45PowerOff.
    ///</summary>
    public void RJ45PowerOff() {
      // The output dictionary is passed by ref so the service layer can fill or replace it. This
      // action returns no arguments, so it is not read afterwards.
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("RJ45PowerOff", actionInArguments, ref actionOutArguments);
    }

    ///<summary>
    /// This method invokes the action QiAllowed.
    ///</summary>
    public void QiAllowed(bool allowed) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      // The key must match the action's argument name exactly, since arguments are passed by name.
      actionInArguments.Add("allowed", allowed);
      MyService.InvokeAction("QiAllowed", actionInArguments, ref actionOutArguments);
    }
    ///<summary>
    /// This property returns the variable QiState (synchronously).
    ///</summary>
    public byte QiState {
      get {
        // Queries the service on every read. This path does not write to MyVariableValues, so the
        // value replayed to new subscribers comes only from events.
        return (byte)MyService.QueryVariable("QiState");
      }
    }

    ///<summary>
    /// How to subscribe to the event QiState:
    /// This property is a event and allows an application to receive notification when the value of the state variable changes.
    ///</summary>
    public event OnChangeHBSE2ExtensionQiState QiStateChanged {
      add {
        // Lock order is the per-event lock, then LockSubscribedToServiceEvents. The remove
        // accessor takes them in the same order; reversing one of them could deadlock two threads
        // subscribing and unsubscribing at once.
        lock(lockQiState) {
          lock(LockSubscribedToServiceEvents) {
            // Only the first subscriber registers the callback with XDOP. Later subscribers share
            // that single registration instead of adding duplicates.
            if(!SubscribedToServiceEvents["QiState"]) {
              // Registering the Callback to XDOP. Important is that the eventvariable's name is supplied correctly.
              MyService.AddEventCallback(XDOPServiceCallback, "QiState");
            } else { // Ensure that the value is actual (maybe the  service us not subscribed to the event)
              if(MyVariableValues.ContainsKey("QiState")) {
                // A late subscriber gets the last cached value at once, because the change event
                // that produced it has already been delivered. This call runs before the handler
                // is added to EventStorageQiState, so existing subscribers are not notified again.
                value((Byte)MyVariableValues["QiState"]);
              }
            }
            // mark this event as subscribed
            SubscribedToServiceEvents["QiState"] = true;
          }
          // remember the subscription
          EventStorageQiState += value;
        }
      }
      remove {
        lock(lockQiState) {
          // forget the subscription
          EventStorageQiState -= value;
          lock(LockSubscribedToServiceEvents) {
            // Removing a handler when no registration is active only updates the local delegate
            // and never calls RemoveEventCallback.
            if(SubscribedToServiceEvents["QiState"]) { // only if the service was subscribed
              // unregister at the system if no local subscribers are available
              if(object.ReferenceEquals(EventStorageQiState, null) || EventStorageQiState.GetInvocationList().Length == 0) {
                // There are no local subscribtion - so it is allowed to remove the callback.
                MyService.RemoveEventCallback(XDOPServiceCallback, "QiState");
                // Cleared so that the next add registers the callback with XDOP again instead of
                // replaying a stale cached value.
                SubscribedToServiceEvents["QiState"] = false;
              }
            }
          }
        }
      }
    }

    ///<summary>
    /// This property returns the variable QiCurrent (synchronously).
    ///</summary>
    public float QiCurrent {
      get {
        // Unboxing cast. The service must return a boxed Single, because a boxed Double would
        // throw InvalidCastException.
        return (float)MyService.QueryVariable("QiCurrent");
      }
    }

    ///<summary>
    /// How to subscribe to the event QiCurrent:
    /// This property is a event and allows an application to receive notification when the value of the state variable changes.
    ///</summary>
    public event OnChangeHBSE2ExtensionQiCurrent QiCurrentChanged {
      add {
        // Same lock order as the other accessors: the event lock first, then
        // LockSubscribedToServiceEvents.
        lock(lockQiCurrent) {
          lock(LockSubscribedToServiceEvents) {
            if(!SubscribedToServiceEvents["QiCurrent"]) {
              // Registering the Callback to XDOP. Important is that the eventvariable's name is supplied correctly.
              MyService.AddEventCallback(XDOPServiceCallback, "QiCurrent");
            } else { // Ensure that the value is actual (maybe the  service us not subscribed to the event)
              if(MyVariableValues.ContainsKey("QiCurrent")) {
                // Replays the cached value to the new handler only, before it joins the delegate.
                value((Single)MyVariableValues["QiCurrent"]);
              }
            }
            // mark this event as subscribed
            SubscribedToServiceEvents["QiCurrent"] = true;
          }
          // remember the subscription
          EventStorageQiCurrent += value;
        }
      }
      remove {
        lock(lockQiCurrent) {
          // forget the subscription
          EventStorageQiCurrent -= value;
          lock(LockSubscribedToServiceEvents) {
            // Unregisters from XDOP only when the last local handler is gone.
            if(SubscribedToServiceEvents["QiCurrent"]) { // only if the service was subscribed
              // unregister at the system if no local subscribers are available
              if(object.ReferenceEquals(EventStorageQiCurrent, null) || EventStorageQiCurrent.GetInvocationList().Length == 0) {
                // There are no local subscribtion - so it is allowed to remove the callback.
                MyService.RemoveEventCallback(XDOPServiceCallback, "QiCurrent");
                SubscribedToServiceEvents["QiCurrent"] = false;
              }
            }
          }
        }
      }
    }

    ///<summary>
    /// This property returns the variable MuxState (synchronously).
    ///</summary>
    public byte MuxState {
      get {
        return (byte)MyService.QueryVariable("MuxState");
      }
    }

    ///<summary>
    /// How to subscribe to the event MuxState:
    /// This property is a event and allows an application to receive notification when the value of the state variable changes.
    ///</summary>
    public event OnChangeHBSE2ExtensionMuxState MuxStateChanged {
      add {
        // Same lock order as the other accessors: the event lock first, then
        // LockSubscribedToServiceEvents.
        lock(lockMuxState) {
          lock(LockSubscribedToServiceEvents) {
            if(!SubscribedToServiceEvents["MuxState"]) {
              // Registering the Callback to XDOP. Important is that the eventvariable's name is supplied correctly.
              MyService.AddEventCallback(XDOPServiceCallback, "MuxState");
            } else { // Ensure that the value is actual (maybe the  service us not subscribed to the event)
              if(MyVariableValues.ContainsKey("MuxState")) {
                // Replays the cached value to the new handler only, before it joins the delegate.
                value((Byte)MyVariableValues["MuxState"]);
              }
            }
            // mark this event as subscribed
            SubscribedToServiceEvents["MuxState"] = true;
          }
          // remember the subscription
          EventStorageMuxState += value;
        }
      }
      remove {
        lock(lockMuxState) {
          // forget the subscription
          EventStorageMuxState -= value;
          lock(LockSubscribedToServiceEvents) {
            // Unregisters from XDOP only when the last local handler is gone.
            if(SubscribedToServiceEvents["MuxState"]) { // only if the service was subscribed
              // unregister at the system if no local subscribers are available
              if(object.ReferenceEquals(EventStorageMuxState, null) || EventStorageMuxState.GetInvocationList().Length == 0) {
                // There are no local subscribtion - so it is allowed to remove the callback.
                MyService.RemoveEventCallback(XDOPServiceCallback, "MuxState");
                SubscribedToServiceEvents["MuxState"] = false;
              }
            }
          }
        }
      }
    }

    ///<summary>
    /// This property returns the variable UExtPS (synchronously).
    ///</summary>
    public float UExtPS {
      get {
        // Unboxing cast. The service must return a boxed Single.
        return (float)MyService.QueryVariable("UExtPS");
      }
    }

    ///<summary>
    /// How to subscribe to the event UExtPS:
    /// This property is a event and allows an application to receive notification when the value of the state variable changes.
    ///</summary>
    public event OnChangeHBSE2ExtensionUExtPS UExtPSChanged {
      add {
        // Same lock order as the other accessors: the event lock first, then
        // LockSubscribedToServiceEvents.
        lock(lockUExtPS) {
          lock(LockSubscribedToServiceEvents) {
            if(!SubscribedToServiceEvents["UExtPS"]) {
              // Registering the Callback to XDOP. Important is that the eventvariable's name is supplied correctly.
              MyService.AddEventCallback(XDOPServiceCallback, "UExtPS");
            } else { // Ensure that the value is actual (maybe the  service us not subscribed to the event)
              if(MyVariableValues.ContainsKey("UExtPS")) {
                // Replays the cached value to the new handler only, before it joins the delegate.
                value((Single)MyVariableValues["UExtPS"]);
              }
            }
            // mark this event as subscribed
            SubscribedToServiceEvents["UExtPS"] = true;
          }
          // remember the subscription
          EventStorageUExtPS += value;
        }
      }
      remove {
        lock(lockUExtPS) {
          // forget the subscription
          EventStorageUExtPS -= value;
          lock(LockSubscribedToServiceEvents) {
            // Unregisters from XDOP only when the last local handler is gone.
            if(SubscribedToServiceEvents["UExtPS"]) { // only if the service was subscribed
              // unregister at the system if no local subscribers are available
              if(object.ReferenceEquals(EventStorageUExtPS, null) || EventStorageUExtPS.GetInvocationList().Length == 0) {
                // There are no local subscribtion - so it is allowed to remove the callback.
                MyService.RemoveEventCallback(XDOPServiceCallback, "UExtPS");
                SubscribedToServiceEvents["UExtPS"] = false;
              }
            }
          }
        }
      }
    }

    ///<summary>
    /// This property returns the variable SOC (synchronously).
    ///</summary>
    public byte SOC {
      get {
        // Unboxing cast. The service must return a boxed Byte, so the value always lies between 0
        // and 255.
        return (byte)MyService.QueryVariable("SOC");
      }
    }

    ///<summary>
    /// How to subscribe to the event SOC:
    /// This property is a event and allows an application to receive notification when the value of the state variable changes.
    ///</summary>
    public event OnChangeHBSE2ExtensionSOC SOCChanged {
      add {
        // Same lock order as the other accessors: the event lock first, then
        // LockSubscribedToServiceEvents.
        lock(lockSOC) {
          lock(LockSubscribedToServiceEvents) {
            if(!SubscribedToServiceEvents["SOC"]) {
              // Registering the Callback to XDOP. Important is that the eventvariable's name is supplied correctly.
              MyService.AddEventCallback(XDOPServiceCallback, "SOC");
            } else { // Ensure that the value is actual (maybe the  service us not subscribed to the event)
              if(MyVariableValues.ContainsKey("SOC")) {
                // Replays the cached value to the new handler only, before it joins the delegate.
                value((Byte)MyVariableValues["SOC"]);
              }
            }
            // mark this event as subscribed
            SubscribedToServiceEvents["SOC"] = true;
          }
          // remember the subscription
          EventStorageSOC += value;
        }
      }
      remove {
        lock(lockSOC) {
          // forget the subscription
          EventStorageSOC -= value;
          lock(LockSubscribedToServiceEvents) {
            // Unregisters from XDOP only when the last local handler is gone.
            if(SubscribedToServiceEvents["SOC"]) { // only if the service was subscribed
              // unregister at the system if no local subscribers are available
              if(object.ReferenceEquals(EventStorageSOC, null) || EventStorageSOC.GetInvocationList().Length == 0) {
                // There are no local subscribtion - so it is allowed to remove the callback.
                MyService.RemoveEventCallback(XDOPServiceCallback, "SOC");
                SubscribedToServiceEvents["SOC"] = false;
              }
            }
          }
        }
      }
    }


  }
}
