/*
 * Wraps the first Windows Wi-Fi adapter behind a lazily created singleton and keeps an observable
 * list of nearby networks for the GUI. Callers run RefreshAdapters first to pick the adapter, then
 * Scan, then UpdateScanResult to rebuild ResultCollection from the adapter's network report. The
 * rebuild groups access points by SSID and orders the entries by signal strength. A background
 * loop started by the constructor refreshes each list entry every 2.5 seconds until the
 * application exits, and it shares LockUpdate with the rebuild so the two never change the list at
 * the same time. Connect and disconnect calls refresh each entry's connectivity level afterwards.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Text;
using Windows.Devices.WiFi;
using Windows.Devices.Enumeration;
using Windows.Security.Credentials;
using Windows.Networking.Connectivity;
using System.Threading.Tasks;

namespace MCU_VI.Logic.Service.Wifi
{
    public class Wifi
    {
        /// <summary>
        /// The single shared instance, created on the first read of Instance while LockMe is held.
        /// </summary>
        private static Wifi MyInstance = null;
        private static object LockMe = new object();

        // ネットワーク状態リストの更新ロックオブジェクト
        private object LockUpdate = new object();

        /// <summary>
        /// The adapter chosen by RefreshAdapters. It is null until then, when access is denied, or
        /// when no adapter exists, and every operation that needs it returns early on null.
        /// </summary>
        private Windows.Devices.WiFi.WiFiAdapter firstAdapter;
        /// <summary>
        /// Set when the application exits, which ends the background refresh loop after its current
        /// delay.
        /// </summary>
        private bool Abort;
        private bool MyIsScanning;
        /// <summary>
        /// True while DisplayNetworkReportAsync rebuilds the list, so the background loop skips
        /// that tick instead of blocking on the lock.
        /// </summary>
        private bool UpdatingNetworkReport;
        public bool AdapterFound { get { return firstAdapter != null; } }

        public ObservableCollection<WiFiNetworkDisplay> ResultCollection { get; private set; }

        private Wifi()
        {
            ResultCollection = new ObservableCollection<WiFiNetworkDisplay>();
            // Hooking Exit is what lets the refresh loop below stop; without it the loop would
            // keep running for the life of the process.
            System.Windows.Application.Current.Exit += Current_Exit;
            // Polls every 2500 ms. Each entry's UpdateAsync is started under LockUpdate, and any
            // exception thrown by the call is ignored so one failing entry does not stop the
            // others.
            Task.Run(async () =>
            {
                while (!Abort)
                {
                    await Task.Delay(2500);
                    if (UpdatingNetworkReport)
                    {
                        continue;
                    }
                    lock (LockUpdate)
                    {
                        for (int i = 0; i < ResultCollection.Count; i++)
                        {
                            try { ResultCollection[i].UpdateAsync(); }
                            catch (Exception) { }
                        }
                    }
                }
            });
        }

        private void Current_Exit(object sender, System.Windows.ExitEventArgs e)
        {
            Abort = true;
        }

        public static Wifi Instance
        {
            get
            {
                // The null check and the creation both happen inside the lock, so two threads that
                // read Instance at the same time still get the same object.
                lock (LockMe)
                {
                    if (MyInstance == null)
                    {
                        MyInstance = new Wifi();
                    }
                }
                return MyInstance;
            }

        }

        public async Task RefreshAdapters()
        {
            // Access must be Allowed before enumeration; otherwise the adapter is cleared and
            // AdapterFound reports false.
            var access = await WiFiAdapter.RequestAccessAsync();
            if (access != WiFiAccessStatus.Allowed)
            {
                firstAdapter = null;
            }
            else
            {
                var result = await DeviceInformation.FindAllAsync(WiFiAdapter.GetDeviceSelector());
                // When several adapters are present, only the first one returned by the
                // enumeration is used.
                if (result.Count >= 1)
                {
                    firstAdapter = await WiFiAdapter.FromIdAsync(result[0].Id);
                }
                else
                {
                    firstAdapter = null;
                }
            }
        }

        public event EventHandler IsScanningChanged;
        /// <summary>
        /// Each assignment raises IsScanningChanged, even when the value does not change.
        /// </summary>
        public bool IsScanning { get { return MyIsScanning; } set { MyIsScanning = value; IsScanningChanged?.Invoke(this, new EventArgs()); } }

        public async Task Scan()
        {
            try
            {
                // A second call while a scan is in progress returns at once without waiting for
                // that scan to finish.
                if (IsScanning) { return; }
                if (firstAdapter == null) { return; }
                IsScanning = true;
                await firstAdapter.ScanAsync();
            }
            catch (Exception)
            {
                // A failed scan still clears the flag, so a later Scan call can run.
                IsScanning = false;
                return;
            }
            IsScanning = false;
        }

        public void UpdateScanResult()
        {
            if (firstAdapter == null) { return; }
            // Reads the report from the last completed scan, so call Scan first to get fresh
            // results.
            DisplayNetworkReportAsync(firstAdapter.NetworkReport);
        }

        public string GetCurrentWifiNetwork()
        {
            try
            {
                var profiles = NetworkInformation.GetConnectionProfiles();
                if (profiles.Count < 1) { return null; }
                // Only WLAN profiles with some connectivity count, and the first such profile's
                // name is returned. Null means there is no such profile, or the query threw.
                var connectedProfiles = profiles.Where(profile => profile.IsWlanConnectionProfile && profile.GetNetworkConnectivityLevel() != NetworkConnectivityLevel.None);
                if (connectedProfiles.Count() < 1) { return null; }
                return connectedProfiles.First().ProfileName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool IsConnected(WiFiAvailableNetwork network)
        {
            if (network == null) { return false; }
            string thisAdapterConnectedSsid = GetCurrentWifiNetwork();
            // Compares the network's SSID with the connected profile name. An empty value on
            // either side counts as not connected.
            if (!string.IsNullOrEmpty(network.Ssid) && !string.IsNullOrEmpty(thisAdapterConnectedSsid) && network.Ssid == thisAdapterConnectedSsid)
            {
                return true;
            }
            return false;
        }

        private async Task DisplayNetworkReportAsync(WiFiNetworkReport report)
        {
            lock (LockUpdate)
            {
                UpdatingNetworkReport = true;
                // The list is rebuilt from scratch each time, so entries from earlier scans do not
                // linger.
                ResultCollection.Clear();
                foreach (var net in report.AvailableNetworks)
                {
                    bool alreadyExists = false;
                    // Access points that share an SSID are merged into one entry; for example, two
                    // access points both named Office give one entry that holds both networks.
                    foreach (var display in ResultCollection)
                    {
                        if (display.Ssid != MCU_VI.GUI.Common.GuiHelper.GetString("HiddenNetwork") && display.Ssid.Equals(net.Ssid))
                        {
                            display.AddNetwork(net);
                            alreadyExists = true;
                            break;
                        }
                    }
                    //初SSID
                    if (!alreadyExists)
                    {
                        WiFiNetworkDisplay networkDisplay = new WiFiNetworkDisplay(net, firstAdapter);
                        // Entries whose SSID equals the localized hidden-network label are dropped
                        // and never enter the list.
                        if (networkDisplay.Ssid == MCU_VI.GUI.Common.GuiHelper.GetString("HiddenNetwork"))
                        {
                            continue;
                        }
                        networkDisplay.UpdateAsync();
                        bool added = false;

                        // Keeps the list in descending Rssi order. With entries at -40 and -70, a
                        // new network at -55 is inserted at index 1, and a network weaker than
                        // every entry is appended at the end.
                        for (int i = 0; i < ResultCollection.Count; i++)
                        {
                            //リストを見ていって配列に登録されている電波強度より見つけたネットワークの電波強度が強かったら差し込む
                            if (ResultCollection[i].Ssid == MCU_VI.GUI.Common.GuiHelper.GetString("HiddenNetwork") || ResultCollection[i].Rssi < networkDisplay.Rssi)
                            {
                                ResultCollection.Insert(i, networkDisplay);
                                added = true;
                                break;
                            }
                        }
                        if (!added)
                        {
                            ResultCollection.Add(networkDisplay);
                        }
                    }
                }
            }
            // Cleared only after the lock is released, which lets the background loop resume on
            // its next tick.
            UpdatingNetworkReport = false;
        }
        public async Task<bool> DoWifiConnect(WiFiNetworkDisplay selectedNetwork)
        {
            if (selectedNetwork == null)
            {
                return false;
            }
            if (firstAdapter == null)
            {
                return false;
            }
            // The display's ConnectAutomatically setting selects Automatic reconnection; otherwise
            // Manual is used.
            var reconnectionKind = WiFiReconnectionKind.Manual;
            if (selectedNetwork.ConnectAutomatically)
            {
                reconnectionKind = WiFiReconnectionKind.Automatic;
            }

            Task<WiFiConnectionResult> conn = null;
            WiFiConnectionResult result = null;

            // Only the first access point grouped under this SSID is used for the connection. Open
            // networks with no encryption connect without a credential.
            if (selectedNetwork.AvailableNetworks.First().SecuritySettings.NetworkAuthenticationType == Windows.Networking.Connectivity.NetworkAuthenticationType.Open80211 &&
                selectedNetwork.AvailableNetworks.First().SecuritySettings.NetworkEncryptionType == Windows.Networking.Connectivity.NetworkEncryptionType.None)
            {
                conn = firstAdapter.ConnectAsync(selectedNetwork.AvailableNetworks.First(), reconnectionKind).AsTask<WiFiConnectionResult>();
            }
            else
            {
                // A secured network with no password entered is also attempted without a
                // credential.
                if (string.IsNullOrEmpty(selectedNetwork.Password))
                {
                    conn = firstAdapter.ConnectAsync(selectedNetwork.AvailableNetworks.First(), reconnectionKind).AsTask<WiFiConnectionResult>();
                }
                else
                {
                    var cred = new PasswordCredential();
                    cred.Password = selectedNetwork.Password ?? "";
                    conn = firstAdapter.ConnectAsync(selectedNetwork.AvailableNetworks.First(), reconnectionKind, cred).AsTask<WiFiConnectionResult>();
                }
            }

            if (conn != null)
            {
                result = await conn;
            }
            // Both outcomes refresh every entry's connectivity level, so the list shows the new
            // state; only a Success status returns true.
            if (result != null && result.ConnectionStatus == WiFiConnectionStatus.Success)
            {
                foreach (var display in this.ResultCollection)
                {
                    display.UpdateConnectivityLevel();
                }
                return true;
            }
            else
            {
                foreach (var display in this.ResultCollection)
                {
                    display.UpdateConnectivityLevel();
                }
                return false;
            }
        }

        public void Disconnect(WiFiNetworkDisplay selectedNetwork)
        {
            if (selectedNetwork == null)
            {
                return;
            }
            if (firstAdapter == null)
            {
                return;
            }
            // Exceptions raised while refreshing the entries are ignored, but one thrown by the
            // display's own Disconnect call is not caught here.
            selectedNetwork.Disconnect();
            try
            {
                foreach (var display in this.ResultCollection)
                {
                    display.UpdateConnectivityLevel();
                }
            }
            catch (Exception) { }
        }


        private delegate void VoidDelegate();
    }
}
