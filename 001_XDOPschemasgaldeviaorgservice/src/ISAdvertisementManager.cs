using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISAdvertisementManager : CodeGenerator.IServiceObjectBLE
	{
		startEventCallbackDelegate startEventCallback { set; get; }
		stopEventCallbackDelegate stopEventCallback { set; get; }
		/// <summary>
		/// Start advertising and connecting.
		/// </summary>
		/// <param name="Enable">
		/// [-] Enable the advertisement
		/// </param>
		void setEnabled(Boolean Enable);
		/// <summary>
		/// Set the service UUID for advertisement
		/// </summary>
		/// <param name="Appearance">
		/// [-] UUID
		/// </param>
		void setAppearance(UInt16 Appearance);
		/// <summary>
		/// Set the service UUID for advertisement
		/// </summary>
		/// <param name="UUIDs">
		/// [-] UUID list
		/// </param>
		void setServiceUUIDs(Byte[] UUIDs);
		/// <summary>
		/// Set the complete name for the service
		/// </summary>
		/// <param name="Name">
		/// [-] Name
		/// </param>
		void setCompleteName(string Name);
	}
}
