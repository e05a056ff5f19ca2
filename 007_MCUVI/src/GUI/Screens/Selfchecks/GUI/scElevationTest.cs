/*
 * WPF control that runs the elevation self-check on screen by following the shared ElevationTest
 * state machine. Before the test starts, the user picks mm or percent. Start begins the test, and
 * each state change updates the info text or shows the NewValue entry field for a maximum and then
 * a minimum reading. Apply or abort on that field calls back into ElevationTest, which moves the
 * state on again. The active MSRInterface instance supplies the live elevation shown on screen and
 * Stop key presses, while the host forwards touch points to Press and Release for hit-testing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Selfcheck;

namespace MCU_VI.GUI.Screens.SelfChecks.GUI
{
	public partial class scElevationTest : UserControl, IGuiDialog, IComponentConnector
	{
		public scElevationTest()
		{
			InitializeComponent();
			MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
			// Runs the handler once, with no old instance, so the interface that is already active
			// is hooked up without waiting for a change event.
			MSRInterface_ActiveInstanceChanged(null, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
			NewValue.Apply += NewValue_Apply;
			NewValue.AbortInput += NewValue_AbortInput;
			ElevationTest.Instance.TestStateChanged += Instance_TestStateChanged;
			DisplayOptionsManagement.GetInstance.LanguageChanged += GetInstance_LanguageChanged;
			// Fills every caption at once, and through the handler also sets the info text for the
			// current test state.
			GetInstance_LanguageChanged(this, new EventArgs());
			NewValue.SetMargin(new Thickness(10.0));
		}

		private void GetInstance_LanguageChanged(object sender, EventArgs e)
		{
			// InvokeAsync queues the UI updates on the dispatcher, so the handler can also be
			// raised from a thread that does not own the control.
			base.Dispatcher.InvokeAsync(delegate()
			{
				this.Header.Text = GuiHelper.GetString("ElevationTest");
				// The start button reads "Done" only in FinalSummary, where pressing it records
				// the result instead of starting a test.
				this.StartText.Text = ElevationTest.Instance.TestState != ElevationTest.TestStateEnum.FinalSummary ? GuiHelper.GetString("Start") : GuiHelper.GetString("Done");
				this.InputIn.Text = GuiHelper.GetString("InputIn");
				this.tActualElevationHeader.Text = GuiHelper.GetString("ActualElevation") + ":";
				this.tMaxElevation.Text = GuiHelper.GetString("MaxElevation");
				this.tMinElevation.Text = GuiHelper.GetString("MinElevation");
				this.StoppText.Text = GuiHelper.GetString("Stop");
			});
			// Runs outside the queued block because Instance_TestStateChanged does its own
			// dispatching.
			this.Instance_TestStateChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Hides the field and calls the step that leads to the same input again: the downward move
		/// for the minimum, or the whole test for the maximum.
		/// </summary>
		private void NewValue_AbortInput(object sender, EventArgs e)
		{
			NewValue.Visibility = Visibility.Hidden;
			switch (ElevationTest.Instance.TestState)
			{
				case ElevationTest.TestStateEnum.waitingforMinValueInput:
					ElevationTest.Instance.StartMovingDown();
					break;
				case ElevationTest.TestStateEnum.waitingforMaxValueInput:
					ElevationTest.Instance.StartTest();
					break;
			}
		}

		/// <summary>
		/// Any other state ignores Apply, so the field stays visible.
		/// </summary>
		private void NewValue_Apply(object sender, EventArgs e)
		{
			switch (ElevationTest.Instance.TestState)
			{
				case ElevationTest.TestStateEnum.waitingforMaxValueInput:
					ElevationTest.Instance.StartMovingDown();
					// The typed value is stored together with the interface's current increment
					// reading, which pairs the reading with the measured height.
					ElevationTest.Instance.SetMaxElevation(NewValue.CurrentValue.Value, MSRInterface.GetInstance.ActualElevationIncrements);
					tEnteredMaxElevation.Text = NewValue.CurrentValue.Value.ToString("N2");
					NewValue.Visibility = Visibility.Hidden;
					break;
				case ElevationTest.TestStateEnum.waitingforMinValueInput:
					ElevationTest.Instance.setMinimalElevation(NewValue.CurrentValue.Value, MSRInterface.GetInstance.ActualElevationIncrements);
					tEnteredMinElevation.Text = NewValue.CurrentValue.Value.ToString("N2");
					NewValue.Visibility = Visibility.Hidden;
					bStart.Visibility = Visibility.Visible;
					// Shows Start again, captioned "Done", once both values are in.
					StartText.Text = GuiHelper.GetString("Done");
					break;
			}
		}

		private void Instance_TestStateChanged(object sender, EventArgs e)
		{
			base.Dispatcher.InvokeAsync(delegate()
			{
				switch (ElevationTest.Instance.TestState)
				{
					case ElevationTest.TestStateEnum.NotStarted:
						this.Info.Text = GuiHelper.GetString("ElationTestMax");
						break;
					case ElevationTest.TestStateEnum.movingUp:
						this.Info.Text = GuiHelper.GetString("ElevationTestUp");
						break;
					case ElevationTest.TestStateEnum.waitingforMaxValueInput:
						// The range is set only for the maximum entry, so the minimum entry keeps
						// the same limits: 0 to 35 in percent, or 0 to 1000 in mm.
						this.NewValue.MinValue = 0.0;
						this.NewValue.MaxValue = ((ElevationTest.Instance.ElevationUnit == ElevationTest.ElevationUnitTest.Percent) ? 35.0 : 1000.0);
						this.NewValue.HeaderString = GuiHelper.GetString("EnterMaxElevation");
						this.NewValue.Visibility = Visibility.Visible;
						this.NewValue.ResetInput();
						this.NewValue.UnitString = ((ElevationTest.Instance.ElevationUnit == ElevationTest.ElevationUnitTest.mm) ? "mm" : "%");
						break;
					case ElevationTest.TestStateEnum.movingDown:
						this.Info.Text = GuiHelper.GetString("ElevationTestDown");
						break;
					case ElevationTest.TestStateEnum.waitingforMinValueInput:
						this.Info.Text = GuiHelper.GetString("ElevationTestMeasure");
						this.NewValue.Visibility = Visibility.Visible;
						this.NewValue.ResetInput();
						this.NewValue.HeaderString = GuiHelper.GetString("EnterMinElevation");
						this.NewValue.UnitString = ((ElevationTest.Instance.ElevationUnit == ElevationTest.ElevationUnitTest.mm) ? "mm" : "%");
						break;
					case ElevationTest.TestStateEnum.FinalSummary:
						this.bStart.Visibility = Visibility.Visible;
						this.bAbort.Visibility = Visibility.Hidden;
						this.Info.Text = GuiHelper.GetString("TestDone");
						break;
				}
			});
		}

		/// <summary>
		/// Moves both subscriptions from the old instance to the new one, so only the active
		/// interface feeds this screen.
		/// </summary>
		private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
		{
			bool flag = e.OldInstance != null;
			if (flag)
			{
				e.OldInstance.ActualElevationGradeChanged -= NewInstance_ActualElevationGradeChanged;
				e.OldInstance.KeyChanged -= NewInstance_KeyChanged;
			}
			bool flag2 = e.NewInstance != null;
			if (flag2)
			{
				e.NewInstance.ActualElevationGradeChanged += NewInstance_ActualElevationGradeChanged;
				e.NewInstance.KeyChanged += NewInstance_KeyChanged;
			}
		}

		private void NewInstance_KeyChanged(object sender, KeyboardKeyChangedEventArgs e)
		{
			// The subscription stays in place while other screens are shown, so Stop holds
			// elevation only during the elevation self-check.
			if (GuiState.TheInstance.CurrentState == State.SelfCheck && SelfCheckManagement.Instance.GetCurrentCheck() == SelfCheckManagement.SelfCheck.ElevationTest)
			{
				foreach (KeyboardKeyChangedEventArgs.KeyEvent keyEvent in e.ChangedKeys)
				{
					if (keyEvent.IsDown && keyEvent.Key == KeyboardKey.Stop)
					{
						MSRInterface.GetInstance.HoldElevation();
					}
				}
			}
		}

		private void NewInstance_ActualElevationGradeChanged(object sender, ElevationValueEventArgs e)
		{
			base.Dispatcher.InvokeAsync(delegate()
			{
				// The live reading is always shown in percent with two decimals, whatever unit was
				// chosen.
				this.tActualElevation.Text = e.NewValue.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2);
			});
		}

		/// <summary>
		/// Returning false leaves back navigation to the caller; abort is the way out of this
		/// screen.
		/// </summary>
		public bool DoGUIBack()
		{
			return false;
		}

		public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
		{
		}

		public void HandleLanguageChanged(object sender, EventArgs e)
		{
		}

		public void KeyboardInput(Key key, bool isDown = true)
		{
		}

		public void Press(Point p)
		{
			if (NewValue.IsVisible)
			{
				NewValue.Press(p);
			}
		}

		public void Release(Point p)
		{
			if (NewValue.IsVisible)
			{
				NewValue.Release(p);
			}
			// The unit can be changed only before the test starts. The chosen button gets a border
			// of 6 and the other one 3.
			if (ElevationTest.Instance.TestState == ElevationTest.TestStateEnum.NotStarted && GuiHelper.IsPointInControl(p, Unit_mm, false))
			{
				Unit_mm.BorderThickness = new Thickness(6.0);
				Unit_percent.BorderThickness = new Thickness(3.0);
				ElevationTest.Instance.ElevationUnit = ElevationTest.ElevationUnitTest.mm;
				tUnitMax.Text = (tUnitMin.Text = "mm");
			}
			if (ElevationTest.Instance.TestState == ElevationTest.TestStateEnum.NotStarted && GuiHelper.IsPointInControl(p, Unit_percent, false))
			{
				Unit_mm.BorderThickness = new Thickness(3.0);
				Unit_percent.BorderThickness = new Thickness(6.0);
				ElevationTest.Instance.ElevationUnit = ElevationTest.ElevationUnitTest.Percent;
				tUnitMax.Text = (tUnitMin.Text = "%");
			}
			// A hit on Start returns early, so one release can never also trigger Abort.
			if (bStart.IsVisible && GuiHelper.IsPointInControl(p, bStart, false))
			{
				// In FinalSummary, Start reports a passed result and keeps the buttons as they
				// are.
				if (ElevationTest.Instance.TestState == ElevationTest.TestStateEnum.FinalSummary)
				{
					ElevationTest.Instance.SetTestResult(true);
					return;
				}
				ElevationTest.Instance.StartTest();
				bStart.Visibility = Visibility.Hidden;
				bAbort.Visibility = Visibility.Visible;
				return;
			}
			else if (bAbort.IsVisible && GuiHelper.IsPointInControl(p, bAbort, false))
			{
				// Stops the motion first, then clears the test state, then goes back to the
				// self-check list.
				MSRInterface.GetInstance.HoldElevation();
				Reset();
				GuiState.TheInstance.CurrentState = State.SelectSelfChecks;
			}
		}

		public void Reset()
		{
			ElevationTest.Instance.Reset();
			// Sets the unit labels back to percent.
			tUnitMax.Text = (tUnitMin.Text = "%");
			bStart.Visibility = Visibility.Visible;
			bAbort.Visibility = Visibility.Hidden;
			NewValue.Visibility = Visibility.Hidden;
			HandleLanguageChanged(this, EventArgs.Empty);
		}
	}
}
