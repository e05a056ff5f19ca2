/*
 * Shows an information text for an option, with a header, a scrollable body, the current value and
 * an optional factory value. SetText fills everything and resets scrolling to the top. In the
 * body, "xxx" markers switch part of the text to the hpcFont family. Release handles the dialog's
 * only input: Up and Down scroll by 200 units within the body's height, and OK raises Done.
 */
using System;
using System.Linq;
using System.Text;

namespace MCU_VI.GUI.Screens.OptionSettings
{
    /// <summary>
    /// Interaction logic for OptionInfo.xaml
    /// </summary>
    public sealed partial class OptionInfo : System.Windows.Controls.UserControl, IGuiDialog
    {
        /// <summary>
        /// Vertical scroll position that is tracked here and pushed to the ScrollViewer, kept
        /// between 0 and the body height minus the viewport height.
        /// </summary>
        int CurrentOffset = 0;
        public event EventHandler Done;
        public OptionInfo()
        {
            InitializeComponent();
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            CurrentValue.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
            FactoryValue.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
            HandleLanguageChanged(this, new EventArgs());
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
          CurrentText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("CurrentValueText");
          FactoryText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("FactoryValueText");
        }
        public void ExternalKeysChanged(MCU_VI.Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }
        public void Press(System.Windows.Point p)
        {
        }
        public void Release(System.Windows.Point p)
        {
            // No return after raising Done, so the Up and Down checks still run for the same
            // point.
            if (MCU_VI.GUI.Common.GuiHelper.IsPointInControl(p, OK))
            {
                if (Done != null)
                {
                    Done(this, new EventArgs());
                }
            }
            if (MCU_VI.GUI.Common.GuiHelper.IsPointInControl(p, Up) && Up.Visibility == System.Windows.Visibility.Visible)
            {
                CurrentOffset -= 200;
                if (CurrentOffset < 0)
                {
                    CurrentOffset = 0;
                }
                MyScrollViewer.ScrollToVerticalOffset(CurrentOffset);
                return;
            }
            if (MCU_VI.GUI.Common.GuiHelper.IsPointInControl(p, Down) && Down.Visibility == System.Windows.Visibility.Visible)
            {
                CurrentOffset += 200;
                // Clamps to the last full page. For example, with a body 900 high and a viewport
                // 500 high, the offset goes 0, 200, 400 and then stays at 400. If the body is
                // shorter than the viewport, the limit is negative and the next check sets it to
                // 0.
                if (CurrentOffset > BodyText.ActualHeight - MyScrollViewer.ActualHeight)
                {
                    CurrentOffset = (int)(BodyText.ActualHeight - MyScrollViewer.ActualHeight);
                }
                if (CurrentOffset < 0)
                {
                    CurrentOffset = 0;
                }
                MyScrollViewer.ScrollToVerticalOffset(CurrentOffset);
            }
        }
        public void Reset()
        {
        }

        public void SetText(string header, string body, string currentValue, string factoryValue)
        {
            FactoryValue.Text = factoryValue;
            // An empty factory value hides the whole factory row.
            FactoryArea.Visibility = FactoryValue.Text == "" ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            CurrentValue.Text = currentValue;
            CurrentOffset = 0;
            MyScrollViewer.ScrollToVerticalOffset(CurrentOffset);
            // Both the inlines and the plain text are cleared, so nothing from an earlier call
            // remains whichever form is used below.
            BodyText.Inlines.Clear();
            BodyText.Text = "";
            // "xxx" marks switch the font on and off. For example, "a xxxbxxx c" gives "a " in the
            // normal font, "b" in hpcFont, and " c" in the normal font.
            if (body.Contains("xxx") == true)
            {
                    int nextStart = 0;
                    int nextEnd = body.IndexOf("xxx");
                    bool isFormat = false;
                    // Each pass emits the text up to the next marker as a run, in hpcFont when
                    // isFormat is set.
                    while (nextEnd != -1)
                    {
                        System.Windows.Documents.Run r = new System.Windows.Documents.Run();
                        r.Text = body.Substring(nextStart, nextEnd - nextStart);
                        if (isFormat)
                        {
                            r.FontFamily = MCU_VI.GUI.Common.GuiHelper.hpcFont;
                        }
                        nextStart = nextEnd + 3;
                        nextEnd = body.IndexOf("xxx", nextEnd + 2);
                        // If the next marker is directly followed by another 'x', the search moves
                        // on to a later marker. nextStart is moved back to the marker just
                        // consumed, so those characters stay in the text, and the font state is
                        // not toggled.
                        if (nextEnd != -1 && nextEnd + 3 < body.Length && body[nextEnd + 3] == 'x')
                        {
                            nextEnd = body.IndexOf("xxx", nextEnd + 2);
                            nextStart -= 3;
                        }
                        else
                        {
                            isFormat = !isFormat;
                        }
                        BodyText.Inlines.Add(r);
                    }
                    // Text after the last marker always goes into a final run in the normal font.
                    System.Windows.Documents.Run lastRun = new System.Windows.Documents.Run();
                    lastRun.Text = body.Substring(nextStart);
                    BodyText.Inlines.Add(lastRun);
            }
            else
            {
                BodyText.Text = body;
            }
            HeaderText.Text = header;
        }

        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
            return;
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
