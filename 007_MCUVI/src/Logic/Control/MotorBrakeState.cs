/*
 * Unpacks a packed brake word into brake, cycle and block fields and repacks them through Raw.
 */
namespace MCU_VI.Logic.Control
{
    public class MotorBrakeState
    {
        public uint BrakeSeconds;
        public uint Cycle;
        public uint BlockSeconds;
        public bool IsLastBeforeBlock;

        public uint Raw
        {
            get
            {
                // Example: BrakeSeconds 3, Cycle 9, BlockSeconds 5 packs to 0x00050903, and
                // SetState of that word gives the same three fields back.
                return BrakeSeconds | (Cycle << 8) | (BlockSeconds << 16);
            }
        }

        public MotorBrakeState(uint newState)
        {
            SetState(newState);
        }

        public void SetState(uint state)
        {
            uint old = Cycle;
            BrakeSeconds = state & 0xff;
            Cycle = (state >> 8) & 0xFF;
            BlockSeconds = (state & 0xffff0000) >> 16;
            // True only when Cycle goes from 8 to 9; it compares with the previous Cycle, so
            // construction, starting from 0, always yields false.
            IsLastBeforeBlock = (old == 8 && Cycle == 10 - 1);
        }
    }
}
