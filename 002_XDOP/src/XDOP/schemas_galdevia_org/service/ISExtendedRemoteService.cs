namespace XDOP.schemas_galdevia_org.service
{
	using System;
	using XDOP.Core;
	using XDOP.Core.Exception;
	using XDOP.Level2;
	using XDOP.Transport;
	using CodeGenerator;

	/// <summary>
	/// Each delegate sends the new value of the attribute it is named after.
	/// </summary>
	public delegate void OnChangeExtendedRemoteServiceRFID (string newValue);
	public delegate void OnChangeExtendedRemoteServiceTerminalLanguage (string newValue);
	public delegate void OnChangeExtendedRemoteServicePermissions (string newValue);
	public delegate void OnChangeExtendedRemoteServiceRequestedProfileResult (Byte  newValue);

	/// <summary>
	/// Typed access to the ExtendedRemote service: RFID, terminal language, permissions and the
	/// result of a requested profile.
	/// </summary>
	public interface ISExtendedRemoteService: IServiceObjectV4
	{
		// Events, Constants, Service Functions, Attributes
		
		// Service Attributes (direct access)
        #region Service Attributes

        // Service attributes
        String RFID { get; }
		event OnChangeExtendedRemoteServiceRFID RFIDChanged;

        // Service attributes
        String TerminalLanguage { get; }
		event OnChangeExtendedRemoteServiceTerminalLanguage TerminalLanguageChanged;

        // Service attributes
        String Permissions { get; }
		event OnChangeExtendedRemoteServicePermissions PermissionsChanged;

        // Service attributes
        Byte RequestedProfileResult { get; }
		/// <summary>
		/// Raised with the new result of a profile requested from the device.
		/// </summary>
		event OnChangeExtendedRemoteServiceRequestedProfileResult RequestedProfileResultChanged;
#endregion

		// Service methods
		/// <summary>
		/// This function sets the event mask value (npossible event names are service dependent)
		/// </summary>
		/// <param name="EventMask">
		/// string
		/// </param>
		void SetEventMask(string EventMask);
		/// <param name="message">
		/// string
		/// message to show.
		/// </param>
		/// <param name="displayTime">
		/// byte
		/// time to show the message. 0 for infinity.
		/// </param>
		void ShowUserMessage(string message,Byte displayTime);
		/// <summary>
		/// Shows an image on the touchterminal
		/// </summary>
		/// <param name="imageToShow">
		/// byte[]
		/// content of image or reference?
		/// </param>
		/// <param name="displayTime">
		/// byte
		/// time to show the image. 0 for infinity.
		/// </param>
		void ShowUserImage(Byte[] imageToShow,Byte displayTime);
		/// <summary>
		/// Start profile
		/// </summary>
		/// <param name="profileXML">
		/// string
		/// file reference or XML-String
		/// </param>
		void StartProfile(string profileXML);
		/// <param name="extSoftwareName">
		/// string
		/// id of external software
		/// </param>
		/// <param name="requestedPermissions">
		/// string
		/// XML string containing requested permissions
		/// </param>
		void RequestPermissions(string extSoftwareName,string requestedPermissions);
		/// <summary>
		/// Choose user for upcoming exercise sessions.
		/// </summary>
		void SetPersonData(string Name, string PatientID);
		/// <summary>
		/// Resets the device interval/total times of the chosen type (maintenance, exercise hour for time only)
		/// </summary>
		void ResetInterval(Byte type);

	}
}
