namespace XDOP.schemas_galdevia_org.service
{
	using System;
	using XDOP.Core;
	using XDOP.Core.Exception;
	using XDOP.Level2;
	using XDOP.Transport;
	using CodeGenerator;

	/// <summary>
	/// Typed access to the Perturbation service: setting, starting and stopping profiles and
	/// switching between perturbation and high acceleration.
	/// </summary>
	public interface ISPerturbationService: IServiceObjectV4
	{
		// Events, Constants, Service Functions, Attributes
		
		// Service Attributes (direct access)
        #region Service Attributes

        // Service attributes
        Byte PerturbationState { get; }
		/// <summary>
		/// The names are crossed: the event declared next to PerturbationState is
		/// HighAccelerationStateChanged, and the reverse for the next pair.
		/// </summary>
		event OnChangePerturbationServiceState HighAccelerationStateChanged;

        // Service attributes
        Byte HighAccelerationState { get; }
		event OnChangePerturbationServiceState PerturbationStateChanged;

        // Service attributes
        Boolean ProfileRunning { get; }
		/// <summary>
		/// Raised with the new value of ProfileRunning.
		/// </summary>
		event OnChangePerturbationServiceProfileRunning ProfileRunningChanged;
#endregion

		// Service methods
		/// <summary>
		/// This method sets one profile
		/// </summary>
		/// <param name="ProfileIndex">
		/// byte
		/// The profile number to be set
		/// </param>
		/// <param name="Profile">
		/// string
		/// The Profilestring. Format:(Time, Speed, Acceleration, Elevation)
		/// </param>
		void SetProfile(Byte ProfileIndex,string Profile);
		/// <summary>
		/// This method starts the profile. .
		/// </summary>
		/// <param name="ProfileIndex">
		/// short
		/// The profileindex of the profile to start (0 to 5), OR -1 To start the profile running
		/// </param>
		void StartProfile(Int16 ProfileIndex);
		/// <summary>
		/// This method stops the profile.
		/// </summary>
		void StopProfile();
		/// <summary>
		/// This method enables the perturbation mode.
		/// </summary>
		void EnablePerturbation();
		/// <summary>
		/// This method enables the high acceleration function.
		/// </summary>
		void EnableHighAcceleration();
		/// <summary>
		/// This method disables the high acceleration function and perturbation.
		/// </summary>
		void DisableMode();
		/// <summary>
		/// This method gets the profile of a given index.
		/// </summary>
		/// <param name="ProfileIndex">
		/// byte
		/// The index of the profile to be got
		/// </param>
		/// <param name="Profile">
		/// string
		/// The set profile
		/// </param>
		void GetProfle(Byte ProfileIndex,ref string Profile);

	}
}
