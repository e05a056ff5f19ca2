/*
 * Declares fixed-size value types marked NativeCppClass. Each one sets its byte count through the
 * StructLayout Size and holds a single private field with no other members. C# code can hold, copy
 * and pass these blocks, but it has no member that reads their bytes. Only the size and the
 * alignment are defined here. TelriZoBridge is the only one inside namespace BrareRa; the rest are
 * in the global namespace.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BrareRa
{
	/// <summary>
	/// This reserves 920 bytes, eight more than B2bInterface below. The single long covers only the
	/// first eight bytes and Size supplies the rest, so changing Size changes the footprint
	/// wherever this type is stored.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 920)]
	[NativeCppClass]
	internal struct TelriZoBridge
	{
		private long value;
	}
}

/// <summary>
/// This type, BlePeerAddress, UserData and the exercise and stress records are public, so code
/// outside this assembly can hold them even though their bytes stay hidden.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
public struct BleOwnAddress
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
public struct BlePeerAddress
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ExerciseRecord
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct PoapParameter
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
internal struct PoapTrainingBenefit
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
public struct UserData
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
public struct StepClimberDataRecord
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
public struct CrossTrainerDataRecord
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
public struct TreadmillExerciseRecord
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
public struct StressRecord
{
	private long value;
}

/// <summary>
/// RowerDataRecord and IndoorBikeDataRecord are both 56 bytes but are distinct types, so a value of
/// one cannot be assigned to the other without reinterpreting memory.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 56)]
[NativeCppClass]
public struct RowerDataRecord
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 56)]
[NativeCppClass]
public struct IndoorBikeDataRecord
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
internal struct IpcObject
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct StreamObject
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct BleAddress
{
	private long value;
}

/// <summary>
/// ICLRRuntimeHost, ICorRuntimeHost and IUnknown are exactly filled by their single long field,
/// with no bytes beyond it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICLRRuntimeHost
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICorRuntimeHost
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IUnknown
{
	private long value;
}

/// <summary>
/// UnsafeValueType marks the struct as holding an unmanaged buffer, which makes the runtime add
/// buffer-overrun checks around it. The int field gives 4-byte alignment instead of the 8 of the
/// long-based blocks.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
internal struct _GUID
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct _iobuf
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
internal struct __s_GUID
{
	private int value;
}

/// <summary>
/// tm and the _s__ structs after it use an int field, so they are 4-byte aligned and their sizes,
/// such as 36, 28 and 20, are multiples of four.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct tm
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct timeb
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct _s__ThrowInfo
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct _s__CatchableType
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct _s__RTTIClassHierarchyDescriptor
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct _s__RTTIBaseClassDescriptor2
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct _s__RTTICompleteObjectLocator2
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct __std_exception_data
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct _Mbstatet
{
	private int value;
}

[StructLayout(LayoutKind.Sequential, Size = 912)]
[NativeCppClass]
internal struct B2bInterface
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8
{
	private long value;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8B
{
	private long value;
}
