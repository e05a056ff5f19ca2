namespace PLCcom
{
    public class LEDInfoResult : OperationResult
    {
        public sLEDInfo[] LEDInfo;

        /// <summary>
        /// Members carry explicit numbers starting at 1. A default sLEDInfo has identifier 0, which
        /// matches no member.
        /// </summary>
        public enum eLEDIdentifier : int
        {
            SF = 1,
            //INTERNFEHLER
            INTF = 2,
            //EXTERN-FEHLER
            EXTF = 3,
            //RUN-MODUS
            RUN = 4,
            //STOP-MODUS
            STOP = 5,
            //Force (Steuern/Beobachten: erzwingen)
            FRCE = 6,
            //Zyklischer Neuanlauf
            CRST = 7,
            BAF = 8,
            //BENUTZER
            USR = 9,
            //BENUTZER 1
            USR1 = 10,
            //BUSFEHLER 1
            BUS1F = 11,
            //BUSFEHLER 2
            BUS2F = 12,
            //REDUNDANZFEHLER
            REDF = 13,
            //MASTER
            MSTR = 14,
            //RACK-NR. ~ 0
            RACK0 = 15,
            //RACK-NR. ~ 1
            RACK1 = 16,
            //RACK-NR. ~ 2
            RACK2 = 17,
            IFM1F = 18,
            IFM2F = 19
        }

        public enum eLEDFlashing : int
        {
            /// <summary>
            /// 0 is also the value in a new sLEDInfo, so an unset entry reads as not flashing.
            /// </summary>
            not_flashing = 0,
            //flasht (Flattern) normal (2Hz)
            flashing_normally_2Hz = 1,
            //flasht (Flattern) langsam (0,5Hz)
            flashing_slowly_05Hz = 2
        }

        /// <summary>
        /// Beinhaltet Informationen über eine einzelne LED (z.B. FRCE-LED).
        /// </summary>
        public struct sLEDInfo
        {
            /// <summary>
            /// Gibt an um welche LED es sich bei den im struct angegebenen Werten handelt.
            /// </summary>
            public eLEDIdentifier identifier;
            /// <summary>
            /// Status der LED.
            /// True = LED leuchtet. 
            /// False = LED leuchtet nicht.
            /// </summary>
            public bool state;
            /// <summary>
            /// Gibt an ob die LED flasht (flattert).
            /// </summary>
            public eLEDFlashing flashing;
        }
    }
}
