/*
 * Routes one touch press to whichever screen element should handle it, and records that a press is
 * in progress. Press scales the window coordinates into a 1280-wide design space and moves a hover
 * marker to the touch. It then tries handlers in a fixed priority order: an overlay in the main
 * grid, blocking screens, the topmost popup in MyPopups, the ribbon and parameter displays, and
 * finally the view for the current GuiState state. The isPressed flag is shared with Release, and
 * a new press first releases one that is still held. ReleaseDisplays releases the speed and
 * elevation parameter displays at a given point.
 */
using MCU_VI.GUI;
using MCU_VI.GUI.Common;
using System.Linq;
using System.Windows;

namespace MCU_VI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Most branches end with an explicit return, and the later popup chain and state switch
        /// are the last statements anyway. Nearly every press therefore reaches at most one
        /// handler. The ServiceView state is the exception, where two views may both receive it.
        /// </summary>
        public void Press(double x, double y)
        {
            // While MyOverAndOut is in the main grid it takes every press ahead of the splash
            // check. This path never touches isPressed, the hover marker or the interaction time.
            if (this.UltimateMainGrid.Children.Contains(this.MyOverAndOut))
            {
                // The layout is designed 1280 units wide, so scale is the rendered width over
                // 1280. For example, a 640-wide ViewBox gives 0.5, and a touch at (100, 50)
                // becomes (200, 100).
                double scaleFactor = MyViewBox.ActualWidth / 1280;
                // The scale is stored in the shared GuiHelper.ScaleFactor so other code reading it
                // sees the current value.
                GuiHelper.ScaleFactor = scaleFactor;

                x /= scaleFactor;
                y /= scaleFactor;

                Point p = new Point(x, y);
                this.MyOverAndOut.Press(p);
                return;
            }

            // While the splash is visible the press is dropped before isPressed is set, so no
            // Release will follow for it.
            if (this.MySplash.IsVisible)
            {
                return;
            }

            // Release receives the raw, unscaled x and y, because scaling happens only after this
            // call.
            if (isPressed)
            {
                //release if something is to release
                this.Release(x, y);
            }
            // The flag is set before any routing, so presses later swallowed by the screensaver,
            // standby popup or an empty state still count as held.
            isPressed = true;

            // The scale is computed again here because the overlay branch above returns early and
            // its value is not reused.
            double scale = MyViewBox.ActualWidth / 1280;
            GuiHelper.ScaleFactor = scale;

            x /= scale;
            y /= scale;

            Point zero = new Point(0, 0);
            this.TransformToVisual(this).Transform(zero);
            // This is the main grid's top-left corner in window coordinates. Dividing it by the
            // scale puts it in the same design units as x and y.
            Point offset = this.UltimateMainGrid.TransformToVisual(this).Transform(zero);
            offset.X = offset.X / scale;
            offset.Y = offset.Y / scale;

            // The marker's top-left sits 15 units up and left of the touch, measured inside the
            // grid. For example, a touch at (200, 100) with a grid offset of (10, 0) gives a
            // margin of (175, 85).
            Hover.Margin = new Thickness(x - offset.X - 15, y - offset.Y - 15, 0, 0);

            Point p2 = new Point(x, y);
            // The test uses the touch shifted by (20, 15) rather than p2. The marker is only ever
            // made visible here, never hidden, so hiding it is left to other code.
            if (GuiHelper.IsPointInControl(new Point(x + 20, y + 15), this.UltimateMainGrid))
            {
                Hover.Visibility = Visibility.Visible;
            }

            // On the screensaver or standby popup the hover marker still moves. However, no
            // interaction is recorded and the press goes nowhere.
            if (this.MyScreenSaver.Visibility == Visibility.Visible || this.MyStandbyPopup.Visibility == Visibility.Visible)
            {
                return;
            }

            // Every press that gets this far counts as user activity, including ones that no
            // handler accepts.
            GuiState.TheInstance.SetLastInteraction(true);

            // A full-screen self-check outranks every popup and is pressed without a hit test.
            if (GuiState.TheInstance.CurrentState == State.SelfCheck && this.MySelfCheck.FullScreenNeeded)
            {
                this.MySelfCheck.Press(p2);
                return;
            }
            else if (this.NewExtProfile.Visibility == this.Visibility && GuiHelper.IsPointInControl(p2, this.NewExtProfile))
            {
                this.NewExtProfile.Press(p2);
                return;
            }
            else if (this.NewExtRequestPermission.Visibility == this.Visibility && GuiHelper.IsPointInControl(p2, this.NewExtRequestPermission))
            {
                this.NewExtRequestPermission.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyEnterID && GuiHelper.IsPointInControl(p2, MyEnterID))
            {
                this.MyEnterID.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MyPositionControlSettings != null && MainWindow.MyPopups.LastOrDefault() == MyPositionControlSettings && GuiHelper.IsPointInControl(p2, MyPositionControlSettings))
            {
                this.MyPositionControlSettings.Press(p2);
                return;
            }
            else if (this.MyExtRemotePopup.Visibility == this.Visibility && GuiHelper.IsPointInControl(p2, this.MyExtRemotePopup))
            {
                this.MyExtRemotePopup.Press(p2);
                return;
            }
            else if (this.InfoPopup.IsVisible && this.InfoPopupNo.IsVisible && GuiHelper.IsPointInControl(p2, this.InfoPopupNo))
            {
                //Nothing to do, but don't tunnel through this one!
                return;
            }
            else if (this.InfoPopup.IsVisible && this.InfoPopupYes.IsVisible && GuiHelper.IsPointInControl(p2, this.InfoPopupYes))
            {
                //Nothing to do, but don't tunnel through this one!
                return;
            }
            else if (this.InfoPopup.IsVisible && this.InfoPopupOK.IsVisible && GuiHelper.IsPointInControl(p2, this.InfoPopupOK))
            {
                //Nothing to do, but don't tunnel through this one!
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MyErrorHistoryPopup != null && MainWindow.MyPopups.LastOrDefault() == MyErrorHistoryPopup)
            {
                // From this popup down to MyEmergencyStop, the topmost popup gets the press
                // without a hit test. A touch anywhere on screen is therefore delivered to it.
                this.MyErrorHistoryPopup.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MyAllTimeWorkoutLogs != null && MainWindow.MyPopups.LastOrDefault() == MyAllTimeWorkoutLogs)
            {
                this.MyAllTimeWorkoutLogs.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MyInstalledUpgrades != null && MainWindow.MyPopups.LastOrDefault() == MyInstalledUpgrades)
            {
                this.MyInstalledUpgrades.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && EnterPasswordServiceInterval != null && MainWindow.MyPopups.LastOrDefault() == EnterPasswordServiceInterval)
            {
                EnterPasswordServiceInterval.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MyAllowPerturbation != null && MainWindow.MyPopups.LastOrDefault() == MyAllowPerturbation)
            {
                this.MyAllowPerturbation.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MyPerturbationWarning != null && MainWindow.MyPopups.LastOrDefault() == MyPerturbationWarning)
            {
                this.MyPerturbationWarning.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MyEnterLockPinCode != null && MainWindow.MyPopups.LastOrDefault() == MyEnterLockPinCode)
            {
                this.MyEnterLockPinCode.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MyStartBurnIn != null && MainWindow.MyPopups.LastOrDefault() == MyStartBurnIn)
            {
                this.MyStartBurnIn.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MyLockScreen != null && MainWindow.MyPopups.LastOrDefault() == MyLockScreen)
            {
                this.MyLockScreen.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyHelp)
            {
                this.MyHelp.Press(p2);
                return;
            }
            else if (MyPC6Standby != null && this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyPC6Standby)
            {
                // The null check comes first here, before the Popups visibility test, but the
                // result matches the other branches' ordering.
                this.MyPC6Standby.Press(p2);
                return;
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyEmergencyStop)
            {
                this.MyEmergencyStop.Press(p2);
                return;
            }
            else if ((GuiState.TheInstance.CurrentState != State.SoftwareUpdate) || (!MySoftwareUpdateView.WaitingForRestart))
            {
                // The ribbon and parameter displays are skipped only while a software update waits
                // for a restart. In every other case a hit on them returns before the second popup
                // chain below.
                if (GuiHelper.IsPointInControl(p2, MyRibbon))
                {
                    MyRibbon.Press(p2);
                    return;
                }
                else if (ParameterRibbon.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p2, ParameterDisplaySpeed))
                {
                    // The parameter displays accept touches only while ParameterRibbon is visible.
                    // They are tested in the order speed, heart rate, then elevation.
                    ParameterDisplaySpeed.Press(p2);
                    return;
                }
                else if (ParameterRibbon.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p2, ParameterDisplayHeartRate))
                {
                    ParameterDisplayHeartRate.Press(p2);
                    return;
                }
                else if (ParameterRibbon.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p2, ParameterDisplayElevation))
                {
                    ParameterDisplayElevation.Press(p2);
                    return;
                }
            }

            // This second group of popups ranks below the ribbon. While one of these is topmost, a
            // touch on the ribbon still goes to the ribbon instead.
            if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyAllowExternalControl)
            {
                this.MyAllowExternalControl.Press(p2);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MySelectHeartRateSource)
            {
                this.MySelectHeartRateSource.Press(p2);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyConvertProfile)
            {
                this.MyConvertProfile.Press(p2);
                // Touching the convert-profile popup also records an interaction on the summary
                // view, in addition to the global one recorded above.
                this.MySummary.SetLastInteraction(true);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyErrorScreen)
            {
                this.MyErrorScreen.Press(p2);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyServiceScreen)
            {
                this.MyServiceScreen.Press(p2);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyEnterHeartRate && GuiHelper.IsPointInControl(p2, MyEnterHeartRate))
            {
                // Of this second group, only the heart-rate entry popup requires the touch to land
                // inside it. The others receive any press while topmost.
                this.MyEnterHeartRate.Press(p2);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyCountdownStartProfile)
            {
                this.MyCountdownStartProfile.Press(p2);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MyChangeRunningDirection != null && MainWindow.MyPopups.LastOrDefault() == MyChangeRunningDirection)
            {
                this.MyChangeRunningDirection.Press(p2);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyEnterWeight)
            {
                this.MyEnterWeight.Press(p2);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyInputNewSpeed)
            {
                this.MyInputNewSpeed.Press(p2);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyInputNewElevation)
            {
                this.MyInputNewElevation.Press(p2);
            }
            else if (this.Popups.Visibility == Visibility.Visible && MainWindow.MyPopups.LastOrDefault() == MyInputNewElevationRAW)
            {
                this.MyInputNewElevationRAW.Press(p2);
            }
            else
            {
                // With no popup in charge, the current state picks a single view. Each view is
                // pressed only if the touch lies within it, so touches outside it are dropped.
                switch (GuiState.TheInstance.CurrentState)
                {
                    case State.FTMSSettings:
                        // The FTMS settings view only receives presses that land inside it.
                        if (GuiHelper.IsPointInControl(p2, MyFTMS))
                        {
                            this.MyFTMS.Press(p2);
                        }
                        break;

                    case State.CardioSelection:
                        if (GuiHelper.IsPointInControl(p2, MySelectCardio))
                        {
                            this.MySelectCardio.Press(p2);
                        }
                        break;

                    case State.QuickSettings:
                        if (GuiHelper.IsPointInControl(p2, MySettings))
                        {
                            this.MySettings.Press(p2);
                        }
                        break;

                    case State.ProfileSelection:
                        if (GuiHelper.IsPointInControl(p2, MySelectProfile))
                        {
                            this.MySelectProfile.Press(p2);
                        }
                        break;

                    case State.WIFISettings:
                        if (GuiHelper.IsPointInControl(p2, MyWifiSettings))
                        {
                            this.MyWifiSettings.Press(p2);
                        }
                        break;

                    case State.Summary:
                        if (GuiHelper.IsPointInControl(p2, MySummary))
                        {
                            this.MySummary.Press(p2);
                        }
                        break;

                    case State.ExternalProtocolSettings:
                        if (GuiHelper.IsPointInControl(p2, MyExternalProtocolSettings))
                        {
                            this.MyExternalProtocolSettings.Press(p2);
                        }
                        break;

                    case State.ShutdownPopup:
                        if (GuiHelper.IsPointInControl(p2, MyShutdownPopup))
                        {
                            this.MyShutdownPopup.Press(p2);
                        }
                        break;

                    // A self-check that does not need the full screen reaches this point. Unlike
                    // the full-screen case above, it requires a hit test.
                    case State.SelfCheck:
                        if (GuiHelper.IsPointInControl(p2, this.MySelfCheck))
                        {
                            this.MySelfCheck.Press(p2);
                        }
                        break;

                    case State.SelectSelfChecks:
                        if (GuiHelper.IsPointInControl(p2, this.MySelectSelfCheck))
                        {
                            this.MySelectSelfCheck.Press(p2);
                        }
                        break;

                    case State.HydraulicOptions:
                        if (GuiHelper.IsPointInControl(p2, this.MyHydraulicOptions))
                        {
                            this.MyHydraulicOptions.Press(p2);
                        }
                        break;

                    case State.MCU5Options:
                        if (GuiHelper.IsPointInControl(p2, MyMCU5OptionsSettings))
                        {
                            this.MyMCU5OptionsSettings.Press(p2);
                        }
                        break;

                    case State.SoftwareUpdate:
                        // This is reached while the update is waiting for a restart too, because
                        // that case skips only the ribbon block.
                        if (GuiHelper.IsPointInControl(p2, this.MySoftwareUpdateView))
                        {
                            this.MySoftwareUpdateView.Press(p2);
                        }
                        break;

                    case State.Options:
                        if (GuiHelper.IsPointInControl(p2, MyOptionsSettings))
                        {
                            this.MyOptionsSettings.Press(p2);
                        }
                        break;

                    case State.Personalisation:
                        if (GuiHelper.IsPointInControl(p2, MyPersonalisation))
                        {
                            this.MyPersonalisation.Press(p2);
                        }
                        break;

                    // Both views are tested independently, with no return between them. A touch
                    // where they overlap is delivered to both, settings view first.
                    case State.ServiceView:
                        if (GuiHelper.IsPointInControl(p2, MySettingsView))
                        {
                            this.MySettingsView.Press(p2);
                        }
                        if (GuiHelper.IsPointInControl(p2, MyServiceView))
                        {
                            this.MyServiceView.Press(p2);
                        }

                        break;

                    // The initial and the regular safety-message states share one view.
                    case State.SafetyMessages:
                    case State.InitialSafetyMessages:
                        if (GuiHelper.IsPointInControl(p2, MySafetyNotes))
                        {
                            this.MySafetyNotes.Press(p2);
                        }
                        break;

                    case State.MainMenu:
                        if (GuiHelper.IsPointInControl(p2, MyMainMenu))
                        {
                            this.MyMainMenu.Press(p2);
                        }
                        break;

                    case State.Run:
                        if (GuiHelper.IsPointInControl(p2, MyRun))
                        {
                            this.MyRun.Press(p2);
                        }
                        break;

                    // EmergencyStop, Shutdown and TreadmillLocked ignore presses, as does any
                    // state without a case. Their emergency-stop handling, if any, happens in the
                    // popup chain above.
                    case State.EmergencyStop:
                        break;

                    case State.Shutdown:
                        break;

                    case State.TreadmillLocked:
                        break;
                }
            }
        }

        /// <summary>
        /// Only the speed and elevation displays are released here. The heart-rate display, which
        /// Press can also target, is not released by this method.
        /// </summary>
        private void ReleaseDisplays(Point p)
        {
            this.ParameterDisplaySpeed.Release(p);
            this.ParameterDisplayElevation.Release(p);
        }
    }
}
