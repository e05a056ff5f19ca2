/*
 * Wraps a level-2 AdvertisementManager service. The constructor checks the service's type URN and
 * version, keeps the service and registers a private callback with it. The set methods pack their
 * one argument into a dictionary keyed by the argument name and forward it through InvokeAction.
 * startEvent and stopEvent callbacks coming back from the service are unpacked by name and handed
 * to the delegates assigned to startEventCallback and stopEventCallback. Assign those delegates
 * before events arrive, because an event with no delegate raises an exception back into the
 * service.
 */
namespace XDOP.schemas_galdevia_org.service {
    
    
    public class AdvertisementManager : ISAdvertisementManager , CodeGenerator.IServiceObjectBLE 
{
        
        private System.Collections.Generic.Dictionary<string, bool> SubscribedToServiceEvents = new System.Collections.Generic.Dictionary<string, bool>();
        
        private object LockSubscribedToServiceEvents =new object();
        
        private XDOP.Level2.IService MyService;
        
        private startEventCallbackDelegate MystartEventCallback;
        
        private stopEventCallbackDelegate MystopEventCallback;
        
        /// <summary>
        /// Holds the latest value per variable name, filled by XDOPServiceCallback. A new value for
        /// the same name replaces the old entry.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> MyVariableValues = new System.Collections.Generic.Dictionary<string, object>();
        
        /// <summary>
        /// This is a fixed type URN with version 1. The instance ServiceType below returns the
        /// wrapped service's own identifier instead, which may carry any higher version the
        /// constructor accepted.
        /// </summary>
        public static string CodeGeneratorServiceType {
            get {
                return "urn:schemas-galdevia-org:service:AdvertisementManager:1";
            }
        }
        
        public string ServiceType {
            get {
                return MyService.ServiceTypeIdentifier;
            }
        }
        
        public string ServiceId {
            get {
                return MyService.Id;
            }
        }
        
        /// <summary>
        /// Only the part before the last colon is compared, so the version suffix is ignored. For
        /// "urn:schemas-galdevia-org:service:AdvertisementManager:3" the base is
        /// "urn:schemas-galdevia-org:service:AdvertisementManager", and the result is true when the
        /// wrapped type starts with it. An empty string or one without a colon gives false.
        /// </summary>
        public bool IsServiceOfType(string serviceType) {
            if ((serviceType.Length < 1)) {
                return false;
            }
            int i = serviceType.LastIndexOf(":");
            if ((i < 0)) {
                return false;
            }
            string baseType = serviceType.Substring(0, i);
            return MyService.ServiceTypeIdentifier.StartsWith(baseType);
        }
        
        /// <summary>
        /// Forwards to the wrapped service. The check turns a missing service into a
        /// NullReferenceException with a connect-first message.
        /// </summary>
        public void LoadService() {
            if ((MyService == null)) {
                throw new System.NullReferenceException("You must first connect to a device!");
            }
            MyService.LoadService();
        }
        
        public bool ServiceLoaded {
            get {
                if ((MyService == null)) {
                    throw new System.NullReferenceException("You must first connect to a device!");
                }
                return MyService.ServiceLoaded;
            }
        }
        
        public int MajorVersion {
            get {
                return 1;
            }
        }
        
        public int MinorVersion {
            get {
                return 1;
            }
        }
        
        public startEventCallbackDelegate startEventCallback {
            get {
                return MystartEventCallback;
            }
            set {
                MystartEventCallback = value;
            }
        }
        
        public stopEventCallbackDelegate stopEventCallback {
            get {
                return MystopEventCallback;
            }
            set {
                MystopEventCallback = value;
            }
        }
        
        /// <summary>
        /// The service is accepted only if its type, split at the last colon, has exactly the
        /// AdvertisementManager URN before the colon and an integer of at least 1 after it. For
        /// example ":1" and ":2" pass, while ":0" or ":v1" throw XDOPException. A type with no
        /// colon makes LastIndexOf return -1, so Substring throws ArgumentOutOfRangeException
        /// first.
        /// </summary>
        public AdvertisementManager(XDOP.Level2.IService service) {
            int minorVersion = 1;
            if (!(service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:AdvertisementManager"))) {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            int minorVersionFromService;
            if (!(int.TryParse(service.ServiceTypeIdentifier.Substring((service.ServiceTypeIdentifier.LastIndexOf(":") + 1)), out minorVersionFromService))) {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            if ((minorVersion > minorVersionFromService)) {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            // MyService must be assigned before the callback is registered, because
            // AddServiceCallbackMethod calls SetCallbackMethod on it.
            MyService = service;
            this.AddServiceCallbackMethod();
        }
        
        private void AddServiceCallbackMethod() {
            MyService.SetCallbackMethod(new XDOP.Level2.ICallbackMethod(MyXDOPServiceCallbackMethod));
        }
        
        /// <summary>
        /// Dispatches a service callback by name, with argumentsOut set to an empty dictionary
        /// first. Arguments are read by key and unboxed to exact types. A missing key therefore
        /// throws KeyNotFoundException, and a differently boxed value, such as an int where a byte
        /// is expected, throws InvalidCastException.
        /// </summary>
        private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, System.Collections.Generic.Dictionary<string, object> argumentsIn, out System.Collections.Generic.Dictionary<string, object> argumentsOut) {
            argumentsOut = new System.Collections.Generic.Dictionary<string, object>();
            if (callbackName.Equals("startEvent")) {
                if ((startEventCallback != null)) {
                    startEventCallback(((byte)(argumentsIn["Err"])), ((string)(argumentsIn["CompleteName"])), ((byte[])(argumentsIn["UUIDs"])), ((byte[])(argumentsIn["MissingUUIDs"])), ((bool)(argumentsIn["Complete"])));
                    return;
                }
                // A known event with no delegate assigned throws NoCallbackRegisteredException. An
                // unknown callback name falls through to the plain Exception at the end.
                throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
            }
            if (callbackName.Equals("stopEvent")) {
                if ((stopEventCallback != null)) {
                    stopEventCallback(((byte)(argumentsIn["Reason"])));
                    return;
                }
                throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
            }
            throw new System.Exception("Callback not found!");
        }
        
        /// <summary>
        /// Notifications for any other service instance are ignored. An existing entry is removed
        /// first because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, object value) {
            if(!(service.Equals(MyService))) { return; }
            if ((MyVariableValues.ContainsKey(varName) == true)) {
                MyVariableValues.Remove(varName);
            }
            MyVariableValues.Add(varName, value);
        }
        
        /// <summary>
        /// Each action passes its argument under the action's argument name ("Enable" here), plus
        /// an empty output dictionary by ref. Nothing returned in that dictionary is read.
        /// </summary>
        public void setEnabled(bool Enable) {
            System.Collections.Generic.Dictionary<string, object> _in = new System.Collections.Generic.Dictionary<string, object> {
                {
                    "Enable", 
                    Enable}            };
            System.Collections.Generic.Dictionary<string, object> _out = new System.Collections.Generic.Dictionary<string, object>();
            MyService.InvokeAction("setEnabled", _in, ref _out);
        }
        
        public void setAppearance(ushort Appearance) {
            System.Collections.Generic.Dictionary<string, object> _in = new System.Collections.Generic.Dictionary<string, object> {
                {
                    "Appearance", 
                    Appearance}            };
            System.Collections.Generic.Dictionary<string, object> _out = new System.Collections.Generic.Dictionary<string, object>();
            MyService.InvokeAction("setAppearance", _in, ref _out);
        }
        
        /// <summary>
        /// UUIDs go out as one raw byte array, the same form in which the startEvent callback
        /// delivers them.
        /// </summary>
        public void setServiceUUIDs(byte[] UUIDs) {
            System.Collections.Generic.Dictionary<string, object> _in = new System.Collections.Generic.Dictionary<string, object> {
                {
                    "UUIDs", 
                    UUIDs}            };
            System.Collections.Generic.Dictionary<string, object> _out = new System.Collections.Generic.Dictionary<string, object>();
            MyService.InvokeAction("setServiceUUIDs", _in, ref _out);
        }
        
        public void setCompleteName(string Name) {
            System.Collections.Generic.Dictionary<string, object> _in = new System.Collections.Generic.Dictionary<string, object> {
                {
                    "Name", 
                    Name}            };
            System.Collections.Generic.Dictionary<string, object> _out = new System.Collections.Generic.Dictionary<string, object>();
            MyService.InvokeAction("setCompleteName", _in, ref _out);
        }
    }
}
