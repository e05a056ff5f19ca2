/*
 * Shows a WPF settings screen for external control interfaces, listing serial (RS232) interfaces,
 * legalized coscom v4 interfaces under LAN/Ethernet, or allowed trusted IPs as ExternalControlLine
 * rows in the SerialSettings panel. The header buttons switch between these lists through SetMode,
 * which builds the rows on a background task and adds them through the dispatcher while a wait
 * overlay is shown. Touch input arrives as points through Press and Release and is hit-tested
 * against the controls; the wait and disclaimer overlays block other input, and the PC6 device
 * picker takes all input when visible. The FTMS tile's look follows heart-rate availability, an
 * FTMS lock option and the FTMS connection count, refreshed from BLED112 and option events. In
 * para-control mode only the PC6 picker is shown, and its Done is passed on as this control's
 * Done.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Popups;
using MCU_VI.Logic;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.HeartRate.BLED112;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MCU_VI.GUI.Screens.Extern
{
  public sealed partial class ExternalProtocolSettings : UserControl, IGuiDialog
  {
    /// <summary>
    /// Selects which set of rows SetMode builds in SerialSettings.
    /// </summary>
    private enum ViewMode
    {
      Serial,       // RS 232
      ParaControl,  // Ethernet
      ExtRemote,
      TCP,
    }

    private ViewMode CurrentMode = ViewMode.Serial;
    /// <summary>
    /// Re-entry guard for SetMode, read and written under lock(this); it is cleared in SetMode's
    /// finally block as soon as the background listing task has been started, not when that task
    /// ends.
    /// </summary>
    bool IsInSetMode;
    /// <summary>
    /// Row that raised the disclaimer; Release calls SetAccordingToDisclaimer on it when OK is
    /// pressed on the disclaimer overlay.
    /// </summary>
    private ExternalControlLine DisclaimerLine;

    /// <summary>
    /// Raised when the screen is left, by the OK button or by the PC6 picker finishing.
    /// </summary>
    public event EventHandler Done;

    public ExternalProtocolSettings()
    {
      InitializeComponent();
      MySelectPC6Device.Done += this.MySelectPC6Device_Done;
      // Both BLED112 events end in the same tile refresh, so the FTMS tile reacts to availability
      // and to connection count changes.
      BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).HeartRateAvailibilityChanged += new EventHandler<Logic.HeartRate.AvailableChangedEventArgs>(FTMSSettings_HeartRateAvailibilityChanged);
      BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).FTMSConnectionCountChanged += new EventHandler(ExternalProtocolSettings_FTMSConnectionCountChanged);

      OptionsManagement.GetInstance.GetOption(
               OptionsManagement.AvailableOptions.Basic_HeartRateFTMSLocked_215, typeof(OptionBool)).ValueChanged += new EventHandler(FTMSSettings_HeartRateAvailibilityChanged);
      // Initial refresh so the FTMS tile has the right look before any event arrives.
      FTMSSettings_HeartRateAvailibilityChanged(this, new EventArgs());

      DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
      HandleLanguageChanged(this, new EventArgs());
	  
	  // Para-control mode shows only the PC6 device picker; Reset makes the same choice again.
	  if (OptionsManagement.GetInstance.IsParaControl())
      {
        MySelectPC6Device.Visibility = System.Windows.Visibility.Visible;
        FullVersion.Visibility = System.Windows.Visibility.Collapsed;
      }
      else
      {
        MySelectPC6Device.Visibility = System.Windows.Visibility.Collapsed;
        FullVersion.Visibility = System.Windows.Visibility.Visible;
      }
    }
        
    private void MySelectPC6Device_Done(object sender, EventArgs e)
    {
      if (Done != null)
      {
        this.Done(this, new EventArgs());
      }
    }

    /// <summary>
    /// A connection count change only alters the tile colour, so the full heart-rate refresh is
    /// reused.
    /// </summary>
    private void ExternalProtocolSettings_FTMSConnectionCountChanged(object sender, EventArgs e)
    {
      this.FTMSSettings_HeartRateAvailibilityChanged(sender, e);
    }

    /// <summary>
    /// Handles an external keys changed.
    /// </summary>
    /// <param name="er">Event arguments.</param>
    public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
    {
    }

    /// <summary>
    /// Reloads the localized texts of the fixed labels; called once from the constructor and on
    /// every language change.
    /// </summary>
    public void HandleLanguageChanged(object sender, EventArgs e)
    {
      SerialText.Text = GuiHelper.GetString("Serial");
      IPAddressHeader.Text = GuiHelper.GetString("IPAddress");
      ExtendedRemoteText.Text = GuiHelper.GetString("MessageMedia");
      ParacontrolText.Text = GuiHelper.GetString("LAN/Ethernet");
      WaitAct.Text = GuiHelper.GetString("PleaseWait");
      tOK.Text = GuiHelper.GetString("OK");

      // Disclaimer
      AbortDisclaimer_OkText.Text = GuiHelper.GetString("Abort");
    }

    /// <summary>
    /// May be raised off the UI thread by BLE or option events, so it re-posts itself to the
    /// dispatcher. Three looks: heart-rate function unavailable gives the locked look with the
    /// version text left as is; available and not locked by the option gives no border plus the
    /// dongle firmware version; locked by the option gives the locked look with the version
    /// cleared.
    /// </summary>
    private void FTMSSettings_HeartRateAvailibilityChanged(object sender, EventArgs e)
    {
      if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
      {
        Dispatcher.InvokeAsync(() => { FTMSSettings_HeartRateAvailibilityChanged(sender, e); }, DispatcherPriority.Normal);
        return;
      }

      if (!BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).IsHeartRateFunctionAvailable)
      {
        FTMS.BorderThickness = new Thickness(2.0);
        FTMS.Background = GuiHelper.BrushLockedElement;
      }
      else if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_HeartRateFTMSLocked_215))
      {
        FTMS.BorderThickness = new Thickness(0.0);
        // Example: a connection count of 2 gives BrushSpeed, a count of 0 gives
        // BrushInactiveElement.
        FTMS.Background = BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster) != null && BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).GetFTMSConnectionCount > 0 ? GuiHelper.BrushSpeed : GuiHelper.BrushInactiveElement;
        FTMSVersion_Text.Text = "V " + BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).DongleFWVersion;
      }
      else
      {
        FTMS.BorderThickness = new Thickness(2.0);
        FTMS.Background = GuiHelper.BrushLockedElement;
        FTMSVersion_Text.Text = "";
      }
    }

    /// <summary>
    /// Touch-down handler: the disclaimer and wait overlays swallow the press, the visible PC6
    /// picker gets it alone, and otherwise it goes to every visible row that contains the point.
    /// </summary>
    public void Press(Point p)
    {
      if (this.gridDisclaimer.IsVisible == true)
        return;

      if (bWaitAct.IsVisible == true)
        return;

      if (MySelectPC6Device.IsVisible == true)
      {
        MySelectPC6Device.Press(p);
        return;
      }

      if (this.SerialSettings.Visibility == System.Windows.Visibility.Visible)
      {
        foreach (object child in SerialSettings.Children)
        {
          ExternalControlLine ecl = child as ExternalControlLine;
          if (ecl.Visibility == Visibility.Visible)
          {
            bool IsIn = GuiHelper.IsPointInControl(p, ecl);
            if (IsIn == true)
            {
              ecl.Press(p);
            }
          }
        }
      }
    }

    /// <summary>
    /// Touch-up handler, where the actions happen. The wait overlay blocks everything; the
    /// disclaimer overlay handles only its own OK and Abort; the visible PC6 picker gets the point
    /// alone. Otherwise the OK button, the rows, the header buttons and the FTMS tile are each
    /// tested in turn for the same point without returning early.
    /// </summary>
    public void Release(Point p)
    {
      if (bWaitAct.IsVisible == true)
        return;

      if (this.gridDisclaimer.IsVisible == true)
      {
        // OK hides the overlay and applies the answer to the row that asked; Abort only hides it,
        // leaving the row unchanged.
        if(GuiHelper.IsPointInControl(p, OKDisclaimer) == true)
        {
          this.gridDisclaimer.Visibility = System.Windows.Visibility.Collapsed;
          this.DisclaimerLine.SetAccordingToDisclaimer();
        }
        if (GuiHelper.IsPointInControl(p, AbortDisclaimer) == true)
        {
          this.gridDisclaimer.Visibility = System.Windows.Visibility.Collapsed;
        }
        return;
      }

      if (MySelectPC6Device.IsVisible == true)
      {
        MySelectPC6Device.Release(p);
        return;
      }

      // The MCU5 search is stopped before Done is raised; the tests below still run for the same
      // point.
      if (GuiHelper.IsPointInControl(p, Ok))
      {
        MSRMCU5.StopSearch();
        if (this.Done != null)
        {
          this.Done(this, new EventArgs());
        }
      }

      if (this.SerialSettings.Visibility == System.Windows.Visibility.Visible)
      {
        foreach (object child in SerialSettings.Children)
        {
          ExternalControlLine ecl = child as ExternalControlLine;
          if (ecl.Visibility == Visibility.Visible)
          {
            bool IsIn = GuiHelper.IsPointInControl(p, ecl);
            if (IsIn == true)
            {
              ecl.Release(p);
              break; // immer nur 1 Button gleichzeitig
            }
          }
        }
      }

      if (GuiHelper.IsPointInControl(p, btSerial))
      {
        SetMode(ViewMode.Serial);
      }
      if (GuiHelper.IsPointInControl(p, btParaControl))
      {
        SetMode(ViewMode.ParaControl);
      }
      if (GuiHelper.IsPointInControl(p, btExtendRemote))
      {
        SetMode(ViewMode.ExtRemote);
      }
      // The tile only navigates when not in the locked look, tested by comparing against the same
      // brush instance that the refresh handler assigns.
      if (GuiHelper.IsPointInControl(p, FTMS) && FTMS.Background != GuiHelper.BrushLockedElement)
      {
        // Navigation is done by switching the global GUI state.
        GuiState.TheInstance.CurrentState = State.FTMSSettings;
      }
    }
  

    /// <summary>
    /// Sets the mode.
    /// </summary>
    /// <param name="newMode">The new mode.</param>
    private void SetMode(ViewMode newMode)
    {
      // Touches controls, so it re-posts itself to the UI thread when called from elsewhere.
      if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
      {
        Dispatcher.InvokeAsync(() => { SetMode(newMode); }, DispatcherPriority.Normal);
        return;
      }

      // A second call while one is in progress is dropped, not queued.
      lock (this)
      {
        if (this.IsInSetMode == true)
          return;

        this.IsInSetMode = true;
      }

      try
      {
        // Shown here and hidden by the background task when listing ends; while it is visible,
        // Press and Release ignore all input.
        this.bWaitAct.Visibility = System.Windows.Visibility.Visible;

        // Old rows get SetNull before the panel is cleared below; the foreach cast needs every
        // child to be an ExternalControlLine.
        foreach (ExternalControlLine ecl in SerialSettings.Children)
        {
          ecl.SetNull();
        }

        // Serial
        if (newMode == ViewMode.Serial)
        {
          this.btSerial.Background = (ImageBrush)(this.Resources["ActiveHeader"]);
          this.btParaControl.Background = (ImageBrush)(this.Resources["InactiveHeader"]);
          this.btExtendRemote.Background = (ImageBrush)(this.Resources["InactiveHeader"]);
          // Cleared before the task starts so rows from the previous list do not mix with the new
          // ones.
          SerialSettings.Children.Clear();
          // Enumeration runs off the UI thread, while each row is created and added inside
          // Dispatcher.Invoke because WPF elements belong to the thread that created them.
          Task.Run(() =>
          {
            try
            {
              ProtocolManagement.Instance.RefreshRS232Interfaces();

              foreach (InterfaceSettings ifs in ProtocolManagement.Instance.GetCurrentRS232InterfaceSettings)
              {
                // The serial list skips legalized coscom v4 interfaces, which the LAN/Ethernet
                // list shows, and the transport currently used by MSRInterface.
                if (ifs.CurrentProtocol is coscomv4_Service_DeviceImplementation && ((coscomv4_Service_DeviceImplementation)ifs.CurrentProtocol).IsLegalized == true)
                  continue;
                if (MSRInterface.GetInstance is MSRInterface && ((MSRInterface)MSRInterface.GetInstance).CurrentTransportID == ifs.Id)
                  continue;

                this.Dispatcher.Invoke(() =>
                {
                  ExternalControlLine ecl = new ExternalControlLine();
                  ecl.ShowDisclaimer += this.Ecl_ShowDisclaimerTrackmaster_T2100;
                  ecl.SetValues(ifs);
                  ecl.HorizontalAlignment = HorizontalAlignment.Left;
                  // Spacing depends on the panel's count at add time: the first row gets top
                  // margin 0, each later one 20.
                  ecl.Margin = new Thickness(10, SerialSettings.Children.Count == 0 ? 0 : 20, 0, 0);
                  SerialSettings.Children.Add(ecl);
                });
              }
            }
            catch (Exception ex)
            {
              // On error the list stays as far as it got and the wait overlay is still hidden
              // below.
              Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error listing rs232 interfaces: " + ex.Message);
            }
            this.Dispatcher.Invoke(() =>
            {
              this.bWaitAct.Visibility = System.Windows.Visibility.Collapsed;
            });
          });
        }

        // ParaControl
        if (newMode == ViewMode.ParaControl)
        {
          this.btSerial.Background = (ImageBrush)(this.Resources["InactiveHeader"]);
          this.btParaControl.Background = (ImageBrush)(this.Resources["ActiveHeader"]);
          this.btExtendRemote.Background = (ImageBrush)(this.Resources["InactiveHeader"]);
          SerialSettings.Children.Clear();
          Task.Run(() =>
          {
            try
            {
            // The RS232 refresh also runs before the para-control settings are read.
            ProtocolManagement.Instance.RefreshRS232Interfaces();
            foreach (InterfaceSettings ifs in ProtocolManagement.Instance.GetCurrentParaControlInterfaceSettings)
            {
              // rs232 und supervisor verstopfen die ParaControl mit Schrott
              if (ifs.CurrentProtocol is coscomv4_Service_DeviceImplementation == false)
                continue;

              if (((coscomv4_Service_DeviceImplementation)ifs.CurrentProtocol).IsLegalized == false)
                continue;

              this.Dispatcher.Invoke(() =>
              {
                ExternalControlLine ecl = new ExternalControlLine();
                ecl.ShowDisclaimer += this.Ecl_ShowDisclaimerTrackmaster_T2100;
                ecl.SetValues(ifs);
                // Rows in this list and in the remote list can delete themselves; Ecl_Deleted
                // takes them out of the panel.
                ecl.Deleted += Ecl_Deleted;
                ecl.HorizontalAlignment = HorizontalAlignment.Left;
                ecl.Margin = new Thickness(10, SerialSettings.Children.Count == 0 ? 0 : 20, 0, 0);
                SerialSettings.Children.Add(ecl);
              });
            }
            }
            catch (Exception ex)
            {
              Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error listing paracontrol interfaces: " + ex.Message);
            }
            this.Dispatcher.Invoke(() =>
            {
              this.bWaitAct.Visibility = System.Windows.Visibility.Collapsed;
            });
          });
        }

        // ExtRemote
        if (newMode == ViewMode.ExtRemote)
        {
          this.btSerial.Background = (ImageBrush)(this.Resources["InactiveHeader"]);
          this.btParaControl.Background = (ImageBrush)(this.Resources["InactiveHeader"]);
          this.btExtendRemote.Background = (ImageBrush)(this.Resources["ActiveHeader"]);
          SerialSettings.Children.Clear();
          Task.Run(() =>
          {
            // Only trusted IPs whose flag is Allowed get a row.
            foreach (ProtocolManagement.ExtendedRemoteServicePermissions perm in ProtocolManagement.Instance.GetCurrentTrustedIps)
            {
              if (perm.FlagValue == ProtocolManagement.ExtendedRemoteServicePermissionsFlagValue.Allowed)
              {
                this.Dispatcher.Invoke(() =>
                {
                  ExternalControlLine ecl = new ExternalControlLine();
                  ecl.ShowDisclaimer += this.Ecl_ShowDisclaimerTrackmaster_T2100;
                  ecl.SetValues(perm);
                  ecl.Deleted += Ecl_Deleted;
                  ecl.HorizontalAlignment = HorizontalAlignment.Left;
                  ecl.Margin = new Thickness(10, SerialSettings.Children.Count == 0 ? 0 : 20, 0, 0);
                  SerialSettings.Children.Add(ecl);
                });
              }
            }
            this.Dispatcher.Invoke(() =>
            {
              this.bWaitAct.Visibility = System.Windows.Visibility.Collapsed;
            });
          });
        }
      }
      catch { }
      finally
      {
        lock (this)
        {
          this.IsInSetMode = false;
        }
      }
    }

    /// <summary>
    /// Handles the ShowDisclaimerTrackmaster_T2100 event of the ecl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="ExternalControlLine.EventArgsDisclaimer"/> instance containing the event data.</param>
    private void Ecl_ShowDisclaimerTrackmaster_T2100(object sender, ExternalControlLine.EventArgsDisclaimer e)
    {
      // Stored so Release can apply the user's answer to this row.
      this.DisclaimerLine = (ExternalControlLine)sender;
      // coscom_v4 gets the V4 disclaimer text; any other protocol gets the T2100 text.
      this.DisclaimerText.Text = e.Protokoll == MCU_VI.Logic.Communication.ProtocolManagement.AvailableExternalProtocols.coscom_v4 ? GuiHelper.GetString("DisclaimerV4") :  GuiHelper.GetString("DisclaimerT2100");
      this.gridDisclaimer.Visibility = System.Windows.Visibility.Visible;
    }

    /// <summary>
    /// Handles the Deleted event of the ecl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void Ecl_Deleted(object sender, EventArgs e)
    {
      // Removal only when still present, so a repeated Deleted event has no effect.
      if (this.SerialSettings.Children.Contains(sender as UIElement))
      {
        this.SerialSettings.Children.Remove(sender as UIElement);
      }
    }

    /// <summary>
    /// Resets this instance.
    /// </summary>
    public void Reset()
    {
      // In para-control mode the picker is shown, reset and left in charge; otherwise the serial
      // list is loaded and the stored IP address option is shown.
      if (OptionsManagement.GetInstance.IsParaControl())
      {
        MySelectPC6Device.Visibility = System.Windows.Visibility.Visible;
        MySelectPC6Device.Reset();
        return;
      }
      else
        MySelectPC6Device.Visibility = System.Windows.Visibility.Collapsed;

      SetMode(ViewMode.Serial);
      // The rows fill in later through the background task, so the IP text appears before the list
      // is complete.
      IPAddress.Text = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_153, typeof(OptionString))).Value;

    }

    /// <summary>
    /// Keyboards the input.
    /// </summary>
    /// <param name="key">The key.</param>
    internal void KeyboardInput(Key key)
    {
    }

    /// <summary>
    /// Key input is ignored on this screen.
    /// </summary>
    void IGuiDialog.KeyboardInput(Key key, bool isDown)
    {
    }

    /// <summary>
    /// Returns false and does nothing else.
    /// </summary>
    public Boolean DoGUIBack()
    {
      return false;
    }
  }
}
