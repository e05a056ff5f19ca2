/*
 * Turns a stream of beat-to-beat periods into a smoothed heart rate and pushes each result through
 * HeartRateManager.Instance.SetFiveKHzHeartRate as a SingleHeartRate flagged as 5 kHz.
 * AddHeartBeat drives a static state machine: NOTHING clears the buffer, BEGIN collects plausible
 * periods until the eight-slot queue is full, ONLINE keeps a rolling average, and FAIL tries to
 * recover from out-of-range periods by joining split beats or by restarting. All state is static
 * and shared by every caller. Each call re-arms a five-second one-shot timer whose callback drops
 * back to NOTHING and reports a rate of 0.
 */
using System;
using System.Collections.Generic;
using System.Threading;


namespace MCU_VI.Logic.HeartRate
{
    public class FiveKHzHeartRate
    {
        #region HeartRateFromQueue

        /// <summary>
        /// Slots in the period queue; 480000 below equals 60000 times this count, so 480000 /
        /// hr_queue_total is 60000 divided by the mean period.
        /// </summary>
        const int AverageCount = 8;


        private static DateTime LastSuccess = DateTime.MinValue;
        static byte hr_index = 0;
        /// <summary>
        /// Ring buffer of the last eight accepted periods; hr_queue_total is updated on every write
        /// so the mean needs no loop.
        /// </summary>
        static ushort[] hr_queue = new ushort[AverageCount];
        static uint hr_queue_total = 0;
        static byte hr_retries = 0;
        /// <summary>
        /// Leftover period from a rejected beat, added to the next beat in FAIL to test whether the
        /// two together make one normal period; hr_p2count counts such joins.
        /// </summary>
        static ushort hr_period2 = 0;
        static byte hr_p2count = 0;
        /// <summary>
        /// Lower bound for an accepted period: a beat is in range only when hr_limit &lt; beat &lt;
        /// 2 * hr_limit. Recomputed every eight ONLINE beats as total / 12, about two thirds of the
        /// mean.
        /// </summary>
        static ushort hr_limit = 0;
        static byte hr_limit_count = 0;

        public enum HRState { NOTHING, BEGIN, ONLINE, FAIL };
        static HRState MyCurrentState = HRState.NOTHING;
        static HRState CurrentState
        {
            get
            {
                return MyCurrentState;
            }
            set
            {
                MyCurrentState = value;
            }
        }

        /// <summary>
        /// Starts disabled; AddHeartBeat arms it, and the callback runs on a thread-pool thread.
        /// </summary>
        static Timer tTimeout = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        static void TimerCallback(Object state)
        {
            CurrentState = HRState.NOTHING;
            SetHR(0, new List<ushort>());
        }


        static byte MyCurrentHR = 0;
        static public byte CurrentHR { get { return MyCurrentHR; } }

        public static void SetHR(byte hr, List<ushort> rrs)
        {
            MyCurrentHR = hr;

            HeartRateManager.Instance.SetFiveKHzHeartRate(new SingleHeartRate(hr, rrs, true, null));

        }
        public static void AddHeartBeat(ushort beat)
        {
            // The loop lets a state hand the same beat to the state it just switched to.
            bool evaluateAgain = true;
            while (evaluateAgain)
            {
                evaluateAgain = false;
                switch (CurrentState)
                {
                    // Resets and reports 0; the beat that arrives in this state is not stored.
                    case HRState.NOTHING:
                        hr_queue_total = 0;
                        hr_index = 0;
                        SetHR(0, new List<ushort>());
                        CurrentState = HRState.BEGIN;
                        break;

                    case HRState.BEGIN:
                        ushort bal = 0;
                        if (hr_index > 0) bal = (ushort)(hr_queue_total / hr_index);
                        else bal = beat;
                        // bal becomes two thirds of the mean in integer math, so a period is taken
                        // when it lies between about 2/3 and 4/3 of the mean. With nothing stored
                        // the beat is its own mean, e.g. 900 gives bal 600 and 600 < 900 < 1200
                        // passes.
                        bal /= 3;
                        bal *= 2;
                        if (bal < beat && beat < 2 * bal)
                        {
                            // Each accepted period fills two slots, so four beats fill the queue
                            // and the even slots hold the four distinct periods reported below.
                            hr_queue[hr_index] = beat;
                            hr_queue_total += beat;
                            hr_index++;
                            hr_queue[hr_index] = beat;
                            hr_queue_total += beat;
                            hr_index++;
                            if (hr_index == AverageCount)
                            {
                                hr_index = 0;
                                // Eight slots of 800 give a total of 6400 and 480000 / 6400 = 75.
                                SetHR((byte)(480000 / hr_queue_total), new List<ushort>() { hr_queue[0], hr_queue[2], hr_queue[4], hr_queue[6] });
                                hr_period2 = 0;
                                hr_p2count = 0;

                                hr_limit = bal;
                                hr_limit_count = 0;
                                CurrentState = HRState.ONLINE;
                            }
                        }
                        else
                        {
                            // An implausible period restarts: NOTHING runs on this same call,
                            // clears the queue and reports 0, and the beat is dropped.
                            CurrentState = HRState.NOTHING;
                            evaluateAgain = true;
                        }
                        break;

                    case HRState.ONLINE:
                        hr_limit_count++;
                        if (hr_limit_count == AverageCount)
                        {
                            hr_limit = (ushort)(hr_queue_total / (double)(AverageCount + 4));
                            hr_limit_count = 0;
                        }
                        if (hr_limit < beat && beat < 2 * hr_limit)
                        {
                            hr_queue_total -= hr_queue[hr_index];
                            hr_queue[hr_index] = beat;
                            hr_queue_total += beat;
                            hr_index++;
                            hr_index = (byte)(hr_index % AverageCount);
                            // The new rate averages the previous rate with the queue rate, rounded
                            // up: previous 70 and queue 75 give (70 + 75 + 1) / 2 = 73.
                            SetHR((byte)((CurrentHR + 480000 / hr_queue_total + 1) / 2), new List<ushort>() { beat });
                            // A join leaves hr_period2 set, so hr_p2count survives only while
                            // joins follow each other; a plain in-range beat clears it.
                            if (hr_period2 == 0) hr_p2count = 0;
                            hr_period2 = 0;
                        }
                        else
                        {
                            hr_retries = 1;
                            hr_period2 = beat;
                            CurrentState = HRState.FAIL;
                        }
                        break;
                    case HRState.FAIL:
                        // Treats the previous rejected period plus this one as a single beat split
                        // in two; after more than 10 consecutive joins the queue is rebuilt in
                        // BEGIN.
                        ushort all = (ushort)(beat + hr_period2);
                        if (hr_limit < all && all < 2 * hr_limit)
                        {
                            beat = all;
                            hr_p2count++;
                            if (hr_p2count > 10)
                            {
                                hr_queue_total = 0;
                                hr_index = 0;

                                CurrentState = HRState.BEGIN;
                            }
                            else CurrentState = HRState.ONLINE;
                            evaluateAgain = true;
                        }
                        else if (hr_limit < beat && beat < 2 * hr_limit)
                        {
                            // This beat alone is normal, so the earlier leftover is discarded and
                            // the beat is handled in ONLINE.
                            hr_p2count = 0;
                            hr_period2 = 0;
                            CurrentState = HRState.ONLINE;
                            evaluateAgain = true;
                        }
                        else
                        {
                            hr_period2 = beat;
                            // hr_retries starts at 1 when ONLINE rejects a beat, so the fifth
                            // failed beat in FAIL restarts BEGIN, where this beat becomes the
                            // first entry.
                            if (hr_retries == 5)
                            {
                                hr_queue_total = 0;
                                hr_index = 0;

                                CurrentState = HRState.BEGIN;
                                evaluateAgain = true;
                            }
                            else hr_retries++;
                        }
                        break;
                }
            }
            // Every beat pushes the timeout back to 5000 ms; a period of -1 keeps the timer
            // one-shot.
            tTimeout.Change(5000, -1);
        }
        #endregion
    }
}
