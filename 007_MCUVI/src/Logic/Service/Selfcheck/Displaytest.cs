/*
 * Steps a display colour test through three passes of colour indices 0 to 2. After the third pass
 * the index parks at 3, and the test waits for an outside verdict. A caller advances with Next,
 * polls WaitforResult, and then reports the outcome with SetTestResult, which marks the test
 * completed and raises IsCompletedChanged.
 */
using MCU_VI.Logic.Control;
using System;

namespace MCU_VI.Logic.Service.Selfcheck
{
    class Displaytest : ISelfcheck
    {
        public event EventHandler<EventArgsIsCompleted> IsCompletedChanged;
        private static Displaytest MyInstance = null;
        private static object LockMe = new object();
        /// <summary>
        /// Created lazily on first access; the lock keeps two threads from each building their own
        /// instance.
        /// </summary>
        public static Displaytest Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (MyInstance == null)
                        MyInstance = new Displaytest();
                }

                return MyInstance;
            }
        }

        public int CurrentColorTestIdx;
        int LoopCount;

        /// <summary>
        /// Traced from Reset, nine calls give 1,2,0,1,2,0,1,2,3, and LoopCount rises at each wrap
        /// to 0. Once the index is 3, further calls leave it there.
        /// </summary>
        public void Next()
        {
            if (CurrentColorTestIdx >= 2)
            {
                if (LoopCount < 2)
                {
                    LoopCount++;
                    CurrentColorTestIdx = 0;
                }
                else
                {
                    if (CurrentColorTestIdx < 3)
                        CurrentColorTestIdx++;
                }
            }
            else
                CurrentColorTestIdx++;
        }

        /// <summary>
        /// True only after the third pass has finished and the index has reached 3.
        /// </summary>
        public bool WaitforResult { get { return CurrentColorTestIdx > 2; } }
        bool MyIsCompleted;
        bool MyCheckOk;
        public void SetTestResult(bool ok)

        {
            // The outcome is stored through CheckOK rather than a separate flag, so it is read
            // back from that property.
            CheckOK = ok;
            MyIsCompleted = true;
            IsCompletedChanged?.Invoke(this, new EventArgsIsCompleted(true));
        }
        string MyComment = "";

        public class EventArgsIsCompleted : EventArgs
        {
            public bool IsCompleted;

            public EventArgsIsCompleted(bool isCompleted)
            {
                this.IsCompleted = isCompleted;
            }
        }


        Displaytest()
        {
        }


        public bool isCompleted { get { return MyIsCompleted; } }
        public string Comment { get { return MyComment; } set { MyComment = value; } }
        public bool CheckOK { get { return MyCheckOk; } set { MyCheckOk = value; } }
        public void AddToPDFReport()
        {
        }

        /// <summary>
        /// Returns to the first colour of the first pass without raising any event.
        /// </summary>
        public void Reset()
        {
            MyCheckOk = false;
            MyIsCompleted = false;
            LoopCount = 0;
            CurrentColorTestIdx = 0;
        }
    }
}
