/*
 * Lets the user pick a training profile or test, preview it as a chart and a step table, and start
 * it on a treadmill, bicycle or ladder ergometer. AddProfiles fills the built-in profile and test
 * lists for the ergometer type. The CurrentMode setter builds CurrentProfiles for profile, test or
 * favorite mode, and SetSelectMode chooses that mode after applying the lock options. Assigning
 * CurrentProfileIndex selects an entry, which in turn sets CurrentSelectedProfile (names, scales,
 * table), MakeProfileImage and SetNewProfile. Touch, hardware-key and keyboard input go to the
 * topmost visible overlay first. A start request can pass through a parameter dialog, a
 * perturbation warning with a PIN, or a position-control choice before the Start event is raised.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.GUI.Controls;
using static MCU_VI.GUI.Controls.ServiceDebugView;
using MCU_VI.GUI.Popups;
using MCU_VI.GUI.Screens.ProfileSelection.Editor;
using MCU_VI.Logic;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Line = System.Windows.Shapes.Line;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.Ladder;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Control.Treadmill.PositionControl;

namespace MCU_VI.GUI.Screens.ProfileSelection
{
    /// <summary>
    /// Interaktionslogik für SelectProfile.xaml
    /// </summary>
    public sealed partial class SelectProfile : UserControl, IGuiDialog
    {
        #region Properties

        #region Event-Handling

        /// <summary>
        /// Raised when the hardware Stop key is released or the abort button is tapped. This
        /// control changes no visibility of its own when it raises the event.
        /// </summary>
        public event EventHandler Abort;
        /// <summary>
        /// Raised once a profile is ready to run. The args say whether the position-control variant
        /// was chosen, and GetSelectedProfileToStart returns the profile that handlers should read.
        /// </summary>
        public event EventHandler<EventArgsStartPosition> Start;

        #endregion

        #region CustomTypes

        /// <summary>
        /// Selects which list CurrentProfiles holds. profile is the first member, so it is also the
        /// default value of MyCurrentMode before any assignment.
        /// </summary>
        public enum SelectMode { profile, test, fav }

        #endregion

        #region public

        /// <summary>
        /// Built-in profiles for the current ergometer type. AddProfiles clears and refills this
        /// list in place, and the CurrentMode setter always puts these ahead of user profiles.
        /// </summary>
        public List<BasicProfile> AvailableProfiles = new List<BasicProfile>();

        /// <summary>
        /// Built-in tests, also cleared and refilled in place by AddProfiles. In test mode
        /// CurrentProfiles refers to this same list object rather than to a copy of it.
        /// </summary>
        public List<BasicProfile> AvailableTests = new List<BasicProfile>();

        /// <summary>
        /// The getter can return a different mode from the one last assigned, because the setter
        /// falls back to profile mode whenever the chosen list comes out empty.
        /// </summary>
        public SelectMode CurrentMode
        {
            get => MyCurrentMode;
            set
            {
                // Every assignment builds the selection list from scratch and ends by setting the
                // index to 0, which redraws the preview. Assigning the same mode again therefore
                // works as a full refresh.
                CurrentProfiles = new List<BasicProfile>();
                if (value == SelectMode.profile)
                {
                    // User profiles are gathered in their own list so that only they are sorted.
                    // Built-ins keep the order AddProfiles gave them and stay at the front.
                    List<BasicProfile> allUserProfiles = new List<BasicProfile>();
                    CurrentProfiles.AddRange(AvailableProfiles);
                    allUserProfiles.AddRange(ProfileManagement.Instance.AvailableUserProfiles);
                    // Profiles held on the main terminal join the list only under para control.
                    if (OptionsManagement.GetInstance.IsParaControl())
                    {
                        List<BasicProfile> mainProfiles = ProfileManagement.Instance.AvailableUserProfilesMainTerminal;
                        allUserProfiles.AddRange(mainProfiles);

                    }
                    // Sorting uses BasicProfile's own comparison, and main-terminal and local user
                    // profiles are mixed together by it.
                    allUserProfiles.Sort();
                    CurrentProfiles.AddRange(allUserProfiles);
                }
                else if (value == SelectMode.test)
                {
                    // This is a reference to AvailableTests, not a copy. A later AddProfiles call
                    // therefore changes what test mode shows without the setter running again.
                    CurrentProfiles = AvailableTests;
                }
                else
                {
                    bool lockedProfiles = (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockProfiles_201, typeof(OptionBool)) as OptionBool).Value;
                    bool lockedTests = (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockTests_202, typeof(OptionBool)) as OptionBool).Value;
                    // With profiles locked, no favorites are collected at all. The list stays
                    // empty, and the fallback below switches to profile mode.
                    if (!lockedProfiles)
                    {
                        // Favorites come from four sources in turn: built-in profiles, tests,
                        // local user profiles and, under para control, main-terminal profiles.
                        foreach (BasicProfile prof in AvailableProfiles)
                        {
                            if (prof.IsFavorite)
                            {
                                CurrentProfiles.Add(prof);
                            }
                        }
                        foreach (BasicProfile prof in AvailableTests)
                        {
                            if (prof.IsFavorite)
                            {
                                CurrentProfiles.Add(prof);
                            }
                        }
                        foreach (BasicProfile prof in ProfileManagement.Instance.AvailableUserProfiles)
                        {
                            if (prof.IsFavorite)
                            {
                                CurrentProfiles.Add(prof);
                            }
                        }
                        if (OptionsManagement.GetInstance.IsParaControl())
                        {
                            foreach (BasicProfile prof in ProfileManagement.Instance.AvailableUserProfilesMainTerminal)
                            {
                                if (prof.IsFavorite)
                                {
                                    CurrentProfiles.Add(prof);
                                }
                            }
                        }
                        // All favorites are sorted together, so built-in entries and tests can end
                        // up between user profiles.
                        CurrentProfiles.Sort();

                    }
                }
                // This is the fallback for an empty list. For example, if favorites are requested
                // but none are marked, the list becomes the built-ins plus the local user profiles
                // and the stored mode becomes profile. Release compares CurrentMode after setting
                // fav to detect this case. The fallback sorts ProfileManagement's list in place
                // and does not add main-terminal profiles.
                if (CurrentProfiles.Count == 0) // no favorites custom profiles, tests etc.
                {
                    ProfileManagement.Instance.AvailableUserProfiles.Sort();
                    CurrentProfiles.AddRange(AvailableProfiles);
                    CurrentProfiles.AddRange(ProfileManagement.Instance.AvailableUserProfiles);
                    MyCurrentMode = SelectMode.profile;
                }
                else
                {
                    this.MyCurrentMode = value;
                }
                // The index setter runs against the new list. It sets the selected profile,
                // redraws the chart and updates which buttons are visible.
                CurrentProfileIndex = 0;
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Points either at a list built by the CurrentMode setter or AddProfiles, or at
        /// AvailableTests itself.
        /// </summary>
        private List<BasicProfile> CurrentProfiles = null;

        /// <summary>
        /// Static, so one flag covers every instance. EditorVisible can then be read without a
        /// reference to the screen.
        /// </summary>
        private static bool MyEditorVisible = false;

        /// <summary>
        /// Backing field. It is only written through CurrentProfileIndex, which wraps out-of-range
        /// values.
        /// </summary>
        private int MyCurrentProfileIndex;

        /// <summary>
        /// Backing field for CurrentMode. It is only written by the CurrentMode setter, either with
        /// the requested mode or with profile on fallback.
        /// </summary>
        private SelectMode MyCurrentMode;

        /// <summary>
        /// Selection in place before the first index assignment: the quick-start profile for the
        /// ergometer type. The constructor replaces it when SetSelectMode runs.
        /// </summary>
        BasicProfile MyCurrentSelectedProfile = OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill;

        #endregion

        #endregion

        #region Methods

        #region public

        /// <summary>
        /// The order of steps matters. Handlers and texts are wired first, AddProfiles fills the
        /// built-in lists, and only then does LockOptions_ValueChanged build the first selection
        /// list, which reads those lists.
        /// </summary>
        public SelectProfile()
        {
            InitializeComponent();
            // Search results, abort and the import request from the search overlay come back
            // through these three handlers.
            Search.ProfileSelected += Search_ProfileSelected;
            Search.Abort += Search_Abort;
            Search.Import += Search_Import;

            // The start button icon depends only on the ergometer type and is set once here.
            if (OptionsManagement.IsBicycleErgometer)
            {
                StartIcon.Source = (BitmapImage)Resources["BicycleWhite"];
            }
            else
            {
                StartIcon.Source = (BitmapImage)Resources["RunnerWhite"];
            }

            // MyQuestion is the delete confirmation opened from the DeleteUserProfile button; Yes
            // performs the deletion.
            MyQuestion.Yes += MyQuestion_Yes;
            MyQuestion.No += MyQuestion_No;

            // The running direction and five option values all go to one handler. It rescales user
            // profiles and rebuilds the lists, so changing a speed or elevation limit refreshes
            // the screen.
            OptionsManagement.GetInstance.RunningDirectionChanged += Optionsmanagment_RunningDirectionChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed)).ValueChanged += Optionsmanagment_RunningDirectionChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation)).ValueChanged += Optionsmanagment_RunningDirectionChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_244, typeof(OptionSpeed)).ValueChanged += Optionsmanagment_RunningDirectionChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140, typeof(OptionSpeed)).ValueChanged += Optionsmanagment_RunningDirectionChanged;
            // The perturbation lock decides whether AddProfiles includes the perturbation and
            // high-acceleration profiles, which is why a change to it must rebuild the lists.
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209, typeof(OptionBool)).ValueChanged += Optionsmanagment_RunningDirectionChanged;

            MyEnterLockPinCode.Apply += MyEnterLockPinCode_Apply;
            MyEnterLockPinCode.AbortInput += MyEnterLockPinCode_AbortInput;

            MyEnterLockPinCode.SetFallPreventionVisible();

            MyPerturbationWarning.AbortPerturbation += MyPerturbationWarning_AbortPerturbation;
            MyPerturbationWarning.Accepted += MyPerturbationWarning_Accepted;

            // Subscribes for later language changes and calls the handler once right away, so the
            // labels have text before the first change.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            this.HandleLanguageChanged(this, new EventArgs());

            (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockProfiles_201, typeof(OptionBool)) as OptionBool).ValueChanged += LockOptions_ValueChanged;
            (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockTests_202, typeof(OptionBool)) as OptionBool).ValueChanged += LockOptions_ValueChanged;
            
            // Passing false leaves user profiles out here, because the CurrentMode setter reached
            // through the next line adds them itself.
            AddProfiles(false);
            // Builds the first selection list and styles the buttons by applying the lock options.
            // The mode is still the default, profile, which the locks may redirect.
            LockOptions_ValueChanged(this, new EventArgs());

            // Wires the parameter dialogs before they are hidden below, so their Start and Abort
            // events are handled from the first use.
            AddHandlers();
            // All parameter dialogs start hidden. StartSelectedProfile shows the matching one
            // together with TestParameterGrid.
            TestParameterGrid.Visibility = Visibility.Hidden;
            MyGradedTestParameters.Visibility = Visibility.Hidden;
            MyIsoParameters.Visibility = Visibility.Hidden;
            MyUKKParameters.Visibility = Visibility.Hidden;
            MyPWCParameters.Visibility = Visibility.Hidden;
            MyRampParameters.Visibility = Visibility.Hidden;

            // Starting from the editor, cancelling it, and any change in its visibility, which is
            // mirrored into the static MyEditorVisible.
            MyProfileEditor.StartProfile += MyProfileEditor_StartProfile;
            MyProfileEditor.Cancel += MyProfileEditor_Cancel;
            MyProfileEditor.IsVisibleChanged += MyProfileEditor_IsVisibleChanged;
            MyGPXImport.Abort += MyGPXImport_Abort;
            MyGPXImport.DoImport += MyGPXImport_DoImport;
            MyGPXImport.ShowPopup += MyGPXImport_ShowPopup;

            // The position-control choice dialog, shown by CheckPositionStart, reports back
            // through these three events.
            MyAutoPositionControl.StartProfileWithoutPositionControl += MyAutoPositionControl_StartProfileWithoutPositionControl;
            MyAutoPositionControl.StartProfileWithPositionControl += MyAutoPositionControl_StartProfileWithPositionControl;
            MyAutoPositionControl.AbortStart += MyAutoPositionControl_AbortStart;
        }

        /// <summary>
        /// Aborting closes the choice dialog without raising Start, and the current selection stays
        /// as it was.
        /// </summary>
        private void MyAutoPositionControl_AbortStart(object sender, EventArgs e)
        {
            MyAutoPositionControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The user chose position control, so Start carries true. The dialog closes after the
        /// event handlers have run.
        /// </summary>
        private void MyAutoPositionControl_StartProfileWithPositionControl(object sender, EventArgs e)
        {
            Start?.Invoke(this, new EventArgsStartPosition(true));
            MyAutoPositionControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The user declined position control, so Start carries false.
        /// </summary>
        private void MyAutoPositionControl_StartProfileWithoutPositionControl(object sender, EventArgs e)
        {
            Start?.Invoke(this, new EventArgsStartPosition());
            MyAutoPositionControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Carries the position-control choice with Start. The parameterless constructor means
        /// false and is used by every path except the position-control confirmation.
        /// </summary>
        public class EventArgsStartPosition : EventArgs
        {
            public bool StartWithPositionControl;

            public EventArgsStartPosition(bool startWithPositionControl)
            {
                this.StartWithPositionControl = startWithPositionControl;
            }

            public EventArgsStartPosition()
            {
                this.StartWithPositionControl = false;
            }
        }

        /// <summary>
        /// Replaces the search overlay with the import-way chooser, whose buttons Release handles
        /// directly.
        /// </summary>
        private void Search_Import(object sender, EventArgs e)
        {
            ImportWay.Visibility = Visibility.Visible;
            Search.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// GPX import messages go out through the same ShowDebugPopup event that the favorites
        /// button uses.
        /// </summary>
        private void MyGPXImport_ShowPopup(object sender, GPXImport.EventArgsString e)
        {
            ShowDebugPopup?.Invoke(this, new DebugEventArgs(e.Message));
        }

        /// <summary>
        /// A successful GPX import opens a reset editor with the imported profile. It passes null
        /// where the edit path passes the profile being edited.
        /// </summary>
        private void MyGPXImport_DoImport(object sender, EventArgs e)
        {
            MyGPXImport.Visibility = Visibility.Hidden;
            MyProfileEditor.Reset();
            MyProfileEditor.Visibility = Visibility.Visible;
            MyProfileEditor.SetNewProfile(MyGPXImport.CurrentProfile, null);
        }

        private void MyGPXImport_Abort(object sender, EventArgs e)
        {
            MyGPXImport.Visibility = Visibility.Hidden;
        }

        private void Search_Abort(object sender, EventArgs e)
        {
            Search.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Closing the PIN entry gives the chart back the hit testing that StartSelectedProfile
        /// turned off. Nothing starts.
        /// </summary>
        private void MyEnterLockPinCode_AbortInput(object sender, EventArgs e)
        {
            MyEnterLockPinCode.Visibility = Visibility.Hidden;
            ChartGrid.IsHitTestVisible = true;
        }



        /// <summary>
        /// The dialog is closed and hit testing restored before the check, so a wrong PIN simply
        /// closes the dialog without raising Start.
        /// </summary>
        private void MyEnterLockPinCode_Apply(object sender, EventArgs e)
        {
            MyEnterLockPinCode.Visibility = Visibility.Hidden;
            ChartGrid.IsHitTestVisible = true;

            // Accepts either the fixed perturbation PIN or the personal password stored for the
            // Pertrubation mode.
            if (MyEnterLockPinCode.CurrentValueString == OptionsManagement.PerturbationPin || PersonalisationSettings.CheckPersonalPassword(PersonalisationSettings.CustomPWEnum.Pertrubation, MyEnterLockPinCode.CurrentValueString) == true)
            {
                // For the high-acceleration profile, the perturbation state is marked Allowed
                // before Start is raised. The arguments are passed exactly as they stand.
                if (this.CurrentSelectedProfile != null && this.CurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.HighAcceleration)
                {
                    Perturbation.Instance.SetHighAccelerationState(Perturbation.PerturbationStateEnum.Allowed, -99, false);
                }
                Start?.Invoke(this, new EventArgsStartPosition());
            }
        }

        /// <summary>
        /// Runs after the perturbation warning is accepted and prepares the PIN entry for a masked
        /// input of at most seven digits, with a header chosen by the warning's high-acceleration
        /// flag. ChartGrid stays unclickable until the PIN dialog applies or aborts.
        /// </summary>
        private void MyPerturbationWarning_Accepted(object sender, EventArgs e)
        {
            MyEnterLockPinCode.HeaderString = GuiHelper.GetString(MyPerturbationWarning.isHighAccelMode ? "HighAccelerationPin": "PerturbationPin");
            MyEnterLockPinCode.ResetInput();
            MyEnterLockPinCode.ExpectedPassword = new string[] { OptionsManagement.PerturbationPin };
            MyEnterLockPinCode.CustomPWMode = PersonalisationSettings.CustomPWEnum.Pertrubation;
            MyEnterLockPinCode.UnitString = "";
            MyEnterLockPinCode.IsPassword = true;
            MyEnterLockPinCode.MinValue = 0;
            MyEnterLockPinCode.MaxValue = 9999999;
            this.MyPerturbationWarning.Visibility = Visibility.Hidden;
            MyEnterLockPinCode.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Declining the warning closes it and gives the chart its hit testing back, and nothing
        /// starts.
        /// </summary>
        private void MyPerturbationWarning_AbortPerturbation(object sender, EventArgs e)
        {
            this.MyPerturbationWarning.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;
        }

        /// <summary>
        /// Static, and raised with a null sender, so subscribers do not learn which instance
        /// changed.
        /// </summary>
        public static event EventHandler EditorVisibleChanged;

        /// <summary>
        /// Copies the editor's IsVisible into the shared flag before notifying, so handlers that
        /// read EditorVisible see the new value.
        /// </summary>
        private void MyProfileEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MyEditorVisible = MyProfileEditor.IsVisible;
            if (EditorVisibleChanged != null)
            {
                EditorVisibleChanged(null, new EventArgs());
            }
        }

        /// <summary>
        /// Answering No only closes the confirmation; the list and the selection stay unchanged.
        /// </summary>
        private void MyQuestion_No(object sender, EventArgs e)
        {
            MyQuestion.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Deletes the profile at the current index. The Delete button is shown only for profiles
        /// found in a user profile list (see SetNewProfile), and it is hidden in test mode.
        /// </summary>
        private void MyQuestion_Yes(object sender, EventArgs e)
        {
            MyQuestion.Visibility = Visibility.Hidden;
            // Under para control on a unit where IsUT holds, a profile with a nonzero ID is also
            // deleted on the main terminal. A profile with ID 0 is removed only locally.
            if (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT && CurrentProfiles[CurrentProfileIndex].ID != 0)
            {
                MSRRemote.Instance.DeleteUserProfileOnMainTerminal(CurrentProfiles[CurrentProfileIndex].ID);
            }

            // Removes the profile through ProfileManagement and from the list on display. The
            // index is still valid for the RemoveAt call, because it is adjusted only afterwards.
            ProfileManagement.Instance.DeleteUserProfile(CurrentProfiles[CurrentProfileIndex], true);
            CurrentProfiles.RemoveAt(CurrentProfileIndex);
            // Clamps the index after the removal. For example, deleting index 2 of 3 leaves a
            // count of 2, so the index becomes 1. If the list becomes empty, the setter ends with
            // a null selection.
            if (CurrentProfileIndex > CurrentProfiles.Count - 1)
            {
                CurrentProfileIndex = CurrentProfiles.Count - 1;
            }
            else
            {
                // Assigning the same value reruns the setter. The profile that moved into this
                // slot becomes selected, and the chart, table and counter are redrawn.
                CurrentProfileIndex = CurrentProfileIndex;
            }
        }

        /// <summary>
        /// Cancelling the editor rebuilds the list from the current user profiles, except in test
        /// mode, where the test list and selection stay as they were. The rebuild moves the index
        /// back to 0.
        /// </summary>
        private void MyProfileEditor_Cancel(object sender, EventArgs e)
        {
            MyProfileEditor.Visibility = Visibility.Hidden;
            if (this.CurrentMode != SelectMode.test)
            {
                SetSelectMode(this.CurrentMode);
            }
        }

        /// <summary>
        /// The editor's current profile becomes the selection and then goes through the same
        /// position-control check as a normal start.
        /// </summary>
        private void MyProfileEditor_StartProfile(object sender, EventArgs e)
        {
            this.CurrentSelectedProfile = MyProfileEditor.CurrentProfile;
            CheckPositionStart();
        }

        /// <summary>
        /// Shows the position-control choice only when the profile has position-control steps and
        /// the hardware reports that position control is available. Otherwise Start is raised at
        /// once, without position control.
        /// </summary>
        private void CheckPositionStart()
        {
            if (this.CurrentSelectedProfile.HasPositionControlSteps && PositionControl.Instance.IsAvailable)
            {
                MyAutoPositionControl.Visibility = Visibility.Visible;
            }
            else
            {
                Start?.Invoke(this, new EventArgsStartPosition());
            }
        }

        /// <summary>
        /// Each lock-option change runs SetSelectMode again with the current mode. The new locks
        /// may redirect the mode, and the button styling is updated.
        /// </summary>
        private void LockOptions_ValueChanged(object sender, EventArgs e)
        {
            this.SetSelectMode(this.CurrentMode);
        }

        /// <summary>
        /// async void because it is an event handler. Option events may fire off the UI thread, so
        /// the work is marshalled to the Dispatcher first.
        /// </summary>
        private async void Optionsmanagment_RunningDirectionChanged(object sender, EventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                // Queues this same handler on the UI thread and waits for it. The early return
                // keeps the rest of the body from running on the calling thread.
                await Dispatcher.InvokeAsync(() => Optionsmanagment_RunningDirectionChanged(sender, e), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            // User profiles are rescaled before the lists are rebuilt, so the rebuilt selection
            // and chart use the new scaling.
            ProfileManagement.Instance.ScaleUserProfilesAccordingToDirection();
            AddProfiles(true);
            // The index is saved across SetSelectMode, because the CurrentMode setter resets it to
            // 0. SetSelectMode runs synchronously here since this code is already on the UI
            // thread, so the restore happens after the rebuild. Restoring goes through the setter,
            // so it wraps: a saved 7 with a list of 5 becomes 0.
            int save = this.CurrentProfileIndex;
            SetSelectMode(this.CurrentMode);
            this.CurrentProfileIndex = save;
        }

        private void ActUserProfiles()
        {
        }

        /// <summary>
        /// Lets other screens check whether a profile editor is open without holding a reference to
        /// this screen.
        /// </summary>
        public static bool EditorVisible
        {
            get
            {
                return MyEditorVisible;
            }
        }

        /// <summary>
        /// Rebuilds AvailableProfiles and AvailableTests for the ergometer type, gives
        /// CurrentProfiles a fresh copy of the profiles, and passes the built-in lists to the
        /// search overlay. Only the bicycle, ladder and treadmill branches exist, chosen in that
        /// order.
        /// </summary>
        private void AddProfiles(bool addUserProfiles)
        {
            AvailableProfiles.Clear();
            AvailableTests.Clear();

            if (OptionsManagement.IsBicycleErgometer)
            {
                //quickstart:
                if (BasicProfile.RPMProfile == null)
                {
                    // The quick-start profiles are initialised lazily. If the RPM profile is still
                    // missing after that, CreateBikeProfiles gets one more chance to create it.
                    BasicProfile.InitQuickstart();
                }

                if (BasicProfile.RPMProfile == null)
                {
                    BasicProfile.CreateBikeProfiles();
                }

                // On a bicycle the only built-in profile is the RPM profile, and the only test is
                // the PWC test.
                AvailableProfiles.Add(BasicProfile.RPMProfile);

                //tests:
                AvailableTests.Add(BEStandardProfiles.Instance.PWCTest.MyProfile);
            }
            else if (OptionsManagement.IsLadderErgometer)
            {
                // The ladder gets three standard profiles plus a ramp placeholder.
                // StartSelectedProfile turns the placeholder into a concrete ramp when started.
                AvailableProfiles.Add(LadderStandardProfiles.GetProfile(LadderStandardProfiles.AvailableProfiles.Profile1));
                AvailableProfiles.Add(LadderStandardProfiles.GetProfile(LadderStandardProfiles.AvailableProfiles.Profile2));
                AvailableProfiles.Add(LadderStandardProfiles.GetProfile(LadderStandardProfiles.AvailableProfiles.Profile3));
                AvailableProfiles.Add(RMStandardProfiles.GetRampDummyProfile());

                AvailableTests.Add(RMStandardTests.ConconiProfileDummy);
                AvailableTests.Add(RMStandardTests.GradedTestProfileDummy);
            }
            else
            {
                //quickstart:
                if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209))
                {
                    // The perturbation and high-acceleration profiles are offered only while the
                    // perturbation option is unlocked. A change to that option reruns this method
                    // through the option handler.
                    AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.PerturbationProfile));
                    AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.HighAccelerationProfile));
                }
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.EnduranceIntervalBeginner));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.EnduranceIntervalStandard));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.ProgressiveInterval));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.EnduranceIntervalBeginnerWithElevation));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.EnduranceIntervalStandardWithElevation));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.ProgressiveIntervalWithElevation));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.HochfellnLauf));
                AvailableProfiles.Add(RMStandardProfiles.GetRampDummyProfile());

                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.Interval600m));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.Interval500m));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.Interval400m));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.Interval300_600mPyramid));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.Interval300_600m));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.Interval300m));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.ProfileVO02_10k));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.ProfileVO02_11k));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.ProfileVO02_12k));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.ProfileVO02_14k));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.ProfileSuperBalke));
                AvailableProfiles.Add(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.WalkingProtocol));

                //tests:
                AvailableTests.Add(RMStandardTests.UKKProfile);
                // The Conconi and graded-test entries are placeholders. Starting them opens a
                // parameter dialog that builds the actual profile.
                AvailableTests.Add(RMStandardTests.ConconiProfileDummy);
                AvailableTests.Add(RMStandardTests.GradedTestProfileDummy);
                AvailableTests.Add(RMStandardTests.GetGardnerProfile());
                AvailableTests.Add(RMStandardTests.GetNaughtonProtocol());
                AvailableTests.Add(RMStandardTests.GetEllestadAProtocol());
                AvailableTests.Add(RMStandardTests.GetEllestadBProtocol());
                AvailableTests.Add(RMStandardTests.GetCooperProtocol());
                AvailableTests.Add(RMStandardTests.GetBalkeProtocol());
                AvailableTests.Add(RMStandardTests.GetBruceProtocol());
                AvailableTests.Add(RMStandardTests.GetModifiedBruceProtocol());
                AvailableTests.Add(RMStandardTests.GetChesterTreadmillWalkTest());
                // The FitKids test is offered only on a treadmill running forward.
                if (OptionsManagement.GetInstance.RunningDirectionIsForward && OptionsManagement.IsTreadmill)
                {
                    AvailableTests.Add(RMStandardTests.FitKidsProfil);
                }
            }

            // A copy, so later changes to CurrentProfiles leave AvailableProfiles untouched.
            CurrentProfiles = new List<BasicProfile>(this.AvailableProfiles);

            // Only the option-change handler passes true. The constructor relies on the
            // CurrentMode setter to add user profiles.
            if (addUserProfiles)
            {
               
                CurrentProfiles.AddRange(ProfileManagement.Instance.AvailableUserProfiles);
            }

            // The search overlay receives the built-in lists only. User profiles are not passed in
            // here.
            this.Search.SetProfiles(AvailableProfiles, AvailableTests);
        }

        /// <summary>
        /// Connects the parameter dialogs' Start and Abort events and the scale controls' change
        /// events. The constructor calls it once.
        /// </summary>
        private void AddHandlers()
        {
            MyImportProfile.Abort += MyImportProfile_Abort;
            MyImportProfile.DoImport += MyImportProfile_DoImport;

            MyConconi.Start += MyConconi_Start;
            MyConconi.Abort += MyConconi_Abort;
            MyRampParameters.Start += MyRampParameters_Start;
            MyRampParameters.Abort += MyRampParameters_Abort;
            MyGradedTestParameters.Start += MyGradedTestParameters_Start;
            MyGradedTestParameters.Abort += MyGradedTestParameters_Abort;
            MyUKKParameters.Start += MyUKKParameters_Start;
            MyUKKParameters.Abort += MyUKKParameters_Abort;
            MyIsoParameters.Start += MyIsoParameters_Start;
            MyIsoParameters.Abort += MyIsoParameters_Abort;

            // Moving the elevation or speed scale redraws the chart with the scaled profile. The
            // time scale is not wired here.
            ScaleElevation.CurrentValueChanged += ScaleParameter_CurrentValueChanged;
            ScaleSpeed.CurrentValueChanged += ScaleParameter_CurrentValueChanged;
            MyPWCParameters.Abort += MyPWCParameters_Abort;
            MyPWCParameters.Start += MyPWCParameters_Start;
        }

        /// <summary>
        /// Closes the ramp dialog together with the shared backdrop grid.
        /// </summary>
        private void MyRampParameters_Abort(object sender, EventArgs e)
        {
            this.MyRampParameters.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds a concrete ramp from the dialog's target speed, read in the currently displayed
        /// speed unit, and from its duration. It raises Start directly, without a position-control
        /// check.
        /// </summary>
        private void MyRampParameters_Start(object sender, EventArgs e)
        {
            this.MyRampParameters.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;

            this.CurrentSelectedProfile = RMStandardProfiles.GetRampProfile(new SpeedValue(MyRampParameters.TargetSpeed.CurrentValue, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), (int)MyRampParameters.Duration.CurrentValue, true);

            Start?.Invoke(this, new EventArgsStartPosition());
        }

        /// <summary>
        /// PWC parameters are applied to the single shared PWC test object, whose profile then
        /// becomes the selection. GetSelectedProfileToStart returns that profile unscaled.
        /// </summary>
        private void MyPWCParameters_Start(object sender, EventArgs e)
        {
            this.MyPWCParameters.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;
            BEStandardProfiles.Instance.PWCTest.CreateNewPWCTest(this.MyPWCParameters.StartPowerValue, this.MyPWCParameters.Duration, this.MyPWCParameters.StepIncrement, this.MyPWCParameters.AbortHeartRate);
            this.CurrentSelectedProfile = BEStandardProfiles.Instance.PWCTest.MyProfile;
            Start?.Invoke(this, new EventArgsStartPosition());
        }

        /// <summary>
        /// Closing the dialog gives the chart its hit testing back. Nothing starts.
        /// </summary>
        private void MyUKKParameters_Abort(object sender, EventArgs e)
        {
            this.MyUKKParameters.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;
        }

        private void MyPWCParameters_Abort(object sender, EventArgs e)
        {
            this.MyPWCParameters.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;
        }

        /// <summary>
        /// UKK needs no profile rebuild here; the selected UKK profile is started as it is, and
        /// GetSelectedProfileToStart reports it as a Test.
        /// </summary>
        private void MyUKKParameters_Start(object sender, EventArgs e)
        {
            this.MyUKKParameters.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start Ukk");
            Start?.Invoke(this, new EventArgsStartPosition());
        }

        private void MyIsoParameters_Abort(object sender, EventArgs e)
        {
            this.MyIsoParameters.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;
        }

        /// <summary>
        /// Stores the chosen ISO RPM on the shared RPM profile and selects that profile, so the
        /// start uses the new setting.
        /// </summary>
        private void MyIsoParameters_Start(object sender, EventArgs e)
        {
            this.MyIsoParameters.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;

            BasicProfile.SetIsoRPM(MyIsoParameters.IsoRPMSetting);
            CurrentSelectedProfile = BasicProfile.RPMProfile;
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start iso");
            Start?.Invoke(this, new EventArgsStartPosition());
        }

        /// <summary>
        /// Redraws the chart scaled whenever the speed or elevation scale value changes.
        /// </summary>
        private void ScaleParameter_CurrentValueChanged(object sender, ScaleValue.EventArgsScale e)
        {
            this.MakeProfileImage(true);
        }

        private void MyGradedTestParameters_Abort(object sender, EventArgs e)
        {
            this.TestParameterGrid.Visibility = this.MyGradedTestParameters.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;
        }

        /// <summary>
        /// Builds the graded test from the six dialog values and selects it. It starts directly,
        /// without a position-control check.
        /// </summary>
        private void MyGradedTestParameters_Start(object sender, EventArgs e)
        {
            this.TestParameterGrid.Visibility = this.MyGradedTestParameters.Visibility = Visibility.Hidden;

            this.ChartGrid.IsHitTestVisible = true;
            CurrentSelectedProfile = RMStandardTests.GetGradedProfile(this.MyGradedTestParameters.GradedTestStartSpeed, this.MyGradedTestParameters.GradedTestSpeedIncrement, this.MyGradedTestParameters.GradedTestStartElevation, this.MyGradedTestParameters.GradedTestAcceleration, this.MyGradedTestParameters.GradedTestStepInterval, this.MyGradedTestParameters.GradedTestPauseInterval);
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "start graded test");
            Start?.Invoke(this, new EventArgsStartPosition());
        }

        /// <summary>
        /// Hides the backdrop grid and the Conconi dialog and gives the chart its hit testing back.
        /// </summary>
        private void MyConconi_Abort(object sender, EventArgs e)
        {

            this.TestParameterGrid.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;

            this.ChartGrid.IsHitTestVisible = true;

            this.MyConconi.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds the Conconi profile from start speed, lap length and increment and selects it
        /// before raising Start.
        /// </summary>
        private void MyConconi_Start(object sender, EventArgs e)
        {

            this.TestParameterGrid.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;
            this.MyConconi.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;
            CurrentSelectedProfile = RMStandardTests.GetConconiProfile(this.MyConconi.ConconiStartSpeed, this.MyConconi.ConconiLapLength, this.MyConconi.ConconiIncrement);
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "start conconi");
            Start?.Invoke(this, new EventArgsStartPosition());
        }

        /// <summary>
        /// Selects the imported profile and closes the import overlay, the backdrop and the dialog
        /// together.
        /// </summary>
        private void MyImportProfile_DoImport(object sender, EventArgs e)
        {
            this.gridImport.Visibility = this.MyImportProfile.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;
            CurrentSelectedProfile = this.MyImportProfile.CurrentSelectedProfile;
            // If saving permanently is requested, the profile is written through
            // ProfileManagement. It is added to the in-memory user list only when the save
            // reported that it did not overwrite an existing profile, which avoids a duplicate
            // entry.
            if (this.MyImportProfile.StoreProfilePermanent)
            {
                bool overwritten;
                ProfileManagement.Instance.SaveUserProfile(this.MyImportProfile.CurrentSelectedProfile, out overwritten, false);
                if(overwritten == false)
                { ProfileManagement.Instance.AvailableUserProfiles.Add(this.MyImportProfile.CurrentSelectedProfile); }
            }
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "start imported profile");
            // Imported profiles go through the position-control check, unlike the parameter-dialog
            // tests.
            CheckPositionStart();
        }

        private void MyImportProfile_Abort(object sender, EventArgs e)
        {
            this.gridImport.Visibility = this.MyImportProfile.Visibility = this.TestParameterGrid.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;
        }

        /// <summary>
        /// Refreshes only the static labels. Profile names and descriptions change language on the
        /// next selection, through the CurrentSelectedProfile setter.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.SelectProfileProfile.Text = GuiHelper.GetString("SelectProfileProfile");
            this.SelectProfileTests.Text = GuiHelper.GetString("SelectProfileTests");
            this.ImportProfile.Text = GuiHelper.GetString("ImportProfile");
            this.tAbort.Text = GuiHelper.GetString("Abort");
            this.tStartProfile.Text = GuiHelper.GetString("ProfileStart");
            this.Editor.Text = GuiHelper.GetString("CreateOwnProfile");
        }

        /// <summary>
        /// Setting this property is the main way a selection happens. It wraps the index, updates
        /// the "x/y" counter, selects the profile, redraws the chart and sets button visibility.
        /// </summary>
        private int CurrentProfileIndex
        {
            get
            {
                return this.MyCurrentProfileIndex;
            }
            set
            {
                this.MyCurrentProfileIndex = value;
                // Wraps around at both ends. With 5 entries, -1 becomes 4, which the Previous
                // button needs, and 5 becomes 0, which the Next button needs.
                if (this.MyCurrentProfileIndex < 0)
                {
                    this.MyCurrentProfileIndex = this.CurrentProfiles.Count - 1;
                }
                if (this.MyCurrentProfileIndex > this.CurrentProfiles.Count - 1)
                {
                    this.MyCurrentProfileIndex = 0;
                }
                // Shows a 1-based position, such as "3/12" for index 2 of 12.
                this.ProfileXofY.Text = (this.MyCurrentProfileIndex + 1).ToString() + "/" + this.CurrentProfiles.Count.ToString();
                // An empty list leaves no selection. The setter below then clears the texts and
                // the table.
                if (this.CurrentProfiles.Count == 0)
                {
                    CurrentSelectedProfile = null;
                }
                else
                {
                    // The selection is stored before the redraw, because MakeProfileImage and
                    // SetNewProfile read MyCurrentSelectedProfile.
                    this.CurrentSelectedProfile = this.CurrentProfiles[this.MyCurrentProfileIndex];
                }
                this.MakeProfileImage(true);
                this.SetNewProfile();
            }
        }

        /// <summary>
        /// The setter updates the description, name, scale controls and step table for the new
        /// profile. It does not redraw the chart; the index setter and the scale handler do that.
        /// </summary>
        private BasicProfile CurrentSelectedProfile
        {
            get
            {
                return this.MyCurrentSelectedProfile;
            }
            set
            {
                // The language code is looked up once and used for both the description and the
                // name.
                string code = DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.GetInstance.CurrentLanguage);

                // The perturbation and high-acceleration profiles always show a fixed localised
                // description instead of their own.
                if (value != null && value.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation)
                {
                    this.ProfileDescription.Text = GuiHelper.GetString("PerturbationProfileDescription");
                }
                else if (value != null && value.SpecialProfileIndicator == BasicProfile.SpecialProfile.HighAcceleration)
                {
                    this.ProfileDescription.Text = GuiHelper.GetString("HighAccelerationProfileDescription");
                }
                else
                {
                    // Tries the description in the current language, then English, and otherwise
                    // uses an empty string.
                    this.ProfileDescription.Text = value == null ? "" : (value.Description.ContainsKey(code)) ? value.Description[code] : (value.Description.ContainsKey(DisplayOptionsManagement.Language.en.ToString())) ? value.Description[DisplayOptionsManagement.Language.en.ToString()] : "";
                }
                // A description shorter than 3 characters is replaced by the name in the current
                // language only, with no English fallback. An empty description therefore shows
                // the name.
                if( ProfileDescription.Text.Length < 3)
                {
                    this.ProfileDescription.Text = value == null ? "" : (value.Name.ContainsKey(code)) ? value.Name[code] : "";
                }

                // The name uses the same lookup order as the description: current language, then
                // English, then empty.
                this.ProfileName.Text = value == null ? "" : (value.Name.ContainsKey(code)) ? value.Name[code] : (value.Name.ContainsKey(DisplayOptionsManagement.Language.en.ToString())) ? value.Name[DisplayOptionsManagement.Language.en.ToString()] : "";
                // Scrolls the step table back to the first row for the new profile.
                this.ChartGrid.ScrollToTop();
                // The field is assigned before the scale controls and SetProfileTable use it,
                // because those read the field rather than the value.
                MyCurrentSelectedProfile = value;
                this.ScaleElevation.SetProfile(this.MyCurrentSelectedProfile);
                this.ScaleTime.SetProfile(this.MyCurrentSelectedProfile);
                this.ScaleSpeed.SetProfile(this.MyCurrentSelectedProfile);
                this.SetProfileTable();

            }
        }

        /// <summary>
        /// Rebuilds the step table as a four-column Grid: step, speed or power, time or distance,
        /// and elevation. The header is row 0 and each step follows from row 1.
        /// </summary>
        private void SetProfileTable()
        {
            this.ProfileTable.Children.Clear();
            this.ProfileTable.RowDefinitions.Clear();

            // The table stays empty when there is no profile, for the perturbation and
            // high-acceleration profiles, and for a profile without steps.
            if (MyCurrentSelectedProfile != null && MyCurrentSelectedProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.Perturbation && MyCurrentSelectedProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.HighAcceleration && MyCurrentSelectedProfile.ProfileSteps.Count > 0)
            {
                // The UKK profile is compared by reference and also gets an empty table.
                if (MyCurrentSelectedProfile == RMStandardTests.UKKProfile)
                {
                    return;
                }

                // A profile that is neither a time profile nor a distance profile gets a combined
                // "time / distance" header.
                bool isTimeAndDistance = false;
                if (!MyCurrentSelectedProfile.IsTimeProfile && !MyCurrentSelectedProfile.IsDistanceProfile)
                {
                    isTimeAndDistance = true;
                }
                var fontFamily = new FontFamily("Arial");


                //Kopfzeile:

                this.ProfileTable.RowDefinitions.Add(new RowDefinition());
                // The header background spans all four columns of row 0. The header text blocks
                // are added after it, so they draw on top.
                Rectangle headerRect = new Rectangle();
                headerRect.Fill = GuiHelper.BrushTableHeaderRow;
                headerRect.SetValue(Grid.ColumnSpanProperty, 4);
                headerRect.SetValue(Grid.RowProperty, 0);
                this.ProfileTable.Children.Add(headerRect);

                var txtStep = new TextBlock();
                txtStep.FontFamily = fontFamily;
                txtStep.FontWeight = System.Windows.FontWeights.Bold;
                txtStep.HorizontalAlignment = HorizontalAlignment.Center;
                txtStep.FontStretch = FontStretches.Condensed;
                txtStep.FontSize = 20;
                txtStep.SetValue(Grid.RowProperty, 0);
                txtStep.SetValue(Grid.ColumnProperty, 0);
                txtStep.Text = GuiHelper.GetString("StepOnly");
                this.ProfileTable.Children.Add(txtStep);

                var txtPower = new TextBlock();
                txtPower.FontFamily = fontFamily;
                txtPower.FontStretch = FontStretches.Condensed;
                txtPower.FontSize = 20;
                txtPower.FontWeight = System.Windows.FontWeights.Bold;
                txtPower.HorizontalAlignment = HorizontalAlignment.Center;
                txtPower.SetValue(Grid.RowProperty, 0);
                txtPower.SetValue(Grid.ColumnProperty, 1);

                // On a bicycle the second column is titled by power or torque; a profile that is
                // neither gets an empty header.
                if (OptionsManagement.IsBicycleErgometer)
                {
                    if (MyCurrentSelectedProfile.IsPowerProfile)
                    {
                        txtPower.Text = GuiHelper.GetString("Power") + Environment.NewLine + "[W]";
                    }
                    else if (MyCurrentSelectedProfile.IsTorqueProfile)
                    {
                        txtPower.Text = GuiHelper.GetString("Torque") + Environment.NewLine + "[W]";
                    }
                    else
                    {
                        txtPower.Text = "";
                    }
                }
                else
                {
                    // On the other ergometer types the second column shows speed in the currently
                    // displayed unit.
                    txtPower.Text = GuiHelper.GetString("Speed") + Environment.NewLine + "[" + SpeedValue.GetCurrentUnitString() + "]";
                }

                txtPower.TextAlignment = TextAlignment.Center;
                this.ProfileTable.Children.Add(txtPower);

                var txtTime = new TextBlock();
                txtTime.FontFamily = fontFamily;
                txtTime.FontStretch = FontStretches.Condensed;
                txtTime.FontSize = 20;
                txtTime.FontWeight = System.Windows.FontWeights.Bold;
                txtTime.HorizontalAlignment = HorizontalAlignment.Center;
                txtTime.SetValue(Grid.RowProperty, 0);
                txtTime.SetValue(Grid.ColumnProperty, 2);
                if (isTimeAndDistance)
                {
                    txtTime.Text = GuiHelper.GetString("Time") + " [mm:ss] / " + Environment.NewLine + GuiHelper.GetString("Distance") + " [m]";
                }
                else if (MyCurrentSelectedProfile.IsTimeProfile)
                {
                    txtTime.Text = GuiHelper.GetString("Time") + Environment.NewLine + "[mm:ss]";
                }
                else
                {
                    txtTime.Text = GuiHelper.GetString("Distance") + Environment.NewLine + "[m]";
                }
                txtTime.TextAlignment = TextAlignment.Center;
                this.ProfileTable.Children.Add(txtTime);

                var txtElevation = new TextBlock();
                txtElevation.FontFamily = fontFamily;
                txtElevation.HorizontalAlignment = HorizontalAlignment.Center;
                txtElevation.FontStretch = FontStretches.Condensed;
                txtElevation.FontSize = 20;
                txtElevation.FontWeight = System.Windows.FontWeights.Bold;
                txtElevation.SetValue(Grid.RowProperty, 0);
                txtElevation.SetValue(Grid.ColumnProperty, 3);
                if (OptionsManagement.IsBicycleErgometer)
                {
                    txtElevation.Text = "";
                }
                else
                {
                    txtElevation.Text = GuiHelper.GetString("Elevation") + Environment.NewLine + "[" + ElevationValue.GetCurrentUnitString() + "]";
                }
                txtElevation.TextAlignment = TextAlignment.Center;
                this.ProfileTable.Children.Add(txtElevation);

                // row counts data rows from 1. It is the grid row and the displayed step number at
                // once.
                int row = 1;

                foreach (BasicProfileStep step in MyCurrentSelectedProfile.ProfileSteps)
                {
                    var rDef = new RowDefinition();

                    // Every even row gets a shaded background. It is added before that row's texts
                    // so they draw over it.
                    if (row % 2 == 0)
                    {
                        headerRect = new Rectangle();
                        headerRect.Fill = GuiHelper.BrushTableAlternateRow;
                        headerRect.SetValue(Grid.ColumnSpanProperty, 4);
                        headerRect.SetValue(Grid.RowProperty, row);
                        this.ProfileTable.Children.Add(headerRect);
                    }

                    // One RowDefinition is added per step, keeping the row count equal to steps +
                    // 1.
                    this.ProfileTable.RowDefinitions.Add(new RowDefinition());
                    txtStep = new TextBlock();
                    txtStep.HorizontalAlignment = HorizontalAlignment.Center;
                    txtStep.FontFamily = fontFamily;
                    txtStep.FontStretch = FontStretches.Condensed;
                    txtStep.FontSize = 20;
                    txtStep.SetValue(Grid.RowProperty, row);
                    txtStep.SetValue(Grid.ColumnProperty, 0);
                    txtStep.Text = row.ToString();
                    this.ProfileTable.Children.Add(txtStep);

                    StackPanel stackP = new StackPanel();
                    stackP.HorizontalAlignment = HorizontalAlignment.Center;
                    stackP.Orientation = Orientation.Horizontal;
                    stackP.SetValue(Grid.RowProperty, row);
                    stackP.SetValue(Grid.ColumnProperty, 1);
                    txtPower = new TextBlock();
                    txtPower.FontFamily = fontFamily;
                    txtPower.HorizontalAlignment = HorizontalAlignment.Center;
                    txtPower.FontStretch = FontStretches.Condensed;
                    txtPower.FontSize = 20;
                    // Treadmill-type steps show speed to one decimal, or "-" without a speed. A
                    // step with position control gets a small icon in front of the value.
                    if (step is RMProfileStepStandard)
                    {
                        if ((step as RMProfileStepStandard).SpeedValue == null)
                        {
                            txtPower.Text = "-";
                        }
                        else
                        {
                            txtPower.Text = (step as RMProfileStepStandard).SpeedValue.GetValueStringForCurrentUnit(1);
                        }
                        if ((step as RMProfileStepStandard).UsePositionControl)
                        {
                            Grid posControl = new Grid() { Margin = new Thickness(0, 0, 5, 0), Height = 20, Width = 20, Background = (ImageBrush)Resources["PositionControlImage"] };
                            stackP.Children.Add(posControl);
                        }
                    }
                    else if (step is BEProfileStepStandard)
                    {
                        // Bicycle steps show power without decimals, otherwise torque formatted as
                        // "N0", otherwise "-". Other step types leave the column empty.
                        if ((step as BEProfileStepStandard).PowerValue != null)
                        {
                            txtPower.Text = (step as BEProfileStepStandard).PowerValue.GetValueStringForCurrentUnit(0);
                        }
                        else if ((step as BEProfileStepStandard).TorqueValue != null)
                        {
                            txtPower.Text = (step as BEProfileStepStandard).TorqueValue.Value.ToString("N0");
                        }
                        else
                        {
                            txtPower.Text = "-";
                        }
                    }
                    stackP.Children.Add(txtPower);

                    this.ProfileTable.Children.Add(stackP);

                    txtTime = new TextBlock();
                    txtTime.FontFamily = fontFamily;
                    txtTime.HorizontalAlignment = HorizontalAlignment.Center;
                    txtTime.FontStretch = FontStretches.Condensed;
                    txtTime.FontSize = 20;
                    txtTime.SetValue(Grid.RowProperty, row);
                    txtTime.SetValue(Grid.ColumnProperty, 2);
                    // Time intervals are formatted through TimeValueConverter, and int.MaxValue is
                    // shown as "∞". Distance intervals show the raw number.
                    if (step.Interval.Type == IntervalType.TypeEnum.Time)
                    {
                        if (step.Interval.Value == int.MaxValue)
                        {
                            txtTime.Text = "∞";
                        }
                        else
                        {
                            txtTime.Text = TimeValueConverter.FormatTime(step.Interval.Value);
                        }
                    }
                    else
                    {
                        txtTime.Text = step.Interval.Value.ToString();
                    }
                    this.ProfileTable.Children.Add(txtTime);

                    txtElevation = new TextBlock();
                    txtElevation.FontFamily = fontFamily;
                    txtElevation.HorizontalAlignment = HorizontalAlignment.Center;
                    txtElevation.FontStretch = FontStretches.Condensed;
                    txtElevation.FontSize = 20;
                    txtElevation.SetValue(Grid.RowProperty, row);
                    txtElevation.SetValue(Grid.ColumnProperty, 3);

                    // Only treadmill-type steps fill the elevation column, to one decimal or "-".
                    // For other steps the text block is added with empty text.
                    if (step is RMProfileStepStandard)
                    {
                        if ((step as RMProfileStepStandard).ElevationValue == null)
                        {
                            txtElevation.Text = "-";
                        }
                        else
                        {
                            txtElevation.Text = (step as RMProfileStepStandard).ElevationValue.GetValueStringForCurrentUnit(1);
                        }
                    }
                    this.ProfileTable.Children.Add(txtElevation);


                    row++;
                }
            }
        }

        /// <summary>
        /// Returns the profile the caller should run, together with its mode. Special profiles come
        /// back unscaled; every other profile is scaled by the three scale controls.
        /// </summary>
        internal BasicProfile GetSelectedProfileToStart(out ProfileMode mode)
        {
            mode = ProfileMode.Profile;
            // Only UKK is reported as a Test. Every other profile keeps the Profile mode set
            // above.
            if (this.CurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.UKK)
            {
                mode = ProfileMode.Test;
                return this.CurrentSelectedProfile;
            }
            // BikeIso, FitKids and the shared PWC test profile are returned exactly as configured,
            // ignoring the scale controls.
            if (this.CurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.BikeIso)
            {
                return this.CurrentSelectedProfile;
            }
            if (this.CurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Fitkids)
            {
                return this.CurrentSelectedProfile;
            }
            if (this.CurrentSelectedProfile == BEStandardProfiles.Instance.PWCTest.MyProfile)
            {
                return this.CurrentSelectedProfile;
            }
            {
                // Each CurrentScale is divided by 100, so a scale of 100 passes a factor of 1 for
                // that dimension.
                return this.CurrentSelectedProfile.ScaleProfile(ScaleTime.CurrentScale / 100, ScaleSpeed.CurrentScale / 100, ScaleElevation.CurrentScale / 100);
            }
        }

        /// <summary>
        /// Handles hardware keys on release (IsDown false). Stop raises Abort and Start starts the
        /// selected profile. Both are ignored while a test parameter dialog or the import dialog is
        /// open.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            foreach (KeyboardKeyChangedEventArgs.KeyEvent kev in er.ChangedKeys)
            {
                if (kev.IsDown == false)
                {
                    if (kev.Key == KeyboardKey.Stop)
                    {
                        if (this.TestParameterGrid.Visibility == Visibility.Visible)
                        {
                            // return leaves the whole method, so any keys still queued in the same
                            // event are ignored.
                            return;
                        }
                        if (this.MyImportProfile.Visibility == Visibility.Visible)
                        {
                            return;
                        }
                        Abort?.Invoke(this, new EventArgs());
                    }
                    else if (kev.Key == KeyboardKey.Start)
                    {
                        if (this.TestParameterGrid.Visibility == Visibility.Visible)
                        {
                            return;
                        }
                        if (this.MyImportProfile.Visibility == Visibility.Visible)
                        {
                            return;
                        }
                        StartSelectedProfile();
                    }

                }
            }
        }

        #region Touch Handling

        public event EventHandler<DebugEventArgs> ShowDebugPopup;

        /// <summary>
        /// Touch-down routing. Overlays are checked in a fixed priority order and the first visible
        /// one takes the press. The scale controls get it only if no overlay is open.
        /// </summary>
        public void Press(Point p)
        {
            // While the position-control choice or the import-way chooser is open, presses are
            // dropped. Release handles those two overlays.
            if (MyAutoPositionControl.IsVisible)
            {
                return;
            }
            if (this.ImportWay.IsVisible)
            {
                return;
            }
            // The GPX import, search, perturbation warning and PIN entry only receive presses that
            // land inside them. The later dialogs take every press while visible.
            if (this.MyGPXImport.IsVisible && GuiHelper.IsPointInControl(p, this.MyGPXImport))
            {
                this.MyGPXImport.Press(p);
                return;
            }
            if (this.Search.IsVisible && GuiHelper.IsPointInControl(p, this.Search))
            {
                this.Search.Press(p);
                return;
            }
            if(MyPerturbationWarning.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.MyPerturbationWarning))
            {
                MyPerturbationWarning.Press(p);
                return;
            }
            if (MyEnterLockPinCode.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.MyEnterLockPinCode))
            {
                MyEnterLockPinCode.Press(p);
                return;
            }
            if (this.MyQuestion.Visibility == Visibility.Visible)
            {
                this.MyQuestion.Press(p);
                return;
            }
            if (this.MyProfileEditor.Visibility == Visibility.Visible)
            {
                this.MyProfileEditor.Press(p);
                return;
            }
            if (this.MyUKKParameters.Visibility == Visibility.Visible)
            {
                this.MyUKKParameters.Press(p);
                return;
            }
            if (this.MyIsoParameters.Visibility == Visibility.Visible)
            {
                this.MyIsoParameters.Press(p);
                return;
            }
            if (this.MyPWCParameters.Visibility == Visibility.Visible)
            {
                this.MyPWCParameters.Press(p);
                return;
            }
            if (this.MyRampParameters.Visibility == Visibility.Visible)
            {
                this.MyRampParameters.Press(p);
                return;
            }
            if (this.MyGradedTestParameters.Visibility == Visibility.Visible)
            {
                this.MyGradedTestParameters.Press(p);
                return;
            }
            if (this.MyConconi.Visibility == Visibility.Visible)
            {
                this.MyConconi.Press(p);
                return;
            }
            if (this.MyImportProfile.Visibility == Visibility.Visible)
            {
                this.MyImportProfile.Press(p);
                return;
            }

            // The scale controls overlap the Previous and Next buttons, so a press on either
            // button never reaches a scale.
            if (!GuiHelper.IsPointInControl(p, this.NextProfile) && !GuiHelper.IsPointInControl(p, this.PreviousProfile))
            {
                if (GuiHelper.IsPointInControl(p, this.ScaleElevation) && this.ScaleElevation.Visibility == Visibility.Visible)
                {
                    this.ScaleElevation.Press(p);
                    return;
                }
                if (GuiHelper.IsPointInControl(p, this.ScaleTime) && this.ScaleTime.Visibility == Visibility.Visible)
                {
                    this.ScaleTime.Press(p);
                    return;
                }
                if (GuiHelper.IsPointInControl(p, this.ScaleSpeed) && this.ScaleSpeed.Visibility == Visibility.Visible)
                {
                    this.ScaleSpeed.Press(p);
                    return;
                }
            }
        }

        /// <summary>
        /// Opens the ISO parameter dialog over the first profile-mode entry. For a bicycle with
        /// profiles unlocked that entry is the RPM profile, since it is the only built-in.
        /// </summary>
        public void SetIsoParameters()
        {
            SetSelectMode(SelectMode.profile);
            CurrentProfileIndex = 0;
            MyIsoParameters.Reset();
            this.TestParameterGrid.Visibility = Visibility.Visible;
            this.MyIsoParameters.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Sets the visibility of the edit, delete and scale controls for the current mode and
        /// selection.
        /// </summary>
        private void SetNewProfile()
        {
            if (CurrentMode != SelectMode.test)
            {
                // With no selection, or for the perturbation and high-acceleration profiles,
                // editing, deleting and scaling are all hidden.
                if (this.MyCurrentSelectedProfile == null || this.MyCurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation || this.MyCurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.HighAcceleration)
                {
                    this.EditProfileOrTest.Visibility = Visibility.Hidden;
                    this.DeleteUserProfile.Visibility = Visibility.Hidden;
                    this.ScaleSpeed.Visibility = this.ScaleElevation.Visibility = this.ScaleTime.Visibility = Visibility.Hidden;
                }
                else
                {
                    EditProfileOrTest.Visibility = Visibility.Visible;
                    // Delete is offered only for profiles found in the local or main-terminal user
                    // profile lists, so built-ins cannot be deleted.
                    if (ProfileManagement.Instance.AvailableUserProfiles.Contains(MyCurrentSelectedProfile) || ProfileManagement.Instance.AvailableUserProfilesMainTerminal.Contains(MyCurrentSelectedProfile))
                    {
                        DeleteUserProfile.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        DeleteUserProfile.Visibility = Visibility.Hidden;
                    }

                    // A profile whose first step is a bicycle ISO step hides the scale controls.
                    if (this.MyCurrentSelectedProfile != null && this.MyCurrentSelectedProfile.ProfileSteps.Count > 0 && this.MyCurrentSelectedProfile.ProfileSteps[0] is BEProfileStepStandard && (this.MyCurrentSelectedProfile.ProfileSteps[0] as BEProfileStepStandard).StepMode == BEProfileStepStandard.StepControlMode.Iso)
                    {
                        this.ScaleSpeed.Visibility = this.ScaleElevation.Visibility = this.ScaleTime.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.ScaleSpeed.Visibility = this.ScaleElevation.Visibility = this.ScaleTime.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                // In test mode tests can be edited, but not deleted or scaled.
                this.DeleteUserProfile.Visibility = Visibility.Hidden;
                this.EditProfileOrTest.Visibility = Visibility.Visible;
                this.ScaleSpeed.Visibility = this.ScaleElevation.Visibility = this.ScaleTime.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Switches to the mode that holds the chosen profile, then moves the index to it. A
        /// profile that is neither built-in nor on the main terminal under para control is looked
        /// for among the tests.
        /// </summary>
        private void Search_ProfileSelected(object sender, SearchKeyBoard.ProfileSelectedEventArgs e)
        {
            if (this.AvailableProfiles.Contains(e.Profile))
            {
                SetSelectMode(SelectMode.profile);
            }
            else if (OptionsManagement.GetInstance.IsParaControl() && ProfileManagement.Instance.AvailableUserProfilesMainTerminal.Contains(e.Profile))
            {
                SetSelectMode(SelectMode.profile);
            }
            else
            {
                SetSelectMode(SelectMode.test);
            }
            // Compares by reference. The search overlay closes only when the profile is found in
            // the resulting list; otherwise it stays open and the index is left as the mode change
            // set it.
            for (int i = 0; i < this.CurrentProfiles.Count; i++)
            {
                if (this.CurrentProfiles[i] == e.Profile)
                {
                    this.CurrentProfileIndex = i;
                    this.Search.Visibility = Visibility.Hidden;
                    break;
                }
            }
        }

        /// <summary>
        /// Touch-up routing. Overlays are checked first, each consuming the release. Then the
        /// main-screen buttons are tested in an else-if chain, so one release triggers at most one
        /// action.
        /// </summary>
        public void Release(Point p)
        {
            // The position-control choice is the highest-priority target here, although Press
            // ignores it entirely.
            if (this.MyAutoPositionControl.IsVisible && GuiHelper.IsPointInControl(p, this.MyAutoPositionControl))
            {
                this.MyAutoPositionControl.Release(p);
                return;
            }
            if (this.MyGPXImport.IsVisible && GuiHelper.IsPointInControl(p, this.MyGPXImport))
            {
                this.MyGPXImport.Release(p);
                return;
            }
            if (this.Search.IsVisible && GuiHelper.IsPointInControl(p, this.Search))
            {
                this.Search.Release(p);
                return;
            }
            if (MyEnterLockPinCode.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.MyEnterLockPinCode))
            {
                MyEnterLockPinCode.Release(p);
                return;
            }
            if (this.MyPerturbationWarning.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.MyPerturbationWarning))
            {
                this.MyPerturbationWarning.Release(p);
                return;
            }
            if (this.MyQuestion.Visibility == Visibility.Visible)
            {
                this.MyQuestion.Release(p);
                return;
            }
            if (this.MyProfileEditor.Visibility == Visibility.Visible)
            {
                this.MyProfileEditor.Release(p);
                return;
            }
            if (this.MyUKKParameters.Visibility == Visibility.Visible)
            {
                this.MyUKKParameters.Release(p);
                return;
            }
            if (this.MyIsoParameters.Visibility == Visibility.Visible)
            {
                this.MyIsoParameters.Release(p);
                return;
            }
            // The import-way chooser reacts only to its own buttons, and a release anywhere else
            // is swallowed by the return below.
            if (this.ImportWay.Visibility == Visibility.Visible)
            {
                if (GuiHelper.IsPointInControl(p, bAbortImportWay))
                {
                    this.ImportWay.Visibility = Visibility.Hidden;
                    return;
                }
                // Choosing file import opens the import dialog and its backdrop. The code then
                // goes on to the GPX check before returning.
                if (GuiHelper.IsPointInControl(p, ImportWayProfileFile))
                {
                    this.ImportWay.Visibility = Visibility.Hidden;
                    this.MyImportProfile.Reset();
                    this.ChartGrid.IsHitTestVisible = true;
                    this.gridImport.Visibility = this.MyImportProfile.Visibility = Visibility.Visible;
                } 
                // The GPX button is checked for visibility as well, because Reset collapses it on
                // a bicycle.
                if(GuiHelper.IsPointInControl(p, this.ImportWayGPXFile) && this.ImportWayGPXFile.IsVisible)
                {
                    this.ImportWay.Visibility = Visibility.Hidden;
                    this.MyGPXImport.Visibility = Visibility.Visible;
                    this.MyGPXImport.Reset();
                }
                return;
            }
            if (this.MyPWCParameters.Visibility == Visibility.Visible)
            {
                this.MyPWCParameters.Release(p);
                return;
            }
            if (this.MyGradedTestParameters.Visibility == Visibility.Visible)
            {
                this.MyGradedTestParameters.Release(p);
                return;
            }
            if (this.MyRampParameters.Visibility == Visibility.Visible)
            {
                this.MyRampParameters.Release(p);
                return;
            }
            if (this.MyConconi.Visibility == Visibility.Visible)
            {
                this.MyConconi.Release(p);
                return;
            }
            if (this.MyImportProfile.Visibility == Visibility.Visible)
            {
                this.MyImportProfile.Release(p);
                return;
            }
            // The search button and the import button both open a freshly reset search overlay.
            // The import route continues from Search_Import.
            if (GuiHelper.IsPointInControl(p, this.bSearch))
            {
                Search.Reset();
                Search.Visibility = Visibility.Visible;
            }
            else if (GuiHelper.IsPointInControl(p, this.bFav))
            {
                // A change to favorites can fall back to profile mode when there are no favorites
                // or profiles are locked. Checking CurrentMode afterwards shows a notice and
                // leaves the favorite icon inactive.
                SetSelectMode(SelectMode.fav);
                if(this.CurrentMode != SelectMode.fav)
                {
                    this.ShowDebugPopup?.Invoke(this, new DebugEventArgs(GuiHelper.GetString("NoFavsDefined")));
                    return;
                }
                this.FavImage.Source = (BitmapImage)this.Resources["bFavActive"];
            }
            else if (GuiHelper.IsPointInControl(p, bProfiles) && bProfiles.IsEnabled)
            {
                this.SetSelectMode(SelectMode.profile);
                this.FavImage.Source = (BitmapImage)this.Resources["bFavInactive"];

            }
            else if (GuiHelper.IsPointInControl(p, bTests) && bTests.IsEnabled)
            {
                this.SetSelectMode(SelectMode.test);
                this.FavImage.Source = (BitmapImage)this.Resources["bFavInactive"];
            }
            else if (GuiHelper.IsPointInControl(p, EditProfileOrTest) && EditProfileOrTest.IsVisible)
            {
                // The editor gets a copy of the selection to work on, plus the selected profile
                // itself as the second argument. Perturbation mode is switched on for the
                // perturbation profile.
                this.MyProfileEditor.Reset();
                this.MyProfileEditor.Visibility = Visibility.Visible;
                if( CurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation)
                {
                    MyProfileEditor.PerturbationMode = true;
                }

                this.MyProfileEditor.SetNewProfile(CurrentSelectedProfile.Copy(true), CurrentSelectedProfile);
            }
            else if (GuiHelper.IsPointInControl(p, this.DeleteUserProfile) && this.DeleteUserProfile.IsVisible)
            {
                // profile will be deleted from profile list and file system
                this.MyQuestion.SetTexts(GuiHelper.GetString("DeleteProfileQuestion"), GuiHelper.GetString("yes"), GuiHelper.GetString("no"));
                // Deletion happens only when the confirmation answers Yes, in MyQuestion_Yes.
                this.MyQuestion.Visibility = Visibility.Visible;
            }
            else if (GuiHelper.IsPointInControl(p, this.ScaleElevation) && this.ScaleElevation.Visibility == Visibility.Visible)
            {
                this.ScaleElevation.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, this.ScaleTime) && this.ScaleTime.Visibility == Visibility.Visible)
            {
                this.ScaleTime.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, this.ScaleSpeed) && this.ScaleSpeed.Visibility == Visibility.Visible)
            {
                this.ScaleSpeed.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, this.bAbort) && this.bAbort.IsVisible)
            {
                Abort?.Invoke(this, new EventArgs());
            }
            else if (GuiHelper.IsPointInControl(p, this.bEditor) && this.bEditor.IsEnabled)
            {
                // The editor button opens an empty editor. It is disabled while profiles are
                // locked.
                this.MyProfileEditor.Reset();
                this.MyProfileEditor.Visibility = Visibility.Visible;
            }
            else if (GuiHelper.IsPointInControl(p, this.bStart))
            {
                StartSelectedProfile();
            }
            else if (GuiHelper.IsPointInControl(p, this.bImport))
            {
                Search.Reset();
                Search.Visibility = Visibility.Visible;
            }
            else if (GuiHelper.IsPointInControl(p, this.PreviousProfile))
            {
                // Stepping wraps at both ends through the CurrentProfileIndex setter.
                this.CurrentProfileIndex--;
            }
            else if (GuiHelper.IsPointInControl(p, this.NextProfile))
            {
                this.CurrentProfileIndex++;
            }
        }

        /// <summary>
        /// Shared by the touch Start button and the hardware Start key.
        /// </summary>
        private void StartSelectedProfile()
        {
            // Decides what happens after Start. The PWC test, the perturbation profiles and the
            // Conconi placeholder are recognised by reference and open their dialogs. Other
            // profiles are recognised by their special indicator, and plain profiles go to the
            // position-control check.
            if (this.CurrentSelectedProfile == BEStandardProfiles.Instance.PWCTest.MyProfile)
            {
                this.MyPWCParameters.Reset();
                this.TestParameterGrid.Visibility = Visibility.Visible;

                this.MyPWCParameters.Visibility = Visibility.Visible;
                this.ChartGrid.IsHitTestVisible = false;
            }
            else if (this.CurrentSelectedProfile == BasicProfile.PerturbationProfile)
            {
                // The same warning dialog serves both perturbation profiles. The flag sets
                // high-acceleration mode, which later decides the PIN header.
                MyPerturbationWarning.SetMode(false);
                this.MyPerturbationWarning.Visibility = Visibility.Visible;
                this.ChartGrid.IsHitTestVisible = false;
            }
            else if (this.CurrentSelectedProfile == BasicProfile.HighAccelerationProfile)
            {
                MyPerturbationWarning.SetMode(true);
                this.MyPerturbationWarning.Visibility = Visibility.Visible;
                this.ChartGrid.IsHitTestVisible = false;
            }
            else if (this.CurrentSelectedProfile == RMStandardTests.ConconiProfileDummy)
            {
                // Each dialog is reset before being shown, and the chart stops taking input until
                // the dialog closes.
                this.MyConconi.Reset();
                this.TestParameterGrid.Visibility = Visibility.Visible;
                this.MyConconi.Visibility = Visibility.Visible;
                this.ChartGrid.IsHitTestVisible = false;
            }
            else
            {
                // The ramp placeholder is replaced by a concrete ramp built from the scale
                // controls before the other checks.
                if (this.CurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Ramp)
                {
                    // The time scale is turned into the ramp's duration argument. A scale of 200
                    // gives 200 / 100 * 10 = 20.
                    int duration = (int)(ScaleTime.CurrentScale / 100 * 10);
                    var profile = RMStandardProfiles.GetRampProfile(new SpeedValue(this.ScaleSpeed.CurrentValue, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), duration, true);
                    this.CurrentSelectedProfile = profile;
                }

                if (this.CurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.UKK)
                {
                    this.MyUKKParameters.Reset();
                    this.TestParameterGrid.Visibility = Visibility.Visible;
                    this.MyUKKParameters.Visibility = Visibility.Visible;
                    this.ChartGrid.IsHitTestVisible = false;
                }
                else if (this.CurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Graded)
                {
                    this.MyGradedTestParameters.Reset();
                    this.TestParameterGrid.Visibility = Visibility.Visible;
                    this.ChartGrid.IsHitTestVisible = false;
                    this.MyGradedTestParameters.Visibility = Visibility.Visible;
                }
                else if (this.CurrentSelectedProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.BikeIso)
                {
                    this.MyIsoParameters.Reset();
                    this.TestParameterGrid.Visibility = Visibility.Visible;
                    this.ChartGrid.IsHitTestVisible = false;
                    this.MyIsoParameters.Visibility = Visibility.Visible;
                }
                else
                {
                    // Everything else, including a ramp built above, goes through the
                    // position-control check.
                    CheckPositionStart();
                }
            }
        }

        /// <summary>
        /// Draws the profile chart into LineSpeed, LineElevation and LineDistanceAltitude. The
        /// vertical layout comes from the machine limits and the horizontal scale from the profile
        /// length. With scale true, the three scale controls are applied to the profile first.
        /// </summary>
        private void MakeProfileImage(bool scale)
        {
            BasicProfile profile = this.MyCurrentSelectedProfile;
            if (scale && profile != null)
            {
                profile = this.CurrentSelectedProfile.ScaleProfile(ScaleTime.CurrentScale / 100, ScaleSpeed.CurrentScale / 100, ScaleElevation.CurrentScale / 100);
            }
            // The chart area is 155 pixels high with 5-pixel margins. The values below map speed
            // (or power on a bicycle) and elevation into it.
            int usableHeight = 155;
            int top = 5;
            int bottom = 5;
            double maxSpeed = OptionsManagement.IsBicycleErgometer ? OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W) : OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.kmh);
            double minSpeed = OptionsManagement.IsBicycleErgometer ? 0 : OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.kmh);

            double maxElevation = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
            double minElevation = OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);


            double zeroPosition = 0;

            // The zero line sits above the bottom by the share of the negative range. For example,
            // with limits -5..25 (speed) and -3..20 (elevation): min -5, max 25, half-range 15, so
            // 140 / 15 ≈ 9.33 px per unit. That gives 155 - 2.5 * 9.33 - 5 ≈ 126.7. With both
            // minimums at 0, the zero line sits at 150.
            zeroPosition = usableHeight - (Math.Abs(Math.Min(minSpeed, minElevation) / 2)) * Math.Abs((usableHeight - top - bottom - 5) / ((Math.Max(maxSpeed, maxElevation) - Math.Min(minSpeed, minElevation)) / 2)) - 5;

            // Pixels per unit above and below the zero line, one pair for speed and one for
            // elevation. Power uses a single scale over the full height.
            double speedScalePos = Math.Abs(zeroPosition / maxSpeed);
            double speedScaleNeg = Math.Abs((usableHeight - zeroPosition) / minSpeed);
            double elevationScalePos = Math.Abs(zeroPosition / maxElevation);
            double elevationScaleNeg = Math.Abs((usableHeight - 5 - zeroPosition) / minElevation);
            double powerScale = Math.Abs((usableHeight - top - bottom) / OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W));

            double jumbo = 1;

            // Horizontal pixels per unit over a 495-pixel width, taken from the time length or
            // else from the distance length. A 990-second profile gives 0.5.
            if (profile != null)
            {
                if (profile.TimeLength != null)
                {
                    jumbo = 495 / (double)profile.TimeLength;
                }
                else if (profile.DistanceLength != null)
                {
                    jumbo = 495 / (double)profile.DistanceLength;
                }
            }

            // A length of 0 makes the division infinite. That case falls back to a factor of 1.
            if (double.IsInfinity(jumbo))
            {
                jumbo = 1;
            }

            // On treadmill-type machines the drawing height is cut to the zero line: 126.7 becomes
            // 126 in the example above.
            if( ! OptionsManagement.IsBicycleErgometer)
            {
                usableHeight = (int)zeroPosition;
            }

            // When Chart.SetProfile returns true, the chart area gets the bgText background;
            // otherwise it stays transparent.
            if (MCU_VI.GUI.Controls.Chart.SetProfile(profile, LineSpeed, LineElevation, LineDistanceAltitude, usableHeight, jumbo, speedScalePos, speedScaleNeg, elevationScalePos, elevationScaleNeg, powerScale))
            {
                this.GridProfileImage.Background = (ImageBrush)this.Resources["bgText"];
            }
            else
            {
                this.GridProfileImage.Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Applies the lock options and then assigns CurrentMode. A profile request on locked
        /// profiles goes to tests, and tests that are also locked go on to favorites. Afterwards
        /// the profile, test and editor buttons are styled and enabled to match.
        /// </summary>
        private void SetSelectMode(SelectMode mode)
        {
            // Off the UI thread the call is queued and the method returns at once. The mode has
            // then not changed yet when the caller continues.
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() => SetSelectMode(mode), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            bool lockedProfiles = (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockProfiles_201, typeof(OptionBool)) as OptionBool).Value;
            bool lockedTests = (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_LockTests_202, typeof(OptionBool)) as OptionBool).Value;

            // The editor button's look and enabled state follow only the profile lock.
            if (lockedProfiles)
            {
                this.bEditor.Background = new SolidColorBrush(Color.FromArgb(192, 228, 229, 229));
                this.bEditor.BorderBrush = (VisualBrush)this.Resources["BorderLockedEditor"];
                this.bEditor.IsEnabled = false;

            }
            else
            {
                this.bEditor.Background = new SolidColorBrush(Color.FromArgb(178, 135, 136, 138));
                this.bEditor.BorderBrush = null;
                this.bEditor.IsEnabled = true;
            }

            // The redirect is one-way. With both locks set, a profile request becomes test, then
            // fav. Fav with locked profiles yields an empty list, and the CurrentMode setter then
            // falls back to profile mode.
            if (mode == SelectMode.profile & lockedProfiles)
            {
                mode = SelectMode.test;
            }

            if (mode == SelectMode.test & lockedTests)
            {
                mode = SelectMode.fav;
            }

            // The mode is read back from CurrentMode below, because the setter's fallback may have
            // changed it.
            CurrentMode = mode;

            if (CurrentMode == SelectMode.profile && !lockedProfiles)
            {
                this.bProfiles.BorderBrush = GuiHelper.BrushSpeed;
                this.bProfiles.Background = GuiHelper.BrushActiveButtonBackround;
            }
            else if (lockedProfiles)
            {
                this.bProfiles.BorderBrush = (VisualBrush)this.Resources["BorderLocked"];
                this.bProfiles.Background = GuiHelper.BrushLockedElement;
            }
            else
            {
                this.bProfiles.Background = GuiHelper.BrushInactiveButtonBackround;
                this.bProfiles.BorderBrush = null;
            }

            // In favorite mode neither button is highlighted; each shows either its locked look or
            // its inactive look.
            if (this.CurrentMode == SelectMode.fav)
            {
                if (lockedTests)
                {
                    this.bTests.Background = GuiHelper.BrushLockedElement;
                    this.bTests.BorderBrush = (VisualBrush)this.Resources["BorderLocked"];

                }
                else
                {
                    this.bTests.BorderBrush = null;
                    this.bTests.Background = GuiHelper.BrushInactiveButtonBackround;
                }
                if (lockedProfiles)
                {
                    this.bProfiles.BorderBrush = (VisualBrush)this.Resources["BorderLocked"];
                    this.bProfiles.Background = GuiHelper.BrushLockedElement;

                }
                else
                {
                    this.bProfiles.Background = GuiHelper.BrushInactiveButtonBackround;
                    this.bProfiles.BorderBrush = null;
                }
            }

            // Runs for every mode and sets the tests button's final look. An active look is only
            // possible in test mode with tests unlocked.
            if (this.CurrentMode == SelectMode.test && !lockedTests)
            {
                this.bTests.Background = GuiHelper.BrushActiveButtonBackround;
                this.bTests.BorderBrush = GuiHelper.BrushSpeed;
            }
            else if (lockedTests)
            {
                this.bTests.Background = GuiHelper.BrushLockedElement;
                this.bTests.BorderBrush = (VisualBrush)this.Resources["BorderLocked"];
            }
            else
            {
                this.bTests.BorderBrush = null;
                this.bTests.Background = GuiHelper.BrushInactiveButtonBackround;
            }

            // Locked buttons are disabled, so Release's IsEnabled checks ignore taps on them.
            this.bProfiles.IsEnabled = !lockedProfiles;
            this.bTests.IsEnabled = !lockedTests;
        }

        /// <summary>
        /// Returns the screen to its starting state: first profile, profile mode, scales reset,
        /// every dialog hidden, the PWC test reset and chart input enabled.
        /// </summary>
        public void Reset()
        {
            // Set before the mode change, which sets the index to 0 again on the rebuilt list.
            this.CurrentProfileIndex = 0;
            this.SetSelectMode(SelectMode.profile);

            this.ScaleElevation.Reset();
            this.ScaleTime.Reset();
            this.ScaleSpeed.Reset();
            //alle dialoge ausblenden
            this.TestParameterGrid.Visibility = Visibility.Hidden;
            this.MyUKKParameters.Visibility = Visibility.Hidden;
            this.MyGradedTestParameters.Visibility = Visibility.Hidden;
            this.MyRampParameters.Visibility = Visibility.Hidden;
            this.MyIsoParameters.Visibility = Visibility.Hidden;
            this.MyAutoPositionControl.Visibility = Visibility.Hidden;
            this.gridImport.Visibility = this.MyImportProfile.Visibility = Visibility.Hidden;

            this.MyConconi.Reset();
            this.ChartGrid.IsHitTestVisible = true;
            this.MyConconi.Visibility = Visibility.Hidden;

            this.MyPWCParameters.Visibility = Visibility.Hidden;
            // The shared PWC test is reset, so values from an earlier run are not kept for the
            // next start.
            BEStandardProfiles.Instance.PWCTest.ResetTest();
            this.MyProfileEditor.Visibility = Visibility.Hidden;
            this.ChartGrid.IsHitTestVisible = true;

            // GPX import is collapsed on a bicycle and visible on the other machine types.
            ImportWayGPXFile.Visibility = OptionsManagement.IsBicycleErgometer ? Visibility.Collapsed: Visibility.Visible;
        }

        /// <summary>
        /// Routes keyboard keys to the search overlay, the PIN entry or the editor, in that order.
        /// Key releases are ignored except for the Ctrl keys, so the editor also sees the release
        /// of Ctrl.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (!isDown && key != Key.LeftCtrl && key != Key.RightCtrl)
            {
                return;
            }

            // The search overlay and the PIN entry receive only the key, with no up or down flag.
            // Only the editor gets isDown.
            if (this.Search.IsVisible)
            {
                this.Search.KeyboardInput(key);
                return;
            }
            if (this.MyEnterLockPinCode.Visibility == Visibility.Visible)
            {
                this.MyEnterLockPinCode.KeyboardInput(key);
                return;
            }
            if (this.MyProfileEditor.Visibility == this.Visibility)
            {
                this.MyProfileEditor.KeyboardInput(key, isDown);
            }
        }

        /// <summary>
        /// Handles a back request by closing one overlay per call, topmost first. It returns true
        /// if it closed something, and false when nothing is open so the caller can handle back
        /// itself.
        /// </summary>
        public bool DoGUIBack()
        {
            if (MyEnterLockPinCode.Visibility == Visibility.Visible)
            {
                MyEnterLockPinCode.Visibility = Visibility.Hidden;
                return true;
            }
            if (MyPerturbationWarning.Visibility == Visibility.Visible)
            {
                MyPerturbationWarning.Visibility = Visibility.Hidden;
                return true;

            }
            if (MyQuestion.Visibility == Visibility.Visible)
            {
                this.MyQuestion.Visibility = Visibility.Hidden;
                return true;
            }
            // The editor first tries to handle back itself, for example in an inner view. Only
            // when it declines is the whole editor hidden.
            if (MyProfileEditor.Visibility == Visibility.Visible)
            {
                if( MyProfileEditor.DoGUIBack())
                {
                    return true;
                }
                this.MyProfileEditor.Visibility = Visibility.Hidden;
                return true;
            }
            if (MyUKKParameters.Visibility == Visibility.Visible)
            {
                this.TestParameterGrid.Visibility = MyUKKParameters.Visibility = Visibility.Hidden;
                return true;
            }
            if (this.MyIsoParameters.Visibility == Visibility.Visible)
            {
                this.TestParameterGrid.Visibility = MyIsoParameters.Visibility = Visibility.Hidden;
                return true;
            }
            if (this.MyPWCParameters.Visibility == Visibility.Visible)
            {
                this.TestParameterGrid.Visibility = MyPWCParameters.Visibility = Visibility.Hidden;
                return true;
            }
            if (MyGradedTestParameters.Visibility == Visibility.Visible)
            {
                this.TestParameterGrid.Visibility = MyGradedTestParameters.Visibility = Visibility.Hidden;
                return true;
            }
            if (MyRampParameters.Visibility == Visibility.Visible)
            {
                this.TestParameterGrid.Visibility = MyRampParameters.Visibility = Visibility.Hidden;
                return true;
            }
            if (MyConconi.Visibility == Visibility.Visible)
            {
                this.TestParameterGrid.Visibility = MyConconi.Visibility = Visibility.Hidden;
                return true;
            }
            if (this.MyImportProfile.Visibility == Visibility.Visible)
            {
                this.gridImport.Visibility = this.MyImportProfile.Visibility = Visibility.Hidden;
                return true;
            }
            // Nothing was open, so the back request is left to the caller.
            return false;
        }
        #endregion

        #endregion

        #endregion


    }
}
