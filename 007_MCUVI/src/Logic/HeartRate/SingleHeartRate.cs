/*
 * One heart-rate reading: the rate value, optional RR intervals, whether it came from the 5 kHz
 * path, and an optional peer address. GetParaControlString and FromParaControlString turn it into
 * "key;value" lines and back.
 */
using System;
using System.Collections.Generic;

namespace MCU_VI.Logic.HeartRate
{
    public class SingleHeartRate
    {
        

        public bool IsFiveKHz;

        public string BlePeerAddress;

        public UInt32 Value;
        public List<ushort> RRIntervalls;

        public SingleHeartRate(UInt32 value, List<ushort> rrIntervalls, bool isFiveKHz, string blePeerAddress = null)
        {
            Value = value;
            RRIntervalls = rrIntervalls;
            IsFiveKHz = isFiveKHz;
            BlePeerAddress = blePeerAddress;
        }

        /// <summary>
        /// A null address is written as an empty value, so reading it back gives "" rather than
        /// null; RR intervals share one line with a trailing ';', as in "RR;800;810;", and are
        /// omitted when null.
        /// </summary>
        internal string GetParaControlString()
        {
            string ret = "";
            ret += "IFK;" + IsFiveKHz.ToString()+Environment.NewLine;
            ret += "Add;" + (BlePeerAddress == null? "" : BlePeerAddress) + Environment.NewLine;
            ret += "Va;" + Value.ToString() + Environment.NewLine;
            if (RRIntervalls != null)
            {
                ret += "RR;";
                foreach (ushort s in RRIntervalls)
                {
                    ret += s.ToString() + ";";
                }
                ret += Environment.NewLine;
            }

            return ret;
        }

        /// <summary>
        /// Splits on "\r\n", which is the Environment.NewLine the writer uses on Windows. An
        /// unparsable IFK leaves false, while a bad Va or RR number lets the parse exception out;
        /// without an RR line the intervals stay null.
        /// </summary>
        internal static SingleHeartRate FromParaControlString(string s)
        {
            string addString = "";
            bool fiveKHz = false;
            UInt32 mHR = 0;
            List<ushort> rrs = null;
            foreach (string currentLine in s.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] currentParam = currentLine.Split(new char[] { ';' });

                if (currentParam[0] == "IFK")
                {
                    try
                    {
                        fiveKHz = bool.Parse(currentParam[1]);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (currentParam[0] == "Add")
                {
                    addString = currentParam[1];
                }  
                if (currentParam[0] == "Va")
                {
                    mHR = UInt32.Parse(currentParam[1]);
                }      
                if (currentParam[0] == "RR")
                {
                    rrs = new List<ushort>();
                    for (int i = 1; i < currentParam.Length; i++)
                    {
                        // Skips the empty field after the trailing ';'.
                        if (currentParam[i] != "")
                        {
                            rrs.Add(ushort.Parse(currentParam[i]));
                        }
                    }
                    
                }      
            }

            return new SingleHeartRate(mHR, rrs, fiveKHz, addString);
        }
    }
}
