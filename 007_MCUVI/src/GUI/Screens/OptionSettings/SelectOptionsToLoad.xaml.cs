/*
 * Dialog control where the user picks which option groups to import: free, owner and manufacturer.
 * SetAccess and Reset store the access flags and call ActAccess, which swaps the lock images and
 * texts and shows or hides the owner row. Touch input arrives through Release, which hit-tests the
 * point and raises one of four events. The host handles the password prompts, the load and the
 * abort. Keyboard, press and back input do nothing here.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MCU_VI.Logic.Control;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Screens.OptionSettings
{
    public sealed partial class SelectOptionsToLoad : UserControl, IGuiDialog
    {
        /// <summary>
        /// These are public fields, so assigning them directly does not refresh the display;
        /// ActAccess runs only through SetAccess and Reset.
        /// </summary>
        public bool OwnerAccess = false;
        public bool ManufacturerAccess = false;
        public bool ShowOwner = true;

        public SelectOptionsToLoad()
        {
            InitializeComponent();

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Called once right away so the texts are filled before any language change event
            // arrives.
            HandleLanguageChanged(this, new EventArgs());
        }

        public event EventHandler ShowManufacturerPassword;
        public event EventHandler ShowOwnerPassword;
        public event EventHandler DoLoad;
        public event EventHandler AbortLoad;

        #region IGuiDialog Members

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }

        #endregion

        /// <summary>
        /// Writes the generic text for each row, which replaces the access-specific texts set by
        /// ActAccess until SetAccess or Reset runs again.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("SelectOptionsToImport");
            FreeText.Text = GuiHelper.GetString("FreeText");
            OwnerText.Text = GuiHelper.GetString("OwnerText");
            ManufacturerText.Text = GuiHelper.GetString("ManufacturerText");
            Abortext.Text = GuiHelper.GetString("Abort");
        }

        public void Press(System.Windows.Point p)
        {
        }

        public void SetAccess(bool owner, bool manufacturer, bool showOwner = true)
        {
            OwnerAccess = owner;
            ManufacturerAccess = manufacturer;
            ShowOwner = showOwner;
            ActAccess();
        }

        private void ActAccess()
        {
            // The owner row shows as open when either flag is set, so manufacturer access alone
            // unlocks both rows.
            if (OwnerAccess || ManufacturerAccess) //if ManufacturerAccess is true OwnerAccess is automatically true
            {
                LockOwner.Background = (ImageBrush)(Resources["BigLockOpen"]);
                OwnerText.Text = GuiHelper.GetString("ImportOwnerOptionsUnlocked");
            }
            else
            {
                LockOwner.Background = (ImageBrush)(Resources["BigLockClosed"]);
                OwnerText.Text = GuiHelper.GetString("ImportOwnerOptionsLocked");
            }

            if (ManufacturerAccess)
            {
                LockManufacturer.Background = (ImageBrush)(Resources["BigLockOpen"]);
                ManufacturerText.Text = GuiHelper.GetString("ImportManufacturerOptionsUnlocked");
            }
            else
            {
                LockManufacturer.Background = (ImageBrush)(Resources["BigLockClosed"]);
                ManufacturerText.Text = GuiHelper.GetString("ImportManufacturerOptionsLocked");
            }
            FreeText.Text = GuiHelper.GetString("ImportFreeOptionsUnlocked");
            
            // Release also checks IsVisible, so a collapsed owner row cannot raise the owner
            // password event.
            StackOwner.Visibility = ShowOwner ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Release(System.Windows.Point p)
        {
            // The checks run in order and the first hit wins. A locked row takes the tap and asks
            // for a password, while an unlocked row falls through to the Abort and Ok checks. With
            // OwnerAccess true, a tap on the owner row raises nothing unless it also lies inside
            // Abort or Ok.
            if (!OwnerAccess && GuiHelper.IsPointInControl(p, StackOwner, false) && StackOwner.IsVisible)
            {
                ShowOwnerPassword(this, new EventArgs());
            }
            else if (!ManufacturerAccess && GuiHelper.IsPointInControl(p, StackManufacturer, false))
            {
                ShowManufacturerPassword(this, new EventArgs());
            }
            else if (GuiHelper.IsPointInControl(p, Abort, false))
            {
                // The abort and load events are null-checked, so the host may leave them
                // unsubscribed.
                if (AbortLoad != null)
                    AbortLoad(this, new EventArgs());
            }
            else if (GuiHelper.IsPointInControl(p, Ok, false))
            {
                if (DoLoad != null)
                    DoLoad(this, new EventArgs());
            }
        }

        /// <summary>
        /// Clears both flags but keeps ShowOwner as it was.
        /// </summary>
        public void Reset()
        {
            OwnerAccess = false;
            ManufacturerAccess = false;
            ActAccess();
        }

        #region IGuiDialog Members

        public void KeyboardInput(Key key, bool isDown = true)
        {

        }

        public bool DoGUIBack()
        {
            return false;
        }

        #endregion
    }
}
