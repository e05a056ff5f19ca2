/*
 * Declares the diagnostics service contract on top of the common service interface. Event masks
 * are read through ref parameters and written by value, in two separate pairs. The rest is twenty
 * read-only properties, each followed by an event whose delegate takes the same type as the
 * property: mostly float, with ushort, string and byte for a few. Handlers receive that value as
 * newValue.
 */
namespace XDOP.pelletec.service {
	/// <summary>
	/// Each delegate is tied to exactly one event below by name and parameter type, so renaming one
	/// or changing its type means changing the matching event and property together.
	/// </summary>
	public delegate void OnChangeHBSDiagnosticsAlgoLogStr( string newValue );

	public delegate void OnChangeHBSDiagnosticsBCBits( byte newValue );

	public delegate void OnChangeHBSDiagnosticsDebug( ushort newValue );

	public delegate void OnChangeHBSDiagnosticsFreqGen( float newValue );

	public delegate void OnChangeHBSDiagnosticsIBackupIn( float newValue );

	public delegate void OnChangeHBSDiagnosticsIBackupOut( float newValue );

	public delegate void OnChangeHBSDiagnosticsIFieldAct( float newValue );

	public delegate void OnChangeHBSDiagnosticsIFieldSet( float newValue );

	public delegate void OnChangeHBSDiagnosticsIGen( float newValue );

	public delegate void OnChangeHBSDiagnosticsILoad( float newValue );

	public delegate void OnChangeHBSDiagnosticsPWMField( ushort newValue );

	public delegate void OnChangeHBSDiagnosticsPWMGen( ushort newValue );

	public delegate void OnChangeHBSDiagnosticsPowerFlags( ushort newValue );

	public delegate void OnChangeHBSDiagnosticsTemperature( float newValue );

	public delegate void OnChangeHBSDiagnosticsU60Act( float newValue );

	public delegate void OnChangeHBSDiagnosticsUBattCap( float newValue );

	public delegate void OnChangeHBSDiagnosticsUGenDC( float newValue );

	public delegate void OnChangeHBSDiagnosticsUTHDrive( float newValue );

	public delegate void OnChangeHBSDiagnosticsUref( float newValue );

	public delegate void OnChangeHBSDiagnosticsVarLogStr( string newValue );

	public interface ISHBSDiagnostics : CodeGenerator.IServiceObjectHBSE2 {

		// device specific functions
		void GetEventMask( ref ushort mask );
		/// <summary>
		/// SetEventMask writes the kind of value that GetEventMask returns through its ref
		/// argument; being ref, that argument must be an initialised variable at the call site.
		/// </summary>
		void SetEventMask( ushort mask );
		void GetEventMask1( ref ushort mask );
		/// <summary>
		/// A second mask pair with the same shape as the first; nothing in the interface links the
		/// two masks.
		/// </summary>
		void SetEventMask1( ushort mask );

		// device specific properties
		string AlgoLogStr {
			get;
		}

		/// <summary>
		/// AlgoLogStr and VarLogStr are the only string-valued members, so their handlers receive
		/// strings rather than numbers.
		/// </summary>
		event OnChangeHBSDiagnosticsAlgoLogStr AlgoLogStrChanged;

		// device specific properties
		ushort Debug {
			get;
		}

		event OnChangeHBSDiagnosticsDebug DebugChanged;

		// device specific properties
		float FreqGen {
			get;
		}

		event OnChangeHBSDiagnosticsFreqGen FreqGenChanged;

		// device specific properties
		float IFieldAct {
			get;
		}

		event OnChangeHBSDiagnosticsIFieldAct IFieldActChanged;

		// device specific properties
		float IFieldSet {
			get;
		}

		event OnChangeHBSDiagnosticsIFieldSet IFieldSetChanged;

		// device specific properties
		float IGen {
			get;
		}

		event OnChangeHBSDiagnosticsIGen IGenChanged;

		// device specific properties
		float ILoad {
			get;
		}

		event OnChangeHBSDiagnosticsILoad ILoadChanged;

		// device specific properties
		ushort PowerFlags {
			get;
		}

		/// <summary>
		/// PowerFlags, Debug, PWMField and PWMGen are ushort; the remaining numeric readings are
		/// float apart from BCBits.
		/// </summary>
		event OnChangeHBSDiagnosticsPowerFlags PowerFlagsChanged;

		// device specific properties
		ushort PWMField {
			get;
		}

		event OnChangeHBSDiagnosticsPWMField PWMFieldChanged;

		// device specific properties
		ushort PWMGen {
			get;
		}

		event OnChangeHBSDiagnosticsPWMGen PWMGenChanged;

		// device specific properties
		float Temperature {
			get;
		}

		event OnChangeHBSDiagnosticsTemperature TemperatureChanged;

		// device specific properties
		float U60Act {
			get;
		}

		event OnChangeHBSDiagnosticsU60Act U60ActChanged;

		// device specific properties
		float UGenDC {
			get;
		}

		event OnChangeHBSDiagnosticsUGenDC UGenDCChanged;

		// device specific properties
		float Uref {
			get;
		}

		event OnChangeHBSDiagnosticsUref UrefChanged;

		// device specific properties
		float UTHDrive {
			get;
		}

		event OnChangeHBSDiagnosticsUTHDrive UTHDriveChanged;

		// device specific properties
		string VarLogStr {
			get;
		}

		event OnChangeHBSDiagnosticsVarLogStr VarLogStrChanged;

		// device specific properties
		float UBattCap {
			get;
		}

		event OnChangeHBSDiagnosticsUBattCap UBattCapChanged;

		// device specific properties
		float IBackupIn {
			get;
		}

		event OnChangeHBSDiagnosticsIBackupIn IBackupInChanged;

		// device specific properties
		float IBackupOut {
			get;
		}

		event OnChangeHBSDiagnosticsIBackupOut IBackupOutChanged;

		// device specific properties
		byte BCBits {
			get;
		}

		/// <summary>
		/// BCBits is the only byte-valued property of this service.
		/// </summary>
		event OnChangeHBSDiagnosticsBCBits BCBitsChanged;
	}
}
