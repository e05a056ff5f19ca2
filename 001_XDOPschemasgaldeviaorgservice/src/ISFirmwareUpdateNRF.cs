using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISFirmwareUpdateNRF : CodeGenerator.IServiceObjectBLE
	{
		void fwBegin(UInt32 TotalSize, ref UInt32 Status);
		void fwChunk(UInt32 Offset, Byte[] Data, ref UInt32 Progress);
		void fwCommit(Boolean StageTest, ref UInt32 Status);
		void fwAbort();
		void fwGetVersions(ref UInt32 Major, ref UInt32 Minor, ref UInt32 Patch);
		void fwReboot();
	}
}
