/*
 * States of the FI unit: off, init, on, error and standby.
 */
namespace MCU_VI.Logic.Control
{
    public enum FIState
    {
        FU_STATE_OFF = 0,
        FU_STATE_INIT = 1,
        FU_STATE_ON = 2,
        FU_STATE_ERROR = 3,
        FU_STATE_STANDBY = 4
    }
}
