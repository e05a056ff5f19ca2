/*
 * Gives typed access to a Level2 service whose identifier names CyclingPowerCentral, translating
 * in both directions between C# calls and the name-keyed dictionaries the service uses.
 * Construction checks the identifier and major version, stores the service and registers one
 * dispatcher method. Events enter that dispatcher, which picks a delegate by callback name and
 * unboxes its arguments. Requests leave through action methods that pack parameters under fixed
 * keys and call InvokeAction. Only readFeature and readSensorLocation take a value from the reply;
 * the other actions send and return nothing.
 */
namespace XDOP.schemas_galdevia_org.service{
	using System;
	
	/// <summary>
	/// Holds one service reference and six handler slots. The reference is assigned only in the
	/// constructor, so every forwarding member acts on the same service.
	/// </summary>
	public class CyclingPowerCentral : ISCyclingPowerCentral, CodeGenerator.IServiceObjectBLE {
		private XDOP.Level2.IService MyService;
		private connectEventCallbackDelegate MyconnectEventCallback;
		private disconnectEventCallbackDelegate MydisconnectEventCallback;
		/// <summary>
		/// The handlers cover ConnectEvent, DisconnectEvent, MeasurementEvent, VectorEvent,
		/// ControlPointEvent and FeatureEvent. Each is null until its property is assigned.
		/// </summary>
		private measurementEventCallbackDelegate MymeasurementEventCallback;
		private vectorEventCallbackDelegate MyvectorEventCallback;
		private controlPointEventCallbackDelegate MycontrolPointEventCallback;
		private featureEventCallbackDelegate MyfeatureEventCallback;
		
		#region IServiceObjectBLE Members
		
		public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:CyclingPowerCentral:1"; } }
		
		public string ServiceType { get { return MyService.ServiceTypeIdentifier; } }
		
		public string ServiceId { get { return MyService.Id; } }
		
		/// <summary>
		/// Drops everything from the last colon on, then tests whether the wrapped identifier
		/// starts with the rest. With "urn:schemas-galdevia-org:service:CyclingPowerCentral:5" the
		/// prefix is "urn:schemas-galdevia-org:service:CyclingPowerCentral", so a version-1 service
		/// matches and the version never affects the result. An empty input or one lacking ':'
		/// gives false before MyService is touched.
		/// </summary>
		public bool IsServiceOfType(string serviceType) {
			if (serviceType.Length<1)
				return false;
			int lastIndex = serviceType.LastIndexOf(":");
			if (lastIndex<0)
				return false;
			string serviceWithoutVersion = serviceType.Substring(0, lastIndex);
			return MyService.ServiceTypeIdentifier.StartsWith(serviceWithoutVersion);
		}
		
		public void LoadService()
		{
			if (MyService==null) 
				throw new NullReferenceException("You must first connect to a device!");
			MyService.LoadService();
		}
		
		public bool ServiceLoaded { 
			get { 
				if (MyService==null) 
					throw new NullReferenceException("You must first connect to a device!");
				return MyService.ServiceLoaded; 
			} 
		}
		
		/// <summary>
		/// Fixed at 1.1 for this wrapper, unrelated to the major version the constructor parses
		/// from the service identifier.
		/// </summary>
		public int MajorVersion { get { return 1; } }
		public int MinorVersion { get { return 1; } }
		
		/// <summary>
		/// Assign handlers before the service can raise events. The dispatcher reads these
		/// properties at the moment of each event, and a null one makes it throw.
		/// </summary>
		public connectEventCallbackDelegate connectEventCallback {
			get { return MyconnectEventCallback; } 
			set { MyconnectEventCallback = value; }
		}
		public disconnectEventCallbackDelegate disconnectEventCallback {
			get { return MydisconnectEventCallback; } 
			set { MydisconnectEventCallback = value; }
		}
		public measurementEventCallbackDelegate measurementEventCallback {
			get { return MymeasurementEventCallback; } 
			set { MymeasurementEventCallback = value; }
		}
		public vectorEventCallbackDelegate vectorEventCallback {
			get { return MyvectorEventCallback; } 
			set { MyvectorEventCallback = value; }
		}
		public controlPointEventCallbackDelegate controlPointEventCallback {
			get { return MycontrolPointEventCallback; } 
			set { MycontrolPointEventCallback = value; }
		}
		public featureEventCallbackDelegate featureEventCallback {
			get { return MyfeatureEventCallback; } 
			set { MyfeatureEventCallback = value; }
		}
		
		private void AddServiceCallbackMethod() {
			MyService.SetCallbackMethod(new XDOP.Level2.ICallbackMethod(MyXDOPServiceCallbackMethod));
		}

		/// <summary>
		/// Matches callbackName exactly against six names in the order written and returns after
		/// the first match; argumentsOut is created empty and never filled. ConnectEvent needs Err,
		/// Address and Id boxed as byte, string and uint, and DisconnectEvent needs uint Id and
		/// Reason. The other four need uint Id and byte[] Data. A wrongly boxed type throws
		/// InvalidCastException and a missing key KeyNotFoundException, both before the delegate
		/// runs.
		/// </summary>
		private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, System.Collections.Generic.Dictionary<string, object> argumentsIn, out System.Collections.Generic.Dictionary<string, object> argumentsOut) {
			argumentsOut = new System.Collections.Generic.Dictionary<string, object>();
			if (callbackName.Equals("ConnectEvent")) {
				if (connectEventCallback!=null) {
					connectEventCallback((byte)argumentsIn["Err"], (string)argumentsIn["Address"], (uint)argumentsIn["Id"]);
				} else {
					// A recognised event without a handler raises NoCallbackRegisteredException,
					// whereas an unrecognised callbackName reaches the general Exception at the
					// end.
					throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
				}
				return;
			}
			if (callbackName.Equals("DisconnectEvent")) {
				if (disconnectEventCallback!=null) {
					disconnectEventCallback((uint)argumentsIn["Id"], (uint)argumentsIn["Reason"]);
				} else {
					throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
				}
				return;
			}
			if (callbackName.Equals("MeasurementEvent")) {
				if (measurementEventCallback!=null) {
					measurementEventCallback((uint)argumentsIn["Id"], (byte[])argumentsIn["Data"]);
				} else {
					throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
				}
				return;
			}
			if (callbackName.Equals("VectorEvent")) {
				if (vectorEventCallback!=null) {
					vectorEventCallback((uint)argumentsIn["Id"], (byte[])argumentsIn["Data"]);
				} else {
					throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
				}
				return;
			}
			if (callbackName.Equals("ControlPointEvent")) {
				if (controlPointEventCallback!=null) {
					controlPointEventCallback((uint)argumentsIn["Id"], (byte[])argumentsIn["Data"]);
				} else {
					throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
				}
				return;
			}
			if (callbackName.Equals("FeatureEvent")) {
				if (featureEventCallback!=null) {
					featureEventCallback((uint)argumentsIn["Id"], (byte[])argumentsIn["Data"]);
				} else {
					throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
				}
				return;
			}
			throw new Exception("Callback not found!");
		}
		#endregion
		
		System.Collections.Generic.Dictionary<string,bool> SubscribedToServiceEvents = new System.Collections.Generic.Dictionary<string, bool>();
		object LockSubscribedToServiceEvents = new object();
		/// <summary>
		/// Keyed by variable name. XDOPServiceCallback overwrites entries, so this store holds at
		/// most one value per name.
		/// </summary>
		System.Collections.Generic.Dictionary<string,object> MyVariableValues = new System.Collections.Generic.Dictionary<string, object>();

		/// <summary>
		/// Throws XDOPException "1062" in three cases: if the part before the last colon is not
		/// exactly the CyclingPowerCentral urn, if the part after it is not an int, or if that int
		/// is below 1. "...CyclingPowerCentral:2" gives majorVersion 2 and is accepted; a trailing
		/// ":beta" fails TryParse. The dispatcher is registered only after MyService is assigned,
		/// because AddServiceCallbackMethod dereferences it.
		/// </summary>
		public CyclingPowerCentral(XDOP.Level2.IService service) {
			int minMajorVersion = 1;
			if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:CyclingPowerCentral"))  {
				throw new XDOP.Core.Exception.XDOPException("1062");
			}
			int majorVersion;
			if(!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":") + 1), out majorVersion))  {
				throw new XDOP.Core.Exception.XDOPException("1062");
			}
			if(minMajorVersion > majorVersion) {
				throw new XDOP.Core.Exception.XDOPException("1062");
			}
			MyService = service;
			AddServiceCallbackMethod();
		}

		/// <summary>
		/// Uses Equals, so an update for another service is ignored. For the wrapped service,
		/// removing and then adding lets the newest value replace an older one instead of Add
		/// throwing on the duplicate key.
		/// </summary>
		private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, object value) {
			if (!service.Equals(MyService))
				return;
			if (MyVariableValues.ContainsKey(varName)) {
				MyVariableValues.Remove(varName);
			}
			MyVariableValues.Add(varName, value);
		}

		public void enableMeasurementNotify(uint Id, bool Enable) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Enable", Enable);
			MyService.InvokeAction("enableMeasurementNotify", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// Same shape as enableMeasurementNotify but sent under the action name
		/// enableMeasurementBroadcast. The empty _argumentsOut_ passed by ref is not inspected
		/// afterwards.
		/// </summary>
		public void enableMeasurementBroadcast(uint Id, bool Enable) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Enable", Enable);
			MyService.InvokeAction("enableMeasurementBroadcast", _argumentsIn_, ref _argumentsOut_);
		}

		public void enableVectorNotify(uint Id, bool Enable) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Enable", Enable);
			MyService.InvokeAction("enableVectorNotify", _argumentsIn_, ref _argumentsOut_);
		}

		public void enableFeatureIndicate(uint Id, bool Enable) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Enable", Enable);
			MyService.InvokeAction("enableFeatureIndicate", _argumentsIn_, ref _argumentsOut_);
		}

		public void enableControlPointIndicate(uint Id, bool Enable) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Enable", Enable);
			MyService.InvokeAction("enableControlPointIndicate", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// Returns through the ref parameter, and the reply's "Feature" entry must exist and be
		/// boxed as uint. If the entry is absent, an Exception naming the action and argument is
		/// thrown and Feature is left unchanged. If it is boxed as another type, the unboxing cast
		/// throws InvalidCastException.
		/// </summary>
		public void readFeature(uint Id, ref uint Feature) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("readFeature", _argumentsIn_, ref _argumentsOut_);
			if(!_argumentsOut_.ContainsKey("Feature")) {
				throw new Exception("An out argument couldn't be mapped, action was: readFeature, Argument: Feature");
			}
			Feature = (uint)_argumentsOut_["Feature"];
		}

		/// <summary>
		/// Same reply handling as readFeature, but "Location" must be boxed as byte, not int, for
		/// the cast to succeed.
		/// </summary>
		public void readSensorLocation(uint Id, ref byte Location) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("readSensorLocation", _argumentsIn_, ref _argumentsOut_);
			if(!_argumentsOut_.ContainsKey("Location")) {
				throw new Exception("An out argument couldn't be mapped, action was: readSensorLocation, Argument: Location");
			}
			Location = (byte)_argumentsOut_["Location"];
		}

		/// <summary>
		/// WheelRevolutions is sent as a boxed uint under its own name. No range check happens
		/// here, so any value from 0 to 4294967295 is passed on.
		/// </summary>
		public void setCumulativeValue(uint Id, uint WheelRevolutions) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("WheelRevolutions", WheelRevolutions);
			MyService.InvokeAction("setCumulativeValue", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// Sends one byte under the key Location, the same key readSensorLocation reads back.
		/// </summary>
		public void updateSensorLocation(uint Id, byte Location) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Location", Location);
			MyService.InvokeAction("updateSensorLocation", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// Sends only Id and reads nothing from the reply, so this call returns no list to its
		/// caller.
		/// </summary>
		public void requestSupportedSensorLocations(uint Id) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("requestSupportedSensorLocations", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// The ushort is sent unchanged under the key CrankLengthHalfMm, so the caller must supply
		/// it already scaled as the service expects; its range is 0 to 65535.
		/// </summary>
		public void setCrankLength(uint Id, ushort CrankLengthHalfMm) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("CrankLengthHalfMm", CrankLengthHalfMm);
			MyService.InvokeAction("setCrankLength", _argumentsIn_, ref _argumentsOut_);
		}

		public void requestCrankLength(uint Id) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("requestCrankLength", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// Follows the same pattern as setCrankLength. Set and request are separate actions, so a
		/// set does not report back the stored value.
		/// </summary>
		public void setChainLength(uint Id, ushort ChainLengthHalfMm) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("ChainLengthHalfMm", ChainLengthHalfMm);
			MyService.InvokeAction("setChainLength", _argumentsIn_, ref _argumentsOut_);
		}

		public void requestChainLength(uint Id) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("requestChainLength", _argumentsIn_, ref _argumentsOut_);
		}

		public void setChainWeight(uint Id, ushort ChainWeightQuarterGram) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("ChainWeightQuarterGram", ChainWeightQuarterGram);
			MyService.InvokeAction("setChainWeight", _argumentsIn_, ref _argumentsOut_);
		}

		public void requestChainWeight(uint Id) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("requestChainWeight", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// The key SpanLengthHalfMm must match the action's argument name exactly, because
		/// arguments are identified only by these string keys.
		/// </summary>
		public void setSpanLength(uint Id, ushort SpanLengthHalfMm) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("SpanLengthHalfMm", SpanLengthHalfMm);
			MyService.InvokeAction("setSpanLength", _argumentsIn_, ref _argumentsOut_);
		}

		public void requestSpanLength(uint Id) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("requestSpanLength", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// Id is the only argument; the action name alone selects the operation.
		/// </summary>
		public void startOffsetCompensation(uint Id) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("startOffsetCompensation", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// Mask is sent as a ushort without any interpretation of its bits here.
		/// </summary>
		public void maskMeasurementContent(uint Id, ushort Mask) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Mask", Mask);
			MyService.InvokeAction("maskMeasurementContent", _argumentsIn_, ref _argumentsOut_);
		}

		public void requestSamplingRate(uint Id) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("requestSamplingRate", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// Nothing is taken from _argumentsOut_, so this method returns no date itself.
		/// </summary>
		public void requestFactoryCalibrationDate(uint Id) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("requestFactoryCalibrationDate", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// Differs from startOffsetCompensation only in the action name passed to InvokeAction.
		/// </summary>
		public void startEnhancedOffsetCompensation(uint Id) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("startEnhancedOffsetCompensation", _argumentsIn_, ref _argumentsOut_);
		}
	}
}
