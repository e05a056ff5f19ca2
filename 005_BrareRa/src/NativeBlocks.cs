/*
 * Declares internal fixed-size value types marked NativeCppClass, each named after its byte size.
 * The NativeBlockN types reserve N bytes behind one long field, and the NativeIntBlock types
 * reserve theirs behind one int field. No member exposes the bytes, so C# can hold and pass these
 * blocks but not read them.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct NativeBlock36
{
	private long value;
}

/// <summary>
/// Each size is an exact byte count taken from Size, including odd ones such as 37, 61 and 91, not
/// a count of long fields.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 37)]
[NativeCppClass]
internal struct NativeBlock37
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 38)]
[NativeCppClass]
internal struct NativeBlock38
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 39)]
[NativeCppClass]
internal struct NativeBlock39
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
internal struct NativeBlock40
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 42)]
[NativeCppClass]
internal struct NativeBlock42
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 52)]
[NativeCppClass]
internal struct NativeBlock52
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 61)]
[NativeCppClass]
internal struct NativeBlock61
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 63)]
[NativeCppClass]
internal struct NativeBlock63
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
internal struct NativeBlock64
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 66)]
[NativeCppClass]
internal struct NativeBlock66
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 68)]
[NativeCppClass]
internal struct NativeBlock68
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 69)]
[NativeCppClass]
internal struct NativeBlock69
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 70)]
[NativeCppClass]
internal struct NativeBlock70
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 71)]
[NativeCppClass]
internal struct NativeBlock71
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 88)]
[NativeCppClass]
internal struct NativeBlock88
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 91)]
[NativeCppClass]
internal struct NativeBlock91
{
	private long value;
}

/// <summary>
/// The int field gives these blocks 4-byte alignment, and each of their sizes (12 to 84) is a
/// multiple of four.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct NativeIntBlock20A
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeIntBlock28A
{
	private int value;
}

/// <summary>
/// NativeIntBlock20B has the same size and layout as 20A but is a distinct type, as are 28A and
/// 28B, so a value of one cannot be assigned to the other.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct NativeIntBlock20B
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeIntBlock28B
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct NativeIntBlock36
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 44)]
[NativeCppClass]
internal struct NativeIntBlock44
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 52)]
[NativeCppClass]
internal struct NativeIntBlock52
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 76)]
[NativeCppClass]
internal struct NativeIntBlock76
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct NativeIntBlock12
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
[NativeCppClass]
internal struct NativeIntBlock84
{
	private int value;
}
