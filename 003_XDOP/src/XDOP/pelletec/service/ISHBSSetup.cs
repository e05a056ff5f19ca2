/*
 * Declares the setup service contract. Most settings form a Get/Set pair where Get returns through
 * ref parameters and Set takes the same types by value. GetVersion, Reset and the three Update
 * methods have no counterpart, and UpdateData takes a raw byte array.
 */
namespace XDOP.pelletec.service {
	public interface ISHBSSetup : CodeGenerator.IServiceObjectHBSE2 {

		// device specific functions
		void GetVersion( ref string ID, ref string version, ref string build );
		void GetSN( ref uint num );
		void SetSN( uint num );
		void GetFieldAdj( ref ushort factor );
		void SetFieldAdj( ushort factor );
		void GetBaseFrictionOffset( ref short offset );
		void SetBaseFrictionOffset( short offset );
		void GetSlip( ref byte _value, ref ushort torque );
		void SetSlip( byte _value, ushort torque );
		void GetTmRatio( ref ushort ratio );
		void SetTmRatio( ushort ratio );
		void GetCalTable( ref byte index );
		void SetCalTable( byte index );
		void GetIsoPID( ref float scale, ref float pValue, ref float iValue, ref float dValue );
		void SetIsoPID( float scale, float pValue, float iValue, float dValue );
		void Reset();
		void UpdateInit();
		void UpdateData( byte[] data );
		void UpdateEnd();
	}
}
