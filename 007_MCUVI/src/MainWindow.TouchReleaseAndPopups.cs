/*
 * Routes each touch or mouse release on the main window to the one overlay, popup or state view
 * that should handle it, and keeps the stack of open popups. Release first divides the raw point
 * by a width-based scale factor, then tries a fixed chain of checks and returns at the first one
 * that matches. AddPopup and RemovePopup keep MyPopups and Popups.Children in step, and the last
 * entry of MyPopups is treated as the topmost popup by Release's checks. The pointer handlers let
 * only one touch id through at a time. SetShortPopup and SetExtendedRemotePopup move their work
 * onto the window's dispatcher thread when called from another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using MCU_VI.GUI.Common;
using MCU_VI.Logic.Service;

using MCU_VI.Logic.Control;
using MCU_VI.GUI;
using XDOP;

using MCU_VI.Logic.Control.MSR;

using System.Xml.Serialization;


using System.Windows.Input;

namespace MCU_VI
{
    public partial class MainWindow : Window
    {
        #region Pressed/Released/Moved

        /// <summary>
        /// Converts a release at window coordinates into the 1280-wide layout space and hands it to
        /// exactly one receiver, so the order of the checks below is the priority order. For
        /// example, if MyViewBox is 1920 wide the factor is 1.5, and a release at (960, 540)
        /// becomes (640, 360). The y value is divided by the same width-based factor. Every branch
        /// that handles the point returns at once, so later receivers never see it.
        /// </summary>
        public void Release(double x, double y)
        {
            // Cleared before any early return, so a press is always ended by a release, even when
            // an overlay swallows the release.
            isPressed = false;
            double widthScaleFactor = this.MyViewBox.ActualWidth / 1280.0;

            // The factor is stored globally before the overlays below are called, so that
            // GuiHelper code they run sees the factor for this release.
            GuiHelper.ScaleFactor = widthScaleFactor;

            x /= widthScaleFactor;
            y /= widthScaleFactor;
            Point releasePoint = new Point(x, y);

            // The OverAndOut screen and the splash screen take every release while they are shown,
            // ahead of hover handling, displays and popups.
            if (this.UltimateMainGrid.Children.Contains(this.MyOverAndOut))
            {
                GuiHelper.ScaleFactor = widthScaleFactor;
                this.MyOverAndOut.Release(releasePoint);
                return;
            }
            if (this.MySplash.IsVisible)
            {
                this.MySplash.Release(releasePoint);
                return;
            }

            // The hover element is hidden under HoverElementLock, so this write does not
            // interleave with other code that holds the same lock.
            lock (GuiHelper.HoverElementLock)
            {
                GuiHelper.HoverElement.Visibility = Visibility.Collapsed;
            }

            GUI.GuiState.TheInstance.SetLastInteraction(false);

            // Displays get the release before the standby check, so they still receive it while
            // the standby popup is visible.
            this.ReleaseDisplays(releasePoint);

            // While the standby popup is visible, nothing after the displays receives the release.
            if (this.MyStandbyPopup.Visibility == Visibility.Visible)
            {
                return;
            }

            // While the screen saver is visible, a release can only dismiss it and never reaches
            // any popup or view. It is dismissed if the MSRMini brightness is nonzero and
            // parameter control or the debug build is active. Otherwise both brightness values
            // must be nonzero. If either one is 0 in that second case, the tap is swallowed and
            // the screen saver stays up.
            if (this.MyScreenSaver.Visibility == Visibility.Visible)
            {
                if (MSRMini.GetInstance.DisplayBrightness != 0)
                {
                    if (OptionsManagement.GetInstance.IsParaControl(false) || OptionsManagement.GetInstance.IsDebugVersion)
                    {
                        SetScreenSaverVisible(false, false);
                        this.MyScreenSaver.DisableScreensaver();
                        return;
                    }
                }

                if ((MSRInterface.GetInstance.DisplayBrightness != 0) && (MSRMini.GetInstance.DisplayBrightness != 0))
                {
                    SetScreenSaverVisible(false, false);
                    this.MyScreenSaver.DisableScreensaver();
                }
            }
            else
            {
                // A self check that needs the full screen takes the release whether or not the
                // point is inside it, ahead of the camera check and all popups.
                if (GUI.GuiState.TheInstance.CurrentState == State.SelfCheck)
                {
                    if (this.MySelfCheck.FullScreenNeeded)
                    {
                        this.MySelfCheck.Release(releasePoint);
                        return;
                    }
                }

                if (this.MyRibbon.CheckCameraClick(releasePoint))
                {
                    return;
                }

                // Popup checks compare against MyPopups.LastOrDefault(), so only the most recently
                // added popup can take the release. Checks like this one have no bounds test, so a
                // tap anywhere on screen goes to the top popup. Checks that also call
                // IsPointInControl let taps outside the popup fall through to later receivers.
                if ((Popups.Visibility == Visibility.Visible) &&
                    (this.MyEnterLockPinCode != null) &&
                    (MyPopups.LastOrDefault() == this.MyEnterLockPinCode))
                {
                    this.MyEnterLockPinCode.Release(releasePoint);
                    return;
                }

                if ((Popups.Visibility == Visibility.Visible) &&
                    (this.MyLockScreen != null) &&
                    (MyPopups.LastOrDefault() == this.MyLockScreen))
                {
                    this.MyLockScreen.Release(releasePoint);
                    return;
                }
                // The info popup handles only its three buttons. A tap elsewhere falls through to
                // the checks below. Each button clears ShortPopupIsUpdateAndShouldBeVisible and
                // hides the popup.
                if (InfoPopup.IsVisible)
                {
                    if (InfoPopupNo.IsVisible && GuiHelper.IsPointInControl(releasePoint, this.InfoPopupNo))
                    {
                        ShortPopupIsUpdateAndShouldBeVisible = false;
                        InfoPopup.Visibility = Visibility.Collapsed;
                        return;
                    }
                    // Yes is only shown for update messages (see SetShortPopup). It switches the
                    // GUI into the software update state and puts the update view into its online
                    // update mode before the popup closes.
                    if (InfoPopupYes.IsVisible && GuiHelper.IsPointInControl(releasePoint, this.InfoPopupYes))
                    {
                        ShortPopupIsUpdateAndShouldBeVisible = false;

                        GuiState.TheInstance.CurrentState = State.SoftwareUpdate;
                        MySoftwareUpdateView.SetPC6OnlineUpdateMode();
                        InfoPopup.Visibility = Visibility.Collapsed;
                        return;
                    }
                    if (InfoPopupOK.IsVisible && GuiHelper.IsPointInControl(releasePoint, this.InfoPopupOK))
                    {
                        ShortPopupIsUpdateAndShouldBeVisible = false;
                        InfoPopup.Visibility = Visibility.Collapsed;
                        return;
                    }
                }

                // This routes when NewExtProfile's Visibility equals the window's own Visibility
                // value and the point lies inside the control.
                if (this.NewExtProfile.Visibility == Visibility && GuiHelper.IsPointInControl(releasePoint, this.NewExtProfile))
                {
                    this.NewExtProfile.Release(releasePoint);
                    return;
                }

                // The ID entry popup must be on top and must contain the point. A tap outside it
                // continues down the chain.
                if ((Popups.Visibility == Visibility.Visible) &&
                    (MyPopups.LastOrDefault() == MyEnterID) &&
                    GuiHelper.IsPointInControl(releasePoint, this.MyEnterID))
                {
                    this.MyEnterID.Release(releasePoint);
                    return;
                }

                if ((Popups.Visibility == Visibility.Visible) &&
                    (MyPositionControlSettings != null) &&
                    (MyPopups.LastOrDefault() == MyPositionControlSettings) &&
                    GuiHelper.IsPointInControl(releasePoint, this.MyPositionControlSettings))
                {
                    this.MyPositionControlSettings.Release(releasePoint);
                    return;
                }

                if (this.NewExtRequestPermission.Visibility == Visibility && GuiHelper.IsPointInControl(releasePoint, this.NewExtRequestPermission))
                {
                    this.NewExtRequestPermission.Release(releasePoint);
                    return;
                }

                if ((this.MyExtRemotePopup.Visibility == Visibility) &&
                    GuiHelper.IsPointInControl(releasePoint, this.MyExtRemotePopup))
                {
                    this.MyExtRemotePopup.Release(releasePoint);
                    return;
                }

                // The status bar is checked before the service interval, perturbation and
                // software-update-gated popups below. A tap inside it goes to the status bar even
                // when one of those popups is on top.
                if (this.MyStatusBar.IsVisible && GuiHelper.IsPointInControl(releasePoint, this.MyStatusBar))
                {
                    this.MyStatusBar.Release(releasePoint);
                    return;
                }

                if ((Popups.Visibility == Visibility.Visible) &&
                    (this.EnterPasswordServiceInterval != null) &&
                    (MyPopups.LastOrDefault() == this.EnterPasswordServiceInterval))
                {
                    this.EnterPasswordServiceInterval.Release(releasePoint);
                    return;
                }

                if ((Popups.Visibility == Visibility.Visible) &&
                    (this.MyAllowPerturbation != null) &&
                    (MyPopups.LastOrDefault() == this.MyAllowPerturbation))
                {
                    this.MyAllowPerturbation.Release(releasePoint);
                    return;
                }

                // The whole block is skipped only when the state is SoftwareUpdate and the update
                // view is waiting for a restart. In that case the release goes straight to the
                // state switch, and only the update view can receive it.
                if ((GUI.GuiState.TheInstance.CurrentState != State.SoftwareUpdate) || (!MySoftwareUpdateView.WaitingForRestart))
                {
                    if ((Popups.Visibility == Visibility.Visible) &&
                        (this.MyPerturbationWarning != null) &&
                  (MyPopups.LastOrDefault() == this.MyPerturbationWarning))
                    {
                        this.MyPerturbationWarning.Release(releasePoint);
                        return;
                    }

                    // A tap inside the ribbon always ends routing here. During an active software
                    // update it is swallowed rather than passed to the ribbon.
                    if (GuiHelper.IsPointInControl(releasePoint, this.MyRibbon))
                    {
                        if ((GUI.GuiState.TheInstance.CurrentState != State.SoftwareUpdate) || (!MySoftwareUpdateView.IsCurrentlyUpdating))
                        {
                            this.MyRibbon.Release(releasePoint);
                        }
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (this.MyInstalledUpgrades != null) &&
                        (MyPopups.LastOrDefault() == this.MyInstalledUpgrades))
                    {
                        this.MyInstalledUpgrades.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (this.MyErrorHistoryPopup != null) &&
                (MyPopups.LastOrDefault() == this.MyErrorHistoryPopup))
                    {
                        this.MyErrorHistoryPopup.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (this.MyAllTimeWorkoutLogs != null) &&
                        (MyPopups.LastOrDefault() == this.MyAllTimeWorkoutLogs))
                    {
                        this.MyAllTimeWorkoutLogs.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (this.MyStartBurnIn != null) &&
                        (MyPopups.LastOrDefault() == this.MyStartBurnIn))
                    {
                        this.MyStartBurnIn.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyHelp))
                    {
                        this.MyHelp.Release(releasePoint);
                        return;
                    }

                    if ((MyPC6Standby != null) &&
                        (Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyPC6Standby))
                    {
                        this.MyPC6Standby.Release(releasePoint);
                        return;
                    }

                    // The parameter display checks are placed between the popup checks. A tap
                    // inside the heart rate or speed display while the parameter ribbon is visible
                    // goes to that display, even if the emergency stop or a later popup is on top.
                    if ((ParameterRibbon.Visibility == Visibility.Visible) && GuiHelper.IsPointInControl(releasePoint, this.ParameterDisplayHeartRate))
                    {
                        this.ParameterDisplayHeartRate.Release(releasePoint);
                        return;
                    }

                    if ((ParameterRibbon.Visibility == Visibility.Visible) && GuiHelper.IsPointInControl(releasePoint, this.ParameterDisplaySpeed))
                    {
                        this.ParameterDisplaySpeed.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyEmergencyStop))
                    {
                        this.MyEmergencyStop.Release(releasePoint);
                        return;
                    }

                    // The elevation display is checked after the emergency stop popup, so an
                    // emergency stop popup on top takes a tap in this area first.
                    if ((ParameterRibbon.Visibility == Visibility.Visible) && GuiHelper.IsPointInControl(releasePoint, this.ParameterDisplayElevation))
                    {
                        this.ParameterDisplayElevation.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyAllowExternalControl))
                    {
                        this.MyAllowExternalControl.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MySelectHeartRateSource))
                    {
                        this.MySelectHeartRateSource.Release(releasePoint);
                        return;
                    }

                    // This check uses the visual order of Popups.Children rather than MyPopups.
                    // Re-adding a popup moves it to the end of both Children and MyPopups.
                    if ((Popups.Visibility == Visibility.Visible) &&
                        (GuiHelper.LastOrDefault(Popups.Children) == this.MyEnterHeartRate) &&
                        GuiHelper.IsPointInControl(releasePoint, this.MyEnterHeartRate))
                    {
                        this.MyEnterHeartRate.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyConvertProfile))
                    {
                        // The summary view's last interaction is also reset when the convert
                        // profile popup handles the tap.
                        this.MyConvertProfile.Release(releasePoint);
                        this.MySummary.SetLastInteraction(false);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyErrorScreen))
                    {
                        this.MyErrorScreen.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyServiceScreen))
                    {
                        this.MyServiceScreen.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyCountdownStartProfile))
                    {
                        this.MyCountdownStartProfile.Release(releasePoint);
                        return;
                    }

                    if ((MyChangeRunningDirection != null) && 
                        (Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyChangeRunningDirection))
                    {
                        this.MyChangeRunningDirection.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyEnterWeight))
                    {
                        this.MyEnterWeight.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyInputNewSpeed))
                    {
                        this.MyInputNewSpeed.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyInputNewElevation))
                    {
                        this.MyInputNewElevation.Release(releasePoint);
                        return;
                    }

                    if ((Popups.Visibility == Visibility.Visible) &&
                        (MyPopups.LastOrDefault() == this.MyInputNewElevationRAW))
                    {
                        this.MyInputNewElevationRAW.Release(releasePoint);
                        return;
                    }
                }

                // If no overlay or popup took the release, it goes to the view of the current GUI
                // state, and only when the point lies inside that view. States not listed here, or
                // a point outside the view, drop the release.
                switch (GuiState.TheInstance.CurrentState)
                {
                    case State.FTMSSettings:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyFTMS))
                        {
                            this.MyFTMS.Release(releasePoint);
                        }
                        break;

                    case State.CardioSelection:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MySelectCardio))
                        {
                            this.MySelectCardio.Release(releasePoint);
                        }
                        break;


                    case State.QuickSettings:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MySettings))
                        {
                            this.MySettings.Release(releasePoint);
                        }
                        break;

                    case State.ProfileSelection:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MySelectProfile))
                        {
                            this.MySelectProfile.Release(releasePoint);
                        }
                        break;

                    case State.WIFISettings:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyWifiSettings))
                        {
                            this.MyWifiSettings.Release(releasePoint);
                        }
                        break;

                    case State.ExternalProtocolSettings:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyExternalProtocolSettings))
                        {
                            this.MyExternalProtocolSettings.Release(releasePoint);
                        }
                        break;

                    case State.ShutdownPopup:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyShutdownPopup))
                        {
                            this.MyShutdownPopup.Release(releasePoint);
                        }
                        break;

                    case State.Personalisation:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyPersonalisation))
                        {
                            this.MyPersonalisation.Release(releasePoint);
                        }
                        break;

                    case State.Summary:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MySummary))
                        {
                            this.MySummary.Release(releasePoint);
                        }
                        break;
                    case State.SelectSelfChecks:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MySelectSelfCheck))
                        {
                            this.MySelectSelfCheck.Release(releasePoint);
                        }
                        break;
                    case State.SelfCheck:

                        if (GuiHelper.IsPointInControl(releasePoint, this.MySelfCheck))
                        {
                            this.MySelfCheck.Release(releasePoint);
                        }
                        break;

                    case State.SoftwareUpdate:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MySoftwareUpdateView))
                        {
                            this.MySoftwareUpdateView.Release(releasePoint);
                        }
                        break;

                    case State.HydraulicOptions:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyHydraulicOptions))
                        {
                            this.MyHydraulicOptions.Release(releasePoint);
                        }
                        break;

                    case State.MCU5Options:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyMCU5OptionsSettings))
                        {
                            this.MyMCU5OptionsSettings.Release(releasePoint);
                        }
                        break;

                    case State.Options:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyOptionsSettings))
                        {
                            this.MyOptionsSettings.Release(releasePoint);
                        }
                        break;

                    // In the service view state, both the service view and the settings view are
                    // tested independently. A point inside both is delivered to each of them.
                    case State.ServiceView:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyServiceView))
                        {
                            this.MyServiceView.Release(releasePoint);
                        }
                        if (GuiHelper.IsPointInControl(releasePoint, this.MySettingsView))
                        {
                            this.MySettingsView.Release(releasePoint);
                        }
                        break;

                    // Both safety message states share the same safety notes view.
                    case State.SafetyMessages:
                    case State.InitialSafetyMessages:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MySafetyNotes))
                        {
                            this.MySafetyNotes.Release(releasePoint);
                        }
                        break;

                    case State.MainMenu:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyMainMenu))
                        {
                            this.MyMainMenu.Release(releasePoint);
                        }
                        break;

                    case State.Run:
                        if (GuiHelper.IsPointInControl(releasePoint, this.MyRun))
                        {
                            this.MyRun.Release(releasePoint);
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        #endregion Pressed/Released/Moved
        #region TouchEvents/Handler

        #region Events

        /// <summary>
        /// Tracks a single active touch, with -1 meaning none. While one finger is down, presses
        /// from any other touch id are marked handled and dropped.
        /// </summary>
        private void Page_PointerPressed(object sender, TouchEventArgs e)
        {
            if (LastPointerId != -1)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Ignoring touch because if id");
                e.Handled = true;
                return;
            }

            LastPointerId = e.TouchDevice.Id;
        }

        /// <summary>
        /// Only the release of the tracked touch frees the slot. Releases from ignored touches
        /// leave the tracked id in place.
        /// </summary>
        private void Page_PointerReleased(object sender, TouchEventArgs e)
        {
            if (LastPointerId == e.TouchDevice.Id)
            {
                LastPointerId = -1;
            }
        }

        #endregion Events
        #endregion TouchEvents/Handler
        #region Popups
        /// <summary>
        /// Raised when MyPopups goes from empty to holding one popup, or back to empty. It
        /// is not raised for every add or remove.
        /// </summary>
        public static event EventHandler PopupCountChanged;
        /// <summary>
        /// Counts the popups tracked in MyPopups. Because this method is static, MyPopups is shared
        /// by every MainWindow instance.
        /// </summary>
        public static int PopupCount()
        {
            return MyPopups.Count;
        }
        /// <summary>
        /// Pushes a popup onto the stack, makes it the topmost child of Popups, and records its
        /// kind in GuiState.ActivePopup. The Popups layer is only made visible here while in
        /// QuickSettings. In other states its visibility is left as it was.
        /// </summary>
        public void AddPopup(UserControl uControl)
        {
            #region Set visibilities and hittestvisible
            if (GUI.GuiState.TheInstance.CurrentState == State.QuickSettings)
            {
                Popups.Visibility = Visibility.Visible;
            }

            // Hit testing on the Popups layer is off by default, and the checks below turn it on
            // only for the listed popups. For the others, WPF mouse and touch hit testing passes
            // through the layer, while Release still routes to them by coordinates.
            Popups.IsHitTestVisible = false;

            // The last matching check decides the kind. MyStartBurnIn, and any control not matched
            // below, leave it as Popup.None.
            Popup currentPopup = Popup.None;
            if (uControl == MyHelp)
            {
                currentPopup = Popup.Help;
            }
            if ((MyChangeRunningDirection != null) && (uControl == MyChangeRunningDirection))
            {
                currentPopup = Popup.ChangeRunningDirection;
            }
            if (uControl == MyAllowExternalControl)
            {
                currentPopup = Popup.AllowExternalControl;
            }
            if (uControl == MyServiceScreen)
            {
                Popups.IsHitTestVisible = true;
                currentPopup = Popup.Service;
            }

            if (uControl == MyErrorScreen)
            {
                Popups.IsHitTestVisible = true;
                currentPopup = Popup.ErrorScreen;
            }

            if (uControl == MyInstalledUpgrades)
            {
                Popups.IsHitTestVisible = true;
                this.MyInstalledUpgrades.Reset();
                currentPopup = Popup.InstalledUpgrades;
            }

            if (uControl == this.MyPositionControlSettings)
            {
                Popups.IsHitTestVisible = true;
                currentPopup = Popup.PositionControlSettings;
            }

            if (uControl == MyErrorHistoryPopup)
            {
                Popups.IsHitTestVisible = true;
                currentPopup = Popup.ErrorHistoy;
            }

            if (MyAllTimeWorkoutLogs == uControl)
            {
                Popups.IsHitTestVisible = true;
                currentPopup = Popup.AllTimeWorkoutLogs;
            }

            if (uControl == MyInputNewElevationRAW)
            {
                currentPopup = Popup.NewElevationRAW;
            }

            if (uControl == MyCountdownStartProfile)
            {
                currentPopup = Popup.StartCountdown;
            }

            if (uControl == MyConvertProfile)
            {
                Popups.IsHitTestVisible = true;
                currentPopup = Popup.ConvertProfile;
            }

            if (uControl == MyEnterWeight)
            {
                currentPopup = Popup.EnterWeight;
            }

            if (uControl == MyInputNewSpeed)
            {
                currentPopup = Popup.EnterNewSpeed;
            }

            if (uControl == MyEnterHeartRate)
            {
                currentPopup = Popup.EnterHeartRate;
            }

            if (uControl == MyInputNewElevation)
            {
                currentPopup = Popup.NewElevation;
            }

            if (uControl == MySelectHeartRateSource)
            {
                currentPopup = Popup.SelectHRSource;
                Popups.IsHitTestVisible = true;
            }

            if (uControl == MyStartBurnIn)
            {
                Popups.IsHitTestVisible = true;
                // The burn-in popup also makes itself hit-testable. It is the only case here that
                // sets this on the control as well as on the layer.
                MyStartBurnIn.IsHitTestVisible = true;
            }
            if (uControl == MyEmergencyStop)
            {
                currentPopup = Popup.EmergencyStop;
            }

            #endregion
            // A popup that is already tracked is removed from Children and appended again, so it
            // is drawn on top. It is also moved to the end of MyPopups, without a duplicate.
            if (MyPopups.Contains(uControl))
            {
                Popups.Children.Remove(uControl);
                MyPopups.Remove(uControl);
                MyPopups.Add(uControl);
            }
            else
            {
                MyPopups.Add(uControl);
            }
            Popups.Children.Add(uControl);
            // The run view stops taking hit tests while any popup is open. RemovePopup turns it
            // back on only when the stack empties in the Run state.
            MyRun.IsHitTestVisible = false;

            GuiState.TheInstance.ActivePopup = currentPopup;

            // The event fires only when this add makes the count exactly 1. Re-adding a popup that
            // is already tracked keeps the count unchanged, so it fires only if that popup was the
            // single entry.
            if (MyPopups.Count == 1)
            {
                PopupCountChanged?.Invoke(this, EventArgs.Empty);
            }
           
        }

        /// <summary>
        /// Removes a popup from both the stack and the visual children. Each call may pass a
        /// control that is not tracked. In that case MyPopups and ActivePopup are left unchanged.
        /// </summary>
        public void RemovePopup(UserControl uControl)
        {
            // Only this popup clears IsHitTestVisible on the layer here. After the other popups
            // are removed, the layer keeps whatever value the last AddPopup set.
            if (uControl == MySelectHeartRateSource)
            {
                Popups.IsHitTestVisible = false;
            }

            if (MyPopups.Contains(uControl))
            {
                MyPopups.Remove(uControl);
                // GuiState's active popup record is popped only when a tracked popup is really
                // removed, so it stays in step with MyPopups.
                GuiState.TheInstance.RemoveActivePopup();
            }

            if (Popups.Children.Contains(uControl))
            {
                Popups.Children.Remove(uControl);
            }

            if ((MyPopups.Count == 0) && (GuiState.TheInstance.CurrentState == State.Run))
            {
                MyRun.IsHitTestVisible = true;
            }

            // This fires whenever the stack is empty after the call. A call on an already empty
            // stack raises the event again.
            if (MyPopups.Count == 0)
            {
                PopupCountChanged?.Invoke(this, EventArgs.Empty);
            }


        }

        /// <summary>
        /// Shows the shared info popup with text and a button layout. When slow-clock popups are
        /// active, only calls with ToSlowMessage set are shown. Plain messages hide themselves
        /// after secsToShow seconds. Update messages and OK-only messages stay up until a button is
        /// tapped in Release.
        /// </summary>
        public void SetShortPopup(string text, uint secsToShow, bool ToSlowMessage = false, bool isUpdate=false, bool showOKonly = false)
        {
            // The flag is set before the slow-popup check and before moving to the dispatcher
            // thread. A suppressed call still updates it, and the re-invoked call sets it again on
            // the UI thread.
            ShortPopupIsUpdateAndShouldBeVisible = isUpdate;
            if (ClockGenerator.GetInstance.ShowToSlowPopup && !ToSlowMessage)
            {
                return;
            }

            // Dispatcher.Invoke runs the same call synchronously on the window's thread and waits
            // for it, so the UI elements below are only touched from that thread.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(
                    () =>
                    {
                        this.SetShortPopup(text, secsToShow, ToSlowMessage, isUpdate, showOKonly);
                    });
                return;
            }

            ShortPopupText.Text = text;
            InfoPopup.Visibility = Visibility.Visible;

            // Update messages are limited to 900 units of width and other messages to 1200.
            ShortPopupText.MaxWidth = isUpdate ? 900 : 1200;

            // These two lines together give: if showOKonly, Yes and No are collapsed and OK is
            // visible. Otherwise Yes and No are both visible for update messages and both
            // collapsed for plain messages, and OK is collapsed. The inner assignment also writes
            // InfoPopupYes, and the next line overwrites it with the same value.
            InfoPopupNo.Visibility = showOKonly == false ? (InfoPopupYes.Visibility = isUpdate ? Visibility.Visible : Visibility.Collapsed)  : Visibility.Collapsed;
            InfoPopupYes.Visibility = showOKonly == false ? (InfoPopupYes.Visibility = isUpdate ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed;
            InfoPopupOK.Visibility = showOKonly ? Visibility.Visible : Visibility.Collapsed;

            // The due time is given in milliseconds with an infinite period, so the timer fires
            // once. For example, secsToShow 5 fires after 5000 ms. If secsToShow is 0, or the
            // popup waits for a button, the timer is stopped with (-1, -1) so that an earlier
            // countdown cannot hide it.
            if ((secsToShow > 0) && !isUpdate && !showOKonly)
            {
                this.MyShortPopupTimer.Change(secsToShow * 1000, Timeout.Infinite);
            }
            else
            {
                this.MyShortPopupTimer.Change(-1,-1);
            }
        }

        /// <summary>
        /// Shows the external remote popup, but only outside the Run state. In Run the call is
        /// dropped entirely, before the slow-popup check and before any move to the dispatcher
        /// thread. The popup is filled by its own method and then made visible.
        /// </summary>
        public void SetExtendedRemotePopup(string extSourceName, string text, uint secsToShow, bool ToSlowMessage = false)
        {
            if (GuiState.TheInstance.CurrentState != State.Run)
            {
                if (ClockGenerator.GetInstance.ShowToSlowPopup && !ToSlowMessage)
                {
                    return;
                }

                if (this.Dispatcher.Thread != Thread.CurrentThread)
                {
                    this.Dispatcher.Invoke(
                        () =>
                        {
                            this.SetExtendedRemotePopup(extSourceName, text, secsToShow, ToSlowMessage);
                        });
                    return;
                }

                MyExtRemotePopup.SetExtendedRemotePopup(extSourceName, text, secsToShow, ToSlowMessage);
                MyExtRemotePopup.Visibility = Visibility.Visible;
            }
        }
        #endregion Popups

        /// <summary>
        /// Mouse input goes through the same Press path as touch. The position is taken relative to
        /// the application's main window, is not yet scaled, and is stored as LastTouchPoint before
        /// Press is called.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            LastTouchPoint = new Point(e.GetPosition(Application.Current.MainWindow).X, e.GetPosition(Application.Current.MainWindow).Y);

            Press(e.GetPosition(Application.Current.MainWindow).X, e.GetPosition(Application.Current.MainWindow).Y);
        }
    }
}
