using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Popups;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.MSR.MCU5;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using MCU_VI.Logic.Service.MCU5;
using MCU_VI.Logic.Control.MSR;
using License = MCU_VI.Logic.Service.License;
using System.Windows.Input;

namespace MCU_VI.GUI.Screens.OptionSettings.MCU5
{
    public partial class MCU5OptionSettings : UserControl, IGuiDialog, INotifyPropertyChanged
    {
        /// <summary>
        /// Carries localised text for the host to show.
        /// </summary>
        public class ShowErrorPopupEventArgs : EventArgs
        {
            public string errorText;
            public ShowErrorPopupEventArgs(string error)
            {
                errorText = error;
            }
        }

        public bool PasswordSetOwner;
        public bool PasswordSetManufacturer
        {
            get { return MyPasswordSetManufacturer; }
            set { MyPasswordSetManufacturer = value; }
        }

        public event EventHandler StartBurnInTest;
        public event EventHandler Done;
        public event EventHandler ShowShutdown;
        public event EventHandler<ShowErrorPopupEventArgs> ShowErrorPopup;

        private bool MyPasswordSetManufacturer;
        MCU_VI.Logic.Service.MCU5.Category CurrentCategory = MCU_VI.Logic.Service.MCU5.Category.CategoryAll;
        private bool LockRunningDirectionChange = true;
        /// <summary>
        /// Row object for the serial number, recognised by reference throughout.
        /// </summary>
        MCU5Option FakeSerialOption = new MCU5Option(null, true, 0, 0, 0);
        Dictionary<string, MCU5Option> ToOImport;
        /// <summary>
        /// Owner is the default. User marks the password of an imported file.
        /// </summary>
        private OptionsManagement.PasswortMode MyPWMode = OptionsManagement.PasswortMode.Owner;
        private bool MyIsManufacturer = false;
        private int CountHiddenButtonPressed = 0;
        private bool MyCreateLicenseModeEnabled = false;
        string ImportResult = "";
        string ImportFile = "";
        /// <summary>
        /// MaxValue means no press is being timed.
        /// </summary>
        private DateTime PressTime = DateTime.MaxValue;
        private DateTime PressTimeLicense = DateTime.MaxValue;
        bool RestartNecessary = false;
        bool OptionsChanged = false;
        DateTime LastHiddenButtonPressed = DateTime.MinValue;

        /// <summary>
        /// Replaced on every ReloadOptions.
        /// </summary>
        private OptionsManagementMCU5.CancelToken tokenCancelLoadFromDevice = new OptionsManagementMCU5.CancelToken();

        MCU5Option CurrentEditedOption = null;
        bool OptionToEditIsDirectionForward = false;
        bool OptionToEditIsDirectionReverse = false;

        List<MCU5Option> OptionsToShow = new List<MCU5Option>();

        public MCU5OptionSettings()
        {
            InitializeComponent();
            MyCategory.Init();
            MyCategory.IsMCU5 = true;
            MyCategory.SetMarginText(65);
            MyLicense.ImportDone += MyLicense_ImportDone;

            EnterPassword.CurrentValueString = "";
            MyOptionDateTime.AbortInput += MyOptionDateTime_AbortInput;
            MyOptionDateTime.Apply += MyOptionDateTime_Apply;
            NewDoubleValue.AbortInput += NewDoubleValue_AbortInput;
            NewDoubleValue.Apply += NewDoubleValue_Apply;
            OptionsInfoText.Done += OptionsInfoText_Done;
            MyOptionsChoice.Apply += MyOptionsChoice_Apply;
            MyOptionsChoice.AbortChange += MyOptionsChoice_AbortChange;
            MyOptionsStrings.AbortInput += MyOptionsStrings_AbortInput;
            MyOptionsStrings.Apply += MyOptionsStrings_Apply;
            EnterPassword.Apply += EnterPassword_Apply;
            EnterPassword.AbortInput += EnterPassword_AbortInput;
            MyFileNameExportOrPrint.Apply += MyFileNameExport_Apply;
            MyFileNameExportOrPrint.AbortInput += MyFileNameExport_AbortInput;
            MyFileNameExportOrPrint.Reset();
            MyFileNameExportOrPrint.SetValues(GuiHelper.GetString("PleaseInsertFileName"),"",".opt");
            MyLoadOptions.Done += MyLoadOptions_Done;
            MyLoadOptions.AbortLoad += MyLoadOptions_AbortLoad;
            MySelectOptionsToLoad.DoLoad += MySelectOptionsToLoad_DoLoad;
            MySelectOptionsToLoad.AbortLoad += MySelectOptionsToLoad_AbortLoad;
            MySelectOptionsToLoad.ShowManufacturerPassword += MySelectOptionsToLoad_ShowManufacturerPassword;
            MySelectOptionsToLoad.ShowOwnerPassword += MySelectOptionsToLoad_ShowOwnerPassword;
            MyCategory.SelectionDone += MyCategory_SelectionDone;
            // SetMode runs before the texts are set. HandleLanguageChanged is called directly once
            // to set them and build the row pool.
            SetMode(false);
            HandleLanguageChanged(this, new EventArgs());
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            OptionsManagementMCU5.GetInstance.NoOfOptionsChanged += GetInstance_NoOfOptionsChanged;
            OptionsManagementMCU5.GetInstance.NoXofYChanged += GetInstance_NoXofYChanged;
        }

        /// <summary>
        /// Progress arrives from the loading thread and is shown as "x/y".
        /// </summary>
        private void GetInstance_NoXofYChanged(object sender, OptionsManagementMCU5.EventArgsInt e)
        {
            this.Dispatcher.InvokeAsync(new Action(() => { txOfY.Text = e.IntValue.ToString() + "/" + e.IntValue1; }));
        }

        private void GetInstance_NoOfOptionsChanged(object sender, OptionsManagementMCU5.EventArgsInt e)
        {
            this.Dispatcher.InvokeAsync(new Action(() => { txOfY.Text = GuiHelper.GetString("Init"); }));
        }

        private void MyOptionDateTime_Apply(object sender, EventArgs e)
        {

        }

        private void MyOptionDateTime_AbortInput(object sender, EventArgs e)
        {
            GridLoadOptions.Visibility = MyOptionDateTime.Visibility = Visibility.Collapsed;
            CurrentEditedOption = null;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyLicense_ImportDone(object sender, EventArgs e)
        {
            GridLoadOptions.Visibility = MyLicense.Visibility = Visibility.Collapsed;
        }

        private void MyCategory_SelectionDone(object sender, EventArgs e)
        {
            CurrentCategory = MyCategory.SelectedMCU5Category;
            ActView(false);
        }

        /// <summary>
        /// May be raised from any thread and re-posts itself to the UI thread. The first call also
        /// builds one hidden row per option, and ActView adds more if the count grows.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(new Action(() =>
                {
                    HandleLanguageChanged(sender, e);
                }),System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                if (MyOptions.Children.Count == 0)
                {
                    for (int i = 0; i < OptionsManagementMCU5.GetInstance.GetOptionsCount(); i++)
                    {
                        OptionsLine fi = new OptionsLine();
                        fi.Margin = new Thickness(0, 5, 0, 0);
                        fi.ChangeValueRequested += Line_ChangeValueRequested;
                        fi.ShowInfoRequested += Line_ShowInfoRequested;
                        fi.Visibility = Visibility.Collapsed;
                        MyOptions.Children.Add(fi);
                    }
                }
                tOK.Text = GuiHelper.GetString("OK");
                Category.Text = GuiHelper.GetString("Category");
                tImport.Text = GuiHelper.GetString("Import");
                tExport.Text = GuiHelper.GetString("Export");
                AbortText.Text = GuiHelper.GetString("Abort");
                tLoadOptions.Text = GuiHelper.GetString("LoadOptions");
                tApplyChanges.Text = GuiHelper.GetString("ApplyChangesPleaseWait");
                tPersonalisation.Text = GuiHelper.GetString("Personalisation");
                tLicenseKey.Text = GuiHelper.GetString("License");
                MyCategory.Reset();
            }
        }

        private OptionsManagement.PasswortMode PWMode
        {
            get { return MyPWMode; }
            set
            {
                MyPWMode = value;

            }
        }


        private void MySelectOptionsToLoad_ShowOwnerPassword(object sender, EventArgs e)
        {
            PWMode = OptionsManagement.PasswortMode.Owner;
            EnterPassword.CurrentValueString = "";
            EnterPassword.SetPasswordMode(PWMode, "", false);
            GridLoadOptions.Visibility = EnterPassword.Visibility = Visibility.Visible;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
        }

        private void MySelectOptionsToLoad_ShowManufacturerPassword(object sender, EventArgs e)
        {
            PWMode = OptionsManagement.PasswortMode.Manufacturer;
            EnterPassword.CurrentValueString = "";
            EnterPassword.SetPasswordMode(PWMode, "", false);
            GridLoadOptions.Visibility = EnterPassword.Visibility = Visibility.Visible;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
        }


        private void MySelectOptionsToLoad_AbortLoad(object sender, EventArgs e)
        {
            GridLoadOptions.Visibility = MySelectOptionsToLoad.Visibility = GridLoadOptionsSettings.Visibility = Visibility.Collapsed;
            MyOptions.IsHitTestVisible = true;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
            // Also closes the file list behind the selection.
            MyLoadOptions_AbortLoad(sender, e);
        }

        private async void MySelectOptionsToLoad_DoLoad(object sender, EventArgs e)
        {
            MyOptions.IsHitTestVisible = true;
            GridLoadOptions.Visibility = GridLoadOptionsSettings.Visibility = MySelectOptionsToLoad.Visibility = Visibility.Collapsed;
            await LoadOptions(ImportFile);
        }

        private void MyLoadOptions_AbortLoad(object sender, EventArgs e)
        {
            MyOptions.IsHitTestVisible = true;
            MyLoadOptions.Visibility = GridLoadOptions.Visibility = GridLoadOptionsSettings.Visibility = Visibility.Collapsed;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyLoadOptions_Done(object sender, EventArgs e)
        {
            // null makes LoadOptions take MyLoadOptions.SelectedFile.
            ShowSelectOptionsToLoad(null);
        }

        /// <summary>
        /// Writes the imported options to the controller only when result reports success. It then
        /// redraws the list and shows the localised result with its OK button. A failed result is
        /// only shown.
        /// </summary>
        private async Task DoSetImport(string result)
        {
            // Runs off the UI thread, so every UI access goes through Dispatcher.Invoke. The
            // overlay appears before the slow writes begin.
            this.Dispatcher.Invoke(new Action(() =>
            {
                GridLoadOptions.Visibility = GridExportResult.Visibility = Visibility.Visible;
            }));
            if (result.StartsWith(OptionsManagementMCU5.IMPORTSUCCESS))
            {
                // Options are written in reverse MCU5OptionCompare order. ops is a copy, so adding
                // to ToOImport further down does not disturb this loop.
                List<MCU5Option> ops = new List<MCU5Option>(ToOImport.Values);
                ops.Sort(new MCU5OptionCompare());
                ops.Reverse();
                foreach (MCU5Option op in ops)
                {
                    if (op.BaseOption.Setter)
                    {
                        // Language section
                        if ((op.BaseOption.OptionNumber == 1 || (op.BaseOption.OptionNumber == 47 && op.BaseOption.isAdmin)) && op.Value == 0 || ((op.BaseOption.OptionNumber != 1) && (op.BaseOption.OptionNumber != 47 || !op.BaseOption.isAdmin)))
                        {
                            int errorCode;
                            bool ok = MSRMCU5.Instance.setOption(op.BaseOption.isAdmin ? 'A' : 'U', (byte)op.BaseOption.OptionNumber, op.Value, out errorCode);
                            // At 9600 baud every write is followed by a 700 ms pause, so 50
                            // options take at least 35 s.
                            if (MSRMCU5.Instance.IsBaud9600)
                            {
                                await Task.Delay(700);
                            }
                            if (!ok)
                            {
                                // Error 833 is logged and shown as NoChangeOfCurrentInterface, and
                                // the loop carries on. Any other failure ends the loop and
                                // replaces result.
                                if (errorCode == 833)
                                {
                                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "Changing MCU5 Option of current interface is not allowed :" + op.BaseOption.OptionNumber);
                                    ShowErrorPopup?.Invoke(this, new ShowErrorPopupEventArgs(GuiHelper.GetString("NoChangeOfCurrentInterface")));
                                }
                                else
                                {
                                    // The first word of result is later looked up as a string key,
                                    // so this text starts with a key and a space. Example: user
                                    // option 12 gives "Error Error setting option: U012".
                                    result = "Error Error setting option: " + (op.BaseOption.isAdmin ? 'A' : 'U') + op.BaseOption.OptionNumber.ToString("000");
                                    break;
                                }
                            }
                            // The key is the A/U prefix plus the number padded to three digits,
                            // e.g. admin option 5 gives "A005". This keeps the device model and
                            // the imported set in step with what was written.
                            string varname = (op.IsAdmin ? "A" : "U") + op.BaseOption.OptionNumber.ToString("000");
                            if (OptionsManagementMCU5.GetInstance.CurrentMCU5Options.ContainsKey(varname))
                            {
                                OptionsManagementMCU5.GetInstance.CurrentMCU5Options[varname].Value = op.Value;
                            }
                            if (ToOImport.ContainsKey(varname))
                            {
                                ToOImport[varname].Value = op.Value;
                            }
                            else
                            {
                                ToOImport.Add(varname, op);
                            }
                        }
                    }
                }
            }
            // Actualize mcu5 category, resert potentally changed language and other options

            this.Dispatcher.Invoke(new Action(() =>
            {
                ActView(false);
                MyOptions.IsHitTestVisible = true;
                GridLoadOptions.Visibility = Visibility.Collapsed;
                // result must contain a space. The first word goes through GuiHelper.GetString,
                // and the rest, from the first space on, is appended unchanged.
                string[] parts = result.Split(new string[] { " " }, StringSplitOptions.None);
                result = GuiHelper.GetString(parts.First()) + result.Substring(result.IndexOf(" "));
                ExportResultText.Text = result;
                bExportResult.Visibility = Visibility.Visible;
                GridLoadOptions.Visibility = GridExportResult.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Stores the file for DoLoad and gives the selection the current password state.
        /// </summary>
        private void ShowSelectOptionsToLoad(string selectedFile)
        {
            ImportFile = selectedFile;
            MySelectOptionsToLoad.Reset();
            MySelectOptionsToLoad.SetAccess(PasswordSetOwner, PasswordSetManufacturer, false);
            MyOptions.IsHitTestVisible = false;
            GridLoadOptions.Visibility = Visibility.Visible;
            MySelectOptionsToLoad.Visibility = Visibility.Visible;
            GridLoadOptionsSettings.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// An empty file name falls back to the file picked in MyLoadOptions. ImportResult and
        /// ToOImport are filled on the worker thread and read later by DoSetImport and
        /// EnterPassword_Apply.
        /// </summary>
        async private Task LoadOptions(string file)
        {
            if (file == null || file == "")
                file = MyLoadOptions.SelectedFile.FullName;
            ExportResultText.Text = GuiHelper.GetString("PleaseWait");
            bExportResult.Visibility = Visibility.Collapsed;
            // Set before the file is read, so OK re-reads and saves even when the import fails.
            OptionsChanged = true;
            GridLoadOptions.Visibility = GridExportResult.Visibility = Visibility.Visible;
            Task.Run(async () =>
              {
                  string pw;
                  int version;
                  ImportResult = OptionsManagementMCU5.GetInstance.loadFile(file, out pw, out version, out ToOImport, PasswordSetManufacturer);
                  this.Dispatcher.Invoke(new Action(() =>
                  {
                      MyLoadOptions.Visibility = GridLoadOptions.Visibility = Visibility.Collapsed;
                      GridExportResult.Visibility = Visibility.Collapsed;
                  }));
                  if (!ImportResult.StartsWith(OptionsManagementMCU5.IMPORTSUCCESS))
                  {
                      await DoSetImport(ImportResult);
                  }
                  else if (pw == null || pw == "")
                  {
                      await DoSetImport(ImportResult);
                  }
                  else
                  {
                      PWMode = OptionsManagement.PasswortMode.User;
                      EnterPassword.CurrentValueString = "";
                      this.Dispatcher.Invoke(new Action(() =>
                      {
                          EnterPassword.CurrentValueString = "";
                          EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.User, pw, false);
                          GridLoadOptions.Visibility = EnterPassword.Visibility = Visibility.Visible;
                          MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
                      }));
                  }
              });
        }

        private void MyFileNameExport_AbortInput(object sender, EventArgs e)
        {
            GridLoadOptions.Visibility = GridExport.Visibility = Visibility.Collapsed;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        /// <summary>
        /// "report.opt" becomes "report.pdf" and "report.cco". The name is cut at the last dot only
        /// when that dot is not the first character.
        /// </summary>
        private async void MyFileNameExport_Apply(object sender, EventArgs e)
        {
            try
            {
                string result = MyFileNameExportOrPrint.CurrentValueString;
                string resultPDF = MyFileNameExportOrPrint.CurrentValueString;
                int index = result.LastIndexOf(".");
                if (index > 0)
                {
                    result = resultPDF = result.Substring(0, index);
                }
                if (!resultPDF.EndsWith(".pdf"))
                {
                    resultPDF += ".pdf";
                }
                if (!result.EndsWith(".cco"))
                {
                    result += ".cco";
                }
                // Preset as the result text, which stays when no USB stick is selected.
                ExportResultText.Text = GuiHelper.GetString("NoUSBFolderFound");
                var usbFolder = CommonFunctions.SelectedUSBStick;
                if (usbFolder != null)
                {
                    FileInfo resultfilePDF = new FileInfo(Path.Combine(usbFolder.FullName, resultPDF));
                    FileInfo resultfile = new FileInfo(Path.Combine(usbFolder.FullName, result));

                    await ExportAndPrint(resultfilePDF, resultfile, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error export and print options: " + ex.StackTrace);
                ExportResultText.Text = GuiHelper.GetString("ErrorOccured");
            }
            GridExport.Visibility = Visibility.Collapsed;
            // The result popup shows whether the export succeeded or not.
            GridLoadOptions.Visibility = GridLoadOptions.Visibility = GridExportResult.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Writes the PDF printout first, then the option file. The first step that fails ends the
        /// export with ErrorOccured. The printout uses the serial from option 103.
        /// </summary>
        async Task<bool> ExportAndPrint(FileInfo resultfilePDF, FileInfo resultfileOPT, bool usbPath)
        {
            try
            {
                if (!(await Print.PrintOptionsMCU5(((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value, resultfilePDF.FullName, usbPath)))
                {
                    ExportResultText.Text = GuiHelper.GetString("ErrorOccured");
                    return false;
                }

                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Print Options done");

                if (!OptionsManagementMCU5.GetInstance.Save(resultfileOPT.FullName, "", ""))
                {
                    ExportResultText.Text = GuiHelper.GetString("ErrorOccured");
                    return false;
                }

                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Export Options done");
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error export and print options: " + ex.StackTrace);
                ExportResultText.Text = GuiHelper.GetString("ErrorOccured");
                return false;
            }

            ExportResultText.Text = GuiHelper.GetString("ExportSuccess") + Environment.NewLine + "(" + resultfileOPT.Name + ")";
            return true;
        }

        private void EnterPassword_AbortInput(object sender, EventArgs e)
        {
            PWMode = OptionsManagement.PasswortMode.Owner;
            MyLoadOptions.Visibility = GridLoadOptionsSettings.Visibility = GridLoadOptions.Visibility = EnterPassword.Visibility = Visibility.Collapsed;
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = MyOptions.IsHitTestVisible = true;

        }

        /// <summary>
        /// User mode means the password of an imported file was accepted, and the pending
        /// ImportResult is applied on a worker thread. Owner and Manufacturer modes unlock editing.
        /// </summary>
        private void EnterPassword_Apply(object sender, EventArgs e)
        {
            EnterPassword.Visibility = Visibility.Collapsed;
            if (PWMode == OptionsManagement.PasswortMode.User)
            {
                GridLoadOptions.Visibility = GridExportResult.Visibility = Visibility.Visible;
                MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                Task.Run(async () =>
                {
                    await DoSetImport(ImportResult);
                });
            }
            if (PWMode == OptionsManagement.PasswortMode.Owner || PWMode == OptionsManagement.PasswortMode.Manufacturer)
            {
                // A manufacturer unlock implies an owner unlock, so PasswordSetOwner is set in
                // both modes.
                PasswordSetOwner = true;
                if (PWMode == OptionsManagement.PasswortMode.Manufacturer)
                {
                    PasswordSetManufacturer = true;
                }
                // Manufacturer unlocked in manufacturer mode opens every line.
                if (IsManufacturer && PasswordSetManufacturer)
                {
                    Lock2.Background = (ImageBrush)Resources["BigLockOpen"];
                    foreach (OptionsLine ol in MyOptions.Children)
                    {
                        ol.PasswordIsSet();
                    }
                    // An edit that was waiting for the password continues straight into its
                    // editor.
                    if (CurrentEditedOption != null)
                        ShowEditOption();
                    else
                        MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                    OptionToEditIsDirectionForward = OptionToEditIsDirectionReverse = false;
                }
                // This block also runs after the one above whenever the owner flag is set. On its
                // own it opens only lines of the Owner hierarchy.
                if (IsManufacturer && PasswordSetOwner)
                {
                    Lock2.Background = (ImageBrush)Resources["BigLockOpen"];
                    foreach (OptionsLine ol in MyOptions.Children)
                    {
                        if (ol.MyOption != null && ol.MyOption.Hierarchy == Option.HierarchyEnum.Owner)
                        {
                            ol.PasswordIsSet();
                        }
                    }
                    if (CurrentEditedOption != null)
                        ShowEditOption();
                    else
                        MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                    OptionToEditIsDirectionForward = OptionToEditIsDirectionReverse = false;
                }
                // Outside manufacturer mode, the owner password opens every line and applies a
                // pending running-direction change.
                if (!IsManufacturer && PWMode == OptionsManagement.PasswortMode.Owner)
                {
                    Lock2.Background = (ImageBrush)Resources["BigLockOpen"];
                    foreach (OptionsLine ol in MyOptions.Children)
                    {
                        ol.PasswordIsSet();
                    }
                    if (CurrentEditedOption != null)
                        ShowEditOption();
                    else if (OptionToEditIsDirectionForward)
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
                        MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                    OptionToEditIsDirectionForward = OptionToEditIsDirectionReverse = false;
                }
                // Keeps the import selection's access in step with the new password state.
                MySelectOptionsToLoad.SetAccess(PasswordSetOwner, PasswordSetManufacturer, false);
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


        /// <summary>
        /// Re-posts itself to the UI thread when called elsewhere. It closes the lock and positions
        /// the lock and the Personalisation button.
        /// </summary>
        internal void SetMode(bool manufacturer)
        {
            manufacturer = true;
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(new Action(() =>
                {
                    SetMode(manufacturer);
                }),System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                Lock2.Background = (ImageBrush)Resources["BigLockClosed"];
                Personalisation.Visibility = manufacturer ? Visibility.Collapsed : Visibility.Visible;
                TextLock2.Text = "";
                IsManufacturer = manufacturer;
                Lock2.Margin = new Thickness(manufacturer ? 25 : 120, 0, 0, 0);
                GridLocks.Margin = new Thickness(manufacturer ? 5 : 61, 621, 0, 0);
                TextLock2.Text = "";
            }
        }


        /// <summary>
        /// Adds the character codes of the decimal digits, not the digit values. Example: 123 gives
        /// '1'+'2'+'3' = 49+50+51 = 150. An eight-digit serial sums to at most 8*57 = 456.
        /// </summary>
        public static uint calcU8checksum(uint u8)
        {
            uint csum = 0;
            string txt = u8 + "";
            for (int i = 0; i < txt.Length; i++)
            {
                csum += txt[i];
            }
            return csum;
        }

        private void MyOptionsStrings_Apply(object sender, EventArgs e)
        {
            OptionsChanged = true;
            // The serial row is recognised by reference to FakeSerialOption, not by option number.
            // Every other string option goes straight to closing the popup.
            if (CurrentEditedOption == FakeSerialOption)
            {
                // Seriennumber
                string number = MyOptionsStrings.CurrentValueString;

                bool ok = true;
                uint serial = 0;
                // This value stays only when the length is neither 17 nor 20, and then ok is false
                // and nothing is written.
                string producer = "123";
                // In the 20-character form, the producer is "3" plus the characters at index 9 and
                // 10. The serial is the eight characters at index 6, 7, 13, 14, 16, 17, 18 and 19,
                // joined in that order. Any character the parse does not accept rejects the entry.
                if (number.Length == 20)
                {
                    producer = "3" + number[9] + number[10];
                    if (!uint.TryParse(number[6] + "" + number[7] + "" + number[13] + "" + number[14] + "" + number[16] + "" + number[17] + "" + number[18] + "" + number[19] + "", out serial))
                        ok = false;
                }
                else if (number.Length == 17)
                {
                    // In the 17-character form, the producer is fixed at "300" and the serial
                    // comes from index 6, 7, 10, 11, 13, 14, 15 and 16. Any other length is
                    // rejected.
                    producer = "300";
                    if (!uint.TryParse(number[6] + "" + number[7] + "" + number[10] + "" + number[11] + "" + number[13] + "" + number[14] + "" + number[15] + "" + number[16] + "", out serial))
                        ok = false;
                }
                else
                {
                    ok = false;
                }

                if (ok)
                {
                    try
                    {
                        uint u8 = serial;
                        Random rnd = new Random();
                        int r = rnd.Next(0, 256);
                        // The check byte is computed in three steps. First, take the sum of the
                        // three producer characters plus calcU8checksum(serial), mod 256. Then add
                        // the random byte r, wrapping as a byte. Finally XOR with 87. Example:
                        // producer "300" gives 51+48+48 = 147, and serial 12345678 has digit-code
                        // sum 420. So 567 mod 256 = 55, r = 10 gives 65, and 65 XOR 87 = 22. Both
                        // r and check go to SetSerialNumber, so they must come from the same draw.
                        byte check = (byte)((0 + producer[0] + producer[1] + producer[2] + calcU8checksum(u8)) % 256);
                        check = (byte)((byte)check + (byte)r);
                        check = (byte)((byte)check ^ 87);
                        MSRMCU5.Instance.MyGeneralConfig.SetSerialNumber(producer[0], producer[1], producer[2], u8, (byte)r, check);
                        MSRMCU5.Instance.ActSerial(producer[0], producer[1], producer[2], u8);
                    }
                    catch (Exception ex)
                    {

                    }
                }

                // A rejected number leaves the string popup open for correction and returns before
                // UpdateOptionsAfterChange.
                if (!ok)
                {
                    GuiHelper.SetPopup(GuiHelper.GetString("SerialNummerNotValid"), 4);
                    return;
                }
            }
            GridLoadOptions.Visibility = MyOptionsStrings.Visibility = Visibility.Collapsed;
            UpdateOptionsAfterChange(CurrentEditedOption);
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyOptionsStrings_AbortInput(object sender, EventArgs e)
        {
            GridLoadOptions.Visibility = MyOptionsStrings.Visibility = Visibility.Collapsed;
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyOptionsChoice_AbortChange(object sender, EventArgs e)
        {
            GridLoadOptions.Visibility = MyOptionsChoice.Visibility = Visibility.Collapsed;
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void MyOptionsChoice_Apply(object sender, EventArgs e)
        {
            OptionsChanged = true;
            int errorCode = 0;
            bool ok = false;
            // Options without a Format send only index 0. Any other choice sends nothing, so ok
            // stays false and the generic error popup appears.
            if (CurrentEditedOption.BaseOption.Format == null)
            {
                if (MyOptionsChoice.SelectedIndex == 0)
                {
                    // language
                    ok = MSRMCU5.Instance.setOption(CurrentEditedOption.BaseOption.isAdmin ? 'A' : 'U', (byte)CurrentEditedOption.BaseOption.OptionNumber, MyOptionsChoice.SelectedIndex, out errorCode);
                }
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.Switch)
            {
                // For a Switch, the local value changes only after the controller accepts it.
                ok = MSRMCU5.Instance.setOption(CurrentEditedOption.BaseOption.isAdmin ? 'A' : 'U', (byte)CurrentEditedOption.BaseOption.OptionNumber, MyOptionsChoice.SelectedIndex, out errorCode);
                if (ok)
                {
                    CurrentEditedOption.Value = MyOptionsChoice.SelectedIndex;
                }
            }
            else
            {
                // For other choices, the local value is set before sending.
                CurrentEditedOption.Value = MyOptionsChoice.SelectedIndex;
                ok = MSRMCU5.Instance.setOption(CurrentEditedOption.BaseOption.isAdmin ? 'A' : 'U', (byte)CurrentEditedOption.BaseOption.OptionNumber, MyOptionsChoice.SelectedIndex, out errorCode);

            }
            GridLoadOptions.Visibility = MyOptionsChoice.Visibility = Visibility.Collapsed;
            if (ok)
                UpdateOptionsAfterChange(CurrentEditedOption);
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
            // A known error code shows its own popup. When ok is also false, the generic popup
            // follows, so two can appear.
            if (errorCode == 833)
            {
                ShowErrorPopup?.Invoke(this, new ShowErrorPopupEventArgs(GuiHelper.GetString("NoChangeOfCurrentInterface")));
            }
            else if (errorCode == 800)
            {
                ShowErrorPopup?.Invoke(this, new ShowErrorPopupEventArgs(GuiHelper.GetString("MCU5NotinSelect")));
            }
            else if (errorCode == 826)
            {
                ShowErrorPopup?.Invoke(this, new ShowErrorPopupEventArgs(GuiHelper.GetString("MCU5OutOfRange")));
            }
            if (!ok)
            {
                ShowErrorPopup?.Invoke(this, new ShowErrorPopupEventArgs(GuiHelper.GetString("ErrorSettingMCU5Option")));
            }
        }


        private void OptionsInfoText_Done(object sender, EventArgs e)
        {
            GridLoadOptions.Visibility = OptionsInfoText.Visibility = Visibility.Collapsed;
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        private void NewDoubleValue_Apply(object sender, EventArgs e)
        {
            OptionsChanged = true;
            int result = 0;
            if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.speed)
            {
                // Inverse of the limits in ShowEditOption: the display unit goes back to m/s, is
                // divided by Factor, multiplied by Divisor and truncated to int. With Factor 1 and
                // Divisor 10, 5.5 m/s gives 55.
                result = (int)(SpeedValue.GetValue(NewDoubleValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, SpeedValue.UnitType.ms) / CurrentEditedOption.BaseOption.Format.Factor * CurrentEditedOption.BaseOption.Format.Divisor);
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.grade)
            {
                result = (int)(ElevationValue.GetValue(NewDoubleValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentElevationUnit, ElevationValue.ElevationUnitEnum.Percent) / CurrentEditedOption.BaseOption.Format.Factor * CurrentEditedOption.BaseOption.Format.Divisor);
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.weight)
            {
                result = (int)(WeightValue.GetValue(NewDoubleValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentWeightUnit, WeightValue.WeightUnitEnum.kg) / CurrentEditedOption.BaseOption.Format.Factor * CurrentEditedOption.BaseOption.Format.Divisor);
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.integer)
            {
                result = (int)(NewDoubleValue.CurrentValue.Value / CurrentEditedOption.BaseOption.Format.Factor * CurrentEditedOption.BaseOption.Format.Divisor);
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.length)
            {
                // Half a Step in metres is added before truncation. This rounds to the nearest raw
                // unit when one raw unit equals one Step. Example with Factor 100, Divisor 1 and
                // Step 100: 149 m gives 1 and 150 m gives 2.
                result = (int)((DistanceValue.GetValue(NewDoubleValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, DistanceValue.DistanceUnitEnum.m) + CurrentEditedOption.BaseOption.Format.Step / 2f) / CurrentEditedOption.BaseOption.Format.Factor * CurrentEditedOption.BaseOption.Format.Divisor);
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.time)
            {
                // Time values are sent as entered, with no Factor or Divisor.
                result = (int)NewDoubleValue.CurrentValue.Value;
            }
            CurrentEditedOption.Value = result;
            int errorCode;
            MSRMCU5.Instance.setOption(CurrentEditedOption.BaseOption.isAdmin ? 'A' : 'U', (byte)CurrentEditedOption.BaseOption.OptionNumber, result, out errorCode);
            // The row with the same OptionNumber is redrawn at once, and the first match ends the
            // search.
            foreach (OptionsLine ol in MyOptions.Children)
            {
                if (ol.MyMCU5Option != null && ol.MyMCU5Option.BaseOption != null && ol.MyMCU5Option.BaseOption.OptionNumber == CurrentEditedOption.BaseOption.OptionNumber)
                {
                    ol.SetOption(CurrentEditedOption, PasswordSetManufacturer);
                    break;
                }
            }
            UpdateOptionsAfterChange(CurrentEditedOption);
            GridLoadOptions.Visibility = NewDoubleValue.Visibility = Visibility.Collapsed;
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        /// <summary>
        /// Re-reads value, minimum and maximum from the controller for every option listed in
        /// SideEffectsAdmin and SideEffectsUser.
        /// </summary>
        private void UpdateOptionsAfterChange(MCU5Option op)
        {
            GridLoadOptions.Visibility = GridApplyingChanged.Visibility = Visibility.Visible;
            // Runs on a worker thread and updates only the CurrentMCU5Options model. Visible rows
            // are not redrawn here.
            Task.Run(async () =>
            {
                DateTime start = DateTime.Now;
                // relaod typ
                if (op.BaseOption != null)
                {
                    foreach (int no in op.BaseOption.SideEffectsAdmin)
                    {
#if LEGACY_VERSION // another version's option addresses: MCU5Option.BaseOptionAdress and MCU5OptionBase.Type stand nowhere, the address goes unused
                        MCU5Option.BaseOptionAdress address = new MCU5Option.BaseOptionAdress();
                        // The lookup key is "A" plus the three-digit number, e.g. 7 gives "A007".
                        // A number missing from CurrentMCU5Options throws inside the task.
                        switch (OptionsManagementMCU5.GetInstance.CurrentMCU5Options["A" + no.ToString("000")].BaseOption.Type)
                        {
                            case BaseOption.MCU5VarType.mbool:
                                break;
                            case BaseOption.MCU5VarType.muint8:
                                address.variableType = 20;
                                break;
                            case BaseOption.MCU5VarType.muint16:
                                address.variableType = 21;
                                break;
                            case BaseOption.MCU5VarType.mint16:
                                address.variableType = 21;
                                break;
                            case BaseOption.MCU5VarType.muint32:
                                address.variableType = 22;
                                break;
                            case BaseOption.MCU5VarType.mint32:
                                address.variableType = 22;
                                break;
                            case BaseOption.MCU5VarType.mfloat:
                                address.variableType = 23;
                                break;
                            default:
                                break;
                        }
#endif
                        OptionsManagementMCU5.CancelToken tElementToken = new OptionsManagementMCU5.CancelToken();
                        OptionsManagementMCU5.GetInstance.GetOptionBase(OptionsManagementMCU5.GetInstance.CurrentMCU5Options["A" + no.ToString("000")].BaseOption, tElementToken, out int value, out int min, out int max);
                        OptionsManagementMCU5.GetInstance.CurrentMCU5Options["A" + no.ToString("000")].MinValue = min;
                        OptionsManagementMCU5.GetInstance.CurrentMCU5Options["A" + no.ToString("000")].MaxValue = max;
                        OptionsManagementMCU5.GetInstance.CurrentMCU5Options["A" + no.ToString("000")].Value = value;
                    }
                    foreach (int no in op.BaseOption.SideEffectsUser)
                    {
                        // change this also in the options overview (wich is read only before)
#if LEGACY_VERSION // as above: the option address of another version
                        MCU5Option.BaseOptionAdress address = new MCU5Option.BaseOptionAdress();
                        switch (OptionsManagementMCU5.GetInstance.CurrentMCU5Options["U" + no.ToString("000")].BaseOption.Type)
                        {
                            case BaseOption.MCU5VarType.mbool:
                                break;
                            case BaseOption.MCU5VarType.muint8:
                                address.variableType = 20;
                                break;
                            case BaseOption.MCU5VarType.muint16:
                                address.variableType = 21;
                                break;
                            case BaseOption.MCU5VarType.mint16:
                                address.variableType = 21;
                                break;
                            case BaseOption.MCU5VarType.muint32:
                                address.variableType = 22;
                                break;
                            case BaseOption.MCU5VarType.mint32:
                                address.variableType = 22;
                                break;
                            case BaseOption.MCU5VarType.mfloat:
                                address.variableType = 23;
                                break;
                            default:
                                break;
                        }
#endif
                        OptionsManagementMCU5.CancelToken tElementToken = new OptionsManagementMCU5.CancelToken();
                        OptionsManagementMCU5.GetInstance.GetOptionBase(OptionsManagementMCU5.GetInstance.CurrentMCU5Options["U" + no.ToString("000")].BaseOption, tElementToken, out int value, out int min, out int max);
                        OptionsManagementMCU5.GetInstance.CurrentMCU5Options["U" + no.ToString("000")].MinValue = min;
                        OptionsManagementMCU5.GetInstance.CurrentMCU5Options["U" + no.ToString("000")].MaxValue = max;
                        OptionsManagementMCU5.GetInstance.CurrentMCU5Options["U" + no.ToString("000")].Value = value;


                    }
                }
                // No refresh to fast to recognice loading
                DateTime end = DateTime.Now;
                TimeSpan duration = end.Subtract(start);
                double d = duration.TotalMilliseconds;
                // The applying overlay stays at least 1 s, so a 300 ms re-read is followed by a
                // 700 ms wait.
                if ((int)d < 1000)
                    await Task.Delay(1000 - (int)d);
                this.Dispatcher.InvokeAsync(() =>
                {
                    GridLoadOptions.Visibility = GridApplyingChanged.Visibility = Visibility.Collapsed;
                });
            });
        }

        private void NewDoubleValue_AbortInput(object sender, EventArgs e)
        {
            GridLoadOptions.Visibility = NewDoubleValue.Visibility = Visibility.Collapsed;
            CurrentEditedOption = null;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
        }

        /// <summary>
        /// Releasing the Stop key raises Done even while a popup is open.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            foreach (KeyboardKeyChangedEventArgs.KeyEvent key in er.ChangedKeys)
            {
                if (!key.IsDown && key.Key == KeyboardKey.Stop && Done != null)
                {
                    Done(this, new EventArgs());
                }
            }
        }

        public void Press(Point p)
        {
            // While options load from the device, every press is ignored.
            if (GridLoadOptionsFromDevice.Visibility == Visibility.Visible)
            {
                return;
            }
            // PressTime is stamped only for presses on the Category label. Any other press sets
            // MaxValue, so the span measured in Release is negative.
            if (GuiHelper.IsPointInControl(p, Category))
            {
                PressTime = DateTime.Now;
            }
            else
            {
                PressTime = DateTime.MaxValue;
            }

            // PressTimeLicense is stamped on every press while the LicenseKey button is visible,
            // not only on presses that hit it.
            if (LicenseKey.Visibility == Visibility.Visible)
            {
                PressTimeLicense = DateTime.Now;
            }
            else
            {
                PressTimeLicense = DateTime.MaxValue;
            }
            if (EnterPassword.Visibility == Visibility.Visible)
            {
                EnterPassword.Press(p);
            }
            else if (MySelectOptionsToLoad.Visibility == Visibility.Visible)
            {
                MySelectOptionsToLoad.Press(p);
            }
            else if (MyLoadOptions.Visibility == Visibility.Visible)
            {
                MyLoadOptions.Press(p);
            }
            else if (GridExport.Visibility == Visibility.Visible)
            {
                if (GuiHelper.IsPointInControl(p, MyFileNameExportOrPrint))
                {
                    MyFileNameExportOrPrint.Press(p);
                }
            }
            else if (MyOptionsStrings.Visibility == Visibility.Visible)
            {
                MyOptionsStrings.Press(p);
            }
            else if (MyOptionDateTime.Visibility == Visibility.Visible)
            {
                MyOptionDateTime.Press(p);
            }
            else if (MyOptionsChoice.Visibility == Visibility.Visible)
            {
                MyOptionsChoice.Press(p);
            }
            else if (OptionsInfoText.Visibility == Visibility.Visible)
            {
                return;
            }
            else if (NewDoubleValue.Visibility == Visibility.Visible)
            {
                return;
            }
            else
            {
                if (GuiHelper.IsPointInControl(p, MyCategory) && SearchBox.Visibility != Visibility.Visible)
                {
                    MyCategory.Press(p);
                    lock (GuiHelper.HoverElementLock)
                    {
                        GuiHelper.HoverElement.Visibility = Visibility.Collapsed;
                    }
                }
                if (GuiHelper.IsPointInControl(p, MyOptionsContainer))
                {
                    lock (GuiHelper.HoverElementLock)
                    {
                        GuiHelper.HoverElement.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        public async void Release(Point p)
        {
            // While the load overlay shows, its Abort button is the only target. It sets the flag
            // on the token handed to OptionsManagementMCU5.Reset.
            if (GridLoadOptionsFromDevice.Visibility == Visibility.Visible)
            {
                if (GuiHelper.IsPointInControl(p, bAbortLoadFromDevice))
                {
                    tokenCancelLoadFromDevice.CancelRequested = true;
                }
            }
            else if (MyCategory.IsExpanded && !GuiHelper.IsPointInControl(p, MyCategory))
            {
                MyCategory.Reduce();
            }
            else if (MyLicense.Visibility == Visibility.Visible)
            {
                MyLicense.Release(p);
            }
            else
            {
                if (GuiHelper.IsPointInControl(p, Category))
                {
                    var now = DateTime.Now;
                    var test = now.Subtract(PressTime);
                    // Holding the Category label for more than 5 s and releasing on it calls
                    // ExitWindowsEx with flags 0, which logs off the Windows session.
                    if (test.TotalSeconds > 5d)
                    {
                        NativeMethods.ExitWindowsEx(0, 0);
                    }
                    now = DateTime.Now;
                    TimeSpan ts = now.Subtract(LastHiddenButtonPressed);
                    // Taps on Category within 1 s of the previous one raise the count. A slower
                    // tap restarts it at 1, and a release anywhere else clears it to 0.
                    if (ts.TotalSeconds < 1)
                    {
                        CountHiddenButtonPressed = CountHiddenButtonPressed + 1;
                        LastHiddenButtonPressed = DateTime.Now;
                    }
                    else
                    {
                        CountHiddenButtonPressed = 1;
                        LastHiddenButtonPressed = DateTime.Now;
                    }
                }
                else
                {
                    CountHiddenButtonPressed = 0;
                    LastHiddenButtonPressed = DateTime.MinValue;
                }
                // Popups are checked in stacking order, and only the first visible one gets the
                // release.
                if (EnterPassword.Visibility == Visibility.Visible)
                {
                    EnterPassword.Release(p);
                }
                else if (GuiHelper.IsPointInControl(p, DeleteSearch) && SearchBox.Visibility == Visibility.Visible)
                {
                    SetSearchString("", true);
                }
                else if (GridLoadOptionsSettings.Visibility == Visibility.Visible)
                {
                    MySelectOptionsToLoad.Release(p);
                }
                else if (MyLoadOptions.Visibility == Visibility.Visible)
                {
                    MyLoadOptions.Release(p);
                }
                else if (GridExportResult.Visibility == Visibility.Visible)
                {
                    if (GuiHelper.IsPointInControl(p, bExportResult) && bExportResult.Visibility == Visibility.Visible)
                    {
                        GridLoadOptions.Visibility = GridExportResult.Visibility = Visibility.Collapsed;
                        MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
                    }
                }
                else if (GridExport.Visibility == Visibility.Visible)
                {
                    if (GuiHelper.IsPointInControl(p, MyFileNameExportOrPrint))
                    {
                        MyFileNameExportOrPrint.Release(p);
                    }
                }
                else if (MyOptionsStrings.Visibility == Visibility.Visible)
                {
                    MyOptionsStrings.Release(p);
                }
                else if (MyOptionDateTime.Visibility == Visibility.Visible)
                {
                    MyOptionDateTime.Release(p);
                }
                else if (MyOptionsChoice.Visibility == Visibility.Visible)
                {
                    MyOptionsChoice.Release(p);
                }
                else if (OptionsInfoText.Visibility == Visibility.Visible)
                {
                    OptionsInfoText.Release(p);
                }
                else if (NewDoubleValue.Visibility == Visibility.Visible)
                {
                    NewDoubleValue.Release(p);
                }
                else if (GuiHelper.IsPointInControl(p, MyCategory) && SearchBox.Visibility != Visibility.Visible)
                {
                    MyCategory.Release(p);
                }
                else if (GuiHelper.IsPointInControl(p, MyOptionsContainer))
                {
                    Point tt = new Point(0, 0);
                    Point tPPos = MyOptionsContainer.TransformToVisual(Application.Current.MainWindow).Transform(tt);
                    // Transform returns scaled window coordinates, so dividing by
                    // GuiHelper.ScaleFactor brings them to the units of p.
                    tPPos.X = tPPos.X / GuiHelper.ScaleFactor;
                    tPPos.Y = tPPos.Y / GuiHelper.ScaleFactor;
                    // tPPos.Y is the container top in the units of p, and 67 equals the
                    // ScrollViewer's top margin in the XAML. Each row is taken as 72 units tall.
                    // Example: a top of 100 gives 167. A release at y 200 with no scroll misses
                    // row 0 and hits row 1, because 200 < 239.
                    int initOfset = (int)tPPos.Y + 67;

                    for (int i = 0; i < MyOptions.Children.Count; i++)
                    {
                        // The scroll offset is added so the press maps to content coordinates. The
                        // first row whose bottom lies below the press receives it. A collapsed row
                        // ends the search with no action.
                        if (p.Y + (int)MyOptionsContainer.VerticalOffset < initOfset)
                        {
                            OptionsLine oc = (OptionsLine)MyOptions.Children[i];
                            if (oc.Visibility != Visibility.Visible)
                                break;
                            oc.Release(p);
                            break;
                        }
                        else
                        {
                            initOfset += 72;
                        }
                    }
                }
                else if (GuiHelper.IsPointInControl(p, Export))
                {
                    // When IsPC6 is true, a save dialog picks the PDF and the option file goes
                    // beside it with ".cco" in place of ".pdf". Otherwise the on-screen file-name
                    // popup is used and the files go to the USB stick.
                    if (OptionsManagement.GetInstance.IsPC6())
                    {
                        string filter = @"pdf files (*.pdf)|*.pdf";
                        string resultFilename = GuiHelper.SelectSaveFile(filter, DateTime.Now.ToString("yyyyMMdd") + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_" + GuiHelper.GetString("Options").ToLower());
                        if (resultFilename != null)
                        {
                            FileInfo resultfileOPT = new FileInfo(resultFilename.Replace(".pdf", ".cco"));
                            if (!await ExportAndPrint(new FileInfo(resultFilename), resultfileOPT, false))
                            {
                                ExportResultText.Text = GuiHelper.GetString("ErrorOccured");
                            }
                            GridExport.Visibility = Visibility.Collapsed;
                            GridLoadOptions.Visibility = GridExportResult.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        MyFileNameExportOrPrint.Reset();
                        // The suggested name joins a timestamp, the device type, the model name
                        // from option 101, the serial from option 103 and the localised word for
                        // options.
                        MyFileNameExportOrPrint.SetValues(GuiHelper.GetString("PleaseInsertFileName"), DateTime.Now.ToString("yyyyMMdd_HH-mm") + "_quasano_" + (OptionsManagement.IsTreadmill ? "treadmill_" : (OptionsManagement.IsBicycleErgometer ? "bicycle_" : "ladder_")) + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_" + GuiHelper.GetString("Options").ToLower(), ".cco");
                        GridLoadOptions.Visibility = GridExport.Visibility = Visibility.Visible;
                    }
                }
                else if (GuiHelper.IsPointInControl(p, Import))
                {
                    if (OptionsManagement.GetInstance.IsPC6())
                    {
                        bool dialogResultOK;
                        string filter = @"cco files (*.cco)|*.cco";
                        string resultFilename = GuiHelper.SelectFile(".cco", filter, out dialogResultOK);
                        if (dialogResultOK && resultFilename != null)
                        {
                            ShowSelectOptionsToLoad(resultFilename);
                        }
                    }
                    else
                    {
                        MyLoadOptions.SetMCU5(true);
                        GridLoadOptions.Visibility = MyLoadOptions.Visibility = Visibility.Visible;
                    }
                }
                else if (GuiHelper.IsPointInControl(p, Lock2))
                {
                    // Asks for the manufacturer password in manufacturer mode and the owner
                    // password otherwise. Once the matching flag is set, the lock does nothing.
                    if ((!PasswordSetManufacturer && IsManufacturer) || (!PasswordSetOwner && !IsManufacturer))
                    {
                        PWMode = IsManufacturer ? OptionsManagement.PasswortMode.Manufacturer : OptionsManagement.PasswortMode.Owner;
                        EnterPassword.CurrentValueString = "";
                        EnterPassword.CurrentValueString = "";
                        if (!PasswordSetManufacturer && IsManufacturer)
                        {
                            EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.Manufacturer, "", false);
                        }
                        else
                        {
                            EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.Owner, "", false);
                        }
                        GridLoadOptions.Visibility = EnterPassword.Visibility = Visibility.Visible;
                        MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
                    }
                }
                else if (GuiHelper.IsPointInControl(p, LicenseKey) && LicenseKey.IsVisible)
                {
                    // In create-licence mode the button reuses the file-name popup to ask for a
                    // serial, with an empty extension.
                    if (MyCreateLicenseModeEnabled)
                    {
                        MyFileNameExportOrPrint.Reset();
                        MyFileNameExportOrPrint.SetValues(GuiHelper.GetString("PleaseEnterSerialForLicence"), "", "");
                        GridLoadOptions.Visibility = GridExport.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (License.LicenseCreationPossible)
                        {
                            var now = DateTime.Now;
                            var test = now.Subtract(PressTimeLicense);
                            // Holding longer than 5 s switches to create-licence mode instead of
                            // opening the licence import.
                            if (test.TotalSeconds > 5d)
                            {
                                SetCreateLicenseMode(true);
                            }
                            else
                            {
                                MyLicense.Reset();
                                GridLoadOptions.Visibility = MyLicense.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            MyLicense.Reset();
                            GridLoadOptions.Visibility = MyLicense.Visibility = Visibility.Visible;
                        }
                    }
                }
                else if (GuiHelper.IsPointInControl(p, OK))
                {
                    // Copies the default weight (option 205) and default sex (option 206) into the
                    // current user data. For sex, index 1 maps to male, 0 to female and anything
                    // else to not declared.
                    DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = new WeightValue(((OptionDouble)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DefaultWeight_205, typeof(OptionDouble))).Value);
                    int norsD = ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DefaultSex_206, typeof(OptionSelection))).SelectedIndex;
                    DisplayOptionsManagement.UserData tUT = DisplayOptionsManagement.GetInstance.CurrentUserData;
                    tUT.CurrentSex = norsD == 1 ? DisplayOptionsManagement.UserData.Sex.Male : (norsD == 0 ? DisplayOptionsManagement.UserData.Sex.
                        Female : DisplayOptionsManagement.UserData.Sex.Diverse);

                    // FireChanged is skipped when IsParaControl(false) is true.
                    if (!OptionsManagement.GetInstance.IsParaControl(false))
                    {
                        DisplayOptionsManagement.GetInstance.CurrentUserData.FireChanged();
                    }
                    // The controller options are re-read and the settings saved only when
                    // something was edited or imported since the last Reset.
                    if (OptionsChanged && MSRInterface.GetInstance is MSRMCU5)
                    {
                        MSRMCU5.Instance.GetMCU5Options();
                    }
                    if (OptionsChanged)
                        OptionsManagement.GetInstance.Save();
                    if (RestartNecessary)
                    {
                        if (ShowShutdown != null)
                            ShowShutdown(this, new EventArgs());
                    }
                    else
                    {
                        if (Done != null)
                            Done(this, new EventArgs());
                    }
                }
            }
        }

        public event EventHandler BreakOut;
        public event PropertyChangedEventHandler PropertyChanged;

        public void Reset(bool ismanufacturer)
        {
            IsManufacturer = ismanufacturer;
            Reset();
        }

        /// <summary>
        /// Each reload gets a fresh CancelToken, so an abort affects only this load. An exception
        /// from the reload is ignored, and the overlay is hidden afterwards in every case.
        /// </summary>
        private void ReloadOptions()
        {

            GridLoadOptions.Visibility = MyLoadOptions.Visibility = GridLoadOptionsFromDevice.Visibility = Visibility.Visible;
            tokenCancelLoadFromDevice = new OptionsManagementMCU5.CancelToken();
            tLoadOptions.Text = GuiHelper.GetString("LoadOptions");
            txOfY.Text = GuiHelper.GetString("Init");
            Task.Run(() =>
            {
                try
                {
                    OptionsManagementMCU5.GetInstance.Reset(tokenCancelLoadFromDevice);
                }
                catch (Exception ex)
                {

                }
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MyCategory.Reset();
                    MyLoadOptions.Visibility = GridLoadOptions.Visibility = GridLoadOptionsFromDevice.Visibility = Visibility.Collapsed;
                }));
            });
        }

        public void Reset()
        {
            GridLoadOptions.Visibility = OptionsInfoText.Visibility = NewDoubleValue.Visibility = MyOptionsChoice.Visibility = MyOptionsStrings.Visibility = EnterPassword.Visibility = Visibility.Collapsed;
            GridLoadOptions.Visibility = GridApplyingChanged.Visibility = Visibility.Collapsed;
            // The device load starts before the remaining state below is cleared and runs in the
            // background meanwhile.
            ReloadOptions();
            SetCreateLicenseMode(false);
            SetSearchString("", false);
            OptionsChanged = false;
            RestartNecessary = false;
            // Both passwords are dropped on every reset.
            PasswordSetOwner = PasswordSetManufacturer = false;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = true;
            CurrentEditedOption = null;
            MySelectOptionsToLoad.SetAccess(PasswordSetOwner, PasswordSetManufacturer, false);
            Lock2.Background = (ImageBrush)Resources["BigLockClosed"];
            EnterPassword.CurrentValueString = "";
            TextLock2.Text = "";
        }


        /// <summary>
        /// Fills the pooled OptionsLine rows. With filterOnly false it rebuilds OptionsToShow from
        /// the current category. With true it only filters the last built list by
        /// CurrentSearchString.
        /// </summary>
        private void ActView(bool filterOnly)
        {
            int i = 0;
            foreach (OptionsLine fi2 in MyOptions.Children)
            {
                fi2.Visibility = Visibility.Collapsed;
                fi2.Reset();
            }
            int cou = OptionsManagementMCU5.GetInstance.GetOptionsCount();
            // The pool holds one row more than the option count, leaving room for the serial
            // entry.
            cou++;
            while (MyOptions.Children.Count < cou)
            {
                OptionsLine fi = new OptionsLine();
                fi.Margin = new Thickness(0, 5, 0, 0);
                fi.ChangeValueRequested += Line_ChangeValueRequested;
                fi.ShowInfoRequested += Line_ShowInfoRequested;
                fi.Visibility = Visibility.Collapsed;
                MyOptions.Children.Add(fi);
            }
            if (!filterOnly)
            {
                OptionsToShow.Clear();
                bool serialadded = false;
                foreach (MCU5Option mo in OptionsManagementMCU5.GetInstance.CurrentMCU5Options.Values)
                {
                    // The serial entry goes before the first option numbered above 10, and only in
                    // the all-categories view or a category with an empty Id. Its position follows
                    // the enumeration order of CurrentMCU5Options.
                    if (mo.BaseOption.OptionNumber > 10 && !serialadded)
                    {
                        if ((CurrentCategory.Id == "" || CurrentCategory == MCU_VI.Logic.Service.MCU5.Category.CategoryAll))
                        {
                            OptionsToShow.Add(FakeSerialOption);
                        }
                        serialadded = true;
                    }
                    if (mo.BaseOption.CategoryID == CurrentCategory.Id || CurrentCategory == MCU_VI.Logic.Service.MCU5.Category.CategoryAll)
                    {
                        OptionsToShow.Add(mo);
                    }
                }
            }
            foreach (MCU5Option op in OptionsToShow)
            {
                if (filterOnly)
                {
                    // The serial row is matched against a fixed German or English label. Other
                    // rows match on their title in the current language or their option number.
                    // CurrentSearchString is already lower-case.
                    if (op == FakeSerialOption && ((!(DisplayOptionsManagement.GetInstance.CurrentLanguage == DisplayOptionsManagement.Language.de ? "Seriennummer" : "Serial number").ToLower().Contains(CurrentSearchString))))
                    {
                        continue;
                    }
                    else if (op != FakeSerialOption && ((!(op.BaseOption.Titles.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? op.BaseOption.Titles[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "").ToLower().Contains(CurrentSearchString))) && !op.BaseOption.OptionNumber.ToString().Contains(CurrentSearchString))
                    {
                        continue;
                    }
                }
                OptionsLine l = (OptionsLine)MyOptions.Children[i++];
                l.Margin = new Thickness(0, 5, 0, 0);
                l.SetOption(op, PasswordSetManufacturer);
                l.Visibility = Visibility.Visible;
            }

            // The first row gets no top margin.
            if (MyOptions.Children.Count > 0 && MyOptions.Children[0] is OptionsLine)
            {
                ((OptionsLine)MyOptions.Children[0]).Margin = new Thickness(0);
            }
        }


        private void Line_ShowInfoRequested(object sender, EventArgs e)
        {
            string opInfo = "";
            if (((OptionsLine)sender).MyMCU5Option.BaseOption != null && ((OptionsLine)sender).MyMCU5Option.BaseOption.Format != null && ((OptionsLine)sender).MyMCU5Option.BaseOption.Format.Dimension.DimensionType != MCU5Dimension.Dimensions.Switch && ((OptionsLine)sender).MyMCU5Option.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.tableIndex)
            {
                DisplayOptionsManagement.Language lang = DisplayOptionsManagement.GetInstance.CurrentLanguage;
                // When the current language is missing, the first language is used. A tableIndex
                // option with an empty Dictionary returns here and no info popup opens.
                if (!((OptionsLine)sender).MyMCU5Option.BaseOption.Dictionary.ContainsKey(lang))
                {
                    if (((OptionsLine)sender).MyMCU5Option.BaseOption.Dictionary.Count > 0)
                        lang = ((OptionsLine)sender).MyMCU5Option.BaseOption.Dictionary.Keys.First();
                    else
                        return;
                }
                foreach (int no in ((OptionsLine)sender).MyMCU5Option.BaseOption.Dictionary[lang].Keys)
                {
                    opInfo = opInfo + ((OptionsLine)sender).MyMCU5Option.BaseOption.Dictionary[lang][no] + Environment.NewLine;
                }
            }
            // The serial row shows the controller's current serial text as its value.
            if (((OptionsLine)sender).MyMCU5Option == FakeSerialOption)
            {
                opInfo = "";
                string header = "";
                OptionsInfoText.SetText(header, opInfo, MSRMCU5.Instance.CurrentSerialText, "");
                GridLoadOptions.Visibility = OptionsInfoText.Visibility = Visibility.Visible;
                return;
            }
            opInfo = ((OptionsLine)sender).MyMCU5Option.BaseOption.GetDefaultInfo(DisplayOptionsManagement.GetInstance.CurrentLanguage);

            string Opheader = ((OptionsLine)sender).MyMCU5Option.BaseOption.GetHeaderOrDefault(DisplayOptionsManagement.GetInstance.CurrentLanguage);
            OptionsInfoText.SetText(Opheader, opInfo, ((OptionsLine)sender).MyMCU5Option.GetValueString(), "");
            GridLoadOptions.Visibility = OptionsInfoText.Visibility = Visibility.Visible;
        }



        private void Line_ChangeValueRequested(object sender, EventArgs e)
        {
            CurrentEditedOption = ((OptionsLine)sender).MyMCU5Option;
            OptionToEditIsDirectionForward = false;
            OptionToEditIsDirectionReverse = false;
            ShowEditOption();
        }

        /// <summary>
        /// Opens the editor matching the option's dimension, or asks for a password first. It does
        /// nothing while the load selection or password popup is up, so popups cannot stack.
        /// </summary>
        private void ShowEditOption()
        {
            if (GridLoadOptionsSettings.Visibility == Visibility.Visible || EnterPassword.Visibility == Visibility.Visible)
                return;
            MyOptionsContainer.IsHitTestVisible = MyCategory.IsHitTestVisible = false;
            // The serial row and admin options need a password until PasswordSetOwner is true.
            // CurrentEditedOption stays set, so EnterPassword_Apply resumes this edit afterwards.
            if (CurrentEditedOption == FakeSerialOption && !PasswordSetOwner)
            {
                PWMode = OptionsManagement.PasswortMode.Manufacturer;
                EnterPassword.SetPasswordMode(PWMode, "", false);
                EnterPassword.CurrentValueString = "";
                GridLoadOptions.Visibility = EnterPassword.Visibility = Visibility.Visible;
                return;
            }
            else if (CurrentEditedOption != FakeSerialOption || !PasswordSetOwner)
            {
                if (CurrentEditedOption.BaseOption.isAdmin && !PasswordSetOwner)
                {
                    PWMode = OptionsManagement.PasswortMode.Manufacturer;
                    EnterPassword.SetPasswordMode(PWMode, "", false);
                    EnterPassword.CurrentValueString = "";
                    GridLoadOptions.Visibility = EnterPassword.Visibility = Visibility.Visible;
                    return;
                }
            }
            if (CurrentEditedOption == FakeSerialOption)
            {
                // Uses this control's own Visibility, so the editor appears only while the screen
                // itself is visible.
                GridLoadOptions.Visibility = this.Visibility;
                MyOptionsStrings.Reset();
                MyOptionsStrings.Visibility = this.Visibility;
                MyOptionsStrings.SetOption(FakeSerialOption);
            }
            else if (CurrentEditedOption.BaseOption.Format == null)
            {
                GridLoadOptions.Visibility = MyOptionsChoice.Visibility = this.Visibility;
                MyOptionsChoice.SetOption(CurrentEditedOption);
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.speed)
            {
                NewDoubleValue.SetTimeMode(false);
                GridLoadOptions.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.StepWidthString = "";
                // The limits are raw * Factor / Divisor in m/s, converted to the current speed
                // unit and rounded to two places. Example with Factor 1 and Divisor 10: raw 55
                // shows as 5.5 m/s.
                NewDoubleValue.MinValue = Math.Round(SpeedValue.GetValue(CurrentEditedOption.MinValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, SpeedValue.UnitType.ms, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), 2);
                NewDoubleValue.MaxValue = Math.Round(SpeedValue.GetValue(CurrentEditedOption.MaxValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, SpeedValue.UnitType.ms, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), 2);
                NewDoubleValue.DecimalDigits = 1;
                NewDoubleValue.HeaderString = CurrentEditedOption.BaseOption.Titles.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? CurrentEditedOption.BaseOption.Titles[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
                NewDoubleValue.UnitString = SpeedValue.GetCurrentUnitString();
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.grade)
            {
                NewDoubleValue.SetTimeMode(false);
                GridLoadOptions.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.StepWidthString = "";
                NewDoubleValue.MinValue = Math.Round(ElevationValue.GetValue(CurrentEditedOption.MinValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, ElevationValue.ElevationUnitEnum.Percent, DisplayOptionsManagement.GetInstance.CurrentElevationUnit), 2);
                NewDoubleValue.MaxValue = Math.Round(ElevationValue.GetValue(CurrentEditedOption.MaxValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, ElevationValue.ElevationUnitEnum.Percent, DisplayOptionsManagement.GetInstance.CurrentElevationUnit), 2);
                NewDoubleValue.DecimalDigits = 1;
                NewDoubleValue.HeaderString = CurrentEditedOption.BaseOption.Titles.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? CurrentEditedOption.BaseOption.Titles[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
                NewDoubleValue.UnitString = ElevationValue.GetCurrentUnitString();

            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.weight)
            {
                NewDoubleValue.SetTimeMode(false);
                GridLoadOptions.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.StepWidthString = "";
                NewDoubleValue.MinValue = Math.Round(CurrentEditedOption.MinValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, 2);
                NewDoubleValue.MaxValue = Math.Round(CurrentEditedOption.MaxValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, 2);
                NewDoubleValue.DecimalDigits = 1;
                NewDoubleValue.HeaderString = CurrentEditedOption.BaseOption.Titles.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? CurrentEditedOption.BaseOption.Titles[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
                NewDoubleValue.UnitString = WeightValue.GetCurrentUnitString();

            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.integer)
            {
                NewDoubleValue.SetTimeMode(false);
                NewDoubleValue.StepWidthString = "";
                NewDoubleValue.MinValue = Math.Round(CurrentEditedOption.MinValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, 2);
                NewDoubleValue.MaxValue = Math.Round(CurrentEditedOption.MaxValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, 2);
                GridLoadOptions.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.HeaderString = CurrentEditedOption.BaseOption.Titles.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? CurrentEditedOption.BaseOption.Titles[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
                NewDoubleValue.UnitString = "";
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.length)
            {
                NewDoubleValue.SetTimeMode(false);
                // The step-width hint is shown in the current distance unit without decimals.
                NewDoubleValue.StepWidthString = "(" + GuiHelper.GetString("MCU5OptionStepWidth") + " " + DistanceValue.GetValue((double)CurrentEditedOption.BaseOption.Format.Step, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit).ToString("N0") + ")";
                NewDoubleValue.MinValue = Math.Round(DistanceValue.GetValue(CurrentEditedOption.MinValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit), 2);
                NewDoubleValue.MaxValue = Math.Round(DistanceValue.GetValue(CurrentEditedOption.MaxValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit), 2);
                GridLoadOptions.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.HeaderString = CurrentEditedOption.BaseOption.Titles.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? CurrentEditedOption.BaseOption.Titles[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
                NewDoubleValue.UnitString = DistanceValue.GetCurrentUnitString();
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.Switch)
            {
                GridLoadOptions.Visibility = MyOptionsChoice.Visibility = this.Visibility;
                MyOptionsChoice.SetOption(CurrentEditedOption);
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.tableIndex)
            {
                GridLoadOptions.Visibility = MyOptionsChoice.Visibility = this.Visibility;
                MyOptionsChoice.SetOption(CurrentEditedOption);
            }
            else if (CurrentEditedOption.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.time)
            {
                NewDoubleValue.SetTimeMode(true);
                NewDoubleValue.StepWidthString = "";
                NewDoubleValue.MinValue = Math.Round(CurrentEditedOption.MinValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, 2);
                NewDoubleValue.MaxValue = Math.Round(CurrentEditedOption.MaxValue * CurrentEditedOption.BaseOption.Format.Factor / CurrentEditedOption.BaseOption.Format.Divisor, 2);
                GridLoadOptions.Visibility = NewDoubleValue.Visibility = this.Visibility;
                NewDoubleValue.HeaderString = CurrentEditedOption.BaseOption.Titles.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? CurrentEditedOption.BaseOption.Titles[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
            }
            // Runs after every branch, including the choice and string editors.
            NewDoubleValue.Reset();
        }

        private void MyOptions_PointerPressed(object sender, TouchEventArgs e)
        {
            // Leaves the touch unhandled so it keeps routing.
            e.Handled = false;
        }

        public void SetSearchString(string search, bool UpdateGUI)
        {
            // The check uses the text before lower-casing, so "Ab" after "ab" still redraws.
            if (MyCurrentSearchString == search) { return; }
            MyCurrentSearchString = search.ToLower();
            // Invoke is synchronous. Called on the UI thread, it runs inline.
            this.Dispatcher.Invoke(new Action(() =>
            {
                SearchBox.Visibility = MyCurrentSearchString.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                // Typing a search closes an open category list.
                if (MyCategory.IsExpanded && MyCurrentSearchString.Length > 0)
                {
                    MyCategory.Reduce();
                }
                if (UpdateGUI)
                {
                    ActView(MyCurrentSearchString.Length > 0);
                }
            }));
            // Feeds the SearchString binding in the XAML.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentSearchString"));
        }

        public string CurrentSearchString
        {
            get { return MyCurrentSearchString; }
        }

        private string MyCurrentSearchString = "";

        /// <summary>
        /// Keys go to the first visible input popup. With none open they edit the search string,
        /// and Back removes the last character.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (MyOptionDateTime.Visibility == Visibility.Visible)
            {
                MyOptionDateTime.KeyboardInput(key);
            }
            else if (NewDoubleValue.Visibility == Visibility.Visible)
            {
                NewDoubleValue.KeyboardInput(key);
            }
            else if (MyOptionsStrings.Visibility == Visibility.Visible)
            {
                MyOptionsStrings.KeyboardInput(key);
            }
            else if (EnterPassword.Visibility == Visibility.Visible)
            {
                EnterPassword.KeyboardInput(key);
            }
            else if (GridExport.Visibility == Visibility.Visible)
            {
                MyFileNameExportOrPrint.KeyboardInput(key);
            }
            else
            {
                if (key == Key.Back)
                {
                    if (CurrentSearchString.Length > 0)
                    {
                        SetSearchString(CurrentSearchString.Substring(0, CurrentSearchString.Length - 1), true);
                    }
                }
                else
                {
                    SetSearchString(CurrentSearchString + GuiHelper.GetInputChar(key, false), true);
                }
            }
            // Ctrl+A in create-licence mode marks every row for the licence, whichever popup
            // received the key.
            if (key == Key.A && Keyboard.Modifiers == ModifierKeys.Control && MyCreateLicenseModeEnabled)
            {
                foreach (OptionsLine ol in MyOptions.Children)
                {
                    ol.SetIncludeLicense();
                }
            }
        }

        public void SetCreateLicenseMode(bool enabled)
        {
            MyCreateLicenseModeEnabled = enabled;
            tLicenseKey.Text = GuiHelper.GetString(enabled ? "CreateLicense" : "License");
            foreach (OptionsLine ol in MyOptions.Children)
            {
                ol.EnableLicense(enabled);
            }
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
