/*
 * Shows one row of the external-control settings screen and drives the protocol chosen for it.
 * SetValues puts the row in one of three modes: a remote-service permission entry with a Delete
 * button, a para-control interface with a Delete button, or an interface whose protocol is picked
 * from a combobox. Picking None turns the interface off at once. Any other pick only records
 * DisclaimerWaiting and raises ShowDisclaimer; SetAccordingToDisclaimer then builds the protocol
 * on a worker task, saves ProtocolManagement and starts it through EnableControl and DoStart. The
 * handleSelection flag and detaching the SelectionChanged handler keep programmatic selection
 * changes from re-entering this flow.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Communication;
using static MCU_VI.Logic.Communication.ProtocolManagement;
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.Logic.Communication.Protocols.External;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using XDOP.Core;

namespace MCU_VI.GUI.Screens.Extern
{
    /// <summary>
    /// Interaction logic for ExternalControlLine.xaml
    /// </summary>
    public sealed partial class ExternalControlLine : UserControl, IGuiDialog
    {
        /// <summary>
        /// Mirrors the last state passed to SetOnOff and is written on the dispatcher thread.
        /// </summary>
        bool IsOn = false;

        /// <summary>
        /// Protocol picked in the combobox whose disclaimer is pending. SetAccordingToDisclaimer
        /// acts on it; for None it only stops the current protocol.
        /// </summary>
        AvailableExternalProtocols DisclaimerWaiting = AvailableExternalProtocols.None;

        public event EventHandler Deleted;
        /// <summary>
        /// Raised for every pick except None, so the host can show a disclaimer before
        /// SetAccordingToDisclaimer is called.
        /// </summary>
        public event EventHandler<EventArgsDisclaimer> ShowDisclaimer;
        /// <summary>
        /// Cleared around programmatic SelectedItem or SelectedIndex changes so
        /// CbOptionValue_SelectionChanged returns at once instead of raising another disclaimer.
        /// </summary>
        bool handleSelection = true;
        /// <summary>
        /// Null in permission mode. SetAccordingToDisclaimer, DisableControl, DoStart and the
        /// non-permission branch of Release dereference it, so they need
        /// SetValues(InterfaceSettings) to have run first.
        /// </summary>
        InterfaceSettings MyInterfaceSetting = null;
        /// <summary>
        /// Set only by SetValues(perm). When it is non-null, Release revokes the permission instead
        /// of destroying an interface.
        /// </summary>
        ExtendedRemoteServicePermissions extendedRemoteServicePermissions = null;

        public ExternalControlLine()
        {
            this.InitializeComponent();
            InitCombobox();
            // Subscribing makes the combobox labels rebuild on every language change; the direct
            // call below fills the combobox the first time.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
            InterfaceName.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
        }

        /// <summary>
        /// Rebuilds the combobox with one item per AvailableExternalProtocols name. Each item has
        /// localized text as its content and the enum value as its Tag, and the previous selection
        /// is kept.
        /// </summary>
        private void InitCombobox()
        {
            // Detached during the rebuild so that clearing and reselecting items does not act like
            // a user choice; it is reattached at the end.
            cbOptionValue.SelectionChanged -= CbOptionValue_SelectionChanged;
            AvailableExternalProtocols selectedItem = AvailableExternalProtocols.None;
            if (cbOptionValue.SelectedItem != null)
                selectedItem = (AvailableExternalProtocols)((ComboBoxItem)cbOptionValue.SelectedItem).Tag;

            cbOptionValue.Items.Clear();
            ErrorImage.Visibility = System.Windows.Visibility.Hidden;

            // Enum.GetNames returns names in value order, so an item's index is its enum position;
            // SetAccordingToDisclaimer selects by those fixed indices.
            string[] names = Enum.GetNames(typeof(AvailableExternalProtocols));

            foreach (string name in names)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                // The current item count is appended, so a name X added as the third item is named
                // extX2.
                cbi.Name = "ext" + name + cbOptionValue.Items.Count;
                cbi.Content = GuiHelper.GetString(name);
                cbi.Tag = Enum.Parse(typeof(AvailableExternalProtocols), name);
                cbOptionValue.Items.Add(cbi);

                if ((AvailableExternalProtocols)cbi.Tag == selectedItem)
                {
                    cbi.IsSelected = true;
                }
            }
            // On the first fill, or when no item matches the old Tag, selection falls back to the
            // first item.
            if (cbOptionValue.SelectedIndex == -1)
            {
                cbOptionValue.SelectedIndex = 0;
            }
            cbOptionValue.SelectionChanged += CbOptionValue_SelectionChanged;
        }

        /// <summary>
        /// Applies the protocol recorded in DisclaimerWaiting. It stops the running protocol and
        /// updates the label and combobox without re-triggering selection handling. It then creates
        /// the new protocol, saves and starts it off the UI thread.
        /// </summary>
        public void SetAccordingToDisclaimer()
        {
            if (MyInterfaceSetting.CurrentProtocol != null)
                MyInterfaceSetting.CurrentProtocol.Stop();

            if (DisclaimerWaiting == AvailableExternalProtocols.TM2100)
            {
                tbOptionValue.Text = GuiHelper.GetString(AvailableExternalProtocols.TM2100.ToString());

                // Selecting by index with handleSelection false keeps the handler from raising the
                // disclaimer again; the index is the enum position InitCombobox gave this
                // protocol.
                handleSelection = false;
                cbOptionValue.SelectedIndex = 2;
                handleSelection = true;
                // Construction, Save and EnableControl run on a thread-pool task, so the UI thread
                // is not held by them.
                Task.Run(() =>
                {
                    MyInterfaceSetting.CurrentProtocol = new GE_T2100(MyInterfaceSetting.Name);
                    ProtocolManagement.Instance.Save();
                    EnableControl();
                });
            }
            else if (DisclaimerWaiting == AvailableExternalProtocols.TMX425_mph)
            {
                tbOptionValue.Text = GuiHelper.GetString(AvailableExternalProtocols.TMX425_mph.ToString());

                handleSelection = false;
                cbOptionValue.SelectedIndex = 3;
                handleSelection = true;
                Task.Run(() =>
                {
                    MyInterfaceSetting.CurrentProtocol = new TMX425(MyInterfaceSetting.Name);
                    ProtocolManagement.Instance.Save();
                    EnableControl();
                });
            }
            else if (DisclaimerWaiting == AvailableExternalProtocols.TMX425_kmh)
            {
                tbOptionValue.Text = GuiHelper.GetString(AvailableExternalProtocols.TMX425_kmh.ToString());

                handleSelection = false;
                cbOptionValue.SelectedIndex = 4;
                handleSelection = true;
                Task.Run(() =>
                {
                    // The same TMX425 class as the mph case, with IsKmH set before the object is
                    // assigned to the setting.
                    TMX425 tmx = new TMX425(MyInterfaceSetting.Name);
                    tmx.IsKmH = true;
                    MyInterfaceSetting.CurrentProtocol = tmx;
                    ProtocolManagement.Instance.Save();
                    EnableControl();
                });
            }
            else if (DisclaimerWaiting == AvailableExternalProtocols.coscom_v4)
            {
                tbOptionValue.Text = GuiHelper.GetString(AvailableExternalProtocols.coscom_v4.ToString());

                handleSelection = false;
                cbOptionValue.SelectedIndex = 1;
                handleSelection = true;
                Task.Run(() =>
                {
                    // coscom_v4 takes the interface object ProtocolManagement creates for this
                    // setting's Id instead of constructing one here.
                    MyInterfaceSetting.CurrentProtocol = ProtocolManagement.Instance.CreateMCU6Interface(MyInterfaceSetting.Id);
                    ProtocolManagement.Instance.Save();
                    EnableControl();
                });
            }
        }

        /// <summary>
        /// Handles a user pick. None disables the interface and clears its protocol immediately.
        /// Every other value only records DisclaimerWaiting and raises ShowDisclaimer, leaving the
        /// actual switch to SetAccordingToDisclaimer.
        /// </summary>
        private void CbOptionValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!handleSelection)
                return;

            if (e.AddedItems.Count > 0)
            {
                switch ((AvailableExternalProtocols)((ComboBoxItem)e.AddedItems[0]).Tag)
                {
                    case AvailableExternalProtocols.None:
                        // In permission mode MyInterfaceSetting is null, so choosing None changes
                        // nothing.
                        if (MyInterfaceSetting != null)
                        {
                            DisableControl();
                            if (MyInterfaceSetting != null && MyInterfaceSetting.Id != null)
                                ProtocolManagement.Instance.DestroyMCU6Interface(MyInterfaceSetting.Id);
                            // A null CurrentProtocol is what SetValues later shows as Off and what
                            // keeps SetAccordingToDisclaimer from calling Stop.
                            MyInterfaceSetting.CurrentProtocol = null;
                            ProtocolManagement.Instance.Save();
                            tbOptionValue.Text = (string)((ComboBoxItem)e.AddedItems[0]).Content;
                        }
                        break;

                    case AvailableExternalProtocols.coscom_v4:
                        if (ShowDisclaimer != null)
                            ShowDisclaimer(this, new EventArgsDisclaimer(AvailableExternalProtocols.coscom_v4));

                        DisclaimerWaiting = AvailableExternalProtocols.coscom_v4;

                        ComboBox cbStart0 = (ComboBox)sender;
                        handleSelection = false;
                        // Reassigns the just-added item with the handler muted, so it stays
                        // selected while the disclaimer is pending.
                        cbStart0.SelectedItem = e.AddedItems[0];
                        handleSelection = true;
                        break;

                    case AvailableExternalProtocols.TM2100:
                        if (ShowDisclaimer != null)
                            ShowDisclaimer(this, new EventArgsDisclaimer(AvailableExternalProtocols.TM2100));

                        DisclaimerWaiting = AvailableExternalProtocols.TM2100;

                        ComboBox cbStart1 = (ComboBox)sender;
                        handleSelection = false;
                        cbStart1.SelectedItem = e.AddedItems[0];
                        handleSelection = true;
                        break;

                    case AvailableExternalProtocols.TMX425_mph:
                    case AvailableExternalProtocols.TMX425_kmh:
                        if (ShowDisclaimer != null)
                            ShowDisclaimer(this, new EventArgsDisclaimer(AvailableExternalProtocols.TM2100));

                        // Both TMX425 entries share this branch. The pending value is read from
                        // the item's Tag, so the mph or km/h choice is kept for
                        // SetAccordingToDisclaimer.
                        DisclaimerWaiting = (AvailableExternalProtocols)((ComboBoxItem)e.AddedItems[0]).Tag;

                        ComboBox cbStart2 = (ComboBox)sender;
                        handleSelection = false;
                        cbStart2.SelectedItem = e.AddedItems[0];
                        handleSelection = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Detaches the selection handler so later combobox changes no longer reach
        /// CbOptionValue_SelectionChanged; any exception from the removal is ignored.
        /// </summary>
        internal void SetNull()
        {
            try
            {
                cbOptionValue.SelectionChanged -= CbOptionValue_SelectionChanged;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Switches the row to permission mode. It hides the protocol combobox, lists the IP, the
        /// optional name and the localized flag on separate lines, shows Delete and narrows the
        /// second column to 120.
        /// </summary>
        internal void SetValues(ExtendedRemoteServicePermissions perm)
        {
            InterfaceName.Text = "";
            extendedRemoteServicePermissions = perm;
            cbOptionValue.Visibility = System.Windows.Visibility.Collapsed;
            InterfaceName.Text = perm.IP;
            if (perm.Name.Length > 0)
                InterfaceName.Text += System.Environment.NewLine + perm.Name;
            // A line break is added only when text already exists; with an empty IP and an empty
            // Name, the flag text stands alone with no leading break.
            InterfaceName.Text += (InterfaceName.Text.Length > 0 ? System.Environment.NewLine : "") + GuiHelper.GetString(perm.Flag.ToString());
            // Cleared so that Release takes the permission branch.
            MyInterfaceSetting = null;
            Delete.Visibility = System.Windows.Visibility.Visible;
            MainGrid.ColumnDefinitions[1].Width = new GridLength(120);
        }

        /// <summary>
        /// Binds the row to an interface setting. Para-control settings get a fixed label, Delete
        /// and a 120-wide column. All other settings show their protocol, preselect it in the
        /// combobox and get a 225-wide column.
        /// </summary>
        internal void SetValues(InterfaceSettings interfaceSetting)
        {
            if (interfaceSetting.InterfaceType == InterfaceSettings.Type.ParaControl)
            {
                cbOptionValue.Visibility = System.Windows.Visibility.Collapsed;
                tbOptionValue.Text = "para control";
                InterfaceName.Text = interfaceSetting.Name;
                MyInterfaceSetting = interfaceSetting;
                Delete.Visibility = System.Windows.Visibility.Visible;
                MainGrid.ColumnDefinitions[1].Width = new GridLength(120);
                return;
            }

            Delete.Visibility = System.Windows.Visibility.Collapsed;
            // The handler is detached while the combobox is synced to the stored protocol, so
            // loading neither raises a disclaimer nor disables the interface.
            cbOptionValue.SelectionChanged -= CbOptionValue_SelectionChanged;
            ErrorImage.Visibility = System.Windows.Visibility.Collapsed;
            MyInterfaceSetting = interfaceSetting;

            if (interfaceSetting.CurrentProtocol == null)
            {
                tbOptionValue.Text = GuiHelper.GetString("Off");
            }
            else
            {
                tbOptionValue.Text = GuiHelper.GetString(interfaceSetting.CurrentProtocol.ExternalProtocol.ToString());
            }

            InterfaceName.Text = interfaceSetting.Name;

            // SetOnOff only records the state and may hide the error image; it does not start or
            // stop the protocol.
            SetOnOff(interfaceSetting.IsActive);

            if (interfaceSetting.CurrentProtocol == null)
            {
                cbOptionValue.SelectedIndex = 0;
            }
            else
            {
                // Walks every item and selects the one whose Tag equals the stored protocol; with
                // no match, the earlier selection stays.
                foreach (object itemO in cbOptionValue.Items)
                {
                    ComboBoxItem cb = (ComboBoxItem)itemO;
                    if (cb.Tag.Equals(interfaceSetting.CurrentProtocol.ExternalProtocol))
                    {
                        cbOptionValue.SelectedItem = cb;
                    }
                }
            }
            cbOptionValue.SelectionChanged += CbOptionValue_SelectionChanged;
            MainGrid.ColumnDefinitions[1].Width = new GridLength(225);
        }

        /// <summary>
        /// Updates state through the dispatcher because EnableControl calls it from the worker task
        /// in SetAccordingToDisclaimer. Turning off also hides the error image.
        /// </summary>
        private void SetOnOff(bool isOn)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                if (isOn)
                {
                    IsOn = true;
                }
                else
                {
                    IsOn = false;
                    ErrorImage.Visibility = System.Windows.Visibility.Collapsed;
                }
            }, DispatcherPriority.Normal);
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }

        #region IGuiScreen
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // InitCombobox reselects by Tag, so the chosen protocol survives the relabel.
            this.InitCombobox();
        }

        /// <summary>
        /// A press inside the combobox opens its dropdown and hides the shared hover element while
        /// holding its lock.
        /// </summary>
        public void Press(Point p)
        {
            if (GuiHelper.IsPointInControl(p, cbOptionValue, true))
            {
                cbOptionValue.IsDropDownOpen = true;
                lock (GuiHelper.HoverElementLock)
                {
                    GuiHelper.HoverElement.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// A release over a visible Delete removes the entry. A permission is set to NotAllowed,
        /// updated by IP and saved; otherwise the protocol is stopped and its interface destroyed.
        /// Deleted then lets the host drop the row.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, Delete, false))
            {
                // Delete is made visible only in permission and para-control modes.
                if (Delete.IsVisible)
                {
                    if (extendedRemoteServicePermissions != null)
                    {
                        extendedRemoteServicePermissions.FlagValue = ExtendedRemoteServicePermissionsFlagValue.NotAllowed;
                        ProtocolManagement.Instance.SetUpdateExtendRemotePermissions(extendedRemoteServicePermissions.IP, extendedRemoteServicePermissions);
                        ProtocolManagement.Instance.Save();
                    }
                    else
                    {
                        if (MyInterfaceSetting.CurrentProtocol != null)
                            MyInterfaceSetting.CurrentProtocol.Stop();
                        ProtocolManagement.Instance.DestroyMCU6Interface(MyInterfaceSetting.Id);
                    }
                    Deleted?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Marks the row on, then starts the interface on a further background task without waiting
        /// for the result.
        /// </summary>
        private void EnableControl()
        {
            SetOnOff(true);

            Task.Run(async () => await DoStart());
        }

        /// <summary>
        /// Stops and destroys the interface, marks it inactive and saves. Clearing CurrentProtocol
        /// is left to the caller.
        /// </summary>
        private void DisableControl()
        {
            SetOnOff(false);

            if (MyInterfaceSetting.CurrentProtocol != null)
                MyInterfaceSetting.CurrentProtocol.Stop();
            MyInterfaceSetting.IsActive = false;
            ProtocolManagement.Instance.DestroyMCU6Interface(MyInterfaceSetting.Id);
            ProtocolManagement.Instance.Save();
        }

        /// <summary>
        /// Starts the current protocol, creating it through ProtocolManagement unless it is already
        /// a GE_T2100 or TMX425. The boolean result sets IsActive and the error image, and a true
        /// result is saved.
        /// </summary>
        private async Task DoStart()
        {
            try
            {
                // For coscom_v4 this swaps in another CreateMCU6Interface result for the same Id
                // before starting.
                if (!(MyInterfaceSetting.CurrentProtocol is GE_T2100) && !(MyInterfaceSetting.CurrentProtocol is TMX425))
                    MyInterfaceSetting.CurrentProtocol = ProtocolManagement.Instance.CreateMCU6Interface(MyInterfaceSetting.Id);

                bool done = await MyInterfaceSetting.CurrentProtocol.StartInterface(new XDOP.Core.ProtocolOptions());

                // When running off the dispatcher thread, the result is first applied on the
                // dispatcher.
                if (this.Dispatcher.Thread != Thread.CurrentThread)
                {
                    await this.Dispatcher.InvokeAsync(() =>
                    {
                        SetStartExternalResult(done);
                    }, DispatcherPriority.Normal);
                }
                if (done)
                    ProtocolManagement.Instance.Save();

                SetStartExternalResult(done);
            }
            catch (Exception)
            {
                // Any exception from creating or starting the protocol shows the error image on
                // the dispatcher and leaves IsActive unchanged.
                await this.Dispatcher.InvokeAsync(() =>
                {
                    ErrorImage.Visibility = System.Windows.Visibility.Visible;
                }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// True marks the setting active; false shows the error image and marks the setting
        /// inactive.
        /// </summary>
        private void SetStartExternalResult(bool done)
        {
            if (done)
            {
                MyInterfaceSetting.IsActive = true;
            }
            else
            {
                ErrorImage.Visibility = System.Windows.Visibility.Visible;
                MyInterfaceSetting.IsActive = false;
            }
        }

        public void Reset()
        {
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {

        }

        public bool DoGUIBack()
        {
            return false;
        }

        /// <summary>
        /// Carries a protocol value to ShowDisclaimer subscribers so they can pick which disclaimer
        /// to show.
        /// </summary>
        public class EventArgsDisclaimer : EventArgs
        {
            public AvailableExternalProtocols Protokoll;
            public EventArgsDisclaimer(AvailableExternalProtocols protokoll)
            {
                Protokoll = protokoll;
            }
        }
        #endregion
    }
}
