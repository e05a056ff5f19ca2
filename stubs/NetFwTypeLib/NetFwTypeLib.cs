// Stand-in for the COM interop of the Windows firewall (NetFwTypeLib, the type library of
// FirewallAPI.dll, netfw.h in the Windows SDK), which is not served as a package and whose COM
// reference does not resolve on Linux. It declares, from the public SDK definitions, only the
// interfaces and enum members that UpdateMCU uses. The objects themselves come from Windows
// ("HNetCfg.FwPolicy2", "HNetCfg.FWRule"); vtable order follows netfw.h, so every member that
// stands before a used one is declared too.
using System.Collections;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
    }

    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK = 0,
    }

    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwRule
    {
        [DispId(1)] string Name { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(2)] string Description { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(3)] string ApplicationName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(4)] string ServiceName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(5)] int Protocol { get; set; }
        [DispId(6)] string LocalPorts { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(7)] string RemotePorts { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(8)] string LocalAddresses { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(9)] string RemoteAddresses { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(10)] string IcmpTypesAndCodes { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(11)] NET_FW_RULE_DIRECTION_ Direction { get; set; }
        [DispId(12)] object Interfaces { [return: MarshalAs(UnmanagedType.Struct)] get; [param: MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(13)] string InterfaceTypes { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(14)] bool Enabled { get; set; }
        [DispId(15)] string Grouping { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(16)] int Profiles { get; set; }
        [DispId(17)] bool EdgeTraversal { get; set; }
        [DispId(18)] NET_FW_ACTION_ Action { get; set; }
    }

    /// <summary>Only its base members are used; the cast checks that Windows has the interface.</summary>
    [ComImport, Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwRule2 : INetFwRule
    {
    }

    [ComImport, Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwRules : IEnumerable
    {
        [DispId(1)] int Count { get; }
        [DispId(2)] void Add([MarshalAs(UnmanagedType.Interface)] INetFwRule rule);
        [DispId(3)] void Remove([MarshalAs(UnmanagedType.BStr)] string name);
        [DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] INetFwRule Item([MarshalAs(UnmanagedType.BStr)] string name);
        /// <summary>_NewEnum: the runtime hands the IEnumVARIANT of the rules on as an IEnumerator.</summary>
        [DispId(-4)] new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwPolicy2
    {
        [DispId(1)] int CurrentProfileTypes { get; }
        // Indexed by NET_FW_PROFILE_TYPE2; declared as methods for their vtable slots.
        [DispId(2)] bool get_FirewallEnabled(int profileType);
        [DispId(2)] void put_FirewallEnabled(int profileType, bool enabled);
        [DispId(3)] [return: MarshalAs(UnmanagedType.Struct)] object get_ExcludedInterfaces(int profileType);
        [DispId(3)] void put_ExcludedInterfaces(int profileType, [MarshalAs(UnmanagedType.Struct)] object interfaces);
        [DispId(4)] bool get_BlockAllInboundTraffic(int profileType);
        [DispId(4)] void put_BlockAllInboundTraffic(int profileType, bool block);
        [DispId(5)] bool get_NotificationsDisabled(int profileType);
        [DispId(5)] void put_NotificationsDisabled(int profileType, bool disabled);
        [DispId(6)] bool get_UnicastResponsesToMulticastBroadcastDisabled(int profileType);
        [DispId(6)] void put_UnicastResponsesToMulticastBroadcastDisabled(int profileType, bool disabled);
        [DispId(7)] INetFwRules Rules { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
