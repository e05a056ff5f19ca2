/*
 * Shows profiles read from XML files so the user can page through them and import, save or start
 * one. Reset scans the USB stick paths on a background task and fills CurrentProfiles, and
 * AddProfile appends a single file the user picks. Release hit-tests each tap against the buttons
 * and raises Abort or DoImport. Paging goes through CurrentProfileIndex, which sets
 * CurrentSelectedProfile to fill the text fields and then calls MakeProfileImage to redraw the
 * chart. USB-drive events and language changes update the text from outside, and USB events are
 * moved onto the UI thread first.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MCU_VI.GUI.Popups {
    /// <summary>
    /// Interaction logic for ImportProfile.xaml
    /// </summary>
    public sealed partial class ImportProfile : UserControl, IGuiDialog {
        #region Private member
        /// <summary>
        /// Backing field for USBDriveFound, kept separately so HandleLanguageChanged can rebuild
        /// the drive text in a new language.
        /// </summary>
        private bool MyUSBDriveFound;
        private int MyCurrentProfileIndex;
        /// <summary>
        /// Incremented by each Reset call so that a scan which ends after a newer Reset started
        /// throws away its results.
        /// </summary>
        private int MyResetCount;
        private List<BasicProfile> CurrentProfiles = new List<BasicProfile>();
        /// <summary>
        /// Starts on the quick-start profile for the device type, so the selected profile is not
        /// null before any file has been loaded.
        /// </summary>
        private BasicProfile MyCurrentSelectedProfile = OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill;
        #endregion
        #region Public member

        public event EventHandler Abort;
        public event EventHandler DoImport;

        public bool USBDriveFound {
            get { return MyUSBDriveFound; }
            set {
                MyUSBDriveFound = value;
                // Updates the label as well as the field, so the text always matches the last
                // reported drive state.
                USBDriveFoundText.Text = GuiHelper.GetString(value ? "USBDriveFound" : "NoUSBDriveFound");
            }
        }
        /// <summary>
        /// Wraps around in both directions: with 3 profiles, setting -1 gives index 2 and setting 3
        /// gives 0. When the list is empty the setter returns at once, leaving the index, the
        /// counter text and the chart as they were.
        /// </summary>
        private int CurrentProfileIndex
        {
            get
            {
                return MyCurrentProfileIndex;
            }
            set
            {
                if (CurrentProfiles.Count == 0)
                    return;
                MyCurrentProfileIndex = value;
                if (MyCurrentProfileIndex < 0)
                    MyCurrentProfileIndex = CurrentProfiles.Count - 1;
                if (MyCurrentProfileIndex > (CurrentProfiles.Count - 1))
                    MyCurrentProfileIndex = 0;
                ProfileXofY.Text = (MyCurrentProfileIndex + 1).ToString() + "/" + CurrentProfiles.Count.ToString();
                // The selection must be set before MakeProfileImage, because the chart is drawn
                // from MyCurrentSelectedProfile.
                CurrentSelectedProfile = CurrentProfiles[MyCurrentProfileIndex];
                MakeProfileImage();
            }
        }

        /// <summary>
        /// Works out the scale factors for the chart and passes them to Chart.SetProfile. The
        /// midpoint is the x position of zero speed and zero elevation. For example, with speed and
        /// elevation both from -10 to 20 the midpoint is 150 - 5*(135/15) - 5 = 100, the forward
        /// speed factor is 100/20 = 5, the backward speed factor is 50/10 = 5, and the backward
        /// elevation factor is (145-100)/10 = 4.5.
        /// </summary>
        private void MakeProfileImage()
        {
            double width = 150;
            int borderwidthleft = 5;
            int borderwidthright = 5;
            double MaxSpeed = OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.kmh);
            double MinSpeed = OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.kmh);
            double MaxElevation = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
            double MinElevation = OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
            double midpoint = 0;//virtual position of 0 speed and 0 altitude
            midpoint = width - (Math.Abs(Math.Min(MinSpeed, MinElevation) / 2)) * Math.Abs((width - borderwidthleft - borderwidthright - 5) / ((Math.Max(MaxSpeed, MaxElevation) - Math.Min(MinSpeed, MinElevation)) / 2)) - 5;
            double tresholdspeedfactor = Math.Abs(midpoint / MaxSpeed);
            double tresholdspeedfactorBack = Math.Abs((width - midpoint) / MinSpeed);
            double tresholdaltitudefactor = Math.Abs(midpoint / MaxElevation);
            double tresholdaltitudefactorBack = Math.Abs((width - 5 - midpoint) / MinElevation);

            double altitudefactor = 1.0;
            // On the bicycle the altitude factor maps the maximum power in watts onto the 140
            // usable pixels. On the treadmill the chart is drawn only up to the midpoint.
            if (OptionsManagement.IsBicycleErgometer)
            {
                altitudefactor = Math.Abs((width - borderwidthleft - borderwidthright) / OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W));
            }
            else
            {
                width = midpoint;
            }

            double durationfactor = 1.0;
            // Stretches the profile length to 560 units along the chart, using its time length if
            // present and otherwise its distance length. For example, a time length of 1120 gives
            // a factor of 0.5.
            if (MyCurrentSelectedProfile.TimeLength.HasValue)
            {
                durationfactor = 560.0 / (MyCurrentSelectedProfile.TimeLength.Value);
            }
            else if (MyCurrentSelectedProfile.DistanceLength.HasValue)
            {
                durationfactor = 560.0 / MyCurrentSelectedProfile.DistanceLength.Value;
            }
            // A length of zero would make the factor infinite, so the factor falls back to 1.
            if (Double.IsInfinity(durationfactor))
                durationfactor = 1;
            Chart.SetProfile(this.MyCurrentSelectedProfile, this.LineGreen, this.LineBlue, this.LineBlueDistanceAltitude, (int)width, durationfactor, tresholdspeedfactor, tresholdspeedfactorBack, tresholdaltitudefactor, tresholdaltitudefactorBack, altitudefactor, false, false);
        }

        
        /// <summary>
        /// The setter fills the name and description from the dictionary entry for the current
        /// language code, or an empty string if that language has none. It prefixes the description
        /// with the file name of the profile's file location.
        /// </summary>
        internal BasicProfile CurrentSelectedProfile
        {
            get
            {
                return MyCurrentSelectedProfile;
            }
            set
            {
                string key = DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                ProfileName.Text = value.Name.ContainsKey(key) ? value.Name[key] : "";
                ProfileNameDate.Text = value.CreationDate;
                FileInfo info = new FileInfo(value.FileLocation);
                ProfileDescription.Text = GuiHelper.GetString("File") + ": " + info.Name +Environment.NewLine +( value.Description.ContainsKey(key) ? value.Description[key] : "");
                MyCurrentSelectedProfile = value;                
            }
        }
        #endregion

        /// <summary>
        /// In the designer the constructor stops after InitializeComponent, so it makes no calls to
        /// the options, language or USB singletons there.
        /// </summary>
        public ImportProfile() {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) {
                return;
            }

            if (OptionsManagement.IsBicycleErgometer)
                StartIcon.Source = (BitmapImage)Resources["BicycleWhite"];
            else
                StartIcon.Source = (BitmapImage)Resources["RunnerWhite"];
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Called once here so the labels have text before the first language change.
            HandleLanguageChanged(this, new EventArgs());
            ClockGenerator.GetInstance.USBDriveFoundChanged += GetInstance_USBDriveFoundChanged;
        }

        /// <summary>
        /// The USB event can arrive on another thread. The handler then calls itself again on the
        /// dispatcher, so the label is only changed on the UI thread.
        /// </summary>
        void GetInstance_USBDriveFoundChanged(object sender, EventArgs e) {
            if (Dispatcher.Thread != Thread.CurrentThread) {
                Dispatcher.InvokeAsync(() => GetInstance_USBDriveFoundChanged(sender, e), DispatcherPriority.Normal);
                return;
            }
            USBDriveFound = ClockGenerator.GetInstance.CountUSBPaths > 0;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er) {
        }

        public void HandleLanguageChanged(object sender, EventArgs e) {
            this.SaveText.Text = GuiHelper.GetString("Save");
            Header.Text = GuiHelper.GetString("ImportProfileHeader");
            DescriptionHeader.Text = GuiHelper.GetString("ProfileDescription");
            tAbort.Text = GuiHelper.GetString("Abort");
            tStartProfile.Text = GuiHelper.GetString("StartProfile");
            // Uses the stored drive state so that a language switch does not reset the drive
            // message.
            USBDriveFoundText.Text = GuiHelper.GetString(USBDriveFound ? "USBDriveFound" : "NoUSBDriveFound");
            StorePermanentText.Text = GuiHelper.GetString("StorePermanent");
            InvalidFileSelectedText.Text = GuiHelper.GetString("InvalidProfileFile");
            SelectFileText.Text = GuiHelper.GetString("SelectFileImportProfile");
        }

        public void Press(Point p) {
        }

        public bool StoreProfilePermanent
        {
            get
            {
                return StorePermanent.IsChecked.Value;
            }
        }

        /// <summary>
        /// While the invalid-file overlay is visible, only its Ok button works and every other tap
        /// is ignored. The remaining checks are not exclusive, so only the StorePermanent and
        /// previous/next branches return early.
        /// </summary>
        public void Release(Point p) {
            if (InvalidFileGrid.IsVisible) {
                if (GuiHelper.IsPointInControl(p, this.Ok, false)) {
                    InvalidFileGrid.Visibility = Visibility.Hidden;
                }
                return;
            }
            if (GuiHelper.IsPointInControl(p, this.bAbort, false) && this.bAbort.IsVisible) {
                if (Abort != null) {
                    Abort.Invoke(this, new EventArgs());
                }
            }
            if (GuiHelper.IsPointInControl(p, this.bImport, false)) {
                // Import does nothing while no profile has been loaded, so DoImport is never
                // raised for the quick-start placeholder.
                if (CurrentProfiles.Count == 0)
                    return;
                if (DoImport != null) {
                    DoImport.Invoke(this, new EventArgs());
                }
            }
            if (GuiHelper.IsPointInControl(p, this.bSaveProfile, false) && this.bSaveProfile.IsVisible) {
                bool accept;
                ProfileManagement.Instance.SaveUserProfile(CurrentSelectedProfile, out accept, false);
                // When SaveUserProfile reports accept as false, the profile is added to the
                // available user profiles and the imported message is shown. Otherwise the limit
                // message is shown, and each popup is shown with a value of 5.
                if (accept == false) {
                    ProfileManagement.Instance.AvailableUserProfiles.Add(CurrentSelectedProfile);
                    GuiHelper.SetPopup(GuiHelper.GetString("ProfileImported"), 5);
                } else {
                    GuiHelper.SetPopup(GuiHelper.GetString("ProfileLimitReached"), 5);
                    
                }
            }
            // The button only responds while its text is visible. Reset collapses SelectFile
            // unless the device is ParaControl and not UT.
            if (GuiHelper.IsPointInControl(p, this.SelectFile, false) && this.SelectFileText.IsVisible) {

                bool dialogResult;
                string fileType = "xml files (*.xml)|*.xml";
                string extension = ".xml";
                string fileName = GuiHelper.SelectFile(extension, fileType, out dialogResult);
                if (dialogResult) {
                    AddProfile(fileName);
                }                
            }
            if (GuiHelper.IsPointInControl(p, StorePermanent, false)) {
                StorePermanent.IsChecked = !StorePermanent.IsChecked;
                return;
            }
            if (GuiHelper.IsPointInControl(p, PreviousProfile, false)) {
                this.CurrentProfileIndex--;
                return;
            }
            if (GuiHelper.IsPointInControl(p, NextProfile, false)) {
                this.CurrentProfileIndex++;
            }
        }

        /// <summary>
        /// Returns false and shows the invalid-file overlay when loading throws or returns null. On
        /// success the new profile, now last in the list, becomes the selection, so the user sees
        /// the file just chosen.
        /// </summary>
        public bool AddProfile(string fileName)
        {
            try
            {                
                BasicProfile profile = BasicProfile.Load(fileName);
                if (profile != null)
                {
                    CurrentProfiles.Add(profile);
                }
                else
                {
                    InvalidFileGrid.Visibility = System.Windows.Visibility.Visible;
                    return false;
                }
            }
            catch (Exception)
            {
                InvalidFileGrid.Visibility = System.Windows.Visibility.Visible;
                return false;
            }
            if (CurrentProfiles.Count > 0)
            {
                this.CurrentProfileIndex = CurrentProfiles.Count-1;
            }
            else
            {
                ProfileXofY.Text = "0/0";
                ProfileNameDate.Text = ProfileName.Text = "";
                ProfileDescription.Text = GuiHelper.GetString("NoProfileToImport");
                ProfileName.Text = "";
                LineGreen.Points.Clear();
                LineBlue.Points.Clear();
            }
            return true;
        }

        /// <summary>
        /// Each call clears the list and hides the overlay before it awaits the scan. Every file
        /// ending in ".xml" on each stick path is loaded, and files that fail to load are skipped.
        /// Results go into a local list and are only added after the await.
        /// </summary>
        public async void Reset() {
            int resetId = ++MyResetCount;
            List<BasicProfile> found = new List<BasicProfile>();
            CurrentProfiles.Clear();
            InvalidFileGrid.Visibility = Visibility.Hidden;
            SelectFile.Visibility = OptionsManagement.GetInstance.IsParaControl() && !OptionsManagement.GetInstance.IsUT ? Visibility.Visible : Visibility.Collapsed;
            
            await Task.Run(() => {
                foreach (DirectoryInfo stickpath in CommonFunctions.GetStickPaths().Values) {
                    foreach (FileInfo file in stickpath.GetFiles()) {

                        if (file.Name.EndsWith(".xml")) {
                            try {
                                BasicProfile profile = BasicProfile.Load(file.FullName);
                                if (profile != null) {
                                    found.Add(profile);
                                }
                            } catch (Exception) {

                                continue;
                            }
                        }
                    }
                }
            });
            // A newer Reset has started during the scan, so this result is stale and is dropped to
            // keep it from mixing into the newer list.
            if (resetId != MyResetCount)
                return;
            CurrentProfiles.AddRange(found);
            if (CurrentProfiles.Count > 0) {
                // Selects the first found profile, which fills the text and redraws the chart
                // through the index setter.
                this.CurrentProfileIndex = 0;
            } else {
                // With nothing found the counter shows 0/0, the text fields are cleared and the
                // green and blue chart lines are emptied.
                ProfileXofY.Text = "0/0";
                ProfileNameDate.Text = ProfileName.Text = "";
                ProfileDescription.Text = GuiHelper.GetString("NoProfileToImport");
                ProfileName.Text = "";
                LineGreen.Points.Clear();
                LineBlue.Points.Clear();
            }

            
        }

        public void KeyboardInput(Key key, bool isDown = true) {
        }

        public bool DoGUIBack() {
            return false;
        }
    }
}
