/*
 * A user-control row that shows one HydraulicOption's localized name, number and current value,
 * and sends an edited value back to that option when the Set button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCU_VI.Logic.Service.Hydraulic.Debug
{
    /// <summary>
    /// Interaktionslogik für HydraulicDebugLine.xaml
    /// </summary>
  
    public partial class HydraulicDebugLine : UserControl
    {
        HydraulicOption MyOption;

        public HydraulicDebugLine()
        {
            
            InitializeComponent();
        }

        public HydraulicDebugLine(HydraulicOption op)
        {
            InitializeComponent();
            MyOption = op;
            SetValues();
        }

        void SetValues()
        {
            Name.Text = MyOption.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? MyOption.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
            // The number is cast to int and padded with "000", so 7 shows as 007.
            Position.Text = ((int)(MyOption.Number)).ToString ("000");
            SetValue.Text = MyOption.Value.ToString();
        }

        private void SetButton_Click(object sender, RoutedEventArgs e)
        {
            int newValue;
            // Text that does not parse as an int, such as "12.5" or an empty box, is ignored and
            // the option stays unchanged.
            if (int.TryParse (SetValue.Text, out newValue))
                MyOption.SetNewValue(newValue);
        }
    }
}
