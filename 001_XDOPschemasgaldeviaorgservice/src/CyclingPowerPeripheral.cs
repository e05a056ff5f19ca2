using XDOP.Core.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using XDOP.Level2;


    namespace XDOP.schemas_galdevia_org.service
	{
        /// <summary>
        /// Service object of the Service: CyclingPowerPeripheral
        /// </summary>
        public class CyclingPowerPeripheral : ISCyclingPowerPeripheral, CodeGenerator.IServiceObjectBLE
        {
        //ServiceClient----------------
        private IService MyService;        
        //class Callbacks (bluetooth events)==========================================
            private connectEventCallbackDelegate MyconnectEventCallback;
            private disconnectEventCallbackDelegate MydisconnectEventCallback;
            private controlPointWriteEventCallbackDelegateSpeedCadence MycontrolPointWriteEventCallback;
        
        //Define your Service Object Return Type
        public static string CodeGeneratorServiceType
        {
            // Full service type URN with ":1" as its trailing version segment; the constructor
            // accepts any identifier whose part before the last colon matches the part before this
            // one's last colon.
            get { return "urn:schemas-galdevia-org:service:CyclingPowerPeripheral:1"; }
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

            // Prefix match against this instance's identifier, so
            // "urn:schemas-galdevia-org:service:CyclingPowerPeripheral:7" matches regardless of
            // the version number passed.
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
        /// Callback for event ControlPointWriteEvent
        /// </summary>       
        public controlPointWriteEventCallbackDelegateSpeedCadence controlPointWriteEventCallback
        {
            get { return MycontrolPointWriteEventCallback;}
            set { MycontrolPointWriteEventCallback = value; }
        }
        //end Events ------------------------------------------------------


        //----------------------------------------------------------------------

		//Method to add ServiceCallbackMethodHandler to the service object at the service client.
		private void AddServiceCallbackMethod()
		{
            // Only one handler is registered per service; all incoming events go through
            // MyXDOPServiceCallbackMethod.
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
                    // Arguments are unboxed by exact type, so a value boxed as another numeric
                    // type (for example int instead of uint) throws InvalidCastException, and a
                    // missing key throws KeyNotFoundException.
                    connectEventCallback((byte)argumentsIn["Err"],(string)argumentsIn["Address"],(uint)argumentsIn["Id"]);
                     return;                    
                }
                else
                {
                    // An event arriving with no registered handler is raised as an error rather
                    // than silently dropped, so set every callback before events can arrive.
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
            
            if(callbackName.Equals("ControlPointWriteEvent"))
            {
                if (controlPointWriteEventCallback != null)
                {
                    // The control-point handler receives the raw opcode byte and parameter bytes;
                    // answering it is left to the caller through sendControlPointResponse.
                    controlPointWriteEventCallback((uint)argumentsIn["Id"],(byte)argumentsIn["Opcode"],(byte[])argumentsIn["Param"]);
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
        /// Construktor to create an instance of the XDOP.schemas_galdevia_org.service.CyclingPowerPeripheral.
        /// Use this Construktor if you search for certain service at the device then 
        /// you connect it to this instance and figure out if the service is from given type.
        /// </summary>
        /// <param name="service"> XDOP.Level2.IService service</param>
        public CyclingPowerPeripheral(IService service)
        {
            // Services with a major version below this value are refused; higher ones are
            // accepted.
            int minMajorVersion = 1; // MinimalMajor Version defined by SDS

            //must have a valid service type
            if(!service.ServiceTypeIdentifier.Substring(0,service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:CyclingPowerPeripheral"))
			{
                // The same code 1062 is used for a type mismatch and for both version failures, so
                // the code alone cannot tell them apart. An identifier with no colon makes
                // LastIndexOf return -1 and Substring throw ArgumentOutOfRangeException before
                // this check.
                throw new XDOPException("1062"); //Service not match with given service                
			}    
            //proof given version
            int SdsMajorVersion; //SDS Major Version
            // Everything after the last colon is taken as the version; "...:1" gives "1", and
            // "...:1.2" fails TryParse below.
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
    	/// Enables/Disables the measurement indication from active connection
    	/// </summary>
    	/// <param name="Enable">enable/disable measurement indication</param>
		public void setEnabled(bool Enable)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Enable",Enable);
            // The action name string must match the name the service expects; argumentsOut is
            // passed but not read for this action.
            MyService.InvokeAction("setEnabled", argumentsIn, ref argumentsOut);
		}

    	/// <summary>
    	/// Sends a measurement from the device
    	/// </summary>
    	/// <param name="Data">measurement data</param>
		public void sendMeasurement(byte[] Data)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			// The byte array is placed in the arguments as given; a null array is not checked
			// here.
			argumentsIn.Add("Data",Data);
            MyService.InvokeAction("sendMeasurement", argumentsIn, ref argumentsOut);
		}

    	/// <summary>
    	/// Store feature and send notify to remote device
    	/// </summary>
		public void setFeatures(uint Features)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Features",Features);
            // Features is sent as a uint here, while the speed/cadence peripheral sends a ushort.
            MyService.InvokeAction("setFeatures", argumentsIn, ref argumentsOut);
		}

    	/// <summary>
    	/// Send indication to remote device to updated features
    	/// </summary>
    	/// <param name="Features">new features</param>
		public void sendFeatureIndication(uint Features)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Features",Features);
            MyService.InvokeAction("sendFeatureIndication", argumentsIn, ref argumentsOut);
		}

    	/// <summary>
    	/// Stores sensor location value
    	/// </summary>
		public void setSensorLocation(byte Location)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			argumentsIn.Add("Location",Location);
            MyService.InvokeAction("setSensorLocation", argumentsIn, ref argumentsOut);
		}

    	/// <summary>
    	/// Sends a control point response
    	/// </summary>
    	/// <param name="Id">Connection ID</param>
    	/// <param name="Opcode">Opcode of request it is response to</param>
    	/// <param name="ResultCode">Result code of the response</param>
    	/// <param name="ResponseData">Response particular data</param>
		public void sendControlPointResponse(uint Id, byte Opcode, byte ResultCode, byte[] ResponseData)
        {		
            Dictionary<string, object> argumentsIn = new Dictionary<string, object>();
            Dictionary<string, object> argumentsOut = new Dictionary<string, object>();

			// Argument keys must match the action's parameter names exactly; the order of Add
			// calls does not matter to a dictionary lookup.
			argumentsIn.Add("Id",Id);
			argumentsIn.Add("Opcode",Opcode);
			argumentsIn.Add("ResultCode",ResultCode);
			// ResponseData is forwarded as given, including null.
			argumentsIn.Add("ResponseData",ResponseData);
            MyService.InvokeAction("sendControlPointResponse", argumentsIn, ref argumentsOut);
		}
        }//end class
	}//end namespace	
