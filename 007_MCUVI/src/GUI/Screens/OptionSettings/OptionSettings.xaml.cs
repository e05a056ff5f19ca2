using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Popups;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MCU_VI.GUI.Screens.OptionSettings
{
    /// <summary>
    /// Interaction logic for OptionSettings.xaml
    /// </summary>
    public sealed partial class OptionSettings : UserControl, IGuiDialog, System.ComponentModel.INotifyPropertyChanged
    {
        #region properties
        public bool PasswordSetOwner;
        public bool PasswordSetManufacturer
        {
            get { return MyPasswordSetManufacturer; }
            set { MyPasswordSetManufacturer = value; }
        }
        private bool MyPasswordSetManufacturer;
        #endregion

        #region private members
        private bool LockRunningDirectionChange;

        private bool MyIsManufacturer;

        private Option.Category CurrentCategory = Option.Category.Drive;
        private OptionsManagement.PasswortMode MyPWMode = OptionsManagement.PasswortMode.Owner;

        private int CountHiddenButtonPressed;
        private DateTime PressTime = DateTime.MaxValue;
        private DateTime PressTimeLicense = DateTime.MaxValue;
        private DateTime LastHiddenButtonPressed = DateTime.MinValue;
        private List<Option> OptionsToShow = new List<Option>();

        private bool MyCreateLicenseModeEnabled = false;
        private string MyCurrentSearchString = "";

        private bool MyRestartNecessary = false;
        private bool MyOptionsChanged = false;
        private bool OptionToEditIsDirectionForward = false;
        private bool OptionToEditIsDirectionReverse = false;
        #endregion

        private Option CurrentEditedOption = null;

        #region events
        public event EventHandler StartBurnInTest;

        public event EventHandler Done;
        public event EventHandler ShowShutdown;
        #endregion

        #region construction
        public OptionSettings()
        {
            this.InitializeComponent();
            MyCategory.Init();
            MyCategory.SetMarginText(65);
            this.MyLicense.ImportDone += MyLicense_ImportDone;
            this.EnterPassword.CurrentValueString = "";
            this.EnterPassword.SetShowBlur(false);
            this.MyOptionDateTime.AbortInput += MyOptionDateTime_AbortInput;
            this.MyOptionDateTime.Apply += MyOptionDateTime_Apply;
            this.NewDoubleValue.AbortInput += NewDoubleValue_AbortInput;
            this.NewDoubleValue.Apply += NewDoubleValue_Apply;
            this.OptionsInfoText.Done += OptionsInfoText_Done;
            this.MyOptionsChoice.Apply += MyOptionsChoice_Apply;
            this.MyOptionsChoice.AbortChange += MyOptionsChoice_AbortChange;
            this.MyOptionsStrings.AbortInput += MyOptionsStrings_AbortInput;
            this.MyOptionsStrings.Apply += MyOptionsStrings_Apply;
            this.EnterPassword.Apply += EnterPassword_Apply;
            this.EnterPassword.AbortInput += EnterPassword_AbortInput;
            this.MyFileNameExportOrPrint.Apply += MyFileNameExport_Apply;
            this.MyFileNameExportOrPrint.AbortInput += MyFileNameExport_AbortInput;
            this.MyFileNameExportOrPrint.Reset();
            this.MyFileNameExportOrPrint.SetValues(GuiHelper.GetString("PleaseInsertFileName"), "", ".pdf");
            this.MyLoadOptions.Done += MyLoadOptions_Done;
            this.MyLoadOptions.AbortLoad += MyLoadOptions_AbortLoad;
            this.MySelectOptionsToLoad.DoLoad += MySelectOptionsToLoad_DoLoad;
            this.MySelectOptionsToLoad.AbortLoad += MySelectOptionsToLoad_AbortLoad;
            this.MySelectOptionsToLoad.ShowManufacturerPassword += MySelectOptionsToLoad_ShowManufacturerPassword;
            this.MySelectOptionsToLoad.ShowOwnerPassword += MySelectOptionsToLoad_ShowOwnerPassword;
            this.MyCategory.SelectionDone += MyCategory_SelectionDone;
            LockRunningDirectionChange = true;
            SetMode();

            HandleLanguageChanged(this, new EventArgs());
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            GuiState.TheInstance.GuiStateChanged += TheInstance_GuiStateChanged;
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));
        }

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            e.OldInstance.ConnectionChanged -= GetInstance_ConnectionChanged;
            e.NewInstance.ConnectionChanged += GetInstance_ConnectionChanged;
            GetInstance_ConnectionChanged(this, new ConnectionChangedEventArgs(MSRInterface.GetInstance.IsOnline));
        }
        #region send by external
        private void TheInstance_GuiStateChanged(object sender, GuiStateChangedEventArgs e)
        {
            if (MyOptionsChanged && e.OldState == State.Options  && e.NewState!=State.Options)
            {
                MyOptionsChanged = false;
                OptionsManagement.GetInstance.Save();
            }
        }
        #endregion

        private void GetInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.GetInstance_ConnectionChanged(sender, e);
                }), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            Visibility V = MSRInterface.GetInstance.IsOnline ? Visibility.Collapsed : Visibility.Visible;
            NotOnlineSetManu.Visibility = V;
            NotOnlineResetToManu.Visibility = V;
            NotOnlineImport.Visibility = V;
            NotOnlineBurnIn.Visibility = V;
        }

        private void MyOptionDateTime_Apply(object sender, EventArgs e)
        {
            this.MyOptionsChanged = true;
            ((OptionMSR)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SystemTime_300, typeof(OptionMSR))).SetValue(this.MyOptionDateTime.CurrentSetTime, true);
            this.MyOptionDateTime.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyOptionDateTime_AbortInput(object sender, EventArgs e)
        {
            this.MyOptionDateTime.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            CurrentEditedOption = null;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyLicense_ImportDone(object sender, EventArgs e)
        {
            MyLicense.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
        }

        private void MyCategory_SelectionDone(object sender, EventArgs e)
        {
            CurrentCategory = MyCategory.SelectedCategory;
            ActView(false);
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.HandleLanguageChanged(sender, e);
                }), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            if (MyOptions.Children.Count == 0)
            {
                for (int n = 0; n < Enum.GetNames(typeof(OptionsManagement.AvailableOptions)).Length; n++)
                {

                    OptionsLine BLine = new OptionsLine();
                    BLine.Margin = new Thickness(0, 5, 0, 0);
                    BLine.ChangeValueRequested += Line_ChangeValueRequested;
                    BLine.ShowInfoRequested += Line_ShowInfoRequested;
                    BLine.ShowMissingLicense += Line_ShowMissingLicense;
                    BLine.Visibility = Visibility.Collapsed;
                    MyOptions.Children.Add(BLine);
                }
            }

            tOK.Text = GuiHelper.GetString("OK");

            Category.Text = GuiHelper.GetString("Category");
            tSetToManufacturer.Text = GuiHelper.GetString("SetToManufacturer");
            tResetToManufacturer.Text = GuiHelper.GetString("ResetToManufacturer");
            tImport.Text = GuiHelper.GetString("Import");
            NotOnlineImportText.Text = NotOnlineResetToManuText.Text = NotOnlineBurninText.Text = NotOnlineSetManuText.Text = GuiHelper.GetString("NotOnline");
            tExport.Text = GuiHelper.GetString("Export");
            tBurnInTestText.Text = GuiHelper.GetString("BurnInTest");
            tLicenseKey.Text = GuiHelper.GetString("License");
            if (GuiState.TheInstance.CurrentState == State.Options)
            {
                MyCategory.Reset();
            }
        }

        private void Line_ShowMissingLicense(object sender, EventArgs e)
        {
            string DefaultValueText = "-";
            if (OptionsManagement.GetInstance.FactoryOptions.ContainsKey(((OptionsLine)sender).MyOption.OptionNumber))
            {
                DefaultValueText = OptionsManagement.GetInstance.FactoryOptions[((OptionsLine)sender).MyOption.OptionNumber].ValueToString();
            }
            OptionsInfoText.SetText(((OptionsLine)sender).MyOption.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? ((int)(((OptionsLine)sender).MyOption.OptionNumber)).ToString("000") + ": " + ((OptionsLine)sender).MyOption.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : ((int)(((OptionsLine)sender).MyOption.OptionNumber)).ToString("000") + ": " + ((OptionsLine)sender).MyOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage) , GuiHelper.GetString("MissingLicense"), ((OptionsLine)sender).MyOption.ValueToString(), DefaultValueText);
            this.Popups.Visibility = OptionsInfoText.Visibility = Visibility.Visible;
            CheckAndHidePopups();
        }

        #endregion

        #region password
        private OptionsManagement.PasswortMode PWMode
        {
            get { return MyPWMode; }
            set { MyPWMode = value; }
        }

        private void MySelectOptionsToLoad_ShowOwnerPassword(object sender, EventArgs e)
        {
            this.PWMode = OptionsManagement.PasswortMode.Owner;
            this.EnterPassword.CurrentValueString = "";
            this.EnterPassword.SetPasswordMode(this.PWMode, "", false);
            this.EnterPassword.Visibility = Visibility.Visible;
            CheckAndHidePopups();
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
        }

        private void MySelectOptionsToLoad_ShowManufacturerPassword(object sender, EventArgs e)
        {
            this.PWMode = OptionsManagement.PasswortMode.Manufacturer;
            this.EnterPassword.CurrentValueString = "";
            this.EnterPassword.SetPasswordMode(this.PWMode, "", false);
            this.EnterPassword.Visibility = Visibility.Visible;
            CheckAndHidePopups();
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
        }
        #endregion

        #region load
        private void MySelectOptionsToLoad_AbortLoad(object sender, EventArgs e)
        {
            this.MySelectOptionsToLoad.Visibility = Visibility.Collapsed;
            this.CheckAndHidePopups();
            this.MyOptions.IsHitTestVisible = true;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
            this.MyLoadOptions_AbortLoad(sender, e);
        }

        private async void MySelectOptionsToLoad_DoLoad(object sender, EventArgs e)
        {
            this.MyOptions.IsHitTestVisible = true;
            MySelectOptionsToLoad.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            await LoadOptions();
        }

        private void MyLoadOptions_AbortLoad(object sender, EventArgs e)
        {
            this.MyOptions.IsHitTestVisible = true;
            MyLoadOptions.Visibility = MySelectOptionsToLoad.Visibility = Visibility.Collapsed;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
            CheckAndHidePopups();
        }

        private void MyLoadOptions_Done(object sender, EventArgs e)
        {
            ShowSelectOptionsToLoad();
        }

        private void ShowSelectOptionsToLoad()
        {
            this.Popups.Visibility = Visibility.Visible;
            this.MyLoadOptions.Visibility = Visibility.Collapsed;
            this.MySelectOptionsToLoad.Visibility = Visibility.Visible;
            MySelectOptionsToLoad.Reset();
            MySelectOptionsToLoad.SetAccess(this.PasswordSetOwner, this.PasswordSetManufacturer, true);
            this.MyOptions.IsHitTestVisible = false;
            CheckAndHidePopups();
        }

        private async Task LoadOptions()
        {
            bool Restart;
            string Result = "";
            FileInfo Load = this.MyLoadOptions.SelectedFile;
            if (this.MyLoadOptions.SelectedFile != null)
            {
                Restart = false;
                Result = await Task.Run(() => OptionsManagement.GetInstance.ImportOptions(Load, this.PasswordSetOwner, this.PasswordSetManufacturer, false, true, true, false, out Restart));
                if (Restart)
                {
                    MyRestartNecessary = true;
                }
            }

            Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.LongTerm, "Options imported: " + Result);
            Result = GuiHelper.GetString(Result.Split(new string[] { " " }, StringSplitOptions.None).First()) + Result.Substring(Result.IndexOf(" "));
            ExportResultText.Text = Result;
            this.Popups.Visibility = this.GridExportResult.Visibility = Visibility.Visible;
            CheckAndHidePopups();
            ActView(false);
        }
        #endregion

        #region export and print
        private void MyFileNameExport_AbortInput(object sender, EventArgs e)
        {
            MyFileNameExportOrPrint.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private async void MyFileNameExport_Apply(object sender, EventArgs e)
        {
            try
            {
                if (MyCreateLicenseModeEnabled)
                {
                    SaveLicenseToDisc(this.MyFileNameExportOrPrint.CurrentValueString);
                }
                else
                {
                    string FileName = this.MyFileNameExportOrPrint.CurrentValueString;
                    string FileNameTMP = this.MyFileNameExportOrPrint.CurrentValueString;
                    int pos = FileName.LastIndexOf(".");
                    if (pos > 0)
                    {
                        FileName = FileNameTMP = FileName.Substring(0, pos);
                    }

                    if (!FileNameTMP.EndsWith(".pdf"))
                    {
                        FileNameTMP += ".pdf";
                    }

                    if (!FileName.EndsWith(".opt"))
                    {
                        FileName += ".opt";
                    }

                    ExportResultText.Text = GuiHelper.GetString("NoUSBFolderFound");
                    DirectoryInfo USB = CommonFunctions.SelectedUSBStick;
                    if (USB != null)
                    {
                        FileInfo ResultfilePDF = new FileInfo(Path.Combine(USB.FullName, FileNameTMP));
                        FileInfo ResultfileOPT = new FileInfo(Path.Combine(USB.FullName, FileName));
                        await ExportAndPrint(ResultfilePDF, ResultfileOPT, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.ShortTermError, "Error export and print options: " + ex.StackTrace);
                ExportResultText.Text = GuiHelper.GetString("ErrorOccured");
            }

            this.MyFileNameExportOrPrint.Visibility = Visibility.Collapsed;
            this.Popups.Visibility = this.GridExportResult.Visibility = Visibility.Visible;

        }

        private void SaveLicenseToDisc(string filePath)
        {
            List<Option> Options = new List<Option>();
            foreach (var BChild in this.MyOptions.Children)
            {
                OptionsLine Line = BChild as OptionsLine;
                if (Line.IncludeInLicense)
                {
                    Options.Add(Line.MyOption);
                }
            }

            string Info = License.CreateLicense(filePath, Options);
            SetCreateLicenseMode(false);
            if (Info == "" || Info == null)
            {
                this.ExportResultText.Text = GuiHelper.GetString("Error");
                return;
            }

            string FileName = "";

            if (OptionsManagement.GetInstance.IsParaControl(true))
            {
                string Res2 = GuiHelper.SelectSaveFile("lic files (*.lic)|*.lic", DateTime.Now.ToString("yyyyMMdd") + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_" + GuiHelper.GetString("Options").ToLower());
                if (Res2 != null)
                {
                    FileName = Res2;
                }
                else
                {
                    MyFileNameExportOrPrint.Visibility = Visibility.Collapsed;
                    this.CheckAndHidePopups();
                    return;
                }
            }
            else
            {
                FileName = DateTime.Now.ToString("yyyyMMdd") + "_" + MyFileNameExportOrPrint.CurrentValueString + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value + "_" + GuiHelper.GetString("Lizenzschlüssel") + ".lic";
            }
            File.WriteAllText(Path.Combine(CommonFunctions.SelectedUSBStick.FullName, FileName), Info);
            this.ExportResultText.Text = FileName;
        }

        private async Task<bool> ExportAndPrint(FileInfo resultfilePDF, FileInfo resultfileOPT, bool usbPath)
        {
            try
            {
                if (!await Print.PrintOptions(((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value, resultfilePDF.FullName, usbPath))
                {
                    ExportResultText.Text = GuiHelper.GetString("ErrorOccured");
                    return false;
                }

                Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.LongTerm, "Print Options done");
                if (!OptionsManagement.GetInstance.ExportOptions(resultfileOPT))
                {
                    ExportResultText.Text = GuiHelper.GetString("ErrorOccured");
                    return false;
                }

                Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.LongTerm, "Export Options done");
            }
            catch (Exception ex)
            {
                Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.ShortTermError, "Error export and print options: " + ex.StackTrace);
                ExportResultText.Text = GuiHelper.GetString("ErrorOccured");
                return false;
            }

            ExportResultText.Text = GuiHelper.GetString("ExportSuccess") + Environment.NewLine + "(" + resultfilePDF.Name + ")";
            return true;
        }
        #endregion


        #region enter password
        private void EnterPassword_AbortInput(object sender, EventArgs e)
        {
            this.PWMode = OptionsManagement.PasswortMode.Owner;
            this.EnterPassword.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void EnterPassword_Apply(object sender, EventArgs e)
        {
            if (((this.EnterPassword.CurrentValueString == OptionsManagement.OwnerPin || PersonalisationSettings.CheckPersonalPassword(PersonalisationSettings.CustomPWEnum.Owner, EnterPassword.CurrentValueString)) && !IsManufacturer)
                || (EnterPassword.CurrentValueString == OptionsManagement.ManufacturerPin && IsManufacturer))
            {
                if (this.PWMode == OptionsManagement.PasswortMode.ResetManufacturer)
                {
                    this.PWMode = OptionsManagement.PasswortMode.Owner;
                    if (MSRInterface.GetInstance is MSRRemote)
                    {
                        MSRRemote.Instance.ResettoManufacturer();
                    }
                    else
                    {
                        OptionsManagement.GetInstance.ResetToManufacturer();
                        MyRestartNecessary = true;
                        HandleLanguageChanged(this, new EventArgs());
                    }

                    this.EnterPassword.Visibility = Visibility.Collapsed;
                    CheckAndHidePopups();
                    MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                    return;
                }
            }

            if (this.PWMode == OptionsManagement.PasswortMode.SetManufacturer)
            {
                this.PWMode = OptionsManagement.PasswortMode.Owner;
                if (MSRInterface.GetInstance is MSRRemote)
                {
                    Task.Run(async () =>
                    {
                        if (MyOptionsChanged)
                        {
                            MyOptionsChanged = false;
                            OptionsManagement.GetInstance.Save();
                            await Task.Delay(1500);
                        }

                        MSRRemote.Instance.SettoManufacturer();
                        HandleLanguageChanged(this, new EventArgs());
                    });
                }
                else
                {
                    Task.Run(async () =>
                    {
                        await OptionsManagement.GetInstance.SetToManufacturer();
                        HandleLanguageChanged(this, new EventArgs());
                    });
                }

                this.EnterPassword.Visibility = Visibility.Collapsed;
                CheckAndHidePopups();
                MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                return;
            }

            if (this.PWMode == OptionsManagement.PasswortMode.BurnIn)
            {
                EnterPassword.Visibility = Visibility.Collapsed;
                CheckAndHidePopups();
                MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                if (StartBurnInTest != null)
                {
                    StartBurnInTest(this, new EventArgs());
                }
            }
            else if (this.PWMode == OptionsManagement.PasswortMode.Owner || this.PWMode == OptionsManagement.PasswortMode.Manufacturer)
            {
                PasswordSetOwner = true;
                if (this.PWMode == OptionsManagement.PasswortMode.Manufacturer)
                {
                    this.PasswordSetManufacturer = true;
                }

                this.EnterPassword.Visibility = Visibility.Collapsed;
                if (this.IsManufacturer)
                {
                    if (this.PasswordSetManufacturer)
                    {
                        foreach (OptionsLine Line in MyOptions.Children)
                        {
                            Line.PasswordIsSet();
                        }

                        if (CurrentEditedOption != null)
                        {
                            ShowEditOption();
                        }
                        else
                        {
                            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                        }

                        OptionToEditIsDirectionForward = OptionToEditIsDirectionReverse = false;
                    }

                    if (this.PasswordSetOwner)
                    {
                        foreach (OptionsLine Line in MyOptions.Children)
                        {
                            if (Line.MyOption != null && Line.MyOption.Hierarchy == Option.HierarchyEnum.Owner)
                            {
                                Line.PasswordIsSet();
                            }
                        }

                        if (CurrentEditedOption != null)
                        {
                            ShowEditOption();
                        }
                        else
                        {
                            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                        }

                        OptionToEditIsDirectionForward = OptionToEditIsDirectionReverse = false;
                    }
                }
                else
                {
                    if (this.PWMode == OptionsManagement.PasswortMode.Owner)
                    {
                        foreach (OptionsLine Line in MyOptions.Children)
                        {
                            Line.PasswordIsSet();
                        }

                        if (CurrentEditedOption != null)
                        {
                            ShowEditOption();
                        }
                        else
                        {
                            if (OptionToEditIsDirectionForward)
                            {
                                OptionsManagement.GetInstance.RunningDirectionIsForward = true;
                                MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                            }
                            else if (OptionToEditIsDirectionReverse)
                            {
                                OptionsManagement.GetInstance.RunningDirectionIsForward = false;
                                MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                            }
                            else
                            {
                                MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                            }
                        }
                        OptionToEditIsDirectionForward = OptionToEditIsDirectionReverse = false;
                    }
                }

                this.MySelectOptionsToLoad.SetAccess(this.PasswordSetOwner, this.PasswordSetManufacturer, true);
            }
        }

        private bool IsManufacturer
        {
            get { return MyIsManufacturer; }
            set
            {
                MyIsManufacturer = value;
                MyCategory.IsManufacturer = value;
            }
        }
        #endregion


        internal void SetMode()
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.SetMode();
                }), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            this.IsManufacturer = MyIsManufacturer;
        }


        #region editing an option


        private void MyOptionsStrings_Apply(object sender, EventArgs e)
        {
            this.MyOptionsChanged = true;
            if (CurrentEditedOption.Equals(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_153, typeof(OptionString))))
            {
                this.MyRestartNecessary = true;
            }
            if (CurrentEditedOption is OptionString)
            {
                if (CurrentEditedOption.OptionNumber == OptionsManagement.AvailableOptions.Basic_SerialNumber_103 && MyOptionsStrings.CurrentValueString.Length > 50)
                {
                    return;
                }
                ((OptionString)CurrentEditedOption).Value = MyOptionsStrings.CurrentValueString;
            }
            else if (CurrentEditedOption.OptionNumber == OptionsManagement.AvailableOptions.Basic_SystemTime_300)
            {
                DateTime P;
                if (!DateTime.TryParse(MyOptionsStrings.CurrentValueString, out P))
                {
                    return;
                }
                ((OptionMSR)CurrentEditedOption).SetValue(P, true);
            }
            MyOptionsStrings.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyOptionsStrings_AbortInput(object sender, EventArgs e)
        {
            MyOptionsStrings.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyOptionsChoice_AbortChange(object sender, EventArgs e)
        {
            this.MyOptionsChoice.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyOptionsChoice_Apply(object sender, EventArgs e)
        {
            this.MyOptionsChanged = true;
            if (CurrentEditedOption.Equals(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DeviceType_987, typeof(OptionSelection))) ||
               CurrentEditedOption.Equals(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_Operation_Mode_997, typeof(OptionSelection))))
            {
                this.MyRestartNecessary = true;
            }

            if (this.CurrentEditedOption is OptionBool)
            {
                OptionBool P = (OptionBool)this.CurrentEditedOption;
                P.Value = this.MyOptionsChoice.SelectedIndex == 0;
            }

            if (this.CurrentEditedOption is OptionSelection)
            {
                OptionSelection P = (OptionSelection)this.CurrentEditedOption;
                P.SelectedIndex = this.MyOptionsChoice.SelectedIndex;
            }
            this.MyOptionsChoice.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void OptionsInfoText_Done(object sender, EventArgs e)
        {
            OptionsInfoText.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void NewDoubleValue_Apply(object sender, EventArgs e)
        {
            this.MyOptionsChanged = true;
            if (this.CurrentEditedOption is OptionDouble)
            {
                OptionDouble P = (OptionDouble)this.CurrentEditedOption;
                if (CurrentEditedOption.OptionNumber == OptionsManagement.AvailableOptions.Basic_DefaultWeight_205)
                {
                    P.Value = WeightValue.GetValue(NewDoubleValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentWeightUnit, WeightValue.WeightUnitEnum.kg);
                }
                else
                {
                    P.Value = this.NewDoubleValue.CurrentValue.Value;
                }
            }
            else if (this.CurrentEditedOption is OptionSpeed)
            {
                OptionSpeed P = (OptionSpeed)this.CurrentEditedOption;
                P.Value = new SpeedValue(this.NewDoubleValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
            else if (this.CurrentEditedOption is OptionBool)
            {
                OptionBool P = (OptionBool)this.CurrentEditedOption;
                P.Value = this.MyOptionsChoice.SelectedIndex == 0;
            }
            else if (this.CurrentEditedOption is OptionMSR)
            {
                OptionMSR P = (OptionMSR)this.CurrentEditedOption;
                P.SetValue(NewDoubleValue.CurrentValue.Value, true);
            }
            else if (this.CurrentEditedOption is OptionString)
            {
                OptionString P = (OptionString)this.CurrentEditedOption;
                P.Value = this.MyOptionsStrings.CurrentValueString;
            }
            else if (this.CurrentEditedOption is OptionElevation)
            {
                OptionElevation P = (OptionElevation)this.CurrentEditedOption;
                P.Value = new ElevationValue(NewDoubleValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
            }
            else if (this.CurrentEditedOption is OptionInt)
            {
                OptionInt P = (OptionInt)this.CurrentEditedOption;
                P.Value = (int)NewDoubleValue.CurrentValue.Value;
            }
            else if (this.CurrentEditedOption is OptionTime)
            {
                OptionTime P = (OptionTime)this.CurrentEditedOption;
                P.Value = (int)NewDoubleValue.CurrentValue.Value;
            }
            else if (this.CurrentEditedOption is OptionAcceleration)
            {
                OptionAcceleration P = (OptionAcceleration)this.CurrentEditedOption;
                P.Value = new AccelerationValue(this.NewDoubleValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit);
            }

            this.NewDoubleValue.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void NewDoubleValue_AbortInput(object sender, EventArgs e)
        {
            NewDoubleValue.Visibility = Visibility.Collapsed;
            CheckAndHidePopups();
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }
        #endregion

        #region Externals
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            foreach (KeyboardKeyChangedEventArgs.KeyEvent E in er.ChangedKeys)
            {
                if (!E.IsDown)
                {
                    switch (E.Key)
                    {
                        case KeyboardKey.Stop:
                            if (this.Done != null)
                            {
                                this.Done(this, new EventArgs());
                            }
                            break;
                    }
                }
            }
        }
        #endregion

        #region Press/Release

        public void Press(Point p)
        {
            if (GuiHelper.IsPointInControl(p, Category))
            {
#if !DEBUG
                PressTime = DateTime.Now;
#endif
            }
            else
            {
                PressTime = DateTime.MaxValue;
            }

            if (LicenseKey.Visibility == Visibility.Visible)
            {
                PressTimeLicense = DateTime.Now;
            }
            else
            {
                PressTimeLicense = DateTime.MaxValue;
            }

            if (this.EnterPassword.Visibility == Visibility.Visible)
            {
                this.EnterPassword.Press(p);
            }
            else if (this.MySelectOptionsToLoad.Visibility == Visibility.Visible)
            {
                this.MySelectOptionsToLoad.Press(p);
            }
            else if (this.MyLoadOptions.Visibility == Visibility.Visible)
            {
                this.MyLoadOptions.Press(p);
            }
            else if (this.MyFileNameExportOrPrint.Visibility == Visibility.Visible)
            {
                if (GuiHelper.IsPointInControl(p, this.MyFileNameExportOrPrint))
                {
                    this.MyFileNameExportOrPrint.Press(p);
                }
            }
            else if (this.MyOptionsStrings.Visibility == Visibility.Visible)
            {
                this.MyOptionsStrings.Press(p);
            }
            else if (this.MyOptionDateTime.Visibility == Visibility.Visible)
            {
                this.MyOptionDateTime.Press(p);
            }
            else if (this.MyOptionsChoice.Visibility == Visibility.Visible)
            {
                this.MyOptionsChoice.Press(p);
            }
            else if (this.OptionsInfoText.Visibility == Visibility.Visible)
            {
            }
            else if (this.NewDoubleValue.Visibility == Visibility.Visible)
            {
            }
            else
            {
                if (GuiHelper.IsPointInControl(p, MyCategory) && SearchBox.Visibility != Visibility.Visible)
                {
                    this.MyCategory.Press(p);
                    lock (GuiHelper.HoverElementLock)
                    {
                        GuiHelper.HoverElement.Visibility = Visibility.Collapsed;
                    }
                }

                if (GuiHelper.IsPointInControl(p, this.MyOptionsContainer))
                {
                    lock (GuiHelper.HoverElementLock)
                    {
                        GuiHelper.HoverElement.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        public void CheckAndHidePopups()
        {
            foreach (UIElement E in Popups.Children)
            {
                if (E.IsVisible)
                {
                    if (!(E is Border) || ((Border)E).Name != "BlurBorder")
                    {
                        return;
                    }
                }
            }

            this.Popups.Visibility = Visibility.Collapsed;
        }

        public void SetCreateLicenseMode(bool enabled)
        {
            MyCreateLicenseModeEnabled = enabled;
            tLicenseKey.Text = GuiHelper.GetString(enabled ? "CreateLicense" : "License");
            foreach (var BChild in MyOptions.Children)
            {
                OptionsLine Line = BChild as OptionsLine;
                Line.EnableLicense(enabled);
            }
        }

        public event EventHandler BreakOut;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public async void Release(Point p)
        {
            if (MyCategory.IsExpanded && !GuiHelper.IsPointInControl(p, MyCategory))
            {
                MyCategory.Reduce();
                return;
            }
            else if (MyLicense.Visibility == Visibility.Visible)
            {
                MyLicense.Release(p);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.Category))
            {
                if ((DateTime.Now.Subtract(PressTime)).TotalSeconds > 5)
                {
                    NativeMethods.ExitWindowsEx(0, 0);
                }

                if ((DateTime.Now.Subtract(this.LastHiddenButtonPressed)).TotalSeconds < 1)
                {
                    ++this.CountHiddenButtonPressed;
                    this.LastHiddenButtonPressed = DateTime.Now;
                }
                else
                {
                    this.CountHiddenButtonPressed = 1;
                    this.LastHiddenButtonPressed = DateTime.Now;
                }
            }
            else
            {
                CountHiddenButtonPressed = 0;
                this.LastHiddenButtonPressed = DateTime.MinValue;
            }

            if (this.EnterPassword.Visibility == Visibility.Visible)
            {
                this.EnterPassword.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, DeleteSearch) && SearchBox.Visibility == Visibility.Visible)
            {
                SetSearchString("", true);
            }
            else if (this.MySelectOptionsToLoad.Visibility == Visibility.Visible)
            {
                this.MySelectOptionsToLoad.Release(p);
            }
            else if (this.MyLoadOptions.Visibility == Visibility.Visible)
            {
                this.MyLoadOptions.Release(p);
            }
            else if (this.GridExportResult.Visibility == Visibility.Visible)
            {
                if (GuiHelper.IsPointInControl(p, this.bExportResult))
                {
                    this.GridExportResult.Visibility = Visibility.Collapsed;
                    CheckAndHidePopups();
                    MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                }
            }
            else if (this.MyFileNameExportOrPrint.Visibility == Visibility.Visible)
            {
                if (GuiHelper.IsPointInControl(p, this.MyFileNameExportOrPrint))
                {
                    this.MyFileNameExportOrPrint.Release(p);
                }
            }
            else if (this.MyOptionsStrings.Visibility == Visibility.Visible)
            {
                this.MyOptionsStrings.Release(p);
            }
            else if (this.MyOptionDateTime.Visibility == Visibility.Visible)
            {
                this.MyOptionDateTime.Release(p);
            }
            else if (this.MyOptionsChoice.Visibility == Visibility.Visible)
            {
                this.MyOptionsChoice.Release(p);
            }
            else if (this.OptionsInfoText.Visibility == Visibility.Visible)
            {
                this.OptionsInfoText.Release(p);
            }
            else if (this.NewDoubleValue.Visibility == Visibility.Visible)
            {
                this.NewDoubleValue.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, MyCategory) && SearchBox.Visibility != Visibility.Visible)
            {
                this.MyCategory.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, MyOptionsContainer))
            {
                Point P = new Point(0, 0);
                Point P2 = MyOptionsContainer.TransformToVisual(Application.Current.MainWindow).Transform(P);
                P2.X = P2.X / GuiHelper.ScaleFactor;
                P2.Y = P2.Y / GuiHelper.ScaleFactor;
                int StartPos = (int)P2.Y + 67;
                for (int n = 0; n < MyOptions.Children.Count; n++)
                {
                    if (p.Y + (int)MyOptionsContainer.VerticalOffset < StartPos)
                    {
                        OptionsLine L = (OptionsLine)MyOptions.Children[n];
                        if (L.Visibility != Visibility.Visible)
                        {
                            break;
                        }
                        L.Release(p);
                        break;
                    }
                    StartPos += 72;
                }
            }
            else if (GuiHelper.IsPointInControl(p, Export))
            {
                if (OptionsManagement.GetInstance.IsPC6())
                {
                    string SaveFilePath = GuiHelper.SelectSaveFile("pdf files (*.pdf)|*.pdf", DateTime.Now.ToString("yyyyMMdd") + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_" + GuiHelper.GetString("Options").ToLower());
                    if (SaveFilePath != null)
                    {
                        if (!await ExportAndPrint(new FileInfo(SaveFilePath), new FileInfo(SaveFilePath.Replace(".pdf", ".opt")), false))
                        {
                            ExportResultText.Text = GuiHelper.GetString("ErrorOccured");
                        }
                        MyFileNameExportOrPrint.Visibility = Visibility.Collapsed;
                        this.Popups.Visibility = this.GridExportResult.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    this.MyFileNameExportOrPrint.Reset();
                    this.MyFileNameExportOrPrint.SetValues(GuiHelper.GetString("PleaseInsertFileName"), DateTime.Now.ToString("yyyyMMdd_HH-mm") + "_quasano_" + (OptionsManagement.IsTreadmill ? "treadmill_" : OptionsManagement.IsBicycleErgometer ? "bicycle_" : "ladder_") + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_" + GuiHelper.GetString("Options").ToLower(), ".pdf");
                    this.Popups.Visibility = this.MyFileNameExportOrPrint.Visibility = Visibility.Visible;
                }
            }
            else if (GuiHelper.IsPointInControl(p, Import) && NotOnlineImport.Visibility == Visibility.Collapsed)
            {
                this.MyLoadOptions.Reset();
                if (OptionsManagement.GetInstance.IsPC6())
                {
                    bool Selected;
                    string OptionsFilePath = GuiHelper.SelectFile(".opt", "opt files (*.opt)|*.opt", out Selected);
                    if (Selected && OptionsFilePath != null)
                    {
                        this.MyLoadOptions.SelectedFile = new FileInfo(OptionsFilePath);
                        ShowSelectOptionsToLoad();
                    }
                }
                else
                {
                    this.Popups.Visibility = this.MyLoadOptions.Visibility = Visibility.Visible;
                }
            }
            else if (GuiHelper.IsPointInControl(p, ResetToManufacturer) && ResetToManufacturer.IsVisible && NotOnlineResetToManu.Visibility == Visibility.Collapsed)
            {
                PWMode = OptionsManagement.PasswortMode.ResetManufacturer;
                EnterPassword.CurrentValueString = "";
                if (IsManufacturer)
                {
                    EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.Manufacturer, "", false);
                }
                else
                {
                    EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.Owner, "", false);
                }
                this.Popups.Visibility = this.EnterPassword.Visibility = Visibility.Visible;
                this.MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
            }
            else if (GuiHelper.IsPointInControl(p, SetToManufacturer) && SetToManufacturer.IsVisible && NotOnlineSetManu.Visibility == Visibility.Collapsed)
            {
                PWMode = OptionsManagement.PasswortMode.SetManufacturer;
                EnterPassword.CurrentValueString = "";
                EnterPassword.SetPasswordMode(PWMode, "", false);
                this.Popups.Visibility = this.EnterPassword.Visibility = Visibility.Visible;
                this.MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
            }
            else if (GuiHelper.IsPointInControl(p, LicenseKey) && LicenseKey.IsVisible)
            {
                if (MyCreateLicenseModeEnabled)
                {
                    this.MyFileNameExportOrPrint.Reset();
                    this.MyFileNameExportOrPrint.SetValues(GuiHelper.GetString("PleaseEnterSerialForLicence"), "", "");
                    this.Popups.Visibility = MyFileNameExportOrPrint.Visibility = Visibility.Visible;
                }
                else
                {
                    if (License.LicenseCreationPossible)
                    {
                        if ((DateTime.Now.Subtract(PressTimeLicense)).TotalSeconds > 5)
                        {
                            SetCreateLicenseMode(true);
                            return;
                        }
                    }
                    MyLicense.Reset();
                    this.Popups.Visibility = MyLicense.Visibility = Visibility.Visible;
                }
            }
            else if (GuiHelper.IsPointInControl(p, BurnInTest) && NotOnlineImport.Visibility == Visibility.Collapsed)
            {
                PWMode = OptionsManagement.PasswortMode.BurnIn;
                EnterPassword.CurrentValueString = "";
                EnterPassword.SetPasswordMode(PWMode, "", false);
                this.Popups.Visibility = this.EnterPassword.Visibility = Visibility.Visible;
                this.MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
            }
            else if (GuiHelper.IsPointInControl(p, OK) && OK.IsVisible)
            {
                MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = new Logic.BaseUnits.WeightValue(((OptionDouble)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DefaultWeight_205, typeof(OptionDouble))).Value);
                int Sex = ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DefaultSex_206, typeof(OptionSelection))).SelectedIndex;
                MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex = Sex == 0 ? Logic.Service.DisplayOptionsManagement.UserData.Sex.Male : Sex == 1 ? Logic.Service.DisplayOptionsManagement.UserData.Sex.Female : Logic.Service.DisplayOptionsManagement.UserData.Sex.Diverse;
                if (!OptionsManagement.GetInstance.IsParaControl())
                {
                    DisplayOptionsManagement.GetInstance.CurrentUserData.FireChanged();
                }

                if (this.MyOptionsChanged)
                {
                    this.MyOptionsChanged = false;
                    OptionsManagement.GetInstance.Save();
                }

                if (this.MyRestartNecessary)
                {
                    if (this.ShowShutdown != null)
                    {
                        this.ShowShutdown(this, new EventArgs());
                    }
                }
                else
                {
                    if (this.Done != null)
                    {
                        this.Done(this, new EventArgs());
                    }
                }
            }
        }

        public bool RestartNecessary
        {
            get { return MyRestartNecessary; }
        }
        #endregion

        public void Reset(bool ismanufacturer)
        {
            this.IsManufacturer = ismanufacturer;
            this.Reset();
        }

        public bool OptionsChanged
        {
            get { return MyOptionsChanged; }
        }

        public void Reset()
        {
            this.SetCreateLicenseMode(false);
            SetSearchString("", false);
            MyOptionsChanged = MyRestartNecessary = this.PasswordSetManufacturer = this.PasswordSetOwner = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
            this.MySelectOptionsToLoad.Visibility = this.MyLoadOptions.Visibility = this.MyOptionsStrings.Visibility = this.MyOptionsChoice.Visibility = this.MyOptionDateTime.Visibility = this.OptionsInfoText.Visibility = this.OptionsInfoText.Visibility = this.NewDoubleValue.Visibility = this.MyLicense.Visibility = this.GridExportResult.Visibility = this.MyFileNameExportOrPrint.Visibility = this.MyOptionsChoice.Visibility = this.MyOptionsStrings.Visibility = this.EnterPassword.Visibility = Visibility.Collapsed;
            this.CheckAndHidePopups();
            CurrentEditedOption = null;
            this.MySelectOptionsToLoad.SetAccess(this.PasswordSetOwner, this.PasswordSetManufacturer, true);
            this.EnterPassword.CurrentValueString = "";
            MyCategory.Reset();
            SetMode();
        }

        private void ActView(bool filterOnly)
        {
            int j = 0;
            foreach (OptionsLine O in this.MyOptions.Children)
            {
                O.Visibility = Visibility.Collapsed;
                O.Reset();
            }
            if (!filterOnly)
            {
                OptionsToShow = new List<Option>();
                foreach (Option O in OptionsManagement.GetInstance.OptionsFree.Values)
                {
                    if (O.OptionCategory == Option.Category.InternOnly)
                    {
                        continue;
                    }
                    if (O.LTOnly && !MSRInterface.GetInstance.CurrentQuickStopAndEStop.DIPSW1)
                    {
                        continue;
                    }
                    if (O.OptionCategory != CurrentCategory && (CurrentCategory != Option.Category.All))
                    {
                        continue;
                    }

                    if (OptionsManagement.GetInstance.IsParaControl())
                    {
                        if (O.OptionNumber == OptionsManagement.AvailableOptions.Basic_MSR_DisplayBrightness_312)
                        {
                            continue;
                        }

                        if (O.OptionNumber == OptionsManagement.AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612 && !OptionsManagement.GetInstance.IsPC6(false))
                        {
                            continue;
                        }
                        if (O.SyncParaControl && O.OptionCategory!=Option.Category.pc6 && !MSRInterface.GetInstance.IsOnline)
                        {
                            continue;
                        }
                        OptionsToShow.Add(O);
                    }
                    else
                    {
                        if (O.OptionCategory == Option.Category.pc6)
                        {
                            continue;
                        }
                        OptionsToShow.Add(O);
                    }                   
                }

                foreach (Option O in OptionsManagement.GetInstance.OptionsOwner.Values)
                {
                    if (O.OptionCategory == Option.Category.InternOnly)
                    {
                        continue;
                    }
                    if (O.LTOnly && !MSRInterface.GetInstance.CurrentQuickStopAndEStop.DIPSW1)
                    {
                        continue;
                    }
                    if (O.OptionNumber == OptionsManagement.AvailableOptions.RM_RunningDirectionForward_240 || O.OptionNumber == OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213 || O.OptionNumber == OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214)
                    {
                        continue;
                    }
                    if (O.OptionCategory != CurrentCategory && (CurrentCategory != Option.Category.All))
                    {
                        continue;
                    }

                    if (OptionsManagement.GetInstance.IsParaControl(true))
                    {
                        if (O.SyncParaControl && O.OptionCategory != Option.Category.pc6 && !MSRInterface.GetInstance.IsOnline)
                        {
                            continue;
                        }

                        OptionsToShow.Add(O);
                    }
                    else
                    {
                        if (O.OptionCategory == Option.Category.pc6)
                        {
                            continue;
                        }
                        OptionsToShow.Add(O);
                    }
                }

                if (this.IsManufacturer)
                {
                    foreach (Option O in OptionsManagement.GetInstance.OptionsManufacturer.Values)
                    {
                        if (O.LTOnly && !MSRInterface.GetInstance.CurrentQuickStopAndEStop.DIPSW1)
                        {
                            continue;
                        }
                        if (O.OptionCategory == Option.Category.InternOnly)
                        {
                            continue;
                        }
                        if (O.OptionCategory != CurrentCategory && (CurrentCategory != Option.Category.All))
                        {
                            continue;
                        }

                        if (OptionsManagement.GetInstance.IsParaControl(true))
                        {
                            if (O.SyncParaControl && O.OptionCategory != Option.Category.pc6 && !MSRInterface.GetInstance.IsOnline
                                && O.OptionNumber != OptionsManagement.AvailableOptions.Basic_Operation_Mode_997
                                )
                            {
                                continue;
                            }
                            OptionsToShow.Add(O);
                        }
                        else
                        {
                            if (O.OptionCategory == Option.Category.pc6)
                            {
                                continue;
                            }
                            OptionsToShow.Add(O);
                        }
                    }
                }
                OptionsToShow.Sort(delegate (Option a, Option b) { return a.OptionNumber.CompareTo(b.OptionNumber); });
            }

            foreach (Option O in this.OptionsToShow)
            {
                if (filterOnly)
                {
                    if (O.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage).ToLower().Contains(CurrentSearchString) || O.OptionNumber.ToString().Contains(CurrentSearchString))
                    {
                        OptionsLine Line = (OptionsLine)this.MyOptions.Children[j++];
                        Line.Margin = new Thickness(0, 5, 0, 0);
                        Line.SetOption(O, this.IsManufacturer ? this.PasswordSetManufacturer : this.PasswordSetOwner);
                        Line.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    OptionsLine Line = (OptionsLine)this.MyOptions.Children[j++];
                    Line.Margin = new Thickness(0, 5, 0, 0);
                    Line.SetOption(O, this.IsManufacturer ? this.PasswordSetManufacturer : this.PasswordSetOwner);
                    Line.Visibility = Visibility.Visible;
                }
            }

            if (this.MyOptions.Children.Count > 0 && this.MyOptions.Children[0] is OptionsLine)
            {
                ((OptionsLine)this.MyOptions.Children[0]).Margin = new Thickness(0, 0, 0, 0);
            }
        }

        #region Line

        private void Line_ShowInfoRequested(object sender, EventArgs e)
        {
            string DefaultValueText = "-";
            if (OptionsManagement.GetInstance.FactoryOptions.ContainsKey(((OptionsLine)sender).MyOption.OptionNumber))
            {
                DefaultValueText = OptionsManagement.GetInstance.FactoryOptions[((OptionsLine)sender).MyOption.OptionNumber].ValueToString();
            }
            OptionsInfoText.SetText(((int)(((OptionsLine)sender).MyOption.OptionNumber)).ToString("000") + ": " + ((OptionsLine)sender).MyOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage), ((OptionsLine)sender).MyOption.GetDefaultInfo(DisplayOptionsManagement.GetInstance.CurrentLanguage), ((OptionsLine)sender).MyOption.ValueToString(), DefaultValueText);
            this.Popups.Visibility = OptionsInfoText.Visibility = Visibility.Visible;
        }

        private void Line_ChangeValueRequested(object sender, EventArgs e)
        {
            this.CurrentEditedOption = ((OptionsLine)sender).MyOption;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            ShowEditOption();
        }

        private void ShowEditOption()
        {
            if (this.MySelectOptionsToLoad.Visibility == Visibility.Visible || this.EnterPassword.Visibility == Visibility.Visible)
            {
                return;
            }
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
            if (CurrentEditedOption.Hierarchy == Option.HierarchyEnum.Owner && !this.PasswordSetOwner)
            {
                this.PWMode = OptionsManagement.PasswortMode.Owner;
                this.EnterPassword.SetPasswordMode(this.PWMode, "", false);
                this.EnterPassword.CurrentValueString = "";
                this.Popups.Visibility = this.EnterPassword.Visibility = Visibility.Visible;
                return;
            }
            else if (CurrentEditedOption.Hierarchy == Option.HierarchyEnum.Manufacturer && !this.PasswordSetManufacturer)
            {
                this.PWMode = OptionsManagement.PasswortMode.Manufacturer;
                this.EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.Manufacturer, "", false);
                this.EnterPassword.CurrentValueString = "";
                this.Popups.Visibility = this.EnterPassword.Visibility = Visibility.Visible;
                return;
            }
            else if (this.CurrentEditedOption is OptionSpeed)
            {
                NewDoubleValue.SetTimeMode(false);
                this.Popups.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.MinValue = Math.Round(((OptionSpeed)this.CurrentEditedOption).MinValue.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), 2);
                NewDoubleValue.MaxValue = Math.Round(((OptionSpeed)this.CurrentEditedOption).MaxValue.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), 2);
                NewDoubleValue.DecimalDigits = ((OptionSpeed)this.CurrentEditedOption).CountDecimalDigits;
                NewDoubleValue.HeaderString = GuiHelper.GetString("Option") + " " + ((int)(this.CurrentEditedOption.OptionNumber)).ToString() + ": " + this.CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                NewDoubleValue.UnitString = SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
            else if (this.CurrentEditedOption is OptionAcceleration)
            {
                NewDoubleValue.SetTimeMode(false);
                NewDoubleValue.MinValue = Math.Round(((OptionAcceleration)this.CurrentEditedOption).MinValue.GetValue(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit), 2);
                NewDoubleValue.MaxValue = Math.Round(((OptionAcceleration)this.CurrentEditedOption).MaxValue.GetValue(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit), 2);
                this.Popups.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.HeaderString = GuiHelper.GetString("Option") + " " + ((int)(this.CurrentEditedOption.OptionNumber)).ToString() + ": " + this.CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                NewDoubleValue.UnitString = AccelerationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit);
            }
            else if (this.CurrentEditedOption is OptionMSR)
            {
                switch (this.CurrentEditedOption.OptionNumber)
                {
                    case OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110:
                    case OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111:
                    case OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112:
                        NewDoubleValue.ResetInput();
                        NewDoubleValue.SetTimeMode(true);
                        NewDoubleValue.MinValue = 0;
                        NewDoubleValue.MaxValue = int.MaxValue;
                        this.Popups.Visibility = NewDoubleValue.Visibility = this.Visibility;
                        if (CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage) != "")
                        {
                            NewDoubleValue.HeaderString = GuiHelper.GetString("Option") + " " + ((int)(this.CurrentEditedOption.OptionNumber)).ToString() + ": " + this.CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                        }
                        else
                        {
                            NewDoubleValue.HeaderString = "N/A";
                        }
                        break;
                    case OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114:
                        NewDoubleValue.ResetInput();
                        NewDoubleValue.SetTimeMode(false);
                        NewDoubleValue.MinValue = 0;
                        NewDoubleValue.MaxValue = int.MaxValue;
                        this.Popups.Visibility = NewDoubleValue.Visibility = this.Visibility;
                        NewDoubleValue.HeaderString = GuiHelper.GetString("Option") + " " + ((int)(this.CurrentEditedOption.OptionNumber)).ToString() + ": " + this.CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                        NewDoubleValue.UnitString = Logic.BaseUnits.DistanceValue.GetCurrentUnitString();
                        break;
                    case OptionsManagement.AvailableOptions.Basic_MSR_DisplayBrightness_312:
                    case OptionsManagement.AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612:
                        NewDoubleValue.ResetInput();
                        NewDoubleValue.SetTimeMode(false);
                        NewDoubleValue.MinValue = 1;
                        NewDoubleValue.MaxValue = 70;
                        this.Popups.Visibility = NewDoubleValue.Visibility = this.Visibility;
                        NewDoubleValue.HeaderString = GuiHelper.GetString("Option") + " " + ((int)(this.CurrentEditedOption.OptionNumber)).ToString() + ": " + this.CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                        NewDoubleValue.UnitString = "%";
                        break;
                    case OptionsManagement.AvailableOptions.Basic_SystemTime_300:
                        this.Popups.Visibility = this.MyOptionDateTime.Visibility = this.Visibility;
                        this.MyOptionDateTime.Reset();
                        this.MyOptionDateTime.SetDateTime((OptionMSR)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SystemTime_300, typeof(OptionMSR)), DateTime.Now);
                        break;
                    default:
                        throw new Exception("Unexpected msr option : " + CurrentEditedOption.OptionNumber.ToString());
                }
            }
            else if (this.CurrentEditedOption is OptionElevation)
            {
                NewDoubleValue.ResetInput();
                NewDoubleValue.SetTimeMode(false);
                NewDoubleValue.MinValue = Math.Round(((OptionElevation)(this.CurrentEditedOption)).MinValue.GetValue(DisplayOptionsManagement.GetInstance.CurrentElevationUnit), 2);
                NewDoubleValue.MaxValue = Math.Round(((OptionElevation)(this.CurrentEditedOption)).MaxValue.GetValue(DisplayOptionsManagement.GetInstance.CurrentElevationUnit), 2);
                this.Popups.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.HeaderString = GuiHelper.GetString("Option") + " " + ((int)(this.CurrentEditedOption.OptionNumber)).ToString() + ": " + this.CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                if (CurrentEditedOption.OptionalUnitString.StartsWith("@"))
                {
                    NewDoubleValue.UnitString = GuiHelper.GetString(CurrentEditedOption.OptionalUnitString.Substring(1));
                }
                else
                {
                    NewDoubleValue.UnitString = ElevationValue.GetCurrentUnitString();
                }
            }
            else if (this.CurrentEditedOption is OptionDouble)
            {
                NewDoubleValue.ResetInput();
                NewDoubleValue.SetTimeMode(false);
                if (CurrentEditedOption.OptionNumber == OptionsManagement.AvailableOptions.Basic_DefaultWeight_205)
                {
                    NewDoubleValue.MinValue = WeightValue.GetValue(((OptionDouble)(this.CurrentEditedOption)).MinValue, WeightValue.WeightUnitEnum.kg, DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
                    NewDoubleValue.MaxValue = WeightValue.GetValue(((OptionDouble)(this.CurrentEditedOption)).MaxValue, WeightValue.WeightUnitEnum.kg, DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
                    this.Popups.Visibility = NewDoubleValue.Visibility = this.Visibility;
                    NewDoubleValue.HeaderString = GuiHelper.GetString("Option") + " " + ((int)(this.CurrentEditedOption.OptionNumber)).ToString() + ": " + this.CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                    NewDoubleValue.UnitString = WeightValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
                }
                else
                {
                    NewDoubleValue.MinValue = ((OptionDouble)(this.CurrentEditedOption)).MinValue;
                    NewDoubleValue.MaxValue = ((OptionDouble)(this.CurrentEditedOption)).MaxValue;
                    this.Popups.Visibility = NewDoubleValue.Visibility = this.Visibility;
                    NewDoubleValue.DecimalDigits = ((OptionDouble)(this.CurrentEditedOption)).DecimalPlaces;
                    NewDoubleValue.HeaderString = GuiHelper.GetString("Option") + " " + ((int)(this.CurrentEditedOption.OptionNumber)).ToString() + ": " + this.CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                    if (CurrentEditedOption.OptionalUnitString.StartsWith("@"))
                    {
                        NewDoubleValue.UnitString = GuiHelper.GetString(CurrentEditedOption.OptionalUnitString.Substring(1));
                    }
                    else
                    {
                        NewDoubleValue.UnitString = CurrentEditedOption.OptionalUnitString;
                    }
                }
            }
            else if (this.CurrentEditedOption is OptionTime)
            {
                NewDoubleValue.ResetInput();
                this.Popups.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.SetTimeMode(true);
                NewDoubleValue.MinValue = ((OptionTime)(this.CurrentEditedOption)).MinValue;
                NewDoubleValue.MaxValue = ((OptionTime)(this.CurrentEditedOption)).MaxValue;
                NewDoubleValue.HeaderString = GuiHelper.GetString("Option") + " " + ((int)(this.CurrentEditedOption.OptionNumber)).ToString() + ": " + this.CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                if (CurrentEditedOption.OptionalUnitString.StartsWith("@"))
                {
                    NewDoubleValue.UnitString = GuiHelper.GetString(CurrentEditedOption.OptionalUnitString.Substring(1));
                }
            }
            else if (this.CurrentEditedOption is OptionInt)
            {
                NewDoubleValue.ResetInput();
                NewDoubleValue.SetTimeMode(false);
                NewDoubleValue.MinValue = ((OptionInt)(this.CurrentEditedOption)).MinValue;
                NewDoubleValue.MaxValue = ((OptionInt)(this.CurrentEditedOption)).MaxValue;
                NewDoubleValue.DecimalDigits = 0;
                this.Popups.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.HeaderString = GuiHelper.GetString("Option") + " " + ((int)(this.CurrentEditedOption.OptionNumber)).ToString() + ": " + this.CurrentEditedOption.GetNameOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                if (CurrentEditedOption.OptionalUnitString.StartsWith("@"))
                {
                    NewDoubleValue.UnitString = GuiHelper.GetString(CurrentEditedOption.OptionalUnitString.Substring(1));
                }
                else
                {
                    NewDoubleValue.UnitString = CurrentEditedOption.OptionalUnitString;
                }
            }
            else if (this.CurrentEditedOption is OptionBool || this.CurrentEditedOption is OptionSelection)
            {
                this.Popups.Visibility = this.MyOptionsChoice.Visibility = this.Visibility;
                this.MyOptionsChoice.SetOption(CurrentEditedOption);
            }
            else if (this.CurrentEditedOption is OptionString)
            {
                this.MyOptionsStrings.Reset();
                this.Popups.Visibility = this.MyOptionsStrings.Visibility = this.Visibility;
                this.MyOptionsStrings.SetOption(this.CurrentEditedOption);
            }
            NewDoubleValue.Reset();
        }

        private void MyOptions_PointerPressed(object sender, System.Windows.Input.TouchEventArgs e)
        {
            e.Handled = false;
        }
        #endregion

        public void SetSearchString(string search, bool UpdateGUI)
        {
            if (MyCurrentSearchString == search)
            {
                return;
            }
            MyCurrentSearchString = search.ToLower();
            Dispatcher.Invoke(new Action(() =>
            {
                SearchBox.Visibility = MyCurrentSearchString.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                if (MyCategory.IsExpanded && MyCurrentSearchString.Length > 0)
                {
                    MyCategory.Reduce();
                }
                if (UpdateGUI)
                {
                    ActView(MyCurrentSearchString.Length > 0);
                }
            }));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentSearchString"));
        }

        public string CurrentSearchString
        {
            get { return MyCurrentSearchString; }
        }

        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
            if (this.MyOptionDateTime.Visibility == Visibility.Visible)
            {
                this.MyOptionDateTime.KeyboardInput(key);
            }
            else if (this.NewDoubleValue.Visibility == Visibility.Visible)
            {
                this.NewDoubleValue.KeyboardInput(key);
            }
            else if (this.MyOptionsStrings.Visibility == Visibility.Visible)
            {
                this.MyOptionsStrings.KeyboardInput(key);
            }
            else if (this.EnterPassword.Visibility == Visibility.Visible)
            {
                this.EnterPassword.KeyboardInput(key);
            }
            else if (this.MyFileNameExportOrPrint.Visibility == Visibility.Visible)
            {
                this.MyFileNameExportOrPrint.KeyboardInput(key);
            }
            else
            {
                if (key == System.Windows.Input.Key.Back)
                {
                    if (CurrentSearchString.Length > 0)
                    {
                        SetSearchString(CurrentSearchString.Substring(0, CurrentSearchString.Length - 1),true);
                    }
                }
                else
                {
                    SetSearchString(CurrentSearchString + GuiHelper.GetInputChar(key, false),true);
                }
            }
            if (key == System.Windows.Input.Key.A && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control && MyCreateLicenseModeEnabled)
            {
                foreach (var w in MyOptions.Children)
                {
                    ((OptionsLine)w).SetIncludeLicense();
                }
            }
        }
        
        public bool DoGUIBack()
        {
            if (MyLoadOptions.Visibility == Visibility.Visible)
            {
                MyLoadOptions.Visibility = Visibility.Collapsed;
                CheckAndHidePopups();
            }
            else if (MyLicense.Visibility == Visibility.Visible)
            {
                MyLicense.Visibility = Visibility.Collapsed;
                CheckAndHidePopups();
            }
            else if (this.EnterPassword.Visibility == Visibility.Visible)
            {
                this.EnterPassword.Visibility = Visibility.Collapsed;
                this.CheckAndHidePopups();
            }
            else if (GridExportResult.Visibility == Visibility.Visible)
            {
                this.GridExportResult.Visibility = this.MyFileNameExportOrPrint.Visibility = Visibility.Collapsed;
                CheckAndHidePopups();
            }
            else if (this.MySelectOptionsToLoad.Visibility == Visibility.Visible)
            {
                MySelectOptionsToLoad.Visibility = Visibility.Collapsed;
                this.CheckAndHidePopups();
            }
            else if (this.MyFileNameExportOrPrint.Visibility == Visibility.Visible)
            {
                this.MyFileNameExportOrPrint.Visibility = Visibility.Collapsed;
                this.CheckAndHidePopups();
            }
            else if (this.MyOptionsStrings.Visibility == Visibility.Visible)
            {
                this.MyOptionsStrings.Visibility = Visibility.Collapsed;
                this.CheckAndHidePopups();
            }
            else if (this.MyOptionDateTime.Visibility == Visibility.Visible)
            {
                this.MyOptionDateTime.Visibility = Visibility.Collapsed;
                this.CheckAndHidePopups();
            }
            else if (this.MyOptionsChoice.Visibility == Visibility.Visible)
            {
                this.MyOptionsChoice.Visibility = Visibility.Collapsed;
                this.CheckAndHidePopups();
            }
            else if (this.OptionsInfoText.Visibility == Visibility.Visible)
            {
                this.OptionsInfoText.Visibility = Visibility.Collapsed;
                this.CheckAndHidePopups();
            }
            else if (this.NewDoubleValue.Visibility == Visibility.Visible)
            {
                NewDoubleValue.Visibility = Visibility.Collapsed;
                this.CheckAndHidePopups();
            }
            else
            {
                MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = new Logic.BaseUnits.WeightValue(((OptionDouble)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DefaultWeight_205, typeof(OptionDouble))).Value);
                int Sex = ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DefaultSex_206, typeof(OptionSelection))).SelectedIndex;
                MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex = Sex == 0 ? Logic.Service.DisplayOptionsManagement.UserData.Sex.Male : Sex == 1 ? Logic.Service.DisplayOptionsManagement.UserData.Sex.Female : Logic.Service.DisplayOptionsManagement.UserData.Sex.Diverse;
                if (!OptionsManagement.GetInstance.IsParaControl())
                {
                    DisplayOptionsManagement.GetInstance.CurrentUserData.FireChanged();
                }

                if (this.MyOptionsChanged)
                {
                    OptionsManagement.GetInstance.Save();
                }

                if (this.MyRestartNecessary)
                {
                    if (this.ShowShutdown != null)
                    {
                        this.ShowShutdown(this, new EventArgs());
                    }
                    return true;
                }
                return false;
            }
            return true;
        }
    }
}
