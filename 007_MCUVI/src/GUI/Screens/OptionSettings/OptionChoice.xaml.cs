/*
 * Shows one option's value as a choice list in a dialog that is driven by pointer presses and
 * releases rather than by normal input routing. One of three SetOption overloads, one per option
 * source, fills the header and the combo box. Each combo item carries its option value in Tag, and
 * SelectedIndex reads that value back. For one option number, picking certain values shows a
 * disclaimer panel over the dialog. While the panel is open, ordinary presses and releases are
 * ignored until OK keeps the new choice or Abort restores the previous one. Apply and AbortChange
 * report the user's final decision to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Control;
using MCU_VI.GUI.Common;

namespace MCU_VI.GUI.Screens.OptionSettings
{
    /// <summary>
    /// Interaction logic for OptionChoice.xaml
    /// </summary>
    public sealed partial class OptionChoice : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised when OK is released while no disclaimer is showing; the caller is expected to
        /// read SelectedIndex then.
        /// </summary>
        public event EventHandler Apply;
        public event EventHandler AbortChange;

        /// <summary>
        /// Gates the disclaimer logic. The SetOption overloads clear it while they fill and
        /// preselect items, so that programmatic selection never opens the disclaimer. They set it
        /// again only once filling is complete.
        /// </summary>
        private bool ShowDisclaimer = false;
        private Option MyOption;

        /// <summary>
        /// Returns the Tag of the selected item, which is the option value and not the item's
        /// position in the list. An item must be selected, or the cast fails. Tag meanings differ
        /// by source: the MCU5 no-format and OptionBool lists use 0 for yes and 1 for no, while the
        /// MCU5 Switch and hydraulic lists use 0 for no and 1 for yes.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                ComboBoxItem item = (ComboBoxItem)cbOptionValue.SelectedItem;
                return (int)item.Tag;
            }
        }
        public OptionChoice()
        {
            InitializeComponent();
            cbOptionValue.SelectionChanged += CbOptionValue_SelectionChanged;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Called once here so the Abort captions are filled before the first language change
            // arrives.
            HandleLanguageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Tag of the item selected before the change that opened the disclaimer; -1 means none is
        /// recorded, so Abort has nothing to restore.
        /// </summary>
        int LastIndex = -1;
        private void CbOptionValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reacts only after SetOption has finished and an option is held in MyOption, and only
            // when a new item was actually selected.
            if (ShowDisclaimer && e.AddedItems != null && e.AddedItems.Count > 0 && MyOption != null)
            {
                if (MyOption.OptionNumber == OptionsManagement.AvailableOptions.LT_RS232ConnectionType_500 || MyOption.OptionNumber ==
                   OptionsManagement.AvailableOptions.LT_RS232ConnectionType_500)
                {
                    // Records the outgoing value so Abort in Release can return to it.
                    if (e.RemovedItems.Count > 0)
                    {
                        LastIndex = (int)((ComboBoxItem)e.RemovedItems[0]).Tag;
                    }
                    // Maps the new value to a disclaimer text key: 1 gives "DisclaimerV4" and 3, 4
                    // or 5 give "DisclaimerT2100". Any other value leaves the key empty, so no
                    // panel is shown.
                    int i = (int)((ComboBoxItem)e.AddedItems[0]).Tag;
                    string tag = "";
                    if (i == 1)
                    {
                        tag = "DisclaimerV4";
                    }
                    if (i == 3)
                    {
                        tag = "DisclaimerT2100";
                    }
                    if (i == 4 || i == 5)
                    {
                        tag = "DisclaimerT2100";
                    }
                    if (tag != "")
                    {
                        DisclaimerText.Text = MCU_VI.GUI.Common.GuiHelper.GetString(tag);
                        gridDisclaimer.Visibility = Visibility.Visible;
                        // NaN lets the control size itself to its content while the disclaimer is
                        // visible; Release and SetOption set the fixed 811 by 446 size again.
                        this.Width = Double.NaN;
                        this.Height = Double.NaN;
                    }
                }
            }
        }


        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            AbortDisclaimer_OkText.Text = Abort_OkText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("Abort");
        }
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }
        /// <summary>
        /// While the disclaimer is visible, presses are swallowed so the combo box cannot be opened
        /// behind it.
        /// </summary>
        public void Press(Point p)
        {
            if (gridDisclaimer.Visibility == Visibility.Visible)
            {
                return;
            }
            if (GuiHelper.IsPointInControl(p, cbOptionValue))
            {
                cbOptionValue.IsDropDownOpen = true;
                // The hover element is changed under the shared lock used by GuiHelper.
                lock (GuiHelper.HoverElementLock)
                {
                    GuiHelper.HoverElement.Visibility = Visibility.Collapsed;
                }
            }
        }
        public void Release(Point p)
        {
            // While the disclaimer is visible, only its OK and Abort buttons respond, and the
            // method returns before the dialog's own OK and Abort are tested.
            if (gridDisclaimer.Visibility == Visibility.Visible)
            {
                if (GuiHelper.IsPointInControl(p, OKDisclaimer))
                {
                    gridDisclaimer.Visibility = Visibility.Collapsed;
                    this.Width = 811;
                    this.Height = 446;
                }
                if (GuiHelper.IsPointInControl(p, AbortDisclaimer))
                {
                    gridDisclaimer.Visibility = Visibility.Collapsed;
                    this.Width = 811;
                    this.Height = 446;
                    if (LastIndex != -1)
                    {
                        // ShowDisclaimer is switched off while the old item is reselected. Without
                        // this, the reselection would raise SelectionChanged and could open the
                        // disclaimer again. The previous flag value is restored afterwards.
                        bool LastShowDisclaimer = ShowDisclaimer;
                        ShowDisclaimer = false;
                        cbOptionValue.SelectedItem = cbOptionValue.Items.Cast<ComboBoxItem>().FirstOrDefault(it => (int)it.Tag == LastIndex);
                        ShowDisclaimer = LastShowDisclaimer;
                    }
                }
                return;
            }
            if (GuiHelper.IsPointInControl(p, OK))
            {
                if (Apply != null)
                {
                    Apply(this, new EventArgs());
                }
                return;
            }
            if (GuiHelper.IsPointInControl(p, Abort))
            {
                if (AbortChange != null)
                {
                    AbortChange(this, new EventArgs());
                }
                return;
            }

        }
        public void Reset()
        {
        }

        internal void SetOption(MCU_VI.Logic.Service.MCU5.MCU5Option o)
        {
            gridDisclaimer.Visibility = Visibility.Collapsed;
            this.Width = 811;
            this.Height = 446;
            ShowDisclaimer = false;
            // Header is the option number and title in the current language, falling back to
            // English when no title exists for the current language.
            HeaderText.Text = o.BaseOption.Titles.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? o.BaseOption.OptionNumber.ToString() + " " + o.BaseOption.Titles[DisplayOptionsManagement.GetInstance.CurrentLanguage] : o.BaseOption.OptionNumber.ToString() + " " + o.BaseOption.Titles[DisplayOptionsManagement.Language.en];
            cbOptionValue.Items.Clear();
            // With no format, a yes/no list is built with "no" (tag 1) preselected, whatever the
            // option's stored value is.
            if (o.BaseOption.Format == null)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = GuiHelper.GetString("yes");
                item.Tag = 0;
                cbOptionValue.Items.Add(item);
                item = new ComboBoxItem();
                item.Content = MCU_VI.GUI.Common.GuiHelper.GetString("no");
                item.Tag = 1;
                cbOptionValue.Items.Add(item);
                cbOptionValue.SelectedIndex = 1;
            }
            else if (o.BaseOption.Format.Dimension.DimensionType == MCU_VI.Logic.Service.MCU5.MCU5Dimension.Dimensions.Switch)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = GuiHelper.GetString("no");
                item.Tag = 0;
                cbOptionValue.Items.Add(item);
                item = new ComboBoxItem();
                item.Content = GuiHelper.GetString("yes");
                item.Tag = 1;
                cbOptionValue.Items.Add(item);
                // o.Value is used as the list position. This works because items are added in tag
                // order 0 and 1; for example, Value 1 selects "yes".
                cbOptionValue.SelectedIndex = o.Value;
            }
            else if (o.BaseOption.Format.Dimension.DimensionType == MCU_VI.Logic.Service.MCU5.MCU5Dimension.Dimensions.tableIndex)
            {
                DisplayOptionsManagement.Language l = DisplayOptionsManagement.GetInstance.CurrentLanguage;
                // Falls back to the first language present in the dictionary. If the dictionary is
                // empty, the method returns with an empty list and ShowDisclaimer still false.
                if (!o.BaseOption.Dictionary.ContainsKey(l))
                {
                    if (o.BaseOption.Dictionary.Count > 0)
                    {
                        l = o.BaseOption.Dictionary.Keys.First();
                    }
                    else
                    {
                        return;
                    }
                }
                foreach (int k in o.BaseOption.Dictionary[l].Keys)
                {
                    // Only table keys inside MinValue..MaxValue are offered. For example, with Min
                    // 2, Max 4 and keys 0 to 5, the items are 2, 3 and 4.
                    if (o.MinValue <= k && o.MaxValue >= k)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = o.BaseOption.Dictionary[l][k];
                        if (k == o.Value)
                        {
                            item.IsSelected = true;
                        }
                        item.Tag = k;
                        cbOptionValue.Items.Add(item);
                    }
                }
            }
            ShowDisclaimer = true;
        }

        /// <summary>
        /// Also stores the option in MyOption, which the disclaimer check in
        /// CbOptionValue_SelectionChanged requires.
        /// </summary>
        public void SetOption(MCU_VI.Logic.Service.Option o)
        {
            gridDisclaimer.Visibility = Visibility.Collapsed;
            ShowDisclaimer = false;
            this.Width = 811;
            this.Height = 446;

            MyOption = o;
            HeaderText.Text = o.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? GuiHelper.GetString("Option") + " " + ((int)o.OptionNumber).ToString() + ": " + o.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : GuiHelper.GetString("Option") + " " + ((int)o.OptionNumber).ToString() + ": " + o.OptionName[DisplayOptionsManagement.Language.en];
            cbOptionValue.Items.Clear();
            if (o is OptionBool)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = MCU_VI.GUI.Common.GuiHelper.GetString(((OptionBool)o).YesValue);
                item.Tag = 0;
                cbOptionValue.Items.Add(item);
                item = new ComboBoxItem();
                item.Content = MCU_VI.GUI.Common.GuiHelper.GetString(((OptionBool)o).NoValue);
                item.Tag = 1;
                cbOptionValue.Items.Add(item);
                // A false Value selects position 1, the "no" entry; true selects the "yes" entry
                // at position 0.
                cbOptionValue.SelectedIndex = ((OptionBool)o).Value == false ? 1 : 0;
            }
            if (o is OptionSelection)
            {
                OptionSelection selection = (OptionSelection)o;

                if (o.OptionNumber == OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157)
                {
                    // Called only for this option number, and before AvailableValues is enumerated
                    // below.
                    OptionsManagement.GetInstance.ActSerialPorts_157();
                }
                foreach (int l in selection.AvailableValues.Keys)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = selection.AvailableValues[l].ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? selection.AvailableValues[l][DisplayOptionsManagement.GetInstance.CurrentLanguage] : selection.AvailableValues[l][DisplayOptionsManagement.Language.en];
                    if (l == selection.SelectedIndex)
                    {
                        item.IsSelected = true;
                    }
                    item.Tag = l;
                    cbOptionValue.Items.Add(item);
                }
            }
            ShowDisclaimer = true;
        }

        public void SetOption(MCU_VI.Logic.Service.Hydraulic.HydraulicOption o)
        {
            gridDisclaimer.Visibility = Visibility.Collapsed;
            ShowDisclaimer = false;
            this.Width = 811;
            this.Height = 446;

            HeaderText.Text = o.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? GuiHelper.GetString("Option") + " " + o.Number.ToString() + ": " + o.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : GuiHelper.GetString("Option") + " " + o.Number.ToString() + ": " + o.OptionName[DisplayOptionsManagement.Language.en];
            cbOptionValue.Items.Clear();
            // Only boolean hydraulic options get items; for any other kind the list stays empty.
            if (o.IsBoolValue)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = o.NoValue;
                item.Tag = 0;
                cbOptionValue.Items.Add(item);
                item = new ComboBoxItem();
                item.Content = o.YesValue;
                item.Tag = 1;
                cbOptionValue.Items.Add(item);
                cbOptionValue.SelectedIndex = o.BoolValue == true ? 1 : 0;
            }
            ShowDisclaimer = true;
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
