using System;
using System.Collections.Generic;
using System.Threading;
using XDOP.Core.Exception;

namespace XDOP.schemas_galdevia_org.service
{
	/// <summary>
    /// This is the InternalControl class. This class is used to represent the service obejct of type InternalControl.
    /// </summary>
	public class InternalControl : ISInternalControl, CodeGenerator.IServiceObjectMSR //Do not rename! Interface can be exchanged either by regenerating the class with different parameters or by renaming the interface. (ISInternalControl)
    {
        /// <summary>
        /// The service this service object connects to.
        /// </summary>
        private XDOP.Level2.IService MyService;

        #region error codes

        /// <summary>
        /// Error code 600. Cause: Speed out of range
        /// </summary>
        public static XDOPErrorCode Code600 = new XDOPErrorCode((XDOP.Core.Exception.ErrorCodeEnum)System.Enum.Parse(typeof(XDOP.Core.Exception.ErrorCodeEnum), "600"), "Speed out of range");

        /// <summary>
        /// Error code 601. Cause: Elevation out of range
        /// </summary>
        public static XDOPErrorCode Code601 = new XDOPErrorCode((XDOP.Core.Exception.ErrorCodeEnum)System.Enum.Parse(typeof(XDOP.Core.Exception.ErrorCodeEnum), "601"), "Elevation out of range");

        /// <summary>
        /// Error code 602. Cause: Acceleration out of range
        /// </summary>
        public static XDOPErrorCode Code602 = new XDOPErrorCode((XDOP.Core.Exception.ErrorCodeEnum)System.Enum.Parse(typeof(XDOP.Core.Exception.ErrorCodeEnum), "602"), "Acceleration out of range");

        /// <summary>
        /// Error code 603. Cause: Running machine not stopped
        /// </summary>
        public static XDOPErrorCode Code603 = new XDOPErrorCode((XDOP.Core.Exception.ErrorCodeEnum)System.Enum.Parse(typeof(XDOP.Core.Exception.ErrorCodeEnum), "603"), "Running machine not stopped");

        #endregion

        #region event handling

        /// <summary>
        /// Holds all of the subscribed service events.
        /// </summary>
        Dictionary<String, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
        /// <summary>
        /// Lock for event handling.
        /// </summary>
        object LockSubscribedToServiceEvents = new object();

        private OnChangeInternalControlMeasuredSpeed1 EventStorageMeasuredSpeed1;
        private OnChangeInternalControlActualSpeed EventStorageActualSpeed;
        private OnChangeInternalControlRealElevation EventStorageRealElevation;
        private OnChangeInternalControlLogString EventStorageLogString;
        private OnChangeInternalControlPowerState EventStoragePowerState;
        private OnChangeInternalControlRRInterval EventStorageRRInterval;
        private OnChangeInternalControlTargetSpeed EventStorageTargetSpeed;
        private OnChangeInternalControlActualElevation EventStorageActualElevation;
        private OnChangeInternalControlTargetElevation EventStorageTargetElevation;
        private OnChangeInternalControlElevatorStatus EventStorageElevatorStatus;
        private OnChangeInternalControlHeartRate EventStorageHeartRate;
        private OnChangeInternalControlHeartRateBeat EventStorageHeartRateBeat;
        private OnChangeInternalControlQuickStop EventStorageQuickStop;
        private OnChangeInternalControlKeyState EventStorageKeyState;
        private OnChangeInternalControlQuickStopFrozen EventStorageQuickStopFrozen;
        private OnChangeInternalControlFiState EventStorageFiState;
        private OnChangeInternalControlEmergencyStop EventStorageEmergencyStop;
        private OnChangeInternalControlDisplayMeasuredSpeed EventStorageDisplayMeasuredSpeed;
        private OnChangeInternalControlControlStatus EventStorageControlStatus;
        private OnChangeInternalControlActualPower EventStorageActualPower;
        private OnChangeInternalControlEnergyConsumption EventStorageEnergyConsumption;
        private OnChangeInternalControlMET EventStorageMET;
        private OnChangeInternalControlTime EventStorageTime;
        private OnChangeInternalControlDistance EventStorageDistance;
        private OnChangeInternalControlRS232RX EventStorageRS232RX;
        private OnChangeInternalControlHBSRX EventStorageHBSRX;
        private OnChangeInternalControlHeight EventStorageHeight;
        private OnChangeInternalControlWeight EventStorageWeight;
        private OnChangeInternalControlMotorBrakeCountDown EventStorageMotorBrakeCountDown;
        private OnChangeInternalControlSpeedLog EventStorageSpeedLog;
        private OnChangeInternalControlStep EventStorageStep;
        private OnChangeInternalControlEmergencyOff EventStorageShutdown;
        private OnChangeInternalControlDisplayBrightness EventStorageDisplayBrightness;
        private OnChangeInternalControlElevationReferenceState EventStorageElevationReferenceState;
        private OnChangeInternalControlSystemErrors EventStorageSystemErrors;
        private OnChangeInternalControlFiError EventStorageFiError;

        #endregion

        #region variable storage

        /// <summary>
        /// Holds all of the values gotten from the server. This is needed so that the user can subscribe to event network variables and still get the value back, since a callback alone will not return the value.
        /// </summary>
        Dictionary<String, object> MyVariableValues = new Dictionary<string, object>();

        #endregion

        #region features

        /// <summary>
        /// Type name code generator
        /// </summary>
        public static string CodeGeneratorServiceType
        {
            get
            {
                return "urn:schemas-galdevia-org:service:InternalControl:1";
            }
        }

        /// <summary>
        /// Type name specified by the server.
        /// </summary>
        public string ServiceType
        {
            get
            {
                return MyService.ServiceTypeIdentifier;
            }
        }

        /// <summary>
        /// Id specified by the server.
        /// </summary>
        public string ServiceId
        {
            get
            {
                return MyService.Id;
            }
        }

        /// <summary>
        /// Can be used to check if the service the object is connected to is of a specific type.
        /// </summary>
        /// <param name="serviceType">The type to check against. Is specified as an URN, e.g. urn:schemas-galdevia-org:service:InternalControl:1. It is recomended to query all versions, defined by standard, at the same time.</param>
        /// <returns>Returns true, when when the service represents the service type passed. Otherwise false.</returns>
        public bool IsServiceOfType(string serviceType)
        {
            // An empty type string cannot match any service.
            if (serviceType.Length < 1)
            {
                return false;
            }
            // The version suffix after the last colon is ignored. For example,
            // "urn:schemas-galdevia-org:service:InternalControl:1" becomes
            // "urn:schemas-galdevia-org:service:InternalControl", and that prefix is compared.
            int lastColon = serviceType.LastIndexOf(":");
            // A string with no colon has no version suffix to strip, so it is treated as not
            // matching.
            if (lastColon < 0)
            {
                return false;
            }
            string baseString = serviceType.Substring(0, lastColon);

            // This is a prefix match, so any version of the same base type returns true.
            return MyService.ServiceTypeIdentifier.StartsWith(baseString);
        }

        /// <summary>
        /// Triggers the service object to pull all state and action informations from the server.
        /// </summary>
        public void LoadService()
        {
            // This guards against use before a service is attached, and gives a clearer message
            // than the call on null would.
            if (MyService == null)
            {
                throw new NullReferenceException("You must first connect to a device!");
            }
            MyService.LoadService();
        }

        /// <summary>
        /// Returns a value indicating whether the service support has been loaded from the device.
        /// </summary>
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
        /// The major version of the service object.
        /// </summary>
        public int MajorVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The minor version of the service object.
        /// </summary>
        public int MinorVersion
        {
            get
            {
                return 1;
            }
        }

        #endregion

        /// <summary>
        /// Incapsulates the specific service interaction (not the event callbacks).
        /// </summary>
        /// <param name="service">The service the interaction is performed on.</param>
        public InternalControl(XDOP.Level2.IService service)
        {
            // Every variable that has a Changed event needs a key here. The add and remove
            // accessors index this dictionary directly, and an absent key would throw
            // KeyNotFoundException.
            SubscribedToServiceEvents.Add("RS232RX", false);
            SubscribedToServiceEvents.Add("HBSRX", false);
            SubscribedToServiceEvents.Add("ControlStatus", false);
            SubscribedToServiceEvents.Add("ActualPower", false);
            SubscribedToServiceEvents.Add("EnergyConsumption", false);
            SubscribedToServiceEvents.Add("MET", false);
            SubscribedToServiceEvents.Add("Time", false);
            SubscribedToServiceEvents.Add("Distance", false);
            SubscribedToServiceEvents.Add("Height", false);
            SubscribedToServiceEvents.Add("Weight", false);
            SubscribedToServiceEvents.Add("DisplayMeasuredSpeed", false);
            SubscribedToServiceEvents.Add("MotorBrakeCountDown", false);
            SubscribedToServiceEvents.Add("SpeedLog", false);
            SubscribedToServiceEvents.Add("Step", false);
            SubscribedToServiceEvents.Add("MeasuredSpeed1", false);
            SubscribedToServiceEvents.Add("ActualSpeed", false);
            SubscribedToServiceEvents.Add("TargetSpeed", false);
            SubscribedToServiceEvents.Add("FiError", false);
            SubscribedToServiceEvents.Add("ActualElevation", false);
            SubscribedToServiceEvents.Add("TargetElevation", false);
            SubscribedToServiceEvents.Add("RealElevation", false);
            SubscribedToServiceEvents.Add("ElevatorStatus", false);
            SubscribedToServiceEvents.Add("HeartRate", false);
            SubscribedToServiceEvents.Add("HeartRateBeat", false);
            SubscribedToServiceEvents.Add("HeartRateState", false);
            SubscribedToServiceEvents.Add("KeyState", false);
            SubscribedToServiceEvents.Add("QuickStop", false);
            SubscribedToServiceEvents.Add("EmergencyStop", false);
            SubscribedToServiceEvents.Add("ElevationReferenceState", false);
            SubscribedToServiceEvents.Add("SystemErrors", false);
            SubscribedToServiceEvents.Add("Shutdown", false);
            SubscribedToServiceEvents.Add("LogString", false);
            SubscribedToServiceEvents.Add("DisplayBrightness", false);
            SubscribedToServiceEvents.Add("PowerState", false);
            SubscribedToServiceEvents.Add("RRInterval", false);
            SubscribedToServiceEvents.Add("QuickStopFrozen", false);
            SubscribedToServiceEvents.Add("FiState", false);

            int maxMajorSupportedVersion = 1;
            // Major versions at or above this pass, so
            // "urn:schemas-galdevia-org:service:InternalControl:2" is accepted (2 >= 1) and only
            // versions below 1 are refused.
            if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:InternalControl"))
            {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            Int32 majorVersionService;
            // The part after the last colon must parse as an Int32. With "...:InternalControl:1",
            // the text is "1" and the major version is 1.
            if (!Int32.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out majorVersionService))
            {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            if (maxMajorSupportedVersion > majorVersionService)
            {
                throw new XDOP.Core.Exception.XDOPException("1062");
            }
            // MyService is assigned only after every check has passed, so a rejected service never
            // leaves a half-built object tied to it.
            MyService = service;
        }

        /// <summary>
        /// This method is used by XDOP to received updated variable values, or other notification.
        /// </summary>
        /// <param name="service">The service that is sending a notification.</param>
        /// <param name="varName">The variable name that is updated.</param>
        /// <param name="value">The value of the variable.</param>
        private void XDOPServiceCallback(XDOP.Level2.IService service, String varName, object value)
        {
            // Callbacks can arrive for other services sharing the same callback delegate. Only
            // those from the service this object wraps are cached or dispatched.
            if (!service.Equals(MyService))
            {
                return;
            }
            // The value is cached before any handler runs. A handler subscribed later can then
            // receive the latest pushed value from MyVariableValues without querying the service.
            lock (LockSubscribedToServiceEvents) //Make sure there is consistency with the received values from the server.
            {
                //These will be overwritten if specified by user.
                if (MyVariableValues.ContainsKey(varName))
                {
                    // This replaces any earlier entry, so the dictionary holds only the most
                    // recent value per variable name.
                    MyVariableValues.Remove(varName);
                }
                MyVariableValues.Add(varName, value);
            }


            // Handlers run outside the lock above. At most one branch fires per callback because
            // each one returns.
            if (varName.Equals("Weight") && EventStorageWeight != null)
            {
                EventStorageWeight((float)value);
                return;
            } 
            if (varName.Equals("Height") && EventStorageHeight != null)
            {
                EventStorageHeight((float)value);
                return;
            } 
            if (varName.Equals("RS232RX") && EventStorageRS232RX != null)
            {
                EventStorageRS232RX((byte[])value);
                return;
            } 
            if (varName.Equals("HBSRX") && EventStorageHBSRX != null)
            {
                EventStorageHBSRX((byte[])value);
                return;
            } 
            if (varName.Equals("Distance") && EventStorageDistance != null)
            {
                EventStorageDistance((float)value);
                return;
            } 
            if (varName.Equals("Time") && EventStorageTime != null)
            {
                EventStorageTime((int)value);
                return;
            } 
            if (varName.Equals("MET") && EventStorageMET != null)
            {
                EventStorageMET((float)value);
                return;
            } 
            if (varName.Equals("EnergyConsumption") && EventStorageEnergyConsumption != null)
            {
                EventStorageEnergyConsumption((float)value);
                return;
            } 
            if (varName.Equals("ActualPower") && EventStorageActualPower != null)
            {
                EventStorageActualPower((int)value);
                return;
            } 
            if (varName.Equals("ControlStatus") && EventStorageControlStatus != null)
            {
                EventStorageControlStatus((byte)value);
                return;
            } 
            if (varName.Equals("DisplayMeasuredSpeed") && EventStorageDisplayMeasuredSpeed != null)
            {
                EventStorageDisplayMeasuredSpeed((float)value);
                return;
            } 
            if (varName.Equals("MotorBrakeCountDown") && EventStorageMotorBrakeCountDown != null)
            {
                EventStorageMotorBrakeCountDown((uint)value);
                return;
            } 
            if (varName.Equals("SpeedLog") && EventStorageSpeedLog != null)
            {
                EventStorageSpeedLog((bool)value);
                return;
            } 
            if (varName.Equals("MeasuredSpeed1") && EventStorageMeasuredSpeed1 != null)
            {
                EventStorageMeasuredSpeed1((float)value);
                return;
            } 
            if (varName.Equals("Step") && EventStorageStep != null)
            {
                EventStorageStep((uint)value);
                return;
            } 
            if (varName.Equals("RealElevation") && EventStorageRealElevation != null)
            {
                EventStorageRealElevation((int)value);
                return;
            } 
            if (varName.Equals("RRInterval") && EventStorageRRInterval != null)
            {
                EventStorageRRInterval((uint)value);
                return;
            } 
            if (varName.Equals("LogString") && EventStorageLogString != null)
            {
                EventStorageLogString((string)value);
                return;
            } 
            if (varName.Equals("ActualSpeed") && EventStorageActualSpeed != null)
            {
                EventStorageActualSpeed((float)value);
                return;
            } 
            if (varName.Equals("TargetSpeed") && EventStorageTargetSpeed != null)
            {
                EventStorageTargetSpeed((float)value);
                return;
            } 
            if (varName.Equals("ActualElevation") && EventStorageActualElevation != null)
            {
                EventStorageActualElevation((float)value);
                return;
            } 
            // This branch is never reached with a live handler, because the identical
            // MeasuredSpeed1 check earlier already returns.
            if (varName.Equals("MeasuredSpeed1") && EventStorageMeasuredSpeed1 != null)
            {
                EventStorageMeasuredSpeed1((float)value);
                return;
            } 
            if (varName.Equals("TargetElevation") && EventStorageTargetElevation != null)
            {
                EventStorageTargetElevation((float)value);
                return;
            } 
            if (varName.Equals("ElevatorStatus") && EventStorageElevatorStatus != null)
            {
                EventStorageElevatorStatus((byte)value);
                return;
            } 
            if (varName.Equals("QuickStopFrozen") && EventStorageQuickStopFrozen != null)
            {
                EventStorageQuickStopFrozen((bool)value);
                return;
            } 
            if (varName.Equals("FiState") && EventStorageFiState != null)
            {
                EventStorageFiState((byte)value);
                return;
            } 
            if (varName.Equals("HeartRate") && EventStorageHeartRate != null)
            {
              // HeartRate may arrive boxed as either byte or uint. The runtime type is checked
              // because unboxing needs the exact type.
              if (value.GetType().Equals(typeof(byte)))
                {
                    EventStorageHeartRate((byte)value);
                    return;
                }
                EventStorageHeartRate((uint)value);
                return;
            } 
            if (varName.Equals("HeartRateBeat") && EventStorageHeartRateBeat != null)
            {
                EventStorageHeartRateBeat((uint)value);
                return;
            } 
            if (varName.Equals("FiError") && EventStorageFiError != null)
            {
                EventStorageFiError((short)value);
                return;
            } 
            if (varName.Equals("KeyState") && EventStorageKeyState != null)
            {
                EventStorageKeyState((uint)value);
                return;
            } 
            if (varName.Equals("QuickStop") && EventStorageQuickStop != null)
            {
                EventStorageQuickStop((byte)value);
                return;
            } 
            if (varName.Equals("EmergencyStop") && EventStorageEmergencyStop != null)
            {
                EventStorageEmergencyStop((bool)value);
                return;
            } 
            if (varName.Equals("Shutdown") && EventStorageShutdown != null)
            {
                EventStorageShutdown((bool)value);
                return;
            } 
            if (varName.Equals("ElevationReferenceState") && EventStorageElevationReferenceState != null)
            {
                EventStorageElevationReferenceState((byte)value);
                return;
            } 
            if (varName.Equals("SystemErrors") && EventStorageSystemErrors != null)
            {
                EventStorageSystemErrors((uint)value);
                return;
            } 
            if (varName.Equals("DisplayBrightness") && EventStorageDisplayBrightness != null)
            {
                EventStorageDisplayBrightness((byte)value);
                return;
            } 
            if (varName.Equals("PowerState") && EventStoragePowerState != null)
            {
                EventStoragePowerState((uint)value);
            }     
        }


        #region actions

        /// <summary>
        /// This method can be used to invoke the action SetElevationIncrements
        /// </summary>
        /// <param name="elevationIncrements"> Possible values are 1,2,5,10. Note that if a device uses another elevation increment, it gets rounded.</param>
        public void SetElevationIncrements(UInt32 elevationIncrements)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("elevationIncrements", elevationIncrements);
            MyService.InvokeAction("SetElevationIncrements", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action SetSpeed
        /// </summary>
        /// <param name="speed"> The speed request for the internal Speed controller according to the used speed curve. </param>
        /// <param name="acceleration"> The maximum acceleration (+) or deceleration (-) in m/s2. </param>
        public void SetSpeed(System.Single speed,System.Single acceleration)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("speed", speed);
            parameterList.Add("acceleration", acceleration);
            MyService.InvokeAction("SetSpeed", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action GetFiVersion
        /// </summary>
        /// <param name="version">FI Version encoded with major * 100 + minor * 10 + patch. </param>
        public void GetFiVersion(ref UInt16 version)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("GetFiVersion", parameterList, ref resultList);
            // This cast needs the result to be boxed as UInt16. The value encodes major * 100 +
            // minor * 10 + patch, so 1.2.3 arrives as 123.
            version = (UInt16)resultList["version"];    
        }

        /// <summary>
        /// This method can be used to invoke the action SetFiPassThrough
        /// </summary>
        /// <param name="activatePassThrough"> Enable pass-through mode.</param>
        public void SetFiPassThrough(bool activatePassThrough)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("activatePassThrough", activatePassThrough);
            MyService.InvokeAction("SetFiPassThrough", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action SendAndReceiveFiData
        /// </summary>
        /// <param name="FiDataIn"></param>
        /// <returns name="FiDataOut"></returns>
        public void SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("FiDataIn", FiDataIn);
            MyService.InvokeAction("SendAndReceiveFiData", parameterList, ref resultList);
            // Each out value must be present in the result list. A missing key throws with the
            // action and argument names instead of KeyNotFoundException.
            if (!resultList.ContainsKey("FiDataOut"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: SendAndReceiveFiData, Argument: FiDataOut");
            }
            FiDataOut = (byte[])resultList["FiDataOut"];
        }

        /// <summary>
        /// This method can be used to invoke the action GetSpeedLog
        /// </summary>
        /// <param name="logData">Array of Speed/Time tuples.</param>
        public void GetSpeedLog(ref byte[] logData)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("GetSpeedLog", parameterList, ref resultList);
            // The result key is "Log", not the parameter name logData.
            if (!resultList.ContainsKey("Log"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: GetSpeedLog, Argument: Log");
            }
            logData = (byte[])resultList["Log"];    
        }

        /// <summary>
        /// This method can be used to invoke the action GetLogString
        /// </summary>
        /// <param name="level"> 0 - Debug Log level.</param>
        /// <returns name="message"> Current log message.</returns>
        public void GetLogString(ref byte level,ref String message)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("GetLogString", parameterList, ref resultList);
            if (!resultList.ContainsKey("level"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: GetLogString, Argument: level");
            }
            level = (byte)resultList["level"];
            if (!resultList.ContainsKey("message"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: GetLogString, Argument: message");
            }
            message = (String)resultList["message"];
        }

        /// <summary>
        /// This method can be used to invoke the action SetElevation
        /// </summary>
        /// <param name="elevation">Elevation request for internal elevation controller according to the used elevation curve. </param>
        public void SetElevation(System.Single elevation)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("elevation", elevation);
            MyService.InvokeAction("SetElevation", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action ResetSystemErrors
        /// </summary>
        /// <param name="errorFlags"> Bitmask with error flags to reset </param>
        /// <returns name="resultFlags">Bitmask with flags of remaining set errors</returns>
        public void ResetSystemErrors(UInt32 errorFlags,ref UInt32 resultFlags)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            // Flags set in errorFlags are requested to be cleared. The returned bitmask shows
            // which errors still remain set afterwards.
            parameterList.Add("errorFlags", errorFlags);
            MyService.InvokeAction("ResetSystemErrors", parameterList, ref resultList);
            if (!resultList.ContainsKey("resultFlags"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: ResetSystemErrors, Argument: resultFlags");
            }
            resultFlags = (UInt32)resultList["resultFlags"];
        }

        /// <summary>
        /// This method can be used to invoke the action HoldSpeed
        /// </summary>
        public void HoldSpeed()
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("HoldSpeed", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action HoldElevation
        /// </summary>
        public void HoldElevation()
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("HoldElevation", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action Stop
        /// </summary>
        /// <param name="acceleration"> Deceleration rate </param>
        public void Stop(System.Single acceleration)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("acceleration", acceleration);
            MyService.InvokeAction("Stop", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action Beep
        /// </summary>
        public void Beep(byte length)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("length", length);
            MyService.InvokeAction("Beep", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action RequestShutdown
        /// </summary>
        /// <param name="restart"></param>
        public void RequestShutdown(bool restart)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("restart", restart);
            MyService.InvokeAction("RequestShutdown", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action StartSession
        /// </summary>
        public void StartSession()
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("StartSession", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action StopSession
        /// </summary>
        public void StopSession()
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("StopSession", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action ContinueSession
        /// </summary>
        /// <param name="timeLeft">Time left after session continuation</param>
        public void ContinueSession(ref UInt16 timeLeft)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("ContinueSession", parameterList, ref resultList);
            if (!resultList.ContainsKey("timeLeft"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: ContinueSession, Argument: timeLeft");
            }
            timeLeft = (UInt16)resultList["timeLeft"];
        }

        /// <summary>
        /// This method can be used to invoke the action WakeUp
        /// </summary>
        public void WakeUp()
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("WakeUp", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action GetOptionParameter
        /// </summary>
        /// <param name="parameterName"> Name of parameter to retrieve</param>
        /// <returns name="parameterValue"> Value of parameter</returns>
        public void GetOptionParameter(string parameterName,ref String parameterValue)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("parameterName", parameterName);
            MyService.InvokeAction("GetOptionParameter", parameterList, ref resultList);
            if (!resultList.ContainsKey("parameterValue"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: GetOptionParameter, Argument: parameterValue");
            }
            parameterValue = (String)resultList["parameterValue"];
        }

        /// <summary>
        /// This method can be used to invoke the action SetOptionParameter
        /// </summary>
        /// <param name="parameterName">Name of parameter to set. The Parameter shall started with Speedsensor_ or Elevationsensor_ or Heartratesensor_</param>
        /// <param name="parameterValue">Value of parameter</param>
        public void SetOptionParameter(string parameterName,String parameterValue)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("parameterName", parameterName);
            parameterList.Add("parameterValue", parameterValue);
            MyService.InvokeAction("SetOptionParameter", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action SetRS232Parameter
        /// </summary>
        /// <param name="baudrate"> Baud rate: 75 bis max 250,000 oder 400,000 baud</param>
        /// <param name="wordlength">Word length, typically 8 or 7 bit.</param>
        /// <param name="stopbits"> Number of stop bits: 1 or 2.</param>
        /// <param name="parity"> Parity: none, even, odd, mark, space.</param>
        public void SetRS232Parameter(UInt32 baudrate,byte wordlength,byte stopbits,string parity)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("baudrate", baudrate);
            // The service expects the key "wordlength_incl_parity", so the word length passed here
            // is read as including the parity bit.
            parameterList.Add("wordlength_incl_parity", wordlength);
            parameterList.Add("stopbits", stopbits);
            parameterList.Add("parity", parity);
            MyService.InvokeAction("SetRS232Parameter", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action SendRS232
        /// </summary>
        /// <param name="data"> Binary data to be sent.</param>
        public void SendRS232(byte[] data)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            // The outgoing data goes under the service's own argument name "RS232TX".
            parameterList.Add("RS232TX", data);
            MyService.InvokeAction("SendRS232", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action SendHBS
        /// </summary>
        /// <param name="data"> Binary data to be sent.</param>
        public void SendHBS(byte[] data)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            // The outgoing data goes under the service's own argument name "HBSTX".
            parameterList.Add("HBSTX", data);
            MyService.InvokeAction("SendHBS", parameterList, ref resultList);
        }


        /// <summary>
        /// This method can be used to invoke the action ElevationUp
        /// </summary>
        public void ElevationUp()
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("ElevationUp", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action ElevationDown
        /// </summary>
        public void ElevationDown()
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("ElevationDown", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action SetFeedBackLines
        /// </summary>
        /// <param name="line1High"> High state of output pin.</param>
        /// <param name="line2High"> High state of output pin.</param>
        public void SetFeedBackLines(bool line1High,bool line2High)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("Line1High", line1High);
            parameterList.Add("Line2High", line2High);
            MyService.InvokeAction("SetFeedBackLines", parameterList, ref resultList);
        }

        /// <summary>
        /// This method can be used to invoke the action StartElevationReference
        /// </summary>
        public void StartElevationReference()
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("StartElevationReference", parameterList, ref resultList);
        }

        #endregion

        #region network variables


        #region ActualSpeed

        /// <summary>
        /// Returns the value of the network variable ActualSpeed the service provides. It can be subscribed to with ActualSpeedChanged.
        /// </summary>
        public float ActualSpeed
        {
            get
            {
                return (float)MyService.QueryVariable("ActualSpeed");
            }
        }
        #endregion

        #region ControlStatus

        /// <summary>
        /// Returns the value of the network variable ControlStatus the service provides.
        /// </summary>
        public byte ControlStatus
        {
            get
            {
                return (byte)MyService.QueryVariable("ControlStatus");
            }
        }
        #endregion

        #region ActualPower

        /// <summary>
        /// Returns the value of the network variable ActualPower the service provides.
        /// </summary>
        public Int32 ActualPower
        {
            get
            {
                return (Int32)MyService.QueryVariable("ActualPower");
            }
            set
            {
                // Setters write straight to the service and leave MyVariableValues untouched, so a
                // cached value may stay older until the service pushes a new one.
                MyService.UpdateVariable("ActualPower", value);
            }
        }
        #endregion

        #region EnergyConsumption

        /// <summary>
        /// Returns the value of the network variable EnergyConsumption the service provides.
        /// </summary>
        public float EnergyConsumption
        {
            get
            {
                return (float)MyService.QueryVariable("EnergyConsumption");
            }
            set
            {
                MyService.UpdateVariable("EnergyConsumption", value);
            }
        }
        #endregion

        #region MET

        /// <summary>
        /// Returns the value of the network variable MET the service provides.
        /// </summary>
        public float MET
        {
            get
            {
                return (float)MyService.QueryVariable("MET");
            }
            set
            {
                MyService.UpdateVariable("MET", value);
            }
        }
        #endregion

        #region Time

        /// <summary>
        /// Returns the value of the network variable Time the service provides.
        /// </summary>
        public Int32 Time
        {
            get
            {
                return (Int32)MyService.QueryVariable("Time");
            }
            set
            {
                MyService.UpdateVariable("Time", value);
            }
        }
        #endregion

        #region Distance

        /// <summary>
        /// Returns the value of the network variable Distance the service provides.
        /// </summary>
        public float Distance
        {
            get
            {
                return (float)MyService.QueryVariable("Distance");
            }
            set
            {
                MyService.UpdateVariable("Distance", value);
            }
        }
        #endregion

        #region Height

        /// <summary>
        /// Returns the value of the network variable Height the service provides.
        /// </summary>
        public float Height
        {
            get
            {
                return (float)MyService.QueryVariable("Height");
            }
            set
            {
                MyService.UpdateVariable("Height", value);
            }
        }
        #endregion

        #region Weight

        /// <summary>
        /// Returns the value of the network variable Weight the service provides.
        /// </summary>
        public float Weight
        {
            get
            {
                return (float)MyService.QueryVariable("Weight");
            }
            set
            {
                MyService.UpdateVariable("Weight", value);
            }
        }
        #endregion

        #region MeasuredSpeed1

        /// <summary>
        /// Returns the value of the network variable MeasuredSpeed1 the service provides. It can be subscribed to with MeasuredSpeed1Changed.
        /// </summary>
        public float MeasuredSpeed1
        {
            get
            {
                return (float)MyService.QueryVariable("MeasuredSpeed1");
            }
        }
        /// <summary>
        /// Is called when the variable MeasuredSpeed1 changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlMeasuredSpeed1 MeasuredSpeed1Changed
        {
            add
            {
                // Lock order is the per-variable lock first, then LockSubscribedToServiceEvents,
                // in both add and remove. Keeping this same order everywhere avoids lock-order
                // deadlocks between accessors.
                lock (lockMeasuredSpeed1)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // The service callback is registered only once per variable. Later
                        // subscribers reuse it, as tracked by the flag set below.
                        if (!SubscribedToServiceEvents["MeasuredSpeed1"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "MeasuredSpeed1");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("MeasuredSpeed1")) 
                        {
                            // The initial value is passed straight to the new handler before it
                            // joins EventStorage. Existing subscribers therefore do not get a
                            // repeat, and the new one gets the value exactly once.
                            value((float)MyVariableValues["MeasuredSpeed1"]);
                        }
                        else
                        {
                            // With nothing cached, the property performs a blocking service query
                            // while both locks are held.
                            value(this.MeasuredSpeed1);
                        }               

                        SubscribedToServiceEvents["MeasuredSpeed1"] = true;
                    }
                    // The handler is added only after the initial value has been delivered. If
                    // that delivery throws, the handler is never stored, though the flag is
                    // already true.
                    EventStorageMeasuredSpeed1 += value;
                }
            }
            remove
            {
                lock (lockMeasuredSpeed1)
                {
                    // The handler is removed first, so the emptiness check below reflects the
                    // remaining subscribers.
                    EventStorageMeasuredSpeed1 -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["MeasuredSpeed1"])
                        {
                            // The service callback is unregistered only when the last handler is
                            // gone. The flag is reset so that the next add registers it again.
                            if ((EventStorageMeasuredSpeed1 == null) || (EventStorageMeasuredSpeed1.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "MeasuredSpeed1");
                                SubscribedToServiceEvents["MeasuredSpeed1"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockMeasuredSpeed1 = new object();
        #endregion

        #region ActualSpeed

        /// <summary>
        /// Is called when the variable ActualSpeed changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlActualSpeed ActualSpeedChanged
        {
            add
            {
                lock (lockActualSpeed)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["ActualSpeed"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "ActualSpeed");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("ActualSpeed")) 
                        {
                            value((float)MyVariableValues["ActualSpeed"]);
                        }
                        else
                        {
                            value(this.ActualSpeed);
                        }               

                        SubscribedToServiceEvents["ActualSpeed"] = true;
                    }
                    EventStorageActualSpeed += value;
                }
            }
            remove
            {
                lock (lockActualSpeed)
                {
                    EventStorageActualSpeed -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["ActualSpeed"])
                        {
                            if ((EventStorageActualSpeed == null) || (EventStorageActualSpeed.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "ActualSpeed");
                                SubscribedToServiceEvents["ActualSpeed"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockActualSpeed = new object();
        #endregion

        #region RealElevation

        /// <summary>
        /// Is called when the variable RealElevation changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlRealElevation RealElevationChanged
        {
            add
            {
                lock (lockRealElevation)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["RealElevation"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "RealElevation");
                        }

                        //If a value has already been pushed from the callback, pass it on.
                        if (MyVariableValues.ContainsKey("RealElevation")) 
                        {
                            // RealElevation gives an initial value only when one has already been
                            // pushed. With no cached value, the first notification comes from the
                            // service.
                            value((int)MyVariableValues["RealElevation"]);
                        }            

                        SubscribedToServiceEvents["RealElevation"] = true;
                    }
                    EventStorageRealElevation += value;
                }
            }
            remove
            {
                lock (lockRealElevation)
                {
                    EventStorageRealElevation -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["RealElevation"])
                        {
                            if ((EventStorageRealElevation == null) || (EventStorageRealElevation.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "RealElevation");
                                SubscribedToServiceEvents["RealElevation"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockRealElevation = new object();
        #endregion

        #region LogString

        /// <summary>
        /// Is called when the variable LogString changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlLogString LogStringChanged
        {
            add
            {
                lock (lockLogString)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["LogString"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "LogString");
                        }

                        //If a value has already been pushed from the callback, pass it on.
                        if (MyVariableValues.ContainsKey("LogString")) 
                        {
                            // LogString is never queried on subscribe. A new subscriber gets a
                            // value at once only if one has already been pushed.
                            value((string)MyVariableValues["LogString"]);
                        }            

                        SubscribedToServiceEvents["LogString"] = true;
                    }
                    EventStorageLogString += value;
                }
            }
            remove
            {
                lock (lockLogString)
                {
                    EventStorageLogString -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["LogString"])
                        {
                            if ((EventStorageLogString == null) || (EventStorageLogString.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "LogString");
                                SubscribedToServiceEvents["LogString"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockLogString = new object();
        #endregion

        #region PowerState

        /// <summary>
        /// Is called when the variable PowerState changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlPowerState PowerStateChanged
        {
            add
            {
                lock (lockPowerState)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["PowerState"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "PowerState");
                        }

                        //If already subscribed and a value has been pushed from the callback, pass it on.
                        else if (MyVariableValues.ContainsKey("PowerState")) 
                        {
                            value((System.UInt32)MyVariableValues["PowerState"]);
                        }            

                        SubscribedToServiceEvents["PowerState"] = true;
                    }
                    EventStoragePowerState += value;
                }
            }
            remove
            {
                lock (lockPowerState)
                {
                    EventStoragePowerState -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["PowerState"])
                        {
                            if ((EventStoragePowerState == null) || (EventStoragePowerState.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "PowerState");
                                SubscribedToServiceEvents["PowerState"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockPowerState = new object();
        #endregion

        #region RRInterval

        /// <summary>
        /// Is called when the variable RRInterval changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlRRInterval RRIntervalChanged
        {
            add
            {
                lock (lockRRInterval)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["RRInterval"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "RRInterval");
                        }

                        //If already subscribed and a value has been pushed from the callback, pass it on.
                        else if (MyVariableValues.ContainsKey("RRInterval")) 
                        {
                            value((System.UInt32)MyVariableValues["RRInterval"]);
                        }            

                        SubscribedToServiceEvents["RRInterval"] = true;
                    }
                    EventStorageRRInterval += value;
                }
            }
            remove
            {
                lock (lockRRInterval)
                {
                    EventStorageRRInterval -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["RRInterval"])
                        {
                            if ((EventStorageRRInterval == null) || (EventStorageRRInterval.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "RRInterval");
                                SubscribedToServiceEvents["RRInterval"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockRRInterval = new object();
        #endregion

        #region TargetSpeed

        /// <summary>
        /// Returns the value of the network variable TargetSpeed the service provides. It can be subscribed to with TargetSpeedChanged.
        /// </summary>
        public float TargetSpeed
        {
            get
            {
                return (float)MyService.QueryVariable("TargetSpeed");
            }
        }
        /// <summary>
        /// Is called when the variable TargetSpeed changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlTargetSpeed TargetSpeedChanged
        {
            add
            {
                lock (lockTargetSpeed)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["TargetSpeed"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "TargetSpeed");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("TargetSpeed")) 
                        {
                            value((float)MyVariableValues["TargetSpeed"]);
                        }
                        else
                        {
                            value(this.TargetSpeed);
                        }               

                        SubscribedToServiceEvents["TargetSpeed"] = true;
                    }
                    EventStorageTargetSpeed += value;
                }
            }
            remove
            {
                lock (lockTargetSpeed)
                {
                    EventStorageTargetSpeed -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["TargetSpeed"])
                        {
                            if ((EventStorageTargetSpeed == null) || (EventStorageTargetSpeed.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "TargetSpeed");
                                SubscribedToServiceEvents["TargetSpeed"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockTargetSpeed = new object();

        #endregion

        #region ActualElevation

        /// <summary>
        /// Returns the value of the network variable ActualElevation the service provides. It can be subscribed to with ActualElevationChanged.
        /// </summary>
        public float ActualElevation
        {
            get
            {
                return (float)MyService.QueryVariable("ActualElevation");
            }
        }
        #endregion

        #region DisplayMeasuredSpeed

        /// <summary>
        /// Returns the value of the network variable DisplayMeasuredSpeed the service provides. It can be subscribed to with DisplayMeasuredSpeedChanged.
        /// </summary>
        public float DisplayMeasuredSpeed
        {
            get
            {
                return (float)MyService.QueryVariable("DisplayMeasuredSpeed");
            }
        }
        #endregion

        #region RealElevation

        /// <summary>
        /// Returns the value of the network variable RealElevation the service provides. It can be subscribed to with RealElevationChanged.
        /// </summary>
        public uint RealElevation
        {
            get
            {
                // The service boxes RealElevation as int, as the callback reads it.
                return (uint)(int)MyService.QueryVariable("RealElevation");
            }
        }
        #endregion

        #region ActualElevation

        /// <summary>
        /// Is called when the variable ActualElevation changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlActualElevation ActualElevationChanged
        {
            add
            {
                lock (lockActualElevation)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["ActualElevation"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "ActualElevation");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("ActualElevation")) 
                        {
                            value((float)MyVariableValues["ActualElevation"]);
                        }
                        else
                        {
                            value(this.ActualElevation);
                        }               

                        SubscribedToServiceEvents["ActualElevation"] = true;
                    }
                    EventStorageActualElevation += value;
                }
            }
            remove
            {
                lock (lockActualElevation)
                {
                    EventStorageActualElevation -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["ActualElevation"])
                        {
                            if ((EventStorageActualElevation == null) || (EventStorageActualElevation.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "ActualElevation");
                                SubscribedToServiceEvents["ActualElevation"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockActualElevation = new object();
        #endregion

        #region TargetElevation

        /// <summary>
        /// Returns the value of the network variable TargetElevation the service provides. It can be subscribed to with TargetElevationChanged.
        /// </summary>
        public float TargetElevation
        {
            get
            {
                return (float)MyService.QueryVariable("TargetElevation");
            }
        }
        /// <summary>
        /// Is called when the variable TargetElevation changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlTargetElevation TargetElevationChanged
        {
            add
            {
                lock (lockTargetElevation)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["TargetElevation"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "TargetElevation");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("TargetElevation")) 
                        {
                            value((float)MyVariableValues["TargetElevation"]);
                        }
                        else
                        {
                            value(this.TargetElevation);
                        }               

                        SubscribedToServiceEvents["TargetElevation"] = true;
                    }
                    EventStorageTargetElevation += value;
                }
            }
            remove
            {
                lock (lockTargetElevation)
                {
                    EventStorageTargetElevation -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["TargetElevation"])
                        {
                            if ((EventStorageTargetElevation == null) || (EventStorageTargetElevation.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "TargetElevation");
                                SubscribedToServiceEvents["TargetElevation"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockTargetElevation = new object();

        #endregion

        #region ElevatorStatus

        /// <summary>
        /// Returns the value of the network variable ElevatorStatus the service provides. It can be subscribed to with ElevatorStatusChanged.
        /// </summary>
        public byte ElevatorStatus
        {
            get
            {
                return (byte)MyService.QueryVariable("ElevatorStatus");
            }
        }
        /// <summary>
        /// Is called when the variable ElevatorStatus changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlElevatorStatus ElevatorStatusChanged
        {
            add
            {
                lock (lockElevatorStatus)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["ElevatorStatus"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "ElevatorStatus");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("ElevatorStatus")) 
                        {
                            value((byte)MyVariableValues["ElevatorStatus"]);
                        }
                        else
                        {
                            value(this.ElevatorStatus);
                        }               

                        SubscribedToServiceEvents["ElevatorStatus"] = true;
                    }
                    EventStorageElevatorStatus += value;
                }
            }
            remove
            {
                lock (lockElevatorStatus)
                {
                    EventStorageElevatorStatus -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["ElevatorStatus"])
                        {
                            if ((EventStorageElevatorStatus == null) || (EventStorageElevatorStatus.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "ElevatorStatus");
                                SubscribedToServiceEvents["ElevatorStatus"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockElevatorStatus = new object();

        #endregion

        #region HeartRate

        /// <summary>
        /// Returns the value of the network variable HeartRate the service provides. It can be subscribed to with HeartRateChanged.
        /// </summary>
        public uint HeartRate
        {
            get
            {
                return (uint)MyService.QueryVariable("HeartRate");
            }
        }
        /// <summary>
        /// Is called when the variable HeartRate changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlHeartRate HeartRateChanged
        {
            add
            {
                lock (lockHeartRate)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["HeartRate"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "HeartRate");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("HeartRate")) 
                        {
                            // A cached HeartRate may be a byte or a uint, as in the callback, so it
                            // is converted rather than unboxed.
                            value(Convert.ToUInt32(MyVariableValues["HeartRate"]));
                        }
                        else
                        {
                            value(this.HeartRate);
                        }               

                        SubscribedToServiceEvents["HeartRate"] = true;
                    }
                    EventStorageHeartRate += value;
                }
            }
            remove
            {
                lock (lockHeartRate)
                {
                    EventStorageHeartRate -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["HeartRate"])
                        {
                            if ((EventStorageHeartRate == null) || (EventStorageHeartRate.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "HeartRate");
                                SubscribedToServiceEvents["HeartRate"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockHeartRate = new object();

        #endregion

        #region HeartRateBeat

        /// <summary>
        /// Returns the value of the network variable HeartRateBeat the service provides. It can be subscribed to with HeartRateBeatChanged.
        /// </summary>
        public ushort HeartRateBeat
        {
            get
            {
                // The service boxes HeartRateBeat as uint, as the subscribe path and the callback
                // dispatch unbox it.
                return (ushort)(uint)MyService.QueryVariable("HeartRateBeat");
            }
        }
        /// <summary>
        /// Is called when the variable HeartRateBeat changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlHeartRateBeat HeartRateBeatChanged
        {
            add
            {
                lock (lockHeartRateBeat)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["HeartRateBeat"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "HeartRateBeat");
                        }

                        //If already subscribed and a value has been pushed from the callback, pass it on.
                        else if (MyVariableValues.ContainsKey("HeartRateBeat")) 
                        {
                            value((System.UInt32)MyVariableValues["HeartRateBeat"]);
                        }            

                        SubscribedToServiceEvents["HeartRateBeat"] = true;
                    }
                    EventStorageHeartRateBeat += value;
                }
            }
            remove
            {
                lock (lockHeartRateBeat)
                {
                    EventStorageHeartRateBeat -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["HeartRateBeat"])
                        {
                            if ((EventStorageHeartRateBeat == null) || (EventStorageHeartRateBeat.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "HeartRateBeat");
                                SubscribedToServiceEvents["HeartRateBeat"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockHeartRateBeat = new object();

        #endregion

        #region QuickStop

        /// <summary>
        /// Returns the value of the network variable QuickStop the service provides. It can be subscribed to with QuickStopChanged.
        /// </summary>
        public byte QuickStop
        {
            get
            {
                return (byte)MyService.QueryVariable("QuickStop");
            }
        }
        /// <summary>
        /// Is called when the variable QuickStop changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlQuickStop QuickStopChanged
        {
            add
            {
                lock (lockQuickStop)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["QuickStop"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "QuickStop");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("QuickStop")) 
                        {
                            value((byte)MyVariableValues["QuickStop"]);
                        }
                        else
                        {
                            value(this.QuickStop);
                        }               

                        SubscribedToServiceEvents["QuickStop"] = true;
                    }
                    EventStorageQuickStop += value;
                }
            }
            remove
            {
                lock (lockQuickStop)
                {
                    EventStorageQuickStop -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["QuickStop"])
                        {
                            if ((EventStorageQuickStop == null) || (EventStorageQuickStop.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "QuickStop");
                                SubscribedToServiceEvents["QuickStop"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockQuickStop = new object();

        #endregion

        #region KeyState

        /// <summary>
        /// Is called when the variable KeyState changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlKeyState KeyStateChanged
        {
            add
            {
                lock (lockKeyState)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["KeyState"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "KeyState");
                        }

                        //If a value has already been pushed from the callback, pass it on.
                        if (MyVariableValues.ContainsKey("KeyState")) 
                        {
                            value((System.UInt32)MyVariableValues["KeyState"]);
                        }            

                        SubscribedToServiceEvents["KeyState"] = true;
                    }
                    EventStorageKeyState += value;
                }
            }
            remove
            {
                lock (lockKeyState)
                {
                    EventStorageKeyState -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["KeyState"])
                        {
                            if ((EventStorageKeyState == null) || (EventStorageKeyState.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "KeyState");
                                SubscribedToServiceEvents["KeyState"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockKeyState = new object();
        #endregion

        #region EmergencyStop

        /// <summary>
        /// Returns the value of the network variable EmergencyStop the service provides. It can be subscribed to with EmergencyStopChanged.
        /// </summary>
        public bool EmergencyStop
        {
            get
            {
                return (bool)MyService.QueryVariable("EmergencyStop");
            }
        }
        #endregion

        #region Shutdown

        /// <summary>
        /// Returns the value of the network variable Shutdown the service provides. It can be subscribed to with ShutdownChanged.
        /// </summary>
        public bool Shutdown
        {
            get
            {
                return (bool)MyService.QueryVariable("Shutdown");
            }
        }
        #endregion

        #region QuickStopFrozen

        /// <summary>
        /// Returns the value of the network variable QuickStopFrozen the service provides.
        /// </summary>
        public bool QuickStopFrozen
        {
            get
            {
                return (bool)MyService.QueryVariable("QuickStopFrozen");
            }
            set
            {
                MyService.UpdateVariable("QuickStopFrozen", value);
            }
        }
        /// <summary>
        /// Is called when the variable QuickStopFrozen changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlQuickStopFrozen QuickStopFrozenChanged
        {
            add
            {
                lock (lockQuickStopFrozen)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["QuickStopFrozen"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "QuickStopFrozen");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("QuickStopFrozen")) 
                        {
                            // QuickStopFrozen is both writable and subscribable. Writing it
                            // through the setter does not update MyVariableValues, which changes
                            // only when the service pushes.
                            value((bool)MyVariableValues["QuickStopFrozen"]);
                        }
                        else
                        {
                            value(this.QuickStopFrozen);
                        }               

                        SubscribedToServiceEvents["QuickStopFrozen"] = true;
                    }
                    EventStorageQuickStopFrozen += value;
                }
            }
            remove
            {
                lock (lockQuickStopFrozen)
                {
                    EventStorageQuickStopFrozen -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["QuickStopFrozen"])
                        {
                            if ((EventStorageQuickStopFrozen == null) || (EventStorageQuickStopFrozen.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "QuickStopFrozen");
                                SubscribedToServiceEvents["QuickStopFrozen"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockQuickStopFrozen = new object();

        #endregion

        #region FiState

        /// <summary>
        /// Returns the value of the network variable FiState the service provides. It can be subscribed to with FiStateChanged.
        /// </summary>
        public byte FiState
        {
            get
            {
                return (byte)MyService.QueryVariable("FiState");
            }
        }
        /// <summary>
        /// Is called when the variable FiState changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlFiState FiStateChanged
        {
            add
            {
                lock (lockFiState)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["FiState"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "FiState");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("FiState")) 
                        {
                            value((byte)MyVariableValues["FiState"]);
                        }
                        else
                        {
                            value(this.FiState);
                        }               

                        SubscribedToServiceEvents["FiState"] = true;
                    }
                    EventStorageFiState += value;
                }
            }
            remove
            {
                lock (lockFiState)
                {
                    EventStorageFiState -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["FiState"])
                        {
                            if ((EventStorageFiState == null) || (EventStorageFiState.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "FiState");
                                SubscribedToServiceEvents["FiState"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockFiState = new object();
        #endregion

        #region EmergencyStop

        /// <summary>
        /// Is called when the variable EmergencyStop changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlEmergencyStop EmergencyStopChanged
        {
            add
            {
                lock (lockEmergencyStop)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["EmergencyStop"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "EmergencyStop");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("EmergencyStop")) 
                        {
                            value((bool)MyVariableValues["EmergencyStop"]);
                        }
                        else
                        {
                            value(this.EmergencyStop);
                        }               

                        SubscribedToServiceEvents["EmergencyStop"] = true;
                    }
                    EventStorageEmergencyStop += value;
                }
            }
            remove
            {
                lock (lockEmergencyStop)
                {
                    EventStorageEmergencyStop -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["EmergencyStop"])
                        {
                            if ((EventStorageEmergencyStop == null) || (EventStorageEmergencyStop.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "EmergencyStop");
                                SubscribedToServiceEvents["EmergencyStop"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockEmergencyStop = new object();
        #endregion

        #region SpeedLog

        /// <summary>
        /// Returns the value of the network variable SpeedLog the service provides.
        /// </summary>
        public bool SpeedLog
        {
            get
            {
                return (bool)MyService.QueryVariable("SpeedLog");
            }
            set
            {
                MyService.UpdateVariable("SpeedLog", value);
            }
        }
        #endregion

        #region DisplayMeasuredSpeed

        /// <summary>
        /// Is called when the variable DisplayMeasuredSpeed changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlDisplayMeasuredSpeed DisplayMeasuredSpeedChanged
        {
            add
            {
                lock (lockDisplayMeasuredSpeed)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // DisplayMeasuredSpeed subscribers get no initial value. The first one
                        // arrives with the next pushed change.
                        if (!SubscribedToServiceEvents["DisplayMeasuredSpeed"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "DisplayMeasuredSpeed");
                        }

                        SubscribedToServiceEvents["DisplayMeasuredSpeed"] = true;
                    }
                    EventStorageDisplayMeasuredSpeed += value;
                }
            }
            remove
            {
                lock (lockDisplayMeasuredSpeed)
                {
                    EventStorageDisplayMeasuredSpeed -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["DisplayMeasuredSpeed"])
                        {
                            if ((EventStorageDisplayMeasuredSpeed == null) || (EventStorageDisplayMeasuredSpeed.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "DisplayMeasuredSpeed");
                                SubscribedToServiceEvents["DisplayMeasuredSpeed"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockDisplayMeasuredSpeed = new object();

        #endregion

        #region ControlStatus

        /// <summary>
        /// Is called when the variable ControlStatus changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlControlStatus ControlStatusChanged
        {
            add
            {
                lock (lockControlStatus)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // ControlStatus subscribers get no initial value, only later pushed
                        // changes.
                        if (!SubscribedToServiceEvents["ControlStatus"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "ControlStatus");
                        }

                        SubscribedToServiceEvents["ControlStatus"] = true;
                    }
                    EventStorageControlStatus += value;
                }
            }
            remove
            {
                lock (lockControlStatus)
                {
                    EventStorageControlStatus -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["ControlStatus"])
                        {
                            if ((EventStorageControlStatus == null) || (EventStorageControlStatus.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "ControlStatus");
                                SubscribedToServiceEvents["ControlStatus"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockControlStatus = new object();

        #endregion

        #region ActualPower

        /// <summary>
        /// Is called when the variable ActualPower changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlActualPower ActualPowerChanged
        {
            add
            {
                lock (lockActualPower)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // ActualPower subscribers get no initial value, only later pushed changes.
                        if (!SubscribedToServiceEvents["ActualPower"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "ActualPower");
                        }

                        SubscribedToServiceEvents["ActualPower"] = true;
                    }
                    EventStorageActualPower += value;
                }
            }
            remove
            {
                lock (lockActualPower)
                {
                    EventStorageActualPower -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["ActualPower"])
                        {
                            if ((EventStorageActualPower == null) || (EventStorageActualPower.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "ActualPower");
                                SubscribedToServiceEvents["ActualPower"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockActualPower = new object();

        #endregion

        #region EnergyConsumption

        /// <summary>
        /// Is called when the variable EnergyConsumption changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlEnergyConsumption EnergyConsumptionChanged
        {
            add
            {
                lock (lockEnergyConsumption)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // EnergyConsumption subscribers get no initial value, only later pushed
                        // changes.
                        if (!SubscribedToServiceEvents["EnergyConsumption"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "EnergyConsumption");
                        }

                        SubscribedToServiceEvents["EnergyConsumption"] = true;
                    }
                    EventStorageEnergyConsumption += value;
                }
            }
            remove
            {
                lock (lockEnergyConsumption)
                {
                    EventStorageEnergyConsumption -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["EnergyConsumption"])
                        {
                            if ((EventStorageEnergyConsumption == null) || (EventStorageEnergyConsumption.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "EnergyConsumption");
                                SubscribedToServiceEvents["EnergyConsumption"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockEnergyConsumption = new object();

        #endregion

        #region MET

        /// <summary>
        /// Is called when the variable MET changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlMET METChanged
        {
            add
            {
                lock (lockMET)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // MET subscribers get no initial value, only later pushed changes.
                        if (!SubscribedToServiceEvents["MET"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "MET");
                        }

                        SubscribedToServiceEvents["MET"] = true;
                    }
                    EventStorageMET += value;
                }
            }
            remove
            {
                lock (lockMET)
                {
                    EventStorageMET -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["MET"])
                        {
                            if ((EventStorageMET == null) || (EventStorageMET.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "MET");
                                SubscribedToServiceEvents["MET"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockMET = new object();

        #endregion

        #region Time

        /// <summary>
        /// Is called when the variable Time changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlTime TimeChanged
        {
            add
            {
                lock (lockTime)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // Time subscribers get no initial value, only later pushed changes.
                        if (!SubscribedToServiceEvents["Time"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "Time");
                        }

                        SubscribedToServiceEvents["Time"] = true;
                    }
                    EventStorageTime += value;
                }
            }
            remove
            {
                lock (lockTime)
                {
                    EventStorageTime -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["Time"])
                        {
                            if ((EventStorageTime == null) || (EventStorageTime.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "Time");
                                SubscribedToServiceEvents["Time"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockTime = new object();

        #endregion

        #region Distance

        /// <summary>
        /// Is called when the variable Distance changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlDistance DistanceChanged
        {
            add
            {
                lock (lockDistance)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // Distance subscribers get no initial value, only later pushed changes.
                        if (!SubscribedToServiceEvents["Distance"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "Distance");
                        }

                        SubscribedToServiceEvents["Distance"] = true;
                    }
                    EventStorageDistance += value;
                }
            }
            remove
            {
                lock (lockDistance)
                {
                    EventStorageDistance -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["Distance"])
                        {
                            if ((EventStorageDistance == null) || (EventStorageDistance.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "Distance");
                                SubscribedToServiceEvents["Distance"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockDistance = new object();

        #endregion

        #region RS232RX

        /// <summary>
        /// Is called when the variable RS232RX changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlRS232RX RS232RXChanged
        {
            add
            {
                lock (lockRS232RX)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // Received RS232 bytes are only pushed, with no initial value. Subscribers
                        // see only data that arrives after subscribing.
                        if (!SubscribedToServiceEvents["RS232RX"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "RS232RX");
                        }

                        SubscribedToServiceEvents["RS232RX"] = true;
                    }
                    EventStorageRS232RX += value;
                }
            }
            remove
            {
                lock (lockRS232RX)
                {
                    EventStorageRS232RX -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["RS232RX"])
                        {
                            if ((EventStorageRS232RX == null) || (EventStorageRS232RX.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "RS232RX");
                                SubscribedToServiceEvents["RS232RX"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockRS232RX = new object();
        #endregion

        #region HBSRX

        /// <summary>
        /// Is called when the variable HBSRX changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlHBSRX HBSRXChanged
        {
            add
            {
                lock (lockHBSRX)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // Received HBS bytes are only pushed, with no initial value. Subscribers
                        // see only data that arrives after subscribing.
                        if (!SubscribedToServiceEvents["HBSRX"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "HBSRX");
                        }

                        SubscribedToServiceEvents["HBSRX"] = true;
                    }
                    EventStorageHBSRX += value;
                }
            }
            remove
            {
                lock (lockHBSRX)
                {
                    EventStorageHBSRX -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["HBSRX"])
                        {
                            if ((EventStorageHBSRX == null) || (EventStorageHBSRX.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "HBSRX");
                                SubscribedToServiceEvents["HBSRX"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockHBSRX = new object();
        #endregion

        #region Height

        /// <summary>
        /// Is called when the variable Height changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlHeight HeightChanged
        {
            add
            {
                lock (lockHeight)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // Height subscribers get no initial value, only later pushed changes.
                        if (!SubscribedToServiceEvents["Height"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "Height");
                        }

                        SubscribedToServiceEvents["Height"] = true;
                    }
                    EventStorageHeight += value;
                }
            }
            remove
            {
                lock (lockHeight)
                {
                    EventStorageHeight -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["Height"])
                        {
                            if ((EventStorageHeight == null) || (EventStorageHeight.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "Height");
                                SubscribedToServiceEvents["Height"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockHeight = new object();

        #endregion

        #region Weight

        /// <summary>
        /// Is called when the variable Weight changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlWeight WeightChanged
        {
            add
            {
                lock (lockWeight)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // Weight subscribers get no initial value, only later pushed changes.
                        if (!SubscribedToServiceEvents["Weight"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "Weight");
                        }

                        SubscribedToServiceEvents["Weight"] = true;
                    }
                    EventStorageWeight += value;
                }
            }
            remove
            {
                lock (lockWeight)
                {
                    EventStorageWeight -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["Weight"])
                        {
                            if ((EventStorageWeight == null) || (EventStorageWeight.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "Weight");
                                SubscribedToServiceEvents["Weight"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockWeight = new object();
        #endregion

        #region MotorBrakeCountDown

        /// <summary>
        /// Is called when the variable MotorBrakeCountDown changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlMotorBrakeCountDown MotorBrakeCountDownChanged
        {
            add
            {
                lock (lockMotorBrakeCountDown)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        // MotorBrakeCountDown subscribers get no initial value, only later pushed
                        // changes.
                        if (!SubscribedToServiceEvents["MotorBrakeCountDown"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "MotorBrakeCountDown");
                        }

                        SubscribedToServiceEvents["MotorBrakeCountDown"] = true;
                    }
                    EventStorageMotorBrakeCountDown += value;
                }
            }
            remove
            {
                lock (lockMotorBrakeCountDown)
                {
                    EventStorageMotorBrakeCountDown -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["MotorBrakeCountDown"])
                        {
                            if ((EventStorageMotorBrakeCountDown == null) || (EventStorageMotorBrakeCountDown.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "MotorBrakeCountDown");
                                SubscribedToServiceEvents["MotorBrakeCountDown"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockMotorBrakeCountDown = new object();

        #endregion

        #region SpeedLog

        /// <summary>
        /// Is called when the variable SpeedLog changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlSpeedLog SpeedLogChanged
        {
            add
            {
                lock (lockSpeedLog)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["SpeedLog"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "SpeedLog");
                        }

                        //If a value has already been pushed from the callback, pass it on.
                        if (MyVariableValues.ContainsKey("SpeedLog")) 
                        {
                            value((bool)MyVariableValues["SpeedLog"]);
                        }            

                        SubscribedToServiceEvents["SpeedLog"] = true;
                    }
                    EventStorageSpeedLog += value;
                }
            }
            remove
            {
                lock (lockSpeedLog)
                {
                    EventStorageSpeedLog -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["SpeedLog"])
                        {
                            if ((EventStorageSpeedLog == null) || (EventStorageSpeedLog.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "SpeedLog");
                                SubscribedToServiceEvents["SpeedLog"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockSpeedLog = new object();
        #endregion

        #region Step

        /// <summary>
        /// Is called when the variable Step changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlStep StepChanged
        {
            add
            {
                lock (lockStep)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["Step"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "Step");
                        }

                        //If a value has already been pushed from the callback, pass it on.
                        if (MyVariableValues.ContainsKey("Step")) 
                        {
                            value((System.UInt32)MyVariableValues["Step"]);
                        }            

                        SubscribedToServiceEvents["Step"] = true;
                    }
                    EventStorageStep += value;
                }
            }
            remove
            {
                lock (lockStep)
                {
                    EventStorageStep -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["Step"])
                        {
                            if ((EventStorageStep == null) || (EventStorageStep.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "Step");
                                SubscribedToServiceEvents["Step"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockStep = new object();
        #endregion

        #region Shutdown

        /// <summary>
        /// Is called when the variable Shutdown changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlEmergencyOff ShutdownChanged
        {
            // Shutdown is stored in EventStorageShutdown under the delegate type
            // OnChangeInternalControlEmergencyOff, and the callback dispatches it as bool.
            add
            {
                lock (lockShutdown)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["Shutdown"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "Shutdown");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("Shutdown")) 
                        {
                            value((bool)MyVariableValues["Shutdown"]);
                        }
                        else
                        {
                            value(this.Shutdown);
                        }               

                        SubscribedToServiceEvents["Shutdown"] = true;
                    }
                    EventStorageShutdown += value;
                }
            }
            remove
            {
                lock (lockShutdown)
                {
                    EventStorageShutdown -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["Shutdown"])
                        {
                            if ((EventStorageShutdown == null) || (EventStorageShutdown.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "Shutdown");
                                SubscribedToServiceEvents["Shutdown"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockShutdown = new object();

        #endregion

        #region DisplayBrightness

        /// <summary>
        /// Returns the value of the network variable DisplayBrightness the service provides.
        /// </summary>
        public byte DisplayBrightness
        {
            get
            {
                return (byte)MyService.QueryVariable("DisplayBrightness");
            }
            set
            {
                MyService.UpdateVariable("DisplayBrightness", value);
            }
        }
        /// <summary>
        /// Is called when the variable DisplayBrightness changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlDisplayBrightness DisplayBrightnessChanged
        {
            add
            {
                lock (lockDisplayBrightness)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["DisplayBrightness"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "DisplayBrightness");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("DisplayBrightness")) 
                        {
                            value((System.Byte)MyVariableValues["DisplayBrightness"]);
                        }
                        else
                        {
                            value(this.DisplayBrightness);
                        }               

                        SubscribedToServiceEvents["DisplayBrightness"] = true;
                    }
                    EventStorageDisplayBrightness += value;
                }
            }
            remove
            {
                lock (lockDisplayBrightness)
                {
                    EventStorageDisplayBrightness -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["DisplayBrightness"])
                        {
                            if ((EventStorageDisplayBrightness == null) || (EventStorageDisplayBrightness.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "DisplayBrightness");
                                SubscribedToServiceEvents["DisplayBrightness"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockDisplayBrightness = new object();

        #endregion

        #region ElevationReferenceState

        /// <summary>
        /// Returns the value of the network variable ElevationReferenceState the service provides. It can be subscribed to with ElevationReferenceStateChanged.
        /// </summary>
        public byte ElevationReferenceState
        {
            get
            {
                return (byte)MyService.QueryVariable("ElevationReferenceState");
            }
        }
        /// <summary>
        /// Is called when the variable ElevationReferenceState changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlElevationReferenceState ElevationReferenceStateChanged
        {
            add
            {
                lock (lockElevationReferenceState)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["ElevationReferenceState"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "ElevationReferenceState");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("ElevationReferenceState")) 
                        {
                            value((byte)MyVariableValues["ElevationReferenceState"]);
                        }
                        else
                        {
                            value(this.ElevationReferenceState);
                        }               

                        SubscribedToServiceEvents["ElevationReferenceState"] = true;
                    }
                    EventStorageElevationReferenceState += value;
                }
            }
            remove
            {
                lock (lockElevationReferenceState)
                {
                    EventStorageElevationReferenceState -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["ElevationReferenceState"])
                        {
                            if ((EventStorageElevationReferenceState == null) || (EventStorageElevationReferenceState.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "ElevationReferenceState");
                                SubscribedToServiceEvents["ElevationReferenceState"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockElevationReferenceState = new object();

        #endregion

        #region AbortElevationReference

        /// <summary>
        /// This method can be used to invoke the action AbortElevationReference
        /// </summary>
        public void AbortElevationReference()
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("AbortElevationReference", parameterList, ref resultList);
        
        }
        #endregion

        #region SetSystemDateTime

        /// <summary>
        /// This method can be used to invoke the action SetSystemDateTime
        /// </summary>
        /// <param name="year">The year minus 2000</param>
        /// <param name="month">The month in binary format 1 - 12</param>
        /// <param name="day">The day in binary format 1 - 31</param>
        /// <param name="hour">The hour in binary format 0 - 23</param>
        /// <param name="minute">The minute in binary format 0 - 59</param>
        /// <param name="second">The seconds in binary format 0 - 59</param>
        public void SetSystemDateTime(byte year,byte month,byte day,byte hour,byte minute,byte second)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            // The year is sent as an offset from 2000, so 2025 is passed as 25. Each field is a
            // plain binary byte within the range given above.
            parameterList.Add("year", year);
            parameterList.Add("month", month);
            parameterList.Add("day", day);
            parameterList.Add("hour", hour);
            parameterList.Add("minute", minute);
            parameterList.Add("second", second);
            MyService.InvokeAction("SetSystemDateTime", parameterList, ref resultList);
        }
        #endregion

        #region GetTotalUpTime

        /// <summary>
        /// This method can be used to invoke the action GetTotalUpTime
        /// </summary>
        /// <param name="totalUpTime">Total uptime of the device in minutes.</param>
        public void GetTotalUpTime(ref UInt32 totalUpTime)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("GetTotalUpTime", parameterList, ref resultList);
            if (!resultList.ContainsKey("totalUpTime"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: GetTotalUpTime, Argument: totalUpTime");
            }
            totalUpTime = (UInt32)resultList["totalUpTime"];
        }
        #endregion

        #region GetTotalElevationTime

        /// <summary>
        /// This method can be used to invoke the action GetTotalElevationTime
        /// </summary>
        /// <param name="totalElevationTime">Total time of elevating for this device in minutes.</param>
        public void GetTotalElevationTime(ref UInt32 totalElevationTime)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("GetTotalElevationTime", parameterList, ref resultList);
            if (!resultList.ContainsKey("totalElevationTime"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: GetTotalElevationTime, Argument: totalElevationTime");
            }
            totalElevationTime = (UInt32)resultList["totalElevationTime"];
        }
        #endregion

        #region GetTotalRunTime

        /// <summary>
        /// This method can be used to invoke the action GetTotalRunTime
        /// </summary>
        /// <param name="totalRuntime">Total time of running for this device in minutes.</param>
        public void GetTotalRunTime(ref UInt32 totalRuntime)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("GetTotalRunTime", parameterList, ref resultList);
            // The result key is "totalRunTime", with a capital T, while the out parameter is named
            // totalRuntime.
            if (!resultList.ContainsKey("totalRunTime"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: GetTotalRunTime, Argument: totalRunTime");
            }
            totalRuntime = (UInt32)resultList["totalRunTime"];
        }
        #endregion

        #region GetTotalDistance

        /// <summary>
        /// This method can be used to invoke the action GetTotalDistance
        /// </summary>
        /// <param name="totalDistance">Total meters of running for this device.</param>
        public void GetTotalDistance(ref UInt32 totalDistance)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            MyService.InvokeAction("GetTotalDistance", parameterList, ref resultList);
            if (!resultList.ContainsKey("totalDistance"))
            {
                throw new System.Exception("An out argument couldn't be mapped, action was: GetTotalDistance, Argument: totalDistance");
            }
            totalDistance = (UInt32)resultList["totalDistance"];
        }
        #endregion

        #region SetTotalUpTime

        /// <summary>
        /// This method can be used to invoke the action SetTotalUpTime
        /// </summary>
        /// <param name="totalUpTime">Total uptime of the device in minutes.</param>
        public void SetTotalUpTime(UInt32 totalUpTime)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("totalUpTime", totalUpTime);
            MyService.InvokeAction("SetTotalUpTime", parameterList, ref resultList);
        }
        #endregion

        #region SetTotalElevationTime

        /// <summary>
        /// This method can be used to invoke the action SetTotalElevationTime
        /// </summary>
        /// <param name="totalElevatorTime">Total time of elevating for this device in minutes.</param>
        public void SetTotalElevationTime(UInt32 totalElevatorTime)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            // The service argument is named "totalElevatorTime", not totalElevationTime.
            parameterList.Add("totalElevatorTime", totalElevatorTime);
            MyService.InvokeAction("SetTotalElevationTime", parameterList, ref resultList);
        }
        #endregion

        #region SetTotalRunTime

        /// <summary>
        /// This method can be used to invoke the action SetTotalRunTime
        /// </summary>
        /// <param name="totalRunTime">Total time of running for this device in minutes.</param>
        public void SetTotalRunTime(UInt32 totalRunTime)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("totalRunTime", totalRunTime);
            MyService.InvokeAction("SetTotalRunTime", parameterList, ref resultList);
        }
        #endregion

        #region SetTotalDistance

        /// <summary>
        /// This method can be used to invoke the action SetTotalDistance
        /// </summary>
        /// <param name="totalDistance">Total meters of running for this device.</param>
        public void SetTotalDistance(UInt32 totalDistance)
        {
            Dictionary<String, object> parameterList = new Dictionary<string, object>();
            Dictionary<String, object> resultList = new Dictionary<string, object>();
            parameterList.Add("totalDistance", totalDistance);
            MyService.InvokeAction("SetTotalDistance", parameterList, ref resultList);
        }
        #endregion

        #region SystemErrors

        /// <summary>
        /// Returns the value of the network variable SystemErrors the service provides. It can be subscribed to with SystemErrorsChanged.
        /// </summary>
        public uint SystemErrors
        {
            get
            {
                return (uint)MyService.QueryVariable("SystemErrors");
            }
        }
        /// <summary>
        /// Is called when the variable SystemErrors changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlSystemErrors SystemErrorsChanged
        {
            add
            {
                lock (lockSystemErrors)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["SystemErrors"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "SystemErrors");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("SystemErrors")) 
                        {
                            // SystemErrors is a bitmask, so a subscriber receives the whole
                            // current mask at once, either cached or queried.
                            value((uint)MyVariableValues["SystemErrors"]);
                        }
                        else
                        {
                            value(this.SystemErrors);
                        }               

                        SubscribedToServiceEvents["SystemErrors"] = true;
                    }
                    EventStorageSystemErrors += value;
                }
            }
            remove
            {
                lock (lockSystemErrors)
                {
                    EventStorageSystemErrors -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["SystemErrors"])
                        {
                            if ((EventStorageSystemErrors == null) || (EventStorageSystemErrors.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "SystemErrors");
                                SubscribedToServiceEvents["SystemErrors"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockSystemErrors = new object();

        #endregion

        #region FiError

        /// <summary>
        /// Returns the value of the network variable FiError the service provides. It can be subscribed to with FiErrorChanged.
        /// </summary>
        public short FiError
        {
            get
            {
                return (short)MyService.QueryVariable("FiError");
            }
        }
        /// <summary>
        /// Is called when the variable FiError changes. You must first set the property to subscribe to the changed event to work.
        /// </summary>
        public event OnChangeInternalControlFiError FiErrorChanged
        {
            add
            {
                lock (lockFiError)
                {
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (!SubscribedToServiceEvents["FiError"])
                        {
                            MyService.AddEventCallback(XDOPServiceCallback, "FiError");
                        }

                        //If a value has arleady been pushed from the callback, take this one (the newer one). Otherwise query it. (Query could be expensive, so check if possible to reduce traffic)
                        if (MyVariableValues.ContainsKey("FiError")) 
                        {
                            // FiError is signed, so the pushed and queried values must both be
                            // boxed as short for these casts to succeed.
                            value((short)MyVariableValues["FiError"]);
                        }
                        else
                        {
                            value(this.FiError);
                        }               

                        SubscribedToServiceEvents["FiError"] = true;
                    }
                    EventStorageFiError += value;
                }
            }
            remove
            {
                lock (lockFiError)
                {
                    EventStorageFiError -= value;
                    lock (LockSubscribedToServiceEvents)
                    {
                        if (SubscribedToServiceEvents["FiError"])
                        {
                            if ((EventStorageFiError == null) || (EventStorageFiError.GetInvocationList().Length == 0))
                            {
                                MyService.RemoveEventCallback(XDOPServiceCallback, "FiError");
                                SubscribedToServiceEvents["FiError"] = false;
                            }
                        }
                    }
                }
            }
        }
        private object lockFiError = new object();
        #endregion




        #endregion
    }
}
