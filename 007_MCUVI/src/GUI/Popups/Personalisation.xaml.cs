/*
 * Runs the personalisation popup, which lets the user choose, preview and apply a custom logo,
 * screensaver image and PDF report logo, edit the seven-line report header, and set or reset the
 * owner, unlock and perturbation passwords. Input arrives through KeyboardInput, Press and
 * Release, which first go to an open overlay (the password entry or the report-line editor) and
 * otherwise hit-test the page buttons in Release. Load buttons decode an image, resize it to a
 * fixed size and keep it in a CurrentSelected field for preview. The matching Apply button saves
 * it under the user data "Personalisation" folder and, for a para-control device, streams the file
 * to MSRRemote on a background task. That task reports progress through the UpdateProgress event,
 * which the handler moves back onto the UI thread to drive the progress bar.
 */
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Screens.OptionSettings;
using MCU_VI.GUI.Common;
using MCU_VI.GUI;
using MCU_VI.Logic.Communication.Protocols.Remote;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Update;
using Syncfusion.Pdf.Graphics;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Drawing;
using static MCU_VI.Logic.PersonalisationSettings;
using static MCU_VI.Logic.Service.OptionsManagement;
using MCU_VI.Logic.Control.MSR;
using Font = System.Drawing.Font;
using DrawingColor = System.Drawing.Color;
using DrawingBrushes = System.Drawing.Brushes;
using DrawingImage = System.Drawing.Image;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic for Personalisation.xaml
    /// </summary>
    public partial class Personalisation : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised when the Ok button is released, so the host can close the popup.
        /// </summary>
        public event EventHandler Done;
        /// <summary>
        /// Resized images from the last Load or Reset, kept until the matching Apply button saves
        /// them; while null, that Apply does nothing.
        /// </summary>
        private Bitmap CurrentSelectedLogo = null;
        private Bitmap CurrentSelectedScreensaver = null;
        private Bitmap CurrentSelectedReportLogo = null;

        /// <summary>
        /// Read by the background transfer loop before each chunk, which stops sending once it is
        /// true; each Apply sets it back to false before a new transfer starts.
        /// </summary>
        private bool Abort = false;
        /// <summary>
        /// Raised from the background transfer task, so the subscriber must marshal to the UI
        /// thread itself.
        /// </summary>
        internal event EventHandler<UpdateProgressEventArgs> UpdateProgress;
        /// <summary>
        /// Which password ShowChangePW opened and whether it is a reset; EnterPassword_Apply reads
        /// both to decide between SetCustomPW and ClearPW.
        /// </summary>
        private CustomPWEnum CurrentPWMode = CustomPWEnum.Owner;
        private bool IsResetPW = false;

        /// <summary>
        /// Parameterless delegate type used to pass an anonymous method to Dispatcher.Invoke.
        /// </summary>
        private delegate void VoidDelegate();

        /// <summary>
        /// Wires the overlays and the language handler, fills every text once, and puts the
        /// password entry into EnterNewPW mode with an empty value.
        /// </summary>
        public Personalisation()
        {
            InitializeComponent();

            EnterPassword.CurrentValueString = "";

            // Subscribing to the shared language manager keeps this control referenced by it for
            // as long as the manager lives.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;

            // Called once directly so the texts are filled before the first language change event
            // ever arrives.
            HandleLanguageChanged(this, new EventArgs());

            MyReportLinesEdit.HideSUBFound();

            MyReportLinesEdit.AbortInput += MyReportLinesEdit_AbortInput;
            MyReportLinesEdit.Apply += MyReportLinesEdit_Apply;

            UpdateProgress += Personalisation_UpdateProgress;

            EnterPassword.Apply += EnterPassword_Apply;
            EnterPassword.AbortInput += EnterPassword_AbortInput;

            EnterPassword.CurrentValueString = "";
            EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.EnterNewPW, "");

            // On a para-control device the three password sections are collapsed, and Release then
            // ignores their buttons because each one checks its section's visibility.
            if(OptionsManagement.GetInstance.IsParaControl())
            {
                BOwnerPW.Visibility = BUnlockPW.Visibility = BPerturbationPW.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Closes the password overlay without changing any password and makes the options area
        /// clickable again.
        /// </summary>
        private void EnterPassword_AbortInput(object sender, EventArgs e)
        {
            gEnterPassword.Visibility = EnterPassword.Visibility = Visibility.Collapsed;
            MyOptionsContainer.IsHitTestVisible = true;
        }

        /// <summary>
        /// Handles the password overlay's Apply in two steps. For a change, an Apply in any mode
        /// other than EnterNewPW only switches the control to EnterNewPW and clears the typed
        /// value, and the next Apply stores the new value with SetCustomPW. For a reset, a single
        /// Apply closes the overlay and calls ClearPW.
        /// </summary>
        private void EnterPassword_Apply(object sender, EventArgs e)
        {
            if(!IsResetPW && EnterPassword.CurrentPasswordMode != OptionsManagement.PasswortMode.EnterNewPW)
            {
                IsResetPW = false;
                EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.EnterNewPW, "");
                EnterPassword.CurrentValueString = "";
            }
            else
            {
                gEnterPassword.Visibility = EnterPassword.Visibility = Visibility.Collapsed;


                // Reset and change both act on the password chosen in ShowChangePW, held in
                // CurrentPWMode.
                if(IsResetPW)
                {
                    ClearPW(CurrentPWMode);
                }
                else
                {
                    SetCustomPW(CurrentPWMode, EnterPassword.CurrentValueString);
                }

                MyOptionsContainer.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Runs on the transfer task's thread, so the UI update is sent through the dispatcher.
        /// </summary>
        private void Personalisation_UpdateProgress(object sender, UpdateProgressEventArgs e)
        {
            // Invoke is synchronous, so the transfer loop waits until the progress bar has been
            // updated before it sends the next chunk.
            this.Dispatcher.Invoke(new VoidDelegate(delegate
            {
                PbUpdate.Value = e.Percent;

                // Only an exact 100 hides the progress view; the transfer loop reaches it when the
                // last chunk is sent or when the device goes offline.
                if (e.Percent == 100)
                {
                    UpdateProgressView.Visibility = Visibility.Collapsed;
                }
            }));
        }

        /// <summary>
        /// Writes the edited text into the selected header line and rebuilds the whole header with
        /// at least seven lines, each ending in a newline. Example: header "A⏎B⏎" with combo index
        /// 3 splits to [A, B, ""], the trailing "" is dropped, and the result is "A⏎B⏎⏎X⏎⏎⏎⏎"
        /// (seven lines, X in the fourth).
        /// </summary>
        private void MyReportLinesEdit_Apply(object sender, EventArgs e)
        {
            // Combo index is 0-based and CurrentLine is 1-based; with no selection (index -1)
            // CurrentLine is 0, so no line is replaced and the header is only padded.
            int CurrentLine = cbEditLine.SelectedIndex + 1;

            // The stored header ends with a newline, so splitting leaves an empty last element
            // that would otherwise count as an extra line.
            string[] lines = OwnerReportHeader.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            if (lines.Length > 0 && lines[lines.Length - 1] == "")
            {
                Array.Resize(ref lines, lines.Length - 1);
            }

            string ValueString = "";

            // Existing lines are copied as they are, so a header with more than seven lines keeps
            // all of them.
            for(int i = 0; i < lines.Length; i++)
            {
                if(i == CurrentLine - 1)
                {
                    ValueString = ValueString + MyReportLinesEdit.CurrentValueString + Environment.NewLine;
                }
                else
                {
                    ValueString = ValueString + lines[i] + Environment.NewLine;

                }
            }

            // Pads missing lines up to index 6, and still places the edited text if the chosen
            // line lies beyond the current end.
            for(int i = lines.Length; i < 7; i++)
            {
                if (i == CurrentLine - 1)
                {
                    ValueString = ValueString + MyReportLinesEdit.CurrentValueString + Environment.NewLine;
                }
                else
                {
                    ValueString = ValueString + Environment.NewLine;
                }
            }

            // Stores the rebuilt header and shows it in the preview before the editor overlay
            // closes.
            OwnerReportHeader = ValueString;
            ReportLinesPreview.Text = OwnerReportHeader;

            gMyReportLinesEdit.Visibility = Visibility.Collapsed;
        }

        private void MyReportLinesEdit_AbortInput(object sender, EventArgs e)
        {
            gMyReportLinesEdit.Visibility = Visibility.Collapsed;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Refreshes every label from GuiHelper.GetString with the current language; several labels
        /// share keys such as "Info".
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Logo.Text = GuiHelper.GetString("Logo");
            Screensaver.Text = GuiHelper.GetString("ScreenSaver");

            InfoLogoHeader.Text = GuiHelper.GetString("Info");
            InfoLogoText.Text = GuiHelper.GetString("InfoLogoText");

            InfoScreensaverHeader.Text = GuiHelper.GetString("Info");
            InfoScreensaverText.Text = GuiHelper.GetString("InfoScreensaverText");

            LoadLogoText.Text = GuiHelper.GetString("LoadLogo");
            LoadScreenSaverText.Text = GuiHelper.GetString("LoadScreenSaver");

            PreviewLogo.Text = GuiHelper.GetString("PreviewLogo");
            PreviewScreensaver.Text = GuiHelper.GetString("PreviewScreenSaver");

            ApplyLogoText.Text = GuiHelper.GetString("ApplyLogo");
            ApplyScreensaverText.Text = GuiHelper.GetString("ApplyScreenSaver");

            ResetLogoText.Text = GuiHelper.GetString("ResetLogo");
            ResetScreensaverText.Text = GuiHelper.GetString("ResetScreenSaver");

            // The header preview shows the user's own text, so it is refreshed from
            // OwnerReportHeader rather than looked up as a translated string.
            ReportLinesPreview.Text = OwnerReportHeader;


            InfoSReportHeaderHeader.Text = GuiHelper.GetString("Info");
            InfoReportLogoSText.Text = GuiHelper.GetString("Info");
            ReportHeaderText.Text = GuiHelper.GetString("PDFReportHeader");
            InfoReportHeaderText.Text = GuiHelper.GetString("InfoReportHeaderText");
            ApplyReportLogoText.Text = GuiHelper.GetString("Apply");
            PreviewReportLogoText.Text = GuiHelper.GetString("PreviewScreenSaver");
            ResetReportLogoText.Text = GuiHelper.GetString("Reset");
            LoadReportLogoText.Text = GuiHelper.GetString("LoadFile");
            EditReportLineText.Text = GuiHelper.GetString("EditReportHeaderLine");

            InfoReportLogoText.Text = GuiHelper.GetString("InfoReportLogoText");

            TransferingDataText.Text = GuiHelper.GetString("TransferingDataText");

            InfoOwnerText.Text = GuiHelper.GetString("InfoOwnerPW");
            OwnerPassword.Text = GuiHelper.GetString("OwnerPassword");

            ReportLogo.Text = GuiHelper.GetString("ReportLogo");

            InfoUnlockText.Text = GuiHelper.GetString("InfoUnlockPW");
            UnlockPassword.Text = GuiHelper.GetString("UnlockPassword");

            InfoPerturbationText.Text = GuiHelper.GetString("InfoPerturbationPW");
            PerturbationPassword.Text = GuiHelper.GetString("PerturbationPassword");

            ResetOwnerPWText.Text = ResetUnlockPWText.Text = ResetPerturbationPWText.Text = GuiHelper.GetString("ResetPW");
            ApplyOwnerPWText.Text = ApplyUnlockPWText.Text = ApplyPerturbationPWText.Text= GuiHelper.GetString("SetNewPW");
        }

        /// <summary>
        /// Keys go only to the open overlay, the password entry first, then the report-line editor;
        /// with neither open they are dropped.
        /// </summary>
        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
            if (EnterPassword.Visibility == Visibility.Visible)
            {
                EnterPassword.KeyboardInput(key, true);
                return;
            }
            if (gMyReportLinesEdit.Visibility == Visibility.Visible)
            {
                MyReportLinesEdit.KeyboardInput(key, true);
                return;
            }
        }

        /// <summary>
        /// Presses follow the same overlay order as KeyboardInput; the page buttons react only in
        /// Release.
        /// </summary>
        public void Press(System.Windows.Point p)
        {
            if (EnterPassword.Visibility == Visibility.Visible)
            {
                EnterPassword.Press(p);
                return;
            }
            if (gMyReportLinesEdit.Visibility == Visibility.Visible)
            {
                MyReportLinesEdit.Press(p);
                return;
            }
        }

        /// <summary>
        /// Draws the whole image stretched into a width×height bitmap with the source's DPI and
        /// high-quality settings. The aspect ratio is not kept: a 1000×500 source drawn into 140×47
        /// is scaled 0.14 across and 0.094 down. The caller owns the returned bitmap and still has
        /// to dispose the source image.
        /// </summary>
        public static Bitmap ResizeImage(DrawingImage image, int width, int height)
        {
            var destRect = new System.Drawing.Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = Graphics.FromImage(destImage))
            {
                // SourceCopy writes source pixels, alpha included, without blending them with the
                // empty destination.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // TileFlipXY mirrors the edge pixels for the bicubic filter, so samples
                    // outside the source do not darken the borders.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

        /// <summary>
        /// Reads the whole file and sends it on a thread-pool task in chunks of 102400 bytes while
        /// MSRRemote is online. The first chunk is flagged 0, middle chunks 1 and the last chunk 2;
        /// a file shorter than one chunk goes as a single chunk flagged 2, and an empty file sends
        /// nothing. Example for 250000 bytes: 102400 (flag 0, 40%), 102400 (flag 1, 81%), 45200
        /// (flag 2, 100%).
        /// </summary>
        private void SendFileDataPC6(string path, coscomParaControl_Service_DeviceImplementation.TransferFile fileType)
        {
            Task.Run(() =>
            {
                byte[] data = System.IO.File.ReadAllBytes(path);
                uint LastPacketIndex = 0;
                // This buffer is reused for every full chunk; only the last chunk gets its own
                // array of exactly the remaining size.
                byte[] buffer = new byte[102400];
                while (LastPacketIndex < data.Length && MSRRemote.Instance.IsOnline)
                {
                    if (Abort == true)
                    {
                        return;
                    }

                    // Uses >=, so a file that is an exact multiple of 102400 bytes still sends its
                    // last full chunk with flag 2.
                    if (LastPacketIndex + 102400 >= data.Length)
                    {
                        buffer = new byte[data.Length - LastPacketIndex];
                        Array.Copy(data, LastPacketIndex, buffer, 0, data.Length - LastPacketIndex);
                        MSRRemote.Instance.Update_TransferUpdateFile(buffer, 2, (byte)fileType);
                        LastPacketIndex = (uint)data.Length;
                    }
                    else
                    {
                        Array.Copy(data, LastPacketIndex, buffer, 0, 102400);
                        // A full chunk flagged 0 only at offset 0; later full chunks are flagged
                        // 1.
                        MSRRemote.Instance.Update_TransferUpdateFile(buffer, (byte)((LastPacketIndex != 0u) ? 1 : 0), (byte)fileType);
                        LastPacketIndex += 102400;
                    }
                    if (UpdateProgress != null)
                    {
                        // The percentage is truncated by the uint cast, and only the last chunk
                        // makes it exactly 100, which hides the progress view.
                        double progressPercentage = (double)LastPacketIndex / (double)data.Length * 100.0;
                        UpdateProgress(this, new UpdateProgressEventArgs((uint)progressPercentage, "", UpdateProgressEventArgs.UpdateMode.SW));
                    }
                }
                // If the device dropped offline, a final 100 report carrying "not online" and the
                // extra flag closes the progress view.
                if (!MSRRemote.Instance.IsOnline )
                {
                    if (UpdateProgress != null)
                    {
                        UpdateProgress(this, new UpdateProgressEventArgs(100u, "not online", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                    }
                    return;
                }
            });

        }
        
        /// <summary>
        /// Routes a release to an open overlay first; otherwise each button group below is
        /// hit-tested in turn. The password buttons form one else-if chain, and so do
        /// Apply-logo/screensaver and edit-line/report-logo/load, so at most one action from each
        /// chain runs per release.
        /// </summary>
        public void Release(System.Windows.Point p)
        {
            if(EnterPassword.Visibility == Visibility.Visible)
            {
                EnterPassword.Release(p);
                return;
            }
            if (gMyReportLinesEdit.Visibility == Visibility.Visible)
            {
                MyReportLinesEdit.Release(p);
                return;
            }


            // Resetting the logo shows the bundled default image, marks the owner logo as reset,
            // deletes the stored file, and for a para-control device sends an empty start transfer
            // and an empty final transfer (flags 0 and 2, as in SendFileDataPC6).
            if (GuiHelper.IsPointInControl(p, ResetLogo))
            {
                PreviewImage.Source = new BitmapImage(new System.Uri(@"pack://application:,,,/Files/quasano_logo small.jpg"));
                PersonalisationSettings.SetOwnerLogo(true);
                if (File.Exists(PersonalisationSettings.PathOwnerLogo))
                {
                    File.Delete(System.IO.Path.Combine(PersonalisationSettings.PathOwnerLogo));
                }
                if (OptionsManagement.GetInstance.IsParaControl(false))
                {
                    MSRRemote.Instance.Update_TransferUpdateFile(new byte[0], 0, 1);
                    MSRRemote.Instance.Update_TransferUpdateFile(new byte[0], 2, 1);
                }
            }
            // Each password button acts only while its section is visible; Change opens entry of a
            // new value and Reset opens the reset flow.
            if(GuiHelper.IsPointInControl(p, ChangeUnlockPW) && BUnlockPW.Visibility == Visibility.Visible)
            {
                ShowChangePW(CustomPWEnum.Unlock, false);
            }
            else if (GuiHelper.IsPointInControl(p, ResetUnlockPW) && BUnlockPW.Visibility == Visibility.Visible)
            {
                ShowChangePW(CustomPWEnum.Unlock, true);
            }
            else if (GuiHelper.IsPointInControl(p, ChangePerturbationPW) && BPerturbationPW.Visibility == Visibility.Visible)
            {
                ShowChangePW(CustomPWEnum.Pertrubation, false);
            }
            else if (GuiHelper.IsPointInControl(p, ResetPerturbationPW) && BPerturbationPW.Visibility == Visibility.Visible)
            {
                ShowChangePW(CustomPWEnum.Pertrubation, true);
            }
            else if (GuiHelper.IsPointInControl(p, ChangeOwnerPW) && BOwnerPW.Visibility == Visibility.Visible)
            {
                ShowChangePW(CustomPWEnum.Owner, false);
            }
            else if (GuiHelper.IsPointInControl(p, ResetOwnerPW) && BOwnerPW.Visibility == Visibility.Visible)
            {
                ShowChangePW(CustomPWEnum.Owner, true);
            }


            // Resetting the report logo clears it in the settings and the preview, then sends the
            // same empty two-step transfer with its own file-type number.
            if (GuiHelper.IsPointInControl(p, ResetReportLogo))
            {
                ClearReportLogo();
                PreviewImageReportLogo.Source = null;
                if (OptionsManagement.GetInstance.IsParaControl(false))
                {
                    MSRRemote.Instance.Update_TransferUpdateFile(new byte[0], 0, 2);
                    MSRRemote.Instance.Update_TransferUpdateFile(new byte[0], 2, 2);
                }
            }
            // Resetting the screensaver falls back to the built-in screensaver image and removes
            // the stored file, with the same empty device transfer.
            if (GuiHelper.IsPointInControl(p, ResetSreenSaver))
            {
                PreviewImageSreenSaver.Source = new BitmapImage(new System.Uri(Screens.Screensaver.ScreenSaverLocation));
                PersonalisationSettings.SetOwnerScreenSaver(true);
                if (File.Exists(PersonalisationSettings.PathOwnerScreensaver))
                {
                    File.Delete(System.IO.Path.Combine(PersonalisationSettings.PathOwnerScreensaver));
                }
                if (OptionsManagement.GetInstance.IsParaControl(false))
                {
                    MSRRemote.Instance.Update_TransferUpdateFile(new byte[0], 0, 3);
                    MSRRemote.Instance.Update_TransferUpdateFile(new byte[0], 2, 3);
                }
            }
            if (GuiHelper.IsPointInControl(p, Ok))
            {
                Done?.Invoke(this, new EventArgs());
            }
            // Saves the pending logo as PNG under the Personalisation folder, replacing the file
            // at PathOwnerLogo, then marks a custom logo as set and, on a para-control device,
            // sends the file.
            if (GuiHelper.IsPointInControl(p, ChangeLogo))
            {
                if (CurrentSelectedLogo != null)
                {
                    string savePath = System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation");
                    // File errors here are swallowed, so the device transfer and SetOwnerLogo
                    // still run even if the save failed.
                    try
                    {
                        if (!Directory.Exists(savePath))
                        {
                            Directory.CreateDirectory(savePath);
                        }
                        if (PersonalisationSettings.PathOwnerLogo != null && File.Exists(PersonalisationSettings.PathOwnerLogo))
                        {
                            File.Delete(System.IO.Path.Combine(new string[1] { PersonalisationSettings.PathOwnerLogo }));
                        }
                        CurrentSelectedLogo.Save(System.IO.Path.Combine(savePath, PersonalisationSettings.OwnerLogoFileName), System.Drawing.Imaging.ImageFormat.Png);
                    }
                    catch (Exception)
                    {
                    }
                    // Abort is reset and the progress overlay shown before the task starts,
                    // because the task reports progress at once.
                    if (OptionsManagement.GetInstance.IsParaControl(false))
                    {
                        Abort = false;
                        UpdateProgressView.Visibility = Visibility.Visible;
                        SendFileDataPC6(System.IO.Path.Combine(savePath, PersonalisationSettings.OwnerLogoFileName), coscomParaControl_Service_DeviceImplementation.TransferFile.Logo);
                    }

                    PersonalisationSettings.SetOwnerLogo(false);

                }
            }
            else if(GuiHelper.IsPointInControl(p, ChangeSreenSaver))
            {
                // Same flow as the logo, but without a try/catch, so a folder or file error here
                // propagates out of Release.
                if (CurrentSelectedScreensaver != null)
                {
                    string savePath = System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation");

                    if (!Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }
                    if (PersonalisationSettings.PathOwnerScreensaver != null && File.Exists(PersonalisationSettings.PathOwnerScreensaver))
                    {
                        File.Delete(System.IO.Path.Combine(new string[1] { PersonalisationSettings.PathOwnerScreensaver }));
                    }
                    CurrentSelectedScreensaver.Save(System.IO.Path.Combine(savePath, PersonalisationSettings.OwnerScreensaverFileName), System.Drawing.Imaging.ImageFormat.Png);
                    if (OptionsManagement.GetInstance.IsParaControl(false))
                    {
                        Abort = false;
                        UpdateProgressView.Visibility = Visibility.Visible;
                        SendFileDataPC6(System.IO.Path.Combine(savePath, PersonalisationSettings.OwnerScreensaverFileName), coscomParaControl_Service_DeviceImplementation.TransferFile.ScreenSaver);
                    }

                    PersonalisationSettings.SetOwnerScreenSaver(false);

                }
            }
            // Opens the line editor on the selected header line with its current text, or an empty
            // string when the header has fewer lines; the title is "ReportLine" plus the 1-based
            // line number.
            if(GuiHelper.IsPointInControl(p, EditReportLine))
            {
                MyReportLinesEdit.Reset();

                int line = cbEditLine.SelectedIndex;

                // Unlike the Apply handler, the trailing empty element is kept here; it only means
                // the editor starts empty for that line.
                string[] lines = OwnerReportHeader.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

                string val = "";

                if(lines.Length > line)
                {
                    val = lines[line];
                }

                MyReportLinesEdit.SetValues(GuiHelper.GetString("ReportLine") + " " + (line + 1).ToString(), val, "", 45);
                gMyReportLinesEdit.Visibility = Visibility.Visible;
            }
            else if (GuiHelper.IsPointInControl(p, ChangeReportLogo))
            {
                // ChangeReportLogo stores the image itself; the transfer then reads it back from
                // the Personalisation folder by ReportLogoFileName, so that call must have written
                // the file there first.
                if (CurrentSelectedReportLogo != null)
                {
                    PersonalisationSettings.ChangeReportLogo(CurrentSelectedReportLogo);

                    if (OptionsManagement.GetInstance.IsParaControl(false))
                    {
                        Abort = false;
                        UpdateProgressView.Visibility = Visibility.Visible;
                        string savePath = System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation");

                        SendFileDataPC6(System.IO.Path.Combine(savePath, PersonalisationSettings.ReportLogoFileName), coscomParaControl_Service_DeviceImplementation.TransferFile.ReportLogo);
                    }
                }
            }
            else if (GuiHelper.IsPointInControl(p, LoadLogo))
            {
                // The three Load branches share one pattern: pick a file, decode it, resize it to
                // the target size and preview it. Only the file-name pattern, the extension order
                // and the target size differ.
                string selectedFile = "";
                bool Cancel = false;
                // A windowed para-control uses a file dialog, and the Cancel out flag decides
                // whether the returned path is kept.
                if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                {
                    selectedFile = GuiHelper.SelectFile(".png .jpg .bmp .jpeg ", "png files (*.png)| *.png;*.PNG|" +
                        "jpg files (*.jpg) | *.jpg|bmp files (*.bmp)| *.bmp;*.BMP|jpeg files (*.jpeg)| *.jpeg;*.JPEG", out Cancel);
                    if(!Cancel)
                    {
                        selectedFile = "";
                    }
                }
                else
                {
                    // Otherwise each attached USB stick is searched for a name containing "logo",
                    // trying png, then jpg, bmp and jpeg, and taking the first match of each
                    // extension.
                    foreach (System.IO.DirectoryInfo USBStick in ClockGenerator.GetInstance.CUSBStickNames.Values)
                    {
                        foreach (System.IO.FileInfo file in USBStick.GetFiles("*logo*.png"))
                        {
                            selectedFile = file.FullName;
                            break;
                        }
                        if(selectedFile == "")
                        {
                            foreach (System.IO.FileInfo file in USBStick.GetFiles("*logo*.jpg"))
                            {
                                selectedFile = file.FullName;
                                break;
                            }
                        }
                        if (selectedFile == "")
                        {
                            foreach (System.IO.FileInfo file in USBStick.GetFiles("*logo*.bmp"))
                            {
                                selectedFile = file.FullName;
                                break;
                            }
                        }
                        if (selectedFile == "")
                        {
                            foreach (System.IO.FileInfo file in USBStick.GetFiles("*logo*.jpeg"))
                            {
                                selectedFile = file.FullName;
                                break;
                            }
                        }
                    }
                }

                // An empty path means nothing was found or chosen, and the current selection and
                // preview stay unchanged.
                if (selectedFile != "")
                {
                    using (FileStream stream = new FileStream(selectedFile, FileMode.Open, FileAccess.Read))
                    {
                        var result = DrawingImage.FromStream(stream);

                        // Logos are normalised to 140×47 pixels whatever the source size; the
                        // decoded source is disposed right after.
                        CurrentSelectedLogo = ResizeImage(result, 140, 47);

                        result.Dispose();
                    }

                    // The resized bitmap is PNG-encoded into memory, because WPF cannot show a
                    // System.Drawing bitmap directly.
                    using (MemoryStream memory = new MemoryStream())
                    {
                        CurrentSelectedLogo.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                        BitmapImage bitMapImage = new BitmapImage();
                        bitMapImage.BeginInit();
                        bitMapImage.StreamSource = memory;
                        // OnLoad decodes the whole stream during EndInit, so the image stays valid
                        // after the MemoryStream is disposed at the end of the using block.
                        bitMapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitMapImage.EndInit();
                        // Freezing makes the image read-only, so it can be shared across threads
                        // without copying.
                        bitMapImage.Freeze();

                        PreviewImage.Source = bitMapImage;
                        PreviewImage.Stretch = Stretch.Fill;
                    }
                }
            }
            else if (GuiHelper.IsPointInControl(p, LoadSreenSaver))
            {
                string selectedFile = "";
                bool Cancel = false;
                if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                {
                    selectedFile = GuiHelper.SelectFile(".png .jpg .bmp .jpeg ", "png files (*.png)| *.png;*.PNG|" +
                        "jpg files (*.jpg) | *.jpg|bmp files (*.bmp)| *.bmp;*.BMP|jpeg files (*.jpeg)| *.jpeg;*.JPEG", out Cancel);
                    if (!Cancel)
                    {
                        selectedFile = "";
                    }
                }
                else
                {
                    // Screensaver search uses the name fragment "screensaver" and the order png,
                    // jpg, jpeg, bmp.
                    foreach (System.IO.DirectoryInfo USBStick in ClockGenerator.GetInstance.CUSBStickNames.Values)
                    {
                        foreach (System.IO.FileInfo file in USBStick.GetFiles("*screensaver*.png"))
                        {
                            selectedFile = file.FullName;
                            break;
                        }
                        if (selectedFile == "")
                        {
                            foreach (System.IO.FileInfo file in USBStick.GetFiles("*screensaver*.jpg"))
                            {
                                selectedFile = file.FullName;
                                break;
                            }
                        }
                        if (selectedFile == "")
                        {
                            foreach (System.IO.FileInfo file in USBStick.GetFiles("*screensaver*.jpeg"))
                            {
                                selectedFile = file.FullName;
                                break;
                            }
                        }
                        if (selectedFile == "")
                        {
                            foreach (System.IO.FileInfo file in USBStick.GetFiles("*screensaver*.bmp"))
                            {
                                selectedFile = file.FullName;
                                break;
                            }
                        }
                    }
                }

                if(selectedFile != "")
                {
                    using (FileStream stream = new FileStream(selectedFile, FileMode.Open, FileAccess.Read))
                    {
                        var result = DrawingImage.FromStream(stream);

                        // Screensavers are normalised to 1280×800 pixels.
                        CurrentSelectedScreensaver = ResizeImage(result, 1280, 800);

                        result.Dispose();
                    }

                    using (MemoryStream memory = new MemoryStream())
                    {
                        CurrentSelectedScreensaver.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                        BitmapImage bitMapImage = new BitmapImage();
                        bitMapImage.BeginInit();
                        bitMapImage.StreamSource = memory;
                        bitMapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitMapImage.EndInit();
                        bitMapImage.Freeze();

                        PreviewImageSreenSaver.Source = bitMapImage;
                        PreviewImageSreenSaver.Stretch = Stretch.Fill;
                    }
                }
            }
            else if(GuiHelper.IsPointInControl(p, LoadReportLogo))
            {
                // Report logo search uses the fragment "report" with the order png, jpg, jpeg,
                // bmp, and the result is resized to 1500×960 pixels.
                string selectedFile = "";
                bool Cancel = false;
                if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                {
                    selectedFile = GuiHelper.SelectFile(".png .jpg .bmp .jpeg ", "png files (*.png)| *.png;*.PNG|" +
                        "jpg files (*.jpg) | *.jpg|bmp files (*.bmp)| *.bmp;*.BMP|jpeg files (*.jpeg)| *.jpeg;*.JPEG", out Cancel);
                    if (!Cancel)
                    {
                        selectedFile = "";
                    }
                }
                else
                {
                    foreach (System.IO.DirectoryInfo USBStick in ClockGenerator.GetInstance.CUSBStickNames.Values)
                    {
                        foreach (System.IO.FileInfo file in USBStick.GetFiles("*report*.png"))
                        {
                            selectedFile = file.FullName;
                            break;
                        }
                        if (selectedFile == "")
                        {
                            foreach (System.IO.FileInfo file in USBStick.GetFiles("*report*.jpg"))
                            {
                                selectedFile = file.FullName;
                                break;
                            }
                        }
                        if (selectedFile == "")
                        {
                            foreach (System.IO.FileInfo file in USBStick.GetFiles("*report*.jpeg"))
                            {
                                selectedFile = file.FullName;
                                break;
                            }
                        }
                        if (selectedFile == "")
                        {
                            foreach (System.IO.FileInfo file in USBStick.GetFiles("*report*.bmp"))
                            {
                                selectedFile = file.FullName;
                                break;
                            }
                        }
                    }
                }

                if (selectedFile != "")
                {
                    using (FileStream stream = new FileStream(selectedFile, FileMode.Open, FileAccess.Read))
                    {
                        var result = DrawingImage.FromStream(stream);

                        CurrentSelectedReportLogo = ResizeImage(result, 1500, 960);

                        result.Dispose();
                    }

                    using (MemoryStream memory = new MemoryStream())
                    {
                        CurrentSelectedReportLogo.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                        BitmapImage bitMapImage = new BitmapImage();
                        bitMapImage.BeginInit();
                        bitMapImage.StreamSource = memory;
                        bitMapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitMapImage.EndInit();
                        bitMapImage.Freeze();

                        PreviewImageReportLogo.Source = bitMapImage;
                        PreviewImageReportLogo.Stretch = Stretch.Fill;
                    }
                }
            }
        }
        /// <summary>
        /// Opens the password overlay for the chosen password and records the mode and reset flag
        /// for EnterPassword_Apply. The overlay mode is Owner for the owner password, Perturbation
        /// for the perturbation password, and for the unlock password Unlock on change but Owner on
        /// reset; any other value keeps the Owner default.
        /// </summary>
        public void ShowChangePW(CustomPWEnum PWMode, bool reset)
        {
            IsResetPW = reset;
            CurrentPWMode = PWMode;
            EnterPassword.CurrentValueString = "";

            PasswortMode pwMode = PasswortMode.Owner;
            string pw = "";
            if (PWMode == CustomPWEnum.Owner)
            {
                pwMode = PasswortMode.Owner;
            }
            else if (PWMode == CustomPWEnum.Pertrubation)
            {
                pwMode = PasswortMode.Perturbation;
            }
            else if (PWMode == CustomPWEnum.Unlock)
            {
                if(reset)
                {
                    pwMode = PasswortMode.Owner;
                }
                else
                {
                    pwMode = PasswortMode.Unlock;
                }
            }

            // The initial password text is always empty, and the reset flag is handed to the
            // control as well.
            EnterPassword.SetPasswordMode(pwMode, pw, reset);
            gEnterPassword.Visibility = EnterPassword.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes both overlays and reloads the stored logo, screensaver and report logo from the
        /// Personalisation folder into the CurrentSelected fields and previews, so a later Apply
        /// without a new Load saves the stored image again. Missing files fall back to the bundled
        /// default logo, the built-in screensaver, or no report logo.
        /// </summary>
        public void Reset()
        {
            gEnterPassword.Visibility = EnterPassword.Visibility = Visibility.Collapsed;
            gMyReportLinesEdit.Visibility = Visibility.Collapsed;

            string savePath = System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation");
            if (File.Exists(System.IO.Path.Combine(savePath, PersonalisationSettings.OwnerLogoFileName)))
            {

                using (FileStream stream = new FileStream(System.IO.Path.Combine(savePath, PersonalisationSettings.OwnerLogoFileName), FileMode.Open, FileAccess.Read))
                {
                    var result = DrawingImage.FromStream(stream);


                    // Stored files are resized again to the same target sizes as a fresh Load, so
                    // previews look the same either way.
                    CurrentSelectedLogo = ResizeImage(result, 140, 47);

                    result.Dispose();
                }

                using (MemoryStream memory = new MemoryStream())
                {
                    CurrentSelectedLogo.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                    BitmapImage bitMapImage = new BitmapImage();
                    bitMapImage.BeginInit();
                    bitMapImage.StreamSource = memory;
                    bitMapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitMapImage.EndInit();
                    bitMapImage.Freeze();

                    PreviewImage.Source = bitMapImage;
                    PreviewImage.Stretch = Stretch.Fill;
                }
            }
            else
            {
                // When no custom logo is stored, CurrentSelectedLogo keeps its earlier value; only
                // the preview changes to the default.
                PreviewImage.Source = new BitmapImage(new System.Uri(@"pack://application:,,,/Files/quasano_logo small.jpg"));
            }

            if (File.Exists(System.IO.Path.Combine(savePath, PersonalisationSettings.OwnerScreensaverFileName)))
            {
                using (FileStream stream = new FileStream(System.IO.Path.Combine(savePath, PersonalisationSettings.OwnerScreensaverFileName), FileMode.Open, FileAccess.Read))
                {
                    var result = DrawingImage.FromStream(stream);

                    CurrentSelectedScreensaver = ResizeImage(result, 1280, 800);

                    result.Dispose();
                }

                using (MemoryStream memory = new MemoryStream())
                {
                    CurrentSelectedScreensaver.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                    BitmapImage bitMapImage = new BitmapImage();
                    bitMapImage.BeginInit();
                    bitMapImage.StreamSource = memory;
                    bitMapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitMapImage.EndInit();
                    bitMapImage.Freeze();

                    PreviewImageSreenSaver.Source = bitMapImage;
                    PreviewImageSreenSaver.Stretch = Stretch.Fill;
                }
            }
            else
            {
                PreviewImageSreenSaver.Source = new BitmapImage(new System.Uri(Screens.Screensaver.ScreenSaverLocation));
            }

            if (File.Exists(System.IO.Path.Combine(savePath, PersonalisationSettings.ReportLogoFileName)))
            {
                using (FileStream stream = new FileStream(System.IO.Path.Combine(savePath, PersonalisationSettings.ReportLogoFileName), FileMode.Open, FileAccess.Read))
                {
                    var result = DrawingImage.FromStream(stream);

                    CurrentSelectedReportLogo = ResizeImage(result, 1500, 960);

                    result.Dispose();
                }

                using (MemoryStream memory = new MemoryStream())
                {
                    CurrentSelectedReportLogo.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                    BitmapImage bitMapImage = new BitmapImage();
                    bitMapImage.BeginInit();
                    bitMapImage.StreamSource = memory;
                    bitMapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitMapImage.EndInit();
                    bitMapImage.Freeze();

                    PreviewImageReportLogo.Source = bitMapImage;
                    PreviewImageReportLogo.Stretch = Stretch.Fill;
                }
            }
            else
            {
                // There is no default report logo, so the preview is simply cleared.
                PreviewImageReportLogo.Source = null;
            }


            // The header preview is refreshed because the stored header may have changed since the
            // popup was last shown.
            ReportLinesPreview.Text = OwnerReportHeader;

            gEnterPassword.Visibility = EnterPassword.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the back action by closing the top overlay: the line editor first, then the
        /// password entry. Returns true when something was closed, so the caller keeps the popup
        /// open, and false when nothing was open.
        /// </summary>
        public bool DoGUIBack()
        {
            if(gMyReportLinesEdit.Visibility == Visibility.Visible)
            {
                gMyReportLinesEdit.Visibility = Visibility.Collapsed;
                return true;
            }
            if (EnterPassword.Visibility == Visibility.Visible)
            {
                gEnterPassword.Visibility = EnterPassword.Visibility = Visibility.Collapsed;
                MyOptionsContainer.IsHitTestVisible = true;
                return true;
            }
            // No overlay was open, so the caller handles the back action itself.
            return false;
        }
    }
}
