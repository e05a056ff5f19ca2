using System;
using System.Collections.Generic;
using System.Linq;
using Valvorix.OptoJump;
using Valvorix.OptoJump.Transport;
using Xunit;

namespace Embedded.Tests.OptoJump
{
    /// <summary>
    /// Feeds bar frames to the driver through an in-memory transport, as the bar's FTDI link would.
    /// </summary>
    public class OptoJumpStreamTests
    {
        /// <summary>
        /// Feed raises DataReceived on the calling thread, so the driver's events have fired before
        /// Feed returns.
        /// </summary>
        private class MemoryTransport : ITransport
        {
            public event EventHandler<TransportDataReceivedEventArgs> DataReceived;
            public List<byte> Written = new List<byte>();
            public bool IsOpen { get; private set; }
            public void Open() { IsOpen = true; }
            public void Close() { IsOpen = false; }
            public void Dispose() { Close(); }
            public void Flush() { }
            /// <summary>
            /// Every write is kept, so a test can compare the exact bytes sent.
            /// </summary>
            public uint Write(byte[] data) { Written.AddRange(data); return (uint)data.Length; }
            public void Feed(byte[] bytes) { DataReceived(this, new TransportDataReceivedEventArgs(bytes)); }
        }

        private readonly MemoryTransport transport = new MemoryTransport();
        private readonly Valvorix.OptoJump.OptoJump oj;

        public OptoJumpStreamTests()
        {
            // The transport is opened only after the driver has been built on it.
            oj = new Valvorix.OptoJump.OptoJump(transport, true);
            transport.Open();
        }

        /// <summary>Big-endian bytes of the given words.</summary>
        private static byte[] Bytes(params ushort[] words)
        {
            // High byte first: 0x8A94 gives 0x8A, 0x94.
            return words.SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).ToArray();
        }

        [Fact]
        public void AcquisitionFrameGivesHeaderAndBarPositions()
        {
            var frames = new List<(TimeSpan time, OJFrameHeader header, List<RxBarStatus> status)>();
            oj.RxBarStatus += (s, t, h, l) => frames.Add((t, h, l));

            Assert.True(oj.StartAcquisition());
            Assert.Equal(new byte[] { 0xAA, 0x7F, 0x00, 0xAB }, transport.Written);

            // 10 bars, 32 LEDs, supplied from battery; timer cleared (ack) at 5 ms; LEDs 12 to 19
            // interrupted; EOF with SRAM level 3. Sent in odd-sized chunks.
            byte[] stream = Bytes(0x8A94, 0x0405, 0x400C, 0x0014, 0x8300);
            // Splitting after byte 3 and after byte 7 cuts words across Feed calls, so the driver
            // must keep a partial word until its other byte arrives.
            transport.Feed(stream.Take(3).ToArray());
            transport.Feed(stream.Skip(3).Take(4).ToArray());
            transport.Feed(stream.Skip(7).ToArray());

            var frame = Assert.Single(frames);
            Assert.True(oj.InAcquisition);
            Assert.Equal(TimeSpan.FromMilliseconds(5), frame.time);
            Assert.Equal(10, frame.header.NumRXDevices);
            Assert.True(frame.header.RXResolution32);
            Assert.True(frame.header.SupplyFromBattery);
            Assert.False(frame.header.LowBattery);
            // A run is reported as two entries: State true at its first LED (12), then false at
            // one past its last (19 + 1 = 20).
            Assert.Equal(new[] { (true, (ushort)12), (false, (ushort)20) }, frame.status.Select(r => (r.State, r.Position)));
            Assert.Equal(3, oj.SRAMFillLevel);
        }

        [Fact]
        public void FilterRemovesEachInterruptedRunInsideItsRange()
        {
            List<RxBarStatus> filtered = null;
            // Runs lying within LEDs 10 to 30 are removed from the filtered list.
            oj.LedFilter.Add(new LedFilterRange { StartLED = 10, EndLED = 30 });
            oj.RxBarStatusFiltered += (s, t, h, l) => filtered = l;

            // LEDs 12 to 19 and 22 to 25 interrupted, inside the range; LEDs 40 to 44 outside it.
            transport.Feed(Bytes(0x8A94, 0x0005, 0x400C, 0x0014, 0x4016, 0x001A, 0x4028, 0x002D, 0x8000));

            // Only the run from 40 to 44 is left, closing at 45.
            Assert.Equal(new[] { (true, (ushort)40), (false, (ushort)45) }, filtered.Select(r => (r.State, r.Position)));
        }

        [Fact]
        public void HeaderAndLowBatteryEventsFireOnChangesOnly()
        {
            int headerChanges = 0, batteryChanges = 0;
            oj.HeaderChanged += (s, e) => headerChanges++;
            oj.LowBatteryChanged += (s, e) => batteryChanges++;

            // The first header counts as a change. Battery events count only changes of
            // LowBattery, so this header adds none.
            transport.Feed(Bytes(0x8A94, 0x0005, 0x8000));
            Assert.Equal((1, 0), (headerChanges, batteryChanges));
            transport.Feed(Bytes(0x8A94, 0x0005, 0x8000));
            Assert.Equal((1, 0), (headerChanges, batteryChanges));
            // This word differs from 0x8A94 only in its lowest bit, and the test expects that to
            // set LowBattery.
            transport.Feed(Bytes(0x8A95, 0x0005, 0x8000));
            Assert.Equal((2, 1), (headerChanges, batteryChanges));
            Assert.True(oj.LowBattery);
            transport.Feed(Bytes(0x8A94, 0x0005, 0x8000));
            Assert.Equal((3, 2), (headerChanges, batteryChanges));
        }

        [Fact]
        public void ExternalEventGivesContactTimeAndDevice()
        {
            List<ExternalEvent> events = null;
            TimeSpan time = TimeSpan.Zero;
            oj.ExternalEvent += (s, t, h, l) => { time = t; events = l; };

            // Timer 0 starts a new second; NC contact, 5 x 62.5 us into the millisecond, device 3.
            transport.Feed(Bytes(0x8A94, 0x0000, 0x7A83, 0x8000));

            var evt = Assert.Single(events);
            Assert.Equal(TimeSpan.FromSeconds(1), time);
            Assert.True(evt.NCContact);
            // One tick is 100 ns, so 625 ticks make 62.5 us. Five steps give 3125 ticks, or 312.5
            // us.
            Assert.Equal(TimeSpan.FromTicks(5 * 625), evt.EventTime);
            Assert.Equal(3, evt.DeviceNumber);
        }

        [Fact]
        public void MalformedFrameIsDroppedAndNextFrameParsed()
        {
            var frames = new List<List<RxBarStatus>>();
            oj.RxBarStatus += (s, t, h, l) => frames.Add(l);

            // Data before any header, then a header whose second word has bit 15 set: its frame is
            // skipped up to the next good header.
            transport.Feed(Bytes(0x1234, 0x8A94, 0x8001, 0x4001, 0x8000, 0x8A94, 0x0002, 0x4007, 0x8000));

            // Only the second frame is reported. The stray 0x1234 and the malformed frame produce
            // nothing.
            var status = Assert.Single(Assert.Single(frames));
            Assert.Equal(7, status.Position);
        }
    }
}
