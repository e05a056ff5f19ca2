/*
 * Splash screen dialog that shows the software version and localized texts, refreshing them on
 * language change events, which are moved onto the UI thread. StartAnimation shows and starts the
 * dots animation, and Hide stops it. A release near the top-left corner after five minutes calls
 * the main window's ShowOverandOut.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Screens
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : UserControl , IGuiDialog
    {
        /// <summary>
        /// Set once in the constructor, and Release measures elapsed time from it.
        /// </summary>
        DateTime Start;
        public Splash()
        {
            InitializeComponent();
            
            Start = DateTime.Now;
            // Subscribed before the direct call below, so that later language changes also refresh
            // the texts.
            DisplayOptionsManagement.GetInstance.LanguageChanged += GetInstance_LanguageChanged;
            Version.Text = OptionsManagement.SoftwareVersion;
            GetInstance_LanguageChanged(this, new EventArgs());
        }
        public void Hide()
        {
            MyDots.EndAnimation();
        }

        public bool DoGUIBack()
        {
            return false ;
        }

        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er)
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
        }

        public void Release(Point p)
        {  
            // For example, a release at (50, 80) six minutes after construction triggers this,
            // while the same point at four minutes does nothing.
            if (DateTime.Now.Subtract(Start).TotalMinutes > 5 && p.X < 100 && p.Y < 100
                 && MainWindow.MyWindow != null)
            {
                MainWindow.MyWindow.ShowOverandOut("Splash does not fade away");
            }
        }

        public void Reset()
        {
        }

        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            // The event may fire on another thread, so the handler re-invokes itself synchronously
            // on the UI thread and returns.
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.Invoke(()=> GetInstance_LanguageChanged(sender, e));
                return;
            }
            SplashText.Text = GuiHelper.GetString("Splash");
            VersionText.Text = GuiHelper.GetString("SWVersion");
            this.InvalidateVisual();
        }

        internal void StartAnimation()
        {
            MyDots.Visibility = Visibility.Visible;
            MyDots.StartAnimation();
        }
    }
}
