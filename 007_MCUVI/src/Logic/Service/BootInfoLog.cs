/*
 * Boot event flags; the values are distinct powers of two, so they can be OR-combined.
 */
namespace MCU_VI.Logic.Service
{
    public enum BootInfoLog
    {
        None = 0x00,
        WasPE = 0x01,
        UserDataImport = 0x02,
        GUIUpdate = 0x04
    }
}
