/*
 * Edits a training profile as a row of step visuals. Each entry of CurrentProfile.ProfileSteps is
 * shown as an EditorProfileStep in StackSteps, and both lists are kept in the same order. One step
 * at a time is active through the static ActiveStep property, whose setter raises
 * ActiveStepChanged. The handler loads that step's values into the parameter controls, and each
 * control's change event writes the edited value back into the active step. Press, Release and
 * KeyboardInput are routed by hit testing and popup visibility to popups, parameter controls, the
 * number pad and the step buttons. In perturbation mode the profile holds a perturbation step and
 * is saved through Perturbation.Instance; otherwise it goes to a file, a USB stick folder or a
 * remote main terminal, depending on the options.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MCU_VI.GUI.Screens.ProfileSelection.Editor
{
    /// <summary>
    /// Interaktionslogik für ProfileEditor.xaml
    /// </summary>
    public partial class ProfileEditor : UserControl, IGuiDialog
    {
        /// <summary>
        /// Parameter control that the Tab cycle in KeyboardInput starts from. SetActiveInput keeps
        /// it in step with the IsActive flags of the controls. It starts as Interval, matching
        /// MyInterval.IsActive being set in SetNewProfileToEdit.
        /// </summary>
        private ActiveNumPadInput CurrentActiveInput = ActiveNumPadInput.Interval;
        /// <summary>
        /// Fixed opaque brushes. The step-type buttons that do not match the active step get
        /// BrushInactive, while the matching one gets StepParameterModel.ActiveBorderBrush.
        /// </summary>
        private SolidColorBrush BrushGreen = new SolidColorBrush(Color.FromArgb((byte)255, (byte)151, (byte)191, (byte)22));
        private SolidColorBrush BrushGray = new SolidColorBrush(Color.FromArgb((byte)255, (byte)194, (byte)204, (byte)210));
        private SolidColorBrush BrushRed = new SolidColorBrush(Color.FromArgb((byte)255, (byte)234, (byte)99, (byte)29));
        private SolidColorBrush BrushBackgroundButton = new SolidColorBrush(Color.FromArgb((byte)255, (byte)157, (byte)175, (byte)187));
        private SolidColorBrush BrushEnabled = new SolidColorBrush(Color.FromArgb((byte)255, (byte)194, (byte)204, (byte)210));
        private SolidColorBrush BrushDisabled = new SolidColorBrush(Color.FromArgb((byte)255, (byte)224, (byte)234, (byte)241));
        private SolidColorBrush BrushInactive = new SolidColorBrush(Color.FromArgb((byte)255, (byte)218, (byte)225, (byte)230));

        private List<EditorProfileStep> StepVisuals = new List<EditorProfileStep>();
        /// <summary>
        /// Steps captured by CopyCurrentSteps and pasted by InsertCopiedSteps. The list holds the
        /// profile's own step objects, and copies are made only when pasting. It is kept in reverse
        /// display order so that repeated inserts at one index restore the original order.
        /// SetIsInSeletMode(false) empties it.
        /// </summary>
        private List<BasicProfileStep> ToCopy = new List<BasicProfileStep>();

        private bool MyPerturbationMode = false;
        /// <summary>
        /// Switching the mode throws away all current steps and rebuilds the profile with one
        /// default step of the new kind. The step-type buttons and parameter controls are then
        /// shown or hidden to suit that kind.
        /// </summary>
        public bool PerturbationMode
        {
            get { return MyPerturbationMode; }
            set
            {
                // On a bicycle ergometer the setter returns at once, so the mode keeps its initial
                // false value there.
                if (OptionsManagement.IsBicycleErgometer)
                    return;
                if (value != MyPerturbationMode)
                {
                    if (value)
                        Perturbation.Instance.SetRunningDirection();
                    // The model list and the visual stack are cleared together so that
                    // StackSteps.Children and ProfileSteps stay index-aligned. The insert and
                    // remove code below depends on that alignment.
                    CurrentProfile.ProfileSteps.Clear();
                    StackSteps.Children.Clear();
                    MySpeed.SetPerturbationMode(value);
                    ChangeShortcut.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    // ChangeShortcut appears only in perturbation mode. MoreOptions moves to a top
                    // margin of 9 while it is shown and back to 55 when it is collapsed.
                    MoreOptions.Margin = new Thickness(0, value ? 9 : 55, 0, 0);

                    if (value)
                    {
                        // The perturbation default is a single Main-phase step with a 300 interval
                        // in Time_ms units, a speed of 0.5 in the current display unit, and an
                        // Exact acceleration value of 99.
                        CurrentProfile.ProfileSteps.Add(
                            new ProfileStepPerturbation(new IntervalType(IntervalType.TypeEnum.Time_ms, 300), BasicProfileStep.PhaseEnum.Main,
                                false, new SpeedValue(0.5, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit),
                                new AccelerationValue(99, AccelerationValue.AccelerationUnitEnum.Exact)));
                        bHeartRateStep.BorderBrush = BrushInactive;
                        bPerturbationStep.BorderBrush = StepParameterModel.ActiveBorderBrush;
                        bStandardStep.BorderBrush = BrushInactive;
                        bStartProfile.Background = BrushGray;
                        bCancel.Background = BrushRed;
                        CancelText.Text = GuiHelper.GetString("Cancel");
                        StartText.Text = GuiHelper.GetString("SelectPerturbationProfile");
                        MoreOptionsText.Text = GuiHelper.GetString("ChangeToStandard");
                        RunningMan.Visibility = Visibility.Hidden;
                        // The shortcut button shows either a prompt or the current key in
                        // brackets, for example "[F5]" for Key.F5.
                        if(CurrentProfile.PerturbationShortCut == null)
                            ChangeShortcutText.Text = GuiHelper.GetString("SelectShortCut");
                        else
                            ChangeShortcutText.Text = GuiHelper.GetString("CurrentShortCut") + "[" + CurrentProfile.PerturbationShortCut.ToString() + "] ";
                        StackRunningMan.HorizontalAlignment = HorizontalAlignment.Center;
                    }
                    else
                    {
                        // This branch runs only on devices that are not bicycle ergometers,
                        // because the ergometer case returned above. It therefore always uses an
                        // RMProfileStepStandard: 300 Time, speed 0.5, elevation 0, acceleration
                        // level 2.
                        CurrentProfile.ProfileSteps.Add(
                            new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 300), BasicProfileStep.PhaseEnum.Main, false,
                                new SpeedValue(0.5, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level)));
                        bHeartRateStep.BorderBrush = BrushInactive;
                        bPerturbationStep.BorderBrush = BrushInactive;
                        bStandardStep.BorderBrush = StepParameterModel.ActiveBorderBrush;
                        bStartProfile.Background = BrushGreen;
                        bCancel.Background = BrushRed;
                        CancelText.Text = GuiHelper.GetString("Cancel");
                        MoreOptionsText.Text = GuiHelper.GetString("ChangeToPerturbation");
                        StartText.Text = GuiHelper.GetString("ProfileStart");
                        RunningMan.Visibility = Visibility.Visible;
                        StackRunningMan.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                }
                // A fresh visual is built for the first profile step. SetStep gets null as
                // predecessor and 1 as step number. Assigning ActiveStep raises ActiveStepChanged,
                // which loads that step's values into the parameter controls.
                EditorProfileStep NewStep = new EditorProfileStep();
                // A tap toggles the step's selection only while select mode is on; outside select
                // mode this handler changes nothing.
                NewStep.SelectStep += (object st, EventArgs e) => { if (IsInSelectMode) { NewStep.IsSelected = !NewStep.IsSelected; } };
                NewStep.Margin = new Thickness(0, 0, 0, 0);
                NewStep.HorizontalAlignment = HorizontalAlignment.Left;
                NewStep.VerticalAlignment = VerticalAlignment.Bottom;
                NewStep.Height = 225;
                NewStep.SetStep(null, CurrentProfile.ProfileSteps[0], 1);
                NewStep.SetActive(true);
                ActiveStep = NewStep;
                StackSteps.Children.Add(NewStep);

                MyPerturbationMode = value;
                MyInterval.IsPerturbationMode = value;
                MySpeed.IsPerturbationMode = value;
                // In perturbation mode acceleration and elevation are collapsed and the interval
                // control widens from 210 to 310.
                MyAcceleration.Visibility = MyElevation.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                MyInterval.Width = value ? 310 : 210;

                // Only the step-type buttons that fit the mode are visible: perturbation in
                // perturbation mode, standard and heart rate otherwise.
                bStandardStep.Visibility = bHeartRateStep.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                bPerturbationStep.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private bool MyIsInSelectMode = false;

        /// <summary>
        /// The profile being edited. SetNewProfileToEdit, DoSaveProfile (perturbation branch) and
        /// Reset replace it with a new object.
        /// </summary>
        public BasicProfile CurrentProfile;
        /// <summary>
        /// Perturbation slot whose shortcut the next key press assigns while the SelectShortCut
        /// popup is open. It is set from the edited profile's PerturbationIndex or from a slot
        /// button's Tag.
        /// </summary>
        private byte IndexToSetShortCut;
        /// <summary>
        /// Profile handed to SetNewProfile. When a save overwrites inside the user profile
        /// directory, this profile is deleted from ProfileManagement before the saved file is
        /// added, and the field is then set back to null.
        /// </summary>
        private BasicProfile MyOriginalProfile;

        /// <summary>
        /// The constructor wires the popups, the language and unit events and the number pad. It
        /// then loads a one-step default profile and attaches the value-changed handlers last.
        /// </summary>
        public ProfileEditor()
        {
            InitializeComponent();

            // LongPress is attached through the type name, so a long press on any step visual
            // toggles select mode for this editor.
            EditorProfileStep.LongPress += (object sender, EventArgs o) => { SwitchIsInSeletMode();  };            

            // In the designer the constructor stops here, before any singletons or resources are
            // used, so only the XAML is shown.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;

            if (OptionsManagement.IsBicycleErgometer)
                RunningMan.Source = (BitmapImage)Resources["BicycleWhite"];
            else
                RunningMan.Source = (BitmapImage)Resources["RunnerWhite"];

            // EnterProfileName is the name-entry popup. Apply saves through DoSaveProfile, and
            // AbortInput only hides it.
            EnterProfileName.AbortInput += EnterProfileName_AbortInput;
            EnterProfileName.Apply += EnterProfileName_Apply;
            EnterProfileName.FileNameOnly = false;
            EnterProfileName.AllowInternUserProfile = true;

            // A change in speed, elevation or distance unit re-raises ActiveStepChanged, so the
            // controls reload the active step's values in the new unit.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            DisplayOptionsManagement.GetInstance.SpeedUnitChanged += GetInstance_UnitChanged;
            DisplayOptionsManagement.GetInstance.ElevationUnitChanged += GetInstance_UnitChanged;
            DisplayOptionsManagement.GetInstance.DistanceUnitChanged += GetInstance_UnitChanged;

            // Called once here so every text is filled before the first display. This also runs
            // the keyboard query in CheckKeyboardPresent.
            HandleLanguageChanged(this, new EventArgs());

            MyNumPad.NewInputKey += MyNumPad_NewInputKey;
            // ActiveStepChanged is static, so this handler also runs whenever another editor
            // instance changes ActiveStep.
            ActiveStepChanged += ProfileEditor_ActiveStepChanged;

            // The starting profile has empty name dictionaries and one default standard step.
            // SetNewProfileToEdit builds its visual and makes that step active.
            CurrentProfile = new BasicProfile(new Dictionary<string, string>(), new Dictionary<string, string>(), new System.Collections.ObjectModel.ObservableCollection<BasicProfileStep>(),
                "", DateTime.Now.ToString("yyyy-MM-dd mm:hh:ss"), BasicProfile.SpecialProfile.None, -1, null, true, false);
            CurrentProfile.SaveStateChanged += CurrentProfile_SaveStateChanged;
            CurrentProfile.ProfileSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 300), BasicProfileStep.PhaseEnum.Main, false,
                                new SpeedValue(0.5, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), new ElevationValue(0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level)));
            SetNewProfileToEdit(CurrentProfile);

            // The value-changed handlers are attached only after the first profile is loaded and
            // displayed, so none of them runs during this initial load.
            MySpeed.SpeedValueChanged += MySpeed_SpeedValueChanged;
            MyPower.PowerValueChanged += MyPower_PowerValueChanged;
            MyElevation.ElevationValueChanged += MyElevation_ElevationValueChanged;
            MyAcceleration.AccelerationValueChanged += MyAcceleration_AccelerationValueChanged;
            MyHR.HRValueChanged += MyHR_HRValueChanged;
            MyInterval.IntervalValueChanged += MyInterval_IntervalValueChanged;
            
        }

        /// <summary>
        /// Stores the new minimum, maximum and current power in the active step. The following
        /// visual is then told its predecessor changed, since each step is drawn relative to the
        /// previous one. The last step has no follower: with 3 steps and the active one at index 2,
        /// the test 3 &gt; 3 fails and nothing more is updated.
        /// </summary>
        private void MyPower_PowerValueChanged(object sender, EventArgs e)
        {
            ActiveStep.SetNewPowerValue(MyPower.NewMinPower, MyPower.NewMaxPower, MyPower.NewPower);
            int currentStepIndex = StackSteps.Children.IndexOf(ActiveStep);
            if (StackSteps.Children.Count > (currentStepIndex + 1))
                ((EditorProfileStep)StackSteps.Children[currentStepIndex + 1]).SetLastStep(ActiveStep.MyStep);
        }

        /// <summary>
        /// Replaces the edited profile and rebuilds StackSteps from it. Steps are numbered from 1,
        /// each visual receives the previous step's model, and the last step becomes active. With
        /// an empty ProfileSteps the stack stays empty and ActiveStep keeps its earlier value.
        /// </summary>
        private void SetNewProfileToEdit(BasicProfile p)
        {
            // Makes the interval control a number-pad target for the freshly loaded profile.
            MyInterval.IsActive = true;

            StackSteps.Children.Clear();
            uint count = 0;
            BasicProfileStep lastStep = null;
            CurrentProfile = p;
            CurrentProfile.SaveStateChanged += CurrentProfile_SaveStateChanged;
            if (CurrentProfile.PerturbationShortCut == null)
                ChangeShortcutText.Text = GuiHelper.GetString("SelectShortCut");
            else
                ChangeShortcutText.Text = GuiHelper.GetString("CurrentShortCut") + " [" + CurrentProfile.PerturbationShortCut.ToString() + "] ";
            foreach (BasicProfileStep step in CurrentProfile.ProfileSteps)
            {
                count++;
                EditorProfileStep NewStep = new EditorProfileStep();
                NewStep.SelectStep += (object st, EventArgs e) => { if (IsInSelectMode) { NewStep.IsSelected = !NewStep.IsSelected; } };
                NewStep.Margin = new Thickness(0, 0, 0, 0);
                NewStep.HorizontalAlignment = HorizontalAlignment.Left;
                NewStep.VerticalAlignment = VerticalAlignment.Bottom;
                NewStep.Height = 225;
                // For steps A, B and C the calls are SetStep(null, A, 1), SetStep(A, B, 2) and
                // SetStep(B, C, 3).
                NewStep.SetStep(lastStep, step, count);
                // Only the last step in the list becomes active.
                if (count == CurrentProfile.ProfileSteps.Count)
                {
                    ActiveStep = NewStep;
                    NewStep.SetActive(true);
                }
                lastStep = step;
                StackSteps.Children.Add(NewStep);
            }
        }

        /// <summary>
        /// If the event arrives on a thread other than the control's dispatcher thread, it is
        /// posted back to the dispatcher and handled again on the UI thread.
        /// </summary>
        private void CurrentProfile_SaveStateChanged(object sender, EventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { CurrentProfile_SaveStateChanged(sender, e); }, DispatcherPriority.Normal);
                return;
            }
        }

        /// <summary>
        /// The sender is replaced by this; ProfileEditor_ActiveStepChanged does not read the
        /// sender.
        /// </summary>
        private void GetInstance_UnitChanged(object sender, EventArgs e)
        {
            ActiveStepChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Runs when the name-entry popup confirms. If ChangeIDifApply is set, the ID is reset to
        /// 0, so in perturbation mode DoSaveProfile gives the profile a new ID instead of keeping
        /// the old one.
        /// </summary>
        private void EnterProfileName_Apply(object sender, EventArgs e)
        {
            Popups.Visibility = EnterProfileName.Visibility = Visibility.Hidden;
            if (EnterProfileName.ChangeIDifApply)
            {
                CurrentProfile.ID = 0;
            }
            // The entered name is passed with an empty full path and overwrite false. The full
            // path matters only in the para-control save branch.
            DoSaveProfile(EnterProfileName.CurrentValueString, "", false);
        }

        /// <summary>
        /// Saves CurrentProfile under a name that always ends in ".xml", so "run" becomes
        /// "run.xml". In perturbation mode the profile goes into a perturbation slot. Otherwise the
        /// save target is the remote main terminal, a USB stick folder or the given full path,
        /// depending on the options. Any exception is logged with the file name and reported as the
        /// AddUserProfileError popup.
        /// </summary>
        private void DoSaveProfile(string name, string fullName, bool overwrite)
        {
            string dirName = ProfileManagement.UserProfileDirectoryPath;
            string fileName = name;
            if (!fileName.EndsWith(".xml"))
                fileName += ".xml";
            try
            {
                if (PerturbationMode)
                {
                    // Every language key gets the entered name without the ".xml" suffix, added or
                    // overwritten.
                    foreach (string l in Enum.GetNames(typeof(DisplayOptionsManagement.Language)))
                    {
                        if (!CurrentProfile.Name.ContainsKey(l))
                            CurrentProfile.Name.Add(l, name);
                        else
                            CurrentProfile.Name[l] = name;
                    }
                    CurrentProfile.Creator = "MCU6";
                    if (CurrentProfile.ID == 0)
                        CurrentProfile.ID = BasicProfile.GetNextID();
                    // The slot comes from the name-entry popup. The label joins slot index and
                    // file name, so slot 3 and "run" give "3 - run.xml".
                    Perturbation.Instance.SetAndSaveProfile(EnterProfileName.GetProfileIndex(), CurrentProfile, EnterProfileName.GetProfileIndex().ToString() + " - " + fileName);
                    // Editing continues on the object returned by Copy, not on the one passed to
                    // SetAndSaveProfile.
                    BasicProfile p = CurrentProfile.Copy();
                    SetNewProfileToEdit(p);
                }
                else
                {
                    // A relative name is resolved against the process working directory. If a file
                    // of that name already exists, only its bare name is kept; otherwise the name
                    // is passed through EscapeFileName. In both cases every language name becomes
                    // that file name, including ".xml".
                    FileInfo f = new FileInfo(fileName);
                    if (f.Exists)
                    {
                        fileName = f.Name;
                        CurrentProfile.Name.Clear();
                        foreach (string l in Enum.GetNames(typeof(DisplayOptionsManagement.Language)))
                        {
                            if (!CurrentProfile.Name.ContainsKey(l))
                                CurrentProfile.Name.Add(l, fileName);
                            else
                                CurrentProfile.Name[l] = fileName;
                        }
                    }
                    else
                    {
                        fileName = CommonFunctions.EscapeFileName(fileName);
                        CurrentProfile.Name.Clear();
                        foreach (string l in Enum.GetNames(typeof(DisplayOptionsManagement.Language)))
                        {
                            if (!CurrentProfile.Name.ContainsKey(l))
                                CurrentProfile.Name.Add(l, fileName);
                            else
                                CurrentProfile.Name[l] = fileName;
                        }
                    }
                    // Para-control devices take one of three paths. UT devices that are not MCU5
                    // touch-panel PCs send the profile text to the main terminal, and only an
                    // MSRRemote interface can accept it. Touch-panel PCs write to the selected USB
                    // stick. Any other para-control device writes to fullName.
                    if (OptionsManagement.GetInstance.IsParaControl())
                    {
                        if (OptionsManagement.GetInstance.IsUT & !OptionsManagement.GetInstance.IsMCU5TouchPanelPC)
                        {
                            if (MSRInterface.GetInstance is Logic.Control.MSR.Remote.MSRRemote)
                            {
                                if (!MSRRemote.Instance.AddUserProfileToMainTerminal(CurrentProfile.GetProfileAsString()))
                                    GuiHelper.SetPopup(GuiHelper.GetString("AddUserProfileError"), 5);
                            }
                            else
                            {
                                GuiHelper.SetPopup(GuiHelper.GetString("AddUserProfileError"), 5);
                            }
                        }
                        else if (OptionsManagement.GetInstance.IsMCU5TouchPanelPC)
                        {
                            CurrentProfile.Save(Path.Combine(CommonFunctions.SelectedUSBStick.FullName, fileName), true, false);
                        }
                        else
                            CurrentProfile.Save(fullName, true, false);
                    }
                    else
                    {
                        // Other devices write into the selected USB stick folder. When that folder
                        // is the user profile directory, the file is also registered with
                        // ProfileManagement. An overwrite first removes the original profile.
                        // SelectedUSBStick is then cleared.
                        if (CurrentProfile.Save(Path.Combine(CommonFunctions.SelectedUSBStick.FullName, fileName), true, true))
                        {
                            if (CommonFunctions.SelectedUSBStick.FullName == ProfileManagement.UserProfileDirectoryPath)
                            {
                                if (overwrite && MyOriginalProfile != null)
                                {
                                    ProfileManagement.Instance.DeleteUserProfile(MyOriginalProfile);
                                    MyOriginalProfile = null;
                                }
                                bool showedParsingError;
                                // dirName equals the stick folder in this branch, so this path is
                                // the file that was just written.
                                ProfileManagement.Instance.AddUserProfile(Path.Combine(dirName, fileName), out showedParsingError);
                                CommonFunctions.SelectedUSBStick = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "error saving profile: " + fileName + ", message: " + e.Message);
                GuiHelper.SetPopup(GuiHelper.GetString("AddUserProfileError"), 5);
            }
        }

        /// <summary>
        /// Cancelling the name entry only hides the popup; the profile stays unchanged and unsaved.
        /// </summary>
        private void EnterProfileName_AbortInput(object sender, EventArgs e)
        {
            Popups.Visibility = EnterProfileName.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The control value is cast to uint before it is stored in the active heart-rate step.
        /// </summary>
        private void MyHR_HRValueChanged(object sender, EventArgs e)
        {
            ActiveStep.SetNewHRValue((uint)MyHR.NewHR);
        }

        /// <summary>
        /// Loads the active step into the parameter controls and updates the "n/total" label: the
        /// active step at index 1 of 4 steps gives "2/4". The branch is chosen by step type. The
        /// final else treats the step as a heart-rate step and casts it to the ergometer or
        /// treadmill-side type according to the device.
        /// </summary>
        private void ProfileEditor_ActiveStepChanged(object sender, EventArgs e)
        {
            if (ActiveStep == null)
                return;
            // The position comes from StackSteps and the count from ProfileSteps; both match only
            // while the two lists stay aligned.
            StepOfStepsText.Text = (StackSteps.Children.IndexOf(ActiveStep) + 1).ToString() + "/" + CurrentProfile.ProfileSteps.Count.ToString();

            if (ActiveStep.MyStep is RMProfileStepStandard)
            {
                bStandardStep.BorderBrush = StepParameterModel.ActiveBorderBrush;
                bHeartRateStep.BorderBrush = BrushInactive;
                MyHR.Visibility = Visibility.Hidden;
                MyAcceleration.Visibility = Visibility.Visible;
                MySpeed.HeaderText = GuiHelper.GetString("Speed");
                MySpeed.SetIsMaxSpeed(false);
                MyElevation.Visibility = Visibility.Visible;
                MySpeed.SetValues(null, null, ((RMProfileStepStandard)ActiveStep.MyStep).SpeedValue);
                MyElevation.NewElevation = ((RMProfileStepStandard)ActiveStep.MyStep).ElevationValue;
                MyElevation.NewElevationSpeed = ((RMProfileStepStandard)ActiveStep.MyStep).ElevationSpeed?.SpeedinGpS;
                // A step without an acceleration value is shown as level 2. Otherwise the level
                // value is truncated to int.
                if (((RMProfileStepStandard)ActiveStep.MyStep).AccelerationSpeedValue == null)
                    MyAcceleration.NewAcceleration = 2;
                else
                    MyAcceleration.NewAcceleration = (int)((RMProfileStepStandard)ActiveStep.MyStep).AccelerationSpeedValue.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
                MyInterval.NewValue = ((RMProfileStepStandard)ActiveStep.MyStep).Interval;
            }
            else if (ActiveStep.MyStep is BEProfileStepStandard)
            {
                bStandardStep.BorderBrush = StepParameterModel.ActiveBorderBrush;
                bHeartRateStep.BorderBrush = BrushInactive;
                MyHR.Visibility = Visibility.Hidden;
                MyAcceleration.Visibility = Visibility.Hidden;
                MyPower.HeaderText = GuiHelper.GetString("Power");
                MyPower.Visibility = Visibility.Visible;
                MySpeed.Visibility = Visibility.Hidden;
                MyElevation.Visibility = Visibility.Hidden;
                MyPower.SetValues(null, null, ((BEProfileStepStandard)ActiveStep.MyStep).PowerValue);
                MyElevation.NewElevation = null;
                MyAcceleration.NewAcceleration = 2;
                MyInterval.NewValue = ActiveStep.MyStep.Interval;
            }
            else if (ActiveStep.MyStep is ProfileStepPerturbation)
            {
                bPerturbationStep.BorderBrush = StepParameterModel.ActiveBorderBrush;
                MyHR.Visibility = Visibility.Hidden;
                MyAcceleration.Visibility = Visibility.Hidden;
                MySpeed.HeaderText = GuiHelper.GetString("Speed");
                MySpeed.SetIsMaxSpeed(false);
                MyElevation.Visibility = Visibility.Hidden;
                MySpeed.SetValues(((ProfileStepPerturbation)ActiveStep.MyStep).MinSpeedValue,
                    ((ProfileStepPerturbation)ActiveStep.MyStep).MaxSpeedValue, ((ProfileStepPerturbation)ActiveStep.MyStep).SpeedValue);
                MyInterval.NewValue = ((ProfileStepPerturbation)ActiveStep.MyStep).Interval;
            }
            else
            {
                bHeartRateStep.BorderBrush = StepParameterModel.ActiveBorderBrush;
                bStandardStep.BorderBrush = BrushInactive;
                MyHR.Visibility = Visibility.Visible;
                MyAcceleration.Visibility = Visibility.Hidden;
                MySpeed.HeaderText = GuiHelper.GetString("MaxSpeedEditor");
                MySpeed.SetIsMaxSpeed(true);
                MyElevation.Visibility = Visibility.Hidden;
                if (OptionsManagement.IsBicycleErgometer)
                {
                    MyPower.SetValues(null, null, ((BEProfileStepHeartRate)ActiveStep.MyStep).StartPowerValue);
                    // The control shows the midpoint of the step's heart-rate range: min 130 and
                    // max 151 give (int)281 / 2 = 140 with integer division.
                    MyHR.NewHR = (int)(((BEProfileStepHeartRate)ActiveStep.MyStep).MaxHeartRate + ((BEProfileStepHeartRate)ActiveStep.MyStep).MinHeartRate) / 2;
                    MyInterval.NewValue = ((BEProfileStepHeartRate)ActiveStep.MyStep).Interval;
                }
                else
                {
                    MySpeed.SetValues(null, null, ((RMProfileStepHeartRate)ActiveStep.MyStep).MaxSpeedValue);
                    MyHR.NewHR = (int)(((RMProfileStepHeartRate)ActiveStep.MyStep).MaxHeartRate + ((RMProfileStepHeartRate)ActiveStep.MyStep).MinHeartRate) / 2;
                    MyInterval.NewValue = ((RMProfileStepHeartRate)ActiveStep.MyStep).Interval;
                }
            }
        }

        /// <summary>
        /// Interval bounds are converted to nullable ints before being stored with the value. The
        /// total time is then recomputed, because each interval change alters it.
        /// </summary>
        private void MyInterval_IntervalValueChanged(object sender, EventArgs e)
        {
            int? newMinValue = (int?)MyInterval.NewMinValue;
            int? newMaxValue = (int?)MyInterval.NewMaxValue;
            ActiveStep.SetNewIntervalValue(MyInterval.NewValue, newMinValue, newMaxValue);
            SetTotalIntervalValue();
        }

        private void MyAcceleration_AccelerationValueChanged(object sender, EventArgs e)
        {
            ActiveStep.SetNewAccelerationValue(MyAcceleration.NewAcceleration);
        }

        /// <summary>
        /// As with speed and power, the following step is refreshed after the elevation changes,
        /// because it refers to this step as its predecessor.
        /// </summary>
        private void MyElevation_ElevationValueChanged(object sender, EventArgs e)
        {
            ActiveStep.SetNewElevationValue(MyElevation.NewElevation, MyElevation.NewElevationSpeed);
            int currentStepIndex = StackSteps.Children.IndexOf(ActiveStep);
            if (StackSteps.Children.Count > (currentStepIndex + 1))
                ((EditorProfileStep)StackSteps.Children[currentStepIndex + 1]).SetLastStep(ActiveStep.MyStep);
        }

        /// <summary>
        /// Backing field for ActiveStep. It is static, so the active step is shared by all
        /// ProfileEditor instances.
        /// </summary>
        private static EditorProfileStep MyActiveStep;
        public static EditorProfileStep ActiveStep
        {
            get
            {
                return MyActiveStep;
            }
            // The setter raises ActiveStepChanged with a null sender on every assignment, even
            // when the value is unchanged, so assigning the same step reloads the controls.
            set
            {
                MyActiveStep = value;
                ActiveStepChanged?.Invoke(null, new EventArgs());
            }
        }

        public static event EventHandler ActiveStepChanged;

        private void MySpeed_SpeedValueChanged(object sender, EventArgs e)
        {
            ActiveStep.SetNewSpeedValue(MySpeed.NewMinSpeed, MySpeed.NewMaxSpeed, MySpeed.NewSpeed);
            int currentStepIndex = StackSteps.Children.IndexOf(ActiveStep);
            if (StackSteps.Children.Count > (currentStepIndex + 1))
                ((EditorProfileStep)StackSteps.Children[currentStepIndex + 1]).SetLastStep(ActiveStep.MyStep);
        }

        /// <summary>
        /// TimeLength is treated as seconds. A whole number such as 90 is formatted with
        /// FormatTime. A fraction such as 12.5 is passed as 12500 milliseconds to
        /// FormatTimeMilliSeconds. A null length shows "unknown".
        /// </summary>
        private void SetTotalIntervalValue()
        {
            double? totalLength = CurrentProfile.TimeLength;
            if (totalLength != null)
            {
                if (totalLength == (int)totalLength)
                    TotalIntervalValue.Text = TimeValueConverter.FormatTime((int)totalLength) + " " + TimeValueConverter.GetUnitStringForTime((uint)totalLength);
                else
                    TotalIntervalValue.Text = TimeValueConverter.FormatTimeMilliSeconds((int)(totalLength * 1000)) + " " + TimeValueConverter.GetUnitStringForTimeMilli((uint)totalLength * 1000);
            }
            else
                TotalIntervalValue.Text = "unknown";
        }

        /// <summary>
        /// Parameter controls that can receive number-pad input.
        /// </summary>
        private enum ActiveNumPadInput { Speed, Elevation, Interval, HR, Acceleration, Power }
        /// <summary>
        /// Exactly one control ends up with IsActive true, and CurrentActiveInput records which one
        /// for the Tab cycle.
        /// </summary>
        private void SetActiveInput(ActiveNumPadInput input)
        {
            MyInterval.IsActive = input == ActiveNumPadInput.Interval;
            MySpeed.IsActive = input == ActiveNumPadInput.Speed;
            MyElevation.IsActive = input == ActiveNumPadInput.Elevation;
            MyPower.IsActive = input == ActiveNumPadInput.Power;
            MyAcceleration.IsActive = input == ActiveNumPadInput.Acceleration;
            MyHR.IsActive = input == ActiveNumPadInput.HR;
            CurrentActiveInput = input;
        }

        /// <summary>
        /// Sends the key to the first active control, checked in this order: speed, interval,
        /// power, elevation, acceleration, heart rate.
        /// </summary>
        private void MyNumPad_NewInputKey(object sender, NumPad.EventArgsKey e)
        {
            if (MySpeed.IsActive)
                MySpeed.NewKey(e.Key);
            else if (MyInterval.IsActive)
                MyInterval.NewKey(e.Key);
            else if (MyPower.IsActive)
                MyPower.NewKey(e.Key);
            else if (MyElevation.IsActive)
                MyElevation.NewKey(e.Key);
            else if (MyAcceleration.IsActive)
                MyAcceleration.NewKey(e.Key);
            else if (MyHR.IsActive)
                MyHR.NewKey(e.Key);
        }

        #region IGui

        /// <summary>
        /// Required by the dialog interface; external key changes have no effect in this editor.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Runs a WMI query on Win32_Keyboard and reports true as soon as a keyboard with a
        /// non-empty Name is found. The query runs synchronously each time it is called.
        /// </summary>
        private bool CheckKeyboardPresent()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select Name from Win32_Keyboard");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                if (!((string)queryObj.GetPropertyValue("Name")).Equals(""))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Refreshes every localized text. Some texts depend on state: the add and remove labels
        /// use plural keys in select mode, the start, cancel and mode buttons depend on
        /// perturbation mode, and the speed header depends on device type and step type.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            MultiSelectText.Text = GuiHelper.GetString("Multiselect");
            tSelectNewSave.Text = GuiHelper.GetString("SelectNewFile");
            tOverWriteExisting.Text = GuiHelper.GetString("OverWriteExisting");
            tAbort.Text = GuiHelper.GetString("Abort");
            tOverWrite.Text = GuiHelper.GetString("OverWriteExistingFile");

            StandardStepText.Text = GuiHelper.GetString("StandardStep");
            HRStepText.Text = GuiHelper.GetString("HRStep");
            AddStepText.Text = GuiHelper.GetString(IsInSelectMode ? "AddStep_s" : "AddStep");
            CopyStepsText.Text = GuiHelper.GetString("CopyStep_s");
            RemoveStepText.Text = GuiHelper.GetString(IsInSelectMode ? "RemoveStep_s" : "RemoveStep");
            TotalIntervalText.Text = GuiHelper.GetString("TotalTime");
            StepOfSteps.Text = GuiHelper.GetString("Step");
            SelectShortCutText.Text = GuiHelper.GetString("SelectShortCutText");
            CancelText1.Text = tCancelSelectPerturbationProfile.Text = GuiHelper.GetString("Cancel");
            MultiSelectText.Text = GuiHelper.GetString("Multiselect");
            PerturbationStepText.Text = GuiHelper.GetString("PerturbationStep");
            SelectPerturbationProfileText.Text = GuiHelper.GetString("SelectPerturbationProfileToEdit");
            KeyboardPresent.Text = GuiHelper.GetString(CheckKeyboardPresent() ? "KeyboardPresent" : "KeyboardNotPresent");
            SaveProfile.Text = GuiHelper.GetString("SaveProfile");

            if (PerturbationMode && !OptionsManagement.IsBicycleErgometer)
            {
                MoreOptionsText.Text = GuiHelper.GetString("ChangeToStandard");
                StartText.Text = GuiHelper.GetString("SelectPerturbationProfile");
                CancelText.Text = GuiHelper.GetString("Done");
                if (CurrentProfile.PerturbationShortCut == null)
                    ChangeShortcutText.Text = GuiHelper.GetString("SelectShortCut");
                else
                    ChangeShortcutText.Text = GuiHelper.GetString("CurrentShortCut") + "[" + CurrentProfile.PerturbationShortCut.ToString() + "] ";
            }
            else
            {
                MoreOptionsText.Text = GuiHelper.GetString("ChangeToPerturbation");
                StartText.Text = GuiHelper.GetString("ProfileStart");
                CancelText.Text = GuiHelper.GetString("Cancel");
            }

            if (OptionsManagement.IsBicycleErgometer)
            {
                // With no active step or a standard step the plain header is used; otherwise the
                // maximum variant is used.
                if (ActiveStep == null || ActiveStep.MyStep is BEProfileStepStandard)
                    MySpeed.HeaderText = GuiHelper.GetString("Power");
                else
                    MySpeed.HeaderText = GuiHelper.GetString("MaxPower");
            }
            else
            {
                if (ActiveStep == null || ActiveStep.MyStep is RMProfileStepStandard)
                    MySpeed.HeaderText = GuiHelper.GetString("Speed");
                else
                    MySpeed.HeaderText = GuiHelper.GetString("MaxSpeed");
            }
        }

        /// <summary>
        /// Key-up events are dropped except for Ctrl, because holding Ctrl keeps select mode on.
        /// Handling order: the shortcut popup consumes the key first, then the name-entry popup,
        /// then Ctrl, then C and V in select mode, then Tab. Any other key goes to the number pad.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (!isDown && (key != Key.LeftCtrl && key != Key.RightCtrl))
                return;
            if (SelectShortCut.Visibility == Visibility.Visible)
            {
                // If the popup targets the edited profile's own slot, CurrentProfile is changed;
                // otherwise the stored profile in that slot is fetched.
                BasicProfile p = IndexToSetShortCut == (byte)CurrentProfile.PerturbationIndex ? CurrentProfile : Perturbation.Instance.GetProfile(IndexToSetShortCut);
                // Pressing the key already assigned closes the popup unchanged. A key used by
                // another slot shows a warning and keeps the popup open.
                if (p.PerturbationShortCut == key)
                    Popups.Visibility = SelectShortCut.Visibility = Visibility.Hidden;
                else if (Perturbation.Instance.IsShortCutTaken(key))
                    ShortCutAlreadyTaken.Visibility = Visibility.Visible;
                else
                {
                    ShortCutAlreadyTaken.Visibility = Visibility.Hidden;
                    p.PerturbationShortCut = key;
                    ChangeShortcutText.Text = GuiHelper.GetString("CurrentShortCut") + " [" + CurrentProfile.PerturbationShortCut.ToString() + "] ";
                    Popups.Visibility = SelectShortCut.Visibility = Visibility.Hidden;
                }
            }
            else if (EnterProfileName.Visibility == Visibility.Visible) EnterProfileName.KeyboardInput(key);
            else if (key == Key.LeftCtrl || key == Key.RightCtrl)
                SetIsInSeletMode(isDown);
            else if (key == Key.C && IsInSelectMode)
                CopyCurrentSteps();
            else if (key == Key.V && IsInSelectMode)
                InsertCopiedSteps();
            else if (key == Key.Tab)
            {
                // Tab moves the input target in a cycle that depends on which controls are
                // visible. For a standard treadmill step: Interval, Speed, Acceleration,
                // Elevation, back to Interval. With the heart-rate control visible: Interval,
                // Speed, HR, Elevation, Interval.
                switch (CurrentActiveInput)
                {
                    case ActiveNumPadInput.Interval:
                        SetActiveInput(ActiveNumPadInput.Speed);
                        break;
                    case ActiveNumPadInput.Speed:
                        if (MyHR.Visibility == Visibility.Visible)
                            SetActiveInput(ActiveNumPadInput.HR);
                        else
                            SetActiveInput(ActiveNumPadInput.Acceleration);
                        break;
                    case ActiveNumPadInput.Power:
                        if (MyHR.Visibility == Visibility.Visible)
                            SetActiveInput(ActiveNumPadInput.HR);
                        else
                            SetActiveInput(ActiveNumPadInput.Interval);
                        break;
                    case ActiveNumPadInput.Acceleration:
                        if (MyElevation.Visibility == Visibility.Visible)
                            SetActiveInput(ActiveNumPadInput.Elevation);
                        else
                            SetActiveInput(ActiveNumPadInput.Interval);
                        break;
                    case ActiveNumPadInput.HR:
                        SetActiveInput(ActiveNumPadInput.Elevation);
                        break;
                    case ActiveNumPadInput.Elevation:
                        SetActiveInput(ActiveNumPadInput.Interval);
                        break;
                }
            }
            else
                MyNumPad.KeyboardInput(key);
        }

        /// <summary>
        /// Presses only choose the number-pad target or forward the press to a control; buttons act
        /// on Release. While the shortcut popup is open every press is ignored, and a press on the
        /// overwrite question does nothing here.
        /// </summary>
        public void Press(Point p)
        {
            if (SelectShortCut.Visibility == Visibility.Visible)
                return;
            else if (GuiHelper.IsPointInControl(p, EnterProfileName) && EnterProfileName.IsVisible)
                EnterProfileName.Press(p);
            else if (GuiHelper.IsPointInControl(p, OverwriteQuestion) && OverwriteQuestion.IsVisible)
            {

            }
            else if (GuiHelper.IsPointInControl(p, MyNumPad))
                MyNumPad.Press(p);
            else if (GuiHelper.IsPointInControl(p, MyAcceleration))
                SetActiveInput(ActiveNumPadInput.Acceleration);
            else if (GuiHelper.IsPointInControl(p, MyHR) && MyHR.Visibility == Visibility.Visible)
                SetActiveInput(ActiveNumPadInput.HR);
            else if (GuiHelper.IsPointInControl(p, MySpeed))
                SetActiveInput(ActiveNumPadInput.Speed);
            else if (GuiHelper.IsPointInControl(p, MyPower))
                SetActiveInput(ActiveNumPadInput.Power);
            else if (GuiHelper.IsPointInControl(p, MyElevation) && MyElevation.Visibility == Visibility.Visible)
                SetActiveInput(ActiveNumPadInput.Elevation);
            else if (GuiHelper.IsPointInControl(p, MyInterval))
            {
                // The interval control also receives the raw press, unlike the other parameter
                // controls.
                SetActiveInput(ActiveNumPadInput.Interval);
                MyInterval.Press(p);
            }
        }

        /// <summary>
        /// StartProfile and Cancel are raised from Release when the start or cancel button is hit.
        /// </summary>
        public event EventHandler StartProfile;
        public event EventHandler Cancel;

        /// <summary>
        /// Performs button actions on release. Open popups are checked first, so a release over
        /// them never reaches the controls underneath.
        /// </summary>
        public void Release(Point p)
        {
            // While the shortcut popup is open, a release anywhere closes it; the shortcut itself
            // is assigned through KeyboardInput.
            if (SelectShortCut.Visibility == Visibility.Visible)
                Popups.Visibility = SelectShortCut.Visibility = Visibility.Hidden;
            else if (SelectPerturbation.Visibility == Visibility.Visible)
            {
                if (GuiHelper.IsPointInControl(p, bCancelSelectPerturbationProfile) && bCancel.IsVisible)
                    Popups.Visibility = SelectPerturbation.Visibility = Visibility.Hidden;
            }
            else if (GuiHelper.IsPointInControl(p, OverwriteQuestion) && OverwriteQuestion.IsVisible)
            {
                // The three overwrite-question buttons: abort hides the popup, "select new" saves
                // as a new profile, and overwrite saves over the existing one.
                if (GuiHelper.IsPointInControl(p, bAbortSave))
                    Popups.Visibility = OverwriteQuestion.Visibility = Visibility.Hidden;
                if (GuiHelper.IsPointInControl(p, bSelectNewSave))
                {
                    Popups.Visibility = OverwriteQuestion.Visibility = Visibility.Hidden;
                    ShowSaveFile(false);
                }
                if (GuiHelper.IsPointInControl(p, bOverWriteSave))
                {
                    Popups.Visibility = OverwriteQuestion.Visibility = Visibility.Hidden;
                    ShowSaveFile(true);
                }
            }
            else if (GuiHelper.IsPointInControl(p, EnterProfileName) && EnterProfileName.IsVisible)
                EnterProfileName.Release(p);
            else if (GuiHelper.IsPointInControl(p, ChangeShortcut) && ChangeShortcut.IsVisible)
            {
                // The change-shortcut button targets the edited profile's own slot. The keyboard
                // check is refreshed before the popup opens.
                IndexToSetShortCut = (byte)CurrentProfile.PerturbationIndex;
                KeyboardPresent.Text = GuiHelper.GetString(CheckKeyboardPresent() ? "KeyboardPresent" : "KeyboardNotPresent");
                Popups.Visibility = SelectShortCut.Visibility = Visibility.Visible;
            }
            else if (bStandardStep.IsVisible && GuiHelper.IsPointInControl(p, bStandardStep))
            {
                bStandardStep.BorderBrush = StepParameterModel.ActiveBorderBrush;
                bHeartRateStep.BorderBrush = BrushInactive;
                bPerturbationStep.BorderBrush = BrushInactive;
                int index = CurrentProfile.ProfileSteps.IndexOf(ActiveStep.MyStep);
                MySpeed.Visibility = OptionsManagement.IsBicycleErgometer ? Visibility.Collapsed : Visibility.Visible;
                MyPower.Visibility = OptionsManagement.IsBicycleErgometer ? Visibility.Visible : Visibility.Collapsed;
                if (!(ActiveStep.MyStep is RMProfileStepStandard) && !(ActiveStep.MyStep is BEProfileStepStandard))
                {
                    CurrentProfile.ProfileSteps.RemoveAt(index);
                    BasicProfileStep step;
                    if (OptionsManagement.IsBicycleErgometer)
                        step = new BEProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 300), BasicProfileStep.PhaseEnum.Main, new PowerValue(50));
                    else
                        step = new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false,
                            new SpeedValue(5, SpeedValue.UnitType.kmh), new ElevationValue(), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level));
                    CurrentProfile.ProfileSteps.Insert(index, step);
                    ActiveStep.SetStepType(step);
                    ActiveStepChanged?.Invoke(null, new EventArgs());
                }
                MySpeed.HeaderText = GuiHelper.GetString("Speed");
                MySpeed.SetIsMaxSpeed(false);
                if (ActiveStep.MyStep is BEProfileStepStandard)
                {
                    MyHR.Visibility = Visibility.Hidden;
                    MyAcceleration.Visibility = Visibility.Hidden;
                    MyPower.HeaderText = GuiHelper.GetString("Power");
                    MyPower.Visibility = Visibility.Visible;
                    MySpeed.Visibility = Visibility.Hidden;
                    MyElevation.Visibility = Visibility.Hidden;
                    MyPower.SetValues(null, null, ((BEProfileStepStandard)ActiveStep.MyStep).PowerValue);
                    MyElevation.NewElevation = null;
                    MyAcceleration.NewAcceleration = 2;
                    MyInterval.NewValue = ActiveStep.MyStep.Interval;
                }
                else
                {
                    MyElevation.Visibility = Visibility.Visible;
                    MyHR.Visibility = Visibility.Hidden;
                    MyAcceleration.Visibility = Visibility.Visible;
                }

                // The heart-rate control is now hidden, so a number-pad target on HR moves to
                // power or speed.
                if (CurrentActiveInput == ActiveNumPadInput.HR)
                    SetActiveInput(OptionsManagement.IsBicycleErgometer ? ActiveNumPadInput.Power : ActiveNumPadInput.Speed);
            }
            else if (GuiHelper.IsPointInControl(p, bSaveProfile) && bSaveProfile.IsEnabled)
            {
                // Saving on a para-control device in standard mode asks before overwriting a
                // profile that has an ID and opens a file dialog otherwise. On other devices, or
                // in perturbation mode, the overwrite question appears for a para-control profile
                // with an ID or for a profile with a known file location; otherwise a new name is
                // requested.
                if (OptionsManagement.GetInstance.IsParaControl(true) && !PerturbationMode)
                {
                    if (CurrentProfile.ID > 0)
                    {
                        tSaveFileLocation.Text = CurrentProfile.DefaultName;
                        Popups.Visibility = OverwriteQuestion.Visibility = Visibility.Visible;
                    }
                    else
                        SelectFileNameAndSave();
                }
                else
                {
                    bool save = false;
                    if (OptionsManagement.GetInstance.IsParaControl() && CurrentProfile.ID > 0)
                    {
                        tSaveFileLocation.Text = CurrentProfile.DefaultName;
                        Popups.Visibility = OverwriteQuestion.Visibility = Visibility.Visible;
                        save = true;
                    }
                    if (!save)
                    {
                        if (CurrentProfile.FileLocation != null && CurrentProfile.FileLocation != "")
                        {
                            FileInfo f = new FileInfo(CurrentProfile.FileLocation);
                            tSaveFileLocation.Text = CurrentProfile.DefaultName;
                            Popups.Visibility = OverwriteQuestion.Visibility = Visibility.Visible;
                        }
                        else
                            ShowSaveFile();
                    }
                }
            }
            else if (GuiHelper.IsPointInControl(p, MoreOptions) && MoreOptions.IsVisible)
                PerturbationMode = !PerturbationMode;
            else if (bHeartRateStep.IsVisible && GuiHelper.IsPointInControl(p, bHeartRateStep))
            {
                int index = CurrentProfile.ProfileSteps.IndexOf(ActiveStep.MyStep);
                if (!(ActiveStep.MyStep is RMProfileStepHeartRate) && !(ActiveStep.MyStep is BEProfileStepHeartRate))
                {
                    CurrentProfile.ProfileSteps.RemoveAt(index);
                    BasicProfileStep step;
                    if (OptionsManagement.IsBicycleErgometer)
                    {
                        step = new BEProfileStepHeartRate(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main,
                            false, null, 140, 140);
                        MyHR.NewHR = (int)(((BEProfileStepHeartRate)step).MaxHeartRate + ((BEProfileStepHeartRate)step).MinHeartRate) / 2;
                    }
                    else
                    {
                        step = new RMProfileStepHeartRate(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main,
                            false, new SpeedValue(10), null, null, new ElevationValue(), 140, 140);
                        MyHR.NewHR = (int)(((RMProfileStepHeartRate)step).MaxHeartRate + ((RMProfileStepHeartRate)step).MinHeartRate) / 2;
                    }
                    CurrentProfile.ProfileSteps.Insert(index, step);
                    ActiveStep.SetStepType(step);
                    ActiveStepChanged?.Invoke(null, new EventArgs());
                }
                MySpeed.HeaderText = GuiHelper.GetString("MaxSpeedEditor");
                MySpeed.SetIsMaxSpeed(true);
                MyElevation.Visibility = Visibility.Hidden;
                bHeartRateStep.BorderBrush = StepParameterModel.ActiveBorderBrush;
                bPerturbationStep.BorderBrush = BrushInactive;
                bStandardStep.BorderBrush = BrushInactive;
                MyHR.Visibility = Visibility.Visible;
                if (OptionsManagement.IsBicycleErgometer)
                {
                    MySpeed.Visibility = Visibility.Hidden;
                    MyPower.Visibility = Visibility.Hidden;
                }
                MyAcceleration.Visibility = Visibility.Hidden;
            }
            else if (GuiHelper.IsPointInControl(p, MyNumPad))
                MyNumPad.Release(p);
            else if (GuiHelper.IsPointInControl(p, bStartProfile))
            {
                // In perturbation mode the start button opens the list of stored perturbation
                // profiles. Its buttons load a profile for editing or set its shortcut, and no
                // profile is started.
                if (PerturbationMode)
                {
                    MCU_VI.GUI.Controls.PerturbationView.UpdateProfileList(WrapButtons, LoadPerturbationProfilePreviewMouseUp, true, SetPerturbationProfileShortCutPreviewMouseUp, false, false);
                    Popups.Visibility = SelectPerturbation.Visibility = Visibility.Visible;
                }
                else
                {
                    StartProfile?.Invoke(this, new EventArgs());
                }
            }
            else if (GuiHelper.IsPointInControl(p, bCancel) && bCancel.IsVisible)
            {
                Cancel?.Invoke(this, new EventArgs());
            }
            else if (GuiHelper.IsPointInControl(p, MyInterval))
                MyInterval.Release(p);
            else if (GuiHelper.IsPointInControl(p, MySpeed))
                MySpeed.Release(p);
            else if (GuiHelper.IsPointInControl(p, MyPower))
                MyPower.Release(p);
            else if (GuiHelper.IsPointInControl(p, AddStep))
                InsertCopiedSteps();
            else if (GuiHelper.IsPointInControl(p, Multiselect))
                SwitchIsInSeletMode();
            else if (GuiHelper.IsPointInControl(p, CopySteps) && CopySteps.IsEnabled)
                CopyCurrentSteps();
            else if (GuiHelper.IsPointInControl(p, RemoveStep))
            {
                // The last remaining step can never be removed.
                if (StackSteps.Children.Count == 1)
                    return;
                int newActiveIndex = -1;
                // Removes every selected step. After a removal, i is stepped back so the element
                // that slid into that position is checked too. Because of the Count > 1 test one
                // step always survives: with 3 steps all selected, two are removed and the third
                // is skipped.
                if (IsInSelectMode)
                {
                    for (int i = 0; i < StackSteps.Children.Count; i++)
                    {
                        EditorProfileStep Step = (EditorProfileStep)StackSteps.Children[i];
                        if (Step.IsSelected && StackSteps.Children.Count > 1)
                        {
                            i--;
                            int CurrentStepIndex = StackSteps.Children.IndexOf(Step);
                            if (ActiveStep == Step)
                                newActiveIndex = CurrentStepIndex;
                            // Before a step is removed, its follower is pointed at the step before
                            // it, or at null when the removed step was first.
                            if (StackSteps.Children.Count > (CurrentStepIndex + 1))
                            {
                                EditorProfileStep nextStep = ((EditorProfileStep)StackSteps.Children[CurrentStepIndex + 1]);
                                if (CurrentStepIndex > 0)
                                    nextStep.SetLastStep((((EditorProfileStep)StackSteps.Children[CurrentStepIndex - 1])).MyStep);
                                else
                                    nextStep.SetLastStep(null);
                            }
                            StackSteps.Children.Remove(Step);
                            CurrentProfile.ProfileSteps.Remove(Step.MyStep);
                        }
                    }
                    // If the active step was removed, the step now at its old index becomes
                    // active, or the last step if that index is past the end. If the active step
                    // was kept, it stays active.
                    if (newActiveIndex != -1)
                    {
                        if (newActiveIndex < StackSteps.Children.Count)
                        {
                            ActiveStep = (EditorProfileStep)StackSteps.Children[newActiveIndex];
                            ActiveStep.SetActive(true);
                        }
                        else
                        {
                            ActiveStep = (EditorProfileStep)StackSteps.Children[StackSteps.Children.Count - 1];
                            ActiveStep.SetActive(true);
                        }
                    }
                    // Step numbers are reassigned from 1 because removals leave gaps.
                    int newCount = 1;
                    foreach (var Child in StackSteps.Children)
                        ((EditorProfileStep)Child).SetStepNo(newCount++);
                    SetTotalIntervalValue();
                }
                else if (ActiveStep != null)
                {
                    // Example with steps A, B, C. Removing B (index 1) points C at A, and C
                    // becomes active. Removing C (index 2) leaves no follower; index 2 is past the
                    // end, so B becomes active.
                    int CurrentStepIndex = StackSteps.Children.IndexOf(ActiveStep);
                    if (StackSteps.Children.Count > (CurrentStepIndex + 1))
                    {
                        EditorProfileStep nextStep = ((EditorProfileStep)StackSteps.Children[CurrentStepIndex + 1]);
                        if (CurrentStepIndex > 0)
                            nextStep.SetLastStep((((EditorProfileStep)StackSteps.Children[CurrentStepIndex - 1])).MyStep);
                        else
                            nextStep.SetLastStep(null);
                    }
                    StackSteps.Children.Remove(ActiveStep);
                    CurrentProfile.ProfileSteps.Remove(ActiveStep.MyStep);
                    if (CurrentStepIndex < StackSteps.Children.Count)
                    {
                        ActiveStep = (EditorProfileStep)StackSteps.Children[CurrentStepIndex];
                        ActiveStep.SetActive(true);
                    }
                    else
                    {
                        ActiveStep = (EditorProfileStep)StackSteps.Children[StackSteps.Children.Count - 1];
                        ActiveStep.SetActive(true);
                    }
                    int newCount = 1;
                    foreach (var Child in StackSteps.Children)
                        ((EditorProfileStep)Child).SetStepNo(newCount++);
                    SetTotalIntervalValue();
                }
            }
        }

        /// <summary>
        /// Opens a save dialog for XML files. The suggested name joins a yyyyMMdd date, the serial
        /// number option and the lowercased localized word for "profile" with underscores. A
        /// cancelled dialog returns null and nothing is saved; otherwise the bare name and the full
        /// path go to DoSaveProfile.
        /// </summary>
        private void SelectFileNameAndSave()
        {
            string file = GuiHelper.SelectSaveFile("xml files (*.xml)|*.xml", DateTime.Now.ToString("yyyyMMdd") + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_" + GuiHelper.GetString("Profile").ToLower());
            if (file != null)
            {
                FileInfo f = new FileInfo(file);
                DoSaveProfile(f.Name, file, false);
            }
        }

        /// <summary>
        /// Resets the name-entry popup and then chooses a save path. In perturbation mode it asks
        /// for a name and slot, suggesting DefaultName or "Perturbation", and ChangeIDifApply is
        /// false so the ID is kept. In standard mode an exception is only logged.
        /// </summary>
        private void ShowSaveFile(bool overwrite=false)
        {
            EnterProfileName.Reset();
            if (PerturbationMode)
                EnterProfileName.SetPerturbationSaveMode();
            EnterProfileName.FileNameOnly = false;
            EnterProfileName.AllowInternUserProfile = true;
            if (PerturbationMode)
            {
                EnterProfileName.SetValuesPerturbation(GuiHelper.GetString("PleaseInsertProfileName"), CurrentProfile.DefaultName != "" ? CurrentProfile.DefaultName : "Perturbation",
                    "", CurrentProfile.PerturbationIndex);
                EnterProfileName.ChangeIDifApply = false;
                Popups.Visibility = EnterProfileName.Visibility = Visibility.Visible;
            }
            else
            {
                try
                {
                    // An overwrite with a known file location saves straight to that path without
                    // asking. An overwrite of a para-control profile with an ID sends the profile
                    // to the main terminal, and the call's result is not checked.
                    if (overwrite && CurrentProfile.FileLocation != null && CurrentProfile.FileLocation != "")
                    {
                        DoSaveProfile(CurrentProfile.FileLocation, "", overwrite);
                    }
                    else if (overwrite && CurrentProfile.ID > 0 && OptionsManagement.GetInstance.IsParaControl())
                    {
                        MSRRemote.Instance.AddUserProfileToMainTerminal(CurrentProfile.GetProfileAsString());
                    }
                    else if (OptionsManagement.GetInstance.IsParaControl(true))
                    {
                        SelectFileNameAndSave();
                    }
                    else
                    {
                        // When saving as new, ChangeIDifApply resets the ID on apply. The
                        // suggested name joins date and time, the device kind, the model name and
                        // serial number options, and the profile mode word. The mode word is
                        // Distance, Time or Mixed depending on the profile.
                        EnterProfileName.ChangeIDifApply = !overwrite;
                        EnterProfileName.SetValues(GuiHelper.GetString("PleaseInsertFileName"),
                            DateTime.Now.ToString("yyyyMMdd_HH-mm") + "_quasano_" + (OptionsManagement.IsTreadmill ? "treadmill_" : OptionsManagement.IsBicycleErgometer ? "bicycle_" : "ladder_") + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_" + GuiHelper.GetString("ProfileMode") + "_" + (CurrentProfile.IsDistanceProfile ? GuiHelper.GetString("Distance") : CurrentProfile.IsTimeProfile ? GuiHelper.GetString("Time") : GuiHelper.GetString("Mixed")), ".xml");
                        Popups.Visibility = EnterProfileName.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "error saving profile: overwrite: " + overwrite.ToString() + ", message: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Inserts steps directly after the active step. With copied steps, each copy goes to the
        /// same index, currentStepIndex + 1. The reversed ToCopy therefore ends in the original
        /// order, and the first copied step ends up active. Without copied steps the active step is
        /// duplicated and the duplicate becomes active. Numbers and total time are recomputed
        /// afterwards.
        /// </summary>
        private void InsertCopiedSteps()
        {
            int currentStepIndex = StackSteps.Children.IndexOf(ActiveStep);
            if (ToCopy.Count > 0)
            {
                EditorProfileStep LastAdded = null;
                for (int i = 0; i < ToCopy.Count; i++)
                {

                    // Each insert gets a fresh copy, so the same ToCopy can be pasted again.
                    BasicProfileStep newStep = ToCopy[i].Copy();
                    CurrentProfile.ProfileSteps.Insert(currentStepIndex + 1, newStep);
                    LastAdded = new EditorProfileStep();
                    LastAdded.SelectStep += (object st, EventArgs e) => { if (IsInSelectMode) { ((EditorProfileStep)st).IsSelected = !((EditorProfileStep)st).IsSelected; } };
                    LastAdded.Margin = new Thickness(0, 0, 0, 0);
                    LastAdded.HorizontalAlignment = HorizontalAlignment.Left;
                    LastAdded.VerticalAlignment = VerticalAlignment.Bottom;
                    LastAdded.Height = 225;
                    // Trace with active X followed by Y and ToCopy [C, B, A]. Inserting C points Y
                    // at C. Inserting B points C at B. Inserting A points B at A. The result is X,
                    // A, B, C, Y, and every step has its right predecessor.
                    LastAdded.SetStep(ActiveStep.MyStep, newStep);

                    if (StackSteps.Children.Count > (currentStepIndex + 1))
                        ((EditorProfileStep)StackSteps.Children[currentStepIndex + 1]).SetLastStep(LastAdded.MyStep);

                    StackSteps.Children.Insert(currentStepIndex + 1, LastAdded);

                }
                // Pasting clears every selection.
                foreach (EditorProfileStep Child in StackSteps.Children)
                {
                    Child.IsSelected = false;
                }
                if (LastAdded != null)
                {
                    LastAdded.SetActive(true);
                    ActiveStep = LastAdded;
                    LastAdded.BringIntoView();
                }
            }
            else
            {
                BasicProfileStep newStep = ActiveStep.MyStep.Copy();
                CurrentProfile.ProfileSteps.Insert(currentStepIndex + 1, newStep);
                EditorProfileStep NewStep = new EditorProfileStep();
                NewStep.SelectStep += (object st, EventArgs e) => { if (IsInSelectMode) { NewStep.IsSelected = !NewStep.IsSelected; } };
                NewStep.Margin = new Thickness(0, 0, 0, 0);
                NewStep.HorizontalAlignment = HorizontalAlignment.Left;
                NewStep.VerticalAlignment = VerticalAlignment.Bottom;
                NewStep.Height = 225;
                NewStep.SetStep(ActiveStep.MyStep, newStep);
                if (StackSteps.Children.Count > (currentStepIndex + 1))
                    ((EditorProfileStep)StackSteps.Children[currentStepIndex + 1]).SetLastStep(NewStep.MyStep);
                StackSteps.Children.Insert(currentStepIndex + 1, NewStep);
                NewStep.SetActive(true);
                ActiveStep = NewStep;
                NewStep.BringIntoView();
            }

            // Step numbers are reassigned from 1 because inserts shift every following step.
            int newCount = 1;
            foreach (var Child in StackSteps.Children)
                ((EditorProfileStep)Child).SetStepNo(newCount++);

            SetTotalIntervalValue();
        }

        /// <summary>
        /// Fills ToCopy from the selected steps in display order and clears their selection, then
        /// reverses the list for InsertCopiedSteps. The list holds the profile's own step objects,
        /// so edits made to a source step before pasting are included.
        /// </summary>
        private void CopyCurrentSteps()
        {
            ToCopy.Clear();
            if (IsInSelectMode)
            {
                foreach (EditorProfileStep Child in StackSteps.Children)
                {
                    if (Child.IsSelected)
                    {
                        ToCopy.Add(Child.MyStep);
                        Child.IsSelected = false;
                    }
                }
                ToCopy.Reverse();
            }

            else if (ActiveStep != null)
                ToCopy.Add(ActiveStep.MyStep);
        }

        private void SwitchIsInSeletMode()
        {
            SetIsInSeletMode(!IsInSelectMode);
        }

        /// <summary>
        /// Leaving select mode empties ToCopy. Both leaving and entering switch the add and remove
        /// labels between singular and plural keys and recolor the multiselect button.
        /// </summary>
        private void SetIsInSeletMode(bool set)
        {
            if (!set)
                ToCopy.Clear();
            IsInSelectMode = set;
            AddStepText.Text = GuiHelper.GetString(IsInSelectMode ? "AddStep_s" : "AddStep");
            RemoveStepText.Text = GuiHelper.GetString(IsInSelectMode ? "RemoveStep_s" : "RemoveStep");
            Multiselect.Background = IsInSelectMode ? EditorProfileStep.SelectedBrush : BrushBackgroundButton;
        }

        /// <summary>
        /// The setter enables the copy button only in select mode and clears every step's selection
        /// when select mode is turned off.
        /// </summary>
        public bool IsInSelectMode
        {
            get { return MyIsInSelectMode; }
            set
            {
                MyIsInSelectMode = value;
                CopySteps.IsEnabled = value;
                if (!value)
                    foreach (EditorProfileStep Child in StackSteps.Children)
                        Child.IsSelected = false;
            }
        }

        /// <summary>
        /// The button's Tag holds the slot index as an int. Editing continues on the object
        /// returned by Copy(false), not on the stored profile itself.
        /// </summary>
        private void LoadPerturbationProfilePreviewMouseUp(object sender, RoutedEventArgs e)
        {
            BasicProfile p = Perturbation.Instance.GetProfile((byte)(int)((Button)sender).Tag).Copy(false);
            SetNewProfileToEdit(p);
            Popups.Visibility = SelectPerturbation.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Makes the slot from the button's Tag the shortcut target, then opens the shortcut popup
        /// so the next key press is assigned there.
        /// </summary>
        private void SetPerturbationProfileShortCutPreviewMouseUp(object sender, RoutedEventArgs e)
        {
            IndexToSetShortCut = (byte)(int)((Button)sender).Tag;
            Popups.Visibility = SelectShortCut.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Remembers the original so that an overwrite save can remove it from ProfileManagement.
        /// </summary>
        public void SetNewProfile(BasicProfile newProfile, BasicProfile original)
        {
            MyOriginalProfile = original;
            SetNewProfileToEdit(newProfile);
        }

        /// <summary>
        /// Returns the editor to a new standard profile. PerturbationMode is switched off first,
        /// then a fresh profile with one default step is built and displayed. The step is a
        /// power-50 standard step on ergometers and an RM standard step at speed 0.5 otherwise. The
        /// mode toggle stays hidden on ergometers or while the perturbation-locked option is set.
        /// </summary>
        public void Reset()
        {
            MyOriginalProfile = null;
            Popups.Visibility = SelectPerturbation.Visibility = Visibility.Hidden;
            ShortCutAlreadyTaken.Visibility = OverwriteQuestion.Visibility = Visibility.Hidden;
            PerturbationMode = false;
            CurrentProfile = new BasicProfile(new Dictionary<string, string>(), new Dictionary<string, string>(), new System.Collections.ObjectModel.ObservableCollection<BasicProfileStep>(),
                "", DateTime.Now.ToString("yyyy-MM-dd mm:hh:ss"), BasicProfile.SpecialProfile.None, -1, null, true, false);
            if (OptionsManagement.IsBicycleErgometer)
            {
                CurrentProfile.ProfileSteps.Add(new BEProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 300), BasicProfileStep.PhaseEnum.Main, new PowerValue(50)));
            }
            else
            {
                CurrentProfile.ProfileSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 300), BasicProfileStep.PhaseEnum.Main, false,
                        new SpeedValue(0.5, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), new ElevationValue(), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level)));
                MyPower.Visibility = Visibility.Hidden;
            }

            SetNewProfileToEdit(CurrentProfile);
            MoreOptions.Visibility = OptionsManagement.IsBicycleErgometer || OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Closes the topmost open popup, checked from the shortcut warning down to name entry, and
        /// returns true when one was closed. False means no popup was open, so the caller should
        /// handle the back action itself.
        /// </summary>
        public bool DoGUIBack()
        {
            if (ShortCutAlreadyTaken.Visibility == Visibility.Visible)
            {
                ShortCutAlreadyTaken.Visibility = Visibility.Hidden;
                return true;
            }
            else if (SelectShortCut.Visibility == Visibility.Visible)
            {
                Popups.Visibility = SelectShortCut.Visibility = Visibility.Hidden;
                return true;
            }
            else if(SelectPerturbation.Visibility == Visibility.Visible)
            {
                Popups.Visibility = SelectPerturbation.Visibility = Visibility.Hidden;
                return true;
            }
            else if (EnterProfileName.IsVisible)
            {
                Popups.Visibility = EnterProfileName.Visibility = Visibility.Hidden;
                return true;
            }
            return false;
        }

        #endregion
    }
}
