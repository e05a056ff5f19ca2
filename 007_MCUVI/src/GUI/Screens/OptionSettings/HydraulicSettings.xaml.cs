/*
 * Lists hydraulic options from HydraulicManagement in a reusable set of HydraulicLine rows,
 * filtered by category, and opens an editor overlay (numeric input, yes/no choice or info text)
 * when a row asks for it. The rows are created in HandleLanguageChanged when hydraulics are
 * available and the list is still empty; ActView then fills and shows them for the current
 * category. Touch input arrives through Press and Release, which send it to a visible overlay
 * first and only then to the category selector, the list or OK. While an editor is open,
 * CurrentEditedOption holds the option and the list and category stop taking hits until the editor
 * applies or aborts.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Popups;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Screens.OptionSettings
{
    public partial class HydraulicSettings : UserControl, IGuiDialog
    {

        #region events

        /// <summary>
        /// Raised when the Stop key is released or a release lands on OK.
        /// </summary>
        public event EventHandler Done;
        #endregion events

        #region members

        /// <summary>
        /// Set by Line_ChangeValueRequested and cleared by every handler that closes an overlay;
        /// both Apply handlers dereference it, so they depend on it having been set.
        /// </summary>
        private HydraulicOption CurrentEditedOption;
        /// <summary>
        /// Starts at CatAll, so the first ActView shows every option.
        /// </summary>
        private string CurrentCategory = HydraulicOption.CatAll;
        #endregion members

        #region construction

        public HydraulicSettings()
        {
            InitializeComponent();

            MyCategory.IsHydraulic = true;
            MyCategory.Init();

            NewDoubleValue.AbortInput += NewDoubleValue_AbortInput;
            NewDoubleValue.Apply += NewDoubleValue_Apply;
            OptionsInfoText.Done += OptionsInfoText_Done;
            MyOptionsChoice.Apply += MyOptionsChoice_Apply;
            MyOptionsChoice.AbortChange += MyOptionsChoice_AbortChange;
            MyCategory.SelectionDone += MyCategory_SelectionDone;
            // Called directly so the rows and the category label exist before any language change
            // arrives; the subscription below then repeats this on later changes.
            HandleLanguageChanged(this, new EventArgs());

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
        }

        #endregion construction

        #region internal methods

        /// <summary>
        /// CurrentCategory is only updated in MyCategory_SelectionDone, so the shown rows follow
        /// this selection only once MyCategory raises SelectionDone.
        /// </summary>
        public void SetErrorCategory()
        {
            MyCategory.SelectecHydraulicCategory = HydraulicOption.CatFaulty;
        }

        private void MyCategory_SelectionDone(object sender, EventArgs e)
        {
            CurrentCategory = MyCategory.SelectecHydraulicCategory;
            ActView();
        }

        /// <summary>
        /// Hides and resets every row, collects the matching options, sorts them by Number and
        /// fills rows from index 0 upward. For example, matching options numbered 12, 3 and 7 go to
        /// rows 0, 1 and 2 as 3, 7, 12, and every other row stays hidden. There is one row per
        /// hydraulic option, so the filtered list fits into the rows.
        /// </summary>
        private void ActView()
        {
            // The rows may not exist yet, so this tries to build them first.
            if (MyOptions.Children.Count == 0)
            {
                HandleLanguageChanged(this, new EventArgs());
            }

            foreach (HydraulicLine o in MyOptions.Children)
            {
                o.Visibility = Visibility.Hidden;
                o.Reset();
            }

            List<HydraulicOption> MyOptionsList = new List<HydraulicOption>();
            int LineCounter = 0;
            foreach (HydraulicOption o in HydraulicManagement.Instance.MyHydraulics.Values)
            {
                // CatAll matches every option; the CatFaulty branch adds options that are in fail,
                // alongside any option whose own Category is CatFaulty.
                if (o.Category == CurrentCategory || CurrentCategory == HydraulicOption.CatAll)
                {
                    MyOptionsList.Add(o);
                }
                else if (CurrentCategory == HydraulicOption.CatFaulty && o.IsInFail)
                {
                    MyOptionsList.Add(o);
                }
            }
            // Sorting by Number makes the order of rows independent of the order in which the
            // dictionary enumerates its values.
            MyOptionsList.Sort((a, b)
                =>
            {
                return a.Number.CompareTo(b.Number);
            });

            foreach (HydraulicOption o in MyOptionsList)
            {
                HydraulicLine h = (HydraulicLine)MyOptions.Children[LineCounter++];
                h.Margin = new Thickness(0, 5, 0, 0);
                h.SetOption(o);
                h.Visibility = Visibility.Visible;
            }

            // Only the first row loses its top margin, so the list starts flush with its container
            // while the other rows keep their 5-unit gap.
            if (MyOptions.Children.Count > 0 &&
                MyOptions.Children[0] is HydraulicLine)
            {
                ((HydraulicLine)MyOptions.Children[0]).Margin = new Thickness(0.0);
            }
        }

        private void MyOptionsChoice_AbortChange(object sender, EventArgs e)
        {
            MyOptionsChoice.Visibility = Visibility.Hidden;
            CurrentEditedOption = null;
            // Turns hit testing on the list and category back on after ShowEditOption turned it
            // off; every close handler does the same.
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyOptionsChoice_Apply(object sender, EventArgs e)
        {
            if (CurrentEditedOption.IsBoolValue)
            {
                // Choice index 0 stores 0 and any other index stores 1; for a non-bool option no
                // value is written and the overlay only closes.
                CurrentEditedOption.SetNewValue(MyOptionsChoice.SelectedIndex != 0 ? 1 : 0);
            }

            MyOptionsChoice.Visibility = Visibility.Hidden;
            CurrentEditedOption = null;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void OptionsInfoText_Done(object sender, EventArgs e)
        {
            OptionsInfoText.Visibility = Visibility.Hidden;
            CurrentEditedOption = null;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void NewDoubleValue_AbortInput(object sender, EventArgs e)
        {
            NewDoubleValue.Visibility = Visibility.Hidden;
            CurrentEditedOption = null;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void NewDoubleValue_Apply(object sender, EventArgs e)
        {
            // The cast drops the fractional part, e.g. 12.7 is stored as 12.
            CurrentEditedOption.SetNewValue((int)NewDoubleValue.CurrentValue.Value);
            NewDoubleValue.Visibility = Visibility.Hidden;
            CurrentEditedOption = null;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // The language event may come from another thread, so the call is queued onto this
            // control's UI thread and the current call returns.
            if (!(Dispatcher.Thread == System.Threading.Thread.CurrentThread))
            {
                Dispatcher.InvokeAsync(() => { HandleLanguageChanged(sender, e); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            // Rows are built only when hydraulics are enabled, or on an MCU5 interface when that
            // connection selection is nonzero; otherwise nothing here changes.
            if ((OptionsManagement.GetInstance.UseHydraulic ||
                (MSRInterface.GetInstance is MSRMCU5 && OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175) != 0)))
            {
                if (MyOptions.Children.Count == 0)
                {
                    // Creates one hidden row per entry in MyHydraulics and wires its edit and info
                    // requests; ActView later fills and shows them.
                    for (int i = 0; i < HydraulicManagement.Instance.MyHydraulics.Count; i++)
                    {
                        HydraulicLine mytl = new HydraulicLine();
                        mytl.Margin = new Thickness(0, 5, 0, 0);
                        mytl.ChangeValueRequested += Line_ChangeValueRequested;
                        mytl.ShowInfoRequested += Line_ShowInfoRequested;
                        mytl.Visibility = Visibility.Hidden;
                        MyOptions.Children.Add(mytl);
                    }
                }

                Category.Text = GuiHelper.GetString("Category");
                MyCategory.Reset();
            }
        }

        private void Line_ShowInfoRequested(object sender, EventArgs e)
        {
            // show text
            try
            {
                // For both name and info the current-language text is used if present, otherwise
                // English; a missing English entry throws KeyNotFoundException, and the catch
                // below then shows empty texts. Unlike editing, this leaves CurrentEditedOption
                // unset and the list still hit-testable, but Press ignores input while the info
                // text is visible.
                OptionsInfoText.SetText(((HydraulicLine)sender).MyOption.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? ((HydraulicLine)sender).MyOption.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : ((HydraulicLine)sender).MyOption.OptionName[DisplayOptionsManagement.Language.en],
                ((HydraulicLine)sender).MyOption.OptionInfo.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? ((HydraulicLine)sender).MyOption.OptionInfo[DisplayOptionsManagement.GetInstance.CurrentLanguage] : ((HydraulicLine)sender).MyOption.OptionInfo[DisplayOptionsManagement.Language.en],
                ((HydraulicLine)sender).MyOption.ValueToString(),
                "");
            }
            catch
            {
                OptionsInfoText.SetText("", "", "", "");
            }
            OptionsInfoText.Visibility = Visibility.Visible;
        }

        private void Line_ChangeValueRequested(object sender, EventArgs e)
        {
            CurrentEditedOption = ((HydraulicLine)sender).MyOption;
            ShowEditOption();
        }

        /// <summary>
        /// Disables hits on the list and category, then shows the numeric input with the option's
        /// min, max, header and unit for non-bool options, or the choice for bool options.
        /// </summary>
        private void ShowEditOption()
        {
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;

            if (!CurrentEditedOption.IsBoolValue)
            {
                NewDoubleValue.MinValue = CurrentEditedOption.MinValue;
                NewDoubleValue.MaxValue = CurrentEditedOption.MaxValue;
                // Uses this control's own Visibility, so the input only appears if the settings
                // screen itself is visible.
                NewDoubleValue.Visibility = Visibility;
                // set header text
                if (CurrentEditedOption.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage))
                {
                    // Without a name in the current language, the header keeps whatever it showed
                    // last.
                    NewDoubleValue.HeaderString = CurrentEditedOption.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage];
                }
                // A unit starting with "@" is a resource key: "@Key" is shown as
                // GuiHelper.GetString("Key"); any other unit is shown as written.
                if (CurrentEditedOption.OptionalUnitString.StartsWith("@"))
                {
                    NewDoubleValue.UnitString = GuiHelper.GetString(CurrentEditedOption.OptionalUnitString.Substring(1));
                }
                else
                {
                    NewDoubleValue.UnitString = CurrentEditedOption.OptionalUnitString;
                }
            }
            else
            {
                // show Choice
                MyOptionsChoice.Visibility = Visibility;
                MyOptionsChoice.SetOption(CurrentEditedOption);
            }

            // Runs for both branches, so the numeric input is reset even when the choice is shown.
            NewDoubleValue.Reset();
        }

        /// <summary>
        /// Only releases of the Stop key act, raising Done; key presses and other keys are ignored.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            foreach (KeyboardKeyChangedEventArgs.KeyEvent e in er.ChangedKeys)
            {
                if (!e.IsDown)
                {
                    switch (e.Key)
                    {
                        case (KeyboardKey.Stop):
                            if (Done != null)
                            {
                                Done(this, new EventArgs());
                            }
                            break;
                    }
                }
            }
        }

        #endregion internal methods

        #region GUI

        private void MyOptions_PointerPressed(object sender, TouchEventArgs e)
        {
            // Leaves the touch unhandled so it keeps routing to other handlers.
            e.Handled = false;
        }

        /// <summary>
        /// Checks in order: an expanded category is collapsed if the touch is outside it, then a
        /// visible overlay gets the release, then the category, the row list or OK.
        /// </summary>
        public void Release(Point p)
        {
            if (MyCategory.IsExpanded &&
                !GuiHelper.IsPointInControl(p, MyCategory))
            {
                MyCategory.Reduce();
            }
            else if (MyOptionsStrings.Visibility == Visibility.Visible)
            {
                MyOptionsStrings.Release(p);
            }
            else if (MyOptionsChoice.Visibility == Visibility.Visible)
            {
                MyOptionsChoice.Release(p);
            }
            else if (OptionsInfoText.Visibility == Visibility.Visible)
            {
                OptionsInfoText.Release(p);
            }
            else if (NewDoubleValue.Visibility == Visibility.Visible)
            {
                NewDoubleValue.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, MyCategory))
            {
                MyCategory.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, MyOptionsContainer))
            {
                // The container's top-left corner is converted into main-window coordinates and
                // divided by ScaleFactor to match the touch point's units.
                Point point = new Point(0, 0);
                Point origin = MyOptionsContainer.TransformToVisual(Application.Current.MainWindow).Transform(point);
                origin.X /= GuiHelper.ScaleFactor;
                origin.Y /= GuiHelper.ScaleFactor;

                // The first row's lower edge sits 67 units below the container top and each
                // further row 72 units lower. With origin.Y 100, scroll offset 0 and p.Y 200, the
                // edges are 167 and 239, so row 1 is hit.
                int TopPosition = (int)origin.Y + 67;

                for (int i = 0; i < MyOptions.Children.Count; i++)
                {
                    if ((p.Y + (int)MyOptionsContainer.VerticalOffset) < TopPosition)
                    {
                        HydraulicLine mytl = (HydraulicLine)MyOptions.Children[i];
                        if (mytl.Visibility == Visibility.Visible)
                        {
                            // Hidden rows get nothing; because ActView fills rows from index 0,
                            // visible rows come first.
                            mytl.Release(p);
                        }
                        break;
                    }
                    TopPosition += 72;
                }
            }
            else if (GuiHelper.IsPointInControl(p, OK))
            {
                if (Done != null)
                {
                    Done(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// An open choice or string overlay takes the press, and open info or numeric overlays
        /// swallow it; otherwise presses on the category or the list hide the shared hover element.
        /// </summary>
        public void Press(Point p)
        {
            if (MyOptionsStrings.Visibility == Visibility.Visible)
            {
                MyOptionsStrings.Press(p);
                return;
            }
            else if (MyOptionsChoice.Visibility == Visibility.Visible)
            {
                MyOptionsChoice.Press(p);
                return;
            }
            else if (OptionsInfoText.Visibility == Visibility.Visible)
            {
                return;
            }
            else if (NewDoubleValue.Visibility == Visibility.Visible)
            {
                return;
            }

            if (GuiHelper.IsPointInControl(p, MyCategory))
            {
                MyCategory.Press(p);
                // HoverElement is shared through GuiHelper, so its visibility is changed only
                // under HoverElementLock.
                lock (GuiHelper.HoverElementLock)
                {
                    GuiHelper.HoverElement.Visibility = Visibility.Hidden;
                }
            }
            if (GuiHelper.IsPointInControl(p, MyOptionsContainer))
            {
                lock (GuiHelper.HoverElementLock)
                {
                    GuiHelper.HoverElement.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Closes all four overlays, restores hit testing on the list and category and drops the
        /// edited option, then resets the category selector.
        /// </summary>
        public void Reset()
        {
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;

            OptionInfo oi;
            InputNewValueBase inv;
            OptionChoice oc;
            OptionStringValue os;
            oi = OptionsInfoText;
            inv = NewDoubleValue;
            oc = MyOptionsChoice;
            os = MyOptionsStrings;
            os.Visibility = oc.Visibility = inv.Visibility = oi.Visibility = Visibility.Hidden;
            CurrentEditedOption = null;

            MyCategory.Reset();
        }

        /// <summary>
        /// The isDown argument is ignored; keys are forwarded as presses to the numeric input or
        /// the string overlay while each is visible.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (NewDoubleValue.Visibility == Visibility.Visible)
            {
                NewDoubleValue.KeyboardInput(key, true);
            }
            if (MyOptionsStrings.Visibility == Visibility.Visible)
            {
                MyOptionsStrings.KeyboardInput(key, true);
            }
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }

        #endregion GUI
    }
}
