/*
 * Drives a TWN4 RFID reader on a serial port. Instance picks one INFC implementation once. Open
 * connects the port and starts a background thread that polls for a tag about every 100 ms,
 * raising NewRFID whenever the seen ID changes, with an empty ID when a tag goes away. DoTXRX
 * keeps each command and its reply together on the port, and Close sets Abort so the polling
 * thread ends. After a read error the thread closes the reader and keeps calling Open every 2
 * seconds until it is open again or the application raises AppIsClosing.
 */
using MCU_VI.Logic.Service;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MCU_VI.Logic.Communication.NFC
{
    class NFC : TWN4Basic, INFC, IDisposable
    {
        /// <summary>
        /// Guards creation of the singleton in Instance.
        /// </summary>
        static object LockMe = new object();

        private static INFC MyInstance = null;

        private bool MyIsOpen;

        /// <summary>
        /// Set by the application closing event and never cleared; it stops the reconnect loop in
        /// DoTagSearch.
        /// </summary>
        private bool ClosedForGood = false;

        /// <summary>
        /// Polled by the reader thread; Close sets it and Open clears it.
        /// </summary>
        public bool Abort;

        /// <summary>
        /// Setting the property raises IsOpenChanged every time, even when the value does not
        /// change.
        /// </summary>
        public bool IsOpen
        {
            get { return MyIsOpen; }
            set { MyIsOpen = value;
                if (IsOpenChanged != null)
                    IsOpenChanged(this, new EventArgs());
            }
        }

        public event EventHandler IsOpenChanged;

        /// <summary>
        /// The last ID reported through NewRFID, or empty when no tag is present.
        /// </summary>
        string MyCurrentID = "";

        /// <summary>
        /// Created once under LockMe: the simulator in debug builds, the TWN4 reader when one is
        /// found on a USB serial port, and dNETNFC otherwise. The choice then stays fixed for the
        /// life of the process.
        /// </summary>
        public static INFC Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (MyInstance == null)
                    {
                        if (OptionsManagement.GetInstance.IsDebugVersion)
                        {
                            MyInstance = new NFCSimu();
                        }
                        else if (GetTWNPortName(0) != "")
                            MyInstance = new NFC();
                        else
                            MyInstance = new dNETNFC();
                    }
                }
                return MyInstance;
            }
        }

        private NFC()
        {
            GUI.Common.GuiHelper.AppIsClosing += GuiHelper_AppIsClosing;
        }

        private void GuiHelper_AppIsClosing(object sender, EventArgs e)
        {
            ClosedForGood = true;
        }

        public event EventHandler<RFIDChangedEventArgs> NewRFID;

        public enum CardTypeEnum
        {
            dd = 0
        }

        /// <summary>
        /// The reply must start with 00 01. Byte 4 holds the ID length and the ID bytes follow from
        /// byte 5; they are turned into an uppercase hex string without separators. Example: a
        /// reply whose byte 4 is 2, followed by AB CD, gives "ABCD". When false is returned, id
        /// stays empty.
        /// </summary>
        private bool SearchTAG(out string id)
        {
            id = "";
            byte[] CMD = { 0x05, 0x00, 0x10 };
            byte[] myResponse = DoTXRX(CMD);

            if (myResponse.Length == 0)
                return false;

            if (!CheckMessageHeader(new byte[] { 0x00, 0x01 }, myResponse))
                return false;

            id = BitConverter.ToString(myResponse, 5, myResponse[4]).Replace("-", string.Empty);

            return true;
        }

        public string CurrentID
        {
            get { return MyCurrentID; }
        }

        public void SetExtRFID(string id)
        {
            // External IDs are only taken for the Remote control type (the terminal: IDs entered by hand or sent by the
            // remote client) and are otherwise ignored.
            if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Remote)
            {
                MyCurrentID = id;
                NewRFID(this, new RFIDChangedEventArgs(CardTypeEnum.dd, id));
            }
        }

        /// <summary>
        /// Runs on the thread started by Open. While no tag is found, it reports a removal once by
        /// clearing the ID and raising NewRFID with the empty result, then sleeps 100 ms. A found
        /// tag that differs from the current ID is stored and raised; reading the same tag again
        /// raises nothing.
        /// </summary>
        private void DoTagSearch()
        {
            while (!Abort)
            {
                try
                {
                    string MyResultID;
                    while (!SearchTAG(out MyResultID))
                    {
                        if (Abort)
                            return;
                        if (CurrentID != "")
                        {
                            MyCurrentID = "";
                            if (NewRFID != null)
                                NewRFID(this, new RFIDChangedEventArgs(CardTypeEnum.dd, MyResultID));
                        }
                        Thread.Sleep(100);
                    }
                    if (CurrentID != MyResultID)
                    {
                        MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "New RFID read: " + MyResultID);
                        MyCurrentID = MyResultID;
                        if (NewRFID != null)
                            NewRFID(this, new RFIDChangedEventArgs(CardTypeEnum.dd, MyResultID));
                    }
                }
                catch (Exception e)
                {
                    // An error while still running triggers the reconnect. Each successful Open
                    // starts a fresh polling thread, so this one returns afterwards. An error
                    // after Abort was set just closes the reader and ends the thread.
                    if (!Abort)
                    {
                        MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "RFID Reader exception: " + e.Message + e.StackTrace);
                        Close();
                        Thread.Sleep(2000);
                        MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "RFID Reader try reconnect (open): ");
                        while (!IsOpen && !ClosedForGood)
                        {
                            Thread.Sleep(2000);
                            try
                            {
                                Open();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        return;
                    }
                    else
                    {
                        MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "RFID Reader exception, closing for good: " + e.Message);
                        Close();
                        return;
                    }
                }
            }
        }

        //Returns: True if Successful; otherwise, False
        public Task<bool> Open()
        {
            // Works synchronously and returns an already completed task. Without a detected reader
            // it returns false before touching the port; on any failure it closes the reader and
            // returns false.
            try
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Open twn4 reader");
                String MyCOMPort = GetTWNPortName(0);
                if (MyCOMPort == "")
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "No RFID Reader detected");
                    return System.Threading.Tasks.Task.FromResult(false);
                }
                ConnectTWN4(MyCOMPort);
                SetTagTypeToAll();
                if (MyCOMPort == "")
                        throw new System.ApplicationException("TWN4 disconnected");
                // Must be cleared before the thread starts, because Close sets it and DoTagSearch
                // would otherwise exit at once.
                Abort = false;
                Thread MyNFCThread = new Thread(new ThreadStart(DoTagSearch));
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "RFID Reader started");
                MyNFCThread.Name = "DoNFCCommunication";
                MyNFCThread.Start();
                // Set only after the thread is running. This raises IsOpenChanged and ends the
                // reconnect loop in DoTagSearch.
                IsOpen = true;
            }
            catch (Exception e)
            {
                try
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "RFID Reader cannot be opened: " + e.Message);
                    Close();
                    return System.Threading.Tasks.Task.FromResult(false);
                }
                catch
                {
                    return System.Threading.Tasks.Task.FromResult(false);
                }
            }
            return System.Threading.Tasks.Task.FromResult(true);
        }

        /// <summary>
        /// Abort is set before the port is closed, so the polling thread stops at its next check.
        /// IsOpen is cleared in finally even if closing fails.
        /// </summary>
        public void Close()
        {
            Abort = true;
            try
            {
                base.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsOpen = false;
            }
        }

        //Returns: True if Successful; otherwise, False
        private Boolean CheckMessageHeader(byte[] Array1, byte[] Array2)
        {
            //class array must be less or equal
            if (Array1.Count() > Array2.Length)
                return false;
            //iterate
            for (int i = 0; i < Array1.Count(); i++)
            {
                // Works as a prefix test: {00} matches any reply starting with 00, while {00, 01}
                // needs both bytes. An empty reply fails any non-empty prefix.
                if (Array1[i] != Array2[i])
                    return false;
            }
            return true;
        }

        //Returns: Received Message if Successful; otherwise,Empty Message
        private byte[] DoTXRX(byte[] CMD)
        {
            // Locking the instance keeps one command and its reply line together when several
            // threads send. Pending input is discarded so an old line is not taken as this reply.
            // The command goes out as hex text ending in a carriage return, e.g. {05, 00, 10} as
            // "050010". A reply that takes longer than the 3 s timeout throws and is handled
            // below.
            lock (this)
            {
                try
                {
                    //Send CMD if Port is open
                    if (TWNPort != null && TWNPort.IsOpen)
                    {
                        TWNPort.DiscardInBuffer();
                        TWNPort.WriteLine(GetHexString(CMD));
                        return GetByteArrayfromString(TWNPort.ReadLine());
                    }
                    return new byte[0];
                }
                catch (Exception)
                {
                    // A serial error closes the reader, which also sets Abort. The polling loop
                    // then returns at its next check, without reaching the reconnect path in
                    // DoTagSearch.
                    Close();
                    return new byte[0];
                }
            }
        }

        private bool SetTagTypeToAll()
        {
            byte[] CMD = { 0x05, 0x02, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            byte[] myResponse = DoTXRX(CMD);

            if (!CheckMessageHeader(new byte[] { 0x00 }, myResponse))
                return false;
            return true;
        }
    }

    /// <summary>
    /// Carries the card type and the ID; from NFC, an empty ID means the tag was removed.
    /// </summary>
    internal class RFIDChangedEventArgs : EventArgs
    {
        public string ID;
        public NFC.CardTypeEnum CardType;

        public RFIDChangedEventArgs(NFC.CardTypeEnum cardtype, string id)
        {
            CardType = cardtype;
            ID = id;
        }
    }
}
