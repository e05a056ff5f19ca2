/*
 * Declares the extension service contract: two commands, RJ45PowerOff and QiAllowed taking a bool,
 * plus five read-only properties, each paired with an event of matching type.
 */
namespace XDOP.pelletec.service {
	public delegate void OnChangeHBSE2ExtensionMuxState( byte newValue );

	public delegate void OnChangeHBSE2ExtensionQiCurrent( float newValue );

	public delegate void OnChangeHBSE2ExtensionQiState( byte newValue );
	/// <summary>
	/// SOC carries a byte like QiState and MuxState, while QiCurrent and UExtPS carry floats.
	/// </summary>
	public delegate void OnChangeHBSE2ExtensionSOC(byte newValue);

	public delegate void OnChangeHBSE2ExtensionUExtPS( float newValue );

	public interface ISHBSE2Extension : CodeGenerator.IServiceObjectHBSE2 {

		// device specific functions
		void RJ45PowerOff();
		void QiAllowed( bool allowed );

		// device specific properties
		byte QiState {
			get;
		}

		event OnChangeHBSE2ExtensionQiState QiStateChanged;

		// device specific properties
		float QiCurrent {
			get;
		}

		event OnChangeHBSE2ExtensionQiCurrent QiCurrentChanged;

		// device specific properties
		byte MuxState {
			get;
		}

		event OnChangeHBSE2ExtensionMuxState MuxStateChanged;

		// device specific properties
		float UExtPS {
			get;
		}

		event OnChangeHBSE2ExtensionUExtPS UExtPSChanged;

		// device specific properties
		byte SOC {
			get;
		}

		event OnChangeHBSE2ExtensionSOC SOCChanged;
	}
}
