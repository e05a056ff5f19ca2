/*
 * Wraps one IService for a battery-level role and turns it into typed calls and typed callbacks.
 * The constructor checks the service's type identifier, keeps the service and registers
 * MyXDOPServiceCallbackMethod with it, so events can reach this object only after construction
 * succeeds. Outgoing calls pack their arguments into a name-keyed dictionary and pass it to
 * InvokeAction under an action name. Incoming events arrive as a callback name plus a dictionary,
 * which the dispatcher unboxes and hands to whichever delegate the caller assigned.
 */
using System;
using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level2;
using CodeGenerator;

namespace XDOP.schemas_galdevia_org.service
{
	/// <summary>
    /// Batterieservice Central Interface
	/// </summary>
	public class BatteryCentral : ISBatteryCentral, CodeGenerator.IServiceObjectBLE
	{	
		private IService MyService;
		private connectEventCallbackDelegate MyconnectEventCallback = null;
		private disconnectEventCallbackDelegate MydisconnectEventCallback = null;
		private levelEventCallbackDelegate MylevelEventCallback = null;

		/// <summary>
		/// The constructor compares only the part before the last colon, so the wrapped service may
		/// report a different major version than the 1 given here.
		/// </summary>
		public static string CodeGeneratorServiceType
		{
			get {
				return "urn:schemas-galdevia-org:service:BatteryCentral:1";
			}
		}
		
		/// <summary>
		/// Reads through to the wrapped service, so it can end in :2 even though
		/// CodeGeneratorServiceType ends in :1.
		/// </summary>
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
		/// Compares only the part before the last colon, so any version suffix matches, e.g.
		/// "urn:schemas-galdevia-org:service:BatteryCentral:7" matches a service of version 1. An
		/// input without a colon returns false, and a null input throws.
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
		/// Both versions are fixed at 1, whatever version the wrapped service reports.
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
		/// Delegates start as null and may be replaced at any time; the dispatcher reads the
		/// property when each event arrives, so a handler assigned later serves later events.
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
		public levelEventCallbackDelegate levelEventCallback
		{
			get{return this.MylevelEventCallback;}
			set{this.MylevelEventCallback = value;}
		}

		private void AddServiceCallbackMethod()
		{
			MyService.SetCallbackMethod( MyXDOPServiceCallbackMethod );
		}

		/// <summary>
		/// Matches the event name exactly and case-sensitively, then unboxes each argument, so a
		/// value must be boxed as exactly the listed type: a boxed int under "Id" throws
		/// InvalidCastException, and a missing key throws KeyNotFoundException.
		/// </summary>
		private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, Object> argumentsIn, out Dictionary<string, Object> argumentsOut)
		{
			// Assigned first so the out parameter is set on every path; none of these events
			// returns values, so it stays empty.
			argumentsOut = new Dictionary<string, object>();

			if(callbackName.Equals("ConnectEvent"))
			{
				// A known event with no delegate assigned throws NoCallbackRegisteredException,
				// while an unknown name falls through to the plain Exception at the end.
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

			if(callbackName.Equals("LevelEvent"))
			{
				if(levelEventCallback != null)
					levelEventCallback(
						(System.UInt32) argumentsIn["Id"], 
						(System.Byte) argumentsIn["Level"]
					);
				else
					throw new NoCallbackRegisteredException("Callback not found!");

				return;
			}


			throw new Exception("Callback not found!");
		}

		private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
		private Object LockSubscribedToServiceEvents = new object();

		/// <summary>
		/// Holds the latest value per variable name, as written by XDOPServiceCallback.
		/// </summary>
		private Dictionary<string, Object> MyVariableValues = new Dictionary<string, object>();

		/// <summary>
		/// Example: "urn:schemas-galdevia-org:service:BatteryCentral:2" passes the prefix test and
		/// parses 2, and since 1 &gt; 2 is false it is accepted. A suffix of 0 or a non-number
		/// throws XDOPException("1062"), and an identifier with no colon makes Substring throw
		/// ArgumentOutOfRangeException first.
		/// </summary>
		public BatteryCentral( IService service)
		{
			int MaxSupportedVersionMajor = 1;
			if(!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals( "urn:schemas-galdevia-org:service:BatteryCentral" ))
				throw new XDOPException("1062");
			int MajorVersion;
			if(!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":")+1), out MajorVersion))
				throw new XDOPException("1062");
			if(MaxSupportedVersionMajor > MajorVersion)
				throw new XDOPException("1062");

			// The handler is registered only after every check passes, so a rejected service never
			// receives it.
			MyService = service;
			AddServiceCallbackMethod();
		}

		private void XDOPServiceCallback(IService service, string varName, object value)
		{
			if(!service.Equals(MyService))
				return;

			// Removing before adding makes this a replace, since Add throws ArgumentException when
			// the key already exists.
			if(MyVariableValues.ContainsKey(varName))
				MyVariableValues.Remove(varName);

			MyVariableValues.Add(varName, value);
		}		



		/// <summary>
		/// Enables/disables Notify or Indicate of the measured battery level characteristic.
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
		public void enableLevelNotify(System.UInt32 Id, System.Boolean Enable)
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Id", Id);argumentsIn.Add("Enable", Enable);
			// No out argument is read, so anything the service puts in argumentsOut is discarded.
			MyService.InvokeAction("enableLevelNotify", argumentsIn, ref argumentsOut);

		}

		/// <summary>
		/// Reads measured battery level.
		/// 
		/// </summary>
		/// <param name="Id">
		/// ID of connection.
		/// 
		/// </param>
		/// <param name="Level">
		/// Measured battery level.
		/// 
		/// </param>
		public void readLevel(System.UInt32 Id, ref System.Byte Level)
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Id", Id);
			// argumentsOut is passed by ref, so InvokeAction may fill it or replace it; the key
			// check below applies to whichever dictionary comes back.
			MyService.InvokeAction("readLevel", argumentsIn, ref argumentsOut);
			if(!argumentsOut.ContainsKey("Level"))
				throw new Exception("An out argument couldn't be mapped, action was: readLevel, Argument: Level");
			// The stored value must be a boxed byte; if any earlier step throws, Level keeps the
			// caller's value.
			Level = (System.Byte) argumentsOut["Level"];
		}
	}
}
