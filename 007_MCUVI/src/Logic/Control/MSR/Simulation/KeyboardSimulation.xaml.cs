/*
 * Provides a hand-driven test panel for a simulated treadmill controller. Checkboxes add and reset
 * errors and service notes in the ErrorManagement singleton, while sliders and text boxes push
 * heart rate, steps, distance, motor brake and belt position into the MSRSimulation singleton.
 * On-screen keys become simulated key presses and releases on MSRInterface. A remote-service
 * device object is built lazily on first use, and a background thread and a task repeat calls for
 * as long as their flags stay set. Changes in ErrorManagement flow back into three checkboxes,
 * whose handlers are detached during the update so the sync cannot re-raise what it mirrors.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.Logic.Control.Treadmill.PositionControl;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using XDOP.Core.Exception;

namespace MCU_VI.Logic.Control.MSR.Simulation
{
	/// <summary>
	/// Logique d'interaction pour KeyboardSimulation.xaml
	/// </summary>
	public partial class KeyboardSimulation : UserControl, IDisposable
	{
		/// <summary>
		/// Simulates the CoscomV4 device
		/// </summary>
		private coscomv4_Service_DeviceImplementation MyImp1;

		/// <summary>
		/// False if CoscomV4_Service is not in failsafe-mode, true if it is 
		/// </summary>
		private bool FailsafeRunning;

		/// <summary>
		///Task is used to simulate the position (up / down) of the treadmill
		/// </summary>
		private Task PositionSimulationTask;

		/// <summary>
		/// True if a cancellation was requested 
		/// </summary>
		private bool AbortPositionSimulation;

		/// <summary>
		/// Carries a single text for ShowMessageToUser; SetClearHydraulicError uses it to report an
		/// option number it cannot use.
		/// </summary>
		public class SimulationEventArgs : EventArgs
		{
			public string MessageToShow = "";

			public SimulationEventArgs(string message)
			{
				MessageToShow = message;
			}
		}

		/// <summary>
		/// Invoked with the null-conditional operator, so with no subscriber the message is dropped
		/// without an error.
		/// </summary>
		public event EventHandler<SimulationEventArgs> ShowMessageToUser;

		/// <summary>
		/// Brightness saved when Standby is checked and restored on uncheck; it starts at 100, so
		/// unchecking before any standby restores 100.
		/// </summary>
		private byte oldDisplayBrightness = 100;
		/// <summary>
		/// Latest slider position, written by CurrentPosition_ValueChanged and re-sent every second
		/// by the position simulation loop.
		/// </summary>
		private double CurrentPosValue = 50;
		/// <summary>
		/// Wires the controls to their handlers. The Feedback and E152 to E156 boxes share
		/// EX_Checked and EX_Unchecked, which pick the error by comparing the sender. The QS and
		/// DIP boxes share handlers that send all six states at once.
		/// </summary>
		public KeyboardSimulation()
		{
			InitializeComponent();

			// Lets the error checkboxes follow ErrorManagement even when an error is added or
			// reset from outside this control.
			ErrorManagement.GetInstance.CurrentErrorsChanged += ErrorManagement_CurrentErrorsChanged;

			CPowerState.SelectionChanged += CPowerState_SelectionChanged;

			Feedback1.Checked += EX_Checked;
			Feedback1.Unchecked += EX_Unchecked;
			Feedback2.Checked += EX_Checked;
			Feedback2.Unchecked += EX_Unchecked;

			InvalidFI.Checked += InvalidFI_Checked;
			InvalidFI.Unchecked += InvalidFI_Unchecked;

			InvalidMSR.Checked += InvalidMSR_Checked;
			InvalidMSR.Unchecked += InvalidMSR_Unchecked;

			HRSlider.ValueChanged += HRSlider_ValueChanged;
			HRDeviation.ValueChanged += HRDeviation_ValueChanged;

			CBError21.Checked += CBError21_Checked;

			E151.TextChanged += E151_TextChanged;

			E152.Unchecked += EX_Unchecked;
			E152.Checked += EX_Checked;

			E153.Unchecked += EX_Unchecked;
			E153.Checked += EX_Checked;

			E153_Option.Checked += EX_Checked;
			E153_Option.Unchecked += EX_Unchecked;

			E154.Unchecked += EX_Unchecked;
			E154.Checked += EX_Checked;

			E155.Unchecked += EX_Unchecked;
			E155.Checked += EX_Checked;

			E156.Unchecked += EX_Unchecked;
			E156.Checked += EX_Checked;

			CBError22.Checked += CBError22_Checked;
			CBError21.Unchecked += CBError21_Unchecked;
			CBError22.Unchecked += CBError22_Unchecked;

			CBService55.Checked += CBService55_Checked;
			CBService55.Unchecked += CBService55_Unchecked;

			QS1.Checked += QS1_Checked;
			QS1.Unchecked += QS1_Unchecked;
			QS2.Checked += QS1_Checked;
			QS2.Unchecked += QS1_Unchecked;
			QS3.Checked += QS1_Checked;
			QS3.Unchecked += QS1_Unchecked;

			CBEStop.Checked += CBEStop_Checked;

			// Both Checked and Unchecked of the DIP boxes go to QS1_Checked. That handler reads
			// all six IsChecked values, so it sends the current state whichever way a box changed.
			DIP1.Checked += QS1_Checked;
			DIP1.Unchecked += QS1_Checked;

			DIP2.Checked += QS1_Checked;
			DIP2.Unchecked += QS1_Checked;

			DIP3.Checked += QS1_Checked;
			DIP3.Unchecked += QS1_Checked;
			CBEStop.Unchecked += CBEStop_Unchecked;

			LastService.Text = ("-");

			var msr = MSRSimulation.Instance;
			msr.BeepStateChanged += Instance_BeepStateChanged;

			OptionsManagement.GetInstance.OptionsInitialized += OptionsInitialized_ValueChanged;
			// Called once by hand so that options already initialized before this control existed
			// are still hooked; the event alone only covers later initialization.
			OptionsInitialized_ValueChanged(this, new EventArgs());

			LastOil.TextChanged += LastOil_TextChanged;

			uint currentTotalDistanceM = 0;
			bool isValid;
			// The distance starts at 0, so the box shows 0 if the call leaves it untouched;
			// isValid is not read.
			MSRSimulation.Instance.GetTotalDistance(ref currentTotalDistanceM, out isValid);

			// Metres become whole kilometres by integer division, so 12,999 m shows as 12. The
			// text is set before TextChanged is attached, so this first value is not written back
			// to the simulation.
			TotalDistance.Text = ((currentTotalDistanceM / 1000).ToString("N0", GuiHelper.ifo));
			TotalDistance.TextChanged += TotalDistance_TextChanged;
			StepsPerMinuteText.Text = "0";

			// Closing the app sets the abort flag, so the position loop started by
			// SimulatePosition_Checked ends at its next check.
			GuiHelper.AppIsClosing += GuiHelper_AppIsClosing;
		}

		private void GuiHelper_AppIsClosing(object sender, EventArgs e)
		{
			AbortPositionSimulation = true;
		}

		/// <summary>
		/// Math.Round uses banker's rounding by default, so 2.5 is sent as 2 and 3.5 as 4.
		/// </summary>
		private void HRDeviation_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			MSRSimulation.Instance.SetNewHeartRateDeviation((uint)Math.Round(e.NewValue));
		}

		/// <summary>
		/// Unchecking clears the version flag and resets the same error code that
		/// InvalidMSR_Checked added, keeping both in step.
		/// </summary>
		private void InvalidMSR_Unchecked(object sender, RoutedEventArgs e)
		{
			MSRInterface.GetInstance.IncompatibelMSRVersion = false;
			ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E153_MSRV);
		}

		private void InvalidMSR_Checked(object sender, RoutedEventArgs e)
		{
			MSRInterface.GetInstance.IncompatibelMSRVersion = true;
			ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_MSRV, "");
		}

		/// <summary>
		/// Same pairing as the MSR box, but for the FI version flag and its own error code.
		/// </summary>
		private void InvalidFI_Unchecked(object sender, RoutedEventArgs e)
		{
			MSRInterface.GetInstance.IncompatibelFiVersion = false;
			ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E153_FIV);
		}

		private void InvalidFI_Checked(object sender, RoutedEventArgs e)
		{
			MSRInterface.GetInstance.IncompatibelFiVersion = true;
			ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_FIV, "");
		}

		#region IDisposable Support
		/// <summary>
		/// Follows the usual dispose pattern; suppressing finalization means cleanup runs only
		/// through these calls.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The flag is not checked, so both paths dispose MyImp1, and any exception it throws is
		/// swallowed so that disposal cannot fail. MyImp1 is null only if CoscomV4Simulation was
		/// never read.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			try
			{
				MyImp1?.Dispose();
			}
			catch (Exception)
			{
				// nothing to do here
			}
		}
		#endregion

		/// <summary>
		/// The service-interval option is hooked only once OptionsAreInitialized is true; before
		/// that, the call does nothing and relies on a later event.
		/// </summary>
		private void OptionsInitialized_ValueChanged(object sender, EventArgs e)
		{
			if (OptionsManagement.GetInstance.OptionsAreInitialized)
			{
				OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ServiceInterval_131,typeof(OptionInt)).ValueChanged += ServiceInterval_ValueChanged;
				ServiceInterval_ValueChanged(sender, e);
			}
		}

		/// <summary>
		/// A call from another thread is re-posted to the UI thread with InvokeAsync, so the caller
		/// does not wait for it.
		/// </summary>
		private void ServiceInterval_ValueChanged(object sender, EventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(() =>
				{
					ServiceInterval_ValueChanged(sender, e);
				});
				return;
			}
		}

		/// <summary>
		/// Dispatcher.Invoke is synchronous, so the thread raising the beep event waits until the
		/// indicator is updated. Hidden keeps the indicator's layout space.
		/// </summary>
		private void Instance_BeepStateChanged(bool beepOn)
		{
			Dispatcher.Invoke(() =>
			{
				BeepState.Visibility = beepOn ? Visibility.Visible : Visibility.Hidden;
			});
		}

		/// <summary>
		/// Controls are compared with Equals, which means reference identity for these elements. A
		/// sender that matches no branch adds nothing. The E153 branch passes null and 2.5, just as
		/// AddE153_Click does.
		/// </summary>
		private void EX_Checked(object sender, RoutedEventArgs e)
		{
			if (sender.Equals(E152))
			{
				ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E152_FU_Error);
			}
			else if (sender.Equals(E153))
			{
				ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153,null,2.5);

			}
			else if (sender.Equals(E154))
			{
				ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154);
			}
			else if (sender.Equals(E155))
			{
				ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E155_SessionErrorResponse);
			}
			else if (sender.Equals(E156))
			{
				ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E156_SessionGeneralError);
			}
			else if (sender.Equals(Feedback1))
			{
				ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E158_Fi_FeedbackLine_1_Error);
			}
			else if (sender.Equals(Feedback2))
			{
				ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E159_Fi_FeedbackLine_2_Error);
			}
			else if (sender.Equals(E153_Option))
			{
				ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_Option);
			}
		}

		/// <summary>
		/// Mirrors EX_Checked branch for branch, so each box resets exactly the code its Checked
		/// event added.
		/// </summary>
		private void EX_Unchecked(object sender, RoutedEventArgs e)
		{
			if (sender.Equals(E152))
			{
				ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E152_FU_Error);
			}
			else if (sender.Equals(E153))
			{
				ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E153);
			}
			else if (sender.Equals(E154))
			{
				ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E154);
			}
			else if (sender.Equals(E155))
			{
				ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E155_SessionErrorResponse);
			}
			else if (sender.Equals(E156))
			{
				ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E156_SessionGeneralError);
			}
			else if (sender.Equals(Feedback1))
			{
				ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E158_Fi_FeedbackLine_1_Error);
			}
			else if (sender.Equals(Feedback2))
			{
				ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E159_Fi_FeedbackLine_2_Error);
			}
			else if (sender.Equals(E153_Option))
			{
				ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E153_Option);
			}
		}

		/// <summary>
		/// Adds the same error as the E152 branch of EX_Checked.
		/// </summary>
		private void E152_Checked(object sender, RoutedEventArgs e)
		{
			ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E152_FU_Error);
		}

		/// <summary>
		/// All six states are sent together so that one box's change never overwrites the others.
		/// IsChecked.Value throws if a box is in the indeterminate (null) state.
		/// </summary>
		private void QS1_Unchecked(object sender, RoutedEventArgs e)
		{
			MSRSimulation.Instance.SetQuickStopActive(QS1.IsChecked.Value, QS2.IsChecked.Value, QS3.IsChecked.Value, DIP1.IsChecked.Value, DIP2.IsChecked.Value, DIP3.IsChecked.Value);
		}

		private void QS1_Checked(object sender, RoutedEventArgs e)
		{
			MSRSimulation.Instance.SetQuickStopActive(QS1.IsChecked.Value, QS2.IsChecked.Value, QS3.IsChecked.Value, DIP1.IsChecked.Value, DIP2.IsChecked.Value, DIP3.IsChecked.Value);
		}

		/// <summary>
		/// This box and CBError22 create service notes, not errors, yet they are removed through
		/// the same ResetErrorOrServiceNote used for errors.
		/// </summary>
		private void CBService55_Unchecked(object sender, RoutedEventArgs e)
		{
			ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.S132_Speed_Tolerance_LowerLimit);
		}

		private void CBService55_Checked(object sender, RoutedEventArgs e)
		{
			ErrorManagement.GetInstance.AddServiceNote(ErrorManagement.RunningMachineError.S132_Speed_Tolerance_LowerLimit);
		}

		private void CBError22_Unchecked(object sender, RoutedEventArgs e)
		{
			ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.S131_Speed_Tolerance_UperLimit);

		}

		private void CBError21_Unchecked(object sender, RoutedEventArgs e)
		{
			ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E121_ElevationIncrement);

		}

		private void CBError22_Checked(object sender, RoutedEventArgs e)
		{
			ErrorManagement.GetInstance.AddServiceNote(ErrorManagement.RunningMachineError.S131_Speed_Tolerance_UperLimit);
		}

		/// <summary>
		/// Calls from other threads are re-posted to the UI thread. Setting IsChecked raises
		/// Checked and Unchecked, which would add or reset the same entries and raise this event
		/// again, so those handlers are detached around the update and re-attached afterwards.
		/// </summary>
		private void ErrorManagement_CurrentErrorsChanged(object sender, EventArgs e)
		{
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.InvokeAsync(() =>
				{
					ErrorManagement_CurrentErrorsChanged(sender, e);
				});
				return;
			}

			CBError21.Checked -= CBError21_Checked;
			CBError22.Checked -= CBError22_Checked;
			CBError21.Unchecked -= CBError21_Unchecked;
			CBError22.Unchecked -= CBError22_Unchecked;

			CBEStop.Checked -= CBEStop_Checked;
			CBEStop.Unchecked -= CBEStop_Unchecked;

			// Error 21 is read from CurrentErrors; the other two boxes are read from
			// CurrentServiceNotes, since that is where their handlers put them.
			CBError21.IsChecked = ErrorManagement.GetInstance.CurrentErrors.Contains(ErrorManagement.RunningMachineError.E121_ElevationIncrement);
			CBError22.IsChecked = ErrorManagement.GetInstance.CurrentServiceNotes.Contains(ErrorManagement.RunningMachineError.S131_Speed_Tolerance_UperLimit);
			CBService55.IsChecked = ErrorManagement.GetInstance.CurrentServiceNotes.Contains(ErrorManagement.RunningMachineError.S132_Speed_Tolerance_LowerLimit);

			CBError21.Checked += CBError21_Checked;
			CBError22.Checked += CBError22_Checked;
			CBError21.Unchecked += CBError21_Unchecked;
			CBError22.Unchecked += CBError22_Unchecked;

			CBEStop.Checked += CBEStop_Checked;
			CBEStop.Unchecked += CBEStop_Unchecked;
		}

		private void CBEStop_Unchecked(object sender, RoutedEventArgs e)
		{
			MSRSimulation.Instance.SetEmergencyStop(false);
		}

		private void CBEStop_Checked(object sender, RoutedEventArgs e)
		{
			MSRSimulation.Instance.SetEmergencyStop(true);
		}

		/// <summary>
		/// Passes null and 2.5 * 10 = 25. The elevation system is set to Error only when the active
		/// interface is the simulation; otherwise only the error entry is added.
		/// </summary>
		private void CBError21_Checked(object sender, RoutedEventArgs e)
		{
			ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E121_ElevationIncrement, null, 2.5 * 10);

			if (MSRInterface.GetInstance is MSRSimulation)
			{
				((MSRSimulation)(MSRInterface.GetInstance)).SetElevationSystemState(ElevationSystemState.Error);
			}
		}

		/// <summary>
		/// Rounded the same way as the deviation slider, so 72.5 is sent as 72.
		/// </summary>
		private void HRSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			MSRSimulation.Instance.SetNewHeartRate((uint)Math.Round(e.NewValue));
		}

		/// <summary>
		/// Check if a point is inside an element
		/// </summary>
		private bool IsPointInControl(Point p, FrameworkElement element, bool showPressIfIn)
		{
			// The element's top-left corner is translated into window coordinates, so p must be in
			// the same space. All four edges count as inside: an element at (100,40) sized 60 by
			// 30 hits for x from 100 to 160 and y from 40 to 70.
			Point myPoint = new Point(0, 0);
			Point pp = element.TranslatePoint(myPoint, Window.GetWindow(this));

			if (p.X >= pp.X && p.X <= pp.X + element.ActualWidth && p.Y >= pp.Y && p.Y <= pp.Y + element.ActualHeight)
			{
				return true;
			}
			return false;

		}


		/// <summary>
		/// Simulate a key pressed
		/// </summary>
		private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Leaving Handled false lets the event go on to the buttons' own handlers.
			e.Handled = false;

			// The position is divided by GuiHelper.ScaleFactor before hit-testing; with a factor
			// of 2, a press at (300,120) is tested as (150,60). The keys are tried in order, so
			// where areas overlap the earlier key wins.
			Point p = new Point(e.GetPosition(null).X, e.GetPosition(null).Y);

			p.X /= GuiHelper.ScaleFactor;
			p.Y /= GuiHelper.ScaleFactor;
			if (IsPointInControl(p, Minus, false))
			{
				MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.SpeedMinus);
			}
			else if (IsPointInControl(p, Plus, false))
			{
				MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.SpeedPlus);
			}
			else if (IsPointInControl(p, Down, false))
			{
				MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.ElevationDown);
			}
			else if (IsPointInControl(p, Up, false))
			{
				MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.ElevationUp);
			}
			else if (IsPointInControl(p, Cooldown, false))
			{
				MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.CoolDown);
			}
			else if (IsPointInControl(p, Stop, false))
			{
				MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Stop);
			}
			else if (IsPointInControl(p, Pause, false))
			{
				MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Pause);
			}
			else if (IsPointInControl(p, Start, false))
			{
				MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Start);
			}
			else if (IsPointInControl(p, Menu, false))
			{
				MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Menu);
			}
		}

		/// <summary>
		/// Simulate key release
		/// </summary>
		private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{

			// A release is sent only for the key under the pointer when the button goes up. If the
			// pointer has moved off the key, the MouseLeave and TouchLeave handlers are what
			// release it.
			e.Handled = false;

			Point p = e.GetPosition(Window.GetWindow(this));
			p.X /= GuiHelper.ScaleFactor;
			p.Y /= GuiHelper.ScaleFactor;

			if (IsPointInControl(p, Minus, false))
			{
				MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.SpeedMinus);
			}
			else if (IsPointInControl(p, Plus, false))
			{
				MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.SpeedPlus);
			}
			else if (IsPointInControl(p, Down, false))
			{
				MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.ElevationDown);
			}
			else if (IsPointInControl(p, Up, false))
			{
				MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.ElevationUp);
			}
			else if (IsPointInControl(p, Cooldown, false))
			{
				MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.CoolDown);
			}
			else if (IsPointInControl(p, Stop, false))
			{
				MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Stop);
			}
			else if (IsPointInControl(p, Pause, false))
			{
				MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Pause);
			}
			else if (IsPointInControl(p, Start, false))
			{
				MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Start);
			}
			else if (IsPointInControl(p, Menu, false))
			{
				MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Menu);
			}
		}

		/// <summary>
		/// Runs on every keystroke, so typing 12 first sends 1 km (1000 m) and then 12 km (12000
		/// m).
		/// </summary>
		private void TotalDistance_TextChanged(object sender, TextChangedEventArgs e)
		{
			uint kmAll;
			if (uint.TryParse(TotalDistance.Text, NumberStyles.Integer | NumberStyles.AllowThousands, GuiHelper.ifo, out kmAll))
			{
				// Km from the box is sent as metres. Group separators are accepted; other text
				// that is not an unsigned integer is ignored. Above 4,294,967 km the product wraps
				// unless overflow checking is on.
				MSRSimulation.Instance.SetTotalDistance(kmAll*1000);
			}
		}

		private void LastOil_TextChanged(object sender, TextChangedEventArgs e)
		{
		}
		/// <summary>
		/// Checks only the shape of the date: ten characters, a slash at index 2, and numbers at
		/// indexes 0 to 1, 3 to 4 and from 6 on. Index 5 and the value ranges are not checked, so
		/// 01/02x2016 and 99/99/2016 both give Ok. The result is shown only in LastServiceOk and
		/// sent nowhere.
		/// </summary>
		private void LastService_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (LastService.Text.Length == "01/01/2016".Length && LastService.Text[2].Equals('/'))
				{
					int day = 0, month = 0, year = 0;
					if (int.TryParse(LastService.Text.Substring(0, 2), out day) && int.TryParse(LastService.Text.Substring(3, 2), out month) && int.TryParse(LastService.Text.Substring(6), out year))
					{
						// Each write is null-guarded, so nothing is shown while LastServiceOk does
						// not exist yet.
						if (LastServiceOk != null)
						{
							LastServiceOk.Text = "Ok";
						}
					}
					else
					{
						if (LastServiceOk != null)
						{
							LastServiceOk.Text = "NOk";
						}
					}

				}
				else
				{
					if (LastServiceOk != null)
					{
						LastServiceOk.Text = "NOk";
					}
				}

			}
			catch (Exception)
			{
				if (LastServiceOk != null)
				{
					LastServiceOk.Text = "NOk";
				}
			}
		}

		/// <summary>
		/// Runs off the UI thread. The power state changes at once, and only after 2000 ms is the
		/// brightness saved and set to 0.
		/// </summary>
		private void Standby_Checked(object sender, RoutedEventArgs e)
		{
			Task.Run(async () =>
			{
				if (MSRInterface.GetInstance is MSRSimulation)
				{
					((MSRSimulation)(MSRInterface.GetInstance)).SetPowerState(PowerStateEventArgs.StateEnum.Standby);
				}
				await Task.Delay(2000);
				oldDisplayBrightness = MSRInterface.GetInstance.DisplayBrightness;
				MSRInterface.GetInstance.DisplayBrightness = 0;
			});
		}

		private void Standby_Unchecked(object sender, RoutedEventArgs e)
		{
			if (MSRInterface.GetInstance is MSRSimulation)
			{
				((MSRSimulation)(MSRInterface.GetInstance)).SetPowerState(PowerStateEventArgs.StateEnum.AllOn);
			}
			// A saved brightness of 0 would restore a dark display, so 50 is used in that case.
			MSRInterface.GetInstance.DisplayBrightness = 0 == oldDisplayBrightness ? (byte)50 : oldDisplayBrightness;
		}

		/// <summary>
		/// Release resources
		/// </summary>
		public void DisposeMe()
		{
			// Locks on the same object as CoscomV4Simulation, so disposal and lazy creation cannot
			// interleave.
			lock (this)
			{
				MyImp1?.Dispose();
			}
		}

		/// <summary>
		/// Provides the Coscomv4 interface
		/// </summary>
		internal coscomv4_Service_DeviceImplementation CoscomV4Simulation
		{
			// The device is created on first read with a DummyTransport, under the lock, and every
			// later read returns the same MyImp1.
			get
			{
				lock (this)
				{
					if (null == MyImp1)
					{
						MyImp1 = new coscomv4_Service_DeviceImplementation(new DummyTransport());
					}
				}

				return MyImp1;
			}
		}

		/// <summary>
		/// Called by simulation screen to request control from DSPS
		/// </summary>
		/// <param name="sender">button</param>
		/// <param name="e">parameters</param>
		private void RequestControl_Click(object sender, RoutedEventArgs e)
		{
			// Passes a fixed label and false to the remote device; any exception it throws is not
			// caught here.
			CoscomV4Simulation.BasicRemoteService_RequestControl("Test from Simulation", false);
		}

		/// <summary>
		/// Called by simulation screen to set external speed
		/// </summary>
		/// <param name="sender">button</param>
		/// <param name="e">parameters</param>
		private void SetExtSpeed_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Entered in km/h and sent in m/s: 18 km/h becomes 5. Only device errors are shown
				// in coscomv4State. Text that double.Parse cannot read is shown there too.
				CoscomV4Simulation.BasicRemoteService_SetSpeed(double.Parse(NewExtSpeed.Text, DisplayOptionsManagement.MyCurrentCulture) / 3.6, 0.1);
			}
			catch (FormatException formatException)
			{
				coscomv4State.Text = formatException.Message;
			}
			catch (XDOPDeviceException deviceException)
			{
				coscomv4State.Text = deviceException.Message;
			}
		}

		/// <summary>
		/// Called by simulation screen to set Failsafe on/off
		/// </summary>
		/// <param name="sender">button</param>
		/// <param name="e">parameters</param>
		private void StartStopFailsafe_Click(object sender, RoutedEventArgs e)
		{
			// Starting sets the flag before the worker runs so that its loop condition is already
			// true. Stopping only clears the flag; the worker notices it after its current sleep
			// and reset call, so one more reset can still follow.
			if (FailsafeRunning == false)
			{
				FailsafeRunning = true;
				StartStopFailsafe.Content = "Stop Failsafe";
				// The worker runs as a background thread, so it does not keep the process alive
				// after the app closes.
				System.Threading.Thread newFailsafe = new System.Threading.Thread(new System.Threading.ThreadStart(DoResetFailsafe));
				newFailsafe.IsBackground = true;
				newFailsafe.Name = "Simu reset failsafe";
				newFailsafe.Start();
			}
			else
			{
				FailsafeRunning = false;
				StartStopFailsafe.Content = "Start Failsafe";
			}
		}

		/// <summary>
		/// Worker to continuously reset Failsafe
		/// </summary>
		private void DoResetFailsafe()
		{
			// The loop sleeps 600 ms before each reset, so the first reset comes about 0.6 s after
			// start. Device exceptions are ignored and the loop carries on.
			while (FailsafeRunning == true)
			{
				try
				{
					System.Threading.Thread.Sleep(600);
					CoscomV4Simulation.BasicRemoteService_ResetFailsafe();
				}
				catch (XDOPDeviceException)
				{
					// ignore - it is simply a service not available
				}
			}
		}

		/// <summary>
		/// Called by simulation to set speed 0
		/// </summary>
		/// <param name="sender">button</param>
		/// <param name="e">parameters</param>
		private void CoscomV4Pause_Click(object sender, RoutedEventArgs e)
		{
			// Sends speed 0 with 0.2 as the second argument; as with the speed button, device
			// errors go to coscomv4State.
			try
			{
				CoscomV4Simulation.BasicRemoteService_SetSpeed(0.0, 0.2);
			}
			catch (XDOPDeviceException deviceException)
			{
				coscomv4State.Text = deviceException.Message;
			}
		}

		/// <summary>
		/// Called by simulation to copy the error message to the clipboard
		/// </summary>
		/// <param name="sender">button</param>
		/// <param name="e">parameters</param>
		private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
		{
			// Copies whatever coscomv4State shows, that is the last format or device error written
			// by the speed buttons.
			System.Windows.Clipboard.SetText(coscomv4State.Text);
		}
		private void AddE153_Click(object sender, RoutedEventArgs e)
		{
			// Adds E153 with the same arguments as the E153 checkbox, but with no matching reset,
			// since no box changes state.
			ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153, null, 2.5);
		}

		/// <summary>
		/// The parsed int is cast to short without a range check, so out-of-range input wraps under
		/// default unchecked arithmetic: 40000 becomes -25536. Text that is not an integer is
		/// ignored.
		/// </summary>
		private void E151_TextChanged(object sender, TextChangedEventArgs e)
		{
			int errorval;
			if (int.TryParse(E151.Text, out errorval))
			{
				MSRInterface.GetInstance.CurrentFiErrors = (short)errorval;
			}
		}
		/// <summary>
		/// Each on-screen key has its own press on mouse down and release on mouse up, and Handled
		/// stays false so that other handlers still receive the event.
		/// </summary>
		private void Minus_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.SpeedMinus);
		}
		private void Minus_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.SpeedMinus);
		}
		private void Plus_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.SpeedPlus);
		}
		private void Plus_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.SpeedPlus);
		}

		private void Down_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.ElevationDown);
		}
		private void Down_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.ElevationDown);
		}

		private void Up_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.ElevationUp);
		}
		private void Up_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.ElevationUp);
		}
		private void Menu_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Menu);
		}
		private void Menu_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Menu);
		}
		private void Cooldown_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.CoolDown);
		}
		private void Cooldown_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.CoolDown);
		}

		private void Pause_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Pause);
		}
		private void Pause_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Pause);
		}
		private void Start_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Start);
		}
		private void Start_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Start);
		}

		private void Stop_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Stop);
		}
		private void Stop_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Stop);
		}

		/// <summary>
		/// Leave handlers send a release even if the key was never pressed, so a key cannot stay
		/// pressed after the pointer or finger slides off it.
		/// </summary>
		private void Plus_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.SpeedPlus);
		}

		private void Plus_TouchLeave(object sender, TouchEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.SpeedPlus);
		}
		private void Down_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.ElevationDown);
		}

		private void Down_TouchLeave(object sender, TouchEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.ElevationDown);
		}
		private void Menu_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Menu);
		}

		private void Menu_TouchLeave(object sender, TouchEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Menu);
		}
		private void Cooldown_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.CoolDown);
		}

		private void Cooldown_TouchLeave(object sender, TouchEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.CoolDown);
		}

		private void Pause_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Pause);
		}

		private void Pause_TouchLeave(object sender, TouchEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Pause);
		}
		private void Start_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Start);
		}

		private void Start_TouchLeave(object sender, TouchEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Start);
		}

		private void Stop_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Stop);
		}

		private void Stop_TouchLeave(object sender, TouchEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Stop);
		}

		private void Up_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.ElevationUp);
		}

		private void Up_TouchLeave(object sender, TouchEventArgs e)
		{
			e.Handled = false;
			MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.ElevationUp);
		}

		/// <summary>
		/// The cast is not type-checked, unlike in the Standby handlers: any active interface other
		/// than MSRSimulation throws InvalidCastException. Indexes other than 0 and 1, such as -1
		/// when nothing is selected, change nothing.
		/// </summary>
		private void CPowerState_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

			if (CPowerState.SelectedIndex == 0)
			{
				((MSRSimulation)(MSRInterface.GetInstance)).CurrentPowerState = PowerStateEventArgs.StateEnum.AllOn;
			}
			else if (CPowerState.SelectedIndex == 1)
			{
				((MSRSimulation)(MSRInterface.GetInstance)).CurrentPowerState = PowerStateEventArgs.StateEnum.Standby;
			}

		}

		/// <summary>
		/// Resets the simulated rate and its text, but the StepsPerMinute slider keeps its
		/// position, so its next change sends the slider value again.
		/// </summary>
		private void SetNullSteps_Click(object sender, RoutedEventArgs e)
		{
			MSRSimulation.Instance.SetStepsPerMinute(0);
			StepsPerMinuteText.Text = "0";
		}

		private void HydraulicSetError_Click(object sender, RoutedEventArgs e)
		{
			SetClearHydraulicError(true);
		}

		/// <summary>
		/// Three checks run in turn, each reporting through ShowMessageToUser and stopping: the
		/// text must be a uint, the number must be a key in MyHydraulics, and that hydraulic must
		/// be able to fail. Setting writes GoodValueRedGreen + 1 and clearing writes
		/// GoodValueRedGreen, so with a good value of 0, set writes 1 and clear writes 0.
		/// </summary>
		private void SetClearHydraulicError(bool set)
		{

			uint optionNumber;
			// Empty, negative or non-numeric text such as -3 fails here, and the raw text is
			// echoed in the message.
			if (!uint.TryParse(HydraulicOptionNumber.Text, out optionNumber))
			{
				ShowMessageToUser?.Invoke(this, new SimulationEventArgs("Option '" + HydraulicOptionNumber.Text + "' not found."));
				return;
			}

			if (!HydraulicManagement.Instance.MyHydraulics.ContainsKey(optionNumber))
			{
				ShowMessageToUser?.Invoke(this, new SimulationEventArgs("Option '" + optionNumber + "' not found"));
				return;
			}
			if (!HydraulicManagement.Instance.MyHydraulics[optionNumber].CanFail)
			{
				ShowMessageToUser?.Invoke(this,new SimulationEventArgs("Option '" + optionNumber + "' cannot fail"));
				return;
			}


			HydraulicManagement.Instance.MyHydraulics[optionNumber].Value = set ?
				HydraulicManagement.Instance.MyHydraulics[optionNumber].GoodValueRedGreen + 1 :
				HydraulicManagement.Instance.MyHydraulics[optionNumber].GoodValueRedGreen;

		}

		private void HydraulicClearError_Click(object sender, RoutedEventArgs e)
		{
			SetClearHydraulicError(false);
		}

		private void StepsPerMinute_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		/// <summary>
		/// The cast truncates, so 72.9 is sent as 72. The text element is null-guarded so that a
		/// change raised before it exists does not throw.
		/// </summary>
		private void StepsPerMinute_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			MSRSimulation.Instance.SetStepsPerMinute((uint)StepsPerMinute.Value);
			if (StepsPerMinuteText != null)
			{
				StepsPerMinuteText.Text = ((uint)StepsPerMinute.Value).ToString();
			}
		}

		/// <summary>
		/// Any uint is accepted; 0 is also accepted and sends the same value as
		/// StopMotorBrake_Click.
		/// </summary>
		private void StartMotorBrake_Click(object sender, RoutedEventArgs e)
		{
			uint duration = 0;
			if (uint.TryParse(MotorBrakeSeconds.Text, out duration))
			{
				MSRSimulation.Instance.SetMotorBrake(duration);
			}
			else
			{
				System.Windows.MessageBox.Show("Invalid motor brake value.");
			}
		}

		private void StopMotorBrake_Click(object sender, RoutedEventArgs e)
		{
			MSRSimulation.Instance.SetMotorBrake(0);
		}

		/// <summary>
		/// The text is passed as typed, including empty text.
		/// </summary>
		private void SetRFID_Click(object sender, RoutedEventArgs e)
		{
			NFC.Instance.SetExtRFID(RFIDNumber.Text);
		}

		/// <summary>
		/// Opening and closing follow the checkbox state; this handler only calls Open and Close on
		/// the NFC singleton.
		/// </summary>
		private void NFCAvailable_Checked(object sender, RoutedEventArgs e)
		{
			NFC.Instance.Open();
		}

		private void NFCAvailable_Unchecked(object sender, RoutedEventArgs e)
		{
			NFC.Instance.Close();
		}

		/// <summary>
		/// Stores the value for the position loop and also sends it at once. Exceptions from the
		/// position control are swallowed so that the slider keeps working.
		/// </summary>
		private void CurrentPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				CurrentPosValue = CurrentPosition.Value;
                Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SetPosition(CurrentPosition.Value);
			}
			catch (Exception)
			{
				// nothing to do
			}
		}

		private void SimuTx425_Click(object sender, RoutedEventArgs e)
		{
			MSRSimulation.Instance.TMX425Simu();
		}

		/// <summary>
		/// Checks IsChecked itself, so the same handler can serve both states. The loop re-sends
		/// CurrentPosValue every 1000 ms until AbortPositionSimulation is set, either here on
		/// uncheck or by GuiHelper_AppIsClosing. Setting PositionSimulationTask to null does not
		/// stop the loop; only the flag does.
		/// </summary>
		private void SimulatePosition_Checked(object sender, RoutedEventArgs e)
		{
			if (SimulatePosition.IsChecked.Value)
			{
				AbortPositionSimulation = false;

				PositionSimulationTask = new Task(async () =>
				{
					while (!AbortPositionSimulation)
					{
                        Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SetPosition(CurrentPosValue);
						await Task.Delay(1000);
					}
				});
				PositionSimulationTask.Start();
			}
			else
			{
				AbortPositionSimulation = true;
				PositionSimulationTask = null;
			}
		}

		/// <summary>
		/// The S101 and S102 buttons only add service notes with empty text; nothing on this
		/// control removes them.
		/// </summary>
		private void CreateS101_Click(object sender, RoutedEventArgs e)
		{
			ErrorManagement.GetInstance.AddServiceNote(ErrorManagement.RunningMachineError.S101_Service_OilInterval, "");
		}

		private void CreateS102_Click(object sender, RoutedEventArgs e)
		{
			ErrorManagement.GetInstance.AddServiceNote(ErrorManagement.RunningMachineError.S102_Service_Interval, "");
		}

		/// <summary>
		/// Works like StartMotorBrake_Click but with the off duration; 0 is accepted and equals
		/// StopMotorBrakeOff_Click.
		/// </summary>
		private void StartMotorBrakeOff_Click(object sender, RoutedEventArgs e)
		{
			uint duration = 0;
			if (uint.TryParse(MotorBrakeOFF.Text, out duration))
			{
				MSRSimulation.Instance.SetMotorBrakeOff(duration);
			}
			else
			{
				System.Windows.MessageBox.Show("Invalid motor brake off value.");
			}
		}

		private void StopMotorBrakeOff_Click(object sender, RoutedEventArgs e)
		{
			MSRSimulation.Instance.SetMotorBrakeOff(0);
		}

		/// <summary>
		/// Runs on every keystroke, so partial numbers are sent while typing; text that is not a
		/// uint is ignored without a message, unlike the brake buttons.
		/// </summary>
		private void MotorBrakeCycle_TextChanged(object sender, TextChangedEventArgs e)
		{
			uint cycle = 0;
			if (uint.TryParse(MotorBrakeCycle.Text, out cycle))
			{
				MSRSimulation.Instance.SetMotorCycly(cycle);
			}
		}
	}
}
