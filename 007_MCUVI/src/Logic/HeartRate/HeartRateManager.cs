/*
 * Chooses which IHeartRate back end is active and announces each switch through the static
 * HeartRateManagerChanged event, which HeartRateManagerImplementation uses to move its event
 * subscriptions. Init prefers the NRF back end when its serial port is present and otherwise falls
 * back to the BLED112 sensor instance; SetActiveInstance swaps it later. Instance returns the
 * forwarding facade, whose first access also runs Init.
 */
using MCU_VI.Logic.Control;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MCU_VI.Logic.HeartRate
{
    /// <summary>
    /// Carries the previous and the new back end so handlers can unhook from one and hook onto the
    /// other; either may be null.
    /// </summary>
    class HeartRateManagerChangedEventArgs : EventArgs
    {
        public IHeartRate OldInstance;
        public IHeartRate NewInstance;
        public HeartRateManagerChangedEventArgs(IHeartRate old, IHeartRate newI)
        {
            OldInstance = old;
            NewInstance = newI;
        }
    }

    class HeartRateManager
    {
        static Object LockMe = new object();


        public static event EventHandler<HeartRateManagerChangedEventArgs> HeartRateManagerChanged;
        public static IHeartRate ActiveInstance = null;

        public static IHeartRate Instance
        {
            get
            {
                return HeartRateManagerImplementation.Instance;
            }
        }
        static IHeartRate NRFHeartRateMananager = null;
        static IHeartRate BLEDHeartRateManager = null;
        public static void Init()
        {
            // The lock stops concurrent Init calls from creating back ends or raising the first
            // change twice; each back end is created only while its field is null, so repeated
            // calls keep the existing ones.
            lock (LockMe)
            {
                if (NRFHeartRateMananager == null)
                {
                    ushort pid = 8961;
                    ushort vid = 4326;
                    // Looks up COM port names for the given vendor and product ids, each formatted
                    // as four uppercase hex digits; the NRF back end is used only if the first
                    // match is also among the ports the system lists.
                    System.Collections.Generic.List<string> nrfComs = MSRInterface.ComPortNames(vid.ToString("X4"), pid.ToString("X4"));

                    if (nrfComs.Count > 0)
                        if (System.IO.Ports.SerialPort.GetPortNames().Contains(nrfComs[0]))
                        {
                            NRFHeartRateMananager = NRF.NRF_BLE_API.GetInstance;


                        }
                }
                if (BLEDHeartRateManager == null)
                {
                    BLEDHeartRateManager = BLED112.BLED112_API.Instance(BLED112.BLED112_API.InstanceType.Sensor);
                }

                if (ActiveInstance == null)
                {
                    if (NRFHeartRateMananager != null)
                    {
                        ActiveInstance = NRFHeartRateMananager;
                        HeartRateManagerChanged?.Invoke(null, new HeartRateManagerChangedEventArgs(null, ActiveInstance));
                    }
                }
                // Reached when no NRF port was found, so the BLED112 instance becomes active.
                if (ActiveInstance == null)
                {
                    ActiveInstance = BLEDHeartRateManager;
                    HeartRateManagerChanged?.Invoke(null, new HeartRateManagerChangedEventArgs(null, ActiveInstance));
                }
            }
        }

        /// <summary>
        /// Not locked; the event reports the replaced instance so subscribers can detach from it.
        /// </summary>
        public static void SetActiveInstance(IHeartRate newI)
        {
            IHeartRate old = ActiveInstance;
            ActiveInstance = newI;
            HeartRateManagerChanged?.Invoke(null, new HeartRateManagerChangedEventArgs(old, ActiveInstance));
        }
    }
}
