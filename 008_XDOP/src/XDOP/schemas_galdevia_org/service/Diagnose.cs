using System;
using System.Collections.Generic;
using System.Linq;
using XDOP_Core = XDOP.Core;

namespace XDOP.schemas_galdevia_org.service
{
    /// <summary>
    /// 
    /// <p>    This interface can be used to get information of the status of the chargepump in the system and the battery/supercap, if one is connected. The interface is also able to send back output from the microprocester over the serial connection. Including memory peek, resets and other information.  </p>
    /// </summary>
    public class Diagnose : ISDiagnose, CodeGenerator.IServiceObjectMSR
    {

        private XDOP.Level2.IService MyService;

        // Event storage for each variable that can be subscribed to
        private OnChangeDiagnosePBconnected EventStoragePBconnected;
        /// <summary>
        /// Each field holds the combined handlers for one variable. It is null when no handler is
        /// attached, which the callback and the remove accessors rely on.
        /// </summary>
        private OnChangeDiagnosePBvin EventStoragePBvin;
        private OnChangeDiagnosePBVcap EventStoragePBVcap;
        private OnChangeDiagnosePBVcap1 EventStoragePBVcap1;
        private OnChangeDiagnosePBVcap2 EventStoragePBVcap2;
        private OnChangeDiagnosePBVcap3 EventStoragePBVcap3;
        private OnChangeDiagnosePBVcap4 EventStoragePBVcap4;
        private OnChangeDiagnosePBIchargemA EventStoragePBIchargemA;
        private OnChangeDiagnosePBchargeState EventStoragePBchargeState;
        private OnChangeDiagnosePBrevision EventStoragePBrevision;
        private OnChangeDiagnosePBVcapTarget EventStoragePBVcapTarget;
        private OnChangeDiagnoseDPconnected EventStorageDPconnected;
        private OnChangeDiagnoseFRAMconnected EventStorageFRAMconnected;

        /// <summary>
        /// The type identifier of this service : "urn:schemas-galdevia-org:service:Diagnose:1"
        /// </summary>
        public static string CodeGeneratorServiceType
        {
            // This is a fixed type with its version. The constructor accepts instances of this
            // type at this version or higher.
            get { return "urn:schemas-galdevia-org:service:Diagnose:1"; }
        }

        /// <summary>
        /// The type identifier of this service.
        /// </summary>
        public string ServiceType
        {
            get
            {
                // This returns the identifier of the connected instance, which may carry a higher
                // version than CodeGeneratorServiceType.
                return MyService.ServiceTypeIdentifier;
            }
        }

        /// <summary>
        /// Gets the unique service ID
        /// </summary>
        public string ServiceId
        {
            get
            {
                return MyService.Id;
            }
        }

        /// <summary>
        /// Checks if this service is of the indicated type
        /// </summary>
        /// <param name="serviceType">The service type, with or without version. Examples: "urn:schemas-galdevia-org:service:Diagnose" or "urn:schemas-galdevia-org:service:Diagnose:1"</param>
        /// <returns>True if this service is of a type matching the indicated type</returns>
        public bool IsServiceOfType(string serviceType)
        {
            // An empty string is rejected here before LastIndexOf runs. A null string is not
            // checked and throws on Length.
            if (serviceType.Length < 1)
            {
                return false;
            }
            // The text after the last colon is treated as the version and dropped when it is a
            // number. "urn:schemas-galdevia-org:service:Diagnose:1" becomes
            // "urn:schemas-galdevia-org:service:Diagnose".
            // "urn:schemas-galdevia-org:service:Diagnose", with no version, is kept as it is.
            int pos = serviceType.LastIndexOf(":");
            if (pos < 0)
            {
                return false;
            }

            int version;
            string sType = int.TryParse(serviceType.Substring(pos + 1), out version) ? serviceType.Substring(0, pos) : serviceType;

            // This is a prefix test, not an equality test. A shorter type such as
            // "urn:schemas-galdevia-org:service" also matches, as does any type whose identifier
            // starts with the given text.
            return MyService.ServiceTypeIdentifier.StartsWith(sType);
        }

        /// <summary>
        /// Loads the service and gets variables and actions. Cannot invoke actions before this is called.
        /// </summary>
        public void LoadService()
        {
            // Actions and variable queries go through MyService, so it must be set before loading.
            if (MyService == null)
            {
                throw new NullReferenceException("You must first connect to a device!");
            }
            // Actions cannot be invoked until this call has completed.
            MyService.LoadService();
        }

        /// <summary>
        /// Checks if this service has been loaded
        /// </summary>
        /// <returns>A bool value indicating if service has been loaded</returns>
        public bool ServiceLoaded
        {
            get
            {
                // This is checked explicitly so that the message explains that a device connection
                // is needed first.
                if (MyService == null)
                {
                    throw new NullReferenceException("You must first connect to a device!");
                }
                return MyService.ServiceLoaded;
            }
        }

        /// <summary>
        /// Gets the supported major version of the service as stated in the XML
        /// </summary>
        public int MajorVersion
        {
            // The major version is fixed at build time and does not read from the connected
            // service.
            get { return 1; }
        }

        /// <summary>
        /// Gets the supported minor version of the service as stated in the XML
        /// </summary>
        public int MinorVersion
        {
            get { return 1; }
        }

        // Stores a dictionary with a bool for each variable telling if this client is currently subscribing to the state of a variable.
        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        // Variable holding a lock object to avoid multithreading problems regarding event subscriptions.
        private Object LockSubscribedToServiceEvents = new Object();


        // Storing values - if available
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();

        // Variables used to lock the event subscription during client additions and removals to make them thread safe.
        private Object lockPBconnected = new Object();
        /// <summary>
        /// Each variable has its own lock, so subscribing to one variable does not wait on another
        /// variable's add or remove.
        /// </summary>
        private Object lockPBvin = new Object();
        private Object lockPBVcap = new Object();
        private Object lockPBVcap1 = new Object();
        private Object lockPBVcap2 = new Object();
        private Object lockPBVcap3 = new Object();
        private Object lockPBVcap4 = new Object();
        private Object lockPBIchargemA = new Object();
        private Object lockPBchargeState = new Object();
        private Object lockPBrevision = new Object();
        private Object lockPBVcapTarget = new Object();
        private Object lockDPconnected = new Object();
        private Object lockFRAMconnected = new Object();


        /// <summary>
        /// Internal use only - called from generated server object
        /// </summary>
        /// <param name="service"></param>
        public Diagnose(XDOP.Level2.IService service)
        {

            // Initialize event subscription booleans
            SubscribedToServiceEvents.Add("PBconnected", false);
            // Every subscribable variable needs a key here. The add and remove accessors index the
            // dictionary directly, so a missing name throws KeyNotFoundException.
            SubscribedToServiceEvents.Add("PBvin", false);
            SubscribedToServiceEvents.Add("PBVcap", false);
            SubscribedToServiceEvents.Add("PBVcap1", false);
            SubscribedToServiceEvents.Add("PBVcap2", false);
            SubscribedToServiceEvents.Add("PBVcap3", false);
            SubscribedToServiceEvents.Add("PBVcap4", false);
            SubscribedToServiceEvents.Add("PBIchargemA", false);
            SubscribedToServiceEvents.Add("PBchargeState", false);
            SubscribedToServiceEvents.Add("PBrevision", false);
            SubscribedToServiceEvents.Add("PBVcapTarget", false);
            SubscribedToServiceEvents.Add("DPconnected", false);
            SubscribedToServiceEvents.Add("FRAMconnected", false);

            // This is the service version this client was built against. Only instances whose
            // version is at least this value are accepted below.
            int generatedForVersion = 1;

            // The identifier up to its last colon must equal the Diagnose type exactly. For
            // "urn:schemas-galdevia-org:service:Diagnose:1" that part is
            // "urn:schemas-galdevia-org:service:Diagnose", so it passes. An identifier with no
            // colon gives LastIndexOf of -1, and Substring then throws ArgumentOutOfRangeException
            // instead of the XDOPException.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:Diagnose"))
            {
                throw new XDOP_Core.Exception.XDOPException("1062");
            }
            int instResVersion;
            // The text after the last colon must parse as an integer. For ":1" this yields 1. Text
            // such as ":1.0" or an empty suffix fails to parse and is rejected with the same code
            // as a wrong type.
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out instResVersion))
            {
                throw new XDOP_Core.Exception.XDOPException("1062");
            }
            // Newer service versions are accepted and older ones are refused. With
            // generatedForVersion 1, an instance of version 1 or 2 passes, and version 0 throws.
            if (generatedForVersion > instResVersion)
            {
                throw new XDOP_Core.Exception.XDOPException("1062");
            }

            // MyService is only assigned after every check has passed, so a rejected identifier
            // never leaves a half-built object that refers to the service.
            MyService = service;
        }

        /// <summary>
        /// Internal use only - called from Core
        /// </summary>
        /// <param name="service"></param>
        /// <param name="varName"></param>
        /// <param name="value"></param>
        private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, object value)
        {
            // Callbacks are registered per variable with the shared core, so this check drops
            // notifications that belong to another service instance.
            if (!service.Equals(MyService))
            {
                // not for me (should not happen, but check it anyway)
                return;
            }
            

            // The last value is kept per variable name so that a later subscriber can have it
            // replayed in the add accessors. Removing before Add prevents the ArgumentException
            // that Add would throw on a duplicate key.
            lock (LockSubscribedToServiceEvents)
            {
                if (MyVariableValues.ContainsKey(varName))
                {
                    MyVariableValues.Remove(varName);
                }
                // The value is stored even when no handler is attached. A subscriber added later
                // can then still receive it.
                MyVariableValues.Add(varName, value);
            }

            // Each name matches at most one branch. A name that matches none is stored but raises
            // no event.
            if (varName.Equals("PBconnected"))
            {
                // A handler is invoked only while it is attached. With no handler attached, the
                // field is null and the call is skipped.
                if (EventStoragePBconnected != null)
                {
                    // Unboxing needs the boxed value to be exactly a byte. An int or other numeric
                    // type boxed by the core throws InvalidCastException here, after the value was
                    // already stored.
                    EventStoragePBconnected((byte)value);
                }
            }
            if (varName.Equals("PBvin"))
            {
                if (EventStoragePBvin != null)
                {
                    // The value must be a boxed float (System.Single). A boxed double throws
                    // InvalidCastException.
                    EventStoragePBvin((float)value);
                }
            }
            if (varName.Equals("PBVcap"))
            {
                if (EventStoragePBVcap != null)
                {
                    EventStoragePBVcap((float)value);
                }
            }
            if (varName.Equals("PBVcap1"))
            {
                if (EventStoragePBVcap1 != null)
                {
                    EventStoragePBVcap1((float)value);
                }
            }
            if (varName.Equals("PBVcap2"))
            {
                if (EventStoragePBVcap2 != null)
                {
                    EventStoragePBVcap2((float)value);
                }
            }
            if (varName.Equals("PBVcap3"))
            {
                if (EventStoragePBVcap3 != null)
                {
                    EventStoragePBVcap3((float)value);
                }
            }
            if (varName.Equals("PBVcap4"))
            {
                if (EventStoragePBVcap4 != null)
                {
                    EventStoragePBVcap4((float)value);
                }
            }
            if (varName.Equals("PBIchargemA"))
            {
                if (EventStoragePBIchargemA != null)
                {
                    EventStoragePBIchargemA((float)value);
                }
            }
            if (varName.Equals("PBchargeState"))
            {
                if (EventStoragePBchargeState != null)
                {
                    // The charge state must arrive as a boxed ushort. Any other integer type
                    // throws on unboxing.
                    EventStoragePBchargeState((ushort)value);
                }
            }
            if (varName.Equals("PBrevision"))
            {
                if (EventStoragePBrevision != null)
                {
                    EventStoragePBrevision((byte)value);
                }
            }
            if (varName.Equals("PBVcapTarget"))
            {
                if (EventStoragePBVcapTarget != null)
                {
                    EventStoragePBVcapTarget((float)value);
                }
            }
            if (varName.Equals("DPconnected"))
            {
                if (EventStorageDPconnected != null)
                {
                    EventStorageDPconnected((byte)value);
                }
            }
            if (varName.Equals("FRAMconnected"))
            {
                if (EventStorageFRAMconnected != null)
                {
                    EventStorageFRAMconnected((byte)value);
                }
            }
        }



        

        /// <summary>
        /// <p>    This can be called to get a stringresponse from the target MCU.  </p>
        /// </summary>
        /// <param name="Status">(Argument direction : out)</param>
        public void Status(ref System.String Status)
        {
            // Status takes no inputs, but an empty dictionary is still passed, because
            // InvokeAction takes both argument maps.
            Dictionary<string, object> InputArguments = new Dictionary<string, object>();
            Dictionary<string, object> OutputArguments = new Dictionary<string, object>();
            MyService.InvokeAction("Status", InputArguments, ref OutputArguments);

            // If the reply does not contain the expected out argument, the call fails loudly
            // instead of leaving the ref parameter unchanged.
            if (!OutputArguments.ContainsKey("Status"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: Status, Argument: Status");
            }
            // A non-string value under "Status" throws InvalidCastException. A null value is
            // passed through as null.
            Status = (System.String)OutputArguments["Status"];
        }



        /// <summary>
        /// <p>    This can be used to select the events processed by the service.  </p>
        /// </summary>
        /// <param name="EventMask">(Argument direction : in)</param>
        public void SetEventMask(System.String EventMask)
        {
            Dictionary<string, object> InputArguments = new Dictionary<string, object>();
            Dictionary<string, object> OutputArguments = new Dictionary<string, object>();
            // The mask is sent as given, without checking. The output map is not read after the
            // call.
            InputArguments.Add("EventMask", EventMask);
            MyService.InvokeAction("SetEventMask", InputArguments, ref OutputArguments);
        }

        /// <summary>
        /// A value of '1' indicates that the MSR has a valid connection to the chargepump.
        /// </summary>
        /// <returns>The value of the PBconnected</returns>
        public System.Byte PBconnected
        {
            get
            {
                // Every read queries the service directly. The value cached for events is not used
                // here.
                object result = MyService.QueryVariable("PBconnected");
                // The unboxing cast requires the service to return exactly a boxed byte. Any other
                // type throws InvalidCastException.
                return (System.Byte)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBconnected variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBconnected PBconnectedChanged
        {
            add
            {
                
                // The per-variable lock serialises add and remove for this event. The shared lock
                // taken inside guards the flag dictionary used by all variables. The order is
                // always the per-variable lock first and then the shared lock, in both accessors.
                lock(lockPBconnected)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBconnected"])
                        {
                            // Only the first subscriber registers with the service. Later ones
                            // share that one registration, so the core sends each change once
                            // regardless of how many handlers are attached.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBconnected");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBconnected"))
                            {
                                // The replay happens only for the second and later subscribers,
                                // and only if a value has already arrived. The first subscriber
                                // gets nothing until the device reports a change. The handler runs
                                // synchronously while both locks are held.
                                value((System.Byte)MyVariableValues["PBconnected"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBconnected"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBconnected += value;

                }
            }
            remove
            {
                
                // Removing a handler that was never added leaves the delegate unchanged. The check
                // below then decides from what remains.
                lock(lockPBconnected)
                {
                    // Remove the event subscription
                    EventStoragePBconnected -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBconnected"])
                        {
                            // After the last handler is removed the delegate becomes null. The
                            // service callback is then unregistered, and the flag is cleared so
                            // that the next add registers it again.
                            if (EventStoragePBconnected == null || EventStoragePBconnected.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBconnected");
                                // Resetting the flag is needed so that a later add registers with
                                // the service rather than replaying a stale value to a subscriber
                                // that would otherwise never get updates.
                                SubscribedToServiceEvents["PBconnected"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The input voltage, assuming that the device is connected through an USB or an external power source.
        /// </summary>
        /// <returns>The value of the PBvin</returns>
        public System.Single PBvin
        {
            get
            {
                object result = MyService.QueryVariable("PBvin");
                return (System.Single)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBvin variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBvin PBvinChanged
        {
            add
            {
                
                // This follows the same two-lock order as the other events: the per-variable lock
                // first, then the shared subscription lock.
                lock(lockPBvin)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBvin"])
                        {
                            // Only the first PBvin subscriber registers the service callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBvin");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBvin"))
                            {
                                // The stored value is replayed only to subscribers added after the
                                // first, and only once a value has been received.
                                value((System.Single)MyVariableValues["PBvin"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBvin"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBvin += value;

                }
            }
            remove
            {
                
                lock(lockPBvin)
                {
                    // Remove the event subscription
                    EventStoragePBvin -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBvin"])
                        {
                            // When the last PBvin handler is removed, the service callback is
                            // unregistered and the flag is cleared.
                            if (EventStoragePBvin == null || EventStoragePBvin.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBvin");
                                SubscribedToServiceEvents["PBvin"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The sum voltage of all supercap's connected to the MSR.
        /// </summary>
        /// <returns>The value of the PBVcap</returns>
        public System.Single PBVcap
        {
            get
            {
                object result = MyService.QueryVariable("PBVcap");
                return (System.Single)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBVcap variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBVcap PBVcapChanged
        {
            add
            {
                
                lock(lockPBVcap)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBVcap"])
                        {
                            // Only the first PBVcap subscriber registers the service callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBVcap");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBVcap"))
                            {
                                // The last PBVcap value is replayed to later subscribers if one
                                // has been stored.
                                value((System.Single)MyVariableValues["PBVcap"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBVcap"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBVcap += value;

                }
            }
            remove
            {
                
                lock(lockPBVcap)
                {
                    // Remove the event subscription
                    EventStoragePBVcap -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBVcap"])
                        {
                            // Removing the last PBVcap handler ends the service subscription.
                            if (EventStoragePBVcap == null || EventStoragePBVcap.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBVcap");
                                SubscribedToServiceEvents["PBVcap"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The voltage of Supercap 1 as measured by the chargepump.
        /// </summary>
        /// <returns>The value of the PBVcap1</returns>
        public System.Single PBVcap1
        {
            get
            {
                object result = MyService.QueryVariable("PBVcap1");
                return (System.Single)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBVcap1 variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBVcap1 PBVcap1Changed
        {
            add
            {
                
                lock(lockPBVcap1)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBVcap1"])
                        {
                            // Only the first PBVcap1 subscriber registers the service callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBVcap1");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBVcap1"))
                            {
                                // The stored PBVcap1 value is replayed only to subscribers after
                                // the first.
                                value((System.Single)MyVariableValues["PBVcap1"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBVcap1"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBVcap1 += value;

                }
            }
            remove
            {
                
                lock(lockPBVcap1)
                {
                    // Remove the event subscription
                    EventStoragePBVcap1 -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBVcap1"])
                        {
                            // Removing the last PBVcap1 handler unregisters the callback and
                            // resets the flag.
                            if (EventStoragePBVcap1 == null || EventStoragePBVcap1.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBVcap1");
                                SubscribedToServiceEvents["PBVcap1"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The voltage of Supercap 2 as measured by the chargepump.
        /// </summary>
        /// <returns>The value of the PBVcap2</returns>
        public System.Single PBVcap2
        {
            get
            {
                object result = MyService.QueryVariable("PBVcap2");
                return (System.Single)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBVcap2 variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBVcap2 PBVcap2Changed
        {
            add
            {
                
                lock(lockPBVcap2)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBVcap2"])
                        {
                            // Only the first PBVcap2 subscriber registers the service callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBVcap2");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBVcap2"))
                            {
                                // The stored PBVcap2 value is replayed only to subscribers after
                                // the first.
                                value((System.Single)MyVariableValues["PBVcap2"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBVcap2"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBVcap2 += value;

                }
            }
            remove
            {
                
                lock(lockPBVcap2)
                {
                    // Remove the event subscription
                    EventStoragePBVcap2 -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBVcap2"])
                        {
                            // Removing the last PBVcap2 handler unregisters the callback and
                            // resets the flag.
                            if (EventStoragePBVcap2 == null || EventStoragePBVcap2.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBVcap2");
                                SubscribedToServiceEvents["PBVcap2"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The voltage of Supercap 3 as measured by the chargepump.
        /// </summary>
        /// <returns>The value of the PBVcap3</returns>
        public System.Single PBVcap3
        {
            get
            {
                object result = MyService.QueryVariable("PBVcap3");
                return (System.Single)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBVcap3 variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBVcap3 PBVcap3Changed
        {
            add
            {
                
                lock(lockPBVcap3)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBVcap3"])
                        {
                            // Only the first PBVcap3 subscriber registers the service callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBVcap3");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBVcap3"))
                            {
                                // The stored PBVcap3 value is replayed only to subscribers after
                                // the first.
                                value((System.Single)MyVariableValues["PBVcap3"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBVcap3"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBVcap3 += value;

                }
            }
            remove
            {
                
                lock(lockPBVcap3)
                {
                    // Remove the event subscription
                    EventStoragePBVcap3 -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBVcap3"])
                        {
                            // Removing the last PBVcap3 handler unregisters the callback and
                            // resets the flag.
                            if (EventStoragePBVcap3 == null || EventStoragePBVcap3.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBVcap3");
                                SubscribedToServiceEvents["PBVcap3"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The voltage of Supercap 4 as measured by the chargepump.
        /// </summary>
        /// <returns>The value of the PBVcap4</returns>
        public System.Single PBVcap4
        {
            get
            {
                object result = MyService.QueryVariable("PBVcap4");
                return (System.Single)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBVcap4 variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBVcap4 PBVcap4Changed
        {
            add
            {
                
                lock(lockPBVcap4)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBVcap4"])
                        {
                            // Only the first PBVcap4 subscriber registers the service callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBVcap4");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBVcap4"))
                            {
                                // The stored PBVcap4 value is replayed only to subscribers after
                                // the first.
                                value((System.Single)MyVariableValues["PBVcap4"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBVcap4"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBVcap4 += value;

                }
            }
            remove
            {
                
                lock(lockPBVcap4)
                {
                    // Remove the event subscription
                    EventStoragePBVcap4 -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBVcap4"])
                        {
                            // Removing the last PBVcap4 handler unregisters the callback and
                            // resets the flag.
                            if (EventStoragePBVcap4 == null || EventStoragePBVcap4.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBVcap4");
                                SubscribedToServiceEvents["PBVcap4"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The current feeding into the battery or supercaps measured in milli-ampere.
        /// </summary>
        /// <returns>The value of the PBIchargemA</returns>
        public System.Single PBIchargemA
        {
            get
            {
                object result = MyService.QueryVariable("PBIchargemA");
                return (System.Single)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBIchargemA variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBIchargemA PBIchargemAChanged
        {
            add
            {
                
                lock(lockPBIchargemA)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBIchargemA"])
                        {
                            // Only the first PBIchargemA subscriber registers the service
                            // callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBIchargemA");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBIchargemA"))
                            {
                                // The stored charge current is replayed only to subscribers after
                                // the first.
                                value((System.Single)MyVariableValues["PBIchargemA"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBIchargemA"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBIchargemA += value;

                }
            }
            remove
            {
                
                lock(lockPBIchargemA)
                {
                    // Remove the event subscription
                    EventStoragePBIchargemA -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBIchargemA"])
                        {
                            // Removing the last PBIchargemA handler unregisters the callback and
                            // resets the flag.
                            if (EventStoragePBIchargemA == null || EventStoragePBIchargemA.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBIchargemA");
                                SubscribedToServiceEvents["PBIchargemA"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The status of the chargepump (dependant on the microcnotroller firmware) indicator progress of charge if a battery is being used and possible error states. Each bit represents a certain status.
        /// </summary>
        /// <returns>The value of the PBchargeState</returns>
        public System.UInt16 PBchargeState
        {
            get
            {
                object result = MyService.QueryVariable("PBchargeState");
                // The charge state is a 16-bit value, and the boxed result must be exactly a
                // ushort.
                return (System.UInt16)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBchargeState variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBchargeState PBchargeStateChanged
        {
            add
            {
                
                lock(lockPBchargeState)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBchargeState"])
                        {
                            // Only the first PBchargeState subscriber registers the service
                            // callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBchargeState");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBchargeState"))
                            {
                                // The stored charge state is replayed only to subscribers after
                                // the first.
                                value((System.UInt16)MyVariableValues["PBchargeState"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBchargeState"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBchargeState += value;

                }
            }
            remove
            {
                
                lock(lockPBchargeState)
                {
                    // Remove the event subscription
                    EventStoragePBchargeState -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBchargeState"])
                        {
                            // Removing the last PBchargeState handler unregisters the callback and
                            // resets the flag.
                            if (EventStoragePBchargeState == null || EventStoragePBchargeState.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBchargeState");
                                SubscribedToServiceEvents["PBchargeState"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The firmware revision.
        /// </summary>
        /// <returns>The value of the PBrevision</returns>
        public System.Byte PBrevision
        {
            get
            {
                object result = MyService.QueryVariable("PBrevision");
                return (System.Byte)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBrevision variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBrevision PBrevisionChanged
        {
            add
            {
                
                lock(lockPBrevision)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBrevision"])
                        {
                            // Only the first PBrevision subscriber registers the service callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBrevision");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBrevision"))
                            {
                                // The stored revision is replayed only to subscribers after the
                                // first.
                                value((System.Byte)MyVariableValues["PBrevision"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBrevision"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBrevision += value;

                }
            }
            remove
            {
                
                lock(lockPBrevision)
                {
                    // Remove the event subscription
                    EventStoragePBrevision -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBrevision"])
                        {
                            // Removing the last PBrevision handler unregisters the callback and
                            // resets the flag.
                            if (EventStoragePBrevision == null || EventStoragePBrevision.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBrevision");
                                SubscribedToServiceEvents["PBrevision"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The current voltage target set on the chargepump.
        /// </summary>
        /// <returns>The value of the PBVcapTarget</returns>
        public System.Single PBVcapTarget
        {
            get
            {
                object result = MyService.QueryVariable("PBVcapTarget");
                return (System.Single)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the PBVcapTarget variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnosePBVcapTarget PBVcapTargetChanged
        {
            add
            {
                
                lock(lockPBVcapTarget)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["PBVcapTarget"])
                        {
                            // Only the first PBVcapTarget subscriber registers the service
                            // callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "PBVcapTarget");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("PBVcapTarget"))
                            {
                                // The stored target voltage is replayed only to subscribers after
                                // the first.
                                value((System.Single)MyVariableValues["PBVcapTarget"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["PBVcapTarget"] = true;
                    }

                    // Make the event subscription
                    EventStoragePBVcapTarget += value;

                }
            }
            remove
            {
                
                lock(lockPBVcapTarget)
                {
                    // Remove the event subscription
                    EventStoragePBVcapTarget -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["PBVcapTarget"])
                        {
                            // Removing the last PBVcapTarget handler unregisters the callback and
                            // resets the flag.
                            if (EventStoragePBVcapTarget == null || EventStoragePBVcapTarget.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PBVcapTarget");
                                SubscribedToServiceEvents["PBVcapTarget"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// A value of '1' indicates that the MSR has a valid connection to the display controller.
        /// </summary>
        /// <returns>The value of the DPconnected</returns>
        public System.Byte DPconnected
        {
            get
            {
                object result = MyService.QueryVariable("DPconnected");
                return (System.Byte)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the DPconnected variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnoseDPconnected DPconnectedChanged
        {
            add
            {
                
                lock(lockDPconnected)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["DPconnected"])
                        {
                            // Only the first DPconnected subscriber registers the service
                            // callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "DPconnected");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("DPconnected"))
                            {
                                // The stored DPconnected value is replayed only to subscribers
                                // after the first.
                                value((System.Byte)MyVariableValues["DPconnected"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["DPconnected"] = true;
                    }

                    // Make the event subscription
                    EventStorageDPconnected += value;

                }
            }
            remove
            {
                
                lock(lockDPconnected)
                {
                    // Remove the event subscription
                    EventStorageDPconnected -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["DPconnected"])
                        {
                            // Removing the last DPconnected handler unregisters the callback and
                            // resets the flag.
                            if (EventStorageDPconnected == null || EventStorageDPconnected.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "DPconnected");
                                SubscribedToServiceEvents["DPconnected"] = false;
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// A value of '1' indicates that the device has a valid connection to the FRAM.
        /// </summary>
        /// <returns>The value of the FRAMconnected</returns>
        public System.Byte FRAMconnected
        {
            get
            {
                object result = MyService.QueryVariable("FRAMconnected");
                return (System.Byte)result;
            }
        }

        /// <summary>
        /// Adds or removes an event handler that will be called when the value of the FRAMconnected variable changes
        /// </summary>
        /// <returns>The written variable value</returns>
        public event OnChangeDiagnoseFRAMconnected FRAMconnectedChanged
        {
            add
            {
                
                lock(lockFRAMconnected)
                {

                    // Lock the event subscription variable list
                    lock(LockSubscribedToServiceEvents)
                    {
                        // If not subscribing already, tell the service we want to subscribe to events for this variable
                        if (!SubscribedToServiceEvents["FRAMconnected"])
                        {
                            // Only the first FRAMconnected subscriber registers the service
                            // callback.
                            MyService.AddEventCallback(XDOPServiceCallback, "FRAMconnected");
                        }
                        else
                        {
                            // Otherwise just re-send the last value of the event - if stored
                            if (MyVariableValues.ContainsKey("FRAMconnected"))
                            {
                                // The stored FRAMconnected value is replayed only to subscribers
                                // after the first.
                                value((System.Byte)MyVariableValues["FRAMconnected"]);
                            }
                        }

                        // Indicate that we are now subscribing
                        SubscribedToServiceEvents["FRAMconnected"] = true;
                    }

                    // Make the event subscription
                    EventStorageFRAMconnected += value;

                }
            }
            remove
            {
                
                lock(lockFRAMconnected)
                {
                    // Remove the event subscription
                    EventStorageFRAMconnected -= value;

                    // Lock the event subscription variable list
                    lock (LockSubscribedToServiceEvents)
                    {
                        // If we are subscribing, and the event storage equals null, then cancel the subscription
                        if (SubscribedToServiceEvents["FRAMconnected"])
                        {
                            // Removing the last FRAMconnected handler unregisters the callback and
                            // resets the flag.
                            if (EventStorageFRAMconnected == null || EventStorageFRAMconnected.GetInvocationList().Length <= 0)
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "FRAMconnected");
                                SubscribedToServiceEvents["FRAMconnected"] = false;
                            }
                        }
                    }
                    
                }
            }
        }
    }
}
