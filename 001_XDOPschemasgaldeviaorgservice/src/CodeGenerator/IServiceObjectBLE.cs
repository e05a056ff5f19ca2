namespace CodeGenerator
{
    using System;


	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface IServiceObjectBLE
	{
		/// <summary>
		/// Returns the major version of the XDOP Service
		/// </summary>
		Int32 MajorVersion { get; }
		/// <summary>
		/// Returns the minor version of the XDOP Service
		/// </summary>
		Int32 MinorVersion { get; }
		/// <summary>
		/// Returns the service type of the XDOP Service
		/// </summary>
		String ServiceType { get; }
		/// <summary>
		/// Returns the service identifier of the XDOP Service
		/// </summary>
		String ServiceId { get; }
		/// <summary>
		/// This method will block till the XDOP service is loaded
		/// </summary>
		void LoadService();
		/// <summary>
		/// This parameter will be true, if the service is loaded
		/// </summary>
		Boolean ServiceLoaded { get; }
		/// <summary>
		/// Returns truw if the servie is compatible to the service codegenerator
		/// </summary>
		/// <param name="serviceType"> Service type</param>
		/// <returns></returns>
		Boolean IsServiceOfType(string serviceType);
	}
}
