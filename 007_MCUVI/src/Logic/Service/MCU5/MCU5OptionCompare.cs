/*
 * Orders options by BaseOption.Priority, lowest first, and places null options before any non-null
 * one.
 */
using System.Collections.Generic;
namespace MCU_VI.Logic.Service.MCU5
{
    class MCU5OptionCompare : IComparer<MCU5Option>
    {
        #region IComparer<MCU5Option> Members

        public int Compare(MCU5Option x, MCU5Option y)
        {
            if (x == null)
                return y == null ? 0 : -1;
            if (y == null)
                return 1;
            // Equal priorities compare as 0, which leaves the relative order of those options to
            // the caller's sort.
            if (x.BaseOption.Priority == y.BaseOption.Priority)
                return 0;
            if (x.BaseOption.Priority > y.BaseOption.Priority)
                return 1;
            return -1;
        }
        #endregion


    }
}
