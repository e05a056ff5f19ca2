/*
 * Declares internal opaque blocks in namespace std: two 32-byte and three 8-byte FacetBlock types,
 * a 16-byte _Fac_node and an 8-byte _Facet_base. Each has one long field and no readable members.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[NativeCppClass]
	internal struct FacetBlock32B
	{
		private long value;
	}

	/// <summary>
	/// FacetBlock32A and 32B, like the 8A to 8C trio, share a size but are distinct types.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[NativeCppClass]
	internal struct FacetBlock32A
	{
		private long value;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct FacetBlock8A
	{
		private long value;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct FacetBlock8C
	{
		private long value;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct FacetBlock8B
	{
		private long value;
	}

	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	internal struct _Fac_node
	{
		private long value;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Facet_base
	{
		private long value;
	}
}
