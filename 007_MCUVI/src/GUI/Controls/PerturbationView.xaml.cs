/*
 * Shows perturbation profiles as a panel of buttons, each with a caption, a small profile curve
 * and an abort mark, and starts or stops a profile through touch points, keyboard shortcuts or
 * button clicks. The constructor subscribes to events from Perturbation, the language options and
 * RMControl, and the rebuilds those events trigger are queued on the dispatcher, where
 * UpdateProfileList clears the panel and regenerates it from Perturbation.Instance.
 * Instance_IsRunningChanged then recolours the borders and shows the abort mark by matching each
 * button's Tag against the running profile. The view builds its buttons with hit testing off, so
 * touch arrives as points through Press and Release, which map the point into the scroller to find
 * the button. While the BuyFirst upgrade overlay, toggled by Reset, is visible, all touch handling
 * is ignored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for PerturbationView.xaml
    /// </summary>
    public partial class PerturbationView : UserControl, IGuiDialog
    {
        /// <summary>
        /// Shared brushes and font for every button that UpdateProfileList builds;
        /// BackGroundNeutral is both the idle border colour and the abort mark's colour.
        /// </summary>
        private static SolidColorBrush BackGroundPolyLine = new SolidColorBrush(Color.FromArgb(255, 251, 251, 251));
        private static SolidColorBrush BackGroundNeutral = new SolidColorBrush(Color.FromArgb(136, 124, 135, 143));
        private Brush EndBrush = new SolidColorBrush(Color.FromArgb(255, 234, 99, 29)) as Brush;
        private static FontFamily fam = new FontFamily("Arial");
        public event EventHandler RequestPerturbation;
        public PerturbationView()
        {
            InitializeComponent();

            Perturbation.Instance.IsRunningChanged += Instance_IsRunningChanged;
            // Built with hit testing off and no click handler, so these buttons react only through
            // Release, not through their own Click event.
            UpdateProfileList(WrapButtons, new RoutedEventHandler(B_PreviewMouseUp), false, null,true,true);
            Perturbation.Instance.ProfilesChanged += Instance_ProfilesChanged;
            
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());

            Logic.Control.RMControl.GetInstance.CurrentProfileStateChanged += GetInstance_CurrentProfileStateChanged;
        }

        private void GetInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            // Rebuilds the list only on a Paused to Running transition while the running direction
            // is not forward; every other state change leaves the buttons as they are.
            if (e.NewState == ProfileState.Running
                &&e.OldState == ProfileState.Paused
                &&!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                // Called from RMControl's event, so the rebuild is queued on the dispatcher, which
                // owns the panel.
                this.Dispatcher.InvokeAsync(() =>
                {
                    UpdateProfileList(WrapButtons, new RoutedEventHandler(B_PreviewMouseUp), false, null,true,true);
                });
            }
        }

        private void Instance_IsRunningChanged(bool isRunning)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                // The cast holds because UpdateProfileList adds only Buttons to this panel.
                foreach (Button B in this.WrapButtons.Children)
                {
                    bool isRunningProfile = false;
                    if (isRunning)
                    {
                    
                        // Tag holds a boxed int (set in UpdateProfileList), so it must be unboxed
                        // as int before narrowing to byte; a direct (byte) cast of the boxed value
                        // would throw InvalidCastException.
                        if (Perturbation.Instance.IsRunningProfile((byte)(int)B.Tag))
                        {
                            B.SetValue(Button.BorderBrushProperty, GuiHelper.BrushHRRed);
                            isRunningProfile = true;
                        }
                        else
                        {
                            B.SetValue(Button.BorderBrushProperty, BackGroundNeutral);
                        }
                    }
                    else
                    {
                        B.SetValue(Button.BorderBrushProperty, BackGroundNeutral);
                    }
                    if (B.Content is Grid)
                    {
                        foreach (UIElement E in (B.Content as Grid).Children)
                        {
                            // Finds the abort mark by the Name "AbortX" given to it when the
                            // button was built.
                            if (E is TextBlock && (E as TextBlock).Name == "AbortX")
                            {
                                E.Visibility = (isRunningProfile)?Visibility.Visible:Visibility.Collapsed;
                            }
                        }
                    }
                }
            });
        }
        void Instance_ProfilesChanged(object sender, EventArgs e)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                UpdateProfileList(WrapButtons, new RoutedEventHandler(B_PreviewMouseUp), false, null, true,true);
            });

        }
        /// <summary>
        /// Static so other views can fill their own panels; the panel is cleared first, so each
        /// call fully replaces its contents. Profiles whose Creator is "Idle" are skipped when
        /// hideUnSetProfiles is true, and the click handler is attached only when hitTestEnabled is
        /// true.
        /// </summary>
        public static void UpdateProfileList(WrapPanel panelToAdd, RoutedEventHandler handler, bool hitTestEnabled, RoutedEventHandler SetShortCutHandler,bool hideUnSetProfiles,bool respectRunningDirection)
        {
            List<int> profileIDs = Perturbation.Instance.GetProfileList();
            panelToAdd.Children.Clear();
            foreach (int id in profileIDs)
            {
                BasicProfile profile = Perturbation.Instance.GetProfile((byte)id);
                if (profile.Creator=="Idle" && hideUnSetProfiles)
                {
                    continue;
                }
                int WIDTH = 310;
                Button B = new Button();
                B.IsHitTestVisible = hitTestEnabled;
                TextBlock text = new TextBlock();
                // Caption example: no shortcut, id 3 and an empty DefaultName give "[n/a] 3 - "
                // followed by the localized EmptyProfile text.
                text.Text = "[" + ((profile.PerturbationShortCut==null)?"n/a":profile.PerturbationShortCut.ToString())  + "] " + id.ToString() + " - " + ((profile.DefaultName == "") ? GuiHelper.GetString("EmptyProfile") : profile.DefaultName);
                text.TextTrimming = TextTrimming.CharacterEllipsis;
                // Layout sizes derive from WIDTH = 310: the text is capped at 305, the curve
                // border is 304 by 50, and the curve itself is drawn into 300 by 47.
                text.MaxWidth = WIDTH - 5;
                text.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                text.FontFamily = fam;
                text.FontStretch = FontStretches.Condensed;
                text.FontSize = 20;
                text.VerticalAlignment = VerticalAlignment.Bottom;
                text.Margin = new Thickness(0, 0, 0, 6);
                
                Grid bContent = new Grid();
                bContent.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                bContent.VerticalAlignment = VerticalAlignment.Stretch;
                bContent.Width = WIDTH;
                bContent.Height = 80;
                bContent.Children.Add(text);                
                Border b = new Border();
                b.BorderBrush = BackGroundPolyLine;
                b.BorderThickness = new Thickness(0);
                b.CornerRadius = new CornerRadius(0);
       
                b.Background = BackGroundPolyLine;
                Polyline p = new Polyline();
                p.Stroke = GuiHelper.BrushSpeed;
                p.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                p.HorizontalAlignment = System.Windows.HorizontalAlignment.Center	;
                p.StrokeThickness = 2;
                profile.GetProfileLine(p, WIDTH-10, 47);
                p.Margin = new Thickness(0, 3, 0, 0);               
                b.Child = p;
                b.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                b.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                b.Width = (WIDTH - 6);
                b.Height = 50;                
                bContent.Children.Add(b);                
                B.IsHitTestVisible = hitTestEnabled;
                TextBlock ax = new TextBlock();
                // The name is what Instance_IsRunningChanged searches for to toggle this mark.
                ax.Name = "AbortX";
                ax.Text = "X";
                ax.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                ax.FontFamily = fam;
                ax.FontWeight = FontWeights.Bold;
                ax.Foreground = BackGroundNeutral;
                ax.FontStretch = FontStretches.Condensed;
                ax.FontSize = 30;
                // Starts hidden; it is shown only when Instance_IsRunningChanged finds this
                // button's profile running.
                ax.Visibility = Visibility.Hidden;
                ax.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                ax.Margin = new Thickness(0, 1, 9, 0);
                bContent.Children.Add(ax);
                
                B.Content = bContent;
                B.Width = WIDTH;
                    
                    B.Foreground = Brushes.White;
                    B.Style = (Style)System.Windows.Application.Current.Resources["Flat"];
                    B.FontFamily= new FontFamily("Arial");
                    B.FontStretch= FontStretches.Condensed;
                    B.FontSize=20;
                    B.Height=85;
                    B.BorderThickness = new Thickness(4);
               
                
                B.IsHitTestVisible = hitTestEnabled;
                B.Margin=new Thickness(5);
                panelToAdd.Children.Add(B);
                // Stores the profile id as an int; every reader unboxes it to int before
                // converting to byte.
                B.Tag = id;
                if (hitTestEnabled)
                {
                    B.Click += handler;
                }
            }

        }

        /// <summary>
        /// Works as a toggle: pressing the running profile's button stops it, and pressing any
        /// other button starts that profile. It is used both as the Click handler and directly from
        /// Release.
        /// </summary>
        void B_PreviewMouseUp(object sender, RoutedEventArgs e)
        {
            
            if (Perturbation.Instance.IsRunningProfile((byte)(int)((Button)sender).Tag))
            {
                Perturbation.Instance.Stop(true);
            }
            else
            {
                Perturbation.Instance.StartProfile((byte)(int)((Button)sender).Tag);
            }
        }

        #region IGuiDialog Members

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {}

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // Besides the texts, the header wording depends on whether the quick perturbation
            // control is visible.
            this.BuyFirst.SetTitle(GuiHelper.GetString("Upgrade_" + Logic.Service.Upgrades.AvailablePackage.Perturbation.ToString() + "_Header"));
            this.PerturbationHeader.Text = GuiHelper.GetString((this.MyQuickPerturbation.Visibility==Visibility.Visible)?"PerturbationHeaderQuick":"PerturbationHeader");
            cbResetSpeed.Content = GuiHelper.GetString("AfterPerturbationBackToSpeed");
            // The list is rebuilt as well, so that button captions pick up the localized
            // EmptyProfile text.
            this.Dispatcher.InvokeAsync(() =>
            {
                UpdateProfileList(WrapButtons, new RoutedEventHandler(B_PreviewMouseUp), false, null,true,true);
            });
        }

        /// <summary>
        /// isDown is not consulted, so every call, press or release, reaches the shortcut lookup.
        /// </summary>
        public void KeyboardInput(Key key,bool isDown = true)
        {
           
            Perturbation.Instance.StartProfileWithShortCut(key);
        }

        /// <summary>
        /// All touch actions are taken in Release; Press does no further work either way.
        /// </summary>
        public void Press(Point p)
        {
            if (this.BuyFirst.IsVisible)
            {
                return;
            }
            

        }
        /// <summary>
        /// Resets both the quick control and this view (which re-checks the upgrade overlay) before
        /// the header is set to match the new mode.
        /// </summary>
        public void SetQuickPerturbationMode(bool enable)
        {
            MyQuickPerturbation.Visibility = (enable) ? Visibility.Visible : System.Windows.Visibility.Collapsed;
            MyQuickPerturbation.Reset();
            this.Reset();
            this.PerturbationHeader.Text = GuiHelper.GetString((this.MyQuickPerturbation.Visibility == Visibility.Visible) ? "PerturbationHeaderQuick" : "PerturbationHeader");
        }
        public void SetPerturbationState(bool allowed)
        {
            if (!allowed)
            {
                Perturbation.Instance.SetPerturbationState(Perturbation.PerturbationStateEnum.NotAllowed);
                return;
            }
                 Perturbation.Instance.SetPerturbationState(Perturbation.PerturbationStateEnum.Allowed);
        }
        /// <summary>
        /// Hit tests run in a fixed order: the quick perturbation control if visible, then the
        /// reset-speed checkbox, then the profile scroller. The first match handles the point and
        /// stops the search.
        /// </summary>
        public void Release(Point p)
        {
            if (this.BuyFirst.IsVisible)
            {
                return;
            }
            if (GuiHelper.IsPointInControl(p, MyQuickPerturbation) && MyQuickPerturbation.IsVisible)
            {
                this.MyQuickPerturbation.Release(p);
                return;
            }
            if (GuiHelper.IsPointInControl(p, cbResetSpeed))
            {
              // The checkbox is toggled here in code rather than by its own click, and its new
              // state is copied into Perturbation right away.
              cbResetSpeed.IsChecked  =!cbResetSpeed.IsChecked.Value;
              Perturbation.Instance.SetLastSpeedValueAtEnd = (bool)cbResetSpeed.IsChecked;
              return;
            }
            if (GuiHelper.IsPointInControl(p, MyScroller))
            {
                Point ScrollPoint = new Point(0, 0);
                // Converts the scroller's origin to main-window coordinates and divides by
                // ScaleFactor to match the units of p. For example, an origin at (200,100) with
                // ScaleFactor 2 becomes (100,50), and p = (130,80) becomes the scroller-relative
                // point (30,30).
                Point SPp = MyScroller.TranslatePoint(ScrollPoint, Application.Current.MainWindow);
                SPp.X = SPp.X / GuiHelper.ScaleFactor;
                SPp.Y = SPp.Y / GuiHelper.ScaleFactor;
                double zW = p.X - SPp.X;
                double zH = p.Y - SPp.Y;
                for(int i=0;i<WrapButtons.Children.Count;i++)
                {
                    Button b = (Button)WrapButtons.Children[i];
                    if (GuiHelper.IsPointInControl(new Point(zW, zH), b, true, MyScroller))
                    {
                        // The first button that contains the point ends the search; if it is not
                        // visible, nothing is started or stopped.
                        if (b.Visibility != Visibility.Visible) break;
                        B_PreviewMouseUp(b, new RoutedEventArgs());
                        break;
                    }
                }
            }
           
        }
        /// <summary>
        /// Queued on the dispatcher so it can be called from any thread. It shows the BuyFirst
        /// overlay when the Perturbation package is not installed and hides it otherwise, and that
        /// overlay gates Press and Release.
        /// </summary>
        public void Reset()
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                if (!Upgrades.Instance.AvailableUpgrades[MCU_VI.Logic.Service.Upgrades.AvailablePackage.Perturbation].IsInstalled())
                {
                    this.BuyFirst.Visibility = Visibility.Visible;
                    return;
                }
                this.BuyFirst.Visibility = Visibility.Hidden;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Always returns false; this view takes no back action of its own.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }

        #endregion
    }
}
