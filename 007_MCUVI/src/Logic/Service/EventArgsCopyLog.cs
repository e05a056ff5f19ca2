/*
 * Event data that reports the outcome of a copy separately for a remote target and a local target,
 * each with a success flag and a file location.
 */
using System;

namespace MCU_VI.Logic.Service
{
    public class EventArgsCopyLog : EventArgs
    {
        public bool SuccessRemote;
        public string FileLocationRemote;
        public bool SuccessLocal;
        public string FileLocationLocal;
    
        /// <summary>
        /// Arguments come remote first, then local.
        /// </summary>
        public EventArgsCopyLog(bool successRemote, string fileLocationRemote, bool successLocal, string fileLocationLocal)
        {
            SuccessLocal = successLocal;
            SuccessRemote = successRemote;
            FileLocationLocal = fileLocationLocal;
            FileLocationRemote = fileLocationRemote;
        }
    }
}
