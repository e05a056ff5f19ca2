using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISBatteryCentral : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegate connectEventCallback { set; get; }
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		levelEventCallbackDelegate levelEventCallback { set; get; }
		/// <summary>
		/// Enable or disable level notifications
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Enable">
		/// [-] Flag to enable or disable
		/// </param>
		void enableLevelNotify(UInt32 Id, Boolean Enable);
		/// <summary>
		/// Read attribute value
		/// This operation can only be completed if the connection is bonded
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Level">
		/// [-] Battery level (0-100)
		/// </param>
		void readLevel(UInt32 Id, ref Byte Level);
	}
}
