/*
 * WPF control showing a header, a value and a unit, each replaced whole by its own setter.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for SimpleServiceDisplay.xaml
    /// </summary>
    public partial class SimpleServiceDisplay : UserControl
    {
        public SimpleServiceDisplay()
        {
            // Creates the Header, ValueText and UnitText elements from the markup; the setters
            // write to them.
            InitializeComponent();
        }

        public void SetHeader(string s)
        {
            Header.Text = s;
        }

        public void SetValueText(string s)
        {
            ValueText.Text = s;
        }

        public void SetUnitText(string s)
        {
            UnitText.Text = s;
        }
    }
}
