/*
 * Typed wrapper over one level-2 service of the control type. Each action packs its inputs into a
 * name-keyed dictionary, calls InvokeAction and reads any outputs back by name with an exact
 * unboxing cast. The variables Power, Rev and Torque can be read on demand through QueryVariable
 * or followed through change events: adding the first handler registers XDOPServiceCallback for
 * that variable, and the callback caches the last value and raises the matching event. Later
 * subscribers receive the cached value immediately. The constructor validates the service before
 * storing it.
 */
using System;
using System.Collections.Generic;
using XDOP;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Level2;

namespace XDOP.schemas_syneza_de.service {
    public interface ISHBSControl {
    }


    
    public class HBSControl : ISHBSControl, HBS_E1.IServiceObject {

        /// <summary>
        /// Set only by the constructor after the type and version checks pass; every action and
        /// property goes through it.
        /// </summary>
        private Level2.IService MyService = null;
        
        #region GetMode

        
        /// <summary>
        /// <param name="mode"></param>
        /// <param name="param"></param>
        /// </summary>
        public void  GetMode(ref byte mode,   ref ushort param ) {
            // Sends no inputs and ignores the incoming ref values. Both outputs must be present
            // and must be boxed exactly as byte and ushort, because unboxing to another numeric
            // type throws InvalidCastException even when the value would fit.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
        // The output dictionary is passed by ref, so the service may replace it; the lookups below
        // read whatever it holds after the call.
        MyService.InvokeAction("GetMode", ArgumentsIn, ref ArgumentsOut);
        if (!ArgumentsOut.ContainsKey("mode")) throw new Exception("An out argument couldn't be mapped, action was: GetMode, Argument: mode");
        mode = (byte)ArgumentsOut["mode"];
        // If mode was present but param is missing, the caller's mode has already been overwritten
        // before this throws.
        if (!ArgumentsOut.ContainsKey("param")) throw new Exception("An out argument couldn't be mapped, action was: GetMode, Argument: param");
        param = (ushort)ArgumentsOut["param"];
        }
        #endregion
        
        #region SetFieldCurrent

        
        /// <summary>
        /// <param name="current"></param>
        /// </summary>
        public void  SetFieldCurrent(ushort current) {
            // The dictionary key is the argument name sent to the service, and the value goes in
            // boxed as ushort. Any outputs the action returns are ignored.
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("current", current); 
            MyService.InvokeAction("SetFieldCurrent", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region SetPower

        
        /// <summary>
        /// <param name="power"></param>
        /// </summary>
        public void  SetPower(ushort power) {
            // Same single-input pattern, keyed "power".
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("power", power); 
            MyService.InvokeAction("SetPower", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region SetRev

        
        /// <summary>
        /// <param name="rev"></param>
        /// </summary>
        public void  SetRev(ushort rev) {
            // Same single-input pattern, keyed "rev".
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("rev", rev); 
            MyService.InvokeAction("SetRev", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region SetTorque

        
        /// <summary>
        /// <param name="torque"></param>
        /// </summary>
        public void  SetTorque(ushort torque) {
            // Same single-input pattern, keyed "torque".
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
            ArgumentsIn.Add("torque", torque); 
            MyService.InvokeAction("SetTorque", ArgumentsIn, ref ArgumentsOut); 
        }
        #endregion
        
        #region Variables
        
        /// <summary>
        /// </summary>
        public static string CodeGeneratorServiceType {
            get {
                // The constructor compares a service's type against the part of this URN before
                // its last colon, and requires its major version to be at least 1.
                return "urn:schemas-syneza-de:service:HBSControl:1";
            }
        }
        #endregion

        #region IService members

        
        public string ServiceType { 
            get {
                return this.MyService.ServiceTypeIdentifier;
            }
        }

        public string ServiceId { 
            get {
                return this.MyService.Id;
            }
        }

        /// <summary>
        /// Strips the version after the argument's last colon and tests whether the own type starts
        /// with the rest. For example, "urn:x:service:HBSControl:2" becomes
        /// "urn:x:service:HBSControl", so any version of the same type matches. An empty string or
        /// one without a colon returns false.
        /// </summary>
        public bool IsServiceOfType(string serviceType) {
            if (serviceType.Length < 1) return false;
            int idx = serviceType.LastIndexOf(":");
            if (idx < 0) return false;
            string myType = serviceType.Substring(0, idx);
            return this.MyService.ServiceTypeIdentifier.StartsWith(myType);
        }

        #endregion


        #region IRawService members

        public void LoadService() {
            if (this.MyService == null) throw new NullReferenceException("You must first connect to a device!");
            MyService.LoadService();
        }
        
        public bool ServiceLoaded {
            get {
                if (this.MyService == null) throw new NullReferenceException("You must first connect to a device!");
                return MyService.ServiceLoaded;
            }
        }

        /// <summary>
        /// Fixed values that do not depend on the version of the wrapped service.
        /// </summary>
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

        #endregion

        /// <summary>
        /// Ignores both arguments and simply loads the service.
        /// </summary>
        private void MyLoadServiceCallback(string serviceId, bool startLoading) {
            if (this.MyService == null) throw new NullReferenceException("You must first connect to a device!");
            MyService.LoadService();
        }
        
        
                 /// <summary/>
        public event OnChangeHBSControlPower PowerChanged {
            
                                        // The per-event lock is taken before the shared
                                        // subscription lock; remove and the other events keep the
                                        // same order. The first handler registers the service
                                        // callback for "Power". Once the variable is registered
                                        // and a value is cached, each new handler is invoked at
                                        // once with that value, while both locks are still held
                                        // and before it joins the multicast list.
                                        add {
                    lock (lockPower) {
                        lock (LockSubscribedToServiceEvents) {
                            if (SubscribedToServiceEvents["Power"] == false) {
                                MyService.AddEventCallback(new Level2.IServiceCallback(XDOPServiceCallback), "Power");
                            } else if (MyVariableValues.ContainsKey("Power")){
                                value((System.UInt16) MyVariableValues["Power"]); //execute now
                            }
                            SubscribedToServiceEvents["Power"] = true;
                        } //end lock
                        EventStoragePower += value;
                    } //end lock
            }
                        // After "-=" removes the last handler, the delegate field becomes null,
                        // which triggers removal of the service callback. A fresh delegate for the
                        // same method and instance compares equal to the one that was registered.
                        remove {
                    lock (lockPower) {
                        EventStoragePower -= value;
                        lock (LockSubscribedToServiceEvents) {
                            if (SubscribedToServiceEvents["Power"]) {
                                if ((EventStoragePower == null) || (EventStoragePower.GetInvocationList().Length == 0)) {                         
                                    MyService.RemoveEventCallback(new Level2.IServiceCallback(XDOPServiceCallback), "Power");
                                    SubscribedToServiceEvents["Power"] = false;
                                }
                            }
                        } //end lock
                    } //end lock
            }
        }
        
                 /// <summary/>
        public event OnChangeHBSControlRev RevChanged {
            
                                        add {
                    lock (lockRev) {
                        lock (LockSubscribedToServiceEvents) {
                            if (SubscribedToServiceEvents["Rev"] == false) {
                                MyService.AddEventCallback(new Level2.IServiceCallback(XDOPServiceCallback), "Rev");
                            } else if (MyVariableValues.ContainsKey("Rev")){
                                value((System.UInt16) MyVariableValues["Rev"]); //execute now
                            }
                            SubscribedToServiceEvents["Rev"] = true;
                        } //end lock
                        EventStorageRev += value;
                    } //end lock
            }
                        remove {
                    lock (lockRev) {
                        EventStorageRev -= value;
                        lock (LockSubscribedToServiceEvents) {
                            if (SubscribedToServiceEvents["Rev"]) {
                                if ((EventStorageRev == null) || (EventStorageRev.GetInvocationList().Length == 0) && ((EventStoragePower == null) || (EventStoragePower.GetInvocationList().Length == 0)) && ((EventStorageRev == null) || (EventStorageRev.GetInvocationList().Length == 0)) && ((EventStorageTorque == null) || (EventStorageTorque.GetInvocationList().Length == 0))) {                         
                                    MyService.RemoveEventCallback(new Level2.IServiceCallback(XDOPServiceCallback), "Rev");
                                    SubscribedToServiceEvents["Rev"] = false;
                                }
                            }
                        } //end lock
                    } //end lock
            }
        }
        
                 /// <summary/>
        public event OnChangeHBSControlTorque TorqueChanged {
            
                                        add {
                    lock (lockTorque) {
                        lock (LockSubscribedToServiceEvents) {
                            if (SubscribedToServiceEvents["Torque"] == false) {
                                MyService.AddEventCallback(new Level2.IServiceCallback(XDOPServiceCallback), "Torque");
                            } else if (MyVariableValues.ContainsKey("Torque")){
                                value((System.UInt16) MyVariableValues["Torque"]); //execute now
                            }
                            SubscribedToServiceEvents["Torque"] = true;
                        } //end lock
                        EventStorageTorque += value;
                    } //end lock
            }
                        remove {
                    lock (lockTorque) {
                        EventStorageTorque -= value;
                        lock (LockSubscribedToServiceEvents) {
                            if (SubscribedToServiceEvents["Torque"]) {
                                if ((EventStorageTorque == null) || (EventStorageTorque.GetInvocationList().Length == 0) && ((EventStoragePower == null) || (EventStoragePower.GetInvocationList().Length == 0)) && ((EventStorageRev == null) || (EventStorageRev.GetInvocationList().Length == 0)) && ((EventStorageTorque == null) || (EventStorageTorque.GetInvocationList().Length == 0))) {                         
                                    MyService.RemoveEventCallback(new Level2.IServiceCallback(XDOPServiceCallback), "Torque");
                                    SubscribedToServiceEvents["Torque"] = false;
                                }
                            }
                        } //end lock
                    } //end lock
            }
        }
        
        /// <summary>
        /// Guards both the subscription flags and the cached values; it is shared by all three
        /// events and by XDOPServiceCallback.
        /// </summary>
        private object LockSubscribedToServiceEvents = new object();
        
        /// <summary>
        /// One flag per variable, filled in by the constructor. Indexing with any other name would
        /// throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        
        /// <summary>
        /// Last value per variable as delivered by the callback, still boxed; it stays empty until
        /// the first notification arrives.
        /// </summary>
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        
        private OnChangeHBSControlPower EventStoragePower;
        private object lockPower = new object(); 
        
        private OnChangeHBSControlRev EventStorageRev;
        private object lockRev = new object(); 
        
        private OnChangeHBSControlTorque EventStorageTorque;
        private object lockTorque = new object(); 
        
        /// <summary>
        /// </summary>
        public ushort Power {
            get {
                // Queries the service on every read instead of using the cache; the unboxing cast
                // requires QueryVariable to return a boxed ushort.
                return (ushort)(object) this.MyService.QueryVariable("Power");
            }
        }
        /// <summary>
        /// </summary>
        public ushort Rev {
            get {
                return (ushort)(object) this.MyService.QueryVariable("Rev");
            }
        }
        /// <summary>
        /// </summary>
        public ushort Torque {
            get {
                return (ushort)(object) this.MyService.QueryVariable("Torque");
            }
        }
        /// <summary>
        /// The flags are filled in before validation. The type before the last colon must equal the
        /// control type, and the text after it must parse as an int of at least 1: ":1" and ":3"
        /// pass, while ":0" and ":x" throw. An identifier with no colon makes Substring(0, -1)
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public HBSControl(XDOP.Level2.IService service) {
                        SubscribedToServiceEvents.Add("Power", false);

                        SubscribedToServiceEvents.Add("Torque", false);

                        SubscribedToServiceEvents.Add("Rev", false);
            int major = 1;
            
        if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-syneza-de:service:HBSControl")) {
            throw new XDOPException("1062");
        }
        if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":")+1), out int serviceMajor))
        {
            throw new XDOPException("1062");
        }
        if (major > serviceMajor)
        {
            throw new XDOPException("1062");
        }

            MyService = service;
        }

        /// <summary>
        /// Drops notifications for any other service. The cache entry is replaced under the shared
        /// lock, while the event is raised outside it. The value must be a boxed ushort, or the
        /// cast throws.
        /// </summary>
        private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, Object value) {
            if (!service.Equals(MyService)) return;
        
            lock (LockSubscribedToServiceEvents) {
                if (MyVariableValues.ContainsKey(varName)) MyVariableValues.Remove(varName);
                MyVariableValues.Add(varName, value);
            }
            if (varName.Equals("Power") &&(EventStoragePower != null)) EventStoragePower((ushort) value);

            if (varName.Equals("Rev") &&(EventStorageRev != null)) EventStorageRev((ushort) value);

            if (varName.Equals("Torque") &&(EventStorageTorque != null)) EventStorageTorque((ushort) value);

        }
        
    }
}
