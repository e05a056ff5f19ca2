/*
 * A WPF user control that shows a finished UKK test: SetValues reads the times and heart rates at
 * the 500, 1000, 1500 and 2000 points from the Test_UKK singleton and writes them into text
 * fields, showing "-" for any point whose time is zero. It then places the index in one of five
 * fitness bands. Header texts come from HandleLanguageChanged, which the constructor subscribes to
 * the language-changed event and also runs once. The pointer, key and reset handlers do nothing.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Tests;

namespace MCU_VI.GUI.Screens.Summary
{
    /// <summary>
    /// Interaction logic for UKKTestResult.xaml
    /// </summary>
    public sealed partial class UKKTestResult : UserControl, IGuiDialog
    {
        public UKKTestResult()
        {

            InitializeComponent();

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Runs the handler once here so the headers have text straight away, not only after
            // the first language switch.
            HandleLanguageChanged(this, new EventArgs());
        }

        public void SetValues()
        {
            Time500.Text = Test_UKK.GetInstance.Time500 == 0 ? "-" : TimeValueConverter.FormatTime(Test_UKK.GetInstance.Time500);
            // The heart rate is hidden using the time's zero check, so a heart rate recorded
            // without a time still shows "-".
            HeartRate500.Text = (Test_UKK.GetInstance.Time500 == 0 ? "-" : Test_UKK.GetInstance.HeartRate500.ToString());

            Time1000.Text = Test_UKK.GetInstance.Time1000 == 0 ? "-" : TimeValueConverter.FormatTime(Test_UKK.GetInstance.Time1000);
            HeartRate1000.Text = (Test_UKK.GetInstance.Time1000 == 0 ? "-" : Test_UKK.GetInstance.HeartRate1000.ToString());

            Time1500.Text = Test_UKK.GetInstance.Time1500 == 0 ? "-" : TimeValueConverter.FormatTime(Test_UKK.GetInstance.Time1500);
            HeartRate1500.Text = (Test_UKK.GetInstance.Time1500 == 0 ? "-" : Test_UKK.GetInstance.HeartRate1500.ToString());

            Time2000.Text = Test_UKK.GetInstance.Time2000 == 0 ? "-" : TimeValueConverter.FormatTime(Test_UKK.GetInstance.Time2000);
            HeartRate2000.Text = (Test_UKK.GetInstance.Time2000 == 0 ? "-" : Test_UKK.GetInstance.HeartRate2000.ToString());

            // The index and its interpretation depend only on Time2000 being set, so they appear
            // only once the last point has a time.
            UKKIndex.Text = (Test_UKK.GetInstance.Time2000 == 0 ? "-" : Test_UKK.GetInstance.Index.ToString("N0"));

            if (Test_UKK.GetInstance.Time2000 != 0)
            {
                // The bands compare the unrounded Index while the field above shows it rounded by
                // "N0": an index of 89.6 displays as "90" but still falls in the
                // slightly-below-average band. The value 110 itself counts as average.
                if (Test_UKK.GetInstance.Index < 70)
                {
                    UKKIndexInterpretation.Text = GuiHelper.GetString("UkkConsiderablyBelowAverageFitness");
                }
                else if (Test_UKK.GetInstance.Index < 90)
                {
                    UKKIndexInterpretation.Text = GuiHelper.GetString("UkkSlightlyBelowAverageFitness");
                }
                else if (Test_UKK.GetInstance.Index <= 110)
                {
                    UKKIndexInterpretation.Text = GuiHelper.GetString("UkkAverageFitness");
                }
                else if (Test_UKK.GetInstance.Index <= 130)
                {
                    UKKIndexInterpretation.Text = GuiHelper.GetString("UkkAboveAverageFitness");
                }
                else
                {
                    UKKIndexInterpretation.Text = GuiHelper.GetString("UkkConsiderablyAboveAverageFitness");
                }
            }
            else
            {
                // Clears the interpretation so a band from an earlier result does not stay on
                // screen.
                UKKIndexInterpretation.Text = "";
            }
        }

        public void Press(Point p)
        {

        }

        public void Release(Point p)
        {

        }

        public void Reset()
        {
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            UKKFitnessIndex.Text = GuiHelper.GetString("UKKFitnessIndex");
            UKKResultHeader.Text = GuiHelper.GetString("UKKResult");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
