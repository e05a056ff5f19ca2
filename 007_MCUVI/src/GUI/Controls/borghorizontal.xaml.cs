/*
 * Shows a touch rating dialog with three scales: pain and modified Borg, which both use eleven
 * images rated 0 to 10, and a Borg scale of fifteen images rated 6 to 20. Each image carries its
 * rating value in its Tag. Release hit-tests the touch point against the image list of the current
 * scale. On a hit it records that rating through RatingScale.Instance, stamped with RMControl's
 * current profile time, and then raises Done. SetMode picks the scale and must run before Release,
 * because Release reads MyCurrentScale.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Recording;
using static MCU_VI.Logic.Recording.RatingScale;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for Borghorizontal.xaml
    /// </summary>
    public partial class Borghorizontal :  UserControl, IGuiDialog
    {
        /// <summary>
        /// Images of the 6-to-20 scale, searched in list order by Release when the scale is neither
        /// pain nor modified Borg.
        /// </summary>
        private List<Image> MyElementsTwenty = new List<Image>();
        /// <summary>
        /// Images of the 0-to-10 scale, which the pain and modified Borg scales share.
        /// </summary>
        private List<Image> MyElementsTen = new List<Image>();
        /// <summary>
        /// This field drives both which list Release searches and which recording call it makes;
        /// the constructor replaces the initial value with ModifiedBorg.
        /// </summary>
        private Scale MyCurrentScale = Scale.RatingScalePain;
        public event EventHandler Done;
        public Borghorizontal()
        {
            InitializeComponent();
            // Each Tag holds the rating the image stands for, read back in Release with an int
            // cast; Bt1 to Bt11 give 0 to 10.
            Bt1.Tag = 0;
            Bt2.Tag = 1;
            Bt3.Tag = 2;
            Bt4.Tag = 3;
            Bt5.Tag = 4;
            Bt6.Tag = 5;
            Bt7.Tag = 6;
            Bt8.Tag = 7;
            Bt9.Tag = 8;
            Bt10.Tag = 9;
            Bt11.Tag = 10;

            // B1 to B15 give 6 to 20, so for example B5 records 10.
            B1.Tag = 6;
            B2.Tag = 7;
            B3.Tag = 8;
            B4.Tag = 9;
            B5.Tag = 10;
            B6.Tag = 11;
            B7.Tag = 12;
            B8.Tag = 13;
            B9.Tag = 14;
            B10.Tag = 15;
            B11.Tag = 16;
            B12.Tag = 17;
            B13.Tag = 18;
            B14.Tag = 19;
            B15.Tag = 20;

            MyElementsTwenty.Add(B1);
            MyElementsTwenty.Add(B2);
            MyElementsTwenty.Add(B3);
            MyElementsTwenty.Add(B4);
            MyElementsTwenty.Add(B5);
            MyElementsTwenty.Add(B6);
            MyElementsTwenty.Add(B7);
            MyElementsTwenty.Add(B8);
            MyElementsTwenty.Add(B9);
            MyElementsTwenty.Add(B10);
            MyElementsTwenty.Add(B11);
            MyElementsTwenty.Add(B12);
            MyElementsTwenty.Add(B13);
            MyElementsTwenty.Add(B14);
            MyElementsTwenty.Add(B15);

            MyElementsTen.Add(Bt1);
            MyElementsTen.Add(Bt2);
            MyElementsTen.Add(Bt3);
            MyElementsTen.Add(Bt4);
            MyElementsTen.Add(Bt5);
            MyElementsTen.Add(Bt6);
            MyElementsTen.Add(Bt7);
            MyElementsTen.Add(Bt8);
            MyElementsTen.Add(Bt9);
            MyElementsTen.Add(Bt10);
            MyElementsTen.Add(Bt11);

            // Starting on modified Borg also fills the header texts, since SetMode ends by
            // refreshing them.
            SetMode(Scale.ModifiedBorg);

            // The subscription keeps the texts in step with later language switches, and the
            // direct call fills them for the current language.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Any scale other than pain or modified Borg falls to the last branch, which shows the
        /// 6-to-20 images and hides the 0-to-10 panel.
        /// </summary>
        public void SetMode(Scale scale)
        {
            MyCurrentScale = scale;
            if (scale == Scale.RatingScalePain)
            {
                RPEHeader.Visibility = tTenBorg.Visibility = BorgTwenty.Visibility = Visibility.Hidden;
                tPain.Visibility = BorgTenScale.Visibility = Visibility.Visible;
            } else if (scale == Scale.ModifiedBorg)
            {
                RPEHeader.Visibility = tTenBorg.Visibility = BorgTenScale.Visibility = Visibility.Visible;
                BorgTwenty.Visibility = tPain.Visibility = Visibility.Hidden;
            } else
            {
                BorgTenScale.Visibility = Visibility.Hidden;
                RPEHeader.Visibility = BorgTwenty.Visibility = Visibility.Visible;
            }
            // The header key depends on the scale, so the texts must be refreshed after every
            // switch.
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        public bool DoGUIBack()
        {
            return false;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // Pain selects "PainScale", modified Borg selects "ModifiedBorgScale", and any other
            // scale selects "BorgScale".
            Header.Text = GuiHelper.GetString(MyCurrentScale == Scale.RatingScalePain ? "PainScale" : (MyCurrentScale == Scale.ModifiedBorg ? "ModifiedBorgScale" : "BorgScale"));
            RPEHeader.Text = GuiHelper.GetString("RPEHeader");
            // The done button is labelled with the "Cancel" string.
            tDone.Text =  GuiHelper.GetString("Cancel");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            if (MyCurrentScale == Scale.ModifiedBorg || MyCurrentScale == Scale.RatingScalePain ) 
            foreach (Image i in MyElementsTen)
                {
                    if (GuiHelper.IsPointInControl(p, i))
                    {
                    // Modified Borg passes the scale to AddBorgPoint, while pain ratings go
                    // through AddPain, which takes no scale.
                    if(MyCurrentScale ==Scale.ModifiedBorg)
                        RatingScale.Instance.AddBorgPoint(MyCurrentScale, RMControl.GetInstance.CurrentProfileTime, (int)i.Tag);
                    else
                            RatingScale.Instance.AddPain( RMControl.GetInstance.CurrentProfileTime, (int)i.Tag);

                    Done?.Invoke(this, EventArgs.Empty);
                    }
                }
            else
            {
                
                foreach (Image i in MyElementsTwenty)
                {
                    if (GuiHelper.IsPointInControl(p, i))
                    {
                        RatingScale.Instance.AddBorgPoint(MyCurrentScale, RMControl.GetInstance.CurrentProfileTime, (int)i.Tag);

                        Done?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            // A release on bDone raises Done without recording any rating.
            if(GuiHelper.IsPointInControl(p,bDone))
                Done?.Invoke(this, EventArgs.Empty);
        }

        public void Reset()
        {

        }
    }
}
