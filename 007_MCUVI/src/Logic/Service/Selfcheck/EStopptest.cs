/*
 * Counts how often the emergency stop and the three quick stops switch from released to active, as
 * reported by the active MSRInterface instance. Each EmergencyStopChanged event is compared with
 * the last seen values. Only false-to-true edges raise the counters, and CountersChanged fires
 * when at least one of them rose. SetTestResult records the operator's verdict and raises
 * IsCompletedChanged.
 */
using MCU_VI.Logic.Control;
using System;

namespace MCU_VI.Logic.Service.Selfcheck
{
    class EStopptest : ISelfcheck
    {
        public event EventHandler<Displaytest.EventArgsIsCompleted> IsCompletedChanged;
        public event EventHandler CountersChanged;
        public int CountE_Stopp;
        public int CountQS1;
        public int CountQS2;
        public int CountQS3;

        private static EStopptest MyInstance = null;
        private static object LockMe = new object();
        public static EStopptest Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (MyInstance == null)
                        MyInstance = new EStopptest();
                }

                return MyInstance;
            }
        }
        public bool TestOk;
        bool MyIsCompleted;
        bool MyCheckOk;
        public void SetTestResult(bool ok)
        {
            TestOk = ok;
            MyIsCompleted = true;
            IsCompletedChanged?.Invoke(this, new Displaytest.EventArgsIsCompleted(true));
        }

        string MyComment = "";
        /// <summary>
        /// Last seen signal states; only EStop and QS1 to QS3 are compared and updated here.
        /// </summary>
        QuickStopsAndEStop LastValues = new QuickStopsAndEStop(false, false, false, false, false, false, false);
        private EStopptest()
        {
            // Subscribing first and then calling the handler with no old instance hooks the
            // instance that is already active, as well as any later replacement.
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            MSRInterface_ActiveInstanceChanged(null, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
        }

        /// <summary>
        /// Moves the EmergencyStopChanged handler from the old instance to the new one, so only one
        /// instance feeds the counters.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.EmergencyStopChanged -= NewInstance_EmergencyStopChanged;
            }

            if (e.NewInstance != null)
            {
                e.NewInstance.EmergencyStopChanged += NewInstance_EmergencyStopChanged;
            }

        }

        /// <summary>
        /// Example: EStop going from false to true adds one to CountE_Stopp. A repeated true adds
        /// nothing, and true to false only updates LastValues, so each press counts once.
        /// </summary>
        private void NewInstance_EmergencyStopChanged(object sender, QuickStopsEventArgs e)
        {
            bool somethingAdded = false;
            if (LastValues.EStop != e.NewValue.EStop && e.NewValue.EStop)
            {
                CountE_Stopp++;
                somethingAdded = true;
            }
            if (LastValues.QS1 != e.NewValue.QS1 && e.NewValue.QS1)
            {
                CountQS1++;
                somethingAdded = true;
            }
            if (LastValues.QS2 != e.NewValue.QS2 && e.NewValue.QS2)
            {
                CountQS2++;
                somethingAdded = true;
            }
            if (LastValues.QS3 != e.NewValue.QS3 && e.NewValue.QS3)
            {
                CountQS3++;
                somethingAdded = true;
            }
            // Updated after all comparisons, so every event is judged against the previous event
            // rather than a partly updated one.
            LastValues.EStop = e.NewValue.EStop;
            LastValues.QS1 = e.NewValue.QS1;
            LastValues.QS2 = e.NewValue.QS2;
            LastValues.QS3 = e.NewValue.QS3;
            if (somethingAdded)
            {
                CountersChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool isCompleted { get { return MyIsCompleted; } }
        public string Comment { get { return MyComment; } set { MyComment = value; } }
        public bool CheckOK { get { return MyCheckOk; } set { MyCheckOk = value; } }

        public void AddToPDFReport()
        {
        }

        public void Reset()
        {
            // Seeding from the live state keeps a stop that is already pressed at reset from
            // counting as a new press.
            LastValues.EStop = MSRInterface.GetInstance.CurrentQuickStopAndEStop.EStop;
            LastValues.QS1 = MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS1;
            LastValues.QS2 = MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS2;
            LastValues.QS3 = MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS3;

            CountE_Stopp = CountQS1 = CountQS2 = CountQS3 = 0;
            MyCheckOk = false;
            MyIsCompleted = false;
            // Raised even though no counter rose, so listeners see the zeroed counts.
            CountersChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
