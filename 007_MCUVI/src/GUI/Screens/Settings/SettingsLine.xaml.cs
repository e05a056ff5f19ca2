/*
 * Shows one settings row made of an optional icon, a header, optional detail text and a checkbox
 * that can be hidden. Callers set it up with SetAppearance and SetSelectable, filter rows with
 * CheckAgainstSearchString and listen to CheckChanged. The press, release, reset, keyboard and
 * language handlers are empty.
 */
using MCU_VI.Logic.Control;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Screens.Settings
{
    public partial class SettingsLine : UserControl, IGuiDialog
    {
        private int MyListNo;
        public event EventHandler CheckChanged;
        public SettingsLine()
        {
            InitializeComponent();
            this.cbSelected.Checked += CbSelected_Checked;
            // Checked and Unchecked share one handler, so CheckChanged fires on every change of
            // state in either direction.
            this.cbSelected.Unchecked += CbSelected_Checked;
        }

        private void CbSelected_Checked(object sender, RoutedEventArgs e)
        {
            CheckChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Implementation of IGuiDialog

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(Object sender, EventArgs e)
        {
        }



        public void KeyboardInput(Key key, Boolean isDown = true) {
        }

        public bool isChecked
        {
            get
            {
                // A collapsed checkbox counts as unchecked even when it holds true, as it does
                // after SetSelectable(false, true).
                if (cbSelected.Visibility == Visibility.Visible)
                { return cbSelected.IsChecked.Value; }
                else return false;
            }
        }

        public void SetSelectable(bool isSelectable, bool isSelected)
        {
            this.cbSelected.Visibility = isSelectable ? Visibility.Visible : Visibility.Collapsed;
            this.cbSelected.IsChecked = isSelected;
        }



        public bool CheckAgainstSearchString(string search)
        {
            // Only the row texts are lowercased, so the caller must pass a lowercase search;
            // "Wifi" never matches a header of "Wifi settings".
            if (  (Detail.Text.ToLower().Contains(search) )|| (Header.Text.ToLower().Contains(search) ) )
            {return true;}
            return false;
        }

        public int ListNo {
            get { return MyListNo; }
        }


        public void SetAppearance(ImageSource image,string header,string detail = "", int listno = 0)
        {
            // ListNo returns this number, which is 0 when the caller omits it.
            MyListNo=listno;
            Icon.Source=image;
            Icon.Visibility=image==null ? Visibility.Collapsed : Visibility.Visible;
            Header.Text=header;
            Detail.Text=detail;
            // Only an exact empty string hides the detail, so a detail of " " stays visible.
            Detail.Visibility=detail ==""?Visibility.Collapsed :Visibility.Visible;
        }


        public void Press(System.Windows.Point p)
        {
        }

        public void Release(System.Windows.Point p)
        {
        }

        public void Reset()
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }


        #endregion





    }
}
