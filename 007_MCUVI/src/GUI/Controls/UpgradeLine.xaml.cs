/*
 * A row control for one upgrade package: SetUpgrade stores the package, then on the dispatcher
 * sets a localized header and an installed or dollar icon from its install state. Releasing the
 * row raises ShowInfo for listeners.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static MCU_VI.Logic.Service.Upgrades;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for UpgradeLine.xaml
    /// </summary>
    public partial class UpgradeLine : UserControl, IGuiDialog
    {
        public UpgradeLine()
        {
            InitializeComponent();
        }

        private AvailablePackage myPackage;

        public AvailablePackage Package { get { return this.myPackage; } }

        public event EventHandler ShowInfo;

        public void SetUpgrade(AvailablePackage package)
        {
            this.myPackage = package;
            // InvokeAsync queues the UI work, so Package is set at once but the header and icon
            // update later.
            this.Dispatcher.InvokeAsync(()=> {
                // The string key is built from package.ToString() wrapped in "Upgrade_" and
                // "_Header".
                this.Header.Text = GuiHelper.GetString("Upgrade_" + package.ToString() + "_Header");
                this.Icon.Source= Instance.AvailableUpgrades[package].IsInstalled() ? 
                                (System.Windows.Media.ImageSource)Resources["ImageInstalled"]: 
                                (System.Windows.Media.ImageSource)Resources["ImageDollar"];
            });
            
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // Only a release raises ShowInfo, since Press is empty; with no subscribers nothing
            // happens.
            if (this.ShowInfo != null) { this.ShowInfo(this, EventArgs.Empty); }
       
          
        }

        public void Reset()
        {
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
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
        }
    }
}
