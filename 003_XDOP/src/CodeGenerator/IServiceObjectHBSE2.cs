/*
 * Declares what each service wrapper reports: its version numbers, type, id and loading state,
 * plus a check against a given service type.
 */
namespace CodeGenerator {
	public interface IServiceObjectHBSE2 {
		int MajorVersion { get; }
		int MinorVersion { get; }
		string ServiceType { get; }
		string ServiceId { get; }
		void LoadService();
		bool ServiceLoaded { get; }
		bool IsServiceOfType(string serviceType);
	}
}
