using System;
using System.Windows;
using System.Windows.Controls;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// A percent slider for the display brightness or, after SetToLoudnessSlider(true, ...), for
    /// the volume of one of the sounds.
    /// </summary>
    public partial class BrightnessSlider : UserControl
    {
        private bool IsLoudness;
        private Sounds.VolumeEnum Volume;
        private bool Ready;

        public BrightnessSlider()
        {
            InitializeComponent();
            MySlider.ValueChanged += MySlider_ValueChanged;
        }

        /// <summary>
        /// The slider starts at the current value. Brightness never goes below 10 %, as 0 % means
        /// standby to the display.
        /// </summary>
        public void SetToLoudnessSlider(bool isLoudness, Sounds.VolumeEnum volume)
        {
            Ready = false;
            IsLoudness = isLoudness;
            Volume = volume;
            MySlider.Minimum = isLoudness ? 0 : 10;
            if (!isLoudness)
            {
                MySlider.Value = MSRInterface.GetInstance.DisplayBrightness;
            }
            else if (volume == Sounds.VolumeEnum.General)
            {
                MySlider.Value = DisplayOptionsManagement.GetInstance.CurrentSoundVolume;
            }
            else
            {
                // MetronomVolume reads the squared curve SetVolume applies.
                MySlider.Value = Math.Sqrt(Sounds.Instance.MetronomVolume / 100.0) * 100;
            }
            ValueText.Text = ((int)MySlider.Value).ToString() + " %";
            Ready = true;
        }

        private void MySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ValueText.Text = ((int)e.NewValue).ToString() + " %";
            if (!Ready)
            {
                return;
            }
            if (!IsLoudness)
            {
                MSRInterface.GetInstance.DisplayBrightness = (byte)e.NewValue;
            }
            else if (Volume == Sounds.VolumeEnum.General)
            {
                DisplayOptionsManagement.GetInstance.CurrentSoundVolume = (int)e.NewValue;
            }
            else
            {
                Sounds.Instance.SetVolume(Volume, e.NewValue);
            }
        }
    }
}
