/*
 * One row in the search results. SetProfile binds a profile and shows its default name, favorite
 * star and export checkbox. A tap on the star toggles the favorite, reports it to
 * ProfileManagement and saves the profile file if it has a location. A tap anywhere else raises
 * ProfileSelected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for SearchKeyboardLine.xaml
    /// </summary>
    public partial class SearchKeyboardLine : UserControl, IGuiDialog
    {
        /// <summary>
        /// Set by SetProfile; Release reads it, so the row needs a profile before it can take taps.
        /// </summary>
        internal BasicProfile MyProfile;

        public event EventHandler<SearchKeyBoard.ProfileSelectedEventArgs> ProfileSelected;

        public SearchKeyboardLine()
        {
            this.InitializeComponent();
        }

        public bool DoGUIBack()
        {
            return false;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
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
            if (GuiHelper.IsPointInControl(p, this.bStar))
            {
                // The flag is flipped on the profile itself and then given to ProfileManagement
                // and the star image, so all three agree.
                this.MyProfile.IsFavorite = !this.MyProfile.IsFavorite;
                ProfileManagement.Instance.SetIsFavorite(this.MyProfile);
                this.bStar.Background = this.MyProfile.IsFavorite ? (System.Windows.Media.ImageBrush)this.Resources["StarSelected"] : (System.Windows.Media.ImageBrush)this.Resources["StarUnselected"];

                // Only profiles with a file location are saved; others keep the change in memory
                // only.
                if (this.MyProfile.FileLocation != null &&
                    this.MyProfile.FileLocation != "")
                {
                    this.MyProfile.Save(this.MyProfile.FileLocation, true, true);
                }
            }
            else
            {
                this.ProfileSelected?.Invoke(this, new SearchKeyBoard.ProfileSelectedEventArgs(this.MyProfile));
            }
        }

        public void Reset()
        {
        }

        public bool IsSelected
        {
            get
            {
                // SetProfile sets IsChecked to false, so Value is defined for every row that
                // ActSearch creates.
                return this.cbSelected.IsChecked.Value;
            }
        }

        /// <summary>
        /// To set the profile
        /// </summary>
        /// <param name="b">New profile</param>
        internal void SetProfile(BasicProfile b)
        {
            this.cbSelected.IsChecked = false;
            // Special profiles get no visible checkbox, so they stay unchecked and are never
            // exported.
            this.cbSelected.Visibility = b.SpecialProfileIndicator == BasicProfile.SpecialProfile.None ? Visibility.Visible : Visibility.Collapsed;

            this.MyProfile = b;

            this.tProfileInfo.Text = b.DefaultName;
            this.bStar.Background = b.IsFavorite ? (System.Windows.Media.ImageBrush) this.Resources["StarSelected"] : (System.Windows.Media.ImageBrush) this.Resources["StarUnselected"];
        }
    }
}
