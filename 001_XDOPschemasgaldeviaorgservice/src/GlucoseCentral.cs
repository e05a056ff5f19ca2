/*
 * Wraps an IService whose type identifier names the GlucoseCentral service, mapping typed calls to
 * named InvokeAction requests and named incoming callbacks to typed delegates. The constructor
 * checks the identifier's type name and version suffix, stores the service and then registers the
 * dispatcher, so events can arrive only once validation has passed. Outbound actions fall into
 * three groups: enable toggles, a feature read whose result comes back through InvokeAction's
 * output dictionary, and record operations addressed by Id and 16-bit sequence numbers. Inbound,
 * six event names are routed to six separately assignable delegates, and each event except
 * ConnectEvent and DisconnectEvent carries an Id and a byte array.
 */
namespace XDOP.schemas_galdevia_org.service
{
    using XDOP.Core.Exception;
    using XDOP.Level2;
    using System.Collections.Generic;
    using System;
	using CodeGenerator;

    /// <summary>
    /// Code Generator Service interface
    /// urn:schemas-galdevia-org:service:GlucoseCentral:1
    /// </summary>
    public class GlucoseCentral
        : ISGlucoseCentral
		, IServiceObjectBLE
    {
        /// <summary>
        /// Assigned once in the constructor, after validation. Only LoadService and ServiceLoaded
        /// test it for null before use.
        /// </summary>
        private IService MyService;

        /// <summary>
        /// A static string that exists before any instance. The constructor compares the same type
        /// name from its own literal rather than reading this property.
        /// </summary>
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:GlucoseCentral:1"; } }
        public string ServiceType { get { return MyService.ServiceTypeIdentifier; } }
        public string ServiceId { get { return MyService.Id; } }

        /// <summary>
        /// Removes the version suffix after the last colon and tests whether this service's
        /// identifier begins with the rest. For urn:schemas-galdevia-org:service:GlucoseCentral:5,
        /// the remainder urn:schemas-galdevia-org:service:GlucoseCentral matches this service
        /// whatever its version. Being a prefix test, it also accepts shorter remainders that the
        /// identifier starts with.
        /// </summary>
        public bool IsServiceOfType(string serviceType)
        {
            // Empty input returns false. Null input is not checked and throws when Length is read.
            if (serviceType.Length < 1)
            {
                return false;
            }
            int LastColon = serviceType.LastIndexOf(":");
            // Without a colon there is no version suffix to remove, so the input is rejected.
            if (LastColon < 0)
            {
                return false;
            }
            string Remainder = serviceType.Substring(0, LastColon);
            return MyService.ServiceTypeIdentifier.StartsWith(Remainder);
        }

        /// <summary>
        /// Throws instead of delegating when no service is attached.
        /// </summary>
        public void LoadService()
        {
			if (MyService == null)
            {
                throw new System.NullReferenceException("You must first connect to a device!");
            }
			MyService.LoadService();
        }

        /// <summary>
        /// With no service attached this throws rather than reporting false.
        /// </summary>
        public bool ServiceLoaded
        {

            get
            {
                if (MyService == null)
                {
                    throw new System.NullReferenceException("You must first connect to a device!");
                }
                return MyService.ServiceLoaded;
            }
        }

        public int MajorVersion { get { return 1; } }
        public int MinorVersion { get { return 1; } }

        /// <summary>
        /// Setters overwrite the single stored delegate. Setting one to null turns its event into a
        /// NoCallbackRegisteredException the next time the service raises it.
        /// </summary>
        public connectEventCallbackDelegate connectEventCallback { get { return MyconnectEventCallback; } set { MyconnectEventCallback = value; } }
        public disconnectEventCallbackDelegate disconnectEventCallback { get { return MydisconnectEventCallback; } set { MydisconnectEventCallback = value; } }
        public measurementEventCallbackDelegate measurementEventCallback { get { return MymeasurementEventCallback; } set { MymeasurementEventCallback = value; } }
        public measurementContextEventCallbackDelegate measurementContextEventCallback { get { return MymeasurementContextEventCallback; } set { MymeasurementContextEventCallback = value; } }
        public racpEventCallbackDelegate racpEventCallback { get { return MyracpEventCallback; } set { MyracpEventCallback = value; } }
        public featureEventCallbackDelegate featureEventCallback { get { return MyfeatureEventCallback; } set { MyfeatureEventCallback = value; } }


        private connectEventCallbackDelegate MyconnectEventCallback;
        private disconnectEventCallbackDelegate MydisconnectEventCallback;
        private measurementEventCallbackDelegate MymeasurementEventCallback;
        private measurementContextEventCallbackDelegate MymeasurementContextEventCallback;
        private racpEventCallbackDelegate MyracpEventCallback;
        private featureEventCallbackDelegate MyfeatureEventCallback;
        /// <summary>
        /// Depends on MyService already being assigned; the constructor calls it as its last step
        /// for that reason.
        /// </summary>
        private void AddServiceCallbackMethod()
        {
            MyService.SetCallbackMethod(MyXDOPServiceCallbackMethod);
        }

        /// <summary>
        /// The service calls this for every event. callbackName must match one of the six names
        /// exactly, including case. A matched name with no handler throws
        /// NoCallbackRegisteredException, and any other name throws a plain Exception. The casts
        /// unbox, so each argument must be boxed as exactly uint, byte, string or byte[] as
        /// written; a boxed int under Id throws InvalidCastException, and an absent key throws
        /// KeyNotFoundException.
        /// </summary>
        private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, object> argumentsIn, out Dictionary<string, object> argumentsOut)
        {
            // Assigned first to satisfy the out parameter on every normal return; it always goes
            // back empty.
            argumentsOut = new Dictionary<string, object>();

            if (callbackName.Equals("ConnectEvent"))
            {
                if (connectEventCallback != null)
                {
                    // Err, Address and Id are read in that order and become the delegate's three
                    // arguments.
                    connectEventCallback((byte)argumentsIn["Err"], (string)argumentsIn["Address"], (uint)argumentsIn["Id"]);
                    return;
                }

                throw new NoCallbackRegisteredException("Callback not found!");
            }

            if (callbackName.Equals("DisconnectEvent"))
            {
                if (disconnectEventCallback != null)
                {
                    disconnectEventCallback((uint)argumentsIn["Id"], (uint)argumentsIn["Reason"]);
                    return;
                }

                throw new NoCallbackRegisteredException("Callback not found!");
            }

            if (callbackName.Equals("MeasurementEvent"))
            {
                if (measurementEventCallback != null)
                {
                    // Delivers the Id and the Data array reference as stored in the dictionary;
                    // the cast does not copy the array, and no parsing happens here.
                    measurementEventCallback((uint)argumentsIn["Id"], (byte[])argumentsIn["Data"]);
                    return;
                }

                throw new NoCallbackRegisteredException("Callback not found!");
            }

            if (callbackName.Equals("MeasurementContextEvent"))
            {
                if (measurementContextEventCallback != null)
                {
                    measurementContextEventCallback((uint)argumentsIn["Id"], (byte[])argumentsIn["Data"]);
                    return;
                }

                throw new NoCallbackRegisteredException("Callback not found!");
            }

            if (callbackName.Equals("RacpEvent"))
            {
                if (racpEventCallback != null)
                {
                    // Same shape as the measurement branches: Id plus the raw Data array.
                    racpEventCallback((uint)argumentsIn["Id"], (byte[])argumentsIn["Data"]);
                    return;
                }

                throw new NoCallbackRegisteredException("Callback not found!");
            }

            if (callbackName.Equals("FeatureEvent"))
            {
                if (featureEventCallback != null)
                {
                    // FeatureEvent delivers the feature as a byte array, whereas readFeature below
                    // returns it as a ushort.
                    featureEventCallback((uint)argumentsIn["Id"], (byte[])argumentsIn["Data"]);
                    return;
                }

                throw new NoCallbackRegisteredException("Callback not found!");
            }

            // Only names outside the six above reach this line, and it throws the base Exception
            // type rather than NoCallbackRegisteredException.
            throw new Exception("Callback not found!");
        }

        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        private Object LockSubscribedToServiceEvents = new Object();


        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();

        /// <summary>
        /// Create a Service
        /// </summary>
        public GlucoseCentral(IService service)
        {
            // First see if this is really a service of what we think it is.
            int MajorVersion = 1;
            // The text before the last colon must equal the GlucoseCentral type exactly. With no
            // colon, LastIndexOf yields -1 and Substring throws ArgumentOutOfRangeException before
            // this comparison.
            string MajorVersionString = service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":"));
            if (!MajorVersionString.Equals("urn:schemas-galdevia-org:service:GlucoseCentral"))
            {
                throw new XDOPException("1062");
            }
            int ServicesMinorVersion;
            // The suffix after the last colon must be an integer; a suffix such as v1 fails the
            // parse and is rejected.
            if (!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out ServicesMinorVersion))
            {
                throw new XDOPException("1062");
            }
            // Rejects any parsed suffix below the constant 1: a suffix of 0 throws, while 1 or 3
            // is accepted.
            if (MajorVersion > ServicesMinorVersion)
            {
                throw new XDOPException("1062");
            }

            // The service is kept, and the dispatcher registered, only after all three checks have
            // passed.
            MyService = service;
            AddServiceCallbackMethod();
        }

        private void XDOPServiceCallback(IService service, string varName, object value)
        {
            if (!service.Equals(MyService))
            {
                return;
            }
            if (MyVariableValues.ContainsKey(varName))
            {
                MyVariableValues.Remove(varName);
            }
            MyVariableValues.Add(varName, value);
        }

        /// <summary>
        /// Each action builds a new argument dictionary whose key names and action name form the
        /// contract with the service; the ArgumentsOut it creates is ignored unless the method
        /// reads it afterwards. The four enable methods send only Id and the Enable flag and differ
        /// only in action name.
        /// </summary>
        public void enableMeasurementNotify(uint Id, bool Enable)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("Enable", Enable);
			MyService.InvokeAction("enableMeasurementNotify", ArgumentsIn, ref ArgumentsOut);
        }

        public void enableMeasurementContextNotify(uint Id, bool Enable)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("Enable", Enable);
			MyService.InvokeAction("enableMeasurementContextNotify", ArgumentsIn, ref ArgumentsOut);
        }

        public void enableRacpIndicate(uint Id, bool Enable)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("Enable", Enable);
			MyService.InvokeAction("enableRacpIndicate", ArgumentsIn, ref ArgumentsOut);
        }

        public void enableFeatureIndicate(uint Id, bool Enable)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("Enable", Enable);
			MyService.InvokeAction("enableFeatureIndicate", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// The only method here that reads ArgumentsOut. InvokeAction fills it by ref, and the
        /// value under Data is copied into the caller's ref parameter.
        /// </summary>
        public void readFeature(uint Id, ref ushort Data)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			MyService.InvokeAction("readFeature", ArgumentsIn, ref ArgumentsOut);
			// If the service returns no Data entry, this throws before Data is assigned, so the
			// caller's variable keeps the value it had before the call.
			if (!ArgumentsOut.ContainsKey("Data"))
            {
                    throw new Exception("An out argument couldn't be mapped, action was: readFeature, Argument: Data");
            }
            // An unboxing cast: the service must store a boxed ushort, and a boxed int such as 3
            // would throw InvalidCastException instead of converting.
            Data = (ushort)  ArgumentsOut["Data"];
        }

        /// <summary>
        /// Record operations without a sequence-number argument send only Id; nothing comes back
        /// from them through ArgumentsOut.
        /// </summary>
        public void racpReportAllRecords(uint Id)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			MyService.InvokeAction("racpReportAllRecords", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// SeqNum is a ushort, so callers can only pass 0 to 65535; it is forwarded unchanged with
        /// no comparison against existing records.
        /// </summary>
        public void racpReportRecordsAbove(uint Id, ushort SeqNum)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("SeqNum", SeqNum);
			MyService.InvokeAction("racpReportRecordsAbove", ArgumentsIn, ref ArgumentsOut);
        }

        public void racpReportRecordsBelow(uint Id, ushort SeqNum)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("SeqNum", SeqNum);
			MyService.InvokeAction("racpReportRecordsBelow", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// SeqNumMin and SeqNumMax are forwarded as given; nothing here checks that the minimum
        /// does not exceed the maximum, so a pair like 10 and 4 reaches the service as is.
        /// </summary>
        public void racpReportRecordsInRange(uint Id, ushort SeqNumMin, ushort SeqNumMax)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("SeqNumMin", SeqNumMin);
			ArgumentsIn.Add("SeqNumMax", SeqNumMax);
			MyService.InvokeAction("racpReportRecordsInRange", ArgumentsIn, ref ArgumentsOut);
        }

        public void racpReportFirstRecord(uint Id)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			MyService.InvokeAction("racpReportFirstRecord", ArgumentsIn, ref ArgumentsOut);
        }

        public void racpReportLastRecord(uint Id)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			MyService.InvokeAction("racpReportLastRecord", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// Deletion is sent in a single call, with no confirmation step or result check on this
        /// side.
        /// </summary>
        public void racpDeleteAllRecords(uint Id)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			MyService.InvokeAction("racpDeleteAllRecords", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// Carries the same Id and SeqNum keys as racpReportRecordsAbove; only the action name
        /// selects deletion instead of reporting.
        /// </summary>
        public void racpDeleteRecordsAbove(uint Id, ushort SeqNum)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("SeqNum", SeqNum);
			MyService.InvokeAction("racpDeleteRecordsAbove", ArgumentsIn, ref ArgumentsOut);
        }

        public void racpDeleteRecordsBelow(uint Id, ushort SeqNum)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("SeqNum", SeqNum);
			MyService.InvokeAction("racpDeleteRecordsBelow", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// Range bounds go under the same SeqNumMin and SeqNumMax keys as racpReportRecordsInRange,
        /// again without any ordering check.
        /// </summary>
        public void racpDeleteRecordsInRange(uint Id, ushort SeqNumMin, ushort SeqNumMax)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("SeqNumMin", SeqNumMin);
			ArgumentsIn.Add("SeqNumMax", SeqNumMax);
			MyService.InvokeAction("racpDeleteRecordsInRange", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// Sends only Id. Anything the service writes to ArgumentsOut is discarded.
        /// </summary>
        public void racpAbortOperation(uint Id)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			MyService.InvokeAction("racpAbortOperation", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// Returns nothing to the caller; whatever the service puts in ArgumentsOut is dropped when
        /// the method ends.
        /// </summary>
        public void racpReportNumRecordsAll(uint Id)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			MyService.InvokeAction("racpReportNumRecordsAll", ArgumentsIn, ref ArgumentsOut);
        }

        public void racpReportNumRecordsAbove(uint Id, ushort SeqNum)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("SeqNum", SeqNum);
			MyService.InvokeAction("racpReportNumRecordsAbove", ArgumentsIn, ref ArgumentsOut);
        }

        public void racpReportNumRecordsBelow(uint Id, ushort SeqNum)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("SeqNum", SeqNum);
			MyService.InvokeAction("racpReportNumRecordsBelow", ArgumentsIn, ref ArgumentsOut);
        }

        /// <summary>
        /// The last of the range actions, built the same way: Id, SeqNumMin and SeqNumMax are
        /// forwarded with no check.
        /// </summary>
        public void racpReportNumRecordsInRange(uint Id, ushort SeqNumMin, ushort SeqNumMax)
        {
            Dictionary<string, object> ArgumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> ArgumentsOut = new Dictionary<string, object>();
			ArgumentsIn.Add("Id", Id);
			ArgumentsIn.Add("SeqNumMin", SeqNumMin);
			ArgumentsIn.Add("SeqNumMax", SeqNumMax);
			MyService.InvokeAction("racpReportNumRecordsInRange", ArgumentsIn, ref ArgumentsOut);
        }

    }
}
