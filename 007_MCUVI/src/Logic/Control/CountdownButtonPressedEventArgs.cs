/*
 * Carries a countdown ID and a button code. LogicCountdown.FireButtonPressed builds one of these
 * for each ButtonPressed handler.
 */
using System;

namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// EventArgs for countdown
    /// </summary>
    public class CountdownButtonPressedEventArgs : EventArgs
    {
        /// <summary>
        /// The button is kept as a raw byte and is not converted to eButton.
        /// </summary>
        public byte Button;
        public uint ID;
        public CountdownButtonPressedEventArgs(uint id, byte button)
        {
            Button = button;
            ID = id;
        }
    }
}
