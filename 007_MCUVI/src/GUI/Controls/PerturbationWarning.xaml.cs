/*
 * Shows a touch-driven warning dialog: a localized header, a list of dash-bulleted warning lines
 * and two buttons, and raises Accepted or AbortPerturbation when a touch is released over the
 * matching button. The warning text depends on isHighAccelMode and is rebuilt by
 * HandleLanguageChanged, which runs at construction, on each language change, and whenever SetMode
 * or SetID is called. Calls from other threads are queued onto the control's dispatcher. Keyboard
 * input, presses and Reset do nothing.
 */
using log4net;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for PerturbationWarning.xaml
    /// </summary>
    public partial class PerturbationWarning : UserControl, IGuiDialog
    {
        public event EventHandler Accepted;
        public event EventHandler AbortPerturbation;

        public int ID;

        /// <summary>
        /// Selects which warning string HandleLanguageChanged loads, so it must be set before that
        /// method runs.
        /// </summary>
        public bool isHighAccelMode;

        public PerturbationWarning()
        {
            InitializeComponent();

            HandleLanguageChanged(this, new EventArgs());
            // Subscribes only after the first build, so later language switches rebuild all texts
            // in place.
            Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
        }

        public void SetMode(bool IsHighAcceleration)
        {
            isHighAccelMode = IsHighAcceleration;
            // WPF elements may only be changed on their dispatcher thread. Other callers queue the
            // rebuild and return, so the flag changes at once but the text may update later.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    HandleLanguageChanged(this, EventArgs.Empty);
                });
                return;
            }
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        public void SetID(int id, bool isHighAcceleration)
        {
            ID = id;
            isHighAccelMode = isHighAcceleration;
            // Same dispatcher rule as SetMode; ID and the mode flag are both set before any
            // rebuild is queued.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    HandleLanguageChanged(this, EventArgs.Empty);
                });
                return;
            }
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // Clearing first stops repeated calls from adding duplicate bullets.
            this.PerturbationWarningText.Children.Clear();

            PerturbationHeader.Text = GuiHelper.GetString("Warning");

            //Parse out new lines into individual items
            foreach (string val in GuiHelper.GetString((isHighAccelMode )? "HighAccelerationWarningText" : "PerturbationWarningText").Split(new[] { Environment.NewLine }, StringSplitOptions.None))
            {
                // Each line becomes one bullet. For example, a string with two NewLine separators
                // gives three bullets, and StringSplitOptions.None keeps empty lines as empty
                // bullets.
                BulletDecorator bulletDecorator = new BulletDecorator();
                bulletDecorator.VerticalAlignment = VerticalAlignment.Top;
                bulletDecorator.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                TextBlock WarningBullet = new TextBlock();
                WarningBullet.FontFamily = new FontFamily("Arial");
                WarningBullet.FontStretch = FontStretches.Condensed;
                WarningBullet.FontSize = 20;
                WarningBullet.Text = "-";
                bulletDecorator.Bullet = WarningBullet;

                TextBlock WarningText = new TextBlock();
                WarningText.Margin = new Thickness(5, 0, 0, 0);
                WarningText.TextWrapping = TextWrapping.Wrap;
                WarningText.FontFamily = new FontFamily("Arial");
                WarningText.FontStretch = FontStretches.Condensed;
                WarningText.FontSize = 20;
                WarningText.Text = val;
                bulletDecorator.Child = WarningText;

                this.PerturbationWarningText.Children.Add(bulletDecorator);
            }

            Abortext.Text = GuiHelper.GetString("Abort");
            OkText.Text = GuiHelper.GetString("Accept");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // Only a release triggers an action. The two checks are independent, so a point inside
            // both controls would raise both events.
            if (GuiHelper.IsPointInControl(p, Ok, false))
            {
                Accepted?.Invoke(this, new EventArgs());

            }

            if (GuiHelper.IsPointInControl(p, Abort, false))
            {
                AbortPerturbation?.Invoke(this, new EventArgs());

            }
        }

        public void Reset()
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
