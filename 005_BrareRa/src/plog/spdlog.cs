/*
 * Declares internal opaque blocks: IAppender (8 bytes) and two log blocks (72 and 48 bytes) in
 * plog, and a 40-byte Mutex in plog.util.
 */
using msclr.interop.details;
using plog.util;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace plog
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IAppender
	{
		private long value;
	}

	[StructLayout(LayoutKind.Sequential, Size = 72)]
	[NativeCppClass]
	internal struct LogBlock72
	{
		private long value;
	}

	[StructLayout(LayoutKind.Sequential, Size = 48)]
	[NativeCppClass]
	internal struct LogBlock48
	{
		private long value;
	}
}

namespace plog.util
{
	/// <summary>
	/// This Mutex is a plain byte block and a different type from System.Threading.Mutex.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 40)]
	[NativeCppClass]
	internal struct Mutex
	{
		private long value;
	}
}
