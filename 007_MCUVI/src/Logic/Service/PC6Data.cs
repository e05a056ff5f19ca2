using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;

namespace MCU_VI.Logic.Service
{
}
