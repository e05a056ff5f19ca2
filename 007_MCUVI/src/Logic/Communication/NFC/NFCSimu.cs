/*
 * Implements INFC without any hardware: Open and Close only flip IsOpen and raise IsOpenChanged,
 * and SetExtRFID stores any given ID and raises NewRFID. Unlike NFC, it accepts external IDs
 * whatever the control type.
 */
using System;
using System.Threading.Tasks;

namespace MCU_VI.Logic.Communication.NFC
{
    class NFCSimu : INFC
    {
        private bool MyIsOpen;

        public bool IsOpen
        {
            get { return MyIsOpen; }
            set
            {
                MyIsOpen = value;
                if (IsOpenChanged != null)
                    IsOpenChanged(this, EventArgs.Empty);
            }
        }

        string MyCurrentID = "";

        public string CurrentID
        {
            get { return MyCurrentID; }
        }

        public event EventHandler IsOpenChanged;
        public event EventHandler<RFIDChangedEventArgs> NewRFID;

        public void Close()
        {
            IsOpen = false;
        }

        public Task<bool> Open()
        {
            IsOpen = true;
            return System.Threading.Tasks.Task.FromResult(true);
        }

        public void SetExtRFID(string id)
        {
            MyCurrentID = id;
            if (NewRFID != null)
                NewRFID(this, new RFIDChangedEventArgs(NFC.CardTypeEnum.dd, id));
        }
    }
}
