/*
 * Parses a raw block byte array into a header, section lengths and an optional footer. The outer
 * constructor builds a BlockHeader from fixed offsets at the start of the array and reads the
 * interface, segment and code-or-data length words. From their sum it locates the footer, which it
 * parses as a BlockFooter only when enough bytes remain. Any exception during parsing is caught
 * and kept in InnerException, with header and footer cleared and isValid false, so callers check
 * isValid before using Header. Every parsed value also has an internal setter that lets other code
 * in the assembly overwrite it.
 */
using System;
using System.Text;

namespace PLCcom
{
    public class MC7BlockInfo
    {
        private int interfaceLength;
        private int segmentLength;
        private int dataLength;
        private int codeLength;
        private bool valid;
        private Exception innerException;
        private BlockHeader blockHeader;
        private BlockFooter blockFooter;
        public class BlockFooter
		{
			private string author = string.Empty;
			private string family = string.Empty;
			private string title = string.Empty;
			private string version = string.Empty;
			internal BlockFooter(byte[] source, int offset)
			{
				// Each text field is 8 bytes decoded with the CP_International code page; Trim(new
				// char[1]) strips leading and trailing '\0' padding characters.
				this.author = Encoding.GetEncoding(Constants.CP_International).GetString(source, offset, 8).Trim(new char[1]);
				this.family = Encoding.GetEncoding(Constants.CP_International).GetString(source, offset + 8, 8).Trim(new char[1]);
				this.title = Encoding.GetEncoding(Constants.CP_International).GetString(source, offset + 16, 8).Trim(new char[1]);
				// The high nibble of the version byte becomes the part before the dot and the low
				// nibble the part after it: 0x12 gives "1.2".
				this.version = Convert.ToString((source[offset + 24] & 240) >> 4) + ".";
				this.version += Convert.ToString(source[offset + 24] & 15);
			}
			public string BlockAuthor
			{
				get
				{
					return this.author;
				}
			}
			internal void SetBlockAuthor(string newAuthor)
			{
				this.author = newAuthor;
			}

			public string BlockFamily
			{
				get
				{
					return this.family;
				}
			}
			internal void SetBlockFamily(string newFamily)
			{
				this.family = newFamily;
			}

			public string BlockTitle
			{
				get
				{
					return this.title;
				}
			}
			internal void SetBlockTitle(string newTitle)
			{
				this.title = newTitle;
			}

			public string Version
			{
				get
				{
					return this.version;
				}
			}
			internal void SetVersion(string newIndex)
			{
				this.version = newIndex;
			}
		}
		public class BlockHeader
		{
			public enum eBlockLanguage
			{
				undefined = -1,
				AWL = 1,
				KOP,
				FUP,
				SCL,
				Datablock,
				GRAPH,
				S7_200_compatible = 18,
				S7_200_Compatible = 19
			}
			/// <summary>
			/// Stays undefined only if parsing byte 4 throws, because the catch below swallows that
			/// failure.
			/// </summary>
			private BlockHeader.eBlockLanguage blockLanguage = BlockHeader.eBlockLanguage.undefined;
			private string blockVersion = string.Empty;
			private eBlockType blockType = eBlockType.undefiniend;
			private int blockNumber;
			private int absoluteLength;
			private DateTime lastChangeCodeDate = DateTime.MinValue;
			private DateTime lastChangeInterfaceDate = DateTime.MinValue;
			private bool attribut_KnowHowProtected;
			private bool attribut_WriteProtected;
			private bool attribut_Unlinked;
			internal BlockHeader(byte[] source)
			{
				this.blockVersion = Convert.ToString(source[2]);
				try
				{
					this.blockLanguage = (BlockHeader.eBlockLanguage)Enum.Parse(typeof(BlockHeader.eBlockLanguage), source[4].ToString(), true);
				}
				catch
				{
				}
				try
				{
					// Byte 5 is written as hex text, and char.Parse needs exactly one character,
					// so only values 0 through 15 pass. The enum then receives the character code,
					// not the byte: 8 gives "8", the char '8', value 56. Bytes of 16 or more throw
					// and are rethrown with the raw byte in the message.
					this.blockType = (eBlockType)(byte)char.Parse(source[5].ToString("X"));
				}
				catch
				{
					throw new Exception("unknow blocktype" + source[5].ToString());
				}
				// Big-endian 16-bit number from bytes 6 and 7: 0x01 and 0x2C give 300.
				this.blockNumber = source[6] * 256 + source[7];
				this.absoluteLength = (int)ByteReader.ReadDWord(8, source);
				this.lastChangeCodeDate = this.convertS7BytesToDateTime(16, source);
				this.lastChangeInterfaceDate = this.convertS7BytesToDateTime(22, source);
				// Know-how protection is read for every block type; write-protected and unlinked
				// come from bytes 33 and 3 only for DB blocks and are false otherwise.
				this.attribut_KnowHowProtected = (source[15] == 3);
				if (this.blockType != eBlockType.DB)
				{
					this.attribut_WriteProtected = false;
					this.attribut_Unlinked = false;
					return;
				}
				this.attribut_WriteProtected = (source[33] == 1);
				this.attribut_Unlinked = (source[3] == 1);
			}

			/// <summary>
			/// Reads six bytes from offset: a big-endian 32-bit millisecond count, then a
			/// big-endian 16-bit day count, both added to the fixed base. Bytes 00 00 03 E8 00 01
			/// give 1000 ms plus one day after the base.
			/// </summary>
			private DateTime convertS7BytesToDateTime(int offset, byte[] source)
			{
				DateTime result = new DateTime(1984, 1, 1, 0, 0, 0, 0);
				result = result.AddMilliseconds((double)(source[offset] * 16777216 + source[offset + 1] * 65536 + source[offset + 2] * 256 + source[offset + 3]));
				result = result.AddDays((double)(source[offset + 4] * 256 + source[offset + 5]));
				return result;
			}

			public BlockHeader.eBlockLanguage BlockLanguage
			{
				get
				{
					return this.blockLanguage;
				}
			}
			internal void SetBlockLanguage(BlockHeader.eBlockLanguage newBlockLanguage)
			{
				this.blockLanguage = newBlockLanguage;
			}

			public string BlockVersion
			{
				get
				{
					return this.blockVersion;
				}
			}
			internal void SetBlockVersion(string newVersion)
			{
				this.blockVersion = newVersion;
			}

			public eBlockType BlockType
			{
				get
				{
					return this.blockType;
				}
			}
			internal void SetBlockType(eBlockType newBlockType)
			{
				this.blockType = newBlockType;
			}

			public int BlockNumber
			{
				get
				{
					return this.blockNumber;
				}
			}
			internal void SetBlockNumber(int newBlockNumber)
			{
				this.blockNumber = newBlockNumber;
			}

			public int AbsoluteLength
			{
				get
				{
					return this.absoluteLength;
				}
			}
			internal void SetAbsoluteLength(int newAbsoluteLenght)
			{
				this.absoluteLength = newAbsoluteLenght;
			}

			public DateTime LastChangeCodeDate
			{
				get
				{
					return this.lastChangeCodeDate;
				}
			}
			internal void SetLastChangeCodeDate(DateTime newLastChangeCodeDate)
			{
				this.lastChangeCodeDate = newLastChangeCodeDate;
			}

			public DateTime LastChangeInterfaceDate
			{
				get
				{
					return this.lastChangeInterfaceDate;
				}
			}
			internal void SetLastChangeInterfaceDate(DateTime newLastChangeInterfaceDate)
			{
				this.lastChangeInterfaceDate = newLastChangeInterfaceDate;
			}

			public bool Atribut_KnowHowProtected
			{
				get
				{
					return this.attribut_KnowHowProtected;
				}
			}
			internal void SetKnowHowProtected(bool newAtribut_KnowHowProtected)
			{
				this.attribut_KnowHowProtected = newAtribut_KnowHowProtected;
			}

			public bool Atribut_WriteProtected
			{
				get
				{
					return this.attribut_WriteProtected;
				}
			}
			internal void SetWriteProtected(bool newAtribut_WriteProtected)
			{
				this.attribut_WriteProtected = newAtribut_WriteProtected;
			}

			public bool Atribut_Unlinked
			{
				get
				{
					return this.attribut_Unlinked;
				}
			}
			internal void SetUnlinked(bool newAtribut_Unlinked)
			{
				this.attribut_Unlinked = newAtribut_Unlinked;
			}
		}


		internal MC7BlockInfo(byte[] source)
		{
			try
			{
				// Null or empty input marks the result invalid without an exception, leaving
				// header, footer and InnerException null.
				if (source == null || source.Length == 0)
				{
					this.valid = false;
				}
				else
				{
					this.blockHeader = new BlockHeader(source);
					int interfaceLength = ByteReader.ReadWord(28, source);
					this.segmentLength = ByteReader.ReadWord(30, source);
					int codeOrDataLength = ByteReader.ReadWord(34, source);
					// The footer follows a 36-byte header and the three sections: interface 10,
					// segment 4 and code-or-data 50 put it at offset 100. It is parsed only if the
					// array holds at least 124 bytes; otherwise Footer is null while the block
					// still counts as valid.
					int footerOffset = 36 + codeOrDataLength + interfaceLength + this.segmentLength;
					this.interfaceLength = interfaceLength;
					// For a DB the word at 34 is the data length and CodeLength stays 0; for other
					// blocks it is the code length, and the data length comes from the word at 32.
					if (this.blockHeader.BlockType == eBlockType.DB)
					{
						this.dataLength = codeOrDataLength;
					}
					else
					{
						this.dataLength = ByteReader.ReadWord(32, source);
						this.codeLength = codeOrDataLength;
					}
					if (source.Length >= footerOffset + 24)
					{
						this.blockFooter = new BlockFooter(source, footerOffset);
					}
					else
					{
						this.blockFooter = null;
					}
					this.valid = true;
				}
			}
			catch (Exception innerException)
			{
				// Any parse failure, such as the unknown-type exception from BlockHeader or
				// indexing past a short array, is stored rather than thrown. Header and footer are
				// both cleared, so an invalid result never carries a partly parsed header.
				this.innerException = innerException;
				this.blockHeader = null;
				this.blockFooter = null;
				this.valid = false;
			}
		}


		public int InterfaceLength
		{
			get
			{
				return this.interfaceLength;
			}
		}
		internal void SetInterfaceLength(int interfaceNewLength)
		{
			this.interfaceLength = interfaceNewLength;
		}

		public int DataLength
		{
			get
			{
				return this.dataLength;
			}
		}
		internal void SetDataLength(int dataNewLength)
		{
			this.dataLength = dataNewLength;
		}

		public int CodeLength
		{
			get
			{
				return this.codeLength;
			}
		}
		internal void SetCodeLength(int codeNewLength)
		{
			this.codeLength = codeNewLength;
		}

		/// <summary>
		/// When false, Header is null; Footer may be null even when this is true.
		/// </summary>
		public bool isValid
		{
			get
			{
				return this.valid;
			}
		}
		internal void SetValid(bool isValid)
		{
			this.valid = isValid;
		}

		/// <summary>
		/// Set only when parsing threw; it stays null after a successful parse or a null or empty
		/// input.
		/// </summary>
		public Exception InnerException
		{
			get
			{
				return this.innerException;
			}
		}
		internal void SetInnerException(Exception innerException)
		{
			this.innerException = innerException;
		}

		public BlockHeader Header
		{
			get
			{
				return this.blockHeader;
			}
		}
		internal void SetHeader(BlockHeader newBlockHeader)
		{
			this.blockHeader = newBlockHeader;
		}

		public BlockFooter Footer
		{
			get
			{
				return this.blockFooter;
			}
		}
		internal void SetFooter(BlockFooter newBlockFooter)
		{
			this.blockFooter = newBlockFooter;
		}
    }
}
