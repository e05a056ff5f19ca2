/*
 * Converts treadmill elevation between a grade in percent and a motor position counted in
 * increments, using whichever elevation system code is currently selected. One shared instance
 * holds the selected code, which SetElevationSystemCode changes. GetElevationIncrements and
 * GetElevationAngle switch on that code and interpolate linearly in a lookup table. For codes _5
 * and _6 the tables store percent times 100, one entry every 40 increments; for _15 two parallel
 * lists pair percent keys with increment counts. GetMaxElevation and GetMinElevation return
 * per-system limits, some of them read from HydraulicManagement, MSRInterface and
 * OptionsManagement.
 */
using log4net;
using System;
using System.Linq;
using System.Collections.Generic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Holds the selected elevation system code as mutable state shared by every caller of
    /// Instance, so a code change affects all later conversions.
    /// </summary>
    public class ElevationSystem
    {
     
        /// <summary> Maximumum Degree on negativ Elevation system </summary>
        double MaxNegativElevation = 0;
        /// <summary> Code for Specific elevation system  </summary>
        private ElevationSystemEnum ElevationSystemCode = ElevationSystemEnum._6;


        /// <summary>
        /// Quasar Elevation systems table
        /// </summary>
        private List<int> Quasar = new List<int>() { 0, 83, 174, 272, 377, 490, 612, 741, 880, 1027, 1185, 1352, 1530, 1720, 1922, 2138, 2368, 2615, 2881, 3167, 3478, 3817, 4193, 4615, 5099, 5677, 6427, 7757, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026, 11026 };


        /// <summary>
        /// Saturn Elevation Systems table
        /// </summary>
        private List<int> Saturn = new List<int>() { 0, 98, 203, 314, 433, 558, 690, 830, 977, 1133, 1298, 1471, 1654, 1847, 2051, 2267, 2495, 2737, 2995, 3270, 3565, 3882, 4227, 4604, 5022, 5494, 6046, 6726, 7697, 9534 };
        


        /// <summary>
        /// Venus Elevation Systems table
        /// </summary>
        private List<int> Venus = new List<int>() { 0, 77, 159, 245, 335, 429, 528, 631, 739, 851, 969, 1091, 1219, 1352, 1491, 1635, 1786, 1943, 2107, 2278, 2456, 2643, 2839, 3044, 3259, 3486, 3725, 3979, 4249, 4538, 4849, 5188, 5562, 5984, 6473, 7075, 7940, 9683 };

        
        /// <summary>
        /// Quasar 4 Elevation Table
        /// </summary>
        private List<int> Quasar_4 = new List<int>() { 0, 61, 123, 184, 244, 303, 362, 420, 478, 535, 591, 647, 702, 757, 812, 866, 920, 973, 1026, 1079, 1132, 1184, 1237, 1289, 1341, 1392, 1444, 1495, 1547, 1598, 1649, 1701, 1752, 1803, 1854, 1905, 1956, 2007, 2057, 2108, 2159, 2210, 2260, 2311, 2361, 2412, 2462, 2512, 2562, 2612, 2662, 2711, 2761, 2810, 2859, 2907, 2956, 3004, 3052, 3099, 3146, 3193, 3239, 3284 };


        /// <summary>
        /// PLB-M2200beast elevation table 
        /// </summary>
        private List<int> PLBM2200 = new List<int>() { 0, 28, 57, 85, 114, 142, 171, 199, 227, 256, 284, 313, 341, 370, 398, 426, 455, 483, 512, 540, 568, 597, 625, 654, 682, 711, 739, 767, 796, 824, 853, 881, 910, 938, 966, 995, 1023, 1052, 1080, 1109, 1137, 1165, 1194, 1222, 1251, 1279, 1307, 1336, 1364, 1393, 1421, 1450, 1478, 1506, 1535, 1563, 1592, 1620, 1649, 1677, 1705, 1734, 1762, 1791 };


        ///<summary> PLB-Trainer </summary>
        private List<int> PLBTRAINER = new List<int>()  { 0, 40, 81, 121, 162, 202, 243, 283, 324, 364, 404, 445, 485, 526, 566, 607, 647, 688, 728, 768, 809, 849, 890, 930, 971, 1011, 1051, 1092, 1132, 1173, 1213, 1254, 1294, 1335, 1375, 1415, 1456, 1496, 1537, 1577, 1618, 1658, 1699, 1739, 1779, 1820, 1860, 1901, 1941, 1982, 2022, 2063, 2103, 2143, 2184, 2224, 2265, 2305, 2346, 2386, 2426, 2467, 2507, 2548 };


        /// <summary>
        /// Qusar 5 (Mercury) Hanning Table
        /// </summary>
        private List<int> Mercury_Hanning = new List<int>() { 0, 65, 115, 164, 215, 261, 309, 355, 401, 448, 493, 536, 581, 624, 668, 710, 751, 794, 836, 878, 919, 959, 1000, 1043, 1080, 1120, 1161, 1200, 1238, 1278, 1318, 1355, 1395, 1410, 1471, 1509, 1549, 1585, 1624, 1661, 1699, 1736, 1773, 1811, 1848, 1884, 1920, 1958, 1994, 2029, 2065, 2104, 2139, 2174, 2210, 2245, 2279, 2315, 2350, 2385, 2420, 2455, 2490, 2525 };
        

        /// <summary>
        /// Quasar 5 (Mercury) Table
        /// </summary>
        private List<int> Mercury = new List<int>() { 0, 53, 103, 150, 199, 246, 291, 337, 381, 425, 471, 514, 555, 595, 639, 682, 724, 763, 805, 844, 883, 924, 963, 1001, 1040, 1080, 1118, 1155, 1193, 1232, 1270, 1307, 1343, 1380, 1417, 1455, 1491, 1528, 1563, 1600, 1636, 1673, 1707, 1743, 1778, 1814, 1849, 1885, 1920, 1955, 1991, 2025, 2059, 2095, 2130, 2162, 2194, 2230, 2265, 2300, 2331, 2366, 2400, 2433 };


        /// <summary>
        /// Quasar 6 (Pulsar)
        /// </summary>
        private List<int> Pulsar_4 = new List<int>() { 0, 40, 95, 150, 204, 258, 311, 363, 415, 466, 516, 567, 616, 666, 715, 763, 811, 859, 907, 954, 1001, 1048, 1094, 1141, 1187, 1233, 1278, 1324, 1369, 1415, 1460, 1505, 1550, 1595, 1639, 1684, 1729, 1773, 1818, 1862, 1906, 1950, 1994, 2038, 2082, 2126, 2170, 2214, 2257, 2301, 2344, 2388, 2431, 2474, 2516, 2559, 2602, 2644, 2686, 2728, 2769, 2811, 2852, 2892 };


        /// <summary>
        /// Quasar 4 Elevation Table
        /// </summary>
        private List<int> Quasar_4_Neg = new List<int>() { -1000, -938, -876, -814, -754, -695, -636, -577, -519, -462, -406, -351, -296, -241, -186, -133, -79, -27, 26, 78, 131, 182, 234, 285, 337, 387, 438, 488, 539, 589, 639, 689, 739, 789, 839, 888, 938, 987, 1036, 1085, 1135, 1184, 1232, 1281, 1330, 1379, 1427, 1475, 1523, 1571, 1619, 1666, 1714, 1761, 1807, 1853, 1900, 1946, 1991, 2036, 2081, 2125, 2169, 2211 };


        /// <summary>
        /// Quasar 6 (Pulsar)
        /// </summary>
        private List<int> Pulsar_4_neg = new List<int>() { -1000, -960, -904, -849, -794, -740, -687, -635, -582, -531, -481, -430, -382, -332, -283, -235, -187, -140, -92, -45, 1, 48, 93, 140, 185, 230, 275, 320, 364, 409, 453, 498, 542, 586, 629, 673, 717, 760, 803, 846, 889, 932, 975, 1017, 1060, 1103, 1145, 1188, 1229, 1272, 1313, 1356, 1397, 1439, 1479, 1520, 1561, 1602, 1642, 1682, 1721, 1762, 1801, 1839 };
              

        /// <summary>
        /// Saturn Elevation Systems
        /// </summary>
        private List<int> SaturnNeg = new List<int>() { 0, 62, 117, 176, 245, 315, 393, 478, 579, 686, 798, 922, 1056, 1194, 1349, 1514, 1678, 1866, 2054, 2271, 2488, 2738, 2987, 3281, 3575, 3912, 4248, 4662, 5076, 5645, 6214, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783, 6783 };


        /// <summary>
        /// Pluto Elevation Systems
        /// </summary>
        private List<int> Pluto = new List<int>() { 0, 42, 83, 124, 165, 206, 247, 289, 330, 371, 412, 453, 494, 535, 576, 617, 658, 699, 740, 781, 822, 863, 904, 946, 987, 1029, 1070, 1112, 1153, 1195, 1237, 1279, 1321, 1363, 1405, 1447, 1490, 1533, 1575, 1618, 1661, 1704, 1747, 1791, 1834, 1878, 1922, 1966, 2010, 2054, 2099, 2144, 2189, 2234, 2279, 2324, 2370, 2416, 2462, 2508, 2554, 2601, 2648, 2695 };
    



        #region Singelon
        /// <summary>
        /// Created lazily by the Instance getter; it stays null until the first access.
        /// </summary>
        private static ElevationSystem MyInstance = null;
        /// <summary>
        /// The private constructor means Instance is the only way to obtain an object.
        /// </summary>
        private ElevationSystem()
        {
            

        }

        /// <summary>
        /// Monitor object used only by the Instance getter.
        /// </summary>
        private static object LockMe = new object();
        /// <summary>
        /// Gives every caller the same ElevationSystem object.
        /// </summary>
        public static ElevationSystem Instance
        {
            get
            {
                // The check and the creation run inside the lock, so two threads reaching the
                // getter together cannot both create an instance.
                lock (LockMe)
                {
                    if (MyInstance == null)
                        MyInstance = new ElevationSystem();
                }
                // Read outside the lock; once it is set it never goes back to null.
                return MyInstance;
            }
        }
        #endregion

        #region Interface

        /// <summary>
        /// The numeric values follow the codes stored for each machine; _0 means no elevation
        /// system is fitted.
        /// </summary>
        public enum ElevationSystemEnum
        {
            _0 = 0,
            /// <summary> Qasar </summary>
            _5 = 5,
            /// <summary> Pulsar </summary>
            _6 = 6,
            /// <summary> Trainer </summary>
            _14 = 14,
            /// <summary>
            /// The conversion switches handle this code with the Gaitway3D_170 key and increment
            /// lists.
            /// </summary>
            _15 = 15,
            /// <summary> Quasar 4 </summary>
            _16 = 16,
            /// <summary> Pluto </summary>
            _19 = 19,
            /// <summary> PLB M2200 </summary>
            _98 = 98,
        };

        /// <summary>
        /// Only _0 counts as having no elevation system; every other code, including ones without a
        /// conversion branch, returns true.
        /// </summary>
        public bool HasElevationSystem
        {
            get { return ElevationSystemCode != ElevationSystemEnum._0; }
        }


        /// <summary>
        /// Updates the elevationsystem code. Also triggers an update in the elevation from motor.
        /// </summary>
        /// <param name="newCode">the new elevation system code</param>
        public void SetElevationSystemCode(ElevationSystemEnum newCode)
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Setting elevation system code to: " + newCode.ToString(), @"C:\Entwicklung\quasano\MCU6\WPF\MCU_VI\MCU_VI\MCU_VI\Logic\Control\Treadmill\ElevationSystem.cs");
            
            // The new code is stored before anything else, so later conversions on this instance
            // use it.
            ElevationSystemCode = newCode;
            // With _0 there is no elevation hardware, so no grade request goes to MSRInterface.
            if (newCode != ElevationSystemEnum._0)
            {
                MSRInterface.GetInstance.GetActualElevationGrade();
            }
            
        }

        /// <summary>
        /// returns the offset of the specified gradient in percent,
        /// based on the current ElevationSystemCode
        /// </summary>
        /// <param name="percent">gradient in percent</param>
        /// <returns>offset</returns>
        public uint GetElevationIncrements(double percent)
        {
            // Rounding to two decimals lets exact Contains matches succeed against the two-decimal
            // Gaitway keys, and it makes percent*100 a near-integer for the _5 and _6 tables.
            percent = Math.Round(percent, 2);
            int increments = 0;
            int size = 0;

            // Codes _14, _16, _19 and _98 have no branch here and reach default, which returns 0.
            switch (ElevationSystemCode)
            {
                case ElevationSystemEnum._5:
                    // With the 28 % cap, graduationUpDown stays below the table's last entry of
                    // 3284, so the search below stops before the end of the table.
                    if (percent > GetMaxElevation(ElevationSystemEnum._5))
                        throw (new Exception("Elevation out of bounce! Was: " + percent.ToString()));
                    // Truncates toward zero to get hundredths of a percent, matching the table
                    // units: 1.5 % becomes 150.
                    int graduationUpDown = (int)(percent * 100);

                    // An exact table value maps directly to index*40: 184 is at index 3, giving
                    // 120 increments.
                    if (Quasar_4.Contains(graduationUpDown))
                        return (uint)(Quasar_4.IndexOf(graduationUpDown) * 40);
                    // Finds the first entry greater than the target; after size-- the index points
                    // at the entry just below it.
                    for (size = 0; size < Quasar_4.Count; size++)
                    {
                        if (Quasar_4[size] > graduationUpDown)
                            break;
                    }
                    size--;

                    // A negative grade makes the loop stop at index 0, so size becomes -1 and the
                    // result is 0.
                    if (size < 0)
                        return (0);
                    int lk = size;
                    // lo is the next table point; at the last index it stays on the same point.
                    int lo = lk == Quasar_4.Count - 1 ? Quasar_4.Count - 1 : lk + 1;
                    double s = Quasar_4[lk];
                    double t = Quasar_4[lo];
                    // a and b describe the line through (lk, s) and (lo, t), with the table index
                    // as x.
                    double a = (t - s) / (lo - lk);
                    double b = t - a * lo;
                    // Solving that line for x gives a fractional index, and *40 turns it into
                    // increments. For 1.5 %: 150 lies between 123 at index 2 and 184 at index 3,
                    // so a=61 and b=1; (150-1)/61*40 is 97.7, which the cast truncates to 97.
                    return (uint)((graduationUpDown - b) / a * 40);

                case ElevationSystemEnum._6:
                    // The cap is 25 %, which is 2500 hundredths and below the table's last entry
                    // of 2892.
                    if (percent > GetMaxElevation(ElevationSystemEnum._6))
                        throw (new Exception("Elevation out of bounce! Was: " + percent.ToString()));

                    // The same lookup and interpolation as the _5 branch, but on Pulsar_4 and with
                    // float arithmetic.
                    graduationUpDown = (int)(percent * 100);

                    if (Pulsar_4.Contains(graduationUpDown))
                        return (uint)(Pulsar_4.IndexOf(graduationUpDown) * 40);
                    for (size = 0; size < Pulsar_4.Count; size++)
                    {
                        if (Pulsar_4[size] > graduationUpDown)
                            break;
                    }
                    size--;

                    if (size < 0)
                        return (0);
                    int kl = size;
                    int op = kl == Pulsar_4.Count - 1 ? Pulsar_4.Count - 1 : kl + 1;
                    float qs = Pulsar_4[kl];
                    float ty = Pulsar_4[op];
                    a = (ty - qs) / (op - kl);
                    b = ty - a * op;
                    // Gives the fractional index times 40. For example, 0.2 % is 20 hundredths,
                    // which lies between 0 and 40, giving 0.5*40 = 20 increments.
                    return (uint)((graduationUpDown - b) / a * 40);
                case ElevationSystemEnum._15:
                    // Grades at or above the last key (20.0) are clamped to the last increment
                    // count, 1850.
                    if (percent >= Gaitway3D_170_Keys.Last())
                        return ((uint)Gaitway3D_170_Increments.Last());
                    else if (Gaitway3D_170_Keys.Contains(percent))
                        return ((uint)Gaitway3D_170_Increments.ToList().ElementAt(Gaitway3D_170_Keys.IndexOf(percent)));

                    int counter = 0;

                    // Above the second-to-last key (19.44) the last segment is used directly;
                    // otherwise the loop moves counter to the lower end of the segment that
                    // contains percent.
                    if (percent > Gaitway3D_170_Keys.ToList().ElementAt(Gaitway3D_170_Keys.Count - 2))
                        counter = Gaitway3D_170_Keys.Count - 2;
                    else
                        while (percent > Gaitway3D_170_Keys.ToList().ElementAt(counter + 1))
                            counter++;


                    double offsetLow = Gaitway3D_170_Increments.ElementAt(counter);
                    double slope = (Gaitway3D_170_Increments.ElementAt(counter + 1) - offsetLow) / (Gaitway3D_170_Keys.ElementAt(counter + 1) - Gaitway3D_170_Keys.ElementAt(counter));
                    // offsetSlope is the y-intercept of the line through the lower segment point
                    // and the upper one.
                    double offsetSlope = (-1 * slope) * Gaitway3D_170_Keys.ElementAt(counter) + Gaitway3D_170_Increments.ElementAt(counter);

                    // For 1.0 %, counter is 1 (0.87 to 1.75 %, 58 to 118 increments); the slope is
                    // 60/0.88, about 68.18, and the intercept is about -1.32, giving 66.86, which
                    // rounds to 67.
                    return ((uint)Math.Round(slope * ((float)percent) + offsetSlope, 0));
                default:
                    // increments is never changed, so this always returns 0.
                    return (uint)increments;
            }
        }




        /// <summary>
        /// return the max positiv elevation in % for the current elevation system.
        /// </summary>
        /// <returns>0 if no system is set, the elevation value otherwise</returns>
        public double GetMaxElevation(ElevationSystemEnum systemCode)
        {
            // Gives the upper limit in percent; GetElevationIncrements throws above this value for
            // _5 and _6, and GetElevationAngle clamps to it.
            switch (systemCode)
            {
                case ElevationSystemEnum._5:
                    return (28);
                case ElevationSystemEnum._6:
                    return (25);
                case ElevationSystemEnum._14:
                    return (25);
                case ElevationSystemEnum._15:
                    // 20.0, the largest Gaitway3D_170 key.
                    return Gaitway3D_170_Keys.Last();
                case ElevationSystemEnum._16:
                    // Read at call time from HydraulicManagement, converted to percent.
                    return HydraulicManagement.Instance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent); ;
                case ElevationSystemEnum._19:
                    return 16;
                case ElevationSystemEnum._98:
                    return 100;
                default:
                    return 0;
            }
        }

        public double GetMinElevation(ElevationSystemEnum systemCode)
        {
            // For _5, _6 and _15, increment 0 maps to the first table entry, which is 0, so those
            // cases return 0 %. Any code without a case, such as _14, also returns 0.
            switch (systemCode)
            {
                case ElevationSystemEnum._0:
                    return 0;
                case ElevationSystemEnum._5:
                    return GetElevationAngle(0, systemCode);
                case ElevationSystemEnum._6:
                    return GetElevationAngle(0, systemCode);
                case ElevationSystemEnum._15:
                    return GetElevationAngle(0, systemCode);
                case ElevationSystemEnum._16:
                    return HydraulicManagement.Instance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent); ;
                case ElevationSystemEnum._19:
                    return -5;
                case ElevationSystemEnum._98:
                    // A negative limit is allowed only when the MSR interface is the MCU5
                    // implementation and the IsBeast_175 option has a non-zero value.
                    if (MSRInterface.GetInstance is Control.MSR.MCU5.MSRMCU5 && OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175) != 0)
                    {
                        return -4;
                    }
                    else
                    {
                        return 0;
                    }
                default:
                    return 0;
            }
        }

        #region GetElevationAngle

        /// <summary>
        /// Returns the elevation angle in percent, calculated according to the
        /// current elevation system. 
        /// </summary>
        /// <param name="increments">the number of increments</param>
        /// <returns>elevation angel in %</returns>
        public double GetElevationAngle(uint increments)
        {
            // Converts using the currently selected code.
            return GetElevationAngle(increments, ElevationSystemCode);
        }


        /// <summary>
        /// Takes the system code as a parameter, so GetMinElevation can query any system without
        /// changing the stored code.
        /// </summary>
        private double GetElevationAngle(uint increments, ElevationSystemEnum systemcode)
        {

            if (increments < 0)
                return 0;

            // Returned unchanged by default, so unsupported codes give 0.
            float result = 0;
            switch (systemcode)
            {

                case ElevationSystemEnum._5:

                    // 64 entries times 40 means 2560 increments or more return the 28 % maximum
                    // rather than a table value.
                    if (increments >= Quasar_4.Count * 40)
                        return (GetMaxElevation(ElevationSystemEnum._5));

                    // A multiple of 40 reads the table directly: 120 increments gives
                    // Quasar_4[3]/100 = 1.84 %.
                    if (increments % 40 == 0)
                        return Quasar_4[(int)increments / 40] / 100f;


                    int elem = (int)increments / 40;
                    double valueLow = Quasar_4[elem];

                    // Index 63 is the last entry, and this guard keeps elem+1 inside the table.
                    double slope = (Quasar_4[elem == 63 ? 63 : elem + 1] - valueLow);
                    // offsetSlope is the intercept of the segment line, with the table index
                    // (increments/40) as x.
                    double offsetSlope = (-1 * slope) * elem + Quasar_4[elem];

                    // For 100 increments, elem is 2, slope is 184-123=61 and the offset is 1, so
                    // (61*2.5+1)/100 = 1.535 %.
                    return (((slope * increments / 40f + offsetSlope) / 100));


                case ElevationSystemEnum._6:

                    // The same scheme as _5, on Pulsar_4 with float arithmetic; 2560 increments or
                    // more return 25 %.
                    if (increments >= Pulsar_4.Count * 40)
                        return (GetMaxElevation(ElevationSystemEnum._6));

                    if (increments % 40 == 0)
                        return Pulsar_4[(int)increments / 40] / 100f;


                    int elem2 = (int)increments / 40;
                    float valueLow2 = Pulsar_4[elem2];

                    float slope2 = (Pulsar_4[elem2 == 63 ? 63 : elem2 + 1] - valueLow2);
                    float offsetSlope2 = (-1 * slope2) * elem2 + Pulsar_4[elem2];

                    // For 20 increments, elem is 0, slope is 40 and the offset is 0, giving
                    // (40*0.5)/100 = 0.2 %.
                    return (((slope2 * ((float)increments) / 40f + offsetSlope2) / 100));

                case ElevationSystemEnum._15:

                    // 1850 increments or more clamp to 20.0 %.
                    if (increments >= Gaitway3D_170_Increments.Last())
                        return (GetMaxElevation(ElevationSystemEnum._15));

                    // An exact increment count returns the key at the same index.
                    if (Gaitway3D_170_Increments.Contains((int)increments))
                        return (Gaitway3D_170_Keys.ElementAt(Gaitway3D_170_Increments.IndexOf((int)increments)));

                    int counter = 0;

                    // Above 1795, the second-to-last count, the last segment is used; otherwise
                    // the loop finds the segment containing increments.
                    if (increments > Gaitway3D_170_Increments.ToList().ElementAt(Gaitway3D_170_Increments.Count - 2))
                        counter = Gaitway3D_170_Increments.Count - 2;
                    else
                        while (increments > Gaitway3D_170_Increments.ToList().ElementAt(counter + 1))
                            counter++;



                    double elementLow = Gaitway3D_170_Keys.ElementAt(counter);

                    double slope3 = (Gaitway3D_170_Keys.ElementAt(counter + 1) - elementLow) / (Gaitway3D_170_Increments.ElementAt(counter + 1) - Gaitway3D_170_Increments.ElementAt(counter));
                    double offsetSlope3 = (-1 * slope3) * Gaitway3D_170_Increments.ElementAt(counter) + Gaitway3D_170_Keys.ElementAt(counter);


                    // For 67 increments, counter is 1; the slope is 0.88/60 and the intercept is
                    // about 0.019, giving about 1.002 %, which is roughly the inverse of the 1.0 %
                    // to 67 example.
                    return (slope3 * ((float)increments) + offsetSlope3);

                default:
                    return result;
            }
        }

        #endregion
        #endregion




        /// <summary>
        /// Percent grades paired by index with Gaitway3D_170_Increments; both lists have 24
        /// ascending entries, and the segment searches rely on that.
        /// </summary>
        private List<double> Gaitway3D_170_Keys = new List<double>()
        {
            0, 
            0.87,
            1.75,
            2.62,
            3.49,
            4.37,
            5.24,
            6.12,
            6.99,
            7.87,
            8.75,
            9.63,
            10.51,
            11.39,
            12.28,
            13.17,
            14.05,
            14.95,
            15.84,
            16.73,
            17.63,
            18.53,
            19.44,
            20.0
        };

        //key = inclination in percent; values = offset for the inclination adjustement screws (count of increments)
        private List<int> Gaitway3D_170_Increments = new List<int>()
        {
            0,
            58,
            118,
            187,
            247,
            318,
            389,
            462,
            535,
            615,
            691,
            775,
            852,
            944,
            1022,
            1115,
            1209,
            1295,
            1388,
            1476,
            1570,
            1699,
            1795,
            1850
        };
    };

}
