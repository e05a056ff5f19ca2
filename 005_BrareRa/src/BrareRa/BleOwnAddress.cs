/*
 * Owns one 0x28-byte native own-address block for its lifetime. The constructor allocates and
 * initialises it, isValid queries it, and Dispose resets and frees it at most once.
 */
namespace BrareRa
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using Microsoft.Win32.SafeHandles;


	public class BleOwnAddress : IDisposable
	{
		private unsafe global::BleOwnAddress* m_bleOwnAddress;


		public unsafe BleOwnAddress()
			 
		{
			 
			global::BleOwnAddress* memory = (global::BleOwnAddress*)Module1.AllocateMemory(0x28);
			try
			{
				// If AllocateMemory returned null, the field stays null and the later release does
				// nothing.
				if (memory != null)
				{
					this.m_bleOwnAddress = Module1.InitOwnAddress(memory);
				}
				else
				{
					this.m_bleOwnAddress = (global::BleOwnAddress*)0L;
				}
			}
			catch
			{
				Module1.delete((void*)memory, 0x28);
				throw;
			}
		}


		private unsafe void ReleaseNativeOwnAddress()
		{
			global::BleOwnAddress* current = this.m_bleOwnAddress;
			if (current != null)
			{
				global::BleOwnAddress* nativeAddress = current;
				// Clearing the field before the reset and the delete means a second Dispose finds
				// null and frees nothing twice.
				this.m_bleOwnAddress = (global::BleOwnAddress*)0L;
				Module1.ResetOwnAddress(nativeAddress);
				Module1.delete((void*)nativeAddress, 0x28);
			}
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool isValid()
		{
			return Module1.IsAddressValid((BleAddress*)this.m_bleOwnAddress);
		}


		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseNativeOwnAddress();
			}
		}


		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
