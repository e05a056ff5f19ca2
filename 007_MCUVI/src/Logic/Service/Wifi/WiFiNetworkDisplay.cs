using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;

namespace MCU_VI.Logic.Service.Wifi
{
    /// <summary>
    /// One entry of the WiFi list: the networks found with one SSID, their best signal, and whether
    /// the adapter is connected to it. Its text is what the list shows.
    /// </summary>
    public class WiFiNetworkDisplay : INotifyPropertyChanged
    {
        private readonly WiFiAdapter Adapter;

        private bool IsConnected;

        /// <summary>
        /// The constructor always adds one network, so First() below never finds the list empty.
        /// </summary>
        public WiFiNetworkDisplay(WiFiAvailableNetwork network, WiFiAdapter adapter)
        {
            Adapter = adapter;
            AvailableNetworks.Add(network);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<WiFiAvailableNetwork> AvailableNetworks { get; } = new List<WiFiAvailableNetwork>();

        /// <summary>
        /// The first network decides the name; an empty SSID shows the hidden-network text.
        /// </summary>
        public string Ssid => string.IsNullOrEmpty(AvailableNetworks.First().Ssid) ? GUI.Common.GuiHelper.GetString("HiddenNetwork") : AvailableNetworks.First().Ssid;

        /// <summary>
        /// The strongest signal of the networks, in dBm.
        /// </summary>
        public double Rssi => AvailableNetworks.Max(n => n.NetworkRssiInDecibelMilliwatts);

        public bool ConnectAutomatically { get; set; } = true;

        public string Password { get; set; } = "";

        /// <summary>
        /// Only an open, unencrypted network needs no password, judged by the first network.
        /// </summary>
        public bool PasswordNeeded => AvailableNetworks.First().SecuritySettings.NetworkAuthenticationType != NetworkAuthenticationType.Open80211
            || AvailableNetworks.First().SecuritySettings.NetworkEncryptionType != NetworkEncryptionType.None;

        public void AddNetwork(WiFiAvailableNetwork network)
        {
            AvailableNetworks.Add(network);
            Changed();
        }

        /// <summary>
        /// The check is not awaited, so it returns before the state is known.
        /// </summary>
        public void UpdateAsync()
        {
            UpdateConnectivityLevel();
        }

        /// <summary>
        /// Asks the adapter which network it is connected to.
        /// </summary>
        public async void UpdateConnectivityLevel()
        {
            try
            {
                ConnectionProfile profile = await Adapter.NetworkAdapter.GetConnectedProfileAsync();
                bool connected = profile != null && profile.IsWlanConnectionProfile && profile.WlanConnectionProfileDetails.GetConnectedSsid() == Ssid;
                if (connected != IsConnected)
                {
                    IsConnected = connected;
                    Changed();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "WiFi state of " + Ssid + " not read: " + ex.Message);
            }
        }

        public void Disconnect()
        {
            Adapter.Disconnect();
            IsConnected = false;
            Changed();
        }

        private void Changed()
        {
            // A null property name tells bindings that every property changed, the list text
            // included.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public override string ToString()
        {
            return Ssid + (IsConnected ? " (" + GUI.Common.GuiHelper.GetString("ConnectionEstablished") + ")" : "");
        }
    }
}
