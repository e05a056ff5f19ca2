/*
 * Draws one recorded rating as a colored marker with its number. The RatingValue constructor
 * copies the time, sets a fixed marker and font size, and then calls SetElement. SetElement picks
 * the shape from the scale: a rectangle for the modified Borg scale, an ellipse for the Borg scale
 * and MyRaute for any other scale. The colors come from two static brush tables shared by all
 * instances and indexed by the rating value.
 */
using MCU_VI.Logic.Recording;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaktionslogik für RatingElement.xaml
    /// </summary>
    public partial class RatingElement : UserControl
    {
        public RatingElement()
        {
            this.InitializeComponent();
        }
        public List<string> MyStringsTen = new List<string>() {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"
        };

        /// <summary>
        /// Holds 15 entries, the same count as MyBrushesTwenty, with a label on every second
        /// position and empty strings between them.
        /// </summary>
        public List<string> MyStringsTwenty = new List<string>() {
            "",
            "very, very light",
            "",
            "very light",
            "",
            "fairly light",
            "",
            "somewhat hard",
            "",
            "hard",
            "",
            "very hard",
            "",
            "very, very hard",
            "",
        };

        public int Time;

        /// <summary>
        /// Eleven brushes for values 0 to 10, running from greens through yellow and orange to
        /// reds.
        /// </summary>
        private static List<Brush> MyBrushesTen = new List<Brush>() {

            new SolidColorBrush(Color.FromArgb(255, 100, 172, 04)),
            new SolidColorBrush(Color.FromArgb(255, 00, 176, 80)),
            new SolidColorBrush(Color.FromArgb(255, 28, 198, 50)),
            new SolidColorBrush(Color.FromArgb(255, 125, 201, 15)),
            new SolidColorBrush(Color.FromArgb(255, 205, 196, 11)),
            new SolidColorBrush(Color.FromArgb(255, 254, 204, 02)),
            new SolidColorBrush(Color.FromArgb(255, 253, 152, 00)),
            new SolidColorBrush(Color.FromArgb(255, 252, 103, 21)),
            new SolidColorBrush(Color.FromArgb(255, 235, 81, 19)),
            new SolidColorBrush(Color.FromArgb(255, 243, 40, 34)),
            new SolidColorBrush(Color.FromArgb(255, 192, 00, 00))
        };

        /// <summary>
        /// Fifteen brushes for Borg values 6 to 20. SetElement subtracts 6 to reach them.
        /// </summary>
        private static List<Brush> MyBrushesTwenty = new List<Brush>() {
            
            new SolidColorBrush(Color.FromArgb(255, 00, 176, 80)),
            new SolidColorBrush(Color.FromArgb(255, 28, 198, 50)),
            new SolidColorBrush(Color.FromArgb(255, 125, 201, 15)),
            new SolidColorBrush(Color.FromArgb(255, 205, 196, 11)),
            new SolidColorBrush(Color.FromArgb(255, 242, 231, 14)),
            new SolidColorBrush(Color.FromArgb(255, 255, 204, 41)),
            new SolidColorBrush(Color.FromArgb(255, 254, 204, 02)),
            new SolidColorBrush(Color.FromArgb(255, 250, 175, 26)),
            new SolidColorBrush(Color.FromArgb(255, 253, 152, 00)),
            new SolidColorBrush(Color.FromArgb(255, 252, 103, 21)),
            new SolidColorBrush(Color.FromArgb(255, 235, 81, 19)),
            new SolidColorBrush(Color.FromArgb(255, 243, 40, 34)),
            new SolidColorBrush(Color.FromArgb(255, 192, 00, 00)),
            new SolidColorBrush(Color.FromArgb(255, 146, 00, 00)),
            new SolidColorBrush(Color.FromArgb(255, 96, 00, 00)),
        };


        /// <summary>
        /// Holds the rating value last passed to SetElement, not a scale.
        /// </summary>
        public int CurrentScale = 1;

        public RatingElement(RatingValue val)
        {
            this.InitializeComponent();
            this.Time = val.Time;
            // The chained assignment gives the width and height the same value, which keeps the
            // ellipse round, and matches the text width to it.
            this.MyEllipse.Width = this.MyEllipse.Height = this.IndexText.Width = 20;
            this.IndexText.FontSize = 15;
            this.SetElement(val.Scale, val.Point);
        }

        /// <summary>
        /// Each branch shows one of the three shapes and writes the value into IndexText. The index
        /// must lie inside the chosen table, or the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal void SetElement(RatingScale.Scale scale, int index)
        {
            this.CurrentScale = index;
            if (scale == RatingScale.Scale.ModifiedBorg)
            {
                // Values 7 to 10 fall on the darker orange and red brushes, where the text is
                // switched to white. Lower values keep the existing foreground.
                if(index > 6)
                {
                    this.IndexText.Foreground = Brushes.White;
                }
                this.MyRectangle.Fill = RatingElement.MyBrushesTen[index];
                this.MyRectangle.Visibility = System.Windows.Visibility.Visible;
                this.IndexText.Text = index.ToString();
            }
            else if (scale == RatingScale.Scale.Borg)
            {
                if(index > 16)
                {
                    this.IndexText.Foreground = Brushes.White;
                }
                // Borg values start at 6, so each value is shifted to a zero-based table position.
                // For example, 6 maps to entry 0, 13 to entry 7, and 20 to the last entry, 14.
                // Values below 6 or above 20 fall outside the table.
                this.MyEllipse.Fill = RatingElement.MyBrushesTwenty[index-6];
                this.MyEllipse.Visibility = System.Windows.Visibility.Visible;
                this.IndexText.Text = index.ToString();
            } else
            {
                // Every scale other than the two Borg variants, such as the pain scale, uses the 0
                // to 10 table with the same white-text threshold as the modified Borg scale.
                if (index > 6)
                {
                    this.IndexText.Foreground = Brushes.White;
                }
                this.MyRaute.Fill = RatingElement.MyBrushesTen[index];
                this.MyRaute.Visibility = System.Windows.Visibility.Visible;
                this.IndexText.Text = index.ToString();
            }
        }
    }
}
