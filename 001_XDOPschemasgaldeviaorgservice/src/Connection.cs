/*
 * Wraps one IService for the central's connection role: connecting and disconnecting remote
 * devices by address, bonding, confirming pairing and deleting bonds. The constructor validates
 * the service type identifier, keeps the service and registers the event dispatcher. Each action
 * builds an input dictionary from its address and options and calls InvokeAction, and the two
 * all-device actions send an empty one. Events carry the device address instead of a connection
 * id, and they are routed by name to three assignable delegates.
 */
using System;
using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level2;
using CodeGenerator;

namespace XDOP.schemas_galdevia_org.service
{
	/// <summary>
    /// Central-Verbindung
	/// </summary>
	public class Connection : ISConnection, CodeGenerator.IServiceObjectBLE
	{	
		private IService MyService;
		private connectEventCallbackDelegateServiceConnection MyconnectEventCallback = null;
		private disconnectEventCallbackDelegateServiceConnection MydisconnectEventCallback = null;
		private pairingEventCallbackDelegate MypairingEventCallback = null;

		/// <summary>
		/// The constructor requires only the part before the last colon to match, so the service's
		/// own version suffix may differ.
		/// </summary>
		public static string CodeGeneratorServiceType
		{
			get {
				return "urn:schemas-galdevia-org:service:Connection:1";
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
		/// Checks a type by prefix, ignoring the version: everything before the last colon of the
		/// argument must start the wrapped identifier. An empty or colon-free string returns false.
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
		/// With no service held this throws NullReferenceException carrying a message; otherwise it
		/// calls through to the service.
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
		/// Reported as 1.1 no matter which major version the service carries.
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
		/// The connect and disconnect delegates use the ServiceConnection delegate types because
		/// these events pass an address rather than a connection id.
		/// </summary>
		public connectEventCallbackDelegateServiceConnection connectEventCallback
		{
			get{return this.MyconnectEventCallback;}
			set{this.MyconnectEventCallback = value;}
		}
		public disconnectEventCallbackDelegateServiceConnection disconnectEventCallback
		{
			get{return this.MydisconnectEventCallback;}
			set{this.MydisconnectEventCallback = value;}
		}
		public pairingEventCallbackDelegate pairingEventCallback
		{
			get{return this.MypairingEventCallback;}
			set{this.MypairingEventCallback = value;}
		}

		private void AddServiceCallbackMethod()
		{
			MyService.SetCallbackMethod( MyXDOPServiceCallbackMethod );
		}

		/// <summary>
		/// Routes an event by exact, case-sensitive name; each argument is unboxed, so it must be
		/// stored as exactly the listed type or InvalidCastException is thrown, and a missing key
		/// throws KeyNotFoundException.
		/// </summary>
		private void MyXDOPServiceCallbackMethod(string serviceId, string serviceType, string callbackName, Dictionary<string, Object> argumentsIn, out Dictionary<string, Object> argumentsOut)
		{
			// Assigned up front so the out parameter is set on every path; these events return
			// nothing to the service.
			argumentsOut = new Dictionary<string, object>();

			if(callbackName.Equals("ConnectEvent"))
			{
				// ConnectEvent delivers an error byte and an address; with no delegate assigned it
				// throws NoCallbackRegisteredException.
				if(connectEventCallback != null)
					connectEventCallback(
						(System.Byte) argumentsIn["Err"], 
						(System.String) argumentsIn["Address"]
					);
				else
					throw new NoCallbackRegisteredException("Callback not found!");

				return;
			}

			if(callbackName.Equals("DisconnectEvent"))
			{
				// DisconnectEvent identifies the device by address together with a reason code,
				// unlike the id-based disconnect events of the profile wrappers.
				if(disconnectEventCallback != null)
					disconnectEventCallback(
						(System.String) argumentsIn["Address"], 
						(System.UInt32) argumentsIn["Reason"]
					);
				else
					throw new NoCallbackRegisteredException("Callback not found!");

				return;
			}

			if(callbackName.Equals("PairingEvent"))
			{
				// PairingEvent passes the address, an event-type byte and a passkey; the passkey
				// can be handed back through confirmPairing.
				if(pairingEventCallback != null)
					pairingEventCallback(
						(System.String) argumentsIn["Address"], 
						(System.Byte) argumentsIn["EventType"], 
						(System.UInt32) argumentsIn["Passkey"]
					);
				else
					throw new NoCallbackRegisteredException("Callback not found!");

				return;
			}


			// Only names other than the three events reach this generic exception.
			throw new Exception("Callback not found!");
		}

		private Dictionary<string, bool> SubscribedToServiceEvents = new Dictionary<string, bool>();
		private Object LockSubscribedToServiceEvents = new object();

		/// <summary>
		/// Latest value per variable name, overwritten on each update for the same name.
		/// </summary>
		private Dictionary<string, Object> MyVariableValues = new Dictionary<string, object>();

		/// <summary>
		/// Example: "urn:schemas-galdevia-org:service:Connection:1" passes the prefix check, parses
		/// 1 and is accepted because 1 &gt; 1 is false. A suffix of 0 or a non-number throws
		/// XDOPException("1062"), and a string without a colon makes Substring throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public Connection( IService service)
		{
			int MaxSupportedVersionMajor = 1;
			if(!service.ServiceTypeIdentifier.Substring(0, service.ServiceTypeIdentifier.LastIndexOf(":")).Equals( "urn:schemas-galdevia-org:service:Connection" ))
				throw new XDOPException("1062");
			int MajorVersion;
			if(!int.TryParse(service.ServiceTypeIdentifier.Substring(service.ServiceTypeIdentifier.LastIndexOf(":")+1), out MajorVersion))
				throw new XDOPException("1062");
			if(MaxSupportedVersionMajor > MajorVersion)
				throw new XDOPException("1062");

			// Registration follows the checks, so only an accepted service gets the dispatcher.
			MyService = service;
			AddServiceCallbackMethod();
		}

		private void XDOPServiceCallback(IService service, string varName, object value)
		{
			// Values from any other service are ignored.
			if(!service.Equals(MyService))
				return;

			// Removing before adding avoids the ArgumentException that Add throws for a key
			// already present.
			if(MyVariableValues.ContainsKey(varName))
				MyVariableValues.Remove(varName);

			MyVariableValues.Add(varName, value);
		}		



		/// <summary>
		/// Connect to remote device.
		/// 
		/// </summary>
		/// <param name="Address">
		/// The remote device to connect to.
		/// 
		/// </param>
		public void connect(System.String Address)
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Address", Address);
			// Returns after the action is invoked; argumentsOut is not read.
			MyService.InvokeAction("connect", argumentsIn, ref argumentsOut);

		}

		/// <summary>
		/// Disconnect from device.
		/// 
		/// </summary>
		/// <param name="Address">
		/// The remote device to disconnect from.
		/// 
		/// </param>
		public void disconnect(System.String Address)
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Address", Address);
			MyService.InvokeAction("disconnect", argumentsIn, ref argumentsOut);

		}

		/// <summary>
		/// Disconnect all.
		/// 
		/// </summary>
		public void disconnectAll()
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			// No input arguments are sent, so the dictionary passed is empty.
			MyService.InvokeAction("disconnectAll", argumentsIn, ref argumentsOut);

		}

		/// <summary>
		/// Start the bonding process.
		/// 
		/// </summary>
		/// <param name="Address">
		/// The remote device to bond with.
		/// 
		/// </param>
		public void bond(System.String Address)
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Address", Address);
			// Sends only the address; any outcome is not read from argumentsOut.
			MyService.InvokeAction("bond", argumentsIn, ref argumentsOut);

		}

		/// <summary>
		/// Confirm passkey during pairing.
		/// 
		/// </summary>
		/// <param name="Address">
		/// The address of the device.
		/// 
		/// </param>
		/// <param name="Passkey">
		/// Passkey to confirm.
		/// 
		/// </param>
		/// <param name="Bond">
		/// Start bonding process after pairing.
		/// 
		/// </param>
		public void confirmPairing(System.String Address, System.UInt32 Passkey, System.Boolean Bond)
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Address", Address);argumentsIn.Add("Passkey", Passkey);argumentsIn.Add("Bond", Bond);
			// Address, Passkey and Bond are boxed as string, uint and bool, matching the parameter
			// types.
			MyService.InvokeAction("confirmPairing", argumentsIn, ref argumentsOut);

		}

		/// <summary>
		/// Delete a bonded device.
		/// 
		/// </summary>
		/// <param name="Address">
		/// The remote device to delete bond of.
		/// 
		/// </param>
		public void deleteBond(System.String Address)
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			argumentsIn.Add("Address", Address);
			// Only the address is sent; argumentsOut is not read.
			MyService.InvokeAction("deleteBond", argumentsIn, ref argumentsOut);

		}

		/// <summary>
		/// Delete all bonded devices.
		/// 
		/// </summary>
		public void deleteAllBonds()
		{
			Dictionary<string, Object> argumentsIn = new Dictionary<string, Object>();
			Dictionary<string, Object> argumentsOut = new Dictionary<string, Object>();
			// Like disconnectAll, this sends an empty argument dictionary.
			MyService.InvokeAction("deleteAllBonds", argumentsIn, ref argumentsOut);

		}
	}
}
