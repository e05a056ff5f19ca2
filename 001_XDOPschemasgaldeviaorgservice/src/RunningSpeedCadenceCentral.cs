using System;
using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level2;

namespace XDOP.schemas_galdevia_org.service	{
/// <summary>
/// Wraps one IService of the RunningSpeedCadenceCentral type. It works like PulseOximeterCentral,
/// but measurement and control point data are passed on as raw byte arrays.
/// </summary>
public class RunningSpeedCadenceCentral : ISRunningSpeedCadenceCentral, CodeGenerator.IServiceObjectBLE {

        IService MyService;
		
	public static string CodeGeneratorServiceType {
		get {
			return "urn:schemas-galdevia-org:service:RunningSpeedCadenceCentral:1";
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
        /// Matches on the prefix before the last colon, so any version suffix passes and an empty
        /// input returns false.
        /// </summary>
        public bool IsServiceOfType(string serviceType)
        {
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
            return MyService.ServiceTypeIdentifier.StartsWith(key);
        }

        /// <summary>
        /// Loads the Service
        /// </summary>
        /// <exception cref="System.NullReferenceException">The service has not been connected, yet!</exception>
        public void LoadService()
        {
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
	
	public measurementEventCallbackDelegate measurementEventCallback {
		get {
			return MymeasurementEventCallback;
			}
		set {
			MymeasurementEventCallback = value;
			}
		}
	measurementEventCallbackDelegate MymeasurementEventCallback;
	
	public sensorControlPointEventCallbackDelegate sensorControlPointEventCallback {
		get {
			return MysensorControlPointEventCallback;
			}
		set {
			MysensorControlPointEventCallback = value;
			}
		}
	sensorControlPointEventCallbackDelegate MysensorControlPointEventCallback;
	
	public featuresChangedEventCallbackDelegateRunning featureChangedEventCallback {
		get {
			return MyfeatureChangedEventCallback;
			}
		set {
			MyfeatureChangedEventCallback = value;
			}
		}
	featuresChangedEventCallbackDelegateRunning MyfeatureChangedEventCallback;
	
	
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
            // argumentsOut must be assigned before any return or throw, and it is always left
            // empty.
            argumentsOut = new Dictionary<string, object>();
		// Each handled event throws NoCallbackRegisteredException when its callback is unset, so
		// set every handler before enabling the matching notification or indication.
		if (callbackName.Equals("ConnectEvent")) {
			if (connectEventCallback != null) {
				connectEventCallback((byte) (argumentsIn["Err"]), (string) (argumentsIn["Address"]), (uint) (argumentsIn["Id"]));
				return;
				}
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		if (callbackName.Equals("DisconnectEvent")) {
			if (disconnectEventCallback != null) {
				disconnectEventCallback((uint) (argumentsIn["Id"]), (uint) (argumentsIn["Reason"]));
				return;
				}
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		if (callbackName.Equals("MeasurementEvent")) {
			if (measurementEventCallback != null) {
				// Data is passed through without parsing, so the handler decodes the byte array
				// itself.
				measurementEventCallback((uint) (argumentsIn["Id"]), (byte[]) (argumentsIn["Data"]));
				return;
				}
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		if (callbackName.Equals("SensorControlPointEvent")) {
			if (sensorControlPointEventCallback != null) {
				sensorControlPointEventCallback((uint) (argumentsIn["Id"]), (byte[]) (argumentsIn["Data"]));
				return;
				}
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		// The event name is "FeatureChangedEvent", singular. A service that sends
		// "FeaturesChangedEvent" falls through to the generic exception.
		if (callbackName.Equals("FeatureChangedEvent")) {
			if (featureChangedEventCallback != null) {
				featureChangedEventCallback((uint) (argumentsIn["Id"]), (ushort) (argumentsIn["Features"]));
				return;
				}
			throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
			}
		// An unknown event name throws a plain Exception.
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
        /// Accepts only "urn:schemas-galdevia-org:service:RunningSpeedCadenceCentral:&lt;n&gt;"
        /// with n at least 1, and throws XDOPException("1062") otherwise.
        /// </summary>
        public RunningSpeedCadenceCentral(IService service)
        {
            int serviceVersion = 1;
			
			// An identifier with no colon makes Substring throw ArgumentOutOfRangeException before
			// this comparison runs.
			if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:RunningSpeedCadenceCentral")) {
				throw new XDOP.Core.Exception.XDOPException("1062");
				}
			
			int version;
			if (!Int32.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":")+1), out version)) {
				throw new XDOP.Core.Exception.XDOPException("1062");
				}
			
			// Older versions are refused. For example, a suffix of 0 fails, and 1 or higher
			// passes.
			if (serviceVersion > version) {
				throw new XDOP.Core.Exception.XDOPException("1062");
				}
				

            // This has to happen before AddServiceCallbackMethod, which uses MyService.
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
            if (!service.Equals(MyService))
                return;            
            // Remove and then Add replaces an existing value for the same name without throwing on
            // a duplicate key.
            if (MyVariableValues.ContainsKey(varName))
            {
                MyVariableValues.Remove(varName);
            }            
            MyVariableValues.Add(varName, value);
        }
	/// <summary>
	/// Enables or disables notification of measurement reports from the device.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service</param>
	/// <param name="Enable">Enables or disables the notification for this characteristic.
	///true = enable, false = disable</param>
	public void enableMeasurementNotify(uint Id, bool Enable) {

// INPUT ARGUMENTS
Dictionary<string, object> enableMeasurementNotifyInArgs = new Dictionary<string, object>();
Dictionary<string, object> enableMeasurementNotifyOutArgs = new Dictionary<string, object>();
enableMeasurementNotifyInArgs.Add("Id", Id);
enableMeasurementNotifyInArgs.Add("Enable", Enable);


                         MyService.InvokeAction("enableMeasurementNotify", enableMeasurementNotifyInArgs, ref enableMeasurementNotifyOutArgs);

		return;
	}
	/// <summary>
	/// Reads the currently supported features of the device.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service</param>
	/// <param name="Data">Supported features bitfield.</param>
	public void readFeature(uint Id, ref ushort Data) {

// INPUT ARGUMENTS
Dictionary<string, object> readFeatureInArgs = new Dictionary<string, object>();
Dictionary<string, object> readFeatureOutArgs = new Dictionary<string, object>();
readFeatureInArgs.Add("Id", Id);


                         MyService.InvokeAction("readFeature", readFeatureInArgs, ref readFeatureOutArgs);

            // The key is checked first so that a missing result gives a message naming readFeature
            // instead of a KeyNotFoundException.
            if (!readFeatureOutArgs.ContainsKey("Data")){
                throw new Exception("An out argument couldn't be mapped, action was: readFeature, Argument: Data");
                }
            // The boxed value must be exactly a ushort, or the unboxing cast throws.
            Data = (ushort) (readFeatureOutArgs["Data"]);

		return;
	}
	/// <summary>
	/// Reads the physical location of the sensor.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service</param>
	/// <param name="Data">The sensor location enumerations.
	///0 - Other
	///1 - Top of Shoe
	///2 - In Shoe
	///3 - Hip
	///4 - Front Wheel
	///5 - Left Crank
	///6 - Right Crank
	///7 - Left Pedal
	///8 - Right Pedal
	///9 - Front Hub
	///10 - Rear Dropout
	///11 - Chainstay
	///12 - Rear Wheel
	///13 - Rear Hub
	///14 - Chest
	///15 - Spider
	///16 - Chain Ring</param>
	public void readSensorLocation(uint Id, ref byte Data) {

// INPUT ARGUMENTS
Dictionary<string, object> readSensorLocationInArgs = new Dictionary<string, object>();
Dictionary<string, object> readSensorLocationOutArgs = new Dictionary<string, object>();
readSensorLocationInArgs.Add("Id", Id);


                         MyService.InvokeAction("readSensorLocation", readSensorLocationInArgs, ref readSensorLocationOutArgs);

            if (!readSensorLocationOutArgs.ContainsKey("Data")){
                throw new Exception("An out argument couldn't be mapped, action was: readSensorLocation, Argument: Data");
                }
            // The boxed value must be exactly a byte. The value is not checked against the 0 to 16
            // list.
            Data = (byte) (readSensorLocationOutArgs["Data"]);

		return;
	}
	/// <summary>
	/// Write a operation opcode to the sensor control point.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service</param>
	/// <param name="Data">SC Control Point Opcode</param>
	public void writeSensorControlPoint(uint Id, byte[] Data) {

// INPUT ARGUMENTS
Dictionary<string, object> writeSensorControlPointInArgs = new Dictionary<string, object>();
Dictionary<string, object> writeSensorControlPointOutArgs = new Dictionary<string, object>();
writeSensorControlPointInArgs.Add("Id", Id);
// The array is handed over as is, with no length or null check. The opcode bytes are built by the
// caller.
writeSensorControlPointInArgs.Add("Data", Data);


                         // The response comes back as SensorControlPointEvent, so
                         // enableSensorControlPointIndicate should be set and its callback
                         // registered first.
                         MyService.InvokeAction("writeSensorControlPoint", writeSensorControlPointInArgs, ref writeSensorControlPointOutArgs);

		return;
	}
	/// <summary>
	/// Enables or disables indication of Speed and Cadence SC Control Point operation
	///response.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service</param>
	/// <param name="Enable">Enables or disables the indication for this characteristic.
	///true = enable, false = disable</param>
	public void enableSensorControlPointIndicate(uint Id, bool Enable) {

// INPUT ARGUMENTS
Dictionary<string, object> enableSensorControlPointIndicateInArgs = new Dictionary<string, object>();
Dictionary<string, object> enableSensorControlPointIndicateOutArgs = new Dictionary<string, object>();
enableSensorControlPointIndicateInArgs.Add("Id", Id);
enableSensorControlPointIndicateInArgs.Add("Enable", Enable);


                         MyService.InvokeAction("enableSensorControlPointIndicate", enableSensorControlPointIndicateInArgs, ref enableSensorControlPointIndicateOutArgs);

		return;
	}
	/// <summary>
	/// Enables or disables indication of changed supported features.
	/// </summary>
	/// <param name="Id">Indicates the index of the connected device of the service</param>
	/// <param name="Enable">Enables or disables the indication for this characteristic.
	///true = enable, false = disable</param>
	public void enableFeatureIndicate(uint Id, bool Enable) {

// INPUT ARGUMENTS
Dictionary<string, object> enableFeatureIndicateInArgs = new Dictionary<string, object>();
Dictionary<string, object> enableFeatureIndicateOutArgs = new Dictionary<string, object>();
enableFeatureIndicateInArgs.Add("Id", Id);
enableFeatureIndicateInArgs.Add("Enable", Enable);


                         MyService.InvokeAction("enableFeatureIndicate", enableFeatureIndicateInArgs, ref enableFeatureIndicateOutArgs);

		return;
	}
	}}
