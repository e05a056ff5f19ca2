/*
 * Shows one summary tile made of a header and up to two value rows, each a prefix, a value and a
 * unit. SetHeader sets the title and SetValues fills both rows, collapsing parts whose text is
 * empty.
 */
namespace MCU_VI.GUI.Screens.Summary
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SmallSummaryDisplay.xaml
    /// </summary>
    public partial class SmallSummaryDisplay : UserControl
    {
        public SmallSummaryDisplay()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Replaces the tile's title text; callers use it both for localized captions and for
        /// headers built at run time.
        /// </summary>
        public void SetHeader(string header)
        {
            this.Header.Text = header;
        }

        /// <summary>
        /// Pass string.Empty, not null, for parts that should disappear; a null is not equal to
        /// string.Empty, so that part stays visible with no text.
        /// </summary>
        public void SetValues(string preValue1, string value1, string unit1, string preValue2, string value2, string unit2)
        {
            this.PreValue1.Text = preValue1;
            this.PreValue2.Text = preValue2;
            this.Value1.Text = value1;
            this.Value2.Text = value2;
            this.Unit1.Text = unit1;
            this.Unit2.Text = unit2;

            // Hide unnecessary units, value1 is alwas visible, because otherwise unit could be visible, but not value. Value2 can be hidden because of the layout
            this.PreValue1.Visibility = preValue1 == string.Empty ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.PreValue2.Visibility = preValue2 == string.Empty ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // Collapsing rather than hiding lets the second row take no layout space when a tile
            // shows only one value.
            this.Value2.Visibility = value2 == string.Empty ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.Unit2.Visibility = unit2 == string.Empty ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.Unit1.Visibility = unit1 == string.Empty ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

        }
    }
}
