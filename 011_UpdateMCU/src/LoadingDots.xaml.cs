/*
 * Shows a three-dot loading indicator. StartAnimation starts a separate thread that loops every
 * 333 ms and runs each step on the UI thread through the Dispatcher, until EndAnimation sets the
 * shared Abort flag. Each tick moves State through 0, 1, 2 and resizes one dot by changing its
 * margin. A margin of 8 makes a dot larger and 10 makes it smaller, and the size flips after the
 * third dot.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace UpdateMCU
{
    public partial class LoadingDots : UserControl
    {
        /// <summary>
        /// The loop reads this flag and EndAnimation sets it. Nothing resets it, so a later
        /// StartAnimation on this instance exits at once.
        /// </summary>
        private bool Abort = false;

        #region constructor

        public LoadingDots()
        {
            InitializeComponent();
        }

        #endregion constructor

        #region methods

        public void EndAnimation()
        {
            Abort = true;
        }

        int State = -1;
        bool makeLarge = true;

        private void DoAnimation()
        {
            while (!Abort)
            {
                try
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // Starting from -1, the ticks give 0, 1, 2, 0 and so on. All three dots
                        // take the same margin before makeLarge flips at State 2.
                        State = (State + 1) % 3;
                        if (State == 0)
                        {
                            Dot1.Margin = new Thickness(makeLarge ? 8 : 10);
                        }
                        if (State == 1)
                        {
                            Dot2.Margin = new Thickness(makeLarge ? 8 : 10);
                        }
                        if (State == 2)
                        {
                            Dot3.Margin = new Thickness(makeLarge ? 8 : 10);
                            makeLarge = !makeLarge;
                        }
                    });

                    Thread.Sleep(333);
                }
                catch(Exception ex)
                {
                    // Any exception from the UI call or the sleep ends the thread quietly.
                    break;
                }
            }
        }

        internal void StartAnimation()
        {
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // Abort is set or the loop breaks.
            Thread ParallelThread = new Thread(new ThreadStart(DoAnimation));
            ParallelThread.Start();
        }

        #endregion methods
    }
}
