/*
 * While running, a repeating timer keeps changing a text block and its grid. Each tick sets the
 * text to a randomly picked color name, paints it in a random color, and paints the grid
 * background in a different random color. Start and Stop run or halt the timer; SetInterval sets
 * the period that the running timer and any later Start use. The timer callback runs off the UI
 * thread, so it passes the element updates to the dispatcher. The timer is stopped and disposed
 * when the application exits.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using System.Windows.Input;
using System.Timers;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for Stroop.xaml
    /// The user will see a random color text and need to choose the color of the text
    /// </summary>
    public partial class Stroop : UserControl, IGuiDialog, ICognitive
    {

        /// <summary>
        /// Stores the period for the next Start and also applies it to the timer straight away, so
        /// a running timer picks up the new period.
        /// </summary>
        public void SetInterval(int interval)
        {
            CurrentInterval = interval;
            MyTimer.Interval = interval;
        }

        //Colors
        List<string> ColorTexts = new List<string>() { "Red", "Yellow", "Blue", "Green" };
        /// <summary>
        /// Used for both the text color and the background; the loop in MyTimer_Elapsed needs at
        /// least two entries here or it never ends.
        /// </summary>
        List<Brush> Colors = new List<Brush>() { Brushes.Red, Brushes.Yellow, Brushes.Blue, Brushes.Green };

        //time interval between changing the text and color
        private int CurrentInterval = 3000;
        public bool IsRunning;

        Random rnd = new Random();
        System.Timers.Timer MyTimer = new System.Timers.Timer();

        public Stroop()
        {
            InitializeComponent();

            Application.Current.Exit += new ExitEventHandler(Current_Exit);
            MyTimer.Elapsed += MyTimer_Elapsed;
        }



        private void MyTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The word is drawn apart from its ink color, so it may or may not name its own color,
            // e.g. the word for "Red" painted Blue.
            int idxColorText = rnd.Next(0, ColorTexts.Count);
            //randomize another text color or if two same ones, choose another one
            int idxText = rnd.Next(0, Colors.Count);
            int idxBack = rnd.Next(0, Colors.Count);
            // Redraws until the background differs from the text color, so the text always stays
            // visible against its background.
            while(idxBack == idxText)//don't have the same color
            {
                idxBack = rnd.Next(0, Colors.Count);
            }

            // Elapsed is raised on a thread-pool thread, so UI elements are only changed through
            // the dispatcher; InvokeAsync queues the update without waiting.
            this.Dispatcher.InvokeAsync(async () =>
            {
                MainGrid.Background = Colors[idxBack];//the back color

                ColorText.Foreground = Colors[idxText];//the text color
                ColorText.Text = GuiHelper.GetString(ColorTexts[idxColorText]);//text
            });


        }


        private void Current_Exit(object sender, ExitEventArgs e)
        {
            MyTimer.Stop();
            MyTimer.Dispose();
        }


        public void Start()
        {
            IsRunning = true;
            // AutoReset makes Elapsed fire again every interval until Stop is called.
            MyTimer.AutoReset = true;
            MyTimer.Interval = CurrentInterval;
            MyTimer.Start();

        }

        public void Stop()
        {
            IsRunning = false;
            MyTimer.Stop();
        }

        /// <summary>
        /// Min/max view page
        /// </summary>
        /// <param name="maximize"></param>
        public void SetSize(bool maximize)
        {
            this.ColorText.FontSize = maximize ? 350 : 120;
            BackGroundGrid.Background = maximize ? brushLarge : brushSmall;
        }

        public event EventHandler ChangeSize;

        #region IgoDialog
        public void Press(Point p)
        {

        }
        public void Release(Point p)
        {
        }

        public void Reset()
        {
        }

        public bool DoGUIBack()
        {
            return false;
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
        #endregion

        /// <summary>
        /// The small view uses a semi-transparent white (alpha 136 of 255), the large view an
        /// opaque white.
        /// </summary>
        SolidColorBrush brushSmall = new SolidColorBrush(Color.FromArgb(136, 255, 255, 255)),
          brushLarge = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
    }
}
