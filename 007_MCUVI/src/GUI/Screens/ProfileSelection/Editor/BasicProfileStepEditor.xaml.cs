/*
 * Declares an input element whose active flag can be both read and set.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.Control;

namespace MCU_VI.GUI.Screens.ProfileSelection.Editor
{
    public interface IBaseInput
    {
        bool IsActive { get; set; }
    }
}
