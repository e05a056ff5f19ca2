/*
 * Wraps a Level2 service whose identifier names ContinuousGlucoseMonitoringCentral, so callers use
 * typed methods and delegates instead of name-keyed dictionaries. The constructor checks the
 * identifier and its major version, stores the service and registers one dispatcher with it. From
 * then on, incoming callbacks are routed by name to whichever delegate property is set. Outgoing
 * calls pack their parameters into a dictionary under fixed keys and call InvokeAction by action
 * name; the read methods then unbox the reply. Handlers should be assigned before the service
 * raises events, because a missing handler makes the dispatcher throw.
 */
namespace XDOP.schemas_galdevia_org.service{
	using System;
	
	public class ContinuousGlucoseMonitoringCentral : ISContinuousGlucoseMonitoringCentral, CodeGenerator.IServiceObjectBLE {
		/// <summary>
		/// Assigned only in the constructor, so every forwarding member and action acts on the same
		/// service for the object's lifetime.
		/// </summary>
		private XDOP.Level2.IService MyService;
		/// <summary>
		/// One handler slot per event name the dispatcher knows. Each starts null and is exposed
		/// through the property of the same name without the My prefix.
		/// </summary>
		private connectEventCallbackDelegate MyconnectEventCallback;
		private disconnectEventCallbackDelegate MydisconnectEventCallback;
		private measurementEventCallbackDelegate MymeasurementEventCallback;
		private racpEventCallbackDelegate MyracpEventCallback;
		private specificOpsControlPointEventCallbackDelegate MyspecificOpsControlPointEventCallback;
		private featureEventCallbackDelegate MyfeatureEventCallback;
		
		#region IServiceObjectBLE Members
		
		/// <summary>
		/// Static, so the type can be matched before any instance exists. Its last colon-separated
		/// part is the major version, in the same form the constructor parses.
		/// </summary>
		public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:ContinuousGlucoseMonitoringCentral:1"; } }
		
		public string ServiceType { get { return MyService.ServiceTypeIdentifier; } }
		
		public string ServiceId { get { return MyService.Id; } }
		
		/// <summary>
		/// Compares only up to the last colon, so the version is ignored.
		/// "urn:schemas-galdevia-org:service:ContinuousGlucoseMonitoringCentral:2" is cut to
		/// "...ContinuousGlucoseMonitoringCentral" and matches a version-1 service. An empty string
		/// or one without a colon returns false. Because StartsWith is used, any wrapped identifier
		/// that begins with the cut prefix counts as a match.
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
		
		public int MajorVersion { get { return 1; } }
		public int MinorVersion { get { return 1; } }
		
		/// <summary>
		/// Plain get/set with no locking. A new assignment replaces the previous handler, and null
		/// makes the matching event throw in the dispatcher.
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
		public racpEventCallbackDelegate racpEventCallback {
			get { return MyracpEventCallback; } 
			set { MyracpEventCallback = value; }
		}
		public specificOpsControlPointEventCallbackDelegate specificOpsControlPointEventCallback {
			get { return MyspecificOpsControlPointEventCallback; } 
			set { MyspecificOpsControlPointEventCallback = value; }
		}
		public featureEventCallbackDelegate featureEventCallback {
			get { return MyfeatureEventCallback; } 
			set { MyfeatureEventCallback = value; }
		}
		
		/// <summary>
		/// Dereferences MyService, so it works only after the constructor has stored the service,
		/// which is why it runs last there.
		/// </summary>
		private void AddServiceCallbackMethod() {
			MyService.SetCallbackMethod(new XDOP.Level2.ICallbackMethod(MyXDOPServiceCallbackMethod));
		}

		/// <summary>
		/// Called by the service for each incoming event. It compares callbackName exactly against
		/// six names and unboxes the needed entries of argumentsIn before calling the matching
		/// delegate; argumentsOut is always returned empty. The casts are unboxing casts, so each
		/// value must be boxed as exactly byte (Err), string (Address), uint (Id, Reason) or byte[]
		/// (Data), or InvalidCastException is thrown. A missing key raises KeyNotFoundException.
		/// </summary>
		private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, System.Collections.Generic.Dictionary<string, object> argumentsIn, out System.Collections.Generic.Dictionary<string, object> argumentsOut) {
			argumentsOut = new System.Collections.Generic.Dictionary<string, object>();
			if (callbackName.Equals("ConnectEvent")) {
				if (connectEventCallback!=null) {
					connectEventCallback((byte)argumentsIn["Err"], (string)argumentsIn["Address"], (uint)argumentsIn["Id"]);
				} else {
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
			if (callbackName.Equals("RacpEvent")) {
				if (racpEventCallback!=null) {
					racpEventCallback((uint)argumentsIn["Id"], (byte[])argumentsIn["Data"]);
				} else {
					throw new XDOP.Core.Exception.NoCallbackRegisteredException("Callback not found!");
				}
				return;
			}
			if (callbackName.Equals("SpecificOpsControlPointEvent")) {
				if (specificOpsControlPointEventCallback!=null) {
					specificOpsControlPointEventCallback((uint)argumentsIn["Id"], (byte[])argumentsIn["Data"]);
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
			// Reached only when callbackName matches none of the six names. It throws a plain
			// Exception, unlike the NoCallbackRegisteredException thrown for a known event without
			// a handler.
			throw new Exception("Callback not found!");
		}
		#endregion
		
		System.Collections.Generic.Dictionary<string,bool> SubscribedToServiceEvents = new System.Collections.Generic.Dictionary<string, bool>();
		object LockSubscribedToServiceEvents = new object();
		/// <summary>
		/// Latest value per variable name, written by XDOPServiceCallback; the last write wins.
		/// </summary>
		System.Collections.Generic.Dictionary<string,object> MyVariableValues = new System.Collections.Generic.Dictionary<string, object>();

		/// <summary>
		/// Splits the identifier at its last colon and throws XDOPException "1062" in three cases:
		/// if the left part is not exactly this type's urn, if the right part is not an int, or if
		/// that int is below minMajorVersion. For example ":3" passes (3 ≥ 1), while ":0" or ":1a"
		/// is rejected.
		/// </summary>
		public ContinuousGlucoseMonitoringCentral(XDOP.Level2.IService service) {
			int minMajorVersion = 1;
			if (!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals("urn:schemas-galdevia-org:service:ContinuousGlucoseMonitoringCentral"))  {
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
		/// Drops updates from any other service. Removing before adding stops Dictionary.Add from
		/// throwing on a duplicate key, so a repeated varName overwrites the stored value.
		/// </summary>
		private void XDOPServiceCallback(XDOP.Level2.IService service, string varName, object value) {
			if (!service.Equals(MyService))
				return;
			if (MyVariableValues.ContainsKey(varName)) {
				MyVariableValues.Remove(varName);
			}
			MyVariableValues.Add(varName, value);
		}

		/// <summary>
		/// Keys must match the action's argument names exactly, because arguments are identified
		/// only by these strings. _argumentsOut_ is not read afterwards, so this call returns no
		/// value.
		/// </summary>
		public void enableMeasurementNotify(uint Id, bool Enable) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Enable", Enable);
			MyService.InvokeAction("enableMeasurementNotify", _argumentsIn_, ref _argumentsOut_);
		}

		public void enableRacpIndicate(uint Id, bool Enable) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Enable", Enable);
			MyService.InvokeAction("enableRacpIndicate", _argumentsIn_, ref _argumentsOut_);
		}

		public void enableSpecificOpsControlPointIndicate(uint Id, bool Enable) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Enable", Enable);
			MyService.InvokeAction("enableSpecificOpsControlPointIndicate", _argumentsIn_, ref _argumentsOut_);
		}

		/// <summary>
		/// Data is overwritten through ref with the reply's byte array. If the reply has no "Data"
		/// entry, an Exception naming the action and argument is thrown and Data keeps its previous
		/// value.
		/// </summary>
		public void readFeature(uint Id, ref byte[] Data) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("readFeature", _argumentsIn_, ref _argumentsOut_);
			if(!_argumentsOut_.ContainsKey("Data")) {
				throw new Exception("An out argument couldn't be mapped, action was: readFeature, Argument: Data");
			}
			Data = (byte[])_argumentsOut_["Data"];
		}

		public void readStatus(uint Id, ref byte[] Data) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("readStatus", _argumentsIn_, ref _argumentsOut_);
			if(!_argumentsOut_.ContainsKey("Data")) {
				throw new Exception("An out argument couldn't be mapped, action was: readStatus, Argument: Data");
			}
			Data = (byte[])_argumentsOut_["Data"];
		}

		public void readSessionStartTime(uint Id, ref byte[] Data) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("readSessionStartTime", _argumentsIn_, ref _argumentsOut_);
			if(!_argumentsOut_.ContainsKey("Data")) {
				throw new Exception("An out argument couldn't be mapped, action was: readSessionStartTime, Argument: Data");
			}
			Data = (byte[])_argumentsOut_["Data"];
		}

		/// <summary>
		/// Unlike the other reads, the reply must be boxed as ushort. A value boxed as int or
		/// another integer type fails the unboxing cast with InvalidCastException.
		/// </summary>
		public void readSessionRunTime(uint Id, ref ushort Data) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			MyService.InvokeAction("readSessionRunTime", _argumentsIn_, ref _argumentsOut_);
			if(!_argumentsOut_.ContainsKey("Data")) {
				throw new Exception("An out argument couldn't be mapped, action was: readSessionRunTime, Argument: Data");
			}
			Data = (ushort)_argumentsOut_["Data"];
		}

		/// <summary>
		/// Data goes into the dictionary by reference, without a copy in this method. Nothing here
		/// checks it for null or length.
		/// </summary>
		public void writeRacp(uint Id, byte[] Data) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Data", Data);
			MyService.InvokeAction("writeRacp", _argumentsIn_, ref _argumentsOut_);
		}

		public void writeSpecificOpsControlPoint(uint Id, byte[] Data) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Data", Data);
			MyService.InvokeAction("writeSpecificOpsControlPoint", _argumentsIn_, ref _argumentsOut_);
		}

		public void enableFeatureIndicate(uint Id, bool Enable) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Enable", Enable);
			MyService.InvokeAction("enableFeatureIndicate", _argumentsIn_, ref _argumentsOut_);
		}

		public void writeSessionStartTime(uint Id, byte[] Data) {
			System.Collections.Generic.Dictionary<string, object> _argumentsIn_ = new System.Collections.Generic.Dictionary<string, object>();
			System.Collections.Generic.Dictionary<string, object> _argumentsOut_ = new System.Collections.Generic.Dictionary<string, object>();
			_argumentsIn_.Add("Id", Id);
			_argumentsIn_.Add("Data", Data);
			MyService.InvokeAction("writeSessionStartTime", _argumentsIn_, ref _argumentsOut_);
		}
	}
}
