/*
 * Animates three dots on a background thread. Every 333 ms, the next dot in the order 1, 2, 3 gets
 * a new margin on the UI thread. After dot 3, the margin switches between 8 and 10. StartAnimation
 * starts the loop, and EndAnimation sets a flag that the loop checks once per tick.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace MCU_VI.GUI.Controls
{
	/// <summary>
	/// Loading animation with three pulsing dots
	/// </summary>
	public partial class LoadingDots : UserControl
	{
		private int State = -1;
		private bool makeLarge = true;

		public LoadingDots()
		{
			this.InitializeComponent();
		}

		public void EndAnimation()
		{
			Abort = true;
		}

		private bool Abort;

		private void DoAnimation()
		{
			while (!Abort)
			{
				try
				{
					this.Dispatcher.Invoke(() =>
					{
						State = (State + 1) % 3;
						if (State == 0)
						{
							Dot1.Margin = new Thickness((makeLarge ? 8 : 10));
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
				catch (Exception)
				{
					// Any exception, including one from the Invoke call, ends the loop.
					break;
				}
			}
		}

		internal void StartAnimation()
		{
			Thread THR = new Thread(new ThreadStart(DoAnimation));
			THR.Start();
		}
	}
}
