/*
 * Watches every smart card reader the system reports and turns card insertions and removals into
 * NewRFID events that carry the card's ID as a hex string. Open finds the readers and subscribes
 * both handlers, and Close unsubscribes them and forgets them. On insertion the card is queried,
 * and its ID is published only when it differs from MyCurrentID, which a removal resets to empty.
 * SetExtRFID can set the same ID from outside, and a failure in the insertion handler closes and
 * reopens the readers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.SmartCards;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace MCU_VI.Logic.Communication.NFC
{
    class dNETNFC : INFC
    {
        
        #region Private Fields
        private string MyCurrentID = "";
        private bool MyIsOpen;
        /// <summary>
        /// Holds exactly the readers whose CardAdded and CardRemoved events are subscribed, so
        /// Close can detach those handlers.
        /// </summary>
        private List<SmartCardReader> MyReaders = new List<SmartCardReader>();
        private bool Abort;
        #endregion

        #region Public Properties
        /// <summary>
        /// The setter raises IsOpenChanged on every assignment, even when the value stays the same.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return MyIsOpen;
            }
            set
            {
                MyIsOpen = value;
                IsOpenChanged?.Invoke(this,new EventArgs());
            }
        }

        public string CurrentID => MyCurrentID;
        #endregion

        #region Event Handler 
        public event EventHandler IsOpenChanged;
        public event EventHandler<RFIDChangedEventArgs> NewRFID;
        #endregion

        #region Function to handle tool behavior
        public void Close()
        {
            // Handlers are detached before the list is cleared; otherwise the dropped reader
            // objects would still call into this instance on card events.
            foreach (var reader in MyReaders)
            {
                reader.CardAdded -= Reader_CardAdded;
                reader.CardRemoved -= Reader_CardRemoved;
            }
            MyReaders.Clear();
            IsOpen = false;

        }
        public async Task<bool> Open()
        {
            var devices = await DeviceInformation.FindAllAsync(SmartCardReader.GetDeviceSelector());

            foreach(DeviceInformation dev in devices)
            {
                var reader = await SmartCardReader.FromIdAsync(dev.Id);
                MyReaders.Add(reader);
                reader.CardAdded += Reader_CardAdded;
                reader.CardRemoved += Reader_CardRemoved;
                // IsOpen becomes true only when at least one reader is found, so with no readers a
                // fresh or closed instance returns false. IsOpenChanged fires once per reader.
                IsOpen = true;
            }
            return IsOpen;
            
        }
        #endregion
        #region Event Handler
        private void Reader_CardRemoved(SmartCardReader sender, CardRemovedEventArgs args)
        {
            try
            {
                // The event fires only while an ID is held, so a second removal raises nothing.
                if (CurrentID != "")
                {
                    MyCurrentID = "";
                    NewRFID?.Invoke(this, new RFIDChangedEventArgs(NFC.CardTypeEnum.dd, ""));
                }
            }
            catch (Exception)
            {

                Open();
            }
           
        }

        private async void Reader_CardAdded(SmartCardReader sender, CardAddedEventArgs args)
        {
            string cardUid = "";
            try
            {
                using (var connection = await args.SmartCard.ConnectAsync())
                {
                    string resultString;
                    IBuffer buffer = CryptographicBuffer.CreateFromByteArray(new byte[] {0xFF, 0xCA,0x00, 0x00, 0x00});
                    IBuffer result = await connection.TransmitAsync(buffer);
                    // The reply is hex-encoded. When it ends in 9000, the last four hex characters
                    // are cut off and the rest becomes the ID, so 04A1B2C39000 gives 04A1B2C3. Any
                    // other reply leaves the ID empty.
                    resultString = CryptographicBuffer.EncodeToHexString(result);
                    if (resultString.EndsWith("9000"))
                    {
                        cardUid = resultString.Substring(0, resultString.Length - 4);
                    }  
                    
                }
                // Reinserting the same card raises nothing. An empty ID from a failed read still
                // replaces a held ID and is reported.
                if (this.CurrentID != cardUid)
                {
                    Logic.Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm,$"New RFID read: {cardUid}");
                    this.MyCurrentID = cardUid;
                    NewRFID?.Invoke(this, new RFIDChangedEventArgs(NFC.CardTypeEnum.dd, cardUid));
                }
       
            }
            catch (Exception)
            {
                // Close runs first, so the reader list is emptied and its handlers are detached
                // before Open finds the readers and subscribes them again.
                Close();
                Open();

                return;
            }
  
        }
        #endregion

        public void SetExtRFID(string id)
        {
            // An external ID is accepted only when ParaControlType is Remote (the terminal: IDs entered by hand or sent by the
            // remote client) or the MSR interface is MSRSimulation; otherwise the call is ignored.
            if (Service.OptionsManagement.GetInstance.ParaControlType == Service.OptionsManagement.ParaControlTypeEnum.Remote)
            {
                this.MyCurrentID = id;
                this.NewRFID.Invoke(this, new RFIDChangedEventArgs(NFC.CardTypeEnum.dd, id));
            }
            else if (Control.MSRInterface.GetInstance is Control.MSR.Simulation.MSRSimulation)
            {
                this.MyCurrentID = id;
                this.NewRFID.Invoke(this, new RFIDChangedEventArgs(NFC.CardTypeEnum.dd, id));
            }
        }
    }
}
