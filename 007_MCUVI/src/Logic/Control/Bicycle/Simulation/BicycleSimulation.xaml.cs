/*
 * Feeds a simulated RPM into HBSSimulation.Instance.ActualRPM every 200 ms, using a base value and
 * a deviation taken from two sliders. The slider handlers store rounded values in fields that the
 * timer reads, and Dispose releases the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MCU_VI.Logic.Control.Bicycle.Simulation
{
  /// <summary>
  /// Interaction logic for BicycleSimulation.xaml
  /// </summary>
  public partial class BicycleSimulation : UserControl, IDisposable
	{
		private Random MyRandom = new Random();

		private System.Timers.Timer MyTimer;
		private int devValue = 2;
		private int revSlider = 80;

		public BicycleSimulation()
		{
			InitializeComponent();
			RevSlider.ValueChanged += RevSlider_ValueChanged;
			DevSlider.ValueChanged += DevSlider_ValueChanged;
			MyTimer = new System.Timers.Timer();
			MyTimer.Elapsed += MyTimer_Elapsed;
			MyTimer.AutoReset = true;
			MyTimer.Interval = 200;
			MyTimer.Start();
		}

		protected virtual void Dispose(bool disposing)
		{
			if (MyTimer != null)
			{
				try
				{
					MyTimer.Dispose();
				}
				catch (Exception)
				{
				}
			}
		}

		private void DevSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			devValue = (int)Math.Round(e.NewValue, 0);
		}


		/// <summary>
		/// Runs on a thread-pool thread, not the UI thread, and reads the slider fields the UI
		/// thread writes.
		/// </summary>
		void MyTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Next's upper bound is exclusive, so with 80 and 2 the result is 78 to 81. When base
			// minus deviation is negative, the lower bound becomes 0 and the value only moves
			// upward.
			double val = ((uint)(revSlider + MyRandom.Next((revSlider - devValue < 0) ? 0 : devValue * -1, devValue)));

			HBSSimulation.Instance.ActualRPM = (val < 0) ? 0 : val;
		}

		private void RevSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			revSlider = (int)Math.Round(e.NewValue, 0);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
