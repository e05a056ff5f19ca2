using System;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Classe allowing the caller to precise if the element should be added to the visual tree
    /// </summary>
    class VisualTreeEventArgs : EventArgs
    {
        /// <summary>
        /// True asks the receiver to add the element to the visual tree. False leaves it out.
        /// </summary>
        public bool AddToVisualTree;
        public VisualTreeEventArgs(bool addToVisualTree)
        {
            AddToVisualTree = addToVisualTree;
        }
    }
}
