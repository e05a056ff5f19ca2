using Valvorix.OptoJump;
using Xunit;

namespace Embedded.Tests.OptoJump
{
    public class FrameHeaderTests
    {
        [Fact]
        public void HeaderWordsGiveBarCountBatteryFlagsAndTimer()
        {
            OJFrameHeader header = OJFrameHeader.Parse(new ushort[] { 0x0A35, 0x1405 });

            Assert.Equal(10, header.NumRXDevices);
            Assert.True(header.RXResolution32);
            Assert.True(header.SupplyFromBattery);
            Assert.True(header.LowBattery);
            Assert.False(header.BatteryRecharge);
            Assert.True(header.InputGreen);
            Assert.Equal(5, header.TimeCounter);
            Assert.Equal(header, OJFrameHeader.Parse(new ushort[] { 0x0A35, 0x1405 }));
            Assert.NotEqual(header, OJFrameHeader.Parse(new ushort[] { 0x0A34, 0x1405 }));
        }
    }
}
