using System;

namespace MCU_VI.Logic.Service.Selfcheck
{
    /// <summary>
    /// Comment and CheckOK are settable, so a result can be set from outside the check.
    /// </summary>
    interface ISelfcheck
    {
        void AddToPDFReport();
        event System.EventHandler<Displaytest.EventArgsIsCompleted> IsCompletedChanged;
       bool isCompleted { get; }        // complete all checks or goBack; bleibt auch nach reset gesetzt
        void Reset(); // reset all checks
        string Comment { get; set; }
        bool CheckOK { get; set; }
    }
}
