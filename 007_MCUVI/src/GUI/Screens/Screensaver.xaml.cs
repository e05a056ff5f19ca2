/*
 * Shows a screensaver image, using a user-chosen picture file when PersonalisationSettings names
 * one and otherwise a language-specific background from the control's resources. Screensaver
 * changes, screensaver clearing and language changes all lead to HandleLanguageChanged, which
 * reloads the header text and the picture on the UI thread. ScreenSaverLocation gives a pack URI
 * for the built-in background, chosen by language.
 */
using MCU_VI.Logic.Control;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Service;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;

using MCU_VI.Logic;

namespace MCU_VI.GUI.Screens
{
    public sealed partial class Screensaver : UserControl, IGuiDialog
    {
        public Screensaver()
        {
            InitializeComponent();
            // All three subscriptions reuse HandleLanguageChanged, so any of them refreshes both
            // the text and the image. The direct call fills the screen at construction.
            PersonalisationSettings.ScreensaverChanged += Personalisation_ScreensaverChanged;
            PersonalisationSettings.Clearsreensaver += Personalisation_Clearsreensaver;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
        }

        private void Personalisation_Clearsreensaver(object sender, EventArgs e)
        {
            this.HandleLanguageChanged(this, new EventArgs());
        }

        private void Personalisation_ScreensaverChanged(object sender, EventArgs e)
        {
            this.HandleLanguageChanged(this, new EventArgs());
        }

        public void DisableScreensaver()
        {
        }

        public void ActivateScreensaver()
        {
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
        }

        public void Reset()
        {
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // Calls from another thread are re-posted to the dispatcher thread and return at once,
            // because the WPF elements below may only be touched there.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    this.HandleLanguageChanged(sender, e);
                });
                return;
            }

            Header.Text = GuiHelper.GetString("ScreenSaverHeader");
            string P_fullname = PersonalisationSettings.PathOwnerScreensaver;
            if (P_fullname != null)
            {
                Uri uri = new Uri(P_fullname);
                try
                {
                    // OnLoad reads the whole picture during EndInit, so the stream can be closed
                    // when the using block ends. Freeze makes the bitmap immutable before it is
                    // assigned.
                    using (FileStream stream1 = new FileStream(P_fullname, FileMode.Open, FileAccess.Read))
                    {
                        BitmapImage logo = new BitmapImage();
                        logo.BeginInit();
                        logo.CacheOption = BitmapCacheOption.OnLoad;
                        logo.StreamSource = stream1;
                        logo.EndInit();
                        logo.Freeze();

                        MySaverImage.Source = logo;
                        this.UpdateLayout();
                    }
                }
                catch (Exception e1)
                {
                    // Any failure opening or decoding the file deletes it. The image and
                    // background set earlier stay as they were.
                    File.Delete(P_fullname);
                }
            }
            else
            {
                MySaverImage.Source = null;
                // Only en picks the en brush; every other language uses the de brush.
                MyMain.Background = DisplayOptionsManagement.GetInstance.CurrentLanguage == DisplayOptionsManagement.Language.en ? (ImageBrush)this.Resources["en"] : (ImageBrush)this.Resources["de"];
            }

        }

        public static string ScreenSaverLocation
        {
            get
            {
                // Only de picks bgScreenSaver.jpg; any other language, en included, gets the _en
                // file.
                return DisplayOptionsManagement.GetInstance.CurrentLanguage == DisplayOptionsManagement.Language.de
                    ? "pack://application:,,,/Assets/General/bgScreenSaver.jpg"
                    : "pack://application:,,,/Assets/General/bgScreenSaver_en.jpg";
            }
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
