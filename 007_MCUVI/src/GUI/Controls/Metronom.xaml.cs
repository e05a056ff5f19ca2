using System;
using System.Windows;
using System.Windows.Controls;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Side panel of the run screen that sets the beat and volume of the metronome sound. It is a
    /// licence feature: while RM_Metronom_Locked_271 is set only the upgrade note shows.
    /// </summary>
    public partial class Metronom : UserControl
    {
        public Metronom()
        {
            InitializeComponent();
            Beats.ValueChanged += Beats_ValueChanged;
            // The volume slider reads the metronome volume only once, here. Later changes made
            // elsewhere do not move it.
            MyVolume.SetToLoudnessSlider(true, Sounds.VolumeEnum.Metronom);
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        private void Beats_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            BeatsText.Text = GuiHelper.GetString("MetronomBeats") + ": " + ((int)e.NewValue).ToString();
            Sounds.Instance.SetMetronom((int)e.NewValue);
        }

        public void Reset()
        {
            bool locked = OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_Metronom_Locked_271);
            BuyFirst.Visibility = locked ? Visibility.Visible : Visibility.Collapsed;
            if (locked)
            {
                // Setting 0 raises Beats_ValueChanged, which passes 0 to SetMetronom. If the value
                // is already 0, no event fires.
                Beats.Value = 0;
            }
            // Both controls follow the lock, so unlocking takes another call to Reset.
            Beats.IsEnabled = MyVolume.IsEnabled = !locked;
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("Metronom");
            BeatsText.Text = GuiHelper.GetString("MetronomBeats") + ": " + ((int)Beats.Value).ToString();
            VolumeText.Text = GuiHelper.GetString("Volume");
            BuyFirst.SetTitle(GuiHelper.GetString("Metronom"));
        }
    }
}
