using XDOP.Core.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using XDOP.Level2;


    namespace XDOP.schemas_galdevia_org.service
	{
        /// <summary>
        /// Service object of the Service: CyclingSpeedCadenceCentral
        /// </summary>
        public class CyclingSpeedCadenceCentral : ISCyclingSpeedCadenceCentral, CodeGenerator.IServiceObjectBLE
        {
        //ServiceClient----------------
        private IService MyService;        
        //class Callbacks (bluetooth events)==========================================
            private connectEventCallbackDelegate MyconnectEventCallback;
            private disconnectEventCallbackDelegate MydisconnectEventCallback;
            private measurementEventCallbackDelegate MymeasurementEventCallback;
            private sensorControlPointEventCallbackDelegate MysensorControlPointEventCallback;
        
        //Define your Service Object Return Type
        public static string CodeGeneratorServiceType
        {
            // Full service type URN with ":1" as its trailing version segment; the constructor
            // accepts any identifier whose part before the last colon matches the part before this
            // one's last colon.
            get { return "urn:schemas-galdevia-org:service:CyclingSpeedCadenceCentral:1"; }
        }

        //get the Service Type
            public string ServiceType 
            {
                get { return MyService.ServiceTypeIdentifier; }
            }

        //get the Service Id
            public string ServiceId 
            {
                get { return MyService.Id; }
            }

        //compares the service type of this class instance with the given service type
        public bool IsServiceOfType(string serviceType)
        {
            // An empty string would give no colon to split on, so it is rejected before
            // LastIndexOf runs.
            if (serviceType.Length < 1)
            {
                return false;
            }

            //remove version
            int idx = serviceType.LastIndexOf(":");
            // Without a colon there is no version segment to strip, so the type cannot be
            // compared.
            if (idx < 0)
            {
                return false;
            }
            string nonVersionedServiceType = serviceType.Substring(0, idx);

            // Prefix match against this instance's identifier, so any version suffix on the
            // argument is ignored.
            return MyService.ServiceTypeIdentifier.StartsWith(nonVersionedServiceType);
        }
        
        //Load the Service
        public void LoadService()
        {
            if (MyService == null)
            {
                // LoadService and ServiceLoaded guard against a missing service, but ServiceType,
                // ServiceId and the actions dereference MyService without this check.
                throw new NullReferenceException("You must first connect to a device!");
            }
            MyService.LoadService();
        }

        //Returns if the Service is loaded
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
        //Return Service Major Version
        public int MajorVersion
        {
            get { return 1; }
        }

        //Return Service Minor Version
        public int MinorVersion
        {
            get { return 1; }
        }
        
        //getter, setter for the specific callback-methods ---------------
        /// <summary>
        /// Callback for event ConnectEvent
        /// </summary>       
        public connectEventCallbackDelegate connectEventCallback
        {
            get { return MyconnectEventCallback;}
            set { MyconnectEventCallback = value; }
        }
        
        /// <summary>
        /// Callback for event DisconnectEvent
        /// </summary>       
        public disconnectEventCallbackDelegate disconnectEventCallback
        {
            get { return MydisconnectEventCallback;}
            set { MydisconnectEventCallback = value; }
        }
        
        /// <summary>
        /// Callback for event MeasurementEvent
        /// </summary>       
        public measurementEventCallbackDelegate measurementEventCallback
        {
            get { return MymeasurementEventCallback;}
            set { MymeasurementEventCallback = value; }
        }
        
        /// <summary>
        /// Callback for event SensorControlPointEvent
        /// </summary>       
        public sensorControlPointEventCallbackDelegate sensorControlPointEventCallback
        {
            get { return MysensorControlPointEventCallback;}
            set { MysensorControlPointEventCallback = value; }
        }
        //end Events ------------------------------------------------------


        //----------------------------------------------------------------------

		//Method to add ServiceCallbackMethodHandler to the service object at the service client.
		private void AddServiceCallbackMethod()
		{
            MyService.SetCallbackMethod(MyXDOPServiceCallbackMethod);   
		}

        
		//take the xdop ServiceCallbackHandler and dispatch it to the event functionpointer of this class
		private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string,object> argumentsIn, out Dictionary<string,object> argumentsOut)
		{
            // argumentsOut is an out parameter and must be assigned before any return or throw; no
            // event fills it.
            argumentsOut = new Dictionary<string,object>();
            if(callbackName.Equals("ConnectEvent"))
            {
                if (connectEventCallback != null)
                {
                    // Arguments are unboxed by exact type, so a value boxed as another type throws
                    // InvalidCastException, and a missing key throws KeyNotFoundException.
                    connectEventCallback((byte)argumentsIn["Err"],(string)argumentsIn["Address"],(uint)argumentsIn["Id"]);
                     return;                    
                }
                else
                {
                    // An event arriving with no registered handler is raised as an error rather
                    // than silently dropped, so set every callback before enabling notifications
                    // or indications.
                    throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
                }
            }
            
            if(callbackName.Equals("DisconnectEvent"))
            {
                if (disconnectEventCallback != null)
                {
                    disconnectEventCallback((uint)argumentsIn["Id"],(uint)argumentsIn["Reason"]);
                     return;                    
                }
                else
                {
                    throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
                }
            }
            
            if(callbackName.Equals("MeasurementEvent"))
            {
                if (measurementEventCallback != null)
                {
                    // Measurement data is passed on as raw bytes; decoding the payload is left to
                    // the callback.
                    measurementEventCallback((uint)argumentsIn["Id"],(byte[])argumentsIn["Data"]);
                     return;                    
                }
                else
                {
                    throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
                }
            }
            
            if(callbackName.Equals("SensorControlPointEvent"))
            {
                if (sensorControlPointEventCallback != null)
                {
                    // Control-point indications arrive as raw bytes in the same "Data" key used by
                    // measurements.
                    sensorControlPointEventCallback((uint)argumentsIn["Id"],(byte[])argumentsIn["Data"]);
                     return;                    
                }
                else
                {
                    throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
                }
            }
            
			// Any callback name not handled above ends here, so a new event name needs its own
			// branch.
			throw new Exception("Callback not found!");
		}
        //handle subscribe before connection call
        private Dictionary<String,bool> SubscribedToServiceEvents = new Dictionary<String, bool>();
		private object LockSubscribedToServiceEvents = new object();

		//construktor

        //Dictionary for XDOPServiceCallback
        private Dictionary<string, object> MyVariableValues = new Dictionary<string, object>();
        
        /// <summary>
        /// Construktor to create an instance of the XDOP.schemas_galdevia_org.service.CyclingSpeedCadenceCentral.
        /// Use this Construktor if you search for certain service at the device then 
        /// you connect it to this instance and figure out if the service is from given type.
        /// </summary>
        /// <param name="service"> XDOP.Level2.IService service</param>
        public CyclingSpeedCadenceCentral(IService service)
        {
            // Services with a major version below this value are refused; higher ones are
            // accepted.
            int minMajorVersion = 1; // MinimalMajor Version defined by SDS

            //must have a valid service type
            if(!service.ServiceTypeIdentifier.Substring(0,service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:CyclingSpeedCadenceCentral"))
			{
                // The same code 1062 is used for a type mismatch and for both version failures. An
                // identifier with no colon makes Substring throw before this check.
                throw new XDOPException("1062"); //Service not match with given service                
			}    
            //proof given version
            int SdsMajorVersion; //SDS Major Version
            // Everything after the last colon is taken as the version; "...:2" gives 2 and passes,
            // "...:0" parses but is rejected below.
            String SVersion = service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1); // String mit Versionsnummer
            if(!int.TryParse(SVersion, out SdsMajorVersion)) // Problem with typecast # Master Version
            {
                throw new XDOPException("1062"); //[Device installed] Service version number problem
            }
            if (minMajorVersion > SdsMajorVersion)
            {
                throw new XDOPException("1062"); //[Device installed] Service version number problem
            }

            // The service is stored only after every check passes, so a failed construction leaves
            // no handler registered.
            MyService = service;
            // Must follow the assignment above because registration dereferences MyService.
            AddServiceCallbackMethod();
        }
        
        //Call back function for receiving variable updates from xdop service
        private void XDOPServiceCallback(IService service, string varName, object value)
        {
            // Updates for another service instance are ignored so this cache only reflects its own
            // service.
            if (!service.Equals(MyService))
            {
                //ignore: this event was for another instance of this service object
                return;
            }

            // Remove-then-Add keeps one entry per name; Add alone would throw on a duplicate key.
            if (MyVariableValues.ContainsKey(varName))
            {
                //remove the variable to override it with the new value
                MyVariableValues.Remove(varName);
            }
            MyVariableValues.Add(varName,value);
        }


//Actions

        
    	/// <summary>
    	/// Enables notifications on measurement characteristic
    	/// </summary>
    	/// <param name="Id">connection id</param>
    	/// <param name="Enable">enable notification</param>
		public void enableMeasurementNotify(uint Id, bool Enable)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Id",Id);
			argumentsIn.Add("Enable",Enable);
            // Id selects the connection on the service side; the same Id is what ConnectEvent
            // reports.
            MyService.InvokeAction("enableMeasurementNotify", argumentsIn, ref argumentsOut);
		}

    	/// <param name="Id">connection id</param>
    	/// <param name="Enable">enable indication</param>
		public void enableSensorControlPointIndicate(uint Id, bool Enable)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Id",Id);
			argumentsIn.Add("Enable",Enable);
            // Control-point responses reach SensorControlPointEventCallback, so register that
            // callback before enabling this.
            MyService.InvokeAction("enableSensorControlPointIndicate", argumentsIn, ref argumentsOut);
		}

    	/// <summary>
    	/// Perform the read request of the supported features
    	/// </summary>
    	/// <param name="Id">connection id</param>
    	/// <param name="Feature">Supported features</param>
		public void readFeature(uint Id, ref ushort Feature)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Id",Id);
            MyService.InvokeAction("readFeature", argumentsIn, ref argumentsOut);
			
			// A read that returns without the value is raised as an error instead of leaving the
			// ref argument unchanged.
			if (!argumentsOut.ContainsKey("Feature"))
			{
				throw new Exception("An out argument couldn't be mapped, action was: readFeature, Argument: Feature");
			}
			// Unboxed directly as ushort, so the service must box the value as that exact type or
			// an InvalidCastException follows.
			Feature = (ushort)argumentsOut["Feature"];
		}

    	/// <summary>
    	/// Perform a read of the sensor location
    	/// </summary>
    	/// <param name="Id">connection id</param>
    	/// <param name="Location">Location</param>
		public void readSensorLocation(uint Id, ref byte Location)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Id",Id);
            MyService.InvokeAction("readSensorLocation", argumentsIn, ref argumentsOut);
			
			if (!argumentsOut.ContainsKey("Location"))
			{
				// A read that returns without the value is raised as an error instead of leaving
				// the ref argument unchanged.
				throw new Exception("An out argument couldn't be mapped, action was: readSensorLocation, Argument: Location");
			}
			// Unboxed directly as byte; any other boxed type throws InvalidCastException.
			Location = (byte)argumentsOut["Location"];
		}

    	/// <summary>
    	/// Setting the cumulative value before notifying the last known values
    	/// </summary>
    	/// <param name="Id">connection id</param>
    	/// <param name="WheelRevolutions">Wheel revolutions value</param>
		public void setCumulativeValue(uint Id, uint WheelRevolutions)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Id",Id);
			argumentsIn.Add("WheelRevolutions",WheelRevolutions);
            // WheelRevolutions is sent as a uint; the service receives it unchanged.
            MyService.InvokeAction("setCumulativeValue", argumentsIn, ref argumentsOut);
		}

    	/// <summary>
    	/// Sends the control point opcode for start of sensor calibration
    	/// </summary>
    	/// <param name="Id">connection id</param>
		public void startSensorCalibration(uint Id)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Id",Id);
            MyService.InvokeAction("startSensorCalibration", argumentsIn, ref argumentsOut);
		}

    	/// <summary>
    	/// Sends the control point opcode for updating the location of the sensor
    	/// </summary>
    	/// <param name="Id">connection id</param>
    	/// <param name="Location">Location (0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18)</param>
		public void updateSensorLocation(uint Id, byte Location)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Id",Id);
			// Location is forwarded without a range check; the listed values 0 to 18 are not
			// enforced here.
			argumentsIn.Add("Location",Location);
            MyService.InvokeAction("updateSensorLocation", argumentsIn, ref argumentsOut);
		}

    	/// <summary>
    	/// Sends the control point opcode for requesting the supported sensor location
    	/// </summary>
    	/// <param name="Id">connection id</param>
		public void requestSupportedSensorLocations(uint Id)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Id",Id);
            // The reply is delivered asynchronously through SensorControlPointEventCallback, not
            // returned from this call.
            MyService.InvokeAction("requestSupportedSensorLocations", argumentsIn, ref argumentsOut);
		}
        }//end class
	}//end namespace	
