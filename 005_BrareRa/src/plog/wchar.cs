/*
 * Declares two opaque plog blocks: a 22-byte CONSOLE_SCREEN_BUFFER_INFO, 2-byte aligned by its
 * short field, and a 40-byte CRITICAL_SECTION.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace plog
{
	[StructLayout(LayoutKind.Sequential, Size = 22)]
	[NativeCppClass]
	internal struct CONSOLE_SCREEN_BUFFER_INFO
	{
		private short value;
	}

	[StructLayout(LayoutKind.Sequential, Size = 40)]
	[NativeCppClass]
	internal struct CRITICAL_SECTION
	{
		private long value;
	}
}
