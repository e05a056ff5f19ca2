/*
 * Declares BLE scan control with filters for name, address, UUID, appearance and manufacturer
 * data.
 */
using CodeGenerator;

namespace XDOP.schemas_galdevia_org.service
{
    public interface ISScan : IServiceObjectBLE
    {
		XDOP.schemas_galdevia_org.service.scanResultResponseCallbackDelegate ScanResultResponseCallback { get; set; }
		XDOP.schemas_galdevia_org.service.scanResultAdvResponseCallbackDelegate ScanResultAdvResponseCallback { get; set; }
		/// <summary>
		/// Return_Adv is matched by ScanResultAdvResponseCallback, which adds a raw data byte array
		/// to the address and names.
		/// </summary>
		void startScan(bool Passive, byte Speed, bool Return_Adv);
		void stopScan();
		/// <summary>
		/// Takes a single bool, Match_all, to set how the added filters are combined.
		/// </summary>
		void setScanFilterMode(bool Match_all);
		void addScanFilterName(string Name);
		void addScanFilterShortName(string ShortName);
		void addScanFilterAddress(byte Type, byte[] Address);
		void addScanFilterUUID(byte Type, byte[] UUID);
		void addScanFilterAppearance(ushort Appearance);
		void addScanFilterManufacturerData(byte[] ManufacturerData);
		void resetFilterScan();
    }
}
