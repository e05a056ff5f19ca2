using System;
using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level2;

namespace XDOP.schemas_galdevia_org.service	{
/// <summary>
/// Wraps one IService of the PulseOximeterCentral type, forwards its events to the callback
/// properties below and turns each public command into a named InvokeAction call. The constructor
/// fixes the service, so MyService is never null on an instance built through it.
/// </summary>
public class PulseOximeterCentral : ISPulseOximeterCentral, CodeGenerator.IServiceObjectBLE {

        IService MyService;
		
	/// <summary>
	/// Type string with a version suffix. The constructor compares only the part before the last
	/// colon and checks that the suffix is at least 1.
	/// </summary>
	public static string CodeGeneratorServiceType {
		get {
			return "urn:schemas-galdevia-org:service:PulseOximeterCentral:1";
			}
		}
	public string	ServiceType {
			get {
				return MyService.ServiceTypeIdentifier;
				}
			}
	public string	ServiceId {
			get {
				return MyService.Id;
				}
			}

        /// <summary>
        /// Matches on the text before the last colon, so any version suffix is accepted. For
        /// example, "urn:schemas-galdevia-org:service:PulseOximeterCentral:7" matches a service of
        /// version 1.
        /// </summary>
        public bool IsServiceOfType(string serviceType)
        {
            // An empty string has no colon and is rejected here before LastIndexOf.
            if (serviceType.Length < 1)
            {
                return false;
            }
            int index = serviceType.LastIndexOf(":");
            if (index < 0)
            {
                return false;
            }
            string key = serviceType.Substring(0, index);
            // This is a prefix match, not an exact match. A key that is only a leading part of the
            // type, such as "urn:schemas-galdevia-org:service", also returns true.
            return MyService.ServiceTypeIdentifier.StartsWith(key);
        }

        /// <summary>
        /// Loads the Service
        /// </summary>
        /// <exception cref="System.NullReferenceException">The service has not been connected, yet!</exception>
        public void LoadService()
        {
            // MyService is only assigned in the constructor, so this check matters only if that
            // assignment changes.
            if (MyService == null)
            {
                throw new NullReferenceException("You must first connect to a device!");
            }
            MyService.LoadService();
        }

        /// <summary>
        /// Returns the loading state of the Service
        /// </summary>
        /// <exception cref="System.NullReferenceException">The service has not been connected, yet!</exception>
        public bool ServiceLoaded
        {
            get
            {
                if (MyService == null)
                {
                    throw new NullReferenceException("You must first connect to a device!");
                }
                return MyService.ServiceLoaded;
            }
        }
        /// <summary>
        /// Returns major version number of service
        /// </summary>	
        public int MajorVersion
        {
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// Returns minor version number of service
        /// </summary>
        public int MinorVersion
        {
            get
            {
                return 1;
            }
        }
	public connectEventCallbackDelegate connectEventCallback {
		get {
			return MyconnectEventCallback;
			}
		set {
			MyconnectEventCallback = value;
			}
		}
	connectEventCallbackDelegate MyconnectEventCallback;
	
	public disconnectEventCallbackDelegate disconnectEventCallback {
		get {
			return MydisconnectEventCallback;
			}
		set {
			MydisconnectEventCallback = value;
			}
		}
	disconnectEventCallbackDelegate MydisconnectEventCallback;
	
	public continuousMeasurementEventCallbackDelegate continuousMeasurementEventCallback {
		get {
			return MycontinuousMeasurementEventCallback;
			}
		set {
			MycontinuousMeasurementEventCallback = value;
			}
		}
	continuousMeasurementEventCallbackDelegate MycontinuousMeasurementEventCallback;
	
	public spotCheckMeasurementEventCallbackDelegate spotCheckMeasurementEventCallback {
		get {
			return MyspotCheckMeasurementEventCallback;
			}
		set {
			MyspotCheckMeasurementEventCallback = value;
			}
		}
	spotCheckMeasurementEventCallbackDelegate MyspotCheckMeasurementEventCallback;
	
	public racpEventCallbackDelegatePulseOxi racpEventCallback {
		get {
			return MyracpEventCallback;
			}
		set {
			MyracpEventCallback = value;
			}
		}
	racpEventCallbackDelegatePulseOxi MyracpEventCallback;
	
	public featuresChangedEventCallbackDelegate featuresChangedEventCallback {
		get {
			return MyfeaturesChangedEventCallback;
			}
		set {
			MyfeaturesChangedEventCallback = value;
			}
		}
	featuresChangedEventCallbackDelegate MyfeaturesChangedEventCallback;
	
	
        /// <summary>
        /// Only one callback method is set, and the shown code never sets XDOPServiceCallback, so
        /// MyVariableValues is never filled here.
        /// </summary>
        private void AddServiceCallbackMethod()
        {
            MyService.SetCallbackMethod(MyXDOPServiceCallbackMethod);        
        }

        /// <summary>
        /// Dispatches the events of the Service to the registered callbacks
        /// </summary>
        /// <param name="serviceId">Id of the Service that raised the event</param>
        /// <param name="serviceType">Type of the Service that raised the event</param>
        /// <param name="callbackName">Name of the event</param>
        /// <param name="argumentsIn">Arguments of the event</param>
        /// <param name="argumentsOut">Arguments returned to the Service</param>
	private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, object> argumentsIn, out Dictionary<string, object> argumentsOut) {
            // argumentsOut is an out parameter and has to be assigned before any return or throw.
            // It is always left empty.
            argumentsOut = new Dictionary<string, object>();
		// Event names are compared exactly and are case-sensitive. The argument keys and casts
		// must match the exact boxed types the service sends. A missing key throws
		// KeyNotFoundException, and a different boxed type such as an int for a byte throws
		// InvalidCastException.
		if (callbackName.Equals("ConnectEvent")) {
			if (connectEventCallback != null) {
				connectEventCallback((byte) (argumentsIn["Err"]), (string) (argumentsIn["Address"]), (uint) (argumentsIn["Id"]));
				return;
				}
			// A known event with no handler throws instead of being dropped. Each handled event
			// type therefore needs its callback set before the service raises it.
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		if (callbackName.Equals("DisconnectEvent")) {
			if (disconnectEventCallback != null) {
				disconnectEventCallback((uint) (argumentsIn["Id"]), (uint) (argumentsIn["Reason"]));
				return;
				}
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		if (callbackName.Equals("ContinuousMeasurementEvent")) {
			if (continuousMeasurementEventCallback != null) {
				// The values in the Fast and Slow fields come with HasFast and HasSlow flags. Each
				// value should be read only when its flag is true, and the same goes for the other
				// Has flags.
				continuousMeasurementEventCallback((uint) (argumentsIn["Id"]), (float) (argumentsIn["SpO2"]), (float) (argumentsIn["PR"]), (float) (argumentsIn["SpO2Fast"]), (float) (argumentsIn["PRFast"]), (float) (argumentsIn["SpO2Slow"]), (float) (argumentsIn["PRSlow"]), (bool) (argumentsIn["HasFast"]), (bool) (argumentsIn["HasSlow"]), (ushort) (argumentsIn["MeasurementStatus"]), (bool) (argumentsIn["HasMeasurementStatus"]), (uint) (argumentsIn["DeviceSensorStatus"]), (bool) (argumentsIn["HasDeviceSensorStatus"]), (float) (argumentsIn["PulseAmplitudeIndex"]), (bool) (argumentsIn["HasPulseAmplitudeIndex"]));
				return;
				}
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		if (callbackName.Equals("SpotCheckMeasurementEvent")) {
			if (spotCheckMeasurementEventCallback != null) {
				spotCheckMeasurementEventCallback((uint) (argumentsIn["Id"]), (float) (argumentsIn["SpO2"]), (float) (argumentsIn["PR"]), (ushort) (argumentsIn["MeasurementStatus"]), (bool) (argumentsIn["HasMeasurementStatus"]), (uint) (argumentsIn["DeviceSensorStatus"]), (bool) (argumentsIn["HasDeviceSensorStatus"]), (float) (argumentsIn["PulseAmplitudeIndex"]), (bool) (argumentsIn["HasPulseAmplitudeIndex"]), (bool) (argumentsIn["ClockNotSet"]));
				return;
				}
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		if (callbackName.Equals("RacpEvent")) {
			if (racpEventCallback != null) {
				// NumRecords is cast to ushort, so the service has to box it as a ushort.
				racpEventCallback((uint) (argumentsIn["Id"]), (byte) (argumentsIn["ResponseOpcode"]), (byte) (argumentsIn["RequestOpcode"]), (byte) (argumentsIn["ResponseCode"]), (ushort) (argumentsIn["NumRecords"]));
				return;
				}
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		if (callbackName.Equals("FeaturesChangedEvent")) {
			if (featuresChangedEventCallback != null) {
				featuresChangedEventCallback((uint) (argumentsIn["Id"]), (ushort) (argumentsIn["SupportedFeatures"]), (ushort) (argumentsIn["MeasurementStatusSupport"]), (uint) (argumentsIn["DeviceAndSensorStatusSupport"]));
				return;
				}
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		// An unknown event name throws a plain Exception, not NoCallbackRegisteredException, so
		// callers can tell the two cases apart.
		throw new System.Exception("Callback not found!");
		}
            
        /// <summary>
        /// Neither this dictionary nor its lock is used in the shown code.
        /// </summary>
        private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        private object LockSubscribedToServiceEvents = new object();
		
	/// <summary>
	/// Holds the variable values as last received from the service.
	/// </summary> 
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        /// <summary>
        /// Checks that the service type is
        /// "urn:schemas-galdevia-org:service:PulseOximeterCentral:&lt;n&gt;" with n at least 1,
        /// then takes ownership of the service's callback slot.
        /// </summary>
        public PulseOximeterCentral(IService service)
        {
            int serviceVersion = 1;
			
			// If the identifier has no colon, LastIndexOf returns -1 and Substring throws
			// ArgumentOutOfRangeException rather than XDOPException. A null identifier throws
			// NullReferenceException.
			if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:PulseOximeterCentral")) {
				throw new XDOP.Core.Exception.XDOPException("1062");
				}
			
			int version;
			// The suffix after the last colon must parse as an Int32. "...:1" passes, while
			// "...:1.1" or an empty suffix throws.
			if (!Int32.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":")+1), out version)) {
				throw new XDOP.Core.Exception.XDOPException("1062");
				}
			
			// A newer service version is accepted and an older one is refused. For example,
			// version 2 passes and version 0 throws.
			if (serviceVersion > version) {
				throw new XDOP.Core.Exception.XDOPException("1062");
				}
				

            // The service is assigned before the callback is registered, because
            // AddServiceCallbackMethod dereferences MyService.
            MyService = service;


                AddServiceCallbackMethod();
               
   }


        /// <summary>
        /// Stores the received value of a variable
        /// </summary>
        /// <param name="service"></param>
        /// <param name="varName"></param>
        /// <param name="value"></param>
        private void XDOPServiceCallback(IService service, string varName, object value)
        {
            // Values are ignored unless they come from the wrapped service instance.
            if (!service.Equals(MyService))
                return;            
            // Removing and then adding keeps only the last value for each name. Calling Add on its
            // own would throw on a duplicate name.
            if (MyVariableValues.ContainsKey(varName))
            {
                MyVariableValues.Remove(varName);
            }            
            MyVariableValues.Add(varName, value);
        }
	/// <summary>
	/// Enables or disables notifications from the device for the measurement of current blood
	///oxygen and pulse rate.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="Enable">Enables or disables the Notification for this characteristics.
	///true = enable, false = disable</param>
	public void enableContinuousMeasurementNotify(uint Id, bool Enable) {

// INPUT ARGUMENTS
Dictionary<string, object> enableContinuousMeasurementNotifyInArgs = new Dictionary<string, object>();
// The out dictionary is passed by ref, so InvokeAction may replace it. Commands that return
// nothing never read it.
Dictionary<string, object> enableContinuousMeasurementNotifyOutArgs = new Dictionary<string, object>();
enableContinuousMeasurementNotifyInArgs.Add("Id", Id);
enableContinuousMeasurementNotifyInArgs.Add("Enable", Enable);


                         // Results come back later through events, not through this call. After
                         // enableContinuousMeasurementNotify(true), readings arrive as
                         // ContinuousMeasurementEvent, which needs a registered handler.
                         MyService.InvokeAction("enableContinuousMeasurementNotify", enableContinuousMeasurementNotifyInArgs, ref enableContinuousMeasurementNotifyOutArgs);

		return;
	}
	/// <summary>
	/// Enables or disables indications from the device for spot-check measurements of blood
	///oxygen and pulse rate
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="Enable">Enables or disables the Indication for this characteristics.
	///true = enable, false = disable</param>
	public void enableSpotCheckMeasurementIndicate(uint Id, bool Enable) {

// INPUT ARGUMENTS
Dictionary<string, object> enableSpotCheckMeasurementIndicateInArgs = new Dictionary<string, object>();
Dictionary<string, object> enableSpotCheckMeasurementIndicateOutArgs = new Dictionary<string, object>();
enableSpotCheckMeasurementIndicateInArgs.Add("Id", Id);
enableSpotCheckMeasurementIndicateInArgs.Add("Enable", Enable);


                         // Enabling this without setting spotCheckMeasurementEventCallback makes
                         // the dispatcher throw on the first indication.
                         MyService.InvokeAction("enableSpotCheckMeasurementIndicate", enableSpotCheckMeasurementIndicateInArgs, ref enableSpotCheckMeasurementIndicateOutArgs);

		return;
	}
	/// <summary>
	/// Enables or disables indications of Record Access Control Point On the device.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="Enable">Enables or disables the Indication for this characteristics.
	///true = enable, false = disable</param>
	public void enableRacpIndicate(uint Id, bool Enable) {

// INPUT ARGUMENTS
Dictionary<string, object> enableRacpIndicateInArgs = new Dictionary<string, object>();
Dictionary<string, object> enableRacpIndicateOutArgs = new Dictionary<string, object>();
enableRacpIndicateInArgs.Add("Id", Id);
enableRacpIndicateInArgs.Add("Enable", Enable);


                         // Enable this before sending any racp command, because the RACP commands
                         // report their outcome through RacpEvent.
                         MyService.InvokeAction("enableRacpIndicate", enableRacpIndicateInArgs, ref enableRacpIndicateOutArgs);

		return;
	}
	/// <summary>
	/// Enables or disables indications of features.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="Enable">Enables or disables the Indication for this characteristics.
	///true = enable, false = disable</param>
	public void enableFeaturesIndicate(uint Id, bool Enable) {

// INPUT ARGUMENTS
Dictionary<string, object> enableFeaturesIndicateInArgs = new Dictionary<string, object>();
Dictionary<string, object> enableFeaturesIndicateOutArgs = new Dictionary<string, object>();
enableFeaturesIndicateInArgs.Add("Id", Id);
enableFeaturesIndicateInArgs.Add("Enable", Enable);


                         MyService.InvokeAction("enableFeaturesIndicate", enableFeaturesIndicateInArgs, ref enableFeaturesIndicateOutArgs);

		return;
	}
	/// <summary>
	/// Reads the supported features
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="SupportedFeatures">Supported Features</param>
	/// <param name="MeasurementStatusSupport">Measurement Status Support</param>
	/// <param name="DeviceAndSensorStatusSupport">Device and Sensor Status Support</param>
	public void readFeatures(uint Id, ref ushort SupportedFeatures, ref ushort MeasurementStatusSupport, ref uint DeviceAndSensorStatusSupport) {

// INPUT ARGUMENTS
Dictionary<string, object> readFeaturesInArgs = new Dictionary<string, object>();
Dictionary<string, object> readFeaturesOutArgs = new Dictionary<string, object>();
readFeaturesInArgs.Add("Id", Id);


                         // Unlike the commands, this action returns its values through the out
                         // dictionary, so each key is checked below.
                         MyService.InvokeAction("readFeatures", readFeaturesInArgs, ref readFeaturesOutArgs);

            // Each key is checked before it is cast, so a missing value gives a message that names
            // the argument instead of a KeyNotFoundException. The ref parameters before the
            // failing one have already been overwritten.
            if (!readFeaturesOutArgs.ContainsKey("SupportedFeatures")){
                throw new Exception("An out argument couldn't be mapped, action was: readFeatures, Argument: SupportedFeatures");
                }
            // The unboxing cast has to match exactly. A value boxed as int instead of ushort
            // throws InvalidCastException.
            SupportedFeatures = (ushort) (readFeaturesOutArgs["SupportedFeatures"]);

            if (!readFeaturesOutArgs.ContainsKey("MeasurementStatusSupport")){
                throw new Exception("An out argument couldn't be mapped, action was: readFeatures, Argument: MeasurementStatusSupport");
                }
            MeasurementStatusSupport = (ushort) (readFeaturesOutArgs["MeasurementStatusSupport"]);

            if (!readFeaturesOutArgs.ContainsKey("DeviceAndSensorStatusSupport")){
                throw new Exception("An out argument couldn't be mapped, action was: readFeatures, Argument: DeviceAndSensorStatusSupport");
                }
            // This field is 32 bits wide, while the other two are 16 bits.
            DeviceAndSensorStatusSupport = (uint) (readFeaturesOutArgs["DeviceAndSensorStatusSupport"]);

		return;
	}
	/// <summary>
	/// Writes a command for reporting all stored records.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	public void racpReportAllRecords(uint Id) {

// INPUT ARGUMENTS
Dictionary<string, object> racpReportAllRecordsInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpReportAllRecordsOutArgs = new Dictionary<string, object>();
racpReportAllRecordsInArgs.Add("Id", Id);


                         // The records themselves arrive as SpotCheckMeasurementEvent, and the
                         // final status arrives as RacpEvent.
                         MyService.InvokeAction("racpReportAllRecords", racpReportAllRecordsInArgs, ref racpReportAllRecordsOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for reporting stored records above a specified record sequence
	///number.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="SeqNum">Sequence number of the record. 0 is the earliest recorded data.</param>
	public void racpReportRecordsAbove(uint Id, ushort SeqNum) {

// INPUT ARGUMENTS
Dictionary<string, object> racpReportRecordsAboveInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpReportRecordsAboveOutArgs = new Dictionary<string, object>();
racpReportRecordsAboveInArgs.Add("Id", Id);
racpReportRecordsAboveInArgs.Add("SeqNum", SeqNum);


                         // SeqNum is a ushort, so the range is 0 to 65535.
                         MyService.InvokeAction("racpReportRecordsAbove", racpReportRecordsAboveInArgs, ref racpReportRecordsAboveOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for reporting stored records below a specified record sequence
	///number.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="SeqNum">Sequence number of the record. 0 is the earliest recorded data.</param>
	public void racpReportRecordsBelow(uint Id, ushort SeqNum) {

// INPUT ARGUMENTS
Dictionary<string, object> racpReportRecordsBelowInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpReportRecordsBelowOutArgs = new Dictionary<string, object>();
racpReportRecordsBelowInArgs.Add("Id", Id);
racpReportRecordsBelowInArgs.Add("SeqNum", SeqNum);


                         MyService.InvokeAction("racpReportRecordsBelow", racpReportRecordsBelowInArgs, ref racpReportRecordsBelowOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for reporting stored records within a range of specified record
	///sequence numbers.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="SeqNumMin">Sequence number of the record. 0 is the earliest recorded data.</param>
	/// <param name="SeqNumMax">Sequence number of the record. 0 is the earliest recorded data.</param>
	public void racpReportRecordsInRange(uint Id, ushort SeqNumMin, ushort SeqNumMax) {

// INPUT ARGUMENTS
Dictionary<string, object> racpReportRecordsInRangeInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpReportRecordsInRangeOutArgs = new Dictionary<string, object>();
racpReportRecordsInRangeInArgs.Add("Id", Id);
racpReportRecordsInRangeInArgs.Add("SeqNumMin", SeqNumMin);
racpReportRecordsInRangeInArgs.Add("SeqNumMax", SeqNumMax);


                         // The shown code does not check the order of Min and Max. Both values are
                         // sent as given.
                         MyService.InvokeAction("racpReportRecordsInRange", racpReportRecordsInRangeInArgs, ref racpReportRecordsInRangeOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for reporting the oldest stored record.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	public void racpReportFirstRecord(uint Id) {

// INPUT ARGUMENTS
Dictionary<string, object> racpReportFirstRecordInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpReportFirstRecordOutArgs = new Dictionary<string, object>();
racpReportFirstRecordInArgs.Add("Id", Id);


                         MyService.InvokeAction("racpReportFirstRecord", racpReportFirstRecordInArgs, ref racpReportFirstRecordOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for reporting the most recent stored record.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	public void racpReportLastRecord(uint Id) {

// INPUT ARGUMENTS
Dictionary<string, object> racpReportLastRecordInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpReportLastRecordOutArgs = new Dictionary<string, object>();
racpReportLastRecordInArgs.Add("Id", Id);


                         MyService.InvokeAction("racpReportLastRecord", racpReportLastRecordInArgs, ref racpReportLastRecordOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for deleting all stored records.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	public void racpDeleteAllRecords(uint Id) {

// INPUT ARGUMENTS
Dictionary<string, object> racpDeleteAllRecordsInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpDeleteAllRecordsOutArgs = new Dictionary<string, object>();
racpDeleteAllRecordsInArgs.Add("Id", Id);


                         // This command deletes records on the device, and the shown code has no
                         // undo.
                         MyService.InvokeAction("racpDeleteAllRecords", racpDeleteAllRecordsInArgs, ref racpDeleteAllRecordsOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for deleting stored records above a specified record sequence
	///number.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="SeqNum">Sequence number of the record. 0 is the earliest recorded data.</param>
	public void racpDeleteRecordsAbove(uint Id, ushort SeqNum) {

// INPUT ARGUMENTS
Dictionary<string, object> racpDeleteRecordsAboveInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpDeleteRecordsAboveOutArgs = new Dictionary<string, object>();
racpDeleteRecordsAboveInArgs.Add("Id", Id);
racpDeleteRecordsAboveInArgs.Add("SeqNum", SeqNum);


                         MyService.InvokeAction("racpDeleteRecordsAbove", racpDeleteRecordsAboveInArgs, ref racpDeleteRecordsAboveOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for deleting stored records below a specified record sequence
	///number.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="SeqNum">Sequence number of the record. 0 is the earliest recorded data.</param>
	public void racpDeleteRecordsBelow(uint Id, ushort SeqNum) {

// INPUT ARGUMENTS
Dictionary<string, object> racpDeleteRecordsBelowInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpDeleteRecordsBelowOutArgs = new Dictionary<string, object>();
racpDeleteRecordsBelowInArgs.Add("Id", Id);
racpDeleteRecordsBelowInArgs.Add("SeqNum", SeqNum);


                         MyService.InvokeAction("racpDeleteRecordsBelow", racpDeleteRecordsBelowInArgs, ref racpDeleteRecordsBelowOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for deleting stored records within a range of specified record
	///sequence numbers.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="SeqNumMin">Sequence number of the record. 0 is the earliest recorded data.</param>
	/// <param name="SeqNumMax">Sequence number of the record. 0 is the earliest recorded data.</param>
	public void racpDeleteRecordsInRange(uint Id, ushort SeqNumMin, ushort SeqNumMax) {

// INPUT ARGUMENTS
Dictionary<string, object> racpDeleteRecordsInRangeInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpDeleteRecordsInRangeOutArgs = new Dictionary<string, object>();
racpDeleteRecordsInRangeInArgs.Add("Id", Id);
racpDeleteRecordsInRangeInArgs.Add("SeqNumMin", SeqNumMin);
racpDeleteRecordsInRangeInArgs.Add("SeqNumMax", SeqNumMax);


                         // Min and Max are passed through without checking that Min is at most
                         // Max.
                         MyService.InvokeAction("racpDeleteRecordsInRange", racpDeleteRecordsInRangeInArgs, ref racpDeleteRecordsInRangeOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for aborting the operation currently being processed.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	public void racpAbortOperation(uint Id) {

// INPUT ARGUMENTS
Dictionary<string, object> racpAbortOperationInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpAbortOperationOutArgs = new Dictionary<string, object>();
racpAbortOperationInArgs.Add("Id", Id);


                         MyService.InvokeAction("racpAbortOperation", racpAbortOperationInArgs, ref racpAbortOperationOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for reporting the number of stored records.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	public void racpReportNumRecordsAll(uint Id) {

// INPUT ARGUMENTS
Dictionary<string, object> racpReportNumRecordsAllInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpReportNumRecordsAllOutArgs = new Dictionary<string, object>();
racpReportNumRecordsAllInArgs.Add("Id", Id);


                         // The count arrives as NumRecords in RacpEvent, not as a return value.
                         MyService.InvokeAction("racpReportNumRecordsAll", racpReportNumRecordsAllInArgs, ref racpReportNumRecordsAllOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for reporting the number of stored records above a specified
	///record sequence number.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="SeqNum">Sequence number of the record. 0 is the earliest recorded data.</param>
	public void racpReportNumRecordsAbove(uint Id, ushort SeqNum) {

// INPUT ARGUMENTS
Dictionary<string, object> racpReportNumRecordsAboveInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpReportNumRecordsAboveOutArgs = new Dictionary<string, object>();
racpReportNumRecordsAboveInArgs.Add("Id", Id);
racpReportNumRecordsAboveInArgs.Add("SeqNum", SeqNum);


                         MyService.InvokeAction("racpReportNumRecordsAbove", racpReportNumRecordsAboveInArgs, ref racpReportNumRecordsAboveOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for reporting the number of stored records below a specified
	///record sequence number.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="SeqNum">Sequence number of the record. 0 is the earliest recorded data.</param>
	public void racpReportNumRecordsBelow(uint Id, ushort SeqNum) {

// INPUT ARGUMENTS
Dictionary<string, object> racpReportNumRecordsBelowInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpReportNumRecordsBelowOutArgs = new Dictionary<string, object>();
racpReportNumRecordsBelowInArgs.Add("Id", Id);
racpReportNumRecordsBelowInArgs.Add("SeqNum", SeqNum);


                         MyService.InvokeAction("racpReportNumRecordsBelow", racpReportNumRecordsBelowInArgs, ref racpReportNumRecordsBelowOutArgs);

		return;
	}
	/// <summary>
	/// Write a command for reporting the number of stored records within a range of
	///specified record sequence numbers.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service.</param>
	/// <param name="SeqNumMin">Sequence number of the record. 0 is the earliest recorded data.</param>
	/// <param name="SeqNumMax">Sequence number of the record. 0 is the earliest recorded data.</param>
	public void racpReportNumRecordsInRange(uint Id, ushort SeqNumMin, ushort SeqNumMax) {

// INPUT ARGUMENTS
Dictionary<string, object> racpReportNumRecordsInRangeInArgs = new Dictionary<string, object>();
Dictionary<string, object> racpReportNumRecordsInRangeOutArgs = new Dictionary<string, object>();
racpReportNumRecordsInRangeInArgs.Add("Id", Id);
racpReportNumRecordsInRangeInArgs.Add("SeqNumMin", SeqNumMin);
racpReportNumRecordsInRangeInArgs.Add("SeqNumMax", SeqNumMax);


                         MyService.InvokeAction("racpReportNumRecordsInRange", racpReportNumRecordsInRangeInArgs, ref racpReportNumRecordsInRangeOutArgs);

		return;
	}
	}}
