/*
 * Turns second, tenth-second and millisecond counts into clock-style text for display and WPF
 * bindings, and parses such text back into seconds. Each formatter uses division and remainder to
 * split its count into hours, minutes, seconds and a fraction, and leaves out the hour field below
 * one hour. The GetUnitString methods use the same one-hour threshold, so a label such as "mm:ss"
 * matches the text made for the same value. Convert repeats the int formatting for bound values,
 * and ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MCU_VI.GUI.Common.ValueConverter
{
    public class TimeValueConverter : IValueConverter
    {
        public static string FormatTime(int i)
        {
            int sek = i % 60;
            int min = (i / 60) % 60;
            int h = i / 3600;

            // Below 3600 s the hour field is left out, so 125 gives "02:05" and 3725 gives
            // "1:02:05"; hours are neither padded nor capped, so 36000 gives "10:00:00".
            if (h < 1)
            {
                return min.ToString("00") + ":" + sek.ToString("00");
            }
            else
            {
                return h.ToString("0") + ":" + min.ToString("00") + ":" + sek.ToString("00");
            }
        }
        public static string FormatTime1_10s(int i)
        {
            // Input is in tenths of a second: 7254 gives 4 tenths and 725 s, so the result is
            // "12:05.4".
            int tenthSeconds = i % 10;
            int sek = (i / 10) % 60;
            int min = (i / 10 / 60) % 60;
            int h = i / 10 / 3600;
            if (h < 1)
            {
                return min.ToString("00") + ":" + sek.ToString("00") + "." + tenthSeconds.ToString();
            }
            else
            {
                return h.ToString("0") + ":" + min.ToString("00") + ":" + sek.ToString("00") + "." + tenthSeconds.ToString();
            }
        }

        public static int ConvertFromfile(string s)
        {
            int retVal = 0;
            // Only the first space-separated token is parsed, so trailing text such as a unit
            // label is ignored; an empty or all-space string leaves no token and array[0] throws.
            var array = s.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var arrayTime = array[0].Split(":".ToCharArray());
            // Three fields are read as h:mm:ss and two as mm:ss, which reverses FormatTime, so
            // "1:02:05" gives 3725; any other field count returns 0, and non-numeric fields make
            // int.Parse throw.
            if (arrayTime.Length == 3)
            {
                retVal = int.Parse(arrayTime[0]) * 3600 + int.Parse(arrayTime[1]) * 60 + int.Parse(arrayTime[2]);
            }
            else if (arrayTime.Length == 2)
            {
                retVal = int.Parse(arrayTime[0]) * 60 + int.Parse(arrayTime[1]);
            }
                
            return retVal;

        }
        public static string FormatTime(uint i)
        {
            uint sek = i % 60;
            uint min = (i / 60) % 60;
            uint h = i / 3600;

            if (h < 1)
            {
                return min.ToString("00") + ":" + sek.ToString("00");
            }
            else
            {
                return h.ToString("0") + ":" + min.ToString("00") + ":" + sek.ToString("00");
            }
        }

        public static string FormatTimeMilliSeconds(int time_ms)
        {
            int s = time_ms / 1000;
            // 65432 ms gives "01:05:432", because the milliseconds are joined with a colon rather
            // than a decimal point.
            int ms = time_ms % 1000;
            int sek = s % 60;
            int min = (s / 60) % 60;
            int h = s / 3600;

            if (h < 1)
            {
                return min.ToString("00") + ":" + sek.ToString("00") + ":" + ms.ToString("000");
            }
            else
            {
                return h.ToString("0") + ":" + min.ToString("00") + ":" + sek.ToString("00") + ":" + ms.ToString("000");
            }
        }

        public static string GetUnitStringForTime(uint i)
        {
            uint h = i / 3600;

            if (h < 1)
            {
                return "mm:ss";
            }
            else
            {
                return "h:mm:ss";
            }
        }

        public static string GetUnitStringForTimeMilli(uint i_ms)
        {
            // The threshold is 3,600,000 ms, which matches the hour test in
            // FormatTimeMilliSeconds.
            uint h = i_ms / 1000 / 3600;

            if (h < 1)
            {
                return "mm:ss:msmsms";
            }
            else
            {
                return "h:mm:ss:msmsms";
            }
        }

        public static string GetUnitStringForTimeMilli(int i_ms)
        {
            uint h = (uint)(i_ms / 1000 / 3600);

            if (h < 1)
            {
                return "mm:ss:msmsms";
            }
            else
            {
                return "h:mm:ss:msmsms";
            }
        }


        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            int valueInt;
            // Only int, float and double are accepted; the cast truncates fractions toward zero,
            // so 59.9 shows "00:59", and any other type, such as long, throws.
            if (value is int)
            {
                valueInt = (int)value;
            }
            else if (value is float)
            {
                valueInt = (int)(float)value;
            }
            else if (value is double)
            {
                valueInt = (int)(double)value;
            }
            else
            {
                throw new NotImplementedException();
            }

            int sek = valueInt % 60;
            int min = (valueInt / 60) % 60;
            int h = valueInt / 3600;

            if (h < 1)
            {
                return min.ToString("00") + ":" + sek.ToString("00");
            }
            else
            {
                return h.ToString("0") + ":" + min.ToString("00") + ":" + sek.ToString("00");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any binding that writes a value back through this converter throws here.
            throw new NotImplementedException();
        }

        #endregion
    }
}
