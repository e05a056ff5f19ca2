/*
 * Shows a row of dots, one for each available swipe page, with the filled dot marking the active
 * page. SetCountEllipses stores the page list and rebuilds the dots. SetActiveIndex,
 * SetSwipeControl and SwipeControl move ActiveIndex and refill the dots to match it. Release only
 * raises the Swipe event for a touch on the Left or Right element and does not itself change
 * ActiveIndex. Only SetCountEllipses and SetActiveIndex move themselves onto the UI thread when
 * called from another thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for SwipeEllipses.xaml
    /// </summary>
    public partial class SwipeEllipses : UserControl, IGuiDialog
    {
        public enum AvailableSwipes
        {
            Poincare = 0,
            Perturbation,
            PerturbationQuick,
            SpeedPresets,
            Cursor,
            Stroop,
            Borg,
            SpeedControl,
            Metronom,
            ProfileControl          
        }


        /// <summary>
        /// Should hold one entry per dot; SetCountEllipses reports an error when its length differs
        /// from the dot count.
        /// </summary>
        private List<AvailableSwipes> Myswipes = new List<AvailableSwipes>();//actions and number of ellipses are the same

        public int CountEllipses;
        /// <summary>
        /// Position of the filled dot, and the index into Myswipes used by GetCurrentAction.
        /// </summary>
        public int ActiveIndex;

        public SwipeEllipses()
        {
            InitializeComponent();
        }

        public event EventHandler<EventArgsSwipe> Swipe;
        public class EventArgsSwipe : EventArgs
        {
            public Screens.Run.SwipeAction Action;//the action

            public EventArgsSwipe(Screens.Run.SwipeAction action)
            {
                Action = action;
            }
        }

        public AvailableSwipes GetCurrentAction()
        {
            // Before any list is set, the result falls back to Poincare.
            if (Myswipes.Count == 0)
                return AvailableSwipes.Poincare;

            return Myswipes[ActiveIndex];
        }

        public void SetCountEllipses(int count, List<AvailableSwipes> swipes)
        {
            // On a non-UI thread the call re-posts itself to the dispatcher and returns at once,
            // so the new count takes effect later.
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    SetCountEllipses(count, swipes);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            
            Myswipes = swipes;
            CountEllipses = count;
            // Resets to the first page when the old index falls outside the new dot count or the
            // new list, which keeps GetCurrentAction in range.
            if (ActiveIndex >= count || ActiveIndex >= Myswipes.Count)
                ActiveIndex = 0;
            //if error occur
            if (Myswipes.Count != count)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "Internal error", -1, true);
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Error swipes: count: " + count + ", actions: " + Myswipes.Count);
            }

            // New dots are created unfilled; the filled dot shows again only after one of the
            // index setters runs.
            EllipsesRight.Children.Clear();//remove existing
            for (int i=0;i< count;i++)
            {
                System.Windows.Shapes.Ellipse ell = new System.Windows.Shapes.Ellipse();
                // Only the last dot gets a bottom margin as well, so the spacing between dots
                // stays even.
                if (i == count-1)//last
                    ell.Margin = new Thickness(0, 15, 0, 15);
                else
                    ell.Margin = new Thickness(0, 15, 0, 0);
                ell.Width = ell.Height = 12;
                ell.Stroke = System.Windows.Media.Brushes.Black;
                EllipsesRight.Children.Add(ell);
            }
           
        }

        /// <summary>
        /// Set the Active index
        /// </summary>
        /// <param name="index"></param>
        public void SetActiveIndex(int index)
        {
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    SetActiveIndex(index);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            // An index past the last dot is ignored and ActiveIndex stays as it was.
            if (index > CountEllipses - 1)
                return;

            //fill the element
            int c = 0;
            ActiveIndex = index;
            // Fills the dot whose position equals ActiveIndex and clears the fill of every other
            // dot.
            foreach (System.Windows.Shapes.Ellipse el in EllipsesRight.Children)
            {
                if (c == ActiveIndex)
                    el.Fill = System.Windows.Media.Brushes.Black;
                else
                    el.Fill = null;
                c++;
            }

        }

        /// <summary>
        /// Finds the first page in the list that has the given action; if none matches, nothing
        /// changes.
        /// </summary>
        public void SetSwipeControl(AvailableSwipes newState)
        {
            for(int i=0;i<Myswipes.Count;i++)
            {
                if(Myswipes[i] == newState)
                {
                    ActiveIndex = i;
                    //fill the element
                    int c = 0;
                    foreach (System.Windows.Shapes.Ellipse el in EllipsesRight.Children)
                    {
                        if (c == ActiveIndex)
                            el.Fill = System.Windows.Media.Brushes.Black;
                        else
                            el.Fill = null;
                        c++;
                    }
                    break;
                }
            }

        }

        public void SwipeControl(Screens.Run.SwipeAction action)
        {
            if (action == Screens.Run.SwipeAction.None)
                return;

            // Moves one step and wraps at both ends. With 3 dots, SwipeLeft from 0 gives -1, which
            // becomes 2, and SwipeRight from 2 gives 3, which becomes 0. Any action other than
            // None or SwipeLeft moves right.
            int newIdx = ActiveIndex + (action == Screens.Run.SwipeAction.SwipeLeft ? -1 : 1);

            if (newIdx < 0)
                newIdx = CountEllipses - 1;
            else if (newIdx > CountEllipses - 1)
                newIdx = 0;

            ActiveIndex = newIdx;
            //fill the element
            int c = 0;
            foreach (System.Windows.Shapes.Ellipse el in EllipsesRight.Children)
            {
                if (c == ActiveIndex)
                    el.Fill = System.Windows.Media.Brushes.Black;
                else
                    el.Fill = null;
                c++;
            }
        }

        #region IgoDialog
        public void Press(Point p)
        {

        }
        public void Release(Point p)
        {
            // A release inside Left is checked first, so Right is only tested when the point is
            // not in Left.
            if (GuiHelper.IsPointInControl(p, Left))
            {
                Swipe?.Invoke(this, new EventArgsSwipe(Screens.Run.SwipeAction.SwipeLeft));
            }
            else if (GuiHelper.IsPointInControl(p, Right))
            {
                Swipe?.Invoke(this, new EventArgsSwipe(Screens.Run.SwipeAction.SwipeRight));
            }
        }

        public void Reset()
        {
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }
        #endregion
    }
}
