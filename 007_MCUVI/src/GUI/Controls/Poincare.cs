using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// A Poincaré Plot is a special plot of of RR intervals much used in HRV analysis and is basically a plot of RR Interval n plotted against RR interval n-1 (map of HRV)
    /// </summary>
    public sealed partial class Poincare : UserControl, IGuiDialog
    {
        /// <summary>
        /// Sum of all recorded RR intervals
        /// </summary>
        private ulong AVGSum;

        /// <summary>
        /// Number of recorded RR intervals
        /// </summary>
        private int AVGValues;

        /// <summary>
        /// Bitmap the dots are rendered into
        /// </summary>
        private RenderTargetBitmap rtp;

        /// <summary>
        /// Second bitmap layered over the dots
        /// </summary>
        private RenderTargetBitmap rtpCircle;

        /// <summary>
        /// Minimum value of the axis
        /// </summary>
        private int Min;

        /// <summary>
        /// Maximum value of the axis
        /// </summary>
        private int Max;

        /// <summary>
        /// Pixels per millisecond on the x-axis
        /// </summary>
        private double pixelperXIntervall;

        /// <summary>
        /// Pixels per millisecond on the y-axis
        /// </summary>
        private double pixelperYIntervall;

        /// <summary>
        /// Number of points added since the last new drawing visual
        /// </summary>
        private int countPointsAdded;

        /// <summary>
        /// Indicates whether new points are added to the diagram
        /// </summary>
        private bool AddPoints = true;

        /// <summary>
        /// Smallest recorded RR interval
        /// </summary>
        private int MinValue = Int32.MaxValue;

        /// <summary>
        /// Largest recorded RR interval
        /// </summary>
        private int MaxValue = Int32.MinValue;

        /// <summary>
        /// All recorded RR intervals
        /// </summary>
        private List<int> MyPeriods = new List<int>();

        /// <summary>
        /// Margin around the diagram in pixels
        /// </summary>
        private int MyMargin = 5;

        /// <summary>
        /// Visual used to draw the dots
        /// </summary>
        private DrawingVisual drawingVisual = new DrawingVisual();

        /// <summary>
        /// Initializes a new instance of the <see cref="Poincare"/> class.
        /// </summary>
        public Poincare()
        {
            //Initialize the component
            this.InitializeComponent();
            //initialize the plot graph with two diagrams
            rtp = new RenderTargetBitmap(400, 400, 96, 96, PixelFormats.Pbgra32);
            // This 400 by 400 bitmap is replaced by one matching the control's actual size once
            // DoSizeChanged runs.
            rtp.Clear();

            // This overlay bitmap is stacked above the dots by the XAML and is cleared here only,
            // so it stays transparent unless something else draws into it.
            rtpCircle = new RenderTargetBitmap(400, 400, 96, 96, PixelFormats.Pbgra32);
            rtpCircle.Clear();

            //set the axis to [0,1500] ms
            SetAxis(0, 1500);

            //set image sources of diagrams
            MyImage.Source = rtp;
            // Sources must be set again whenever the bitmaps are replaced, because the images keep
            // pointing at the old instances.
            MyImageCircle.Source = rtpCircle;

            //hide the elements that show, whether digital sensors are used
            UseDigitalSensor.Visibility = Visibility.Collapsed;

            //register event handlers
            this.SizeChanged += PoincarePlot_SizeChanged;
            // These events may arrive off the UI thread, which is why the handlers marshal all UI
            // changes through the Dispatcher.
            HeartRateManager.Instance.HeartRateChanged += GetInstance_HeartRateChanged;
            HeartRateManager.Instance.CurrentSenderChanged += Instance_CurrentSenderChanged;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;

            //update the texts according to the currently selected language
            HandleLanguageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Checks, if sensor data comes from digital or analog heart rate sensor
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Instance_CurrentSenderChanged(object sender, EventArgs e)
        {
            //fetch the last digital sensor information
            var hrsender = HeartRateManager.Instance.GetSource();

            //Change visibility of text
            Dispatcher.InvokeAsync(new Action(() =>
            {
                // The cast to object makes this a reference comparison, so only the exact
                // FiveKHzSender instance, or no source at all, shows the note.
                UseDigitalSensor.Visibility = hrsender == null || (object)hrsender == (object)HeartRateManager.Instance.FiveKHzSender ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        #region Printing
        /// <summary>
        /// Prepares the diagram for printing
        /// </summary>
        public void PrepareForPrint()
        {
            //Set alignment
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;
            // A 10 pixel offset from the top left corner of the printed page.
            this.Margin = new Thickness(10, 10, 0, 0);

            //Update the layout of the diagram
            this.ApplyTemplate();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Called when printing is done
        /// </summary>
        public void PrintDone()
        {
            //Restore layout
            this.HorizontalAlignment = HorizontalAlignment.Right;
            this.VerticalAlignment = VerticalAlignment.Top;
            this.Margin = new Thickness(0, 0, 0, 0);
            PrintBackground.Background = new SolidColorBrush(Colors.Transparent);
        }

        #endregion PrintingFunctions

        #region Diagram
        /// <summary>
        /// Sender for Heart Rate event. Will receive only the time between two beats in Ms
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="HeartRateEventArgs"/> instance containing the event data.</param>
        private void GetInstance_HeartRateChanged(object sender, HeartRateEventArgs e)
        {
            //Ignore heart rates while the profile is paused or off
            if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Paused || BasicControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
            {
                // Intervals arriving in these states are dropped completely and reach neither the
                // statistics nor the plot.
                return;
            }

            //only add a point if points are certain to be added to the diagram
            if (!AddPoints)
            {
                return;
            }

            //Calculate values to draw the heart rate diagram
            if (e.NewHeartRate.RRIntervalls != null)
            {
                // Each interval is a ushort of at most 65535 ms, so the ulong sum cannot
                // realistically overflow.
                foreach (ushort RRIntervall in e.NewHeartRate.RRIntervalls)
                {
                    int x = 0;
                    bool hasPair;

                    //lock the periods to avoid any threading problems
                    lock (MyPeriods)
                    {
                        //set the minimum value
                        if (RRIntervall < MinValue)
                        {
                            // MinValue starts at Int32.MaxValue and MaxValue at Int32.MinValue, so the
                            // first interval sets both.
                            MinValue = RRIntervall;
                        }

                        //set the maximum value
                        if (RRIntervall > MaxValue)
                        {
                            MaxValue = RRIntervall;
                        }

                        //add to the sum of all values
                        AVGSum += RRIntervall;

                        //add to the number of looped values
                        AVGValues++;

                        MyPeriods.Add(RRIntervall);

                        hasPair = MyPeriods.Count > 1;
                        if (hasPair)
                        {
                            //set x
                            x = MyPeriods[MyPeriods.Count - 2];
                        }
                    }

                    //only add a point to the diagram if the length of the Period is greater than 1
                    if (hasPair)
                    {
                        //set y
                        // The pair is read now, not on the UI thread, so intervals added before
                        // the queued action runs cannot shift it.
                        int y = RRIntervall;

                        //start UI Thread to change any UI elements
                        Dispatcher.InvokeAsync(new Action(() =>
                        {
                            //change visibility of digital sensor info
                            UseDigitalSensor.Visibility = e.NewHeartRate.IsFiveKHz ? Visibility.Visible : Visibility.Collapsed;

                            //lock for the threads
                            lock (MyPeriods)
                            {
                                //add a point to the diagram
                                if (MyPeriods.Count > 1)
                                {
                                    // Checked again under the lock because Clear may have emptied
                                    // the list after this action was queued; the point is then
                                    // skipped.
                                    AddPointToDiagram(x, y);
                                }

                                //Update the information below the diagram
                                if (AVGValues > 0)
                                {
                                    // Integer division truncates, e.g. a sum of 2401 over 3
                                    // intervals shows 800.
                                    AvgValue.Text = ((AVGSum) / ((ulong)AVGValues)).ToString();
                                }
                                else
                                {
                                    AvgValue.Text = "-";
                                }
                            }

                            //scale of the diagram
                            if (MinValue != Int32.MaxValue)
                            {
                                // The start values serve as markers for "no interval yet" and are
                                // shown as "-".
                                MinValueText.Text = MinValue.ToString();
                            }
                            else
                            {
                                MinValueText.Text = "-";
                            }

                            if (MaxValue != Int32.MinValue)
                            {
                                MaxValueText.Text = MaxValue.ToString();
                            }
                            else
                            {
                                MaxValueText.Text = "-";
                            }
                        }));
                    }
                }
            }
        }
        #endregion Diagram

        #region ClickHandler
        public void Clear()
        {
            // The statistics are reset under the same lock the UI update takes, so a queued update
            // never sees them half cleared.
            lock (MyPeriods)
            {
                MyPeriods.Clear();
                AVGValues = 0;
                AVGSum = 0;
                MinValue = Int32.MaxValue;
                MaxValue = Int32.MinValue;
            }
            // Only the dots are erased; the axis range stays and is reapplied with the current
            // size.
            rtp.Clear();
            SetAxis(Min, Max);
            MaxValueText.Text = "-";
            MinValueText.Text = "-";
            AvgValue.Text = "-";
        }
        #endregion

        #region Layout of the diagram
        /// <summary>
        /// Called when the size of the diagram is changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void PoincarePlot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.DoSizeChanged();
        }

        /// <summary>
        /// Called when the size of the diagram is changed. Creates the necessary RenderTargetsBitmaps
        /// </summary>
        private void DoSizeChanged()
        {
            // RenderTargetBitmap needs a positive pixel size; before layout or while collapsed
            // both sizes are 0.
            if (this.ActualHeight > 0 && ActualWidth > 0)
            {
                // Fractional sizes are truncated. New bitmaps start empty and earlier dots are not
                // redrawn, while the statistics keep their values.
                this.rtp = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
                this.rtp.Clear();

                this.MyImage.Source = this.rtp;

                this.rtpCircle = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
                this.rtpCircle.Clear();

                this.MyImageCircle.Source = this.rtpCircle;

                // Recomputes the pixel scale for the new size with the current axis range.
                SetAxis(Min, Max);
            }
        }

        /// <summary>
        /// Sets the axis of the Poincare plot. Specify the minimum and maximum number displayed on the Axis
        /// </summary>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        public void SetAxis(int min, int max)
        {
            //Set minimum and maximum
            this.Min = min;
            this.Max = max;

            //Set the pixels per intervall according to the width and height of the screen
            pixelperXIntervall = (this.ActualWidth - MyMargin - MyMargin) / (max - min);
            // Example: width 410, margin 5 on each side and range 0 to 1500 give 400 / 1500 ≈
            // 0.267 pixels per ms. The division is done in double, so max equal to min yields an
            // infinite or NaN scale, not an exception.
            pixelperYIntervall = (this.ActualHeight - MyMargin - MyMargin) / (max - min);
        }

        /// <summary>
        /// Adds the point to diagram.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        private void AddPointToDiagram(int x, int y)
        {
            //keep track of how many points were added
            countPointsAdded++;

            //x is an array of  recorded R-R intervall, must not be outside the axis
            if ((x > Max) || (x < Min))
            {
                // A point outside the axis is not drawn, but its interval has already entered the
                // minimum, maximum and average.
                return;
            }

            //y is R-R intervall after x, must not be outside the axis
            if ((y > Max) || (y < Min))
            {
                return;
            }

            //set coordinates of new dot
            double xa, yb;
            // Example: x = 800 ms with Min 0 and a scale of 0.267 gives 213.3 pixels from the left
            // margin.
            xa = (x - Min) * pixelperXIntervall;
            yb = (y - Min) * pixelperYIntervall;

            //after 10 dots, create new diagram 
            if (countPointsAdded > 10)
            {
                this.drawingVisual = new DrawingVisual();
                countPointsAdded = 0;
            }

            // RenderOpen replaces the visual's content, so each Render adds only the new dot;
            // earlier dots remain because Render draws over the pixels already in the bitmap.
            var dc = drawingVisual.RenderOpen();
            // Bitmap y grows downwards, so the value is flipped to place longer intervals higher.
            // At 96 dpi, Height in device independent units equals pixels.
            Point p = new Point(xa + MyMargin, rtp.Height - MyMargin - yb);
            dc.DrawEllipse(Brushes.Red, new Pen(Brushes.Black, 0.5), p, 3, 3);
            dc.Close();
            this.rtp.Render(drawingVisual);
        }
        #endregion

        #region Interface
        /// <summary>
        /// This plot does not support Press, Relase and Reset functions
        /// </summary>
        /// <param name="p">The Point</param>
        public void Press(System.Windows.Point p)
        {
        }

        /// <summary>
        /// This plot does not support Press, Relase and Reset functions
        /// </summary>
        /// <param name="p">The Point</param>
        public void Release(System.Windows.Point p)
        {
        }

        /// <summary>
        /// Resets the plot by clearing all recorded intervals
        /// </summary>
        public void Reset()
        {
            // Same effect as the clear button: recorded intervals, statistics and drawn dots are
            // discarded.
            Clear();
        }

        /// <summary>
        /// This plot does not support Press, Relase and Reset functions
        /// </summary>
        /// <param name="er">The er.</param>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Handles the language preferences changed event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.TargetHeaderUnit1.Text = GuiHelper.GetString("HRVRRinterval");
            this.UseDigitalSensor.Text = GuiHelper.GetString("HRVUseDigital");
        }

        /// <summary>
        /// Keyboards the input in icate that a key has been pressed
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="isDown">if set to <c>true</c> [is down].</param>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        /// <summary>
        /// Handle the back-button. No back implemented in this control.
        /// </summary>
        /// <returns>Returns false, because there is no back to implement</returns>
        public bool DoGUIBack()
        {
            // False tells the caller that the back action was not handled here.
            return false;
        }
        #endregion
    }
}
