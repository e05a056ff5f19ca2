/*
 * Holds three quick-stop flags, the emergency stop and three DIP switch flags, with QS as the OR
 * of the quick stops. GetStateAsString writes them as name;value lines, and SetStateFromString
 * reads that text back, updating the fields and reporting whether a quick stop or the emergency
 * stop changed.
 */
namespace MCU_VI.Logic.Control
{
    public class QuickStopsAndEStop
    {
        public bool QS;

        public bool QS1;

        public bool QS2;

        public bool QS3;

        public bool EStop;

        public bool DIPSW1;

        public bool DIPSW2;

        public bool DIPSW3;

        /// <summary>
        /// Constructor for initialization quick stops and estop
        /// </summary>
        public QuickStopsAndEStop(bool qs1, bool qs2, bool qs3, bool eStop, bool dip1, bool dip2, bool dip3)
        {
            // QS is true when any quick stop is active; EStop is kept out of it.
            QS = qs1 | qs2 | qs3;
            QS1 = qs1;
            QS2 = qs2;
            QS3 = qs3;
            DIPSW1 = dip1;
            DIPSW2 = dip2;
            DIPSW3 = dip3;
            EStop = eStop;
        }

        public string GetStateAsString()
        {
            string s = "";
            // Each line is name;value ending in CRLF, with values written as True or False, so the
            // text ends with a trailing CRLF.
            s += "qs1;" + QS1 + "\r\n" +
                "qs2;" + QS2 + "\r\n" +
                "qs3;" + QS3 + "\r\n" +
                "dip1;" + DIPSW1 + "\r\n" +
                "dip2;" + DIPSW2 + "\r\n" +
                "dip3;" + DIPSW3 + "\r\n" +
                "E;" + EStop + "\r\n" +
                "";

            return s;
        }

        public bool SetStateFromString(string newState)
        {
            bool isQsStateChanged = false;

            // The trailing CRLF yields an empty last record; its name matches nothing, so the
            // value index is never read for it.
            var records = newState.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
            foreach (var rec in records)
            {
                var nameAndValue = rec.Split(';');
                if (nameAndValue[0] == "qs1")
                {
                    // bool.Parse ignores case and throws FormatException on other text; a known
                    // name without a semicolon throws IndexOutOfRangeException.
                    if (QS1 != bool.Parse(nameAndValue[1]))
                    {
                        // Flipping here is the same as storing the parsed value, since the two
                        // differ.
                        QS1 = !QS1;
                        isQsStateChanged = true;
                    }
                }
                if (nameAndValue[0] == "qs2")
                {
                    if (QS2 != bool.Parse(nameAndValue[1]))
                    {
                        QS2 = !QS2;
                        isQsStateChanged = true;
                    }
                }
                if (nameAndValue[0] == "qs3")
                {
                    if (QS3 != bool.Parse(nameAndValue[1]))
                    {
                        QS3 = !QS3;
                        isQsStateChanged = true;
                    }
                }
                // DIP switch changes are applied but never set the returned flag.
                if (nameAndValue[0] == "dip1")
                {
                    DIPSW1 = bool.Parse(nameAndValue[1]);
                }
                if (nameAndValue[0] == "dip2")
                {
                    DIPSW2 = bool.Parse(nameAndValue[1]);
                }
                if (nameAndValue[0] == "dip3")
                {
                    DIPSW3 = bool.Parse(nameAndValue[1]);
                }
                if (nameAndValue[0] == "E")
                {
                    if (EStop != bool.Parse(nameAndValue[1]))
                    {
                        EStop = !EStop;
                        isQsStateChanged = true;
                    }
                }
            }
            // Recomputed after the loop so QS matches whichever quick stops changed; unknown names
            // are ignored.
            QS = QS1 | QS2 | QS3;

            return isQsStateChanged;
        }
    }
}
