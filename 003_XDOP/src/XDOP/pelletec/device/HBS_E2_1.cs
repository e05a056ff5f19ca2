/*
 * Wraps one Level2 device of the HBS-E2 type and exposes its services as typed wrapper objects.
 * Connect either searches a single transport through the device finder or takes an existing
 * IDevice. It stores the device in MyXDOPDevice and turns each recognised service id into a
 * wrapper, held in MyServiceObjects under the wrapper's ServiceId. The indexer and Services read
 * that map, while most other members forward to MyXDOPDevice and throw when it is null, so Connect
 * must come first. Disconnect disposes the device and empties the map, which returns the object to
 * its unconnected state.
 */
using System;

namespace XDOP.pelletec.device {
	public interface IDHBS_E2_1 : CodeGenerator.IDeviceObjectHBSE2 {
	}

	public class HBS_E2_1 : IDHBS_E2_1, CodeGenerator.IDeviceObjectHBSE2 {
		/// <summary>
		/// Gets the transport object used to connect to this device
		/// </summary>
		public XDOP.Transport.ITransport GetTransportObject ()
		{
			// Returns null when not connected, whereas ConnectionStatus and DeviceType throw in
			// that same state.
			if( MyXDOPDevice != null ) {
				return MyXDOPDevice.GetTransportObject;
			}
			return null;
		}

		/// <summary>
		/// Gets the connection status of the device
		/// </summary>
		public XDOP.Core.ConnectionStatus ConnectionStatus {
			get {
				if( MyXDOPDevice == null ) {
					throw new Exception( "You must first connect to the device" );
				}
				return MyXDOPDevice.CurrentConnectionStatus;
			}
		}

		/// <summary>
		/// Gets the instance of IDevice
		/// </summary>
		public XDOP.Level2.IDevice XDOPDevice {
			get {
				return MyXDOPDevice;
			}
		}

		/// <summary>
		/// Gets the service object with the specified serviceId defined in the SCPD
		/// </summary>
		public CodeGenerator.IServiceObjectHBSE2 this[ string serviceId ] {
			get {
				// An exact id match is tried first; only when it fails does the lookup fall back
				// to comparing id suffixes.
				if( MyServiceObjects.ContainsKey( serviceId ) ) {
					return MyServiceObjects[ serviceId ];
				}

				// The fallback compares everything from the first "serviceId:" onward, so
				// "urn:other:serviceId:HBSSetup" finds the wrapper stored under
				// "urn:schemas-syneza-de:serviceId:HBSSetup". A request without that marker that
				// missed the exact match throws here at once.
				int idx = serviceId.IndexOf( "serviceId:" );
				if( idx == -1 ) {
					throw new XDOP.Core.Exception.XDOPException( "service '" + serviceId + "' not found" );
				}
				string postfix = serviceId.Substring( idx );

				// If several stored ids share the suffix, whichever the dictionary enumerates
				// first is returned. The key "HBSExtension" has no marker, so it is reachable only
				// by an exact match.
				foreach( CodeGenerator.IServiceObjectHBSE2 obj in MyServiceObjects.Values ) {
					int idx1 = obj.ServiceId.IndexOf( "serviceId:" );
					if( idx1 != -1 && obj.ServiceId.Substring( idx1 ).Equals( postfix ) ) {
						return obj;
					}
				}

				throw new XDOP.Core.Exception.XDOPException( "service '" + serviceId + "' not found" );
			}
		}

		/// <summary>
		/// Gets a collection of service objects
		/// </summary>
		public System.Collections.Generic.ICollection<CodeGenerator.IServiceObjectHBSE2> Services {
			get {
				// The values are copied into a fresh list before wrapping, so the result is a
				// snapshot that callers cannot modify and that does not follow later Connect or
				// Disconnect calls.
				System.Collections.Generic.IList<CodeGenerator.IServiceObjectHBSE2> coll = new System.Collections.Generic.List<CodeGenerator.IServiceObjectHBSE2>();
				foreach( CodeGenerator.IServiceObjectHBSE2 obj in MyServiceObjects.Values ) {
					coll.Add( obj );
				}
				return new System.Collections.ObjectModel.ReadOnlyCollection<CodeGenerator.IServiceObjectHBSE2>( coll );
			}
		}

		public void LoadDevice() {
			// Throws NullReferenceException explicitly here and in DeviceLoaded, while other
			// accessors throw a plain Exception for the same unconnected state.
			if( MyXDOPDevice == null ) {
				throw new NullReferenceException( "You must first connect to a device!" );
			}
			MyXDOPDevice.LoadDevice();
		}

		public bool DeviceLoaded {
			get {
				if( MyXDOPDevice == null ) {
					throw new NullReferenceException( "You must first connect to a device!" );
				}
				return MyXDOPDevice.DeviceLoaded;
			}
		}

		/// <summary>
		/// Gets the device type string
		/// </summary>
		public static string ClassDeviceType {
			get {
				return ( "urn:schemas-syneza-de:device:HBS-E2:1" );
			}
		}

		/// <summary>
		/// Gets the device type string
		/// </summary>
		public string DeviceType {
			get {
				if( MyXDOPDevice == null ) {
					throw new Exception( "You must first connect to the device" );
				}
				return MyXDOPDevice.Type;
			}
		}

		/// <summary>
		/// Gets the protocol specific parameters of the device
		/// </summary>
		public XDOP.Core.ProtocolOptions GetProtocolParameter() {
			return MyXDOPDevice.GetProtocolParameter;
		}


		/// <summary>
		/// Finds the device over the specified transport and connects to it
		/// </summary>
		public void Connect(XDOP.Transport.ITransport transportObject, XDOP.Core.ProtocolOptions protocolParameter) {
			// FindByType takes a list of transports, so the single transport is wrapped in a
			// one-element list below.
			XDOP.Level2.IDeviceFinder finder = XDOP.Level2.DeviceFinder.GetInstance;

			System.Collections.Generic.List<XDOP.Transport.ITransport> transportObjectList = new System.Collections.Generic.List<XDOP.Transport.ITransport>();
			transportObjectList.Add( transportObject );

			// Only the first device the search yields is used; any further matches are ignored.
			System.Collections.Generic.IEnumerator<XDOP.Level2.IDevice> deviceEnum = finder.FindByType( new System.Uri( "urn:schemas-syneza-de:device:HBS-E2:1" ), transportObjectList, protocolParameter ).GetEnumerator();
			if( !deviceEnum.MoveNext() ) {
				throw new Exception( "No device found" );
			}
			MyXDOPDevice = deviceEnum.Current;

			// Guards against a search that yields an element which is itself null.
			if( MyXDOPDevice == null ) {
				string descStr = "";
				throw new Exception( "No device found: " + descStr );
			}

			// create service instances
			foreach( XDOP.Level2.IService XDOPService in MyXDOPDevice.Services ) {
				CodeGenerator.IServiceObjectHBSE2 SVCObj = null;

				if( XDOPService.Id == "urn:schemas-syneza-de:serviceId:HBSControl" ) {
					// A ServiceTypeIdentifier without any colon aborts Connect with an exception.
					// MyXDOPDevice stays set, and any wrappers added so far remain in the map.
					int idx = XDOPService.ServiceTypeIdentifier.LastIndexOf( ":" );
					if( idx < 0 ) {
						throw new Exception( "service type string is incorrect" );
					}

					string serviceType = XDOPService.ServiceTypeIdentifier.Substring( 0, idx );
					string vstr = XDOPService.ServiceTypeIdentifier.Substring( idx + 1 );

					if( SVCObj == null ) {
						SVCObj = new XDOP.pelletec.service.HBSControl( XDOPService );
					}
				}

				if( XDOPService.Id == "urn:schemas-syneza-de:serviceId:HBSDiagnostics" ) {
					int idx = XDOPService.ServiceTypeIdentifier.LastIndexOf( ":" );
					if( idx < 0 ) {
						throw new Exception( "service type string is incorrect" );
					}

					string serviceType = XDOPService.ServiceTypeIdentifier.Substring( 0, idx );
					string vstr = XDOPService.ServiceTypeIdentifier.Substring( idx + 1 );

					if( SVCObj == null ) {
						SVCObj = new XDOP.pelletec.service.HBSDiagnostics( XDOPService );
					}
				}

				if( XDOPService.Id == "urn:schemas-syneza-de:serviceId:HBSSetup" ) {
					int idx = XDOPService.ServiceTypeIdentifier.LastIndexOf( ":" );
					if( idx < 0 ) {
						throw new Exception( "service type string is incorrect" );
					}

					string serviceType = XDOPService.ServiceTypeIdentifier.Substring( 0, idx );
					string vstr = XDOPService.ServiceTypeIdentifier.Substring( idx + 1 );

					if( SVCObj == null ) {
						SVCObj = new XDOP.pelletec.service.HBSSetup( XDOPService );
					}
				}

				// This id is compared as a bare name, not in the urn form used for the other three
				// services.
				if( XDOPService.Id == "HBSExtension" ) {
					int idx = XDOPService.ServiceTypeIdentifier.LastIndexOf( ":" );
					if( idx < 0 ) {
						throw new Exception( "service type string is incorrect" );
					}

					string serviceType = XDOPService.ServiceTypeIdentifier.Substring( 0, idx );
					string vstr = XDOPService.ServiceTypeIdentifier.Substring( idx + 1 );

					if( SVCObj == null ) {
						SVCObj = new XDOP.pelletec.service.HBSE2Extension( XDOPService );
					}
				}

				if( SVCObj != null ) {
					// Dictionary.Add throws ArgumentException on a duplicate key. A device
					// reporting the same id twice, or a second Connect without Disconnect in
					// between, therefore fails here. Unlike Connect(IDevice), this overload does
					// not demand all four services.
					MyServiceObjects.Add( SVCObj.ServiceId, SVCObj );
				}
			}
		}

		/// <summary>
		/// Disconnects a previously connected device instance
		/// </summary>
		public void Disconnect() {
			// Also works when not connected; in that case only clearing the map has an effect.
			if( MyXDOPDevice != null ) {
				MyXDOPDevice.Dispose();
			}
			MyXDOPDevice = null;
			MyServiceObjects.Clear();
		}

		/// <summary>
		/// Gets or sets the lazy loading flag; it can only be set before connecting to a device
		/// </summary>
		public bool LazyLoading {
			get {
				return MyLazyLoading;
			}
			set {
				// The check is against MyXDOPDevice, so the flag becomes settable again after
				// Disconnect. It does not become settable after DisposeDevice, which keeps the
				// reference.
				if( MyXDOPDevice != null ) {
					throw new Exception( "Lazy loading can only be set before connecting to a device" );
				}
				MyLazyLoading = value;
			}
		}

		/// <summary>
		/// Gets or sets the flag for accepting devices with higher versions than the version of this class
		/// </summary>
		public bool AcceptNewerVersions {
			get {
				return MyAcceptNewerVersions;
			}
			set {
				MyAcceptNewerVersions = value;
			}
		}

		/// <summary>
		/// Gets or sets the flag for accepting devices with lower versions than the version of this class
		/// </summary>
		public bool AcceptOlderVersions {
			get {
				return MyAcceptOlderVersions;
			}
			set {
				MyAcceptOlderVersions = value;
			}
		}

		/// <summary>
		/// Null means unconnected; most members test this before forwarding.
		/// </summary>
		private XDOP.Level2.IDevice MyXDOPDevice;
		private bool MyLazyLoading;
		private bool MyAcceptNewerVersions;
		private bool MyAcceptOlderVersions;
		
		private void init() {
		}

		/// <summary>
		/// Keyed by each wrapper's ServiceId. Both Connect overloads fill it, and only Disconnect
		/// empties it.
		/// </summary>
		System.Collections.Generic.Dictionary<string, CodeGenerator.IServiceObjectHBSE2> MyServiceObjects =
			new System.Collections.Generic.Dictionary<string, CodeGenerator.IServiceObjectHBSE2>();

		public HBS_E2_1() {
			init();
		}

		
				
		/// <summary>
		/// Connects to the specified IDevice instance
		/// </summary>
		public void Connect( XDOP.Level2.IDevice device ) {
			// Takes the device as given, without the finder and without validating
			// ServiceTypeIdentifier. A null device makes the foreach below throw
			// NullReferenceException.
			MyXDOPDevice = device;
				
			foreach( XDOP.Level2.IService XDOPService in MyXDOPDevice.Services ) {
				CodeGenerator.IServiceObjectHBSE2 SVCObj = null;
												
				if( XDOPService.Id == "urn:schemas-syneza-de:serviceId:HBSControl" ) {
					SVCObj = new XDOP.pelletec.service.HBSControl( XDOPService );
				}
								
				if( XDOPService.Id == "urn:schemas-syneza-de:serviceId:HBSDiagnostics" ) {
					SVCObj = new XDOP.pelletec.service.HBSDiagnostics( XDOPService );
				}
								
				if( XDOPService.Id == "urn:schemas-syneza-de:serviceId:HBSSetup" ) {
					SVCObj = new XDOP.pelletec.service.HBSSetup( XDOPService );
				}
								
				if( XDOPService.Id == "HBSExtension" ) {
					SVCObj = new XDOP.pelletec.service.HBSE2Extension( XDOPService );
				}
								
				if( SVCObj != null ) {
					MyServiceObjects.Add( SVCObj.ServiceId, SVCObj );
				}
			}

			// This overload requires all four services. A missing one throws after MyXDOPDevice
			// and the wrappers found so far are already stored, so the object stays partly
			// connected until Disconnect.
			if( !MyServiceObjects.ContainsKey( "urn:schemas-syneza-de:serviceId:HBSControl" ) ) {
				throw new Exception( "service id not found: device: 'urn:schemas-syneza-de:device:HBS-E2:1' service: 'urn:schemas-syneza-de:serviceId:HBSControl'" );
			}
			
			if( !MyServiceObjects.ContainsKey( "urn:schemas-syneza-de:serviceId:HBSDiagnostics" ) ) {
				throw new Exception( "service id not found: device: 'urn:schemas-syneza-de:device:HBS-E2:1' service: 'urn:schemas-syneza-de:serviceId:HBSDiagnostics'" );
			}
			
			if( !MyServiceObjects.ContainsKey( "urn:schemas-syneza-de:serviceId:HBSSetup" ) ) {
				throw new Exception( "service id not found: device: 'urn:schemas-syneza-de:device:HBS-E2:1' service: 'urn:schemas-syneza-de:serviceId:HBSSetup'" );
			}
			
			if( !MyServiceObjects.ContainsKey( "HBSExtension" ) ) {
				throw new Exception( "service id not found: device: 'urn:schemas-syneza-de:device:HBS-E2:1' service: 'HBSExtension'" );
			}
		}
		
		/// <summary>
		/// Disposes the underlying XDOPDevice
		/// </summary>
		public void DisposeDevice() {
			// Disposes the device but keeps the reference and the service map, so the connection
			// checks elsewhere still pass afterwards. Disconnect is the call that also resets that
			// state.
			if( MyXDOPDevice != null ) {
				MyXDOPDevice.Dispose();
			}
		}
	}
}
