using System;
using System.Diagnostics;
using PLCcom;

/// <summary>
/// Big-endian access to telegrams and blocks, the telegram buffer size, and the shared licence
/// validator.
/// </summary>
internal sealed class ByteReader
{
	/// <summary>
	/// Size of a telegram buffer; the largest S7 PDU (960 bytes) and its headers fit in it.
	/// </summary>
	internal const int TelegramBufferSize = 1024;

	internal static readonly ByteReader Instance = new ByteReader();

	internal static readonly CodeValidator Validator = new CodeValidator();

	private ByteReader(){
	}

	/// <summary>
	/// Reads the 16-bit big-endian word at offset.
	/// </summary>
	internal static ushort ReadWordBigEndian(byte[] telegram, int offset){
		return (ushort)(telegram[offset] << 8 | telegram[offset + 1]);
	}

	/// <summary>
	/// Writes value as a 16-bit big-endian word at offset.
	/// </summary>
	internal static void WriteWordBigEndian(byte[] telegram, int offset, int value){
		telegram[offset] = (byte)(value >> 8);
		telegram[offset + 1] = (byte)value;
	}

	internal static int ReadWord(int offset, byte[] source){
		return ReadWordBigEndian(source, offset);
	}

	internal static uint ReadDWord(int offset, byte[] source){
		return (uint)ReadWordBigEndian(source, offset) << 16 | ReadWordBigEndian(source, offset + 2);
	}

	/// <summary>
	/// The licence status of the credentials set in authentication.
	/// </summary>
	internal string GetLicenceMessage(){
		return Validator.GetStatus().ToString();
	}
}

internal static class Constants
{
	/// <summary>
	/// Code page of the texts in a block footer.
	/// </summary>
	internal const string CP_International = "ISO-8859-1";
}

internal static class ArrayComparer
{
	internal static bool ByteArrayCompare(byte[] first, byte[] second){
		if (first == null || second == null){
			return first == second;
		}
		return System.Linq.Enumerable.SequenceEqual(first, second);
	}
}

/// <summary>
/// Measures one cycle of the data server; it runs from its creation until it is disposed.
/// </summary>
internal sealed class CycleStopwatch : Stopwatch, IDisposable{

	internal CycleStopwatch(){
		Start();
	}

	public void Dispose(){
		Stop();
	}
}

/// <summary>
/// Kinds of answer that ResponseParser.ParseValue evaluates.
/// </summary>
internal enum FunctionCode{
	STOP_ETHERNET_AND_PLC,
	READ_VAR,
	PLC_STATUS,
	ENABLE_LOOPBACK_TELEGGRAM,
	LED_CN,
	CLOCK_READ,
	LED_ACK,
	COMMAND_FAILED,
	ACK,
	PGSTATUS,
	WRITE_CLOCK,
	NOT_NEED,
	READ_VAR_ANSWER,
	ERROR_READ_VAR_ANSWER
}

internal sealed partial class TraceBuffer{

	internal enum LogLevel{
		DEBUG
	}
}

internal sealed partial class CodeValidator{

	/// <summary>
	/// The product kinds a code names, and the status of the credentials: only Licensed and
	/// Evaluation let results through.
	/// </summary>
	internal enum CodeStatus{
		None,
		SIMATIC_7_200,
		PLC_MODULE,
		ET_200_SLAVE,
		ET_200_MASTER,
		SIMATIC_7_300_400,
		Licensed,
		Evaluation
	}

	/// <summary>
	/// Checks the code set as authentication.Serial for the user set as authentication.User and
	/// this library's version; a code that does not validate leaves the status None.
	/// </summary>
	internal CodeStatus GetStatus(){
		int errorCode = 0;
		DateTime expiryDate = DateTime.MinValue;
		CodeStatus status = CodeStatus.None;
		string version = typeof(CodeValidator).Assembly.GetName().Version.ToString();
		if (TryValidateCode(authentication.UserName, authentication.SerialKey, version, ref errorCode, ref expiryDate, ref status)){
			return CodeStatus.Licensed;
		}
		return CodeStatus.None;
	}

	/// <summary>
	/// True when the licence status lets results through: Licensed or Evaluation, as the data
	/// server checks it.
	/// </summary>
	internal static bool Allows(){
		CodeStatus status = ByteReader.Validator.GetStatus();
		return status == CodeStatus.Licensed || status == CodeStatus.Evaluation;
	}
}
