/*
 * Two classes wrap a generic XDOP.Level2.IService behind typed members. Each action becomes an
 * InvokeAction call with a dictionary of arguments keyed by name. Each state variable becomes a
 * getter that queries the service and a change event. The constructor checks the service type
 * identifier and its major version before storing the service, and every other member goes through
 * that stored MyService. Events subscribe lazily: the first handler added for a variable registers
 * the shared XDOPServiceCallback for that name, and removing the last handler unregisters it. The
 * callback caches each incoming value in MyVariableValues and then raises the matching stored
 * delegate.
 */
using System;
using XDOP;
using System.Collections.Generic;
using CodeGenerator;

namespace XDOP.schemas_galdevia_org.service
{
    /// <summary>
    /// Typed client for the ExtendedRemote service. It has four string or byte state variables
    /// (RFID, TerminalLanguage, Permissions, RequestedProfileResult), each with a change event,
    /// plus seven fire-and-forget actions.
    /// </summary>
    public class ExtendedRemoteService : ISExtendedRemoteService, IServiceObjectV4
    {
        /// <summary>
        /// Assigned only at the end of the constructor, after every type and version check has
        /// passed. A constructor that throws leaves no usable instance.
        /// </summary>
        private XDOP.Level2.IService MyService;
        /// <summary>
        /// Handler lists raised by XDOPServiceCallback. Each one is combined and removed only under
        /// its own per-event lock.
        /// </summary>
        private OnChangeExtendedRemoteServiceRFID EventStorageRFID;
        private OnChangeExtendedRemoteServiceTerminalLanguage EventStorageTerminalLanguage;
        private OnChangeExtendedRemoteServicePermissions EventStoragePermissions;
        private OnChangeExtendedRemoteServiceRequestedProfileResult EventStorageRequestedProfileResult;
        /// <summary>
        /// Full type string including the version suffix. The instance's ServiceType instead
        /// reports the identifier of the wrapped service, which may carry a higher version.
        /// </summary>
        public static String CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:ExtendedRemote:1"; } }
        public String ServiceType { get { return MyService.ServiceTypeIdentifier; } }
        public String ServiceId { get { return MyService.Id; } }
        /// <summary>
        /// Drops everything from the last colon onward and tests whether the wrapped service's
        /// identifier starts with the rest, so the version is ignored. Example: "a:b:3" reduces to
        /// "a:b" and matches any identifier beginning with "a:b". An empty string or one with no
        /// colon returns false, and a null argument throws on the Length read.
        /// </summary>
        public bool IsServiceOfType(String serviceType)
        {
            if (serviceType.Length < 1)
                return false;

            int index = serviceType.LastIndexOf(":");
            if (index < 0)
                return false;
            String withoutVersion = serviceType.Substring(0, index);
            return MyService.ServiceTypeIdentifier.StartsWith(withoutVersion);
        }
        /// <summary>
        /// Forwards to the wrapped service. The null check only matters if MyService was never set.
        /// </summary>
        public void LoadService()
        {
            if (MyService == null)
                throw new NullReferenceException("You must first connect to a device!");
            MyService.LoadService();
        }
        public bool ServiceLoaded
        {
            get
            {
                if (MyService == null)
                    throw new NullReferenceException("You must first connect to a device!");
                return MyService.ServiceLoaded;
            }
        }
        /// <summary>
        /// Fixed at 1, the same value the constructor uses as MajorCodeVersion.
        /// </summary>
        public int MajorVersion { get { return (1); } }
        public int MinorVersion { get { return (1); } }
        /// <summary>
        /// Holds one entry per event variable, seeded in the constructor so that the indexer reads
        /// in the accessors never miss. The value is true while XDOPServiceCallback is registered
        /// with the service for that name.
        /// </summary>
        private Dictionary<String, bool> SubscribedToServiceEvents = new Dictionary<String, bool>();
        /// <summary>
        /// Guards both SubscribedToServiceEvents and MyVariableValues. Accessors always take their
        /// per-event lock first and this one second, so the two locks are acquired in a single
        /// order.
        /// </summary>
        private object LockSubscribedToServiceEvents = new object();
        /// <summary>
        /// Last value received for each variable name, written only by XDOPServiceCallback.
        /// Removing the callback does not clear it, so an entry survives an unsubscribe until a
        /// newer notification replaces it.
        /// </summary>
        private Dictionary<String, object> MyVariableValues = new Dictionary<String, object>();
        /// <summary>
        /// One lock per event, so that adding and removing handlers for the same variable run one
        /// at a time.
        /// </summary>
        private object lockRFID = new object();
        private object lockTerminalLanguage = new object();
        private object lockPermissions = new object();
        private object lockRequestedProfileResult = new object();

        /// <summary>
        /// The subscription flags are seeded before validation. An identifier with no colon makes
        /// LastIndexOf return -1, and Substring(0, -1) then throws ArgumentOutOfRangeException
        /// instead of XDOPException.
        /// </summary>
        public ExtendedRemoteService(XDOP.Level2.IService service)
        {
            SubscribedToServiceEvents.Add("RFID", false);
            SubscribedToServiceEvents.Add("TerminalLanguage", false);
            SubscribedToServiceEvents.Add("Permissions", false);
            SubscribedToServiceEvents.Add("RequestedProfileResult", false);
            // Lowest major version of the service this class accepts.
            int MajorCodeVersion = 1;
            // The part before the last colon must equal this type exactly, and the part after it
            // must parse as an integer no smaller than MajorCodeVersion. For example
            // "urn:schemas-galdevia-org:service:ExtendedRemote:3" is accepted, while ":0", ":x" or
            // another type name throws. MyService is only assigned once every check has passed.
            if (!(service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":"))).Equals("urn:schemas-galdevia-org:service:ExtendedRemote"))
                throw new XDOP.Core.Exception.XDOPException("1062");
            int MajorServiceVersion;
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out MajorServiceVersion))
                throw new XDOP.Core.Exception.XDOPException("1062");
            if (MajorCodeVersion > MajorServiceVersion)
                throw new XDOP.Core.Exception.XDOPException("1062");
            MyService = service;
        }
        /// <summary>
        /// Receives every variable change registered through the event accessors. A notification
        /// from any service object other than MyService is ignored.
        /// </summary>
        private void XDOPServiceCallback(XDOP.Level2.IService service, String varName, object value)
        {
            // The cached value is replaced by a remove and then an add, because Dictionary.Add
            // throws on a key that already exists.
            if (!service.Equals(MyService)) return;
            lock (LockSubscribedToServiceEvents)
            {
                if (MyVariableValues.ContainsKey(varName))
                    MyVariableValues.Remove(varName);
                MyVariableValues.Add(varName, value);
            }
            // The name checks are independent, but the names differ, so at most one handler list
            // fires. The handler runs outside the shared lock. Unboxing needs the exact runtime
            // type: a boxed Int32 arriving for RequestedProfileResult throws InvalidCastException
            // after the cache has already been updated.
            if (varName.Equals("RFID"))
                if (EventStorageRFID != null)
                    EventStorageRFID((System.String)value);
            if (varName.Equals("TerminalLanguage"))
                if (EventStorageTerminalLanguage != null)
                    EventStorageTerminalLanguage((System.String)value);
            if (varName.Equals("Permissions"))
                if (EventStoragePermissions != null)
                    EventStoragePermissions((System.String)value);
            if (varName.Equals("RequestedProfileResult"))
                if (EventStorageRequestedProfileResult != null)
                    EventStorageRequestedProfileResult((System.Byte)value);
        }

        /// <summary>
        /// Each action method follows this pattern. The key strings must match the argument names
        /// the service expects. The outVariables dictionary is passed by ref but never read
        /// afterwards, so any results the service returns are dropped.
        /// </summary>
        public void SetEventMask(System.String EventMask)
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            inVariables.Add("EventMask", EventMask);
            MyService.InvokeAction("SetEventMask", inVariables, ref outVariables);
        }

        /// <summary>
        /// displayTime is a byte, so the caller can pass only 0 to 255.
        /// </summary>
        public void ShowUserMessage(System.String message, System.Byte displayTime)
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            inVariables.Add("message", message);
            inVariables.Add("displayTime", displayTime);
            MyService.InvokeAction("ShowUserMessage", inVariables, ref outVariables);
        }

        /// <summary>
        /// The byte array goes into the argument dictionary as the same reference the caller
        /// passed.
        /// </summary>
        public void ShowUserImage(System.Byte[] imageToShow, System.Byte displayTime)
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            inVariables.Add("imageToShow", imageToShow);
            inVariables.Add("displayTime", displayTime);
            MyService.InvokeAction("ShowUserImage", inVariables, ref outVariables);
        }

        /// <summary>
        /// Takes the whole profile as one string argument.
        /// </summary>
        public void StartProfile(System.String profileXML)
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            inVariables.Add("profileXML", profileXML);
            MyService.InvokeAction("StartProfile", inVariables, ref outVariables);
        }

        public void RequestPermissions(System.String extSoftwareName, System.String requestedPermissions)
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            inVariables.Add("extSoftwareName", extSoftwareName);
            inVariables.Add("requestedPermissions", requestedPermissions);
            MyService.InvokeAction("RequestPermissions", inVariables, ref outVariables);
        }

        /// <summary>
        /// Sends both values in one call under the argument names Name and PatientID.
        /// </summary>
        public void SetPersonData(System.String Name, System.String PatientID)
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            inVariables.Add("Name", Name);
            inVariables.Add("PatientID", PatientID);
            MyService.InvokeAction("SetPersonData", inVariables, ref outVariables);
        }

        /// <summary>
        /// The type argument is boxed as a byte.
        /// </summary>
        public void ResetInterval(System.Byte type)
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            inVariables.Add("type", type);
            MyService.InvokeAction("ResetInterval", inVariables, ref outVariables);
        }

        /// <summary>
        /// Reads a fresh value from the service on every access instead of using MyVariableValues.
        /// The cast throws if the service returns a type other than string.
        /// </summary>
        public System.String RFID
        {
            get
            {
                return (System.String)MyService.QueryVariable("RFID");
            }
        }
        /// <summary>
        /// The first handler registers the callback and gets no immediate value. A later handler,
        /// if a value is already cached, is called with that value at once on the caller's thread
        /// while both locks are held. The flag ends up true in either case.
        /// </summary>
        public event OnChangeExtendedRemoteServiceRFID RFIDChanged
        {
            add
            {
            lock (lockRFID)
            {
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (!SubscribedToServiceEvents["RFID"])
                            MyService.AddEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "RFID");
                        else if (MyVariableValues.ContainsKey("RFID"))
                            value((System.String)MyVariableValues["RFID"]);
                        SubscribedToServiceEvents["RFID"] = true;
                    }
                    // Combined after the shared lock is released. A notification that arrives
                    // between the registration above and this line updates the cache but does not
                    // reach this handler.
                    EventStorageRFID += value;
                }
            }
            // The handler is removed first, so the emptiness test sees the result. A fresh
            // delegate to the same method and instance compares equal to the one created in add.
            // Removing a handler that was never added leaves the list unchanged, and when the flag
            // is already false nothing else happens.
            remove
            {
            lock (lockRFID)
            {
                    EventStorageRFID -= value;                    
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (SubscribedToServiceEvents["RFID"])
                            if (EventStorageRFID == null || EventStorageRFID.GetInvocationList().Length == 0)
                            {
                                MyService.RemoveEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "RFID");
                                SubscribedToServiceEvents["RFID"] = false;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Queried from the service on each access, like RFID, and cast to string.
        /// </summary>
        public System.String TerminalLanguage
        {
            get
            {
                return (System.String)MyService.QueryVariable("TerminalLanguage");
            }
        }
        /// <summary>
        /// Same replay-and-register logic as RFIDChanged, keyed by "TerminalLanguage".
        /// </summary>
        public event OnChangeExtendedRemoteServiceTerminalLanguage TerminalLanguageChanged
        {
            add
            {
            lock (lockTerminalLanguage)
            {
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (!SubscribedToServiceEvents["TerminalLanguage"])
                            MyService.AddEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "TerminalLanguage");
                        else if (MyVariableValues.ContainsKey("TerminalLanguage"))
                            value((System.String)MyVariableValues["TerminalLanguage"]);
                        SubscribedToServiceEvents["TerminalLanguage"] = true;
                    }
                    EventStorageTerminalLanguage += value;
                }
            }
            // Unregisters the callback for "TerminalLanguage" once no handler is left.
            remove
            {
            lock (lockTerminalLanguage)
            {
                    EventStorageTerminalLanguage -= value;                    
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (SubscribedToServiceEvents["TerminalLanguage"])
                            if (EventStorageTerminalLanguage == null || EventStorageTerminalLanguage.GetInvocationList().Length == 0)
                            {
                                MyService.RemoveEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "TerminalLanguage");
                                SubscribedToServiceEvents["TerminalLanguage"] = false;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Queried from the service on each access and cast to string.
        /// </summary>
        public System.String Permissions
        {
            get
            {
                return (System.String)MyService.QueryVariable("Permissions");
            }
        }
        /// <summary>
        /// Same logic as RFIDChanged, keyed by "Permissions".
        /// </summary>
        public event OnChangeExtendedRemoteServicePermissions PermissionsChanged
        {
            add
            {
            lock (lockPermissions)
            {
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (!SubscribedToServiceEvents["Permissions"])
                            MyService.AddEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "Permissions");
                        else if (MyVariableValues.ContainsKey("Permissions"))
                            value((System.String)MyVariableValues["Permissions"]);
                        SubscribedToServiceEvents["Permissions"] = true;
                    }
                    EventStoragePermissions += value;
                }
            }
            // Unregisters the "Permissions" callback when the last handler is removed.
            remove
            {
            lock (lockPermissions)
            {
                    EventStoragePermissions -= value;                    
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (SubscribedToServiceEvents["Permissions"])
                            if (EventStoragePermissions == null || EventStoragePermissions.GetInvocationList().Length == 0)
                            {
                                MyService.RemoveEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "Permissions");
                                SubscribedToServiceEvents["Permissions"] = false;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Unboxed as Byte, so the service must return a boxed byte.
        /// </summary>
        public System.Byte RequestedProfileResult
        {
            get
            {
                return (System.Byte)MyService.QueryVariable("RequestedProfileResult");
            }
        }
        /// <summary>
        /// A handler added after the first one is replayed the cached byte value, if there is one.
        /// </summary>
        public event OnChangeExtendedRemoteServiceRequestedProfileResult RequestedProfileResultChanged
        {
            add
            {
            lock (lockRequestedProfileResult)
            {
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (!SubscribedToServiceEvents["RequestedProfileResult"])
                            MyService.AddEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "RequestedProfileResult");
                        else if (MyVariableValues.ContainsKey("RequestedProfileResult"))
                            value((System.Byte)MyVariableValues["RequestedProfileResult"]);
                        SubscribedToServiceEvents["RequestedProfileResult"] = true;
                    }
                    EventStorageRequestedProfileResult += value;
                }
            }
            // Unregisters the "RequestedProfileResult" callback when the last handler is removed.
            remove
            {
            lock (lockRequestedProfileResult)
            {
                    EventStorageRequestedProfileResult -= value;                    
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (SubscribedToServiceEvents["RequestedProfileResult"])
                            if (EventStorageRequestedProfileResult == null || EventStorageRequestedProfileResult.GetInvocationList().Length == 0)
                            {
                                MyService.RemoveEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "RequestedProfileResult");
                                SubscribedToServiceEvents["RequestedProfileResult"] = false;
                            }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Typed client that accepts a service whose type name is either PerturbationService or
    /// HighAccelerationService, at any major version of 1 or higher. It exposes one boolean and two
    /// byte state variables plus profile and mode actions.
    /// </summary>
    public class PerturbationService : ISPerturbationService, IServiceObjectV4
    {
        private XDOP.Level2.IService MyService;
        private OnChangePerturbationServiceProfileRunning EventStorageProfileRunning;
        /// <summary>
        /// These two fields share one delegate type, and both carry a byte.
        /// </summary>
        private OnChangePerturbationServiceState EventStorageHighAccelerationState;
        private OnChangePerturbationServiceState EventStoragePerturbationState;
        /// <summary>
        /// Reports the HighAccelerationService type even when the wrapped service uses the
        /// PerturbationService name.
        /// </summary>
        public static String CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:HighAccelerationService:1"; } }
        public String ServiceType { get { return MyService.ServiceTypeIdentifier; } }
        public String ServiceId { get { return MyService.Id; } }
        /// <summary>
        /// The prefix test runs against the wrapped service's actual identifier. A wrapper built on
        /// a PerturbationService identifier therefore returns false when asked about the
        /// HighAccelerationService type.
        /// </summary>
        public bool IsServiceOfType(String serviceType)
        {
            if (serviceType.Length < 1)
                return false;

            int index = serviceType.LastIndexOf(":");
            if (index < 0)
                return false;
            String withoutVersion = serviceType.Substring(0, index);
            return MyService.ServiceTypeIdentifier.StartsWith(withoutVersion);
        }
        public void LoadService()
        {
            if (MyService == null)
                throw new NullReferenceException("You must first connect to a device!");
            MyService.LoadService();
        }
        public bool ServiceLoaded
        {
            get
            {
                if (MyService == null)
                    throw new NullReferenceException("You must first connect to a device!");
                return MyService.ServiceLoaded;
            }
        }
        public int MajorVersion { get { return (1); } }
        public int MinorVersion { get { return (1); } }
        private Dictionary<String, bool> SubscribedToServiceEvents = new Dictionary<String, bool>();
        private object LockSubscribedToServiceEvents = new object();
        private Dictionary<String, object> MyVariableValues = new Dictionary<String, object>();
        private object lockProfileRunning = new object();
        private object lockHighAccelerationState = new object();
        private object lockPerturbationState = new object();

        /// <summary>
        /// Same validation as ExtendedRemoteService: the part before the last colon must equal one
        /// of the two accepted names, and the part after it must parse as an integer of at least 1.
        /// </summary>
        public PerturbationService(XDOP.Level2.IService service)
        {
            // Seeded so that the indexer reads in the three event accessors always find a key.
            SubscribedToServiceEvents.Add("ProfileRunning", false);
            SubscribedToServiceEvents.Add("PerturbationState", false);
            SubscribedToServiceEvents.Add("HighAccelerationState", false);
            int MajorCodeVersion = 1;
            // Example: an identifier ending in "PerturbationService:2" passes this check, while an
            // unrelated type name throws.
            if (!(service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":"))).Equals("urn:schemas-galdevia-org:service:PerturbationService") && !(service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":"))).Equals("urn:schemas-galdevia-org:service:HighAccelerationService"))
                throw new XDOP.Core.Exception.XDOPException("1062");
            int MajorServiceVersion;
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out MajorServiceVersion))
                throw new XDOP.Core.Exception.XDOPException("1062");
            if (MajorCodeVersion > MajorServiceVersion)
                throw new XDOP.Core.Exception.XDOPException("1062");
            MyService = service;
        }
        /// <summary>
        /// Same caching and dispatch as the other class. ProfileRunning is unboxed as Boolean and
        /// the two state variables as Byte, and any other runtime type throws after the cache is
        /// updated.
        /// </summary>
        private void XDOPServiceCallback(XDOP.Level2.IService service, String varName, object value)
        {
            if (!service.Equals(MyService)) return;
            lock (LockSubscribedToServiceEvents)
            {
                if (MyVariableValues.ContainsKey(varName))
                    MyVariableValues.Remove(varName);
                MyVariableValues.Add(varName, value);
            }
            if (varName.Equals("HighAccelerationState"))
                if (EventStorageHighAccelerationState != null)
                    EventStorageHighAccelerationState((System.Byte)value);
            if (varName.Equals("PerturbationState"))
                if (EventStoragePerturbationState != null)
                    EventStoragePerturbationState((System.Byte)value);
            if (varName.Equals("ProfileRunning"))
                if (EventStorageProfileRunning != null)
                    EventStorageProfileRunning((System.Boolean)value);
        }

        /// <summary>
        /// ProfileIndex is boxed as a byte here, but StartProfile boxes it as Int16, so the service
        /// receives different runtime types under the same argument name.
        /// </summary>
        public void SetProfile(System.Byte ProfileIndex, System.String Profile)
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            inVariables.Add("ProfileIndex", ProfileIndex);
            inVariables.Add("Profile", Profile);
            MyService.InvokeAction("SetProfile", inVariables, ref outVariables);
        }

        /// <summary>
        /// Int16 index, unlike the byte index used by SetProfile and GetProfle.
        /// </summary>
        public void StartProfile(System.Int16 ProfileIndex)
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            inVariables.Add("ProfileIndex", ProfileIndex);
            MyService.InvokeAction("StartProfile", inVariables, ref outVariables);
        }

        /// <summary>
        /// This action and the three after it send an empty argument dictionary and ignore any
        /// output.
        /// </summary>
        public void StopProfile()
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            MyService.InvokeAction("StopProfile", inVariables, ref outVariables);
        }

        public void EnablePerturbation()
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            MyService.InvokeAction("EnablePerturbation", inVariables, ref outVariables);
        }

        public void EnableHighAcceleration()
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            MyService.InvokeAction("EnableHighAcceleration", inVariables, ref outVariables);
        }

        public void DisableMode()
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            MyService.InvokeAction("DisableMode", inVariables, ref outVariables);
        }

        /// <summary>
        /// The only action that reads outVariables. The incoming value of Profile is never sent. If
        /// the service returns no "Profile" entry, a plain System.Exception is thrown and Profile
        /// keeps its old value. A value that is not a string throws on the cast.
        /// </summary>
        public void GetProfle(System.Byte ProfileIndex, ref System.String Profile)
{
            Dictionary<String, object> inVariables = new Dictionary<String, object>();
            Dictionary<String, object> outVariables = new Dictionary<String, object>();
            inVariables.Add("ProfileIndex", ProfileIndex);
            MyService.InvokeAction("GetProfle", inVariables, ref outVariables);
            if (!outVariables.ContainsKey("Profile"))
                throw new System.Exception("An out argument couldn't be mapped, action was: GetProfle, Argument: Profile");
            Profile = (System.String)outVariables["Profile"];
        }

        /// <summary>
        /// Queried on each access and unboxed as Boolean.
        /// </summary>
        public System.Boolean ProfileRunning
        {
            get
            {
                return (System.Boolean)MyService.QueryVariable("ProfileRunning");
            }
        }
        /// <summary>
        /// The first handler registers the callback. Each later handler is first called with the
        /// cached boolean, if one exists.
        /// </summary>
        public event OnChangePerturbationServiceProfileRunning ProfileRunningChanged
        {
            add
            {
            lock (lockProfileRunning)
            {
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (!SubscribedToServiceEvents["ProfileRunning"])
                            MyService.AddEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "ProfileRunning");
                        else if (MyVariableValues.ContainsKey("ProfileRunning"))
                            value((System.Boolean)MyVariableValues["ProfileRunning"]);
                        SubscribedToServiceEvents["ProfileRunning"] = true;
                    }
                    EventStorageProfileRunning += value;
                }
            }
            // Once no handler is left, unregisters the callback for "ProfileRunning" and clears
            // the flag.
            remove
            {
            lock (lockProfileRunning)
            {
                    EventStorageProfileRunning -= value;                    
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (SubscribedToServiceEvents["ProfileRunning"])
                            if (EventStorageProfileRunning == null || EventStorageProfileRunning.GetInvocationList().Length == 0)
                            {
                                MyService.RemoveEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "ProfileRunning");
                                SubscribedToServiceEvents["ProfileRunning"] = false;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Queried on each access and unboxed as Byte.
        /// </summary>
        public System.Byte HighAccelerationState
        {
            get
            {
                return (System.Byte)MyService.QueryVariable("HighAccelerationState");
            }
        }
        /// <summary>
        /// Same register-or-replay logic, keyed by "HighAccelerationState".
        /// </summary>
        public event OnChangePerturbationServiceState HighAccelerationStateChanged
        {
            add
            {
            lock (lockHighAccelerationState)
            {
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (!SubscribedToServiceEvents["HighAccelerationState"])
                            MyService.AddEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "HighAccelerationState");
                        else if (MyVariableValues.ContainsKey("HighAccelerationState"))
                            value((System.Byte)MyVariableValues["HighAccelerationState"]);
                        SubscribedToServiceEvents["HighAccelerationState"] = true;
                    }
                    EventStorageHighAccelerationState += value;
                }
            }
            // Unregisters the "HighAccelerationState" callback when the last handler goes.
            remove
            {
            lock (lockHighAccelerationState)
            {
                    EventStorageHighAccelerationState -= value;                    
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (SubscribedToServiceEvents["HighAccelerationState"])
                            if (EventStorageHighAccelerationState == null || EventStorageHighAccelerationState.GetInvocationList().Length == 0)
                            {
                                MyService.RemoveEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "HighAccelerationState");
                                SubscribedToServiceEvents["HighAccelerationState"] = false;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Queried on each access and unboxed as Byte.
        /// </summary>
        public System.Byte PerturbationState
        {
            get
            {
                return (System.Byte)MyService.QueryVariable("PerturbationState");
            }
        }
        /// <summary>
        /// Same register-or-replay logic, keyed by "PerturbationState".
        /// </summary>
        public event OnChangePerturbationServiceState PerturbationStateChanged
        {
            add
            {
            lock (lockPerturbationState)
            {
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (!SubscribedToServiceEvents["PerturbationState"])
                            MyService.AddEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "PerturbationState");
                        else if (MyVariableValues.ContainsKey("PerturbationState"))
                            value((System.Byte)MyVariableValues["PerturbationState"]);
                        SubscribedToServiceEvents["PerturbationState"] = true;
                    }
                    EventStoragePerturbationState += value;
                }
            }
            // Unregisters the "PerturbationState" callback when the last handler goes.
            remove
            {
            lock (lockPerturbationState)
            {
                    EventStoragePerturbationState -= value;                    
                    lock (LockSubscribedToServiceEvents)
                    {

                        if (SubscribedToServiceEvents["PerturbationState"])
                            if (EventStoragePerturbationState == null || EventStoragePerturbationState.GetInvocationList().Length == 0)
                            {
                                MyService.RemoveEventCallback(new XDOP.Level2.IServiceCallback(XDOPServiceCallback), "PerturbationState");
                                SubscribedToServiceEvents["PerturbationState"] = false;
                            }
                    }
                }
            }
        }
    }
}
