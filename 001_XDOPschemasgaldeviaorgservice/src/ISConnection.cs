using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISConnection : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegateServiceConnection connectEventCallback { set; get; }
		disconnectEventCallbackDelegateServiceConnection disconnectEventCallback { set; get; }
		pairingEventCallbackDelegate pairingEventCallback { set; get; }
		/// <summary>
		/// Connect to a bluetooth device
		/// </summary>
		/// <param name="Address">
		/// [-] Bluetooth address
		/// </param>
		void connect(string Address);
		/// <summary>
		/// Disconnect from a bluetooth device
		/// </summary>
		/// <param name="Address">
		/// [-] Bluetooth address
		/// </param>
		void disconnect(string Address);
		/// <summary>
		/// Disconnect all active connections
		/// </summary>
		void disconnectAll();
		/// <summary>
		/// Bond with a Bluetooth device
		/// </summary>
		/// <param name="Address">
		/// [-] Bluetooth address
		/// </param>
		void bond(string Address);
		/// <summary>
		/// Confirms the passkey called passive pairing (unused now)
		/// </summary>
		/// <param name="Address">
		/// [-] Bluetooth address
		/// </param>
		/// <param name="Passkey">
		/// [-] Passkey
		/// </param>
		/// <param name="Bond">
		/// [-] Bond
		/// </param>
		void confirmPairing(string Address, UInt32 Passkey, Boolean Bond);
		/// <summary>
		/// Deletes a bond
		/// </summary>
		/// <param name="Address">
		/// [-] Bluetooth address
		/// </param>
		void deleteBond(string Address);
		/// <summary>
		/// Deletes all the bonds
		/// </summary>
		void deleteAllBonds();
	}
}
