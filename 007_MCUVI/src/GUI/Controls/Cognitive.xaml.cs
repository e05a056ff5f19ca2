/*
 * Hosts two cognitive games, a Stroop test and a question-and-answer game that holds several
 * games, and shows one of them at a time in MainGrid. Pointer releases from the hosting GUI drive
 * everything: they dismiss the warning overlay, raise ChangeSize, or step a shared index that
 * picks which game is shown. Two overlays, BuyFirst and InitWarning, are refreshed by Reset
 * whenever the active RMControl's profile stops. Headers are re-read on language changes and after
 * each game switch, because the header text depends on which game is on screen.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for Cognitive.xaml
    /// </summary>
    public partial class Cognitive : UserControl, IGuiDialog
    {
        /// <summary>
        /// Both games are created once and reused; switching only swaps which one is MainGrid's
        /// child.
        /// </summary>
        Stroop MyStroop = new Stroop();
        QandA_Game MyQandA = new QandA_Game();

        private List<ICognitive> MyGames = new List<ICognitive>();

        /// <summary>
        /// Alpha 136 of 255 gives a semi-transparent white for the small layout; the large layout
        /// uses opaque white.
        /// </summary>
        SolidColorBrush brushSmall = new SolidColorBrush(Color.FromArgb(136, 255, 255, 255));
        SolidColorBrush brushLarge = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));

        public Cognitive()
        {
            InitializeComponent();

            MyStroop.Margin = MyQandA.Margin = new Thickness(4);
            MyGames.Add(MyQandA);
            MyGames.Add(MyStroop);
            MainGrid.Children.Add(MyStroop);

            // Each handler is called once right after subscribing so that the labels and the
            // profile subscription match the current state from the start.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, EventArgs.Empty);
            RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
            RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(null, RMControl.GetInstance));
            this.Reset();
        }

        /// <summary>
        /// Moves the profile-state subscription from the old controller instance to the new one, so
        /// this control listens to exactly one instance at a time.
        /// </summary>
        private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.CurrentProfileStateChanged -= this.OldInstance_CurrentProfileStateChanged;
            }
            if (e.NewInstance != null)
            {
                e.NewInstance.CurrentProfileStateChanged += this.OldInstance_CurrentProfileStateChanged;
            }
        }

        /// <summary>
        /// Any transition into Stopped re-evaluates the overlays through Reset.
        /// </summary>
        private void OldInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            if (e.NewState == ProfileState.Stopped)
            {
                this.Reset();
            }
        }

        /// <summary>
        /// Both games are started and stopped together, whichever one is currently displayed.
        /// </summary>
        public void Start()
        {
            this.MyStroop.Start();
            this.MyQandA.Start();
        }

        public void Stop()
        {
            this.MyStroop.Stop();
            this.MyQandA.Stop();
        }

        /// <summary>
        /// Set control size to large or small.
        /// </summary>
        /// <param name="maximize">Set control large or small</param>
        public void SetSize(bool maximize)
        {
            // While maximized, the toggle shows the "min" image, and while small it shows "max",
            // so the icon always offers the opposite size.
            MiniMax.Background = maximize ? (ImageBrush)Resources["min"] : (ImageBrush)Resources["max"];
            BackGroundGrid.Background = maximize ? brushLarge : brushSmall;
            this.MyQandA.SetSize(maximize);
        }

        /// <summary>
        /// Event: ChangeSize is raised when the size toggle is released
        /// </summary>
        public event EventHandler ChangeSize;

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // BuyFirst is checked before InitWarning, so while it is visible every release is
            // ignored, including one on bDone.
            if (this.BuyFirst.IsVisible)
            {
                return;
            }

            // While the warning is up, only a release on bDone has an effect: it hides the
            // warning. Every other release is swallowed.
            if (this.InitWarning.IsVisible)
            {
                if (GuiHelper.IsPointInControl(p, this.bDone))
                {
                    InitWarning.Visibility = Visibility.Collapsed;
                }

                return;
            }

            bool doUpDate = false;

            if (GuiHelper.IsPointInControl(p, this.MiniMax))
            {
                //background change
                ChangeSize?.Invoke(this, EventArgs.Empty);
            }
            else if (GuiHelper.IsPointInControl(p, PreviousProfile))
            {
                // Index 0 is Stroop and 1..NoOfGames are Q&A games, so stepping back from 0 wraps
                // to the last one. For example, with NoOfGames = 3, Previous from 0 goes to 3, and
                // Next from 3 wraps to 0.
                if (currentGameIndex > 0)
                {
                    currentGameIndex--;
                    doUpDate = true;
                }
                else
                {
                    currentGameIndex = MyQandA.NoOfGames;
                    doUpDate = true;
                }
            }
            else if (GuiHelper.IsPointInControl(p, NextProfile))
            {
                if (currentGameIndex < MyQandA.NoOfGames)
                {
                    currentGameIndex++;
                    doUpDate = true;
                }
                else
                {
                    currentGameIndex = 0;
                    doUpDate = true;
                }
            }

            if (doUpDate)
            {
                // MainGrid is cleared and refilled only when crossing between Stroop and the Q&A
                // host. Moving between Q&A games keeps the same child and only calls SetGame.
                if (currentGameIndex == 0)
                {
                    if (!MainGrid.Children.Contains(MyStroop))
                    {
                        MainGrid.Children.Clear();
                        MainGrid.Children.Add(MyStroop);
                    }
                }
                else
                {
                    if (MainGrid.Children.Contains(MyStroop))
                    {
                        MainGrid.Children.Clear();
                        MainGrid.Children.Add(MyQandA);
                    }
                    // Converts the shared index to the Q&A game's zero-based index: index 1
                    // selects game 0.
                    MyQandA.SetGame(currentGameIndex - 1);
                }
                // Refreshes HeaderH1 because its text depends on which game is now shown.
                this.HandleLanguageChanged(this, EventArgs.Empty);
            }


        }

        private int currentGameIndex = 0;


        public void Reset()
        {
            // InvokeAsync queues the overlay updates on the control's dispatcher, so they run on
            // the UI thread whichever thread calls Reset.
            this.Dispatcher.InvokeAsync(() => {
                // The warning is hidden only when the ergometer option is set; BuyFirst is hidden
                // only when the CognitiveTests upgrade is installed.
                this.InitWarning.Visibility = OptionsManagement.IsBicycleErgometer ? Visibility.Collapsed : Visibility.Visible;
                this.BuyFirst.Visibility = (Upgrades.Instance.AvailableUpgrades[Upgrades.AvailablePackage.CognitiveTests].IsInstalled()) ? Visibility.Collapsed : Visibility.Visible;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public bool DoGUIBack()
        {
            return false;
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            return;
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.BuyFirst.SetTitle(GuiHelper.GetString("CognitiveFunctions"));
            this.WarningHeader.Text = GuiHelper.GetString("CognitiveFunctions");
            this.Warning.Text = GuiHelper.GetString("WarningCognitive");
            // The Q&A game supplies its own header, while Stroop uses a fixed localized string.
            if (MainGrid.Children.Contains(MyQandA))
            {
                this.HeaderH1.Text = MyQandA.GetHeader();
            }
            else
            {
                this.HeaderH1.Text = GuiHelper.GetString("Stroop");
            }
        }
    }
}
