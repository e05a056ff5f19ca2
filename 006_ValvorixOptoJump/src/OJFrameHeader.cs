/*
 * Decodes a two-word status header into read-only flags and counters. Parse checks the input
 * length, and the private constructor copies the first two words, so later changes to the caller's
 * array do not affect the header. Each property masks one word and, for multi-bit fields, shifts
 * or truncates the result. Equality and hashing both use the two stored words.
 */
using System;
using System.Linq;

namespace Valvorix.OptoJump
{
    /// <summary>
    /// Byte = 1, Short = 2, UShort = 2, Int = 4, UInt = 4, Float = 4
    /// </summary>
    public class OJFrameHeader : IEquatable<OJFrameHeader>
    {
        #region Private members

        /// <summary>
        /// Bits 8 to 14 of the first word hold the device count, so after the shift in NumRXDevices
        /// it ranges from 0 to 127; for example, 0x0A25 gives 10.
        /// </summary>
        private const ushort MASK_NUMRXDEVICES = 0x7F00;
        private const ushort MASK_XYAXIS = 0x0020;
        private const ushort MASK_RXRES32 = 0x0010;
        private const ushort MASK_RXRES96 = 0x0008;
        private const ushort MASK_SUPPLYBATTERY = 0x0004;
        private const ushort MASK_BATTRECHARGE = 0x0002;
        private const ushort MASK_LOWBATTERY = 0x0001;

        /// <summary>
        /// These are flags in the second word; its low ten bits form TimeCounter, which ranges from
        /// 0 to 1023; for example, 0x2C05 gives 5.
        /// </summary>
        private const ushort MASK_INPUTBLUE = 0x2000;
        private const ushort MASK_INPUTGREEN = 0x1000;
        private const ushort MASK_ACKSYSCONFIG = 0x0800;
        private const ushort MASK_ACKCLRTIMER = 0x0400;
        private const ushort MASK_TIMECOUNTER = 0x03FF;

        ushort[] data = new ushort[2];

        private OJFrameHeader(ushort[] data)
        {
            // Copies exactly two words, so any extra input words are ignored.
            Array.Copy(data, this.data, this.data.Length);
        }
        #endregion
        #region Public members

        public byte NumRXDevices { get { return (byte)((data[0] & MASK_NUMRXDEVICES) >> 8); } }
        public bool XYAxis { get { return (data[0] & MASK_XYAXIS) == MASK_XYAXIS; } }
        public bool RXResolution32 { get { return (data[0] & MASK_RXRES32) == MASK_RXRES32; } }
        public bool RXResolution96 { get { return (data[0] & MASK_RXRES96) == MASK_RXRES96; } }
        public bool SupplyFromBattery { get { return (data[0] & MASK_SUPPLYBATTERY) == MASK_SUPPLYBATTERY; } }
        public bool BatteryRecharge { get { return (data[0] & MASK_BATTRECHARGE) == MASK_BATTRECHARGE; } }
        public bool LowBattery { get { return (data[0] & MASK_LOWBATTERY) == MASK_LOWBATTERY; } }

        public bool InputBlue { get { return (data[1] & MASK_INPUTBLUE) == MASK_INPUTBLUE; } }
        public bool InputGreen { get { return (data[1] & MASK_INPUTGREEN) == MASK_INPUTGREEN; } }
        public bool AckSysConfigFrame { get { return (data[1] & MASK_ACKSYSCONFIG) == MASK_ACKSYSCONFIG; } }
        public bool AckClearTimer { get { return (data[1] & MASK_ACKCLRTIMER) == MASK_ACKCLRTIMER; } }
        public ushort TimeCounter { get { return (ushort)(data[1] & MASK_TIMECOUNTER); } }

        public static OJFrameHeader Parse(ushort[] data)
        {
            // Arrays shorter than two words are rejected here because the constructor always
            // copies two words.
            if (data.Length < 2) throw new Exception("Wrong header frame length (!=2)");
            return new OJFrameHeader(data);
        }
        #endregion
        #region Overrides

        public bool Equals(OJFrameHeader other)
        {
            return other != null && data.SequenceEqual(other.data);
        }

        public override bool Equals(Object obj)
        {
            return Equals(obj as OJFrameHeader);
        }

        public override int GetHashCode()
        {
            // Puts the second word in the upper 16 bits and the first in the lower 16, so headers
            // that differ always get different hashes.
            return data[1] << 16 | data[0];
        }

        #endregion
    }
}
