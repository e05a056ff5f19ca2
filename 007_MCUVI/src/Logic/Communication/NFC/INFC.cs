/*
 * Contract for an NFC reader: an async Open that yields a bool, Close, an open flag with its
 * change event, the current ID and an RFID-change event.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;

namespace MCU_VI.Logic.Communication.NFC
{
    interface INFC
    {
        bool IsOpen { get; set; }
        string CurrentID { get; }
        event EventHandler IsOpenChanged;
        event EventHandler<RFIDChangedEventArgs> NewRFID;
        void Close();
        Task<bool> Open();
        void SetExtRFID(string id);
    }
}
