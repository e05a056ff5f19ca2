/*
 * Carries one popup message string as event data.
 */
using System;

namespace MCU_VI.Logic.Control.MSR.Remote
{
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor overwrites this empty default, even with null.
        /// </summary>
        public string PopupMessageToShow = "";

        public MessageEventArgs(string messageToShow)
        {
            PopupMessageToShow = messageToShow;
        }

    }
}
