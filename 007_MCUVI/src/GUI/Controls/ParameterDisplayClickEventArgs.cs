/*
 * Event data carrying which ParameterDisplay parameter was clicked, set once by the constructor.
 */
using System;

namespace MCU_VI.GUI.Controls
{
	public class ParameterDisplayClickEventArgs : EventArgs
	{
        public ParameterDisplay.ParameterEnum Parameter;

        public ParameterDisplayClickEventArgs(ParameterDisplay.ParameterEnum parameter)
        {
            Parameter = parameter;
        }
    }
}
