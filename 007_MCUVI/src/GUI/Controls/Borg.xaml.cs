/*
 * Shows a menu of rating scales and turns a release point into a request to display one of them.
 * The constructor subscribes to the shared scale's change event and to the language change event,
 * sets the shared scale to Borg, and then fills the captions once, so the labels are set even if
 * no event fires. Release checks the point against three child controls in turn and raises
 * ShowRatingScale for the first one hit.
 */
namespace MCU_VI.GUI.Controls
{
    using MCU_VI.GUI.Common;
    using MCU_VI.Logic.Control;
    using MCU_VI.Logic.Recording;
    using MCU_VI.Logic.Service;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class Borg : UserControl, IGuiDialog
    {
        public Borg()
        {
            this.InitializeComponent();

            // Subscribed before CurrentScale is assigned below, so any ScaleChanged raised by that
            // assignment already reaches this control.
            RatingScale.Instance.ScaleChanged += this.Instance_ScaleChanged;

            RatingScale.Instance.CurrentScale = RatingScale.Scale.Borg;

            DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;

            this.HandleLanguageChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A scale change only refreshes the captions, because the texts shown here do not depend
        /// on which scale is current.
        /// </summary>
        private void Instance_ScaleChanged(object sender, EventArgs e)
        {
            this.HandleLanguageChanged(this, EventArgs.Empty);
        }

        public event EventHandler<RatingScaleEventArgs> ShowRatingScale;

        /// <summary>
        /// Returns false on every call.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.tBorg.Text = GuiHelper.GetString("BorgScale");
            this.tmodBorg.Text = GuiHelper.GetString("ModifiedBorgScale");
            this.tPain.Text = GuiHelper.GetString("PainScale");
            this.RatingHeader.Text = GuiHelper.GetString("RatingScales");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // The two Borg areas store the choice in the shared RatingScale before raising the
            // event. The pain area leaves CurrentScale unchanged and names RatingScalePain only in
            // the event arguments.
            if (GuiHelper.IsPointInControl(p, this.BorgScale))
            {
                RatingScale.Instance.CurrentScale = RatingScale.Scale.Borg;
                if(this.ShowRatingScale!=null)
                    this.ShowRatingScale(this, new RatingScaleEventArgs(RatingScale.Instance.CurrentScale));
            } else
            if (GuiHelper.IsPointInControl(p, this.ModifiedBorgScale))
            {
                RatingScale.Instance.CurrentScale = RatingScale.Scale.ModifiedBorg;
                if (this.ShowRatingScale != null)
                    this.ShowRatingScale(this, new RatingScaleEventArgs(RatingScale.Instance.CurrentScale));
            } else
            if (GuiHelper.IsPointInControl(p, this.Pain))
            {
                if (this.ShowRatingScale != null)
                    this.ShowRatingScale(this, new RatingScaleEventArgs(RatingScale.Scale.RatingScalePain));
            }
        }

        public void Reset()
        {
        }

        public class RatingScaleEventArgs : EventArgs
        {
            public RatingScale.Scale ScaleToShow;

            public RatingScaleEventArgs(RatingScale.Scale scaleToShow)
            {
                this.ScaleToShow = scaleToShow;
            }
        }

        private List<RatingElement> MyElements = new List<RatingElement>();
    }
}
