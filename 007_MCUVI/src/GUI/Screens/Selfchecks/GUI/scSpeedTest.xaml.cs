/*
 * A touch-screen dialog that walks the user through a belt speed self-check driven by the
 * SpeedTest singleton. SpeedTest raises TestStateChanged, and the handler rebuilds the visible
 * controls for each state: belt length entry, timed entry, step progress and the final summary.
 * Touch releases on Start, Abort and Set call back into SpeedTest, with numeric input coming from
 * the numpad. The control also follows whichever MSRInterface instance is active to show live
 * speed and to stop the belt on the hardware Stop key.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Selfcheck;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static MCU_VI.Logic.Service.Selfcheck.SelfCheckManagement;

namespace MCU_VI.GUI.Screens.SelfChecks.GUI
{
  /// <summary>
  /// Interaction logic for scSpeedTest.xaml
  /// </summary>
  public partial class scSpeedTest : UserControl, IGuiDialog
  {
    /// <summary>
    /// Grey brush for a computed speed that falls inside the good range; Reset restores it.
    /// </summary>
    private Brush Good = new SolidColorBrush(Color.FromRgb(135, 136, 138));

    #region Ctors

    public scSpeedTest()
    {
      InitializeComponent();

      // Events

      SpeedTest.Instance.TestStateChanged += Instance_TestStateChanged;
      MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
      // Calling the handler by hand with a null old instance attaches to the instance that is
      // already active, because the event only reports later changes.
      MSRInterface_ActiveInstanceChanged(null, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
      MyNumPad.NewInputKey += MyNumPad_NewInputKey;
      MyUserInput.CurrentValueChanged += MyUserInput_CurrentValueChanged;

      // Event for language change
      DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;  // Eventhandler for language

      // Fills the localized texts once at construction.
      HandleLanguageChanged(this, EventArgs.Empty);
    }

    private void MyUserInput_CurrentValueChanged(object sender, EventArgs e)
    {
      // The equivalent speed is shown only while a time is being entered, not while the belt
      // length is entered.
      if (SpeedTest.Instance.TestState == SpeedTest.TestStateEnum.WaitingForInputSpeed)
      {
        if (MyUserInput.CurrentValue.HasValue)
        {
          double speed;

          speed = GetSpeedEquivalent_kmh();
          tSpeedEquivalent.Text = "(" + speed.ToString("N2") + " km/h)";
          // Both bounds are exclusive, so a speed exactly equal to CurrentMinGood or
          // CurrentMaxGood shows red.
          if ((SpeedTest.Instance.CurrentMinGood < speed) && (speed < SpeedTest.Instance.CurrentMaxGood))
          {
            tSpeedEquivalent.Foreground = Good;
          }
          else
          {
            tSpeedEquivalent.Foreground = Brushes.Red;
          }
        }
      }
    }

    private double GetSpeedEquivalent_kmh()
    {
      // BeltLength_mm / 100 is ten belt lengths in metres; dividing by the entered seconds gives
      // m/s, and 3.6 converts that to km/h. For example, 5000 mm and 18 s give 50 m / 18 s = 2.78
      // m/s, which is 10 km/h. The caller must ensure CurrentValue has a value, and an entry of 0
      // gives infinity.
      return (SpeedTest.Instance.BeltLength_mm / 100.0) / MyUserInput.CurrentValue.Value * 3.6;
    }

    private void MyNumPad_NewInputKey(object sender, NumPad.EventArgsKey e)
    {
      MyUserInput.NewInputKey(e.Key);
    }

    private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
    {
      // Handlers are removed from the old instance first so that switching instances never leaves
      // two subscriptions firing.
      if (e.OldInstance != null)
      {
        e.OldInstance.ActualSpeedChanged -= NewInstance_ActualSpeedChanged;
        e.OldInstance.KeyChanged -= NewInstance_KeyChanged;
      }

      if (e.NewInstance != null)
      {
        e.NewInstance.ActualSpeedChanged += NewInstance_ActualSpeedChanged;
        e.NewInstance.KeyChanged += NewInstance_KeyChanged;
      }
    }

    private void NewInstance_KeyChanged(object sender, KeyboardKeyChangedEventArgs e)
    {
      // Reacts only while the GUI is in the speed-test self-check; other states ignore hardware
      // keys here.
      if (GuiState.TheInstance.CurrentState == State.SelfCheck && SelfCheckManagement.Instance.GetCurrentCheck() == SelfCheckManagement.SelfCheck.SpeedTest)
      {
        foreach (KeyboardKeyChangedEventArgs.KeyEvent item in e.ChangedKeys)
        {
          // in this screen only do Stop
          if (item.Key == KeyboardKey.Stop && item.IsDown)
          {
            // Fires on key down only; every press of Stop in a batch issues its own StopBelt.
            MSRInterface.GetInstance.StopBelt(null);
          }
        } // foreach
      }
    }

    private void NewInstance_ActualSpeedChanged(object sender, SpeedValueEventArgs e)
    {
      // Speed events may arrive off the UI thread, so the text update is queued on the dispatcher.
      this.Dispatcher.InvokeAsync(() =>
          {
            tActualSpeed.Text = e.NewValue.GetValueString(SpeedValue.UnitType.kmh, 1);
          }, System.Windows.Threading.DispatcherPriority.Normal);
    }

    #endregion Ctors

    #region Events

    /// <summary>
    /// Gets status info from SpeedTest
    /// </summary>
    private void Instance_TestStateChanged(object sender, EventArgs e)
    {
      int noOfSteps;
      int step;
      // When called from another thread, the handler re-queues itself on the UI thread and
      // returns, so the code below always runs on the dispatcher thread.
      if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
      {
        this.Dispatcher.InvokeAsync(() =>
        {
          Instance_TestStateChanged(sender, e);
        }, System.Windows.Threading.DispatcherPriority.Normal);
        return;
      }

      // The numpad and the equivalent text are cleared on every state change; only the input
      // states show them again.
      MyNumPad.Visibility = Visibility.Collapsed;
      tSpeedEquivalent.Text = "";
      switch (SpeedTest.Instance.TestState)
      {
        case SpeedTest.TestStateEnum.NotStarted:
          Info.Text = GuiHelper.GetString("TestSpeedNotStarted");
          stEnterSpeed.Visibility = Visibility.Visible;
          break;
        case SpeedTest.TestStateEnum.SetSpeed:
          // The label is built as "step/noOfSteps: speed km/h".
          SpeedTest.Instance.GetNoOfSteps(out noOfSteps, out step);
          Info.Text = GuiHelper.GetString("TestSpeedSetSpeed") + " (" + GuiHelper.GetString("StepOnly") + " " + step.ToString() +
                                                                                                   "/" + noOfSteps.ToString() +
                                                                                                   ": " + SpeedTest.Instance.CurrentSpeedValue.GetValueString(SpeedValue.UnitType.kmh, 2) +
                                                                                                   " km/h)";
          stEnterSpeed.Visibility = Visibility.Collapsed;
          break;
        case SpeedTest.TestStateEnum.WaitingForInputSpeed:
          Info.Text = GuiHelper.GetString("TestSpeedWaitForInput");
          MyNumPad.Visibility = Visibility.Visible;
          stEnterSpeed.Visibility = Visibility.Visible;
          EnterHeader.Text = GuiHelper.GetString("TimeBelt10");
          // The time entry allows 0 to 100 seconds; DecimalDigits is not set here, so it keeps
          // whatever was set last.
          MyUserInput.ResetInput();
          MyUserInput.MinValue = 0;
          MyUserInput.MaxValue = 100;
          MyUserInput.UnitString = "s";
          break;
        case SpeedTest.TestStateEnum.WaitingForInputBelt:
          Info.Text = GuiHelper.GetString("TestSpeedWaitForInput");
          MyNumPad.Visibility = Visibility.Visible;
          MyUserInput.ResetInput();
          // The belt length entry allows one decimal place up to 999999 mm.
          MyUserInput.DecimalDigits = 1;
          MyUserInput.MinValue = 0;
          MyUserInput.MaxValue = 999999;
          MyUserInput.UnitString = " mm";
          stEnterSpeed.Visibility = Visibility.Visible;
          EnterHeader.Text = GuiHelper.GetString("BeltLength");
          break;
        // FinalSummary and completed give the same screen, but Release treats Start differently
        // only in FinalSummary.
        case SpeedTest.TestStateEnum.FinalSummary:
          Info.Text = GuiHelper.GetString("TestDone");
          bStart.Visibility = Visibility.Visible;
          bAbort.Visibility = Visibility.Collapsed;
          StartText.Text = GuiHelper.GetString("Done");
          break;
        case SpeedTest.TestStateEnum.completed:
          Info.Text = GuiHelper.GetString("TestDone");
          bStart.Visibility = Visibility.Visible;
          bAbort.Visibility = Visibility.Collapsed;
          StartText.Text = GuiHelper.GetString("Done");
          break;
      } // switch
    }

    #endregion Events

    #region Auxiliary functions

    #endregion Auxiliary functions

    #region GuiDialog

    public bool DoGUIBack()
    {
      return false;
    }

    public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
    {
    }

    /// <summary>
    /// Handle GUI language change
    /// </summary>
    /// <param name="sender">The object sending this event.</param>
    /// <param name="e">Event arguments.</param>
    public void HandleLanguageChanged(object sender, EventArgs e)
    {
      tActualSpeedHeader.Text = GuiHelper.GetString("ActualSpeed");
      Header.Text = GuiHelper.GetString("SpeedTestHeader");
      SetText.Text = GuiHelper.GetString("OK");
      StoppText.Text = GuiHelper.GetString("Abort");
    }

    public void KeyboardInput(Key key, bool isDown = true)
    {
      // Every key is forwarded as a character whatever isDown is, so callers decide which events
      // to pass.
      MyUserInput.NewInputKey(GuiHelper.GetInputChar(key, true));
    }

    public void Press(Point p)
    {
      // The numpad is hit-tested first and consumes the touch, matching Release.
      if (MyNumPad.IsVisible && GuiHelper.IsPointInControl(p, MyNumPad, false))
      {
        MyNumPad.Press(p);
        return;
      }
    }

    public void Release(Point p)
    {
      if (MyNumPad.IsVisible && GuiHelper.IsPointInControl(p, MyNumPad, false))
      {
        MyNumPad.Release(p);
        return;
      }

      // In FinalSummary, Start acts as Done and records a passing result; otherwise it swaps to
      // Abort and begins the test.
      if (bStart.IsVisible && GuiHelper.IsPointInControl(p, bStart, false))
      {
        if (SpeedTest.Instance.TestState == SpeedTest.TestStateEnum.FinalSummary)
        {
          SpeedTest.Instance.SetTestResult(true);
        }
        else
        {
          bAbort.Visibility = Visibility.Visible;
          bStart.Visibility = Visibility.Collapsed;
          SpeedTest.Instance.StartTest();
        }
        return;
      }
      else if (bAbort.IsVisible && GuiHelper.IsPointInControl(p, bAbort, false))
      {
        // stop everything and go back
        SpeedTest.Instance.Abort();
        // The belt is stopped with an acceleration level of 3 converted to an exact value, after
        // which the GUI returns to the self-check list.
        MSRInterface.GetInstance.StopBelt((float)AccelerationValue.GetValue(3, AccelerationValue.AccelerationUnitEnum.Level, AccelerationValue.AccelerationUnitEnum.Exact));
        GuiState.TheInstance.CurrentState = State.SelectSelfChecks;
        return;
      }
      else if (stEnterSpeed.IsVisible && GuiHelper.IsPointInControl(p, bSet, false))
      {
        if (SpeedTest.Instance.TestState == SpeedTest.TestStateEnum.WaitingForInputBelt)
        {
          if (!MyUserInput.CurrentValue.HasValue)
          {
            // Shows a popup instead of advancing when no belt length has been entered.
            GuiHelper.SetPopup(GuiHelper.GetString("EnterBeltLength"), 3);
          }
          else
          {
            // The cast truncates the fraction, so 2500.7 mm is stored as 2500.
            SpeedTest.Instance.BeltLength_mm = (int)MyUserInput.CurrentValue; // mm
            // Passing null advances from belt entry to the first speed step without a measured
            // speed.
            SpeedTest.Instance.SetNextSpeed(null);

          }
        }
        else
        {
          // In the time entry state an empty input is ignored silently; otherwise the derived km/h
          // value is sent as the measurement.
          if (MyUserInput.CurrentValue.HasValue)
          {
            SpeedTest.Instance.SetNextSpeed(new SpeedValue(GetSpeedEquivalent_kmh(), SpeedValue.UnitType.kmh));
          }
        }

      }
    }

    /// <summary>
    /// Reset the GUI value in case GUI is pushed
    /// </summary>
    public void Reset()
    {
      // Puts both the test and the screen back to the not-started layout, with only Start visible.
      tSpeedEquivalent.Text = "";
      SpeedTest.Instance.Reset();
      bStart.Visibility = Visibility.Visible;
      bAbort.Visibility = Visibility.Collapsed;
      stEnterSpeed.Visibility = Visibility.Collapsed;
      tSpeedEquivalent.Foreground = Good;

    }
    #endregion GuiDialog
  }
}
