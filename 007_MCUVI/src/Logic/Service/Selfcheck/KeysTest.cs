/*
 * Checks nine front-panel keys in a fixed order. After Start, each key-down of the expected key
 * marks that step done in Dones and advances TestState through SetNext, which raises KeysChanged.
 * Key events come from the active MSRInterface instance and are ignored before Start and after
 * SetTestResult, which moves to TestDone and raises IsCompletedChanged. AllDone reports whether
 * every key step was seen.
 */
using MCU_VI.Logic.Control;
using System;
using System.Collections.Generic;

namespace MCU_VI.Logic.Service.Selfcheck
{
    class KeysTest : ISelfcheck
    {
        /// <summary>
        /// The key steps run from Minus to Up; NotStarted, WaitingForDone and TestDone are
        /// bookkeeping states with no key.
        /// </summary>
        public enum TestOrder { NotStarted, Minus, Plus, Menu, Start, Pause, CoolDown, Stop, Down, Up, WaitingForDone, TestDone }


        public event EventHandler<Displaytest.EventArgsIsCompleted> IsCompletedChanged;
        public event EventHandler KeysChanged;

        /// <summary>
        /// Defaults to NotStarted, the enum's first value, so key events arriving before Start are
        /// ignored.
        /// </summary>
        public TestOrder TestState;

        /// <summary>
        /// Holds one entry per enum value, added in the constructor; AllDone and Reset index it
        /// directly.
        /// </summary>
        public Dictionary<TestOrder, bool> Dones = new Dictionary<TestOrder, bool>();

        /// <summary>
        /// States without a successor, such as WaitingForDone, stay as they are, but KeysChanged is
        /// raised in every case.
        /// </summary>
        public void SetNext()
        {
            switch (TestState)
            {
                case TestOrder.Minus: TestState = TestOrder.Plus; break;
                case TestOrder.Plus: TestState = TestOrder.Menu; break;
                case TestOrder.Menu: TestState = TestOrder.Start; break;
                case TestOrder.Start: TestState = TestOrder.Pause; break;
                case TestOrder.Pause: TestState = TestOrder.CoolDown; break;
                case TestOrder.CoolDown: TestState = TestOrder.Stop; break;
                case TestOrder.Stop: TestState = TestOrder.Down; break;
                case TestOrder.Down: TestState = TestOrder.Up; break;
                case TestOrder.Up: TestState = TestOrder.WaitingForDone; break;
            }
            KeysChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Skips the three states that have no key. Example: with Minus through Stop done and Down
        /// still false, the loop returns false at Down.
        /// </summary>
        public bool AllDone()
        {
            foreach (TestOrder to in Enum.GetValues(typeof(TestOrder)))
            {
                if (to == TestOrder.NotStarted || to == TestOrder.WaitingForDone || to == TestOrder.TestDone)
                    continue;
                if (!Dones[to])
                    return false;
            }
            return true;
        }

        private static KeysTest MyInstance = null;
        private static object LockMe = new object();
        public static KeysTest Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (MyInstance == null)
                        MyInstance = new KeysTest();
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
            // Moving to TestDone makes the key handler ignore any further key events.
            TestState = TestOrder.TestDone;
            IsCompletedChanged?.Invoke(this, new Displaytest.EventArgsIsCompleted(true));
        }

        string MyComment = "";
        private KeysTest()
        {
            // Subscription happens before Dones is filled. This does no harm because TestState is
            // still NotStarted and the key handler returns at once.
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            MSRInterface_ActiveInstanceChanged(null, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
            // Every enum value gets an entry, including the three without keys, so later indexing
            // finds each one; the values are distinct, so Add sees no duplicate.
            foreach (TestOrder to in Enum.GetValues(typeof(TestOrder)))
            {
                Dones.Add(to, false);
            }
        }

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.KeyChanged -= NewInstance_KeyChanged;
            }

            if (e.NewInstance != null)
            {
                e.NewInstance.KeyChanged += NewInstance_KeyChanged;
            }

        }

        /// <summary>
        /// TestState is re-read for each key in the batch. One event holding SpeedMinus down then
        /// SpeedPlus down therefore completes both Minus and Plus. A wrong key or a key release is
        /// ignored rather than failing the step.
        /// </summary>
        private void NewInstance_KeyChanged(object sender, KeyboardKeyChangedEventArgs e)
        {
            if (TestState == TestOrder.NotStarted || TestState == TestOrder.TestDone)
                return;
            foreach (KeyboardKeyChangedEventArgs.KeyEvent ke in e.ChangedKeys)
            {
                switch (TestState)
                {
                    case TestOrder.Minus:
                        if (ke.IsDown && ke.Key == KeyboardKey.SpeedMinus)
                        {
                            Dones[TestOrder.Minus] = true;
                            SetNext();
                        }
                        break;
                    case TestOrder.Plus:
                        if (ke.IsDown && ke.Key == KeyboardKey.SpeedPlus)
                        {
                            Dones[TestOrder.Plus] = true;
                            SetNext();
                        }
                        break;
                    case TestOrder.Menu:
                        if (ke.IsDown && ke.Key == KeyboardKey.Menu)
                        {
                            Dones[TestOrder.Menu] = true;
                            SetNext();
                        }
                        break;
                    case TestOrder.Start:
                        if (ke.IsDown && ke.Key == KeyboardKey.Start)
                        {
                            Dones[TestOrder.Start] = true;
                            SetNext();
                        }
                        break;
                    case TestOrder.Pause:
                        if (ke.IsDown && ke.Key == KeyboardKey.Pause)
                        {
                            Dones[TestOrder.Pause] = true;
                            SetNext();
                        }
                        break;
                    case TestOrder.CoolDown:
                        if (ke.IsDown && ke.Key == KeyboardKey.CoolDown)
                        {
                            Dones[TestOrder.CoolDown] = true;
                            SetNext();
                        }
                        break;
                    case TestOrder.Stop:
                        if (ke.IsDown && ke.Key == KeyboardKey.Stop)
                        {
                            Dones[TestOrder.Stop] = true;
                            SetNext();
                        }
                        break;

                    case TestOrder.Down:
                        if (ke.IsDown && ke.Key == KeyboardKey.ElevationDown)
                        {
                            Dones[TestOrder.Down] = true;
                            SetNext();
                        }
                        break;
                    case TestOrder.Up:
                        if (ke.IsDown && ke.Key == KeyboardKey.ElevationUp)
                        {
                            Dones[TestOrder.Up] = true;
                            SetNext();
                        }
                        break;

                }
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
            // Clears Dones and TestState only; isCompleted and TestOk keep their values, and
            // KeysChanged is not raised.
            foreach (TestOrder to in Enum.GetValues(typeof(TestOrder)))
                Dones[to]=false;
            TestState = TestOrder.NotStarted;
        }

        internal void Start()
        {
            // Begins at the first key step without raising KeysChanged.
            TestState = TestOrder.Minus;
        }
    }
}
