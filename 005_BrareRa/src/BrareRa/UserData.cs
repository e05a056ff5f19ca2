/*
 * Owns a 0x10-byte native user-data block, filled in one of three ways: copied from a native
 * pointer, taken from another UserData through its getNativeUserData, or created fresh. Every
 * getter passes the block to one Module1 reader, reset clears it in place, and Dispose resets and
 * frees it. Each constructor frees its allocation and rethrows if the fill step throws, so a
 * failed construction leaks nothing.
 */
namespace BrareRa
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using Microsoft.Win32.SafeHandles;


	public sealed partial class UserData : IDisposable
	{
		private unsafe global::UserData* m_nativeUserData;


		/// <summary>
		/// Fills the new block from _userData through CopyUserData; the field ends up holding
		/// whatever pointer that call returns.
		/// </summary>
		public unsafe UserData(global::UserData* _userData)
			 
		{
			 
			// Starting null means a null allocation or a throwing fill leaves nothing for
			// ReleaseNativeUserData to free.
			this.m_nativeUserData = null;
			global::UserData* memory = (global::UserData*)Module1.AllocateMemory(0x10);
			try
			{
				if (memory != null)
				{
					this.m_nativeUserData = Module1.CopyUserData(memory, _userData);
				}
				else
				{
					this.m_nativeUserData = (global::UserData*)0L;
				}
			}
			catch
			{
				Module1.delete((void*)memory, 0x10);
				throw;
			}
		}


		/// <summary>
		/// When the allocation succeeded, a null _userData makes the getNativeUserData call throw
		/// inside the try, so the fresh block is deleted and a NullReferenceException reaches the
		/// caller.
		/// </summary>
		public unsafe UserData(BrareRa.UserData _userData)
			 
		{
			 
			this.m_nativeUserData = null;
			global::UserData* memory = (global::UserData*)Module1.AllocateMemory(0x10);
			try
			{
				if (memory != null)
				{
					// The source object fills this block, and the pointer it returns becomes the
					// one owned here.
					this.m_nativeUserData = _userData.getNativeUserData(memory);
				}
				else
				{
					this.m_nativeUserData = (global::UserData*)0L;
				}
			}
			catch
			{
				Module1.delete((void*)memory, 0x10);
				throw;
			}
		}


		public unsafe UserData()
			 
		{
			 
			this.m_nativeUserData = null;
			global::UserData* memory = (global::UserData*)Module1.AllocateMemory(0x10);
			try
			{
				if (memory != null)
				{
					this.m_nativeUserData = Module1.CreateUserData(memory);
				}
				else
				{
					this.m_nativeUserData = (global::UserData*)0L;
				}
			}
			catch
			{
				Module1.delete((void*)memory, 0x10);
				throw;
			}
		}


		private unsafe void ReleaseNativeUserData()
		{
			global::UserData* current = this.m_nativeUserData;
			if (current != null)
			{
				global::UserData* nativeUserData = current;
				// ResetUserData runs before the 0x10-byte delete, and the field is cleared last so
				// a repeated disposal does nothing.
				Module1.ResetUserData(nativeUserData);
				Module1.delete((void*)nativeUserData, 0x10);
				this.m_nativeUserData = null;
			}
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool isUserValid()
		{
			return Module1.IsUserValid(this.m_nativeUserData);
		}


		/// <summary>
		/// Calls ResetUser and keeps the block allocated, unlike disposal, which resets through
		/// ResetUserData and then frees the block.
		/// </summary>
		public unsafe void reset()
		{
			Module1.ResetUser(this.m_nativeUserData);
		}


		/// <summary>
		/// The getters are thin forwards, and the Module1 function each one calls decides the
		/// value: for example, getAge reads GetUserByte and getWeight reads GetUserId as a UInt32.
		/// After Dispose they pass null.
		/// </summary>
		public unsafe byte getAge()
		{
			return Module1.GetUserByte(this.m_nativeUserData);
		}


		public unsafe UInt16 getYearOfBirth()
		{
			 
			return Module1.GetUserCode(this.m_nativeUserData);
		}


		public unsafe byte getMonthOfBirth()
		{
			return Module1.GetUserFlag(this.m_nativeUserData);
		}


		public unsafe byte getDayOfMonthOfBirth()
		{
			return Module1.GetUserLevel(this.m_nativeUserData);
		}


		/// <summary>
		/// The cast to UserGender does no range check, so a returned number outside the enum's
		/// members becomes an unnamed enum value.
		/// </summary>
		public unsafe BrareRa.UserGender getGender()
		{
			return (BrareRa.UserGender)Module1.GetUserGender(this.m_nativeUserData);
		}


		public unsafe UInt32 getWeight()
		{
			return Module1.GetUserId(this.m_nativeUserData);
		}


		public unsafe byte getHeight()
		{
			return Module1.GetUserAge(this.m_nativeUserData);
		}


		public unsafe byte getVo2Max()
		{
			return Module1.GetUserHeightUnit(this.m_nativeUserData);
		}


		public unsafe UInt16 getHrMax()
		{
			return Module1.GetUserHeight(this.m_nativeUserData);
		}


		public unsafe UInt16 getHrRest()
		{
			return Module1.GetUserWeight(this.m_nativeUserData);
		}


		public unsafe UInt16 getHrMaxRecommended()
		{
			return Module1.GetUserStride(this.m_nativeUserData);
		}


		public unsafe UInt16 getAerobicThreshold()
		{
			return Module1.GetUserRestingHeartRate(this.m_nativeUserData);
		}


		public unsafe UInt16 getAnaerobicThreshold()
		{
			return Module1.GetUserMaxHeartRate(this.m_nativeUserData);
		}


		/// <summary>
		/// Uses the same unchecked enum cast as getGender, here to SportType.
		/// </summary>
		public unsafe BrareRa.SportType getSportTypeForAerobicAndAnaerobicThresholds()
		{
			return (BrareRa.SportType)Module1.GetUserSportType(this.m_nativeUserData);
		}


		public unsafe UInt16 getYearOfThresholdAssessment()
		{
			return Module1.GetUserVo2Max(this.m_nativeUserData);
		}


		public unsafe byte getMonthOfThresholdAssessment()
		{
			return Module1.GetUserTrainingLevel(this.m_nativeUserData);
		}


		public unsafe byte getDayOfMonthOfThresholdAssessment()
		{
			return Module1.GetUserFitnessLevel(this.m_nativeUserData);
		}


		public unsafe UInt16 getWaistCircumference()
		{
			return Module1.GetUserGoalSteps(this.m_nativeUserData);
		}


		public unsafe UInt16 getHipCircumference()
		{
			return Module1.GetUserGoalDistance(this.m_nativeUserData);
		}


		public unsafe UInt16 getFatBurnHeartRateLowerLimit()
		{
			return Module1.GetUserGoalCalories(this.m_nativeUserData);
		}


		public unsafe UInt16 getFatBurnHeartRateUpperLimit()
		{
			return Module1.GetUserGoalTime(this.m_nativeUserData);
		}


		public unsafe UInt16 getAerobicHeartRateLowerLimit()
		{
			return Module1.GetUserGoalHeartRate(this.m_nativeUserData);
		}


		public unsafe UInt16 getAerobicHeartRateUpperLimit()
		{
			return Module1.GetUserGoalPower(this.m_nativeUserData);
		}


		public unsafe UInt16 getAnaerobicHeartRateLowerLimit()
		{
			return Module1.GetUserGoalCadence(this.m_nativeUserData);
		}


		public unsafe UInt16 getAnaerobicHeartRateUpperLimit()
		{
			return Module1.GetUserGoalSpeed(this.m_nativeUserData);
		}


		public unsafe UInt16 getFiveHeartRateLimitsVeryLightToLightLimit()
		{
			return Module1.GetUserGoalIncline(this.m_nativeUserData);
		}


		public unsafe UInt16 getFiveHeartRateLimitsLightToModerateLimit()
		{
			return Module1.GetUserGoalResistance(this.m_nativeUserData);
		}


		public unsafe UInt16 getFiveHeartRateLimitsModerateToHardLimit()
		{
			return Module1.GetUserGoalLaps(this.m_nativeUserData);
		}


		public unsafe UInt16 getFiveHeartRateLimitsHardToMaximumLimit()
		{
			return Module1.GetUserGoalRounds(this.m_nativeUserData);
		}


		public unsafe UInt16 getThreeHeartRateLimitsLightToModerateLimit()
		{
			return Module1.GetUserGoalSets(this.m_nativeUserData);
		}


		public unsafe UInt16 getThreeHeartRateLimitsModerateToHardLimit()
		{
			return Module1.GetUserGoalReps(this.m_nativeUserData);
		}


		public unsafe UInt16 getTwoHeartRateLimitFatBurnToFitnessLimit()
		{
			return Module1.GetUserGoalStrokes(this.m_nativeUserData);
		}


		/// <summary>
		/// This method is not virtual, because the class is sealed and nothing can override it.
		/// </summary>
		protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseNativeUserData();
			}
		}


		/// <summary>
		/// Releases the native block and suppresses finalization; calling it twice does nothing
		/// more, because the field is null after the first release.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
