/*
 * Carries a single Restart flag with an options-changed event.
 */
using System;

namespace MCU_VI.Logic.Service
{
    public class OptionsChangedEventArgs : EventArgs
    {
        public bool Restart;

        public OptionsChangedEventArgs(bool restart)
        {
            Restart = restart;
        }
    }
}
