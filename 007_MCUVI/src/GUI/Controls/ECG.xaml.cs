/*
 * Draws a scrolling random trace: Start launches one background thread that every 25 ms queues
 * AddPoint on the UI dispatcher, and AddPoint extends the LineRed polyline. Once the trace passes
 * x 1200, each new point shifts the line left and drops its oldest point.
 */
using System;
using System.Windows.Controls;

namespace MCU_VI.GUI.Controls
{
    public partial class ECG : UserControl
    {
        double x, y;
        Random rnd = new Random();
        System.Threading.Thread pointThread;

        public ECG()
        {
            InitializeComponent();
        }

        public void Start()
        {
            // A second call returns here, so only one feeder thread is ever started.
            if (pointThread != null)
                return;
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                while (true)
                {
                    ECG.VoidDelegate DoAddPoint = new ECG.VoidDelegate(() =>
                    {
                        AddPoint();
                    });
                    this.Dispatcher.BeginInvoke(DoAddPoint);

                    System.Threading.Thread.Sleep(25);
                }
            });
            t.IsBackground = true;
            pointThread = t;
            t.Start();
        }

        delegate void VoidDelegate();

        private void AddPoint()
        {
            for (int i = 0; i < 2; i++)
            {
                LineRed.Points.Add(new System.Windows.Point(x, y));
                x = x + 0.5;
                y = rnd.Next(0, 380);
                // Past x 1200, the 0.5 left shift matches the x step and one point is removed per
                // point added, so the point count stays fixed.
                if (x > 1200)
                {
                    LineRed.Margin = new System.Windows.Thickness(LineRed.Margin.Left - 0.5, 0, 0, 0);
                    LineRed.Points.RemoveAt(0);
                }
            }
        }
    }
}
