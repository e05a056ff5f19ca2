/*
 * Adapts one IService for the blood-pressure central role into typed actions and typed event
 * delegates. Construction validates the service type identifier, stores the service and registers
 * the event dispatcher, so events reach this object only once construction has succeeded. Actions
 * pack named arguments into a dictionary and call InvokeAction, and the one read action then
 * unboxes its result from the dictionary that comes back. Incoming events are dispatched by name
 * to five assignable delegates, three of which receive raw byte arrays that are passed on without
 * parsing.
 */
using System;
using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level2;
using CodeGenerator;

namespace XDOP.schemas_galdevia_org.service
{
	/// <summary>
    /// Blutdruck-Service Central Rolle
	/// </summary>
	public class BloodPressureCentral : ISBloodPressureCentral, CodeGenerator.IServiceObjectBLE
	{	
		private IService MyService;
		private connectEventCallbackDelegate MyconnectEventCallback = null;
		private disconnectEventCallbackDelegate MydisconnectEventCallback = null;
		private bloodPressureMeasurementEventCallbackDelegate MybloodPressureMeasurementEventCallback = null;
		private intermediateCuffPressureEventCallbackDelegate MyintermediateCuffPressureEventCallback = null;
		private bloodPressureFeatureEventCallbackDelegate MybloodPressureFeatureEventCallback = null;

		/// <summary>
		/// Only the part before the last colon must match in the constructor, so this version
		/// suffix need not equal the service's own.
		/// </summary>
		public static string CodeGeneratorServiceType
		{
			get {
				return "urn:schemas-galdevia-org:service:BloodPressureCentral:1";
			}
		}
		
		public string ServiceType
		{
			get {
                return MyService.ServiceTypeIdentifier;
			}
		}
		
		public string ServiceId
		{
			get {
                return MyService.Id;
			}	
		}
		
		/// <summary>
		/// Compares the caller's type up to its last colon against the start of the wrapped
		/// identifier, ignoring versions: "urn:schemas-galdevia-org:service:BloodPressureCentral:5"
		/// gives true for a :1 service. An empty string or one with no colon returns false, and
		/// null throws on Length.
		/// </summary>
		public bool IsServiceOfType( string serviceType )
		{
			if( serviceType.Length < 1 )
				return false;

			int pos = serviceType.LastIndexOf(":");

			if( pos < 0 )
				return false;

			string serviceType1 = serviceType.Substring(0, pos);
			
			return MyService.ServiceTypeIdentifier.StartsWith(serviceType1);
		}
		
		/// <summary>
		/// When no service is held this throws NullReferenceException with a message instead of
		/// calling through; otherwise loading is left entirely to the service.
		/// </summary>
		public void LoadService()
		{
            if (null == MyService)
                throw new NullReferenceException("You must first connect to a device!");

            MyService.LoadService();
		}
		
		public bool ServiceLoaded
		{
			get {
                if (null == MyService)
                    throw new NullReferenceException("You must first connect to a device!");

                return MyService.ServiceLoaded;
			}	
		}
		
		/// <summary>
		/// Constant 1, independent of the version parsed in the constructor.
		/// </summary>
		public int MajorVersion
		{
			get {return 1;}
		}
		
		public int MinorVersion
		{
			get {return 1;}	
		}


		/// <summary>
		/// Each delegate starts null; assigning one is what makes its event deliverable instead of
		/// throwing in the dispatcher.
		/// </summary>
		public connectEventCallbackDelegate connectEventCallback
		{
			get{return this.MyconnectEventCallback;}
			set{this.MyconnectEventCallback = value;}
		}
		public disconnectEventCallbackDelegate disconnectEventCallback
		{
			get{return this.MydisconnectEventCallback;}
			set{this.MydisconnectEventCallback = value;}
		}
		public bloodPressureMeasurementEventCallbackDelegate bloodPressureMeasurementEventCallback
		{
			get{return this.MybloodPressureMeasurementEventCallback;}
			set{this.MybloodPressureMeasurementEventCallback = value;}
		}
		public intermediateCuffPressureEventCallbackDelegate intermediateCuffPressureEventCallback
		{
			get{return this.MyintermediateCuffPressureEventCallback;}
			set{this.MyintermediateCuffPressureEventCallback = value;}
		}
		public bloodPressureFeatureEventCallbackDelegate bloodPressureFeatureEventCallback
		{
			get{return this.MybloodPressureFeatureEventCallback;}
			set{this.MybloodPressureFeatureEventCallback = value;}
		}

		private void AddServiceCallbackMethod()
		{
			MyService.SetCallbackMethod( MyXDOPServiceCallbackMethod );
		}

		/// <summary>
		/// Selects the delegate by exact event name and unboxes each argument to its listed type,
		/// so a value boxed as another type throws InvalidCastException and a missing key throws
		/// KeyNotFoundException.
		/// </summary>
		private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, Object> argumentsIn, out Dictionary<string, Object> argumentsOut)
		{
			// Set before any branch so the out parameter is assigned on every return path; nothing
			// is ever written into it.
			argumentsOut = new Dictionary<string, object>();

			if(callbackName.Equals("ConnectEvent"))
			{
				// A recognised event without its delegate throws NoCallbackRegisteredException;
				// only unrecognised names reach the generic Exception below.
				if(connectEventCallback != null)
					connectEventCallback(
						(System.Byte) argumentsIn["Err"], 
						(System.String) argumentsIn["Address"], 
						(System.UInt32) argumentsIn["Id"]
					);
				else
					throw new NoCallbackRegisteredException("Callback not found!");

				return;
			}

			if(callbackName.Equals("DisconnectEvent"))
			{
				if(disconnectEventCallback != null)
					disconnectEventCallback(
						(System.UInt32) argumentsIn["Id"], 
						(System.UInt32) argumentsIn["Reason"]
					);
				else
					throw new NoCallbackRegisteredException("Callback not found!");

				return;
			}

			// This and the next two events pass the byte array through unchanged, so any decoding
			// is left to the assigned delegate.
			if(callbackName.Equals("BloodPressureMeasurementEvent"))
			{
				if(bloodPressureMeasurementEventCallback != null)
					bloodPressureMeasurementEventCallback(
						(System.UInt32) argumentsIn["Id"], 
						(System.Byte[]) argumentsIn["Data"]
					);
				else
					throw new NoCallbackRegisteredException("Callback not found!");

				return;
			}

			if(callbackName.Equals("IntermediateCuffPressureEvent"))
			{
				if(intermediateCuffPressureEventCallback != null)
					intermediateCuffPressureEventCallback(
						(System.UInt32) argumentsIn["Id"], 
						(System.Byte[]) argumentsIn["Data"]
					);
				else
					throw new NoCallbackRegisteredException("Callback not found!");

				return;
			}

			if(callbackName.Equals("BloodPressureFeatureEvent"))
			{
				if(bloodPressureFeatureEventCallback != null)
					bloodPressureFeatureEventCallback(
						(System.UInt32) argumentsIn["Id"], 
						(System.Byte[]) argumentsIn["Data"]
					);
				else
					throw new NoCallbackRegisteredException("Callback not found!");

				return;
			}


			// Reached only when the name matches none of the five events.
			throw new Exception("Callback not found!");
		}

		private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
		private Object LockSubscribedToServiceEvents = new object();

		/// <summary>
		/// Latest value per variable name; a repeated name overwrites the earlier value.
		/// </summary>
		private Dictionary<string, Object> MyVariableValues = new Dictionary<string, object>();

		/// <summary>
		/// The prefix before the last colon must equal the blood-pressure type, and the suffix must
		/// parse as an int of at least 1; ":1" and ":3" pass, while ":0" or ":x" throw
		/// XDOPException("1062").
		/// </summary>
		public BloodPressureCentral( IService service)
		{
			int MaxSupportedVersionMajor = 1;
			if(!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals( "urn:schemas-galdevia-org:service:BloodPressureCentral" ))
				throw new XDOPException("1062");
			int MajorVersion;
			if(!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":")+1), out MajorVersion))
				throw new XDOPException("1062");
			if(MaxSupportedVersionMajor > MajorVersion)
				throw new XDOPException("1062");

			// The dispatcher is attached only after validation, so a service that fails the checks
			// is never given this object's handler.
			MyService = service;
			AddServiceCallbackMethod();
		}

		private void XDOPServiceCallback(IService service, string varName, object value)
		{
			// Only updates from the stored service are kept; any other service's values are
			// dropped.
			if(!service.Equals(MyService))
				return;

			// Remove then Add acts as a replace, because Add throws ArgumentException on an
			// existing key.
			if(MyVariableValues.ContainsKey(varName))
				MyVariableValues.Remove(varName);

			MyVariableValues.Add(varName, value);
		}		



		/// <summary>
		/// Enables/disables Indicate on the Blood Pressure Measurement characteristic.
		/// 
		/// </summary>
		/// <param name="Id">
		/// ID of connection.
		/// 
		/// </param>
		/// <param name="Enable">
		/// Enable/disable.
		/// 
		/// </param>
		public void enableBloodPressureMeasurementIndicate(System.UInt32 Id, System.Boolean Enable)
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Id", Id);argumentsIn.Add("Enable", Enable);
			// The call returns once InvokeAction returns; argumentsOut is not inspected.
			MyService.InvokeAction("enableBloodPressureMeasurementIndicate", argumentsIn, ref argumentsOut);

		}

		/// <summary>
		/// Enables/disables Indicate on the Intermediate Cuff Data characteristic.
		/// 
		/// </summary>
		/// <param name="Id">
		/// ID of connection.
		/// 
		/// </param>
		/// <param name="Enable">
		/// Enable/disable.
		/// 
		/// </param>
		public void enableIntermediateCuffPressureNotify(System.UInt32 Id, System.Boolean Enable)
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Id", Id);argumentsIn.Add("Enable", Enable);
			// Same input keys as the measurement action; only the action name string sent to the
			// service differs.
			MyService.InvokeAction("enableIntermediateCuffPressureNotify", argumentsIn, ref argumentsOut);

		}

		/// <summary>
		/// Reads the Feature of the remote device.
		/// 
		/// </summary>
		/// <param name="Id">
		/// ID of connection.
		/// 
		/// </param>
		public void readBloodPressureFeature(System.UInt32 Id, ref System.UInt16 Data)
		{
			// This reads the feature as a single UInt16, while the feature event delivers a byte
			// array; the service must box the value as ushort or the cast at the end throws.
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Id", Id);
			MyService.InvokeAction("readBloodPressureFeature", argumentsIn, ref argumentsOut);
			// A missing "Data" key throws an Exception naming the action and argument, and Data
			// keeps the caller's value.
			if(!argumentsOut.ContainsKey("Data"))
				throw new Exception("An out argument couldn't be mapped, action was: readBloodPressureFeature, Argument: Data");
			Data = (System.UInt16) argumentsOut["Data"];
		}

		/// <summary>
		/// Enables/disables Indicate on the Blood Pressure Feature characteristic.
		/// 
		/// </summary>
		/// <param name="Id">
		/// ID of connection.
		/// 
		/// </param>
		/// <param name="Enable">
		/// Enable/disable.
		/// 
		/// </param>
		public void enableBloodPressureFeatureIndicate(System.UInt32 Id, System.Boolean Enable)
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Id", Id);argumentsIn.Add("Enable", Enable);
			// Id and Enable are boxed as uint and bool, matching the parameter types.
			MyService.InvokeAction("enableBloodPressureFeatureIndicate", argumentsIn, ref argumentsOut);

		}
	}
}
