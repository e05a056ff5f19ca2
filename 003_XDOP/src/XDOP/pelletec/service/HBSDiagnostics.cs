/*
 * Wraps a connected device service whose type identifier must name HBSDiagnostics at version 1 or
 * higher, and exposes twenty typed read-only variables, two pairs of event-mask actions and one
 * change event per variable. Getters and actions go straight to the service through QueryVariable
 * and InvokeAction. Change events are fed by one shared callback that the service calls per
 * variable name: the first handler added for a variable registers that callback, and the last
 * handler removed unregisters it, with SubscribedToServiceEvents recording which names are
 * registered. Values arriving through the callback are cached in MyVariableValues, so a handler
 * added later gets the last known value at once. Each variable has its own lock for its handler
 * list, taken outside the shared LockSubscribedToServiceEvents that guards the flags and the
 * cache.
 */
using System;
using System.Collections.Generic;
using XDOP.Level2;
using XDOP.Core.Exception;
using CodeGenerator;

namespace XDOP.pelletec.service
{
    /////////////////////////////////////////////////////////////////
    ////// Service Class                                       //////

    public class HBSDiagnostics : ISHBSDiagnostics, IServiceObjectHBSE2
    {
        //// is always set ///////
        private IService MyService = null;
        ///////////////////////

        // registered event handlers
        private OnChangeHBSDiagnosticsAlgoLogStr EventStorageAlgoLogStr;
        /// <summary>
        /// Each EventStorage field holds the multicast delegate for one variable and is null while
        /// no handler is attached; both the callback and the remove accessors test for that null.
        /// </summary>
        private OnChangeHBSDiagnosticsDebug EventStorageDebug;
        private OnChangeHBSDiagnosticsFreqGen EventStorageFreqGen;
        private OnChangeHBSDiagnosticsIFieldAct EventStorageIFieldAct;
        private OnChangeHBSDiagnosticsIFieldSet EventStorageIFieldSet;
        private OnChangeHBSDiagnosticsIGen EventStorageIGen;
        private OnChangeHBSDiagnosticsILoad EventStorageILoad;
        private OnChangeHBSDiagnosticsPowerFlags EventStoragePowerFlags;
        private OnChangeHBSDiagnosticsPWMField EventStoragePWMField;
        private OnChangeHBSDiagnosticsPWMGen EventStoragePWMGen;
        private OnChangeHBSDiagnosticsTemperature EventStorageTemperature;
        private OnChangeHBSDiagnosticsU60Act EventStorageU60Act;
        private OnChangeHBSDiagnosticsUGenDC EventStorageUGenDC;
        private OnChangeHBSDiagnosticsUref EventStorageUref;
        private OnChangeHBSDiagnosticsUTHDrive EventStorageUTHDrive;
        private OnChangeHBSDiagnosticsVarLogStr EventStorageVarLogStr;
        private OnChangeHBSDiagnosticsUBattCap EventStorageUBattCap;
        private OnChangeHBSDiagnosticsIBackupIn EventStorageIBackupIn;
        private OnChangeHBSDiagnosticsIBackupOut EventStorageIBackupOut;
        /// <summary>
        /// The one handler field with a byte payload; the callback unboxes the BCBits value as byte
        /// to match it.
        /// </summary>
        private OnChangeHBSDiagnosticsBCBits EventStorageBCBits;

        /// <summary>
        /// Static, so the type string can be read without an instance; it always carries version 1,
        /// whatever version the connected service announces.
        /// </summary>
        public static string CodeGeneratorServiceType
        {
            get { return "urn:schemas-syneza-de:service:HBSDiagnostics:1"; }
        }

        public string ServiceType
        {
            // Read from the wrapped service, so a version-3 service makes this end in ":3" even
            // though CodeGeneratorServiceType ends in ":1".
            get { return this.MyService.ServiceTypeIdentifier; }
        }

        public string ServiceId
        {
            // Passed through from the wrapped service; nothing is stored locally.
            get { return this.MyService.Id; }
        }

        /// <summary>
        /// Matches on everything before the last colon and ignores the version. Example:
        /// "urn:a:service:HBSDiagnostics:7" gives the base "urn:a:service:HBSDiagnostics", and the
        /// result is true when the connected identifier starts with that base, whatever version it
        /// has itself.
        /// </summary>
        public bool IsServiceOfType(string serviceType)
        {
            // return false for invalid ServiceTypes                                                                                                                                                                        
            if (serviceType.Length < 1) return false;

            // all ServiceTypes must contain at least one version separator                                                                                                                                                 
            int iFind = serviceType.LastIndexOf(":");
            // An identifier with no colon has no version separator, so it cannot match.
            if (iFind < 0) return false;

            // is the base of the serviceType the same?                                                                                                                                                                     
            string baseOfService = serviceType.Substring(0, iFind);
            // This is a prefix test, not an equality test: a shorter argument such as
            // "urn:a:service:HBS:1" yields "urn:a:service:HBS", which also matches any identifier
            // starting with it. The string overload of StartsWith compares using the current
            // culture.
            return this.MyService.ServiceTypeIdentifier.StartsWith(baseOfService);
        }

        /// <summary>
        /// Forwards loading to the service; the guard throws a NullReferenceException with a
        /// message before the field is dereferenced.
        /// </summary>
        public void LoadService()
        {
            if (MyService == null) throw new NullReferenceException("You must first connect to a device!");

            MyService.LoadService();
        }

        /// <summary>
        /// Reports the service's own loaded flag, behind the same guard as LoadService.
        /// </summary>
        public bool ServiceLoaded
        {
            get
            {
                if (MyService == null) throw new NullReferenceException("You must first connect to a device!");

                return this.MyService.ServiceLoaded;
            }
        }

        /// <summary>
        /// Fixed at 1.1 for this class, independent of the version parsed from the connected
        /// service identifier in the constructor.
        /// </summary>
        public int MajorVersion
        {
            get { return 1; }
        }
        public int MinorVersion
        {
            get { return 1; }
        }


        // used to keep track of what variables have been subscribed to                                                                                                                                 
        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        /// <summary>
        /// Guards both SubscribedToServiceEvents and MyVariableValues. Every add and remove
        /// accessor takes it inside its per-variable lock, while the service callback takes it
        /// alone, so the nesting order is always per-variable first, shared second.
        /// </summary>
        private Object LockSubscribedToServiceEvents = new Object();

        // the local values are kept here because the device may be connected with more than one client                                                                                              
        // events from the device are merged and the correct value for the context is always kept here                                                                                               
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();


        // used by evented variables                                                                                                                                                    
        private Object lockAlgoLogStr = new Object();
        /// <summary>
        /// One lock per variable serialises add and remove on that variable's handler list, so adds
        /// for Debug and FreqGen only contend while one of them holds the shared lock.
        /// </summary>
        private Object lockDebug = new Object();
        private Object lockFreqGen = new Object();
        private Object lockIFieldAct = new Object();
        private Object lockIFieldSet = new Object();
        private Object lockIGen = new Object();
        private Object lockILoad = new Object();
        private Object lockPowerFlags = new Object();
        private Object lockPWMField = new Object();
        private Object lockPWMGen = new Object();
        private Object lockTemperature = new Object();
        private Object lockU60Act = new Object();
        private Object lockUGenDC = new Object();
        private Object lockUref = new Object();
        private Object lockUTHDrive = new Object();
        private Object lockVarLogStr = new Object();
        private Object lockUBattCap = new Object();
        private Object lockIBackupIn = new Object();
        private Object lockIBackupOut = new Object();
        /// <summary>
        /// These lock names, the constructor keys and the strings used in the accessors have to
        /// stay in step; this lock is used only by BCBitsChanged.
        /// </summary>
        private Object lockBCBits = new Object();


        ////////// constructor /////////////
        public HBSDiagnostics(IService service)
        {
            // Every variable starts out not subscribed. The accessors index this dictionary
            // directly, so a variable missing here would throw KeyNotFoundException on its first
            // add or remove.
            SubscribedToServiceEvents.Add("AlgoLogStr", false);
            SubscribedToServiceEvents.Add("Debug", false);
            SubscribedToServiceEvents.Add("FreqGen", false);
            SubscribedToServiceEvents.Add("IFieldAct", false);
            SubscribedToServiceEvents.Add("IFieldSet", false);
            SubscribedToServiceEvents.Add("IGen", false);
            SubscribedToServiceEvents.Add("ILoad", false);
            SubscribedToServiceEvents.Add("PowerFlags", false);
            SubscribedToServiceEvents.Add("PWMField", false);
            SubscribedToServiceEvents.Add("PWMGen", false);
            SubscribedToServiceEvents.Add("Temperature", false);
            SubscribedToServiceEvents.Add("U60Act", false);
            SubscribedToServiceEvents.Add("UGenDC", false);
            SubscribedToServiceEvents.Add("Uref", false);
            SubscribedToServiceEvents.Add("UTHDrive", false);
            SubscribedToServiceEvents.Add("VarLogStr", false);
            SubscribedToServiceEvents.Add("UBattCap", false);
            SubscribedToServiceEvents.Add("IBackupIn", false);
            SubscribedToServiceEvents.Add("IBackupOut", false);
            SubscribedToServiceEvents.Add("BCBits", false);


            /////// check that the serviceobject can actually implement the service /////////
            int baseVersion = 1;
            // The identifier is split at its last colon, and the part before the colon must equal
            // the HBSDiagnostics base exactly; any other base throws XDOPException with code 1062.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-syneza-de:service:HBSDiagnostics")) throw new XDOPException("1062");
            int iVersion;
            // The part after the last colon must parse as Int32: ":1" gives 1, while a text suffix
            // such as ":x" fails TryParse and throws code 1062.
            if (!Int32.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out iVersion)) throw new XDOPException("1062");
            // Versions below baseVersion are refused, so ":0" throws while ":1" and ":5" pass; any
            // later version is accepted as long as the base matches.
            if (baseVersion > iVersion) throw new XDOPException("1062");

            // Assigned only after all three checks pass, so a refused service never produces an
            // instance.
            MyService = service;
        }


        //////////////////////////////////////////////////////////////
        //////// callback from service                          /////
        private void XDOPServiceCallback(IService service, string varName, object value)
        {
            // make sure that the callback is really for us
            if (!service.Equals(this.MyService)) return;

            // remember values
            lock (LockSubscribedToServiceEvents)
            {
                // Under the shared lock, any earlier value for varName is replaced, so the add
                // accessors read a consistent cache. Names outside the twenty are cached as well,
                // but no branch below fires for them; calls for any other service object returned
                // earlier, before reaching this line.
                if (MyVariableValues.ContainsKey(varName)) MyVariableValues.Remove(varName);
                MyVariableValues.Add(varName, value);
            }


            // call registered event handles
            if (varName.Equals("AlgoLogStr")) if (EventStorageAlgoLogStr != null) EventStorageAlgoLogStr((string)value);
            // Each branch unboxes to the exact type of its variable, because an unboxing cast does
            // not convert: a Debug value boxed as Int32 instead of UInt16 would throw
            // InvalidCastException. Handlers run after the shared lock is released, on whatever
            // thread made this callback.
            if (varName.Equals("Debug")) if (EventStorageDebug != null) EventStorageDebug((UInt16)value);
            if (varName.Equals("FreqGen")) if (EventStorageFreqGen != null) EventStorageFreqGen((float)value);
            if (varName.Equals("IFieldAct")) if (EventStorageIFieldAct != null) EventStorageIFieldAct((float)value);
            if (varName.Equals("IFieldSet")) if (EventStorageIFieldSet != null) EventStorageIFieldSet((float)value);
            if (varName.Equals("IGen")) if (EventStorageIGen != null) EventStorageIGen((float)value);
            if (varName.Equals("ILoad")) if (EventStorageILoad != null) EventStorageILoad((float)value);
            // PowerFlags, PWMField and PWMGen share Debug's UInt16 unboxing, so the service must
            // deliver all four as boxed UInt16.
            if (varName.Equals("PowerFlags")) if (EventStoragePowerFlags != null) EventStoragePowerFlags((UInt16)value);
            if (varName.Equals("PWMField")) if (EventStoragePWMField != null) EventStoragePWMField((UInt16)value);
            if (varName.Equals("PWMGen")) if (EventStoragePWMGen != null) EventStoragePWMGen((UInt16)value);
            if (varName.Equals("Temperature")) if (EventStorageTemperature != null) EventStorageTemperature((float)value);
            if (varName.Equals("U60Act")) if (EventStorageU60Act != null) EventStorageU60Act((float)value);
            if (varName.Equals("UGenDC")) if (EventStorageUGenDC != null) EventStorageUGenDC((float)value);
            if (varName.Equals("Uref")) if (EventStorageUref != null) EventStorageUref((float)value);
            if (varName.Equals("UTHDrive")) if (EventStorageUTHDrive != null) EventStorageUTHDrive((float)value);
            // The string casts for VarLogStr and AlgoLogStr pass a null value through as null, but
            // throw on any non-string object.
            if (varName.Equals("VarLogStr")) if (EventStorageVarLogStr != null) EventStorageVarLogStr((string)value);
            if (varName.Equals("UBattCap")) if (EventStorageUBattCap != null) EventStorageUBattCap((float)value);
            if (varName.Equals("IBackupIn")) if (EventStorageIBackupIn != null) EventStorageIBackupIn((float)value);
            if (varName.Equals("IBackupOut")) if (EventStorageIBackupOut != null) EventStorageIBackupOut((float)value);
            // Every comparison runs even after a match, but the names are distinct, so at most one
            // handler list is invoked per callback.
            if (varName.Equals("BCBits")) if (EventStorageBCBits != null) EventStorageBCBits((byte)value);
        }


        /// Actions //////////
        public void GetEventMask(ref UInt16 mask)
        {
            // inOutVariables carries the input arguments, of which this getter has none, and
            // outVariables receives the results; it is passed by ref, so the service may hand back
            // a different dictionary.
            Dictionary<string, object> inOutVariables = new Dictionary<string, object>();
            Dictionary<string, object> outVariables = new Dictionary<string, object>();

            this.MyService.InvokeAction("GetEventMask", inOutVariables, ref outVariables);

            // The action must return an entry named mask; without one, a plain Exception names
            // both the action and the argument.
            if (!outVariables.ContainsKey("mask")) throw new Exception("An out argument couldn't be mapped, action was: GetEventMask, Argument: mask");
            // Unboxed as UInt16, so the service must return exactly that type or the cast throws
            // InvalidCastException.
            mask = (UInt16)outVariables["mask"];
        }

        /// <summary>
        /// Sends mask as the only input argument; anything the service puts in outVariables is
        /// ignored.
        /// </summary>
        public void SetEventMask(UInt16 mask)
        {
            Dictionary<string, object> inOutVariables = new Dictionary<string, object>();
            Dictionary<string, object> outVariables = new Dictionary<string, object>();
            inOutVariables.Add("mask", mask);

            // Any failure inside InvokeAction propagates to the caller unchanged, because no
            // exception is caught here.
            this.MyService.InvokeAction("SetEventMask", inOutVariables, ref outVariables);
        }

        /// <summary>
        /// Same exchange as GetEventMask, but against the GetEventMask1 action, so the two masks
        /// are read independently of each other.
        /// </summary>
        public void GetEventMask1(ref UInt16 mask)
        {
            Dictionary<string, object> inOutVariables = new Dictionary<string, object>();
            Dictionary<string, object> outVariables = new Dictionary<string, object>();

            this.MyService.InvokeAction("GetEventMask1", inOutVariables, ref outVariables);

            if (!outVariables.ContainsKey("mask")) throw new Exception("An out argument couldn't be mapped, action was: GetEventMask1, Argument: mask");
            // Same exact-type rule as in GetEventMask: the returned mask must be a boxed UInt16.
            mask = (UInt16)outVariables["mask"];
        }

        /// <summary>
        /// Mirrors SetEventMask for the second mask, using the SetEventMask1 action name.
        /// </summary>
        public void SetEventMask1(UInt16 mask)
        {
            Dictionary<string, object> inOutVariables = new Dictionary<string, object>();
            Dictionary<string, object> outVariables = new Dictionary<string, object>();
            inOutVariables.Add("mask", mask);

            this.MyService.InvokeAction("SetEventMask1", inOutVariables, ref outVariables);
        }


        /// Variables //////////
        public string AlgoLogStr
        {
            // Queries the service on every read instead of using MyVariableValues, so the getter
            // works whether or not any handler is subscribed; a null result stays null through the
            // string cast.
            get { return (string)this.MyService.QueryVariable("AlgoLogStr"); }
        }

        /// <summary>
        /// Uses explicit accessors so that registration with the service follows the presence of
        /// handlers rather than being fixed at construction.
        /// </summary>
        public event OnChangeHBSDiagnosticsAlgoLogStr AlgoLogStrChanged
        {
            add
            {
                // Held for the whole add, so a concurrent remove of AlgoLogStr cannot unregister
                // the callback between the flag update and the delegate combine.
                lock (lockAlgoLogStr)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["AlgoLogStr"])
                        {
                            // The first handler registers XDOPServiceCallback for AlgoLogStr.
                            // Nothing is replayed on this path, even if a value cached during an
                            // earlier subscription is still present.
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "AlgoLogStr");
                        }
                        else
                        {
                            // Later handlers receive the last cached value at once, before they
                            // are combined, so only the new handler is called. That call runs
                            // while both locks are held.
                            if (MyVariableValues.ContainsKey("AlgoLogStr")) value((string)MyVariableValues["AlgoLogStr"]);
                        }
                        // Set on both paths; after a first registration it turns true, and on the
                        // replay path it was already true.
                        SubscribedToServiceEvents["AlgoLogStr"] = true;
                    }
                    
                    // add event handler
                    EventStorageAlgoLogStr = (OnChangeHBSDiagnosticsAlgoLogStr)Delegate.Combine(EventStorageAlgoLogStr, value);
                }
            }
            remove
            {
                // Removing a handler that was never added leaves the list unchanged, but the
                // subscription check below still runs.
                lock (lockAlgoLogStr)
                {
                    // remove event handler
                    EventStorageAlgoLogStr = (OnChangeHBSDiagnosticsAlgoLogStr)Delegate.Remove(EventStorageAlgoLogStr, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["AlgoLogStr"])
                        {
                            // Delegate.Remove returns null once the last handler is gone, so the
                            // null test is the usual trigger; the length test is only evaluated
                            // for a non-null delegate.
                            if (EventStorageAlgoLogStr == null || EventStorageAlgoLogStr.GetInvocationList().Length == 0)
                            {
                                // The new delegate over the same method and instance is equal,
                                // under delegate equality, to the one built in add.
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "AlgoLogStr");
                                // Clearing the flag makes the next add register again.
                                // MyVariableValues keeps the last AlgoLogStr value, but that first
                                // add does not replay it.
                                SubscribedToServiceEvents["AlgoLogStr"] = false;
                            }
                        }
                    }
                }
            }
        }

        public UInt16 Debug
        {
            // Unboxes the queried object as UInt16, so the service must return exactly that type.
            get { return (UInt16)this.MyService.QueryVariable("Debug"); }
        }

        /// <summary>
        /// Same subscription scheme as AlgoLogStrChanged, keyed on "Debug" and serialised by
        /// lockDebug.
        /// </summary>
        public event OnChangeHBSDiagnosticsDebug DebugChanged
        {
            add
            {
                lock (lockDebug)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        // Example: if handler A is added and then handler B, A registers the
                        // callback, and B receives the cached Debug value only if a callback has
                        // already delivered one in between.
                        if (!SubscribedToServiceEvents["Debug"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "Debug");
                        }
                        else
                        {
                            if (MyVariableValues.ContainsKey("Debug")) value((UInt16)MyVariableValues["Debug"]);
                        }
                        SubscribedToServiceEvents["Debug"] = true;
                    }
                    
                    // add event handler
                    EventStorageDebug = (OnChangeHBSDiagnosticsDebug)Delegate.Combine(EventStorageDebug, value);
                }
            }
            remove
            {
                lock (lockDebug)
                {
                    // remove event handler
                    EventStorageDebug = (OnChangeHBSDiagnosticsDebug)Delegate.Remove(EventStorageDebug, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["Debug"])
                        {
                            // Example: after adding A and B, removing A leaves B, so the
                            // registration stays; removing B then makes the delegate null and
                            // unregisters Debug.
                            if (EventStorageDebug == null || EventStorageDebug.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "Debug");
                                SubscribedToServiceEvents["Debug"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float FreqGen
        {
            // A float read straight from the service on each access, with no conversion or
            // rounding here.
            get { return (float)this.MyService.QueryVariable("FreqGen"); }
        }

        public event OnChangeHBSDiagnosticsFreqGen FreqGenChanged
        {
            add
            {
                lock (lockFreqGen)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        // lockFreqGen serialises concurrent adds, so of two racing first
                        // subscribers only one sees the flag false and registers the callback.
                        if (!SubscribedToServiceEvents["FreqGen"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "FreqGen");
                        }
                        else
                        {
                            // The replay unboxes the cached object as float, the same cast the
                            // callback uses when it dispatches FreqGen.
                            if (MyVariableValues.ContainsKey("FreqGen")) value((float)MyVariableValues["FreqGen"]);
                        }
                        SubscribedToServiceEvents["FreqGen"] = true;
                    }
                    
                    // add event handler
                    EventStorageFreqGen = (OnChangeHBSDiagnosticsFreqGen)Delegate.Combine(EventStorageFreqGen, value);
                }
            }
            remove
            {
                lock (lockFreqGen)
                {
                    // remove event handler
                    EventStorageFreqGen = (OnChangeHBSDiagnosticsFreqGen)Delegate.Remove(EventStorageFreqGen, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["FreqGen"])
                        {
                            // Only the FreqGen registration is dropped when its list empties; the
                            // registrations of other variables are untouched.
                            if (EventStorageFreqGen == null || EventStorageFreqGen.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "FreqGen");
                                SubscribedToServiceEvents["FreqGen"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float IFieldAct
        {
            // A float read on each call; the cached value in MyVariableValues is not consulted.
            get { return (float)this.MyService.QueryVariable("IFieldAct"); }
        }

        /// <summary>
        /// Handlers receive the float from the callback or, when they subscribe later, the cached
        /// IFieldAct value at once.
        /// </summary>
        public event OnChangeHBSDiagnosticsIFieldAct IFieldActChanged
        {
            add
            {
                lock (lockIFieldAct)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["IFieldAct"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "IFieldAct");
                        }
                        else
                        {
                            // The replay calls value directly, not EventStorageIFieldAct, so
                            // handlers that were already attached are not called a second time.
                            if (MyVariableValues.ContainsKey("IFieldAct")) value((float)MyVariableValues["IFieldAct"]);
                        }
                        SubscribedToServiceEvents["IFieldAct"] = true;
                    }
                    
                    // add event handler
                    EventStorageIFieldAct = (OnChangeHBSDiagnosticsIFieldAct)Delegate.Combine(EventStorageIFieldAct, value);
                }
            }
            remove
            {
                lock (lockIFieldAct)
                {
                    // remove event handler
                    EventStorageIFieldAct = (OnChangeHBSDiagnosticsIFieldAct)Delegate.Remove(EventStorageIFieldAct, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["IFieldAct"])
                        {
                            if (EventStorageIFieldAct == null || EventStorageIFieldAct.GetInvocationList().Length == 0)
                            {
                                // Runs under both lockIFieldAct and the shared lock, so a
                                // concurrent add of IFieldAct waits until the flag is cleared and
                                // then registers afresh.
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "IFieldAct");
                                SubscribedToServiceEvents["IFieldAct"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float IFieldSet
        {
            // Read from the service on demand; throws InvalidCastException if the returned object
            // is not a boxed float.
            get { return (float)this.MyService.QueryVariable("IFieldSet"); }
        }

        public event OnChangeHBSDiagnosticsIFieldSet IFieldSetChanged
        {
            add
            {
                lock (lockIFieldSet)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        // A false flag means either that no handler was ever added or that the
                        // last one was removed; in both cases the callback is registered again.
                        if (!SubscribedToServiceEvents["IFieldSet"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "IFieldSet");
                        }
                        else
                        {
                            if (MyVariableValues.ContainsKey("IFieldSet")) value((float)MyVariableValues["IFieldSet"]);
                        }
                        SubscribedToServiceEvents["IFieldSet"] = true;
                    }
                    
                    // add event handler
                    EventStorageIFieldSet = (OnChangeHBSDiagnosticsIFieldSet)Delegate.Combine(EventStorageIFieldSet, value);
                }
            }
            remove
            {
                lock (lockIFieldSet)
                {
                    // remove event handler
                    EventStorageIFieldSet = (OnChangeHBSDiagnosticsIFieldSet)Delegate.Remove(EventStorageIFieldSet, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["IFieldSet"])
                        {
                            // The invocation list length is read only for a non-null delegate,
                            // because the || stops at the null test.
                            if (EventStorageIFieldSet == null || EventStorageIFieldSet.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "IFieldSet");
                                SubscribedToServiceEvents["IFieldSet"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float IGen
        {
            // A float getter backed by QueryVariable, whether or not IGenChanged has subscribers.
            get { return (float)this.MyService.QueryVariable("IGen"); }
        }

        public event OnChangeHBSDiagnosticsIGen IGenChanged
        {
            add
            {
                lock (lockIGen)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["IGen"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "IGen");
                        }
                        else
                        {
                            // Skipped when the callback has not yet delivered IGen, so a new
                            // handler may hear nothing until the next change arrives.
                            if (MyVariableValues.ContainsKey("IGen")) value((float)MyVariableValues["IGen"]);
                        }
                        SubscribedToServiceEvents["IGen"] = true;
                    }
                    
                    // add event handler
                    EventStorageIGen = (OnChangeHBSDiagnosticsIGen)Delegate.Combine(EventStorageIGen, value);
                }
            }
            remove
            {
                lock (lockIGen)
                {
                    // remove event handler
                    EventStorageIGen = (OnChangeHBSDiagnosticsIGen)Delegate.Remove(EventStorageIGen, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["IGen"])
                        {
                            // Removing the same last handler twice is harmless: the first removal
                            // clears the flag, and the second finds the flag false and does not
                            // unregister again.
                            if (EventStorageIGen == null || EventStorageIGen.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "IGen");
                                SubscribedToServiceEvents["IGen"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float ILoad
        {
            // The same on-demand float query as IGen, with its own variable name.
            get { return (float)this.MyService.QueryVariable("ILoad"); }
        }

        public event OnChangeHBSDiagnosticsILoad ILoadChanged
        {
            add
            {
                lock (lockILoad)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["ILoad"])
                        {
                            // The shared callback is registered per variable name, so the service
                            // is asked for ILoad notifications separately from all others.
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "ILoad");
                        }
                        else
                        {
                            if (MyVariableValues.ContainsKey("ILoad")) value((float)MyVariableValues["ILoad"]);
                        }
                        SubscribedToServiceEvents["ILoad"] = true;
                    }
                    
                    // add event handler
                    EventStorageILoad = (OnChangeHBSDiagnosticsILoad)Delegate.Combine(EventStorageILoad, value);
                }
            }
            remove
            {
                lock (lockILoad)
                {
                    // remove event handler
                    EventStorageILoad = (OnChangeHBSDiagnosticsILoad)Delegate.Remove(EventStorageILoad, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["ILoad"])
                        {
                            // Example: with three handlers attached and removed one at a time,
                            // ILoad is unregistered only on the third removal.
                            if (EventStorageILoad == null || EventStorageILoad.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "ILoad");
                                SubscribedToServiceEvents["ILoad"] = false;
                            }
                        }
                    }
                }
            }
        }

        public UInt16 PowerFlags
        {
            // A UInt16 read, unboxed the same way as Debug.
            get { return (UInt16)this.MyService.QueryVariable("PowerFlags"); }
        }

        public event OnChangeHBSDiagnosticsPowerFlags PowerFlagsChanged
        {
            add
            {
                lock (lockPowerFlags)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["PowerFlags"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "PowerFlags");
                        }
                        else
                        {
                            // Replays the cached PowerFlags as UInt16; a cached object of any
                            // other boxed type would make this add throw InvalidCastException
                            // before the handler is combined.
                            if (MyVariableValues.ContainsKey("PowerFlags")) value((UInt16)MyVariableValues["PowerFlags"]);
                        }
                        SubscribedToServiceEvents["PowerFlags"] = true;
                    }
                    
                    // add event handler
                    EventStoragePowerFlags = (OnChangeHBSDiagnosticsPowerFlags)Delegate.Combine(EventStoragePowerFlags, value);
                }
            }
            remove
            {
                lock (lockPowerFlags)
                {
                    // remove event handler
                    EventStoragePowerFlags = (OnChangeHBSDiagnosticsPowerFlags)Delegate.Remove(EventStoragePowerFlags, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["PowerFlags"])
                        {
                            // Once PowerFlags has no handlers, callbacks for it stop only after
                            // the service honours RemoveEventCallback; until then they still
                            // update the cache.
                            if (EventStoragePowerFlags == null || EventStoragePowerFlags.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "PowerFlags");
                                SubscribedToServiceEvents["PowerFlags"] = false;
                            }
                        }
                    }
                }
            }
        }

        public UInt16 PWMField
        {
            // A UInt16 value taken straight from QueryVariable on every access.
            get { return (UInt16)this.MyService.QueryVariable("PWMField"); }
        }

        public event OnChangeHBSDiagnosticsPWMField PWMFieldChanged
        {
            add
            {
                lock (lockPWMField)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["PWMField"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "PWMField");
                        }
                        else
                        {
                            // The replay goes only to the handler being added, with the UInt16
                            // PWMField value cached from the last callback.
                            if (MyVariableValues.ContainsKey("PWMField")) value((UInt16)MyVariableValues["PWMField"]);
                        }
                        SubscribedToServiceEvents["PWMField"] = true;
                    }
                    
                    // add event handler
                    EventStoragePWMField = (OnChangeHBSDiagnosticsPWMField)Delegate.Combine(EventStoragePWMField, value);
                }
            }
            remove
            {
                lock (lockPWMField)
                {
                    // remove event handler
                    EventStoragePWMField = (OnChangeHBSDiagnosticsPWMField)Delegate.Remove(EventStoragePWMField, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["PWMField"])
                        {
                            // Same emptiness test as the other variables; other PWM-named
                            // variables keep their own flags and registrations.
                            if (EventStoragePWMField == null || EventStoragePWMField.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "PWMField");
                                SubscribedToServiceEvents["PWMField"] = false;
                            }
                        }
                    }
                }
            }
        }

        public UInt16 PWMGen
        {
            // A UInt16 read for PWMGen, independent of PWMField although both share the type.
            get { return (UInt16)this.MyService.QueryVariable("PWMGen"); }
        }

        public event OnChangeHBSDiagnosticsPWMGen PWMGenChanged
        {
            add
            {
                lock (lockPWMGen)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["PWMGen"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "PWMGen");
                        }
                        else
                        {
                            // Handlers added after the first one see the cached PWMGen value
                            // immediately, so they do not have to wait for the next device change.
                            if (MyVariableValues.ContainsKey("PWMGen")) value((UInt16)MyVariableValues["PWMGen"]);
                        }
                        SubscribedToServiceEvents["PWMGen"] = true;
                    }
                    
                    // add event handler
                    EventStoragePWMGen = (OnChangeHBSDiagnosticsPWMGen)Delegate.Combine(EventStoragePWMGen, value);
                }
            }
            remove
            {
                lock (lockPWMGen)
                {
                    // remove event handler
                    EventStoragePWMGen = (OnChangeHBSDiagnosticsPWMGen)Delegate.Remove(EventStoragePWMGen, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["PWMGen"])
                        {
                            // Clearing the last PWMGen handler unregisters only "PWMGen" with the
                            // service.
                            if (EventStoragePWMGen == null || EventStoragePWMGen.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "PWMGen");
                                SubscribedToServiceEvents["PWMGen"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float Temperature
        {
            // Returns the float from the service; no unit conversion happens here.
            get { return (float)this.MyService.QueryVariable("Temperature"); }
        }

        public event OnChangeHBSDiagnosticsTemperature TemperatureChanged
        {
            add
            {
                lock (lockTemperature)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        // The flag check and the AddEventCallback call sit in the same locked
                        // block, so the flag cannot say subscribed before registration is
                        // attempted.
                        if (!SubscribedToServiceEvents["Temperature"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "Temperature");
                        }
                        else
                        {
                            // Temperature is replayed as float from the cache, the same cast that
                            // XDOPServiceCallback applies when dispatching it.
                            if (MyVariableValues.ContainsKey("Temperature")) value((float)MyVariableValues["Temperature"]);
                        }
                        SubscribedToServiceEvents["Temperature"] = true;
                    }
                    
                    // add event handler
                    EventStorageTemperature = (OnChangeHBSDiagnosticsTemperature)Delegate.Combine(EventStorageTemperature, value);
                }
            }
            remove
            {
                lock (lockTemperature)
                {
                    // remove event handler
                    EventStorageTemperature = (OnChangeHBSDiagnosticsTemperature)Delegate.Remove(EventStorageTemperature, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["Temperature"])
                        {
                            // Unregisters Temperature once its handler list is empty; cached
                            // values remain in MyVariableValues.
                            if (EventStorageTemperature == null || EventStorageTemperature.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "Temperature");
                                SubscribedToServiceEvents["Temperature"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float U60Act
        {
            // A float read from the service on each access.
            get { return (float)this.MyService.QueryVariable("U60Act"); }
        }

        public event OnChangeHBSDiagnosticsU60Act U60ActChanged
        {
            add
            {
                lock (lockU60Act)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["U60Act"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "U60Act");
                        }
                        else
                        {
                            // Only reached when U60Act is already registered, so the cache may
                            // hold a value delivered since that registration or one kept from
                            // before.
                            if (MyVariableValues.ContainsKey("U60Act")) value((float)MyVariableValues["U60Act"]);
                        }
                        SubscribedToServiceEvents["U60Act"] = true;
                    }
                    
                    // add event handler
                    EventStorageU60Act = (OnChangeHBSDiagnosticsU60Act)Delegate.Combine(EventStorageU60Act, value);
                }
            }
            remove
            {
                lock (lockU60Act)
                {
                    // remove event handler
                    EventStorageU60Act = (OnChangeHBSDiagnosticsU60Act)Delegate.Remove(EventStorageU60Act, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["U60Act"])
                        {
                            // The flag is tested before the list, so a remove while not registered
                            // never calls RemoveEventCallback.
                            if (EventStorageU60Act == null || EventStorageU60Act.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "U60Act");
                                SubscribedToServiceEvents["U60Act"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float UGenDC
        {
            // A float query for UGenDC; the service must return exactly a boxed float.
            get { return (float)this.MyService.QueryVariable("UGenDC"); }
        }

        public event OnChangeHBSDiagnosticsUGenDC UGenDCChanged
        {
            add
            {
                lock (lockUGenDC)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["UGenDC"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "UGenDC");
                        }
                        else
                        {
                            // Replays the UGenDC value under both locks, so a handler that adds or
                            // removes another event from inside this call takes that event's lock
                            // while holding the shared one.
                            if (MyVariableValues.ContainsKey("UGenDC")) value((float)MyVariableValues["UGenDC"]);
                        }
                        SubscribedToServiceEvents["UGenDC"] = true;
                    }
                    
                    // add event handler
                    EventStorageUGenDC = (OnChangeHBSDiagnosticsUGenDC)Delegate.Combine(EventStorageUGenDC, value);
                }
            }
            remove
            {
                lock (lockUGenDC)
                {
                    // remove event handler
                    EventStorageUGenDC = (OnChangeHBSDiagnosticsUGenDC)Delegate.Remove(EventStorageUGenDC, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["UGenDC"])
                        {
                            // Example: a single handler added and removed returns UGenDC to its
                            // initial unsubscribed state.
                            if (EventStorageUGenDC == null || EventStorageUGenDC.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "UGenDC");
                                SubscribedToServiceEvents["UGenDC"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float Uref
        {
            // A float read for Uref straight from the service.
            get { return (float)this.MyService.QueryVariable("Uref"); }
        }

        public event OnChangeHBSDiagnosticsUref UrefChanged
        {
            add
            {
                lock (lockUref)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["Uref"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "Uref");
                        }
                        else
                        {
                            // As with every variable, the replay happens only on the else branch,
                            // that is only when a registration already exists.
                            if (MyVariableValues.ContainsKey("Uref")) value((float)MyVariableValues["Uref"]);
                        }
                        SubscribedToServiceEvents["Uref"] = true;
                    }
                    
                    // add event handler
                    EventStorageUref = (OnChangeHBSDiagnosticsUref)Delegate.Combine(EventStorageUref, value);
                }
            }
            remove
            {
                lock (lockUref)
                {
                    // remove event handler
                    EventStorageUref = (OnChangeHBSDiagnosticsUref)Delegate.Remove(EventStorageUref, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["Uref"])
                        {
                            // The last Uref handler removed unregisters Uref, and the next add
                            // registers it again.
                            if (EventStorageUref == null || EventStorageUref.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "Uref");
                                SubscribedToServiceEvents["Uref"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float UTHDrive
        {
            // A float read for UTHDrive on each access.
            get { return (float)this.MyService.QueryVariable("UTHDrive"); }
        }

        public event OnChangeHBSDiagnosticsUTHDrive UTHDriveChanged
        {
            add
            {
                lock (lockUTHDrive)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["UTHDrive"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "UTHDrive");
                        }
                        else
                        {
                            // Unboxes the cached UTHDrive as float before calling the new handler.
                            if (MyVariableValues.ContainsKey("UTHDrive")) value((float)MyVariableValues["UTHDrive"]);
                        }
                        SubscribedToServiceEvents["UTHDrive"] = true;
                    }
                    
                    // add event handler
                    EventStorageUTHDrive = (OnChangeHBSDiagnosticsUTHDrive)Delegate.Combine(EventStorageUTHDrive, value);
                }
            }
            remove
            {
                lock (lockUTHDrive)
                {
                    // remove event handler
                    EventStorageUTHDrive = (OnChangeHBSDiagnosticsUTHDrive)Delegate.Remove(EventStorageUTHDrive, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["UTHDrive"])
                        {
                            // When this removes the final UTHDrive handler, the callback stops
                            // reaching any handler for UTHDrive even if the service still calls
                            // it.
                            if (EventStorageUTHDrive == null || EventStorageUTHDrive.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "UTHDrive");
                                SubscribedToServiceEvents["UTHDrive"] = false;
                            }
                        }
                    }
                }
            }
        }

        public string VarLogStr
        {
            // The second string variable; as with AlgoLogStr, a null from the service passes
            // through the cast as null.
            get { return (string)this.MyService.QueryVariable("VarLogStr"); }
        }

        public event OnChangeHBSDiagnosticsVarLogStr VarLogStrChanged
        {
            add
            {
                lock (lockVarLogStr)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["VarLogStr"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "VarLogStr");
                        }
                        else
                        {
                            // Replays the cached string, which is null if the callback delivered
                            // null, because ContainsKey is true for a stored null value.
                            if (MyVariableValues.ContainsKey("VarLogStr")) value((string)MyVariableValues["VarLogStr"]);
                        }
                        SubscribedToServiceEvents["VarLogStr"] = true;
                    }
                    
                    // add event handler
                    EventStorageVarLogStr = (OnChangeHBSDiagnosticsVarLogStr)Delegate.Combine(EventStorageVarLogStr, value);
                }
            }
            remove
            {
                lock (lockVarLogStr)
                {
                    // remove event handler
                    EventStorageVarLogStr = (OnChangeHBSDiagnosticsVarLogStr)Delegate.Remove(EventStorageVarLogStr, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["VarLogStr"])
                        {
                            // Unregisters VarLogStr independently of AlgoLogStr, though both carry
                            // strings.
                            if (EventStorageVarLogStr == null || EventStorageVarLogStr.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "VarLogStr");
                                SubscribedToServiceEvents["VarLogStr"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float UBattCap
        {
            // A float read for UBattCap from the service.
            get { return (float)this.MyService.QueryVariable("UBattCap"); }
        }

        public event OnChangeHBSDiagnosticsUBattCap UBattCapChanged
        {
            add
            {
                lock (lockUBattCap)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["UBattCap"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "UBattCap");
                        }
                        else
                        {
                            // The cached UBattCap reaches only the handler being added, before it
                            // joins EventStorageUBattCap.
                            if (MyVariableValues.ContainsKey("UBattCap")) value((float)MyVariableValues["UBattCap"]);
                        }
                        SubscribedToServiceEvents["UBattCap"] = true;
                    }
                    
                    // add event handler
                    EventStorageUBattCap = (OnChangeHBSDiagnosticsUBattCap)Delegate.Combine(EventStorageUBattCap, value);
                }
            }
            remove
            {
                lock (lockUBattCap)
                {
                    // remove event handler
                    EventStorageUBattCap = (OnChangeHBSDiagnosticsUBattCap)Delegate.Remove(EventStorageUBattCap, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["UBattCap"])
                        {
                            // Empty-list check for UBattCap, the same rule as for the other
                            // floats.
                            if (EventStorageUBattCap == null || EventStorageUBattCap.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "UBattCap");
                                SubscribedToServiceEvents["UBattCap"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float IBackupIn
        {
            // A float read for IBackupIn on demand.
            get { return (float)this.MyService.QueryVariable("IBackupIn"); }
        }

        public event OnChangeHBSDiagnosticsIBackupIn IBackupInChanged
        {
            add
            {
                lock (lockIBackupIn)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["IBackupIn"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "IBackupIn");
                        }
                        else
                        {
                            // Replays IBackupIn as float when a value is already cached.
                            if (MyVariableValues.ContainsKey("IBackupIn")) value((float)MyVariableValues["IBackupIn"]);
                        }
                        SubscribedToServiceEvents["IBackupIn"] = true;
                    }
                    
                    // add event handler
                    EventStorageIBackupIn = (OnChangeHBSDiagnosticsIBackupIn)Delegate.Combine(EventStorageIBackupIn, value);
                }
            }
            remove
            {
                lock (lockIBackupIn)
                {
                    // remove event handler
                    EventStorageIBackupIn = (OnChangeHBSDiagnosticsIBackupIn)Delegate.Remove(EventStorageIBackupIn, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["IBackupIn"])
                        {
                            // IBackupIn is unregistered separately from IBackupOut.
                            if (EventStorageIBackupIn == null || EventStorageIBackupIn.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "IBackupIn");
                                SubscribedToServiceEvents["IBackupIn"] = false;
                            }
                        }
                    }
                }
            }
        }

        public float IBackupOut
        {
            // A float read for IBackupOut on demand.
            get { return (float)this.MyService.QueryVariable("IBackupOut"); }
        }

        public event OnChangeHBSDiagnosticsIBackupOut IBackupOutChanged
        {
            add
            {
                lock (lockIBackupOut)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["IBackupOut"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "IBackupOut");
                        }
                        else
                        {
                            // Replays IBackupOut as float from the cache, under both locks.
                            if (MyVariableValues.ContainsKey("IBackupOut")) value((float)MyVariableValues["IBackupOut"]);
                        }
                        SubscribedToServiceEvents["IBackupOut"] = true;
                    }
                    
                    // add event handler
                    EventStorageIBackupOut = (OnChangeHBSDiagnosticsIBackupOut)Delegate.Combine(EventStorageIBackupOut, value);
                }
            }
            remove
            {
                lock (lockIBackupOut)
                {
                    // remove event handler
                    EventStorageIBackupOut = (OnChangeHBSDiagnosticsIBackupOut)Delegate.Remove(EventStorageIBackupOut, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["IBackupOut"])
                        {
                            // Unregisters IBackupOut once its last handler leaves.
                            if (EventStorageIBackupOut == null || EventStorageIBackupOut.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "IBackupOut");
                                SubscribedToServiceEvents["IBackupOut"] = false;
                            }
                        }
                    }
                }
            }
        }

        public byte BCBits
        {
            // The only byte-typed variable: the returned object must be a boxed byte, or the cast
            // throws InvalidCastException.
            get { return (byte)this.MyService.QueryVariable("BCBits"); }
        }

        public event OnChangeHBSDiagnosticsBCBits BCBitsChanged
        {
            add
            {
                lock (lockBCBits)
                {
                    // subscribe to service event
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["BCBits"])
                        {
                            this.MyService.AddEventCallback(new IServiceCallback(XDOPServiceCallback), "BCBits");
                        }
                        else
                        {
                            // Replays as byte, matching the cast applied to BCBits in
                            // XDOPServiceCallback.
                            if (MyVariableValues.ContainsKey("BCBits")) value((byte)MyVariableValues["BCBits"]);
                        }
                        SubscribedToServiceEvents["BCBits"] = true;
                    }
                    
                    // add event handler
                    EventStorageBCBits = (OnChangeHBSDiagnosticsBCBits)Delegate.Combine(EventStorageBCBits, value);
                }
            }
            remove
            {
                lock (lockBCBits)
                {
                    // remove event handler
                    EventStorageBCBits = (OnChangeHBSDiagnosticsBCBits)Delegate.Remove(EventStorageBCBits, value);

                    // check if we still need to be subscribe to defining service
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["BCBits"])
                        {
                            // As for the other variables, the last BCBits handler removed
                            // unregisters BCBits and clears its flag for the next add.
                            if (EventStorageBCBits == null || EventStorageBCBits.GetInvocationList().Length == 0)
                            {
                                this.MyService.RemoveEventCallback(new IServiceCallback(XDOPServiceCallback), "BCBits");
                                SubscribedToServiceEvents["BCBits"] = false;
                            }
                        }
                    }
                }
            }
        }


    }
}
