/*
 * Lists Wi-Fi networks from the shared Wifi service and lets the user connect to or disconnect the
 * selected one. Each row's state (initial, connect, connecting, connected) is shown by swapping
 * the DataTemplate of its list container. Reset refreshes adapters and starts a scan in the
 * background, and the end of a scan triggers a result update on the UI thread. A network that
 * needs a password first switches to a password entry, whose Apply event continues the connect.
 * Connects run off the UI thread, and their outcome is marshalled back through the Dispatcher.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Wifi;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Popups
{
    public partial class WifiSettings : UserControl, IGuiDialog, System.ComponentModel.INotifyPropertyChanged
    {
        public WifiSettings()
        {
            InitializeComponent();

            // Rows come straight from the service's collection. The templates set later apply to
            // the containers generated for these items.
            ResultsListView.ItemsSource = Wifi.Instance.ResultCollection;
            
            Wifi.Instance.IsScanningChanged += Instance_IsScanningChanged;

            EnterPassword.HeaderText.Text = GuiHelper.GetString("EnterWifiPassword");

            EnterPassword.Apply += EnterPassword_Apply;
            EnterPassword.AbortInput += EnterPassword_Abort;

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Besides setting the texts, this runs Reset only once the control has a visual
            // parent.
            HandleLanguageChanged(this, new EventArgs());

        }

        public event EventHandler Done;

        private void EnterPassword_Abort(object sender, EventArgs e)
        {
            SetPWVisible(Visibility.Collapsed);
            SetMainViewVisible(Visibility.Visible);
        }

        private async void EnterPassword_Apply(object sender, EventArgs e)
        {
            // The network is the row that was selected before the list was hidden for password
            // entry.
            WiFiNetworkDisplay selectedNetwork = ResultsListView.SelectedItem as WiFiNetworkDisplay;
            selectedNetwork.Password = EnterPassword.CurrentValueString;
            SetPWVisible(Visibility.Collapsed);
            SetMainViewVisible(Visibility.Visible);
            // The connecting template shows at once. Because SwitchToItemState touches list
            // containers, the background connect reports success (connected) or failure (back to
            // connect) through Dispatcher.Invoke.
            SwitchToItemState(selectedNetwork, Resources["WifiConnectingState"] as DataTemplate, false);
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                if (await Wifi.Instance.DoWifiConnect(selectedNetwork))
                {
                    this.Dispatcher.Invoke(() => SwitchToItemState(selectedNetwork, Resources["WifiConnectedState"] as DataTemplate, false));
                }
                else
                {
                    this.Dispatcher.Invoke(() => SwitchToItemState(selectedNetwork, Resources["WifiConnectState"] as DataTemplate, false));
                }
            });
        }

        private void Instance_IsScanningChanged(object sender, EventArgs e)
        {
            // The IsScanning read inside the lambda happens on the UI thread, after the dispatch.
            this.Dispatcher.Invoke(() => { bScanning.Visibility = Wifi.Instance.IsScanning ? Visibility.Visible : Visibility.Collapsed; });
            if (!Wifi.Instance.IsScanning)
            {
                // When a scan ends, the result update is queued on the UI thread with InvokeAsync,
                // so the raising thread does not wait for it.
                _ = this.Dispatcher.InvokeAsync(() =>
                {
                    Wifi.Instance.UpdateScanResult();
                });
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Scanning.Text = GuiHelper.GetString("ScanningPleaseWait");
            AvailableWIFI.Text = GuiHelper.GetString("AvailableWIFI");
            EnterPassword.HeaderText.Text = GuiHelper.GetString("EnterWifiPassword");
            // A language change while the control is detached only updates text and starts no
            // scan.
            if (VisualTreeHelper.GetParent(this) != null)
                Reset();
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            // Key presses reach only the password entry, and only while it is shown.
            // Otherwise they are ignored, as are key releases.
            if (vbPassword.Visibility == Visibility.Visible && isDown)
                EnterPassword.KeyboardInput(key);
        }

        public void Press(Point p)
        {
            if (vbPassword.Visibility == Visibility.Visible)
                EnterPassword.Press(p);
        }

        public void Release(Point p)
        {
            // While the password entry is visible it takes every release, and Close is not
            // checked.
            if (vbPassword.Visibility == Visibility.Visible)
            {
                EnterPassword.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, Close, false))
            {
                Done?.Invoke(this, new EventArgs());
            }
        }

        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            // Marking the routed event handled stops it from bubbling further up the tree.
            e.Handled = true;
            WiFiNetworkDisplay selectedNetwork = ResultsListView.SelectedItem as WiFiNetworkDisplay;
            Wifi.Instance.Disconnect(selectedNetwork);
            selectedNetwork.Disconnect();
            // The row's template is recomputed from the service's connection state after both
            // disconnect calls.
            SetSelectedItemState(selectedNetwork);
        }

        public void Reset()
        {
            // Runs without being awaited, so Reset returns at once. With no adapter, the scanning
            // text becomes the no-Wi-Fi message and no scan starts.
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                await Wifi.Instance.RefreshAdapters();
                if (!Wifi.Instance.AdapterFound)
                {
                    this.Dispatcher.Invoke(() => { Scanning.Text = GuiHelper.GetString("NoWifi"); });
                    return;
                }
                await Wifi.Instance.Scan();
            });
        }

        private WiFiNetworkDisplay SwitchToItemState(WiFiNetworkDisplay dataContext, DataTemplate template, bool forceUpdate)
        {
            // Forcing a layout pass lets containers be generated for current items.
            // ContainerFromItem returns null for items with no container, and then the template is
            // left unchanged.
            if (forceUpdate)
                ResultsListView.UpdateLayout();

            var item = ResultsListView.ItemContainerGenerator.ContainerFromItem(dataContext) as UIElement;
            if (item != null)
                (item as ListViewItem).ContentTemplate = template;
            // The argument is returned so this can serve as a value in the conditional in
            // SetSelectedItemState.
            return dataContext;
        }

        private void ResultsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that leave no network selected are ignored entirely, including
            // reverting the removed rows.
            if (!(ResultsListView.SelectedItem is WiFiNetworkDisplay))
                return;
            // Deselected rows fall back to the initial template, and the newly selected row shows
            // connect or connected.
            foreach (WiFiNetworkDisplay unselectedItem in e.RemovedItems) SwitchToItemState(unselectedItem, Resources["WifiInitialState"] as DataTemplate, true);
            foreach (object selectedItem in e.AddedItems)
                SetSelectedItemState(selectedItem as WiFiNetworkDisplay);
        }

        private void SetMainViewVisible(Visibility v)
        {
            MainView.Visibility = v;
        }

        private void SetPWVisible(Visibility v)
        {
            // The entry is cleared only when shown, while the password mode is set on every call.
            if (v == Visibility.Visible)
            {
                EnterPassword.Reset();
            }
            EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.WifiPW);
            vbPassword.Visibility = v;
        }

        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            WiFiNetworkDisplay selectedNetwork = ResultsListView.SelectedItem as WiFiNetworkDisplay;
            // Networks needing a password continue in EnterPassword_Apply. Others connect
            // immediately with an empty password.
            if (selectedNetwork.PasswordNeeded)
            {
                SetPWVisible(Visibility.Visible);
                SetMainViewVisible(Visibility.Collapsed);
            }
            else
            {
                SetMainViewVisible(Visibility.Visible);
                selectedNetwork.Password = "";
                SwitchToItemState(selectedNetwork, Resources["WifiConnectingState"] as DataTemplate, false);
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    if (await Wifi.Instance.DoWifiConnect(selectedNetwork))
                    {
                        this.Dispatcher.Invoke(() => SwitchToItemState(selectedNetwork, Resources["WifiConnectedState"] as DataTemplate, false));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => SwitchToItemState(selectedNetwork, Resources["WifiConnectState"] as DataTemplate, false));
                    }
                });
            }
        }

        private void SetSelectedItemState(WiFiNetworkDisplay network)
        {
            if (network == null)
                return;

            try
            {
                // Connection status is taken from the first of the network's AvailableNetworks. If
                // that sequence is empty, First throws, the exception is swallowed, and the row
                // keeps its current template.
                _ = (Wifi.Instance.IsConnected(network.AvailableNetworks.First()))
                    ? SwitchToItemState(network, Resources["WifiConnectedState"] as DataTemplate, true)
                    : SwitchToItemState(network, Resources["WifiConnectState"] as DataTemplate, true);
            }
            catch (Exception)
            {
            }
        }


        public bool DoGUIBack()
        {
            return false;
        }
    }
}
