/*
 * Reports whether the external interface with the given int number is allowed, as the constructor
 * sets it.
 */
using System;

namespace MCU_VI.Logic.Control
{
    public class ExternalControlChangedEventArgs : EventArgs
    {
        public int ExternalInterface;
        public bool Allowed;

        public ExternalControlChangedEventArgs(int externalInterface, bool allowed)
        {
            ExternalInterface = externalInterface;
            Allowed = allowed;
        }
    }
}
