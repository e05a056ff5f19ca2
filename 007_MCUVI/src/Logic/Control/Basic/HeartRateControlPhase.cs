/*
 * Holds one step of heart-rate control: a heart-rate difference and a delay, both set through the
 * constructor.
 */
namespace MCU_VI.Logic.Control.Basic
{
    public class HeartRateControlPhase
    {
        public int HeartRateDifference = 0;
        public int ControlDelay = 0;

        public HeartRateControlPhase(int heartRateDifference, int controlDelay)
        {
            ControlDelay = controlDelay;
            HeartRateDifference = heartRateDifference;
        }
    }
}
