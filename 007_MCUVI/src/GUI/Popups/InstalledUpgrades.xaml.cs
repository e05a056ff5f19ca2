/*
 * Lists one row for each value of the upgrade package enum and shows a detail panel for the row
 * whose info is requested. The constructor subscribes to language changes and runs that handler
 * once, and the handler ends by calling Reset, which rebuilds every row. Release does the hit
 * testing for the whole popup: the OK button raises Done, a touch in the scroll area is mapped to
 * a row by its height, and while the detail panel is open only its own OK button responds.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic für InstalledUpgrades.xaml
    /// </summary>
    public partial class InstalledUpgrades : UserControl, IGuiDialog
    {
        
        public event EventHandler Done;
        /// <summary>
        /// Row whose details the info panel shows; it is null until a row raises ShowInfo and again
        /// after each Reset.
        /// </summary>
        private UpgradeLine CurrentInfo;

        public InstalledUpgrades()
        {
            InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Called once by hand so the texts and rows exist before the first change; with
            // CurrentInfo still null, the detail refresh is skipped.
            HandleLanguageChanged(this, null);
        }

        public void Press(Point p)
        {         
        }
        public void Release(Point p)
        {
            // OK and the row list ignore touches while the info panel covers them, so a press
            // cannot close the popup behind the panel.
            if (GuiHelper.IsPointInControl(p, Ok,false) && !InfoGrid.IsVisible)
            {
                if (Done != null)
                    Done(this, EventArgs.Empty);
                return;
            }
            
            if (GuiHelper.IsPointInControl(p, MyOptionsContainer,false) && !InfoGrid.IsVisible)
            {
                Point TopLeft = new Point(0, 0);
                // The container's top-left corner is converted to main window coordinates and
                // divided by the GUI scale, so it matches the unscaled touch point.
                Point TLtransformed = MyOptionsContainer.TransformToVisual(Application.Current.MainWindow).Transform(TopLeft);
                TLtransformed.X = TLtransformed.X / GuiHelper.ScaleFactor;
                TLtransformed.Y = TLtransformed.Y / GuiHelper.ScaleFactor;
                // The first row ends 67 units of row height plus 8 of margin below the container
                // top; a top at 100 gives a first limit of 175.
                int top = (int)TLtransformed.Y + 67 + 8;

                for (int i = 0; i < MySettings.Children.Count; i++)
                {
                    // Adding the scroll offset turns the touch into list coordinates. With top 100
                    // and no scrolling, y 150 is below 175 and hits row 0. For y 200, a visible
                    // row 0 moves the limit to 252, so row 1 gets it. A hidden row leaves the
                    // limit unchanged, so the next visible row gets its touches.
                    if ((p.Y + (int)MyOptionsContainer.VerticalOffset) < top)
                    {
                        UpgradeLine l = (UpgradeLine)MySettings.Children[i];
                        if (l.Visibility == Visibility.Visible)
                        {
                            l.Release(p);
                            return;
                        }
                    }
                    if (MySettings.Children[i].IsVisible)
                    {
                        // Only visible rows take up height, hence the step of 77 units per shown
                        // row.
                        top += 77;// the next optionline
                    }
                }
                return;
            }

            if (InfoGrid.IsVisible && GuiHelper.IsPointInControl(p, OkInfo,false))
            {
                InfoGrid.Visibility = Visibility.Hidden;
                return;
            }
        }

        private void MySettings_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = false;
        }

        public void Reset()
        {
            CurrentInfo = null;
            MySettings.Children.Clear();
            InfoGrid.Visibility = Visibility.Hidden;
            // One row per enum value, in enum order; the old rows are cleared first, so repeated
            // calls never duplicate rows.
            foreach (var p in Enum.GetValues(typeof(Upgrades.AvailablePackage)))
            {
                UpgradeLine ul = new UpgradeLine();
                ul.ShowInfo += Ul_ShowInfo;
                ul.Margin = new Thickness(5);
                ul.SetUpgrade((Upgrades.AvailablePackage)p);
                MySettings.Children.Add(ul);
            }
        }

        private void Ul_ShowInfo(object sender, EventArgs e)
        {
            UpgradeLine ul = (UpgradeLine)sender;
            CurrentInfo = ul;
            // The clicked row's package is the key into the upgrade table for the name, the text
            // and the install state.
            InfoName.Text = Upgrades.Instance.AvailableUpgrades[ul.Package].GetName();
            InfoText.Text = Upgrades.Instance.AvailableUpgrades[ul.Package].GetInfoText();
            // The concatenation belongs only to the not-installed branch: installed shows one
            // line, otherwise the note, a blank line, the contact text and the serial number
            // option follow.
            ContactDetails.Text = Upgrades.Instance.AvailableUpgrades[ul.Package].IsInstalled() ? GuiHelper.GetString("UpgradeIsInstalled"):GuiHelper.GetString("UpgradeIsNotInstalled")+ Environment.NewLine  +Environment.NewLine+ GuiHelper.GetString("ContactDetails")+Environment.NewLine + OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString)).ValueToString();
            InfoGrid.Visibility = Visibility.Visible;
        }

        public bool DoGUIBack()
        {
            if (Done != null)
                Done(this, EventArgs.Empty);
            return true;
        }
        public void KeyboardInput(Key key, bool isDown = true)
        { 
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            if (InfoGrid.Visibility == Visibility.Visible && CurrentInfo != null)
            {
                // Unlike the text built in Ul_ShowInfo, this one omits the not-installed note.
                ContactDetails.Text = Upgrades.Instance.AvailableUpgrades[CurrentInfo.Package].IsInstalled() ? GuiHelper.GetString("UpgradeIsInstalled") : GuiHelper.GetString("ContactDetails") + Environment.NewLine + OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString)).ValueToString();
            }
            UpgradesHeader.Text = GuiHelper.GetString("InstalledUpgradesHeader");
            tOK.Text = GuiHelper.GetString("OK");
            // Reset runs last, so it hides the info panel, clears CurrentInfo and rebuilds every
            // row after each language change.
            Reset();
        }

    }
}
