using System;
using System.Net.Sockets;
using System.Text;


namespace PLCcom
{
    /// <summary>
    /// Diese Klasse kann als Baustein, welcher direkt aus einer DLL zur Verfügung steht, verwendet werden.
    /// Dieser dient zum Zerlegen eines MC7-Datenblockes (Baustein i.A. .AWL) in einzelne Bestandteile.
    /// </summary>
    public class MC7BlockInfo
    {
        private int interfaceLength;
        private int segmentTableLength;
        private int dataLength;
        private int codeLength;
        private BlockHeader header;

        private BlockFooter footer;
        private bool valid;
        private Exception innerException;
        /// <summary>
        /// Null or empty input gives an invalid object with no InnerException. Any exception while
        /// parsing is kept in InnerException, and Header and Footer are set to null.
        /// </summary>
        internal MC7BlockInfo(byte[] BytePack)
        {
            try
            {
                if ((BytePack == null) || (BytePack.Length == 0))
                {
                    valid = false;
                    return;
                }
                header = new BlockHeader(BytePack);
                // The section lengths are read from the fixed offsets 28, 30 and 34.
                int InterfaceLength = BigEndianReader.aqw(28, BytePack);
                segmentTableLength = BigEndianReader.aqw(30, BytePack);
                int DataLength = BigEndianReader.aqw(34, BytePack);
                // The footer starts after the 36-byte header and the three sections. For example,
                // interface 10, segment table 4 and data 20 give position 70.
                int CurrentPosition = (36 + DataLength + InterfaceLength + segmentTableLength);

                interfaceLength = InterfaceLength;
                // For a data block the value at offset 34 is its data length. For other blocks it
                // is the code length, and the data length comes from offset 32.
                if (header.BlockType == eBlockType.DB)
                {
                    dataLength = DataLength;
                }
                else
                {
                    dataLength = BigEndianReader.aqw(32, BytePack);
                    codeLength = DataLength;
                }
                // The footer needs at least 24 bytes after CurrentPosition. With position 70 the
                // array must hold 94 bytes; otherwise Footer is null while the object still counts
                // as valid.
                if (BytePack.Length >= (CurrentPosition + 24))
                {
                    footer = new BlockFooter(BytePack, CurrentPosition);
                }
                else
                    footer = null;
                valid = true;
            }
            catch (Exception ex)
            {
                innerException = ex;
                header = null;
                footer = null;
                valid = false;
            }
        }
        /// <summary>
        /// Diese Eigenschaft liefert die Länge des Interfaces in byte
        /// </summary>
        public int InterfaceLength
        {
            get { return interfaceLength; }
        }

        internal void SetInterfaceLength(int e)
        {
            interfaceLength = e;
        }

        /// <summary>
        /// Diese Eigenschaft liefert die Länge Länge der Daten in byte
        /// </summary>
        public int DataLength
        {
            get { return dataLength; }
        }

        internal void SetDataLength(int e)
        {
            dataLength = e;
        }

        /// <summary>
        /// Diese Eigenschaft liefert die Länge der Befehlszeilen in byte
        /// </summary>
        public int CodeLength
        {
            get { return codeLength; }
        }

        internal void SetCodeLength(int e)
        {
            codeLength = e;
        }

        /// <summary>
        /// Diese Eigenschaft gibt weiter, ob dieses MC7-Info-Objekt mit gültigen Informationen aufgebaut wurde.
        /// </summary>
        public bool isValid
        {
            get { return valid; }
        }

        internal void SetIsValid(bool e)
        {
            valid = e;
        }

        /// <summary>
        /// Diese Eigenschaft beinhallten eventuelle ausgelöste Exceptions beim Parsen des MC7-Blockes.
        /// </summary>
        public Exception InnerException
        {
            get { return innerException; }
        }

        internal void SetInnerException(Exception e)
        {
            innerException = e;
        }

        /// <summary>
        /// Diese Eigenschaft liefert die Kopfdaten des MC7-Bausteins.
        /// </summary>
        public BlockHeader Header
        {
            get { return header; }
        }

        internal void SetHeader(BlockHeader e)
        {
            header = e;
        }

        /// <summary>
        /// Diese Eigenschaft liefert die Nachspanndaten des MC7-Bausteins.
        /// </summary>
        public BlockFooter Footer
        {
            get { return footer; }
        }

        internal void SetFooter(BlockFooter e)
        {
            footer = e;
        }

        /// <summary>
        /// Diese Klasse beinhalten Nachspanndaten eines MC7-Bausteins.
        /// </summary>
        public class BlockFooter
        {

            private string blockAuthor = string.Empty;
            private string blockFamily = string.Empty;
            private string blockTitle = string.Empty;
            private string version = string.Empty;

            /// <summary>
            /// Author, family and title are three 8-byte ISO-8859-1 fields with trailing NUL
            /// padding removed.
            /// </summary>
            internal BlockFooter(byte[] BytePack, int Index)
            {
                blockAuthor = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(BytePack, Index, 8).Trim('\0');
                blockFamily = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(BytePack, Index + 8, 8).Trim('\0');
                blockTitle = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(BytePack, Index + 16, 8).Trim('\0');
                // The high nibble is the major number and the low nibble the minor number, e.g.
                // 0x12 gives "1.2".
                version = Convert.ToString((BytePack[Index + 24] & 240) >> 4) + "." + Convert.ToString(BytePack[Index + 24] & 15);
            }
            /// <summary>
            /// Diese Eigenschaft liefert den Namen den Autor des Bausteins.
            /// </summary>
            public string BlockAuthor
            {
                get { return blockAuthor; }
            }

            internal void SetBlockAuthor(string e)
            {
                blockAuthor = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert die Blockfamilie des Bausteins.
            /// </summary>
            public string BlockFamily
            {
                get { return blockFamily; }
            }

            internal void SetBlockFamily(string e)
            {
                blockFamily = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert den Namen des Bausteins.
            /// </summary>
            public string BlockTitle
            {
                get { return blockTitle; }
            }

            internal void SetBlockTitle(string e)
            {
                blockTitle = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert die Bausteinversion des Bausteins.
            /// </summary>
            public string Version
            {
                get { return version; }
            }

            internal void SetVersion(string e)
            {
                version = e;
            }
        }

        /// <summary>
        /// Diese Klasse beinhalten Kopfdaten eines MC7-Bausteins.
        /// </summary>
        public class BlockHeader
        {
            /// <summary>
            /// Programmiersprache des Bausteines
            /// </summary>
            public enum eBlockLanguage : int
            {
                undefined = -1,
                /// <summary>
                /// Programmiersprache AWL
                /// </summary>
                AWL = 1,
                /// <summary>
                /// Programmiersprache KOP
                /// </summary>
                KOP,
                /// <summary>
                /// Programmiersprache FUP
                /// </summary>
                FUP,
                /// <summary>
                /// Programmiersprache SCL
                /// </summary>
                SCL,
                /// <summary>
                /// Datenbaustein
                /// </summary>
                Datablock,
                /// <summary>
                /// Programmiersprache GRAPH
                /// </summary>
                GRAPH,
                /// <summary>
                /// S7-200 kompatibler Baustein.
                /// </summary>
                S7_200_compatible = 18,
                /// <summary>
                /// S7-200 kompatibler Baustein.
                /// </summary>
                S7_200_Compatible,
            }

            private eBlockLanguage blockLanguage = eBlockLanguage.undefined;
            private string blockVersion = string.Empty;
            private eBlockType blockType = eBlockType.undefiniend;
            private int blockNumber = 0;

            private int absoluteLength = 0;

            private DateTime lastChangeCodeDate = DateTime.MinValue;
            private DateTime lastChangeInterfaceDate = DateTime.MinValue;
            private bool knowHowProtected = false;
            private bool writeProtected = false;
            private bool unlinked = false;


            /// <summary>
            /// Exceptions thrown here reach the MC7BlockInfo constructor, which marks the block
            /// invalid.
            /// </summary>
            internal BlockHeader(byte[] Content)
            {
                // Byte 2 is shown as a decimal string, e.g. 0x0A gives "10".
                blockVersion = Convert.ToString(Content[2]);
                try
                {
                    // Enum.Parse accepts any numeric string, so a byte with no named member still
                    // becomes that number as an eBlockLanguage.
                    blockLanguage = (eBlockLanguage)Enum.Parse(typeof(eBlockLanguage), Content[4].ToString(), true);
                }
                catch
                {
                }
                try
                {
                    // char.Parse needs a single character, so only byte values 0 to 9 get past
                    // this line. Any other value throws.
                    blockType = (eBlockType)(byte)char.Parse(Content[5].ToString());
                }
                catch
                {
                    throw new Exception("Unbekannter BlockType '" + Content[5].ToString());
                }
                // The block number is big-endian, e.g. bytes 0x01 0x02 give 258.
                blockNumber = Content[6] * 256 + Content[7];
                absoluteLength = (int)BigEndianReader.aqv(8, Content);
                lastChangeCodeDate = ParseDate(16, Content);
                lastChangeInterfaceDate = ParseDate(22, Content);

                // Only the exact value 3 in byte 15 marks the block as know-how protected.
                knowHowProtected = Content[15] == 0x03;

                // The write-protect and unlinked flags are read only for data blocks. They are
                // false for all other types.
                if (blockType == eBlockType.DB)
                {
                    writeProtected = Content[33] == 0x01;
                    unlinked = Content[3] == 0x01;
                }
                else
                {
                    writeProtected = false;
                    unlinked = false;
                }
            }

            /// <summary>
            /// Reads six bytes: a big-endian millisecond count followed by a big-endian day count,
            /// both added to the base date. For example, millisecond bytes 00 36 EE 80 (3,600,000)
            /// and day bytes 00 02 give two days and one hour after the base.
            /// </summary>
            private DateTime ParseDate(int offset, byte[] ByteOrg)
            {
                DateTime BlockCreateDate = new DateTime(1984, 1, 1, 0, 0, 0, 0);
                BlockCreateDate = BlockCreateDate.AddMilliseconds((ByteOrg[offset] * 16777216) + (ByteOrg[offset + 1] * 65536) + (ByteOrg[offset + 2] * 256) + ByteOrg[offset + 3]);
                BlockCreateDate = BlockCreateDate.AddDays((ByteOrg[offset + 4] * 256) + ByteOrg[offset + 5]);
                return BlockCreateDate;
            }

            /// <summary>
            /// Diese Eigenschaft liefert die Programmiersprache des Bausteins
            /// </summary>
            public eBlockLanguage BlockLanguage
            {
                get { return blockLanguage; }
            }

            internal void SetBlockLanguage(eBlockLanguage e)
            {
                blockLanguage = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert die Bausteinversion
            /// </summary>
            public string BlockVersion
            {
                get { return blockVersion; }
            }

            internal void SetBlockVersion(string e)
            {
                blockVersion = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert den Bausteintyp
            /// </summary>
            public eBlockType BlockType
            {
                get { return blockType; }
            }

            internal void SetBlockType(eBlockType e)
            {
                blockType = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert die Bausteinnummer
            /// </summary>
            public int BlockNumber
            {
                get { return blockNumber; }
            }

            internal void SetBlockNumber(int e)
            {
                blockNumber = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert die Absolutlänge des Bausteins
            /// </summary>
            public int AbsoluteLength
            {
                get { return absoluteLength; }
            }

            internal void SetAbsoluteLength(int e)
            {
                absoluteLength = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert das Datum der letztern Code-Änderung des Bausteines.
            /// </summary>
            public DateTime LastChangeCodeDate
            {
                get { return lastChangeCodeDate; }
            }

            internal void SetLastChangeCodeDate(DateTime e)
            {
                lastChangeCodeDate = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert das Datum des letztern Zugriffs-Änderung des Bausteines.
            /// </summary>
            public DateTime LastChangeInterfaceDate
            {
                get { return lastChangeInterfaceDate; }
            }

            internal void SetLastChangeInterfaceDate(DateTime e)
            {
                lastChangeInterfaceDate = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert die Information, ob der Baustein kenn-wort geschützt ist.
            /// </summary>
            public bool Atribut_KnowHowProtected
            {
                get { return knowHowProtected; }
            }

            internal void SetKnowHowProtected(bool e)
            {
                knowHowProtected = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert die Information, ob der Baustein schreibgeschützt ist.
            /// </summary>
            public bool Atribut_WriteProtected
            {
                get { return writeProtected; }
            }

            internal void SetWriteProtected(bool e)
            {
                writeProtected = e;
            }

            /// <summary>
            /// Diese Eigenschaft liefert die Information, ob der Baustein ungelinkt ist.
            /// </summary>
            public bool Atribut_Unlinked
            {
                get { return unlinked; }
            }

            internal void SetUnlinked(bool e)
            {
                unlinked = e;
            }

        }

    }

}
