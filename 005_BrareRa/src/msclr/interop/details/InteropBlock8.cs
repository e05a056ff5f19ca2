/*
 * Declares InteropBlock8, an internal eight-byte native block with no readable members.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace msclr.interop.details
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct InteropBlock8
	{
		private long value;
	}
}
