/*
 * An on-screen search keyboard for finding profiles. Touch releases are hit-tested against its
 * buttons and result rows. Letter keys and Backspace edit the search string at the text box caret,
 * and every edit calls ActSearch. ActSearch rebuilds the result list from three sources in a fixed
 * order: user profiles (plus main-terminal profiles in para-control mode), then the lists given to
 * SetProfiles, then tests. Each shown row is a SearchKeyboardLine whose selection is passed on
 * through ProfileSelected. Export saves the profiles of checked rows to a chosen folder or to the
 * USB stick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for SearchKeyBoard.xaml
    /// </summary>
    public partial class SearchKeyBoard : UserControl, IGuiDialog, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for CurrentSearchString. It starts as "Test" until Reset or Clear empties
        /// it, and no search runs in the constructor, so the list stays empty until the first
        /// input.
        /// </summary>
        private string MyCurrentSearchString = "Test";
        /// <summary>
        /// The three source lists for ActSearch; they hold whatever SetProfiles last assigned and
        /// are empty before that.
        /// </summary>
        private List<BasicProfile> AvailableProfiles = new List<BasicProfile>();
        private List<BasicProfile> AvailableTests = new List<BasicProfile>();
        private List<BasicProfile> AvailableUser = new List<BasicProfile>();
        private Brush BackgroundBrush = new SolidColorBrush(Color.FromArgb(255, 157, 175, 187));

        public SearchKeyBoard()
        {
            this.InitializeComponent();

            // The handler is subscribed and then called once directly, so the captions are filled
            // at construction and not only on the first language change.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            this.HandleLanguageChanged(this, EventArgs.Empty);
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
            // The done button gets the "Abort" caption, which matches the Abort event it raises in
            // Release.
            SearchHeader.Text = GuiHelper.GetString("SearchProfile");
            this.tDone.Text = GuiHelper.GetString("Abort");
            this.tClear.Text = GuiHelper.GetString("Clear");
            this.tImport.Text = GuiHelper.GetString("Import");
            this.tExport.Text = GuiHelper.GetString("Export");
        }

        /// <summary>
        /// Carries the chosen profile; SearchKeyboardLine raises it and this control raises it
        /// again unchanged.
        /// </summary>
        public class ProfileSelectedEventArgs : EventArgs
        {
            public ProfileSelectedEventArgs(BasicProfile profile) { this.Profile = profile; }
            public BasicProfile Profile;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged;
        /// all edits in this class go through it.
        /// </summary>
        public string CurrentSearchString
        {
            get => this.MyCurrentSearchString;
            set
            {
                this.MyCurrentSearchString = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentSearchString"));
            }
        }

        /// <summary>
        /// Only stores the lists and does not search. The user list is taken and sorted from
        /// ProfileManagement, not from a parameter.
        /// </summary>
        public void SetProfiles(List<BasicProfile> profiles, List<BasicProfile> tests)
        {
            this.AvailableProfiles = profiles;
            this.AvailableTests    = tests;

            ProfileManagement.Instance.AvailableUserProfiles.Sort();
            this.AvailableUser = ProfileManagement.Instance.AvailableUserProfiles;
        }

        private void ActSearch()
        {
            // The result rows are rebuilt from scratch on each search, so checkbox selections made
            // before an edit are lost.
            this.ResultList.Children.Clear();

            this.AvailableUser.Sort();

            List<BasicProfile> userList = new List<BasicProfile>();

            userList.AddRange(this.AvailableUser);

            if (OptionsManagement.GetInstance.IsParaControl())
            {
                // In para-control mode the main terminal's user profiles are merged in, and the
                // sort that follows interleaves them with the local ones.
                List<BasicProfile> mainTerminalProfiles = ProfileManagement.Instance.AvailableUserProfilesMainTerminal;
                userList.AddRange(mainTerminalProfiles);
            }

            userList.Sort();

            // Three passes give the fixed section order: merged user list, then profiles, then
            // tests. The default branch maps to the user list.
            for (int i = 0; i < 3; i++)
            {
                List<BasicProfile> container;
                switch (i)
                {
                    case 0:
                    default:
                        container = userList;
                        break;
                    case 1:
                        container = this.AvailableProfiles;
                        break;
                    case 2:
                        container = this.AvailableTests;
                        break;
                }

                foreach (BasicProfile b in container)
                {
                    // Case-insensitive substring match on DefaultName, so an empty search string
                    // matches every profile. For example, "ab" matches "Lab Check".
                    if (b.DefaultName.ToLower().Contains(this.MyCurrentSearchString.ToLower()))
                    {
                        var skl = new SearchKeyboardLine();
                        // The handler is attached before the row is added so that every visible
                        // row passes its selection on.
                        skl.ProfileSelected += Skl_ProfileSelected;
                        

                        skl.SetProfile(b);
                        this.ResultList.Children.Add(skl);
                    }
                }
            }
        }

        private void Skl_ProfileSelected(object sender, ProfileSelectedEventArgs e)
        {
            ProfileSelected?.Invoke(this, e);
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (key == Key.Back)
            {
                // Backspace deletes the character left of the caret and moves the caret back one.
                // For example, "abc" with caret 1 becomes "bc" with caret 0. At caret 0 nothing
                // changes.
                if (this.ValueText.CaretIndex > 0)
                {
                    
                    // The caret is read before the string is replaced and then set explicitly
                    // afterwards, so the new position does not depend on what the text box does
                    // when its text changes.
                    int caret = this.ValueText.CaretIndex;
                    this.CurrentSearchString = this.CurrentSearchString.Remove(this.ValueText.CaretIndex - 1, 1);
                    this.ValueText.CaretIndex = caret - 1;
                }
            }
            else
            {
                // The character is lowercased. Matching ignores case anyway, but the shown string
                // stays lowercase.
                string inputChar = GuiHelper.GetInputChar(key, false).ToLower();
                int caret = this.ValueText.CaretIndex;
                // Inserts at the caret when it is inside the string, otherwise appends. For
                // example, "abc" with caret 1 and 'x' becomes "axbc" with caret 2.
                if (caret < this.CurrentSearchString.Length)
                    this.CurrentSearchString = this.CurrentSearchString.Insert(this.ValueText.CaretIndex, inputChar);
                else
                    this.CurrentSearchString = this.CurrentSearchString + inputChar;

                this.ValueText.CaretIndex = caret + 1;
            }

            // The search runs after every key, including a Backspace that changed nothing.
            this.ActSearch();
        }

        public void Press(Point p)
        {
        }

        public event EventHandler<ProfileSelectedEventArgs> ProfileSelected;

        public event EventHandler Abort;
        public event EventHandler Import;

        /// <summary>
        /// Hit tests run in sequence. Clear has no return, so the later tests still run for the
        /// same point, while every other matched area returns.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, this.bClear))
            {
                this.CurrentSearchString = "";
                this.ValueText.CaretIndex = 0;
                this.ActSearch();
            }

            if (GuiHelper.IsPointInControl(p, this.bDone))
            {
                this.Abort?.Invoke(this, EventArgs.Empty);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bImport))
            {
                this.Import?.Invoke(this, EventArgs.Empty);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bExport))
            {
                try
                {
                    DirectoryInfo selectedPath;
                    bool isSelectedPathAFile = false;
                    // In window mode the user picks a folder and each file is saved under its full
                    // path. Otherwise only the escaped file name is passed to Save.
                    if (OptionsManagement.GetInstance.ParaControlType ==  OptionsManagement.ParaControlTypeEnum.Window)
                    {
                        selectedPath = new DirectoryInfo(GuiHelper.SelectSaveFolder());
                        isSelectedPathAFile = true;
                    }
                    else
                    {
                        selectedPath = CommonFunctions.SelectedUSBStick;
                        if (selectedPath == null)
                        {
                            // With no USB stick selected, the popup is queued on the dispatcher
                            // and the export stops before any file is written.
                            this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                            {
                                GuiHelper.SetPopup(GuiHelper.GetString("NoUSB"), 4);
                            }), null);

                            return;
                        }
                    }

                    int count = 0;
                    // Every child is a SearchKeyboardLine because ActSearch adds only those.
                    foreach (SearchKeyboardLine skl in ResultList.Children)
                    {
                        if (skl.IsSelected)
                        {
                            count++;

                            // The file name is the profile's name in the current language, falling
                            // back to "en" and then to empty. For example, with language "de"
                            // missing and "en" present, the English name is used.
                            String languageCode    = DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                            bool   languageIsValid = skl.MyProfile.Name.ContainsKey(languageCode);
                            String profileName     = languageIsValid ? skl.MyProfile.Name[languageCode] : (skl.MyProfile.Name.ContainsKey("en") ? skl.MyProfile.Name["en"] : "");

                            // A profile with no usable name is skipped but still counted, so the
                            // success popup can show although nothing was saved.
                            if (profileName != "")
                                skl.MyProfile.Save(isSelectedPathAFile ? Path.Combine(selectedPath.FullName, (profileName + ".xml").EscapeFileName(false)) : (profileName + ".xml").EscapeFileName(false), false, true);
                        }
                    }

                    if (count == 0)
                    {
                        GuiHelper.SetPopup(GuiHelper.GetString("NoProfilesToExportSelected"), 4);
                    }
                    else
                    {
                        GuiHelper.SetPopup(GuiHelper.GetString("ExportProfilesDone"), 4);
                    }
                }
                catch (Exception)
                {
                    // Any exception from folder selection, name lookup or saving ends the export
                    // with this popup; files saved before the failure remain.
                    GuiHelper.SetPopup(GuiHelper.GetString("ErrorExportProfiles"), 4);
                }

                return;
            }

            if (GuiHelper.IsPointInControl(p, this.MyOptionsContainer))
            {
                // Read Offset in absolute position
                Point Origin = new Point(0, 0);
                // The container's origin is converted to main-window coordinates and divided by
                // the scale factor to match the space of p.
                Point ScrolledOrigin = this.MyOptionsContainer.TransformToVisual(Application.Current.MainWindow).Transform(Origin);
                ScrolledOrigin.X /= GuiHelper.ScaleFactor;
                ScrolledOrigin.Y /= GuiHelper.ScaleFactor;


                // The first row's lower bound is origin Y + 82, and each later row adds 82. For
                // example, with origin Y 100 the bounds are 182, 264 and so on. A tap at Y 200
                // with no scroll fails row 0 and hits row 1.
                int currentYCalibrationValue = (int)ScrolledOrigin.Y + 72 + 10;

                // check the korrect search keybord line
                for (int i = 0; i < this.ResultList.Children.Count; i++)
                {
                    // The scroll offset is added so the tap is compared in content coordinates. If
                    // the hit row is hidden, later rows also pass the test, so the next visible
                    // row receives the tap.
                    if (p.Y + (int)this.MyOptionsContainer.VerticalOffset < currentYCalibrationValue)
                    {
                        SearchKeyboardLine skl = (SearchKeyboardLine)this.ResultList.Children[i];
                        if (skl.Visibility == Visibility.Visible)
                        {
                            skl.Release(p);
                            return;
                        }
                    }
                    currentYCalibrationValue += 82;
                }
                
            }

            // If no row was hit, the letter buttons are checked. Each one feeds its Key into
            // KeyboardInput and returns.
            if (GuiHelper.IsPointInControl(p, this.bA))
            {
                KeyboardInput(Key.A);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bB))
            {
                KeyboardInput(Key.B);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bC))
            {
                KeyboardInput(Key.C);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bD))
            {
                KeyboardInput(Key.D);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bE))
            {
                KeyboardInput(Key.E);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bF))
            {
                KeyboardInput(Key.F);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bG))
            {
                KeyboardInput(Key.G);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bH))
            {
                KeyboardInput(Key.H);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bI))
            {
                KeyboardInput(Key.I);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bJ))
            {
                KeyboardInput(Key.J);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bK))
            {
                KeyboardInput(Key.K);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bL))
            {
                KeyboardInput(Key.L);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bM))
            {
                KeyboardInput(Key.M);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bN))
            {
                KeyboardInput(Key.N);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bO))
            {
                KeyboardInput(Key.O);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bP))
            {
                KeyboardInput(Key.P);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bQ))
            {
                KeyboardInput(Key.Q);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bR))
            {
                KeyboardInput(Key.R);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bS))
            {
                KeyboardInput(Key.S);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bT))
            {
                KeyboardInput(Key.T);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bU))
            {
                KeyboardInput(Key.U);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bV))
            {
                KeyboardInput(Key.V);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bW))
            {
                KeyboardInput(Key.W);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bX))
            {
                KeyboardInput(Key.X);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bY))
            {
                KeyboardInput(Key.Y);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bZ))
            {
                KeyboardInput(Key.Z);
                return;
            }
        }

        /// <summary>
        /// Clearing the string makes ActSearch list every profile from all three sources.
        /// </summary>
        public void Reset()
        {
            this.CurrentSearchString = "";
            this.ValueText.CaretIndex = 0;
            this.ActSearch();
        }

        /// <summary>
        /// Used to queue the no-USB popup through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void VoidDelegate();
    }
}
