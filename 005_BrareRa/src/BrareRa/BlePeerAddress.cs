/*
 * Handles a peer address the same way as the own-address wrapper: the constructor allocates and
 * initialises it, isValid uses the shared address validity call, and Dispose resets and then frees
 * it.
 */
namespace BrareRa
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using Microsoft.Win32.SafeHandles;


	/// <summary>
	/// Owns a 0x28-byte native peer address. Instances of this type are passed to the BLE callbacks
	/// of TelriZo.
	/// </summary>
	public class BlePeerAddress : IDisposable
	{
		private unsafe global::BlePeerAddress* m_blePeerAddress;


		public unsafe BlePeerAddress()
			 
		{
			 
			global::BlePeerAddress* memory = (global::BlePeerAddress*)Module1.AllocateMemory(0x28);
			try
			{
				// A null allocation leaves the field null, so the release step skips it.
				if (memory != null)
				{
					this.m_blePeerAddress = Module1.InitPeerAddress(memory);
				}
				else
				{
					this.m_blePeerAddress = (global::BlePeerAddress*)0L;
				}
			}
			catch
			{
				Module1.delete((void*)memory, 0x28);
				throw;
			}
		}


		private unsafe void ReleaseNativePeerAddress()
		{
			global::BlePeerAddress* current = this.m_blePeerAddress;
			if (current != null)
			{
				global::BlePeerAddress* nativeAddress = current;
				Module1.ResetPeerAddress(nativeAddress);
				Module1.delete((void*)nativeAddress, 0x28);
				// The field is cleared after the free, so a repeated Dispose sees null and does
				// nothing.
				this.m_blePeerAddress = (global::BlePeerAddress*)0L;
			}
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool isValid()
		{
			// The pointer is cast to BleAddress*, so this is the same validity check the
			// own-address wrapper uses.
			return Module1.IsAddressValid((BleAddress*)this.m_blePeerAddress);
		}


		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseNativePeerAddress();
			}
		}


		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
