/*
 * Holds the GUI's shared navigation state in a singleton created on first use: the current screen
 * state with a history list for going back, a stack of open popups, and two one-shot timers tied
 * to user interaction. Setting CurrentState records the previous state in the history, or clears
 * the history on MainMenu, and then raises GuiStateChanged. GoBack walks that history through the
 * same setter. Pushing or popping popups raises ActivePopupChanged with whatever is then on top.
 * SetLastInteraction stops both timers while a key or mouse button is down and rearms them
 * otherwise, so InteractionTimedout and ShowScreensaver fire only after a quiet period.
 */
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MCU_VI.GUI
{
    /******************************************************************************************/
    /* Event class                                                                            */
    internal class ActivePopupChangedEventArgs : EventArgs
    {
        public Popup ActivePopup;

        public ActivePopupChangedEventArgs(Popup popup) { ActivePopup = popup; }
    }

    internal class GuiStateChangedEventArgs : EventArgs
    {
        public State OldState;
        public State NewState;
        public GuiStateChangedEventArgs(State oldState, State newState)
        { OldState = oldState; NewState = newState; }
    }
    internal class GuiState : IDisposable
    {
        /// <summary>
        /// Starts at DateTime.MinValue, so LastInteraction reads MinValue until SetLastInteraction
        /// is first called.
        /// </summary>
        private DateTime MyLastInteraction = DateTime.MinValue;
        /// <summary>
        /// The top of the stack is the visible popup; an empty stack means Popup.None.
        /// </summary>
        private Stack<Popup> PopupStack = new Stack<Popup>();
        /// <summary>
        /// Navigation history with the newest entry last; it is cleared whenever MainMenu becomes
        /// current.
        /// </summary>
        private List<State> MyOldStates = new List<State>();
        private Timer InteractionTimer;
        private Timer ScreensaverTimer;

        #region events
        public event EventHandler<GuiStateChangedEventArgs> GuiStateChanged;

        public DateTime LastInteraction
        {
            get { return MyLastInteraction; }
        }

        /// <summary>
        /// Records the time, then sets the timers. While a key or mouse button is down, both are
        /// stopped (-1 disables them). Otherwise both are rearmed as one-shots, 5 s for the
        /// interaction timeout and 300 s for the screensaver, so each call restarts the countdown.
        /// </summary>
        public void SetLastInteraction(bool keyOrMouseDown = false)
        {
            MyLastInteraction = DateTime.Now;
            if (keyOrMouseDown)
            {
                InteractionTimer.Change(-1, -1);
                ScreensaverTimer.Change(-1, -1);
            }
            else
            {
                InteractionTimer.Change(5000, -1);
                ScreensaverTimer.Change(300000, -1);
            }
        }

        public event EventHandler<EventArgs> InteractionTimedout;
        public event EventHandler<EventArgs> ShowScreensaver;

        /// <summary>
        /// Timer callbacks run on thread-pool threads, so InteractionTimedout and ShowScreensaver
        /// handlers are invoked off the UI thread.
        /// </summary>
        private void MyInteractionTimerCallback(object o)
        {
            if (InteractionTimedout != null) InteractionTimedout(this, new EventArgs());
        }

        private void MyScreensaverTimerCallback(object o)
        {
            // The screensaver is raised only from the main menu and only when the parameter
            // control type is not Window; otherwise the expired timer does nothing until it is
            // rearmed.
            if (CurrentState == State.MainMenu && OptionsManagement.GetInstance.ParaControlType != OptionsManagement.ParaControlTypeEnum.Window)
            {
                if (ShowScreensaver != null) ShowScreensaver(this, new EventArgs());
            }
        }
        #endregion events

        #region POPUP
        public event EventHandler<ActivePopupChangedEventArgs> ActivePopupChanged;
        public Popup ActivePopup
        {
            get
            {
                if (PopupStack.Count == 0) return Popup.None;
                else return PopupStack.Peek();
            }
            set
            {
                // Each assignment pushes, even if the same popup is already on top, so every
                // assignment needs a matching RemoveActivePopup.
                PopupStack.Push(value);
                if (ActivePopupChanged != null) ActivePopupChanged(this, new ActivePopupChangedEventArgs(value));
            }
        }

        public void RemoveActivePopup()
        {
            // A popup must be open: Stack.Pop throws InvalidOperationException on an empty stack.
            // Listeners are then told the newly exposed popup, or Popup.None.
            PopupStack.Pop();
            if (ActivePopupChanged != null)
            {
                if (PopupStack.Count == 0) ActivePopupChanged(this, new ActivePopupChangedEventArgs(Popup.None));
                else ActivePopupChanged(this, new ActivePopupChangedEventArgs(PopupStack.Peek()));
            }
        }
        #endregion POPUP

        #region STATE

        internal State OldState
        {
            get
            {
                if (MyOldStates.Count == 0) return State.Unset;
                else return MyOldStates.Last();
            }
        }

        /// <summary>
        /// Example with history [A, B] and current C: the last entry B differs from C, so
        /// CurrentState = B. The setter appends C, giving [A, B, C], and the two removals leave
        /// [A]. If only [B] remains, one removal leaves [B] with B current, and the next call takes
        /// the first branch back to MainMenu.
        /// </summary>
        public void GoBack()
        {
            if (MyOldStates.Count > 0 && CurrentState == MyOldStates.Last()) //safety measurement
            {
                MyOldStates.Clear();
                CurrentState = State.MainMenu;
            }
            else if (MyOldStates.Count > 0)
            {
                // A trailing InitialSafetyMessages entry is dropped first, so the code below
                // targets the entry beneath it; with none left, MainMenu is shown.
                if (MyOldStates.Last() == State.InitialSafetyMessages) //wenn man von Messages zurück will, springt man zum letzten State
                {
                    MyOldStates.RemoveAt(MyOldStates.Count - 1);
                    if (MyOldStates.Count == 0)
                    {
                        CurrentState = State.MainMenu;
                        return;
                    }
                }
                else if (MyOldStates.Last() == State.Run && RMControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
                {//wenn von GUI vorher Run ausgeführt wurde, dann aber die Auolauftherapie noch die letze Tasteneingabe hat, dann soll Run gekürzt werden)
                    MyOldStates.RemoveAt(MyOldStates.Count - 1);
                    if (MyOldStates.Count == 0)
                    {
                        CurrentState = State.MainMenu;
                        return;
                    }
                }

                if (MyOldStates.Last() == State.Unset)
                {
                    MyOldStates.Clear();
                    CurrentState = State.MainMenu;
                }
                else
                {
                    CurrentState = MyOldStates.Last();
                    if (MyOldStates.Count > 1) MyOldStates.RemoveAt(MyOldStates.Count - 1);
                    if (MyOldStates.Count > 1) MyOldStates.RemoveAt(MyOldStates.Count - 1);
                }
            }
        }
        private State MyCurrentState;
        public State CurrentState
        {
            get { return MyCurrentState; }
            set
            {
                // While EmergencyStop is current, the history is neither extended nor cleared, so
                // leaving the emergency stop does not record it as a place to go back to.
                State oldState = MyCurrentState;
                if (MyCurrentState != State.EmergencyStop)
                {
                    if (value == State.MainMenu)
                    {
                        MyOldStates.Clear();
                    }
                    else
                    {
                        MyOldStates.Add(MyCurrentState);
                    }
                    oldState = MyCurrentState;
                }
                // Any state other than InitialSafetyMessages marks the safety messages as
                // accepted; the flag is never reset here.
                if (value != State.InitialSafetyMessages && !InitialSafetyMessageAccepted) InitialSafetyMessageAccepted = true;

                MyCurrentState = value;
                // Raised synchronously on the caller's thread after the new state is stored.
                if (GuiStateChanged != null) GuiStateChanged(this, new GuiStateChangedEventArgs(oldState, MyCurrentState));
            }
        }
        #endregion STATE

        #region singleton
        private static GuiState Instance = null;
        private static object LockGetInstance = new object();

        public static GuiState TheInstance
        {
            get
            {
                // Locking on every access makes creation happen once even if several threads ask
                // first.
                lock (LockGetInstance)
                {
                    if (Instance == null)
                        Instance = new GuiState();

                }
                return Instance;
            }
        }

        private GuiState()
        {
            // Both timers start disabled; nothing fires until SetLastInteraction(false) arms them.
            InteractionTimer = new Timer(MyInteractionTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            ScreensaverTimer = new Timer(MyScreensaverTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            if (InteractionTimer != null) InteractionTimer.Dispose();
            if (ScreensaverTimer != null) ScreensaverTimer.Dispose();
        }
        #endregion singleton

        public bool InitialSafetyMessageAccepted;
    }
}
