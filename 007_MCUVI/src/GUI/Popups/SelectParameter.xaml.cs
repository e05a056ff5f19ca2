/*
 * Offers a drop-down of display parameters for a changeable display and reports the user's choice.
 * Reset fills the list from the enum names, leaving out names that do not fit the device
 * configuration, and selects the first one left. Init rebuilds the list and selects the given
 * current parameter. Press on the combo box rebuilds and opens the list. Release on Ok or Abort
 * raises SelectionDone with the selected parameter and a flag telling which of the two was
 * pressed.
 */
using MCU_VI.GUI.Common;
using static MCU_VI.GUI.Controls.ChangeableDisplay;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Carries the parameter selected when the dialog closed, and Ok is true only when the Ok
    /// control was released.
    /// </summary>
    class SelectParameterEventArgs : EventArgs
    {
        public bool Ok;
        public ChangeableDisplayParameter NewParameter;

        public SelectParameterEventArgs(ChangeableDisplayParameter newParameter, bool ok)
        {
            Ok = ok;
            NewParameter = newParameter;
        }
    }

    /// <summary>
    /// Interaction logic for SelectParameter.xaml
    /// </summary>
    public sealed partial class SelectParameter : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised only from Release, for both Ok and Abort, so handlers must check Ok before using
        /// NewParameter.
        /// </summary>
        internal event EventHandler<SelectParameterEventArgs> SelectionDone;

        /// <summary>
        /// Calling the language handler once here fills the combo box with translated texts before
        /// the dialog is first shown.
        /// </summary>
        public SelectParameter()
        {
            InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
            Reset();
        }

        #region IGUIDialog

        /// <summary>
        /// Every language change clears and rebuilds the list, since item texts are fetched through
        /// GetString when they are created, so the current selection falls back to the first item.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            SelectParameterHeader.Text = GuiHelper.GetString("SelectParameterHeader");
            Abortext.Text = GuiHelper.GetString("Abort");
            Reset();
        }

        public void Init(ChangeableDisplayParameter currentParameter)
        {
            Reset();
            SetCurrentParameterHighlight(currentParameter);
        }

        /// <summary>
        /// Matches on each item's Tag, the parsed enum value. If the parameter was filtered out by
        /// Reset, nothing matches and the first item stays selected.
        /// </summary>
        private void SetCurrentParameterHighlight (ChangeableDisplayParameter currentParameter)
        {
            ComboBoxItem oldItem = null;
            foreach (ComboBoxItem item in cbSelectParameter.Items)
            {
                if (item.Tag.Equals(currentParameter))
                {
                    oldItem = item;
                }
            }

            if (oldItem != null)
            {
                cbSelectParameter.SelectedItem = oldItem;
            }
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Rebuilding with the selected item's parameter refreshes the list against the current
        /// options and mode while keeping the user's selection. The hover element is hidden under
        /// its lock while the drop-down is open.
        /// </summary>
        public void Press(Point p)
        {
            if (GuiHelper.IsPointInControl(p, cbSelectParameter, false))
            {
                Init((ChangeableDisplayParameter)((ComboBoxItem)cbSelectParameter.SelectedItem).Tag);
                cbSelectParameter.IsDropDownOpen = true;
                lock (GuiHelper.HoverElementLock)
                {
                    GuiHelper.HoverElement.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// A release outside both Ok and Abort does nothing, so the dialog stays open.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, Ok, false))
            {
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Switched parameter: " + ((ChangeableDisplayParameter)((ComboBoxItem)cbSelectParameter.SelectedItem).Tag).ToString());
                SelectionDone?.Invoke(this, new SelectParameterEventArgs((ChangeableDisplayParameter)((ComboBoxItem)cbSelectParameter.SelectedItem).Tag, true));
            }
            else if (GuiHelper.IsPointInControl(p, Abort, false))
            {
                SelectionDone?.Invoke(this, new SelectParameterEventArgs((ChangeableDisplayParameter)((ComboBoxItem)cbSelectParameter.SelectedItem).Tag, false));
            }
        }

        /// <summary>
        /// Clearing SelectedItem before Items.Clear ensures no stale item remains selected while
        /// the list is rebuilt.
        /// </summary>
        public void Reset()
        {
            cbSelectParameter.SelectedItem = null;
            cbSelectParameter.Items.Clear();
            foreach (String str in Enum.GetNames(typeof(ChangeableDisplayParameter)))
            {
                if (str.ToLower().Contains("goal"))
                {
                    continue;
                }
                if (!OptionsManagement.IsBicycleErgometer && str.Equals("ErgoSpeed"))
                {
                    continue;
                }
                if (OptionsManagement.IsBicycleErgometer && str.Equals("Steps"))
                {
                    continue;
                }
                if (OptionsManagement.IsBicycleErgometer && (str.Equals("AltitudeDifference") || str.Equals("Pace")))
                {
                    continue;
                }
                if (!OptionsManagement.IsBicycleErgometer && str.Equals("ErgoTorque"))
                {
                    continue;
                }
                if(!OptionsManagement.IsBicycleErgometer && str.ToLower().Contains("gear"))
                {
                    continue;
                }
                // Gear values are offered only on a bicycle ergometer in quick start, where the
                // gear sets the load.
                if (OptionsManagement.IsBicycleErgometer && str.ToLower().Contains("gear") && BEControl.GetInstance.CurrentMode != ProfileMode.Quickstart)
                {
                    continue;
                }
                if(OptionsManagement.GetInstance.IsParaControl() && str.ToLower().Contains("steps"))
                {
                    continue;
                }
                // Names containing "steps" are also dropped when step detection is switched off or
                // when the elevator type selection equals either of the two listed values.
                if (str.ToLower().Contains("steps") && (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_StepDetectionOn_164) ||
                            OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_ElevatorType_123) == 0x62 ||
                            OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_ElevatorType_123) == 0x10))
                {
                    continue;
                }

                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Name = "selecParam" + str;
                comboBoxItem.Content = GuiHelper.GetString(str.ToString());
                // Tag holds the enum value, which Init and Release read back by casting.
                comboBoxItem.Tag = Enum.Parse(typeof(ChangeableDisplayParameter), str);
                cbSelectParameter.Items.Add(comboBoxItem);
            }
            // The first remaining item is selected, so Release has a selection whenever at least
            // one name passed the filters.
            cbSelectParameter.SelectedIndex = 0;
        }

        #endregion

        #region IGUIElement
        /// <summary>
        /// Key input is ignored. The dialog reacts only through Press and Release.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }
        #endregion

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
