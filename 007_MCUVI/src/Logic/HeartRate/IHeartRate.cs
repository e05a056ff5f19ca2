/*
 * Contract for the heart-rate source manager. Senders in range are kept in a dictionary keyed by
 * string, and callers can choose the current sender by object, by address string, or as the
 * nearest sender. A separate 5 kHz sender is fed through SetFiveKHzHeartRate, and new readings are
 * reported through HeartRateChanged. Connections are managed through async Open, ConnectToSender
 * and DisconnectMaybeConnected, together with synchronous disconnect calls, and a DoScan flag has
 * its own change event.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MCU_VI.Logic.HeartRate
{
    interface IHeartRate
    {
        HeartRateSender FiveKHzSender { get; }
        event System.EventHandler<HeartRateEventArgs> HeartRateChanged;
        event System.EventHandler DevicesChanged;
        event System.EventHandler<AvailableChangedEventArgs> HeartRateAvailibilityChanged;
        event System.EventHandler CurrentSenderChanged;
        event System.EventHandler DoScanChanged;

        void FireHeartRateChanged(SingleHeartRate newHR);

        void SetFiveKHzHeartRate(SingleHeartRate newHR);

        void InitDisconnect();
        Task DisconnectMaybeConnected();
        void ApplicationClosing();
        Task Open();

        bool IsHeartRateFunctionAvailable { get; }
        SingleHeartRate CurrentHeartRate { get; set; }
        HeartRateSender GetSource();
        void SetSource(HeartRateSender sender, bool updatePC6 = false);
        void SetSourceAsString(string senderAddress);
        void SetHeartRateAvailable(bool available);
        HeartRateSender GetNearestSender();
        void SetNewHeartRateSenders(string senders);

        bool DoScan { get; set; }
        Dictionary<string, HeartRateSender> DevicesInRange { get; }


        string getParaControlDevices();

        Task ConnectToSender(string address);

        void DisconnectSender(string address, bool restartScan);
        void ChangeSenderState(string address);
    }

    
}
