using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Service;
using System;
using System.Threading.Tasks;
using XDOP.Core;
using XDOP.schemas_galdevia_org.device;
using XDOP.schemas_galdevia_org.service;
using XDOP.Transport;

namespace MCU_VI.Logic.HeartRate.NRF
{
    internal partial class NRF_BLE_API
    {
        /// <summary>
        /// Opens the nRF dongle as an HPC_NRFBLE_1 gateway on its serial port, takes its services,
        /// wires their callbacks and reads the dongle firmware version. Does nothing while a device
        /// is open, an open or a firmware update runs, no dongle port is present, or under para
        /// control without a local MSR (the heart rate then comes from the remote side). A failed
        /// attempt leaves no device, so the Init loop tries again.
        /// </summary>
        public async Task Open()
        {
            // IsInOpen is set before the first await, so a second call during a running open
            // returns here.
            if (MyDevice != null || IsInOpen || IsInUpdate)
            {
                return;
            }
            if (OptionsManagement.GetInstance.IsParaControl(true) && !(MSRInterface.GetInstance is MSRMCU5) && !(MSRInterface.GetInstance is MSRInterface))
            {
                return;
            }
            string port = GetPort();
            if (port == null)
            {
                return;
            }
            // This is set only after the early returns, so the finally block clears it only on
            // paths that set it.
            IsInOpen = true;
            HPC_NRFBLE_1 device = new HPC_NRFBLE_1();
            try
            {
                // Connect blocks, so it runs on the thread pool, at 115200 baud.
                await Task.Run(() => device.Connect(new SerialTransport(new SerialTransportParameter(port, 115200u)), new ProtocolOptions()));

                ISScan scan = null;
                ISConnection connection = null;
                ISHeartrateCentral hrCentral = null;
                ISFirmwareUpdateNRF update = null;
                ISBatteryCentral battery = null;
                ISDeviceInformationCentral devInfo = null;
                foreach (CodeGenerator.IServiceObjectBLE service in device.Services)
                {
                    // A service matching several interfaces is taken only for the first one
                    // tested. If two services share one interface, the last one wins.
                    if (service is ISScan) scan = (ISScan)service;
                    else if (service is ISConnection) connection = (ISConnection)service;
                    else if (service is ISHeartrateCentral) hrCentral = (ISHeartrateCentral)service;
                    else if (service is ISFirmwareUpdateNRF) update = (ISFirmwareUpdateNRF)service;
                    else if (service is ISBatteryCentral) battery = (ISBatteryCentral)service;
                    else if (service is ISDeviceInformationCentral) devInfo = (ISDeviceInformationCentral)service;
                }
                if (scan == null || connection == null || hrCentral == null)
                {
                    throw new Exception("NRF BLE gateway without scan, connection or heart rate service");
                }

                scan.ScanResultResponseCallback = MyscanResultResponseCallbackDelegate;
                scan.ScanResultAdvResponseCallback = MyscanResultAdvResponseCallbackDelegate;
                connection.connectEventCallback = connectEventCallbackDelegateServiceConnection;
                connection.disconnectEventCallback = MydisconnectEventCallbackDelegateServiceConnection;
                hrCentral.ConnectEventCallback = HRConnect;
                hrCentral.DisconnectEventCallback = HRDisconnect;
                hrCentral.MeasurementEventCallback = MyMeasurementEventCallbackDelegateHeartRate;
                if (battery != null)
                {
                    battery.connectEventCallback = BatteryConnect;
                    battery.disconnectEventCallback = BatteryDisconnect;
                    battery.levelEventCallback = levelEventCallbackDelegate;
                }
                if (devInfo != null)
                {
                    devInfo.connectEventCallback = DevInfoconnectEventCallbackDelegate;
                    devInfo.disconnectEventCallback = MyDevInfodisconnectEventCallbackDelegate;
                }
                if (update != null)
                {
                    // Without an update service the version fields keep their earlier values,
                    // which the log below prints.
                    update.fwGetVersions(ref NRFMajor, ref NRFminor, ref NRFpatch);
                }

                // The fields are set only after everything above has succeeded, with MyDevice last
                // because it marks the device as open. A failure before this point leaves them all
                // unset.
                MyScan = scan;
                MyConnectionService = connection;
                MyHRCentral = hrCentral;
                MyUpdate = update;
                MyBattery = battery;
                MyDevInfo = devInfo;
                MyDevice = device;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "NRF BLE opened on " + port + ", firmware " + NRFMajor + "." + NRFminor + "." + NRFpatch);

                // The scan loop starts discovery on its next pass.
                lock (lockRestartDiscovering)
                {
                    LastDiscoveryMessage = DateTime.MinValue;
                }
                if (HeartRateManager.ActiveInstance != this)
                {
                    HeartRateManager.SetActiveInstance(this);
                    // The current source is cleared only when automatic source selection is set.
                    if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex == OptionsManagement.HR_213_AUTO_HR)
                    {
                        HeartRateManager.Instance.SetSource(null);
                    }
                }
                HeartRateAvailibilityChanged?.Invoke(this, new AvailableChangedEventArgs(true));
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "NRF BLE cannot be opened on " + port + ": " + e.Message);
                try
                {
                    // Errors from disposing are swallowed so the logged cause stays the first
                    // failure and the open flag is still cleared.
                    device.DisposeDevice();
                }
                catch
                {
                }
            }
            finally
            {
                IsInOpen = false;
            }
        }

        /// <summary>
        /// The sender with a heart rate service and the strongest signal, or null when there is
        /// none.
        /// </summary>
        public HeartRateSender GetNearestSender()
        {
            HeartRateSender nearest = null;
            lock (MyDevicesInRange)
            {
                foreach (HeartRateSender sender in MyDevicesInRange.Values)
                {
                    // A greater RSSI is a stronger signal, and the strict comparison keeps the
                    // first of equally strong senders. Senders without a heart rate service are
                    // never picked.
                    if (sender.HasHRService && (nearest == null || sender.RSSI > nearest.RSSI))
                    {
                        nearest = sender;
                    }
                }
            }
            return nearest;
        }
    }
}
