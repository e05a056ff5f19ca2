/*
 * Commands an external controller passes to ExternalControl, numbered 0 to 17; speed has separate
 * 0.1-step commands for mph and km/h, and elevation has one such pair.
 */
namespace MCU_VI.Logic.Control
{
    public enum ExternalControlCommand
    {
        Start = 0,
        Stop = 1,
        HoldSpeed = 2,
        HoldElevation = 3,
        SetSpeed = 4,
        IncreaseSpeed = 5,
        DecreaseSpeed = 6,
        SetElevation = 7,
        SetElevationWithElevationSpeed = 8,
        SetPower = 9,
        SetTorque = 10,
        SetRev = 11,
        IncreaseSpeedBy0_1_mph = 12,
        DecreaseSpeedBy0_1_mph = 13,
        IncreaseSpeedBy0_1_kmh = 14,
        DecreaseSpeedBy0_1_kmh = 15,
        IncreaseElevationBy0_1 = 16,
        DecreaseElevationBy0_1 = 17
    }
}
