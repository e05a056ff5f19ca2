using System;
using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level2;
namespace XDOP.pelletec.service {
  ///<summary>
  /// This class implements the service HBSSetup, which has the service type urn:schemas-syneza-de:service:HBSSetup:1.
  ///</summary>
  ///<remarks>
  /// This class was generated automatically, for more information please contact your supervisor.
  ///</remarks>
  public class HBSSetup : ISHBSSetup, CodeGenerator.IServiceObjectHBSE2 {
    /// <summary>This is a private reference to the XDOP-Service.</summary>
    /// <remarks>Do not change anything on this object!</remarks>
    private XDOP.Level2.IService MyService;
    ///<summary>
    /// This string returns the service type of this object.
    ///</summary>
    public static string CodeGeneratorServiceType {
      get {
        // Fixed type string with version ":1". It is static, so it is available before any service
        // is connected.
        return "urn:schemas-syneza-de:service:HBSSetup:1";
      }
    }

    ///<summary>
    /// This string returns the service type of the connected service.
    ///</summary>
    public string ServiceType {
      get {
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
      // An empty type string never matches. A null string throws here.
      if(serviceType.Length < 1) {
        return false;
      }
      int LastColonPosition = serviceType.LastIndexOf(":");
      if(LastColonPosition < 0) {
        return false;
      }
      // Drops the version after the last colon and does a prefix match. For example,
      // "urn:schemas-syneza-de:service:HBSSetup:3" matches a connected ":1" service.
      string CompareString = serviceType.Substring(0, LastColonPosition);
      return MyService.ServiceTypeIdentifier.StartsWith(CompareString);
    }

    ///<summary>
    ///The following method loads the service
    ///</summary>
    ///<remarks>If the service is a remote service (e.g. if it's a UPnP device's service), invokeing this method will cause the service to be downloaded (the SCPD...). This step is also referred as "loading the service". Only after a service is loaded, its variables and actions are available.</remarks>
    public void LoadService() {
      // MyService is set only by a successful constructor, so this guard fires only if the field
      // was cleared afterwards.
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
        // Constant. It does not reflect the version parsed from the connected service.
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
    ///The constructor just initializes the dictionaries and checks if the connected Service has the right service type. If that's not the case a exception will occur.
    ///</summary>
    ///<param name="service">This object represents the service which can be queried for actions and variables.</param>
    public HBSSetup(XDOP.Level2.IService service) {
      // Minimum accepted major version. Identifiers ending in ":1" or higher pass; ":0" is
      // rejected.
      int ServiceMajorVersion = 1;
      // The name before the last colon must be exactly the HBSSetup type. An identifier with no
      // colon throws ArgumentOutOfRangeException from Substring before this test.
      if(!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-syneza-de:service:HBSSetup")) {
        throw new XDOPException("1062");
      }
      int ParsedMajorVersion = 0;
      // The suffix must parse as an integer. A non-numeric or empty suffix throws XDOPException
      // "1062".
      if(!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out ParsedMajorVersion)) {
        throw new XDOPException("1062");
      }
      if(ServiceMajorVersion > ParsedMajorVersion) {
        throw new XDOPException("1062");
      }
      // Assigned only after all checks pass, so a failed constructor leaves no connected service.
      MyService = service;
    }
    ///<summary>
    ///This callback is registered in XDOP as an event callback.
    ///</summary>
    ///<remarks>Changes to these events are committed by this callback.</remarks>
    private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, object value) {
      // Check if the sender is the right service.
      if(!service.Equals(MyService)) {
        // Ignores values that come from any service other than the connected one.
        return;
      }
      // This service exposes no events, so the callback only refreshes the cache with the latest
      // value per variable.
      if(MyVariableValues.ContainsKey(varName)) {
        MyVariableValues.Remove(varName);
      }
      MyVariableValues.Add(varName, value);
    }

    ///<summary>
    /// This method invokes the action GetVersion.
    ///</summary>
    public void GetVersion(ref string ID, ref string version, ref string build) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      // Arguments are matched by name in the output dictionary, not by position.
      MyService.InvokeAction("GetVersion", actionInArguments, ref actionOutArguments);
      // Each output is checked just before it is assigned. If a later one is missing, the earlier
      // ref parameters have already been overwritten when the exception is thrown.
      if(!actionOutArguments.ContainsKey("ID")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetVersion, Argument: ID");
      }
      ID = (string)actionOutArguments["ID"];
      if(!actionOutArguments.ContainsKey("version")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetVersion, Argument: version");
      }
      version = (string)actionOutArguments["version"];
      if(!actionOutArguments.ContainsKey("build")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetVersion, Argument: build");
      }
      build = (string)actionOutArguments["build"];
    }
    ///<summary>
    /// This method invokes the action GetSN.
    ///</summary>
    public void GetSN(ref uint num) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("GetSN", actionInArguments, ref actionOutArguments);
      if(!actionOutArguments.ContainsKey("num")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetSN, Argument: num");
      }
      // Unboxing cast. The value must be boxed exactly as UInt32, or it throws
      // InvalidCastException.
      num = (uint)actionOutArguments["num"];
    }

    ///<summary>
    /// This method invokes the action SetSN.
    ///</summary>
    public void SetSN(uint num) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      // Boxed as uint. The key name must match the action's argument name.
      actionInArguments.Add("num", num);
      MyService.InvokeAction("SetSN", actionInArguments, ref actionOutArguments);
    }
    ///<summary>
    /// This method invokes the action GetFieldAdj.
    ///</summary>
    public void GetFieldAdj(ref ushort factor) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("GetFieldAdj", actionInArguments, ref actionOutArguments);
      if(!actionOutArguments.ContainsKey("factor")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetFieldAdj, Argument: factor");
      }
      // Unboxing cast. The value must be boxed exactly as UInt16.
      factor = (ushort)actionOutArguments["factor"];
    }

    ///<summary>
    /// This method invokes the action SetFieldAdj.
    ///</summary>
    public void SetFieldAdj(ushort factor) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      actionInArguments.Add("factor", factor);
      MyService.InvokeAction("SetFieldAdj", actionInArguments, ref actionOutArguments);
    }
    ///<summary>
    /// This method invokes the action GetBaseFrictionOffset.
    ///</summary>
    public void GetBaseFrictionOffset(ref short offset) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("GetBaseFrictionOffset", actionInArguments, ref actionOutArguments);
      if(!actionOutArguments.ContainsKey("offset")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetBaseFrictionOffset, Argument: offset");
      }
      // Unboxing cast. The value must be boxed exactly as Int16, and the value may be negative.
      offset = (short)actionOutArguments["offset"];
    }

    ///<summary>
    /// This method invokes the action SetBaseFrictionOffset.
    ///</summary>
    public void SetBaseFrictionOffset(short offset) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      actionInArguments.Add("offset", offset);
      MyService.InvokeAction("SetBaseFrictionOffset", actionInArguments, ref actionOutArguments);
    }
    ///<summary>
    /// This method invokes the action GetSlip.
    ///</summary>
    public void GetSlip(ref byte _value, ref ushort torque) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("GetSlip", actionInArguments, ref actionOutArguments);
      // The wire argument is named "value". The C# parameter is _value, which is why the error
      // message uses a different name from the key.
      if(!actionOutArguments.ContainsKey("value")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetSlip, Argument: _value");
      }
      // Unboxing cast. The value must be boxed exactly as Byte. If "torque" turns out to be
      // missing below, _value has already been overwritten.
      _value = (byte)actionOutArguments["value"];
      if(!actionOutArguments.ContainsKey("torque")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetSlip, Argument: torque");
      }
      torque = (ushort)actionOutArguments["torque"];
    }

    ///<summary>
    /// This method invokes the action SetSlip.
    ///</summary>
    public void SetSlip(byte _value, ushort torque) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      // Sent under the wire name "value", not the parameter name _value.
      actionInArguments.Add("value", _value);
      actionInArguments.Add("torque", torque);
      MyService.InvokeAction("SetSlip", actionInArguments, ref actionOutArguments);
    }
    ///<summary>
    /// This method invokes the action GetTmRatio.
    ///</summary>
    public void GetTmRatio(ref ushort ratio) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("GetTmRatio", actionInArguments, ref actionOutArguments);
      if(!actionOutArguments.ContainsKey("ratio")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetTmRatio, Argument: ratio");
      }
      // Unboxing cast. The value must be boxed exactly as UInt16.
      ratio = (ushort)actionOutArguments["ratio"];
    }

    ///<summary>
    /// This method invokes the action SetTmRatio.
    ///</summary>
    public void SetTmRatio(ushort ratio) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      actionInArguments.Add("ratio", ratio);
      MyService.InvokeAction("SetTmRatio", actionInArguments, ref actionOutArguments);
    }
    ///<summary>
    /// This method invokes the action GetCalTable.
    ///</summary>
    public void GetCalTable(ref byte index) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("GetCalTable", actionInArguments, ref actionOutArguments);
      if(!actionOutArguments.ContainsKey("index")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetCalTable, Argument: index");
      }
      // Unboxing cast. The value must be boxed exactly as Byte, so the index is always between 0
      // and 255.
      index = (byte)actionOutArguments["index"];
    }

    ///<summary>
    /// This method invokes the action SetCalTable.
    ///</summary>
    public void SetCalTable(byte index) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      actionInArguments.Add("index", index);
      MyService.InvokeAction("SetCalTable", actionInArguments, ref actionOutArguments);
    }
    ///<summary>
    /// This method invokes the action GetIsoPID.
    ///</summary>
    public void GetIsoPID(ref float scale, ref float pValue, ref float iValue, ref float dValue) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("GetIsoPID", actionInArguments, ref actionOutArguments);
      // The four values are read in order. A missing later argument leaves the earlier ref values
      // already updated.
      if(!actionOutArguments.ContainsKey("scale")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetIsoPID, Argument: scale");
      }
      // Unboxing cast. Each value must be boxed as Single; a Double throws InvalidCastException.
      scale = (float)actionOutArguments["scale"];
      if(!actionOutArguments.ContainsKey("pValue")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetIsoPID, Argument: pValue");
      }
      pValue = (float)actionOutArguments["pValue"];
      if(!actionOutArguments.ContainsKey("iValue")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetIsoPID, Argument: iValue");
      }
      iValue = (float)actionOutArguments["iValue"];
      if(!actionOutArguments.ContainsKey("dValue")) {
        throw new Exception("An out argument couldn't be mapped, action was: GetIsoPID, Argument: dValue");
      }
      dValue = (float)actionOutArguments["dValue"];
    }

    ///<summary>
    /// This method invokes the action SetIsoPID.
    ///</summary>
    public void SetIsoPID(float scale, float pValue, float iValue, float dValue) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      // All four gains are sent together in a single action call.
      actionInArguments.Add("scale", scale);
      actionInArguments.Add("pValue", pValue);
      actionInArguments.Add("iValue", iValue);
      actionInArguments.Add("dValue", dValue);
      MyService.InvokeAction("SetIsoPID", actionInArguments, ref actionOutArguments);
    }
    ///<summary>
    /// This method invokes the action Reset.
    ///</summary>
    public void Reset() {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("Reset", actionInArguments, ref actionOutArguments);
    }

    ///<summary>
    /// This method invokes the action UpdateInit.
    ///</summary>
    public void UpdateInit() {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("UpdateInit", actionInArguments, ref actionOutArguments);
    }
    ///<summary>
    /// This method invokes the action UpdateData.
    ///</summary>
    public void UpdateData(System.Byte[] data) {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      // The array is passed to the service layer as is. A null array is added to the dictionary
      // without any check here.
      actionInArguments.Add("data", data);
      MyService.InvokeAction("UpdateData", actionInArguments, ref actionOutArguments);
    }
    ///<summary>
    /// This method invokes the action UpdateEnd.
    ///</summary>
    public void UpdateEnd() {
      System.Collections.Generic.Dictionary<string,object> actionInArguments = new System.Collections.Generic.Dictionary<string,object>();
      System.Collections.Generic.Dictionary<string,object> actionOutArguments = new System.Collections.Generic.Dictionary<string,object>();
      MyService.InvokeAction("UpdateEnd", actionInArguments, ref actionOutArguments);
    }
  }
}
