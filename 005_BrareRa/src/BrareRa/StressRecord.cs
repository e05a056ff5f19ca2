/*
 * Wraps a native stress record pointer, exposes it raw, and resets and frees its 0x10-byte block
 * on Dispose.
 */
namespace BrareRa
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using Microsoft.Win32.SafeHandles;


	public class StressRecord : IDisposable
	{
		private unsafe global::StressRecord* m_nativStressRecord;


		private unsafe void ReleaseNativeStressRecord()
		{
			global::StressRecord* current = this.m_nativStressRecord;
			if (current != null)
			{
				global::StressRecord* nativeStressRecord = current;
				// The field is nulled before the reset and free, so repeated Dispose calls release
				// nothing twice.
				this.m_nativStressRecord = null;
				Module1.ResetStressRecord(nativeStressRecord);
				Module1.delete((void*)nativeStressRecord, 0x10);
			}
		}


		/// <summary>
		/// Returns the pointer itself, which stops being usable once this object is disposed and
		/// the field is nulled.
		/// </summary>
		public unsafe global::StressRecord* getNativStressRecord()
		{
			return this.m_nativStressRecord;
		}


		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseNativeStressRecord();
			}
		}


		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
