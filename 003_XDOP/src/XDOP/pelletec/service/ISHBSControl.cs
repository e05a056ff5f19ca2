/*
 * Declares the control service contract. It has setter methods for field current, power, rev and
 * torque, GetMode returning two values through ref parameters with no matching setter, and
 * ResetFailsafe. Power, Rev and Torque are each a read-only ushort paired with an event whose
 * delegate takes a ushort.
 */
namespace XDOP.pelletec.service {
	public delegate void OnChangeHBSControlPower( ushort newValue );

	public delegate void OnChangeHBSControlRev( ushort newValue );

	public delegate void OnChangeHBSControlTorque( ushort newValue );

	public interface ISHBSControl : CodeGenerator.IServiceObjectHBSE2 {

		// device specific functions
		void GetMode( ref byte mode, ref ushort param );
		void SetFieldCurrent( ushort current );
		void SetPower( ushort power );
		void SetRev( ushort rev );
		void SetTorque( ushort torque );
		void ResetFailsafe();

		// device specific properties
		ushort Power {
			get;
		}

		event OnChangeHBSControlPower PowerChanged;

		// device specific properties
		ushort Rev {
			get;
		}

		event OnChangeHBSControlRev RevChanged;

		// device specific properties
		ushort Torque {
			get;
		}

		event OnChangeHBSControlTorque TorqueChanged;
	}
}
