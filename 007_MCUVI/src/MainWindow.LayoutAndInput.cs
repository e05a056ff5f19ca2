/*
 * Builds this window's visual tree in code and routes mouse, touch and keyboard input to the
 * screens and popups it hosts. InitializeComponent nests a fixed 1280x800 grid inside a Viewbox
 * and stacks the main content, the popup layer, the screensaver, the standby popup and a hover
 * marker in it. Mouse positions are divided by the Viewbox scale to get back to the 1280-wide
 * layout, and the same scale is published to GuiHelper.ScaleFactor whenever the Viewbox resizes.
 * Key presses go first to the emergency-stop overlay, then to the popup last in MyPopups, then to
 * the screen of the current GuiState state. CheckSplash waits on startup conditions before hiding
 * the splash under a lock-guarded handshake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using MCU_VI.GUI;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Popups;
using MCU_VI.GUI.Screens;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.Treadmill.PositionControl;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.HeartRate.BLED112;
using static MCU_VI.Logic.PersonalisationSettings;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.MCU5;


namespace MCU_VI
{
    public partial class MainWindow : Window
    {
        #region Declaration
        public static MainWindow MyWindow = null;
        private static IGuiDialog CurrentInputDialog = null;
        /// <summary>
        /// Popups in display order; key routing treats the last entry as the one on top.
        /// </summary>
        private static List<UserControl> MyPopups = new List<UserControl>();

        #endregion Declaration
        #region Layout

        internal Viewbox MyViewBox;
        internal Grid UltimateMainGrid;
        internal Grid MainGrid;
        internal Grid MainContent;
        internal StackPanel ParameterRibbon;
        internal TextBlock WarningHR;
        internal Grid Popups;
        internal ExtendedRemotePopup MyExtRemotePopup;
        internal Border InfoPopup;
        internal TextBlock ShortPopupText;
        internal Label InfoPopupYes;
        internal TextBlock PopupUpdateText;
        internal Label InfoPopupNo;
        internal TextBlock PopupIgnoreText;
        internal Border InfoPopupOK;
        internal TextBlock PopupOKText;
        internal ExternalProfileToStart NewExtProfile;
        internal ExternalRequestPermission NewExtRequestPermission;
        internal Screensaver MyScreenSaver;
        internal StandbyPopup MyStandbyPopup;
        internal Ellipse Hover;

        /// <summary>
        /// Makes InitializeComponent build the tree only once, even if it is called again.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Builds the window layout and wires its input events
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;

            TouchDown += Page_PointerPressed;
            MouseDown += Window_MouseDown;
            PreviewMouseMove += Window_MouseMove;
            MouseUp += Window_MouseUp;
            PreviewKeyDown += Window_PreviewKeyDown;
            PreviewKeyUp += Window_PreviewKeyUp;
            TouchUp += Page_PointerReleased;
            Loaded += MainWindow_Loaded;

            MainContent = new Grid();
            ParameterRibbon = new StackPanel { Orientation = Orientation.Horizontal };
            WarningHR = new TextBlock();
            MainGrid = new Grid();
            MainGrid.Children.Add(MainContent);
            MainGrid.Children.Add(ParameterRibbon);
            MainGrid.Children.Add(WarningHR);

            MyExtRemotePopup = new ExtendedRemotePopup { Visibility = Visibility.Hidden };

            ShortPopupText = new TextBlock();
            PopupUpdateText = new TextBlock();
            InfoPopupYes = new Label { Content = PopupUpdateText };
            PopupIgnoreText = new TextBlock();
            InfoPopupNo = new Label { Content = PopupIgnoreText };
            PopupOKText = new TextBlock();
            InfoPopupOK = new Border { Child = PopupOKText };
            StackPanel infoPopupPanel = new StackPanel();
            infoPopupPanel.Children.Add(ShortPopupText);
            infoPopupPanel.Children.Add(InfoPopupYes);
            infoPopupPanel.Children.Add(InfoPopupNo);
            infoPopupPanel.Children.Add(InfoPopupOK);
            InfoPopup = new Border { Child = infoPopupPanel, Visibility = Visibility.Hidden };

            NewExtProfile = new ExternalProfileToStart { Visibility = Visibility.Hidden };
            NewExtRequestPermission = new ExternalRequestPermission { Visibility = Visibility.Hidden };

            Popups = new Grid { Visibility = Visibility.Hidden };
            Popups.Children.Add(MyExtRemotePopup);
            Popups.Children.Add(InfoPopup);
            Popups.Children.Add(NewExtProfile);
            Popups.Children.Add(NewExtRequestPermission);

            MyScreenSaver = new Screensaver { Visibility = Visibility.Hidden };
            MyStandbyPopup = new StandbyPopup { Visibility = Visibility.Hidden };

            Hover = new Ellipse
            {
                Width = 30,
                Height = 30,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                IsHitTestVisible = false,
                Fill = new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80))
            };

            UltimateMainGrid = new Grid { Width = 1280, Height = 800 };
            UltimateMainGrid.ManipulationBoundaryFeedback += UltimateMainGrid_ManipulationBoundaryFeedback;
            UltimateMainGrid.Children.Add(MainGrid);
            UltimateMainGrid.Children.Add(Popups);
            UltimateMainGrid.Children.Add(MyScreenSaver);
            UltimateMainGrid.Children.Add(MyStandbyPopup);
            UltimateMainGrid.Children.Add(Hover);

            MyViewBox = new Viewbox { Child = UltimateMainGrid };
            MyViewBox.SizeChanged += MyViewBox_SizeChanged;

            Content = MyViewBox;

            // Backgrounds of the three parameter tiles, looked up by MainWindow_Loaded.
            Resources["bgSpeed"] = new ImageBrush();
            Resources["bgHeart"] = new ImageBrush();
            Resources["bgElevation"] = new ImageBrush();
        }

        #endregion Layout
        #region Initialization

        /// <summary>
        /// The NFC reader is opened only when the NFC-locked option is off, but the RFID handler is
        /// attached either way.
        /// </summary>
        private async Task InitNFC()
        {
            if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_NFCLocked_226))
                NFC.Instance.Open();

            NFC.Instance.NewRFID += Instance_NewRFID;
        }
        #endregion Initialization
        #region External Control

        /// <summary>
        /// Dispatcher.Invoke runs the hide on the window's UI thread and blocks the raising thread
        /// until it has finished.
        /// </summary>
        void Instance_NewExtRequestPermission(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                NewExtRequestPermission.Visibility = Visibility.Hidden;
            }));
        }

        void Instance_NewExtProfile(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                NewExtProfile.Visibility = Visibility.Hidden;
            }));
        }


        /// <summary>
        /// Invoke is synchronous, so the popup is already hidden when StartProfile runs with
        /// ProfileMode.Extern.
        /// </summary>
        void Instance_NewExtProfileStart(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                NewExtProfile.Visibility = Visibility.Hidden;
            }));
            BasicControl.GetInstance.StartProfile(NewExtProfile.ProfileToStart, ProfileMode.Extern, 0, false);
        }


        /// <summary>
        /// Rebuilds the elevation input range in the current unit, rounded to two decimals: the
        /// option's minimum stays the lower bound and the changed maximum becomes the upper bound,
        /// e.g. a maximum of 15.004 gives an upper bound of 15.0.
        /// </summary>
        void MaxElevation_ValueChanged(object sender, EventArgs e)
        {
            MyInputNewElevation.SetRange(Math.Round(OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit(), 2),
                Math.Round(((OptionElevation)sender).Value.GetValueForCurrentUnit(), 2));
        }

        #endregion External Control
        private void MyViewBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The layout is designed 1280 wide, so a Viewbox 1920 wide gives a factor of 1.5.
            GuiHelper.ScaleFactor = MyViewBox.ActualWidth / 1280.0;
        }
        #region Inputs

        /// <summary>
        /// Create a hover feeling animation when a mouse is over the screen but not touched
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            Point ClickWindowPoint = new Point(0, 0);
            Point pos = e.GetPosition(Application.Current.MainWindow);
            // Window position of the grid's top-left corner, which is nonzero when the Viewbox
            // leaves bars around the scaled grid.
            Point pos2 = UltimateMainGrid.TransformToVisual(this).Transform(ClickWindowPoint);

            // Dividing by the scale maps window pixels back to layout units: at scale 1.5 a mouse
            // at (300,150) becomes (200,100).
            double scale = MyViewBox.ActualWidth / 1280.0;
            pos.X = pos.X / scale;
            pos.Y = pos.Y / scale;

            // The marker is moved only while the position shifted by 31 units still lies in the
            // grid.
            if (GuiHelper.IsPointInControl(new Point(pos.X + 31, pos.Y + 31), UltimateMainGrid))
            {
                pos2.X = pos2.X / scale;
                pos2.Y = pos2.Y / scale;

                // Subtracting 15 centres the 30-unit ellipse on the pointer; with the grid at the
                // origin, (200,100) gives a margin of (185,85).
                Hover.Margin = new Thickness(pos.X - pos2.X - 15, pos.Y - pos2.Y - 15, 0, 0);
            }


            // A pressed elevation tile is released only on the move that crosses its edge: the
            // previous point was inside and the current one is outside.
            if (ParameterDisplayElevation != null && ParameterDisplayElevation.IsPressed &&
                !GuiHelper.IsPointInControl(pos, ParameterDisplayElevation) &&
                GuiHelper.IsPointInControl(LastTouchPoint, ParameterDisplayElevation))
            {
                ParameterDisplayElevation.Release(pos);
            }

            if (ParameterDisplaySpeed != null && ParameterDisplaySpeed.IsPressed &&
                !GuiHelper.IsPointInControl(pos, ParameterDisplaySpeed) &&
                GuiHelper.IsPointInControl(LastTouchPoint, ParameterDisplaySpeed))
            {
                ParameterDisplaySpeed.Release(pos);
            }
            // Updated after both tile checks, so during them LastTouchPoint still holds the
            // previous position.
            LastTouchPoint = pos;

            if (GuiState.TheInstance.CurrentState == State.Run)
                MyRun.MouseForCursor(pos);
        }



        /// <summary>
        /// Handles a release by mouse input. For Touch-Release there is a separate event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Release gets raw window coordinates here, without the division by scale used in
            // Window_MouseMove.
            try
            {
                Release(e.GetPosition(Application.Current.MainWindow).X, e.GetPosition(Application.Current.MainWindow).Y);
            }
            catch (Exception ex)
            {
                // The error is shown to the user and then rethrown with its original stack.
                MessageBox.Show("Error:" + ex.Message + ex.StackTrace);
                throw;
            }
        }

        private void UltimateMainGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops WPF from shifting the whole window when a touch
            // manipulation reaches its boundary.
            e.Handled = true;
        }


        #region Keyboard

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Make sure emergency stop is handled first

            if (UltimateMainGrid.Children.Contains(MyOverAndOut))
                MyOverAndOut.KeyboardInput(e.Key);

            // The emergency-stop overlay above still gets the key even when the splash swallows it
            // here.
            if (MySplash.IsVisible)
                return;

            // Returning before SetLastInteraction means a key pressed during screensaver or
            // standby does not count as user activity.
            if (MyScreenSaver.Visibility == Visibility.Visible || MyStandbyPopup.Visibility == Visibility.Visible)
                return;

            GuiState.TheInstance.SetLastInteraction();


            // Each check below takes the key only when the popup layer is visible and the popup is
            // last in MyPopups; the first match wins, so the order of these checks sets priority.
            if (Popups.Visibility == Visibility.Visible && EnterPasswordServiceInterval != null &&
                MyPopups.LastOrDefault() == EnterPasswordServiceInterval)
            {
                EnterPasswordServiceInterval.KeyboardInput(e.Key);
                return;
            }

            if (Popups.Visibility == Visibility.Visible && MyEnterLockPinCode != null && MyPopups.LastOrDefault() == MyEnterLockPinCode)
            {
                MyEnterLockPinCode.KeyboardInput(e.Key);
                return;
            }

            if (Popups.Visibility == Visibility.Visible && MyStartBurnIn != null && MyPopups.LastOrDefault() == MyStartBurnIn)
            {
                MyStartBurnIn.KeyboardInput(e.Key);
                return;
            }

            // Lock screen, help, standby, emergency stop and the popups that follow with a bare
            // return swallow keys without setting e.Handled.
            if (Popups.Visibility == Visibility.Visible && MyLockScreen != null && MyPopups.LastOrDefault() == MyLockScreen)
            {
                return;
            }

            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyHelp)
                return;
            if (MyPC6Standby != null && Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyPC6Standby)
                return;
            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyEmergencyStop)
                return;

            // Reduces to: state is SoftwareUpdate and the view is not waiting for restart. Unlike
            // the popup checks it does not return, so the key also reaches the popup checks and
            // the state switch below.
            if (!(GuiState.TheInstance.CurrentState == State.SoftwareUpdate && MySoftwareUpdateView.WaitingForRestart) &&
           (GuiState.TheInstance.CurrentState == State.SoftwareUpdate))
                MySoftwareUpdateView.KeyboardInput(e.Key);

            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyAllowExternalControl)
                return;
            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MySelectHeartRateSource)
                return;
            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyConvertProfile)
            {
                MyConvertProfile.KeyboardInput(e.Key);
                e.Handled = true;
                return;
            }

            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyErrorScreen)
            {
                MyErrorScreen.KeyboardInput(e.Key);
                return;
            }

            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyServiceScreen)
            {
                MyServiceScreen.KeyboardInput(e.Key);
                return;
            }

            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyEnterHeartRate)
            {
                MyEnterHeartRate.KeyboardInput(e.Key);
                return;
            }

            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyCountdownStartProfile)
                return;

            if (MyChangeRunningDirection != null && Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyChangeRunningDirection)
                return;



            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyEnterWeight)
            {
                MyEnterWeight.KeyboardInput(e.Key);
                return;
            }

            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyInputNewSpeed)
            {
                MyInputNewSpeed.KeyboardInput(e.Key);
                return;
            }
            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyInputNewElevation)
            {
                MyInputNewElevation.KeyboardInput(e.Key);
                return;
            }
            if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyInputNewElevationRAW)
            {
                MyInputNewElevationRAW.KeyboardInput(e.Key);
                return;
            } 

            // With no matching popup, the key goes to the screen of the current state; true marks
            // a key press, as opposed to the release passed in Window_PreviewKeyUp.
            switch (GuiState.TheInstance.CurrentState)
            {
                // WIFISettings and Options mark the key handled and return, so the TextBox check
                // below is skipped for them.
                case (State.WIFISettings):
                    MyWifiSettings.KeyboardInput(e.Key, true);
                    e.Handled = true;
                    return;
                case (State.ProfileSelection):
                    MySelectProfile.KeyboardInput(e.Key, true);
                    break;
                case State.Summary:
                    MySummary.KeyboardInput(e.Key, true);
                    break;
                case State.SelectSelfChecks:
                    MySelectSelfCheck.KeyboardInput(e.Key, true);
                    break;
                case State.SelfCheck:
                    MySelfCheck.KeyboardInput(e.Key, true);
                    break;
                case State.HydraulicOptions:
                    MyHydraulicOptions.KeyboardInput(e.Key, true);
                    break;

                case State.MCU5Options:
                    MyMCU5OptionsSettings.KeyboardInput(e.Key, true);
                    break;

                case State.Personalisation:
                    MyPersonalisation.KeyboardInput(e.Key, true);
                    break;


                case State.Options:
                    MyOptionsSettings.KeyboardInput(e.Key, true);
                    e.Handled = true;
                    return;

                case State.ServiceView:
                    MySettingsView.KeyboardInput(e.Key, true);
                    break;
                case State.Run:
                    MyRun.KeyboardInput(e.Key, true);
                    break;
            }

            // A key from any TextBox other than one named ValueText is left unhandled so the box
            // still gets it; every other key is marked handled and routing stops here.
            if (e.OriginalSource != null &&
                e.OriginalSource is TextBox && 
                    ((TextBox)e.OriginalSource).Name != "ValueText")
            {
                e.Handled = false;
                return; // textbox is handling key events itself
            }

            e.Handled = true;
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Key releases are forwarded only to profile selection.
            if (GuiState.TheInstance.CurrentState == State.ProfileSelection)
                MySelectProfile.KeyboardInput(e.Key, false);
        }
        #endregion Keyboard


        #endregion Inputs

        #region SplashScreen

        /// <summary>
        /// Hides the Splash Screen and starts the first view
        /// </summary>
        /// <returns></returns>
        private async Task CheckSplash()
        {
            // Debug and ParaControl builds skip the startup wait and go straight to hiding the
            // splash.
            if (!OptionsManagement.GetInstance.IsDebugVersion && !OptionsManagement.GetInstance.IsParaControl())
            {
                // Waits 20 s when an image version is known and 5 s when it reads Unknown.
                await Task.Delay((((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ImageVersion_004))).Value != "Unknown" ? 20000 : 5000);
                // Each of the 20 passes waits one second only while E153 is active, so at most 20
                // s extra; passes without E153 return at once.
                for (int i = 0; i < 20; i++)
                {
                    if (ErrorManagement.GetInstance.IsErrorActive(ErrorManagement.RunningMachineError.E153))
                    {
                        // Logged only if E153 is active on the first pass.
                        if (i == 0)
                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "E153 is active at startup");
                        await Task.Delay(1000);
                    }
                }
                ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.S153_No_MCU_Communication);
            }

            // Not awaited, so CheckSplash completes before this block runs on the UI thread.
            Dispatcher.InvokeAsync(async () =>
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hide Splash");
                    Sounds.Instance.PlaySound(Sounds.AvailableSounds.Startup);
                    // Two-party handshake: the first caller to take the lock only sets
                    // MySplashCanBeRemoved, and a later one with the flag set hides the splash.
                    lock (MySplash)
                    {
                        if (MySplashCanBeRemoved)
                        {
                            if (MySplash.Visibility == Visibility.Visible)
                            {
                                // Startup popups are set up before the splash is hidden.
                                SetStartupPopups();
                                MySplash.Hide();
                                MySplash.Visibility = Visibility.Hidden;
                            }
                        }
                        else
                            MySplashCanBeRemoved = true;
                    }
                }, DispatcherPriority.Normal);

        }
        #endregion SplashScreen
    }
}
