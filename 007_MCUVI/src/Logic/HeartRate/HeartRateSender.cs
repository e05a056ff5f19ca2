/*
 * Holds what is known about one heart-rate transmitter: address, name, connection state, battery,
 * signal strength, advertised rate, discovered services and characteristics, and its latest
 * SingleHeartRate. Most setters raise a change event on every assignment, and AddRSSI turns raw
 * signal readings into averages. GetParaControlString and FromParaControlString convert a sender
 * to and from a block of "key;value" lines, and SetNewValues copies a received sender's values
 * into an existing one so its subscribers are notified.
 */
using MCU_VI.GUI.Common;
using System;
using System.Collections.Generic;

namespace MCU_VI.Logic.HeartRate
{
    public class HeartRateSender
    {

        #region definitions
        /// <summary>
        /// Values are partly explicit, so the numbers don't follow declaration order: Disconnected
        /// 0, Pending 1, Pending_GetServices 2, Pending_Waiting_newState 3, Pending_FindInfoBattery
        /// 4, Pending_ReadBatteryValue 5, Connected 6, Pending_FindInfoHR 7. The text format stores
        /// the name, not the number.
        /// </summary>
        public enum ConnectionStateEnum
        {
            Disconnected,
            Pending,
            Pending_GetServices,
            Pending_FindInfoHR = 7,
            Pending_Waiting_newState = 3,
            Pending_FindInfoBattery,
            Pending_ReadBatteryValue,
            Pending_WaitingForNotifyAck = 88,
            WaitingForDisconnect = 99,
            Connected = 6
        }

        public struct Services
        {
            public ushort StartingHandle, EndHandle;
            public byte[] UUId;
            /// <summary>
            /// Builds hex from the last byte to the first, so bytes { 0x34, 0x12 } give "1234"; an
            /// empty array gives "" and UUId must not be null.
            /// </summary>
            public string GetUUIDString
            {
                get
                {
                    
                    string ret = "";
                    for (int i = UUId.Length-1; i >= 0; i--)
                    {
                        ret += UUId[i].ToString("X2");
                    }
                    return ret;
                }              
            }
            public Services(ushort start, ushort end, byte[] uuid)
            {
                StartingHandle = start;
                EndHandle = end;
                UUId = uuid;
            }
        }

        public struct CharacteristicsInfo
        {
            public ushort Handle;
            public byte[] UUID;

            public CharacteristicsInfo(ushort handle, byte[] uuid)
            {
                Handle = handle;
                UUID = uuid;
            }

        }

        #endregion

        public DateTime LastAdvertisingPacket = DateTime.MinValue;
        public DateTime ConnectStart = DateTime.MinValue;
        public string Address;
        public string DisplayName;

        /// <summary>
        /// Serializes AddRSSI calls so the pending sum and count always change together.
        /// </summary>
        object LockRSSI = new object();


        private int MyAdvertisingHR;
        private bool MyHasHRService;
        private bool MyTestDisconnectSend;
        private sbyte MyBatteryLevel;
        private sbyte MyRSSI;


        public event EventHandler AdvertisingHRChanged;

        /// <summary>
        /// Stores the reading before raising HeartRateChanged, so handlers that read
        /// CurrentHeartRate see the new value.
        /// </summary>
        public void SetHeartRate(SingleHeartRate newHR)
        {
            CurrentHeartRate = newHR;
            if (HeartRateChanged != null)
                HeartRateChanged(this, new HeartRateEventArgs(newHR));
        }


        public int AdvertisingHR
        {
            get
            {
                return MyAdvertisingHR;
            }
            // Raises AdvertisingHRChanged on every assignment, even for an unchanged value; during
            // construction no handler can be attached yet.
            set
            {
                MyAdvertisingHR = value;
                if (AdvertisingHRChanged != null)
                    AdvertisingHRChanged(this, new EventArgs());
            }
        }

        public bool TestDisconnectSend
        {
            get
            {
                return MyTestDisconnectSend;
            }

            set
            {
                MyTestDisconnectSend = value;
                
            }
        }

        public bool HasHRService
        {
            get
            {
                return MyHasHRService;
            }
            set
            {
                MyHasHRService = value;

            }
        }
        /// <summary>
        /// RSSI samples not yet averaged; at most five sbyte values are summed, which a short holds
        /// easily.
        /// </summary>
        short RSSISum;
        byte RSSICount;

        public sbyte BatteryLevel
        {
            get
            {
                return MyBatteryLevel;
            }
            set
            {
                MyBatteryLevel = value;
                if (BatteryStateChanged != null)
                    BatteryStateChanged(this, new EventArgs());
            }
        }

        public sbyte RSSI
        {
            get
            {
                return MyRSSI;
            }
        }

        /// <summary>
        /// Publishes a mean once five samples are collected, or earlier when force is set and at
        /// least two are pending; a forced single sample stays pending. E.g. -60, -62, -64, -66,
        /// -68 sum to -320, giving -64; the cast truncates toward zero, so -64.6 would become -64.
        /// </summary>
        public void AddRSSI(sbyte rssi, bool force)
        {
            lock (LockRSSI)
            {
                RSSISum += rssi;
                RSSICount++;
                if ((RSSICount > 4) || (RSSICount > 1 && force))
                {
                    MyRSSI = (sbyte)((double)RSSISum / (double)RSSICount);
                    RSSISum = 0;
                    RSSICount = 0;
                    RSSIChanged?.Invoke(this, new EventArgs());
                }
            }


        }

        HeartRateSender.ConnectionStateEnum MyConnectionState;
        public HeartRateSender.ConnectionStateEnum ConnectionState
        {
            get
            {
                return MyConnectionState;
            }
            // Raises IsConnectedChanged on every assignment, whatever the old and new state.
            set
            {
                MyConnectionState = value;
                if (IsConnectedChanged != null)
                    IsConnectedChanged(this, new EventArgs());
            }
        }
        public event EventHandler<HeartRateEventArgs> HeartRateChanged;
        public event EventHandler IsConnectedChanged;
        public event EventHandler BatteryStateChanged;
        public event EventHandler RSSIChanged;

        public SingleHeartRate CurrentHeartRate;


        public byte[] AddressBytes;
        public byte AddressType;

        public byte connectionHandle = 0xFF;
        public List<Services> MyServices = new List<Services>();

        public List<CharacteristicsInfo> MyCharacteristics = new List<CharacteristicsInfo>();
        public static string CompanyRenridor = "006B";
        public string Company;

        /// <summary>
        /// Signal strength is written straight to MyRSSI, not through AddRSSI, so it starts
        /// unaveraged; LastAdvertisingPacket is set to the current time.
        /// </summary>
        public HeartRateSender(string address, string friendlyName, SingleHeartRate hr, HeartRateSender.ConnectionStateEnum connectionState, sbyte batteryLevel, sbyte rssi, byte[] addressBytes, byte addresstype, bool hasHRService, int aHR = 0, string company = "")
        {
            Company = company;
            AdvertisingHR = aHR;
            HasHRService = hasHRService;
            LastAdvertisingPacket = DateTime.Now;
            
            ConnectionState = connectionState;
            Address = address;
            DisplayName = friendlyName;
            CurrentHeartRate = hr;
            BatteryLevel = batteryLevel;
            MyRSSI = rssi;
            AddressBytes = addressBytes;
            AddressType = addresstype;
            

        }
        

        #region PC6
        /// <summary>
        /// Writes one "key;value" line per field, each ending with Environment.NewLine;
        /// FromParaControlString splits on "\r\n", which is that separator on Windows.
        /// CurrentHeartRate must not be null.
        /// </summary>
        public string GetParaControlString()
        {
            string ret = "";
            ret += "hA;" + Address + Environment.NewLine;
            ret += "hAt;" + AddressType.ToString() + Environment.NewLine;
            ret += "aHR;" + AdvertisingHR.ToString() + Environment.NewLine;
            ret += "cID;" + Company + Environment.NewLine;
            ret += "hB;" + BatteryLevel.ToString() + Environment.NewLine;
            ret += "hCS;" + ConnectionState.ToString() + Environment.NewLine;
            ret += "hr;" + (HasHRService ? "1" : "0") + Environment.NewLine;
            ret += "hCHFK;" + CurrentHeartRate.IsFiveKHz.ToString() + Environment.NewLine;
            ret += "hCHv;" + CurrentHeartRate.Value.ToString() + Environment.NewLine;
            // RR intervals share one line, each followed by ';', so 800 and 810 give
            // "hCHR;800;810;"; the line is left out when the list is null.
            if (CurrentHeartRate.RRIntervalls != null)
            {
                ret += "hCHR;";
                foreach (ushort s in CurrentHeartRate.RRIntervalls)
                {
                    ret += s.ToString() + ";";
                }
                ret += Environment.NewLine;
            }

            ret += "hD;" + DisplayName + Environment.NewLine;
            // Stored as an OLE Automation date number formatted with GuiHelper.ifo, the same
            // provider the reader parses with.
            ret += "hLA;" + LastAdvertisingPacket.ToOADate().ToString(GuiHelper.ifo) + Environment.NewLine;
            ret += "hRS;" + RSSI.ToString() + Environment.NewLine;
            return ret;
        }


        /// <summary>
        /// Reads lines in any order; unknown keys are ignored and missing keys keep the defaults
        /// below. A bad aHR value is skipped, while bad values for the other parsed keys let the
        /// parse exception out. The result gets null AddressBytes, and its SingleHeartRate takes
        /// the address as BlePeerAddress and has RR intervals only when an hCHR line appears.
        /// </summary>
        public static HeartRateSender FromParaControlString(string s)
        {
            string mAddressString = "";
            byte mAddressType = 0;
            sbyte mBatLevel = 0, mRSSI = 0;
            UInt32 mHR = 0;
            String mDisplayn = "";
            bool mHasHr = false;
            bool mFiveKHz = false;
            int mAdvHR = 0;
            string cIdString = "";
            HeartRateSender.ConnectionStateEnum mCS = ConnectionStateEnum.Disconnected;
            List<ushort> mRRIntervalls = null;
            foreach (string currentLine in s.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] currentParam = currentLine.Split(new char[] { ';' });

                if (currentParam[0] == "aHR")
                {
                    try
                    {
                        mAdvHR = int.Parse(currentParam[1]);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (currentParam[0] == "cID")
                {
                    cIdString = currentParam[1];
                }


                if (currentParam[0] == "hA")
                {
                    mAddressString = currentParam[1];
                }
                if (currentParam[0] == "hAt")
                {
                    mAddressType = byte.Parse(currentParam[1]);
                }
                if (currentParam[0] == "hB")
                {
                    mBatLevel = sbyte.Parse(currentParam[1]);
                }
                if (currentParam[0] == "hCS")
                {
                    // Matches the member name written by ConnectionState.ToString().
                    mCS = (HeartRateSender.ConnectionStateEnum)Enum.Parse(typeof(HeartRateSender.ConnectionStateEnum), currentParam[1]);
                }

                if (currentParam[0] == "hCHv")
                {
                    mHR = UInt32.Parse(currentParam[1]);
                }
                if (currentParam[0] == "hD")
                {
                    mDisplayn = currentParam[1];
                }
                if (currentParam[0] == "hr")
                {
                    mHasHr = (currentParam[1] == "1");
                }
                if (currentParam[0] == "hCHFK")
                {
                    // bool.Parse accepts the "True"/"False" text that bool.ToString writes.
                    mFiveKHz = bool.Parse(currentParam[1]);
                }

                if (currentParam[0] == "hLA")
                {
                    DateTime.FromOADate(double.Parse(currentParam[1], GuiHelper.ifo));
                }
                if (currentParam[0] == "hCHR")
                {
                    mRRIntervalls = new List<ushort>();
                    for (int i = 1; i < currentParam.Length; i++)
                    {
                        // Skips the empty field left by the trailing ';'.
                        if (currentParam[i] != "")
                        {
                            mRRIntervalls.Add(ushort.Parse(currentParam[i]));
                        }
                    }
                }
                if (currentParam[0] == "hRS")
                {
                    mRSSI = sbyte.Parse(currentParam[1]);
                }
            }

            return new HeartRateSender(mAddressString, mDisplayn, new SingleHeartRate(mHR, mRRIntervalls, mFiveKHz, mAddressString), mCS, mBatLevel, mRSSI, null, mAddressType, mHasHr, mAdvHR, cIdString);

        }

        #endregion


        /// <summary>
        /// Copies battery, address type, connection state, service flag, heart rate, name,
        /// advertising time and RSSI, raising each setter's event plus HeartRateChanged and
        /// RSSIChanged; Address, AdvertisingHR, Company, AddressBytes and the service lists keep
        /// their values. RSSI bypasses the averaging and leaves any pending samples in place.
        /// </summary>
        internal void SetNewValues(HeartRateSender news)
        {

            BatteryLevel = news.BatteryLevel;
            AddressType = news.AddressType;
            this.ConnectionState = news.ConnectionState;
            this.HasHRService = news.HasHRService;
            this.SetHeartRate(news.CurrentHeartRate);
            this.DisplayName = news.DisplayName;
            LastAdvertisingPacket = news.LastAdvertisingPacket;
            MyRSSI = news.RSSI;

            this.RSSIChanged?.Invoke(this, new EventArgs());
        }




    }
}
