/*
 * Base record with no native state; its Dispose pattern lets subclasses release their own memory.
 */
namespace BrareRa
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using Microsoft.Win32.SafeHandles;


	public class ExerciseRecord : IDisposable
	{
		public ExerciseRecord()
		{ 
		}


		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}


		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
