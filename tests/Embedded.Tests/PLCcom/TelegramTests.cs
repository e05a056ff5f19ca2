using System;
using PLCcom;
using Xunit;

namespace Embedded.Tests.PLCcomLibrary
{
    /// <summary>
    /// The write encodings the hydraulic code uses, and the parser's filling of a read result
    /// from an ISO-on-TCP answer.
    /// </summary>
    public class TelegramTests
    {
        [Fact]
        public void WriteRequestEncodesIntsBytesAndASingleBit()
        {
            WriteDataRequest bytes = new WriteDataRequest(eRegion.DataBlock, 6, 2);
            bytes.addInt(-2);
            bytes.addByte(7);
            // The fourth argument makes this a bit request, which holds exactly one bit. The
            // throws below show it takes no second bit and no byte, and that a byte request takes
            // no bit.
            WriteDataRequest bit = new WriteDataRequest(eRegion.DataBlock, 6, 4, 3);
            bit.addBit(true);
            WriteDataRequest text = new WriteDataRequest(eRegion.DataBlock, 6, 10);
            text.addS7String("AB");

            // -2 as a 16-bit int is 0xFFFE, written high byte first and followed by the single
            // byte 7.
            Assert.Equal(new byte[] { 0xFF, 0xFE, 0x07 }, bytes.GetByteValues());
            // An S7 string: maximum length, actual length, then the characters.
            Assert.Equal(new byte[] { 2, 2, (byte)'A', (byte)'B' }, text.GetByteValues());
            Assert.Equal(new[] { true }, bit.GetBitValues());
            Assert.Throws<InvalidOperationException>(() => bit.addBit(false));
            Assert.Throws<InvalidOperationException>(() => bit.addByte(1));
            Assert.Throws<InvalidOperationException>(() => bytes.addBit(true));
        }

        [Fact]
        public void ReadAnswerFillsTheRawDataOrTheItemsError()
        {
            ReadDataRequest request = new ReadDataRequest(eRegion.DataBlock, 6, 0, eDataType.RAWDATA, 4);
            ReadWriteRequestSet requests = new ReadWriteRequestSet();
            requests.AddRequest(request);
            ResponseParser parser = new ResponseParser(eTypeOfCommunication.TCP);

            // A fresh result set for each answer, so the second parse can't leave the first result
            // in place.
            ReadWriteResultSet results = new ReadWriteResultSet(requests);
            parser.ApplyReadResults(Answer(0xFF, 0x04, 0x00, 0x20, 1, 2, 3, 0xFE), requests, ref results);
            ReadDataResult good = results.GetReadDataResult(request.GetRequestGuid());

            results = new ReadWriteResultSet(requests);
            // This item has a different return code and no data bytes, which must give
            // BAD_ITEM_NOT_EXISTS and no buffer.
            parser.ApplyReadResults(Answer(0x0A, 0x00, 0x00, 0x00), requests, ref results);
            ReadDataResult missing = results.GetReadDataResult(request.GetRequestGuid());

            Assert.Equal(OperationResult.eQuality.GOOD, good.Quality);
            Assert.Equal(new byte[] { 1, 2, 3, 0xFE }, (byte[])good.Buffer);
            Assert.Equal(new byte[] { 1, 2, 3, 0xFE }, good.GetValues());
            Assert.Equal(OperationResult.eQuality.BAD_ITEM_NOT_EXISTS, missing.Quality);
            Assert.Null(missing.Buffer);
        }

        [Fact]
        public void RequestRemovedByItsGuidInUpperCaseIsGone()
        {
            ReadDataRequest request = new ReadDataRequest(eRegion.DataBlock, 6, 0, eDataType.RAWDATA, 4);
            ReadWriteRequestSet requests = new ReadWriteRequestSet();
            requests.AddRequest(request);

            // Guid.ToString gives lower case, so removing by the upper-case form shows the match
            // ignores case.
            Assert.True(requests.RemoveRequest(request.GetRequestGuid().ToString().ToUpperInvariant()));
            Assert.Empty(requests.GetReadDataRequests());
        }

        /// <summary>
        /// TPKT, COTP and an S7 read answer with one item.
        /// </summary>
        private static byte[] Answer(params byte[] item)
        {
            // The buffer has the full telegram size, and every byte after the item stays zero.
            byte[] telegram = new byte[ByteReader.TelegramBufferSize];
            // The header is 21 bytes. Offset 3 counts the whole telegram and offset 16 the item,
            // so the 8-byte good item gives 29 and 8.
            byte[] head = { 3, 0, 0, (byte)(21 + item.Length), 2, 0xF0, 0x80, 0x32, 3, 0, 0, 0, 1, 0, 2, 0, (byte)item.Length, 0, 0, 4, 1 };
            head.CopyTo(telegram, 0);
            item.CopyTo(telegram, head.Length);
            return telegram;
        }
    }
}
