/*
 * Provides an on-screen keyboard dialog for typing a file name or a password and for choosing
 * where a file is saved: a USB drive or, when allowed, the device's internal user-profile
 * directory. Touch input arrives through Press and Release. These hit-test the key controls and
 * pass characters to NewInputKey, which edits CurrentValueString at the caret of ValueText. Change
 * notifications for that value are moved onto the UI thread. OK, Return and touches on the target
 * list raise Apply, after storing the chosen target in CommonFunctions.SelectedUSBStick; Abort
 * raises AbortInput. Reset puts back the default layout and placeholder, while SetValues,
 * SetPasswordMode and SetPerturbationSaveMode change the content and layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Windows.Input;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using System.ComponentModel;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Control.Basic;

namespace MCU_VI.GUI.Controls
{
    public sealed partial class EnterFileName : UserControl, IGuiDialog, INotifyPropertyChanged
    {
        private bool MyAllowInternUserProfile = false;
        public bool AllowInternUserProfile
        {
            get { return MyAllowInternUserProfile; }
            // After storing the flag, the target list is rebuilt so the internal entry appears or
            // disappears. A call from another thread only queues that rebuild on the dispatcher
            // and returns. On the UI thread, setting true also makes the internal profile
            // directory the selection, replacing any single drive that SetUSBDriveFound just
            // picked.
            set {
                MyAllowInternUserProfile = value;
                if (Dispatcher.Thread != Thread.CurrentThread)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        SetUSBDriveFound();
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                    return;
                }
                SetUSBDriveFound();
                if (value)
                    CommonFunctions.SelectedUSBStick = new System.IO.DirectoryInfo(ProfileManagement.UserProfileDirectoryPath);
            }
        }
        /// <summary>
        /// Number of USB drives found by the last rebuild, not counting the internal entry. The OK
        /// handling in Release adds the internal entry itself when deciding whether a choice is
        /// needed.
        /// </summary>
        public int CountOfUSBDrives = 0;
        /// <summary>
        /// Rebuilds the list of selectable save targets from ClockGenerator's drive collection,
        /// which maps a display name to the directory used as the selection. Once HideSUBFound has
        /// been called, this returns at once and the list and CountOfUSBDrives keep their previous
        /// state.
        /// </summary>
        public void SetUSBDriveFound()
        {
            if (HideUSBFound)
                return;
            var drives = ClockGenerator.GetInstance.CUSBStickNames;
            USBDriveFoundText.Text = GuiHelper.GetString(drives.Count > 0 ? "USBDriveFound" : "NoUSBDriveFound");
            StackUSBSticks.Children.Clear();
            // The internal entry goes first. Its tag is the InternalTagUserProfiles string, which
            // B_PreviewMouseDown checks to tell it apart from drives.
            if (AllowInternUserProfile)
            {
                Border b = new Border();
                b.BorderBrush = BrushInactive;
                b.BorderThickness = new Thickness(5);
                b.MinHeight = 80;
                b.Margin = new Thickness(10);
                b.Tag = InternalTagUserProfiles;
                b.CornerRadius = new CornerRadius(3);
                TextBlock t = new TextBlock();
                t.MinWidth = 150;
                t.FontWeight = System.Windows.FontWeights.SemiBold;
                t.FontFamily = new System.Windows.Media.FontFamily("Arial");
                t.FontStretch = System.Windows.FontStretches.Condensed;
                t.FontSize = 30;
                t.HorizontalAlignment = HorizontalAlignment.Center;
                t.VerticalAlignment = VerticalAlignment.Center;
                t.TextAlignment = TextAlignment.Center;
                t.Text = GuiHelper.GetString("SaveOnDevice");
                t.Tag = InternalTagUserProfiles;
                t.Margin = new Thickness(10);
                b.PreviewMouseDown += B_PreviewMouseDown;
                var g = new Grid();
                g.Children.Add(t);
                g.Background = Brushes.White;
                g.HorizontalAlignment = HorizontalAlignment.Stretch;
                g.VerticalAlignment = VerticalAlignment.Stretch;
                b.Child = g;
                StackUSBSticks.Children.Add(b);
            }
            CountOfUSBDrives = drives.Count;
            foreach (var d in drives.Keys)
            {
                Border b = new Border();
                b.BorderBrush = BrushInactive;
                b.BorderThickness = new Thickness(5);
                b.Margin = new Thickness(10);
                b.MinHeight = 80;
                // Both the border and the text carry the drive's directory, so the click handler
                // can read it from the border it is attached to.
                b.Tag = drives[d];
                b.CornerRadius = new CornerRadius(3);
                TextBlock t = new TextBlock();
                t.MinWidth = 150;
                t.FontWeight = System.Windows.FontWeights.SemiBold;
                t.FontFamily = new System.Windows.Media.FontFamily("Arial");
                t.FontStretch = System.Windows.FontStretches.Condensed;
                t.FontSize = 30;
                t.HorizontalAlignment = HorizontalAlignment.Center;
                t.VerticalAlignment = VerticalAlignment.Center;
                t.TextAlignment = TextAlignment.Center;
                t.Text = d;
                t.Tag = drives[d];
                t.Margin = new Thickness(10);
                b.PreviewMouseDown += B_PreviewMouseDown;
                var g = new Grid();
                g.Children.Add(t);
                g.Background = Brushes.White;
                g.HorizontalAlignment = HorizontalAlignment.Stretch;
                g.VerticalAlignment = VerticalAlignment.Stretch;
                b.Child = g;
                StackUSBSticks.Children.Add(b);
                // With exactly one drive, that drive is selected without any user choice. For
                // example, one stick and no internal entry means OK later applies straight to that
                // stick.
                if (drives.Count == 1)
                    CommonFunctions.SelectedUSBStick = drives[d];
            }
        }
        /// <summary>
        /// Border colour used for every target entry.
        /// </summary>
        private SolidColorBrush BrushInactive = new SolidColorBrush(Color.FromArgb(255, 218, 225, 230));
        /// <summary>
        /// Marker stored in the Tag of the internal entry. B_PreviewMouseDown compares against this
        /// same instance by reference.
        /// </summary>
        string InternalTagUserProfiles = "Internal";
        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            tbSpace.Text = GuiHelper.GetString("Space");
        }
        /// <summary>
        /// Touching a target entry closes the selection panel, stores the target and raises Apply
        /// in one step, so there is no separate confirm.
        /// </summary>
        private void B_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectUSBSpace.Visibility = System.Windows.Visibility.Collapsed;
            // The cast makes this a reference comparison with the string object stored in Tag by
            // SetUSBDriveFound. Any other tag is treated as a drive directory.
            if ((sender as Border).Tag == (object)InternalTagUserProfiles)
                CommonFunctions.SelectedUSBStick = new System.IO.DirectoryInfo(ProfileManagement.UserProfileDirectoryPath);
            else
                CommonFunctions.SelectedUSBStick = (sender as Border).Tag as System.IO.DirectoryInfo;
            if (Apply != null)
                Apply.Invoke(this, new EventArgs());
        }

        public event EventHandler<EventArgs> Apply;
        public event EventHandler<EventArgs> AbortInput;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Long-press timer for backspace, started in Press and stopped in Release.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer MyScaleTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Int32.MaxValue means no length limit. The limit is checked against the whole value,
        /// including the file extension.
        /// </summary>
        int MyMaxValueLen = Int32.MaxValue;
        /// <summary>
        /// Placeholder shown while nothing has been typed. Outside password mode it is followed by
        /// the file extension.
        /// </summary>
        internal string EmptyString = "____";
        /// <summary>
        /// Extension that SetValues appends to the value. The placeholder check in NewInputKey
        /// needs it.
        /// </summary>
        string FileExtension = "";
        /// <summary>
        /// The placeholder is written to the backing field without a notification before
        /// HandleLanguageChanged runs. That call sets the localized texts and builds the first
        /// target list.
        /// </summary>
        public EnterFileName()
        {
            InitializeComponent();
            MyScaleTimer.Tick += MyScaleTimer_Tick;
            AbortSave.PreviewMouseDown += AbortSave_PreviewMouseDown;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            MyCurrentValueString = EmptyString;
            HandleLanguageChanged(this, new EventArgs());
            ClockGenerator.GetInstance.USBDriveFoundChanged += GetInstance_USBDriveFoundChanged;
        }

        /// <summary>
        /// Closes the target selection panel and raises AbortInput, so the whole dialog is
        /// cancelled, not just the panel.
        /// </summary>
        private void AbortSave_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectUSBSpace.Visibility = System.Windows.Visibility.Collapsed;
            if (AbortInput != null)
                AbortInput.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Fires once backspace has been held for one second. It clears the value back to the
        /// placeholder and then sends one backspace through NewInputKey. That turns "____" plus the
        /// extension into just the extension before the delete is tried.
        /// </summary>
        private void MyScaleTimer_Tick(object sender, EventArgs e)
        {
            MyScaleTimer.Stop();
            if (IsPassword)
                CurrentValueString = EmptyString;  
            else
                CurrentValueString = EmptyString + FileExtension;
            NewInputKey("bbs");
        }

        /// <summary>
        /// Drive change events may come from a non-UI thread. In that case the handler queues
        /// itself on the dispatcher and returns, so SetUSBDriveFound only ever touches controls on
        /// the UI thread.
        /// </summary>
        private void GetInstance_USBDriveFoundChanged(object sender, EventArgs e)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    this.GetInstance_USBDriveFoundChanged(sender, e);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            SetUSBDriveFound();
        }

        /// <summary>
        /// Also rebuilds the target list, because the internal entry's label and the drive-found
        /// text are localized.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Abort_OkText.Text = Abort_Text.Text = GuiHelper.GetString("Abort");
            this.SetUSBDriveFound();
            tOK.Text = GuiHelper.GetString("OK");
            SelectUSBText.Text = GuiHelper.GetString("SelectUSBText");
            DataSecurityNote.Text = GuiHelper.GetString("DataSecurityNote");
        }

        /// <summary>
        /// Raises PropertyChanged directly on the UI thread. From any other thread the event is
        /// queued on the dispatcher, so bindings are updated there.
        /// </summary>
        private void OnPropertyChanged(String prop)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(prop));
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// A press on backspace arms the one-second long-press timer. A press on the eye image
        /// shows the plain text until Release masks it again.
        /// </summary>
        public void Press(Point p)
        {
            if (GuiHelper.IsPointInControl(p, bbs))
            {
                MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
                MyScaleTimer.Start();
            }
            if (GuiHelper.IsPointInControl(p, ShowPasswordImage))
                ShowValueOrPassword(false);
        }
        bool MyFileNameOnly = false;
        public bool FileNameOnly { get { return MyFileNameOnly; } set { MyFileNameOnly = value; } }
        /// <summary>
        /// Spaces in the given value become underscores before the four-argument overload runs, and
        /// no length limit is set.
        /// </summary>
        public void SetValues(string header, string value, string fileNameExtension)
        {
            value = value.Replace(' ', '_');
            SetValues(header, value, fileNameExtension, Int32.MaxValue);
        }
        /// <summary>
        /// Sets the text as SetValues does, then selects the profile item whose integer tag equals
        /// selectedIndexCombo. If the value is -1 or no item matches, the first item is selected.
        /// The items must already exist, which Reset takes care of.
        /// </summary>
        public void SetValuesPerturbation(string header, string value, string fileNameExtension, int selectedIndexCombo)
        {
            value = value.Replace(' ', '_');
            SetValues(header, value, fileNameExtension, Int32.MaxValue);
            if (selectedIndexCombo == -1)
            {
                ProfileIndex.SelectedIndex = 0;
                return;
            }
            foreach (ComboBoxItem c in ProfileIndex.Items)
                if ((int)c.Tag == selectedIndexCombo)
                {
                    ProfileIndex.SelectedItem = c;
                    return;
                }
            ProfileIndex.SelectedIndex = 0;
        }
        /// <summary>
        /// Line breaks are removed and the extension is appended, so "my\r\nrun" with ".csv"
        /// becomes "myrun.csv". This overload does not replace spaces. The caret is then placed at
        /// the end of the text.
        /// </summary>
        public void SetValues(string header, string value, string fileNameExtension, int maxValueLen)
        {
            MyMaxValueLen = maxValueLen;
            HeaderText.Text = header;
            CurrentValueString = value.Replace("\r", "").Replace("\n", "") + fileNameExtension;
            FileExtension = fileNameExtension;
            MyValueTextScroller.ScrollToRightEnd();
            ValueText.CaretIndex = CurrentValueString.Length;
        }
        /// <summary>
        /// Handles a touch release. The masked view is restored first and the backspace timer
        /// stopped, so a press shorter than one second never clears the field. While the target
        /// panel is open, every key is ignored, because the panel's entries react to their own
        /// mouse-down. Otherwise the first key control that contains the point decides the action
        /// and the method returns.
        /// </summary>
        public void Release(Point p)
        {
            if (IsPassword)
            {
                ShowValueOrPassword(true);
            }
            MyScaleTimer.Stop();
            if (SelectUSBSpace.Visibility == System.Windows.Visibility.Visible)
                return;
            // Shift toggles instead of typing. NewInputKey turns it off again after the next
            // character unless the physical Shift key is held.
            if (GuiHelper.IsPointInControl(p, bsshift))
            {
                ShiftPressed = !ShiftPressed;
                return;
            }
            if (GuiHelper.IsPointInControl(p, b1))
            {
                NewInputKey("1");
                return;
            }
            if (GuiHelper.IsPointInControl(p, b2))
            {
                NewInputKey("2");
                return;
            }
            if (GuiHelper.IsPointInControl(p, b3))
            {
                NewInputKey("3");
                return;
            }
            if (GuiHelper.IsPointInControl(p, b4))
            {
                NewInputKey("4");
                return;
            }
            if (GuiHelper.IsPointInControl(p, b5))
            {
                NewInputKey("5");
                return;
            }
            if (GuiHelper.IsPointInControl(p, b6))
            {
                NewInputKey("6");
                return;
            }
            if (GuiHelper.IsPointInControl(p, b7))
            {
                NewInputKey("7");
                return;
            }
            if (GuiHelper.IsPointInControl(p, b8))
            {
                NewInputKey("8");
                return;
            }
            if (GuiHelper.IsPointInControl(p, b9))
            {
                NewInputKey("9");
                return;
            }
            if (GuiHelper.IsPointInControl(p, b0))
            {
                NewInputKey("0");
                return;
            }
            // Releasing backspace always deletes one character. After a long press, this comes on
            // top of the clearing done by the timer.
            if (GuiHelper.IsPointInControl(p, bbs))
            {
                NewInputKey("bbs");
                return;
            }

            // Letter keys follow the on-screen layout, including Ü, Ö and Ä, and use upper case
            // only while ShiftPressed is set.
            if (GuiHelper.IsPointInControl(p, bQ))
            {
                NewInputKey(ShiftPressed ? "Q" : "q");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bW))
            {
                NewInputKey(ShiftPressed ? "W" : "w");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bE))
            {
                NewInputKey(ShiftPressed ? "E" : "e");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bR))
            {
                NewInputKey(ShiftPressed ? "R" : "r");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bT))
            {
                NewInputKey(ShiftPressed ? "T" : "t");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bZ))
            {
                NewInputKey(ShiftPressed ? "Z" : "z");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bU))
            {
                NewInputKey(ShiftPressed ? "U" : "u");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bI))
            {
                NewInputKey(ShiftPressed ? "I" : "i");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bO))
            {
                NewInputKey(ShiftPressed ? "O" : "o");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bP))
            {
                NewInputKey(ShiftPressed ? "P" : "p");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bÜ))
            {
                NewInputKey(ShiftPressed ? "Ü" : "ü");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bA))
            {
                NewInputKey(ShiftPressed ? "A" : "a");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bS))
            {
                NewInputKey(ShiftPressed ? "S" : "s");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bD))
            {
                NewInputKey(ShiftPressed ? "D" : "d");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bF))
            {
                NewInputKey(ShiftPressed ? "F" : "f");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bG))
            {
                NewInputKey(ShiftPressed ? "G" : "g");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bH))
            {
                NewInputKey(ShiftPressed ? "H" : "h");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bJ))
            {
                NewInputKey(ShiftPressed ? "J" : "j");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bK))
            {
                NewInputKey(ShiftPressed ? "K" : "k");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bL))
            {
                NewInputKey(ShiftPressed ? "L" : "l");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bÖ))
            {
                NewInputKey(ShiftPressed ? "Ö" : "ö");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bÄ))
            {
                NewInputKey(ShiftPressed ? "Ä" : "ä");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bY))
            {
                NewInputKey(ShiftPressed ? "Y" : "y");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bX))
            {
                NewInputKey(ShiftPressed ? "X" : "x");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bC))
            {
                NewInputKey(ShiftPressed ? "C" : "c");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bV))
            {
                NewInputKey(ShiftPressed ? "V" : "v");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bB))
            {
                NewInputKey(ShiftPressed ? "B" : "b");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bN))
            {
                NewInputKey(ShiftPressed ? "N" : "n");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bM))
            {
                NewInputKey(ShiftPressed ? "M" : "m");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bsc))
            {
                NewInputKey(",");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bc))
            {
                NewInputKey(".");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bm))
            {
                NewInputKey("-");
                return;
            }
            if (GuiHelper.IsPointInControl(p, bSpace))
            {
                NewInputKey(" ");
                return;
            }
            if (GuiHelper.IsPointInControl(p, OK))
            {
                // The target panel is shown instead of applying only when all of these hold: the
                // profile combo is hidden, the drive text is visible, there is more than one
                // target, the dialog is not in password mode and FileNameOnly is off. For example,
                // one drive plus the internal entry gives 1 + 1 = 2, so the panel opens. One drive
                // alone gives 1 and applies at once.
                if (!ProfileIndex.IsVisible && USBDriveFoundText.Visibility == System.Windows.Visibility.Visible&& (CountOfUSBDrives + (AllowInternUserProfile ? 1 : 0)) > 1 && !IsPassword && !FileNameOnly)
                {
                    SelectUSBSpace.Visibility = System.Windows.Visibility.Visible;
                    return;
                }
                else
                {
                    // When the internal entry is allowed and no panel is needed, the internal
                    // directory becomes the target. This replaces a single drive chosen earlier.
                    if (AllowInternUserProfile)
                        CommonFunctions.SelectedUSBStick = new System.IO.DirectoryInfo(ProfileManagement.UserProfileDirectoryPath);
                }
                if (Apply != null)
                    Apply.Invoke(this, new EventArgs());
                return;
            }
            if (GuiHelper.IsPointInControl(p, Abort))
            {
                if (AbortInput != null)
                    AbortInput.Invoke(this, new EventArgs());
                return;
            }
        }
        /// <summary>
        /// Switches to masked entry. The drive and data-security texts are hidden, so the OK check
        /// never opens the target panel. The value starts empty, not as the placeholder, and the
        /// input area is narrowed to make room for the eye image.
        /// </summary>
        internal void SetPasswordMode(OptionsManagement.PasswortMode password)
        {
            DataSecurityNote.Visibility = System.Windows.Visibility.Collapsed;
            USBDriveFoundText.Visibility = System.Windows.Visibility.Collapsed;
            IsPassword = true;
            CurrentValueString = "";
            ShowPasswordImage.Visibility = System.Windows.Visibility.Visible; 
            MyValueTextScroller.Width = 912;
            MyNameBorder.Width = 960;
        }

        /// <summary>
        /// Hides the drive text and stops all later rebuilds of the target list. Reset shows the
        /// text again but does not clear this flag.
        /// </summary>
        internal void HideSUBFound()
        {
            HideUSBFound = true;
            USBDriveFoundText.Visibility = System.Windows.Visibility.Collapsed;
        }

        bool MyShiftPressed = false;
        /// <summary>
        /// Setting this also relabels every letter key, so the keyboard always shows the case that
        /// will be typed.
        /// </summary>
        bool ShiftPressed
        {
            set
            {
                MyShiftPressed = value;
                tbQ.Text = value ? "Q" : "q";
                tbW.Text = value ? "W" : "w";
                tbE.Text = value ? "E" : "e";
                tbR.Text = value ? "R" : "r";
                tbT.Text = value ? "T" : "t";
                tbZ.Text = value ? "Z" : "z";
                tbU.Text = value ? "U" : "u";
                tbI.Text = value ? "I" : "i";
                tbO.Text = value ? "O" : "o";
                tbP.Text = value ? "P" : "p";
                tbÜ.Text = value ? "Ü" : "ü";
                tbA.Text = value ? "A" : "a";
                tbS.Text = value ? "S" : "s";
                tbD.Text = value ? "D" : "d";
                tbF.Text = value ? "F" : "f";
                tbG.Text = value ? "G" : "g";
                tbH.Text = value ? "H" : "h";
                tbJ.Text = value ? "J" : "j";
                tbK.Text = value ? "K" : "k";
                tbL.Text = value ? "L" : "l";
                tbÖ.Text = value ? "Ö" : "ö";
                tbÄ.Text = value ? "Ä" : "ä";
                tbY.Text = value ? "Y" : "y";
                tbX.Text = value ? "X" : "x";
                tbC.Text = value ? "C" : "c";
                tbV.Text = value ? "V" : "v";
                tbB.Text = value ? "B" : "b";
                tbN.Text = value ? "N" : "n";
                tbM.Text = value ? "M" : "m";
            }
            get
            {
                return MyShiftPressed;
            }
        }

        string MyCurrentValueString = "";
        /// <summary>
        /// Every change raises notifications for both the plain and the masked value, so both bound
        /// displays stay in step.
        /// </summary>
        public string CurrentValueString
        {
            set
            {
                MyCurrentValueString = value;
                OnPropertyChanged("CurrentValueString");
                OnPropertyChanged("CurrentPWValueString");
            }
            get
            {
                return MyCurrentValueString;
            }
        }
        bool MyIsPassword = false;
        public bool ChangeIDifApply;
        /// <summary>
        /// The plain ValueText and the masked ValueText1 are shown alternately. As with the other
        /// setters, a call from another thread queues the visibility change on the dispatcher.
        /// </summary>
        bool IsPassword
        {
            set
            {
                MyIsPassword = value;
                if (Dispatcher.Thread != Thread.CurrentThread)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        ValueText.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                        ValueText1.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                    return;
                }
                ValueText.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                ValueText1.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
            get
            {
                return MyIsPassword;
            }
        }
        /// <summary>
        /// Passing true shows the masked view and false shows the plain text. Press and Release use
        /// this for the show-password gesture.
        /// </summary>
        void ShowValueOrPassword(bool showTempPassord)
        {
            ValueText.Visibility = showTempPassord ? Visibility.Collapsed : Visibility.Visible;
            ValueText1.Visibility = showTempPassord ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Returns one asterisk per character, so "abc" becomes "***". The placeholder or null
        /// gives an empty string. The setter ignores its value and only re-raises the notification.
        /// </summary>
        public string CurrentPWValueString
        {
            get
            {
                if (MyCurrentValueString == EmptyString || MyCurrentValueString == null)
                    return "";
                var result = "";
                for (int i = 0; i < MyCurrentValueString.Length; i++)
                    result += "*";
                return result;
            }
            set
            {
                OnPropertyChanged("CurrentPWValueString");
            }
        }

        /// <summary>
        /// Applies one key to the value at the caret of ValueText. "bbs" means backspace and "pm"
        /// means append a minus sign; any other string is inserted. Once a finite limit is reached,
        /// only backspace is still accepted.
        /// </summary>
        private void NewInputKey(string s)
        {
            if (MyMaxValueLen != Int32.MaxValue && CurrentValueString.Length >= MyMaxValueLen && s.ToLower() != "bbs")//no delete
                return;
            // A one-shot Shift is released after each key unless the physical Shift key is being
            // held down.
            if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Shift && ShiftPressed)
                ShiftPressed = false;
            // The first real key replaces the placeholder with just the extension, so typed text
            // is not mixed with the underscores.
            if (CurrentValueString == EmptyString + FileExtension)
                CurrentValueString = FileExtension;
            if (s == "pm")
            {
                var x1 = ValueText.CaretIndex;
                CurrentValueString += "-";
                ValueText.CaretIndex = x1 + 1;
                return;
            }
            if(s.ToLower() == "bbs")
            {
                // Removes the character before the caret. For example, "abc" with the caret at 3
                // becomes "ab" with the caret at 2. At caret 0 nothing changes.
                if (ValueText.CaretIndex > 0)
                {
                    var t = ValueText.CaretIndex;
                    CurrentValueString = CurrentValueString.Remove(ValueText.CaretIndex - 1, 1);
                    ValueText.CaretIndex = t - 1;
                }
                return;
            }
            // Typing stops only after the text is longer than 120 characters. A value of exactly
            // 120 still accepts one more, reaching 121.
            if (CurrentValueString.Length > 120)
                return;
            // The caret is read before the value changes, so it can be put back one place further,
            // right after the inserted text.
            var x11 = ValueText.CaretIndex;
            if (x11 < CurrentValueString.Length)
                CurrentValueString = CurrentValueString.Insert(ValueText.CaretIndex, s);
            else
                CurrentValueString += s;
            ValueText.CaretIndex = x11 + 1;
        }

        /// <summary>
        /// Shows the profile combo, narrows the input area and hides the drive list. The combo
        /// being visible also makes OK apply without opening the target panel.
        /// </summary>
        public void SetPerturbationSaveMode()
        {
            ProfileIndex.Visibility = System.Windows.Visibility.Visible;
            MyNameBorder.Width = 780;
            HideSUBFound();
            MyValueTextScroller.Width = 766;
        }

        /// <summary>
        /// Returns the integer tag of the selected profile, narrowed to a byte, or 0 if nothing is
        /// selected.
        /// </summary>
        public byte GetProfileIndex()
        {
            if (ProfileIndex.SelectedIndex < 0)
                return 0;
            return (byte)((int)(ProfileIndex.SelectedItem as ComboBoxItem).Tag);
        }
        bool HideUSBFound = false;
        /// <summary>
        /// Restores the default state: the profile combo is refilled from Perturbation with "index
        /// - name" items and then hidden, Shift is off, and the default widths are set. The target
        /// is reset to the internal directory or null. The placeholder is set with or without the
        /// extension depending on the password flag, which Reset leaves unchanged, and focus moves
        /// to the text.
        /// </summary>
        public void Reset()
        {
            ShowPasswordImage.Visibility = System.Windows.Visibility.Collapsed;
            ProfileIndex.Items.Clear();
            USBDriveFoundText.Visibility = System.Windows.Visibility.Visible;
            foreach (int i in Perturbation.Instance.GetProfileList())
            {
                var item = new ComboBoxItem();
                item.Content = i + " - " + Perturbation.Instance.GetProfile((byte)i).DefaultName;
                item.Tag = i;
                ProfileIndex.Items.Add(item);
            }
            if (ProfileIndex.Items.Count > 0)
                ProfileIndex.SelectedIndex = 0;
            ShiftPressed = false;
            ProfileIndex.Visibility = System.Windows.Visibility.Collapsed;
            MyValueTextScroller.Width = 981;
            MyNameBorder.Width = 1029;
            if (AllowInternUserProfile)
                CommonFunctions.SelectedUSBStick = new System.IO.DirectoryInfo(ProfileManagement.UserProfileDirectoryPath);
            else
                CommonFunctions.SelectedUSBStick = null;
            if (IsPassword)
                CurrentValueString = EmptyString;
            else
                CurrentValueString = EmptyString + FileExtension;
            SetFocus();
        }
        public void ShowUSBSticks()
        {
            SelectUSBSpace.Visibility = System.Windows.Visibility.Visible;
        }
        public void SetFocus()
        {

            ValueText.Focus();
        }
        /// <summary>
        /// Handles physical keyboard input. Shift only sets ShiftPressed. Return raises Apply
        /// directly, without the target panel check that the on-screen OK performs. Other keys are
        /// converted by GuiHelper.GetInputChar, lowercased unless Shift is active, and ignored if
        /// they produce an empty string.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (key == Key.LeftShift || key == Key.RightShift)
            {
                if (!ShiftPressed)
                    ShiftPressed = true;
                return;
            }
            if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Shift && ShiftPressed)
                ShiftPressed = false;
            if (key == Key.Return)
            {
                if (Apply != null)
                    Apply.Invoke(this, new EventArgs());
                return;
            }
            var s = GuiHelper.GetInputChar(key, false);
            if(!ShiftPressed)
                s = s.ToLower();
            if (s != "")
                NewInputKey(s);
        }
        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
