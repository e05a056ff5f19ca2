/*
 * Changes the IPv4 settings of a Windows network adapter, chosen by name, by running netsh as a
 * separate process, and lists the local IPv4 addresses of interfaces that are up. A static
 * constructor hooks the system's address-change notification, so the static IPAdressChanged event
 * fires on every address change. SetIP and SetDHCP first look up the adapter by its exact name and
 * return false if none matches. They return true early if the requested setup is already in place;
 * otherwise their result is netsh's exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.Cryptography;

namespace MCU_VI.Logic.Communication
{
    public class CommunicationCommon
    {
        #region Members

        /// <summary>
        /// Raised with a null sender and null args, so subscribers learn only that something
        /// changed and must query again, for example through GetLocalIP.
        /// </summary>
        public static event EventHandler IPAdressChanged;

        #endregion

        #region Methods

        static CommunicationCommon()
        {
            // Runs once, before the type is first used; the subscription stays for the life of the
            // process.
            NetworkChange.NetworkAddressChanged += AddressChangedCallback;
        }

        public bool SetIP(string networkInterfaceName, string ipAddress, string subnetMask, string gateway = null)
        {
            NetworkInterface nwi = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nw => nw.Name == networkInterfaceName);

            if (nwi == null)
                return false;

            var iip = nwi.GetIPProperties();
            // Only the adapter's first IPv4 unicast address is compared; any further IPv4
            // addresses are ignored.
            var ip = iip.UnicastAddresses.FirstOrDefault(address => address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

            var currentIP = ip?.Address.ToString();
            var currentMask = ip?.IPv4Mask.ToString();

            // Addresses are compared as text, so input must match IPAddress.ToString exactly; an
            // adapter on DHCP is always reconfigured, even when its current addresses match.
            if (!iip.GetIPv4Properties().IsDhcpEnabled && currentIP == ipAddress && currentMask == subnetMask)
                return true;

            // Validation comes after the no-change check. An empty or whitespace gateway passes
            // and is left out of the command.
            if (!IPAddress.TryParse(ipAddress, out _) || !IPAddress.TryParse(subnetMask, out _) || (!string.IsNullOrWhiteSpace(gateway) && !IPAddress.TryParse(gateway, out _)))
                return false;

            var process = new Process()
            {
                StartInfo = new ProcessStartInfo("netsh", "interface ip set address \"" + networkInterfaceName + "\" static " + ipAddress + " " + subnetMask + (string.IsNullOrWhiteSpace(gateway) ? "" : (" " + gateway + " 1")))
                {
                    Verb = "runas"
                }
            };

            process.StartInfo.UserName = "serviceuser";
            process.StartInfo.Password = new SecureString();
            foreach (char ch in "PASSWORD_PLACEHOLDER")
                process.StartInfo.Password.AppendChar(ch);
            // Starting a process under another account's credentials requires UseShellExecute to
            // be false.
            process.StartInfo.UseShellExecute = false;
            process.Start();
            // Blocks the caller until netsh exits; any exception from Start goes to the caller.
            process.WaitForExit();
            bool returnValue = process.ExitCode == 0;
            process.Dispose();
            return returnValue;
        }

        public bool SetDHCP(string networkInterfaceName)
        {
            NetworkInterface nwi = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nw => nw.Name == networkInterfaceName);

            if (nwi == null)
                return false;

            // Already on DHCP counts as success, and netsh is not run.
            if (nwi.GetIPProperties().GetIPv4Properties().IsDhcpEnabled)
                return true;

            var process = new Process()
            {
                StartInfo = new ProcessStartInfo("netsh", "interface ip set address \"" + networkInterfaceName + "\" dhcp")
                {
                    Verb = "runas"
                }
            };
            process.StartInfo.UserName = "serviceuser";
            process.StartInfo.Password = new SecureString();
            foreach (char ch in "PASSWORD_PLACEHOLDER")
                process.StartInfo.Password.AppendChar(ch);
            process.StartInfo.UseShellExecute = false;
            process.Start();
            process.WaitForExit();
            bool returnValue = process.ExitCode == 0;
            process.Dispose();
            return returnValue;
        }

        private static void AddressChangedCallback(object sender, EventArgs e)
        {
            IPAdressChanged?.Invoke(null, null);
        }

        public static Dictionary<IPAddress, NetworkInterfaceType> GetLocalIP()
        {
            var retList = new Dictionary<IPAddress, NetworkInterfaceType>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && ip.Address.ToString() != "127.0.0.1")
                            retList.Add(ip.Address, networkInterface.NetworkInterfaceType);
                    }
                }
            }
            return retList;
        }

        #endregion
    }
}
