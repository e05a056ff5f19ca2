/*
 * Wraps a 0x28-byte native treadmill record. The getters read its fields through Module1 calls,
 * getRecord exposes the raw pointer, and Dispose resets and frees the block before running the
 * base cleanup.
 */
namespace BrareRa
{
	using System;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using Microsoft.Win32.SafeHandles;


	public class TreadmillExerciseRecord : ExerciseRecord
	{
		private unsafe global::TreadmillExerciseRecord* m_nativeB2bTreadmill;


		private unsafe void ReleaseNativeTreadmillRecord()
		{
			global::TreadmillExerciseRecord* current = this.m_nativeB2bTreadmill;
			if (current != null)
			{
				global::TreadmillExerciseRecord* nativeRecord = current;
				// Reset runs before delete, and the field is cleared afterwards so a second
				// Dispose skips the block.
				Module1.ResetTreadmillRecord(nativeRecord);
				Module1.delete((void*)nativeRecord, 0x28);
				this.m_nativeB2bTreadmill = null;
			}
		}


		/// <summary>
		/// Returns IsTreadmillRecordValid's result directly, marshalled as a one-byte boolean.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool isRrEmpty()
		{
			return Module1.IsTreadmillRecordValid(this.m_nativeB2bTreadmill);
		}


		/// <summary>
		/// Each getter passes the stored pointer to one Module1 reader and returns its value
		/// unchanged; after Dispose that pointer is null.
		/// </summary>
		public unsafe float getInstantaneousSpeed()
		{
			return Module1.GetTreadmillSpeed(this.m_nativeB2bTreadmill);
		}


		public unsafe float getTotalDistance()
		{
			return Module1.GetTreadmillDistance(this.m_nativeB2bTreadmill);
		}


		public unsafe float getInclination()
		{
			return Module1.GetTreadmillIncline(this.m_nativeB2bTreadmill);
		}


		public unsafe UInt16 getHeartRate()
		{
			return Module1.GetTreadmillCadence(this.m_nativeB2bTreadmill);
		}


		public unsafe UInt16 getElapsedTime()
		{
			return Module1.GetTreadmillPower(this.m_nativeB2bTreadmill);
		}


		public unsafe UInt16 getTotalEnergy()
		{
			return Module1.GetTreadmillHeartRate(this.m_nativeB2bTreadmill);
		}


		/// <summary>
		/// This pointer is handed to TelriZo.feedExerciseRecord. It is valid only until this
		/// record is disposed.
		/// </summary>
		public unsafe global::TreadmillExerciseRecord* getRecord()
		{
			return this.m_nativeB2bTreadmill;
		}


		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// The try/finally makes base.Dispose(true) run even if the native release throws.
				try
				{
					this.ReleaseNativeTreadmillRecord();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				// The base Dispose is empty, so the false path releases nothing.
				base.Dispose(false);
			}
		}
	}
}
