/*
 * Runs a touch screen check over seven fixed targets, visited in the enum order UL, UM, UR, MM,
 * BL, BM, BR. Each NextState call stores the touched point and its pass flag for the current
 * target and moves on, until Done is reached. Touches and TouchesOk hold one entry per target,
 * filled with defaults by the constructor and again by Reset.
 */
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using System;
using System.Collections.Generic;
using System.Windows;

namespace MCU_VI.Logic.Service.Selfcheck
{
    internal class TouchTest : ISelfcheck
    {
        private static TouchTest MyInstance = null;
        private static object LockMe = new object();
        private System.Threading.Timer MyTimer;

        public enum TestState
        {
            UL, UM, UR, MM, BL, BM, BR, Done
        }
        private TestState MyCurrentState;
        public event EventHandler<Displaytest.EventArgsIsCompleted> IsCompletedChanged;
        public event EventHandler TestStateChanged;
        /// <summary>
        /// A null in TouchesOk marks a target that has not been touched yet. MyCurrentState starts
        /// at UL, the enum's first value, without raising TestStateChanged.
        /// </summary>
        private TouchTest()
        {
            Touches.Add(TestState.UL, new Point(0, 0));
            Touches.Add(TestState.UM, new Point(0, 0));
            Touches.Add(TestState.UR, new Point(0, 0));
            Touches.Add(TestState.MM, new Point(0, 0));
            Touches.Add(TestState.BL, new Point(0, 0));
            Touches.Add(TestState.BM, new Point(0, 0));
            Touches.Add(TestState.BR, new Point(0, 0));
            TouchesOk.Add(TestState.UL, null);
            TouchesOk.Add(TestState.UM, null);
            TouchesOk.Add(TestState.UR, null);
            TouchesOk.Add(TestState.MM, null);
            TouchesOk.Add(TestState.BL, null);
            TouchesOk.Add(TestState.BM, null);
            TouchesOk.Add(TestState.BR, null);
        }

        public static TouchTest Instance
        {
            get
            {
                lock (LockMe)       // so that only one instance created
                {
                    if (MyInstance == null)
                    {
                        MyInstance = new TouchTest();
                    }
                }
                return MyInstance;
            }
        }
        /// <summary>
        /// Point is the WPF point with double coordinates, and (0, 0) is the value held before a
        /// target is touched.
        /// </summary>
        public Dictionary<TouchTest.TestState, Point> Touches = new Dictionary<TouchTest.TestState, Point>();
        public Dictionary<TouchTest.TestState, bool?> TouchesOk = new Dictionary<TouchTest.TestState, bool?>();
        /// <summary>
        /// Enum arithmetic gives the next target, so the enum order is the touch order. BR + 1 is
        /// Done, and any call after that is ignored.
        /// </summary>
        public void NextState(Point p, bool ok)
        {
            if (CurrentState == TestState.Done)
                return;
            // The indexer replaces the existing entries, so the set of keys never changes.
            Touches[CurrentState] = p;
            TouchesOk[CurrentState] = ok;
            CurrentState = CurrentState + 1;
        }

        public TestState CurrentState
        {
            get
            {
                return MyCurrentState;
            }
            set
            {
                // Every assignment raises TestStateChanged with an EventArgsIsCompleted that is
                // true only for Done, passed through the plain EventHandler signature.
                MyCurrentState = value;
                if (TestStateChanged != null)
                {
                    TestStateChanged(this, new Displaytest.EventArgsIsCompleted(value == TestState.Done));
                }
            }

        }
        public bool isCompleted
        {
            get
            {
                return CurrentState == TestState.Done;
            }

        }

        private bool MyCheckOk;
        public string Comment
        {
            get
            {
                return MyComment;
            }
            set
            {
                MyComment = value;
            }
        }

        public bool CheckOK
        {
            get
            {
                return MyCheckOk;
            }
            set
            {
                MyCheckOk = value;
            }
        }

        private string MyComment = "";

        public void AddToPDFReport()
        {
        }
        /// <summary>
        /// to refresh the screen
        /// </summary>
        public void Reset()
        {
            // Restores the same defaults as the constructor and then sets UL through the property,
            // so unlike construction this raises TestStateChanged.
            Touches[TouchTest.TestState.UL] = new Point(0, 0);
            Touches[TouchTest.TestState.UM] = new Point(0, 0);
            Touches[TouchTest.TestState.UR] = new Point(0, 0);
            Touches[TouchTest.TestState.MM] = new Point(0, 0);
            Touches[TouchTest.TestState.BL] = new Point(0, 0);
            Touches[TouchTest.TestState.BM] = new Point(0, 0);
            Touches[TouchTest.TestState.BR] = new Point(0, 0);
            TouchesOk[TouchTest.TestState.UL] = null;
            TouchesOk[TouchTest.TestState.UM] = null;
            TouchesOk[TouchTest.TestState.UR] = null;
            TouchesOk[TouchTest.TestState.MM] = null;
            TouchesOk[TouchTest.TestState.BL] = null;
            TouchesOk[TouchTest.TestState.BM] = null;
            TouchesOk[TouchTest.TestState.BR] = null;
            this.CurrentState = TouchTest.TestState.UL;

        }
    }
}
