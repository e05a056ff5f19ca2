/*
 * Static helpers shared by the GUI. The static constructor builds common brushes, a font, a number
 * format with "." as decimal separator and a ResourceManager for the "MCU_VI.Texts" resources.
 * GetString looks texts up in the current culture and falls back to English. Other helpers open
 * file and folder dialogs and map keyboard keys to the text an input field should receive. The
 * class also raises app-wide popup and closing events and hit-tests points against element bounds,
 * scaled by ScaleFactor.
 */
using Microsoft.Win32;
using MCU_VI.Logic.Service;
using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;

namespace MCU_VI.GUI.Common
{
    using System.Resources;

    public static class GuiHelper
    {
        internal static FontFamily hpcFont;
        internal static Brush BrushSpeed;
        internal static Brush BrushActiveButtonBackround;
        internal static Brush BrushHeaderText;
        internal static Brush BrushInactiveButtonBackround;
        internal static Brush BrushTableAlternateRow;
        internal static Brush BrushTableAlternateRowLight;
        internal static Brush BrushTableHeaderRow;
        internal static Brush BrushLockedElement;
        internal static Brush BrushInactiveElement;
        internal static Brush BrushAbort;
        internal static Brush BrushHRRed;

        /// <summary>
        /// A format with "." as decimal separator and no group separator, for parsing number text
        /// no matter what culture the UI uses. ConvertDistanceFromfile parses with it.
        /// </summary>
        public static NumberFormatInfo ifo = new NumberFormatInfo();

        public static FrameworkElement HoverElement = null;
        public static object HoverElementLock = new object();

        static private ResourceManager rm;

        static GuiHelper()
        {
            hpcFont = new FontFamily(new Uri("pack://application:,,,/"), "./Assets/#costech");
            // The first argument of Color.FromArgb is alpha: 0xff is opaque, while 170 and 34 give
            // the translucent row and element brushes.
            BrushSpeed = new SolidColorBrush(Color.FromArgb(0xff, 151, 191, 22));
            BrushActiveButtonBackround = new SolidColorBrush(Color.FromArgb(0xff, 150, 150, 150));
            BrushHeaderText = new SolidColorBrush(Color.FromArgb(0xff, 135, 136, 138));
            BrushInactiveButtonBackround = new SolidColorBrush(Color.FromArgb(0xff, 196, 197, 197));
            BrushTableAlternateRow = new SolidColorBrush(Color.FromArgb(170, 196, 197, 197));
            BrushTableAlternateRowLight = new SolidColorBrush(Color.FromArgb(34, 196, 197, 197));
            BrushTableHeaderRow = new SolidColorBrush(Color.FromArgb(170, 196, 197, 197));
            BrushLockedElement = new SolidColorBrush(Color.FromArgb(34, 197, 197, 197));
            BrushInactiveElement = new SolidColorBrush(Color.FromArgb(170, 197, 197, 197));
            BrushAbort = new SolidColorBrush(Color.FromArgb(0xff, 234, 99, 29));
            BrushHRRed = new SolidColorBrush(Color.FromArgb(0xff, 234, 99, 29));

            hpcFont = new FontFamily(new Uri("pack://application:,,,/"), "./Assets/#costech");

            ifo.NumberDecimalSeparator = ".";
            ifo.NumberGroupSeparator = "";

            // Reads the "MCU_VI.Texts" resources of this assembly. The culture is chosen on each
            // lookup, not here.
            rm = new ResourceManager("MCU_VI.Texts", System.Reflection.Assembly.GetExecutingAssembly());
        }

        public class PopupEventArgs : EventArgs
        {
            public string Text;
            public uint DurationSeconds;

            public PopupEventArgs(string text, uint duration)
            {
                this.Text = text;
                this.DurationSeconds = duration;
            }
        }

        public static event EventHandler AppIsClosing;

        public static event EventHandler<PopupEventArgs> ShowPopup;

        public static bool AppIsClosingWasFired = false;

        /// <summary>
        /// Raises ShowPopup with a null sender. If nothing is subscribed, no popup is shown.
        /// </summary>
        public static void SetPopup(string text, uint durationSecond)
        {
            if (ShowPopup != null)
            {
                ShowPopup(null, new PopupEventArgs(text, durationSecond));
            }
        }

        /// <summary>
        /// Chinese UI gets the English text for this key; every other language gets the current
        /// language.
        /// </summary>
        public static string GetStringLocaleIfNotChinese(string key)
        {
            if (DisplayOptionsManagement.GetInstance.CurrentLanguage == DisplayOptionsManagement.Language.cn)
            {
                return GetString(key, DisplayOptionsManagement.Language.en);
            }
            else
            {
                return GetString(key);
            }
        }

        /// <summary>
        /// Looks the key up in the current culture. An empty value or an exception falls back to
        /// English, and a failure there too returns "". ResourceManager returns null for a key it
        /// cannot find in any culture, and that null is passed through unchanged.
        /// </summary>
        public static string GetString(string key)
        {
            try
            {
                string value = rm.GetString(key, DisplayOptionsManagement.MyCurrentCulture);

                if (value == "")
                {
                    return GetString(key, DisplayOptionsManagement.Language.en);
                }

                return value;
            }
            catch (Exception)
            {
                try
                {
                    return GetString(key, DisplayOptionsManagement.Language.en);
                }
                catch (Exception)
                {
                    
                }

                return "";
            }
        }

        /// <summary>
        /// A language missing from Languages throws KeyNotFoundException, which is caught here and
        /// turns into "".
        /// </summary>
        public static string GetString(string key, DisplayOptionsManagement.Language language)
        {
            try
            {
                return rm.GetString(key, DisplayOptionsManagement.Languages[language]);
            }
            catch (Exception exp)
            {
                return "";
            }
        }

        /// <summary>
        /// DialogResultOK ends true only if the user confirmed and extension contains the chosen
        /// file's extension. The test ignores case and is a substring check: ".csv;.txt" accepts
        /// "data.TXT". A confirmed file with another extension returns null with false. Cancel
        /// returns null, and an exception also returns null.
        /// </summary>
        public static string SelectFile(string extension, string filter, out bool DialogResultOK)
        {
            DialogResultOK = false;
            try
            {
                // see https://msdn.microsoft.com/en-us/library/system.windows.forms.openfiledialog.aspx

                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                dlg.Filter = filter;

                // Picking a shortcut returns the path of its target, not the .lnk file.
                dlg.DereferenceLinks = true;
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                dlg.CheckFileExists = true;

                DialogResultOK = false;
                // Show open file dialog box
                if (dlg.ShowDialog() == true)
                {
                    DialogResultOK = true;

                    if (extension.ToLower().Contains(Path.GetExtension(dlg.FileName).ToLower()))
                    {
                        return dlg.FileName;
                    }
                    else
                    {
                        DialogResultOK = false;

                        return null;
                    }
                }
            }
            catch (Exception exp)
            {

            }

            return null;
        }

        /// <summary>
        /// v is the dialog filter, and file pre-fills the name when not null. Returns the chosen
        /// path, or null if the user cancels.
        /// </summary>
        public static string SelectSaveFile(string v, string file)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();

            saveFileDialog.Filter = v;
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            if (file != null)
            {
                saveFileDialog.FileName = file;
            }

            if (saveFileDialog.ShowDialog() == true)
                return saveFileDialog.FileName;

            return null;
        }

        /// <summary>
        /// Uses the Windows Forms folder dialog and returns null unless the user confirms with OK.
        /// </summary>
        public static string SelectSaveFolder()
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                return dlg.SelectedPath;

            return null;
        }

        /// <summary>
        /// Maps a key to the text an input field should append. Letters, umlauts, space and ":" are
        /// produced only when digitonly is false. With digitonly, the decimal, comma and period
        /// keys all give ".". Backspace gives "bbs", and plus or minus keys other than OemMinus
        /// give "pm". Any key not handled gives "".
        /// </summary>
        public static string GetInputChar(Key key, bool digitonly = false)
        {
            if (key == Key.OemMinus)  // normal minus
            {
                return "-";
            }

            if (!digitonly)
            {
                if (key == Key.Oem1)  // ü
                {
                    return "ü";
                }

                if (key == Key.Oem3)  // ö
                {
                    return "ö";
                }

                if (key == Key.Oem7)  // ä
                {
                    return "ä";
                }
            }

            // Oem keys are excluded because names like Oem1 end in a digit. Any other key whose
            // name ends in a digit returns that digit, e.g. D3 gives "3" and NumPad7 gives "7".
            if (!key.ToString().StartsWith("Oem") && key != Key.Subtract && key != Key.Add)
            {
                string test = key.ToString().Substring(key.ToString().Length - 1);
                long n;
                if (long.TryParse(test, out n))
                {
                    return test;
                }
            }

            if (digitonly)
            {
                if ((key == Key.Decimal) || (key == Key.OemComma) || (key == Key.OemPeriod))
                {
                    return ".";
                }
            }

            if ((key == Key.Decimal) || (key == Key.OemComma))
            {
                return ",";
            }

            // Shift with the period key gives ":". Without Shift it falls to the next check and
            // gives ".".
            if (key == Key.OemPeriod)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    return ":";
                }
            }
            if (key == Key.OemPeriod)
            {
                return ".";
            }

            if (key == Key.Back)
            {
                return "bbs";
            }

            if (key == Key.OemPlus || key == Key.OemMinus || key == Key.Subtract || key == Key.Add)
            {
                return "pm";
            }

            if (digitonly)
            {
                return "";
            }

            if (key == Key.Space)
            {
                return " ";
            }

            // ToString gives the upper-case letter, e.g. Key.Q gives "Q" whether or not Shift is
            // held.
            if (key >= Key.A && key <= Key.Z) // only the real text chars correspond to this region
            {
                return key.ToString();
            }

            return "";
        }

        /// <summary>
        /// The flag is set before the event is raised, so handlers and later code can already see
        /// that closing has begun.
        /// </summary>
        public static void FireAppIsClosing()
        {
            AppIsClosingWasFired = true;

            if (AppIsClosing != null)
            {
                AppIsClosing(null, new EventArgs());
            }
        }


        /// <summary>
        /// Extension method that returns the last child, or null when the collection is empty.
        /// </summary>
        public static UIElement LastOrDefault(this UIElementCollection Children)
        {
            if (Children.Count == 0)
            {
                return null;
            }
            return Children[Children.Count - 1];
        }

        /// <summary>
        /// In the Windows Terminal Services API, session -1 with a zero server handle means the
        /// current session on the local machine.
        /// </summary>
        const int WTS_CURRENT_SESSION = -1;
        static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSDisconnectSession(IntPtr hServer, int sessionId, bool bWait);

        /// <summary>
        /// Disconnects the current Windows session without waiting. The result is ignored.
        /// </summary>
        public static void GoToWindowLogin()
        {
            WTSDisconnectSession(WTS_CURRENT_SERVER_HANDLE, WTS_CURRENT_SESSION, false);
        }

        /// <summary>
        /// Extension method. The element's origin is translated to the main window and divided by
        /// ScaleFactor, and the bounds test includes the edges. Example: origin 200,100 with
        /// ScaleFactor 2 becomes 100,50, so an element 80 wide matches p.X from 100 to 180. Unlike
        /// the overload below, this one does not check visibility.
        /// </summary>
        public static bool IsPointInControl(this Point p, FrameworkElement element, bool showPressIfIn = false)
        {
            Point positionOnWindow = element.TranslatePoint(new Point(0, 0), Application.Current.MainWindow);

            positionOnWindow.X /= ScaleFactor;
            positionOnWindow.Y /= ScaleFactor;

            if (p.X >= positionOnWindow.X && p.X <= (positionOnWindow.X + element.ActualWidth))
            {
                if (p.Y >= positionOnWindow.Y && p.Y <= (positionOnWindow.Y + element.ActualHeight))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests against the position relative to baseElement, with no scaling. A hidden element
        /// never matches.
        /// </summary>
        public static bool IsPointInControl(Point p, FrameworkElement element, bool showPressIfIn, FrameworkElement baseElement)
        {
            if (element.IsVisible == false)
            {
                return false;
            }

            Point positionOnWindow = element.TranslatePoint(new Point(0, 0), baseElement);

            if (p.X >= positionOnWindow.X && p.X <= (positionOnWindow.X + element.ActualWidth))
            {
                if (p.Y >= positionOnWindow.Y && p.Y <= (positionOnWindow.Y + element.ActualHeight))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 1 means window coordinates are used unscaled in the main-window hit test.
        /// </summary>
        public static double ScaleFactor = 1;
    }
}
