/*
 * A one-way WPF converter that formats float, double and int values with the current display
 * culture. It drops decimals when needed to fit MaxLength. A static helper parses distance text,
 * with an optional unit, into meters.
 */
using System;
using System.Windows.Data;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Common.ValueConverter
{
    public class NumericValueConverter : IValueConverter
    {
        private int MyDecimalDigits = 0;

        public int DecimalDigits
        {
            get { return this.MyDecimalDigits; }
            set { this.MyDecimalDigits = value; }
        }

        private int MyMaxLength = 0;

        public int MaxLength
        {
            get { return this.MyMaxLength; }
            set { this.MyMaxLength = value; }
        }

        /// <summary>
        /// Example: "1.234,5 km" has its dot before its comma, so the dot is removed, the comma
        /// becomes "." and 1234.5 × 1000 gives 1234500. "2.5 miles" gives 4023.35. An unknown unit
        /// leaves the number unchanged, and text with more than two parts gives 0.
        /// </summary>
        public static double ConvertDistanceFromfile(string s)
        {
            double distance = 0;

            string[] parts = s.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 2)
            {
                int comma = parts[0].IndexOf(',');
                int dot = parts[0].IndexOf('.');
                if (comma > 0 && dot > 0)
                {
                    // When both separators occur after the first character, the earlier one is
                    // taken as grouping and removed. A single "," is read as a decimal point, so
                    // "1,234" gives 1.234.
                    parts[0] = parts[0].Replace(comma < dot ? "," : ".", "");
                }
                distance = double.Parse(parts[0].Replace(",", "."), GuiHelper.ifo);

                if (parts[1].Equals("km"))
                {
                    distance *= 1000;
                }

                if (parts[1].Equals("miles"))
                {
                    distance *= 1609.34;
                }
            }
            else if (parts.Length == 1)
            {
                int comma = parts[0].IndexOf(',');
                int dot = parts[0].IndexOf('.');
                if (comma > 0 && dot > 0)
                {
                    parts[0] = parts[0].Replace(comma < dot ? "," : ".", "");
                }
                distance = double.Parse(parts[0].Replace(",", "."), GuiHelper.ifo);
            }

            return distance;
        }

        /// <summary>
        /// Any type other than float, double or int throws NotImplementedException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double v = 0;

            if (value is float)
            {
                v = (float)value;
            }
            else if (value is double)
            {
                v = (double)value;
            }
            else if (value is int)
            {
                v = (int)value;
            }
            else
            {
                throw new NotImplementedException();
            }

            // Decimals are dropped one at a time until the text fits or none are left. Example in
            // an en-US style culture: 12345.678 with 2 digits and MaxLength 8 gives "12,345.68" (9
            // characters), then "12,345.7", which fits. If even 0 decimals is too long, the longer
            // text is returned.
            if (this.MyMaxLength > 0)
            {
                int digits = this.DecimalDigits;
                string formated = v.ToString("N" + digits, DisplayOptionsManagement.MyCurrentCulture);

                while (formated.Length > this.MyMaxLength && digits > 0)
                {
                    digits--;
                    formated = v.ToString("N" + digits, DisplayOptionsManagement.MyCurrentCulture);
                }

                return v.ToString("N" + digits, DisplayOptionsManagement.MyCurrentCulture);

            }
            
            return v.ToString("N" + this.DecimalDigits, DisplayOptionsManagement.MyCurrentCulture);
        }

        /// <summary>
        /// Converting back is not supported, so bindings must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
